/*
 * Builds, caches, archives and prints study reports, and offers printer and DICOM send helpers.
 * The static side keeps a study's paginated report current: GenerateFixedDocument rebuilds it when
 * the study is marked dirty. GetLatestDocumentPaginatorSource chooses between the cached document,
 * a previously archived XPS file and a rebuild. The instance side turns the current report into an
 * in-memory XPS document, records its file name as the study's archive target and notifies
 * subscribers through an event. PrintXpsFile prints an XPS file on a background STA thread and
 * reports progress through a PrintJob object. The remaining methods enumerate printers, describe
 * queue status and look up jobs.
 */
using Newtonsoft.Json;
using lorsadex.dialogs;
using lorsadex.dicom;
using lorsadex.report;
using drabetia.share.dicom;
using drabetia.share.utils;
using lorsadex.data.filer;
using lorsadex.data.study;
using System;
using System.Collections.Generic;
using System.IO;
using System.Printing;
using System.Runtime.Versioning;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;

namespace lorsadex.report {
    public class CReport {
        /// <summary>
        /// Study handed from GenerateMemXpsDocument to ThreadMemXpsDoc; it must be set before
        /// ThreadMemXpsDoc runs.
        /// </summary>
        CStudy threadStudy;
        /// <summary>
        /// Set to 1 when generation starts and back to 0 after a successful conversion, so it stays
        /// 1 if conversion throws.
        /// </summary>
        int dataReady = 0;
        /// <summary>
        /// Worker thread inspected by IsAlive and KillThreadMemXpsDoc; while it is null, both treat
        /// nothing as running.
        /// </summary>
        Thread threadMemXpsDoc;

        public CReport() { }

        /// <summary>
        /// Rebuilds only when the study is dirty or force is true. After rebuilding it clears the
        /// dirty flag and deletes the previously archived XPS file, because that file no longer
        /// matches the new document. It then clears the path so a later archive step records a
        /// fresh one.
        /// </summary>
        public static void GenerateFixedDocument(CStudy study, bool force = false) {
            if (study == null || (!force && !study.IsReportDirty)) {
                return;
            }

            CDocument document = new();
            study.DocumentPaginatorSource = document.CreateDocument(study);
            study.IsReportDirty = false;

            // A failed delete is logged and not rethrown; the archive path is cleared either way.
            try {
                if (File.Exists(study.xpsDocumentArchiveTo)) {
                    File.Delete(study.xpsDocumentArchiveTo);
                }
            } catch (Exception ex) {
                CLogger.Log.Error(ex);
            }

            study.xpsDocumentArchiveTo = null;
        }

        /// <summary>
        /// Generates a fixed document using the specified page range.
        /// </summary>
        /// <param name="study">The study.</param>
        /// <param name="pageRange">The page range should count from 1.</param>
        /// <returns>The fixed document.</returns>
        public static FixedDocument GenerateFixedDocumentPageRange(CStudy study, PageRange pageRange) {
            if (study == null) {
                return null;
            }
            CDocument document = new();
            return document.CreateDocument(study, pageRange);
        }

        /// <summary>
        /// Lookup order for a clean study: first the cached paginator source, then the archived XPS
        /// file. A dirty study, or a clean one with neither of these, falls through to a rebuild.
        /// </summary>
        public static IDocumentPaginatorSource GetLatestDocumentPaginatorSource(CStudy study) {
            if (study == null) {
                return null;
            }
            if (!study.IsReportDirty) {
                if (study.DocumentPaginatorSource != null) {
                    return study.DocumentPaginatorSource;
                }
                if (File.Exists(study.xpsDocumentNameArchiveFrom)) {
                    try {
                        // The archive is converted at most once; later calls reuse
                        // xpsDocumentArchiveFrom. If conversion throws, the error is logged and
                        // the method falls through to a rebuild.
                        study.xpsDocumentArchiveFrom ??=
                            CMyXpsDocument.ConvertFromXpsFile(study.xpsDocumentNameArchiveFrom);
                    } catch (Exception ex) {
                        CLogger.Log.Error(ex);
                    }
                    if (study.xpsDocumentArchiveFrom != null) {
                        return study.xpsDocumentArchiveFrom;
                    }
                }
            }
            // Force is true only when no cached source exists, so a clean study with no document
            // and no readable archive still gets one. A dirty study is rebuilt through its dirty
            // flag.
            GenerateFixedDocument(study, study.DocumentPaginatorSource == null);
            return study.DocumentPaginatorSource;
        }

        /// <summary>
        /// In-memory XPS copy of the last generated report, replaced on each successful generation.
        /// </summary>
        public CMemXpsDocument? memXpsDocument {
            get;
            private set;
        }

        /// <summary>
        /// Order matters: regenerate the report (only if dirty), dispose the previous XPS copy,
        /// convert, then store the new file name as the study's archive target so the next rebuild
        /// deletes it, and finally notify subscribers. If the paginator source is not a
        /// FixedDocument, or the study is null, the resulting exception is logged and
        /// memXpsDocument stays null.
        /// </summary>
        void ThreadMemXpsDoc() {
            try {
                CReport.GenerateFixedDocument(threadStudy);
                memXpsDocumentDispose();
                memXpsDocument = CMemXpsDocument.ConvertToXpsDocument((FixedDocument)threadStudy.DocumentPaginatorSource);
                threadStudy.xpsDocumentArchiveTo = memXpsDocument.fileName;
                dataReady = 0;
                EventRaiseDataEnqueued();
            } catch (Exception ex) {
                CLogger.Log?.Error(ex);
            }
        }
        /// <summary>
        /// Nulls the property after disposing, so repeated calls do nothing.
        /// </summary>
        public void memXpsDocumentDispose() {
            memXpsDocument?.Dispose();
            memXpsDocument = null;
        }
        /// <summary>
        /// Acts only on a running thread; a finished or missing thread is left as it is.
        /// </summary>
        public void KillThreadMemXpsDoc() {
            if (threadMemXpsDoc != null && threadMemXpsDoc.IsAlive) {
                threadMemXpsDoc.Abort();
                threadMemXpsDoc = null;
            }
        }
        /// <summary>
        /// Raised once per successful in-memory generation; subscribers are managed through
        /// EventAddMemXpsDoc and EventDelMemXpsDoc.
        /// </summary>
        private event EventHandler? eventHandlerMemXpsDoc;
        public void EventAddMemXpsDoc(EventHandler eventHandler) {
            eventHandlerMemXpsDoc += eventHandler;
        }
        public void EventDelMemXpsDoc(EventHandler eventHandler) {
            eventHandlerMemXpsDoc -= eventHandler;
        }
        /// <summary>
        /// A throwing handler is logged instead of propagated, and handlers after it in the
        /// invocation list are not called.
        /// </summary>
        protected void EventRaiseDataEnqueued() {
            try {
                eventHandlerMemXpsDoc?.Invoke(this, EventArgs.Empty);
            } catch (Exception ex) {
                CLogger.Log.Error(ex);
            }
        }

        public Boolean IsAlive {
            get { return threadMemXpsDoc != null && threadMemXpsDoc.IsAlive; }
        }

        /// <summary>
        /// Refuses to start while a worker is alive. Otherwise it calls ThreadMemXpsDoc directly on
        /// the calling thread, so the event fires before this method returns.
        /// </summary>
        public void GenerateMemXpsDocument(CStudy Study) {
            if (IsAlive) {
                CLogger.Log.Error("Trying to create report before previous report is finished");
                return;
            }

            threadStudy = Study;
            dataReady = 1;
            ThreadMemXpsDoc();
        }

        /// <summary>
        /// Opens the print preview for the study as a modal dialog owned by the given window.
        /// </summary>
        public static void Print(Window Owner, CStudy Study) {
            dlgPrintPreview dlg = new();
            dlg.Init(Study);
            dlg.Owner = Owner;
            dlg.ShowDialog();
        }

        /// <summary>
        /// Shows dialog to send Dicom using Modality Worklist
        /// </summary>
        /// <param name="Server">Pass Dicom server or null to display list of Dicom Servers</param>
        /// <param name="Study"></param>
        /// <param name="DocumentPaginatorSource"></param>
        public static void Dicom(Window owner, CServerDicomMwl Server, CStudy Study, IDocumentPaginatorSource DocumentPaginatorSource = null) {
            List<CServerDicomMwl> ListServers;
            if (Server == null) {
                ListServers = new CServersDicomMwl(CGlobalsLORSADEX.DirLORSADEX.PathSettingsServersDicomMwl).LoadServersDicom(false);
                if (ListServers?.Count > 1) {
                    dlgDicomSelect dlg = new();
                    dlg.Init(owner, ListServers);
                    if (dlg.ShowDialog() == true) {
                        if (dlg.ViewModel.Server != null) {
                            ListServers.Clear();
                            ListServers.Add(dlg.ViewModel.Server);
                        }
                    } else {
                        return;
                    }
                }
            } else {
                // An explicit server is wrapped in a one-element list, so the send dialog always
                // receives a list.
                ListServers = [Server];
            }
            dlgSendDicom dlg2 = new();
            dlg2.Init(owner, Study, ListServers);
            dlg2.ShowDialog();
        }

        public void Print(TextBox textBox) {
        }

        /// <summary>
        /// Prints to the local default queue using that queue's user print ticket.
        /// </summary>
        public void Print(RichTextBox richTextBox) {
            LocalPrintServer printServer = new();
            PrintQueue pq = printServer.DefaultPrintQueue;
            Print(richTextBox, pq);
        }

        /// <summary>
        /// Copies the rich text through a XAML stream into a new FlowDocument, so that page size,
        /// padding and column width are changed on the copy and not on the control's own document.
        /// </summary>
        public void Print(RichTextBox richTextBox, PrintQueue pq) {
            TextRange tr = new(richTextBox.Document.ContentStart, richTextBox.Document.ContentEnd);
            MemoryStream memoryStream = new();
            tr.Save(memoryStream, DataFormats.Xaml);
            memoryStream.Position = 0;

            FlowDocument progressDocument = new();
            TextRange textRange = new(progressDocument.ContentStart, progressDocument.ContentEnd);
            textRange.Load(memoryStream, DataFormats.Xaml);

            var writer = PrintQueue.CreateXpsDocumentWriter(pq);
            // The print capabilities give the imageable area used to widen the margins below.
            var maxPrintableArea = pq.GetPrintCapabilities().PageImageableArea;
            PrintTicket pt = pq.UserPrintTicket;

            if (writer != null && maxPrintableArea != null) {
                DocumentPaginator paginator =
                    (progressDocument as IDocumentPaginatorSource).DocumentPaginator;
                paginator.PageSize = new Size((double)pt.PageMediaSize.Width, (double)(pt.PageMediaSize.Height));
                Thickness margin = progressDocument.PagePadding;
                // Each margin is the larger of the document padding and the printer's unprintable
                // strip. Example: page width 816, origin width 24, extent width 768 gives a right
                // strip of 816 - (24 + 768) = 24, so a right padding of 10 becomes 24.
                progressDocument.PagePadding = new Thickness(
                        Math.Max(maxPrintableArea.OriginWidth, margin.Left),
                        Math.Max(maxPrintableArea.OriginHeight, margin.Top),
                        Math.Max((double)pt.PageMediaSize.Width - (maxPrintableArea.OriginWidth + maxPrintableArea.ExtentWidth), margin.Right),
                        Math.Max((double)pt.PageMediaSize.Height - (maxPrintableArea.OriginHeight + maxPrintableArea.ExtentHeight), margin.Bottom));
                // An infinite column width keeps the text in a single column spanning the
                // printable width.
                progressDocument.ColumnWidth = double.PositiveInfinity;
                writer.Write(paginator);

            }


        }

        /// <summary>
        /// Writes the paginator synchronously to the given queue.
        /// </summary>
        public static void Print(System.Printing.PrintQueue printQueue, System.Windows.Documents.DocumentPaginator documentPaginator) {
            System.Printing.PrintQueue pq = printQueue;
            var writer = System.Printing.PrintQueue.CreateXpsDocumentWriter(pq);
            writer.Write(documentPaginator);
        }



        /// <summary>
        /// State shared between the caller and the background print thread. Only Error raises
        /// change notification; the other properties are plain setters, so readers must poll them.
        /// </summary>
        public class PrintJob : lorsadex.data.common.CNotifyPropertyChanged {
            public string PrintQueue_Name { get; set; }
            public string JobName { get; set; }
            public string DocumentPath { get; set; }
            public int CopyCount { get; set; }
            public Thread Thread { get; set; }
            public Boolean IsXpsDevice { get; internal set; }
            public PrintJobStatus JobStatus { get; internal set; }
            public Int32 JobIdentifier { get; internal set; }

            string error;
            public string Error { get { return error; } set { SetProperty(ref error, value); } }
        }

        /// <summary>
        /// Returns at once while printing runs on a background thread that does not keep the
        /// process alive. The thread uses an STA apartment because the WPF printing objects it
        /// creates require one.
        /// </summary>
        public static PrintJob PrintXpsFile(string printQueue_Name, string jobName, string documentPath, int copyCount) {
            PrintJob printJob = new()
            {
                PrintQueue_Name = printQueue_Name,
                JobName = jobName,
                DocumentPath = documentPath,
                CopyCount = copyCount,
            };

            printJob.Thread = new Thread(() => { PrintXpsFile_DoIt_STA(printJob); });
            printJob.Thread.SetApartmentState(ApartmentState.STA);
            printJob.Thread.IsBackground = true;
            printJob.Thread.Start();

            return printJob;
        }

        static void PrintXpsFile_DoIt_STA(PrintJob printJob) {
            try {
                // An empty queue name ends the job silently, with Error left unset.
                if (string.IsNullOrWhiteSpace(printJob.PrintQueue_Name)) {
                    return;
                }

                using (LocalPrintServer printServer = new LocalPrintServer()) {
                    using (PrintQueue pq = new(printServer, printJob.PrintQueue_Name)) {
                        if (pq != null) {
                            // The copy count is applied to the queue's current job ticket.
                            PrintTicket printTicket = pq.CurrentJobSettings.CurrentPrintTicket;
                            printTicket.CopyCount = printJob.CopyCount;
                            bool isXpsDevice = printJob.IsXpsDevice = pq.IsXpsDevice;

                            PrintCapabilities printCapabilities = pq.GetPrintCapabilities();

                            // When the printer offers long-edge duplex, the ticket is set to
                            // one-sided.
                            if (printCapabilities.DuplexingCapability.Contains(Duplexing.TwoSidedLongEdge)) {
                                printTicket.Duplexing = Duplexing.OneSided;
                            }

                            // An XPS-capable queue receives the file directly through AddJob, and
                            // its status and identifier are stored for GetPrintJobInfo. Otherwise
                            // the file is opened as an XPS package and printed through
                            // PrintDialog, which leaves JobIdentifier and JobStatus unset.
                            if (isXpsDevice) {
                                PrintSystemJobInfo jobInfo = pq.AddJob(printJob.JobName, printJob.DocumentPath, isXpsDevice, printTicket);
                                printJob.JobStatus = jobInfo.JobStatus;
                                printJob.JobIdentifier = jobInfo.JobIdentifier;
                            } else {
                                System.Windows.Controls.PrintDialog printDialog = new() {
                                    PageRangeSelection = PageRangeSelection.AllPages,
                                    UserPageRangeEnabled = true,
                                    PrintQueue = pq,
                                    PrintTicket = printTicket,
                                };
                                System.Windows.Xps.Packaging.XpsDocument xpsDocument = new(printJob.DocumentPath, FileAccess.Read);
                                FixedDocumentSequence fixedDocSeq = xpsDocument.GetFixedDocumentSequence();
                                printDialog.PrintDocument(fixedDocSeq.DocumentPaginator, printJob.JobName);
                            }
                        }
                    }
                }
            } catch (Exception ex) {
                // Errors are stored on the job for the caller and also logged.
                printJob.Error = ex.ToString();
                CLogger.Log.Error(ex);
            }
        }

        /// <summary>
        /// Filters are case-insensitive substring matches, applied to local and connected queues.
        /// Example: include "PDF" and exclude "FAX" keeps "Microsoft Print to PDF" and drops "PDF
        /// Fax". An empty or whitespace filter disables that test.
        /// </summary>
        public static PrintQueueCollection GetListOfPrinters(string nameFilterInclude = null, string nameFilterExclude = null) {
            PrintQueueCollection printQueues = new();
            using (LocalPrintServer printServer = new LocalPrintServer()) {
                using (PrintQueueCollection printQueuesOnLocalServer = printServer.GetPrintQueues(new[] {
                  EnumeratedPrintQueueTypes.Local, EnumeratedPrintQueueTypes.Connections })) {
                    if (!string.IsNullOrWhiteSpace(nameFilterInclude)) {
                        nameFilterInclude = nameFilterInclude.ToUpper();
                    }
                    if (!string.IsNullOrWhiteSpace(nameFilterExclude)) {
                        nameFilterExclude = nameFilterExclude.ToUpper();
                    }
                    foreach (PrintQueue printQueue in printQueuesOnLocalServer) {
                        if (string.IsNullOrWhiteSpace(nameFilterInclude) || printQueue.Name.ToUpper().Contains(nameFilterInclude)) {
                            if (string.IsNullOrWhiteSpace(nameFilterExclude) || !printQueue.Name.ToUpper().Contains(nameFilterExclude)) {
                                printQueues.Add(printQueue);
                            }
                        }
                    }
                }
            }
            return printQueues;
        }

        /// <summary>
        /// Returns the local default print queue.
        /// </summary>
        public static PrintQueue GetDefaultPrinter() {
            using (LocalPrintServer printServer = new LocalPrintServer()) {
                return printServer.DefaultPrintQueue;
            }
        }

        /// <summary>
        /// Appends one sentence per set status flag to the caller's existing text without clearing
        /// it. Example: PaperOut together with Paused appends "Is out of paper. Is paused. ". A
        /// closing note is added when the queue is outside its allowed printing hours.
        /// </summary>
        public static void SpotTroubleUsingQueueAttributes(ref string statusReport, PrintQueue pq) {
            if ((pq.QueueStatus & PrintQueueStatus.PaperProblem) == PrintQueueStatus.PaperProblem) {
                statusReport += "Has a paper problem. ";
            }

            if ((pq.QueueStatus & PrintQueueStatus.NoToner) == PrintQueueStatus.NoToner) {
                statusReport += "Is out of toner. ";
            }

            if ((pq.QueueStatus & PrintQueueStatus.DoorOpen) == PrintQueueStatus.DoorOpen) {
                statusReport += "Has an open door. ";
            }

            if ((pq.QueueStatus & PrintQueueStatus.Error) == PrintQueueStatus.Error) {
                statusReport += "Is in an error state. ";
            }

            if ((pq.QueueStatus & PrintQueueStatus.NotAvailable) == PrintQueueStatus.NotAvailable) {
                statusReport += "Is not available. ";
            }

            if ((pq.QueueStatus & PrintQueueStatus.Offline) == PrintQueueStatus.Offline) {
                statusReport += "Is off line. ";
            }

            if ((pq.QueueStatus & PrintQueueStatus.OutOfMemory) == PrintQueueStatus.OutOfMemory) {
                statusReport += "Is out of memory. ";
            }

            if ((pq.QueueStatus & PrintQueueStatus.PaperOut) == PrintQueueStatus.PaperOut) {
                statusReport += "Is out of paper. ";
            }

            if ((pq.QueueStatus & PrintQueueStatus.OutputBinFull) == PrintQueueStatus.OutputBinFull) {
                statusReport += "Has a full output bin. ";
            }

            if ((pq.QueueStatus & PrintQueueStatus.PaperJam) == PrintQueueStatus.PaperJam) {
                statusReport += "Has a paper jam. ";
            }

            if ((pq.QueueStatus & PrintQueueStatus.Paused) == PrintQueueStatus.Paused) {
                statusReport += "Is paused. ";
            }

            if ((pq.QueueStatus & PrintQueueStatus.TonerLow) == PrintQueueStatus.TonerLow) {
                statusReport += "Is low on toner. ";
            }

            if ((pq.QueueStatus & PrintQueueStatus.UserIntervention) == PrintQueueStatus.UserIntervention) {
                statusReport += "Needs user intervention. ";
            }

            if (!ReportAvailabilityAtThisTime(pq)) {
                statusReport += "NOT available. ";
            }
        }

        /// <summary> 
        /// https://msdn.microsoft.com/en-us/library/system.printing.printqueue(v=vs.110).aspx 
        /// </summary> 
        public static bool ReportAvailabilityAtThisTime(PrintQueue pq) {
            bool rc = true;
            if (pq.StartTimeOfDay != pq.UntilTimeOfDay) {
                DateTime dt = DateTime.UtcNow;
                Int32 intTimeOfDay = dt.TimeOfDay.Hours * 60 +
                    dt.TimeOfDay.Minutes;

                if (pq.StartTimeOfDay >= intTimeOfDay || intTimeOfDay >= pq.UntilTimeOfDay) {
                    rc = false;
                }
            }
            return rc;
        }

        /// <summary>
        /// Scans every local and connected queue, refreshing each first so its job list is current.
        /// Every job with the given identifier appends queue, location and job lines to the result;
        /// if nothing matches, an empty string is returned.
        /// </summary>
        public static string GetPrintJobInfo(int jobIdentifier) {
            string ret = "";
            using (LocalPrintServer printServer = new LocalPrintServer()) {
                using (PrintQueueCollection printQueuesOnLocalServer = printServer.GetPrintQueues(new[] {
                  EnumeratedPrintQueueTypes.Local, EnumeratedPrintQueueTypes.Connections })) {
                    foreach (PrintQueue printQueue in printQueuesOnLocalServer) {
                        printQueue.Refresh();

                        foreach (PrintSystemJobInfo pji in printQueue.GetPrintJobInfoCollection()) {
                            if (pji.JobIdentifier == jobIdentifier) {
                                ret += "\tQueue: " + printQueue.Name;
                                ret += "\n\tLocation: " + printQueue.Location;
                                ret += "\n\tJob: " + pji.JobName + " ID: " + pji.JobIdentifier.ToString();
                            }
                        }
                    }
                }
            }
            return ret;
        }

    }
}
