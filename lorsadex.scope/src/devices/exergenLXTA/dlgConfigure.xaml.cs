/*
 * Settings dialog window that edits the caller's config dictionary in place. Init sets the Celsius
 * or Fahrenheit radio button and the title. OK writes the unit and closes the dialog with a true
 * result. Default copies the device defaults into the same dictionary and rebinds. Transport opens
 * a modal transport dialog and then refreshes the summary text.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using lorsadex.scope.dialogs;
using lorsadex.data.scope.wave;

namespace lorsadex.scope.devices.exergenLXTA
{
  [Obsolete]
  /// <summary>
  /// Interaction logic for dlgConfigure.xaml
  /// </summary>
  public partial class dlgConfigure : Window, ICtlDeviceConfig
  {
    public const String configKeyTemperatureUnit = "temperatureunit";

    public dlgConfigure()
    {
      InitializeComponent();
    }

    public dlgConfigureVM ViewModel
    {
      get { return this.DataContext as dlgConfigureVM; }
      set { this.DataContext = value; }
    }

    public static eModality TemperatureUnit(Dictionary<string, string> config)
    {
      // The stored value defaults to "F"; any value other than an exact "C" gives Fahrenheit.
      String temperatureUnit = CMedDevice.ParseConfigParam(config, configKeyTemperatureUnit, "F");

      return "C".Equals(temperatureUnit) ? eModality.Celsius : eModality.Fahrenheit;
    }

    public void Init(System.Windows.Window Owner, IMedDevice medDeviceParent, Dictionary<string, string> config)
    {
      ViewModel = new dlgConfigureVM();

      this.Owner = Owner;

      ViewModel.MedDeviceParent = medDeviceParent;
      ViewModel.Config = config;

      this.Title = String.Format("Configure {0}", CMedDevice.ParseConfig_Name(ViewModel.Config));

      if (TemperatureUnit(ViewModel.Config) == eModality.Celsius)
      {
        rbC.IsChecked = true;
      }
      else
      {
        rbF.IsChecked = true;
      }
    }

    public void Save()
    {
      Dictionary<string, string> config = ViewModel.Config;
    }

    private string ParseConfigDefault(string param)
    {
      return CMedDevice.ParseConfigParam(ViewModel.Config, param, "");
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      // Focus starts on Cancel, so Enter does not confirm by accident.
      SetFocus();
    }

    private void SetFocus()
    {
      this.btnCancel.Focus();
    }

    /// <summary>
    /// Event handler.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void btnOK_Click(object sender, RoutedEventArgs e)
    {
      if (ViewModel.Config != null)
      {
        ViewModel.Config[configKeyTemperatureUnit] = (rbC.IsChecked == true) ? "C" : "F";
      }

      // Setting DialogResult closes a window shown with ShowDialog.
      this.DialogResult = true;
    }

    /// <summary>
    /// Event handler.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void btnDefault_Click(object sender, RoutedEventArgs e)
    {
      if (ViewModel.MedDeviceParent != null)
      {
        // The defaults overwrite matching keys in the same dictionary instance, so the view model
        // still holds the edited dictionary.
        CMedDevice.CopyConfig(ViewModel.MedDeviceParent.ConfigDefault(), ViewModel.Config);
        dlgConfigureVM r = ViewModel;
        // Clearing and restoring DataContext makes every binding re-read values that changed
        // inside the dictionary.
        ViewModel = null;
        ViewModel = r;
      }
    }

    /// <summary>
    /// Event handler.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void btnTransport_Click(object sender, RoutedEventArgs e)
    {
      dlgConfigureTransport newDlg = new dlgConfigureTransport();
      newDlg.Owner = this;

      newDlg.Init(ViewModel.MedDeviceParent, ViewModel.Config, Visibility.Visible, Visibility.Collapsed, Visibility.Collapsed, Visibility.Collapsed);

      newDlg.ShowDialog();
      // The transport dialog edits the shared dictionary, so the summary is recomputed after it
      // closes.
      ViewModel.SetTextTransport();
    }
  }

  public class dlgConfigureVM : lorsadex.data.common.CNotifyPropertyChanged
  {
    private IMedDevice medDeviceParent;
    public IMedDevice MedDeviceParent { get { return this.medDeviceParent; } set { SetProperty(ref this.medDeviceParent, value); } }

    private Dictionary<string, string> config;
    /// <summary>
    /// Assigning a new dictionary also recomputes the transport summary.
    /// </summary>
    public Dictionary<string, string> Config { get { return this.config; } set { SetProperty(ref this.config, value); SetTextTransport(); } }

    private String textTransport;
    public String TextTransport { get { return this.textTransport; } set { SetProperty(ref this.textTransport, value, "TextTransport"); } }

    public void SetTextTransport()
    {
      TextTransport = dlgConfigureTransport.TextTransport(Config);
    }
  }
}
