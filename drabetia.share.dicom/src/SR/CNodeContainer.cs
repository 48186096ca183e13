/*
 * A CONTAINER content item that groups child items. It writes the value type "CONTAINER", its name
 * and then the continuity flag, and the inherited DumpAsBytes writes its children afterwards. The
 * two shorter constructors default to SEPARATE, and the shortest one also defaults to CONTAINS.
 */
using drabetia.share.utils;

namespace drabetia.share.dicom.SR
{
    public class CNodeContainer : CNode
    {
        public enum eContinuityOfContent
        {
            SEPARATE,
            CONTINUOUS
        }

        public CNodeContainer(CCodedEntry Name, CNode.eRelationshipType RelationshipType, eContinuityOfContent ContinuityOfContent)
        {
            this.Name = Name;
            this.RelationshipType = RelationshipType;
            this.ContinuityOfContent = ContinuityOfContent;
        }

        public CNodeContainer(CCodedEntry Name, CNode.eRelationshipType RelationshipType)
            : this(Name, RelationshipType, eContinuityOfContent.SEPARATE)
        {
        }

        public CNodeContainer(CCodedEntry Name)
            : this(Name, eRelationshipType.Contains, eContinuityOfContent.SEPARATE)
        {
        }

        public static string ContinuityOfContentToString(eContinuityOfContent ContinuityOfContent)
        {
            switch (ContinuityOfContent)
            {
                case eContinuityOfContent.SEPARATE: return "SEPARATE";
                case eContinuityOfContent.CONTINUOUS: return "CONTINUOUS";
            }

            // Reached only for values outside the enum, such as (eContinuityOfContent)5, which are
            // written as "SEPARATE".
            return "SEPARATE";
        }

       public eContinuityOfContent ContinuityOfContent{ get; set; }

       public string ContinuityOfContentToString() 
       {
           return ContinuityOfContentToString(ContinuityOfContent);
       }

       public override void DumpContentAsBytes(CMyBuf myBuf, bool isExplicit)
        {
            bool TagIsEnd = BigEndian;
            bool isImplicit = (isExplicit == false);

            CDataElement.WriteTag(myBuf, isImplicit, TagIsEnd, TagId.eGroupElement.ValueType, "CONTAINER");

 	        base.DumpContentAsBytes(myBuf, isExplicit);

            // Written last among the container's own elements, after the value type and name and
            // before any children.
            CDataElement.WriteTag(myBuf, isImplicit, TagIsEnd, TagId.eGroupElement.ContinuityOfContent, ContinuityOfContentToString());
        }
    }
}
