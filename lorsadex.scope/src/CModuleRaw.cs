using System;
using System.Linq;
using lorsadex.scope;
using System.Threading;
using lorsadex.data.scope.wave;
using drabetia.share.utils;


namespace lorsadex.scope
{
    // This is a base calss that provides services for classes that implement direct access to a device.
    public class CModuleRaw : CModule, IModRaw
    {
        //
        #region Datafile related conversion points
        [NonSerialized]
        protected int enqueuedBytes = 0;

        protected int _Clock;
        protected int[] _AdcCpu;
        protected int[] _AdcExt;
        protected byte[] _PortCpu;
        protected byte[] _PortCpu_In;
        protected byte[] _PortExt;
        protected byte[] _PortExt_In;
        protected short[] _DacCpu;
        protected short[] _DacCpu_In;
        protected short[] _DacExt;
        protected short[] _DacExt_In;
        /// <summary>
        /// Fixes the length of every register array; out-of-range reads return 0 and out-of-range
        /// writes are dropped.
        /// </summary>
        private static readonly int maxDeviceChannels = 16;
        protected System.Threading.SpinLock spinLock = new SpinLock();
        #endregion
        public CModuleRaw(CMedDevice parentMedDevice)
            : base(eModule.Raw, parentMedDevice)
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


        //
        #region Event Handlers
        private event System.EventHandler eventHandlerDataEnqueued;
        public void EventAddDataEnqueued(System.EventHandler eventHandler)
        {
            eventHandlerDataEnqueued += eventHandler;
        }
        public void EventDelDataEnqueued(System.EventHandler eventHandler)
        {
            eventHandlerDataEnqueued -= eventHandler;
        }
        protected virtual void EventRaiseDataEnqueued()
        {
            try // in case the receiver is dead
            {
                if (eventHandlerDataEnqueued != null)
                    eventHandlerDataEnqueued(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                CLogger.Log.Error(ex);
            }
        }

        /// <summary>
        /// Nothing in this class increments enqueuedBytes, so the event here fires only if a
        /// derived class raises the count.
        /// </summary>
        public void EnqueueEnd()
        {
            if (enqueuedBytes > 0)
            {
                enqueuedBytes = 0;
                EventRaiseDataEnqueued();
            }
        }
        #endregion


        /// <summary>
        /// The artifiacts we have are:
        /// 1. the .._In device registers are valid only when the device has notified us
        /// 2. that means that the .._In values are odd and we needs to fix them to have 
        /// 3. the cached real-time device registers
        /// </summary>
        public void SetEqualToDevice()
        {
            // Overwrites the pending outputs with the values the device reported, discarding
            // changes that were not yet sent; dirty is left unchanged.
            for (int i = 0; i < _PortCpu.Length; i++)
                _PortCpu[i] = _PortCpu_In[i];
            for (int i = 0; i < _PortExt.Length; i++)
                _PortExt[i] = _PortExt_In[i];
            for (int i = 0; i < _DacCpu.Length; i++)
                _DacCpu[i] = _DacCpu_In[i];
            for (int i = 0; i < _DacExt.Length; i++)
                _DacExt[i] = _DacExt_In[i];
        }

        internal bool dirty{get;set;}

        protected void InitData()
        {
            for (int i = 0; i < _AdcCpu.Length; i++)
                _AdcCpu[i] = 0;
            for (int i = 0; i < _AdcExt.Length; i++)
                _AdcExt[i] = 0;
            for (int i = 0; i < _PortCpu.Length; i++)
                _PortCpu[i] = 0;
            for (int i = 0; i < _PortExt.Length; i++)
                _PortExt[i] = 0;
            for (int i = 0; i < _PortCpu_In.Length; i++)
                _PortCpu_In[i] = 0;
            for (int i = 0; i < _PortExt_In.Length; i++)
                _PortExt_In[i] = 0;
            for (int i = 0; i < _DacCpu.Length; i++)
                _DacCpu[i] = 0;
            for (int i = 0; i < _DacExt.Length; i++)
                _DacExt[i] = 0;
            for (int i = 0; i < _DacCpu_In.Length; i++)
                _DacCpu_In[i] = 0;
            for (int i = 0; i < _DacExt_In.Length; i++)
                _DacExt_In[i] = 0;
            // Starts clean so nothing is committed to the device until some value actually
            // changes.
            dirty = false;
        }


        #region Port Manipulator
        /// <summary>
        /// This method gets the bits in the port chosen
        /// </summary>
        /// <param name="codedIdx">The information about the port</param>
        /// <returns>port data at codedIdx i.e. what is in the port</returns>
        public byte PortGetBits(int codedIdx)
        {
            // The low byte of codedIdx is a bit mask applied to the register value, so only the
            // masked bits are returned.
            return (byte)(PortGet(codedIdx) & (byte)codedIdx);
        }

        /// <summary>
        /// This method gets information about the port
        /// </summary>
        /// <param name="codedIdx">The codedIdx carries index (never on its own) and
        /// source (internal(0)/external(1)) information for the query</param>
        /// <returns>the port and whether its internal or external</returns>
        public byte PortGet(int codedIdx)
        {
            // codedIdx layout: bits 8 to 15 hold the register index, bit 16 selects the CPU array
            // when set and the external array when clear, and bits 0 to 7 hold the bit mask. For
            // example 0x10304 reads CPU register 3 with mask 0x04.
            var idx = (codedIdx >> 8) & 0xFF;
            var port = ((codedIdx & 0x10000) == 0) ? _PortExt : _PortCpu;
            return PortGet(idx, port);
        }

        /// <summary>
        /// Gets the specified port
        /// </summary>
        /// <param name="idx">The index to read from</param>
        /// <param name="port">The port of target cpu</param>
        /// <returns>the port read from and 0 if not </returns>
        protected byte PortGet(int idx, byte[] port)
        {
            if (port == null)
                return 0;
            if (idx >= port.Length)
                return 0;
            return (port[idx]);
        }

        /// <summary>
        /// This method sets the bits in the port chosen
        /// </summary>
        /// <param name="codedIdx">Chosen port</param>
        /// <param name="bits">Bits to be set to</param>
        public void PortSet(int codedIdx, byte bits)
        {
            var idx = (codedIdx >> 8) & 0xFF;
            var port = ((codedIdx & 0x10000) == 0) ? _PortExt : _PortCpu;
            PortSet(idx, port, bits);
        }

        protected void PortSet(int idx, byte[] port, byte bits)
        {
            // dirty is set only when the value really changes, so writing the same value again
            // does not trigger a commit.
            if (port != null && idx < port.Length && port[idx] != bits)
            {
                port[idx] = bits;
                dirty = true;
            }
        }

        public void PortOrBits(int codedIdx)
        {
            var idx = (codedIdx >> 8) & 0xFF;
            var port = ((codedIdx & 0x10000) == 0) ? _PortExt : _PortCpu;
            // Unlike PortSet, this marks the arrays dirty even when the bits were already set.
            PortOr(idx, port, (byte)codedIdx);
        }

        protected void PortOr(int idx, byte[] port, byte bits)
        {
            if (port != null && idx < port.Length)
            {
                port[idx] |= bits;
                dirty = true;
            }
        }

        public void PortAndBits(int codedIdx)
        {
            var idx = (codedIdx >> 8) & 0xFF;
            var port = ((codedIdx & 0x10000) == 0) ? _PortExt: _PortCpu;
            PortAnd(idx, port, (byte)codedIdx);
        }

        protected void PortAnd(int idx, byte[] port, byte bits)
        {
            if (port != null && idx < _PortExt.Length)
            {
                port[idx] &= (byte)~bits;
                dirty = true;
            }
        }
        #endregion

        #region Device Dependent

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
        /// A negative index is not rejected here and throws from the array access.
        /// </summary>
        protected short DacGet(int dac, short[] _Dac) { if (_Dac == null) return 0; if (dac >= _Dac.Length) return 0; return (_Dac[dac]); }
        protected void DacSet(int dac, short[] _Dac, short bits) { if (_Dac != null && dac < _Dac.Length && _Dac[dac] != bits) { _Dac[dac] = bits; dirty = true; } }
        /// <summary>
        /// Reads come from the device-reported _In array, while DacCpuSet writes to the pending
        /// array, so a read returns a new value only after the device reports it back.
        /// </summary>
        public short DacCpuGet(int dac) { return DacGet(dac, _DacCpu_In); }
        public void DacCpuSet(int dac, short bits) { DacSet(dac, _DacCpu, bits); }
        public short DacExtGet(int dac) { return DacGet(dac, _DacExt_In); }
        public void DacExtSet(int dac, short bits) { DacSet(dac, _DacExt, bits); }

        public int AdcCpuGet(uint adc) { if (adc >= _AdcCpu.Length) return 0; return _AdcCpu[adc]; }
        public virtual float AdcCpuGetVoltage(uint adc) { return 0; }
        public virtual float AdcCpuGetVoltageBattery() { return 0; }
        public virtual float AdcCpuGetVoltageCharger() { return 0; }

        public int AdcExtGet(uint adc) { if (adc >= _AdcExt.Length) return 0; return (_AdcExt[adc]); }

        public int ClockGet() { return _Clock; }

        public virtual void CommitToDevice() { }

        #endregion


        /// <summary>
        /// Test how fast we can enqueue into our dequeuing
        /// </summary>
        public virtual int TestDevStreamSpeed() { return 0; }
    }
}
