/*
 * Holds the state behind the test configuration dialog for one CTest. The caller assigns Test and
 * IsGlobal; Init then sets the group visibilities, header and message, and ShowRefresh sorts the
 * test's sites into four expander lists and raises change notifications for every computed
 * checkbox. The acquire-mode, modality and hide-column checkboxes read and write flags on Test
 * directly, so those edits land on the test at once. Site edits are made on the listed CSite
 * objects, and Save copies them to their buddy sites unless the view is side by side, where the
 * lists already hold the test's own sites.
 */
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

using lorsadex.data.common;
using lorsadex.data.study;
using lorsadex.data.scope;
using lorsadex.data.scope.wave;
using lorsadex.data;

namespace lorsadex.dialogs
{
    public class dlgConfigTestVM : CNotifyPropertyChanged
    {
        /// <summary>
        /// Fills the sweep speed choices shown by the dialog; SweepSpeedList has a private setter,
        /// so this collection instance is the one the view binds to.
        /// </summary>
        public dlgConfigTestVM()
        {
            // Sweep Speed list
            SweepSpeedList = new System.Collections.ObjectModel.ObservableCollection<decimal>();
            SweepSpeedList.Add(1);
            SweepSpeedList.Add(2);
            SweepSpeedList.Add(5);
            SweepSpeedList.Add(10);
            // 12.5 is a double literal and needs the explicit cast to decimal.
            SweepSpeedList.Add((decimal)12.5);
            SweepSpeedList.Add(20);
            SweepSpeedList.Add(25);
            // This entry uses the m suffix instead, since a double literal does not convert
            // implicitly to decimal.
            SweepSpeedList.Add(33.333333333333333333333333333m);
            SweepSpeedList.Add(50);
            SweepSpeedList.Add(100);
        }

        /// <summary>
        /// Test must be assigned before this runs, because the visibility lines read Test without a
        /// null check. IsGlobal must also be set first, because it picks TestMsg. TestMsg is a
        /// plain auto-property that raises no change notification.
        /// </summary>
        public void Init()
        {
            // Test Config Groups
            ShowTestConfig = Test.IsCustomSequence ? Visibility.Collapsed : Visibility.Visible;
            ShowCustomSequenceConfig = Test.IsCustomSequence ? Visibility.Visible : Visibility.Collapsed;
            // A HeadersMax of zero or less hides the column header group.
            ShowTestColumnHeaders = (Test.HeadersMax <= 0) ? Visibility.Collapsed : Visibility.Visible;

            // Headers
            HeaderTestName = (Test == null) ? "" : Test.StudyName + " " + Test.TestName;

            // Messages
            if (IsGlobal)
                TestMsg = "These test settings will be applied to the next study.";
            else
                TestMsg = "These test settings will only be applied to the current study.\nUse 'Master Settings' from the main menu to make changes for all new studies.";
        }

        // Properties ------------------------------------------

        #region TestProperties

        // CTest Test
        public CTest Test
        {
            get { return test; }
            // Replacing Test does not by itself refresh the computed checkbox properties below;
            // ShowRefresh raises those notifications.
            set { SetProperty(ref test, value); }
        }
        private CTest test = null;

        // IsCustomSequence
        public bool IsCustomSequence
        {
            // False when no test is set; ShowTestSites uses it to choose between sorting sites by
            // test type and sorting them by acquire mode and modality.
            get { return ((Test != null) && Test.IsCustomSequence); }
        }

        // IsGlobal
        public bool IsGlobal
        { get; set; }

        // Test msg, MasterSettings instructions
        public string TestMsg
        { get; set; }
        #endregion

        #region TestConfigProperties
        /// <summary>
        /// Controls the visibility of the Group Box
        /// </summary>
        public Visibility ShowTestConfig
        {
            get { return showTestConfig; }
            set { SetProperty(ref showTestConfig, value); }
        }
        private Visibility showTestConfig = Visibility.Visible;

        /// <summary>
        /// Controls the visibility of the Group Box
        /// </summary>
        public Visibility ShowCustomSequenceConfig
        {
            get { return showCustomSequenceConfig; }
            set { SetProperty(ref showCustomSequenceConfig, value); }
        }
        private Visibility showCustomSequenceConfig = Visibility.Collapsed;

        /// <summary>
        /// Controls the visibility of the Group Box
        /// </summary>
        public Visibility ShowTestColumnHeaders
        {
            get { return showTestColumnHeaders; }
            set { SetProperty(ref showTestColumnHeaders, value); }
        }
        private Visibility showTestColumnHeaders = Visibility.Visible;
        #endregion

        #region Headers

        // Header - Test name
        public string HeaderTestName
        {
            get { return _HeaderTestName; }
            private set { SetProperty(ref _HeaderTestName, value); }
        }
        private string _HeaderTestName = "";
        #endregion Headers

        #region Sites - Expandable list properties

        // SitesV
        public ObservableCollection<CSite> SitesV
        {
            get { return _SitesV; }
            set { SetProperty(ref _SitesV, value); }
        }
        private ObservableCollection<CSite> _SitesV = null;

        // SitesD - DOPPLER
        public ObservableCollection<CSite> SitesD
        {
            get { return _SitesD; }
            set { SetProperty(ref _SitesD, value); }
        }
        private ObservableCollection<CSite> _SitesD = null;


        // SitesP - PRESSURE
        public ObservableCollection<CSite> SitesP
        {
            get { return _SitesP; }
            set { SetProperty(ref _SitesP, value); }
        }
        private ObservableCollection<CSite> _SitesP = null;

        // SitesO - OTHER
        public ObservableCollection<CSite> SitesO
        {
            get { return _SitesO; }
            set { SetProperty(ref _SitesO, value); }
        }
        private ObservableCollection<CSite> _SitesO = null;
        #endregion

        #region Sweep Speed and Acquire Mode

        // Sweep Speed
        // Lists for display purposes
        public ObservableCollection<decimal> SweepSpeedList
        {
            get { return _SweepSpeedList; }
            private set { SetProperty(ref _SweepSpeedList, value); }
        }
        private ObservableCollection<decimal> _SweepSpeedList = null;


        // AcquireMode
        public eAcquireMode AcquireModeAvailable
        {
            // Taken from CTest.CreateDefaultAcquireModeAvailable for the test's type, not from a
            // stored setting on the test; None when no test is set.
            get { return (Test == null) ? eAcquireMode.None : CTest.CreateDefaultAcquireModeAvailable(Test.TestType); }
        }
        /// <summary>
        /// A mode is offered only when it is available alongside at least one other mode. If the
        /// available set equals the checked flag alone, the result is false. E.g. with Text|Wave
        /// available, Text and Wave give true and Pressure gives false; with Wave alone available,
        /// Wave gives false, since there is nothing to choose between.
        /// </summary>
        private bool AcquireModeAvailableCheck(eAcquireMode check)
        { return (AcquireModeAvailable == check) ? false : ((AcquireModeAvailable & check) != eAcquireMode.None); }
        public bool AcquireModeAvailableText
        { get { return AcquireModeAvailableCheck(eAcquireMode.Text); } }
        public bool AcquireModeAvailableWave
        { get { return AcquireModeAvailableCheck(eAcquireMode.Wave); } }
        public bool AcquireModeAvailablePressure
        { get { return AcquireModeAvailableCheck(eAcquireMode.Pressure); } }
        public bool AcquireModeAvailableTemperature
        { get { return AcquireModeAvailableCheck(eAcquireMode.Temperature); } }

        /// <summary>
        /// Each preferred-mode setter sets or clears its single flag on Test.AcquireModePreferred
        /// and leaves the other flags as they were. With no test the assignment is ignored and no
        /// notification is raised.
        /// </summary>
        public bool AcquireModePreferredText
        {
            get { return ((Test != null) && ((Test.AcquireModePreferred & eAcquireMode.Text) > 0)); }
            set { if (Test != null)
            {
                    if (value)
                        Test.AcquireModePreferred |= eAcquireMode.Text;
                    else
                        Test.AcquireModePreferred &= ~eAcquireMode.Text;

                    // Notification names are literal strings and must match the property name
                    // exactly, or bound checkboxes will not update.
                    OnPropertyChanged("AcquireModePreferredText");
                }
            }
        }
        public bool AcquireModePreferredWave
        {
            get { return ((Test != null) && ((Test.AcquireModePreferred & eAcquireMode.Wave) > 0)); }
            set
            {
                if (Test != null)
                {
                    if (value)
                        Test.AcquireModePreferred |= eAcquireMode.Wave;
                    else
                        Test.AcquireModePreferred &= ~eAcquireMode.Wave;

                    OnPropertyChanged("AcquireModePreferredWave");
                }
            }
        }
        public bool AcquireModePreferredPressure
        {
            get { return ((Test != null) && ((Test.AcquireModePreferred & eAcquireMode.Pressure) > 0)); }
            set
            {
                if (Test != null)
                {
                    if (value)
                        Test.AcquireModePreferred |= eAcquireMode.Pressure;
                    else
                        Test.AcquireModePreferred &= ~eAcquireMode.Pressure;

                    OnPropertyChanged("AcquireModePreferredPressure");
                }
            }
        }
        public bool AcquireModePreferredTemperature
        {
            get { return ((Test != null) && ((Test.AcquireModePreferred & eAcquireMode.Temperature) > 0)); }
            set
            {
                if (Test != null)
                {
                    if (value)
                        Test.AcquireModePreferred |= eAcquireMode.Temperature;
                    else
                        Test.AcquireModePreferred &= ~eAcquireMode.Temperature;

                    OnPropertyChanged("AcquireModePreferredTemperature");
                }
            }
        }
        #region ModalityWave
        /// <summary>
        /// Read from Test each time; None when no test is set.
        /// </summary>
        public eModule ModalityAvailableWave
        {
            get { return (Test == null) ? eModule.None : Test.ModalityAvailableWave; }
        }
        /// <summary>
        /// Same rule as AcquireModeAvailableCheck: a modality that is the only one available
        /// returns false, so no choice is offered for it.
        /// </summary>
        private bool ModalityAvailableWaveCheck(eModule check)
        { return (ModalityAvailableWave == check) ? false : ((ModalityAvailableWave & check) != eModule.None); }
        public bool ModalityAvailableWaveDopplerHi
        { get { return ModalityAvailableWaveCheck(eModule.DOPPLER_HI); } }
        public bool ModalityAvailableWaveDopplerLo
        { get { return ModalityAvailableWaveCheck(eModule.DOPPLER_LO); } }
        public bool ModalityAvailableWavePpg
        { get { return ModalityAvailableWaveCheck(eModule.PPG_INFRARED); } }
        public bool ModalityAvailableWavePvr
        { get { return ModalityAvailableWaveCheck(eModule.PVR_INFRARED); } }

        /// <summary>
        /// These checkboxes toggle bits in Test.ModalityWave, the test-wide value; each CSite has
        /// its own ModalityWave, which SaveSites copies between buddy sites.
        /// </summary>
        public bool ModalityWaveDopplerHi
        {
            get { return ((Test != null) && ((Test.ModalityWave & eModule.DOPPLER_HI) > 0)); }
            set
            {
                if (Test != null)
                {
                    if (value)
                        Test.ModalityWave |= eModule.DOPPLER_HI_WAVE;
                    else
                        Test.ModalityWave &= ~eModule.DOPPLER_HI;

                    OnPropertyChanged("ModalityWaveDopplerHi");
                }
            }
        }
        public bool ModalityWaveDopplerLo
        {
            get { return ((Test != null) && ((Test.ModalityWave & eModule.DOPPLER_LO) > 0)); }
            set
            {
                if (Test != null)
                {
                    if (value)
                        Test.ModalityWave |= eModule.DOPPLER_LO;
                    else
                        Test.ModalityWave &= ~eModule.DOPPLER_LO;

                    OnPropertyChanged("ModalityWaveDopplerLo");
                }
            }
        }
        public bool ModalityWavePpg
        {
            get { return ((Test != null) && ((Test.ModalityWave & eModule.PPG_INFRARED) > 0)); }
            set
            {
                if (Test != null)
                {
                    if (value)
                        Test.ModalityWave |= eModule.PPG_INFRARED;
                    else
                        Test.ModalityWave &= ~eModule.PPG_INFRARED;

                    OnPropertyChanged("ModalityWavePpg");
                }
            }
        }
        public bool ModalityWavePvr
        {
            get { return ((Test != null) && ((Test.ModalityWave & eModule.PVR_INFRARED) > 0)); }
            set
            {
                if (Test != null)
                {
                    if (value)
                        Test.ModalityWave |= eModule.PVR_INFRARED;
                    else
                        Test.ModalityWave &= ~eModule.PVR_INFRARED;

                    OnPropertyChanged("ModalityWavePvr");
                }
            }
        }
        #endregion
        #region ModalityPressure
        /// <summary>
        /// Mirrors the wave modality group for Test.ModalityPressure, with the same single-choice
        /// rule; this group offers no PVR choice.
        /// </summary>
        public eModule ModalityAvailablePressure
        {
            get { return (Test == null) ? eModule.None : Test.ModalityAvailablePressure; }
        }
        private bool ModalityAvailablePressureCheck(eModule check)
        { return (ModalityAvailablePressure == check) ? false : ((ModalityAvailablePressure & check) != eModule.None); }
        public bool ModalityAvailablePressureDopplerHi
        { get { return ModalityAvailablePressureCheck(eModule.DOPPLER_HI); } }
        public bool ModalityAvailablePressureDopplerLo
        { get { return ModalityAvailablePressureCheck(eModule.DOPPLER_LO); } }
        public bool ModalityAvailablePressurePpg
        { get { return ModalityAvailablePressureCheck(eModule.PPG_INFRARED); } }

        public bool ModalityPressureDopplerHi
        {
            get { return ((Test != null) && ((Test.ModalityPressure & eModule.DOPPLER_HI) > 0)); }
            set
            {
                if (Test != null)
                {
                    if (value)
                        Test.ModalityPressure |= eModule.DOPPLER_HI;
                    else
                        Test.ModalityPressure &= ~eModule.DOPPLER_HI;

                    OnPropertyChanged("ModalityPressureDopplerHi");
                }
            }
        }
        public bool ModalityPressureDopplerLo
        {
            get { return ((Test != null) && ((Test.ModalityPressure & eModule.DOPPLER_LO) > 0)); }
            set
            {
                if (Test != null)
                {
                    if (value)
                        Test.ModalityPressure |= eModule.DOPPLER_LO;
                    else
                        Test.ModalityPressure &= ~eModule.DOPPLER_LO;

                    OnPropertyChanged("ModalityPressureDopplerLo");
                }
            }
        }
        public bool ModalityPressurePpg
        {
            get { return ((Test != null) && ((Test.ModalityPressure & eModule.PPG_INFRARED) > 0)); }
            set
            {
                if (Test != null)
                {
                    if (value)
                        Test.ModalityPressure |= eModule.PPG_INFRARED;
                    else
                        Test.ModalityPressure &= ~eModule.PPG_INFRARED;

                    OnPropertyChanged("ModalityPressurePpg");
                }
            }
        }
        #endregion

        #region ViewType
        // HideResting
        public bool HideRestingAvailable
        {
            // Offered only when the default view type for the test's type is Resting_Stressed.
            get { return (Test != null) && (CTest.CreateDefaultTestViewType(Test.TestType) == eTestViewType.Resting_Stressed); }
        }
        public bool HideResting
        {
            // Whether the column is hidden is decided by CTest.IsColumnHidden for the mask 1;
            // false with no test.
            get { return ((Test != null) && (Test.IsColumnHidden(1ul))); }
            set
            {
                if (Test == null)
                    return;
                // The hidden state is read before and after ColumnHide or ColumnShow, and a
                // notification is raised only if it changed. For example, hiding an already hidden
                // column raises nothing.
                bool oldValue = HideResting;
                if (value)
                    Test.ColumnHide(1ul);
                else
                    Test.ColumnShow(1ul);
                if (oldValue != HideResting)
                    OnPropertyChanged("HideResting");
            }
        }
        // HidePost
        public bool HidePostAvailable
        {
            get
            {
                bool result = false;
                if (Test != null)
                {
                    // The test type's default view is consulted, not Test.TestViewType, so
                    // availability follows the type even if the test's own view type differs.
                    eTestViewType defaultView = CTest.CreateDefaultTestViewType(Test.TestType);
                    // CAROTID OR PERIPHERAL WITH POST AVAILABLE
                    if ((defaultView == eTestViewType.Carotid_Stressed_Post) || (defaultView == eTestViewType.Peripheral_Stressed_Post))
                        result = true;
                }
                return result;
            }
        }
        public bool HidePost
        {
            // Works like HideResting, including the before-and-after comparison, but passes this
            // wider mask to CTest's column methods instead of 1.
            get { return ((Test != null) && (Test.IsColumnHidden(0xFFFFFFFFFFFFFFFCul))); }
            set
            {
                if (Test == null)
                    return;
                bool oldValue = HidePost;
                if (value)
                    Test.ColumnHide(0xFFFFFFFFFFFFFFFCul);
                else
                    Test.ColumnShow(0xFFFFFFFFFFFFFFFCul);
                if (oldValue != HidePost)
                    OnPropertyChanged("HidePost");
            }
        }
        #endregion
        #endregion

        // Methods ------------------------------------------

        public void Save()
        {
            // The lists are built by ShowRefresh; any list still null is skipped by SaveSites, so
            // calling Save before ShowRefresh changes nothing.
            SaveSites(SitesV);
            SaveSites(SitesD);
            SaveSites(SitesP);
            SaveSites(SitesO);
        }
        /// <summary>
        /// Writes the checkbox state of the listed sites back onto Test.Sites. It returns without
        /// writing if there is no test, the test has no sites, the list is null, or the view is
        /// side by side.
        /// </summary>
        private void SaveSites(ObservableCollection<CSite> Sites)
        {
            if (Test == null)
                return;
            if (Test.Sites == null)
                return;

            if (Sites == null)
                return;

            // Stressed- Side By Side
            // The lists hold the actual test sites, nothing to copy
            if (Test.TestViewType == eTestViewType.Carotid_Stressed_BySide)
                return;

            // Copy the checkboxes to the test sites
            foreach (CSite expTestSite in Sites)
            {
                // Null entries in a list are skipped.
                if (expTestSite == null)
                    continue;

                // Every test site that IsBuddy matches against the listed representative receives
                // its Hide, ModalityWave and ModalityPressure, so one edit reaches the whole buddy
                // group. E.g. with sites A, A2 and B, where A2 is a buddy of A, the lists show A
                // and B, and an edit on A is copied to A2 as well. The scan is quadratic in the
                // number of sites.
                foreach (CSite testSite in Test.Sites)
                {
                    if (expTestSite.IsBuddy(testSite))
                    {
                        testSite.Hide = expTestSite.Hide;
                        testSite.ModalityWave = expTestSite.ModalityWave;
                        testSite.ModalityPressure = expTestSite.ModalityPressure;
                    }
                }
            }
        }

        /// <summary>
        /// Call after Test is set: rebuilds the four site lists from the current test, then raises
        /// change notifications so bound controls re-read every computed property.
        /// </summary>
        internal void ShowRefresh()
        {
            ShowTestSites(Test);
            ShowSweepSpeed();
            ShowAcquireMode();
        }

        // Sites
        private void ShowTestSites(CTest configTest)
        {
            // With no test the four lists keep whatever they held before.
            if (configTest == null)
                return;

            // MAKE UP THE LIST
            List<CSite> testSites;
            // STRESSED - SIDE BY SIDE - Must use actual test sites
            if (configTest.TestViewType == eTestViewType.Carotid_Stressed_BySide)
                testSites = configTest.Sites;
            // NON-SIDE BY SIDE   
            else
            { // ADD SITE IF FIRST BUDDY
                // Keeps only the first site of each buddy group, in Test.Sites order: a site is
                // added only if no site already kept is its buddy. E.g. A, A2, B with A2 a buddy
                // of A gives A, B. The side-by-side branch instead uses configTest.Sites itself,
                // so the lists then hold the test's own site objects.
                testSites = new List<CSite>();
                foreach (CSite site in configTest.Sites)
                {
                    bool add = true;
                    foreach (CSite showSite in testSites)
                    {
                        if (site.IsBuddy(showSite))
                        {
                            add = false;
                            break;
                        }
                    }
                    if (add)
                        testSites.Add(site);
                }
            }

            // RESET EXPANDER LISTS, ADDING SITES AS NEEDED
            ObservableCollection<CSite> SitesV = new ObservableCollection<CSite>();
            // These locals shadow the properties of the same names; the lists are filled
            // completely before being assigned to the properties at the end.
            ObservableCollection<CSite> SitesD = new ObservableCollection<CSite>();
            ObservableCollection<CSite> SitesP = new ObservableCollection<CSite>();
            ObservableCollection<CSite> SitesO = new ObservableCollection<CSite>();


            foreach (CSite testSite in testSites)
            {
                // Custom sequence
                if (IsCustomSequence)
                {
                    // Custom sequences are sorted by each site's own test type: D types go to
                    // SitesD, P types to SitesP, and V types plus any other type to SitesV.
                    // Nothing goes to SitesO in this mode.
                    switch (testSite.TestType)
                    {
                        case eTestType.CEREBRAL_TCD_D:
                        case eTestType.CEREBRAL_TEN_D:
                            SitesD.Add(testSite);
                            break;

                        case eTestType.CEREBRAL_TCD_P:
                        case eTestType.CEREBRAL_TEN_P:
                            SitesP.Add(testSite);
                            break;

                        case eTestType.CEREBRAL_TCD_V:
                        case eTestType.CEREBRAL_TEN_V:
                        default:
                            SitesV.Add(testSite);
                            break;
                    }
                    continue;
                }

                // PRESSURE
                // Preferred mode is pressure
                if (configTest.SiteAcquireModePreferred(testSite) == eAcquireMode.Pressure)
                {
                    // Pressure preference is tested first, so a pressure-preferred site that also
                    // has a Doppler wave goes to SitesP, not SitesD.
                    SitesP.Add(testSite);
                    continue;
                }

                // DOPPLER WAVE
                // Has Wave
                eModule mod = configTest.GetModalityWave(testSite);
                // Either Doppler bit, high or low, is enough to list the site under Doppler.
                if ((mod & (eModule.DOPPLER_HI | eModule.DOPPLER_LO)) != eModule.None)
                {
                    SitesD.Add(testSite);
                    continue;
                }

                // OTHER WAVE PHYSIO
                // Has PVR or PPG wave
                if ((mod & (eModule.PPG_INFRARED | eModule.PVR_INFRARED)) != eModule.None)
                {
                    // Reached only by sites without a Doppler bit; a site with both Doppler and
                    // PPG stays in SitesD.
                    SitesV.Add(testSite);
                    continue;
                }

                // Sites with no pressure preference and no Doppler, PPG or PVR wave modality land
                // here.
                SitesO.Add(testSite);
            }

            // REFRESH THE UI
            this.SitesV = SitesV;
            // Each property receives a new collection, so the view's lists are replaced as a whole
            // on every refresh rather than edited in place.
            this.SitesD = SitesD;
            this.SitesP = SitesP;
            this.SitesO = SitesO;
        }

        // Sweep Speed 
        // Hijack this to just notify that its all dirty
        private void ShowSweepSpeed()
        { OnPropertyChanged("SweepSpeed"); }

        /// <summary>
        /// These properties have no backing fields and are computed from Test on each read, so
        /// bound controls re-read them only when a notification is raised. A new computed checkbox
        /// property needs its name added here.
        /// </summary>
        private void ShowAcquireMode()
        {
            // AcquireModeAvailable
            OnPropertyChanged("AcquireModeAvailableText");
            OnPropertyChanged("AcquireModeAvailableWave");
            OnPropertyChanged("AcquireModeAvailablePressure");
            OnPropertyChanged("AcquireModeAvailableTemperature");

            // AcquireModePreferred
            OnPropertyChanged("AcquireModePreferredText");
            OnPropertyChanged("AcquireModePreferredWave");
            OnPropertyChanged("AcquireModePreferredPressure");
            OnPropertyChanged("AcquireModePreferredTemperature");

            // ModalityWave
            OnPropertyChanged("ModalityAvailableWaveDopplerHi");
            OnPropertyChanged("ModalityAvailableWaveDopplerLo");
            OnPropertyChanged("ModalityAvailableWavePpg");
            OnPropertyChanged("ModalityAvailableWavePvr");
            OnPropertyChanged("ModalityWaveDopplerHi");
            OnPropertyChanged("ModalityWaveDopplerLo");
            OnPropertyChanged("ModalityWavePpg");
            OnPropertyChanged("ModalityWavePvr");

            // ModalityPressure
            OnPropertyChanged("ModalityAvailablePressureDopplerHi");
            OnPropertyChanged("ModalityAvailablePressureDopplerLo");
            OnPropertyChanged("ModalityAvailablePressurePpg");
            OnPropertyChanged("ModalityPressureDopplerHi");
            OnPropertyChanged("ModalityPressureDopplerLo");
            OnPropertyChanged("ModalityPressurePpg");

            // ViewType
            OnPropertyChanged("HideRestingAvailable");
            // HideResting and HidePost are raised here as well, since a new Test can change their
            // column state without their setters running.
            OnPropertyChanged("HideResting");
            OnPropertyChanged("HidePostAvailable");
            OnPropertyChanged("HidePost");
        }
    }
}
