/*
 * Two multi-value converters that turn bindings into the Visibility of a patient info item. Both
 * return Visible when the last string among the bound values equals "HideStudyDescription".
 * Otherwise they return Collapsed only when the item is flagged hidden. The first class reads the
 * flag by reflection: it takes the bool property of CConfigPatient named by the converter
 * parameter from a bound CConfigSettings. The second class takes the flag directly as a bound
 * bool. Neither converts back, and both log errors through CLogger instead of throwing them.
 */
using drabetia.share.utils;
using lorsadex.data.config;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace lorsadex.View;

#region ClinicItemVisibility
public class CConverterClinicItemVisibilityOld : IMultiValueConverter
{
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
        string patientName = null;
        bool hidden = false;
        string scope = null;
        CConfigSettings readConfig = null;
        try
        {
            patientName = parameter as string;
            if (values != null)
            {
                // When several values are strings or settings objects, the last one of each kind
                // wins.
                foreach (object value in values)
                {
                    if (value is string)
                    {
                        scope = value as string;
                    }
                    else if (value is CConfigSettings)
                    {
                        readConfig = value as CConfigSettings;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            CLogger.Log.Error(ex);
        }

        //Force display since when ultrasound resolution < 768p, patient info hide last field StudyDescription
        if (scope != null && scope.Equals("HideStudyDescription"))
        {
            return Visibility.Visible;
        }

        try
        {
            if (readConfig?.ConfigPatient != null && !string.IsNullOrWhiteSpace(patientName))
            {
                CConfigPatient readPatient = readConfig.ConfigPatient;
                // For example, parameter "X" reads readPatient.X, and true collapses the item. An
                // unknown name or a property that is not a bool throws; the exception is logged
                // and the item stays visible.
                hidden = (bool)typeof(CConfigPatient).GetProperty(patientName).GetValue(readPatient);
            }
        }
        catch (Exception ex)
        {
            CLogger.Log.Error(ex);
        }
        return hidden ? Visibility.Collapsed : Visibility.Visible;
    }

    public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
public class CConverterClinicItemVisibility : IMultiValueConverter
{
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
        bool hidden = false;
        string scope = null;
        try
        {
            if (values != null)
            {
                foreach (object value in values)
                {
                    if (value is string)
                    {
                        scope = value as string;
                    }
                    else if (value is bool)
                    {
                        // A later bool in values overrides an earlier one; with no bool at all the
                        // item stays visible.
                        hidden = (bool)value;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            CLogger.Log.Error(ex);
        }

        //Force display since when ultrasound resolution < 768p, patient info hide last field StudyDescription
        if (!String.IsNullOrEmpty(scope) && scope.Equals("HideStudyDescription"))
        {
            return Visibility.Visible;
        }

        return hidden ? Visibility.Collapsed : Visibility.Visible;
    }

    public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
#endregion
