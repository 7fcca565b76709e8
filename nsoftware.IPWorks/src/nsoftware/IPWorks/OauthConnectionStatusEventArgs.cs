/*
 * Event data for a change in connection state, naming the event in ConnectionEvent alongside a
 * status code and description; assembly code fills the internal fields and handlers only read
 * them.
 */
using System;
using System.ComponentModel;

namespace nsoftware.IPWorks {
	public class OauthConnectionStatusEventArgs : EventArgs {
		
		internal string Charset;

		internal string _ConnectionEvent;
		public string ConnectionEvent {
			get { return _ConnectionEvent; }
		}

		internal int _StatusCode;
		public int StatusCode {
			get { return _StatusCode; }
		}

		internal string _Description;
		public string Description {
			get { return _Description; }
		}
	}
}
