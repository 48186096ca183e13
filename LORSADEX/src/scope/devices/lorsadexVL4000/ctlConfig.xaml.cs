/*
 * Content of the device configuration dialog. Init builds the view model from the parent device
 * and its config dictionary. When a loaded mdVL4000 device has a Doppler module, Init copies that
 * module's ROM values. It then opens the embedded calibration control on the parent device and
 * titles the owner window. Save writes the inflator calibration back into the same dictionary.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using lorsadex.data.scope.wave;

namespace lorsadex.scope.devices.lorsadexVL4000;

/// <summary>
/// Interaction logic for ctlConfig.xaml
/// </summary>
public partial class ctlConfig : UserControl, ICtlDeviceConfig
{
    public ctlConfig()
    {
        InitializeComponent();
    }

    public ctlConfigVM ViewModel
    {
        get => DataContext as ctlConfigVM;
        set => DataContext = value;
    }

    public void Init(Window Owner, IMedDevice medDeviceParent, Dictionary<string, string> config)
    {
        ViewModel = new ctlConfigVM();
        ViewModel.MedDeviceParent = medDeviceParent;
        ViewModel.Config = config;

        ViewModel.MedDeviceActive = CMedDevices.GetLoadedMedDevice(typeof(mdVL4000));
        CModuleDoppler modDop = ViewModel.MedDeviceActive == null ? null : CMedDevices.GetModule(eModule.Doppler, ViewModel.MedDeviceActive) as CModuleDoppler;
        if (modDop != null)
        {
            ViewModel.DopRomHi = modDop.DopRomHi;
            ViewModel.DopRomLo = modDop.DopRomLo;
        }

        ctlCalibrate.OpenDevice(medDeviceParent);

        Owner.Title = $"Configure {CMedDevice.ParseConfig_Name(config)}";
    }

    public void Save()
    {
        if (ViewModel.Config != null)
        {
            // Saves only when the inflator reports Calibrated() and both its key and saved value
            // are non-blank; Cal0 on the inflator view model is then cleared.
            if (ctlCalibrate?.ViewModel?.ModInflator?.Calibrated() ?? false)
            {
                var inflator = ctlCalibrate?.ViewModel?.ModInflator;
                var configKey = inflator?.CalConfigKey();
                var configValue = inflator?.SaveCalSaved();
                if (!string.IsNullOrWhiteSpace(configKey) && !string.IsNullOrWhiteSpace(configValue))
                {
                    ViewModel.Config[configKey] = configValue;
                    if (inflator?.ModInflatorVM != null) inflator.ModInflatorVM.Cal0 = null;
                }
            }
        }
    }
}
