/*
 * Exposes the connection's last measured latency in milliseconds, read from the RIS connection on
 * each access.
 */
using VALRAVIA.RIS.Networking;

namespace VALRAVIA.RIS.Sdk
{
    internal class Instrumentation : IInstrumentation
    {
        private readonly RisConnection _RisConnection;

        internal Instrumentation(RisConnection risConnection)
        {
            _RisConnection = risConnection;
        }

        public int LastMeasuredLatencyMs => _RisConnection.LastMeasuredLatencyMs;
    }
}
