/*
 * Default palette for drawing a wave and its grid: a yellow trace whether running or frozen, light
 * blue grid lines on black, and a blue border.
 */
using System.Windows.Media;

namespace lorsadex.data.scope.wave
{
    public class CWaveColors
    {
        public CWaveColors()
        {
            colorWaveRunning = Colors.Yellow;
            colorWaveFrozen = Colors.Yellow;
            colorGrid = Colors.LightBlue;
            colorGridBack = Colors.Black;
            colorGridBorder = Colors.Blue;
        }
        public Color colorWaveRunning;
        public Color colorWaveFrozen;

        public Color colorGrid;
        public Color colorGridBack;
        public Color colorGridBorder;

    }
}
