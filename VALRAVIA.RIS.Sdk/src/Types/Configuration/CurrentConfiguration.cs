namespace VALRAVIA.RIS.Sdk.Types.Configuration
{
    /// <summary>
    /// The server's settings as set by the Configure calls of IConfiguration.
    /// </summary>
    public class CurrentConfiguration
    {
        public string ServerIdentifier { get; set; }

        public int MessageQueueLimit { get; set; }

        public bool UseConsole { get; set; }

        public string FileLocation { get; set; }

        public int DispatchInterval { get; set; }

        public bool SnapshottingEnabled { get; set; }

        public int SnapshottingInterval { get; set; }

        public int SnapshottingMaximumBatchSize { get; set; }

        public int SnapshottingThreshold { get; set; }

        public ListenEndPoint[] ListenEndPoints { get; set; }

        public SynchronizationRole SynchronizationRole { get; set; }

        public string MasterServerIdentifier { get; set; }

        public string MasterServerAddress { get; set; }

        public int MasterServerPort { get; set; }

        public int HoldOffDelay { get; set; }
    }
}
