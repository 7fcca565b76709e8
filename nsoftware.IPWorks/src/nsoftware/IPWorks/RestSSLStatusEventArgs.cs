/*
 * Holds one message string behind a read-only property that only assembly code can set.
 */
using System;
using Support;

namespace nsoftware.IPWorks
{
    public class RestSSLStatusEventArgs : EventArgs
    {
        internal string Charset;			        internal string _Message;
        public string Message {
			get { return _Message; }
		}

		public RestSSLStatusEventArgs()
		{

		}
    }
}
