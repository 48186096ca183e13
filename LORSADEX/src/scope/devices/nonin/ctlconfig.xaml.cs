/*
 * CFilterDC is a one-pole low-pass filter, y = A·y + (1−A)·x, that follows the DC level of integer
 * samples. After InitFilter it uses a fast coefficient of 0.9. Once the delay count has run out it
 * switches to a slow 0.998. Any drop greater than diffReset goes back to the fast setting.
 */
using System.Windows.Controls;

namespace lorsadex.scope.devices.nonin
{
    public class CFilterDC
    {
        private int filterDelay;
        private int diffReset;
        private int dcFilterDelay;
        private double dcFilterY;
        private double dcFilterA;
        private double dcFilterB;

        public CFilterDC()
        {
            dcFilterY = 0;
            dcFilterA = 0.9;
        }

        /// <summary>
        /// Call this before DCFilter: until then dcFilterB is 0, so the output only decays the
        /// previous state. The change argument is added to A, so 0 keeps 0.9.
        /// </summary>
        public void InitFilter(int change, int filterDelay, int diffReset)
        {
            this.filterDelay = filterDelay;
            this.diffReset = diffReset;
            dcFilterDelay = filterDelay;
            InitFilter(change);
        }

        void InitFilter(int change)
        {
            dcFilterA += change;
            // For example, A = 0.9 gives B ≈ 0.1, and 0.998 gives ≈ 0.002.
            dcFilterB = (double)(1.0f - dcFilterA);
        }

        public double DCFilter(int dataIn)

        {
            double dataOut;
            dataOut = dcFilterY;

            // Only a fall resets the filter: the previous output must exceed the input by more
            // than diffReset. For example, y = 500, x = 380 and diffReset 100 gives 120 > 100, so
            // a reset.
            if (((int)dataOut - dataIn) > diffReset)
            {
                dcFilterA = 0.9;
                InitFilter(0);
                dcFilterDelay = filterDelay;
            }
            else
            {
                if (dcFilterDelay > 1)
                {
                    --dcFilterDelay;
                }
                else
                {
                    // The count stops at 0 after switching, so the slow coefficient is set once
                    // per reset.
                    if (dcFilterDelay == 1)
                    {
                        dcFilterA = 0.998;
                        InitFilter(0);
                        dcFilterDelay = 0;
                    }
                }
            }

            // Worked example: y = 100, x = 110, A = 0.9 gives 90 + 11 = 101.
            dataOut = dcFilterA * dataOut;
            dataOut = dataOut + dataIn * dcFilterB;
            dcFilterY = dataOut;

            return (dataOut);

        }

    }

}
