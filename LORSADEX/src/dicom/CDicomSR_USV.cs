/*
 * Builds a DICOM structured report for a vascular ultrasound study. CreateSR creates the report,
 * and CreateStudy sets its root container with a template chosen by the file format. Patient
 * characteristics, history, summary and findings are then attached in that order. For findings,
 * every test with data is walked site by site, and each site is scanned four times, once per
 * reading kind: pressure ("11"), grade/wave ("12"), temperature ("13") and text ("14"). Each scan
 * covers data points 0 (rest) to 10 (stress). AddWave filters a captured waveform and serialises
 * one page of it as comma-separated samples.
 */
using System;
using drabetia.share.dicom.SR;
using drabetia.share.utils;
using lorsadex.data;
using lorsadex.data.export;
using lorsadex.data.scope.wave;
using lorsadex.data.study;
using SR = drabetia.share.dicom.SR;

namespace lorsadex.dicom
{
    public class CDicomSR_USV
    {
        /// <summary>
        /// Builds the whole report for one study. A null transaction or missing server falls back
        /// to file format _13. A null study, or one without a study record, returns a report with
        /// no study container and no content.
        /// </summary>
        public static SR.StructuredReporting CreateSR(drabetia.share.dicom.CTransaction Transaction, CStudy Study)
        {
            var sr = new SR.StructuredReporting();
            CreateStudy(Transaction?.server?.FileFormatSR ?? CCodedEntryDictionary.FileFormatType._13, sr, Study);
            // The guard relies on CreateStudy having set sr.container, so the four builders below
            // only run once the root exists, and they run in this order.
            if (Study != null && sr.container != null)
            {
                BuildPatientCharacteristics(sr, Study);
                BuildHistory(sr, Study);
                BuildSummary(sr, Study);
                BuildTests(Transaction, sr, Study);
            }
            return sr;
        }

        // STUDY CONTAINER (including legacy 99VIP codes) - common to both VIP and USV
        static void CreateStudy(CCodedEntryDictionary.FileFormatType fileFormatSR, SR.StructuredReporting sr, CStudy Study)
        {
            // Returning here leaves sr.container unset, which is what makes CreateSR skip every
            // other section.
            if (Study == null || Study.StudyRec == null) return;

            var code = new CCodedEntry(drabetia.share.dicom.TagId.eGroupElement.X0040_A043, "125100", "DCM", "Vascular Ultrasound Procedure Report");
            // Only format _15 gets the DCMR template; every other value, including the fallback
            // _13, gets the 99VIP template under the same concept code.
            if(fileFormatSR == CCodedEntryDictionary.FileFormatType._15)
                sr.container = new CNodeStudy(code, false, new CTemplateID("DCMR", "5100"));
            else
                sr.container = new CNodeStudy(code, false, new CTemplateID("99VIP", "99VIP5100"));
            var nc = sr.container;
			// The value is a fixed identifier string, identical in every report built here.
			nc.AddChild(new CNodeText(CCodedEntryDictionaryUSV.GetCodedEntryName("1"), "{98D8C047-5872-4F0B-9796-C7EE037B898B}"));
            // Entry "2" is a unitless number that is always "1".
            nc.AddChild(new CNodeNum(CCodedEntryDictionaryUSV.GetCodedEntryName("2"), CCodedEntryDictionary.GetCodedEntry(CCodedEntryDictionary.eUnitsOfMeasure.no_units), "1"));

            var studyType = CStudy.GetStudyNameFromStudyType(Study.StudyRec.StudyType, false);

            // Study name
            nc.AddChild(new CNodeText(CCodedEntryDictionaryUSV.GetCodedEntryName("3"), studyType));
        }

        // PATIENT CHARACTERISTICS
        static void BuildPatientCharacteristics(SR.StructuredReporting sr, CStudy Study)
        {
            // comment_patient stays null when there is no clinic or its notes hold no data, but
            // the section builder is called in either case.
            string comment_patient = null;
            var clinic = Study.Clinic;
            if (clinic != null && clinic.Notes != null && clinic.Notes.HasData())
                comment_patient = clinic.Notes.NoteData;

            sr.BuildPatientCharacteristics(comment_patient);
        }

        // HISTORY
        static void BuildHistory(SR.StructuredReporting sr, CStudy Study)
        {
            string notes_history = null;
            var history = Study.History;
            // The whole history section, including notes and questions, is skipped when the
            // history has no data; notes_history may still be null when only questions exist.
            if (history != null && history.HasData())
            {
                if (history.HasDataNotes())
                    notes_history = history.Notes.NoteData;

                var ch = sr.BuildHistory(notes_history);

                // Questions
                bool hasPrimaryIndication = history.HasDataPrimaryIndication();
                bool hasQuestions = history.HasDataQuestions();
                // A questions container is attached only when there is a primary indication or at
                // least one question, so history without either gets no questions child.
                if (hasPrimaryIndication || hasQuestions)
                {
                    var qs = new CNodeContainer(CCodedEntryDictionaryVIP.GetCodedEntry("questions"));
                    ch.AddChild(qs);

                    if (hasPrimaryIndication)
                        StructuredReporting.AddQuestion(qs, "Primary Indication", history.PrimaryIndication.Answer);

                    // Study.History is the same object as history above. Questions with an empty
                    // answer are skipped, so the container can end up holding only the primary
                    // indication.
                    if (Study.History.HasDataQuestions())
                    {
                        foreach (var q in Study.History.QuestionList)
                        {
                            if (!string.IsNullOrEmpty(q.Answer))
                                StructuredReporting.AddQuestion(qs, q.Question, q.Answer);
                        }
                    }
                }
            }
        }

        // SUMMARY
        static void BuildSummary(SR.StructuredReporting sr, CStudy Study)
        {
            string comment_summary = null;
            var summary = Study.Summary;
            // Unlike patient characteristics, the summary section is built only when its notes
            // have data; otherwise the report has no summary at all.
            if (summary != null && summary.Notes != null && summary.Notes.HasData())
            {
                comment_summary = summary.Notes.NoteData;
                sr.BuildSummary(comment_summary);
            }
        }

        static void BuildTests(drabetia.share.dicom.CTransaction Transaction, SR.StructuredReporting sr, CStudy Study)
        {
            // Without a test collection no findings container is created.
            if (Study.Tests == null || Study.Tests.Tests == null) return;
            // Findings are created before any test is checked, so the container can stay empty
            // when no test has data.
            var cf = sr.BuildFindings();
 
            // per Test
            foreach (var key in Study.Tests.Tests.Keys)
            {
                var test = Study.Tests.GetTest(key, false);
                // Tests that are missing or hold no data add nothing.
                if (test == null || !test.HasData()) continue;

                // Every test writes into the same findings container, so readings from different
                // tests end up as siblings; the test type shows only through the stress code
                // GetStressCode derives.
                var testContainer = cf;
                BuildSites(Transaction, sr, Study, testContainer, test);
            }
        }
 
        static void BuildSites(drabetia.share.dicom.CTransaction Transaction, SR.StructuredReporting sr, CStudy Study, CNodeContainer pc, CTest Test)
        {
            // A test without site data adds nothing.
            if (!Test.HasDataSites()) return;

            foreach (var siteData in Test.SitesData)
            {
                // Each site is scanned once per reading kind. With 11 data points per scan, one
                // site can produce up to 4 × 11 = 44 reading nodes.
                AddReading("11", Transaction, pc, Study, Test, siteData);
                AddReading("12", Transaction, pc, Study, Test, siteData);
                AddReading("13", Transaction, pc, Study, Test, siteData);
                AddReading("14", Transaction, pc, Study, Test, siteData);
            }
        }

        /// <summary>
        /// Maps the test type to a value key, falling back to "TestOther", and builds a test
        /// container with type, name and optional notes. The container is returned unattached, so
        /// the caller must add it to a parent.
        /// </summary>
        static CNodeContainer AddTest(CTest Test)
        {
            string typeTest = null;
            switch (Test.TestType)
            {
                case eTestType.Pulses_lower: typeTest = "lPulses"; break;
                case eTestType.Pulses_upper: typeTest = "uPulses"; break;
                case eTestType.SegPressures_lower: typeTest = "lSegPressures"; break;
                case eTestType.SegPressures_upper: typeTest = "uSegPressures"; break;
                case eTestType.Doppler_lower: typeTest = "lDoppler"; break;
                case eTestType.Doppler_upper: typeTest = "uDoppler"; break;
                case eTestType.PVR_lower: typeTest = "lPVR"; break;
                case eTestType.PVR_upper: typeTest = "uPVR"; break;
                case eTestType.ToePressure_lower: typeTest = "lDigits"; break;
                case eTestType.ToePressure_upper: typeTest = "uDigits"; break;
                case eTestType.Exercise_lower: typeTest = "lExercise"; break;
                case eTestType.Exercise_upper: typeTest = "uExercise"; break;
                case eTestType.ReactiveHyperemia_lower: typeTest = "lRH"; break;
                case eTestType.ReactiveHyperemia_upper: typeTest = "uRH"; break;
                case eTestType.RaynaudsPercussion_lower: typeTest = "lRaynauds"; break;
                case eTestType.RaynaudsPercussion_upper: typeTest = "uRaynauds"; break;
                case eTestType.Penile: typeTest = "lPenile"; break;
                case eTestType.PopilealEntrapment: typeTest = "lPoplitealEntrapment"; break;
                case eTestType.PalmarArch: typeTest = "uPalmarArch"; break;
                case eTestType.SubclavianSteal: typeTest = "uSteal"; break;
                case eTestType.TOS: typeTest = "uTOS"; break;
                case eTestType.Venous_DopplerArms: typeTest = "vDopplerArms"; break;
                case eTestType.Venous_DopplerLegs: typeTest = "vDopplerLegs"; break;
                case eTestType.Venous_LimbMeasurements: typeTest = "vLimbMeasure"; break;
                case eTestType.Venous_Reflux: typeTest = "vReflux"; break;
                default: typeTest = "TestOther"; break;
            }

            var nc = new CNodeContainer(SR.CCodedEntryDictionaryVIP.GetCodedEntry("test"));

            // The key chosen above is looked up as the coded value of the "type" concept.
            SR.CNode c = new CNodeCode(CCodedEntryDictionaryVIP.GetCodedEntryName("type", "test type"), CCodedEntryDictionaryVIP.GetCodedEntryValue(typeTest));
            nc.AddChild(c);

            c = new CNodeText(SR.CCodedEntryDictionaryVIP.GetCodedEntryName("name", "test name"), Test.TestName);
            nc.AddChild(c);

            // Notes are added only when the test has note data.
            if (Test.HasDataNotes())
                SR.StructuredReporting.AddNotes(nc, Test.TestName, Test.Notes.NoteData);

            return nc;
        }

        /// <summary>
        /// Tags a reading with body location, laterality and selection method.
        /// </summary>
        static void AddSiteTags(CNodeContainer pc, CSiteData SiteData)
        {
            CCodedEntryDictionary.eBodyMap mapLocation = CDicomSR.GetBodyMap(SiteData);
            // The enum's default value counts as "no mapping", the same as a dictionary miss.
            var locationEntry = mapLocation == default(CCodedEntryDictionary.eBodyMap) ? null : CCodedEntryDictionary.GetCodedEntry(mapLocation);
            if (locationEntry == null)
                locationEntry = new CCodedEntry(drabetia.share.dicom.TagId.eGroupElement.X0040_A168, mapLocation.FirstName(), "99VIP", SiteData.Region.Location.FirstName());
            // The side code is null when the region carries neither colour-set attribute.
            SR.StructuredReporting.AddSiteTags(pc, locationEntry, SideCode(SiteData), SelectionCode(SiteData), CNode.eRelationshipType.has_properties);
        }

        private static CNodeCode SideCode(CSiteData SiteData)
        {
            CCodedEntryDictionary.eLaterality laterality;
            // Left is tested first, so a region carrying both attributes is reported as left.
            if (SiteData.Region.IsAttribute(eRegionAttribute.kRegionAttributeColorSetL))
                laterality = CCodedEntryDictionary.eLaterality.left;
            else if (SiteData.Region.IsAttribute(eRegionAttribute.kRegionAttributeColorSetR))
                laterality = CCodedEntryDictionary.eLaterality.right;
            else
                return null;

            return CCodedEntryDictionary.GetNodeCode(laterality);
        }

        private static CNodeCode SelectionCode(CSiteData SiteData)
        {
            // The selection method is always manual, whatever the site data holds.
            return CCodedEntryDictionary.GetNodeCode(CCodedEntryDictionary.eSelectionMethod.manual);
        }

        /// <summary>
        /// The returned value is siteData's own result, not whether the text parsed, so a reported
        /// but non-numeric pressure still counts as present with pressureFloat 0.
        /// </summary>
        internal static bool GetPressure(CSiteData siteData, int index, out float pressureFloat, out float brachialIndexFloat, out string comment, out bool isCompressible)
        {
            string szPressure;
            string szBrachialIndex;
            bool fGotPressure = siteData.GetPressure(index, out szPressure, out comment, out szBrachialIndex);
            // float.TryParse uses the current culture here, so decimal separators are read per
            // machine settings.
            bool floatPressure = float.TryParse(szPressure, out pressureFloat);
            bool floatBrachialIndex = float.TryParse(szBrachialIndex, out brachialIndexFloat);

            // Non-numeric pressure text becomes the comment only when no comment exists. For
            // example, szPressure "n/a" with an empty comment gives comment "n/a" and pressure 0.
            if (!floatPressure && !string.IsNullOrWhiteSpace(szPressure) && string.IsNullOrWhiteSpace(comment))
                comment = szPressure;

            // Compressible is true exactly when the brachial index text parses as a float.
            isCompressible = floatBrachialIndex;
            return fGotPressure;
        }

        /// <summary>
        /// Scans data points 0–10 for the one reading kind given by siteContainerCode and adds a
        /// reading node under nc for every point that has that kind of data.
        /// </summary>
        static void AddReading( string siteContainerCode,
                                drabetia.share.dicom.CTransaction Transaction,
                                CNode nc,
                                CStudy study,
                                CTest test,
                                CSiteData siteData)
        {
            // These flags live outside the loop, but for one code only one of them is ever
            // reassigned, and that happens on every iteration, so no stale value leaks. fCelcius
            // and fKelvin are passed by ref, so each point's call receives whatever the previous
            // point left in them.
            bool fKelvin = false;
            bool fCelcius = false;
            bool fAddPressure = false;
            bool fAddGrade = false;
            bool fAddTemperature = false;
            bool fAddText = false;
            // Point 0 is the rest reading; points 1–10 are stress readings.
            for (int i = 0; i < 11; i++)
            {
                string comment = string.Empty;
                float pressureFloat = 0f;
                float brachialIndexFloat = 0f;
                bool fCompressible = false;
                string temperatureGrade = string.Empty;
                CWaves wave = null;
                // Units default to °F and change only in the temperature case.
                CCodedEntryDictionary.eUnitsOfMeasure unitsTemperature = CCodedEntryDictionary.eUnitsOfMeasure.si_degF;
                string szTemperature = string.Empty;
                string szText = string.Empty;

                // known (or anticpated) container pattern - find a single data item
                switch (siteContainerCode)
                {
                    case "11":
                        fAddPressure = GetPressure(siteData, i, out pressureFloat, out brachialIndexFloat, out comment, out fCompressible);
                        break;

                    case "12":
                        temperatureGrade = siteData.GetGrade(i);
                        wave = siteData.GetWaves(eAcquireMode.Scope2x2, i);
                        // Grades are dropped along with waves when the server excludes waves from
                        // the report. A missing transaction or server counts as excluding waves.
                        fAddGrade = (Transaction?.server?.IncludeWavesInSR ?? false) && (!string.IsNullOrWhiteSpace(temperatureGrade) || (wave != null));
                        break;

                    case "13":
                        szTemperature = siteData.GetTemperature(i, ref fCelcius, ref fKelvin);
                        // Units are °C when fCelcius is set, otherwise °F.
                        unitsTemperature = fCelcius ? CCodedEntryDictionary.eUnitsOfMeasure.si_degC : CCodedEntryDictionary.eUnitsOfMeasure.si_degF;
                        fAddTemperature = !string.IsNullOrWhiteSpace(szTemperature);
                        break;

                    case "14":
                        szText = siteData.GetText(i);
                        fAddText = !string.IsNullOrWhiteSpace(szText);
                        break;
                    // An unknown code sets no flag, so no nodes are added for it.
                    default:
                        break;
                }

                // Add item for relevent item
                if (fAddPressure || fAddGrade || fAddTemperature || fAddText)
                {
                    // The reading container is named by the same code that selected the reading
                    // kind.
                    var readingNode = new CNodeContainer(CCodedEntryDictionaryUSV.GetCodedEntryName(siteContainerCode));
                    AddSiteTags(readingNode, siteData);
                    nc.AddChild(readingNode);

                    // The compressible node is added for every reading kind; outside pressure
                    // readings fCompressible stays false.
                    var c3 = CCodedEntryDictionaryUSV.GetNodeCode_Compressible(fCompressible);
                    c3.RelationshipType = CNode.eRelationshipType.has_properties;
                    readingNode.AddChild(c3);

                    // Rest is tagged with stress code base + "00". For an exercise test at i = 3,
                    // stressCode is "1001", so the stress node is "100100", the extra code is
                    // "100103" with meaning "<meaning of 100100>-03", the index number is "3" and
                    // the time is 90 s.
                    bool fStress = (i > 0);
                    var stressCode = GetStressCode(i, test);
                    readingNode.AddChild(CCodedEntryDictionaryUSV.GetNodeCode_Stress(stressCode + "00"));
                    if (fStress)
                    {
                        var codeValue = stressCode + i.ToString("D2");
                        var codeMeaning = CCodedEntryDictionaryUSV.GetCodeMeaning(stressCode + "00") + "-" + i.ToString("D2");
                        c3 = new CNodeCode(CCodedEntryDictionaryUSV.GetCodedEntryName("22"), CCodedEntryDictionaryUSV.GetCodedEntryValue(codeValue, codeMeaning), CNode.eRelationshipType.has_properties);
                        readingNode.AddChild(c3);

                        // by definition - these will be integers
                        var n3 = new CNodeNum(CCodedEntryDictionaryUSV.GetCodedEntryName("21"), CCodedEntryDictionary.GetCodedEntry(CCodedEntryDictionary.eUnitsOfMeasure.no_units), i.ToString());
                        readingNode.AddChild(n3);

                        // Each stress point is placed 30 s after the previous one, so point 10
                        // sits at 300 s.
                        var t3 = new CNodeTime(CCodedEntryDictionaryUSV.GetCodedEntryName("23"), CNodeTime.Convert(new TimeSpan(0, 0, i * 30)));
                        readingNode.AddChild(t3);
                    }

                    // At most one payload is written, with precedence pressure, grade,
                    // temperature, text. Because one call sets only one flag, this simply matches
                    // the reading kind.
                    if (fAddPressure)
                    {
                        StructuredReporting.AddPressureTags(readingNode, comment, pressureFloat, brachialIndexFloat);
                    }
                    else if (fAddGrade)
                    {
                        if (!string.IsNullOrWhiteSpace(temperatureGrade))
                            readingNode.AddChild(new CNodeText(CCodedEntryDictionaryVIP.GetCodedEntry("grade"), temperatureGrade));
                        // AddWave returns without adding anything when there is no wave, so a
                        // grade-only reading carries just the grade text.
                        AddWave(readingNode, wave);
                    }
                    else if (fAddTemperature)
                    {
                        // The temperature is written as the raw string from the site data, with
                        // the units chosen above.
                        readingNode.AddChild(new CNodeNum(CCodedEntryDictionaryVIP.GetCodedEntry("temperature"), CCodedEntryDictionary.GetCodedEntry(unitsTemperature), szTemperature));
                    }
                    else if (fAddText)
                    {
                        readingNode.AddChild(new CNodeText(CCodedEntryDictionaryVIP.GetCodedEntry("text"), szText));
                    }
                }
            }
        }

        /// <summary>
        /// Returns "1" plus three digits. Rest (index 0), toe pressure, penile, a null test and
        /// unlisted types all give "1000"; other test types get their own stress digit when index
        /// &gt; 0.
        /// </summary>
        private static string GetStressCode(int index, CTest test)
        {
            var stress = "000";
            if (index > 0)
            {
                switch (test?.TestType)
                {
                    case eTestType.ToePressure_lower:
                    case eTestType.ToePressure_upper:
                    case eTestType.Penile:
                        break;

                    case eTestType.Exercise_lower:
                    case eTestType.Exercise_upper:
                        stress = "001";
                        break;
                    case eTestType.ReactiveHyperemia_lower:
                    case eTestType.ReactiveHyperemia_upper:
                        stress = "002";
                        break;
                    case eTestType.RaynaudsPercussion_lower:
                    case eTestType.RaynaudsPercussion_upper:
                        stress = "003";
                        break;
                    case eTestType.PopilealEntrapment:
                        stress = "004";
                        break;
                    case eTestType.TOS:
                        stress = "005";
                        break;
                    case eTestType.PalmarArch:
                        stress = "006";
                        break;
                    case eTestType.SubclavianSteal:
                        stress = "007";
                        break;
                    case eTestType.Venous_Reflux:
                        stress = "008";
                        break;
                    default:
                        break;
                }
            }
            return "1" + stress;
        }

        /// <summary>
        /// Writes the region index and description onto the site container, then one reading per
        /// data point that holds any text, pressure, temperature, grade or wave.
        /// </summary>
        static void AddReading( drabetia.share.dicom.CTransaction Transaction,
                                CNode siteContainer,
                                CStudy study,
                                CTest test,
                                CSiteData siteData)
        {
            // DataPoint0 = Rest, DataPoint1-n = Stress (if allowed)
            if (siteData.Region.IsAttribute(eRegionAttribute.kRegionAttributeNMask))
            {
                // The index comes from the region's N attribute and is written only when the N
                // mask attribute is set.
                int i = siteData.Region.NAttribute();
                siteContainer.AddChild(new CNodeNum(
                                        CCodedEntryDictionaryVIP.GetCodedEntry("index"),
                                        CCodedEntryDictionary.GetCodedEntry(CCodedEntryDictionary.eUnitsOfMeasure.no_units),
                                        i.ToString()));
            }

            if (!string.IsNullOrWhiteSpace(siteData.Region.Description))
                siteContainer.AddChild(new CNodeText(CCodedEntryDictionaryVIP.GetCodedEntry("description"), siteData.Region.Description));

            float temperatureFloat = 0f;
            bool fCelcius = false;
            bool fKelvin = false;
            float pressureFloat = 0f;
            int DataIndex;
            for (DataIndex = 0; DataIndex < 11; DataIndex++)
            {
                string szText = siteData.GetText(DataIndex);
                // This call only supplies the strings used in the presence test; the numeric
                // pressure is read separately below.
                siteData.GetPressure(DataIndex, out string szPressure, out string comment, out string szBrachialIndex);
                string szTemperature = siteData.GetTemperature(DataIndex);
                string szGrade = siteData.GetGrade(DataIndex);
                var wave = siteData.GetWaves(eAcquireMode.Scope2x2, DataIndex);

                if (!string.IsNullOrWhiteSpace(szText) ||
                    !string.IsNullOrWhiteSpace(szPressure) ||
                    !string.IsNullOrWhiteSpace(szTemperature) ||
                    !string.IsNullOrWhiteSpace(szGrade) ||
                    (wave != null))
                {
                    // temperatureFloat and both unit flags are declared outside the loop and
                    // passed by ref, so each call receives what the previous data point left in
                    // them.
                    siteData.GetTemperature(DataIndex, ref temperatureFloat, ref fCelcius, ref fKelvin);
                    var eUnits = fCelcius ? CCodedEntryDictionary.eUnitsOfMeasure.si_degC : CCodedEntryDictionary.eUnitsOfMeasure.si_degF;
                    var nc = StructuredReporting.AddReading(siteContainer, DataIndex, szText, szGrade, temperatureFloat, eUnits);
                    if (!string.IsNullOrWhiteSpace(szPressure))
                    {
                        siteData.GetPressure(DataIndex, ref pressureFloat);
                        // The pressure text and comment are joined with no separator.
                        StructuredReporting.AddPressure(nc, szPressure + comment, szBrachialIndex, pressureFloat);
                    }

                    // Waves are attached only when the server setting allows it.
                    if(Transaction.server.IncludeWavesInSR)
                        AddWave(nc, wave);
                }
            }
        }

        /// <summary>
        /// Takes the matrix-mode wave, filters it and serialises one page of samples starting at
        /// the wave window's start.
        /// </summary>
        private static void AddWave(CNodeContainer readingContainer, CWaves dataWave)
        {
            if (dataWave == null)
                return;

            var wave = dataWave.GetWave(eModality.MatrixMode);
            if (wave == null)
                return;

            // The page starts at the time given by the wave markers' window, converted to a sample
            // index.
            var startSeconds = dataWave.WaveMarkers.WaveWindowSeconds();
            var startSample = wave.IndexFromSeconds(startSeconds);


            // One page lasts 100 / SweepSpeed seconds, or 4 s when SweepSpeed is not positive. For
            // example, SweepSpeed 25 gives 4 s, which at a SampleRate of 200 is 800 samples; the
            // int cast truncates.
            decimal secondsPerPage = wave.SweepSpeed > 0m ? 100m / wave.SweepSpeed : 4m;
            var seconds = (int)(secondsPerPage * wave.SampleRate);
            var endSample = startSample + seconds;

            // round-up reading to endOfSweep
            var samples = wave.TotalSamples();
            // The page is clipped to the recorded samples.
            if (endSample > samples)
                endSample = samples;

            // invert the wave scaling applied when capturing
            var factorOut = wave.ScaleY();

            // The output scale is ScaleY adjusted by the grid height relative to 50 mm.
            factorOut *= wave.GridSizeHeightMM / 50.0;

            // Exponential filter
            // Filter DC etc - treat as blob data between filters
            var f = wave.SampleRate;
            var lpf_fc = wave. LPF_Fc;
            // The low-pass filter uses the wave's own order; the high-pass filter below is always
            // first order.
            var lpf = new lorsadex.data.filters.CFilterExponential(1, lorsadex.data.filters.CFilterExponential.GetExpX(lpf_fc, f), wave.LPF_Order);

            var hpf_fc = wave.HPF_Fc;
            var hpf = new lorsadex.data.filters.CFilterExponential(1, lorsadex.data.filters.CFilterExponential.GetExpX(hpf_fc, f), 1);

            // initial SW filter
            bool fZero = true;

            // Iterate from end until first sample of page
            var strWaveData = new System.Text.StringBuilder();
            // Samples are visited from the last one down to startSample, so the filters run over
            // the samples past the page before any output is kept.
            while (samples > startSample)
            {
                var sampleIn = wave.DataFromIndexHead(--samples);

                // initial SW filter
                if (fZero)
                {
                    fZero = false;
                    lpf.Reset(0, sampleIn);
                    hpf.Reset(0, sampleIn);
                }

                lpf.In(0, sampleIn);
                var sampleFilterOut = lpf.Out(0, sampleIn);

                // With a positive high-pass cutoff, the high-pass output is subtracted from the
                // low-passed sample. Otherwise, pressure-mode waves have their stored DC
                // subtracted instead.
                if(hpf_fc  > 0)
                {
                    hpf.In(0, sampleFilterOut);
                    var sampleFilterPass = hpf.Out(0, 0);
                    sampleFilterOut -= sampleFilterPass;
                }
                else if (wave.Modality == eModality.PressureMode)
                {
                    sampleFilterOut -= wave.DC;
                }

                var sampleOut = sampleFilterOut * factorOut;
                // Only samples with index below endSample are written, and they are appended in
                // visiting order, from endSample − 1 down to startSample.
                if(endSample > samples)
                {
                    if (strWaveData.Length > 0)
                        strWaveData.Append(",");
                    // F2 with the invariant culture always uses a decimal point, for example 1.5
                    // becomes "1.50", so the commas between samples stay unambiguous.
                    strWaveData.Append(sampleOut.ToString("F2", System.Globalization.CultureInfo.InvariantCulture));
                }
            }

            // The sample string is stored together with the rate, sweep speed, position and scale
            // needed to read it back.
            SR.StructuredReporting.AddWave(readingContainer, wave.SampleRate, wave.SweepSpeed, wave.Position, wave.Scale, strWaveData.ToString());
        }
    }
}
