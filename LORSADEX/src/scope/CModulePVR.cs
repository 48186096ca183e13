/*
 * Same shape as the PPG module but registered as the PVR module, and its filter setters also
 * ignore their arguments.
 */
using drabetia.share.utils;

namespace lorsadex.scope
{
    internal class CModulePVR : CModule, IModModality
    {

        public CModulePVR(CMedDevice parentMedDevice)
            : base(lorsadex.data.scope.wave.eModule.PVR, parentMedDevice)
        {
        }

        public virtual void SetHPF(decimal FcHz, int order)
        {
        }

        public virtual void SetLPF(decimal FcHz, int order)
        {
        }
    }
}
