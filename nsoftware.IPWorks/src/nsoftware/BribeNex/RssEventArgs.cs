/*
 * Defines the exception type for Rss errors and the argument classes handed to Rss event handlers.
 * Each argument class keeps its values in internal fields, which only code inside this assembly
 * can set before raising the event. Handlers see those values through public get-only properties.
 * The redirect and server-authentication classes also expose a writable Accept flag, so a
 * handler's choice stays in the same instance where the raising code can read it afterwards.
 * Byte-array payloads are stored raw and turned into strings on each read, using the instance's
 * Charset field.
 */
using System;
using System.IO;
using System.ComponentModel;
using Support;
					
namespace nsoftware.BribeNex {
	/// <summary>The exception that is thrown when an BribeNex Rss error occurs.</summary>
	public class BribeNexRssException : BribeNexException {
		/// <summary>
		/// All four constructors pass straight to BribeNexException and add no state of their own.
		/// </summary>
		public BribeNexRssException() : base() { }

		public BribeNexRssException(string msg) : base(msg) { }

		public BribeNexRssException(string msg, Exception e) : base(msg, e) { }

		/// <summary>
		/// Internal, so only code in this assembly can build the exception from an
		/// Asn1Codec.MailException; the conversion is left to the base constructor.
		/// </summary>
		internal BribeNexRssException(Asn1Codec.MailException e) : base(e) { }
	}

	/*
	 * Rss Event Args...

	 */

	public class RssConnectedEventArgs : EventArgs {

		/// <summary>
		/// Charset has no public accessor. Every args class here except the async-completed one
		/// declares it, but only the two classes with byte payloads read it, to decode those bytes.
		/// </summary>
		internal string Charset;

		internal int _StatusCode;
		public int StatusCode { get { return _StatusCode; } }

		internal string _Description;
		public string Description { get { return _Description; } }

	  public RssConnectedEventArgs() { }
	}

	public class RssConnectionStatusEventArgs : EventArgs {

		internal string Charset;

		/// <summary>
		/// Only this and the connected and disconnected classes share the
		/// StatusCode-plus-Description shape; this one adds the ConnectionEvent string beside them.
		/// </summary>
		internal string _ConnectionEvent;
		public string ConnectionEvent { get { return _ConnectionEvent; } }

		internal int _StatusCode;
		public int StatusCode { get { return _StatusCode; } }

		internal string _Description;
		public string Description { get { return _Description; } }

	  public RssConnectionStatusEventArgs() { }
	}

	public class RssDisconnectedEventArgs : EventArgs {

		internal string Charset;

		internal int _StatusCode;
		public int StatusCode { get { return _StatusCode; } }

		internal string _Description;
		public string Description { get { return _Description; } }

	  public RssDisconnectedEventArgs() { }
	}

	public class RssEndTransferEventArgs : EventArgs {

		internal string Charset;

		/// <summary>
		/// Direction is passed through as a bare int; nothing in this class limits or checks its
		/// range.
		/// </summary>
		internal int _Direction;
		public int Direction { get { return _Direction; } }

	  public RssEndTransferEventArgs() { }
	}

	public class RssErrorEventArgs : EventArgs {

		internal string Charset;

		internal int _ErrorCode;
		public int ErrorCode { get { return _ErrorCode; } }

		internal string _Description;
		public string Description { get { return _Description; } }

	  public RssErrorEventArgs() { }
	}

	public class RssHeaderEventArgs : EventArgs {

		internal string Charset;

		internal string _Field;
		public string Field { get { return _Field; } }

		internal string _Value;
		public string Value { get { return _Value; } }

	  public RssHeaderEventArgs() { }
	}

	public class RssLogEventArgs : EventArgs {

		internal string Charset;

		internal int _LogLevel;
		public int LogLevel { get { return _LogLevel; } }

		internal string _Message;
		public string Message { get { return _Message; } }

		internal string _LogType;
		public string LogType { get { return _LogType; } }

	  public RssLogEventArgs() { }
	}

	public class RssOPMLHeaderEventArgs : EventArgs {

		internal string Charset;

		internal string _Field;
		public string Field { get { return _Field; } }

		internal string _Value;
		public string Value { get { return _Value; } }

	  public RssOPMLHeaderEventArgs() { }
	}

	public class RssOPMLOutlineEventArgs : EventArgs {

		internal string Charset;

		internal int _Level;
		public int Level { get { return _Level; } }

		internal string _Text;
		public string Text { get { return _Text; } }

		internal string _TypeName;
		public string TypeName { get { return _TypeName; } }

		internal string _Title;
		public string Title { get { return _Title; } }

		internal string _URL;
		public string URL { get { return _URL; } }

		internal string _XMLURL;
		public string XMLURL { get { return _XMLURL; } }

		internal string _HTMLURL;
		public string HTMLURL { get { return _HTMLURL; } }

		internal string _Created;
		public string Created { get { return _Created; } }

		internal string _Description;
		public string Description { get { return _Description; } }

		/// <summary>
		/// OtherAttrs is a single string, so any outline attributes beyond the named fields reach
		/// the handler in whatever packed form the raising code writes.
		/// </summary>
		internal string _OtherAttrs;
		public string OtherAttrs { get { return _OtherAttrs; } }

	  public RssOPMLOutlineEventArgs() { }
	}

	public class RssRedirectEventArgs : EventArgs {

		internal string Charset;

		internal string _Location;
		public string Location { get { return _Location; } }

		internal bool _Accept;
		/// <summary>
		/// Accept is writable, unlike the other properties. Because it writes the instance's own
		/// field, a value set by any handler is still there when control returns to whoever raised
		/// the event.
		/// </summary>
		public bool Accept { get { return _Accept; } set { _Accept = value; } }

	  public RssRedirectEventArgs() { }
	}

	public class RssSetCookieEventArgs : EventArgs {

		internal string Charset;

		internal string _Name;
		public string Name { get { return _Name; } }

		internal string _Value;
		public string Value { get { return _Value; } }

		internal string _Expires;
		public string Expires { get { return _Expires; } }

		internal string _Domain;
		public string Domain { get { return _Domain; } }

		internal string _Path;
		public string Path { get { return _Path; } }

		internal bool _Secure;
		public bool Secure { get { return _Secure; } }

	  public RssSetCookieEventArgs() { }
	}

	public class RssSSLServerAuthenticationEventArgs : EventArgs {

		internal string Charset;

		internal byte[] _CertEncodedB;
		/// <summary>
		/// Hands out the stored array itself rather than a copy, so a handler that changes its
		/// bytes also changes what CertEncoded decodes.
		/// </summary>
		public byte[] CertEncodedB { get { return _CertEncodedB; } }
		/// <summary>
		/// Decodes CertEncodedB through TextCodec.GetString with Charset on every get, with no
		/// caching. Charset must therefore be set before a handler reads this, and repeated reads
		/// repeat the decode.
		/// </summary>
		public string CertEncoded { get { return TextCodec.GetString(CertEncodedB, Charset); } }

		internal string _CertSubject;
		public string CertSubject { get { return _CertSubject; } }

		internal string _CertIssuer;
		public string CertIssuer { get { return _CertIssuer; } }

		internal string _Status;
		public string Status { get { return _Status; } }

		internal bool _Accept;
		/// <summary>
		/// Same pattern as the redirect Accept flag: the handler's answer is kept in this instance
		/// for the raising code to inspect after the handler returns.
		/// </summary>
		public bool Accept { get { return _Accept; } set { _Accept = value; } }

	  public RssSSLServerAuthenticationEventArgs() { }
	}

	public class RssSSLStatusEventArgs : EventArgs {

		internal string Charset;

		internal string _Message;
		public string Message { get { return _Message; } }

	  public RssSSLStatusEventArgs() { }
	}

	public class RssStartTransferEventArgs : EventArgs {

		internal string Charset;

		internal int _Direction;
		public int Direction { get { return _Direction; } }

	  public RssStartTransferEventArgs() { }
	}

	public class RssStatusEventArgs : EventArgs {

		internal string Charset;

		internal string _HTTPVersion;
		public string HTTPVersion { get { return _HTTPVersion; } }

		internal int _StatusCode;
		public int StatusCode { get { return _StatusCode; } }

		internal string _Description;
		public string Description { get { return _Description; } }

	  public RssStatusEventArgs() { }
	}

	public class RssTransferEventArgs : EventArgs {

		internal string Charset;

		internal int _Direction;
		public int Direction { get { return _Direction; } }

		/// <summary>
		/// BytesTransferred is a long while PercentDone is an int, so byte counts past the int
		/// range are held without truncation.
		/// </summary>
		internal long _BytesTransferred;
		public long BytesTransferred { get { return _BytesTransferred; } }

		internal int _PercentDone;
		public int PercentDone { get { return _PercentDone; } }

		internal byte[] _TextB;
		/// <summary>
		/// Returns the stored array itself, not a copy; edits to it show up in later reads of Text.
		/// </summary>
		public byte[] TextB { get { return _TextB; } }
		/// <summary>
		/// Decodes TextB with Charset on each get, as CertEncoded does, so the string form tracks
		/// whatever TextB and Charset hold at that moment.
		/// </summary>
		public string Text { get { return TextCodec.GetString(TextB, Charset); } }

	  public RssTransferEventArgs() { }
	}

	// Async Event Args...

	public class RssAsyncCompletedEventArgs : EventArgs {
		/// <summary>
		/// This class has no Charset field and no byte payload, since its two values are already an
		/// int and a string that need no decoding.
		/// </summary>
		internal int _ErrorCode;
		public int ErrorCode { get { return _ErrorCode; } }

		internal string _Description;
		public string Description { get { return _Description; } }

	  public RssAsyncCompletedEventArgs() { }
	}

}
