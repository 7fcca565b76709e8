/*
 * Encodes a sequence whose children must all be Pkcs12Attribute elements, writing each one into a
 * temporary codec that is then wrapped with TypeTag. CreateChild supplies a new Pkcs12Attribute as
 * the child type.
 */
using System;
namespace Asn1Codec {
	/// <summary>The ASN.1 SafeContents object.</summary>
	class SafeContentsCollection : ConstructedElement {

		public SafeContentsCollection() {
			this.TypeTag = 48;
		}

		public override void Encode(BerCodec output) {
			BerCodec content = new BerCodec();
			for (int i = 0; i < this.children.Count(); i++) {
				// Any other child type stops encoding with error 222.
				if (!(children.GetItem(i) is Pkcs12Attribute)) {
					throw new MailException(222, "Type validation error in SafeContents.");
				}
				((Pkcs12Attribute) this.children.GetItem(i)).Encode(content);
			}
			content.SetOffset(this.TypeTag);
			output.WriteEncoded(content.BuildEncoded());
		}

		protected internal override Asn1Encoder CreateChild() {
			return new Pkcs12Attribute();
		}
	}
}
