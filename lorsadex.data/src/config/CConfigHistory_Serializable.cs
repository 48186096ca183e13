/*
 * Holds the history settings lists as public fields persisted through CSerialize. versionCurrent
 * returns 4, so CConfigHistory discards any stored record reporting a version from 1 to 3 and
 * rebuilds defaults instead.
 */
using System;
using System.Collections.ObjectModel;
using lorsadex.data.study;
using drabetia.share.utils;

namespace lorsadex.data.config
{
    [Serializable]
    class CConfigHistory_Serializable : CSerialize
    {
        public ObservableCollection<string> PrimaryIndicationList = null;
        public ObservableCollection<CQuestion> QuestionList = null;
        public ObservableCollection<CAnswer> AnswerList = null;

        public static CConfigHistory_Serializable Load(string pathFileName, Action<CSerialize, int> onVerify)
        {
            return Load<CConfigHistory_Serializable>(pathFileName, onVerify);
        }
        internal void Save(string pathFileName)
        {
            Save(pathFileName, this);
        }
        public override int versionCurrent()
        {
            return 4;
        }
    }
}
