using System;
using System.Windows;

namespace lorsadex.dialogs
{
    public partial class dlgAbout : Window
    {
        public dlgAbout()
        {
            InitializeComponent();
            // Title and version label both come from CGlobalsLORSADEX.
            Title = CGlobalsLORSADEX.AppName;
            Version.Content = CGlobalsLORSADEX.AppVersion;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }
    }
} // end namespace
