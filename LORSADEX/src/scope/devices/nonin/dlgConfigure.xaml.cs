/*
 * Modal configuration window for the Nonin device. Init builds a dlgConfigureVM holding the parent
 * device and dictionary, then sets the owner and the title from the configured name. OK calls Save
 * and closes with DialogResult true. Default copies the parent's default configuration when a
 * parent exists, and Transport opens dlgConfigureTransport on the same dictionary. Focus starts on
 * Cancel once the window loads.
 */
using lorsadex.scope.dialogs;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace lorsadex.scope.devices.nonin
{
    public partial class dlgConfigure : Window, ICtlDeviceConfig
    {
        public dlgConfigure()
        {
            InitializeComponent();
        }

        // ViewModel
        public dlgConfigureVM ViewModel
        {
            get { return DataContext as dlgConfigureVM; }
            set { DataContext = value; }
        }

        public void Init(Window Owner, IMedDevice medDeviceParent, Dictionary<string, string> config)
        {
            ViewModel = new dlgConfigureVM();
            this.Owner = Owner;

            ViewModel.MedDeviceParent = medDeviceParent;
            ViewModel.Config = config;
            this.Title = string.Format("Configure {0}", CMedDevice.ParseConfig_Name(ViewModel.Config));
        }

        public void Save()
        {
            Dictionary<string, string> config = ViewModel.Config;
            if (config == null) return;
        }

        private string ParseConfigDefault(string param)
        {
            return CMedDevice.ParseConfigParam(ViewModel.Config, param, "");
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            SetFocus();
        }

        private void SetFocus()
        {
            btnCancel.Focus();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            Save();
            // Setting DialogResult on a window shown with ShowDialog closes it and makes
            // ShowDialog return true.
            DialogResult = true;
        }

        private void btnDefault_Click(object sender, RoutedEventArgs e)
        {
            // MedDevice can be null if we are changing modalities from a pure module
            if (ViewModel.MedDeviceParent != null)
            {
                CMedDevice.CopyConfig(ViewModel.MedDeviceParent.ConfigDefault(), ViewModel.Config);
            }
        }

        private void btnTransport_Click(object sender, RoutedEventArgs e)
        {
            dlgConfigureTransport dlg = new dlgConfigureTransport();
            dlg.Owner = this;
            dlg.Init(ViewModel.MedDeviceParent, ViewModel.Config, Visibility.Collapsed, Visibility.Collapsed, Visibility.Visible, Visibility.Collapsed);
            dlg.ShowDialog();
            // ShowDialog blocks until the transport dialog closes, so the summary text is
            // refreshed from the dictionary it may have changed.
            ViewModel.SetTextTransport();
        }
    }
}
