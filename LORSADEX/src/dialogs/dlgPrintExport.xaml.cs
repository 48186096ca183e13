/*
 * Lets the user send a study report to a printer, to an XPS or PDF file, or by email, choosing the
 * page range, the copy count and whether PHI is included. Init builds the view model and fills a
 * panel with one button per target: the default printer, a custom print dialog, a temporary PDF
 * file and a PDF path on each removable or network drive. Each button's Tag carries either a
 * PrintQueue or a file path. Every target ends in PrintExport or the email dialog, and both ask
 * GetDocumentToPrint for a document that honours the range and the PHI choice. A printer job is
 * kept in a static field, so a later status check can report on it even from a new dialog.
 */
using lorsadex.controls;
using lorsadex.data.study;
using lorsadex.helpers;
using lorsadex.report;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Printing;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Documents.Serialization;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Xps.Packaging;
using System.Windows.Xps;

namespace lorsadex.dialogs
{
    /// <summary>
    /// Backs the export dialog's bindings. Page range and copy count raise change notifications so
    /// the bound fields refresh when the spin commands change them.
    /// </summary>
    public class dlgPrintExportVM : data.common.CNotifyPropertyChanged
    {
        PageRange pageRange;
        public PageRange PageRange { get { return pageRange; } }
        /// <summary>
        /// These setters write straight into the pageRange field, so PageRange always reflects the
        /// latest From and To. There is no range check here; the limits come from the CanExecute
        /// handlers and Custom_Click.
        /// </summary>
        public int PageRangeFrom { get { return pageRange.PageFrom; } set { pageRange.PageFrom = value; OnPropertyChanged("PageRangeFrom"); } }
        public int PageRangeTo { get { return pageRange.PageTo; } set { pageRange.PageTo = value; OnPropertyChanged("PageRangeTo"); } }

        private int copyCount;
        /// <summary>
        /// The local copyCount shadows the field and is clamped to 1..10 before SetProperty stores
        /// it; for example 0 becomes 1 and 15 becomes 10.
        /// </summary>
        public int CopyCount { get { return copyCount; } set { int copyCount = value; if (copyCount < 1) copyCount = 1; else if (copyCount > 10) copyCount = 10; SetProperty(ref this.copyCount, copyCount); } }

        /// <summary>
        /// The report as last produced for the study. It is used unchanged when neither a partial
        /// page range nor PHI exclusion calls for a rebuilt document.
        /// </summary>
        public IDocumentPaginatorSource DocumentPaginatorSource_original;

        public data.config.CConfigEmail ConfigEmail { get { return CGlobalsLORSADEX.ConfigSettings.ConfigEmail; } }
        public data.config.CConfigHipaa ConfigHipaa { get { return CGlobalsLORSADEX.ConfigSettings.ConfigHipaa; } }

        public data.study.CStudy study { get; set; }
        public int MaxPage { get; set; }

        /// <summary>
        /// Folder created under each drive root to hold exported reports.
        /// </summary>
        public const string pathUSB = "LORSADEX_report";

        bool lastPrintJobStatusAvailable;
        /// <summary>
        /// Tells the UI that a job from an earlier print exists; set at the end of Init from the
        /// static PrintJob.
        /// </summary>
        public bool LastPrintJobStatusAvailable { get { return lastPrintJobStatusAvailable; } set { SetProperty(ref this.lastPrintJobStatusAvailable, value); } }
    }

    /// <summary>
    /// Interaction logic for dlgPrintExport.xaml
    /// </summary>
    public partial class dlgPrintExport : Window
    {
        /// <summary>
        /// Set by every GetDocumentToPrint call, and false only when the returned document was
        /// built without patient and clinic. btnEmail_Click reads it right after that call.
        /// </summary>
        bool GetDocumentToPrint_isPHI_Included;

        //--------------------------------------
        public dlgPrintExport()
        {
            InitializeComponent();
        }

        //--------------------------------------
        public dlgPrintExportVM ViewModel
        {
            get { return this.DataContext as dlgPrintExportVM; }
            set { this.DataContext = value; }
        }

        //--------------------------------------
        // https://social.msdn.microsoft.com/Forums/vstudio/en-US/bc6d94a5-9b78-4a61-b7cd-abe3d4040c3b/printing-pdf-document-in-wpf-in-documentpaginatorsource?forum=wpf
        private bool AddPrinter(PrintQueue printer, PrintQueue defaultPrinter)
        {
            // Adds one button for a print queue and returns whether that queue is the default
            // printer, so Init knows whether another button still needs focus.
            bool isDefault = false;
            try
            {
                if (printer != null)
                {
                    // https://stackoverflow.com/questions/1523817/using-the-printer-settings-dialog
                    Button button = new Button() { Tag = printer };
                    button.Click += Format_Click;
                    string error = "";
                    // Any problem text the queue reports is shown in red under the printer name,
                    // so the user sees it before choosing that printer.
                    CReport.SpotTroubleUsingQueueAttributes(ref error, printer);
                    TextBlock textBlock = new TextBlock { Text = printer.Name };
                    if (!(string.IsNullOrWhiteSpace(error)))
                    {
                        textBlock.Inlines.Add(new LineBreak());
                        textBlock.Inlines.Add(new Run() { Text = error, Foreground = Brushes.Red });
                    }
                    button.Content = textBlock;

                    // Insert the default printer first
                    if ((defaultPrinter != null) && defaultPrinter.Name.Equals(printer.Name))
                    {
                        // The default printer goes to index 0, ahead of the Custom button added
                        // earlier, and takes keyboard focus.
                        Format_Panel.Children.Insert(0, button);
                        // https://stackoverflow.com/a/790481/2639642
                        button.Focus();
                        isDefault = true;
                    }
                    else
                        Format_Panel.Children.Add(button);
                }
            }
            catch (Exception e)
            {
                // A queue that throws while being inspected is logged, and Init still goes on to
                // add the remaining targets.
                drabetia.share.utils.CLogger.Log.Error(e);
            }

            return isDefault;
        }

        //--------------------------------------
        public void Init(lorsadex.data.study.CStudy study, int MaxPage)
        {
            // Each Init makes a fresh view model; the range starts at all pages (1..MaxPage) with
            // one copy.
            ViewModel = new dlgPrintExportVM();
            ViewModel.study = study;
            ViewModel.MaxPage = MaxPage;
            ViewModel.DocumentPaginatorSource_original = CReport.GetLatestDocumentPaginatorSource(ViewModel.study);
            ViewModel.PageRangeFrom = 1;
            ViewModel.PageRangeTo = ViewModel.MaxPage;
            ViewModel.CopyCount = 1;

            ctlExportPHI.Init(true, true);

            // Add Menu items for Printers
            {
                // https://stackoverflow.com/questions/1523817/using-the-printer-settings-dialog
                // https://stackoverflow.com/questions/790423/how-to-loop-through-printerqueuecollections-items/30069650#30069650
                // https://stackoverflow.com/questions/2379071/how-do-i-make-a-pagesetupdialog-create-a-new-printersettings-object-for-me

                {
                    // Opens the system print dialog rather than printing directly.
                    Button button = new Button() { Tag = "Custom" };
                    button.Click += Custom_Click;
                    button.Content = new TextBlock { Text = string.Format("Custom Print...", button.Tag) };
                    Format_Panel.Children.Add(button);
                }

                // Records whether a default printer button took focus; if none did, the temporary
                // PDF button gets it.
                bool found = false;
                {
                    PrintQueue defaultPrinter = CReport.GetDefaultPrinter();
                    found |= AddPrinter(defaultPrinter, defaultPrinter);
                }

                {
                    // This Tag is a file path, so PrintExport treats it as a file target and picks
                    // the output format from its extension.
                    string tmp = lorsadex.data.filer.CFiler.GetTempFileNamePDF(CGlobalsLORSADEX.DirLORSADEX);
                    Button button = new Button() { Tag = tmp };
                    button.Click += Format_Click;
                    button.Content = new TextBlock { Text = string.Format("Microsoft PDF ({0})", button.Tag) };
                    Format_Panel.Children.Add(button);

                    if (!found)
                        button.Focus();
                }

                // Add USB
                IEnumerable<System.IO.DriveInfo> list = CExport.GetDrives(new DriveType[] { DriveType.Removable, DriveType.Network });
                // Each drive gets a button whose Tag is root\LORSADEX_report\<study name>.pdf.
                // Every one of them calls Focus, so the last drive listed ends up focused,
                // overriding the default printer.
                if (list != null)
                {
                    foreach (System.IO.DriveInfo driveInfo in list)
                    {
                        if (driveInfo != null && GetStudyName() != null)
                        {
                            string tmp = System.IO.Path.Combine(driveInfo.RootDirectory.ToString(), dlgPrintExportVM.pathUSB, GetStudyName());
                            // The study name has no extension, so ChangeExtension simply appends
                            // .pdf.
                            tmp = System.IO.Path.ChangeExtension(tmp, "pdf");
                            Button button = new Button() { Tag = tmp };
                            button.Click += Format_Click;
                            button.Content = new TextBlock { Text = string.Format("Microsoft PDF ({0})", tmp) };
                            Format_Panel.Children.Add(button);

                            button.Focus();
                        }
                    }
                }

                // PrintJob is static and outlives dialog instances, so this is true after any
                // earlier job sent to a printer.
                ViewModel.LastPrintJobStatusAvailable = (PrintJob != null);
            }
        }

        //--------------------------------------
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            SetFocus();
        }

        //--------------------------------------
        private void SetFocus()
        {
        }

        //--------------------------------------
        private void Custom_Click(object sender, RoutedEventArgs e)
        {
            // The chosen range is clamped to 1..MaxPage, and the copy count passes through the
            // view model's 1..10 clamp before printing to the selected queue.
            if (sender is Button)
            {
                PrintDialog printDialog = new PrintDialog();
                printDialog.PageRangeSelection = PageRangeSelection.AllPages;
                printDialog.UserPageRangeEnabled = true;
                // Kept at 1 or more so that a study with MaxPage 0 still gives the dialog a valid
                // maximum.
                printDialog.MaxPage = (uint)Math.Max(1, ViewModel.MaxPage);
                printDialog.PageRange = ViewModel.PageRange;
                if (printDialog.ShowDialog() == true)
                {
                    if (printDialog.PageRangeSelection == PageRangeSelection.UserPages)
                    {
                        ViewModel.PageRangeFrom = Math.Max(1, printDialog.PageRange.PageFrom);
                        ViewModel.PageRangeTo = Math.Min(ViewModel.MaxPage, printDialog.PageRange.PageTo);
                    }
                    else
                    {
                        // Choosing all pages resets to the full range, which lets
                        // GetDocumentToPrint reuse the original document unless PHI is excluded.
                        ViewModel.PageRangeFrom = 1;
                        ViewModel.PageRangeTo = ViewModel.MaxPage;
                    }
                    if (printDialog.PrintTicket?.CopyCount != null)
                    {
                        ViewModel.CopyCount = printDialog.PrintTicket.CopyCount.Value;
                    }
                    PrintExport(printDialog.PrintQueue);
                }
            }

            e.Handled = true;
        }

        //--------------------------------------
        private void Format_Click(object sender, RoutedEventArgs e)
        {
            // The Tag holds either a PrintQueue or a file path string, and PrintExport tells the
            // two apart.
            Button button = sender as Button;
            if (button != null)
            {
                PrintExport(button.Tag);
            }

            e.Handled = true;
        }

        //--------------------------------------
        public bool ExcludePHI()
        {
            // The null-conditionals make the result false when the PHI control or its view model
            // is absent, which means PHI is included.
            return ctlExportPHI?.ViewModel?.IEPHI == ctlExportPHIVM.eIncludeExclude.Exclude;
        }

        //--------------------------------------
        private IDocumentPaginatorSource GetDocumentToPrint(bool forcePHI_Exclude = false)
        {
            // The flag is reset first, so a null-study return leaves it at its default of
            // included.
            GetDocumentToPrint_isPHI_Included = true;

            if (ViewModel.study == null)
            {
                return null;
            }

            IDocumentPaginatorSource document = null;

            // To exclude PHI, Patient and Clinic are detached from the shared study only while the
            // document is built. They are restored in finally, so the study stays intact even if
            // creation throws.
            if (forcePHI_Exclude || ExcludePHI())
            {
                GetDocumentToPrint_isPHI_Included = false;
                CDocument documentCreater = new CDocument();
                CPatient patient = ViewModel.study.Patient;
                CClinic clinic = ViewModel.study.Clinic;
                ViewModel.study.Patient = null;
                ViewModel.study.Clinic = null;
                try
                {
                    document = documentCreater.CreateDocument(ViewModel.study, ViewModel.PageRange);
                }
                finally
                {
                    ViewModel.study.Patient = patient;
                    ViewModel.study.Clinic = clinic;
                }
            }
            else if (ViewModel.PageRange.PageFrom != 1 || ViewModel.PageRange.PageTo != ViewModel.MaxPage)
            {
                // A partial range needs a freshly built document. For example, with MaxPage 5, the
                // range 1..5 falls through to the original while 2..5 is rebuilt.
                CDocument documentCreater = new CDocument();
                document = documentCreater.CreateDocument(ViewModel.study, ViewModel.PageRange);
            }

            if (document == null)
            {
                // will work only for the default printer and not custom
                document = ViewModel.DocumentPaginatorSource_original;
            }

            return document;
        }

        //--------------------------------------
        private string GetStudyName()
        {
            // Returns null when there is no study record, and Init then adds no drive buttons.
            if (ViewModel.study == null || ViewModel.study.StudyRec == null)
            {
                return null;
            }
            // Produces the creation time as yyyyMMdd_HHmmss_ followed by the study GUID. It is
            // used as the exported file name and the print job name.
            string studyName = string.Format("{0}{1}", ViewModel.study.StudyRec.StudyDateTimeCreated.ToString("yyyyMMdd_HHmmss_")
                , ViewModel.study.StudyRec.StudyGUID.ToString()
            );
            return studyName;
        }

        //--------------------------------------
        private void PrintExport(object tag)
        {
            try
            {
                // For the buttons Init builds, exactly one of these casts succeeds: a PrintQueue
                // for printers or a string path for file targets.
                PrintQueue printer = tag as PrintQueue;
                var fileName = tag as string;

                // A null document means there is no study, and then nothing is exported.
                IDocumentPaginatorSource documentPaginatorSource = GetDocumentToPrint();

                if (documentPaginatorSource == null)
                {
                    return;
                }

                string studyName = GetStudyName();

                if (fileName != null)
                {
                    // Removable and network targets may not have the LORSADEX_report folder yet.
                    drabetia.share.utils.CBaseDir.VerifyPathExist(Path.GetDirectoryName(fileName));
                    // XPS.Save cannot overwrite existing files
                    if (File.Exists(fileName))
                    {
                        File.Delete(fileName);
                    }

                    // Only .xps and .pdf produce output. Any other extension writes nothing, so
                    // there is no file to open afterwards.
                    var extension = Path.GetExtension(fileName);

                    if (!string.IsNullOrWhiteSpace(extension))
                    {
                        extension = extension.ToLower();

                        if (extension.Equals(".xps"))
                        {
                            // Disposing the XpsDocument closes the package before the file is
                            // opened below.
                            using (XpsDocument xpsDoc = new XpsDocument(fileName, FileAccess.ReadWrite, CompressionOption.NotCompressed))
                            {
                                XpsDocumentWriter xpsdw = XpsDocument.CreateXpsDocumentWriter(xpsDoc);

                                xpsdw.Write(documentPaginatorSource.DocumentPaginator);
                            }
                        }
                        else if (extension.Equals(".pdf"))
                        {
                            // Direct print to PDF outputs PDF 1.7 which is encrypted.
                            // Therefore do not print directly to PDF, instead use intermediate XPS then XPS2PDF and finally delete the intermediate XPS.

                            // PrintDocument class with PrintController to bypass the PrintDialog
                            // https://stackoverflow.com/a/10111074/2639642

                            // Settings > Printers and Scanners add printer > Microsoft Print to PDF

                            // Arranging orientation of a variety of page sizes in printing may be difficult to program.
                            // https://learn.microsoft.com/en-us/dotnet/api/system.drawing.printing.printdocument.originatdefaultpagesettings?view=netframework-4.8
                            // https://learn.microsoft.com/en-us/dotnet/api/system.drawing.printing.pagesettings.landscape?view=netframework-4.8
                            // https://learn.microsoft.com/en-us/dotnet/api/system.windows.controls.pagemedia.portrait?view=netframework-4.8
                            // https://learn.microsoft.com/en-us/dotnet/api/system.printing.printcapabilities.pageorientationcapability?view=netframework-4.8

                            PrintQueueCollection printerQueue = CReport.GetListOfPrinters(@"pdf", null);
                            // The first queue matching pdf performs the conversion; if none is
                            // found, no file is written.
                            PrintQueue printer1 = printerQueue?.FirstOrDefault();

                            if (printer1 != null)
                            {
                                PrintXps2Pdf.FixedDocument2Pdf(printer1, documentPaginatorSource, fileName, "LORSADEX Report");
                            }
                        }
                    }

                    // The written file is opened in its associated application through the shell.
                    if (File.Exists(fileName))
                    {
                        // https://stackoverflow.com/questions/21251681/how-to-open-a-file-pdf-document-using-the-process-class
                        var processPdf = new System.Diagnostics.ProcessStartInfo(fileName)
                        {
                            UseShellExecute = true
                        };
                        System.Diagnostics.Process.Start(processPdf);
                    }

                    // The dialog closes with success even when no file was produced.
                    this.DialogResult = true;
                }
                else if (printer != null)
                {
                    // Printing goes through a temporary XPS file written here and handed to
                    // CReport.PrintXpsFile together with the copy count.
                    fileName = lorsadex.data.filer.CFiler.GetTempFileNameXps(CGlobalsLORSADEX.DirLORSADEX);

                    using (XpsDocument xpsDoc = new XpsDocument(fileName, FileAccess.ReadWrite, CompressionOption.SuperFast))
                    {
                        XpsDocumentWriter xpsdw = XpsDocument.CreateXpsDocumentWriter(xpsDoc);

                        xpsdw.Write(documentPaginatorSource.DocumentPaginator);
                    }

                    PrintJob = CReport.PrintXpsFile(printer.Name, studyName, fileName, ViewModel.CopyCount);
                    // Waits up to one second for the job's thread so that an error raised early
                    // can be shown now; later errors remain visible through the job status button.
                    PrintJob.Thread.Join(1000);
                    if (!string.IsNullOrWhiteSpace(PrintJob.Error))
                    {
                        MessageBox.Show(PrintJob.Error, "Report Export Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }

                    this.DialogResult = true;
                }
            }
            catch (Exception ex)
            {
                // On an exception the dialog stays open, and the error is logged and shown.
                drabetia.share.utils.CLogger.Log.Error(ex);
                MessageBox.Show(ex.Message, "Report Export Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        //--------------------------------------
        private void CommandBinding_ExecutedPageRangeStartUp(object sender, ExecutedRoutedEventArgs e)
        {
            ViewModel.PageRangeFrom++;
            e.Handled = true;
        }
        //--------------------------------------
        private void CommandBinding_ExecutedPageRangeStartDn(object sender, ExecutedRoutedEventArgs e)
        {
            ViewModel.PageRangeFrom--;
            e.Handled = true;
        }
        //--------------------------------------
        private void CommandBinding_ExecutedPageRangeEndUp(object sender, ExecutedRoutedEventArgs e)
        {
            ViewModel.PageRangeTo++;
            e.Handled = true;
        }
        //--------------------------------------
        private void CommandBinding_ExecutedPageRangeEndDn(object sender, ExecutedRoutedEventArgs e)
        {
            ViewModel.PageRangeTo--;
            e.Handled = true;
        }
        //--------------------------------------
        private void CommandBinding_CanExecutePageRangeStartUp(object sender, CanExecuteRoutedEventArgs e)
        {
            if (ViewModel != null)
            {
                // From may rise only while it is below To, which keeps From no greater than To.
                e.CanExecute = ViewModel.PageRangeFrom < ViewModel.PageRangeTo;
                e.Handled = true;
            }
        }
        //--------------------------------------
        private void CommandBinding_CanExecutePageRangeStartDn(object sender, CanExecuteRoutedEventArgs e)
        {
            if (ViewModel != null)
            {
                // From never drops below 1.
                e.CanExecute = ViewModel.PageRangeFrom > 1;
                e.Handled = true;
            }
        }
        //--------------------------------------
        private void CommandBinding_CanExecutePageRangeEndUp(object sender, CanExecuteRoutedEventArgs e)
        {
            if (ViewModel != null)
            {
                // To may rise only up to MaxPage.
                e.CanExecute = ViewModel.PageRangeTo < ViewModel.MaxPage;
                e.Handled = true;
            }
        }

        //--------------------------------------
        private void CommandBinding_ExecutedCopyCountUp(object sender, ExecutedRoutedEventArgs e)
        {
            ViewModel.CopyCount++;
            e.Handled = true;
        }
        //--------------------------------------
        private void CommandBinding_ExecutedCopyCountDn(object sender, ExecutedRoutedEventArgs e)
        {
            ViewModel.CopyCount--;
            e.Handled = true;
        }
        //--------------------------------------
        private void CommandBinding_CanExecuteCopyCountUp(object sender, CanExecuteRoutedEventArgs e)
        {
            if (ViewModel != null)
            {
                // Matches the 1..10 clamp in the CopyCount setter.
                e.CanExecute = ViewModel.CopyCount < 10;
                e.Handled = true;
            }
        }
        //--------------------------------------
        private void CommandBinding_CanExecuteCopyCountDn(object sender, CanExecuteRoutedEventArgs e)
        {
            if (ViewModel != null)
            {
                e.CanExecute = ViewModel.CopyCount > 1;
                e.Handled = true;
            }
        }

        //--------------------------------------
        private void btnEmail_Click(object sender, RoutedEventArgs e)
        {
            // Unless the HIPAA settings trust email, PHI is removed regardless of the user's
            // choice.
            IDocumentPaginatorSource documentPaginatorSource = GetDocumentToPrint(!ViewModel.ConfigHipaa.TrustEmail);
            if (documentPaginatorSource == null)
            {
                return;
            }

            string studyName = GetStudyName();

            dlgPrintEmail w = new dlgPrintEmail();
            // The parameterless Init must come first, because it creates the view model that the
            // second Init fills.
            w.Init();
            w.Owner = Window.GetWindow(this);
            // GetDocumentToPrint_isPHI_Included was just set by the call above and sets the email
            // dialog's PHI visibility.
            w.Init(documentPaginatorSource, studyName, GetDocumentToPrint_isPHI_Included);
            if (w.ShowDialog() == true)
            {
                // Sending the email also closes this dialog with success.
                this.DialogResult = true;
            }
        }

        //--------------------------------------
        public static CReport.PrintJob PrintJob;
        /// <summary>
        /// Builds a status report for the job kept in the shared static PrintJob, so a job can be
        /// inspected after the dialog that started it has closed.
        /// </summary>
        private void btnJobStatus_Click(object sender, RoutedEventArgs e)
        {
            if (PrintJob != null)
            {
                string error = string.Format("IsXpsDevice: {0}\n", PrintJob.IsXpsDevice.ToString());
                // headerLength marks the end of the IsXpsDevice line that is always present; if
                // nothing is appended after it, the job is reported as complete.
                int headerLength = error.Length;

                if (PrintJob.Thread.IsAlive)
                {
                    error += "Thread IsAlive\n";
                }

                if (PrintJob.Thread.ThreadState != ThreadState.Stopped)
                {
                    error += string.Format("ThreadState: {0}\n", PrintJob.Thread.ThreadState.ToString());
                }

                // Non-empty info means the job is still found in the print queue.
                string info = CReport.GetPrintJobInfo(PrintJob.JobIdentifier);
                if (!string.IsNullOrWhiteSpace(info))
                {
                    error += "Print Job is queued: \n";
                    error += info;
                    error += "\n";
                }

                if (!string.IsNullOrWhiteSpace(PrintJob.Error))
                {
                    error += "Print Job Error while adding to Queue: \n";
                    error += PrintJob.Error;
                    error += "\n";
                }

                if (error.Length == headerLength)
                {
                    error += "Print Job complete with no issues detected.";
                }

                MessageBox.Show(error, "Report Export Status", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            e.Handled = true;
        }

    }
}
