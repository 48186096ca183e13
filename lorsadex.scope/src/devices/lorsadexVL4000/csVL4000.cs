namespace lorsadex.scope.devices.lorsadexVL4000
{
    /// <summary>
    /// Requests for CSelfTest.RequestSelfTest: 1 starts the self test, 0 stops it.
    /// </summary>
    internal static class csVL4000
    {
        internal static class SelfTestCommand
        {
            internal const int eSelfTestOff = 0;
        }
    }

    internal static class eSelfTestType
    {
        internal const int RequestFactoryTest = 1;
    }
}
