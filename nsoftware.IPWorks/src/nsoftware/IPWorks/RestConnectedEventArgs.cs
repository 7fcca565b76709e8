/*
 * Holds a status code and a description in read-only properties, left at 0 and null until assembly
 * code sets them.
 */
using System;

namespace nsoftware.IPWorks
{
    public class RestConnectedEventArgs : EventArgs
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

		public RestConnectedEventArgs()
		{

		}
    }
}
