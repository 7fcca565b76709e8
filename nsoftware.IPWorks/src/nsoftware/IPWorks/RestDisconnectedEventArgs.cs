/*
 * Carries a status code and a description, both read-only publicly and left at 0 and null until
 * assembly code assigns them.
 */
using System;

namespace nsoftware.IPWorks
{
    public class RestDisconnectedEventArgs : EventArgs
    {
        internal string Charset;
		internal int _StatusCode;
		public int StatusCode {
			get { return _StatusCode; }
		}
		internal string _Description;
		public string Description {
			get { return _Description; }
		}

		public RestDisconnectedEventArgs()
		{

		}
    }
}
