namespace Asn1Codec
{
	/// <summary>
	/// The base-class calls the protocol sessions (HTTP, IMAP, SMTP, LDAP, XMPP) make under their
	/// own names: error hand-over, charset, authentication tokens, the raw send and the
	/// connection flags.
	/// </summary>
	internal partial class TransferSession
	{
		/// <summary>
		/// Keeps an error that happened while data came in, to be thrown when the action ends.
		/// </summary>
		protected internal void KeepError(MailException error)
		{
			SetPendingError(error);
		}

		/// <summary>
		/// Reports an error that happened while data came in.
		/// </summary>
		protected internal void ReportInboundError(MailException error)
		{
			ReportError(error);
		}

		/// <summary>
		/// Throws the kept error, if any, at the end of an action.
		/// </summary>
		protected internal void ThrowKeptError()
		{
			ThrowPendingError();
		}

		protected internal string CurrentCharset()
		{
			return GetCharset();
		}

		protected internal string NegotiatedAlpn()
		{
			return GetNegotiatedAlpn();
		}

		protected internal void StoreNegotiatedAlpn(string value)
		{
			SetNegotiatedAlpn(value);
		}

		protected internal string GetServicePrincipalName()
		{
			return GetKerberosSpn();
		}

		protected internal string AuthToken(string scheme, string user, string password, string host, string challenge)
		{
			return GetAuthToken(scheme, user, password, host, challenge);
		}

		protected internal string SecurityLayerResponse(string challenge, string user)
		{
			return BuildSecurityLayerResponse(challenge, user);
		}

		/// <summary>
		/// The error code of a protocol error that carries none.
		/// </summary>
		protected internal const int DefaultErrorCode = 0;

		protected internal MailException pendingError
		{
			get { return PendingError; }
		}

		protected internal bool UsesInternalProvider()
		{
			return IsInternalProvider();
		}

		/// <summary>
		/// The domain of the NTLM and Negotiate credentials.
		/// </summary>
		protected internal string CredentialDomain
		{
			get { return domain; }
		}

		protected internal int DefaultBufferLength
		{
			get { return DefaultBufferSize; }
		}

		protected internal int OptionFlags
		{
			get { return optionFlags; }
			set { optionFlags = value; }
		}

		/// <summary>
		/// Waits until the server has closed the connection.
		/// </summary>
		protected internal void WaitForServerClose()
		{
			while (IsConnected2() || IsDisconnecting())
			{
				WaitFor(100);
			}
		}

		protected internal void SendFrame(byte[] data, int offset, int count, int frameType)
		{
			SendRange(data, offset, count, frameType);
		}

		protected internal string ConfigValue(string request)
		{
			return Config(request);
		}

		/// <summary>
		/// The length of a text, 0 for null.
		/// </summary>
		protected internal static int TextLength(string text)
		{
			return text == null ? 0 : text.Length;
		}
	}
}
