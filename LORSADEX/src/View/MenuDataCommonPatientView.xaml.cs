using lorsadex.ViewModel;
using System.Windows.Controls;

namespace lorsadex.View;

public partial class MenuDataCommonPatientView : UserControl
{
    public MenuDataCommonPatientView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Return ViewModel for this UserControl
    /// It type cast DataContext to the right ViewModel
    /// Set DataContext to given ViewModel
    /// </summary>
    public DataPatientVM ViewModel
    {
        // This uses the same view model type as DataPatientView and yields null for any other
        // DataContext.
        get => DataContext as DataPatientVM;
        set => DataContext = value;
    }
}
