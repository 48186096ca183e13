using System;
using System.IO;
using drabetia.share.utils;
using lorsadex.data.config;
using lorsadex.scope;

namespace lorsadex
{
    /// <summary>
    /// Application wide state: data folders, settings, name and version, the scope window and the
    /// devices. Init runs first at start, before any window.
    /// </summary>
    public static class CGlobalsLORSADEX
    {
        public const string AppName = "LORSADEX";

        public static CDirLORSADEX DirLORSADEX { get; private set; }

        public static CConfigSettings ConfigSettings { get; private set; }

        public static lorsadex.scope.controls.ctlScopeWindow ScopeWindow { get; set; }

        public static Version AppVersionRaw { get; private set; }

        public static string AppVersion { get; private set; }

        /// <summary>
        /// Builds the data folders, starts the log file and loads the settings (writing the files
        /// that are missing). Devices are not opened here (DevicesOpen).
        /// </summary>
        /// <param name="baseDirData">data folder; null for the common application data folder</param>
        public static void Init(string baseDirData = null)
        {
            AppVersionRaw = typeof(CGlobalsLORSADEX).Assembly.GetName().Version;
            AppVersion = AppVersionFormated(AppVersionRaw);

            if (baseDirData == null)
                baseDirData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), AppName);
            DirLORSADEX = new CDirLORSADEX(AppDomain.CurrentDomain.BaseDirectory, baseDirData);

            CLogger.InitFileLoggerBySize(DirLORSADEX.baseDirData);
            CLogger.WriteLogStartInfo(AppName, AppVersion);

            ConfigSettings = new CConfigSettings(DirLORSADEX);
            ConfigSettings.Save(DirLORSADEX);
            CConfigSettings.ConfigSettings = ConfigSettings;
        }

        /// <summary>
        /// Major.Minor.Build, with .Revision only when it is not 0.
        /// </summary>
        public static string AppVersionFormated(Version v)
        {
            string revision = (v.Revision <= 0) ? "" : string.Format(".{0}", v.Revision);
            return string.Format("{0}.{1}.{2}{3}", v.Major, v.Minor, v.Build, revision);
        }

        public static void DevicesOpen()
        {
            CMedDevices.Open();
            ScopeWindow.SetMedDevices(true);
        }

        public static void DevicesClose()
        {
            ScopeWindow.SetMedDevices(false);
            CMedDevices.Close();
        }

        /// <summary>
        /// The active primary device; null while there is none (the app is locked then).
        /// </summary>
        public static IMedDevice GetMedDevicePrimaryActive()
        {
            return CMedDevices.GetMedDevicePrimaryActive(true);
        }
    }
}
