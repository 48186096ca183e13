/*
 * Edits the LXTA configuration dictionary through a temperature-unit radio pair and an embedded
 * transport control. Init stores the parent device and dictionary in a new ctlConfigVM, checks the
 * radio matching the stored unit, titles the owner window and initialises ctlConfigureTransport.
 * Save later writes "C" or "F" back and lets the transport control save its own keys. Init has to
 * run first, since Save and SetRadioTemp read ViewModel.
 */
using lorsadex.scope.dialogs;
using lorsadex.data.scope.wave;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace lorsadex.scope.devices.exergenLXTA
{
    public partial class ctlConfig : UserControl, ICtlDeviceConfig
    {
        public const string configKeyTemperatureUnit = "temperatureunit";

        public ctlConfig()
        {
            InitializeComponent();
        }

        // ViewModel
        public ctlConfigVM ViewModel
        {
            get { return DataContext as ctlConfigVM; }
            set { DataContext = value; }
        }

        // ExergenLXTA.MedDevice calls this
        public void Init(Window Owner, IMedDevice medDeviceParent, Dictionary<string, string> config)
        {
            ViewModel = new ctlConfigVM();

            ViewModel.MedDeviceParent = medDeviceParent;
            ViewModel.Config = config;

            SetRadioTemp();
            Owner.Title = string.Format("Configure {0}", CMedDevice.ParseConfig_Name(config));
            this.ctlConfigureTransport.Init(ViewModel.MedDeviceParent, ViewModel.Config, Visibility.Collapsed, Visibility.Collapsed, Visibility.Visible, Visibility.Collapsed);
        }

        // mdConfigExergenLXTA caller is running this
        public void Save()
        {
            Dictionary<string, string> config = ViewModel.Config;
            if (config == null) return;
            if (ViewModel.Config == null) return;

            // Get Temperature Unit Buttons
            config[configKeyTemperatureUnit] = rbC.IsChecked == true ? "C" : "F";

            ctlConfigureTransport.Save();
        }

        /// <summary>
        /// Only the exact string "C" yields Celsius; any other value, including lower-case "c",
        /// yields Fahrenheit.
        /// </summary>
        public static eModality TemperatureUnit(Dictionary<string, string> config)
        {
            string unit = CMedDevice.ParseConfigParam(config, configKeyTemperatureUnit, "F");

            if (!"C".Equals(unit))
            {
                return eModality.TemperatureF;
            }

            return eModality.TemperatureC;
        }

        public void SetRadioTemp()
        {
            if (TemperatureUnit(ViewModel.Config) == eModality.TemperatureC)
            {
                rbC.IsChecked = true;
            }
            else
            {
                rbF.IsChecked = true;
            }
        }

    }
}
