/*
 * Maps the SOP class choices this code supports to UID strings, which are built by appending
 * suffixes to DicomRoot.
 */
using System;

namespace drabetia.share.dicom
{
	public class DicomUid
	{
		/// <summary>
		/// Several names are aliases that share a value. Unknown equals Default, BasicTextSR equals
		/// ComprehensiveSR, EncapsulatedDocument equals EncapsulatedPDFStorage, and CTImageStorage
		/// equals SecondaryCaptureImageStorage. Each alias therefore resolves to the same UID as
		/// its target.
		/// </summary>
		public enum eSupportedSOPClass
		{
			Default = 0,
			UltrasoundImageStorage = 100,
			SecondaryCaptureImageStorage = 200,
			ComprehensiveSR = 300,
			EncapsulatedPDFStorage = 400,
			eUID_ExplicitVRBigEndian = 600, eUID_JPEGLosslessSV1 = 700,
			Unknown = Default, BasicTextSR = ComprehensiveSR, EncapsulatedDocument = EncapsulatedPDFStorage,
			CTImageStorage = SecondaryCaptureImageStorage

		}

		/// <summary>
		/// Only four values have a UID here. Default, eUID_ExplicitVRBigEndian,
		/// eUID_JPEGLosslessSV1 and any undefined cast return an empty string.
		/// </summary>
		public static string GetSOPClassUID(eSupportedSOPClass supportedSOPClass)
		{
			switch (supportedSOPClass)
			{
				case eSupportedSOPClass.UltrasoundImageStorage:
					return UltrasoundImageStorage;
				case eSupportedSOPClass.SecondaryCaptureImageStorage:
					return SecondaryCaptureImageStorage;
				case eSupportedSOPClass.ComprehensiveSR:
					return ComprehensiveSR;
				case eSupportedSOPClass.EncapsulatedPDFStorage:
					return EncapsulatedPDFStorage;

			}
			return string.Empty;
		}

		public const String DicomRoot = "1.2.840.10008";
		public const String VerificationSopClass = DicomRoot + ".1.1";
		public const String ApplicationContextName = DicomRoot + ".3.1.1.1";
		public const String ModalityPerformedProcedureStepSOPClass = DicomRoot + ".3.1.2.3.3";
		public const String UltrasoundImageStorage = DicomRoot + ".5.1.4.1.1.6.1";
		public const String SecondaryCaptureImageStorage = DicomRoot + ".5.1.4.1.1.7";
		public const String ComprehensiveSR = DicomRoot + ".5.1.4.1.1.88.33";
		public const String EncapsulatedPDFStorage = DicomRoot + ".5.1.4.1.1.104.1";
		public const String EncapsulatedCDAStorage = DicomRoot + ".5.1.4.1.1.104.2";
		public const String MwlFind = DicomRoot + ".5.1.4.31";
	}
}
