/*
 * Builds finite impulse response coefficient arrays of N taps. CreateFirFilterCoef picks the
 * route: averaging gives N equal weights. Otherwise firFilterCoefBP multiplies an ideal impulse
 * response by a window from wFunction and mirrors the left half onto the right with windowExpand.
 * High-pass, band-stop and band-pass results come from applying SpectrallyInvert and
 * firFilterCoefSum to those. An Fs above 1 selects the ImpulseIdeal route in hertz; otherwise
 * genSinc takes frequencies as fractions. Each of these places the centre tap at index (N-1)/2.
 */
using System;

namespace drabetia.share.utils
{
    public class CFilterFirGenerator
    {
        public enum eFilterType
        {
            Averaging,
            LowPass,
            HighPass,
            BandPass,
            BandStop
        };

        public enum eFilterWindowType
        {
            Blackman,
            Rectangular,
            Hanning,
            Hamming,
            KaiserBessel
        };

        public static void firFilterCoefClone(out double[] h, double[] h1)
        {
            int n = h1.Length;
            h = new double[n];
            for (int i = 0; i < n; i++)
                h[i] = h1[i];
        }

        // extends window to the right hand side
        public static void windowExpand(double[] h)
        {
            // Mirrors about the centre: for length 5, ht is 4 and Ns2 is 2, so h[3] gets h[1] and
            // h[4] gets h[0]; earlier right-half values are overwritten, so only indices 0..Ns2
            // need filling beforehand.
            int ht = h.Length - 1;
            int Ns2 = ht / 2;

            for (int n = Ns2 + 1; n < ht + 1; n++)
                h[n] = h[ht - n];
        }

        public static void firFilterCoefSum(out double[] h, double[] h1, double[] h2)
        {
            // Length comes from h1, so h2 must be at least as long; the same holds for
            // firFilterCoefSub and firFilterCoefMultiply.
            int n = h1.Length;
            h = new double[n];
            for (int i = 0; i < n; i++)
                h[i] = h1[i] + h2[i];
        }

        public static void firFilterCoefSub(out double[] h, double[] h1, double[] h2)
        {
            int n = h1.Length;
            h = new double[n];

            for (int i = 0; i < n; i++)
                h[i] = h1[i] - h2[i];
        }

        public static void firFilterCoefMultiply(out double[] h, double[] h1, double[] h2)
        {
            int n = h1.Length;
            h = new double[n];
            for (int i = 0; i < n; i++)
                h[i] = h1[i] * h2[i];
        }

        public static void SpectrallyInvert(double[] h, int N)
        {
            // Computes delta minus h: each of the first N taps is negated, then 1 is added at the
            // centre (index 2 for N of 5), turning a low-pass response into its complementary
            // high-pass.
            for (int n = 0; n < N; n++)
                h[n] *= -1.0;

            h[(N - 1) / 2] += 1.0;
        }

        public static void CreateFirFilterCoef(out double[] h,
                                   int N, eFilterWindowType FilterWindowType, double Fc1, double Fc2, double Fs, Int32 Att, eFilterType filterType)
        {
            double[] h1, h2;
            if (filterType == eFilterType.Averaging)
            {
                h = new double[N];
                // Each tap is 1/N, e.g. 0.25 for N of 4, so the taps sum to 1 and a constant input
                // passes unchanged.
                double data = 1.0 / N;
                for (int i = 0; i < N; i++)
                {
                    h[i] = data;
                }
                return;
            }
            else if (Fs > 1.0)
            {// use sampled frequencies
                // In the hertz route every type except BandStop yields the Fc1 to Fc2 band from
                // ImpulseIdeal; an Fc1 of 0 makes that band a low-pass.
                firFilterCoefBP(out h, N, FilterWindowType, Fc1, Fc2, Fs, Att);
                if (filterType == eFilterType.BandStop)
                {
                    SpectrallyInvert(h, N);
                }
                return;
            }
            else
            {// use normalized frequencies as percentages of HalfFs
                switch (filterType)
                {
                    case eFilterType.LowPass:
                        // genSinc reads only the Fc2 argument, so the low-pass cut-off is Fc2.
                        firFilterCoefBP(out h, N, FilterWindowType, 0, Fc2, Fs, Att);
                        return;
                    case eFilterType.HighPass:
                        // The low-pass at Fc1, passed in the Fc2 slot, is inverted into a
                        // high-pass at Fc1.
                        firFilterCoefBP(out h, N, FilterWindowType, 0, Fc1, Fs, Att);
                        SpectrallyInvert(h, N);
                        return;
                    case eFilterType.BandStop:
                        // Band-stop here is the low-pass at Fc1 plus the high-pass at Fc2, both N
                        // taps long.
                        CreateFirFilterCoef(out h1, N, FilterWindowType, Fc2, Fc1, Fs, Att, eFilterType.LowPass);
                        // Fc1 and Fc2 are swapped in both calls, so the low-pass cuts off at the
                        // original Fc1 and the high-pass at the original Fc2; Fs stays at or below
                        // 1, so the recursion stays in this branch.
                        CreateFirFilterCoef(out h2, N, FilterWindowType, Fc2, Fc1, Fs, Att, eFilterType.HighPass);
                        firFilterCoefSum(out h, h1, h2);
                        return;
                    case eFilterType.BandPass:
                        // Inverting the band-stop result leaves the span from Fc1 to Fc2 as the
                        // passband.
                        CreateFirFilterCoef(out h, N, FilterWindowType, Fc1, Fc2, Fs, Att, eFilterType.BandStop);
                        SpectrallyInvert(h, N);
                        return;
                }
            }
            // Reached only for filter type values outside the enum, since Averaging returns
            // earlier.
            h = null;

        }

        private static void firFilterCoefBP(out double[] h, int N, eFilterWindowType FilterWindowType, double Fc1, double Fc2, double Fs, Int32 Att)
        {
            double[] w;
            wFunction(out w, N, FilterWindowType, Att); // create window coef h(t) is windowed coef
            double[] h1;

            if (Fs > 1.0)
            {// use sampled frequencies
                ImpulseIdeal(out h1, N, Fc1, Fc2, Fs);
            }
            else
            {// use normalized frequencies as percentages of HalfFs
                genSinc(out h1, N, Fc2);// create low pass ideal impulse (h1) coef
            }

            // After windowExpand only taps 0..(N-1)/2 of this product matter, because the right
            // half is rebuilt from them.
            firFilterCoefMultiply(out h, h1, w);

            windowExpand(h);
        }

        public static void ImpulseIdeal(out double[] A, int N, double Fc1, double Fc2, double Fs)
        {
            int Ns2, n;

            Ns2 = (N - 1) / 2;
            A = new double[N];
            // Example: N of 5, Fc1 0, Fc2 250 and Fs 1000 give a centre of 0.5, tap 1 as
            // sin(pi/2)/pi, about 0.318, and tap 0 as 0; taps right of the centre stay 0 here
            // until windowExpand fills them.
            A[Ns2] = (2 * (Fc2 - Fc1)) / Fs;

            for (n = 1; n <= Ns2; n++)
            {
                double PIn = (n * Math.PI);
                double PI2n = PIn * 2;
                A[Ns2 - n] = (Math.Sin(PI2n * Fc2 / Fs) - Math.Sin(PI2n * Fc1 / Fs)) / PIn;
            }
        }

        /// <summary>
        /// create Impulse response of a sinc function Fc*[sin(2*pi*FcN)/pi*FcN]   N is spatial displacement
        /// </summary>
        public static void genSinc(out double[] sinc, int N, double Fc)
        {
            int Ns2 = (N - 1) / 2;
            const double PI = Math.PI; //3.141592653589793;
            const double PI2 = PI * 2; //6.283185307179586;
            sinc = new double[N];
            for (int n = 0; n < N; n++)
            {
                // For Fc of 0.25 the centre is 0.5 and the taps one step away are about 0.318, the
                // same values ImpulseIdeal gives with Fc1 0 and Fc2/Fs of 0.25; unlike
                // ImpulseIdeal, all N taps are filled.
                if (n == Ns2)
                    sinc[n] = 2 * Fc;   // output is 2*Fc
                else
                    sinc[n] = Math.Sin(PI2 * Fc * (n - Ns2)) / (PI * (n - Ns2));   // output is Fc*[sin(2*pi*FcN)/pi*FcN]   N is spatial displacement
            }
        }

        /// <summary>
        /// Functions: wFunction, wKaiserBessel, wBlackman, wRectangular, wHanning, wHamming
        /// </summary>
        public static void wFunction(out double[] w, int N, eFilterWindowType FilterWindowType, Int32 Att)
        {
            switch (FilterWindowType)
            {
                case eFilterWindowType.KaiserBessel:
                    wKaiserBessel(out w, N, Att);
                    break;
                case eFilterWindowType.Blackman:
                    wBlackman(out w, N);
                    break;
                case eFilterWindowType.Rectangular:
                    wRectangular(out w, N);
                    break;
                case eFilterWindowType.Hanning:
                    wHanning(out w, N);
                    break;
                case eFilterWindowType.Hamming:
                    wHamming(out w, N);
                    break;
                default:
                    // An unlisted window type yields all zeros, so any filter multiplied by it is
                    // all zeros.
                    w = new double[N];
                    return;
            }
        }

        static void wKaiserBessel(out double[] w, int N, Int32 Att)
        {
            int i, Ns2, Ns2sqr;

            double alpha, fft, buf;

            /* determine parameter alpha */
            if (Att < 21)
                alpha = 0.0;
            else if (Att > 50)
                alpha = 0.1102 * (Att - 8.7);
            else
                alpha = 0.5842 * Math.Pow((Att - 21), 0.4)
                        + 0.07886 * (Att - 21);

            /* pre-calculate denominator */
            fft = Ino(alpha);

            // An Att below 21 gives alpha 0, and Ino(0) is 1, so every computed tap is 1 and the
            // window is rectangular.
            Ns2 = (N - 1) / 2;
            Ns2sqr = Ns2 * Ns2;

            w = new double[N];

            /* run efficient Kaiser-Bessel window for the centers of segments of Rn[] */
            for (i = 0; i <= Ns2; i++)
            {
                // buf falls from 1 at index 0 to 0 at the centre, so the window rises from
                // 1/Ino(alpha) at the edge to 1 at the centre; only indices 0..Ns2 are filled, and
                // the rest stays 0 for windowExpand to mirror.
                buf = i - Ns2;
                buf *= buf;
                buf /= Ns2sqr;
                w[i] = Ino(alpha * Math.Sqrt(1.0 - buf)) / fft;
            }
        }


        /// <summary>
        /// Modified Bessel function of the first kind, order zero
        /// </summary>
        private static double Ino(double x)
        {
            int M; double fft, di;

            fft = 1.0;
            M = 0;

            di = 1.0;
            do
            {
                // Each pass multiplies the previous term by x squared over (2k) squared, the ratio
                // between successive terms of the sum of ((x/2)^k/k!)^2; summing stops once a term
                // falls below one millionth of the total, and an x of 0 returns 1.
                M = M + 2;
                di *= x * x / (M * M);
                fft += di;
            } while (di > fft * 0.000001);

            return fft;
        }


        private static void wBlackman(out double[] w, int N)
        {
            const double PI2 = Math.PI * 2;// 6.283185307179586;
            w = new double[N];
            // The cosine period is N taps, so w[0] is 0 here and for Hanning, and 0.08 for
            // Hamming; when built through firFilterCoefBP, the right half is overwritten by
            // windowExpand.
            double PI2NFs = PI2 / N;
            for (int n = 0; n < N; n++)
                w[n] = 0.42 - 0.5 * Math.Cos(PI2NFs * n) + 0.08 * Math.Cos(2 * PI2NFs * n);
        }

        private static void wRectangular(out double[] w, int N)
        {
            w = new double[N];
            for (int n = 0; n < N; n++)
                w[n] = 1;
        }

        private static void wHanning(out double[] w, int N)
        {
            const double PI2 = Math.PI * 2;// 6.283185307179586;
            double PI2NFs = PI2 / N;
            w = new double[N];
            for (int n = 0; n < N; n++)
                w[n] = 0.50 - 0.50 * Math.Cos(PI2NFs * n);
        }

        private static void wHamming(out double[] w, int N)
        {
            const double PI2 = Math.PI * 2;// 6.283185307179586;
            double PI2NFs = PI2 / N;
            w = new double[N];
            for (int n = 0; n < N; n++)
                w[n] = 0.54 - 0.46 * Math.Cos(PI2NFs * n);
        }
    }
}
