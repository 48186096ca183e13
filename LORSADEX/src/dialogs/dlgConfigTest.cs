/*
 * WPF value converters for the test configuration dialog's bindings. One colours a test entry by
 * whether its column is hidden, one builds a site's label with a side prefix in side-by-side view,
 * and one collapses an element when a bound list is null or empty. All three are one-way:
 * ConvertBack throws NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows.Media;

using lorsadex.data.study;
using lorsadex.data.scope;

namespace lorsadex.dialogs
{
    // Foreground of a test entry: green when the column is shown, red when it is hidden
    public class dlgConfigTest_CConverterTestForeground : IMultiValueConverter
    {
        /// <summary>
        /// Only values[0] is read, as a bool. A null or empty array, a null first value, or a first
        /// value that is not a bool (the cast throws and the exception is swallowed) all leave the
        /// result unset. So only a true first value gives red and every other case gives green.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool? bool_IsColumnHidden = null;
            try
            {   // CTest.IsColumnHidden()
                // The && chain stops before the cast when the array is null, empty or starts with
                // null, so those cases never reach the catch.
                bool_IsColumnHidden = ((values != null) && (values.Length >= 1) && (values[0] != null) && ((bool)values[0] == true));
            }
            catch { }
            if (bool_IsColumnHidden != true) return Brushes.Green;    // Standard colors http://msdn.microsoft.com/en-us/library/system.windows.media.brushes.brushes.aspx
            return Brushes.Red;     // ...hidden
        }
        public object[] ConvertBack(object value, Type[] targetType, object parameter, System.Globalization.CultureInfo culture)
        { throw new NotSupportedException(); }
    }

    public class dlgConfigTest_CConverterSiteText : IMultiValueConverter
    {
        /// <summary>
        /// The bound values may arrive in any order; each is sorted by its type, and if several
        /// CSite or CTest values are bound, the last of each wins. The result is the region
        /// description, prefixed only in Carotid_Stressed_BySide view. For example, a right-side
        /// region described "Vertebral" shows as "R Vertebral" in that view and "Vertebral"
        /// otherwise. A missing site or region, or any exception, yields an empty string.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            CSite site = null;
            CTest test = null;

            string temp1 = "";

            try
            {
                if (values != null)

                    // site-test = CSite that we are trying to display text for
                    //   test    = CTest of white grid area, this will tell us LR RR.
                    foreach (System.Object val in values)
                    {
                        if (val is lorsadex.data.study.CSite)
                            site = val as lorsadex.data.study.CSite;

                        else if (val is lorsadex.data.study.CTest)
                            test = val as lorsadex.data.study.CTest;
                    }


                if (site != null)
                {
                    if (site.Region != null)
                    {
                        string temp0="";
                        if (test != null) 
                        {
                            if (test.TestViewType == (eTestViewType.Carotid_Stressed_BySide)) 
                            { 
                                // Right is tested before Left, so a region carrying both
                                // attributes gets "R ". One carrying neither gets no prefix.
                                if (site.Region.IsAttribute(eRegionAttribute.Right))
                                    temp0 = "R ";
                                else
                                    if (site.Region.IsAttribute(eRegionAttribute.Left))
                                    temp0 = "L ";
                            }
                        }

                        temp1 = string.Format("{0}{1}", temp0, site.Region.Description);
                        return temp1;
                    }
                }
            }
            catch { }


            return temp1;
        }
        public object[] ConvertBack(object value, Type[] targetType, object parameter, System.Globalization.CultureInfo culture)
        { throw new NotSupportedException(); }
    }

    // Count is non zero - return Visible, null or zero - Collapsed
    public class dlgConfigTest_CConverterVisibilityCount : IValueConverter
    {
        /// <summary>
        /// Only a null value or an IList with no items collapses. Any other object, including a
        /// non-list value such as the integer 0, is Visible.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // zero count, return collapsed
            if (value == null) return Visibility.Collapsed;
            if ((value is System.Collections.IList) && ((value as System.Collections.IList).Count <= 0))
                return Visibility.Collapsed;

            return Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        { throw new NotSupportedException(); }
    }
}
