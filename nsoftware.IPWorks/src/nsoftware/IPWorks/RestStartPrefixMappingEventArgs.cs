/*
 * Holds a prefix and its URI, both read-only to handlers and written through internal fields by
 * assembly code.
 */
using System;

namespace nsoftware.IPWorks
{
    public class RestStartPrefixMappingEventArgs : EventArgs
    {
        internal string Charset;
		internal string _Prefix;
		public string Prefix {
			get { return _Prefix; }
		}
		internal string _URI;
		public string URI {
			get { return _URI; }
		}

		public RestStartPrefixMappingEventArgs()
		{

		}
    }
}
