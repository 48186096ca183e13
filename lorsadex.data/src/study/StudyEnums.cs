/*
 * Defines the vocabulary that studies use. eRegionAttribute flags qualify a site by side, vessel
 * kind, limb, depth and a one-hot index, eRegionLocation names anatomical sites without side, and
 * eStudyType flags classify a study. Many members are aliases that share a value with a primary
 * member. Comparisons and switch labels therefore treat aliases as identical, and ToString may
 * return any of the names that share a value.
 */
using System;

using lorsadex.data.common;
using lorsadex.data.config;
using drabetia.share.utils;
using lorsadex.data.scope.wave;

namespace lorsadex.data.study
{
	/// <summary>
	/// The UInt64 base gives room for 64 flag bits. Any sets all of them, so (x &amp; Any) == x
	/// holds for every value.
	/// </summary>
	[Flags]
	public enum eRegionAttribute : UInt64
	{
		/// <summary>
		/// Because this value is 0, HasFlag(NotDefined) is true for every value.
		/// </summary>
		NotDefined				= 0,
		Any						= 0xFFFFFFFFFFFFFFFF,
		right					= 1,
		left					= 1 << 1,
		artery					= 1 << 2,
		vein					= 1 << 3,
		upper					= 1 << 4,
		lower					= 1 << 5,
		deep					= 1 << 6,
		/// <summary>
		/// n1 to n16 fill bits 8 to 23 as a one-hot index, and bit 7 is unused.
		/// kRegionAttributeNMask (0xFFFF00) covers exactly these bits, so right|n3 = 0x401 masks to
		/// 0x400, which is n3.
		/// </summary>
		n1						= 1 << 8,
		n2						= 1 << 9,
		n3						= 1 << 10,
		n4						= 1 << 11,
		n5						= 1 << 12,
		n6						= 1 << 13,
		n7						= 1 << 14,
		n8						= 1 << 15,
		n9						= 1 << 16,
		n10						= 1 << 17,
		n11						= 1 << 18,
		n12						= 1 << 19,
		n13						= 1 << 20,
		n14						= 1 << 21,
		n15						= 1 << 22,
		n16						= 1 << 23,

		/// <summary>
		/// These two flags sit at bits 24 and 25, just above the index field and outside
		/// kRegionAttributeNMask.
		/// </summary>
		compressedRadial		= 1 << 24,
		compressedUlnar			= 1 << 25,

		// Names the callers use for the members above
		Undefined = NotDefined,
		Right = right, RIGHT = right, IsRight = right, ProxSite = right, kRegionAttributeColorSetR = right,
		Left = left, LEFT = left, IsLeft = left, Second = left, kRegionAttributeColorSetL = left,
		/// <summary>
		/// Index is the whole mask, not a single flag, so HasFlag(Index) is true only when all
		/// sixteen index bits are set.
		/// </summary>
		kRegionAttributeNMask = 0xFFFF00, Index = kRegionAttributeNMask,
		// Attributes the callers name that have no member above
		ArterialProcedure = 1ul << 26, PILLAR301020 = 1ul << 27, PILLAR401020 = 1ul << 28, PILLAR501020 = 1ul << 29
	}

	/// <summary>
	/// Implicit values count up from none = 0 and reach BrachialVein = 57, so the explicit 58 on
	/// penis continues the sequence without a gap. Inserting a member among the implicit ones would
	/// push BrachialVein to 58, the same value as penis.
	/// </summary>
	public enum eRegionLocation
	{
		none						= 0,
		body,

        arm,
        leg,
        subclavian,
        axillary,
        brachial,

        wrist,
        wristRadial,
        wristUlnar,
        palmarArchSuperficial,
        palmarArchDeep,

        forearm,
        forearmRadial,
        forearmUlnar,
        upperarm,
        hand,

        femoral,
        femoralSuperficial,
        popliteal,
        peroneal,
        tibialAnterior,
        tibialPosterior,
        pedisDorsalis,
        metatarsal,
        plantar,
        thigh,
        thighHigh,
        thighLow,
        calf,
        ankle,
        ankleTibialAnterior,
        ankleTibialPosterior,
        anklePedisDorsalis,
        anklePeroneal,

        digitFinger,
        df1,
        df2,
        df3,
        df4,
        df5,
        digitToe,
        dt1,
        dt2,
        dt3,
        dt4,
        dt5,

        CommonFemoralVein,
        SuperficialFemoralVein,
        PoplitealVein,
        PeronealVein,
        AnteriorTibialVein,
        PosteriorTibialVein,
        GreatSaphenousVein,
        InternalJugularVein,

        SubclavianVein,

        AxillaryVein,
        BrachialVein,

        /// <summary>
        /// The members after penileArtery continue implicitly from 60 onward.
        /// </summary>
        penis					= 58,
        penileArtery            = 59,

		// Names the callers use for the members above. The side is an attribute, so a left and a
		// right name give the same location.
		_Undefined = none, Thigh = thigh, LeftThigh = thighHigh, RightThigh = thighLow, LeftLeg = leg,
		LeftMidCalf = calf, LowerLegCalf = calf, Foot = metatarsal, TMC = metatarsal,
		Ankle = ankle, MaleolusRtLt = ankle,
		Brachial = brachial, BrachialArtery = brachial, BrachialRtLt = brachial, RtLtArmUpperBrachial = brachial,
		Radial = wristRadial, WristRadial = wristRadial, Ulnar = wristUlnar, Wrist = wrist, LeftWrist = wrist,
		Forearm = forearm, LowerArm = forearm, LeftElbow = forearm,
		UpperArm = upperarm, LeftArm = upperarm, Axillary = axillary, Subclavian = subclavian, SubclavianArteries = subclavian,
		PalmarArchSuperficial = palmarArchSuperficial, PalmarArchDeep = palmarArchDeep,
		Finger = digitFinger, FINGER = digitFinger, DigitalThumb = df1, ThumbL = df1,
		DigitalIIIRight = df3, DigitalIVRight = df4, DigitalVRight = df5,
		Toe = digitToe, DigitalToe = digitToe, GreatToeRtLt = dt1, LitteL = dt5,
		/// <summary>
		/// L1 to L12 follow declaration order over digitFinger, df1 to df5, digitToe and dt1 to
		/// dt5, so L1 = 35 and L12 = 46.
		/// </summary>
		L1 = digitFinger, L2 = df1, L3 = df2, L4 = df3, L5 = df4, L6 = df5, L7 = digitToe, L8 = dt1, L9 = dt2, L10 = dt3, L11 = dt4, L12 = dt5,
		RtLtFemoral = femoral, RtLtPopliteal = popliteal, PoplitealRtLt = popliteal, AntTibRtLt = tibialAnterior,
		RtLtPosteriorTibia = tibialPosterior, PostTibRtLt = tibialPosterior, RtLtDorsalisPedis = pedisDorsalis, DorsalisPedisRtLt = pedisDorsalis,
		Penile = penis, SPSmallPenile = penis, PenileArtery = penileArtery,

		// Locations the callers name that have no member above
		BloodPressure = 60, Kidney, megaSinus, RightFingers, UpperArmHigh, UpperArmLow, LowerLeg, Carotid, ErectileTissue,
		RtLtCommonFemoral, RtLtDeepFemoral, RtLtSFA1, RtLtSFA2, RtLtSFA3, RtLtSFA4, RtLtSFA5, RtLtSFA6,
		LatMaleolusRtLt, ELatMaleolusRtLt, DMaleolusRtLt, BifibularRtLt, ChoppartRtLt, LisfrancRtLt, ShopartRtLt, SyndesmosisRtLt, SphyngoRtLt, Proximal125, Proximal250,
		AnkleLateral, AnkleMedial, FingerMetacarpal, FeetDorsalPlantar, FeetDorsalPlantarComparison, LowerArmToesComparison, UpperArmComparison,
		UpperArmComparisonAuricular, LowerLegComparisonAuricular, ForearmComparisonAuricular, ToesComparisonAuricular, FingersComparisonAuricular, OtherComparisonAuricular,
		ComparisonAuricular, ComparisonAuricular2, ComparisonAuricular3, ComparisonAuricular4, ComparisonAuricular5, ComparisonAuricular6,
		ComparisonAuricular7, ComparisonAuricular8, ComparisonAuricular9, ComparisonAuricular10, ComparisonAuricular11, ComparisonAuricular12,
		BrachiocephalicArtery, CommonCarotidArtery, BifurcationCarotidArtery, InternalCarotid, ExternalCarotid, VertebralsArtery, B2, B3, B4, B5,
		APILCR, APTLCR, APTMCR, ELBOW, FOREARMDISTAL, FOREARMVOLAR, FOREARMDORSAL, FOREARMPROXIMAL, FOREARMLATERAL, FOREARMMEDIAL,
		HAND_BACK, HAND_PALM, HAND_DORSAL, HAND_VENTRAL, HUMERUSPROXIMAL, SPTINDEX, IPTINDEX, SPTLITTLE, IPTLITTLE,
		SPTINDEX_DORSAL, IPTINDEX_DORSAL, SPTLITTLE_DORSAL, IPTLITTLE_DORSAL, LIGALTERAL, LIGMEDIAL,
		Right_DeltAnt_C5, Left_DeltAnt_C5, Right_Tric_C7, Left_Tric_C7, Right_Med_C8, Left_Med_C8, Right_Med_T1, Left_Med_T1,
		Right_AbPol_T1, Left_AbPol_T1, Right_FDI_C8, Left_FDI_C8, Right_FPB_C8, Right_DigV,
	}

	/// <summary>
	/// These are flags, but A and E are not single bits. Testing for one of them needs (type &amp;
	/// A) == A rather than a nonzero check.
	/// </summary>
	[Flags]
	public enum eStudyType
	{
        NotDefined = 0,

        L               = 1,    // Leg
        U               = 2,    // Upper
        /// <summary>
        /// A = 17 carries L's bit 1, so HasFlag(L) is true for Arterial and L | A equals A.
        /// </summary>
        A               = 16 +1,  // Arterial
        V               = 4,    // Venous

        /// <summary>
        /// E = 33 also carries bit 1 but not bit 16, so E &amp; A = 1 and HasFlag(A) is false for
        /// Erectile.
        /// </summary>
        E               = 2 * 16 + 1, // Erectile
        /// <summary>
        /// LU = 3, so HasFlag(LU) requires both the L and U bits.
        /// </summary>
        LU              = L + U,

        // Names the callers use for the members above
        None = NotDefined, Undefined = NotDefined, _Undefined = NotDefined,
        Lower = L, LOWER = L, eStudyLower = L, Left = L, Regular = L, BrachialIndex = L, BP_FORM = L, STOP_MODE_FORM = L, STOP_STUDY = L,
        Upper = U, UPPER = U, eStudyUpper = U, Right = U, UpperVenous = U, BLADDER_FORM = U,
        VENOUS = V, eStudyVarices = V, RESTING = V, LowerVenous = V, VOID_FORM = V,
        UpperLower = LU, RESTINGLU = LU, Arterial = A, ABR = A, EABR = E,
        // Study types the callers name that have no member above
        AVF = 64, Renal = 128, Legacy = 256, Demo = 512,
    }
}
