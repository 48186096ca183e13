/*
 * Code-behind that only loads the XAML layout and holds no state or logic of its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace lorsadex.scope.controls
{
    /// <summary>
    /// Interaction logic for ctlFrontPanelMPI.xaml
    /// </summary>
    public partial class ctlFrontPanelMPI : UserControl
    {

        public ctlFrontPanelMPI()
        {
            InitializeComponent();
        }

    }
}
