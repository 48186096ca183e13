/*
 * A TIME content item whose value is a string in HHMMSS form. The static Convert helpers produce
 * that string from a TimeSpan or a DateTime. DumpContentAsBytes writes the value type "TIME", the
 * name and then the value.
 */
using System;
using drabetia.share.utils;

namespace drabetia.share.dicom.SR
{
    /// <summary>
    /// 代表以HHMMSS（*）格式指定的一天中的時間節點
    /// </summary>
    public class CNodeTime : CNode
    {
        /// <summary>
        /// 以HHMMSS（*）格式指定的一天中的多少時間
        /// </summary>
        public string TimeValue { get; set; }

        /// <summary>
        /// 以<see cref="timeSpan"/>轉換為以HHMMSS（*）格式
        /// </summary>
        public static string Convert(TimeSpan timeSpan)
        {
            // The custom "hh" token is only the hours component, so days are dropped: 1.02:03:04
            // gives "020304". Fractions of a second are dropped too.
            return timeSpan.ToString("hhmmss");
        }

        /// <summary>
        /// 以<see cref="dateTime"/>轉換為以HHMMSS（*）格式
        /// </summary>
        public static string Convert(DateTime dateTime)
        {
            // TimeOfDay keeps only the clock part, so 14:05:09.7 on any date gives "140509".
            return Convert(dateTime.TimeOfDay);
        }
        public CNodeTime(CCodedEntry Name, string timeValue, CNode.eRelationshipType RelationshipType)
        {
            this.Name = Name;
            this.RelationshipType = RelationshipType;

            this.TimeValue = timeValue;
        }

        public CNodeTime(CCodedEntry Name, string timeValue):this(Name, timeValue, eRelationshipType.Contains)
        {
        }

        public override void DumpContentAsBytes(CMyBuf myBuf, bool isExplicit)
        {
            bool TagIsEnd = BigEndian;
            bool isImplicit = (isExplicit == false);

            CDataElement.WriteTag(myBuf, isImplicit, TagIsEnd, TagId.eGroupElement.ValueType, "TIME");

 	        base.DumpContentAsBytes(myBuf, isExplicit);

            // A null or blank time is omitted, leaving only the value type and the name.
            if (string.IsNullOrWhiteSpace(TimeValue) == false)
            {
                CDataElement.WriteTag(myBuf, isImplicit, TagIsEnd, TagId.eGroupElement.ValueTime, TimeValue);
            }
        }
    }
}
