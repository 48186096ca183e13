using System;
using System.IO;
using System.Threading.Tasks;

namespace drabetia.share.dicom
{
    public class CLoggerHipaa
    {
        public enum ELogEvent
        {
            None,
            A,  // Downloaded an image.
            D,  // A user changes a dose-related notification setting
            E,  // A DICOM file was exported to a location outside of the Ion.
            M,  // A file was imported or exported to/from an external media.
            P,  // A patient record file was purged from the Ion after being stored for the interval defined in the site admin settings.
            S,  // A patient profile was successfully retrieved from a remote device via DICOM MWL
            V,  // Viewed a study list.
        }

        StreamWriter logFile = null;
        Task logTask = null;
        public void InitLogger(string configPath, string userName) { ConfigPath = configPath; UserName = userName; }

        public string ConfigPath { get; private set; }
        public string UserName { get; private set; }

        public string LogPathFileNameConfig { get { return Path.Combine(ConfigPath, "HIPAA.config"); } }
        public string LogPathFileNameData { get { return Path.Combine(ConfigPath, "HIPAA.txt"); } }

        private void CloseLogFile()
        {
            //something may be writing ... wait for it to finish
            AwaitLogTask();

            if (logFile != null)
            {
                logFile.Flush();
                logFile.Close();
                logFile = null;
            }
        }
        private void AwaitLogTask()
        {
            if (logTask != null)
            {
                logTask.GetAwaiter().GetResult();
                logTask = null;
            }
        }

        public void Log(ELogEvent logEvent, string msg)
        {
            if (logFile == null)
            {
                // The year is fixed when the file is opened. The writer stays open, so entries
                // keep going to that year's file until it is closed.
                string fileName = "HIPAA-" + DateTime.Now.ToString("yyyy") + ".txt";

                String pathFileName = Path.Combine(ConfigPath, fileName);
                logFile = File.AppendText(pathFileName);
            }

            // Each line is comma-separated as date, time, event letter, message. Commas inside the
            // message are written as they are.
            string logText = $"{DateTime.Now.ToString("yyyy-MM-dd,HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture)},{logEvent},{msg}";

            // Only one pending write is tracked. The previous write is waited for before the next
            // one replaces it.
            AwaitLogTask();
            logTask = logFile.WriteLineAsync(logText);

        }

        public void WriteLogStartInfo(string appName, string appVersion)
        {
            var text = string.Format("startup", appName, appVersion);

            Log(ELogEvent.None, text);

        }
        public void WriteLogEndInfo()
        {
            Log(ELogEvent.None, "shutdown");
            CloseLogFile();
        }

    }
}
