/*
 * Common contract for device modules: the parent device, the module kind and power state, side
 * selection, and hot cycle and hot swap calls.
 */
using lorsadex.data.scope.wave;

namespace lorsadex.scope
{

    public interface IModule
    {
        CMedDevice parentMedDevice { get; }
        bool CanHandleModule(eModule module);
        eModule module { get; set; }
        ePower power { get; }

        void Power(ePower power);
        void SetSides(int right, int left);
        void HotCycle();
        void HotSwap();
    }
}
