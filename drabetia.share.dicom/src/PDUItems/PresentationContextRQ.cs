using drabetia.share.utils;

namespace drabetia.share.dicom.PDUItems
{
	/// <summary>
	/// Presentation Context Request - describes the abstract and transfer syntax our connection is going to use
	/// </summary>
	public class PresentationContextRQ : PDUItem
	{
		/// <summary>
		/// This is the offset of the first subitem: four header bytes plus four control bytes.
		/// </summary>
		public const int VARIABLE_DATA_START = 8;

		public byte presentationContextID;

        public PresentationContextRQ()
			: base(PDUItemType.PRESENTATION_CONTEXT_RQ)
		{
			// The default ID is 1; the overloads replace it.
			presentationContextID = 1;
		} //end constructor

		//-----------------------------------
		public PresentationContextRQ(byte presentationContextID, AbstractSyntax abstractSyntax)
			: this()
		{
			this.presentationContextID = presentationContextID;

			if (abstractSyntax != null)
				subItems.Add(abstractSyntax);
		}

		//-----------------------------------
		public PresentationContextRQ(byte presentationContextID, AbstractSyntax abstractSyntax, CTransferSyntaxRec[] transferSyntaxs)
			: this()
		{
			this.presentationContextID = presentationContextID;

			if (abstractSyntax != null)
				subItems.Add(abstractSyntax);

			buildTransferSyntax(transferSyntaxs);
		}

		//-----------------------------------
		public void buildTransferSyntax(CTransferSyntaxRec[] transferSyntaxs)
		{
			// Disabled entries are skipped; an empty, null or all-disabled list still sends
			// exactly one transfer syntax.
			bool enabled = false;
			//transfer Syntaxes
			if (transferSyntaxs != null)
			{
				foreach (var t in transferSyntaxs)
				{
					if (t.Enabled)
					{
						enabled = true;
						subItems.Add(new PDUTransferSyntax(t.UID));
					}
				}
			}

			//if we dont have an enabled transfer syntax, fall back to explicit VR little endian
			if (!enabled)
				subItems.Add(new PDUTransferSyntax("1.2.840.10008.1.2.1"));
		}

		//-----------------------------------
		public void buildDefaultMWL(byte presentationContextID, CTransferSyntaxRec[] transferSyntaxs)
		{
			this.presentationContextID = presentationContextID;

			//first do abstract syntax
			subItems.Add(new AbstractSyntax("1.2.840.10008.5.1.4.31"));

			//do supported transfer syntaxes
			buildTransferSyntax(transferSyntaxs);
		}

		//-----------------------------------
		protected override void buildDataItems(CMyBuf myBuf)
		{
			//byte 4 - presentation context id
			myBuf.Write(new byte[] { presentationContextID });

			//byte 5 - reserved magic 0x00
			myBuf.Write(new byte[] { 0x00 });

			//byte 6 - presentation result/reason (acceptance default)
			myBuf.Write(new byte[] { 0x00 });

			//byte 7 - reserved magic 0x00
			myBuf.Write(new byte[] { 0x00 });
		}

		//-----------------------------------
		public override void parseData(byte[] data, int offset, int size)
		{
			if (data == null || offset < 0 || size < 4 || offset > data.Length || size > data.Length - offset)
				return;

			presentationContextID = data[offset];

			//skip 4 control bytes to account for ID, reason and magic bytes
			offset += 4;

			ParseSubItems(data, offset, size - 4);
		}

		//----------------------------
		public override void DumpLogInfoBody(int indentLevel)
		{
			base.DumpLogInfoBody(indentLevel);

			string indent = buildIndent(indentLevel);

			//print accept header data
			CLogger.Log.Info(indent + "    PresentationContextId: " + presentationContextID);
		}
	} //end class PresentationContextRQ
} //end namespace drabetia.share.dicom.PDUItems
