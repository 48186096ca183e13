/*
 * Frames DICOM Part 10 files in explicit VR little endian. GetDicomFileHeader and
 * ReadDicomFileHeader build and check the 132-byte preamble plus prefix. Write02 writes the File
 * Meta group that follows it, and Read02Header skips that group when reading back. Call
 * ReadDicomFileHeader first, so the stream sits at the group 0002 tags when Read02Header runs.
 */
using System.IO;
using System.Text;
using drabetia.share.utils;

namespace drabetia.share.dicom
{
    /// <summary>
    /// DICOM file (Part 10) framing: 128-byte preamble, "DICM", and the File Meta group 0002,
    /// which is always explicit VR little endian.
    /// </summary>
    public static class DicomFile
    {
        public static byte[] GetDicomFileHeader()
        {
            // Bytes 0 to 127 stay zero as the preamble, and the prefix fills bytes 128 to 131.
            byte[] header = new byte[132];
            Encoding.ASCII.GetBytes("DICM").CopyTo(header, 128);
            return header;
        }

        public static void Write02(CMyBuf myBuf, DicomObject dcm)
        {
            // The 8 skipped bytes are the tag, VR and 2-byte length of this explicit VR element,
            // so this is where its 4-byte value lands. It is written as 0 here and patched after
            // the last element.
            long groupLengthPos = myBuf.Position + 8;
            CDataElement.WriteTag(myBuf, false, false, TagId.eGroupElement.GroupLengthFile, 0);
            CDataElement.WriteTag(myBuf, false, false, TagId.eGroupElement.FileMetaInformationVersion, new byte[] { 0x00, 0x01 });
            CDataElement.WriteTag(myBuf, false, false, TagId.eGroupElement.MediaStorageSOPClassUID, dcm.SopClassUID);
            CDataElement.WriteTag(myBuf, false, false, TagId.eGroupElement.MediaStorageSOPInstanceUID, dcm.SopInstanceUID);
            CDataElement.WriteTag(myBuf, false, false, TagId.eGroupElement.TransferSyntaxUID, dcm.transferSyntax);
            CDataElement.WriteTag(myBuf, false, false, TagId.eGroupElement.ImplementationClassUID, dcm.ImplementationClassUID);
            CDataElement.WriteTag(myBuf, false, false, TagId.eGroupElement.ImplementationVersionName, dcm.ImplementationVersionName, true);
            CDataElement.WriteTag(myBuf, false, false, TagId.eGroupElement.SourceApplicationEntityTitle, dcm.callingAE, true, false);
            // The group length counts the bytes after its own value.
            CDicomHelper.WriteHeaderLen(myBuf, groupLengthPos, 4, false);
        }

        /// <summary>
        /// Reads the preamble and prefix; true when the prefix is "DICM".
        /// </summary>
        public static bool ReadDicomFileHeader(Stream fs)
        {
            byte[] header = new byte[132];
            // A stream shorter than 132 bytes gives false rather than throwing.
            return fs.ReadAtLeast(header, header.Length, false) == header.Length
                && Encoding.ASCII.GetString(header, 128, 4) == "DICM";
        }

        /// <summary>
        /// Skips the group 0002 elements and leaves the stream at the first data set element.
        /// </summary>
        public static void Read02Header(Stream fs)
        {
            byte[] head = new byte[8];
            // Each pass reads the group, element, VR and 2-byte length; the loop ends quietly at
            // end of stream.
            while (fs.ReadAtLeast(head, 8, false) == 8)
            {
                if (CDicomHelper.BytesToUInt16(head, 0, false) != 0x0002)
                {
                    // The first tag outside group 0002 is pushed back, so the stream must be
                    // seekable.
                    fs.Seek(-8, SeekOrigin.Current);
                    return;
                }
                long length = CDicomHelper.BytesToUInt16(head, 6, false);
                switch (VRTypes.ParseVRType(Encoding.ASCII.GetString(head, 4, 2)))
                {
                    case VRTypes.eVRTypes.OB:
                    case VRTypes.eVRTypes.OF:
                    case VRTypes.eVRTypes.OW:
                    case VRTypes.eVRTypes.SQ:
                    case VRTypes.eVRTypes.UN:
                    case VRTypes.eVRTypes.UT:
                        // For these VRs the 2 bytes after the VR are reserved and the length is
                        // the next 4 bytes, so an OB element has 12 header bytes before its value.
                        fs.ReadExactly(head, 0, 4);
                        length = CDicomHelper.BytesToUInt32(head, 0, false);
                        break;
                }
                fs.Seek(length, SeekOrigin.Current);
            }
        }
    }
}
