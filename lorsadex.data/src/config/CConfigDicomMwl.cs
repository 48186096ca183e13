using System;
using System.Collections.ObjectModel;
using drabetia.share.utils;

namespace lorsadex.data.config
{
    using common;

    /// <summary>
    /// MWL = modality worklist. Usually something happening at the DICOM MWL Server.
    /// </summary>
    public class CConfigDicomMwl : CNotifyPropertyChanged, IConfig
    {
        private CConfigDicomMwl_Serializable thisSerializable;

        public CConfigDicomMwl()
        {
            Load(null);
        }

        public CConfigDicomMwl(CDirLORSADEX DirLORSADEX)
        {
            Load(DirLORSADEX.PathSettingsDicomMwl);
        }
        
        /// <summary>
        /// Load for a given pathfilename.
        /// </summary>
        /// <param name="pathFileName"></param>
        public void Load(string pathFileName)
        {
            // As with the other configs, the loaded object reaches this class only through
            // OnVerify.
            CConfigDicomMwl_Serializable.Load(pathFileName, OnVerify);
        }

        /// <summary>
        /// Save To the correct pathFileName.
        /// </summary>
        public void Save(CDirLORSADEX DirLORSADEX)
        {
            // Save errors are logged and swallowed, so callers get no sign that the file was not
            // written.
            try
            {
                thisSerializable?.Save(DirLORSADEX.PathSettingsDicomMwl);
            }
            catch (Exception ex)
            {
                CLogger.Log.Error(ex);
            }
        }

        /// <summary>
        /// Intialize the default for the needed variables.
        /// </summary>
        public void InitDefaults()
        {
            // Only the filter list gets a default. Institution strings stay null and SendDelay
            // stays 0 on a fresh file.
            FilterStudyTypeList = new ObservableCollection<string>();
        }
        
        /// <summary>
        /// Verify (and update) the instance variables.
        /// </summary>
        /// <param name="serialize"></param>
        /// <param name="version"></param>
        private void OnVerify(CSerialize serialize, int version)
        {
            // All properties below read through this field and throw until a load has set it.
            thisSerializable = serialize as CConfigDicomMwl_Serializable;

            if (thisSerializable == null)
            {
                return;
            }

            // ########################
            // If version is set in versionCurrent
            // and there is a change in parameters,
            // this code should be updated.
            // ########################

            if (version <= 0)
            {
                InitDefaults();
            }
        }

        /// <summary>
        /// Getter/setter for the "FilterStudyTypeList" setting. Notify if changed.
        /// </summary>
        public ObservableCollection<string> FilterStudyTypeList
        {
            get { return thisSerializable.FilterStudyTypeList; }
            set { SetProperty(ref thisSerializable.FilterStudyTypeList, value); }
        }
        
        /// <summary>
        /// Getter/setter for the "InstitutionName" setting. Notify if changed.
        /// </summary>
        public string InstitutionName
        {
            get { return thisSerializable.InstitutionName; }
            set { SetProperty(ref thisSerializable.InstitutionName, value); }
        }

        /// <summary>
        /// Getter/setter for the "InstitutionAddress" setting. Notify if changed.
        /// </summary>
        public string InstitutionAddress
        {
            get { return thisSerializable.InstitutionAddress; }
            set { SetProperty(ref thisSerializable.InstitutionAddress, value); }
        }
        
        /// <summary>
        /// Getter/setter for the "InstitutionalDepartmentName" setting. Notify if changed.
        /// </summary>
        public string InstitutionalDepartmentName
        {
            get { return thisSerializable.InstitutionalDepartmentName; }
            set { SetProperty(ref thisSerializable.InstitutionalDepartmentName, value); }
        }

        /// <summary>
        /// Stored in whole seconds; see SendDelayMilliSeconds.
        /// </summary>
        public int SendDelay
        {
            get { return thisSerializable.SendDelay; }
            set { SetProperty(ref thisSerializable.SendDelay, value); }
        }
        /// <summary>
        /// The "SendDelay" setting in milliseconds.
        /// </summary>
        public int SendDelayMilliSeconds
        {           
            // Converts seconds to milliseconds: 5 becomes 5000. A very large value overflows int
            // without an error in an unchecked context.
            get { return SendDelay*1000; }         
        }


    }

    [Serializable]
    internal class CConfigDicomMwl_Serializable : CSerialize
    {
        // To add a new parameter, follow these steps:
        // 1) increment the versionCurrent() below.
        // 2) add a new variable here.
        // 3) update the CConfigDicomMwl class in the OnVerify method.
        public ObservableCollection<string> FilterStudyTypeList;
        public string InstitutionName;
        public string InstitutionAddress;
        public string InstitutionalDepartmentName;
        public int SendDelay;

        // No Ctor implemented since there's no special initialization needs.

        public static CConfigDicomMwl_Serializable Load(string pathFileName, Action<CSerialize, int> onVerify)
        {
            return Load<CConfigDicomMwl_Serializable>(pathFileName, onVerify);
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
