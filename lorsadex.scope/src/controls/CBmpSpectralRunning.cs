/*
 * Draws a scrolling spectral trace by writing one pixel column per spectral line into a row of
 * WriteableBitmap tiles, each maxHole columns wide and placed side by side through CImage.X.
 * CreateImages must run first, because it allocates the tiles, the one-column buffers, the reused
 * iRect and the shared transforms. SetWave and AsyncSetSize mostly raise flags, and
 * CheckDirtyParams applies them at the next SetWave or AddLine. AddLine then dequeues lines. For
 * each line it clears the column at the erase cursor before drawing at the write cursor, so a
 * blank gap of maxHole columns runs ahead of the newest data until the sweep wraps at maxX.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using lorsadex.data.scope.wave;

namespace lorsadex.scope.controls
{
  /// <summary>
  /// The class to bitmap host the spectral waveform into an image
  /// </summary>
  public class CBmpSpectralRunning
  {
    /// <summary>
    /// One tile. X is its horizontal offset in grid units, for example 5 * index at 500 Hz. The
    /// size properties return 0 while no bitmap is set.
    /// </summary>
    public class CImage
    {
      public int X;
      public Image image { get; set; }
      public WriteableBitmap wbmp { get; set; }

      public int Stride { get { return wbmp == null ? 0 : wbmp.BackBufferStride; } }
      public int pixelWidth { get { return wbmp == null ? 0 : wbmp.PixelWidth; } }
      public int pixelHeight { get { return wbmp == null ? 0 : wbmp.PixelHeight; } }
    }
    #region parameters/variables

    /// <summary>
    /// Write cursor counted across all tiles: the tile is xNew / maxHole and the column inside it
    /// is xNew % maxHole.
    /// </summary>
    private int xNew;
    /// <summary>
    /// Erase cursor with the same addressing, kept maxHole columns ahead of xNew after a wrap or a
    /// full clear.
    /// </summary>
    private int xErase;
    private CWave wave;
    /// <summary>
    /// Widest grid the tiles must cover, in mm; it sizes the tile count.
    /// </summary>
    private readonly int maxGridSizeWidthMM;
    private int maxX;
    /// <summary>
    /// Columns per tile, equal to the samples in 5 mm at 25 mm/s, that is WaveHz / 5.
    /// </summary>
    private int maxHole;
    private byte[] pixelsClearImage;
    /// <summary>
    /// One zeroed column; all-zero Pbgra32 pixels are transparent.
    /// </summary>
    private byte[] pixelsClear;
    private byte[] pixels;
    /// <summary>
    /// Single-column rectangle shared by every write; only X is moved.
    /// </summary>
    private Int32Rect iRect;
    private Boolean IsDirtyParams;
    private Boolean IsDirtySpectral;

    public List<CImage> images { get; set; }
    public TransformGroup transformGroup { get; set; }
    public TranslateTransform translateTransform { get; set; }
    public ScaleTransform scaleTransform { get; set; }

    public int GridSizeHeightMM { get; private set; }
    private int GridSizeWidthMM { get; set; }
    private double WaveHz { get; set; }
    private float WaveSpeed { get { return 25f; } }
    private double WaveTime { get { return GridSizeWidthMM / WaveSpeed; } }
    private double WaveTimeMax { get { return maxGridSizeWidthMM / WaveSpeed; } }
    /// <summary>
    /// Columns for the widest grid, for example 500 Hz * 650 / 25 = 13000.
    /// </summary>
    private int maxMaxX { get { return (int)(WaveHz * WaveTimeMax); } }
    private int pixelHeight { get; set; }
    private int IdxZeroBin { get; set; }
    #endregion

    public CBmpSpectralRunning()
    {
      double maxGridSizeWidthMMD = 650.24;
      // 650.24 / 5 = 130.048, which truncates to 130; times 5 gives 650.
      maxGridSizeWidthMMD = (int)(maxGridSizeWidthMMD / 5) * 5;
      maxGridSizeWidthMM = (int)(maxGridSizeWidthMMD);
    }


    public void CreateImages(Int32 SizeSpectralBins, Int32 IdxZeroBin, Int32 ZoomSpectral, double SampleRate, int GridSizeHeightMM)
    {

      this.IdxZeroBin = IdxZeroBin;
      WaveHz = SampleRate;
      this.GridSizeHeightMM = GridSizeHeightMM;

      // 5 mm at 25 mm/s takes 0.2 s, so 500 Hz gives 100 columns per tile.
      maxHole = (int)(WaveHz / (WaveSpeed / 5));

      images = new List<CImage>();
      this.pixelHeight = SizeSpectralBins;
      iRect = new Int32Rect(0, 0, 1, SizeSpectralBins);
      pixels = new byte[4 * SizeSpectralBins];
      pixelsClear = new byte[4 * SizeSpectralBins];

      // Enough tiles for the widest sweep plus one, for example 13000 / 100 + 1 = 131.
      int imagesexpected = (maxMaxX / maxHole) + 1;
      // This equals 0.8 * SizeSpectralBins dpi, so every tile is 120 device-independent units tall
      // whatever the bin count.
      double dpiBaseY = 96.0 * SizeSpectralBins * 12000 / 24000 / 60;
      transformGroup = new TransformGroup();
      // Uses the wave present at this call; UpdateSizeAndPosition later overwrites ScaleY and Y.
      translateTransform = new TranslateTransform(0, wave!=null && wave.IsInverted ? +30 +60 : -30);
      scaleTransform = new ScaleTransform(1, wave != null && wave.IsInverted ? -1 : 1);
      transformGroup.Children.Add(scaleTransform);
      transformGroup.Children.Add(translateTransform);
      while (images.Count < imagesexpected)
      {
        CImage obj = new CImage();
        obj.X = images.Count * maxHole / (int)(WaveHz / 25);
        images.Add(obj);
        // With an X dpi of 96 * (WaveHz / 25), a 100-pixel tile at 500 Hz renders at 1920 dpi as 5
        // units wide, matching the X spacing.
        obj.wbmp = new WriteableBitmap(maxHole, SizeSpectralBins, 96 * (int)(WaveHz / 25), dpiBaseY, PixelFormats.Pbgra32, null);
        obj.image = new Image();
        obj.image.Stretch = Stretch.None;
        obj.image.Source = obj.wbmp;
        obj.image.RenderTransform = transformGroup;
      }
    }

    public void AsyncSetSize(bool forceRefresh, int GridSizeWidthMM)
    {
      this.GridSizeWidthMM = GridSizeWidthMM;
      if (forceRefresh)
        ForceRefresh = true;
      IsDirtyParams = true;
    }

    public void SetWave(CWave wave, int GridSizeWidthMM)
    {
      this.wave = wave;
      if (wave != null)
        GridSizeHeightMM = this.wave.GridSizeHeightMM;
      AsyncSetSize(true, GridSizeWidthMM);
      CheckDirtyParams();
    }

    public Boolean ForceRefresh { get; set; }

    private void CheckDirtyParams()
    {
      if (!IsDirtyParams)
        return;

      IsDirtyParams = false;

      int maxXold = maxX;
      // For example, 500 Hz over a 250 mm grid is 10 s, which gives 5000 columns.
      maxX = (int)(WaveHz * WaveTime);
      if (maxXold != maxX || ForceRefresh)
      {
        ForceRefresh = false;
        xNew = 0;
        EraseEntireLine();
      }
    }

    /// <summary> Set the waveform size and position </summary>
    public void UpdateSizeAndPosition()
    {
      if (wave != null)
      {
        int dir = wave.IsInverted ? -1 : 1;
        scaleTransform.ScaleY = dir;
        // For a grid 100 high, offsetBottom is -10 and origTop is 50; either is then shifted by
        // wave.Position.
        int offsetBottom = -20 - 40 + wave.GridSizeHeightMM / 2;
        int origTop = 100 - wave.GridSizeHeightMM / 2;
        int y = (wave.IsInverted ? origTop : offsetBottom) - wave.Position;
        translateTransform.Y = y;
      }
    }

    /// <summary> Write the current pixel column to the given bitmap.</summary>
    /// <param name="wbmp"></param>
    public void UpdateImage(WriteableBitmap wbmp)
    {
      if (wbmp != null)
        wbmp.WritePixels(iRect, pixels, 4, 0);
    }

    private void SetColumn(Byte A, Byte R, Byte G, Byte B)
    {
      for (int y = 0; y < pixelHeight; ++y)
      {
        SetPixelFromArgb(y, A, R, G, B);
      }
    }

    private void SetPixel(int y, Color c)
    {
      SetPixelFromArgb(y, c.A, c.R, c.G, c.B);
    }

    private void SetPixelFromArgb(int y, Byte A, Byte R, Byte G, Byte B)
    {
      // Rows outside the bitmap are dropped, so any index may be passed.
      if (y < 0 || y > pixelHeight - 1)
        return;

      int o = (y) * 4;

      pixels[o + 0] = B;
      pixels[o + 1] = G;
      pixels[o + 2] = R;
      pixels[o + 3] = A;

    }

    private void EraseEntireLine()
    {
      // Tiles are cleared only if something was drawn since the last clear, but the erase cursor
      // is reset either way.
      if (IsDirtySpectral)
      {
        IsDirtySpectral = false;
        int nPixelsColumn = 4 * maxHole * pixelHeight;
        if (nPixelsColumn > 0)
        {
          if (pixelsClearImage == null || pixelsClearImage.Length < nPixelsColumn)
            pixelsClearImage = new byte[nPixelsColumn];
          var iRectClear = new Int32Rect(0, 0, maxHole, pixelHeight);
          int Stride = 4 * maxHole;
          int count = images.Count;
          while (count-- > 0)
            images[count].wbmp.WritePixels(iRectClear, pixelsClearImage, Stride, 0);
        }
      }
      xErase = maxHole;
        
    }

    private void EraseStartHole()
    {
      // After a wrap this clears the whole first tile and leaves xErase at maxHole.
      xErase = 0;
      int count = maxHole;
      while (count-- > 0)
        EraseOldLine();
    }


    private void EraseOldLine()
    {
      int xImageIdx = xErase / maxHole;
      iRect.X = xErase % maxHole;
      ++xErase;

      // Past the last tile nothing is cleared, but the cursor has still advanced.
      if (images.Count <= xImageIdx)
        return;

      images[xImageIdx].wbmp.WritePixels(iRect, pixelsClear, 4, 0);

    }

    /// <summary>Copy the queued spectral lines of the wave into the images.</summary>
    public void AddLine()
    {
      if (wave == null || wave.Spectral == null)
        return;

      // Pending size changes are applied before any column is written.
      CheckDirtyParams();
      IsDirtySpectral = true;

      Byte[] aNewLine = null;
      while (wave.Spectral.Dequeue(ref aNewLine))
      {
        if (xNew >= maxX)
        {
          xNew = 0;
          xErase = 0;
          EraseStartHole();
        }

        EraseOldLine();

        // For example, xNew 250 with maxHole 100 selects tile 2, column 50.
        int xImageIdx = xNew / maxHole;
        iRect.X = xNew % maxHole;
        CImage image = images[xImageIdx];
        {
          Byte v, r, g, b;

          // Each line must hold at least pixelHeight bytes. A zero bin becomes transparent. Any
          // other value v is opaque with red 255 - v, shading the lower band from white towards
          // cyan; the three bins centred on IdxZeroBin use the same colouring.
          for (int i = IdxZeroBin - 2; i >= 0; --i)
          {
            g = b = v = (Byte)(aNewLine[i] == 0 ? 0 : 255);
            r = (Byte)(v == 0 ? 0 : 255 - aNewLine[i]);
            SetPixelFromArgb(i, v, r, g, b);
          }
          for (int i = 0; i < 3; ++i)
          {
            int ii = this.IdxZeroBin - 1 + i;
            b = v = (Byte)(aNewLine[ii] == 0 ? 0 : 255);
            r = (Byte)(v == 0 ? 0 : 255-aNewLine[ii]);
            g = v;

            SetPixelFromArgb(ii, v, r, g, b);
          }
          // The upper band keeps red and green at 255 and lowers blue instead, shading from white
          // towards yellow.
          for (int i = IdxZeroBin + 2; i < pixelHeight; ++i)
          {
            r = g = v = (Byte)(aNewLine[i] == 0 ? 0 : 255);
            b = (Byte)(v == 0 ? 0 : 255 - aNewLine[i]);
            SetPixelFromArgb(i, v, r, g, b);

          }
        }

        // Write the pixel data to the bitmap
        image.wbmp.WritePixels(iRect, pixels, 4, 0);

        ++xNew;
      }
    }
  }
}
