/*
 * Builds the command part of a DICOM store request as a single DATA PDU. Two short factories
 * allocate a new buffer. Two overloads each pick a fixed SOP class UID, with the SR one using a
 * different UID from the default. Every path ends in the four-argument CreateCStoreReq, which
 * writes zero length placeholders, then the command tags, and then fills the lengths in at their
 * saved positions.
 */
using drabetia.share.utils;

namespace drabetia.share.dicom
{
    /// <summary>
    /// Collection of methods and objects for sending a
    /// Store request to a DICOM server.
    /// </summary>
    public class CStore
    {
        public static CMyBuf CreateCStoreReq(byte presCont, string SopInstanceUid)
        {
            return CreateCStoreReq(new CMyBuf(), presCont, SopInstanceUid);
        }

        public static CMyBuf CreateCStoreReqSR(byte presCont, string SopInstanceUid)
        {
            return CreateCStoreReqSR(new CMyBuf(), presCont, SopInstanceUid);
        }

        public static CMyBuf CreateCStoreReq(CMyBuf myBuf, byte presCont, string AffectedSOPInstanceUID)
        {
            return CreateCStoreReq(myBuf, presCont, "1.2.840.10008.5.1.4.1.1.6.1", AffectedSOPInstanceUID);
        }

        public static CMyBuf CreateCStoreReqSR(CMyBuf myBuf, byte presCont, string AffectedSOPInstanceUID)
        {
            return CreateCStoreReq(myBuf, presCont, "1.2.840.10008.5.1.4.1.1.88.33", AffectedSOPInstanceUID);
        }

        public static CMyBuf CreateCStoreReq(CMyBuf myBuf, byte presCont, string AffectedSOPClassUID, string AffectedSOPInstanceUID)
        {
            //B: 4,0,0,0,0,0,x,x,x,x (10 bytes, pdu header)
            myBuf.Write(new byte[] { 0x04 });           // pdu type, DATA
            myBuf.Write(new byte[] { 0x00 });           // reserved

            long pduLenPos = myBuf.Position;
            CDicomHelper.WriteInt4(myBuf, 0, true);     // pdu length

            CDicomHelper.WriteInt4(myBuf, 0, true);     // pdv length

            // The caller's presentation context id is written here, where the echo hard-codes 1.
            // It must be the id under which the server accepted the chosen SOP class.
            myBuf.Write(new byte[] { presCont });

            myBuf.Write(new byte[] { 0x03 });           // flags, data + last pdu

            //D: 8,0,2,0,0,0,x,x,x,x, (command group length)
            CDataElement.WriteGroupElement(myBuf, TagId.eGroupElement.GroupLength, false)
                       ;                                // 0x00000000


            CDicomHelper.WriteInt4(myBuf, 4, false);    // ulen

            // Saved so that the group length can be patched in after the six command tags below.
            long pduCmdPos = myBuf.Position;
            CDicomHelper.WriteInt4(myBuf, 0, false);    // group len

            CDataElement.WriteTag(myBuf, true, false, TagId.eGroupElement.AffectedSOPClassUID, AffectedSOPClassUID);
            CDataElement.WriteTag(myBuf, true, false, TagId.eGroupElement.CommandField, 0x0001);
            CDataElement.WriteTag(myBuf, true, false, TagId.eGroupElement.MessageID, 1);
            CDataElement.WriteTag(myBuf, true, false, TagId.eGroupElement.Priority, 0);
            CDataElement.WriteTag(myBuf, true, false, TagId.eGroupElement.DataSetType, 0x0102);
            // Written last so that the length fills below count it. This tag is what the store
            // request carries beyond the echo command set.
            CDataElement.WriteTag(myBuf, true, false, TagId.eGroupElement.AffectedSOPInstanceUID, AffectedSOPInstanceUID);


            // pdvLen is at pduLenPos + 4 because the PDU length field is four bytes.
            CDicomHelper.WriteHeaderLen(myBuf, pduLenPos, 4);                  // pduLen
            CDicomHelper.WriteHeaderLen(myBuf, pduLenPos + 4, 4);              // pdvLen
            CDicomHelper.WriteHeaderLen(myBuf, pduCmdPos, 4, false);           // groupLen

            return myBuf;
        }
    }
}
