/*
 * Smooths several channels with a cascade of first-order exponential low-pass stages. Each stage
 * moves a fraction alpha toward the stage before it, and stage 0 moves toward the input. Samples
 * go in through In and are read with Out from the last active stage, while Reset primes every
 * stage to one level. The per-channel state lives in y and xInLast, which the constructor sizes.
 */
using System;

namespace lorsadex.data.filters
{
	public class CFilterExponential
	{
		public static readonly int FilterExpOrderMaxRequest = 10;

		private double _filterExpX = 0;

		public double FilterExpX
		{
			get
			{
				return _filterExpX;
			}
			set
			{
				// Only values outside [0, 1] are replaced, by 0.001 or 0.999; exactly 0 or 1 is
				// kept as given.
				_filterExpX = value < 0 ? 0.001 : value > 1 ? 0.999 : value;
				filterExpAlpha = 1.0 - FilterExpX;
			}
		}

		private double filterExpAlpha = 0;

		public double FilterExpAlpha
		{
			get
			{
				return filterExpAlpha;
			}
			set
			{
				filterExpAlpha = value < 0 ? 0.001 : value > 1 ? 0.999 : value;
				_filterExpX = 1.0 - filterExpAlpha;
			}
		}

		int filterExpOrder = 0;

		public int FilterExpOrder
		{
			get
			{
				return filterExpOrder;
			}
			set
			{
				filterExpOrder = value < 0 ? 0 : value > FilterExpOrderMax ? FilterExpOrderMax : value;
			}
		}

		public int FilterExpOrderMax { get; private set; }

		public CFilterExponential(int numChannels, double filterExpX)
			: this(numChannels, filterExpX, 1, 1) { }

		public CFilterExponential(int numChannels, double filterExpX, int filterExpOrder)
			: this(numChannels, filterExpX, filterExpOrder, filterExpOrder) { }

		public CFilterExponential(int numChannels, double filterExpX, int filterExpOrder, int filterExpOrderMax)
		{
			this.numChannels = numChannels < 0 ? 1 : numChannels;
			// This is set before FilterExpOrder because that setter clamps against this maximum.
			this.FilterExpOrderMax = filterExpOrderMax < 0 ? 0 : (filterExpOrderMax > FilterExpOrderMaxRequest ? FilterExpOrderMaxRequest : filterExpOrderMax);

			this.FilterExpX = filterExpX;
			this.FilterExpOrder = filterExpOrder;
			FiltersOn = true;

			y = new double[this.numChannels, this.FilterExpOrderMax];
			xInLast = new double[this.numChannels];
		}

		public static double GetFc(double x, decimal SampleRateHz)
		{
			return -Math.Log(x) / (Math.PI * 2.0) * (double)SampleRateHz;
		}

		public double GetFc(decimal SampleRateHz)
		{
			return GetFc(FilterExpX, SampleRateHz);
		}

		public static double GetExpX(decimal FcHz, decimal SampleRateHz)
		{
			double x = SampleRateHz > 0 ? (double)(FcHz / SampleRateHz) : 0.0;
			x *= -Math.PI * 2.0;
			return Math.Exp(x);
		}

		public void Reset(int chan, double xIn)
		{
			if (chan < 0 ||
				chan >= numChannels)
			{
				return;
			}

			// Filling every stage with xIn starts the filter settled at that level instead of
			// ramping up from 0. xInLast is left unchanged.
			if (FilterExpOrder > 0)
			{
				for (int i = FilterExpOrder - 1; i > 0; i--)
				{
					y[chan, i] = xIn;
				}
				y[chan, 0] = xIn;
			}
			else if (y.Length > 0)
			{
				y[chan, 0] = xIn;
			}
		}

		public void Reset()
		{
			for (int i = 0; i < numChannels; i++)
			{
				Reset(i, xInLast[i]);
			}

		}


		public bool In(int chan, double xIn)
		{
			if (chan < 0 ||
				chan >= numChannels)
			{
				return false;
			}

			xInLast[chan] = xIn;

			if (FilterExpOrder > 0)
			{
				// Stages are updated from the last one down, so each follows the prior sample's
				// value of the one before it.
				for (int i = FilterExpOrder - 1; i > 0; i--)
				{
					y[chan, i] += (y[chan, i - 1] - y[chan, i]) * FilterExpAlpha;
				}
				// With alpha = 0.1, y = 0 and a constant input of 10, stage 0 gives 1, 1.9, 2.71
				// and approaches 10.
				y[chan, 0] += (xIn - y[chan, 0]) * FilterExpAlpha;
			}
			else if (y.Length > 0)
			{
				y[chan, 0] = xIn;
			}
			return true;
		}

		public double Out(int chan, double xIn)
		{
			// Switching filtering off bypasses only the output, since In keeps updating the state.
			// chan is not checked here, so it must be valid.
			if (FiltersOn)
			{
				if (FilterExpOrder >= 1)
				{
					return y[chan, FilterExpOrder - 1];
				}
				else
				{
					return xIn;
				}
			}
			else
			{
				return xIn;
			}
		}

		public double OutLastIn(int chan)
		{
			return xInLast[chan];
		}

		//
		//	Private
		//
		double[,] y = null;
		double[] xInLast = null;

		public bool FiltersOn { get; set; }
		public int numChannels { get; private set; }

		// The names the scope callers use.
		public double filterExpX { get { return FilterExpX; } set { FilterExpX = value; } }
		public int filterExpPoles { get { return FilterExpOrder; } set { FilterExpOrder = value; } }
		public int filterExpPolesMax => FilterExpOrderMax;
	}
}
