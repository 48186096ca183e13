/*
 * Draws a circular pressure dial on DrawingArea with three rotating needles for pump, left and
 * right pressure, fed from an inflator module. CreateGauge builds ticks, labels and needle images
 * once during construction; the pressure setters then only change the angle of each needle's
 * RotateTransform. The scale is one degree per pressure unit up to 300 and five units per degree
 * beyond, so the 349-degree sweep ends at 545. ArrangeOverride rescales the fixed 200-unit drawing
 * to the available size. SetModule subscribes to the module's data-enqueued event, and the handler
 * reads raw values in calibration mode and calibrated ones otherwise.
 */
using System;
using System.Linq;

using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;

using System.Windows.Controls;

using System.Windows.Shapes;


namespace lorsadex.scope.controls
{
	/// <summary>
	/// Interaction logic for ctlManometer.xaml
	/// </summary>
	public partial class ctlManometer : UserControl
	{
		
		private IModInflator Module;
		
		/// <summary>
		/// Dial radius in drawing units; ticks and needles are laid out around the canvas origin
		/// within a 200 by 200 square.
		/// </summary>
		private const double radius = 100;
		/// <summary>
		/// A tick every 10 degrees of sweep; the same value is reused as the length of the shortest
		/// ticks.
		/// </summary>
		private const int skipTick = 10;
		private const int maxPressure = 300;
		private const int maxDegrees = 349;
		
		/// <summary>
		/// Beyond maxPressure each degree of sweep stands for 5 pressure units.
		/// </summary>
		private const int pressurePerLogDegree = 5;
		
		/// <summary>
		/// Intervals in degrees for long labelled ticks and medium ticks.
		/// </summary>
		private const int majorTick = 40;
		private const int minorTick = 20;

		private const int maxNeedles = 3;
		/// <summary>
		/// Indices shared by images, drawingGroups and transforms; images are added in index order,
		/// so the left needle is drawn above the right and both above the pump.
		/// </summary>
		private const int imageIdxR = 1;
		private const int imageIdxL = 2;
		private const int imageIdxP = 0;
		
		/// <summary>
		/// 300 + (349 - 300) * 5 = 545, the highest pressure the needle can show.
		/// </summary>
		private readonly int maxDial = GetPressureFromDegrees(maxDegrees);

		
		
		private Brush brushR 			= Brushes.Red;
		private Brush brushL			= Brushes.Yellow;
		private Brush brushP			= Brushes.LightGreen;
		/// <summary>
		/// Filled only when CreateGauge reaches its first tick; until then the transform entries
		/// are null, which SetPressure checks.
		/// </summary>
		private readonly Image[]            images = new Image[maxNeedles];
		private readonly DrawingGroup[]     drawingGroups = new DrawingGroup[maxNeedles];
		private readonly RotateTransform[]  transforms =  new RotateTransform[maxNeedles];
		
		public delegate void delegateEventHandler(ctlManometer Manometer);
		private delegateEventHandler delegateCallback = ctlManometer.EventHandler;
	
	
	
		public ctlManometer()
		{
			this.InitializeComponent();
			Init();
		}
		
		private void Init()
		{
			CreateGauge();
		}
		
		public bool IsCalibrationMode { get; set; }
		public void SetDebugMode(bool on)
		{
			IsCalibrationMode = on;
			// The pump needle and its text are visible only in calibration mode.
			SetVisibilityPump(IsCalibrationMode ? Visibility.Visible : Visibility.Hidden);
		}
		
		public void SetVisibilityRight(Visibility Visibility)
		{
			images[imageIdxR].Visibility = Visibility;
		}
		public void SetVisibilityLeft(Visibility Visibility)
		{
			images[imageIdxL].Visibility = Visibility;
		}
		public void SetVisibilityPump(Visibility Visibility)
		{
			images[imageIdxP].Visibility = Visibility;
			PressureP.Visibility = Visibility;
		}
		private double VerifyPressure(double pressure)
		{
			// Below 5 the needle rests at zero and above 545 it stops at the end of the dial.
			if (pressure < 5d) pressure = 0;
			else if (pressure > maxDial) pressure = maxDial;
			return pressure;
		}

		private void SetPressure(double pressure, int pressureIdx)
		{
			// For example 400 maps to 300 + (400 - 300) / 5 = 320 degrees; the angle is written
			// only when it differs from the current one.
			double newAngle = GetDegreesFromPressure(VerifyPressure(pressure));
			RotateTransform transform = transforms[pressureIdx];
			if (transform != null)
				{
				if (transform.Angle != newAngle)
					transform.Angle = newAngle;
				}
		}
		
		public void SetPressureRight(double pressure)
		{
			 SetPressure(pressure, imageIdxR);
		}
		
 		public void SetPressureLeft(double pressure)
		{
 			SetPressure(pressure, imageIdxL);
		}
 		
  		public void SetPressurePump(double pressure)
 		{
 			SetPressure(pressure, imageIdxP);
          // The text shows the unclamped value with one decimal even where the needle is pinned at
          // zero or 545.
          PressureP.Text = pressure.ToString("F1");
 		}
  		
		public void EventHandler(object sender,EventArgs e)
		{
			// Calls from other threads are queued onto the control's dispatcher without waiting.
			if (Dispatcher.Thread != System.Windows.Threading.Dispatcher.CurrentDispatcher.Thread)
				{ 
				Dispatcher.BeginInvoke(delegateCallback,this);
				return;
				}
			ctlManometer.EventHandler(this);
		}
		
		private static void EventHandler(ctlManometer Manometer)
		{
			if (Manometer.Module != null)
				{
				// Calibration mode shows the module's raw readings; otherwise the calibrated ones.
				Manometer.SetPressureRight(Manometer.IsCalibrationMode ? Manometer.Module.PressureRawRight : Manometer.Module.PressureRight);
				Manometer.SetPressureLeft (Manometer.IsCalibrationMode ? Manometer.Module.PressureRawLeft  : Manometer.Module.PressureLeft);
				Manometer.SetPressurePump (Manometer.IsCalibrationMode ? Manometer.Module.PressureRawPump  : Manometer.Module.PressurePump);
				}
		}
		
		public void SetModule(IModInflator Module)
		{
		
			// Detach from the outgoing module first so it stops driving the needles; null only
			// detaches.
			if (this.Module != null)
				this.Module.EventDelDataEnqueued(this.EventHandler);
			this.Module = Module;
			if (this.Module != null)
				this.Module.EventAddDataEnqueued(this.EventHandler);
			

		}
		
		/// <summary>
		/// The smaller axis wins so the whole 200-unit dial fits, e.g. 300 by 200 bounds give 1.5
		/// and 1.0, so 1.0.
		/// </summary>
		private double ScaleXY(Size bounds)
		{
			double xScale = bounds.Width  / (radius * 2d);
			double yScale = bounds.Height / (radius * 2d);
			return Math.Min(xScale, yScale);
		}
		
		protected override Size ArrangeOverride(System.Windows.Size arrangeBounds)
		{
			// The 0.9 factor leaves a margin around the dial; a new transform group replaces the
			// previous one on every arrange.
			double scale = ScaleXY(arrangeBounds) * 0.9;

			// update transform
			TransformGroup  transformGroup = new TransformGroup();
			// The translation is applied before the scale, so the centre lands at the scaled radius.
			transformGroup.Children.Add(new TranslateTransform(radius, radius));
			transformGroup.Children.Add(new ScaleTransform(scale, scale));
			DrawingArea.RenderTransform = transformGroup;
			return base.ArrangeOverride(arrangeBounds);
		}

		/// <summary>
		/// Identity up to 300, compressed beyond it, e.g. 545 gives 300 + 245 / 5 = 349.
		/// </summary>
		private static double GetDegreesFromPressure(double pressure)
		{
			if (pressure <= maxPressure)
				return pressure;

			return maxPressure + (pressure-maxPressure)/pressurePerLogDegree;
		}
		
		/// <summary>
		/// Integer inverse of GetDegreesFromPressure, used for the tick labels and maxDial.
		/// </summary>
		private static int GetPressureFromDegrees(int degrees)
		{
			if (degrees <= maxPressure)
				return degrees;

			return maxPressure + (degrees-maxPressure)*pressurePerLogDegree;
		}
		

		
		
		private void CreateGauge()
		{

			// Returns without drawing if DrawingArea already holds more than two children, so the
			// gauge is not built twice.
			if (DrawingArea.Children.Count > 2)
				return;
			
			// Zero pressure sits at 120 degrees; with WPF's downward y axis angles run clockwise,
			// and i covers 0 to 340 in steps of 10, giving 35 ticks.
			int degBasic = 120;
			for (int i = 0; i <= maxDegrees; i += skipTick)
				{
				
				int deg = degBasic + i;
				
				// line
				double rad = Math.PI * deg / 180d;
				Line line = new Line();
				double c = Math.Cos(rad);
				double s = Math.Sin(rad);
				int l;
				// Tick lengths are 30 at every 40 degrees, 20 at every other 20 degrees and 10
				// elsewhere, with matching stroke widths.
				if (i % majorTick == 0)
					{
					l = 30;
					line.StrokeThickness = 3;
					}
				else if (i % minorTick == 0)
					{
					l = 20;
					line.StrokeThickness = 2;
					}
				else
					{
					l = skipTick;
					line.StrokeThickness = 1;
					}
				// line
				line.X1 = c*(radius-l);
				line.Y1 = s*(radius-l);
				line.X2 = c*(radius);
				line.Y2 = s*(radius);
				// Ticks are black up to 230, red from 240 to 300 and orange in the compressed
				// range; the labels reuse the tick colour.
				if (i > maxPressure)
					line.Stroke = Brushes.Orange;
				else if (i >= 240)
					line.Stroke = Brushes.Red;
				else 
					line.Stroke = Brushes.Black;
				
				DrawingArea.Children.Add(line);

				if (i % majorTick == 0)
					{
					// Labels read 0, 40 up to 280, then 400 at i = 320, since 300 + 20 * 5 = 400.
					int pressure = GetPressureFromDegrees(i);
					TextBlock tb = new TextBlock();
					tb.Text = pressure.ToString();
					tb.Foreground = line.Stroke;
					tb.FontSize = 16;
					// Measures the label text so it can be offset against its anchor point.
					FormattedText ft = new FormattedText(tb.Text, System.Globalization.CultureInfo.InvariantCulture, FlowDirection.LeftToRight, new Typeface("Segoe UI Emoji"), 16, Foreground);

					// Labels are anchored on a circle 42 units inside the rim, shifted left by 90%
					// of their width and up by 75% of their height.
					double top  = s*(radius-42);
					double left = c*(radius-42);
					double xx = 0.9;
					double yy = 0.75;
					Canvas.SetTop(tb,  top-ft.Height*yy);
					Canvas.SetLeft(tb, left-ft.Width*xx);
					DrawingArea.Children.Add(tb);
					}
				
				// Needles are built only on the first pass, where c and s give the zero-pressure
				// direction: the tip reaches the rim and a 30-unit tail extends past the centre.
				if (i != 0) continue;
				
				// needle
				Point center = new Point(0,0);
				double rad2 = 30;
				Point start = new Point((-c*rad2),(-s*rad2));
				Point stop = new Point(line.X2,line.Y2);
				Brush brush = Brushes.Transparent;
				
				// A transparent zero-width full-radius circle in each drawing fixes its bounds to
				// the 200 by 200 square, so the image does not shift as the needle rotates about
				// the centre.
				Pen needle0 = new Pen(brush, 0);
				
				for (int idx=0;idx<maxNeedles;idx++)
				{
					
					Image image = new Image();
					
					images[idx] = image;
					
					drawingGroups[idx] = new DrawingGroup();
					
					transforms[idx] = new RotateTransform();
					drawingGroups[idx].Transform = transforms[idx];
					
					DrawingImage drawingImage = new DrawingImage(drawingGroups[idx]);
					
					image.Source = drawingImage;
					
					// Offset of minus 100 puts the centre of each needle image on the canvas
					// origin used by the ticks.
					Canvas.SetLeft(image,100-200);
					Canvas.SetTop(image, 100-200);
					
					DrawingArea.Children.Add(image);
				}
							
				Pen needle1 = new Pen(brushP, 3);
			
				// Pump needle in light green with a 3-unit stroke and small hub and tail dots.
				DrawingContext dc = drawingGroups[imageIdxP].Append();
				dc.DrawEllipse(Brushes.Transparent, needle0, center, radius, radius);
				dc.DrawLine(needle1, start, stop);
				dc.DrawEllipse(brushP, needle1, center, 3, 3);
				dc.DrawEllipse(brushP, needle1, start, 6, 6);
				dc.Close();
				
				
				Pen needle2 = new Pen(Brushes.Gray, 5);
				Pen needle3 = new Pen(Brushes.Red, 6);
				Pen needle4 = new Pen(Brushes.Yellow, 4);

				// Left needle: a 5-unit gray line under a 4-unit yellow line, giving a thin
				// outline.
				dc = drawingGroups[imageIdxL].Append();
				dc.DrawEllipse(Brushes.Transparent, needle0, center, radius, radius);
				dc.DrawLine(needle2, start, stop);
				dc.DrawLine(needle4, start, stop);
				dc.DrawEllipse(Brushes.Yellow, needle4, center, 3, 3);
				dc.DrawEllipse(Brushes.Yellow, needle4, start, 4, 4);
				dc.Close();
				
				// Right needle: a solid 6-unit red line.
				dc = drawingGroups[imageIdxR].Append();
				dc.DrawEllipse(Brushes.Transparent, needle0, center, radius, radius);
				dc.DrawLine(needle3, start, stop);
				dc.DrawEllipse(Brushes.Red,  needle3, center, 3, 3);
				dc.DrawEllipse(Brushes.Red,  needle3, start, 4, 4);
				dc.Close();

				} // for loop
			} // CreateGauge
		
	}
}
