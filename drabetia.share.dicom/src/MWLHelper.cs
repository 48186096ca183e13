/*
 * Runs a modality worklist query and turns the responses into MWLRec rows. GetMWL chooses a source
 * from the server's called AE title: canned demo data, a capture file replayed through
 * CTransportDbgMWL, a request dump with no query, or a TCP connection. A real query opens an
 * association with one presentation context for MwlFind and adopts the transfer syntax the peer
 * accepted. It then writes the find request in that encoding, reads replies through
 * readFindResponse until a final or error status, and releases the association. The transport is
 * disposed in a finally block even if a step throws.
 */
using System;
using System.Collections.ObjectModel;
using drabetia.share.dicom;
using drabetia.share.dicom.PDUItems;
using drabetia.share.utils;
using System.Net.Sockets;

namespace drabetia.share.dicom
{
	public class MWLHelper
	{
		/// <summary>
		/// server and its CalledAE must be non-null, because they are read before any check. DEMO,
		/// DEBUGIN and DEBUGOUT match case-insensitively. DEBUGOUT returns null instead of a
		/// collection, so callers must handle both. Records that fail to parse are logged and
		/// dropped, so the result can hold fewer rows than the server sent.
		/// </summary>
		public static ObservableCollection<MWLRec> GetMWL(CServerDicomMwl server, MWLQueryParameters queryParams,
									string ImplementationClassUID, string ImplementationVersionName, string MWLCaptureFile)
		{
			CLogger.Log.Info("Begin MWL Query");

			if (server.CalledAE.Equals("DEMO", StringComparison.OrdinalIgnoreCase))
			{
				CLogger.Log.Info("Returning DEMO MWL Dataset");
				return createDemoMWLDataSet();
			}

			CTransport transport;
			if (server.CalledAE.Equals("DEBUGIN", StringComparison.OrdinalIgnoreCase))
			{
				string file = MWLCaptureFile;
				CLogger.Log.Info(string.Format("using debugIn MWL file: {0}", file));
				transport = new CTransportDbgMWL(file);
			}
			else if (server.CalledAE.Equals("DEBUGOUT", StringComparison.OrdinalIgnoreCase))
			{
				// CTransport not used here, but tricking out the TransferSyntax for bin debug otherwise...
				CLogger.Log.Info(string.Format("using debugOut MWL file: {0}", "MwlRequest"));
				// The dump is always encoded as explicit little endian, the same default the live
				// path falls back to.
				string transferSyntax = CTransferSyntax.LittleEndianExplicit;
				bool implicitVr = CTransferSyntax.ImplicitVr(transferSyntax);
				bool bigEndian = CTransferSyntax.UseBigEndian(transferSyntax);
				using (CMyBuf buf = createFindRequest(queryParams, implicitVr, bigEndian))
				{
					buf.Name = "MwlRequest";
					buf.DumpToTemp();
				}

				return null;
			}
			else
			{
				// Capturing is switched on only when MWLCaptureFile is non-blank, and that same
				// path is passed as the capture target.
				transport = new CTransportIP(server.ipAddress, server.ipPort, !string.IsNullOrWhiteSpace(MWLCaptureFile), MWLCaptureFile);
			}

			ObservableCollection<MWLRec> ds = new ObservableCollection<MWLRec>();
			if (null != transport)
			{
				try
				{
					AssocRespPduObject assoc = CDicomHelper.sendAssocReqPDU(transport, server, ImplementationClassUID, ImplementationVersionName, new PresentationContextRQ[] { CreatePresentationContextRQ(server) });

					// Explicit little endian is assumed when the response has no context 1, which
					// is the ID used in CreatePresentationContextRQ.
					string transferSyntax = CTransferSyntax.LittleEndianExplicit;
					PresentationContextAC pca = assoc.GetPresentationContext(1);
					if (pca != null) // null if debugIn....
					{
						if (pca.result_reason != (byte)PresentationContextAC.ResultReason.Acceptance)
						{
							CDicomHelper.DumpOnError(assoc, string.Format("Presentation Context not accepted ({0}).", pca.result_reason));
						}
						// The first transfer syntax listed in the context sets the encoding of
						// every later message on this association.
						transferSyntax = pca.GetFirstTransferSyntax();
					}

					// Only the three uncompressed syntaxes are recognised. Any other value is
					// reported through DumpOnError.
					if (transferSyntax != CTransferSyntax.LittleEndianExplicit && transferSyntax != CTransferSyntax.LittleEndianImplicit && transferSyntax != CTransferSyntax.BigEndianExplicit)
					{
						CDicomHelper.DumpOnError(assoc, string.Format("Transfer Syntax ({0}) returned not supported by this caller.", transferSyntax));
					}

					bool implicitVr = CTransferSyntax.ImplicitVr(transferSyntax);
					bool bigEndian = CTransferSyntax.UseBigEndian(transferSyntax);
					CLogger.Log.Info(string.Format("implictVr: {0}, bigEndian: {1}, transferSyntax: {2}", implicitVr, bigEndian, transferSyntax));

					// This check only logs. A syntax outside the server's enabled list is still
					// used for the query.
					if (server.TransferSyntax != null)
					{
						bool found = false;
						foreach (CTransferSyntaxRec t in server.TransferSyntax)
						{
							if (t.Enabled && transferSyntax.Equals(t.UID))
							{
								found = true;
								break;
							}
						}
						if (!found)
						{
							CLogger.Log.Error("accepted transferSyntax({0}) does not match requested list", transferSyntax);
						}
					}
					CLogger.Log.Info("Send Find Request");
					// The order matters. The request is written before readFindResponse starts
					// reading, and the release is sent only after reading stops.
					transport.Write(createFindRequest(queryParams, implicitVr, bigEndian));
					readFindResponse(transport, server, ds, implicitVr, bigEndian);
					CDicomHelper.sendRelease(transport, server);
				}
				finally
				{
					transport.Dispose();
				}
			}
			CLogger.Log.Info("MWL Query Complete");
			return ds;

		}

		/// <summary>
		/// Context ID 1 must match the ID that GetMWL reads back with GetPresentationContext(1). A
		/// null server or a null list passes null as the transfer syntaxes.
		/// </summary>
		private static PresentationContextRQ CreatePresentationContextRQ(CServerDicomMwl server)
		{
			return new PresentationContextRQ(1, new AbstractSyntax(DicomUid.MwlFind),
				(server == null || server.TransferSyntax == null ? null : server.TransferSyntax.ToArray()));
		}

		/// <summary>
		/// Builds fixed sample rows. Most are dated today and the last two are dated tomorrow. Some
		/// patients appear twice with different procedures, and the last row has a very long
		/// description.
		/// </summary>
		private static ObservableCollection<MWLRec> createDemoMWLDataSet()
		{
			ObservableCollection<MWLRec> o = new ObservableCollection<MWLRec>();

			DateTime now = DateTime.Now;

			string dateFmt = "yyyyMMdd";
			string timeFmt = "HHmm";
			string nowString = now.ToString(dateFmt);
			string tomorrowString = now.AddDays(1).ToString(dateFmt);
			string timeString = now.ToString(timeFmt);

			o.Add(new MWLRec("Doe^John", "000-000-0001", "19630629", "M", "X0-0000000001", "Dr Who", "US-Lower Art", nowString, timeString, "", ""));

			o.Add(new MWLRec("Doe^John", "000-000-0001", "19630629", "M", "X0-0000000001", "Dr Who", "US-Upper Art", nowString, timeString, "", ""));

			o.Add(new MWLRec("Roe^Jane", "000-000-0002", "19681231", "F", "X0-0000000002", "Dr Sample", "US-Lower Art", nowString, timeString, "", ""));

			o.Add(new MWLRec("Smith^Adam", "000-000-0003", "19600102", "M", "X0-0000000003", "Dr Who", "US-Lower Art", nowString, timeString, "", ""));

			o.Add(new MWLRec("Smith^Brian", "000-000-0004", "19650102", "M", "X0-0000000004", "Dr Who", "US-Lower Art", nowString, timeString, "", ""));

			o.Add(new MWLRec("Jones^Carl", "000-000-0005", "19650102", "M", "X0-0000000005", "Dr Who", "US-Lower Art", nowString, timeString, "", ""));

			o.Add(new MWLRec("Brown^David", "000-000-0006", "19700102", "M", "X0-0000000006", "Dr Who", "US-Lower Art", nowString, timeString, "", ""));

			o.Add(new MWLRec("Miller^Evan", "000-000-0007", "19620102", "M", "X0-0000000007", "Dr Who", "US-Lower Art", nowString, timeString, "", ""));

			o.Add(new MWLRec("Wilson^Frank", "000-000-0010", "19640102", "M", "X0-0000000010", "Dr Who", "US-Lower Art", nowString, timeString, "", ""));

			o.Add(new MWLRec("Taylor^George", "000-000-0009", "19380102", "M", "X0-0000000009", "Dr Who", "US-Lower Art", nowString, timeString, "", ""));

			o.Add(new MWLRec("Taylor^George", "000-000-0009", "19380102", "M", "X0-0000000009", "Dr Who", "US-Upper Art", nowString, timeString, "", ""));

			o.Add(new MWLRec("Clark^Henry", "000-000-0000", "19260101", "M", "X0-0000000000", "Dr Who", "US-Upper Art", nowString, timeString, "", ""));

			o.Add(new MWLRec("LastName^FirstName^MiddleName", "123-456-7890", "19631231", "F", "X0-0987654321", "Dr Who", "US-Lower Art", tomorrowString, timeString, "", ""));

			o.Add(new MWLRec("LastName^FirstName^MiddleName", "123-456-7890", "19631231", "F", "X0-0987654321", "Dr Who", "US-Upper Art", tomorrowString, timeString, "", ""));

			o.Add(new MWLRec("Bug^Report", "333-444-5555", "19751124", "F", "X0-32166234", "Dr Who", "US-Lower Art with a big long name to create a user reported bug if this is a long name that should force all other columns to zero width", tomorrowString, timeString, "", ""));
			return o;

		}

		/// <summary>
		/// Reads one data PDU per pass while the transport is open. Reading stops on a null read, a
		/// final status or an error status.
		/// </summary>
		private static void readFindResponse(CTransport transport, CServerDicomMwl server, ObservableCollection<MWLRec> ds, bool implicitVr, bool bigEndian)
		{
			CLogger.Log.Debug("readFindResponse implicitVr: {0}, bigEndian: {1}", implicitVr, bigEndian);
			while (transport.isOpen)
			{
				DataPduObject dpdu = CDicomHelper.ReadDataPDUObject(transport, server.TimeoutMilliSeconds, implicitVr, bigEndian);
				if (dpdu == null)
				{
					//timeout  but could allow looping on empty?
					break;
				}
				dpdu.DumpLogInfo();

				// Missing tags fall back to defaults. No DataSetType means no data set. No Status
				// counts as Success, which ends the loop.
				int DataSetType = dpdu.GetTagDataInt(TagId.eGroupElement.DataSetType, Convert.ToInt32(CDataElement.eDataSetType.DataSetMissing));
				int Status = dpdu.GetTagDataInt(TagId.eGroupElement.Status, Convert.ToInt32(CDataElement.eStatus.Success));
				// Success or OneOrMoreFailures marks the last response, and no record is taken
				// from it.
				if (Status == Convert.ToInt32(CDataElement.eStatus.Success) || Status == Convert.ToInt32(CDataElement.eStatus.OneOrMoreFailures))
				{
					break;
				}
				// Any other status must have 0xFF in its high byte for reading to continue. 0xFF00
				// passes, because 0xFF00 & 0xFF00 equals 0xFF00. 0xA700 masks to 0xA700, so it is
				// logged as an error and reading stops.
				if ((Status & 0xff00) != 0xff00)
				{
					CLogger.Log.Error("Find Response error status: {0:X}", Status);
					break;
				}
				// Only responses that carry a data set produce a record.
				if (DataSetType != Convert.ToInt32(CDataElement.eDataSetType.DataSetMissing))
				{
					string SpecificCharSet = dpdu.GetTagDataString(TagId.eGroupElement.SpecificCharSet, "");
					MWLRec d = new MWLRec();
					// An exception in any setter drops only this record, and the loop goes on with
					// the next response.
					try
					{
						d.AccessionNumber = dpdu.GetTagDataString(TagId.eGroupElement.AccessionNumber, "");
						d.SetReferringPhysiciansName(dpdu.GetTagDataString(TagId.eGroupElement.ReferringPhysiciansName, ""));
						d.SetPatientName(dpdu.GetTagDataString(TagId.eGroupElement.PatientName, ""));
						d.PatientID = dpdu.GetTagDataString(TagId.eGroupElement.PatientID, "");
						d.SetPatientDOB(dpdu.GetTagDataString(TagId.eGroupElement.PatientDOB, ""));
						d.PatientSex = dpdu.GetTagDataString(TagId.eGroupElement.PatientSex, "");
						d.Modality = dpdu.GetTagDataString(TagId.eGroupElement.Modality, "");
						d.StudyInstanceUID = dpdu.GetTagDataString(TagId.eGroupElement.StudyInstanceUID, "");
						d.RequestedProcedureDescription = dpdu.GetTagDataString(TagId.eGroupElement.RequestedProcedureDescription, "");
						d.ScheduledProcedureStepDescription = dpdu.GetTagDataString(TagId.eGroupElement.ScheduledProcedureStepDescription, "");
						d.SetSchedProcedureStepStartDateTime(dpdu.GetTagDataString(TagId.eGroupElement.SchedProcedureStepStartDate, ""), dpdu.GetTagDataString(TagId.eGroupElement.SchedProcedureStepStartTime, ""));
						d.SchedAETitle = dpdu.GetTagDataString(TagId.eGroupElement.SchedAETitle, "");
						d.ScheduledProcedureStepID = dpdu.GetTagDataString(TagId.eGroupElement.ScheduledProcedureStepID, "");
						d.RequestedProcedureID = dpdu.GetTagDataString(TagId.eGroupElement.RequestedProcedureID, "");
						// TrimProperties runs before Add, so the collection only ever holds the
						// record in its final form.
						d.TrimProperties();
						ds.Add(d);
					}
					catch (Exception ex)
					{
						CLogger.Log.Error(ex);
						CLogger.Log.Error("Dropped MWL AccessionNumber: {0}", d.AccessionNumber);
					}
				}
			}

		}

		/// <summary>
		/// Builds the request in a new CMyBuf that the caller owns and must dispose. Two 4-byte
		/// fields at headerPos and headerPos + 4 start as zeros. WriteHeaderLen overwrites them
		/// only after every tag is in the buffer, so anything written after those calls would not
		/// be counted.
		/// </summary>
		private static CMyBuf createFindRequest(MWLQueryParameters queryParams, bool implicitVr, bool bigEndian)
		{
			CMyBuf buf = new CMyBuf();
			CFind.CreateCFind(buf);
			buf.Write(new byte[] { 0x04 });
			buf.Write(new byte[] { 0x00 });

			long headerPos = buf.Position;
			CDicomHelper.WriteInt4(buf, 0u, true);
			CDicomHelper.WriteInt4(buf, 0u, true);
			buf.Write(new byte[] { 0x01 });
			buf.Write(new byte[] { 0x02 });

			// Tags with an empty value act as return keys. They match anything and ask the server
			// to fill in the value for each match.
			CDataElement.WriteTag(buf, implicitVr, bigEndian, TagId.eGroupElement.AccessionNumber, queryParams.accessionNumber, false, false);
			CDataElement.WriteTag(buf, implicitVr, bigEndian, TagId.eGroupElement.ReferringPhysiciansName, string.Empty, false, false);
			CDataElement.WriteTag(buf, implicitVr, bigEndian, TagId.eGroupElement.PatientName, queryParams.patientName, false, false);
			CDataElement.WriteTag(buf, implicitVr, bigEndian, TagId.eGroupElement.PatientID, queryParams.patientId, false, false);
			CDataElement.WriteTag(buf, implicitVr, bigEndian, TagId.eGroupElement.PatientDOB, queryParams.patientDOB, false, false);
			CDataElement.WriteTag(buf, implicitVr, bigEndian, TagId.eGroupElement.PatientSex, queryParams.patientSex, false, false);
			CDataElement.WriteTag(buf, implicitVr, bigEndian, TagId.eGroupElement.StudyInstanceUID, string.Empty, false, false);
			// When this flag is off, the tag is left out entirely, which removes both the filter
			// and the request for the value.
			if (queryParams.RequestedProcedureDescriptionOn)
			{
				CDataElement.WriteTag(buf, implicitVr, bigEndian, TagId.eGroupElement.RequestedProcedureDescription, queryParams.RequestedProcedureDescription, false, false);
			}

			// The scheduled-step keys sit inside one sequence item. The item delimiter must come
			// before the sequence delimiter.
			CDataElement.WriteHeadSequence(buf, implicitVr, bigEndian, TagId.eGroupElement.ScheduledProcedureStepSequence);
			CDataElement.WriteTag(buf, implicitVr, bigEndian, TagId.eGroupElement.Modality, queryParams.modality);
			CDataElement.WriteTag(buf, implicitVr, bigEndian, TagId.eGroupElement.SchedAETitle, queryParams.scheduledAeTitle, false, false);
			CDataElement.WriteTag(buf, implicitVr, bigEndian, TagId.eGroupElement.SchedProcedureStepStartDate, queryParams.startDate, false, false);
			CDataElement.WriteTag(buf, implicitVr, bigEndian, TagId.eGroupElement.SchedProcedureStepStartTime, string.Empty, false, false);
			CDataElement.WriteTag(buf, implicitVr, bigEndian, TagId.eGroupElement.ScheduledProcedureStepDescription, queryParams.ScheduledProcedureStepDescription, false, false);
			CDataElement.WriteTag(buf, implicitVr, bigEndian, TagId.eGroupElement.ScheduledProcedureStepID, string.Empty, false, false);
			CDataElement.WriteTag(buf, implicitVr, bigEndian, TagId.eGroupElement.RequestedProcedureID, string.Empty, false, false);
			CDataElement.WriteItemDelimiter(buf, bigEndian);
			CDataElement.WriteSequenceDelimiter(buf, bigEndian);

			CDicomHelper.WriteHeaderLen(buf, headerPos, 4);
			CDicomHelper.WriteHeaderLen(buf, headerPos + 4, 4);
			return buf;
		}
	}
}
