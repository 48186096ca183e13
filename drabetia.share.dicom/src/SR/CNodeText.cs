/*
 * A TEXT content item holding a free string. It writes the value type "TEXT", its name and then
 * TextValue when that has text.
 */
using drabetia.share.utils;
namespace drabetia.share.dicom.SR
{
    /// <summary>
    /// 內容序列中的文本值內容項被定義為包含在特殊單元實例中的通用文本字符串。
    /// </summary>
    public class CNodeText : CNode
    {
        /// <summary>
        /// 通用文本字符串
        /// </summary>
        public string TextValue { get; set; }

        public CNodeText(CCodedEntry Name, string TextValue, eRelationshipType RelationshipType)
        {
            this.Name = Name;
            this.RelationshipType = RelationshipType;
            this.TextValue = TextValue;
        }

        public CNodeText(CCodedEntry Name, string TextValue):this(Name, TextValue, eRelationshipType.Contains)
        {
        }

        public override void DumpContentAsBytes(CMyBuf myBuf, bool isExplicit)
        {
            bool TagIsEnd = BigEndian;
            bool isImplicit = (isExplicit == false);

            CDataElement.WriteTag(myBuf, isImplicit, TagIsEnd, TagId.eGroupElement.ValueType, "TEXT");

 	        base.DumpContentAsBytes(myBuf, isExplicit);

            // Null, empty or whitespace-only text is left out entirely, so new CNodeText(name, "
            // ") writes only the value type and the name.
            if (string.IsNullOrWhiteSpace(TextValue) == false)
            {
                CDataElement.WriteTag(myBuf, isImplicit, TagIsEnd, TagId.eGroupElement.ValueText, TextValue);
            }
        }
    }
}
