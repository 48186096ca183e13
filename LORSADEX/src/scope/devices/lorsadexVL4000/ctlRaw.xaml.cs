/*
 * Shows and drives the low-level DAC, ADC and port signals of a VL4000 raw module. OpenDevice
 * stores the device in a ctlRawVM, and SetModule subscribes to the module's data-enqueued event.
 * Each event is moved onto the UI thread, where the view model is refreshed from the device, its
 * Doppler module and its raw module. A button copies the device's current outputs into the view
 * model's output properties, and a hex filter limits what can be typed.
 */
using drabetia.share.utils;
using lorsadex.data.scope.wave;
using System;
using System.Printing;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace lorsadex.scope.devices.lorsadexVL4000
{
    /// <summary>
    /// ctlRaw provides display and control of low-level signals between the VL4200 and the USB device.
    /// This tool provides control of signals not exposed to the nVoy.
    /// The underlying bit-level hardware functions would not conventionally be controlled by the user.
    /// The configuration of the DOP ROM hi and lo bits are displayed for information only.
    /// </summary>
    public partial class ctlRaw : System.Windows.Controls.UserControl, ICtlRaw
    {
        /// <summary>
        /// The raw module currently subscribed to. It is null when no device is open, and the
        /// refresh does nothing while it is null. The values themselves are read through
        /// ViewModel.modRaw.
        /// </summary>
        IModRaw Module;

        /// <summary>
        /// Static target, so that BeginInvoke can pass the control in as its only argument.
        /// </summary>
        delegateEventHandler delegateCallback = EventHandler;
        public delegate void delegateEventHandler( ctlRaw This );

        public ctlRaw()
        {
            InitializeComponent();
            // The view model is created here, so ViewModel is non-null from construction on, as
            // long as DataContext is not replaced.
            Init();
        }

        public ctlRawVM ViewModel
        {
            // Returns null if DataContext holds anything other than a ctlRawVM.
            get { return DataContext as ctlRawVM; }
            set { DataContext = value; }
        }

        public void Init()
        {
            ViewModel = new ctlRawVM();
            ViewModel.InitDefaults();
        }

        /// <summary>
        /// Module events can arrive on a worker thread. Off the UI thread the refresh is queued
        /// asynchronously with BeginInvoke; on the UI thread it runs at once.
        /// </summary>
        public void EventHandler( object sender, EventArgs e )
        {
            if ( ! Dispatcher.Thread.Equals(Thread.CurrentThread) )
            {
                Dispatcher.BeginInvoke( delegateCallback, new object[] { this } );
            }
            else
            {
                EventHandler( this );
            }
        }

        static void EventHandler( ctlRaw This ) { This.EventHandler(); }
        void EventHandler()
        {
            // Each section below is skipped when its source is null, so an open device without a
            // Doppler module still shows its raw signals.
            if ( Module != null )
            {
                mdVL4000 medDevice = ViewModel.medDevice;
                if ( medDevice != null )
                {
                    ViewModel.DeviceVersion = medDevice.Version;
                    ViewModel.DeviceModel = medDevice.Model;
                    ViewModel.DeviceSerial = medDevice.Serial;
                    ViewModel.ErrorCountPacketSequence = medDevice.ErrorCountPacketSequence;
                }

                CModuleDoppler modDop = ViewModel.modDop;

                if ( modDop != null )
                {
                    ViewModel.DopRomHi = modDop.DopRomHi;
                    ViewModel.DopRomLo = modDop.DopRomLo;
                }

                // The ext and CPU DAC and ADC channels are read at indices 0 to 3. Only CPU ports
                // 0 and 1 are read.
                CModuleRaw modRaw = ViewModel.modRaw;

                if ( modRaw != null )
                { 
                    ViewModel.AdcClock = modRaw.ClockGet();

                    ViewModel.Dac0_In = modRaw.DacExtGet( 0 );
                    ViewModel.Dac1_In = modRaw.DacExtGet( 1 );
                    ViewModel.Dac2_In = modRaw.DacExtGet( 2 );
                    ViewModel.Dac3_In = modRaw.DacExtGet( 3 );

                    ViewModel.DacCpu0_In = modRaw.DacCpuGet( 0 );
                    ViewModel.DacCpu1_In = modRaw.DacCpuGet( 1 );
                    ViewModel.DacCpu2_In = modRaw.DacCpuGet( 2 );
                    ViewModel.DacCpu3_In = modRaw.DacCpuGet( 3 );

                    ViewModel.AdcExt0 = modRaw.AdcExtGet( 0 );
                    ViewModel.AdcExt1 = modRaw.AdcExtGet( 1 );
                    ViewModel.AdcExt2 = modRaw.AdcExtGet( 2 );
                    ViewModel.AdcExt3 = modRaw.AdcExtGet( 3 );

                    ViewModel.AdcCpu0 = modRaw.AdcCpuGet( 0 );
                    ViewModel.AdcCpu1 = modRaw.AdcCpuGet( 1 );
                    ViewModel.AdcCpu2 = modRaw.AdcCpuGet( 2 );
                    ViewModel.AdcCpu3 = modRaw.AdcCpuGet( 3 );

                    ViewModel.AdcCpuV0 = modRaw.AdcCpuGetVoltage( 0 );
                    ViewModel.AdcCpuV1 = modRaw.AdcCpuGetVoltage( 1 );
                    ViewModel.AdcCpuV2 = modRaw.AdcCpuGetVoltage( 2 );
                    ViewModel.AdcCpuV3 = modRaw.AdcCpuGetVoltage( 3 );

                    ViewModel.PortExt0_In = modRaw.PortGetExt_In( 0 );
                    ViewModel.PortExt1_In = modRaw.PortGetExt_In( 1 );
                    ViewModel.PortExt2_In = modRaw.PortGetExt_In( 2 );
                    ViewModel.PortExt3_In = modRaw.PortGetExt_In( 3 );

                    ViewModel.PortCpu0_In = modRaw.PortGetCpu_In( 0 );
                    ViewModel.PortCpu1_In = modRaw.PortGetCpu_In( 1 );
                }
            }
        }

        /// <summary>
        /// The old module is detached before the new one is attached, so events from only one
        /// module refresh the control.
        /// </summary>
        public void SetModule( IModRaw Module )
        {
            if ( this.Module != null )
            {
                this.Module.EventDelDataEnqueued( new System.EventHandler( EventHandler ) );
            }
            this.Module = Module;
            if ( this.Module != null )
            {
                this.Module.EventAddDataEnqueued( new System.EventHandler( EventHandler ) );
                // Immediate refresh, so values appear without waiting for the first data event.
                EventHandler();
            }
        }

        public void OpenDevice( IMedDevice medDevice )
        {
            try
            {
                // Any other device type stores null here, which makes modRaw null and so
                // SetModule(null) follows.
                ViewModel.medDevice = medDevice as mdVL4000;
                CLogger.Log.Debug("Power on Raw VL4000");
            }
            catch ( Exception e )
            {
                CLogger.Log.Error( e );
                this.CloseDevice();
            }

            // This runs after the catch as well, with whatever modRaw the view model now resolves.
            SetModule( ViewModel.modRaw );
        }

        public void CloseDevice()
        {
            // Only unsubscribes: the view model keeps its device and its last values.
            SetModule( null );
        }

        private void Window_Loaded( object sender, RoutedEventArgs e )
        {
        }

        /// <summary>
        /// First reads the device's current DAC and port values into the _In properties, then calls
        /// SetEqualToDevice, then copies each _In into its output property. Each output setter
        /// writes to the hardware again. The port readbacks are bytes, so flags 0x100 and 0x200 are
        /// clear and a plain port set follows. For example, PortExt0_In 0x5A gives PortSetExt(0,
        /// 0x5A).
        /// </summary>
        private void btnSetEqualToDevice_Click( object sender, RoutedEventArgs e )
        {
            CModuleRaw modRaw = ViewModel.modRaw;

            if ( modRaw != null )
            {
                ViewModel.DacCpu0_In = modRaw.DacCpuGet( 0 );
                ViewModel.DacCpu1_In = modRaw.DacCpuGet( 1 );
                ViewModel.DacCpu2_In = modRaw.DacCpuGet( 2 );
                ViewModel.DacCpu3_In = modRaw.DacCpuGet( 3 );

                ViewModel.Dac0_In = modRaw.DacExtGet( 0 );
                ViewModel.Dac1_In = modRaw.DacExtGet( 1 );
                ViewModel.Dac2_In = modRaw.DacExtGet( 2 );
                ViewModel.Dac3_In = modRaw.DacExtGet( 3 );

                ViewModel.PortExt0_In = modRaw.PortGetExt_In( 0 );
                ViewModel.PortExt1_In = modRaw.PortGetExt_In( 1 );
                ViewModel.PortExt2_In = modRaw.PortGetExt_In( 2 );
                ViewModel.PortExt3_In = modRaw.PortGetExt_In( 3 );

                ViewModel.PortCpu0_In = modRaw.PortGetCpu_In( 0 );
                ViewModel.PortCpu1_In = modRaw.PortGetCpu_In( 1 );

                modRaw.SetEqualToDevice();

                ViewModel.DacCpu0 = ViewModel.DacCpu0_In;
                ViewModel.DacCpu1 = ViewModel.DacCpu1_In;
                ViewModel.DacCpu2 = ViewModel.DacCpu2_In;
                ViewModel.DacCpu3 = ViewModel.DacCpu3_In;

                ViewModel.Dac0 = ViewModel.Dac0_In;
                ViewModel.Dac1 = ViewModel.Dac1_In;
                ViewModel.Dac2 = ViewModel.Dac2_In;
                ViewModel.Dac3 = ViewModel.Dac3_In;

                ViewModel.PortExt0 = ViewModel.PortExt0_In;
                ViewModel.PortExt1 = ViewModel.PortExt1_In;
                ViewModel.PortExt2 = ViewModel.PortExt2_In;
                ViewModel.PortExt3 = ViewModel.PortExt3_In;

                ViewModel.PortCpu0 = ViewModel.PortCpu0_In;
                ViewModel.PortCpu1 = ViewModel.PortCpu1_In;
            }
        }

        private void TextBox_PreviewTextInputHex( object sender, System.Windows.Input.TextCompositionEventArgs e )
        {
            // Each typed chunk must parse as hex on its own, or it is marked handled and blocked.
            // For example, "f" passes and "g" is blocked.
            e.Handled = !int.TryParse( e.Text, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.CurrentCulture, out int val );
        }
    }

}
