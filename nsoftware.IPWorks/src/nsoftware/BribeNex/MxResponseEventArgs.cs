/*
 * Read-only data for one response event, grouping a request identifier with the domain, mail
 * server and status it reports. Values are written through internal fields, so only code in the
 * assembly fills them in.
 */
using System;


namespace nsoftware.BribeNex {
public class MxResponseEventArgs : EventArgs {
  /// <summary>
  /// Stored, but no property of this class reads it.
  /// </summary>
  internal string Charset;

  internal int _RequestId;
	public int RequestId { 
    get {
			return _RequestId;
		}
  }

  internal string _Domain;
	public string Domain { 
    get {
			return _Domain;
		}
  }

  internal string _MailServer;
	public string MailServer { 
    get {
			return _MailServer;
		}
  }

  internal int _Precedence;
	public int Precedence { 
    get {
			return _Precedence;
		}
  }

  internal int _TimeToLive;
	public int TimeToLive { 
    get {
			return _TimeToLive;
		}
  }

  internal int _StatusCode;
	public int StatusCode { 
    get {
			return _StatusCode;
		}
  }

  internal string _Description;
	public string Description { 
    get {
			return _Description;
		}
  }

  internal bool _Authoritative;
	public bool Authoritative { 
    get {
			return _Authoritative;
		}
  }
}

}
