/*
 * Receives plethysmogram data for two channels from the VL4000 sync stream and turns it into
 * filtered waveforms. Each data frame carries per-channel byte counts followed by interleaved
 * sample bytes. These bytes are routed into a per-channel FIFO, and a CSyncStreamNonin parser on
 * each FIFO rebuilds frames and yields one 16-bit sample per frame. Samples go through an
 * exponential filter and are added to the wave, or kept only as LastData while frozen. Power and
 * SetSides stage the pleth command and side enables in syncStream.CmdPpg and mark it dirty.
 */
using drabetia.share.devstream;
using drabetia.share.utils;
using ndec = lorsadex.data.common;
using lorsadex.data.filters;
using lorsadex.data.scope.wave;

namespace lorsadex.scope.devices.lorsadexVL4000
{
    internal class CModPPG : CModulePPG, IModVL4000
    {
        private CSyncStreamVL syncStream;
        private CWave[] _wave;

        private const int _numChanNonin = 2;
        /// <summary>
        /// Index 0 takes the right side's bytes and index 1 the left side's, matching the
        /// ZeroChanCounts calls in SetSides.
        /// </summary>
        private CSyncStreamNonin[] _syncStreamNonin = new CSyncStreamNonin[_numChanNonin];
        private CDevFIFO[] _devStream = new CDevFIFO[_numChanNonin];
        /// <summary>
        /// Bytes still allowed per channel in the current frame; ProcessFrame reloads them from the
        /// frame header and counts them down as bytes are forwarded.
        /// </summary>
        private int[] _chanCount = new int[_numChanNonin];

        private CFilterExponential filter;
        private CFilterDerivative FilterDerivative1;

        internal const string ModComCmd = "ppg";

        public CModPPG(CMedDevice parentMedDevice, CSyncStreamVL syncStream) : base(parentMedDevice)
        {
            this.syncStream = syncStream;
            _wave = new CWave[2];

            // Each channel gets its own FIFO, opened once here. Its Nonin parser reads from that
            // FIFO in ProcessFrame, so bytes of a frame split across packets can still be joined.
            for (int i = 0; i < _devStream.Length; i++)
            {
                _devStream[i] = new CDevFIFO();
                _devStream[i].CreatePort("");
                _devStream[i].OpenExistingPort();
                _syncStreamNonin[i] = new CSyncStreamNonin(_devStream[i]);
            }

            SampleRate = 75;

            // The wave range is -65536 to 65536, which covers a sample after the 32768 offset is
            // removed.
            _wave[0] = new CWave(SampleRate, -1 << 16, 1 << 16, eModality.mod_plethysmogram);
            _wave[1] = new CWave(SampleRate, -1 << 16, 1 << 16, eModality.mod_plethysmogram);
            _wave[0].GridSizeHeightMM = CMedDevices.GridSizeHeightMM;
            _wave[1].GridSizeHeightMM = CMedDevices.GridSizeHeightMM;
            // buffer size

            _wave[0].Init(parentMedDevice.WaveBufSizeSeconds);
            _wave[1].Init(parentMedDevice.WaveBufSizeSeconds);
            _wave[0].Scale = 0.1;  // PPG scale
            _wave[1].Scale = 0.1;  // PPG scale
            _wave[0].ScaleADC = 0.09; // scale uses legacy code
            _wave[1].ScaleADC = 0.09; // scale uses legacy code

            SetWaves(_wave);
            FrequencyCounter = new CFrequencyCounter((int)_wave[0].SampleRate, true, "PPG", 60);

            InitFilter();
        }
        private void InitFilter()
        {
            // Two-channel exponential smoothing whose coefficient comes from GetExpX with 30 and
            // the 75 samples-per-second rate.
            filter = new CFilterExponential(2, CFilterExponential.GetExpX(30, SampleRate), 1);

            FilterDerivative1 = new CFilterDerivative(2,16,1,1);
        }
        private void ZeroChanCounts(int chan)
        {
            if(chan >= 0 && chan < _chanCount.Length)
            {
                _chanCount[chan] = 0;
            }
        }

        void IModVL4000.RequestInfo()
        {
        }
        int IModVL4000.ProcessFrame()
        {
            if ((CSyncStreamVL.eCommand)syncStream.frameCommand == CSyncStreamVL.eCommand.CmdDataPpg)
            {
                // Frame layout: sequence byte, channel count byte, 30 reserved bytes, one count
                // byte per channel, then sample bytes interleaved one per channel per round.
                syncStream.ParseBegin();

                if (syncStream.IsParseDone(2))
                {
                    CLogger.Log.Error("PPG Parse Packet error: no header bytes");
                    return 0;
                }
                {
                    byte seq = syncStream.ParseInt8();
                    int numchan = (int)syncStream.ParseInt8();
                    if (numchan < 0)
                    {
                        CLogger.Log.Error("PPG Parse Packet error: invalid number of channels");
                        return 0;
                    }
                    // The sequence must rise by one and wrap as a byte; for example, 255 is
                    // followed by 0. Any gap adds to the parent's error count.
                    if (seq != (byte)(packetSequence + 1))
                    {
                        _parentMedDevice.ErrorCountPacketSequence++;
                    }
                    packetSequence = seq;

                    if (syncStream.IsParseDone(30))
                    {
                        CLogger.Log.Error("PPG Parse Packet error: no reserved header bytes");
                        return 0;
                    }
                    {
                        syncStream.ParseSkip8(30);

                        if (syncStream.IsParseDone(numchan))
                        {
                            CLogger.Log.Error("PPG Parse Packet error: invalid channel size bytes");
                            return 0;
                        }
                        for (int ch = 0; ch < numchan; ch++)
                        {
                            int chancount = syncStream.ParseInt8();
                            if (ch < _chanCount.Length)
                            {
                                _chanCount[ch] = chancount;
                            }
                        }

                        // When both sides are enabled and either channel reports a count of zero,
                        // every sample byte in this frame is read and thrown away. If either side
                        // is off, bytes are forwarded even with a zero count on the other side.
                        bool isEmpty = true;
                        if (syncStream.CmdPpg.Right == 0 || syncStream.CmdPpg.Left == 0 ||
                            (_chanCount[0] > 0 && _chanCount[1] > 0))
                        {
                            isEmpty = false;
                        }
                        // Reads whole rounds of numchan bytes. Channels beyond the two FIFOs are
                        // read and dropped, and a channel stops forwarding once its count reaches
                        // 0.
                        while (numchan > 0 && !syncStream.IsParseDone(numchan))
                        {
                            for (int chan = 0; chan < numchan; chan++)
                            {
                                byte data = syncStream.ParseInt8();
                                if (chan < _devStream.Length)
                                {
                                    if (!isEmpty && _chanCount[chan] > 0 )
                                    {
                                        _chanCount[chan]--;
                                        _devStream[chan].Write(new byte[] { data });
                                    }
                                }
                            }
                        }

                        for (int chan = 0; chan < _syncStreamNonin.Length; chan++)
                        {
                            var ssn = _syncStreamNonin[chan];
                            // Drains every complete frame the parser can sync from this channel's
                            // FIFO. A partial frame stays buffered until the next packet completes
                            // it.
                            while (ssn.Read() > 0 && ssn.IsFrameSynced())
                            {
                                // Bytes 1 and 2 form a big-endian value with the 32768 offset
                                // removed; for example, 0x80 and 0x10 give 32784 - 32768 = 16.
                                int i = (ssn.frameBuffer[1] * 256) + ssn.frameBuffer[2];
                                i -= 32768;
                                if ((ssn.frameBuffer[0] & 0x40) != 0)
                                {
                                    i = 0;  // equiv of no data ...
                                }

                                if (chan == 0)
                                {
                                    FrequencyCounter.IncSampleCount();
                                }

                                // A sample is added to the wave only when the filter reports an
                                // output for it; frames without one are still counted and
                                // consumed.
                                if (filter.In(chan, (double)i))
                                {
                                    double v = filter.Out(chan, i);
                                    i = (int)v;
                                    if (_parentMedDevice.frozen)
                                    {
                                        _wave[chan].LastData = (float)i;
                                    } else
                                    {
                                        _wave[chan].Enqueue((float)i);
                                    }
                                }

                                ssn.NextFrame();
                            }
                        }
                    }
                }
            } else
            {
                return -1; // unrecognized type
            }
            return 0;
        }
        public override void Power(ePower power)
        {
            base.Power(power);

            if (this.power == ePower.off)
            {
                syncStream.CmdPpg.Cmd = CSyncStreamVL.eCommandPleth.CmdOff;
            }
            else
            {
                // Moving from on to hold keeps the current pleth command and returns without
                // setting the dirty flag.
                if (power == ePower.hold && powerLast == ePower.on)
                {
                    return;
                }
                if (this.power == ePower.on)
                {
                    // Turning on selects AC mode with both sides enabled.
                    syncStream.CmdPpg.Cmd = CSyncStreamVL.eCommandPleth.CmdAC;
                    syncStream.CmdPpg.Right = 1;
                    syncStream.CmdPpg.Left = 1;
                }
            }
            syncStream.CmdPpg.dirty = true;
        }
        public override void HotCycle()
        {
            base.HotCycle();
            syncStream.CmdPpg.dirty = true;
        }
        /// <summary>
        /// Right maps to channel 0 and left to channel 1. Changing a side resets that channel's
        /// pending byte count, so no bytes left from the old setting are forwarded before the next
        /// header. Unchanged values do not mark the command dirty.
        /// </summary>
        public override void SetSides(int right, int left)
        {
            if (syncStream.CmdPpg.Right != (byte)right)
            {
                syncStream.CmdPpg.Right = (byte)right;
                syncStream.CmdPpg.dirty = true;
                ZeroChanCounts(0);
            }
            if (syncStream.CmdPpg.Left != (byte)left)
            {
                syncStream.CmdPpg.Left = (byte)left;
                syncStream.CmdPpg.dirty = true;
                ZeroChanCounts(1);
            }
        }
    }
}
