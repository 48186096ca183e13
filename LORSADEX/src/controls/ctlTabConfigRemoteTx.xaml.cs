/*
 * Tests a remote control receiver on the configuration screen. Init gives the control a fresh view
 * model and registers a key callback with CMedDevices.Remote. Each event is passed to the UI
 * thread and compared with the last distinct key. A new key (protocol, address or key differs)
 * fills the view model fields and clears the timing display, while a repeat of the same key
 * appends its channel and the milliseconds since the previous event. A nested converter picks the
 * remote picture from the selected model, and the nested view model also holds protocol ID and
 * FTDI fields for binding.
 */
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;

using lorsadex.data.config;
using lorsadex.data.common;
using lorsadex.scope;

using System.Collections.Generic;

using drabetia.share.utils;
using System;
using System.Windows.Threading;
using System.Windows;




namespace lorsadex.controls
{
        /// <summary>
        /// Interaction logic for ctlTabConfigRemoteTx.xaml
        /// </summary>
    public partial class ctlTabConfigRemoteTx : UserControl
    {
        /// <summary>
        /// Holds the values the tab's bindings read: the last decoded key, the protocol ID entry,
        /// FTDI details and the list of remote models.
        /// </summary>
        public class ctlTabConfigRemoteTxVM : CNotifyPropertyChanged
        {
            private IMedDevice medDeviceParent;
            private Dictionary<string, string> config;
            private string textTransport;
            private int protocolIDold;
            private string protocolIDnew;
            private Brush protocolIDforeground;
            private string _FTDI_Model;
            private string _FTDI_Version;
            private string _FTDI_Serial;
            private eRemoteModel remoteModel;
            private List<eRemoteModel> remoteModels;
            private eRemoteProtocol remoteProtocol;
            private uint remoteKey;
            private uint remoteAddress;
            private string remoteCommand;

            public ctlTabConfigRemoteTxVM()
            {
                // Filled once with every eRemoteModel value, so a selector can offer all models.
                RemoteModels = new List<eRemoteModel>();
                foreach (var item in Enum.GetValues(typeof(eRemoteModel)))
                {
                    RemoteModels.Add((eRemoteModel)item);
                }
            }

            public IMedDevice MedDeviceParent
            {
                get => medDeviceParent;
                set { SetProperty(ref medDeviceParent, value); }
            }

            public Dictionary<string, string> Config
            {
                get => config;
                set
                {
                    SetProperty(ref config, value);
                    SetTextTransport();
                }
            }

            public string TextTransport
            {
                get => textTransport;
                set { SetProperty(ref textTransport, value); }
            }
            public void SetTextTransport()
            {
            }

            /// <summary>
            /// Derived on each read rather than stored: ProtocolIDold 3 gives "Protocol ID (3):".
            /// </summary>
            public string TextProtocolID
            {
                get => string.Format("Protocol ID ({0}):", ProtocolIDold);
            }

            public int ProtocolIDold
            {
                get => protocolIDold;
                set { SetProperty(ref protocolIDold, value); }
            }

            public string ProtocolIDnew
            {
                get => protocolIDnew;
                set { SetProperty(ref protocolIDnew, value); }
            }

            public Brush ProtocolIDforeground
            {
                get => protocolIDforeground;
                set { SetProperty(ref protocolIDforeground, value); }
            }
            public string FTDI_Model
            {
                get => _FTDI_Model;
                set { SetProperty(ref _FTDI_Model, value); }
            }

            public string FTDI_Version
            {
                get => _FTDI_Version;
                set { SetProperty(ref _FTDI_Version, value); }
            }

            public string FTDI_Serial
            {
                get => _FTDI_Serial;
                set { SetProperty(ref _FTDI_Serial, value); }
            }

            public eRemoteModel RemoteModel
            {
                get => remoteModel;
                set
                {
                    SetProperty(ref remoteModel, value);
                }
            }

            public List<eRemoteModel> RemoteModels 
            { 
                get => remoteModels;
                set 
                { 
                    SetProperty(ref remoteModels, value); 
                } 
            }

            public eRemoteProtocol RemoteProtocol 
            { 
                get => remoteProtocol;
                set { SetProperty(ref remoteProtocol, value); }
            }
            public uint RemoteKey
            {
                get => remoteKey;
                set { SetProperty(ref remoteKey, value); }
            }
            public uint RemoteAddress
            {
                get => remoteAddress;
                set { SetProperty(ref remoteAddress, value); }
            }
            public string RemoteCommand
            {
                get => remoteCommand;
                set { SetProperty(ref remoteCommand, value); }
            }
        }

        /// <summary>
        /// Last key event that differed from its predecessor; repeats are compared against it. Null
        /// until the first event.
        /// </summary>
        CRemoteEventArgs RemoteCommand;
        /// <summary>
        /// Number of timing entries on the current line of tbRemoteKeyTimings.
        /// </summary>
        int RemoteKeyTimingsCount;
        /// <summary>
        /// Restarted at the end of every event, so its reading at the next event is the gap between
        /// the two.
        /// </summary>
        System.Diagnostics.Stopwatch stopWatch = new System.Diagnostics.Stopwatch();

        /// <summary>
        /// Maps the selected remote model to an image resource: UIR2 gets its own picture, and any
        /// other value, including null or a non-model object, gets the default one.
        /// </summary>
        public class ctlConfigImagePathConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                try
                {
                    if (value is eRemoteModel && (eRemoteModel)value == eRemoteModel.UIR2)
                    {
                        return @"/lorsadex.scope;component/resources/remote-UIR2.png";
                    }
                }
                catch (Exception ex)
                {
                    CLogger.Log.Error(ex);
                }
                return @"/lorsadex.scope;component/resources/remote.png";
            }

            /// <summary>
            /// No reverse mapping; UnsetValue means the binding writes nothing back.
            /// </summary>
            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                return DependencyProperty.UnsetValue;
            }
        }

        public ctlTabConfigRemoteTx()
        {
            InitializeComponent();
        }

        public ctlTabConfigRemoteTxVM ViewModel
        {
            get { return (DataContext) as ctlTabConfigRemoteTxVM; }
            set { DataContext = value; }
        }

        /// <summary>
        /// Each call builds a new view model and replaces DataContext, discarding earlier key
        /// readings.
        /// </summary>
        public void Init(ctlTabConfigScopeVM config)
        {
            ViewModel = new ctlTabConfigRemoteTxVM();
            ViewModel.ProtocolIDnew = "";
            ViewModel.ProtocolIDforeground = Brushes.Black;
            // From here on, key events arrive through keyPressedHandlerAsync.
            CMedDevices.Remote.CaptureKeysStart(keyPressedHandlerAsync);
        }

        private void keyPressedHandlerAsync(CRemoteEventArgs keyPressed)
        {
            // The device callback is not assumed to run on the UI thread. The work is queued to
            // the dispatcher at Send, its highest priority, because keyPressedHandler touches
            // tbRemoteKeyTimings and bound properties.
            Application.Current.Dispatcher.InvokeAsync(() => {
                keyPressedHandler(keyPressed);
            }, DispatcherPriority.Send);
        }
        private void keyPressedHandler(CRemoteEventArgs keyPressed)
        {
            if(ViewModel!=null)
            {
                ViewModel.RemoteCommand = keyPressed.RemoteCommand.ToString();

                // On the first event RemoteCommand is null, so these comparisons are false and the
                // else branch records the key. A match needs key, protocol and address all equal;
                // the command text is not compared.
                if( RemoteCommand?.Key == keyPressed.Key &&
                    RemoteCommand?.Protocol == keyPressed.Protocol &&
                    RemoteCommand?.Address == keyPressed.Address)
                {
                    // Post-increment keeps ten entries per line. After a new key the count runs
                    // 0..9 over the first ten repeats. The eleventh repeat sees 10, starts a new
                    // line and resets to 1, and the next nine raise it back to 10.
                    if (RemoteKeyTimingsCount++ >= 10)
                    {
                        tbRemoteKeyTimings.Inlines.Add("\n");
                        RemoteKeyTimingsCount = 1;
                    }

                    // Time since the previous event, not since the first press, because the
                    // stopwatch restarts on every event.
                    long ms_diff = stopWatch.ElapsedMilliseconds;
                    string time = string.Format("{0}:{1}", keyPressed?.Chan, stopWatch.ElapsedMilliseconds);
                    // Right-aligned in five columns: channel 2 after 150 ms gives "2:150", written
                    // as " 2:150"; gaps over 200 ms are shown red.
                    time = string.Format(" {0,5}", time);//extra preceding space for alignment
                    tbRemoteKeyTimings.Inlines.Add(new Run(time) { Foreground = (ms_diff > 200 ? Brushes.Red : Brushes.Black) });
                }
                else
                {
                    // A different key: show its decoded fields and start a fresh timing line, with
                    // this event as the new reference.
                    ViewModel.RemoteProtocol = keyPressed.Protocol;
                    ViewModel.RemoteAddress = keyPressed.Address;
                    ViewModel.RemoteKey = keyPressed.Key;
                    ViewModel.RemoteCommand = keyPressed.RemoteCommand.ToString();

                    RemoteCommand = keyPressed;
                    tbRemoteKeyTimings.Inlines.Clear();
                    RemoteKeyTimingsCount = 0;
                }
            }
            // Runs even when ViewModel is null, so the next gap is still measured from this event.
            stopWatch.Restart();
        }
    }
}
