/*
 * Wraps the HIPAA settings record behind change-notifying properties and tracks whether any value
 * changed since the last load or save. Load gets the record through
 * CConfigHipaa_Serializable.Load, whose OnVerify callback also receives it. Property setters write
 * straight into the record's fields by reference and raise IsDirty. SaveOnlyIfDirty writes the
 * record to the CDirLORSADEX path only when that flag is up.
 */
using System;
using lorsadex.data.common;
using drabetia.share.utils;

namespace lorsadex.data.config
{
    public class CConfigHipaa : CNotifyPropertyChanged, IConfig
    {
        CConfigHipaa_Serializable thisSerializable = null;

        #region Create

        public CConfigHipaa()
        {
            Load(null);
        }

        public CConfigHipaa(CDirLORSADEX DirLORSADEX)
        {
            Load(DirLORSADEX.PathSettingsHipaa);
        }

        public void Load(string pathFileName)
        {
            // Both the returned object and OnVerify assign thisSerializable; this assignment runs
            // last, so its value is the one that stays.
            thisSerializable = CConfigHipaa_Serializable.Load(pathFileName, OnVerify);

            IsDirty = false; // we don't want to save how we initialized
        }

        public void Save(CDirLORSADEX DirLORSADEX)
        {
            try
            {
                // The flag is cleared before the write, so a save that throws is only logged, and
                // SaveOnlyIfDirty will not retry it until another value changes.
                IsDirty = false;

                if (thisSerializable != null)
                {
                    thisSerializable.Save(DirLORSADEX.PathSettingsHipaa);
                }
            }
            catch (Exception exc)
            {
                CLogger.Log.Error(exc);
            }
        }
        #endregion

        #region IConfig
        /// <summary>
        /// Set true anytime we change a value
        /// </summary>
        public bool IsDirty { get; private set; }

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

        public void InitDefaults()
        {
        }

        void OnVerify(CSerialize serialize, int version)
        {
            thisSerializable = serialize as CConfigHipaa_Serializable;

            if (thisSerializable == null)
            {
                return;
            }

            if (version <= 0)
            {
                InitDefaults();
            }
        }

        #endregion

        #region Properties

        public int DaysBeforeDelete
        {
            get { return thisSerializable.DaysBeforeDelete; }
            // IsDirty is raised only when SetProperty returns true, so the next SaveOnlyIfDirty
            // writes the file.
            set { if (SetProperty(ref thisSerializable.DaysBeforeDelete, value)) IsDirty = true; }
        }

        public bool TrustVIKI
        {
            get { return thisSerializable.TrustVIKI; }
            set { if (SetProperty(ref thisSerializable.TrustVIKI, value)) IsDirty = true; }
        }

        public bool TrustEmail
        {
            get { return thisSerializable.TrustEmail; }
            set { if (SetProperty(ref thisSerializable.TrustEmail, value)) IsDirty = true; }
        }

        #endregion
    }
}
