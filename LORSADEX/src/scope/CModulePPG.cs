/*
 * Registers a PPG module with the parent device. Both filter setters are empty virtual methods
 * that ignore cutoff and order unless overridden.
 */
using drabetia.share.utils;

namespace lorsadex.scope
{
    internal class CModulePPG : CModule, IModModality
    {

        public CModulePPG(CMedDevice parentMedDevice)
            : base(lorsadex.data.scope.wave.eModule.PPG, parentMedDevice)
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
