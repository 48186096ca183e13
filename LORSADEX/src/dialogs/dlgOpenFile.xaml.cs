/*
 * Lets the user pick a file from a folder, listing only files whose full path matches the regular
 * expression in SearchPattern. When ShowRootPaths is set, a tree of drives and folders is built
 * lazily, with each node filled only when it is first expanded. Selecting a node stores its folder
 * in SubPath and reloads the file list for it; otherwise the list is loaded once from SubPath. The
 * caller sets SubPath, SearchPattern and ShowRootPaths before showing the dialog, because loading
 * starts only after the window has loaded, and reads FileName afterwards.
 */
using System.Windows;
using System.Windows.Controls;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Input;
using drabetia.share.utils;

namespace lorsadex.dialogs
{
    /// <summary>
    /// Interaction logic for dlgOpenFile.xaml
    /// </summary>
    public partial class dlgOpenFile : Window
    {
        /// <summary>
        /// Placeholder child added to every unexpanded tree node so that it shows an expander;
        /// item_Expanded recognises a node that still holds only this entry and replaces it with
        /// the real subfolders.
        /// </summary>
        private object? dummyNode = null;

        public dlgOpenFile()
        {
            InitializeComponent();
        }

        //--- Bindable properties -------
        public bool ShowRootPaths { get; set; }
        /// <summary>
        /// Read only when DataContext is set in LoadComplete, so ShowRootPaths must be set before
        /// the window loads.
        /// </summary>
        public Visibility VisibilityRootPaths { get { return ShowRootPaths ? Visibility.Visible : Visibility.Collapsed; } }

        public List<object> RootPaths { get; set; }

        private string _subPath;
        public string SubPath
        {
            get { return _subPath; }
            set { _subPath = value; }
        }
        public string SearchPattern { get; set; }

        public string FileName { get; set; }
        public IEnumerable<string>? FileNames { get; private set; }

        //--- MWL static methods for external use
        public static IEnumerable<string>? TemplateNames(string SubPath, string SearchPattern)
        {
            // Returns null when the folder doesn't exist. Otherwise the sequence is lazy: the
            // directory is read and each full path is tested against SearchPattern, ignoring case,
            // every time the sequence is enumerated, not here. The pattern is matched anywhere in
            // the full path unless it is anchored, so "\.txt$" keeps "C:\a\b.txt", while "txt"
            // also keeps "C:\txt\c.doc".
            IEnumerable<string>? fileNames = null;

            if(Directory.Exists(SubPath))
                fileNames = Directory.EnumerateFiles(SubPath, "*.*", SearchOption.TopDirectoryOnly)
                    .Where(path => System.Text.RegularExpressions.Regex.Match(path, SearchPattern, RegexOptions.IgnoreCase).Success);

            return fileNames;
        }

        //-----------------------

        private void LoadRootPaths()
        {
            // Drives are added only when the caller didn't supply RootPaths. Each node's Tag is
            // the root object itself, and its ToString gives the path the tree expands from.
            if (RootPaths == null)
            {
                RootPaths = new List<object>();

                DriveInfo[] allDrives = DriveInfo.GetDrives();
                foreach(var item in allDrives)
                {
                    RootPaths.Add(item);
                }
            }

            foreach (object path in RootPaths)
            {
                TreeViewItem item = new TreeViewItem { Header = path, Tag = path, FontWeight = FontWeights.Normal };
                item.Items.Add(dummyNode);
                item.Expanded += new RoutedEventHandler(item_Expanded);
                ctlRootPaths.Items.Add(item);
            }
        }
        private void item_Selected(object sender, RoutedEventArgs e)
        {
            TreeViewItem? item = sender as TreeViewItem;
            if ((item != null) && item.IsSelected)
            {
                // The Tag holds the full folder path, so the file list follows the selected node.
                LoadFileItems(item.Tag!.ToString()!);
            }
        }
        private void foldersItem_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            TreeView? t = sender as TreeView;
            if(t == null) return;

            TreeViewItem? treeItem = t.SelectedItem as TreeViewItem;
            if((treeItem != null) && (treeItem.Tag != null))
            {
                // SubPath is kept so the delete command can rebuild a full path from the bare file
                // name shown in the list.
                this.SubPath = treeItem.Tag.ToString()!;
                LoadFileItems(SubPath);
            }
        }

        private void item_Expanded(object sender, RoutedEventArgs e)
        {
            TreeViewItem? item = sender as TreeViewItem;
            // Passes only on the first expansion; once real children have replaced the
            // placeholder, the folder isn't read again.
            if ((item != null) && (item.Items.Count == 1) && item.Items[0] == dummyNode)
            {
                item.Items.Clear();
                // A folder that can't be read, for example because access is denied, is left with
                // no children instead of stopping the dialog.
                try
                {
                    foreach (string s in Directory.GetDirectories(item.Tag!.ToString()!))
                    {
                        // The header is the text after the last backslash, so "C:\Data\Reports"
                        // shows as "Reports", while Tag keeps the full path for later reads.
                        TreeViewItem subitem = new TreeViewItem { Header = s.Substring(s.LastIndexOf("\\") + 1), Tag = s, FontWeight = FontWeights.Normal };
                        subitem.Items.Add(dummyNode);
                        subitem.Expanded += new RoutedEventHandler(item_Expanded);
                        item.Items.Add(subitem);
                    }
                }
                catch (Exception){}
            }
        }

        /// <summary>
        /// FileNames keeps the full paths while the list shows bare names, in the same order.
        /// </summary>
        private void LoadFileItems(string subPath)
        {
            ctlFileNames.Items.Clear();

            FileNames = TemplateNames(subPath, SearchPattern);
            if (FileNames == null)
                return;
            foreach(var item in FileNames)
            {
                ctlFileNames.Items.Add(Path.GetFileName(item));
            }
        }

        //--------------------------------------------

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Background priority defers loading until the window's higher-priority work, such as
            // layout, has run, so the list items added in LoadComplete can get containers when
            // focus is set.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new LoadDelegate(LoadComplete));
        }
        private delegate void LoadDelegate();
        private void LoadComplete()
        {
            // Binding to the dialog itself lets the XAML read the bindable properties declared
            // above.
            this.DataContext = this;

            if (ShowRootPaths)
                LoadRootPaths();
            else
                LoadFileItems(SubPath);

            SetIndex(0);
            SetFocusListView(ctlFileNames);
        }

        //--------------------------------------------

        private void SetIndex(int SelectedIndex)
        {
            SetIndex(ctlFileNames, SelectedIndex);
        }
        /// <summary>
        /// Clamps the index into the list. With 5 items, 7 becomes 4 and -2 becomes 0; with no
        /// items it becomes -1 and nothing is selected.
        /// </summary>
        private void SetIndex(ListView lv, int SelectedIndex)
        {
            //range check the index
            if (SelectedIndex < 0)
                SelectedIndex = 0;
            if (SelectedIndex >= lv.Items.Count)
                SelectedIndex = lv.Items.Count - 1;

            if (SelectedIndex >= 0)
            {
                lv.SelectedIndex = SelectedIndex;
                lv.ScrollIntoView(lv.SelectedItem);
            }
        }

        private void SetFocusListView(ListView? lv)
        {
            if (lv == null)
                return;

            lv.ItemContainerGenerator.ContainerFromIndex(lv.SelectedIndex);

            // A container exists only once the item has been generated; without one, focus falls
            // back to the list itself.
            ListBoxItem? item = lv.ItemContainerGenerator.ContainerFromIndex(lv.SelectedIndex) as ListBoxItem;
            if (item != null)
            {
                item.Focus();
            }
            else
            {
                lv.Focus();
            }
        }
        //--------------------------------

        private void CommandBinding_CanExecuteTrue(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }
        private void CommandBinding_ExecutedDeleteFile(object sender, ExecutedRoutedEventArgs e)
        {
            FileName = ctlFileNames.SelectedItem as string;
            if (string.IsNullOrWhiteSpace(FileName))
                return;
            if (MessageBox.Show(string.Format("Are you sure you want to delete:\n{0}", FileName), "Confirm Delete File", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) != MessageBoxResult.Yes)
                return;
            // The list shows bare names, so the full path is rebuilt from the folder last chosen
            // in SubPath.
            var fullPath = Path.Combine(SubPath, FileName);
            try
            {
                if (System.IO.File.Exists(fullPath))
                {
                    System.IO.File.Delete(fullPath);
                }
            }
            catch (Exception ex)
            {
                CLogger.Log.Error(ex);
            }
            // After the removal, selecting the same index moves the selection to the next item, or
            // to the last item when the removed one was at the end.
            int selectedIndex = ctlFileNames.SelectedIndex;
            ctlFileNames.Items.RemoveAt(selectedIndex);
            SetIndex(selectedIndex);
            SetFocusListView(ctlFileNames);
        }
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            // FileName is the bare name; the caller combines it with SubPath to get a full path.
            FileName = ctlFileNames.SelectedItem as string;
        }
    }
}
