/*
 * Manages the data screen's active sub-view and its toolbar commands. HookCommands stores the
 * DataVM and binds the timer, help, setup, notes and exit handlers. SetActiveViewData switches
 * views: it hides the current sub-view's controller, builds or reuses the patient, history, photo
 * or shared test view for the requested type, and shows it with the DataVM's input bindings. The
 * built views are cached on the DataVM and dropped by ClearViews when the study or study type
 * changes, so the next switch rebuilds them. Each command handler logs and reports its own
 * exceptions instead of letting them escape.
 */
using drabetia.share.utils;
using lorsadex.data.common;
using lorsadex.data.study;
using lorsadex.dialogs;
using lorsadex.ViewModel;
using lorsadex.help;
using lorsadex.View;
using System;
using System.Windows.Controls;

namespace lorsadex.Controller
{
    public class DataController : BaseController
    {
        public DataController(PrimaryController Controller)
            : base(Controller)
        {
        }

        /// <summary>
        /// Null until HookCommands receives a non-null view model; the public methods check it
        /// before use.
        /// </summary>
        public DataVM vm { get; private set; }

        /// <summary>
        /// The view model is stored before the null check, so passing null also detaches this
        /// controller from its previous view model.
        /// </summary>
        public void HookCommands(DataVM vm)
        {
            this.vm = vm;
            if (vm == null)
                return;

            vm.TimerCommand.OnExecute = TimerCommand;
            vm.HelpCommand.OnExecute = HelpCommand;
            vm.SetupCommand.OnExecute = SetupCommand;
            vm.NotesCommand.OnExecute = NotesCommand;
            vm.ExitCommand.OnExecute = ExitCommand;
        }
        /// <summary>
        /// Drops every cached view so that the next SetActiveViewData rebuilds them for the new
        /// study or study type.
        /// </summary>
        public void RaiseStudy_OR_StudyTypeChanged()
        {
            if (vm != null)
                ClearViews();
        }

        private void ClearViews()
        {
            if (vm != null)
            {
                // Resetting to Modes means a later SetActiveViewData for the previously active
                // type is not skipped by its same-type check.
                vm.ActiveTestType = eTestType.Modes;
                vm.ActiveTestView = null;

                if (vm.DataPatientView != null)
                    vm.DataPatientView = null;

                if (vm.DataHistoryView != null)
                    vm.DataHistoryView = null;

                if (vm.DataPhotoView != null)
                    vm.DataPhotoView = null;

                // The shared test view also has its inner test views cleared before its reference
                // is dropped.
                if (vm.DataTestView != null)
                {
                    vm.DataTestView.ViewModel.ClearTestViews();
                    vm.DataTestView = null;
                }
            }
        }
        /// <summary>
        /// Defaults to the active view; returns null when there is no view or its DataContext is
        /// not a DataBaseVM.
        /// </summary>
        private DataBaseVM GetActiveTestView_VM(UserControl? userControl = null)
        {
            if (userControl == null && vm != null)
                userControl = vm.ActiveTestView;

            return userControl?.DataContext as DataBaseVM;
        }
        /// <summary>
        /// Reaches the controller through the view's DataBaseVM, so a view whose view model has no
        /// controller yields null.
        /// </summary>
        private DataBaseController GetActiveTestView_Controller(UserControl? userControl = null)
        {
            var vm = GetActiveTestView_VM(userControl);
            return vm?.DataBaseController;
        }
        /// <summary>
        /// Refreshes the active sub-view's command states first, then the five toolbar commands.
        /// </summary>
        public void RaiseCanExecuteChanged()
        {
            if (this.vm != null)
            {
                var vm = GetActiveTestView_Controller();
                vm?.RaiseCanExecuteChanged();

                this.vm.TimerCommand.RaiseCanExecuteChanged();
                this.vm.HelpCommand.RaiseCanExecuteChanged();
                this.vm.SetupCommand.RaiseCanExecuteChanged();
                this.vm.NotesCommand.RaiseCanExecuteChanged();
                this.vm.ExitCommand.RaiseCanExecuteChanged();
            }
        }
        /// <summary>
        /// Returns early when unhooked or when TestType is already active. Example: switching from
        /// History to Photo hides the history controller (removing bindings and saving its
        /// configuration), resets to Modes, then builds or reuses the photo view and shows it.
        /// Requesting Modes leaves ActiveTestView null because ViewFromTestType returns null for
        /// it.
        /// </summary>
        public void SetActiveViewData(eTestType TestType)
        {
            if (this.vm == null || this.vm.ActiveTestType == TestType)
                return;

            var vm = GetActiveTestView_Controller();
            if (vm != null)
                vm.Hide(this.vm.InputBindingsList);

            // Reset before building, so if no view comes back the screen is left on Modes with no
            // active view.
            this.vm.ActiveTestType = eTestType.Modes;
            this.vm.ActiveTestView = null;

            var newView = ViewFromTestType(TestType);
            vm = GetActiveTestView_Controller(newView);
            if (newView != null)
            {
                // ForceStudyDirty runs on every switch that produces a view, before that view is
                // shown.
                Model.ForceStudyDirty();
                this.vm.ActiveTestType = TestType;
                // Show runs before the view is made visible and set active; for history and photo
                // it is where the questions or photos are rebuilt.
                vm?.Show(this.vm.InputBindingsList);
                newView.Visibility = System.Windows.Visibility.Visible;
                this.vm.ActiveTestView = newView;
            }
            // Runs even when no view was produced, so the command states match the Modes fallback.
            RaiseCanExecuteChanged();
        }
        /// <summary>
        /// Returns null for Modes and when unhooked. Patient, History and Photo each get their own
        /// cached view; every other type reuses the single DataTestView, retargeted with
        /// SetTestView on each call.
        /// </summary>
        private UserControl? ViewFromTestType(eTestType TestType)
        {
            if (this.vm == null)
                return null;

            UserControl? vm = null;
            if (TestType == eTestType.Patient)
            {
                // Built once per cache lifetime: the view and view model are linked both ways, a
                // new controller is hooked to the view model, and a left menu shares the same view
                // model.
                if (this.vm.DataPatientView == null)
                {
                    var viewModel = new DataPatientVM(Controller);
                    var view = new DataPatientView();
                    view.ViewModel = viewModel;
                    viewModel.DataPatientView = view;
                    viewModel.DataPatientController = new DataPatientController(this.Controller);
                    viewModel.DataPatientController.HookCommands(view.ViewModel);

                    var menuView = new MenuDataCommonPatientView();
                    menuView.ViewModel = view.ViewModel;
                    viewModel.MenuLeftView = menuView;
                    this.vm.DataPatientView = view;
                }
                vm = this.vm.DataPatientView;
            }
            else if (TestType == eTestType.History)
            {
                // The history view is built the same way but gets no menu.
                if (this.vm.DataHistoryView == null)
                {
                    var viewModel = new DataHistoryVM(Controller);
                    var view = new DataHistoryView();
                    view.ViewModel = viewModel;
                    viewModel.DataHistoryView = view;
                    viewModel.DataHistoryController = new DataHistoryController(this.Controller);
                    viewModel.DataHistoryController.HookCommands(view.ViewModel);
                    this.vm.DataHistoryView = view;
                }
                vm = this.vm.DataHistoryView;
            }
            else if (TestType == eTestType.Photo)
            {
                if (this.vm.DataPhotoView == null)
                {
                    var viewModel = new DataPhotoVM(Controller);
                    var view = new DataPhotoView();
                    view.ViewModel = viewModel;
                    viewModel.DataPhotoView = view;
                    viewModel.DataPhotoController = new DataPhotoController(this.Controller);
                    viewModel.DataPhotoController.HookCommands(view.ViewModel);

                    var menuView = new MenuDataCommonPhotoView();
                    menuView.ViewModel = view.ViewModel;
                    viewModel.MenuLeftView = menuView;
                    this.vm.DataPhotoView = view;
                }
                vm = this.vm.DataPhotoView;
            }
            else if (TestType != eTestType.Modes)
            {
                // Covers every type other than Patient, History, Photo and Modes; this view also
                // gets a right-hand scope menu, and Init runs only after both menus are attached.
                if (this.vm.DataTestView == null)
                {
                    var viewModel = new DataTestVM(Controller);
                    var view = new DataTestView();
                    view.ViewModel = viewModel;
                    viewModel.DataTestView = view;
                    viewModel.DataTestController = new DataTestController(this.Controller);
                    viewModel.DataTestController.HookCommands(view.ViewModel);

                    var menuLeftView = new MenuDataCommonTestView();
                    menuLeftView.ViewModel = view.ViewModel;
                    viewModel.MenuLeftView = menuLeftView;

                    var menuRightView = new MenuDataScopeView();
                    menuRightView.ViewModel = view.ViewModel;
                    viewModel.MenuRightView = menuRightView;

                    viewModel.Init();
                    this.vm.DataTestView = view;
                }
                // Runs whether the view was just built or reused, selecting which test the shared
                // view presents.
                if (this.vm.DataTestView != null)
                    this.vm.DataTestView.ViewModel.SetTestView(TestType);

                vm = this.vm.DataTestView;
            }

            return vm;
        }

        private void TimerCommand(object param)
        {
            try
            {
                Model.ClockTicker.TimerResetTest();
            }
            catch (Exception e)
            {
                CLogger.Log.Error(e);
                NotifyError("Failed to set timer.");
            }
        }
        private void HelpCommand(object param)
        {
            try
            {
                CHelp.Help(Owner);
            }
            catch (Exception e)
            {
                CLogger.Log.Error(e);
                NotifyError("Failed to launch help.");
            }
        }
        /// <summary>
        /// Remembers the active type and view, asks the primary controller to switch to Modes, then
        /// opens the test configuration dialog when the study has a test for that type, or else the
        /// settings dialog, which may return a file to import. ClearViews then resets the type to
        /// Modes, so the final request for the remembered type is not skipped as a same-type switch
        /// and the view is rebuilt with the new settings.
        /// </summary>
        private void SetupCommand(object param)
        {
            try
            {
                eTestType TestType = vm.ActiveTestType;
                object? activeView = vm.ActiveTestView;

                CTest? test = Model.Study.Tests.GetTest(TestType, true);

                Controller.SetActiveViewData(eTestType.Modes);
                if (test != null)
                {
                    var dlg = new dlgConfigTest();
                    dlg.Init(Owner, test, false);
                    dlg.ShowDialog();
                }
                else
                {
                    string? importFileName = DoSetupOrImport(activeView);
                    if (!string.IsNullOrWhiteSpace(importFileName))
                        dlgConfigSettings.DoImport(importFileName);
                }
                ClearViews();
                
                Controller.SetActiveViewData(TestType);
            }
            catch (Exception e)
            {
                CLogger.Log.Error(e);
                NotifyError("Failed Setup.");
            }
        }
        /// <summary>
        /// Returns the import file name only when the dialog closes with true; cancel or failure
        /// returns null, and failures are reported here so the caller only sees null.
        /// </summary>
        private string? DoSetupOrImport(object? activeView)
        {
            try
            {
                var dlg = new dlgConfigSettings();
                dlg.Init(activeView);
                dlg.Owner = Owner;
                if (dlg.ShowDialog() ?? false)
                    return dlg.ViewModel.ImportFileName;
            }
            catch (Exception e)
            {
                CLogger.Log.Error(e);
                NotifyError("Failed Setup.");
            }
            return null;
        }
        /// <summary>
        /// Does nothing unless the active view's DataContext is a DataBaseVM. The dialog is seeded
        /// with the current note data; on OK the notes are rebuilt from the edited text and the
        /// active controller redraws them.
        /// </summary>
        private void NotesCommand(object param)
        {
            try
            {
                var vm = GetActiveTestView_VM();
                if (vm != null)
                {
                    var dlg = new dlgNotes();
                    dlg.Owner = Owner;

                    string? noteData = vm?.Notes?.NoteData;
                    dlg.Init(Model.Study, vm.ViewName, vm.NotesGroup, noteData);
                    if ((bool)dlg.ShowDialog())
                    {
                        vm.Notes = CNotes.SetFlowDocument(dlg.ViewModel.NotesText);
                        var controller = GetActiveTestView_Controller();
                        controller?.ShowNotes();
                    }
                }
            }
            catch (Exception e)
            {
                CLogger.Log.Error(e);
                NotifyError("Failed notes.");
            }
        }
        /// <summary>
        /// Switches the primary controller to the study view, then saves the study and then the
        /// filer index; an exception in any step skips the steps after it.
        /// </summary>
        private void ExitCommand(object param)
        {
            try
            {
                Controller.SetActiveViewStudy();
                Model.SaveStudy(false);
                Model.FilerIndex.SaveIndex();
            }
            catch (Exception e)
            {
                CLogger.Log.Error(e);
                NotifyError("Failed to exit.");
            }
        }
    }
}
