/*
 * Lets the user pick a password-protected signature archive from the signatures settings folder
 * and apply it to the study summary, clear the summary's signature, delete an archive, or build a
 * new archive from an image file. Init must run before the window is shown, because it binds the
 * dialog to itself, stores the study and fills the list. Signing opens the selected archive with
 * the typed password and passes each file entry through ReadEntry and ReadStream. These pick the
 * deserialized type by entry name and write the signature name or image into the study summary. A
 * failure restores the previous signature fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using drabetia.share.utils;
using Def = lorsadex.data.common.CGlobalsDefines;
using lorsadex.data.study;
using lorsadex.data.common;
using Ionic.Crc;
using Ionic.Zip;
using Newtonsoft.Json;
using lorsadex.data.filer;

namespace lorsadex.dialogs
{
    /// <summary>
    /// Interaction logic for dlgSign.xaml
    /// </summary>
    public partial class dlgSign : Window
    {
        public dlgSign()
        {
            this.InitializeComponent();
        }

        internal void Init(Window owner, CStudy study)
        {
            // The dialog is its own DataContext, so its public SaveAsFileName, SignatureName and
            // Password properties are what bindings reach.
            this.DataContext = this;
            this.Owner = owner;
            this.Study = study;

            this.LoadFileNames();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.SetFocus();
        }

        private void SetFocus()
        {
            this.SetIndex(0);
            this.SetFocusListView(this.ctlFileNames);
        }

        private void SetIndex(int SelectedIndex)
        {
            this.SetIndex(this.ctlFileNames, SelectedIndex);
        }

        /// <summary>
        /// Clamps the index into the list's range before selecting. On an empty list the clamp
        /// gives -1, so nothing is selected or scrolled.
        /// </summary>
        private void SetIndex(ListView lv, int SelectedIndex)
        {
            if (SelectedIndex < 0) SelectedIndex = 0;
            if (SelectedIndex >= lv.Items.Count) SelectedIndex = lv.Items.Count - 1;
            if (SelectedIndex >= 0)
            {
                lv.SelectedIndex = SelectedIndex;
                lv.ScrollIntoView(lv.SelectedItem);
            }
        }

        /// <summary>
        /// Focuses the selected item's container when one has been generated, and otherwise the
        /// list itself, so the keyboard lands on the highlighted row.
        /// </summary>
        private void SetFocusListView(ListView lv)
        {
            if (lv == null) return;
            lv.ItemContainerGenerator.ContainerFromIndex(lv.SelectedIndex);

            var listBoxItem =
                (lv.ItemContainerGenerator.ContainerFromIndex(lv.SelectedIndex)) as ListBoxItem;
            if (listBoxItem != null)
                listBoxItem.Focus();
            else
                lv.Focus();
        }

        private CStudy Study { get; set; }

        public string SaveAsFileName { get; set; }
        public string SignatureName { get; set; }
        public string Password { get; set; }

        /// <summary>
        /// The list shows bare file names only. Callers rebuild full paths by joining them to the
        /// signatures folder.
        /// </summary>
        private void LoadFileNames()
        {
            this.ctlFileNames.Items.Clear();
            IEnumerable<string> fileNames = TemplateNames();
            if (fileNames == null)
                return;

            foreach (string fileName in fileNames)
            {
                this.ctlFileNames.Items.Add(Path.GetFileName(fileName));
            }
        }

        public static IEnumerable<string> TemplateNames()
        {
            string dir = CGlobalsLORSADEX.DirLORSADEX.DirSettingsSignatures;
            // Returns null rather than an empty sequence when the folder is missing, so callers
            // must check for null, as LoadFileNames does.
            return (Directory.Exists(dir)) ? Directory.EnumerateFiles(dir) : null;
        }

        /// <summary>
        /// Keeps every bound command enabled at all times.
        /// </summary>
        private void CommandBinding_CanExecuteTrue(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        private void CommandBinding_ExecutedDeleteFile(object sender, ExecutedRoutedEventArgs e)
        {
            string fileName = this.ctlFileNames.SelectedItem as string;
            if (string.IsNullOrWhiteSpace(fileName))
                return;

            var responce = MessageBox.Show(string.Format("Are you sure you want to delete:\n{0}", fileName), "Confirm Delete File", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
            if (responce != MessageBoxResult.Yes)
                return;

            // Delete errors are logged but not rethrown, and the list row is removed afterwards
            // either way.
            string filePathName = CBaseDir.BuildPath(CGlobalsLORSADEX.DirLORSADEX.DirSettingsSignatures, fileName);
            try
            {
                File.Delete(filePathName);
            }
            catch (Exception ex)
            {
                CLogger.Log.Error(ex);
            }
            int SelectedIndex = this.ctlFileNames.SelectedIndex;
            this.ctlFileNames.Items.RemoveAt(SelectedIndex);
            // Reselects at the same position, so the next item moves into focus. If the last of 3
            // items (index 2) was removed, the clamp in SetIndex selects the new last item, index
            // 1.
            this.SetIndex(SelectedIndex);
            this.SetFocusListView(this.ctlFileNames);
        }

        private void ClearSignature()
        {
            Study.Summary.SignatureName = string.Empty;
            Study.Summary.SignatureImage = null;
        }

        private void btnSign_Click(object sender, RoutedEventArgs e)
        {
            var oldSignatureName = Study.Summary.SignatureName;
            var oldSignatureImage = Study.Summary.SignatureImage;
            var oldSignatureDateTime = Study.Summary.SignatureDateTime;
            try
            {
                // Any earlier signature is cleared before the file is read. If reading fails, the
                // earlier signature and time stamp are put back in the catch below.
                this.ClearSignature();
                // The time stamp is set before reading, so a successful read leaves the current
                // time as the signing time.
                Study.Summary.SignatureDateTime = DateTime.Now;
                this.SaveAsFileName = this.ctlFileNames.SelectedItem as string;
                string filePathName = Path.Combine(CGlobalsLORSADEX.DirLORSADEX.DirSettingsSignatures, this.SaveAsFileName);
                using (ZipFile zipFile = ZipFile.Read(filePathName))
                {
                    // The password typed into the password box is used to read the archive. The
                    // Password property is used only when creating one.
                    zipFile.Password = ctlPswd.Password;
                    foreach (ZipEntry entry in zipFile)
                    {
                        // Directory entries, such as the "data" folder written by SaveSigFile, are
                        // skipped.
                        if (!entry.IsDirectory)
                            dlgSign.ReadEntry(this.Study, entry);
                    }

                }
                // Setting DialogResult closes the dialog and reports success. An entry that
                // ReadStream drops does not throw, so it does not block success.
                this.DialogResult = true;
            }
            catch (Exception ex)
            {
                CLogger.Log.Error(ex);
                // Failures that throw, such as a wrong password or a missing file, are counted on
                // the study, and all three earlier signature values are put back.
                this.Study.CountFileReadErrors++;
                Study.Summary.SignatureName = oldSignatureName;
                Study.Summary.SignatureImage = oldSignatureImage;
                Study.Summary.SignatureDateTime = oldSignatureDateTime;
            }
        }

        private static void ReadEntry(CStudy Study, ZipEntry entry)
        {
            using (CrcCalculatorStream stream = entry.OpenReader())
            {
                if (!dlgSign.ReadStream(Study, entry, stream))
                    CLogger.LogEcho.Error(string.Format("Dropped Zip Entry: {0}", entry.FileName));
            }
        }

        /// <summary>
        /// Returns true only when the entry yields a string, which becomes the signature name, or a
        /// CCachedFile, which becomes the signature image.
        /// </summary>
        private static bool ReadStream(CStudy Study, ZipEntry entry, Stream stream)
        {
            Object obj = null;
            // Entries whose names lack ".json" leave obj null, so they reach the unknown-object
            // branch below and are counted as read errors.
            if (entry.FileName.Contains(".json"))
            {
                using (StreamReader sr = new StreamReader(stream))
                {
                    string value = sr.ReadToEnd();
                    Type readType;

                    // The target type is chosen from substrings of the entry name. "string" is
                    // tested first, so a name containing both "string" and the CCachedFile type
                    // name is read as a string.
                    if (entry.FileName.Contains("string"))
                        readType = typeof(String);

                    else if (entry.FileName.Contains(nameof(CCachedFile)))
                        readType = typeof(CCachedFile);

                    else
                        readType = null;

                    try
                    {
                        obj = JsonConvert.DeserializeObject(value, readType);
                    }
                    catch (Exception ex)
                    {
                        CLogger.Log.Error(ex);
                        obj = null;
                        Study.CountFileReadErrors++;
                        return false;
                    }
                }
            }

            try
            {
                if (obj is string)
                {
                    Study.Summary.SignatureName = obj as string;
                }
                else if (obj is CCachedFile)
                {
                    Study.Summary.SignatureImage = obj as CCachedFile;
                }
                else
                {
                    CLogger.Log.Error("Data dropped: unknown object");
                    Study.CountFileReadErrors++;
                    return false;
                }
            }
            catch (Exception ex)
            {
                CLogger.Log.Error(ex);
                return false;
            }
            return true;
        }

        private void btnUnsign_Click(object sender, RoutedEventArgs e)
        {
            this.ClearSignature();
            this.DialogResult = true;
        }

        /// <summary>
        /// The dialog starts in the signatures folder. The create handler replaces that with a
        /// drive root when it finds a removable or network drive.
        /// </summary>
        private Microsoft.Win32.OpenFileDialog CreateDlgOpenFile2()
        {
            // Create OpenFileDialog
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();

            // Set title, initial directory and filter
            dlg.Title = "Select Image";
            dlg.InitialDirectory = CGlobalsLORSADEX.DirLORSADEX.DirSettingsSignatures;
            dlg.Filter = "Image Files |*.bmp;*.gif;*.jpg;*.jpe;*.jpeg;*.png;*.tif;*.tiff|All Files|*.*";
            return dlg;
        }

        /// <summary>
        /// Returns the first drive of the given type, in the order GetDrives lists them, or null
        /// when there is none.
        /// </summary>
        private System.IO.DriveInfo FindFirstDrive(DriveType driveType)
        {
            foreach (DriveInfo drive in System.IO.DriveInfo.GetDrives())
            {
                if (drive.DriveType == driveType)
                    return drive;
            }
            return null;
        }

        /// <summary>
        /// Writes an archive encrypted with WinZip AES-256 under the Password property. The
        /// signature name and image are both handed to CFiler.SaveOject with the "data/" prefix, so
        /// they are stored under the folder added first.
        /// </summary>
        private void SaveSigFile(string filePathName, CCachedFile SignatureImage)
        {
            using (ZipFile zipFile = new ZipFile())
            {
                zipFile.Encryption = EncryptionAlgorithm.WinZipAes256;
                zipFile.Password = this.Password;

                string dirEntry = "data";
                zipFile.AddDirectoryByName(dirEntry);
                dirEntry += "/";

                CFiler.SaveOject(zipFile, dirEntry, this.SignatureName);
                CFiler.SaveOject(zipFile, dirEntry, SignatureImage);
                zipFile.Save(filePathName);
            }
        }

        private void btnCreateSignature_Click(object sender, RoutedEventArgs e)
        {
            // A removable drive is preferred as the place to browse, then a network drive.
            System.IO.DriveInfo drive = this.FindFirstDrive(DriveType.Removable);
            if (drive == null)
                drive = this.FindFirstDrive(DriveType.Network);

            Microsoft.Win32.OpenFileDialog openFileDialog = this.CreateDlgOpenFile2();
            if (drive != null)
                openFileDialog.InitialDirectory = drive.RootDirectory.ToString();

            if (openFileDialog.ShowDialog() == true)
            {
                try
                {
                    CCachedFile imgSource = new CCachedFile(openFileDialog.FileName, null);
                    // The archive is saved under SaveAsFileName in the signatures folder, and the
                    // list is then reloaded so the new file appears.
                    string filePathName = Path.Combine(CGlobalsLORSADEX.DirLORSADEX.DirSettingsSignatures, this.SaveAsFileName);
                    this.SaveSigFile(filePathName, imgSource);
                    this.LoadFileNames();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(string.Format("Failed to import Image File.\n{0}", ex.Message), "Import Image File", MessageBoxButton.OK, MessageBoxImage.Error);
                    CLogger.Log.Error(ex);
                }
            }
        }
    }
}
