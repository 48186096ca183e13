/*
 * Gets a port's brush pair from the inflator module, or two transparent brushes if no such module
 * is registered.
 */
using lorsadex.data.scope.wave;
using lorsadex.scope.devices;
using System.Windows.Media;

namespace lorsadex.scope.controls
{
    public class CBrushesMPI
    {
        #region Port Brushes
        public static void PortBrush(lorsadex.scope.modules.CModuleInflator.ePortMask port, out Brush brush1, out Brush brush2)
        {
            brush1 = Brushes.Transparent;
            brush2 = Brushes.Transparent;

            var modInfl = CMedDevices.GetModule(eModule.MODULE_INFLATOR) as lorsadex.scope.modules.IModInflator;
            if (modInfl == null)
            {
                return;
            }
            // Both calls pass port by ref, so whatever the first call leaves in port is what the
            // second call receives.
            brush1 = modInfl.PortBrush(ref port);
            brush2 = modInfl.PortBrush(ref port);
        }
        #endregion
    }
}
