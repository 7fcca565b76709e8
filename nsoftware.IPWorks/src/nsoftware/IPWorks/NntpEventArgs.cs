/*
 * Declares the exception type and the event-argument classes used by the NNTP component. Each args
 * class stores its values in internal fields that code inside the assembly fills, and exposes them
 * through read-only properties. NntpSSLServerAuthenticationEventArgs.Accept is the one property a
 * handler can write, so its value can reach the code that raised the event. Classes with a byte
 * payload also offer a string view decoded with the internal Charset field.
 */
using System;
using Asn1Codec;
using Support;
namespace nsoftware.IPWorks {

	/// <summary>
	/// The internal constructor wraps the engine's MailException, so public callers only construct
	/// it from a message or an inner exception.
	/// </summary>
	public class IPWorksNntpException : IPWorksException {
		public IPWorksNntpException() {}
		public IPWorksNntpException(string msg) : base(msg) {}
		public IPWorksNntpException(string msg, Exception e) : base(msg, e) {}
		internal IPWorksNntpException(MailException e) : base(e) {}
	}

	#region Event Handler Arg Classes
	public class NntpConnectionStatusEventArgs : EventArgs {
		internal string Charset;
		internal string _ConnectionEvent;
		internal int _StatusCode;
		internal string _Description;
		public string ConnectionEvent { get { return _ConnectionEvent; } }
		public int StatusCode { get { return _StatusCode; } }
		public string Description { get { return _Description; } }
		public NntpConnectionStatusEventArgs() {}
	}

	public class NntpEndTransferEventArgs : EventArgs {
		internal string Charset;
		internal int _Direction;
		public int Direction { get { return _Direction; } }
		public NntpEndTransferEventArgs() {}
	}

	public class NntpErrorEventArgs : EventArgs {
		internal string Charset;
		internal int _ErrorCode;
		internal string _Description;
		public int ErrorCode { get { return _ErrorCode; } }
		public string Description { get { return _Description; } }
		public NntpErrorEventArgs() {}
	}

	public class NntpGroupListEventArgs : EventArgs {
		internal string Charset;
		internal string _Group;
		/// <summary>
		/// Article numbers are longs, matching ArticleNumber in the overview and search args.
		/// </summary>
		internal long _FirstArticle;
		internal long _LastArticle;
		internal bool _CanPost;
		public string Group { get { return _Group; } }
		public long FirstArticle { get { return _FirstArticle; } }
		public long LastArticle { get { return _LastArticle; } }
		public bool CanPost { get { return _CanPost; } }
		public NntpGroupListEventArgs() {}
	}

	public class NntpGroupOverviewEventArgs : EventArgs {
		internal string Charset;
		internal long _ArticleNumber;
		internal string _Subject;
		internal string _From;
		internal string _ArticleDate;
		internal string _MessageId;
		internal string _References;
		internal long _ArticleSize;
		internal long _ArticleLines;
		internal string _OtherHeaders;
		public long ArticleNumber { get { return _ArticleNumber; } }
		public string Subject { get { return _Subject; } }
		public string From { get { return _From; } }
		public string ArticleDate { get { return _ArticleDate; } }
		public string MessageId { get { return _MessageId; } }
		public string References { get { return _References; } }
		public long ArticleSize { get { return _ArticleSize; } }
		public long ArticleLines { get { return _ArticleLines; } }
		public string OtherHeaders { get { return _OtherHeaders; } }
		public NntpGroupOverviewEventArgs() {}
	}

	public class NntpGroupSearchEventArgs : EventArgs {
		internal string Charset;
		internal long _ArticleNumber;
		internal string _Header;
		public long ArticleNumber { get { return _ArticleNumber; } }
		public string Header { get { return _Header; } }
		public NntpGroupSearchEventArgs() {}
	}

	public class NntpHeaderEventArgs : EventArgs {
		internal string Charset;
		internal string _Field;
		internal string _Value;
		public string Field { get { return _Field; } }
		public string Value { get { return _Value; } }
		public NntpHeaderEventArgs() {}
	}

	public class NntpPITrailEventArgs : EventArgs {
		internal string Charset;
		internal int _Direction;
		internal string _Message;
		public int Direction { get { return _Direction; } }
		public string Message { get { return _Message; } }
		public NntpPITrailEventArgs() {}
	}

	public class NntpSSLServerAuthenticationEventArgs : EventArgs {
		internal string Charset;
		internal byte[] _CertEncodedB;
		internal string _CertSubject;
		internal string _CertIssuer;
		internal string _Status;
		internal bool _Accept;
		public byte[] CertEncodedB { get { return _CertEncodedB; } }
		/// <summary>
		/// Decodes CertEncodedB with Charset on every read; nothing is cached, so the result
		/// follows the current Charset.
		/// </summary>
		public string CertEncoded { get { return TextCodec.GetString(CertEncodedB, Charset); } }
		public string CertSubject { get { return _CertSubject; } }
		public string CertIssuer { get { return _CertIssuer; } }
		public string Status { get { return _Status; } }
		/// <summary>
		/// The only settable member in this file; it starts false unless the raising code sets
		/// _Accept first.
		/// </summary>
		public bool Accept { get { return _Accept; } set { _Accept = value; } }
		public NntpSSLServerAuthenticationEventArgs() {}
	}

	public class NntpSSLStatusEventArgs : EventArgs {
		internal string Charset;
		internal string _Message;
		public string Message { get { return _Message; } }
		public NntpSSLStatusEventArgs() {}
	}

	public class NntpStartTransferEventArgs : EventArgs {
		internal string Charset;
		internal int _Direction;
		public int Direction { get { return _Direction; } }
		public NntpStartTransferEventArgs() {}
	}

	public class NntpTransferEventArgs : EventArgs {
		internal string Charset;
		internal int _Direction;
		internal long _BytesTransferred;
		internal int _PercentDone;
		/// <summary>
		/// TextB holds the raw bytes; Text below decodes them with Charset on each access.
		/// </summary>
		internal byte[] _TextB;
		internal bool _EOL;
		public int Direction { get { return _Direction; } }
		public long BytesTransferred { get { return _BytesTransferred; } }
		public int PercentDone { get { return _PercentDone; } }
		public byte[] TextB { get { return _TextB; } }
		public string Text { get { return TextCodec.GetString(TextB, Charset); } }
		public bool EOL { get { return _EOL; } }
		public NntpTransferEventArgs() {}
	}

	/// <summary>
	/// Unlike the other args classes it has no Charset. If no error is recorded, ErrorCode stays 0
	/// and Description stays null.
	/// </summary>
	public class NntpAsyncCompletedEventArgs : EventArgs {
		internal int _ErrorCode;
		internal string _Description;
		public int ErrorCode { get { return _ErrorCode; } }
		public string Description { get { return _Description; } }
		public NntpAsyncCompletedEventArgs() {}
	}

	#endregion

}
