/*
 * Registers a PPG modality module with its parent device; its filter setters do nothing unless
 * overridden.
 */
using lorsadex.scope;
using lorsadex.data.scope.wave;

namespace lorsadex.scope
{
    class CModulePPG : CModule, IModModality
    {
        public CModulePPG(CMedDevice parentMedDevice)
            : base(eModule.PPG, parentMedDevice)
        {

        }
        public virtual void SetHPF(decimal FcHz, int order) { }
        public virtual void SetLPF(decimal FcHz, int order) { }

    }
}
