using VALRAVIA.RIS.Sdk.Logging;

namespace VALRAVIA.RIS.Sdk
{
    /// <summary>
    /// Public way to an IRisServerSdk, because the implementing class is internal.
    /// </summary>
    public static class RisServerSdkFactory
    {
        public static IRisServerSdk Create(ILogger logger = null)
        {
            return new RisServerSdk(logger);
        }
    }
}
