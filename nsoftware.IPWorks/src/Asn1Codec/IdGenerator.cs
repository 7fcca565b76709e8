/*
 * Two helpers: one builds a short identifier from time and hash values, and one completes an
 * address that lacks "@" by taking the part from "@" onward out of a reference.
 */
using System;
using Asn1Codec;
using Support;

namespace Asn1Codec
{
	internal class IdGenerator
	{
		public static string GenerateId(EmptyBytes source)
		{
			return GenerateIdWithLength(source, 6);
		}
		
		public static string GenerateIdWithLength(EmptyBytes source, int length)
		{
			// The seed mixes the current milliseconds with the hashes of source and of a new
			// object. The seed's decimal text, prefixed by source's hash, is encoded as Latin-1
			// and passed through TransformBytesNoFlag, first with length and then with 8.
			long seed = ArrayUtil.CurrentTimeMillis() + source.GetHashCode() + new object().GetHashCode();
			byte[] bytes = CodecUtilities.EncodeLatin1Bytes(string.Concat(source.GetHashCode(), seed));
			return CodecUtilities.DecodeLatin1Bytes(CodecUtilities.TransformBytesNoFlag(8, CodecUtilities.TransformBytesNoFlag(length, bytes)));
		}
		
		public static string NormalizeEmail(string address, string reference)
		{
			// >= 0 means a "<" at any position, including 0, is stripped, so "<a@b>" loses its brackets.
			if (reference.IndexOf("<", StringComparison.Ordinal) >= 0)
			{
				int start = reference.IndexOf("<", StringComparison.Ordinal) + 1;
				if (start > 0)
				{
					int end = reference.IndexOf(">", start, StringComparison.Ordinal);
					if (end > start)
					{
						reference = CodecUtilities.SubstringRange(reference, start, end);
					}
					else
					{
						reference = CodecUtilities.SubstringFrom(reference, start);
					}
				}
			}
			// Example: address "bob" with reference "x <a@host>" becomes "bob@host", and a
			// reference with no "@", such as "host", is appended as "@host".
			if (address.IndexOf("@", StringComparison.Ordinal) < 0)
			{
				int at = reference.IndexOf("@", StringComparison.Ordinal);
				if (at > 0)
				{
					reference = CodecUtilities.SubstringFrom(reference, at);
				}
				else
				{
					reference = "@" + reference;
				}
				if (address.IndexOf(reference, StringComparison.Ordinal) < 0)
				{
					address += reference;
				}
			}
			return address;
		}
	}
}
