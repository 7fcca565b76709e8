/*
 * Event data for a status line: HTTP version, numeric status code and description, all filled by
 * assembly code and read-only outside it.
 */
using System;
using System.ComponentModel;

namespace nsoftware.IPWorks {
	public class OauthStatusEventArgs : EventArgs {
		
		internal string Charset;

		internal string _HTTPVersion;
		public string HTTPVersion {
			get { return _HTTPVersion; }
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
