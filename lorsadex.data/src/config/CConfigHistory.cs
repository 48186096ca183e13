/*
 * Keeps the patient-history form settings: a list of primary indications, the history questions,
 * and named answer sets that questions refer to by name. Loading goes through
 * CConfigHistory_Serializable.Load, and the record is picked up only in the OnVerify callback.
 * That callback discards records from an older layout version, then fills in missing lists with
 * built-in defaults. Questions resolve their choices through GetAnswerList using the answer-set
 * name. IsDirty tracks additions made through SavePrimaryIndication, and a separate IsMerged flag
 * records whether defaults still need merging with the loaded questions.
 */
using System;
using System.Collections.ObjectModel;
using lorsadex.data.study;
using drabetia.share.utils;

namespace lorsadex.data.config
{
    public class CConfigHistory : IConfig
    {
        CConfigHistory_Serializable thisSerializable = null;

        /// <summary>
        /// These are the names shared by questions and answer sets: each question's AnswerList
        /// holds one of them, and GetAnswerList looks up the CAnswer with that name. cveUnknown is
        /// the last option in every default set.
        /// </summary>
        const string cveUnknown             = "????";
        const string cveNoYes               = "NoYes";
        const string cveNoYesIddmNiddm      = "NoYesIddmNiddm";
        const string cveNoneRightLeftBoth   = "NoneRightLeftBoth";
        const string cveNeverPreviousCurrent= "NeverPreviousCurrent";

        public CConfigHistory()
        {
            // Load leaves merging flagged as needed; the parameterless constructor then clears it,
            // while the CDirLORSADEX constructor keeps it.
            Load(null);

            ClearMergeNeeded();
        }

        public CConfigHistory(CDirLORSADEX DirLORSADEX)
        {
            Load(DirLORSADEX.PathSettingsHistory);
        }

        public void Load(string pathFileName)
        {
            IsDirty = false; // We will throw away the initial config changes

            // The return value is not kept, so thisSerializable is set only inside OnVerify. Every
            // property below depends on that callback having run with a
            // CConfigHistory_Serializable.
            CConfigHistory_Serializable.Load(pathFileName, OnVerify);

            SetMergeNeeded(); // we want to merge our defaults with what we just loaded
        }

        void VerifyData()
        {
            // Lists created and defaults added here do not raise IsDirty, so they reach disk only
            // when a later change or an explicit Save writes the record.
            if (PrimaryIndicationList == null)
            {
                PrimaryIndicationList = new ObservableCollection<string>();
            }

            cveDefaultPrimaryIndicationList();

            // If either list is missing, cveDefault rebuilds both, so a file that holds questions
            // but no answer sets loses its questions too.
            if (QuestionList == null || AnswerList == null)
            {
                // Note: Until we can ask the user if it is ok to merge, just do this default if things are null
                cveDefault();
            }
        }

        #region Save

        public void Save(CDirLORSADEX DirLORSADEX)
        {
            try
            {
                IsDirty = false;

                // After a save IsMerged is false, so IsMergeQuestionsNeeded reports true again.
                SetMergeNeeded(); // If we set something, we no longer want to merge what is already there

                if (thisSerializable != null)
                {
                    thisSerializable.Save(DirLORSADEX.PathSettingsHistory);
                }
            }
            catch (Exception exc)
            {
                // We do not want to bother doctors with failure to save their history within the study, that is not useful.
                // We want to log any actual issues for debug purposes
                CLogger.Log.Error(exc);
            }
        }
        #endregion

        /// <summary>
        /// Set true anytime we change a value
        /// </summary>
        public bool IsDirty { get; private set; }

        /// <summary>
        /// Ask before merging questions, until the user does a save, we want to merge with defaults
        /// Only set from program
        /// </summary>
        public bool IsMerged { get; private set; }

        /// <summary>
        /// True whenever IsMerged is false, which holds after Load, after Save or after
        /// SetMergeNeeded, until ClearMergeNeeded runs.
        /// </summary>
        public bool IsMergeQuestionsNeeded { get { return !IsMerged; } }

        /// <summary>
        /// Clear Merge Mode, when user chooses edit questions
        /// </summary>
        public void SetMergeNeeded()
        {
            IsMerged = false;
        }

        /// <summary>
        /// Set Merge Mode, after user does a save when editing questions
        /// </summary>
        public void ClearMergeNeeded()
        {
            IsMerged = true;
        }

        /// <summary>
        /// Check IsDirty and Save
        /// </summary>
        /// <param name="DirLORSADEX"></param>
        public void SaveOnlyIfDirty(CDirLORSADEX DirLORSADEX)
        {
            if (IsDirty)
            {
                Save(DirLORSADEX);
            }
        }

        void SaveList(string item, ObservableCollection<string> list)
        {
            // Blank or whitespace items are ignored. An item already present is not added twice;
            // the comparison uses default string equality, so case matters. Only a real addition
            // sets IsDirty.
            if (string.IsNullOrWhiteSpace(item))
            {
                return;
            }

            if (!list.Contains(item))
            {
                list.Add(item);
                IsDirty = true;
            }
        }
        public void SavePrimaryIndication(string PrimaryIndication)
        {
            SaveList(PrimaryIndication, PrimaryIndicationList);
        }

        void cveDefaultPrimaryIndicationList()
        {
            // Each default is appended only if missing, so entries the user added are kept. For
            // example, a list holding only "Ulcers" ends with "Ulcers" followed by the other seven
            // defaults in this order.
            if (PrimaryIndicationList == null) return;

            VerifyPrimaryIndicationItem("PAD");
            VerifyPrimaryIndicationItem("PVD");
            VerifyPrimaryIndicationItem("Claudication");
            VerifyPrimaryIndicationItem("Rest Pain");
            VerifyPrimaryIndicationItem("Ulcers");
            VerifyPrimaryIndicationItem("Gangrene");
            VerifyPrimaryIndicationItem("Skin color Change");
            VerifyPrimaryIndicationItem("Cold Sensitivity");
        }

        void VerifyPrimaryIndicationItem(string item)
        {
            if (string.IsNullOrWhiteSpace(item))
            {
                return;
            }

            if (!PrimaryIndicationList.Contains(item))
            {
                PrimaryIndicationList.Add(item);
            }
        }

        public void cveDefault() // Hard coded for a default list of questions and answers
        {
            // Both calls clear and refill the lists they are given, replacing any user-edited
            // questions and answer sets.
            QuestionList = cveDefaultQuestions(QuestionList);
            AnswerList = cveDefaultAnswers(AnswerList);
        }

        public ObservableCollection<CQuestion> cveDefaultQuestions(ObservableCollection<CQuestion> QuestionList)
        {
            if (QuestionList == null)
            {
                QuestionList = new ObservableCollection<CQuestion>();
            }

            // Clearing first means the result holds exactly these nineteen questions, whatever the
            // list held before; a collection that is passed in is reused, not replaced.
            QuestionList.Clear();
            // Only the first three questions set study-type filters: Edema and Exer Limb Pain
            // through FilterInclude, and Claudication through FilterExclude. The rest carry no
            // filter.
            QuestionList.Add(new CQuestion() { Question = "Edema",              AnswerList = cveNoneRightLeftBoth, FilterInclude = eStudyType.V.FirstName() });
            QuestionList.Add(new CQuestion() { Question = "Exer Limb Pain",     AnswerList = cveNoneRightLeftBoth, FilterInclude = eStudyType.U.ToString() });
            QuestionList.Add(new CQuestion() { Question = "Claudication",       AnswerList = cveNoneRightLeftBoth, FilterExclude = eStudyType.U.ToString() });
            QuestionList.Add(new CQuestion() { Question = "Rest Pain",          AnswerList = cveNoneRightLeftBoth });
            QuestionList.Add(new CQuestion() { Question = "Ulcers",             AnswerList = cveNoneRightLeftBoth });
            QuestionList.Add(new CQuestion() { Question = "Gangrene",           AnswerList = cveNoneRightLeftBoth });
            QuestionList.Add(new CQuestion() { Question = "Skin Color Change",  AnswerList = cveNoneRightLeftBoth });
            QuestionList.Add(new CQuestion() { Question = "Smoke",              AnswerList = cveNeverPreviousCurrent });
            QuestionList.Add(new CQuestion() { Question = "Diabetic",           AnswerList = cveNoYesIddmNiddm });
            QuestionList.Add(new CQuestion() { Question = "Hyperlipidemia",     AnswerList = cveNoYes });
            QuestionList.Add(new CQuestion() { Question = "Hypertension",       AnswerList = cveNoYes });
            QuestionList.Add(new CQuestion() { Question = "M.I.",               AnswerList = cveNoYes });
            QuestionList.Add(new CQuestion() { Question = "CABG",               AnswerList = cveNoYes });
            QuestionList.Add(new CQuestion() { Question = "CVA",                AnswerList = cveNoneRightLeftBoth });
            QuestionList.Add(new CQuestion() { Question = "Endarterectomy",     AnswerList = cveNoneRightLeftBoth });
            QuestionList.Add(new CQuestion() { Question = "Prev Angiogram",     AnswerList = cveNoYes });
            QuestionList.Add(new CQuestion() { Question = "Prev Angioplasty",   AnswerList = cveNoYes });
            QuestionList.Add(new CQuestion() { Question = "Prev Stent",         AnswerList = cveNoYes });
            QuestionList.Add(new CQuestion() { Question = "Prev Vasc Surg",     AnswerList = cveNoYes });

            return QuestionList;
        }

        public ObservableCollection<CAnswer> cveDefaultAnswers(ObservableCollection<CAnswer> AnswerList)
        {
            if (AnswerList == null)
            {
                AnswerList = new ObservableCollection<CAnswer>();
            }

            AnswerList.Clear();
            // CAnswer.Create receives the set name and its ordered options. These names match the
            // ones the default questions use, so every default question resolves through
            // GetAnswerList.
            AnswerList.Add(CAnswer.Create(cveNoYes,                 new string[] { "No", "Yes", cveUnknown }));
            AnswerList.Add(CAnswer.Create(cveNoYesIddmNiddm,        new string[] { "No", "Yes", "IDDM", "NIDDM", cveUnknown }));
            AnswerList.Add(CAnswer.Create(cveNoneRightLeftBoth,     new string[] { "None", "Right", "Left", "Both", cveUnknown }));
            AnswerList.Add(CAnswer.Create(cveNeverPreviousCurrent,  new string[] { "Never", "Previous", "Current", cveUnknown }));

            return AnswerList;
        }

        public ObservableCollection<string> GetAnswerList(string AnswerName)
        {
            // Returns the options of the first set whose name equals AnswerName exactly, case
            // included. Null entries are skipped, and a blank name, a missing AnswerList or no
            // match gives null.
            if (AnswerList != null && !string.IsNullOrWhiteSpace(AnswerName))
            {
                foreach (CAnswer answer in AnswerList)
                {
                    if (answer != null)
                    {
                        if (AnswerName.Equals(answer.AnswerName))
                        {
                            return answer.AnswerList;
                        }
                    }
                }
            }

            return null;
        }

        public void InitDefaults()
        {
        }

        void OnVerify(CSerialize serialize, int version)
        {
            thisSerializable = serialize as CConfigHistory_Serializable;

            if (thisSerializable == null)
            {
                return;
            }

            // Only stored versions from 1 up to one below versionCurrent are discarded. With
            // current 4, a file at version 3 is replaced by a fresh record and handled as version
            // 0, while version 4 or higher is kept.
            if (version > 0 && version < thisSerializable.versionCurrent())
            {
                // Delete old version, this will be default settings until new version is saved
                CLogger.Log.Info($"Resetting Config History because of obsolete version - old: {version} new: {thisSerializable.versionCurrent()}");
                // The fresh record's lists start null, so VerifyData below fills in the
                // indications and the default questions and answers.
                thisSerializable = new CConfigHistory_Serializable();
                version = 0;
            }

            if (version <= 0)
            {
                InitDefaults();
            }

            // This runs for every record that reaches here, so after loading all three lists are
            // non-null.
            VerifyData();
        }

        #region Properties

        public ObservableCollection<string> PrimaryIndicationList
        {
            get { return thisSerializable.PrimaryIndicationList; }
            set { thisSerializable.PrimaryIndicationList = value; }
        }

        public ObservableCollection<CQuestion> QuestionList
        {
            get { return thisSerializable.QuestionList; }
            set { thisSerializable.QuestionList = value; }
        }

        public ObservableCollection<CAnswer> AnswerList
        {
            get { return thisSerializable.AnswerList; }
            set { thisSerializable.AnswerList = value; }
        }

        #endregion
    }
}
