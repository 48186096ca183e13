/*
 * Lists the shared device collection, with the control as its own data context. A click on a
 * device's config button is forwarded to OnConfigItem, with the device taken from the button's
 * Tag. A converter colours entries by connection state.
 */
using drabetia.share.devstream;
using lorsadex.data.namedtype;
using lorsadex.data.pcscope;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace lorsadex.scope.controls
{
	public partial class ctlConfigDevices : UserControl
	{
		public ctlConfigDevices() {
			InitializeComponent();
			DataContext = this;
		}
		private void UserControl_Loaded(object sender, RoutedEventArgs e) {

		}
		public void Save() {

		}
		public ObservableCollection<IMedDevice> MedDevices { get { return CMedDevices.MedDevices; } } 
		public Action<IMedDevice>? OnConfigItem { get; set; }
		public void Raise_OnConfigItem(IMedDevice medDevice) {
			if (OnConfigItem != null) OnConfigItem.Invoke(medDevice);
		}
		/// <summary>
		/// Clicks from anything other than a Button tagged with a device are ignored.
		/// </summary>
		private void ConfigItem(object sender) {
			if (sender is Button btn)
				if (btn.Tag is IMedDevice medDevice)
					Raise_OnConfigItem(medDevice);
		}
		private void btnConfig_Click(object sender, RoutedEventArgs e) {
			// The click is marked handled before forwarding so it does not bubble further.
			e.Handled = true;
			ConfigItem(sender);
		}
	}

	public class CConverterDeviceForeground : System.Windows.Data.IMultiValueConverter
	{
		public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
			bool? IsConnected = null;
			try {
				IsConnected = values != null && values.Length >= 1 && values[0] != null && (bool)values[0];
			}
			catch {
			}
			// Green only when the first value is a true bool; missing, null or non-bool values
			// give black.
			return IsConnected ?? false ? Brushes.Green : Brushes.Black;
		}
		public object[] ConvertBack(object value, Type[] targetType, object parameter, System.Globalization.CultureInfo culture) {
			throw new NotSupportedException();
		}
	}
}
