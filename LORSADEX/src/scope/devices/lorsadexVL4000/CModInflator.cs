/*
 * Drives the inflator module. It turns inflator data frames from the shared sync stream into
 * averaged, scaled pressure samples for two waves. It turns calibration status replies into a
 * CalInflator record. It also stages commands, port choices and calibration values in the stream's
 * CmdInf block and sets its dirty flag. ModInflatorVM holds two calibrations: Cal0 is loaded from
 * the device config when power changes, and Cal1 is the one the device reports. The inflator
 * counts as calibrated only when both exist, both pass the CRC check and both carry the same CRC.
 * ProcessFrame reads whatever frame the stream currently holds, so it must run after the stream
 * has received that frame.
 */
using System;
using drabetia.share.utils;
using lorsadex.data.scope.wave;
using Newtonsoft.Json;
using lorsadex.data.filters;
using System.IO;
using lorsadex.data.common;

namespace lorsadex.scope.devices.lorsadexVL4000
{
    /// <summary>
    /// Inflator module; handles CmdDataInf and CmdStatusResp frames, and turns power, port and
    /// calibration calls into CmdInf fields.
    /// </summary>
    public class CModInflator : CModuleInflator, IModVL4000
    {
        /// <summary>
        /// Sets the channel count of both filters. Only the first two channels have waves; a third
        /// channel is averaged and passed to SetPressure but not shown on a wave.
        /// </summary>
        const int numPressureChannels = 3;

        /// <summary>
        /// Stream this module parses frames from and writes its outgoing CmdInf block to; setting
        /// CmdInf.dirty marks that block to be sent.
        /// </summary>
        private CSyncStreamVL syncStream;

        /// <summary>
        /// Two pressure waves at 150 samples per second over 0 to 4000; index r in ProcessFrame
        /// selects the wave.
        /// </summary>
        private lorsadex.data.scope.wave.CWave[] _wave;
        private lorsadex.data.filters.CFilterExponential filterExp;
        /// <summary>
        /// Running average over each raw pressure channel, applied before the division by 400 in
        /// ProcessFrame.
        /// </summary>
        private CFilterAvgerageRunning<long> filterAvg;

        /// <summary>
        /// Calibration pair compared by SetIsCalibratedInflator: Cal0 is loaded from config, Cal1
        /// is read from the device.
        /// </summary>
        public ModInflatorVM ModInflatorVM { get; private set; }

        public CModInflator(CMedDevice parentMedDevice, CSyncStreamVL syncStream) : base (parentMedDevice)
        {
            ModInflatorVM = new ModInflatorVM();
            this.syncStream = syncStream;

            _wave = new CWave[2];
            decimal rate = 150;
            _wave[0] = new CWave(rate, 0, 4000, eModality.InflatorPressure);
            _wave[1] = new CWave(rate, 0, 4000, eModality.InflatorPressure);
            _wave[0].Init(parentMedDevice.WaveBufSizeSeconds);
            _wave[1].Init(parentMedDevice.WaveBufSizeSeconds);
            SetWaves(_wave);

            // Expects 150 Hz; ProcessFrame counts one sample per data frame, on channel 0 only.
            FrequencyCounter = new CFrequencyCounter((int)rate, true, "Inflator", 60);

            double lowPassFc = CFilterExponential.GetExpX(5, rate);
            filterExp = new lorsadex.data.filters.CFilterExponential(numPressureChannels, lowPassFc, numPressureChannels);
            filterAvg = new CFilterAvgerageRunning<long>(numPressureChannels, 16, 1, 4);

            // 63 is 0x3F, the same six low bits that PortMap keeps from a port value.
            PortsDeviceImplemented = 63;
            PortsDeviceActive = mdVL4000.ParseMpiPortMask(parentMedDevice.config);
        }

        void IModVL4000.RequestInfo()
        {
        }

        /// <summary>
        /// Returns 0 for both handled commands, including a status reply with a code other than 16,
        /// and -1 for any other command.
        /// </summary>
        int IModVL4000.ProcessFrame()
        {
            int r;

            CSyncStreamVL.eCommand cmd = (CSyncStreamVL.eCommand)syncStream.frameCommand;
            switch (cmd)
            {
                case CSyncStreamVL.eCommand.CmdDataInf:
                {
                    r = 0;
                    byte h;
                    int len;

                    // Header layout: sequence byte, sample count byte, signed device state, then
                    // an int8, an int32 and an int16 that are read only to move past them.
                    syncStream.ParseBegin();
                    h = syncStream.ParseUInt8();
                    len = syncStream.ParseUInt8();

                    SetDeviceState(syncStream.ParseInt8());
                    syncStream.ParseInt8();
                    syncStream.ParseInt32();
                    syncStream.ParseInt16();

                    // check packet sequence
                    packetSequence = (byte)(packetSequence + 1);
                    if (h != packetSequence)
                    {
                        _parentMedDevice.ErrorCountPacketSequence++;
                        packetSequence = h;
                    }


                    // Reads one 32-bit sample per channel while at least 4 bytes remain and stops
                    // after len samples. Because r is tested after the increment, a len of 0 still
                    // reads one sample.
                    while (true)
                    {
                        if (syncStream.IsParseDone(4))
                        {
                            break;
                        }

                        if (r == 0)
                        {
                            FrequencyCounter.IncSampleCount();
                        }

                        // The raw integer is averaged on channel r and then divided by 400; for
                        // example, an average of 40000 becomes 100.
                        float pressure = syncStream.ParseInt32();
                        filterAvg.In(r, (long)pressure);
                        pressure = filterAvg.Out(r, 0);

                        pressure /= 400;

                        SetPressure(pressure, r);
                        // Every channel reaches SetPressure, but only channels 0 and 1 have a wave
                        // to store into.
                        if (r < _wave.Length)
                        {
                            // While frozen only LastData is updated, so the wave buffer stays
                            // unchanged while the newest value is still kept.
                            if (_parentMedDevice.frozen)
                            {
                                    _wave[r].LastData = pressure;
                            }
                            else
                            {
                                _wave[r].Enqueue(pressure);
                            }
                        }

                        r++;

                        if (r >= len)
                            break;
                    }

                }
                break;

                case CSyncStreamVL.eCommand.CmdStatusResp:
                    {
                        syncStream.ParseBegin();
                        // Status code 16 is the only code parsed as a calibration block; any other
                        // code leaves the switch and returns 0.
                        uint sc = syncStream.ParseUInt16();
                        if (sc == 16)
                        {
                            var cal = new CalInflator();
                            // Each field is read only when enough bytes remain, so a short reply
                            // leaves later fields at zero. Because CalState comes last, a
                            // truncated reply gives CalState 0 and the block is discarded below.
                            if (!syncStream.IsParseDone(4))
                                cal.CalCRC32 = syncStream.ParseUInt32();

                            if (!syncStream.IsParseDone(2))
                                cal.CalPump300 = syncStream.ParseUInt16();

                            if (!syncStream.IsParseDone(2))
                                cal.CalPump350 = syncStream.ParseUInt16();

                            if (!syncStream.IsParseDone(2))
                                cal.CalBackPressure1 = syncStream.ParseUInt16();

                            if (!syncStream.IsParseDone(2))
                                cal.CalBackPressure2 = syncStream.ParseUInt16();

                            if (!syncStream.IsParseDone(2))
                                cal.CalRightHi = syncStream.ParseUInt16();

                            if (!syncStream.IsParseDone(2))
                                cal.CalRightLo = syncStream.ParseUInt16();

                            if (!syncStream.IsParseDone(2))
                                cal.CalLeftHi = syncStream.ParseUInt16();

                            if (!syncStream.IsParseDone(2))
                                cal.CalLeftLo = syncStream.ParseUInt16();

                            if (!syncStream.IsParseDone(2))
                                cal.CalBleedHi = syncStream.ParseUInt16();

                            if (!syncStream.IsParseDone(2))
                                cal.CalBleedLo = syncStream.ParseUInt16();

                            if(!syncStream.IsParseDone(4))
                                cal.CalState = syncStream.ParseUInt32();

                            // CalState 0 turns into a null Cal1. Otherwise the block is
                            // timestamped and ValidateCrc sets IsCalCRC32Valid.
                            if (cal.CalState == 0)
                            {
                                cal = null;

                            }
                            else
                            {
                                cal.CalLastUpdate = DateTime.Now;
                                ValidateCrc(cal);
                            }

                            // Cal1 must be assigned before SetIsCalibratedInflator, which compares
                            // it against Cal0.
                            ModInflatorVM.Cal1 = cal;
                            SetIsCalibratedInflator();

                            EnqueueFlagForEvent();

                            return 0;
                        }
                    }
                    break;

                default:
                    return -1;
            }

            return 0;

        }

        /// <summary>
        /// Writes the ten 16-bit calibration values in a fixed order, using BitConverter and so the
        /// machine's byte order, into a 20-byte buffer. It computes CRC32 over that buffer and
        /// compares the result with CalCRC32. CalCRC32 and CalState are not part of the checked
        /// bytes, and reordering these writes changes the result. Returns false without changing
        /// anything when cal is null.
        /// </summary>
        private bool ValidateCrc(CalInflator cal)
        {
            if (cal != null)
            {
                using (var crcBytes = new MemoryStream())
                {
                    WriteBytes(crcBytes, BitConverter.GetBytes(cal.CalPump300));
                    WriteBytes(crcBytes, BitConverter.GetBytes(cal.CalPump350));
                    WriteBytes(crcBytes, BitConverter.GetBytes(cal.CalBackPressure1));
                    WriteBytes(crcBytes, BitConverter.GetBytes(cal.CalBackPressure2));
                    WriteBytes(crcBytes, BitConverter.GetBytes(cal.CalRightHi));
                    WriteBytes(crcBytes, BitConverter.GetBytes(cal.CalRightLo));
                    WriteBytes(crcBytes, BitConverter.GetBytes(cal.CalLeftHi));
                    WriteBytes(crcBytes, BitConverter.GetBytes(cal.CalLeftLo));
                    WriteBytes(crcBytes, BitConverter.GetBytes(cal.CalBleedHi));
                    WriteBytes(crcBytes, BitConverter.GetBytes(cal.CalBleedLo));

                    var compCrc = CCrc32.Compute(crcBytes.ToArray());

                    if (compCrc == cal.CalCRC32)
                    {
                        cal.IsCalCRC32Valid = true;
                        return true;
                    }
                }

                cal.IsCalCRC32Valid = false;
            }

            return false;
        }

        private void WriteBytes(System.IO.MemoryStream stream, byte[] v)
        {
            stream.Write(v, 0, v.Length);
        }

        /// <summary>
        /// Runs after the base class has updated the power state. Cal0 is reloaded when it is
        /// missing, has no key, or is keyed to a serial other than the current one. Cal0, possibly
        /// null, is then pushed into CmdInf.
        /// </summary>
        public override void Power(ePower power)
        {

            base.Power(power);

            string configref = CalConfigKey();


            if (ModInflatorVM.Cal0 == null || string.IsNullOrEmpty(ModInflatorVM.Cal0.CalConfigKey) || string.IsNullOrEmpty(configref) || !configref.Equals(ModInflatorVM.Cal0.CalConfigKey))
            {
                ModInflatorVM.Cal0 = LoadCalSaved();
            }

            SetCalValues(ModInflatorVM.Cal0);

            // Off sends CmdOff. Turning on clears both port selections and deflates. Switching
            // from On to AC returns early, so no new command is sent and dirty is not set.
            if (this.power == ePower.off)
            {
                SetCmd(eCommandInf.CmdOff);
            }
            else
            {
                if (power == ePower.AC && powerLast == ePower.On)
                    return;

                if (this.power == ePower.On)
                {
                    PortSet(eCuffMask.Off, ePortMask.Off, eCuffMask.Off, ePortMask.Off);
                    SetCmd(eCommandInf.CmdDeflate);
                }
            }

            syncStream.CmdInf.dirty = true;
        }

        /// <summary>
        /// Sets dirty again so the current CmdInf block is sent again after a hot cycle.
        /// </summary>
        public override void HotCycle()
        {
            base.HotCycle();
            syncStream.CmdInf.dirty = true;
        }

        /// <summary>
        /// Drops the device-reported calibration so it has to be read again; the saved Cal0 is
        /// kept.
        /// </summary>
        public override void HotSwap()
        {
            base.HotSwap();

            ModInflatorVM.Cal1 = null;
        }
            


        /// <summary>
        /// Sets IsCalibratedInflator to true only when Cal0 and Cal1 both exist, both CRCs are
        /// valid and both CRC values are equal; any other case gives false.
        /// </summary>
        private void SetIsCalibratedInflator()
        {
            if (parentMedDevice == null)
                return;

            if (ModInflatorVM?.Cal0?.IsCalCRC32Valid == true && ModInflatorVM?.Cal1?.IsCalCRC32Valid == true &&
                ModInflatorVM.Cal0.CalCRC32 == ModInflatorVM.Cal1.CalCRC32)
                parentMedDevice.IsCalibratedInflator = true;
            else
                parentMedDevice.IsCalibratedInflator = false;
        }

        /// <summary>
        /// Recomputes the calibrated flag first. A null cal only zeroes calCRC32 and leaves the
        /// other CmdInf calibration fields as they were.
        /// </summary>
        private void SetCalValues(CalInflator cal)
        {
            SetIsCalibratedInflator();

            if (cal == null)
            {
                syncStream.CmdInf.calCRC32 = 0;
                CLogger.Log.Warn($"Device ({parentMedDevice.deviceName}): Inflator NOT Calibrated");
                return;
            }

            syncStream.CmdInf.calCRC32 = cal.CalCRC32;
            syncStream.CmdInf.calPump300 = cal.CalPump300;
            syncStream.CmdInf.calPump350 = cal.CalPump350;
            syncStream.CmdInf.calBackPressure1 = cal.CalBackPressure1;
            syncStream.CmdInf.calBackPressure2 = cal.CalBackPressure2;
            syncStream.CmdInf.calRightHi = cal.CalRightHi;
            syncStream.CmdInf.calRightLo = cal.CalRightLo;
            syncStream.CmdInf.calLeftHi = cal.CalLeftHi;
            syncStream.CmdInf.calLeftLo = cal.CalLeftLo;
            syncStream.CmdInf.calBleedHi = cal.CalBleedHi;
            syncStream.CmdInf.calBleedLo = cal.CalBleedLo;

            CLogger.Log.Debug($"calRightHi: {syncStream.CmdInf.calRightHi}, calLeftHi: {syncStream.CmdInf.calLeftHi}");
            CLogger.Log.Debug($"calRightLo: {syncStream.CmdInf.calRightLo}, calLeftLo: {syncStream.CmdInf.calLeftLo}");

            // Flags is set to 3 only when the parent does not report the inflator as calibrated;
            // otherwise Flags is left unchanged.
            if (parentMedDevice?.IsCalibratedInflator != true)
                syncStream.CmdInf.Flags = 3;
        }





        /// <summary>
        /// Increments Keepalive on every inflate request. PVR chooses CmdPreset instead of
        /// CmdInflate.
        /// </summary>
        public override void Inflate(bool PVR)
        {
            syncStream.CmdInf.Keepalive++;

            SetCmd(PVR ? eCommandInf.CmdPreset : eCommandInf.CmdInflate);
        }

        public override void Deflate()
        {
            SetCmd(eCommandInf.CmdDeflate);
        }

        void SetCmd(eCommandInf cmd)
        {
            SetCmd(cmd, false);
        }

        /// <summary>
        /// While power is off only CmdOff passes, unless forced. DeviceState is reset to CmdNotSet
        /// so it reads as unset until the next data frame reports the state through SetDeviceState.
        /// </summary>
        void SetCmd(eCommandInf cmd, bool forceCmd)
        {
            if (!forceCmd && power == ePower.off && (byte)cmd != (byte)eCommandInf.CmdOff)
                return;

            syncStream.CmdInf.Cmd = cmd;
            DeviceState = eCommandInf.CmdNotSet;
            syncStream.CmdInf.dirty = true;
        }

        public void SetDeviceState(int deviceState)
        {
            DeviceState = (eCommandInf)deviceState;
        }

        /// <summary>
        /// Returns mask when it shares any bit with PortsAvailable, otherwise the lowest available
        /// single bit, otherwise 0. Example: available 0b0110 and mask 0b0001 give 0b0010. Shifting
        /// the byte past 0x80 gives 0, which ends the loop after eight bits.
        /// </summary>
        protected byte ConverterPortMap(byte mask)
        {
            if ((PortsAvailable & mask) != 0)
                return mask;

            for (byte m = 0x01; m > 0; m <<= 1)
            {
                if ((PortsAvailable & m) != 0)
                    return m;
            }

            return 0;
        }

        private byte PortMap(ePortMask port)
        {
            return (byte)((int)port & 0x3f);
        }

        private bool IsDigitSizedCuff(eCuffMask mask)
        {
            if (mask == eCuffMask.Digit || mask == eCuffMask.Penile)
                return true;

            return false;
        }

        /// <summary>
        /// The right port byte holds the port in its low six bits, with bit 7 set for digit or
        /// penile cuffs. Dirty is set only when that byte actually changes.
        /// </summary>
        public override void PortRightSet(eCuffMask cuff, ePortMask port)
        {
            byte oldRightPort = syncStream.CmdInf.Right;

            base.PortRightSet(cuff, port);
            syncStream.CmdInf.Right = PortMap(port);

            if (IsDigitSizedCuff(cuff))
                syncStream.CmdInf.Right |= 0x80;

            if (oldRightPort != syncStream.CmdInf.Right)
                {
                syncStream.CmdInf.dirty = true;
            }
        }

        /// <summary>
        /// Same as the right side, using CmdInf.Left.
        /// </summary>
        public override void PortLeftSet(eCuffMask cuff, ePortMask port)
        {
            byte oldLeftPort = syncStream.CmdInf.Left;

            base.PortLeftSet(cuff, port);
            syncStream.CmdInf.Left = PortMap(port);

            if (IsDigitSizedCuff(cuff))
                syncStream.CmdInf.Left |= 0x80;

            if (oldLeftPort != syncStream.CmdInf.Left)
            {
                syncStream.CmdInf.dirty = true;
            }
        }




        /// <summary>
        /// Zeroes the CRC sent to the device, asks for CalInit and discards Cal1. Because the
        /// command is not forced, nothing happens while power is off.
        /// </summary>
        public override void CalibratePump()
        {
            syncStream.CmdInf.calCRC32 = 0;

            SetCmd(eCommandInf.CalInit);
            ModInflatorVM.Cal1 = null;
        }


        /// <summary>
        /// Sends cal status request to computer of the pump cal
        /// </summary>
        public void CalGet()
        {
            // Forced, so the status request is sent even while power is off; ProcessFrame handles
            // the CmdStatusResp reply.
            SetCmd(eCommandInf.CmdStatus, true);
        }

        /// <summary>
        /// The key is "cal" followed by the serial, so serial 123 gives "cal123". It is null when
        /// the serial is missing or blank, which stops both loading and saving.
        /// </summary>
        public string CalConfigKey()
        {
            if (!string.IsNullOrWhiteSpace(parentMedDevice?.Serial))
            {
                return $"cal{parentMedDevice.Serial}";
            }
            return null;
        }

        /// <summary>
        /// True only when the device-reported CalState is 2.
        /// </summary>
        public bool Calibrated() => ModInflatorVM?.Cal1?.CalState == 2;


        /// <summary>
        /// Deserializes the JSON stored under the serial's key. It checks the CRC and records the
        /// key, which LoadCalSaved's caller, Power, later compares. Parse or lookup exceptions are
        /// logged and return null.
        /// </summary>
        public CalInflator LoadCalSaved()
        {

            try
            {
                string calConfigKey = CalConfigKey();
                if (!string.IsNullOrWhiteSpace(calConfigKey) && parentMedDevice.config.ContainsKey(calConfigKey))
                {
                    var calInfSerialSaved = parentMedDevice.config[calConfigKey];
                    if (!string.IsNullOrWhiteSpace(calInfSerialSaved))
                    {
                        var cal = JsonConvert.DeserializeObject<CalInflator>(calInfSerialSaved);
                        if (cal != null)
                        {
                            ValidateCrc(cal);
                            cal.CalConfigKey = calConfigKey;
                        }

                        return cal;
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
        /// Only serializes Cal1 and returns the JSON; it does not write to the config. Returns null
        /// when there is no key or no Cal1.
        /// </summary>
        public string SaveCalSaved()
        {
            var key = CalConfigKey();
            var cal = ModInflatorVM?.Cal1;
            if (!string.IsNullOrWhiteSpace(key) && cal != null)
            {
                var calInfSerial = JsonConvert.SerializeObject(cal);
                return calInfSerial;
            }

            return null;
        }

    }



    /// <summary>
    /// Calibration record. The CRC check result, the config key and CalState are marked JsonIgnore
    /// and are not saved, so a loaded record has CalState 0 and gets its validity recomputed.
    /// </summary>
    public class CalInflator : CNotifyPropertyChanged
    {
        DateTime calLastUpdate;
        public DateTime CalLastUpdate
        {
            get => calLastUpdate;
            set => SetProperty(ref calLastUpdate, value);
        }

        [JsonIgnore]
        private bool isCalCRC32Valid;
        [JsonIgnore]
        public bool IsCalCRC32Valid
        {
            get => isCalCRC32Valid;
            set => SetProperty(ref isCalCRC32Valid, value);
        }


        [JsonIgnore]
        private string calConfigKey;
        [JsonIgnore]
        public string CalConfigKey
        {
            get => calConfigKey;
            set => SetProperty(ref calConfigKey, value);
        }

        private uint calCRC32;
        public uint CalCRC32
        {
            get => calCRC32;
            set => SetProperty(ref calCRC32, value);
        }

        [JsonIgnore]
        private uint calState;
        [JsonIgnore]
        public uint CalState
        {
            get => calState;
            set => SetProperty(ref calState, value);
        }


        private ushort calPump300;
        public ushort CalPump300
        {
            get => calPump300;
            set => SetProperty(ref calPump300, value);
        }

        private ushort calPump350;
        public ushort CalPump350
        {
            get => calPump350;
            set => SetProperty(ref calPump350, value);
        }

        private ushort calBackPressure1;
        public ushort CalBackPressure1
        {
            get => calBackPressure1;
            set => SetProperty(ref calBackPressure1, value);
        }

        private ushort calBackPressure2;
        public ushort CalBackPressure2
        {
            get => calBackPressure2;
            set => SetProperty(ref calBackPressure2, value);
        }

        private ushort calRightHi;
        public ushort CalRightHi
        {
            get => calRightHi;
            set => SetProperty(ref calRightHi, value);
        }

        private ushort calRightLo;
        public ushort CalRightLo
        {
            get => calRightLo;
            set => SetProperty(ref calRightLo, value);
        }

        private ushort calLeftHi;
        public ushort CalLeftHi
        {
            get => calLeftHi;
            set => SetProperty(ref calLeftHi, value);
        }

        private ushort calLeftLo;
        public ushort CalLeftLo
        {
            get => calLeftLo;
            set => SetProperty(ref calLeftLo, value);
        }

        private ushort calBleedHi;
        public ushort CalBleedHi
        {
            get => calBleedHi;
            set => SetProperty(ref calBleedHi, value);
        }

        private ushort calBleedLo;
        public ushort CalBleedLo
        {
            get => calBleedLo;
            set => SetProperty(ref calBleedLo, value);
        }
    }


    /// <summary>
    /// Holds the two calibrations compared by CModInflator. Setters are internal so only this
    /// assembly can assign them, and each change raises a property-change notification.
    /// </summary>
    public class ModInflatorVM : CNotifyPropertyChanged
    {

        private CalInflator cal0;

        public CalInflator Cal0
        {
            get => cal0;
            internal set => SetProperty(ref cal0, value);
        }

        private CalInflator cal1;
        public CalInflator Cal1
        {
            get => cal1;
            internal set => SetProperty(ref cal1, value);
        }
    }

}
