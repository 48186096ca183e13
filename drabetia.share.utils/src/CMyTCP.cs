#nullable enable
using System;
using System.Net;
using System.Net.Sockets;

namespace drabetia.share.utils
{
    /// <summary>
    /// Wraps one TCP connection, opened either as a client or by accepting one peer on a listener.
    /// Messages are framed with a 4-byte big-endian length prefix.
    /// </summary>
    public class CMyTCP : IDisposable
    {
        private bool isDisposed = false;  // To detect redundant calls.

        private string? _serverIP;
        private int _serverPort;
        private int _timeoutMS;

        /// <summary>
        /// Metodo finalizador llamado por el Garbage Collector, cuando aun no se hubiera llamado al metodo Dispose.
        /// </summary>
        ~CMyTCP()
        {
            Dispose(false);
        }

        /// <summary>
        /// Metodo llamado por el codigo que quizas hubiera dejado de utilizar el estado.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);

            // Let the GC know not to call Finalize since we already called Dispose explicitly above.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Metodo generico llamado por el destructor o metodo Dispose,
        /// para liberar los estados de los tipos conocidos por .Net Framework,
        /// siempre que el parametro disposing sea true,
        /// porque si es false, los tipos conocidos por .Net Framework los liberara el GC cuando fuera innecesario
        /// </summary>
        /// <param name="disposing">Valor booleano que indica si se deben liberar tambien los tipos conocidos por .Net Framework, es true si se llama por el codigo y false si se llama por el finalizador</param>
        protected virtual void Dispose(bool disposing)
        {
            if (isDisposed)
            {
                return;  // This object has already been disposed.
            }

            // isDisposed is set in finally, so a failure while closing still marks the object
            // disposed and later calls do nothing.
            try
            {

                // The finalizer path leaves the client and listener alone.
                if (disposing)
                {

                    // Dispose Managed (.Net Framework objects) object here
                    Dispose_client();
                    Dispose_listener();
                }

            }
            finally
            {
                isDisposed = true;
            }

        }

        #region Conexion remota
        private bool _done;
        private TcpClient? _client;
        private NetworkStream? _stream;
        private TcpListener? _tcpListener;
        private int _pendingListen;
        private const int ReadBlockInitialCapacity = 64 * 1024;
        #endregion

        public CMyTCP()
        {
            _done = false;
            // A ReceiveTimeout of 0 means a blocking receive waits without limit.
            timeoutMS = 0;
        }

        public string? serverIP { get => _serverIP; set => _serverIP = value; }
        public int serverPort { get => _serverPort; set => _serverPort = value; }
        public int timeoutMS
        {
            get => _timeoutMS;
            set
            {
                _timeoutMS = value;
                // A new value is applied at once to a connected client.
                if (client != null)
                    client.ReceiveTimeout = _timeoutMS;
            }
        }

        public bool done { get => _done; set => _done = value; }
        public TcpClient? client { get => _client; private set => _client = value; }
        public NetworkStream? stream { get => _stream; private set => _stream = value; }
        /// <summary>
        /// Only checks that the references are set, not whether the peer is still connected.
        /// </summary>
        public bool IsOpen => client != null && stream != null ? true : false;
        public int pendingListen { get => _pendingListen; }
        /// <summary>
        /// Drops any current connection, then listens on serverIP, or on all interfaces if it is
        /// null or does not parse. Only one client is accepted. pendingListen stays 1 until that
        /// accept completes.
        /// </summary>
        public void OpenListen()
        {
            Close();
            _pendingListen = 1;
            if (!IPAddress.TryParse(_serverIP, out IPAddress? ipAddress))
                ipAddress = IPAddress.Any;
            _tcpListener = new TcpListener(ipAddress, _serverPort);
            _tcpListener.Start();
            _tcpListener.BeginAcceptTcpClient(DoAcceptTcpClientCallback, this);
        }
        /// <summary>
        /// Runs on a thread pool thread. If the listener was stopped first, EndAcceptTcpClient
        /// throws and the exception is swallowed. The listener keeps running after a client is
        /// accepted.
        /// </summary>
        private void DoAcceptTcpClientCallback(IAsyncResult ar)
        {
            try
            {
                _pendingListen--;
                if (_tcpListener != null)
                    client = _tcpListener.EndAcceptTcpClient(ar);
                if (client != null)
                    stream = client.GetStream();
            }
            catch (Exception)
            {

            }

        }
        public bool Open()
        {
            CloseInternal();
            try
            {
                // Resolves the host and connects synchronously. On failure both client and stream
                // are left null.
                client = new TcpClient(_serverIP, _serverPort);//Cliente
                if (client == null)
                    return false;
                stream = client.GetStream();
                if (stream != null)
                    return true;
            }
            catch (SocketException)
            {
            }
            catch (Exception)
            {
            }
            CloseInternal();
            return false;
        }
        private void CloseInternal()
        {
            Dispose_client();
            Dispose_listener();
        }

        private void Dispose_client()
        {
            try
            {
                if (client != null)
                    client.Close();
            }
            finally
            {
                stream = null;
                client = null;
            }
        }
        private void Dispose_listener()
        {
            try
            {
                if (_tcpListener != null)
                    _tcpListener.Stop();
            }
            finally
            {
                _tcpListener = null;
            }
        }

        public void Close()
        {
            CloseInternal();
        }

        public bool Write(byte[] buffer, int offset, int size)
        {
            if (!IsOpen)
                return false;
            // An empty write succeeds without touching the stream.
            if (size == 0)
                return true;
            try
            {
                stream!.Write(buffer, offset, size);
            }
            catch (Exception)
            {
                // Any write error drops the connection.
                Close();
                return false;
            }
            return true;
        }
        /// <summary>
        /// The prefix holds the payload length, big-endian. Example: 300 bytes gives 00 00 01 2C.
        /// Characters outside ASCII are encoded as '?'. An empty message sends nothing, not even a
        /// prefix.
        /// </summary>
        public bool WriteBlock(string Message)
        {
            try
            {
                if (Message.Length == 0)
                    return true;
                byte[] Data = System.Text.Encoding.ASCII.GetBytes(Message);
                int Size = Data.Length;
                byte[] SizeBuffer = new byte[4];
                for (int i = 4; i > 0;)
                {
                    SizeBuffer[--i] = (Byte)(Size & 255);
                    Size >>= 8;
                }
                // The result is ignored here. A failed write closes the connection, so the next
                // Write returns false.
                Write(SizeBuffer, 0, SizeBuffer.Length);
                return Write(Data, 0, Data.Length);
            }
            catch (Exception)
            {
                Close();
                return false;
            }
        }
        public int Read(byte[] buffer, int offset, int size)
        {
            int res = 0;
            try
            {
                if (!IsOpen)
                    return 0;
                // Never blocks: returns 0 when nothing is buffered yet.
                if (!stream!.DataAvailable)
                    return res;
                res = stream.Read(buffer, offset, size);
                // A 0 from Read means the peer closed the connection.
                if (res == 0) // Conexión cerrada
                    Close();
                return res;
            }
            catch (Exception ex)
            {
                if (ex.InnerException != null && ex.InnerException.GetType().Name.Equals("SocketException"))
                {
                    // Socket error 10060 returns 0 and keeps the connection. Any other failure
                    // closes it.
                    if (10060 == ((SocketException)ex.InnerException).ErrorCode)
                        return 0;
                }
                Close();
                return 0;
            }
        }
        /// <summary>
        /// Returns the whole frame, including its four prefix bytes, or null. Here the prefix value
        /// counts those four bytes itself, so values below 4 close the connection. With bWait
        /// false, the call gives up when no byte of the prefix is available.
        /// </summary>
        public byte[]? ReadBlock(bool bWait)
        {
            try
            {
                int iSize;
                int Total = 0;
                int len; ;
                byte[] SizeBuffer = new byte[4];
                if (bWait)
                    client!.ReceiveTimeout = timeoutMS;
                else
                    client!.ReceiveTimeout = 1;
                // The prefix gets at most four read attempts while none of it has arrived. Once
                // part of it has arrived, the rest is read with a blocking wait.
                for (int iWhile = SizeBuffer.Length; iWhile > 0 || Total > 0; iWhile--)
                {
                    if (!this.IsOpen || done)
                        return null;
                    len = Total == 0 ? Read(SizeBuffer, Total, SizeBuffer.Length - Total) : ReadPending(SizeBuffer, Total, SizeBuffer.Length - Total);
                    Total += len;
                    if (SizeBuffer.Length == Total)
                        break;
                    if (!bWait && Total == 0)
                        return null;
                    client.ReceiveTimeout = timeoutMS;
                }
                if (SizeBuffer.Length != Total)
                    return null;
                iSize = SizeBuffer[0];
                for (int i = 1; i < SizeBuffer.Length; i++)
                {
                    // The multiply is unchecked, so a first byte of 0x80 or more wraps negative
                    // and takes the close branch below.
                    iSize *= 256;
                    iSize += SizeBuffer[i];
                }
                if (iSize < SizeBuffer.Length)
                {
                    Close();
                    return null;
                }
                // The buffer starts at no more than 64 KiB and doubles until it reaches iSize.
                // Example: iSize 200000 grows 65536, 131072, 200000. The long cast keeps the
                // doubling from overflowing.
                byte[] Data = new byte[Math.Min(iSize, ReadBlockInitialCapacity)];
                for (int i = 0; i < SizeBuffer.Length; i++)
                    Data[i] = SizeBuffer[i];
                while (Total < iSize)
                {
                    if (!this.IsOpen || done)
                        return null;
                    if (Total == Data.Length)
                        Array.Resize(ref Data, (int)Math.Min((long)iSize, (long)Data.Length * 2));
                    int FaltaPorRecibir = Data.Length - Total;
                    len = ReadPending(Data, Total, (FaltaPorRecibir));
                    Total += len;
                    // A read that gets no bytes abandons the frame and returns null.
                    if (len == 0)
                        return null;
                }
                return Data;
            }
            catch (Exception)
            {
                Close();
                return null;
            }
        }

        /// <summary>
        /// Blocking read of the rest of a frame, waiting up to timeoutMS. Errors propagate to the caller.
        /// </summary>
        private int ReadPending(byte[] buffer, int offset, int size)
        {
            if (!IsOpen)
                return 0;
            client!.ReceiveTimeout = timeoutMS;
            int res = stream!.Read(buffer, offset, size);
            if (res == 0)
                Close();
            return res;
        }

    }
}
