/*
 * Pairs a read-only entity name with a Value that handlers may both read and overwrite, and Value
 * is the only settable property here.
 */
using System;

namespace nsoftware.IPWorks
{
    public class RestEvalEntityEventArgs : EventArgs
    {
        internal string Charset;
		internal string _Entity;
		public string Entity {
			get { return _Entity; }
		}
		internal string _Value;
		public string Value {
			get { return _Value; }
			set { _Value = value; }
		}

		public RestEvalEntityEventArgs()
		{

		}
    }
}
