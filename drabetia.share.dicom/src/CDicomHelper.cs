/*
 * Builds and exchanges DICOM data over an association or writes it to .dcm files. It also packs
 * and unpacks integers in either byte order. sendDicom is the entry point: the File transport
 * writes one file per payload, and the IP transport opens a connection, negotiates one
 * presentation context, sends a C-STORE per payload and then releases the association. Each
 * payload is serialized by CreateDicomExport into a CMyBuf, group by group in ascending tag order,
 * or through an external converter for compressed transfer syntaxes. That buffer is then either
 * fragmented into P-DATA-TF PDUs by SendImageData or dumped behind a file meta header. The
 * CTransaction object carries the transport, the DicomObject and the progress counters that these
 * steps update along the way.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;

using drabetia.share.utils;
using drabetia.share.dicom.PDUItems;

namespace drabetia.share.dicom
{
    /// <summary>
    /// Holds no state of its own: every member is static, and per-send data travels in the
    /// CTransaction and its dcmObj, whose SendType, transferSyntax and MaximumLength are set by
    /// earlier steps and read by later ones.
    /// </summary>
    public class CDicomHelper
    {
        /// <summary>
        /// Fill values for reserved PDU fields: zero for bytes and integers, a space for character
        /// fields.
        /// </summary>
        public const byte ReservedByte = 0x00;
        public const char ReservedChar = ' ';
        public const UInt16 ReservedInt16 = 0x0000;
        public const UInt32 ReservedInt32 = 0x00000000;

        /// <summary>
        /// Reads two bytes through BytesToUIntN; an out-of-range offset yields 0, the same as a
        /// real zero value.
        /// </summary>
        public static UInt16 BytesToUInt16(byte[] buffer, int offset, bool bigEndian)
        {
            UInt64 value = CDicomHelper.BytesToUIntN(buffer, offset, 2, bigEndian);
            return (UInt16)value;
        }

        /// <summary>
        /// Reads four bytes through BytesToUIntN and truncates the 64-bit result to 32 bits.
        /// </summary>
        public static UInt32 BytesToUInt32(byte[] buffer, int offset, bool bigEndian)
        {
            UInt64 value = CDicomHelper.BytesToUIntN(buffer, offset, 4, bigEndian);
            return (UInt32)value;
        }

        /// <summary>
        /// Reinterprets the unsigned bits as signed, so bytes FF FF give -1 rather than 65535.
        /// </summary>
        public static Int16 BytesToInt16(byte[] buffer, int offset, bool bigEndian)
        {
            UInt16 value = CDicomHelper.BytesToUInt16(buffer, offset, bigEndian);
            return (Int16)value;
        }

        /// <summary>
        /// Same reinterpretation as BytesToInt16 at 32 bits; 0xFFFFFFFF becomes -1.
        /// </summary>
        public static Int32 BytesToInt32(byte[] buffer, int offset, bool bigEndian)
        {
            UInt32 value = CDicomHelper.BytesToUInt32(buffer, offset, bigEndian);
            return (Int32)value;
        }

        /// <summary>
        /// Casts the unsigned result bit for bit, so a value at or above 2^63 comes back negative.
        /// </summary>
        public static Int64 BytesToIntN(byte[] buffer, int offset, int size, bool bigEndian)
        {
            return (Int64)CDicomHelper.BytesToUIntN(buffer, offset, size, bigEndian);
        }

        /// <summary>
        /// Assembles size bytes into one integer, most significant byte first into value. A null
        /// buffer, negative offset or a range past the end returns 0 instead of throwing.
        /// </summary>
        public static UInt64 BytesToUIntN(byte[] buffer, int offset, int size, bool bigEndian)
        {
            if (buffer == null || offset < 0 || (offset + size) > buffer.Length)
                return 0;
            UInt64 value = 0;
            // Big-endian walks forward from offset: bytes 12 34 give 0x1234.
            if (bigEndian)
            {
                while (size-- > 0)
                {
                    value <<= 8;
                    value += buffer[offset++];
                }
            }
            else
            {
                // Little-endian walks backward: size is decremented before indexing, so the first
                // pass reads offset+size-1. Bytes 34 12 with size 2 read 12 then 34, giving
                // 0x1234.
                while (size-- > 0)
                {
                    value <<= 8;
                    value += buffer[offset + size];
                }
            }
            return value;
        }

        //*****************************************************
        //*****************************************************

        public static byte[] IntToBytes2(Int32 data, bool bigEndian)
        {
            // A negative Int32 is cast to its two's-complement bits first, so -1 becomes FF FF.
            return CDicomHelper.IntToBytesN((UInt32)data, 2, bigEndian);
        }

        public static byte[] IntToBytes2(UInt32 data, bool bigEndian)
        {
            return CDicomHelper.IntToBytesN(data, 2, bigEndian);
        }

        public static byte[] IntToBytes4(UInt32 data, bool bigEndian)
        {
            return CDicomHelper.IntToBytesN(data, 4, bigEndian);
        }

        /// <summary>
        /// Returns a new array of exactly size bytes holding the low-order bytes of data. A size
        /// above 4 leaves the extra high bytes at 0 because data has been shifted empty.
        /// </summary>
        public static byte[] IntToBytesN(UInt32 data, int size, bool bigEndian)
        {
            byte[] value = new byte[size];
            if (bigEndian)
            {
                // Big-endian fills from the last slot backwards, so 0x1234 with size 2 becomes 12
                // 34; little-endian fills forwards and gives 34 12.
                for (Int32 i = size - 1; i >= 0; i--)
                {
                    value[i] = (byte)data;
                    data >>= 8;
                }
            }
            else
            {
                for (Int32 i = 0; i < size; i++)
                {
                    value[i] = (byte)data;
                    data >>= 8;
                }
            }
            return value;
        }

        //*****************************************************
        //*****************************************************

        public static UInt16 ReadUInt16(byte[] buffer, ref int offset, bool bigEndian)
        {
            UInt16 value = CDicomHelper.BytesToUInt16(buffer, offset, bigEndian);
            offset += 2;
            return value;
        }

        /// <summary>
        /// Same as ReadUInt16 with a 4-byte stride.
        /// </summary>
        public static UInt32 ReadUInt32(byte[] buffer, ref int offset, bool bigEndian)
        {
            UInt32 value = CDicomHelper.BytesToUInt32(buffer, offset, bigEndian);
            offset += 4;
            return value;
        }

        //*****************************************************
        //*****************************************************

        public static void WriteInt2(CMyBuf myBuf, Int32 data, bool bigEndian)
        {
            // The Int32 is cast to UInt32 and only its low two bytes are written, so -2 is written
            // as FF FE big-endian.
            CDicomHelper.WriteIntN(myBuf, (UInt32)data, 2, bigEndian);
        }

        public static void WriteInt2(CMyBuf myBuf, UInt32 data, bool bigEndian)
        {
            CDicomHelper.WriteIntN(myBuf, data, 2, bigEndian);
        }

        public static void WriteInt4(CMyBuf myBuf, UInt32 data, bool bigEndian)
        {
            CDicomHelper.WriteIntN(myBuf, data, 4, bigEndian);
        }

        /// <summary>
        /// Takes the bytes from BitConverter.GetBytes, which always returns four, so size must be
        /// at most 4. Index 0 is treated as the low byte, which matches a little-endian host. Each
        /// byte goes through its own one-byte Write call.
        /// </summary>
        public static void WriteIntN(CMyBuf myBuf, UInt32 data, int size, bool bigEndian)
        {
            byte[] tmp = BitConverter.GetBytes(data);
            if (bigEndian)
            {
                // Big-endian emits the highest requested byte first: 0x00000106 with size 4 writes
                // 00 00 01 06.
                for (Int32 i = size - 1; i >= 0; i--)
                    myBuf.Write(new byte[] { tmp[i] });
            }
            else
            {
                for (Int32 i = 0; i < size; i++)
                    myBuf.Write(new byte[] { tmp[i] });
            }
        }

        /// <summary>
        /// Writes into an existing array in place instead of appending. An out-of-range request
        /// returns silently and leaves the buffer unchanged.
        /// </summary>
        public static void WriteIntN(byte[] buffer, int offset, UInt32 data, int size, bool bigEndian)
        {
            if (buffer == null || offset < 0 || (offset + size) > buffer.Length)
                return;
            byte[] tmp = BitConverter.GetBytes(data);
            if (bigEndian)
            {
                for (Int32 i = size - 1; i >= 0; i--)
                    buffer[offset++] = tmp[i];
            }
            else
            {
                for (Int32 i = 0; i < size; i++)
                    buffer[offset++] = tmp[i];
            }
        }

        //*****************************************************
        //*****************************************************

        public static void WriteHeaderLen(CMyBuf myBuf, Int64 startFrame, int sizeOfInt)
        {
            // Big-endian is the default because PDU and item length fields in the upper layer
            // protocol are big-endian.
            CDicomHelper.WriteHeaderLen(myBuf, startFrame, sizeOfInt, true);
        }

        /// <summary>
        /// Back-patches a length field: the caller reserves sizeOfInt bytes at startFrame, appends
        /// the body, then calls this. The value is everything after the field. With a buffer length
        /// of 100, startFrame 2 and sizeOfInt 4, Position after the seek is 2 and 94 is written.
        /// The final seek to End lets later writes append again.
        /// </summary>
        public static void WriteHeaderLen(CMyBuf myBuf, Int64 startFrame, int sizeOfInt, bool bigEndian)
        {
            myBuf.Seek(startFrame, SeekOrigin.Begin);
            CDicomHelper.WriteIntN(myBuf, (UInt32)(myBuf.Length - myBuf.Position - sizeOfInt), sizeOfInt, bigEndian);
            myBuf.Seek(0, SeekOrigin.End);
        }

        public static PDUObject ReadPDUObject(CTransport transport, Int64 timeoutMilliSec, bool implicitVr, bool bigEndian)
        {
            return CDicomHelper.ReadPDUObject(null, transport, timeoutMilliSec, implicitVr, bigEndian);
        }

        /// <summary>
        /// Reads one PDU frame and parses it. When obj is given, the new frame is parsed into that
        /// existing object, which is how ReadDataPDUObject accumulates fragments of one message.
        /// </summary>
        public static PDUObject ReadPDUObject(PDUObject obj, CTransport transport, Int64 timeoutMilliSec, bool implicitVr, bool bigEndian)
        {
            transport.ReadPDUFrame(out var headBuf, out var dataBuf, timeoutMilliSec, true);

            // The first byte of the PDU header is the PDU type; it selects a new object from the
            // factory or is compared against the one being extended.
            var pduType = (PDUType)headBuf[0];
            if (obj == null)
            {
                obj = PDUFactory.PDUFactoryGetInstance(pduType);
                if (obj == null)
                    throw new DicomException("Invalid PDUType received: " + pduType.ToString());
            }
            else
            {
                // A type mismatch on an existing object is only logged; parsing still goes ahead
                // into obj.
                if (!obj.pduType.Equals(pduType))
                {
                    CLogger.Log.Error($"Recursive Parse data types do not match old({obj.pduType}), new({pduType})");
                }
            }

            try
            {
                obj.Parse(dataBuf, implicitVr, bigEndian);
            }
            catch (Exception ex)
            {
                var message = "Read PDU Object Parse Error - Type: " + obj.pduType.ToString() + " Message: " + ex.Message;
                CLogger.Log.Error(message);
                throw new DicomException(message);
            }
            return obj;
        }

        /// <summary>
        /// Defaults to implicit VR little-endian parsing, used for association, release and
        /// response PDUs.
        /// </summary>
        public static PDUObject ReadPDUObject(CTransport transport, Int64 timeoutMilliSec)
        {
            return CDicomHelper.ReadPDUObject(transport, timeoutMilliSec, true, false);
        }

        /// <summary>
        /// Reads a P-DATA PDU and, when the peer reports a pending status, keeps reading further
        /// PDUs into the same object until the last fragment of the data set has arrived. Any other
        /// PDU type throws through DumpOnError.
        /// </summary>
        public static DataPduObject ReadDataPDUObject(CTransport transport, Int64 timeoutMilliSec, bool implicitVr, bool bigEndian)
        {
            var pduObj = CDicomHelper.ReadPDUObject(transport, timeoutMilliSec, implicitVr, bigEndian);

            if (pduObj == null || pduObj.pduType != PDUType.DATA)
                CDicomHelper.DumpOnError(pduObj, $"Invalid PDU Type: Expecting - {PDUType.DATA} Received - {(pduObj == null ? "NULL" : pduObj.pduType.ToString())}");

            var dataPduObj = pduObj as DataPduObject;
            if (dataPduObj == null)
                return dataPduObj;

            // A missing data set type defaults to 0x0101, the value that means no data set
            // follows, so such a response is returned as is.
            int cStoreType = dataPduObj.GetTagDataInt(TagId.eGroupElement.DataSetType, 0x0101);
            int cStoreStatus = dataPduObj.GetTagDataInt(TagId.eGroupElement.Status, 0);
            // Only a status whose high byte is FF (pending, such as 0xFF00 or 0xFF01) falls
            // through to the read loop; success 0x0000 or a failure code such as 0xA700 returns at
            // once.
            if (cStoreType == 0x0101 || (cStoreStatus & 0xFF00) != 0xFF00)
                return dataPduObj;

            // process more data if pending
            while ((dataPduObj.lastFlags & 1) == 1 || (dataPduObj.lastFlags & 2) == 0)
            {
                CDicomHelper.ReadPDUObject(dataPduObj, transport, timeoutMilliSec, implicitVr, bigEndian);
            }

            return dataPduObj;
        }

        /// <summary>
        /// Always throws after logging and dumping obj, so a caller's code after a failed check
        /// never runs and can assume the check passed.
        /// </summary>
        public static void DumpOnError(PDUObject obj, string message)
        {
            CLogger.Log.Error(message);
            if (obj != null)
                obj.DumpLogInfo();
            throw new DicomException(message);
        }

        /// <summary>
        /// Builds an A-ASSOCIATE-RQ with the standard DICOM application context name, the caller's
        /// presentation contexts and a user information item. A null presentation context list is
        /// skipped, not rejected.
        /// </summary>
        public static CMyBuf CreateAssocReqPDU(string calledAE, string callingAE, string ImplementationClassUID, string ImplementationVersionName, params PresentationContextRQ[] presentationContextRQs)
        {
            var pdu = new AssocReqPdu();
            pdu.init(calledAE, callingAE);
            pdu.AddApplicationContext(new PDUApplicationContext("1.2.840.10008.3.1.1.1"));
            if (presentationContextRQs != null)
                foreach (var presentationContextRQ in presentationContextRQs)
                    pdu.AddPresentationContext(presentationContextRQ);
            var userInfo = new UserInfo();
            // Proposes a maximum PDU length of 65536; SendImageData caps its own PDUs to this same
            // value.
            userInfo.subItems.Add(new MaximumLength(65536u));
            userInfo.subItems.Add(new PDUItemString(PDUItemType.ImplementationClassUID, ImplementationClassUID));
            userInfo.subItems.Add(new PDUItemString(PDUItemType.ImplementationVersionName, ImplementationVersionName));
            pdu.AddUserInfo(userInfo);
            pdu.DumpLogInfo();
            return pdu.buildDataBytes();
        }

        /// <summary>
        /// Sends the association request and requires an A-ASSOCIATE-AC back. An abort, rejection
        /// or any other PDU throws through DumpOnError, so the logging below runs only for an
        /// accepted association.
        /// </summary>
        public static AssocRespPduObject sendAssocReqPDU(CTransport transport, CServerDicomMwl server, string ImplementationClassUID, string ImplementationVersionName, params PresentationContextRQ[] presentationContextRQs)
        {
            transport.Write(CDicomHelper.CreateAssocReqPDU(server.CalledAE, server.CallingAE, ImplementationClassUID, ImplementationVersionName, presentationContextRQs));

            // Read ASSOCIATION or ABORT
            var respPDUObj = CDicomHelper.ReadPDUObject(transport, server.TimeoutMilliSeconds);
            var assocRespPdu = respPDUObj as AssocRespPduObject;
            if (assocRespPdu == null)
                CDicomHelper.DumpOnError(respPDUObj, $"Invalid PDU Type: Expecting - {PDUType.ASSOC_RESPONSE} Received - {(respPDUObj == null ? "NULL" : respPDUObj.pduType.ToString())}");

            CLogger.Log.Info("Association Request-Response Completed");
            respPDUObj.DumpLogInfo();

            return assocRespPdu;
        }

        /// <summary>
        /// Proposes a single presentation context for the SOP class of dcmObj.SendType, so SendType
        /// must be set before this call.
        /// </summary>
        public static AssocRespPduObject sendAssocReqPDU(CTransaction Transaction)
        {
            return sendAssocReqPDU(
                Transaction.transport, 
                Transaction.server, 
                Transaction.ImplementationClassUID, 
                Transaction.ImplementationVersionName,
                CDicomHelper.CreatePresentationContextRQ(Transaction.server, DicomUid.GetSOPClassUID(Transaction.dcmObj.SendType)));
        }

        /// <summary>
        /// Sends an A-RELEASE-RQ and waits up to the server timeout for the A-RELEASE-RP; any other
        /// reply throws.
        /// </summary>
        public static void sendRelease(CTransport transport, CServerDicomMwl server)
        {
            var releaseReq = new ReleaseReqObject();
            transport.Write(releaseReq.buildDataBytes());

            var releaseRespObj = CDicomHelper.ReadPDUObject(transport, server.TimeoutMilliSeconds);
            if (releaseRespObj == null || releaseRespObj.pduType != PDUType.RELEASE_RESPONSE)
                CDicomHelper.DumpOnError(releaseRespObj, $"Invalid PDU Type: Expecting - {PDUType.RELEASE_RESPONSE}, Received - {(releaseRespObj == null ? "NULL" : releaseRespObj.pduType.ToString())}");

            CLogger.Log.Info("Release Request-Response Completed");
            releaseRespObj.DumpLogInfo();
        }

        /// <summary>
        /// A file that does not exist is skipped silently. Otherwise Status_TotalBytes is set to
        /// the file length before streaming so progress can be reported against it.
        /// </summary>
        public static void SendImageData(CTransaction Transaction, string imageFileName, byte presContex)
        {
            if (File.Exists(imageFileName))
            {
                FileInfo fileInfo = new FileInfo(imageFileName);
                Transaction.Status_TotalBytes = fileInfo.Length;
                // FileShare.ReadWrite lets the file be opened while another process still has it
                // open for writing.
                using (var fs = new FileStream(imageFileName, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
                {
                    CDicomHelper.SendImageData(Transaction, fs, presContex);
                }
            }
        }

        /// <summary>
        /// Splits the stream into P-DATA-TF PDUs of at most maximumLength bytes. Each PDU holds one
        /// PDV: a 6-byte PDU header, a 4-byte item length, a presentation context ID and a message
        /// control header, then the data.
        /// </summary>
        public static void SendImageData(CTransaction Transaction, Stream fs, byte presContex)
        {
            var maximumLength = Transaction.dcmObj.MaximumLength;
            // A maximum length of 0 means no limit; never exceed the length proposed in our own association request.
            if (maximumLength == 0 || maximumLength > 65536)
                maximumLength = 65536;
            // Twelve header bytes must fit with room left for at least one data byte.
            if (maximumLength <= 12)
                throw new DicomException($"Maximum PDU length too small ({maximumLength}).");
            byte[] buffer = new byte[maximumLength];
            // With the default 65536, each PDU carries up to 65524 data bytes.
            int maxLength = (int)maximumLength - 12;
            bool hasMoreData = true;
            int readLen;

            while (hasMoreData)
            {
                // Cancelling returns with the data set only partly sent. The caller then releases
                // the association once.
                if (Transaction.CancellationPending())
                {
                    return;
                }

                buffer[0] = (byte)PDUType.PDATA;
                buffer[1] = 0;
                // Data lands after the 12-byte header, so the header fields can be filled in
                // around it.
                readLen = fs.Read(buffer, 12, maxLength);
                Transaction.Status_TotalBytesSent += readLen;

                // A short read marks the final fragment. If the stream length is an exact multiple
                // of maxLength, the last pass reads 0 bytes and sends an empty fragment that
                // carries the last flag.
                if (readLen < maxLength)
                {
                    hasMoreData = false;
                    buffer[11] = 2; // Last fragment, dicom tx
                }
                else
                    buffer[11] = 0;

                buffer[10] = presContex;

                // The PDV item length counts the data plus the context ID and control bytes. For
                // 100 data bytes this writes 102 at offset 6.
                readLen += 2;
                CDicomHelper.WriteIntN(buffer, 6, (UInt32)readLen, 4, true);

                // The PDU length counts everything after the 6-byte PDU header, so 102 + 4 = 106
                // is written at offset 2.
                readLen += 4;
                CDicomHelper.WriteIntN(buffer, 2, (UInt32)readLen, 4, true);

                // Anything the peer sends before the data is complete is read with a 10-second
                // timeout. An A-ABORT stops the send; any other PDU read here is dropped and
                // sending continues.
                if (Transaction.transport.isDataAvailable)
                {
                    CLogger.Log.Error("Data available before send complete, most likely an error code is present.");
                    var resp = CDicomHelper.ReadPDUObject(Transaction.transport, 10000);
                    if (resp != null && resp is AbortPduObject)
                        throw new DicomException("Host has aborted SendImageData");
                }

                // Adds back the 6-byte PDU header, so the bytes written total 112 for 100 data
                // bytes, that is data length plus 12.
                readLen += 6;
                Transaction.transport.Write(buffer, 0, readLen);
                Transaction.ReportProgress();
            }
        }

        /// <summary>
        /// Uses cut-overs of 28 days, 52 weeks and 24 months.
        /// </summary>
        public static string GenerateAge(DateTime studyDate, DateTime patientDob)
        {
            return GenerateAge(studyDate, patientDob, 28, 52, 24);
        }

        /// <summary>
        /// Produces a DICOM age string: three zero-padded digits plus D, W, M or Y, picking the
        /// smallest unit whose count stays within its threshold.
        /// </summary>
        public static string GenerateAge(DateTime studyDate, DateTime patientDob, int daysToWeeks, int weeksToMonths, int monthsToYear)
        {
            // A year below 10 stands for an unset birth date (DateTime's default year is 1) and
            // yields an empty string.
            if (patientDob.Year < 10)
                return ""; //Used when dob is equal to default.

            int years;
            int months;
            var ts = studyDate - patientDob;
            if (ts.Days <= 0)
                return "000D";
            // Adding 1000 (0x3e8) and taking characters 1 to 3 zero-pads to three digits: 5 days
            // gives 1005, then "005D".
            if (ts.Days <= daysToWeeks) // Days
                return (0x3e8 + ts.Days).ToString().Substring(1, 3) + "D";

            // Whole weeks use integer division: 29 days give 4 weeks, "004W". With 52 weeks, ages
            // up to 370 days stay in weeks.
            if ((ts.Days / 7) <= weeksToMonths) // Weeks
                return (0x3e8 + (ts.Days / 7)).ToString().Substring(1, 3) + "W";

            // Months or Years
            if (studyDate.Year == patientDob.Year)
                years = 0;
            else if (studyDate.Month > patientDob.Month || (studyDate.Month == patientDob.Month && studyDate.Day >= patientDob.Day))
                years = studyDate.Year - patientDob.Year;
            else
                years = (studyDate.Year - patientDob.Year) - 1;
            // Months are completed months since the last birthday month, minus one when the day of
            // the month is not yet reached. With birth on month 3 day 15 and the study on month 5
            // day 10 of the next year, years is 1 and months is 5-3-1 = 1, so the total 13 gives
            // "013M".
            if (studyDate.Month == patientDob.Month && studyDate.Day >= patientDob.Day)
                months = 0;
            else if (studyDate.Month > patientDob.Month)
                months = studyDate.Month - patientDob.Month - (studyDate.Day < patientDob.Day ? 1 : 0);
            else
                months = 12 - (patientDob.Month - studyDate.Month) - (studyDate.Day < patientDob.Day ? 1 : 0);
            // Adding the whole years makes months a total, so anything up to monthsToYear is still
            // reported in months.
            months += (years * 12);
            if (months <= monthsToYear)
                return (0x3e8 + months).ToString().Substring(1, 3) + "M";

            return (0x3e8 + years).ToString().Substring(1, 3) + "Y";
        }

        /// <summary>
        /// Uses presentation context ID 1, which sendDicomIP later looks up in the association
        /// response as presContex.
        /// </summary>
        public static PresentationContextRQ CreatePresentationContextRQ(CServerDicomMwl server, string sopClassUID)
        {
            // The abstract syntax is the SOP class being sent; the C-STORE request announces the
            // same class.
            var absSyntax = new AbstractSyntax(sopClassUID);
            // A null transfer syntax list is passed on as null.
            return new PresentationContextRQ(1, absSyntax, server == null || server.TransferSyntax == null ? null : server.TransferSyntax.ToArray());
        }

        /// <summary>
        /// Stores sendType on dcmObj first, because the presentation context, the serializers and
        /// both switches below read it from there. Transport types other than File and IP do
        /// nothing.
        /// </summary>
        public static void sendDicom(CTransaction Transaction, DicomUid.eSupportedSOPClass sendType)
        {
            Transaction.dcmObj.SendType = sendType;
            var server = Transaction.server;
            var images = Transaction.dcmObj.images;
            if (server.TransportType == CServerDicomMwl.eTransportType.File)
            {
                // In File mode each payload is serialized and written under FilePath; with no
                // FilePath set, nothing is written.
                switch (Transaction.dcmObj.SendType)
                {
                    case DicomUid.eSupportedSOPClass.UltrasoundImageStorage:
                    case DicomUid.eSupportedSOPClass.SecondaryCaptureImageStorage:
                        // Image SOP classes produce one instance per image, with the progress
                        // counters advanced per page. A null image list writes nothing.
                        var pageIndex = 0;
                        if (images != null)
                        {
                            Transaction.Status_TotalPages = images.Count;
                            foreach (var image in images)
                            {
                                pageIndex++;
                                Transaction.ReportProgress();
                                // Cancellation is checked before each page, so pages already
                                // written stay on disk.
                                if (Transaction.CancellationPending())
                                    return;

                                Transaction.dcmObj.InitPayload(ModalityType.eModality.US, image);
                                CDicomHelper.createDicomFileRelative(Transaction);
                                Transaction.Status_TotalPagesSent++;
                            }
                        }
                        break;
                    case DicomUid.eSupportedSOPClass.ComprehensiveSR:
                        Transaction.dcmObj.InitPayload(ModalityType.eModality.SR, null);
                        CDicomHelper.createDicomFileRelative(Transaction);
                        break;
                    case DicomUid.eSupportedSOPClass.EncapsulatedPDFStorage:
                        Transaction.dcmObj.InitPayload(ModalityType.eModality.US, null);
                        CDicomHelper.createDicomFileRelative(Transaction);
                        break;
                }
            }
            else if (server.TransportType == CServerDicomMwl.eTransportType.IP)
            {
                CDicomHelper.sendDicomIP(Transaction);
            }
            return;
        }

        /// <summary>
        /// Runs one association for all payloads: connect, negotiate, C-STORE each payload,
        /// release. An exception thrown on the way skips the release; the using block still
        /// disposes the transport.
        /// </summary>
        static void sendDicomIP(CTransaction Transaction)
        {
            CLogger.Log.Debug("sendDicom Starting");

            byte presContex = 1;
            using (var transport = new CTransportIP(Transaction.server.ipAddress, Transaction.server.ipPort))
            {
                // The transport is stored on the transaction because sendAssocReqPDU and
                // SendImageData read it from there.
                Transaction.transport = transport;
                var assocRespPduObj = CDicomHelper.sendAssocReqPDU(Transaction);

                // *** Verify result is A-ASSOC-AC
                var ac = assocRespPduObj.GetPresentationContext(presContex);
                // DumpOnError throws, so the acceptance check below never sees a null ac.
                if (ac == null)
                    CDicomHelper.DumpOnError(assocRespPduObj, $"Presentation Context returned NULL.");
                if (ac.result_reason != PresentationContextAC.ResultReason.ACCEPTANCE)
                    CDicomHelper.DumpOnError(assocRespPduObj, $"Presentation Context not accepted ({ac.result_reason}).");

                // The transfer syntax the peer accepted drives all later serialization, including
                // whether an external converter is needed.
                Transaction.dcmObj.transferSyntax = ac.GetFirstTransferSyntax();
                CLogger.Log.Info($"explicitVr: {Transaction.dcmObj.explicitVr}, UseLittleEndian: {Transaction.dcmObj.UseLittleEndian}, Transfer Syntax: {Transaction.dcmObj.transferSyntax}, {CTransferSyntax.Get_eTransferSyntax(Transaction.dcmObj.transferSyntax)}");

                var maximumLength = assocRespPduObj.GetMaximumLength();
                // A response without a maximum length item is stored as 0, which SendImageData
                // treats as 65536.
                Transaction.dcmObj.MaximumLength = maximumLength == null ? 0 : maximumLength.maximumLength;

                var images = Transaction.dcmObj.images;
                switch (Transaction.dcmObj.SendType)
                {
                    case DicomUid.eSupportedSOPClass.UltrasoundImageStorage:
                    case DicomUid.eSupportedSOPClass.SecondaryCaptureImageStorage:
                        var pageIndex = 0;
                        if (images != null)
                        {
                            Transaction.Status_TotalPages = images.Count;
                            foreach (var image in images)
                            {
                                pageIndex++;
                                Transaction.ReportProgress();
                                // Cancelling breaks out of the loop instead of returning, so the
                                // association is still released below.
                                if (Transaction.CancellationPending())
                                    break;
                                Transaction.dcmObj.InitPayload(ModalityType.eModality.US, image);
                                CDicomHelper.SendDicomCStoreRequest(Transaction, transport, presContex);
                                Transaction.Status_TotalPagesSent++;
                            }
                        }
                        break;
                    case DicomUid.eSupportedSOPClass.ComprehensiveSR:
                        Transaction.dcmObj.InitPayload(ModalityType.eModality.SR, null);
                        CDicomHelper.SendDicomCStoreRequest(Transaction, transport, presContex);
                        break;
                    case DicomUid.eSupportedSOPClass.EncapsulatedPDFStorage:
                        Transaction.dcmObj.InitPayload(ModalityType.eModality.US, null);
                        CDicomHelper.SendDicomCStoreRequest(Transaction, transport, presContex);
                        break;
                }

                CDicomHelper.sendRelease(transport, Transaction.server);
            }
            CLogger.Log.Debug("sendDicom Complete");
        }

        /// <summary>
        /// Serializes the whole data set first so its size is known for progress, then sends the
        /// C-STORE-RQ command followed by the data set fragments. After that it reads the response
        /// and checks its status.
        /// </summary>
        static void SendDicomCStoreRequest(CTransaction Transaction, CTransport transport, byte presContex)
        {
            using (CMyBuf myBuf = new CMyBuf())
            {
                CDicomHelper.CreateDicomExport(myBuf, Transaction);

                Transaction.Status_TotalBytes += myBuf.Length;
                Transaction.ReportProgress();

                CLogger.Log.Debug("Sending Initial CStoreReq");
                // The command goes out before any data fragment because the peer expects the
                // C-STORE-RQ command ahead of its data set.
                transport.Write(CStore.CreateCStoreReq(new CMyBuf(), presContex, Transaction.dcmObj.SopClassUID, Transaction.dcmObj.SopInstanceUID));

                // Data is streamed from the start of myBuf's shared stream.
                CDicomHelper.SendImageData(Transaction, myBuf.sharedStreamBegin, presContex);

                // On cancellation neither the response is read nor the local copy written.
                if (Transaction.CancellationPending())
                {
                    var message = $"sendDicom Canceled";
                    CLogger.Log.Error(message);
                    return;
                }

                // Keeps a local copy of exactly the bytes that were sent, only when FilePath is
                // set.
                CDicomHelper.createDicomFileRelative(Transaction, myBuf);
            }

            // The response is parsed as implicit VR little-endian, the encoding of command sets.
            var respDataObj = CDicomHelper.ReadDataPDUObject(transport, Transaction.server.TimeoutMilliSeconds, true, false);
            respDataObj.DumpLogInfo();

            var status = respDataObj.GetTagDataInt(TagId.eGroupElement.Status, 0);
            // A non-zero status is logged. A warning (0xBxxx) still means the object was stored;
            // any other status is a failure and is raised to the caller.
            if (status != 0)
            {
                var message = $"Dicom C-Store failed with status: ({status}) {respDataObj.GetTagDataString(TagId.eGroupElement.ErrorComment, "")}";
                CLogger.Log.Error(message);
                if ((status & 0xF000) != 0xB000)
                    throw new DicomException(message);
            }
        }

        /// <summary>
        /// Fills myBuf with the data set in the current transfer syntax. For the four uncompressed
        /// syntaxes (implicit VR little-endian, explicit VR little-endian, deflated explicit
        /// little-endian and explicit VR big-endian) it writes tags directly; any other syntax is
        /// delegated to an external converter or rejected.
        /// </summary>
        static void CreateDicomExport(CMyBuf myBuf, CTransaction Transaction)
        {
            var transferSyntax = Transaction.dcmObj.transferSyntax;
            if (transferSyntax == "1.2.840.10008.1.2"
                || transferSyntax == "1.2.840.10008.1.2.1"
                || transferSyntax == "1.2.840.10008.1.2.1.99"
                || transferSyntax == "1.2.840.10008.1.2.2")
            {
                // Uncompressed format
                Transaction.dcmObj.SetReportImageCooked(false);
            }
            else
            {
                // Compressed format
                if (CDicomHelper.CreateDicomExportUsingExternal(myBuf, Transaction))
                    return;

                throw new DicomException($"Transfer Syntax not supported ({Transaction.dcmObj.transferSyntax}).");
            }

            // Groups are written in ascending order (0008, 0010, 0018, 0020, 0028, 0032) because a
            // data set must list its tags in ascending tag order; the payload writers come after
            // them.
            CDicomHelper.Write08(myBuf, Transaction.dcmObj);
            CDicomHelper.Write10(myBuf, Transaction.dcmObj);
            CDicomHelper.Write18(myBuf, Transaction.dcmObj);
            CDicomHelper.Write20(myBuf, Transaction.dcmObj);
            CDicomHelper.Write28(myBuf, Transaction.dcmObj);
            CDicomHelper.Write32(myBuf, Transaction.dcmObj);

            switch (Transaction.dcmObj.SendType)
            {
                case DicomUid.eSupportedSOPClass.UltrasoundImageStorage:
                case DicomUid.eSupportedSOPClass.SecondaryCaptureImageStorage:
                    DicomImage.WriteImage(myBuf, Transaction.dcmObj);
                    break;
                case DicomUid.eSupportedSOPClass.ComprehensiveSR:
                    CDicomHelper.WriteSR(myBuf, Transaction.dcmObj);
                    break;
                case DicomUid.eSupportedSOPClass.EncapsulatedPDFStorage:
                    DicomEncapsulatedDocument.WriteEncapsulatedDocument(myBuf, Transaction.dcmObj);
                    break;
            }

            // For the deflated transfer syntax the finished data set is compressed as raw deflate
            // in place, after all tags are written.
            if (CTransferSyntax.UseDeflate(Transaction.dcmObj.transferSyntax))
            {
                var err = myBuf.Compress(CMyBuf.eCompressType.Raw);
                if (err != 0)
                    throw new DicomException($"sendDicom Deflate Error: {err}");
            }
        }

        /// <summary>
        /// Writes the data set as explicit VR little-endian to a temporary file, runs a converter
        /// chosen by transfer syntax on it, then copies the converted data set (without preamble
        /// and meta group) into myBuf. It returns false for an unmapped syntax and throws on any
        /// other failure.
        /// </summary>
        static bool CreateDicomExportUsingExternal(CMyBuf myBuf, CTransaction Transaction)
        {
            var srcFile = Path.GetTempFileName();
            var dstFile = Path.GetTempFileName();
            try
            {
                string exeName;
                string opts;
                switch (Transaction.dcmObj.transferSyntax)
                {
                    case "1.2.840.10008.1.2.5": // Rle only
                        exeName = "dcmcrle.exe";
                        opts = "";
                        break;
                    case "1.2.840.10008.1.2.4.57":
                        exeName = "dcmcjpeg.exe";
                        opts = "+el";
                        break;
                    case "1.2.840.10008.1.2.4.70": // JPEG Lossless. FirstOrder
                        exeName = "dcmcjpeg.exe";
                        opts = "+e1";
                        break;
                    case "1.2.840.10008.1.2.4.50":
                        exeName = "dcmcjpeg.exe";
                        opts = "+eb";
                        break;
                    case "1.2.840.10008.1.2.4.51": // JPEG Lossy
                        exeName = "dcmcjpeg.exe";
                        opts = "+ee";
                        break;
                    // An unmapped syntax is logged with quotes around it so stray spaces in the
                    // UID show up in the log.
                    default:
                        if (Transaction.dcmObj.transferSyntax.Contains(" "))
                            CLogger.Log.Error("Transfer Syntax contains spaces...");
                        CLogger.Log.Warn($"transferSyntax: Look for spaces: '{Transaction.dcmObj.transferSyntax}'");
                        CLogger.Log.Error("CreateDicomExportUsingExternal unknown Transfer Syntax.");
                        return false;
                }
                // Paths are quoted so temporary paths with spaces survive as single arguments.
                opts = $"{opts} \"{srcFile}\" \"{dstFile}\"";

                // The source file is written uncompressed by switching the transfer syntax for the
                // nested export, then restoring it. That nested write also adds the temporary
                // file's size to the progress counters.
                var tmpTransferSyntax = Transaction.dcmObj.transferSyntax;
                Transaction.dcmObj.transferSyntax = "1.2.840.10008.1.2.1";
                CDicomHelper.createDicomFileAbsolute(Transaction, srcFile);
                Transaction.dcmObj.transferSyntax = tmpTransferSyntax;

                var process = new Process();
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                process.EnableRaisingEvents = false;
                process.StartInfo.FileName = Transaction.baseDir.BuildPathExe(exeName);
                if (!System.IO.File.Exists(process.StartInfo.FileName))
                    throw new DicomException($"Missing file: {process.StartInfo.FileName}.");
                process.StartInfo.Arguments = opts;
                process.Start();
                // Waits at most 10 seconds. A converter still running then is stopped and the
                // export fails. A non-zero exit code is only logged, so a failed output surfaces
                // when the header is read.
                if (!process.WaitForExit(10000))
                {
                    process.Kill();
                    throw new DicomException($"external helper timed out, exe:{exeName}, args: {opts}");
                }
                int exitCode = process.ExitCode;
                if (exitCode != 0)
                    CLogger.Log.Error($"external helper error: {exitCode}, exe:{exeName}, args: {opts}");
                process.Close();

                using (var fs = new FileStream(dstFile, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
                {
                    // The converter output is a full file, so its preamble and group 0002 meta
                    // header are read past and only the remaining data set is appended.
                    if (!DicomFile.ReadDicomFileHeader(fs))
                        throw new DicomException("ReadDicomFileHeader return false");
                    DicomFile.Read02Header(fs);
                    myBuf.Write(fs);
                }
                return true;
            }
            catch (Exception ex)
            {
                CLogger.Log.Error(ex);
                CLogger.Log.Error("CreateDicomExportUsingExternal failed.");
                throw;
            }
            finally
            {
                // Temporary files are removed on success and failure alike; a delete error is
                // logged so it cannot hide the original exception.
                try
                {
                    if (File.Exists(srcFile))
                        File.Delete(srcFile);
                    if (File.Exists(dstFile))
                        File.Delete(dstFile);
                }
                catch (Exception ex)
                {
                    CLogger.Log.Error(ex);
                }
            }
        }

        /// <summary>
        /// Serializes the current payload and writes it as a file; does nothing when FilePath is
        /// blank.
        /// </summary>
        public static void createDicomFileRelative(CTransaction Transaction)
        {
            if (string.IsNullOrWhiteSpace(Transaction.FilePath))
                return;
            using (var myBuf = new CMyBuf())
            {
                CDicomHelper.CreateDicomExport(myBuf, Transaction);
                CDicomHelper.createDicomFileRelative(Transaction, myBuf);
            }
        }

        /// <summary>
        /// Files go to FilePath/StudyInstanceUID/SeriesInstanceUID/SopInstanceUID.dcm. The
        /// directory is passed to VerifyPathExist before the file is written.
        /// </summary>
        static void createDicomFileRelative(CTransaction Transaction, CMyBuf myBufDicomExport)
        {
            if (string.IsNullOrWhiteSpace(Transaction.FilePath))
                return;

            string path = CBaseDir.BuildPath(Transaction.FilePath, Transaction.dcmObj.StudyInstanceUID, Transaction.dcmObj.SeriesInstanceUID);
            CBaseDir.VerifyPathExist(path);
            string pathFileName = System.IO.Path.Combine(path, Transaction.dcmObj.SopInstanceUID + ".dcm");
            createDicomFileAbsolute(Transaction, pathFileName, myBufDicomExport);
        }

        public static void createDicomFileAbsolute(CTransaction Transaction, string pathFileName)
        {
            using (var myBuf = new CMyBuf())
            {
                CDicomHelper.CreateDicomExport(myBuf, Transaction);
                CDicomHelper.createDicomFileAbsolute(Transaction, pathFileName, myBuf);
            }
        }

        /// <summary>
        /// Writes the file header and group 0002 meta information first, then the already
        /// serialized data set after them. Both parts are added to Status_TotalBytes and
        /// Status_TotalBytesSent, since a file write counts as fully sent.
        /// </summary>
        static void createDicomFileAbsolute(CTransaction Transaction, string pathFileName, CMyBuf myBufDicomExport)
        {
            using (var temp = new CMyBuf())
            {
                temp.Write(DicomFile.GetDicomFileHeader());
                DicomFile.Write02(temp, Transaction.dcmObj);
                temp.Dump(pathFileName);

                Transaction.Status_TotalBytes += temp.Length;
                Transaction.Status_TotalBytesSent += temp.Length;
            }

            myBufDicomExport.Dump(pathFileName, true);

            Transaction.Status_TotalBytes += myBufDicomExport.Length;
            Transaction.Status_TotalBytesSent += myBufDicomExport.Length;
        }

        /// <summary>
        /// Writes the structured report content only when the object has one; otherwise the data
        /// set ends after the common groups.
        /// </summary>
        static void WriteSR(CMyBuf myBuf, DicomObject dcm)
        {
            if (dcm != null && dcm.SReport != null)
                dcm.SReport.GetContainerBytes(myBuf, dcm.explicitVr, dcm.UseBigEndian);
        }

        /// <summary>
        /// Writes group 0008 (identification) tags in ascending element order. Dates are formatted
        /// as yyyyMMdd and times as HHmmss, the DICOM date and time formats.
        /// </summary>
        public static void Write08(CMyBuf myBuf, DicomObject dcm)
        {
            var implicitVr = dcm.implicitVr;
            var bigEndian = dcm.UseBigEndian;
            CDataElement.WriteTag(myBuf, implicitVr, bigEndian, TagId.eGroupElement.ImageType, dcm.ImageType);

            CDataElement.WriteTag(myBuf, implicitVr, bigEndian, TagId.eGroupElement.InstanceCreationDate, dcm.InstanceCreationDate);

            CDataElement.WriteTag(myBuf, implicitVr, bigEndian, TagId.eGroupElement.InstanceCreationTime, dcm.InstanceCreationTime);

            CDataElement.WriteTag(myBuf, implicitVr, bigEndian, TagId.eGroupElement.SOPClassUID, dcm.SopClassUID);

            CDataElement.WriteTag(myBuf, implicitVr, bigEndian, TagId.eGroupElement.SOPInstanceUID, dcm.SopInstanceUID);

            CDataElement.WriteTag(myBuf, implicitVr, bigEndian, TagId.eGroupElement.StudyDate, dcm.StudyDate.ToString("yyyyMMdd"));
            CDataElement.WriteTag(myBuf, implicitVr, bigEndian, TagId.eGroupElement.ContentDate, dcm.ImageDate.ToString("yyyyMMdd"));

            CDataElement.WriteTag(myBuf, implicitVr, bigEndian, TagId.eGroupElement.StudyTime, dcm.StudyTime.ToString("HHmmss"));
            CDataElement.WriteTag(myBuf, implicitVr, bigEndian, TagId.eGroupElement.ContentTime, dcm.ImageTime.ToString("HHmmss"));

            CDataElement.WriteTag(myBuf, implicitVr, bigEndian, TagId.eGroupElement.AccessionNumber, dcm.AccessionNum);
            
            CDataElement.WriteTag(myBuf, implicitVr, bigEndian, TagId.eGroupElement.Modality, dcm.Modality);
            
            CDataElement.WriteTag(myBuf, implicitVr, bigEndian, TagId.eGroupElement.ConversionType, dcm.ConversionType);

            CDataElement.WriteTag(myBuf, implicitVr, bigEndian, TagId.eGroupElement.Manufacturer, dcm.Manufacturer);

            CDataElement.WriteTag(myBuf, implicitVr, bigEndian, TagId.eGroupElement.InstitutionName, dcm.InstitutionName);
 
            CDataElement.WriteTag(myBuf, implicitVr, bigEndian, TagId.eGroupElement.InstitutionAddress, dcm.InstitutionAddress);
            
            CDataElement.WriteTag(myBuf, implicitVr, bigEndian, TagId.eGroupElement.ReferringPhysiciansName, dcm.ReferingDoctorName);
            
            // Structured reports add a coding scheme identification sequence with one item holding
            // fixed values. It is closed with item and sequence delimiters, the form used for
            // undefined-length sequences.
            if (dcm.SendType == DicomUid.eSupportedSOPClass.ComprehensiveSR)
            {
                CDataElement.WriteHeadSequence(myBuf, implicitVr, bigEndian, TagId.eGroupElement.CodeSchemeIdentificationSeq);
                CDataElement.WriteTag(myBuf, implicitVr, bigEndian, TagId.eGroupElement.CodeSchemeDesignator, "99VIP");
                CDataElement.WriteTag(myBuf, implicitVr, bigEndian, TagId.eGroupElement.ResponsibleOrganization, "MelneVik.com");
                CDataElement.WriteItemDelimiter(myBuf, bigEndian);
                CDataElement.WriteSequenceDelimiter(myBuf, bigEndian);
            }
            
            CDataElement.WriteTag(myBuf, implicitVr, bigEndian, TagId.eGroupElement.StationName, dcm.StationName);

            CDataElement.WriteTag(myBuf, implicitVr, bigEndian, TagId.eGroupElement.StudyDescription, dcm.StudyDescription);
            
            CDataElement.WriteTag(myBuf, implicitVr, bigEndian, TagId.eGroupElement.InstitutionalDepartmentName, dcm.InstitutionalDepartmentName);
            
            CDataElement.WriteTag(myBuf, implicitVr, bigEndian, TagId.eGroupElement.NameOfPhysicianReadingStudy, dcm.PhyReadStudy);

            CDataElement.WriteTag(myBuf, implicitVr, bigEndian, TagId.eGroupElement.OperatorsName, dcm.OperatorName);
            
            CDataElement.WriteTag(myBuf, implicitVr, bigEndian, TagId.eGroupElement.ManufacturersModelName, dcm.ModelName);
        }

        /// <summary>
        /// Writes group 0010 patient tags. An unset birth date (year 10 or below) writes an empty
        /// DOB, and GenerateAge then returns an empty age string too.
        /// </summary>
        public static void Write10(CMyBuf myBuf, DicomObject dcm)
        {
            var implicitVr = dcm.implicitVr;
            var bigEndian = dcm.UseBigEndian;
            CDataElement.WriteTag(myBuf, implicitVr, bigEndian, TagId.eGroupElement.PatientName, dcm.PatientsName);
            CDataElement.WriteTag(myBuf, implicitVr, bigEndian, TagId.eGroupElement.PatientID, dcm.PatientID);
            CDataElement.WriteTag(myBuf, implicitVr, bigEndian, TagId.eGroupElement.IssuerOfPatientID, dcm.IssuerOfPatientID, true);
            CDataElement.WriteTag(myBuf, implicitVr, bigEndian, TagId.eGroupElement.PatientDOB, dcm.PatientBirthDate.Year > 10 ? dcm.PatientBirthDate.ToString("yyyyMMdd") : "");
            CDataElement.WriteTag(myBuf, implicitVr, bigEndian, TagId.eGroupElement.PatientSex, dcm.PatientGender.ToString());
            CDataElement.WriteTag(myBuf, implicitVr, bigEndian, TagId.eGroupElement.PatientAge, CDicomHelper.GenerateAge(dcm.StudyDate, dcm.PatientBirthDate));
        }

        /// <summary>
        /// Writes group 0018 equipment tags: device serial number, software versions and the
        /// acquired image format.
        /// </summary>
        public static void Write18(CMyBuf myBuf, DicomObject dcm)
        {
            var implicitVr = dcm.implicitVr;
            var bigEndian = dcm.UseBigEndian;
            CDataElement.WriteTag(myBuf, implicitVr, bigEndian, TagId.eGroupElement.DeviceSerialNumber, dcm.DeviceSerialNumber);
            
            CDataElement.WriteTag(myBuf, implicitVr, bigEndian, TagId.eGroupElement.SoftwareVersion, dcm.SoftwareVersions);

            CDataElement.WriteTag(myBuf, implicitVr, bigEndian, TagId.eGroupElement.DigitalImageFormatAcquired, dcm.DigitalImageFormatAcquired);
        }

        /// <summary>
        /// Writes group 0020 tags. Study ID and series and instance numbers are written as their
        /// string form.
        /// </summary>
        public static void Write20(CMyBuf myBuf, DicomObject dcm)
        {
            var implicitVr = dcm.implicitVr;
            var bigEndian = dcm.UseBigEndian;
            CDataElement.WriteTag(myBuf, implicitVr, bigEndian, TagId.eGroupElement.StudyInstanceUID, dcm.StudyInstanceUID);
            
            CDataElement.WriteTag(myBuf, implicitVr, bigEndian, TagId.eGroupElement.SeriesInstanceUID, dcm.SeriesInstanceUID);

            CDataElement.WriteTag(myBuf, implicitVr, bigEndian, TagId.eGroupElement.StudyID, dcm.StudyID.ToString());

            CDataElement.WriteTag(myBuf, implicitVr, bigEndian, TagId.eGroupElement.SeriesNumber, dcm.SeriesNumber.ToString());
            
            CDataElement.WriteTag(myBuf, implicitVr, bigEndian, TagId.eGroupElement.InstanceNumber, dcm.InstanceNumber.ToString());
        }

        /// <summary>
        /// Image pixel description tags are written only for the two image SOP classes, since
        /// reports and PDF payloads carry no pixel data.
        /// </summary>
        public static void Write28(CMyBuf myBuf, DicomObject dcm)
        {
            var implicitVr = dcm.implicitVr;
            var bigEndian = dcm.UseBigEndian;
            switch (dcm.SendType)
            {
                case DicomUid.eSupportedSOPClass.UltrasoundImageStorage:
                case DicomUid.eSupportedSOPClass.SecondaryCaptureImageStorage:
                    CDataElement.WriteTag(myBuf, implicitVr, bigEndian, TagId.eGroupElement.SamplesPerPixel, dcm.SamplesPerPixel);
                    CDataElement.WriteTag(myBuf, implicitVr, bigEndian, TagId.eGroupElement.PhotometricInterpretation, dcm.PhotometricInterpretation);
                    CDataElement.WriteTag(myBuf, implicitVr, bigEndian, TagId.eGroupElement.PlanarConfiguration, dcm.PlanarConfiguration);

                    CDataElement.WriteTag(myBuf, implicitVr, bigEndian, TagId.eGroupElement.Rows, dcm.Rows);

                    CDataElement.WriteTag(myBuf, implicitVr, bigEndian, TagId.eGroupElement.Cols, dcm.Columns);
                    
                    CDataElement.WriteTag(myBuf, implicitVr, bigEndian, TagId.eGroupElement.BitsAllocated, dcm.BitsAllocated);

                    CDataElement.WriteTag(myBuf, implicitVr, bigEndian, TagId.eGroupElement.BitsStored, dcm.BitsStored);
                    
                    CDataElement.WriteTag(myBuf, implicitVr, bigEndian, TagId.eGroupElement.HighBit, dcm.HighBit);
                    CDataElement.WriteTag(myBuf, implicitVr, bigEndian, TagId.eGroupElement.PixelRepresentation, dcm.PixelRepresentation);
                    break;
            }
            // Burned-in annotation is written as YES for every SOP class.
            CDataElement.WriteTag(myBuf, implicitVr, bigEndian, TagId.eGroupElement.BurnedInAnnotation, "YES");
        }

        /// <summary>
        /// Writes group 0032, the last common group before the payload.
        /// </summary>
        public static void Write32(CMyBuf myBuf, DicomObject dcm)
        {
            var implicitVr = dcm.implicitVr;
            var bigEndian = dcm.UseBigEndian;
            CDataElement.WriteTag(myBuf, implicitVr, bigEndian, TagId.eGroupElement.StudyComments, dcm.StudyComments);
        }
    }
}
