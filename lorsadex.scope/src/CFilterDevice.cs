/*
 * Abstract filter contract: samples go in through In, Out returns an int result, and OutReady is
 * true unless overridden.
 */
using drabetia.share.utils;

namespace lorsadex.scope
{
    internal abstract class CFilterDevice
    {
        internal bool FiltersOn { get; set; }
        internal abstract void In(double xIn);
        internal virtual bool OutReady()
        {
            return true;
        }
        internal abstract int Out(double xIn);
    }
}
