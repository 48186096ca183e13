/*
 * Decodes the body of an abort PDU into three bytes and writes them to the error log with text
 * labels. Parse runs through the PDUObject parse entry and must come before DumpLogInfoBody, which
 * only reads the three fields Parse set. DumpLogInfoBody first lets the base class log the type
 * lines at debug level, then adds its own lines at error level.
 */
using drabetia.share.dicom.PDUItems;
using drabetia.share.utils;

namespace drabetia.share.dicom
{
    public class AbortPduObject : PDUObject
    {
        public AbortPduObject() :
            base(PDUType.ABORT)
        { }

        public byte Result;
        public byte Source;
        public byte Reason;


        /// <summary>
        /// Reads fixed positions 1, 2 and 3 and never reads byte 0; a buffer shorter than four
        /// bytes throws IndexOutOfRangeException.
        /// </summary>
        protected override void Parse(byte[] buffer)
        {
            Result = buffer[1];
            Source = buffer[2];
            Reason = buffer[3];
        }

        public override void DumpLogInfoBody()
        {
            base.DumpLogInfoBody();
            CLogger.Log.Error("A-Abort PDU:");
            CLogger.Log.Error("    Result: " + Result.ToString());
            string s;
            // Only 0x00 and 0x02 have labels; any other value, including 0x01, prints "no source
            // given".
            switch (Source)
            {
                case 0x00:
                    {
                        s = "    Source: {0} (DICOM UL service-user(initiated abort))";
                        break;
                    }
                case 0x02:
                    {
                        s = "    Source: {0} (DICOM UL service-provider(initiated abort))";
                        break;
                    }
                default:
                    {
                        s = "    Source: {0} (no source given)";
                        break;
                    }
            }
            CLogger.Log.Error(s, Source);



            // Values without a case, such as 0x03 or anything above 0x06, fall to the default
            // text; the number itself is logged in every case.
            switch (Reason)
            {
                case 0x00:
                    {
                        s = "    Reason: {0} (reason-not-specified)";
                        break;
                    }
                case 0x01:
                    {
                        s = "    Reason: {0} (unrecognized-PDU)";
                        break;
                    }
                case 0x02:
                    {
                        s = "    Reason: {0} (unexpected-PDU)";
                        break;
                    }
                case 0x04:
                    {
                        s = "    Reason: {0} (unrecognized-PDU parameter)";
                        break;
                    }
                case 0x05:
                    {
                        s = "    Reason: {0} (unexpected-PDU parameter)";
                        break;
                    }
                case 0x06:
                    {
                        s = "    Reason: {0} (invalid-PDU-parameter value)";
                        break;
                    }
                default:
                    {
                        s = "    Reason: {0} (no reason given)";
                        break;
                    }
            }
            CLogger.Log.Error(s, Reason);
        }

    }
}
