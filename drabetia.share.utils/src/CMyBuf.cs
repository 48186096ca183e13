/****************************************************************************
** File: CMyBuf.cs
** Description: The classes are used to contruct a buffer class to facilitate
                the data operations of hash, encryption, compress etc.
****************************************************************************/
using System;
using System.IO;

namespace drabetia.share.utils
{
    public class CMyBuf : IDisposable
    {
        /// <summary>
        /// release resource
        /// </summary>
        ~CMyBuf()
        {
            Dispose(false);
        }

        /// <summary>
        /// see: <see cref="System.IDisposable.Dispose()"/>
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private bool isDisposed = false;

        /// <summary>
        /// see: <see cref="System.IDisposable.Dispose()"/>
        /// </summary>
        /// <param name="disposing">
        /// true: safe to free managed resources.
        /// false: required to free unmanaged resources.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            if (isDisposed)
                return;

            try
            {
                if (disposing)
                {
                    Dispose_Buf();
                }
            }
            finally
            {
                isDisposed = true;
            }
        }
        #region internal resources
        private void Dispose_Buf()
        {
            if (_Buf != null)
            {
                _Buf.Close();
                _Buf.Dispose();
                _Buf = null;
            }
        }
        #endregion //internal resources

        private string name = "";

        /// <summary>
        /// empty
        /// </summary>
        public CMyBuf() { }

        /// <summary>
        /// copy constructor
        /// </summary>
        /// <param name="MyBuf">CMyBuf to assign from</param>
        public CMyBuf(CMyBuf MyBuf)
        {
            Write(MyBuf);
        }

        /// <summary>
        /// copy data from a specified stream
        /// </summary>
        /// <param name="data">the specified stream to reading data from</param>
        public CMyBuf(Stream data)
        {
            Write(data);
        }

        /// <summary>
        /// copy data from a file
        /// </summary>
        /// <param name="PathName">file path and name</param>
        public CMyBuf(string PathName)
        {
            Name = Path.GetFileName(PathName);
            WriteFile(PathName);
        }

        /// <summary>
        /// buffer name
        /// </summary>
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }

        private MemoryStream _Buf;
        private MemoryStream Buf
        {
            get
            {
                if (_Buf == null)
                {
                    _Buf = new MemoryStream();
                }
                return _Buf;
            }
        }

        /// <summary>
        /// shared instance stream, position: begin
        /// </summary>
        public MemoryStream sharedStreamBegin
        {
            get
            {
                Buf.Seek(0, SeekOrigin.Begin);
                return Buf;
            }
        }

        /// <summary>
        /// shared instance stream, position: current
        /// </summary>
        public MemoryStream sharedStreamCurrent
        {
            get
            {
                Buf.Seek(0, SeekOrigin.Current);
                return Buf;
            }
        }

        /// <summary>
        /// shared instance stream, position: end
        /// </summary>
        public MemoryStream sharedStreamEnd
        {
            get
            {
                Buf.Seek(0, SeekOrigin.End);
                return Buf;
            }
        }

        /// <summary>
        /// reads or sets the position within the current stream.
        /// </summary>
        public long Position
        {
            get
            {
                return Buf.Position;
            }
            set
            {
                Buf.Position = value;
            }
        }

        /// <summary>
        /// Sets the position within the current stream. 
        /// </summary>
        /// <param name="offset">
        /// A byte offset relative to the origin parameter.
        /// </param>
        /// <param name="loc">
        /// A value of type System.IO.SeekOrigin indicating the reference point
        /// used to obtain the new position.
        /// </param>
        /// <returns>the new position within the current stream.</returns>
        public long Seek(long offset, SeekOrigin loc)
        {
            Buf.Seek(offset, loc);
            return Position;
        }

        /// <summary>
        /// Sets the length of the current buf instance to the specified value.
        /// </summary>
        /// <param name="value">
        /// The value at which to set the length of the current buf.
        /// </param>
        public void SetLength(long value)
        {
            Buf.SetLength(value);
        }

        /// <summary>
        /// release all resources.
        /// </summary>
        public void ClearBuf()
        {
            ClearBuf(false);
        }

        /// <summary>
        /// clear internal buffer, but keep it decently.
        /// </summary>
        /// <param name="bDataOnly">
        /// True: only clear data.
        /// False: release all resources.
        /// </param>
        public void ClearBuf(bool bDataOnly)
        {
            if (_Buf == null)
                return;

            if (bDataOnly)
            {
                SetLength(0);
                return;
            }

            Dispose_Buf();
        }

        /// <summary>
        /// get copy of buffer data length.
        /// </summary>
        public long Length
        {
            get
            {
                try
                {
                    return Buf.Length;
                }
                catch
                {
                    return 0;
                }
            }
        }

        public static void transfer(Stream sin, Stream sout)
        {
            byte[] buffer = new byte[16 * 1024];

            int iRead;
            long iWrite = 0;
            while ((iRead = sin.Read(buffer, 0, buffer.Length)) > 0)
            {
                sout.Write(buffer, 0, iRead);
                iWrite += iRead;
            }
            sout.Flush();
        }
        /// <summary>
        /// supports writing some or all of a byte buffer to the stream.
        /// </summary>
        /// <param name="buffer">
        /// A byte buffer containing the data to write.
        /// </param>
        /// <param name="offset">
        /// The location in buffer to begin copying bytes.
        /// </param>
        /// <param name="count">the number of bytes to write.</param>
        /// <returns>current stream length.</returns>
        public long Write(byte[] buffer, int offset, int count)
        {
            if (buffer != null)
            {
                Buf.Write(buffer, offset, count);
            }
            return Buf.Length;
        }

        /// <summary>
        /// write all data of buffer.
        /// </summary>
        /// <param name="buffer">The byte array to write data to.</param>
        /// <returns>current stream length.</returns>
        public long Write(params byte[] buffer)
        {
            int c = 0;
            if (buffer != null)
            {
                c = buffer.Length;
            }
            return Write(buffer, 0, c);
        }

        /// <summary>
        /// write all data from specified stream.
        /// </summary>
        /// <param name="data">
        /// The specified stream to read data from.
        /// </param>
        /// <returns>current stream length.</returns>
        public long Write(Stream data)
        {
            try
            {
                transfer(data, sharedStreamCurrent);
            }
            catch (Exception)
            {
                ;
            }

            return Buf.Length;
        }

        /// <summary>
        /// write specified size of data from specified stream.
        /// </summary>
        /// <param name="data">
        /// The specified stream to read data from.
        /// </param>
        /// <param name="size">
        /// Data size to write, equals or less than data stream size.
        /// </param>
        /// <returns>current stream length.</returns>
        public long Write(Stream data, int size)
        {
            try
            {
                byte[] buffer = new byte[4 * 1024];
                while (size > 0)
                {
                    int iRead;
                    int s = buffer.Length;
                    if (s > size)
                        s = size;

                    iRead = data.Read(buffer, 0, s);
                    if (iRead <= 0)
                        break;

                    Write(buffer, 0, iRead);

                    size -= iRead;
                }
            }
            catch (Exception)
            {
                ;
            }

            return Buf.Length;
        }

        /// <summary>
        /// write all data from a specified file.
        /// </summary>
        /// <param name="PathName">file path and name.</param>
        /// <returns>current stream length.</returns>
        public long WriteFile(string PathName)
        {
            try
            {
                using (FileStream fs = new FileStream(PathName, FileMode.Open, FileAccess.Read,
                    FileShare.ReadWrite))
                {
                    Write(fs);
                }
            }
            catch (Exception)
            {
                ;
            }

            return Buf.Length;
        }

        /// <summary>
        /// write all data from a specified buffer.
        /// </summary>
        /// <param name="MyBuf">the specified buffer.</param>
        /// <returns>current stream length.</returns>
        public long Write(CMyBuf MyBuf)
        {
            if (MyBuf == null)
            {
                return Buf.Length;
            }
            return Write(MyBuf.sharedStreamBegin);
        }
        /// <summary>
        /// write buffer data from a specified string that should be decoded in UTF8.
        /// </summary>
        /// <param name="data">the specified string.</param>
        /// <returns>current stream length.</returns>
        public long WriteString(string data)
        {
            byte[] d = null;
            if (!string.IsNullOrEmpty(data))
            {
                d = System.Text.Encoding.UTF8.GetBytes(data);
            }
            return Write(d);
        }

        /// <summary>
        /// same as: write(data), write("\n");
        /// </summary>
        /// <param name="data">specified string.</param>
        /// <returns>current stream length.</returns>
        public long WriteLineLF(string data)
        {
            WriteString(data);
            return WriteString("\n");
        }

        /// <summary>
        /// same as: write(data), write("\r\n");
        /// </summary>
        /// <param name="data">specified string.</param>
        /// <returns>output lenght.</returns>
        public long WriteLineCRLF(string data)
        {
            WriteString(data);
            return WriteString("\r\n");
        }

        /// <summary>
        /// write string data in the form of name:value.
        /// </summary>
        /// <param name="name">name string.</param>
        /// <param name="value">value string</param>
        /// <returns>output length.</returns>
        public long WriteLineNameValue(string name, string value)
        {
            if (string.IsNullOrEmpty(name))
            {
                return Buf.Length;
            }

            string strOut = string.Format("{0}:{1}\n", name, (value ?? ""));
            return WriteString(strOut);
        }

        /// <summary>
        /// see: <see cref="object.ToString()"/>.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        public override string ToString()
        {
            string strRet;
            Dump(out strRet);
            return strRet;
        }

        /// <summary>
        /// get array of bytes.
        /// </summary>
        /// <returns>array of bytes.</returns>
        public byte[] ToBytes()
        {
            byte[] ret;
            Dump(out ret);
            return ret;
        }

        /// <summary>
        /// write buffer data to a specified stream.
        /// </summary>
        /// <param name="fs">the specified stream.</param>
        /// <returns>output length.</returns>
        public long Dump(Stream fs)
        {
            try
            {
                Buf.Seek(0, SeekOrigin.Begin);
                Buf.WriteTo(fs);
                return Buf.Length;
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// write buffer data to a file.
        /// </summary>
        /// <param name="PathName">file path and name.</param>
        /// <param name="append">same as file open flags.</param>
        /// <returns>output length.</returns>
        public long Dump(string PathName, bool append)
        {
            FileMode fmode = FileMode.Create;
            if (append)
            {
                fmode = FileMode.Append;
            }
            using (FileStream fs = new FileStream(PathName, fmode, FileAccess.Write, FileShare.ReadWrite))
            {
                return Dump(fs);
            }
        }

        /// <summary>
        /// write buffer data to a specified file.
        /// </summary>
        /// <param name="PathName">file path and name.</param>
        /// <returns>output length.</returns>
        public long Dump(string PathName)
        {
            return Dump(PathName, false);
        }

        /// <summary>
        /// copy buffer data to a specified buffer.
        /// </summary>
        /// <param name="retBuffer">specified buffer.</param>
        /// <returns>buffer length.</returns>
        public long Dump(out byte[] retBuffer)
        {
            retBuffer = null;
            try
            {
                retBuffer = Buf.ToArray();
                return retBuffer.Length;
            }
            catch
            {
                retBuffer = null;
                return 0;
            }
        }

        /// <summary>
        /// copy buffer data to a specified string.
        /// </summary>
        /// <param name="retString">specified string.</param>
        /// <returns>string length.</returns>
        public long Dump(out string retString)
        {
            retString = null;
            try
            {
                retString = System.Text.Encoding.UTF8.GetString(Buf.ToArray());
                return Buf.Length;
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// copy buffer data to a temporary file that is specified by Name
        /// property.
        /// </summary>
        /// <returns>data length.</returns>
        public long DumpToTemp()
        {
            // generate a tempory name.
            if (string.IsNullOrEmpty(Name))
            {
                Name = System.IO.Path.GetRandomFileName();
            }

            return Dump(Path.Combine(Path.GetTempPath(), Name));
        }

        public enum eCompressType
        {
            NULL,
            GZip,
            Deflate,
            Raw = Deflate,
        }

        /// <summary>
        /// compress data using a designated algorithm.
        /// </summary>
        /// <param name="CompressType">
        /// specified algorithm: GZip, Deflate.
        /// </param>
        /// <returns>
        /// 0 if success, or -1 if the CompressType is invalid.
        /// </returns>
        public int Compress(eCompressType CompressType)
        {
            if (Length <= 0)
            {
                return 0;
            }

            Stream cstream = null;
            MemoryStream ms = new MemoryStream();

            switch (CompressType)
            {
                case eCompressType.GZip:
                    cstream = new System.IO.Compression.GZipStream(ms,
                        System.IO.Compression.CompressionMode.Compress, true);
                    break;

                case eCompressType.Deflate:
                    cstream = new System.IO.Compression.DeflateStream(ms,
                        System.IO.Compression.CompressionMode.Compress, true);
                    break;

                default:
                    return -1;
            }

            Dump(cstream);

            Dispose_Buf();
            _Buf = ms;
            cstream.Dispose();

            return 0;
        }

        /// <summary>
        /// decompress data using a designated algorithm.
        /// </summary>
        /// <param name="CompressType">
        /// specified algorithm: GZip, Deflate.
        /// </param>
        /// <returns>
        /// 0 if success, or -1 if the CompressType or the data is invalid.
        /// </returns>
        public int Decompress(eCompressType CompressType)
        {
            if (Length <= 0)
            {
                return 0;
            }

            long len = Length;

            Stream slin = sharedStreamBegin;
            _Buf = null;

            Stream dstream = null;
            switch (CompressType)
            {
                case eCompressType.GZip:
                    dstream = new System.IO.Compression.GZipStream(slin,
                        System.IO.Compression.CompressionMode.Decompress, true);
                    break;
                case eCompressType.Deflate:
                    dstream = new System.IO.Compression.DeflateStream(slin,
                        System.IO.Compression.CompressionMode.Decompress, true);
                    break;
                default:
                    return -1;
            }

            try
            {
                transfer(dstream, sharedStreamCurrent);
            }
            catch (Exception)
            {
                Dispose_Buf();
                _Buf = (MemoryStream)slin;
                return -1;
            }
            finally
            {
                dstream.Dispose();
            }

            return 0;
        }

        /// <summary>
        /// compute hash code for internal data.
        /// </summary>
        /// <param name="HashType">algorithm for selection.</param>
        /// <returns>hash array.</returns>
        public byte[] Hash(CMyHash.eHashType HashType)
        {
            return CMyHash.Hash(HashType, sharedStreamBegin);
        }

        /// <summary>
        /// encrypt internal data.
        /// </summary>
        /// <param name="MyCrypto">encrypt instance to use.</param>
        /// <param name="cryptoType">algorithm to use.</param>
        /// <returns>0 if success, or the negative result of the encryption.</returns>
        public int Encrypt(CMyCrypto MyCrypto, CMyCrypto.eCryptoType cryptoType)
        {
            if (Length <= 0 || MyCrypto == null || cryptoType == CMyCrypto.eCryptoType.NULL)
            {
                return 0;
            }

            int iRet;
            MemoryStream ms = new MemoryStream();
            iRet = MyCrypto.Encrypt(sharedStreamBegin, ms, cryptoType);
            if (iRet < 0)
            {
                ms.Dispose();
                return iRet;
            }

            Dispose_Buf();
            _Buf = ms;

            return 0;
        }

        /// <summary>
        /// encrypt data using specified MyCrypto.
        /// </summary>
        /// <param name="MyCrypto">specified MyCrypto.</param>
        /// <returns>0 if success, -1 if there were exceptions.</returns>
        public int Encrypt(CMyCrypto MyCrypto)
        {
            return Encrypt(MyCrypto, MyCrypto.cryptoType);
        }

        /// <summary>
        /// decrypt internal data.
        /// </summary>
        /// <param name="MyCrypto">decrypt instance to use.</param>
        /// <param name="cryptoType">algorithm to use.</param>
        /// <returns>0 if success, or the negative result of the decryption.</returns>
        public int Decrypt(CMyCrypto MyCrypto, CMyCrypto.eCryptoType cryptoType)
        {
            if (Length <= 0 || MyCrypto == null || cryptoType == CMyCrypto.eCryptoType.NULL)
            {
                return 0;
            }

            int iRet;
            MemoryStream ms = new MemoryStream();
            iRet = MyCrypto.Decrypt(sharedStreamBegin, ms, cryptoType);
            if (iRet < 0)
            {
                ms.Dispose();
                return iRet;
            }

            Dispose_Buf();
            _Buf = ms;

            return 0;
        }
        /// <summary>
        /// decrypt data using specified MyCrypto.
        /// </summary>
        /// <param name="MyCrypto">specified MyCrypto.</param>
        /// <returns>0 if success, -1 if there were exceptions.</returns>
        public int Decrypt(CMyCrypto MyCrypto)
        {
            return Decrypt(MyCrypto, MyCrypto.cryptoType);
        }

        /// <summary>
        /// same as: <see cref="System.IO.Stream.Read(byte[], int, int)"/>.
        /// </summary>
        /// <param name="buffer">
        /// An array of bytes. When this method returns, the buffer contains the
        /// bytes that are read from the memory stream.
        /// </param>
        /// <param name="offset">
        /// The zero-based byte offset in buffer at which to begin storing the
        /// data read from the current stream.
        /// </param>
        /// <param name="count">
        /// The maximum number of bytes to be read from the current memory stream.
        /// </param>
        /// <returns>
        /// The total number of bytes read into the buffer. This can be less than
        /// the number of bytes requested if that number of bytes are not currently
        /// available, or zero if the end of the stream is reached.
        /// </returns>
        /// <exception cref="System.ArgumentException">
        /// offset and count describe an invalid range in buffer, or count is
        /// negative, or offset is negative.
        /// </exception>
        public int Read(byte[] buffer, int offset, int count)
        {
            return Buf.Read(buffer, offset, count);
        }

        /// <summary>
        /// read one line from stream, and throw the telminator;
        /// </summary>
        /// <param name="st">input stream</param>
        /// <param name="Line">line</param>
        /// <returns>
        /// -2: error, -1: EOF reached, 1: LF or CRLF as telminator
        /// </returns>
        public static int ReadLineRaw(Stream st, System.Text.StringBuilder Line)
        {
            int b, r;

            try
            {
                if (Line == null)
                {
                    Line = new System.Text.StringBuilder();
                }

                System.Collections.Generic.List<byte> bytes = new System.Collections.Generic.List<byte>();
                while (-1 != (b = st.ReadByte()))
                {
                    if (b == '\n')
                    {
                        if (bytes.Count > 0 && bytes[bytes.Count - 1] == '\r')
                        {
                            bytes.RemoveAt(bytes.Count - 1);
                        }
                        b = 1;//LF
                        break;
                    }

                    bytes.Add((byte)b);
                }
                Line.Append(System.Text.Encoding.UTF8.GetString(bytes.ToArray()));
                r = b;
            }
            catch
            {
                r = -2;
            }

            return r;
        }

        /// <summary>
        /// read one line from stream, and throw the telminator;
        /// </summary>
        /// <param name="Line">line</param>
        /// <returns>
        /// -2: error, -1: EOF reached, 1: LF or CRLF as telminator
        /// </returns>
        public int ReadLine(System.Text.StringBuilder Line)
        {
            return ReadLineRaw(sharedStreamCurrent, Line);
        }
    }
}
