/*
 * Event data for one header, exposing its field name and value as read-only strings.
 */
using System;

namespace nsoftware.IPWorks {
	public class OauthHeaderEventArgs : EventArgs {
		
		internal string Charset;

		internal string _Field;
		public string Field {
			get { return _Field; }
		}

		internal string _Value;
		public string Value {
			get { return _Value; }
		}
	}
}
