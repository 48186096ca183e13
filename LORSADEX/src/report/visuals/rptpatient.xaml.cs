/*
 * Exposes the patient header of a report as bindable properties on the control itself, reading the
 * study, patient, study record and clinic that hang off the document. A set of IsNull checks walks
 * that chain with null-conditional access. The text and visibility properties consult those checks
 * before dereferencing anything, so a missing link yields an empty string or a collapsed element
 * rather than an exception. The patient configuration is copied from the global settings when the
 * control is built for a document.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace lorsadex.report.visuals
{
    /// <summary>
    /// Interaction logic for rptPatient.xaml
    /// </summary>
    public partial class rptPatient : UserControl
    {
        public rptPatient()
        {
            InitializeComponent();
            this.DataContext = this;
        }

        public rptPatient(CDocument doc)
            : this()
        {
            // ConfigPatient is captured once here; the parameterless constructor leaves it null,
            // which VisibilityStudyDescription treats as not hiding the description.
            this.doc = doc;
            this.ConfigPatient = CGlobalsLORSADEX.ConfigSettings.ConfigPatient;
        }

        #region  properties 
        public CDocument doc
        {
            get;
            set;
        }

        public lorsadex.data.config.CConfigPatient ConfigPatient
        {
            get;
            set;
        }

        public bool IsNullStudy
        {
            get
            {
                return doc?.Study == null;
            }
        }
        public bool IsNullStudyRec
        {
            get
            {
                return doc?.Study?.StudyRec == null;
            }
        }
        public bool IsNullPatient
        {
            get
            {
                return doc?.Study?.Patient == null;
            }
        }
        public bool IsNullClinic
        {
            get
            {
                return doc?.Study?.Clinic == null;
            }
        }
        public bool IsNullNotes
        {
            get
            {
                // True when either the clinic or its notes are missing; VisibilityNotes relies on
                // this before calling HasData.
                if (IsNullClinic == false)
                    return doc?.Study?.Clinic?.Notes == null;

                return true;
            }

        }

        public object FormatPatientName
        {
            get
            {
                if (IsNullPatient == false)
                    return doc.Study.Patient.FormatPatientName();

                return "";
            }
        }

        public object DOB
        {
            get
            {
                if (IsNullPatient == false)
                    return doc.Study.Patient.FormatDOB();
                return "";
            }
        }

        public Object Age
        {
            get
            {
                // Age needs both the date of birth and the study date, so it falls back to an
                // empty string when either the patient or the study record is absent.
                if (IsNullPatient == false && IsNullStudyRec == false)
                    return lorsadex.data.study.CPatient.CalculateAge(doc.Study.Patient.PatientDOB, doc.Study.StudyRec.StudyDate);

                return "";
            }
        }
        public string Date
        {
            get
            {
                if (IsNullStudyRec == false)
                {
                    // Both the study record and its StudyDate must be present; the text itself
                    // comes from the study's FormattedStudyDate.
                    if (doc?.Study?.StudyRec?.StudyDate != null)
                        return doc.Study.FormattedStudyDate;
                }

                return "";
            }
        }

        public string DateForeground
        {
            get
            {
                // Returns the colour's string form rather than a brush: red when the study reports
                // its date as modified, and black otherwise, including when there is no study.
                string color = Colors.Black.ToString();
                if (IsNullStudy == false)
                    color = doc.Study.IsStudyDateModified() ? Colors.Red.ToString() : Colors.Black.ToString();

                return color;

            }
        }
        public Visibility VisibilityExaminedBy1
        {
            get
            {
                // Each Visibility property of this kind collapses its row when the clinic is
                // missing or the field is null, empty or whitespace, so blank fields take no space
                // on the report.
                if (IsNullClinic == false && string.IsNullOrWhiteSpace(doc.Study.Clinic.ExaminedBy1) == false)
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }
        }
        public Visibility VisibilityReadBy1
        {
            get
            {
                if (IsNullClinic == false && string.IsNullOrWhiteSpace(doc.Study.Clinic.ReadBy1) == false)
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }
        }
        public Visibility VisibilityReferredBy1
        {
            get
            {
                if (IsNullClinic == false && string.IsNullOrWhiteSpace(doc.Study.Clinic.ReferredBy1) == false)
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }
        }


        public Visibility VisibilityReferredBy2
        {
            get
            {
                if (IsNullClinic == false && string.IsNullOrWhiteSpace(doc.Study.Clinic.ReferredBy2) == false)
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }
        }


        public Visibility VisibilityStudyDescription
        {
            get
            {
                // This check uses null-conditional access throughout instead of IsNullClinic, and
                // it also honours the HideStudyDescription setting. For example, a description of
                // "Follow-up" is still collapsed when that setting is true.
                if (((ConfigPatient?.HideStudyDescription ?? false) == false) && string.IsNullOrWhiteSpace(doc?.Study?.Clinic?.StudyDescription) == false)
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }
        }

        public Visibility VisibilityRoom
        {
            get
            {
                if (IsNullClinic == false && string.IsNullOrWhiteSpace(doc.Study.Clinic.Room) == false)
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }
        }
        public Visibility VisibilityPatientStudyID
        {
            get
            {
                if (IsNullClinic == false && string.IsNullOrWhiteSpace(doc.Study.Clinic.PatientStudyID) == false)
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }
        }
        public Visibility VisibilityNotes
        {
            get
            {
                // Notes must exist and report HasData; a notes object with no data is collapsed
                // just like a missing one.
                if (IsNullNotes == false && doc.Study.Clinic.Notes.HasData())
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }
        }

        #endregion
    }
}
