/*
 * Three WPF value converters for the site tab order dialog. One names the acquisition method for a
 * site. One turns a flag into a green or black brush. One highlights the row whose site equals the
 * selected site.
 */
using lorsadex.data.scope.wave;
using lorsadex.data.study;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace lorsadex.dialogs
{
    public class dlgSiteTabOrder_CConverterAcquireText : System.Windows.Data.IMultiValueConverter
    {
        /// <summary>
        /// Takes the site and test from the bound values by type, so their order does not matter. A
        /// later value of the same type replaces an earlier one.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            CSite site = null;
            CTest test = null;
            try
            {
                if (values != null)
                {
                    foreach (var value in values)
                    {
                        if (value is CSite)
                            site = value as CSite;
                        else if (value is CTest)
                            test = value as CTest;
                    }
                }
                if (site != null)
                {
                    // Fixed test types map straight to a method name. Any other type needs the
                    // test to decide from its preferred acquire mode or its wave modules.
                    switch (site.TestType)
                    {
                        case eTestType.Epap:
                        case eTestType.Pap:
                            return "Plethysmograph";
                        case eTestType.CountSTOP:
                        case eTestType.STOP:
                            return "Doppler";
                        case eTestType.CountSTOPBANG:
                        case eTestType.STOPBANG:
                            return "Pressure";
                        default:
                            if (test != null)
                            {
                                if (test.SiteAcquireModePreferred(site) == eAcquireMode.Auto)
                                    return "Pressure";
                                else
                                {
                                    var module = test.GetModalityWave(site);
                                    // CardioModule is checked first, so a site whose module flags
                                    // include both CardioModule and ChannelModule shows "Doppler".
                                    if ((module & eModule.CardioModule) != 0)
                                        return "Doppler";
                                    if ((module & eModule.ChannelModule) != 0)
                                        return "Plethysmograph";
                                }
                            }
                            break;
                    }
                }
            }
            catch
            {
                // Any exception, like having no match, yields an empty string rather than failing
                // the binding.
                return "";
            }
            return "";
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class dlgSiteTabOrder_CConverterTestForeground : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool? bValue = null;
            try
            {
                if (value is bool)
                    bValue = (bool)value;
            }
            catch
            {
            }
            // False, null or any non-bool value gives green. Only a true bool gives black.
            return (!bValue.GetValueOrDefault()) ? Brushes.Green : Brushes.Black;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class dlgSiteTabOrder_CConverterTestSelectedSiteColor : System.Windows.Data.IMultiValueConverter
    {
            /// <summary>
            /// The first CSite among the values is taken as the row's site and a later one as the
            /// selected site. With only one site present, the result is transparent.
            /// </summary>
            public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
            CSite site = null;
            CSite selectedSite = null;
                        try
            {
                if (values != null)
                {
                    foreach (var value in values)
                    {
                        if (site == null && value is CSite)
                            site = value as CSite;
                        else if (value is CSite)
                            selectedSite = value as CSite;
                    }
                }
                if (selectedSite != null && object.Equals(site, selectedSite))
                    return Brushes.Yellow;
            }
            catch
            {
            }
            return Brushes.Transparent;
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
