using lorsadex.data.config;
using lorsadex.ViewModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace lorsadex.View;

/// <summary>
/// Interaction logic for DataTestView.xaml
/// </summary>
public partial class DataTestView : UserControl
{
    public DataTestView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Return ViewModel for this UserControl
    /// It type cast DataContext to the right ViewModel
    /// Set DataContext to given ViewModel
    public DataTestVM ViewModel
    {
        get => DataContext as DataTestVM;
        set => DataContext = value;
    }

    #region Events

    private void View_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        // Space runs SmartCommand only when it can execute. Handling the key first keeps the
        // focused control from also acting on it.
        if (e.Key == Key.Space && ViewModel.SmartCommand.CanExecute)
        {
            e.Handled = true;
            ViewModel.SmartCommand.OnExecute.Invoke(null);
        }
    }

    #endregion
}
