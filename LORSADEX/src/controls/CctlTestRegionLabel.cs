/*
 * Draws a region's label with one or two coloured hose circles in front of it, and provides the
 * converter that builds the label text. The text comes from a MultiBinding on Site.Region and
 * displayPrefixRL, so changing displayPrefixRL through its property re-evaluates the label.
 * RefreshData decides whether the hose circle shows at all. It colours the circle from the port
 * mask that the inflator module maps for the site's region, and adds a second circle below the
 * first the first time a second colour is needed. The label never takes focus, never shows
 * selection styling and never reports data.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;
using lorsadex.data.scope.wave;
using lorsadex.data.study;
using lorsadex.scope;
using lorsadex.scope.controls;

namespace lorsadex.controls
{
    //==========================================================

    public class CctlTestRegionLabel : CctlTestBaseButton
    {
        /// <summary>
        /// Two Auto rows and two Auto columns: the circle and text go in row 0, and a second circle
        /// goes at row 1, column 0 when needed.
        /// </summary>
        private CctlBaseGrid ctlGrid = new CctlBaseGrid();
        private TextBlock ctlData = new TextBlock();
        private Ellipse ctlMPI = new Ellipse();
        /// <summary>
        /// Created lazily by RefreshData, then kept and only recoloured on later refreshes.
        /// </summary>
        private Ellipse ctlMPI2;
        /// <summary>
        /// Backing field for displayPrefixRL; write it through the property so the binding is
        /// notified.
        /// </summary>
        private bool _displayPrefixRL;

        //------------------------------------------------------
        public CctlTestRegionLabel(ICtlTest ParentCtlTest, CStudy Study, CTest Test, CSite Site, int DataIndex, bool displayPrefixRL) : base(ParentCtlTest, Study, Test, Site, DataIndex, 0, 0)
        {
            // Assigned through the property, which raises a change notification only when the
            // value differs from the default false.
            this.displayPrefixRL = displayPrefixRL;


            Background = Brushes.Transparent;
            BorderBrush = Brushes.Transparent;
            BorderThickness = new Thickness(0);

            Content = ctlGrid;
            ctlGrid.Background = Brushes.Transparent;
            ctlGrid.RowDefinitionX(GridUnitType.Auto, 1);
            ctlGrid.RowDefinitionX(GridUnitType.Auto, 1);
            ctlGrid.ColumnDefinitionX(GridUnitType.Auto, 1);
            ctlGrid.ColumnDefinitionX(GridUnitType.Auto, 1);

            int c = 0;
            // Column 0 holds the circle and column 1 the text.
            ctlGrid.AddSiteElement(ctlMPI, 0, c++);
            ctlGrid.AddSiteElement(ctlData, 0, c++);

            ctlData.TextAlignment = TextAlignment.Right;
            // Long descriptions wrap within the 180 maximum instead of widening the label.
            ctlData.TextWrapping = TextWrapping.WrapWithOverflow;
            ctlData.HorizontalAlignment = HorizontalAlignment.Left;
            ctlData.VerticalAlignment = VerticalAlignment.Center;
            ctlData.MinWidth = 50;
            ctlData.MaxWidth = 180;
            ctlData.Margin = new Thickness(2);
            ctlData.Padding = new Thickness(1);
            ctlData.FontSize = 24;

            // Shared sizing for both circles: 20 by 20 plus a margin of 2 on each side, so each
            // circle takes 24 in each direction.
            CreateHose(ctlMPI);

            MultiBinding b = new MultiBinding();
            // The static converter instance is shared by every label.
            b.Converter = cvtLabelRegion;
            // The converter picks its inputs by type, not by position, so the order of these two
            // bindings does not matter.
            b.Bindings.Add(new Binding { Source = this, Path = new PropertyPath("Site.Region"), Mode = BindingMode.OneWay });
            b.Bindings.Add(new Binding { Source = this, Path = new PropertyPath("displayPrefixRL"), Mode = BindingMode.OneWay });
            ctlData.SetBinding(TextBlock.TextProperty, b);

            // Colour or hide the circle now so the label is correct from the start.
            RefreshData();
        }

        private void CreateHose(Ellipse ctlMPI)
        {
            ctlMPI.HorizontalAlignment = HorizontalAlignment.Center;
            ctlMPI.VerticalAlignment = VerticalAlignment.Center;
            ctlMPI.Margin = new Thickness(2);
            ctlMPI.Width = 20;
            ctlMPI.Height = 20;
        }

        /// <summary>
        /// Left empty so selection never changes this label's colours.
        /// </summary>
        protected override void SetSelected(Brush background, Brush foreground)
        {
        }

        public override eAcquireMode AcquireModeSupported => eAcquireMode.None;

        /// <summary>
        /// The site's own wave modality wins unless it is None; then the test's preferred modality
        /// is used, or None if there is no test.
        /// </summary>
        public eModule SiteModalityWave() => (Site != null && Site.ModalityWave != eModule.None) ? Site.ModalityWave : (Test == null ? eModule.None : Test.GetModalityPreferred());

        /// <summary>
        /// Same fallback as SiteModalityWave, applied to the acquire mode: the site's value, then
        /// the test's preferred mode, then None.
        /// </summary>
        public eAcquireMode SiteAcquireMode() => (Site != null && Site.AcquireMode != eAcquireMode.None) ? Site.AcquireMode : (Test == null ? eAcquireMode.None : Test.AcquireModePreferred);

        //------------------------------------------------------
        public override void RefreshData()
        {
            // The circle column appears when the site's mode includes Pressure, or when either the
            // test's preferred modality or the site's wave modality is MPI.
            if (Test != null
                && ((SiteAcquireMode() & eAcquireMode.Pressure) == eAcquireMode.Pressure || Test.GetModalityPreferred() == eModule.MPI || SiteModalityWave() == eModule.MPI))
            {
                // The circle is coloured only when the site itself qualifies; a test that merely
                // prefers MPI gets an empty but visible circle.
                if (Site != null && ((SiteAcquireMode() & eAcquireMode.Pressure) == eAcquireMode.Pressure || SiteModalityWave() == eModule.MPI))
                {
                    CModuleInflator.ePortMask port, port2;
                    // Maps the region to two port masks using the configured MPI-enabled flags;
                    // the third argument is passed as null.
                    CModuleInflator.MapRegionToPortMask(CGlobalsLORSADEX.ConfigSettings.ConfigScope.MpiEnabledFlags, Site.Region, null, out port, out port2);

                    // The two masks are merged, and PortBrush returns one brush for each circle.
                    CBrushesMPI.PortBrush(port | port2, out Brush fill, out Brush fill2);
                    ctlMPI.Fill = fill;

                    // With no second colour, an existing second circle is blanked rather than
                    // removed.
                    if (fill2 == Brushes.Transparent)
                    {
                        if (ctlMPI2 != null)
                        {
                            ctlMPI2.Fill = Brushes.Transparent;
                        }
                    }
                    else
                    {
                        if (ctlMPI2 == null)
                        {
                            ctlMPI2 = new Ellipse();
                            // Placed at row 1, column 0, so it appears below the first circle.
                            ctlGrid.AddSiteElement(ctlMPI2, 1, 0);
                            CreateHose(ctlMPI2);
                        }
                        ctlMPI2.Fill = fill2;
                    }
                }
                else
                {
                    // Transparent but still visible, so the circle keeps its 24-unit slot and the
                    // text does not shift.
                    ctlMPI.Fill = Brushes.Transparent;
                }

                ctlMPI.Visibility = Visibility.Visible;
            }
            else
            {
                // Collapsed removes the circle's slot entirely, so the text moves left.
                ctlMPI.Visibility = Visibility.Collapsed;
            }

            // Reset on every refresh: no data, always enabled, never focusable.
            HasData = false;
            IsEnabled = true;
            Focusable = false;
        }

        //------------------------------------------------------
        public bool displayPrefixRL
        {
            get { return _displayPrefixRL; }
            set
            {
                // Skipping equal values keeps the binding from re-running needlessly.
                if (_displayPrefixRL != value)
                {
                    _displayPrefixRL = value;
                    OnPropertyChanged("displayPrefixRL");
                }
            }
        }

        //------------------------------------------------------
        static CcvtLabelRegion cvtLabelRegion = new CcvtLabelRegion();
    }


    //==========================================================
    public class CcvtLabelRegion : IMultiValueConverter
    {
        //------------------------------------------------------
        public static string GetLabelRegion(CRegion Region, bool displayPrefixRL)
        {
            // A null region gives an empty label.
            string prefix = "";

            if (Region != null)
            {
                if (displayPrefixRL)
                {
                    // Right is checked first, so a region marked both Right and Left gets "R ".
                    // For a Left region with description D, the flag on gives "L D" and the flag
                    // off gives just "D".
                    prefix =
                        Region.IsAttribute(eRegionAttribute.Right) ? "R "
                        : (Region.IsAttribute(eRegionAttribute.Left) ? "L " : "");
                }

                return string.Format("{0}{1}", prefix, Region.Description);
            }

            return "";
        }

        //------------------------------------------------------
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Values of other types, such as an unset value before a binding resolves, are
            // skipped; a missing bool leaves the prefix off.
            CRegion region = null;
            bool displayPrefixRL = false;
            string label = "";

            // Any exception while reading the values or building the text is swallowed, and the
            // empty label is returned.
            try
            {
                if (values != null)
                {
                    foreach (object value in values)
                    {
                        if (value is CRegion)
                        {
                            // If several CRegion values arrive, the last one wins.
                            region = value as CRegion;
                        }
                        else if (value is bool)
                        {
                            displayPrefixRL = (bool)value;
                        }
                    }
                }

                label = GetLabelRegion(region, displayPrefixRL);
            }
            catch { }

            return label;
        }

        //------------------------------------------------------
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // The label text is bound one way only, so nothing converts back.
            throw new NotImplementedException();
        }
    }
}
