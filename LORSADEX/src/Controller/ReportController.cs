/*
 * Drives the report screen: it wires the view model's commands to handlers, rebuilds the popup
 * list of output targets for a study, and prints or exports the rendered report. Init fills
 * Format_Panel with a Windows print-dialog button, the default printer, a temp PDF file and one
 * PDF target per removable or network drive, and each button's Tag holds either a PrintQueue or a
 * file path. Clicks go through PrintExport, which picks paper or file output from the Tag's type.
 * GetDocumentToPrint decides whether the report must be regenerated without patient and clinic
 * data or for a page range. A successful output returns to the study view.
 */
using drabetia.share.utils;
using lorsadex.controls;
using lorsadex.data.study;
using lorsadex.helpers;
using lorsadex.report;
using lorsadex.ViewModel;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace lorsadex.Controller
{

  public class ReportController : BaseController
  {
    /// <summary>
    /// Button that gets keyboard focus when the print popup opens; Init picks the default printer
    /// first, then the temp PDF, and the last drive target found overrides both.
    /// </summary>
    private Button? SetFocusButton = null;

    public ReportController(PrimaryController Controller) : base(Controller)
    {
    }

    public ReportVM? vm { get; private set; } = null;

    private DocumentViewer? Viewer => vm?.ReportView?._viewer;
    private StackPanel Format_Panel => vm?.ReportView?.Format_Panel;
    private ctlExportPHI ctlExportPHI => vm?.ReportView?.ctlExportPHI;


    /// <summary>
    /// vm is stored before the null check, so passing null clears the reference and leaves the
    /// commands unhooked.
    /// </summary>
    public void HookCommands(ReportVM vm)
    {
      this.vm = vm;
      if (vm == null)
        return;

      vm.cmdPrint.OnExecute = OnExecutePrint;
      vm.cmdDicom.OnExecute = OnExecuteDicom;

      vm.cmdRptIncreaseZoom.OnExecute = OnExecuteRptIncreaseZoom;
      vm.cmdRptDecreaseZoom.OnExecute = OnExecuteRptDecreaseZoom;
      vm.cmdRptFitToWidth.OnExecute = OnExecuteRptFitToWidth;
      vm.cmdRptFitToHeight.OnExecute = OnExecuteRptFitToHeight;
      vm.cmdRptViewThumbnails.OnExecute = OnExecuteRptViewThumbnails;
      vm.cmdRptFirstPage.OnExecute = OnExecuteRptFirstPage;
      vm.cmdRptPreviousPage.OnExecute = OnExecuteRptPreviousPage;
      vm.cmdRptNextPage.OnExecute = OnExecuteRptNextPage;
      vm.cmdRptLastPage.OnExecute = OnExecuteRptLastPage;

      vm.cmdExit.OnExecute = OnExecuteExit;

      vm.cmdPrint.OnCanExecute = OnCanExecutePrint;
      vm.cmdDicom.OnCanExecute = OnCanExecuteDicom;

      vm.cmdRptIncreaseZoom.OnCanExecute = OnCanExecuteRptIncreaseZoom;
      vm.cmdRptDecreaseZoom.OnCanExecute = OnCanExecuteRptDecreaseZoom;
      vm.cmdRptFitToWidth.OnCanExecute = OnCanExecuteRptFitToWidth;
      vm.cmdRptFitToHeight.OnCanExecute = OnCanExecuteRptFitToHeight;
      vm.cmdRptViewThumbnails.OnCanExecute = OnCanExecuteRptViewThumbnails;
      vm.cmdRptFirstPage.OnCanExecute = OnCanExecuteRptFirstPage;
      vm.cmdRptPreviousPage.OnCanExecute = OnCanExecuteRptPreviousPage;
      vm.cmdRptNextPage.OnCanExecute = OnCanExecuteRptNextPage;
      vm.cmdRptLastPage.OnCanExecute = OnCanExecuteRptLastPage;
    }

    /// <summary>
    /// Each command re-evaluates its hooked predicate, so the enabled state follows the viewer and
    /// document; cmdExit is not included.
    /// </summary>
    public void RaiseCanExecuteChanged()
    {
      if (vm != null)
      {
        vm.cmdPrint.RaiseCanExecuteChanged();
        vm.cmdDicom.RaiseCanExecuteChanged();
        vm.cmdRptIncreaseZoom.RaiseCanExecuteChanged();
        vm.cmdRptDecreaseZoom.RaiseCanExecuteChanged();
        vm.cmdRptFitToWidth.RaiseCanExecuteChanged();
        vm.cmdRptFitToHeight.RaiseCanExecuteChanged();
        vm.cmdRptViewThumbnails.RaiseCanExecuteChanged();
        vm.cmdRptFirstPage.RaiseCanExecuteChanged();
        vm.cmdRptPreviousPage.RaiseCanExecuteChanged();
        vm.cmdRptNextPage.RaiseCanExecuteChanged();
        vm.cmdRptLastPage.RaiseCanExecuteChanged();
      }
    }

    public void SetActiveView(CStudy? study)
    {
      // Init runs first so the predicates see the new document when the commands re-evaluate.
      Init(study);
      RaiseCanExecuteChanged();
    }

    public void Init(CStudy? study)
    {
      // vm and its report view must exist here; the document is loaded before the targets are
      // listed.
      vm.SetDocument(study);
      ctlExportPHI.Init(showPHI: true, includePHI: true);

      // Clearing first keeps repeated Init calls from stacking duplicate targets.
      Format_Panel.Children.Clear();

      //Custom Print Dialog
      var cmd = new Button { Tag = "Custom" };
      cmd.Click += Custom_Click;
      cmd.Content = new TextBlock { Text = string.Format("Windows Print Dialog...", cmd.Tag) };
      Format_Panel.Children.Add(cmd);


      //Printers List
      var bFocusSet = false;
      SetFocusButton = null;
      var printer = CReport.GetDefaultPrinter();
      // The same queue is passed as both printer and default, so a non-null default printer always
      // matches itself, goes to index 0 above the dialog button, and takes focus.
      bFocusSet |= AddPrinter(printer, printer);

      //Microsoft PDF
      var pdfFileName = lorsadex.data.filer.CFiler.GetTempFileNamePDF(CGlobalsLORSADEX.DirLORSADEX);
      var pdfButton = new Button { Tag = pdfFileName };
      pdfButton.Click += Format_Click;
      pdfButton.Content = new TextBlock { Text = string.Format("Microsoft PDF ({0})", pdfButton.Tag) };
      Format_Panel.Children.Add(pdfButton);
      // The temp PDF takes focus only when no default printer was added.
      if (!bFocusSet) SetFocusButton = pdfButton;


      //UsbStick folder
      var drives = CExport.GetDrives([DriveType.Removable,DriveType.Network]);
      if (drives != null)
      {
        foreach (var drive in drives)
        {
          // Without a study record there is no file name, so no drive targets are added.
          if (drive != null && GetStudyName() != null)
          {
            // For a drive root E:\ this gives E:\LORSADEX_report\ plus the study name, and
            // ChangeExtension appends .pdf because that name contains no dot.
            var fn = Path.Combine(drive.RootDirectory.ToString(), "LORSADEX_report", GetStudyName());
            fn = Path.ChangeExtension(fn, "pdf");

            var b = new Button { Tag = fn };
            b.Click += Format_Click;
            b.Content = new TextBlock { Text = string.Format("Microsoft PDF ({0})", fn) };
            Format_Panel.Children.Add(b);
            // Each drive button replaces any earlier focus choice, so the last drive listed wins.
            SetFocusButton = b;
         }
        }
      }

      // Read from the static PrintJob, so it reflects any print sent earlier in the process, not
      // only one for this study.
      vm.LastPrintJobStatusAvailable = (PrintJob != null);
    }

    /// <summary>
    /// Builds one printer button whose caption shows the queue name, with any trouble reported for
    /// the queue in red beneath it. Returns true only when the button became the focus target.
    /// Failures are logged and that printer is skipped.
    /// </summary>
    private bool AddPrinter(PrintQueue? printer, PrintQueue? defaultPrinter)
    {
      bool bFocused = false;
      try
      {
        if (printer != null)
        {
          var b = new Button { Tag = printer };
          b.Click += Format_Click;
          string errorDescription = string.Empty;
          lorsadex.report.CReport.SpotTroubleUsingQueueAttributes(ref errorDescription, printer);

          TextBlock bl = new TextBlock();
          bl.Inlines.Add(new Run() { Text = printer.Name });
          if (!string.IsNullOrWhiteSpace(errorDescription))
          {
            bl.Inlines.Add(new LineBreak());
            bl.Inlines.Add(new Run() { Text = errorDescription, Foreground = Brushes.Red });
          }

          b.Content = bl;


          if ((defaultPrinter != null) && defaultPrinter.Name.Equals(printer.Name))
          {
            Format_Panel.Children.Insert(0, b);
            SetFocusButton = b;
            bFocused = true;
          }
          else
          {
            Format_Panel.Children.Add(b);
          }
        }
      }
      catch (Exception e)
      {
        CLogger.Log.Error(e);
      }
      return bFocused;
    }

    private void Custom_Click(object sender, RoutedEventArgs e)
    {
      // Toggles the print popup before the Windows dialog opens.
      OnExecutePrint(null);
      e.Handled = true;
      if (sender is Button)
        PrintUsingWindowsCommonPrintDialog();
    }
    /// <summary>
    /// The Tag set in Init selects the output, and the report view closes only when PrintExport
    /// reports success.
    /// </summary>
    private void Format_Click(object sender, RoutedEventArgs e)
    {
      e.Handled = true;
      if (sender is Button button)
        if (PrintExport(button.Tag))
          ExitCommand();
    }

    private void PrintUsingWindowsCommonPrintDialog()
    {
      try
      {
        var dlg = new PrintDialog();
        // MaxPage caps the user's page range at the viewer's current page count.
        dlg.MaxPage = (uint)Viewer.PageCount;
        dlg.PageRangeSelection = PageRangeSelection.AllPages;
        dlg.UserPageRangeEnabled = true;

        if (dlg.ShowDialog() == true)
        {
          // A user page range regenerates just those pages; otherwise the default range is used.
          var docToPrint = GetDocumentToPrint(dlg.PageRangeSelection == PageRangeSelection.UserPages ? dlg.PageRange : CDocument.DefaultPageRange);
          if ((docToPrint != null) && (docToPrint.DocumentPaginator.PageCount>0))
          {
            dlg.PrintDocument(docToPrint?.DocumentPaginator, "reportsite.example");
          }
          // Returns to the study view once the dialog is confirmed, even when nothing was printed.
          ExitCommand();
        }
      }
      catch (Exception e)
      {
        CLogger.Log.Error(e);
      }
    }


    public bool ExcludePHI()
    {
      // True only when the export control is set to Exclude; a missing control or view model
      // counts as include.
      return (ctlExportPHI?.ViewModel?.IEPHI == ctlExportPHIVM.eIncludeExclude.Exclude);
    }

    private bool GetDocumentToPrint_isPHI_Included = true;
    private IDocumentPaginatorSource? GetDocumentToPrint(PageRange pageRange, bool forcePHI_Exclude=false)
    {
      //get new document if page range changed, or PHI needs to be updated
      GetDocumentToPrint_isPHI_Included = true;
      if (vm.Study == null)
        return null;


      IDocumentPaginatorSource? docNoPHI2 = null;
      if (forcePHI_Exclude || ExcludePHI())
      {
        GetDocumentToPrint_isPHI_Included = false;

        //need to create a document with no PHI, save the current PHI, remove it then regenerate
        var patientBU = vm.Study.Patient;
        var clinicBU = vm.Study.Clinic;
        vm.Study.Patient = null;
        vm.Study.Clinic = null;

        try
        {
          docNoPHI2 = CReport.GenerateFixedDocumentPageRange(vm.Study, pageRange);
        }
        finally
        {
          vm.Study.Patient = patientBU; //restore PHI
          vm.Study.Clinic = clinicBU;
        }
      }
      else if (pageRange != CDocument.DefaultPageRange)
      {
        // When PHI stays in, only a non-default page range needs a fresh document.
        docNoPHI2 = CReport.GenerateFixedDocumentPageRange(vm.Study, pageRange);
      }


      // Falls back to the document already shown in the viewer.
      if (docNoPHI2 == null)
        docNoPHI2 = vm.DocumentPaginatorSource;
      return docNoPHI2;
    }

    private string? GetStudyName()
    {
      var studyRec = vm?.Study?.StudyRec;
      if (studyRec == null)
        return null;

      // The name is the creation time in the form yyyyMMdd_HHmmss_ followed by the study GUID.
      return studyRec.StudyDateTimeCreated.ToString("yyyyMMdd_HHmmss_") + studyRec.StudyGUID.ToString();
    }


    /// <summary>
    /// Last paper print job, shared across instances; Init reads it to report whether a job status
    /// is available.
    /// </summary>
    public static CReport.PrintJob PrintJob = null;
    private bool PrintExport(object tag)
    {
      try
      {
        // For tags set in Init exactly one of these casts succeeds; any other tag falls through
        // and returns false.
        var printer = tag as PrintQueue;   //print    to paper   (or pdf export)
        var filename = tag as String;      //print to disk (file)

        var docNoPHI = GetDocumentToPrint(CDocument.DefaultPageRange);
        if (docNoPHI == null)
          return false;


        var studyName = GetStudyName();


        if (filename != null)
        {
          // The folder is ensured and any old file removed before writing.
          CBaseDir.VerifyPathExist(Path.GetDirectoryName(filename));
          if (File.Exists(filename))
            File.Delete(filename);


          //export
          var extension = Path.GetExtension(filename);
          // Only .xps and .pdf are written, compared in lower case; any other extension writes
          // nothing but still returns true.
          if (!string.IsNullOrWhiteSpace(extension))
          {
            extension = extension.ToLower();
            if (extension.Equals(".xps"))
            {
              using (var doc = new System.Windows.Xps.Packaging.XpsDocument(filename, FileAccess.ReadWrite, System.IO.Packaging.CompressionOption.Maximum))
              {
                var xw = System.Windows.Xps.Packaging.XpsDocument.CreateXpsDocumentWriter(doc);
                xw.Write(docNoPHI.DocumentPaginator);
              }
            }
            else if (extension.Equals(".pdf"))
            {
              // PDF output needs a printer found by the "pdf" lookup and uses the first one; if
              // none is found the export returns false.
              var xpsPrinters = CReport.GetListOfPrinters("pdf");
              var xpsPrinter = xpsPrinters?.FirstOrDefault();
              if(xpsPrinter == null)
                return false;

              lorsadex.report.PrintXps2Pdf.FixedDocument2Pdf(xpsPrinter, docNoPHI, filename, "LORSADEX Report");
            }
          }


          // Opens the written file with its associated application through the shell.
          if (File.Exists(filename))
            System.Diagnostics.Process.Start(new ProcessStartInfo(filename) { UseShellExecute = true });

          return true;
        }
        else if (printer != null)
        {
          //export to a temp location
          filename = lorsadex.data.filer.CFiler.GetTempFileNameXps(CGlobalsLORSADEX.DirLORSADEX);
          // Paper printing writes a temp XPS file with fast compression, then sends that file to
          // the named queue.
          using (var doc = new System.Windows.Xps.Packaging.XpsDocument(filename, FileAccess.ReadWrite, System.IO.Packaging.CompressionOption.SuperFast))
          {
            var xw = System.Windows.Xps.Packaging.XpsDocument.CreateXpsDocumentWriter(doc);
            xw.Write(docNoPHI.DocumentPaginator);
          }

          PrintJob = CReport.PrintXpsFile(printer.Name, studyName, filename, 1);

          // Waits at most one second for the print thread, so an error reported later is not shown
          // here.
          PrintJob.Thread.Join( 1000);
          if(!string.IsNullOrWhiteSpace(PrintJob.Error))
            MessageBox.Show(PrintJob.Error, "Report Export Error", MessageBoxButton.OK, MessageBoxImage.Error);

          return true;
        }
      }
      catch (Exception ex)
      {
        // Any failure is logged and shown to the user, and the report stays open.
        CLogger.Log.Error(ex);
        MessageBox.Show(ex.Message, "Report Export Error", MessageBoxButton.OK, MessageBoxImage.Error);
      }

      return false;
    }


    #region Commands

    /// <summary>
    /// Print and DICOM are enabled only when the current document has at least one page.
    /// </summary>
    private bool OnCanExecutePrint(object? obj)
    {
      var paginator = vm?.DocumentPaginatorSource?.DocumentPaginator;
      if (paginator == null)
        return false;

      return (paginator.PageCount > 0);
    }
    private bool OnCanExecuteDicom(object? obj) => OnCanExecutePrint(obj);

    /// <summary>
    /// Comparing with true turns a missing viewer into false.
    /// </summary>
    private bool OnCanExecuteRptIncreaseZoom(object? obj) => Viewer?.CanIncreaseZoom == true;
    private bool OnCanExecuteRptDecreaseZoom(object? obj) => Viewer?.CanDecreaseZoom == true;
    /// <summary>
    /// Fit and thumbnail views need a first page to exist, so all three share this test.
    /// </summary>
    private bool OnCanExecuteRptFitToWidth(object? obj) => Viewer?.CanGoToPage(1) == true;
    private bool OnCanExecuteRptFitToHeight(object? obj) => OnCanExecuteRptFitToWidth(obj);
    private bool OnCanExecuteRptViewThumbnails(object? obj) => OnCanExecuteRptFitToWidth(obj);
    private bool OnCanExecuteRptFirstPage(object? obj) => Viewer?.CanGoToPreviousPage == true;
    private bool OnCanExecuteRptPreviousPage(object? obj) => Viewer?.CanGoToPreviousPage == true;
    private bool OnCanExecuteRptNextPage(object? obj) => Viewer?.CanGoToNextPage == true;
    private bool OnCanExecuteRptLastPage(object? obj) => Viewer?.CanGoToNextPage == true;


    private void ExitCommand()
    {
      OnExecuteExit(null);
    }


    private void OnExecutePrint(object? obj)
    {
      // Opening the popup moves keyboard focus to the target chosen in Init.
      vm.ReportView.PrintPopup.IsOpen = !vm.ReportView.PrintPopup.IsOpen;
      if (vm.ReportView.PrintPopup.IsOpen && SetFocusButton != null)
        SetFocusButton.Focus();
    }

    private void OnExecuteDicom(object? obj)
    {
      CReport.Dicom(this.Controller?.MainWindow, null, vm?.Study, null);
    }

    /// <summary>
    /// Execute handlers dereference the viewer directly; the matching predicates report false when
    /// it is missing.
    /// </summary>
    private void OnExecuteRptIncreaseZoom(object? obj) => Viewer.IncreaseZoom();

    private void OnExecuteRptDecreaseZoom(object? obj) => Viewer.DecreaseZoom();

    private void OnExecuteRptFitToWidth(object? obj) => Viewer.FitToWidth();
    private void OnExecuteRptFitToHeight(object? obj) => Viewer.FitToHeight();
    private void OnExecuteRptViewThumbnails(object? obj) => Viewer.ViewThumbnails();
    private void OnExecuteRptFirstPage(object? obj) => Viewer.FirstPage();
    private void OnExecuteRptPreviousPage(object? obj) => Viewer.PreviousPage();
    private void OnExecuteRptNextPage(object? obj) => Viewer.NextPage();
    private void OnExecuteRptLastPage(object? obj) => Viewer.LastPage();

    private void OnExecuteExit(object? param)
    {
      try
      {
        // Leaves the report by making the study view active; failures are logged and reported, not
        // thrown.
        Controller.SetActiveViewStudy();
      }
      catch (Exception ex)
      {
        CLogger.Log.Error(ex);
        NotifyError("Failed to exit.");
      }
    }

    #endregion
  }
}
