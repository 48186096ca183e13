using System;
using drabetia.share.dicom.SR;
using lorsadex.data.study;

namespace lorsadex.data.export
{
	/// <summary>
	/// What the DICOM SR and XML exports read from a site: its body map entry and its pressure
	/// reading. Part 008's SR builders (lorsadex.dicom.CDicomSR) take their body map from here too.
	/// </summary>
	public static class CDicomSR
	{
		/// <summary>
		/// The body map entry named like the site's location (case aside); NotDefined when there
		/// is none.
		/// </summary>
		public static CCodedEntryDictionary.eBodyMap GetBodyMap(CSiteData SiteData)
		{
			string name = SiteData?.Region == null ? null : CRegion.LocationName(SiteData.Region.Location);
			return name != null && !char.IsDigit(name[0]) && Enum.TryParse(name, true, out CCodedEntryDictionary.eBodyMap bodyMap)
				? bodyMap : CCodedEntryDictionary.eBodyMap.NotDefined;
		}

		/// <summary>
		/// The pressure and brachial index at the index as numbers. Text that is not a number, such
		/// as "NC", becomes the comment when there is none; isCompressible is true when the stored
		/// brachial index is a number. False when the site has no pressure there.
		/// </summary>
		public static bool GetPressure(CSiteData siteData, int index, out float pressureFloat, out float brachialIndexFloat, out string comment, out bool isCompressible)
		{
			bool fGotPressure = siteData.GetPressure(index, out string szPressure, out comment, out string szBrachialIndex);
			bool floatPressure = float.TryParse(szPressure, out pressureFloat);
			isCompressible = float.TryParse(szBrachialIndex, out brachialIndexFloat);
			if (!floatPressure && !string.IsNullOrWhiteSpace(szPressure) && string.IsNullOrWhiteSpace(comment))
			{
				comment = szPressure;
			}
			return fGotPressure;
		}
	}
}
