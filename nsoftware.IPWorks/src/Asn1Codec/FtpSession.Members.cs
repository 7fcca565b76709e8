namespace Asn1Codec
{
	/// <summary>
	/// The names the FTP control session uses for its line ending, its error codes, its SSL
	/// provider and the server's certificate cache.
	/// </summary>
	internal partial class FtpSession
	{
		/// <summary>
		/// A transfer whose data connection was lost or closed: answered with 426.
		/// </summary>
		private const int AbortErrorCode = FtpServer.SendDataError;

		private const int FileNotFoundErrorCode = FtpServer.ReadFileError;

		/// <summary>
		/// The end of an FTP command line: the server's line terminator.
		/// </summary>
		private string lineEnding
		{
			get { return LineTerminator; }
		}

		private CertificateCache connectionSettings;

		/// <summary>
		/// The server's TLS session cache, which the data connections share with the control
		/// connection.
		/// </summary>
		internal CertificateCache sslSettings
		{
			get { return connectionSettings; }
		}

		public string GetEndOfLine()
		{
			return LineTerminator;
		}

		/// <summary>
		/// True when TLS runs on the internal provider rather than the system's.
		/// </summary>
		public bool GetSslProvider()
		{
			return IsInternalProvider();
		}

		public void SetConnectionSettings(CertificateCache cache)
		{
			connectionSettings = cache;
			SetCertificateCache(cache);
		}
	}
}
