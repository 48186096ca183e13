/*
 * Decodes a rejection PDU body into result, source and reason bytes and logs them at error level
 * with readable labels. Parse fills the fields from fixed positions, and DumpLogInfoBody must run
 * after it because it only reads those fields. The reason byte has no meaning by itself: the same
 * number gets a different label depending on the source byte, so the log routine picks a reason
 * table for each source.
 */
using drabetia.share.dicom.PDUItems;
using drabetia.share.utils;

namespace drabetia.share.dicom
{
    public class AssocRejPduObject : PDUObject
    {
        public AssocRejPduObject() :
            base(PDUType.ASSOC_REJ)
        { }

        public byte Result;
        public byte Source;
        public byte Reason;


        /// <summary>
        /// Uses the same layout as the abort body: bytes 1 to 3 become Result, Source and Reason,
        /// byte 0 is skipped, and fewer than four bytes throws IndexOutOfRangeException.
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
            CLogger.Log.Error("A-Associate-RJ PDU:");

            // Only 0x01 and 0x02 have labels; any other result still prints its number, followed
            // by "not given".
            switch (Result)
            {
                case 0x01:
                    {
                        CLogger.Log.Error("    Result: " + Result.ToString() + " (rejected-permanent)");
                        break;
                    }
                case 0x02:
                    {
                        CLogger.Log.Error("    Result: " + Result.ToString() + " (rejected-transient)");
                        break;
                    }
                default:
                    {
                        CLogger.Log.Error("    Result: " + Result.ToString() + " (not given)");
                        break;
                    }
            }
            // Each source case has its own reason table. For example Source 1 with Reason 7 prints
            // "called-AE-title-not-recognized", while Source 2 with Reason 7 has no case in its
            // table and prints "no reason given".
            switch (Source)
            {
                case 0x01:
                    CLogger.Log.Error("    Source: " + Source.ToString() + " (DICOM UL service-user)");
                    switch (Reason)
                    {
                        case 0x01:
                            CLogger.Log.Error("    Reason: " + Reason.ToString() + " (no-reason-given)");
                            break;
                        case 0x02:
                            CLogger.Log.Error("    Reason: " + Reason.ToString() + " (application-context-name-not-supported)");
                            break;
                        case 0x03:
                            CLogger.Log.Error("    Reason: " + Reason.ToString() + " (calling-AE-title-not-recognized)");
                            break;
                        case 0x07:
                            CLogger.Log.Error("    Reason: " + Reason.ToString() + " (called-AE-title-not-recognized)");
                            break;
                        default:
                            CLogger.Log.Error("    Reason: " + Reason.ToString() + " (no reason given)");
                            break;
                    }
                    break;

                case 0x02:
                    CLogger.Log.Error("    Source: " + Source.ToString() + " (DICOM UL service-provider(ACSE related function))");
                    switch (Reason)
                    {
                        case 0x01:
                            CLogger.Log.Error("    Reason: " + Reason.ToString() + " (no-reason-given)");
                            break;
                        case 0x02:
                            CLogger.Log.Error("    Reason: " + Reason.ToString() + " (protocol-version-not-supported)");
                            break;
                        default:
                            CLogger.Log.Error("    Reason: " + Reason.ToString() + " (no reason given)");
                            break;
                    }
                    break;

                // Under this source, reason numbers 1 and 2 mean congestion and local limit, not
                // the service-user meanings above.
                case 0x03:
                    CLogger.Log.Error("    Source: " + Source.ToString() + " (DICOM UL service-provider(Presentation related function))");
                    switch (Reason)
                    {
                        case 0x01:
                            CLogger.Log.Error("    Reason: " + Reason.ToString() + " (temporary-congestion)");
                            break;
                        case 0x02:
                            CLogger.Log.Error("    Reason: " + Reason.ToString() + " (local-limit-exceeded)");
                            break;
                        default:
                            CLogger.Log.Error("    Reason: " + Reason.ToString() + " (no reason given)");
                            break;
                    }
                    break;

                // With an unknown source no reason table applies, so the reason is printed only as
                // a number with a fixed note.
                default:
                    CLogger.Log.Error("    Source: " + Source.ToString() + " (no source given)");
                    CLogger.Log.Error("    Reason: " + Reason.ToString() + " (No Reason Definition due to no source given)");
                    break;
            }
        }
    }
}
