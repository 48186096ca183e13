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

		// Names the callers use for the members above
		Unknown = NotDefined, UNKNOWN = NotDefined, Modes = NotDefined,
		LorsadexPatient = Patient, LorsadexHistory = History, LorsadexPhotos = Photos, Photo = Photos,
		XBIconstant = lABI, XComplete = lComplete, XQuickData = lDoppler, XDopplerPVR = lPVR, XPressures = lSegPressures,
		UBIconstant = uWBI, UComplete = uComplete, UQuickData = uDoppler, UDopplerPVR = uPVR, UPressures = uSegPressures,
		Pulses_lower = lPulses, LowerPulses = lPulses, Pulses_upper = uPulses, UpperPulses = uPulses,
		SegPressures_lower = lSegPressures, LowerSegmentalPressures = lSegPressures, SegPressures_upper = uSegPressures, UpperSegmentalPressures = uSegPressures,
		Doppler_lower = lDoppler, LowerDoppler = lDoppler, Doppler_upper = uDoppler, UpperDoppler = uDoppler,
		PVR_lower = lPVR, LowerPVR = lPVR, PVR_upper = uPVR, UpperPVR = uPVR,
		ToePressure_lower = lDigits, LowerDigits = lDigits, ToePressure_upper = uDigits, UpperDigits = uDigits,
		Exercise_lower = lExercise, LowerExercise = lExercise, Exercise_upper = uExercise, UpperExercise = uExercise,
		ReactiveHyperemia_lower = lReactiveHyperemia, LowerReactiveHyperemia = lReactiveHyperemia, ReactiveHyperemia_upper = uReactiveHyperemia, UpperReactiveHyperemia = uReactiveHyperemia,
		RaynaudsPercussion_lower = lRaynauds, LowerRaynauds = lRaynauds, RaynaudsPercussion_upper = uRaynauds, UpperRaynauds = uRaynauds,
		Penile = lPenile, LowerPenile = lPenile, PenileTimulation = lPenile, PopilealEntrapment = lPoplitealEntrapment, PopliteaEntrapment = lPoplitealEntrapment,
		PalmarArch = uPalmarArch, UpperPalmarArch = uPalmarArch, SubclavianSteal = uSteal, UpperSteal = uSteal, StealTest = uSteal,
		TOS = uTOS, UpperTOS = uTOS, uThoracicOutletSyndrome = uTOS, uRadialCompressed = uCompressedPressures,
		Venous_LimbMeasurements = vLimbMeasure, VenousLimbMeasure = vLimbMeasure, vLimbSurfMeasure = vLimbMeasure,
		Venous_DopplerLegs = vDopplerLegs, VenousDopplerLegs = vDopplerLegs, Venous_DopplerArms = vDopplerArms, VenousDopplerArms = vDopplerArms,
		Venous_Reflux = vReflux, VenousReflux = vReflux,

		// Test types the callers name that have no member above. DIDIFLOWRATE must stay the lowest
		// test type (DataTestVM.SetTestView), so it sits below lABI.
		DIDIFLOWRATE = 99,
		DIDINASAL = 400, DIDITESTS, PVRFLOW, PVRPRESSURES, PVRTESTS, Epap, Pap, STOP, CountSTOP, STOPBANG, CountSTOPBANG,
		EpotMvcL, EpotMvcR, RomePotMvcL, RomePotMvcR, RomeL, Ape1L, Strength, StrengthExercise, Neurologic,
		CEREBRAL_TCD_D, CEREBRAL_TCD_P, CEREBRAL_TCD_V, CEREBRAL_TEN_D, CEREBRAL_TEN_P, CEREBRAL_TEN_V, CPT_ABI_MI2,
		ArteryLowerPVR, ArteryLowerNotes, ArteryUpperPVR, ArteryUpperNotes,
		eTestTypeSystolicWave, eTestTypeSystolicText, eTestTypeDiastolicText, eTestTypeDistalSystolicWave, eTestTypeDistalSystolicText, eTestTypeDistalDiastolicText,
    }

	public enum eTestViewType
	{
		NotDefined					= 0,
		T1S1						= 257,
		TnS1Fold					= 65794,
		TnS1Split					= 131330,
		T1Sn						= 513,

		// Names the callers use for the members above
		Unknown = NotDefined, Z1 = T1S1, S1T1 = T1S1, TestResting = T1S1, ZN = TnS1Fold, STnFold = TnS1Fold, TestResting1Wave = TnS1Fold,
		ZnRL = TnS1Split, RL = TnS1Split, TestSymmetry = TnS1Split, TestPalmarHyper = T1Sn,
		// View types the callers name that have no member above
		Carotid_Stressed_BySide = 1, Carotid_Stressed_Post, Peripheral_Stressed_Post, Resting_Stressed
	}
}
