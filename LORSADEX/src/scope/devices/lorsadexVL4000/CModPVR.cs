/*
 * Turns two-channel sample frames from the shared sync stream into filtered, auto-scaled points on
 * two waves, and sets up this module's outgoing command. ProcessFrame checks the frame's sequence
 * byte, then reads pairs of 24-bit ADC values and passes each through a per-channel filter. Unless
 * the device is frozen, it appends each value to its channel's wave. The inflator module fetched
 * in Power gates the display: while it reports a preset state both waves are flagged for a display
 * reset, and once it leaves that state they are cleared. Power, HotCycle and SetSides only change
 * the pending CmdPvr fields and mark it dirty so that it is re-sent.
 */
using lorsadex.data.scope.wave;
using lorsadexVL.COM;
using drabetia.share.utils;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace lorsadex.scope.devices.lorsadexVL4000
    {
    internal class CModPVR : CModulePVR, IModVL4000
        {
        /// <summary>
        /// Sizes every per-channel array; channel 0 takes the first value of each parsed ADC pair
        /// and channel 1 the second.
        /// </summary>
        private const int numChannels = 2;
        private CSyncStreamVL syncStream;
        private CWave[] _wave;
        private CFilterPleth filter;

        CFilterDerivative FilterDerivative1;

        internal const string ModComCmd = "pvr";

        private IModInflator modINF;
        private bool isRawDataDump;

        private double[] oldScale = new double[numChannels];

        /// <summary>
        /// Per-channel countdown, in samples, to the next auto-scale attempt; at 150 Hz it is
        /// reloaded with 15 after an attempt, or 37 after a failed attempt or a data reset.
        /// </summary>
        private int[] autoDCcount = new int[numChannels];
        private int[] dataRL = new int[numChannels];

        private List<int>[] rawDataDump = new List<int>[2];


        public CModPVR(CMedDevice parentMedDevice, CSyncStreamVL syncStream) : base(parentMedDevice)
            {
            this.syncStream = syncStream;

            _wave = new CWave[numChannels];
            // Used for the wave buffers and for the auto-scale countdown intervals derived from
            // it.
            SampleRate = 150;
            for (int c = 0; c < numChannels; c++)
                {
                // The initial ScaleADC of 0.001 is overwritten in Power, which picks 0.001 or 1.75
                // from a device flag bit.
                _wave[c] = new CWave(SampleRate, int.MinValue, int.MaxValue, eModality.PG)
                    {
                    GridSizeHeightMM = CMedDevices.GridSizeHeightMM,
                    ScaleADC = 0.001
                    };
                _wave[c].Init(parentMedDevice.WaveBufSizeSeconds);
                }

            SetWaves(_wave);

            FrequencyCounter = new CFrequencyCounter(48000, freqOn: true, "PVR", 60);

            InitFilter();
            // While this stays null, IsDataReady returns true, so samples reach the waves before
            // Power has run.
            modINF = null;
            }


        void InitFilter()
            {
            filter = new CFilterPleth(numChannels);
            FilterDerivative1 = new CFilterDerivative(numChannels, 16, 1, 1);
            }

        void IModVL4000.RequestInfo()
            {
            }

        /// <summary>
        /// Returns false only while an inflator module is attached and reports CmdPreset; with no
        /// inflator, data always counts as ready.
        /// </summary>
        private bool IsDataReady()
            {
            if (modINF != null)
                {
                if (modINF?.DeviceState == eCommandInf.CmdPreset)
                    return false;
                }

            return true;
            }

        /// <summary>
        /// Becomes true when data turns not ready, and false again once data is ready and both
        /// waves have been cleared.
        /// </summary>
        public bool IsDataReset { get; private set; }

        /// <summary>
        /// Returns -1 for any frame command this module does not handle, and 0 after consuming one
        /// it does.
        /// </summary>
        int IModVL4000.ProcessFrame()
            {
            if ((byte)syncStream.frameCommand == 0x23)
                {
                int c = 0;
                syncStream.ParseBegin();

                byte packetSequenceNew = syncStream.ParseUInt8();
                // The second header byte is read and discarded.
                syncStream.ParseInt8();

                // The comparison wraps through a byte, so after 255 the expected value is 0. A gap
                // only increments the parent's error count; the frame is still processed and the
                // sequence resyncs to the new value.
                if (packetSequenceNew != (byte)(packetSequence + 1)) // Only interested in this modules packetSequence
                    {
                    _parentMedDevice.ErrorCountPacketSequence++;
                    }

                packetSequence = packetSequenceNew;

                // Loops while IsParseDone(6) reports false; per the inline note, each pair takes 3
                // bytes per value.
                for (; !syncStream.IsParseDone(6); )   // 3bytesAdc24 times 2 types
                    {
                    syncStream.ParseIntAdc24Pair(out dataRL[0], out dataRL[1]);

                    // Read once per pair, so both channels of a pair see the same frozen state.
                    bool frozen = _parentMedDevice.frozen;
                    FrequencyCounter.IncSampleCount();

                    for (c = 0; c < numChannels; c++)
                        {
                        int data = dataRL[c];

                        if (isRawDataDump)
                            {
                            if (! frozen)
                                {
                                rawDataDump[c].Add(data);
                                }
                            }

                        // When the filter reports no output for this value, the sample is dropped
                        // for this channel and nothing below runs.
                        if (filter.In(c, data))
                            {
                            data = (int)filter.Out(c, data);

                            if (IsDataReady() )
                                {
                                if (IsDataReset)
                                    {
                                    if (c == 0)   // Only want one side to do the clear and change, but all sides clear waves
                                        {
                                        IsDataReset = false;
                                        for (int j = 0; j < numChannels; j++)
                                            {
                                            // Delays the first auto-scale until about a quarter
                                            // second of fresh data exists: 150 / 4 = 37 samples.
                                            // Because channel 0 clears the flag, channel 1 of the
                                            // same pair already sees it cleared.
                                            autoDCcount[j] = (int)_wave[j].SampleRate / 4;
                                            _wave[j].Clear();
                                            _wave[j].NeedResetDisplay = 0;
                                            _wave[j].SizePosChangeEnd();
                                            }
                                        }
                                    }
                                }
                            else
                                {
                                // Entering the not-ready state only flags both waves for a display
                                // reset; they are cleared later, when data becomes ready again.
                                if (! IsDataReset)
                                    {
                                    if (c == 0)   // Only want one side to do the data reset set, but all sides clear waves
                                        {
                                        IsDataReset = true;
                                        for (int j = 0; j < numChannels; j++)
                                            {
                                            _wave[j].NeedResetDisplay = 1;
                                            _wave[j].SizePosChangeEnd();
                                            }
                                        }
                                    }
                                }

                            // This block is reached only with raw dumping enabled and the device
                            // frozen. It writes each channel's collected values as a CSV named
                            // after the channel index and a timestamp, capped at 1,000,000 lines,
                            // and only if the fixed folder exists. The list is cleared either way,
                            // so the next freeze starts fresh.
                            if (isRawDataDump && frozen)
                                {
                                for (int i = 0; i < rawDataDump.Length; i++)
                                    {
                                    var DumpData = rawDataDump[i];
                                    if (DumpData.Count > 0)
                                        {
                                        string path = @"C:\selderex\lorsadex\raw-wave";

                                        if (System.IO.Directory.Exists(path))
                                            {
                                            string filePath = System.IO.Path.Combine(path, string.Format("{0}-{1}.csv", i, DateTime.Now.ToString("yyyyMMdd_HHmmss")));

                                            int lineCount = DumpData.Count;
                                            if (lineCount > 1000000) { lineCount = 1000000; }

                                            StringBuilder lines = new();
                                            lines.Append("ADC raw\n");
                                            for (int j = 0; j < lineCount; j++)
                                                {
                                                lines.Append(string.Format("{0}\n", DumpData[j]));
                                                }

                                            System.IO.File.WriteAllText(filePath, lines.ToString());
                                            }


                                        // Clear it after we are done.
                                        DumpData.Clear();
                                        }
                                    }
                                }

                            // While frozen, nothing is enqueued; only LastData follows the newest
                            // filtered value.
                            if (frozen)
                                {
                                _wave[c].LastData = (float)data;
                                }
                            else
                                {
                                // Attempts auto-scaling every SampleRate / 10 samples, which at
                                // 150 Hz is every 15 samples, or ten times a second.
                                if (--autoDCcount[c] <= 0)
                                    {
                                    autoDCcount[c] = (int)_wave[c].SampleRate / 10;

                                    // Auto-scaling runs only when the wave's HPF_Fc is zero or
                                    // negative.
                                    if (_wave[c].HPF_Fc <= 0)
                                        {
                                        double scale;
                                        int size = _wave[c].GridSizeWidthMM;
                                        decimal sweep = _wave[c].SweepSpeed;
                                        // The window length is grid width divided by sweep speed:
                                        // a width of 200 and a sweep of 25 give 8 seconds. If
                                        // either is not positive, it falls back to 4.
                                        decimal seconds = size > 0 && sweep > 0 ? (decimal)size / sweep : 4;

                                        // If AutoScale fails, the next attempt waits longer: 37
                                        // samples instead of 15.
                                        if (! _wave[c].AutoScale(_wave[c].GridSizeHeightMM, 1, seconds, out scale ))
                                            {
                                            autoDCcount[c] = (int)_wave[c].SampleRate / 4;
                                            }

                                        _wave[c].SizePosChangeEnd();
                                        }
                                    }

                                _wave[c].Enqueue((float)data);
                                }
                            }
                        }

                    }
                }
            else
                {
                // The frame belongs to another module, so it is left unparsed.
                return -1;
                }

            return 0;
            }


        /// <summary>
        /// The base call updates power and powerLast. Any state other than Off re-fetches the
        /// inflator module, which ends up null if the lookup does not return an IModInflator. Going
        /// from On to Standby returns early, so neither the command, the scale nor the dirty flag
        /// is touched. Turning On selects the AC command with both sides enabled.
        /// </summary>
        public override void Power(ePower power)
            {
            base.Power(power);

            if (this.power == ePower.Off)
                {
                syncStream.CmdPvr.Cmd = CSyncStreamVL.eCommandPleth.CmdOff;
                }
            else
                {
                var mb = CMedDevices.GetModule(eModule.MiscAirlite, parentMedDevice) as IModInflator;
                modINF = mb;

                if (power == ePower.Standby && powerLast == ePower.On)
                    {
                    return;
                    }

                if (this.power == ePower.On)
                    {
                    syncStream.CmdPvr.Cmd = CSyncStreamVL.eCommandPleth.CmdAC;
                    syncStream.CmdPvr.Right = 1;
                    syncStream.CmdPvr.Left = 1;
                    }
                }


            // The constructor always creates two waves, and both get the same ADC scale, chosen by
            // one bit of the device flags.
            if (_wave != null && _wave.Count() > 1)  // _wave used ...plus this module has its own ADC channels
                {
                if ((parentMedDevice.DeviceFlags & 0x0002000000000000UL) != 0)
                    {
                    _wave[0].ScaleADC = 0.001;
                    _wave[1].ScaleADC = 0.001;
                    }
                else
                    {
                    _wave[0].ScaleADC = 1.75;
                    _wave[1].ScaleADC = 1.75;
                    }
                }


            // Forces CmdPvr to be re-sent with the current fields.
            syncStream.CmdPvr.dirty = true;
            }


        public override void HotCycle()
            {
            base.HotCycle();

            // Marks the command dirty so the device receives it again after the hot cycle.
            syncStream.CmdPvr.dirty = true;
            }


        /// <summary>
        /// Values are truncated to a byte. The command is marked dirty only when a side actually
        /// changes, so repeated calls with the same values send nothing.
        /// </summary>
        public override void SetSides(int right, int left)
            {
            if (syncStream.CmdPvr.Right != (byte)right)
                {
                syncStream.CmdPvr.Right = (byte)right;
                syncStream.CmdPvr.dirty = true;
                }

            if (syncStream.CmdPvr.Left != (byte)left)
                {
                syncStream.CmdPvr.Left = (byte)left;
                syncStream.CmdPvr.dirty = true;
                }            
            }


        /// <summary>
        /// Turns the per-channel filter on or off, if the filter exists.
        /// </summary>
        public override void DebugFilters(bool on)
            {
            if (filter != null)
                {
                filter.FiltersOn = on;
                }
            }
        }
    }
