/*
 * Runs one stream of integer samples through three filter stages. Each sample goes into a running
 * average and a FIR low-pass, and the averaged value then feeds an exponential filter. InitFilter
 * must run before In, because In uses the filter objects without a null check. The tuning members
 * check for null instead and return 0 or do nothing before initialization. Callers push samples
 * with In until it reports readiness, then read one result with Out, which picks the stage by
 * channel and clears the ready flag.
 */
using System;

using lorsadex.data.filters;
using drabetia.share.utils;

namespace lorsadex.scope.devices.lorsadexVL4000
{
    class CFilterDoppler
    {
        /// <summary>
        /// Created only in InitFilter, so these stay null until it is called.
        /// </summary>
        CFilterAvgerageRunning filterAvg;
        CFilterFir<double> filterPass;
        CFilterExponential filterExp;

        /// <summary>
        /// Sets the exponential coefficient from the cutoff and the input rate, and sizes the
        /// running average from the ratio of the two rates.
        /// </summary>
        internal void InitFilter(decimal filterExpFcHz, int filterExpPoles, int filterExpPolesMax, int freqWaveBeforeFFT, int freqWaveAfterFFT)
        {
            FiltersOn = true;

            this.freqWaveIn = freqWaveBeforeFFT;
            this.freqWaveOut = freqWaveAfterFFT;
            filterExp = new CFilterExponential(1, CFilterExponential.GetExpX(filterExpFcHz, freqWaveIn), filterExpPoles, filterExpPolesMax);

            // Integer division: with 8000 and 1000 the ratio is 8, and the average gets (1, 32, 8,
            // 8). A lower input rate than output rate gives 0, and an output rate of 0 throws
            // DivideByZeroException.
            int MaxCount = freqWaveBeforeFFT / freqWaveAfterFFT;
            filterAvg = new CFilterAvgerageRunning(1,   4 * MaxCount, MaxCount, MaxCount);
            filterPass = new CFilterFir<double>(FIRCoefLPF150Hz5Hz20Hz40db2db);
        }

        /// <summary>
        /// Recomputes the coefficient against the stored input rate, so it has no effect before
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
        /// Reads and writes the exponential coefficient directly, bypassing the cutoff conversion
        /// used by SetFc.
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
                    filterExp.filterExpX = (double)value;
                }
            }
        }

        /// <summary>
        /// Pole count of the exponential stage; reads 0 and ignores writes until InitFilter has
        /// run.
        /// </summary>
        internal int filterExpPoles
        {
            get
            {
                if (filterExp != null)
                {
                    return filterExp.filterExpPoles;
                }
                return 0; ;
            }
            set
            {
                if (filterExp != null)
                {
                    filterExp.filterExpPoles = value;
                }
            }
        }
        /// <summary>
        /// Read-only upper bound on poles, taken from the value given to InitFilter.
        /// </summary>
        internal int filterExpPolesMax
        {
            get
            {
                if (filterExp != null)
                {
                    return filterExp.filterExpPolesMax;
                }
                return 0; ;
            }
        }

        /// <summary>
        /// Converts the current coefficient back to a cutoff using the input rate, so it reflects
        /// changes from either SetFc or filterExpX.
        /// </summary>
        internal double GetFc()
        {
            if (filterExp != null)
            {
                return filterExp.GetFc(freqWaveIn);
            }
            return 0;
        }

        // FILTERS
        public bool FiltersOn { get; set; }
        public int freqWaveIn { get; private set; }
        public int freqWaveOut { get; private set; }
        /// <summary>
        /// Latched: In can only set it and Out is the only place that clears it.
        /// </summary>
        public Boolean OutReady { get; private set; } = false;


        double[] FIRCoefLPF150Hz5Hz10Hz40db = new double[]{
            -0.005236553615098943, 
            -0.001281008397794763, 
            -0.000991928205135997, 
            -0.000362416707107169, 
            0.000595342025649902,
            0.001810071676969242, 
            0.003162709170916178, 
            0.004483545682519419, 
            0.005570909017822569, 
            0.006212152530096454, 
            0.006211108212376458, 
            0.005409003492792873, 
            0.003732660912702583, 
            0.001194265339128039, 
            -0.002073396860002299, 
            -0.005825574319942647, 
            -0.009697063466235976, 
            -0.013241863593055549, 
            -0.015951132771029393, 
            -0.017314857457835703, 
            -0.016854046505440107, 
            -0.014195312456704755, 
            -0.009098035550411845, 
            -0.001507994688562626, 
            0.00843208155776641, 
            0.02036023471637193, 
            0.033722061978946984, 
            0.04779455650203597, 
            0.06176212440072461, 
            0.07474994175098447, 
            0.08589363125523117, 
            0.09446177238716372, 
            0.0998520016061501, 
            0.10169177995532988,
            0.0998520016061501, 
            0.09446177238716372, 
            0.08589363125523117, 
            0.07474994175098447, 
            0.06176212440072461, 
            0.04779455650203597,
            0.033722061978946984, 
            0.02036023471637193, 
            0.00843208155776641, 
            -0.001507994688562626, 
            -0.009098035550411845, 
            -0.014195312456704755, 
            -0.016854046505440107, 
            -0.017314857457835703, 
            -0.015951132771029393, 
            -0.013241863593055549, 
            -0.009697063466235976, 
            -0.005825574319942647, 
            -0.002073396860002299, 
            0.001194265339128039, 
            0.003732660912702583,
            0.005409003492792873, 
            0.006211108212376458, 
            0.006212152530096454, 
            0.005570909017822569, 
            0.004483545682519419, 
            0.003162709170916178, 
            0.001810071676969242, 
            0.000595342025649902, 
            -0.000362416707107169, 
            -0.000991928205135997, 
            -0.001281008397794763,
            -0.005236553615098943
        };

        /// <summary>
        /// Symmetric 15-tap table, so the FIR stage has linear phase; this is the table InitFilter
        /// passes to the FIR filter.
        /// </summary>
        double[] FIRCoefLPF150Hz5Hz20Hz40db2db = new double[]{
            0.004601562256508377, 
            0.020960893342210556, 
            0.03795557390811413,
            0.0644130633163277, 
            0.09209167247396924, 
            0.11782922910014705, 
            0.13580535538055014, 
            0.14232207703639438,
            0.13580535538055014,
            0.11782922910014705, 
            0.09209167247396924, 
            0.0644130633163277, 
            0.03795557390811413, 
            0.020960893342210556,
            0.004601562256508377
        };
        /// <summary>
        /// Throws NullReferenceException if InitFilter has not run. The FIR ignores the channel,
        /// while the average is indexed by chan.
        /// </summary>
        internal bool In(int chan, int xIn)
        {
            filterAvg.In(chan, xIn);
            filterPass.In(xIn);

            {
                if (filterAvg.OutReady(chan))
                {
                    OutReady = true;
                }

                // The exponential stage is fed the average's output on every sample, whether or
                // not the average reports ready, and always on its channel 0.
                filterExp.In(0, filterAvg.Out(chan, xIn));  
            }

            return OutReady;
        }

        /// <summary>
        /// Clearing OutReady first means the next true from In reflects samples taken after this
        /// read.
        /// </summary>
        internal int Out(int chan, int xIn)
        {
            OutReady = false;

            if (FiltersOn)
            {
                switch(chan)
                {
                    case 1:
                        // Evaluates the FIR over its own stored coefficients and sample history,
                        // so xIn is not used here; the result is truncated toward zero by the int
                        // cast.
                        return (int)filterPass.Out(filterPass.firCoef, filterPass.x);

                    case 2:
                        return (int)filterExp.Out(0, xIn);

                    default:
                        return (int)filterExp.Out(0, xIn);
                }
            }
            else
            {
                // With FiltersOn false the sample passes through unchanged, though In still
                // updates every stage.
                return xIn;
            }
        }
    }
}
