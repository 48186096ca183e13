using System;

namespace drabetia.share.dicom
{
    /// <summary>
    /// Transfer syntax UIDs and what each one means for encoding.
    /// </summary>
    public static class CTransferSyntax
    {
        public const string LittleEndianImplicit = "1.2.840.10008.1.2";
        public const string LittleEndianExplicit = "1.2.840.10008.1.2.1";
        public const string DeflatedLittleEndianExplicit = "1.2.840.10008.1.2.1.99";
        public const string BigEndianExplicit = "1.2.840.10008.1.2.2";

        /// <summary>
        /// Saved as a number in the server settings, so values must not change.
        /// </summary>
        public enum eTransferSyntax
        {
            Unknown = -1,
            implicitVRLittleEndian = 0,
            explicitVRLittleEndian = 1,
            explicitVRBigEndian = 2,
            deflatedExplicitVRLittleEndian = 3,
            RLELossless = 4,
            JPEGBaseline1 = 5,
            JPEGExtended2_4 = 6,
            JPEGProcess14 = 7,
            JPEGProcess14SV1 = 8,
            JPEG2000Lossless = 9,
            JPEG2000 = 10,

            /// <summary>
            /// These aliases reuse existing numbers, so they add no stored values.
            /// </summary>
            TransferSyntaxLittleEndianImplicit = implicitVRLittleEndian,
            TransferSyntaxLittleEndianExplicit = explicitVRLittleEndian,
            TransferSyntaxJpegBaseline8Bits = JPEGBaseline1,
            TransferSyntaxJpeg2000Lossless = JPEG2000Lossless,
        }

        /// <summary>
        /// Indexed by the eTransferSyntax number, so entry i must be the UID for value i. Big
        /// endian sits at 2 and deflated at 3 to match the enum, not the constant order above.
        /// </summary>
        private static readonly string[] uids =
        {
            LittleEndianImplicit, LittleEndianExplicit, BigEndianExplicit, DeflatedLittleEndianExplicit,
            "1.2.840.10008.1.2.5", "1.2.840.10008.1.2.4.50", "1.2.840.10008.1.2.4.51", "1.2.840.10008.1.2.4.57",
            "1.2.840.10008.1.2.4.70", "1.2.840.10008.1.2.4.90", "1.2.840.10008.1.2.4.91",
        };

        /// <summary>
        /// Indexed the same way as uids; both arrays must stay in the enum's order and length.
        /// </summary>
        private static readonly string[] names =
        {
            "Implicit VR Little Endian", "Explicit VR Little Endian", "Explicit VR Big Endian", "Deflated Explicit VR Little Endian",
            "RLE Lossless", "JPEG Baseline (Process 1)", "JPEG Extended (Process 2 & 4)", "JPEG Lossless (Process 14)",
            "JPEG Lossless (Process 14, SV1)", "JPEG 2000 (Lossless Only)", "JPEG 2000",
        };

        public static string GetUID(eTransferSyntax transferSyntax)
        {
            int i = (int)transferSyntax;
            // Unknown (-1) or any number past the table gives an empty string.
            return i >= 0 && i < uids.Length ? uids[i] : "";
        }

        public static eTransferSyntax Get_eTransferSyntax(string uid)
        {
            // Trailing spaces and NULs, the DICOM padding to even length, are trimmed first. A UID
            // not in the table gives -1, which is Unknown.
            return (eTransferSyntax)Array.IndexOf(uids, uid?.Trim(' ', '\0'));
        }

        public static string GetTransferSyntaxName(eTransferSyntax transferSyntax)
        {
            int i = (int)transferSyntax;
            return i >= 0 && i < names.Length ? names[i] : "Unknown";
        }

        /// <summary>
        /// Exact string match with no trimming, so a padded UID counts as explicit VR.
        /// </summary>
        public static bool ImplicitVr(string uid) { return uid == LittleEndianImplicit; }
        public static bool UseBigEndian(string uid) { return uid == BigEndianExplicit; }
        /// <summary>
        /// Everything but explicit big endian counts as little endian, including unknown and
        /// compressed UIDs.
        /// </summary>
        public static bool UseLittleEndian(string uid) { return !UseBigEndian(uid); }
        public static bool UseDeflate(string uid) { return uid == DeflatedLittleEndianExplicit; }
    }

    /// <summary>
    /// One transfer syntax a server may be offered; kept in the server settings.
    /// </summary>
    [Serializable]
    public class CTransferSyntaxRec
    {
        public bool Enabled { get; set; }
        public CTransferSyntax.eTransferSyntax TransferSyntax { get; set; }
        public string UID => CTransferSyntax.GetUID(TransferSyntax);
    }
}
