/*
 * Extends ISslEvents with connection, header, redirect, cookie, status, log, transfer and error
 * callbacks.
 */
namespace Asn1Codec {
public interface IHttpEvents : ISslEvents {
void FireConnected(int statusCode, string description);
void FireConnectionStatus(string connectionEvent, int statusCode, string description);
void FireDisconnected(int statusCode, string description);
void FireHeader(string field, string value);
/// <summary>
/// Because accept is an array, an implementer can set an element that the caller reads afterwards.
/// </summary>
void FireRedirect(string location, bool[] accept);
void FireSetCookie(string name, string value, string expires, string domain, string path, bool secure);
void FireStatus(string HTTPVersion, int statusCode, string description);
void FireLog(int logLevel, string message, string logType);
void FireStartTransfer(int direction);
/// <summary>
/// There is no end-of-line flag here, unlike the FTP transfer callback.
/// </summary>
void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text);
void FireEndTransfer(int direction);
void FireError(int errorCode, string description);
} // interface
} // namespace
