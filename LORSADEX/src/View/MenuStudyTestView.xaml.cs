using lorsadex.ViewModel;
using System.Windows.Controls;

namespace lorsadex.View
{
    /// <summary>
    /// MenuStudyTestView.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class MenuStudyTestView : UserControl
    {
        public MenuStudyTestView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// ViewModel에 액세스하기 위한 DataContext 캐스팅
        /// </summary>
        public MenuStudyTestVM ViewModel
        {
            // Yields null when DataContext is not a MenuStudyTestVM.
            get => DataContext as MenuStudyTestVM;
            set => DataContext = value;
        }
    }
}
