/*
 * Runs IIR filters one sample at a time. CFilterIir keeps an input history and an output history,
 * each sized by one of its two coefficient arrays, and each In call sums the weighted inputs and
 * the weighted earlier outputs. CFilterIirOrder chains up to MaxFilters of these filters, feeding
 * each one's output into the next. The single-pole classes turn a cut-off frequency into a pole
 * value x and build one- or two-tap coefficient arrays from it, which are then passed to SetCoef
 * before samples are fed in.
 */
using drabetia.share.utils;
using System;
using System.Collections.Generic;

namespace drabetia.share.utils
{
    public class CFilterIir
    {
        public CFilterIir()
        {
        }

        /// <summary>
        /// ACoef weights the inputs in X, newest first, so ACoef[i] pairs with the input i steps
        /// back.
        /// </summary>
        public double[] ACoef { get; private set; }

        /// <summary>
        /// BCoef weights earlier outputs: BCoef[0] pairs with the previous output, and BCoef[i]
        /// with the output i+1 steps back.
        /// </summary>
        public double[] BCoef { get; private set; }

        public double[] X { get; private set; }

        public double[] Y { get; private set; }

        public void SetCoef(double[] ACoef, double[] BCoef)
        {
            SetCoefA(ACoef);

            SetCoefB(BCoef);
        }

        /// <summary>
        /// Replaces the coefficients and starts a fresh, zeroed input history of the same length.
        /// </summary>
        public void SetCoefA(double[] ACoef)
        {
            this.ACoef = ACoef;

            X = new double[ACoef.Length];
        }

        public void SetCoefB(double[] BCoef)
        {
            this.BCoef = BCoef;

            Y = new double[BCoef.Length];
        }

        public void Reset()
        {
            Reset(0.0);
        }

        /// <summary>
        /// Zeros both histories; a history that has not been allocated yet stays null.
        /// </summary>
        public void Reset(double x)
        {
            if (X != null)
            {
                for (int i = X.Length - 1; i >= 0; i--)
                {
                    X[i] = 0.0;
                }
            }

            if (Y != null)
            {
                for (int i = Y.Length - 1; i >= 0; i--)
                {
                    Y[i] = 0.0;
                }
            }
        }

        /// <summary>
        /// Returns the input unchanged until both coefficient arrays are set. Otherwise the result
        /// is stored in Y[0], so Out returns it and the next call uses it as feedback.
        /// </summary>
        public double In(double xIn)
        {
            if (X == null || Y == null || ACoef == null || BCoef == null)
                return xIn;

            double YnSum = 0.0;
            // Shifting from the top down moves each older value before it is overwritten; the new
            // sample goes into X[0] last.
            for (int i = X.Length - 1; i > 0; i--)
            {
                X[i] = (X[i - 1]);
                YnSum += ((X[i]) * (ACoef[i]));
            }
            X[0] = (xIn);
            YnSum += ((X[0]) * (ACoef[0]));

            // Each Y[i] is weighted before it shifts, so the products use the outputs as they
            // stood before this call.
            for (int i = Y.Length - 1; i > 0; i--)
            {
                YnSum += (Y[i] * (BCoef[i]));
                Y[i] = (Y[i - 1]);
            }
            YnSum += (Y[0] * (BCoef[0]));
            Y[0] = (YnSum);

            return YnSum;
        }

        public double Out()
        {
            if (Y == null)
                return 0.0;
            return Y[0];
        }
    }

    class CFilterIirBiQuad
    {
        public CFilterIirBiQuad()
        {
        }

        public void In(double xIn)
        {
        }

        public void Clear()
        {
        }
    }

    public class CFilterIirOrder
    {
        readonly List<CFilterIir> Filters;
        /// <summary>
        /// AddFilter refuses stages beyond this cap.
        /// </summary>
        public readonly int MaxFilters = 10;

        public CFilterIirOrder()
        {
            Filters = new List<CFilterIir>(MaxFilters);
            FilterOrder = 0;
            FilterOn = true;
        }

        public bool FilterOn { get; set; }

        int FilterC()
        {
            int c = Filters.Count;

            if (c > MaxFilters)
                c = MaxFilters;

            return c;
        }

        int FilterN()
        {
            int n = FilterC();

            // FilterOrder starts at 0, so In passes samples through untouched until FilterOrder is
            // raised.
            if (n > FilterOrder)
                n = FilterOrder;

            return n;
        }

        public int FilterOrder { get; set; }

        public int FilterCount { get { return Filters.Count; } }

        public bool AddFilter(CFilterIir filter)
        {
            if (Filters.Count >= MaxFilters)
                return false;

            Filters.Add(filter);
            return true;
        }

        /// <summary>
        /// With two or more stages, copies stage 0's coefficient arrays to every stage; the stages
        /// then share those arrays, while each stage gets fresh histories.
        /// </summary>
        public void SetCoef()
        {
            if (FilterC() > 1)
            {
                CFilterIir filter0 = Filters[0];
                if (filter0.ACoef != null && filter0.BCoef != null)
                {
                    SetCoef(filter0.ACoef, filter0.BCoef);
                }
            }
        }

        public void SetCoef(double[] ACoef, double[] BCoef)
        {
            int c = FilterC();

            for (int i = 0; i < c; i++)
            {
                Filters[i].SetCoef(ACoef, BCoef);
            }
        }

        public void Reset(double x)
        {
            int c = FilterC();

            for (int i = 0; i < c; i++)
            {
                Filters[i].Reset(x);
            }
        }

        /// <summary>
        /// FilterOn set to false returns the input as is.
        /// </summary>
        public double In(double xIn)
        {
            double YnSum = xIn;

            if (FilterOn)
            {
                int n = FilterN();

                for (int i = 0; i < n; i++)
                {
                    YnSum = Filters[i].In(YnSum);
                }
            }

            return YnSum;
        }
    }

    public class CFilterIirSinglePole : CFilterIir
    {
        public static double GetFcHzFromX(double x, decimal sampleRateHz)
        {
            return GetFcHz(GetFcAsRatioFromX(x, sampleRateHz), sampleRateHz);
        }

        public static double GetFcAsRatioFromX(double x, decimal SampleRateHz)
        {
            // Inverse of GetXFromFcRatio: x = e^(−2π·ratio), so ratio = −ln(x)/(2π).
            return Math.Log(x) / (-1.0 * 2.0 * Math.PI);
        }

        public static double GetXFromFcHz(decimal FcHz, decimal SampleRateHz)
        {
            return GetXFromFcRatio(GetFcRatio(FcHz, SampleRateHz));
        }

        /// <summary>
        /// A ratio of 0.1 gives x ≈ 0.534; a higher cut-off gives a smaller x.
        /// </summary>
        public static double GetXFromFcRatio(double FcRatio)
        {
            FcRatio *= -1.0 * 2.0 * Math.PI;

            return Math.Exp(FcRatio);
        }

        public static double GetFcHz(double FcRatio, decimal SampleRateHz)
        {
            return FcRatio * (Double)SampleRateHz;
        }

        public static double GetFcRatio(decimal FcHz, decimal SampleRateHz)
        {
            double FcRatio;

            // A sample rate of zero or below gives a ratio of 0, which maps to x = 1.
            if (SampleRateHz > 0.0M)
            {
                FcRatio = (double)(FcHz / SampleRateHz);
            }
            else
                FcRatio = 0;

            return FcRatio;
        }
    }

    public class CFilterIirSinglePoleHP : CFilterIirSinglePole
    {
        public static double[] GetCoefA(double x)
        {
            // The taps +A0 and −A0 take the difference between the current and previous input, so
            // a constant input makes the output decay to zero through the feedback x.
            double A0 = (1.0 + x) / 2.0;
            double A1 = -A0;
            return new double[] { A0, A1 };
        }

        public static double[] GetCoefB(double x)
        {
            double B0 = x;
            return new double[] { B0 };
        }
    }

    public class CFilterIirSinglePoleLP : CFilterIirSinglePole
    {
        public static double[] GetCoefA(double x)
        {
            // With A0 = 1−x and feedback x, a constant input settles to the same constant. For
            // example, x = 0.5 turns a step of 1 into 0.5, 0.75, 0.875.
            double A0 = 1 - x;
            return new double[] { A0 };
        }

        public static double[] GetCoefB(double x)
        {
            double B0 = x;
            return new double[] { B0 };
        }
    }
}
