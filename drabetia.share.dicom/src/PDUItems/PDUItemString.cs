/*
 * Stores an item body as a string, encoded to UTF-8 after the PDUItem header on build and decoded
 * from exactly size bytes on parse.
 */
using System.Text;
using drabetia.share.utils;

namespace drabetia.share.dicom.PDUItems
{
    /// <summary>
    /// generic class that wraps a string
    /// </summary>
    public class PDUItemString : PDUItem
    {
        protected string _data;

        public PDUItemString(PDUItemType itemType)
            : base(itemType)
        {
        } //end constructor

        public PDUItemString(PDUItemType itemType, string data)
            : this(itemType)
        {
            _data = data;
        }

        //--------------------
        protected override void buildDataItems(CMyBuf myBuf)
        {
            // _data must be set before building, because Encoding.GetBytes throws
            // ArgumentNullException for a null string.
            myBuf.Write(System.Text.Encoding.UTF8.GetBytes(_data));
        }

        //--------------------
        public override void parseData(byte[] data, int offset, int size)
        {
            // Out-of-range input leaves _data as it was, and size 0 yields an empty string.
            if (data == null || offset < 0 || size < 0 || offset > data.Length || size > data.Length - offset)
                return;

            _data = System.Text.Encoding.UTF8.GetString(data, offset, size);
        }

        //--------------------
        public override string DumpDataString()
        {
            return _data ;
        }
    } //end class pduStringItem
} //end namespace drabetia.share.dicom.PDUItems
