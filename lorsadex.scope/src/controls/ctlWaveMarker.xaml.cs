/*
 * Draws a single wave marker on a canvas and blinks it with an opacity animation. SetWaveMarker
 * adds two copies of the same shape: a thin one that stays visible, and a thick one that starts
 * hidden and becomes the animated MarkerShape. BeginAnimation builds the storyboard on first use,
 * starts it and shows the thick shape. StopAnimation stops it and hides that shape again. SetBP
 * and SetTemperature fill the two text blocks beside the marker.
 */
using lorsadex.data.common;
using lorsadex.data.scope.wave;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace lorsadex.scope.controls
{
    /// <summary>
    /// Interaction logic for ctlWaveMarker.xaml
    /// </summary>
    public partial class ctlWaveMarker : UserControl
    {
        /// <summary>
        /// The thick, animated copy of the marker; while it is null the animation calls do nothing.
        /// </summary>
        Shape MarkerShape;
        public ctlWaveMarker()
        {
            InitializeComponent();
        }

        // Marker to Display

        public CWaveMarker WaveMarker
        {
            get;
            set;
        }
        public void SetWaveMarker(CWaveMarker WaveMarker, int GridSizeHeightMM, int gridSizeWidthMM)
        {
            // A null marker leaves the control empty, so a later BeginAnimation finds no shape and
            // does nothing.
            if (WaveMarker == null)
                return;

            this.WaveMarker = WaveMarker;

            Rectangle MarkerShape1;
            // Left/right markers are grid-sized rectangles placed at a right offset of 0. Every
            // other marker type is a vertical line at x 0 spanning one grid height.
            if (WaveMarker.MarkerType == eMarkerType.LeftRight)
            {
                MarkerShape1 = new Rectangle();
                MarkerShape1.Height = GridSizeHeightMM ;
                MarkerShape1.Width = gridSizeWidthMM;
                MarkerShape1.Stroke = Brushes.Green;
                MarkerShape1.StrokeThickness = 1;
                Canvas.SetRight(MarkerShape1, 0);
                DrawingArea.Children.Add(MarkerShape1);

                MarkerShape1 = new Rectangle();
                MarkerShape1.Height = GridSizeHeightMM;
                MarkerShape1.Width = gridSizeWidthMM;
                MarkerShape1.Stroke = Brushes.Green;
                MarkerShape1.StrokeThickness =4;
                Canvas.SetRight(MarkerShape1, 0);
                // Goes through Add so this copy starts hidden and is the one the storyboard
                // targets.
                Add(MarkerShape1);

                // Opacity will blink between 0.5 and 0 for this shape.
                myDoubleAnimationFrom = 0.5;
                myDoubleAnimationTo = 0;
            }
            else
            {
                Line MarkerShape2 = new Line();
                MarkerShape2.X1 = 0;
                MarkerShape2.X2 = 0;
                MarkerShape2.Y1 = 0;
                MarkerShape2.Y2 = GridSizeHeightMM;
                MarkerShape2.Stroke = Brushes.Green;
                MarkerShape2.StrokeThickness = 0.5;
                DrawingArea.Children.Add(MarkerShape2);

                MarkerShape2 = new Line();
                MarkerShape2.X1 = 0;
                MarkerShape2.X2 = 0;
                MarkerShape2.Y1 = 0;
                MarkerShape2.Y2 = GridSizeHeightMM;
                MarkerShape2.Stroke = Brushes.Green;
                MarkerShape2.StrokeThickness = 5;
                Add(MarkerShape2);
                myDoubleAnimationFrom = 0.5;
                myDoubleAnimationTo = 0;
            }
        }
        void Add(Shape MarkerShape)
        {
            this.MarkerShape = MarkerShape;
            MarkerShape.Visibility = Visibility.Hidden;
            DrawingArea.Children.Add(MarkerShape);
        }

        DoubleAnimation myDoubleAnimation;
        Storyboard myStoryboard;
        double myDoubleAnimationTo;
        double myDoubleAnimationFrom;

        void CreateAnimation()
        {
            // The storyboard is built only once: later calls reuse the existing one, and nothing
            // is built before a shape exists.
            if (MarkerShape == null || myStoryboard != null)
                return;

            MarkerShape.Name = "ctlMarker";
            // The storyboard finds its target by name, so the shape is registered in a name scope
            // set on this control, which is also the element passed to Begin and Stop.
            NameScope.SetNameScope(this, new NameScope());
            this.RegisterName(MarkerShape.Name, MarkerShape);

            myDoubleAnimation = new DoubleAnimation();
            myDoubleAnimation.From = myDoubleAnimationFrom;
            myDoubleAnimation.To = myDoubleAnimationTo;
            myDoubleAnimation.Duration = new Duration(TimeSpan.FromSeconds(1));
            // One second per direction, auto-reversed and repeating forever, so the marker fades
            // out and back every two seconds until stopped.
            myDoubleAnimation.RepeatBehavior = RepeatBehavior.Forever;
            myDoubleAnimation.AutoReverse = true;

            myStoryboard = new Storyboard();
            myStoryboard.Children.Add(myDoubleAnimation);
            Storyboard.SetTargetName(myDoubleAnimation, MarkerShape.Name);
            Storyboard.SetTargetProperty(myDoubleAnimation, new PropertyPath(Canvas.OpacityProperty));
        }

        public TextBlock MarkerTextRight
        {
            get { return ctlMarkerTextRight; }
        }
        public TextBlock MarkerTextLeft
        {
	        get { return ctlMarkerTextLeft;}
        }

        public void SetBP(double bp)
        {
            // Example: 120.6 shows "121" with "mmHg"; temperature keeps one decimal, so 98.64
            // shows "98.6".
            MarkerTextLeft.Text = bp.ToString("F0");
            MarkerTextRight.Text = "mmHg";
        }
        public void SetTemperature(double temperature)
        {
            MarkerTextLeft.Text = temperature.ToString("F1");
            MarkerTextRight.Text = "Fahrenheit";
        }

        public void BeginAnimation()
        {
            CreateAnimation();
            if (myStoryboard != null)
                myStoryboard.Begin(this, true);

            if (MarkerShape != null)
                MarkerShape.Visibility = Visibility.Visible;
        }

        public void StopAnimation()
        {
            // Hiding the thick shape leaves the thin copy drawn, so the marker stays visible but
            // stops blinking.
            if (myStoryboard != null)
                myStoryboard.Stop(this);

            if (MarkerShape != null)
                MarkerShape.Visibility = Visibility.Hidden;
        }
    }

}
