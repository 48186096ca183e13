/*
 * Wires the buttons of a data-entry menu view model to navigation and setup actions, and decides
 * when each button is enabled. HookCommands stores the view model and assigns the execute and
 * can-execute delegates. RaiseCanExecuteChanged later asks every hooked command to re-query its
 * state, and UnhookCommands drops the stored reference so that later raises do nothing. Enable
 * rules read the model's study type and the data controller's active test type. The actions mostly
 * switch the primary controller's active view to a test type, logging and reporting any exception
 * instead of letting it escape.
 */
using System;
using System.Windows;

using drabetia.share.utils;


using lorsadex.data.study;
using lorsadex.Model;
using lorsadex.ViewModel;


namespace lorsadex.Controller
{
    [Obsolete]
    public class MenuDataCommonController : BaseController
    {
        /// <summary>
        /// Hooked view model; it is null before HookCommands, after UnhookCommands, or after
        /// hooking with null, and RaiseCanExecuteChanged checks for that.
        /// </summary>
        private MenuDataCommonVM vm;

        public MenuDataCommonController(PrimaryController Controller) : base(Controller) { }

        //Hook / Unhook

        public void HookCommands(MenuDataCommonVM vm)
        {
            this.vm = vm;
            // The field is assigned before this check, so hooking with null behaves like
            // unhooking.
            if (vm == null) return;

            // Timer, help, setup, notes and exit get no can-execute delegate here; only patient,
            // history and the limb buttons receive enable rules below.
            vm.TimerCommand.OnExecute = TimerCommand;
            vm.HelpCommand.OnExecute = HelpCommand;
            vm.SetupCommand.OnExecute = SetupCommand;
            vm.NotesCommand.OnExecute = NotesCommand;
            vm.PatientCommand.OnExecute = PatientCommand;
            vm.HistoryCommand.OnExecute = HistoryCommand;
            vm.lDopplerCommand.OnExecute = lDopplerCommand;
            vm.lPVRCommand.OnExecute = lPVRCommand;
            vm.lSegPressuresCommand.OnExecute = lSegPressuresCommand;
            vm.lABICommand.OnExecute = lABICommand;
            vm.uDopplerCommand.OnExecute = uDopplerCommand;
            vm.uPVRCommand.OnExecute = uPVRCommand;
            vm.uSegPressuresCommand.OnExecute = uSegPressuresCommand;
            // The upper whole-body index button runs uABICommand, which navigates to UBIconstant.
            vm.uWBICommand.OnExecute = uABICommand;
            vm.ExitCommand.OnExecute = ExitCommand;

            // Patient and History enable each other: each is available only while the other view
            // is active, so the button for the view already shown is disabled.
            vm.PatientCommand.OnCanExecute = OnCanExecutePatientCommand;
            vm.HistoryCommand.OnCanExecute = OnCanExecuteHistoryCommand;

            // All three lower quick buttons share one rule, while the index button uses the
            // stricter BI rule; the upper group below mirrors this.
            vm.lDopplerCommand.OnCanExecute = OnCanExecutelQuick;
            vm.lPVRCommand.OnCanExecute = OnCanExecutelQuick;
            vm.lSegPressuresCommand.OnCanExecute = OnCanExecutelQuick;
            vm.lABICommand.OnCanExecute = OnCanExecutelABI;

            vm.uDopplerCommand.OnCanExecute = OnCanExecuteuQuick;
            vm.uPVRCommand.OnCanExecute = OnCanExecuteuQuick;
            vm.uSegPressuresCommand.OnCanExecute = OnCanExecuteuQuick;
            vm.uWBICommand.OnCanExecute = OnCanExecuteuWBI;
        }
        /// <summary>
        /// Only the reference is cleared; the delegates already assigned to the commands stay in
        /// place.
        /// </summary>
        public void UnhookCommands()
        {
            vm = null;
        }

        /// <summary>
        /// Call after the study type or the active test type changes, so bound buttons re-evaluate
        /// the rules below.
        /// </summary>
        public void RaiseCanExecuteChanged()
        {
            if (vm != null)
            {
                vm.TimerCommand.RaiseCanExecuteChanged();
                vm.HelpCommand.RaiseCanExecuteChanged();
                vm.SetupCommand.RaiseCanExecuteChanged();
                vm.NotesCommand.RaiseCanExecuteChanged();
                vm.PatientCommand.RaiseCanExecuteChanged();
                vm.HistoryCommand.RaiseCanExecuteChanged();
                vm.lDopplerCommand.RaiseCanExecuteChanged();
                vm.lPVRCommand.RaiseCanExecuteChanged();
                vm.lSegPressuresCommand.RaiseCanExecuteChanged();
                vm.lABICommand.RaiseCanExecuteChanged();
                vm.uDopplerCommand.RaiseCanExecuteChanged();
                vm.uPVRCommand.RaiseCanExecuteChanged();
                vm.uSegPressuresCommand.RaiseCanExecuteChanged();
                vm.uWBICommand.RaiseCanExecuteChanged();
                vm.ExitCommand.RaiseCanExecuteChanged();
            }
        }

        //Commands

        private bool OnCanExecutePatientCommand(object param)
        {
            return (Controller.DataController.vm.ActiveTestType == eTestType.LorsadexHistory);
        }
        private bool OnCanExecuteHistoryCommand(object param)
        {
            return (Controller.DataController.vm.ActiveTestType == eTestType.LorsadexPatient);
        }

        /// <summary>
        /// True when the model's study type matches the requested limb and any known test view is
        /// active. Example: with study type Lower and the Patient view active, the lower quick
        /// buttons are enabled and the upper ones are disabled.
        /// </summary>
        private bool OnCanExecuteQuick(eStudyType StudyType)
        {
            if (Model.GetStudyType() == StudyType && Controller.DataController.vm.ActiveTestType != eTestType.Unknown) return true;
            return false;
        }

        /// <summary>
        /// Stricter than OnCanExecuteQuick: besides a matching study type, the active view must be
        /// Patient or History. Any other test view, Unknown included, returns false.
        /// </summary>
        private bool OnCanExecuteBI(eStudyType StudyType)
        {
            if (Model.GetStudyType() == StudyType)
                switch (Controller.DataController.vm.ActiveTestType)
                {
                    case eTestType.LorsadexPatient:
                    case eTestType.LorsadexHistory:
                        return true;
                    default:
                        break;
                }
            return false;
        }

        private bool OnCanExecutelQuick(object param)
        {
            return OnCanExecuteQuick(eStudyType.Lower);
        }

        private bool OnCanExecutelABI(object param)
        {
            return OnCanExecuteBI(eStudyType.Lower);
        }

        private bool OnCanExecuteuQuick(object param)
        {
            return OnCanExecuteQuick(eStudyType.Upper);
        }

        private bool OnCanExecuteuWBI(object param)
        {
            return OnCanExecuteBI(eStudyType.Upper);
        }


        /// <summary>
        /// Resets the test timer of the model's clock ticker; a failure is logged and shown as an
        /// error instead of propagating.
        /// </summary>
        private void TimerCommand(object param)
        {
            try
            {
                Model.ClockTicker.TimerResetTest();
            }
            catch (Exception ex)
            {
                CLogger.Log.Error(ex);
                NotifyError("Failed to set timer.");
            }
        }
        private void HelpCommand(object param)
        {
            try
            {
                lorsadex.help.CHelp.Help(Owner);
            }
            catch (Exception ex)
            {
                CLogger.Log.Error(ex);
                NotifyError("Failed to launch help.");
            }
        }
        private void SetupCommand(object param)
        {
            try
            {
                // The as-cast yields null when the active view is not a test view, and that
                // selects the general settings branch below.
                lorsadex.views.viewTest tstView = Controller.DataController.vm.ActiveTestView as lorsadex.views.viewTest;
                if (tstView != null)
                {
                    lorsadex.data.study.eTestType eTest = tstView.TestType;
                    // When the view carries no test type, the type is inferred from its sites; if
                    // that also gives Unknown, no dialog is shown.
                    if (eTest == lorsadex.data.study.eTestType.Unknown) eTest = tstView.TestTypeFromSites();
                    if (eTest != lorsadex.data.study.eTestType.Unknown)
                    {
                        // The test of the chosen type is fetched from the current study and handed
                        // to the configuration dialog.
                        CTest tst = Model.Study.Tests.GetTest(eTest, true);
                        lorsadex.dialogs.dlgConfigTest dlg = new lorsadex.dialogs.dlgConfigTest();
                        dlg.Init(Owner, tst, false);
                        dlg.ShowDialog();
                        // After the dialog closes, the active view data is set to Unknown and then
                        // back to eTest, so the second call arrives from a different type instead
                        // of repeating the one already shown.
                        Controller.SetActiveViewData(lorsadex.data.study.eTestType.Unknown);
                        Controller.SetActiveViewData(eTest);
                    }
                }
                else
                {
                    // Without a test view, the general settings dialog opens for whatever view is
                    // active; its Owner is set after Init.
                    lorsadex.dialogs.dlgConfigSettings dlg = new lorsadex.dialogs.dlgConfigSettings();
                    dlg.Init(Controller.DataController.vm.ActiveTestView);
                    dlg.Owner = Owner;
                    dlg.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                CLogger.Log.Error(ex);
                NotifyError("Failed Setup.");
            }
        }
        private void NotesCommand(object param)
        {
        }
        private void PatientCommand(object param)
        {
            try
            {
                Controller.SetActiveViewData(eTestType.LorsadexPatient);
            }
            catch (Exception ex)
            {
                CLogger.Log.Error(ex);
                NotifyError("Failed patient.");
            }
        }
        private void HistoryCommand(object param)
        {
            try
            {
                Controller.SetActiveViewData(eTestType.LorsadexHistory);
            }
            catch (Exception ex)
            {
                CLogger.Log.Error(ex);
                NotifyError("Failed history.");
            }
        }

        /// <summary>
        /// Shared by the eight limb buttons below: lower buttons map to X* test types and upper
        /// buttons to the matching U* types.
        /// </summary>
        private void TestCommand(eTestType TestType)
        {
            try
            {
                Controller.SetActiveViewData(TestType);
            }
            catch (Exception ex)
            {
                CLogger.Log.Error(ex);
                NotifyError("Failed to navigate test.");
            }
        }

        private void lDopplerCommand(object param)
        {
            TestCommand(eTestType.XQuickData);
        }
        private void lPVRCommand(object param)
        {
            TestCommand(eTestType.XDopplerPVR);
        }
        private void lSegPressuresCommand(object param)
        {
            TestCommand(eTestType.XPressures);
        }
        private void lABICommand(object param)
        {
            TestCommand(eTestType.XBIconstant);
        }

        private void uDopplerCommand(object param)
        {
            TestCommand(eTestType.UQuickData);
        }
        private void uPVRCommand(object param)
        {
            TestCommand(eTestType.UDopplerPVR);
        }
        private void uSegPressuresCommand(object param)
        {
            TestCommand(eTestType.UPressures);
        }
        private void uABICommand(object param)
        {
            TestCommand(eTestType.UBIconstant);
        }

        /// <summary>
        /// Leaves the data views by making the study view active.
        /// </summary>
        private void ExitCommand(object param)
        {
            try
            {
                Controller.SetActiveViewStudy();
            }
            catch (Exception ex)
            {
                CLogger.Log.Error(ex);
                NotifyError("Failed to exit.");
            }
        }
    }
}
