/*
 * Removes the DC component of several channels. For each channel, stage 0 is a first-order
 * high-pass: the change in input plus the decayed previous output. Any further stages smooth the
 * stage before them with exponential low-pass steps. Callers push samples with In and read them
 * with Out, and Reset restarts the stages. The per-channel state lives in y and xInLast, which the
 * constructor sizes once.
 */
using System;

namespace lorsadex.data.filters
{
	public class CFilterDCBlocking
	{
		public static readonly int filterExpPolesMaxRequest = 10;

		private double _filterExpX = 0;
		double _filterExpAlpha = 0;
		int _filterExpPoles = 0;

		public double filterExpX
		{
			get
			{
				return _filterExpX;
			}
			set
			{
				_filterExpX = value < 0 ? 0 : value > 1 ? 1 : value;
				_filterExpAlpha = 1.0 - filterExpX;
			}
		}

		public double filterExpAlpha
		{
			get
			{
				return _filterExpAlpha;
			}
			set
			{
				_filterExpAlpha = value < 0 ? 0 : value > 1 ? 1 : value;
				_filterExpX = 1.0 - _filterExpAlpha;
			}
		}

		public int filterExpPoles
		{
			get
			{
				return _filterExpPoles;
			}
			set
			{
				_filterExpPoles = value < 0 ? 0 : value > filterExpPolesMax ? filterExpPolesMax : value;
			}
		}

		public int filterExpPolesMax { get; private set; }

		public CFilterDCBlocking(int numChannels, double filterExpX)
			: this(numChannels, filterExpX, 1, 1) { }

		public CFilterDCBlocking(int numChannels, double filterExpX, int filterExpPoles)
			: this(numChannels, filterExpX, filterExpPoles, filterExpPoles) { }

		public CFilterDCBlocking(int numChannels, double filterExpX, int filterExpPoles, int filterExpPolesMax)
		{
			this.numChannels = numChannels < 0 ? 1 : numChannels;
			// This is set before filterExpPoles because that setter clamps against this maximum,
			// which is itself limited to 0..10.
			this.filterExpPolesMax = filterExpPolesMax < 0 ? 0 : (filterExpPolesMax > filterExpPolesMaxRequest ? filterExpPolesMaxRequest : filterExpPolesMax);

			this.filterExpX = filterExpX;
			this.filterExpPoles = filterExpPoles;
			FiltersOn = true;

			y = new double[this.numChannels, this.filterExpPolesMax];
			xInLast = new double[this.numChannels];
		}

		/// <summary>
		/// This is the inverse of GetExpX: fc = -ln(x) * fs / (2π), so x = 1 gives 0 Hz.
		/// </summary>
		public static double GetFc(double x, decimal SampleRateHz)
		{
			return -Math.Log(x) / (Math.PI * 2.0) * (double)SampleRateHz;
		}

		public double GetFc(decimal SampleRateHz)
		{
			return GetFc(filterExpX, SampleRateHz);
		}

		public static double GetExpX(decimal FcHz, decimal SampleRateHz)
		{
			// A non-positive sample rate yields exp(0) = 1. For example, 1 Hz at 1000 Hz gives
			// exp(-0.00628), about 0.9937.
			double x = SampleRateHz > 0 ? (double)(FcHz / SampleRateHz) : 0.0;
			x *= -Math.PI * 2.0;
			return Math.Exp(x);
		}

		/// <summary>
		/// Zeros every stage and stores xIn as the previous input, so feeding the same value next
		/// produces an output of 0.
		/// </summary>
		public void Reset(int chan, double xIn)
		{
			if (chan < 0 ||
				chan >= numChannels)
			{
				return;
			}

			if (filterExpPoles > 0)
			{
				for (int i = filterExpPoles - 1; i > 0; i--)
				{
					y[chan, i] = 0;
					xInLast[chan] = xIn;
				}
				y[chan, 0] = 0;
				xInLast[chan] = xIn;
			}
			else if (y.Length > 0)
			{
				y[chan, 0] = 0;
				xInLast[chan] = xIn;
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

			if (filterExpPoles > 0)
			{
				// The loop runs from the last stage down, so each stage blends in the prior
				// sample's value of the stage before it.
				for (int i = filterExpPoles - 1; i > 0; i--)
				{
					y[chan, i] += (y[chan, i - 1] - y[chan, i]) * filterExpAlpha;
				}
				// With x = 0.9 and a constant 5 after a reset at 0, stage 0 gives 5, 4.5, 4.05 and
				// decays toward 0.
				y[chan, 0] = xIn - xInLast[chan] + y[chan, 0] * filterExpX;
			}
			else if (y.Length > 0)
			{
				y[chan, 0] = xIn;
			}
			xInLast[chan] = xIn;
			return true;
		}

		public double Out(int chan, double xIn)
		{
			// Switching filtering off bypasses only the output, since In still advances the state.
			// chan is not range-checked here, so it must be valid.
			if (FiltersOn)
			{
				if (filterExpPoles >= 1)
				{
					return y[chan, filterExpPoles - 1];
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

	}
}
