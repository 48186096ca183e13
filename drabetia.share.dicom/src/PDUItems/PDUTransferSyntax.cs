/*
 * Wraps one transfer-syntax UID as a string item tagged TRANSFER_SYNTAX. The property is an alias
 * for the inherited _data, which PDUItemString encodes to UTF-8 on build and decodes on parse.
 */
namespace drabetia.share.dicom.PDUItems
{
    /// <summary>
    /// DICOM Transfer Syntax
    /// </summary>
    public class PDUTransferSyntax : PDUItemString
    {
        public PDUTransferSyntax()
            : base(PDUItemType.TRANSFER_SYNTAX)
        {
        } //end constructor

        //-------------------------------------
        public PDUTransferSyntax(string transferSyntax)
            : this()
        {
            this.transferSyntax = transferSyntax;
        }
        //-------------------------------------
        public string transferSyntax
        {
            get { return _data; }
            set { _data = value; }
        }
    } //end class PDUTransferSyntax
} //end namespace drabetia.share.dicom.PDUItems
