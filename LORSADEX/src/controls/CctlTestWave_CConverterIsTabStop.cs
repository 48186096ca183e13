/*
 * Multi-value converter that decides whether a test button is a tab stop. It scans the bound
 * values for a CctlTestBaseButton and for ints: the first int is taken as a button count and any
 * later int as a canvas row. Only when both ints exceed 1 does it check the button, and it returns
 * false only when the button's root and its dual-channel buddy are both visible. Every other case,
 * including a thrown exception, yields true.
 */
using System;
using drabetia.share.utils;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;


namespace lorsadex.controls
{
    public class CctlTestWave_CConverterIsTabStop : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            CctlTestBaseButton testButton = null;
            // int.MinValue marks "not seen yet", so the first int fills this field and each later
            // int overwrites dblTestCanvasRow.
            int        dblTestButtons = int.MinValue;
            int       dblTestCanvasRow = int.MinValue;

            try
            {
                if (values != null)
                {
                    foreach (var val in values)
                    {
                        if (val is CctlTestBaseButton)
                        {
                            testButton = val as CctlTestBaseButton;
                            continue;
                        }
                        if (val is int)
                        {
                            if (dblTestButtons == int.MinValue)
                            {
                                dblTestButtons = (int)val;
                            }
                            else
                            {
                                dblTestCanvasRow = (int)val;
                            }
                        }
                    }
                }
                // Example: values {button, 2, 3} reach the visibility check, while {button, 1, 3}
                // or a single int falls through to the final true.
                if (dblTestButtons > 1 && dblTestCanvasRow > 1)
                {
                    if (testButton == null || testButton.TestCtlRoot == null || testButton.TestCtlRoot.IsControlAndBuddyVisible() == false)
                    {
                        return true;
                    }
                    return false;
                }

            }
            catch (Exception exc)
            {
                // The exception is logged and the converter falls back to true below.
                CLogger.Log.Error(exc);
            }
            return true;
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            // Only the forward direction is supported.
            throw new NotSupportedException();
        }
    }
}
