/*
 * Holds the device and inflator that ctlCalibrate finds in OpenDevice. Only IsDeviceActive raises
 * change notifications through SetProperty, so bindings do not update when MedDevice or
 * ModInflator change.
 */
using lorsadex.data.scope.wave;
using lorsadex.data.common;

namespace lorsadex.scope.devices.lorsadexVL4000
{
    public class ctlCalibrateVM : CNotifyPropertyChanged
    {
        private bool isDeviceActive;

        public IMedDevice MedDevice { get; set; }
        public CModInflator ModInflator { get; set; }

        public bool IsDeviceActive
        {
            get
            {
                return this.isDeviceActive;
            }
            set
            {
                this.SetProperty(ref isDeviceActive, value);
            }
        }

        #region constructors
        public ctlCalibrateVM()
        {
        }
        #endregion

    }
}
