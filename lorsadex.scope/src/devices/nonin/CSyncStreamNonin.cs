using drabetia.share.devstream;

namespace lorsadex.scope.devices.nonin
{
    internal class CSyncStreamNonin : CSyncStreamFixed
    {
        /// <summary>
        /// The last byte of each frame is a checksum over the bytes before it.
        /// </summary>
        public CSyncStreamNonin(CDevStream devStream) :
            base(5, 5, devStream)
        {
        }

        public override bool IsFrameSynced()
        {
            if (frameCount < frameSizeFixed)        // not enough data for a whole frame
                return false;

            // Only byte 0 may have bit 7 set. A later byte with it is moved to the front by
            // dropping the bytes ahead of it.
            for (int inx = 0; inx < frameSizeFixed; inx++)
            {
                // if high bit set at the wrong location, roll to the next location to try
                if ((frameBuffer[inx] & 0x80) > 0)
                {
                    if (inx > 0)
                    {
                        ClearFrameBuffer(inx);
                        return false;
                    }

                    break;
                }
            }

            // no sync byte in the frame: drop these bytes and wait for more data
            if ((frameBuffer[0] & 0x80) == 0)
            {
                ClearFrameBuffer(frameSizeFixed);
                return false;
            }

            int checksum = 0;
            for (int inx = 0; inx < frameSizeFixed - 1; inx++)
                checksum += frameBuffer[inx];

            // Only the low 8 bits of the sum count. Example: 0x81+0x10+0x20+0x30 = 0xE1.
            if ((byte)checksum == frameBuffer[frameSizeFixed - 1])
                return true;
            else
            {
                // On a mismatch, one byte is dropped and the sync is tried again.
                ClearFrameBuffer(1);
                return false;
            }
        }
    }
}
