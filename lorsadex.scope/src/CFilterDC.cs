using lorsadex.scope;

namespace lorsadex.scope
{
    /// <summary>
    /// General class for filtering DC
    /// </summary>
    public class CFilterDC
    {

        /// <summary>
        /// This method is the filter constructor
        ///  requires no input
        ///  sets the fiters on to true, and initializes DcFilterY and DcFilterA.
        /// 
        /// </summary>
        /// 
        public CFilterDC()
        {
            FiltersOn = true;
            this.dcFilterY = 0;
            this.dcFilterA = 0.9D; // adequate for EcgCast of electrode with microvolt peak
        }

        /// <summary>
        /// This method initialized the first stage of the DC filter
        /// requires 3 inputs
        /// change - change to make to the filter A
        /// filterDelay - amount of delay (argh)
        /// difReset - how much dc starting differentials we should expect or tolerate(?)
        /// </summary>
        public void InitFilter(int change, int filterDelay, int diffReset)
        {
            this.filterDelay = filterDelay;
            this.diffReset = diffReset;
            this.dcFilterDelay = filterDelay;
            // InitFilter must be called before In: filterDelay is used as a divisor, and dcFilterB
            // is 0 until this computes it.
            InitFilter(change);
        }

        /// <summary>
        /// This method is a sholdoref method for the initFilter
        /// </summary>
        private void InitFilter(int change)
        {
            // change is added to A, so any nonzero value moves A away from 0.9; with change = 0, A
            // stays 0.9 and B becomes 0.1.
            this.dcFilterA += change;
            this.dcFilterB = 1.0D - this.dcFilterA;
        }

        private int filterDelay;
        private int diffReset;
        private int dcFilterDelay;
        private double dcFilterY;
        private double dcFilterA;
        private double dcFilterB;
        private double average;
        private int averageCount;

        /// <summary>
        /// This method filters the dc data coming in and does some other stuff. Argh
        /// requires dataIn as a param
        /// This method adds the dataIn/ by the filter delay to the average.
        /// it also adds one to the average count (argh), if the average count >= filter delay
        /// set the averagelast variable to the average, and set averageCount =0,
        /// and 
        /// </summary>
        public double In(double dataIn)
        {
            // Accumulates a block mean. With filterDelay = 4 and inputs 2, 4, 6 and 8, averageLast
            // becomes 5 after the fourth sample.
            this.average += dataIn / (double)this.filterDelay;
            this.averageCount += 1;
            if (this.averageCount >= this.filterDelay)
            {
                this.averageLast = this.average;
                this.averageCount = 0;
                this.average = 0.0D;
            }

            var y = this.dcFilterY;
            // This fires when the output exceeds the input by more than diffReset. The filter then
            // returns to the fast 0.9 coefficient and restarts the countdown so it can re-settle
            // quickly.
            if (y - dataIn > this.diffReset) // preload with first sample 
            {
                this.dcFilterA = 0.9D;
                this.InitFilter(0);
                this.dcFilterDelay = this.filterDelay;
            }
            else
                if (this.dcFilterDelay > 1)
                this.dcFilterDelay--;
            else if (this.dcFilterDelay == 1)
            {
                // Once the countdown reaches 1, the slow 0.998 coefficient is applied, giving B =
                // 0.002, and the countdown stops at 0.
                this.dcFilterA = 0.998D;
                this.InitFilter(0);
                this.dcFilterDelay = 0;
            }

            // Example with A = 0.9: y = 10 and x = 20 give 0.9*10 + 0.1*20 = 11.
            y *= this.dcFilterA;
            y += dataIn * this.dcFilterB;
            this.dcFilterY = y;
            return (y);

        }

        /// <summary>
        /// This method outputs filtered data.  
        /// requires a double value as a parameter
        /// if the fliters are on outputs the dcFilter Y stage
        /// else output the inputed value
        /// </summary>

        internal bool FiltersOn { get; set; }

        internal int Out(double xIn)
        {
            // Returns the state left by the last In call, not a filtered xIn, so In must run
            // before Out; the result is truncated toward zero.
            if (this.FiltersOn)
                return ((int)this.dcFilterY);

            return ((int)xIn);
        }

        /// <summary>
        /// This method gets the average last value.
        /// no requirement.
        /// </summary>
        public double averageLast { get; set; }
    }
}
