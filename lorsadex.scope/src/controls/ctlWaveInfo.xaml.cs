/*
 * Code-behind for a wave info panel that owns a fresh ctlWaveInfoVM as its DataContext and fills
 * that view model's text and brush from a wave and a location. Init runs from the constructor, so
 * the panel starts with its debug and pressure parts collapsed and a black side brush.
 */
using lorsadex.data.scope.wave;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace lorsadex.scope.controls
{
    /// <summary>
    /// Interaction logic for ctlWaveInfo.xaml
    /// </summary>
    public partial class ctlWaveInfo : UserControl
    {
        public ctlWaveInfo()
        {
            InitializeComponent();
            Init();
        }

        /// <summary>
        /// The view model is the DataContext itself, so this returns null if the DataContext is
        /// replaced by anything other than a ctlWaveInfoVM.
        /// </summary>
        public ctlWaveInfoVM ViewModel
        {
            get
            {
                return this.DataContext as ctlWaveInfoVM;
            }
            set
            {
                this.DataContext = value;
            }
        }
        internal void Init()
        {
            ViewModel = new ctlWaveInfoVM();
            ViewModel.DebugVisibility = Visibility.Collapsed;
            ViewModel.PressureVisibility = Visibility.Collapsed;
            ViewModel.BrushRightLeft = Brushes.Black;
        }

        public void SetInfo(CWave wave)
        {
            // A null wave blanks every size and modality text and leaves LPFText null.
            ViewModel.SizeText = (wave == null) ? "" : wave.ScaleFormated;
            ViewModel.SizeTextADC = (wave == null) ? "" : string.Format("{0}", wave.ScaleADC);
            // The absolute size is the product of Scale and ScaleADC, shown with two decimals.
            ViewModel.SizeTextABS = (wave == null) ? "" : (wave.Scale * wave.ScaleADC).ToString("F2");
            ViewModel.ModalityText = (wave == null) ? "" : CWave.ModalityToShort3(wave.Modality);

            string lpfText = null;
            if (wave != null)
            {
                lpfText = string.Format("LPF: {0} Hz, {1} Pole", wave.LPF_Fc, wave.LPF_Order);
                // The HPF part is appended only for a positive cutoff, giving for example "LPF: 15
                // Hz, 4 Pole, HPF: 1 Hz".
                if (wave.HPF_Fc > 0)
                    lpfText = string.Format("{0}, HPF: {1} Hz", lpfText, wave.HPF_Fc);
            }
            ViewModel.LPFText = lpfText;
        }
        public void SetLocation(String location, int isRightLeft)
        {
            string loc;
            // The first mask is tested first, so a value matching both masks shows as Right in
            // red; matching neither gives green with no prefix.
            if ((isRightLeft & 0x11111) != 0)
            {
                ViewModel.BrushRightLeft = Brushes.Red;
                loc = "Right ";
            }
            else
            if ((isRightLeft & 0x22222) != 0)
            {
                ViewModel.BrushRightLeft = Brushes.Yellow;
                loc = "Left ";
            }
            else
            {
                ViewModel.BrushRightLeft = Brushes.Green;
                loc = "";
            }
            ViewModel.LocationText = loc + location;
        }
    }
}
