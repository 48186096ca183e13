/*
 * Builds an optional marker Path that shows where a wave's zero level sits on the grid.
 * CreatePathZero creates the Path only when a position marker is requested or the wave's modality
 * is Eeg; otherwise path is null. The figures are a filled triangle for the position marker and a
 * horizontal line across the grid for Eeg, both at y = 0. UpdateSizeAndPosition moves them
 * vertically through the shared scale-then-translate transforms.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;

using lorsadex.data.scope.wave;

namespace lorsadex.scope.controls
{
    public class CPathZero
    {
        #region Properties
        public Path path { get; set; }
        public TransformGroup transformGroup { get; set; }
        public TranslateTransform translateTransform { get; set; }
        public ScaleTransform scaleTransform { get; set; }

        int GridSizeHeightMM { get; set; }
        int GridSizeWidthMM { get; set; }
        double StrokeThickness { get; set; }
        bool IsPosition { get; set; }
        #endregion

        #region Zero Base
        public void CreatePathZero(CWave wave, int GridSizeWidthMM, int GridSizeHeightMM, Brush Stroke, double StrokeThickness, bool IsPosition)
        {
            this.StrokeThickness = StrokeThickness;
            this.GridSizeWidthMM = GridSizeWidthMM;
            this.GridSizeHeightMM = GridSizeHeightMM;
            this.IsPosition = IsPosition;

            if (wave != null &&
                (IsPosition || wave.Modality == eModality.Eeg))
            {
                path = new System.Windows.Shapes.Path();

                path.Stroke = Stroke;
                // The position marker gets twice the stroke thickness.
                path.StrokeThickness = StrokeThickness * (IsPosition ? 2 : 1);

                transformGroup = new TransformGroup();
                translateTransform = new TranslateTransform(0, 0);
                scaleTransform = new ScaleTransform(1, 1, 0, 0);
                transformGroup.Children.Add(scaleTransform);
                transformGroup.Children.Add(translateTransform);

                PathGeometry pathGeo;
                path.Data = pathGeo = new PathGeometry();
                path.Data.Transform = transformGroup;

                PathFigureCollection pathFigures;
                pathGeo.Figures = pathFigures = new PathFigureCollection();

                // Marker size in grid units.
                double val = 5d;

                // Triangle
                if (IsPosition)
                {
                    // Triangle (0, -5/3), (5, 0), (0, 5/3): a closed arrow 5 wide and 10/3 tall
                    // pointing right, filled with the stroke brush.
                    pathFigures.Add(CreateTriangle(0, -val / 3, val, 0, 0, val / 3));
                    path.Fill = path.Stroke;
                }
                if (wave.Modality == eModality.Eeg)
                {
                    // Both figures are present when IsPosition is set on an Eeg wave.
                    pathFigures.Add(CreateLineSegment(0, 0, GridSizeWidthMM, 0));
                }

                this.UpdateSizeAndPosition(wave);
            }
            else
            {
                // Callers must handle a null path when neither condition holds.
                path = null;
            }

        }

        public void UpdateSizeAndPosition(CWave wave)
        {
            if (wave != null)
            {
                int wave_position = wave.Position;
                int halfHeightMM = GridSizeHeightMM / 2;

                // The offset is clamped to half the grid height so the marker stays on the grid.
                // With height 100 and Position 70, it is held at 50 and Y becomes 0.
                if (wave_position > halfHeightMM)
                {
                    wave_position = halfHeightMM;
                }
                else if (wave_position < (-halfHeightMM))
                {
                    wave_position = -halfHeightMM;
                }

                // The transforms stay null until CreatePathZero first builds a path, and then
                // these writes are skipped.
                if (translateTransform != null)
                {
                    translateTransform.Y = halfHeightMM - wave_position;
                }

                // The position marker keeps its size; only the Eeg line takes the wave's scale,
                // and a line at y = 0 does not move under it.
                if (scaleTransform != null && !this.IsPosition)
                {
                    scaleTransform.ScaleY = wave.Scale;
                }
            }
        }

        #region Private Helpful Methods

        /// <summary>
        /// Returns an open figure with one stroked segment from (x1, y1) to (x2, y2).
        /// </summary>
        private static PathFigure CreateLineSegment(double x1, double y1, double x2, double y2)
        {
            List<LineSegment> lineSegments = new List<LineSegment>();

            lineSegments.Add(new LineSegment(new Point(x2, y2), true));

            PathFigure pathFigure = new PathFigure()
            {
                StartPoint = new Point(x1, y1),
                Segments =
                {
                    lineSegments[0]
                }
            };

            return pathFigure;
        }
        private static PathFigure CreateTriangle(double x1, double y1, double x2, double y2, double x3, double y3)
        {
            Point startPoint = new Point(x1, y1);

            LineSegment[] lines = {
                    new LineSegment() { Point = new Point(x2, y2) },
                    new LineSegment() { Point = new Point(x3, y3) }
                  };

            // The third argument closes the figure, adding the side from the third point back to
            // the start.
            return new PathFigure(startPoint, lines, true);
        }

        #endregion
        #endregion
    }

}
