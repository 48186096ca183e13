using System;

namespace lorsadex.data.scope.wave
{
	/// <summary>
	/// Each module is one bit, so a set of modules combines with |. The type is 64 bits wide.
	/// </summary>
	[Flags]
	public enum eModule : UInt64
	{
		NotDefined		= 0,
		Raw				= 1,
		Sys				= 1 << 1,
		Remote			= 1 << 2,

		Doppler			= 1 << 8,
		DopplerHi		= 1 << 9,
		DopplerLo		= 1 << 10,

		PPG				= 1 << 16,
		PVR				= 1 << 17,
		Temperature		= 1 << 24,
		Inflator		= 1 << 25,
		MPI				= 1 << 26
	}

	public enum ePower
	{
		Off				= 0,
		On				= 1,
		OnIfOff			= 2
	}
}
