/*
 * Edits a Nonin device's configuration dictionary in a modal window. Init must run before the
 * window is shown: it builds the view model, attaches the parent device and the dictionary, and
 * titles the window from the config name. The Default and Transport buttons both change that same
 * dictionary in place, and the transport text is refreshed after the transport dialog closes. OK
 * closes the dialog with a true result.
 */
using System.Collections.Generic;
using System.Windows;
using lorsadex.scope.dialogs;

namespace lorsadex.scope.devices.nonin
{
    /// <summary>
    /// Interaction logic for dlgConfigure.xaml
    /// </summary>
    public partial class dlgConfigure : Window, ICtlDeviceConfig
    {


        #region Constructor, Init()

        public dlgConfigure()
        {
            InitializeComponent();
        }

        #endregion

        #region properties

        public dlgConfigureVM ViewModel
        {
            get { return DataContext as dlgConfigureVM; }
            set { DataContext = value; }
        }


        public void Init(
            Window Owner,
            IMedDevice medDeviceParent,
            Dictionary<string, string> config
            )
        {
            ViewModel = new dlgConfigureVM();
            this.Owner = Owner;

            ViewModel.MedDeviceParent = medDeviceParent;
            ViewModel.Config = config;

            // The name comes from the same dictionary being edited.
            Title = string.Format("Configure {0}", CMedDevice.ParseConfig_Name(ViewModel.Config));
        }

        #endregion

        #region ICtlDeviceConfig Implementation Methods

        public void Save()
        {
            // transport page
            Dictionary<string, string> config = ViewModel.Config;
        }

        #endregion

        string ParseConfigDefault(string param)
        {
            // A parameter missing from the dictionary comes back as an empty string.
            return CMedDevice.ParseConfigParam(ViewModel.Config, param, "");
        }


        #region event handlers

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            SetFocus();
        }

        void SetFocus()
        {
            btnCancel.Focus();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            Save();
            // Setting DialogResult on a window opened with ShowDialog closes it and returns true
            // to the caller.
            DialogResult = true;
        }

        private void btnDefault_Click(object sender, RoutedEventArgs e)
        {
            // if we have a default config off the medDeviceParent, copy it back to the config being edited,
            // this overwrites all the config changes
            if (ViewModel.MedDeviceParent != null)
                CMedDevice.CopyConfig(ViewModel.MedDeviceParent.ConfigDefault(), ViewModel.Config);
        }

        private void btnTransport_Click(object sender, RoutedEventArgs e)
        {
            dlgConfigureTransport dlg = new dlgConfigureTransport() { Owner = this };

            // Only the third of the four visibility flags is Visible, so the transport dialog
            // shows just that one section.
            dlg.Init(ViewModel.MedDeviceParent, ViewModel.Config, Visibility.Collapsed, Visibility.Collapsed, Visibility.Visible, Visibility.Collapsed);
            dlg.ShowDialog();

            // The transport dialog edits the dictionary in place, which does not run the Config
            // setter, so the summary text is rebuilt here.
            ViewModel.SetTextTransport();
        }

        #endregion
    }
}
