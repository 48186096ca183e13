/*
 * Formats a DriveInfo for the export dialog's drive selection as its root path, a tab, a space,
 * then its drive type. For example, drive E: gives "E:\", a tab, and " Removable". Any value that
 * is not a DriveInfo gives an empty string.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Data;

namespace lorsadex.dialogs
{
    public class dlgExport_ExportDriveInfoConverter : IValueConverter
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
                //  Drive Selection: "Path  DriveType"
                var drive = value as DriveInfo;
                if (drive != null)
                {
                    var str = "{0}\t {1}";
                    var path = drive.RootDirectory.ToString();
                    var driveType = drive.DriveType;
                    return string.Format(str, path, driveType.ToString());
                }
            }
            catch { }
            return "";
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
            // UnsetValue tells the binding there is nothing to write back to the source.
            return DependencyProperty.UnsetValue;
        }
    }
}
