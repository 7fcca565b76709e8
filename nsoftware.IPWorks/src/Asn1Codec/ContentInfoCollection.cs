/*
 * Encodes a sequence whose children must all be PkcsCollection elements. Each child is written
 * into a temporary codec, which is then wrapped with TypeTag and emitted as one encoded element.
 */
using System;
namespace Asn1Codec {
	class ContentInfoCollection : ConstructedElement {

		public ContentInfoCollection() {
			this.TypeTag = 48;
		}

		public override void Encode(BerCodec output) {
			BerCodec content = new BerCodec();
			for (int i = 0; i < this.children.Count(); i++) {
				// Any other child type stops encoding with error 222.
				if (!(children.GetItem(i) is PkcsCollection)) {
					throw new MailException(222, "Type validation error in ContentInfos.");
				}
				((PkcsCollection) this.children.GetItem(i)).Encode(content);
			}
			content.SetOffset(this.TypeTag);
			output.WriteEncoded(content.BuildEncoded());
		}

		protected internal override Asn1Encoder CreateChild() {
			return new PkcsCollection();
		}
	}
}
