/*
 * Runs a calibration window. Init binds the window to itself, stores the device and keeps its PPG
 * module powered. It then hands that module, viewed as an inflator, to the pressure drawing area
 * in debug mode. The pump button asks the same module to calibrate its pump, so Init must run
 * before ShowDialog.
 */
using System.Windows;
using System.Windows.Controls;
using drabetia.share.utils;
using lorsadex.data.scope.wave;
using lorsadex.scope.controls;


namespace lorsadex.scope.devices.lorsadexVL4000
{
	/// <summary>
	/// Interaction logic for dlgCalibrate.xaml
	/// </summary>
	public partial class dlgCalibrate : Window
	{
		private IMedDevice medDeviceActive;

		#region Constructors
		public dlgCalibrate()
		{
			InitializeComponent();
		}
		#endregion


		#region Methods
		public void Init(Window Owner, IMedDevice medDeviceActive)
			{
			this.DataContext = this;	//Bind XAML elements to C# properties
			this.Owner = Owner;

			// Pass Controls
			this.medDeviceActive = medDeviceActive;
			this.medDeviceActive.Power(eModule.PPG, ePower.always);
			IModInflator module = CMedDevices.GetModule(eModule.PPG) as IModInflator;
			DrawingAreaPressure.SetModule(module);
			DrawingAreaPressure.SetDebugMode(true);
			}
		#endregion


		#region Event Handlers
		//! Description:  Window Handlers
		private void Window_Loaded(object sender, RoutedEventArgs e) { SetFocus(); }
		private void SetFocus() { btnCalibratePump.Focus(); }


		//! Description:  Controls Event Handlers
		private void btnCalibratePump_Click(object sender, RoutedEventArgs e)
			{
			// The module is looked up again on each click; if it is missing or is not an
			// IModInflator, the click does nothing.
			IModInflator module = CMedDevices.GetModule(eModule.PPG) as IModInflator;
			if (module != null)
				module.CalibratePump();
			}
		
		#endregion
		}
	}
