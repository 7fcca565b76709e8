/*
 * Carries an error code and a description through read-only properties whose internal fields are
 * filled in by code inside the assembly.
 */
using System;

namespace nsoftware.IPWorks
{
    public class RestAsyncCompletedEventArgs : EventArgs
    {
        internal int _ErrorCode;
		public int ErrorCode {
			get { return _ErrorCode; }
		}
		internal string _Description;
		public string Description {
			get { return _Description; }
		}

		public RestAsyncCompletedEventArgs()
		{

		}
    }
}
