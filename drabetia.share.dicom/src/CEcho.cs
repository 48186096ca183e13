/*
 * Builds and sends a DICOM verification exchange over a transport. The public sendCEcho opens an
 * IP transport to the server. The private overload then sends an association request carrying the
 * single presentation context from CreatePresentationContextRQ, writes the DATA PDU built by
 * CreateCEcho, reads one reply PDU, logs it and sends a release. CreateCEcho writes zero
 * placeholders for the PDU, PDV and command-group lengths, appends the command tags, and then
 * fills those placeholders in at their saved positions.
 */
using System;
using drabetia.share.dicom.PDUItems;
using drabetia.share.utils;

namespace drabetia.share.dicom
{
    /// <summary>
    /// Collection of methods and properties for sending a
    /// CEcho request to a DICOM server.
    /// </summary>
    public class CEcho
    {
        /// <summary>
        /// Creates a CEcho dataset.
        /// </summary>
        /// <returns>CMyBuf</returns>
        public static CMyBuf CreateCEcho()
        {
            // Allocates a fresh buffer; the overload below appends to whatever the caller's buffer
            // already holds.
            return CreateCEcho(new CMyBuf());
        }

        /// <summary>
        /// Creates a CEcho dataset.
        /// </summary>
        /// <returns>CMyBuf</returns>
        public static CMyBuf CreateCEcho(CMyBuf myBuf)
        {
            myBuf.Write(new byte[] { 0x04 });           // pdu type, DATA
            myBuf.Write(new byte[] { 0x00 });           // reserved

            // The position is saved so that the PDU length, and the PDV length four bytes after
            // it, can be filled in once the full command set has been written.
            long pduLenPos = myBuf.Position;
            CDicomHelper.WriteInt4(myBuf, 0, true);     // pdu length

            CDicomHelper.WriteInt4(myBuf, 0, true);     // pdv length

            // Presentation context id 1 must match the id proposed in CreatePresentationContextRQ,
            // so that this data is tied to the context negotiated in the association.
            myBuf.Write(new byte[] { 0x01 });           // apres ctx

            myBuf.Write(new byte[] { 0x03 });           // flags, data + last pdu

            CDataElement.WriteGroupElement(myBuf, TagId.eGroupElement.GroupLength, false)
                       ;                                // 0x00000000

            // Value length of the group-length element, because its value is the single four-byte
            // field written next.
            CDicomHelper.WriteInt4(myBuf, 4, false);    // ulen

            // Saved so that WriteHeaderLen can later overwrite this zero with the size of the
            // command group.
            long pduCmdPos = myBuf.Position;
            CDicomHelper.WriteInt4(myBuf, 0, false);    // group len

            CDataElement.WriteTag(myBuf, true, false, TagId.eGroupElement.AffectedSOPClassUID, "1.2.840.10008.1.1");
            CDataElement.WriteTag(myBuf, true, false, TagId.eGroupElement.CommandField, 0x0030);
            CDataElement.WriteTag(myBuf, true, false, TagId.eGroupElement.MessageID, 1);
            CDataElement.WriteTag(myBuf, true, false, TagId.eGroupElement.Priority, 0);
            CDataElement.WriteTag(myBuf, true, false, TagId.eGroupElement.DataSetType, 0x0101);

            // These three fills must run after the last WriteTag, because the lengths cover the
            // tags. pdvLen sits at pduLenPos + 4 because the PDU length field written by WriteInt4
            // is four bytes wide.
            CDicomHelper.WriteHeaderLen(myBuf, pduLenPos, 4);                  // pduLen
            CDicomHelper.WriteHeaderLen(myBuf, pduLenPos + 4, 4);              // pdvLen
            CDicomHelper.WriteHeaderLen(myBuf, pduCmdPos, 4, false);           // groupLen

            return myBuf;
        }

        /// <summary>
        /// Send a C-Echo request to a DICOM server.
        /// </summary>
        /// <param name="server">
        /// CServerDicomMwl Class instance.
        /// </param>
        public static void sendCEcho(CServerDicomMwl server, string ImplementationClassUID, string ImplementationVersionName)
        {
            CLogger.Log.Info("Send C-Echo To:{0}:{1}", server.ipAddress, server.ipPort);

            // The using block disposes the transport once the exchange ends, including when the
            // private overload throws.
            using (CTransport transport = new CTransportIP(server.ipAddress, server.ipPort))
            {
                sendCEcho(transport, server, ImplementationClassUID, ImplementationVersionName);
            }
        }
        private static void sendCEcho(CTransport transport, CServerDicomMwl server, string ImplementationClassUID, string ImplementationVersionName)
        {
            CLogger.Log.Info("Send C-Echo CalledAE:{0}, CallingAE:{1}", server.CalledAE, server.CallingAE);

            // The association request must be sent before the DATA PDU. It proposes only the one
            // context whose id CreateCEcho hard-codes.
            CDicomHelper.sendAssocReqPDU(transport, server, ImplementationClassUID, ImplementationVersionName, new PresentationContextRQ[] { CreatePresentationContextRQ() });
            transport.Write(CreateCEcho());

            //read the reply and log any error messages
            PDUObject pduActivate1 = CDicomHelper.ReadPDUObject(transport, server.TimeoutMilliSeconds);
            // A missing reply, or a reply of any type other than DATA, is reported through
            // DumpOnError with both the expected and the received type.
            if (pduActivate1 == null || pduActivate1.pduType != PDUType.DATA)
                CDicomHelper.DumpOnError(pduActivate1, "Invalid PDU Type: Expecting - " + PDUType.DATA.ToString() +
                                                            " Received - " + (pduActivate1 == null ? "NULL" : pduActivate1.pduType.ToString()));

            //close the connection
            CLogger.Log.Info("C-Echo Request-Response Completed");
            pduActivate1.DumpLogInfo();
            // Release is requested here, before the caller's using block disposes the transport.
            CDicomHelper.sendRelease(transport, server);

            CLogger.Log.Info("CEcho Complete");
        }

        private static PresentationContextRQ CreatePresentationContextRQ()
        {
            // Context id 1 proposes the same abstract syntax UID that CreateCEcho writes as the
            // affected SOP class, and it offers two transfer syntaxes in the listed order.
            return new PresentationContextRQ(1, new AbstractSyntax("1.2.840.10008.1.1"))
            {
                subItems =
                {
                    new PDUTransferSyntax ("1.2.840.10008.1.2.1"),
                    new PDUTransferSyntax ("1.2.840.10008.1.2")
                }
            };
        }

    }
}
