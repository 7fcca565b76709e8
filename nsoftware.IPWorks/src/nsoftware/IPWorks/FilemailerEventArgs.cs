/*
 * Defines the exception type and EventArgs classes used by the file-mailer component to report
 * connection state, transfer progress, protocol trail lines, secure-connection checks and async
 * completion. Each class keeps internal fields that the firing code fills and exposes them through
 * read-only properties, apart from the writable SSL Accept flag.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using Asn1Codec;
using Support;

#pragma warning disable 1591

namespace nsoftware.IPWorks {
	/// <summary>
	/// Wraps MailException from the client layer via the internal constructor, matching the DNS
	/// component's pattern.
	/// </summary>
	public class IPWorksFilemailerException : IPWorksException {
		public IPWorksFilemailerException() : base() { }
		public IPWorksFilemailerException(string msg) : base(msg) { }
		public IPWorksFilemailerException(string msg, Exception e) : base(msg, e) {}
		internal IPWorksFilemailerException(MailException e) : base(e) { }
	}

	public class FilemailerConnectionStatusEventArgs : EventArgs{
		internal string Charset;
		internal string _ConnectionEvent;
		public string ConnectionEvent { get { return _ConnectionEvent; } }
		internal int _StatusCode;
		public int StatusCode { get { return _StatusCode; } }
		internal string _Description;
		public string Description { get { return _Description; } }
	}

	public class FilemailerEndTransferEventArgs : EventArgs{
		internal string Charset;
		internal int _Direction;
		public int Direction { get { return _Direction; } }
	}

	public class FilemailerErrorEventArgs : EventArgs{
		internal string Charset;
		internal int _ErrorCode;
		public int ErrorCode { get { return _ErrorCode; } }
		internal string _Description;
		public string Description { get { return _Description; } }
	}

	public class FilemailerPITrailEventArgs : EventArgs{
		internal string Charset;
		internal int _Direction;
		public int Direction { get { return _Direction; } }
		internal string _Message;
		public string Message { get { return _Message; } }
	}

	public class FilemailerSSLServerAuthenticationEventArgs : EventArgs{
		internal string Charset;
		internal byte[] _CertEncodedB;
		public byte[] CertEncodedB { get { return _CertEncodedB; } }
		/// <summary>
		/// Computed on each read as Base64 of CertEncodedB using Charset.
		/// </summary>
		public string CertEncoded { get { return TextCodec.Base64Encode(CertEncodedB, Charset); } }
		internal string _CertSubject;
		public string CertSubject { get { return _CertSubject; } }
		internal string _CertIssuer;
		public string CertIssuer { get { return _CertIssuer; } }
		internal string _Status;
		public string Status { get { return _Status; } }
		internal bool _Accept;
		/// <summary>
		/// Writable so a handler can set whether the server certificate is accepted.
		/// </summary>
		public bool Accept {
			get { return _Accept; }
			set{ _Accept = value; }
		}
	}

	public class FilemailerSSLStatusEventArgs : EventArgs{
		internal string Charset;
		internal string _Message;
		public string Message { get { return _Message; } }
	}

	public class FilemailerStartTransferEventArgs : EventArgs{
		internal string Charset;
		internal int _Direction;
		public int Direction { get { return _Direction; } }
	}

	public class FilemailerTransferEventArgs : EventArgs{
		internal string Charset;
		internal int _Direction;
		public int Direction { get { return _Direction; } }
		/// <summary>
		/// Held as long so byte counts beyond int range are kept.
		/// </summary>
		internal long _BytesTransferred;
		public long BytesTransferred { get { return _BytesTransferred; } }
		internal int _PercentDone;
		public int PercentDone { get { return _PercentDone; } }
  }

  /// <summary>
  /// Carries an error only when the async call failed; otherwise ErrorCode is 0 and Description is
  /// null.
  /// </summary>
  public class FilemailerAsyncCompletedEventArgs : EventArgs {
    internal int _ErrorCode;
    public int ErrorCode { get { return _ErrorCode; } }
    internal string _Description;
    public string Description { get { return _Description; } }
  }
}
