/*
 * Builds WPF Path shapes for a chart grid. The fine grid has a line every 5 units across the full
 * width and height. The marker paths add short ticks every 25 units along the bottom edge. Each
 * line is its own PathFigure, so no lines join, and each geometry is frozen once built.
 * CreateGridPaths returns the fine grid first and then the markers at three times the stroke
 * thickness.
 */
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Shapes;

namespace lorsadex.scope.controls
{
    public class CPathGrid
    {
        public static Path CreateGridPath(int GridSizeWidthMM, int GridSizeHeightMM)
        {
            // Defaults to a light blue stroke 0.1 thick.
            return CreateGridPath(GridSizeWidthMM, GridSizeHeightMM, Brushes.LightBlue, 0.1);
        }
        public static Path CreateGridPath(int GridSizeWidthMM, int GridSizeHeightMM, Brush Stroke, double StrokeThickness)
        {
            return new Path
            {
                Stroke = Stroke,
                StrokeThickness = StrokeThickness,
                Data = CreateGridPathGeometry(GridSizeWidthMM, GridSizeHeightMM),
            };
        }
        public static List<Path> CreateGridPaths(int GridSizeWidthMM, int GridSizeHeightMM, Brush Stroke, double StrokeThickness)
        {
            List<Path> paths = new List<Path> {
                CreateGridPath(GridSizeWidthMM, GridSizeHeightMM, Stroke, StrokeThickness),
                new Path
                {
                    Stroke = Stroke,
                    StrokeThickness = StrokeThickness *3,
                    Data = CreateGrid25MarkersPathGeometry(GridSizeWidthMM, GridSizeHeightMM),
                }
            };

            return paths;
        }

        public static PathGeometry CreateGridPathGeometry(int GridSizeWidthMM, int GridSizeHeightMM)
        {
            PathGeometry geometry = new PathGeometry();

            PathFigureCollection figures = new PathFigureCollection();
            geometry.Figures = figures;
            double x1, x2;
            double y1, y2;
            double xMax, yMax;

            y1 = 0;
            yMax = y1 + GridSizeHeightMM;
            // Lines fall only on multiples of 5, so a width of 12 draws lines at 0, 5 and 10 and
            // no line at the right edge.
            for (int x = 0; x <= GridSizeWidthMM; x += 5)
            {
                x1 = x2 = x;
                figures.Add(CreateLineSegment(x1, y1, x2, yMax));
            }
            x1 = 0;
            xMax = x1 + GridSizeWidthMM;
            for (int y = 0; y <= GridSizeHeightMM; y += 5)
            {
                y1 = y2 = y;
                figures.Add(CreateLineSegment(x1, y1, xMax, y2));
            }

            // A frozen geometry is read-only and can be shared across threads.
            if (geometry.CanFreeze)
                geometry.Freeze();

            return geometry;
        }

        public static PathGeometry CreateGrid25MarkersPathGeometry(int GridSizeWidthMM, int GridSizeHeightMM)
        {
            PathGeometry geometry = new PathGeometry();

            PathFigureCollection figures = new PathFigureCollection();
            geometry.Figures = figures;
            double x1, x2;
            double y1, y2;
            double xMax, yMax;
            yMax = GridSizeHeightMM;
            // Each tick covers the bottom 5 units, from height - 5 down to the edge.
            y2 = GridSizeHeightMM - 5;
            for (int x = 0; x <= GridSizeWidthMM; x += 25)
            {
                x1 = x2 = x;
                figures.Add(CreateLineSegment(x1, y2, x2, yMax));
            }


            if (geometry.CanFreeze)
                geometry.Freeze();

            return geometry;
        }

        private static PathFigure CreateLineSegment(double x1, double y1, double x2, double y2)
        {
            var ls = new LineSegment(new System.Windows.Point(x2, y2), true);

            return new PathFigure
            {
                StartPoint = new System.Windows.Point(x1, y1),
                Segments = { ls }
            };
        }
    }
}
