/*
 * Provides a TCP connection as a device stream by forwarding calls to a CMyTCP object held in
 * _port. As a client, Open reads "CDevTCP.IP" and "CDevTCP.Port", CreatePort builds a CMyTCP with
 * that server address, and OpenExistingPort opens it. As a server, an already-established CMyTCP
 * can be handed over with CreatePort(CMyTCP). OpenListen, pendingListen and CloseListenPort pass
 * straight through to that object. Reads and writes are forwarded unchanged, and any exception in
 * them closes and releases the connection.
 */
using System;
using System.Collections.Generic;
using drabetia.share.utils;

namespace drabetia.share.devstream
{
    public class CDevTCP : CDevStream, IDisposable
    {
        private bool isDisposed;

        public const string devName = "CDevTCP";
        public const string paramIP = "IP";
        public const string paramIP_Default = "localhost";
        public const string paramPort = "Port";
        public const string paramPort_Default = "80";

        /// <summary>
        /// Owned by this instance: Close disposes it and nulls the field, including an object
        /// passed in through CreatePort(CMyTCP).
        /// </summary>
        public CMyTCP _port = null;

        ~CDevTCP()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (isDisposed)
            {
                return;
            }

            try
            {
                if (disposing)
                {
                    Dispose_DevStream();
                }
            }
            finally
            {
                isDisposed = true;
            }
        }

        private void Dispose_DevStream()
        {
            try
            {
                if (_port != null)
                {
                    _port.Dispose();
                }
            }
            catch (System.Exception e)
            {
                utils.CLogger.Log.Error(e);
            }
            finally
            {
                _port = null;
            }
        }

        public static string FormatKeyName(string paramName)
        {
            return FormatKeyName(devName, paramName);
        }

        public override string baseName
        {
            get { return devName; }
        }

        public override string GetProtocol(Dictionary<string, string> config)
        {
            return "TCP";
        }

        public override string GetAddress(Dictionary<string, string> config)
        {
            // The defaults give "localhost:80". The base class's static OpenDevStream uses this
            // text in its error message.
            return string.Format("{0}:{1}",
                CDevStream.GetParam(config, FormatKeyName(paramIP), paramIP_Default),
                CDevStream.GetParam(config, FormatKeyName(paramPort), paramPort_Default));
        }

        public override bool IsOpen
        {
            get
            {
                try
                {
                    if (_port == null)
                    {
                        return false;
                    }

                    return _port.IsOpen;
                }
                catch (Exception e)
                {
                    utils.CLogger.Log.Error(e);
                    Close();
                    return false;
                }
            }
        }

        protected override void OpenDevStream()
        {
            try
            {
                // Open is called only when the connection is not already open, so an adopted,
                // connected CMyTCP is left as it is.
                if (_port != null && !IsOpen)
                {
                    _port.Open();
                }
            }
            catch (Exception e)
            {
                utils.CLogger.Log.Error(e);
                Close();
            }
        }

        public override bool Open(Dictionary<string, string> config)
        {
            try
            {
                // A non-numeric port makes CreatePort(config) throw. This catch closes and returns
                // false without logging, unlike the other Open methods.
                CreatePort(config);
                return OpenExistingPort();
            }
            catch
            {
                Close();
                return false;
            }
        }

        public override int pendingListen
        {
            get
            {
                // Zero when there is no connection object.
                return _port != null ? _port.pendingListen : 0;
            }
        }

        public override bool OpenListen()
        {
            if (_port == null)
            {
                return false;
            }

            // Returns true once the call completes; it does not report whether listening actually
            // started.
            _port.OpenListen();
            return true;
        }

        public void CreatePort(Dictionary<string, string> config)
        {
            string IP = CDevStream.GetParam(config, FormatKeyName(paramIP), paramIP_Default);
            int port = Convert.ToInt32(CDevStream.GetParam(config, FormatKeyName(paramPort), paramPort_Default));
            this.CreatePort(IP, port);
        }

        public void CreatePort(string IP, int port)
        {
            try
            {
                Close();
                _port = new CMyTCP();
                _port.serverIP = IP;
                _port.serverPort = port;
            }
            catch (Exception e)
            {
                utils.CLogger.Log.Error(e);
                Close();
            }
        }

        // for the server, once a connection has been established
        public void CreatePort(CMyTCP port)
        {
            try
            {
                Close();
                // Takes over the given connection. Close first disposes whatever was held before,
                // and a later Close disposes this one.
                _port = port;
            }
            catch (Exception e)
            {
                utils.CLogger.Log.Error(e);
                Close();
            }
        }

        public override void Close()
        {
            Dispose_DevStream();
        }

        public override void CloseListenPort()
        {
            base.CloseListenPort();

            // Unlike Close, this keeps the _port reference, so the object is closed here but not
            // disposed.
            if (_port != null)
            {
                _port.Close(); // since it actually listens on a stream port, it just closes the port itself
            }
        }

        public override void Flush()
        {
            try
            {
                if (_port != null)
                {
                    _port.stream.Flush();
                }
            }
            catch
            {
                Close();
            }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            try
            {
                int bytesRead = 0;

                if (_port == null || !_port.IsOpen)
                {
                    return bytesRead;
                }

                // Returns whatever CMyTCP.Read returns; unlike the serial and FTDI streams, count
                // is not capped at the data available.
                bytesRead = _port.Read(buffer, offset, count);
                _totalBytesRead += bytesRead;
                return bytesRead;
            }
            catch
            {
                Close();
                return 0;
            }
        }

        public override bool Write(byte[] buffer, int offset, int count)
        {
            try
            {
                if (_port == null || !_port.IsOpen)
                {
                    return false;
                }

                if (count <= 0)
                {
                    return true;
                }

                // The counter assumes the whole range was sent. A failure shows up only as an
                // exception, which closes the connection.
                _port.Write(buffer, offset, count);
                _totalBytesWritten += count;
                return true;
            }
            catch
            {
                Close();
                return false;
            }
        }

    }
}
