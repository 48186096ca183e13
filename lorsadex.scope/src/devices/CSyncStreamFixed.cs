using drabetia.share.devstream;

namespace lorsadex.scope.devices
{
    internal abstract class CSyncStreamFixed : CSyncStream
    {
        #region Private and Public Members
        private readonly int _frameSizeFixed;
        #endregion


        // constructor for a CSyncStream class with this->_frameSizeFixed=frameSizeFixed
        #region Constructors
        internal CSyncStreamFixed(int frameSizeFixed, int frameBufferSize, CDevStream devStream) : base(frameBufferSize, devStream)
        {
            // Clamped into the range 0 to frameBufferSize, so NextFrame never discards more than
            // the buffer can hold.
            if (frameSizeFixed < 0)
            {
                frameSizeFixed = 0;
            }
            else if (frameSizeFixed > frameBufferSize)
            {
                frameSizeFixed = frameBufferSize;
            }
            _frameSizeFixed = frameSizeFixed;
        } // end contructor
        #endregion Constructors

        // get _frameSizeFixed
        public int frameSizeFixed
        {
            get { return _frameSizeFixed; }
        }

        // fill the remaining frame buffer from the stream; returns the byte count, or -1 on error.
        public override int Read()
        {
            try
            {
                // A full buffer returns its count without reading, until NextFrame or a clear
                // makes room.
                if ((devStream == null) || (_frameBuffer == null) || (_frameCount >= _frameBuffer.Length))
                {
                    return _frameCount;
                }

                int maxRead = _frameBuffer.Length - _frameCount;
                ReadN(maxRead);

                return _frameCount;
            }
            catch
            {
                // Any stream error returns -1, and the buffered bytes are kept.
                return -1;
            }
        }

        // read next in packet, want to be overrwritable.
        internal virtual void NextFrame()
        {
            // Drops one fixed-size frame and keeps any bytes of the next frame that are already
            // buffered.
            ClearFrameBuffer(this.frameSizeFixed);
        }
    }
}
