using System;

namespace drabetia.share.dicom
{
    /// <summary>
    /// Raised for protocol, parse and connection errors of the DICOM jobs.
    /// </summary>
    public class DicomException : Exception
    {
        public DicomException(string message) : base(message) { }
    }
}
