/*
 * Edits a device's transport settings held in a string dictionary. Init copies the port name, IP
 * and TCP port into the inputs and ticks the radio button matching the stream type derived from
 * the dictionary. Save writes the selection and all three fields back into that same dictionary.
 * TextTransport gives a one-line summary of the configured transport.
 */
using drabetia.share.devstream;
using drabetia.share.win32;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;

namespace lorsadex.scope.controls
{
	public partial class ctlConfigureTransport : UserControl
	{
		public ctlConfigureTransport() {
			InitializeComponent();
		}
		public ctlConfigureTransportVM ViewModel {
			get { return DataContext as ctlConfigureTransportVM; }
			set { DataContext = value; }
		}
		public void Init(IMedDevice medDeviceParent, Dictionary<string, string> config, Visibility VisibilityUSB = Visibility.Collapsed, Visibility VisibilityTCP = Visibility.Collapsed, Visibility VisibilityUART = Visibility.Collapsed, Visibility VisibilityFTDI = Visibility.Collapsed) {
			// Each Init makes a new view model, so visibilities set by an earlier call are
			// dropped.
			ViewModel = new ctlConfigureTransportVM();
			this.medDeviceParent = medDeviceParent;
			this.config = config;
			ViewModel.VisibilityUART = VisibilityUART;
			ViewModel.VisibilityTCP = VisibilityTCP;
			ViewModel.VisibilityUSB = VisibilityUSB;
			ViewModel.VisibilityFTDI = VisibilityFTDI;
			// The device checks the dictionary before any values are read from it.
			medDeviceParent.ConfigVerify(config);
			cbSrcPort.Items.Clear();
			// This fixed entry comes before the sorted serial port names.
			cbSrcPort.Items.Add("AUTO FTDI Chip");
			// Transport components.
			{
				List<string> ports = new List<string>(SerialPort.GetPortNames());
				ports.Sort();
				foreach (string port in ports) cbSrcPort.Items.Add(port);
			}
			// Missing keys give an empty string.
			cbSrcPort.Text = ParseConfigDefault(CDevSerial.FormatKeyName(nameof(CDevSerial.PortName)));
			{
				tbIP.Text = ParseConfigDefault(CDevTCP.FormatKeyName(nameof(CDevTCP.IP)));
				tbPort.Text = ParseConfigDefault(CDevTCP.FormatKeyName(nameof(CDevTCP.Port)));
			}
			CDevStream? devStream = CDevStream.GetDevStream(config);
			// If no stream type matches, no radio button is changed.
			if (devStream is CDevSerial) rbSerial.IsChecked = true;
			else if (devStream is CDevTCP) rbTCP.IsChecked = true;
			else if (devStream is CDevUSB) rbUSB.IsChecked = true;
			else if (devStream is CDevFTDI) rbFTDI.IsChecked = true;
		}
		public void Save() {
			// Does nothing until Init has supplied a dictionary.
			if (config != null) {
				if (rbSerial.IsChecked == true) config["CDevStream"] = nameof(CDevSerial);
				else if (rbTCP.IsChecked == true) config["CDevStream"] = nameof(CDevTCP);
				else if (rbUSB.IsChecked == true) config["CDevStream"] = nameof(CDevUSB);
				else if (rbFTDI.IsChecked == true) config["CDevStream"] = nameof(CDevFTDI);
				// All three fields are written whichever transport is selected.
				config[CDevSerial.FormatKeyName(nameof(CDevSerial.PortName))] = cbSrcPort.Text;
				config[CDevTCP.FormatKeyName(nameof(CDevTCP.IP))] = tbIP.Text;
				config[CDevTCP.FormatKeyName(nameof(CDevTCP.Port))] = tbPort.Text;
			}
		}

		private IMedDevice? medDeviceParent { get; set; }
		private Dictionary<string, string>? config { get; set; }
		private string ParseConfigDefault(string param) {
			return CMedDevice.ParseConfigParam(config, param, "");
		}
		public static string TextTransport(Dictionary<string, string>? config) {
			string text = "";
			try {
				CDevStream? devStream = CDevStream.GetDevStream(config);
				if (devStream != null) {
					text = devStream.GetProtocol(config);
					// Produces "Transport (protocol - address)", or an empty string when no stream
					// is configured or any step throws.
					text = $"{text} - {devStream.GetAddress(config)}";
					text = $"Transport ({text})";
				}
			} catch { }
			return text;
		}
	}
}
