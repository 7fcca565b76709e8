namespace Asn1Codec
{
	/// <summary>
	/// The settings the FTP control session hands to its data connection, and the data
	/// connection's file error codes.
	/// </summary>
	internal partial class DataConnection
	{
		private const int FileCloseError = FtpServer.WriteFileError;
		private const int ReadError = FtpServer.ReadFileError;

		private CertificateCache sharedCache;

		/// <summary>
		/// The TLS session cache shared with the control connection.
		/// </summary>
		internal CertificateCache sslSettings
		{
			get { return sharedCache; }
			set
			{
				sharedCache = value;
				SetCertificateCache(value);
			}
		}

		private string endOfLine = "\r\n";

		/// <summary>
		/// The line terminator of the control session.
		/// </summary>
		public void SetEndOfLine(string value)
		{
			endOfLine = value ?? "\r\n";
		}

		public string GetEndOfLine()
		{
			return endOfLine;
		}

		/// <summary>
		/// Whether the connection reads incoming data as it arrives.
		/// </summary>
		public void SetReceiveEnabled(bool value)
		{
			SetAutoRead(value);
		}

		public void SetEventSink(object target)
		{
			SetEventTargets(target);
		}

		/// <summary>
		/// TLS on the internal provider (true) or the system's.
		/// </summary>
		public void SetSslProvider(bool internalProvider)
		{
			SetInstanceProvider(internalProvider);
		}

		/// <summary>
		/// How long one wait of the worker polls the socket, and how long a select waits, in
		/// milliseconds.
		/// </summary>
		public void SetWaitInterval(int pollTimeout, int selectWaitMs)
		{
			SetPollTimeouts(pollTimeout, selectWaitMs);
		}
	}
}
