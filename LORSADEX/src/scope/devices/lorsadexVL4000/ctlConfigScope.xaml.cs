/*
 * Binds a configuration control to a VL4000 device. Init keeps the device and its Doppler module
 * only when the device is an mdVL4000. It then queues the focus and data-context setup to run
 * later on the dispatcher.
 */
using lorsadex.data.scope.wave;
using System.Windows;

namespace lorsadex.scope.devices.lorsadexVL4000
{
    /// <summary>
    /// Interaction logic for ctlConfigScope.xaml
    /// </summary>
    public partial class ctlConfigScope : System.Windows.Controls.UserControl, IctlConfigScope
    {
        public IModDoppler ModDoppler { get; set; }

		public IMedDevice medDevice { get; set; }
        public ctlConfigScope()
        {
            
            InitializeComponent();
        }

        public void Init(IMedDevice medDevice)
        {
            // A device of any other type leaves medDevice null, so ModDoppler is not set.
            this.medDevice = medDevice as mdVL4000;
            if (this.medDevice != null)
            {
                ModDoppler = CMedDevices.GetModule(eModule.Doppler, medDevice) as IModDoppler;
            }
            // Background priority runs LoadComplete after pending layout and render work. Because
            // DataContext is set to the control itself, the XAML bindings resolve against
            // ModDoppler and medDevice.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new LoadDelegate( LoadComplete ) );
        }

        private delegate void LoadDelegate();
        private void LoadComplete()
        {
            ctlSpectralNoiseFloor.Focus();
            DataContext = this;
        }
    }
}
