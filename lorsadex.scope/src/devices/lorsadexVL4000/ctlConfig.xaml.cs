/*
 * Configuration dialog content for this device. Init copies the loaded device's Doppler ROM values
 * into the config dictionary, opens the calibration panel on the parent device and titles the
 * owner window. Save writes the inflator calibration into the same dictionary, so Init must run
 * before Save, which reads ViewModel.Config.
 */
using System.Windows.Controls;
using System.Windows;
using System.Collections.Generic;
using lorsadex.data.scope.wave;

namespace lorsadex.scope.devices.lorsadexVL4000
{
    /// <summary>
    /// Interaction logic for ctlConfig.xaml
    /// </summary>
    public partial class ctlConfig : UserControl, ICtlDeviceConfig
    {
        #region constructors
        public ctlConfig()
        {
            InitializeComponent();
        }
        public ctlConfigVM ViewModel 
        {
            get
            {
                return this.DataContext as ctlConfigVM;
            }
            set
            {
                this.DataContext = value;
            }
        }
        #endregion

        #region ICtlDeviceConfig
        /// <summary>
        /// Config is the caller's own dictionary, so assigning DopRomHi and DopRomLo writes those
        /// entries straight into it. When no device is loaded, or it has no CModuleDoppler, the
        /// existing entries stay.
        /// </summary>
        public void Init(Window Owner, IMedDevice medDeviceParent, Dictionary<string, string> config)
        {
            this.ViewModel                  = new ctlConfigVM();
            this.ViewModel.MedDeviceParent  = medDeviceParent;
            this.ViewModel.Config           = config;
            this.ViewModel.MedDeviceActive  = CMedDevices.GetLoadedMedDevice(typeof(mdVL4000));

            CModuleDoppler modDoppler = ViewModel.MedDeviceActive==null ? null : CMedDevices.GetModule(eModule._33D, ViewModel.MedDeviceActive) as CModuleDoppler;
            if (modDoppler != null)
            {
                ViewModel.DopRomHi = modDoppler.DopRomHi;
                ViewModel.DopRomLo = modDoppler.DopRomLo;
            }

            this.ctlCalibrate.OpenDevice(medDeviceParent);

            Owner.Title = string.Format("Configure {0}", CMedDevice.ParseConfig_Name(config));
        }

        /// <summary>
        /// Stores calibration only when the inflator reports it is calibrated and both key and data
        /// are non-blank; otherwise Config is left unchanged.
        /// </summary>
        public void Save()
        {
            if (ViewModel.Config != null)
            {
                if (this.ctlCalibrate?.ViewModel?.ModInflator?.Calibrated() == true)
                {
                    var modInflator = this.ctlCalibrate?.ViewModel?.ModInflator;
                    var key = modInflator?.CalConfigKey();
                    var data = modInflator?.SaveCalSaved();
                    if (!string.IsNullOrWhiteSpace(key) && !string.IsNullOrWhiteSpace(data))
                    {   // key/data can vary with device, username, or firmware request
                        ViewModel.Config[key] = data;

                        // NOTE: clearing this fixed a race-event bug which appeared in looping tests... see: "e save" debug
                        if(modInflator?.ModInflatorVM!=null)
                            modInflator.ModInflatorVM.Cal0 = null;
                    }
                }
            }
        }
        #endregion
    }
}
