using System;
using System.Text;
using System.Collections.Generic;

using drabetia.share.devstream;
using drabetia.share.utils;

namespace lorsadex.scope.devices
{
    /// <summary>
    /// Base for framing a device byte stream. Bytes collect in _frameBuffer and _frameCount counts
    /// the valid ones from index 0. Subclasses decide when a frame is complete.
    /// </summary>
    public abstract class CSyncStream
    {
        private CDevStream _devStream;

        protected int _frameCount;

        private readonly int _frameBufferSize;
        protected byte[] _frameBuffer;

        /// <summary>
        /// True if a complete frame, i.e. message, is ready within the provided stream of bytes
        /// </summary>
        /// <returns></returns>
        public abstract bool IsFrameSynced();

        /// <summary>
        /// Reads from the stream until a frame is synced. May read nothing or several calls.
        /// </summary>
        /// <returns>The number of bytes read in this call. -1 if the stream is broken.</returns>
        public abstract int Read();

        public CSyncStream(int frameBufferSize)
            : this(frameBufferSize, null)
        {
        }

        public CSyncStream(int frameBufferSize, CDevStream devStream)
        {
            // A negative size is clamped to 0, and a size of 0 leaves _frameBuffer null.
            if (frameBufferSize < 0)
            {
                frameBufferSize = 0;
            }
            _frameBufferSize = frameBufferSize;
            if (frameBufferSize > 0)
            {
                _frameBuffer = new byte[frameBufferSize];
            }
            this.ClearFrameBuffer_private();

            this.SetStream(devStream);
        }

        public CDevStream devStream
        {
            get
            {
                return _devStream;
            }
        }

        public void SetStream(CDevStream devStream)
        {
            _devStream = devStream;
        }

        internal int frameCount
        {
            get
            {
                return _frameCount;
            }
        }
        public int frameBufferSize
        {
            get
            {
                return _frameBufferSize;
            }
        }

        internal byte[] frameBuffer
        {
            get
            {
                return _frameBuffer;
            }
        }
        private void ClearFrameBuffer_private()
        {
            _frameCount = 0;
        }

        /// <summary>
        /// Removes all saved bytes from the frame buffer. Often a NextFrame() is preferred 
        /// </summary>
        public virtual void ClearFrameBuffer()
        {
            this.ClearFrameBuffer_private();
        }

        /// <summary>
        /// Removes up to count bytes from the frame buffer.
        /// If the frame buffer has more bytes than count, those bytes are kept and moved up.
        /// If the buffer has up to count bytes, it is effectively cleared.
        /// </summary>
        /// <param name="count"></param>
        protected void ClearFrameBuffer(int count)
        {
            // Example: _frameCount 10 and count 4 moves bytes 4..9 to 0..5 and leaves _frameCount
            // at 6. A count at or above _frameCount calls the virtual ClearFrameBuffer, so
            // overrides run.
            if (count <= 0)
            {
                return;
            }

            if (count >= _frameCount)
            {
                ClearFrameBuffer();
            }
            else
            {
                int iRead = count;
                int iWrite = 0;
                while (iRead < _frameCount)
                {
                    _frameBuffer[iWrite++] = _frameBuffer[iRead++];
                }
                _frameCount -= count;
            }
        }

        protected virtual void ReadN(int bytesToRead)
        {
            // Does nothing once a frame is synced, so a complete frame stays in place until the
            // caller clears it. A zero or negative nread leaves the count unchanged.
            if ((devStream != null) && (!IsFrameSynced()))
            {
                if (bytesToRead > 0)
                {
                    int nread = devStream.Read(_frameBuffer, _frameCount, bytesToRead);
                    if (nread > 0)
                    {
                        _frameCount += nread;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Length-prefixed frames. Byte 0 holds the number of bytes that follow (0..255), so a whole
    /// frame fits the 256-byte buffer.
    /// </summary>
    public class CSyncStream8 : CSyncStream
    {
        public CSyncStream8()
            : this(null)
        {
        }

        /// <summary>
        /// Read the sync stream with 1 byte frame lengths.
        /// </summary>
        /// <param name="devStream">If null, use SetStream() before calling Read().</param>
        public CSyncStream8(CDevStream devStream)
            : base(256, devStream)
        {
            frameSizeHarmonic = 1;
        }

        public override bool IsFrameSynced()
        {
            // Complete when the size byte plus frameSize bytes are buffered. With an empty buffer
            // this is false. A size byte of 0 is a complete frame by itself.
            return (frameSize + 1) <= frameCount;
        }

        /// <summary>
        /// 0..255 number of bytes in the frame after this count byte
        /// </summary>
        public int frameSize
        {
            get
            {
                if (frameCount >= 1)
                    return _frameBuffer[0];
                else
                    return 0;
            }
        }

        /// <summary>
        /// After reading, the number of bytes if read will be an even multiple of this harmonic. 
        /// </summary>
        public int frameSizeHarmonic
        {
            get;
            set;
        }

        /// <summary>
        /// Returns 0 until two bytes are buffered, which looks the same as a real 0.
        /// </summary>
        public int frameCommand
        {
            get
            {
                if (frameCount >= 2)
                    return _frameBuffer[1];
                else
                    return 0;
            }
        }

        /// <summary>
        /// Offset 0 gives the same byte as frameCommand. Returns 0 when that byte is not buffered
        /// yet.
        /// </summary>
        public int frameReadAhead(int offset)
        {
            if (frameCount >= (offset + 2))
                return _frameBuffer[offset + 1];
            else
                return 0;
        }

        public override int Read()
        {
            try
            {
                if ((devStream != null) && (!IsFrameSynced()))
                {
                    //read the size if there is not a size
                    if (frameCount < 1)
                    {
                        // With harmonic 1 this reads just the size byte. A larger harmonic reads
                        // the size byte together with the bytes after it in one block.
                        ReadN(frameSizeHarmonic - frameCount);
                    }

                    //read the bytes after the size if there is enough buffer
                    if ((!IsFrameSynced()) && (this.frameSize > 0))
                    {
                        int toRead = (this.frameSize + 1) - frameCount;
                        // Rounds up to a multiple of the harmonic. Example: 5 bytes left with
                        // harmonic 4 reads 8, so bytes past the frame end can be read.
                        toRead = ((toRead + frameSizeHarmonic - 1) / frameSizeHarmonic) * frameSizeHarmonic;
                        //keep the buffer out of hyper-wrong frame sizes like hacked up or application didn't clear after processing for long time.
                        if((frameCount + toRead) > _frameBuffer.Length)
                        {
                            // After dropping everything, the next byte read is taken as a new size
                            // byte.
                            ClearFrameBuffer();
                        }
                        else
                        {
                            ReadN(toRead);
                        }
                    }
                }
                // This is the total buffered count, including bytes from earlier calls.
                return (_frameCount);
            }
            catch
            {
                return -1;
            }
        }
    }

    /// <summary>
    /// Line framing. Bytes are gathered up to LF (10), then the line is parsed into NameValParsed.
    /// The base buffer is 1 byte, so each loop pass handles one byte.
    /// </summary>
    public class CSyncStreamAscii : CSyncStream
    {

        private bool _IsFrameSynced;
        private System.Text.StringBuilder lineBuffer;

        public CSyncStreamAscii() : this(null) { }
        public List<string> NameValParsed = new List<string>();
        char[] valSeperator = new char[] { ',' };

        public CSyncStreamAscii(CDevStream devStream)
            : base(1, devStream)
        {
            _IsFrameSynced = false;
            lineBuffer = new System.Text.StringBuilder();
        }

        public override bool IsFrameSynced()
        {
            return _IsFrameSynced;
        }

        public string Name { get { return NameVal(0); } }
        public string Val { get { return NameVal(1); } }

        public string NameVal(int idx)
        {
            // A missing field gives an empty string rather than throwing.
            if (NameValParsed.Count <= idx) return "";
            return NameValParsed[idx];
        }

        public string LineBuffer { get { return lineBuffer.ToString(); } }

        public override void ClearFrameBuffer()
        {
            _IsFrameSynced = false;
            if (lineBuffer != null)
                lineBuffer.Length = 0;
        }

        public override int Read()
        {
            //reassemble bytes until a line feed is reached
            try
            {
                if ((devStream != null) && (!IsFrameSynced()))
                {
                    // Read one character at a time because CRC is often required to ID messages and must be passed along after they are read
                    while (devStream.Read(_frameBuffer, 0, _frameBuffer.Length) > 0)
                    {
                        // NOT LF, keep reading 
                        if (_frameBuffer[0] != 10)
                        {
                            lineBuffer.Append((char)_frameBuffer[0]);
                            if (lineBuffer.Length < 4096 /*MAX_MESSAGE_SIZE = 4096*/)
                            {
                                continue;
                            }
                            else
                            {
                                // A line reaching 4096 characters is dropped without syncing, and
                                // the next call starts a fresh line.
                                lineBuffer.Length = 0; // semi-valid message, too long 
                                break;
                            }
                        }
                        // END OF LINE

                        _IsFrameSynced = true;
                        // lineBuffer is kept until ClearFrameBuffer, so LineBuffer still returns
                        // the raw line after sync.
                        string  sentence = lineBuffer.ToString();
                        drabetia.share.utils.CMyNameVal.ParseLine(":", sentence, NameValParsed);
                        break;
                    }
                }
                // Returns 0 both for an empty line and after an overlong one is dropped.
                // IsFrameSynced tells them apart.
                return (lineBuffer.Length);
            }
            catch
            {
                return -1;
            }
        }

        /// <summary>
        /// Splits on commas and skips empty entries. An entry that int.Parse rejects is logged and
        /// skipped, so "1,,x,3" gives [1, 3].
        /// </summary>
        public List<int> SplitInt(string val)
        {  
            List<int> retVal = new List<int>();

            if (!String.IsNullOrEmpty(val))
            {
                string[] strs = val.Split(valSeperator, StringSplitOptions.RemoveEmptyEntries);
                if (strs != null)
                {
                    foreach (var str in strs)
                    {
                        try
                        {
                            retVal.Add(int.Parse(str));
                        }
                        catch (Exception ex)
                        {
                            CLogger.Log.Error(ex);
                        }
                    }
                }
            }

            return retVal;
        }
    }

    /// <summary>
    /// Fixed-size frames. frameSizeFixed is clamped to 0..frameBufferSize.
    /// </summary>
    abstract class CSyncStreamFixed : CSyncStream
    {
        private readonly int _frameSizeFixed;

        /// <param name="frameBufferSize">This must be large enough for framesizeFixed, but larger buffer is less responsive.</param>
        internal CSyncStreamFixed(int frameSizeFixed, int frameBufferSize, CDevStream devStream)
            : base(frameBufferSize, devStream)
        {
            if (frameSizeFixed < 0)
            {
                frameSizeFixed = 0;
            }
            else if (frameSizeFixed > frameBufferSize)
            {
                frameSizeFixed = frameBufferSize;
            }
            _frameSizeFixed = frameSizeFixed;
        }

        public int frameSizeFixed
        {
            get
            {
                return _frameSizeFixed;
            }
        }

        public override int Read()
        {
            try
            {
                if ((devStream == null) || (_frameBuffer == null) || (_frameCount >= _frameBuffer.Length))
                {
                    return _frameCount;
                }

                // Asks for all free space. ReadN still does nothing once the subclass reports a
                // synced frame.
                int toRead = _frameBuffer.Length - _frameCount;
                ReadN(toRead);

                return _frameCount;
            }
            catch
            {
                return -1;
            }
        }
        internal virtual void NextFrame()
        {
            // Drops exactly one frame and shifts any bytes after it to the front, so a partly read
            // next frame is kept.
            ClearFrameBuffer(frameSizeFixed);
        }

    }

}
