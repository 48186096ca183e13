using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using lorsadex.data.config;
using lorsadex.data.filer;
using lorsadex.data.scope.wave;
using lorsadex.data.study;
using Newtonsoft.Json.Linq;
using Xunit;

namespace LORSADEX.Tests
{
    public class DataTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own folder. Dispose
        /// removes it.
        /// </summary>
        readonly string root = Path.Combine(Path.GetTempPath(), "lorsadex-data-" + Guid.NewGuid().ToString("N"));
        readonly CDirLORSADEX dir;

        public DataTests() { dir = new CDirLORSADEX(Path.Combine(root, "exe"), Path.Combine(root, "data")); }

        /// <summary>
        /// Recursive delete. It throws if a test left a file open in root.
        /// </summary>
        public void Dispose() { Directory.Delete(root, true); }

        /// <summary>Progress that reports on the calling thread, so the test sees every report in order.</summary>
        class SyncProgress : IProgress<CFilerIndexRec>
        {
            public readonly List<CFilerIndexRec> Reports = new();
            readonly Action<CFilerIndexRec> then;
            public SyncProgress(Action<CFilerIndexRec> then) { this.then = then; }
            public void Report(CFilerIndexRec value) { Reports.Add(value); then(value); }
        }

        /// <summary>
        /// First throws when no site matches, so a missing region fails the test at this point.
        /// </summary>
        static CSite Site(CTest test, eRegionLocation location, eRegionAttribute side) =>
            test.Sites.First(s => s.Region.Location == location && s.Region.IsAttribute(side));

        static CStudy NewStudy(string last, DateTime created)
        {
            CStudy study = new CStudy(eStudyType.L);
            study.StudyRec.StudyDateTimeCreated = created;
            study.Patient.PatientNameLast = last;
            study.Patient.PatientNameFirst = "Ann";
            study.Patient.PatientDOB = new DateTime(1950, 3, 4);
            study.History.PrimaryIndication.Answer = "Claudication";
            study.History.QuestionList.Add(new CQuestion { Question = "Smoke", AnswerList = "NeverPreviousCurrent", Answer = "Previous" });
            study.History.Notes.NoteData = "history note";
            study.Clinic.ReadBy1 = "Dr. Who";

            CTest test = study.Tests.GetTest(eTestType.lABI, true);
            // Even with create set, asking for Patient returns null.
            Assert.Null(study.Tests.GetTest(eTestType.Patient, true));
            test.Notes.NoteData = "test note";
            // Right brachial is 120 and right posterior tibial 108. The index tests below build on
            // these values.
            test.SaveManualPressure(study, Site(test, eRegionLocation.brachial, eRegionAttribute.right), 0, "120");
            test.SaveManualPressure(study, Site(test, eRegionLocation.ankleTibialPosterior, eRegionAttribute.right), 0, "108");
            // Sample rate 100, checked after the read. The 250 samples repeat 0 to 49 five times,
            // so their order is checked too.
            CWave wave = new CWave(100, -1000, 1000, eModality.PVR);
            for (int i = 0; i < 250; i++) wave.Enqueue(i % 50);
            test.GetSiteData(study, Site(test, eRegionLocation.ankleTibialPosterior, eRegionAttribute.left), save: true)
                .SaveWaves(eAcquireMode.Wave, new CWaves(wave), 0);
            return study;
        }

        [Fact]
        public void StudySavedAndReadBackEqual()
        {
            CStudy study = NewStudy("Smith", DateTime.Now);
            CFiler.StudyWrite(study, dir);
            // A normal write clears the dirty flag.
            Assert.False(study.IsDataDirty);

            // Reading needs only the relative path in the record.
            CStudy read = CFiler.StudyRead(dir, new CFilerIndexRec { PathRelative = CFiler.StudyPathRelative(study) });
            Assert.Equal(0, read.CountFileReadErrors);
            Assert.Equal(study.StudyRec.StudyGUID, read.StudyRec.StudyGUID);
            Assert.Equal("Smith, Ann", read.Patient.FormatPatientName());
            Assert.Equal(study.Patient.PatientDOB, read.Patient.PatientDOB);
            Assert.Equal("Claudication", read.History.PrimaryIndication.Answer);
            Assert.Equal("Previous", read.History.QuestionList.Single().Answer);
            Assert.Equal("history note", read.History.Notes.NoteData);
            Assert.Equal("Dr. Who", read.Clinic.ReadBy1);

            CTest test = read.Tests.GetTest(eTestType.lABI);
            Assert.Equal("test note", test.Notes.NoteData);
            float pressure = 0;
            Assert.True(test.GetSiteData(read, Site(test, eRegionLocation.ankleTibialPosterior, eRegionAttribute.right)).GetPressure(0, ref pressure));
            Assert.Equal(108f, pressure);
            CWave wave = test.GetSiteWaves(read, Site(test, eRegionLocation.ankleTibialPosterior, eRegionAttribute.left), 0, eAcquireMode.Wave).GetWave(eModality.Wave);
            Assert.Equal(Enumerable.Range(0, 250).Select(i => (float)(i % 50)), wave.ToList());
            Assert.Equal(100m, wave.SampleRate);

            // A path with no file reads as null instead of throwing.
            Assert.Null(CFiler.StudyRead(dir, new CFilerIndexRec { PathRelative = "rec00000000.LORSADEX" }));
        }

        [Fact]
        public async Task QuickSaveRecoveredOnceThenGone()
        {
            CStudy study = NewStudy("Quick", DateTime.Now);
            await CFilerQuick.StudyWriteQuickAsync(study, dir);

            CStudy recovered = CFilerQuick.StudyReadQuick(dir);
            Assert.Equal("Quick", recovered.Patient.PatientNameLast);
            // A recovered quick save is dirty, since the archive does not hold it yet.
            Assert.True(recovered.IsDataDirty);
            // Recovery consumes the quick save: a second read finds nothing.
            Assert.Null(CFilerQuick.StudyReadQuick(dir));

            // A normal save drops a quick save made before it.
            await CFilerQuick.StudyWriteQuickAsync(study, dir);
            // A normal save made after a quick save removes that quick save.
            CFiler.StudyWrite(study, dir);
            Assert.Null(CFilerQuick.StudyReadQuick(dir));
        }

        [Fact]
        public async Task IndexRebuiltFromFilesAndOldStudyDeleted()
        {
            // 2 and 40 days old fall on either side of the 30-day limit used below.
            CStudy recent = NewStudy("Recent", DateTime.Now.AddDays(-2));
            CStudy old = NewStudy("Old", DateTime.Now.AddDays(-40));
            CFiler.StudyWrite(recent, dir);
            CFiler.StudyWrite(old, dir);

            CFilerIndex index = new CFilerIndex(dir);
            SyncProgress progress = null;
            // The first report is null and is skipped; the others add their record to the index.
            progress = new SyncProgress(rec => { if (rec != null) index.AddFileToIndexGuiThread(rec); });
            await index.RebuildIndexAsync(CancellationToken.None, progress);
            Assert.Null(progress.Reports[0]);
            Assert.Equal(2, index.RebuildIndexCount);
            Assert.Equal(new[] { "Old", "Recent" }, index.StudyRecs.Select(r => r.NameLast).OrderBy(n => n));

            CancellationTokenSource cts = new CancellationTokenSource();
            // Cancels on the first report, so the rebuild throws and makes no further reports.
            SyncProgress cancelling = new SyncProgress(rec => cts.Cancel());
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => index.RebuildIndexAsync(cts.Token, cancelling));
            Assert.Single(cancelling.Reports);

            // Rebuilt again so the index is complete before it is saved.
            await index.RebuildIndexAsync(CancellationToken.None, progress);
            index.SaveIndex();
            // Only the 40-day-old study is removed: the count is 1, its file is gone, and the
            // saved index no longer lists it.
            Assert.Equal(1, index.DeleteOldStudies(30));
            Assert.False(File.Exists(Path.Combine(dir.DirArchives, CFiler.StudyPathRelative(old))));
            CFilerIndex reloaded = new CFilerIndex(dir);
            reloaded.LoadIndex();
            Assert.Equal("Recent", reloaded.StudyRecs.Single().NameLast);
        }

        [Fact]
        public void StudiesImportedFromDriveOnceEach()
        {
            // Export's folder on a drive, with a study in a subfolder and its JSON copy beside it.
            string export = Path.Combine(root, "drive", "LORSADEX_export");
            CStudy a = NewStudy("DriveA", DateTime.Now), b = NewStudy("DriveB", DateTime.Now);
            Directory.CreateDirectory(Path.Combine(export, "JSON"));
            CFiler.StudyWriteAbsolute(a, dir, false, Path.Combine(export, Path.GetFileName(CFiler.StudyPathRelative(a))));
            CFiler.StudyWriteAbsolute(b, dir, false, Path.Combine(export, "JSON", Path.GetFileName(CFiler.StudyPathRelative(b))));
            // A JSON copy of b under another name. The walk still counts two studies, not three.
            File.WriteAllText(Path.Combine(export, "JSON", "rec00000001.json"), CFilerJson.ConvertToJson(b));

            CFilerIndex index = new CFilerIndex(dir);
            Assert.Equal(2, index.WalkImport(export));
            Assert.Equal("DriveB", CFiler.StudyRead(dir, index.StudyRecs.Single(r => r.NameLast == "DriveB")).Patient.PatientNameLast);

            // Importing again skips both, which the archive now holds; the index keeps one record each.
            Assert.Equal(0, index.WalkImport(export));
            CFilerIndex reloaded = new CFilerIndex(dir);
            reloaded.LoadIndex();
            Assert.Equal(new[] { "DriveA", "DriveB" }, reloaded.StudyRecs.Select(r => r.NameLast).OrderBy(n => n));
        }

        [Fact]
        public void ImportKeepsStudyArchiveHolds()
        {
            // An export without patient data, of a study the archive holds, has the same file name.
            CStudy study = NewStudy("Local", DateTime.Now);
            CFiler.StudyWrite(study, dir);
            string export = Path.Combine(root, "drive", "LORSADEX_export");
            Directory.CreateDirectory(export);
            // Patient data is stripped; the export file name stays the same.
            study.Patient = new CPatient();
            CFiler.StudyWriteAbsolute(study, dir, false, Path.Combine(export, Path.GetFileName(CFiler.StudyPathRelative(study))));

            // The file already exists in the archive, so it is skipped and the archived copy keeps
            // its patient.
            Assert.Equal(0, new CFilerIndex(dir).WalkImport(export));
            Assert.Equal("Local", CFiler.StudyRead(dir, new CFilerIndexRec { PathRelative = CFiler.StudyPathRelative(study) }).Patient.PatientNameLast);
        }

        [Fact]
        public void DeletedStudyGoneAfterReload()
        {
            CStudy study = NewStudy("Gone", DateTime.Now);
            CFiler.StudyWrite(study, dir);
            CFilerIndex index = new CFilerIndex(dir);
            // The record must be in the index before it can be deleted.
            index.SaveStudyIndex(study);

            index.DeleteStudy(index.StudyRecs.Single());
            // LoadIndex reads from disk, so the delete must also have updated the saved index.
            index.LoadIndex();
            Assert.Empty(index.StudyRecs);
        }

        [Fact]
        public void TestsOfferedForStudyTypeAndSettings()
        {
            // As PrimaryController.OnCanExecuteTest decides for the study menus.
            CStudy study = NewStudy("Menu", DateTime.Now);
            CConfigTests configTests = new CConfigSettings(dir).ConfigTests;
            // Existing data always offers a test. Otherwise it must be valid for the study type
            // and not hidden.
            bool Offered(eTestType t) => study.Tests.HasData(t) ||
                (CTest.IsTestTypeValidForStudyType(t, study.StudyRec.StudyType) && configTests.IsTestVisible(t));

            Assert.True(Offered(eTestType.lPVR));
            // uPVR and vReflux are not valid for a study of type L.
            Assert.False(Offered(eTestType.uPVR));
            Assert.False(Offered(eTestType.vReflux));

            // Hidden in the test settings: not offered, unless the study already has its data; reset shows it again.
            configTests.ConfigTest(eTestType.lPVR).Hide = true;
            configTests.ConfigTest(eTestType.lABI).Hide = true;
            Assert.False(Offered(eTestType.lPVR));
            // lABI is hidden, but the study already has its data, so it is still offered.
            Assert.True(Offered(eTestType.lABI));
            // The list is reset in place, which clears the hide flags.
            CConfigTests.CreateDefaultTestList(configTests.ConfigTestList);
            Assert.True(Offered(eTestType.lPVR));
        }

        [Fact]
        public void StudyExportedAsJsonAndXml()
        {
            CStudy study = NewStudy("Jones", DateTime.Now);
            string json = CFilerJson.ConvertToJson(study);
            Assert.Contains("\"PatientNameLast\": \"Jones\"", json);
            Assert.Contains("\"ManualPressure\": \"108\"", json);
            Assert.Contains("\"NoteData\": \"test note\"", json);

            CTest seg = study.Tests.GetTest(eTestType.lSegPressures, true);
            seg.SaveManualPressure(study, Site(seg, eRegionLocation.ankleTibialPosterior, eRegionAttribute.left), 0, "95");
            lorsadex.data.export.CExportStudy.ExportXML(study, root);
            // Whitespace between tags is collapsed, so the checks do not depend on indentation.
            string xml = System.Text.RegularExpressions.Regex.Replace(File.ReadAllText(
                Path.Combine(root, Path.GetFileNameWithoutExtension(CFiler.StudyPathRelative(study)), "master.xml")), @">\s+<", "><");
            Assert.Contains("<SiteID>T-47600</SiteID><SampleType>Pressure</SampleType><Description>Ankle Tibial Posterior</Description>", xml);
            Assert.Contains("<Side>Left</Side><Reading><ReadingID></ReadingID><ReadingValue>95</ReadingValue>", xml);
        }

        [Fact]
        public void ExportedDatesFixedUnderAnyCulture()
        {
            CStudy study = NewStudy("Culture", new DateTime(2024, 5, 6, 7, 8, 9));
            // InvariantCulture is read-only, so a clone is changed. The odd separators would show
            // in any culture-dependent output.
            CultureInfo was = CultureInfo.CurrentCulture, culture = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            culture.DateTimeFormat.DateSeparator = "-";
            culture.DateTimeFormat.TimeSeparator = ".";
            CultureInfo.CurrentCulture = culture;
            try { lorsadex.data.export.CExportStudy.ExportXML(study, root); }
            finally { CultureInfo.CurrentCulture = was; }
            string xml = File.ReadAllText(Path.Combine(root, Path.GetFileNameWithoutExtension(CFiler.StudyPathRelative(study)), "master.xml"));
            // Slash and colon appear despite the culture, so the export format is fixed.
            Assert.Contains("<DateOfBirth>1950/03/04</DateOfBirth>", xml);
            Assert.Contains("<StudyDateTime>2024/05/06 07:08:09</StudyDateTime>", xml);
        }

        [Fact]
        public void WavesCopyKeepsBrachialIndex()
        {
            CWaves waves = new CWaves(new CWave()) { BrachialIndex = "0.80" };
            Assert.Equal("0.80", waves.CloneDeep().BrachialIndex);
        }

        [Fact]
        public void PressureAndBrachialIndex()
        {
            CStudy study = NewStudy("Bi", DateTime.Now);
            CTest test = study.Tests.GetTest(eTestType.lABI);
            // The "stale" start values show that each call overwrites both outputs.
            string pressure = "stale", bi = "stale";

            // The higher brachial pressure (135 over 120) is the reference; the brachial site itself gets no index.
            test.SaveManualPressure(study, Site(test, eRegionLocation.brachial, eRegionAttribute.left), 0, "135");
            test.CalculatePressureBI(null, study, Site(test, eRegionLocation.ankleTibialPosterior, eRegionAttribute.right), 0, ref pressure, ref bi);
            Assert.Equal("108", pressure);
            // Formatted with F2 under the current culture, the same way the expected value is
            // built.
            Assert.Equal((0.80).ToString("F2"), bi);
            test.CalculatePressureBI(null, study, Site(test, eRegionLocation.brachial, eRegionAttribute.right), 0, ref pressure, ref bi);
            Assert.Equal("120", pressure);
            // A brachial site reports its own pressure but no index.
            Assert.Null(bi);

            // Without any brachial pressure there is no index; a site without data gives nothing.
            test.SaveManualPressure(study, Site(test, eRegionLocation.brachial, eRegionAttribute.right), 0, "");
            test.SaveManualPressure(study, Site(test, eRegionLocation.brachial, eRegionAttribute.left), 0, "NC");
            test.CalculatePressureBI(null, study, Site(test, eRegionLocation.ankleTibialPosterior, eRegionAttribute.right), 0, ref pressure, ref bi);
            Assert.Equal("108", pressure);
            Assert.Null(bi);
            test.CalculatePressureBI(null, study, Site(test, eRegionLocation.anklePedisDorsalis, eRegionAttribute.left), 0, ref pressure, ref bi);
            // A site without data sets the pressure to null.
            Assert.Null(pressure);
        }

        [Fact]
        public void SettingsDefaultsSavedLoadedAndOldVersionsReset()
        {
            CConfigSettings settings = new CConfigSettings(dir);
            Assert.Equal(40, settings.ConfigScope.GridSizeHeightMM);
            Assert.Equal(11m, settings.ConfigReport.PageHeight);
            Assert.Equal("Edema", settings.ConfigHistory.QuestionList[0].Question);
            CTest abi = settings.ConfigTests.ConfigTest(eTestType.lABI);
            // Default lABI has 6 sites; Sites[1] is the brachial site checked after the reload.
            Assert.Equal(6, abi.Sites.Count);
            Assert.True(settings.ConfigTests.IsTestVisible(eTestType.lABI));

            settings.ConfigScope.GridSizeHeightMM = 50;
            settings.ConfigScope.GetScopeChanSettings(eModule.Doppler, eAcquireMode.Wave).LPF = 33;
            settings.ConfigReport.FontFamily = "Arial";
            abi.Hide = true;
            abi.Sites[1].Hide = true;
            settings.ConfigHistory.QuestionList[0].Question = "Swelling";
            settings.ConfigPatient.SaveExaminedBy("Dr. A");
            settings.ConfigEmail.ServerAddress = "127.0.0.1";
            settings.ConfigHipaa.DaysBeforeDelete = 30;
            settings.ConfigDicomMwl.InstitutionName = "Clinic";
            settings.ConfigAppColor.AppBackground = "#FF102030";
            settings.Save(dir);

            CConfigSettings loaded = new CConfigSettings(dir);
            Assert.Equal(50, loaded.ConfigScope.GridSizeHeightMM);
            Assert.Equal(33, loaded.ConfigScope.GetScopeChanSettings(eModule.Doppler, eAcquireMode.Wave).LPF);
            Assert.Equal("Arial", loaded.ConfigReport.FontFamily);
            Assert.False(loaded.ConfigTests.IsTestVisible(eTestType.lABI));
            Assert.True(loaded.ConfigTests.ConfigTest(eTestType.lABI).Sites[1].Hide);
            Assert.Equal(eRegionLocation.brachial, loaded.ConfigTests.ConfigTest(eTestType.lABI).Sites[1].Region.Location);
            Assert.Equal("Swelling", loaded.ConfigHistory.QuestionList[0].Question);
            Assert.Contains("Dr. A", loaded.ConfigPatient.ExaminedByList);
            Assert.Equal("127.0.0.1", loaded.ConfigEmail.ServerAddress);
            Assert.Equal(30, loaded.ConfigHipaa.DaysBeforeDelete);
            Assert.Equal("Clinic", loaded.ConfigDicomMwl.InstitutionName);
            Assert.Equal("#FF102030", loaded.ConfigAppColor.AppBackground);

            // A file stored by an older version of scope, report, tests, history or patient
            // settings reads back as defaults.
            foreach (string path in new[] { dir.PathSettingsScope, dir.PathSettingsReport, dir.PathSettingsTests, dir.PathSettingsHistory, dir.PathSettingsPatient })
            {
                JObject json = JObject.Parse(File.ReadAllText(path));
                // Lowering the stored version makes it older than current, which resets that file
                // to defaults.
                json["version"] = (int)json["version"] - 1;
                File.WriteAllText(path, json.ToString());
            }
            CConfigSettings reset = new CConfigSettings(dir);
            Assert.Equal(40, reset.ConfigScope.GridSizeHeightMM);
            Assert.Equal("Segoe UI", reset.ConfigReport.FontFamily);
            Assert.True(reset.ConfigTests.IsTestVisible(eTestType.lABI));
            Assert.Equal("Edema", reset.ConfigHistory.QuestionList[0].Question);
            Assert.DoesNotContain("Dr. A", reset.ConfigPatient.ExaminedByList);
            // Hipaa settings were not made older, so the saved 30 survives.
            Assert.Equal(30, reset.ConfigHipaa.DaysBeforeDelete);

            // A file that does not parse is deleted and its settings read as defaults.
            File.WriteAllText(dir.PathSettingsHipaa, "{ broken");
            // A file that does not parse is deleted, and DaysBeforeDelete falls back to its
            // default of 0.
            Assert.Equal(0, new CConfigSettings(dir).ConfigHipaa.DaysBeforeDelete);
            Assert.False(File.Exists(dir.PathSettingsHipaa));
        }
    }
}
