/*
 * Prompts for a single name in a modal window that binds to itself, so NameLabel and NameData are
 * read straight from the window's own properties. The static ShowDialog builds, initializes and
 * shows the window. It copies the edited name back through the ref argument only when the dialog
 * result is true. Once loading completes, focus moves to the text box with the caret at the end.
 */
using System.Windows;

namespace lorsadex.dialogs {
    /// <summary>
    /// Interaction logic for dlgName.xaml
    /// </summary>
    public partial class dlgName : Window {
        public dlgName() {
            InitializeComponent();
        }

        public void Init(Window Owner, string Title, string NameLabel, string NameData) {
            this.DataContext = this;
            this.Owner = Owner;
            this.Title = Title;
            this.NameLabel = NameLabel;
            this.NameData = NameData;
        }

        public string NameLabel { get; set; }
        public string NameData { get; set; }

        private delegate void LoadDelegate();
        private void Window_Loaded (object sender, RoutedEventArgs e) {
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Loaded, new LoadDelegate(LoadComplete));
        }

        private void LoadComplete() {
            SetFocus();
        }

        private void SetFocus() {
            // set focus to the text box to ensure use of down and up arrow keys for values
            tbName.Focus();
            tbName.CaretIndex = tbName.GetLineLength(0);
        }

        private void btnOK_Click(object sender, RoutedEventArgs e) {
            this.DialogResult = true;
        }

        /// <summary>
        /// A false or null result leaves NameData exactly as it was passed in.
        /// </summary>
        public static bool? ShowDialog(Window owner, string Title, string NameLabel, ref string NameData) {
            dlgName dlg = new dlgName();
            dlg.Init(owner, Title, NameLabel, NameData);
            bool? bRetVal = dlg.ShowDialog();
            if (bRetVal == true)
                NameData = dlg.NameData;
            return bRetVal;
        }
    }
}
