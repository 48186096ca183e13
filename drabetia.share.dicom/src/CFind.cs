using drabetia.share.utils;

namespace drabetia.share.dicom
{
    /// <summary>
    /// Collection of methods and properties for creating a
    /// CFind request to a DICOM server.
    /// </summary>
    public class CFind
    {
        /// <summary>
        /// Creates a CFind dataset.
        /// </summary>
        /// <returns>CMyBuf</returns>
        public static CMyBuf CreateCFind()
        {
            return CreateCFind(new CMyBuf());
        }

        /// <summary>
        /// Creates a CFind dataset.
        /// </summary>
        /// <returns>CMyBuf</returns>
        public static CMyBuf CreateCFind(CMyBuf myBuf)
        {
            myBuf.Write(new byte[] { 0x04 });           // pdu type, DATA
            myBuf.Write(new byte[] { 0x00 });           // reserved

            long pduLenPos = myBuf.Position;
            CDicomHelper.WriteInt4(myBuf, 0, true);     // pdu length

            CDicomHelper.WriteInt4(myBuf, 0, true);     // pdv length

            // Presentation context ID 1 must be the ID the association negotiated for the worklist
            // find.
            myBuf.Write(new byte[] { 0x01 });           // apres ctx

            myBuf.Write(new byte[] { 0x03 });           // flags, data + last pdu

            CDataElement.WriteGroupElement(myBuf, TagId.eGroupElement.GroupLength, false)
                       ;                                // 0x00000000

            CDicomHelper.WriteInt4(myBuf, 4, false);    // ulen

            long pduCmdPos = myBuf.Position;
            CDicomHelper.WriteInt4(myBuf, 0, false);    // group len

            // This is the standard Modality Worklist Information Model FIND SOP Class UID.
            CDataElement.WriteTag(myBuf, true, false, TagId.eGroupElement.AffectedSOPClassUID, "1.2.840.10008.5.1.4.31");
            // The standard DICOM command field for C-FIND-RQ is 0x0020.
            CDataElement.WriteTag(myBuf, true, false, TagId.eGroupElement.CommandField, 0x0020);
            CDataElement.WriteTag(myBuf, true, false, TagId.eGroupElement.MessageID, 1);
            CDataElement.WriteTag(myBuf, true, false, TagId.eGroupElement.Priority, 0);
            // A data set type of 0x0102 means a data set follows, so the caller must send the
            // query identifier after this command.
            CDataElement.WriteTag(myBuf, true, false, TagId.eGroupElement.DataSetType, 0x0102);

            // The lengths are filled in last, because each one counts the bytes written after its
            // position.
            CDicomHelper.WriteHeaderLen(myBuf, pduLenPos, 4);                  // pduLen
            CDicomHelper.WriteHeaderLen(myBuf, pduLenPos + 4, 4);              // pdvLen
            CDicomHelper.WriteHeaderLen(myBuf, pduCmdPos, 4, false);           // groupLen

            return myBuf;
        }
    }
}
