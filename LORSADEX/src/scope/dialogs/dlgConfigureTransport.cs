/*
 * Dialog that lets the user choose a device's transport (serial, TCP, USB or FTDI) along with its
 * serial port, IP address and TCP port, all held as string entries in the device's configuration
 * dictionary. The caller constructs it, calls Init with the device and dictionary, then shows it;
 * Init must come first because loading reads the form's values from that dictionary. On OK the
 * choices are written back into the same dictionary instance. TextTransport is a static helper
 * that builds a one-line label for a configuration without opening the dialog.
 */
using drabetia.share.devstream;
using drabetia.share.utils;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Drawing.Printing;
using System.Runtime.CompilerServices;
using lorsadex.data.ultrasound;
using System.Windows.Controls.Primitives;

namespace lorsadex.scope.dialogs
{
    /// <summary>
    /// Window that configures the communication transport of a device
    /// </summary>
    public partial class dlgConfigureTransport : Window
    {
        private IMedDevice medDeviceParent { get; set; }
        private Dictionary<string, string> config { get; set; }

        public Visibility VisibilityUART { get; set; }
        public Visibility VisibilityTCP { get; set; }
        public Visibility VisibilityUSB { get; set; }
        public Visibility VisibilityFTDI { get; set; }

        /// <summary>
        /// Returns "Transport (protocol - address)", or an empty string when no stream type matches
        /// the configuration or any lookup throws.
        /// </summary>
        public static string TextTransport(Dictionary<string, string> config)
        {
            string result = "";

            try
            {
                CDevStream devStream = CDevStream.GetDevStream(config);
                if (devStream != null)
                {
                    result = devStream.GetProtocol(config);
                    result = $"{result} - {devStream.GetAddress(config)}";
                    result = $"Transport ({result})";
                }
            }
            catch
            {

            }

            return result;
        }

        public dlgConfigureTransport()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Keeps a reference to the caller's dictionary rather than a copy, so OK edits it in
        /// place; ConfigVerify runs on the device with that dictionary before the form reads it.
        /// </summary>
        public void Init(IMedDevice medDeviceParent, Dictionary<string, string> config, Visibility VisibilityUSB = Visibility.Collapsed, Visibility VisibilityTCP = Visibility.Collapsed, Visibility VisibilityUART = Visibility.Collapsed, Visibility VisibilityFTDI = Visibility.Collapsed)
        {
            this.medDeviceParent = medDeviceParent;
            this.config = config;

            this.VisibilityUART = VisibilityUART;
            this.VisibilityTCP = VisibilityTCP;
            this.VisibilityUSB = VisibilityUSB;
            this.VisibilityFTDI = VisibilityFTDI;

            this.medDeviceParent.ConfigVerify(config);
        }

        /// <summary>
        /// Passes an empty string as the fallback, so missing entries show as blank fields.
        /// </summary>
        private string ParseConfigDefault(string param)
        {
            return CMedDevice.ParseConfigParam(this.config, param, "");
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Defers filling the form to Background priority, after the loaded event and pending
            // higher-priority work have been processed.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new LoadDelegate(LoadComplete));
        }

        private delegate void LoadDelegate();

        private void LoadComplete()
        {
            // Binding the window to itself lets the XAML read the Visibility properties set in
            // Init.
            this.DataContext = this;
            this.Title = string.Format("Configure Transport {0}", CMedDevice.ParseConfig_Name(config));

            // The list starts with the automatic FTDI entry, followed by the machine's serial port
            // names in sorted order; the saved port name is then applied as the combo box text.
            cbSrcPort.Items.Clear();
            cbSrcPort.Items.Add("AUTO FTDI Chip");
            List<string> ports = new List<string>(SerialPort.GetPortNames());
            ports.Sort();
            foreach (string portName in ports) cbSrcPort.Items.Add(portName);
            cbSrcPort.Text = ParseConfigDefault(CDevSerial.FormatKeyName("PortName"));
            tbIP.Text = ParseConfigDefault(CDevTCP.FormatKeyName("IP"));
            tbPort.Text = ParseConfigDefault(CDevTCP.FormatKeyName("Port"));

            // The radio button comes from the stream type the configuration resolves to; if none
            // of the four types matches, no button is checked.
            CDevStream devStream = CDevStream.GetDevStream(config);
            if (devStream is CDevSerial)
            {
                rbSerial.IsChecked = true;
            }
            else if (devStream is CDevTCP)
            {
                rbTCP.IsChecked = true;
            }
            else if (devStream is CDevUSB)
            {
                rbUSB.IsChecked = true;
            }
            else if (devStream is CDevFTDI)
            {
                rbFTDI.IsChecked = true;
            }

            btnCancel.Focus();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            if (config != null)
            {
                // With no radio button checked the stored transport type is left unchanged, yet
                // the port, IP and TCP port fields are always written whichever transport is
                // chosen.
                if (rbSerial.IsChecked == true)
                {
                    config[nameof(CDevStream)] = nameof(CDevSerial);
                }
                else if (rbTCP.IsChecked == true)
                {
                    config[nameof(CDevStream)] = nameof(CDevTCP);
                }
                else if (rbUSB.IsChecked == true)
                {
                    config[nameof(CDevStream)] = nameof(CDevUSB);
                }
                else if (rbFTDI.IsChecked == true)
                {
                    config[nameof(CDevStream)] = nameof(CDevFTDI);
                }

                config[CDevSerial.FormatKeyName("PortName")] = cbSrcPort.Text;
                config[CDevTCP.FormatKeyName("IP")] = tbIP.Text;
                config[CDevTCP.FormatKeyName("Port")] = tbPort.Text;
            }

            // Set even when config is null; with ShowDialog this closes the window and reports
            // success.
            DialogResult = true;
        }

        private void btnDefault_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
