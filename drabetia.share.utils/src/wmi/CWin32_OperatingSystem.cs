namespace drabetia.share.wmi
{
    /// <summary>
    /// WMI class Win32_OperatingSystem (Caption, Version, ...), results through CWin32_WMI_Helper.GetReadResult.
    /// </summary>
    public static class CWin32_OperatingSystem
    {
        public static void Read()
        {
            CWin32_WMI_Helper.Read("Win32_OperatingSystem");
        }
    }
}
