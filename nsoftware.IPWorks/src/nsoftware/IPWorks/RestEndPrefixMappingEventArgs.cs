/*
 * Holds one prefix string behind a read-only property that only assembly code can set.
 */
using System;

namespace nsoftware.IPWorks
{
    public class RestEndPrefixMappingEventArgs : EventArgs
    {
        internal string Charset;
		internal string _Prefix;
		public string Prefix {
			get { return _Prefix; }
		}

		public RestEndPrefixMappingEventArgs()
		{

		}
    }
}
