/*
 * Builds DICOM Structured Reporting coded entries and small content items under one private coding
 * scheme designator. The type initializer fills a static lookup table once. GetCodeMeaning uses
 * that table to turn numeric code values into display meanings and returns any other value as its
 * own meaning. The factory methods pair a concept name entry with a value or unit entry. The
 * pressure and index helpers then attach a HAS PROPERTIES child that marks the reading as stress
 * or rest. Only the numeric codes have table meanings; the word constants fall through the lookup
 * unchanged.
 */
using drabetia.share.utils;
using System.Collections.Generic;

namespace drabetia.share.dicom.SR
{
    /// <summary>
    /// Code tables and factory helpers for the "99_TORRALIA" coding scheme. Numeric code values get
    /// their meaning from a fixed lookup table, and other values fall back to the value itself.
    /// </summary>
    public class CCodedEntryDictionaryTorralia
    {
        /// <summary>
        /// Written as the coding scheme designator of every entry that the factories here create
        /// directly. Entries obtained from CCodedEntryDictionary are built by that class instead.
        /// </summary>
        public const string CodingSchemeDesignator = "99_TORRALIA";
        public const string ResponsibleOrganization = "MelneVik.com";

        /// <summary>
        /// Filled once by the static constructor and only read afterwards. Keys are numeric code
        /// values held as strings, such as "345". Lookup is an exact, case-sensitive ordinal match,
        /// so " 345" or "0345" finds nothing.
        /// </summary>
        static private Dictionary<string, string> dictionaryCodePair;

        public const string CodeValueName = "name";
        public const string CodeValueType = "type";
        public const string CodeValueGUID = "GUID";
        public const string CodeValueReportVascularGUID = "{98D8C047-5872-4F0B-9796-C7EE037B898B}";

        public const string CodeValueIndex = "index";
        public const string CodeValueStudy = "study";
        public const string CodeValueStudyL = "studyL";
        public const string CodeValueStudyU = "studyU";
        public const string CodeValueStudyV = "studyV";
        public const string CodeValueStudyLU = "studyLU";
        public const string CodeValueStudyO = "studyO";

        public const string CodeValueProperty = "property";

        public const string CodeValueNotes = "notes";
        public const string CodeValueQuestions = "questions";
        public const string CodeValueQuestion = "question";
        public const string CodeValuePrompt = "prompt";
        public const string CodeValueAnswer = "answer";

        public const string CodeValueTest = "test";
        public const string CodeValueTestL_Pulses = "lPulses";
        public const string CodeValueTestU_Pulses = "uPulses";
        public const string CodeValueTestL_SegPressures = "lSegPressures";
        public const string CodeValueTestU_SegPressures = "uSegPressures";
        public const string CodeValueTestL_Doppler = "lDoppler";
        public const string CodeValueTestU_Doppler = "uDoppler";
        public const string CodeValueTestL_PVR = "lPVR";
        public const string CodeValueTestU_PVR = "uPVR";
        public const string CodeValueTestL_Digits = "lDigits";
        public const string CodeValueTestU_Digits = "uDigits";
        public const string CodeValueTestL_Exercise = "lExercise";
        public const string CodeValueTestU_Exercise = "uExercise";
        public const string CodeValueTestL_ReactiveHyperemia = "lRH";
        public const string CodeValueTestU_ReactiveHyperemia = "uRH";
        public const string CodeValueTestL_Raynauds = "lRaynauds";
        public const string CodeValueTestU_Raynauds = "uRaynauds";
        public const string CodeValueTestL_Penile = "lPenile";
        public const string CodeValueTestL_PoplitealEntrapment = "lPoplitealEntrapment";
        public const string CodeValueTestU_PalmarArch = "uPalmarArch";
        public const string CodeValueTestU_Steal = "uSteal";
        public const string CodeValueTestU_TOS = "uTOS";
        public const string CodeValueTestV_DopplerArms = "vDopplerArms";
        public const string CodeValueTestV_DopplerLegs = "vDopplerLegs";
        public const string CodeValueTestV_LimbMeasure = "vLimbMeasure";
        public const string CodeValueTestV_Reflux = "vReflux";
        public const string CodeValueTestOther = "TestOther";

        public const string CodeValueSites = "sites";
        public const string CodeValueSite = "site";
        public const string CodeValueLocation = "location";
        public const string CodeValueReading = "reading";
        public const string CodeValueText = "text";
        public const string CodeValueDescription = "description";
        public const string CodeValueTemperature = "temperature";
        public const string CodeValueGrade = "grade";

        /// <summary>
        /// These code/meaning pairs are not in the lookup table, so GetCodeMeaning("F-008EC")
        /// returns "F-008EC". To write the readable meaning, pass the matching meaning constant to
        /// a factory that takes an explicit meaning.
        /// </summary>
        public const string CodeValuePressureSystolic = "F-008EC";
        public const string CodeMeaningPressureSystolic = "Systolic Blood Pressure";

        public const string CodeValueBrachialIndexSystolic = "F-008ECBI";
        public const string CodeMeaningBrachialIndexSystolic = "SBP Brachial Index";

        public const string CodeValuePressure = "pressure";

        public const string CodeValueWave = "wave";
        public const string CodeValueWavePoints = "WavePoints";
        public const string CodeValueWaveSweepSpeed = "WaveSweepSpeed";
        public const string CodeValueWavePosition = "WavePosition";
        public const string CodeValueWaveSampleRate = "WaveSampleRate";
        public const string CodeValueWaveSize = "WaveSize";

        /// <summary>
        /// The runtime runs this once before any static method here executes, so dictionaryCodePair
        /// is ready for GetCodeMeaning. If filling the table threw, every later use of the class
        /// would throw TypeInitializationException.
        /// </summary>
        static CCodedEntryDictionaryTorralia()
        {
            InitDictionaryCodePair();
        }

        private static void InitDictionaryCodePair()
        {
            // Dictionary.Add throws on a repeated key, so every code added below must be unique.
            // The same meaning under two keys is allowed: "214" and "20008" both map to "Stress".
            dictionaryCodePair = new Dictionary<string, string>();

            dictionaryCodePair.Add("1", "Torralia Falcon Examination Report");
            dictionaryCodePair.Add("203", "Side");
            dictionaryCodePair.Add("214", "Stress");
            dictionaryCodePair.Add("215", "Recovery Time");
            dictionaryCodePair.Add("333", "R Thigh");
            dictionaryCodePair.Add("334", "R Ab Knee");
            dictionaryCodePair.Add("335", "R Bl Knee");
            dictionaryCodePair.Add("340", "R Toe 1");
            dictionaryCodePair.Add("345", "R Brachial");
            dictionaryCodePair.Add("346", "R Ab Elbow");
            dictionaryCodePair.Add("347", "R Bl Elbow");
            dictionaryCodePair.Add("348", "R Digit 1");
            dictionaryCodePair.Add("349", "R Digit 2");
            dictionaryCodePair.Add("350", "R Digit 3");
            dictionaryCodePair.Add("351", "R Digit 4");
            dictionaryCodePair.Add("352", "R Digit 5");
            dictionaryCodePair.Add("354", "L Thigh");
            dictionaryCodePair.Add("355", "L Ab Knee");
            dictionaryCodePair.Add("356", "L Bl Knee");
            dictionaryCodePair.Add("361", "L Toe 1");
            dictionaryCodePair.Add("366", "L Brachial");
            dictionaryCodePair.Add("367", "L Ab Elbow");
            dictionaryCodePair.Add("368", "L Bl Elbow");
            dictionaryCodePair.Add("369", "L Digit 1");
            dictionaryCodePair.Add("370", "L Digit 2");
            dictionaryCodePair.Add("371", "L Digit 3");
            dictionaryCodePair.Add("372", "L Digit 4");
            dictionaryCodePair.Add("373", "L Digit 5");
            dictionaryCodePair.Add("376", "L Ankle PT");
            dictionaryCodePair.Add("377", "L Ankle DP");
            dictionaryCodePair.Add("378", "R Ankle PT");
            dictionaryCodePair.Add("379", "R Ankle DP");
            dictionaryCodePair.Add("382", "R Bl Elbow Ul");
            dictionaryCodePair.Add("383", "R Bl Elbow Rad");
            dictionaryCodePair.Add("384", "L Bl Elbow Ul");
            dictionaryCodePair.Add("385", "L Bl Elbow Rad");
            dictionaryCodePair.Add("390", "R Ankle PN");
            dictionaryCodePair.Add("391", "L Ankle PN");
            // The helpers below use three of these codes: "20001" names pressure readings, "20007"
            // names index readings and "20008" names the stress/rest property.
            dictionaryCodePair.Add("20001", "Systolic - BP");
            dictionaryCodePair.Add("20002", "Could not Occlude");
            dictionaryCodePair.Add("20007", "Index");
            dictionaryCodePair.Add("20008", "Stress");
            dictionaryCodePair.Add("20009", "Recovery Time");
            dictionaryCodePair.Add("20100", "R-ABI");
            dictionaryCodePair.Add("20101", "L-ABI");
            dictionaryCodePair.Add("20110", "R-ABI (Stress Cycle 1)");
            dictionaryCodePair.Add("20111", "L-ABI (Stress Cycle 1)");
            dictionaryCodePair.Add("20500", "Results - BP");
            dictionaryCodePair.Add("28001", "Stress Time");
            dictionaryCodePair.Add("28003", "Test Type");
        }

        /// <summary>
        /// 根據<see cref="CodeValue"/>傳回<see cref="CodeMeaning"/>若<see cref="CodeValue"/>為<see cref="null"/>或空白
        /// 則傳回<see cref="CodeValue"/>
        /// </summary>
        public static string GetCodeMeaning(string codeValue)
        {
            // Null, empty and whitespace-only input is returned unchanged without a lookup.
            // GetCodeMeaning(null) gives null, and GetCodeMeaning("  ") gives "  ".
            if (string.IsNullOrWhiteSpace(codeValue))
            {
                return codeValue;
            }

            // A known code returns its table text, so "345" gives "R Brachial". Unknown values
            // reach the last return and come back as their own meaning, so "lPulses" gives
            // "lPulses".
            if (dictionaryCodePair.ContainsKey(codeValue))
            {
                return dictionaryCodePair[codeValue];
            }

            return codeValue;
        }

        /// <summary>
        /// No table lookup happens here; the caller's sequence tag and meaning go into the entry as
        /// given.
        /// </summary>
        public static CCodedEntry GetCodedEntry(TagId.eGroupElement CodeSequence, string CodeValue, string CodeMeaning)
        {
            return new CCodedEntry(CodeSequence, CodeValue, CodingSchemeDesignator, CodeMeaning);
        }

        /// <summary>
        /// Concept name entry with a meaning chosen by the caller, for codes whose table meaning is
        /// missing or must be replaced.
        /// </summary>
        public static CCodedEntry GetCodedEntryName(string CodeValue, string CodeMeaning)
        {
            return new CCodedEntry(TagId.eGroupElement.ConceptNameCodeSequence, CodeValue, CodingSchemeDesignator, CodeMeaning);
        }

        /// <summary>
        /// Concept name entry whose meaning comes from the table. GetCodedEntry("28003") gets "Test
        /// Type", while GetCodedEntry("lDoppler") gets "lDoppler".
        /// </summary>
        public static CCodedEntry GetCodedEntry(string CodeValue)
        {
            string CodeMeaning = GetCodeMeaning(CodeValue);

            return new CCodedEntry(TagId.eGroupElement.ConceptNameCodeSequence, CodeValue, CodingSchemeDesignator, CodeMeaning);
        }

        /// <summary>
        /// Uses the same lookup as GetCodedEntry(string) but the ConceptCodeSequence tag, so the
        /// entry serves as the value of a CODE item rather than its name.
        /// </summary>
        public static CCodedEntry GetCodedEntryValue(string CodeValue)
        {
            string CodeMeaning = GetCodeMeaning(CodeValue);

            return new CCodedEntry(TagId.eGroupElement.ConceptCodeSequence, CodeValue, CodingSchemeDesignator, CodeMeaning);
        }

        /// <summary>
        /// Builds a CODE item whose name is the table code "203" and whose value is the general
        /// laterality entry, linked by CONTAINS.
        /// </summary>
        public static CNodeCode GetNodeCode(CCodedEntryDictionary.eLaterality Laterality)
        {
            var codedEntry = CCodedEntryDictionary.GetCodedEntryValue(Laterality);

            // If the general dictionary has no entry for this laterality, no node is built and
            // null is returned, so callers must check before AddChild.
            if (codedEntry == null) return null;

            var codeValue = "203";  //203 = Side

            var leftCodedEntry = new CCodedEntry(TagId.eGroupElement.ConceptNameCodeSequence, codeValue, CodingSchemeDesignator, GetCodeMeaning(codeValue));

            return new CNodeCode(leftCodedEntry, codedEntry, CNode.eRelationshipType.Contains);
        }

        /// <summary>
        /// Always uses code "20001". The description becomes the meaning exactly as given, not the
        /// table text "Systolic - BP", so the same code can carry different caller texts.
        /// </summary>
        public static CCodedEntry GetCodedEntryName_Pressure(string description)
        {
            return new CCodedEntry(TagId.eGroupElement.ConceptNameCodeSequence,
                                       "20001",
                                       CCodedEntryDictionaryTorralia.CodingSchemeDesignator,
                                       description);
        }

        /// <summary>
        /// The concept name comes from the Torralia code, and the value is the general Stress or
        /// Rest finding chosen by the flag.
        /// </summary>
        public static CNodeCode GetNodeCode_Stress(bool isStress, string codeTorralia)
        {
            // GetCodedEntry looks up the table meaning of the given code. The two-argument
            // CNodeCode constructor sets CONTAINS, which callers may overwrite, as
            // GetNodeNum_Pressure does.
            return new CNodeCode(GetCodedEntry(codeTorralia),
                CCodedEntryDictionary.GetCodedEntry(isStress ? CCodedEntryDictionary.eFindingsMap.Stress : CCodedEntryDictionary.eFindingsMap.Rest));
        }

        /// <summary>
        /// Code "20008" has the table meaning "Stress", so the item reads Stress with the value
        /// Stress or Rest.
        /// </summary>
        public static CNodeCode GetNodeCode_Stress(bool isStress)
        {
            return GetNodeCode_Stress(isStress, "20008");
        }

        /// <summary>
        /// Builds a NUM item for one pressure reading in mmHg, with one child that records whether
        /// the reading was taken under stress or at rest.
        /// </summary>
        public static CNodeNum GetNodeNum_Pressure(float press, string codeMeaning, bool isStress)
        {
            // "F0" rounds to a whole number with no decimals, so 119.6f is written as "120".
            var nodeNum = new CNodeNum(
                                            GetCodedEntryName_Pressure(codeMeaning),
                                            CCodedEntryDictionary.GetCodedEntry(CCodedEntryDictionary.eUnitsOfMeasure.mmHg),
                                            press.ToString("F0"));


            CNodeCode nodeCode = GetNodeCode_Stress(isStress);
            // The helper returns a CONTAINS node. Without this change the child would be written
            // as CONTAINS instead of HAS PROPERTIES of the measurement.
            nodeCode.RelationshipType = CNode.eRelationshipType.HasProperties;
            nodeNum.AddChild(nodeCode);
            return nodeNum;
        }

        /// <summary>
        /// Same shape as GetNodeNum_Pressure: the name is "20007" ("Index" from the table) and the
        /// unit is ratio. bi is stored exactly as passed, with no parsing or rounding, so the
        /// caller controls its format.
        /// </summary>
        public static CNodeNum GetNodeNum_BI(string bi, bool isStress)
        {
            var nodeNum = new CNodeNum(
                                            GetCodedEntry("20007"),
                                            CCodedEntryDictionary.GetCodedEntry(CCodedEntryDictionary.eUnitsOfMeasure.ratio),
                                            bi);


            CNodeCode nodeCode = GetNodeCode_Stress(isStress);
            nodeCode.RelationshipType = CNode.eRelationshipType.HasProperties;
            nodeNum.AddChild(nodeCode);

            return nodeNum;
        }
    }
}
