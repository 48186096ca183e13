/*
 * Drives a report preview and its print/export popup. Init fills Format_Panel with buttons whose
 * Tag holds either a PrintQueue or a target file path, and Format_Click hands that Tag to
 * PrintExport, which branches on its type. Every output path gets its document from
 * GetDocumentToPrint, which chooses between regenerating the report (without patient and clinic
 * data when PHI is excluded, or for a page range) and reusing the view model's document. It
 * records the choice in GetDocumentToPrint_isPHI_Included. The last printer job is kept in the
 * static PrintJob held by ReportController, so it outlives this view, and btnJobStatus_Click
 * reports on it. Most members dereference ViewModel without a check, so DataContext must be a
 * ReportVM before Init or any command runs.
 */
using drabetia.share.utils;
using Microsoft.Win32;
using lorsadex.controls;
using lorsadex.data.filer;
using lorsadex.data.study;
using lorsadex.dialogs;
using lorsadex.helpers;
using lorsadex.report;
using lorsadex.ViewModel;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Printing;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Xps.Packaging;
using System.Xml.XPath;

namespace lorsadex.View
{
    public partial class ReportView : UserControl
    {
        /// <summary>
        /// GetDocumentToPrint overwrites this on every call: it is false only when that call
        /// stripped patient and clinic data. btnEmail_Click reads it straight after its own call.
        /// </summary>
        private bool GetDocumentToPrint_isPHI_Included;
        public ReportView()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Forwards to ReportController.PrintJob, so a job started here is still visible to a later
        /// ReportView instance; Init uses it to enable the job status display.
        /// </summary>
        public static CReport.PrintJob? PrintJob { get => lorsadex.Controller.ReportController.PrintJob; set => lorsadex.Controller.ReportController.PrintJob = value; }

        /// <summary>
        /// Returns null when DataContext is not a ReportVM.
        /// </summary>
        public ReportVM? ViewModel
        {
            get { return this.DataContext as ReportVM; }
            set { this.DataContext = value; }
        }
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
        /// Adds one printer button whose Tag is the queue and whose label is the printer name, plus
        /// a red second line when SpotTroubleUsingQueueAttributes reports a problem. Returns true
        /// only when the printer matches defaultPrinter. In that case the button is placed first in
        /// the panel and focused. A null printer adds nothing, and an exception is logged and
        /// leaves the current result.
        /// </summary>
        private bool AddPrinter(PrintQueue printer, PrintQueue? defaultPrinter)
        {
            bool found = false;
            try
            {
                if (printer != null)
                {
                    Button btn = new Button() { Tag = printer };
                    btn.Click += Format_Click;
                    string error = "";
                    // The call fills error through ref; a blank result means no red line is added.
                    CReport.SpotTroubleUsingQueueAttributes(ref error, printer);

                    TextBlock tb = new TextBlock();
                    tb.Inlines.Add(new Run() { Text = printer.Name });
                    if (!string.IsNullOrWhiteSpace(error))
                    {
                        tb.Inlines.Add(new LineBreak());
                        tb.Inlines.Add(new Run() { Text = error, Foreground = Brushes.Red });
                    }
                    btn.Content = tb;
                    // Compared by Name; Init passes the same queue for both arguments, so a
                    // non-null default always matches.
                    if (defaultPrinter != null && defaultPrinter.Name.Equals(printer.Name))
                    {
                        Format_Panel.Children.Insert(0, btn);
                        btn.Focus();
                        found = true;
                    }
                    else
                    {
                        Format_Panel.Children.Add(btn);
                    }
                }
            }
            catch (Exception e)
            {
                CLogger.Log.Error(e);
            }
            return found;
        }
        /// <summary>
        /// Button order: the print-dialog button, then the temp PDF file, then one PDF file per
        /// removable or network drive. The default printer is inserted at index 0, ahead of all of
        /// them.
        /// </summary>
        public void Init(CStudy Study)
        {
            this.ViewModel.SetDocument(Study);

            ctlExportPHI.Init(true, true);

            Button btn = new Button() { Tag = "Custom" };
            btn.Click += Custom_Click;
            btn.Content = new TextBlock() { Text = string.Format("Windows Print Dialog...", btn.Tag) };
            Format_Panel.Children.Add(btn);

            // add default printer
            PrintQueue? defaultPrinter = CReport.GetDefaultPrinter();
            // found is true only when a default printer exists, and it decides below whether the
            // temp PDF button takes focus.
            bool found = AddPrinter(defaultPrinter, defaultPrinter);

            // pdf output
            string pdfPath = CFiler.GetTempFileNamePDF(CGlobalsLORSADEX.DirLORSADEX); 

            btn = new Button() { Tag = pdfPath };
            btn.Click += Format_Click;
            btn.Content = new TextBlock() { Text = string.Format("Microsoft PDF ({0})", btn.Tag) };
            Format_Panel.Children.Add(btn);
            // Without a default printer, the temp PDF button gets focus instead.
            if (!found)
            {
                btn.Focus();
            }

            List<DriveInfo>? lst = CExport.GetDrives(new[] { System.IO.DriveType.Removable, System.IO.DriveType.Network });
            if (lst != null)
            {
                foreach (var lstItem in lst)
                {
                    // GetStudyName is null when there is no study or study record, and then no
                    // drive buttons are added.
                    if (lstItem != null && GetStudyName() != null)
                    {
                        // Gives <drive root>\LORSADEX_report\<study name>.pdf. The name has no dot, so
                        // ChangeExtension appends ".pdf".
                        string resultfile = Path.Combine(lstItem.RootDirectory.ToString(), @"LORSADEX_report", GetStudyName()); // some file name
                        resultfile = Path.ChangeExtension(resultfile, "pdf");
                        btn = new Button() { Tag = resultfile };
                        btn.Click += Format_Click;
                        btn.Content = new TextBlock() { Text = string.Format("Microsoft PDF ({0})", resultfile) };
                        Format_Panel.Children.Add(btn);
                        // Each drive button takes focus in turn, so the last drive listed ends up
                        // focused.
                        btn.Focus();
                    }
                }
            }

            // Lets the view model show the job status button when a job from an earlier export is
            // still recorded.
            this.ViewModel.LastPrintJobStatusAvailable = PrintJob != null ? true : false;
        }
        /// <summary>
        /// First toggles PrintPopup through ButtonPrint_Click, then opens the system print dialog.
        /// </summary>
        private void Custom_Click(object sender, RoutedEventArgs e)
        {
            ButtonPrint_Click(sender, e);
            if (sender is Button)
            {
                Print_Using_PrintDialog();
            }
        }

        /// <summary>
        /// The button's Tag selects the output: a PrintQueue prints, and a string is a file path to
        /// write.
        /// </summary>
        private void Format_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button btn)
            {
                PrintExport(btn.Tag);
            }
            e.Handled = true;
        }
        /// <summary>
        /// Does nothing when there is no view model or no exit handler.
        /// </summary>
        private void ExitCommand(object? param)
        {
            this.ViewModel?.cmdExit.OnExecute?.Invoke(param);
        }
        /// <summary>
        /// Offers pages 1 to the viewer's page count. A user page selection regenerates only that
        /// range, and any other selection uses the default range. Printing happens only for a
        /// document with at least one page, but the view exits after any OK. Cancel leaves the view
        /// open, and errors are only logged.
        /// </summary>
        private void Print_Using_PrintDialog()
        {
            try
            {
                PrintDialog printDialog = new PrintDialog();
                printDialog.MaxPage = (uint)_viewer.PageCount;
                printDialog.PageRangeSelection = PageRangeSelection.AllPages;
                printDialog.UserPageRangeEnabled = true;
                if (printDialog.ShowDialog() == true)
                {
                    var v = GetDocumentToPrint(printDialog.PageRangeSelection == PageRangeSelection.UserPages ? printDialog.PageRange : CDocument.DefaultPageRange, forcePHI_Exclude:false);
                    if (v != null && v.DocumentPaginator.PageCount > 0)
                    {
                        printDialog.PrintDocument(v?.DocumentPaginator, "BraroRio.com");
                    }
                    this.ExitCommand(null);
                }
            }
            catch (Exception e)
            {
                CLogger.Log.Error(e);
            }
        }

        /// <summary>
        /// A missing control or view model gives false, which means PHI is included.
        /// </summary>
        public bool ExcludePHI()
        { 
            return ctlExportPHI?.ViewModel?.IEPHI == ctlExportPHIVM.eIncludeExclude.Exclude;
        }
        /// <summary>
        /// Three cases. With PHI excluded (by the selector or by forcePHI_Exclude), the report is
        /// regenerated for pageRange with patient and clinic removed. With PHI included and a
        /// non-default range, it is regenerated for that range. With PHI included and the default
        /// range, the view model's existing DocumentPaginatorSource is reused without regenerating.
        /// </summary>
        private IDocumentPaginatorSource? GetDocumentToPrint(PageRange pageRange, bool forcePHI_Exclude = false)
        {
            // Reset first so the flag describes only this call; a missing study returns null with
            // the flag left true.
            GetDocumentToPrint_isPHI_Included = true;
            if (this.ViewModel.Study == null)
            {
                return null;
            }

            IDocumentPaginatorSource? source = null;
            if (forcePHI_Exclude||this.ExcludePHI())
            {
                GetDocumentToPrint_isPHI_Included = false;
                // generate without patient and clinic data, then restore them
                CPatient? patient = this.ViewModel.Study.Patient;
                CClinic? clinic = this.ViewModel.Study.Clinic;
                try
                {
                    this.ViewModel.Study.Patient = null;
                    this.ViewModel.Study.Clinic = null;
                    source = CReport.GenerateFixedDocumentPageRange(this.ViewModel.Study, pageRange);
                }
                finally
                {
                    this.ViewModel.Study.Patient = patient;
                    this.ViewModel.Study.Clinic = clinic;
                }
            }
            else if (pageRange != CDocument.DefaultPageRange)
            {
                source = CReport.GenerateFixedDocumentPageRange(this.ViewModel.Study, pageRange);
            }
            if (source == null)
            { 
                // Reached when nothing was generated above, including the default-range case with
                // PHI included.
                source = this.ViewModel.DocumentPaginatorSource;
            }
            return source;
        }
        /// <summary>
        /// Builds the creation time as yyyyMMdd_HHmmss_ followed directly by the study GUID. Init
        /// uses it as a file name, and the print and email paths use it as a job or document name.
        /// </summary>
        private string? GetStudyName()
        {
            if (this.ViewModel.Study == null || this.ViewModel.Study.StudyRec == null) 
            { 
                return null;
            }
            return string.Format("{0}{1}", this.ViewModel.Study.StudyRec.StudyDateTimeCreated.ToString(@"yyyyMMdd_HHmmss_"), this.ViewModel.Study.StudyRec.StudyGUID.ToString());
        }
        /// <summary>
        /// A string Tag is a file path. An .xps file is written directly, a .pdf goes through the
        /// first queue that GetListOfPrinters returns for "pdf", and any other extension writes
        /// nothing. A file that exists afterwards is opened, and the view exits. A PrintQueue Tag
        /// writes a temporary XPS file and submits it as a print job. Exceptions are logged and
        /// shown, and the view stays open.
        /// </summary>
        private void PrintExport(object tag)
        {
            try
            {
                PrintQueue? printQueue = tag as PrintQueue;
                string? fileName = tag as String;


                var source = GetDocumentToPrint(CDocument.DefaultPageRange);
                if (source == null)
                {
                    return;
                }

                var studyName = GetStudyName();
                if (fileName != null)
                {
                    // Creates the target folder first, since drive paths point into a
                    // LORSADEX_report folder that may not exist yet.
                    CBaseDir.VerifyPathExist(Path.GetDirectoryName(fileName));

                    // Deleting first means the File.Exists check below only sees a file written by
                    // this call.
                    if (File.Exists(fileName)) File.Delete(fileName);

                    string? ext = Path.GetExtension(fileName);
                    if (!string.IsNullOrWhiteSpace(ext))
                    {
                        // Lower-cased so ".PDF" or ".Xps" still match.
                        ext = ext.ToLower();
                        if (ext.Equals(".xps"))
                        {
                            using (XpsDocument xpsd = new XpsDocument(fileName, FileAccess.ReadWrite, CompressionOption.Fast))
                            {
                                var xw = XpsDocument.CreateXpsDocumentWriter(xpsd);
                                xw.Write(source.DocumentPaginator);
                            }
                        }
                        else if (ext.Equals(".pdf"))
                        {
                            PrintQueueCollection? queueCollections = CReport.GetListOfPrinters("pdf", null);
                            var queue = queueCollections?.FirstOrDefault();
                            // With no matching PDF queue, no file is written and nothing is
                            // opened, but the view still exits.
                            if (queue != null)
                            {
                                PrintXps2Pdf.FixedDocument2Pdf(queue, source, fileName, "LORSADEX Report");
                            }
                        }

                    }
                    if (File.Exists(fileName))
                    {
                        // UseShellExecute opens the file in the application associated with its
                        // extension.
                        Process.Start(new ProcessStartInfo(fileName) { UseShellExecute = true });
                    }

                    this.ExitCommand(null);
                }
                else if (printQueue != null)
                {
                    fileName = CFiler.GetTempFileNameXps(CGlobalsLORSADEX.DirLORSADEX);
                    using (XpsDocument xpsd = new XpsDocument(fileName, FileAccess.ReadWrite, CompressionOption.SuperFast))
                    {
                        var xw = XpsDocument.CreateXpsDocumentWriter(xpsd);
                        xw.Write(source.DocumentPaginator);
                    }
                    PrintJob = CReport.PrintXpsFile(printQueue.Name, studyName, fileName, 1);
                    // Waits at most one second; an error set after that is not shown here but
                    // appears in btnJobStatus_Click.
                    PrintJob.Thread.Join(1000);
                    if (!string.IsNullOrWhiteSpace(PrintJob.Error))
                    { 
                        MessageBox.Show(PrintJob.Error, "Report Export Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    this.ExitCommand(null);
                }
            }
            catch (Exception e)
            {
                CLogger.Log.Error(e);
                MessageBox.Show(e.Message, "Report Export Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Opens the export dialog modally with the study and the viewer's page count.
        /// </summary>
        private void Print_Using_PrintJob()
        {
            dlgPrintExport sb = new dlgPrintExport() { Owner = Window.GetWindow(this) };
            sb.Init(this.ViewModel.Study, _viewer.PageCount);
            var dref = sb.ShowDialog();
        }

        /// <summary>
        /// Enabled only when the view model's document has at least one page; the DICOM command
        /// reuses this rule.
        /// </summary>
        private void CommandBinding_CanExecutePrint(object sender, CanExecuteRoutedEventArgs e)
        {
            var cps = this.ViewModel?.DocumentPaginatorSource;
            var paginator = cps?.DocumentPaginator;
            e.CanExecute = (paginator != null && paginator.PageCount > 0);
            e.Handled = true;
        }

        private void CommandBinding_ExecutedPrint(object sender, ExecutedRoutedEventArgs e)
        {
            ButtonPrint_Click(sender, e);
            e.Handled = true;
        }

        private void CommandBinding_CanExecuteDICOM(object sender, CanExecuteRoutedEventArgs e)
        {
            CommandBinding_CanExecutePrint(sender, e);
        }

        /// <summary>
        /// Passes the controller's main window and the current study, with null as the second
        /// argument.
        /// </summary>
        private void CommandBinding_ExecutedDICOM(object sender, ExecutedRoutedEventArgs e)
        {
            CReport.Dicom(this.ViewModel.Controller.MainWindow, null, this.ViewModel.Study);
            e.Handled = true;
        }

        private void CommandBinding_ExecutedExport(object sender, ExecutedRoutedEventArgs e)
        {
            Print_Using_PrintJob();
            e.Handled = true;
        }

        private void CommandBinding_ExecutedEmail(object sender, ExecutedRoutedEventArgs e)
        {
            btnEmail_Click(sender, e);
            e.Handled = true;
        }

        /// <summary>
        /// The zoom and page handlers forward to _viewer and mark the routed command handled so it
        /// goes no further.
        /// </summary>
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

        private void CommandBinding_CanExecuteIncreaseZoom(object sender, CanExecuteRoutedEventArgs e)
        {
            // Every CanExecute handler here checks that _viewer is null before asking it anything.
            e.CanExecute = (_viewer != null && _viewer.CanIncreaseZoom);
            e.Handled = true;
        }

        private void CommandBinding_CanExecuteDecreaseZoom(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (_viewer != null && _viewer.CanDecreaseZoom);
            e.Handled = true;
        }

        private void CommandBinding_CanExecuteFitToWidthCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            // Fit and thumbnail commands are enabled only when _viewer reports that page 1 can be
            // reached.
            e.CanExecute = (_viewer != null && _viewer.CanGoToPage(1));
            e.Handled = true;
        }

        private void CommandBinding_CanExecuteFitToHeightCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (_viewer != null && _viewer.CanGoToPage(1));
            e.Handled = true;
        }

        private void CommandBinding_CanExecuteViewThumbnailsCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (_viewer != null && _viewer.CanGoToPage(1));
            e.Handled = true;
        }

        private void CommandBinding_CanExecutePreviousPage(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (_viewer != null && _viewer.CanGoToPreviousPage);
            e.Handled = true;
        }

        private void CommandBinding_CanExecuteNextPage(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (_viewer != null && _viewer.CanGoToNextPage);
            e.Handled = true;
        }

        private void CommandBinding_CanExecuteFirstPage(object sender, CanExecuteRoutedEventArgs e)
        {
            // First page follows CanGoToPreviousPage and Last page follows CanGoToNextPage, so
            // each is disabled when the viewer is already at that end.
            e.CanExecute = (_viewer != null && _viewer.CanGoToPreviousPage);
            e.Handled = true;
        }

        private void CommandBinding_CanExecuteLastPage(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (_viewer != null && _viewer.CanGoToNextPage);
            e.Handled = true;
        }

        /// <summary>
        /// Shared by the print command and Custom_Click; each call flips the popup state.
        /// </summary>
        private void ButtonPrint_Click(object sender, RoutedEventArgs e)
        {
            PrintPopup.IsOpen = !PrintPopup.IsOpen;
            e.Handled = true;
        }

        /// <summary>
        /// Starts from an IsXpsDevice header and appends any live thread, a non-Stopped state, the
        /// queue info and the error. For example, a stopped thread with no queue info and no error
        /// leaves only the header, so the complete-with-no-issues line is added. Nothing is shown
        /// when there is no PrintJob.
        /// </summary>
        private void btnJobStatus_Click(object sender, RoutedEventArgs e)
        {
            if (PrintJob != null)
            {
                string msg = string.Format("IsXpsDevice: {0}\n", PrintJob.IsXpsDevice.ToString());
                string header = msg;
                if (PrintJob.Thread.IsAlive)
                {
                    msg += "Thread IsAlive\n";
                }
                if (PrintJob.Thread.ThreadState != System.Threading.ThreadState.Stopped)
                {
                    msg += string.Format("ThreadState: {0}\n", PrintJob.Thread.ThreadState.ToString());
                }
                string info = CReport.GetPrintJobInfo(PrintJob.JobIdentifier);
                if (!string.IsNullOrWhiteSpace(info))
                {
                    msg += "Print Job is queued: \n";
                    msg += info;
                    msg += "\n";
                }
                if (!string.IsNullOrWhiteSpace(PrintJob.Error))
                {
                    msg += "Print Job Error while adding to Queue: \n";
                    msg += PrintJob.Error;
                    msg += "\n";
                }
                if (msg == header)
                {
                    msg += "Print Job complete with no issues detected.";
                }
                MessageBox.Show(msg, "Report Export Status", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            e.Handled = true;
        }

        private void btnEmail_Click(object sender, RoutedEventArgs e)
        {
            // When ConfigHipaa.TrustEmail is false, PHI is stripped whatever the selector says;
            // otherwise the selector decides.
            var doc = GetDocumentToPrint(CDocument.DefaultPageRange, forcePHI_Exclude:!this.ViewModel.ConfigHipaa.TrustEmail);
            if (doc == null)
            {
                return;
            }
            var studyName = GetStudyName();

            dlgPrintEmail email = new dlgPrintEmail();
            email.Init();
            email.Owner = Window.GetWindow(this);
            // GetDocumentToPrint_isPHI_Included still holds the result of the call above, telling
            // the dialog whether the attached document carries PHI.
            email.Init(doc, studyName, this.GetDocumentToPrint_isPHI_Included);
            // The view exits only when the email dialog returns true.
            if (email.ShowDialog()==true)
            { 
                this.ExitCommand(null);
            }   
        }
    }
}
