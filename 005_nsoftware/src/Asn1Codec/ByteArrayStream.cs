using System.IO;

namespace Asn1Codec
{
	/// <summary>A read-only stream over a range of a byte array (the content of a form-data part).</summary>
	internal class ByteArrayStream : Support.StreamAdapter
	{
		public ByteArrayStream(byte[] data, int offset, int count) : base(new MemoryStream(data, offset, count, false))
		{
		}
	}
}
