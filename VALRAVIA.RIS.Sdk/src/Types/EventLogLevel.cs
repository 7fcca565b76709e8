/*
 * Two event log levels: Warning is 0 and Error is 1.
 */
namespace VALRAVIA.RIS.Sdk.Types
{
    public enum EventLogLevel
    {
        Warning,
        Error
    }
}
