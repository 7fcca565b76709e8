/*
 * Server certificate event data: encoded bytes, subject, issuer and status are read-only, while
 * Accept is writable.
 */
using System;
using System.Text;
using Support;

namespace nsoftware.IPWorks {

public class IpportSSLServerAuthenticationEventArgs : EventArgs {
	internal System.String Charset;
	internal byte[] _CertEncodedB;		
	public byte[] CertEncodedB { get { return _CertEncodedB; } }
	/// <summary>
	/// Decoded from CertEncodedB with Charset through TextCodec each time it is read.
	/// </summary>
	public System.String CertEncoded { get { return TextCodec.GetString(CertEncodedB, Charset); } }
	
	internal System.String _CertSubject;		
	public System.String CertSubject { get { return _CertSubject; } }
	
	internal System.String _CertIssuer;		
	public System.String CertIssuer { get { return _CertIssuer; } }
	
	internal System.String _Status;		
	public System.String Status { get { return _Status; } }
	
	internal bool _Accept;		
	
	/// <summary>
	/// The sole setter here; a handler's choice lands in internal _Accept for code in this assembly
	/// to read.
	/// </summary>
	public bool Accept { get { return _Accept; } set { _Accept = value; } }
}

}
