using lorsadex.data.filters;

namespace lorsadex.scope
{
    /// <summary>
    /// Audio filter of the Doppler sound path (CAudioDoppler): a one-channel DC-blocking stage, so
    /// the offset of the I signal never reaches the speaker.
    /// </summary>
    internal class CFilterAudio : CFilterDCBlocking
    {
        internal CFilterAudio() : base(1, 0.995) { }

        internal void InitFilter()
        {
            Reset();
        }

        internal int Out(int chan, int xIn)
        {
            return (int)base.Out(chan, xIn);
        }
    }
}
