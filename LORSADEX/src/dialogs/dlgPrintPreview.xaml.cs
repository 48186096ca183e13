/*
 * Shows a print preview of a study report and sends it to a printer, the Windows print dialog, a
 * PDF or XPS file, DICOM or email. Init builds the view model from a study and fills Format_Panel
 * with destination buttons whose Tag holds either a PrintQueue or a target file path; Format_Click
 * passes that Tag to PrintExport, which picks the route by the Tag's type. Every route gets its
 * document from GetDocumentToPrint, which can rebuild the report with patient and clinic removed,
 * and records whether PHI stayed in for the email path to read right after. The last
 * direct-printer job lives in a static field, so later instances of the window can report its
 * status. Init must run before any export, because all routes read ViewModel.Study.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Xps.Packaging;

using drabetia.share.utils;
using drabetia.share.dicom;

using lorsadex.controls;
using lorsadex.data.filer;
using lorsadex.data.study;
using lorsadex.helpers;
using lorsadex.report;


namespace lorsadex.dialogs
{
    public partial class dlgPrintPreview : Window
    {
        /// <summary>
        /// Reset by each GetDocumentToPrint call and left true unless that call removed patient and
        /// clinic. btnEmail_Click reads it straight after its own call, so the value only describes
        /// the most recently built document.
        /// </summary>
        bool GetDocumentToPrint_isPHI_Included;
        /// <summary>
        /// Static, so it outlives the window: a dialog opened later still sees the job started from
        /// an earlier one. Only the printer branch of PrintExport assigns it, and Init uses its
        /// presence to enable the job status view.
        /// </summary>
        public static lorsadex.report.CReport.PrintJob PrintJob;

        public dlgPrintPreview()
        {
            InitializeComponent();
            this.Title = CGlobalsLORSADEX.AppName;
        }

        /// <summary>
        /// A plain cast of DataContext: null until Init assigns one, and also null if DataContext
        /// holds any other type.
        /// </summary>
        public dlgPrintPreviewVM ViewModel
        {
            get { return DataContext as dlgPrintPreviewVM; }
            set { DataContext = value; }
        }
        /// <summary>
        /// Adds one button for a print queue, with the queue in Tag so that Format_Click routes it
        /// to the printer branch of PrintExport. Returns true only when the queue matches the
        /// default printer by exact, case-sensitive name; that button is then inserted at the front
        /// of the panel and focused. A null printer adds nothing, and any exception is logged and
        /// swallowed, returning false.
        /// </summary>
        bool AddPrinter(PrintQueue printer, PrintQueue defaultPrinter)
        {
            bool ans = false;
            try
            {
                if (printer != null)
                {
                    Button b = new Button { Tag = printer };
                    b.Click += Format_Click;

                    string info = "";
                    // Any non-blank text written back through the ref argument is shown in red on
                    // a second line of the button, so queue problems are visible before the user
                    // picks it.
                    lorsadex.report.CReport.SpotTroubleUsingQueueAttributes(ref info, printer);

                    TextBlock t = new TextBlock();
                    t.Inlines.Add(new Run { Text = printer.Name});
                    if (!string.IsNullOrWhiteSpace(info))
                    {
                        t.Inlines.Add(new LineBreak());
                        t.Inlines.Add(new Run { Text = info, Foreground = Brushes.Red });
                    }

                    b.Content = t;

                    if (defaultPrinter != null && defaultPrinter.Name.Equals(printer.Name))
                    {
                        Format_Panel.Children.Insert(0, b);
                        b.Focus();
                        ans = true;
                    }
                    else
                    {
                        Format_Panel.Children.Add(b);
                    }

                }
            }
            catch (Exception ex)
            {
                CLogger.Log.Error(ex);
            }

            return ans;
        }
        /// <summary>
        /// Builds the view model, then adds buttons in this order: the Windows print dialog, the
        /// default printer (moved to the front by AddPrinter), a temp PDF, then one PDF per
        /// removable or network drive. Focus goes to the default printer if one was added, else to
        /// the temp PDF, and each drive button takes focus as it is added.
        /// </summary>
        public void Init(CStudy Study)
        {
            ViewModel = new dlgPrintPreviewVM();
            ViewModel.SetDocument(Study);

            // The selection made in this control is read by ExcludePHI each time a document is
            // built.
            ctlExportPHI.Init(true, true);

            bool isSet = false;

            // This button is wired to Custom_Click rather than Format_Click, so its string Tag
            // never reaches the file branch of PrintExport.
            Button b = new Button { Tag = "Custom" };
            b.Click += Custom_Click;
            b.Content = new TextBlock { Text = string.Format("Windows Print Dialog...", b.Tag) };
            Format_Panel.Children.Add(b);

            var defaultPrinter = lorsadex.report.CReport.GetDefaultPrinter();
            // isSet becomes true only when a default printer exists and its button was added
            // without error.
            isSet |= AddPrinter(defaultPrinter, defaultPrinter);

            // The temp path is chosen once per Init, so repeated clicks write the same file;
            // PrintExport deletes it before each rewrite.
            string fileName = CFiler.GetTempFileNamePDF(CGlobalsLORSADEX.DirLORSADEX);
            b = new Button { Tag = fileName };
            b.Click += Format_Click;
            b.Content = new TextBlock { Text = string.Format("Microsoft PDF ({0})", b.Tag) };
            Format_Panel.Children.Add(b);

            if (!isSet)
            {
                b.Focus();
            }

            // Each drive of either type gets its own PDF button.
            var drives = CExport.GetDrives(new DriveType[] { DriveType.Removable, DriveType.Network });
            if (drives != null)
            {
                foreach(var d in drives)
                {
                    // GetStudyName is null when there is no study or no StudyRec, so then no drive
                    // buttons are added.
                    if (d != null && GetStudyName() != null)
                    {
                        // For example, a drive root of E:\ gives
                        // E:\LORSADEX_report\<timestamp>_<GUID>.pdf. The study name holds no dot, so
                        // ChangeExtension appends ".pdf".
                        var dfile = Path.Combine(d.RootDirectory.ToString(), "LORSADEX_report", GetStudyName());
                        dfile = Path.ChangeExtension(dfile, "pdf");

                        b = new Button { Tag = dfile };
                        b.Click += Format_Click;
                        b.Content = new TextBlock { Text = string.Format("Microsoft PDF ({0})", dfile) };
                        Format_Panel.Children.Add(b);
                        // Each drive button takes focus in turn, so with several drives the last
                        // one added holds focus, ahead of the default printer.
                        b.Focus();
                    }
                }
            }

            // True when a job from this or an earlier dialog is held in the static PrintJob.
            ViewModel.LastPrintJobStatusAvailable = (PrintJob != null);
        }
        /// <summary>
        /// Opens the viewer in thumbnail mode, then moves focus to the Print button.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            _viewer.ViewThumbnails();
            SetFocus();
        }
        private void SetFocus()
        {
            btnPrint.Focus();
        }

        /// <summary>
        /// Toggles the print popup through ButtonPrint_Click first, then opens the modal Windows
        /// print dialog.
        /// </summary>
        private void Custom_Click(object sender, RoutedEventArgs e)
        {
            ButtonPrint_Click(sender, e);

            if (sender is Button)
            {
                Print_Using_PrintDialog();
            }
        }
        private void Format_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button btn)
            {
                PrintExport(btn.Tag);
            }

            e.Handled = true;
        }
        /// <summary>
        /// Lets the user pick a printer and page range. A user range is passed on to
        /// GetDocumentToPrint, while All Pages uses DefaultPageRange and so can reuse the preview
        /// document. Once the user confirms, DialogResult is set even if the document had no pages
        /// and nothing was printed. Exceptions are logged only and leave the window open.
        /// </summary>
        void Print_Using_PrintDialog()
        {
            try
            {
                // MaxPage comes from the preview, so for a five-page report the user can enter
                // ranges up to page 5.
                var pDialog = new PrintDialog { MaxPage = (uint)_viewer.PageCount, PageRangeSelection = PageRangeSelection.AllPages, UserPageRangeEnabled = true };

                if (pDialog.ShowDialog() == true)
                {
                    var source = GetDocumentToPrint(pDialog.PageRangeSelection == PageRangeSelection.UserPages ? pDialog.PageRange : CDocument.DefaultPageRange);
                    if (source != null && source.DocumentPaginator.PageCount > 0)
                    {
                        pDialog.PrintDocument(source?.DocumentPaginator, "reports.example");
                    }

                    DialogResult = true;
                }
            }
            catch (Exception ex)
            {
                CLogger.Log.Error(ex);
            }
        }
        /// <summary>
        /// True only when the PHI control's choice is Exclude; a missing control or view model
        /// gives false, so PHI is then included.
        /// </summary>
        public bool ExcludePHI()
        {
            return ctlExportPHI?.ViewModel?.IEPHI == ctlExportPHIVM.eIncludeExclude.Exclude;
        }
        /// <summary>
        /// Returns null when there is no study. With exclusion forced or chosen, the report is
        /// rebuilt for the range with Patient and Clinic set to null. With PHI kept and a
        /// non-default range, only that range is rebuilt. Otherwise, or when a rebuild returns
        /// null, the preview's own paginator is reused.
        /// </summary>
        IDocumentPaginatorSource GetDocumentToPrint(PageRange pageRange, bool forcePHI_Exclude = false)
        {
            // Set before the null-study return, so an early exit leaves the flag true.
            GetDocumentToPrint_isPHI_Included = true;

            if (ViewModel.Study == null)
            {
                return null;
            }

            IDocumentPaginatorSource paginator = null;
            
            if (forcePHI_Exclude || ExcludePHI())
            {
                GetDocumentToPrint_isPHI_Included = false;
                var Patient = ViewModel.Study.Patient;
                var Clinic = ViewModel.Study.Clinic;

                // The shared study object is changed in place, so anything reading it while the
                // document is built sees no patient or clinic; the finally block restores both
                // even if generation throws.
                ViewModel.Study.Patient = null;
                ViewModel.Study.Clinic = null;

                try
                {
                    paginator = lorsadex.report.CReport.GenerateFixedDocumentPageRange(ViewModel.Study, pageRange);
                }
                finally
                {
                    ViewModel.Study.Patient = Patient;
                    ViewModel.Study.Clinic = Clinic;
                }
            }
            else if (pageRange != CDocument.DefaultPageRange)
            {
                // already has the PHI.
                paginator = lorsadex.report.CReport.GenerateFixedDocumentPageRange(ViewModel.Study, pageRange);
            }

            if (paginator == null)
            {
                paginator = ViewModel.DocumentPaginatorSource;
            }

            return paginator;
        }
        /// <summary>
        /// Gives the creation time formatted as yyyyMMdd_HHmmss_ followed by the GUID, that is
        /// eight date digits, an underscore, six time digits, an underscore and the GUID. The name
        /// has no dot, so callers can add an extension. Null when there is no study or no StudyRec.
        /// </summary>
        string GetStudyName()
        {
            if (ViewModel.Study == null || ViewModel.Study.StudyRec == null)
            {
                return null;
            }

            return string.Format("{0}{1}", ViewModel.Study.StudyRec.StudyDateTimeCreated.ToString("yyyyMMdd_HHmmss_"), ViewModel.Study.StudyRec.StudyGUID.ToString());
        }
        /// <summary>
        /// A string Tag selects the file branch and a PrintQueue selects the printer branch; any
        /// other Tag builds the document and then does nothing. Both branches always use the whole
        /// document. Any exception is logged and shown to the user, and the window stays open.
        /// </summary>
        void PrintExport(object tag)
        {
            try
            {
                var printer = tag as PrintQueue;
                string fileName = tag as string;

                var source = GetDocumentToPrint(CDocument.DefaultPageRange);
                if (source == null)
                {
                    return;
                }

                string studyName = GetStudyName();

                if (fileName != null)
                {
                    // export to file...
                    CBaseDir.VerifyPathExist(Path.GetDirectoryName(fileName));
                    // Removed first so that the XPS package, opened ReadWrite, starts empty rather
                    // than opening the old file, and so the later File.Exists check only finds a
                    // file written by this call.
                    if (File.Exists(fileName))
                    {
                        File.Delete(fileName);
                    }

                    // The extension is compared in lower case, so ".PDF" also works. Any other
                    // extension writes nothing; the existence check then fails, yet DialogResult
                    // is still set.
                    string ext = Path.GetExtension(fileName);
                    if (!string.IsNullOrWhiteSpace(ext))
                    {
                        ext = ext.ToLower();
                        if (ext.Equals(".xps"))
                        {
                            using (var doc = new XpsDocument(fileName, FileAccess.ReadWrite, CompressionOption.Maximum))
                            {
                                var xw = XpsDocument.CreateXpsDocumentWriter(doc);
                                xw.Write(source.DocumentPaginator);
                            }
                        }
                        else if (ext.Equals(".pdf"))
                        {
                            // The first queue returned for the "pdf" filter does the conversion;
                            // when none exists, no file is written or opened, but the dialog still
                            // closes.
                            var pdfPrinters = CReport.GetListOfPrinters("pdf");
                            var pdfPrinter = pdfPrinters?.FirstOrDefault();
                            if (pdfPrinter != null)
                            {
                                PrintXps2Pdf.FixedDocument2Pdf(pdfPrinter, source, fileName, "LORSADEX Report");
                            }
                        }
                    }

                    // now show the file we just created...
                    if (File.Exists(fileName))
                    {
                        Process myProc = new Process();
                        ProcessStartInfo fileProc = new ProcessStartInfo(fileName);

                        // Shell execute opens the file in the application registered for its
                        // extension instead of running it as a program.
                        fileProc.UseShellExecute = true;

                        myProc.StartInfo = fileProc;
                        myProc.Start();
                    }

                    // Setting DialogResult closes the window when it was shown with ShowDialog.
                    DialogResult = true;
                }
                else if (printer != null)
                {
                    // direct to printer something that supports name and preferably datetimecreated
                    fileName = CFiler.GetTempFileNameXps(CGlobalsLORSADEX.DirLORSADEX);
                    // The document goes to a temp XPS file first because PrintXpsFile takes a file
                    // path, not a paginator.
                    using (var doc = new XpsDocument(fileName, FileAccess.ReadWrite, CompressionOption.SuperFast))
                    {
                        var xw = XpsDocument.CreateXpsDocumentWriter(doc);
                        xw.Write(source.DocumentPaginator);
                    }

                    // Replaces the static PrintJob, so the status button only ever reports the
                    // most recent direct-printer job.
                    PrintJob = CReport.PrintXpsFile(printer.Name, studyName, fileName, 1);

                    // Waits at most one second for the job's thread. If it is still running, Error
                    // may not be set yet and no message appears; btnJobStatus_Click can check
                    // again later.
                    PrintJob.Thread.Join(1000);

                    if (!string.IsNullOrWhiteSpace(PrintJob.Error))
                    {
                        MessageBox.Show(PrintJob.Error, "Report Export Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }

                    DialogResult = true;
                }
            }
            catch (Exception ex)
            {
                CLogger.Log.Error(ex);
                MessageBox.Show(ex.Message, "Report Export Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// Opens the separate export dialog, owned by this window, with the study and the preview's
        /// page count; its result is ignored.
        /// </summary>
        void Print_Using_PrintJob()
        {
            dlgPrintExport dlgPrintExport = new dlgPrintExport { Owner = Window.GetWindow(this) };

            dlgPrintExport.Init(ViewModel.Study, _viewer.PageCount);

            dlgPrintExport.ShowDialog();
        }

        /// <summary>
        /// Enabled only when the preview paginator exists and has at least one page; the DICOM
        /// command reuses this rule.
        /// </summary>
        private void CommandBinding_CanExecutePrint(object sender, CanExecuteRoutedEventArgs e)
        {
            var d = ViewModel == null || ViewModel.DocumentPaginatorSource == null ? null : ViewModel.DocumentPaginatorSource.DocumentPaginator;

            e.CanExecute = d != null && d.PageCount > 0;
            e.Handled = true;
        }
        private void CommandBinding_ExecutedPrint(object sender, ExecutedRoutedEventArgs e)
        {
            ButtonPrint_Click(sender, e);
            e.Handled = true;
        }

        // DICOM
        private void CommandBinding_CanExecuteDICOM(object sender, CanExecuteRoutedEventArgs e)
        {
            CommandBinding_CanExecutePrint(sender, e);
        }
        private void CommandBinding_ExecutedDICOM(object sender, ExecutedRoutedEventArgs e)
        {
            // Passes the study straight to CReport.Dicom without GetDocumentToPrint, so the PHI
            // control is not consulted on this path.
            CReport.Dicom(this, null, ViewModel.Study, null);
            e.Handled = true;
        }


        // PDF_XPS
        private void CommandBinding_ExecutedExport(object sender, ExecutedRoutedEventArgs e)
        {
            Print_Using_PrintJob();
            e.Handled = true;
        }
        private void CommandBinding_ExecutedEmail(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
        }


        // Printer Setup
        private void CommandBinding_CanExecuteSetup(object sender, CanExecuteRoutedEventArgs e)
        {
            // Setup is available only while a primary medical device is active.
            e.CanExecute = CGlobalsLORSADEX.GetMedDevicePrimaryActive() != null;
            e.Handled = true;
        }
        /// <summary>
        /// Exceptions from building or showing the settings dialog are logged only.
        /// </summary>
        private void CommandBinding_ExecutedSetup(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                dlgConfigSettings dlg = new dlgConfigSettings();
                dlg.Init(this);
                dlg.Owner = this;
                dlg.ShowDialog();
            }
            catch (Exception ex)
            {
                CLogger.Log.Error(ex);
            }
        }

        private void CommandBinding_ExecutedIncreaseZoom(object sender, ExecutedRoutedEventArgs e)
        {
            _viewer.IncreaseZoom();
            e.Handled = true;
        }
        private void CommandBinding_ExecutedDecreaseZoom(object sender, ExecutedRoutedEventArgs e)
        {
            _viewer.DecreaseZoom();
            e.Handled = true;
        }

        private void CommandBinding_ExecutedFitToWidthCommand(object sender, ExecutedRoutedEventArgs e)
        {
            _viewer.FitToWidth();
            e.Handled = true;
        }
        private void CommandBinding_ExecutedFitToHeightCommand(object sender, ExecutedRoutedEventArgs e)
        {
            _viewer.FitToHeight();
            e.Handled = true;
        }
        private void CommandBinding_ExecutedViewThumbnailsCommand(object sender, ExecutedRoutedEventArgs e)
        {
            _viewer.ViewThumbnails();
            e.Handled = true;
        }

        private void CommandBinding_ExecutedPreviousPage(object sender, ExecutedRoutedEventArgs e)
        {
            _viewer.PreviousPage();
            e.Handled = true;
        }
        private void CommandBinding_ExecutedNextPage(object sender, ExecutedRoutedEventArgs e)
        {
            _viewer.NextPage();
            e.Handled = true;
        }
        private void CommandBinding_ExecutedFirstPage(object sender, ExecutedRoutedEventArgs e)
        {
            _viewer.FirstPage();
            e.Handled = true;
        }
        private void CommandBinding_ExecutedLastPage(object sender, ExecutedRoutedEventArgs e)
        {
            _viewer.LastPage();
            e.Handled = true;
        }

        /// <summary>
        /// Each viewer can-execute handler first checks that _viewer is not null, so a query made
        /// while it is unset reports disabled instead of throwing.
        /// </summary>
        private void CommandBinding_CanExecuteIncreaseZoom(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _viewer != null && _viewer.CanIncreaseZoom;
            e.Handled = true;
        }
        private void CommandBinding_CanExecuteDecreaseZoom(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _viewer != null && _viewer.CanDecreaseZoom;
            e.Handled = true;
        }
        private void CommandBinding_CanExecuteFitToWidthCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            // Page 1 is reachable only when the document has pages, so fit and thumbnail commands
            // are disabled for an empty preview.
            e.CanExecute = _viewer != null && _viewer.CanGoToPage(1);
            e.Handled = true;
        }
        private void CommandBinding_CanExecuteFitToHeightCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _viewer != null && _viewer.CanGoToPage(1);
            e.Handled = true;
        }
        private void CommandBinding_CanExecuteViewThumbnailsCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _viewer != null && _viewer.CanGoToPage(1);
            e.Handled = true;
        }
        private void CommandBinding_CanExecutePreviousPage(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _viewer != null && _viewer.CanGoToPreviousPage;
            e.Handled = true;
        }
        private void CommandBinding_CanExecuteNextPage(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _viewer != null && _viewer.CanGoToNextPage;
            e.Handled = true;
        }
        private void CommandBinding_CanExecuteFirstPage(object sender, CanExecuteRoutedEventArgs e)
        {
            // First Page reuses the previous-page test, so it is disabled while already on page 1;
            // Last Page likewise mirrors next page.
            e.CanExecute = _viewer != null && _viewer.CanGoToPreviousPage;
            e.Handled = true;
        }
        private void CommandBinding_CanExecuteLastPage(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _viewer != null && _viewer.CanGoToNextPage;
            e.Handled = true;
        }

        /// <summary>
        /// Toggles the popup rather than opening it, so a second click closes it.
        /// </summary>
        private void ButtonPrint_Click(object sender, RoutedEventArgs e)
        {
            PrintPopup.IsOpen = !PrintPopup.IsOpen;
            e.Handled = true;
        }

        /// <summary>
        /// Does nothing unless a job exists. Otherwise it lists the XPS-device flag, whether the
        /// job thread is alive, any thread state other than Stopped, queue details looked up by the
        /// job identifier, and any error raised while queuing, then shows them with an error icon.
        /// </summary>
        private void btnJobStatus_Click(object sender, RoutedEventArgs e)
        {
            if (PrintJob != null)
            {
                string info = string.Format("IsXpsDevice: {0}\n", PrintJob.IsXpsDevice.ToString());

                if (PrintJob.Thread.IsAlive)
                {
                    info += "Thread IsAlive\n";
                }
                if (PrintJob.Thread.ThreadState != System.Threading.ThreadState.Stopped)
                {
                    info += string.Format("ThreadState: {0}\n", PrintJob.Thread.ThreadState.ToString());
                }

                var jobInfo = CReport.GetPrintJobInfo(PrintJob.JobIdentifier);
                if (!string.IsNullOrWhiteSpace(jobInfo))
                {
                    info += "Print Job is queued: \n";
                    info += jobInfo;
                    info += "\n";
                }

                if (!string.IsNullOrWhiteSpace(PrintJob.Error))
                {
                    info += "Print Job Error while adding to Queue: \n";
                    info += PrintJob.Error;
                    info += "\n";
                }

                if (string.IsNullOrWhiteSpace(info))
                {
                    info += "Print Job complete with no issues detected.";
                }

                MessageBox.Show(info, "Report Export Status", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            e.Handled = true;
        }
        private void btnEmail_Click(object sender, RoutedEventArgs e)
        {
            // Exclusion is forced when the HIPAA configuration does not trust email; otherwise the
            // PHI control decides, as for the other routes.
            var source = GetDocumentToPrint(CDocument.DefaultPageRange, !ViewModel.ConfigHipaa.TrustEmail);
            if (source == null)
            {
                return;
            }

            string studyNameGUID = GetStudyName();

            dlgPrintEmail dlgPrintEmail = new dlgPrintEmail();
            dlgPrintEmail.Init();
            dlgPrintEmail.Owner = Window.GetWindow(this);
            // The flag passed here was set by the GetDocumentToPrint call above, so it tells the
            // email dialog whether this document carries PHI.
            dlgPrintEmail.Init(source, studyNameGUID, GetDocumentToPrint_isPHI_Included);
            if (dlgPrintEmail.ShowDialog() == true)
            {
                DialogResult = true;
            }
        }
    }
}
