/*
 * Holds the patient-form settings as public fields persisted through CSerialize: four drop-down
 * lists, the list of hidden report fields and a label for the patient study ID. versionCurrent
 * returns 2, so CConfigPatient resets a stored record at version 1 to defaults.
 */
using System;
using System.Collections.ObjectModel;
using drabetia.share.utils;

namespace lorsadex.data.config
{
    [Serializable]
    class CConfigPatient_Serializable : CSerialize
    {
        public ObservableCollection<string> ExaminedByList = null;
        public ObservableCollection<string> ReadByList = null;
        public ObservableCollection<string> ReferredByList = null;
        public ObservableCollection<string> DescriptionList = null;
        public ObservableCollection<string> HideSiteList = null;

        public string LabelPatientStudyID = null;

        public static CConfigPatient_Serializable Load(string pathFileName, Action<CSerialize, int> onVerify)
        {
            return Load<CConfigPatient_Serializable>(pathFileName, onVerify);
        }
        internal void Save(string pathFileName)
        {
            Save(pathFileName, this);
        }
        public override int versionCurrent()
        {
            return 2;
        }
    }
}
