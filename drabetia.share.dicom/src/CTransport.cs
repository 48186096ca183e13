using System;
using System.IO;
using System.Net.Sockets;
using drabetia.share.utils;

namespace drabetia.share.dicom
{
    /// <summary>
    /// The byte stream of one DICOM association, read one PDU at a time.
    /// </summary>
    public abstract class CTransport : ITransport, IDisposable
    {
        protected Stream stream;

        public virtual bool isOpen => stream != null;

        /// <summary>
        /// Incoming bytes are waiting (for example an A-ABORT while sending).
        /// </summary>
        public virtual bool isDataAvailable => false;

        public void Write(CMyBuf myBuf)
        {
            byte[] bytes = myBuf.ToBytes();
            Write(bytes, 0, bytes.Length);
        }

        public virtual void Write(byte[] buffer, int offset, int count)
        {
            stream.Write(buffer, offset, count);
        }

        /// <summary>
        /// Reads one PDU: the 6-byte header (type, reserved, big-endian length) and its body.
        /// Throws DicomException when the stream ends or no bytes come within timeoutMilliSec.
        /// </summary>
        public void ReadPDUFrame(out byte[] head, out byte[] data, long timeoutMilliSec, bool throwOnTimeout)
        {
            head = new byte[6];
            data = null;
            try
            {
                ReadFull(head, timeoutMilliSec);
                data = new byte[CDicomHelper.BytesToUInt32(head, 2, true)];
                ReadFull(data, timeoutMilliSec);
            }
            catch (IOException ex)
            {
                if (!throwOnTimeout)
                {
                    head = null;
                    return;
                }
                throw new DicomException("Read PDU failed: " + ex.Message);
            }
        }

        private void ReadFull(byte[] buffer, long timeoutMilliSec)
        {
            if (stream.CanTimeout)
                stream.ReadTimeout = timeoutMilliSec > 0 && timeoutMilliSec < int.MaxValue ? (int)timeoutMilliSec : System.Threading.Timeout.Infinite;
            for (int offset = 0; offset < buffer.Length;)
            {
                int n = stream.Read(buffer, offset, buffer.Length - offset);
                if (n <= 0)
                    throw new DicomException("Connection closed by peer");
                OnReceived(buffer, offset, n);
                offset += n;
            }
        }

        protected virtual void OnReceived(byte[] buffer, int offset, int count) { }

        public virtual void Dispose()
        {
            stream?.Dispose();
            stream = null;
        }
    }

    /// <summary>
    /// TCP connection to a DICOM peer, opened by the constructor. With capture set, every byte
    /// received is also written to captureFile, which CTransportDbgMWL can replay.
    /// </summary>
    public class CTransportIP : CTransport
    {
        private readonly TcpClient client = new TcpClient();
        private FileStream captureStream;

        public CTransportIP(string ip, int port) : this(ip, port, false, null) { }

        public CTransportIP(string ip, int port, bool capture, string captureFile)
        {
            try
            {
                client.Connect(ip, port);
            }
            catch (SocketException ex)
            {
                client.Dispose();
                throw new DicomException(string.Format("Cannot connect to {0}:{1}: {2}", ip, port, ex.Message));
            }
            stream = client.GetStream();
            if (capture)
                captureStream = File.Create(captureFile);
        }

        public override bool isOpen => stream != null && client.Connected;
        public override bool isDataAvailable => client.Available > 0;

        protected override void OnReceived(byte[] buffer, int offset, int count)
        {
            captureStream?.Write(buffer, offset, count);
        }

        public override void Dispose()
        {
            captureStream?.Dispose();
            captureStream = null;
            base.Dispose();
            client.Dispose();
        }
    }

    /// <summary>
    /// Replays a stream captured by CTransportIP (it starts with the A-ASSOCIATE-AC); writes are
    /// dropped.
    /// </summary>
    public class CTransportDbgMWL : CTransport
    {
        public CTransportDbgMWL(string file)
        {
            stream = File.OpenRead(file);
        }

        public override bool isOpen => stream != null && stream.Position < stream.Length;

        public override void Write(byte[] buffer, int offset, int count) { }
    }
}
