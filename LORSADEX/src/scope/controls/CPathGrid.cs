/*
 * Builds WPF grid paths in grid units: thin lines every 5 units in both directions, and heavier
 * ticks every 25 units along the bottom edge. Each geometry is frozen after it is built.
 */
using lorsadex.data.scope.wave;
using lorsadex.scope.devices;
using lorsadex.scope.modules;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace lorsadex.scope.controls
{
    public class CPathGrid
    {
        #region Path Grid
        public static Path CreateGridPath(int GridSizeWidthMM, int GridSizeHeightMM)
        {
            // Default style: light blue at thickness 0.1.
            return CreateGridPath(GridSizeWidthMM, GridSizeHeightMM, Brushes.LightBlue, 0.1);
        }
        public static Path CreateGridPath(int GridSizeWidthMM, int GridSizeHeightMM, Brush Stroke, double StrokeThickness)
        {
            Path pathGrid = new Path()
            {
                Stroke = Stroke,
                StrokeThickness = StrokeThickness,
                Data = CreateGridPathGeometry(GridSizeWidthMM, GridSizeHeightMM)
            };

            return pathGrid;
        }
        /// <summary>
        /// Returns the grid first, then the tick markers at three times the stroke thickness.
        /// </summary>
        public static List<Path> CreateGridPaths(int GridSizeWidthMM, int GridSizeHeightMM, Brush Stroke, double StrokeThickness)
        {
            List<Path> paths = 
            new List<Path>() 
            { 
            CreateGridPath(GridSizeWidthMM, GridSizeHeightMM, Stroke, StrokeThickness) 
            };
            Path pathGrid25 = new Path()
            {
                Stroke = Stroke,
                StrokeThickness = StrokeThickness * 3,
                Data = CreateGrid25MarkersPathGeometry(GridSizeWidthMM, GridSizeHeightMM),
            };
            paths.Add(pathGrid25);
            return paths;
        }

        public static PathGeometry CreateGridPathGeometry(int GridSizeWidthMM, int GridSizeHeightMM)
        {
            PathGeometry gridPathGeometry = new PathGeometry();

            PathFigureCollection folders = new PathFigureCollection();
            gridPathGeometry.Figures = folders;

            double y1, y2, x1, x2;
            y1 = 0.0;
            y2 = y1 + GridSizeHeightMM;
            // Lines start at 0 and step by 5. A width of 20 gives five verticals, at 0, 5, 10, 15
            // and 20. A width of 22 stops at 20, so the far edge gets no line.
            for (int w = 0; w <= GridSizeWidthMM; w += 5)
            {
                x1 = x2 = w;
                folders.Add(CreateLineSegment(x1, y1, x2, y2));
            }

            x1 = 0.0;
            x2 = x1 + GridSizeWidthMM;
            for (int h = 0; h <= GridSizeHeightMM; h += 5)
            {
                y1 = y2 = h;
                folders.Add(CreateLineSegment(x1, y1, x2, y2));
            }

            // Freeze the PathGeometry for performance benefits.
            if (gridPathGeometry.CanFreeze)
                gridPathGeometry.Freeze();

            return gridPathGeometry;
        }
        public static PathGeometry CreateGrid25MarkersPathGeometry(int GridSizeWidthMM, int GridSizeHeightMM)
        {
            PathGeometry gridPathGeometry = new PathGeometry();

            PathFigureCollection folders = new PathFigureCollection();
            gridPathGeometry.Figures = folders;

            double x1, y1, x2, y2;
            // Each tick runs from 5 units above the bottom edge down to it, at x = 0, 25, 50 and
            // so on.
            y1 = GridSizeHeightMM - 5.0;
            y2 = GridSizeHeightMM + 0.0;
            for (int w = 0; w <= GridSizeWidthMM; w += 25)
            {
                x1 = x2 = w;
                folders.Add(CreateLineSegment(x1, y1, x2, y2));
            }

            // Freeze the PathGeometry for performance benefits.
            if (gridPathGeometry.CanFreeze)
                gridPathGeometry.Freeze();

            return gridPathGeometry;
        }
        /// <summary>
        /// Each line becomes its own figure containing one stroked segment.
        /// </summary>
        private static PathFigure CreateLineSegment(double x1, double y1, double x2, double y2)
        {
            LineSegment ls1 = new LineSegment(new Point(x2, y2), true);

            PathFigure pf = new PathFigure();
            pf.StartPoint = new Point(x1, y1);
            pf.Segments.Add(ls1);
            return pf;
        }
        #endregion
    }
}
