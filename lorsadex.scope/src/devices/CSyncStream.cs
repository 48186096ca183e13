using drabetia.share.devstream;
using drabetia.share.utils;

namespace lorsadex.scope.devices
{
    /// <Summary> A class to implement SynStream dataframing that can represent device specific dataframing.</Summary>
    public abstract class CSyncStream
    {
        #region Private and Public Members
        /// <summary>
        /// Concrete stream framers subclass this; the buffer holds the received bytes, and only the
        /// first _frameCount of them are valid.
        /// </summary>
        private CDevStream _devStream;
        protected int _frameCount;
        private readonly int _frameBufferSize;
        protected byte[] _frameBuffer;
        #endregion

        // whether a whole frame is available in the buffer
        public abstract bool IsFrameSynced();

        // read from the stream into the frame buffer
        public abstract int Read();

        public CSyncStream(int frameBufferSize) : this(frameBufferSize, null) { }

        // returns CDevStream._devStream
        public CDevStream devStream
        {
            get { return _devStream; }
        }

        // Store wrapper for Stream type we are using.
        public void SetStream(CDevStream devStream)
        {
            _devStream = devStream;
        }


        // Construct oneself to fit a particular kind of message
        #region Constructors
        public CSyncStream(int frameBufferSize, CDevStream devStream)
        {
            // A negative size is clamped to 0, and a size of 0 leaves _frameBuffer null, so
            // subclasses must check for null before reading.
            if (frameBufferSize < 0)
            {
                frameBufferSize = 0;
            }
            this._frameBufferSize = frameBufferSize;

            if (frameBufferSize > 0)
            {
                this._frameBuffer = new byte[frameBufferSize];
            }

            // Called through the private method because the virtual override would run before the
            // subclass constructor has set up its fields.
            ClearFrameBuffer_private();

            // Store the data stream for what we're adding dataframing for
            SetStream(devStream);
        }
        #endregion

        #region Frame Buffering

        // get how much, returns this._frameCount.
        internal int frameCount
        {
            get { return _frameCount; }
        }

        // return this._frameBufferSize.
        public int frameBufferSize
        {
            get { return _frameBufferSize; }
        }

        // returns this._frameBuffer, the data stream.
        internal byte[] frameBuffer
        {
            get { return _frameBuffer; }
        }

        // reduce member ._frameCount to 0.
        private void ClearFrameBuffer_private()
        {
            _frameCount = 0;
        }

        // call the private 0 count fn.
        public virtual void ClearFrameBuffer()
        {
            ClearFrameBuffer_private();
        }

        // Call with amount of count to 'catch' that chunk and throw out rest of the frameBuffer.
        protected void ClearFrameBuffer(int count)
        {
            // Discards the first count bytes and shifts the rest to the front; a count of zero or
            // less does nothing.
            if (count <= 0)
            {
                return;
            }
            else if (count >= _frameCount)
            {
                // Everything gets cleared
                ClearFrameBuffer();
            }
            else
            {
                // Only the requested number of bytes get taken
                int j = count;
                // Example: with _frameCount 10 and count 4, bytes 4 to 9 move to 0 to 5 and
                // _frameCount becomes 6.
                int i = 0;
                while (j < _frameCount)
                {
                    _frameBuffer[i++] = _frameBuffer[j++];
                }
                _frameCount -= count;
            }
        }
        #endregion Frame Buffering


        // reads up to bytesToRead bytes from the stream and appends them to the frame buffer, unless a frame is already synced.
        protected virtual void ReadN(int bytesToRead)
        {
            // Does nothing once a frame is synced, so a complete frame is never overwritten before
            // the caller consumes it.
            if (devStream != null && (!IsFrameSynced()) && (bytesToRead > 0))
            {
                // The caller must keep _frameCount plus bytesToRead within _frameBuffer.Length.
                int bytesRead = devStream.Read(_frameBuffer, _frameCount, bytesToRead);
                if (bytesRead > 0)
                {
                    _frameCount += bytesRead;
                }
            }
        }
    }
}
