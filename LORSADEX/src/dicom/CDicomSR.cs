using drabetia.share.dicom;
using drabetia.share.dicom.SR;
using lorsadex.data.study;

namespace lorsadex.dicom
{
    // *******************************************************************
    // **
    // ** class CDicomSR
    // **
    // *******************************************************************
    public class CDicomSR
    {
        // ************************************
        // *
        // * CreateSR
        // *
        // ************************************
        public static StructuredReporting CreateSR(CTransaction Transaction, CStudy Study)
        {
            // Only VIP and Torralia have dedicated builders. Any other format, or a missing
            // transaction, server or format, falls back to USV. The VIP builder reads server
            // settings, and it is reached only when the server is present.
            if (Transaction?.server?.FileFormatSR != null)
            {
                switch (Transaction?.server?.FileFormatSR)
                {
                    // VIP
                    case CCodedEntryDictionary.FileFormatType.FormatVIP:
                        return CDicomSR_VIP.CreateSR(Transaction, Study);

                    // Torralia
                    case CCodedEntryDictionary.FileFormatType.FormatTorralia:
                        return CDicomSR_Torralia.CreateSR(Transaction, Study);
                }
            }

            return CDicomSR_USV.CreateSR(Transaction, Study);
        }

        /// <summary>
        /// The body map entry named like the site's region location (the two enums share their
        /// names; a location may have several names); NotDefined where there is none.
        /// </summary>
        public static CCodedEntryDictionary.eBodyMap GetBodyMap(CSiteData SiteData)
        {
            CCodedEntryDictionary.eBodyMap bodyMap;
            if (SiteData?.Region != null)
            {
                eRegionLocation location = SiteData.Region.Location;
                foreach (string name in System.Enum.GetNames(typeof(eRegionLocation)))
                {
                    if (System.Enum.Parse<eRegionLocation>(name) == location && System.Enum.TryParse(name, true, out bodyMap))
                        return bodyMap;
                }
            }
            return CCodedEntryDictionary.eBodyMap.NotDefined;
        }

        public static bool GetPressure(CSiteData siteData, int index, out float pressureFloat, out float brachialIndexFloat, out string comment, out bool isCompressible)
        {
            return CDicomSR_USV.GetPressure(siteData, index, out pressureFloat, out brachialIndexFloat, out comment, out isCompressible);
        }
    } //class CDicomSR
} // namespace lorsadex.dicom
