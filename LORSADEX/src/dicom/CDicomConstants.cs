/*
 * Fixed DICOM identity values passed to the echo and worklist calls to identify this
 * implementation.
 */
namespace lorsadex.dicom
{
    class CDicomConstants
    {
        public static string ImplementationClassUID => "1.2.826.0.1.3680043.8.1043";
        public static string ImplementationVersionName => "LORSADEX.00";

        public static string Manufacturer => "DEVICE-MAKER";
    }
}
