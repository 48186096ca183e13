/*
 * Decodes an association accept PDU and answers queries about its sub-items. Parse reads the fixed
 * fields and hands the rest to the shared sub-item parser, which fills subItems.
 * ApplicationContext, GetPresentationContext, GetMaximumLength and
 * ParseTransferSyntaxFromPresentationContext then search that list, so they give empty results
 * until Parse has run.
 */
using drabetia.share.dicom.PDUItems;
using drabetia.share.utils;

namespace drabetia.share.dicom
{
    public class AssocRespPduObject : PDUObject
    {
        public AssocRespPduObject() :
            base(PDUType.ASSOC_RESPONSE)
        { }

        public ushort ProtocolVersion;

        /// <summary>
        /// Parse fills these from the raw 16 bytes decoded as UTF-8, so any padding spaces stay in
        /// the string.
        /// </summary>
        public string CallingAE = "";
        public string CalledAE = "";

        public string ApplicationContext
        {
            get
            {
                PDUItem pi = GetSubItem(PDUItemType.APPLICATION_CONTEXT);
                if (pi != null)
                {
                    return ((PDUApplicationContext)pi).applicationContext;
                }
                else
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// Returns the first accepted context whose ID equals n, or null when none matches.
        /// </summary>
        public PresentationContextAC GetPresentationContext(byte n)
        {
            foreach (var pi in subItems)
            {
                if (pi.itemType == PDUItemType.PRESENTATION_CONTEXT_AC)
                {
                    PresentationContextAC pc = pi as PresentationContextAC;
                    if (pc.presentationContextID == n)
                    {
                        return pc;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Looks two levels down: the first user-information item, then its first maximum-length
        /// sub-item. Returns null if either is missing or if the item found is not a MaximumLength.
        /// </summary>
        public MaximumLength GetMaximumLength()
        {
            PDUItem pi = GetSubItem(PDUItemType.USER_INFORMATION);
            if (pi != null)
            {
                pi = pi.GetSubItem(PDUItemType.MAXIMUM_LENGTH);
            }

            return pi as MaximumLength;
        }

        /// <summary>
        /// Returns false only when the context or its syntax list is missing; an empty list still
        /// returns true with both outputs empty. Each match overwrites the one before, so the last
        /// syntax in each group wins. For example, a list with a UID from the first case group
        /// followed by one from the second sets vrEndian to the first and jpeg to the second.
        /// </summary>
        public bool ParseTransferSyntaxFromPresentationContext(byte n, out string vrEndian, out string jpeg)
        {
            vrEndian = "";
            jpeg = "";
            PresentationContextAC pc = GetPresentationContext(n);
            if(pc == null)
            {
                return false;
            }
            else
            {
                string[] transferSyntaxArray = pc.GetAllTransferSyntax();
                if(transferSyntaxArray == null)
                {
                    return false;
                }
                else
                {
                    foreach(string s in transferSyntaxArray)
                    {
                        switch(s)
                        {
                            case "1.2.840.10008.1.2":
                            case "1.2.840.10008.1.2.1":
                            case "1.2.840.10008.1.2.2":
                            case "1.2.840.10008.1.2.1.99":
                                vrEndian = s;
                                break;
                            case "1.2.840.10008.1.2.4.91":
                            case "1.2.840.10008.1.2.4.50":
                            case "1.2.840.10008.1.2.4.57":
                                jpeg = s;
                                break;
                            // A syntax outside both groups is still stored in jpeg, besides being
                            // logged.
                            default:
                                jpeg = s;
                                CLogger.Log.Debug(string.Format("Unhandled Presentation Context: {0}", s));
                            break;
                        }
                    }
                    return true;
                }
            }
        }

        /// <summary>
        /// The version is at offset 0, two bytes are skipped, the called AE is at 4 and the calling
        /// AE at 20, then 32 reserved bytes follow, so sub-items start at 68 and run to the end of
        /// the buffer.
        /// </summary>
        protected override void Parse(byte[] buffer)
        {
            int offset = 0;
            try
            {
                ProtocolVersion = CDicomHelper.BytesToUInt16(buffer, offset, true);
                offset += 2;
                offset += 2;
                CalledAE = System.Text.Encoding.UTF8.GetString(buffer, offset, 16);
                offset += 16;
                CallingAE = System.Text.Encoding.UTF8.GetString(buffer, offset, 16);
                offset += 16;
                offset += 32; //Skip reserved       

                ParseSubItems(buffer, offset, buffer.Length - offset);
            }
            catch (System.IndexOutOfRangeException e)
            {
                drabetia.share.utils.CLogger.Log.Error("Incomplete Associate Response PDU - Unable to Fully Parse");
                throw e;
            }
        }
        public override void DumpLogInfoBody()
        {
            base.DumpLogInfoBody();
            drabetia.share.utils.CLogger.Log.Debug("A-Associate-AC PDU:");
            drabetia.share.utils.CLogger.Log.Debug("    ProtocolVersion: " + ProtocolVersion.ToString());
            drabetia.share.utils.CLogger.Log.Debug("    CallingAE: " + CallingAE);
            drabetia.share.utils.CLogger.Log.Debug("    CalledAE: " + CalledAE);
        }
    }
}
