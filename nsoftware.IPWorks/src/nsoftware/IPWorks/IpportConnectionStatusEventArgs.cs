/*
 * Event data pairing a connection event string with a status code and description, all read-only
 * to callers.
 */
using System;

namespace nsoftware.IPWorks {
public class IpportConnectionStatusEventArgs : EventArgs {
	internal System.String Charset;
	
	internal System.String _ConnectionEvent;		
	public System.String ConnectionEvent { get { return _ConnectionEvent; } }
	
	internal int _StatusCode;		
	public int StatusCode { get { return _StatusCode; } }
	
	internal System.String _Description;		
	public System.String Description { get { return _Description; } }
}

}
