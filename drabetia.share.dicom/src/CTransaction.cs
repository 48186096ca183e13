/*
 * Holds the inputs and progress counters for one DICOM transfer. The caller sets the counters,
 * InitStatus zeroes them, and the two percent properties derive from them. ReportProgress and
 * CancellationPending are overridable hooks that by default do nothing and never report
 * cancellation.
 */
using System;
using drabetia.share.utils;

namespace drabetia.share.dicom
{
    public class CTransaction
    {
        //for dicomecho .exe
        public CTransaction(string ImplementationClassUID, string ImplementationVersionName, string Manufacturer, CBaseDir baseDir, string PathDicomEcho)
        {
            // Only these five inputs are set here; server, dcmObj, transport and FilePath stay
            // null until they are assigned.
            this.ImplementationClassUID = ImplementationClassUID;
            this.ImplementationVersionName = ImplementationVersionName;
            this.Manufacturer = Manufacturer;
            this.baseDir = baseDir;
            this.PathDicomEcho = PathDicomEcho;
        }

        //inputs
        public CBaseDir baseDir { get; set; }              //used for everything
        public String FilePath { get; set; }
        public String PathDicomEcho { get; set; }
        public CServerDicomMwl server { get; set; }
        public DicomObject dcmObj { get; set; }
        public CTransport transport { get; set; }
        public String ImplementationClassUID { get; set; }
        public String ImplementationVersionName { get; set; }
        public String Manufacturer { get; set; }

        //outputs
        public long Status_TotalPages { get; set; }
        public long Status_TotalPagesSent { get; set; }
        public long Status_TotalBytes { get; set; }
        public long Status_TotalBytesSent { get; set; }

        public static double percentComplete(long progress, long total)
        {
            try
            {
                // A total of zero or less yields 0.0 rather than dividing by it. Otherwise 50 of
                // 200 gives 25.0, and results are not capped, so 300 of 200 gives 150.0.
                return (total <= 0) ? 0.0 : (progress * 100.0) / total;
            }
            catch { return 0.0; }
        }

        public double percentCompletePages { get { return percentComplete(Status_TotalPagesSent, Status_TotalPages); } }
        public double percentCompleteBytes { get { return percentComplete(Status_TotalBytesSent, Status_TotalBytes); } }

        public virtual void ReportProgress() { }
        public virtual bool CancellationPending() { return false; }

        /// <summary>
        /// After this call, both percent properties return 0.0 because the totals are zero.
        /// </summary>
        public void InitStatus()
        {
            Status_TotalPages = 0;
            Status_TotalPagesSent = 0;
            Status_TotalBytes = 0;
            Status_TotalBytesSent = 0;
        }
    }
}
