/*
 * Builds a test-entry grid at runtime and ties it to the scope window. AddSiteRows is the entry
 * point. It clears and recreates one grid, or two for ZnRL, inside ctlTestMaster, then adds header
 * rows and columns for the test's view type and one row of site controls per site. Header builders
 * set Row, headerCount and the two GridUnitType fields before the site builders read them, so
 * headers must be built first. Each data control reports focus through ctl_GotFocus, which records
 * CtlWithFocus. UpdateCtlWithFocus then sets the scope's acquire mode, modality, channels and
 * waves from that control and its dual-channel buddy. Save, Delete and CheckCopyResting move waves
 * between the scope, the site data and a resting test, and refresh the controls afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using lorsadex.data;
using lorsadex.data.scope.wave;
using lorsadex.data.study;
using lorsadex.dialogs;
using lorsadex.scope;
using lorsadex.scope.controls;

/*
  Row Definitions grow down (sufficient height)
  Column Definitions grow thru (sufficient length)
*/
namespace lorsadex.controls
{
    /// <summary>
    ///   Interaction logic for ctlTestZ.xaml
    /// </summary>
    public partial class ctlTestZ : UserControl, ICtlTest
    {
        /// <summary>
        /// One Grid per column of ctlTestMaster, in column order. Index 0 is the only grid, or the
        /// "Right" grid in ZnRL. Index 1 exists only in ZnRL and holds the "Left" sites.
        /// </summary>
        private List<Grid> ctlTests = new(2);
        /// <summary>
        /// Parallel to ctlTests by index. It only grows, so after switching from two grids to one,
        /// the extra helper stays initialised with null.
        /// </summary>
        private List<CGridHelper> GridHelper = new(2);
        /// <summary>
        /// Counts UpdateCtlWithFocus calls so UserControl_Loaded can tell whether SetFocus already
        /// refreshed the scope through a GotFocus event.
        /// </summary>
        private int UpdateCtlWithFocusCalledCount = 0;

        /// <summary>
        /// Set by the header builders and read when site rows are added. It is Star by default and
        /// becomes Auto when there are more than five number headers or the view is T1Sn.
        /// </summary>
        private GridUnitType RowGridUnitType;
        /// <summary>
        /// Width unit for data columns when the test acquires waves. Otherwise ColumnDefinitionData
        /// uses Auto regardless of this value.
        /// </summary>
        private GridUnitType ColGridUnitType;
        /// <summary>
        /// Number of Headers1 entries recorded by AddHeadersZn. AddSiteColTn uses it as the number
        /// of data columns. It stays 0 for Z1 and T1Sn.
        /// </summary>
        private int headerCount = 0;

        /// <summary>
        /// The control that most recently raised GotFocus through the handlers wired in
        /// AddSiteControlInput. It may be a non-test element inside a site control.
        /// </summary>
        private Control? ctlWithFocus = null;
        /// <summary>
        /// Partner of the focused control shown on the second scope channel. It is set only while
        /// the scope has two channels, and cleared at the start of each UpdateCtlWithFocus.
        /// </summary>
        private CTestCtlRoot? CtlWithFocusBuddy = null;

        public ctlTestZ()
        {
            InitializeComponent();
            // Bindings with no explicit source resolve against this control's own properties, such
            // as Test.
            DataContext = this;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // If the control to focus already has focus, or nothing is focusable, no GotFocus
            // fires. The counter then stays 0 and the scope is updated directly so it still
            // matches the grid.
            UpdateCtlWithFocusCalledCount = 0;
            SetFocus();
            if (UpdateCtlWithFocusCalledCount == 0)
                UpdateCtlWithFocus();
        }

        /// <summary>
        /// Taken from the global on every access, so it may be null. Most callers below use it
        /// without a null check; only SetMPI guards against null.
        /// </summary>
        public ctlScopeWindow? ScopeWindow => CGlobalsLORSADEX.ScopeWindow;

        public CStudy? Study
        {
            get;
            private set;
        }

        public CTest? Test
        {
            get;
            private set;
        }

        /// <summary>
        /// Unknown until AddSiteRows supplies a test. With Unknown, ResetSiteRows builds one grid
        /// and no site rows are added.
        /// </summary>
        public eTestViewType TestViewType => (Test == null) ? eTestViewType.Unknown : Test.TestViewType;

        /// <summary>
        /// The test's preferred mode decides, through ColumnDefinitionData, whether data columns
        /// stretch (Wave) or size to content.
        /// </summary>
        public eAcquireMode AcquireMode => (Test == null) ? eAcquireMode.Unknown : Test.AcquireModePreferred;

        /// <summary>
        /// The site's own mode wins when it is set. Otherwise the default mode for the site's test
        /// type is used, falling back to this test's type. Example: a site with AcquireMode Unknown
        /// and TestType Unknown in a test of type X returns CreateDefaultAcquireModeAvailable(X). A
        /// null site always returns Unknown, which newTestControl turns into a text control.
        /// </summary>
        private eAcquireMode AcquireModeSiteAvailable(CSite? Site)
        {
            if ((Site != null) && (Site.AcquireMode != eAcquireMode.Unknown))
                return Site.AcquireMode;

            eTestType TestType = (Site == null) ? eTestType.Unknown : Site.TestType;
            if ((TestType == eTestType.Unknown) && (Test != null))
                TestType = Test.TestType;

            return (Site == null) ? eAcquireMode.Unknown : CTest.CreateDefaultAcquireModeAvailable(TestType);
        }

        /// <summary>
        /// The test decides the per-site preference; used only to pick Star or Auto row heights.
        /// </summary>
        private eAcquireMode AcquireModeSitePreferred(CSite? Site)
        {
            return (Test == null) ? eAcquireMode.Unknown : Test.SiteAcquireModePreferred(Site);
        }

        /// <summary>
        /// The mode reported by the built control itself. This, not the site's mode, selects which
        /// waves are read, saved or deleted for it.
        /// </summary>
        private eAcquireMode AcquireModeControl(FrameworkElement control)
        {
            return ((control is ITestControls tocl) ? tocl.AcquireModeSupported : eAcquireMode.Unknown);
        }

        #region AddSiteRows
        /// <summary>
        /// Focus tracking is cleared first because the controls it points to are about to be
        /// removed. Each new grid gets a Star column in ctlTestMaster, so two grids share the width
        /// equally. Every helper is first detached with null, then the ones with a matching grid
        /// are bound to it.
        /// </summary>
        private void ResetSiteRows()
        {
            CtlWithFocus = null;
            CtlWithFocusBuddy = null;
            ctlTests.Clear();
            ctlTestMaster.Children.Clear();
            ctlTestMaster.RowDefinitions.Clear();
            ctlTestMaster.ColumnDefinitions.Clear();
            AddCtlTest("ctlTestA", 0);
            if (TestViewType == eTestViewType.ZnRL)
                AddCtlTest("ctlTestB", 1);

            foreach (CGridHelper gridHelper in GridHelper)
                gridHelper.InitGrid(null);

            for (int ig = 0; ig < ctlTests.Count(); ig++)
            {
                if (ig >= GridHelper.Count)
                    GridHelper.Add(new CGridHelper());

                GridHelper[ig].InitGrid(ctlTests[ig]);
            }
        }

        /// <summary>
        /// The caller passes col equal to the number of grids already added, so the new column
        /// definition and the grid's column index stay aligned.
        /// </summary>
        private void AddCtlTest(string Name, int col)
        {
            Grid ctlTest = new();
            ctlTest.Name = Name;
            ColumnDefinitionX(ctlTestMaster, GridUnitType.Star);
            ctlTestMaster.Children.Add(ctlTest);
            Grid.SetColumn(ctlTest, col);
            ctlTests.Add(ctlTest);
        }

        /// <summary>
        /// Next free row index while building. Header builders reset it to the first site row (1 or
        /// 2). AddSiteRowT1 and AddSiteRowT1Sn add row definitions until it passes the row they
        /// fill, keeping it equal to the row definition count.
        /// </summary>
        public int Row { get; set; }

        /// <summary>
        /// Study and Test are assigned before ResetSiteRows because that method reads TestViewType.
        /// The control stays collapsed during the rebuild, and its previous visibility is restored
        /// on both exits, including the early one for a null test.
        /// </summary>
        public void AddSiteRows(CStudy? Study, CTest? Test)
        {
            var prevVisibility = Visibility;
            this.Visibility = Visibility.Collapsed;

            this.Study = Study;
            this.Test = Test;
            ResetSiteRows();
            if (Test == null)
            {
                this.Visibility = prevVisibility;
                return;
            }

            // ensure all columns have a header
            if (Test.HeadersMax > 0)
            {
                // Auto headers start at i = 1 and custom headers at i = 0. The target index j adds
                // idxStart again, so auto values land from index 2 and custom values from index 0.
                // If Headers1 is longer than HeadersMax + 1, the loop extends to cover it.
                int idxStart = Test.HeadersUseCustom1 ? 0 : 1;
                int max = Test.HeadersMax;
                if (Test.Headers1.Count > (max + 1))
                    max = Test.Headers1.Count - 1;

                for (int i = idxStart; i < max; i++)
                {
                    string? value = null;
                    if (Test.HeadersUseCustom1)
                    {
                        // A missing or too-short custom list leaves value null, so that header
                        // slot is written as null.
                        if (Test.HeadersCustom1 != null)
                            if (i < Test.HeadersCustom1.Count)
                                value = Test.HeadersCustom1[i];
                    }
                    else
                    {
                        // Example: with HeadersAutoIncrement 5, i = 1, 2, 3 produce "5", "10",
                        // "15".
                        value = (i * Test.HeadersAutoIncrement).ToString();
                    }
                    int j = i + idxStart;
                    // When Headers1 has no slot j, the value is appended at the end of the list
                    // rather than placed at index j.
                    if (Test.Headers1.Count > j)
                        Test.Headers1[j] = value;
                    else
                        Test.Headers1.Add(value);
                }
            }

            // Must come before the site builders: it sets Row, headerCount, RowGridUnitType and
            // ColGridUnitType, which they read.
            AddHeaders();

            if (Test.Sites != null)
            {
                // View types outside these four get headers but no site rows.
                switch (TestViewType)
                {
                    case eTestViewType.Z1:
                        AddSiteRowsZ1();
                        break;
                    case eTestViewType.ZN:
                        AddSiteRowsZn();
                        break;
                    case eTestViewType.ZnRL:
                        AddSiteRowsZnRL();
                        break;
                    case eTestViewType.T1Sn:
                        AddSiteRowsT1Sn();
                        break;
                }
            }
            this.Visibility = prevVisibility;
        }

        /// <summary>
        /// Sites with the IsRight attribute fill the band that starts at column 0 (label at 1,
        /// control at 2). All other sites fill the band at column 5 (label at 6, control at 7),
        /// matching AddHeadersZ1. Each band has its own row counter starting at Row, so both lists
        /// begin on the same row.
        /// </summary>
        private void AddSiteRowsZ1()
        {
            List<CSite> Sites = Test!.Sites!;
            Grid ctlTest = (ctlTests.Count > 0) ? ctlTests[0] : null; ;
            int rowLeft = Row;
            int rowRight = Row;

            for (int i = 0; i < Sites.Count; i++)
            {
                CSite Site = Sites[i];
                if (Site.Region.IsAttribute(eRegionAttribute.IsRight))
                    AddSiteRowT1(ctlTest, Site, rowLeft++, 0);
                else
                    AddSiteRowT1(ctlTest, Site, rowRight++, 5);
            }
            // With one grid, buddies are searched within the same grid.
            FindBuddyControls(ctlTest);
        }

        /// <summary>
        /// One row per site, starting at Row. The region label goes in column 1 here, and
        /// AddSiteColTn then fills data columns 2 onward, one per header counted by AddHeadersZn.
        /// </summary>
        private void AddSiteRowsZn()
        {
            List<CSite> Sites = Test!.Sites!;
            Grid ctlTest = (ctlTests.Count > 0) ? ctlTests[0] : null;

            // add rows of widgets
            for (int i = 0; i < Sites.Count; i++)
                AddSiteRowTn(ctlTest, Sites[i], Row + i);

            // add columns below widgets
            AddSiteColTn(ctlTest, Sites, Row, headerCount);
            FindBuddyControls(ctlTest);
        }

        /// <summary>
        /// Grid 0 gets only IsRight sites and grid 1 only IsLeft sites; a site with neither
        /// attribute appears in neither grid. Buddies are then looked up across the two grids.
        /// </summary>
        private void AddSiteRowsZnRL()
        {
            Grid RightCtl = (ctlTests.Count > 0) ? ctlTests[0] : null;
            Grid LeftCtl = (ctlTests.Count > 1) ? ctlTests[1] : null;
            AddSiteRowsZnRL(RightCtl, eRegionAttribute.IsRight);
            AddSiteRowsZnRL(LeftCtl, eRegionAttribute.IsLeft);
            FindBuddyControls(RightCtl, LeftCtl);
        }

        /// <summary>
        /// j counts only the matching sites, so each side's rows are contiguous even when sides
        /// alternate in Test.Sites. Rows are always Star here, and the region label carries no side
        /// prefix.
        /// </summary>
        private void AddSiteRowsZnRL(Grid ctlTest, eRegionAttribute side)
        {
            List<CSite> Sites = Test!.Sites!;
            List<CSite> SitesSub = new();

            // add rows of widgets
            int j = 0;
            for (int i = 0; i < Sites.Count; i++)
            {
                if (Sites[i].Region.IsAttribute(side))
                {
                    SitesSub.Add(Sites[i]);
                    AddSiteRowZn(ctlTest, Sites[i], Row + j, GridUnitType.Star, false);
                    j++;
                }
            }

            // add columns below widgets
            AddSiteColTn(ctlTest, SitesSub, Row, headerCount);
        }

        /// <summary>
        /// With N = Headers1.Count, IsRight sites use band start 0 and all others use 4 + N.
        /// AddSiteRowT1Sn adds one, so the region labels land in columns 1 and 5 + N, the same
        /// columns AddHeadersT1Sn uses for "Right" and "Left".
        /// </summary>
        private void AddSiteRowsT1Sn()
        {
            List<CSite> Sites = Test!.Sites!;
            Grid ctlTest = (ctlTests.Count > 0) ? ctlTests[0] : null; ;
            int rowLeft = Row;
            int rowRight = Row;

            for (int i = 0; i < Sites.Count; i++)
            {
                CSite Site = Sites[i];
                if (Site.Region.IsAttribute(eRegionAttribute.IsRight))
                    AddSiteRowT1Sn(ctlTest, Site, rowLeft++, 0);
                else
                    AddSiteRowT1Sn(ctlTest, Site, rowRight++, 4 + Test.Headers1.Count);
            }
        }

        /// <summary>
        /// For each direct child, the CTestCtlRoot is taken from the Tag of a focusable Control, or
        /// from the first Control inside a Panel if that Control is focusable. Pairs are linked in
        /// both directions. A root already paired, including one matched earlier in this loop, is
        /// skipped.
        /// </summary>
        private void FindBuddyControls(Grid ctlTest, Grid? ctlTestMirror = null)
        {
            if (ctlTestMirror == null)
                ctlTestMirror = ctlTest;    // so finds within our own tree

            foreach (var child in ctlTest.Children)
            {
                CTestCtlRoot? TestCtlRoot = null;
                if (child is Control ctl)
                {
                    if (ctl.Focusable)  // focus only targets
                        TestCtlRoot = ctl.Tag as CTestCtlRoot;
                }
                else
                {
                    if (child is Panel panel)
                    {
                        foreach (var c in panel.Children)
                        {
                            if (c is Control pctl)
                            {
                                // will always want to start buddies at first -- left or right
                                if (!pctl.Focusable)
                                    break;

                                TestCtlRoot = pctl.Tag as CTestCtlRoot;
                                break;
                            }
                        }
                    }
                }

                if ((TestCtlRoot != null) && (TestCtlRoot.DualChannelBuddy == null))
                {
                    TestCtlRoot.DualChannelBuddy = FindBuddyControl(ctlTestMirror, TestCtlRoot);
                    if (TestCtlRoot.DualChannelBuddy != null)
                        TestCtlRoot.DualChannelBuddy.DualChannelBuddy = TestCtlRoot;
                }
            }
        }

        /// <summary>
        /// Uses the same Tag extraction as FindBuddyControls. Returns the first root in the grid
        /// that has the same DataIndex and whose site IsBuddy reports as a partner, or null if none
        /// does.
        /// </summary>
        private CTestCtlRoot? FindBuddyControl(Grid ctlTest, CTestCtlRoot TestCtlRoot)
        {
            foreach (var child in ctlTest.Children)
            {
                CTestCtlRoot? TestCtlRootMirror = null;
                if (child is Control ctl)
                {
                    if (ctl.Focusable)  // focus only targets
                        TestCtlRootMirror = ctl.Tag as CTestCtlRoot;
                }
                else
                {
                    if (child is Panel panel)
                    {
                        foreach (var c in panel.Children)
                        {
                            if (c is Control pctl)
                            {
                                // will always want to start buddies at first -- left or right
                                if (!pctl.Focusable)
                                    break;
                                TestCtlRootMirror = pctl.Tag as CTestCtlRoot;
                                break;
                            }
                        }
                    }
                }

                if ((TestCtlRootMirror != null) && (TestCtlRoot.DataIndex == TestCtlRootMirror.DataIndex))
                {
                    if (TestCtlRoot.Site.IsBuddy(TestCtlRootMirror.Site))
                        return TestCtlRootMirror;
                }
            }

            return null;
        }

        /// <summary>
        /// Row is reset to 0 before each grid's builder. The builders also set the shared unit
        /// types and headerCount, so the values left by the last grid are the ones the site
        /// builders see. i is the grid index, passed on as the right/left index for bound column
        /// widths.
        /// </summary>
        private void AddHeaders()
        {
            RowGridUnitType = GridUnitType.Star;
            ColGridUnitType = GridUnitType.Star;
            headerCount = 0;

            int i = 0;
            foreach (var ctlTest in ctlTests)
            {
                this.Row = 0;
                switch (TestViewType)
                {
                    case eTestViewType.Z1:
                        AddHeadersZ1(ctlTest);
                        break;
                    case eTestViewType.ZN:
                        AddHeadersZn(ctlTest, i, Brushes.LightGray, string.Empty);
                        break;
                    case eTestViewType.ZnRL:
                        AddHeadersZn(ctlTest, i, (i == 0) ? Brushes.Red : Brushes.Yellow, (i == 0) ? "Right" : "Left");
                        break;
                    case eTestViewType.T1Sn:
                        AddHeadersT1Sn(ctlTest);
                        break;
                }
                i++;
            }
        }

        // in the (no header) Z1 case the left and right wid are separared by a Column="1"
        private void AddHeadersZ1(Grid ctlTest)
        {
            // Column layout per side, nine columns in total: a fixed 25 band, an Auto label
            // column, a data column and another fixed 25 band, with a 75-pixel spacer before the
            // left side. Example: right uses columns 0 to 3, the spacer is 4 and left uses 5 to 8.
            RowDefinitionX(ctlTest, GridUnitType.Auto);

            int k = 0;
            for (int id = 0; id < 2; id++)
            {
                if (id > 0)
                    ColumnDefinitionFixed(ctlTest, 75, 0, k++, Brushes.Transparent);

                Brush background = (id == 0) ? Brushes.Red : Brushes.Yellow;
                ColumnDefinitionFixed(ctlTest, 25, 0, k++, background);
                ColumnDefinitionX(ctlTest, GridUnitType.Auto);
                // Column k is empty on this header row; the "Right" or "Left" text sits over the
                // data column.
                AddHeaderLabel(ctlTest, 0, k++, "", background);
                AddHeaderLabel(ctlTest, 0, k++, (id == 0) ? "Right" : "Left", background);
                ColumnDefinitionData(ctlTest, ColGridUnitType);
                ColumnDefinitionFixed(ctlTest, 25, 0, k++, background);
            }

            Row = 1;
        }

        // the (number) headers for other cases
        private void AddHeadersZn(Grid ctlTest, int TestCount, Brush Background, string HeaderRightLeft)
        {
            // With null Headers1 nothing is added and Row stays 0, so site rows start at the top.
            if (Test!.Headers1 != null)
            {
                headerCount = Test!.Headers1.Count;

                // ensure scrollable if many columns
                if ((Test!.Headers1.Count > 5))
                {
                    RowGridUnitType = GridUnitType.Auto;
                    ColGridUnitType = GridUnitType.Star;
                }

                RowDefinitionX(ctlTest, GridUnitType.Auto);

                // Column 0 is the fixed colour band and column 1 is Auto. With no side text, as in
                // ZN, the empty band label is stretched over both columns.
                Label l02 = ColumnDefinitionFixed(ctlTest, 25, 0, 0, Background);
                ColumnDefinitionX(ctlTest, GridUnitType.Auto);
                if (string.IsNullOrEmpty(HeaderRightLeft))
                {
                    Grid.SetColumnSpan(l02, 2);
                }
                else
                {
                    AddHeaderLabel(ctlTest, 0, 1, HeaderRightLeft, Background);
                }

                int col = 2;
                for (int ih = 0; ih < Test.Headers1.Count; ih++)
                {
                    string? header = Test.Headers1[ih];
                    // Data columns start at column 2. Each column's width is bound to this grid's
                    // index and header index, so hiding a column can change its width.
                    ColumnDefinitionData(ctlTest, ColGridUnitType, TestCount, ih);

                    // Bit ih of HideColumnAllowRL decides whether a header becomes a toggle
                    // button. C# masks a ulong shift count to six bits, so header 64 would test
                    // bit 0 again.
                    ulong bitIndex = 1UL << ih;
                    if ((Test.HideColumnAllowRL & bitIndex) != 0)
                        AddHeaderButton(ctlTest, new CHeaderButton(TestCount, ih), 0, col, header, Background);
                    else
                        AddHeaderLabel(ctlTest, 0, col, header, Background);
                    col++;
                }
                // Closing band at column 2 + N, where N is the number of headers.
                ColumnDefinitionFixed(ctlTest, 25, 0, col, Background);

                Row = 1;
            }
        }

        // the (row) headers for the T1Sn case
        private void AddHeadersT1Sn(Grid ctlTest)
        {
            // Row 0 holds the group label from Headers0 and row 1 holds the side label and column
            // headers, so site rows start at Row = 2.
            RowDefinitionX(ctlTest, GridUnitType.Auto);
            RowDefinitionX(ctlTest, GridUnitType.Auto);
            RowGridUnitType = GridUnitType.Auto;
            ColGridUnitType = GridUnitType.Star;

            int k = 0;
            for (int id = 0; id < 2; id++)
            {
                if (id > 0)
                    ColumnDefinitionFixed(ctlTest, 75, 0, k++, Brushes.Transparent);

                Brush background = (id == 0) ? Brushes.Red : Brushes.Yellow;
                ColumnDefinitionFixed(ctlTest, 25, 1, k++, background);
                ColumnDefinitionX(ctlTest, GridUnitType.Auto);
                // k steps past the Auto column without a label here. AddHeadersT1Sn(ctlTest, id)
                // fills that row later.
                k++;

                for (int ih = 0; ih < Test!.Headers1.Count; ih++)
                {
                    ColumnDefinitionData(ctlTest, ColGridUnitType, id, ih);
                    k++;
                }

                ColumnDefinitionFixed(ctlTest, 25, 1, k++, background);

                AddHeadersT1Sn(ctlTest, id);
            }

            Row = 2;
        }

        // the row headers of one side for the T1Sn case
        private void AddHeadersT1Sn(Grid ctlTest, int side)
        {
            // Right-side columns run from 0 to 2 + N, the spacer is 3 + N and the left band is 4 +
            // N, so the left label column is 5 + N. Example: with N = 3, labels sit at 1 and 8,
            // and left data runs from 9 to 11.
            int k = (side == 0) ? 1 : 5 + Test!.Headers1.Count;
            Brush background = (side == 0) ? Brushes.Red : Brushes.Yellow;

            AddHeaderLabel(ctlTest, 1, k++, (side == 0) ? "Right" : "Left", background);

            if (Test.Headers0 != null && Test.Headers0.Count > 0 && Test.Headers1.Count > 1)
            {
                // The group label starts at the second data column and spans N - 1 columns, so it
                // covers every data column but the first. With one data column there is none to
                // cover, so no label is added.
                Grid.SetColumnSpan(AddHeaderLabel(ctlTest, 0, k + 1, Test.Headers0[0], (side == 0) ? Brushes.Pink : Brushes.LemonChiffon), Test.Headers1.Count - 1);
            }

            foreach (string? header in Test.Headers1)
                AddHeaderLabel(ctlTest, 1, k++, header, background);
        }

        /// <summary>
        /// Returns the label so callers can set a column span on it.
        /// </summary>
        private Label AddHeaderLabel(Grid ctlGrid, int row, int column, string? header, Brush Background)
        {
            Label l = AddSiteElement(ctlGrid, new Label(), row, column) as Label;
            l.Content = header;
            l.HorizontalContentAlignment = HorizontalAlignment.Center;
            l.FontWeight = FontWeights.Bold;
            l.Background = Background;
            return l;
        }

        /// <summary>
        /// The button is not focusable, so Tab and the focus handlers skip headers. It sits inside
        /// a Label so it gets the same background as the other headers. Its Tag identifies the
        /// column and side for HeaderButton_Click.
        /// </summary>
        private Label AddHeaderButton(Grid ctlGrid, CHeaderButton HeaderButton, int row, int column, string? header, Brush Background)
        {
            Button b = new();
            b.Content = header;
            b.HorizontalContentAlignment = HorizontalAlignment.Center;
            b.FontWeight = FontWeights.Bold;
            b.Tag = HeaderButton;
            b.Click += HeaderButton_Click;
            b.Focusable = false;

            Label l = AddSiteElement(ctlGrid, new Label(), row, column) as Label;
            l.Content = b;
            l.HorizontalContentAlignment = HorizontalAlignment.Center;
            l.FontWeight = FontWeights.Bold;
            l.Background = Background;
            return l;
        }

        /// <summary>
        /// Marked handled so the click does not bubble further.
        /// </summary>
        private void HeaderButton_Click(object sender, RoutedEventArgs e)
        {
            Button? button = sender as Button;
            if (button == null)
                return;

            e.Handled = true;

            var HeaderButton = button.Tag as CHeaderButton;
            if (HeaderButton != null)
            {
                // The column is passed as a single-bit mask, together with the grid index stored
                // in the button.
                Test!.ColumnToggleRL(1UL << HeaderButton.column, HeaderButton.RightLeft);
                // Flipped rather than set, so every click changes the value that the OneWay
                // "Test.ConfigChanged" binding in the column-width MultiBinding watches.
                Test!.ConfigChanged = !Test!.ConfigChanged;
            }
        }

        private void ColumnDefinitionX(Grid ctlTest, GridUnitType gridUnitType)
        {
            ColumnDefinition col = new();
            col.Width = new GridLength(1, gridUnitType);
            ctlTest.ColumnDefinitions.Add(col);
        }

        /// <summary>
        /// The converter receives this control once, through a OneTime binding, and
        /// Test.ConfigChanged on every change, through a OneWay binding. It computes the width from
        /// gridUnitType, idxRL and idxColumnData.
        /// </summary>
        private void ColumnDefinitionX(Grid ctlTest, GridUnitType gridUnitType, int idxRL, int idxColumnData)
        {
            MultiBinding myMultiBinding = new MultiBinding();
            myMultiBinding.Converter = new ctlTestZ_CConverterColWidth { gridUnitType = gridUnitType, idxRL = idxRL, idxColumnData = idxColumnData };
            myMultiBinding.Bindings.Add(new Binding(".") { Source = this, Mode = BindingMode.OneTime });
            myMultiBinding.Bindings.Add(new Binding("Test.ConfigChanged") { Source = this, Mode = BindingMode.OneWay });

            ColumnDefinition col = new();
            col.SetBinding(ColumnDefinition.WidthProperty, myMultiBinding);
            ctlTest.ColumnDefinitions.Add(col);
        }

        private void ColumnDefinitionFixed(Grid ctlTest, int colWidth)
        {
            ColumnDefinition col = new();
            col.Width = new GridLength(colWidth);
            ctlTest.ColumnDefinitions.Add(col);
        }

        /// <summary>
        /// Adds a fixed-pixel column and an empty coloured label. Callers pass the column index of
        /// the definition just added, tracked with k.
        /// </summary>
        private Label ColumnDefinitionFixed(Grid ctlTest, int colWidth, int row, int column, Brush Background)
        {
            ColumnDefinitionFixed(ctlTest, colWidth);
            return AddHeaderLabel(ctlTest, row, column, "", Background);
        }

        private void ColumnDefinitionData(Grid ctlTest, GridUnitType ColGridUnitType)
        {
            // Wave tests use ColGridUnitType, and all other tests use Auto so the column fits its
            // content.
            ColumnDefinitionX(ctlTest, CTest.AcquireModeContains(AcquireMode, eAcquireMode.Wave)
                                            ? ColGridUnitType : GridUnitType.Auto);
        }

        private void ColumnDefinitionData(Grid ctlTest, GridUnitType ColGridUnitType, int idxRL, int idxColumnData)
        {
            ColumnDefinitionX(ctlTest, CTest.AcquireModeContains(AcquireMode, eAcquireMode.Wave)
                                            ? ColGridUnitType : GridUnitType.Auto, idxRL, idxColumnData);
        }

        private void RowDefinitionX(Grid ctlTest, GridUnitType gridUnitType)
        {
            RowDefinitionX(ctlTest, gridUnitType, 1);
        }

        private void RowDefinitionX(Grid ctlTest, GridUnitType gridUnitType, double gridUnitValue)
        {
            RowDefinition row = new();
            row.Height = new GridLength(gridUnitValue, gridUnitType);
            ctlTest.RowDefinitions.Add(row);
        }

        /// <summary>
        /// Rows are added until Row passes the requested row. Both bands share Row, so the second
        /// band reuses rows the first already created. A row is Star when the site's preferred mode
        /// includes Wave, and Auto otherwise.
        /// </summary>
        public void AddSiteRowT1(Grid ctlTest, CSite Site, int row, int columnStart)
        {
            while (this.Row <= row)
            {
                this.Row++;
                RowDefinitionX(ctlTest, CTest.AcquireModeContains(AcquireModeSitePreferred(Site), eAcquireMode.Wave)
                                                ? GridUnitType.Star : GridUnitType.Auto);
            }

            // columnStart is the fixed band column; the region label goes one column right of it
            // and the data control two columns right.
            columnStart++;

            AddSiteElement(ctlTest, new CctlTestRegionLabel(this, Study, Test, Site, 0, false), row, columnStart++);

            FrameworkElement ctlt = newTestControl(Site, 0);
            AddSiteControlInput(ctlTest, ctlt, row, columnStart++);
        }

        private void AddSiteRowTn(Grid ctlTest, CSite Site, int row)
        {
            // Wave sites take RowGridUnitType, which is Star or Auto when more than five headers
            // exist; other sites are Auto.
            AddSiteRowZn(ctlTest, Site, row, CTest.AcquireModeContains(AcquireModeSitePreferred(Site), eAcquireMode.Wave)
                         ? RowGridUnitType : GridUnitType.Auto, true);
        }

        private void AddSiteRowZn(Grid ctlTest, CSite Site, int row, GridUnitType gridUnitType, bool displayPrefixRL)
        {
            // One row definition per call and Row is not touched, so calls must come in row order
            // from the header row onward.
            RowDefinitionX(ctlTest, gridUnitType);
            AddSiteElement(ctlTest, new CctlTestRegionLabel(this, Study, Test, Site, 0, displayPrefixRL), row, 1);
        }

        private void AddSiteColTn(Grid ctlTest, List<CSite> Sites, int row, int headerCount)
        {
            // Column-major order: every site gets a control in column ic + 2 unless its MaxCol is
            // positive and ic is not below it. Example: MaxCol 2 gives controls for ic 0 and 1
            // only.
            for (int ic = 0; ic < headerCount; ic++)
            {
                for (int i = 0; i < Sites.Count; i++)
                {
                    CSite Site = Sites[i];
                    if ((Site.MaxCol <= 0) || (ic < Site.MaxCol))
                    {
                        int tabIndex = Site.TabIndex;
                        // A positive site TabIndex is offset by 100 per column, so TabIndex 3
                        // becomes 3, 103, 203. Tab then walks down one column before moving to the
                        // next; other sites use ic.
                        if (tabIndex > 0)
                            tabIndex += ic * 100;
                        else
                            tabIndex = ic;

                        FrameworkElement ctlt = newTestControl(Site, ic, tabIndex, ic);
                        AddSiteControlInput(ctlTest, ctlt, row + i, ic + 2);
                    }
                }
            }
        }

        public void AddSiteRowT1Sn(Grid ctlTest, CSite Site, int row, int columnStart)
        {
            // Same row growth as AddSiteRowT1, shared across both bands through Row.
            while (this.Row <= row)
            {
                this.Row++;
                RowDefinitionX(ctlTest, CTest.AcquireModeContains(AcquireModeSitePreferred(Site), eAcquireMode.Wave)
                                                ? GridUnitType.Star : GridUnitType.Auto);
            }

            columnStart++;

            AddSiteElement(ctlTest, new CctlTestRegionLabel(this, Study, Test, Site, 0, false), row, columnStart++);
            // DataIndex is the column number. The MaxCol test fails from some column onward, so
            // any skipped columns fall at the end of the row and the placed controls stay
            // contiguous.
            for (int iCol = 0; iCol < Test!.Headers1.Count; iCol++)
            {
                if ((Site.MaxCol <= 0) || (iCol < Site.MaxCol))
                    AddSiteControlInput(ctlTest, newTestControl(Site, iCol), row, columnStart++);
            }
        }

        // DataIndex represents the Channel / Time offset, it is 0 for a site without overlays
        private FrameworkElement newTestControl(CSite? Site, int DataIndex)
        {
            // The column index is the data index in this overload, and the tab index comes from
            // the site only when both the test and the site exist.
            int TabIndex = 0;
            if ((Test != null) && (Site != null))
                TabIndex = Site.TabIndex;

            return newTestControl(Site, DataIndex, TabIndex, DataIndex);
        }

        private FrameworkElement newTestControl(CSite? Site, int DataIndex, int TabIndex, int ColumnIndex)
        {
            FrameworkElement ctlT = null;

            eAcquireMode acquireMode = AcquireModeSiteAvailable(Site);
            // The control type follows the site's available mode. Unknown and Numeric produce a
            // text control. Any other value creates a CctlTestSite given that mode, and its wave
            // part, when present, receives the test's grid width.
            switch (acquireMode)
            {
                case eAcquireMode.Wave:
                    ctlT = new CctlTestWave(this, Study, Test, Site, DataIndex, TabIndex, ColumnIndex);
                    break;
                case eAcquireMode.Pressure:
                    ctlT = new CctlTestPressure(this, Study, Test, Site, DataIndex, TabIndex, ColumnIndex);
                    break;
                case eAcquireMode.Temperature:
                    ctlT = new CctlTestTemperature(this, Study, Test, Site, DataIndex, TabIndex, ColumnIndex);
                    break;
                case eAcquireMode.Unknown:
                case eAcquireMode.Numeric:
                    ctlTestText ctlText = new ctlTestText();
                    ctlText.SetData(this, Study, Test, Site, DataIndex, TabIndex, ColumnIndex);
                    ctlT = ctlText;
                    break;
                default:
                    CctlTestSite ctlTs = new(this, Study, Test, Site, DataIndex, TabIndex, ColumnIndex, acquireMode);
                    if (ctlTs.TestWave != null)
                        ctlTs.TestWave.ctlData.GridSizeWidthMM = Test.GridSizeWidthMM;

                    ctlT = ctlTs;
                    break;
            }

            return ctlT;
        }

        private FrameworkElement AddSiteControl(Grid grid, FrameworkElement ctl, int row, int column)
        {
            AddSiteElement(grid, ctl, row, column);
            return ctl;
        }

        /// <summary>
        /// The element is added to the grid first, then positioned with the attached Row and Column
        /// properties.
        /// </summary>
        private FrameworkElement AddSiteElement(Grid grid, FrameworkElement element, int row, int column)
        {
            grid.Children.Add(element);
            Grid.SetRow(element, row);
            Grid.SetColumn(element, column);

            return element;
        }

        /// <summary>
        /// Focus handlers are wired only to data controls, never to labels, so only these can
        /// become CtlWithFocus.
        /// </summary>
        private void AddSiteControlInput(Grid grid, FrameworkElement ctl, int row, int column)
        {
            AddSiteControl(grid, ctl, row, column);
            ctl.LostFocus += ctl_LostFocus;
            ctl.GotFocus += ctl_GotFocus;
        }

        public Control? CtlWithFocus
        {
            get { return ctlWithFocus; }
            private set
            {
                ctlWithFocus = value;
            }
        }

        public void ToggleRunFreeze()
        {
            // When the scope reports saved waves, the refresh ignores them, so the focused site
            // switches to live device capture.
            ScopeWindow.ToggleRunFreeze();
            if (ScopeWindow.ViewModel.SavedWaves)
                UpdateCtlWithFocus(true);
        }

        public void AutoAdjustForHiddenRows()
        {
            foreach (var gridHelper in GridHelper)
                gridHelper.AutoAdjustForHiddenRows();
        }

        public void SetFocus()
        {
            // The resting-copy check can open a dialog and refresh data, so it runs before hidden
            // rows are adjusted and focus is restored. Focus goes back to the remembered control
            // only when it is visible; otherwise it goes to the first focusable element here.
            CheckCopyResting();
            AutoAdjustForHiddenRows();
            if ((CtlWithFocus != null) && (CtlWithFocus.Visibility == Visibility.Visible))
                CtlWithFocus.Focus();
            else
                this.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
        }

        public void UpdateCtlWithFocus()
        {
            UpdateCtlWithFocus(false);
        }

        /// <summary>
        /// Used by focus changes, Save, Delete and ToggleRunFreeze. The previous buddy loses its
        /// decoration unless it is the control now focused. With no focused control, only
        /// RaiseOnScopeChanged runs.
        /// </summary>
        private void UpdateCtlWithFocus(bool IgnoreSavedWaves)
        {
            UpdateCtlWithFocusCalledCount++;

            if (CtlWithFocusBuddy != null)
            {
                if (CtlWithFocusBuddy.ParentControl != CtlWithFocus)
                    if (CtlWithFocusBuddy.ParentControl is ITestControls TestControls)
                        TestControls.ClearSelectedDecoration();

                CtlWithFocusBuddy = null;
            }

            // set scope & DUI
            if (CtlWithFocus != null)
            {
                // The Tag holds a CTestCtlRoot only on controls built for a site. Any other
                // focused element clears the scope location and the MPI ports.
                CTestCtlRoot? TestCtlRoot = CtlWithFocus.Tag as CTestCtlRoot;
                if (TestCtlRoot == null) // not a test control
                {
                    ScopeWindow.SetLocation("", false, false);
                    SetMPI(null, null);
                }
                else
                {
                    // set wave capture to freeze first, in case we have no existing waves
                    ScopeWindow.SetRunFreeze(true);

                    bool isAcquireCtrlUpdated = false;
                    eAcquireMode acquireModeControl = AcquireModeControl(TestCtlRoot.ParentControl);
                    // The modality is reset when the acquire mode changed, even if the new
                    // modality equals the scope's current one.
                    if (ScopeWindow.ViewModel.AcquireMode != acquireModeControl)
                    {
                        ScopeWindow.SetAcquireMode(acquireModeControl);
                        isAcquireCtrlUpdated = true;
                    }

                    eModule Modality = Test.GetModality(acquireModeControl, TestCtlRoot.Site);
                    eModule ModalityAvailable = Test.GetModalityAvailable(acquireModeControl, TestCtlRoot.Site);
                    if ((ScopeWindow.ViewModel.Modality != Modality) || isAcquireCtrlUpdated)
                        ScopeWindow.SetModality(Modality, ModalityAvailable);

                    decimal SweepSpeed = Test.SweepSpeed;
                    int GridSizeWidthMM = Test.GridSizeWidthMM;
                    ScopeWindow.ViewModel.SweepSpeed = SweepSpeed;
                    ScopeWindow.ViewModel.GridSizeWidthMM = GridSizeWidthMM;

                    // ForceSingleChannelClear runs when IsControlAndBuddyVisible reports true, and
                    // ForceSingleChannel otherwise. That choice decides the ChannelsCount tested
                    // below.
                    if ((TestCtlRoot != null) && TestCtlRoot.IsControlAndBuddyVisible())
                        ScopeWindow.ForceSingleChannelClear();
                    else
                        ScopeWindow.ForceSingleChannel();

                    // define the scope location
                    CRegion? RegionBuddy = null;
                    // A buddy is used only while the scope has two channels. It becomes
                    // CtlWithFocusBuddy and is decorated, so the next call can clear it.
                    if ((TestCtlRoot.DualChannelBuddy != null) && (ScopeWindow.ViewModel.ChannelsCount == 2))
                    {
                        if (TestCtlRoot.DualChannelBuddy.Site != null)
                            RegionBuddy = TestCtlRoot.DualChannelBuddy.Site.Region;

                        CtlWithFocusBuddy = TestCtlRoot.DualChannelBuddy;
                        if (CtlWithFocusBuddy.ParentControl is ITestControls TestControls)
                            TestControls.SetSelectedDecorationBuddy();
                    }

                    SetMPI(TestCtlRoot.Site.Region, RegionBuddy);
                    string? Location = TestCtlRoot.Site.Region.Description;

                    // Waves are cleared and the scope muted before either source is chosen. Only
                    // the live branches unmute, and only for Doppler modalities when AutoUnmute is
                    // on.
                    ScopeWindow.ClearWaves();
                    ScopeWindow.SetMute(true);
                    if ((ScopeWindow.ViewModel.ChannelsCount == 2) && (CtlWithFocusBuddy != null))
                    {
                        CTestCtlRoot TestCtlRootRight, TestCtlRootLeft;

                        // right goes to channel 0, left to channel 1
                        if (TestCtlRoot.Site.Region.IsAttribute(eRegionAttribute.IsRight))
                        {
                            TestCtlRootRight = TestCtlRoot;
                            TestCtlRootLeft = CtlWithFocusBuddy;
                        }
                        else
                        {
                            TestCtlRootRight = CtlWithFocusBuddy;
                            TestCtlRootLeft = TestCtlRoot;
                        }

                        CWaves? WavesR = GetSavedWaves(TestCtlRootRight);
                        TestCtlRootRight.ScopeChannel = 0;

                        CWaves? WavesL = GetSavedWaves(TestCtlRootLeft);
                        TestCtlRootLeft.ScopeChannel = 1;

                        // IsRight is set only if the right root's region has it, and 0x20 only if
                        // the left root's region is IsLeft. Each channel then receives these bits
                        // through its own mask.
                        int RegionAttributesBits = TestCtlRootRight.Site.Region.IsAttribute(eRegionAttribute.IsRight) ? (int)eRegionAttribute.IsRight : 0;
                        RegionAttributesBits |= TestCtlRootLeft.Site.Region.IsAttribute(eRegionAttribute.IsLeft) ? 0x20 : 0;

                        // Saved waves are shown if either side has some. Otherwise both channels
                        // go to live device capture and the run state is released.
                        if (!IgnoreSavedWaves && ((WavesR != null) || (WavesL != null)))
                        {
                            ScopeWindow.SetWaves(0, true, WavesR, Location, RegionAttributesBits & 0x11111);
                            ScopeWindow.SetWaves(1, true, WavesL, Location, RegionAttributesBits & 0x22222);
                        }
                        else
                        {
                            ScopeWindow.SetWavesToDevice(0, 2, Location, RegionAttributesBits);
                            ScopeWindow.SetRunFreeze(false);
                            if (CModule.IsModalityDoppler(Modality) && CGlobalsLORSADEX.ConfigSettings.ConfigScope.AutoUnmute)
                                ScopeWindow.SetMute(false);
                        }
                    }
                    else
                    {
                        TestCtlRoot.ScopeChannel = 0;
                        CWaves? Waves0 = GetSavedWaves(TestCtlRoot);

                        // In single-channel mode a left site maps to channel 1 and any other site
                        // to channel 0. Saved waves are always shown on channel 0.
                        int channel = 0;
                        int RegionAttributesBits;
                        if (TestCtlRoot.Site.Region.IsAttribute(eRegionAttribute.IsLeft))
                        {
                            RegionAttributesBits = (int)eRegionAttribute.IsLeft;
                            channel = 1;
                        }
                        else
                        {
                            channel = 0;
                            RegionAttributesBits = TestCtlRoot.Site.Region.IsAttribute(eRegionAttribute.IsRight) ? (int)eRegionAttribute.IsRight : 0;
                        }

                        if (!IgnoreSavedWaves && (Waves0 != null))
                        {
                            ScopeWindow.SetWaves(0, true, Waves0, Location, RegionAttributesBits);
                        }
                        else
                        {
                            // Live capture falls back to channel 0 when the modality lacks a
                            // second channel. Example: left site with ModalityNumOfChannels() = 1
                            // gives 1 <= 1, so channel 0.
                            if ((channel > 0) && (ScopeWindow.ModalityNumOfChannels() <= channel))
                                channel = 0;

                            ScopeWindow.SetWavesToDevice(channel, 1, Location, RegionAttributesBits);
                            ScopeWindow.SetRunFreeze(false);
                            if (CModule.IsModalityDoppler(Modality) && CGlobalsLORSADEX.ConfigSettings.ConfigScope.AutoUnmute)
                                ScopeWindow.SetMute(false);
                        }
                    }
                }
            }

            ScopeWindow.RaiseOnScopeChanged();
        }

        /// <summary>
        /// Looks up waves for the root's site, the mode reported by its control and its DataIndex.
        /// Returns null for a null root, no site data or no waves.
        /// </summary>
        private CWaves? GetSavedWaves(CTestCtlRoot TestCtlRoot)
        {
            CWaves? Waves = null;
            if (TestCtlRoot != null)
            {
                var siteData = Test.GetSiteData(Study, TestCtlRoot.Site);
                if (siteData != null)
                    Waves = siteData.GetWaves(AcquireModeControl(TestCtlRoot.ParentControl), TestCtlRoot.DataIndex);
            }

            return Waves;
        }

        public void UpdateControlsData()
        {
            foreach (Grid ctlTest in ctlTests)
                UpdateControlsData(ctlTest);
        }

        /// <summary>
        /// Children whose Tag holds a root refresh through it. Other ITestControls refresh
        /// directly, and Panels refresh each ITestControls child.
        /// </summary>
        private void UpdateControlsData(Grid ctlTest)
        {
            if (ctlTest == null)
                return;

            foreach (FrameworkElement child in ctlTest.Children)
            {
                if (child.Tag is CTestCtlRoot TestCtlRoot)
                    UpdateControlData(TestCtlRoot);
                else
                if (child is ITestControls TestControls)
                    TestControls.RefreshData();
                else if (child is Panel panel)
                {
                    foreach (var c in panel.Children)
                        if (c is ITestControls TestControls2)
                            TestControls2.RefreshData();
                }
            }
        }

        private void UpdateControlData(CTestCtlRoot TestCtlRoot)
        {
            if (TestCtlRoot != null)
                TestCtlRoot.RefreshDataOnParentControl();
        }

        public void MoveFocusNext()
        {
            // Does nothing when the keyboard focus is not a UIElement. Otherwise the focus moves
            // to the next element in tab order, and that control's GotFocus then updates the
            // scope.
            var e = Keyboard.FocusedElement as UIElement;
            if (e != null)
                e.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
        }
        #endregion AddSiteRows

        #region Save/Delete
        public void Save()
        {
            // Both roots are captured before any save, because UpdatePressureControls calls
            // UpdateCtlWithFocus, which clears and may reassign CtlWithFocusBuddy.
            CTestCtlRoot? TestCtlRootL = (CtlWithFocus != null) ? CtlWithFocus.Tag as CTestCtlRoot : null;
            CTestCtlRoot? TestCtlRootR = CtlWithFocusBuddy;

            Save(TestCtlRootL);
            Save(TestCtlRootR);

            UpdatePressureControls(TestCtlRootL);
            UpdatePressureControls(TestCtlRootR);

            MoveFocusNext();
        }

        private void Save(CTestCtlRoot? TestCtlRoot)
        {
            if ((TestCtlRoot == null) || (TestCtlRoot.ParentControl == null))
                return;

            // Reads the channel that UpdateCtlWithFocus assigned to this root. Nothing is stored
            // when that channel has no waves or no site data is returned.
            CWaves? waves = ScopeWindow.GetWaves(TestCtlRoot.ScopeChannel);
            if (waves != null)
            {
                // The clone, not the scope's own object, is autoscaled to the scope's grid height
                // and stored under the control's mode and DataIndex.
                CWaves Clone = waves.CloneDeep();

                int GridSizeHeightMM = ScopeWindow.ViewModel.GridSizeHeightMM;
                Clone.AutoScale(GridSizeHeightMM, true);

                CSiteData? siteData = Test.GetSiteData(Study, TestCtlRoot.Site, true);
                if (siteData != null)
                    siteData.SaveWaves(AcquireModeControl(TestCtlRoot.ParentControl), Clone, TestCtlRoot.DataIndex);
            }
        }

        public void UpdatePressureControls()
        {
            CTestCtlRoot? TestCtlRootL = (CtlWithFocus != null) ? CtlWithFocus.Tag as CTestCtlRoot : null;
            CTestCtlRoot? TestCtlRootR = CtlWithFocusBuddy;

            UpdatePressureControls(TestCtlRootL);
            UpdatePressureControls(TestCtlRootR);
        }

        /// <summary>
        /// For a megaSinus region every control in every grid is refreshed, otherwise only this
        /// control, and then the scope is re-synchronised.
        /// </summary>
        public void UpdatePressureControls(CTestCtlRoot? TestCtlRoot)
        {
            if (TestCtlRoot != null)
            {
                if (TestCtlRoot.Site.Region.IsLocation(eRegionLocation.megaSinus))
                    UpdateControlsData();
                else
                    UpdateControlData(TestCtlRoot);

                UpdateCtlWithFocus();
            }
        }
        #endregion Save

        #region Focus
        /// <summary>
        /// GotFocus bubbles, so e.Source is the element that actually took focus, which can be
        /// inside the site control. If its Tag holds no CTestCtlRoot, UpdateCtlWithFocus treats it
        /// as a non-test control.
        /// </summary>
        private void ctl_GotFocus(object sender, RoutedEventArgs e)
        {
            // save resting test before the scope window is updated
            if (CGlobalsLORSADEX.ScopeWindow.ViewModel.IsEditMode)
            {
                if (CtlWithFocus != null)
                    UpdateControlData(CtlWithFocus.Tag as CTestCtlRoot);
                if (CtlWithFocusBuddy != null)
                    UpdateControlData(CtlWithFocusBuddy);
            }

            CtlWithFocus = e.Source as Control;
            UpdateCtlWithFocus();
        }

        private void ctl_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        private void SetMPI(CRegion? portRight, CRegion? portLeft)
        {
            if (ScopeWindow == null)
                return;

            // The enabled ports come from the scope configuration, and the regions are passed as
            // the right and left ports. Either region can be null.
            ScopeWindow.SetMPI(CGlobalsLORSADEX.ConfigSettings.ConfigScope.MpiEnabledFlags, portRight, portLeft);
        }
        #endregion Focus

        /// <summary>
        /// Only reads site data, passing false. Returns false for a null root or for a site with no
        /// data.
        /// </summary>
        private bool HasDataWaves(CTestCtlRoot? TestCtlRoot)
        {
            if (TestCtlRoot != null)
            {
                CSiteData? siteData = Test.GetSiteData(Study, TestCtlRoot.Site, false);
                if (siteData != null)
                    return siteData.HasDataWaves(AcquireModeControl(TestCtlRoot.ParentControl), TestCtlRoot.DataIndex);
            }

            return false;
        }

        public void Delete()
        {
            if (CtlWithFocus == null)
                return;

            CTestCtlRoot? TestCtlRootL = CtlWithFocus.Tag as CTestCtlRoot;
            if (TestCtlRootL == null)
                return;

            // The buddy is included only while the scope runs two channels, the same rule
            // UpdateCtlWithFocus uses.
            CTestCtlRoot? TestCtlRootR = (ScopeWindow.ViewModel.ChannelsCount != 2) ? null : TestCtlRootL.DualChannelBuddy;

            bool hasText = false;
            // The dialog opens only when the focused root or its buddy has stored waves.
            bool hasData = HasDataWaves(TestCtlRootL) || HasDataWaves(TestCtlRootR);

            // don't open the dialog if there's nothing to clear
            if (!hasText && !hasData)
                return;

            dlgDeleteWaves dlg = new dlgDeleteWaves();
            dlg.Init(Window.GetWindow(this), TestCtlRootL, TestCtlRootR);
            if (dlg.ShowDialog() == true)
            {
                // The dialog hands back the roots to clear; either may be null, and Delete skips
                // null.
                Delete(hasText, hasData, dlg.TestCtlRoot);
                Delete(hasText, hasData, dlg.TestCtlRootBuddy);
                UpdateCtlWithFocus();
            }
        }

        /// <summary>
        /// Clears the flagged parts of the root's site data at its DataIndex, then refreshes that
        /// control. Nothing happens when the site has no data.
        /// </summary>
        private void Delete(bool deleteText, bool deleteWaves, CTestCtlRoot? TestCtlRoot)
        {
            if (TestCtlRoot == null)
                return;

            CSiteData? siteData = Test.GetSiteData(Study, TestCtlRoot.Site, false);
            if (siteData != null)
            {
                if (deleteWaves)
                    siteData.DeleteWaves(AcquireModeControl(TestCtlRoot.ParentControl), TestCtlRoot.DataIndex, false);
                if (deleteText)
                    siteData.DeleteText(TestCtlRoot.DataIndex);

                UpdateControlData(TestCtlRoot);
            }
        }
    

        /// <summary>
        /// The test for which the copy question was already shown. It is set only when something
        /// was found to copy, so tests with nothing to copy are checked again each time.
        /// </summary>
        private CTest? copyRestingAsked;

        /// <summary>
        /// Sites that show the resting test's waves at the first data index (ImportResting) hold
        /// none of their own until they are copied. Asks once per test (dlgVerifyCopyResting)
        /// whether to copy those resting waves into this test, and copies them on Yes.
        /// </summary>
        public void CheckCopyResting()
        {
            if (Study?.Tests == null || Test?.Sites == null || copyRestingAsked == Test)
                return;

            var copies = new List<(CSite site, CWaves waves)>();
            foreach (CSite site in Test.Sites)
            {
                // Only sites with an ImportResting type qualify, and a site that already has its
                // own Wave data at index 0 is left alone.
                if (site == null || site.ImportResting == eTestType.NotDefined)
                    continue;
                if (Test.GetSiteData(Study, site)?.GetWaves(eAcquireMode.Wave, 0) != null)
                    continue;
                // The first site in the resting test that matches this site's acquire mode,
                // location attribute and location supplies the waves.
                CTest resting = Study.Tests.GetTest(site.ImportResting, false);
                List<CSite>? sites = resting?.FindSites(false, false, site.AcquireMode, site.Region.LocationAttribute, site.Region.Location);
                CWaves? waves = (sites != null && sites.Count > 0) ? resting.GetSiteData(Study, sites[0])?.GetWaves(eAcquireMode.Wave, 0) : null;
                if (waves != null)
                    copies.Add((site, waves));
            }
            if (copies.Count == 0)
                return;

            // Recorded before the dialog opens, so answering No also stops the question for this
            // test.
            copyRestingAsked = Test;
            var dlg = new dlgVerifyCopyResting { Owner = Window.GetWindow(this) };
            if (dlg.ShowDialog() != true)
                return;

            foreach (var copy in copies)
                Test.GetSiteData(Study, copy.site, true).SaveWaves(eAcquireMode.Wave, copy.waves, 0);
            // The study is marked dirty and every control refreshed so the copied waves show at
            // once.
            Study.IsDataDirty = true;
            UpdateControlsData();
        }
    }
}
