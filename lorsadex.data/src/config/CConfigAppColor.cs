using drabetia.share.utils;
using System;

namespace lorsadex.data.config
{
    /// <summary>
    /// Bindable theme colours stored in a serialisable object, whose file may be the default
    /// settings file or a named theme file.
    /// </summary>
    public class CConfigAppColor : common.CNotifyPropertyChanged
    {
        private CConfigAppColor_Serializable thisSerializable;

        /// <summary>
        /// Loading with a null path goes through OnVerify, which may apply defaults; what a null
        /// path loads depends on CSerialize.Load.
        /// </summary>
        public CConfigAppColor()
        {
            Load(null);
        }

        /// <summary>
        /// Load the default application color settings file. 
        /// </summary>
        /// <param name="DirLORSADEX"></param>
        public CConfigAppColor(CDirLORSADEX DirLORSADEX)
        {
            Load(DirLORSADEX.PathSettingsAppColor);
        }

        /// <summary>
        /// Load any file in the theme folder. The file name without extension is used as name.
        /// </summary>
        /// <param name="DirLORSADEX"></param>
        /// <param name="name"></param>
        public CConfigAppColor(CDirLORSADEX DirLORSADEX, string name)
        {
            string pathFileName = buildPathFileName(DirLORSADEX, name);

            Load(pathFileName);
        }

        /// <summary>
        /// Build the theme file name.
        /// </summary>
        private static string buildPathFileName(CDirLORSADEX DirLORSADEX, string name)
        {
            // Any extension on the name is replaced, so "Night" and "Night.txt" both map to
            // "Night.bin" in the colours folder.
            string finalName = System.IO.Path.ChangeExtension(name, ".bin");
            return System.IO.Path.Combine(DirLORSADEX.DirSettingsColors, finalName);
        }

        /// <summary>
        /// Used to load the specific file.
        /// </summary>
        /// <param name="pathFileName"></param>
        public void Load(string pathFileName)
        {    
                // The returned object is ignored; the loaded state is taken only through the
                // OnVerify callback, which sets thisSerializable.
                CConfigAppColor_Serializable.Load(pathFileName, OnVerify);
        }

        /// <summary>
        /// Save the default application color settings file. 
        /// </summary>
        /// <param name="DirLORSADEX"></param>
        public void Save(CDirLORSADEX DirLORSADEX)
        {
            Save(DirLORSADEX.PathSettingsAppColor);
        }

        /// <summary>
        /// Save any theme file. The user is usually doing this.
        /// </summary>
        public void Save(CDirLORSADEX DirLORSADEX, string name)
        {
            string pathFileName = buildPathFileName(DirLORSADEX, name);

            Save(pathFileName);
        }

        /// <summary>
        /// Save the specific settings to a specific file name.
        /// </summary>
        /// <param name="pathFileName"></param>
        public void Save(string pathFileName)
        {
            // Nothing is written if no load has yet produced a serialisable object.
            thisSerializable?.Save(pathFileName);
        }

        public void ResetThemeTan()
        {
            AppBackground = "AntiqueWhite";
            AppPanelBackground = "Tan";
        }

        public void ResetThemeBlue()
        {
            AppBackground = "AliceBlue";
            // Colour strings are stored as given; "#AC708090" is an ARGB value.
            AppPanelBackground = "#AC708090";
        }

        /// <summary>
        /// Set default colors.
        /// </summary>
        public void SetDefaultColors()
        {
            ResetThemeBlue();
        }

        /// <summary>
        /// Intialize the default for the needed variables.
        /// </summary>
        public void InitDefaults()
        {
            SetDefaultColors();
        }

        /// <summary>
        /// Verify (and update) the instance variables.
        /// </summary>
        /// <param name="serialize"></param>
        /// <param name="version"></param>
        private void OnVerify(CSerialize serialize, int version)
        {
            // Until this runs with a matching type, the property getters and setters dereference a
            // null and throw.
            thisSerializable = serialize as CConfigAppColor_Serializable;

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
                // Only a version of zero or less resets to the blue theme; any later version keeps
                // the stored colours as loaded.
                InitDefaults();
            }
        }

        public string AppBackground
        {
            get
            {
                return thisSerializable.AppBackground;
            }

            set
            {
                SetProperty(ref thisSerializable.AppBackground, value);
            }
        }

        public string AppPanelBackground
        {
            get
            {
                return thisSerializable.AppPanelBackground;
            }

            set
            {
                SetProperty(ref thisSerializable.AppPanelBackground, value);
            }
        }
    }


    [Serializable]
    internal class CConfigAppColor_Serializable : CSerialize
    {
        // To add a new parameter, follow these steps:
        // 1) increment the versionCurrent() below.
        // 2) add a new variable here.
        // 3) update the CConfigAppColor class in the OnVerify method.

        public string AppBackground, AppPanelBackground;
        // No Ctor implemented since there's no special initialization needs.

        public static CConfigAppColor_Serializable Load(string pathFileName, Action<CSerialize, int> onVerify)
        {
            return Load<CConfigAppColor_Serializable>(pathFileName, onVerify);
        }

        internal void Save(string pathFileName)
        {
            Save(pathFileName, this);
        }

        public override int versionCurrent()
        {
            // Raise this when adding a field, and handle the older version in OnVerify so old
            // files are upgraded.
            return 1;
        }
    }
}
