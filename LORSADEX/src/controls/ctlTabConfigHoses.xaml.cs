/*
 * Hosts the hoses settings tab; ViewModel casts DataContext to ctlTabConfigScopeVM, giving null
 * when DataContext holds any other type.
 */
using System.Windows.Controls;

namespace lorsadex.controls
{
    /// <summary>
    /// Interaction logic for ctlTabConfigHoses.xaml
    /// </summary>
    public partial class ctlTabConfigHoses : UserControl
    {
        public ctlTabConfigHoses()
        {
            InitializeComponent();
        }

        public ctlTabConfigScopeVM ViewModel
        {
            get { return (DataContext) as ctlTabConfigScopeVM; }
            set { DataContext = value; }
        }
    }
}
