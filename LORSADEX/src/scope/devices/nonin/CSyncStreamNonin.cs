using lorsadex.scope;

namespace lorsadex.scope.devices.nonin
{
    internal class CSyncStreamNonin : CSyncStreamFixed
    {
        /// <summary>
        /// Fixed 5-byte frames.
        /// </summary>
        public CSyncStreamNonin(drabetia.share.devstream.CDevStream devStream) : base(5, 5, devStream) { }

        /*
        init:
        Byte 1 MSB =1 Byte 2: D15 <=> D8  Byte 3 :D7 <=> D0 Byte 4: Most significant 4 bits: Record Number Byte 5: Modulo 256 checksum
		*/

        public override bool IsFrameSynced()
        {
            byte csum = 0;
            int i;

            if (frameCount < frameSizeFixed) return false;

            // was Bit 7 ever set in earlier chars?
            for (i = 0; i < frameSizeFixed; i++)
            {
                // A byte with bit 7 set marks the start of a frame. If one appears after index 0,
                // the bytes before it are dropped so it moves to the front.
                if ((frameBuffer[i] & 0x80) != 0)
                {
                    if (i <= 0) break;
                    ClearFrameBuffer(i);
                    return false;
                }
            }

            // no sync byte in the frame: drop these bytes and wait for more data
            if ((frameBuffer[0] & 0x80) == 0)
            {
                ClearFrameBuffer(frameSizeFixed);
                return false;
            }

            // The checksum is the sum of bytes 0 to 3, wrapped to a byte. Example:
            // 0x81+0x12+0x34+0x05 gives 0xCC.
            for (i = 0; i < frameSizeFixed - 1; i++) csum = (byte)(csum + frameBuffer[i]);
            if (csum == frameBuffer[frameSizeFixed - 1]) return true;

            // On a checksum mismatch, drop one byte and try again from the next position.
            ClearFrameBuffer(1);
            return false;
        }
    }
}
