using System;
using System.Globalization;
using System.IO;
using System.Windows.Data;

namespace lorsadex.dialogs
{
    public class dlgExport_ExportPathConverter : IMultiValueConverter
    {
        /// <summary>
        ///     Convert the Driver and Path to return a string to display.
        /// </summary>
        /// <param name="values"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {   //  Combine
                DriveInfo drive = null;
                string path = null;
                // Values are matched by type, not position, so the MultiBinding order can change
                // freely.
                foreach (var value in values)
                {
                    if (value is DriveInfo)
                        drive = value as DriveInfo;
                    else if (value is string)
                        path = value as string;
                }
                // For example, drive "E:\" and path "Tests" give "E:\Tests".
                if (drive != null)
                    return Path.Combine(drive.RootDirectory.ToString(), path ?? string.Empty);
            }
            catch { }
            // Shown whenever no drive is bound or combining fails.
            return "No Drive Selected.";
        }
        /// <summary>
        ///     ConvertBack
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetTypes"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // Used only in a one-way MultiBinding.
            throw new NotImplementedException();
        }
    }
}
