/*
 * Extends ISslEvents with connection status, header, listing, trail, transfer and error callbacks.
 */
namespace Asn1Codec {
public interface IFtpEvents : ISslEvents {
void FireConnectionStatus(string connectionEvent, int statusCode, string description);
void FireHeader(string field, string value);
void FireMessageList(int messageNumber, string messageUID, int messageSize);
void FirePITrail(int direction, string message);
void FireStartTransfer(int direction);
/// <summary>
/// Transfer chunks carry an EOL flag, which the HTTP transfer callback lacks.
/// </summary>
void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text, bool EOL);
void FireEndTransfer(int direction);
void FireError(int errorCode, string description);
} // interface
} // namespace
