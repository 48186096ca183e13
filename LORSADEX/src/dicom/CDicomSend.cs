/*
 * Sends a study's report to a list of configured destinations on a background task and reports
 * progress through one shared DicomSendTransaction. SendDicomAsync first does the report work on
 * the caller's thread: it gets the report paginator, renders the page bitmaps and prints the PDF,
 * and stores the results on the transaction. It then runs SendDicom_DoWork on the thread pool. The
 * worker fills in any missing study identifiers, then for each server calls
 * SendDicom_DoWorkHelper1 again and again; each call handles one item and clears its bit in
 * callMask until no bits remain. Page bitmaps are rendered once, and InvertImages re-encodes or
 * inverts them for each server only when needed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Printing;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using drabetia.share.dicom;
using drabetia.share.utils;
using lorsadex.data.config;
using lorsadex.data.export;
using lorsadex.data.filer;
using lorsadex.data.study;
using lorsadex.report;

namespace lorsadex.dicom;

/// <summary>
/// Keeps no per-send state in fields; each call builds its own DicomSendTransaction, which carries
/// all data between the steps.
/// </summary>
public class CDicomSend
{
    // cancellationToken triggers into the future. An operation can not be halted this way if it has already begun.
    public Task SendDicomAsync(
        CancellationToken cancellationToken,
        IProgress<DicomSendTransaction> progress,
        CStudy study,
        List<CServerDicomMwl> servers)
    {
        // These checks run before any rendering, and the method is not async, so the caller gets
        // the exception directly rather than from the returned task.
        if (progress == null) throw new ArgumentException("null progress");
        if (study == null) throw new ArgumentException("null study");
        if (servers == null) throw new ArgumentException("null servers");

        // WPF visuals are tied to the thread that created them, so rendering happens here. Only
        // frozen bitmaps and the printed PDF are handed to the worker.
        var transaction = DoPreThreadWork(study, servers);
        transaction.cancellationToken = cancellationToken;
        transaction.progress = progress;

        // Passing the token to Task.Run means that a token cancelled before the task starts leaves
        // the task Canceled without running the work. After that, only the checks inside the
        // worker stop it.
        return Task.Run(() => SendDicom_DoWork(transaction), cancellationToken);
    }

    private DicomSendTransaction DoPreThreadWork(CStudy study, List<CServerDicomMwl> servers)
    {
        if (study == null) return null;

        var transaction = new DicomSendTransaction(
            CDicomConstants.ImplementationClassUID
            , CDicomConstants.ImplementationVersionName
            , CDicomConstants.Manufacturer
            , CGlobalsLORSADEX.DirLORSADEX, null)
        {
            Study = study,
            Servers = servers
        };

        // Each flag becomes true when at least one server wants that output, so each artifact is
        // produced once and shared by all servers.
        var makeImage = false;
        var makePdf = false;
        foreach (var server in servers)
        {
            // A portrait server's settings are overwritten to PDF only before the flags below are
            // read. Such a server therefore triggers PDF generation but never image rendering.
            if (server?.ServerType == CServerDicomMwl.eServerType.FcrPortrait)
            {
                server.SendPDF = true;
                server.SendImage = false;
                server.SendSR = false;
                server.ExportXML = false;
            }

            if (server?.SendImage == true) makeImage = true;
            if (server?.SendPDF == true) makePdf = true;
        }

        if (makePdf || makeImage)
        {
            // The paginator is needed only by the image and PDF steps below, so it is fetched only
            // when one of them will run.
            transaction.DocumentPaginatorSource = CReport.GetLatestDocumentPaginatorSource(transaction.Study);
        }

        // Note a FCR SMS Neo please use JPG to insure that multi page documents are not re-ordered
        if (makeImage) GenerateImages(transaction);

        if (makePdf)
        {
            // The MIME type is set even when no PDF printer is found; in that case
            // EncapsulatedDocument is not assigned here.
            transaction.EncapsulatedDocumentMIME = "application/pdf";
            var printerList = CReport.GetListOfPrinters("pdf");
            var pdfPrinter = printerList?.FirstOrDefault();
            if (pdfPrinter != null)
            {
                // The same file name in the temp folder is reused on every send, so any earlier
                // output is deleted before printing.
                var outFile = Path.Combine(CGlobalsLORSADEX.DirLORSADEX.DirTmp, "DICOM.PDF");
                if (File.Exists(outFile))
                {
                    File.Delete(outFile);
                }

                PrintXps2Pdf.FixedDocument2Pdf(pdfPrinter, transaction.DocumentPaginatorSource, outFile, "LORSADEX Report");
                var buf = new CMyBuf(outFile);
                transaction.EncapsulatedDocument = buf;
            }
        }

        return transaction;
    }

    /// <summary>
    /// Brings Transaction.images into the encoding and inversion the current server asks for,
    /// reusing the previous server's bitmaps when they already match. Bitmaps are rebuilt from the
    /// unmodified imagesRTB when none exist yet or when the encoder format differs. Inversion is
    /// applied in place, so undoing it also means rebuilding. Example: server A wants inverted PNG
    /// and server B plain PNG; A converts and then inverts, and B finds imagesInverted true and
    /// reconverts.
    /// </summary>
    private void InvertImages(DicomSendTransaction Transaction)
    {
        if (Transaction?.server == null) return;

        if (Transaction.images == null || Transaction.imageFormatDicom != Transaction.server.ImageFormatDicom)
        {
            ConvertRenderTargetBitmaps(Transaction);
        }

        // At this point the images match the server's format; if the inversion state also matches,
        // there is nothing more to do.
        if (Transaction.server.InvertImage == Transaction.imagesInverted) return;

        if (Transaction.imagesInverted)
        {
            // Rebuilding from the render targets resets imagesInverted to false, which is the
            // state this server asked for.
            ConvertRenderTargetBitmaps(Transaction);
        }
        else
        {
            // The flag is set before the loop because invertImage changes each Bitmap in place;
            // its result is not used.
            Transaction.imagesInverted = true;
            foreach (var bmp in Transaction.images)
            {
                drabetia.share.dicom.ImageConverter.invertImage(bmp);
            }
        }
    }

    // Called only once per account for both DICOM and FCR SMS Neo. The Neo wants cropped images and inversion.
    // DICOM does not want cropped (as it is preformatted to be viewed) and does not like inversion.
    // The PDF class has shim code to handle inversion. For dicom we just need to invert later when needed.
    private void GenerateImages(DicomSendTransaction transaction)
    {
        // Only the raw render targets are stored here. Conversion to Bitmaps waits for
        // InvertImages, which knows each server's encoding.
        transaction.imagesInverted = false;
        transaction.imagesRTB = new List<RenderTargetBitmap>();
        GenerateImages(transaction.DocumentPaginatorSource?.DocumentPaginator, transaction.imagesRTB);
    }

    /// <summary>
    /// Replaces the images list rather than clearing it, and records the format used so
    /// InvertImages can tell when a later server needs a different encoding.
    /// </summary>
    private void ConvertRenderTargetBitmaps(DicomSendTransaction transaction)
    {
        transaction.images = new List<Bitmap>();
        transaction.imagesInverted = false;
        transaction.imageFormatDicom = transaction.server.ImageFormatDicom;
        ConvertRenderTargetBitmaps(transaction.imagesRTB, transaction.images, transaction.imageFormatDicom);
    }

    /// <summary>
    /// Renders and encodes in one step, with no caching or inversion.
    /// </summary>
    public static void GenerateImages(DocumentPaginator dp, List<Bitmap> images,
        eBitmapEncoder imageFormatDicom,
        double dpiX = 96, double dpiY = 96)
    {
        var render = new List<RenderTargetBitmap>();
        GenerateImages(dp, render, dpiX, dpiY);
        ConvertRenderTargetBitmaps(render, images, imageFormatDicom);
    }

    /// <summary>
    /// Renders pages from index 0 upward until the paginator returns a page with no visual, which
    /// ends the loop; there is no page count check.
    /// </summary>
    public static void GenerateImages(DocumentPaginator dp, List<RenderTargetBitmap> images,
        double dpiX = 96, double dpiY = 96)
    {
        if (dp == null || images == null) return;

        var page = 0;
        while (true)
        {
            var oDocPage = dp.GetPage(page);
            if (oDocPage?.Visual == null) return;
            page++;

            // Page size is read from the visual's Width and Height in device-independent units of
            // 1/96 inch and truncated to whole numbers.
            var width = (int)(double)oDocPage.Visual.GetValue(FrameworkElement.WidthProperty);
            var height = (int)(double)oDocPage.Visual.GetValue(FrameworkElement.HeightProperty);

            // Pixel size scales with DPI: an 816 x 1056 page at 192 DPI gives a 1632 x 2112
            // bitmap, and at the default 96 DPI it stays 816 x 1056.
            var rtb = new RenderTargetBitmap(
                    (int)(width * dpiX / 96),
                (int)(height * dpiY / 96),
                dpiX,
                dpiY,
                System.Windows.Media.PixelFormats.Pbgra32
            );
            rtb.Render(oDocPage.Visual);

            // Freezing makes the bitmap read-only, so the worker thread that later encodes it can
            // use it.
            rtb.Freeze();
            images.Add(rtb);
        }
    }

    /// <summary>
    /// Encodes each render target as BMP when BmpBitmapEncoder is requested and as PNG for every
    /// other value. It then decodes the result into a System.Drawing Bitmap and appends it to
    /// images in page order.
    /// </summary>
    public static void ConvertRenderTargetBitmaps(List<RenderTargetBitmap> imagesRTB, List<Bitmap> images,
        eBitmapEncoder imageFormatDicom)
    {
        if (imagesRTB == null || images == null) return;

        var page = 0;
        foreach (var rtb in imagesRTB)
        {
            page++;
            BitmapEncoder encoder;
            switch (imageFormatDicom)
            {
                case eBitmapEncoder.BmpBitmapEncoder:
                    encoder = new BmpBitmapEncoder();
                    break;
                default:
                    encoder = new PngBitmapEncoder();
                    break;
            }

            encoder.Frames.Add(BitmapFrame.Create(rtb));
            // The stream stays open for the bitmap's lifetime, as GDI+ reads from it later.
            var stream = new MemoryStream();
            encoder.Save(stream);

            var bmp = new Bitmap(stream);
            images.Add(bmp);
        }
    }

    public CConfigDicomMwl ConfigDicomMwl => CGlobalsLORSADEX.ConfigSettings?.ConfigDicomMwl;

    /// <summary>
    /// Runs on the thread pool. After filling in missing study identifiers, it walks the servers in
    /// list order. For each server it calls the helper while callMask has bits left and no
    /// cancellation is pending; each call handles one item and clears its bit. The outcome counters
    /// decide whether the study is marked as sent.
    /// </summary>
    private void SendDicom_DoWork(DicomSendTransaction Transaction)
    {
        if (Transaction.Study == null) return;

        var study = Transaction.Study;
        Transaction.countOK = 0;
        Transaction.countError = 0;
        Transaction.dcmObj = new DicomObject(
            CDicomConstants.ImplementationClassUID
            , CDicomConstants.ImplementationVersionName
            , CDicomConstants.Manufacturer, 0, 0
        );

        // A study without an instance UID gets a newly generated one and StudyID "1"; IsDataDirty
        // flags the changed record.
        if (string.IsNullOrWhiteSpace(study.StudyRec.StudyInstanceUID))
        {
            Transaction.dcmObj.GenerateUID(out var u_DicomObjUID, out var u_DicomUID);
            study.StudyRec.StudyID = "1";
            study.StudyRec.StudyInstanceUID = u_DicomObjUID;
            study.IsDataDirty = true;
        }

        if (string.IsNullOrWhiteSpace(study.StudyRec.StudyID))
        {
            study.StudyRec.StudyID = "1";
            study.IsDataDirty = true;
        }

        // Series numbers restart at 0 for each send, and the helper increments them on every pass,
        // so each item sent to each server becomes its own series. Two servers each sending images
        // and a PDF give series 1 to 4.
        Transaction.SeriesNumber = 0; 

        var serverSendCount = 0;
        foreach (var server in Transaction.Servers)
        {
            Transaction.server = server;
            // All bits start set, so the loop runs at least once; on its first pass the helper
            // narrows the mask to the server's enabled options.
            var callMask = 0xFF; // SendImage=1, SendSR = 2, SendPDF = 4, ExportXML = 8
            while (callMask != 0 && !Transaction.CancellationPending())
            {
                serverSendCount++;
                // serverSendCount counts passes across all servers, so only the first pass of the
                // whole send skips the delay. The delay applies only to DICOM-type servers and
                // only when SendDelay is positive.
                if (serverSendCount > 1 && ConfigDicomMwl.SendDelay > 0 && server.ServerType == CServerDicomMwl.eServerType.DICOM)
                {
                    // DICOM engines use timestamp for file names. DICOM SCPs will be sending 4000 times
                    //  per second because it uses local machine time which may not be calibrated. So
                    //  we introduce a variable delay. Yucky but not horrible.
                    var sMsg = $"{ConfigDicomMwl.SendDelay} second delay for DICOM engines that use timestamp for files\n";
                    Transaction.AddServerStatus(sMsg);
                    Transaction.ReportProgress();
                    Thread.Sleep(ConfigDicomMwl.SendDelayMilliSeconds);
                }

                // Server, device and clinic details are applied to the shared DicomObject again
                // before every pass, because one object serves all servers in turn.
                Transaction.dcmObj.InitServer(server);
                Transaction.dcmObj.InitManufacturer(study.StudyRec.StudyPrimaryDeviceModel, study.StudyRec.StudyPrimaryDeviceSerial, CGlobalsLORSADEX.AppVersion);
                Transaction.dcmObj.InitClinic(ConfigDicomMwl?.InstitutionName, ConfigDicomMwl?.InstitutionAddress, ConfigDicomMwl?.InstitutionalDepartmentName);
                SendDicom_DoWorkHelper1(Transaction, ref callMask);
            }
        }

        // The send time is recorded and the index saved only when every pass succeeded and at
        // least one did. A single failed or cancelled pass leaves the study unmarked.
        if (Transaction.countError == 0 && Transaction.countOK > 0)
        {
            study.StudyRec.StudyDateTimeSendDICOM = DateTime.Now;
            App.Controller.Model.FilerIndex.SaveStudyIndex(study); 
            // Old studies are purged only after a fully successful send, and only when a positive
            // day limit is configured.
            var daysBeforeDelete = CGlobalsLORSADEX.ConfigSettings.ConfigHipaa.DaysBeforeDelete;
            if (daysBeforeDelete > 0)
            {
                // Delete studies whose dateTimeCreated is older than this number of days
                var delCount = App.Controller.Model.FilerIndex.DeleteOldStudies(daysBeforeDelete);
                string sMsg = $"Deleted {delCount} old studies that were more then {daysBeforeDelete} days old.\n\n";
                Transaction.AddServerStatus(sMsg);
            }
        }

        var isError = Transaction.countError != 0;
        var error = $"Send Complete...Error Count: {Transaction.countError}\n";
        Transaction.AddServerStatus(error, isError);

        Transaction.ReportProgress();
    }

    /// <summary>
    /// Handles one pass for the current server. For DICOM servers it sends the first enabled item
    /// still set in callMask, in the order images, SR, PDF, then XML, and clears that bit. Other
    /// server types do their single job and set callMask to zero. A pass that reaches the end adds
    /// one OK or one error to the counters and reports a status block with timing and throughput.
    /// </summary>
    private void SendDicom_DoWorkHelper1(DicomSendTransaction Transaction, ref int callMask /* SendImage=1, SendSR = 2, SendPDF = 4, ExportXML = 8 */ )
    {
        // ReSharper disable once UsePatternMatching
        var study = Transaction.Study;
        var server = Transaction.server;

        Transaction.InitStatus();
        // Throwing here ends the whole worker, not just this server, so the final summary in
        // SendDicom_DoWork is not reported.
        if (Transaction.cancellationToken.IsCancellationRequested)
        {
            Transaction.cancellationToken.ThrowIfCancellationRequested();
            return;
        }

        // A blank station name on the server falls back to this computer's name.
        var stationName = string.IsNullOrWhiteSpace(server?.StationName) ? CSysInfo.ComputerName : server.StationName;

        // Must Have : Use LORSADEX Generated Description
        var studyDescription = !server.useMwlForStudyDescription || string.IsNullOrWhiteSpace(study?.Clinic?.StudyDescription)
                                ? study.StudyNameFromStudyType
                                : study.Clinic.StudyDescription;
        // The MWL description is used only when the server opts in and the clinic description is
        // non-blank; otherwise the name from the study type is used. A prefix " ECG " with
        // description "Holter" yields "ECG Holter".
        if (!string.IsNullOrWhiteSpace(server.StudyDescriptionPrifix))
        {
            studyDescription = server.StudyDescriptionPrifix.Trim() + " " + studyDescription; 
        }

        // A new series UID is made on every pass while the study UID and ID stay fixed, so all
        // items sent end up under one study.
        Transaction.dcmObj.GenerateUID(out var u_SeriesInstanceUID, out var u_SeriesUID);
        Transaction.SeriesNumber++;
        var u_SeriesNumber = Transaction.SeriesNumber.ToString();

        Transaction.dcmObj.InitStudy(
            study.StudyRec.StudyInstanceUID
            , study.StudyRec.StudyID
            , u_SeriesInstanceUID
            , u_SeriesNumber
            , stationName
            , study.Clinic.PatientStudyID
            , study.Clinic.ExaminedBy1
            , study.Clinic.ReadBy1
            , study.Clinic.ReferredBy1
            , study.StudyRec.StudyDateTimeCreated
            , "" //RequestedProcedureID is set by server. Do not set.
            , studyDescription
        );
        Transaction.dcmObj.InitPatient(
            server,
            study.Patient.PatientNameFirst,
            study.Patient.PatientNameMiddle,
            study.Patient.PatientNameLast,
            study.Patient.PatientID,
            study.Patient.PatientDOB,
            CPatient.CalculateAge(study.Patient.PatientDOB, study.StudyRec.StudyDateTimeCreated).ToString(),
            study.Patient.PatientGender
        );

        var start = DateTime.Now;
        Exception exDicomSend = null;

        var s = server;
        var msg = "";
        msg += $"Server start: {s.Name}";
        if (s.UseStringForGender) msg += $", UseStringForGender";
        msg += $"\n";
        if (s.TransportType == CServerDicomMwl.eTransportType.Network)
        {
            msg +=
                $"Server ({s.ipAddress}:{s.ipPort}) \n";
            if (s.ServerType == CServerDicomMwl.eServerType.MWL || s.ServerType == CServerDicomMwl.eServerType.DICOM)
            {
                msg += $"Server CalledAE (SCP): {s.CalledAE}, CallingAE (SCU): {s.CallingAE}, StationName: {s.StationName}\n";
            }
        }
        Transaction.AddServerStatus(msg, false, true);
        msg = "";
        Transaction.ReportProgress();

        // For file transport the output folder defaults to the DICOM directory. If the folder
        // still does not exist after creation, the pass ends with callMask cleared and counts as
        // neither OK nor an error.
        if (server.TransportType == CServerDicomMwl.eTransportType.File)
        {
            var path = string.IsNullOrWhiteSpace(server.path) ? CGlobalsLORSADEX.DirLORSADEX.DirDicom : server.path;
            if (!Directory.Exists(path)) Directory.CreateDirectory(path);
            if (!Directory.Exists(path))
            {
                CLogger.Log.Error($"Invalid Dicom Path: {path}");
                callMask = 0;
                return;
            }

            Transaction.FilePath = path;
            msg += $"Server file: {Transaction.FilePath}\n";
        }

        try
        {
            Transaction.progress.Report(Transaction);

            // For DICOM servers the 0xFF start value is cut to the four defined bits, and the bits
            // for disabled options are cleared. Example: with only SendImage and SendPDF enabled
            // the mask is 0x05; this pass sends images and leaves 0x04, and the next pass sends
            // the PDF and leaves 0. With no option enabled, the mask becomes 0, nothing is sent,
            // and the pass still counts as OK.
            if (server.ServerType == CServerDicomMwl.eServerType.DICOM)
            {
                // DICOM SCU SCP
                callMask &= 0x0F;
                if (!server.SendImage) callMask &= ~0x01;
                if (!server.SendSR) callMask &= ~0x02;
                if (!server.SendPDF) callMask &= ~0x04;
                if (!server.ExportXML) callMask &= ~0x08;
                if (!Transaction.CancellationPending())
                {
                    // The else-if chain lets only one branch run per pass, with priority to
                    // images, then SR, then PDF, then XML.
                    if ((callMask & 0x01) != 0)
                    {
                        // Images
                        callMask &= ~0x01;

                        msg += $"SendImage\n";
                        // Brings Transaction.images into this server's encoding and inversion
                        // before the list is handed to the DicomObject.
                        InvertImages(Transaction);
                        Transaction.dcmObj.images = Transaction.images;
                        var sopClass = Transaction.server.SendTypeImage;
                        // A server with no image SOP class set sends the default image class, Secondary Capture.
                        if (sopClass == DicomUid.eSupportedSOPClass.Unknown) sopClass = DicomUid.eSupportedSOPClass.CTImageStorage; // Default SOP Class
                        CDicomHelper.sendDicom(Transaction, sopClass);
                    }
                    else if ((callMask & 0x02) != 0)
                    {
                        // SR
                        callMask &= ~0x02;
                        msg += $"SendSR";
                        if (s.IncludeWavesInSR) msg += " IncludeWavesInSR";
                        msg += "\n";

                        Transaction.dcmObj.SReport = CDicomSR.CreateSR(Transaction, study);
                        CDicomHelper.sendDicom(Transaction, DicomUid.eSupportedSOPClass.BasicTextSR);
                    }
                    else if ((callMask & 0x04) != 0)
                    {
                        // EncapsulatedDocument
                        callMask &= ~0x04;

                        msg += $"SendPDF\n";
                        Transaction.dcmObj.EncapsulatedDocumentMIME = Transaction.EncapsulatedDocumentMIME;
                        Transaction.dcmObj.EncapsulatedDocument = Transaction.EncapsulatedDocument;
                        CDicomHelper.sendDicom(Transaction, DicomUid.eSupportedSOPClass.EncapsulatedDocument);
                    }
                    else if ((callMask & 0x08) != 0)
                    {
                        // XML Dump
                        callMask &= ~0x08;

                        msg += $"ExportXML\n";
                        // The XML goes to Transaction.FilePath, which this method assigns only for
                        // file transport servers.
                        CExportStudy.ExportXML(study, Transaction.FilePath);
                    }
                }
            }
            else if (server.ServerType == CServerDicomMwl.eServerType.FcrPortrait)
            {
                // FCR SMS Neo PDF
                callMask = 0; // ignore other calls
                // The mask is cleared first, so this server gets exactly one pass; DoPreThreadWork
                // has already limited it to PDF.
                if (!Transaction.CancellationPending())
                {
                    InvertImages(Transaction);
                    msg += $"SendPDF\n";
                    CHL7Helper.Send(Transaction);
                }
            }
            else if (server.ServerType == CServerDicomMwl.eServerType.ArchiveFCRdicom)
            {
                // FCR SMS Neo Archive file called recNNNNNNNN.LORSADEX into DICOM folder.
                //  This file is ready for uploading, may exceed 1GB, and is warped with
                //  security and HIPAA links. This code is called once per archive. Here
                //  we cheat a little by considering all archives as a file copy rather than
                //  a DICOM transaction. Requires HIPAA enabled.
                //  Note, we also need NVSFCR.exe on the Neo which monitors the DICOM folder
                //  for *.LORSADEX. They are moved to the processing folder, unwrapped and images
                //  and data are placed into a folder named for the patient and study date.
                //  If HIPAA for archive files are enabled NVSFCR local security password is the dll hash.
                callMask = 0; // ignore other calls
                if (!Transaction.CancellationPending())
                {
                    // The archive is copied as a plain file, overwriting any file of the same name
                    // in the server path. Its size is added to the total before the copy and to
                    // the sent bytes after it, so a failed copy leaves the sent count below the
                    // total.
                    var relPath = CFiler.StudyPathRelative(study);
                    var studyFile = Path.Combine(CGlobalsLORSADEX.DirLORSADEX.DirArchives, relPath);
                    var dstFile = Path.Combine(server.path, Path.GetFileName(relPath)); // DICOM Folder is the output for NVSFCR.exe which scans for .LORSADEX records
                    var lenStudy = new FileInfo(studyFile)?.Length ?? 0;

                    Transaction.Status_TotalBytes += lenStudy;
                    File.Copy(studyFile, dstFile, true);
                    Transaction.Status_TotalBytesSent += lenStudy;
                }
            } else
            {
                // Other server types. Ignore.
                callMask = 0;
            }
        }
        catch (Exception ex)
        {
            // A send exception is caught and recorded, so the pass is reported as FAILED. Because
            // the item's bit was cleared before sending, the loop goes on to the next item or
            // server rather than ending the task.
            exDicomSend = ex;
        }

        var stop = DateTime.Now;
        var span = stop - start;
        if (exDicomSend != null)
        {
            CLogger.Log.Error(exDicomSend);
            msg += $"{exDicomSend.Message}";
            msg += "\n";
        }

        msg += $"Transfer Syntax: {Transaction.dcmObj.transferSyntax} {CTransferSyntax.GetTransferSyntaxName(CTransferSyntax.Get_eTransferSyntax(Transaction.dcmObj.transferSyntax))}\n";

        // No exception and no pending cancellation gives OK; no exception with cancellation
        // pending gives CANCELED; any exception gives FAILED. CANCELED and FAILED both count as
        // errors.
        var sOk = exDicomSend == null ? Transaction.CancellationPending() ? "CANCELED" : "OK" : "FAILED";
        var isError = !sOk.Equals("OK");
        if (isError) Transaction.countError++;
        else Transaction.countOK++;

        // Bytes per second divided by 125000 gives megabits per second: 2,500,000 bytes in 2
        // seconds is 1,250,000 B/s, or 10 Mbits/second.
        var mbs = Transaction.Status_TotalBytesSent / span.TotalSeconds;
        mbs /= (1000 * 1000) / 8;
        msg += $"Server end: {s.Name}, Send: {sOk}, Seconds: {span.TotalSeconds.ToString("F2")}, {mbs.ToString("F2")} Mbits/second\n";
        msg += "----------------------------------------\n\n";

        Transaction.AddServerStatus(msg, isError);
        Transaction.ReportProgress();
    }
}
