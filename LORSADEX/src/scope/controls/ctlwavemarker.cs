  /*
   * Draws a blinking marker on a wave. SetWaveMarker builds a thin green shape that stays steady
   * and a thicker copy that becomes the animated shape. BeginAnimation and StopAnimation then
   * start and stop an opacity blink on that thicker copy, with the storyboard built once on first
   * use. SetBP and SetTemperature write a value and unit into the two side text blocks,
   * independent of the shape.
   */
  using lorsadex.data.scope.wave;
  using System;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Media;
  using System.Windows.Media.Animation;
  using System.Windows.Shapes;

  namespace lorsadex.scope.controls
  {
    public partial class ctlWaveMarker : UserControl
    {
      public CWaveMarker WaveMarker { get; set; }

      private Shape MarkerShape;
      private DoubleAnimation myDoubleAnimation;
      private Storyboard myStoryboard;
      private double myDoubleAnimationTo, myDoubleAnimationFrom;

      public ctlWaveMarker()
      {
        this.InitializeComponent();
      }
      public void SetWaveMarker(CWaveMarker WaveMarker, int GridSizeHeightMM, int gridSizeWidthMM)
      {
        // A null marker leaves the control without shapes, so later BeginAnimation calls do
        // nothing.
        if (WaveMarker == null)
          return;
        this.WaveMarker = WaveMarker;

        // Bundle markers are GridSizeHeightMM by gridSizeWidthMM rectangles anchored to the right
        // edge; every other type is a vertical line GridSizeHeightMM tall at x 0.
        if (WaveMarker.MarkerType == eMarkerType.BUNDLE)
        {
          Rectangle inner = new Rectangle();
          inner.Height = GridSizeHeightMM; inner.Width = gridSizeWidthMM;
          inner.Stroke = Brushes.Green;
          inner.StrokeThickness = 1;

          Canvas.SetRight(inner, 0);
          this.DrawingArea.Children.Add(inner);

          Rectangle outer = new Rectangle();
          outer.Height = GridSizeHeightMM; outer.Width = gridSizeWidthMM;
          outer.Stroke = Brushes.Green;
          outer.StrokeThickness = 4;

          Canvas.SetRight(outer, 0);
          this.Add(outer);

          // Opacity runs from 0.5 down to 0, so even at its brightest the thick outline stays half
          // transparent over the thin one.
          this.myDoubleAnimationFrom = 0.5;
          this.myDoubleAnimationTo = 0.0;
        }
        else
        {
          Line inner = new Line();
          inner.X1 = 0; inner.X2 = 0; inner.Y1 = 0; inner.Y2 = GridSizeHeightMM;
          inner.Stroke = Brushes.Green;
          inner.StrokeThickness = 0.5;
          this.DrawingArea.Children.Add(inner);

          Line outer = new Line();
          outer.X1 = 0; outer.X2 = 0; outer.Y1 = 0; outer.Y2 = GridSizeHeightMM;
          outer.Stroke = Brushes.Green;
          outer.StrokeThickness = 5;
          this.Add(outer);

          this.myDoubleAnimationFrom = 0.5;
          this.myDoubleAnimationTo = 0.0;
        }
      }


      /// <summary>
      /// The shape starts hidden and becomes the animation target; only the last shape passed here
      /// is kept.
      /// </summary>
      private void Add(Shape MarkerShape)
      {
        this.MarkerShape = MarkerShape;
        this.MarkerShape.Visibility = Visibility.Hidden;

        this.DrawingArea.Children.Add(this.MarkerShape);
      }

      private void CreateAnimation()
      {
        if (this.MarkerShape == null)
          return;

        // Builds the storyboard at most once; later calls keep the first one.
        if (this.myStoryboard != null)
          return;


        this.MarkerShape.Name = "ctlMarker";
        // The storyboard finds its target by name, so the shape is registered in a name scope
        // owned by this control, the same element passed to Begin and Stop.
        NameScope.SetNameScope(this, new NameScope());
        this.RegisterName(this.MarkerShape.Name, this.MarkerShape);

        this.myDoubleAnimation = new DoubleAnimation();

        this.myDoubleAnimation.From = this.myDoubleAnimationFrom;
        this.myDoubleAnimation.To = this.myDoubleAnimationTo;
        // One second fading out and one second back through AutoReverse, repeating until stopped.
        this.myDoubleAnimation.Duration = new Duration(TimeSpan.FromSeconds(1));
        this.myDoubleAnimation.RepeatBehavior = RepeatBehavior.Forever;
        this.myDoubleAnimation.AutoReverse = true;

        // Use a Storyboard to blink the marker by animating its opacity
        this.myStoryboard = new Storyboard();
        this.myStoryboard.Children.Add(this.myDoubleAnimation);
        Storyboard.SetTargetName(this.myDoubleAnimation, this.MarkerShape.Name);
        Storyboard.SetTargetProperty(this.myDoubleAnimation, new PropertyPath(Shape.OpacityProperty));
      }

      public TextBlock MarkerTextRight
      {
        get { return ctlMarkerTextRight; }
      }
      public TextBlock MarkerTextLeft
      {
        get { return ctlMarkerTextLeft; }
      }
      public void SetBP(double bp)
      {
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
        if (this.myStoryboard != null)
          this.myStoryboard.Begin(this, true);
        if (this.MarkerShape != null)
          this.MarkerShape.Visibility = Visibility.Visible;
      }
      public void StopAnimation()
      {
        if (this.myStoryboard != null)
        {
          this.myStoryboard.Stop(this);
        }

        // Hiding the thick shape after stopping leaves only the thin, steady outline.
        if (this.MarkerShape != null)
          this.MarkerShape.Visibility = Visibility.Hidden;
      }

    }
  }
