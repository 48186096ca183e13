/*
 * Maps application enums for body sites, findings, laterality, selection methods, units and a
 * numeric measurement to coded concepts, and writes such a concept into a DICOM byte buffer. Each
 * lookup builds a new CCodedEntry with a code value, a scheme designator, a meaning and the tag of
 * the sequence it belongs under. Names go under ConceptNameCodeSequence, values under
 * ConceptCodeSequence and units under MeasurementUnitCodeSequence. Unmapped members give null, so
 * callers must check the result before use. GetNodeCode pairs a fixed name entry with a looked-up
 * value entry, and CCodedEntry.DumpAsBytes turns an entry into bytes.
 */
using drabetia.share.utils;
using System;

namespace drabetia.share.dicom.SR
{
    /// <summary>
    /// One coded concept (value, designator, meaning, optional version) together with the tag of
    /// the sequence it is written under.
    /// </summary>
    [Serializable]
    public class CCodedEntry
    {
        /// <summary>
        /// Reserved marks an entry with no target sequence, and DumpAsBytes writes nothing for it.
        /// </summary>
        public CCodedEntry()
        {
            // Every other constructor chains to this one and none of them sets version, so it
            // stays 0; DumpAsBytes does not write it.
            this.version = 0;
            this.CodeSequence = TagId.eGroupElement.Reserved;
        }

        /// <summary>
        /// In this form the entry is a concept name and no scheme version is set.
        /// </summary>
        public CCodedEntry(
            string CodeValue,
            string CodeSchemeDesignator,
            string CodeMeaning)
            :
            this(TagId.eGroupElement.ConceptNameCodeSequence, CodeValue, CodeSchemeDesignator, CodeMeaning)
        {
            // do nothing
        }

        /// <summary>
        /// Lets a caller pick the target sequence, such as ConceptCodeSequence for a value or
        /// MeasurementUnitCodeSequence for a unit. It passes null as the scheme version, so
        /// DumpAsBytes leaves that element out.
        /// </summary>
        public CCodedEntry(
            TagId.eGroupElement CodeSequence,
            string CodeValue,
            string CodeSchemeDesignator,
            string CodeMeaning)
            :
            this(CodeSequence, CodeValue, CodeSchemeDesignator, CodeMeaning, null)
        {
            // do nothing
        }

        /// <summary>
        /// All other constructors end here. The parameterless one runs first, so version stays 0
        /// and the fields not passed stay null.
        /// </summary>
        public CCodedEntry(
            TagId.eGroupElement CodeSequence,
            string CodeValue,
            string CodeSchemeDesignator,
            string CodeMeaning,
            string CodeSchemeVersion)
            :
            this()
        {
            // These assignments run after this() has finished, so they replace the Reserved
            // sequence. MappingResource, ContextGroupVersion and ContextIdentifier are not touched
            // and stay null.
            this.CodeSequence = CodeSequence;
            this.CodeValue = CodeValue;
            this.CodeSchemeDesignator = CodeSchemeDesignator;
            this.CodeSchemeVersion = CodeSchemeVersion;
            this.CodeMeaning = CodeMeaning;
        }

        /// <summary>
        /// Set to 0 by the parameterless constructor and not read by DumpAsBytes, so changing it
        /// does not alter the written bytes.
        /// </summary>
        public int version { get; set; }
        /// <summary>
        /// The sequence tag that DumpAsBytes opens. Reserved is the value that makes DumpAsBytes
        /// write nothing at all.
        /// </summary>
        public TagId.eGroupElement CodeSequence { get; set; }
        /// <summary>
        /// Value, designator and meaning are passed to WriteTag whenever the sequence is written.
        /// Unlike the version, they have no guard for null or empty text.
        /// </summary>
        public string CodeValue { get; set; }             // 0008,0100
        public string CodeSchemeDesignator { get; set; }  // 0008,0102
        public string CodeSchemeVersion { get; set; }     // 0008,0103
        public string CodeMeaning { get; set; }           // 0008,0104

        /// <summary>
        /// No constructor sets these three and DumpAsBytes does not write them, so setting them
        /// does not change the bytes DumpAsBytes produces.
        /// </summary>
        public string MappingResource { get; set; }         // 0008,0105
        public string ContextGroupVersion { get; set; }     // 0008,0106
        public string ContextIdentifier { get; set; }       // 0008,010F

        /// <summary>
        /// Writes one sequence holding one item with value, designator, the version when set, and
        /// meaning in that order.
        /// </summary>
        public void DumpAsBytes(CMyBuf myBuf, bool isExplicit)
        {
            // The byte order is read from the static CNode.BigEndian on each call rather than
            // passed in, so every entry written follows the setting current at that moment.
            bool isSmall = CNode.BigEndian;
            // Implicit encoding is passed on as the reverse flag; isSmall is the byte order of
            // the data set being written.
            bool isReverse = (!isExplicit);

            // An entry built by the parameterless constructor keeps CodeSequence at Reserved, and
            // then nothing at all is written to the buffer.
            if (CodeSequence != TagId.eGroupElement.Reserved)
            {
                
                // Opens the sequence named by CodeSequence. Each element written below lands
                // inside it until the two delimiters at the end.
                CDataElement.WriteHeadSequence(myBuf, isReverse, isSmall, CodeSequence);

                // Example: for GetCodedEntry(eUnitsOfMeasure.mmHg) this writes the value "mm[Hg]"
                // and then the designator "UCUM". There is no version, so the next element is the
                // meaning "mmHg".
                CDataElement.WriteTag(myBuf, isReverse, isSmall, TagId.eGroupElement.CodeValue, CodeValue);               // 0008,0100
                CDataElement.WriteTag(myBuf, isReverse, isSmall, TagId.eGroupElement.CodeSchemeDesignator, CodeSchemeDesignator); // 0008,0102
                // The scheme version is optional. Null, empty or whitespace omits the element
                // entirely, which is what the four-argument constructor gives by passing null.
                // When present it is written before the meaning.
                if (!string.IsNullOrWhiteSpace(CodeSchemeVersion))
                {
                    CDataElement.WriteTag(myBuf, isReverse, isSmall, TagId.eGroupElement.CodeSchemeVersion, CodeSchemeVersion);     // 0008,0103
                }

                CDataElement.WriteTag(myBuf, isReverse, isSmall, TagId.eGroupElement.CodeMeaning, CodeMeaning);          // 0008,0104

                // The item delimiter closes the single item and must come before the sequence
                // delimiter that closes the sequence opened by WriteHeadSequence. Swapping them
                // would leave the item unterminated inside the sequence.
                CDataElement.WriteItemDelimiter(myBuf, isSmall);
                CDataElement.WriteSequenceDelimiter(myBuf, isSmall);
            }
        }
    }

    /// <summary>
    /// Static lookup tables from application enums to coded entries. Each Get method returns a new
    /// CCodedEntry, so a caller may change the result without affecting later lookups.
    /// </summary>
    public class CCodedEntryDictionary
    {
        // *** CAUTION put unsupported type first, rather put new type to middle, insert before types that beginning with same prefix

        public enum FileFormatType
        {
            /// <summary>
            /// Values are positional: Default 0, VIP 1, USV 2, Torralia 3, USV5100 4, USV3504 5,
            /// USV2 6. Inserting a member shifts every later value, which changes any stored or
            /// compared numbers.
            /// </summary>
            Default,
            VIP,
            USV,
            Torralia,
            USV5100,
            USV3504,
            USV2,
            /// <summary>
            /// These names are aliases and add no values. FormatVIP is 1, FormatTorralia is 3, _13
            /// equals USV at 2 and _15 equals USV5100 at 4. .NET does not specify which name
            /// ToString returns when two names share a value.
            /// </summary>
            FormatVIP = VIP, FormatTorralia = Torralia, _13 = USV, _15 = USV5100
        }

        /// <summary>
        /// Values are implicit and positional. NotDefined is 0, so a default value maps to null in
        /// GetCodedEntry.
        /// </summary>
        public enum eBodyMap
        {
            /// <summary>
            /// The list counts up from NotDefined at 0, e.g. subclavian 1, axillary 2, brachial 3.
            /// Inserting a member renumbers every member that follows it.
            /// </summary>
            NotDefined,

            subclavian,
            axillary,
            brachial,

            wrist,
            wristRadial,
            wristUlnar,
            forearm,
            upperarm,

            hand,
            PalmarArchSuperficial,
            PalmarArchDeep,

            femoral,
            femoralSuperficial,
            popliteal,
            peroneal,
            tibialAnterior,
            tibialPosterior,
            pedisDorsalis,

            metatarsal,
            plantar,
            thigh,
            thighHigh,
            thighLow,
            calf,
            ankle,

            ankleTibialAnterior,
            ankleTibialPosterior,
            anklePedisDorsalis,

            digit,
            /// <summary>
            /// d1 to d5 have no case in GetCodedEntry and return null, whereas df1 to df5 and dt1
            /// to dt5 map to finger and toe codes.
            /// </summary>
            d1, d2, d3, d4, d5,
            DigitFinger,
            df1, df2, df3, df4, df5,
            DigitToe,
            dt1, dt2, dt3, dt4, dt5,

            // Venous Locations
            CommonFemoralVein,
            SuperficialFemoralVein,
            PoplitealVein,
            PeronealVein,
            AnteriorTibialVein,
            PosteriorTibialVein,
            GreatSaphenousVein,
            InternalJugularVein,
            SubclavianVein,
            AxillaryVein,
            BrachialVein,

            penis,
            penileArtery,

            /// <summary>
            /// No member from AnkleLateral through B5 has a case in GetCodedEntry, so each of them
            /// returns null there.
            /// </summary>
            AnkleLateral, AnkleMedial, LowerArm, LowerLeg, FeetDorsalPlantar, ErectileTissue,
            UpperArmComparison, FeetDorsalPlantarComparison, LowerArmToesComparison,
            UpperArmComparisonAuricular, LowerLegComparisonAuricular, ForearmComparisonAuricular,
            ToesComparisonAuricular, FingersComparisonAuricular, OtherComparisonAuricular,
            Auricular1, Auricular2, Auricular3, Auricular4, Auricular5, Auricular6,
            Auricular7, Auricular8, Auricular9, Auricular10, Auricular11, Auricular12,
            Carotid, BrachiocephalicArtery, CommonCarotidArtery, BifurcationCarotidArtery,
            InternalCarotid, ExternalCarotid, VertebralsArtery, B2, B3, B4, B5,

            /// <summary>
            /// Aliases add no values. Brachial and BrachialArtery both equal brachial at 3, so
            /// GetCodedEntry returns the Brachial Artery entry T-47160 for any of the three names.
            /// </summary>
            None = NotDefined, Brachial = brachial, BrachialArtery = brachial, SubclavianArteries = subclavian,
            Wrist = wrist, Forearm = forearm, UpperArm = upperarm, Thigh = thigh, LowerLegCalf = calf,
            DigitalToe = DigitToe, PenileArtery = penileArtery,
        }

        public enum eFindingMap
        {
            /// <summary>
            /// ArterialPressureMeasurements, at 1, is the one mapped member. NotDefined, at 0,
            /// makes GetCodedEntryName return null.
            /// </summary>
            NotDefined,

            ArterialPressureMeasurements
        }

        /// <summary>
        /// NotDefined is 0, so a default value maps to null in GetCodedEntry.
        /// </summary>
        public enum eFindingsMap
        {
            NotDefined,

            /// <summary>
            /// No is 1, Yes 2, Stress 3 and Rest 4. GetCodedEntry gives SRT codes for the first two
            /// and DCM codes for the last two.
            /// </summary>
            No,
            Yes,
            Stress,
            Rest
        }

        public enum eLaterality
        {
            /// <summary>
            /// NotDefined is 0, then Right 1, Left 2 and so on in the order listed.
            /// </summary>
            NotDefined,

            Right,
            Left,
            Bilateral,
            Unilateral,
            Lateral,
            Anterior,
            Posterior,
            Cephalic,
            Caudal,
            Medial,
            Central,
            Peripheral,
            External,
            Internal,
            Intermediate,
            Inferior,
            Superior,
            Transverse,
            Proximal,
            Distal,
            Postaxial,
            Preaxial,
            Apical,
            Basal,
            Afferent,
            Efferent,
            Coronal,
            Superficial,
            Deep,
            Horizontal,
            Longitudinal,
            Vertical,
            Sagittal,
            Axial,
            Extra_articular,
            Surface,
            Gutter,
            Hilar,
            Capsular,
            Subcapsular,
            Edge,
            Anterolateral,
            Posterolateral,
            Intra_articular,
            Marginal,
            /// <summary>
            /// right and left share the values of Right and Left. N_A is 0 like NotDefined, so
            /// GetCodedEntryValue treats N_A as unmapped and returns null.
            /// </summary>
            right = Right, left = Left, N_A = NotDefined
        }

        /// <summary>
        /// There is no NotDefined member. A default value is SystolicBloodPressure, so
        /// GetCodedEntryName returns an entry even for an unset value.
        /// </summary>
        public enum eNumeric
        {
            /// <summary>
            /// Value 0. A member added after it keeps this mapping, but one inserted before it
            /// would change which concept a default value gets.
            /// </summary>
            SystolicBloodPressure
        }

        public enum eSelectionMethod
        {
            /// <summary>
            /// NotDefined is 0, UserChosenValue 1, MostRecentValueChosen 2 and MeanValueChosen 3.
            /// </summary>
            NotDefined,

            UserChosenValue,
            MostRecentValueChosen,
            MeanValueChosen,
            /// <summary>
            /// manual is an alias of UserChosenValue at 1. GetCodedEntryValue takes its meaning
            /// from ToString, and .NET does not specify which of two names sharing a value ToString
            /// returns.
            /// </summary>
            manual = UserChosenValue
        }

        /// <summary>
        /// There is no NotDefined member here. arbitrary is value 0, so an unset or default
        /// eUnitsOfMeasure yields the arbitrary-unit entry instead of null.
        /// </summary>
        public enum eUnitsOfMeasure
        {
            /// <summary>
            /// Positions run from arbitrary at 0 and unary at 1 up to second at 16, seventeen
            /// distinct values in all.
            /// </summary>
            arbitrary,
            unary,
            bit,
            day,
            degreesCelsius,
            degreesFahrenheit,
            hour,
            kHz,
            Hz,
            MHz,
            minute,
            mmHg,
            mm,
            mms,
            percent,
            ratio,
            second,
            /// <summary>
            /// Aliases add no values. no_units and Number are unary at 1, and si_degC, Celsius,
            /// si_degF and Fahrenheit match the two temperature members. So GetCodedEntry gives "1"
            /// for Number and "Cel" for Celsius.
            /// </summary>
            no_units = unary, Number = unary, si_degC = degreesCelsius, Celsius = degreesCelsius, si_degF = degreesFahrenheit, Fahrenheit = degreesFahrenheit
        }

        /// <summary>
        /// Scheme designators passed as CodeSchemeDesignator. SCT is used for the arterial pressure
        /// name, SRT for body sites, Yes/No findings, laterality and systolic pressure, UCUM for
        /// units, and DCM for stress phases and selection methods.
        /// </summary>
        private const string SCT = "SCT";
        private const string SRT = "SRT";
        private const string UCUM = "UCUM";
        private const string DCM = "DCM";

        /// <summary>
        /// Returns a concept name entry, written under ConceptNameCodeSequence, for the given
        /// numeric measurement.
        /// </summary>
        public static CCodedEntry GetCodedEntryName(eNumeric Numeric)
        {
            if (Numeric == eNumeric.SystolicBloodPressure)
            {
                // This uses the same code value and meaning as CodeValuePressureSystolic and
                // CodeMeaningPressureSystolic in CCodedEntryDictionaryUSV. Changing one without
                // the other makes the two disagree.
                return new CCodedEntry(TagId.eGroupElement.ConceptNameCodeSequence, @"F-008EC", SRT, @"Systolic Blood Pressure");
            }

            // Every defined eNumeric value takes the branch above, so this line is reached only by
            // a nonzero integer cast to eNumeric.
            return null;
        }

        public static CCodedEntry GetCodedEntryName(eFindingMap finding)
        {
            string codeValue;
            string codeMeaning;

            // Any value other than ArterialPressureMeasurements, including NotDefined, returns
            // null without building an entry.
            if (finding == eFindingMap.ArterialPressureMeasurements)
            {
                codeValue = "73002000";
                codeMeaning = "Arterial Pressure Measurements";
            }
            else
            {
                return null;
            }

            // This concept uses the SCT designator with a numeric code, unlike the SRT codes
            // elsewhere in this class.
            return new CCodedEntry(TagId.eGroupElement.ConceptNameCodeSequence, codeValue, SCT, codeMeaning);
        }

        /// <summary>
        /// Turns a finding into a value entry under ConceptCodeSequence. No and Yes set codeValue
        /// and codeMeaning and break to the shared SRT return. Stress and Rest return their own DCM
        /// entries at once.
        /// </summary>
        public static CCodedEntry GetCodedEntry(eFindingsMap finding)
        {
            string codeValue;
            string codeMeaning;

            // Trace for Yes: codeValue becomes "R-0038D" and codeMeaning "Yes", and the break
            // leads to an SRT entry under ConceptCodeSequence.
            switch (finding)
            {
                case eFindingsMap.No:
                    codeValue = "R-00339";
                    codeMeaning = "No";
                    break;
                case eFindingsMap.Yes:
                    codeValue = "R-0038D";
                    codeMeaning = "Yes";
                    break;
                // Stress test phases are DICOM (DCM) codes, not SNOMED.
                case eFindingsMap.Stress:
                    return new CCodedEntry(TagId.eGroupElement.ConceptCodeSequence, "109703", DCM, "Stress Phase");
                case eFindingsMap.Rest:
                    return new CCodedEntry(TagId.eGroupElement.ConceptCodeSequence, "109702", DCM, "Resting Phase");
                // NotDefined and any integer cast outside 1 to 4 return null.
                default:
                    return null;
            }

            // Findings are values, so they go in the concept code sequence. Names built by
            // GetCodedEntryName go in the concept name sequence.
            return new CCodedEntry(TagId.eGroupElement.ConceptCodeSequence, codeValue, SRT, codeMeaning);
        }

        /// <summary>
        /// Looks up one SRT anatomic code per body site and returns it as a value entry under
        /// ConceptCodeSequence.
        /// </summary>
        public static CCodedEntry GetCodedEntry(eBodyMap BodyMap)
        {
            string codeValue;
            string codeMeaning;

            // Members with no case, namely NotDefined, hand, plantar and d1 to d5, fall to the
            // default and return null.
            switch (BodyMap)
            {
                // Arterial Locations
                case eBodyMap.brachial:
                    // Reached by brachial and by its aliases Brachial and BrachialArtery, which
                    // all share value 3.
                    codeValue = "T-47160";
                    codeMeaning = "Brachial Artery";
                    break;
                case eBodyMap.subclavian:
                    codeValue = "T-46100";
                    codeMeaning = "Subclavian Artery";
                    break;
                case eBodyMap.axillary:
                    codeValue = "T-47100";
                    codeMeaning = "Axillary Artery";
                    break;
                case eBodyMap.wristUlnar:
                    codeValue = "T-47200";
                    codeMeaning = "Ulnar Artery";
                    break;
                case eBodyMap.wristRadial:
                    codeValue = "T-47300";
                    codeMeaning = "Radial Artery";
                    break;
                case eBodyMap.PalmarArchSuperficial:
                    codeValue = "T-47240";
                    codeMeaning = "Superficial Palmar Arch";
                    break;
                case eBodyMap.PalmarArchDeep:
                    codeValue = "T-47340";
                    codeMeaning = "Deep Palmar Arch";
                    break;
                case eBodyMap.femoral:
                    codeValue = "T-47400";
                    codeMeaning = "Common Femoral Artery";
                    break;
                case eBodyMap.femoralSuperficial:
                    codeValue = "T-47403";
                    codeMeaning = "Superficial Femoral Artery";
                    break;
                case eBodyMap.peroneal:
                    codeValue = "T-47630";
                    codeMeaning = "Peroneal Artery";
                    break;
                case eBodyMap.popliteal:
                    codeValue = "T-47500";
                    codeMeaning = "Popliteal Artery";
                    break;
                // The trunk and ankle variants of the same artery share one code and meaning, so a
                // written entry does not tell them apart.
                case eBodyMap.tibialPosterior:
                case eBodyMap.ankleTibialPosterior:
                    codeValue = "T-47600";
                    codeMeaning = "Posterior Tibial Artery";
                    break;
                case eBodyMap.tibialAnterior:
                case eBodyMap.ankleTibialAnterior:
                    codeValue = "T-47700";
                    codeMeaning = "Anterior Tibial Artery";
                    break;
                case eBodyMap.pedisDorsalis:
                case eBodyMap.anklePedisDorsalis:
                    codeValue = "T-47741";  // FMA 44633
                    codeMeaning = "Dorsalis Pedis Artery";
                    break;
                case eBodyMap.penis:
                    codeValue = "T-91000";
                    codeMeaning = "Penis";
                    break;
                case eBodyMap.penileArtery:
                    codeValue = "T-46807";
                    codeMeaning = "Penile Artery";
                    break;

                // 0000- T-Dxxxx SRT Regions

                case eBodyMap.thighHigh:
                    codeValue = "T-D07C0";
                    codeMeaning = "High Thigh";
                    break;
                case eBodyMap.thighLow:
                    codeValue = "T-D9100";
                    codeMeaning = "Low Thigh";
                    break;
                case eBodyMap.thigh:
                    codeValue = "T-D9100";
                    codeMeaning = "Thigh";
                    break;
                case eBodyMap.calf:
                    codeValue = "T-D9440";
                    codeMeaning = "Calf";
                    break;
                case eBodyMap.ankle:
                    codeValue = "T-D9500";
                    codeMeaning = "Ankle";
                    break;
                case eBodyMap.metatarsal:
                    codeValue = "T-D9707";
                    codeMeaning = "Metatarsal";
                    break;
                // digit is the generic digit code, and DigitFinger and DigitToe are its finger and
                // toe forms. df1 to df5 and dt1 to dt5 step the code in tens, e.g. df1 is T-D8810
                // and df5 is T-D8850.
                case eBodyMap.digit:
                    codeValue = "T-D03C0";
                    codeMeaning = "Digit";
                    break;
                case eBodyMap.DigitFinger:
                    codeValue = "T-D8800";
                    codeMeaning = "Finger";
                    break;
                case eBodyMap.df1:
                    codeValue = "T-D8810";
                    codeMeaning = "Thumb";
                    break;
                case eBodyMap.df2:
                    codeValue = "T-D8820";
                    codeMeaning = "Index Finger";
                    break;
                case eBodyMap.df3:
                    codeValue = "T-D8830";
                    codeMeaning = "Middle Finger";
                    break;
                case eBodyMap.df4:
                    codeValue = "T-D8840";
                    codeMeaning = "Ring Finger";
                    break;
                case eBodyMap.df5:
                    codeValue = "T-D8850";
                    codeMeaning = "Little Finger";
                    break;
                case eBodyMap.DigitToe:
                    codeValue = "T-D9800";
                    codeMeaning = "Toe";
                    break;
                case eBodyMap.dt1:
                    codeValue = "T-D9810";
                    codeMeaning = "Great Toe";
                    break;
                case eBodyMap.dt2:
                    codeValue = "T-D9820";
                    codeMeaning = "Second Toe";
                    break;
                case eBodyMap.dt3:
                    codeValue = "T-D9830";
                    codeMeaning = "Third Toe";
                    break;
                case eBodyMap.dt4:
                    codeValue = "T-D9840";
                    codeMeaning = "Fourth Toe";
                    break;
                case eBodyMap.dt5:
                    codeValue = "T-D9850";
                    codeMeaning = "Fifth Toe";
                    break;
                case eBodyMap.forearm:
                    codeValue = "T-D8500";
                    codeMeaning = "Forearm";
                    break;
                case eBodyMap.wrist:
                    codeValue = "T-D0787";
                    codeMeaning = "Wrist";
                    break;

                    // Venous Locations
                case eBodyMap.InternalJugularVein:
                    codeValue = "T-48170";
                    codeMeaning = "Internal Jugular Vein";
                    break;
                case eBodyMap.SubclavianVein:
                    codeValue = "T-48330";
                    codeMeaning = "Subclavian Vein";
                    break;
                case eBodyMap.AxillaryVein:
                    codeValue = "T-49110";
                    codeMeaning = "Axillary Vein";
                    break;
                case eBodyMap.BrachialVein:
                    codeValue = "T-D";
                    codeMeaning = "Brachial Vein";
                    break;
                case eBodyMap.CommonFemoralVein:
                    codeValue = "G-035B";
                    codeMeaning = "Common Femoral Vein";
                    break;
                case eBodyMap.SuperficialFemoralVein:
                    codeValue = "G-035A";
                    codeMeaning = "Superficial Femoral Vein";
                    break;
                case eBodyMap.PoplitealVein:
                    codeValue = "T-49640";
                    codeMeaning = "Popliteal Vein";
                    break;
                case eBodyMap.PeronealVein:
                    codeValue = "T-49650";
                    codeMeaning = "Peroneal Vein";
                    break;
                case eBodyMap.AnteriorTibialVein:
                    codeValue = "T-49630";
                    codeMeaning = "Anterior Tibial Vein";
                    break;
                case eBodyMap.PosteriorTibialVein:
                    codeValue = "T-49620";
                    codeMeaning = "Posterior Tibial Vein";
                    break;
                case eBodyMap.GreatSaphenousVein:
                    codeValue = "T-49530";
                    codeMeaning = "Great Saphenous Vein";
                    break;
                    
                // Also reached by upperarm, by every member from AnkleLateral to B5 and by
                // out-of-range casts, so callers must handle null.
                default:
                    return null;
            }

            // Every mapped body site reaches this line, so each one carries SRT and
            // ConceptCodeSequence whatever the prefix of its code value.
            return new CCodedEntry(TagId.eGroupElement.ConceptCodeSequence, codeValue, SRT, codeMeaning);
        }

        /// <summary>
        /// Every unit goes in the measurement unit sequence under UCUM. Codes such as "mm[Hg]" and
        /// "{ratio}" keep their brackets as UCUM spells them.
        /// </summary>
        public static CCodedEntry GetCodedEntry(eUnitsOfMeasure UnitsOfMeasure)
        {
            // Each of the 17 defined members has its own case, so default is reached only by an
            // integer cast outside 0 to 16.
            switch (UnitsOfMeasure)
            {
                case eUnitsOfMeasure.arbitrary:
                    return new CCodedEntry(TagId.eGroupElement.MeasurementUnitCodeSequence, "[arb'U]", UCUM, "arbitrary unit");
                case eUnitsOfMeasure.unary:
                    return new CCodedEntry(TagId.eGroupElement.MeasurementUnitCodeSequence, "1", UCUM, "unary");
                case eUnitsOfMeasure.bit:
                    return new CCodedEntry(TagId.eGroupElement.MeasurementUnitCodeSequence, "bit", UCUM, "bit");
                case eUnitsOfMeasure.day:
                    return new CCodedEntry(TagId.eGroupElement.MeasurementUnitCodeSequence, "d", UCUM, "day");
                case eUnitsOfMeasure.degreesCelsius:
                    return new CCodedEntry(TagId.eGroupElement.MeasurementUnitCodeSequence, "Cel", UCUM, "degrees Celsius");
                case eUnitsOfMeasure.degreesFahrenheit:
                    return new CCodedEntry(TagId.eGroupElement.MeasurementUnitCodeSequence, "[degF]", UCUM, "degrees Fahrenheit");
                case eUnitsOfMeasure.hour:
                    return new CCodedEntry(TagId.eGroupElement.MeasurementUnitCodeSequence, "h", UCUM, "hour");
                case eUnitsOfMeasure.kHz:
                    return new CCodedEntry(TagId.eGroupElement.MeasurementUnitCodeSequence, "kHz", UCUM, "kilohertz");
                case eUnitsOfMeasure.Hz:
                    return new CCodedEntry(TagId.eGroupElement.MeasurementUnitCodeSequence, "Hz", UCUM, "Hertz");
                case eUnitsOfMeasure.MHz:
                    return new CCodedEntry(TagId.eGroupElement.MeasurementUnitCodeSequence, "MHz", UCUM, "megahertz");
                case eUnitsOfMeasure.minute:
                    return new CCodedEntry(TagId.eGroupElement.MeasurementUnitCodeSequence, "min", UCUM, "minute");
                case eUnitsOfMeasure.mmHg:
                    return new CCodedEntry(TagId.eGroupElement.MeasurementUnitCodeSequence, "mm[Hg]", UCUM, "mmHg");
                case eUnitsOfMeasure.mm:
                    return new CCodedEntry(TagId.eGroupElement.MeasurementUnitCodeSequence, "mm", UCUM, "millimeter");
                case eUnitsOfMeasure.mms:
                    return new CCodedEntry(TagId.eGroupElement.MeasurementUnitCodeSequence, "mm/s", UCUM, "millimeter per second");
                case eUnitsOfMeasure.percent:
                    return new CCodedEntry(TagId.eGroupElement.MeasurementUnitCodeSequence, "%", UCUM, "percent");
                case eUnitsOfMeasure.ratio:
                    return new CCodedEntry(TagId.eGroupElement.MeasurementUnitCodeSequence, "{ratio}", UCUM, "ratio");
                case eUnitsOfMeasure.second:
                    return new CCodedEntry(TagId.eGroupElement.MeasurementUnitCodeSequence, "s", UCUM, "second");
                default:
                    return null;
            }
        }

        /// <summary>
        /// Builds a laterality or direction value entry under ConceptCodeSequence, with an SRT code
        /// from the G-A series.
        /// </summary>
        public static CCodedEntry GetCodedEntryValue(eLaterality Laterality)
        {
            string codeValue;

            // Right to Basal take consecutive codes G-A100 to G-A123 in enum order, e.g. Left at 2
            // gives G-A101. Superficial and Deep jump to G-A139 and G-A140.
            switch (Laterality)
            {
                case eLaterality.Right:
                    codeValue = "G-A100";
                    break;
                case eLaterality.Left:
                    codeValue = "G-A101";
                    break;
                case eLaterality.Bilateral:
                    codeValue = "G-A102";
                    break;
                case eLaterality.Unilateral:
                    codeValue = "G-A103";
                    break;
                case eLaterality.Lateral:
                    codeValue = "G-A104";
                    break;
                case eLaterality.Anterior:
                    codeValue = "G-A105";
                    break;
                case eLaterality.Posterior:
                    codeValue = "G-A106";
                    break;
                case eLaterality.Cephalic:
                    codeValue = "G-A107";
                    break;
                case eLaterality.Caudal:
                    codeValue = "G-A108";
                    break;
                case eLaterality.Medial:
                    codeValue = "G-A109";
                    break;
                case eLaterality.Central:
                    codeValue = "G-A110";
                    break;
                case eLaterality.Peripheral:
                    codeValue = "G-A111";
                    break;
                case eLaterality.External:
                    codeValue = "G-A112";
                    break;
                case eLaterality.Internal:
                    codeValue = "G-A113";
                    break;
                case eLaterality.Intermediate:
                    codeValue = "G-A114";
                    break;
                case eLaterality.Inferior:
                    codeValue = "G-A115";
                    break;
                case eLaterality.Superior:
                    codeValue = "G-A116";
                    break;
                case eLaterality.Transverse:
                    codeValue = "G-A117";
                    break;
                case eLaterality.Proximal:
                    codeValue = "G-A118";
                    break;
                case eLaterality.Distal:
                    codeValue = "G-A119";
                    break;
                case eLaterality.Postaxial:
                    codeValue = "G-A120";
                    break;
                case eLaterality.Preaxial:
                    codeValue = "G-A121";
                    break;
                case eLaterality.Apical:
                    codeValue = "G-A122";
                    break;
                case eLaterality.Basal:
                    codeValue = "G-A123";
                    break;

                case eLaterality.Superficial:
                    codeValue = "G-A139";
                    break;
                case eLaterality.Deep:
                    codeValue = "G-A140";
                    break;

                // Afferent, Efferent, Coronal and every member from Horizontal to Marginal also
                // end here with null.
                default:
                    return null;
            }

            // The code meaning is the enum member's name, so renaming a member such as Right
            // changes the CodeMeaning written into reports. NotDefined and members with no case
            // here, such as Extra_articular or Marginal, return null.
            var codeMeaning = Laterality.FirstName();

            // Example: Left gives an entry with code G-A101, designator SRT, the meaning from
            // FirstName and the ConceptCodeSequence tag.
            return new CCodedEntry(TagId.eGroupElement.ConceptCodeSequence, codeValue, SRT, codeMeaning);
        }

        /// <summary>
        /// Pairs the fixed Laterality concept name with the value entry from GetCodedEntryValue,
        /// e.g. Right gives name G-C171 with value G-A100.
        /// </summary>
        public static CNodeCode GetNodeCode(eLaterality Laterality)
        {
            CCodedEntry codedEntryValue = GetCodedEntryValue(Laterality);

            if (codedEntryValue == null)
            {
                return null;
            }

            // The name half of the pair is fixed. When the laterality is unmapped the caller gets
            // null rather than a pair with a missing value.
            return new CNodeCode(new CCodedEntry(TagId.eGroupElement.ConceptNameCodeSequence, "G-C171", SRT, "Laterality"), codedEntryValue);
        }

        /// <summary>
        /// Selection methods use DCM codes. NotDefined returns null.
        /// </summary>
        public static CCodedEntry GetCodedEntryValue(eSelectionMethod SelectionMethod)
        {
            string codeValue;

            // UserChosenValue gives 121410, MostRecentValueChosen 121411 and MeanValueChosen
            // 121412. manual, as an alias of UserChosenValue, takes the same case.
            switch (SelectionMethod)
            {
                case eSelectionMethod.UserChosenValue:
                    codeValue = "121410";
                    break;
                case eSelectionMethod.MostRecentValueChosen:
                    codeValue = "121411";
                    break;
                case eSelectionMethod.MeanValueChosen:
                    codeValue = "121412";
                    break;
                default:
                    return null;
            }

            // The meaning is the member name as written, e.g. "MeanValueChosen" with no spaces, so
            // renaming a member changes report output.
            var codeMeaning = SelectionMethod.ToString();

            return new CCodedEntry(TagId.eGroupElement.ConceptCodeSequence, codeValue, DCM, codeMeaning);
        }

        /// <summary>
        /// Follows the same pattern as the laterality overload: the fixed Selection Method name
        /// 121404 under DCM paired with the looked-up value, e.g. MeanValueChosen gives 121404 with
        /// 121412.
        /// </summary>
        public static CNodeCode GetNodeCode(eSelectionMethod SelectionMethod)
        {
            CCodedEntry codedEntryValue = GetCodedEntryValue(SelectionMethod);

            if (codedEntryValue == null)
            {
                return null;
            }

            // The name half is fixed, and an unmapped method gives null rather than a half-empty
            // pair.
            return new CNodeCode(new CCodedEntry(TagId.eGroupElement.ConceptNameCodeSequence, "121404", DCM, "Selection Method"), codedEntryValue);
        }

        /// <summary>
        /// All other members are static, so an instance holds no state and the lookups do not need
        /// one.
        /// </summary>
        public CCodedEntryDictionary()
        {
        }
    }
}
