/*
 * Draws a round pressure dial on the DrawingArea canvas, with ticks, labels and three rotating
 * needles: pump, right and left. SetModule subscribes to an inflator module's data events. The
 * handler moves to the UI thread, reads either raw or translated pressures depending on
 * calibration mode, and turns each needle by setting the angle of its RotateTransform. Up to 300
 * the dial maps one pressure unit to one degree; beyond that it compresses 5 units per degree up
 * to 349 degrees. ArrangeOverride scales the 200-unit drawing to the control's size.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace lorsadex.scope.controls
{
    /// <summary>
    /// Interaction logic for ctlManometer.xaml
    /// </summary>
    public partial class ctlManometer : UserControl
    {

        IModInflator Module;

        public bool IsCalibrationMode { get; set; }

        /// <summary>
        /// This is the highest pressure the dial can show: 349 degrees maps to 300 + (349 - 300) *
        /// 5 = 545.
        /// </summary>
        private readonly int maxDial = GetPressureFromDegrees(maxDegrees);
        /// <summary>
        /// The dial is drawn about the origin from -100 to 100, a 200-unit square that ScaleXY and
        /// ArrangeOverride assume.
        /// </summary>
        private const double radius = 100;
        private const int skipTick = 10;
        private const int maxPressure = 300;
        private const int maxDegrees = 349;
        private const int pressurePerLogDegree = 5;
        /// <summary>
        /// Every 40 degrees there is a long, labelled tick. Every 20 degrees there is a medium
        /// tick, whose length is also 20. The remaining ticks are 10 long.
        /// </summary>
        private const int majorTick = 40;
        private const int minorTick = 20;
        private const int maxNeedles = 3;

        private Brush brushR = Brushes.Red;
        private Brush brushL = Brushes.Yellow;
        private Brush brushP = Brushes.LightGreen;

        private Image[] images = new Image[maxNeedles];
        private DrawingGroup[] drawingGroups = new DrawingGroup[maxNeedles];
        private RotateTransform[] transforms = new RotateTransform[maxNeedles];

        /// <summary>
        /// Needle images are added to the canvas in index order, so the pump needle at 0 lies
        /// beneath the right needle, and the left needle is on top.
        /// </summary>
        private const int imageIdxR = 1;
        private const int imageIdxL = 2;
        private const int imageIdxP = 0;

        public delegate void delegateEventHandler(ctlManometer Manometer);
        delegateEventHandler delegateCallback = new delegateEventHandler(EventHandler);

        public ctlManometer()
        {
            InitializeComponent();
            // CreateGauge fills the images, drawingGroups and transforms arrays. The SetVisibility
            // and SetPressure methods read those arrays.
            Init();
        }
        private void Init()
        {
            CreateGauge();
        }

        public void SetDebugMode(bool on)
        {
            IsCalibrationMode = on;
            // Hidden, unlike Collapsed, keeps the pump needle's and text's layout space when they
            // are switched off.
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
            // Readings below 5 read as 0 and readings above 545 read as 545. For example, 600
            // becomes 545 and so reaches the last tick position at 349 degrees.
            if (pressure < 5)
                pressure = 0;
            else if (pressure > maxDial)
                pressure = maxDial;
            return pressure;
        }

        private void SetPressure(double pressure, int pressureIdx)
        {
            double degrees;
            RotateTransform rotateTransform;

            // Example: 400 clamps to 400 and maps to 300 + 100 / 5 = 320 degrees. Because the
            // needles are drawn along the zero tick, a rotation by that amount lands on the
            // 320-degree tick, which is labelled 400.
            degrees = GetDegreesFromPressure(VerifyPressure(pressure));
            rotateTransform = transforms[pressureIdx];
            // Transforms entries are only filled by CreateGauge. When an entry is null there is no
            // needle, and the reading is dropped.
            if (null != rotateTransform)
            {
                if (rotateTransform.Angle != degrees)
                {
                    rotateTransform.Angle = degrees;
                }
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
            // The text shows the unclamped reading with one decimal, while the needle uses the
            // clamped value.
            PressureP.Text = pressure.ToString("F1");
        }

        public void EventHandler(object sender, EventArgs e)
        {
            // Called from data gathering thread, need to put on this threads context
            if (Dispatcher.Thread != System.Windows.Threading.Dispatcher.CurrentDispatcher.Thread)
            {
                Dispatcher.BeginInvoke(delegateCallback, this); 
                return;
            }
            // Called from the controls thread context
            EventHandler(this);
        }

        private static void EventHandler(ctlManometer Manometer)
        {
            if (null != Manometer.Module)
            {
                // Check if CalibrationMode and Do NOT translate output to the users pressure cuff setting.
                Manometer.SetPressureRight(Manometer.IsCalibrationMode ? Manometer.Module.PressureRawRight : Manometer.Module.PressureRight);
                Manometer.SetPressureLeft(Manometer.IsCalibrationMode ? Manometer.Module.PressureRawLeft : Manometer.Module.PressureLeft);
                Manometer.SetPressurePump(Manometer.IsCalibrationMode ? Manometer.Module.PressureRawPump : Manometer.Module.PressurePump);
            }
        }

        public void SetModule(IModInflator Module)
        {
            if (null != this.Module)
            {
                this.Module.EventDelDataEnqueued(EventHandler);
            }
            // this.Module names the field, and Module names the parameter. The old subscription is
            // removed before the new one is added.
            this.Module = Module;
            if (null != this.Module)
            {
                this.Module.EventAddDataEnqueued(EventHandler);
            }
        }

        /// <summary>
        /// The dial's design size is 200 by 200. Example: a 400 by 300 area gives min(2, 1.5) =
        /// 1.5.
        /// </summary>
        private double ScaleXY(Size bounds)
        {
            double scaleX, scaleY;

            scaleX = bounds.Width / 200;
            scaleY = bounds.Height / 200;
            return Math.Min(scaleX, scaleY);
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            double scale;
            TransformGroup transformGroup;

            // Example: 400 by 300 gives 1.5, and after the 0.9 factor 1.35. The centre lands at
            // (135, 135), and the dial spans 0 to 270 on each axis, so the spare room falls to the
            // right and below.
            scale = ScaleXY(arrangeBounds);

            // Render with a little bit extra room around the edge,
            // leaving the actual coords from 0 to 200
            scale *= 0.9;

            transformGroup = new TransformGroup();
            // Translation is applied before scaling, so the centre lands at the scaled radius.
            transformGroup.Children.Add(new TranslateTransform(radius, radius));
            transformGroup.Children.Add(new ScaleTransform(scale, scale, 0, 0));

            // A RenderTransform does not affect layout, so the base arrange below sees the
            // untransformed size.
            DrawingArea.RenderTransform = transformGroup;

            return base.ArrangeOverride(arrangeBounds);
        }

        /// <summary>
        /// Up to 300, degrees equal pressure. Above 300, every 5 pressure units add one degree, so
        /// 545 gives 300 + 245 / 5 = 349. This function is the inverse of GetPressureFromDegrees
        /// over that range.
        /// </summary>
        private static double GetDegreesFromPressure(double pressure)
        {
            if (pressure <= maxPressure)
            {
                return pressure;
            }
            return maxPressure + ((pressure - maxPressure) / pressurePerLogDegree);
        }


        /// <summary>
        /// Integer inverse of GetDegreesFromPressure. Example: 320 degrees gives 300 + 20 * 5 =
        /// 400, which is the label at that tick.
        /// </summary>
        private static int GetPressureFromDegrees(int degrees)
        {
            if (degrees <= maxPressure)
            {
                return degrees;
            }
            return maxPressure + ((degrees - maxPressure) * pressurePerLogDegree);
        }

        private void CreateGauge()
        {
            int i;
            double x1, y1, x2, y2, tickCoord;

            // A canvas that already holds more than two children is taken as already built, so
            // ticks and needles are not added a second time.
            if (DrawingArea.Children.Count > 2)
            {
                return;
            }


            // Ticks fall at i = 0, 10, …, 340; 349 is not a multiple of 10, so no tick is drawn at
            // the end.
            for (i = 0; i <= maxDegrees; i += skipTick)
            {
                // The offset of 120 puts zero at the lower left. With WPF's downward y axis,
                // growing angles run clockwise over the top; i = 340 sits at 460, which equals 100
                // degrees, on the lower right.
                int degrees = i + 120;

                double angle = Math.PI * degrees / 180;
                Line l = new Line();

                double cos = Math.Cos(angle);
                double sin = Math.Sin(angle);

                int tickLen;

                // Example: i = 80 is a major tick, i = 60 only passes the 20-degree test, and i =
                // 50 gets the short tick.
                if (i % majorTick == 0)
                {
                    tickLen = 30;
                    l.StrokeThickness = 3;
                }
                else if (i % minorTick == 0)
                {
                    tickLen = minorTick;
                    l.StrokeThickness = 2;
                }
                else
                {
                    tickLen = skipTick;
                    l.StrokeThickness = 1;
                }

                x1 = cos * (radius - tickLen);
                y1 = sin * (radius - tickLen);

                x2 = cos * radius;
                y2 = sin * radius;

                l.X1 = x1;
                l.Y1 = y1;
                l.X2 = x2;
                l.Y2 = y2;

                // Ticks past 300 degrees mark the compressed range. Ticks from 240 to 300 are
                // drawn red.
                if (i > maxPressure)
                {
                    l.Stroke = Brushes.Orange;
                }
                else if (i >= (240))
                {
                    l.Stroke = Brushes.Red;
                }
                else
                {
                    l.Stroke = Brushes.Black;
                }

                DrawingArea.Children.Add(l);

                if (i % majorTick == 0)
                {
                    // Labels show pressure, not degrees, so the major tick at 320 reads 400.
                    int tickPressure = GetPressureFromDegrees(i);
                    TextBlock t = new TextBlock();

                    // The label anchor sits 42 units in from the rim, inside the longest tick. The
                    // measured text size then pulls the TextBlock up and to the left of that
                    // point.
                    tickCoord = sin * (radius - 42);

                    t.Text = tickPressure.ToString();
                    t.Foreground = l.Stroke;
                    t.FontSize = 16;

                    FormattedText formattedText = new FormattedText(
                                                        t.Text,
                                                        System.Globalization.CultureInfo.InvariantCulture,
                                                        System.Windows.FlowDirection.LeftToRight,
                                                        new Typeface("Segoe UI Emoji"),
                                                        16,
                                                        Foreground);

                    double adjustY = 0.75;      // Adjust label height slop
                    double adjustX = 0.9;       // Adjust label width slop


                    Canvas.SetTop(t, tickCoord - formattedText.Height * adjustY);
                    // tickCoord is reused: first it holds the Y position from sin, now the X
                    // position from cos.
                    tickCoord = cos * (radius - 42);
                    Canvas.SetLeft(t, tickCoord - formattedText.Width * adjustX);

                    DrawingArea.Children.Add(t);
                }
                // The needles are built once, at the zero tick, using its cos and sin, so a
                // rotation angle of 0 points at zero.
                if (i == 0)
                {
                    Point position = new Point(0, 0);
                    double eccentricity = 30;
                    // The tail point lies 30 units behind the centre, opposite the tip; the tip is
                    // the outer end of the zero tick.
                    Point offset = new Point(-cos * eccentricity, -sin * eccentricity);
                    Point endpos = new Point(x2,
                                             y2);

                    Pen pen = new Pen(Brushes.Transparent, 0);
                    for (int n = 0; n < maxNeedles; n++)
                    {

                        Image image = new Image();

                        images[n] = image;
                        drawingGroups[n] = new DrawingGroup();
                        transforms[n] = new RotateTransform();

                        drawingGroups[n].Transform = transforms[n];
                        DrawingImage drawingImage = new DrawingImage(drawingGroups[n]);

                        image.Source = drawingImage;

                        // Placing the image's top-left at (-100, -100) centres its 200-unit
                        // drawing on the dial origin.
                        Canvas.SetLeft(image, -100);
                        Canvas.SetTop(image, -100);

                        DrawingArea.Children.Add(image);

                    }

                    Pen needlePen = new Pen(brushP, 3);
                    // Append opens a context that adds to this group's content; Close commits what
                    // was drawn.
                    DrawingContext drawingContext = drawingGroups[imageIdxP].Append();

                    // The invisible rim circle fixes the drawing's bounds to the dial circle.
                    // Without it the image would resize and shift as the needle turns, instead of
                    // staying centred while the transform rotates it about the origin.
                    drawingContext.DrawEllipse(Brushes.Transparent, pen, position, radius, radius);
                    drawingContext.DrawLine(needlePen, offset, endpos);
                    drawingContext.DrawEllipse(brushP, needlePen, position, 3, 3);
                    drawingContext.DrawEllipse(brushP, needlePen, offset, 6, 6);
                    drawingContext.Close();

                    Pen needleOutlinePen = new Pen(Brushes.Gray, 5);
                    Pen rightNeedlePen = new Pen(Brushes.Red, 6);
                    Pen leftNeedlePen = new Pen(Brushes.Yellow, 4);

                    drawingContext = drawingGroups[imageIdxL].Append();
                    drawingContext.DrawEllipse(Brushes.Transparent, pen, position, radius, radius);
                    // The wider gray line is drawn first, so the narrower yellow line on top
                    // leaves a gray edge around the left needle.
                    drawingContext.DrawLine(needleOutlinePen, offset, endpos);
                    drawingContext.DrawLine(leftNeedlePen, offset, endpos);
                    drawingContext.DrawEllipse(Brushes.Yellow, leftNeedlePen, position, 3, 3);
                    drawingContext.DrawEllipse(Brushes.Yellow, leftNeedlePen, offset, 4, 4);
                    drawingContext.Close();

                    drawingContext = drawingGroups[imageIdxR].Append();
                    drawingContext.DrawEllipse(Brushes.Transparent, pen, position, radius, radius);
                    drawingContext.DrawLine(rightNeedlePen, offset, endpos);
                    drawingContext.DrawEllipse(Brushes.Red, rightNeedlePen, position, 3, 3);
                    drawingContext.DrawEllipse(Brushes.Red, rightNeedlePen, offset, 4, 4);
                    drawingContext.Close();

                }
            }
        }
    }
}
