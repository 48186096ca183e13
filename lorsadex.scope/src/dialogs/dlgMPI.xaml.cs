/*
 * Dialog for choosing inflator cuff ports. On load it mirrors the inflator module's current right
 * and left port masks onto the front-panel toggles. On OK it turns the toggles into one site,
 * which is given to each checked side. The caller reads PortRight and PortLeft after the dialog
 * closes with a true result.
 */
using System.Windows;
using lorsadex.data.scope.wave;

namespace lorsadex.scope.dialogs {
    public partial class dlgMPI : Window {
        public dlgMPI()
        { InitializeComponent(); }

        /// <summary>
        /// Written only by okButton_Click: the chosen site when the right toggle is checked,
        /// otherwise the enum's zero value.
        /// </summary>
        public CModuleInflator.ePortMask PortRight { get; set; }

        public CModuleInflator.ePortMask PortLeft { get; set; }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;

            // If several site toggles are checked, the first in this order wins. For example,
            // UpperArm plus Calf gives UpperArm, and no site checked gives Off.
            CModuleInflator.ePortMask Choose = 
                (ctlFrontPanel.btnUArm.IsChecked == true) ? CModuleInflator.ePortMask.UpperArm
                : (ctlFrontPanel.btnHThigh.IsChecked == true) ? CModuleInflator.ePortMask.HighThigh
                : (ctlFrontPanel.btnLThigh.IsChecked == true) ? CModuleInflator.ePortMask.LowThigh
                : (ctlFrontPanel.btnCalf.IsChecked == true) ? CModuleInflator.ePortMask.Calf
                : (ctlFrontPanel.btnAnkle.IsChecked == true) ? CModuleInflator.ePortMask.Ankle
                : (ctlFrontPanel.btnTMC.IsChecked == true) ? CModuleInflator.ePortMask.TMC
                : (ctlFrontPanel.btnDigit.IsChecked == true) ? CModuleInflator.ePortMask.Digit
                : (ctlFrontPanel.btnPenile.IsChecked == true) ? CModuleInflator.ePortMask.Penile
                : CModuleInflator.ePortMask.Off;

            // Both sides receive the same site, so per-side sites loaded in Window_Loaded collapse
            // to one on OK.
            PortRight = (CModuleInflator.ePortMask)(ctlFrontPanel.btnRight.IsChecked == true ? Choose : 0);
            PortLeft = (CModuleInflator.ePortMask)(ctlFrontPanel.btnLeft.IsChecked == true ? Choose : 0);
        }

        /// <summary>The currently active configuration</summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // A missing module, or one that is not an IModInflator, leaves both sides Off.
            IModInflator C = CMedDevices.GetModule(eModule.MODULE_INFLATOR) as IModInflator;
            CModuleInflator.ePortMask R = (C == null) ? CModuleInflator.ePortMask.Off : C.PortRight;
            CModuleInflator.ePortMask L = (C == null) ? CModuleInflator.ePortMask.Off : C.PortLeft;
            // The OR merges both sides, so a site used on either side lights its toggle, while the
            // side toggles only say whether each side is non-Off.
            CModuleInflator.ePortMask P = R | L;

            ctlFrontPanel.btnRight.IsChecked = (R != CModuleInflator.ePortMask.Off);
            ctlFrontPanel.btnLeft.IsChecked = (L != CModuleInflator.ePortMask.Off);

            ctlFrontPanel.btnUArm.IsChecked = P.HasFlag(CModuleInflator.ePortMask.UpperArm);
            ctlFrontPanel.btnHThigh.IsChecked = P.HasFlag(CModuleInflator.ePortMask.HighThigh);
            ctlFrontPanel.btnLThigh.IsChecked = P.HasFlag(CModuleInflator.ePortMask.LowThigh);
            ctlFrontPanel.btnCalf.IsChecked = P.HasFlag(CModuleInflator.ePortMask.Calf);
            ctlFrontPanel.btnAnkle.IsChecked = P.HasFlag(CModuleInflator.ePortMask.Ankle);
            ctlFrontPanel.btnTMC.IsChecked = P.HasFlag(CModuleInflator.ePortMask.TMC);
            ctlFrontPanel.btnDigit.IsChecked = P.HasFlag(CModuleInflator.ePortMask.Digit);
            ctlFrontPanel.btnPenile.IsChecked = P.HasFlag(CModuleInflator.ePortMask.Penile);
        }
    }
}
