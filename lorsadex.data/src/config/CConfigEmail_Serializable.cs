/*
 * Holds the outgoing email settings as public fields that the CSerialize helpers read and write
 * through a file path. Load and Save pass the concrete type to the generic base helpers.
 * versionCurrent reports the layout version, which is 1.
 */
using System;
using System.Collections.ObjectModel;
using drabetia.share.utils;

// all parameters set for gmail - for use on exchange or yahoo this may change too

namespace lorsadex.data.config
{
    [Serializable]
    class CConfigEmail_Serializable : CSerialize
    {
        public ObservableCollection<string> FromList = null;
        public ObservableCollection<string> ToList = null;

        public bool EnableEmail = false;
        public string UserName = null;
        public byte[] UserPassword = null;
        public string ServerAddress = "smtp.gmail.com";
        public int ServerPort = 587;
        public string Body = null;

        public static CConfigEmail_Serializable Load(string pathFileName, Action<CSerialize, int> onVerify)
        {
            return Load<CConfigEmail_Serializable>(pathFileName, onVerify);
        }
        internal void Save(string pathFileName)
        {
            Save(pathFileName, this);
        }
        public override int versionCurrent()
        {
            return 1;
        }
    }
}
