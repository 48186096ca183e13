/*
 * Color settings tab bound to the global CConfigAppColor; the two reset buttons call the matching
 * theme reset on that view model.
 */
using System.Windows;
using System.Windows.Controls;
using lorsadex.data.config;

namespace lorsadex.controls
{
    /// <summary>
    /// Interaction logic for ctlTabConfigColors.xaml
    /// </summary>
    public partial class ctlTabConfigColors : UserControl
    {
        public ctlTabConfigColors()
        {
            InitializeComponent();
            Init();
        }

        //------------------
        public CConfigAppColor ViewModel
        {
            get { return this.DataContext as CConfigAppColor; }
            set { this.DataContext = value; }
        }


        private void Init()
        {
            // Read once at construction; if settings are not loaded yet, ViewModel stays null
            // until it is assigned again.
            this.ViewModel = CGlobalsLORSADEX.ConfigSettings?.ConfigAppColor;
        }


        private void btnResetThemeTan_Click(object sender, RoutedEventArgs e)
        {
            // The click is marked handled so it does not bubble to parent handlers.
            e.Handled = true;
            this.ViewModel.ResetThemeTan();
        }
        private void btnResetThemeBlue_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            this.ViewModel.ResetThemeBlue();
        }
    }
}
