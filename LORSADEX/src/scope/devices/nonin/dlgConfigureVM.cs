/*
 * Holds the parent device, the configuration dictionary and a transport summary string for
 * dlgConfigure. Replacing Config recomputes TextTransport from it. The dialog calls
 * SetTextTransport again after the transport dialog edits the same dictionary.
 */
using lorsadex.data.common;
using lorsadex.scope.dialogs;
using System.Collections.Generic;

namespace lorsadex.scope.devices.nonin
{
    public class dlgConfigureVM : CNotifyPropertyChanged
    {
        private IMedDevice medDeviceParent;
        public IMedDevice MedDeviceParent
        {
            get
            {
                return medDeviceParent;
            }
            set
            {
                SetProperty(ref medDeviceParent, value);
            }
        }

        private Dictionary<string, string> config;
        public Dictionary<string, string> Config
        {
            get
            {
                return config;
            }
            set
            {
                SetProperty(ref config, value);
                // Runs after the new dictionary is stored, since SetTextTransport reads Config.
                SetTextTransport();
            }
        }

        private string textTransport;
        public string TextTransport
        {
            get
            {
                return textTransport;
            }
            set
            {
                SetProperty(ref textTransport, value);
            }
        }

        public void SetTextTransport()
        {
            TextTransport = dlgConfigureTransport.TextTransport(Config);
        }

    }
}
