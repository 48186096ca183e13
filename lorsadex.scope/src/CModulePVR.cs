using lorsadex.scope;
using lorsadex.data.scope.wave;

namespace lorsadex.scope
{
    /// <summary>
    /// A PVR modality module; its filter setters are empty hooks that do nothing unless a device
    /// overrides them.
    /// </summary>
    class CModulePVR : CModule, IModModality
    {
        public CModulePVR(CMedDevice parentMedDevice)
            : base(eModule.PVR, parentMedDevice)
        {

        }
#region  Unused
        /// <summary>
        /// Sets the High Pass Filter as a fraction of the sample rate.
        /// </summary>
        /// <param name="FcHz">The fraction to set the HPF to.</param>
        /// <param name="order">Order 0 filter increment 2dB/oct into the stop band; order 1 irements 6dB/oct; order 2 (ie off) is full rejecetion -inf dB.</param>
        public virtual void SetHPF(decimal FcHz, int order) { }

        /// <summary>
        /// Sets the Low Pass Filter as a fraction of the sample rate.
        /// </summary>
        /// <param name="FcHz">The fraction to set the LPF to.</param>
        /// <param name="order">Order 0 filter increment 2dB/oct into the stop band; order 1 irements 6dB/oct; order 2 (ie off) is full rejecetion -inf dB.</param>
        public virtual void SetLPF(decimal FcHz, int order) { }
#endregion

    }
}
