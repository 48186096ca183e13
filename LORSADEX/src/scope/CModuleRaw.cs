/*
 * Mirrors a device's raw I/O in memory with sixteen entries each of CPU and external ADC readings,
 * port bytes and DAC values. Ports and DACs each keep a requested copy and an _In copy. Setters
 * write the requested copy and raise dirty, DAC getters read the _In copy, and SetEqualToDevice
 * copies each _In array over its requested one. Port calls can also take a packed codedIdx that
 * selects the array, the index and a bit mask at once.
 */
using System;
using drabetia.share.utils;
using lorsadex.data.scope.wave;
using System.Threading;


namespace lorsadex.scope
{
    public class CModuleRaw : CModule, IModRaw
    {
        /// <summary>
        /// Length of every ADC, port and DAC array. Indexes at or beyond it read 0, and writes to
        /// them are dropped.
        /// </summary>
        private static readonly int maxDeviceChannels = 16;

        /// <summary>
        /// EnqueueEnd raises the event only once a derived class has made this nonzero.
        /// </summary>
        [NonSerialized]
        protected int enqueuedBytes;

        protected int _Clock;
        protected int[] _AdcCpu;
        protected int[] _AdcExt;
        /// <summary>
        /// The plain arrays hold values set through this class. The _In arrays are read by
        /// PortGetCpu_In, PortGetExt_In and the Dac getters.
        /// </summary>
        protected byte[] _PortCpu;
        protected byte[] _PortCpu_In;
        protected byte[] _PortExt;
        protected byte[] _PortExt_In;
        protected short[] _DacCpu;
        protected short[] _DacCpu_In;
        protected short[] _DacExt;
        protected short[] _DacExt_In;

        protected SpinLock spinLock;

        /// <summary>
        /// Allocates every array at maxDeviceChannels, then InitData zeroes them and clears dirty.
        /// </summary>
        public CModuleRaw(CMedDevice parentMedDevice)
            : base(lorsadex.data.scope.wave.eModule.Raw, parentMedDevice)
        {
            _AdcCpu = new int[maxDeviceChannels];
            _AdcExt = new int[maxDeviceChannels];
            _PortCpu = new byte[maxDeviceChannels];
            _PortExt = new byte[maxDeviceChannels];
            _DacCpu = new short[maxDeviceChannels];
            _DacExt = new short[maxDeviceChannels];

            _PortCpu_In = new byte[maxDeviceChannels];
            _PortExt_In = new byte[maxDeviceChannels];
            _DacCpu_In = new short[maxDeviceChannels];
            _DacExt_In = new short[maxDeviceChannels];

            InitData();
        }

        private event EventHandler eventHandlerDataEnqueued;
        public void EventAddDataEnqueued(EventHandler eventHandler) { eventHandlerDataEnqueued += eventHandler; }
        public void EventDelDataEnqueued(EventHandler eventHandler) { eventHandlerDataEnqueued -= eventHandler; }

        protected virtual void EventRaiseDataEnqueued()
        {
            try
            {
                if (eventHandlerDataEnqueued != null)
                {
                    eventHandlerDataEnqueued(this, EventArgs.Empty);
                }
            }
            catch (System.Exception e)
            {
                CLogger.Log.Error(e);
            }
        }

        public void EnqueueEnd()
        {
            if (enqueuedBytes != 0)
            {
                enqueuedBytes = 0;
                EventRaiseDataEnqueued();
            }
        }

        /// <summary>
        /// Overwrites pending requests with the _In values. It leaves dirty and the ADC arrays
        /// unchanged.
        /// </summary>
        public void SetEqualToDevice()
        {
            for (int i = 0; i < _PortCpu.Length; i++) { _PortCpu[i] = _PortCpu_In[i]; }
            for (int i = 0; i < _PortExt.Length; i++) { _PortExt[i] = _PortExt_In[i]; }
            for (int i = 0; i < _DacCpu.Length; i++) { _DacCpu[i] = _DacCpu_In[i]; }
            for (int i = 0; i < _DacExt.Length; i++) { _DacExt[i] = _DacExt_In[i]; }
        }

        /// <summary>
        /// A Set call sets this only when it changes a value, while every Or or And call sets it.
        /// In this class only InitData clears it.
        /// </summary>
        internal bool dirty
        {
            get;
            set;
        }

        /// <summary>
        /// New arrays already start at zero, so a later call acts as a reset. It also clears dirty
        /// but leaves _Clock unchanged.
        /// </summary>
        protected void InitData()
        {
            for (int i = 0; i < _AdcCpu.Length; i++) { _AdcCpu[i] = 0; }
            for (int i = 0; i < _AdcExt.Length; i++) { _AdcExt[i] = 0; }
            for (int i = 0; i < _PortCpu.Length; i++) { _PortCpu[i] = 0; }
            for (int i = 0; i < _PortExt.Length; i++) { _PortExt[i] = 0; }
            for (int i = 0; i < _PortCpu_In.Length; i++) { _PortCpu_In[i] = 0; }
            for (int i = 0; i < _PortExt_In.Length; i++) { _PortExt_In[i] = 0; }
            for (int i = 0; i < _DacCpu.Length; i++) { _DacCpu[i] = 0; }
            for (int i = 0; i < _DacExt.Length; i++) { _DacExt[i] = 0; }
            for (int i = 0; i < _DacCpu_In.Length; i++) { _DacCpu_In[i] = 0; }
            for (int i = 0; i < _DacExt_In.Length; i++) { _DacExt_In[i] = 0; }
            dirty = false;
        }

        /// <summary>
        /// codedIdx packs three fields: bits 8 to 15 give the index, bit 16 selects the CPU array
        /// (set) or the external array (clear), and the low byte is a bit mask. For 0x10304,
        /// PortGetBits reads CPU port 3 and keeps only bit 0x04.
        /// </summary>
        public byte PortGetBits(int codedIdx) { return (byte)(PortGet(codedIdx) & (byte)codedIdx); }
        public byte PortGet(int codedIdx)
        {
            int idx = (codedIdx >> 0x08) & 0xFF;
            byte[] _Port = (codedIdx & 0x10000) == 0 ? _PortExt : _PortCpu;
            return PortGet(idx, _Port);
        }

        protected byte PortGet(int idx, byte[] port)
        {
            if (port == null || idx >= port.Length)
                return 0;
            return (port[idx]);
        }

        /// <summary>
        /// Decodes the index and array from codedIdx but takes the value from bits, ignoring the
        /// low byte of codedIdx.
        /// </summary>
        public void PortSet(int codedIdx, byte bits)
        {
            int idx = (codedIdx >> 0x08) & 0xFF;
            byte[] _Port = (codedIdx & 0x10000) == 0 ? _PortExt : _PortCpu;
            PortSet(idx, _Port, bits);
        }
        /// <summary>
        /// Writing the value already held leaves dirty as it was.
        /// </summary>
        protected void PortSet(int idx, byte[] port, byte bits)
        {
            if (port != null && idx < port.Length && port[idx] != bits)
            {
                port[idx] = bits;
                dirty = true;
            }
        }

        public void PortOrBits(int codedIdx)
        {
            int idx = (codedIdx >> 0x08) & 0xFF;
            byte[] _Port = (codedIdx & 0x10000) == 0 ? _PortExt : _PortCpu;
            PortOr(idx, _Port, (byte)codedIdx);
        }

        protected void PortOr(int idx, byte[] port, byte bits)
        {
            if (port != null && idx < port.Length)
            {
                port[idx] |= bits;
                dirty = true;
            }
        }

        /// <summary>
        /// Clears the low-byte bits rather than keeping them. A port holding 0x0F with a low byte
        /// of 0x04 becomes 0x0B.
        /// </summary>
        public void PortAndBits(int codedIdx)
        {
            int idx = (codedIdx >> 0x08) & 0xFF;
            byte[] _Port = (codedIdx & 0x10000) == 0 ? _PortExt : _PortCpu;
            PortAnd(idx, _Port, (byte)codedIdx);
        }

        protected void PortAnd(int idx, byte[] port, byte bits)
        {
            if (port != null && idx < _PortExt.Length)
            {
                port[idx] &= (byte)~bits;
                dirty = true;
            }
        }

        public virtual byte PortGetCpu(int idx) { return PortGet(idx, _PortCpu); }
        public virtual byte PortGetCpu_In(int idx) { return PortGet(idx, _PortCpu_In); }
        public virtual void PortSetCpu(int idx, byte bits) { PortSet(idx, _PortCpu, bits); }
        public virtual void PortOrCpu(int idx, byte bits) { PortOr(idx, _PortCpu, bits); }
        public virtual void PortAndCpu(int idx, byte bits) { PortAnd(idx, _PortCpu, bits); }

        public virtual byte PortGetExt(int idx) { return PortGet(idx, _PortExt); }
        public virtual byte PortGetExt_In(int idx) { return PortGet(idx, _PortExt_In); }
        public virtual void PortSetExt(int idx, byte bits) { PortSet(idx, _PortExt, bits); }
        public virtual void PortOrExt(int idx, byte bits) { PortOr(idx, _PortExt, bits); }
        public virtual void PortAndExt(int idx, byte bits) { PortAnd(idx, _PortExt, bits); }

        /// <summary>
        /// Follows the port pattern: an out-of-range read returns 0, and a setter only writes and
        /// sets dirty when the value differs.
        /// </summary>
        protected short DacGet(int dac, short[] _Dac)
        {
            if (_Dac == null || dac >= _Dac.Length)
                return 0;
            return (_Dac[dac]);
        }
        protected void DacSet(int dac, short[] _Dac, short bits)
        {
            if (_Dac != null && dac < _Dac.Length && _Dac[dac] != bits)
            {
                _Dac[dac] = bits;
                dirty = true;
            }
        }
        /// <summary>
        /// Get exactly what is in the device.
        /// </summary>
        public short DacCpuGet(int dac) { return DacGet(dac, _DacCpu_In); }
        /// <summary>
        /// Writes the requested copy, so DacCpuGet keeps returning the old value until _DacCpu_In
        /// changes.
        /// </summary>
        public void DacCpuSet(int dac, short bits) { DacSet(dac, _DacCpu, bits); }

        /// <summary>
        /// Get exactly what is in the device.
        /// </summary>
        public short DacExtGet(int dac) { return DacGet(dac, _DacExt_In); }
        public void DacExtSet(int dac, short bits) { DacSet(dac, _DacExt, bits); }

        /// <summary>
        /// adc is unsigned, so only the upper bound is checked, and 16 or more returns 0. AdcExtGet
        /// works the same way.
        /// </summary>
        public int AdcCpuGet(uint adc)
        {
            if (adc >= _AdcCpu.Length)
                return 0;
            return (_AdcCpu[adc]);
        }
        public virtual float AdcCpuGetVoltage(uint adc) { return (0); }
        public virtual float AdcCpuGetVoltageBattery() { return 0; }
        public virtual float AdcCpuGetVoltageCharger() { return 0; }

        public int AdcExtGet(uint adc)
        {
            if (adc >= _AdcExt.Length)
            {
                return 0;
            }
            return (_AdcExt[adc]);
        }

        public int ClockGet() { return _Clock; }

        /// <summary>
        /// The base commit does nothing and leaves dirty set.
        /// </summary>
        public virtual void CommitToDevice()
        {
        }


        public virtual int TestDevStreamSpeed()
        {
            return 0;
        }

    }
}
