/*
 * Remote keypad capture: the caller starts capture with a handler that receives each
 * eRemoteCommand and ends it with CaptureKeysStop.
 */
using System;

namespace lorsadex.scope
{
    /// <summary>
    /// NoCommand is zero, the default value; the other commands count up from it.
    /// </summary>
    public enum eRemoteCommand
    {
        NoCommand       =  0,
        SystemCode,
        Inflate,
        Deflate,
        Freeze,
        Save,
        Mute,
        VolumeU,
        VolumeD,
        PositionU,
        PositionD,
        SizeU,
        SizeD,
        AutoSizePosition,
        Escape,
        Enter,
        ArrowR,
        ArrowL,
        ArrowU,
        ArrowD,
        TabLeft,
        TabRight,
        F5,
        F6,
        F7,
        F8
    }
    public interface IModRemote
    {
        void CaptureKeysStart(Action<eRemoteCommand> keyPressedHandler);
        void CaptureKeysStop();
    }
}
