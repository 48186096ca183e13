/*
 * Turns PVR data frames from the shared sync stream into two 150 Hz waveform channels, and sets
 * the PVR command that goes back through the same stream. ProcessFrame checks the packet sequence,
 * then reads right/left sample pairs, filters each value and either queues it on its wave or, when
 * the device is frozen, stores it only as the last value. Power looks up the inflator module
 * whenever the module is not off. While that inflator reports its preset state, both waves are
 * flattened by zeroing their scale, and the saved scales are put back once it leaves that state.
 * Power, HotCycle and SetSides all edit the shared CmdPvr and raise its dirty flag.
 */
using System;
using System.Linq;

using drabetia.share.utils;

using lorsadex.data.scope.wave;

namespace lorsadex.scope.devices.lorsadexVL4000 {
    internal class CModPVR : CModulePVR, IModVL4000 {
        private CSyncStreamVL syncStream;
        private CWave[] _wave;
        private const int numChannels = 2;
        /// <summary>
        /// Holds each channel's Scale as it was just before the waves were flattened, so it can be
        /// restored when data flows again.
        /// </summary>
        private double[] oldScale = new double[numChannels];
        /// <summary>
        /// Per-channel countdown of samples until the next auto-scale; it starts at 0, so the first
        /// sample on each channel triggers one.
        /// </summary>
        private int[] autoDCcount = new int[numChannels];
        private int[] dataRL = new int[numChannels];
        private CFilterPleth filter;
        private CFilterDerivative FilterDerivative1;
        internal const string ModComCmd = "pvr";
        /// <summary>
        /// Stays null until Power runs with any state but Off; while it is null, IsDataReady always
        /// returns true.
        /// </summary>
        private IModInflator modINF;
        public bool IsDataReset { get; private set; }

        public CModPVR(CMedDevice parentMedDevice, CSyncStreamVL syncStream) : base(parentMedDevice) {
            ///////////////////////////
            this.syncStream = syncStream;
            _wave = new CWave[numChannels];
            SampleRate = 150;

            for (int i = 0; i < numChannels; i++) {
                _wave[i] = new CWave(SampleRate, int.MinValue, int.MaxValue,
                    eModality.Pleth) { GridSizeHeightMM = CMedDevices.GridSizeHeightMM,
                    ScaleADC = 1e-3 }; //mV
                _wave[i].Init(parentMedDevice.WaveBufSizeSeconds);
            }
            SetWaves(_wave);
            FrequencyCounter = new CFrequencyCounter(48000, true, "PVR", 60);
            InitFilter();
            ///////////////////////////
            modINF = null;
        }

        void InitFilter() {
            filter = new CFilterPleth(2);
            FilterDerivative1 = new CFilterDerivative(numChannels, 16, 1, 1);
        }

        /// <summary>
        /// Returns false only when an inflator module is present and reports CmdPreset.
        /// </summary>
        private bool IsDataReady(){
            //pressure curve data cannot flow unless state is run/stop
            if (modINF != null && modINF.DeviceState == eCommandInf.CmdPreset)//prime state
                return false;
            return true;
        }

        void IModVL4000.RequestInfo() {
        }

        int IModVL4000.ProcessFrame() {
            int chan;

            //============================
            if (syncStream.frameCommand == (byte)CSyncStreamVL.eCommand.CmdDataPvr) {
                syncStream.ParseBegin();
                //Sequential number
                byte sequence = syncStream.ParseInt8();
                // This second header byte is read and ignored.
                syncStream.ParseInt8();
                // A sequence number is expected to be one more than the last; on a mismatch one
                // error is counted and the counter resyncs to the received value, so a single gap
                // is counted once.
                if (sequence != ++packetSequence) {
                    _parentMedDevice.ErrorCountPacketSequence++;
                    packetSequence = sequence;
                }
                // Each pass parses one right/left pair and counts it as one sample until
                // IsParseDone(6) reports the payload finished.
                while (!syncStream.IsParseDone(6)) {
                    syncStream.ParseIntAdc24Pair(
                        out dataRL[0],
                        out dataRL[1]
                    );
                    FrequencyCounter.IncSampleCount();
                    for (chan = 0; chan < numChannels; chan++) {
                        int x = dataRL[chan];
                        //Filter PVR
                        if (filter.In(chan, x)) {
                            x = (int)filter.Out(chan, x);
                            if (IsDataReady()){
                                // Blanking and restoring are checked only on channel 0, so each
                                // happens once per pair while the inner loops update both waves.
                                if (IsDataReset && chan == 0) {
                                    IsDataReset = false;
                                    for (int i = 0; i < numChannels; i++) {
                                        // Scale is set after AutoScale, so the saved value wins
                                        // over whatever AutoScale chose, and Clear discards the
                                        // data kept during the flat period.
                                        _wave[i].AutoScale(_wave[i].GridSizeHeightMM, 0, 0.5m);
                                        _wave[i].Clear();
                                        _wave[i].Scale = oldScale[i];
                                        _wave[i].SizePosChangeEnd();
                                    }
                                }
                            }
                            else {
                                if (!IsDataReset && chan == 0) {//set flag once
                                    IsDataReset = true;
                                    for (int i = 0; i < numChannels; i++) {
                                        // The current scale must be saved before zeroing it, or
                                        // the restore step would have nothing to return to.
                                        oldScale[i] = _wave[i].Scale;
                                        _wave[i].Scale = 0;
                                        _wave[i].SizePosChangeEnd();
                                    }
                                }
                            }
                            // While frozen, only LastData changes; nothing is queued and the
                            // auto-scale countdown does not move.
                            if (_parentMedDevice.frozen) {
                                _wave[chan].LastData = x;
                            }
                            else {
                                // The post-decrement fires once the count reaches 0; it then
                                // reloads to 150 * 5 = 750, so auto-scale runs about every 751
                                // samples, or about 5 s.
                                if (autoDCcount[chan]-- <= 0) {
                                    autoDCcount[chan] = (int)_wave[chan].SampleRate * 5;

                                    // Auto-scaling is skipped whenever the wave has a high-pass
                                    // cutoff above 0.
                                    if (_wave[chan].HPF_Fc <= 0) {
                                        _wave[chan].AutoScale(_wave[chan].GridSizeHeightMM, 1, 4);
                                        _wave[chan].SizePosChangeEnd();
                                    }
                                }

                                _wave[chan].Enqueue((float)x);
                            }
                        }
                    }
                }
            }
            else return -1;

            // Returns 0 for a handled PVR frame and -1 for any other frame command.
            return 0;
        }

        public override void Power(ePower power) {
            base.Power(power);
            // base.Power has already stored the new state, so this.power is the requested state.
            if (this.power == ePower.Off) {
                syncStream.CmdPvr.Cmd = CSyncStreamVL.eCommandPleth.CmdOff;
            }
            else {
                modINF = CMedDevices.GetModule(eModule.VI4100_Inf, parentMedDevice) as IModInflator;
                // Going from Stop to Run returns here, which leaves the command, the ADC scale and
                // the dirty flag unchanged.
                if (power == ePower.Run && powerLast == ePower.Stop) {
                    return;
                }
                if (this.power == ePower.Stop) {
                    syncStream.CmdPvr.Cmd = CSyncStreamVL.eCommandPleth.CmdAC;
                    syncStream.CmdPvr.Right = 1; //Right ignored
                    syncStream.CmdPvr.Left = 1; //Left ignored
                }
            }

            if (_wave != null && _wave.Count() > 1) {
                // DeviceFlags comes from the serial number that CModSys.SerialFormat parses, and
                // this bit selects the ADC scale for both channels.
                if ((parentMedDevice.DeviceFlags & 0x2000000000000) != 0) {
                    _wave[0].ScaleADC = 1e-3;
                    _wave[1].ScaleADC = 1e-3;
                }
                else {
                    _wave[0].ScaleADC = 0.875 * 2;
                    _wave[1].ScaleADC = 0.875 * 2;
                }
            }
            syncStream.CmdPvr.dirty = true;
        }
        public override void HotCycle() {
            base.HotCycle();
            syncStream.CmdPvr.dirty = true;
        }
        /// <summary>
        /// Both sides are cast to byte, so only the low 8 bits are kept (257 becomes 1); dirty is
        /// raised only when a stored value actually changes.
        /// </summary>
        public override void SetSides(int right, int left) {
            if (syncStream.CmdPvr.Right != (byte)right){
                syncStream.CmdPvr.Right = (byte)right;
                syncStream.CmdPvr.dirty = true;
            }
            if (syncStream.CmdPvr.Left != (byte)left){
                syncStream.CmdPvr.Left = (byte)left;
                syncStream.CmdPvr.dirty = true;
            }
        }

        public override void DebugFilters(bool on) {
            if (filter != null)
                filter.FiltersOn = on;
        }
    }
}
