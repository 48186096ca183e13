/*
 * Test window that places a CctlTestSite in column 0 and a CctlTestWave in column 1 of row 0 of
 * TestGrid. Both are built with null parent, study, test and site and all indexes 0.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

using lorsadex.controls;
using lorsadex.data.scope.wave;
using lorsadex.data.study;

namespace lorsadex.dialogs
{
    public partial class dlgTestWPF : Window
    {
        #region Constructor / Destructor
        public dlgTestWPF()
        {
            InitializeComponent();

            // The mode is passed only to the site control; the wave control's constructor takes
            // none.
            eAcquireMode AcquireMode = eAcquireMode.all;

            AddSiteElement(new CctlTestSite(null, null, null, null, 0, 0, 0, AcquireMode), 0, 0);

            AddSiteElement(new CctlTestWave(null, null, null, null, 0, 0, 0), 0, 1);
        }
        #endregion

        #region Support
        private FrameworkElement AddSiteElement(FrameworkElement element, int row, int column)
        {
            TestGrid.Children.Add(element);
            Grid.SetRow(element, row);
            Grid.SetColumn(element, column);
            return element;
        }
        #endregion
    }
}
