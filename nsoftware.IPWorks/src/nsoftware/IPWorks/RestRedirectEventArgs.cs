/*
 * Pairs a read-only location with an Accept flag that handlers can change, and Accept defaults to
 * false since the constructor leaves it unset.
 */
using System;

namespace nsoftware.IPWorks
{
    public class RestRedirectEventArgs : EventArgs
    {
        internal string Charset;
		internal string _Location;
		public string Location {
			get { return _Location; }
		}
		internal bool _Accept;
		public bool Accept {
			get { return _Accept; }
			set { _Accept = value; }
		}

		public RestRedirectEventArgs()
		{

		}
    }
}
