/*
 * Event data describing one cookie: name, value, expiry, domain, path and a secure flag, all
 * read-only to handlers. Expires is kept as a string, so no date parsing happens here.
 */
using System;
using System.IO;

namespace nsoftware.IPWorks {
	public class OauthSetCookieEventArgs : EventArgs {
		
		internal string Charset;

		internal string _Name;
		public string Name {
			get { return _Name; }
		}

		internal string _Value;
		public string Value {
			get { return _Value; }
		}

		internal string _Expires;
		public string Expires {
			get { return _Expires; }
		}

		internal string _Domain;
		public string Domain {
			get { return _Domain; }
		}

		internal string _Path;
		public string Path {
			get { return _Path; }
		}

		internal bool _Secure;
		public bool Secure {
			get { return _Secure; }
		}
	}
}
