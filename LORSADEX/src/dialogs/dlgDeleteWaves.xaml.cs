/*
 * Asks which of two test sides should have its waves deleted: one side, the other side, or both.
 * Init shows a labelled button for each non-null CTestCtlRoot, and shows the both button only when
 * both are present. Each click clears the side it excludes and closes the dialog with true, so the
 * caller reads whichever of TestCtlRoot and TestCtlRootBuddy are still non-null.
 */
using System.Windows;
using drabetia.share.utils;
using System.Windows.Controls;
using lorsadex.controls;
using lorsadex.data.study;

namespace lorsadex.dialogs
{
    public partial class dlgDeleteWaves : Window
    {
        public dlgDeleteWaves()
        {
            InitializeComponent();
        }

        public void Init(Window Owner, CTestCtlRoot TestCtlRoot, CTestCtlRoot TestCtlRootBuddy)
        {
            //  Establish View Model
            this.DataContext = this;
            this.Owner = Owner;
            this.TestCtlRoot = TestCtlRoot;
            this.TestCtlRootBuddy = TestCtlRootBuddy;
            SetButton(btn2, TestCtlRootBuddy);
            SetButton(btn1, TestCtlRoot);
            // btn3 stands for deleting both sides, so it is collapsed when either side is null.
            btn3.Visibility = (TestCtlRoot == null || TestCtlRootBuddy == null) ? Visibility.Collapsed : Visibility.Visible;
        }

        public CTestCtlRoot TestCtlRoot { get; set; }
        public CTestCtlRoot TestCtlRootBuddy { get; set; }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            SetFocus();
        }
        /// <summary>
        /// Set Focus to desired field
        /// </summary>
        private void SetFocus()
        {
            // Focus goes to the first visible side button. Nothing is focused when both are
            // collapsed, which happens only if both roots were null.
            if (btn1.IsVisible)
                btn1.Focus();
            else if (btn2.IsVisible)
                btn2.Focus();

        }

        /// <summary>
        /// A null root collapses its button. Otherwise the label is the region's description,
        /// followed by the location attribute's FirstName in parentheses when the attribute is
        /// defined. An empty description leaves the button's XAML content unchanged.
        /// </summary>
        void SetButton(Button button, CTestCtlRoot TestCtlRoot)
        {
            if (TestCtlRoot == null)
            {
                button.Visibility = Visibility.Collapsed;
                return;
            }
            //  Get the region description with its location attribute.
            CRegion region = (TestCtlRoot.Site != null) ? TestCtlRoot.Site.Region : null;
            eRegionAttribute regionAttribute = (region != null) ? region.LocationAttribute : eRegionAttribute.Undefined;
            var vmaDeviceDescription = (regionAttribute == eRegionAttribute.Undefined) ? "" : string.Format(" ({0})", regionAttribute.FirstName());
            var description = (region != null) ? string.Format("{0}{1}", region.Description, vmaDeviceDescription) : "";

            //  Set the Button text
            if (!string.IsNullOrEmpty(description))
                button.Content = string.Format("{0}", description);
        }

        private void btn1_Click(object sender, RoutedEventArgs e)
        {
            // Choosing the first side clears the buddy, so only TestCtlRoot is left for the
            // caller.
            this.TestCtlRootBuddy = null;
            this.DialogResult = true;
        }

        private void btn2_Click(object sender, RoutedEventArgs e)
        {
            // Choosing the buddy side clears TestCtlRoot, so only TestCtlRootBuddy is left.
            this.TestCtlRoot = null;
            this.DialogResult = true;
        }

        private void btn3_Click(object sender, RoutedEventArgs e)
        {
            // Both properties are kept, which means both sides are chosen.
            this.DialogResult = true;
        }


    }
}
