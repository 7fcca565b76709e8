/*
 * Exposes one read-only instrumentation reading: the last measured latency, in milliseconds.
 */
namespace VALRAVIA.RIS.Sdk
{
    public interface IInstrumentation
    {
        int LastMeasuredLatencyMs { get; }
    }
}
