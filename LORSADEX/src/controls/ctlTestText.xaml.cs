/*
 * A focusable text cell in a test grid implements ITestControls for the numeric-text acquire mode.
 * SetData fills the view model with study, test, site and a CTestCtlRoot locator, stores that
 * locator in Tag, sets the tab index and refreshes the displayed text. Focus on the outer control
 * is forwarded to the inner text box, whose focus events switch between highlighted and plain
 * colours. Changes to TabIndex are copied to the inner box.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using lorsadex.data.scope.wave;
using lorsadex.data.study;
using lorsadex.data.common;

namespace lorsadex.controls
{
    /// <summary>
    /// Interaction logic for ctlTestText.xaml
    /// </summary>
    public partial class ctlTestText : System.Windows.Controls.UserControl, ITestControls
    {
        public ctlTestText()
        {
            InitializeComponent();
            // The view model is set as DataContext at construction, so SetData can fill it later.
            this.ViewModel = new ctlTestTextVM();
        }

        public ITestControlsVM IViewModel
        {
            get { return this.ViewModel; }
        }

        public ctlTestTextVM ViewModel
        {
            get { return DataContext as ctlTestTextVM; }
            private set { DataContext = value; }
        }

        /// <summary>
        /// Enum the AquireModes this control supports
        /// </summary>
        public eAcquireMode AcquireModeSupported
        {
            // This is the only acquire mode the control reports.
            get { return eAcquireMode.eTestTextNumeric; }
        }

        /// <summary>
        /// Property change
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // Copying TabIndex to the inner text box makes keyboard tab order follow the index
            // given in SetData. The base call afterwards keeps normal dependency-property
            // handling.
            if (e.Property == UserControl.TabIndexProperty)
            {
                ctlText.TabIndex = (int)e.NewValue;
            }
            base.OnPropertyChanged(e);
        }

        /// <summary>
        /// Set currently selected
        /// </summary>
        public void SetSelectedDecoration()
        {
            ctlText.Background = System.Windows.Media.Brushes.Yellow;
            ctlText.Foreground = System.Windows.Media.Brushes.Red;
        }

        /// <summary>
        /// Set currently selected
        /// </summary>
        public void SetSelectedDecorationBuddy()
        {
            // This differs from SetSelectedDecoration only in its light green background.
            ctlText.Background = System.Windows.Media.Brushes.LightGreen;
            ctlText.Foreground = System.Windows.Media.Brushes.Red;
        }

        /// <summary>
        /// Clear selected
        /// </summary>
        public void ClearSelectedDecoration()
        {
            ctlText.Background = System.Windows.Media.Brushes.White;
            ctlText.Foreground = System.Windows.Media.Brushes.Black;
        }

        /// <summary>
        /// SetData
        /// </summary>
        public void SetData(ICtlTest ParentCtlTest, CStudy Study, CTest Test, CSite Site, int DataIndex, int TabIndex, int ColumnIndex)
        {
            ViewModel.Study = Study;
            ViewModel.Test = Test;
            ViewModel.Site = Site;
            // The root bundles the parent test control, site, this control, data index and column.
            // Putting it in Tag lets code that holds only the element find its position.
            ViewModel.TestCtlRoot = new CTestCtlRoot(ParentCtlTest, Site, this, DataIndex, ColumnIndex);
            Tag = ViewModel.TestCtlRoot;
            // Assigning TabIndex here raises OnPropertyChanged, which forwards the value to
            // ctlText.
            this.TabIndex = TabIndex;
            // The refresh comes last so that ValueText is read with TestCtlRoot already set.
            RefreshData();
        }

        /// <summary>
        /// RefreshData from SiteData object
        /// </summary>
        public void RefreshData()
        {
            ViewModel.RefreshData();
        }

        private void ctlText_GotFocus(object sender, RoutedEventArgs e)
        {
            SetSelectedDecoration();
        }

        private void ctlText_LostFocus(object sender, RoutedEventArgs e)
        {
            ClearSelectedDecoration();
        }

        private void UserControl_GotFocus(object sender, RoutedEventArgs e)
        {
            // Forwarding focus makes ctlText_GotFocus apply the selected colours.
            ctlText.Focus();
        }
    }
}
