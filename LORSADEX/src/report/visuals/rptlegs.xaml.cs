/*
 * Draws a leg diagram report on canvasBody from one study: SetPressuresWaves places a marker for
 * each site that has a waveform, then places pressure and index labels for each proximal site and
 * its buddy site. It also stores brachial, ABI and penile values in properties that the XAML reads
 * through DataContext. Both drawing passes lower the shared yTransform to the smallest canvas Y
 * they used. SetPressuresWaves then uses it to crop empty space above the top drawn element. The
 * static cuffBrush is shared by every instance.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using lorsadex.data.study;
using lorsadex.data.scope.wave;

namespace lorsadex.report.visuals
{
	/// <summary>
	/// Interaction logic for rptLegs.xaml
	/// </summary>
	public partial class rptLegs : UserControl
	{
		/// <summary>
		/// Smallest Y used by any drawn element; it starts at the canvas height and SetWaves and
		/// SetPressures lower it.
		/// </summary>
		private double yTransform;
		/// <summary>
		/// Built lazily on the first cuff polygon and then reused for all polygons in all instances
		/// of the control.
		/// </summary>
		private static RadialGradientBrush cuffBrush;
		public CDocument doc { get; set; }
		public string rBrachial { get; set; }
		public string lBrachial { get; set; }
		/// <summary>
		/// rABI and lABI only change through CompareABI, so they stay at their initial value when
		/// no ABI region gives a numeric index.
		/// </summary>
		public string rABI { get; set; }
		public string lABI { get; set; }
		public Visibility VisibilityPenile { get; set; }
		public string rPenile { get; set; }
		public string lPenile { get; set; }

		public rptLegs()
		{
			InitializeComponent();
			// Binds the XAML to this control's own properties, such as rBrachial, rABI and
			// VisibilityPenile.
			this.DataContext = this;
		}

		public rptLegs(CDocument doc)
			: this()
		{
			this.doc = doc;
		}

		/// <summary>
		/// Returns true when the canvas was shifted up and shortened, so the caller can adjust its
		/// layout. Each call adds children without clearing canvasBody and starts from the current
		/// Height, which an earlier call may have reduced.
		/// </summary>
		internal bool SetPressuresWaves(CStudy Study, CTest TestPressures, CTest TestWaves)
		{
			bool reCalculateY = false;
			// Starting at the full height means a later drawn element at any Y will lower the
			// value.
			yTransform = canvasBody.Height;

			SetWaves(Study, TestWaves);
			SetPressures(Study, TestPressures);

			// Crops only when every drawn element sits below Y 200. For example, with a 500-high
			// canvas and only a bifibular label at 285, yTransform becomes 235. Content is moved
			// up 235, the height becomes 265, and the clip keeps the band 235..500, which now
			// shows at 0..265. If nothing was drawn, the value is still the full height, so all
			// but the bottom 50 is cropped.
			if (yTransform > 200)
			{
				// Keeps 50 units of space above the top element.
				yTransform -= 50;
				TranslateTransform transform = new TranslateTransform(0, -yTransform);
				canvasBody.RenderTransform = transform;
				canvasBody.Height -= yTransform;
				// The clip is in the canvas's own coordinates, taken before the render transform,
				// so it starts at yTransform to hide content moved above the top edge.
				canvasBody.Clip = new RectangleGeometry(new Rect(0, yTransform, canvasBody.Width, canvasBody.Height));
				reCalculateY = true;
			}

			// The penile section is hidden only when SetPressures set neither side.
			VisibilityPenile = (string.IsNullOrEmpty(rPenile) && string.IsNullOrEmpty(lPenile)) ? Visibility.Collapsed : Visibility.Visible;

			return reCalculateY;
		}

		#region private methods

		/// <summary>
		/// Places one marker per site that has a waveform. Only its position and shape are drawn,
		/// not the wave itself. Nothing happens without the Waves acquire mode.
		/// </summary>
		private void SetWaves(CStudy Study, CTest Test)
		{
			if (Study == null || Test == null || Test.Sites == null || !Test.AcquireModeAvailable.HasFlag(eAcquireMode.Waves))
			{
				return;
			}

			List<CSite> Sites = Test.Sites;
			for (int num = 0; num < Sites.Count; num++)
			{
				CSite site = Sites[num];
				// The proximal attribute picks the left X, and otherwise the right X, for the same
				// row.
				bool isProxSite = site.Region.IsAttribute(eRegionAttribute.ProxSite);
				CWaves waveForm = Test.GetSiteWaves(Study, site, 0, eAcquireMode.Waves);
				if (waveForm?.GetWave(eModality.Waves) == null)
					continue;
				// y stays -1 for locations not handled in the switch, and those sites get no
				// marker.
				int y = -1;
				int x = 75;
				int radius = 20;
				bool IsRed = false;
				PointCollection cuffPoints = null;
				switch (site.Region.Location)
				{
					case eRegionLocation.RtLtArmUpperBrachial:
						y = 60;
						x = isProxSite ? 75 : 125;
						break;
					case eRegionLocation.RtLtDorsalisPedis:
						y = 130;
						x = isProxSite ? 70 : 130;
						break;
					case eRegionLocation.RtLtPosteriorTibia:
						y = 210;
						x = isProxSite ? 72 : 127;
						break;
					case eRegionLocation.RtLtPopliteal:
						y = 290;
						x = isProxSite ? 65 : 140;
						radius = 15;
						break;
					case eRegionLocation.RtLtFemoral:
						y = 345;
						x = isProxSite ? 85 : 120;
						radius = 15;
						break;
					case eRegionLocation.RtLtCommonFemoral:
						y = 360;
						x = isProxSite ? 70 : 135;
						radius = 15;
						break;
					case eRegionLocation.RtLtDeepFemoral:
						y = 330;
						x = isProxSite ? 75 : 125;
						radius = 15;
						break;
					// All six SFA segments share one spot and draw as a small red-filled circle.
					case eRegionLocation.RtLtSFA1:
					case eRegionLocation.RtLtSFA2:
					case eRegionLocation.RtLtSFA3:
					case eRegionLocation.RtLtSFA4:
					case eRegionLocation.RtLtSFA5:
					case eRegionLocation.RtLtSFA6:
						y = 395;
						x = isProxSite ? 65 : 145;
						radius = 10;
						IsRed = true;
						break;
					// The ankle, bifibular and toe locations draw a trapezoid cuff from four
					// points relative to (x, y) instead of a circle.
					case eRegionLocation.LatMaleolusRtLt:
						y = 110;
						x = isProxSite ? 43 : 109;
						if (isProxSite)
						{
							cuffPoints = new PointCollection();
							cuffPoints.Add(new Point(0, 0));
							cuffPoints.Add(new Point(68, 0));
							cuffPoints.Add(new Point(66, 30));
							cuffPoints.Add(new Point(3, 30));
						}
						else
						{
							cuffPoints = new PointCollection();
							cuffPoints.Add(new Point(0, 0));
							cuffPoints.Add(new Point(68, 0));
							cuffPoints.Add(new Point(65, 30));
							cuffPoints.Add(new Point(2, 30));
						}
						break;
					case eRegionLocation.ELatMaleolusRtLt:
						y = 140;
						x = isProxSite ? 45 : 112;
						cuffPoints = new PointCollection();
						if (isProxSite)
						{
							cuffPoints.Add(new Point(0, 0));
							cuffPoints.Add(new Point(62, 0));
							cuffPoints.Add(new Point(58, 30));
							cuffPoints.Add(new Point(10, 30));
						}
						else
						{
							cuffPoints.Add(new Point(0, 0));
							cuffPoints.Add(new Point(62, 0));
							cuffPoints.Add(new Point(54, 30));
							cuffPoints.Add(new Point(4, 30));
						}
						break;
					case eRegionLocation.MaleolusRtLt:
						y = 170;
						x = isProxSite ? 52 : 116;
						cuffPoints = new PointCollection();
						if (isProxSite)
						{
							cuffPoints.Add(new Point(0, 0));
							cuffPoints.Add(new Point(52, 0));
							cuffPoints.Add(new Point(52, 30));
							cuffPoints.Add(new Point(10, 30));
						}
						else
						{
							cuffPoints.Add(new Point(0, 0));
							cuffPoints.Add(new Point(52, 0));
							cuffPoints.Add(new Point(42, 30));
							cuffPoints.Add(new Point(0, 30));
						}
						break;
					case eRegionLocation.DMaleolusRtLt:
						y = 250;
						x = isProxSite ? 59 : 115;
						cuffPoints = new PointCollection();
						if (isProxSite)
						{
							cuffPoints.Add(new Point(0, 0));
							cuffPoints.Add(new Point(47, 0));
							cuffPoints.Add(new Point(47, 30));
							cuffPoints.Add(new Point(0, 30));
						}
						else
						{
							cuffPoints.Add(new Point(0, 0));
							cuffPoints.Add(new Point(47, 0));
							cuffPoints.Add(new Point(47, 30));
							cuffPoints.Add(new Point(0, 30));
						}
						break;
					case eRegionLocation.BifibularRtLt:
						y = 320;
						x = isProxSite ? 70 : 120;
						cuffPoints = new PointCollection();
						if (isProxSite)
						{
							cuffPoints.Add(new Point(0, 0));
							cuffPoints.Add(new Point(30, 0));
							cuffPoints.Add(new Point(30, 30));
							cuffPoints.Add(new Point(5, 30));
						}
						else
						{
							cuffPoints.Add(new Point(0, 0));
							cuffPoints.Add(new Point(30, 0));
							cuffPoints.Add(new Point(26, 30));
							cuffPoints.Add(new Point(0, 30));
						}
						break;
					case eRegionLocation.GreatToeRtLt:
						y = 370;
						x = isProxSite ? 70 : 119;
						cuffPoints = new PointCollection();
						if (isProxSite)
						{
							cuffPoints.Add(new Point(0, -10));
							cuffPoints.Add(new Point(31, 1));
							cuffPoints.Add(new Point(22, 20));
							cuffPoints.Add(new Point(-10, 10));
						}
						else
						{
							cuffPoints.Add(new Point(0, 0));
							cuffPoints.Add(new Point(30, -10));
							cuffPoints.Add(new Point(42, 10));
							cuffPoints.Add(new Point(10, 20));
						}
						break;
				}


				if (y >= 0)
				{
					// Tracks the highest marker for the crop in SetPressuresWaves.
					if (yTransform > y)
					{
						yTransform = y;
					}

					if (cuffPoints != null && cuffPoints.Count > 0)
					{
						if (cuffBrush == null)
						{
							cuffBrush = new RadialGradientBrush();
							cuffBrush.GradientOrigin = new Point(0.5, 0.5);
							cuffBrush.GradientStops.Add(new GradientStop(Colors.Blue, 0.0));
							cuffBrush.GradientStops.Add(new GradientStop(Colors.DarkBlue, 1.0));
						}
						Polygon shape = new Polygon();
						shape.Points = cuffPoints;
						shape.Fill = cuffBrush;
						Canvas.SetTop(shape, y);
						Canvas.SetLeft(shape, x);
						canvasBody.Children.Add(shape);
					}
					else
					{
						// Width and height both take the radius value, so a radius of 20 gives a
						// 20-wide circle.
						Ellipse circle = new Ellipse { Width = radius, Height = radius };
						circle.Stroke = Brushes.Blue;
						circle.StrokeThickness = 2;
						if (IsRed)
						{
							circle.Fill = Brushes.Red;
						}
						Canvas.SetTop(circle, y);
						Canvas.SetLeft(circle, x);
						canvasBody.Children.Add(circle);
					}
				}

			}
		}

		/// <summary>
		/// For each proximal site, gets pressure and index for that site and its buddy site, then
		/// either stores the values or draws them as labels. Nothing happens without the Pressures
		/// acquire mode.
		/// </summary>
		private void SetPressures(CStudy Study, CTest Test)
		{
			if (Study == null || Test == null || Test.Sites == null || !Test.AcquireModeAvailable.HasFlag(eAcquireMode.Pressures))
			{
				return;
			}

			List<CSite> Sites = Test.Sites;
			// Declared outside the loop and filled by ref through CalculatePressureBI for every
			// proximal site.
			string PressureProx = null; string BIProx = null;
			string PressureDist = null; string BIDist = null;
			for (int num = 0; num < Sites.Count; num++)
			{
				// Only proximal sites start a row, and the distal side comes from the buddy
				// lookup, so each pair is handled once.
				if (!Sites[num].Region.IsAttribute(eRegionAttribute.ProxSite))
				{
					continue;
				}
				var proxSite = Sites[num];
				var description = proxSite.Region.Description;
				Test.CalculatePressureBI(CGlobalsLORSADEX.ConfigSettings, Study, proxSite, 0, ref PressureProx, ref BIProx);

				CSite siteDist = rptHelpers.FindBuddySite(Sites, proxSite);
				Test.CalculatePressureBI(CGlobalsLORSADEX.ConfigSettings, Study, siteDist, 0, ref PressureDist, ref BIDist);

				int y = -1;
				int margin = 0;
				bool IsHorizontal = true;
				string Abreviation = "";

				// Rows where both pressures are blank are skipped before any property or label is
				// set.
				if (string.IsNullOrWhiteSpace(PressureProx) && string.IsNullOrWhiteSpace(PressureDist))
				{
					continue;
				}

				switch (proxSite.Region.Location)
				{
					// Brachial values only feed the bound properties, and continue skips the
					// canvas label.
					case eRegionLocation.BrachialRtLt:
						rBrachial = PressureProx;
						lBrachial = PressureDist;
						continue;
					case eRegionLocation.LatMaleolusRtLt:
						y = 110;
						margin = 15;
						IsHorizontal = false;
						break;
					case eRegionLocation.ELatMaleolusRtLt:
						y = 140;
						margin = 15;
						IsHorizontal = false;
						break;
					case eRegionLocation.MaleolusRtLt:
						y = 170;
						margin = 25;
						IsHorizontal = false;
						break;
					case eRegionLocation.DMaleolusRtLt:
						y = 250;
						margin = 25;
						IsHorizontal = false;
						break;
					// These five locations also update the ABI properties from their indices.
					case eRegionLocation.PoplitealRtLt:
						y = 300;
						Abreviation = "Pop";
						CompareABI(BIProx, BIDist);
						break;
					case eRegionLocation.AntTibRtLt:
						y = 315;
						Abreviation = "AT";
						CompareABI(BIProx, BIDist);
						break;
					case eRegionLocation.DorsalisPedisRtLt:
						y = 330;
						Abreviation = "DP";
						CompareABI(BIProx, BIDist);
						break;
					case eRegionLocation.PostTibRtLt:
						y = 345;
						Abreviation = "PT";
						CompareABI(BIProx, BIDist);
						break;
					case eRegionLocation.BifibularRtLt:
						y = 285;
						Abreviation = "";
						CompareABI(BIProx, BIDist);
						break;
					case eRegionLocation.GreatToeRtLt:
						y = 365;
						margin = 0;
						break;
					case eRegionLocation.RtLtSFA1:
					case eRegionLocation.RtLtSFA2:
					case eRegionLocation.RtLtSFA3:
					case eRegionLocation.RtLtSFA4:
					case eRegionLocation.RtLtSFA5:
					case eRegionLocation.RtLtSFA6:
						y = 405;
						margin = 20;
						break;
					// Penile
					case eRegionLocation.SPSmallPenile:
						DisplayPressureStackPanel(rspPenile, PressureProx, BIProx, IsHorizontal, Abreviation);
						DisplayPressureStackPanel(lspPenile, PressureDist, BIDist, IsHorizontal, Abreviation);

						rPenile = PressureProx;
						lPenile = PressureDist;
						break;
					// These locations draw nothing, because y stays -1.
					case eRegionLocation.ChoppartRtLt:
						break;
					case eRegionLocation.LisfrancRtLt:
						break;
					case eRegionLocation.ShopartRtLt:
						break;
					case eRegionLocation.SyndesmosisRtLt:
						break;
					case eRegionLocation.SphyngoRtLt:
						break;
					case eRegionLocation.Proximal125:
						break;
					case eRegionLocation.Proximal250:
						break;
				}


				if (y >= 0)
				{
					if (yTransform > y)
					{
						yTransform = y;
					}

					// The proximal value goes at margin from the left edge and the buddy value at
					// margin from the right edge, at the same Y.
					DisplayPressure(PressureProx, BIProx, y, margin, true, IsHorizontal, Abreviation);
					DisplayPressure(PressureDist, BIDist, y, margin, false, IsHorizontal, Abreviation);
				}

			}

		}

		private bool IsNumeric(string num)
		{
			decimal d;
			// Parsing uses the current culture, so the accepted decimal separator depends on it.
			return Decimal.TryParse(num, out d);
		}

		/// <summary>
		/// Keeps, for each side, the numeric index that sorts highest by string comparison. A null
		/// current value compares below any string, so the first numeric index is always stored.
		/// The comparison is on text, not on numbers.
		/// </summary>
		private void CompareABI(string rightBI, string leftBI)
		{
			if (IsNumeric(rightBI) && string.Compare(this.rABI, rightBI) < 0)
			{
				this.rABI = rightBI;
			}

			if (IsNumeric(leftBI) && string.Compare(this.lABI, leftBI) < 0)
			{
				this.lABI = leftBI;
			}
		}

		/// <summary>
		/// Builds one label and pins it to the left or right canvas edge. When both Pressure and BI
		/// are blank, no panel is added.
		/// </summary>
		private void DisplayPressure(string Pressure, string BI, int top, int margin, bool IsRight, bool IsHorizontal, string Abreviation)
		{
			StackPanel sp = new StackPanel();
			if (string.IsNullOrWhiteSpace(Pressure) && string.IsNullOrWhiteSpace(BI))
			{
				return;
			}

			DisplayPressureStackPanel(sp, Pressure, BI, IsHorizontal, Abreviation);
			Canvas.SetTop(sp, top);
			if (IsRight)
			{
				Canvas.SetLeft(sp, margin);
			}
			else
			{
				Canvas.SetRight(sp, margin);
			}
			this.canvasBody.Children.Add(sp);
		}

		/// <summary>
		/// Fills the given panel with the pressure, the index in blue, and the abbreviation. It
		/// leaves the panel untouched when both Pressure and BI are blank.
		/// </summary>
		private void DisplayPressureStackPanel(StackPanel sp, string Pressure, string BI, bool IsHorizontal, string Abreviation)
		{
			if (string.IsNullOrWhiteSpace(Pressure) && string.IsNullOrWhiteSpace(BI))
			{
				return;
			}

			if (IsHorizontal)
			{
				sp.Orientation = Orientation.Horizontal;
				// The dash is added even when BI is blank, so a pressure of 120 with no index
				// shows "120-".
				sp.Children.Add(new TextBlock { FontSize = 14, Text = $"{Pressure}-" });
				if (!string.IsNullOrWhiteSpace(BI))
				{
					sp.Children.Add(new TextBlock { FontSize = 14, Text = BI, Foreground = Brushes.Blue });
				}
				if (!string.IsNullOrWhiteSpace(Abreviation))
				{
					sp.Children.Add(new TextBlock { FontSize = 14, Text = Abreviation });
				}
			}
			else
			{
				// The vertical form joins the abbreviation directly to the pressure and puts the
				// index on its own line below.
				sp.Orientation = Orientation.Vertical;
				sp.Children.Add(new TextBlock { FontSize = 14, Text = $"{Pressure}{Abreviation}" });
				if (!string.IsNullOrWhiteSpace(BI))
				{
					sp.Children.Add(new TextBlock { FontSize = 14, Text = BI, Foreground = Brushes.Blue });
				}
			}
		}
		#endregion
	}
}
