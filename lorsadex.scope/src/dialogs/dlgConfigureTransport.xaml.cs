using drabetia.share.devstream;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Windows;
using drabetia.share.utils;
using System.Windows.Controls;
using System.Windows.Documents;

namespace lorsadex.scope.dialogs
{
    /// <summary>
    /// Interaction logic for dlgConfigureTransport.xaml
    /// </summary>
    /// /// <Summary>A modal window to allow a user to select from discovered connection mediums.
    /// Also allows customization of connection criteria (Serial vs TCP, IP address, COM port, etc).
    /// </Summary>
    public partial class dlgConfigureTransport : Window
    {
        /// <Summary>The device whose connection is being configured.</Summary>
        private IMedDevice medDeviceParent { get; set; }
        /// <Summary>The recipe through which a maker makes a connection.
        /// Store only KeyValuePairs, and parse through helper functions.
        /// </Summary>
        private Dictionary<string, string> config { get; set; }

        /// <Summary>Creates the transport configuration window.</Summary>
        public dlgConfigureTransport()
        {
            InitializeComponent();
        }

        /// <Summary>Collapsed/Visible/Hidden this radio from user view. </Summary>
        public System.Windows.Visibility VisibilityUART { get; set; }
        /// <Summary>Collapsed/Visible/Hidden this radio from user view. </Summary>
        public System.Windows.Visibility VisibilityTCP { get; set; }
        /// <Summary>Collapsed/Visible/Hidden this radio from user view. </Summary>
        public System.Windows.Visibility VisibilityUSB { get; set; }
        /// <Summary>Collapsed/Visible/Hidden this radio from user view. </Summary>
        public System.Windows.Visibility VisibilityFTDI { get; set; }

        /// <Summary>Returns the current connection criteria in string format.</Summary>
        /// <param name="config">The connection recipe to describe.</param>
        public static string TextTransport(Dictionary<string, string> config)
        {
            // Stays empty when no stream type matches the recipe or when reading the protocol or
            // address throws, so callers must handle an empty title.
            string text = "";

            try
            {
                // The result reads as "Transport (protocol - address)".
                CDevStream devStream = CDevStream.GetDevStream(config);
                if (devStream != null)
                {
                    text = devStream.GetProtocol(config);
                    text = string.Format("{0} - {1}", text, devStream.GetAddress(config));
                    text = string.Format("Transport ({0})", text);
                }
            }
            catch { }

            return text;
        }

        /// <Summary>Prepares a window to change connectivity criteria.
        /// Cannot guarantee which medDevice class is in possession of the recipe.</Summary>
        public void Init(IMedDevice medDeviceParent, Dictionary<string, string> config,
            System.Windows.Visibility VisibilityUSB = Visibility.Collapsed,
            System.Windows.Visibility VisibilityTCP = Visibility.Collapsed,
            System.Windows.Visibility VisibilityUART = Visibility.Collapsed,
            System.Windows.Visibility VisibilityFTDI = Visibility.Collapsed)
        {
            this.medDeviceParent = medDeviceParent;
            this.config = config;
            this.VisibilityUART = VisibilityUART;
            this.VisibilityTCP = VisibilityTCP;
            this.VisibilityUSB = VisibilityUSB;
            this.VisibilityFTDI = VisibilityFTDI;

            // Runs before the window loads, so the controls later read a recipe the device has
            // already checked.
            medDeviceParent.ConfigVerify(config);
        }
        /// <Summary>Obtains a config modifier through its key name.</Summary>
        private string ParseConfigDefault(string param)
        {
            // A key absent from the recipe yields an empty string, which leaves the matching field
            // blank.
            return CMedDevice.ParseConfigParam(config, param, "");
        }

        /// <Summary>Occurs when the window has loaded.</Summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Deferred at background priority so the window renders before ports are enumerated
            // and the recipe is read.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new LoadDelegate(LoadComplete));
        }

        private delegate void LoadDelegate();
        private void LoadComplete()
        {
            // Binding needs this as the data context so the Visibility properties can reach the
            // XAML.
            DataContext = this;
            Title = string.Format("Configure Transport {0}", CMedDevice.ParseConfig_Name(config));

            // Populate all of the available serial ports, and add the option of letting .NET autodetect
            cbSrcPort.Items.Clear();
            // Listed first so it stays at the top of the list, ahead of the sorted port names.
            cbSrcPort.Items.Add("AUTO FTDI Chip");
            List<string> portNames = new List<string>(SerialPort.GetPortNames()); // Pulling from .GetPortNames.
            // Sorted by string, so "COM10" comes before "COM2".
            portNames.Sort();
            foreach (string portName in portNames)
            {
                cbSrcPort.Items.Add(portName);
            }

            // Load the existing values from the recipe
            cbSrcPort.Text = ParseConfigDefault(CDevSerial.FormatKeyName("PortName"));
            tbIP.Text = ParseConfigDefault(CDevTCP.FormatKeyName("IP"));
            tbPort.Text = ParseConfigDefault(CDevTCP.FormatKeyName("Port"));

            // Select the most appropriate selection among serial, TCP, USB
            CDevStream currDev = CDevStream.GetDevStream(config);
            // If no type matches, every radio stays unchecked and OK leaves the stored stream type
            // unchanged.
            if (currDev is CDevSerial)
            {
                rbSerial.IsChecked = true;
            }
            else if (currDev is CDevTCP)
            {
                rbTCP.IsChecked = true;
            }
            else if (currDev is CDevUSB)
            {
                rbUSB.IsChecked = true;
            }
            else if (currDev is CDevFTDI)
            {
                rbFTDI.IsChecked = true;
            }

            // Focus starts on Cancel so an early Enter does not overwrite the recipe.
            btnCancel.Focus();
        }

        // Build the config recipe from the gui's current state.
        /// <Summary>Cook a new recipe for this maker.</Summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Edits the caller's dictionary in place; with no recipe the dialog still closes with
            // a true result.
            if (config != null)
            {
                if (rbSerial.IsChecked ?? false)
                {
                    config["CDevStream"] = "CDevSerial";
                }
                else if (rbTCP.IsChecked ?? false)
                {
                    config["CDevStream"] = "CDevTCP";
                }
                else if (rbUSB.IsChecked ?? false)
                {
                    config["CDevStream"] = "CDevUSB";
                }
                else if (rbFTDI.IsChecked ?? false)
                {
                    config["CDevStream"] = "CDevFTDI";
                }

                // All three fields are written whatever transport is picked, so switching
                // transports keeps the other settings.
                config[CDevSerial.FormatKeyName("PortName")] = cbSrcPort.Text;
                config[CDevTCP.FormatKeyName("IP")] = tbIP.Text;
                config[CDevTCP.FormatKeyName("Port")] = tbPort.Text;
            }
            DialogResult = true;
        }

        private void btnDefault_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
