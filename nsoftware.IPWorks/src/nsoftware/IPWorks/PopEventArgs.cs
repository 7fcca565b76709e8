namespace nsoftware.IPWorks {
using System;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.IO;

using Asn1Codec;
using Support;

/// <summary>
///   The exception thrown for Pop-specific exceptions.
/// </summary>
public class IPWorksPopException : IPWorksException {

	/// <summary>
	///   Creates a new IPWorksPopException.
	/// </summary>
	public IPWorksPopException() {}

	/// <summary>
	///   Creates a new IPWorksPopException.
	/// </summary>
	public IPWorksPopException(string msg) : base(msg) {}

	/// <summary>
	///   Creates a new IPWorksPopException.
	/// </summary>
	public IPWorksPopException(string msg, Exception e) : base(msg, e) {}

	/// <summary>
	/// Wraps a MailException from the inner client so that Pop callers see a Pop-specific exception
	/// type.
	/// </summary>
	internal IPWorksPopException(MailException e) : base(e) {}
}

/// <summary>
///   Fires an event containing the status of a connection event.
/// </summary>
public class PopConnectionStatusEventArgs : EventArgs {
	/// <summary>
	/// Charset defaults to null and is set by the code that raises the event. Every Pop event args
	/// class below keeps this field, even those with no text conversion.
	/// </summary>
	internal string Charset = null;

	internal string _ConnectionEvent;
	///<summary>
	///  Connection status.
	///</summary>
	public string ConnectionEvent {
		get { return _ConnectionEvent; }
	}

	internal int _StatusCode;
	///<summary>
	///  The status code received from the server.
	///</summary>
	public int StatusCode {
		get { return _StatusCode; }
	}

	internal string _Description;
	///<summary>
	///  A text description of the reason for the event.
	///</summary>
	public string Description {
		get { return _Description; }
	}

	/// <summary>
	///  Creates a new ConnectionStatusEventArgs.
	/// </summary>
	public PopConnectionStatusEventArgs() { }

};

/// <summary>
///   Signals that the sending or receiving of a message is complete.
/// </summary>
public class PopEndTransferEventArgs : EventArgs {
	internal string Charset = null;

	/// <summary>
	/// The direction is given as a number, and this class does not define the values; PITrail
	/// documents 0 as client to server and 1 as server to client.
	/// </summary>
	internal int _Direction;
	///<summary>
	///  Indicates whether the transfer was incoming or outgoing.
	///</summary>
	public int Direction {
		get { return _Direction; }
	}

	/// <summary>
	///  Creates a new EndTransferEventArgs.
	/// </summary>
	public PopEndTransferEventArgs() { }

};

/// <summary>
///   Information about errors during data delivery.
/// </summary>
public class PopErrorEventArgs : EventArgs {
	internal string Charset = null;

	internal int _ErrorCode;
	///<summary>
	///  Error code.
	///</summary>
	public int ErrorCode {
		get { return _ErrorCode; }
	}

	internal string _Description;
	///<summary>
	///  Error description.
	///</summary>
	public string Description {
		get { return _Description; }
	}

	/// <summary>
	///  Creates a new ErrorEventArgs.
	/// </summary>
	public PopErrorEventArgs() { }

};

/// <summary>
///   Fires for each message header.
/// </summary>
public class PopHeaderEventArgs : EventArgs {
	internal string Charset = null;

	internal string _Field;
	///<summary>
	///  The header name.
	///</summary>
	public string Field {
		get { return _Field; }
	}

	internal string _Value;
	///<summary>
	///  The header value.
	///</summary>
	public string Value {
		get { return _Value; }
	}

	/// <summary>
	///  Creates a new HeaderEventArgs.
	/// </summary>
	public PopHeaderEventArgs() { }

};

/// <summary>
///   Fires once for each message when messages are listed.
/// </summary>
public class PopMessageListEventArgs : EventArgs {
	internal string Charset = null;

	/// <summary>
	/// Both a message number and a UID are given. The number is the position in the current
	/// listing, while the UID is the value to keep if messages must be matched up across sessions.
	/// </summary>
	internal int _MessageNumber;
	///<summary>
	///  The message's number.
	///</summary>
	public int MessageNumber {
		get { return _MessageNumber; }
	}

	internal string _MessageUID;
	///<summary>
	///  The message's unique ID.
	///</summary>
	public string MessageUID {
		get { return _MessageUID; }
	}

	/// <summary>
	/// The size is an int, so it cannot hold values above int.MaxValue. Transfer progress uses a
	/// long byte count instead.
	/// </summary>
	internal int _MessageSize;
	///<summary>
	///  The message's size.
	///</summary>
	public int MessageSize {
		get { return _MessageSize; }
	}

	/// <summary>
	///  Creates a new MessageListEventArgs.
	/// </summary>
	public PopMessageListEventArgs() { }

};

/// <summary>
///   Fires when a new line is received on the control channel.
/// </summary>
public class PopPITrailEventArgs : EventArgs {
	internal string Charset = null;

	internal int _Direction;
	///<summary>
	///  0 (client to server) or 1 (server to client).
	///</summary>
	public int Direction {
		get { return _Direction; }
	}

	internal string _Message;
	///<summary>
	///  The trailed message.
	///</summary>
	public string Message {
		get { return _Message; }
	}

	/// <summary>
	///  Creates a new PITrailEventArgs.
	/// </summary>
	public PopPITrailEventArgs() { }

};

/// <summary>
///   Fired when the credentials presented by the server need to be validated.
/// </summary>
public class PopSSLServerAuthenticationEventArgs : EventArgs {
	internal string Charset = null;

	/// <summary>
	/// The raw certificate bytes are the value that is stored. CertEncoded below is converted from
	/// these bytes on every read and is not cached.
	/// </summary>
	internal byte[] _CertEncodedB;
	///<summary>
	///  The entire certificate in binary form.
	///</summary>
	public byte[] CertEncodedB {
		get { return _CertEncodedB; }
	}
	///<summary>
	///  The entire certificate in binary form.
	///</summary>
	public string CertEncoded {
		// The conversion uses the Charset set when the event was raised; with a null Charset the
		// result depends on the TextCodec default.
		get { return TextCodec.GetString(CertEncodedB, Charset); }
	}

	internal string _CertSubject;
	///<summary>
	///  The subject of the certificate presented by the server.
	///</summary>
	public string CertSubject {
		get { return _CertSubject; }
	}

	internal string _CertIssuer;
	///<summary>
	///  The issuer of the certificate presented by the server.
	///</summary>
	public string CertIssuer {
		get { return _CertIssuer; }
	}

	internal string _Status;
	///<summary>
	///  The status message concerning the certificate.
	///</summary>
	public string Status {
		get { return _Status; }
	}

	/// <summary>
	/// This is the only writable member of these event args. The handler sets it, and the code that
	/// raised the event reads it back after the handler returns, so the value is not final until
	/// every handler has run.
	/// </summary>
	internal bool _Accept;
	///<summary>
	///  Whether the certificate is accepted or not.
	///</summary>
	///<remarks>
	///  Set this parameter to <b>true</b> to accept the certificate.
	///</remarks>
	public bool Accept {
    	get{
    		return _Accept;
    	}
      	set{
    		_Accept = value;
    	}
    }

	/// <summary>
	///  Creates a new SSLServerAuthenticationEventArgs.
	/// </summary>
	public PopSSLServerAuthenticationEventArgs() { }

};

/// <summary>
///   Shows the progress of the secure connection.
/// </summary>
public class PopSSLStatusEventArgs : EventArgs {
	internal string Charset = null;

	internal string _Message;
	///<summary>
	///  The status message text.
	///</summary>
	public string Message {
		get { return _Message; }
	}

	/// <summary>
	///  Creates a new SSLStatusEventArgs.
	/// </summary>
	public PopSSLStatusEventArgs() { }

};

/// <summary>
///   Signals that the sending or receiving of a message is starting.
/// </summary>
public class PopStartTransferEventArgs : EventArgs {
	internal string Charset = null;

	internal int _Direction;
	///<summary>
	///  Indicates whether the transfer is incoming or outgoing.
	///</summary>
	public int Direction {
		get { return _Direction; }
	}

	/// <summary>
	///  Creates a new StartTransferEventArgs.
	/// </summary>
	public PopStartTransferEventArgs() { }

};

/// <summary>
///   Fires once for every buffer of the resource data.
/// </summary>
public class PopTransferEventArgs : EventArgs {
	internal string Charset = null;

	internal int _Direction;
	///<summary>
	///  Indicates whether the current data is incoming or outgoing.
	///</summary>
	public int Direction {
		get { return _Direction; }
	}

	/// <summary>
	/// The byte count is a long, so large transfers do not overflow it, while PercentDone is a
	/// whole-number percentage.
	/// </summary>
	internal long _BytesTransferred;
	///<summary>
	///  The number of bytes that have been transferred by the component so far.
	///</summary>
	public long BytesTransferred {
		get { return _BytesTransferred; }
	}

	internal int _PercentDone;
	///<summary>
	///  The percent of bytes that have been transferred by the component so far.
	///</summary>
	public int PercentDone {
		get { return _PercentDone; }
	}

	/// <summary>
	/// Holds only the current buffer, not the whole message; a handler that needs the full message
	/// has to collect the buffers itself.
	/// </summary>
	internal byte[] _TextB;
	///<summary>
	///  The bytes that were read or written.
	///</summary>
	public byte[] TextB {
		get { return _TextB; }
	}
	///<summary>
	///  The bytes that were read or written, as text.
	///</summary>
	public string Text {
		// The text is decoded from TextB with the event charset on every read; if a buffer splits
		// a multi-byte character, decoding that buffer alone can garble it.
		get { return TextCodec.GetString(TextB, Charset); }
	}

	/// <summary>
	/// Only meaningful when the transfer is by line; it marks the last line of a multi-line entry.
	/// </summary>
	internal bool _EOL;
	///<summary>
	///  When transferring by line, indicates whether this is the last line of a multi-line entry.
	///</summary>
	public bool EOL {
		get { return _EOL; }
	}

	/// <summary>
	///  Creates a new TransferEventArgs.
	/// </summary>
	public PopTransferEventArgs() { }

};

/// <summary>
///   Information about the results of an asynchronous operation.
/// </summary>
public class PopAsyncCompletedEventArgs : EventArgs {

	/// <summary>
	/// There is no Charset field here, unlike the other Pop event args, because this class carries
	/// only an error code and a description. An error code of 0 with a null description means the
	/// operation succeeded.
	/// </summary>
	internal int _ErrorCode;
	///<summary>
	///  Error code.
	///</summary>
	public int ErrorCode {
		get { return _ErrorCode; }
	}

	internal string _Description;
	///<summary>
	///  Error description.  Use this to get more information about the error.
	///</summary>
	public string Description {
		get { return _Description; }
	}

	/// <summary>
	///  Creates a new AsyncCompletedEventArgs.
	/// </summary>
	public PopAsyncCompletedEventArgs() { }

};
}
