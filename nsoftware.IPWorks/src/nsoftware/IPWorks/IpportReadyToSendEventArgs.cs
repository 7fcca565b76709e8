/*
 * Event data with no public members, holding only an internal Charset field.
 */
using System;

namespace nsoftware.IPWorks {
public class IpportReadyToSendEventArgs : EventArgs {
	internal System.String Charset;
}

}
