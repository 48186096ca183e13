using drabetia.share.utils;

using lorsadex.data.common;
using lorsadex.data.scope.wave;

namespace lorsadex.data.study
{
	/// <summary>
	/// Values below 100 are non-test pages. l tests are in the 100s, u tests in the 200s, v tests
	/// in the 300s, and the complete tests are at 150 and 250. Stored settings hold these numbers,
	/// so existing values must not change.
	/// </summary>
	public enum eTestType
	{
		NotDefined		= 0,
		Patient,
		History,
		Summary,
		Photos,

		lABI			= 100,
		lPulses			= 101,
		lDoppler		= 102,
		lPVR			= 103,
		lSegPressures	= 104,
		lExercise		= 105,
		lReactiveHyperemia = 106,
		lDigits         = 107,
        lRaynauds		= 108,
        lPenile         = 109,
        lPoplitealEntrapment    = 110,
        lSteal          = 111,

        lComplete		= 150,

        uWBI			= 200,
		uPulses			= 201,
		uDoppler		= 202,
		uPVR			= 203,
		uSegPressures	= 204,
		uExercise		= 205,
		uReactiveHyperemia = 206,
		uDigits			= 207,
		uRaynauds		= 208,
		uPalmarArch		= 209,
        uSteal			= 210,
        uTOS			= 211,
        uCompressedPressures = 212,

		uComplete		= 250,

		vLimbMeasure	= 301,
		vDopplerLegs	= 302,
		vDopplerArms	= 303,
        vReflux			= 304,
    }

	public enum eTestViewType
	{
		NotDefined					= 0,
		T1S1						= 257,
		TnS1Fold					= 65794,
		TnS1Split					= 131330,
		T1Sn						= 513
	}
}
