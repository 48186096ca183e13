/*
 * Computes a grid column width for a test control: it scans the bound values for an ICtlTest, asks
 * that control's test whether this column's bit is hidden, and returns a zero width if so.
 * Otherwise, or after a logged exception, it returns one unit of gridUnitType.
 */
using lorsadex.data.study;
using System;
using System.Windows;
using System.Windows.Data;
using drabetia.share.utils;


namespace lorsadex.controls
{
    public class CHeaderButton
    {
        public int RightLeft; // 0 - Left 1 - Right
        public int column;
        public CHeaderButton(int RightLeft, int column)
        {
            this.RightLeft = RightLeft;
            this.column = column;
        }
    }
    public class ctlTestZ_CConverterColWidth : IMultiValueConverter
    {
        public GridUnitType gridUnitType;
        public int  idxRL = 0; // left/right
        public int idxColumnData = 0; // column index in data
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            ICtlTest ctlTest = null;
            CTest test = null;

            try
            {
                if (values != null)
                {
                    // If more than one value is an ICtlTest, the last one found is used.
                    foreach (object val in values)
                    {
                        if (val is ICtlTest) { ctlTest = val as ICtlTest; }
                    }
                }

                // Get test object
                if (ctlTest != null)
                {
                    test = ctlTest.Test;
                    if (test!=null)
                    {
                        // Each data column maps to one bit, so column index 3 gives mask 8.
                        ulong  mask = 1UL << idxColumnData;
                        if (test.IsColumnHidden(mask))
                        {
                            return new GridLength(0.00);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CLogger.Log.Error(ex);
            }
            // Also reached when no control or test is bound; with Star this yields 1*.
            return new GridLength(1.00, gridUnitType);
        }
        public object[] ConvertBack(object value, Type[] targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The converter works one way only.
            throw new NotSupportedException();
        }
    }
}
