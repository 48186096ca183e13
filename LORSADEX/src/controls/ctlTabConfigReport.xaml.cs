/*
 * Drives the report settings tab. Page, font and colour resets go to the global CConfigReport, and
 * report header files are managed in the report-headers settings directory. Create and rename ask
 * for a name through dlgName and refuse one already used by a .xaml, .bin or default-path file;
 * create and edit then open dlgCreateHeader. After each change, RefreshGUI makes the view model
 * re-read the header list, and the chosen name is written back through ViewModel.HeaderName. When
 * the bound header name reaches its TextBlock, the preview reloads and the exists and type flags
 * are recomputed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.IO;

using drabetia.share.utils;

using lorsadex.dialogs;
using lorsadex.data;
using lorsadex.data.common;
using lorsadex.data.config;

namespace lorsadex.controls
{
    /// <summary>
    /// Interaction logic for ctlTabConfigReport.xaml
    /// </summary>
    public partial class ctlTabConfigReport : UserControl
    {
        public ctlTabConfigReport()
        {
            InitializeComponent();

            // Stored as DataContext through the ViewModel setter; all XAML bindings resolve
            // against it.
            ViewModel = new ctlTabConfigReportVM();
        }

        public ctlTabConfigReportVM ViewModel
        {
            get { return (DataContext) as ctlTabConfigReportVM; }
            set { DataContext = value; }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            SetFocus();
        }

        void SetFocus()
        {
        }

        void RefreshGUI()
        {
            ViewModel.RefreshGUI();
        }

        /// <summary>
        /// Null for a blank name; a name without an extension gets .json. For example, "Clinic"
        /// gives the headers directory plus Clinic.json, while "Clinic.xaml" keeps its extension.
        /// </summary>
        string GetHeaderFullPath(string headerName)
        {
            if (string.IsNullOrWhiteSpace(headerName)) return null;
            string path = Path.Combine(CGlobalsLORSADEX.DirLORSADEX.DirSettingsReportHeaders, headerName);
            if (string.IsNullOrWhiteSpace(Path.GetExtension(path))) path = Path.ChangeExtension(path, "json");
            return path;
        }

        /// <summary>
        /// Forces the given extension onto the default path, so "Clinic" with "xaml" gives
        /// Clinic.xaml; a blank name still yields null.
        /// </summary>
        string GetHeaderFullPath(string headerName, string headerExt)
        {
            // makes sure the path has the correct extension
            string path = GetHeaderFullPath(headerName);
            if (!string.IsNullOrWhiteSpace(path))
            {
                path = Path.ChangeExtension(path, headerExt);
            }
            return path;
        }

        string GetHeaderFullPathXaml(string headerName)
        {
            return GetHeaderFullPath(headerName, "xaml");
        }

        string GetHeaderFullPathConfig(string headerName)
        {
            return GetHeaderFullPath(headerName, "bin");
        }

        /// <summary>
        /// Returns true, after showing an error, if the name is taken in any of its three forms. A
        /// blank name gives null paths, which File.Exists treats as missing, so it passes.
        /// </summary>
        bool CheckHeaderNameExist(string headerName)
        {
            if (File.Exists(GetHeaderFullPathXaml(headerName)) || File.Exists(GetHeaderFullPathConfig(headerName)) || File.Exists(GetHeaderFullPath(headerName)))
            {
                MessageBox.Show(string.Format("Error: File name exists."), "LORSADEX", MessageBoxButton.OK, MessageBoxImage.Error);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Deletes only the file at the name's own extension (or .json when it has none);
        /// same-named files with other extensions remain.
        /// </summary>
        void DeleteHeaderFile(string headerName)
        {
            string path = GetHeaderFullPath(headerName);
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }

        void HeaderCreate()
        {
            string headerName = "";

            // The dialog edits headerName in place; only an explicit true result continues.
            if (dlgName.ShowDialog(Window.GetWindow(this), "Create Header", "Header Name:", ref headerName) == true)
            {
                // Check File
                if (CheckHeaderNameExist(headerName))
                {
                    return;
                }
                HeaderEdit(headerName);
            }
        }
        void HeaderEdit(string headerName)
        {
            try
            {
                // Edit Dialog
                dlgCreateHeader newHeader = new dlgCreateHeader();
                // Modal; the next line returns once the header dialog closes.
                newHeader.Init(Window.GetWindow(this), headerName);
                newHeader.ShowDialog();

                // ? In Case a new header didn't get created
                RefreshGUI();
                // The list is refreshed first, so the new name is present in it when it is
                // selected.
                ViewModel.HeaderName = headerName;
            }
            catch (Exception ex)
            {
                // Errors are only logged; the user sees no message.
                CLogger.Log.Error(ex);
            }
        }
        void HeaderRename()
        {
            // Starts from the current name, which the dialog edits in place.
            string headerName = ViewModel.HeaderName;

            if (dlgName.ShowDialog(Window.GetWindow(this), "Rename Header", "Header Name:", ref headerName).GetValueOrDefault())
            {
                if (CheckHeaderNameExist(headerName))
                {
                    return;
                }

                string fullPath = GetHeaderFullPath(ViewModel.HeaderName);
                string fullPathNew = GetHeaderFullPath(headerName);

                // The new file keeps the old file's extension: renaming "Logo.xaml" to "Logo2"
                // moves Logo.xaml to Logo2.xaml rather than Logo2.json.
                string pathExt = System.IO.Path.GetExtension(fullPath);

                fullPathNew = System.IO.Path.ChangeExtension(fullPathNew, pathExt);


                // Nothing is moved when the old file is absent, but the selection still changes
                // below.
                if (File.Exists(fullPath))
                {
                    File.Move(fullPath, fullPathNew);
                }

                RefreshGUI();
                // A .bin header is selected by its bare name; any other keeps its extension in the
                // name, e.g. "Logo2.xaml" or "Logo2.json".
                ViewModel.HeaderName = pathExt.ToLower() == ".bin" ? headerName : System.IO.Path.ChangeExtension(headerName, pathExt);
            }
        }
        void HeaderDelete()
        {
            try
            {
                // No is the default button, so pressing Enter cancels.
                if (MessageBox.Show(string.Format("Are you sure you want to delete:\n{0}", ViewModel.HeaderName), "Confirm Delete Header", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) != MessageBoxResult.Yes)
                {
                    return;
                }

                DeleteHeaderFile(ViewModel.HeaderName);

                RefreshGUI();
            }
            catch (Exception ex)
            {
                CLogger.Log.Error(ex);
            }
        }

        /// <summary>
        /// Fires when a binding pushes a new header name into the TextBlock. IsHeaderBin is true
        /// for .bin and .json, which includes bare names since they resolve to .json; .xaml names
        /// give false.
        /// </summary>
        private void TextBlock_TargetUpdated(object sender, DataTransferEventArgs e)
        {
            rptHeaderUser.LoadHeader();

            string fileName = GetHeaderFullPath(ViewModel.HeaderName);
            string pathExt = System.IO.Path.GetExtension(fileName);
            ViewModel.IsHeaderBin = ".bin".Equals(pathExt) || ".json".Equals(pathExt);

            ViewModel.IsHeaderExists = File.Exists(fileName);
        }
        private void btnHeaderCreate_Click(object sender, RoutedEventArgs e)
        {
            HeaderCreate();
        }

        private void btnHeaderEdit_Click(object sender, RoutedEventArgs e)
        {
            HeaderEdit(ViewModel.HeaderName);
            // Reloaded here because HeaderName announces nothing when the edited header keeps its
            // name, so TargetUpdated may not fire.
            rptHeaderUser.LoadHeader();
        }
        private void btnHeaderRename_Click(object sender, RoutedEventArgs e)
        {
            HeaderRename();
        }

        private void btnHeaderDelete_Click(object sender, RoutedEventArgs e)
        {
            HeaderDelete();
        }


        private void Button_Click_ResetPageDimensions(object sender, RoutedEventArgs e)
        {
            ViewModel.ConfigReport.ResetPageDimensions();
        }
        private void Button_Click_ResetFonts(object sender, RoutedEventArgs e)
        {
            ViewModel.ConfigReport.ResetFonts();
        }

        private void Button_Click_FontFamily(object sender, RoutedEventArgs e)
        {
            // Opened with the current family; the choice is applied only when the dialog returns
            // true.
            dlgFontFamily dlg = new dlgFontFamily();
            dlg.Init(Window.GetWindow(this), ViewModel.ConfigReport.FontFamily);

            if (dlg.ShowDialog() == true)
            {
                ViewModel.ConfigReport.FontFamily = dlg.ViewModel.SelectedFont;
            }
        }
        private void Button_Click_ResetColors(object sender, RoutedEventArgs e)
        {
            ViewModel.ConfigReport.ResetColors();
        }
    }
}
