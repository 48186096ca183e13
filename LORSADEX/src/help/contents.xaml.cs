using System.Windows.Controls;
namespace lorsadex.help
{
    /// <summary>
    /// Interaction logic for contents.xaml
    /// </summary>
    public partial class contents : Page
    {
        public contents()
        {
            // Loads the markup in contents.xaml, whose x:Class names this class.
            InitializeComponent();
        }
    }
}
