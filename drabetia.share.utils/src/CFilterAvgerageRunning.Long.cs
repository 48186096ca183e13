using System.Linq;

namespace drabetia.share.utils
{
    /*  Per channel filters with decimation
     *  use for example in trigger setup for analog input, output 
     * 
     * */
    public class CFilterAvgerageRunning
    {
        /// <summary>
        /// One running-average filter per channel; the array length always equals numChannels,
        /// which guards every index check.
        /// </summary>
        private FilterChan[] filterChannels;

        /// <summary>
        /// avgOrder must be at least 1: zero leaves an empty buffer and OutCurrent divides by it.
        /// </summary>
        public CFilterAvgerageRunning(int numChannels, int avgOrder, int decimation = 1, int xInBitKeep = 1)
        {
            InitFilter(numChannels, avgOrder, decimation, xInBitKeep);
        }

        public void InitFilter(int numChannels, int avgOrder, int decimation, int xInBitKeep)
        {
            FiltersOn = true;
            this.numChannels = numChannels;
            this.avgOrder = avgOrder;
            this.decimation = decimation;
            this.xInBitKeep = xInBitKeep;
            // init filter channels
            filterChannels = new FilterChan[numChannels];
            for (int i = 0; i < numChannels; i++)
                filterChannels[i] = new FilterChan(avgOrder, decimation, xInBitKeep);
            ClearInput();
        }

        public bool FiltersOn { get; set; }

        public int numChannels { get; private set; }
        public int xInBitKeep { get; set; }
        public int avgOrder { get; private set; }
        public int decimation { get; set; }

        /// <summary>
        /// Returns false for an out-of-range channel, so a bad index cannot be told apart from a
        /// sample that is not yet ready.
        /// </summary>
        public bool In(int chan, long xIn)
        {
            if (chan < 0 || chan >= numChannels)
                return false;
            return filterChannels[chan].In(xIn);
        }

        public bool OutReady(int chan)
        {
            if (chan < 0 || chan >= numChannels)
                return false;
            return filterChannels[chan].decimationCount <= 0;
        }

        public void ClearInput()
        {
            for (int i = 0; i < numChannels; i++)
                filterChannels[i].ClearInput();
        }
        /// <summary>
        /// Passes xIn through unchanged while filters are off or the decimation count has not run
        /// out; reading a ready output resets the count to decimation.
        /// </summary>
        public long Out(int chan, long xIn)
        {
            if (chan < 0 || chan >= numChannels)
                return 0;
            if (FiltersOn && OutReady(chan))
            {
                FilterChan fc = filterChannels[chan];
                fc.decimationCount = decimation;
                return fc.OutCurrent();
            }
            return xIn;
        }

        #region FilterChannel
        class FilterChan
        {
            // number of samples to integrator
            int avgOrder;
            int decimation;
            int xInBitKeep;
            internal long[] filter;
            internal int filterIdx;
            // counter to keep decimation
            internal int decimationCount;
            internal long filterAvg;
            // construct

            internal FilterChan(int avgOrder, int decimation, int xInBitKeep)
            {
                this.avgOrder = avgOrder;
                this.decimation = decimation;
                this.decimationCount = decimation;
                this.xInBitKeep = xInBitKeep;
                this.filter = new long[avgOrder];
            }

            // inputs sample into the filter
            // returns true if output of the filter is available
            internal bool In(long xIn)
            {
                // increment
                filterIdx++;
                // over ?
                if (filterIdx >= avgOrder)
                    filterIdx = 0;
                // add input and subtract value being replaced from average
                filterAvg += xIn;
                // The slot being overwritten holds the sample from avgOrder inputs ago, so the sum
                // always covers the last avgOrder samples (zeros until the buffer fills).
                filterAvg -= filter[filterIdx];

                // add input to filter
                filter[filterIdx] = xIn;
                // The count keeps falling below zero if Out is not called, and OutReady stays true
                // until Out resets it.
                this.decimationCount--;
                // return output is ready or decimated ?
                return this.decimationCount <= 0;
            }

            internal void ClearInput()
            {
                filterIdx = 0;
                filterAvg = 0;
                if (filter != null)
                    for (int i = 0; i < avgOrder; i++)
                        filter[i] = 0;
                this.decimationCount = decimation;
            }
            // return output of filter
            internal long OutCurrent()
            {
                // Rounds half away from zero before dividing, then scales by xInBitKeep: sum 10,
                // order 4, xInBitKeep 1 gives (10+2)/4 = 3, sum -10 gives -3. The multiply happens
                // before the divide, so a large sum times xInBitKeep can overflow long.
                return ((filterAvg >= 0 ? filterAvg + avgOrder / 2 : filterAvg - avgOrder / 2) * xInBitKeep) / avgOrder;
            }
        }
        #endregion

    }
}
