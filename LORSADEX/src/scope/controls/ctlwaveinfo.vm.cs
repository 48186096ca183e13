  /*
   * Bindable state of the wave information panel, where each settable property stores a plain
   * field through SetProperty so bound controls refresh. It holds no logic beyond IsDebugMode,
   * which is computed from DebugVisibility on each read. ctlWaveInfo fills the scale, modality,
   * filter and location texts and the side brush.
   */
  using lorsadex.data.common;
  using System.Windows;
  using System.Windows.Media;

  namespace lorsadex.scope.controls
  {
    public class ctlWaveInfoVM : CNotifyPropertyChanged
    {
      public Visibility DebugVisibility
      {
        get => _DebugVisibility;
        set => SetProperty(ref _DebugVisibility, value);
      }
      /// <summary>
      /// Starts at Visible, the enum's zero value, until ctlWaveInfo.Init sets it to Hidden.
      /// </summary>
      private Visibility _DebugVisibility;

      /// <summary>
      /// Has no backing field or setter; it is computed from DebugVisibility whenever read.
      /// </summary>
      public bool IsDebugMode => DebugVisibility == Visibility.Visible;

      /// <summary>
      /// Red, yellow or green as chosen by ctlWaveInfo.SetLocation from the side flags, and black
      /// after Init.
      /// </summary>
      public Brush BrushRightLeft
      {
        get => _BrushRightLeft;
        set => SetProperty(ref _BrushRightLeft, value);
      }
      private Brush _BrushRightLeft;


      public string SizeText
      {
        get => _SizeText;
        set => SetProperty(ref _SizeText, value);
      }
      private string _SizeText;

      public string SizeTextADC
      {
        get => _SizeTextADC;
        set => SetProperty(ref _SizeTextADC, value);
      }
      private string _SizeTextADC;

      /// <summary>
      /// Product of the wave's Scale and ScaleADC with two decimals, e.g. 0.5 times 4 gives "2.00",
      /// or empty without a wave.
      /// </summary>
      public string SizeTextABS
      {
        get => _SizeTextABS;
        set => SetProperty(ref _SizeTextABS, value);
      }
      private string _SizeTextABS;

      public string ModalityText
      {
        get => _ModalityText;
        set => SetProperty(ref _ModalityText, value);
      }
      private string _ModalityText;


      /// <summary>
      /// Null rather than empty when SetInfo receives no wave.
      /// </summary>
      public string LPFText
      {
        get => _LPFText;
        set => SetProperty(ref _LPFText, value);
      }
      private string _LPFText;

      public string LocationText
      {
        get => _LocationText;
        set => SetProperty(ref _LocationText, value);
      }
      private string _LocationText;


      public string GradeText
      {
        get => _GradeText;
        set => SetProperty(ref _GradeText, value);
      }
      private string _GradeText;

      public string PressureManualText
      {
        get => pressureManualText;
        set => SetProperty(ref pressureManualText, value);
      }
      private string pressureManualText;

      public string TemperatureManualText
      {
        get => temperatureManualText;
        set => SetProperty(ref temperatureManualText, value);
      }
      private string temperatureManualText;

      public Visibility PressureVisibility
      {
        get => _PressureVisibility;
        set => SetProperty(ref _PressureVisibility, value);
      }
      private Visibility _PressureVisibility;

      public string PressureText
      {
        get => _PressureText;
        set => SetProperty(ref _PressureText, value);
      }
      private string _PressureText;

      /// <summary>
      /// Unlike PressureVisibility, Init does not hide this, so it starts at the enum default,
      /// Visible.
      /// </summary>
      public Visibility TemperatureVisibility
      {
        get => _TemperatureVisibility;
        set => SetProperty(ref _TemperatureVisibility, value);
      }
      private Visibility _TemperatureVisibility;

      public string TemperatureText
      {
        get => _TemperatureText;
        set => SetProperty(ref _TemperatureText, value);
      }
      private string _TemperatureText;

      public string TemperatureUnitText
      {
        get => _TemperatureUnitText;
        set => SetProperty(ref _TemperatureUnitText, value);
      }
      private string _TemperatureUnitText;
    }
  }
