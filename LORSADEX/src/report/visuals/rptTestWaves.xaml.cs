/*
 * Builds printable report pages that lay out a test's compound waveforms as rptWave tiles in the
 * grids of this XAML control. CreateReport makes one control per page and calls CreateReportPages
 * with a rising page index until a call returns 0 (last page) or a negative value (no report).
 * Each call picks a layout by test type first, else by view type. The layout methods share the Row
 * property as the next free grid row. They place tiles through SetWave, which returns 1 or 0 so
 * callers can count placements.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

using System.Collections.Generic;

using lorsadex.data;
using lorsadex.data.scope.wave;
using lorsadex.data.study;

namespace lorsadex.report.visuals {
	public partial class rptTestWaves : UserControl {
		public rptTestWaves() {
			InitializeComponent();
			// Binding to itself lets the XAML read this control's own properties such as doc, Test
			// and page.
			this.DataContext = this;
		}

		/// <summary>
		/// Returns null when the test has no sites or no COMPOUND mode, or when any page returns a
		/// negative value; acquireModesReported still keeps the flags ORed from pages built before
		/// that.
		/// </summary>
		public static List<FrameworkElement> CreateReport(CDocument doc, CTest Test, out eAcquireMode acquireModesReported) {
			acquireModesReported = 0;

			if (Test == null || Test.Sites == null || (Test.AcquireModeAvailable & eAcquireMode.COMPOUND) == 0)
				return null;


			List<FrameworkElement> reports = new List<FrameworkElement>();
			// The loop has no condition and ends only on a page's return value; a palmar test with
			// right and left data gives 1 on page 0, then 0 on page 1, so two controls are
			// returned.
			for (int page = 0;; page++) {
				var rpt = new rptTestWaves();
				reports.Add(rpt);

				int value = rpt.CreateReportPages(doc, Test, page);

				acquireModesReported |= rpt.AcquireModesReported;

				if (value < 0)
					return null;
				if (value == 0)
					break;
			}

			return reports;
		}

		/// <summary>
		/// Returns -1 for an unusable test, -2 from the exercise layout when too few waves were
		/// placed, 1 when a palmar layout needs a further page, and otherwise 0. The doc, Test and
		/// page state is stored before the check so the layout methods can read it.
		/// </summary>
		public int CreateReportPages(CDocument doc, CTest Test, int page) {
			this.doc = doc;
			this.Test = Test;
			this.page = page;
			this.AcquireModesReported = 0;
			if (Test == null || Test.Sites == null || (Test.AcquireModeAvailable & eAcquireMode.COMPOUND) == 0)
				return -1;

			this.AcquireModesReported |= eAcquireMode.COMPOUND;
			TestHeaderText();

			// Test type wins over view type: the cases listed here return without reaching the
			// TestViewType switch.
			switch (Test.TestType) {
				case eTestType.EpotMvcL:
				case eTestType.EpotMvcR:
				case eTestType.RomePotMvcL:
				case eTestType.RomePotMvcR:
					InitWavesZ1Body();
					this.AcquireModesReported |= eAcquireMode.FRAME;
					return 0;
				case eTestType.StrengthExercise:
					return InitWavesExercise();
				case eTestType.PenileTimulation:
					InitWavesPenile();
					return 0;
				case eTestType.StealTest:
					InitWavesSteal();
					return 0;
			}

			// A view type not listed here yields a page with only the header and returns 0.
			switch (Test.TestViewType) {
				case eTestViewType.TestResting:
					InitWavesZ1(2);
					break;
				case eTestViewType.TestResting1Wave:
					InitWavesZn();
					break;
				case eTestViewType.TestPalmarHyper:
				case eTestViewType.TestSymmetry:
					return InitWavesPalmar();
			}

			return 0;
		}

		public CDocument doc { get; set; }
		public CTest Test { get; set; }
		public int page { get; set; }
		public int Row { get; set; }
		public eAcquireMode AcquireModesReported { get; set; }

		/// <summary>
		/// The MVC/pot types show the test name alone; all other types put the study name first.
		/// </summary>
		void TestHeaderText() {

			switch (Test.TestType) {
				case eTestType.EpotMvcL:
				case eTestType.EpotMvcR:
				case eTestType.RomePotMvcL:
				case eTestType.RomePotMvcR:
					TestHeader.Text = string.Format("{0} Waveforms", Test.TestName);
					break;
				case eTestType.Strength:
				case eTestType.StrengthExercise:
				case eTestType.Neurologic:
				default:
					TestHeader.Text = string.Format("{0} {1} Waveforms", Test.StudyName, Test.TestName);
					break;
			}
		}

		/// <summary>
		/// Keeps only the sites whose ImportResting equals the filter and whose site data has
		/// compound waves at DataIndex; the list is empty, never null, when the test or its sites
		/// are null.
		/// </summary>
		List<CSite> GetSitesWithWaveData(CTest test, eTestType ImportRestingFilter, int DataIndex) {
			List<CSite> sites = new List<CSite>();
			if (test != null && test.Sites != null) {
				foreach (var s in test.Sites) {
					if (s != null && s.ImportResting == ImportRestingFilter) {
						var sd = test.GetSiteData(s);
						if (sd != null) {
							if (sd.GetWaves(eAcquireMode.COMPOUND, DataIndex) != null) {
								sites.Add(s);
							}
						}
					}
				}
			}

			return sites;
		}

		/// <summary>
		/// Adds a legs diagram (pressures taken with the RomeL test) or an arms diagram (with the
		/// Ape1L test) in column 1. SetPressuresWaves then picks 2 wave indices per site when it
		/// returns true and 10 when it returns false.
		/// </summary>
		void InitWavesZ1Body() {
			var g = Z1Body;

			bool pressurePercent = true;
			switch (Test.TestType) {
				case eTestType.EpotMvcL:
				case eTestType.EpotMvcR:
					var legs = new rptLegs(doc);
					pressurePercent = legs.SetPressuresWaves(doc.Study, doc.Study.Tests.GetTest(eTestType.RomeL, false), Test);
					Grid.SetRow(Z1Body, Row > 6 ? 2 : 1);
					rptHelpers.AddSiteElement(g, legs, 0, 1, 0);
					break;
				case eTestType.RomePotMvcL:
				case eTestType.RomePotMvcR:
					var arms = new rptArms(doc);
					pressurePercent = arms.SetPressuresWaves(doc.Study, doc.Study.Tests.GetTest(eTestType.Ape1L, false), Test);
					Grid.SetRow(Z1Body, Row > 6 ? 2 : 1);
					rptHelpers.AddSiteElement(g, arms, 0, 1, 0);
					break;
			}

			InitWavesZ1(pressurePercent ? 2 : 10);
		}

		/// <summary>
		/// Maps a region location to a fixed row from 0 to 8; the FPB and DigV rows exist only for
		/// the right side, and every other location falls to row 8.
		/// </summary>
		int GetRow(CRegion region) {
			switch (region.Location) {
				case eRegionLocation.Right_DeltAnt_C5: // Right Front shoulder
				case eRegionLocation.Left_DeltAnt_C5: // Left Front Shoulder
					return 0; // Main Row
				case eRegionLocation.Right_Tric_C7: // Right Tric
				case eRegionLocation.Left_Tric_C7: // Left Tric
					return 1;

				case eRegionLocation.Right_Med_C8: // Right Finger FDS index C8/T1
				case eRegionLocation.Left_Med_C8: // Left Finger FDS index C8/T1
					return 2;
				case eRegionLocation.Right_Med_T1:
				case eRegionLocation.Left_Med_T1:
					return 3;
				case eRegionLocation.Right_AbPol_T1: // Right Hypo C8/T1
				case eRegionLocation.Left_AbPol_T1: // Left Hypo C8/T1
					return 4;

				case eRegionLocation.Right_FDI_C8: // Right FDI
				case eRegionLocation.Left_FDI_C8: // Left FDI
					return 5;

				case eRegionLocation.Right_FPB_C8: // Right Thenar C8/T1
					return 6;

				case eRegionLocation.Right_DigV: // Right DigV
					return 7;
				default:
					return 8; // other row
			}
		}

		/// <summary>
		/// Tries data indices 0 to 10 for each site and packs the placed waves four per row in Zn4.
		/// For example, a site with 6 waves fills 4 tiles in one row and 2 in the next, so Row
		/// advances by 2. The next site then starts on a fresh row.
		/// </summary>
		void InitWavesZn() {
			var zn = Zn4;
			zn.Visibility = Visibility.Visible;

			var sites = Test.Sites;
			Row = 0;

			for (int s = 0; s < sites.Count; s++) {
				int j = 0;

				var site = sites[s];

				for (int i = 0; i < 11; i++) {
					if (SetWave(zn, Test, site, Row, j, i) > 0) {
						j++;
						if (j >= 4) {
							j = 0;
							Row++;
						}
					}
				}

				if (j > 0) // last row incomplete
					Row++;
			}
		}

		/// <summary>
		/// Right sites (ImportResting EpotMvcR) are stacked first, then left sites, through the
		/// shared row and col counters that start at 1, so the left group continues below the right
		/// one. Only sites with a wave at data index 1 qualify. The result stays -2 unless one
		/// group places more than one wave.
		/// </summary>
		int InitWavesExercise() {
			int ret = -2;

			var g = Z1;
			g.Visibility = Visibility.Visible;

			var sites = Test.Sites;

			int row = 1;
			int col = 1;

			var sitesWithWaves = GetSitesWithWaveData(Test, eTestType.EpotMvcR, 1);
			if (sitesWithWaves != null && sitesWithWaves.Count > 0) {
				if (InitWavesExercise(g, sitesWithWaves, ref row, ref col) > 1) {
					ret = 0;
				}
			}

			sitesWithWaves = GetSitesWithWaveData(Test, eTestType.EpotMvcL, 1);
			if (sitesWithWaves != null && sitesWithWaves.Count > 0) {
				if (InitWavesExercise(g, sitesWithWaves, ref row, ref col) > 1) {
					ret = 0;
				}
			}

			// Row becomes the taller column's next free row: if column 0 ends at 4 and column 1 at
			// 3, Row is 4 and row definitions from 4 on are removed.
			Row = Math.Max(row, col);
			if (g.RowDefinitions.Count > Row) {
				g.RowDefinitions.RemoveRange(Row, g.RowDefinitions.Count - Row);
			}

			return ret;
		}

		/// <summary>
		/// Headers go in row 0 at columns 0, 2, 4, and so on. Each site's data index 0 goes in
		/// column 0 and index 1 in column 2. A row is used only when at least one of the two was
		/// placed.
		/// </summary>
		void InitWavesPenile() {
			var g = Z1;
			g.Visibility = Visibility.Visible;

			var sites = Test.Sites;

			int col = 0;
			foreach (string header in Test.Headers1) {
				var label = rptHelpers.AddHeaderLabel(g, 0, col, 0, header, Brushes.Transparent);
				label.TextAlignment = TextAlignment.Center;
				col += 2;
			}

			Row = 1;

			for (int s = 0; s < sites.Count; s++) {
				var site = sites[s];

				if (SetWave(g, Test, site, Row, 0, 0) + SetWave(g, Test, site, Row, 2, 1) > 0) {
					Row++;
				}
			}
		}

		/// <summary>
		/// Each header is written twice, in columns i and i + 2. Every right-side site is paired
		/// with its buddy site: the right site's indices 0 and 1 go to columns 0 and 1, and the
		/// buddy's to columns 2 and 3.
		/// </summary>
		void InitWavesSteal() {
			var g = T1Sn;
			g.Visibility = Visibility.Visible;

			for (int i = 0; i < Test.Headers1.Count; i++) {
				for(int j = 0; j < 2; j++) { 
					var label = rptHelpers.AddHeaderLabel(g, 0, i + j * 2, 0, Test.Headers1[i], Brushes.Transparent);
					label.TextAlignment = TextAlignment.Center;
				}
			}

			var sites = Test.Sites;
			Row = 1;
			var colWaves = new int[4];
			int maxWaves = 0;

			foreach (var site in Test.Sites) {
				if(site.Region.IsAttribute(eRegionAttribute.RIGHT)) {
					var leftSite = rptHelpers.FindBuddySite(sites, site);
					colWaves[0] += SetWave(g, Test, site, Row, 0, 0);
					colWaves[1] += SetWave(g, Test, site, Row, 1, 1);
					colWaves[2] += SetWave(g, Test, leftSite, Row, 2, 0);
					colWaves[3] += SetWave(g, Test, leftSite, Row, 3, 1);
					int total = colWaves[0] + colWaves[1] + colWaves[2] + colWaves[3];
					// The running total changes only when this pair placed at least one wave, so
					// an empty pair reuses the same row.
					if(maxWaves != total) {
						maxWaves = total;
						Row++;
					}
				}
			}

			// Columns that received no wave, and every column past the fourth, are collapsed to
			// zero width.
			for(int j = 0; j < colWaves.Length; j++) {
				if(colWaves[j] == 0) {
					g.ColumnDefinitions[j].Width = new GridLength(0);
				}
			}
			for (int j = colWaves.Length; j < g.ColumnDefinitions.Count; j++) {
				g.ColumnDefinitions[j].Width = new GridLength(0);
			}
		}

		/// <summary>
		/// Page 0 shows right sites and page 1 shows left ones; page 0 switches to left when no
		/// right site has compound data. Waves wider than 125 mm are counted per header index. When
		/// any are found, each such index gets its own block in column 0; otherwise one block shows
		/// all columns.
		/// </summary>
		int InitWavesPalmar() {
			var g = T1Sn;
			g.Visibility = Visibility.Visible;

			if (page == 0 && !Test.HasDataSites(eAcquireMode.COMPOUND, eRegionAttribute.RIGHT)) {
				page = 1;
			}

			eRegionAttribute col = page == 0 ? eRegionAttribute.RIGHT : eRegionAttribute.LEFT;

			Row = 0;
			var sites = Test.Sites;

			bool wideWaveFound = false;
			int[] eachColumn = new int[Test.Headers1.Count];
			for (int s = 0; s < sites.Count; s++) {
				var site = sites[s];
				if (site.Region.IsAttribute(col)) {
					for(int i = 0; i < Test.Headers1.Count; i++) {
						var wave = GetWave(Test, site, i);
						if(wave != null) {
							if(wave.GridSizeWidthMM > 125) {
								wideWaveFound = true;
								eachColumn[i]++;
							}
						}
					}
				}
			}
			if(wideWaveFound) {
				for (int i = 0; i < Test.Headers1.Count; i++) {
					if(eachColumn[i] > 0)
						InitWavesPalmarColumn(i, col);
				}
			} else {
				InitWavesPalmarColumn(-1, col);
			}

			// Asks CreateReport for a second page for the left side, but only when page 0 really
			// showed the right side.
			if (page == 0 && Test.HasDataSites(eAcquireMode.COMPOUND, eRegionAttribute.LEFT))
				return 1;

			return 0;
		}

		/// <summary>
		/// Writes a Right or Left title spanning the header columns only when there are exactly two
		/// headers. The column headers follow, then one row per matching site that places at least
		/// one wave. Columns with no waves, and columns past the header count, get zero width.
		/// </summary>
		void InitWavesPalmarColumn(int colLimit, eRegionAttribute regionAttribute) {
			var g = T1Sn;

			if (Test.Headers1.Count == 2) {
				string t1;
				if (regionAttribute == eRegionAttribute.RIGHT) {
					t1 = "Right";
				} else if (regionAttribute == eRegionAttribute.LEFT) {
					t1 = "Left";
				} else {
					t1 = "";
				}
				var label = rptHelpers.AddHeaderLabel(g, Row, 0, Test.Headers1.Count, t1, Brushes.Transparent);
				label.TextAlignment = TextAlignment.Center;
			}

			for (int i = 0; i < Test.Headers1.Count; i++) {
				int trueColIndex = GetColMap(colLimit, i);
				if (trueColIndex >= 0) {
					var label = rptHelpers.AddHeaderLabel(g, Row, trueColIndex, 0, Test.Headers1[i], Brushes.Transparent);
					label.TextAlignment = TextAlignment.Center;
				}
			}

			Row++;

			var sites = Test.Sites;

			// Test each wave type for content across all waves from all selected sites
			// Zero count on a wave header column means hide the columns for that waveform
			int[] eachColumn = new int[Test.Headers1.Count];
			for (int s = 0; s < sites.Count; s++) {
				var site = sites[s];
				if (site.Region.IsAttribute(regionAttribute)) {
					int wavesInRow = 0;
					for (int i = 0; i < Test.Headers1.Count; i++) {
						int trueColIndex = GetColMap(colLimit, i);
						if (trueColIndex >= 0) {
							int c = SetWave(g, Test, site, Row, trueColIndex, i);
							wavesInRow += c;
							eachColumn[trueColIndex] += c;
						}
					}
					if (wavesInRow > 0)
						Row++;
				}
			}

			for (int j = 0; j < g.ColumnDefinitions.Count; j++) {
				if (j >= eachColumn.Count() || eachColumn[j] == 0) {
					g.ColumnDefinitions[j].Width = new GridLength(0);
				}
			}
		}

		/// <summary>
		/// A negative colLimit keeps each index in its own column, so (-1, 2) gives 2. Otherwise
		/// only the chosen index is kept, moved to column 0: (1, 1) gives 0 and (1, 2) gives -1.
		/// </summary>
		int GetColMap(int colLimit, int col) {
			if (colLimit < 0)
				return col;
			if(colLimit == col)
				return 0;
			return -1;
		}

		/// <summary>
		/// Gives the site's compound-modality wave at that data index, or null when the site has no
		/// waves there.
		/// </summary>
		CWave GetWave(CTest test, CSite site, int index) {
			var waves = test.GetSiteWaves(doc.Study, site, index, eAcquireMode.COMPOUND);
			return waves == null ? null : waves.GetWave(eModality.Compound);
		}

		/// <summary>
		/// The Test and Row parameters hide the properties of the same name. The return value of 1
		/// or 0 is what callers add to their column and row counters.
		/// </summary>
		int SetWave(Grid grid, CTest Test, CSite Site, int Row, int Column, int index, string labelSpecial = null, double marginHeight = 2, double marginWidth = 1) {
			var waves = Test.GetSiteWaves(doc.Study, Site, index, eAcquireMode.COMPOUND);
			var wave = waves == null ? null : waves.GetWave(eModality.Compound);

			if (wave != null) {
				rptWave rpt = new rptWave();
				// The margin is replaced only when the requested values differ from the tile's own
				// top and left margin.
				if(marginHeight != rpt.Margin.Top || marginWidth != rpt.Margin.Left) {
					rpt.Margin = new Thickness(marginWidth, marginHeight, marginWidth, marginHeight);
				}
				rpt.SetData(Site, waves, wave);
				rpt.SetTextBottomLeft(labelSpecial);
				rptHelpers.AddSiteElement(grid, rpt, Row, Column, 0);
				return 1;
			}
			return 0;
		}	

		/// <summary>
		/// One row per site in Z1 with the site's waves of data index 0 up to waveCount - 1,
		/// four to a row; a site with no waves adds no row.
		/// </summary>
		void InitWavesZ1(int waveCount) {
			var g = Z1;
			g.Visibility = Visibility.Visible;

			var sites = Test.Sites;
			Row = 0;

			for (int s = 0; s < sites.Count; s++) {
				int col = 0;
				for (int i = 0; i < waveCount; i++) {
					// The row wraps once col reaches the grid's column count; with 4 columns and
					// waveCount 10, a site with every wave fills rows of 4, 4 and 2.
					if (col >= g.ColumnDefinitions.Count) {
						col = 0;
						Row++;
					}
					// RowZ1 first makes sure the row definition exists, then col moves on only if
					// a tile was placed.
					col += SetWave(g, Test, sites[s], RowZ1(g, Row), col, i);
				}
				if (col > 0)
					Row++;
			}
		}

		/// <summary>
		/// Stacks the sites' exercise waves: data index 0 down column 0 from row, index 1 down
		/// column 1 from col (both are the next free rows). Returns the number of waves placed.
		/// </summary>
		int InitWavesExercise(Grid g, List<CSite> sites, ref int row, ref int col) {
			int count = 0;
			foreach (var site in sites) {
				// row tracks the next free row of column 0, and col tracks the next free row of
				// column 1.
				int n = SetWave(g, Test, site, RowZ1(g, row), 0, 0);
				row += n;
				int m = SetWave(g, Test, site, RowZ1(g, col), 1, 1);
				col += m;
				count += n + m;
			}
			return count;
		}

		/// <summary>
		/// Adds row definitions to g until row exists.
		/// </summary>
		static int RowZ1(Grid g, int row) {
			// Each added row is Auto height, so a row's height follows its tiles.
			while (g.RowDefinitions.Count <= row)
				g.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			return row;
		}
	}
}
