/*
 * Stores one unsigned 32-bit value as an item body. It is written as four big-endian bytes after
 * the header that PDUItem writes, and read back from the first four bytes of a parsed body.
 */
using drabetia.share.utils;

namespace drabetia.share.dicom.PDUItems
{
    /// <summary>
    /// generic class that wraps a 4 byte int
    /// </summary>
    public class PDUItemInt4 : PDUItem
    {
        protected uint _data;

        public PDUItemInt4(PDUItemType itemType)
            : base(itemType)
        {
        } //end constructor

        public PDUItemInt4(PDUItemType itemType, uint data)
            : this(itemType)
        {
            _data = data;
        }

        //--------------------
        protected override void buildDataItems(CMyBuf myBuf)
        {
            myBuf.Write(CDicomHelper.IntToBytes4(_data, true)); //write 4 bytes
        }

        //--------------------
        public override void parseData(byte[] data, int offset, int size)
        {
            // Bodies shorter than four bytes, or that would run past the array, leave _data
            // unchanged; for example, offset 10 in a 13-byte array fails because 10 > 9. Bytes
            // after the first four are ignored.
            if (data == null || offset < 0 || size < 4 || offset > data.Length - 4)
                return;

            _data = CDicomHelper.BytesToUInt32(data, offset, true);
        }

        //--------------------
        public override string DumpDataString()
        {
            return _data.ToString();
        }
    } //end class pduItem
} //end namespace drabetia.share.dicom.PDUItems
