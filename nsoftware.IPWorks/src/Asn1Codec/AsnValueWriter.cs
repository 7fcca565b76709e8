/*
 * Encodes the builder's own accumulated content in place: each method takes the current bytes or
 * text, passes them through the shared codec helpers, and then appends or decodes the result.
 */
using System.Text;
namespace Asn1Codec {
	class AsnValueWriter : TextBuilder2 {

		public AsnValueWriter() {
		}

		/// <summary>
		/// The copy is taken before Clear, since clearing empties the bytes the decode needs; the
		/// builder is left empty afterwards.
		/// </summary>
		public int ReadIntegerValue() {
			TextBuilder2 copy = new TextBuilder2();
			copy.AppendBytes(this.GetBytes());
			this.Clear();
			return this.DecodeInteger(copy.GetBytes(), copy.Length());
		}

		public int WriteTagEight() {
			return this.AppendBytes(CodecUtilities.TransformBytesNoFlag(8, this.GetBytes()));
		}

		public int GetOidSize() {
			return this.WriteOid(this.GetString(), this.Length());
		}

		/// <summary>
		/// Only the first length bytes of the buffered text are encoded.
		/// </summary>
		public int WriteOid(string text, int length) {
			ByteBuffer buffer = new ByteBuffer();
			buffer.AppendText(text);
			return this.WriteTagged(CodecUtilities.TransformBytesNoFlag(6, buffer.GetRange(0, length)), 16);
		}

		public int GetIa5Size() {
			return this.WriteIa5String(this.GetString(), this.Length());
		}

		public int WriteIa5String(string text, int length) {
			ByteBuffer buffer = new ByteBuffer();
			buffer.AppendText(text);
			return this.WriteTagged(CodecUtilities.TransformBytesNoFlag(7, buffer.GetRange(0, length)), 20);
		}

	}
}
