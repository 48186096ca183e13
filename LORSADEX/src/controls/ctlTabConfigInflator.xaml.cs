/*
 * Hosts the inflator settings tab, whose bindings resolve against a ctlTabConfigScopeVM held in
 * DataContext.
 */
using System.Windows;
using System.Windows.Controls;


using lorsadex.data;

namespace lorsadex.controls
{
    /// <summary>
    /// Interaction logic for ctlTabConfigInflator.xaml
    /// </summary>
    public partial class ctlTabConfigInflator : UserControl
    {
        public ctlTabConfigInflator()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Setting this replaces DataContext; reading gives null unless DataContext is a
        /// ctlTabConfigScopeVM.
        /// </summary>
        public ctlTabConfigScopeVM ViewModel
        {
            get { return (DataContext) as ctlTabConfigScopeVM; }
            set { DataContext = value; }
        }

        private void btnReset_Click(object sender, RoutedEventArgs e)
        {
        }
    }
}
