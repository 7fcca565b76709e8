/*
 * Holds a connection event string, a status code and a description, all read-only to callers, with
 * internal fields that code inside the assembly fills.
 */
using System;

namespace nsoftware.IPWorks
{
    public class RestConnectionStatusEventArgs : EventArgs
    {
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

		public RestConnectionStatusEventArgs()
		{

		}
    }
}
