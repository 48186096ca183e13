/*
 * Root container of a report. Its relationship is None, so no RelationshipType tag is written.
 * After the container elements it writes an empty PerformedProcedureCodeSequence, then "COMPLETE"
 * or "PARTIAL" from isComplete, then a fixed "UNVERIFIED" flag, then the template identification
 * when one is set. Children follow through the inherited DumpAsBytes.
 */
using drabetia.share.utils;

namespace drabetia.share.dicom.SR
{
    public class CNodeStudy : CNodeContainer
    {
        public CNodeStudy(CCodedEntry CodedEntry, bool isComplete, CTemplateID templateID) : base(CodedEntry, eRelationshipType.None)
        {
            this.isComplete = isComplete;
            this.TemplateID= templateID;
        }

        public bool isComplete { get; set; }
        public CTemplateID TemplateID { get; set; }

        public override void DumpContentAsBytes(CMyBuf myBuf, bool isExplicit)
        {
            bool TagIsEnd = BigEndian;
            bool isImplicit = (isExplicit == false);

 	        base.DumpContentAsBytes(myBuf, isExplicit);

            CDataElement.WriteHeadSequence(myBuf, isImplicit, TagIsEnd, TagId.eGroupElement.PerformedProcedureCodeSequence);
            {
                CDataElement.WriteItemDelimiter(myBuf, TagIsEnd);
            }
            CDataElement.WriteSequenceDelimiter(myBuf, TagIsEnd);

            CDataElement.WriteTag(myBuf, isImplicit, TagIsEnd, TagId.eGroupElement.CompletionFlag, isComplete ? "COMPLETE" : "PARTIAL");
            CDataElement.WriteTag(myBuf, isImplicit, TagIsEnd, TagId.eGroupElement.VerificationFlag, "UNVERIFIED");

            // With a null TemplateID, the ContentTemplateSequence is left out.
            if (TemplateID != null)
            {
                TemplateID.DumpAsBytes(myBuf, isExplicit);
            }
        }
    }
}
