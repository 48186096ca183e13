/*
 * Decides whether the receive buffer starts with one valid fixed-size frame, and hands leading
 * bytes to ClearFrameBuffer to resync when it does not.
 */
using drabetia.share.devstream;

namespace lorsadex.scope.devices.lorsadexVL4000
{
    internal class CSyncStreamNonin : CSyncStreamFixed
    {
        /*===== members ================================================================*/

        /*==============================================================================*/

        public CSyncStreamNonin(CDevStream devStream) : base(5, 5, devStream) { }

        /*==============================================================================*/

        public override bool IsFrameSynced() {
            // Waits until a full frame of frameSizeFixed bytes has arrived.
            if (frameCount < frameSizeFixed) {
                return false;
            }

            // check if the fixed location has a sync bit
            for (int i = 0; i < frameSizeFixed; i++) {
                if ((frameBuffer[i] & 0x80) != 0) {
                    if (i <= 0) {
                        break;
                    }
                    ClearFrameBuffer(i);
                    return false;
                }
            }

            if ((frameBuffer[0] & 0x80) == 0) {
                ClearFrameBuffer(1);
                return false;
            }

            byte chk = 0;
            for (int i = 0; i < frameSizeFixed - 1; i++) {
                chk += frameBuffer[i];
            }

            // The byte sum of all but the last byte, wrapping at 256, must equal the last byte,
            // and byte 3's high bit must be clear. For example, 0x81, 0x10, 0x20, 0x05 need
            // checksum 0xB6.
            if (
                (chk == frameBuffer[frameSizeFixed - 1])
                    &&
                ((frameBuffer[3] & 0x80) == 0)
                ) {
                return true;
            }

            // out of sync
            ClearFrameBuffer(1);
            return false;
        }

        /*==============================================================================*/
    }
}
