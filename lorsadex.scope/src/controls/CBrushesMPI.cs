/*
 * Gets two port brushes from the input module when it implements IModInflator; otherwise both
 * brushes stay transparent.
 */
using System.Windows.Media;
using lorsadex.data.scope.wave;

using lorsadex.scope.devices;

namespace lorsadex.scope.controls
{
  public class CBrushesMPI
  {
    public static void PortBrush(CModuleInflator.ePortMask port, out Brush brush1, out Brush brush2)

    {
      brush1=Brushes.Transparent;
      brush2=Brushes.Transparent;
      IModInflator modInflator = CMedDevices.GetModule(eModule.Input) as IModInflator;
      if (modInflator == null)
        return;

      brush1 = modInflator.PortBrush(ref port);
      // port is passed by ref, so this call sees whatever the first call left in it.
      brush2 = modInflator.PortBrush(ref port);
    }
  }
}
