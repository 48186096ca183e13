/*
 * Lets the user configure the remote control inside a configuration window. Init builds a
 * ctlConfigVM from the config dictionary. When the parent device supports IModRemote, Init also
 * starts key capture; its callbacks are marshalled to the dispatcher and shown as the command name
 * plus a row of timings between repeats of one key. A captured system code fills in the new
 * protocol ID in red. Save writes that ID, if it is an integer 0-255, together with the remote
 * model into the same dictionary, then saves the transport settings. Capture stops when the owner
 * window closes, and ctlConfigImagePathConverter picks the remote picture for the chosen model.
 */
using drabetia.share.utils;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;

namespace lorsadex.scope.devices.lorsadexRemote
{
    /// <summary>
    /// Interaction logic for ctlConfig.xaml
    /// </summary>
    public partial class ctlConfig : UserControl, ICtlDeviceConfig
    {
        /// <summary>
        /// Stored as the DataContext so bindings see it; the getter returns null if the DataContext
        /// holds another type.
        /// </summary>
        public ctlConfigVM ViewModel
        {
            get { return this.DataContext as ctlConfigVM; }
            set { this.DataContext = value; }
        }

        public ctlConfig()
        {
            InitializeComponent();
        }
        
        /// <summary>
        /// Owner must not be null, since its title is always set. ProtocolIDnew starts empty, so
        /// Save leaves ProtocolFilter untouched unless a system code or the Default button fills it
        /// in. ProtocolIDold keeps the current value for the TextProtocolID label.
        /// </summary>
        public void Init(Window Owner, IMedDevice medDeviceParent, Dictionary<string, string> config)
        {
            ViewModel = new ctlConfigVM();
            ViewModel.MedDeviceParent = medDeviceParent;
            ViewModel.Config = config;
            ViewModel.ProtocolIDold = ParseProtocolFilter();
            ViewModel.ProtocolIDnew = "";
            ViewModel.ProtocolIDforeground = Brushes.Black;
            ViewModel.RemoteModel = ParseRemoteModel();
            if (ViewModel.MedDeviceParent != null) {
                ViewModel.FTDI_Model = ViewModel.MedDeviceParent.Model;
                ViewModel.FTDI_Version = ViewModel.MedDeviceParent.Version;
                ViewModel.FTDI_Serial = ViewModel.MedDeviceParent.Serial;
                IModRemote modeRemote = ViewModel.MedDeviceParent as IModRemote;
                if (modeRemote != null) {
                    modeRemote.CaptureKeysStart(keyPressedHandlerAsync);
                    // Closed is hooked only here, so capture is stopped only when it was started.
                    Owner.Closed += Window_Closed;
                }
            }
            Owner.Title = string.Format("Configure {0}", CMedDevice.ParseConfig_Name(config));
            // Device and baud fields are hidden; data bits and parity stay editable and are saved
            // into the same Config.
            ctlConfigureTransport.Init(
                ViewModel.MedDeviceParent, 
                ViewModel.Config,
                Visibility.Collapsed,  // device
                Visibility.Collapsed,  // baud
                Visibility.Visible,    // dataBits
                Visibility.Visible     // parity
                );
        }

        /// <summary>
        /// Runs only when a Config exists. A ProtocolIDnew such as "300" or "abc" is skipped
        /// silently and the old filter stays, while RemoteModel is always written as its integer
        /// value.
        /// </summary>
        public void Save()
        {
            if (ViewModel.Config != null) {

                // Update protocol filter 
                if (!String.IsNullOrWhiteSpace(ViewModel.ProtocolIDnew) && Int32.TryParse(ViewModel.ProtocolIDnew, out int protocol) && protocol >= 0 && protocol < 256) {
                    ViewModel.Config["ProtocolFilter"] = protocol.ToString();
                }
                // Update remote model
                ViewModel.Config["RemoteModel"] = ((int)ViewModel.RemoteModel).ToString();
                // dlgConfigureTransport
                ctlConfigureTransport.Save();
            }
          }

        #region Config Handlers
        /// <summary>
        /// Capture callbacks queue keyPressedHandler on the application dispatcher at Send
        /// priority, so the view model and the TextBlock are only touched on the dispatcher thread.
        /// </summary>
        private void keyPressedHandlerAsync(eRemoteCommand keyPressed) {
            Application.Current.Dispatcher.InvokeAsync(() => keyPressedHandler(keyPressed), System.Windows.Threading.DispatcherPriority.Send);
        }

        /// <summary>
        /// The command currently shown; a different command clears the timing row.
        /// </summary>
        private eRemoteCommand RemoteCommand;
        private int RemoteKeyTimingsCount;
        private Stopwatch stopWatch = new Stopwatch();
        /// <summary>
        /// Each repeat of the same command appends the milliseconds since the previous key event,
        /// padded to five characters and shown in red above 200 ms. The post-increment check gives
        /// ten timings per line: the 11th repeat finds the count at 10, adds a line break and
        /// restarts the count at 1.
        /// </summary>
        private void keyPressedHandler(eRemoteCommand keyPressed) {
            ViewModel.RemoteKeyPressed = keyPressed.ToString();
            if (RemoteCommand == keyPressed) {
                if (RemoteKeyTimingsCount++ >= 10) {
                    tbRemoteKeyTimings.Inlines.Add("\n");
                    RemoteKeyTimingsCount = 1;
                }
                long elapsed = stopWatch.ElapsedMilliseconds;
                string elapsedS = $"{stopWatch.ElapsedMilliseconds, 5}";
                tbRemoteKeyTimings.Inlines.Add(new Run(elapsedS) { Foreground = elapsed > 200 ? Brushes.Red : Brushes.Black });
            } else {
                RemoteCommand = keyPressed;
                tbRemoteKeyTimings.Inlines.Clear();
                RemoteKeyTimingsCount = 0;
            }
            stopWatch.Restart();
            // ProcessKey stores the static SystemCodeProtocol before raising the handler for this
            // key. The red foreground marks the field as a captured value that has not been saved
            // yet.
            if (keyPressed == eRemoteCommand.SystemCode) {
                ViewModel.ProtocolIDnew = CSyncStreamRemote.SystemCodeProtocol.ToString();
                ViewModel.ProtocolIDforeground = Brushes.Red;
            }
        }

        // ProtocolFilter default 0x'n'
        private int ParseProtocolFilter()
        {
            // Convert.ToInt32 throws a FormatException if the stored value is not a decimal
            // integer; the default is passed as the string "110".
            return Convert.ToInt32(CMedDevice.ParseConfigParam(ViewModel.Config, "ProtocolFilter", CSyncStreamRemote.ProtocolFilterDefault.ToString()));
        }

        private mdRemote.eRemoteModel ParseRemoteModel()
        {
            return (mdRemote.eRemoteModel)Convert.ToInt32(CMedDevice.ParseConfigParam(ViewModel.Config, "RemoteModel", CSyncStreamRemote.RemoteModelDefault.ToString()));
        }
        
        private void Window_Closed(object sender, EventArgs e)
        {
            if (ViewModel != null && ViewModel.MedDeviceParent != null) {
                IModRemote modeRemote = ViewModel.MedDeviceParent as IModRemote;
                if (modeRemote != null) {
                    modeRemote.CaptureKeysStop();
                }
            }
        }

        /// <summary>
        /// Does nothing without a parent device, since the defaults come from it.
        /// </summary>
        private void btnDefault_Click( object sender, RoutedEventArgs e )
        {
            if (ViewModel.MedDeviceParent != null) {
                // Defaults are copied into the shared Config dictionary right away, and the
                // protocol and remote model fields are refreshed from it.
                CMedDevice.CopyConfig(ViewModel.MedDeviceParent.ConfigDefault(), ViewModel.Config);
                ViewModel.ProtocolIDnew = ParseProtocolFilter().ToString();
                ViewModel.RemoteModel = ParseRemoteModel();
                // Black marks the protocol field as coming from the defaults rather than from a
                // capture.
                ViewModel.ProtocolIDforeground = Brushes.Black;
            }
        }

        private void btnTransport_Click(object sender, RoutedEventArgs e)
        {
        }

        private void btnTest_Click(object sender, RoutedEventArgs e)
        {
        }
        #endregion
    }

    #region ctlConfigVM
    public class ctlConfigVM : lorsadex.data.common.CNotifyPropertyChanged
    {
        /// <summary>
        /// Fills RemoteModels with every value of the model enum, in enum order, as the choices for
        /// RemoteModel.
        /// </summary>
        public ctlConfigVM() 
        {
            RemoteModels = new List<mdRemote.eRemoteModel>();
            foreach (var val in Enum.GetValues(typeof(mdRemote.eRemoteModel))) {
                RemoteModels.Add((mdRemote.eRemoteModel)val);
            }
        }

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

        public void SetTextTransport()
        {
        }

        /// <summary>
        /// Built from ProtocolIDold on each read, for example "Protocol ID (110):".
        /// </summary>
        public string TextProtocolID
        {
            get { return $"Protocol ID ({ProtocolIDold}):"; }
        }

        #region ProtocolID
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
        #endregion

        #region FTDI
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
        #endregion

        #region RemoteModel
        private mdRemote.eRemoteModel remoteModel;
        public mdRemote.eRemoteModel RemoteModel
        {
            get { return remoteModel; }
            set { SetProperty(ref remoteModel, value); }
        }

        private List<mdRemote.eRemoteModel> remoteModels;
        public List<mdRemote.eRemoteModel> RemoteModels
        { get { return remoteModels; } set { SetProperty(ref remoteModels, value); } }
        #endregion

        #region RemoteKeyPressed
        private string _RemoteKeyPressed;
        public string RemoteKeyPressed
        {
            get { return _RemoteKeyPressed; }
            set { SetProperty(ref _RemoteKeyPressed, value); }
        }
        #endregion
    }
    #endregion

    #region Converters
    /// <summary>
    /// Maps the selected remote model to an image resource: UIR2 gets its own picture, and any
    /// other value, including null, gets the generic one. Errors are logged and also fall back to
    /// the generic picture.
    /// </summary>
    public class ctlConfigImagePathConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                if (value is mdRemote.eRemoteModel && (mdRemote.eRemoteModel)value == mdRemote.eRemoteModel.UIR2) {
                    return "/lorsadex.scope;component/resources/remote-UIR2.png";
                }
            }
            catch (Exception ex)
            {
                CLogger.Log.Error(ex);
            }
            return "/lorsadex.scope;component/resources/remote.png";
        }

        /// <summary>
        /// One-way conversion: UnsetValue tells WPF that no value goes back to the source.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return DependencyProperty.UnsetValue;
        }
    }
    #endregion
}
