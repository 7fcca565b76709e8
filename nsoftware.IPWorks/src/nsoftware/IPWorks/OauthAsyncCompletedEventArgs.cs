/*
 * Event data for an asynchronous completion, carrying an error code and description that handlers
 * can only read.
 */
using System;
using System.ComponentModel;

namespace nsoftware.IPWorks {
	public class OauthAsyncCompletedEventArgs : EventArgs {
		
		internal int _ErrorCode;
		public int ErrorCode {
			get { return _ErrorCode; }
		}

		internal string _Description;
		public string Description {
			get { return _Description; }
		}
	}
}
