using drabetia.share.utils;
using System.Runtime.InteropServices;

namespace drabetia.share.win32
{
    /// <summary>
    /// Power state of the machine (Win32 GetSystemPowerStatus), written to the log.
    /// </summary>
    public static class SystemPower
    {
        [StructLayout(LayoutKind.Sequential)]
        public struct SYSTEM_POWER_STATUS
        {
            public byte ACLineStatus;           // 0 offline, 1 online, 255 unknown
            public byte BatteryFlag;            // 1 high, 2 low, 4 critical, 8 charging, 128 no battery, 255 unknown
            public byte BatteryLifePercent;     // 0..100, 255 unknown
            public byte SystemStatusFlag;       // 1 battery saver on
            public int BatteryLifeTime;         // seconds, -1 unknown
            public int BatteryFullLifeTime;     // seconds, -1 unknown
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool GetSystemPowerStatus(out SYSTEM_POWER_STATUS status);

        /// <summary>
        /// Reads and logs the AC line and battery state.
        /// </summary>
        /// <returns>false if Windows could not tell</returns>
        public static bool GetSystemPowerStatus()
        {
            SYSTEM_POWER_STATUS s;
            if (!GetSystemPowerStatus(out s))
            {
                CLogger.Log.Error("GetSystemPowerStatus failed: {0}", Marshal.GetLastWin32Error());
                return false;
            }
            CLogger.Log.Info("ACLineStatus: {0}, BatteryFlag: {1}, BatteryLifePercent: {2}, SystemStatusFlag: {3}, BatteryLifeTime: {4}s, BatteryFullLifeTime: {5}s",
                s.ACLineStatus, s.BatteryFlag, s.BatteryLifePercent, s.SystemStatusFlag, s.BatteryLifeTime, s.BatteryFullLifeTime);
            return true;
        }
    }
}
