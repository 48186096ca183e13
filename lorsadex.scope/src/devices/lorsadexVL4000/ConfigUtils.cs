using drabetia.share.devstream;

namespace lorsadex.scope.devices.lorsadexVL4000
{
    /// <summary>
    /// Device config keys of the Doppler ROM CRC values kept with the VL4000 settings.
    /// </summary>
    internal static class ConfigUtils
    {
        internal static string Badge_GetDopCrcHiKey()
        {
            return CDevStream.FormatKeyName("Badge", "DopCrcHi");
        }

        internal static string Badge_GetDopCrcLoKey()
        {
            return CDevStream.FormatKeyName("Badge", "DopCrcLo");
        }
    }
}
