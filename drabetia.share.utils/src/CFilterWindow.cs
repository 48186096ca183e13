using System;
using System.Linq;

namespace drabetia.share.utils
{
    // window types
    // http://www.mathworks.com/help/matlab/help/toolbox/signal/bohman.html
    // http://www.ti.com/lit/an/spraa10b/spraa10b.pdf

    /// <summary>
    /// Window Functions
    /// from http://www.mathworks.com/help/matlab/help/toolbox/signal/bohman.html
    /// and http://www.ti.com/lit/an/spraa10b/spraa10b.pdf 
    /// and http://en.wikipedia.org/wiki/Window_function
    /// and http://www.dspguide.com/ch16/1.htm
    /// </summary>
    public class CFilterWindow
    {
        /// <summary>
        /// Create a filter window response value for the specific index
        /// </summary>
        /// <param name="M">filter length -1 - MatLab truncate the right (M kept per spec)</param>
        /// <param name="i">current filter index</param>
        /// <returns>filter response for the index</returns>
        public delegate double WindowFuctionDelegate(int M, int i);

        /// <summary>
        /// Create a hamming window
        /// </summary>
        /// <param name="M">filter length -1 - MatLab truncate the right (M kept per spec)</param>
        /// <param name="i">current filter index</param>
        /// <returns>filter response for the index</returns>
        public static double WindowHamming(int M, int i)
        {
            // M is N-1, so i=0 and i=M both give 0.08 here, making the window symmetric.
            double F = (2.0 * Math.PI * i) / ((double)M);
            return 0.54 - 0.46 * Math.Cos(F);
        }

        /// <summary>
        /// Create a blackman window
        /// </summary>
        /// <param name="M">filter length -1 - MatLab truncate the right (M kept per spec)</param>
        /// <param name="i">current filter index</param>
        /// <returns>filter response for the index</returns>
        public static double WindowBlackman(int M, int i)
        {
            double F = (2.0 * Math.PI * i) / ((double)M);
            return 0.42 - 0.50 * Math.Cos(F) + 0.08 * Math.Cos(2.0 * F);
        }

        /// <summary>
        /// Create filter window coefs for the specified function and length
        /// </summary>
        /// <param name="windowFunction">window function</param>
        /// <param name="N">NumberOfTaps</param>
        /// <returns></returns>
        public static double[] CreateWindow(WindowFuctionDelegate windowFunction, int N)
        {
            // Below 2 taps M would be 0 and the divide would fail, so null is returned.
            if (N < 2)
                return null;

            double[] h = new double[N];
            int M = N - 1;
            for (int i = 0; i < N; i++)
            {
                h[i] = windowFunction(M, i);
            }
            return h;
        }

        /// <summary>
        /// create a Hamming Filter coef array
        /// </summary>
        /// <param name="N">number of taps</param>
        /// <returns>filter Coefficients</returns>
        public static double[] CreateWindowHamming(int N)
        {
            return CreateWindow(WindowHamming, N);
        }

        /// <summary>
        /// create a Blackman Filter coef array
        /// </summary>
        /// <param name="N">number of taps</param>
        /// <returns>filter Coefficients</returns>
        public static double[] CreateWindowBlackman(int N)
        {
            return CreateWindow(WindowBlackman, N);
        }

        /// <summary>
        /// Sum all the coefs to calc their normalized unit gain.
        /// Divide the coefs by the normalized unit gain assuring a unity gain filter.
        /// </summary>
        /// <param name="h"></param>
        public static void NormalizeLowPassFilterForUnityGainAtDC(double[] h)
        {
            // Afterwards the taps sum to 1, so a constant input passes with gain 1; a zero sum is
            // left unchanged to avoid dividing by zero.
            if (h == null)
                return;
            double sumH = 0;
            for (int i = 0; i < h.Length; i++)
            {
                sumH += h[i];
            }
            if (sumH == 0)
                return;
            for (int i = 0; i < h.Length; i++)
            {
                h[i] /= sumH;
            }
        }

        /// <summary>
        /// https://classes.soe.ucsc.edu/ee123/Winter03/note14/node12.html
        /// Given a lowpass filter's impulse response,
        /// we now wish to construct a highpass filter by using spectral inversion.
        /// This method modifies waveforms by combinatorial manipulation of their waveshape.
        /// In the frequency domain this is equivalent to cascading multiplication of their spectral frequency responses.
        /// We don't actually perform this cascading multiplication,
        /// instead we perform alternative coef modifications on the coefs in the waveform..
        /// To do this we need to introduce a little new notation and specify several
        /// important properties. We'll call the transformation we wish to apply 
        /// to an arbitrary signal, S, to modify its response into
        /// a new response Ŝ = Ŝ[F] = Inv(S[F]).
        /// Mathematically Ŝ is formally defined as:
        /// Ŝ = Inv(S) = (0-S) + I 
        /// </summary>
        /// <param name="h"></param>
        public static void SpectralInversion(double[] h)
        {
            if (h == null)
                return;

            // invert the values of all the elements
            for (int i = 0; i < h.Length; i++)
            {
                h[i] = -h[i];
            }

            // add one to the center value
            int pos = h.Length / 2;
            h[pos]++;
        }

        /// <summary>
        /// Sum the two coefs per index to create the result coef
        /// </summary>
        /// <param name="hSum">filter result</param>
        /// <param name="hA">filter A</param>
        /// <param name="hB">filter B</param>
        public static void FilterSum(double[] hSum, double[] hA, double[] hB)
        {
            // Iterates over hA's length; hB and hSum must be at least that long.
            if ((hSum == null) || (hA == null) || (hB == null))
                return;

            for (int i = 0; i < hA.Length; i++)
            {
                hSum[i] = hA[i] + hB[i];
            }
        }

        /// <summary>
        /// Create a low pass filter coef array using the passed window function
        /// the coefs are numerically normalized after construction to assure the actual gain at DC unity gain is 1.0.
        /// </summary>
        /// <param name="windowFunction">window function to use</param>
        /// <param name="N">filter length</param>
        /// <param name="Fc">-6dB cut-off frequency, between 0 and NyquistFilter</param>
        /// <returns></returns>
        public static double[] CreateSincLowPass(WindowFuctionDelegate windowFunction, int N, double Fc)
        {
            // Needs an odd length of at least 3 so there is one centre tap, and Fc as a fraction
            // of the sample rate from 0 to 0.5; otherwise null is returned.
            if ((N < 3) || ((N & 1) == 0) || (Fc < 0) || (Fc > 1 / 2.0) || (windowFunction == null))
                return null;

            double[] h = new double[N];
            int M = N - 1;

            int Ncenter = M / 2;
            double FReal = (2.0 * Math.PI) * Fc;

            for (int i = 0; i < N; i++)
            {
                int arrayMidX = i - Ncenter;
                if (arrayMidX == 0)
                {
                    // Centre value is the limit of sin(F*x)/x as x reaches 0, which equals F.
                    h[i] = FReal;
                }
                else
                {
                    h[i] = Math.Sin(FReal * arrayMidX) / arrayMidX;
                }
                h[i] *= windowFunction(M, i);
            }
            NormalizeLowPassFilterForUnityGainAtDC(h);
            return h;
        }

        /// <summary>
        /// Create a high pass filter coef array using the passed window function
        /// </summary>
        /// <param name="windowFunction">window function to use</param>
        /// <param name="N">filter length</param>
        /// <param name="Fc">-6dB cut-off frequency, between 0 and Nyquist</param>
        /// <returns></returns>
        public static double[] CreateSincHighPass(WindowFuctionDelegate windowFunction, int N, double Fc)
        {
            double[] h = CreateSincLowPass(windowFunction, N, Fc);

            SpectralInversion(h);

            return h;
        }

        /// <summary>
        /// Create a band reject filter coef array using the passed window function
        /// </summary>
        /// <param name="windowFunction">window function to use</param>
        /// <param name="N">filter length</param>
        /// <param name="FcLP">low frequency band edge pass to FcHP , between 0 and Nyquist</param>
        /// <param name="FcHP">high frequency band edge pass to FcLP, between 0 and Nyquist</param>
        /// <returns></returns>
        public static double[] CreateSincBandReject(WindowFuctionDelegate windowFunction, int N, double FcLP, double FcHP)
        {
            if ((N < 3) || ((N & 1) == 0) || (FcLP < 0) || (FcLP > 1 / 2.0) || (FcHP < 0) || (FcHP > 1 / 2.0) || (windowFunction == null))
                return null;

            // FcLP passes the low band and FcHP starts the high band, so FcLP should lie below
            // FcHP for a gap to be rejected.
            double[] hLP = CreateSincLowPass(windowFunction, N, FcLP);
            double[] hHP = CreateSincHighPass(windowFunction, N, FcHP);

            double[] h = new double[N];

            FilterSum(h, hLP, hHP);

            return h;
        }

        /// <summary>
        /// Create a band pass filter coef array using the passed window function
        /// </summary>
        /// <param name="windowFunction">window function to use</param>
        /// <param name="N">filter length</param>
        /// <param name="FcLP">low frequency band edge pass to FcHP , between 0 and Nyquist</param>
        /// <param name="FcHP">high frequency band edge pass to FcLP, between 0 and Nyquist</param>
        /// <returns></returns>
        public static double[] CreateSincBandPass(WindowFuctionDelegate windowFunction, int N, double FcLP, double FcHP)
        {
            double[] h = CreateSincBandReject(windowFunction, N, FcLP, FcHP);

            // The band-reject result is inverted to give band-pass, using the same centre tap.
            SpectralInversion(h);

            return h;
        }
    }
}
