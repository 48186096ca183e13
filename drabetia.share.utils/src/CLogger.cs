using drabetia.share.utils;
using NLog;
using NLog.Config;
using NLog.Layouts;
using System;
using System.IO;

namespace drabetia.share.utils
{
    public class CLogger
    {
        public static readonly NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Logger for echoing like a console display
        /// </summary>
        public static readonly NLog.Logger LogEcho = LogEcho1.Log;

        
        public static readonly NLog.LogLevel LogLevelInfo = NLog.LogLevel.Info;

        public static readonly NLog.LogLevel LogLevelDebug = NLog.LogLevel.Debug;

        public static readonly NLog.LogLevel LogLevelTrace = NLog.LogLevel.Trace;

        /// <summary>
        /// Parse Log Level
        /// </summary>
        /// <param name="level">string with values  Trace, Debug, Info, Warn, Error, Fatal, default</param>
        /// <returns></returns>
        public static LogLevel eLogLevelParse(string level)
        {
            LogLevel v;
            try
            {
                // Unknown or null names fall back to Debug instead of throwing.
                v = LogLevel.FromString(level);

                return v;
            }
            catch
            {
                return LogLevel.Debug;
            }
        }

        class LogEcho1
        {
            public static readonly NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();

        }


        static CLogger()
        {
            // Starts with the threshold at Trace, so every level passes until dbgLevel is changed.
            configPath = "";
            dbgLevel = LogLevelTrace;
        }

        /// <summary>
        /// need to call at least once to setup logger
        /// 
        /// Initializes Layout and Backup
        /// file
        /// Layout = "${longdate}|${processid}|${level:uppercase=true}|${logger}|${threadid}|${threadname}|${callsite:className=false:fileName=true:includeSourcePath=false:methodName=true}|${message}";
        /// 
        /// </summary>
        /// <param name="configPath">The path to save the logger setting files (may not be empty)</param>
        /// <param name="maxFileSize">the max size a log file before archiving to the next next (default: 1MB)</param>
        /// <param name="numberOfFiles">the max number of log files in a log series (default: 9)</param>
        public static void InitFileLoggerBySize(string configPath, int maxFileSize = 1024 * 1024, int numberOfFiles = 9)
        {
            CLogger.configPath = configPath;
            var config = new LoggingConfiguration();
            var logfile = new NLog.Targets.FileTarget();
            config.AddTarget("file", logfile);
            var target2 = new NLog.Targets.DebuggerTarget();
            config.AddTarget("debugger", target2);

            // The file name is taken from LogPathFileNameData, so configPath must be set first, as
            // it is just above.
            logfile.FileName = Layout.FromString(LogPathFileNameData);
            logfile.ArchiveFileName = Path.Combine(configPath, "Log{#}.txt");

            logfile.Layout = Layout.FromString("${longdate}|${processid}|${level:uppercase=true}|${logger}|${threadid}|${threadname}|${callsite:className=false:fileName=true:includeSourcePath=false:methodName=true}|${message}");

            logfile.KeepFileOpen = true;
            logfile.ConcurrentWrites = true;
            logfile.ArchiveNumbering = NLog.Targets.ArchiveNumberingMode.Rolling;
            logfile.MaxArchiveFiles = numberOfFiles;
            // Rolling numbering with MaxArchiveFiles keeps at most numberOfFiles archives of about
            // maxFileSize bytes each.
            logfile.ArchiveAboveSize = maxFileSize;         // starts new file when size exceeds maxFileSize
            logfile.OpenFileCacheTimeout = 1;

            target2.Layout = Layout.FromString("${message}");

            // The echo logger goes to the debugger with the bare message; the "*" rule also sends
            // every logger, echo included, to the file.
            config.LoggingRules.Add(new LoggingRule(LogEcho.Name, NLog.LogLevel.Trace, target2));
            config.LoggingRules.Add(new LoggingRule("*", NLog.LogLevel.Trace, logfile));
            // Assigning the configuration replaces any earlier one, so calling this again discards
            // the previous targets.
            NLog.LogManager.Configuration = config;
        }

        /// <summary>
        /// Global setting for logger levels including all output data locations
        /// </summary>
        public static NLog.LogLevel dbgLevel { get { return LogManager.GlobalThreshold; } set { LogManager.GlobalThreshold = value; } }

        /// <summary>
        /// Global
        /// </summary>
        public static string configPath { get; private set; }

        /// <summary>
        /// Path and file name of the NLog configuration file
        /// </summary>
        public static string LogPathFileNameConfig { get { return Path.Combine(configPath, "NLog.config"); } }

        /// <summary>
        /// Path and file name of the data/log file
        /// </summary>
        public static string LogPathFileNameData { get { return Path.Combine(configPath, "Log.txt"); } }

        /// <summary>
        /// Write the application name, application version, OS platform ID, 64 bit sys, 64 bit process
        /// </summary>
        /// <param name="appName">Application Name</param>
        /// <param name="appVersion">Application Version Number</param>
        public static void WriteLogStartInfo(string appName, string appVersion)
        {
            Log.Info("");
            Log.Info("");
            Log.Info("--------------------");
            Log.Info("Application Startup: {0}", DateTime.Now.ToString("yyyy/MM/dd hh:mm tt"));
            Log.Info("Application Name: {0}", appName);
            Log.Info("Application Version: {0}", appVersion);
            Log.Info("OSPlatformID: {0}", Environment.OSVersion.Platform.ToString());
            Log.Info("OSVersion VersionString: {0}", Environment.OSVersion.VersionString.ToString());
            Log.Info("OSVersion Is64BitOperatingSystem:{0}, Is64BitProcess:{1}", Environment.Is64BitOperatingSystem, Environment.Is64BitProcess);
        }
    }
}
