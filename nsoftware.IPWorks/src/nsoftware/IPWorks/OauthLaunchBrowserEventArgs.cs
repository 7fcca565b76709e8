/*
 * Event data with a URL and a command; both have public setters, so a handler may replace either
 * value.
 */
using System;

namespace nsoftware.IPWorks {
	public class OauthLaunchBrowserEventArgs : EventArgs {
		
		internal string Charset;

		internal string _URL;
		public string URL {
			get { return _URL; }
			set { _URL = value; }
		}

		internal string _Command;
		public string Command {
			get { return _Command; }
			set { _Command = value; }
		}
	}
}
