/*
 * Calibration panel for the inflator. OpenDevice creates a fresh view model, powers the inflator
 * module and looks it up on the device. If the module is found, OpenDevice binds the pressure
 * drawing to it and calls CalGet. The button then starts pump calibration on that module.
 */
using System.Windows;
using System.Windows.Controls;
using lorsadex.data.scope.wave;

namespace lorsadex.scope.devices.lorsadexVL4000;

public partial class ctlCalibrate : UserControl, ICtlRaw
{
    public ctlCalibrate()
    {
        InitializeComponent();
    }

    public ctlCalibrateVM ViewModel
    {
        get => DataContext as ctlCalibrateVM;
        set => DataContext = value;
    }

    public void OpenDevice(IMedDevice medDevice)
    {
        ViewModel = new ctlCalibrateVM();
        ViewModel.MedDevice = medDevice;
        ViewModel.MedDevice.Power(eModule.Inflator, ePower.Active);
        ViewModel.ModInflator = CMedDevices.GetModule(eModule.Inflator, medDevice) as CModInflator;
        ViewModel.IsDeviceActive = ViewModel.ModInflator != null;
        if (ViewModel.ModInflator != null)
        {
            DrawingAreaPressure.SetModule(ViewModel.ModInflator);
            ViewModel.ModInflator.CalGet();
        }
        // Debug drawing is turned on even when no inflator module was found.
        DrawingAreaPressure.SetDebugMode(true);
    }

    public void CloseDevice()
    {
    }

    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        SetFocus();
    }

    private void SetFocus()
    {
        btnCalibratePump.Focus();
    }

    private void btnCalibratePump_Click(object sender, RoutedEventArgs e)
    {
        // Does nothing before OpenDevice or when the device has no inflator module.
        ViewModel?.ModInflator?.CalibratePump();
    }
}
