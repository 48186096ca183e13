/*
 * Holds the parent device and the configuration dictionary that ctlConfig edits, assigning each
 * through the base SetProperty helper.
 */
using lorsadex.data.common;
using lorsadex.scope;
using System.Collections.Generic;

namespace lorsadex.scope.devices.exergenLXTA
{
    public class ctlConfigVM : CNotifyPropertyChanged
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

        /// <summary>
        /// ctlConfig.Save writes the temperature unit key into the dictionary held here.
        /// </summary>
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
            }
        }
    }
}
