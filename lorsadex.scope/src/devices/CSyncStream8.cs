using drabetia.share.devstream;

namespace lorsadex.scope.devices
{
    /// Frame sync count in bytes frames, count byte included, 256 bytes max (255 payload + 1 length)
    public class CSyncStream8 : CSyncStream
    {
        #region Public Members
        /// Add a frame length offset for D8 packetizing
        public int frameSizeHarmonic { get; set; }
        #endregion


        #region Constructors
        public CSyncStream8() : this(null) { }

        /// <summary>
        /// Uses 256 bytes because the length byte caps the payload at 255, plus the length byte
        /// itself.
        /// </summary>
        public CSyncStream8(CDevStream devStream) : base(256, devStream)
        {
            this.frameSizeHarmonic = 1;
        }
        #endregion

        // whether current packet length + 1 fits within the accumulated frame count, ie determines if we have a packet to read from.
        public override bool IsFrameSynced()
        {
            // Only one valid frame can be received at a time
            return (this.frameSize + 1) <= this.frameCount;
        }

        // returns integer representation of framebuffer[0] if we have any 
        public int frameSize
        {
            get
            {
                if (this.frameCount >= 1)
                {
                    return this.frameBuffer[0];
                }
                return 0;
            }
        }

        // another frame length byte, returns framebuffer[1] if we have it.
        public int frameCommand
        {
            get
            {
                if (this.frameCount >= 2)
                {
                    return this.frameBuffer[1];
                }
                return 0;
            }
        }

        // returns the byte at offset + 1 if it has been received, otherwise 0.
        public int frameReadAhead(int offset)
        {
            // Offset 0 is the byte after the length byte, so this needs offset + 2 bytes buffered.
            if (this.frameCount >= (offset + 2))
            {
                return this.frameBuffer[offset + 1];
            }
            return 0;
        }

        public override int Read()
        {
            try
            {
                if ((this.devStream != null) && (!IsFrameSynced()))
                {
                    if (this.frameCount < 1)
                    {
                        // Reads the length byte first, rounded up to a whole harmonic unit.
                        ReadN(this.frameSizeHarmonic - this.frameCount);
                    }

                    // A length of 0 leaves a 1-byte frame, which is synced after the first read.
                    if (!IsFrameSynced() && (this.frameSize > 0))
                    {
                        int maxRead = this.frameSize + 1 - this.frameCount;
                        // Rounds up to a multiple of frameSizeHarmonic; with harmonic 4 and 5
                        // bytes missing, it reads 8.
                        maxRead = (maxRead + this.frameSizeHarmonic - 1) / this.frameSizeHarmonic * this.frameSizeHarmonic;
                        // When rounding would overrun the 256-byte buffer, the partial frame is
                        // dropped to resync on the next length byte.
                        if (this.frameCount + maxRead > _frameBuffer.Length)
                        {
                            ClearFrameBuffer();
                        }
                        else
                        {
                            ReadN(maxRead);
                        }
                    }
                }
                return this._frameCount;
            }
            catch
            {
                return -1;
            }
        }
    }
}
