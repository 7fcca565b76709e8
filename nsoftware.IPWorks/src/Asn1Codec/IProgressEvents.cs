/*
 * Declares progress, error and per-part header callbacks; header values arrive as bytes.
 */
namespace Asn1Codec {
public interface IProgressEvents {
void FireProgress(int percentDone);
void FireError(int errorCode, string description);
void FireHeader(int partIndex, string field, byte[] value);
} // interface
} // namespace
