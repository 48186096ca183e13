/*
 * Lets the user pick a notes template file from a folder under the notes settings directory, or
 * delete files from that folder. Init must be called before the dialog is shown: it creates the
 * view model, records the sub-folder and fills the list with bare file names from TemplateNames.
 * On load the first entry is selected and focused. OK stores the selected name in
 * ViewModel.FileName for the caller, and the delete command removes the chosen file from disk and
 * from the list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using drabetia.share.utils;

namespace lorsadex.dialogs
{
    public partial class dlgNotesInsert : Window
    {
        public dlgNotesInsert()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The view model lives in DataContext, so ViewModel is null until Init or this setter
        /// assigns one.
        /// </summary>
        public dlgNotesInsertVM ViewModel
        {
            get { return DataContext as dlgNotesInsertVM; }
            set { this.DataContext = value; }
        }

        public void Init(Window Owner, string SubPath)
        {
            ViewModel = new dlgNotesInsertVM();
            this.Owner = Owner;
            this.ViewModel.SubPath = SubPath;
            foreach (var aFileName in TemplateNames(ViewModel.SubPath) ?? Enumerable.Empty<string>())
            {
                ctlFileNames.Items.Add(System.IO.Path.GetFileName(aFileName));
            }
        }

        /// <summary>
        /// Returns full paths, enumerated lazily, or null when the folder does not exist; callers
        /// must handle the null, as Init does by substituting an empty sequence.
        /// </summary>
        static public IEnumerable<string> TemplateNames(string SubPath)
        {
            var aPath = CBaseDir.BuildPath(CGlobalsLORSADEX.DirLORSADEX.DirSettingsNotes, SubPath);
            if (Directory.Exists(aPath))
            {
                return Directory.EnumerateFiles(aPath);
            }
            else
            {
                return null;
            }
        }

        #region Control

        void SetFocus()
        {
            SetIndex(0);
            SetFocusListView(ctlFileNames);
        }

        void SetIndex(int SelectedIndex)
        {
            SetIndex(ctlFileNames, SelectedIndex);
        }

        /// <summary>
        /// Clamps the index into range, so 5 with 3 items becomes 2; with no items the clamp yields
        /// -1 and nothing is selected.
        /// </summary>
        void SetIndex(ListView lv, int SelectedIndex)
        {
            if (SelectedIndex < 0)
            {
                SelectedIndex = 0;
            }

            if (SelectedIndex >= lv.Items.Count)
            {
                SelectedIndex = lv.Items.Count - 1;
            }


            if (SelectedIndex >= 0)
            {
                lv.SelectedIndex = SelectedIndex;
                lv.ScrollIntoView(lv.SelectedItem);
            }
        }

        /// <summary>
        /// Focuses the selected item's container when it has been generated, so keyboard navigation
        /// starts on that row; otherwise it falls back to the list itself.
        /// </summary>
        void SetFocusListView(ListView lv)
        {
            if ( lv == null) return;
            lv.ItemContainerGenerator.ContainerFromIndex(lv.SelectedIndex);
            ListBoxItem lvi = lv.ItemContainerGenerator.ContainerFromIndex(lv.SelectedIndex) as ListBoxItem;
            if (lvi != null)
                lvi.Focus();
            else
                lv.Focus();
        }


        #endregion

        #region Delete

        void CommandBinding_CanExecuteTrue(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        void CommandBinding_ExecutedDeleteFile(object sender, ExecutedRoutedEventArgs e)
        {
            ViewModel.FileName = this.ctlFileNames.SelectedItem as string;
            if (string.IsNullOrWhiteSpace(ViewModel.FileName)) return;
            if (MessageBox.Show(string.Format("Are you sure you want to delete:\n{0}", this.ViewModel.FileName), "Confirm Delete File", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
            {
                var aPath = CBaseDir.BuildPath(CGlobalsLORSADEX.DirLORSADEX.DirSettingsNotes, ViewModel.SubPath);
                aPath = CBaseDir.BuildPath(aPath, ViewModel.FileName);
                // A failed delete is only logged, and the entry is still removed from the list
                // below.
                try {System.IO.File.Delete(aPath);} catch(Exception ex) { CLogger.Log.Error(ex); }
                var aIndex = this.ctlFileNames.SelectedIndex;
                this.ctlFileNames.Items.RemoveAt(aIndex);
                // Reusing the old index selects the item that moved up into its place, or the new
                // last item when the last one was deleted: deleting index 2 of 3 clamps to 1.
                SetIndex(aIndex);
                SetFocusListView(ctlFileNames);
            }
        }

        #endregion

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.SetFocus();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            ViewModel.FileName = this.ctlFileNames.SelectedItem as string;
        }
    }

    public class dlgNotesInsertVM
    {        
        public string SubPath { get; set; }
        /// <summary>
        /// Bare file name without the folder; the caller has to combine it with SubPath.
        /// </summary>
        public string FileName { get; set; }
    }

}
