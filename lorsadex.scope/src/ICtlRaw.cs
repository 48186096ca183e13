/*
 * Panel contract: OpenDevice binds the panel to a device and CloseDevice releases it.
 */
using lorsadex.data.scope.wave;
using lorsadex.scope;
using System.Windows.Controls;

namespace lorsadex.scope
{
    public interface ICtlRaw
    {
        void OpenDevice(IMedDevice medDevice);
        void CloseDevice();
   }
}
