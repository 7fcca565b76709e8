/*
 * Holds a log level, a message and a log type, all read-only to handlers, while the internal
 * fields behind them are written by assembly code.
 */
using System;

namespace nsoftware.IPWorks
{
    public class RestLogEventArgs : EventArgs
    {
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

		public RestLogEventArgs()
		{

		}
    }
}
