/*
 * Encodes and decodes a sequence of a version, a PkcsCollection and an optional trailing element.
 * The trailing element is treated as present when its tag equals the TypeTag value this class
 * itself uses.
 */
using System;
namespace Asn1Codec {
	class Pfx : Asn1Encoder {

		private bool macDataChecked;

		internal CertVersion Version = new CertVersion();

		internal PkcsCollection AuthSafe = new PkcsCollection();

		internal EncryptedContentInfo MacData = new EncryptedContentInfo();

		public Pfx() {
			this.TypeTag = 48;
		}

		public override void Encode(BerCodec output) {
			BerCodec content = new BerCodec();
			this.Version.Encode(content);
			this.AuthSafe.Encode(content);
			if (this.MacData.IsPresent()) {
				this.MacData.Encode(content);
			}
			content.SetOffset(this.TypeTag);
			output.WriteEncoded(content.BuildEncoded());
		}

		/// <summary>
		/// Returns early with the offset reached whenever a part is not fully decoded. The optional
		/// element is only examined once data for it exists, and the result of that check is kept.
		/// </summary>
		protected internal override int DecodeContent(byte[] data, int offset) {
			offset = this.Version.Parse(data, offset);
			if (!this.Version.IsDecoded) {
				return offset;
			}
			offset = this.AuthSafe.Parse(data, offset);
			if (!this.AuthSafe.IsDecoded) {
				return offset;
			}
			if (!this.macDataChecked) {
				if (offset >= data.Length) {
					return offset;
				}
				this.CheckMacData(data, offset);
			}
			if (this.MacData.IsPresent()) {
				offset = this.MacData.Parse(data, offset);
				if (!this.MacData.IsDecoded) {
					return offset;
				}
			}
			offset = this.FinishDecode(data, offset);
			return offset;
		}

		/// <summary>
		/// The flag is set even when the tag differs, so an absent element is never rechecked.
		/// </summary>
		private void CheckMacData(byte[] data, int offset) {
			if (this.PeekTag(data, offset) == 48) {
				this.MacData.SetPresent(true);
			}
			this.macDataChecked = true;
		}
	}
}
