/*
 * Bindable state for the wave info panel: text for size, ADC scale, absolute scale, modality,
 * filters, location, grade, pressure and temperature, plus visibilities and the side brush. Each
 * property stores into its own field through SetProperty of CNotifyPropertyChanged, and the
 * panel's bindings rely on this for updates. ctlWaveInfo creates one per panel and writes the
 * size, modality, filter and location texts into it. It starts with the debug and pressure parts
 * collapsed and a black brush.
 */
using lorsadex.data.common;
using System.Windows;
using System.Windows.Media;

namespace lorsadex.scope.controls
{
    public class ctlWaveInfoVM : CNotifyPropertyChanged
    {
        private Visibility _DebugVisibility;
        public Visibility DebugVisibility { get { return _DebugVisibility; } set { SetProperty(ref _DebugVisibility, value); } }
        /// <summary>
        /// Computed from DebugVisibility on each read, with no field of its own; it is true only
        /// for Visible, so Hidden and Collapsed both count as off.
        /// </summary>
        public bool IsDebugMode { get { return DebugVisibility == Visibility.Visible; } }
        private Brush _BrushRightLeft;
        /// <summary>
        /// ctlWaveInfo.SetLocation sets this to red, yellow or green according to side, and Init
        /// starts it as black.
        /// </summary>
        public Brush BrushRightLeft { get { return _BrushRightLeft; } set { SetProperty(ref _BrushRightLeft, value); } }

        private string _SizeText;
        public string SizeText { get { return _SizeText; } set { SetProperty(ref _SizeText, value); } }
        private string _SizeTextADC;
        public string SizeTextADC { get { return _SizeTextADC; } set { SetProperty(ref _SizeTextADC, value); } }
        private string _SizeTextABS;
        public string SizeTextABS { get { return _SizeTextABS; } set { SetProperty(ref _SizeTextABS, value); } }
        private string _ModalityText;
        public string ModalityText { get { return _ModalityText; } set { SetProperty(ref _ModalityText, value); } }
        private string _LPFText;
        public string LPFText { get { return _LPFText; } set { SetProperty(ref _LPFText, value); } }
        private string _LocationText;
        public string LocationText { get { return _LocationText; } set { SetProperty(ref _LocationText, value); } }
        private string _GradeText;
        public string GradeText { get { return _GradeText; } set { SetProperty(ref _GradeText, value); } }
        private string pressureManualText;
        public string PressureManualText { get { return pressureManualText; } set { SetProperty(ref pressureManualText, value); } }
        private string temperatureManualText;
        public string TemperatureManualText { get { return temperatureManualText; } set { SetProperty(ref temperatureManualText, value); } }

        private Visibility _PressureVisibility;
        public Visibility PressureVisibility { get { return _PressureVisibility; } set { SetProperty(ref _PressureVisibility, value); } }
        private string _PressureText;
        public string PressureText { get { return _PressureText; } set { SetProperty(ref _PressureText, value); } }

        private Visibility _TemperatureVisibility;
        public Visibility TemperatureVisibility { get { return _TemperatureVisibility; } set { SetProperty(ref _TemperatureVisibility, value); } }
        private string _TemperatureText;
        public string TemperatureText { get { return _TemperatureText; } set { SetProperty(ref _TemperatureText, value); } }
        private string _TemperatureUnitText;
        public string TemperatureUnitText { get { return _TemperatureUnitText; } set { SetProperty(ref _TemperatureUnitText, value); } }
    }
}
