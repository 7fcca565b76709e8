/*
 * Holds one cookie's name, value, expiry, domain, path and secure flag, all read-only to handlers.
 * Expires is kept as a plain string, so any date parsing is left to the reader, and the internal
 * fields are written only by assembly code.
 */
using System;

namespace nsoftware.IPWorks
{
    public class RestSetCookieEventArgs : EventArgs
    {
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

		public RestSetCookieEventArgs()
		{

		}
    }
}
