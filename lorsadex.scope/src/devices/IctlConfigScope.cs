/*
 * Scope configuration control contract, initialised with the device it configures.
 */
namespace lorsadex.scope.devices
{
    public interface IctlConfigScope
    {
        void Init(IMedDevice medDevice );
    }
}
