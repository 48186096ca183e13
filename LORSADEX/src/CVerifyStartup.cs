using System;
using System.Collections.Generic;
using System.DirectoryServices.AccountManagement;
using System.DirectoryServices.ActiveDirectory;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime;
using System.Security.Principal;
using System.Text;
using System.Windows;
using Microsoft.Win32;
using Microsoft.VisualBasic.Devices;
using drabetia.share.devstream;        // FTDI, etc
using drabetia.share.win32;           // SystemPower
using drabetia.share.utils;           // CLogger
using drabetia.share.wmi;             // CWin32_OperatingSystem

namespace lorsadex
{
    /// <summary>
    /// Runs the startup hardware and OS checks once per call and keeps the results in static state.
    /// ErrorList entries block TestsPass, while WarningList entries only show as messages.
    /// </summary>
    internal class CVerifyStartup
    {
        internal static bool IsAdmin;
        internal static string UserName;

        #region UseMinRequirements

        // Set to true only for spotty 2015 machines with some Xs for requirements, 2015 Time Capture, 2015 DRABETIA.
        internal static bool IsOK_UseMinRequirements
        {
            get
            {
                return false;
            }
        }

        #endregion

        #region Verification Constants

        /// <summary>
        /// These flags are the policy for accepted Windows versions, bitness and editions.
        /// VerifyWindows tests against them, and AddErrorOS builds its message from them, so
        /// changing a flag updates both the test and the text.
        /// </summary>
        internal static bool IsOK_OS_7
        {
            get
            {
                return false;
            }
        }
        internal static bool IsOK_OS_8
        {
            get
            {
                return false;
            }
        }
        internal static bool IsOK_OS_8_1
        {
            get
            {
                return true;
            }
        }
        internal static bool IsOK_OS_10
        {
            get
            {
                return true;
            }
        }
        internal static bool IsOK_OS_Pro
        {
            get
            {
                return true;
            }
        }
        internal static bool IsOK_OS_Home
        {
            get
            {
                return true;
            }
        }
        internal static bool IsOK_OS_X64
        {
            get
            {
                return true;
            }
        }
        internal static bool IsOK_OS_X32
        {
            get
            {
                return false;
            }
        }
        internal static bool IsOK_AutoUpdates
        {
            get
            {
                return IsOK_UseMinRequirements;
            }
        }
        internal static int IsOK_MinCores
        {
            get
            {
                return 2;
            }
        }
        /// <summary>
        /// This is compared with Environment.ProcessorCount, which counts logical processors. With
        /// 2 minimum cores it requires 4, so a dual-core CPU with two threads per core passes.
        /// </summary>
        internal static int IsOK_MinCoresLogical
        {
            get
            {
                return 2 * IsOK_MinCores;
            }
        }
        /// <summary>
        /// Both branches return the same value, so IsOK_UseMinRequirements does not change this
        /// minimum.
        /// </summary>
        internal static int IsOK_MinRamGigabytes
        {
            get
            {
                if (IsOK_UseMinRequirements)
                    return 4;

                return 4;
            }
        }
        internal static int IsOK_MinDiskSizeGigabytes
        {
            get
            {
                if (IsOK_UseMinRequirements)
                    return 50;

                return 50;
            }
        }
        internal static int IsOK_MinDiskSpaceGigabytes
        {
            get
            {
                return 1;
            }
        }
        internal static int IsOK_MinDotNet
        {
            get
            {
                return 8;
            }
        }

        #endregion

        #region Const

        private const int dotNetKey4_5 = 378389;
        private const int dotNetKey4_5_1 = 378675;
        private const int dotNetKey4_5_2 = 379893;
        private const int dotNetKey4_6 = 393295;
        private const int dotNetKey4_6_1 = 394254;
        private const int dotNetKey4_6_2 = 394802;
        private const int dotNetKey4_7 = 460798;
        private const int dotNetKey4_7_1 = 461308;
        private const int dotNetKey4_7_2 = 461808;
        private const int dotNetKey4_8 = 528040;
        private const int dotNetKey4_8_1 = 533320;

        #endregion

        internal struct dotNetVersionKeyVal
        {
            internal int k;
            internal string v;

            internal dotNetVersionKeyVal(int k, string v)
            {
                this.k = k;
                this.v = v;
            }
        }

        private static List<dotNetVersionKeyVal> dotNetVersionTable;

        #region Declarations

        internal static List<string> ErrorList { get; private set; }
        internal static List<string> WarningList { get; private set; }

        public static String DotNetVersion { get; private set; }

        #endregion

        #region Fatal Error Conditions

        /// <summary>
        /// This is true before VerifyStartup has ever run (null list). Only AddError entries (RAM
        /// and disk) make it false; every other check only warns.
        /// </summary>
        internal static bool TestsPass
        {
            get
            {
                return ErrorList == null || ErrorList.Count <= 0;
            }
        }

        /// <summary>
        /// This is true when there is anything to show, errors or warnings.
        /// </summary>
        internal static bool TestsMessages
        {
            get
            {
                return !TestsPass || (WarningList != null && WarningList.Count > 0);
            }
        }
        #endregion

        #region Error List Building

        private static void AddError(String errMsg)
        {
            // Show these messages on the splash screen and in the logfile
            ErrorList.Add(errMsg);
            CLogger.Log.Error(errMsg);
        }

        private static void AddWarning(String errMsg)
        {
            // Show these messages on the splash screen and in the logfile
            WarningList.Add(errMsg);
            CLogger.Log.Warn(errMsg);
        }

        /// <summary>
        /// Separates entries with ", ". For example, "8.1" then "10" gives "8.1, 10".
        /// </summary>
        private static void BuildString(StringBuilder sb, String s)
        {
            if (sb.Length > 0)
                sb.Append(", ");

            sb.Append(s);
        }

        /// <summary>
        /// All three parts come from the IsOK_OS_* flags, so with the current flags the text reads
        /// "(8.1, 10) (x64) (Home, Pro)". This is a warning, not an error, so an unsupported OS
        /// never fails TestsPass.
        /// </summary>
        private static void AddErrorOS(String detected)
        {
            StringBuilder sbVersion = new StringBuilder();
            StringBuilder sbBits = new StringBuilder();
            StringBuilder sbEdition = new StringBuilder();

            // Versions
            if (IsOK_OS_7) BuildString(sbVersion, "7");
            if (IsOK_OS_8) BuildString(sbVersion, "8");
            if (IsOK_OS_8_1) BuildString(sbVersion, "8.1");
            if (IsOK_OS_10) BuildString(sbVersion, "10");

            // Bitness
            if (IsOK_OS_X32) BuildString(sbBits, "x32");
            if (IsOK_OS_X64) BuildString(sbBits, "x64");

            // Editions
            if (IsOK_OS_Home) BuildString(sbEdition, "Home");
            if (IsOK_OS_Pro) BuildString(sbEdition, "Pro");

            AddWarning(String.Format("OS must be Windows version ({0}) ({1}) ({2}). Detected: {3}", sbVersion.ToString(), sbBits.ToString(), sbEdition.ToString(), detected));
        }

        private static void AddErrDotNet(String detected)
        {
            AddWarning(String.Format("Missing or invalid version of .NET ({0}). Detected: {1}", IsOK_MinDotNet, detected));
        }

        private static void AddErrorFTDI(String detected)
        {
            AddWarning(String.Format("Missing or invalid version of FTDI Driver (2.12.00, 3.02.07). Detected: {0}", detected));
        }

        private static void AddErrorRAM(Int32 detected)
        {
            AddError(String.Format("Minimum of {0} Gigabytes of RAM. Detected: {1}", IsOK_MinRamGigabytes, detected));            // Client Requirement in July 10 email
        }

        private static void AddErrorDiskSize(Int32 detected)
        {
            AddError(String.Format("Minimum of {0} Gigabytes of Hard Disk Space. Detected: {1}", IsOK_MinDiskSizeGigabytes, detected));
        }

        private static void AddErrorDiskSpace(Int32 detected)
        {
            AddError(String.Format("Minimum of {0} Gigabytes of free Hard Disk Space. Detected: {1}", IsOK_MinDiskSpaceGigabytes, detected));
        }

        private static void AddErrorDisplay(String detected)
        {
            AddWarning(String.Format("Minimum display resolution of 1366 x 768 or 1280 x 1024. Detected: {0}", detected));
        }

        private static void AddErrorCores(Int32 minCores, Int32 detected)
        {
            AddWarning(String.Format("Minimum of {0} processor cores. Detected: {1}", minCores, detected));
        }

        // 2015 only allowed itself to update for critical errors.
        private static void AddErrorUpdates()
        {
            AddWarning("Automatic Windows updates must be turned off.");
        }

        // 2015 version allowed App to be run as root.
        private static void AddErrorRoot()
        {
            AddWarning("Application must be run from a user account.");
        }

        /// <summary>
        /// This needs the lists created by VerifyStartup first, otherwise Add on a null list
        /// throws. The display check has no forced entry here.
        /// </summary>
        internal static void ForceErrors()
        {
            AddErrorOS("");
            AddErrDotNet("");
            AddErrorFTDI("");
            AddErrorRAM(0);
            AddErrorDiskSize(0);
            AddErrorDiskSpace(0);
            AddErrorCores(IsOK_MinCoresLogical, 0);
            AddErrorRoot();
        }

        #endregion

        #region Verification

        /// <summary>
        /// The lists are reset rather than replaced when they already exist, so a rerun does not
        /// stack messages from an earlier run.
        /// </summary>
        internal static void VerifyStartup()
        {
            if (ErrorList == null)
            {
                ErrorList = new List<string>();
            }
            else
            {
                ErrorList.Clear();
            }
            if (WarningList == null)
            {
                WarningList = new List<string>();
            }
            else
            {
                WarningList.Clear();
            }

            if (IsOK_UseMinRequirements)
            {
                CLogger.Log.Fatal("UseMinRequirements is true. Do not use for production.");
            }

            // Each check has its own try so that one throwing check becomes a warning and the
            // later checks still run.
            try
            {
                VerifyWindows();
            }
            catch (Exception e)
            {
                CLogger.Log.Error(e);
                AddWarning("Unhandled Exception during VerifyWindows");
            }

            try
            {
                VerifyDotNet();
            }
            catch (Exception e)
            {
                CLogger.Log.Error(e);
                AddWarning("Unhandled Exception during VerifyDotNet");
            }

            try
            {
                VerifyDriverFTDI();
            }
            catch (Exception e)
            {
                CLogger.Log.Error(e);
                AddWarning("Unhandled Exception during VerifyDriverFTDI");
            }

            try
            {
                VerifyRAM();
            }
            catch (Exception e)
            {
                CLogger.Log.Error(e);
                AddWarning("Unhandled Exception during VerifyRAM");
            }

            try
            {
                VerifyDiskSpace();
            }
            catch (Exception e)
            {
                CLogger.Log.Error(e);
                AddWarning("Unhandled Exception during VerifyDiskSpace");
            }

            try
            {
                VerifyDisplay();
            }
            catch (Exception e)
            {
                CLogger.Log.Error(e);
                AddWarning("Unhandled Exception during VerifyDisplay");
            }

            try
            {
                VerifyCores();
            }
            catch (Exception e)
            {
                CLogger.Log.Error(e);
                AddWarning("Unhandled Exception during VerifyCores");
            }

            try
            {
                VerifyRoot();
            }
            catch (Exception e)
            {
                CLogger.Log.Error(e);
                AddWarning("Unhandled Exception during VerifyRoot");
            }
        }

        #region Windows OS Version



        /// <summary>
        /// Maps a raw OS version to a display name. It is used for logging and as the caption when
        /// WMI cannot be read.
        /// </summary>
        private static String TranslateOSVersion(Version version)
        {
            // DotNet Versions
            // https://msdn.microsoft.com/en-us/library/bb822049(v=vs.110).aspx

            // Win32 Versions
            // https://msdn.microsoft.com/en-us/library/ms724832(VS.85).aspx

            // Major 6

            // Version 6.3 (Major 6, Minor 3)
            //      Windows 11 - build 22000
            //      Windows Server 2022
            //      Windows 10 - 1909, 1903, and 1809 updates
            //      Windows Server, version 1909 and 1903
            //      Windows Server 2019
            //      Windows Server, version 1809
            //      Windows 10 1803, 1709, 1703, 1609, 1607 (aka Anniversary Update)
            //      Windows Server, version 1803, 1709
            //      Windows Server 2016
            //      Windows 10
            //      Windows Server 2012 R2

            // Version 6.2 (Major 6, Minor 2)
            //      Windows Server 2012
            //      Windows 8.1
            //      Windows Server 2012 R2
            //      Windows 8.1

            // Version 6.1 (Major 6, Minor 1)
            //      Windows Server 2008 R2
            //      Windows 7
            //      Windows Server 2008 R2
            //      Windows 7 SP1
            //      Windows Server 2008 R2 SP1

            // Version 6.0 (Major 6, Minor 0)
            //      Windows Server 2008
            //      Windows Vista
            //      Windows Server 2008
            //      Windows Vista SP1 or later
            //      Windows Server 2008



            // Major 5

            // Version 5.2 (Major 5, Minor 2)
            //      Windows Server 2003
            //      Windows XP x64 Edition
            //      Windows Server 2003
            //      Windows XP x64 Edition
            //      Windows Server 2003
            //      Windows XP x64 Edition
            //      Windows Server 2003 R2
            //      Windows Server 2003 with SP1
            //      Windows XP x64 Edition SP2
            //      Windows Server 2003 SP1
            //      Windows XP x64 Edition SP2
            //      Windows Server 2003 SP2
            //      Windows XP x64 Edition SP2
            //      Windows Server 2003 R2 SP2

            // Version 5.1(Major 5, Minor 1)
            //      Windows XP
            //      Windows XP x64 Edition SP2
            //      Windows XP x64 Edition
            //      Windows XP x64 Edition
            //      Windows Server 2003 with SP1
            //      Windows Server 2003
            //      Windows XP x64 Edition SP2
            //      Windows XP Media Center Edition 2005
            //      Windows XP Professional x64 Edition SP2
            //      Windows XP Media Center Edition 2004
            //      Windows XP x64 Edition SP1
            //      Windows XP Media Center Edition 2002
            //      Windows XP SP1
            //      Windows XP Media Center Edition
            //      Windows XP SP2
            //      Windows XP SP3
            //      Windows Server 2003 SP2
            //      Windows XP Tablet PC Edition


            int major = version.Major;

            if (major == 5)
            {
                return "XP";
            }

            if (major == 6)
            {
            
                int minor = version.Minor;
                switch (minor)
                {
                    case 0:
                        return "Vista";

                    case 1:
                        return "7";

                    case 2:
                        return "8";

                    case 3:
                        return "8.1";

                    default:
                        return "8 or higher";
                }
            }

            // Windows 11 still reports major 10, minor 0, so only the build number separates it.
            // For example, 10.0.19045 gives "10" and 10.0.22000 gives "11".
            if (major == 10)
            {
                int minor = version.Minor;

                if (minor == 0)
                {
                    int build = version.Build;
                    if (build < 22000)
                    {
                        return "10";
                    }
                    else
                    {
                        return "11";
                    }
                }

                return "11 or higher";
            }

            if (major < 5)
            {
                return "before XP";
            }

            // Majors 7 to 9 and anything above 10 fall through to here.
            return "8 or higher";
        }

        public static String OperatingSystemCaption { get; private set; }
        public static String OperatingSystemVersion { get; private set; }

        /// <summary>
        /// Collects every failing condition into AddErr so that at most one combined OS warning is
        /// added.
        /// </summary>
        private static void VerifyWindows()
        {
            OperatingSystem os = Environment.OSVersion; // N/A 8.1+
            Version version = os.Version;               // 6.2
            bool AddErr;
            bool IsGoodVersion;



            // https://support.microsoft.com/en-ca/help/3057920/the-environment-osversion-method-returns-the-wrong-operating-system
            // In Windows 8.1, the OperatingSystem object returned by the Environment.OSVersion property has been modified. 
            // It no longer indicates the running version of Windows. Instead, it returns the same build number and version 
            // as the most recent operating system that the app was written to support. For example, for apps that must 
            // support Windows 8 and 8.1, the OperatingSystem object should indicate version 6.2.9200. 
            // https://github.com/dotnet/corefx/issues/3909

            // Windows 8.1 & Server 2012 R2 both indicate their version as 6.3.xxxx not 6.2.xxxx
            // Microsoft does not support version.Minor. http://msdn.microsoft.com/en-us/library/windows/desktop/ms724429(v=vs.85).aspx
            // The maxOverrideV2Supported manifest entry decides which OS value, Windows 8 or Windows 8.1 Windows 10, is seen in the Win32_OperatingSystem class. If this entry is not listed in the manifest, Windows returns the OS version of the base OS that is installed. For example, if the manifest uses Windows 8 and does not list an OS, the value for Windows 8 (Correct, version 6.2) is returned instead of the one for Windows 8.1/10 (Incorrect, version 6.3). In Windows 8.1 with Update 1 or higher and Windows 10, the value for Windows 8.1/10 (correct, version 6.3) is seen in the class, and you will not have to modify code that relies on knowing the OS version. However, existing and pre-release Windows Version Helper functions will return false. This is by design so that false positives are never returned.


            try
            {
                CWin32_OperatingSystem.Read();         // Caption = "Microsoft Windows 8.1 Pro"
                OperatingSystemCaption = CWin32_WMI_Helper.GetReadResult("Caption") as String;
                OperatingSystemVersion = CWin32_WMI_Helper.GetReadResult("Version") as String;          // Version = "6.3.9600"
            }
            catch (Exception e)
            {
                CLogger.Log.Error(e);
                // In this fallback the caption becomes a short name like "10" and the version the
                // raw Version string, so the prefix tests below still work.
                OperatingSystemCaption = TranslateOSVersion(version);
                OperatingSystemVersion = version.ToString();
            }

            AddErr = false;

            CLogger.Log.Info("CWin32_OperatingSystem.Caption: {0}", OperatingSystemCaption);
            CLogger.Log.Info("CWin32_OperatingSystem.Version: {0}", OperatingSystemVersion);
            CLogger.Log.Info("OSVersion ({0}): {1}", TranslateOSVersion(version), version.ToString());

            // Test Version EXCELLENT SUMMARY:
            // https://stackoverflow.com/questions/43510432/determine-32-bit-or-64-bit-os-using-win32api-wmi-or-c-sharp
            //Is64BitOperatingSystem  —  Environment
            //IsWow64Process          —  Kernel32
            //ProcessorArchitecture   —  SystemInfo
            //ProgramW6432 & osarch   —  EnvVariables
            //(PROCESSOR_ARCHITECTURE == "x86" && PROCESSOR_ARCHITEW6432 == "AMD64") -> OS = 64bit

            CLogger.Log.Info("Is64BitOperatingSystem: {0}", Environment.Is64BitOperatingSystem);        // new C Sharp method for .NET 4.
            // This reports the OS bitness, not the process bitness, so a 32-bit process on 64-bit
            // Windows still counts as x64.
            if (Environment.Is64BitOperatingSystem)
            {
                if (!IsOK_OS_X64)
                    AddErr = true;
            }
            else
            {
                if (!IsOK_OS_X32)
                    AddErr = true;
            }

            // The Major/Minor tests only cover 6.x, so 8.1 and 10 are also matched on the WMI
            // version string prefix. Windows 11 reports "10.", so it passes as 10.
            IsGoodVersion = false;

            if (IsOK_OS_7 && version.Major == 6 && version.Minor == 1)
            {
                IsGoodVersion = true;
            }
            else if (IsOK_OS_8 && version.Major == 6 && version.Minor == 2)
            {
                IsGoodVersion = true;
            }
            else if (IsOK_OS_8_1 && version.Major == 6 && version.Minor == 3)
            {
                IsGoodVersion = true;
            }
            else if (IsOK_OS_8_1 && !String.IsNullOrWhiteSpace(OperatingSystemVersion) && OperatingSystemVersion.StartsWith("6.3."))
            {
                IsGoodVersion = true;
            }
            else if (IsOK_OS_10 && !String.IsNullOrWhiteSpace(OperatingSystemVersion) && OperatingSystemVersion.StartsWith("10."))
            {
                IsGoodVersion = true;
            }
            if (!IsGoodVersion)
            {
                AddErr = true;
            }


            // Any caption without " Pro" or " Ult" counts as Home, including a null or empty
            // caption. While both edition flags are true, this block never sets AddErr.
            if (!String.IsNullOrWhiteSpace(OperatingSystemCaption) &&
                (OperatingSystemCaption.Contains(" Pro") || OperatingSystemCaption.Contains(" Ult")))
            {
                if (!IsOK_OS_Pro)
                {
                    AddErr = true;
                }
            }
            else
            {
                if (!IsOK_OS_Home)
                {
                    AddErr = true;
                }
            }

            if (AddErr)
            {
                AddErrorOS(OperatingSystemCaption);
            }
        }

        #endregion

        #region DotNet FrameWork

        private static void VerifyDotNet()
        {
            DotNetVersion = GetDotNetVersion();
            CLogger.Log.Info(".NET Core Version: {0}", DotNetVersion);

            Int32 histVersion;

            // Only the leading digits are parsed. For example, "8.0.11" gives 8, which passes, and
            // "10.0.0" gives 10. If GetDotNetVersion returns null, TakeWhile throws and
            // VerifyStartup records its generic VerifyDotNet warning instead.
            if (!Int32.TryParse(new string(DotNetVersion.TakeWhile(char.IsDigit).ToArray()), out histVersion) ||
                histVersion < IsOK_MinDotNet)
            {
                AddErrDotNet(DotNetVersion);
            }

            // The registry release key is only logged and never adds a warning.
            Int32? releaseKey = GetVersion45orHigherFromRegistry();
            String key45 = releaseKey.ToString() + "/" + CheckFor45DotVersion(releaseKey);
            CLogger.Log.Info(".NET Key/Version: {0}", key45);
        }

        #endregion

        #region Driver FTDI

        /// <summary>
        /// Exceptions are logged here and swallowed, so an FTDI failure never reaches
        /// VerifyStartup's warning.
        /// </summary>
        private static void VerifyDriverFTDI()
        {
            try
            {
                UInt32 libraryVersion = 0;
                String SLibraryVersion = String.Empty;

                using (FTDI ftd = new FTDI())
                {
                    if (ftd.GetLibraryVersion(ref libraryVersion) == FTDI.FT_STATUS.FT_OK)
                    {
                        // The packed version is shown as hex fields. For example, 0x00030207 gives
                        // "3.02.07" and 0x00021208 gives "2.12.08".
                        SLibraryVersion = String.Format("{0:X}.{1:X2}.{2:X2}", libraryVersion >> 16, (Byte)(libraryVersion >> 8), (Byte)libraryVersion);
                    }
                    CLogger.Log.Info("FTDI LibraryVersion: {0}", SLibraryVersion);

                    // A zero value means the version was not read, and no warning is added for it.
                    // Nonzero versions below 3.02.07 warn.
                    if (libraryVersion > 0 && libraryVersion < 0x03_02_07)      // DebugMessage Example: "2.12.08" 
                    {
                        AddErrorFTDI(SLibraryVersion);
                    }
                }
            }
            catch (Exception e)
            {
                CLogger.Log.Error(e);
            }
        }
        #endregion

        #region RAM

        private static void VerifyRAM()
        {
            ComputerInfo computerInfo = new ComputerInfo();
            // Rounds up to whole gibibytes so that memory a little under a full GiB still counts.
            // For example, 4,080,000,000 bytes is about 3.8 GiB and gives 4.
            Int32 RamGigabytes = (int)((computerInfo.TotalPhysicalMemory + (ulong)(1024 * 1024 * 1024) - 1) / (ulong)(1024 * 1024 * 1024));
            CLogger.Log.Info("TotalPhysicalMemory: {0} Gigabytes", RamGigabytes);
            if (RamGigabytes < IsOK_MinRamGigabytes)
            {
                AddErrorRAM(RamGigabytes);
            }
        }
        #endregion

        #region Disk Space


        /// <summary>
        /// 1. Verify DiskSize at install. Do Not check Free Space since client may have data first, then cardio.                                                
        /// 2. Verify DiskSpace at open & when taking pictures.                                                                                                    
        ///                                                                                                                                                                            
        /// - Error Dialog if at install.   Error Dialog w/ continue if attempting to take pictures.                                                            
        /// - https://www.wmi-extensions.com/help/default.aspx?HIDD_Win32_LogicalDisk_Size.htm                                                              
        /// </summary>                                                                                                                                                             
        private static void VerifyDiskSpace()
        {
            // Only drives named like "C:" are examined. With no such drive both totals stay 0, and
            // both disk errors are added with 0.
            DriveInfo[] drvInfo = DriveInfo.GetDrives();

            Int32 availableGigabytes = 0;
            Int32 totalGigabytes = 0;

            foreach (DriveInfo d in drvInfo)
            {
                if (d.Name.Length > 1 && d.Name[1] == ':' && d.Name.ToUpper()[0] == 'C')
                {
                    // This uses integer division, so it truncates. For example, 1.9 GiB free gives
                    // 1, and under 1 GiB gives 0.
                    availableGigabytes = (Int32)(d.AvailableFreeSpace / (1024 * 1024 * 1024));
                    totalGigabytes = (Int32)(d.TotalSize / (1024 * 1024 * 1024));

                    CLogger.Log.Info("{0} AvailableFreeSpace: {1} Gigabytes", d.Name, availableGigabytes);
                    CLogger.Log.Info("{0} TotalSize: {1} Gigabytes", d.Name, totalGigabytes);

                    // The early return needs values strictly above both minimums, at least 51 GB
                    // total and 2 GB free. Values exactly at a minimum fall through here, but the
                    // < tests below do not flag them either.
                    if (totalGigabytes > IsOK_MinDiskSizeGigabytes && availableGigabytes > IsOK_MinDiskSpaceGigabytes)
                    {
                        return;
                    }
                }
            }

            if (totalGigabytes < IsOK_MinDiskSizeGigabytes)
            {
                AddErrorDiskSize(totalGigabytes);
            }

            if (availableGigabytes < IsOK_MinDiskSpaceGigabytes)
            {
                AddErrorDiskSpace(availableGigabytes);
            }
        }


        #endregion

        #region Display

        private static void VerifyDisplay()
        {
            CLogger.Log.Info("PrimaryScreenWidth: {0}", SystemParameters.PrimaryScreenWidth);
            CLogger.Log.Info("PrimaryScreenHeight: {0}", SystemParameters.PrimaryScreenHeight);

            // WPF reports these sizes in device-independent units, not pixels. A 1920 x 1080
            // screen at 150% scaling reads as 1280 x 720 and fails. Either size pair is enough to
            // pass.
            if (SystemParameters.PrimaryScreenWidth >= 1366 && SystemParameters.PrimaryScreenHeight >= 768 ||
                SystemParameters.PrimaryScreenWidth >= 1280 && SystemParameters.PrimaryScreenHeight >= 1024 )
            {
                return;
            }
            AddErrorDisplay(String.Format("{0} x {1}", SystemParameters.PrimaryScreenWidth, SystemParameters.PrimaryScreenHeight));
        }

        #endregion

        #region Cores

        private static void VerifyCores()
        {
            int coreCount = Environment.ProcessorCount;
            if (coreCount < IsOK_MinCoresLogical)
            {
                AddErrorCores(IsOK_MinCoresLogical, coreCount);
            }
        }

        #endregion

        #region Root access

        private static void VerifyRoot()
        {
            // 2015 version allowed App to be run as root.
            IsAdmin = true;
            UserName = "";

            // IsAdmin stays true if the check throws anything other than
            // UnauthorizedAccessException, so an unknown result is reported as an admin warning.
            try
            {
                IsAdmin = IsCurrentUserAdmin(true);
            }
            catch (UnauthorizedAccessException e)
            {
                IsAdmin = false;
                CLogger.Log.Info(e);
            }
            catch (Exception e)
            {
                CLogger.Log.Error(e);
            }

            CLogger.Log.Info("User Name: {0}", UserName);
            CLogger.Log.Info("User Local admin rights: {0}", IsAdmin);

            if (IsAdmin)
            {
                AddErrorRoot();
            }
        }

        /// <param name="checkCurrentRole">
        /// Check if the current role is admin. if false, check if the user is an admin.
        /// If the current role is just the User, should be false. If elevated, should be true.
        /// </param>
        /// <remarks>
        /// https://github.com/dotnet/corefx/issues/4123
        /// </remarks>
        public static Boolean IsCurrentUserAdmin(Boolean checkCurrentRole = true)
        {
            // The true path tests the current token. Under UAC an administrator account that is
            // not elevated gives false. Also sets UserName as a side effect.
            Boolean b = false;
            using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
            {
                UserName = identity.Name;
                CLogger.Log.Info("Current User: {0}", identity.Name);

                if (checkCurrentRole)
                {
                    b = new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
                }
                else
                {
                    b = IsAdministratorNoCache(identity.Name);
                }
            }

            return b;
        }

        /// <summary>
        /// Uses the domain when the machine is joined and reachable, and otherwise the local
        /// machine. An unknown user gives false.
        /// </summary>
        private static bool IsAdministratorNoCache(string username)
        {
            PrincipalContext ctx;
            try
            {
                Domain.GetComputerDomain();
                try
                {
                    ctx = new PrincipalContext(ContextType.Domain);
                }
                catch (PrincipalServerDownException)
                {
                    // can't access domain, check local machine instead
                    ctx = new PrincipalContext(ContextType.Machine);
                }
            }
            catch (ActiveDirectoryObjectNotFoundException)
            {
                // not in a domain
                ctx = new PrincipalContext(ContextType.Machine);
            }

            var user = UserPrincipal.FindByIdentity(ctx, username);

            if (user != null)
            {
                // GetAuthorizationGroups includes nested group membership, so membership through
                // another group also counts.
                return user.GetAuthorizationGroups().Any(principal =>
                    principal.Sid.IsWellKnown(WellKnownSidType.AccountAdministratorSid) ||
                    principal.Sid.IsWellKnown(WellKnownSidType.BuiltinAdministratorsSid) ||
                    principal.Sid.IsWellKnown(WellKnownSidType.AccountDomainAdminsSid) ||
                    principal.Sid.IsWellKnown(WellKnownSidType.AccountEnterpriseAdminsSid));
            }

            return false;
        }

        /// <summary>
        /// Gets the DotNetVersion, by digging into the assembly location path
        /// for the known DotNet location pattern.
        /// </summary>
        /// <returns>null if not found.</returns>
        public static string GetDotNetVersion()
        {
            return GetNetCoreVersion();
        }

        /// <summary>
        /// determine the NetCore version under which the current code is running.
        /// </summary>
        /// <remarks>https://stackoverflow.com/a/60428724/92441</remarks>
        /// <returns>Name of DotNetCore Folder that the runtime is loaded from.</returns>
        public static string GetNetCoreVersion()
        {
            var assembly = typeof(GCSettings).GetTypeInfo().Assembly;
            var assemblyPath = assembly.Location.Split(@"/\".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            int netCoreAppIndex = Array.IndexOf(assemblyPath, "Microsoft.NETCore.App");
            if (netCoreAppIndex > 0 && netCoreAppIndex < assemblyPath.Length - 2)
                return assemblyPath[netCoreAppIndex + 1];
            return null;
        }

        /// <summary>
        /// Reads the 32-bit registry view. A missing key or value returns 0, not null.
        /// </summary>
        private static Int32? GetVersion45orHigherFromRegistry()
        {
            // Opens the registry key for the .NET Framework entry.
            using (RegistryKey ndpKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32)
                  .OpenSubKey("SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\v4\\Full\\"))
            {
                if (ndpKey != null && ndpKey.GetValue("Release") != null)
                {
                    return (Int32?)ndpKey.GetValue("Release");
                }
                else
                {
                    return 0; // .NET Framework 4.5 not detected
                }
            }
        }

        /// <summary>
        /// The table is ordered newest first, so the first key not above releaseKey wins. For
        /// example, 528040 gives "4.8" and 533325 gives "4.8.1+ 533325". Zero or null matches
        /// nothing and gives "4-" plus the key.
        /// </summary>
        private static String CheckFor45DotVersion(Int32? releaseKey)
        {
            if (dotNetVersionTable == null)
            {
                dotNetVersionTable = new List<dotNetVersionKeyVal> {
    
                    new dotNetVersionKeyVal (dotNetKey4_8_1, "4.8.1"),
                    new dotNetVersionKeyVal (dotNetKey4_8, "4.8"),
                    new dotNetVersionKeyVal (dotNetKey4_7_2, "4.7.2"),
                    new dotNetVersionKeyVal (dotNetKey4_7_1, "4.7.1"),
                    new dotNetVersionKeyVal (dotNetKey4_7, "4.7"),
                    new dotNetVersionKeyVal (dotNetKey4_6_2, "4.6.2"),
                    new dotNetVersionKeyVal (dotNetKey4_6_1, "4.6.1"),
                    new dotNetVersionKeyVal (dotNetKey4_6, "4.6"),
                    new dotNetVersionKeyVal (dotNetKey4_5_2, "4.5.2"),
                    new dotNetVersionKeyVal (dotNetKey4_5_1, "4.5.1"),
                    new dotNetVersionKeyVal (dotNetKey4_5, "4.5"),
                };
            }

            foreach (var item in dotNetVersionTable)
            {
                if (releaseKey >= item.k)
                {
                    var version = item.v;
                    if (releaseKey > item.k)
                    {
                        version += "+ " + releaseKey.ToString();
                    }
                    return version;
                }
            }

            // If record not found in table, update table from: 
            // https://blogs.msdn.microsoft.com/robertdahlfors/2014/02/24/determine-installed-net-versions/#comment-11

            return "4-" + releaseKey.ToString();
        }

        #endregion

        #endregion
    }
}
