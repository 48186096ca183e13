/*
 * Collects sender, recipient, subject and body for emailing a paginated report, then renders the
 * report to an XPS file and sends it as an attachment. The caller creates the view model with the
 * parameterless Init, and that view model becomes the window's DataContext. The second Init then
 * fills in the document, subject and PHI flag, and it dereferences that view model, so the call
 * order matters. Clicking Email saves the chosen addresses to the shared email settings, writes
 * the XPS to a fixed name in the temporary directory, sends it, removes the file and closes the
 * dialog with a true result.
 */
using lorsadex.helpers;
using System;
using System.IO;
using System.IO.Packaging;
using System.Net.Mail;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Documents.Serialization;
using System.Windows.Xps.Packaging;
using System.Windows.Xps;

namespace lorsadex.dialogs
{
    /// <summary>
    /// Holds the values the email dialog binds to. The address and text fields are plain
    /// auto-properties that raise no change notifications.
    /// </summary>
    public class dlgPrintEmailVM
    {
        public IDocumentPaginatorSource DocumentPaginatorSource;

        public string from { get; set; }
        public string to { get; set; }
        public string subject { get; set; }
        public string body { get; set; }

        /// <summary>
        /// Visible when the attached report still contains PHI and Collapsed otherwise; only the
        /// second Init sets it.
        /// </summary>
        public Visibility VisibilityPHI { get; set; }

        /// <summary>
        /// Reads through to the global settings on every access, so addresses saved through it land
        /// in the shared config object.
        /// </summary>
        public data.config.CConfigEmail ConfigEmail { get { return CGlobalsLORSADEX.ConfigSettings.ConfigEmail; } }

        //--------------------------------------
        public dlgPrintEmailVM()
        {
        }
    }

    /// <summary>
    /// Interaction logic for dlgPrintEmail.xaml
    /// </summary>
    public partial class dlgPrintEmail : Window
    {
        //--------------------------------------
        public dlgPrintEmail()
        {
            InitializeComponent();
        }

        //--------------------------------------
        public dlgPrintEmailVM ViewModel
        {
            // Returns null until the parameterless Init has assigned a view model, so calling the
            // other Init first fails.
            get { return this.DataContext as dlgPrintEmailVM; }
            set { this.DataContext = value; }
        }

        //--------------------------------------
        public void Init()
        {
            ViewModel = new dlgPrintEmailVM();
        }

        //--------------------------------------
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            SetFocus();
        }

        //--------------------------------------
        private void SetFocus()
        {
            this.cbFrom.Focus();
        }

        //--------------------------------------
        public void Init(IDocumentPaginatorSource DocumentPaginatorSource, string studyName, bool isPHI_Included)
        {
            ViewModel.DocumentPaginatorSource = DocumentPaginatorSource;
            ViewModel.subject = studyName;
            ViewModel.VisibilityPHI = isPHI_Included ? Visibility.Visible : Visibility.Collapsed;
        }

        //--------------------------------------
        private void btnEmail_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Both addresses are stored before anything is sent, and the config is written to
                // disk only if these calls marked it as changed.
                ViewModel.ConfigEmail.SaveFrom(ViewModel.from);
                ViewModel.ConfigEmail.SaveTo(ViewModel.to);
                ViewModel.ConfigEmail.SaveOnlyIfDirty(CGlobalsLORSADEX.DirLORSADEX);

                CViki.CreateUniqueName("Data");

                // Any leftover file with this name from an earlier run is deleted first, so the
                // XpsDocument starts empty.
                string fileName = Path.Combine(CGlobalsLORSADEX.DirLORSADEX.DirTmp, "BraroRio.xps");
                if (File.Exists(fileName))
                {
                    File.Delete(fileName);
                }

                // Disposing the XpsDocument closes the package, which must happen before the same
                // file is opened again as an attachment.
                using (XpsDocument xpsDoc = new XpsDocument(fileName, FileAccess.ReadWrite, CompressionOption.SuperFast))
                {
                    XpsDocumentWriter xpsdw = XpsDocument.CreateXpsDocumentWriter(xpsDoc);

                    xpsdw.Write(ViewModel.DocumentPaginatorSource.DocumentPaginator);
                }

                // The attachment is disposed right after sending, so its hold on the file ends
                // before the delete below.
                using (Attachment data = new Attachment(fileName))
                {
                    CEmail.Send(this
                        , "Email Report"
                        , ViewModel.from
                        , ViewModel.to
                        , ViewModel.subject
                        , ViewModel.body
                        , new Attachment[] { data }
                    );
                }

                if (File.Exists(fileName))
                {
                    File.Delete(fileName);
                }

                // Setting DialogResult closes the dialog and makes the caller's ShowDialog return
                // true.
                this.DialogResult = true;
            }
            catch (Exception ex)
            {
                // Failures are logged and shown, and the dialog stays open so the user can correct
                // the fields and retry.
                drabetia.share.utils.CLogger.Log.Error(ex);
                MessageBox.Show(string.Format("Error: {0}", ex.Message), "Email Report", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        //--------------------------------------
        private void ctlAnswer_GotFocus(object sender, RoutedEventArgs e)
        {
            // Opening the drop-down on focus shows the combo box's list as soon as the user enters
            // it.
            ComboBox comboBox = sender as ComboBox;
            if (comboBox != null)
            {
                comboBox.IsDropDownOpen = true;
            }
        }
    }
}
