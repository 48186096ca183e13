/*
 * Drives the main menu. It assigns execute and can-execute delegates to the main view model's
 * commands and carries out the study lifecycle, setup, service, help and quit actions. Enable
 * rules combine three inputs: whether startup verification passed, whether a primary medical
 * device is active (LockApp), and whether the model holds a study. Creating a study ends the
 * current one, stamps the new one with application and device details and installs it in the
 * model. It then hands off to the study menu controller to show the patient view. Most actions log
 * failures and show an error; quit and clean screen only log.
 */
using System;
using System.Diagnostics;

using drabetia.share.utils;


using lorsadex.data.study;
using lorsadex.dialogs;
using lorsadex.Model;
using lorsadex.ViewModel;



namespace lorsadex.Controller
{
    public class MenuMainController : BaseController
    {
        /// <summary>
        /// Hooked view model; it is null until hooked or after UnhookCommands, and
        /// RaiseCanExecuteChanged does nothing while it is null.
        /// </summary>
        private MenuMainVM vm;

        public MenuMainController(PrimaryController Controller) : base(Controller) { }

        //Hook / Unhook

        public void HookCommands(MenuMainVM vm)
        {
            this.vm = vm;
            if (vm == null) return;

            vm.cmdConnect.OnExecute = doConnect;
            vm.cmdConnect.OnCanExecute = OnCanExecuteConnect;

            vm.cmdNewStudy.OnExecute = doNewStudy;
            vm.cmdNewStudy.OnCanExecute = OnCanExecuteNewStudy;

            vm.cmdEndStudy.OnExecute = doEndStudy;
            vm.cmdEndStudy.OnCanExecute = OnCanExecuteEndStudy;

            vm.cmdOldStudies.OnExecute = doOldStudies;
            vm.cmdOldStudies.OnCanExecute = OnCanExecuteDefault;

            vm.cmdPrint.OnExecute = doReport;
            vm.cmdPrint.OnCanExecute = OnCanExecutePrint;

            vm.cmdHelp.OnExecute = doHelp;
            vm.cmdHelp.OnCanExecute = OnCanExecuteDefault;

            vm.cmdSetup.OnExecute = DoSetup;
            vm.cmdSetup.OnCanExecute = OnCanExecuteDefault;

            // Service, quit and clean screen get no can-execute delegate here.
            vm.cmdService.OnExecute = doService;

            vm.cmdQuiteLORSADEX.OnExecute = doQuiteLORSADEX;

            vm.cmdCleanScreen.OnExecute = doCleanScreen;

        }
        public void UnhookCommands()
        {
            vm = null;
        }

        /// <summary>
        /// Only the four commands whose rules depend on study or device state are re-queried; the
        /// commands using OnCanExecuteDefault are not raised here.
        /// </summary>
        public void RaiseCanExecuteChanged()
        {
            if (vm != null)
            {
                vm.cmdConnect.RaiseCanExecuteChanged();
                vm.cmdNewStudy.RaiseCanExecuteChanged();
                vm.cmdEndStudy.RaiseCanExecuteChanged();
                vm.cmdPrint.RaiseCanExecuteChanged();
            }
        }


        //Commands

        private bool OnCanExecuteConnect(object obj)
        {
            // Connect is the complement of New/End: it is enabled exactly when startup tests
            // failed or no primary device is active. Example: the tests pass but no device is
            // active, so LockApp is true and New/End is false; Connect is enabled and New Study is
            // disabled.
            return !OnCanExecuteNewEndStudy(obj);
        }

        private bool OnCanExecuteNewStudy(object obj)
        {
            if (OnCanExecuteNewEndStudy(obj))
            {
                // A new study also requires that no study is open. End Study, by contrast, needs
                // only an open study and ignores the device and startup checks.
                return (Model?.Study == null);
            }
            return false;
        }

        private bool OnCanExecuteEndStudy(object obj)
        {
            return (Model?.Study != null);
        }

        private bool OnCanExecuteNewEndStudy(object obj)
        {
            // Requires passed startup verification and an active primary device.
            return CVerifyStartup.TestsPass && !LockApp();
        }

        private bool OnCanExecutePrint(object obj)
        {
            if (CVerifyStartup.TestsPass)
            {
                return (Model?.Study != null);
            }
            return false;
        }

        private bool OnCanExecuteDefault(object obj)
        {
            return CVerifyStartup.TestsPass;
        }

        private void doConnect(object obj)
        {
            try
            {
                dlgConnect dlg = new dlgConnect() { Owner = Owner };
                dlg.ShowDialog();
            }
            catch (Exception ex)
            {
                CLogger.Log.Error(ex);
                NotifyError("Failed to Connect.");
            }
        }

        private void doNewStudy(object param)
        {
            try
            {
                // Any open study is ended first. doEndStudy catches its own errors, so a failure
                // there is reported but does not stop the new study from being created.
                doEndStudy(param);

                lorsadex.data.study.CStudy study = StudyHelper.NewStudy(Owner);
                // A null result leaves the model with no study, because the previous one was
                // already ended.
                if (study != null)
                {
                    // The record is stamped with the application version and the primary device's
                    // model and serial numbers before it becomes the model's study.
                    study.StudyRec.AppVersionRaw = CGlobalsLORSADEX.AppVersionRaw;

                    study.StudyRec.StudyPrimaryDeviceModel = Model.PrimaryDeviceModel;
                    study.StudyRec.StudyPrimaryDeviceModel = Model.PrimaryDeviceModel;
                    study.StudyRec.StudyPrimaryDeviceSerial = Model.PrimaryDeviceSerial;

                    study.StudyRec.PrimaryDeviceSerialInternal = Model.PrimaryDeviceSerialInternal;
                
                    Model.SetStudy(study);
                    // Hands off to the study menu controller so the patient view is shown for the
                    // new study.
                    Controller.MenuStudyCommonController.doPatient(null);
                }
            }
            catch (Exception ex)
            {
                CLogger.Log.Error(ex);
                NotifyError("Failed to create a new study.");
            }
        }
        private void doEndStudy(object param)
        {
            try
            {
                Model.SetStudy(null);
                // Scope settings go back to the configured scope settings whenever a study ends.
                CGlobalsLORSADEX.ScopeWindow.ResetScopeSettings(CGlobalsLORSADEX.ConfigSettings.ConfigScope);
            }
            catch (Exception ex)
            {
                CLogger.Log.Error(ex);
                NotifyError("Failed to end study.");
            }
        }
        private void doOldStudies(object param)
        {
            try
            {
                // The current study is saved before the open dialog appears; if the dialog is
                // cancelled, the current study stays set.
                Model.SaveStudy(false);

                dlgOpen dlg = new dlgOpen();
                dlg.Init(Owner);
                if (dlg.ShowDialog() == true)
                {
                    // Scope is reset only when a study was actually chosen, and before that study
                    // is installed.
                    CGlobalsLORSADEX.ScopeWindow.ResetScopeSettings(CGlobalsLORSADEX.ConfigSettings.ConfigScope);
                    Model.SetStudy(dlg.ViewModel.Study);
                }
            }
            catch (Exception ex)
            {
                CLogger.Log.Error(ex);
                NotifyError("Failed to open study.");
            }
        }
        private void doReport(object param)
        {
            try
            {
                Controller.SetActiveViewReport(Model.Study);
            }
            catch (Exception ex)
            {
                CLogger.Log.Error(ex);
                NotifyError("Failed to Print / Send Report.");
            }
        }
        private void doHelp(object param)
        {
            try
            {
                lorsadex.help.CHelp.Help(Owner);
            }
            catch (Exception ex)
            {
                CLogger.Log.Error(ex);
                NotifyError("Failed to provide help.");
            }
        }
        private void DoSetup(object param)
        {
            try
            {
                // Null comes back when the dialog is cancelled or fails, so the import runs only
                // for a non-blank file name.
                string fileName = DoSetupOrImport();
                if (!string.IsNullOrWhiteSpace(fileName)) { dlgConfigSettings.DoImport(fileName); }
                // This is raised after every setup attempt, cancelled ones included.
                Model.RaiseStudy_OR_StudyTypeChanged();
            }
            catch (Exception ex)
            {
                CLogger.Log.Error(ex);
                NotifyError("Failed Setup Import.");
            }
        }
        private string DoSetupOrImport()
        {
            try
            {
                dlgConfigSettings dlg = new dlgConfigSettings();
                // Init receives the owner window only while a study is open, and null otherwise.
                dlg.Init(Model.Study == null ? null : Owner);
                dlg.Owner = Owner;
                // The import file name from the dialog is returned only when the dialog closes
                // with OK; any other outcome falls through to null.
                if (dlg.ShowDialog() == true) { return dlg.ViewModel.ImportFileName; }
            }
            catch (Exception ex)
            {
                CLogger.Log.Error(ex);
                NotifyError("Failed Setup.");
            }
            return null;
        }

        internal void doService(object param)
        {
            try
            {
                dlgService dlg = new dlgService();
                dlg.Owner = Owner;
                dlg.Init(Model);
                dlg.ShowDialog();
                // The && short-circuit means StartInstall runs only when the dialog reports an
                // update ready; the application closes only if StartInstall also returns true.
                if (dlg.ReadyToInstallUpdate && dlg.StartInstall())
                {
                    Close();
                }
            }
            catch (Exception ex)
            {
                CLogger.Log.Error(ex);
                NotifyError("Failed to provide service.");
            }
        }
        private void doQuiteLORSADEX(object param)
        {
            try
            {
                dlgQuitApplication dlg = new dlgQuitApplication();
                dlg.Owner = Owner;
                if (dlg.ShowDialog() == true)
                {
                    // The controller is shut down before any operating system shutdown or log-off
                    // is launched, and before the window closes.
                    Controller.Shutdown();

                    // Shutdown takes precedence over log-off if both are chosen. shutdown /s /t 4
                    // powers the machine off after four seconds, and shutdown /l logs the user
                    // off.
                    if (dlg.ShutdownComputer)
                    {
                        CLogger.Log.Info("Exit: ShutdownOnExit");
                        ProcessStartInfo psi = new ProcessStartInfo("shutdown", "/s /t 4") { UseShellExecute = true };
                        Process.Start(psi);
                    }
                    else if (dlg.LogOffUser)
                    {
                        CLogger.Log.Info("Exit: LogOffOnExit");
                        ProcessStartInfo psi = new ProcessStartInfo("shutdown", "/l") { UseShellExecute = true };
                        Process.Start(psi);
                    }
                    else
                    {
                        CLogger.Log.Info("Exit: Desktop");
                    }

                    Close();
                }
            }
            catch (Exception ex)
            {
                // Errors here are only logged, with no message to the user; the same holds for
                // clean screen below.
                CLogger.Log.Error(ex);
            }
        }

        private void doCleanScreen(object obj)
        {
            try
            {
                dlgCleanScreen dlg = new dlgCleanScreen() { Owner = Owner };
                dlg.Init(Model.ClockTicker);
                dlg.ShowDialog();
            }
            catch (Exception ex)
            {
                CLogger.Log.Error(ex);
            }
        }



        /// <summary>
        /// The application counts as locked while no primary medical device is active, which
        /// disables New Study and enables Connect.
        /// </summary>
        private bool LockApp()
        {
            return CGlobalsLORSADEX.GetMedDevicePrimaryActive() == null;
        }

    }
}
