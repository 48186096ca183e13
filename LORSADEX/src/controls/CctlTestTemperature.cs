/*
 * Shows a site's temperature text and lets a digit key open a dialog for entering a manual
 * temperature. RefreshData reads the value from the test's site data for the root control's site
 * and data index, and HasData tracks whether any text came back. Accepting the dialog saves
 * through the test, then asks the parent to refresh its pressure controls and move focus onward.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using lorsadex.data.scope.wave;
using lorsadex.data.study;
using lorsadex.dialogs;

namespace lorsadex.controls
{
    //==========================================================

    public class CctlTestTemperature : CctlTestBaseButton
    {
        private TextBlock ctlData = new TextBlock();

        //------------------------------------------------------
        public CctlTestTemperature(ICtlTest ParentCtlTest, CStudy Study, CTest Test, CSite Site, int DataIndex, int TabIndex, int ColumnIndex) : base(ParentCtlTest, Study, Test, Site, DataIndex, TabIndex, ColumnIndex)
        {
            // Caps the control's width; the text itself is capped separately at 100.
            MaxWidth = 200;

            Content = ctlData;
            ctlData.TextAlignment = TextAlignment.Right;
            ctlData.HorizontalAlignment = HorizontalAlignment.Center;
            ctlData.VerticalAlignment = VerticalAlignment.Center;
            ctlData.MinWidth = 50;
            ctlData.MaxWidth = 100;
            ctlData.Margin = new Thickness(1);
            ctlData.Padding = new Thickness(1);
            ctlData.FontSize = 24;

            RefreshData();
        }

        public override eAcquireMode AcquireModeSupported => eAcquireMode.Temperature;

        //------------------------------------------------------
        protected override void SetSelected(Brush background, Brush foreground)
        {
            base.SetSelected(background, foreground);
            // The temperature text takes the selection foreground along with the base styling.
            ctlData.Foreground = foreground;
        }

        //------------------------------------------------------
        public override void RefreshData()
        {
            string temperature = null;
            // Without a root control nothing is read and the control shows empty.
            if (TestCtlRoot != null)
            {
                CSiteData sitedata = Test.GetSiteData(Study, TestCtlRoot.Site);
                if (sitedata != null)
                {
                    // The index comes from the root control's DataIndex, not from this control's
                    // own.
                    temperature = sitedata.GetTemperature(TestCtlRoot == null ? 0 : TestCtlRoot.DataIndex);
                }
            }

            // Both null and empty strings count as no data.
            HasData = !string.IsNullOrEmpty(temperature);
            ctlData.Text = HasData ? temperature : "";
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            int number;
            Key key = (e.Key == Key.System ? e.SystemKey : e.Key);

            // Only digits 1 to 9 open the dialog; 0 and every other key go to the base handler and
            // are not consumed here.
            switch (key)
            {
                case Key.NumPad1:
                case Key.D1: number = 1; break;
                case Key.NumPad2:
                case Key.D2: number = 2; break;
                case Key.NumPad3:
                case Key.D3: number = 3; break;
                case Key.NumPad4:
                case Key.D4: number = 4; break;
                case Key.NumPad5:
                case Key.D5: number = 5; break;
                case Key.NumPad6:
                case Key.D6: number = 6; break;
                case Key.NumPad7:
                case Key.D7: number = 7; break;
                case Key.NumPad8:
                case Key.D8: number = 8; break;
                case Key.NumPad9:
                case Key.D9: number = 9; break;
                default:
                    base.OnPreviewKeyDown(e);
                    return;
            }
            if (Study != null && Test != null && TestCtlRoot != null)
            {
                // The pressed digit becomes the starting text, so NumPad7 seeds "7".
                string temperature = number.ToString();
                if (dlgName.ShowDialog(Window.GetWindow(this), "Manual Temperature", "Temperature:", ref temperature) == true)
                {
                    // The temperature is saved as the edited string, without conversion here.
                    Test.SaveManualTemperature(Study,TestCtlRoot.Site, TestCtlRoot.DataIndex, temperature);
                    if (TestCtlRoot.ParentCtlTest != null)
                    {
                        //--------------------------------------------------
                        TestCtlRoot.ParentCtlTest.UpdatePressureControls(TestCtlRoot);

                        //--------------------------------------------------
                        TestCtlRoot.ParentCtlTest.MoveFocusNext();
                    }
                }
            }
            // Digits are consumed even when the dialog was skipped because Study, Test or
            // TestCtlRoot was null.
            e.Handled = true;
        }
    }
}
