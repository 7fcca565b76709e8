/*
 * Carries an error code and description to handlers; public properties are read-only over internal
 * fields.
 */
using System;

namespace nsoftware.IPWorks {

public class IpportAsyncCompletedEventArgs : EventArgs {		
	internal int _ErrorCode;		
	public int ErrorCode { get { return _ErrorCode; } }
	internal System.String _Description;		
	public System.String Description { get { return _Description; } }
}

}
