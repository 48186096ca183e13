/*
 * Holds the state that the site tab order dialog binds to: the test, its sites in display order,
 * the selected site and index, and a header text. The header is set only by Init, and every setter
 * goes through SetProperty.
 */
using lorsadex.data.common;
using lorsadex.data.study;
using System.Collections.ObjectModel;

namespace lorsadex.dialogs
{
    public class dlgSiteTabOrderVM : CNotifyPropertyChanged
    {
        private string _HeaderTestName;
        /// <summary>
        /// Must run after Test is set. A null test gives an empty header; otherwise the header is
        /// the study name and test name joined by a space.
        /// </summary>
        public void Init()
        {
            this.HeaderTestName = this.Test == null ? "" : string.Format("{0} {1}", this.Test.StudyName, this.Test.TestName);
        }

        public string HeaderTestName 
        { 
            get { return this._HeaderTestName; }
            private set { SetProperty(ref _HeaderTestName, value); }
        }

        private CTest test;
        public CTest Test
        {
            get { return this.test; }
            set { SetProperty(ref test, value); }
        }

        /// <summary>
        /// The dialog reorders this collection in place, and its final order is what SaveTabOrder
        /// numbers.
        /// </summary>
        private ObservableCollection<CSite> sites;
        public ObservableCollection<CSite> Sites
        {
            get { return this.sites; }
            set { SetProperty(ref sites, value); }
        }

        private int sitesIndex;
        public int SitesIndex
        {
            get { return this.sitesIndex; }
            set { SetProperty(ref sitesIndex, value); }
        }

        private CSite selectedSite;
        public CSite SelectedSite
        {
            get { return this.selectedSite; }
            set { SetProperty(ref selectedSite, value); }
        }


    }
}
