/*
 * Writes the ContentTemplateSequence that identifies a report template by mapping resource and
 * template identifier. It derives from CNode, and CNodeStudy writes it through DumpAsBytes. With
 * the default relationship None and no children, that call writes just this sequence.
 */
using System;
using drabetia.share.utils;

namespace drabetia.share.dicom.SR
{
    [Serializable]
    public class CTemplateID : CNode
    {
        public CTemplateID(string mappingResource, string templateIdentifier)
        {
            MappingResource = mappingResource;
            TemplateIdentifier = templateIdentifier;
        }
        public override void DumpContentAsBytes(CMyBuf myBuf, bool isExplicit)
        {
            bool TagIsEnd = BigEndian;
            bool isImplicit = (isExplicit == false);

            // Both fields need text. If either one is null or blank, nothing at all is written.
            if ( (string.IsNullOrWhiteSpace(MappingResource) == false) && (string.IsNullOrWhiteSpace(TemplateIdentifier) == false) ) 
            {
                CDataElement.WriteHeadSequence(myBuf, isImplicit, TagIsEnd, TagId.eGroupElement.ContentTemplateSequence);
                {
                    CDataElement.WriteTag(myBuf, isImplicit, TagIsEnd, TagId.eGroupElement.MappingResource, MappingResource);
                    CDataElement.WriteTag(myBuf, isImplicit, TagIsEnd, TagId.eGroupElement.TemplateIdentifier, TemplateIdentifier);
                    CDataElement.WriteItemDelimiter(myBuf, TagIsEnd);
                }

                CDataElement.WriteSequenceDelimiter(myBuf, TagIsEnd);
            }
        }

        public string MappingResource { get; set; }
        public string TemplateIdentifier { get; set; }
    }
}
