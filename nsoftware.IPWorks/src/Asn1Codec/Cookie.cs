using System;

namespace Asn1Codec
{
	/// <summary>
	/// An HTTP cookie of the HTTP client: name, value, expiry, domain, path and the secure flag,
	/// and whether the user set it (kept when the URL changes) or a server did. Two cookies are
	/// the same cookie when name, domain and path match.
	/// </summary>
	internal class Cookie
	{
		private readonly string name;
		private readonly string value;
		private readonly string expires;
		private readonly string domain;
		private readonly string path;
		private readonly bool secure;
		private readonly bool setByUser;

		public Cookie()
			: this("", "", "", "", "", false, true)
		{
		}

		public Cookie(string name, string value, string expires, string domain, string path, bool secure, bool setByUser)
		{
			this.name = name ?? "";
			this.value = value ?? "";
			this.expires = expires ?? "";
			this.domain = domain ?? "";
			this.path = path ?? "";
			this.secure = secure;
			this.setByUser = setByUser;
		}

		/// <summary>
		/// The cookie of a Set-Cookie header value, or null when it has no name.
		/// </summary>
		public static Cookie _U6c(string header)
		{
			if (header == null)
			{
				return null;
			}
			string[] parts = header.Split(';');
			int eq = parts[0].IndexOf('=');
			string cookieName = (eq < 0 ? parts[0] : parts[0].Substring(0, eq)).Trim();
			if (cookieName.Length == 0)
			{
				return null;
			}
			string cookieValue = eq < 0 ? "" : parts[0].Substring(eq + 1).Trim();
			string cookieExpires = "";
			string cookieDomain = "";
			string cookiePath = "";
			bool cookieSecure = false;
			for (int i = 1; i < parts.Length; i++)
			{
				string part = parts[i].Trim();
				int at = part.IndexOf('=');
				string key = (at < 0 ? part : part.Substring(0, at)).Trim();
				string text = at < 0 ? "" : part.Substring(at + 1).Trim();
				if (key.Equals("expires", StringComparison.OrdinalIgnoreCase))
				{
					cookieExpires = text;
				}
				else if (key.Equals("domain", StringComparison.OrdinalIgnoreCase))
				{
					cookieDomain = text;
				}
				else if (key.Equals("path", StringComparison.OrdinalIgnoreCase))
				{
					cookiePath = text;
				}
				else if (key.Equals("secure", StringComparison.OrdinalIgnoreCase))
				{
					cookieSecure = true;
				}
			}
			return new Cookie(cookieName, cookieValue, cookieExpires, cookieDomain, cookiePath, cookieSecure, false);
		}

		public string _9g()
		{
			return name;
		}

		public string _VPC()
		{
			return value;
		}

		public string _NC()
		{
			return expires;
		}

		public string _oVc()
		{
			return domain;
		}

		public string _qgA()
		{
			return path;
		}

		public bool _2n()
		{
			return secure;
		}

		/// <summary>
		/// True for a cookie the user set, which stays when the URL changes.
		/// </summary>
		public bool _ccb()
		{
			return setByUser;
		}

		public override bool Equals(object other)
		{
			Cookie cookie = other as Cookie;
			return cookie != null && cookie.name == name && string.Equals(cookie.domain, domain, StringComparison.OrdinalIgnoreCase) && cookie.path == path;
		}

		public override int GetHashCode()
		{
			return name.GetHashCode() ^ domain.ToLowerInvariant().GetHashCode() ^ path.GetHashCode();
		}

		/// <summary>
		/// The cookie as it goes in a Cookie request header.
		/// </summary>
		public override string ToString()
		{
			return name + "=" + value;
		}
	}
}
