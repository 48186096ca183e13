/*
 * Internal module contract for this device: request info, process a frame and set power.
 */
using lorsadex.data.scope.wave;

namespace lorsadex.scope.devices.lorsadexVL4000
{
    interface IModVL4000
    {
        void        RequestInfo();
        int         ProcessFrame();
        void        Power(ePower power);
    }
}
