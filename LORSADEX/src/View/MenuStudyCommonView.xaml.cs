using lorsadex.data.config;
using lorsadex.ViewModel;
using System.Windows.Controls;

namespace lorsadex.View
{
    /// <summary>
    /// MenuStudyCommonView.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class MenuStudyCommonView : UserControl
    {
        public MenuStudyCommonView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// ViewModel에 액세스하기 위한 DataContext 캐스팅
        /// </summary>
        public MenuStudyCommonVM ViewModel
        {
            // Yields null when DataContext is not a MenuStudyCommonVM, so check before use.
            get => DataContext as MenuStudyCommonVM;
            set => DataContext = value;
        }
    }
}
