using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace lorsadex.data.scope.wave
{
	/// <summary>
	/// One sampled trace: a ring buffer of samples with its display, scale and filter state.
	/// Writers Enqueue and then EnqueueEnd, which tells the listeners; the scope drains new samples
	/// with Dequeue. Enumerating gives the buffered samples from oldest to newest. Only fields are
	/// serialized, so a stored wave keeps its samples; the events and the spectral buffer are not.
	/// </summary>
	[Serializable]
	[JsonObject(MemberSerialization.Fields)]
	public class CWave : IEnumerable<float>
	{
		#region Fields

		float[] Buf;
		int BufHead;
		int BufTail;
		int BufSizeSeconds = 60;
		int TotalSeen;
		int RangeMin = int.MinValue;
		int RangeMax = int.MaxValue;

		[NonSerialized]
		CSpectral _Spectral;

		[field: NonSerialized]
		event EventHandler DataEnqueued;

		[field: NonSerialized]
		event EventHandler SizePosChange;

		#endregion

		#region Constructor

		public CWave()
		{
			SampleRate = 100;
			Init(BufSizeSeconds);
		}

		/// <summary>
		/// Samples are kept within min..max, the range of the source.
		/// </summary>
		public CWave(decimal sampleRate, int min, int max, eModality Modality)
		{
			SampleRate = sampleRate;
			RangeMin = min;
			RangeMax = max;
			this.Modality = Modality;
			Init(BufSizeSeconds);
		}

		/// <summary>
		/// A buffer for bufSizeSeconds of samples; it also empties the wave.
		/// </summary>
		public void Init(int bufSizeSeconds)
		{
			BufSizeSeconds = bufSizeSeconds > 0 ? bufSizeSeconds : 1;
			Buf = new float[BufSize];
			Clear();
		}

		public void Clear()
		{
			BufHead = 0;
			BufTail = 0;
			TotalSeen = 0;
			DC = 0;
		}

		#endregion

		#region Properties

		public decimal SampleRate { get; private set; }

		/// <summary>
		/// Slots in the ring; one stays free, so it holds BufSize - 1 samples.
		/// </summary>
		public int BufSize => Math.Max(2, (int)(BufSizeSeconds * SampleRate));

		public eModality Modality { get; set; }
		public float LastData { get; set; }
		public int GridSizeHeightMM { get; set; } = 40;
		public int GridSizeWidthMM { get; set; } = 200;
		public decimal SweepSpeed { get; set; } = 25;
		public decimal HPF_Fc { get; set; }
		public decimal LPF_Fc { get; set; }
		public int LPF_Order { get; set; }
		public bool IsInverted { get; set; }

		/// <summary>
		/// The running mean of the samples (about one second), in sample units.
		/// </summary>
		public double DC { get; set; }

		/// <summary>
		/// Display scale: mm per ADC-scaled unit; ScaleADC turns samples into those units.
		/// </summary>
		public double Scale { get; set; } = 1;
		public double ScaleADC { get; set; } = 1;
		public int Position { get; set; }

		public CSpectral Spectral
		{
			get { return _Spectral; }
			set { _Spectral = value; }
		}

		public string ScaleFormated => Scale.ToString("0.###");

		public bool IsDC => HPF_Fc <= 0;
		public bool IsCelsius => Modality == eModality.Temperature_C;
		public bool IsFahrenheit => Modality == eModality.Temperature_F;

		/// <summary>
		/// mm per sample unit on screen.
		/// </summary>
		public double ScaleY()
		{
			return Scale * ScaleADC;
		}

		#endregion

		#region Samples

		public void Enqueue(float value)
		{
			value = Math.Min(Math.Max(value, RangeMin), RangeMax);
			LastData = value;
			Buf[BufHead] = value;
			BufHead = (BufHead + 1) % Buf.Length;
			// A reader that fell a whole buffer behind loses the oldest sample.
			if (BufHead == BufTail)
			{
				BufTail = (BufTail + 1) % Buf.Length;
			}
			DC = TotalSeen == 0 ? value : DC + (value - DC) / (double)Math.Max(1m, SampleRate);
			if (TotalSeen < int.MaxValue)
			{
				TotalSeen++;
			}
		}

		/// <summary>
		/// Ends a batch of Enqueue calls and tells the listeners.
		/// </summary>
		public void EnqueueEnd()
		{
			DataEnqueued?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// The next sample not yet read, or false when there is none.
		/// </summary>
		public bool Dequeue(ref float value)
		{
			if (BufTail == BufHead)
			{
				return false;
			}
			value = Buf[BufTail];
			BufTail = (BufTail + 1) % Buf.Length;
			return true;
		}

		public int TotalSamples()
		{
			return Math.Min(TotalSeen, Buf.Length - 1);
		}

		public decimal TotalSamplesSeconds()
		{
			return TotalSamples() / SampleRate;
		}

		/// <summary>
		/// The sample counted back from the newest: 0 is the newest. Past the oldest, the oldest.
		/// </summary>
		public float DataFromIndexHead(int index)
		{
			int count = TotalSamples();
			if (count == 0)
			{
				return 0;
			}
			index = Math.Min(Math.Max(index, 0), count - 1);
			return Buf[(BufHead - 1 - index + Buf.Length) % Buf.Length];
		}

		public IEnumerator<float> GetEnumerator()
		{
			int count = TotalSamples();
			for (int i = count - 1; i >= 0; i--)
			{
				yield return DataFromIndexHead(i);
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <summary>
		/// The value at the marker, in seconds back from the newest sample; without a marker the newest.
		/// </summary>
		double ValueAt(CWaveMarker marker)
		{
			int count = TotalSamples();
			if (count == 0)
			{
				return 0;
			}
			int index = marker == null ? 0 : Math.Min(Math.Max(IndexFromSeconds(marker.OffsetSeconds), 0), count - 1);
			return DataFromIndexHead(index);
		}

		public double GetPressure(CWaveMarker marker)
		{
			return ValueAt(marker);
		}

		public double GetTemperature(CWaveMarker marker)
		{
			return ValueAt(marker);
		}

		#endregion

		#region Time and position

		public int IndexFromSeconds(decimal seconds)
		{
			return (int)(seconds * SampleRate);
		}

		public decimal OffsetMM(decimal OffsetSeconds)
		{
			return OffsetSeconds * SweepSpeed;
		}

		public decimal OffsetSeconds(decimal OffsetMM)
		{
			return SweepSpeed > 0 ? OffsetMM / SweepSpeed : 0;
		}

		/// <summary>
		/// Lowest and highest sample in seconds startSeconds..startSeconds+spanSeconds back from the
		/// newest sample; false when the window holds no sample.
		/// </summary>
		bool MinMax(decimal startSeconds, decimal spanSeconds, out float min, out float max)
		{
			min = float.MaxValue;
			max = float.MinValue;
			int count = TotalSamples();
			int start = Math.Max(0, Math.Min(IndexFromSeconds(startSeconds), count - 1));
			int end = Math.Min(count, start + Math.Max(1, IndexFromSeconds(spanSeconds)));
			for (int i = start; i < end; i++)
			{
				float value = DataFromIndexHead(i);
				min = Math.Min(min, value);
				max = Math.Max(max, value);
			}
			return end > start;
		}

		/// <summary>
		/// Peak to peak in mm over the window.
		/// </summary>
		public decimal GetAmplitudeMM(decimal startSeconds, decimal spanSeconds)
		{
			if (!MinMax(startSeconds, spanSeconds, out float min, out float max))
			{
				return 0;
			}
			return (decimal)((max - min) * Math.Abs(ScaleY()));
		}

		/// <summary>
		/// Sets Scale so that the peak to peak of the window (from freezeSeconds, secondsMax long)
		/// fills 80% of the grid height. A flat or empty window keeps the scale and gives false.
		/// </summary>
		public bool AutoScale(int gridSizeHeightMM, decimal freezeSeconds, decimal secondsMax, out double scale)
		{
			scale = Scale;
			if (!MinMax(freezeSeconds, secondsMax, out float min, out float max) || max <= min || ScaleADC == 0)
			{
				return false;
			}
			scale = gridSizeHeightMM * 0.8 / ((max - min) * Math.Abs(ScaleADC));
			Scale = scale;
			return true;
		}

		public bool AutoScale(int gridSizeHeightMM, decimal freezeSeconds, decimal secondsMax)
		{
			return AutoScale(gridSizeHeightMM, freezeSeconds, secondsMax, out double scale);
		}

		#endregion

		#region Events

		public void EventAddDataEnqueued(EventHandler handler)		{ DataEnqueued += handler; }
		public void EventDelDataEnqueued(EventHandler handler)		{ DataEnqueued -= handler; }
		public void EventAddSizePosChange(EventHandler handler)	{ SizePosChange += handler; }
		public void EventDelSizePosChange(EventHandler handler)	{ SizePosChange -= handler; }

		/// <summary>
		/// Tells the listeners that scale or position changed.
		/// </summary>
		public void SizePosChangeEnd()
		{
			SizePosChange?.Invoke(this, EventArgs.Empty);
		}

		#endregion

		/// <summary>
		/// A copy with the same settings and, with withData, the same samples; listeners and the
		/// spectral buffer stay with the source.
		/// </summary>
		public CWave CloneDeep(bool withData)
		{
			CWave tClone = (CWave)MemberwiseClone();
			tClone.DataEnqueued = null;
			tClone.SizePosChange = null;
			tClone._Spectral = null;
			tClone.Buf = (float[])Buf.Clone();
			if (!withData)
			{
				tClone.Clear();
			}
			return tClone;
		}

		#region Modality names

		public static string ModalityToShort3(eModality Modality)
		{
			switch (ModalityToTopFamily(Modality))
			{
				case eModality.Doppler: return "DOP";
				case eModality.PPG: return "PPG";
				case eModality.PVR: return "PVR";
				case eModality.Pressure_mmHg: return "BP";
				case eModality.Temperature: return "TMP";
			}
			return "";
		}

		/// <summary>
		/// Doppler channels give Doppler, the two temperature units give Temperature.
		/// </summary>
		public static eModality ModalityToTopFamily(eModality Modality)
		{
			switch (Modality)
			{
				case eModality.Doppler_I:
				case eModality.Doppler_Q:
				case eModality.Doppler_IQ:
					return eModality.Doppler;
				case eModality.Temperature_C:
				case eModality.Temperature_F:
					return eModality.Temperature;
			}
			return Modality;
		}

		#endregion
	}
}
