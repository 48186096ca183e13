/*
 * View model for ctlConfig that exposes the Doppler ROM values kept in Config and checks them
 * against the active device. DopRomHi and DopRomLo read and write entries of the Config dictionary
 * directly instead of keeping their own copies.
 */
using System.Collections.Generic;
using lorsadex.data.scope.wave;
using lorsadex.data.common;

namespace lorsadex.scope.devices.lorsadexVL4000
{
    public class ctlConfigVM : CNotifyPropertyChanged
    {
        public IMedDevice MedDeviceParent { get; set; }
        public IMedDevice MedDeviceActive { get; set; }
        public Dictionary<string, string> Config { get; set; }

        /// <summary>
        /// True only when the active device has a Doppler module and both stored strings equal its
        /// current values. A missing entry reads as null and fails unless the module's value is
        /// also null.
        /// </summary>
        public bool CalConfigValidForDevice
        {
            get
            {
                CModuleDoppler modDoppler = MedDeviceActive==null ? null : CMedDevices.GetModule(eModule._33D, MedDeviceActive) as CModuleDoppler;
                return modDoppler == null ? false : DopRomHi == modDoppler.DopRomHi && DopRomLo == modDoppler.DopRomLo;
            }
        }

        public string DopRomHi
        {
            get
            {
                string key = ConfigUtils.Badge_GetDopCrcHiKey();
                // A missing value reads as null. Config has to be set before this getter is used.
                return Config.TryGetValue(key, out key) ? key : null;
            }
            set
            {
                Config[ConfigUtils.Badge_GetDopCrcHiKey()] = value;
            }
        }
        /// <summary>
        /// Same lookup and write as DopRomHi, under the low key.
        /// </summary>
        public string DopRomLo
        {
            get
            {
                string key = ConfigUtils.Badge_GetDopCrcLoKey();
                return Config.TryGetValue(key, out key) ? key : null;
            }
            set
            {
                Config[ConfigUtils.Badge_GetDopCrcLoKey()] = value;
            }
        }
        #region constructors
        public ctlConfigVM()
        {

        }
        #endregion
    }
}
