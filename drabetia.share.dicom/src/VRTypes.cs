/*
 * Maps DICOM value representation (VR) codes to readable names and to the byte used for padding
 * values of each code. The enum holds the two-letter codes plus NotValid, and the public constants
 * give spelled-out aliases for the same members. The static constructor fills the name dictionary
 * once, and GetTypeName reads from it. The string overload of GetTypeName first goes through
 * ParseVRType, which turns text it cannot parse into NotValid. GetPaddingChar does not use the
 * dictionary and picks its byte with a switch.
 */
using System;
using System.Collections.Generic;

namespace drabetia.share.dicom
{
    public static class VRTypes
    {
        /// <summary>
        /// NotValid is declared first, so it has the value 0 and is what a default or uninitialised
        /// eVRTypes holds. The member names are exactly the text ParseVRType accepts.
        /// </summary>
        public enum eVRTypes { NotValid, AE, AS, AT, CS, DA, DL, DS, DT, FL, FD, IS, LO, LT, OB, OF, OW, PN, SH, SL, SQ, SS, ST, TM, UI, UL, UN, US, UT }
        /// <summary>
        /// Holds one entry per declared enum member, NotValid included. It is written only by
        /// BuildTypeNames and read only by GetTypeName.
        /// </summary>
        private static Dictionary<eVRTypes, string> _typeNames;
        


        /// <summary>
        /// These are const aliases, so callers get the enum value compiled in. Each equals the
        /// two-letter member it names.
        /// </summary>
        public const eVRTypes ApplicationEntity = eVRTypes.AE;
        public const eVRTypes AgeString = eVRTypes.AS;
        public const eVRTypes AttributeTag = eVRTypes.AT;

        public const eVRTypes CodeString = eVRTypes.CS;
        
        public const eVRTypes Date = eVRTypes.DA;
        public const eVRTypes Delimination = eVRTypes.DL;
        public const eVRTypes DecimalString = eVRTypes.DS;
        public const eVRTypes DateTime = eVRTypes.DT;
        
        public const eVRTypes FloatingPointDouble = eVRTypes.FD;
        public const eVRTypes FloatingPointSingle = eVRTypes.FL;
        
        public const eVRTypes IntegerString = eVRTypes.IS;
        
        public const eVRTypes LongString = eVRTypes.LO;
        public const eVRTypes LongText = eVRTypes.LT;

        public const eVRTypes OtherByteString = eVRTypes.OB;
        public const eVRTypes OtherFloatString = eVRTypes.OF;
        public const eVRTypes OtherWordString = eVRTypes.OW;
        
        public const eVRTypes PersonName = eVRTypes.PN;
        
        public const eVRTypes ShortString = eVRTypes.SH;
        public const eVRTypes SignedLong = eVRTypes.SL;
        public const eVRTypes SequenceOfItems = eVRTypes.SQ;
        public const eVRTypes SignedShort = eVRTypes.SS;
        public const eVRTypes ShortText = eVRTypes.ST;
        
        public const eVRTypes Time = eVRTypes.TM;
        
        public const eVRTypes UniqueIdentifier = eVRTypes.UI;
        public const eVRTypes UnsignedLong = eVRTypes.UL;
        public const eVRTypes Unkown = eVRTypes.UN;
        public const eVRTypes UnsignedShort = eVRTypes.US;
        public const eVRTypes UnlimitedText = eVRTypes.UT;


        /// <summary>
        /// Runs once before the first static method call, so _typeNames is already filled whenever
        /// GetTypeName reads it.
        /// </summary>
        static VRTypes()
        {
            VRTypes.BuildTypeNames();
        }

        private static void BuildTypeNames()
        {
            // Dictionary.Add throws on a repeated key, so each member may be added only once. A
            // duplicate here would make the static constructor fail and leave the class unusable.
            VRTypes._typeNames = new Dictionary<eVRTypes, string>();
            VRTypes._typeNames.Add(eVRTypes.AE, "Application Entity");
            VRTypes._typeNames.Add(eVRTypes.AS, "Age String");
            VRTypes._typeNames.Add(eVRTypes.AT, "Attribute Tag");
            VRTypes._typeNames.Add(eVRTypes.CS, "Code String");
            VRTypes._typeNames.Add(eVRTypes.DA, "Date");
            VRTypes._typeNames.Add(eVRTypes.DL, "Delimination");
            VRTypes._typeNames.Add(eVRTypes.DS, "Decimal String");
            VRTypes._typeNames.Add(eVRTypes.DT, "Date Time");
            VRTypes._typeNames.Add(eVRTypes.FD, "Floating Point Double");
            VRTypes._typeNames.Add(eVRTypes.FL, "Floating Point Single");
            VRTypes._typeNames.Add(eVRTypes.IS, "Integer String");
            VRTypes._typeNames.Add(eVRTypes.LO, "Long String");
            VRTypes._typeNames.Add(eVRTypes.LT, "Long Text");
            VRTypes._typeNames.Add(eVRTypes.NotValid, "Not Valid");
            VRTypes._typeNames.Add(eVRTypes.OB, "Other Byte String");
            VRTypes._typeNames.Add(eVRTypes.OF, "Other Float String");
            VRTypes._typeNames.Add(eVRTypes.OW, "Other Word String");
            VRTypes._typeNames.Add(eVRTypes.PN, "Person Name");
            VRTypes._typeNames.Add(eVRTypes.SH, "Short String");
            VRTypes._typeNames.Add(eVRTypes.SL, "Signed Long");
            VRTypes._typeNames.Add(eVRTypes.SQ, "Sequence Of Items");
            VRTypes._typeNames.Add(eVRTypes.SS, "Signed Short");
            VRTypes._typeNames.Add(eVRTypes.ST, "Short Text");
            VRTypes._typeNames.Add(eVRTypes.TM, "Time");
            VRTypes._typeNames.Add(eVRTypes.UI, "Unique Identifier");
            VRTypes._typeNames.Add(eVRTypes.UL, "Unsigned Long");
            VRTypes._typeNames.Add(eVRTypes.UN, "Unknown");
            VRTypes._typeNames.Add(eVRTypes.US, "Unsigned Short");
            VRTypes._typeNames.Add(eVRTypes.UT, "Unlimited Text");
        }

        /// <summary>
        /// For example, "PN" parses to eVRTypes.PN and yields "Person Name". An unknown text such
        /// as "XX" parses to NotValid and yields "Not Valid", not an empty string.
        /// </summary>
        public static string GetTypeName(string VRType)
        {
            return VRTypes.GetTypeName(VRTypes.ParseVRType(VRType));
        }

        public static string GetTypeName(eVRTypes VRType)
        {
            // Only values outside the declared members miss here, such as (eVRTypes)99. Those
            // return an empty string.
            if (VRTypes._typeNames.ContainsKey(VRType))
			{
                return VRTypes._typeNames[VRType];
            }

            return "";
        }

        // padding character
        public static byte GetPaddingChar(VRTypes.eVRTypes VRType)
        {
            // 32 is the ASCII space and is returned for the text-like codes. 0 is a null byte and
            // is returned for the binary codes and for UI. For example, CS gives 32 and US gives
            // 0. NotValid and undeclared values fall to default and also give 0.
            switch (VRType)
            {
                case eVRTypes.AE:
                    return 32;
                case eVRTypes.AS:
                    return 0;
                case eVRTypes.AT:
                    return 0;
                case eVRTypes.CS:
                    return 32;
                case eVRTypes.DA:
                    return 32;
                case eVRTypes.DL:
                    return 0;
                case eVRTypes.DS:
                    return 32;
                case eVRTypes.DT:
                    return 32;
                case eVRTypes.FL:
                    return 0;
                case eVRTypes.FD:
                    return 0;
                case eVRTypes.IS:
                    return 32;
                case eVRTypes.LO:
                    return 32;
                case eVRTypes.LT:
                    return 32;
                case eVRTypes.OB:
                    return 0;
                case eVRTypes.OF:
                    return 0;
                case eVRTypes.OW:
                    return 0;
                case eVRTypes.PN:
                    return 32;
                case eVRTypes.SH:
                    return 32;
                case eVRTypes.SL:
                    return 0;
                case eVRTypes.SQ:
                    return 0;
                case eVRTypes.SS:
                    return 0;
                case eVRTypes.ST:
                    return 32;
                case eVRTypes.TM:
                    return 32;
                case eVRTypes.UI:
                    return 0;
                case eVRTypes.UL:
                    return 0;
                case eVRTypes.UN:
                    return 0;
                case eVRTypes.US:
                    return 0;
                case eVRTypes.UT:
                    return 32;
                default:
                    return 0;
            }
        }

        // Parse a vr type from string
        public static eVRTypes ParseVRType(string VRType)
        {
            try
            {
                // Enum.Parse is case-sensitive here, so "pn" fails. It also accepts numeric text:
                // "17" yields PN, and "99" yields an undeclared value without throwing.
                return (eVRTypes)Enum.Parse(typeof(eVRTypes), VRType);
            }
            catch
            {
                // Covers null, empty, and unrecognised input, all of which make Enum.Parse throw.
                return eVRTypes.NotValid;
            }
        }
    }
}
