/*
 * Lets the user pick the module type to open a view on, storing the choice in ModuleType and
 * closing with a true dialog result. SetMuduleType can preselect a type by asking CMedDevices for
 * each module in a fixed priority order. Window_Loaded disables buttons for absent modules and
 * focuses the button that matches ModuleType, falling back to Auto. If SetMuduleType is not called
 * before the window loads, ModuleType stays Undetermined from the constructor, so Auto gets focus.
 */
using drabetia.share.devstream;
using System.Windows;
using lorsadex.data.scope.wave;

namespace lorsadex.scope.dialogs
{
    /// <summary>
    /// Interaction logic for dlgModality.xaml
    /// </summary>
    /// <Summary>A modal window to allow a user to start a window on... a particular modality. </Summary>
    public partial class dlgModality : Window
    {
        /// <Summary>Begins a modality selection dialogue, that allows user to find acoustic, temp, 
        /// and pvr modalities based off of module types from .medDevice.Module.</Summary>
        public dlgModality()
        {
            InitializeComponent();
            // Undetermined maps to the Auto button, both for focus and as the value returned by
            // Auto.
            ModuleType = eModule.Undetermined;
        }

        /// <Summary>Sets what modality we are at based off of the module type. </Summary>
        public void SetMuduleType()
        {
            // The order of these checks sets the priority: DopplerHi, DopplerLo, PPG, PVR, then
            // Temperature. The first module that exists and is not Off wins. For example, if
            // DopplerHi is absent, DopplerLo is Off and PPG is on, PPG is chosen even when
            // Temperature is also on.
            IModule module = CMedDevices.GetModule(eModule.DopplerHi);
            if (module != null && module.power != ePower.Off)
            {
                ModuleType = eModule.DopplerHi;
                return;
            }

            module = CMedDevices.GetModule(eModule.DopplerLo);
            if (module != null && module.power != ePower.Off)
            {
                ModuleType = eModule.DopplerLo;
                return;
            }

            module = CMedDevices.GetModule(eModule.PPG);
            if (module != null && module.power != ePower.Off)
            {
                ModuleType = eModule.PPG;
                return;
            }

            module = CMedDevices.GetModule(eModule.PVR);
            if (module != null && module.power != ePower.Off)
            {
                ModuleType = eModule.PVR;
                return;
            }

            module = CMedDevices.GetModule(eModule.Temperature);
            if (module != null && module.power != ePower.Off)
            {
                ModuleType = eModule.Temperature;
                return;
            }

            // Reached when none of the five modules exists or every one found is Off.
            ModuleType = eModule.Undetermined;
        }

        /// <Summary>Which module to jump to. </Summary>
        public eModule ModuleType { get; set; }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // A button is disabled only when its module is absent, so a module that exists but is
            // powered off keeps its button enabled.
            if (CMedDevices.GetModule(eModule.DopplerHi) == null) { btnDopplerHi.IsEnabled = false; }
            if (CMedDevices.GetModule(eModule.DopplerLo) == null) { btnDopplerLo.IsEnabled = false; }
            if (CMedDevices.GetModule(eModule.PPG) == null) { btnPPG.IsEnabled = false; }
            if (CMedDevices.GetModule(eModule.PVR) == null) { btnPVR.IsEnabled = false; }
            if (CMedDevices.GetModule(eModule.Temperature) == null) { btnTemperature.IsEnabled = false; }

            System.Windows.Controls.Control control;
            switch (ModuleType)
            {
                case eModule.DopplerHi:
                    control = btnDopplerHi;
                    break;
                case eModule.DopplerLo:
                    control = btnDopplerLo;
                    break;
                case eModule.PPG:
                    control = btnPPG;
                    break;
                case eModule.PVR:
                    control = btnPVR;
                    break;
                case eModule.Temperature:
                    control = btnTemperature;
                    break;
                default:
                    control = btnAuto;
                    break;
            }

            // Covers a preselected type whose module is missing at load time, so focus is not left
            // on a disabled button.
            if (!control.IsEnabled)
            {
                control = btnAuto;
            }
            control.Focus();
        }

        private void btnDopplerHi_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the modal window, and ShowDialog then returns true so
            // the caller can read ModuleType.
            ModuleType = eModule.DopplerHi;
            this.DialogResult = true;
        }

        private void btnDopplerLo_Click(object sender, RoutedEventArgs e)
        {
            ModuleType = eModule.DopplerLo;
            this.DialogResult = true;
        }

        private void btnPPG_Click(object sender, RoutedEventArgs e)
        {
            ModuleType = eModule.PPG;
            this.DialogResult = true;
        }

        private void btnPVR_Click(object sender, RoutedEventArgs e)
        {
            ModuleType = eModule.PVR;
            this.DialogResult = true;
        }

        private void btnTemperature_Click(object sender, RoutedEventArgs e)
        {
            ModuleType = eModule.Temperature;
            this.DialogResult = true;
        }

        private void btnAuto_Click(object sender, RoutedEventArgs e)
        {
            // Auto hands back Undetermined, the same value as when no module was preselected.
            ModuleType = eModule.Undetermined;
            this.DialogResult = true;
        }
    }
}
