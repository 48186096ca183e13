using lorsadex.data.config;
using lorsadex.ViewModel;
using System.Windows;
using System.Windows.Controls;

namespace lorsadex.View;

/// <summary>
/// MenuDataScopeView.xaml에 대한 상호 작용 논리
/// </summary>
public partial class MenuDataScopeView : UserControl
{
    public MenuDataScopeView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Return ViewModel for this UserControl
    /// It type cast DataContext to the right ViewModel
    /// Set DataContext to given ViewModel
    /// </summary>
    public DataTestVM ViewModel
    {
        get => DataContext as DataTestVM;
        set => DataContext = value;
    }

    /// <summary>
    /// Each handler toggles its popup. The request button and the button inside the popup share one
    /// handler, so either of them closes an open popup.
    /// </summary>
    private void ButtonMarker_Click(object sender, RoutedEventArgs e)
    {
        MarkerPopup.IsOpen = !MarkerPopup.IsOpen;
    }
    private void ButtonFilter_Click(object sender, RoutedEventArgs e)
    {
        FilterPopup.IsOpen = !FilterPopup.IsOpen;
    }
    private void PVR_PresetRequest_Click(object sender, RoutedEventArgs e)
    {
        PVR_PresetPopup.IsOpen = !PVR_PresetPopup.IsOpen;
    }

    private void Pressure_PresetRequest_Click(object sender, RoutedEventArgs e)
    {
        Pressure_PresetPopup.IsOpen = !Pressure_PresetPopup.IsOpen;
    }

    /// <summary>
    /// Besides its button, the spectral popup also holds the noise floor control.
    /// </summary>
    private void ButtonSpectral_Click(object sender, RoutedEventArgs e)
    {
        SpectralPopup.IsOpen = !SpectralPopup.IsOpen;
    }
}
