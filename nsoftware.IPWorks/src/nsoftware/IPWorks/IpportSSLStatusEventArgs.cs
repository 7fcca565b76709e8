/*
 * Event data carrying one read-only message string backed by an internal field.
 */
using System;

namespace nsoftware.IPWorks {
public class IpportSSLStatusEventArgs : EventArgs {
	internal System.String Charset;
	internal System.String _Message;		
	public System.String Message { get { return _Message; } }
}

}
