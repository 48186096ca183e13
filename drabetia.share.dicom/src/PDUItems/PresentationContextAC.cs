using System.Collections.Generic;
using System.Linq;
using drabetia.share.utils;

namespace drabetia.share.dicom.PDUItems
{
	/// <summary>
	/// wraps the accept/reject response for a presentation context
	/// </summary>
	public class PresentationContextAC : PDUItem
	{
		//----------------------------
		public enum ResultReason
		{
			Acceptance = 0,
			ACCEPTANCE = Acceptance,
			User_Rejection = 1,
			No_Reason = 2,
			Abstract_Syntax_Not_Supported = 3,
			Transfer_Syntaxes_Not_Supported = 4
		}

		//----------------------------
		public PresentationContextAC()
			: base(PDUItemType.PRESENTATION_CONTEXT_AC)
		{
		} //end constructor

		//----------------------------
		public byte presentationContextID;
		/// <summary>
		/// The raw byte is cast without a check, so values above 4 are stored as unnamed enum
		/// values.
		/// </summary>
		public PresentationContextAC.ResultReason result_reason;
		
		//----------------------------
		public string GetFirstAbstractSyntax()
		{
			foreach (var item in subItems)
				if (item.itemType == PDUItemType.ABSTRACT_SYNTAX)
					return item.DumpDataString();
			// Returns an empty string instead of null when no item matches.
			return "";
		}

		//----------------------------
		public string GetFirstTransferSyntax()
		{
			foreach (var item in subItems)
				if (item.itemType == PDUItemType.TRANSFER_SYNTAX)
					return item.DumpDataString();
			return "";
		}

		//----------------------------
		public string[] GetAllTransferSyntax()
		{
			List<string> list = new List<string>();
			foreach (var item in subItems)
				if (item.itemType == PDUItemType.TRANSFER_SYNTAX)
					list.Add(item.DumpDataString());
			return list.ToArray();
		}

		//----------------------------
		public override void parseData(byte[] data, int offset, int size)
		{
			// Needs at least the four control bytes: the ID, a reserved byte, the result, and
			// another reserved byte.
			if (data == null || offset < 0 || size < 4 || offset > data.Length || size > data.Length - offset)
				return;

			//presentation context id nybble
			presentationContextID = data[offset];

			offset += 2; //skip magic number and id

			//result_reason nybble
			result_reason = (PresentationContextAC.ResultReason)data[offset];

			offset += 2; //skip magic number and reason

			//the rest of the item after the 4 control bytes holds the subitems
			ParseSubItems(data, offset, size - 4);
		}

		//----------------------------
		public override void DumpLogInfoBody(int indentLevel)
		{
			base.DumpLogInfoBody(indentLevel);

			string indent = buildIndent(indentLevel);

			//print accept header data
			CLogger.Log.Info(indent + "    PresentationContextId: " + presentationContextID);
			CLogger.Log.Info(indent + "    Result / Reason: " + result_reason.ToString());
		}
	} //end class PresentationContext
} //end namespace drabetia.share.dicom.PDUItems
