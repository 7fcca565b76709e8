using System;
using System.Text;
using System.ComponentModel;
using Microsoft.Win32;

using nsoftware.IPWorks;

namespace nsoftware.IPWorks {
public class CaldavConnectedEventArgs : EventArgs {

/// <summary>
/// Text encoding used to turn byte fields into strings; it is set from inside the library, since
/// callers cannot write it.
/// </summary>
internal String Charset;

internal Int32 _StatusCode;   
/// <summary>
/// The numeric status code of the response.
/// </summary>
public Int32 StatusCode { get {
  return _StatusCode; }}

internal String _Description;   
/// <summary>
/// The status description of the response.
/// </summary>
public String Description { get {
  return _Description; }}



}

public class CaldavConnectionStatusEventArgs : EventArgs {

internal String Charset;

/// <summary>
/// Free text meant for display, not a code that callers can branch on.
/// </summary>
internal String _ConnectionEvent;   
/// <summary>
/// Contains information about the connection event(s).
/// </summary>
public String ConnectionEvent { get {
  return _ConnectionEvent; }}

internal Int32 _StatusCode;   
/// <summary>
/// The numeric status code of the response.
/// </summary>
public Int32 StatusCode { get {
  return _StatusCode; }}

internal String _Description;   
/// <summary>
/// The status description of the response.
/// </summary>
public String Description { get {
  return _Description; }}



}

public class CaldavDisconnectedEventArgs : EventArgs {

internal String Charset;

internal Int32 _StatusCode;   
/// <summary>
/// The numeric status code of the response.
/// </summary>
public Int32 StatusCode { get {
  return _StatusCode; }}

internal String _Description;   
/// <summary>
/// The status description of the response.
/// </summary>
public String Description { get {
  return _Description; }}



}

public class CaldavEndTransferEventArgs : EventArgs {

internal String Charset;

/// <summary>
/// 0 means upload and 1 means download; Transfer and StartTransfer use the same values.
/// </summary>
internal Int32 _Direction;   
/// <summary>
/// The direction of the transfer (0-upload, 1-download).
/// </summary>
public Int32 Direction { get {
  return _Direction; }}



}

public class CaldavErrorEventArgs : EventArgs {

internal String Charset;

internal Int32 _ErrorCode;   
/// <summary>
/// The numeric code for the error.
/// </summary>
public Int32 ErrorCode { get {
  return _ErrorCode; }}

internal String _Description;   
/// <summary>
/// The description of the error.
/// </summary>
public String Description { get {
  return _Description; }}



}

public class CaldavEventDetailsEventArgs : EventArgs {

internal String Charset;

internal String _ResourceURI;   
/// <summary>
/// The href for the reported resource.
/// </summary>
public String ResourceURI { get {
  return _ResourceURI; }}

/// <summary>
/// A status line string rather than a number, unlike StatusCode in the other events.
/// </summary>
internal String _ResponseStatus;   
/// <summary>
/// The HTTP response status for the reported resource.
/// </summary>
public String ResponseStatus { get {
  return _ResponseStatus; }}

internal String _ETag;   
/// <summary>
/// The ETag property for the reported resource.
/// </summary>
public String ETag { get {
  return _ETag; }}

/// <summary>
/// Raw calendar text as the server sent it for ResourceURI; ETag lets a later request be made
/// conditional.
/// </summary>
internal String _CalendarData;   
/// <summary>
/// The calendar data found for an event.
/// </summary>
public String CalendarData { get {
  return _CalendarData; }}



}

public class CaldavFreeBusyEventArgs : EventArgs {

internal String Charset;

/// <summary>
/// Kept as raw strings from the server; callers must parse any time values in BusyRange themselves.
/// </summary>
internal String _BusyType;   
/// <summary>
/// The Calendar Component type.
/// </summary>
public String BusyType { get {
  return _BusyType; }}

internal String _BusyRange;   
/// <summary>
/// The Busy range for an event.
/// </summary>
public String BusyRange { get {
  return _BusyRange; }}



}

public class CaldavHeaderEventArgs : EventArgs {

internal String Charset;

internal String _Field;   
/// <summary>
/// The name of the HTTP header received from the server.
/// </summary>
public String Field { get {
  return _Field; }}

internal String _Value;   
/// <summary>
/// The value of the HTTP header received from the server.
/// </summary>
public String Value { get {
  return _Value; }}



}

public class CaldavLogEventArgs : EventArgs {

internal String Charset;

/// <summary>
/// A higher level means more verbose output.
/// </summary>
internal Int32 _LogLevel;   
/// <summary>
/// The level of the message.
/// </summary>
public Int32 LogLevel { get {
  return _LogLevel; }}

internal String _Message;   
/// <summary>
/// The log message.
/// </summary>
public String Message { get {
  return _Message; }}

internal String _LogType;   
/// <summary>
/// describes the type of event that occurred.
/// </summary>
public String LogType { get {
  return _LogType; }}



}

public class CaldavRedirectEventArgs : EventArgs {

internal String Charset;

internal String _Location;   
/// <summary>
/// The target URL of the redirect.
/// </summary>
public String Location { get {
  return _Location; }}

internal Boolean _Accept;   
/// <summary>
/// Whether to accept the redirect (true) or not (false).
/// </summary>
public Boolean Accept { get {
  return _Accept; }
  // This is the only writable member besides the certificate Accept; the handler's answer is read
  // back after the event returns.
  set { _Accept = value; }}



}

public class CaldavSetCookieEventArgs : EventArgs {

internal String Charset;

internal String _Name;   
/// <summary>
/// The name of the cookie.
/// </summary>
public String Name { get {
  return _Name; }}

internal String _Value;   
/// <summary>
/// The value of the cookie.
/// </summary>
public String Value { get {
  return _Value; }}

/// <summary>
/// The expiry exactly as the server wrote it; it is not parsed into a date.
/// </summary>
internal String _Expires;   
/// <summary>
/// The expiration date of the cookie.
/// </summary>
public String Expires { get {
  return _Expires; }}

internal String _Domain;   
/// <summary>
/// The domain the cookie is valid for.
/// </summary>
public String Domain { get {
  return _Domain; }}

internal String _Path;   
/// <summary>
/// The path the cookie is valid for.
/// </summary>
public String Path { get {
  return _Path; }}

internal Boolean _Secure;   
/// <summary>
/// Whether the cookie is secure.
/// </summary>
public Boolean Secure { get {
  return _Secure; }}



}

public class CaldavSSLServerAuthenticationEventArgs : EventArgs {

internal String Charset;

/// <summary>
/// The getter returns this array itself, so a handler that changes its bytes changes what later
/// reads of CertEncoded see.
/// </summary>
internal Byte[] _CertEncodedB;   
/// <summary>
/// The encoded certificate.
/// </summary>
public Byte[] CertEncodedB { get {
  return _CertEncodedB; }}

/// <summary>
/// The encoded certificate as text.
/// </summary>
public String CertEncoded { get {
  // Decoded again on every read using Charset, so the text follows whatever encoding was set when
  // the event was raised.
  return Support.TextCodec.GetString(CertEncodedB, Charset);
}}

internal String _CertSubject;   
/// <summary>
/// The subject of the certificate.
/// </summary>
public String CertSubject { get {
  return _CertSubject; }}

internal String _CertIssuer;   
/// <summary>
/// The issuer of the certificate.
/// </summary>
public String CertIssuer { get {
  return _CertIssuer; }}

internal String _Status;   
/// <summary>
/// The status of the certificate.
/// </summary>
public String Status { get {
  return _Status; }}

internal Boolean _Accept;   
/// <summary>
/// This parameter lets you instruct the component to accept or decline the certificate.
/// </summary>
public Boolean Accept { get {
  return _Accept; }
  // The handler sets this to accept or refuse the certificate; its initial value comes from the
  // component's own check, not from this class.
  set { _Accept = value; }}



}

public class CaldavSSLStatusEventArgs : EventArgs {

internal String Charset;

internal String _Message;   
/// <summary>
/// The message returned by the secure server.
/// </summary>
public String Message { get {
  return _Message; }}



}

public class CaldavStartTransferEventArgs : EventArgs {

internal String Charset;

internal Int32 _Direction;   
/// <summary>
/// The direction of the transfer (0-upload, 1-download).
/// </summary>
public Int32 Direction { get {
  return _Direction; }}



}

public class CaldavStatusEventArgs : EventArgs {

internal String Charset;

internal String _HTTPVersion;   
/// <summary>
/// The HTTP version.
/// </summary>
public String HTTPVersion { get {
  // HTTP version as sent in the status line.
  return _HTTPVersion; }}

internal Int32 _StatusCode;   
/// <summary>
/// The numeric status code of the response.
/// </summary>
public Int32 StatusCode { get {
  return _StatusCode; }}

internal String _Description;   
/// <summary>
/// The status description of the response.
/// </summary>
public String Description { get {
  return _Description; }}



}

public class CaldavTransferEventArgs : EventArgs {

internal String Charset;

internal Int32 _Direction;   
/// <summary>
/// The direction of the transfer (0-upload, 1-download).
/// </summary>
public Int32 Direction { get {
  return _Direction; }}

/// <summary>
/// Int64 so that counts past 2 GB do not overflow.
/// </summary>
internal Int64 _BytesTransferred;   
/// <summary>
/// The number of bytes transferred so far.
/// </summary>
public Int64 BytesTransferred { get {
  return _BytesTransferred; }}

/// <summary>
/// Percentage from 0 to 100, for example 50 after 512 of 1024 bytes; it can only be computed when
/// the total length is known.
/// </summary>
internal Int32 _PercentDone;   
/// <summary>
/// The percent of the file transferred so far.
/// </summary>
public Int32 PercentDone { get {
  return _PercentDone; }}

/// <summary>
/// Holds only the chunk for this event, not the whole body; BytesTransferred gives the running
/// total.
/// </summary>
internal Byte[] _TextB;   
/// <summary>
/// The data transferred.
/// </summary>
public Byte[] TextB { get {
  return _TextB; }}

/// <summary>
/// The data transferred, as text.
/// </summary>
public String Text { get {
  // Decoded with Charset on each read; for binary bodies TextB is the reliable form.
  return Support.TextCodec.GetString(TextB, Charset);
}}



}

/// <summary>
/// Has no Charset field, since it holds no byte fields that need decoding.
/// </summary>
public class CaldavAsyncCompletedEventArgs : EventArgs {

internal Int32 _ErrorCode;   
/// <summary>
/// The numeric code for the error.
/// </summary>
public Int32 ErrorCode { get {
  return _ErrorCode; }}

internal String _Description;   
/// <summary>
/// The description of the error.
/// </summary>
public String Description { get {
  return _Description; }}



}

}
