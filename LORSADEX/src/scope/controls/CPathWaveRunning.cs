/*
 * Draws a scrolling sweep trace that overwrites itself in place. Samples taken from the wave are
 * low-pass filtered, and optionally high-pass filtered, then written left to right as line
 * segments spread over a fixed set of paths. An erase cursor running a gap ahead removes the
 * oldest segments. CreateRunningWavePath must run before samples are added, because
 * UpdateSizeAndPosition writes into the transforms it builds, and SetWave sets the sweep length.
 * The path list and the segment pool are shared state, and each pooled segment is reused on every
 * sweep.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Windows.Shapes;

namespace lorsadex.scope.controls
{
	public class CPathWaveRunning
	{	private const int nPaths = 100;
		/// <summary>
		/// xNew is the sample index being drawn. xErase runs maxHole samples ahead of it and picks
		/// which path loses its oldest segment, leaving a blank gap before the pen.
		/// </summary>
		private int xNew, xErase;
		/// <summary>
		/// Pool of segments indexed by sample position. CheckDirtyParams grows it to cover maxX, so
		/// points are updated in place rather than allocated per sample.
		/// </summary>
		private List<LineSegment> lineSegments = new List<LineSegment>();
		public List<Path> paths { get; private set; }
		public TransformGroup transformGroup { get; private set; }
		public TranslateTransform translateTransform { get; private set; }
		public ScaleTransform scaleTransform { get; private set; }
		public lorsadex.data.scope.wave.CWave Wave { get {
			return wave;
		}
		private set {
			wave = value;
		}}
		private lorsadex.data.scope.wave.CWave wave;
		public int GridSizeHeightMM { get {
			return gridSizeHeightMM;
		}
		private set {
			// Clamped to the range 0..nPaths, which is 0..100.
			if (value < 0) gridSizeHeightMM = 0;
			else if (value > nPaths) gridSizeHeightMM = nPaths;
			else gridSizeHeightMM = value;
		}}
		private int gridSizeHeightMM;
		public int GridSizeWidthMM { get {
			return gridSizeWidthMM;
		}
		private set {
			// Clamped to the range 0..1000.
			if (value < 0) gridSizeWidthMM = 0;
			else if (value > 1000) gridSizeWidthMM = 1000;
			else gridSizeWidthMM = value;
		}}
		private int gridSizeWidthMM;
		public Brush Stroke { get; private set; }
		public double StrokeThickness { get; private set; }
		/// <summary>
		/// Defaults of 150 samples per second and a speed of 25 apply while no wave is set.
		/// </summary>
		private decimal WaveHz { get { return Wave == null ? 150 : Wave.SampleRate; } }
		private decimal WaveSpeed { get { return  Wave == null ? 25 : Wave.SweepSpeed; } }
		/// <summary>
		/// Time shown across the grid: a width of 250 at speed 25 gives 10 seconds.
		/// </summary>
		private decimal WaveTime { get { return GridSizeWidthMM/WaveSpeed; } }
		private double scaleX;
		/// <summary>
		/// maxX is the number of samples per sweep; maxHole is both the number of samples per path
		/// and the width of the erased gap.
		/// </summary>
		private int maxX;
		private int maxHole;
		private decimal HPF_Fc;
		private decimal LPF_Fc;
		private lorsadex.data.filters.CFilterExponential HPF = new lorsadex.data.filters.CFilterExponential(1, 0, 1, 1);
		private lorsadex.data.filters.CFilterExponential LPF = new lorsadex.data.filters.CFilterExponential(1, 0, 0, 10);
		private drabetia.share.utils.CFilterAvgerageRunning<long> AverageRunning;
		private int NeedResetDisplay;
		public CPathWaveRunning() {
			CreatePaths();
		}
		private void CreatePaths() {
			paths = new List<Path>();
			while (paths.Count < nPaths) {
				Path path = new Path();
				paths.Add(path);
				PathGeometry pathGeometry = new PathGeometry();
				path.Data = pathGeometry;
				PathFigureCollection figures = new PathFigureCollection();
				pathGeometry.Figures = figures;
				figures.Add(new PathFigure());
			}
			while (lineSegments.Count <= 1000) lineSegments.Add(new LineSegment());
		}
		/// <summary>
		/// Must be called before AddLine or UpdateSizeAndPosition, which write into
		/// translateTransform and scaleTransform.
		/// </summary>
		public void CreateRunningWavePath(Brush Stroke, double StrokeThickness) {
			ResetStroke(Stroke, StrokeThickness);
			ResetTransform();
		}
		public void ResetStroke(Brush Stroke, double StrokeThickness) {
			// Only a change of brush is applied; when the brush is the same, the new thickness is
			// not stored.
			if (Equals( this.Stroke, Stroke)) return;
			this.Stroke = Stroke;
			this.StrokeThickness = StrokeThickness;
			foreach (Path path in paths) {
				path.Stroke = Stroke;
				path.StrokeThickness = StrokeThickness;
			}
		}
		public void ResetTransform() {
			transformGroup = new TransformGroup();
			translateTransform = new TranslateTransform(0, 0);
			// Y is flipped when the wave is inverted. Scaling is applied before translation, and
			// all paths share this one group, so a single update moves the whole trace.
			scaleTransform = new ScaleTransform(1, Wave == null ? 1 : Wave.IsInverted ? -1 : 1, 0, 0);
			transformGroup.Children.Add(scaleTransform);
			transformGroup.Children.Add(translateTransform);
			foreach (Path path in paths) {
				if (path.Data is PathGeometry pathGeometry) pathGeometry.Transform = transformGroup;
			}
		}
		public void AsyncSetSize(bool forceRefresh, int GridSizeWidthMM, int GridSizeHeightMM) {
			this.GridSizeWidthMM = GridSizeWidthMM;
			this.GridSizeHeightMM = GridSizeHeightMM;
			CheckDirtyParams(forceRefresh);
		}
		public void SetWave(lorsadex.data.scope.wave.CWave wave, int GridSizeWidthMM, int GridSizeHeightMM) { 
			Wave = wave;
			AsyncSetSize(true, GridSizeWidthMM, GridSizeHeightMM);
			// Wave must be non-null here, because IndexFromSeconds is called on it directly.
			AverageRunning = new drabetia.share.utils.CFilterAvgerageRunning<long>(1, Wave.IndexFromSeconds(4), 1, 1);
		}
		private void CheckDirtyParams(bool ForceRefresh) {
			int prevMaxX = maxX;
			if (Wave == null) {
				maxX = 0;
				maxHole = 30;
			}
			else {
				if (WaveHz > 50000) drabetia.share.utils.CLogger.LogEcho.Info($"Unsuported WaveHz: {WaveHz}");
				if (WaveSpeed > nPaths) drabetia.share.utils.CLogger.LogEcho.Info($"Unsuported WaveSpeed: {WaveSpeed}");
				// Example: 150 Hz over 10 seconds gives maxX 1500, and scaleX is 25/150, about
				// 0.167 per sample.
				maxX = (int)(WaveHz * WaveTime);
				scaleX = (double)(WaveSpeed / WaveHz);
				maxHole = Wave.IndexFromSeconds(Wave.OffsetSeconds(5));
			}
			if (maxX > 500000) {
				drabetia.share.utils.CLogger.LogEcho.Info($"Limited maxX: {maxX}");
				maxX = 500000;
			}
			while (lineSegments.Count <= maxX) lineSegments.Add(new LineSegment());
			// Keeps maxHole positive for the divisions below.
			if (maxHole <=0) maxHole = 30;
			// Ensures every sample index below maxX maps to a path below nPaths. With maxX 1500
			// and maxHole 10, 150 >= 100, so maxHole becomes 16 and 1500/16 gives 93 paths.
			if (maxX / maxHole >= nPaths) {
				drabetia.share.utils.CLogger.LogEcho.Info($"Limited maxHole: {maxHole}");
				maxHole = maxX / nPaths + 1;
			}
			// Existing points were placed for the old sweep length, so a change clears the trace
			// and restarts it at x 0.
			if (prevMaxX != maxX || ForceRefresh) {
				ForceRefresh = false;
				EraseEntireLine();
			}
		}
		public void UpdateSizeAndPosition() {
			if (Wave != null) {
				// A changed reset counter on the wave clears the trace and resets the high-pass
				// filter state.
				if (NeedResetDisplay != Wave.NeedResetDisplay) {
					NeedResetDisplay = Wave.NeedResetDisplay;
					EraseEntireLine();
					HPF.Reset();
				}
				double scaleYabs = Wave.ScaleYabs();
				// While the reset counter is nonzero, the trace is squashed to zero height.
				if (NeedResetDisplay != 0) scaleYabs = 0;
				var DC = Wave.DC * scaleYabs;
				if (Wave.HPF_Fc > 0) DC = 0;
					// Half the grid height (integer division) centres the baseline. It is shifted
					// by the wave position and by the scaled DC level, unless the high-pass filter
					// is active.
					translateTransform.Y = GridSizeHeightMM / 2 - Wave.Position + DC;
				scaleTransform.ScaleY = NeedResetDisplay != 0 ? 0 : Wave.ScaleY();
			}
		}
		private void EraseEntireLine() {
			foreach (var path in paths) {
				var figures = ((PathGeometry)path.Data).Figures[0];
				while (figures.Segments.Count > 0) figures.Segments.Clear();
			}
			xNew = 0;
			// Starting the eraser at maxHole keeps it one gap ahead of the pen from the first
			// sample.
			xErase = maxHole;
		}
		/// <summary>
		/// After a wrap, removes the first maxHole segments so the gap reappears ahead of x 0;
		/// xErase ends at maxHole.
		/// </summary>
		private void EraseStartHole() {
			xErase = 0;
			for (int i = maxHole; i-- > 0;) EraseOldLine();
		}
		private void EraseOldLine() {
			int index = xErase / maxHole;
			xErase++;
			// Indices past the last path are ignored.
			if (paths.Count <= index) return;
			var figures = ((PathGeometry)paths[index].Data).Figures[0];
			if (figures.Segments.Count > 0) {
				var lineSegment = (LineSegment)figures.Segments[0];
				figures.Segments.RemoveAt(0);
				// Moving the start point to the removed segment's end keeps the rest of the figure
				// drawn where it was.
				figures.StartPoint = lineSegment.Point;
			}
		}
		public void AddLine() {
			float yOld;
			try {
				if (Wave == null) return;
				while (Wave.Dequeue(out yOld)) {
					UpdateSizeAndPosition();
					// Filter settings are re-read for every sample, so changes on the wave take
					// effect mid-stream. Coefficients are recomputed only when a cutoff changes.
					if (LPF.filterExpPoles != Wave.LPF_Order) LPF.filterExpPoles = Wave.LPF_Order;
					if (LPF_Fc != Wave.LPF_Fc) {
						LPF_Fc = Wave.LPF_Fc;
						LPF.filterExpX = lorsadex.data.filters.CFilterExponential.GetExpX(Wave.LPF_Fc, Wave.SampleRate);
					}
					if (HPF_Fc != Wave.HPF_Fc) {
						HPF_Fc = Wave.HPF_Fc;
						HPF.filterExpX = lorsadex.data.filters.CFilterExponential.GetExpX(Wave.HPF_Fc, Wave.SampleRate);
					}
					LPF.In(0, yOld);
					yOld = (float) LPF.Out(0, yOld);
					HPF.In(0, yOld);
					double hpf = HPF.Out(0, yOld);
					// With a positive high-pass cutoff, the second filter's output is subtracted
					// from the low-passed sample.
					if (Wave.HPF_Fc > 0) yOld -= (float) hpf;
					// At the end of the sweep the pen wraps back to 0.
					if (xNew >= maxX) {
						xNew = 0;
						xErase = 0;
						EraseStartHole();
					}
					EraseOldLine();
					if (lineSegments.Count > xNew) {
						var lineSegment = lineSegments[xNew];
						var point = lineSegment.Point;
						point.Y = yOld;
						point.X = xNew * scaleX;
						lineSegment.Point = point;

						var path = paths[xNew / maxHole];

						var pathGeometry = path.Data as PathGeometry;
						var figures = pathGeometry.Figures[0];
						// A path's first segment starts at the previous sample's point, so
						// consecutive paths join without a break.
						if (figures.Segments.Count <= 0) {
							if (xNew == 0) figures.StartPoint = lineSegment.Point;
							else figures.StartPoint = lineSegments[xNew-1].Point;
						}
						figures.Segments.Add(lineSegment);
					}
					xNew++;
				}
			} catch (Exception ex) {
				drabetia.share.utils.CLogger.LogEcho.Error(ex);
			}
		}
	}
}
