/*
 * Draws a live, sweeping waveform that overwrites itself from left to right, leaving a moving gap
 * in the trace. Samples are split across a fixed set of 100 Paths, each holding maxHole
 * consecutive samples, so erasing old data means trimming segments from small figures rather than
 * rebuilding one large one. SetWave or AsyncSetSize compute the sweep length and the segment size
 * in CheckDirtyParams. AddLine then drains the wave's queue, filters each sample and writes it at
 * xNew, while EraseOldLine removes the old sample at xErase, maxHole slots ahead. Every Path
 * shares the transforms from ResetTransform, and UpdateSizeAndPosition sets their vertical offset
 * and scale.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Numerics;

using lorsadex.data.scope.wave;

using drabetia.share.utils;

namespace lorsadex.scope.controls
{
    public class CPathWaveRunning
    {
        /// <summary>
        /// Number of Path objects the sweep is divided into; it is also the upper clamp for
        /// GridSizeHeightMM.
        /// </summary>
        const int nPaths = 100;

        #region Properties

        public List<Path> paths { get; private set; }
        public TransformGroup transformGroup { get; private set; }
        public TranslateTransform translateTransform { get; private set; }
        public ScaleTransform scaleTransform { get; private set; }

        private CWave wave;
        public CWave Wave
        {
            get
            {
                return wave;
            }
            private set
            {
                wave = value;
            }
        }

        /// <summary>
        /// Write index (next sample slot) and erase index (next old slot to clear). xErase runs
        /// maxHole slots ahead of xNew to keep a gap in the trace.
        /// </summary>
        private int xNew = 0;
        private int xErase = 0;

        /// <summary>
        /// Pool of reusable LineSegment objects, one per sample slot. A slot's segment is updated
        /// in place and re-added on each sweep.
        /// </summary>
        private List<LineSegment> lineSegments = new List<LineSegment>();

        private int gridSizeHeightMM;
        public int GridSizeHeightMM
        {
            get
            {
                return gridSizeHeightMM;
            }
            private set
            {
                // Clamped to the range 0..nPaths, that is 0..100.
                if (value < 0)
                {
                    gridSizeHeightMM = 0;
                }
                else if (value > nPaths)
                {
                    gridSizeHeightMM = nPaths;
                }
                else
                    gridSizeHeightMM = value;
            }
        }

        private int gridSizeWidthMM;
        public int GridSizeWidthMM
        {
            get
            {
                return gridSizeWidthMM;
            }
            private set
            {
                // Clamped to the range 0..1000.
                if (value < 0)
                {
                    gridSizeWidthMM = 0;
                }
                else if (value > 1000)
                {
                    gridSizeWidthMM = 1000;
                }
                else
                    gridSizeWidthMM = value;
            }
        }

        /// <summary>
        /// scaleX is grid units per sample, maxX is the number of samples in one sweep, and maxHole
        /// is both the gap width and the number of samples per Path.
        /// </summary>
        private double scaleX = 1.0;
        int maxX = 1;
        int maxHole = 10;

        public Brush Stroke { get; private set; }
        public double StrokeThickness { get; private set; }

        /// <summary>
        /// Filter state persists across AddLine calls. The cached cutoffs let AddLine recompute
        /// filterExpX only when the wave's cutoff changes.
        /// </summary>
        lorsadex.data.filters.CFilterExponential HPF =
            new lorsadex.data.filters.CFilterExponential(
                1, 0, 1, 1);
        decimal HPF_Fc = 0;
        lorsadex.data.filters.CFilterExponential LPF =
            new lorsadex.data.filters.CFilterExponential(
                1, 0, 0, 10);
        decimal LPF_Fc = 0;

        #endregion

        public CPathWaveRunning()
        {
            this.CreatePaths();
        }

        private void CreatePaths()
        {
            paths = new List<Path>();

            while (paths.Count < nPaths)
            {
                Path path = new System.Windows.Shapes.Path();
                paths.Add(path);

                PathGeometry pathGeo = new PathGeometry();
                path.Data = pathGeo;

                PathFigureCollection pathFigures = new PathFigureCollection();
                pathGeo.Figures = pathFigures;

                // always exactly 1 line
                pathFigures.Add(new PathFigure());
            }

            // Pre-sizes the segment pool to 1001 entries; CheckDirtyParams grows it when a sweep
            // needs more slots.
            while (lineSegments.Count <= 1000)
            {
                lineSegments.Add(new LineSegment());
            }
        }

        #region Running Waveform

        private decimal WaveHz
        {
            get
            {
                if (Wave != null)
                {
                    return Wave.SampleRate;
                }
                // The defaults of 150 Hz and speed 25 apply only when no wave is set.
                return 150;
            }
        }
        private decimal WaveSpeed
        {
            get
            {
                if (Wave != null)
                {
                    return Wave.SweepSpeed;
                }
                return 25;
            }
        }
        private decimal WaveTime
        {
            get
            {
                // Seconds one sweep lasts: the grid width divided by the sweep speed, for example
                // 250 / 25 = 10.
                return GridSizeWidthMM / WaveSpeed;
            }
        }

        public void CreateRunningWavePath(Brush Stroke, double StrokeThickness)
        {
            this.ResetStroke(Stroke, StrokeThickness);
            this.ResetTransform();
        }

        public void ResetStroke(Brush Stroke, double StrokeThickness)
        {
            // A brush equal to the current one returns early, so a thickness change with the same
            // brush is not applied.
            if (object.Equals(this.Stroke, Stroke))
            {
                return;
            }
            this.Stroke = Stroke;
            this.StrokeThickness = StrokeThickness;
            
            foreach (Path path in paths)
            {
                path.Stroke = Stroke;
                path.StrokeThickness = StrokeThickness;
            }
        }

        public void ResetTransform()
        {
            // A new group replaces the old one on every Path, so this must run before
            // UpdateSizeAndPosition writes the transforms. Inversion is read from the current
            // Wave, so a flip takes effect only when this runs after SetWave.
            transformGroup = new TransformGroup();
            translateTransform = new TranslateTransform(0, 0);
            scaleTransform = new ScaleTransform(1, Wave != null && Wave.IsInverted ? -1 : +1, 0, 0);
            transformGroup.Children.Add(scaleTransform);
            transformGroup.Children.Add(translateTransform);

            foreach (Path p in paths)
            {
                PathGeometry pathGeo = p.Data as PathGeometry;
                if (pathGeo != null)
                {
                    pathGeo.Transform = transformGroup;
                }
            }
        }

        public void AsyncSetSize(
            bool forceRefresh,
            int GridSizeWidthMM, int GridSizeHeightMM
            )
        {
            this.GridSizeWidthMM = GridSizeWidthMM;
            this.GridSizeHeightMM = GridSizeHeightMM;

            // Recomputes the sweep parameters. With forceRefresh true, or when maxX changes, the
            // whole trace is erased and restarts at x = 0.
            this.CheckDirtyParams(forceRefresh);
        }

        public void SetWave(CWave wave, int GridSizeWidthMM, int GridSizeHeightMM)
        {
            this.Wave = wave;

            AsyncSetSize(true, GridSizeWidthMM, GridSizeHeightMM);

            // wave is dereferenced here, so SetWave needs a non-null wave. The running average
            // spans four seconds of samples.
            this.AverageRunning = new CFilterAvgerageRunning(1, wave.IndexFromSeconds(4));
        }

        CFilterAvgerageRunning AverageRunning;

        private void CheckDirtyParams(bool ForceRefresh)
        {
            // Previous sweep length, compared at the end to decide whether the trace must be
            // cleared.
            int xMaxPrev = this.maxX;

            if (this.Wave != null)
            {
                // Out-of-range rates and speeds are only logged; computation continues with them.
                if (this.WaveHz > 50000)
                {
                    CLogger.LogEcho.Info(string.Format("Unsuported WaveHz: {0}", this.WaveHz));
                }

                if (this.WaveSpeed > nPaths)
                {
                    CLogger.LogEcho.Info(string.Format("Unsuported WaveSpeed: {0}", this.WaveSpeed));
                }
                
                // Example: 500 Hz over a 10 s sweep gives maxX = 5000, and scaleX = 25 / 500 =
                // 0.05 per sample.
                this.maxX = (int)(this.WaveHz * this.WaveTime);
                this.scaleX = (double)(this.WaveSpeed / this.WaveHz);
                this.maxHole = Wave.IndexFromSeconds(Wave.OffsetSeconds(5));
            }
            else
            {
                this.maxX = 0;    // no data
                this.maxHole = 30;    // not working
            }

            // Caps the sweep at 500000 samples, which also bounds the segment pool grown below.
            if (this.maxX > 500000)
            {
                CLogger.LogEcho.Info(string.Format("Limited maxX: {0}", this.maxX));

                this.maxX = 500000;
            }

            // The pool must hold maxX + 1 segments so that every index up to maxX is valid.
            while (this.lineSegments.Count <= this.maxX)
            {
                this.lineSegments.Add(new LineSegment());
            }

            // A non-positive maxHole would break the division below and the path indexing, so it
            // falls back to 30.
            if (maxHole <= 0)
            {
                maxHole = 30;
            }

            // maxX / maxHole must stay below nPaths so that the last slot maps to an existing
            // Path. Example: maxX 5000 with maxHole 30 gives 166, so maxHole becomes 5000 / 100 +
            // 1 = 51, and slot 4999 maps to Path 98.
            if ((maxX/maxHole) >= nPaths)
            {
                CLogger.LogEcho.Info(string.Format("Limited maxHole: {0}", this.maxHole));

                this.maxHole = (maxX / nPaths) + 1;
            }

            if ((xMaxPrev != this.maxX) || ForceRefresh)
            {
                ForceRefresh = false;

                this.EraseEntireLine();
            }
        }

        public void UpdateSizeAndPosition()
        {
            if (this.Wave != null)
            {
                // dc is dropped when a high-pass cutoff is set, matching AddLine, which subtracts
                // the high-pass output from every sample.
                double dc =  Wave.DC * Wave.Scale * wave.ScaleADC;
                if (Wave.HPF_Fc > 0)
                {
                    dc = 0;
                }

                // Example: height 100, Position 10 and dc 0 give Y = 40.
                translateTransform.Y = (GridSizeHeightMM / 2) - Wave.Position + dc;

                scaleTransform.ScaleY = Wave.ScaleY();


                // While less than one second of samples has arrived, each call clears the trace
                // and resets the high-pass state, so the first second starts from a blank screen.
                if (wave.TotalSamples() < wave.SampleRate)
                {
                    // Clean start signal
                    this.EraseEntireLine();
                    HPF.Reset();
                }

            }
        }

        private void EraseEntireLine()
        {
            foreach (Path p in paths)
            {
                PathGeometry pathGeo = p.Data as PathGeometry;
                PathFigure pathFigure = pathGeo.Figures[0];

                while (pathFigure.Segments.Count > 0)
                {
                    pathFigure.Segments.Clear();
                }
            }

            // Writing restarts at x = 0 with the erase pointer already maxHole ahead; nothing
            // needs erasing there because every figure is now empty.
            this.xNew = 0;
            this.xErase = maxHole;
        }

        private void EraseStartHole()
        {
            // Called at wrap-around. It erases the first maxHole slots of the previous sweep so
            // that a gap opens before new samples are written, and it leaves xErase equal to
            // maxHole.
            this.xErase = 0;

            int count = maxHole;

            while (count-- > 0)
            {
                this.EraseOldLine();
            }
        }

        private void EraseOldLine()
        {
            // Path k owns slots k * maxHole up to (k + 1) * maxHole - 1; with maxHole 51, slot 120
            // belongs to Path 2.
            int path_index = xErase / maxHole;
            xErase += 1;

            // Past the last Path there is nothing to erase, but xErase has still advanced.
            if (paths.Count <= path_index)
            {
                return;
            }

            Path path = paths[path_index];

            PathGeometry pathGeo = path.Data as PathGeometry;
            PathFigure pathFigure = pathGeo.Figures[0];

            // destroy the hole erase line
            if (pathFigure.Segments.Count > 0)
            {
                // Removing the oldest segment moves StartPoint to that segment's end point, so the
                // remaining segments still draw where they were.
                LineSegment lineSegment = pathFigure.Segments[0] as LineSegment;

                pathFigure.Segments.RemoveAt(0);
                pathFigure.StartPoint = lineSegment.Point;
            }
        }

        public void AddLine()
        {
            float y_value = 0;

            try
            {
                if (this.Wave == null)
                {
                    return;
                }

                while (this.Wave.Dequeue(ref y_value))
                {
                    // Filter settings are synced from the wave on every sample, so changes made
                    // while running apply from the next sample on.
                    if (this.LPF.filterExpPoles != this.Wave.LPF_Order)
                    {
                        this.LPF.filterExpPoles = this.Wave.LPF_Order;
                    }

                    if (this.LPF_Fc != wave.LPF_Fc)
                    {
                        this.LPF_Fc = wave.LPF_Fc;
                        this.LPF.filterExpX = lorsadex.data.filters.CFilterExponential.GetExpX(this.Wave.LPF_Fc, this.Wave.SampleRate);
                    }

                    if (this.HPF_Fc != wave.HPF_Fc)
                    {
                        this.HPF_Fc = wave.HPF_Fc;
                        this.HPF.filterExpX = lorsadex.data.filters.CFilterExponential.GetExpX(this.Wave.HPF_Fc, this.Wave.SampleRate);
                    }

                    {
                        // 1. Low Pass Filter
                        this.LPF.In(0, y_value);
                        y_value = (float)this.LPF.Out(0, y_value);

                        // 2. High Pass Filter
                        this.HPF.In(0, y_value);
                        // The high-pass filter is fed every sample even when it is disabled, which
                        // keeps its state current; its output is subtracted only when HPF_Fc is
                        // above zero.
                        double dHPF = this.HPF.Out(0, y_value);

                        if (this.Wave.HPF_Fc > 0)
                        {
                            y_value -= (float)dHPF;
                        }
                    }

                    // End of sweep: wrap to the left edge and open the gap ahead of the pen.
                    if (this.xNew >= this.maxX)
                    {
                        this.xNew = 0;
                        this.xErase = 0;

                        this.EraseStartHole();
                    }

                    // One old slot is erased per new sample, so the gap keeps its width of maxHole
                    // as it moves.
                    this.EraseOldLine();

                    // Slots beyond the pool are not drawn, but xNew still advances.
                    if (lineSegments.Count > xNew)
                    {
                        LineSegment lineSegment = lineSegments[xNew];
                        Point point = lineSegment.Point;

                        point.Y = y_value;

                        point.X = this.xNew * scaleX;

                        // Point is a struct, so the edited copy must be written back for the
                        // segment to change.
                        lineSegment.Point = point;

                        Path path = paths[xNew / maxHole];
                        PathGeometry pathGeo = path.Data as PathGeometry;
                        PathFigure pathFigure = pathGeo.Figures[0];

                        // The first segment in an empty Path needs a start point. The previous
                        // slot's point joins it to the preceding Path, and slot 0 starts at its
                        // own point.
                        if (pathFigure.Segments.Count <= 0)
                        {
                            if (xNew == 0)
                            {
                                pathFigure.StartPoint = lineSegment.Point;
                            }
                            else
                            {
                                pathFigure.StartPoint = lineSegments[xNew - 1].Point;
                            }
                        }

                        // 4. Display Real Time ECG Waveform obtained
                        pathFigure.Segments.Add(lineSegment);
                    }

                    xNew++;
                }
            }
            catch (Exception e)
            {
                // Any exception ends this call after being logged, so it does not reach the
                // caller.
                CLogger.LogEcho.Error(e);
            }
        }

        #endregion
    }
}
