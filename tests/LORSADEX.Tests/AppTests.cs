using System;
using System.IO;
using drabetia.share.utils;
using lorsadex;
using lorsadex.Controller;
using lorsadex.data.config;
using Xunit;

namespace LORSADEX.Tests
{
    public class AppTests
    {
        static string ReadShared(string path)
        {
            // The logger still holds the log open for writing. Without ReadWrite and Delete
            // sharing, this open would fail.
            using (var s = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            using (var r = new StreamReader(s))
                return r.ReadToEnd();
        }

        [Fact]
        public void Init_CreatesFoldersSettingsAndLog_AndKeepsSavedSettings()
        {
            // A fresh folder per run, so no earlier settings or log are found.
            string dir = Path.Combine(Path.GetTempPath(), "lorsadex-app-" + Guid.NewGuid().ToString("N"));

            try
            {
                CGlobalsLORSADEX.Init(dir);
                // Flushes so the startup lines are on disk before the log is read.
                NLog.LogManager.Flush();

                CDirLORSADEX d = CGlobalsLORSADEX.DirLORSADEX;
                foreach (string sub in new[] { d.DirSettings, d.DirArchives, d.DirTmp, d.DirDicom, d.DirSettingsReportHeaders })
                    Assert.True(Directory.Exists(sub), sub);
                foreach (string file in new[] { d.PathSettingsScope, d.PathSettingsTests, d.PathSettingsHipaa, d.PathSettingsEmail, d.PathSettingsReport })
                    Assert.True(File.Exists(file), file);
                Assert.Same(CGlobalsLORSADEX.ConfigSettings, CConfigSettings.ConfigSettings);
                Assert.Equal(Path.Combine(dir, "Log.txt"), CLogger.LogPathFileNameData);
                Assert.Contains("Application Name: LORSADEX", ReadShared(CLogger.LogPathFileNameData));

                // A second start loads what the first one saved, rather than writing defaults over it.
                int days = CGlobalsLORSADEX.ConfigSettings.ConfigHipaa.DaysBeforeDelete + 17;
                CGlobalsLORSADEX.ConfigSettings.ConfigHipaa.DaysBeforeDelete = days;
                CGlobalsLORSADEX.ConfigSettings.Save(d);
                CGlobalsLORSADEX.Init(dir);
                Assert.Equal(days, CGlobalsLORSADEX.ConfigSettings.ConfigHipaa.DaysBeforeDelete);
            }
            finally
            {
                NLog.LogManager.Configuration = null; // closes the log file
                // Runs only after the log is closed, since an open log file would block the
                // delete.
                if (Directory.Exists(dir)) Directory.Delete(dir, true);
            }
        }

        [Theory]
        [InlineData(10.00f, 0)]     // below the table
        [InlineData(12.00f, 46)]    // between 1190 (40%) and 1206 (50%)
        [InlineData(13.80f, 100)]   // above the table
        public void BatteryPercent_FromVoltage(float volts, int percent)
        {
            // 46 lies on the straight line between the two table points. (1200 - 1190) / (1206 -
            // 1190) = 0.625 of the 10-point step gives 46.25.
            Assert.Equal(percent, PrimaryController.BatteryPercent_12VSLA(volts));
        }
    }
}
