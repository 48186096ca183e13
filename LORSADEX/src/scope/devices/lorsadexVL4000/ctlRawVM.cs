/*
 * View model for ctlRaw. It pairs each DAC and port output with an _In readback and holds ADC
 * values and device details. Output setters write to the hardware through a raw module that is
 * looked up from medDevice on every access, so with no device they write nothing. Multi-value
 * converters colour an output/readback pair red when the two differ. An ADC converter formats a
 * raw reading as hex and shifted decimals.
 */
using drabetia.share.utils;
using lorsadex.data.common;
using lorsadex.data.scope.wave;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace lorsadex.scope.devices.lorsadexVL4000
{
    /// <summary>
    /// ctlRawVM provides the ViewModel for ctlRaw and its Output and Input signals.
    /// </summary>
    public class ctlRawVM : CNotifyPropertyChanged
    {
        /// <summary>
        /// Runs before any device is set, so modRaw is null and the output setters only store
        /// values. Outputs start at 0, while the readbacks for channels 1 to 3 start at 1 to 3 and
        /// the port readbacks at 0xff. So each of those pairs differs until real values arrive.
        /// </summary>
        internal void InitDefaults()
        {
            DeviceVersion = "No Version";
            DeviceModel = "No Model";
            DeviceSerial = "No Serial";
            ErrorCountPacketSequence = 0;
            DopRomHi = "NoDopHi";
            DopRomLo = "NoDopLo";


            DacCpu0 = 0;
            DacCpu1 = 0;
            DacCpu2 = 0;
            DacCpu3 = 0;

            DacCpu0_In = 0;
            DacCpu1_In = 1;
            DacCpu2_In = 2;
            DacCpu3_In = 3;

            Dac0 = 0;
            Dac1 = 0;
            Dac2 = 0;
            Dac3 = 0;

            Dac0_In = 0;
            Dac1_In = 1;
            Dac2_In = 2;
            Dac3_In = 3;

            AdcExt0 = 0;
            AdcExt1 = 11;
            AdcExt2 = 12;
            AdcExt3 = 13;

            AdcCpu0 = 0;
            AdcCpu1 = 21;
            AdcCpu2 = 22;
            AdcCpu3 = 23;

            PortExt0 = 0;
            PortExt1 = 0;
            PortExt2 = 0;
            PortExt3 = 0;

            PortExt0_In = 0xff;
            PortExt1_In = 0xff;
            PortExt2_In = 0xff;
            PortExt3_In = 0xff;

            PortCpu0 = 0;
            PortCpu0_In = 0xff;

            PortCpu1 = 0;
            PortCpu1_In = 0xff;
        }

        public bool kAdcMode0 { get; set; }
        public bool kAdcMode1 { get; set; }

        /// <summary>
        /// Set by ctlRaw.OpenDevice; it is null until a VL4000 is opened.
        /// </summary>
        public mdVL4000 medDevice { get; internal set; }
        public CModuleRaw modRaw
        {
            get
            {
                // Fetched again on each read; it is null when there is no device or the module is
                // not a CModuleRaw.
                return ( this.medDevice != null ) ? CMedDevices.GetModule(eModule.Raw, medDevice) as CModuleRaw : null;
            }
        }

        public CModuleDoppler modDop
        {
            get
            {
                return ( this.medDevice != null ) ? CMedDevices.GetModule( eModule.Doppler, medDevice ) as CModuleDoppler : null;
            }
        }

        /// <summary>
        /// Silently does nothing without a raw module. DacCpu_Set below works the same way.
        /// </summary>
        void Dac_Set( int dac, short bits )
        {
            CModuleRaw modRaw = this.modRaw;

            if ( modRaw != null )
            {
                modRaw.DacExtSet( dac, bits );
            }
        }

        void DacCpu_Set( int dac, short bits )
        {
            CModuleRaw modRaw = this.modRaw;

            if ( modRaw != null )
            {
                modRaw.DacCpuSet( dac, bits );
            }
        }

        /// <summary>
        /// Dac_Set is called after SetProperty on every assignment, whether or not the value
        /// changed. The same holds for DacCpu0 to DacCpu3.
        /// </summary>
        public short Dac0 { get => dac0; set { SetProperty( ref dac0, value); Dac_Set( 0, value ); } }
        public short Dac1 { get => dac1; set { SetProperty( ref dac1, value); Dac_Set( 1, value ); } }
        public short Dac2 { get => dac2; set { SetProperty( ref dac2, value); Dac_Set( 2, value ); } }
        public short Dac3 { get => dac3; set { SetProperty( ref dac3, value); Dac_Set( 3, value ); } }

        public short DacCpu0 { get => dacCpu0; set { SetProperty( ref dacCpu0, value); DacCpu_Set( 0, value); } }
        public short DacCpu1 { get => dacCpu1; set { SetProperty( ref dacCpu1, value); DacCpu_Set( 1, value ); } }
        public short DacCpu2 { get => dacCpu2; set { SetProperty( ref dacCpu2, value); DacCpu_Set( 2, value ); } }
        public short DacCpu3 { get => dacCpu3; set { SetProperty( ref dacCpu3, value); DacCpu_Set( 3, value ); } }

        /// <summary>
        /// The internal setters mean that only code in this assembly, such as ctlRaw's refresh,
        /// fills in the readbacks.
        /// </summary>
        public short Dac0_In { get => dac0_In; internal set => SetProperty( ref dac0_In, value); }
        public short Dac1_In { get => dac1_In; internal set => SetProperty( ref dac1_In, value); }
        public short Dac2_In { get => dac2_In; internal set => SetProperty( ref dac2_In, value); }
        public short Dac3_In { get => dac3_In; internal set => SetProperty( ref dac3_In, value); }

        public short DacCpu0_In { get => dacCpu0_In; internal set => SetProperty( ref dacCpu0_In, value); }
        public short DacCpu1_In { get => dacCpu1_In; internal set => SetProperty( ref dacCpu1_In, value); }
        public short DacCpu2_In { get => dacCpu2_In; internal set => SetProperty( ref dacCpu2_In, value); }
        public short DacCpu3_In { get => dacCpu3_In; internal set => SetProperty( ref dacCpu3_In, value); }

        public int AdcExt0 { get => adcExt0; set => SetProperty( ref adcExt0, value ); }
        public int AdcExt1 { get => adcExt1; set => SetProperty( ref adcExt1, value ); }
        public int AdcExt2 { get => adcExt2; set => SetProperty( ref adcExt2, value ); }
        public int AdcExt3 { get => adcExt3; set => SetProperty( ref adcExt3, value ); }

        public int AdcCpu0 { get => adcCpu0; set => SetProperty( ref adcCpu0, value ); }
        public int AdcCpu1 { get => adcCpu1; set => SetProperty( ref adcCpu1, value ); }
        public int AdcCpu2 { get => adcCpu2; set => SetProperty( ref adcCpu2, value ); }
        public int AdcCpu3 { get => adcCpu3; set => SetProperty( ref adcCpu3, value ); }

        public float AdcCpuV0 { get => adcCpuV0; set => SetProperty( ref adcCpuV0, value ); }
        public float AdcCpuV1 { get => adcCpuV1; set => SetProperty( ref adcCpuV1, value ); }
        public float AdcCpuV2 { get => adcCpuV2; set => SetProperty( ref adcCpuV2, value ); }
        public float AdcCpuV3 { get => adcCpuV3; set => SetProperty( ref adcCpuV3, value ); }

        /// <summary>
        /// Bit 0x100 means OR the low byte into the port, bit 0x200 means AND it in, and neither
        /// means set it outright; if both are set, 0x100 wins. For example, 0x0104 gives
        /// PortOrExt(idx, 0x04), 0x02FE gives PortAndExt(idx, 0xFE) and 0x0033 gives
        /// PortSetExt(idx, 0x33). The device's readback is returned, and 0 is returned when there
        /// is no module.
        /// </summary>
        short PortSetExt( int idx, short bits )
        {
            CModuleRaw modRaw = this.modRaw;

            if ( modRaw != null )
            {
                if ( (bits & 0x0100) != 0 )
                {
                    modRaw.PortOrExt( idx, (byte)bits );
                }
                else
                {
                    if ( (bits & 0x0200) != 0 )
                    {
                        modRaw.PortAndExt( idx, (byte)bits );
                    }
                    else
                    {
                        modRaw.PortSetExt( idx, (byte)bits );
                    }
                }

                return modRaw.PortGetExt( idx );
            }

            return 0;
        }

        short PortSetCpu( int idx, short bits )
        {
            CModuleRaw modRaw = this.modRaw;

            if ( modRaw != null )
            {
                if ( (bits & 0x0100 ) != 0)
                {
                    modRaw.PortOrCpu( idx, (byte)bits );
                }
                else
                {
                    if ( (bits & 0x0200 ) != 0)
                    {
                        modRaw.PortAndCpu( idx, (byte)bits );
                    }
                    else
                    {
                        modRaw.PortSetCpu( idx, (byte)bits );
                    }
                }

                return modRaw.PortGetCpu( idx );
            }

            return 0;
        }

        /// <summary>
        /// The hardware write and readback run before SetProperty, so the property holds what the
        /// device reports, not the flagged value that was assigned.
        /// </summary>
        public short PortExt0 { get => portExt0; set => SetProperty( ref portExt0, PortSetExt(0, value ) ); }
        public short PortExt1 { get => portExt1; set => SetProperty( ref portExt1, PortSetExt(1, value ) ); }
        public short PortExt2 { get => portExt2; set => SetProperty( ref portExt2, PortSetExt(2, value ) ); }
        public short PortExt3 { get => portExt3; set => SetProperty( ref portExt3, PortSetExt(3, value ) ); }

        public byte PortExt0_In { get => portExt0_In; internal set => SetProperty( ref portExt0_In, value ); }
        public byte PortExt1_In { get => portExt1_In; internal set => SetProperty( ref portExt1_In, value ); }
        public byte PortExt2_In { get => portExt2_In; internal set => SetProperty( ref portExt2_In, value ); }
        public byte PortExt3_In { get => portExt3_In; internal set => SetProperty( ref portExt3_In, value ); }

        public short PortCpu0 { get => portCpu0; set => SetProperty( ref portCpu0, PortSetCpu(0, value ) ); }
        public byte PortCpu0_In { get => portCpu0_In; internal set => SetProperty( ref portCpu0_In, value ); }

        public short PortCpu1 { get => portCpu1; set => SetProperty( ref portCpu1, PortSetCpu(1, value ) ); }
        public byte PortCpu1_In { get => portCpu1_In; internal set => SetProperty( ref portCpu1_In, value ); }

        public int AdcClock { get => adcClock; set => SetProperty( ref adcClock, value ); }

        public string DeviceVersion { get => deviceVersion; set => SetProperty( ref deviceVersion, value ); }
        public string DeviceModel { get => deviceModel; set => SetProperty( ref deviceModel, value ); }
        public string DeviceSerial { get => deviceSerial; set => SetProperty( ref deviceSerial, value ); }
        public int ErrorCountPacketSequence { get => errorCountPacketSequence; set => SetProperty( ref errorCountPacketSequence, value ); }

        public string DopRomHi { get => dopRomHi; set => SetProperty( ref dopRomHi, value ); }
        public string DopRomLo { get => dopRomLo; set => SetProperty( ref dopRomLo, value ); }

        void SetAll( byte bits )
        {
            if ( modRaw != null )
            {
                // Covers port indices 0 to 7 on both the ext and CPU ports.
                for ( int idx = 0; idx < 8; idx++ )
                {
                    modRaw.PortOrExt( idx, bits );
                    modRaw.PortOrCpu( idx, bits );
                }
            }
        }

        /// <summary>
        /// Applies SetAll(0), then ORs 0x80 into ext port 3.
        /// </summary>
        void SetDefault()
        {
            SetAll( 0 );
            if(modRaw != null)
                modRaw.PortOrExt( 3, 0x80 );
        }

        void SetDefaultAdcMode()
        {
            if ( modRaw != null ) 
                 modRaw.PortOrExt( 0, 0x03 );
        }

        /// <summary>
        /// Together with SetDefaultAdcMode this ORs 0x1c | 0x03 = 0x1f into ext port 0.
        /// </summary>
        void SetAdcOn()
        {
            if ( modRaw != null )
            {
                modRaw.PortOrExt( 0, 0x1c );
                SetDefaultAdcMode();
            }
        }

        void SetAirOnDefault()
        {
            if ( modRaw != null )
            {
                modRaw.PortOrExt( 2, 0x81 );
                modRaw.PortOrExt( 3, 0x41 );
            }
        }

        /// <summary>
        /// Calls SetAdcOn first, so ext port 0 gets 0x1f | 0x20 = 0x3f in total. Ext port 1 gets
        /// dop and then 0x24, and CPU port 0 gets 0x0a | 0x20 = 0x2a.
        /// </summary>
        void SetDopOn( byte dop )
        {
            if ( modRaw != null )
            {
                SetAdcOn();
                modRaw.PortOrExt( 0, 0x20 );
                modRaw.PortOrExt( 1, dop );
                modRaw.PortOrExt( 1, 0x24 );
                modRaw.PortOrCpu( 0, 0x0a );
                modRaw.PortOrCpu( 0, 0x20 );
            }
        }

        void SetPpgOn()
        {
            if ( modRaw != null )
            {
                modRaw.PortOrExt( 1, 0x03 );
            }
        }

        /// <summary>
        /// Ext port 0 gets 0x1f | 0x40 = 0x5f in total and CPU port 0 gets 0x20. Then
        /// SetAirOnDefault ORs 0x81 into ext port 2 and 0x41 into ext port 3.
        /// </summary>
        void SetPvrOn()
        {
            if ( modRaw != null )
            {
                SetAdcOn();
                modRaw.PortOrExt( 0, 0x40 );
                modRaw.PortOrCpu( 0, 0x20 );
                SetAirOnDefault();
            }
        }

        short dac0;
        short dac1;
        short dac2;
        short dac3;

        short dacCpu0;
        short dacCpu1;
        short dacCpu2;
        short dacCpu3;

        short dac0_In;
        short dac1_In;
        short dac2_In;
        short dac3_In;

        short dacCpu0_In;
        short dacCpu1_In;
        short dacCpu2_In;
        short dacCpu3_In;

        int adcExt0;
        int adcExt1;
        int adcExt2;
        int adcExt3;

        int adcCpu0;
        int adcCpu1;
        int adcCpu2;
        int adcCpu3;

        float adcCpuV0;
        float adcCpuV1;
        float adcCpuV2;
        float adcCpuV3;

        short portExt0;
        short portExt1;
        short portExt2;
        short portExt3;

        byte portExt0_In;
        byte portExt1_In;
        byte portExt2_In;
        byte portExt3_In;

        short portCpu0;
        byte portCpu0_In;
        short portCpu1;
        byte portCpu1_In;

        int adcClock;

        string deviceVersion;
        string deviceModel;
        string deviceSerial;
        int errorCountPacketSequence;

        string dopRomHi;
        string dopRomLo;
    }

    /// <summary>
    /// Colours an output/readback pair by comparing only the bits in a hex mask taken from the
    /// converter parameter.
    /// </summary>
    public class MaskIndicatorConverter : System.Windows.Data.IMultiValueConverter
    {
        private int ParseMask( object parameter )
        {
            // A null parameter gives a mask of 0, which makes every pair black.
            return System.Convert.ToInt32( parameter as string, 16 );
        }

        public object Convert( object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture )
        {
            try
            {
                if ( ( values != null ) && ( values.Count() > 1 ) )
                {
                    int mask = ParseMask( parameter );

                    // values[0] must be a boxed short and values[1] a boxed byte. Any other type,
                    // such as an unset binding, throws, and the catch returns black.
                    short v0 = (short)values[0]; // out
                    byte v1 = (byte)values[1]; // in

                    int mk0 = mask & v0;
                    int mk1 = mask & v1;

                    // With mask "08", output 0x0108 and input 0x00, the two sides are 0x08 and 0,
                    // so the result is red.
                    if ( ! mk0.Equals( mk1 ) )
                    {
                        return Brushes.Red;
                    }
                    return Brushes.Black;
                }
            }
            catch ( Exception e )
            {
                CLogger.Log.Error( e );
            }
            return System.Windows.Media.Brushes.Black;
        }

        public object[] ConvertBack( object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture )
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Colours a pair red when the two values differ. Boxed values are equal only when their type
    /// matches too, so a short and a byte both holding 5 show red. Fewer than two values, or a null
    /// first value, give black.
    /// </summary>
    public class EqualIndicatorConverter : System.Windows.Data.IMultiValueConverter
    {
        public object Convert( object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture )
        {
            try
            {
                if ( ( values != null ) && ( values.Count() > 1 ) )
                {
                    if ( !values[0].Equals( values[1] ) )
                    {
                        return System.Windows.Media.Brushes.Red;
                    }
                    return System.Windows.Media.Brushes.Black;
                }
            }
            catch ( Exception e )
            {
                CLogger.Log.Error( e );
            }
            return System.Windows.Media.Brushes.Black;
        }

        public object[] ConvertBack( object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture )
        {
            throw new NotImplementedException();
        }
    }


    /// <summary>
    /// Formats an ADC reading as 8-digit hex, then as the value, value &gt;&gt; 4 and value
    /// &gt;&gt; 8, each right-aligned to 8 characters. For example, 0x1234 gives "00001234", 4660,
    /// 291 and 18. A value that is not an int is logged and shown as an empty string.
    /// </summary>
    public class AdcExtConverter : System.Windows.Data.IValueConverter
    {
        public object Convert( object value, Type targetType, object parameter, System.Globalization.CultureInfo culture )
        {
            try
            {
                int adcExt = (int)value;
                return $"{adcExt:X8} : {adcExt,8} : {adcExt>>4,8} :: {adcExt>>8,8}";
            }
            catch ( Exception e )
            {
                CLogger.Log.Error( e );
            }
            return "";
        }
        public object ConvertBack( object value, Type targetType, object parameter, System.Globalization.CultureInfo culture )
        {
            // The converter is one-way; a two-way binding that writes back through it throws here.
            throw new NotImplementedException();
        }
    }

}
