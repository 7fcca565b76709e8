/*
 * Event data exposing an error code and description through read-only properties backed by
 * internal fields.
 */
using System;

namespace nsoftware.IPWorks {
public class IpportErrorEventArgs : EventArgs {
	internal System.String Charset;
	internal int _ErrorCode;		
	public int ErrorCode { get { return _ErrorCode; } }
	
	internal System.String _Description;		
	public System.String Description { get { return _Description; } }
}

}
