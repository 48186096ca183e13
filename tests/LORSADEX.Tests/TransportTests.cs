using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using drabetia.share.devstream;
using Xunit;

namespace LORSADEX.Tests
{
    public class TransportTests : IDisposable
    {
        readonly Peers peers = new Peers();

        public void Dispose() { peers.Dispose(); }

        const int TimeoutMS = Peers.TimeoutMS;

        [Fact]
        public void OpenDevStream_OpensTcpFromConfig_FramesBlocksAndReads()
        {
            var listener = peers.Listen();
            var devStream = CDevStream.OpenDevStream(Peers.TcpConfig(listener), out string err);
            Assert.Null(err);
            Assert.IsType<CDevTCP>(devStream);
            // This runs after OpenDevStream has connected, because both ends are driven from this
            // one thread.
            using var peer = Peers.Accept(listener);
            var peerStream = peer.GetStream();

            Assert.True(devStream.WriteBlock(2, "ping"));
            var got = new byte[6];
            peerStream.ReadExactly(got);
            // WriteBlock's first argument sets the width of the big-endian length prefix. Here two
            // bytes give 0, 4 for the 4-byte "ping", and the serial test's width of 1 gives a
            // single 3 before "abc".
            Assert.Equal(new byte[] { 0, 4, (byte)'p', (byte)'i', (byte)'n', (byte)'g' }, got);

            peerStream.Write(Encoding.ASCII.GetBytes("pong"));
            var back = new byte[4];
            Assert.Equal(4, devStream.Read(back, 0, 4, TimeoutMS));
            Assert.Equal("pong", Encoding.ASCII.GetString(back));
            devStream.Close();
            Assert.False(devStream.IsOpen);
        }

        [Fact]
        public void TimedRead_WithOffset_FillsBufferFromOffset()
        {
            var listener = peers.Listen();
            var devStream = CDevStream.OpenDevStream(Peers.TcpConfig(listener), out string err);
            Assert.Null(err);
            using var peer = Peers.Accept(listener);
            peer.GetStream().Write(Encoding.ASCII.GetBytes("pong"));
            var back = Encoding.ASCII.GetBytes("ab----");
            // The offset of 2 must leave "ab" in place and fill bytes 2 to 5 only.
            Assert.Equal(4, devStream.Read(back, 2, 4, TimeoutMS));
            Assert.Equal("abpong", Encoding.ASCII.GetString(back));
            devStream.Close();
        }

        [Fact]
        public void Serial_OverPty_WritesFrameAndReadsReply()
        {
            using var pty = new PtyPair();
            var config = new Dictionary<string, string>
            {
                [CDevStream.keyDevStream] = CDevSerial.devName,
                [CDevSerial.FormatKeyName(CDevSerial.paramPortName)] = pty.SlaveName,
                [CDevSerial.FormatKeyName(CDevSerial.paramBaudRate)] = "4800",
            };
            var devStream = CDevStream.OpenDevStream(config, out string err);
            // err is passed as the failure message, so a failed open shows its reason.
            Assert.True(devStream != null, err);
            // The finally closes the serial side even when an assert fails, and before the pty
            // master is closed at the end of the method.
            try
            {
                Assert.IsType<CDevSerial>(devStream);
                Assert.True(devStream.WriteBlock(1, "abc"));
                Assert.Equal(new byte[] { 3, (byte)'a', (byte)'b', (byte)'c' }, pty.ReadMaster(4));

                // NUL, CR, LF and 0xFF must come back unaltered, so the port must pass raw bytes
                // with no line or byte translation.
                pty.WriteMaster(new byte[] { 0x00, 0x0D, 0x0A, 0xFF });
                var back = new byte[4];
                Assert.Equal(4, devStream.Read(back, 0, 4, TimeoutMS));
                Assert.Equal(new byte[] { 0x00, 0x0D, 0x0A, 0xFF }, back);
            }
            finally { devStream.Close(); }
        }

        [Theory]
        [InlineData("CDevSerial", "CDevSerial.PortName", "/dev/ttyLORSADEX_none", "Could not open Serial '/dev/ttyLORSADEX_none'.")]
        [InlineData("CDevUSB", "CDevUSB.Vid", "7358", "Could not open USB '{42CA71EC-CE1C-44c2-82DE-87D8D8FF6C1E}'.")]
        [InlineData("CDevFTDI", "CDevFTDI.PortDescription", "RCV3000", "Could not open USB FTDI 'RCV3000'.")]
        [InlineData("CDevNone", "CDevNone.Port", "1", "A valid DevStream could not be found.")]
        public void OpenDevStream_ReportsWhatCouldNotBeOpened(string devName, string key, string value, string expected)
        {
            var config = new Dictionary<string, string>
            {
                [CDevStream.keyDevStream] = devName,
                [key] = value,
                [CDevUSB.FormatKeyName(CDevUSB.paramPid)] = "328",
            };
            Assert.Null(CDevStream.OpenDevStream(config, out string err));
            Assert.Equal(expected, err);
        }

        /// <summary>A pseudo-terminal from libc: the slave is the serial port, the test speaks on the master.</summary>
        sealed class PtyPair : IDisposable
        {
            [DllImport("libc", SetLastError = true)] static extern int posix_openpt(int flags);
            [DllImport("libc")] static extern int grantpt(int fd);
            [DllImport("libc")] static extern int unlockpt(int fd);
            [DllImport("libc")] static extern int ptsname_r(int fd, byte[] buf, nint len);
            [DllImport("libc")] static extern nint read(int fd, byte[] buf, nint count);
            [DllImport("libc")] static extern nint write(int fd, byte[] buf, nint count);
            [DllImport("libc")] static extern int close(int fd);
            [DllImport("libc")] static extern int poll(ref PollFd fds, nuint nfds, int timeout);
            [StructLayout(LayoutKind.Sequential)] struct PollFd { public int fd; public short events, revents; }

            readonly int master;
            public string SlaveName { get; }

            public PtyPair()
            {
                master = posix_openpt(2 | 0x100); // O_RDWR | O_NOCTTY
                // grantpt and unlockpt must both succeed before the slave can be opened by name.
                Assert.True(master >= 0 && grantpt(master) == 0 && unlockpt(master) == 0, "no pty");
                var name = new byte[128];
                Assert.Equal(0, ptsname_r(master, name, name.Length));
                // ptsname_r writes a NUL-terminated name, which must fit in 128 bytes. Without a
                // terminator, IndexOf returns -1 and GetString throws.
                SlaveName = Encoding.ASCII.GetString(name, 0, Array.IndexOf(name, (byte)0));
            }

            public byte[] ReadMaster(int count)
            {
                var got = new List<byte>();
                var buf = new byte[count];
                // On timeout a short array is returned, so the caller's assert fails instead of
                // hanging.
                var deadline = DateTime.UtcNow.AddMilliseconds(TimeoutMS);
                while (got.Count < count && DateTime.UtcNow < deadline)
                {
                    var pfd = new PollFd { fd = master, events = 1 }; // POLLIN
                    // The 100 ms poll keeps read from blocking and lets the loop recheck the
                    // deadline.
                    if (poll(ref pfd, 1, 100) <= 0) continue;
                    // This reads no more than is still missing, so later bytes stay unread.
                    var n = (int)read(master, buf, count - got.Count);
                    if (n > 0) got.AddRange(buf[..n]);
                }
                return got.ToArray();
            }

            public void WriteMaster(byte[] data) => Assert.Equal(data.Length, (int)write(master, data, data.Length));

            public void Dispose() => close(master);
        }
    }
}
