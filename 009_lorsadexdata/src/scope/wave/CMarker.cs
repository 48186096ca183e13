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

		Any			= Text | Wave | Pressure | Temperature
	}

	public enum eMarkerType
	{
		NotDefined	= 0,
		Offset,
		Pressure,
		Temperature,
		Text,
		Measurement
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
	}
}
