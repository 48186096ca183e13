/*
 * Confirmation window titled with the application name. The Yes button gets focus on load and
 * closes the window with DialogResult true; any other close leaves the result false or null for
 * the caller.
 */
using System.Windows;
using System.Windows.Markup;

namespace lorsadex.dialogs
{
    public partial class dlgVerifyCopyResting : Window
    {
        #region Constructors / Destructors
        public dlgVerifyCopyResting()
        {
            InitializeComponent();
            this.Title = CGlobalsLORSADEX.AppName;
        }
        #endregion

        #region Event Handlers
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            yesButton.Focus();
        }
        #endregion

        #region Support
        private void yesButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
        #endregion
    }
}
