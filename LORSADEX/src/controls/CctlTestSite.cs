/*
 * Lays out one row of per-site child controls chosen by acquire-mode flags, and hides the whole
 * row when every child is collapsed. The constructor tests the Wave, Pressure, Temperature and
 * Text flags in that order. For each flag that is set, it adds a column and a control and exposes
 * the control through a property; the property stays null otherwise. A shared multi-value
 * converter then turns the visibilities of the created children into the grid's own visibility.
 */
using System;
using System.Windows;
using System.Windows.Data;
using lorsadex.data.scope.wave;
using lorsadex.data.study;

namespace lorsadex.controls
{
    //==========================================================

    public class CctlTestSite : CctlBaseGrid
    {
        //------------------------------------------------------
        public CctlTestSite()
        {
        }

        //------------------------------------------------------
        public CctlTestSite(ICtlTest ParentCtlTest, CStudy Study, CTest Test, CSite Site, int DataIndex, int TabIndex, int ColumnIndex, eAcquireMode AcquireMode)
        {
            // The row height stays Auto unless a wave control is added.
            GridUnitType gridUnitType = GridUnitType.Auto;

            // c counts only the added columns, so children are packed left with no gaps; with Wave
            // and Temperature only, the temperature control goes in column 1.
            int c = 0;
            if ((AcquireMode & eAcquireMode.Wave) == eAcquireMode.Wave)
            {
                //------------------------------------------------------
                ColumnDefinitionX(GridUnitType.Star, 1);

                // The wave gets the only Star column, so it takes the spare width while the other
                // controls size to their content.
                TestWave = new CctlTestWave(ParentCtlTest, Study, Test, Site, DataIndex, TabIndex, ColumnIndex);
                AddSiteElement(TestWave, 0, c++);

                // A wave makes the row Star as well, so the grid can fill its height.
                gridUnitType = GridUnitType.Star;
            }

            if ((AcquireMode & eAcquireMode.Pressure) == eAcquireMode.Pressure)
            {
                //------------------------------------------------------
                ColumnDefinitionX(GridUnitType.Auto, 1);

                TestPressure = new CctlTestPressure(ParentCtlTest, Study, Test, Site, DataIndex, TabIndex, ColumnIndex);
                AddSiteElement(TestPressure, 0, c++);
            }

            if ((AcquireMode & eAcquireMode.Temperature) == eAcquireMode.Temperature)
            {
                //------------------------------------------------------
                ColumnDefinitionX(GridUnitType.Auto, 1);

                TestTemperature = new CctlTestTemperature(ParentCtlTest, Study, Test, Site, DataIndex, TabIndex, ColumnIndex);
                AddSiteElement(TestTemperature, 0, c++);
            }

            if ((AcquireMode & eAcquireMode.Text) == eAcquireMode.Text)
            {
                //------------------------------------------------------
                ColumnDefinitionX(GridUnitType.Auto, 1);

                // The text control is created without any of the site arguments.
                TestText = new ctlTestText();
                AddSiteElement(TestText, 0, c++);
            }

            // One row holds all the children; for Wave plus Pressure the result is a Star row with
            // a Star wave column and an Auto pressure column.
            RowDefinitionX(gridUnitType, 1);

            HorizontalAlignment = HorizontalAlignment.Stretch;
            VerticalAlignment = VerticalAlignment.Stretch;

            // Only children that were created get a binding, so the converter sees one value per
            // existing control.
            MultiBinding b = new MultiBinding();
            b.Converter = ConverterSiteVisibility;

            if (TestWave != null)
            {
                b.Bindings.Add(new Binding { Source = this, Path = new PropertyPath("TestWave.Visibility"), Mode = BindingMode.OneWay });
            }

            if (TestPressure != null)
            {
                b.Bindings.Add(new Binding { Source = this, Path = new PropertyPath("TestPressure.Visibility"), Mode = BindingMode.OneWay });
            }

            if (TestTemperature != null)
            {
                b.Bindings.Add(new Binding { Source = this, Path = new PropertyPath("TestTemperature.Visibility"), Mode = BindingMode.OneWay });
            }

            if (TestText != null)
            {
                b.Bindings.Add(new Binding { Source = this, Path = new PropertyPath("TestText.Visibility"), Mode = BindingMode.OneWay });
            }

            // Example: pressure Collapsed and wave Visible gives Visible; with no flags set there
            // are no bindings and the grid is Collapsed.
            SetBinding(VisibilityProperty, b);
        }

        /// <summary>
        /// One converter instance is shared by all site grids.
        /// </summary>
        private static CctlTestSite_CConverterSiteVisibility ConverterSiteVisibility = new CctlTestSite_CConverterSiteVisibility();

        //------------------------------------------------------
        public CctlTestWave TestWave { get; private set; }
        public CctlTestPressure TestPressure { get; private set; }
        public CctlTestTemperature TestTemperature { get; private set; }
        public ctlTestText TestText { get; private set; }
    }

    //==========================================================

    public class CctlTestSite_CConverterSiteVisibility : IMultiValueConverter
    {
        //------------------------------------------------------
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Exceptions are logged and fall through to Collapsed.
            try
            {
                if (values != null)
                {
                    foreach (object value in values)
                    {
                        // Hidden counts as shown because only Collapsed is tested; the first value
                        // that is not collapsed ends the scan.
                        if ((value is Visibility) && (((Visibility)value) != Visibility.Collapsed))
                        {
                            return Visibility.Visible;
                        }
                    }
                }
            }
            catch (Exception ex) { drabetia.share.utils.CLogger.Log.Error(ex); }

            return Visibility.Collapsed;
        }

        //------------------------------------------------------
        public object[] ConvertBack(object value, Type[] targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Visibility is bound one way only, so nothing converts back.
            throw new NotImplementedException();
        }
    }
}
