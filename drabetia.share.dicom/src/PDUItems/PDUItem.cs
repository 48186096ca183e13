using System;
using System.Collections.Generic;
using System.Linq;
using drabetia.share.utils;

namespace drabetia.share.dicom.PDUItems
{
	/// <summary>
	/// base class of a general dicom pdu item 
	/// </summary>
	public class PDUItem
	{
		//----------------------------
		public PDUItem()
			: this(PDUItemType.DEFAULT_PDU_ITEM)
		{
		} //end constructor

		//----------------------------
		public List<PDUItem> subItems = new List<PDUItem>();

		//----------------------------
		public PDUItem(PDUItemType itemType)
		{
			this.itemType = itemType;
		} //end constructor

		//----------------------------
		PDUItemType _itemType;
		public PDUItemType itemType 
		{
			get { return _itemType; } 
			private set { _itemType = value; }
		}

		//----------------------------
		public PDUItem GetSubItem(PDUItemType itemType )
		{
			foreach (PDUItem item in subItems )
				if (item.itemType == itemType)
					return item;
			return null;
		}

		//----------------------------
		public CMyBuf buildDataBytes()
		{
			// Returns a fresh buffer that holds only this item and its subitems.
			CMyBuf mb = new CMyBuf();
			buildData(mb);
			return mb;
		}

		//----------------------------
		public void buildData(CMyBuf myBuf )
		{
			//data needs to be in big-endian format
			buildDataStart(myBuf);	//item header pdu type, magic byte sequence and length
			buildDataItems(myBuf);	//pdu data
			buildDataSubItems(myBuf); //subItems
			buildDataEnd(myBuf);	//finish out any footers
		}

		//we need to track the start frame in case we move it within the 
		//huge memory stream
		protected long _startFrame;

		//----------------------------
		protected void buildDataStart(CMyBuf myBuf)
		{
			//item type
			myBuf.Write(new byte[] { (byte)this.itemType }); //write one byte

			//magic 0x00
			myBuf.Write(new byte[] { 0x00 }); //write one byte

			//Length
			_startFrame = myBuf.Position;
			// This is a placeholder that buildDataEnd overwrites once the item's full size is
			// known.
			CDicomHelper.WriteInt2(myBuf, 0, true); //write 2 reserved bytes for length 
		}

        //--------------------------------
        protected virtual void buildDataItems(CMyBuf myBuf)
        {
        }

		//----------------------------
		protected void buildDataSubItems(CMyBuf myBuf)
		{
			//add variable subitems if any
			if ( subItems != null && subItems.Count > 0 )
				foreach(var item in subItems)
					item.buildData(myBuf);
		}

		//----------------------------
		protected void buildDataEnd(CMyBuf myBuf)
		{
			// Back-fills the two-byte length at _startFrame. It has to run after the subitems,
			// because the length covers them too.
			CDicomHelper.WriteHeaderLen(myBuf, _startFrame, 2);
		}

		//--------------------------------
		public virtual void parseData(byte[] data, int offset, int size)
		{ } //do nothing in base parser

		//----------------------------
		public void ParseSubItems(byte[] data, int offset, int size)
		{
			ParseSubItems(subItems, data, offset, size);
		}

		//----------------------------
		public static void ParseSubItems(List<PDUItem> subItems, byte[] data, int offset, int size)
		{
			if (data == null || offset < 0 || size <= 0)
				return;

			//offset here is the original subitem start
			int temp = (int)Math.Min((long)offset + size, data.Length);

			//each subitem needs at least its 4 header bytes
			while (offset <= temp - 4)
			{
				//create a subitem
				PDUItem item = PDUItemFactory.GetInstance((PDUItemType)data[offset]);

				//set offset to length position
				offset += 2;

				//get length of the data block
				ushort len = CDicomHelper.BytesToUInt16(data, offset, true);

				//set offset to data position
				offset += 2;

				//the data block has to fit inside the parent item
				if (len > temp - offset)
					break;

				//parse the current subitem
				item.parseData(data, offset, len);

				//add the subitem to the subitem list
				subItems.Add(item);

				//next data block ( add the length of the subitem to the 
				//offset to account for the control bytes
				offset += len;
			}
		}

		//----------------------------
		public void DumpLogInfo(int indentLevel)
		{
			DumpLogInfoBody(indentLevel);
			DumpLogInfoSubI(indentLevel);
		}

		//----------------------------
		public virtual void DumpLogInfoBody(int indentLevel)
		{
			string indent = buildIndent(indentLevel);
			CLogger.Log.Debug("{0}PDUItem: {1}", indent, this.GetType());
			CLogger.Log.Debug("{0}    Item Type: {1}", indent, itemType);
			CLogger.Log.Debug("{0}    Data : {1}", indent, DumpDataString());
		}

		//----------------------------
		public virtual void DumpLogInfoSubI(int indentLevel)
		{
			indentLevel += 1;
			string indent = buildIndent(indentLevel);

			if (subItems.Count > 0)
			{
				CLogger.Log.Debug("{0}SubItems: (Count={1})", indent, subItems.Count);
				foreach (var item in subItems)
					item.DumpLogInfo(indentLevel);
				CLogger.Log.Debug("{0}End SubItems", indent);
			}
		}

		//----------------------------
		public virtual string DumpDataString()
		{
			return "";
		}

		//----------------------------
		protected string buildIndent(int indentLevel)
		{
			//for each level of the indent, we add 4 spaces to the beginning of the string
			return new String(' ', indentLevel * 4);
		}

	} //end class PDUItem
} //end namespace drabetia.share.dicom.PDUItems
