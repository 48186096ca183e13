/*
 * Holds the parent device, the config dictionary and a one-line transport summary for the Nonin
 * configure dialog; assigning Config recomputes the summary.
 */
using System.Collections.Generic;
using lorsadex.data.common;

namespace lorsadex.scope.devices.nonin
{
    public class dlgConfigureVM : CNotifyPropertyChanged
    {
        #region properties

        private IMedDevice medDeviceParent;
        public IMedDevice MedDeviceParent
        {
            get { return medDeviceParent; }
            set { SetProperty(ref medDeviceParent, value, nameof(MedDeviceParent)); }
        }
        private Dictionary<string, string> config;
        public Dictionary<string, string> Config
        {
            get { return config; }
            // Only replacing the dictionary refreshes the text; edits inside it need an explicit
            // SetTextTransport call.
            set { SetProperty(ref config, value, nameof(Config)); SetTextTransport(); }
        }

        private string textTransport;
        public string TextTransport
        {
            get { return textTransport; }
            set { SetProperty(ref textTransport, value, nameof(TextTransport)); }
        }

        #endregion

        #region public methods

        public void SetTextTransport()
        {
            TextTransport = dialogs.dlgConfigureTransport.TextTransport(Config);
        }

        #endregion
    }
}
