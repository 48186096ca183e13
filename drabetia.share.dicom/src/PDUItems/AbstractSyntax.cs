/*
 * Carries one abstract-syntax UID string as an item tagged ABSTRACT_SYNTAX. The property just
 * reads and writes the inherited _data, so PDUItemString builds it as UTF-8 bytes and parsing
 * fills it again.
 */
namespace drabetia.share.dicom.PDUItems
{
    /// <summary>
    /// DICOM Abstract Syntax
    /// </summary>
    public class AbstractSyntax : PDUItemString
    {
        public AbstractSyntax()
            : base(PDUItemType.ABSTRACT_SYNTAX)
        {
        } //end constructor

        //--------------------------------------------
        public AbstractSyntax(string abstractSyntax)
            : this()
        {
            this.abstractSyntax = abstractSyntax;
        }

        //--------------------------------------------
        public string abstractSyntax
        {
            get { return _data; }
            set { _data = value; }
        }
    } //end class AbstractSyntax
} //end namespace drabetia.share.dicom.PDUItems
