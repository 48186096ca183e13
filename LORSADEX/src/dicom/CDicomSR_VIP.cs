/*
 * Builds a structured report tree for one study. CreateSR writes the study node first and then,
 * only when a study is given and sr.container is set, adds patient characteristics, history with
 * its questions, the summary and the findings. Findings hold one test node per test with data;
 * each test holds a sites container with one site node per site with data. Each site carries an
 * optional index and description plus a reading container for each of reading slots 0 to 10 that
 * has any content. A reading may also hold a filtered spectral waveform, written as
 * comma-separated text. All members are static and share no state; each builder only appends child
 * nodes to the tree it is given.
 */
using System;
using System.Text;
using drabetia.share.dicom;
using drabetia.share.dicom.SR;
using drabetia.share.utils;
using lorsadex.data.scope.wave;
using lorsadex.data.study;

namespace lorsadex.dicom
{
    // *******************************************************************
    // **
    // ** class CDicomSR_VIP
    // **
    // *******************************************************************
    public class CDicomSR_VIP
    {
        // ************************************
        // *
        // * CreateSR
        // *
        // ************************************
        public static StructuredReporting CreateSR(CTransaction Transaction, CStudy Study)
        {
            StructuredReporting sr = new StructuredReporting();
            // CreateStudy runs before the check below, so whether it leaves sr.container set
            // decides if any other section is written.
            CreateStudy(sr, Study);

            // The Study check also guards the builders below, which read members of Study without
            // checking it themselves.
            if (Study != null && sr.container != null)
            {
                BuildPatientCharacteristics(sr, Study);
                BuildHistory(sr, Study);
                BuildSummary(sr, Study);
                // The transaction is passed down to AddReading, which reads the server's
                // IncludeWavesInSR setting.
                BuildTests(Transaction, sr, Study);
            }

            return sr;
        }

        // ************************************
        // *
        // * Patient Characteristics
        // *
        // ************************************
        private static void BuildPatientCharacteristics(StructuredReporting sr, CStudy Study)
        {
            // Stays null when the clinic or its notes are missing or empty;
            // BuildPatientCharacteristics is still called with it.
            string text = null;
            CClinic clinic = Study.Clinic;
            if (clinic != null && clinic.Notes != null && clinic.Notes.HasData())
            {
                text = clinic.Notes.NoteData;
            }
            sr.BuildPatientCharacteristics(text);
        }

        // ************************************
        // *
        // * BuildHistory
        // *
        // ************************************
        private static void BuildHistory(StructuredReporting sr, CStudy Study)
        {
            // The history node is only built when the history has data; its note text may still be
            // null when only questions are present.
            string text = null;
            CHistory history = Study.History;
            if (history != null && history.HasData())
            {
                if (history.HasDataNotes())
                {
                    text = history.Notes.NoteData;
                }

                // The returned node is the parent of the questions container added below.
                CNodeContainer historyNode = sr.BuildHistory(text);

                // questions
                bool primaryIndication = history.HasDataPrimaryIndication();
                // Study.History is the same object as history, read again through the study.
                bool questions = Study.History.HasDataQuestions();
                // The questions container is added only when there is a primary indication or a
                // question list with data.
                if (primaryIndication || questions)
                {
                    // This container is attached before any question is added, so it stays in the
                    // tree even when every answer below is empty.
                    CNodeContainer questions2 = new CNodeContainer(CCodedEntryDictionaryVIP.GetCodedEntry("questions"));
                    historyNode.AddChild(questions2);
                    if (primaryIndication)
                    {
                        // The primary indication is written first, under a fixed label, ahead of
                        // the listed questions.
                        StructuredReporting.AddQuestion(questions2, "Primary Indication", history.PrimaryIndication.Answer);
                    }
                    if (history.HasDataQuestions())
                    {
                        foreach (CQuestion q in Study.History.QuestionList)
                        {
                            // Questions with a null or empty answer are left out, so only answered
                            // questions reach the report.
                            if (!string.IsNullOrEmpty(q.Answer))
                            {
                                StructuredReporting.AddQuestion(questions2, q.Question, q.Answer);
                            }
                        }
                    }
                }
            }
        }

        // ************************************
        // *
        // * Summary
        // *
        // ************************************
        private static void BuildSummary(StructuredReporting sr, CStudy Study)
        {
            // Unlike the patient characteristics section, no summary node is built at all when the
            // notes are missing or empty.
            string text = null;
            CSummary summary = Study.Summary;
            if (summary != null && summary.Notes != null && summary.Notes.HasData())
            {
                text = summary.Notes.NoteData;
                sr.BuildSummary(text);
            }
        }

        // ************************************
        // *
        // * Test
        // *
        // ************************************
        private static void BuildTests(CTransaction Transaction, StructuredReporting sr, CStudy Study)
        {
            // Without a test collection no findings node is created.
            if (Study.Tests == null || Study.Tests.Tests == null)
            {
                return;
            }

            // The findings node is created before any test is checked, so it is present even when
            // no test has data.
            CNodeContainer findings = sr.BuildFindings();

            // test
            foreach (eTestType keyType in Study.Tests.Tests.Keys)
            {
                // Tests are visited in the key order of the Tests dictionary, and that order is
                // the order of the test nodes.
                CTest sourceTest = Study.Tests.GetTest(keyType, false);
                // Null tests and tests without data get no node.
                if (sourceTest != null && sourceTest.HasData())
                {
                    // The test node is attached to findings before its sites are built into it.
                    CNodeContainer test = AddTest(sourceTest);
                    findings.AddChild(test);
                    BuildSites(Transaction, sr, Study, test, sourceTest);
                }
            }
        }

        // ************************************
        // *
        // * BuildSites
        // *
        // ************************************
        private static void BuildSites(CTransaction Transaction, StructuredReporting sr, CStudy Study, CNodeContainer tc, CTest Test)
        {
            // A test without site data gets no sites container.
            if (!Test.HasDataSites()) return;

            // sites
            CNodeContainer sites = new CNodeContainer(CCodedEntryDictionaryVIP.GetCodedEntry("sites"));
            // The sites container is attached first, then filled with one node per site.
            tc.AddChild(sites);

            // site
            foreach (CSiteData siteData in Test.SitesData)
            {
                // Null sites and sites without data are skipped.
                if (siteData != null && siteData.HasData())
                {
                    // AddSite builds the site node itself; AddReading then fills it with index,
                    // description and readings.
                    CNodeContainer site = AddSite(siteData);
                    sites.AddChild(site);
                    AddReading(Transaction, site, Study, Test, siteData);
                }
            }
        }

        // ************************************
        // *
        // * CreateStudy
        // *
        // ************************************
        private static void CreateStudy(StructuredReporting sr, CStudy Study)
        {
            // Without a study record no study node is written, so CreateSR adds nothing else.
            if (Study == null || Study.StudyRec == null)
            {
                return;
            }

            string key;
            // BrachialIndex, AVF and Renal share one key; every study type not listed falls to
            // studyO.
            switch (Study.StudyRec.StudyType)
            {
                case eStudyType.BrachialIndex:
                case eStudyType.AVF:
                case eStudyType.Renal:
                    key = "studyL";
                    break;
                case eStudyType.UpperVenous:
                    key = "studyU";
                    break;
                case eStudyType.LowerVenous:
                    key = "studyV";
                    break;
                case eStudyType.UpperLower:
                    key = "studyLU";
                    break;
                default:
                    key = "studyO";
                    break;
            }

            // The study name comes from the study type alone, with false passed as the second
            // argument.
            sr.CreateStudyOldSchool_2020_05(key, CStudy.GetStudyNameFromStudyType(Study.StudyRec.StudyType, false));
        }

        // ************************************
        // *
        // * AddTest
        // *
        // ************************************
        private static CNodeContainer AddTest(CTest Test)
        {
            // Each test type maps to one key for the coded test type; any type not listed becomes
            // TestOther.
            string text = null;
            switch (Test.TestType)
            {
                case eTestType.LowerPulses: text = "lPulses"; break;
                case eTestType.UpperPulses: text = "uPulses"; break;
                case eTestType.LowerSegmentalPressures: text = "lSegPressures"; break;
                case eTestType.UpperSegmentalPressures: text = "uSegPressures"; break;
                case eTestType.LowerDoppler: text = "lDoppler"; break;
                case eTestType.UpperDoppler: text = "uDoppler"; break;
                case eTestType.LowerPVR: text = "lPVR"; break;
                case eTestType.UpperPVR: text = "uPVR"; break;
                case eTestType.LowerDigits: text = "lDigits"; break;
                case eTestType.UpperDigits: text = "uDigits"; break;
                case eTestType.LowerExercise: text = "lExercise"; break;
                case eTestType.UpperExercise: text = "uExercise"; break;
                case eTestType.LowerReactiveHyperemia: text = "lRH"; break;
                case eTestType.UpperReactiveHyperemia: text = "uRH"; break;
                case eTestType.LowerRaynauds: text = "lRaynauds"; break;
                case eTestType.UpperRaynauds: text = "uRaynauds"; break;
                case eTestType.LowerPenile: text = "lPenile"; break;
                case eTestType.PopliteaEntrapment: text = "lPoplitealEntrapment"; break;
                case eTestType.UpperPalmarArch: text = "uPalmarArch"; break;
                case eTestType.UpperSteal: text = "uSteal"; break;
                case eTestType.UpperTOS: text = "uTOS"; break;
                case eTestType.VenousDopplerArms: text = "vDopplerArms"; break;
                case eTestType.VenousDopplerLegs: text = "vDopplerLegs"; break;
                case eTestType.VenousLimbMeasure: text = "vLimbMeasure"; break;
                case eTestType.VenousReflux: text = "vReflux"; break;
                default: text = "TestOther"; break;
            }

            // The test container holds, in this order, the coded type, the test name and, when
            // present, the notes.
            CNodeContainer tc = new CNodeContainer(CCodedEntryDictionaryVIP.GetCodedEntry("test"));

            // test type
            CNode node = new CNodeCode(CCodedEntryDictionaryVIP.GetCodedEntryName("type", "test type"), CCodedEntryDictionaryVIP.GetCodedEntryValue(text));
            tc.AddChild(node);

            // test name
            node = new CNodeText(CCodedEntryDictionaryVIP.GetCodedEntryName("name", "test name"), Test.TestName);
            tc.AddChild(node);

            // test notes
            if (Test.HasDataNotes())
            {
                // Notes are labelled with the test name and added only when the test has note
                // data.
                StructuredReporting.AddNotes(tc, Test.TestName, Test.Notes.NoteData);
            }

            return tc;
        }

        // ************************************
        // *
        // * AddSite
        // *
        // ************************************
        private static CNodeContainer AddSite(CSiteData SiteData)
        {
            // Stays None when no branch below matches; that case is handled at the end.
            CCodedEntryDictionary.eBodyMap bodyMap = CCodedEntryDictionary.eBodyMap.None;

            // segments
            if (SiteData.Region.IsLocation(eRegionLocation.FeetDorsalPlantar)) // 6
            {
                bodyMap = CCodedEntryDictionary.eBodyMap.FeetDorsalPlantar;
            }
            else if (SiteData.Region.IsLocation(eRegionLocation.LowerArm)) // 4
            {
                bodyMap = CCodedEntryDictionary.eBodyMap.LowerArm;
            }
            else if (SiteData.Region.IsLocation(eRegionLocation.LowerLeg)) // 5
            {
                bodyMap = CCodedEntryDictionary.eBodyMap.LowerLeg;
            }
            else if (SiteData.Region.IsLocation(eRegionLocation.Forearm)) // 9
            {
                bodyMap = CCodedEntryDictionary.eBodyMap.Forearm;
            }
            else if (SiteData.Region.IsLocation(eRegionLocation.Thigh)) // 8
            {
                bodyMap = CCodedEntryDictionary.eBodyMap.Thigh;
            }
            else if (SiteData.Region.IsLocation(eRegionLocation.UpperArm)) // 10
            {
                bodyMap = CCodedEntryDictionary.eBodyMap.UpperArm;
            }
            else if (SiteData.Region.IsLocation(eRegionLocation.LowerLegCalf)) // 11
            {
                bodyMap = CCodedEntryDictionary.eBodyMap.LowerLegCalf;
            }
            else if (SiteData.Region.IsLocation(eRegionLocation.UpperArmComparison)) // 17
            {
                bodyMap = CCodedEntryDictionary.eBodyMap.UpperArmComparison;
            }
            else if (SiteData.Region.IsLocation(eRegionLocation.FeetDorsalPlantarComparison)) // 18
            {
                bodyMap = CCodedEntryDictionary.eBodyMap.FeetDorsalPlantarComparison;
            }
            else if (SiteData.Region.IsLocation(eRegionLocation.LowerArmToesComparison)) // 19
            {
                bodyMap = CCodedEntryDictionary.eBodyMap.LowerArmToesComparison;
            }
            else if (SiteData.Region.IsLocation(eRegionLocation.DigitalToe, eRegionLocation.DigitalThumb)) // 22/32
            {
                bodyMap = CCodedEntryDictionary.eBodyMap.DigitalToe;
            }
            else if (SiteData.Region.IsLocation(eRegionLocation.Brachial, eRegionLocation.Finger)) // 21/31
            {
                bodyMap = CCodedEntryDictionary.eBodyMap.Brachial;
            }
            else if (SiteData.Region.IsLocation(eRegionLocation.AnkleMedial, eRegionLocation.FingerMetacarpal)) // 23/33
            {
                bodyMap = CCodedEntryDictionary.eBodyMap.AnkleMedial;
            }
            else if (SiteData.Region.IsLocation(eRegionLocation.AnkleLateral, eRegionLocation.WristRadial)) // 20/34
            {
                bodyMap = CCodedEntryDictionary.eBodyMap.AnkleLateral;
            }
            else if (SiteData.Region.IsLocation(eRegionLocation.PenileArtery)) // 58
            {
                bodyMap = CCodedEntryDictionary.eBodyMap.PenileArtery;
            }
            else if (SiteData.Region.IsLocation(eRegionLocation.ErectileTissue)) // 59
            {
                bodyMap = CCodedEntryDictionary.eBodyMap.ErectileTissue;
            }

            // auriclular
            else if (SiteData.Region.IsLocation(eRegionLocation.UpperArmComparisonAuricular)) // 27
            {
                bodyMap = CCodedEntryDictionary.eBodyMap.UpperArmComparisonAuricular;
            }
            else if (SiteData.Region.IsLocation(eRegionLocation.LowerLegComparisonAuricular)) // 28
            {
                bodyMap = CCodedEntryDictionary.eBodyMap.LowerLegComparisonAuricular;
            }
            else if (SiteData.Region.IsLocation(eRegionLocation.ForearmComparisonAuricular)) // 26
            {
                bodyMap = CCodedEntryDictionary.eBodyMap.ForearmComparisonAuricular;
            }
            else if (SiteData.Region.IsLocation(eRegionLocation.ToesComparisonAuricular)) // 29
            {
                bodyMap = CCodedEntryDictionary.eBodyMap.ToesComparisonAuricular;
            }
            else if (SiteData.Region.IsLocation(eRegionLocation.FingersComparisonAuricular)) // 30
            {
                bodyMap = CCodedEntryDictionary.eBodyMap.FingersComparisonAuricular;
            }
            else if (SiteData.Region.IsLocation(eRegionLocation.OtherComparisonAuricular)) // 24
            {
                bodyMap = CCodedEntryDictionary.eBodyMap.OtherComparisonAuricular;
            }
            else if (SiteData.Region.IsLocation(eRegionLocation.ComparisonAuricular)) // 35
            {
                bodyMap = CCodedEntryDictionary.eBodyMap.Auricular1;
            }
            else if (SiteData.Region.IsLocation(eRegionLocation.ComparisonAuricular2)) // 36
            {
                bodyMap = CCodedEntryDictionary.eBodyMap.Auricular2;
            }
            else if (SiteData.Region.IsLocation(eRegionLocation.ComparisonAuricular3)) // 37
            {
                bodyMap = CCodedEntryDictionary.eBodyMap.Auricular3;
            }
            else if (SiteData.Region.IsLocation(eRegionLocation.ComparisonAuricular4)) // 38
            {
                bodyMap = CCodedEntryDictionary.eBodyMap.Auricular4;
            }
            else if (SiteData.Region.IsLocation(eRegionLocation.ComparisonAuricular5)) // 39
            {
                bodyMap = CCodedEntryDictionary.eBodyMap.Auricular5;
            }
            else if (SiteData.Region.IsLocation(eRegionLocation.ComparisonAuricular6)) // 40
            {
                bodyMap = CCodedEntryDictionary.eBodyMap.Auricular6;
            }
            else if (SiteData.Region.IsLocation(eRegionLocation.ComparisonAuricular7)) // 41
            {
                bodyMap = CCodedEntryDictionary.eBodyMap.Auricular7;
            }
            else if (SiteData.Region.IsLocation(eRegionLocation.ComparisonAuricular8)) // 42
            {
                bodyMap = CCodedEntryDictionary.eBodyMap.Auricular8;
            }
            else if (SiteData.Region.IsLocation(eRegionLocation.ComparisonAuricular9)) // 43
            {
                bodyMap = CCodedEntryDictionary.eBodyMap.Auricular9;
            }
            else if (SiteData.Region.IsLocation(eRegionLocation.ComparisonAuricular10)) // 44
            {
                bodyMap = CCodedEntryDictionary.eBodyMap.Auricular10;
            }
            else if (SiteData.Region.IsLocation(eRegionLocation.ComparisonAuricular11)) // 45
            {
                bodyMap = CCodedEntryDictionary.eBodyMap.Auricular11;
            }
            else if (SiteData.Region.IsLocation(eRegionLocation.ComparisonAuricular12)) // 46
            {
                bodyMap = CCodedEntryDictionary.eBodyMap.Auricular12;
            }

            // anatomy
            else if (SiteData.Region.IsLocation(eRegionLocation.BrachialArtery)) // 15
            {
                bodyMap = CCodedEntryDictionary.eBodyMap.BrachialArtery;
            }
            else if (SiteData.Region.IsLocation(eRegionLocation.Carotid)) // 12
            {
                bodyMap = CCodedEntryDictionary.eBodyMap.Carotid;
            }
            else if (SiteData.Region.IsLocation(eRegionLocation.Wrist)) // 7
            {
                bodyMap = CCodedEntryDictionary.eBodyMap.Wrist;
            }
            else if (SiteData.Region.IsLocation(eRegionLocation.BrachiocephalicArtery)) // 54
            {
                bodyMap = CCodedEntryDictionary.eBodyMap.BrachiocephalicArtery;
            }
            else if (SiteData.Region.IsLocation(eRegionLocation.SubclavianArteries)) // 55
            {
                bodyMap = CCodedEntryDictionary.eBodyMap.SubclavianArteries;
            }
            else if (SiteData.Region.IsLocation(eRegionLocation.CommonCarotidArtery)) // 56
            {
                bodyMap = CCodedEntryDictionary.eBodyMap.CommonCarotidArtery;
            }
            else if (SiteData.Region.IsLocation(eRegionLocation.BifurcationCarotidArtery)) // 57
            {
                bodyMap = CCodedEntryDictionary.eBodyMap.BifurcationCarotidArtery;
            }
            else if (SiteData.Region.IsLocation(eRegionLocation.InternalCarotid)) // 47
            {
                bodyMap = CCodedEntryDictionary.eBodyMap.InternalCarotid;
            }
            else if (SiteData.Region.IsLocation(eRegionLocation.ExternalCarotid)) // 48
            {
                bodyMap = CCodedEntryDictionary.eBodyMap.ExternalCarotid;
            }
            else if (SiteData.Region.IsLocation(eRegionLocation.VertebralsArtery)) // 49
            {
                bodyMap = CCodedEntryDictionary.eBodyMap.VertebralsArtery;
            }

            else if (SiteData.Region.IsLocation(eRegionLocation.B2)) // 50
            {
                bodyMap = CCodedEntryDictionary.eBodyMap.B2;
            }
            else if (SiteData.Region.IsLocation(eRegionLocation.B3)) // 51
            {
                bodyMap = CCodedEntryDictionary.eBodyMap.B3;
            }
            else if (SiteData.Region.IsLocation(eRegionLocation.B4)) // 52
            {
                bodyMap = CCodedEntryDictionary.eBodyMap.B4;
            }
            else if (SiteData.Region.IsLocation(eRegionLocation.B5)) // 53
            {
                bodyMap = CCodedEntryDictionary.eBodyMap.B5;
            }

            // The dictionary is only consulted for a body map that was actually matched.
            CCodedEntry bodyCode = bodyMap == CCodedEntryDictionary.eBodyMap.None ? null : CCodedEntryDictionary.GetCodedEntry(bodyMap);
            if (bodyCode == null)
            {
                // When no entry is found, a fallback code is built in the "99VIP" scheme from the
                // first names of the body map and of the region location, so every site still gets
                // a body code.
                bodyCode = new CCodedEntry(TagId.eGroupElement.Generic, bodyMap.FirstName(), "99VIP", SiteData.Region.Location.FirstName());
            }

            // The side code may be null when the region has neither side attribute.
            return StructuredReporting.AddSite(bodyCode, SideCode(SiteData));
        }

        // ************************************
        // *
        // * SideCode
        // *
        // ************************************
        private static CNodeCode SideCode(CSiteData SiteData)
        {
            CCodedEntryDictionary.eLaterality laterality;
            // Left is tested before Right, so a region with both attributes is written as Left.
            if (SiteData.Region.IsAttribute(eRegionAttribute.Left))
            {
                laterality = CCodedEntryDictionary.eLaterality.Left;
            }
            else if (SiteData.Region.IsAttribute(eRegionAttribute.Right))
            {
                laterality = CCodedEntryDictionary.eLaterality.Right;
            }
            else
            {
                // No laterality node is returned when neither side attribute is set.
                return null;
            }

            return CCodedEntryDictionary.GetNodeCode(laterality);
        }

        // ************************************
        // *
        // * AddReading
        // *
        // ************************************
        private static void AddReading(CTransaction Transaction, CNode siteContainer, CStudy study, CTest test, CSiteData siteData)
        {
            // The index node is written only for regions with the Index attribute.
            if (siteData.Region.IsAttribute(eRegionAttribute.Index))
            {
                int index = siteData.Region.NAttribute();
                // The index number from NAttribute is written as text in Number units.
                siteContainer.AddChild(new CNodeNum(CCodedEntryDictionaryVIP.GetCodedEntry("index"), CCodedEntryDictionary.GetCodedEntry(CCodedEntryDictionary.eUnitsOfMeasure.Number), index.ToString()));
            }

            // containers: description
            if (!string.IsNullOrWhiteSpace(siteData.Region.Description))
            {
                // A null, empty or whitespace-only description is not written.
                siteContainer.AddChild(new CNodeText(CCodedEntryDictionaryVIP.GetCodedEntry("description"), siteData.Region.Description));
            }

            // These values are declared once, outside the loop, and are filled through ref
            // parameters for each reading in turn.
            float temperatureFloat = 0;
            bool tempF = false;
            bool hasTemperature = false;
            float pressureFloat = 0;

            // containers: reading
            for (int reading = 0; reading < 11; reading++)
            {
                string text = siteData.GetText(reading);
                siteData.GetPressure(reading, out string pressure, out string blue, out string bp);
                string temperature = siteData.GetTemperature(reading);
                string grade = siteData.GetGrade(reading);
                // Only the spectral wave of the reading is looked up; it also counts as content
                // for the test below.
                CWaves wave = siteData.GetWaves(eAcquireMode.spectral, reading);

                // A reading container is written only when at least one of text, pressure,
                // temperature or grade is non-blank, or a spectral wave exists.
                if (!string.IsNullOrWhiteSpace(text) || !string.IsNullOrWhiteSpace(pressure) || !string.IsNullOrWhiteSpace(temperature) || !string.IsNullOrWhiteSpace(grade) || wave != null)
                {
                    // reading
                    siteData.GetTemperature(reading, ref temperatureFloat, ref tempF, ref hasTemperature);
                    // The unit follows the Fahrenheit flag returned by GetTemperature, Celsius
                    // otherwise.
                    CCodedEntryDictionary.eUnitsOfMeasure temperatureUnit = tempF ? CCodedEntryDictionary.eUnitsOfMeasure.Fahrenheit : CCodedEntryDictionary.eUnitsOfMeasure.Celsius;

                    // The temperature value and unit are passed even when the reading carries no
                    // temperature.
                    CNodeContainer na = StructuredReporting.AddReading(siteContainer, reading, text, grade, temperatureFloat, temperatureUnit);

                    // pressure
                    if (!string.IsNullOrWhiteSpace(pressure))
                    {
                        // The numeric pressure is read only when the pressure text is non-blank.
                        siteData.GetPressure(reading, ref pressureFloat);
                        // The pressure text and the blue text are joined into one string, while
                        // the bp text and the numeric pressure are passed separately.
                        StructuredReporting.AddPressure(na, pressure + blue, bp, pressureFloat);
                    }

                    // wave filtered
                    if (Transaction.server.IncludeWavesInSR)
                    {
                        // AddWave returns without writing when the reading has no wave.
                        AddWave(na, wave);
                    }
                }
            }
        }

        // ************************************
        // *
        // * AddWave
        // *
        // ************************************
        private static void AddWave(CNodeContainer readingContainer, CWaves dataWave)
        {
            if (dataWave == null)
            {
                return;
            }

            // Only the spectral wave is written; when it is missing the reading gets no wave node.
            CWave wave = dataWave.GetWave(eModality.Spectral);
            if (wave == null)
            {
                return;
            }

            // start
            int head = wave.IndexFromSeconds(dataWave.WaveMarkers.WaveWindowSeconds());

            // end
            decimal sweepOffsetSeconds = wave.SweepSpeed > 0 ? 100 / wave.SweepSpeed : 4;
            // The span becomes a sample count, truncated by the cast; 4 seconds at a rate of 250
            // gives 1000 samples after head.
            int tail = head + (int)(sweepOffsetSeconds * wave.SampleRate);
            int dataLength = wave.TotalSamples();
            // Keeps the end inside the buffer when the span runs past the last sample.
            if (tail > dataLength)
            {
                tail = dataLength;
            }

            double scaleY = wave.ScaleY();
            // The vertical scale is multiplied by the grid height over 50 mm; a 25 mm grid halves
            // it, a 50 mm grid leaves it unchanged.
            scaleY = scaleY * (wave.GridSizeHeightMM / 50d);

            decimal sampleHz = wave.SampleRate;
            // The low-pass filter uses the wave's own order; the high-pass filter below always
            // uses order 1. Both get their coefficient from cutoff and sample rate.
            lorsadex.data.filters.CFilterExponential lowPassFilter = new lorsadex.data.filters.CFilterExponential(1, lorsadex.data.filters.CFilterExponential.GetExpX(wave.LPF_Fc, sampleHz), wave.LPF_Order);
            lorsadex.data.filters.CFilterExponential highPassFilter = new lorsadex.data.filters.CFilterExponential(1, lorsadex.data.filters.CFilterExponential.GetExpX(wave.HPF_Fc, sampleHz), 1);

            // wave buffer
            bool first = true;
            StringBuilder result = new StringBuilder();
            // Samples are read by decreasing index, from the last one down to head; every sample
            // passes through the filters, but only those before tail are written.
            while (dataLength > head)
            {
                // dataLength is decremented before the read, so the first index read is one less
                // than TotalSamples.
                float tempData = wave.DataFromIndexHead(--dataLength);
                // Always initialize filters to start process
                if (first)
                {
                    // Both filters are reset with the first sample read, once, before any sample
                    // goes into them.
                    first = false;
                    lowPassFilter.Reset(0, tempData);
                    highPassFilter.Reset(0, tempData);
                }

                lowPassFilter.In(0, tempData);
                double tempValue = lowPassFilter.Out(0, tempData);
                // With a high-pass cutoff set, the low-passed value is fed to the high-pass filter
                // and that filter's output is subtracted from it.
                if (wave.HPF_Fc > 0)
                {
                    highPassFilter.In(0, tempValue);
                    double o = highPassFilter.Out(0, 0);
                    tempValue -= o;
                }
                else if (wave.Modality == eModality.PPG)
                {
                    // Without a high-pass cutoff, a PPG wave has its DC level subtracted instead;
                    // other modalities keep the low-passed value as is.
                    tempValue -= wave.DC;
                }
                tempValue = tempValue * scaleY;

                // Only samples with an index below tail are appended, so the text runs from index
                // tail minus 1 down to head.
                if (tail > dataLength)
                {
                    // A comma goes before every value but the first.
                    if (result.Length > 0)
                    {
                        result.Append(",");
                    }
                    // Two decimals in the invariant culture, so the decimal separator is always a
                    // point; 1.5 is written as "1.50".
                    result.Append(tempValue.ToString("F2", System.Globalization.CultureInfo.InvariantCulture));
                }
            }

            // The wave node holds the sample rate, sweep speed, position and scale together with
            // the sample text.
            StructuredReporting.AddWave(readingContainer, wave.SampleRate, wave.SweepSpeed, wave.Position, wave.Scale, result.ToString());
        }
    } // class CDicomSR_VIP
} // namespace lorsadex.dicom
