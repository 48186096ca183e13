/*
 * Supplies code value constants and coded entry factories for DICOM Structured Reporting under the
 * "99VIP" designator. Each factory combines a code value from the caller with this designator and
 * a sequence tag. The tag is ConceptNameCodeSequence for names and ConceptCodeSequence for values.
 * The class keeps no state, so its methods can be called in any order.
 */
namespace drabetia.share.dicom.SR
{
    /// <summary>
    /// Same code values as the Torralia scheme, under the "99VIP" designator. There is no lookup
    /// table here, so every meaning equals the code value. This class also has the extra code
    /// "lSteal".
    /// </summary>
    public class CCodedEntryDictionaryVIP
    {
        /// <summary>
        /// Written as the scheme designator of every entry the four factories build. When code
        /// values match, entries from here and from the other scheme differ only in this field.
        /// </summary>
        public const string CodingSchemeDesignator = "99VIP";
        public const string ResponsibleOrganization = "MelneVik.com";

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

        /// <summary>
        /// The factories below use the code value as the meaning, so the text written as meaning is
        /// exactly this literal, for example "lPVR".
        /// </summary>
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
        public const string CodeValueTestL_Steal = "lSteal";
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
        /// The meaning constants are not applied automatically. To write them, pass the pair
        /// yourself, as in GetCodedEntryName(CodeValuePressureSystolic,
        /// CodeMeaningPressureSystolic).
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
        /// The caller picks the sequence tag and the meaning, and both go into the entry unchanged.
        /// </summary>
        public static CCodedEntry GetCodedEntry(TagId.eGroupElement CodeSequence, string CodeValue, string CodeMeaning)
        {
            return new CCodedEntry(CodeSequence, CodeValue, CodingSchemeDesignator, CodeMeaning);
        }

        public static CCodedEntry GetCodedEntryName(string CodeValue, string CodeMeaning)
        {
            return new CCodedEntry(TagId.eGroupElement.ConceptNameCodeSequence, CodeValue, CodingSchemeDesignator, CodeMeaning);
        }

        /// <summary>
        /// The code value doubles as its meaning with no lookup, even for numeric codes, so "345"
        /// is written with the meaning "345". A null value goes into both fields as it is.
        /// </summary>
        public static CCodedEntry GetCodedEntry(string CodeValue)
        {
            return new CCodedEntry(TagId.eGroupElement.ConceptNameCodeSequence, CodeValue, CodingSchemeDesignator, CodeValue);
        }

        /// <summary>
        /// Same as GetCodedEntry(string) except for the ConceptCodeSequence tag, which makes the
        /// entry the value side of a CODE item.
        /// </summary>
        public static CCodedEntry GetCodedEntryValue(string CodeValue)
        {
            return new CCodedEntry(TagId.eGroupElement.ConceptCodeSequence, CodeValue, CodingSchemeDesignator, CodeValue);
        }
    }
}
