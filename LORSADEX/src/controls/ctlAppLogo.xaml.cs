/*
 * Logo control whose hyperlink click opens the link's NavigateUri through the shell.
 */
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using System.Windows.Documents;

namespace lorsadex.controls
{
    /// <summary>
    /// Interaction logic for ctlAppLogo.xaml
    /// </summary>
    public partial class ctlAppLogo : UserControl
    {
        public ctlAppLogo()
        {
            InitializeComponent();
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            Hyperlink link = sender as Hyperlink;
            if (link != null)
            {
                // UseShellExecute lets Process.Start open a URI instead of needing an executable
                // path.
                Process.Start(new ProcessStartInfo(link.NavigateUri.ToString()) { UseShellExecute = true });
            }
        }


    }
}
