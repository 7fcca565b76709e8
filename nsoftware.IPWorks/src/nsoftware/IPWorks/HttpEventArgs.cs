using System;
using System.Runtime.InteropServices;
using System.ComponentModel;

using nsoftware.IPWorks;
using Support;

namespace nsoftware.IPWorks {
  /// <include file='..\..\include\ipworksx\ipworksx.xml' path='//include[@name="HttpConnectedEventArgs"]/doc/event/*' />
  public class HttpConnectedEventArgs : System.EventArgs {
		/// <summary>
		/// Charset is never read in this class. In the classes that expose text from bytes it picks
		/// the decoding used by TextCodec.Decode.
		/// </summary>
		internal string Charset;

		internal int _StatusCode;
    /// <summary> Retrieves the status code and message the server sent back after the request was processed. </summary>
    public int StatusCode { get { return _StatusCode; } }

		internal string _Description;
    /// <summary> Contains the description that accompanied the <b>StatusCode</b>. </summary>
    public string Description { get { return _Description; } }

  /// <summary>
  /// Internal fields are filled after construction, so every public getter returns the default (0
  /// or null) until then.
  /// </summary>
  public HttpConnectedEventArgs() {}
}


  /// <include file='..\..\include\ipworksx\ipworksx.xml' path='//include[@name="HttpConnectionStatusEventArgs"]/doc/event/*' />
  public class HttpConnectionStatusEventArgs : System.EventArgs {
		internal string Charset;

		internal string _ConnectionEvent;
    /// <summary> Possible <b>Event</b> values are "CloseOK", "Connect", "ConnectOK", "Redirect", and "StartSend". </summary>
    public string ConnectionEvent { get { return _ConnectionEvent; } }

		internal int _StatusCode;
    /// <summary> The server's HTTP status code, including an optional descriptive message. </summary>
    public int StatusCode { get { return _StatusCode; } }

		internal string _Description;
    /// <summary> Contains the descriptive message accompanying the <b>StatusCode</b>. </summary>
    public string Description { get { return _Description; } }

  public HttpConnectionStatusEventArgs() {}
}


  /// <include file='..\..\include\ipworksx\ipworksx.xml' path='//include[@name="HttpDisconnectedEventArgs"]/doc/event/*' />
  public class HttpDisconnectedEventArgs : System.EventArgs {
		internal string Charset;

		internal int _StatusCode;
    /// <summary> The server's status code. </summary>
    public int StatusCode { get { return _StatusCode; } }

		internal string _Description;
    /// <summary> The text accompanying the server's status code. </summary>
    public string Description { get { return _Description; } }

  public HttpDisconnectedEventArgs() {}
}


  /// <include file='..\..\include\ipworksx\ipworksx.xml' path='//include[@name="HttpEndTransferEventArgs"]/doc/event/*' />
  public class HttpEndTransferEventArgs : System.EventArgs {
		internal string Charset;

		/// <summary>
		/// Holds 0 for the request (upload) and 1 for the response (download). No other value is
		/// checked here.
		/// </summary>
		internal int _Direction;
    /// <summary> 0 = Request (upload); 1 = Response (download). </summary>
    public int Direction { get { return _Direction; } }

  public HttpEndTransferEventArgs() {}
}


  /// <include file='..\..\include\ipworksx\ipworksx.xml' path='//include[@name="HttpErrorEventArgs"]/doc/event/*' />
  public class HttpErrorEventArgs : System.EventArgs {
		internal string Charset;

		internal int _ErrorCode;
    /// <summary> An error code. </summary>
    public int ErrorCode { get { return _ErrorCode; } }

		internal string _Description;
    /// <summary> A textual description of the error. </summary>
    public string Description { get { return _Description; } }

  public HttpErrorEventArgs() {}
}


  /// <include file='..\..\include\ipworksx\ipworksx.xml' path='//include[@name="HttpHeaderEventArgs"]/doc/event/*' />
  public class HttpHeaderEventArgs : System.EventArgs {
		internal string Charset;

		internal string _Field;
    /// <summary> The name of the header. </summary>
    public string Field { get { return _Field; } }

		internal string _Value;
    /// <summary> The consumed header's contents. </summary>
    public string Value { get { return _Value; } }

  public HttpHeaderEventArgs() {}
}


  /// <include file='..\..\include\ipworksx\ipworksx.xml' path='//include[@name="HttpLogEventArgs"]/doc/event/*' />
  public class HttpLogEventArgs : System.EventArgs {
		internal string Charset;

		internal int _LogLevel;
    /// <summary> A log level indicating the importance of the information being logged. Possible values are 0-None, 1-Info, 2-Verbose, 3-Debug (default). </summary>
    public int LogLevel { get { return _LogLevel; } }

		internal string _Message;
    /// <summary> A log entry terminated by a newline. </summary>
    public string Message { get { return _Message; } }

		internal string _LogType;
    /// <summary> A string indicating the source of the log message. Possible values are "Client", "SecureClient", and "SecureBase" (for the external crypto library). When using the HTTPS protocol, both "SecureClient" and "SecureBase" will be used. On the other hand, when using the HTTP protocol only "Client" will be used. In HTTPS, the "SecureBase" log type will provide additional details beyond that of "SecureClient".. </summary>
    public string LogType { get { return _LogType; } }

  public HttpLogEventArgs() {}
}


  /// <include file='..\..\include\ipworksx\ipworksx.xml' path='//include[@name="HttpRedirectEventArgs"]/doc/event/*' />
  public class HttpRedirectEventArgs : System.EventArgs {
		internal string Charset;

		internal string _Location;
    /// <summary> The location (new URL) to which to redirect. </summary>
    public string Location { get { return _Location; } }

		/// <summary>
		/// The only writable member besides the certificate Accept. The component reads it back
		/// after the handler returns, so a handler sets it and does not just observe it.
		/// </summary>
		internal bool _Accept;
    /// <summary> Indicates whether to accept the redirect. When True, the component will attempt to load the new URL. </summary>
    public bool Accept { get { return _Accept; } set { _Accept = value; } }

  public HttpRedirectEventArgs() {}
}


  /// <include file='..\..\include\ipworksx\ipworksx.xml' path='//include[@name="HttpSetCookieEventArgs"]/doc/event/*' />
  public class HttpSetCookieEventArgs : System.EventArgs {
		internal string Charset;

		internal string _Name;
    /// <summary> The name of the consumed cookie. </summary>
    public string Name { get { return _Name; } }

		internal string _Value;
    /// <summary> The value of the consumed cookie. </summary>
    public string Value { get { return _Value; } }

		/// <summary>
		/// Kept as the raw string from the cookie, not parsed into a date, so an empty or malformed
		/// value passes through unchanged.
		/// </summary>
		internal string _Expires;
    /// <summary> A date and time indicating when the cookie is valid. </summary>
    public string Expires { get { return _Expires; } }

		internal string _Domain;
    /// <summary> The domain for which the consumed cookie applies. </summary>
    public string Domain { get { return _Domain; } }

		internal string _Path;
    /// <summary> The subset of web site URLs for which the consumed cookie applies. </summary>
    public string Path { get { return _Path; } }

		internal bool _Secure;
    /// <summary> A flag indicating whether the consumed cookie only applies to secure URLs. </summary>
    public bool Secure { get { return _Secure; } }

  public HttpSetCookieEventArgs() {}
}


  /// <include file='..\..\include\ipworksx\ipworksx.xml' path='//include[@name="HttpSSLServerAuthenticationEventArgs"]/doc/event/*' />
  public class HttpSSLServerAuthenticationEventArgs : System.EventArgs {
		internal string Charset;

		/// <summary>
		/// The getter returns the stored array itself, not a copy, so changes a handler makes to
		/// its contents are visible to later reads of CertEncodedB and CertEncoded.
		/// </summary>
		internal byte[] _CertEncodedB;
    /// <summary> The server certificate encoded as a base64 string. </summary>
    public byte[] CertEncodedB { get { return _CertEncodedB; } }
    
    /// <include file='..\..\include\ipworksx\ipworksx.xml' path='//include[@name="CertEncoded"]/doc/prop/event/*' /> 
    public string CertEncoded { get { return TextCodec.GetString(CertEncodedB, Charset); } }

		internal string _CertSubject;
    /// <summary> The name of the user the certificate was issued tothe certificate subject. </summary>
    public string CertSubject { get { return _CertSubject; } }

		internal string _CertIssuer;
    /// <summary> The name of the certificate issuer. </summary>
    public string CertIssuer { get { return _CertIssuer; } }

		internal string _Status;
    /// <summary> The status message accompanying Accept. </summary>
    public string Status { get { return _Status; } }

		/// <summary>
		/// Writable so a handler can overrule the component's own check. Status explains the
		/// initial value and does not change when the handler sets Accept.
		/// </summary>
		internal bool _Accept;
    /// <summary> Whether the certificate is accepted. </summary>
    public bool Accept { get { return _Accept; } set { _Accept = value; } }

  public HttpSSLServerAuthenticationEventArgs() {}
}


  /// <include file='..\..\include\ipworksx\ipworksx.xml' path='//include[@name="HttpSSLStatusEventArgs"]/doc/event/*' />
  public class HttpSSLStatusEventArgs : System.EventArgs {
		internal string Charset;

		internal string _Message;
    /// <summary> Status information about the SSL connection. </summary>
    public string Message { get { return _Message; } }

  public HttpSSLStatusEventArgs() {}
}


  /// <include file='..\..\include\ipworksx\ipworksx.xml' path='//include[@name="HttpStartTransferEventArgs"]/doc/event/*' />
  public class HttpStartTransferEventArgs : System.EventArgs {
		internal string Charset;

		internal int _Direction;
    /// <summary> 0 = Request (upload); 1 = Response (download). </summary>
    public int Direction { get { return _Direction; } }

  public HttpStartTransferEventArgs() {}
}


  /// <include file='..\..\include\ipworksx\ipworksx.xml' path='//include[@name="HttpStatusEventArgs"]/doc/event/*' />
  public class HttpStatusEventArgs : System.EventArgs {
		internal string Charset;

		internal string _HTTPVersion;
    /// <summary> Contains the HTTP version used by the server. </summary>
    public string HTTPVersion { get { return _HTTPVersion; } }

		internal int _StatusCode;
    /// <summary> Contains the status code of the request. </summary>
    public int StatusCode { get { return _StatusCode; } }

		internal string _Description;
    /// <summary> If no error occurs this field contains the text "OK". Otherwise the field contains a text explaining the error. </summary>
    public string Description { get { return _Description; } }

  public HttpStatusEventArgs() {}
}


  /// <include file='..\..\include\ipworksx\ipworksx.xml' path='//include[@name="HttpTransferEventArgs"]/doc/event/*' />
  public class HttpTransferEventArgs : System.EventArgs {
		internal string Charset;

		internal int _Direction;
    /// <summary> 0 = Request (upload); 1 = Response (download). </summary>
    public int Direction { get { return _Direction; } }

		/// <summary>
		/// A long, so counts above 2 GB do not overflow, unlike the int Direction and PercentDone.
		/// </summary>
		internal long _BytesTransferred;
    /// <summary> How many bytes have been sent/received. </summary>
    public long BytesTransferred { get { return _BytesTransferred; } }

		/// <summary>
		/// An int percentage of the current direction only. For example, 512 of 2048 bytes gives
		/// 25.
		/// </summary>
		internal int _PercentDone;
    /// <summary> Percentage of Post/Get done. </summary>
    public int PercentDone { get { return _PercentDone; } }

		/// <summary>
		/// Returns the stored array without copying. Text decodes it afresh with Charset on each
		/// read, so a handler that needs the string more than once can keep it.
		/// </summary>
		internal byte[] _TextB;
    /// <summary> The text of the response. </summary>
    public byte[] TextB { get { return _TextB; } }

    /// <include file='..\..\include\ipworksx\ipworksx.xml' path='//include[@name="Text"]/doc/prop/event/*' /> 
    public string Text { get { return TextCodec.GetString(TextB, Charset); } }

  public HttpTransferEventArgs() {}
}


  /// <include file='..\..\include\ipworksx\ipworksx.xml' path='//include[@name="HttpAsyncCompletedEventArgs"]/doc/event/*' />
  public class HttpAsyncCompletedEventArgs : System.EventArgs {
		/// <summary>
		/// There is no Charset field here, since this class exposes no byte data to decode.
		/// </summary>
		internal int _ErrorCode;
    /// <summary> A numeric code identifying the error. </summary>
    public int ErrorCode { get { return _ErrorCode; } }

		/// <summary>
		/// Describes how the async call ended. It is read together with ErrorCode.
		/// </summary>
		internal string _Description;
    /// <summary> A text description of the error. </summary>
    public string Description { get { return _Description; } }

  public HttpAsyncCompletedEventArgs() {}
}


}
