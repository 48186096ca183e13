/*
 * Opens the help navigation window modally over the given window; navigation failures inside it
 * are logged and marked handled so a missing or broken page does not surface as an unhandled
 * exception.
 */
using drabetia.share.utils;
using System.Windows;
using System.Windows.Navigation;

namespace lorsadex.help
{
    class CHelp
    {
        internal static void Help(Window window)
        {
            Window dlg = new CHelpMain();
            dlg.Owner = window;
            dlg.ShowDialog();
        }
    }
    /// <summary>
    /// Interaction logic for CHelpMain.xaml
    /// </summary>
    public partial class CHelpMain : NavigationWindow
    {
        public CHelpMain()
        {
            InitializeComponent();
        }
        private void frame_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            CLogger.Log.Error(e);
            e.Handled = true;
        }
    }

}
