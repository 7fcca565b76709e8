/*
 * Completion percentage that FireProgress hands to Mime's OnProgress handlers.
 */
using System;


namespace nsoftware.BribeNex {
public class MimeProgressEventArgs : EventArgs {
  internal string Charset;

  internal int _PercentDone;
	public int PercentDone { 
    get {
			return _PercentDone;
		}
  }
}

}
