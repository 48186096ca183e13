using System.Windows;
using System.Windows.Controls;

namespace lorsadex.scope.controls
{
    /// <summary>
    /// Interaction logic for ctlFrontPanel.xaml
    /// </summary>
    public partial class ctlFrontPanel : UserControl
    {

        public ctlFrontPanel()
        {
            // Modality radio buttons are declared in XAML; this class adds no behavior to them.
            InitializeComponent();
        }

    }
}
