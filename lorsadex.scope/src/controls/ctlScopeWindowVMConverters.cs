/*
 * Two WPF converters turn view-model enums into Visibility for XAML bindings.
 * pvrVisibilityConverter shows an element only when the bound eModule is BPR.
 * acquireModeVisibilityConverter shows it only when the bound eAcquireMode equals the enum name
 * passed as the converter parameter. Both log any exception and fall back to Collapsed, so the
 * element's layout space is released on a mismatch or an error.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using lorsadex.data.common;
using lorsadex.data.study;
using lorsadex.data.scope.wave;

namespace lorsadex.scope.controls
{
    public class pvrVisibilityConverter : IValueConverter
    {
        public Object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                if ((value is eModule) && ((eModule)value == eModule.BPR))
                    return Visibility.Visible;
            }
            catch (Exception ex)
            {
                drabetia.share.utils.CLogger.Log.Error(ex);
            }
            return Visibility.Collapsed;
        }
        public Object ConvertBack(Object value, Type targetType,
            Object parameter, System.Globalization.CultureInfo culture)
        {
            return eStudyType._Undefined;
        }
    }
    
    public class acquireModeVisibilityConverter : IValueConverter
    {
        public Object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                if (value is eAcquireMode)
                {
                    eAcquireMode val = (eAcquireMode)value;
                    eAcquireMode par;
                    // For example, a ConverterParameter of "BPR" parses to eAcquireMode.BPR, so
                    // only that mode is Visible; a parameter that is not a string or not a valid
                    // name leaves the element Collapsed.
                    if ((parameter is string && Enum.TryParse((parameter as string), out par)))
                        if (val == par)
                            return Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                drabetia.share.utils.CLogger.Log.Error(ex);
            }
            return Visibility.Collapsed;
        }

        public Object ConvertBack(Object value, Type targetType,
            Object parameter, System.Globalization.CultureInfo culture)
        {
            return eStudyType._Undefined;
        }
    }
}
