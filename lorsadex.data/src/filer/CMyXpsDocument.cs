/*
 * Writes WPF document content into XPS packages, either in memory or in files, and reads a fixed
 * document back from an XPS file. The instance path builds a memory-stream-backed package,
 * registers it in PackageStore under a pack URI, wraps it in an XpsDocument and writes a paginator
 * into it. Dispose_Buf undoes that state in dependency order and deletes any file named by
 * fileName. The static helpers are independent of instance state; the file-based ones log failures
 * and return false or null instead of throwing.
 */
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;

using System.IO;
using System.IO.Packaging;
using drabetia.share.utils;

namespace lorsadex.data.filer
{
    public class CMyXpsDocument : IDisposable
    {
        private bool isDisposed;
        private Uri DocumentUri = null;
        private MemoryStream ms = null;
        private Package package = null;

        /// <summary>
        /// The finalizer passes false, so Dispose_Buf is skipped; the stream, package, PackageStore
        /// entry and file are released only through an explicit Dispose.
        /// </summary>
        ~CMyXpsDocument()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Repeated calls return at once, and the finally marks the object disposed even if
            // Dispose_Buf throws, so a failed cleanup is never retried.
            if (isDisposed) return;
            try
            {
                if (disposing)
                {
                    Dispose_Buf();
                }
            }
            finally
            {
                isDisposed = true;
            }
        }

        /// <summary>
        /// The XPS document is closed before its package, and the package is removed from
        /// PackageStore before it is closed; the stream goes last because the package writes into
        /// it.
        /// </summary>
        private void Dispose_Buf()
        {
            if (xpsd != null)
            {
                xpsd.Close();
                xpsd = null;
            }
            if (package != null)
            {
                // This is necessary otherwise the stream that is associated with this document will remain in memory.
                if (DocumentUri != null) PackageStore.RemovePackage(DocumentUri);

                package.Close();
                package = null;
            }
            if (DocumentUri != null)
            {
                DocumentUri = null;
            }
            if (ms != null)
            {
                ms.Close();
                ms.Dispose();
                ms = null;
            }
            // A failed delete is only logged, and fileName is cleared either way, so a later call
            // will not try again.
            if (!string.IsNullOrWhiteSpace(this.fileName))
            {
                try
                {
                    if (System.IO.File.Exists(this.fileName))
                    {
                        File.Delete(this.fileName);
                    }
                }
                catch (Exception e)
                {
                    CLogger.Log.Error(e);
                }
                this.fileName = null;
            }
        }
        
        public string docMemName {  get; private set; }
        public string fileName {  get; private set; }
        public XpsDocument xpsd { get; set; }
        /// <summary>
        /// Each step depends on the one before: the stream backs the package, the URI names it in
        /// PackageStore, and the XpsDocument is opened on that registered package. If a step
        /// throws, the exception is logged and the fields set so far are left for Dispose_Buf to
        /// release.
        /// </summary>
        private void CreateXpsDocumentRam(
                                            DocumentPaginator documentPaginator, 
                                            string docMemName
                                            )
        {
            try
            {
                this.docMemName = docMemName;
                ms = new MemoryStream();
                this.package = Package.Open(ms, FileMode.Create, FileAccess.ReadWrite);
                DocumentUri = new Uri(String.Format("pack://{0}", docMemName));
                PackageStore.AddPackage(DocumentUri, this.package);
                xpsd = new XpsDocument(this.package, CompressionOption.Maximum, DocumentUri.AbsoluteUri);

                XpsDocument.CreateXpsDocumentWriter(xpsd).Write(documentPaginator);
            }
            catch (Exception e)
            {
                CLogger.Log.Error(e);
            }
        }
        /// <summary>
        /// The caller supplies and keeps the package; the XpsDocument wrapper is disposed once the
        /// write finishes.
        /// </summary>
        public static void ConvertToXpsDocument(Package package, FixedDocument docObject)
        {
            using (XpsDocument doc = new XpsDocument(package, CompressionOption.NotCompressed))
            {
                XpsDocument.CreateXpsDocumentWriter(doc).Write(docObject);
            }
        }

        /// <summary>
        /// Same as the FixedDocument overload, but takes any paginator.
        /// </summary>
        public static void ConvertToXpsDocument(Package package, DocumentPaginator docObject)
        {
            using (XpsDocument doc = new XpsDocument(package, CompressionOption.NotCompressed))
            {
                XpsDocument.CreateXpsDocumentWriter(doc).Write(docObject);
            }
        }
        /// <summary>
        /// The directory and name are combined and the extension is forced to xps, so "out.txt" in
        /// "C:\docs" becomes "C:\docs\out.xps". A missing directory is logged and passed to
        /// CBaseDir.VerifyPathExist before writing.
        /// </summary>
        public static bool ConvertToXpsFile(FixedDocument documentPaginator, string fileName, string path, CompressionOption compressionOption = CompressionOption.Maximum)
        {
            try
            {
                if(!System.IO.Directory.Exists(path))
                {
                    CLogger.Log.Error("Missing Path: {0}", path);
                    CBaseDir.VerifyPathExist(path);
                }
                string pathFileName = System.IO.Path.Combine(path, fileName);
                pathFileName = Path.ChangeExtension(pathFileName, "xps");
                // Any existing file is deleted so the new XPS package is created from scratch.
                if (File.Exists(pathFileName))
                {
                    File.Delete(pathFileName);
                }
                using (XpsDocument doc =
                            new XpsDocument(pathFileName, FileAccess.ReadWrite,
                                            CompressionOption.NotCompressed
                                           )
                      )
                {
                    XpsDocument.CreateXpsDocumentWriter(doc).Write(documentPaginator);
                }
                return true;
            }
            catch (Exception e)
            {
                CLogger.Log.Error(e);
            }
            return false;
        }

        /// <summary>
        /// Takes the full target path as given, without changing its extension, and otherwise
        /// follows the same steps as the overload above.
        /// </summary>
        public static bool ConvertToXpsFile(FixedDocument documentPaginator, string pathFileName, CompressionOption compressionOption = CompressionOption.Maximum)
        {
            try
            {
                string path = System.IO.Path.GetDirectoryName(pathFileName);
                if (!System.IO.Directory.Exists(path))
                {
                    CLogger.Log.Error("Missing Path: {0}", path);
                    CBaseDir.VerifyPathExist(path);
                }
                if (File.Exists(pathFileName))
                {
                    File.Delete(pathFileName);
                }
                using (XpsDocument doc =
                            new XpsDocument(pathFileName, FileAccess.ReadWrite,
                                            CompressionOption.NotCompressed
                                           )
                      )
                {
                    XpsDocument.CreateXpsDocumentWriter(doc).Write(documentPaginator);
                }
                return true;
            }
            catch (Exception e)
            {
                CLogger.Log.Error(e);
            }
            return false;
        }

        /// <summary>
        /// Returns null when the file does not exist or reading fails. Only the first document
        /// referenced by the file's sequence is returned.
        /// </summary>
        public static FixedDocument ConvertFromXpsFile(string pathFileName)
        {
            FixedDocument document = null;
            try
            {
                if (File.Exists(pathFileName))
                {
                    // The package stays open because the returned pages are read from it lazily.
                    XpsDocument doc =
                                new XpsDocument(pathFileName, FileAccess.Read);
                    document = doc.GetFixedDocumentSequence().References.First().GetDocument(false);
                }
            }
            catch (Exception e)
            {
                CLogger.Log.Error(e);
            }
            return document;
        }
    }
}
