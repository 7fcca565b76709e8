/*
 * Carries an error code and a description, read-only to handlers and set through internal fields
 * by assembly code.
 */
using System;

namespace nsoftware.IPWorks
{
    public class RestErrorEventArgs : EventArgs
    {
        internal string Charset;
		internal int _ErrorCode;
		public int ErrorCode {
			get { return _ErrorCode; }
		}
		internal string _Description;
		public string Description {
			get { return _Description; }
		}

		public RestErrorEventArgs()
		{

		}
    }
}
