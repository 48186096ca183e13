/*
 * Decodes a release response by reading bytes 1 to 3 of its body, skipping byte 0, and logs them
 * at debug level. A body under four bytes makes Parse throw IndexOutOfRangeException.
 */
using drabetia.share.utils;

namespace drabetia.share.dicom
{
    public class ReleaseResObject : PDUObject
    {
        public ReleaseResObject() :
            base(PDUType.RELEASE_RESPONSE)
        { }

        public byte Result;
        public byte Source;
        public byte Reason;

        protected override void Parse(byte[] buffer)
        {
            Result = buffer[1];
            Source = buffer[2];
            Reason = buffer[3];
        }

        public override void DumpLogInfoBody()
        {
            base.DumpLogInfoBody();
            CLogger.Log.Debug("A-Release-RP:");
            CLogger.Log.Debug("    Result: " + Result.ToString());
            CLogger.Log.Debug("    Source: " + Source.ToString());
            CLogger.Log.Debug("    Reason: " + Reason.ToString());
        }
    }
}
