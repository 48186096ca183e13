/*
 * Edits one site's settings: which module supplies its waveform and which supplies its pressure,
 * and whether the site is hidden. Init checks the radio button for each current module and
 * disables buttons for modules the site does not offer. btnCancel_Click writes the checked buttons
 * back to the same CSite object, and btnHideShow_Click flips its Hide flag. The two multi-value
 * converters turn a bool hidden flag into a button caption and a colour.
 */
using lorsadex.data.scope.wave;
using lorsadex.data.study;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace lorsadex.dialogs {
	/// <summary>
	/// Interaction logic for dlgConfigSite.xaml
	/// </summary>
	public partial class dlgConfigSite : Window
	{
		public dlgConfigSite()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// Owner is the parent window. With a null configSite no button is checked or disabled, and
		/// both click handlers do nothing.
		/// </summary>
		public void Init(Window Owner, CSite configSite)
		{
			this.Owner = Owner;
			this.configSite = configSite;
			if (configSite != null){
				switch (configSite.ModalityWave){
					case eModule.NotDfined:	rbmwNotDefined.IsChecked	= true; break;
					// Doppler and DopplerHI both check the Hi button, so a site holding plain
					// Doppler is saved back as DopplerHI.
					case eModule.Doppler:
					case eModule.DopplerHI:	rbmwDopplerHi.IsChecked		= true; break;
					case eModule.DopplerLO:	rbmwDopplerLo.IsChecked		= true; break;
					case eModule.PPG:		rbmwPPG.IsChecked			= true; break;
					case eModule.PVR:		rbmwPVR.IsChecked			= true; break;
				}
				// Both Doppler buttons share one test: they stay enabled if the available mask
				// holds any of the three Doppler bits. For example, a mask of only PPG disables
				// both of them and leaves rbmwPPG enabled.
				rbmwDopplerLo.IsEnabled = rbmwDopplerHi.IsEnabled = (configSite.ModalityAvailableWave & (eModule.Doppler | eModule.DopplerHI | eModule.DopplerLO)) != 0;
				rbmwPPG.IsEnabled = (configSite.ModalityAvailableWave & (eModule.PPG)) != 0;
				rbmwPVR.IsEnabled = (configSite.ModalityAvailableWave & (eModule.PVR)) != 0;
				// Pressure has no PVR button, so a PVR value leaves every pressure button
				// unchecked.
				switch (configSite.ModalityPressure){
					case eModule.NotDfined: rbmpNotDefined.IsChecked = true; break;
					case eModule.Doppler:
					case eModule.DopplerHI: rbmpDopplerHi.IsChecked = true; break;
					case eModule.DopplerLO: rbmpDopplerLo.IsChecked = true; break;
					case eModule.PPG: rbmpPPG.IsChecked = true; break;
				}
				rbmpDopplerLo.IsEnabled = rbmpDopplerHi.IsEnabled = (configSite.ModalityAvailablePressure & (eModule.Doppler | eModule.DopplerHI | eModule.DopplerLO)) != 0;
				rbmpPPG.IsEnabled = (configSite.ModalityAvailablePressure & (eModule.PPG)) != 0;
			}
			// Binds the window to itself so bindings can read its properties, such as configSite.
			this.DataContext = this;
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			this.SetFocus();
		}
		private void SetFocus()
		{
			this.btnHideShow.Focus();
		}

		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			if (configSite != null){
				// The first checked button wins. If no button is checked, the value already on the
				// site is kept.
				if (rbmwNotDefined.IsChecked ?? false){				configSite.ModalityWave = eModule.NotDfined;	}
				else if (rbmwDopplerHi.IsChecked ?? false) {		configSite.ModalityWave = eModule.DopplerHI;	}
				else if (rbmwDopplerLo.IsChecked ?? false) {		configSite.ModalityWave = eModule.DopplerLO;	}
				else if (rbmwPPG.IsChecked ?? false) {				configSite.ModalityWave = eModule.PPG;	}
				else if (rbmwPVR.IsChecked ?? false) {				configSite.ModalityWave = eModule.PVR;	}

				if (rbmpNotDefined.IsChecked ?? false){				configSite.ModalityPressure = eModule.NotDfined; }
				else if (rbmpDopplerHi.IsChecked ?? false) {		configSite.ModalityPressure = eModule.DopplerHI; }
				else if (rbmpDopplerLo.IsChecked ?? false) {		configSite.ModalityPressure = eModule.DopplerLO; }
				else if (rbmpPPG.IsChecked ?? false) {				configSite.ModalityPressure = eModule.PPG;}
			}
		}

		public CSite configSite
		{
			get;
			private set;
		}

		private void btnHideShow_Click(object sender, RoutedEventArgs e)
		{
			// Setting DialogResult on a window opened with ShowDialog closes it and returns true.
			e.Handled = true;
			if (configSite != null) {
				configSite.Hide = !configSite.Hide;
				this.DialogResult = true;
			}
		}
	}
	/// <summary>
	/// Any values[0] that is not a true bool counts as not hidden, including null, an empty array
	/// or a non-bool. Hidden gives "Show Site", otherwise "Hide Site".
	/// </summary>
	public class dlgConfigSite_CConverterSiteText : IMultiValueConverter {
		public object? Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
			bool? isHidden = null;
			try {
				isHidden = values != null && values.Length >= 1 && values[0] != null && values[0] is bool && (bool)values[0];
			}
			catch {
			}
			if (isHidden ?? false) {
				return "Show Site";
			}
			else {
				return "Hide Site";
			}
		}
		public object?[] ConvertBack(object value, Type[] targetType, object parameter, System.Globalization.CultureInfo culture) {
			throw new NotSupportedException();
		}
	}
	/// <summary>
	/// Uses the same hidden test as the caption converter. A visible site gives green and a hidden
	/// one gives red.
	/// </summary>
	public class dlgConfigSite_CConverterSiteForeground : IMultiValueConverter {
		public object? Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
			bool? isHidden = null;
			try {
				isHidden = values != null && values.Length >= 1 && values[0] != null && values[0] is bool && (bool)values[0];
			}
			catch {
			}
			if ((isHidden ?? false) == false) {
				return Brushes.Green;
			}
			else {
				return Brushes.Red;
			}
		}
		public object?[] ConvertBack(object value, Type[] targetType, object parameter, System.Globalization.CultureInfo culture) {
			throw new NotSupportedException();
		}
	}
}
