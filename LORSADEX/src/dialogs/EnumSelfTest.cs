namespace lorsadex.dialogs
{
    /// <summary>
    /// Self test event codes as the device sends them (CMedDevice.CSelfTestEventArgs.code).
    /// </summary>
    public enum EnumSelfTest
    {
        APP_SELFTESTSTART = 1,
        APP_SELFTESTEND = 2,
        APP_SELFTESTPASS = 3,
        APP_SELFTESTFAIL = 4,
        APP_SELFTESTBLANK = 5,
        APP_SELFTESTINFO = 6,
    }
}
