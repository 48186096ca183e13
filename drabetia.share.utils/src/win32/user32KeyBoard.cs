using System;
using System.Runtime.InteropServices;

namespace drabetia.share.win32
{
    /// <summary>
    /// Synthesized key strokes (user32 keybd_event).
    /// </summary>
    public static class user32KeyBoard
    {
        const uint KEYEVENTF_KEYUP = 0x0002;

        [DllImport("user32.dll")]
        static extern void keybd_event(byte bVk, byte bScan, uint dwFlags, UIntPtr dwExtraInfo);

        /// <summary>
        /// Presses and releases one key.
        /// </summary>
        /// <param name="vk">virtual key code</param>
        public static void SendKey(byte vk)
        {
            keybd_event(vk, 0, 0, UIntPtr.Zero);
            keybd_event(vk, 0, KEYEVENTF_KEYUP, UIntPtr.Zero);
        }
    }
}
