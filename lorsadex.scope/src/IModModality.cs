/*
 * Sets the high-pass and low-pass filter cutoffs in hertz, each with a filter order.
 */
namespace lorsadex.scope
{
    public interface IModModality
    {
        void SetHPF(decimal FcHz, int order);
        void SetLPF(decimal FcHz, int order);
    }
}
