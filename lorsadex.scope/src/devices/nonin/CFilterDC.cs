/*
 * Smooths integer samples with a one-pole low-pass whose coefficient switches from fast to slow:
 * each call returns y = A·y + (1−A)·x. The public InitFilter sets the settle delay and reset
 * threshold and must run first, because B stays 0 until it does.
 */
namespace lorsadex.scope.devices.nonin
{
    public class CFilterDC
    {
        private int filterDelay = 0;
        private int diffReset = 0;
        private int dcFilterDelay = 0;
        private double dcFilterY = 0;
        private double dcFilterA = 0;
        private double dcFilterB = 0;

        #region Init Methods

        public CFilterDC()
        {
            // initialize the DC filter in DreamSat constructor init().
            dcFilterY = 0;
            dcFilterA = 0.9;
        }

        public void InitFilter(int change, int filterDelay, int diffReset)
        {
            this.filterDelay = filterDelay;
            this.diffReset = diffReset;
            dcFilterDelay = filterDelay;

            InitFilter(change);
        }

        private void InitFilter(int change)
        {
            dcFilterA += change;
            dcFilterB = 1.0 - dcFilterA;
        }

        #endregion

        public double DCFilter(int dataIn)
        {
            double yTemp = dcFilterY;
            // Only an input more than diffReset below the current output restarts fast tracking
            // with A = 0.9; a rise never does.
            int diff = (int)yTemp - dataIn;

            if (diff > diffReset)
            {
                dcFilterA = 0.9;
                InitFilter(0);
                dcFilterDelay = filterDelay;
            }
            else if (dcFilterDelay > 1)
            {
                dcFilterDelay--;
            }
            else if (dcFilterDelay == 1)
            {
                // With filterDelay 75, samples 1 to 74 use A = 0.9 and the 75th switches to 0.998.
                // From y = 0, an input of 1000 gives 100 at 0.9 but 2 at 0.998.
                dcFilterA = 0.998;
                InitFilter(0);
                dcFilterDelay = 0;
            }

            yTemp *= dcFilterA;     // filtered previous data
            yTemp += dataIn * dcFilterB;   // weighted data
            dcFilterY = yTemp;
            return yTemp; // filtered data out
        }
    }
}
