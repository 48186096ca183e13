using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using drabetia.share.utils;

namespace drabetia.share.dicom
{
    /// <summary>
    /// Image Pixel module for ReportImage: 8-bit RGB, pixel-interleaved.
    /// </summary>
    public static class DicomImage
    {
        /// <summary>
        /// Sets the image description from dcm.ReportImage and keeps its pixels as RGB bytes in
        /// reportImageCooked. Without an image nothing is set and reportImageCooked is null.
        /// </summary>
        public static void InitDicomObject(DicomObject dcm)
        {
            dcm.reportImageCooked = null;
            if (dcm.ReportImage == null)
                return;
            dcm.ImageType = "DERIVED\\SECONDARY";
            dcm.ConversionType = "WSD";
            dcm.SamplesPerPixel = 3;
            dcm.PhotometricInterpretation = "RGB";
            dcm.PlanarConfiguration = 0;
            dcm.Rows = dcm.ReportImage.Height;
            dcm.Columns = dcm.ReportImage.Width;
            dcm.BitsAllocated = 8;
            dcm.BitsStored = 8;
            dcm.HighBit = 7;
            dcm.PixelRepresentation = 0;

            using (var bmp = new Bitmap(dcm.ReportImage))
            {
                BitmapData bd = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
                try
                {
                    var cooked = new CMyBuf();
                    byte[] row = new byte[bd.Stride];
                    for (int y = 0; y < bd.Height; y++)
                    {
                        Marshal.Copy(bd.Scan0 + y * bd.Stride, row, 0, bd.Stride);
                        // GDI+ keeps B, G, R; DICOM RGB wants R, G, B.
                        for (int x = 0; x < bd.Width * 3; x += 3)
                            (row[x], row[x + 2]) = (row[x + 2], row[x]);
                        cooked.Write(row, 0, bd.Width * 3);
                    }
                    dcm.reportImageCooked = cooked;
                }
                finally
                {
                    bmp.UnlockBits(bd);
                }
            }
        }

        /// <summary>
        /// Writes (7FE0,0010) Pixel Data from reportImageCooked in the negotiated encoding.
        /// </summary>
        public static void WriteImage(CMyBuf myBuf, DicomObject dcm)
        {
            if (dcm.reportImageCooked == null)
                throw new DicomException("No image to send");
            CDataElement.WriteTag(myBuf, dcm.implicitVr, dcm.UseBigEndian, TagId.eGroupElement.PixelData, dcm.reportImageCooked.ToBytes());
        }
    }
}
