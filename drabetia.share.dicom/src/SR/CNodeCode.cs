/*
 * A CODE content item: Name is the concept and CodeValue is the coded answer. DumpContentAsBytes
 * writes both after the value type "CODE", name first.
 */
using drabetia.share.utils;

namespace drabetia.share.dicom.SR
{
    public class CNodeCode : CNode
    {
        public CCodedEntry CodeValue { get; set; }

        public CNodeCode(CCodedEntry Name, CCodedEntry CodeValue, CNode.eRelationshipType RelationshipType)
        {
            this.Name = Name;
            this.RelationshipType = RelationshipType;
            this.CodeValue = CodeValue;
        }

        public CNodeCode(CCodedEntry Name, CCodedEntry CodeValue):this(Name, CodeValue, eRelationshipType.Contains)
        {
        }

        public CNodeCode(CCodedEntry Name, string CodeValue, string CodeSchemeDesignator, string CodeMeaning, eRelationshipType RelationshipType):
            this(Name, new CCodedEntry(TagId.eGroupElement.ConceptCodeSequence, CodeValue, CodeSchemeDesignator, CodeMeaning), RelationshipType)
        {
        }

        public override void DumpContentAsBytes(CMyBuf myBuf, bool isExplicit)
        {
            bool TagIsEnd = BigEndian;
            bool isImplicit = (isExplicit == false);

            CDataElement.WriteTag(myBuf, isImplicit, TagIsEnd, TagId.eGroupElement.ValueType, "CODE"); 
            base.DumpContentAsBytes(myBuf, isExplicit);

            // CodeValue is dereferenced without a check, so it must be set. A null Name is simply
            // skipped by the base.
            CodeValue.DumpAsBytes(myBuf, isExplicit);
        }
    }
}
