/*
 * Converts WPF flow and fixed documents to XPS and reads a fixed document back from an XPS file.
 * The static ConvertToXpsDocument overloads that take a document create an instance whose
 * CreateXpsDocument writes the XPS to a file in the temporary directory and reopens it read-only
 * into xpsd. The other static helpers write into a package or a named file the caller chooses. An
 * instance holds the open reader, any stream, package and temp file until Dispose releases them.
 * Errors are logged and swallowed, so a returned instance may have a null xpsd.
 */
using System;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Windows.Documents;
using System.Windows.Xps.Packaging;

using drabetia.share.utils;

namespace lorsadex.report {
    public class CMemXpsDocument : IDisposable {
        /// <summary>
        /// Either the name passed by the caller or a new GUID string; it becomes the temp file's
        /// base name or the host of the pack URI.
        /// </summary>
        public string docMemName { get; private set; }
        public string fileName { get; private set; }

        private bool isDisposed = false;
        /// <summary>
        /// Set only by the in-memory path, where it is the key the package is registered under in
        /// PackageStore.
        /// </summary>
        private Uri DocumentUri;
        private MemoryStream ms;
        private Package package;
        public XpsDocument xpsd { get; set; }

        #region IDisposable Support
        ~CMemXpsDocument() {
            // Call our helper method.
            // Specifying "false" signifies that the GC triggered the cleanup.
            this.Dispose(false);
        }

        public void Dispose() {
            // Call our helper method.
            // Specifying "true" signifies that the object was explicitly cleaned up in code.
            this.Dispose(true);

            // Tell the GC that the Finalize process no longer needs to be run for this object.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The finally block marks the object disposed even if Dispose_Buf throws, so a later call
        /// does not retry. When called from the finalizer nothing is released, so the temp file
        /// stays on disk.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            if (!this.isDisposed) {
                try {
                    if (disposing) {
                        Dispose_Buf();
                    }
                }
                finally {
                    this.isDisposed = true;
                }
            }
        }

        /// <summary>
        /// The reader is closed first because it reads from the package. The package is removed
        /// from PackageStore before it is closed, so lookups by its URI cannot return a closed
        /// package.
        /// </summary>
        private void Dispose_Buf() {
            if (xpsd != null) {
                xpsd.Close();
                xpsd = null;
            }

            if (package != null) {
                if (DocumentUri != null) {
                    PackageStore.RemovePackage(DocumentUri);
                }
                package.Close();
                package = null;
            }

            if (DocumentUri != null) {
                DocumentUri = null;
            }

            if (ms != null) {
                ms.Close();
                ms.Dispose();
                ms = null;
            }

            // A failed delete, for example while the file is still locked, is only logged.
            // fileName is cleared anyway, so the file is not retried.
            if (!string.IsNullOrWhiteSpace(fileName)) {
                try {
                    if (File.Exists(fileName)) {
                        File.Delete(fileName);
                    }
                } catch (Exception el) {
                    CLogger.Log.Error(el);
                }
                fileName = null;
            }
        }
        #endregion

        private void CreateXpsDocumentRam(DocumentPaginator documentPaginator, string docMemName) {
            try {
                this.docMemName = docMemName;
                ms = new MemoryStream();
                package = Package.Open(ms, FileMode.Create, FileAccess.ReadWrite);
                DocumentUri = new Uri(string.Format("pack://{0}", docMemName));
                PackageStore.AddPackage(DocumentUri, package);
                xpsd = new XpsDocument(package, CompressionOption.NotCompressed, DocumentUri.AbsoluteUri);
                XpsDocument.CreateXpsDocumentWriter(xpsd).Write(documentPaginator);
            } catch (Exception e) {
                CLogger.Log.Error(e);
            }
        }

        /// <summary>
        /// For the name "report" the file is DirTmp\report.xps. ChangeExtension replaces only text
        /// after the last dot, so "a.b" becomes "a.xps".
        /// </summary>
        private void CreateXpsDocumentFile(DocumentPaginator documentPaginator, string docMemName) {
            try {
                this.docMemName = docMemName;
                if (!Directory.Exists(CGlobalsLORSADEX.DirLORSADEX.DirTmp)) {
                    CLogger.Log.Error("Missing Path: {0}", CGlobalsLORSADEX.DirLORSADEX.DirTmp);
                    CBaseDir.VerifyPathExist(CGlobalsLORSADEX.DirLORSADEX.DirTmp);
                }
                this.fileName = Path.Combine(CGlobalsLORSADEX.DirLORSADEX.DirTmp, docMemName);
                this.fileName = Path.ChangeExtension(this.fileName, "xps");
                // Any existing file is deleted so the writer starts from a fresh package.
                if (File.Exists(this.fileName)) {
                    File.Delete(this.fileName);
                }
                // The using block closes the written file before it is reopened read-only. The
                // reopened reader keeps the file open until Dispose.
                using (XpsDocument doc = new XpsDocument(this.fileName, FileAccess.ReadWrite, CompressionOption.Normal)) {
                    XpsDocument.CreateXpsDocumentWriter(doc).Write(documentPaginator);
                }
                this.xpsd = new XpsDocument(this.fileName, FileAccess.Read);
            } catch (Exception e) {
                CLogger.Log.Error(e);
            }
        }

        private void CreateXpsDocument(DocumentPaginator documentPaginator, string docMemName) {
            CreateXpsDocumentFile(documentPaginator, docMemName);
        }

        /// <summary>
        /// The instance is returned even when creation failed; callers must check xpsd for null.
        /// </summary>
        private static CMemXpsDocument ConvertToXpsDocument(DocumentPaginator documentPaginator, string docMemName) {
            CMemXpsDocument toxps = new CMemXpsDocument();
            toxps.CreateXpsDocument(documentPaginator, docMemName);
            return toxps;
        }

        /// <summary>
        /// The package belongs to the caller; only the XpsDocument wrapper is closed here.
        /// </summary>
        public static void ConvertToXpsDocument(Package package, FixedDocument docObject) {
            using (XpsDocument doc = new XpsDocument(package, CompressionOption.Normal)) {
                XpsDocument.CreateXpsDocumentWriter(doc).Write(docObject);
            }
        }

        public static void ConvertToXpsDocument(Package package, DocumentPaginator docObject) {
            using (XpsDocument doc = new XpsDocument(package, CompressionOption.Normal)) {
                XpsDocument.CreateXpsDocumentWriter(doc).Write(docObject);
            }
        }

        public static CMemXpsDocument ConvertToXpsDocument(FlowDocument doc, string docMemName) {
            return ConvertToXpsDocument(((IDocumentPaginatorSource)doc).DocumentPaginator, docMemName);
        }

        /// <summary>
        /// A GUID name gives each conversion its own temp file, so concurrent documents do not
        /// overwrite each other.
        /// </summary>
        public static CMemXpsDocument ConvertToXpsDocument(FlowDocument doc) {
            return ConvertToXpsDocument(doc, Guid.NewGuid().ToString());
        }

        public static CMemXpsDocument ConvertToXpsDocument(FixedDocument doc, string docMemName) {
            return ConvertToXpsDocument(doc.DocumentPaginator, docMemName);
        }

        public static CMemXpsDocument ConvertToXpsDocument(FixedDocument doc) {
            return ConvertToXpsDocument(doc, Guid.NewGuid().ToString());
        }

        /// <summary>
        /// Convert XpsDocument to file
        /// </summary>
        /// <param name="documentPaginator">Object: documentPaginator</param>
        /// <param name="fileName">Object: fileName</param>
        /// <param name="path">Object: path</param>
        /// <param name="compressionOption">Default: NotCompressed</param>
        /// <returns>
        /// true: success convert to xps
        /// </returns>
        public static bool ConvertToXpsFile(FixedDocument documentPaginator, string fileName, string path, CompressionOption compressionOption = CompressionOption.NotCompressed) {
            // A missing directory is logged and then created. The file name gets an .xps extension
            // the same way as in CreateXpsDocumentFile. The method returns false after logging any
            // exception.
            try {
                if (!Directory.Exists(path)) {
                    CLogger.Log.Error("Missing Path: {0}", path);
                    CBaseDir.VerifyPathExist(path);
                }
                string pathFileName = Path.Combine(path, fileName);
                pathFileName = Path.ChangeExtension(pathFileName, "xps");

                if (File.Exists(pathFileName)) {
                    File.Delete(pathFileName);
                }
                using (XpsDocument doc = new XpsDocument(pathFileName, FileAccess.ReadWrite, compressionOption)) {
                    XpsDocument.CreateXpsDocumentWriter(doc).Write(documentPaginator);
                }
                return true;
            } catch (Exception e) {
                CLogger.Log.Error(e);
            }
            return false;
        }

        /// <summary>
        /// Returns the first FixedDocument of the file's sequence. It returns null if the file does
        /// not exist or reading fails, and First throws into that catch when the sequence is empty.
        /// </summary>
        public static FixedDocument ConvertFromXpsFile(string pathFileName) {
            FixedDocument res = null;
            try {
                if (File.Exists(pathFileName)) {
                    // The document stays open because page content is loaded from it on demand.
                    XpsDocument doc = new XpsDocument(pathFileName, FileAccess.Read);
                    // Passing false reuses a cached document instead of forcing a reload.
                    res = doc.GetFixedDocumentSequence().References.First().GetDocument(false);
                }
            } catch (Exception e) {
                CLogger.Log.Error(e);
            }
            return res;
        }
    }
}
