using System.Windows.Controls;

namespace lorsadex.controls
{
    /// <summary>
    /// Interaction logic for ctlCuffVL12.xaml
    /// </summary>
    public partial class ctlCuffVL12 : UserControl
    {
        /// <summary>
        /// This code-behind only loads the XAML.
        /// </summary>
        public ctlCuffVL12()
        {
            InitializeComponent();
        }
    }
}
