/*
 * Event data for a redirect, giving the target Location read-only and an Accept flag that the
 * handler can set.
 */
using System;

namespace nsoftware.IPWorks {
	public class OauthRedirectEventArgs : EventArgs {
		
		internal string Charset;

		internal string _Location;
		public string Location {
			get { return _Location; }
		}

		internal bool _Accept;
		public bool Accept {
			get { return _Accept; }
			set { _Accept = value; }
		}
	}
}
