/*
 * Shows configuration controls for the active medical devices: Init, called after construction,
 * fetches the active device list and puts the configuration control of the primary device into the
 * primary tab.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace lorsadex.dialogs
{
    /// <summary>
    /// Interaction logic for dlgScopeConfig.xaml
    /// </summary>
    public partial class dlgScopeConfig : Window
    {
        public dlgScopeConfig()
        {
            InitializeComponent();
        }

        public void Init()
        {
            // If the list is null, Init leaves the dialog unchanged.
            List<scope.IMedDevice> scopes = scope.CMedDevices.GetMedDevicesActive();

            if (scopes != null)
            {
                foreach (scope.IMedDevice device in scopes)
                {
                    // Devices whose ctlConfigScope does not implement IctlConfigScope are skipped
                    // entirely.
                    scope.devices.IctlConfigScope ctlConfigScope = device.ctlConfigScope as scope.devices.IctlConfigScope;
                    if (ctlConfigScope != null)
                    {
                        // Every matching control is initialized, including those of non-primary
                        // devices that never get placed in a tab.
                        ctlConfigScope.Init(device);

                        // If several devices are primary, the last one in the list wins, because
                        // each assignment replaces the tab's Header and Content.
                        if (device.IsPrimary)
                        {
                            tabPrimaryDevice.Header = device.deviceName;
                            tabPrimaryDevice.Content = ctlConfigScope;
                        }
                    }
                }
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

        }
    }
}
