/*
 * Provides a WPF service dialog that sends the log file or a clipboard screenshot through CViki,
 * launches maintenance tools, and runs a two-stage application update. dlgService.Init fills a
 * dlgServiceVM that serves as the DataContext. Each update button opens a modal dlgServiceGet,
 * which first downloads a setup XML and picks the element for the chosen release type, then
 * downloads the file that element names and checks its size and optional SHA-1. When the user
 * confirms, the child's ReadyToInstallUpdate and destination path are copied into dlgService, and
 * StartInstall launches that file only when both are set. dlgServiceGetVM.FileCount records which
 * download stage has just finished.
 */
using drabetia.share.utils;
using lorsadex.View;
using Ionic.Zip;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using System.Xml;
using System.Net;
using lorsadex.Model;
using System.Net.Mail;
using System.IO;
using System.Diagnostics;
using lorsadex.helpers;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.ComponentModel;
using System.Windows.Threading;
using lorsadex.data.common;

namespace lorsadex.dialogs
{
    /// <summary>
    /// Interaction logic for dlgService.xaml
    /// </summary>
    public partial class dlgService : Window
    {
        public dlgService()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// The view model lives in DataContext so XAML bindings see it; the getter returns null
        /// when DataContext holds anything other than a dlgServiceVM.
        /// </summary>
        public dlgServiceVM ViewModel
        {
            get { return this.DataContext as dlgServiceVM; }
            set { this.DataContext = value; }
        }

        /// <summary>
        /// Each call replaces the view model. The clipboard is read once here, so btnSendImage
        /// stays visible only when an image was present at this moment, which is what lets
        /// btnSendImage_Click use ImageClipBoard.
        /// </summary>
        public void Init(PrimaryModel primaryModel)
        {
            this.ViewModel = new dlgServiceVM();

            this.ViewModel.OTS_View = new OTS_View();
            this.ViewModel.PrimaryModel = primaryModel;
            this.ViewModel.DotNetVersion = CVerifyStartup.DotNetVersion;
            this.ViewModel.HeaderMicrosoft = String.Format("Microsoft Updates: {0}", CVerifyStartup.OperatingSystemCaption);

            // you must "Print Screen" to clipboard
            if (System.Windows.Clipboard.ContainsImage())
            {
                // This is a snapshot taken when Init runs; later clipboard changes do not update
                // the preview or the image that gets sent.
                this.ViewModel.ImageClipBoard = System.Windows.Clipboard.GetImage();
                this.ctlImageClipboard.Source = this.ViewModel.ImageClipBoard;
            }
            else
            {
                this.btnSendImage.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        #region Window Events

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
  
        }
        #endregion

        #region Hyperlinks

        /// <summary>
        /// Senders that are not a Hyperlink are ignored. UseShellExecute is set so the URI opens in
        /// its default handler rather than being started as an executable, which fails when shell
        /// execution is off.
        /// </summary>
        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            Hyperlink hyperLink = sender as Hyperlink;
            if (hyperLink != null)

            {
                Process.Start(new ProcessStartInfo(hyperLink.NavigateUri.ToString()) { UseShellExecute = true });
            }
        }

        /// <summary>
        /// Zips the log file under a unique entry name into a fixed Log.zip in DirTmp, sends it as
        /// an attachment, then removes the zip.
        /// </summary>
        private void btnSendLogs_Click(object sender, RoutedEventArgs e)
        {
            // DirTmp is checked first because the zip and the temporary files are written there. A
            // missing folder is logged and then passed to VerifyPathExist.
            if (!Directory.Exists(CGlobalsLORSADEX.DirLORSADEX.DirTmp))
            {
                CLogger.Log.Error("Missing Path: {0}", CGlobalsLORSADEX.DirLORSADEX.DirTmp);
                CBaseDir.VerifyPathExist(CGlobalsLORSADEX.DirLORSADEX.DirTmp);
            }

            String entryFileName = CViki.CreateUniqueName("Log");
            String pathFileNameZipFile = System.IO.Path.Combine(CGlobalsLORSADEX.DirLORSADEX.DirTmp, "Log.zip");
            // Any leftover archive from an earlier send is deleted so ZipSave writes a fresh file
            // instead of meeting an existing one.
            if (File.Exists(pathFileNameZipFile)) File.Delete(pathFileNameZipFile);
            using (ZipFile zipFile = new ZipFile())
            {
                zipFile.AddFile(CLogger.LogPathFileNameData, entryFileName);
                CViki.ZipSave(zipFile, pathFileNameZipFile);
            }

            // The using block disposes the attachment and releases its file stream before the
            // delete that follows.
            using (Attachment attachment = new Attachment(pathFileNameZipFile))
            {
                CViki.SendToVIKI(this, "Send Logs to VIKI", "logs", attachment);
            }
            if (File.Exists(pathFileNameZipFile)) File.Delete(pathFileNameZipFile);
        }

        /// <summary>
        /// Encodes the clipboard snapshot as an interlaced PNG in DirTmp. When TrustVIKI is set,
        /// the PNG is sent alone; otherwise the PNG and the log file are zipped and the zip is
        /// sent. Every temporary file is deleted afterwards.
        /// </summary>
        private void btnSendImage_Click(object sender, RoutedEventArgs e)
        {
            if (!Directory.Exists(CGlobalsLORSADEX.DirLORSADEX.DirTmp))
            {
                CLogger.Log.Error("Missing Path: {0}", CGlobalsLORSADEX.DirLORSADEX.DirTmp);
                CBaseDir.VerifyPathExist(CGlobalsLORSADEX.DirLORSADEX.DirTmp);
            }

            String pathFileName = Path.Combine(CGlobalsLORSADEX.DirLORSADEX.DirTmp, "image.png");
            if (File.Exists(pathFileName)) File.Delete(pathFileName);

            using (FileStream fileStream = new FileStream(pathFileName, FileMode.Create))
            {
                PngBitmapEncoder pngBitmapEncoder = new PngBitmapEncoder();
                TextBlock myTextBlock = new TextBlock();
                myTextBlock.Text = "Codec Author is: " + pngBitmapEncoder.CodecInfo.Author.ToString();
                pngBitmapEncoder.Interlace = PngInterlaceOption.On;
                // ImageClipBoard is set only when Init found an image; otherwise this button was
                // collapsed.
                pngBitmapEncoder.Frames.Add(BitmapFrame.Create(this.ViewModel.ImageClipBoard));
                pngBitmapEncoder.Save(fileStream);
            }

            // The configuration flag alone decides whether the raw image or a zip that includes
            // the log goes out.
            if (CGlobalsLORSADEX.ConfigSettings.ConfigHipaa.TrustVIKI)
            {
                using (Attachment attachment = new Attachment(pathFileName))
                {
                    CViki.SendToVIKI(this, "Send Image to VIKI", "image", attachment);
                }
            }
            else
            {
                String entryFileName = CViki.CreateUniqueName("Log");
                String pathFileNameZipFile = System.IO.Path.Combine(CGlobalsLORSADEX.DirLORSADEX.DirTmp, "Image.zip");
                if (File.Exists(pathFileNameZipFile)) File.Delete(pathFileNameZipFile);
                using (ZipFile zipFile = CViki.CreateZipFile())
                {
                    zipFile.AddFile(pathFileName, entryFileName);
                    zipFile.AddFile(CLogger.LogPathFileNameData, entryFileName);
                    CViki.ZipSave(zipFile, pathFileNameZipFile);
                }
                using (Attachment attachment = new Attachment(pathFileNameZipFile))
                {
                    CViki.SendToVIKI(this, "Send Image to VIKI", "image", attachment);
                }
                if (File.Exists(pathFileNameZipFile)) File.Delete(pathFileNameZipFile);
            }
            if (File.Exists(pathFileName)) File.Delete(pathFileName);
        }
        #endregion

        #region Properties
        /// <summary>
        /// These are filled only by GetLatestVersionOfApp, after the child dialog reports that the
        /// user accepted an install.
        /// </summary>
        public bool ReadyToInstallUpdate { get; set; }
        public string pathFileNameInstallDst { get; set; }
        #endregion
        #region StartInstall
        /// <summary>
        /// Returns true only when an update was accepted, the downloaded file still exists and
        /// Process.Start does not throw. A failed start is logged and reported as false. Shell
        /// execution lets Windows open the file through its association.
        /// </summary>
        internal bool StartInstall()
        {
            if (ReadyToInstallUpdate && File.Exists(pathFileNameInstallDst))
            {
                try
                {
                    Process p = new Process();
                    p.StartInfo.FileName = pathFileNameInstallDst;
                    p.StartInfo.UseShellExecute = true; // Must use shell
                    p.Start();
                }
                catch (Exception ex)
                {
                    CLogger.Log.Error(ex);
                    return false;
                }
                return true;
            }
            return false;
        }
        #endregion

        
        #region NgenUpdate
        /// <summary>
        /// Starts "ngen update" elevated without waiting for it, so true means only that the
        /// process started. A declined elevation prompt or a missing ngen.exe throws, and the
        /// exception is logged and reported as false.
        /// </summary>
        internal bool NgenUpdate()
        {
            try
            {
                Process p = new Process();
                // The path is built from the OS bitness. For example, on 64-bit Windows in
                // C:\Windows it becomes C:\Windows\Microsoft.NET\Framework64\v4.0.30319.
                var frameworkPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "Microsoft.NET", Environment.Is64BitOperatingSystem ? "Framework64" : "Framework", "v4.0.30319");
                var ngenExePath = Path.Combine(frameworkPath, "ngen.exe");
                p.StartInfo.FileName = ngenExePath;
                p.StartInfo.Arguments = "update";
                p.StartInfo.CreateNoWindow = false;
                p.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
                p.StartInfo.UseShellExecute = true;
                // The runas verb requests elevation, and it takes effect only because
                // UseShellExecute is true.
                p.StartInfo.Verb = "runas"; // run as administrator
                p.Start();
            }
            catch (Exception ex)
            {
                CLogger.Log.Error(ex);
                return false;
            }

            return true;
        }
        #endregion

        #region Update

        #region GetLatestVersionOfApp

        /// <summary>
        /// Shows dlgServiceGet modally with this window as owner. After it closes, state is copied
        /// back only when the child reports ReadyToInstallUpdate. Exceptions from the child dialog
        /// are logged and the service dialog stays open.
        /// </summary>
        private void GetLatestVersionOfApp(string releaseType, string drowssap)
        {

            try
            {
                dlgServiceGet updateServer = new dlgServiceGet();
                updateServer.Owner = this;
                updateServer.Init(releaseType, drowssap);
                updateServer.ShowDialog();

                if (updateServer.ViewModel.ReadyToInstallUpdate)
                {
                    this.ReadyToInstallUpdate = updateServer.ViewModel.ReadyToInstallUpdate;
                    this.pathFileNameInstallDst = updateServer.ViewModel.pathFileNameInstallDst;
                    // Setting DialogResult closes this dialog, so an accepted update also closes
                    // the service window with a true result.
                    this.DialogResult = true;
                }
            }
            catch (Exception ex)
            {
                CLogger.Log.Error(ex);

            }
        }
        #endregion

        #region Events 
        #region btnUpdate_Click
        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            string releaseType = "release";

            // A null drowssap makes the child dialog accept the first matching element in the
            // setup XML.
            this.GetLatestVersionOfApp(releaseType, null);
        }

        #endregion

        #region btnUpdateBeta_Click
        private void btnUpdateBeta_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            string releaseType = "beta";

            this.GetLatestVersionOfApp(releaseType, null);
        }

        #endregion

        #region btnUpdateAlpha_Click
        private void btnUpdateAlpha_Click(object sender, RoutedEventArgs e)
        {

            e.Handled = true;
            string releaseType = "alpha";

            string input = "";  
            // ShowDialog returns bool?, and GetValueOrDefault turns both null and false into "do
            // nothing".
            bool? bollie = dlgName.ShowDialog(Window.GetWindow(this), releaseType, "Password:", ref input);
            if (bollie.GetValueOrDefault())
            {
                // The entered text goes on as drowssap, so only an alpha element whose drowssap
                // attribute equals it exactly is accepted.
                this.GetLatestVersionOfApp(releaseType, input);
            }
        }

        #endregion
        #endregion
        #endregion

        private void btnNgenUpdate_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            // The result is ignored here; NgenUpdate logs its own failures.
            NgenUpdate();
        }

        private void btnDotNetUpdate_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            // Opens the page in the default browser; shell execution is required for a URL.
            Process.Start(new ProcessStartInfo("https://dotnet.microsoft.com/download/dotnet-framework") { UseShellExecute = true });
        }

        private void btnVSCPPUpdate_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            Process.Start(new ProcessStartInfo("https://learn.microsoft.com/en-us/cpp/windows/latest-supported-vc-redist?view=msvc-170") { UseShellExecute = true });
        }

        // The method to run with elevated permissions.
        private void btnDriverUSBUpdate_Click(object sender, RoutedEventArgs e)
        {
            // Starts PowerShell elevated to run pnputil, which adds and installs the driver INF at
            // the fixed path. -NoExit keeps the console open so its output stays visible.
            e.Handled = true;
            ProcessStartInfo pInfo = new ProcessStartInfo
            {
                FileName = "C:\\Windows\\System32\\WindowsPowerShell\\v1.0\\powershell.exe",
                Arguments = "-NoExit pnputil -i -a \"'C:\\Program Files\\Vendor\\VendorVL4000.inf'\"",
                UseShellExecute = true,
                Verb = "runas"
            };
            Process? pro = new() { StartInfo = pInfo };
            try
            {
                pro.Start();
            }
            catch (Exception ex)
            {
                // Declining the elevation prompt throws here.
                CLogger.Log.Error(ex);
            }
        }

    }

    #region dlgServiceGet
    /// <summary>
    /// Interaction logic for dlgServiceGet.xaml
    /// </summary>
    public partial class dlgServiceGet : Window
    {
        /// <summary>
        /// Both the setup XML and the file that a record names are fetched relative to this base.
        /// </summary>
        private const string URLString = "https://www.vendor.example/downloads/lorsadex/web/release/";
        private const string SetupFileName = "setupLORSADEX.xml";

        /// <summary>
        /// One WebClient serves both download stages, and its two completion events are told apart
        /// by FileCount.
        /// </summary>
        private WebClient webClient = new WebClient();
        private string URLStringSetup;
        private string pathFileNameInstallSrc;
        #region Window Events
        /// <summary>
        /// Holds the selected record between stage one (the XML) and stage two (the file it names).
        /// </summary>
        private CUpdateRecord release;

        public dlgServiceGet()
        {
            this.InitializeComponent();
        }

        public dlgServiceGetVM ViewModel
        {
            get { return this.DataContext as dlgServiceGetVM; }
            set { this.DataContext = value; }
        }
        

        /// <summary>
        /// This must run before the window loads, because Window_Loaded starts the download from
        /// URLStringSetup and pathFileNameInstallDst. Setting Proxy to null bypasses the system
        /// proxy.
        /// </summary>
        public void Init(string releaseType, string drowssap)
        {
            this.ViewModel = new dlgServiceGetVM();
            this.ViewModel.releaseType = releaseType;
            this.ViewModel.drowssap = drowssap;
            webClient.DownloadProgressChanged += webClient_DownloadProgressChanged;
            webClient.DownloadFileCompleted += webClient_DownloadFileCompleted;

            this.URLStringSetup = URLString + SetupFileName;
            this.ViewModel.pathFileNameInstallDst = Path.Combine(CGlobalsLORSADEX.DirLORSADEX.DirInstall, SetupFileName);
            webClient.Proxy = null;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.SetFocus();
        }
        #endregion
        #region Events 

        #region SetFocus
        /// <summary>
        /// Starts stage one by downloading setupLORSADEX.xml asynchronously into DirInstall.
        /// </summary>
        private void SetFocus()
        {
            webClient.DownloadFileAsync(new Uri(this.URLStringSetup), this.ViewModel.pathFileNameInstallDst);
        }
        #endregion
        #region webClient_DownloadProgressChanged
        void webClient_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // ProgressPercentage is stored, so ByteCount holds 0–100 and not a byte total.
            this.ViewModel.ByteCount = e.ProgressPercentage;
        }
        #endregion
        #region webClient_DownloadFileCompleted
        /// <summary>
        /// Any download error is appended to the status and ends the process. Each successful
        /// completion raises FileCount: 1 means the XML arrived and 2 means the file it names
        /// arrived.
        /// </summary>
        void webClient_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                this.StatusChange(e.Error.Message);
            }
            else
            {
                this.ViewModel.FileCount++;
                if (this.ViewModel.FileCount == 1)
                {
                    using (XmlTextReader reader = new XmlTextReader(this.ViewModel.pathFileNameInstallDst))
                    {
                        // Prohibit makes the reader reject any DTD in the downloaded XML.
                        reader.DtdProcessing = DtdProcessing.Prohibit;
                        while (reader.Read())
                        {
                            // Matches elements named after the release type, such as "beta". With
                            // a null drowssap the first match wins. Otherwise a match whose
                            // attribute differs is cleared and scanning continues, so a run with
                            // no accepted element leaves release null.
                            if (reader.NodeType == XmlNodeType.Element && reader.Name.Equals(this.ViewModel.releaseType))
                            {
                                release = new CUpdateRecord(reader);
                                if (this.ViewModel.drowssap == null)
                                {
                                    break;
                                }
                                else if (this.ViewModel.drowssap.Equals(release.drowssap))
                                {
                                    break;
                                }
                                else
                                {
                                    release = null;
                                }
                            }
                        }
                    }
                    if (release == null)
                    {
                        this.StatusChange("Error checking for an update: A version could not be found.\n");
                        return;
                    }
                    if (release.v == CGlobalsLORSADEX.AppVersionRaw)
                    {
                        this.StatusChange("You are currently running the latest version.");
                        return;
                    }
                    else if (release.v < CGlobalsLORSADEX.AppVersionRaw)
                    {
                        this.StatusChange("You are trying to install a version that is older then the current installed version.\nThat requires using Control Panel to uninstall the current version and manually installing a previous version.\nPrevious versions can be found in c:/vendor/lorsadex/install/*.");
                        return;
                    }

                    this.pathFileNameInstallSrc = URLString + release.fileName;
                    // Replacing pathFileNameInstallDst here means the path later copied into
                    // dlgService is the downloaded file, not the XML.
                    this.ViewModel.pathFileNameInstallDst = Path.Combine(CGlobalsLORSADEX.DirLORSADEX.DirInstall, release.fileName);
                    webClient.DownloadFileAsync(new Uri(pathFileNameInstallSrc), this.ViewModel.pathFileNameInstallDst);
                }
                else if (this.ViewModel.FileCount == 2)
                {
                    FileInfo fi = new FileInfo(this.ViewModel.pathFileNameInstallDst);
                    // Size is compared as text with the decimal file length. For example,
                    // size="1048576" matches a 1048576-byte file, but "1,048,576" would be
                    // reported as incomplete.
                    if (release.size != fi.Length.ToString())
                    {
                        this.StatusChange("Error updating software: Dowloaded file is not complete.\n");
                        return;
                    }
                    // The checksum is checked only when the record carries a sha1 attribute. The
                    // hex digest is compared case-insensitively with the trimmed attribute, so
                    // "AB12…" and "ab12…" match.
                    if (!String.IsNullOrEmpty(release.sha1))
                    {
                        string hash;
                        using (FileStream fs = File.OpenRead(this.ViewModel.pathFileNameInstallDst))
                        {
                            hash = Convert.ToHexString(SHA1.HashData(fs));
                        }
                        if (!hash.Equals(release.sha1.Trim(), StringComparison.OrdinalIgnoreCase))
                        {
                            this.StatusChange("Error updating software: Dowloaded file does not match the expected checksum.\n");
                            return;
                        }
                    }
                    this.StatusChange(String.Format("Dowloaded complete. Version: {0}\n", release.v.ToString()));
                    // Yes marks the update ready and closes with true; No closes with false and
                    // leaves ReadyToInstallUpdate false.
                    if (System.Windows.MessageBox.Show(String.Format("Ready to install version: {0}.\nYou will need to exit the program to complete the installation.\nDo you wish to continue the install?",
                                                                      release.v.ToString()),
                                                                    "Software Update", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        this.ViewModel.ReadyToInstallUpdate = true;
                        this.DialogResult = true;
                    }
                    else
                    {
                        this.DialogResult = false;
                    }
                }
                return;
            }
        }

        private void StatusChange(string status)
        {
            // Text is appended without a separator, so callers end their messages with "\n". On
            // the first call the null initial value simply becomes the message.
            this.ViewModel.ServerStatus += status;
            this.btnOK.IsEnabled = false;
            this.btnCancel.IsEnabled = true;
        }

        /// <summary>
        /// Appends a cancel notice and asks WebClient to stop the pending download. Any exception
        /// is logged.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            this.StatusChange("Software Update Canceled.\n");
            try
            {
                webClient.CancelAsync();
            }
            catch (Exception ex)
            {
                CLogger.Log.Error(ex);
            }
        }
        #endregion
        #endregion

        #region CUpdateRecord

        /// <summary>
        /// Parses one update element's attributes when constructed, so the reader must be
        /// positioned on that element.
        /// </summary>
        private class CUpdateRecord
        {
            internal string fileName, major, minor, build, revision, sha1, size,drowssap, version;
            internal Version v;

            internal CUpdateRecord(XmlTextReader reader)
            {
                this.ReadAttributes(reader);
            }

            internal bool IsNewer(Version v)
            {
                return this.v > v;
            }

            internal void ReadAttributes(XmlTextReader reader)
            {
                this.fileName = reader.GetAttribute("name");
                this.major = reader.GetAttribute("major");
                this.minor = reader.GetAttribute("minor");
                this.build = reader.GetAttribute("build");
                this.revision = reader.GetAttribute("revision");
                this.sha1 = reader.GetAttribute("sha1");
                this.size = reader.GetAttribute("size");
                this.drowssap = reader.GetAttribute("drowssap");
                this.version = String.Format("{0}.{1}.{2}.{3}", this.major, this.minor, this.build, this.revision);
                this.v = new Version(this.version);
            }
        }
        #endregion
    }
    #endregion



    #region dlgServiceVM
    /// <summary>
    /// None of these properties raise change notifications, so the view shows only the values
    /// present when bindings read them. SoftwareVersion and HostName are computed on every read.
    /// </summary>
    public class dlgServiceVM
    {
        public PrimaryModel PrimaryModel { get; set; }
        public string SoftwareVersion { get { return CGlobalsLORSADEX.AppVersion; } }

        public string DotNetVersion { get; set; }
        public string HeaderMicrosoft { get; set; }

        public System.Windows.Controls.UserControl OTS_View { get; set; }

        public BitmapSource ImageClipBoard { get; set; }


        //// Network

        public string HostName { get { return Dns.GetHostName(); } }

    }
    #endregion

    #region dlgServiceGetVM
    /// <summary>
    /// Only FileCount, ByteCount and ServerStatus notify the view through SetProperty. The other
    /// properties are plain state that is read after the dialog closes.
    /// </summary>
    public class dlgServiceGetVM : CNotifyPropertyChanged
    {
        private int _FileCount = 0;
        private int _ByteCount = 0;
        private string _ServerStatus;

        public string releaseType { get; set; }
        public string drowssap { get; set; }

        public bool ReadyToInstallUpdate { get; set; }
        public string pathFileNameInstallDst { get; set; }

        public int FileCount
        {
            get { return _FileCount; }
            set { this.SetProperty<int>(ref _FileCount, value); }
        }

        public int ByteCount
        {
            get { return _ByteCount; }
            set { this.SetProperty<int>(ref _ByteCount, value); }
        }

        public string ServerStatus
        {
            get { return _ServerStatus; }
            set { this.SetProperty<string>(ref _ServerStatus, value); }
        }
    }
    #endregion
}
