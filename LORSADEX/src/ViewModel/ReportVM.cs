/*
 * Backs the report review screen: it holds the study being reviewed, the document shown for it, a
 * print-status flag and twelve keyboard commands. Three SetDocument overloads funnel into one. A
 * study becomes its latest report document through CReport, and an XpsDocument becomes its fixed
 * document sequence. Both paths end by assigning DocumentPaginatorSource. A null at any stage is
 * passed down as null, which clears the shown document. The constructor calls CreateCommands once
 * to build the commands and their key bindings.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using lorsadex.Common;
using lorsadex.Controller;
using lorsadex.report;
using lorsadex.data;
using lorsadex.data.config;
using lorsadex.data.study;
using lorsadex.dialogs;
using System.Windows.Controls;
using System.Windows.Xps.Packaging;
using lorsadex.View;
using System.Windows.Xps;
using drabetia.share.winusb;

namespace lorsadex.ViewModel
{
    /// <summary>
    /// view model for report review screen
    /// </summary>
    public class ReportVM : RootVM
    {
        public ReportVM(PrimaryController Controller)
            : base(Controller)
        {
            CreateCommands();
        }



        private ReportView reportView;
        public ReportView ReportView
        {
            get { return reportView; }
            set { SetProperty(ref reportView, value); }
        }




        private CStudy study; 
        public CStudy Study
        {
            get => study;
            private set => SetProperty(ref study, value);
        }

        /// <summary>
        /// ConfigEmail and ConfigHipaa read CGlobalsLORSADEX.ConfigSettings on every access rather than
        /// keeping a copy.
        /// </summary>
        public CConfigEmail ConfigEmail => CGlobalsLORSADEX.ConfigSettings.ConfigEmail;

        public CConfigHipaa ConfigHipaa => CGlobalsLORSADEX.ConfigSettings.ConfigHipaa;


        private IDocumentPaginatorSource documentPaginatorSource;
        public IDocumentPaginatorSource DocumentPaginatorSource
        {
            get => documentPaginatorSource;
            private set => SetProperty(ref documentPaginatorSource, value);
        }

        /// <summary>
        /// Study is assigned even when null, so clearing the document this way also clears the
        /// study. The other two overloads leave Study unchanged, which can leave it naming a
        /// different study from the one whose document is shown.
        /// </summary>
        public void SetDocument(CStudy study)
        {
            Study = study;
            // The null check keeps CReport.GetLatestDocumentPaginatorSource from being called
            // without a study.
            IDocumentPaginatorSource doc = study == null ? null : CReport.GetLatestDocumentPaginatorSource(study);
            SetDocument(doc);
        }

        public void SetDocument(XpsDocument doc)
        {
            // FixedDocumentSequence implements IDocumentPaginatorSource, which lets the sequence
            // go straight to the third overload.
            FixedDocumentSequence seq = doc == null ? null : doc.GetFixedDocumentSequence();
            SetDocument(seq);
        }

        public void SetDocument(IDocumentPaginatorSource doc)
        {
            DocumentPaginatorSource = doc;
        }



        /// <summary>
        /// Nothing in this class reads or writes this flag; it is set through the public setter.
        /// </summary>
        private bool lastPrintJobStatusAvailable;
        public bool LastPrintJobStatusAvailable
        {
            get => lastPrintJobStatusAvailable;
            set => SetProperty(ref lastPrintJobStatusAvailable, value);
        }




        public SimpleCommand cmdPrint { get; private set; }
        public SimpleCommand cmdDicom { get; private set; }

        public SimpleCommand cmdRptIncreaseZoom { get; private set; }
        public SimpleCommand cmdRptDecreaseZoom { get; private set; }        
        public SimpleCommand cmdRptFitToWidth { get; private set; }
        public SimpleCommand cmdRptFitToHeight { get; private set; }
        public SimpleCommand cmdRptViewThumbnails { get; private set; }
        public SimpleCommand cmdRptFirstPage { get; private set; }
        public SimpleCommand cmdRptPreviousPage { get; private set; }
        public SimpleCommand cmdRptNextPage { get; private set; }
        public SimpleCommand cmdRptLastPage { get; private set; }
        public SimpleCommand cmdExit { get; private set; }


        private void CreateCommands()
        {
            cmdPrint = new SimpleCommand { TextGesture = "Ctrl+P" };

            cmdDicom = new SimpleCommand { TextGesture = "Ctrl+D" };

            cmdRptIncreaseZoom = new SimpleCommand { TextGesture = "Ctrl++" };
            cmdRptDecreaseZoom = new SimpleCommand { TextGesture = "Ctrl+-" };
            cmdRptFitToWidth = new SimpleCommand { TextGesture = "Ctrl+2" };
            cmdRptFitToHeight = new SimpleCommand { TextGesture = "Ctrl+3" };
            cmdRptViewThumbnails = new SimpleCommand { TextGesture = "Ctrl+4"};
            cmdRptFirstPage = new SimpleCommand { TextGesture = "Home" };
            cmdRptPreviousPage = new SimpleCommand { TextGesture = "PgUp" };
            cmdRptNextPage = new SimpleCommand { TextGesture = "PgDn" };
            cmdRptLastPage = new SimpleCommand { TextGesture = "End" };
            cmdExit = new SimpleCommand { TextGesture = "Esc" };

            // The bindings go into the inherited InputBindingList, not RootVM's InputBindingsList;
            // clearing first leaves exactly these twelve entries.
            InputBindingList.Clear();
            InputBindingList.Add(new InputBinding(cmdPrint, new KeyGesture(Key.P, ModifierKeys.Control)));
            InputBindingList.Add(new InputBinding(cmdDicom, new KeyGesture(Key.D, ModifierKeys.Control)));
            // Zoom in is bound only to the main-keyboard plus key with Ctrl, not to keypad Add,
            // unlike the size shortcuts in MenuDataScopeVM.
            InputBindingList.Add(new InputBinding(cmdRptIncreaseZoom, new KeyGesture(Key.OemPlus, ModifierKeys.Control)));
            InputBindingList.Add(new InputBinding(cmdRptDecreaseZoom, new KeyGesture(Key.OemMinus, ModifierKeys.Control)));
            // D2, D3 and D4 are the top-row digit keys, so the keypad digits do not trigger these
            // commands.
            InputBindingList.Add(new InputBinding(cmdRptFitToWidth, new KeyGesture(Key.D2, ModifierKeys.Control)));
            InputBindingList.Add(new InputBinding(cmdRptFitToHeight, new KeyGesture(Key.D3, ModifierKeys.Control)));
            InputBindingList.Add(new InputBinding(cmdRptViewThumbnails, new KeyGesture(Key.D4, ModifierKeys.Control)));
            // Navigation keys and Escape are bound with no modifier, so pressing them with Shift
            // or Ctrl does not match, since KeyGesture compares modifiers exactly.
            InputBindingList.Add(new InputBinding(cmdRptFirstPage, new KeyGesture(Key.Home)));
            InputBindingList.Add(new InputBinding(cmdRptPreviousPage, new KeyGesture(Key.PageUp)));
            InputBindingList.Add(new InputBinding(cmdRptNextPage, new KeyGesture(Key.PageDown)));
            InputBindingList.Add(new InputBinding(cmdRptLastPage, new KeyGesture(Key.End))); 
            InputBindingList.Add(new InputBinding(cmdExit, new KeyGesture(Key.Escape))); 
       }


    }
}
