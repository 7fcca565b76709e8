using System;
using System.Collections.Generic;
using Support;

namespace Asn1Codec
{
	/// <summary>
	/// Kerberos client of the HTTP Negotiate and WS-Trust logins: gets the Kerberos token for a
	/// service principal name from the system's security support provider (SSPI, Windows only),
	/// with the given user and password or the logged-on user. The keytab, credentials cache, KDC
	/// and realm settings are kept and reported back; the system finds its KDC itself.
	/// </summary>
	internal class IConnectionSettings : EmptyBytes
	{
		private const int MutualAuthFlag = 0x2;
		private readonly Dictionary<string, string> options = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		private string servicePrincipalName = "";
		private string kdcHost = "";
		private string user = "";
		private string password = "";
		private string keytabFile = "";
		private string credentialsCacheFile = "";
		private string tgsKdcHost = "";
		private int tgsKdcPort;
		private string tgsRealm = "";
		private bool useTcp;
		private int kdcPort = 88;
		private bool autoRefreshToken;
		private int maxAuthRetryCount = 1;
		private bool useSpnego;
		private bool logPackets;
		private byte[] token = new byte[0];
		private object credentials;
		private object context;

		public IConnectionSettings(object events, object owner)
			: base(owner)
		{
		}

		public virtual void LogMessage(int level, string message, string source)
		{
		}

		public virtual void LogDirectionEvent(int direction, string description)
		{
		}

		public void SetServicePrincipalName(string value)
		{
			servicePrincipalName = value ?? "";
		}

		public void SetKdcHost(string value)
		{
			kdcHost = value ?? "";
		}

		public void SetUser(string value)
		{
			user = value ?? "";
		}

		public void SetPassword(string value)
		{
			password = value ?? "";
		}

		public string GetKeytabFile()
		{
			return keytabFile;
		}

		public void SetKeytabFile(string value)
		{
			keytabFile = value ?? "";
		}

		public string GetCredentialsCacheFile()
		{
			return credentialsCacheFile;
		}

		public void SetCredentialsCacheFile(string value)
		{
			credentialsCacheFile = value ?? "";
		}

		public string GetTgsKdcHost()
		{
			return tgsKdcHost;
		}

		public void SetTgsKdcHost(string value)
		{
			tgsKdcHost = value ?? "";
		}

		public int GetTgsKdcPort()
		{
			return tgsKdcPort;
		}

		public void SetTgsKdcPort(int value)
		{
			tgsKdcPort = value;
		}

		public string GetTgsRealm()
		{
			return tgsRealm;
		}

		public void SetTgsRealm(string value)
		{
			tgsRealm = value ?? "";
		}

		public bool GetUseTcp()
		{
			return useTcp;
		}

		public void SetUseTcp(bool value)
		{
			useTcp = value;
		}

		public int GetKdcPort()
		{
			return kdcPort;
		}

		public void SetKdcPort(int value)
		{
			kdcPort = value;
		}

		public bool GetAutoRefreshToken()
		{
			return autoRefreshToken;
		}

		public void SetAutoRefreshToken(bool value)
		{
			autoRefreshToken = value;
		}

		public int GetMaxAuthRetryCount()
		{
			return maxAuthRetryCount;
		}

		public void SetMaxAuthRetryCount(int value)
		{
			maxAuthRetryCount = value;
		}

		/// <summary>
		/// True to get the token for an HTTP Negotiate header: wrapped for SPNEGO (the Negotiate
		/// package) and given as base64 text; false for the plain Kerberos token.
		/// </summary>
		public void SetUseSpnego(bool value)
		{
			useSpnego = value;
		}

		/// <summary>
		/// Starts a new security context and gets the first token for the service.
		/// </summary>
		public void StartContext()
		{
			Release();
			string name = user;
			string domain = "";
			int at = name.IndexOf('@');
			int slash = name.IndexOf('\\');
			if (slash >= 0)
			{
				domain = name.Substring(0, slash);
				name = name.Substring(slash + 1);
			}
			else if (at >= 0)
			{
				domain = name.Substring(at + 1);
				name = name.Substring(0, at);
			}
			TextBuilder trace = new TextBuilder();
			try
			{
				token = DomainLocator.GetSspiToken(useSpnego ? "Negotiate" : "Kerberos", servicePrincipalName, name, domain, password, null, false, ref credentials, ref context, null, false, MutualAuthFlag, trace);
				if (useSpnego)
				{
					token = System.Text.Encoding.ASCII.GetBytes(Convert.ToBase64String(token ?? new byte[0]));
				}
			}
			catch (MailException)
			{
				throw;
			}
			catch (Exception ex)
			{
				throw new MailException(ex, 1, "Kerberos authentication is not available: " + MailException.GetMessageText(ex));
			}
			if (logPackets)
			{
				LogMessage(3, "Kerberos token for " + servicePrincipalName + ": " + BitConverter.ToString(token), "Kerberos");
			}
			LogDirectionEvent(1, "Kerberos token sent for " + servicePrincipalName + ".");
		}

		/// <summary>
		/// The token that the last step made.
		/// </summary>
		public byte[] GetToken()
		{
			return token;
		}

		private void Release()
		{
			if (credentials != null || context != null)
			{
				try
				{
					DomainLocator.FreeSspiHandles(ref credentials, ref context);
				}
				catch (Exception)
				{
				}
			}
			credentials = null;
			context = null;
		}

		public override void Release(bool disposing)
		{
			Release();
			base.Release(disposing);
		}

		/// <summary>
		/// Reads ("Name") or sets ("Name=Value") a setting. ParseAPRep takes the server's base64
		/// reply token into the context; DecryptIssuedKey returns, base64 coded, a key the server
		/// sealed with the context's session key.
		/// </summary>
		public string Setting(string request)
		{
			PropertyRequest property = new PropertyRequest(request ?? "");
			string name = property.GetName();
			if (property.IsQuery())
			{
				string stored;
				return options.TryGetValue(name, out stored) ? stored : "";
			}
			string value = property.GetValue() ?? "";
			if (name.Equals("LogKerberosPackets", StringComparison.OrdinalIgnoreCase))
			{
				logPackets = value.Equals("true", StringComparison.OrdinalIgnoreCase);
			}
			else if (name.Equals("ParseAPRep", StringComparison.OrdinalIgnoreCase))
			{
				if (context == null)
				{
					throw new MailException(1, "No Kerberos context to take the reply.");
				}
				token = DomainLocator.GetSspiToken(useSpnego ? "Negotiate" : "Kerberos", servicePrincipalName, null, null, null, CodecUtilities.Base64ToBytes(value), false, ref credentials, ref context, null, false, MutualAuthFlag, new TextBuilder());
				LogDirectionEvent(2, "Kerberos reply taken from " + servicePrincipalName + ".");
				return "";
			}
			else if (name.Equals("DecryptIssuedKey", StringComparison.OrdinalIgnoreCase))
			{
				if (context == null)
				{
					throw new MailException(1, "No Kerberos context to decrypt the key.");
				}
				bool encrypted = false;
				byte[] key = DomainLocator.SspiUnwrap(context, CodecUtilities.Base64ToBytes(value), 0, ref encrypted);
				return Convert.ToBase64String(key);
			}
			options[name] = value;
			return "";
		}

		/// <summary>
		/// A Kerberos option from the owner's Config: KerberosKeytabFile sets the keytab, any other
		/// is kept by its name without the "Kerberos" prefix.
		/// </summary>
		public string KerberosOption(PropertyRequest request)
		{
			string name = request.GetName();
			if (name.Equals("KerberosKeytabFile", StringComparison.OrdinalIgnoreCase))
			{
				if (request.IsQuery())
				{
					return keytabFile;
				}
				keytabFile = request.GetValue() ?? "";
				return "";
			}
			string option = name.StartsWith("Kerberos", StringComparison.OrdinalIgnoreCase) ? name.Substring(8) : name;
			return request.IsQuery() ? Setting(option) : Setting(option + "=" + request.GetValue());
		}
	}
}
