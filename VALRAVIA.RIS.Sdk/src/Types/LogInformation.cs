namespace VALRAVIA.RIS.Sdk.Types
{
    /// <summary>
    /// A log file on the server; the size is null when the server does not know it.
    /// </summary>
    public class LogInformation
    {
        public string Filename { get; set; }

        public long? FileSize { get; set; }
    }
}
