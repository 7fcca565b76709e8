using System;
using Asn1Codec;
using Support;

namespace nsoftware.IPWorks {
	public class IPWorksWebsocketException: IPWorksException {
		public IPWorksWebsocketException() : base() { }

		public IPWorksWebsocketException(string msg) : base(msg) { }

		public IPWorksWebsocketException(string msg, Exception e) : base(msg, e) { }

		/// <summary>
		/// Internal so only the component wraps its own codec exceptions; callers build the
		/// exception from a message or an inner exception.
		/// </summary>
		internal IPWorksWebsocketException(Asn1Codec.MailException e) : base(e) { }

	}

	// EventArgs classes for events.

	public class WebsocketConnectedEventArgs : EventArgs {
		
		/// <summary>
		/// Charset is set by the component, not the caller; in the classes that decode bytes it
		/// selects how TextCodec turns them into strings, and elsewhere nothing here reads it.
		/// </summary>
		internal string Charset;
		internal int _StatusCode;
		internal string _Description;

		/// <summary>The three-digit numeric code returned by the server.</summary>
		public int StatusCode { get { return _StatusCode; } }
		/// <summary>The status message accompanying the StatusCode.</summary>
		public string Description { get { return _Description; } }

		/// <summary>Creates a new WebsocketConnectedEventArgs.</summary>
		public WebsocketConnectedEventArgs() {
		}
		
	}
	
	/// <summary>
	/// Reports connection progress; StatusCode stays 0 when the step did not succeed, so check it
	/// before trusting Description.
	/// </summary>
	public class WebsocketConnectionStatusEventArgs : EventArgs {
		
		internal string Charset;
		internal string _ConnectionEvent;
		internal int _StatusCode;
		internal string _Description;

		/// <summary>The connection event being reported.</summary>
		public string ConnectionEvent { get { return _ConnectionEvent; } }
		/// <summary>The three-digit numeric code returned by the server (0 if not successful).</summary>
		public int StatusCode { get { return _StatusCode; } }
		/// <summary>The status message accompanying the StatusCode.</summary>
		public string Description { get { return _Description; } }

		/// <summary>Creates a new WebsocketConnectionStatusEventArgs.</summary>
		public WebsocketConnectionStatusEventArgs() {
		}
		
	}
	
	public class WebsocketDataInEventArgs : EventArgs {
		
		internal string Charset;
		internal int _DataFormat;
		internal byte[] _TextB;
		internal bool _EOM;

		/// <summary>Indicates the type of incoming data, either text (0) or binary (1).</summary>
		public int DataFormat { get { return _DataFormat; } }
		/// <summary>The entire message text received from the server.</summary>
		public byte[] TextB { get { return _TextB; } }
		/// <summary>
		/// Decoded from TextB with Charset on every read, so each access builds a new string; if
		/// TextB holds part of a multi-byte character, the decoded text of that fragment may differ
		/// from decoding the whole message at once.
		/// </summary>
		public string Text { get { return TextCodec.GetString(TextB, Charset); } }
		/// <summary>
		/// True when this DataIn call finishes a message; TextB then holds the last fragment, so a
		/// message split across several events must be joined until EOM is set.
		/// </summary>
		public bool EOM { get { return _EOM; } }

		/// <summary>Creates a new WebsocketDataInEventArgs.</summary>
		public WebsocketDataInEventArgs() {
		}
		
	}
	
	public class WebsocketDisconnectedEventArgs : EventArgs {
		
		internal string Charset;
		internal int _StatusCode;
		internal string _Description;

		/// <summary>The three-digit numeric code returned by the server (0 if not successful).</summary>
		public int StatusCode { get { return _StatusCode; } }
		/// <summary>The status message accompanying the StatusCode.</summary>
		public string Description { get { return _Description; } }

		/// <summary>Creates a new WebsocketDisconnectedEventArgs.</summary>
		public WebsocketDisconnectedEventArgs() {
		}
		
	}
	
	public class WebsocketErrorEventArgs : EventArgs {
		
		internal string Charset;
		internal int _ErrorCode;
		internal string _Description;

		/// <summary>The code associated with the error.</summary>
		public int ErrorCode { get { return _ErrorCode; } }
		/// <summary>The text describing the error.</summary>
		public string Description { get { return _Description; } }

		/// <summary>Creates a new WebsocketErrorEventArgs.</summary>
		public WebsocketErrorEventArgs() {
		}
		
	}
	
	public class WebsocketHeaderEventArgs : EventArgs {
		
		internal string Charset;
		internal string _Field;
		internal string _Value;

		public string Field { get { return _Field; } }
		public string Value { get { return _Value; } }

		/// <summary>Creates a new WebsocketHeaderEventArgs.</summary>
		public WebsocketHeaderEventArgs() {
		}
		
	}
	
	public class WebsocketLogEventArgs : EventArgs {
		
		internal string Charset;
		internal int _LogLevel;
		internal string _Message;
		internal string _LogType;

		/// <summary>The Log Level (0 - 3) specified in DebugLevel.</summary>
		public int LogLevel { get { return _LogLevel; } }
		/// <summary>A log message.</summary>
		public string Message { get { return _Message; } }
		/// <summary>The type of message for each log entry.</summary>
		public string LogType { get { return _LogType; } }

		/// <summary>Creates a new WebsocketLogEventArgs.</summary>
		public WebsocketLogEventArgs() {
		}
		
	}
	
	/// <summary>
	/// Carries no data besides Charset; the event itself is the signal that more data may be sent.
	/// </summary>
	public class WebsocketReadyToSendEventArgs : EventArgs {
		
		internal string Charset;
		

		/// <summary>Creates a new WebsocketReadyToSendEventArgs.</summary>
		public WebsocketReadyToSendEventArgs() {
		}
		
	}
	
	public class WebsocketRedirectEventArgs : EventArgs {
		
		internal string Charset;
		internal string _Location;
		/// <summary>
		/// Backing field for Accept, the one member the handler may write; its value after the
		/// handler returns decides whether the redirect is followed.
		/// </summary>
		internal bool _Accept;

		/// <summary>The location it is redirecting to.</summary>
		public string Location { get { return _Location; } }
		/// <summary>A boolean flag set if you accepting the redirect.</summary>
		public bool Accept { get { return _Accept; } set { _Accept = value; } }

		/// <summary>Creates a new WebsocketRedirectEventArgs.</summary>
		public WebsocketRedirectEventArgs() {
		}
		
	}
	
	/// <summary>
	/// Fields hold the cookie attributes as given; Expires is a string and is not parsed here.
	/// </summary>
	public class WebsocketSetCookieEventArgs : EventArgs {
		
		internal string Charset;
		internal string _Name;
		internal string _Value;
		internal string _Expires;
		internal string _Domain;
		internal string _Path;
		internal bool _Secure;

		public string Name { get { return _Name; } }
		public string Value { get { return _Value; } }
		public string Expires { get { return _Expires; } }
		public string Domain { get { return _Domain; } }
		public string Path { get { return _Path; } }
		public bool Secure { get { return _Secure; } }

		/// <summary>Creates a new WebsocketSetCookieEventArgs.</summary>
		public WebsocketSetCookieEventArgs() {
		}
		
	}
	
	/// <summary>
	/// Raised for the server certificate check; Status describes the result, and the handler sets
	/// Accept to take the certificate anyway or refuse it.
	/// </summary>
	public class WebsocketSSLServerAuthenticationEventArgs : EventArgs {
		
		internal string Charset;
		internal byte[] _CertEncodedB;
		internal string _CertSubject;
		internal string _CertIssuer;
		internal string _Status;
		internal bool _Accept;

		public byte[] CertEncodedB { get { return _CertEncodedB; } }
		/// <summary>
		/// Decodes the certificate bytes with Charset on every read; CertEncodedB keeps the exact
		/// bytes and is the one to use when the raw encoding matters.
		/// </summary>
		public string CertEncoded { get { return TextCodec.GetString(CertEncodedB, Charset); } }
		public string CertSubject { get { return _CertSubject; } }
		public string CertIssuer { get { return _CertIssuer; } }
		public string Status { get { return _Status; } }
		/// <summary>
		/// The only settable member besides the redirect flag: the value left here when the handler
		/// returns is what the component reads back to accept or refuse the server certificate.
		/// </summary>
		public bool Accept { get { return _Accept; } set { _Accept = value; } }

		/// <summary>Creates a new WebsocketSSLServerAuthenticationEventArgs.</summary>
		public WebsocketSSLServerAuthenticationEventArgs() {
		}
		
	}
	
	public class WebsocketSSLStatusEventArgs : EventArgs {
		
		internal string Charset;
		internal string _Message;

		public string Message { get { return _Message; } }

		/// <summary>Creates a new WebsocketSSLStatusEventArgs.</summary>
		public WebsocketSSLStatusEventArgs() {
		}
		
	}
	
	/// <summary>
	/// Reports the outcome of an asynchronous call; unlike the other event classes it has no
	/// Charset, as it decodes nothing.
	/// </summary>
	public class WebsocketAsyncCompletedEventArgs : EventArgs {
		internal int _ErrorCode;
		internal string _Description;

		/// <summary>The code associated with the result.</summary>
		public int ErrorCode { get { return _ErrorCode; } }
		/// <summary>The text describing the result.</summary>
		public string Description { get { return _Description; } }

		/// <summary>Creates a new WebsocketAsyncCompletedEventArgs.</summary>
		public WebsocketAsyncCompletedEventArgs() { }
	}
	
}
