/*
 * Event data reporting an error as a numeric code plus a description, both read-only to handlers.
 */
using System;
using System.ComponentModel;

namespace nsoftware.IPWorks {
	public class OauthErrorEventArgs : EventArgs {
		
		internal string Charset;

		internal int _ErrorCode;
		public int ErrorCode {
			get { return _ErrorCode; }
		}

		internal string _Description;
		public string Description {
			get { return _Description; }
		}
	}
}
