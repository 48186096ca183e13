/*
 * Declares a single initialization entry point that receives an IMedDevice instance.
 */
using lorsadex.data.device;

namespace lorsadex.scope.devices
{
    public interface IctlConfigScope
    {

        void Init(IMedDevice medDevice);
    }
}
