/*
 * Declares error, response and SSL callbacks directly, inheriting no other interface.
 */
namespace Asn1Codec {
public interface IResponseSslEvents {
void FireError(int errorCode, string description);
void FireResponse(int requestId, string domain, int statusCode, string description, bool authoritative);
/// <summary>
/// Because accept is an array, a value the implementer sets there reaches the caller.
/// </summary>
void FireSSLServerAuthentication(string remoteAddress, int remotePort, byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept);
void FireSSLStatus(string remoteAddress, int remotePort, string message);
} // interface
} // namespace
