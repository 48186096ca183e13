/*
 * A bindable view model that holds the parent device, the config dictionary and a transport
 * summary string, which is rebuilt from the config.
 */
using System.Collections.Generic;
using lorsadex.data.common;
using lorsadex.scope;
using lorsadex.scope.controls;



namespace lorsadex.scope.devices.exergenLXTA 
{   
    public class dlgConfigureVM : CNotifyPropertyChanged
    {
        #region properties
        private IMedDevice medDeviceParent;
        public IMedDevice MedDeviceParent
        {
            get { return medDeviceParent; }
            set
            {
                SetProperty(ref medDeviceParent, value);
            }
        }
        private Dictionary<string, string> config;
        public Dictionary<string, string> Config
        {
            get { return config; }
            set
            {
                // The summary is recomputed every time Config is assigned, right after the
                // property is set.
                SetProperty(ref config, value);
                SetTextTransport();
            }
        }
        private string textTransport;
        public string TextTransport
        {
            get { return textTransport; }
            set
            {
                SetProperty(ref textTransport, value);
            }
        }
        #endregion

        #region methods

        /// <summary>
        /// The dialog also calls this after the transport settings are edited.
        /// </summary>
        public void SetTextTransport()
        {
            TextTransport = lorsadex.scope.dialogs.dlgConfigureTransport.TextTransport(Config);
        }
        #endregion

    }
}
