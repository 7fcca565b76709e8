/*
 * Declares one boolean check taking a FilePath input and a string output.
 */
using Asn1Codec;

namespace Support {
internal interface ICertificateSelector {
bool SelectCertificate(FilePath authInput, string authOutput);
} // interface
} // namespace
