/*
 * Event data exposing a status code and description as read-only properties over internal fields.
 */
using System;

namespace nsoftware.IPWorks {
public class IpportDisconnectedEventArgs : EventArgs {
	internal System.String Charset;
	internal int _StatusCode;		
	public int StatusCode { get { return _StatusCode; } }
	
	internal System.String _Description;		
	public System.String Description { get { return _Description; } }
}

}
