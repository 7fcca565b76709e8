/*
 * Error code and description for an error event, plus an internal Charset that the public
 * properties never use.
 */
using System;


namespace nsoftware.BribeNex {
public class MxErrorEventArgs : EventArgs {
  internal string Charset;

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
