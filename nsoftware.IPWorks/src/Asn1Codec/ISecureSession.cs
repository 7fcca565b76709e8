/*
 * Combines AsymmetricKey, buffer and connection providers and adds a BigNumber session getter.
 */
namespace Asn1Codec {
internal interface ISecureSession : AsymmetricKey, IBufferProvider, IConnectionProvider {
BigNumber GetSession();
} // interface
} // namespace
