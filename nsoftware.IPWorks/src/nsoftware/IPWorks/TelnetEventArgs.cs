using System;
using System.ComponentModel;
using System.Security;
using System.Security.Cryptography;
using Asn1Codec;

namespace nsoftware.IPWorks {
#region DataTypes

#region EventArgs Classes

/// <summary>The Command event is fired when a Telnet command is received that is not a negotiation command (Do, Dont, Wont, or a suboption).</summary>
public class TelnetCommandEventArgs : EventArgs {
	/// <summary>
	/// Charset is used only where a byte property has a string form decoded through TextCodec.
	/// </summary>
	internal string Charset;
	internal int _CommandCode;

	/// <summary>The Telnet command code as received.</summary>
	public int CommandCode { get {return _CommandCode; } }
}

/// <summary>Fired when the control connects to the server.</summary>
public class TelnetConnectedEventArgs : EventArgs {
	internal string Charset;
	internal int _StatusCode;
	internal string _Description;

	/// <summary>The response code returned from the server.</summary>
	public int StatusCode { get {return _StatusCode; } }

	/// <summary>The response message returned from the server.</summary>
	public string Description { get {return _Description; } }
}

/// <summary>The ConnectionStatus event is fired when the status of the connection changes.</summary>
public class TelnetConnectionStatusEventArgs : EventArgs {
	internal string Charset;
	internal string _ConnectionEvent;
	internal int _StatusCode;
	internal string _Description;

	/// <summary>A description of the event.</summary>
	public string ConnectionEvent { get {return _ConnectionEvent; } }

	/// <summary>A value indicating the status of the connection.</summary>
	public int StatusCode { get {return _StatusCode; } }

	/// <summary>A textual description of StatusCode.</summary>
	public string Description { get {return _Description; } }
}

/// <summary>Fires when incoming Telnet data is available.</summary>
public class TelnetDataInEventArgs : EventArgs {
	internal string Charset;
	internal byte[] _TextB;

	/// <summary>The text input.</summary>
	/// <remarks>
	/// The data in this parameter is what the server has sent.
	/// </remarks>
	public byte[] TextB { get {return _TextB;} }
	/// <summary>
	/// Decodes TextB with Charset on each read; use TextB when the raw bytes matter, since decoding
	/// may not round-trip.
	/// </summary>
	public string Text { get { return Support.TextCodec.GetString(TextB, Charset); } }
}

/// <summary>Fired when a connection is closed.</summary>
public class TelnetDisconnectedEventArgs : EventArgs {
	internal string Charset;
	internal int _StatusCode;
	internal string _Description;

	/// <summary>A status code representing the result of the connection attempt.</summary>
	public int StatusCode { get {return _StatusCode; } }

	/// <summary>A text description of the event.</summary>
	public string Description { get {return _Description; } }
}

/// <summary>A "Do" request was received from the server.</summary>
public class TelnetDoEventArgs : EventArgs {
	internal string Charset;
	internal int _OptionCode;

	/// <summary>The Telnet option to perform.</summary>
	public int OptionCode { get {return _OptionCode; } }
}

/// <summary>A "Dont" request was received from the server.</summary>
public class TelnetDontEventArgs : EventArgs {
	internal string Charset;
	internal int _OptionCode;

	/// <summary>The Telnet option to not perform.</summary>
	public int OptionCode { get {return _OptionCode; } }
}

/// <summary>Information about errors during data delivery.</summary>
public class TelnetErrorEventArgs : EventArgs {
	internal string Charset;
	internal int _ErrorCode;
	internal string _Description;

	/// <summary>Error Code.</summary>
	public int ErrorCode { get {return _ErrorCode; } }

	/// <summary>Error Description.</summary>
	public string Description { get {return _Description; } }
}

/// <summary>Fires when the connection is ready to receive more data.</summary>
public class TelnetReadyToSendEventArgs : EventArgs {
	/// <summary>
	/// Holds no data beyond Charset; the event itself is the signal.
	/// </summary>
	internal string Charset;
}

/// <summary>Fires when connecting to the server.</summary>
public class TelnetSSLServerAuthenticationEventArgs : EventArgs {
	internal string Charset;
	internal byte[] _CertEncodedB;
	internal string _CertSubject;
	internal string _CertIssuer;
	internal string _Status;
	internal bool _Accept;

	public byte[] CertEncodedB { get {return _CertEncodedB;} }
	/// <summary>
	/// Decodes the certificate bytes with Charset; CertEncodedB keeps the raw form.
	/// </summary>
	public string CertEncoded { get { return Support.TextCodec.GetString(CertEncodedB, Charset); } }

	/// <summary>The subject of the certificate.</summary>
	public string CertSubject { get {return _CertSubject; } }

	/// <summary>The issuer of the certificate.</summary>
	public string CertIssuer { get {return _CertIssuer; } }

	/// <summary>The status of the secure connection. (A textual description.)</summary>
	public string Status { get {return _Status; } }

	/// <summary>Accepts or rejects the certificate.</summary>
	/// <remarks>
	/// This property determines if the server certificate should be accepted or rejected. A value of True indicates that the certificate is acceptable and a value of False indicates that it's not.
	/// A value of True has no effect if the server certificate is determined to be invalid.  A value of False causes the connection to be aborted with an "Unable to authenticate server" error.
	/// </remarks>
	public bool Accept { get {return _Accept; }set {_Accept = value;} }
}

/// <summary>Shows the progress of the secure connection.</summary>
public class TelnetSSLStatusEventArgs : EventArgs {
	internal string Charset;
	internal string _Message;

	/// <summary>The textual message the component is providing.</summary>
	public string Message { get {return _Message; } }
}

/// <summary>Used during the negotiation process to provide additional suboption information.</summary>
public class TelnetSubOptionEventArgs : EventArgs {
	internal string Charset;
	internal byte[] _SubOptionB;

	/// <summary>The suboption received.</summary>
	public byte[] SubOptionB { get {return _SubOptionB; } }
	/// <summary>
	/// Suboption bytes may include values that do not decode cleanly, so SubOptionB is the exact
	/// form.
	/// </summary>
	public string SubOption { get { return Support.TextCodec.GetString(SubOptionB, Charset); } }
}

#endregion // EventArgs Classes

#endregion // DataTypes
}
