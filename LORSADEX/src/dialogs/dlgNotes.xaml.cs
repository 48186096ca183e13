/*
 * Presents a notes editor for a study, with optional panes showing the study's latest report and a
 * second report for comparison. Init fills a dlgNotesVM, pushes its text into the notes control,
 * labels buttons with their commands' gesture text and decides whether template insertion is
 * available. Command handlers open the template, save, open-study and sign dialogs. The preview
 * and compare handlers resize grid rows and columns and load documents into the view model on
 * demand. The cancel button copies the edited text back to the view model before closing with a
 * true result.
 */
using Microsoft.Win32;
using lorsadex.commands;
using lorsadex.controls;
using lorsadex.data;
using lorsadex.data.common;
using lorsadex.data.config;
using lorsadex.data.study;
using lorsadex.ViewModel;
using lorsadex.report;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using System;

namespace lorsadex.dialogs {
    public partial class dlgNotes : Window {
        /// <summary>
        /// Shared sizes assigned to grid rows and columns as the preview and compare panes open and
        /// close. Star fills the remaining space and auto sizes to content.
        /// </summary>
        private readonly GridLength rowDevStar = new GridLength(1, GridUnitType.Star);
        private readonly GridLength rowDevAuto = new GridLength(1, GridUnitType.Auto);
        private readonly GridLength rowDev100 = new GridLength(100, GridUnitType.Pixel);

        public dlgNotes() {
            InitializeComponent();
        }

        public dlgNotesVM ViewModel { 
            get => DataContext as dlgNotesVM; 
            set => DataContext = value; 
        }

        /// <summary>
        /// Must run before the window is shown, because bindings, button labels and the template
        /// check all depend on the view model created here. NotesText is copied into ctlNotes here
        /// and copied back only in btnCancel_Click.
        /// </summary>
        internal void Init(CStudy Study, string NotesDescription, eNotesGroup NotesGroup, string NotesText) {
            ViewModel = new dlgNotesVM();
            ViewModel.Study = Study;
            ViewModel.NotesDescription = NotesDescription;
            ViewModel.NotesGroup = NotesGroup;
            ViewModel.NotesText = NotesText;

            // projection of CNotes (DB level) to underlying text
            ctlNotes.NotesText = ViewModel.NotesText;

            // The preview pane starts collapsed, so the first preview command takes the branch
            // that shows it.
            viewCompareStudy.Visibility = Visibility.Collapsed;

            // setup title of buttons
            SetButtonInputGester (btnInsert, cmdView.Notes, "Insert Template");
            SetButtonInputGester (btnSave, cmdView.SaveFile, "Save Text As Template");
            SetButtonInputGester (btnPreview, cmdView.PreviewStudy, "Preview Study");
            SetButtonInputGester (btnCompare, cmdView.CompareStudy, "Compare Study");
            SetButtonInputGester (btnSign, cmdView.SignStudy, "Sign Study");
            SetCanExecuteInsertFile();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e) {
            ctlNotes.Focus();
        }

        // create button text from input gesture of command, then concatenate with subsequent text.
        private void SetButtonInputGester(System.Windows.Controls.Primitives.ButtonBase btn, RoutedUICommand cmd, string content) {
            string inputGestureText = ctlButtonCommand.ExtractInputGester(cmd);
            btn.Content = string.Format("{0} {1}", inputGestureText, content);
        }

        // attached to the command bindings that are always enabled
        private void CommandBinding_CanExecuteTrue(object sender, CanExecuteRoutedEventArgs e) {
            e.CanExecute = true;
            e.Handled = true;
        }

        private void SetCanExecuteInsertFile () {
            var templateNames = dlgNotesInsert.TemplateNames(ViewModel.NotesGroup.ToString());
            // Insertion is enabled only when at least one template exists for the notes group's
            // name. A null result counts as none.
            CanExecuteInsertFile = templateNames != null && templateNames.Count() > 0;
        }

        public bool CanExecuteInsertFile { get; private set; }
        private void CommandBinding_CanExecuteInsertFile(object sender, CanExecuteRoutedEventArgs e) {
            e.CanExecute = CanExecuteInsertFile;
            e.Handled = true;
        }

        /// <summary>
        /// Templates are checked again after the dialog, and focus returns to the editor whether or
        /// not a template was inserted.
        /// </summary>
        private void CommandBinding_ExecutedInsertFile(object sender, ExecutedRoutedEventArgs e) {
            dlgNotesInsert dlg = new dlgNotesInsert();
            dlg.Init(this, ViewModel.NotesGroup.ToString());
            if (dlg.ShowDialog() == true)
                ctlNotes.InsertFile(dlg.ViewModel.SubPath, dlg.ViewModel.FileName);

            SetCanExecuteInsertFile();
            ctlNotes.Focus();
        }

        private void CommandBinding_ExecutedSaveFile(object sender, ExecutedRoutedEventArgs e) {
            dlgNotesSave dlg = new dlgNotesSave();
            dlg.Owner = this;
            if (dlg.ShowDialog() == true) {
                // Templates are saved under the notes group's name, the same key
                // SetCanExecuteInsertFile looks up.
                ctlNotes.SaveFile(ViewModel.NotesGroup.ToString(), dlg.FileName);
                // Checking again means the first saved template enables Insert Template.
                SetCanExecuteInsertFile();
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e) {
            // Copying ctlNotes text back is what lets the caller read the edits, and this button
            // closes with a true result.
            ViewModel.NotesText = ctlNotes.NotesText;
            this.DialogResult = true;
        }

        // this exists to reduce the size of the preview so the user can see the non-preview windows, if necessary.
        // Because of the grid based design, this required a double toggle on the MaxHeight to shrink.
        private void CommandBinding_ExecutedPreviewStudy(object sender, ExecutedRoutedEventArgs e) {
            // Hiding the preview restores an auto row, lifts the notes height cap and
            // un-maximizes. Showing it gives the preview the star row, caps notes at 100 pixels
            // and maximizes.
            if (viewCompareStudy.IsVisible) {
                rowDefPreview.Height = rowDevAuto;
                rowDefNotes.MaxHeight = double.PositiveInfinity;
                viewCompareStudy.Visibility = Visibility.Collapsed;
                this.WindowState = WindowState.Normal;
            } else {
                rowDefPreview.Height = rowDevStar;
                rowDefNotes.MaxHeight = 100;
                viewCompareStudy.Visibility = Visibility.Visible;
                this.WindowState = WindowState.Maximized;

                // set document on entry only as user preference dictates
                if (ViewModel.DocumentPaginatorSource == null) {
                    ViewModel.SetDocument(ViewModel.Study);
                    // Two pages across while only the current report is shown. The compare handler
                    // switches between one and two.
                    docViewCurrent.FitToMaxPagesAcross(2);
                }
            }
        }

        // open a dialog to select a study (with a prompt to the patient's last name),
        // and put the study (actually final report) in the Compare Doc Viewer
        private void CommandBinding_ExecutedCompareStudy(object sender, ExecutedRoutedEventArgs e) {
            dlgOpen dlg = new dlgOpen();
            dlg.Init(this);
            // The first name is prefilled too. Study and its Patient must be non-null here.
            dlg.ViewModel.NameLast = ViewModel.Study.Patient.PatientNameLast;
            dlg.ViewModel.NameFirst = ViewModel.Study.Patient.PatientNameFirst;

            if (dlg.ShowDialog() == true) {
                // Accepting opens the compare column at star width, so the two viewers share the
                // width with one page across each.
                colDefCompare.Width = rowDevStar;
                docViewCompare.Visibility = Visibility.Visible;
                ViewModel.SetDocumentCompare(dlg.ViewModel.Study);
                docViewCurrent.FitToMaxPagesAcross(1);
                docViewCompare.FitToMaxPagesAcross(1);
            } else {
                // Declining collapses the compare column, clears its document and returns the
                // current viewer to two pages across.
                colDefCompare.Width = rowDevAuto;
                docViewCompare.Visibility = Visibility.Collapsed;
                ViewModel.SetDocumentCompare(null);
                docViewCurrent.FitToMaxPagesAcross(2);
            }
        }

        private void CommandBinding_ExecutedSignStudy(object sender, ExecutedRoutedEventArgs e) {
            dlgSign dlg = new dlgSign();
            dlg.Init(this, ViewModel.Study);
            // The sign dialog's result is not read, and nothing in this window changes afterward.
            dlg.ShowDialog();
        }
    }

    /// <summary>
    /// Holds the notes text and study for the dialog, plus the two documents its viewers bind to.
    /// Only the two document properties raise change notification, so the others are read when
    /// bindings first evaluate.
    /// </summary>
    public class dlgNotesVM : CNotifyPropertyChanged {

        public string NotesTitle { get => string.Format("Notes: {0}", NotesDescription); }
        public string NotesDescription { get; set; }
        internal eNotesGroup NotesGroup { get; set; }
        public string NotesText { get; set; }
        public CStudy Study { get; set; }

        private IDocumentPaginatorSource documentPaginatorSource;
        public IDocumentPaginatorSource DocumentPaginatorSource {
            get => documentPaginatorSource;
            private set => SetProperty(ref documentPaginatorSource, value); 
        }

        private IDocumentPaginatorSource documentPaginatorSourceCompare;
        public IDocumentPaginatorSource DocumentPaginatorSourceCompare {
            get => documentPaginatorSourceCompare;
            private set => SetProperty(ref documentPaginatorSourceCompare, value);
        }

        /// <summary>
        /// The overloads funnel into the IDocumentPaginatorSource version. A study resolves to its
        /// latest report and an XPS document to its fixed document sequence. A null in either
        /// clears the viewer.
        /// </summary>
        public void SetDocument(CStudy study) {
            var dps = study == null ? null : CReport.GetLatestDocumentPaginatorSource(study);
            SetDocument(dps);
        }

        public void SetDocument(XpsDocument doc) {
            var fds = doc == null ? null : doc.GetFixedDocumentSequence();
            SetDocument(fds);
        }

        public void SetDocument (IDocumentPaginatorSource doc) {
            DocumentPaginatorSource = doc;
        }

        /// <summary>
        /// Uses the same study lookup as SetDocument but targets the compare viewer, and null
        /// clears it.
        /// </summary>
        public void SetDocumentCompare(CStudy study) {
            var dps = study == null ? null : CReport.GetLatestDocumentPaginatorSource(study);
            DocumentPaginatorSourceCompare = dps;
        }
    }
}
