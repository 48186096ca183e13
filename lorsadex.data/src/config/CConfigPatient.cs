using System;
using System.Linq;
using System.Collections.ObjectModel;
using drabetia.share.utils;
using lorsadex.data.config;
using lorsadex.data.common;

namespace lorsadex.data.config
{
    /// <summary>
    /// Holds the patient-report drop-down lists and the set of report fields to hide.
    /// </summary>
    public class CConfigPatient : CNotifyPropertyChanged, IConfig
    {
        CConfigPatient_Serializable thisSerializable = null;

        #region Site.Hide' tagname modifiers
        /// <summary>
        /// These strings are what is stored in HideSiteList; renaming one makes saved hide choices
        /// stop matching.
        /// </summary>
        string idxHideExaminedBy1 = "HideExaminedBy1";
        string idxHideReadBy1 = "HideReadBy1";
        string idxHideReferredBy1 = "HideReferredBy1";
        string idxHideReferredBy2 = "HideReferredBy2";
        string idxHideStudyDescription = "HideStudyDescription";
        string idxHideRoom = "HideRoom";
        string idxHidePatientStudyID = "HidePatientStudyID";
        #endregion

        #region Create

        public CConfigPatient()
        {
            Load(null);
        }

        public CConfigPatient(CDirLORSADEX DirLORSADEX)
        {
            Load(DirLORSADEX.PathSettingsPatient);
        }

        public void Load(string pathFileName)
        {
            // Cleared before loading, so any dirty mark set while defaults are applied in the
            // callback stays set and those defaults are saved by SaveOnlyIfDirty.
            IsDirty = false; // We will throw away the initial config changes

            CConfigPatient_Serializable.Load(pathFileName, OnVerify);
        }

        public void Save(CDirLORSADEX DirLORSADEX)
        {
            try
            {
                IsDirty = false;

                if (thisSerializable != null)
                {
                    thisSerializable.Save(DirLORSADEX.PathSettingsPatient);
                }
            }
            catch (Exception exc)
            {
                CLogger.Log.Error(exc);
            }
        }
        #endregion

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

        /// <summary>
        /// Add an item to serializable list, keeping it sorted
        /// </summary>
        /// <param name="item"></param>
        /// <param name="list"></param>
        /// <returns></returns>
        ObservableCollection<string> SaveList(string item, ObservableCollection<string> list)
        {
            // The list must not be null. Blank or duplicate items return the same list and leave
            // IsDirty unchanged.
            if (!string.IsNullOrWhiteSpace(item))
            {
                if (!list.Contains(item))
                {
                    list.Add(item);
                    // A new sorted collection is returned instead of sorting in place, so callers
                    // must assign the result back; e.g. adding "Adams" to {"Baker","Cole"} returns
                    // {"Adams","Baker","Cole"}.
                    list = new ObservableCollection<string>(list.OrderBy(a => a));
                    IsDirty = true;
                }
            }

            return list;
        }

        /// <summary>
        /// Assigning through the property raises change notification, so bound drop-downs pick up
        /// the new sorted list.
        /// </summary>
        public void SaveExaminedBy(string DocTech)
        {
            ExaminedByList = SaveList(DocTech, ExaminedByList);
        }

        public void SaveReadBy(string DocTech)
        {
            ReadByList = SaveList(DocTech, ReadByList);
        }

        public void SaveReferredBy(string DocTech)
        {
            ReferredByList = SaveList(DocTech, ReferredByList);
        }

        public void SaveDescription(string Description)
        {
            DescriptionList = SaveList(Description, DescriptionList);
        }

        void VerifyData()
        {
            // Guards against files that saved a null list; existing entries are kept.
            if (ReadByList == null) ReadByList = new ObservableCollection<string>();
            if (ReferredByList == null) ReferredByList = new ObservableCollection<string>();
            if (ExaminedByList == null) ExaminedByList = new ObservableCollection<string>();
            if (DescriptionList == null) DescriptionList = new ObservableCollection<string>();
            if (HideSiteList == null) HideSiteList = new ObservableCollection<string>();
        }

        /// <summary>
        /// Replaces all lists, wiping user entries; only used for new or reset data.
        /// </summary>
        public void InitDefaults()
        {
            ReadByList = new ObservableCollection<string>();
            ReferredByList = new ObservableCollection<string>();
            ExaminedByList = new ObservableCollection<string>();
            DescriptionList = new ObservableCollection<string>();
            HideSiteList = new ObservableCollection<string>();
            HideSiteList.Add(idxHideReferredBy2); // hide referred 2 and study description by default
            HideSiteList.Add(idxHideStudyDescription);
        }

        /// <summary>
        /// A file whose saved version is older than current is reset to defaults instead of being
        /// upgraded.
        /// </summary>
        void OnVerify(CSerialize serialize, int version)
        {
            thisSerializable = serialize as CConfigPatient_Serializable;

            if (thisSerializable == null)
            {
                return;
            }

            if (version > 0 && version < thisSerializable.versionCurrent())
            {
                // Delete old version, this will be default settings until new version is saved
                CLogger.Log.Info($"Resetting Config Patient because of obsolete version - old: {version} new: {thisSerializable.versionCurrent()}");
                thisSerializable = new CConfigPatient_Serializable();
                version = 0;
            }

            if (version <= 0)
            {
                InitDefaults();
            }
            // Runs after a reset too, so every list property is non-null once loading succeeds.
            VerifyData();
        }

        #region Publics

        #region Drop-down lists

        /// <summary>
        /// Drop-down list
        /// </summary>
        public ObservableCollection<string> ExaminedByList
        {
            get { return thisSerializable.ExaminedByList; }
            set { SetProperty(ref thisSerializable.ExaminedByList, value); }
        }

        /// <summary>
        /// Drop-down list
        /// </summary>
        public ObservableCollection<string> ReadByList
        {
            get { return thisSerializable.ReadByList; }
            set { SetProperty(ref thisSerializable.ReadByList, value); }
        }

        /// <summary>
        /// Drop-down list
        /// </summary>
        public ObservableCollection<string> ReferredByList
        {
            get { return thisSerializable.ReferredByList; }
            set { SetProperty(ref thisSerializable.ReferredByList, value); }
        }

        /// <summary>
        /// Drop-down list
        /// </summary>
        public ObservableCollection<string> DescriptionList
        {
            get { return thisSerializable.DescriptionList; }
            set { SetProperty(ref thisSerializable.DescriptionList, value); }
        }

        /// <summary>
        /// List of sites/fields to hide
        /// </summary>
        public ObservableCollection<string> HideSiteList
        {
            get { return thisSerializable.HideSiteList; }
            set { SetProperty(ref thisSerializable.HideSiteList, value); }
        }
        /// <summary>
        /// true if HideSiteList contains this name; false otherwise
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool HideSiteListGet(string name)
        {
            // Throws if HideSiteList is null; VerifyData normally prevents that after load.
            return thisSerializable.HideSiteList.Contains(name);
        }
        /// <summary>
        /// Add or remove this name into HideSiteList
        /// </summary>
        /// <param name="name"></param>
        /// <param name="hide"></param>
        public void HideSiteListSet(string name, bool hide)
        {
            bool hideLocal = HideSiteListGet(name);
            if (hide)
            {
                // The contains check keeps the list free of duplicate names.
                if (!hideLocal) thisSerializable.HideSiteList.Add(name);
            }
            else
            {
                if (hideLocal) thisSerializable.HideSiteList.Remove(name);
            }
        }
        #endregion

        #region Hidden Sites
        /// <summary>
        /// Hide HideExaminedBy1 field so it will not be displayed in Report
        /// </summary>
        public bool HideExaminedBy1
        {
            get { return HideSiteListGet(idxHideExaminedBy1); }
            set
            {
                HideSiteListSet(idxHideExaminedBy1, value);
                // Notification is raised by hand because the value lives in HideSiteList, not in a
                // backing field.
                OnPropertyChanged(nameof(HideExaminedBy1));
            }
        }
        /// <summary>
        /// Hide HideReadBy1 field so it will not be displayed in Report
        /// </summary>
        public bool HideReadBy1
        {
            get { return HideSiteListGet(idxHideReadBy1); }
            set
            {
                HideSiteListSet(idxHideReadBy1, value);
                OnPropertyChanged(nameof(HideReadBy1));
            }
        }
        /// <summary>
        /// Hide HideReferredBy1 field so it will not be displayed in Report
        /// </summary>
        public bool HideReferredBy1
        {
            get { return HideSiteListGet(idxHideReferredBy1); }
            set
            {
                HideSiteListSet(idxHideReferredBy1, value);
                OnPropertyChanged(nameof(HideReferredBy1));
            }
        }
        /// <summary>
        /// Hide HideReferredBy2 field so it will not be displayed in Report
        /// </summary>
        public bool HideReferredBy2
        {
            get { return HideSiteListGet(idxHideReferredBy2); }
            set
            {
                HideSiteListSet(idxHideReferredBy2, value);
                OnPropertyChanged(nameof(HideReferredBy2));
            }
        }
        /// <summary>
        /// Hide HideStudyDescription field so it will not be displayed in Report
        /// </summary>
        public bool HideStudyDescription
        {
            get { return HideSiteListGet(idxHideStudyDescription); }
            set
            {
                HideSiteListSet(idxHideStudyDescription, value);
                OnPropertyChanged(nameof(HideStudyDescription));
            }
        }
        /// <summary>
        /// Hide HideRoom field so it will not be displayed in Report
        /// </summary>
        public bool HideRoom
        {
            get { return HideSiteListGet(idxHideRoom); }
            set
            {
                HideSiteListSet(idxHideRoom, value);
                OnPropertyChanged(nameof(HideRoom));
            }
        }
        /// <summary>
        /// Hide HidePatientStudyID field so it will not be displayed in Report
        /// </summary>
        public bool HidePatientStudyID // UnitNumber
        {
            get { return HideSiteListGet(idxHidePatientStudyID); }
            set
            {
                HideSiteListSet(idxHidePatientStudyID, value);
                OnPropertyChanged(nameof(HidePatientStudyID));
            }
        }
        #endregion

        /// <summary>
        /// Patient Study ID label e.g. UnitNbr or MRN
        /// </summary>
        public string LabelPatientStudyID
        {
            get { return thisSerializable.LabelPatientStudyID; }
            set { SetProperty(ref thisSerializable.LabelPatientStudyID, value); }
        }

        #endregion
    }
}
