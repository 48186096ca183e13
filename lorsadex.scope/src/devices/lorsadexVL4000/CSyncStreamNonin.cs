using drabetia.share.devstream;

namespace lorsadex.scope.devices.lorsadexVL4000
{
    #region Classes - sample stream frame decode

    /// <summary>
    /// Frames are 5 bytes. The first byte has bit 0x80 set, and the last byte is the byte-wrapped
    /// sum of the first four.
    /// </summary>
    internal class CSyncStreamNonin : CSyncStreamFixed
    {
        public CSyncStreamNonin(CDevStream devStream)
            : base(5, 5, devStream)
        {
        }

        public override bool IsFrameSynced()
        {
            // insufficient data for frame?
            if (frameCount < frameSizeFixed)
            {
                return false;
            }
            //------------------------------------------
            // scan the frame bytes for the first byte with the sync bit (0x80) set
            for (int i = 0; i < frameSizeFixed; ++i)
            {
                // Bytes before the sync byte are dropped, and false is returned so the frame is
                // checked again on the next call once more bytes have arrived.
                if ((frameBuffer[i] & 0x80) != 0)  // 128
                {
                    // clear data before packet pointer, get ready for next call at top of code above.
                    if (i > 0)
                    {
                        ClearFrameBuffer(i);
                        return false;
                    }
                    // found the packet pointer
                    break; 
                }
            }
            // no sync byte in the frame: drop these bytes and wait for more data
            if ((frameBuffer[0] & 0x80) == 0)
            {
                ClearFrameBuffer(frameSizeFixed);
                return false;
            }
            //------------------------------------------------
            // sum data bytes into check (last byte of the frame holds the checksum.)
            byte sumToCheck = 0;
            for (int i = 0; i < frameSizeFixed-1; ++i)
            {
                // The byte sum wraps modulo 256, which matches an 8-bit checksum.
                sumToCheck += frameBuffer[i];
            }
            // Byte 3 must not have bit 0x80 set. On failure, only the first byte is dropped so the
            // scan can resync on a later sync byte.
            if (sumToCheck == frameBuffer[frameSizeFixed-1] && (frameBuffer[3] & 0x80) == 0) // 0x80 = 128
            {
                return true;
            }
            ClearFrameBuffer(1);
            return false;
        }
    }

    #endregion Classes
}
