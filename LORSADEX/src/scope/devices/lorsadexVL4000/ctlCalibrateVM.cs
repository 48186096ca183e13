/*
 * View model for the calibration panel. Only IsDeviceActive raises change notifications; MedDevice
 * and ModInflator are plain references set by OpenDevice.
 */
using lorsadex.data.common;
using lorsadex.scope.common;

namespace lorsadex.scope.devices.lorsadexVL4000;

public class ctlCalibrateVM : CNotifyPropertyChanged
{
    public IMedDevice MedDevice { get; set; }

    public CModInflator ModInflator { get; set; }

    private bool isDeviceActive;

    public bool IsDeviceActive
    {
        get => isDeviceActive;
        set => SetProperty(ref isDeviceActive, value);
    }

    public ctlCalibrateVM()
    {
    }
}
