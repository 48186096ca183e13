/*
 * Draws a scrolling spectral strip as a row of narrow WriteableBitmaps, one pixel column per
 * spectrum. AddLine colours each dequeued spectrum into the one-column buffer pixels and writes it
 * at absolute column xNew, which lands in bitmap xNew / maxHole at column xNew % maxHole. A gap of
 * maxHole columns is cleared ahead of the write position, and the plot wraps to column 0 at maxX.
 * CreateImages must run before AddLine, because it sets the sizes, buffers and bitmaps that
 * AddLine uses.
 */
using drabetia.share.utils;
using lorsadex.data.scope.wave;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace lorsadex.scope.controls
{
    public class CBmpSpectral
    {
        public CBmpSpectral()
        {
        }
    }

    /// <summary>
    /// All bitmaps share one column buffer, one pair of write and erase cursors and one transform
    /// group, so they move and flip together.
    /// </summary>
    public class CBmpSpectralRunning
    {
        private int xNew; // next column to fill
        /// <summary>
        /// Column that EraseOldLine clears next. It is set to maxHole after a wrap or a full wipe,
        /// so clearing stays maxHole columns ahead of xNew, and both advance one column per
        /// spectrum.
        /// </summary>
        private int xErase;
        private CWave wave;

        // properties
        private readonly int maxGridSizeWidthMM; // used to size bitmap for any waveform width

        /// <summary>
        /// Set to WaveHz * WaveTime in CheckDirtyParams. At 250 Hz with a 250 mm width it is 250 *
        /// 10 = 2500.
        /// </summary>
        private int maxX; // last plot column
        /// <summary>
        /// Width of each bitmap and of the cleared gap, WaveHz / 5, which is the samples in 5 mm at
        /// 25 mm/s. At 250 Hz that is 50 columns.
        /// </summary>
        private int maxHole;
        /// <summary>
        /// All zero, so it writes transparent pixels. It is only reallocated when it is too small.
        /// </summary>
        private byte[] pixelsClearImage;
        byte[] pixelsClear;
        /// <summary>
        /// One column of BGRA bytes, four per row, filled by SetPixelFromArgb.
        /// </summary>
        byte[] pixels;
        /// <summary>
        /// One pixel wide and pixelHeight tall. EraseOldLine and AddLine both move its X, so
        /// AddLine sets X after erasing.
        /// </summary>
        Int32Rect iRect;
        private bool IsDirtyParams;
        /// <summary>
        /// Set by AddLine and cleared by EraseEntireLine, so the bitmaps are only wiped if
        /// something was drawn since the last wipe.
        /// </summary>
        private bool IsDirtySpectral;

        public CBmpSpectralRunning()
        {
            // Rounded down to a multiple of 5 below: 650.24 / 5 = 130.048, truncated to 130, times
            // 5 gives 650.
            double dWidth = 650.2399999999584;
            dWidth = (int)(dWidth / 5.0) * 5;
            maxGridSizeWidthMM = (int)dWidth;
        }

        public List<CImage> images { get; set; }

        public TransformGroup transformGroup { get; set; }
        public TranslateTransform translateTransform { get; set; }
        public ScaleTransform scaleTransform { get; set; }

        public int GridSizeHeightMM { get; private set; }
        private int GridSizeWidthMM { get; set; }
        private double WaveHz { get; set; }
        private float WaveSpeedFixed { get { return 25.0f; } }
        private float WaveSpeed { get { return WaveSpeedFixed; } }
        private double WaveTime { get { return GridSizeWidthMM / WaveSpeed; } }
        private double WaveTimeMax { get { return maxGridSizeWidthMM / WaveSpeed; } }
        /// <summary>
        /// Column count for the widest grid, WaveHz * 26, which is 6500 at 250 Hz. The bitmap count
        /// comes from this, so any width up to 650 mm keeps xNew / maxHole inside images.
        /// </summary>
        private int maxMaxX { get { return (int)(WaveHz * WaveTimeMax); } }
        private int pixelHeight { get; set; }
        private int IdxZeroBin { get; set; }


        public void CreateImages(int SizeSpectralBins, int IdxZeroBin, int ZoomSpectral, double SampleRate, int GridSizeHeightMM)
        {
            this.IdxZeroBin = IdxZeroBin;
            WaveHz = SampleRate;
            this.GridSizeHeightMM = GridSizeHeightMM;

            maxHole = (int)(WaveHz / (WaveSpeed / 5));

            images = new List<CImage>();

            pixelHeight = SizeSpectralBins;
            iRect = new Int32Rect(0, 0, 1, pixelHeight);
            pixels = new byte[4 * pixelHeight];
            pixelsClear = new byte[4 * pixelHeight];

            // Covers maxMaxX columns plus one bitmap. At 250 Hz: 6500 / 50 + 1 = 131.
            int imageWidth = maxMaxX / maxHole + 1;

            // Vertical DPI grows with the bin count, so the drawn height, pixelHeight * 96 / dpi,
            // is 120 units for any bin count. For example, 128 bins give 102.4 DPI.
            double dpi = 96.0 * pixelHeight * 12000 / 24000.0 / 60;

            this.transformGroup = new TransformGroup();
            // Until a wave is set, the group starts upright with a -30 offset.
            // UpdateSizeAndPosition later overwrites both values.
            this.translateTransform = new TranslateTransform(0.0, wave!=null?(wave.IsInverted ? 90 : -30):-30);
            this.scaleTransform = new ScaleTransform(1.0, wave!=null?(wave.IsInverted ? -1 : 1):1);
            this.transformGroup.Children.Add(scaleTransform);
            this.transformGroup.Children.Add(translateTransform);
            while (images.Count < imageWidth)
            {
                CBmpSpectralRunning.CImage im = new CBmpSpectralRunning.CImage();
                // Horizontal DPI is 96 * (WaveHz / 25), so each bitmap is maxHole / (WaveHz / 25)
                // units wide. At 250 Hz that is 50 / 10 = 5, which puts bitmap n at n * 5.
                im.X = images.Count * maxHole / (int)(WaveHz / WaveSpeedFixed);
                images.Add(im);
                im.wbmp = new WriteableBitmap(maxHole, pixelHeight,
                    96.0 * (int)(WaveHz / WaveSpeedFixed),
                    dpi,
                    PixelFormats.Pbgra32,
                    null);
                im.image = new Image();
                im.image.Stretch = Stretch.None;
                im.image.Source = im.wbmp;
                im.image.RenderTransform = transformGroup;
            }
        }

        /// <summary>
        /// Only records the width and marks parameters dirty. CheckDirtyParams, called from SetWave
        /// or the next AddLine, does the recompute.
        /// </summary>
        public void AsyncSetSize(bool forceRefresh, int GridSizeWidthMM)
        {
            this.GridSizeWidthMM = GridSizeWidthMM;
            if (forceRefresh)
            {
                ForceRefresh = true;
            }
            IsDirtyParams = true;
        }

        public void SetWave(CWave wave, int GridSizeWidthMM)
        {
            this.wave = wave;
            if (wave != null)
            {
                GridSizeHeightMM = wave.GridSizeHeightMM;
            }
            AsyncSetSize(true, GridSizeWidthMM);
            CheckDirtyParams();
        }

        public bool ForceRefresh { get; set; }
        /// <summary>
        /// Runs once per dirty flag. If maxX changed or a refresh was forced, it restarts at column
        /// 0 and wipes every bitmap.
        /// </summary>
        private void CheckDirtyParams()
        {
            if (!IsDirtyParams) return;
            IsDirtyParams = false;

            int LastMaxX = maxX;
            maxX = (int)(WaveHz * WaveTime);
            if (LastMaxX != maxX || ForceRefresh)
            {
                ForceRefresh = false;

                xNew = 0;
                EraseEntireLine();
            }
        }

        /// <summary>
        /// With a 40 mm height and Position 0, upright gives Y = -60 + 20 = -40, and inverted gives
        /// scale -1 and Y = 100 - 20 = 80.
        /// </summary>
        public void UpdateSizeAndPosition()
        {
            if (wave != null)
            {
                int y = wave.IsInverted ? -1 : 1;
                scaleTransform.ScaleY = y;
                int w1 = -60 + wave.GridSizeHeightMM / 2;
                int w2 = 100 - wave.GridSizeHeightMM / 2;
                int w0 = (wave.IsInverted ? w2 : w1) - wave.Position;
                translateTransform.Y = w0;
            }
        }

        public void UpdateImage(WriteableBitmap wbmp)
        {
            if (wbmp == null) return;
            wbmp.WritePixels(iRect, pixels, 4, 0);
        }

        private void SetColumn(byte A, byte R, byte G, byte B)
        {
            for (int y = 0; y < pixelHeight; y++)
            {
                SetPixelFromArgb(y, A, R, G, B);
            }
        }

        private void SetPixel(int y, Color c)
        {
            SetPixelFromArgb(y, c.A, c.R, c.G, c.B);
        }

        /// <summary>
        /// Rows outside 0 to pixelHeight - 1 are ignored. Bytes go in B, G, R, A order, as Pbgra32
        /// stores them.
        /// </summary>
        private void SetPixelFromArgb(int y, byte A, byte R, byte G, byte B)
        {
            if (y < 0 || y > pixelHeight-1) return;
            int index = y * 4;

            pixels[index] = B;
            pixels[index + 1] = G;
            pixels[index + 2] = R;
            pixels[index + 3] = A;
        }

        // Erase
        private void EraseEntireLine()
        {
            // erase entire all images
            if (IsDirtySpectral)
            {
                IsDirtySpectral = false;
                int rgbaSize = 4 * maxHole * pixelHeight;
                if (rgbaSize > 0)
                {
                    if (pixelsClearImage == null || pixelsClearImage.Length < rgbaSize)
                        pixelsClearImage = new byte[rgbaSize];
                    Int32Rect ir = new Int32Rect(0, 0, maxHole, pixelHeight);
                    int stride = 4 * maxHole;
                    int i = images.Count;
                    while (i-- > 0)
                        images[i].wbmp.WritePixels(ir, pixelsClearImage, stride, 0);
                }
            }
            // Leaves erasing at the first column of the second bitmap, maxHole columns ahead of
            // xNew.
            xErase = maxHole;
        }

        private void EraseStartHole()
        {
            // erase beginning of all holes
            xErase = 0;
            int j = maxHole;
            while (j-- > 0)
                EraseOldLine();
        }
        private void EraseOldLine()
        {
            // erase column at xErase
            int i = xErase / maxHole; // get image index
            // With maxHole 50, xErase 120 clears bitmap 2, column 20. A column past the last
            // bitmap is skipped, but xErase still advances.
            iRect.X = xErase % maxHole; // get x position in bitmap
            xErase++;
            if (images.Count <= i)
            {
                return;
            }

            images[i].wbmp.WritePixels(iRect, pixelsClear, 4, 0); // clear one column at iRect
        }

        // add new data
        public void AddLine()
        {
            if (wave == null || wave.Spectral == null) return;

            CheckDirtyParams();
            IsDirtySpectral = true;

            byte[] sbyteSpectral = new byte[0];
            // Draws one column per spectrum yielded through the ref array until Dequeue returns
            // false. Each array must hold at least pixelHeight bins.
            while (wave.Spectral.Dequeue(ref sbyteSpectral))
            {
                if (xNew >= maxX)
                {
                    xNew = 0;
                    xErase = 0;
                    EraseStartHole();
                }
                // Clears one column ahead, so the gap moves along with the write position.
                EraseOldLine();

                iRect.X = xNew % maxHole; // get x position in bitmap
                CImage im = images[xNew / maxHole];
               
                // Bins before center - show in blue
                for (int y = IdxZeroBin - 2; y >= 0; y--)
                {
                    // A zero bin is fully transparent, with every channel 0. Any other value v
                    // sets alpha 255, keeps one channel at 255 and sets the other two to 255 - v,
                    // so larger values give stronger colour. The three loops cover rows up to
                    // IdxZeroBin - 2, then IdxZeroBin - 1 to IdxZeroBin + 1, then IdxZeroBin + 2
                    // upward.
                    byte A = sbyteSpectral[y] == 0 ? (byte)0x00 : (byte)0xFF;
                    byte R = (byte)(A == 0 ? 0x00 : 0xFF - sbyteSpectral[y]);
                    byte G = R;
                    byte B = A;

                    SetPixelFromArgb(y, A, R, G, B);
                }
                // 3 bins near center - show in green
                for (int y = 0; y < 3; y++)
                {
                    // The bin array is indexed without a range check, so IdxZeroBin must lie
                    // between 1 and pixelHeight - 2.
                    int i = IdxZeroBin - 1 + y;
                    byte A = sbyteSpectral[i] == 0 ? (byte)0x00 : (byte)0xFF;
                    byte G = (byte)(A == 0 ? 0x00 : 0xFF - sbyteSpectral[i]);
                    byte R = A; // BGRA, MPI uses GRA, not so MvaxST and PM7000
                    byte B = G;

                    SetPixelFromArgb(i, A, R, G, B);
                }
                // Bins after center - show in red
                for (int y = IdxZeroBin + 2; y < pixelHeight; y++)
                {
                    byte A = sbyteSpectral[y] == 0 ? (byte)0x00 : (byte)0xFF;
                    byte G = (byte)(A == 0 ? 0x00 : 0xFF - sbyteSpectral[y]);
                    byte R = A;
                    byte B = G;

                    SetPixelFromArgb(y, A, R, G, B);
                }

                im.wbmp.WritePixels(iRect, pixels, 4, 0); // write xNew column to image
                xNew++;
            }
        }

        /// <summary>
        /// A bitmap, the Image that shows it, and its X offset in grid units. The size properties
        /// read 0 while no bitmap is set.
        /// </summary>
        public class CImage
        {
            public int X;

            public Image image { get; set; }
            public WriteableBitmap wbmp { get; set; }

            public int Stride { get { return wbmp != null ? wbmp.BackBufferStride : 0; } }
            public int pixelWidth { get { return wbmp != null ? wbmp.PixelWidth : 0; } }
            public int pixelHeight { get { return wbmp != null ? wbmp.PixelHeight : 0; } }
        }
    }
}
