/*
 * Base node of a DICOM Structured Reporting content tree that writes itself and its descendants
 * into a CMyBuf. DumpAsBytes first writes the relationship type tag. It then calls the virtual
 * DumpContentAsBytes, which subclasses override to add their value type and value. Last,
 * DumpChildrenAsBytes recurses into each child inside a ContentSequence. Every write reads the
 * thread-static BigEndian flag, so it must be set on the writing thread before the root's
 * DumpAsBytes is called.
 */
using System.Collections.Generic;
using drabetia.share.utils;

namespace drabetia.share.dicom.SR
{
    /// <summary>
    /// 節點
    /// </summary>
    public class CNode
    {
        /// <summary>
        /// Each member except None maps to a DICOM relationship string in RelationshipTypeToString.
        /// None means the tag is left out entirely. has_properties is an alias with the same value
        /// as HasProperties.
        /// </summary>
        public enum eRelationshipType
        {
            None,
            Contains,
            HasProperties,
            InferrredFrom,
            SelectedFrom,
            //典範 C.17.3-2: Measurement Relationships
            HasObservationContext,//language2,在DICOM Standard Part-3 新增
            HasAcquisitionContext,//language2,在DICOM Standard Part-3 新增
            HasConceptModifier,//language2,在DICOM Standard Part-3 新增
            has_properties = HasProperties,
        }

        private const string RelationshipTypeContains = "CONTAINS";
        private const string RelationshipTypeHasProperties = "HAS PROPERTIES";
        private const string RelationshipTypeInferrredFrom = "INFERRED FROM";
        private const string RelationshipTypeSelectedFrom = "SELECTED FROM";

        private const string RelationshipTypeHasObservationContext = "HAS OBS CONTEXT";
        private const string RelationshipTypeHasAcquisitionContext = "HAS ACQ CONTEXT";
        private const string RelationshipTypeHasConceptModifier = "HAS CONCEPT MOD";

        /// <summary>
        /// Byte order of the data set being written, set by StructuredReporting.GetContainerBytes.
        /// </summary>
        [System.ThreadStatic] internal static bool BigEndian;

        public CNode() {
            Name = null;
            RelationshipType = eRelationshipType.None;
            Children = null;
        }

        public static string RelationshipTypeToString(eRelationshipType RelationshipType) {
            switch(RelationshipType) {
                // Contains has no case of its own and falls to default, as does any value cast
                // from an undefined number, so all of these give "CONTAINS".
                case eRelationshipType.None: return "";
                case eRelationshipType.HasProperties: return RelationshipTypeHasProperties;
                case eRelationshipType.InferrredFrom: return RelationshipTypeInferrredFrom;
                case eRelationshipType.SelectedFrom: return RelationshipTypeSelectedFrom;
                case eRelationshipType.HasObservationContext: return RelationshipTypeHasObservationContext;
                case eRelationshipType.HasAcquisitionContext: return RelationshipTypeHasAcquisitionContext;
                case eRelationshipType.HasConceptModifier: return RelationshipTypeHasConceptModifier;
                default: return RelationshipTypeContains;
            }
        }

        public CCodedEntry Name { get; set; }
        public string NodeType { get; set; }
        public eRelationshipType RelationshipType { get; set; }

        public string RelationshipTypeToString() {
            return RelationshipTypeToString(RelationshipType);
        }
        /// <summary>
        /// 孩子
        /// </summary>
        public List<CNode> Children { get; set; }

        /// <summary>
        /// A null list and an empty list both count as no children, so neither writes a
        /// ContentSequence.
        /// </summary>
        public bool HasChildren
        {
            get
            {
                return Children != null && Children.Count > 0;
            }
        }

        /// <summary>
        /// Children is created on the first add, so nodes that never get a child keep a null list.
        /// </summary>
        private void VerifyChildrenProperty()
        {
            if (Children == null)
            {
                Children = new List<CNode>();
            }
        }

        /// <summary>
        /// 增加孩子
        /// </summary>
        /// <param name="n">孩子</param>
        public void AddChild(CNode n) 
        {
            VerifyChildrenProperty();

            Children.Add(n);
        }
        /// <summary>
        /// 插入孩子
        /// </summary>
        /// <param name="n">孩子</param>
        /// <param name="index">插入的索引</param> 
        public void InsertChild(CNode n, int index)
        {
            VerifyChildrenProperty();

            // List.Insert accepts an index from 0 to Children.Count inclusive and throws
            // ArgumentOutOfRangeException otherwise. On a new node only 0 is valid.
            Children.Insert(index, n);
        }

        public void DumpAsBytes(CMyBuf myBuf, bool isExplicit) 
        {
            // Both flags are worked out on each call: the byte order comes from the thread-static
            // field, and the writers take implicit VR, the inverse of isExplicit.
            bool TagIsEnd = BigEndian;
            bool isImplicit = (isExplicit == false);

            // Root items such as a study node use None, so no RelationshipType tag is written for
            // them.
            if(RelationshipType != eRelationshipType.None) {
                CDataElement.WriteTag(myBuf, isImplicit, TagIsEnd, TagId.eGroupElement.RelationshipType, RelationshipTypeToString());
            }

            // The node's own elements are written before its ContentSequence, so content always
            // precedes children in the output.
            DumpContentAsBytes(myBuf, isExplicit);

            DumpChildrenAsBytes(myBuf, isExplicit);
        }
        public virtual void DumpContentAsBytes(CMyBuf myBuf, bool isExplicit) 
        {
            if (Name != null)
            {
                Name.DumpAsBytes(myBuf, isExplicit);
            }
        }
        public virtual void DumpChildrenAsBytes(CMyBuf myBuf, bool isExplicit) 
        {
            if (HasChildren == false)
            {
                return;
            }

            bool TagIsEnd = BigEndian;
            bool isImplicit = (isExplicit == false);

            // The sequence and each item are closed by delimiter elements. Each child is written
            // whole, including its own nested sequence, between its introducer and its delimiter.
            // A null entry in Children throws here.
            CDataElement.WriteSequenceIntroducer(myBuf, isImplicit, TagIsEnd, TagId.eGroupElement.ContentSequence);
            {
                foreach (CNode n in Children)
                {
                    CDataElement.WriteItemIntroducer(myBuf, TagIsEnd);
                    n.DumpAsBytes(myBuf, isExplicit);
                    CDataElement.WriteItemDelimiter(myBuf, TagIsEnd);
                }
            }
            CDataElement.WriteSequenceDelimiter(myBuf, TagIsEnd);
        }
    }
}
