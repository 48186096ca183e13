/*
 * Holds a device's configuration dictionary and its parent and active devices for data binding.
 * Change notices come from the CNotifyPropertyChanged base through SetProperty. The device
 * information properties are read straight from MedDeviceActive. HostAudioOn reads and writes its
 * flag inside the Config dictionary through static helpers on mdVL4000.
 */
using lorsadex.data.common;
using lorsadex.data.device;
using System.Collections.Generic;

namespace lorsadex.scope.devices.lorsadexVL4000
{
    /// <summary>
    /// ctlConfigVM holds the configuration and the information of the active device.
    /// </summary>
    public class ctlConfigVM : CNotifyPropertyChanged
    {
        IMedDevice medDeviceParent;
        Dictionary<string, string> config;

        public IMedDevice MedDeviceParent
        {
            get => medDeviceParent;
            set
            {
                SetProperty( ref medDeviceParent, value );
            }
        }

        public Dictionary<string, string> Config
        {
            get => config;
            set
            {
                // SetTextTransport runs after every assignment, including one that SetProperty
                // finds unchanged.
                SetProperty( ref config, value );
                SetTextTransport();
            }
        }

        string textTransport;
        public string TextTransport
        {
            get => textTransport;
            set
            {
                SetProperty( ref textTransport, value );
            }
        }

        public void SetTextTransport()
        {
        }

        IMedDevice medDeviceActive;
        public IMedDevice MedDeviceActive
        {
            get => medDeviceActive;
            set
            {
                SetProperty( ref medDeviceActive, value );
            }
        }

        /// <summary>
        /// Computed on each read; with no active device this yields an empty string instead of
        /// null. DeviceVersion and DeviceSerial work the same way.
        /// </summary>
        public string DeviceModel
        {
            get => MedDeviceActive?.Model ?? string.Empty;
        }

        public string DeviceVersion
        {
            get => MedDeviceActive?.Version ?? string.Empty;
        }

        public string DeviceSerial
        {
            get => MedDeviceActive?.Serial ?? string.Empty;
        }

        /// <summary>
        /// False both when there is no active device and when the device reports that it is
        /// inactive.
        /// </summary>
        public bool IsDeviceActive { get => ( ( MedDeviceActive != null ) && MedDeviceActive.IsActive ); }

        public bool HostAudioOn
        {
            // No separate field backs this value: getter and setter both go through the shared
            // config dictionary, so a change appears in Config at once. The value is stored as the
            // text from bool.ToString.
            get => mdVL4000.ParseHostAudioOn( config );
            set => mdVL4000.SetHostAudioOn( config, value.ToString() );
        }

        public string DopRomHi { get; set; }

        public string DopRomLo { get; set; }

    }

}
