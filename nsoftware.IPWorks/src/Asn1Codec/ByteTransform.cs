/*
 * Abstract base declaring one method mapping bytes plus a length to bytes.
 */
namespace Asn1Codec
{
    abstract class ByteTransform
    {
        public abstract byte[] Transform(byte[] data, int length);
    }
}
