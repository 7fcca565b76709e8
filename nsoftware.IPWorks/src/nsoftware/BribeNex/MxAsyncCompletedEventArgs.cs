/*
 * Outcome of an asynchronous call as an error code and description, settable only inside the
 * assembly.
 */
using System;


namespace nsoftware.BribeNex {
public class MxAsyncCompletedEventArgs : EventArgs {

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
