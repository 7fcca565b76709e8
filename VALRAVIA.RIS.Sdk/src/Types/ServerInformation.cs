using System;

namespace VALRAVIA.RIS.Sdk.Types
{
    public class ServerInformation
    {
        public string ServerIdentifier { get; set; }

        public string Version { get; set; }

        public DateTime StartedAt { get; set; }

        public SynchronizationRole SynchronizationRole { get; set; }
    }
}
