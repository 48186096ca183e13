/*
 * Holds the configuration dialog state set in ctlConfig.Init. None of its properties raise change
 * notifications, so bindings see only the values present when they read them.
 */
using lorsadex.data.common;
using lorsadex.data.scope.wave;
using System.Collections.Generic;
using System.Windows.Controls;
using lorsadex.scope.common;

namespace lorsadex.scope.devices.lorsadexVL4000;

public class ctlConfigVM : CNotifyPropertyChanged
{
    public ctlConfigVM(){}

    public IMedDevice MedDeviceParent { get; set; }

    public Dictionary<string, string> Config { get; set; }

    public IMedDevice MedDeviceActive { get; set; }

    public ushort DopRomHi { get; set; }
    public ushort DopRomLo { get; set; }
}
