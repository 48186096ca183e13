using drabetia.share.utils;
using lorsadex.data.config;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace lorsadex.views
{
    public class CConverterClinicItemVisibility : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            String s_Scenario = null;
            bool b_Visibility = false;
            String s_PkPatient = null;
            CConfigSettings c_ConfigSettings = null;

            try
            {
                s_Scenario = parameter as String;

                if (values != null)
                {
                    // -----------------------------------------------------------------------------------------------
                    // Since we do not know if the binding is null, let's find out
                    // -----------------------------------------------------------------------------------------------
                    foreach (object o_Value in values)
                    {
                        // Values are matched by type, not by position, so the binding order does
                        // not matter. Null entries match neither type and are skipped. If several
                        // strings arrive, the last one is taken as the patient key.
                        if (o_Value is String)
                        {
                            s_PkPatient = o_Value as String;
                        }
                        else if (o_Value is CConfigSettings)
                        {
                            c_ConfigSettings = o_Value as CConfigSettings;
                        }
                    }
                }

            } catch (Exception e_Exception)
            {
                CLogger.Log.Error(e_Exception);
            }

            // -----------------------------------------------------------------------------------------------------------------
            // An item linked to a patient is always shown.
            // -----------------------------------------------------------------------------------------------------------------
            if (!String.IsNullOrEmpty(s_PkPatient))
            {
                return Visibility.Visible;
            }

            // -----------------------------------------------------------------------------------------------------------------
            // If this information is linked to a patient, we damm well want them to see it. Conversely, if this is a selective
            // disclosure item and not linked to a patient (which we've already determined in the previous statement) have them
            // honor the selective disclosure setting in their account preferences, and hide the item if they chose not to view
            // it.
            // -----------------------------------------------------------------------------------------------------------------
            try
            {
                // Without settings, a patient config or a scenario name, the preference stays
                // false.
                if (c_ConfigSettings != null && c_ConfigSettings.ConfigPatient != null && !String.IsNullOrWhiteSpace(s_Scenario))
                {
                    CConfigPatient c_ConfigPatient = c_ConfigSettings.ConfigPatient;
                    // The converter parameter names a bool property of CConfigPatient, read by
                    // reflection. A misspelled name or a non-bool property throws, is logged, and
                    // leaves the item Visible.
                    b_Visibility = (bool)typeof(CConfigPatient).GetProperty(s_Scenario).GetValue(c_ConfigPatient);
                }
            }
            catch (Exception e_Exception)
            {
                CLogger.Log.Error(e_Exception);
            }

            // Only a preference read as true collapses the item. Missing settings, a blank
            // parameter or a failed read all leave it Visible.
            return b_Visibility ? Visibility.Collapsed : Visibility.Visible;
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
