/*
 * Event data for a log entry: a numeric level, the message text and a log type string, all
 * read-only to handlers.
 */
using System;

namespace nsoftware.IPWorks {
	public class OauthLogEventArgs : EventArgs {
		
		internal string Charset;

		internal int _LogLevel;
		public int LogLevel {
			get { return _LogLevel; }
		}

		internal string _Message;
		public string Message {
			get { return _Message; }
		}

		internal string _LogType;
		public string LogType {
			get { return _LogType; }
		}
	}
}
