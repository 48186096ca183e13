/*
 * Asks how to quit: every button closes with DialogResult true, and the caller reads
 * ShutdownComputer and LogOffUser to choose, with both left false for a plain quit.
 */
using System.Windows;

namespace lorsadex.dialogs
{
    public partial class dlgQuitApplication : Window
    {
        public dlgQuitApplication()
        {
            InitializeComponent();
        }

        public bool ShutdownComputer { get; private set; }
        public bool LogOffUser { get; private set; }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            SetFocus();
        }

        private void SetFocus()
        {
            // Shutdown starts focused, so pressing Enter or Space right away picks it.
            btnShutdown.Focus();
        }

        private void btnShutdown_Click(object sender, RoutedEventArgs e)
        {
            ShutdownComputer = true;
            this.DialogResult = true;
        }

        private void btnLogOff_Click(object sender, RoutedEventArgs e)
        {
            LogOffUser = true;
            this.DialogResult = true;
        }

        private void btnQuit_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
    }
}
