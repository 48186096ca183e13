using System.Windows.Controls;

namespace lorsadex.help
{
    /// <summary>
    /// Interaction logic for contacts.xaml
    /// </summary>
    public partial class contact : Page
    {
        public contact()
        {
            // Loads the markup in contacts.xaml, whose x:Class names this class.
            InitializeComponent();
        }
    }
}
