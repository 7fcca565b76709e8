namespace VALRAVIA.RIS.Sdk
{
    /// <summary>
    /// An address and port the server listens on; the certificate is used only for encrypted end
    /// points.
    /// </summary>
    public class ListenEndPoint
    {
        public string Address { get; set; }

        public int Port { get; set; }

        public string NetworkInterfaceCard { get; set; }

        public string SslCertificateFilename { get; set; }

        public string SslCertificatePassword { get; set; }
    }
}
