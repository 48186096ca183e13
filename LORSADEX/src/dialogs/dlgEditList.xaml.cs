/*
 * Edits a list of strings as multi-line text and writes the result back into the caller's own
 * collection. Init joins the items with CRLF, and btnCancel_Click rebuilds the collection in
 * place.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;


namespace lorsadex.dialogs
{
    public partial class dlgEditList : Window
    {
        public dlgEditList()
        {
            InitializeComponent();     
        }

        public dlgEditListVM ViewModel
        {
            get => DataContext as dlgEditListVM;
            set => DataContext = value;
        }

        public void Init(Window Owner, ObservableCollection<string> editList)
        {
            this.ViewModel = new dlgEditListVM();
            this.Owner = Owner;
            this.ViewModel.EditListIn = editList;
            this.ViewModel.EditList = string.Join("\r\n", editList.ToList());
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ctlEditListTextBox.Focus();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // The collection is cleared and refilled in place, not replaced, so the caller's
            // instance passed to Init sees the change.
            this.ViewModel.EditListIn.Clear();
            // Splitting on '\r' leaves each '\n' at the start of the next piece. That character
            // becomes a space and is trimmed away. For example "a\r\n\r\n b " becomes "a" and "b",
            // and blank lines are dropped.
            foreach (var str in ctlEditListTextBox.Text.ToString().Split('\r'))
            {
                var  textFormatted = str.Replace('\n', ' ');
                textFormatted = textFormatted.Trim();
                if (!string.IsNullOrEmpty(textFormatted))
                {
                    this.ViewModel.EditListIn.Add(textFormatted);
                }
            }
        }


    }
}
