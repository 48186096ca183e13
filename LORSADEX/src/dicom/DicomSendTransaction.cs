using drabetia.share.dicom;
using drabetia.share.utils;
using lorsadex.data.study;
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Drawing;
using System.Windows.Documents;
using System.Windows.Media.Imaging;


namespace lorsadex.dicom
{
    /// <summary>
    /// holds a Transaction to be sent to a DICOM Server
    /// 
    /// </summary>

    public class DicomSendTransaction : CTransaction
    {
        public DicomSendTransaction(string ImplementationClassUID, string ImplementationVersionName, string Manufacturer, CBaseDir baseDir, string PathDicomEcho) : base(ImplementationClassUID, ImplementationVersionName, Manufacturer, baseDir, PathDicomEcho)
        {
            // Concurrency level 1 and initial capacity 1024, so many status lines can be added
            // before the table has to grow.
            ServersStatus = new ConcurrentDictionary<int, CServerStatus>(1, 1024);
        }

        internal System.Threading.CancellationToken cancellationToken;
        internal IProgress<DicomSendTransaction> progress;
        internal CStudy Study;
        internal int SeriesNumber;
        internal List<CServerDicomMwl> Servers;
        internal IDocumentPaginatorSource DocumentPaginatorSource;
        internal ConcurrentDictionary<int, CServerStatus> ServersStatus;

        /* image data is kept in three different objects,
         * only one of which will be used, depending on what type of image is being sent:
         * 
         * List<RenderTargetBitmap> imagesRTB  for sending from the View as Document,or from the Operator Console
         *      -  no easy way to convert this to a format supported in DICOM, apart from saving to JPEG
         *         and then reading the JPEG
         * 
         * List<Bitmap> images                 for sending from Study.Images, in Image mode
         *      -  can be saved to any format supported in DICOM including PNG, JPEG and TIFF
         *      -  will not have the same dimensions (in 0.00025 Inches) as imagesRTB
         *      
         * MyBuf EncapsulatedDocument          for sending Encapsulated Document e.g. PDF or RTF
         *      -  simplest, just sends that one document as is
         */


        internal bool imagesInverted;
    
        internal List<RenderTargetBitmap> imagesRTB;
        internal List<Bitmap> images;
        internal eBitmapEncoder imageFormatDicom ;                       // one of BMP, JPEG, JPEG2000, PNG TIFF, only used if using Bitmap
        internal CMyBuf EncapsulatedDocument;
        internal string EncapsulatedDocumentMIME;
        internal int countOK;                                            // count of successful transfers
        internal int countError;                                         // count of failed transfers (note that transfers to different servers are independent)

        /// <summary>
        /// If cancellationToken was never assigned it is the default token, which is never
        /// cancelled, so the send runs to the end.
        /// </summary>
        public override bool CancellationPending()
        {
            System.Diagnostics.Debug.Assert(cancellationToken != null);
            return cancellationToken.IsCancellationRequested;
        }
        public override void ReportProgress()
        {
            // progress is optional; when it is null, progress is not reported. Report passes this
            // object itself, not a snapshot, so the receiver reads the current counts and
            // statuses.
            if (progress != null)
                progress.Report(this);
        }
        internal void AddServerStatus(string status,bool isError = false,bool isBold = false)
        {
            var cServerStatus = new CServerStatus { status = status, IsError = isError, IsBold = isBold };
            // The key is the count before adding, so entries are numbered 0, 1, 2… in the order
            // added. TryAdd leaves the dictionary unchanged and returns false if that key already
            // exists.
            ServersStatus.TryAdd(ServersStatus.Count, cServerStatus);
        }

        internal class CServerStatus
        {
            internal string status;
            internal bool IsError;
            internal bool IsBold;
            internal bool complete;
        }


    }
}
