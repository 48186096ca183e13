/*
 * Base for all PDUs: holds the type byte and a list of sub-items, writes the common header and the
 * sub-items when building, and routes parsing and logging to subclass overrides. Building runs
 * buildDataStart, buildDataItems, buildDataSubItems and buildDataEnd in that order. The start step
 * stores the position of the length field in _startFrame and the end step patches that field, so
 * both must run on the same object and buffer.
 */
using drabetia.share.dicom.PDUItems;
using drabetia.share.utils;
using System.Collections.Generic;

namespace drabetia.share.dicom
{
    public abstract class PDUObject
    {
        private PDUType _pduType;
        /// <summary>
        /// Buffer position of the 4-byte length placeholder; buildDataStart sets it and
        /// buildDataEnd reads it.
        /// </summary>
        protected long _startFrame;


        public PDUObject(PDUType pduType) { this.pduType = pduType; }

        public PDUType pduType
        {
            get
            {
                return _pduType;
            }

            private set
            {
                _pduType = value;
            }
        }
        public List<drabetia.share.dicom.PDUItems.PDUItem> subItems = new List<PDUItem>();

        public PDUItem GetSubItem(PDUItemType itemType)
        {
            foreach (PDUItem subitem in subItems)
            {
                if (subitem.itemType == itemType)
                {
                    return subitem;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns a new buffer that holds the complete PDU.
        /// </summary>
        public CMyBuf buildDataBytes()
        {
            CMyBuf myBuf = new CMyBuf();
            buildData(myBuf);
            return myBuf;
        }

        public void buildData(CMyBuf myBuf)
        {
            buildDataStart(myBuf);
            buildDataItems(myBuf);
            buildDataSubItems(myBuf);
            buildDataEnd(myBuf);
        }

        public void buildDataStart(CMyBuf myBuf)
        {
            myBuf.Write(new byte[] { (byte)pduType });            //                0
            myBuf.Write(new byte[] { 0x00 });                    //                1
                                                                 //4-bytes save for length of tag
            _startFrame = myBuf.Position;
            CDicomHelper.WriteInt4(myBuf, 0, true);
        }

        protected virtual void buildDataItems(CMyBuf myBuf)
        {          
        }

        protected void buildDataSubItems(CMyBuf myBuf)
        {
            if (subItems == null || subItems.Count <= 0)
            {
                return;
            }
            foreach (PDUItem item in subItems)
            {
                item.buildData(myBuf);
            }
        }

        public void buildDataEnd(CMyBuf myBuf)
        {
            // Passes the saved placeholder position back to WriteHeaderLen so the length field can
            // be filled.
            CDicomHelper.WriteHeaderLen(myBuf, _startFrame, 4);
        }

        /// <summary>
        /// Only DataPduObject uses the encoding flags; this default drops them and calls the
        /// one-argument Parse, which does nothing unless overridden.
        /// </summary>
        public virtual void Parse(byte[] buffer, bool implicitVr, bool bigEndian)
        {
            Parse(buffer);
        }

        protected virtual void Parse(byte[] buffer)
        {
        }

        protected void ParseSubItems(byte[] data, int offset, int size)
        {
            PDUItem.ParseSubItems(subItems, data, offset, size);
        }

        public void DumpLogInfo()
        {
            DumpLogInfoBody();
            DumpLogInfoSubItems();
        }

        public virtual void DumpLogInfoBody()
        {
            CLogger.Log.Debug("PDUObject: {0}", this.GetType());
            CLogger.Log.Debug("    Object Type: {0}", pduType);
        }

        /// <summary>
        /// Logs each sub-item at indent level 1 (four spaces); nothing is logged when the list is
        /// empty.
        /// </summary>
        public virtual void DumpLogInfoSubItems()
        {
            int indentLevel = 1;
            string indent = buildIndent(indentLevel);

            if (subItems.Count > 0)
            {
                CLogger.Log.Debug("{0}SubItems: (Count={1})", indent, subItems.Count);
                foreach (PDUItem item in subItems)
                {
                    item.DumpLogInfo(indentLevel);
                }
                CLogger.Log.Debug("{0}End SubItems", indent);
            }
        }
        protected string buildIndent(int indentLevel)
        {
            return new string(' ', indentLevel * 4);
        }
    }
}
