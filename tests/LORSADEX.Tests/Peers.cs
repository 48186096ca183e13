using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using drabetia.share.devstream;
using Xunit;

namespace LORSADEX.Tests
{
    /// <summary>
    /// Peers on 127.0.0.1 for the tests: free ports, peer processes that the test starts and
    /// Dispose kills, TCP devices, all waits bounded.
    /// </summary>
    sealed class Peers : IDisposable
    {
        public const int TimeoutMS = 5000;
        readonly List<Process> started = new List<Process>();
        readonly List<TcpListener> listeners = new List<TcpListener>();

        public static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>Starts exe with {port} in args set to a free port; returns once the port accepts connections.</summary>
        public int Start(string exe, string args)
        {
            int port = FreePort();
            var p = Process.Start(new ProcessStartInfo(exe, args.Replace("{port}", port.ToString()))
                { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            started.Add(p);
            p.BeginOutputReadLine();
            p.BeginErrorReadLine();
            var sw = Stopwatch.StartNew();
            while (!p.HasExited && sw.ElapsedMilliseconds < 2 * TimeoutMS)
            {
                try { using (var c = new TcpClient()) { c.Connect(IPAddress.Loopback, port); return port; } }
                catch (SocketException) { Thread.Sleep(50); }
            }
            throw new TimeoutException(exe + " did not start");
        }

        /// <summary>A listener on 127.0.0.1 and a free port, for a device to connect to.</summary>
        public TcpListener Listen()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            listeners.Add(l);
            return l;
        }

        public void Dispose()
        {
            listeners.ForEach(l => l.Stop());
            foreach (var p in started)
            {
                if (!p.HasExited) { p.Kill(true); p.WaitForExit(TimeoutMS); }
                p.Dispose();
            }
        }

        /// <summary>Device settings that point a CDevStream at the listener.</summary>
        public static Dictionary<string, string> TcpConfig(TcpListener listener)
        {
            return new Dictionary<string, string>
            {
                [CDevStream.keyDevStream] = CDevTCP.devName,
                [CDevTCP.FormatKeyName(CDevTCP.paramIP)] = "127.0.0.1",
                [CDevTCP.FormatKeyName(CDevTCP.paramPort)] = ((IPEndPoint)listener.LocalEndpoint).Port.ToString(),
            };
        }

        /// <summary>The device's connection; a device that never connects fails the test.</summary>
        public static TcpClient Accept(TcpListener listener)
        {
            var accept = listener.AcceptTcpClientAsync();
            Assert.True(accept.Wait(TimeoutMS), "the device did not connect");
            accept.Result.ReceiveTimeout = TimeoutMS;
            return accept.Result;
        }
    }
}
