/*
 * Shows a configuration window for a VL4000 config entry, through a view model that wraps the
 * caller's config dictionary. Init builds the view model, finds the loaded mdVL4000 and copies its
 * Doppler ROM strings, then rebinds. Default and Transport act on that same dictionary, and
 * Self-test and Calibrate open child dialogs for the active device. Several view-model values
 * raise no change notice, so the window clears and resets its DataContext to make every binding
 * read them again.
 */
using System.Collections.Generic;
using System.Windows;
using lorsadex.data.scope.wave;
using lorsadex.scope.controls;
using lorsadex.scope.dialogs;


namespace lorsadex.scope.devices.lorsadexVL4000
	{
	/// <summary>
	/// Interaction logic for dlgConfigure.xaml
	/// </summary>
	[System.Obsolete]
	public partial class dlgConfigure : Window, ICtlDeviceConfig
		{
		#region Constructors
		public dlgConfigure()
			{
			InitializeComponent();
			}

		#endregion
		#region PropertyChanged

		public dlgConfigureVM ViewModel
			{
			get { return DataContext as dlgConfigureVM; }
			set { DataContext = value; }
			}
		#endregion
		#region Methods

		public void Init(Window Owner, IMedDevice medDeviceParent, Dictionary<string, string> config)
			{
			ViewModel = new dlgConfigureVM();

			this.Owner = Owner;

			ViewModel.MedDeviceParent = medDeviceParent;
			ViewModel.Config = config;
			// GetLoadedMedDevice may find no device; the Doppler lookup is then skipped and
			// DopRomHi and DopRomLo stay null.
			ViewModel.MedDeviceActive = CMedDevices.GetLoadedMedDevice(typeof(mdVL4000));
			CModuleDoppler medMod = (ViewModel.MedDeviceActive != null) ? CMedDevices.GetModule(eModule.Doppler, ViewModel.MedDeviceActive) as CModuleDoppler : null;
			if (medMod != null)
				{
				ViewModel.DopRomHi = medMod.DopRomHi;
				ViewModel.DopRomLo = medMod.DopRomLo;
				}

			// DeviceModel, DopRomHi and the other values set above raise no change notice, so
			// clearing and restoring the DataContext forces the bindings to read them again.
			var viewModel = ViewModel;
			ViewModel = null;
			ViewModel = viewModel;

			Title = string.Format("Configure {0}", CMedDevice.ParseConfig_Name(config));
			}
		public void Save()
			{
			Dictionary<string, string> configThis = ViewModel.Config;
			}
		private string ParseConfigDefault(string param)
			{
			return CMedDevice.ParseConfigParam(ViewModel.Config, param, "");
			}
		#endregion
		#region Event Handlers

		//! Description:  Window Handlers
		private void Window_Loaded(object sender, RoutedEventArgs e) { SetFocus(); }
		private void SetFocus() { btnCancel.Focus(); }


		//! Description:  Controls Event Handlers
		private void btnOK_Click(object sender, RoutedEventArgs e)
			{
			Save();
			DialogResult = true;
			}
		private void btnDefault_Click(object sender, RoutedEventArgs e)
			{
			if (ViewModel.MedDeviceParent != null)
				{
				// ViewModel.Config is the dictionary passed to Init, and the view-model properties
				// read it directly without raising notices, so after the copy the DataContext is
				// cleared and reset.
				CMedDevice.CopyConfig(ViewModel.MedDeviceParent.ConfigDefault(), ViewModel.Config);				
				var viewModel = ViewModel;
				ViewModel = null;									//! trick it into update
				ViewModel = viewModel;
				}
			}
		private void btnTransport_Click(object sender, RoutedEventArgs e)
			{
			dlgConfigureTransport dlg = new dlgConfigureTransport { Owner = this };
			dlg.Init(ViewModel.MedDeviceParent, ViewModel.Config,
				System.Windows.Visibility.Visible, System.Windows.Visibility.Collapsed, System.Windows.Visibility.Collapsed, System.Windows.Visibility.Collapsed);
			dlg.ShowDialog();
			// TextTransport is rebuilt from Config once the transport dialog closes, whatever its
			// result.
			ViewModel.SetTextTransport();
			}
		private void btnSelfTest_Click(object sender, RoutedEventArgs e)
			{
			dlgSelfTest dlg = new dlgSelfTest();
			// Both child dialogs get the looked-up active device, not MedDeviceParent.
			dlg.Init(this, ViewModel.MedDeviceActive);
			dlg.ShowDialog();
			}
		private void btnCalibrate_Click(object sender, RoutedEventArgs e)
			{
			dlgCalibrate dlg = new dlgCalibrate();
			dlg.Init(this, ViewModel.MedDeviceActive);
			dlg.ShowDialog();
			}
		#endregion
		}
	}
