/*
 * Maps a received PDU type to an empty object of the matching class, ready for parsing. Any type
 * without a case, including the request types, returns null, so callers must check the result
 * before calling Parse.
 */
namespace drabetia.share.dicom
{
    public class PDUFactory
    {
        public static PDUObject PDUFactoryGetInstance(PDUType pduType)
        {
            switch (pduType)
            {
                case PDUType.ASSOC_RESPONSE:
                    return new AssocRespPduObject();
                case PDUType.ASSOC_REJ:
                    return new AssocRejPduObject();
                case PDUType.DATA:
                    return new DataPduObject();
                case PDUType.RELEASE_RESPONSE:
                    return new ReleaseResObject();
                case PDUType.ABORT:
                    return new AbortPduObject();
                default:
                    return null;
            }
        }
    }
}
