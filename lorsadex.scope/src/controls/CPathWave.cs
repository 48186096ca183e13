/*
 * Draws a stored waveform once as a single WPF polyline. CreateFrozenWavePath builds the Path, a
 * scale-then-translate transform group and an empty PathGeometry. It then calls RedrawWave to fill
 * the geometry from the wave's samples, and UpdateSizeAndPosition to set the vertical offset and
 * scale. Samples pass through a low-pass filter and, when a high-pass cutoff is set, have a second
 * filter's output subtracted before they become points. The geometry and transforms live in
 * fields, so RedrawWave and UpdateSizeAndPosition may only be called after CreateFrozenWavePath.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;

using lorsadex.data.scope.wave;

namespace lorsadex.scope.controls
{
    public class CPathWave
    {
        #region Properties

        public Path path { get; set; }
        public TransformGroup transformGroup { get; set; }
        public TranslateTransform translateTransform { get; set; }
        public ScaleTransform scaleTransform { get; set; }
        /// <summary>
        /// Horizontal shift last written to translateTransform.X; it right-aligns the trace in the
        /// grid.
        /// </summary>
        public double transformX { get; set; }

        double StrokeThickness;
        PathGeometry pathGeo;

        int GridSizeHeightMM { get; set; }
        int GridSizeWidthMM { get; set; }

        #endregion

        #region Frozen Wave

        public void CreateFrozenWavePath(CWave wave, int GridSizeWidthMM, int GridSizeHeightMM)
        {
            // Defaults to a red stroke 0.4 units thick.
            this.CreateFrozenWavePath(wave, GridSizeWidthMM, GridSizeHeightMM, Brushes.Red, 0.4);
        }

        public void CreateFrozenWavePath(CWave wave, int GridSizeWidthMM, int GridSizeHeightMM, Brush Stroke, double StrokeThickness)
        {
            this.StrokeThickness = StrokeThickness;
            this.GridSizeWidthMM = GridSizeWidthMM;
            this.GridSizeHeightMM = GridSizeHeightMM;

            path = new System.Windows.Shapes.Path();

            path.Stroke = Stroke;
            path.StrokeThickness = StrokeThickness;

            transformGroup = new TransformGroup();
            translateTransform = new TranslateTransform(0, 0);
            scaleTransform = new ScaleTransform(1, wave != null && wave.IsInverted ? -1 : +1, 0, 0);
            // Order matters: the children apply in sequence, so the flip and vertical scale act
            // about y = 0 before the translation moves the trace to its baseline.
            transformGroup.Children.Add(scaleTransform);
            transformGroup.Children.Add(translateTransform);

            path.Data = pathGeo = new PathGeometry();
            path.Data.Transform = transformGroup;

            PathFigureCollection figs;
            pathGeo.Figures = figs = new PathFigureCollection();

            // The transforms must exist before this call, because building the geometry writes
            // translateTransform.X.
            RedrawWave(wave);
            UpdateSizeAndPosition(wave);
        }

        public void RedrawWave(CWave wave)
        {
            if (wave != null)
            {
                CreateFrozenWavePathGeometry(pathGeo, wave, GridSizeWidthMM, GridSizeHeightMM);
            }
        }

        public void UpdateSizeAndPosition(CWave wave)
        {
            if (wave != null)
            {
                // DC offset in display units. It is dropped when a high-pass cutoff is set, since
                // the drawn points already have the high-pass filter's output subtracted.
                double dc = wave.DC * wave.Scale * wave.ScaleADC;
                if (wave.HPF_Fc > 0)
                {
                    dc = 0;
                }

                // Example: a 100-unit grid, Position 10 and no DC give Y = 50 - 10 = 40.
                // GridSizeHeightMM / 2 is integer division, so an odd height rounds down.
                translateTransform.Y = GridSizeHeightMM / 2 - wave.Position + dc;

                scaleTransform.ScaleY = wave.ScaleY();
            }
        }

        public void CreateFrozenWavePathGeometry(PathGeometry pathGeo, CWave wave, int GridSizeWidthMM, int GridSizeHeightMM)
        {
            transformX = 0;
            translateTransform.X = transformX;

            if (wave == null)
            {
                return;
            }

            PathFigureCollection pathFigures = pathGeo.Figures;
            // Figures are cleared so that a redraw replaces the old trace instead of adding a
            // second one.
            pathFigures.Clear();

            List<Point> points = new List<Point>();

            decimal sweepSpeed = wave == null ? 25 : wave.SweepSpeed;
            decimal xTime = GridSizeWidthMM / sweepSpeed;
            decimal waveHz = wave.SampleRate;
            // Number of samples that fit across the grid. A width of 250 at sweep speed 25 gives
            // 10 s, and at 500 Hz that is 5000 samples.
            int waveMaxPoints = (int)(waveHz * xTime);

            // Horizontal distance per sample; for the example above, 25 / 500 = 0.05.
            double scaleX = (double)(sweepSpeed / waveHz);

            lorsadex.data.filters.CFilterExponential filterLPF =
                new lorsadex.data.filters.CFilterExponential(
                    1,
                    lorsadex.data.filters.CFilterExponential.GetExpX(wave.LPF_Fc, waveHz),
                    wave.LPF_Order);

            lorsadex.data.filters.CFilterExponential filterHPF =
                new lorsadex.data.filters.CFilterExponential(
                    1,
                    lorsadex.data.filters.CFilterExponential.GetExpX(wave.HPF_Fc, waveHz), 
                    1);

            int i = 0;
            foreach(float fx in wave)
            {
                // Both filters are reset with the first sample before it is filtered, so each
                // redraw starts from fresh filter state.
                if (i == 0)
                {
                    filterLPF.Reset(0, fx);
                    if (wave.HPF_Fc > 0)
                    {
                        filterHPF.Reset(0, fx);
                    }
                }

                filterLPF.In(0, fx);
                double fy = filterLPF.Out(0, fx);

                // The second filter's output is subtracted from the low-passed value, so what is
                // drawn is the deviation from what that filter follows.
                if (wave.HPF_Fc > 0)
                {
                    filterHPF.In(0, fy);
                    double fy_height = filterHPF.Out(0, 0);
                    fy -= fy_height;
                }

                points.Add(new Point(i * scaleX, fy));

                i++;
            }

            if (points.Count > 0)
            {
                PolyLineSegment polyLine = new PolyLineSegment(points, true);
                PathFigure pathFigure = new PathFigure();
                pathFigure.StartPoint = points[0];
                pathFigure.Segments.Add(polyLine);
                pathFigures.Add(pathFigure);

                // Shifts the trace so its last sample lands at the right edge. With 5000 fitting
                // samples, 3000 drawn and 0.05 per sample, the shift is 100, which puts sample
                // 2999 at 249.95. With more samples than fit, the shift is negative and the oldest
                // samples fall off the left.
                transformX = (waveMaxPoints - i) * scaleX;
                translateTransform.X = transformX;
            }
        }
        #endregion
    }
}
