/*
 * A view model for a single text cell holds the study, test, site and control locator. It exposes
 * ValueText, which reads and writes the text at the locator's data index in that test's site data.
 * ValueText has no backing field and is computed on every read. The write path calls GetSiteData
 * with an extra true argument; the read path calls it without one. RefreshData raises ValueText's
 * change notification so bindings re-read it.
 */
using lorsadex.data.study;
using lorsadex.data.common;
using lorsadex.data.scope.wave;

namespace lorsadex.controls
{
    public class ctlTestTextVM : CNotifyPropertyChanged, ITestControlsVM
    {
        public ctlTestTextVM()
        {
        }

        CStudy  _Study;
        public CStudy Study
        {
            get { return _Study; }
            set { SetProperty(ref _Study, value, nameof(Study)); }
        }

        CTest _Test;
        public CTest Test
        {
            get => _Test;
            set => SetProperty(ref _Test, value, nameof(Test));
        }

        CSite _Site;
        public CSite Site
        {
            get => _Site;
            set => SetProperty(ref _Site, value, nameof(Site));
        }

        CTestCtlRoot _TestCtlRoot;
        public CTestCtlRoot TestCtlRoot
        {
            get => _TestCtlRoot;
            set => SetProperty(ref _TestCtlRoot, value, nameof(TestCtlRoot));
        }

        bool _HasData;
        public bool HasData
        {
            get => _HasData;
            set => SetProperty(ref _HasData, value, nameof(HasData));
        }

        /// <summary>
        /// ValueText
        /// </summary>
        public string ValueText
        {
            get
            {
                // Before SetData assigns TestCtlRoot, the getter returns an empty string. The
                // getter relies on Test and Study, which SetData assigns before TestCtlRoot.
                if (TestCtlRoot != null)
                {
                    CSiteData siteData = Test.GetSiteData(Study, TestCtlRoot.Site);
                    if (siteData != null)
                        return siteData.GetText(TestCtlRoot.DataIndex);

                }
                return string.Empty;
            }
            set
            {
                // Comparing against the current text means that entering "12" over an existing
                // "12" neither saves nor raises a notification.
                if (!object.Equals(ValueText, value))
                {
                    if (TestCtlRoot != null)
                    {
                        // Unlike the getter, this call passes true as the extra argument to
                        // GetSiteData.
                        CSiteData siteData = Test.GetSiteData(Study, TestCtlRoot.Site, true);
                        if (siteData != null)
                            siteData.SaveText(value, TestCtlRoot.DataIndex);

                    }
                    // The notification is raised even when TestCtlRoot is null and nothing was
                    // stored, so the binding re-reads and shows an empty string.
                    OnPropertyChanged(nameof(ValueText));
                }
            }
        }

        /// <summary>
        /// RefreshData
        /// </summary>
        public void RefreshData()
        {
            // Because ValueText is computed, this notification is the only way bindings learn that
            // the underlying site data changed.
            OnPropertyChanged(nameof(ValueText));
        }
    }
}
