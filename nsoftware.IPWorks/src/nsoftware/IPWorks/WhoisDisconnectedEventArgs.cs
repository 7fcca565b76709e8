using System;
using Asn1Codec;

namespace nsoftware.IPWorks {
	/// <summary>
	/// The arguments to the Disconnected event of Whois.
	/// </summary>
	public class WhoisDisconnectedEventArgs : EventArgs{
		/// <summary>
		/// Set by Whois before the Disconnected handlers run; internal only.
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
		/// Empty constructor; Whois assigns the fields right after creating it.
		/// </summary>
		public WhoisDisconnectedEventArgs() {}

	}
}
