namespace VALRAVIA.RIS.Networking
{
    /// <summary>
    /// Class that holds meta information about the client.
    /// </summary>
    public class ClientInformation
    {
        /// <summary>
        /// Both fields start empty rather than null, so a client with no details set still yields
        /// strings.
        /// </summary>
        public ClientInformation()
        {
            Name = string.Empty;
            Description = string.Empty;
        }

        /// <summary>
        /// Get or set client name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Get or set client description.
        /// </summary>
        public string Description { get; set; }
    }
}
