/*
 * Outcome passed to Mime's Completed events; ErrorCode 0 and a null Description mean success.
 */
using System;


namespace nsoftware.BribeNex {
public class MimeAsyncCompletedEventArgs : EventArgs {

  internal int _ErrorCode;
	public int ErrorCode { 
    get {
			return _ErrorCode;
		}
  }

  internal string _Description;
	public string Description { 
    get {
			return _Description;
		}
  }
}

}
