/*
 * Builds an association request PDU for sending. The caller sets the AE titles with init and adds
 * sub-items, then calls the inherited build, which writes the fixed fields below between the
 * header and the sub-items.
 */
using drabetia.share.dicom.PDUItems;
using drabetia.share.utils;

namespace drabetia.share.dicom
{
    public class AssocReqPdu : PDUObject
    {
        public AssocReqPdu() :
            base(PDUType.ASSOC_REQUEST)
        {
        }

        public ushort ProtocolVersion = 0x01;
        public string CallingAE = "";
        public string CalledAE = "";

        public void init(string calledAe, string callingAe)
        {
            CalledAE = calledAe;
            CallingAE = callingAe;
        }

        /// <summary>
        /// All three adders share one list, and buildDataSubItems writes that list in insertion
        /// order, so the order of these calls sets the order of the sub-items in the output.
        /// </summary>
        public void AddApplicationContext(PDUApplicationContext applicationContext)
        {
            subItems.Add(applicationContext);
        }

        public void AddPresentationContext(PresentationContextRQ presentationContext)
        {
            subItems.Add(presentationContext);
        }

        public void AddUserInfo(UserInfo userInfo)
        {
            subItems.Add(userInfo);
        }

        /// <summary>
        /// Writes two 2-byte fields, the two titles space-padded to 16 characters and 32 zero
        /// characters: 2 + 2 + 16 + 16 + 32 = 68 bytes when each character is written as one byte.
        /// </summary>
        protected override void buildDataItems(CMyBuf myBuf)
        {
            CDicomHelper.WriteInt2(myBuf, ProtocolVersion, true);
            CDicomHelper.WriteInt2(myBuf, 0, true);
            myBuf.WriteString(CalledAE.PadRight(16, ' '));
            myBuf.WriteString(CallingAE.PadRight(16, ' '));
            myBuf.WriteString(new string('\0', 32));
        }

        public override void DumpLogInfoBody()
        {
            base.DumpLogInfoBody();
            CLogger.Log.Debug("    ProtocolVersion: {0}", ProtocolVersion);
            CLogger.Log.Debug("    CallingAE: {0}", CallingAE);
            CLogger.Log.Debug("    CalledAE: {0}", CalledAE);
        }
    }
}
