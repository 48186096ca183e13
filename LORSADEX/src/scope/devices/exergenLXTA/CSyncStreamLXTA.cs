using drabetia.share.devstream;

namespace lorsadex.scope.devices.exergenLXTA
{
    // CSyncStreamLXTA is used in several places
    // KEPT
    internal class CSyncStreamLXTA : CSyncStreamFixed                      // Leaving because this enables use of ModuleTimer
    {
        /// <summary>
        /// Fixed 12-byte frames.
        /// </summary>
        public CSyncStreamLXTA(CDevStream devStream) : base(12, 12, devStream) { }

        public override bool IsFrameSynced()
        {
            // Example Frame:
            //     TZ.15  13 10
            // 1 84 45 32 32 51 56 46 39 49 13 10

            // Note:    Code A:  SOH 		01h 
            //                    CR		0Dh
            //                    LF        0Ah

            if (frameCount < frameSizeFixed) return false;     // Not enough information for decode

            // A frame is accepted on SOH at index 0, CR at 10 and LF at 11. Bytes 1 to 9 are not
            // checked here.
            if (frameBuffer[0] != 0x01 || frameBuffer[10] != 0x0D || frameBuffer[11] != 0x0A)
            {
                // search for leading one
                for (int i = 1; i < frameCount; i++)
                {
                    if (frameBuffer[i] == 0x01)
                    {
                        ClearFrameBuffer(i);
                        return false;
                    }
                }
                //no leading one, clear the frame buffer
                ClearFrameBuffer();
                return false;
            }
            return true;
        }
    }
}
