using lorsadex.ViewModel;
using System.Windows.Controls;

namespace lorsadex.View
{
    /// <summary>
    /// MenuDataCommonPhotoView.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class MenuDataCommonPhotoView : UserControl
    {
        public MenuDataCommonPhotoView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// ViewModel에 액세스하기 위한 DataContext 캐스팅
        /// </summary>
        public DataPhotoVM ViewModel
        {
            // Yields null when DataContext is not a DataPhotoVM, so check before use.
            get => DataContext as DataPhotoVM;
            set => DataContext = value;
        }
    }
}
