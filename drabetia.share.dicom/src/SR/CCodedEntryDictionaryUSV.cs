/*
 * Keeps a fixed table of short code strings and their readable meanings, and builds SR coded
 * entries and code nodes under this class's coding scheme designator. The static constructor fills
 * the table once, before any static method runs. GetCodeMeaning looks codes up in that table, and
 * the one-argument name and value factories use it, so a code gets its table meaning or, failing
 * that, itself. Node helpers pair a name entry with a value entry: stress nodes look both up in
 * the table, while compressible nodes take a Yes or No value from CCodedEntryDictionary.
 */
namespace drabetia.share.dicom.SR
{
    public class CCodedEntryDictionaryUSV
    {
        /// <summary>
        /// Every entry built by GetCodedEntry, GetCodedEntryName and GetCodedEntryValue carries
        /// this designator; the Yes/No value in compressible nodes does not come from these
        /// factories.
        /// </summary>
        public const string CodingSchemeDesignator = "99VIP";
        public const string ResponsibleOrganization = "organization.example";
        /// <summary>
        /// Shared by all callers and filled only by InitDictionaryCodePair; no shown code changes
        /// it afterwards, so lookups read a fixed table.
        /// </summary>
        private static System.Collections.Generic.Dictionary<string, string> dictionaryCodePair;

        /// <summary>
        /// These keys are used both as table keys and by callers, so their meanings stay tied to
        /// one string each.
        /// </summary>
        public const string keyFindingSitePressure = "11";
        public const string keyFindingSiteWave = "12";
        public const string keyFindingSiteTemperature = "13";
        public const string keyFindingSiteText = "14";
        public const string keyFindingSiteObservation = "15";

        /// <summary>
        /// None of these CodeValue strings is a key in the table, so passing one to a one-argument
        /// factory gives it a meaning equal to the code itself, e.g. "wave" gives meaning "wave".
        /// </summary>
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
        public const string CodeValuePressureSystolic = "F-008EC";
        public const string CodeMeaningPressureSystolic = "Systolic Blood Pressure";

        /// <summary>
        /// This code is the systolic pressure code with "BI" appended; its meaning text is also
        /// stored under key "200".
        /// </summary>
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
        /// C# runs this once, before the first call to a static method or use of a non-const static
        /// field; reading the const strings does not trigger it.
        /// </summary>
        static CCodedEntryDictionaryUSV()
        {
            InitDictionaryCodePair();
        }

        /// <summary>
        /// Dictionary.Add throws on a duplicate key, so a repeated code in InitDictionaryCodePair
        /// would make the static constructor fail and leave the class unusable.
        /// </summary>
        private static void DictionaryCodePairAdd(string code, string description)
        {
            dictionaryCodePair.Add(code, description);
        }

        private static void InitDictionaryCodePair()
        {
            // The default string comparer is ordinal and case-sensitive, so "GUID" and "guid"
            // would be different keys.
            dictionaryCodePair = new System.Collections.Generic.Dictionary<string, string>();

            // SR Info
            DictionaryCodePairAdd("1", "SR ID");
            DictionaryCodePairAdd("2", "SR Version");
            DictionaryCodePairAdd("3", "Report Name");

            // Finding Site Info
            DictionaryCodePairAdd("10", "Finding Site");
            DictionaryCodePairAdd(keyFindingSitePressure, "Finding Site Pressure");
            DictionaryCodePairAdd(keyFindingSiteWave, "Finding Site Wave");
            DictionaryCodePairAdd(keyFindingSiteTemperature, "Finding Site Temperature");
            DictionaryCodePairAdd(keyFindingSiteText, "Finding Site Text");
            DictionaryCodePairAdd(keyFindingSiteObservation, "Finding Site Observation");
            // Key "20" is the name code that GetNodeCode_Stress(stress) uses; its values are the
            // test types added further down.
            DictionaryCodePairAdd("20", "Finding Site Type");
            DictionaryCodePairAdd("21", "Recovery Index");
            DictionaryCodePairAdd("22", "Recovery Code");
            DictionaryCodePairAdd("23", "Recovery Time");

            // Common
            DictionaryCodePairAdd("100", CodeValueGUID);
            // Key "201" is the default name code for GetNodeCode_Compressible(bool), so such nodes
            // get the meaning "SBP Compressible".
            DictionaryCodePairAdd("200", CodeMeaningBrachialIndexSystolic);
            DictionaryCodePairAdd("201", "SBP Compressible");

            // Test Type for 20
            DictionaryCodePairAdd("100000", "Rest");
            // Test type codes step by 100 from "100000"; GetNodeCode_Stress looks them up, so
            // "100100" gets the meaning "Exercise".
            DictionaryCodePairAdd("100100", "Exercise");
            DictionaryCodePairAdd("100200", "Reactive Hyperemia");
            DictionaryCodePairAdd("100300", "Raynauds");
            DictionaryCodePairAdd("100400", "Popliteal Entrapment");
            DictionaryCodePairAdd("100500", "TOS");
            DictionaryCodePairAdd("100600", "Palmar Arch");
            DictionaryCodePairAdd("100700", "Steal");
            DictionaryCodePairAdd("100800", "Reflux");
        }

        /// <summary>
        /// Returns the table meaning for a known code, otherwise the input unchanged: "12" gives
        /// "Finding Site Wave", "999" gives "999", and null gives null. The blank check runs first,
        /// so ContainsKey never sees null, which would throw.
        /// </summary>
        public static string GetCodeMeaning(string codeValue)
        {
            if (!string.IsNullOrWhiteSpace(codeValue) && dictionaryCodePair.ContainsKey(codeValue))
            {
                return dictionaryCodePair[codeValue];
            }

            return codeValue;
        }

        /// <summary>
        /// Makes no table lookup; the caller picks both the sequence tag and the meaning.
        /// </summary>
        public static CCodedEntry GetCodedEntry(TagId.eGroupElement CodeSequence, string CodeValue, string CodeMeaning)
        {
            return new CCodedEntry(CodeSequence, CodeValue, CCodedEntryDictionaryUSV.CodingSchemeDesignator, CodeMeaning);
        }

        /// <summary>
        /// Name entries go in ConceptNameCodeSequence; the value factories below use
        /// ConceptCodeSequence.
        /// </summary>
        public static CCodedEntry GetCodedEntryName(string codeValue, string codeMeaning)
        {
            return new CCodedEntry(TagId.eGroupElement.ConceptNameCodeSequence, codeValue, CodingSchemeDesignator, codeMeaning);
        }

        /// <summary>
        /// The meaning comes from GetCodeMeaning, so an unknown code becomes its own meaning rather
        /// than an empty or null one.
        /// </summary>
        public static CCodedEntry GetCodedEntryName(string codeValue)
        {
            string codeMeaning = CCodedEntryDictionaryUSV.GetCodeMeaning(codeValue);
            return GetCodedEntryName(codeValue, codeMeaning);
        }

        public static CCodedEntry GetCodedEntryValue(string codeValue, string codeMeaning)
        {
            return new CCodedEntry(TagId.eGroupElement.ConceptCodeSequence, codeValue, CodingSchemeDesignator, codeMeaning);
        }

        public static CCodedEntry GetCodedEntryValue(string codeValue)
        {
            string codeMeaning = CCodedEntryDictionaryUSV.GetCodeMeaning(codeValue);
            return GetCodedEntryValue(codeValue, codeMeaning);
        }

        /// <summary>
        /// Both the name code and the stress value get their meanings from the table; the
        /// relationship type is left as CNodeCode sets it.
        /// </summary>
        public static CNodeCode GetNodeCode_Stress(string stress, string codeUSV)
        {
            return new CNodeCode(CCodedEntryDictionaryUSV.GetCodedEntryName(codeUSV), CCodedEntryDictionaryUSV.GetCodedEntryValue(stress));
        }

        /// <summary>
        /// Uses name code "20" and then sets HasConceptModifier on the new node; e.g. stress
        /// "100200" gives name "20" (Finding Site Type) with value "100200" (Reactive Hyperemia).
        /// </summary>
        public static CNodeCode GetNodeCode_Stress(string stress)
        {
            CNodeCode nodeCode = CCodedEntryDictionaryUSV.GetNodeCode_Stress(stress, "20");
            nodeCode.RelationshipType = CNode.eRelationshipType.HasConceptModifier;

            return nodeCode;
        }

        /// <summary>
        /// Only the name entry comes from this class; the value is CCodedEntryDictionary's Yes or
        /// No entry, chosen by isCompressible.
        /// </summary>
        public static CNodeCode GetNodeCode_Compressible(bool isCompressible, string codeUSV)
        {
            return new CNodeCode(GetCodedEntryName(codeUSV), CCodedEntryDictionary.GetCodedEntry(isCompressible ? CCodedEntryDictionary.eFindingsMap.Yes : CCodedEntryDictionary.eFindingsMap.No));
        }

        /// <summary>
        /// Unlike the one-argument stress helper, this leaves the node's relationship type as
        /// constructed.
        /// </summary>
        public static CNodeCode GetNodeCode_Compressible(bool isCompressible)
        {
            return CCodedEntryDictionaryUSV.GetNodeCode_Compressible(isCompressible, "201");
        }
    }
}
