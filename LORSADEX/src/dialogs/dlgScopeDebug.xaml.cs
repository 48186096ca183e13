/*
 * Shows the raw control of the primary active medical device in a debug window. Init builds the
 * view model, asks for the primary active device, and opens the device only when its raw control
 * can also be shown as a UserControl. The Closed handler closes the device through the same raw
 * control, so the control stays owned by this window for as long as it is open.
 */
using System;
using System.Windows;
using lorsadex.scope;

namespace lorsadex.dialogs
{
    public partial class dlgScopeDebug : Window
    {
        public dlgScopeDebug()
        {
            InitializeComponent();
        }
        public dlgScopeDebugVM ViewModel { get { return this.DataContext as dlgScopeDebugVM; } set { this.DataContext = value; } }
        public void Init(Window Owner)
        {
            ViewModel = new dlgScopeDebugVM();
            this.Owner = Owner;
            IMedDevice primaryMedDevice = CMedDevices.GetMedDevicePrimaryActive(true);
            if (primaryMedDevice != null)
            {
                ViewModel.RawControl = primaryMedDevice.GetRawControl() ;
                ViewModel.RawView = ViewModel.RawControl as System.Windows.Controls.UserControl;
                if (ViewModel.RawView != null)
                {
                    // When the raw control is not a UserControl, RawControl is still kept, and
                    // CloseDevice will still be called on it at close.
                    ViewModel.RawControl.OpenDevice(primaryMedDevice);
                }
            }

            Closed += dlgScopeDebug_Closed;
        }
        private void dlgScopeDebug_Closed(object sender, EventArgs e)
        {
            CloseDevice();
        }
        public void CloseDevice()
        {
            // Covers Init never having run and no primary device having been found.
            if (ViewModel != null && ViewModel.RawControl != null)
            {
                ViewModel.RawControl.CloseDevice();
            }
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            SetFocus();
        }
        private void SetFocus()
        {
        }
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
