namespace lorsadex.scope.devices.lorsadexVL4000
{
    /// <summary>
    /// CRC-32 (IEEE 802.3) of a firmware image or a calibration block, as the VL4000 reports it.
    /// A null block counts as empty and gives 0.
    /// </summary>
    public static class CCrc32
    {
        public static uint Compute(byte[] data)
        {
            return System.IO.Hashing.Crc32.HashToUInt32(data);
        }
    }
}
