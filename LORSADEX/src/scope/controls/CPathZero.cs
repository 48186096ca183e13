/*
 * Builds a marker path for a wave. For the position marker this is a small filled triangle at the
 * left edge. For temperature waves it is a zero line: full width with the position marker, or
 * otherwise two 5-unit ticks at both edges. UpdateSizeAndPosition moves the marker vertically with
 * the wave position, clamped to the grid, and scales the tick version with the wave.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace lorsadex.scope.controls
{
	public class CPathZero
	{
		public Path? path { get; set; }
		public TransformGroup? transformGroup { get; set; }
		public TranslateTransform? translateTransform { get; set; }
		public ScaleTransform? scaleTransform { get; set; }
		private int GridSizeHeightMM { get; set; }
		private int GridSizeWidthMM { get; set; }
		private double StrokeThickness { get; set; }
		private bool IsPosition { get; set; }
		public void CreatePathZero(lorsadex.data.scope.wave.CWave? wave, int GridSizeWidthMM, int GridSizeHeightMM, Brush Stroke, double StrokeThickness, bool IsPosition) {
			this.StrokeThickness = StrokeThickness;
			this.GridSizeWidthMM = GridSizeWidthMM;
			this.GridSizeHeightMM = GridSizeHeightMM;
			this.IsPosition = IsPosition;
			// No path is made when there is no wave, or when it is neither the position marker nor
			// a temperature wave; callers must handle path being null.
			if (wave == null || !(IsPosition || wave.Modality == lorsadex.data.scope.wave.eModality.Temperature)) path = null;
			else {
				path = new Path();
				path.Stroke = Stroke;
				// Tick markers use half the stroke thickness.
				path.StrokeThickness = StrokeThickness * (IsPosition ? 1 : 0.5);
				transformGroup = new TransformGroup();
				translateTransform = new TranslateTransform(0, 0);
				scaleTransform = new ScaleTransform(1, 1, 0, 0);
				transformGroup.Children.Add(scaleTransform);
				transformGroup.Children.Add(translateTransform);
				var pathGeometry = new PathGeometry();
				path.Data = pathGeometry;
				path.Data.Transform = transformGroup;
				var figures = pathGeometry.Figures = new PathFigureCollection();
				double w = 5;
				if (IsPosition) {
					// The triangle points right, from (0, -5/3) to (5, 0) to (0, 5/3), and is
					// closed and filled with the stroke brush.
					figures.Add(CreateTriangle(0, - w / 3, w, 0, 0, w / 3));
					path.Fill = path.Stroke;
				}
				if (wave.Modality == lorsadex.data.scope.wave.eModality.Temperature) {
					if (IsPosition) figures.Add(CreateLineSegment(0, 0, GridSizeWidthMM, 0));
					else {
						figures.Add(CreateLineSegment(0,0,w,0));
						figures.Add(CreateLineSegment(GridSizeWidthMM-w,0,GridSizeWidthMM,0));
					}
				}
				UpdateSizeAndPosition(wave);
			}
		}
		public void UpdateSizeAndPosition(lorsadex.data.scope.wave.CWave? wave) {
			if (wave != null) {
				var pos = wave.Position;
				var lim = GridSizeHeightMM / 2;
				// Example: a height of 100 gives lim 50. Position 70 is clamped to 50, so Y
				// becomes 0; position -20 gives Y 70.
				if (pos > lim) pos = lim;
				else if (pos < -lim) pos = -lim;
				if (translateTransform != null) translateTransform.Y = lim - pos;
				// The position marker keeps its size; only the tick markers follow the wave scale.
				if (scaleTransform != null && !IsPosition) scaleTransform.ScaleY = wave.Scale;
			}
		}
		private static PathFigure CreateLineSegment(double x1, double y1, double x2, double y2) {
			LineSegment zeroLineSegment = new LineSegment(new Point(x2, y2), true);
			PathFigure figure = new PathFigure() {
				StartPoint = new Point(x1, y1)
			};
			figure.Segments.Add(zeroLineSegment);
			return figure;
		}
		private static PathFigure CreateTriangle(double x1, double y1, double x2, double y2, double x3, double y3) {
			Point startPoint = new Point(x1, y1);
			LineSegment[] lineSegments = new LineSegment[]{
				new LineSegment(new Point(x2, y2), true),
				new LineSegment(new Point(x3, y3), true),
			};
			return new PathFigure(startPoint, lineSegments, true);
		}
	}
}
