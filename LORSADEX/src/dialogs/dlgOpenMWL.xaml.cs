/*
 * Opens a study from a DICOM modality worklist. The dialog queries the worklist server and shows
 * the records in a sorted grid, filtered by text boxes and a stored study-type list. The chosen
 * record is turned into a new CStudy, returned through ViewModel.Study. Init must be called before
 * the window is shown, because it creates the view model, and assigning Server builds the query
 * parameters every query uses. The query runs when the window loads, on refresh, and after the
 * filter dialog is accepted; if the server raises a DicomException, records cached in JSON when
 * the dialog last closed are shown instead.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using drabetia.share.dicom;
using drabetia.share.utils;
using lorsadex.data.common;
using lorsadex.data.study;
using lorsadex.helpers;


namespace lorsadex.dialogs
{
    public partial class dlgOpenMWL : Window
    {
        public dlgOpenMWL()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Stored as the DataContext, so the XAML bindings and this code share one view model; it
        /// is null until Init runs.
        /// </summary>
        public dlgOpenMWLVM ViewModel
        {
            get { return this.DataContext as dlgOpenMWLVM; }
            set { this.DataContext = value; }
        }
        public void Init(CServerDicomMwl Server)
        {
            // DataBinding
            this.ViewModel = new dlgOpenMWLVM();
            // The sticky filter expander opens when a study-type filter is active, so the user can
            // see why records are hidden.
            if (this.ViewModel.ConfigDicomMwl.FilterStudyTypeList.Count > 0)
                this.expFilterSticky.IsExpanded = true;
            // Server is set last because its setter replaces QueryParams, which TestMWL needs.
            this.ViewModel.Server = Server;
        }
        /// <summary>
        /// Because this runs at window level in the preview pass, these four keys move the grid
        /// selection even while a filter box has focus, and they never reach the focused control.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Home:
                    SetStudiesIndex(0); break;
                case Key.End:
                    // Count is one past the last row; SetStudiesIndex clamps it to the last row.
                    SetStudiesIndex(this.dgStudies.Items.Count); break;
                case Key.Down:
                    SetStudiesIndex(this.dgStudies.SelectedIndex + 1); break;
                case Key.Up:
                    SetStudiesIndex(this.dgStudies.SelectedIndex - 1); break;
                default:
                    base.OnPreviewKeyDown(e);
                    return;
            }
            e.Handled = true;
        }
        /// <summary>
        /// With 10 rows, 12 becomes 9 and -1 becomes 0; an empty grid gives -1, and the selection
        /// is left unchanged.
        /// </summary>
        private void SetStudiesIndex(int SelectedIndex)
        {
            //range check the index
            if (SelectedIndex < 0)
                SelectedIndex = 0;
            if (SelectedIndex >= this.dgStudies.Items.Count)
                SelectedIndex = this.dgStudies.Items.Count - 1;
            if (SelectedIndex >= 0)
            {
                this.dgStudies.SelectedIndex = SelectedIndex;
                this.dgStudies.ScrollIntoView(this.dgStudies.SelectedItem);
            }
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            SetFocus();
        }
        private void SetFocus()
        {
            // Loading the window runs the first worklist query.
            TestMWL();
        }

        private void tbFilter_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Refreshing the view runs FilterStudies again with the current filter values; the
            // selection then moves to the first visible row.
            this.ViewModel?.StudyRecsView?.Refresh();
            SetStudiesIndex(0);
        }
        private System.Collections.Generic.IList<object>? GetSelectedItems()
        {
            // Returns null when the grid's selection collection doesn't implement the generic
            // list, and GetSelectedItemsCount treats that as zero.
            return this.dgStudies.SelectedItems as System.Collections.Generic.IList<object>;
        }
        private int GetSelectedItemsCount()
        {
            var SelectedItems = GetSelectedItems();
            return SelectedItems == null ? 0 : SelectedItems.Count();
        }
        private CStudy? GetStudyFromSelectedItem()
        {
            CStudy? study = null;
            var s = dgStudies.SelectedItem as MWLRec;
            if (s != null)
            {
                // The study type is guessed from the scheduled procedure description, with Regular
                // as the fallback, and offered to the user through dlgStudyType; an Undefined
                // answer means no study is built and null is returned.
                var studyType = CStudy.GetStudyTypeFromStudyName(s.ScheduledProcedureStepDescription);
                studyType = dlgStudyType.NewStudyType(this, studyType == eStudyType.Undefined ? eStudyType.Regular : studyType);
                if (studyType != eStudyType.Undefined)
                {
                    study = new CStudy(studyType);
                    // Keeping the worklist StudyInstanceUID ties the new study to the scheduled
                    // record.
                    study.StudyRec.StudyInstanceUID = s.StudyInstanceUID;

                    study.Patient.PatientNameLast = s.PatientNameLast;
                    study.Patient.PatientNameFirst = s.PatientNameFirst;
                    study.Patient.PatientNameMiddle = s.PatientNameMiddle;
                    study.Patient.PatientID = s.PatientID;
                    study.Patient.PatientDOB = s.PatientDOB;
                    study.Patient.PatientGender = s.PatientSex;

                    study.Clinic.PatientStudyID = s.AccessionNumber;
                    study.Clinic.ReferredBy1 = s.ReferringPhysiciansName;
                    study.Clinic.StudyDescription = s.StudyDescription;
                }
            }
            return study;
        }

        private void CommandBinding_CanExecuteSelectedItem(object sender, CanExecuteRoutedEventArgs e)
        {
            // Load is enabled only when exactly one row is selected.
            e.CanExecute = GetSelectedItemsCount() == 1;
            e.Handled = true;
        }
        private void CommandBinding_CanExecuteTrue(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }
        private void CommandBinding_ExecutedStudyLoad(object sender, ExecutedRoutedEventArgs e)
        {
            // This is also called from a double-click with null arguments, so it must not use e.
            // The dialog closes only when a study was built; otherwise it stays open.
            ViewModel.Study = GetStudyFromSelectedItem();
            if (ViewModel.Study != null)
            {
                ViewModel.Study.StudyRec.StudyCreatedFromMWL = true;
                this.DialogResult = true;
            }
        }
        private void CommandBinding_ExecutedFilter(object sender, ExecutedRoutedEventArgs e)
        {
            var dlg = new dicom.dlgFiltersMWL();
            // ViewModel.QueryParams is replaced only when the filter dialog returns true, and the
            // worklist is then queried again with the new parameters.
            dlg.Init(this, new MWLQueryParameters(ViewModel.QueryParams));
            if (dlg.ShowDialog() == true)
            {
                ViewModel.QueryParams = dlg.QueryParams;
                TestMWL();
            }
        }

        private void TestMWL()
        {
            // Without a server there is nothing to query, and the current records stay as they
            // are.
            if (ViewModel.Server == null)
                return;
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            try
            {
                // Assigning StudyRecs through its setter attaches the filter and the sort to the
                // new collection's view.
                ViewModel.StudyRecs = dicom.CDicomHelpers.GetMWL(ViewModel.Server, ViewModel.QueryParams);
                SetStudiesIndex(0);
            }
            catch (DicomException ex)
            {
                CLogger.Log.Error(ex.Message);
                System.Windows.MessageBox.Show(ex.Message, "Error in MWL - Using cached records", MessageBoxButton.OK, MessageBoxImage.Error);
                // The cache is loaded only when no records are shown yet; after a failed refresh,
                // the records from the last successful query remain.
                if (ViewModel.StudyRecs == null)
                {//get the cached file
                    ViewModel.StudyRecs = Zippy.LoadObjectUsingJson<System.Collections.ObjectModel.ObservableCollection<MWLRec>>(CGlobalsLORSADEX.DirLORSADEX.PathMwlCache, "MWL cache");
                }
            }
            Mouse.OverrideCursor = null;
        }

        private void CommandBinding_ExecutedRefresh(object sender, ExecutedRoutedEventArgs e)
        {
            TestMWL();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Only a non-empty list is saved, so a query with no results doesn't overwrite the
            // cache used when the server fails.
            if (ViewModel.StudyRecs != null && ViewModel.StudyRecs.Count > 0)
            {
                Zippy.SaveObjectUsingJson(CGlobalsLORSADEX.DirLORSADEX.PathMwlCache, ViewModel.StudyRecs);
            }
        }

        private void dgStudies_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Only a double-click on a cell's content loads the study; clicks on headers, scroll
            // bars or empty space are ignored.
            if (e.MouseDevice.DirectlyOver is FrameworkElement uiElement &&
                uiElement.Parent is DataGridCell)
            {
                CommandBinding_ExecutedStudyLoad(sender, null);
            }
        }

        private void ListBox_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Delete:
                    e.Handled = true;
                    CListBox.ListBox_Delete_SelectedIndex(sender as ListBox);
                    // Reapplies the grid filter after the entry is removed; the handler doesn't
                    // use the null arguments.
                    tbFilter_TextChanged(null, null);
                    break;
                default:
                    break;
            }
        }
        private void EditList(ObservableCollection<string> editList)
        {
            var DlgEdit = new dlgEditList();
            DlgEdit.Init(this, editList);
            DlgEdit.ShowDialog();
            tbFilter_TextChanged(null, null);
        }

        private void EditStudyType_Click(object sender, RoutedEventArgs e)
        {
            EditList(ViewModel.ConfigDicomMwl.FilterStudyTypeList);
            // The edited study-type list is saved to the configuration at once; EditList has
            // already reapplied the grid filter.
            ViewModel.ConfigDicomMwl.Save(CGlobalsLORSADEX.DirLORSADEX);
        }
    }
    /// <summary>
    /// View Model
    /// </summary>
    public class dlgOpenMWLVM : CNotifyPropertyChanged
    {
        private ObservableCollection<MWLRec> _StudyRecs;
        public CStudy? Study { get; set; }
        public ObservableCollection<MWLRec> StudyRecs
        {
            get { return _StudyRecs; }
            // The filter and the last-name sort belong to the default view of one collection, so
            // they must be attached again whenever a new collection is assigned; the property
            // change then tells the grid to rebind.
            set
            {
                _StudyRecs = value;
                if (_StudyRecs != null)
                {
                    var itemsView = this.StudyRecsView;
                    if (itemsView != null && itemsView.CanSort)
                    {
                        itemsView.Filter = FilterStudies;
                        itemsView.SortDescriptions.Clear();
                        itemsView.SortDescriptions.Add(new SortDescription("PatientNameLast", ListSortDirection.Ascending));
                    }
                }
                OnPropertyChanged("StudyRecs");
            }
        }
        /// <summary>
        /// A record stays visible only if it passes every active filter. Each non-blank text filter
        /// is a case-insensitive substring test, and a record with a blank value in that field is
        /// hidden; for example, FilterLast "smi" keeps "Smith". When the study-type list has
        /// entries, the procedure description must contain at least one of them: with
        /// {"echo","stress"}, "Stress Test" passes and "MRI" doesn't. Objects that aren't MWLRec
        /// always pass.
        /// </summary>
        public bool FilterStudies(object o)
        {
            MWLRec? s = o as MWLRec;
            if (s == null)
                return true;
            if (!string.IsNullOrWhiteSpace(FilterLast))
            {
                if (string.IsNullOrWhiteSpace(s.PatientNameLast) || !s.PatientNameLast.ToLower().Contains(FilterLast.ToLower()))
                    return false;
            }
            if (!string.IsNullOrWhiteSpace(FilterFirst))
            {
                if (string.IsNullOrWhiteSpace(s.PatientNameFirst) || !s.PatientNameFirst.ToLower().Contains(FilterFirst.ToLower()))
                    return false;
            }
            if (!string.IsNullOrWhiteSpace(FilterStudyID))
            {
                if (string.IsNullOrWhiteSpace(s.AccessionNumber) || !s.AccessionNumber.ToLower().Contains(FilterStudyID.ToLower()))
                    return false;
            }
            if (!string.IsNullOrWhiteSpace(FilterPatientID))
            {
                if (string.IsNullOrWhiteSpace(s.PatientID) || !s.PatientID.ToLower().Contains(FilterPatientID.ToLower()))
                    return false;
            }
            if (this.ConfigDicomMwl.FilterStudyTypeList.Count > 0)
            {
                if (string.IsNullOrWhiteSpace(s.ScheduledProcedureStepDescription))
                    return false;

                var bContains = false;
                foreach (string s1 in this.ConfigDicomMwl.FilterStudyTypeList)
                {
                    if (s.ScheduledProcedureStepDescription.ToLower().Contains(s1.ToLower()))
                    {
                        bContains = true;
                        break;
                    }
                }
                if (!bContains)
                    return false;
            }
            return true;
        }
        public ICollectionView? StudyRecsView
        {
            get
            {
                // GetDefaultView returns the same view for the same collection, so the filter set
                // in StudyRecs and the refresh in the dialog act on one view.
                return this.StudyRecs == null ? null : CollectionViewSource.GetDefaultView(this.StudyRecs);
            }
        }
        public CServerDicomMwl? Server
        {
            get { return _Server; }
            set
            {
                _Server = value;
                // Each new server gets fresh query parameters built from it, which discards any
                // parameters set in the filter dialog.
                QueryParams = new MWLQueryParameters(Server);
            }
        }
        private CServerDicomMwl? _Server;
        public MWLQueryParameters QueryParams { get; set; }

        private string? filterLast;
        private string? filterFirst;
        private string? filterStudyID;
        private string? filterPatientID;

        /// <summary>
        /// The filter properties only store their value and notify; the grid is filtered again when
        /// tbFilter_TextChanged refreshes the view.
        /// </summary>
        public string? FilterLast
        {
            get
            {
                return filterLast;
            }

            set
            {
                SetProperty(ref filterLast, value);
            }
        }
        public string? FilterFirst
        {
            get
            {
                return filterFirst;
            }

            set
            {
                SetProperty(ref filterFirst, value);
            }
        }
        public string? FilterStudyID
        {
            get
            {
                return filterStudyID;
            }
            set
            {
                SetProperty(ref filterStudyID, value);
            }
        }
        public string? FilterPatientID
        {
            get
            {
                return filterPatientID;
            }

            set
            {
                SetProperty(ref filterPatientID, value);
            }
        }
        public lorsadex.data.config.CConfigDicomMwl? ConfigDicomMwl
        {
            // Read from the global settings on every access; it is null when no settings are
            // loaded.
            get { return CGlobalsLORSADEX.ConfigSettings?.ConfigDicomMwl; }
        }
    }
}
