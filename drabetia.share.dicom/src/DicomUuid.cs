/*
 * Turns a GUID into a UID made of "2.25." followed by the GUID's 128 bits as an unsigned decimal.
 * The byte shuffle reorders ToByteArray's mixed-endian layout into little-endian order. The added
 * zero byte keeps BigInteger non-negative.
 */
using System;
using System.Globalization;
using System.Numerics;

namespace drabetia.share.dicom
{
	internal class DicomUuid
	{
		public static string GuidToUidStringUsingStringAndParse(Guid value)
		{
			NumberStyles hexNumber = NumberStyles.HexNumber;
			BigInteger bigInteger = BigInteger.Parse($"0{value:N}", hexNumber);
			return string.Format(CultureInfo.InvariantCulture, "2.25.{0}", bigInteger);
		}
		public static string ConvertGuidToUuidInteger(ref Guid value)
		{
			byte[] v = value.ToByteArray();
			byte[] bytes = new[] {v[15], v[14], v[13], v[12], v[11], v[10], v[9], v[8],
				v[6], v[7], v[4], v[5], v[0], v[1], v[2], v[3], (byte)0 };
			return string.Format("2.25.{0}", new BigInteger(bytes).ToString(CultureInfo.InvariantCulture));
		}
	}
}
