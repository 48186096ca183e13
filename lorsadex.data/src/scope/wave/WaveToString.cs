using System;
using System.Linq;
using lorsadex.data.filters;

namespace lorsadex.data.scope.wave
{
	/// <summary>
	/// The first pulse wave of a recording as comma-separated samples, raw and as displayed
	/// (after the wave's low-pass and high-pass filters).
	/// </summary>
	public class WaveToString
	{
		public CWave wave;
		public string wavePoints;
		public string wavePointsRaw;

		/// <summary>
		/// Null when the recording holds no pulse wave.
		/// </summary>
		public static WaveToString ToString(CWaves waves)
		{
			CWave tWave = waves?.GetWave(eModality.Wave);
			if (tWave == null)
			{
				return null;
			}
			CFilterExponential LPF = new CFilterExponential(1, CFilterExponential.GetExpX(tWave.LPF_Fc, tWave.SampleRate), tWave.LPF_Order);
			CFilterExponential HPF = new CFilterExponential(1, CFilterExponential.GetExpX(tWave.HPF_Fc, tWave.SampleRate), 1);
			float[] raw = tWave.ToArray();
			string cooked = string.Join(",", raw.Select(v =>
			{
				LPF.In(0, v);
				double y = LPF.Out(0, v);
				HPF.In(0, y);
				double dHPF = HPF.Out(0, y);
				return (tWave.HPF_Fc > 0 ? y - dHPF : y).ToString("F2", System.Globalization.CultureInfo.InvariantCulture);
			}));
			return new WaveToString { wave = tWave, wavePoints = cooked, wavePointsRaw = string.Join(",", raw.Select(v => v.ToString(System.Globalization.CultureInfo.InvariantCulture))) };
		}
	}
}
