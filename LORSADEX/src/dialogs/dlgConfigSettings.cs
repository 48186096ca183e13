/*
 * Runs the settings dialog, which edits the shared settings in CGlobalsLORSADEX.ConfigSettings
 * through a view model. Init must run before the window loads, because SetFocus reads the view
 * model's lists and ActiveView. SaveSettings is called on export and by PrepareForClose, which
 * runs on import and from btnCancel_Click. It saves each tab control and the global settings.
 * Export zips the settings directory. Import only records the chosen file and closes the dialog
 * with a true result. The static DoImport later backs up, extracts, keeps the DICOM files unless
 * none were set up, and reloads.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ionic.Zip;
using Microsoft.Win32;
using drabetia.share.dicom;
using drabetia.share.utils;
using lorsadex.data.study;
using lorsadex.helpers;
using lorsadex.scope;

namespace lorsadex.dialogs
{
    /// <summary>
    /// Interaction logic for dlgConfigSettings.xaml
    /// </summary>
    public partial class dlgConfigSettings : Window
    {
        /// <summary>
        /// Folder name used in two places: dlgExport receives it for export, and placed under C:\
        /// it is the import dialog's default starting folder.
        /// </summary>
        private const string dirExportSettings = "LORSADEX_export_settings";

        public dlgConfigSettings() : base()
        {
            InitializeComponent();
        }
		
        /// <summary>
        /// Stored as the window's DataContext so the XAML bindings use it; the getter returns null
        /// until Init assigns it.
        /// </summary>
        public dlgConfigSettingsVM ViewModel
        {
            get
            {
                return DataContext as dlgConfigSettingsVM;
            }
            set 
            {
                DataContext = value;
            }
        }

        /// <summary>
        /// Creates a fresh view model each call. It hands the devices control a callback, so
        /// choosing a device there opens its own config dialog.
        /// </summary>
        public void Init(object ActiveView)
        {
            ViewModel = new dlgConfigSettingsVM();
            ViewModel.ActiveView = ActiveView;
            ctlConfigDevices.OnConfigItem = OnConfigItem;
        }

        /// <summary>
        /// A null device from the devices control is ignored; otherwise a dlgConfigDevice is
        /// initialised with this window and the device.
        /// </summary>
        private void OnConfigItem(IMedDevice medDevice)
        {
            if (medDevice == null)
            {
                return;
            }
            dlgConfigDevice dlg = new dlgConfigDevice();
            dlg.Init(this, medDevice);
        }
		
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            SetFocus();
        }

        // However the dialog closes (X and Alt+F4 included), the remote keys return to the program.
        private void Window_Closed(object sender, EventArgs e)
        {
            CMedDevices.Remote.CaptureKeysStop();
        }
        
        /// <summary>
        /// Visits the six lists in fixed order. The first non-empty one is held back for the final
        /// SetIndexAfterLoad call. For example, with ExaminedBy empty and ReadBy holding three
        /// names, lbReadByList is held back and every later non-empty list is set at once.
        /// </summary>
        private void SetFocus()
        {
            ListBox listBoxToFocus = null;
              
            if (ViewModel.ConfigPatient.ExaminedByList.Count > 0)
            {
                if (listBoxToFocus == null) listBoxToFocus = lbExaminedByList;
                else CListBox.SetIndexAfterLoad(lbExaminedByList);            // sets index for next time displayed in this dialog
            }
            if (ViewModel.ConfigPatient.ReadByList.Count > 0)
            {
                if (listBoxToFocus == null) listBoxToFocus = lbReadByList;
                else CListBox.SetIndexAfterLoad(lbReadByList);                // sets index for next time displayed in this dialog
            }
            if (ViewModel.ConfigPatient.ReferredByList.Count > 0)
            {
                if (listBoxToFocus == null) listBoxToFocus = lbReferredByList;
                else CListBox.SetIndexAfterLoad(lbReferredByList);          // sets index for next time displayed in this dialog
            }
            if (ViewModel.ConfigPatient.DescriptionList.Count > 0)
            {
                if (listBoxToFocus == null) listBoxToFocus = lbDescriptionList;
                else CListBox.SetIndexAfterLoad(lbDescriptionList);          // sets index for next time displayed in this dialog
            }
            if (ViewModel.ConfigHistory.PrimaryIndicationList.Count > 0)
            {
                if (listBoxToFocus == null) listBoxToFocus = lbPrimaryIndicationList;
                else CListBox.SetIndexAfterLoad(lbPrimaryIndicationList);     // sets index for next time displayed in this dialog
            }
            if (ViewModel.ConfigHistory.QuestionList.Count > 0)
            {
                if (listBoxToFocus == null) listBoxToFocus = lbHistoryQuestionList;
                else CListBox.SetIndexAfterLoad(lbHistoryQuestionList);       // sets index for next time displayed in this dialog
            }
            if (listBoxToFocus != null)
            {
                CListBox.SetIndexAfterLoad(listBoxToFocus);             // sets index to 0 for first display
            }

            // The specific view types are tested before the generic non-null check, which would
            // otherwise send them all to the tests tab; a null ActiveView falls through to the
            // devices tab.
            if (ViewModel.ActiveView is View.DataPatientView)
            {
                tabPatient.Focus();
                return;
            }
            if (ViewModel.ActiveView is View.DataHistoryView)
            {
                tabHistory.Focus();
                return;
            }
            if (ViewModel.ActiveView is dlgPrintPreview)
            {
                tabReport.Focus();
                return;
            }          
            if (ViewModel.ActiveView != null)
            {
                tabTests.Focus();
                return;
            }
            tabDevices.Focus();
        }

        /// <summary>
        /// Order of saves: the devices, email and tests controls first, then the global settings
        /// file under DirLORSADEX, and the DICOM tab last.
        /// </summary>
        private void SaveSettings()
        {
            tabDevices.Focus();
            ctlConfigDevices.Save();
            ctlTabConfigEmail.Save();
            ctlTabConfigTests.Save();
            CGlobalsLORSADEX.ConfigSettings.Save(CGlobalsLORSADEX.DirLORSADEX);
            ctlTabConfigDicom.Save();
        }

        private void CommandBinding_CanExecuteTrue(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }
        
        /// <summary>
        /// Settings are saved before the folder is asked for, so the zip holds the current edits.
        /// Cancelling dlgExport or getting a blank path still leaves them saved, but writes no zip.
        /// </summary>
        private void CommandBinding_ExecutedExport(object sender, ExecutedRoutedEventArgs e)
        {
            SaveSettings();
            e.Handled = true;
            // ask for save folder
            dlgExport dlg = new dlgExport();
            dlg.Init(this, dirExportSettings, false, false);
            if (dlg.ShowDialog().GetValueOrDefault() == false)
            {
                return;
            }
            var dstPath = dlg.DstPath();
            if (String.IsNullOrWhiteSpace(dstPath))
            {
                return;
            }
            // The local time down to the second goes into the name, so exports made in different
            // seconds do not overwrite each other.
            string fileName = "settings-" + DateTime.Now.ToString("yyyyMMdd-HHmmss") + ".zip";
            using (ZipFile zip = new ZipFile())
            {
                // The whole settings directory goes into the zip; the destination folder is
                // created only if it does not exist yet.
                zip.AddDirectory(CGlobalsLORSADEX.DirLORSADEX.DirSettings);
                if (!Directory.Exists(dstPath))
                {
                    Directory.CreateDirectory(dstPath);
                }
                fileName = Path.Combine(dstPath, fileName);
                zip.Save(fileName);
            }
            MessageBox.Show($"Settings copied to zip file: {fileName}",
                "Export", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Nothing is extracted here. A chosen file is stored in ViewModel.ImportFileName, and the
        /// dialog closes with DialogResult true so DoImport can be run with that name.
        /// </summary>
        private void CommandBinding_ExecutedImport(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;

            // Starts the file dialog on the first removable drive, or failing that the first
            // network drive; with neither, it keeps the C:\ default from CreateDlgOpenFile2.
            var removableDrive = FindFirstDrive(DriveType.Removable);
            if (removableDrive == null)
            {
                removableDrive = FindFirstDrive(DriveType.Network);
            }
            OpenFileDialog dlg = CreateDlgOpenFile2();
            if (removableDrive != null)
            {
                dlg.InitialDirectory = removableDrive.RootDirectory.ToString();
            }

            if (dlg.ShowDialog() == true)
            {
                ViewModel.ImportFileName = dlg.FileName;
                // Saves the dialog's edits before closing, as the Close button does.
                PrepareForClose();
                this.DialogResult = true;
            }
        }

        /// <summary>
        /// Static, so it needs only the file name and no open dialog. A blank name returns straight
        /// away from inside the try, which also skips the final reload.
        /// </summary>
        public static void DoImport(string importFileName)
        {
            try
            {
                if (String.IsNullOrWhiteSpace(importFileName))
                {
                    return;
                }
                // The backup folder is the settings directory's path plus "-" and a timestamp;
                // RestoreSettingsFile copies from it after extraction.
                var backupDir = CGlobalsLORSADEX.DirLORSADEX.DirSettings + "-" + DateTime.Now.ToString("yyyyMMdd_HHmmss");
                CDirCopy.DirectoryCopy(CGlobalsLORSADEX.DirLORSADEX.DirSettings, backupDir, true);

                // DICOM settings come from the zip only when no DICOM MWL server loads and both
                // institution name and address are blank; a null config counts as blank. With one
                // server configured, the count is 1, dicomImport stays false and both DICOM files
                // are restored.
                bool dicomImport = false;
                var serversDicom = new CServersDicomMwl(CGlobalsLORSADEX.DirLORSADEX.PathSettingsServersDicomMwl).LoadServersDicom(true);
                if ((serversDicom?.Count ?? 0) < 1 &&
                    String.IsNullOrWhiteSpace(CGlobalsLORSADEX.ConfigSettings?.ConfigDicomMwl?.InstitutionName) &&
                    String.IsNullOrWhiteSpace(CGlobalsLORSADEX.ConfigSettings?.ConfigDicomMwl?.InstitutionAddress))
                {
                    dicomImport = true;  // if no dicom server and no institute name or address import dicom
                }

                using (ZipFile zip = ZipFile.Read(importFileName))
                {
                    // Files in the zip overwrite files of the same name without asking; settings
                    // files that are not in the zip stay as they were.
                    zip.ExtractAll(CGlobalsLORSADEX.DirLORSADEX.DirSettings, ExtractExistingFileAction.OverwriteSilently);
                }

                // restore Dicom files if dicom not imported
                if (!dicomImport)
                {
                    RestoreSettingsFile(backupDir, CGlobalsLORSADEX.DirLORSADEX.PathSettingsServersDicomMwl);
                    RestoreSettingsFile(backupDir, CGlobalsLORSADEX.DirLORSADEX.PathSettingsDicomMwl);
                }

                MessageBox.Show($"Settings imported from zip file: {importFileName}\nDICOM files were: {(dicomImport ? "Imported-No previous settings" : "Protected-")}", "Import", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Failed to import Settings File.\n{ex.Message}", "Import Settings File", MessageBoxButton.OK, MessageBoxImage.Error);
                CLogger.Log.Error(ex);
            }
            // Runs after a successful import and after a caught failure, so the in-memory settings
            // match whatever is now on disk.
            CGlobalsLORSADEX.ConfigSettings.Load(CGlobalsLORSADEX.DirLORSADEX);
        }

        /// <summary>
        /// Forces a .json extension and keeps only the file name. For example, a path ending in
        /// x.cfg becomes x.json and is overwritten by backupDir\x.json. If the backup lacks that
        /// file, File.Copy throws into DoImport's catch.
        /// </summary>
        private static void RestoreSettingsFile(string backupDir, string pathFileName)
        {
            pathFileName = Path.ChangeExtension(pathFileName, "json");
            File.Copy(Path.Combine(backupDir, Path.GetFileName(pathFileName)), pathFileName, true);
        }

        /// <summary>
        /// Returns the first match in DriveInfo.GetDrives order, or null when no drive has that
        /// type.
        /// </summary>
        private DriveInfo FindFirstDrive(DriveType driveType)
        {
            foreach (DriveInfo driveInfo in DriveInfo.GetDrives())
            {
                if (driveInfo.DriveType == driveType)
                    return driveInfo;
            }
            return null;
        }

        private OpenFileDialog CreateDlgOpenFile2()
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Title = "Select Settings";
            dlg.InitialDirectory =  Path.Combine("c:\\", dirExportSettings);
            dlg.Filter = "Settings Files |*zip|All Files|*.*";
            return dlg;
        }

        /// <summary>
        /// Saves through PrepareForClose; this handler sets no DialogResult itself.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            PrepareForClose();
        }

        /// <summary>
        /// Shared by the Close button and import, so both save; Window_Closed releases the remote keys.
        /// </summary>
        private void PrepareForClose()
        {
            SaveSettings();
            if (App.Controller.Model.Study != null)
            {
                App.Controller.Model.Study.IsReportDirty = true;  // triggers save of current scope
            }
        }

        /// <summary>
        /// Delete removes the selected item of whichever list box raised the event; marking it
        /// handled stops further processing of the key.
        /// </summary>
        private void ListBox_KeyDown(object sender, KeyEventArgs e)
        {
            
            if (e.Key == Key.Delete)
            {
                e.Handled = true;
                CListBox.ListBox_Delete_SelectedIndex(sender as ListBox);
            }
        }
		 
		/// <summary>
		/// Works only when the list's ItemsSource is an IList. It appends a placeholder question,
		/// moves the selection toward the end, then opens the edit dialog for the selected item.
		/// </summary>
		private void btnHistoryQuestionsAdd_Click(object sender, RoutedEventArgs e)
        {
            var listBox = lbHistoryQuestionList;
            var list = listBox?.ItemsSource as IList;
            if (list != null)
            {
                list.Add(new CQuestion() {Question = "new question"});
                CListBox.SetIndex(listBox, listBox.Items.Count);
                btnHistoryQuestionsEdit_Click(sender, e);
            }
        }
		
        /// <summary>
        /// Opens the selected question for editing; the list shows the edits afterwards.
        /// </summary>
        private void btnHistoryQuestionsEdit_Click(object sender, RoutedEventArgs e)
        {
            var listBox = lbHistoryQuestionList;
            if (listBox?.SelectedItem is CQuestion question)
            {
                var dlg = new dlgConfigHistoryQuestion();
                dlg.Init(this, question);
                dlg.ShowDialog();
                listBox.Items.Refresh();
            }
        }

		/// <summary>
		/// Removes the item and reinserts it one place earlier, keeping it selected; for example,
		/// selected index 2 becomes 1. Index 0 or no selection does nothing.
		/// </summary>
		private void btnHistoryQuestionsMoveUp_Click(object sender, RoutedEventArgs e)
        {
            var listBox = lbHistoryQuestionList;
                        if (listBox != null)
            {
                var index = listBox.SelectedIndex;
                if (index > 0)
                {
                    var list = listBox.ItemsSource as IList;
                    if (list != null)
                    {
                        var item = list[index];
                        list.RemoveAt(index--);
                        list.Insert(index, item);
                        CListBox.SetIndex(listBox, index);
                    }
                }
            }
        }

        /// <summary>
        /// Mirror of move-up. With four items and index 1 selected, the item moves to index 2; the
        /// last item or no selection does nothing.
        /// </summary>
        private void btnHistoryQuestionsMoveDn_Click(object sender, RoutedEventArgs e)
        {
            var listBox = lbHistoryQuestionList;
                        if (listBox != null)
            {
                var index = listBox.SelectedIndex;
                if ((index >= 0) && (index < listBox.Items.Count-1))
                {
                    var list = listBox.ItemsSource as IList;
                    if (list != null)
                    {
                        var item = list[index];
                        list.RemoveAt(index++);
                        list.Insert(index, item);
                        CListBox.SetIndex(listBox, index);
                    }
                }
            }
        }

        /// <summary>
        /// Reloads the history defaults through cveDefault, then resets the question list's
        /// selection only if the defaults are not empty.
        /// </summary>
        private void btnHistoryQuestionsReset_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.ConfigHistory.cveDefault();
            if (ViewModel.ConfigHistory.QuestionList.Count > 0)
            {
                CListBox.SetIndexAfterLoad(lbHistoryQuestionList);       // sets index for next time displayed in this dialog
            }
        }

        /// <summary>
        /// The dialog edits the passed collection in place and is modal; the four Edit handlers
        /// below pass the patient lists from the view model.
        /// </summary>
        private void EditList(ObservableCollection<string> editList)
        {
            dlgEditList dlg = new dlgEditList();
            dlg.Init(this, editList);
            dlg.ShowDialog();
        }
        
        private void EditExaminedBy_Click(object sender, RoutedEventArgs e)
        {
            EditList(ViewModel.ConfigPatient.ExaminedByList);
        }
        
        private void EditReadBy_Click(object sender, RoutedEventArgs e)
        {
            EditList(ViewModel.ConfigPatient.ReadByList);
        }

        private void EditReferredBy_Click(object sender, RoutedEventArgs e)
        {
            EditList(ViewModel.ConfigPatient.ReferredByList);
        }
        
        private void EditDescription_Click(object sender, RoutedEventArgs e)
        {
            EditList(ViewModel.ConfigPatient.DescriptionList);
        }
    }
}
