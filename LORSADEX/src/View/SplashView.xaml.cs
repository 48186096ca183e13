/*
 * Splash control bound to itself. It sets HideAppCount to Collapsed when
 * App.WaitAppInstanceCount() returns true at construction, and to Visible otherwise. Its exit
 * button calls App.Close.
 */
using System.Windows.Controls;
using System.Windows;

namespace lorsadex.View
{
    /// <summary>
    /// Interaction logic for SplashView.xaml
    /// </summary>
    public partial class SplashView : UserControl
    {
        public SplashView()
        {
            InitializeComponent();
            this.HideAppCount = App.WaitAppInstanceCount()  ? Visibility.Collapsed : Visibility.Visible;
            this.DataContext = this;
        }
        public Visibility HideAppCount
        {
            get; private set;
        }
        
        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            App.Close();
        }
    }
}
