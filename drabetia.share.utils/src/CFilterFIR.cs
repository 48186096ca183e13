/*
 * Keeps a circular buffer of the last Ntap input samples next to the coefficient array and forms a
 * filter output as a dot product of the two. In writes each new sample over the oldest slot and
 * records that slot in xIndex. The Out overloads read backwards from that slot, so each output
 * follows the In calls it should cover. Out works on the arrays passed to it, such as the firCoef
 * and x properties.
 */
namespace drabetia.share.utils
{
    public class CFilterFir<T> where T : struct
    {
        private readonly int _Ntap;
        private T[] _firCoef;
        private T[] _x;
        /// <summary>
        /// Slot holding the newest sample; it starts at 0, so the first In writes slot 1 (or slot 0
        /// when Ntap is 1).
        /// </summary>
        private int _xIndex;

        public CFilterFir(T[] firCoef)
        {
            if (firCoef != null)
            {
                this._Ntap = firCoef.Length;
                this._firCoef = firCoef;
                // The sample buffer is as long as the coefficient array and starts zeroed, so
                // outputs before Ntap inputs treat the missing history as zeros.
                this._x = new T[firCoef.Length];
            }
            this._xIndex = (0);
        }

        public int Ntap { get { return _Ntap; } }

        public T[] firCoef { get { return this._firCoef; } }

        public T[] x { get { return this._x; } }

        public int xIndex { get { return this._xIndex; } }

        public void In(T xIn)
        {
            // Advancing before the write keeps xIndex on the newest sample, which is where Out
            // starts reading.
            this._xIndex++;
            if (_xIndex >= firCoef.Length)
                this._xIndex = (0);
            this.x[this._xIndex] = (xIn);
        }

        /// <summary>
        /// Multiplies coefficient i by samples stepping back from the newest and wrapping, so
        /// coefficient i pairs with the input i steps before the latest.
        /// </summary>
        public int Out(int[] firCoef, int[] x)
        {
            // The int sum wraps on overflow unless the code is built in a checked context.
            int YnSum = 0;
            int index = this._xIndex;
            for (int i = 0; i < this._Ntap; i++)
            {
                YnSum += (firCoef)[i] * (x)[index--];
                if (index < 0)
                    index = this._Ntap - 1;
            }
            return YnSum;
        }

        public float Out(float[] firCoef, float[] x)
        {
            // Same backwards, wrapping traversal as the int overload, accumulated in float.
            float YnSum = 0.0f;
            int index = this._xIndex;
            for (int i = 0; i < this._Ntap; i++)
            {
                YnSum += (firCoef)[i] * (x)[index--];
                if (index < 0)
                    index = this._Ntap - 1;
            }
            return YnSum;
        }

        public double Out(double[] firCoef, double[] x)
        {
            double YnSum = 0.0;
            int index = this._xIndex;
            for (int i = 0; i < this._Ntap; i++)
            {
                YnSum += (firCoef)[i] * (x)[index--];
                if (index < 0)
                    index = this._Ntap - 1;
            }
            return YnSum;
        }
    }
}
