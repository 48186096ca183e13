/*
 * Plots one or more pressure series as lines over a fixed grid for an exercise report. Init must
 * run first, because it creates PressureGraphInfoList and sets the stroke widths. AddPressurePoint
 * then appends values to the series keyed by tag, and GraphIt computes the y range, draws vertical
 * grid lines and their labels, and draws every series into DrawingArea. X positions start at 50
 * and step by gridLinesSpacingY per sample; y values map onto 0 to 100, with maxY at the top.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using lorsadex.data.study;

namespace lorsadex.report.visuals
{
	public partial class rptExerciseGraph : UserControl
	{
		public List<PressureGraphInfo>? PressureGraphInfoList;

		/// <summary>
		/// Flips between 0 and 1 so successive grid lines alternate normal and light thickness;
		/// GraphIt resets it to 0.
		/// </summary>
		private int AltStrokeThickness_TickTock;

		public rptExerciseGraph()
		{
			this.InitializeComponent();
		}

		public void Init(CDocument doc, CTest test)
		{
			this.doc = doc;
			this.test = test;
			this.PressureGraphInfoList = new List<PressureGraphInfo>();
			this.StrokeThicknessHeavey = 3;
			this.StrokeThicknessNormal = 1;
			this.StrokeThicknessLight = 0.25;
			this.DataContext = this;
		}

		public CDocument doc { get; set; }
		public CTest test { get; set; }

		/// <summary>
		/// A tag seen for the first time starts a new series with this brush, and later calls keep
		/// that first brush. Tags are matched with object.Equals, so equal boxed values share a
		/// series.
		/// </summary>
		public void AddPressurePoint(object tag, Brush brush, double pressure)
		{
			var pressureGraphInfo = FindPressureGraphInfo(tag);
			if (pressureGraphInfo == null)
			{
				pressureGraphInfo = new PressureGraphInfo(tag, brush);
				this.PressureGraphInfoList.Add(pressureGraphInfo);
			}

			pressureGraphInfo.pressure.Add(pressure);
		}

		private PressureGraphInfo?FindPressureGraphInfo(object tag)
		{
			foreach (var pressure in PressureGraphInfoList)
			{
				if (object.Equals(pressure.tag, tag))
				{
					return pressure;
				}
			}

			return null;
		}

		public double minY { get; set; }		//DIPs
		public double midY { get; set; }		//DIPs
		public double maxY { get; set; }		//DIPs

		public int maxSample { get; private set; }

		public double StrokeThicknessHeavey { get; set; }	//DIPs
		public double StrokeThicknessNormal { get; set; }	//DIPs
		public double StrokeThicknessLight { get; set; }	//DIPs

		public int gridLinesCountY { get; private set; }
		public int gridLinesSpacingY { get; private set; }

		private double AltStrokeThickness()
		{
			if (AltStrokeThickness_TickTock == 0)
			{
				AltStrokeThickness_TickTock = 1;
				return StrokeThicknessNormal;
			}
			else
			{
				AltStrokeThickness_TickTock = 0;
				return StrokeThicknessLight;
			}
		}

		/// <summary>
		/// Seeds minY at 250 and maxY at 50 so the range only widens from there, then rounds
		/// outward to multiples of 50 and limits it to 0 to 250. Example: samples from 120 to 180
		/// give maxY 50 * 4 = 200 and minY 100, so midY is 150. With no samples the rounding gives
		/// maxY 100 and minY 250, which the reset turns into 50 to 250.
		/// </summary>
		public void GraphIt()
		{
			this.minY = 250;			// DIPS
			this.maxY = 50;				// DIPS
			this.maxSample = 0;

			foreach (var pressureGraphInfo in this.PressureGraphInfoList)
			{
				FindMinMax(pressureGraphInfo.pressure);
			}

			//Round to nice numbers
			this.maxY = 50 * ((int)((this.maxY + 50) / 50));
			this.minY = 50 * ((int)(this.minY / 50));

			if (this.maxY <= this.minY)
			{
				this.maxY = 250;
				this.minY = 50;
			}
			if (this.maxY > 250)
				this.maxY = 250;
			if (this.minY < 0)
				this.minY = 0;

			this.midY = (this.maxY / 2) + (this.minY / 2);

			// Clip, so We don't leave marks outside control
			this.Clip = new RectangleGeometry(new Rect(0, 0, this.Width, this.Height));

			//
			// 	Draw upright gridlines for 10 second gaps for the exercise graph X- axis
			//
			const int spacingX = 20;

			AltStrokeThickness_TickTock = 0;

			// Fewer samples get fewer, wider columns; the loop below draws gridLinesCountY - 1
			// lines, starting at x = 50 + spacing. Example: 5 samples give count 5 and spacing 40,
			// so lines at 90, 130, 170 and 210.
			if (this.maxSample < 3)
			{
				this.gridLinesCountY = 2;
				this.gridLinesSpacingY = 100;
			}
			else if (this.maxSample < 4)
			{
				this.gridLinesCountY = 3;
				this.gridLinesSpacingY = 80;
			}
			else if (this.maxSample < 6)
			{
				this.gridLinesCountY = 5;
				this.gridLinesSpacingY = 40;
			}
			else
			{
				this.gridLinesCountY = 10;
				this.gridLinesSpacingY = spacingX;
			}

			for (int i = 1; i < this.gridLinesCountY; i++)
			{
				int left = 50 + i * this.gridLinesSpacingY;

				Line vLine = new Line
				{
					Stroke = Brushes.LightGray,
					StrokeThickness = AltStrokeThickness(),
					X1 = 0,
					X2 = 0,
					Y1 = 0,
					Y2 = 100,
				};

				Canvas.SetLeft(vLine, left);
				this.DrawingArea.Children.Add(vLine);
			}

			// SetHorizontalKey depends on gridLinesSpacingY, which is calculated above
			SetHorizontalKey();

			foreach (var pressureGraphInfo in this.PressureGraphInfoList)
			{
				Graph(pressureGraphInfo.pressure, pressureGraphInfo.brush, 4.0);
			}
		}

		private void SetHorizontalKey()
		{
			// Labels go only under odd-numbered grid lines, using headers[i]. Each 40-wide block
			// starts 20 left of its line so it centres on it, and x then advances by two columns.
			string[] headers;
			if (test != null && test.Headers1 != null)
			{
				headers = test.Headers1.ToArray();
			}
			else
			{
				headers = new string[]
				{
					"Rest", "Post", "", "3", "", "5", "", "7", "", "9"
				};
			}

			int x = 50 + this.gridLinesSpacingY - 20;
			for (int i = 1; i < this.gridLinesCountY; i += 2)
			{
				// Stops early when the header list is shorter than the grid.
				if (i >= headers.Count())
					break;

				TextBlock block = new TextBlock()
				{
					TextAlignment = TextAlignment.Center,
					Width = 40,
					FontSize = 14,
					FontWeight = FontWeights.Normal,
					Text = headers[i]
				};

				Canvas.SetLeft(block, x);
				Canvas.SetTop(block, 100);
				this.DrawingArea.Children.Add(block);

				// Jump by two of the smaller time swings 
				x += this.gridLinesSpacingY * 2;
			}
		}

		/// <summary>
		/// Negative values are left out of the range. maxSample becomes the 1-based position of the
		/// last non-negative value in whichever series reaches furthest; e.g. [100, -1, 120, -1]
		/// gives 3.
		/// </summary>
		private void FindMinMax(List<double> pressures)
		{
			if (pressures == null || pressures.Count <= 0)
				return;

			int pressureSamples = 0;
			foreach (double pressure in pressures)
			{
				pressureSamples += 1;
				if (pressure >= 0)
				{
					if (this.minY > pressure)
						this.minY = pressure;
					if (this.maxY < pressure)
						this.maxY = pressure;

					if (this.maxSample < pressureSamples)
						this.maxSample = pressureSamples;
				}
			}
		}

		/// <summary>
		/// The first value sets the start point even if negative, in which case scaleY clamps it to
		/// minY. A later negative value advances x but adds no point, so the line runs straight
		/// from the previous point to the next non-negative one.
		/// </summary>
		private void Graph(List<double> pressures, Brush brush, double StrokeThickness)
		{
			if (pressures == null || pressures.Count <= 0)
				return;

			PathGeometry myPathGeometry = new PathGeometry();
			PathFigureCollection pathFigureCollection = new PathFigureCollection();
			myPathGeometry.Figures = pathFigureCollection;

			var graph = new Path();
			graph.Data = myPathGeometry;
			graph.Stroke = brush;
			graph.StrokeThickness = StrokeThickness;

			PathFigure pathFigure = new PathFigure();
			int x = -1;
			foreach (double pressure in pressures)
			{
				if (x < 0)
				{
					x = 50;
					pathFigure.StartPoint = new Point(x, scaleY(pressure));
				}
				else
				{
					x += this.gridLinesSpacingY;

					if (pressure >= 0)
					{
						LineSegment lineSegment = new LineSegment(
							new Point(x, scaleY(pressure)),
							true);
						pathFigure.Segments.Add(lineSegment);
					}
				}
			}

			pathFigureCollection.Add(pathFigure);
			this.DrawingArea.Children.Add(graph);
		}

		/// <summary>
		/// Clamps to the range, then maps maxY to 0 and minY to 100. Example: with a range of 100
		/// to 200, a pressure of 150 becomes (200 - 150) / (100 / 100) = 50.
		/// </summary>
		private double scaleY(double y)
		{
			if (y < this.minY)
				y = this.minY;
			else if (y > this.maxY)
				y = this.maxY;

			y = (this.maxY - y) / ((this.maxY - this.minY) / 100);
			return y;
		}

		/// <summary>
		/// Holds one series: its matching tag, its line brush and its values in the order they were
		/// added.
		/// </summary>
		public class PressureGraphInfo
		{
			public object tag;
			public Brush brush;
			public System.Collections.Generic.List<double> pressure;

			public PressureGraphInfo(object tag, System.Windows.Media.Brush brush)
			{
				this.tag = tag;
				this.brush = brush;
				pressure = new System.Collections.Generic.List<double>();
			}
		}
	}
}
