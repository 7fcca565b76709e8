/*
 * Holds a named byte payload and an inline flag; Clone is shallow, so a clone shares the
 * original's data array.
 */
using System;

namespace Asn1Codec {

	internal class BinaryAttachment : CloneableBase {
		private bool inline;
		private string name = "";
		private byte[] data = new byte[0];

		public BinaryAttachment() {
		}

		/// <summary>
		/// The array passed here is stored as given, unlike SetData, which routes it through
		/// CodecUtilities.CopyBytesOrEmpty.
		/// </summary>
		public BinaryAttachment(string name, byte[] data, bool inline) {
			this.name = name;
			this.data = data;
			this.inline = inline;
		}

		public string GetName() {
			return name;
		}

		public byte[] GetData() {
			return data;
		}

		public bool IsInline() {
			return inline;
		}

		public void SetData(byte[] value) {
			data = CodecUtilities.CopyBytesOrEmpty(value);
		}

		public void SetInline(bool value) {
			inline = value;
		}

		public void SetName(string value) {
			name = value;
		}

		public override Object Clone() {
			return MemberwiseClone();
		}
	}
}
