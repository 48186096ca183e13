/*
 * Builds a report section that shows one test's per-site readings as text and grids. The
 * constructor stores the document, test and mode, writes the heading, and then picks a layout from
 * the test's view type and mode. The layouts are a text list, right/left pairs in one grid, a
 * folded table beside an exercise graph, separate right and left tables, or one table with both
 * sides across. Helper methods add row and column definitions as they place cells, so a cell index
 * must be one a helper has already defined. The shared Row counter holds the next row and is reset
 * by each layout.
 */
using lorsadex.controls;
using lorsadex.data;
using lorsadex.data.study;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using lorsadex.data.scope.wave;
using static lorsadex.data.study.CPressure;
using static lorsadex.data.study.CTest;

namespace lorsadex.report.visuals
{
	/// <summary>
	/// Interaction logic for RPTtestText.xaml
	/// </summary>
	public partial class rptTestText : UserControl
	{
		GridUnitType RowGridUnitType = GridUnitType.Auto;
		/// <summary>
		/// Unit type for data columns; ColumnDefinitionData uses it only in ECG mode and uses Auto
		/// in every other mode.
		/// </summary>
		GridUnitType ColGridUnitType = GridUnitType.Auto;
		/// <summary>
		/// Count of Headers1 set by AddHeadersZn and passed on to AddSiteColZn; it stays 0 when
		/// Headers1 is null, and AddSiteColZn then still fills one data column.
		/// </summary>
		int headerCount = 0;
		const double SpaceColumnDefault = 5;
		/// <summary>
		/// Five units of space on the left and right of a cell, used through MarginColumnDefault by
		/// most padded TextBlocks.
		/// </summary>
		readonly Thickness _MarginColumnDefault = new Thickness(SpaceColumnDefault, 0, SpaceColumnDefault, 0);

		public rptTestText()
		{
			InitializeComponent();
			// Makes bindings on this control resolve against its own public properties.
			DataContext = this;
		}
		/// <summary>
		/// After storing its arguments, the constructor builds nothing when the test or its sites
		/// are missing, when this mode is not available for the test, or when the mode is ECG. View
		/// types outside the four cases below get only the heading.
		/// </summary>
		public rptTestText(CDocument doc, lorsadex.data.study.CTest Test, eAcquireMode AcquireMode) : this()
		{
			this.doc = doc;
			this.Test = Test;
			this.AcquireMode = AcquireMode;
			if (Test == null || Test.Sites == null) return;
			// AcquireModeAvailable is tested as a bit set, so the AND is zero when this mode's bit
			// is absent.
			if ((Test.AcquireModeAvailable & AcquireMode) == 0 || AcquireMode == eAcquireMode.ECG) return;
			TestHeaderText();
			switch (Test.TestViewType)
			{
				case lorsadex.data.study.eTestViewType.S1T1:
					if (AcquireMode == eAcquireMode.NIBP) InitPressuresT2S1();
					else InitTextT1S1();
					break;

				case lorsadex.data.study.eTestViewType.STnFold:
					InitPressuresTnS1Fold();
					break;

				case lorsadex.data.study.eTestViewType.RL:
					// With fewer than three headers both sides fit in one grid. With three or more
					// headers, or with Headers1 null, right and left go into separate grids.
					if (Test.Headers1 != null && Test.Headers1.Count < 3) InitPressuresT2S1();
					else InitPressuresTnS1Split();
					break;

				case lorsadex.data.study.eTestViewType.T1Sn:
					InitPressuresT1Sn();
					break;
			}
		}

		public CDocument doc { get; set; }
		public CTest Test { get; set; }
		public eAcquireMode AcquireMode { get; set; }
		/// <summary>
		/// Index of the next grid row to fill, shared by all layout methods. Each layout resets it:
		/// InitPressuresT2S1 sets 2, AddHeadersZn sets 1, AddHeadersT1Sn sets 3, and
		/// InitPressuresBody sets 0.
		/// </summary>
		public int Row { get; set; }
		public Thickness MarginColumnDefault { get { return _MarginColumnDefault; } }

		/// <summary>
		/// The suffix is added unless the test name already contains "pres" (NIBP) or "temp"
		/// (MEMS), in any case. For example, NIBP mode with test name "Segmental" gives
		/// "&lt;study&gt; Segmental Pressures".
		/// </summary>
		private void TestHeaderText()
		{
			string suffix = "";
			switch (AcquireMode)
			{
				case eAcquireMode.NIBP:
					if (!Test.TestName.ToLower().Contains("pres")) suffix = " Pressures";
					break;

				case eAcquireMode.MEMS:
					if (!Test.TestName.ToLower().Contains("temp")) suffix = " Temperatures";
					break;
			}

			TestHeader.Text = String.Format("{0} {1}{2}", Test.StudyName, Test.TestName, suffix);
		}

		/// <summary>
		/// Lists the first text value of each right site and its buddy in Z1, starting at row 1. A
		/// row is added only when at least one of the two sides has non-blank text.
		/// </summary>
		private void InitTextT1S1()
		{
			Z1.Visibility = Visibility.Visible;
			List<CSite> ls = Test.Sites;
			int row = 1;
			for (int i = 0; i < ls.Count; i++)
			{
				if (ls[i].Region.IsAttribute(eRegionAttribute.Right))
				{
					CSite Site = ls[i];
					string Location = Site.Region.Description;
					// The null-conditional yields null when the site has no data, which the blank
					// check below treats as empty.
					string text = Test.GetSiteData(doc.Study, Site)?.GetText(0);

					CSite SiteBuddy = rptHelpers.FindBuddySite(ls, Site);
					string textBuddy = Test.GetSiteData(doc.Study, SiteBuddy)?.GetText(0);
					if (!string.IsNullOrWhiteSpace(text) || !string.IsNullOrWhiteSpace(textBuddy))
					{
						AddRowZ1(Location, text, row, 0);
						// The buddy goes at column 5, with its value at column 7. It is labelled
						// with the right site's description, not its own.
						AddRowZ1(Location, textBuddy, row, 5);
						row++;
					}
				}
			}
		}
		/// <summary>
		/// Same pairing as InitTextT1S1, but each side shows the pressure and index for header 0.
		/// The row is kept when either pressure is non-blank, even if only an index exists.
		/// </summary>
		private void InitPressuresT1S1()
		{
			Z1.Visibility = Visibility.Visible;
			List<CSite> ls = Test.Sites;
			int row = 1;
			for (int i = 0; i < ls.Count; i++)
			{
				if (ls[i].Region.IsAttribute(eRegionAttribute.Right))
				{
					CSite Site = ls[i];
					string Location = Site.Region.Description;
					string pressure = null, BI = null;
					Test.CalculatePressureBI(CGlobalsLORSADEX.ConfigSettings, doc.Study, Site, 0, ref pressure, ref BI);

					CSite SiteBuddy = rptHelpers.FindBuddySite(ls, Site);
					string pressureBuddy = null, BuddyBI = null;
					Test.CalculatePressureBI(CGlobalsLORSADEX.ConfigSettings, doc.Study, SiteBuddy, 0, ref pressureBuddy, ref BuddyBI);
					if (!string.IsNullOrWhiteSpace(pressure) || !string.IsNullOrWhiteSpace(pressureBuddy))
					{
						AddRowZ1(Location, pressure, BI, row, 0);
						AddRowZ1(Location, pressureBuddy, BuddyBI, row, 5);
						row++;
					}
				}
			}
		}
		/// <summary>
		/// Adds an index row below a pressure row: a light gray strip across all seven columns, the
		/// label in the middle column, and the right and left indexes under their pressures.
		/// </summary>
		private void SetPressureBodyRowBI(Grid grid, int row, string labelBI, string rBI, string lBI)
		{
			// The strip is added first so that the text blocks added after it draw on top of it.
			Grid.SetColumnSpan(rptHelpers.AddSiteElement(grid, new TextBlock { Background = Brushes.LightGray }, row, 0), 7);
			rptHelpers.AddSiteElement(grid, new TextBlock { Text = labelBI, FontWeight = FontWeights.Bold, Margin = MarginColumnDefault }, row, 3);
			rptHelpers.AddSiteElement(grid, new TextBlock { Text = rBI, TextAlignment = TextAlignment.Center }, row, 1);
			rptHelpers.AddSiteElement(grid, new TextBlock { Text = lBI, TextAlignment = TextAlignment.Center }, row, 6);
			Row++;
			// Row is advanced before its definition is added, so the number of row definitions
			// keeps pace with Row.
			RowDefinitionX(grid, GridUnitType.Auto);
		}
		/// <summary>
		/// Lays out right and left side by side in Z2RL. Per header, a side uses three columns: the
		/// pressure, then the index, then a gap. Right starts at column 0 and left at column 8.
		/// Header labels go in row 1 and data starts at row 2.
		/// </summary>
		private void InitPressuresT2S1()
		{
			Grid grid = Z2RL;
			grid.Visibility = Visibility.Visible;
			List<CSite> ls = Test.Sites;
			Row = 2;
			int row = Row;
			// Each array counts, per header, how many sites on that side had a value, so that only
			// headers in use get a label.
			int[] Count = Test.Headers1 == null ? null : new int[Test.Headers1.Count];
			int[] CountBuddy = Test.Headers1 == null ? null : new int[Test.Headers1.Count];
			// Without headers, a single Pressure/Index caption row is written at row 2, and data
			// then starts at row 3.
			if ((Count == null || Count.Length == 0) && (CountBuddy == null || CountBuddy.Length == 0))
			{
				RowDefinitionX(grid, GridUnitType.Auto);
				Thickness thickDataCol = new Thickness(3 * SpaceColumnDefault, 0, SpaceColumnDefault, 0);
				rptHelpers.AddHeaderLabel(grid, row, 0, 0, "Pressure", Brushes.Transparent, 0, MarginColumnDefault);
				rptHelpers.AddHeaderLabel(grid, row, 1, 0, "Index", Brushes.Transparent, 0, thickDataCol);
				rptHelpers.AddHeaderLabel(grid, row, 8, 0, "Pressure", Brushes.Transparent, 0, MarginColumnDefault);
				rptHelpers.AddHeaderLabel(grid, row, 9, 0, "Index", Brushes.Transparent, 0, thickDataCol);
				row++;
			}

			for (int i = 0; i < ls.Count; i++)
			{
				if (ls[i].Region.IsAttribute(eRegionAttribute.Right))
				{
					CSite Site = ls[i];
					bool rightExists = AddSiteRowT1Sn(grid, Site, row, 0, 3, 6, "", Count);
					// Now the other side, if there is one
					CSite SiteBuddy = rptHelpers.FindBuddySite(ls, Site);
					// The single | evaluates both sides, so the buddy's cells are always placed
					// even when the right site already had values.
					if (rightExists | AddSiteRowT1Sn(grid, SiteBuddy, row, 8, 3, 6, "", CountBuddy))
					{
						row++;
					}
				}
			}
			// For example, with Headers1 {"Rest","Post"}, if right sites had only Rest values then
			// Count is {n,0}, so only "Rest" is written, at column 0 spanning the pressure and
			// index columns.
			if (Count != null)
				for (int i = 0; i < Count.Count(); i++)
				{
					if (Count[i] > 0)
					{
						var txt = rptHelpers.AddHeaderLabel(grid, 1, i * 3, 0, Test.Headers1[i], Brushes.Transparent, 0, MarginColumnDefault);
						txt.TextAlignment = TextAlignment.Right;
						Grid.SetColumnSpan(txt, 2);
					}
				}
			if (CountBuddy != null)
				for (int i = 0; i < CountBuddy.Count(); i++)
				{
					if (CountBuddy[i] > 0)
					{
						var txt = rptHelpers.AddHeaderLabel(grid, 1, i * 3 + 8, 0, Test.Headers1[i], Brushes.Transparent, 0, MarginColumnDefault);
						txt.TextAlignment = TextAlignment.Right;
						Grid.SetColumnSpan(txt, 2);
					}
				}
		}

		/// <summary>
		/// Builds a table in a new grid: a label row for each site that prefers NIBP and has NIBP
		/// data, followed by the pressures per header. The same values are fed to an exercise
		/// graph. The table and graph are then placed in one of two hosts.
		/// </summary>
		private void InitPressuresTnS1Fold()
		{
			// For this test type, indexes sit beside each pressure in their own columns. There is
			// then no separator, no index rows and no graph rendering.
			bool PedsSideRLFlag = Test.TestType == eTestType.CPT_ABI_MI2;
			Grid ctlTest = new Grid();
			rptExerciseGraph ctlRptExerciseGraph = new lorsadex.report.visuals.rptExerciseGraph();
			ctlRptExerciseGraph.Init(doc, Test);
			AddHeadersZn(ctlTest, Brushes.LightGray, null, PedsSideRLFlag);
			List<CSite> ls = Test.Sites;
			// First data row; AddHeadersZn has set Row to 1 when Headers1 exists.
			int rowStart = Row;
			List<CSite> sitesUsed = new List<CSite>();
			for (int i = 0; i < ls.Count; i++)
			{
				CSite Site = ls[i];
				if (Test.SiteAcquireModePreferred(Site) == eAcquireMode.NIBP
					&& Test.HasDataSite(Site, eAcquireMode.NIBP))
				{
					Brush br;
					// Site colours: blue for blood-pressure locations, red for right, green for
					// left and black for others. AddSiteColZn repeats the same choice for graph
					// points.
					if (Site.Region.IsLocation(eRegionLocation.BloodPressure))
						br = Brushes.Blue;
					else if (Site.Region.IsAttribute(eRegionAttribute.Right))
						br = Brushes.Red;
					else if (Site.Region.IsAttribute(eRegionAttribute.Left))
						br = Brushes.Green;
					else br = Brushes.Black;
					AddSiteRowZn(ctlTest, br, Site, Row++);
					sitesUsed.Add(Site);
				}
			}

			// Adds a black star-height separator row, then a second label row for every used site
			// except the first. AddSiteColZn writes the indexes into these rows.
			if (!PedsSideRLFlag)
			{
				TextBlock textBlock = new TextBlock { Background = Brushes.Black };
				RowDefinitionX(ctlTest, GridUnitType.Star, 1);
				rptHelpers.AddSiteElement(ctlTest, textBlock, Row++, 0);
				Grid.SetColumnSpan(textBlock, 20);
				for (int i = 1; i < sitesUsed.Count; i++)
				{
					AddSiteRowZn(ctlTest, Brushes.Black, sitesUsed[i], Row++);
				}
			}

			AddSiteColZn(ctlTest, ctlRptExerciseGraph, sitesUsed, rowStart, headerCount, PedsSideRLFlag, true);

			if (!PedsSideRLFlag)
			{
				ctlRptExerciseGraph.GraphIt();
				// Drops the header columns after the graph's sample count but keeps the final
				// padding column. For example, with five headers there are 9 columns and maxSample
				// is 3, so lastCol is 6 and columns 6 and 7 are removed, leaving data columns 3 to
				// 5 and the closing column.
				int lastCol = ctlRptExerciseGraph.maxSample + 3;
				if (ctlTest.ColumnDefinitions.Count > lastCol) ctlTest.ColumnDefinitions.RemoveRange(lastCol, ctlTest.ColumnDefinitions.Count - lastCol - 1);
			}

			// Graphs with more than two samples go to the second host pair; all others go to the
			// first.
			if (ctlRptExerciseGraph != null && ctlRptExerciseGraph.maxSample > 2)
			{
				Zn2.Content = ctlTest;
				ZnGraph2.Content = ctlRptExerciseGraph;
				ZnParent2.Visibility = Visibility.Visible;
			}
			else
			{
				Zn1.Content = ctlTest;
				ZnGraph1.Content = ctlRptExerciseGraph;
				ZnParent1.Visibility = Visibility.Visible;
			}
		}
		/// <summary>
		/// Right sites fill ZnR and left sites fill ZnL, each with its own headers.
		/// </summary>
		private void InitPressuresTnS1Split()
		{
			InitPressuresZnRL(ZnR, eRegionAttribute.Right);
			InitPressuresZnRL(ZnL, eRegionAttribute.Left);
		}
		/// <summary>
		/// Labels every non-null site on the given side, without the R/L prefix, then fills its
		/// pressures. Both calls start from the same Row, because rows here are offset by r and Row
		/// is not advanced.
		/// </summary>
		private void InitPressuresZnRL(Grid grid, eRegionAttribute side)
		{
			grid.Visibility = Visibility.Visible;
			AddHeadersZn(grid, Brushes.LightGray, side == eRegionAttribute.Left ? "Left" : "Right", false);
			List<CSite> sitesAll = Test.Sites;
			List<CSite> sitesUsed = new List<CSite>();
			int r = 0;
			for (int i = 0; i < sitesAll.Count; i++)
			{
				CSite Site = sitesAll[i];
				if (Site == null) continue;
				if (Site.Region.IsAttribute(side))
				{
					sitesUsed.Add(Site);
					AddSiteRowZn(grid, Brushes.Black, Site, Row + r, GridUnitType.Auto, false);
					r++;
				}
			}

			// HorizontalABI and rowsBI are both false and the graph is null, so this view shows
			// pressures only, with no indexes or graph points.
			AddSiteColZn(grid, null, sitesUsed, Row, headerCount, false, false);
		}

		/// <summary>
		/// One table in ZnR with a right block and a left block side by side. Each header takes two
		/// columns, for the pressure and the index. This method requires Test.Headers1 to be
		/// non-null.
		/// </summary>
		private void InitPressuresT1Sn()
		{
			Grid grid = ZnR;
			grid.Visibility = Visibility.Visible;
			AddHeadersT1Sn(grid);
			List<CSite> ls = Test.Sites;
			_ = Row;
			int row = Row;
			for (int i = 0; i < ls.Count; i++)
			{
				int columnStart;
				if (ls[i].Region.IsAttribute(eRegionAttribute.Right))
				{
					columnStart = 0;
				}
				else
				{
					// The left block starts after the right block (2 + 2H + 1 columns) and the
					// 75-wide spacer. With H headers, its label column is 5+2H and its data starts
					// at 6+2H, matching AddHeadersT1Sn.
					columnStart = 4 + Test.Headers1.Count * 2;
				}
				// Every site takes the next row, whether or not it has values, so a site with no
				// values leaves an empty row.
				AddSiteRowT1Sn(grid, ls[i], row++, columnStart + 2, 2, columnStart + 1, ":");
			}
		}

		/// <summary>
		/// Column layout: 0 is a 5-wide strip, 1 holds the site label, 2 is a 10-wide gap, then one
		/// column per header (two with HorizontalABI), then a 5-wide closing column. For example,
		/// with three headers and HorizontalABI, pressures are at 3, 5 and 7 and indexes at 4, 6
		/// and 8.
		/// </summary>
		private void AddHeadersZn(Grid ctlTest, Brush Background, string HeaderRightLeft, bool HorizontalABI)
		{
			if (Test.Headers1 != null)
			{
				headerCount = Test.Headers1.Count;
				RowGridUnitType = GridUnitType.Auto;
				ColGridUnitType = GridUnitType.Auto;

				RowDefinitionX(ctlTest, GridUnitType.Auto);
				int columnIndex = 0;
				// The empty label in column 0 spans 20 columns to paint the background behind the
				// header row.
				Grid.SetColumnSpan(ColumnDefinitionFixed(ctlTest, 5, 0, columnIndex++, Background), 20);
				Thickness thickDataCol = MarginColumnDefault;

				ColumnDefinitionX(ctlTest, GridUnitType.Auto);
				// Turns null into an empty label.
				if (string.IsNullOrEmpty(HeaderRightLeft)) HeaderRightLeft = "";
				rptHelpers.AddHeaderLabel(ctlTest, 0, columnIndex++, 0, HeaderRightLeft, Background, 0, thickDataCol);
				ColumnDefinitionFixed(ctlTest, 10, 0, columnIndex++, Background);

				//column for each header
				foreach (string s in Test.Headers1)
				{
					ColumnDefinitionData(ctlTest, ColGridUnitType);
					rptHelpers.AddHeaderLabel(ctlTest, 0, columnIndex, 0, s, Background, 0, thickDataCol);
					columnIndex++;
					if (HorizontalABI)
					{
						ColumnDefinitionData(ctlTest, GridUnitType.Auto);
						columnIndex++;
					}
				}

				ColumnDefinitionFixed(ctlTest, 5, 0, columnIndex, Background);
				// Row 0 holds the headers, so site rows start at 1.
				Row = 1;
			}
		}
		/// <summary>
		/// Creates three header rows and, for j = 0 (right) and j = 1 (left), a block made of a
		/// 5-wide strip, an Auto label column, two data columns per header and a closing 5-wide
		/// column. A 75-wide spacer goes before the left block.
		/// </summary>
		private void AddHeadersT1Sn(Grid ctlTest)
		{
			RowDefinitionX(ctlTest, GridUnitType.Auto);
			RowDefinitionX(ctlTest, GridUnitType.Auto);
			RowDefinitionX(ctlTest, GridUnitType.Auto);
			RowGridUnitType = GridUnitType.Auto;
			ColGridUnitType = GridUnitType.Auto;
			int column = 0;
			for (int j = 0; j < 2; j++)
			{
				if (j > 0)
					ColumnDefinitionFixed(ctlTest, 75, 0, column++, Brushes.Transparent);
				Brush bs;
				bs = Brushes.LightGray;
				TextBlock txt = ColumnDefinitionFixed(ctlTest, 5, 2, column++, bs);
				ColumnDefinitionX(ctlTest, GridUnitType.Auto);
				column++;
				for (int i = 0; i < Test.Headers1.Count; i++)
				{
					ColumnDefinitionData(ctlTest, ColGridUnitType);
					ColumnDefinitionData(ctlTest, ColGridUnitType);
					column += 2;
				}
				ColumnDefinitionFixed(ctlTest, 5, 2, column++, bs);
				// Stretches the gray strip in header row 2 from the block's first column across
				// the running column count.
				Grid.SetColumnSpan(txt, column);


				AddHeadersT1Sn(ctlTest, j);
			}
			// Data rows start after the three header rows.
			Row = 3;
		}
		private void AddHeadersT1Sn(Grid ctlTest, int side)
		{
			ctlTest.ShowGridLines = true;
			// The first data column of each block: 2 on the right, and 6 + 2H on the left after
			// the right block and spacer.
			int column = side == 0 ? 2 : 6 + Test.Headers1.Count * 2;
			Brush bs;
			bs = Brushes.LightGray;
			Thickness thickDataCol = MarginColumnDefault;

			TextBlock t = rptHelpers.AddHeaderLabel(ctlTest, 0, column, 0, side == 0 ? "Right" : "Left", bs, 0, thickDataCol);
			Grid.SetColumnSpan(t, Test.Headers1.Count * 2);
			t.TextAlignment = TextAlignment.Right;
			if (Test.Headers0 != null && Test.Headers0.Count > 0)
				Grid.SetColumnSpan(rptHelpers.AddHeaderLabel(ctlTest, 1, column, 0, Test.Headers0[0], side == 0 ? Brushes.Transparent : Brushes.Transparent, 0, thickDataCol), Math.Max(1, (Test.Headers1.Count - 1) * 2));
			foreach (string s in Test.Headers1)
			{
				TextBlock txt = rptHelpers.AddHeaderLabel(ctlTest, 2, column, 0, s, bs, 0, thickDataCol);
				column += 2;
				Grid.SetColumnSpan(txt, 2);
			}


		}

		private void ColumnDefinitionX(Grid ctlTest, GridUnitType gridUnitType)
		{
			ColumnDefinition colDef = new ColumnDefinition
			{
				Width = new GridLength(1, gridUnitType)
			};
			ctlTest.ColumnDefinitions.Add(colDef);
		}
		private void ColumnDefinitionFixed(Grid ctlTest, double colWidth)
		{
			ColumnDefinition colDef = new ColumnDefinition
			{
				Width = new GridLength(colWidth)
			};
			ctlTest.ColumnDefinitions.Add(colDef);

		}
		/// <summary>
		/// Adds a fixed-width column and an empty coloured label at (row, column). The caller must
		/// pass the index of the column just added. The label is returned so the caller can span
		/// it.
		/// </summary>
		private TextBlock ColumnDefinitionFixed(Grid ctlTest, double colWidth, int row, int column, Brush Background)
		{
			ColumnDefinitionFixed(ctlTest, colWidth);
			return rptHelpers.AddHeaderLabel(ctlTest, row, column, 0, "", Background);
		}
		/// <summary>
		/// Uses the given unit type only in ECG mode; all other modes get Auto.
		/// </summary>
		private void ColumnDefinitionData(Grid ctlTest, GridUnitType ColGridUnitType)
		{
			ColumnDefinitionX(ctlTest, AcquireMode == eAcquireMode.ECG ? ColGridUnitType : GridUnitType.Auto);
		}
		private void RowDefinitionX(Grid ctlTest, GridUnitType gridUnitType)
		{
			RowDefinitionX(ctlTest, gridUnitType, 1);
		}

		/// <summary>
		/// With Star and 1, this row takes a share of any leftover height instead of sizing to its
		/// content.
		/// </summary>
		private void RowDefinitionX(Grid ctlTest, GridUnitType gridUnitType, double gridUnitValue)
		{
			RowDefinition colDef = new RowDefinition
			{
				Height = new GridLength(gridUnitValue, gridUnitType)
			};
			ctlTest.RowDefinitions.Add(colDef);
		}

		/// <summary>
		/// Writes "location:" in bold at Col and the left-aligned text two columns to the right.
		/// </summary>
		private void AddRowZ1(string location, string text, int Row, int Col)
		{
			rptHelpers.AddSiteElement(Z1, new TextBlock { Text = $"{location}:", FontWeight = FontWeights.Bold, Margin = MarginColumnDefault }, Row, Col);
			rptHelpers.AddSiteElement(Z1, new TextBlock { Text = $"{text}", HorizontalAlignment = HorizontalAlignment.Left, Margin = MarginColumnDefault }, Row, Col + 2);

		}
		/// <summary>
		/// The pressure is right-aligned at Col+2, and the index, when present, follows at Col+3 as
		/// " - index".
		/// </summary>
		private void AddRowZ1(string location, string pressure, string BI, int Row, int Col)
		{
			rptHelpers.AddSiteElement(Z1, new TextBlock { Text = $"{location}:", FontWeight = FontWeights.Bold, Margin = MarginColumnDefault }, Row, Col);
			rptHelpers.AddSiteElement(Z1, new TextBlock { Text = $"{pressure}", HorizontalAlignment = HorizontalAlignment.Right, Margin = MarginColumnDefault }, Row, Col + 2);
			if (!string.IsNullOrWhiteSpace(BI)) rptHelpers.AddSiteElement(Z1, new TextBlock { Text = $" - {BI}" }, Row, Col + 3);
		}
		private void AddSiteRowZn(Grid ctlTest, Brush brush, CSite Site, int row)
		{
			AddSiteRowZn(ctlTest, brush, Site, row, GridUnitType.Auto, true);
		}
		/// <summary>
		/// displayPrefixRL is passed to CcvtLabelRegion.GetLabelRegion along with the region to
		/// build the label.
		/// </summary>
		private void AddSiteRowZn(Grid ctlTest, Brush brush, CSite Site, int row, GridUnitType gridUnitType, bool displayPrefixRL)
		{
			AddSiteRowZn(ctlTest, brush, CcvtLabelRegion.GetLabelRegion(Site.Region, displayPrefixRL), row, gridUnitType);
		}
		/// <summary>
		/// Each call appends one row definition, so callers must pass rows in order, one after
		/// another, for the label to land in the row just defined. The label goes in column 1, the
		/// Auto label column of AddHeadersZn.
		/// </summary>
		private void AddSiteRowZn(Grid ctlTest, Brush brush, string location, int row, GridUnitType gridUnitType)
		{
			RowDefinitionX(ctlTest, gridUnitType);
			string sLocation = location + ":";
			rptHelpers.AddSiteElement(ctlTest, new TextBlock { Text = sLocation, FontWeight = FontWeights.Bold, Foreground = brush }, row, 1);
		}
		/// <summary>
		/// Places one site's pressures across the headers (one slot if Headers1 is null) at
		/// columnStart + i * colsPerPressure, with the index in the next column. For example,
		/// columnStart 8 and colsPerPressure 3 put header 1 at column 11 and its index at 12. It
		/// returns whether any pressure or index was found.
		/// </summary>
		public bool AddSiteRowT1Sn(Grid ctlTest, CSite Site, int row, int columnStart, int colsPerPressure, int columnLabel, string headerSuffix, int[] colCount = null)
		{
			bool hasValue = false;
			int hc = Test.Headers1 == null ? 1 : Test.Headers1.Count;
			for (int i = 0; i < hc; i++)
			{
				int columnTemp = columnStart + i * colsPerPressure;
				string pressure = null, BI = null;
				Test.CalculatePressureBI(CGlobalsLORSADEX.ConfigSettings, doc.Study, Site, i, ref pressure, ref BI);
				if (!string.IsNullOrWhiteSpace(pressure) || !string.IsNullOrWhiteSpace(BI))
				{
					hasValue = true;
					// The length check ignores counts for headers beyond the array.
					if (colCount != null && colCount.Length > i) colCount[i]++;
					rptHelpers.AddSiteElement(ctlTest, new TextBlock { Text = $"{pressure}", TextAlignment = TextAlignment.Center, Margin = MarginColumnDefault }, row, columnTemp);
					if (!string.IsNullOrWhiteSpace(BI)) rptHelpers.AddSiteElement(ctlTest, new TextBlock { Text = $" - {BI}" }, row, columnTemp + 1);
				}
			}
			if (hasValue)
			{
				// Adds row definitions until Row passes this row, so rows skipped earlier also get
				// definitions.
				while (Row <= row) { Row++; RowDefinitionX(ctlTest, GridUnitType.Auto); }
				string labelSite = CcvtLabelRegion.GetLabelRegion(Site.Region, false) + headerSuffix;
				rptHelpers.AddSiteElement(ctlTest, new TextBlock { Text = $"{labelSite}", FontWeight = FontWeights.Bold, Margin = MarginColumnDefault }, row, columnLabel);
			}
			return hasValue;
		}

		/// <summary>
		/// The pressures under the body diagram: per right site a row with its pressure, the
		/// location and the pressure of its left buddy, and a gray row with their indexes
		/// (SetPressureBodyRowBI) where there are any.
		/// </summary>
		public void InitPressuresBody(Panel panel)
		{
			Grid grid = new Grid();
			for (int c = 0; c < 7; c++)
				ColumnDefinitionX(grid, GridUnitType.Auto);
			// Row is reset because this grid is separate from the one the constructor built.
			Row = 0;
			// A null test gives an empty list, so only an empty grid is added.
			List<CSite> ls = Test?.Sites ?? new List<CSite>();
			foreach (CSite Site in ls)
			{
				if (!Site.Region.IsAttribute(eRegionAttribute.Right))
					continue;
				CSite SiteBuddy = rptHelpers.FindBuddySite(ls, Site);
				string rPressure = null, rBI = null, lPressure = null, lBI = null;
				Test.CalculatePressureBI(CGlobalsLORSADEX.ConfigSettings, doc.Study, Site, 0, ref rPressure, ref rBI);
				// Without a buddy, the left pressure and index stay null and are shown as blanks.
				if (SiteBuddy != null)
					Test.CalculatePressureBI(CGlobalsLORSADEX.ConfigSettings, doc.Study, SiteBuddy, 0, ref lPressure, ref lBI);
				if (string.IsNullOrWhiteSpace(rPressure) && string.IsNullOrWhiteSpace(lPressure))
					continue;
				RowDefinitionX(grid, GridUnitType.Auto);
				rptHelpers.AddSiteElement(grid, new TextBlock { Text = rPressure, TextAlignment = TextAlignment.Center, Margin = MarginColumnDefault }, Row, 1);
				rptHelpers.AddSiteElement(grid, new TextBlock { Text = Site.Region.Description, FontWeight = FontWeights.Bold, Margin = MarginColumnDefault }, Row, 3);
				rptHelpers.AddSiteElement(grid, new TextBlock { Text = lPressure, TextAlignment = TextAlignment.Center, Margin = MarginColumnDefault }, Row, 6);
				Row++;
				// Row has already moved past the pressure row, so the index row goes directly
				// below it.
				if (!string.IsNullOrWhiteSpace(rBI) || !string.IsNullOrWhiteSpace(lBI))
					SetPressureBodyRowBI(grid, Row, "Index", rBI, lBI);
			}
			panel.Children.Add(grid);
		}

		/// <summary>
		/// Fills the data columns of the site rows that AddSiteRowZn labelled: per header the
		/// pressure (column 3 on, as AddHeadersZn lays them out), with its index beside it when
		/// HorizontalABI. With rowsBI the indexes go instead into the rows that repeat the sites
		/// after the first below the separator. Each pressure is also a point of the graph.
		/// </summary>
		private void AddSiteColZn(Grid ctlTest, rptExerciseGraph graph, List<CSite> sitesUsed, int rowStart, int headerCount, bool HorizontalABI, bool rowsBI)
		{
			// At least one header column is filled even when no headers were counted.
			int hc = headerCount > 0 ? headerCount : 1;
			// Index rows start after all site rows and the separator. For example, with rowStart 1
			// and three sites, the separator is row 4, and sites 1 and 2 write their indexes into
			// rows 5 and 6, the repeated labels from InitPressuresTnS1Fold.
			int rowBIStart = rowStart + sitesUsed.Count + 1;
			for (int s = 0; s < sitesUsed.Count; s++)
			{
				CSite Site = sitesUsed[s];
				Brush brush = Site.Region.IsLocation(eRegionLocation.BloodPressure) ? Brushes.Blue
					: Site.Region.IsAttribute(eRegionAttribute.Right) ? Brushes.Red
					: Site.Region.IsAttribute(eRegionAttribute.Left) ? Brushes.Green : Brushes.Black;
				for (int i = 0; i < hc; i++)
				{
					// Data starts at column 3, after the strip, label and gap columns; with
					// HorizontalABI every header takes two columns.
					int column = 3 + (HorizontalABI ? i * 2 : i);
					string pressure = null, BI = null;
					Test.CalculatePressureBI(CGlobalsLORSADEX.ConfigSettings, doc.Study, Site, i, ref pressure, ref BI);
					rptHelpers.AddSiteElement(ctlTest, new TextBlock { Text = $"{pressure}", TextAlignment = TextAlignment.Center, Margin = MarginColumnDefault }, rowStart + s, column);
					if (!string.IsNullOrWhiteSpace(BI))
					{
						if (HorizontalABI)
							rptHelpers.AddSiteElement(ctlTest, new TextBlock { Text = $" - {BI}" }, rowStart + s, column + 1);
						else if (rowsBI && s > 0)
							rptHelpers.AddSiteElement(ctlTest, new TextBlock { Text = $"{BI}", TextAlignment = TextAlignment.Center, Margin = MarginColumnDefault }, rowBIStart + s - 1, column);
					}
					if (graph != null)
					{
						// Only the leading digits count. For example, "120 (x)" gives 120, while a
						// blank pressure or one that starts with a non-digit gives no digits, and
						// the point is added as -1.
						string digits = new string((pressure ?? "").Trim().TakeWhile(char.IsDigit).ToArray());
						graph.AddPressurePoint(Site, brush, double.TryParse(digits, out double p) ? p : -1);
					}
				}
			}
		}
	}
}
