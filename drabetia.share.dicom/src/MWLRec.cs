/*
 * Holds one worklist entry as plain strings and dates and converts raw DICOM-formatted values into
 * them. The full constructor splits the patient name, parses the birth date and the scheduled date
 * and time, and copies the other strings. It then calls TrimProperties, so every string property
 * ends up trimmed and non-null. The date helpers catch and log their own failures and leave
 * fallback values instead of throwing.
 */
using System;
using drabetia.share.utils;

namespace drabetia.share.dicom
{
    [Serializable]
    public class MWLRec
    {
        public MWLRec() { }

        /// <summary>
        /// PatientName must not be null, because SetPatientName calls Split on it directly.
        /// </summary>
        public MWLRec(string PatientName,
                      string PatientID,
                      string PatientDOB,
                      string PatientSex,
                      string AccessionNumber,
                      string ReferringPhysiciansName,
                      string ScheduledProcedureStepDescription,
                      string StudyDate,
                      string StudyTime,
                      string StudyInstanceUID,
                      string SchedAETitle)
        {
            SetPatientName(PatientName);
            SetPatientDOB(PatientDOB);
            SetSchedProcedureStepStartDateTime(StudyDate, StudyTime);
            this.PatientID = PatientID;
            this.PatientSex = PatientSex;
            this.AccessionNumber = AccessionNumber;
            this.ReferringPhysiciansName = ReferringPhysiciansName;
            this.ScheduledProcedureStepDescription = ScheduledProcedureStepDescription;
            this.StudyInstanceUID = StudyInstanceUID;
            this.SchedAETitle = SchedAETitle;

            TrimProperties();
        }

        /// <summary>
        /// Turns null or whitespace-only strings into string.Empty and trims the rest; the two
        /// DateTime properties are left as they are. It can be called again after properties are
        /// set directly.
        /// </summary>
        public void TrimProperties()
        {
            AccessionNumber = TrimHelper(AccessionNumber);
            PatientNameLast = TrimHelper(PatientNameLast);
            PatientNameFirst = TrimHelper(PatientNameFirst);
            PatientNameMiddle = TrimHelper(PatientNameMiddle);
            PatientID = TrimHelper(PatientID);
            PatientSex = TrimHelper(PatientSex);
            Modality = TrimHelper(Modality);
            StudyInstanceUID = TrimHelper(StudyInstanceUID);
            RequestedProcedureDescription = TrimHelper(RequestedProcedureDescription);
            ReferringPhysiciansName = TrimHelper(ReferringPhysiciansName);
            ScheduledProcedureStepDescription = TrimHelper(ScheduledProcedureStepDescription);
            SchedAETitle = TrimHelper(SchedAETitle);
            ScheduledProcedureStepID = TrimHelper(ScheduledProcedureStepID);
            RequestedProcedureID = TrimHelper(RequestedProcedureID);
        }

        private string TrimHelper(string s)
        {
            if (!string.IsNullOrWhiteSpace(s))
            {
                return s.Trim();
            }

            return string.Empty;
        }

        public string          AccessionNumber                   { get; set; }
        public string          PatientNameLast                   { get; set; }
        public string          PatientNameFirst                  { get; set; }
        public string          PatientNameMiddle                 { get; set; }
        public string          PatientID                         { get; set; }
        public DateTime        PatientDOB                        { get; set; }
        public string          PatientSex                        { get; set; }
        public string          Modality                          { get; set; }
        public string          StudyInstanceUID                  { get; set; }
        public string          ReferringPhysiciansName           { get; set; }

        /// <summary>
        /// Falls back to the scheduled step description when RequestedProcedureDescription is null,
        /// empty or whitespace.
        /// </summary>
        public string StudyDescription
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(RequestedProcedureDescription))
                {
                    return RequestedProcedureDescription;
                }
                else
                {
                    return ScheduledProcedureStepDescription;
                }
            }
        }

        public string          RequestedProcedureDescription     { get; set; }
        public string          ScheduledProcedureStepDescription { get; set; }
        public DateTime        SchedProcedureStepStartDateTime   { get; set; }
        public string          SchedAETitle                      { get; set; }
        public string          ScheduledProcedureStepID          { get; set; }
        public string          RequestedProcedureID              { get; set; }

        /// <summary>
        /// Splits on '^' and maps positions 0, 1 and 2 to last, first and middle; missing positions
        /// become "". For example "Doe^Jane" gives last "Doe", first "Jane" and middle "".
        /// Components after the third are ignored.
        /// </summary>
        internal void SetPatientName(string name)
        {
            string[] h = name.Split('^');
            PatientNameMiddle = GetNameArray(h, 2);
            PatientNameFirst = GetNameArray(h, 1);
            PatientNameLast = GetNameArray(h, 0);

        }
        /// <summary>
        /// Joins all '^' components into one string and skips blank ones after the first:
        /// "Smith^John^^Dr" becomes "Smith, John, Dr". The first component is kept even when it is
        /// blank.
        /// </summary>
        internal void SetReferringPhysiciansName(string name)
        {
            string[] h = name.Split('^');
            int i = h.Length;
            // The Referring Physician
            ReferringPhysiciansName = GetNameArray(h, 0);
            for (int j = 1; j < i; ++j)
            {
                string w = GetNameArray(h, j);
                if (!String.IsNullOrWhiteSpace(w))
                {
                    ReferringPhysiciansName = ReferringPhysiciansName + ", " + w;
                }
            }
        }

        /// <summary>
        /// Returns "" for a null array or an index past the end, so callers need no bounds checks.
        /// </summary>
        private string GetNameArray(string[] NameArray, int index)
        {
            if (NameArray != null && NameArray.Length > index)
            {
                return NameArray[index];
            }
            else
            {
                return "";
            }
        }
        /// <summary>
        /// The date format is cut to the input length, at most 8: "19800215" uses yyyyMMdd, "1980"
        /// uses yyyy and gives 1 January 1980, and longer input is cut to its first 8 characters. A
        /// null provider means the current culture. On blank input or a parse failure the value
        /// stays DateTime.MinValue.
        /// </summary>
        internal void SetPatientDOB(string PatientDOB)
        {
            try
            {
                this.PatientDOB = DateTime.MinValue;
                if (!string.IsNullOrWhiteSpace(PatientDOB))
                {
                    string DateFormat = new string("yyyyMMdd").Substring(0, Math.Min(8, PatientDOB.Length));
                    this.PatientDOB = DateTime.ParseExact(PatientDOB.Substring(0, DateFormat.Length), DateFormat, null);
                }
            }
            catch (System.Exception e)
            {
                CLogger.Log.Error(e);
                CLogger.Log.Error(string.Format("Forced PatientDOB to null was {0}", PatientDOB));
            }
        }
        /// <summary>
        /// Starts from today's date; a date that parses replaces it, and a time that parses is
        /// added on top. The two parts fail independently: a bad date still gets the time added to
        /// today, and a bad time leaves the date at midnight.
        /// </summary>
        internal void SetSchedProcedureStepStartDateTime(string SchedProcedureStepStartDate, string SchedProcedureStepStartTime)
        {
            try
            {
                SchedProcedureStepStartDateTime = DateTime.Today;
                if (!string.IsNullOrWhiteSpace(SchedProcedureStepStartDate))
                {
                    string DateFormat = new string("yyyyMMdd").Substring(0, Math.Min(8, SchedProcedureStepStartDate.Length));
                    SchedProcedureStepStartDateTime = DateTime.ParseExact(SchedProcedureStepStartDate.Substring(0, DateFormat.Length), DateFormat, null);
                }
            }
            catch (System.Exception e)
            {
                CLogger.Log.Error(e);
                CLogger.Log.Error(string.Format("Forced StudyDate to null was {0}", SchedProcedureStepStartDate));
            }

            try
            {
                if (!string.IsNullOrWhiteSpace(SchedProcedureStepStartTime))
                {
                    // Time uses the same truncation: "1430" uses hhmm and adds 14 hours 30
                    // minutes, and "143000.25" is cut to its first 6 characters.
                    string TimeFormat = new string("hhmmss").Substring(0, Math.Min(6, SchedProcedureStepStartTime.Length));
                    TimeSpan tt = TimeSpan.ParseExact(SchedProcedureStepStartTime.Substring(0, TimeFormat.Length), TimeFormat, null);
                    SchedProcedureStepStartDateTime = SchedProcedureStepStartDateTime.Add(tt);
                }
            }
            catch (System.Exception e)
            {
                CLogger.Log.Error(e);
                CLogger.Log.Error(string.Format("Forced StudyTime to null was {0}", SchedProcedureStepStartTime));
            }
        }
    }
}
