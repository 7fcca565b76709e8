namespace VALRAVIA.RIS.Sdk
{
    /// <summary>
    /// An address and port the server listens on; the certificate is used only for encrypted end
    /// points. The texts start empty rather than null, because the protocol message takes no null.
    /// </summary>
    public class ListenEndPoint
    {
        public string Address { get; set; } = string.Empty;

        public int Port { get; set; }

        public string NetworkInterfaceCard { get; set; } = string.Empty;

        public string SslCertificateFilename { get; set; } = string.Empty;

        public string SslCertificatePassword { get; set; } = string.Empty;
    }
}
