using lorsadex.data.filters;

namespace lorsadex.scope.devices.lorsadexVL4000
{
    /// <summary>
    /// PVR filter of the VL4000 (CModPVR, 150 samples per second): the one-pole exponential
    /// low-pass at 30 Hz that CModPPG uses, one per channel.
    /// </summary>
    internal class CFilterPleth : CFilterExponential
    {
        internal CFilterPleth(int numChannels) : base(numChannels, GetExpX(30, 150), 1) { }
    }
}
