/*
 * Builds a PDF with one page per bitmap, drawing each image from the page's top-left corner. The
 * path overload saves the document and then disposes it, while the list overload returns an open
 * document that the caller must save and dispose.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using PdfSharp.Drawing;
using PdfSharp.Pdf;


namespace lorsadex.report
{
    public class PdfLORSADEX
    {
        public static void CreatePdf(string pathFileName, List<Bitmap> images)
        {
            using (PdfDocument myPdf = CreatePdf(images))
            {
                myPdf.Save(pathFileName);
            }
        }

        /// <summary>
        /// Pages follow the list order, and an empty list yields a document with no pages.
        /// </summary>
        public static PdfDocument CreatePdf(List<Bitmap> images)
        {
            PdfDocument myPdf = CreateDocument();

            foreach (Bitmap image in images)
            {
                PdfPage pdfPage = CreatePage(myPdf, image);
            }

            return myPdf;
        }

        static PdfDocument CreateDocument()
        {
            var pdfDoc = new PdfDocument
            {
                Info = { Title = "LORSADEX Report", Author = "Northwind Imaging", Subject = "Vascular", Keywords = "PDFsharp, Northwind Imaging, BraroRio" },
            };

            return pdfDoc;
        }

        /// <summary>
        /// AddPage appends to the end of the document, so each call adds the next page in order.
        /// </summary>
        static PdfPage CreatePage(PdfDocument pdfDoc, Bitmap image)
        {
            PdfPage pdfPage = pdfDoc.AddPage();
            XGraphics xgr = XGraphics.FromPdfPage(pdfPage);

            // Convert the System.Drawing.Bitmap to a MemoryStream
            using (MemoryStream memoryStream = new MemoryStream())
            {
                // Save the bitmap to the memory stream in PNG format
                image.Save(memoryStream, System.Drawing.Imaging.ImageFormat.Png);

                // Create an XImage from the MemoryStream
                XImage xImage = XImage.FromStream(memoryStream);
                // The image is drawn at its own size and is not scaled to fit the page.
                xgr.DrawImage(xImage, 0, 0);
            }

            return pdfPage;
        }
    }
}
