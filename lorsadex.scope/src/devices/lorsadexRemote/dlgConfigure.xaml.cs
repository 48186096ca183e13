/*
 * Dialog-window form of the remote configuration, marked Obsolete. Init fills a dlgConfigureVM
 * from the config dictionary and from the loaded mdRemote device, and subscribes to the remote's
 * data-enqueued event. Each event is dispatched to the UI thread, and a system code copies
 * CSyncStreamRemote.SystemCodeProtocol into the new protocol field. OK saves a protocol ID of
 * 0-255 into the dictionary and closes with a true DialogResult, and closing always removes the
 * event handler. Transport settings are edited in a separate modal dialog, and the view model
 * rebuilds their summary text from the same dictionary.
 */
using drabetia.share.utils;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using lorsadex.scope.dialogs;
using System.Windows.Controls;

namespace lorsadex.scope.devices.lorsadexRemote
{
    [Obsolete]
    public partial class dlgConfigure : Window, ICtlDeviceConfig
    {
        public dlgConfigureVM ViewModel
        {
            get { return this.DataContext as dlgConfigureVM; }
            set { this.DataContext = value; }
        }

        public dlgConfigure()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The FTDI details come from whichever mdRemote device is loaded, not from
        /// medDeviceParent. The handler added here is removed again in Window_Closed.
        /// </summary>
        public void Init( System.Windows.Window Owner, IMedDevice medDeviceParent, Dictionary<string, string> config )
        {
            ViewModel = new dlgConfigureVM();
            this.Owner = Owner;
            ViewModel.MedDeviceParent = medDeviceParent;
            ViewModel.Config = config;
            ViewModel.ProtocolIDold = ParseProtocolFilter();
            ViewModel.ProtocolIDnew = "";
            ViewModel.ProtocolIDforeground = Brushes.Black;
            IMedDevice medDevice = CMedDevices.GetLoadedMedDevice(typeof(mdRemote));
            if (medDevice != null) {
                ViewModel.FTDI_Model = medDevice.Model;
                ViewModel.FTDI_Version = medDevice.Version;
                ViewModel.FTDI_Serial = medDevice.Serial;
            }
            Title = $"Configure {CMedDevice.ParseConfig_Name(config)}";
            CMedDevices.Remote.EventAddDataEnqueued(RemoteEventHandler);
            Closed += Window_Closed;
        }

        /// <summary>
        /// Writes only ProtocolFilter; a blank, non-numeric or out-of-range entry leaves the stored
        /// value as it was.
        /// </summary>
        public void Save()
        {
            if (ViewModel.Config != null) {
                int protocol;
                if (!String.IsNullOrWhiteSpace(ViewModel.ProtocolIDnew) && Int32.TryParse(ViewModel.ProtocolIDnew, out protocol) && protocol >= 0 && protocol < 256) {
                    ViewModel.Config["ProtocolFilter"] = protocol.ToString();
                }
            }
        }

        // ProtocolFilter default 0x'n'
        private int ParseProtocolFilter()
        {
            // Convert.ToInt32 throws a FormatException on a stored value that is not a decimal
            // integer.
            return Convert.ToInt32(CMedDevice.ParseConfigParam(ViewModel.Config, "ProtocolFilter", CSyncStreamRemote.ProtocolFilterDefault.ToString()));
        }

        #region Config Handlers
        private void Window_Loaded( object sender, RoutedEventArgs e )
        {
            SetFocus();
        }

        private void SetFocus()
        {
            btnOK.Focus();
        }

        /// <summary>
        /// Window_Closed - remove remote control data hander
        /// </summary>
        private void Window_Closed( object sender, EventArgs e )
        {
            CMedDevices.Remote.EventDelDataEnqueued(RemoteEventHandler);
        }

        delegate void RemoteEventHandlerCompleteDelegate(CRemoteEventArgs args);
        private void RemoteEventHandler( object sender, CRemoteEventArgs args )
        {
            // Queued with BeginInvoke at Background priority, so the view model is updated on the
            // dispatcher thread.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, (RemoteEventHandlerCompleteDelegate)RemoteEventHandlerComplete, args);
        }

        private void RemoteEventHandlerComplete(CRemoteEventArgs args)
        {
            // Same system-code capture as in ctlConfig: the red foreground marks a protocol taken
            // from the remote.
            if (args.RemoteCommand == eRemoteCommand.SystemCode) {
                ViewModel.ProtocolIDnew = CSyncStreamRemote.SystemCodeProtocol.ToString();
                ViewModel.ProtocolIDforeground = Brushes.Red;
            }
        }

        /// <summary>
        /// btnOK_Click - Exit dialog.
        /// </summary>
        private void btnOK_Click( object sender, RoutedEventArgs e )
        {
            // Save must run before DialogResult is set, because setting it on a modal window
            // closes the dialog.
            Save();
            DialogResult = true;
        }

        private void btnDefault_Click( object sender, RoutedEventArgs e )
        {
            if (ViewModel.MedDeviceParent != null) {
                // The defaults overwrite the shared Config at once, and the protocol field is
                // refreshed from it, so OK writes the default back.
                CMedDevice.CopyConfig(ViewModel.MedDeviceParent.ConfigDefault(), ViewModel.Config);
                ViewModel.ProtocolIDnew = ParseProtocolFilter().ToString();
                ViewModel.ProtocolIDforeground = Brushes.Black;
            }
        }

        private void btnTransport_Click(object sender, RoutedEventArgs e)
        {
            dlgConfigureTransport dlg = new dlgConfigureTransport
            {
                Owner = this
            };
            dlg.Init(ViewModel.MedDeviceParent, ViewModel.Config, 
                Visibility.Collapsed,  // device
                Visibility.Collapsed,  // baud
                Visibility.Visible,    // dataBits
                Visibility.Visible);   // parity
            dlg.ShowDialog();
            // The transport dialog edits the same Config dictionary, so after it closes the
            // summary text is rebuilt from it.
            ViewModel.SetTextTransport();
        }

        private void btnTest_Click(object sender, RoutedEventArgs e)
        {
            dlgTest dlg = new dlgTest();
            dlg.Init(this);
            dlg.ShowDialog();
        }
        #endregion
    }

    /// <summary>
    /// View model for dlgConfigure, with the same protocol and FTDI fields as ctlConfigVM but
    /// without a remote model list.
    /// </summary>
    public class dlgConfigureVM : lorsadex.data.common.CNotifyPropertyChanged
    {
        private IMedDevice medDeviceParent;
        public IMedDevice MedDeviceParent
        {
            get { return medDeviceParent; }
            set { SetProperty(ref medDeviceParent, value); }
        }

        private Dictionary<string, string> config;
        public Dictionary<string, string> Config
        {
            get { return config; }
            set
            {
                SetProperty(ref config, value);
                SetTextTransport();
            }
        }

        private string textTransport;
        public string TextTransport
        {
            get { return textTransport; }
            set { SetProperty(ref textTransport, value); }
        }

        /// <summary>
        /// Formats the transport summary from Config through dlgConfigureTransport. The Config
        /// setter also calls it, so the text is current as soon as a dictionary is assigned.
        /// </summary>
        public void SetTextTransport()
        {
            this.TextTransport = dlgConfigureTransport.TextTransport(Config);
        }

        public string TextProtocolID
        {
            get { return $"Protocol ID ({ProtocolIDold}):"; }
        }

        private int protocolIDold;
        public int ProtocolIDold
        {
            get { return protocolIDold; }
            set { SetProperty(ref protocolIDold, value); }
        }

        private string protocolIDnew;
        public string ProtocolIDnew
        {
            get { return protocolIDnew; }
            set { SetProperty(ref protocolIDnew, value); }
        }

        private Brush protocolIDforeground;
        public Brush ProtocolIDforeground
        {
            get { return protocolIDforeground; }
            set { SetProperty(ref protocolIDforeground, value); }
        }

        private string _FTDI_Model;
        public string FTDI_Model
        {
            get { return _FTDI_Model; }
            set { SetProperty(ref _FTDI_Model, value); }
        }

        private string _FTDI_Version;
        public string FTDI_Version
        {
            get { return _FTDI_Version; }
            set { SetProperty(ref _FTDI_Version, value); }
        }

        private string _FTDI_Serial;
        public string FTDI_Serial
        {
            get { return _FTDI_Serial; }
            set { SetProperty(ref _FTDI_Serial, value); }
        }
    }
}
