using lorsadex.ViewModel;
using System.Windows;
using System.Windows.Controls;

namespace lorsadex.View;

/// <summary>
/// MenuDataCommonView.xaml에 대한 상호 작용 논리
/// </summary>
public partial class MenuDataCommonView : UserControl
{
    public MenuDataCommonView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// ViewModel에 액세스하기 위한 DataContext 캐스팅
    /// </summary>
    public DataVM ViewModel
    {
        // Yields null when DataContext is not a DataVM.
        get => DataContext as DataVM;
        set => DataContext = value;
    }
}
