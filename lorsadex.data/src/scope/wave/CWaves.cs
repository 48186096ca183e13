/*
 * Groups a list of waves with one shared marker set and manually entered pressure, temperature,
 * grade and brachial index text. Modality lookups choose which wave serves pressure, temperature
 * or the general trace. When pressure or temperature is read, the marker of the matching type is
 * handed to that wave. VerifyDefaultMarkers seeds a marker for whichever wave kind is present, and
 * AutoScale sizes the general trace from the sweep settings and the marker window.
 */
using lorsadex.util;
using System;
using System.Collections.Generic;
using System.Linq;

namespace lorsadex.data.scope.wave
{
	[Serializable]
	public sealed class CWaves
	{
		public CWaves()
		{
			version = 0;
			Waves = new List<CWave>();
			WaveMarkers = new CWaveMarkers();
			ManualPressure = string.Empty;
			ManualTemperature = string.Empty;
			Grade = string.Empty;
		}

		public int version { get; set; }

		public CWaves(CWave wave0) : this()
		{
			AddWave(wave0);
		}

		public CWaves(CWave wave0, CWave wave1) : this()
		{
			AddWave(wave0);
			AddWave(wave1);
		}

		public CWaves CloneDeep()
		{
			return CloneDeep(this, new CWaves());
		}

		public CWaves CloneDeep(CWaves src, CWaves dst)
		{
			if ((src == null) || (dst == null))
			{
				return dst;
			}
			// src.WaveMarkers and src.Waves must be non-null. The cloned markers replace dst's
			// set, while the cloned waves are appended to any already in dst. version is not
			// copied.
			dst.WaveMarkers = src.WaveMarkers.CloneDeep();
			foreach (CWave Wave in src.Waves)
			{
				dst.AddWave(Wave.CloneDeep(true));
			}
			dst.BrachialIndex = src.BrachialIndex;
			dst.ManualPressure = src.ManualPressure;
			dst.ManualTemperature = src.ManualTemperature;
			dst.Grade = src.Grade;
			return dst;
		}

		public List<CWave> Waves { get; set; }

		public CWaveMarkers WaveMarkers { get; set; }

		public void AddWave(CWave wave)
		{
			if (Waves == null)
			{
				Waves = new List<CWave>();
			}
			// Null waves are ignored, so AddWave never adds a null to the list.
			if (wave != null)
			{
				Waves.Add(wave);
			}
		}

		public void Init(int gridSizeWidthMM, decimal SweepSpeed)
		{
			if (Waves != null)
			{
				foreach (CWave Wave in Waves)
				{
					if (Wave != null)
					{
						Wave.GridSizeWidthMM = gridSizeWidthMM;
						Wave.SweepSpeed = SweepSpeed;
					}
				}
			}
		}

		private string brachialIndex;

		public string BrachialIndex
		{
			get { return brachialIndex; }
			set { brachialIndex = value; }
		}

		public string ManualPressure { get; set; }

		public string ManualTemperature { get; set; }

		public string Grade { get; set; }

		public bool HasManualPressure
		{
			// Whitespace-only text counts as having no manual value.
			get { return !string.IsNullOrWhiteSpace(ManualPressure); }
		}

		public bool HasManualTemperature
		{
			get { return !string.IsNullOrWhiteSpace(ManualTemperature); }
		}

		public double GetPressure()
		{
			CWave Wave = GetWave(eModality.Pressure_mmHg);
			if (Wave != null)
			{
				return Wave.GetPressure(WaveMarkers.GetMarker(eMarkerType.Pressure));
			}
			return 0;
		}

		public double GetTemperature()
		{
			bool IsCelsius;
			bool IsFahrenheit;
			return GetTemperature(out IsCelsius, out IsFahrenheit);
		}

		public double GetTemperature(out bool IsCelsius, out bool IsFahrenheit)
		{
			CWave Wave = GetWave(eModality.Temperature);
			if (Wave == null)
			{
				// Both flags report false when there is no temperature wave.
				IsCelsius = false;
				IsFahrenheit = false;
				return 0;
			}
			IsCelsius = Wave.IsCelsius;
			IsFahrenheit = Wave.IsFahrenheit;
			return Wave.GetTemperature(WaveMarkers.GetMarker(eMarkerType.Temperature));
		}

		public CWave GetWave(int index)
		{
			// Only the upper bound is checked, so index must not be negative.
			if ((Waves == null) || (index >= Waves.Count))
			{
				return null;
			}
			return Waves[index];
		}

		public CWave GetWave(eModality Modality)
		{
			if (Waves != null)
			{
				// Scans in list order and returns the first acceptable wave. An exact modality
				// match is accepted. A Wave request also accepts Doppler, PPG or PVR, and a
				// Temperature request also accepts Temperature_C or Temperature_F.
				foreach (CWave Wave in Waves)
				{
					if (Modality == Wave.Modality)
						return Wave;
					if (Modality == eModality.Pressure_mmHg)
					{
						if (Wave.Modality == eModality.Pressure_mmHg)
							return Wave;
					}
					else if (Modality == eModality.Wave)
					{
						switch (Wave.Modality)
						{
							case eModality.Doppler:
							case eModality.PPG:
							case eModality.PVR:
								return Wave;
						}
					}
					else if (Modality == eModality.Temperature)
					{
						switch (Wave.Modality)
						{
							case eModality.Temperature_C:
							case eModality.Temperature_F:
								return Wave;
						}
					}
				}
			}
			return null;
		}

		public void AddMeasurementMarker(decimal offset, decimal length)
		{
			CWaveMarker StartMarker = new CWaveMarker(eMarkerType.Measurement);
			StartMarker.OffsetSeconds = offset;
			// The end marker's offset is moved by length from whatever CreateBuddyMarker set.
			// GetBuddyMarker pairs the two only if they share MarkerGUID.
			CWaveMarker EndMarker = CWaveMarker.CreateBuddyMarker(StartMarker);
			EndMarker.OffsetSeconds += length;
			WaveMarkers.AddMarker(StartMarker);
			WaveMarkers.AddMarker(EndMarker);
		}

		public void VerifyDefaultMarkers()
		{
			// Any existing marker stops here. Otherwise a single default is chosen by priority:
			// pressure first, then temperature, then a DC general wave.
			CWaveMarker WaveMarker = WaveMarkers.GetFirstMarker();
			if (WaveMarker != null)
			{
				return;
			}
			CWave Wave = GetWave(eModality.Pressure_mmHg);
			if (Wave != null)
			{
				WaveMarker = new CWaveMarker(eMarkerType.Pressure);
				WaveMarker.OffsetSeconds = 0.2M;
				WaveMarkers.AddMarker(WaveMarker);
				return;
			}
			Wave = GetWave(eModality.Temperature);
			if (Wave != null)
			{
				WaveMarker = new CWaveMarker(eMarkerType.Temperature);
				WaveMarker.OffsetSeconds = 0.0M;
				WaveMarkers.AddMarker(WaveMarker);
				return;
			}
			Wave = GetWave(eModality.Wave);
			if (Wave != null)
			{
				// Only a DC wave gets a measurement pair, starting 10 s in and lasting 20 s; other
				// general waves get no default marker.
				if (Wave.IsDC)
				{
					AddMeasurementMarker(10, 20);
				}
				return;
			}
		}

		public double AutoScale(int GridSizeHeightMM, bool IsFrozen)
		{
			CWave WaveToScale = GetWave(eModality.Wave);
			if (WaveToScale != null)
			{
				// A frozen trace uses the marker window, while a live one uses 1 s.
				decimal FreezeSecondsMax = IsFrozen ? WaveMarkers.WaveWindowSeconds() : 1.0M;
				// This is grid width over sweep speed, so 200 mm at 25 gives 8. It falls back to 4
				// s when either value is not positive.
				decimal SecondsMax = (WaveToScale.GridSizeWidthMM > 0) && (WaveToScale.SweepSpeed > 0) ? WaveToScale.GridSizeWidthMM / WaveToScale.SweepSpeed : 4.0M;
				double ScaleFactor;
				WaveToScale.AutoScale(GridSizeHeightMM, FreezeSecondsMax, SecondsMax, out ScaleFactor);
				return ScaleFactor;
			}
			// 0.1 is returned when there is no Doppler, PPG or PVR wave.
			return 0.1;
		}
	}
}
