/*
 * Configuration panel for the remote receiver. Init loads ProtocolFilter and RemoteModel from the
 * config dictionary into a new ctlConfigVM. When the parent device is an IModRemote, Init also
 * starts key capture, so each received command is shown along with the time between repeats of the
 * same key; capture stops when the owner window closes. Save writes the edited values back into
 * the same dictionary.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;

using drabetia.share.devstream;
using drabetia.share.wmi;

namespace lorsadex.scope.devices.lorsadexRemote
{
    public partial class ctlConfig : UserControl, ICtlDeviceConfig
    {
        /// <summary>
        /// Last command shown; a different command clears the timings and starts over.
        /// </summary>
        private eRemoteCommand RemoteCommand;
        /// <summary>
        /// Times the gap from one received key to the next.
        /// </summary>
        private System.Diagnostics.Stopwatch stopWatch = new System.Diagnostics.Stopwatch();
        /// <summary>
        /// Number of timings on the current row of tbRemoteKeyTimings.
        /// </summary>
        private int RemoteKeyTimingsCount;

        public ctlConfig()
        {
            InitializeComponent();
        }

        public ctlConfigVM ViewModel
        {
            get { return DataContext as ctlConfigVM; }
            set { DataContext = value; }
        }

        public void Init(Window Owner, IMedDevice medDeviceParent, Dictionary<string, string> config)
        {
            ViewModel = new ctlConfigVM();

            ViewModel.MedDeviceParent = medDeviceParent;
            ViewModel.Config = config;
            // The stored filter goes to ProtocolIDold, and ProtocolIDnew starts empty, so Save
            // keeps the stored value unless a new id is entered or captured.
            ViewModel.ProtocolIDold = ParseProtocolFilter();
            ViewModel.ProtocolIDnew = "";
            ViewModel.ProtocolIDforeground = Brushes.Black;
            ViewModel.RemoteModel = ParseRemoteModel();
            if (ViewModel.MedDeviceParent != null)
            {
                ViewModel.FTDI_Model = ViewModel.MedDeviceParent.Model;
                ViewModel.FTDI_Version = ViewModel.MedDeviceParent.Version;
                ViewModel.FTDI_Serial = ViewModel.MedDeviceParent.Serial;
                IModRemote modRemote = ViewModel.MedDeviceParent as IModRemote;
                if (modRemote != null)
                {
                    // Window_Closed is hooked only here, so capture is stopped only in the case
                    // where it was started.
                    modRemote.CaptureKeysStart(new Action<eRemoteCommand>(keyPressedHandlerAsync));
                    Owner.Closed += Window_Closed;
                }
            }
            Owner.Title = $"Configure {CMedDevice.ParseConfig_Name(config)}";
            ctlConfigureTransport.Init(ViewModel.MedDeviceParent, ViewModel.Config,
                Visibility.Collapsed, Visibility.Collapsed, Visibility.Visible, Visibility.Visible);
        }

        public void Save()
        {
            if (ViewModel.Config != null)
            {
                int protocolId;
                // Only an integer from 0 to 255 replaces the stored filter; empty or out-of-range
                // text such as "300" keeps the old value.
                if (!string.IsNullOrWhiteSpace(ViewModel.ProtocolIDnew) &&
                    int.TryParse(ViewModel.ProtocolIDnew, out protocolId) && protocolId >= 0 && protocolId < 256)
                {
                    ViewModel.Config["ProtocolFilter"] = protocolId.ToString();
                }
                // RemoteModel is written back on every save, as its integer value.
                ViewModel.Config["RemoteModel"] = ((int)ViewModel.RemoteModel).ToString();
                ctlConfigureTransport.Save();
            }
        }

        /// <summary>
        /// Called by the remote module; the work is queued on the application dispatcher at Send
        /// priority, so the text block and view model are updated on the UI thread whatever thread
        /// raised the key.
        /// </summary>
        private void keyPressedHandlerAsync(eRemoteCommand keyPressed)
        {
            System.Windows.Application.Current.Dispatcher.InvokeAsync(
                () => keyPressedHandler(keyPressed), DispatcherPriority.Send);
        }

        /// <summary>
        /// The first press of a key only clears the timings and restarts the stopwatch; each repeat
        /// of the same key appends the milliseconds since the previous one, in red above 200.
        /// </summary>
        private void keyPressedHandler(eRemoteCommand keyPressed)
        {
            ViewModel.RemoteKeyPressed = keyPressed.ToString();
            if (RemoteCommand == keyPressed)
            {
                // The post-increment puts ten timings on each row: the 11th repeat sees 10, starts
                // a new line and resets the count to 1, so the new row again reaches 10 after ten
                // entries.
                if (RemoteKeyTimingsCount++ >= 10)
                {
                    tbRemoteKeyTimings.Inlines.Add("\n");
                    RemoteKeyTimingsCount = 1;
                }
                long longtime = stopWatch.ElapsedMilliseconds;
                string strtime = $"{stopWatch.ElapsedMilliseconds,5}";
                tbRemoteKeyTimings.Inlines.Add(new Run(strtime) { Foreground = longtime > 200 ? Brushes.Red : Brushes.Black });
            }
            else
            {
                RemoteCommand = keyPressed;
                tbRemoteKeyTimings.Inlines.Clear();
                RemoteKeyTimingsCount = 0;
            }
            stopWatch.Restart();

            // Pressing the remote's system-code key proposes the captured protocol id, shown in
            // red until it is reset to the default.
            if (keyPressed == eRemoteCommand.SystemCode)
            {
                ViewModel.ProtocolIDnew = CSyncStreamRemote.SystemCodeProtocol.ToString();
                ViewModel.ProtocolIDforeground = Brushes.Red;
            }
        }

        /// <summary>
        /// Convert.ToInt32 throws on non-numeric text; the fallback is ProtocolFilterDefault as
        /// decimal text, "110".
        /// </summary>
        private int ParseProtocolFilter()
        {
            string configParam = CMedDevice.ParseConfigParam(ViewModel.Config, "ProtocolFilter", CSyncStreamRemote.ProtocolFilterDefault.ToString());
            return Convert.ToInt32(configParam);
        }

        private mdRemote.eRemoteModel ParseRemoteModel()
        {
            string configParam = CMedDevice.ParseConfigParam(ViewModel.Config, "RemoteModel", CSyncStreamRemote.RemoteModelDefault.ToString());
            return (mdRemote.eRemoteModel)Convert.ToInt32(configParam);
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            if (ViewModel != null && ViewModel.MedDeviceParent != null)
            {
                IModRemote modRemote = ViewModel.MedDeviceParent as IModRemote;
                if (modRemote != null) modRemote.CaptureKeysStop();
            }
        }

        private void btnDefault_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel.MedDeviceParent != null)
            {
                // The defaults are copied into the live dictionary, and ProtocolIDnew is then
                // filled so that Save also writes the default filter.
                CMedDevice.CopyConfig(ViewModel.MedDeviceParent.ConfigDefault(), ViewModel.Config);
                ViewModel.ProtocolIDnew = ParseProtocolFilter().ToString();
                ViewModel.RemoteModel = ParseRemoteModel();
                ViewModel.ProtocolIDforeground = Brushes.Black;
            }
        }

        private void btnTransport_Click(object sender, RoutedEventArgs e)
        {
        }

        private void btnTest_Click(object sender, RoutedEventArgs e)
        {
        }
    }
}
