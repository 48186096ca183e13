/*
 * Device settings panel that edits the caller's config dictionary in place through a view model.
 * Init sets the Celsius or Fahrenheit radio button from the stored unit, titles the owner window
 * and initialises the embedded transport control. Save writes the selected unit back and then lets
 * the transport control save its own keys.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using lorsadex.data.scope.wave;
using lorsadex.scope;

namespace lorsadex.scope.devices.exergenLXTA
{
	/// <summary>
	/// Interaction logic for ctlConfig.xaml
	/// </summary>
	public partial class ctlConfig : UserControl, ICtlDeviceConfig
  {
    public const String configKeyTemperatureUnit = "temperatureunit";

    public ctlConfig()
    {
      InitializeComponent();
    }

    public ctlConfigVM ViewModel
    {
      get { return this.DataContext as ctlConfigVM; }
      set { this.DataContext = value; }
    }

    public void Init(System.Windows.Window Owner, IMedDevice medDeviceParent, Dictionary<string, string> config)
    {
      ViewModel = new ctlConfigVM();

      ViewModel.MedDeviceParent = medDeviceParent;
      ViewModel.Config = config;

      SetRadioTemp();

      Owner.Title = String.Format("Configure {0}", CMedDevice.ParseConfig_Name(config));

      // Of the four visibility arguments, only the third is Visible.
      ctlConfigureTransport.Init(ViewModel.MedDeviceParent, ViewModel.Config, Visibility.Collapsed, Visibility.Collapsed, Visibility.Visible, Visibility.Collapsed);
		}
    
    public void Save()
    {
      if (ViewModel.Config != null && ViewModel.Config != null)
      {
        // The radio choice is stored as "C" or "F".
        ViewModel.Config[configKeyTemperatureUnit] = (rbC.IsChecked == true) ? "C" : "F";

        ctlConfigureTransport.Save();
      }
    }


    public static eModality TemperatureUnit(Dictionary<string, string> config)
    {
      String temperatureUnit = CMedDevice.ParseConfigParam(config, configKeyTemperatureUnit, "F");

      // The stored value defaults to "F"; only an exact "C" gives Celsius, so "c" reads as
      // Fahrenheit.
      return "C".Equals(temperatureUnit) ? eModality.Celsius : eModality.Fahrenheit;
    }

    public void SetRadioTemp()
    {
      if (TemperatureUnit(ViewModel.Config) == eModality.Celsius)
      {
        rbC.IsChecked = true;
      }
      else
      {
        rbF.IsChecked = true;
      }
    }
  }

  /// <summary>
  /// Binding source whose setters raise change notifications through SetProperty.
  /// </summary>
  public class ctlConfigVM : lorsadex.data.common.CNotifyPropertyChanged
  {
    private IMedDevice medDeviceParent;
    public IMedDevice MedDeviceParent { get { return this.medDeviceParent; } set { SetProperty(ref this.medDeviceParent, value); } }

    private Dictionary<string, string> config;
    public Dictionary<string, string> Config { get { return this.config; } set { SetProperty(ref this.config, value); } }
		
	}
}
