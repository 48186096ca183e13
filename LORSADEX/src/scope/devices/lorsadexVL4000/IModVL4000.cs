/*
 * Internal contract with three operations: request info, process one frame returning an int, and
 * set power.
 */
using lorsadex.data.scope.wave;

namespace lorsadex.scope.devices.lorsadexVL4000
{

    internal interface IModVL4000
    {
    
        void RequestInfo();
        int ProcessFrame();
        void Power(ePower power);
    }
}
