/*
 * Holds the bytes BuildEncoded produces and their preamble size.
 */
namespace Asn1Codec {
	internal class EncodedResult {
		internal byte[] EncodedBytes;
		internal int PreambleSize;
	}
}
