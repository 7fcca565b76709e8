using System;
using System.IO;

using Support;

namespace Asn1Codec {
	//Implementation of XPathWriterBuilder
	internal class BinaryTreeWriter {
		public const byte SignatureByte1 = 0x07; //marker byte 1
		public const byte SignatureByte2 = 0x02; //marker byte 2
		//buildToFile
		public void SaveToFile(LenientXmlReader source, string fileName) {
			StreamAdapter buf = null;
			try {
				// Create mode replaces an existing file.
				buf = StreamAdapter.FromStream(FilePath.OpenStream(fileName, FileMode.Create, FileAccess.ReadWrite, FileShare.Read));
				this.WriteSignature(buf);
				XPathNode root = source.RootNode;
				// Layout: a 2-byte signature, then the root node written depth-first, each node
				// followed by its children.
				this.WriteNode(buf, root);
			} catch (Exception e2) {
				throw new MailException(e2);
			} finally {
				if (buf != null) {
					try {
						buf.CloseAdapter();
					} catch (IOException e3) {
					}
				}
			}
		}
		//build2Stream - Not yet implemntation
		public void SaveHook(LenientXmlReader source, StreamAdapter stream) {
			return;
		}

		private void WriteSignature(StreamAdapter stream) {
			byte[] markerBytes = new byte[]{BinaryTreeWriter.SignatureByte1,BinaryTreeWriter.SignatureByte2};
			stream.WriteRange(markerBytes, 0, markerBytes.Length);
		}

		private void WriteNode(StreamAdapter stream, XPathNode node) {
			/*write the node name and node data*/
			this.WriteString(stream, node.GetPrefix()); //element name
			this.WriteString(stream, node.GetLocalName()); //element namespace
			this.WriteString(stream, node.Text.ToString()); //element text
			this.WriteInt(stream, node.Attributes.GetCount()); //attribute count
			XPathNode child;
			for (int i = 0; i < node.Attributes.GetCount(); i++) {
				//write the attrs
				PrefixedAttribute attr = (PrefixedAttribute)node.Attributes.GetItem(i);
				this.WriteAttribute(stream, attr);
			}
			// The reader uses this count to tell how many child records follow, so it must equal
			// the number of siblings written.
			this.WriteInt(stream, node.CountChildren()); //child count
			for (child = node.GetFirstChild(); child != null; child = child.GetNextSibling()) {
				//recursive write child
				this.WriteNode(stream, child);
			}
		}

		private void WriteNamespace(StreamAdapter stream, NamespaceNode mapping) {
			this.WriteString(stream, mapping.GetPrefix()); //mapping prefix
			this.WriteString(stream, mapping.GetNamespaceUri()); //mapping uri
		}

		private void WriteAttribute(StreamAdapter stream, PrefixedAttribute attribute) {
			/*write the node name and node data*/
			string prefix = attribute.GetPrefix();
			if (prefix != null && prefix.Length > 0) {
				// Prefix and local name are joined as "p:name"; the reader splits them again at
				// the first colon.
				this.WriteString(stream, prefix + ":" + attribute.GetLocalName());
			} else {
				this.WriteString(stream, attribute.GetLocalName()); //attr name
			}
			this.WriteString(stream, attribute.GetNamespaceUri()); //attr namespace
			this.WriteString(stream, attribute.GetValue()); //attr value
		}

		private void WriteString(StreamAdapter stream, string text) {
			// Null and empty are both written as length 0 and read back as "".
			if (text == null || text.Length == 0) {
				this.WriteInt(stream, 0); //string size
				return;
			}
			byte[] bytes = CodecUtilities.EncodeUtf8Bytes(text);
			// The length is in UTF-8 bytes, not characters; "é" is written as length 2.
			this.WriteInt(stream, bytes.Length); //string size
			stream.WriteRange(bytes, 0, bytes.Length); //string bytes
		}

		private void WriteInt(StreamAdapter stream, int value) {
			byte[] bytes = CodecUtilities.ToBytes32(value);
			stream.WriteRange(bytes, 0, bytes.Length);
		}
	}
}
