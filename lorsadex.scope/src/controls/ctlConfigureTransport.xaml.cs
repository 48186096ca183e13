/*
 * Edits which transport a device uses (serial, TCP, USB or FTDI) and its address settings, reading
 * from and writing back to the device's configuration dictionary. Init must be called first. It
 * creates the view model that controls which transport options are visible, fills the port list
 * and text boxes from the config, and selects the radio button matching the stream that CDevStream
 * resolves from the config. Save writes the chosen transport name and all three address fields
 * into the same dictionary instance. TextTransport builds a one-line summary of a config for
 * display.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using lorsadex.data.common;
using drabetia.share.devstream;


namespace lorsadex.scope.controls
{
    /// <summary>
    /// Interaction logic for ctlConfigureTransport.xaml
    /// </summary>
    public partial class ctlConfigureTransport : UserControl
    {
        public ctlConfigureTransport()
        {
            InitializeComponent();
        }

        public ctlConfigureTransportVM ViewModel
        {
            get
            {
                // Null unless the DataContext is a ctlConfigureTransportVM, which Init sets.
                return this.DataContext as ctlConfigureTransportVM;
            }
            set
            {
                this.DataContext = value;
            }
        }

        public void Init(
            IMedDevice medDeviceParent,
            Dictionary<string, string> config,
            Visibility VisibilityUSB = Visibility.Collapsed,
            Visibility VisibilityTCP = Visibility.Collapsed,
            Visibility VisibilityUART = Visibility.Collapsed,
            Visibility VisibilityFTDI = Visibility.Collapsed)
        {
            // Each call creates a fresh view model, and all four transport options stay collapsed
            // unless the caller passes Visible.
            ViewModel = new ctlConfigureTransportVM();

            this.medDeviceParent = medDeviceParent;
            // The dictionary is kept by reference, so Save changes the caller's config directly.
            this.config = config;

            ViewModel.VisibilityUART = VisibilityUART;
            ViewModel.VisibilityTCP = VisibilityTCP;
            ViewModel.VisibilityUSB = VisibilityUSB;
            ViewModel.VisibilityFTDI = VisibilityFTDI;

            medDeviceParent.ConfigVerify(config);

            cbSrcPort.Items.Clear();
            // A fixed first entry, followed by the serial port names in sorted order.
            cbSrcPort.Items.Add("AUTO FTDI Chip");

            List<string> ports = new List<string>(
                System.IO.Ports.SerialPort.GetPortNames());

            ports.Sort();

            foreach (string p in ports)
            {
                cbSrcPort.Items.Add(p);
            }

            // Each field is read by key from the config, with an empty string passed as the
            // default.
            cbSrcPort.Text = this.ParseConfigDefault(CDevSerial.FormatKeyName("PortName"));
            this.tbIP.Text = this.ParseConfigDefault(CDevTCP.FormatKeyName("IP"));
            this.tbPort.Text = this.ParseConfigDefault(CDevTCP.FormatKeyName("Port"));
            
            CDevStream cdevStream = CDevStream.GetDevStream(config);

            // If the stream is none of these types, no radio button is set here.
            if (cdevStream is CDevSerial)
            {
                this.rbSerial.IsChecked = true;
            }
            else if (cdevStream is CDevTCP)
            {
                this.rbTCP.IsChecked = true;
            }
            else if (cdevStream is CDevUSB)
            {
                this.rbUSB.IsChecked = true;
            }
            else if (cdevStream is CDevFTDI)
            {
                this.rbFTDI.IsChecked = true;
            }
        }

        public void Save()
        {
            // Without a config from Init, Save does nothing.
            if (this.config != null)
            {
                // The first checked option wins; if none is checked, the stored transport name is
                // left as it was.
                if (this.rbSerial.IsChecked ?? false)
                {
                    this.config["CDevStream"] = "CDevSerial";
                }
                else if (this.rbTCP.IsChecked ?? false)
                {
                    this.config["CDevStream"] = "CDevTCP";
                }
                else if (this.rbUSB.IsChecked ?? false)
                {
                    this.config["CDevStream"] = "CDevUSB";
                }
                else if (this.rbFTDI.IsChecked ?? false)
                {
                    this.config["CDevStream"] = "CDevFTDI";
                }

                // All three address fields are written whichever transport is chosen, so the
                // settings for the other transports are kept.
                this.config[CDevSerial.FormatKeyName("PortName")] = this.cbSrcPort.Text;
                this.config[CDevTCP.FormatKeyName("IP")] = this.tbIP.Text;
                this.config[CDevTCP.FormatKeyName("Port")] = this.tbPort.Text;
            }
        }

        #region Properties

        IMedDevice medDeviceParent { get; set; }
        Dictionary<string, string> config { get; set; }

        #endregion

        #region Private Helper Methods

        string ParseConfigDefault(string param)
        {
            return CMedDevice.ParseConfigParam(this.config, param, "");
        }

        #endregion

        public static string TextTransport(Dictionary<string, string> config)
        {
            string txt = "";

            try
            {
                // Produces "Transport (protocol - address)". When no stream resolves, the text
                // stays empty; an exception stops the build and returns whatever text was set
                // before it.
                CDevStream cdevStream = CDevStream.GetDevStream(config);
                if (cdevStream != null)
                {
                    txt = cdevStream.GetProtocol(config);

                    txt = string.Format("{0} - {1}", 
                        txt,
                        cdevStream.GetAddress(config)
                        );

                    txt = string.Format("Transport ({0})", txt);
                }
            }
            catch
            {
            }

            return txt;
        }
    }

    /// <summary>
    /// View model holding the visibility of each transport option. Each setter hands SetProperty
    /// the backing field, the new value and the property's name as a string, and that string has to
    /// match the property's name.
    /// </summary>
    public class ctlConfigureTransportVM : CNotifyPropertyChanged
    {
        private Visibility visibilityUART;
        private Visibility visibilityTCP;
        private Visibility visibilityUSB;
        private Visibility visibilityFTDI;

        public Visibility VisibilityUART
        {
            get
            {
                return this.visibilityUART;
            }
            set
            {
                SetProperty<Visibility>(ref this.visibilityUART, value, "VisibilityUART");
            }
        }

        public Visibility VisibilityTCP
        {
            get
            {
                return this.visibilityTCP;
            }
            set
            {
                SetProperty<Visibility>(ref this.visibilityTCP, value, "VisibilityTCP");
            }
        }

        public Visibility VisibilityUSB
        {
            get
            {
                return this.visibilityUSB;
            }
            set
            {
                SetProperty<Visibility>(ref this.visibilityUSB, value, "VisibilityUSB");
            }
        }

        public Visibility VisibilityFTDI
        {
            get
            {
                return this.visibilityFTDI;
            }
            set
            {
                SetProperty<Visibility>(ref this.visibilityFTDI, value, "VisibilityFTDI");
            }
        }
    }
}
