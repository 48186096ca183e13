/*
 * Writes a numeric measurement content item. CNode.DumpAsBytes calls this override after the
 * relationship tag and before any children. It writes the NUM value type, then the concept name
 * through the base class, then a measured value sequence that holds the units and the number.
 */
using drabetia.share.utils;

namespace drabetia.share.dicom.SR
{
    public class CNodeNum : CNode
    {
        /// <summary>
        /// Decimal string（DS）
        /// 15
        /// 允許數字0-9，+，-，E或e和小數點「.」
        /// </summary>
        public string NumericValue { get; set; }
        /// <summary>
        /// May be null. The measured value item then carries only the number, or nothing at all.
        /// </summary>
        public CCodedEntry Units { get; set; }

        public CNodeNum(CCodedEntry Name, CCodedEntry Units, string NumericValue, CNode.eRelationshipType RelationshipType)
        {
            this.Name = Name;
            this.RelationshipType = RelationshipType;
            this.Units = Units;
            this.NumericValue = NumericValue;
        }

        /// <summary>
        /// Defaults to Contains, so nodes built this way always get a relationship tag.
        /// </summary>
        public CNodeNum(CCodedEntry Name, CCodedEntry Units, string NumericValue):this(Name, Units, NumericValue, eRelationshipType.Contains)
        {
        }

        public override void DumpContentAsBytes(CMyBuf myBuf, bool isExplicit)
        {
            bool TagIsEnd = BigEndian;
            bool isImplicit = (isExplicit == false);

            // The value type goes first, so the concept name that the base class writes follows
            // it, as in the other node kinds.
            CDataElement.WriteTag(myBuf, isImplicit, TagIsEnd, TagId.eGroupElement.ValueType, "NUM");

 	        base.DumpContentAsBytes(myBuf, isExplicit);

            // The measured value is written as a single-item sequence. The units are skipped when
            // null and the number is skipped when blank, but the item and the sequence are always
            // closed.
            CDataElement.WriteHeadSequence(myBuf, isImplicit, TagIsEnd, TagId.eGroupElement.MeasuredValueSequence);
            {
                if (Units != null)
                {
                    Units.DumpAsBytes(myBuf, isExplicit);
                }

                // The string is written exactly as stored. It is not parsed or reformatted here.
                if (string.IsNullOrWhiteSpace(NumericValue) == false)
                {
                    CDataElement.WriteTag(myBuf, isImplicit, TagIsEnd, TagId.eGroupElement.ValueNumeric, NumericValue);
                }

                CDataElement.WriteItemDelimiter(myBuf, TagIsEnd);
            }
            CDataElement.WriteSequenceDelimiter(myBuf, TagIsEnd);
        }
    }
}
