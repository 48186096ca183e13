/*
 * Holds the HIPAA settings as public fields persisted through CSerialize; CConfigHipaa binds its
 * properties to these fields by reference and marks itself dirty on change.
 */
using System;
using drabetia.share.utils;

namespace lorsadex.data.config
{
    [Serializable]
    class CConfigHipaa_Serializable : CSerialize
    {
        public int DaysBeforeDelete = 0;
        public bool TrustVIKI = true;
        public bool TrustEmail = false;

        public static CConfigHipaa_Serializable Load(string pathFileName, Action<CSerialize, int> onVerify)
        {
            return Load<CConfigHipaa_Serializable>(pathFileName, onVerify);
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
