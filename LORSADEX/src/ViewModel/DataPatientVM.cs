/*
 * Backs the Patient & Study data page: it edits the notes on the study's clinic record, binds F12
 * to an unlock command, and decides whether modality-worklist-derived fields stay locked. The lock
 * check combines the current study record with the IsEnabledMWL flag. The date-of-birth label
 * adapts to the current culture's short date format.
 */
using System.Windows;
using System.Windows.Input;
using lorsadex.Common;
using lorsadex.Controller;
using lorsadex.View;
using lorsadex.data;
using lorsadex.data.config;
using lorsadex.data.study;

namespace lorsadex.ViewModel
{
    public class DataPatientVM : DataBaseVM
    {
        private DataPatientView dataPatientView;
        private bool isEnabledMWL;

        public DataPatientVM(PrimaryController Controller) : base(Controller)
        {
            CreateCommands();
        }

        public DataPatientController DataPatientController
        {
            get { return DataBaseController as DataPatientController; }
            set { DataBaseController = value; }
        }

        public DataPatientView DataPatientView
        {
            get { return dataPatientView; }
            set
            {
                SetProperty(ref dataPatientView, value, "DataPatientView");
            }
        }

        public SimpleCommand UnlockMWLCommand { get; private set; }

        private void CreateCommands()
        {
            // TextGesture is only the displayed shortcut text; the actual key is wired by the
            // InputBinding below.
            UnlockMWLCommand = new SimpleCommand() { TextGesture = "F12" };

            // Cleared first so the page ends up with only the F12 binding, whatever the list held
            // before.
            InputBindingList.Clear();
            InputBindingList.Add(new InputBinding(UnlockMWLCommand, new KeyGesture(Key.F12)));
        }

        public override string ViewName
        {
            get => "Patient & Study";
        }

        public override CNotes Notes
        {
            // Needs both Study and Clinic; otherwise reads give null and writes are ignored.
            get => ((Model.Study != null) && (Model.Study.Clinic != null)) ? Model.Study.Clinic.Notes : null;
            set { if ((Model.Study != null) && (Model.Study.Clinic != null)) Model.Study.Clinic.Notes = value; }
        }

        public override eNotesGroup NotesGroup 
        {
            get { return eNotesGroup.Patient; }
        }

        public CConfigPatient ConfigPatient { get => CGlobalsLORSADEX.ConfigSettings.ConfigPatient; }

        public CStudyRec GetStudyRec()
        {
            // Returns null when no study is loaded, which IsLockMWL_Active treats as not created
            // from the worklist.
            return Model.Study != null ? Model.Study.StudyRec : null;
        }

        public bool IsEnabledMWL 
        { 
            get => isEnabledMWL;
            set { SetProperty(ref isEnabledMWL, value, "IsEnabledMWL"); }
        }

        public bool IsLockMWL_Active()
        {
            CStudyRec studyRec = GetStudyRec();
            // Locked when the study came from the worklist, or when worklist use is disabled.
            // Example: IsEnabledMWL true and no study loaded gives false || false, so the fields
            // stay unlocked.
            return  (studyRec != null && studyRec.StudyCreatedFromMWL) || !IsEnabledMWL;
        }

        public string labelDOB
        {
            // Built from the current culture on each read; with the en-US pattern M/d/yyyy it
            // yields "DOB (M/d/yyyy):".
            get { return $"DOB ({System.Globalization.DateTimeFormatInfo.CurrentInfo.ShortDatePattern}):"; }
        }
    }
}
