/*
 * Shows left and right pressures and a temperature with its unit as text, refreshed whenever an
 * attached inflator or temperature module raises its data-enqueued event. Each SetModule overload
 * detaches from the previous module before attaching to the new one, so the control follows at
 * most one module of each kind. The public EventHandler moves calls from other threads onto the
 * control's dispatcher, and the static EventHandler then reads the current values from whichever
 * modules are set. In calibration mode pressures appear unclamped with one decimal, otherwise
 * clamped and rounded to whole numbers.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace lorsadex.scope.controls
{
	/// <summary>
	/// Interaction logic for ctlInfo.xaml
	/// </summary>
	
	public partial class ctlInfo : UserControl
	{
		public delegate void delegateEventHandler(ctlInfo Manometer);
		/// <summary>
		/// Cached delegate so BeginInvoke can hand this control to the static handler on the UI
		/// thread.
		/// </summary>
		private delegateEventHandler delegateCallback = ctlInfo.EventHandler;
		
		public CModuleInflator.ePortMask Port { get; set; }
		public bool IsCalibrationMode { get; set; }
		
		private double VerifyPressure(double pressure)
		{
			// Readings under 5 show as 0 and readings over 300 as 300, so 3.2 gives "0" and 412
			// gives "300"; F0 then rounds, so 120.6 gives "121".
			if (pressure < 5d) pressure = 0;
			if (pressure > 300d) pressure = 300d;
			return pressure;
		}

		public void SetPressureRight(double pressure)
		{
			// Calibration mode skips the clamp and keeps one decimal, so 3.24 shows as "3.2"
			// rather than "0".
			if (IsCalibrationMode)
				{
				PressureR.Text = pressure.ToString("F1");
				return;
				}
			pressure = VerifyPressure(pressure);
			PressureR.Text = pressure.ToString("F0");
		}
		
 		public void SetPressureLeft(double pressure)
		{
			if (IsCalibrationMode)
				{
				PressureL.Text = pressure.ToString("F1");
				return;
				}
			pressure = VerifyPressure(pressure);
			PressureL.Text = pressure.ToString("F0");
		}
		
		private lorsadex.data.scope.wave.eModality TemperatureUnitLastSetValue;
		public void SetTemperatureUnit(lorsadex.data.scope.wave.eModality Modality)
		{
			// Text is rewritten only when the modality changes; ModLupi maps to Celsius and any
			// other modality to Fahrenheit.
			if (TemperatureUnitLastSetValue != Modality)
				{
				TemperatureUnitLastSetValue = Modality;
				TemperatureUnit.Text = (Modality == lorsadex.data.scope.wave.eModality.ModLupi) ? "Celsius" : "Fahrenheit";
				}
		}

		public void SetTemperature(double temperature)
		{
			Temperature.Text = temperature.ToString("F1");
		}
		
		public void EventHandler(object sender,EventArgs e)
		{
			// When raised on a thread other than the control's own, the refresh is queued
			// asynchronously and the caller returns without waiting.
			if (Dispatcher.Thread != System.Windows.Threading.Dispatcher.CurrentDispatcher.Thread)
				{ 
				Dispatcher.BeginInvoke(delegateCallback,this);
				return;
				}
			ctlInfo.EventHandler(this);
		}
		
		private static void EventHandler(ctlInfo Manometer)
		{

			// Each module is read only if set, so a control attached to just one kind of module
			// still refreshes.
			if (Manometer.ModInflator != null)
				{
				Manometer.SetPressureRight(Manometer.ModInflator.PressureRight);
				Manometer.SetPressureLeft (Manometer.ModInflator.PressureLeft);
				}
			
			if (Manometer.ModTemperature != null)
				{
				Manometer.SetTemperatureUnit (Manometer.ModTemperature.TemperatureUnit);
				Manometer.SetTemperature	 (Manometer.ModTemperature.Temperature);
				}
		}
		
		private IModInflator ModInflator;
		private IModTemperature ModTemperature;
		public void SetModule(IModInflator Module)
		{
		
			// The handler is removed from the outgoing module first, otherwise that module would
			// keep driving this control; passing null only detaches.
			if (ModInflator != null)
				ModInflator.EventDelDataEnqueued(this.EventHandler);
			ModInflator = Module;
			if (ModInflator != null)
				ModInflator.EventAddDataEnqueued(this.EventHandler);

		}

		public void SetModule(IModTemperature Module)
		{
		
			if (ModTemperature != null)
				ModTemperature.EventDelDataEnqueued(this.EventHandler);
			ModTemperature = Module;
			if (ModTemperature != null)
				ModTemperature.EventAddDataEnqueued(this.EventHandler);

		}
	
		public ctlInfo()
		{
			this.InitializeComponent();
			IsCalibrationMode = false;
		}
	}
}
