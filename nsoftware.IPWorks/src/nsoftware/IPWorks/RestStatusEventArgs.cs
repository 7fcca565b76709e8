/*
 * Holds an HTTP version string, a numeric status code and a description, all read-only, while
 * assembly code fills the internal fields behind them.
 */
using System;

namespace nsoftware.IPWorks
{
    public class RestStatusEventArgs : EventArgs
    {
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

		public RestStatusEventArgs()
		{

		}
    }
}
