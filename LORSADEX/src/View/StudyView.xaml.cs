using lorsadex.ViewModel;
using System.Windows.Controls;

namespace lorsadex.View;

/// <summary>
/// Study screen: hosts the main menu, the study menus and the startup check messages of StudyVM.
/// </summary>
public partial class StudyView : UserControl
{
    public StudyView()
    {
        InitializeComponent();
    }

    public StudyVM ViewModel
    {
        get => DataContext as StudyVM;
        set => DataContext = value;
    }
}
