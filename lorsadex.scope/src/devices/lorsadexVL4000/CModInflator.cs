/*
 * Drives a pressure-cuff inflator module over a shared VL4000 sync stream. Incoming data frames
 * are averaged, scaled and published as pressures and two waveforms, and status frames carry the
 * device's pump calibration. Nothing is sent directly: commands, cuff ports and calibration values
 * are written into syncStream.CmdInf and flagged dirty for the stream to send. ModInflatorVM
 * tracks calibration twice: Cal0 is loaded from the device config under a serial-based key, and
 * Cal1 is what the hardware last reported. The inflator counts as calibrated only when both exist,
 * both pass their CRC32 check and their CRCs match; otherwise a fresh calibration read is
 * requested.
 */
using drabetia.share.devstream;
using drabetia.share.utils;
using ndec = lorsadex.data.common;
using lorsadex.data.filters;
using lorsadex.data.scope.wave;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
namespace lorsadex.scope.devices.lorsadexVL4000
{
    public class CModInflator : CModuleInflator, IModVL4000
    {
        /// <summary>
        /// Holds the saved (Cal0) and device-reported (Cal1) calibration records that
        /// SetIsCalibratedInflator compares.
        /// </summary>
        public ModInflatorVM ModInflatorVM { get; private set; }
        /// <summary>
        /// Sizes both filters for three channels, while only the first two channels also feed
        /// waveforms, since _wave has two entries.
        /// </summary>
        private const int numPressureChannels = 3;

        /// <summary>
        /// Stream shared with the other VL4000 modules; incoming frames are parsed from it and
        /// outgoing inflator state is staged in its CmdInf block.
        /// </summary>
        private CSyncStreamVL syncStream;
        private CWave[] _wave;

        /// <summary>
        /// The constructor builds both filters, but ProcessFrame only passes samples through
        /// filterAvg.
        /// </summary>
        private CFilterExponential filterExp;
        private CFilterAvgerageRunning filterAvg;

        public CModInflator(CMedDevice parentMedDevice, CSyncStreamVL syncStream) : base(parentMedDevice)
        {
            // The view model is created before anything else because Power and ProcessFrame read
            // and replace its calibration records.
            ModInflatorVM = new ModInflatorVM();
            this.syncStream = syncStream;
            _wave = new CWave[2];

            // Both waves and the frequency counter use this 150 samples-per-second rate, so it has
            // to match the device's frame rate.
            decimal sampleRate = 150;
            _wave[0] = new CWave(sampleRate, 0, 4000, eModality.mod_metric);
            _wave[1] = new CWave(sampleRate, 0, 4000, eModality.mod_metric);
            _wave[0].Init(parentMedDevice.WaveBufSizeSeconds);
            _wave[1].Init(parentMedDevice.WaveBufSizeSeconds);
            SetWaves(_wave);

            FrequencyCounter = new CFrequencyCounter((int)sampleRate, true, "Inflator", 60);

            // The exponential filter's coefficient comes from GetExpX with 5 and the sample rate.
            double s = CFilterExponential.GetExpX(5,sampleRate);
            filterExp = new CFilterExponential(numPressureChannels, s, 3);
            filterAvg = new CFilterAvgerageRunning(numPressureChannels, 16, 1, 4);
            // 63 is the same low-six-bit mask that PortMap applies to port values.
            PortsDeviceImplemented = 63;
            PortsDeviceActive = mdVL4000.ParseMpiPortMask(parentMedDevice.config);
        }
        void IModVL4000.RequestInfo()
        {
        }
        int IModVL4000.ProcessFrame()
        {
            // Index of the pressure channel being parsed; it rises by one for each 32-bit sample
            // in the frame.
            int ch;
            int pressureCount;

            CSyncStreamVL.eCommand cmd = (CSyncStreamVL.eCommand)syncStream.frameCommand;
            switch (cmd)
            {
                case CSyncStreamVL.eCommand.CmdDataInf:
                    {
                        ch = 0;
                        // Inflator data frame layout: sequence byte, channel count byte, device
                        // state byte, one ignored byte, an ignored 32-bit word and an ignored
                        // 16-bit word, then one 32-bit sample per channel.
                        syncStream.ParseBegin();
                        byte seq = syncStream.ParseInt8();
                        pressureCount = syncStream.ParseInt8();
                        SetDeviceState(syncStream.ParseInt8());
                        syncStream.ParseInt8();
                        syncStream.ParseInt32();
                        syncStream.ParseInt16();
                        // The sequence is expected to rise by one and wrap as a byte; for example,
                        // after 255 the next frame must carry 0, and any gap is added to the
                        // parent device's error count.
                        if (seq != (byte)(packetSequence + 1))
                        {
                            _parentMedDevice.ErrorCountPacketSequence++;
                        }
                        packetSequence = seq;

                        // Stops when fewer than 4 bytes remain or after pressureCount samples.
                        // Because the count is checked only after a sample is handled, a count of
                        // 0 still reads one sample: ch goes from 0 to 1 and then breaks.
                        while (!syncStream.IsParseDone(4))
                        {
                            // The frequency counter counts once per frame, on channel 0, not once
                            // per sample.
                            if(ch == 0) 
                            {
                                FrequencyCounter.IncSampleCount();
                            }
                            float v = syncStream.ParseInt32();
                            // The raw value goes through the per-channel running average before
                            // scaling. For example, an averaged 80000 becomes 80000 / 400 = 200.
                            filterAvg.In(ch, (long)v);
                            v = (float)filterAvg.Out(ch, 0);
                            v = v / 400.0f;
                            SetPressure(v, ch);

                            if (ch < _wave.Length)
                            {
                                // While the display is frozen, only the latest value is kept, so
                                // the wave history does not scroll.
                                if (_parentMedDevice.frozen)
                                {
                                    _wave[ch].LastData = v;
                                }
                                else
                                {
                                    _wave[ch].Enqueue(v);
                                }
                            }
                            ch++;
                            if (ch >= pressureCount)
                            {
                                break;
                            }
                        }
                        break;
                    }
                // Status responses always return 0; only frame type 0x10 is decoded here as a
                // calibration record, and other types are skipped.
                case CSyncStreamVL.eCommand.CmdStatusResp:
                    {
                        syncStream.ParseBegin();
                        int frameType = syncStream.ParseInt16();
                        if (frameType == 0x10)
                        {
                            // Fields are read in fixed order, each only if enough bytes remain. A
                            // shorter frame leaves the trailing fields at 0, and that includes
                            // CalState.
                            CalInflator cal = new CalInflator();
                            if (!syncStream.IsParseDone(4))
                            {
                                cal.CalCRC32 = (uint)syncStream.ParseInt32();
                            }
                            if (!syncStream.IsParseDone(2))
                            {
                                cal.CalPump300 = (ushort)syncStream.ParseInt16();
                            }
                            if (!syncStream.IsParseDone(2))
                            {
                                cal.CalRightHi = (ushort)syncStream.ParseInt16();
                            }
                            if (!syncStream.IsParseDone(2))
                            {
                                cal.CalRightLo = (ushort)syncStream.ParseInt16();
                            }
                            if (!syncStream.IsParseDone(2))
                            {
                                cal.CalLeftHi = (ushort)syncStream.ParseInt16();
                            }
                            if (!syncStream.IsParseDone(2))
                            {
                                cal.CalLeftLo = (ushort)syncStream.ParseInt16();
                            }
                            if (!syncStream.IsParseDone(2))
                            {
                                cal.CalBleedHi = (ushort)syncStream.ParseInt16();
                            }
                            if (!syncStream.IsParseDone(2))
                            {
                                cal.CalBleedLo = (ushort)syncStream.ParseInt16();
                            }
                            if (!syncStream.IsParseDone(4))
                            {
                                cal.CalState = (uint)syncStream.ParseInt32();
                            }
                            // A CalState of 0 means no calibration record, so Cal1 becomes null
                            // and the inflator reads as not calibrated.
                            if (cal.CalState == 0)
                            {
                                cal = null;
                            }
                            else
                            {
                                cal.CalLastUpdate = DateTime.Now;
                                // The return value is not needed here; ValidateCrc records the
                                // outcome in cal.IsCalCRC32Valid.
                                ValidateCrc(cal);
                            }
                            ModInflatorVM.Cal1 = cal;
                            // Re-evaluates calibration now that Cal1 has changed, comparing it
                            // against the saved Cal0.
                            SetIsCalibratedInflator();
                            EnqueueFlagForEvent();
                        }
                        return 0;
                    }
                default: return -1; // unrecognized type
            }
            return 0;
        }
        /// <summary>
        /// Rebuilds the CRC input from the seven 16-bit calibration values, always in the same
        /// order, using BitConverter's platform byte order. CalCRC32 and CalState are left out. The
        /// result is stored in IsCalCRC32Valid and also returned. A null record returns false and
        /// changes nothing.
        /// </summary>
        private bool ValidateCrc(CalInflator cal)
        {
            if(cal != null)
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    WriteBytes(ms, BitConverter.GetBytes(cal.CalPump300));
                    WriteBytes(ms, BitConverter.GetBytes(cal.CalRightHi));
                    WriteBytes(ms, BitConverter.GetBytes(cal.CalRightLo));
                    WriteBytes(ms, BitConverter.GetBytes(cal.CalLeftHi));
                    WriteBytes(ms, BitConverter.GetBytes(cal.CalLeftLo));
                    WriteBytes(ms, BitConverter.GetBytes(cal.CalBleedHi));
                    WriteBytes(ms, BitConverter.GetBytes(cal.CalBleedLo));
                    if (CCrc32.Compute(ms.ToArray()) == cal.CalCRC32)
                    {
                        cal.IsCalCRC32Valid = true;
                        return true;
                    }
                }

                cal.IsCalCRC32Valid = false;
            }
            return false;
        }
        private void WriteBytes(MemoryStream stream, byte[] v)
        {
            stream.Write(v, 0, v.Length);
        }
        /// <summary>
        /// base.Power updates this.power and powerLast before the steps below, and SetCmd depends
        /// on that to decide whether a command is allowed.
        /// </summary>
        public override void Power(ePower power)
        {
            base.Power(power);

            string calConfigKey = CalConfigKey();
            // Saved calibration is reloaded when none is cached, when either key is missing, or
            // when the cached key no longer matches the current serial, for example after the
            // device serial changes.
            if (ModInflatorVM.Cal0 == null ||
                string.IsNullOrEmpty(ModInflatorVM.Cal0.CalConfigKey) ||
                string.IsNullOrEmpty(calConfigKey) ||
                !calConfigKey.Equals(ModInflatorVM.Cal0.CalConfigKey))
            {
                ModInflatorVM.Cal0 = LoadCalSaved();
            }
            // Calibration values are copied into CmdInf on every power change, even when the hold
            // case below returns before CmdInf is marked dirty.
            SetCalValues(ModInflatorVM.Cal0);

            if (this.power == ePower.off)
            {
                SetCmd(eCommandInf.CmdOff);
            }
            else
            {
                // Moving from on to hold keeps the inflator running; it returns without sending a
                // new command or setting the dirty flag.
                if (power == ePower.hold && powerLast == ePower.on)
                {
                    return;
                }
                if (this.power == ePower.on)
                {
                    // Turning on first releases all cuffs and ports and deflates, so the module
                    // starts from a known, empty state.
                    PortSet(eCuffMask.Off, ePortMask.Off, eCuffMask.Off, ePortMask.Off);
                    SetCmd(eCommandInf.CmdDeflate);
                }
            }
            syncStream.CmdInf.dirty = true;
        }
        public override void HotSwap()
        {
            base.HotSwap();
            // A swapped-in device has to report its own calibration, so the previous hardware
            // record is dropped.
            ModInflatorVM.Cal1 = null;
        }
        /// <summary>
        /// Sets IsCalibratedInflator to true only when Cal0 and Cal1 both exist, both passed their
        /// CRC check and carry the same CRC. Every other case sets it to false.
        /// </summary>
        private void SetIsCalibratedInflator()
        {
            if(parentMedDevice != null)
            {
                if(ModInflatorVM?.Cal0 != null &&
                    ModInflatorVM?.Cal1 != null)
                {
                    parentMedDevice.IsCalibratedInflator = ModInflatorVM.Cal0.IsCalCRC32Valid && ModInflatorVM.Cal1.IsCalCRC32Valid && ModInflatorVM.Cal0.CalCRC32 == ModInflatorVM.Cal1.CalCRC32;
                    return;
                }
            }
            parentMedDevice.IsCalibratedInflator = false;
        }
        private void SetCalValues(CalInflator cal)
        {
            // Runs first so that the IsCalibratedInflator check at the end sees the current Cal0
            // and Cal1.
            SetIsCalibratedInflator();

            if (cal == null)
            {
                // With no calibration, a CRC of 0 is sent and the other calibration fields in
                // CmdInf keep whatever values they had.
                syncStream.CmdInf.calCRC32 = 0;
                CLogger.Log.Warn(String.Format("Device ({0}): Inflator NOT Calibrated", parentMedDevice.deviceName));
                return;
            }
            else
            {
                syncStream.CmdInf.calCRC32 = cal.CalCRC32;
                syncStream.CmdInf.calPump300 = cal.CalPump300;
                syncStream.CmdInf.calRightHi = cal.CalRightHi;
                syncStream.CmdInf.calRightLo = cal.CalRightLo;
                syncStream.CmdInf.calLeftHi = cal.CalLeftHi;
                syncStream.CmdInf.calLeftLo = cal.CalLeftLo;
                syncStream.CmdInf.calBleedHi = cal.CalBleedHi;
                syncStream.CmdInf.calBleedLo = cal.CalBleedLo;
                CLogger.Log.Debug(string.Format("calRightHi: {0}, calLeftHi: {1}", syncStream.CmdInf.calRightHi, syncStream.CmdInf.calLeftHi));
                CLogger.Log.Debug(string.Format("calRightLo: {0}, calLeftLo: {1}", syncStream.CmdInf.calRightLo, syncStream.CmdInf.calLeftLo));
            }

            // When the saved and device calibrations do not yet agree, this asks the device for
            // its calibration. The status reply then sets Cal1 through ProcessFrame.
            if (parentMedDevice?.IsCalibratedInflator != true)
            {
                CalGet();
            }
        }
        public override void Inflate(bool PVR)
        {
            // Keepalive rises on every inflate request, including repeats of the same command.
            syncStream.CmdInf.Keepalive += 1;
            SetCmd(PVR ? eCommandInf.CmdPreset : eCommandInf.CmdInflate);
        }
        public override void Deflate()
        {
            SetCmd(eCommandInf.CmdDeflate);
        }
        /// <summary>
        /// Places a single command in CmdInf. While power is off, every command except CmdOff is
        /// ignored. If the previous command has still not been sent after one 20 ms wait, it is
        /// overwritten and a warning is logged.
        /// </summary>
        private void SetCmd(eCommandInf cmd)
        {
            if (power == ePower.off && cmd != eCommandInf.CmdOff)
            {
                return;
            }
            if(syncStream.CmdInf.dirty)
            {
                Thread.Sleep(20);
                if(syncStream.CmdInf.dirty)
                {
                    CLogger.Log.Warn("Dropped Inflate Cmd: " + syncStream.CmdInf.Cmd + ", New Cmd: " + cmd);
                }
            }           
            syncStream.CmdInf.Cmd = cmd;
            // The reported state is cleared until the next data frame reports it through
            // SetDeviceState, so old state is not read as a reply to the new command.
            DeviceState = eCommandInf.CmdNotSet; //reset
            syncStream.CmdInf.dirty = true;
        }
        public void SetDeviceState(int deviceState)
        {
            // Casting to byte first keeps only the low 8 bits of the value before it becomes the
            // enum.
            DeviceState = (eCommandInf)(byte)deviceState;
        }
        /// <summary>
        /// Returns the mask unchanged if it shares any bit with PortsAvailable; otherwise returns
        /// the lowest available single bit, or 0 if none is available. For example, available
        /// 0b0110 with mask 0b1000 gives 0b0010.
        /// </summary>
        protected byte ConverterPortMap(byte mask)
        {
            if ((PortsAvailable & mask) != 0)
            {
                return mask;
            }
            // The byte shift runs 1, 2, 4 … 128, and then 128 << 1 becomes 0 as a byte, which ends
            // the loop.
            for (byte i = 1; i > 0; i <<= 1)
            {
                if ((PortsAvailable & i) != 0)
                {
                    return i;
                }
            }
            return 0;
        }
        private byte PortMap(CModuleInflator.ePortMask port)
        {
            // Keeps only the low six bits of the port value, so for example 0x104 becomes 0x04 and
            // bits 6 and 7 stay free.
            return (byte)((int)port & 0x3F);
        }
        private bool IsDigitSizedCuff(CModuleInflator.eCuffMask mask)
        {
            if (mask == CModuleInflator.eCuffMask.Digit ||
                mask == CModuleInflator.eCuffMask.Penile)
            {
                return true;
            }
            return false;
        }
        public override void PortRightSet(CModuleInflator.eCuffMask cuff, CModuleInflator.ePortMask port)
        {
            byte oldPort = syncStream.CmdInf.Right;
            base.PortRightSet(cuff, port);
            syncStream.CmdInf.Right = PortMap(port);
            // Digit and penile cuffs set the top bit of the port byte on top of the six port bits.
            if (IsDigitSizedCuff(cuff))
            {
                syncStream.CmdInf.Right |= 0x80;
            }
            // CmdInf is marked dirty only when the port byte really changed, so repeating the same
            // setting does not resend the command.
            if(oldPort != syncStream.CmdInf.Right)
            {
                syncStream.CmdInf.dirty = true;
            }
        }
        public override void PortLeftSet(CModuleInflator.eCuffMask cuff, CModuleInflator.ePortMask port)
        {
            byte oldPort = syncStream.CmdInf.Left;
            base.PortLeftSet(cuff, port);
            syncStream.CmdInf.Left = PortMap(port);
            if (IsDigitSizedCuff(cuff))
            {
                syncStream.CmdInf.Left |= 0x80;
            }
            if (oldPort != syncStream.CmdInf.Left)
            {
                syncStream.CmdInf.dirty = true;
            }
        }
        public override void CalibratePump()
        {
            // ensure existing calibration is invalid;
            syncStream.CmdInf.calCRC32 = 0; 
            SetCmd(eCommandInf.CmdCalibratePump);
            // Clears the device record so that Calibrated() and SaveCalSaved do not use the old
            // record until a new status response arrives.
            ModInflatorVM.Cal1 = null;
        }
        public void CalGet()
        {
            SetCmd(eCommandInf.CmdCalibratePumpGet);
        }
        /// <summary>
        /// Builds the config key from the serial; for example, serial "A12" gives "calA12". A
        /// missing or blank serial gives null, and with no key calibration is neither loaded nor
        /// saved.
        /// </summary>
        public string CalConfigKey()
        {
            if(!string.IsNullOrWhiteSpace(parentMedDevice?.Serial))
            {
                return string.Format("cal{0}", parentMedDevice.Serial);
            }
            return null;
        }
        public bool Calibrated()
        {
            // Reads the property once into a local, so the null check and the read of Cal1 use the
            // same object.
            var ModInflatorVM = this.ModInflatorVM;
            if (ModInflatorVM == null)
            {
                return false;
            }
            var calState = ModInflatorVM.Cal1?.CalState;
            return (calState == 0x02) ? true : false;
        }
        /// <summary>
        /// Reads the saved calibration JSON for this serial from the device config, checks its CRC
        /// and caches the key that Power compares against. A missing key, blank JSON or a
        /// deserialization error gives null, and errors are logged. Fields marked JsonIgnore, such
        /// as CalState, load as their defaults.
        /// </summary>
        public CalInflator LoadCalSaved()
        {
            try
            {
                string calConfigKey = CalConfigKey();
                if (!string.IsNullOrWhiteSpace(calConfigKey) && parentMedDevice.config.ContainsKey(calConfigKey))
                {
                    string json = parentMedDevice.config[calConfigKey];
                    if(!string.IsNullOrWhiteSpace(json))
                    {
                        var calInflator = JsonConvert.DeserializeObject<CalInflator>(json);
                        if (calInflator != null)
                        {
                            ValidateCrc(calInflator);
                            calInflator.CalConfigKey = calConfigKey;
                        }
                        return calInflator;
                    }
                }
            }
            catch (Exception ex)
            {
                CLogger.Log.Error(ex);
            }
            return null;
        }
        /// <summary>
        /// Serializes the device-reported Cal1, not the saved Cal0, and returns the JSON string.
        /// Fields marked JsonIgnore are left out. Returns null when there is no serial or no Cal1.
        /// </summary>
        public string SaveCalSaved()
        {
            string calConfigKey = CalConfigKey();
            var cal = ModInflatorVM?.Cal1;
            if (!string.IsNullOrWhiteSpace(calConfigKey) && cal != null)
            {
                return JsonConvert.SerializeObject(cal);
            }
            return null;
        }
    }
    /// <summary>
    /// Calibration record that raises change notifications. Only the timestamp, CRC and the seven
    /// 16-bit values are written to JSON. The CRC check result, the config key and the device state
    /// are runtime-only.
    /// </summary>
    public class CalInflator : ndec.CNotifyPropertyChanged
    {
        DateTime calLastUpdate;
        [JsonIgnore]
        bool isCalCRC32Valid;
        [JsonIgnore] 
        string calConfigKey; // cached, not saved
        UInt32 calCRC32;
        [JsonIgnore]
        UInt32 calState; // 0x2 = valid calibration // not saved
        UInt16 calPump300;
        UInt16 calRightHi;
        UInt16 calRightLo;
        UInt16 calLeftHi;
        UInt16 calLeftLo;
        UInt16 calBleedHi;
        UInt16 calBleedLo;

        public DateTime CalLastUpdate { get => calLastUpdate; set => SetProperty(ref calLastUpdate, value, nameof(CalLastUpdate)); }
        [JsonIgnore]
        public bool IsCalCRC32Valid { get => isCalCRC32Valid; set => SetProperty(ref isCalCRC32Valid, value, nameof(IsCalCRC32Valid)); }
        [JsonIgnore]
        public string CalConfigKey { get => calConfigKey; set => SetProperty(ref calConfigKey, value, nameof(CalConfigKey)); }
        public uint CalCRC32 { get => calCRC32; set => SetProperty(ref calCRC32, value, nameof(CalCRC32)); }
        [JsonIgnore]
        public uint CalState { get => calState; set => SetProperty(ref calState, value, nameof(CalState)); }
        public ushort CalPump300 { get => calPump300; set => SetProperty(ref calPump300, value, nameof(CalPump300)); }
        public ushort CalRightHi { get => calRightHi; set => SetProperty(ref calRightHi, value, nameof(CalRightHi)); }
        public ushort CalRightLo { get => calRightLo; set => SetProperty(ref calRightLo, value, nameof(CalRightLo)); }
        public ushort CalLeftHi { get => calLeftHi; set => SetProperty(ref calLeftHi, value, nameof(CalLeftHi)); }
        public ushort CalLeftLo { get => calLeftLo; set => SetProperty(ref calLeftLo, value, nameof(CalLeftLo)); }
        public ushort CalBleedHi { get => calBleedHi; set => SetProperty(ref calBleedHi, value, nameof(CalBleedHi)); }
        public ushort CalBleedLo { get => calBleedLo; set => SetProperty(ref calBleedLo, value, nameof(CalBleedLo)); }
    }
    /// <summary>
    /// Cal0 is the calibration loaded from config and Cal1 the one last reported by the device.
    /// Setters are internal, so only this assembly replaces them.
    /// </summary>
    public class ModInflatorVM : ndec.CNotifyPropertyChanged
    {
        CalInflator cal0;
        public CalInflator Cal0 { get => cal0; internal set => SetProperty(ref cal0, value, nameof(Cal0)); }
        CalInflator cal1;
        public CalInflator Cal1 { get => cal1; internal set => SetProperty(ref cal1, value, nameof(Cal1)); }
    }
}
