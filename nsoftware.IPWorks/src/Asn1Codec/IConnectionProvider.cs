/*
 * Declares one internal getter that hands out an EcDomainParameters object.
 */
using Asn1Codec;

namespace Asn1Codec {
internal interface IConnectionProvider {
EcDomainParameters GetConnection();
} // interface
} // namespace
