using lorsadex.ViewModel;
using System.Windows.Controls;

namespace lorsadex.View
{
    /// <summary>
    /// MenuDataCommonTestView.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class MenuDataCommonTestView : UserControl
    {
        public MenuDataCommonTestView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// ViewModel에 액세스하기 위한 DataContext 캐스팅
        /// </summary>
        public DataTestVM ViewModel
        {
            // Yields null when DataContext is not a DataTestVM, so check before use.
            get => DataContext as DataTestVM;
            set => DataContext = value;
        }
    }
}
