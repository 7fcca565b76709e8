/*
 * Event data for a request reaching the return URL: URLPath and QueryString are read-only, while
 * ResponseHeaders and ResponseBody have public setters, so a handler can write both response
 * values.
 */
using System;

namespace nsoftware.IPWorks {
	public class OauthReturnURLEventArgs : EventArgs {
		
		internal string Charset;

		internal string _URLPath;
		public string URLPath {
			get { return _URLPath; }
		}

		internal string _QueryString;
		public string QueryString {
			get { return _QueryString; }
		}

		internal string _ResponseHeaders;
		public string ResponseHeaders {
			get { return _ResponseHeaders; }
			set { _ResponseHeaders = value; }
		}

		internal string _ResponseBody;
		public string ResponseBody {
			get { return _ResponseBody; }
			set { _ResponseBody = value; }
		}
	}
}
