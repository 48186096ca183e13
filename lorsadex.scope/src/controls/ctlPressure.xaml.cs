/*
 * Shows the left and right cuff pressures as large text and hosts a ctlManometer dial named
 * DrawingAreaManometer. SetModule, SetDebugMode and the visibility setters act here and are
 * forwarded to the dial. Passing the module on means the dial subscribes to the module's data
 * event separately and refreshes through its own handler. Data events fired off the UI thread are
 * reposted through the dispatcher before the text is rewritten.
 */
namespace lorsadex.scope.controls
{
    /// <summary>
    /// Interaction logic for ctlPressure.xaml
    /// </summary>
    public partial class ctlPressure : System.Windows.Controls.UserControl
    {
        public delegate void delegateEventHandler(ctlPressure Manometer);
        delegateEventHandler delegateCallback = new delegateEventHandler(EventHandler);

        IModInflator ModInflator;

        public bool IsCalibrationMode { get; set; }

        public ctlPressure()
        {
            InitializeComponent();
            IsCalibrationMode = false;
        }

        public void SetDebugMode(bool on)
        {
            IsCalibrationMode = on;
            DrawingAreaManometer.SetDebugMode(on);
            // Calibration text carries two decimals, so its font is halved from 72 to 36.
            int FontSize = IsCalibrationMode ? 36 : 72;
            PressureR.FontSize = FontSize;
            PressureL.FontSize = FontSize;
        }

        public void SetVisibilityRight(System.Windows.Visibility Visibility)
        {
            PressureR.Visibility = Visibility;
            DrawingAreaManometer.SetVisibilityRight(Visibility);
        }

        public void SetVisibilityLeft(System.Windows.Visibility Visibility)
        {
            PressureL.Visibility = Visibility;
            DrawingAreaManometer.SetVisibilityLeft(Visibility);
        }
        /// <summary>
        /// Readings below 5.0 read as 0 and readings above 300.0 read as 300. The dial clamps at
        /// 545 instead, so above 300 its needle keeps moving while this text stays at 300.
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
        /// <summary>
        /// Example: in calibration mode 4.126 shows as "4.13"; otherwise it shows as "0", and 187.5
        /// shows as "188".
        /// </summary>
        private string FormatPressure(double pressure)
        {
            if (IsCalibrationMode)
            {
                return pressure.ToString("F2");
            }
            return VerifyPressure(pressure).ToString("F0");
        }

        private void SetPressureRight(double pressure)
        {
            PressureR.Text = FormatPressure(pressure);
        }

        private void SetPressureLeft(double pressure)
        {
            PressureL.Text = FormatPressure(pressure);
        }

        public void EventHandler(object sender, System.EventArgs e)
        {
            // Called from data gathering thread, need to put on this threads context
            if (Dispatcher.Thread != System.Windows.Threading.Dispatcher.CurrentDispatcher.Thread)
            {
                // BeginInvoke targets the static overload through delegateCallback, with this
                // instance as its argument, and returns without waiting.
                Dispatcher.BeginInvoke(delegateCallback, this);
                return;
            }
            // Called from the controls thread context
            EventHandler(this);
        }

        private static void EventHandler(ctlPressure Manometer)
        {
            if (null != Manometer.ModInflator)
            {
                // Check if CalibrationMode and Do NOT translate output to the users pressure cuff setting.
                Manometer.SetPressureRight(Manometer.IsCalibrationMode ? Manometer.ModInflator.PressureRawRight : Manometer.ModInflator.PressureRight);
                Manometer.SetPressureLeft(Manometer.IsCalibrationMode ? Manometer.ModInflator.PressureRawLeft : Manometer.ModInflator.PressureLeft);
            }
        }

        public void SetModule(IModInflator Module)
        {
            if (null != ModInflator)
            {
                // The old module is detached first, so only the current module updates this text.
                ModInflator.EventDelDataEnqueued(EventHandler);
            }
            ModInflator = Module;
            if (null != ModInflator)
            {
                ModInflator.EventAddDataEnqueued(EventHandler);
            }
            // The dial is given the same module, including null, so it follows the same source as
            // the text.
            DrawingAreaManometer.SetModule(Module);
        }

}
}
