namespace drabetia.share.dicom
{
    /// <summary>
    /// wrapper for encoders that are compatible with encoding 
    /// </summary>
    public enum eBitmapEncoder
    {
        /// <summary>
        /// The numbers are kept as explicit values, so existing members must not be renumbered.
        /// </summary>
        Default = 0,
        BMP = 5,
        PNG = 20,
        BmpBitmapEncoder = BMP
    }
}
