/*
 * A configuration window that edits a device's config dictionary in place. Init attaches the view
 * model and checks the radio button for the stored temperature unit. OK writes the chosen unit
 * back into that same dictionary. Default copies the device defaults into it and rebinds, and
 * Transport opens a transport dialog on the same dictionary, then refreshes the summary text.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using lorsadex.data.common;
using lorsadex.data.scope.wave;
using lorsadex.scope.controls;
using lorsadex.scope.devices.exergenLXTA;
using drabetia.share.utils;

namespace lorsadex.scope.devices.exergenLXTA 
{   
    /// <summary>
    /// Interaction logic for dlgConfigure.xaml
    /// </summary>
    [Obsolete]
    public partial class dlgConfigure : Window, ICtlDeviceConfig
    {
        public const string configKeyTemperatureUnit = "temperatureunit";

        #region properties

        public dlgConfigureVM ViewModel 
        {
            get {   return DataContext as dlgConfigureVM;   }
            set {   DataContext = value;    }
        }
        /// <summary>
        /// "F" is passed as the default. Only the exact string "C" gives TEMPERATURE; any other
        /// value, including lowercase "c", gives Fahrenheit.
        /// </summary>
        public static eModality TemperatureUnit( Dictionary<string,string> config )
        {
		    string temperatureUnit = CMedDevice.ParseConfigParam( config, configKeyTemperatureUnit, "F" );
		    if ( ("C".Equals(temperatureUnit)) ) return eModality.TEMPERATURE;
		    return eModality.TEMPERATURE_FAHRENHEIT;            
        }
        #endregion

        #region construstors

        public dlgConfigure()
        {
            InitializeComponent();
        }
        #endregion

        #region methods

        /// <summary>
        /// Must run before the buttons are used, since every handler reads ViewModel. The
        /// dictionary is stored by reference, so later edits reach the caller's config.
        /// </summary>
        public void Init( Window Owner, IMedDevice medDeviceParent, Dictionary<string, string> config )
        {
            ViewModel = new dlgConfigureVM();
            this.Owner = Owner;
            ViewModel.MedDeviceParent = medDeviceParent;
            ViewModel.Config = config;
            Title = String.Format("Configure {0}", CMedDevice.ParseConfig_Name(ViewModel.Config));
            if (TemperatureUnit(ViewModel.Config) == eModality.TEMPERATURE)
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
        private string ParseConfigDefault( string param )
        {
            return CMedDevice.ParseConfigParam( ViewModel.Config, param, "" );
        }
        #endregion

        #region events

        private void Window_Loaded( object sender, RoutedEventArgs e )
        {
            SetFocus();
        }
        private void SetFocus()
        {
            btnCancel.Focus();
        }
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Without a config, nothing is written, but the dialog still closes with a true
            // result.
            if ( ViewModel.Config != null ) ViewModel.Config[configKeyTemperatureUnit] = rbC.IsChecked == true ? "C" : "F";
            DialogResult = true;
        }
        private void btnDefault_Click( object sender, RoutedEventArgs e )
        {
            if ( ViewModel.MedDeviceParent != null )
            {
                CMedDevice.CopyConfig( ViewModel.MedDeviceParent.ConfigDefault(), ViewModel.Config );
                dlgConfigureVM vm = ViewModel;
                // Clearing and restoring the DataContext makes the bindings re-read the defaults
                // that were just copied in.
                ViewModel = null;
                ViewModel = vm;                
            }
        }
        private void btnTransport_Click(object sender, RoutedEventArgs e)
        {
            lorsadex.scope.dialogs.dlgConfigureTransport dlgT = new lorsadex.scope.dialogs.dlgConfigureTransport();
            dlgT.Owner = this;
            dlgT.Init(ViewModel.MedDeviceParent, ViewModel.Config, Visibility.Visible, Visibility.Collapsed, Visibility.Collapsed, Visibility.Collapsed);
            dlgT.ShowDialog();
            // The transport dialog edits the same dictionary, so the summary is rebuilt
            // afterwards.
            ViewModel.SetTextTransport();
        }
        #endregion        
    }
}
