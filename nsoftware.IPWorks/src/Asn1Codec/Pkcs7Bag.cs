/*
 * Reads a PKCS7 signed-data blob into a certificate list ordered by KeyFormatter.OrderChain,
 * keeping the input bytes and exposing the first ordered certificate.
 */
using Asn1Codec;
using Support;

namespace Asn1Codec
{
    internal class Pkcs7Bag
    {
        public BcfksEntry Certificate;
        public void Load(byte[] data)
        {
            PkcsCollection contentInfo = new PkcsCollection();
            contentInfo.Decode(data);
            if (!(contentInfo.Content.Value is SignedDataContent))
            {
                throw new MailException(271, "Blob is not a correct PKCS7 structure.");
            }
            SignedDataContent signedData = (SignedDataContent)contentInfo.Content.Value;
            for (int i = 0; i < signedData.CertificateSet.GetChildCount(); i++)
            {
                Certificates.Add(signedData.CertificateSet.GetChild(i));
            }
            KeyFormatter.OrderChain(Certificates);
            EncodedBlob = data;
            // After ordering, the first item becomes Certificate; a blob with no certificates
            // leaves it null.
            Certificate = Certificates.GetCount() == 0 ? null : new BcfksEntry((CertificateBlob)Certificates.GetItem(0));
        }

        public Support.ObjectList Certificates = new Support.ObjectList();
        public byte[] EncodedBlob = EmptyBytes.Value;
    }
}
