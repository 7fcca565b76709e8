/*
 * Event data marking the start of a transfer, with its direction as an integer.
 */
using System;

namespace nsoftware.IPWorks {
	public class OauthStartTransferEventArgs : EventArgs {
		
		internal string Charset;

		internal int _Direction;
		public int Direction {
			get { return _Direction; }
		}
	}
}
