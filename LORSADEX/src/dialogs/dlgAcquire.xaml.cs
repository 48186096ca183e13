/*
 * Lets the user pick one acquisition mode from buttons gated by a flag mask. The caller sets
 * AcquireModeAvailable and the preselected AcquireMode before showing, SetFocus enables or focuses
 * each button against them on load, and a click stores the chosen mode and closes the dialog.
 */
using System.Windows;
using System.Windows.Controls;
using lorsadex.data.scope.wave;

namespace lorsadex.dialogs
{
    public partial class dlgAcquire : Window
    {
        public dlgAcquire()
        {
            this.InitializeComponent();
            this.Title = CGlobalsLORSADEX.AppName;
        }

        public eAcquireMode AcquireMode { get; set; }
        public eAcquireMode AcquireModeAvailable { get; set; }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            SetFocus();
        }

        public void SetFocus()
        {
            // Cancel takes focus first, so it keeps focus when no enabled button matches
            // AcquireMode.
            btnCancel.Focus();

            CheckButton(btnWave, eAcquireMode.ACQUIRE_WAVE);
            CheckButton(btnPressure, eAcquireMode.ACQUIRE_PRESSURE);
            CheckButton(btnTemperature, eAcquireMode.ACQUIRE_TEMPERATURE);
        }

        /// <summary>
        /// The parameter shadows the property, and this.AcquireMode is the preselection. With
        /// WAVE|PRESSURE available and PRESSURE preselected, Temperature is disabled and Pressure
        /// gets focus. Buttons are only disabled here, never re-enabled.
        /// </summary>
        private void CheckButton(Button button, eAcquireMode AcquireMode)
        {
            if ((AcquireModeAvailable & AcquireMode) == 0)
            {
                button.IsEnabled = false;
            }
            else
            {
                if (this.AcquireMode == AcquireMode)
                {
                    button.Focus();
                }
            }
        }

        private void btnWave_Click(object sender, RoutedEventArgs e)
        {
            AcquireMode = eAcquireMode.ACQUIRE_WAVE;
            // Setting DialogResult on a modal window closes it and makes ShowDialog return true.
            DialogResult = true;
        }

        private void btnPressure_Click(object sender, RoutedEventArgs e)
        {
            AcquireMode = eAcquireMode.ACQUIRE_PRESSURE;
            DialogResult = true;
        }

        private void btnTemperature_Click(object sender, RoutedEventArgs e)
        {
            AcquireMode = eAcquireMode.ACQUIRE_TEMPERATURE;
            DialogResult = true;
        }
    } // end class
} // end namespace
