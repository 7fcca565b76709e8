/*
 * Holds one field name and value pair, both read-only, set through internal fields by assembly
 * code.
 */
using System;

namespace nsoftware.IPWorks
{
    public class RestHeaderEventArgs : EventArgs
    {
        internal string Charset;
		internal string _Field;
		public string Field {
			get { return _Field; }
		}
		internal string _Value;
		public string Value {
			get { return _Value; }
		}

		public RestHeaderEventArgs()
		{

		}
    }
}
