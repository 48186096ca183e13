/*
 * Lists the modality codes and parses text to one with a case-sensitive match. Null or
 * unrecognised text falls back to US.
 */
using System;

namespace drabetia.share.dicom
{
	public class ModalityType
	{
		public enum eModality
		{
			CR, CT, DR, US, MG, MR, NM, OT, RF, SC, SR, XA
		}

		public static eModality TryParse(string modality)
		{
			try
			{
				return (eModality)Enum.Parse(typeof(eModality), modality);

			}
			catch
			{
				return eModality.US;
			}
		}

	}

}
