/*
 * Calibration panel for a device's inflator module. OpenDevice powers the module on, finds it,
 * binds it to the pressure drawing area and asks it for its stored calibration, and the pump
 * button starts a pump calibration. State lives in a ctlCalibrateVM set as DataContext, whose
 * ModInflator ctlConfig.Save later reads.
 */
using System.Windows.Controls;
using System.Windows;
using drabetia.share.utils;
using lorsadex.data.scope.wave;

namespace lorsadex.scope.devices.lorsadexVL4000
{
    /// <summary>
    /// Interaction logic for ctlCalibrate.xaml
    /// </summary>
    public partial class ctlCalibrate : UserControl, ICtlRaw
    {
        #region constructors
        public ctlCalibrate()
        {
            InitializeComponent();
        }
        public ctlCalibrateVM ViewModel 
        {
            get
            {
                return this.DataContext as ctlCalibrateVM;
            }
            set
            {
                this.DataContext = value;
            }
        }
        #endregion

        #region ICtlRaw

        /// <summary>
        /// Replaces any earlier view model on each call. When no CModInflator is found,
        /// IsDeviceActive is false and the drawing area gets no module, though debug mode is still
        /// turned on.
        /// </summary>
        public void OpenDevice(IMedDevice medDevice)
        {
            this.ViewModel                  = new ctlCalibrateVM();
            this.ViewModel.MedDevice        = medDevice;

            this.ViewModel.MedDevice.Power(eModule._37D, ePower.On);

            this.ViewModel.ModInflator      = CMedDevices.GetModule(eModule._37D, medDevice) as CModInflator;
            this.ViewModel.IsDeviceActive   = ViewModel.ModInflator != null;
            if (ViewModel.ModInflator != null)
            {
                this.DrawingAreaPressure.SetModule(ViewModel.ModInflator);
                this.ViewModel.ModInflator.CalGet();
            }
            this.DrawingAreaPressure.SetDebugMode(true);
        }

        public void CloseDevice()
        {
        }

        #endregion

        #region event handlers
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            SetFocus();
        }
        private void SetFocus()
        {
            btnCalibratePump.Focus();
        }

        /// <summary>
        /// Does nothing until OpenDevice has found an inflator.
        /// </summary>
        private void btnCalibratePump_Click(object sender, RoutedEventArgs e)
        {
            if (this.ViewModel?.ModInflator != null)
            {
                // pump calibrate
                ViewModel.ModInflator.CalibratePump();
            }

        }
        #endregion

    }
}
