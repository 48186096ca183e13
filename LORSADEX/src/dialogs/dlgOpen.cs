/*
 * Lists the studies held in the study index, newest first, and lets the user open or clone one, or
 * print, delete, export, import or zip and send a selection. The window reads the selection from
 * the dgStudies grid. Command handlers, gated by one-row or any-row CanExecute checks, carry out
 * every action. A chosen study goes back to the caller through ViewModel.Study, and setting
 * DialogResult to true closes the dialog. dlgOpenVM holds the shared state: it looks up the index
 * from the application controller on each access, exposes its records and their default view, and
 * keeps a report preview matched to the selected record. Init must run before any handler fires,
 * because until then ViewModel is null.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Data;

using drabetia.share.utils;
using lorsadex.data.common;
using lorsadex.data.study;
using lorsadex.data.filer;
using lorsadex.report;
using lorsadex.helpers;

namespace lorsadex.dialogs
{
    public partial class dlgOpen : Window
    {
        /// <summary>
        /// Folder name shared by export and import: export offers it to dlgExport as the target,
        /// and import looks for a folder of this name at the root of each drive, so exported
        /// studies can be found again on another machine.
        /// </summary>
        const string dirExport = @"LORSADEX_export";

        public dlgOpen()
        {
            InitializeComponent();
        }

        public dlgOpenVM ViewModel
        {
            get
            {
                return DataContext as dlgOpenVM;
            }
            set
            {
                DataContext = value;
            }
        }

        public void Init(Window Owner)
        {
            // The view model must exist first, because ViewModel reads it back from DataContext
            // and every following step goes through it.
            ViewModel = new dlgOpenVM();
            this.Owner = Owner;           

            // The index is loaded before the collection is registered for cross-thread access and
            // before the view is sorted, so the first selection below lands on a filled, ordered
            // list.
            ViewModel.FilerIndex.LoadIndex();
            // The DICOM send changes the index from its worker, under StudyRecs' lock (CFilerIndex).
            BindingOperations.EnableCollectionSynchronization(ViewModel.StudyRecs, ViewModel.StudyRecs);

            ViewModel.ExpPreviewIsExpanded = true;

            // initialize StudyRec collection and view
            ViewModel.StudyRecsView.Filter = FilterStudies;
            // Clearing first keeps repeated Init calls from stacking duplicate sort keys, because
            // GetDefaultView hands back the same view object for the same collection.
            ViewModel.StudyRecsView.SortDescriptions.Clear();
            ViewModel.StudyRecsView.SortDescriptions.Add(new SortDescription("StudyDateTimeCreated", ListSortDirection.Descending));

            // With the descending creation-time sort, index 0 is the newest study.
            SetStudiesIndex(0);
            documentViewer.FitToMaxPagesAcross(2);
        }

        /// <summary>
        /// The preview handler runs before the grid's own key handling. Marking a key handled stops
        /// the grid from also moving or extending the selection, so Up and Down always leave a
        /// single selected row.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // home
            if (e.Key == Key.Home && Keyboard.Modifiers == ModifierKeys.None)
            {
                SetStudiesIndex(0);
            }
            // end
            else if (e.Key == Key.End && Keyboard.Modifiers == ModifierKeys.None)
            {
                // Passing Count, one past the end, relies on SetStudiesIndex clamping it to the
                // last row.
                SetStudiesIndex(dgStudies.Items.Count);
            }
            // shift-end
            else if (e.Key == Key.End && Keyboard.Modifiers == ModifierKeys.Shift)
            {
                // Extends the selection from the current row, or from row 0 when nothing is
                // selected (SelectedIndex -1), through the last row.
                for (int idx = Math.Max(dgStudies.SelectedIndex, 0); idx < dgStudies.Items.Count; idx++)
                {
                    dgStudies.SelectedItems.Add(dgStudies.Items[idx]);
                }
            }
            // down
            else if (e.Key == Key.Down && Keyboard.Modifiers == ModifierKeys.None)
            {
                SetStudiesIndex(dgStudies.SelectedIndex + 1);
            }
            // up
            else if (e.Key == Key.Up && Keyboard.Modifiers == ModifierKeys.None)
            {
                SetStudiesIndex(dgStudies.SelectedIndex - 1);
            }
            // select all
            else if (e.Key == Key.A && Keyboard.Modifiers == ModifierKeys.Control)
            {
                foreach (var item in dgStudies.Items)
                {
                    dgStudies.SelectedItems.Add(item);
                }
            }
            else
            {
                // Keys not handled here go to the base handler, and the early return leaves
                // Handled unset so normal routing continues.
                base.OnPreviewKeyDown(e);
                return;
            }

            e.Handled = true;
        }

        /// <summary>
        /// Clamps the index into 0..Count-1 before selecting and scrolling. For example, with 5
        /// rows, -1 becomes 0 and 7 becomes 4. With an empty grid the clamp yields -1 and nothing
        /// is selected.
        /// </summary>
        void SetStudiesIndex(int SelectedIndex)
        {
            if (SelectedIndex < 0)
            {
                SelectedIndex = 0;
            }

            if (SelectedIndex >= dgStudies.Items.Count)
            {
                SelectedIndex = dgStudies.Items.Count - 1;
            }

            if (SelectedIndex >= 0)
            {
                dgStudies.SelectedIndex = SelectedIndex;
                dgStudies.ScrollIntoView(dgStudies.SelectedItem);
            }
        }

        /// <summary>
        /// The view filter installed by Init; it currently passes every record, so a refresh from
        /// tbFilter only re-applies the sort.
        /// </summary>
        public bool FilterStudies(object o)
        {
            return true;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            dgStudies.Focus();
            SetStudiesIndex(0);
        }

        private void tbFilter_TextChanged(object sender, TextChangedEventArgs e)
        {
            ViewModel.StudyRecsView.Refresh();
            SetStudiesIndex(0);
        }

        CFilerIndexRec GetSelectedItem()
        {
            return dgStudies.SelectedItem as CFilerIndexRec;
        }

        IList<object> GetSelectedItems()
        {
            // DataGrid.SelectedItems is typed as IList, so the cast yields null if it is not an
            // IList<object>, and callers treat null as an empty selection.
            return dgStudies.SelectedItems as IList<object>;
        }

        int GetSelectedItemsCount()
        {
            var list = GetSelectedItems();
            return list != null ? list.Count() : 0;
        }

        /// <summary>
        /// Reads the full study for the single selected record. Errors are shown to the user here,
        /// so callers only need a null check. A study with read errors is still returned after the
        /// warning.
        /// </summary>
        CStudy GetStudyFromSelectedItem()
        {
            CStudy study = null;

            var rec = GetSelectedItem();
            if (rec != null)
            {
                study = CFiler.StudyRead(CGlobalsLORSADEX.DirLORSADEX, rec);
                if (study == null)
                {
                    MessageBox.Show("Error: Missing file\nTry rebuilding the index.", "Error");
                }
                else if (study.CountFileReadErrors > 0)
                {
                    MessageBox.Show("Error: Corrupt file\nSome data was lost.", "Error");
                }
            }

            return study;
        }

        private void CommandBinding_CanExecuteSelectedItem(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enables commands that act on exactly one study, such as load, clone and print.
            e.CanExecute = GetSelectedItemsCount() == 1;
            e.Handled = true;
        }

        private void CommandBinding_CanExecuteSelectedItems(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enables commands that work on a multi-row selection, such as delete, export and
            // send.
            e.CanExecute = GetSelectedItemsCount() > 0;
            e.Handled = true;
        }

        private void CommandBinding_CanExecuteTrue(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        private void CommandBinding_ExecutedStudyLoad(object sender, ExecutedRoutedEventArgs e)
        {
                e.Handled = true;
            StudyLoad();
        }

        /// <summary>
        /// On success, DialogResult closes the modal dialog and the caller reads ViewModel.Study.
        /// On failure, the dialog stays open after the error box.
        /// </summary>
        void StudyLoad()
        {
            ViewModel.Study = GetStudyFromSelectedItem();
            if (ViewModel.Study != null)
            {
                DialogResult = true;
            }
        }

        private void CommandBinding_ExecutedStudyClone(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            var study = GetStudyFromSelectedItem();
            if (study != null)
            {

                // The clone is a new study of the same type with the patient carried over, so the
                // user can start a fresh exam for that patient.
                ViewModel.Study = new CStudy(study.StudyRec.StudyType);
                ViewModel.Study.Patient = study.Patient;

                // TimeSpan.Days truncates toward zero, so this holds for any gap under 24 hours,
                // not only the same calendar date. For example, 23:00 one day and 08:00 the next
                // differ by 9 hours, giving Days 0.
                if ((ViewModel.Study.StudyRec.StudyDateTimeCreated - study.StudyRec.StudyDateTimeCreated).Days == 0) // if same day
                {
                    ViewModel.Study.Clinic = study.Clinic;
                    ViewModel.Study.History = study.History;
                }
                   
                DialogResult = true;
            }
        }

        private void CommandBinding_ExecutedStudyPrint(object sender, ExecutedRoutedEventArgs e)
        {
            var study = GetStudyFromSelectedItem();
            CReport.Print(this, study);

            e.Handled = true;
        }

        private void CommandBinding_ExecutedStudyDelete(object sender, ExecutedRoutedEventArgs e)
        {
            var items = GetSelectedItems();
            if (items != null && items.Count() > 0)
            {
                string Str = items.Count() > 1 ? "Studies" : "Study";
                if (MessageBox.Show(string.Format("Do you wish to permanently delete the selected {0}?", Str), string.Format("Delete {0}", Str), MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    // The old row position is kept so the selection can land near the same place
                    // after the grid shrinks. For example, deleting the last of 5 rows at index 4
                    // leaves 4 rows, and the clamp selects index 3.
                    int currentIndex = dgStudies.SelectedIndex;

                    // items is the grid's live selection. Each pass takes the first selected
                    // record and removes it from the selection, so the list shrinks and the loop
                    // ends, then deletes that record through the index.
                    while (items.Count() > 0)
                    {
                        var rec = items[0];
                        items.RemoveAt(0);

                        ViewModel.FilerIndex.DeleteStudy(rec as CFilerIndexRec);
                    }

                    SetStudiesIndex(currentIndex);
                }
            }

            e.Handled = true;
        }

        private void CommandBinding_ExecutedRebuildIndex(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                dlgRebuidIndex dlg = new dlgRebuidIndex();
                dlg.Init(Window.GetWindow(this), ViewModel.FilerIndex);
                dlg.ShowDialog();

                // The index is saved after the rebuild dialog closes, whatever that dialog
                // changed, and the selection returns to the newest study.
                ViewModel.FilerIndex.SaveIndex();
                SetStudiesIndex(0);
            }
            catch (Exception ex)
            {
                CLogger.Log.Error(ex);
            }
        }

        private void CommandBinding_ExecutedExport(object sender, ExecutedRoutedEventArgs e)
        {
            var items = GetSelectedItems();
            // Nothing happens on an empty selection or when the first item is not an index record.
            if (items == null || items.Count() <= 0 || !(items[0] is CFilerIndexRec))
            {
                return;
            }

            dlgExport dlg = new dlgExport();
            dlg.Init(this, dirExport, true, true);
            if (dlg.ShowDialog() != true)
            {
                return;
            }

            string dst = dlg.DstPath();
            if (string.IsNullOrWhiteSpace(dst))
            {
                return;
            }

            bool includePHI = dlg.IncludePHI();
            // Together with includePHI this picks one of three paths per study: a plain copy of
            // the stored file, a re-written study file, or a JSON file.
            bool format_json = dlg.ViewModel.IsCheckedJSON;

            int countFiles = 0;
            // The previous cursor is saved so both the success path and the catch path can put it
            // back before showing a message box.
            var cursor = Cursor;
            Cursor = Cursors.Wait;
            try
            {

                CBaseDir.VerifyPathExist(dst);
                foreach(var oStudy in GetSelectedItems())
                {
                    var study = oStudy as CFilerIndexRec;
                    if (study != null)
                    {
                        string src = System.IO.Path.Combine(CGlobalsLORSADEX.DirLORSADEX.DirArchives, study.PathRelative);
                        string fileName = Path.GetFileName(study.PathRelative);
                        string dstFullpath = Path.Combine(dst, fileName);

                        // Only a full-PHI export in the native format can copy the archived file
                        // byte for byte; every other case must read the study and change or
                        // convert it.
                        if (!format_json && includePHI)
                        {
                            File.Copy(src, dstFullpath, true);
                        }
                        else
                        {
                            var studyCur = CFiler.StudyRead(CGlobalsLORSADEX.DirLORSADEX, study);
                            if (!includePHI)
                            {
                                // Without PHI, patient and clinic are replaced with empty objects
                                // before any output is produced, so neither output format carries
                                // them.
                                studyCur.Patient = new CPatient();
                                studyCur.Clinic = new CClinic();
                            }

                            if (format_json)
                            {
                                string s = CFilerJson.ConvertToJson(studyCur);
                                if (!string.IsNullOrEmpty(s))
                                {
                                    // JSON files go into a JSON subfolder under the target, named
                                    // after the study file with a .json extension. For example,
                                    // <dst>/abc.xyz becomes <dst>/JSON/abc.json.
                                    dstFullpath = Path.Combine(dst, "JSON");
                                    CBaseDir.VerifyPathExist(dstFullpath);

                                    dstFullpath = Path.Combine(dstFullpath, fileName);
                                    dstFullpath = Path.ChangeExtension(dstFullpath, "json");
                                    File.WriteAllText(dstFullpath, s);
                                }
                            }
                            else
                            {
                                // The report document is generated before the study is written, so
                                // the exported file carries its report for the changed study.
                                CReport.GenerateFixedDocument(studyCur, true);
                                CFiler.StudyWriteAbsolute(studyCur, CGlobalsLORSADEX.DirLORSADEX, true, dstFullpath);
                            }
                        }


                        // Counted even when JSON conversion returned an empty string and no file
                        // was written.
                        countFiles++;
                    }
                }

                Cursor = cursor;
                MessageBox.Show(string.Format("{0} files were copied", countFiles), "Export", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                CLogger.Log.Error(ex);
                Cursor = cursor;
                MessageBox.Show(
                    string.Format("Not all files were exported.\n{0} of {1} files were copied\n\nError: {2}",
                       countFiles,
                       items.Count,
                       ex.Message),
                     "Export", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void CommandBinding_ExecutedImport(object sender, ExecutedRoutedEventArgs e)
        {
            int countFiles = 0;
            var cursor = Cursor;
            Cursor = Cursors.Wait;
            try
            {
                string EmsgDrives = "";

                foreach (DriveInfo drive in DriveInfo.GetDrives())
                {
                    int countSubFiles = 0;
                    // Each drive root is probed for the shared export folder. Drives without it
                    // add nothing to the report.
                    string zipPath = drive.RootDirectory.ToString();
                    zipPath = Path.Combine(zipPath, dirExport);
                    if (Directory.Exists(zipPath))
                    {
                        countSubFiles = ViewModel.FilerIndex.WalkImport(zipPath);
                        countFiles += countSubFiles;
                        // Builds one line per drive that held the folder, for example
                        // "<root>LORSADEX_export: 3", followed by the total.
                        EmsgDrives += string.Format("{0}: {1}\n", zipPath, countSubFiles);
                    }
                }


                Cursor = cursor;
                 EmsgDrives += string.Format("\n{0} files were copied", countFiles);
                MessageBox.Show(EmsgDrives, "Import", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                CLogger.Log.Error(ex);
                Cursor = cursor;
                MessageBox.Show(
                    string.Format("Not all files were Imported.\n{0} files were copied\n\nError: {1}",
                       countFiles,
                       ex.Message),
                    "Import", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void CommandBinding_ExecutedSendToVIKI(object sender, ExecutedRoutedEventArgs e)
        {
            var cursor = Cursor;
            Cursor = Cursors.Wait;
            try
            {
                // A unique folder name is used for the zip entries, so the archive's contents sit
                // under one distinct directory.
                string dirZip = CViki.CreateUniqueName("Data");
                string pathZip = Path.Combine(CGlobalsLORSADEX.DirLORSADEX.DirTmp, "Data.zip");
                // Any zip left in the temp folder from an earlier run is removed so the new
                // archive starts fresh.
                if (File.Exists(pathZip))
                {
                    File.Delete(pathZip);
                }

                using (var zip = new Ionic.Zip.ZipFile())
                {
                    foreach (var oStudy in GetSelectedItems())
                    {
                        var study = oStudy as CFilerIndexRec;
                        if (study != null)
                        {
                            string pathFull = Path.Combine(CGlobalsLORSADEX.DirLORSADEX.DirArchives, study.PathRelative);
                            // Each selected study's archived file is added under the unique folder
                            // inside the zip.
                            zip.AddFile(pathFull, dirZip);
                        }
                    }

                    CViki.ZipSave(zip, pathZip);
                }

                // The attachment is disposed at the end of its using block, releasing its hold on
                // the zip file before the file is deleted below.
                using (var attch = new System.Net.Mail.Attachment(pathZip))
                {
                    CViki.SendToVIKI(this, "Send Study to VIKI", "data", attch);
                }

                if (File.Exists(pathZip))
                {
                    File.Delete(pathZip);
                }

                Cursor = cursor;
            }
            catch (Exception ex)
            {
                CLogger.Log.Error(ex);
                Cursor = cursor;
                MessageBox.Show(string.Format("Error: {0}", ex.Message), "Send Study to VIKI (Tech Supporrt)", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }


        private void dgStudies_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A load happens only when the element under the mouse sits directly in a
            // DataGridCell, so double-clicks on headers or scrollbars do not open a study.
            FrameworkElement fe = e.MouseDevice.DirectlyOver as FrameworkElement;
            if (fe != null)
            {
                if (fe.Parent is DataGridCell)
                {
                    StudyLoad();
                }
            }
        }

        private void dgStudies_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void expPreview_Expanded(object sender, RoutedEventArgs e)
        {
            // When expanded, the grid and preview split the width evenly.
            dgStudies_ColumnDefinition.Width   = new GridLength(1, GridUnitType.Star);
            expPreview_ColumnDefinition.Width  = new GridLength(1, GridUnitType.Star);

            // The preview is loaded here only if it was cleared while collapsed, which
            // SelectedItemStudy does when a selection changes with the expander closed.
            if (ViewModel.DocumentPaginatorSource == null && ViewModel.SelectedItemStudy != null)
            {
                ViewModel.SetDocument_SelectedItemStudy();
            }
        }

        private void expPreview_Collapsed(object sender, RoutedEventArgs e)
        {
            dgStudies_ColumnDefinition.Width   = new GridLength(1, GridUnitType.Star);
            // Auto shrinks the preview column to the expander's header, and the star column gives
            // the rest to the grid.
            expPreview_ColumnDefinition.Width  = new GridLength(1, GridUnitType.Auto);
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {

        }
    }

    /// <summary>
    /// State behind dlgOpen: the chosen study, the index and its records, and the preview document
    /// bound to the viewer.
    /// </summary>
    public class dlgOpenVM : CNotifyPropertyChanged
    {
        #region Properties

        /// <summary>
        /// Set by load or clone just before DialogResult closes the dialog. The caller reads it
        /// afterwards.
        /// </summary>
        public CStudy Study
        {
            get;
            set;
        }

        public CFilerIndex FilerIndex
        {
            get
            {
                // Resolved on every access through null-conditional steps, so it yields null
                // instead of throwing if the controller or model is not set.
                return App.Controller?.Model?.FilerIndex;
            }
        }

        public ObservableCollection<CFilerIndexRec> StudyRecs
        {
            get
            {
                return FilerIndex?.StudyRecs;
            }
        }
        public ICollectionView StudyRecsView
        {
            get
            {
                // GetDefaultView returns the same view object for the same collection, so the
                // filter and sort that Init sets on it persist across calls.
                return CollectionViewSource.GetDefaultView(StudyRecs);
            }
        }

        string nameLast;
        public string NameLast
        {
            get
            {
                return nameLast;
            }
            set
            {
                SetProperty(ref nameLast, value);
            }
        }

        string nameFirst;
        public string NameFirst
        {
            get
            {
                return nameFirst;
            }
            set
            {
                SetProperty(ref nameFirst, value);
            }
        }

        System.Windows.Documents.IDocumentPaginatorSource documentPaginatorSource;
        public System.Windows.Documents.IDocumentPaginatorSource DocumentPaginatorSource
        {
            get
            {
                return documentPaginatorSource;
            }
            private set
            {
                SetProperty(ref documentPaginatorSource, value);
            }
        }
        /// <summary>
        /// The three overloads chain from study to XPS document to paginator source. A null at any
        /// stage passes through and clears the preview.
        /// </summary>
        public void SetDocument(CStudy study)
        {
            var doc = study == null ? null : CReport.GetLatestDocumentPaginatorSource(study);
            SetDocument(doc);
        }

        public void SetDocument(System.Windows.Xps.Packaging.XpsDocument doc)
        {
            var source = doc == null ? null : doc.GetFixedDocumentSequence();
            SetDocument(source);
        }

        public void SetDocument(System.Windows.Documents.IDocumentPaginatorSource doc)
        {
            DocumentPaginatorSource = doc;
        }

        /// <summary>
        /// If the study cannot be read, the current preview is left as it is.
        /// </summary>
        public void SetDocument_SelectedItemStudy()
        {
            var study = CFiler.StudyRead(CGlobalsLORSADEX.DirLORSADEX, SelectedItemStudy);
            if (study != null)
            {
                SetDocument(study);
            }
        }

        bool expPreviewIsExpanded;
        public bool ExpPreviewIsExpanded
        {
            get
            {
                return expPreviewIsExpanded;
            }
            set
            {
                SetProperty(ref expPreviewIsExpanded, value);
            }
        }
        
        CFilerIndexRec selectedItemStudy;
        public CFilerIndexRec SelectedItemStudy
        {
            get
            {
                return selectedItemStudy;
            }
            // The preview follows the selection only while the expander is open. Otherwise it is
            // cleared, so that expPreview_Expanded sees a null document and loads the current
            // selection.
            set
            {
                SetProperty(ref selectedItemStudy, value);
                if (ExpPreviewIsExpanded)
                {
                    SetDocument_SelectedItemStudy();
                }
                else
                {
                    DocumentPaginatorSource = null;
                }
            }
        }

        #endregion
    }
}
