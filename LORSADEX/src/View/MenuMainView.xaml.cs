/*
 * Code-behind for the main menu control. It exposes DataContext as a MenuMainVM and gives default
 * focus to btnOldStudies when cmdOldStudies can execute, otherwise to btnService.
 */
using System.Windows.Controls;

namespace lorsadex.View;

public partial class MenuMainView : UserControl
{
    #region Initialization

    public MenuMainView()
    {
        InitializeComponent();
    }
    #endregion

    #region Properties

    public ViewModel.MenuMainVM ViewModel
    {
        get => DataContext as ViewModel.MenuMainVM;
        set => DataContext = value;
    }

    #endregion

    public void SetDefaultFocus()
    {
        if (ViewModel.cmdOldStudies.CanExecute)
        {
            btnOldStudies.Focus();
        }
        else
        {
            btnService.Focus();
        }
    }
}
