/*
 * Builds a release request whose body is four zero bytes, written between the header and the
 * backpatched length.
 */
using drabetia.share.utils;

namespace drabetia.share.dicom
{
    public class ReleaseReqObject : PDUObject
    {
        public ReleaseReqObject() :
            base(PDUType.RELEASE_REQUEST)
        { }
        protected override void buildDataItems(CMyBuf myBuf)
        {
            CDicomHelper.WriteInt4(myBuf, 0, true);
        }
    }
}
