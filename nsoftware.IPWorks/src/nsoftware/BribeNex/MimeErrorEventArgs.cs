/*
 * Error code and description handed to Mime's OnError subscribers.
 */
using System;


namespace nsoftware.BribeNex {
public class MimeErrorEventArgs : EventArgs {
  /// <summary>
  /// Left null when ReportEventError raises the event.
  /// </summary>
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
