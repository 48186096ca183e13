using drabetia.share.utils;

namespace drabetia.share.dicom
{
    /// <summary>
    /// Encapsulated Document module: the document (a PDF) and its MIME type.
    /// </summary>
    public static class DicomEncapsulatedDocument
    {
        public static void WriteEncapsulatedDocument(CMyBuf myBuf, DicomObject dcm)
        {
            var implicitVr = dcm.implicitVr;
            var bigEndian = dcm.UseBigEndian;
            CDataElement.WriteTag(myBuf, implicitVr, bigEndian, TagId.eGroupElement.DocumentTitle, dcm.StudyDescription, false, false);
            // With no document attached, null is passed as the value.
            CDataElement.WriteTag(myBuf, implicitVr, bigEndian, TagId.eGroupElement.EncapsulatedDocument, dcm.EncapsulatedDocument?.ToBytes());
            // An empty or whitespace MIME type is written as application/pdf.
            CDataElement.WriteTag(myBuf, implicitVr, bigEndian, TagId.eGroupElement.MIME_Type,
                string.IsNullOrWhiteSpace(dcm.EncapsulatedDocumentMIME) ? "application/pdf" : dcm.EncapsulatedDocumentMIME);
        }
    }
}
