/*
 * Draws the arm diagram of a report page: markers for the waveform sites of one test and pressure
 * text for another, placed on canvasBody, after which the canvas may be shifted and clipped.
 * SetPressuresWaves is the entry point. It seeds yTransform with the canvas height, lets SetWaves
 * lower it to the smallest marker top, hands the pressure test to rptTestText for ZPressureBody,
 * and then decides whether to move the canvas. SetPressures, CompareABI and DisplayPressure put
 * pressure and index text on the same canvas, fill the brachial and ABI string properties, and
 * also lower yTransform. The control is its own DataContext, so bindings resolve against these
 * properties.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using drabetia.share.utils;
using lorsadex.data.scope.wave;
using lorsadex.data.study;

namespace lorsadex.report.visuals
{
	public partial class rptArms : UserControl
	{
		/// <summary>
		/// Smallest canvas y at which anything was placed, seeded with the canvas height; after the
		/// passes it decides whether and how far canvasBody is shifted up.
		/// </summary>
		double yTransform;

		/// <summary>
		/// Static, so one brush is shared by every rptArms instance; it is built lazily when the
		/// first cuff is drawn.
		/// </summary>
		static RadialGradientBrush? cuffBrush;

		/// <summary>
		/// The control is its own DataContext, so bound values come from the properties below.
		/// </summary>
		public rptArms()
		{
			this.InitializeComponent();
			this.DataContext = this;
		}

		public rptArms(CDocument doc) : this()
		{
			this.doc = doc;
		}

		public CDocument doc { get; set; }
		public string? rBrachial { get; set; }
		public string? lBrachial { get; set; }
		public string? rABI { get; set; }
		public string? lABI { get; set; }

		/// <summary>
		/// Returns true only when the canvas was shifted and clipped. canvasBody must already have
		/// a Height, because that value seeds yTransform.
		/// </summary>
		internal bool SetPressuresWaves(CStudy? Study, CTest? TestPressures, CTest? TestWaves)
		{
			bool ret = false;

			this.yTransform = this.canvasBody.Height;

			// Runs before the shift test because it lowers yTransform to the smallest marker top.
			SetWaves(Study, TestWaves);

			// The pressure text is built by rptTestText into ZPressureBody, not on canvasBody.
			new rptTestText() { doc = doc, Test = TestPressures }.InitPressuresBody(this.ZPressureBody);

			// Every top in SetWaves is at most 130, so this branch runs only when no wave marker
			// was placed and the canvas is taller than 200. Example: Height 300 gives yTransform
			// 250, a shift of -250, a new Height of 50, and a clip of local y 250 to 300, which
			// the shift renders at 0 to 50.
			if (this.yTransform > 200)
			{
				// move the Arm graph up from the bottom so we can see the test text
				this.yTransform -= 50;
				var translateTransform = new TranslateTransform(0, -yTransform);
				canvasBody.RenderTransform = translateTransform;
				this.canvasBody.Height = canvasBody.Height - yTransform;
				// only show the image from the yTransform
				this.canvasBody.Clip = new RectangleGeometry(new Rect(0, yTransform, canvasBody.Width, canvasBody.Height));

				ret = true;
			}

			return ret;
		}

		/// <summary>
		/// Adds one marker for each site that has an artery wave: a filled polygon for cuff
		/// locations, otherwise a small circle. Locations without a case keep top at -1 and draw
		/// nothing.
		/// </summary>
		private void SetWaves(CStudy? Study, CTest? Test)
		{
			// Skips everything unless the test has sites and its available acquire modes include
			// Wave.
			if (Study == null || Test == null || Test.Sites == null || (Test.AcquireModeAvailable & eAcquireMode.Wave) == 0) return;

			foreach (var site in Test.Sites)
			{
				// Procedure sites take the smaller horizontal offset in each case below.
				bool IsProcedure = site.Region.IsAttribute(eRegionAttribute.ArterialProcedure);
				CWaves waves = Test.GetSiteWaves(Study, site, 0, eAcquireMode.Wave);
				if (waves?.GetWave(eModality.Artery) == null) continue; //No waves for this site

				int top = -1;		//-1 means we don't know where it is yet
				int diameter = 75;
				int margin = 15;
				bool SolidCircle = false;
				PointCollection? CuffImage = null;

				// Each case picks top, the horizontal offset held in diameter, and the circle size
				// held in margin. Example: a Brachial site that is not a procedure goes to top 60
				// and left 140, with a 15 by 15 circle.
				switch (site.Region.Location)
				{
					case eRegionLocation.Subclavian:
						top = 13;
						diameter = IsProcedure ? 90 : 110;
						break;

					case eRegionLocation.Axillary:
						top = 25;
						diameter = IsProcedure ? 75 : 125;
						break;

					case eRegionLocation.Brachial:
						top = 60;
						diameter = IsProcedure ? 60 : 140;
						break;

					case eRegionLocation.Radial:
						top = 100;
						diameter = IsProcedure ? 45 : 162;
						margin = 10;
						break;

					case eRegionLocation.Ulnar:
						top = 100;
						diameter = IsProcedure ? 55 : 152;
						margin = 10;
						break;

					case eRegionLocation.PalmarArchSuperficial:
					case eRegionLocation.PalmarArchDeep:
						top = 113;
						diameter = IsProcedure ? 43 : 163;
						margin = 10;
						break;

					case eRegionLocation.UpperArmHigh:
						top = 50;
						diameter = IsProcedure ? 62 : 134;
						// Point offsets are relative to the polygon's own origin, which is placed
						// at (diameter, top).
						CuffImage = new PointCollection();			// Cuff Diagnostic Image
						if (IsProcedure)
						{
							CuffImage.Add(new Point(00, 00));		// Top Left
							CuffImage.Add(new Point(19, +04));		// Top Right
							CuffImage.Add(new Point(15, +19));	// Bottom Right + arrow
							CuffImage.Add(new Point(-4, +15));		// Bottom Left + arrow left
						}
						else
						{
							CuffImage.Add(new Point(00, 00));		// Top Left
							CuffImage.Add(new Point(19, -04));		// Top Right
							CuffImage.Add(new Point(23, +11));	// Bottom Right + arrow
							CuffImage.Add(new Point(04, +15));	// Bottom Left + arrow left
						}
						break;

					case eRegionLocation.UpperArmLow:
						top = 76;
						diameter = IsProcedure ? 53 : 143;
						CuffImage = new PointCollection();			// Cuff Diagnostic Image
						if (IsProcedure)
						{
							CuffImage.Add(new Point(00, 00));		// Top Left
							CuffImage.Add(new Point(19, +04));		// Top Right
							CuffImage.Add(new Point(15, +19));	// Bottom Right + arrow
							CuffImage.Add(new Point(-4, +15));		// Bottom Left + arrow left
						}
						else
						{
							CuffImage.Add(new Point(00, 00));		// Top Left
							CuffImage.Add(new Point(19, -04));		// Top Right
							CuffImage.Add(new Point(23, +11));	// Bottom Right + arrow
							CuffImage.Add(new Point(04, +15));	// Bottom Left + arrow left
						}
						break;

					case eRegionLocation.DigitalIIIRight:
					case eRegionLocation.DigitalIVRight:
					case eRegionLocation.DigitalVRight:
						top = 130;
						diameter = IsProcedure ? 30 : 175;
						margin = 10;
						// Digital sites get a red-filled 10 by 10 circle.
						SolidCircle = true;
						break;

					case eRegionLocation.Forearm:
						top = 95;
						diameter = IsProcedure ? 50 : 150;
						CuffImage = new PointCollection();			// Paralelogram 
						if (IsProcedure)
						{
							CuffImage.Add(new Point(00, 00));				// Top Left
							CuffImage.Add(new Point(15, +3));		// Top Right
							CuffImage.Add(new Point(12, +13));		// Bottom Right
							CuffImage.Add(new Point(-3, +10));		// Bottom Left
						}
						else
						{
							CuffImage.Add(new Point(00, 00));				// Top Left
							CuffImage.Add(new Point(15, -3));		// Top Right
							CuffImage.Add(new Point(18, +7));		// Bottom Right
							CuffImage.Add(new Point(3, +10));		// Bottom Left
						}
						break;
				}

				if (top >= 0)
				{
					// Keeps yTransform at the smallest top drawn so far.
					if (yTransform > top)
						yTransform = top;

					// Only one cuff brush is ever created, so it can be retained for all the cuff images of the report
					if (CuffImage != null && CuffImage.Count > 0)
					{
						if (cuffBrush == null)
						{
							cuffBrush = new RadialGradientBrush();
							cuffBrush.GradientOrigin = new Point(0.5, 0.5);
							cuffBrush.GradientStops.Add(new GradientStop(Colors.Blue, 0.0));
							cuffBrush.GradientStops.Add(new GradientStop(Colors.DarkBlue, 1.0));
						}
						var cuff = new Polygon();
						cuff.Points = CuffImage;
						cuff.Fill = cuffBrush;
						Canvas.SetTop(cuff, top);
						// The diameter value is used here as the left offset on the canvas, not as
						// a size.
						Canvas.SetLeft(cuff, diameter);
						this.canvasBody.Children.Add(cuff);
					}
					else
					{
						// margin is used as the circle's width and height.
						var ellipse = new Ellipse() { Width = margin, Height = margin };
						ellipse.Stroke = Brushes.Blue;
						ellipse.StrokeThickness = 2;
						if (SolidCircle)
							ellipse.Fill = Brushes.Red;
						Canvas.SetTop(ellipse, top);
						Canvas.SetLeft(ellipse, diameter);
						this.canvasBody.Children.Add(ellipse);
					}
				}
			}
		}

		/// <summary>
		/// For each procedure site, takes the right value from that site and the left value from
		/// its buddy site, then writes both as text on the canvas. Brachial values go only into
		/// rBrachial and lBrachial. Radial and ulnar indexes also update rABI and lABI.
		/// </summary>
		private void SetPressures(CStudy? Study, CTest? Test)
		{
			if (Study == null || Test == null || Test.Sites == null || (Test.AcquireModeAvailable & eAcquireMode.Pressures) == 0) return;

			// Collect all pressures
			List<CSite> sites = Test.Sites;
			string? rPressure = null, rBI = null, lPressure = null, lBI = null;

			for (int i = 0; i < sites.Count; i++)
			{
				if (sites[i].Region.IsAttribute(eRegionAttribute.ArterialProcedure))
				{
					CSite rSite = sites[i];
					Test.CalculatePressureBI(CGlobalsLORSADEX.ConfigSettings, Study, rSite, 0, ref rPressure, ref rBI);
					// The buddy site is looked up in the same site list and supplies the left-side
					// pressure and index.
					CSite lSite = rptHelpers.FindBuddySite(sites, rSite);
					Test.CalculatePressureBI(CGlobalsLORSADEX.ConfigSettings, Study, lSite, 0, ref lPressure, ref lBI);

					int top = -1;		//-1 means we don't know where it is yet
					int margin = 0;
					bool IsHorizontal = true;
					string Abreviation = "";

					// A site is handled when either side has a pressure.
					if (!string.IsNullOrWhiteSpace(rPressure) || !string.IsNullOrWhiteSpace(lPressure))
					{
						switch (rSite.Region.Location)
						{
							// No top is set here, so nothing is drawn for brachial; the values
							// only feed the bound properties.
							case eRegionLocation.Brachial:
								rBrachial = rPressure;
								lBrachial = lPressure;
								break;

							case eRegionLocation.UpperArmHigh:
								top = 110;
								margin = 15;
								// Non-horizontal entries stack the pressure above the index.
								IsHorizontal = false;
								break;

							case eRegionLocation.UpperArmLow:
								top = 80;
								margin = 15;
								IsHorizontal = false;
								break;

							case eRegionLocation.Toe:
								top = 250;
								margin = 25;
								IsHorizontal = false;
								break;

							case eRegionLocation.Radial:
								top = 100;
								Abreviation = "ra";
								// Radial and ulnar indexes both compete for the ABI values shown.
								CompareABI(rBI, lBI);
								break;

							case eRegionLocation.Ulnar:
								top = 120;
								Abreviation = "ua";
								CompareABI(rBI, lBI);
								break;

							case eRegionLocation.DigitalIIIRight:
							case eRegionLocation.DigitalIVRight:
							case eRegionLocation.DigitalVRight:
								top = 140;
								margin = 15;
								break;
						}

						if (top >= 0)
						{

							// As in SetWaves, yTransform drops to the highest text placed.
							if (yTransform > top)
								yTransform = top;

							// Both sides share top and margin. The right text is anchored from the
							// canvas's left edge and the left text from its right edge.
							DisplayPressure(rPressure, rBI, top, margin, true, IsHorizontal, Abreviation);
							DisplayPressure(lPressure, lBI, top, margin, false, IsHorizontal, Abreviation);

						}
					}
				}
			}
		}

		/// <summary>
		/// Replaces each stored value when string.Compare ranks the new one later. A null stored
		/// value ranks below any string, so the first non-null index is kept, and a null new value
		/// never replaces a stored one.
		/// </summary>
		private void CompareABI(string? RightBI, string? LeftBI)
		{
			//Keep the highest ABI for left and right
			if (string.Compare(rABI, RightBI) < 0)
				rABI = RightBI;

			if (string.Compare(lABI, LeftBI) < 0)
				lABI = LeftBI;
		}
		// Pressure, like "82" or "abc:82"
		// IsRight is true for right, false for left

		private void DisplayPressure(string? Pressure, string? BI, int top, int margin, bool IsRight, bool IsHorizontal, string Abreviation)
		{
			var pressureControl = new StackPanel();
			// Nothing is added when both the pressure and the index are blank.
			if (string.IsNullOrWhiteSpace(Pressure) && string.IsNullOrWhiteSpace(BI)) return;

			// Example: Pressure "82" with Abreviation "ra" gives the blocks "82-", the blue index
			// if any, then "ra".
			if (IsHorizontal)
			{
				pressureControl.Orientation = System.Windows.Controls.Orientation.Horizontal;
				pressureControl.Children.Add(new TextBlock() { FontSize = 14, Text = string.Format("{0}-", Pressure) });
				if (!string.IsNullOrWhiteSpace(BI))
					pressureControl.Children.Add(new TextBlock() { FontSize = 14, Text = BI, Foreground = Brushes.Blue });
				if (!string.IsNullOrWhiteSpace(Abreviation))
					pressureControl.Children.Add(new TextBlock() { FontSize = 14, Text = Abreviation });
			}
			else
			{
				pressureControl.Orientation = System.Windows.Controls.Orientation.Vertical;
				// Vertical layout joins pressure and abbreviation in one block and puts the blue
				// index below it.
				pressureControl.Children.Add(new TextBlock() { FontSize = 14, Text = string.Format("{0}{1}", Pressure, Abreviation) });
				if (!string.IsNullOrWhiteSpace(BI))
					pressureControl.Children.Add(new TextBlock() { FontSize = 14, Text = BI, Foreground = Brushes.Blue });
			}

			Canvas.SetTop(pressureControl, top);
			if (IsRight)
				Canvas.SetLeft(pressureControl, margin);
			else
				Canvas.SetRight(pressureControl, margin);

			canvasBody.Children.Add(pressureControl);
		}
	}
}
