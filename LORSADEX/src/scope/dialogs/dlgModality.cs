/*
 * Dialog for choosing one measurement module: DopplerHi, DopplerLo, PulsePPG, PulsePVR,
 * Temperature, or Auto. The caller may call SetMuduleType before showing it to preselect the first
 * powered module. On load, buttons for modules that aren't present are disabled and focus goes to
 * the preselected one. Each button stores its choice in ModuleType and closes the dialog with a
 * true result; the caller then reads ModuleType, where NotDefined stands for Auto.
 */
using lorsadex.data.scope.wave;
using System.Windows;
using System.Windows.Controls;

namespace lorsadex.scope.dialogs
{
    /// <summary>
    /// Interaction logic for dlgModality.xaml
    /// </summary>
    public partial class dlgModality : Window
    {
        public dlgModality()
        {
            InitializeComponent();

            // NotDefined is the Auto choice and the value kept if nothing else sets the type.
            this.ModuleType = eModule.NotDefined;
        }

        public void SetMuduleType()
        {
            // Which one of the many possible modalities is turned on???
            IModule module;
            // Modules are checked in a fixed priority order and the first that exists with power
            // not Off is taken; if none qualifies the type falls back to NotDefined. Example: with
            // DopplerHi off and DopplerLo on, DopplerLo is chosen even if Temperature is also on.
            if (((module = CMedDevices.GetModule(eModule.DopplerHi)) != null) && (module.power != ePower.Off))
            {
                this.ModuleType = eModule.DopplerHi;
            }
            else if (((module = CMedDevices.GetModule(eModule.DopplerLo)) != null) && (module.power != ePower.Off))
            {
                this.ModuleType = eModule.DopplerLo;
            }
            else if (((module = CMedDevices.GetModule(eModule.PulsePPG)) != null) && (module.power != ePower.Off))
            {
                this.ModuleType = eModule.PulsePPG;
            }
            else if (((module = CMedDevices.GetModule(eModule.PulsePVR)) != null) && (module.power != ePower.Off))
            {
                this.ModuleType = eModule.PulsePVR;
            }
            else if (((module = CMedDevices.GetModule(eModule.Temperature)) != null) && (module.power != ePower.Off))
            {
                this.ModuleType = eModule.Temperature;
            }
            else this.ModuleType = eModule.NotDefined;
        }

        public eModule ModuleType { get; set; }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            IModule moduleDopplerHi, moduleDopplerLo, modulePPG, modulePVR, moduleTemperature;

            moduleDopplerHi = CMedDevices.GetModule(eModule.DopplerHi);
            moduleDopplerLo = CMedDevices.GetModule(eModule.DopplerLo);
            modulePPG = CMedDevices.GetModule(eModule.PulsePPG);
            modulePVR = CMedDevices.GetModule(eModule.PulsePVR);
            moduleTemperature = CMedDevices.GetModule(eModule.Temperature);

            // Disable buttons of modules that are not present

            if (moduleDopplerHi == null) btnDopplerHi.IsEnabled = false;
            if (moduleDopplerLo == null) btnDopplerLo.IsEnabled = false;
            if (modulePPG == null) btnPPG.IsEnabled = false;
            if (modulePVR == null) btnPVR.IsEnabled = false;
            if (moduleTemperature == null) btnTemperature.IsEnabled = false;

            Control focusControl;
            // Focus follows ModuleType; NotDefined or any unlisted value focuses Auto.
            switch (this.ModuleType)
            {
                case eModule.DopplerHi: focusControl = btnDopplerHi; break;
                case eModule.DopplerLo: focusControl = btnDopplerLo; break;
                case eModule.PulsePPG: focusControl = btnPPG; break;
                case eModule.PulsePVR: focusControl = btnPVR; break;
                case eModule.Temperature: focusControl = btnTemperature; break;
                default:
                    focusControl = btnAuto;
                    break;
            }

            // SetMuduleType only picks present modules, but ModuleType has a public setter, so a
            // value for an absent module can arrive here; focus then moves to Auto instead of a
            // disabled button.
            if (!focusControl.IsEnabled) focusControl = btnAuto;
            focusControl.Focus();
        }

        private void btnDopplerHi_Click(object sender, RoutedEventArgs e)
        {
            // Each button stores its choice, then sets DialogResult, which closes a modal dialog.
            // If the dialog is closed some other way, ModuleType keeps its preselected value, so
            // callers need to check the dialog result.
            this.ModuleType = eModule.DopplerHi;
            this.DialogResult = true;
        }

        private void btnDopplerLo_Click(object sender, RoutedEventArgs e)
        {
            this.ModuleType = eModule.DopplerLo;
            this.DialogResult = true;
        }

        private void btnPPG_Click(object sender, RoutedEventArgs e)
        {
            this.ModuleType = eModule.PulsePPG;
            this.DialogResult = true;
        }

        private void btnPVR_Click(object sender, RoutedEventArgs e)
        {
            this.ModuleType = eModule.PulsePVR;
            this.DialogResult = true;
        }

        private void btnTemperature_Click(object sender, RoutedEventArgs e)
        {
            this.ModuleType = eModule.Temperature;
            this.DialogResult = true;
        }

        private void btnAuto_Click(object sender, RoutedEventArgs e)
        {
            // Auto maps to NotDefined, the same value SetMuduleType uses when no module is
            // powered.
            this.ModuleType = eModule.NotDefined;
            this.DialogResult = true;
        }
    }
}
