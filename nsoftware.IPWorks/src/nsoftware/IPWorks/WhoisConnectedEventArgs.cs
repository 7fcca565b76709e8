using System;
using Asn1Codec;

namespace nsoftware.IPWorks {
	/// <summary>
	/// The arguments to the Connected event of Whois.
	/// </summary>
	public class WhoisConnectedEventArgs : EventArgs{
		/// <summary>
		/// Filled in by Whois from the client before the handler runs; it is internal, so handlers
		/// cannot see it.
		/// </summary>
		internal string Charset;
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
		/// Fields are assigned by Whois after construction, so Description is null until then.
		/// </summary>
		public WhoisConnectedEventArgs() {}

	}
}
