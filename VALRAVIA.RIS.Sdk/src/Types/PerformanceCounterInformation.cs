namespace VALRAVIA.RIS.Sdk.Types
{
    public class PerformanceCounterInformation
    {
        public int ConnectedClients { get; set; }

        public long RequestsReceived { get; set; }

        public long ResponsesSent { get; set; }

        public long EventsSent { get; set; }

        public long UptimeSeconds { get; set; }
    }
}
