/*
 * Drives the patient data view. It binds the MWL unlock command; on Show it adds input bindings,
 * decides whether MWL-linked fields are editable and renders notes; on Hide it removes bindings,
 * moves focus between the name fields, and saves the clinic names and study description into the
 * patient configuration.
 */
using drabetia.share.utils;
using lorsadex.ViewModel;
using lorsadex.View;
using System;
using System.Windows.Input;
using System.Windows;
using lorsadex.data.study;
using System.Collections.Generic;
using System.Windows.Controls;

namespace lorsadex.Controller
{
    public class DataPatientController : DataBaseController
    {
        public DataPatientController(PrimaryController Controller)
            : base(Controller)
        {
        }

        public DataPatientVM vm
        {
            get { return DataBaseVM as DataPatientVM; }
            protected set { DataBaseVM = value; }
        }

        public void HookCommands(DataPatientVM vm)
        {
            this.vm = vm;
            // Setting vm before the null check lets a null argument unhook the controller, as
            // UnhookCommands does.
            if (vm == null)
                return;

            vm.UnlockMWLCommand.OnExecute = UnlockMWLCommand;
            vm.UnlockMWLCommand.OnCanExecute = OnCanExecuteUnlockMWLCommand;
        }
        public void UnhookCommands()
        {
            vm = null;
        }
        public override void RaiseCanExecuteChanged()
        {
            if (vm != null)
                vm.UnlockMWLCommand.RaiseCanExecuteChanged();
        }
        /// <summary>
        /// Enabled only while the view model reports the MWL lock as active; any exception disables
        /// the command instead of propagating.
        /// </summary>
        private bool OnCanExecuteUnlockMWLCommand(object param)
        {
            try
            {
                return vm.IsLockMWL_Active();
            }
            catch (Exception e)
            {
                CLogger.Log.Error(e);
            }
            return false;
        }
        private void UnlockMWLCommand(object param)
        {
            try
            {
                // Toggles rather than sets, so each execution flips between locked and unlocked;
                // focus then returns to the patient view if it is the active one.
                vm.IsEnabledMWL = !vm.IsEnabledMWL;
                var dataPatientView = Controller.DataController.vm.ActiveTestView as DataPatientView;
                dataPatientView?.SetFocus();
            }
            catch (Exception e)
            {
                CLogger.Log.Error(e);
                NotifyError("Failed to lock/unlock MWL.");
            }
        }
        public override void Hide(System.Collections.Generic.List<System.Collections.Generic.List<InputBinding>> InputBindingsList)
        {
            base.Hide(InputBindingsList);

            // All because of a indirectly bound text box data grid save convert if converted from Nullable<DateTime>
            vm.DataPatientView.FirstName.Focus();
            vm.DataPatientView.LastName.Focus();

            // Both referrers go through SaveReferredBy, then the configuration is written to the
            // LORSADEX directory only if something changed.
            vm.ConfigPatient.SaveExaminedBy(Model.Study.Clinic.ExaminedBy1);
            vm.ConfigPatient.SaveReadBy(Model.Study.Clinic.ReadBy1);
            vm.ConfigPatient.SaveReferredBy(Model.Study.Clinic.ReferredBy1);
            vm.ConfigPatient.SaveReferredBy(Model.Study.Clinic.ReferredBy2);
            vm.ConfigPatient.SaveDescription(Model.Study.Clinic.StudyDescription);
            vm.ConfigPatient.SaveOnlyIfDirty(CGlobalsLORSADEX.DirLORSADEX);
        }
        public override void Show(System.Collections.Generic.List<System.Collections.Generic.List<InputBinding>> InputBindingsList)
        {
            base.Show(InputBindingsList);
            CStudyRec? activeRecord = vm.GetStudyRec();
            // Fields stay editable unless the current study record was created from MWL; with no
            // record they are editable.
            vm.IsEnabledMWL = activeRecord == null || !activeRecord.StudyCreatedFromMWL;
            ShowNotes();
        }
        public override void SetFocus()
        {
        }
        public override void ShowNotes()
        {
            CNotes? notes = vm.Notes;
            TextBlock ctl = vm.DataPatientView.ctlNotes;

            // Notes are hidden when empty and sized to the patient group box's current width
            // before being filled.
            ctl.Visibility = notes != null && notes.HasData() ? Visibility.Visible : Visibility.Collapsed;
            ctl.Width = vm.DataPatientView.gbPatient.ActualWidth;
            CNotes.GetFlowDocument(notes, ctl);
        }
    }
}
