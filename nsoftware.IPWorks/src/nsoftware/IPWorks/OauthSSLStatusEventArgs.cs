/*
 * Event data carrying one read-only SSL status message string.
 */
using System;

namespace nsoftware.IPWorks {
	public class OauthSSLStatusEventArgs : EventArgs {
		
		internal string Charset;

		internal string _Message;
		public string Message {
			get { return _Message; }
		}
	}
}
