/*
 * Decodes the Nonin PPG sample from each synced frame into two waves at 75 Hz. The constructor
 * builds both waves, a frequency counter at the wave's sample rate, and the filters. ProcessFrame
 * takes the 16-bit sample from frame bytes 1 and 2, centers it on zero, counts it and writes the
 * same value to both waves. While the parent device is frozen, the value only updates LastData and
 * does not enter the wave queues.
 */
using drabetia.share.utils;
using lorsadex.data.scope.wave;

namespace lorsadex.scope.devices.nonin
{
    internal class CModPPG : CModulePPG
    {
        CSyncStreamNonin syncStream = null;
        CWave[] _wave = null;
        CFilterPleth filter = null;
        CFilterDC[] filterDC = null;

        #region constructor(s)

        public CModPPG(
            CMedDevice parentMedDevice,
            CSyncStreamNonin syncStream
            )
            : base(parentMedDevice)
        {
            this.syncStream = syncStream;

            // actual PPG data is at 75hz
            _wave = new CWave[2];
            _wave[0] = new CWave(new decimal(75), -65536, 65536, eModality.PPG);
            _wave[1] = new CWave(new decimal(75), -65536, 65536, eModality.PPG);

            _wave[0].Scale = 0.25;
            _wave[1].Scale = 0.25;

            // applies only to CPhysValue* types
            _wave[0].ScaleADC = 32;
            // The two waves receive identical samples; this ADC scale is the only setting that
            // differs between them.
            _wave[1].ScaleADC = 64;

            _wave[0].Scale = 1.0;
            _wave[1].Scale = 1.0;

            SetWaves(_wave);

            // allow the freqcounter to slop a bit
            FrequencyCounter = new CFrequencyCounter((int)_wave[0].SampleRate, true, "PPG", 1);
            InitFilter();
            InitFilterDC();
        }

        #endregion

        #region private methods

        private void InitFilter()
        {
            filter = new CFilterPleth();
            filter.InitFilter();
        }

        private void InitFilterDC()
        {
            filterDC = new CFilterDC[2];

            for (int i = 0; i < filterDC.Length; i++)
            {
                filterDC[i] = new CFilterDC();

                // initialize the pleth DC filter in DreamSat constructor init().
                filterDC[i].InitFilter(0, (int)_wave[i].SampleRate, 64000);
            }
        }


        #endregion

        #region public methods

        public int ProcessFrame()
        {
            // the high byte was applied first (MSB First)
            int ppgSample = (syncStream.frameBuffer[1] * 256) + (syncStream.frameBuffer[2]);

            // Removing some DC bias on the data.
            int chanNum = 0;

            // increment the sequence count with each sample added
            FrequencyCounter.IncSampleCount();

            // Re-centers the unsigned 16-bit value on zero: bytes 0x12 and 0x34 give 18·256 + 52 =
            // 4660, which becomes −28108, and 32768 becomes 0.
            ppgSample -= 32768;

            #region raw unfiltered LED1 and LED2, only after decimation, at 75hz

            // While frozen, LastData keeps the latest value current without adding samples to the
            // queues.
            if (_parentMedDevice.frozen)
            {
                _wave[chanNum].LastData = ppgSample;
                _wave[1].LastData = ppgSample;
            }
            else
            {
                _wave[chanNum].Enqueue(ppgSample);
                _wave[1].Enqueue(ppgSample);
            }
            #endregion

            return 0;
        }

        public override void Power(ePower power)
        {
            base.Power(power);
        }

        #endregion
    }
}
