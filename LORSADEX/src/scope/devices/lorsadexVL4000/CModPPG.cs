/*
 * Decodes photoplethysmograph frames from the shared sync stream into two pleth waves. CmdDataPpg
 * frames carry five raw 24-bit channel values, chosen by a bit mask; they are recentred and
 * auto-scaled periodically. CmdDataPpgNonin frames carry interleaved bytes for two channels. Those
 * bytes are written into per-channel CDevFIFO ports, read back and framed by CSyncStreamNonin
 * parsers, then decoded and low-pass filtered. Per-channel byte budgets in _chanCount limit how
 * many bytes are forwarded, and SetSides clears them when a side changes. Power and SetSides stage
 * CmdPpg fields and set its dirty flag.
 */
using DRABETIA.Share.Device;
using drabetia.share.devstream;
using drabetia.share.utils;
using lorsadex.data.filters;
using lorsadex.data.scope.wave;
using System;
using static lorsadex.scope.devices.lorsadexVL4000.CModuleInflator;

namespace lorsadex.scope.devices.lorsadexVL4000
{
    /// <summary>
    /// Pleth module; handles CmdDataPpg and CmdDataPpgNonin frames and drives CmdPpg.
    /// </summary>
    internal class CModPPG : CModulePPG, IModVL4000
    {
        private CSyncStreamVL syncStream;

        private lorsadex.data.scope.wave.CWave[] _wave;

        /// <summary>
        /// Each of the two channels pairs a CDevFIFO, which receives the forwarded bytes, with a
        /// CSyncStreamNonin that reads frames back from it.
        /// </summary>
        const int _numChanNonin = 2;
        private CSyncStreamNonin[] _syncStreamNonin = new CSyncStreamNonin[_numChanNonin];
        private drabetia.share.devstream.CDevFIFO[] _devStream = new CDevFIFO[_numChanNonin];
        /// <summary>
        /// Bytes still allowed to be forwarded per channel. They are set from each Nonin frame
        /// header and lowered by one per forwarded byte.
        /// </summary>
        private int[] _chanCount = new int[_numChanNonin];

        /// <summary>
        /// Two-channel low-pass filter, used only on the Nonin path.
        /// </summary>
        private lorsadex.data.filters.CFilterExponential filter;
        /// <summary>
        /// Countdown per raw channel until the next auto-scale attempt; five entries match the five
        /// channel slots.
        /// </summary>
        private int[] autoDCcount = new int[5];
        private int[] dataPpg = new int[5];
        private int[] dataPressure = new int[5];

        private CFilterDerivative FilterDerivative1;

        internal const string ModComCmd = "ppg";


        public CModPPG(CMedDevice parentMedDevice, CSyncStreamVL syncStream) : base(parentMedDevice)
        {
            this.syncStream = syncStream;

            _wave = new CWave[2];
            // Every port gets an empty name and is opened before its frame parser is attached.
            for (int i = 0; i < _devStream.Length; i++)
            {
                _devStream[i] = new CDevFIFO();
                _devStream[i].CreatePort("");
                ((CDevStream)_devStream[i]).OpenExistingPort();
                _syncStreamNonin[i] = new CSyncStreamNonin(_devStream[i]);
            }

            

            // Default rate. A raw frame with a nonzero fs can change it, and Power sets 300 for
            // one model.
            SampleRate = 75;
            _wave[0] = new CWave(SampleRate, int.MinValue, int.MaxValue, eModality.Pleth);
            // The second wave spans ±0x01000000, that is ±16777216.
            _wave[1] = new CWave(SampleRate, -0x01000000, 0x01000000, eModality.Pleth);
            _wave[0].GridSizeHeightMM = CMedDevices.GridSizeHeightMM;
            _wave[1].GridSizeHeightMM = CMedDevices.GridSizeHeightMM;
            _wave[0].Init(parentMedDevice.WaveBufSizeSeconds);
            _wave[1].Init(parentMedDevice.WaveBufSizeSeconds);
            _wave[0].Scale = 0.1;
            _wave[1].Scale = 0.1;
            _wave[0].ScaleADC = 0.09;
            _wave[1].ScaleADC = 0.09;


            SetWaves(_wave);
            FrequencyCounter = new CFrequencyCounter((int)_wave[0].SampleRate, true, "PPG", 60);
            InitFilter();
        }

        private void InitFilter()
        {
            // Built from the sample rate at construction time.
            filter = new CFilterExponential(2, CFilterExponential.GetExpX(new decimal(30), SampleRate), 1);

            FilterDerivative1 = new CFilterDerivative(2, 16, 1, 1);
        }


        /// <summary>
        /// Indices outside the two channels are ignored.
        /// </summary>
        private void ZeroChanCounts(int chan)
        {
            if (chan >= 0 && chan < _chanCount.Length)
                _chanCount[chan] = 0;
        }

        void IModVL4000.RequestInfo()
        {
        }

        /// <summary>
        /// Returns 0 for both handled frame kinds, including malformed frames, which are logged and
        /// dropped, and -1 for any other command.
        /// </summary>
        int IModVL4000.ProcessFrame()
        {
            CSyncStreamVL.eCommand cmd = (CSyncStreamVL.eCommand)syncStream.frameCommand;
            switch (cmd)
            {
                case CSyncStreamVL.eCommand.CmdDataPpg:
                    {
                        syncStream.ParseBegin();

                        if (syncStream.IsParseDone(2))
                        {
                            CLogger.Log.Error("PPG Parse Packet error: no header bytes");
                            return 0;
                        }

                        byte h = syncStream.ParseUInt8();
                        uint numChannels = syncStream.ParseUInt8();
                        // A nonzero fs that differs from the current rate resamples both waves,
                        // sets ScaleADC to 0.05 and updates the expected frequency.
                        uint fs = syncStream.ParseUInt32();
                        if (fs > 0)
                        {
                            if (_wave[0].SampleRate != fs)
                            {
                                for (int i = 0; i < _wave.Length; i++)
                                {
                                    _wave[i].SampleRateChange(fs);
                                    _wave[i].ScaleADC = 0.05;
                                    _wave[i].SizePosChangeEnd();
                                }
                                FrequencyCounter.ExpectedHz = (int)_wave[0].SampleRate;
                            }
                        }

                        // Here numChannels is a bit mask, not a count: bit i enables slot i, and a
                        // zero mask is rejected.
                        if (numChannels == 0)
                        {
                            CLogger.Log.Error("PPG Parse Packet error: invalid number of channels");
                            return 0;
                        }

                        // The sequence is checked after the rate and mask, so a frame rejected for
                        // a zero mask does not advance it.
                        packetSequence = (byte)(packetSequence + 1);
                        if (h != packetSequence)
                        {
                            _parentMedDevice.ErrorCountPacketSequence++;
                            packetSequence = h;

                        }

                        if (syncStream.IsParseDone(16 + 4))
                        {
                            CLogger.Log.Error("PPG Parse Packet error: no reserved header bytes");
                            return 0;
                        }

                        // parse reserved
                        syncStream.ParseSkip8(16);

                        // Needs 40 bytes: five PPG values followed by five pressure values, each a
                        // 32-bit integer.
                        if (syncStream.IsParseDone(sizeof(int) * 5 + sizeof(int) * 5))
                        {
                            CLogger.Log.Error("PPG Parse Packet error: invalid channel size bytes");
                            return 0;
                        }

                        // get data

                        for (int i = 0; i < 5; i++)
                        {

                            dataPpg[i] = syncStream.ParseInt32();
                        }

                        // parse pressure values

                        for (int i = 0; i < 5; i++)
                        {

                            dataPressure[i] = syncStream.ParseInt32();
                        }


                        // enqueue

                        bool frozen = _parentMedDevice.frozen;
                        // Counts one sample per frame, whatever the mask holds.
                        FrequencyCounter.IncSampleCount();

                        uint channelMask = 1;
                        for (int i = 0; i < 5; i++)
                        {

                            // Slots 2 to 4 are parsed but never reach a wave, because only two
                            // waves exist.
                            if ((channelMask & numChannels) != 0 && i < _wave.Length)
                            {
                                int data = dataPpg[i];

                                // Values at or below 0, or at or above 0xFFFFFF, are added to the
                                // sequence error count but still used.
                                if (data <= 0 || data >= 0xFFFFFF)
                                {
                                    _parentMedDevice.ErrorCountPacketSequence++;
                                }

                                // Recentres the 24-bit value on zero: 0x800000 becomes 0, 0x000001
                                // becomes -8388607.
                                data -= 0x800000;
                                if (frozen)
                                {
                                    _wave[i].LastData = data;
                                }
                                else
                                {

                                    // Post-decrement countdown. When it runs out it is reset to a
                                    // tenth of the rate (7 at 75 Hz), and auto-scaling is tried
                                    // only when the wave has no positive high-pass cutoff. A
                                    // failed attempt waits a quarter of the rate instead (18 at 75
                                    // Hz).
                                    if (autoDCcount[i]-- <= 0)
                                    {
                                        autoDCcount[i] = (int)_wave[i].SampleRate / 10;
                                        if (_wave[i].HPF_Fc <= 0)
                                        {
                                            int gridWidthMM = _wave[i].GridSizeWidthMM;
                                            decimal sweepMMs = _wave[i].SweepSpeed;
                                            // Seconds of data across the grid width: a 100 mm grid
                                            // at 25 mm/s gives 4; a missing width or speed also
                                            // falls back to 4.
                                            decimal adjustForSecPerWidth = (gridWidthMM > 0 && sweepMMs > 0) ? ((decimal)gridWidthMM / sweepMMs) : 4;
                                            double scaleMMPerOne;
                                            bool didAutoScale = _wave[i].AutoScale(_wave[i].GridSizeHeightMM, 1, adjustForSecPerWidth, out scaleMMPerOne);
                                            if (!didAutoScale)
                                            {
                                                autoDCcount[i] = (int)_wave[i].SampleRate / 4;
                                            }

                                            _wave[i].SizePosChangeEnd();
                                        }
                                    }

                                    _wave[i].Enqueue(data);
                                }
                            }

                            channelMask <<= 1;
                        }

                    }

                    break;


                case CSyncStreamVL.eCommand.CmdDataPpgNonin:
                    {
                        syncStream.ParseBegin();

                        if (syncStream.IsParseDone(2))
                        {
                            CLogger.Log.Error("PPG Parse Packet error: no header bytes");
                            return 0;
                        }

                        byte h = syncStream.ParseUInt8();
                        // Here numChannels is a signed count. A negative count is rejected; zero
                        // passes, but no data is read.
                        int numChannels = syncStream.ParseInt8(); // parse num channels(s)
                        if (numChannels < 0)
                        {
                            CLogger.Log.Error("PPG Parse Packet error: invalid number of channels");
                            return 0;
                        }

                        packetSequence = (byte)(packetSequence + 1);
                        if (h != packetSequence)
                        {
                            _parentMedDevice.ErrorCountPacketSequence++;
                            packetSequence = h;

                        }

                        if (syncStream.IsParseDone(30))
                        {
                            CLogger.Log.Error("PPG Parse Packet error: no reserved header bytes");
                            return 0;
                        }

                        // parse reserved
                        syncStream.ParseSkip8(30);


                        // One count byte per channel sets that channel's forwarding budget; counts
                        // beyond the second channel are read and ignored.
                        if (syncStream.IsParseDone(numChannels))
                        {
                            CLogger.Log.Error("PPG Parse Packet error: invalid channel size bytes");
                            return 0;
                        }

                        for (int i = 0; i < numChannels; i++)
                        {
                            int count = (int)syncStream.ParseInt8();
                            if (i < _chanCount.Length)
                                _chanCount[i] = count;
                        }

                        // When both sides are selected, the frame is forwarded only if both
                        // channels have a positive budget. Otherwise every data byte is read and
                        // discarded, and the budgets stay as they were.
                        bool drop = false;
                        if (!(syncStream.CmdPpg.Right == 0 || syncStream.CmdPpg.Left == 0 ||
                            (_chanCount[0] > 0 && _chanCount[1] > 0)))
                            drop = true;
                        // Data is interleaved one byte per channel per round; with two channels
                        // the order is a0 b0 a1 b1. Reading stops when fewer than numChannels
                        // bytes remain.
                        while (true)
                        {
                            if (numChannels <= 0 || syncStream.IsParseDone(numChannels))
                                break;

                            // read data
                            for (int i = 0; i < numChannels; i++)
                            {
                                // Bytes for channels beyond the two ports are read only to move
                                // past them.
                                byte data = (byte)syncStream.ParseInt8();

                                if (i < _devStream.Length)
                                {
                                    if (!drop && _chanCount[i] > 0)
                                    {
                                        _chanCount[i]--;
                                        // pass to serial port manager
                                        ((CDevStream)_devStream[i]).Write(new byte[] { data });
                                    }
                                }
                                else
                                {
                                    // if there are more channels than known ports drop the data.
                                }
                            }

                        }

                        // process actual nonin data now that it has been passed along
                        for (int i = 0; i < _syncStreamNonin.Length; i++)
                        {
                            // Drains each channel's parser; every synced frame yields one sample
                            // before NextFrame moves on.
                            var sync = _syncStreamNonin[i];
                            while (sync.Read() > 0 && sync.IsFrameSynced())
                            {
                                int data;

                                // Big-endian 16-bit value from bytes 1 and 2, minus 0x8000: bytes
                                // 0x80 and 0x10 give 16. Bit 0x40 of byte 0 forces the sample to
                                // 0.
                                data = sync.frameBuffer[1] * 256 + sync.frameBuffer[2];
                                data -= 0x8000;
                                if ((sync.frameBuffer[0] & 0x40) != 0)
                                {
                                    data = 0;
                                }

                                // FrequencyCounter must be per pleth channel not packet or
                                // else any delay in one channel will skew other channels.
                                if (i == 0)
                                    FrequencyCounter.IncSampleCount();

                                // The filtered value is stored only when In returns true.
                                if (filter.In(i, data))
                                {
                                    data = (int)filter.Out(i, data);
                                    if (_parentMedDevice.frozen)
                                    {
                                        _wave[i].LastData = data;
                                    }
                                    else
                                    {

                                        _wave[i].Enqueue(data);
                                    }
                                }



                                sync.NextFrame();
                            }
                        }
                    }
                    break;

                default:
                    return -1;
            }

            return 0;
        }



        /// <summary>
        /// Runs after the base class has updated the power state.
        /// </summary>
        public override void Power(ePower power)
        {
            base.Power(power);

            // 300 Hz for repair model only
            if (String.Compare(parentMedDevice.Model, "VL4000, Rev D9") == 0)
            {
                // The switch to 300 Hz happens once; after that the rate check skips it, and
                // ScaleADC becomes 0.0025.
                if (_wave[0].SampleRate != 300)
                {
                    for (int i = 0; i < _wave.Length; i++)
                    {
                        _wave[i].SampleRateChange(300);
                        _wave[i].ScaleADC = 0.0025;
                    }
                    FrequencyCounter.ExpectedHz = (int)_wave[0].SampleRate;
                }
            }

            // Off sends CmdOff. On sends CmdAC with both sides set to 1. Switching from On to AC
            // returns early, without setting dirty.
            if (this.power == ePower.off)
            {
                syncStream.CmdPpg.Cmd = CSyncStreamVL.eCommandPleth.CmdOff;
            }
            else
            {
                if (power == ePower.AC && powerLast == ePower.On)
                    return;

                if (this.power == ePower.On)
                {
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
        /// Each side is cast to a byte and updated only when it changes. A change sets dirty and
        /// clears that channel's byte budget, so a count left from the old selection cannot forward
        /// bytes.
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
