/*
 * Decides a test button's Visibility from the button alone. It returns Collapsed when the button's
 * column is hidden for the site (region-label buttons are exempt), when a hidden site has a test
 * type or, on data slot 0, an imported resting test, or when the test's preferred acquire mode for
 * the site shares no flag with the button's mode. Otherwise the button shows if it has data or its
 * site is not hidden. Any exception is logged and the result is Visible.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

using drabetia.share.utils;
using lorsadex.data.scope.wave;
using lorsadex.data.study;

namespace lorsadex.controls
{
    public class CctlTestBaseButton_CConverterSiteVisibility : IMultiValueConverter
    {
        /*
         * Values[0] - CctlTest object
         * Values[1] - HasData
         */
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            CctlTestBaseButton instance = null;
            bool hasData = false;
            bool hide = false;
            CTest test = null;
            CSite site = null;
            CTestCtlRoot testCtlRoot = null;

            try
            {
                if (values != null)
                {
                    // The last CctlTestBaseButton in values wins; if there is none, or values is
                    // null, the result is Visible.
                    foreach (object value in values)
                    {
                        if (value is CctlTestBaseButton)
                        {
                            instance = value as CctlTestBaseButton;
                        }
                    }
                }
                if (instance != null)
                {
                    _ = instance.Study;
                    test = instance.Test;
                    site = instance.Site;
                    testCtlRoot = instance.TestCtlRoot;
                    hasData = instance.HasData;
                    // Uses the site held by TestCtlRoot when the button's own Site is null.
                    if ((testCtlRoot != null) && (site == null))
                    { site = testCtlRoot.Site; }

                    /* Check if RL hidden */
                    if (test != null)
                    {
                        if (!(instance is CctlTestRegionLabel))
                        {
                            if (testCtlRoot != null)
                            {
                                // Each column is one bit of a 64-bit mask, so ColumnIndex 3 gives
                                // 1 << 3 = 8; C# uses only the low 6 bits of a ulong shift count,
                                // so column 64 maps back to bit 0.
                                ulong BitPosition = (ulong)1 << testCtlRoot.ColumnIndex;
                                if (test.IsColumnHiddenRL(BitPosition, site))
                                { return Visibility.Collapsed; }
                            }
                        }
                    }

                    /* Site Check */
                    if (site != null)
                    {
                        hide = site.Hide;
                        if (hide)
                        {
                            if (site.TestType != eTestType.NotDefined)
                            { return Visibility.Collapsed; }
                            else
                            if ((testCtlRoot != null) && (testCtlRoot.DataIndex == 0) && (site.ImportResting != eTestType.NotDefined))
                            { return Visibility.Collapsed; }
                        }
                    }

                    /* AcquireMode Check */
                    if ((instance.AcquireModeSupported != eAcquireMode.none) && (test != null))
                    {
                        // Bitwise check: if the preferred mode and the supported mode have no flag
                        // in common, the AND is 0 and the button collapses.
                        if ((test.SiteAcquireModePreferred(site) & instance.AcquireModeSupported) == 0)
                        {
                            return Visibility.Collapsed;
                        }
                    }

                    // Here hide can be true only for a site without a test type that missed the
                    // slot-0 import rule; such a button shows only when it has data.
                    return ((hasData == true) || (hide == false)) ? Visibility.Visible : Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            { CLogger.Log.Error(ex); }
            return Visibility.Visible;
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            // Visibility is only produced from the values and never written back.
            throw new NotSupportedException();
        }
    }
}
