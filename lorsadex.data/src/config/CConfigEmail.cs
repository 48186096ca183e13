using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using drabetia.share.utils;

namespace lorsadex.data.config
{
    using common;

    /// <summary>
    /// E-mail settings: server, credentials and the lists of used addresses.
    /// </summary>
    public class CConfigEmail : CNotifyPropertyChanged, IConfig
    {
        /// <summary>
        /// Every property reads through this field and throws until OnVerify has set it.
        /// </summary>
        private CConfigEmail_Serializable thisSerializable;

        public CConfigEmail()
        {
            Load(null);
        }

        public CConfigEmail(CDirLORSADEX DirLORSADEX)
        {
            Load(DirLORSADEX.PathSettingsEmail);
        }

        /// <summary>
        /// Load for a given pathfilename.
        /// </summary>
        /// <param name="pathFileName"></param>
        public void Load(string pathFileName)
        {
            // Cleared before loading so freshly loaded lists do not count as unsaved changes.
            IsDirty = false;

            CConfigEmail_Serializable.Load(pathFileName, OnVerify);
        }

        /// <summary>
        /// Save To the correct pathFileName.
        /// </summary>
        public void Save(CDirLORSADEX DirLORSADEX)
        {
            try
            {
                // Cleared before writing, so a failed save is logged and the changes are no longer
                // marked dirty.
                IsDirty = false;

                thisSerializable?.Save(DirLORSADEX.PathSettingsEmail);
            }
            catch (Exception ex)
            {
                CLogger.Log.Error(ex);
            }
        }

        /// <summary>
        /// Track when changes are made.
        /// </summary>
        public bool IsDirty { get; private set; }

        /// <summary>
        /// Save if changed.
        /// </summary>
        /// <param name="DirLORSADEX"></param>
        public void SaveOnlyIfDirty(CDirLORSADEX DirLORSADEX)
        {
            // Only list additions through SaveList set IsDirty; property setters do not, so their
            // changes need a direct Save.
            if (IsDirty)
            {
                Save(DirLORSADEX);
            }
        }

        /// <summary>
        /// Adds a non-blank, not yet present item and returns a new sorted collection. Otherwise
        /// the same list is returned unchanged. The list must not be null.
        /// </summary>
        private ObservableCollection<string> SaveList(string item, ObservableCollection<string> list)
        {
            if (!string.IsNullOrWhiteSpace(item))
            {
                // Contains is case-sensitive, so addresses differing only in case are both kept.
                if (!list.Contains(item))
                {
                    list.Add(item);
                    //Before returning, sort and update UI.
                    // For some reason it's not working trying List object. this is a hack.
                    // this way it works.
                    list = new ObservableCollection<string>(list.OrderBy(a => a));
                    IsDirty = true;
                }
            }

            return list;
        }

        public void SaveFrom(string emailFrom)
        {
            // Assigning through the property replaces the stored list and raises the change notice
            // for the new collection.
            FromList = SaveList(emailFrom, FromList);
        }

        public void SaveTo(string emailTo)
        {
            ToList = SaveList(emailTo, ToList);
        }


        /// <summary>
        /// Intialize the default for the needed variables.
        /// </summary>
        public void InitDefaults()
        {
            FromList = new ObservableCollection<string>();
            ToList = new ObservableCollection<string>();
        }

        /// <summary>
        /// Verify (and update) the instance variables.
        /// </summary>
        /// <param name="serialize"></param>
        /// <param name="version"></param>
        private void OnVerify(CSerialize serialize, int version)
        {
            thisSerializable = serialize as CConfigEmail_Serializable;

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
        /// Getter/setter for the "FromList" setting. Notify if changed.
        /// </summary>
        public ObservableCollection<string> FromList
        {
            get { return thisSerializable.FromList; }
            set { SetProperty(ref thisSerializable.FromList, value); }
        }

        /// <summary>
        /// Getter/setter for the "ToList" setting. Notify if changed.
        /// </summary>
        public ObservableCollection<string> ToList
        {
            get { return thisSerializable.ToList; }
            set { SetProperty(ref thisSerializable.ToList, value); }
        }

        public bool EnableEmail
        {
            get { return thisSerializable.EnableEmail; }
            set { SetProperty(ref thisSerializable.EnableEmail,value); }
        }

        public string ServerAddress
        {
            get { return thisSerializable.ServerAddress; }
            set { SetProperty(ref thisSerializable.ServerAddress, value); }
        }

        public int ServerPort
        {
            get { return thisSerializable.ServerPort; }
            set { SetProperty(ref thisSerializable.ServerPort, value); }
        }

        public string UserName
        {
            get { return thisSerializable.UserName; }
            set { SetProperty(ref thisSerializable.UserName, value); }
        }

        public string UserPassword
        {
            // The stored value is encrypted bytes for the local machine scope, so the settings
            // file cannot be decrypted on another computer.
            get { return CSecurity.GetString(CSecurity.Unprotect_LocalMachine(thisSerializable.UserPassword)); }
            set 
            { 
                // Set directly instead of through SetProperty because the stored bytes differ from
                // the value; the notice is raised on every set, even when unchanged.
                thisSerializable.UserPassword = CSecurity.Protect_LocalMachine(CSecurity.GetBytes(value));
                OnPropertyChanged("UserPassword");
            }
        }

        public string Body
        {
            get { return thisSerializable.Body; }
            set 
            {
                SetProperty(ref thisSerializable.Body, value);
            }
        }
    }
}
