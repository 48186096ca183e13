using System.Globalization;
using System.Linq;
using drabetia.share.dicom;
using drabetia.share.dicom.SR;
using lorsadex.data.scope.wave;
using lorsadex.data.study;
using lorsadex.dicom;
using Xunit;

namespace LORSADEX.Tests
{
    /// <summary>
    /// Structured reports built from a study, for each report format the servers can ask for.
    /// </summary>
    public class ReportTests
    {
        /// <summary>
        /// With IncludeWavesInSR set, wave points go into the report.
        /// </summary>
        static CTransaction Transaction(CCodedEntryDictionary.FileFormatType format) =>
            new CTransaction("1.2.826.0.1.3680043.9.7777", "LORSADEX_T", "Maker", null, null)
            {
                server = new CServerDicomMwl { FileFormatSR = format, IncludeWavesInSR = true }
            };

        /// <summary>An ABI study with one pressure and one Doppler wave.</summary>
        static CStudy NewStudy()
        {
            CStudy study = new CStudy(eStudyType.L);
            CTest test = study.Tests.GetTest(eTestType.lABI, true);
            CSite site = test.Sites.First(s => s.Region.Location == eRegionLocation.ankleTibialPosterior && s.Region.IsAttribute(eRegionAttribute.right));
            test.SaveManualPressure(study, site, 0, "108");
            CWave wave = new CWave(100, -1000, 1000, eModality.Doppler);
            // 250 samples: a ramp from 0 to 49, repeated five times.
            for (int i = 0; i < 250; i++) wave.Enqueue(i % 50);
            test.GetSiteData(study, site, save: true).SaveWaves(eAcquireMode.Wave, new CWaves(wave), 0);
            return study;
        }

        /// <summary>
        /// A depth-first search that gives null when no WavePoints text node exists or a node has
        /// no children.
        /// </summary>
        static string WavePoints(CNode node) =>
            node is CNodeText t && t.Name.CodeMeaning == CCodedEntryDictionaryVIP.GetCodedEntry("WavePoints").CodeMeaning
                ? t.TextValue
                : node.Children?.Select(WavePoints).FirstOrDefault(p => p != null);

        [Theory]
        [InlineData(CCodedEntryDictionary.FileFormatType.USV)]
        [InlineData(CCodedEntryDictionary.FileFormatType.VIP)]
        [InlineData(CCodedEntryDictionary.FileFormatType.Torralia)]
        public void CreateSR_StudyWithoutRecord_GivesEmptyReport(CCodedEntryDictionary.FileFormatType format)
        {
            CStudy study = NewStudy();
            // Without a study record, every format gives a report with no container.
            study.StudyRec = null;
            Assert.Null(CDicomSR.CreateSR(Transaction(format), study).container);
        }

        [Fact]
        public void CreateSR_NoTransaction_LeavesWavesOut()
        {
            // With no transaction there is no server to ask for waves, so none are written.
            StructuredReporting sr = CDicomSR.CreateSR(null, NewStudy());
            Assert.NotNull(sr.container);
            Assert.Null(WavePoints(sr.container));
        }

        [Theory]
        [InlineData(CCodedEntryDictionary.FileFormatType.USV)]
        [InlineData(CCodedEntryDictionary.FileFormatType.VIP)]
        public void CreateSR_CommaDecimalCulture_WritesWavePointsWithDots(CCodedEntryDictionary.FileFormatType format)
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            try
            {
                // de-DE uses a comma as the decimal mark. Points formatted with the current
                // culture would then split apart on the list's commas.
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                string points = WavePoints(CDicomSR.CreateSR(Transaction(format), NewStudy()).container);
                Assert.All(points.Split(','), p => Assert.Matches(@"^-?\d+\.\d\d$", p));
            }
            finally
            {
                // CurrentCulture belongs to the thread, so it is restored for the tests that run
                // on it next.
                CultureInfo.CurrentCulture = culture;
            }
        }
    }
}
