using System;
using Asn1Codec;

namespace nsoftware.IPWorks {
	/// <summary>
	/// The arguments to the ConnectionStatus event of Whois.
	/// </summary>
	public class WhoisConnectionStatusEventArgs : EventArgs{
		/// <summary>
		/// Set from the client's charset by Whois; it is not exposed to handlers.
		/// </summary>
		internal string Charset;
		internal string _ConnectionEvent;
		/// <summary>
		///  The type of connection event that occurred.  Possible values are "BeforeHandshake", "SSLConnect", "AfterHandshake".
		/// </summary>
		public string ConnectionEvent { get { return _ConnectionEvent; } }
		internal int _StatusCode;
		/// <summary>
		///  The status code of the connection event.
		/// </summary>
		public int StatusCode { get { return _StatusCode; } }
		internal string _Description;
		/// <summary>
		/// Text description of the status code.
		/// </summary>
		public string Description { get { return _Description; } }
		/// <summary>
		/// All fields start at default values; Whois fills them in before raising the event.
		/// </summary>
		public WhoisConnectionStatusEventArgs() {}

	}
}
