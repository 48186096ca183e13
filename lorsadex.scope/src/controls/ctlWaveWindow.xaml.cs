/*
 * Draws one waveform strip in grid millimetre units and scales the whole drawing to fit the space
 * that layout offers. SetWave is the main entry point. It takes the grid size from the wave,
 * rebuilds the grid and, for NIBP waves, a zero line, then redraws the frozen wave path. It adds a
 * marker control for each marker that is not user-defined and finally shifts the wave layer by the
 * wave's offset. MeasureOverride and ArrangeOverride share ScaleXY, so the measured and arranged
 * sizes agree. The four corner texts sit beside the drawing, and the bottom-right text is built
 * from two slots.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows;

using lorsadex.data.scope.wave;

namespace lorsadex.scope.controls
{
    public partial class ctlWaveWindow : UserControl
    {
        /// <summary>
        /// The grid path is kept so that CreateGrid can remove the previous one from the canvas
        /// before adding a new one.
        /// </summary>
        System.Windows.Shapes.Path pathGrid;
        /// <summary>
        /// Zero-line helper, created only for NIBP waves; its path lives on the same canvas as the
        /// grid.
        /// </summary>
        CPathZero pathZero;
        /// <summary>
        /// Reused across SetWave calls; its path is added back to the wave canvas after each clear.
        /// </summary>
        CPathWave pathWaveFrozen;
        /// <summary>
        /// Created once in SetWave and installed as the wave canvas RenderTransform; later calls
        /// change only its X offset.
        /// </summary>
        TranslateTransform translateTransformFrozenWave;

        /// <summary>
        /// Two bottom-right text slots: index 0 is set by SetTextBottomRight2 and index 1 by
        /// SetTextBottomRight, and they are shown in that order.
        /// </summary>
        string[] textBottomRight = new string[2];

        public ctlWaveWindow()
        {
            InitializeComponent();

            // The defaults describe a 100 by 40 mm grid; SetWave overwrites both sizes from the
            // wave it shows.
            this.GridSizeHeightMM      = 40;
            this.GridSizeWidthMM       = 100;
            this.GridStroke            = Brushes.LightBlue;
            this.GridStrokeThickness   = 0.300;
            this.WaveStroke            = Brushes.Red;
            this.WaveStrokeThickness   = 0.600;
            this.ZeroStroke            = Brushes.Green;
        }

        public int GridSizeHeightMM { set; get; }
        public int GridSizeWidthMM { set; get; }
        public Brush GridStroke { set; get; }
        public double GridStrokeThickness { set; get; }
        public Brush WaveStroke { set; get; }
        public double WaveStrokeThickness { set; get; }
        public Brush ZeroStroke { set; get; }

        /// <summary>
        /// Returns one uniform scale from grid millimetres to layout units. Example: bounds of 500
        /// by 200 with a 100 by 40 grid give scaleX 5, capped to about 3.94, and scaleY 5, so the
        /// result is about 3.94. An infinite side falls back to its cap, and any exception yields
        /// 1.0.
        /// </summary>
        private double ScaleXY(Size bounds)
        {
            try
            {
                const double maxX = 10 / 2.54;
                double scaleX = double.IsInfinity(bounds.Width)  ? maxX               : bounds.Width  / this.GridSizeWidthMM;
                if (scaleX > maxX) scaleX = maxX;
                double scaleY = double.IsInfinity(bounds.Height) ? this.GridSizeWidthMM : bounds.Height / this.GridSizeHeightMM;
                if (scaleY > this.GridSizeWidthMM) scaleY = this.GridSizeWidthMM;
                // Taking the smaller of the two scales keeps the grid's aspect ratio while fitting
                // both directions.
                return Math.Min(scaleX, scaleY);
            }
            catch
            {
                return 1.0;
            }
        }
        /// <summary>
        /// Returns the scaled grid size as the desired size without calling base.MeasureOverride,
        /// so this override does not measure child elements.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            double scale = ScaleXY(constraint);
            return new Size((GridSizeWidthMM * scale), (GridSizeHeightMM * scale));
        }
        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            // The clip is given in grid millimetres because it is set on the same element whose
            // RenderTransform scales it, so it trims anything drawn outside the grid.
            RectangleGeometry rectangleClip = new RectangleGeometry(new Rect(0, 0, this.GridSizeWidthMM, this.GridSizeHeightMM));
            this.DrawingAreaWaveWindow.Clip = rectangleClip;

            // Uses the same ScaleXY as measuring, so for equal bounds the arranged size matches
            // the measured one.
            double scale = ScaleXY(arrangeBounds);
            TransformGroup transformGroup = new TransformGroup();
            transformGroup.Children.Add(new ScaleTransform(scale, scale, 0.0, 0.0));
            this.DrawingAreaWaveWindow.RenderTransform = transformGroup;

            // The base class still arranges the children, but the size it returns is replaced by
            // the scaled grid size.
            Size sizeFinal = base.ArrangeOverride(arrangeBounds);
            sizeFinal.Width    = this.GridSizeWidthMM * scale;
            sizeFinal.Height   = this.GridSizeHeightMM * scale;
            return sizeFinal;
        }
        /// <summary>
        /// Rebuilds the grid path from the current grid size, brush and thickness, replacing any
        /// earlier path.
        /// </summary>
        public void CreateGrid()
        {
            Canvas canvas = this.DrawingAreaGrid;
            if (this.pathGrid != null)
            {
                canvas.Children.Remove(this.pathGrid);
                this.pathGrid = null;
            }
            this.pathGrid = CPathGrid.CreateGridPath( GridSizeWidthMM, GridSizeHeightMM, GridStroke, GridStrokeThickness);
            canvas.Children.Add(this.pathGrid);
        }
        /// <summary>
        /// Removes the old zero-line path, then draws a new one only when the wave's modality is
        /// NIBP.
        /// </summary>
        void CreateZero(CWave wave)
        {
            Canvas canvas = this.DrawingAreaGrid;
            if (this.pathZero != null)
            {
                // The old helper is dropped only when it had a path; otherwise it is kept and
                // reused below.
                if( this.pathZero.path != null)
                { 
                    canvas.Children.Remove(this.pathZero.path);
                    this.pathZero = null;
                }
            }
            if (wave != null && wave.Modality == eModality.NIBP)
            { 
                if (this.pathZero == null)
                    this.pathZero   = new CPathZero();
                this.pathZero.CreatePathZero( wave, this.GridSizeWidthMM, this.GridSizeHeightMM, this.ZeroStroke, WaveStrokeThickness, false);
                if (this.pathZero.path != null)
                    canvas.Children.Add(this.pathZero.path);
            }
        }
        public void SetTextTopLeft(string text)
        { 
            this.ctlTextTopLeft0.Text = text;
        }
        public void SetTextTopMiddle(string text)
        { 
            this.ctlTextTopMiddle0.Text = text;
        }
        public void SetTextTopRight(string text)
        { 
            this.ctlTextTopRight0.Text  = text;
        }
        public void SetTextBottomLeft(string text)
        { 
            this.ctlTextBottomLeft0.Text = text;
        }
        /// <summary>
        /// Joins the non-empty slots with line breaks. For example, slots of an empty string and
        /// 120/80 give just 120/80, and two filled slots give two lines.
        /// </summary>
        void UpdateTextBottomRight()
        {
            var text = new System.Text.StringBuilder();
            foreach( string item in this.textBottomRight)
            {
                if (string.IsNullOrEmpty(item)) continue;
                if (text.Length > 0)
                    text.AppendLine();
                text.Append(item);
            }
            this.ctlTextBottomRight0.Text = text.ToString();
        }
        public void SetTextBottomRight2(string text)
        { 
            this.textBottomRight[0] = text;
            UpdateTextBottomRight();
        }
        public void SetTextBottomRight(string text)
        { 
            this.textBottomRight[1] = text;
            UpdateTextBottomRight();
        }
        /// <summary>
        /// gridSizeWidthMM is used only when wave is null, and in that case the grid height keeps
        /// its previous value.
        /// </summary>
        public void SetWave(CWaves waves, CWave wave, int gridSizeWidthMM=100)
        {
            // Clearing removes the previous frozen path and every marker control; both are added
            // again below.
            this.DrawingAreaWave.Children.Clear();

            // The scroll is reset before rebuilding, so a null wave or null waves leaves the strip
            // unshifted.
            if ( this.translateTransformFrozenWave != null)
                this.translateTransformFrozenWave.X = 0.0;

            if (wave != null)
            {
                // A wave without a positive width falls back to 100 mm.
                this.GridSizeWidthMM = ((wave.GridSizeWidthMM <= 0)  ? 100 : wave.GridSizeWidthMM);
                this.GridSizeHeightMM = wave.GridSizeHeightMM;
            }
            else
            {
                this.GridSizeWidthMM = gridSizeWidthMM;
            }

            CreateGrid();

            CreateZero(wave);

            if ( this.pathWaveFrozen == null)
                this.pathWaveFrozen = new CPathWave();
            this.pathWaveFrozen.CreateFrozenWavePath(wave, this.GridSizeWidthMM, this.GridSizeHeightMM, this.WaveStroke, this.WaveStrokeThickness);
            this.DrawingAreaWave.Children.Add(this.pathWaveFrozen.path);

            if (waves != null &&
                wave != null)
            { 
                waves.VerifyDefaultMarkers();

                foreach (CWaveMarker waveMarker in waves.WaveMarkers.WaveMarkers)
                { 
                    // User-defined markers get no control here; every other marker gets one, which
                    // UpdateWaveMarker then positions and fills.
                    if (waveMarker.MarkerType == eMarkerType.UserDefined) continue;
                    var ctlWaveMarker = new ctlWaveMarker();
                    ctlWaveMarker.SetWaveMarker(waveMarker, this.GridSizeHeightMM, this.GridSizeWidthMM);
                    this.DrawingAreaWave.Children.Add(ctlWaveMarker);
                    UpdateWaveMarker(waves, wave, waveMarker, ctlWaveMarker);
                }
            }

            if (this.translateTransformFrozenWave == null)
                this.DrawingAreaWave.RenderTransform = this.translateTransformFrozenWave = new TranslateTransform();
            // Scrolls the frozen wave by its window offset; without waves the offset stays at zero.
            if (wave != null && waves != null)
                this.translateTransformFrozenWave.X = (double)wave.OffsetMM(waves.WaveMarkers.WaveWindowSeconds());
        }
        /// <summary>
        /// Positions a marker control and fills its text, and does nothing unless the control
        /// belongs to that marker. The left edge is the grid width minus the marker's offset in mm,
        /// so with a 100 mm grid and an offset of 30 mm the marker sits at 70.
        /// </summary>
        void UpdateWaveMarker(CWaves waves, CWave wave, CWaveMarker WaveMarker, ctlWaveMarker _ctlWaveMarker)
        {
            if (_ctlWaveMarker != null &&
                _ctlWaveMarker.WaveMarker == WaveMarker)
            {
                Canvas.SetLeft(_ctlWaveMarker, (double)(this.GridSizeWidthMM - wave.OffsetMM(WaveMarker.OffsetSeconds)));

                if (WaveMarker.MarkerType == eMarkerType.BP)
                    _ctlWaveMarker.SetBP(waves.GetPressure());
                else
                if (WaveMarker.MarkerType == eMarkerType.Temperature)
                    _ctlWaveMarker.SetTemperature( waves.GetTemperature());
                else
                if (WaveMarker.MarkerType == eMarkerType.UserDuration)
                {
                    _ctlWaveMarker.MarkerTextLeft.Text = WaveMarker.Text;
                    // For a duration marker, the time between it and its buddy is shown once, on
                    // whichever of the pair has the larger offset; the other marker's right text
                    // is blanked.
                    CWaveMarker waveMarkerBuddy = waves.WaveMarkers.GetBuddyMarker(WaveMarker);
                    string duration = string.Format("{0} Seconds", waves.WaveMarkers.GetDistance(WaveMarker, waveMarkerBuddy).ToString("F2"));
                    // The buddy's control may not exist yet while SetWave is still adding markers.
                    // When it is added later, its own call finds this control and sets both texts
                    // to match.
                    ctlWaveMarker u_ctlWaveMarker = FindWaveMarker(waveMarkerBuddy);
                    if (WaveMarker.OffsetSeconds > waveMarkerBuddy.OffsetSeconds)
                    {
                        _ctlWaveMarker.MarkerTextRight.Text = duration;
                        if( u_ctlWaveMarker != null)
                            u_ctlWaveMarker.MarkerTextRight.Text = "";
                    }
                    else
                    {
                        _ctlWaveMarker.MarkerTextRight.Text = "";
                        if( u_ctlWaveMarker != null)
                            u_ctlWaveMarker.MarkerTextRight.Text = duration;
                    }
                }
            }
        }
        /// <summary>
        /// Linear search of the wave canvas for the marker control bound to the given marker; a
        /// null marker or no match returns null.
        /// </summary>
        ctlWaveMarker FindWaveMarker( CWaveMarker WaveMarker)
        {
            if (WaveMarker != null)
            {
                foreach (var item in this.DrawingAreaWave.Children)
                {
                    var ctlWaveMarker = item as ctlWaveMarker;
                    if (ctlWaveMarker != null &&
                        ctlWaveMarker.WaveMarker == WaveMarker)
                        return ctlWaveMarker;
                }
            }
            return null;
        }
    }
}
