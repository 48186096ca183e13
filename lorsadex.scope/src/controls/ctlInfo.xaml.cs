/*
 * Shows the left and right cuff pressures and the temperature as text, fed by an inflator module
 * and a temperature module. SetModule subscribes the public EventHandler to each module's
 * data-enqueued event and unsubscribes from the module it replaces. When that handler fires off
 * the UI thread, it reposts through the dispatcher to the static overload, which reads both
 * modules and rewrites the text. In normal mode pressures are clamped and shown as whole numbers;
 * in calibration mode they are shown unclamped with one decimal.
 */
namespace lorsadex.scope.controls
{
    /// <summary>
    /// Interaction logic for ctlInfo.xaml
    /// </summary>
    public partial class ctlInfo : System.Windows.Controls.UserControl
    {
        public delegate void delegateEventHandler(ctlInfo Manometer);
        /// <summary>
        /// The method group resolves to the static EventHandler(ctlInfo) overload, the one matching
        /// this delegate's signature. BeginInvoke supplies this instance as its argument.
        /// </summary>
        delegateEventHandler delegateCallback = new delegateEventHandler(EventHandler);

        lorsadex.data.scope.wave.eModality TemperatureUnitLastSetValue;

        IModInflator ModInflator;
        IModTemperature ModTemperature;

        public ctlInfo()
        {
            InitializeComponent();
            IsCalibrationMode = false;
        }

        public CModuleInflator.ePortMask Port { get; set; }

        public bool IsCalibrationMode { get; set; }

        /// <summary>
        /// Readings below 5.0 read as 0 and readings above 300.0 read as 300. For example, 4.9
        /// becomes 0, 312 becomes 300, and 120.6 passes through and is shown as "121" after F0
        /// rounding.
        /// </summary>
        private double VerifyPressure(double pressure)
        {
            if (pressure < 5.0)
            {
                pressure = 0.0;
            }

            if (pressure > 300.0)
            {
                pressure = 300.0;
            }
            return pressure;
        }

        public void SetPressureRight(double pressure)
        {
            if (IsCalibrationMode)
            {
                PressureR.Text = pressure.ToString("F1");
                return;
            }
            double r_pressure = VerifyPressure(pressure);
            PressureR.Text = r_pressure.ToString("F0");
        }

        public void SetPressureLeft(double pressure)
        {
            if (IsCalibrationMode)
            {
                PressureL.Text = pressure.ToString("F1");
                return;
            }
            double r_pressure = VerifyPressure(pressure);
            PressureL.Text = r_pressure.ToString("F0");
        }

        public void SetTemperatureUnit(lorsadex.data.scope.wave.eModality Modality)
        {
            // The text is only rewritten when the modality differs from the last one written, not
            // on every sample.
            if (TemperatureUnitLastSetValue != Modality)
            {
                TemperatureUnitLastSetValue = Modality;
                // Temperature gives "Celsius"; any other modality gives "Fahrenheit".
                TemperatureUnit.Text = Modality == lorsadex.data.scope.wave.eModality.Temperature ? "Celsius" : "Fahrenheit";
            }
        }

        public void SetTemperature(double temperature)
        {
            Temperature.Text = temperature.ToString("F1");
            return;
        }

        public void EventHandler(object sender, System.EventArgs e)
        {
            // Called from data gathering thread, need to put on this threads context
            if (Dispatcher.Thread != System.Windows.Threading.Dispatcher.CurrentDispatcher.Thread)
            {
                // BeginInvoke queues the refresh and returns at once, so the data thread never
                // waits on the UI.
                Dispatcher.BeginInvoke(delegateCallback, this);
                return;
            }
            // Called from the controls thread context
            EventHandler(this);
        }

        /// <summary>
        /// Each module is checked on its own, so a control with only one module set refreshes only
        /// that part.
        /// </summary>
        private static void EventHandler(ctlInfo Manometer)
        {
            if (null != Manometer.ModInflator)
            {
                Manometer.SetPressureRight(Manometer.ModInflator.PressureRight);
                Manometer.SetPressureLeft(Manometer.ModInflator.PressureLeft);
            }
            if (null != Manometer.ModTemperature)
            {
                Manometer.SetTemperatureUnit(Manometer.ModTemperature.TemperatureUnit);
                Manometer.SetTemperature(Manometer.ModTemperature.Temperature);
            }
        }

        /// <summary>
        /// The handler is detached from the old module before the new one is stored, so a replaced
        /// module stops driving this control. Passing null only detaches.
        /// </summary>
        public void SetModule(IModInflator Module)
        {
            if (null != ModInflator)
            {
                ModInflator.EventDelDataEnqueued(EventHandler);
            }
            ModInflator = Module;
            if (null != ModInflator)
            {
                ModInflator.EventAddDataEnqueued(EventHandler);
            }
        }

        public void SetModule(IModTemperature Module)
        {
            if (null != ModTemperature)
            {
                ModTemperature.EventDelDataEnqueued(EventHandler);
            }
            ModTemperature = Module;
            if (null != ModTemperature)
            {
                ModTemperature.EventAddDataEnqueued(EventHandler);
            }
        }
    }
}
