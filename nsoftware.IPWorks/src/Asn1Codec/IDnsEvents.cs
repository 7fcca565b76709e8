/*
 * Declares an error callback and a response callback keyed by request ID.
 */
namespace Asn1Codec {
public interface IDnsEvents {
void FireError(int errorCode, string description);
void FireResponse(int requestId, string domain, string mailServer, int precedence, int timeToLive, int statusCode, string description, bool authoritative);
} // interface
} // namespace
