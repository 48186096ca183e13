using System;

using lorsadex.data.common;
using lorsadex.data.config;
using drabetia.share.utils;
using lorsadex.data.scope.wave;

namespace lorsadex.data.study
{
	/// <summary>
	/// Any sets all 64 bits, so it matches every attribute.
	/// </summary>
	[Flags]
	public enum eRegionAttribute : UInt64
	{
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
		/// n1 to n16 use bits 8 to 23, so n1 is 256. Bit 7 is not used.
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

		compressedRadial		= 1 << 24,
		compressedUlnar			= 1 << 25
	}

	/// <summary>
	/// Members without a value are numbered in declaration order. Inserting one shifts every later
	/// value and changes what stored numbers mean.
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
        /// 58 is the value that follows BrachialVein (57). A member inserted above it would also
        /// get 58.
        /// </summary>
        penis					= 58,
        penileArtery            = 59,
	}

	/// <summary>
	/// A (17) and E (33) both contain L's bit 1, so HasFlag(L) is true for them. LU is 3.
	/// </summary>
	[Flags]
	public enum eStudyType
	{
        NotDefined = 0,

        L               = 1,    // Leg
        U               = 2,    // Upper
        A               = 16 +1,  // Arterial
        V               = 4,    // Venous

        E               = 2 * 16 + 1, // Erectile
        LU              = L + U,
    }
}
