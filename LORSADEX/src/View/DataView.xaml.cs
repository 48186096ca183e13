using lorsadex.ViewModel;
using System.Windows.Controls;

namespace lorsadex.View;

/// <summary>
/// DataView.xaml에 대한 상호 작용 논리
/// </summary>
public partial class DataView : UserControl
{
    public DataView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Return ViewModel for this UserControl
    /// It type cast DataContext to the right ViewModel
    /// Set DataContext to given ViewModel
    public DataVM ViewModel
    {
        // Yields null when DataContext is not a DataVM.
        get => DataContext as DataVM;
        set => DataContext = value;
    }
}
