  /*
   * Code-behind for the wave information panel. At construction it installs a fresh ctlWaveInfoVM
   * as DataContext, then fills that model's texts and side brush. SetInfo takes its values from a
   * wave and SetLocation from a location with side flags.
   */
  namespace lorsadex.scope.controls
  {
    using lorsadex.data.scope.wave;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    /// <summary>
    /// Interaction logic for ctlwaveinfo.xaml
    /// </summary>
    public partial class ctlWaveInfo : UserControl
    {
      public ctlWaveInfo()
      {
        InitializeComponent();
        Init();
      }
      public ctlWaveInfoVM ViewModel
      {
        // look in xaml whats bound
        get => DataContext as ctlWaveInfoVM;
        set => DataContext = value;
      }

      /// <summary>
      /// Replaces any DataContext set earlier, and hides the debug and pressure parts until callers
      /// show them.
      /// </summary>
      internal void Init()
      {
        ViewModel = new ctlWaveInfoVM();
        ViewModel.DebugVisibility = Visibility.Hidden;
        ViewModel.PressureVisibility = Visibility.Hidden;
        ViewModel.BrushRightLeft = Brushes.Black;
      }

      public void SetInfo(CWave wave)
      {
        ViewModel.SizeText = (wave is null) ? "" : wave.ScaleFormated;
        ViewModel.SizeTextADC = (wave is null) ? "" : string.Format("{0}", wave.ScaleADC);
        ViewModel.SizeTextABS = (wave is null) ? "" : (wave.Scale * wave.ScaleADC).ToString("F2");
        ViewModel.ModalityText = (wave is null) ? "" : CWave.ModalityToShort3(wave.Modality);

        // LPFText stays null without a wave, while the other texts become empty. Example: LPF_Fc
        // 30, LPF_Order 4 and HPF_Fc 0.5 give "LPF: 30 Hz, 4 Pole, HPF: 0.5 Hz", and an HPF_Fc of
        // zero omits the HPF part.
        string lpf = null;
        if (wave is not null)
        {
          lpf = string.Format("LPF: {0} Hz, {1} Pole", wave.LPF_Fc, wave.LPF_Order);
          if (wave.HPF_Fc > 0.0m)
          {
            lpf = string.Format("{0}, HPF: {1} Hz", lpf, wave.HPF_Fc);
          }
        }
        ViewModel.LPFText = lpf;
      }

      public void SetLocation(string location, int isRightLeft)
      {
        string rightLeftPrefix;
        // right side location flags
        if ((isRightLeft & 0x11111) != 0)
        {
          ViewModel.BrushRightLeft = Brushes.Red;
          rightLeftPrefix = "Right ";
        }
        // left side location flags
        else if ((isRightLeft & 0x22222) != 0)
        {
          ViewModel.BrushRightLeft = Brushes.Yellow;
          rightLeftPrefix = "Left ";
        }
        else
        {
          ViewModel.BrushRightLeft = Brushes.Green;
          rightLeftPrefix = "";
        }
        ViewModel.LocationText = rightLeftPrefix + location;
      }
    }
  }
