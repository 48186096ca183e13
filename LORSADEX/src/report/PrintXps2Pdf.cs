using System;
using System.ComponentModel;
using System.IO;
using System.IO.Packaging;
using System.Printing;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Documents;
using System.Windows.Xps.Packaging;
using drabetia.share.utils;

namespace lorsadex.report
{
    /// <summary>
    /// Writes a document as a PDF file through a PDF print queue (such as Microsoft Print to PDF):
    /// the document goes to a temp XPS file, which is spooled unchanged (XPS_PASS) with the PDF
    /// file as the job's output file.
    /// </summary>
    public static class PrintXps2Pdf
    {
        /// <summary>
        /// The field order and Unicode strings match the native DOC_INFO_1 used with level 1.
        /// Because it is a class, it is passed by reference.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        class DOC_INFO_1
        {
            public string pDocName;
            public string pOutputFile;
            public string pDatatype;
        }

        [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern bool OpenPrinter(string pPrinterName, out IntPtr phPrinter, IntPtr pDefault);
        [DllImport("winspool.drv", SetLastError = true)]
        static extern bool ClosePrinter(IntPtr hPrinter);
        [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern int StartDocPrinter(IntPtr hPrinter, int level, [In] DOC_INFO_1 di);
        [DllImport("winspool.drv", SetLastError = true)]
        static extern bool EndDocPrinter(IntPtr hPrinter);
        [DllImport("winspool.drv", SetLastError = true)]
        static extern bool StartPagePrinter(IntPtr hPrinter);
        [DllImport("winspool.drv", SetLastError = true)]
        static extern bool EndPagePrinter(IntPtr hPrinter);
        [DllImport("winspool.drv", SetLastError = true)]
        static extern bool WritePrinter(IntPtr hPrinter, byte[] pBytes, int dwCount, out int dwWritten);

        /// <summary>
        /// The file is polled every 100 ms up to 30000 ms, which is at most 300 tries.
        /// </summary>
        const int WaitForFileMs = 30000;

        /// <summary>
        /// Writes source to pdfFileName through queue and waits until the file is complete.
        /// </summary>
        public static void FixedDocument2Pdf(PrintQueue queue, IDocumentPaginatorSource source, string pdfFileName, string title)
        {
            string xpsFileName = lorsadex.data.filer.CFiler.GetTempFileNameXps(CGlobalsLORSADEX.DirLORSADEX);
            try
            {
                using (var xps = new XpsDocument(xpsFileName, FileAccess.ReadWrite, CompressionOption.Normal))
                {
                    XpsDocument.CreateXpsDocumentWriter(xps).Write(source.DocumentPaginator);
                }
                // The XpsDocument is disposed before its bytes are read, so the package is
                // complete on disk.
                Spool(queue.FullName, File.ReadAllBytes(xpsFileName), pdfFileName, title);
                WaitForFile(pdfFileName);
            }
            finally
            {
                // The temp XPS file is removed even when writing or spooling throws.
                if (File.Exists(xpsFileName)) File.Delete(xpsFileName);
            }
        }

        static void Spool(string printerName, byte[] xps, string outputFile, string title)
        {
            IntPtr hPrinter;
            if (!OpenPrinter(printerName, out hPrinter, IntPtr.Zero))
                throw new Win32Exception(Marshal.GetLastWin32Error(), "OpenPrinter " + printerName);
            try
            {
                // XPS_PASS passes the XPS bytes to the driver unchanged, and pOutputFile makes the
                // queue write to the PDF path instead of a port.
                var di = new DOC_INFO_1 { pDocName = title, pOutputFile = outputFile, pDatatype = "XPS_PASS" };
                // StartDocPrinter returns the job id, and zero on failure.
                if (StartDocPrinter(hPrinter, 1, di) == 0)
                    throw new Win32Exception(Marshal.GetLastWin32Error(), "StartDocPrinter");
                try
                {
                    int written;
                    // The whole XPS file goes out as a single write inside one page.
                    if (!StartPagePrinter(hPrinter) || !WritePrinter(hPrinter, xps, xps.Length, out written) || !EndPagePrinter(hPrinter))
                        throw new Win32Exception(Marshal.GetLastWin32Error(), "WritePrinter");
                }
                finally
                {
                    // Once the document has started it is always ended, even when writing fails,
                    // so the job is not left open.
                    EndDocPrinter(hPrinter);
                }
            }
            finally
            {
                ClosePrinter(hPrinter);
            }
        }

        /// <summary>
        /// The spooler writes the file after the job is handed over; waits until it can be opened.
        /// </summary>
        static void WaitForFile(string fileName)
        {
            for (int waited = 0; waited < WaitForFileMs; waited += 100)
            {
                try
                {
                    if (File.Exists(fileName))
                    {
                        // Opening with no sharing succeeds only after the spooler has closed the
                        // file. An IOException in the meantime just means keep waiting.
                        using (File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.None)) { }
                        return;
                    }
                }
                catch (IOException) { }
                Thread.Sleep(100);
            }
            // On timeout this only logs, so the caller returns without an exception and the PDF
            // may be missing.
            CLogger.Log.Error("PDF not written: {0}", fileName);
        }
    }
}
