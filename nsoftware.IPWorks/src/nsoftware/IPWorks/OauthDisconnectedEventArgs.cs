/*
 * Event data for a disconnection, holding a status code and description that handlers can read but
 * not change.
 */
using System;
using System.ComponentModel;

namespace nsoftware.IPWorks {
	public class OauthDisconnectedEventArgs : EventArgs {
		
		internal string Charset;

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
