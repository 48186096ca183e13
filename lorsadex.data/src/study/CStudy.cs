/*
 * Holds one study: its record, patient, clinic, history, summary and tests, together with
 * per-session state that is excluded from serialization, such as dirty flags, read-error counts
 * and the report document. The constructor fills the record with a new GUID, creation and
 * modification times, a name derived from the study type and empty device fields. Static helpers
 * map study types to display names and back. The archive members track a report document and its
 * file until DisposeXpsDocumentArchiveFrom releases both.
 */
using Newtonsoft.Json;
using lorsadex.data.common;
using System;
using System.IO;
using System.Windows.Documents;
using System.Linq;


namespace lorsadex.data.study
{
    /// <summary>
    /// Under MemberSerialization.OptIn only members marked JsonProperty are written, and none in
    /// this class carry that attribute.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class CStudy : CNotifyPropertyChanged
    {
        #region Properties

        [NonSerialized]
        bool _IsDataDirty;

        public bool IsDataDirty
        {
            get { return _IsDataDirty; }
            // Setting the data flag to true also marks the report dirty. Setting it to false
            // leaves the report flag unchanged.
            set
            {
                SetProperty(ref _IsDataDirty, value);
                if (IsDataDirty)
                {
                    IsReportDirty = true;
                }
            }
        }

        [NonSerialized]
        bool _IsReportDirty;

        public bool IsReportDirty
        {
            get { return _IsReportDirty; }
            set { SetProperty(ref _IsReportDirty, value); }
        }

        [NonSerialized]
        int _CountFileReadErrors;

        public int CountFileReadErrors
        {
            get { return _CountFileReadErrors; }
            set { SetProperty(ref _CountFileReadErrors, value); }
        }

        CStudyRec _StudyRec;

        public CStudyRec StudyRec
        {
            get { return _StudyRec; }
            set { SetProperty(ref _StudyRec, value); }
        }

        CPatient _Patient;

        public CPatient Patient
        {
            get { return _Patient; }
            set { SetProperty(ref _Patient, value); }
        }

        CClinic _Clinic;

        public CClinic Clinic
        {
            get { return _Clinic; }
            set { SetProperty(ref _Clinic, value); }
        }

        CHistory _History;

        public CHistory History
        {
            get { return _History; }
            set { SetProperty(ref _History, value); }
        }

        CSummary _Summary;

        public CSummary Summary
        {
            get { return _Summary; }
            set { SetProperty(ref _Summary, value); }
        }

        CTests _Tests;

        public CTests Tests
        {
            get { return _Tests; }
            set { SetProperty(ref _Tests, value); }
        }

        #endregion

        #region Constructor

        public CStudy(eStudyType StudyType)
            : base()
        {
            _StudyRec = new CStudyRec();
            // The type must be assigned before StudyName is set below, because
            // StudyNameFromStudyType reads it.
            StudyRec.StudyType = StudyType;
            StudyRec.StudyGUID = Guid.NewGuid();

            StudyRec.StudyDateTimeCreated = DateTime.Now;
            StudyRec.StudyDateTimeModified = StudyRec.StudyDateTimeCreated;
            StudyRec.StudyCreatedFromMWL = false;

            // Types A and E get "Lower Arterial" here because the non-report name is used.
            StudyRec.StudyName = StudyNameFromStudyType;
            StudyRec.StudyDate = StudyRec.StudyDateTimeCreated;
            StudyRec.StudyPrimaryDeviceModel = "";
            StudyRec.StudyPrimaryDeviceSerial = "";

            _Patient = new CPatient();
            _Clinic = new CClinic();
            _History = new CHistory();
            _Summary = new CSummary();
            _Tests = new CTests();

            // Set through the field rather than the property, so a new study starts with dirty
            // data but IsReportDirty stays false.
            _IsDataDirty = true;
            _CountFileReadErrors = 0;
        }

        #endregion

        #region Formatted Strings

        public string FormattedStudyDate
        {
            get
            {
                // If the study date falls on a different day from creation, only that date is
                // shown ("d"). Otherwise the creation date and time are shown ("g").
                if (IsStudyDateModified())
                {
                    return FormatStudyDate(StudyRec.StudyDate, "d");
                }

                return FormatStudyDate(StudyRec.StudyDateTimeCreated, "g");
            }
        }

        public static string FormatStudyDate(DateTime date, string dateFormatString)
        {
            return date.ToString(dateFormatString);
        }

        #endregion

        #region Study Name & Type

        public bool IsStudyDateModified()
        {
            if (StudyRec?.StudyDate == null || StudyRec?.StudyDateTimeCreated == null)
            {
                return false;
            }

            // Compares only the date parts, so moving the time within the same day does not count
            // as a change.
            TimeSpan diff = StudyRec.StudyDate.Date.Subtract(StudyRec.StudyDateTimeCreated.Date);
            return (diff.Days != 0);
        }

        /// <summary>
        /// Order of checks matters. "Venous" matches "ven" first. "Lower / Upper Arterial" has both
        /// "up" and "lo" and is tested before "up" alone. "ABI with Exercise" is caught by "exer"
        /// before "abi". Names are lower-cased first, and null, empty or unmatched names give
        /// NotDefined.
        /// </summary>
        public static eStudyType GetStudyTypeFromStudyName(string studyName)
        {
            if (!string.IsNullOrEmpty(studyName))
            {
                string l = studyName.ToLower();
                if (l.Contains("ven"))
                    return eStudyType.V;
                else if (l.Contains("up") && l.Contains("lo"))
                    return eStudyType.LU;
                else if (l.Contains("up"))
                    return eStudyType.U;
                else if (l.Contains("exer"))
                    return eStudyType.E;
                else if (l.Contains("abi"))
                    return eStudyType.A;
                else if (l.Contains("lo"))
                    return eStudyType.L;
            }
            return eStudyType.NotDefined;
        }

        public string StudyNameFromStudyType
        {
            get
            {
                return GetStudyNameFromStudyType(StudyRec.StudyType, false);
            }
        }

        public static string GetStudyNameFromStudyType(eStudyType StudyType, Boolean isReport = false)
        {
            // Outside reports, A and E share the Lower Arterial name.
            if (!isReport)
            {
                if (StudyType == eStudyType.A || StudyType == eStudyType.E)
                    StudyType = eStudyType.L;
            }
            switch (StudyType)
            {
                case eStudyType.A: return "ABI";
                case eStudyType.E: return "ABI with Exercise";
                case eStudyType.LU: return "Lower / Upper Arterial";
                case eStudyType.L: return "Lower Arterial";
                case eStudyType.U: return "Upper Arterial";
                case eStudyType.V: return "Venous";
                default: return "";
            }
        }

        public string[] StudyNames
        {
            get
            {
                // Built with the non-report names, so the first two entries are both "Lower
                // Arterial".
                string[] studyNames = new string[6];
                int i = 0;
                studyNames[i++] = GetStudyNameFromStudyType(eStudyType.A, false);
                studyNames[i++] = GetStudyNameFromStudyType(eStudyType.E, false);
                studyNames[i++] = GetStudyNameFromStudyType(eStudyType.LU, false);
                studyNames[i++] = GetStudyNameFromStudyType(eStudyType.L, false);
                studyNames[i++] = GetStudyNameFromStudyType(eStudyType.U, false);
                studyNames[i++] = GetStudyNameFromStudyType(eStudyType.V, false);

                return studyNames;
            }
        }

       
        #endregion

        #region Print Document

        [NonSerialized]
        int writeCount;
        /// <summary>
        /// Used for the Edit Report UI (not serialized)
        /// </summary>
        public int WriteCount
        {
            get { return writeCount; }
            set
            {
                SetProperty(ref writeCount, value);
            }
        }

        [NonSerialized]
        IDocumentPaginatorSource _DocumentPaginatorSource;
        public IDocumentPaginatorSource DocumentPaginatorSource
        {
            get { return _DocumentPaginatorSource; }
            set { SetProperty(ref _DocumentPaginatorSource, value); }
        }

        #endregion

        #region xpsDocument - Archive

        [NonSerialized]
        private string _xpsDocumentArchiveTo;

        public string xpsDocumentArchiveTo
        {
            get { return _xpsDocumentArchiveTo; }
            set { SetProperty(ref _xpsDocumentArchiveTo, value); }
        }

        [NonSerialized]
        private string _xpsDocumentNameArchiveFrom;

        public string xpsDocumentNameArchiveFrom
        {
            get { return _xpsDocumentNameArchiveFrom; }
            set { SetProperty(ref _xpsDocumentNameArchiveFrom, value); }
        }

        [NonSerialized]
        private FixedDocument _xpsDocumentArchiveFrom;

        public FixedDocument xpsDocumentArchiveFrom
        {
            get { return _xpsDocumentArchiveFrom; }
            set { SetProperty(ref _xpsDocumentArchiveFrom, value); }
        }

        /// <summary>
        /// Use when a report (that defines a xpsDocumentArchiveFrom) has been successfully archived...
        /// ...and shouldn't be re-archived (this method lets the GarbageCollector clean it up)
        /// </summary>
        public void DisposeXpsDocumentArchiveFrom()
        {
            // Dropping the reference lets the document be collected.
            if (xpsDocumentArchiveFrom != null)
            {
                xpsDocumentArchiveFrom = null;
            }

            // A failed delete is logged and not rethrown. The file name is cleared below either
            // way.
            try
            {
                if (File.Exists(xpsDocumentNameArchiveFrom))
                {
                    File.Delete(xpsDocumentNameArchiveFrom);
                }
            }
            catch (Exception ex)
            {
                drabetia.share.utils.CLogger.Log.Error(ex);
            }
            xpsDocumentNameArchiveFrom = null;
        }


        [NonSerialized]
        private bool _xpsDocumentArchiveFromExists;

        public bool xpsDocumentArchiveFromExists
        {
            get { return _xpsDocumentArchiveFromExists; }
            set { SetProperty(ref _xpsDocumentArchiveFromExists, value); }
        }

        #endregion
    }
}
