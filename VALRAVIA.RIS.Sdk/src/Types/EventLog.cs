using System;

namespace VALRAVIA.RIS.Sdk.Types
{
    /// <summary>
    /// One entry of the server's event log.
    /// </summary>
    public class EventLog
    {
        public DateTime Timestamp { get; set; }

        public EventLogLevel Level { get; set; }

        public string Message { get; set; }
    }
}
