/*
 * Shows a site's computed pressure value with an optional green index beside it, and lets a typed
 * key open a manual-pressure entry dialog. The constructor lays out a fixed-width two-column grid
 * and calls RefreshData, which asks the test to calculate the pressure text and index for the root
 * control's data index. SetSelected and ClearSelectedDecoration must undo each other's changes to
 * the grid background and the value's foreground. A digit, period or letter key seeds the dialog.
 * Accepting the dialog saves through the test, has the parent refresh its pressure controls and
 * moves focus onward.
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

    public class CctlTestPressure : CctlTestBaseButton
    {
        /// <summary>
        /// Fixed-width container: the value sits in an Auto column and the index in the Star column
        /// that takes whatever width remains.
        /// </summary>
        private CctlBaseGrid ctlGrid = new CctlBaseGrid();
        private TextBlock ctlData = new TextBlock();
        private TextBlock ctlIndex = new TextBlock();

        //------------------------------------------------------
        public CctlTestPressure(ICtlTest ParentCtlTest, CStudy Study, CTest Test, CSite Site, int DataIndex, int TabIndex, int ColumnIndex) : base(ParentCtlTest, Study, Test, Site, DataIndex, TabIndex, ColumnIndex)
        {
            HorizontalAlignment = HorizontalAlignment.Stretch;
            HorizontalContentAlignment = HorizontalAlignment.Left;
            Background = Brushes.Transparent;
            BorderBrush = Brushes.Transparent;
            BorderThickness = new Thickness(0);

            Content = ctlGrid;
            ctlGrid.Background = Brushes.White;
            // The 102 width equals the value's 50 minimum plus its 1 margin on each side, plus the
            // index's 50 minimum.
            ctlGrid.Width = 102;
            ctlGrid.Margin = new Thickness(1);
            ctlGrid.HorizontalAlignment = HorizontalAlignment.Left;
            ctlGrid.RowDefinitionX(GridUnitType.Star, 1);
            ctlGrid.ColumnDefinitionX(GridUnitType.Auto, 1);
            ctlGrid.ColumnDefinitionX(GridUnitType.Star, 1);

            int c = 0;
            // c numbers the columns in order, so the value lands in column 0 and the index in
            // column 1.
            ctlGrid.AddSiteElement(ctlData, 0, c++);
            ctlGrid.AddSiteElement(ctlIndex, 0, c++);

            ctlData.TextAlignment = TextAlignment.Right;
            ctlData.HorizontalAlignment = HorizontalAlignment.Right;
            ctlData.VerticalAlignment = VerticalAlignment.Center;
            ctlData.MinWidth = 50;
            ctlData.MaxWidth = 100;
            ctlData.Margin = new Thickness(1);
            ctlData.Padding = new Thickness(1);
            ctlData.FontSize = 24;

            ctlIndex.TextAlignment = TextAlignment.Center;
            ctlIndex.HorizontalAlignment = HorizontalAlignment.Left;
            ctlIndex.VerticalAlignment = VerticalAlignment.Center;
            ctlIndex.Foreground = Brushes.Green;
            ctlIndex.Margin = new Thickness(0);
            ctlIndex.Padding = new Thickness(0);
            // The index text is smaller than the value: 24 - 6 = 18.
            ctlIndex.FontSize = ctlData.FontSize - 6;

            // Fill the text right away so the control shows current data as soon as it is created.
            RefreshData();
        }

        public override eAcquireMode AcquireModeSupported => eAcquireMode.Pressure;

        //------------------------------------------------------
        protected override void SetSelected(Brush background, Brush foreground)
        {
            base.SetSelected(background, foreground);
            // The white grid would otherwise cover the selection background set by the base class.
            ctlGrid.Background = Brushes.Transparent;
            ctlData.Foreground = foreground;
        }

        //------------------------------------------------------
        public override void ClearSelectedDecoration()
        {
            // This calls the base SetSelected directly, skipping this class's override, so the
            // grid background and value text colour are restored here.
            base.SetSelected(Brushes.Transparent, Brushes.Black);
            ctlGrid.Background = Brushes.White;
            // ClearValue drops the local foreground instead of setting a fixed colour, so the text
            // falls back to whatever it inherits.
            ctlData.ClearValue(TextBlock.ForegroundProperty);
        }

        //------------------------------------------------------
        public override void RefreshData()
        {
            // Both stay null unless the calculation below runs, which leaves the control empty
            // when Site or TestCtlRoot is missing.
            string pressure = null;
            string pressureIndex = null;
            if (Site != null)
            {
                // The index is hidden for kidney regions, but its text is still filled below.
                ctlIndex.Visibility = Site.Region.IsLocation(eRegionLocation.Kidney) ? Visibility.Collapsed : Visibility.Visible;

                if (TestCtlRoot != null)
                {
                    // Uses the root control's data index rather than this control's own, and
                    // receives both strings by reference.
                    Test.CalculatePressureBI(CGlobalsLORSADEX.ConfigSettings, Study, Site, TestCtlRoot.DataIndex, ref pressure, ref pressureIndex);
                }
            }

            // HasData follows only the pressure string; an index on its own does not count as
            // data.
            HasData = !string.IsNullOrEmpty(pressure);
            ctlData.Text = HasData ? pressure : "";

            ctlIndex.Text = string.IsNullOrEmpty(pressureIndex) ? null : pressureIndex;
            // Reserves 50 for the index only when there is index text; with none, the index asks
            // for no width.
            ctlIndex.MinWidth = string.IsNullOrEmpty(pressureIndex) ? 0 : 50;
        }


        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            string number = string.Empty;
            // Alt combinations report Key.System, so the real key is read from SystemKey.
            Key key = (e.Key == Key.System ? e.SystemKey : e.Key);

            switch (key)
            {
                case Key.NumPad0:
                case Key.D0:
                    number = "0";
                    break;
                case Key.NumPad1:
                case Key.D1:
                    number = "1";
                    break;
                case Key.NumPad2:
                case Key.D2:
                    number = "2";
                    break;
                case Key.NumPad3:
                case Key.D3:
                    number = "3";
                    break;
                case Key.NumPad4:
                case Key.D4:
                    number = "4";
                    break;
                case Key.NumPad5:
                case Key.D5:
                    number = "5";
                    break;
                case Key.NumPad6:
                case Key.D6:
                    number = "6";
                    break;
                case Key.NumPad7:
                case Key.D7:
                    number = "7";
                    break;
                case Key.NumPad8:
                case Key.D8:
                    number = "8";
                    break;
                case Key.NumPad9:
                case Key.D9:
                    number = "9";
                    break;
                default:
                    // A period, plain or with Shift, seeds the dialog with ">".
                    if ((key == Key.OemPeriod) && (e.KeyboardDevice.Modifiers == ModifierKeys.None || e.KeyboardDevice.Modifiers == ModifierKeys.Shift))
                    {
                        number = ">";
                    }
                    else if ((key >= Key.A && key <= Key.Z) && (e.KeyboardDevice.Modifiers == ModifierKeys.None || e.KeyboardDevice.Modifiers == ModifierKeys.Shift))
                    {
                        // For letters the key's name becomes the seed, so Key.A gives "A".
                        number = key.ToString();

                        if (e.KeyboardDevice.Modifiers == ModifierKeys.Shift)
                        {
                            number = number.ToUpper();
                        }
                    }
                    else
                    {
                        // Any other key, or a letter or period with Ctrl or Alt held, is left to
                        // the base class and not consumed here.
                        base.OnPreviewKeyDown(e);
                        return;
                    }
                    break;
            }

            //--------------------------------------------------
            if (Study != null && Test != null && TestCtlRoot != null)
            {
                // Every path that reaches this point has set number to a single character, which
                // becomes the dialog's starting text.
                dlgManualPressure manual = new dlgManualPressure();
                manual.Init(number);
                manual.Owner = Window.GetWindow(this);
                if (manual.ShowDialog().Value == true)
                {
                    // Only an accepted dialog saves; the pressure string comes from the dialog's
                    // view model.
                    Test.SaveManualPressure(Study, TestCtlRoot.Site, TestCtlRoot.DataIndex, manual.ViewModel.Pressure);
                    if (TestCtlRoot.ParentCtlTest != null)
                    {
                        // Sibling pressure controls are refreshed before focus moves, so the new
                        // value is already shown when the next control becomes active.
                        TestCtlRoot.ParentCtlTest.UpdatePressureControls(TestCtlRoot);

                        //--------------------------------------------------
                        TestCtlRoot.ParentCtlTest.MoveFocusNext();
                    }
                }
            }

            // The key is consumed even when no dialog was shown because Study, Test or TestCtlRoot
            // was null.
            e.Handled = true;
        }
    }
}
