using System;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Data;

namespace lorsadex.dialogs
{
    /// <summary>
    /// Drives OK's IsEnabled. It returns true only when the value is a DriveInfo, so null or any
    /// other type gives false.
    /// </summary>
    public class dlgExport_IsDriveSelected : IValueConverter
    {
        /// <summary>
        ///     Convert
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                //  Is Drive Selected
                if (value is DriveInfo)
                    return true;
            }
            catch { }

            return false;
        }
        /// <summary>
        ///     ConvertBack
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way binding only. UnsetValue leaves the source untouched.
            return DependencyProperty.UnsetValue;
        }
    }
}
