/*
 * Combines three key and buffer interfaces and adds one BigNumber getter.
 */
namespace Asn1Codec {
internal interface ICompositeSession : CryptoKey, IBufferProvider, IKeyProvider {
BigNumber GetCore();
} // interface
} // namespace
