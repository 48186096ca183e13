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
		MPI				= 1 << 26,

		// Names the callers use for the members above
		None = NotDefined, NotDfined = NotDefined, Off = NotDefined, Undetermined = NotDefined,
		Dop = Doppler, _33D = Doppler, DopHi = DopplerHi, DopplerHI = DopplerHi, DOPPLER_HI = DopplerHi, DOPPLER_HI_WAVE = DopplerHi,
		DopLo = DopplerLo, DopplerLO = DopplerLo, DOPPLER_LO = DopplerLo, DOPPLER_BOTH = DopplerHi | DopplerLo,
		PPG_INFRARED = PPG, PVR_INFRARED = PVR, VRef = PVR, P = PVR, BPR = PVR, NIBP = PVR,
		Inf = Inflator, Input = Inflator, INFLATOR = Inflator, MODULE_INFLATOR = Inflator, VI4100_Inf = Inflator, _37D = Inflator,
		Temp = Temperature, INFORMAL = Temperature,
		CardioModule = Doppler | DopplerHi | DopplerLo, CWD = CardioModule, ChannelModule = PPG | PVR,
		LP1 = Doppler, LP2 = PPG, LP3 = PVR,
		// Modules the callers name that have no member above
		PWD = 1ul << 32, IVCF = 1ul << 33, TF = 1ul << 34
	}

	public enum ePower
	{
		Off				= 0,
		On				= 1,
		OnIfOff			= 2,

		// Names the callers use for the members above. The modules store every request but Off
		// as On, and a keep request (hold, Hot, Run) leaves a running module as it is.
		off = Off, CmdOff = Off, Standby = Off,
		on = On, CmdOn = On, Warm = On, Stop = On, always = On,
		hold = OnIfOff, Hot = OnIfOff, Run = OnIfOff,
		// Requests the callers name that have no member above
		OnReset = 3
	}
}
