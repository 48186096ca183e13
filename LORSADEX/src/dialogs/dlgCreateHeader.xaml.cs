/*
 * Lets the user edit one named report header and shows a live preview of it. Init binds the window
 * to itself, builds a CConfigReportHeader from the settings directory and the header name, and
 * passes it to rptHeaderUser for display. The image, font and clear handlers change that same
 * reportHeader object. The image path handlers reload the preview after a change. btnCancel_Click
 * writes the header back to the settings directory under HeaderName. The import handler only
 * copies an image file into the report header directory and does not touch reportHeader.
 */
using System;
using System.IO;
using System.Windows;
using Microsoft.Win32;
using lorsadex.data.config;
using lorsadex.report.visuals;

namespace lorsadex.dialogs
{
    public partial class dlgCreateHeader : Window
    {
        /// <summary>
        /// Width strings for header columns, in WPF grid length form: "auto" sizes to content and
        /// "n*" takes n shares of the remaining space, so "10*" gets ten times the width of "*".
        /// </summary>
        private string[] _HeaderColumnWidth = { "auto", "*", "2*", "3*", "5*", "10*" };

        public dlgCreateHeader()
        {
            InitializeComponent();
        }

        public void Init(Window Owner, string HeaderName)
        {
            //  Establish View Model
            this.DataContext = this;
            this.Owner = Owner;
            this.HeaderName = HeaderName;
            // Init must run before the window is shown, because the handlers dereference
            // reportHeader and rptHeaderUser shows nothing until LoadHeader is called.
            this.reportHeader = new CConfigReportHeader(CGlobalsLORSADEX.DirLORSADEX, HeaderName);
            this.rptHeaderUser.LoadHeader(this.reportHeader);
            // For a header named "Main" the title reads "Edit Header: Main".
            this.Title = string.Format("Edit Header: {0}", HeaderName);
        }

        public string HeaderName { get; set; }

        public CConfigReportHeader reportHeader { get; set; }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            SetFocus();
        }
        /// <summary>
        /// Set Focus to desired field
        /// </summary>
        private void SetFocus()
        {
            tbFocus.Focus();
            // Putting the caret after the last character means typing adds to the existing text
            // instead of replacing it.
            tbFocus.CaretIndex = tbFocus.Text.Length;
        }

        /// <summary>
        /// Read-only and returns the same array instance each time, so a bound list sees a fixed
        /// set of choices.
        /// </summary>
        public string[] HeaderColumnWidth
        {
            get { return _HeaderColumnWidth; }
        }

       

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Moving focus onto the buttons takes it away from any text box still being edited, so
            // a binding that updates on lost focus writes its value into reportHeader before the
            // save below.
            btnImagePathRt.Focus();
            btnImagePathLt.Focus();
            if (reportHeader != null)
            {
                reportHeader.Save(CGlobalsLORSADEX.DirLORSADEX, HeaderName);
            }
        }

        /// <summary>
        /// For a specified drive type, find the first instance of that drive type.
        /// Find first removable drive
        /// Find first network drive
        /// Return null if not found.
        /// </summary>
        /// <param name="driveType"></param>
        /// <returns></returns>
        DriveInfo FindFirstDrive(DriveType driveType)
        {
            // Drives are checked in the order DriveInfo.GetDrives reports them, and the first
            // match wins.
            foreach (var drv in DriveInfo.GetDrives())
            {
                if (drv.DriveType == driveType)
                {
                    return drv;
                }
            }
            return null;
        }

        private void btnImageImport_Click(object sender, RoutedEventArgs e)
        {
            //  Start browsing for the image on the first removable drive, else the first network drive.
            var drive1 = FindFirstDrive(DriveType.Removable);
            // The network drive is looked for only when no removable drive exists. If neither
            // exists, the dialog keeps the report header directory set in CreateDlgOpenFile2.
            if (drive1 == null)
            {
                //  Find first network drive
                drive1 = FindFirstDrive(DriveType.Network);
            }

            var dlg = CreateDlgOpenFile2();

            if (drive1 != null)
            {
                //  Start in the root of the drive found
                dlg.InitialDirectory = drive1.RootDirectory.ToString();
            }

            if (dlg.ShowDialog() == true)
            {
                try
                {
                    //  Copy file from selected path, into the Header Directory
                    var SrcFileName = dlg.FileName;
                    var FileName = Path.GetFileName(SrcFileName);
                    // The file keeps its name and extension, so importing a file with the same
                    // name as one already there targets the same destination.
                    var DstPathName = Path.Combine(CGlobalsLORSADEX.DirLORSADEX.DirSettingsReportHeaders, FileName);

                    if (File.Exists(DstPathName))
                    {
                        // The default button is No, so pressing Enter or declining leaves the
                        // existing file untouched and returns without copying.
                        if (MessageBox.Show(string.Format("Are you sure you want to overwrite:\n{0}", DstPathName),
                                            "Confirm Overwrite Header", MessageBoxButton.YesNo,
                                            MessageBoxImage.Warning, MessageBoxResult.No) != MessageBoxResult.Yes)
                        {
                            return;
                        }
                    }

                    // Overwrite is true because an existing file either did not exist a moment ago
                    // or the user has just confirmed replacing it.
                    File.Copy(SrcFileName, DstPathName, true);
                }
                catch (Exception ex)
                {
                    // Any failure from the copy or the path building is reported to the user and
                    // logged. The dialog stays open.
                    MessageBox.Show(string.Format("Failed to import Image File.\n{0}", ex.Message),
                                    "Import Image File", MessageBoxButton.OK, MessageBoxImage.Error);
                    drabetia.share.utils.CLogger.Log.Error(ex);
                }
            }
        }

        /// <summary>
        /// Builds the application's own file dialog. SearchPattern is a regular expression that
        /// matches names ending in one of the listed image extensions.
        /// </summary>
        dlgOpenFile CreateDlgOpenFile()
        {
            return new dlgOpenFile()
            {
                Owner = this,
                Title = "Select Image",
                SubPath = CGlobalsLORSADEX.DirLORSADEX.DirSettingsReportHeaders,
                SearchPattern = @"\.bmp$|\.gif$|\.jpg$|\.jpe$|\.jpeg$|\.png$|\.tif$|\.tiff$"
            };
        }

        OpenFileDialog CreateDlgOpenFile2()
        {
            var dlg = new OpenFileDialog()
            {
                Title = "Select Image",
                InitialDirectory = CGlobalsLORSADEX.DirLORSADEX.DirSettingsReportHeaders,
                Filter = "Image Files |*.bmp;*.gif;*.jpg;*.jpe;*.jpeg;*.png;*.tif;*.tiff|All Files|*.*"
            };
            return dlg;
        }

        private void btnImagePathRt_Click(object sender, RoutedEventArgs e)
        {
            var dlg = CreateDlgOpenFile2();
            if (dlg.ShowDialog() == true)
            {
                // The Rt button stores the chosen full path in ImageName0, then reloads the header
                // so the preview shows the new image.
                this.reportHeader.ImageName0 = dlg.FileName;
                this.rptHeaderUser.LoadHeader(this.reportHeader);
            }
        }

        private void btnImagePathLt_Click(object sender, RoutedEventArgs e)
        {
            var dlg = CreateDlgOpenFile2();
            if (dlg.ShowDialog() == true)
            {
                // The Lt button stores its path in ImageName2. The full source path is stored, not
                // a copy inside the header directory.
                this.reportHeader.ImageName2 = dlg.FileName;
                this.rptHeaderUser.LoadHeader(this.reportHeader);
            }
        }

        private void btnImageClearRt_Click(object sender, RoutedEventArgs e)
        {
            if (reportHeader != null)
            {
                // Setting the name to null clears the image for that side. Focus moves back to the
                // matching path button.
                this.reportHeader.ImageName0 = null;
                btnImagePathRt.Focus();
            }
        }
        private void btnImageClearLt_Click(object sender, RoutedEventArgs e)
        {
            if (reportHeader != null)
            {
                this.reportHeader.ImageName2 = null;
                btnImagePathLt.Focus();
            }
        }

       

        private void Button_Click_FontFamily(object sender, RoutedEventArgs e)
        {
            var dlg = new dlgFontFamily();
            // The font dialog opens with the header's current font preselected. The header changes
            // only when that dialog returns true.
            dlg.Init(Window.GetWindow(this), this.reportHeader.FontFamily);
            if (dlg.ShowDialog() == true)
            {
                this.reportHeader.FontFamily = dlg.ViewModel.SelectedFont;
            }
        }
    }
}
