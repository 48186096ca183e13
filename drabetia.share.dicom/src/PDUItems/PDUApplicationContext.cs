/*
 * Holds an application-context name as a string item tagged APPLICATION_CONTEXT. The property
 * aliases the inherited _data, so the string base class writes it as UTF-8 after the header and
 * parsing fills it back in.
 */
namespace drabetia.share.dicom.PDUItems
{
    /// <summary>
    /// Application Context subitem
    /// </summary>
    public class PDUApplicationContext : PDUItemString
    {
        public PDUApplicationContext()
            : base(PDUItemType.APPLICATION_CONTEXT)
        {
        } //end constructor

        //-------------------------------------
        public PDUApplicationContext(string applicationContext)
            : this()
        {
            this.applicationContext = applicationContext;
        }

        //-------------------------------------
        public string applicationContext
        {
            get { return _data; }
            set { _data = value; }
        }
    } //end class ApplicationContext
} //end namespace drabetia.share.dicom.PDUItems
