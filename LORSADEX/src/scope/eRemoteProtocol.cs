/*
 * Bit-flag enum in which each value is a distinct power of two, so values combine with OR and zero
 * is NotDefined.
 */
using System;

namespace lorsadex.scope
{
    [Flags]
    public enum eRemoteProtocol
    {
        NotDefined = 0, Nec = 1, Sony12 = 2, Sony15 = 4, Sony20 = 8, Sony = 16
    };
}
