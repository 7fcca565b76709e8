using System;
using Asn1Codec;

namespace nsoftware.IPWorks {
	/// <summary>
	/// The arguments to the QueryCompleted event of Whois.
	/// </summary>
	public class WhoisAsyncCompletedEventArgs : EventArgs{
		/// <summary>
		/// Stays 0 when the async lookup ends without a MailException.
		/// </summary>
		internal int _ErrorCode;
		/// <summary>
		/// Completion status of the most recent call. A zero completion status means that the call completed successfully.
		/// </summary>
		public int ErrorCode { get { return _ErrorCode; } }
		/// <summary>
		/// Null on success, because QueryAsync sets it only when an exception was captured.
		/// </summary>
		internal string _Description;
		/// <summary>
		/// Text description corresponding to the ErrorCode value.
		/// </summary>
		public string Description { get { return _Description; } }
		public WhoisAsyncCompletedEventArgs() {}
	}
}
