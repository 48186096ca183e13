/*
 * Lets the user choose a font family, starting from a given font. The choice is read from
 * ViewModel.SelectedFont after the dialog returns true, either from the select button or from
 * Enter.
 */
using System.Windows;
using System.Windows.Input;

namespace lorsadex.dialogs
{
    public partial class dlgFontFamily : Window
    {
        public dlgFontFamily()
        {
            InitializeComponent();
        }

        public dlgFontFamilyVM ViewModel
        {
            get => DataContext as dlgFontFamilyVM;
            set => DataContext = value;
        }

        public void Init(Window Owner, string SelectedFont)
        {
            this.ViewModel = new dlgFontFamilyVM();
            this.Owner = Owner;
            this.ViewModel.SelectedFont = SelectedFont;
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // The key is caught in the preview (tunnelling) phase, so Enter closes the dialog even
            // when the list has focus. Marking it handled stops the focused control from also
            // acting on it.
            if (e.Key == Key.Enter)
            {
                e.Handled = true;
                this.DialogResult = true;
                return;
            }
            base.OnPreviewKeyDown(e);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            lbFonts.Focus();
        }

        private void Button_Click_SelectedFont(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
    }
}
