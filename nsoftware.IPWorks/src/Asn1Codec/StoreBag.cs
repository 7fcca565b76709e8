/*
 * Groups the possible contents of one store entry; every reference field starts null, and the
 * encoded bytes start empty.
 */
using Support;

namespace Asn1Codec
{
    internal class StoreBag
    {
        public KeyContainer KeyEntry = null;
        public BcfksEntry CertificateEntry = null;
        public CertificateBag CertificateBagValue = null;
        public Pkcs7Bag Pkcs7Value = null;
        public SecretKeyBag SecretKeyValue = null;
        public BcfksStore BcfksValue = null;
        public byte[] EncodedBytes = EmptyBytes.Value;
    }
}
