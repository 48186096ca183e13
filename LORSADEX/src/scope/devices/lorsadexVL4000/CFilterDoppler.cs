/*
 * Smooths a stream of integer samples from a device for display. Each sample passes through two
 * paths: a FIR low-pass filter, and a running-average filter whose output is fed into a multi-pole
 * exponential filter. InitFilter must run before In or Out, because until then the filter objects
 * are null. Callers feed samples with In until it reports ready, then call Out to take one value
 * from the path chosen by the channel number; Out also clears the ready flag.
 */
using System;
using lorsadex.data.filters;
using drabetia.share.utils;


namespace lorsadex.scope.devices.lorsadexVL4000
{
    class CFilterDoppler
    {
        /// <summary>
        /// Created by InitFilter; In and Out dereference it without a null check.
        /// </summary>
        CFilterAvgerageRunning<Int64> filterAvg = null;
        CFilterFir<double> filterPass = null;
        CFilterExponential filterExp = null;

        /// <param name="filterExpFcHz">The cutoff frequency the filter</param>
        /// <param name="filterExpPoles">The number of filters in series. This is used for the low pass filter.</param>
        /// <param name="filterExpPolesMax">The maximum number of filters in series which can be set by the knobs.</param>
        /// <param name="freqWaveBeforeFFT">The input sample rate, i.e. waveform packets per second.</param>
        /// <param name="freqWaveAfterFFT">The output sample rate, i.e. fft spectrum packets per second.</param>
        internal void InitFilter(decimal filterExpFcHz, int filterExpPoles, int filterExpPolesMax, int freqWaveBeforeFFT, int freqWaveAfterFFT )
        {
            this.FiltersOn = true;
            freqWaveIn = freqWaveBeforeFFT;
            freqWaveOut = freqWaveAfterFFT;

            // The coefficient for the exponential filter comes from the cutoff frequency relative
            // to the input sample rate, so SetFc must also use freqWaveIn to stay consistent.
            filterExp =  new CFilterExponential(1, CFilterExponential.GetExpX(filterExpFcHz, freqWaveIn), filterExpPoles, filterExpPolesMax);

            // This is integer division, so it truncates; freqWaveAfterFFT must be nonzero. For
            // example, 1000 packets in and 50 spectra out give avgLength 20, so the running
            // average is built with 1, 80, 20, 20.
            int avgLength = (freqWaveBeforeFFT/freqWaveAfterFFT);
            filterAvg = new CFilterAvgerageRunning<Int64>(1, 4 * avgLength, avgLength, avgLength);

            // Only the 15-tap coefficient table is used to build the FIR path.
            filterPass = new CFilterFir<double>(FIRCoefLPF150Hz5Hz20Hz40db2db);
        }

        /// <summary>
        /// Changes the cutoff in place without rebuilding the filter; it does nothing before
        /// InitFilter.
        /// </summary>
        internal void SetFc(decimal FcHz)
        {
            if (filterExp != null)
            {
                filterExp.filterExpX = CFilterExponential.GetExpX(FcHz, freqWaveIn);
            }
        }

        /// <summary>
        /// Reads and writes pass straight through to the exponential filter and read 0 before
        /// initialization.
        /// </summary>
        internal double filterExpX
        {
            get
            {
                if (filterExp != null)
                {
                    return filterExp.filterExpX;
                }
                return 0;
            }
            set
            {
                if (filterExp != null)
                {
                    filterExp.filterExpX = value;
                }

            }
        }

        internal int filterExpPoles
        {
            get
            {
                if (filterExp != null)
                {
                    return filterExp.filterExpPoles;
                }
                return 0;
            }
            set
            {
                if (filterExp != null)
                {
                    filterExp.filterExpPoles = value;
                }
            }
        }

        internal int filterExpPolesMax
        {
            get
            {
                if (filterExp != null)
                {
                    return filterExp.filterExpPolesMax;
                }
                return 0;
            }
        }

        /// <summary>
        /// The cutoff is recomputed from the stored coefficient and the input rate, so it returns 0
        /// before InitFilter.
        /// </summary>
        internal double GetFc()
        { 
            if (filterExp != null)
            {
                return filterExp.GetFc(freqWaveIn);
            }
            return 0;
        }

        public bool FiltersOn { get; set; }

        /// <summary>
        /// The input sample rate, i.e. waveform packets per second.
        /// </summary>
        public int freqWaveIn { get; private set; }

        /// <summary>
        /// The output sample rate, i.e. fft spectrum packets per second.
        /// </summary>
        public int freqWaveOut { get; private set; }


        /// <summary>
        /// Set by In once the running average reports ready, and stays true until Out is called.
        /// </summary>
        public bool OutReady { get; private set; }

        /// <summary>
        /// Feeds one sample to both the averaging and the FIR path. The running average's current
        /// output is passed on to the exponential filter on every call, not only when the average
        /// is ready. The return value is OutReady, which may already be true from an earlier call.
        /// </summary>
        internal bool In(int chan, int xIn)
        {
            filterAvg.In(chan, (Int64)xIn);
            filterPass.In((double)xIn);

            if (filterAvg.OutReady(chan))
            {
                this.OutReady = true;
            }


            // The exponential filter always uses its channel 0 here, whatever chan the caller
            // passed.
            filterExp.In(0, (double)filterAvg.Out(chan, (Int64)xIn));

            return this.OutReady;
        }

        /// <summary>
        /// Channel 1 returns the FIR output. Channel 2 and every other value return the
        /// exponential-filter output, truncated to int. With FiltersOn false, xIn is returned
        /// unchanged.
        /// </summary>
        internal Int32 Out(int chan, int xIn)
        {   
            OutReady = false;
            if (FiltersOn)
            {
                int retVal;
                switch (chan)
                {
                    case 1: retVal = (int)filterPass.Out(filterPass.firCoef, filterPass.x); break;
                    case 2: retVal = (int)filterExp.Out(0, xIn); break;
                    default: retVal = (int)filterExp.Out(0, xIn); break;
                }
                return retVal;
            }

            return xIn;
        }

        double[] FIRCoefLPF150Hz5Hz10Hz40db =
        {
            -0.005236553615098943,-0.001281008397794763, -0.000991928205135997, -0.000362416707107169, 0.000595342025649902,
            0.001810071676969242, 0.003162709170916178, 0.004483545682519419, 0.005570909017822569, 0.006212152530096454,
            0.006211108212376458, 0.005409003492792873, 0.003732660912702583,   0.001194265339128039,   -0.002073396860002299,
            -0.005825574319942647,-0.009697063466235976, -0.013241863593055549, -0.015951132771029393, -0.017314857457835703,
            -0.016854046505440107,   -0.014195312456704755,   -0.009098035550411845,  -0.001507994688562626, 0.00843208155776641,
            0.02036023471637193,0.033722061978946984, 0.04779455650203597, 0.06176212440072461, 0.07474994175098447,
            0.08589363125523117, 0.09446177238716372, 0.0998520016061501, 0.10169177995532988, 0.0998520016061501,
            0.09446177238716372, 0.08589363125523117, 0.07474994175098447, 0.06176212440072461, 0.04779455650203597,
            0.033722061978946984,0.02036023471637193, 0.00843208155776641, -0.001507994688562626, -0.009098035550411845,
            -0.014195312456704755,-0.016854046505440107, -0.017314857457835703, -0.015951132771029393, -0.013241863593055549,
            -0.009697063466235976, -0.005825574319942647,   -0.002073396860002299,   0.001194265339128039,    0.003732660912702583,
            0.005409003492792873, 0.006211108212376458, 0.006212152530096454, 0.005570909017822569, 0.004483545682519419,
            0.003162709170916178, 0.001810071676969242, 0.000595342025649902, -0.000362416707107169, -0.000991928205135997,
            -0.001281008397794763, -0.005236553615098943
        };
        /// <summary>
        /// These 15 coefficients are symmetric about the middle value, which gives the FIR filter
        /// linear phase.
        /// </summary>
        double[] FIRCoefLPF150Hz5Hz20Hz40db2db =
        {
            0.004601562256508377, 0.020960893342210556, 0.03795557390811413, 0.0644130633163277, 0.09209167247396924, 0.11782922910014705,
            0.13580535538055014, 0.14232207703639438, 0.13580535538055014, 0.11782922910014705, 0.09209167247396924, 0.0644130633163277,
            0.03795557390811413, 0.020960893342210556, 0.004601562256508377
        };
    }
}
