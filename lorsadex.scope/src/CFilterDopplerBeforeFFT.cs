/*
 * Prefilters Doppler samples. InitFilter creates a running averager and a 101-tap,
 * Blackman-windowed sinc band-pass FIR whose cutoffs are the Hz values divided by Fs, so 200 Hz at
 * Fs 8000 gives 0.025. In passes each sample to the averager, feeds the averager's output into the
 * FIR and latches OutReady once the averager reports ready. Out clears that latch and returns the
 * averager's output, or the raw sample when FiltersOn is false.
 */
using drabetia.share.utils;

namespace lorsadex.scope
{
    internal class CFilterDopplerBeforeFFT
    {
        public bool FiltersOn { get; set; }
        public bool OutReady { get; private set; }
        public double FcHzLP { get; private set; }
        public double FcHzHP { get; private set; }
        public double FcLP { get; private set; }
        public double FcHP { get; private set; }

        CFilterAvgerageRunning filterAvg;
        double[] filterKernel;
        CFilterFir<double> filterFir;

        internal void InitFilter(int FcHzLP, int FcHzHP, int Fs)
        {
            FiltersOn = true;
            filterAvg = new CFilterAvgerageRunning(1, 4, 0, 1);
            this.FcHzLP = FcHzLP;
            this.FcHzHP = FcHzHP;
            this.FcLP = (double)FcHzLP / (double)Fs;
            this.FcHP = (double)FcHzHP / (double)Fs;
            filterKernel = CFilterWindow.CreateSincBandPass(CFilterWindow.WindowBlackman, 101, FcLP, FcHP);
            filterFir = new CFilterFir<double>(filterKernel);
        }

        internal bool In(int xIn)
        {
            filterAvg.In(0, xIn);
            if (filterAvg.OutReady(0))
            {
                OutReady = true;
            }
            filterFir.In(filterAvg.Out(0, xIn));
            return OutReady;
        }

        internal int Out(int xIn)
        {
            // OutReady stays true across further In calls until it is reset here, whatever
            // FiltersOn is.
            OutReady = false;
            if (FiltersOn)
                return (int)(filterAvg.Out(0, xIn));
            else
                return xIn;
        }
    }
}
