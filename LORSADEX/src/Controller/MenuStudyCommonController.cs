/*
 * Handles the study menu. It assigns delegates to the study view model's commands and turns each
 * choice into either a navigation to a test view or a dialog that edits the open study. Each
 * action first records the invoking command in the primary controller's LastCommand, and the
 * navigations then set the active view data to a test type. Only the four index and complete
 * buttons have enable rules, all delegated to the primary controller's OnCanExecuteTest, and
 * RaiseCanExecuteChanged re-queries just those four. doPatient is public because the main menu
 * calls it right after creating a study.
 */
using System;
using System.Windows;

using drabetia.share.utils;

using lorsadex.data.study;
using lorsadex.dialogs;
using lorsadex.Model;
using lorsadex.ViewModel;


namespace lorsadex.Controller
{
    public class MenuStudyCommonController : BaseController
    {
        /// <summary>
        /// The actions read their command from this view model, so with no view model hooked they
        /// throw and end in their error message.
        /// </summary>
        private MenuStudyCommonVM vm;

        public MenuStudyCommonController(PrimaryController Controller) : base(Controller) { }

        //Hook / Unhook

        public void HookCommands(MenuStudyCommonVM vm)
        {
            this.vm = vm;
            if (vm == null) return;

            // Study type, patient, history, impressions and photos get no can-execute delegate
            // here.
            vm.cmdStudyType.OnExecute = doStudyType;
            vm.cmdPatient.OnExecute = doPatient;
            vm.cmdHistory.OnExecute = doHistory;
            vm.cmdImpressions.OnExecute = doImpressions;
            vm.cmdPhotos.OnExecute = doPhotos;

            vm.cmd_lABI.OnExecute = do_lABI;
            vm.cmd_lABI.OnCanExecute = OnCanExecute_lABI;
            vm.cmd_uWBI.OnExecute = do_uWBI;
            vm.cmd_uWBI.OnCanExecute = OnCanExecute_uWBI;

            vm.cmd_lComplete.OnExecute = do_lComplete;
            vm.cmd_lComplete.OnCanExecute = OnCanExecute_lComplete;
            vm.cmd_uComplete.OnExecute = do_uComplete;
            vm.cmd_uComplete.OnCanExecute = OnCanExecute_uComplete;
        }
        public void UnhookCommands()
        {
            vm = null;
        }

        public void RaiseCanExecuteChanged()
        {
            if (vm != null)
            {
                vm.cmd_lABI.RaiseCanExecuteChanged();
                vm.cmd_uWBI.RaiseCanExecuteChanged();
                vm.cmd_lComplete.RaiseCanExecuteChanged();
                vm.cmd_uComplete.RaiseCanExecuteChanged();
            }
        }

        //Commands

        private bool OnCanExecuteTest(eTestType testType)
        {
            // Lower index and complete map to X* test types and upper ones to U*; the availability
            // rule itself lives in the primary controller.
            return Controller.OnCanExecuteTest(testType);
        }


        private bool OnCanExecute_lABI(object obj)
        {
            return OnCanExecuteTest(eTestType.XBIconstant);
        }

        private bool OnCanExecute_uWBI(object obj)
        {
            return OnCanExecuteTest(eTestType.UBIconstant);
        }

        private bool OnCanExecute_lComplete(object obj)
        {
            return OnCanExecuteTest(eTestType.XComplete);
        }

        private bool OnCanExecute_uComplete(object obj)
        {
            return OnCanExecuteTest(eTestType.UComplete);
        }

        private void doStudyType(object param)
        {
            try
            {
                dlgStudyType dlg = new dlgStudyType();
                dlg.Owner = Owner;
                // The open study's type preselects the dialog, so with no study open this throws
                // and the catch reports the failure. The model's study type changes only when the
                // dialog returns OK.
                dlg.Init(Model.Study.StudyRec.StudyType);
                if (dlg.ShowDialog() == true)
                {
                    Model.SetStudyType(dlg.StudyType);
                }
            }
            catch (Exception ex)
            {
                CLogger.Log.Error(ex);
                NotifyError("Failed to set study type.");
            }
        }

        public void doPatient(object param)
        {
            try
            {
                // LastCommand is recorded before navigating, so it holds this command even if
                // SetActiveViewData throws.
                Controller.LastCommand = vm.cmdPatient;
                Controller.SetActiveViewData(eTestType.LorsadexPatient);
            }
            catch (Exception ex)
            {
                CLogger.Log.Error(ex);
                NotifyError("Failed to edit Patient.");
            }
        }

        private void doHistory(object param)
        {
            try
            {
                Controller.LastCommand = vm.cmdHistory;
                Controller.SetActiveViewData(eTestType.LorsadexHistory);
            }
            catch (Exception ex)
            {
                CLogger.Log.Error(ex);
                NotifyError("Failed to edit History.");
            }
        }

        private void doImpressions(object param)
        {
            try
            {
                // Impressions open a dialog instead of a view, but they still record LastCommand
                // like the navigations.
                Controller.LastCommand = vm.cmdImpressions;

                dlgNotes dlg = new dlgNotes();
                dlg.Owner = Owner;
                // The null-conditional reads let a study without summary notes open the dialog
                // with null text.
                string notesData = Model?.Study?.Summary?.Notes?.NoteData;
                dlg.Init(Model.Study, "Impressions", eNotesGroup.Summary, notesData);
                if (dlg.ShowDialog() == true)
                {
                    // On OK the edited text is converted and stored, the study is forced dirty and
                    // then saved, in that order; a cancelled dialog changes nothing.
                    Model.Study.Summary.Notes = CNotes.SetFlowDocument(dlg.ViewModel.NotesText);
                    Model.ForceStudyDirty();
                    Model.SaveStudy(false);
                }
            }
            catch (Exception ex)
            {
                CLogger.Log.Error(ex);
                NotifyError("Failed to edit Impressions.");
            }
        }

        private void doPhotos(object param)
        {
            try
            {
                Controller.LastCommand = vm.cmdPhotos;
                Controller.SetActiveViewData(eTestType.LorsadexPhotos);
            }
            catch (Exception ex)
            {
                CLogger.Log.Error(ex);
                NotifyError("Failed to edit Photos.");
            }
        }

        private void do_lABI(object param)
        {
            try
            {
                Controller.LastCommand = vm.cmd_lABI;
                Controller.SetActiveViewData(eTestType.XBIconstant);
            }
            catch (Exception ex)
            {
                CLogger.Log.Error(ex);
                NotifyError("Failed to navigate lABI.");
            }
        }

        private void do_uWBI(object param)
        {
            try
            {
                Controller.LastCommand = vm.cmd_uWBI;
                Controller.SetActiveViewData(eTestType.UBIconstant);
            }
            catch (Exception ex)
            {
                CLogger.Log.Error(ex);
                NotifyError("Failed to navigate uWBI.");
            }
        }
        private void do_lComplete(object param)
        {
            try
            {
                Controller.LastCommand = vm.cmd_lComplete;
                Controller.SetActiveViewData(eTestType.XComplete);
            }
            catch (Exception ex)
            {
                CLogger.Log.Error(ex);
                NotifyError("Failed to navigate lComplete.");
            }
        }

        private void do_uComplete(object param)
        {
            try
            {
                Controller.LastCommand = vm.cmd_uComplete;
                Controller.SetActiveViewData(eTestType.UComplete);
            }
            catch (Exception ex)
            {
                CLogger.Log.Error(ex);
                NotifyError("Failed to navigate uComplete.");
            }
        }

    }
}
