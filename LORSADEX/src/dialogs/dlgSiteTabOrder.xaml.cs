/*
 * Lets the user reorder a test's sites and then number their tab indexes in the new order. Init
 * builds a view model, sorts the test's sites into it by existing tab index and selects the first
 * site. The move buttons then reorder the view model's Sites collection in place, using
 * SelectedSite as the item to move. SaveTabOrder writes the final order back onto the sites.
 */
using lorsadex.data.common;
using lorsadex.data.scope.wave;
using lorsadex.data.study;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace lorsadex.dialogs
{
    /// <summary>
    /// Interaction logic for dlgSiteTabOrder.xaml
    /// </summary>
    public partial class dlgSiteTabOrder : Window
    {
        public dlgSiteTabOrder()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// The view model lives in DataContext, so reading this property before Init returns null.
        /// </summary>
        public dlgSiteTabOrderVM ViewModel
        {
            get { return this.DataContext as dlgSiteTabOrderVM; }
            set { this.DataContext = value; }
        }

        /// <summary>
        /// The order matters here: the test must be set before the view model's Init builds its
        /// header, and sites must be loaded before one can be selected.
        /// </summary>
        internal void Init(Window Owner, CTest Test)
        {
            this.ViewModel = new dlgSiteTabOrderVM();
            this.Owner = Owner;
            this.ViewModel.Test = Test;
            this.ViewModel.Init();

            this.ShowTestSites();
            this.SetSelectedSiteByIndex(0);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.SetFocus();
        }

        private void SetFocus()
        {
            return;
        }

        /// <summary>
        /// SitesIndex is stored even when out of range, but SelectedSite changes only for a valid
        /// index.
        /// </summary>
        private void SetSelectedSiteByIndex(int index)
        {
            this.ViewModel.SitesIndex = index;
            if (index >= 0 && index < this.ViewModel.Sites.Count)
                this.ViewModel.SelectedSite = this.ViewModel.Sites[index];
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Renumbers from 1 in list order. Three sites in order B, A, C get tab indexes 1, 2 and 3
        /// respectively, whatever their values were before.
        /// </summary>
        public void SaveTabOrder()
        {
            var sites = this.ViewModel.Sites;
            if (sites != null)
            {
                int index = 1;
                foreach (var site in sites)
                    site.TabIndex = index++;
            }
        }

        private void ShowTestSites( )
        {
            if (this.ViewModel.Test == null || this.ViewModel.Test.Sites == null)
                return;

            ObservableCollection<CSite> sites = new ObservableCollection<CSite>();
            foreach (CSite site in this.ViewModel.Test.Sites)
            {
                AddSorted(sites, site);
            }
            this.ViewModel.Sites = sites;
        }

        /// <summary>
        /// Keeps positively numbered sites in ascending TabIndex order by binary search. Sites with
        /// TabIndex 0 or less are appended at the end.
        /// </summary>
        private void AddSorted(ObservableCollection<CSite> sites, CSite site)
        {
            if (sites == null || site == null)
                return;

            if (site.TabIndex <= 0)
            {
                sites.Add(site);
                return;
            }
            int index = 0;
            int iBottom = 0;
            int iTop = sites.Count - 1;
            while (iBottom <= iTop)
            {
                // For example, inserting 4 into [1,3,5]: the middle is 3, 4 is greater, so iBottom
                // becomes 2; the middle is then 5, 4 is less, so iTop becomes 1; the loop ends and
                // the site is inserted at index 2, giving [1,3,4,5].
                index = (iBottom + iTop) / 2;
                var nextSite = sites[index];
                // On an equal TabIndex the loop stops at the match, and the new site is inserted
                // before that existing site.
                if (site.TabIndex == nextSite.TabIndex)
                    break;
                else if (site.TabIndex < nextSite.TabIndex)
                    iTop = index - 1;
                else
                    iBottom = index + 1;
            }
            if (iBottom > iTop)
                index = iBottom;
            sites.Insert(index, site);
        }

        private void MoveSiteUp(ObservableCollection<CSite> sites, CSite site)
        {
        }

        /// <summary>
        /// Moves the last site to the front, a one-step rotation.
        /// </summary>
        private void btnTemp_Click(object sender, RoutedEventArgs e)
        {
            var sites = this.ViewModel.Sites;
            int last = sites.Count - 1;
            if (last >= 0)
            {
                var site = sites[last];
                sites.RemoveAt(last);
                sites.Insert(0, site);
            }
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            if (button != null)
            {
                // Each row's button carries its site in Tag. A Tag that is not a CSite clears the
                // selection.
                this.ViewModel.SelectedSite = button.Tag as CSite;
            }
        }

        private void btnUp_Click(object sender, RoutedEventArgs e)
        {
            var sites = this.ViewModel.Sites;
            var site = this.ViewModel.SelectedSite;
            int index = sites.IndexOf(site);
            // The first site is left where it is. btnDn and btnLast likewise leave the last site
            // in place.
            if (index >= 1)
            {
                sites.RemoveAt(index);
                sites.Insert(index - 1, site);
            }
        }

        private void btnDn_Click(object sender, RoutedEventArgs e)
        {
            var sites = this.ViewModel.Sites;
            var site = this.ViewModel.SelectedSite;
            int index = sites.IndexOf(site);
            if (index < sites.Count - 1)
            {
                sites.RemoveAt(index);
                sites.Insert(index + 1, site);
            }
        }

        private void btnFirst_Click(object sender, RoutedEventArgs e)
        {
            var sites = this.ViewModel.Sites;
            var site = this.ViewModel.SelectedSite;
            int index = sites.IndexOf(site);
            if (index >= 1)
            {
                sites.RemoveAt(index);
                sites.Insert(0, site);
                // After the move, the selection is set to whatever site now sits at the moved
                // site's old position, not to the moved site itself.
                this.SetSelectedSiteByIndex(index);
            }
        }

        private void btnLast_Click(object sender, RoutedEventArgs e)
        {
            var sites = this.ViewModel.Sites;
            var site = this.ViewModel.SelectedSite;
            int index = sites.IndexOf(site);
            if (index < sites.Count-1)
            {
                sites.RemoveAt(index);
                sites.Add(site);
                this.SetSelectedSiteByIndex(index);
            }
        }
    }
}
