/*
 * Encodes and decodes a sequence of a version, an octet-string content and an optional attributes
 * element. On decode, it decides whether the optional part is there by peeking at its tag.
 */
using System;
namespace Asn1Codec {
	class EncryptedContentInfo : Asn1Encoder {

		private bool attributesChecked;

		internal IntegerElement Version = new IntegerElement();

		internal OctetStringElement Content = new OctetStringElement();

		internal CertVersion2 Attributes = new CertVersion2();

		public EncryptedContentInfo() {
			this.TypeTag = 48;
		}

		public override void Encode(BerCodec output) {
			BerCodec content = new BerCodec();
			this.Version.Encode(content);
			this.Content.Encode(content);
			if (this.Attributes.IsPresent()) {
				this.Attributes.Encode(content);
			}
			content.SetOffset(this.TypeTag);
			output.WriteEncoded(content.BuildEncoded());
		}

		/// <summary>
		/// Can stop part way: when a component is not fully decoded yet, it returns the offset
		/// reached. The checked flag keeps the presence test from being repeated, or from running
		/// before any data for it exists.
		/// </summary>
		protected internal override int DecodeContent(byte[] data, int offset) {
			offset = this.Version.Parse(data, offset);
			if (!this.Version.IsDecoded) {
				return offset;
			}
			offset = this.Content.Parse(data, offset);
			if (!this.Content.IsDecoded) {
				return offset;
			}
			if (!this.attributesChecked) {
				if (offset >= data.Length) {
					return offset;
				}
				this.CheckAttributes(data, offset);
			}
			if (this.Attributes.IsPresent()) {
				offset = this.Attributes.Parse(data, offset);
			}
			offset = this.FinishDecode(data, offset);
			return offset;
		}

		private void CheckAttributes(byte[] data, int offset) {
			// Attributes count as present only when the next tag is 2.
			this.Attributes.SetPresent(this.PeekTag(data, offset) == 2);
			this.attributesChecked = true;
		}
	}
}
