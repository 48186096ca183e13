using System.Windows;
using System.Windows.Controls;

using lorsadex.data.scope;

namespace lorsadex.dialogs
{
    /// <summary>
    /// Interaction logic for dlgConnect.xaml
    /// </summary>
    public partial class dlgConnect : Window
    {
        /// <summary>
        /// dlgConnect dialog
        /// </summary>
        public dlgConnect()
        {
            // Builds the elements declared in the XAML and hooks up Loaded. Named elements such as
            // btnCancel are null before this runs.
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            SetFocus();
        }

        // Default keyboard focus
        private void SetFocus()
        {
        }
    }
}
