/*
 * Shows left and right pressures as large text and hosts a ctlManometer, DrawingAreaManometer, to
 * which it forwards the module, visibility and debug mode. It subscribes to the inflator's
 * data-enqueued event itself, and the public EventHandler moves updates onto the UI thread before
 * the static EventHandler writes the text. In calibration mode the raw readings appear with two
 * decimals in smaller type; otherwise the calibrated values are clamped to 0 through 300 and shown
 * as whole numbers.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

using lorsadex.data.scope.wave;


namespace lorsadex.scope.controls
{
	/// <summary>
	/// Interaction logic for ctlPressure.xaml
	/// </summary>
	
	public partial class ctlPressure : UserControl
	{

		public delegate void delegateEventHandler(ctlPressure Manometer);
		private delegateEventHandler delegateCallback = ctlPressure.EventHandler;
		
		public bool IsCalibrationMode { get; set; }
		public void SetDebugMode(bool on)
		{
			IsCalibrationMode = on;
			DrawingAreaManometer.SetDebugMode(on);
			// Halving the font from 72 to 36 makes room for the two decimals shown in calibration
			// mode.
			int fontSizePressure  = IsCalibrationMode ? 36 : 72;
			PressureR.FontSize = fontSizePressure;
			PressureL.FontSize = fontSizePressure;
		}
		
		public void SetVisibilityRight(Visibility Visibility)
		{
			PressureR.Visibility = Visibility;
			DrawingAreaManometer.SetVisibilityRight(Visibility);
		}
		public void SetVisibilityLeft(Visibility Visibility)
		{
			PressureL.Visibility = Visibility;
			DrawingAreaManometer.SetVisibilityLeft(Visibility);
		}


		private double VerifyPressure(double pressure)
		{
			// The text clamps at 300 while the dial needle can go on to 545.
			if (pressure < 5d) pressure = 0d;
			if (pressure > 300d) pressure = 300d;
			return pressure;
		}
		
		private string FormatPressure(double pressure)
		{
			if (IsCalibrationMode)
				return pressure.ToString("F2");
			else
				return VerifyPressure(pressure).ToString("F0");
		}
		
		private void SetPressureRight(double pressure)
		{
			PressureR.Text = FormatPressure(pressure);
		}
		
		private void SetPressureLeft (double pressure)
		{
			PressureL.Text =  FormatPressure(pressure);
		}

		public void EventHandler(object sender,EventArgs e)
		{
			// Calls from other threads are queued onto the control's dispatcher without waiting.
			if (Dispatcher.Thread != System.Windows.Threading.Dispatcher.CurrentDispatcher.Thread)
				{ 
				Dispatcher.BeginInvoke(delegateCallback,this);
				return;
				}
			ctlPressure.EventHandler(this);
		}
		
		private static void EventHandler(ctlPressure Manometer)
		{
			if (Manometer.ModInflator != null)
			{
				Manometer.SetPressureRight(Manometer.IsCalibrationMode ? Manometer.ModInflator.PressureRawRight : Manometer.ModInflator.PressureRight);
				Manometer.SetPressureLeft (Manometer.IsCalibrationMode ? Manometer.ModInflator.PressureRawLeft  : Manometer.ModInflator.PressureLeft);
			}
		}
		
		private IModInflator ModInflator;
		public void SetModule(IModInflator Module)
		{
		
			// Detach from the outgoing module first; null only detaches.
			if (ModInflator != null) ModInflator.EventDelDataEnqueued(this.EventHandler);
			ModInflator = Module;
			if (ModInflator != null) ModInflator.EventAddDataEnqueued(this.EventHandler);

		  	// The dial subscribes separately, so both the text and the needles refresh on the same
		  	// module event.
		  	DrawingAreaManometer.SetModule(Module);
		}
		
		public ctlPressure()
		{
			this.InitializeComponent();
			IsCalibrationMode = false;
		}
	}
}
