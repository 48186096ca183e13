using System.Windows;

namespace lorsadex.dialogs {
    /// <summary>
    /// Interaction logic for dlgNew.xaml
    /// </summary>
    public partial class dlgNew : Window {
        /// <summary>
        /// Only loads its XAML; no Init or view model is set here.
        /// </summary>
        public dlgNew() {
            InitializeComponent();
        }
    }
}
