/*
 * Event data with raw bytes and an EOL flag; Text decodes TextB using Charset on every read.
 */
using System;
using System.Text;
using Support;

namespace nsoftware.IPWorks {

public class IpportDataInEventArgs : EventArgs {
	internal System.String Charset;
	internal byte[] _TextB;		
	public byte[] TextB { get { return _TextB; } }
	public System.String Text { get { return TextCodec.GetString(TextB, Charset); } }
	
	
	internal bool _EOL;		
	public bool EOL { get { return _EOL; } }
}

}
