/*
 * Holds the study and the paginated document that a print preview binds to, and raises change
 * notifications when either is replaced. The three SetDocument overloads feed into each other: a
 * study is turned into its latest report document, and an XPS package is turned into its fixed
 * document sequence. Both then end in the IDocumentPaginatorSource overload, which alone sets the
 * bound property. Email and HIPAA settings are read from the global configuration each time they
 * are accessed and are not stored here.
 */
using drabetia.share.utils;
using lorsadex.commands;
using lorsadex.data.common;
using lorsadex.data.config;
using lorsadex.data.study;
using lorsadex.report;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Xps.Packaging;

namespace lorsadex.dialogs
{
    public class dlgPrintPreviewVM : CNotifyPropertyChanged
    {
        private CStudy study;
        public CStudy Study { get { return study; } private set { SetProperty(ref study, value); } }

        /// <summary>
        /// Reads through to the current global settings, so a change to the configuration is seen
        /// on the next read.
        /// </summary>
        public CConfigEmail ConfigEmail { get { return CGlobalsLORSADEX.ConfigSettings.ConfigEmail; } }
        public CConfigHipaa ConfigHipaa { get { return CGlobalsLORSADEX.ConfigSettings.ConfigHipaa; } }

        private IDocumentPaginatorSource documentPaginatorSource;
        public IDocumentPaginatorSource DocumentPaginatorSource { get { return documentPaginatorSource; } private set { SetProperty(ref documentPaginatorSource, value); } }

        public void SetDocument(CStudy study)
        {
            Study = study;
            // Study is set before the document, and a null study gives a null document, which
            // clears the preview instead of throwing.
            IDocumentPaginatorSource doc = (study == null) ? null : CReport.GetLatestDocumentPaginatorSource(study);
            SetDocument(doc);
        }

        public void SetDocument(XpsDocument doc)
        {
            // A null package also clears the preview.
            FixedDocumentSequence fixedDoc = (doc == null) ? null : doc.GetFixedDocumentSequence();
            SetDocument(fixedDoc);
        }

        public void SetDocument(IDocumentPaginatorSource doc)
        {
            DocumentPaginatorSource = doc;
        }

        private bool lastPrintJobStatusAvailable;
        public bool LastPrintJobStatusAvailable { get { return lastPrintJobStatusAvailable; } set { SetProperty(ref lastPrintJobStatusAvailable, value); } }

    }
}
