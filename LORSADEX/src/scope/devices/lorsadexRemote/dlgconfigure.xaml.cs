/*
 * A dialog window for editing the remote device's configuration, mainly its protocol filter ID.
 * Init must run before the window is shown: it builds the view model, loads the stored filter as
 * the old ID, copies the identity of the loaded remote device, and subscribes to the remote's data
 * events. Remote events are handed to the UI thread through the Dispatcher. A SystemCode key fills
 * the new ID and colours it red. OK writes the new ID into the configuration dictionary only when
 * it is a whole number from 0 to 255. Closing the window unsubscribes the handler.
 */
using System;
using System.Collections.Generic;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using drabetia.share.devstream;
using lorsadex.scope.dialogs;

namespace lorsadex.scope.devices.lorsadexRemote
{
    [Obsolete]
    public partial class dlgConfigure : Window, ICtlDeviceConfig
    {
        public dlgConfigure()
        {
            InitializeComponent();
        }

        #region ViewModel

        public dlgConfigureVM ViewModel
        { 
            get { return DataContext as dlgConfigureVM; } 
            set { DataContext = value; } 
        }

        #endregion 

        #region Initialization

        /// <summary>
        /// Create the view model first, because ParseProtocolFilter reads ViewModel.Config, and
        /// Config must be set before ProtocolIDold is read.
        /// </summary>
        public void Init(Window Owner, IMedDevice medDeviceParent, System.Collections.Generic.Dictionary<string, string> config)
        {
            ViewModel = new dlgConfigureVM();
            this.Owner = Owner;
            ViewModel.MedDeviceParent = medDeviceParent;
            ViewModel.Config = config;
            ViewModel.ProtocolIDold = ParseProtocolFilter();
            ViewModel.ProtocolIDnew = "";
            ViewModel.ProtocolIDforeground = Brushes.Black;
            // If no remote device is loaded, the three FTDI fields stay null and the bound text
            // shows nothing.
            var remote = CMedDevices.GetLoadedMedDevice(typeof(mdRemote));
            if (remote != null)
            {
                ViewModel.FTDI_Model = remote.Model;
                ViewModel.FTDI_Version = remote.Version;
                ViewModel.FTDI_Serial = remote.Serial;
            }
            this.Title = string.Format("Configure {0}", CMedDevice.ParseConfig_Name(config));
            // This subscription is removed in Window_Closed. Without that pairing, the handler
            // would go on receiving events after the dialog has closed.
            CMedDevices.Remote.EventAddDataEnqueued(RemoteEventHandler);
            this.Closed += new EventHandler(Window_Closed);
        }

        #endregion

        /// <summary>
        /// Writes into the dictionary held by ViewModel.Config, and only when the text parses and
        /// lies in 0..255. For example, "17" stores "17", while "300", "abc", "-1" or blank leave
        /// the configuration unchanged.
        /// </summary>
        public void Save()
        {
            int nValue;
            if 
            (
              (ViewModel.Config != null)
              && (!string.IsNullOrWhiteSpace(ViewModel.ProtocolIDnew))
              && int.TryParse(ViewModel.ProtocolIDnew, out nValue) 
              && nValue >= 0 && nValue < 256
            )
            {
                ViewModel.Config["ProtocolFilter"] = nValue.ToString();
            }
        }

        private int ParseProtocolFilter()
        {
            // Falls back to the default filter value when the key gives nothing. Convert.ToInt32
            // throws a FormatException if the stored text is not numeric.
            return System.Convert.ToInt32(CMedDevice.ParseConfigParam(ViewModel.Config, "ProtocolFilter", CSyncStreamRemote.ProtocolFilterDefault.ToString()));
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            SetFocus();
        }

        private void SetFocus()
        {
            btnOK.Focus();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            CMedDevices.Remote.EventDelDataEnqueued(RemoteEventHandler);
        }

        private void RemoteEventHandler(object sender, CRemoteEventArgs args)
        {
            // The event may arrive off the UI thread. BeginInvoke queues the work at Background
            // priority and returns without waiting.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new RemoteEventHandlerCompleteDelegate(RemoteEventHandlerComplete), args);
        }
        private delegate void RemoteEventHandlerCompleteDelegate(CRemoteEventArgs args);
        private void RemoteEventHandlerComplete(CRemoteEventArgs args)
        {
            // Only SystemCode is acted on. The red colour marks an ID taken from the remote that
            // has not been saved yet.
            if (args.RemoteCommand == eRemoteCommand.SystemCode)
            {
                ViewModel.ProtocolIDnew = CSyncStreamRemote.SystemCodeProtocol.ToString();
                ViewModel.ProtocolIDforeground = Brushes.Red;
            }
        }

        #region Form Buttons

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            Save();
            // Setting DialogResult closes the dialog when it was opened with ShowDialog.
            DialogResult = true;
        }

        private void btnDefault_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel.MedDeviceParent != null)
            {
                // Overwrites Config in place with the defaults, then shows the default filter as
                // the new value. ProtocolIDold is unchanged, so the label still shows the value
                // loaded at Init.
                CMedDevice.CopyConfig(ViewModel.MedDeviceParent.ConfigDefault(), ViewModel.Config);
                ViewModel.ProtocolIDnew = ParseProtocolFilter().ToString();
                ViewModel.ProtocolIDforeground = Brushes.Black;
            }
        }

        private void btnTransport_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new dlgConfigureTransport() { Owner = this };
            dlg.Init(ViewModel.MedDeviceParent, ViewModel.Config, Visibility.Collapsed, Visibility.Collapsed, Visibility.Visible, Visibility.Visible);
            dlg.ShowDialog();
            // The transport dialog may have changed Config, so the button label is recomputed
            // after it closes.
            ViewModel.SetTextTransport();
        }

        private void btnTest_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new dlgTest();
            // The test dialog is owned by this window and runs modally on top of it.
            dlg.Init(this);
            dlg.ShowDialog();
        }

        #endregion
    }

    /// <summary>
    /// This is the View Model class for dlgConfigure.xaml Window (Dialog).
    /// </summary>
    public class dlgConfigureVM : CNotifyPropertyChanged
    {
        #region Properties

        // This ViewModel, since it is being used in a UserControl, needs a reference to its Host Device (For Config, Params, Functions, etc.)
        private IMedDevice medDeviceParent;
        public IMedDevice MedDeviceParent
        { get { return medDeviceParent; } set { SetProperty(ref medDeviceParent, value); } }

        // The current device Configuration
        private System.Collections.Generic.Dictionary<string, string> config;
        public System.Collections.Generic.Dictionary<string, string> Config
        {
            get
            {
                return config;
            }
            set
            {
                SetProperty(ref config, value);
                SetTextTransport();
            }
        }

        // Transport Text for the controls Text Transport button label.
        private string textTransport;
        public string TextTransport
        { get { return textTransport; } set { SetProperty(ref textTransport, value); } }
        /// <summary>
        /// Rebuilds the transport label from Config. The Config setter calls this, so the label
        /// follows each assignment of Config.
        /// </summary>
        public void SetTextTransport()
        {
            TextTransport = dlgConfigureTransport.TextTransport(Config);
        }

        public string TextProtocolID
        {
            get { return string.Format("Protocol ID ({0}):",  this.ProtocolIDold); }
        }

        private int protocolIDold;
        public int ProtocolIDold
        { get { return protocolIDold; } set { SetProperty(ref protocolIDold, value); } }

        private string protocolIDnew;
        public string ProtocolIDnew
        { get { return protocolIDnew; } set { SetProperty(ref protocolIDnew, value); } }

        private System.Windows.Media.Brush protocolIDforeground;
        public System.Windows.Media.Brush ProtocolIDforeground
        { get { return protocolIDforeground; } set { SetProperty(ref protocolIDforeground, value); } }

        private string _FTDI_Model;
        public string FTDI_Model
        { get { return _FTDI_Model; } set { SetProperty(ref _FTDI_Model, value); } }

        private string _FTDI_Version;
        public string FTDI_Version
        { get { return _FTDI_Version; } set { SetProperty(ref _FTDI_Version, value); } }

        private string _FTDI_Serial;
        public string FTDI_Serial
        { get { return _FTDI_Serial; } set { SetProperty(ref _FTDI_Serial, value); } }

        #endregion

        public dlgConfigureVM()
        {
        }
    }
}
