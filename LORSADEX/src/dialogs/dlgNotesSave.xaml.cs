/*
 * Asks the user for a file name to save notes under, binding the input to FileName through its own
 * DataContext and stripping characters not allowed in file names when OK is pressed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace lorsadex.dialogs
{
    public partial class dlgNotesSave : Window
    {
        public dlgNotesSave()
        {
            InitializeComponent();
            DataContext = this;
        }

        public string FileName { get; set; }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            SetFocus();
        }

        void SetFocus()
        {
            ctlFileName.Focus();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            foreach (char aC in System.IO.Path.GetInvalidFileNameChars())
            {
                // Each invalid character is removed, so "a:b" becomes "ab", while a null name
                // stays null.
                FileName = FileName?.Replace(aC.ToString(), "");
            }
        }
    }
}
