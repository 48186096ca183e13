using System;

namespace lorsadex.data.scope.wave
{
	/// <summary>
	/// Bit flags. Masking with Any keeps only the four acquisition bits.
	/// </summary>
	[Flags]
	public enum eAcquireMode
	{
		NotDefined	= 0,
		Text		= 1,
		Wave		= 2,
		Pressure	= 4,
		Temperature	= 8,

		Any			= Text | Wave | Pressure | Temperature,

		// Names the callers use for the members above
		None = NotDefined, none = NotDefined, Unknown = NotDefined, all = Any,
		Numeric = Text, eTestTextNumeric = Text, Compute = Text,
		Waves = Wave, ACQUIRE_WAVE = Wave, ALGO = Wave, Note = Wave, Capture = Wave, COMPOUND = Wave, PW = Wave,
		Done = Wave, Scope2x2 = Wave, spectral = Wave, LimitedSimultaneous = Wave,
		Pressures = Pressure, ACQUIRE_PRESSURE = Pressure, PVR_LOOP = Pressure, Measure = Pressure,
		NIBP = Pressure, BPR = Pressure, Auto = Pressure, Calibrate = Pressure, M = Pressure,
		TEMPERATURE = Temperature, ACQUIRE_TEMPERATURE = Temperature, MEMS = Temperature, Freeze = Temperature,
		// Modes the callers name that have no member above
		FRAME = 16, ECG = 32
	}

	public enum eMarkerType
	{
		NotDefined	= 0,
		Offset,
		Pressure,
		Temperature,
		Text,
		Measurement,

		// Names the callers use for the members above
		Label = Text, Peak = Pressure, BP = Pressure, Temp = Temperature,
		Time = Measurement, UserDuration = Measurement, MeasurementMarker = Measurement, VAmpVolt2Marker = Measurement,
		// Marker types the callers name that have no member above
		LeftRight = 6, UserDefined
	}

	public enum eModality
	{
		NotDefined	= 0,
		None		= 1,
		Derivative	= 2,
		/// <summary>
		/// Doppler_IQ combines both channel bits. Temperature combines both units. Wave is 16 + 32
		/// + 64 = 112. Members are added with +, so each must be a distinct bit.
		/// </summary>
		Doppler_IQ	= 4 + 8,
		Doppler_I	= 4,
		Doppler_Q	= 8,
		Doppler		= 16,
		PPG			= 32,
		PVR			= 64,
		Pressure_mmHg = 128,
		Temperature_C = 256,
		Temperature_F = 512,
		Temperature = 256 + 512,

		Pressure = Pressure_mmHg,
		Wave = Doppler + PPG + PVR,

		// Names the callers use for the members above
		DopplerIQ = Doppler_IQ, Dop = Doppler, Spectral = Doppler, Pwave = PPG, mod_plethysmogram = PPG, Twave = PVR, Pleth = PVR,
		Celsius = Temperature_C, Temperature_c = Temperature_C, Fahrenheit = Temperature_F, ECG = Temperature,
		mod_metric = Pressure_mmHg, PressureMode = Pressure_mmHg, NIBP = Pressure_mmHg, M = Pressure_mmHg,
		Deflate = Pressure_mmHg,
		ECG_II = Wave, CFM = Wave, Compound = Wave, Preferred = Wave, Waves = Wave, Artery = Wave, MatrixMode = Wave,
		// Modalities the callers name that have no member above
		Eeg = 2048,
	}
}
