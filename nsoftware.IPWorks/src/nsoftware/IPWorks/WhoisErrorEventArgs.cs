using System;
using Asn1Codec;

namespace nsoftware.IPWorks {
	/// <summary>
	/// The arguments to the Error event of Whois.
	/// </summary>
	public class WhoisErrorEventArgs : EventArgs{
		/// <summary>
		/// Left null when the args come from ReportEventError, which does not set it.
		/// </summary>
		internal string Charset;
		internal int _ErrorCode;
		/// <summary>
		///  The error code.  A positive value indicates a WHOIS protocol error code, otherwise it will indicate a socket error code.  See socket error codes on the Error Codes page for more information.  Set <code>ErrorCode</code> to 0 to ignore it.
		/// </summary>
		public int ErrorCode { get { return _ErrorCode; } }
		internal string _Description;
		/// <summary>
		/// Text description corresponding to the error code.
		/// </summary>
		public string Description { get { return _Description; } }
		public WhoisErrorEventArgs() {}

	}
}
