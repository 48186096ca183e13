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
    } //class CDicomSR
} // namespace lorsadex.dicom
