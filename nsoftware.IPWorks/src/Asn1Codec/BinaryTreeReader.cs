/*
 * Rebuilds an element tree from a binary file. The file holds two signature bytes, then each node
 * in depth-first order: length-prefixed UTF-8 strings for name, namespace and text, an attribute
 * count with a name/namespace/value triple per attribute, and a child count. LoadFromFile opens
 * the file and hands it to ReadFromStream. ReadFromStream checks the signature, resets the target
 * reader, enables DOM building and installs the decoded root. Every integer goes through the
 * shared 4-byte intBuffer, so one instance must not read on two threads at once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Support;

namespace Asn1Codec {
	//Implementation of XPathWriterReader
	internal class BinaryTreeReader {
		//Fields
		private byte[] intBuffer= new byte[4]; //temp array to hold stream, not thread safe
		/// <summary>
		/// Every node built is given this list, and it is never cleared, so prefix/URI pairs
		/// accumulate across all loads done by one instance.
		/// </summary>
		private ObjectList namespaces= new ObjectList(); //list of namespaces seen, to prevent duplicates

		internal const int HeaderSize = 4;

		//readFromFile
		public void LoadFromFile(LenientXmlReader target, string fileName) {
			StreamAdapter st = null;
			try {
				// The file is opened read-only with FileShare.Read; open failures are wrapped in
				// MailException before any reading starts.
				st = StreamAdapter.FromStream(FilePath.OpenStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read));
			} catch (Exception e2) {
				throw new MailException(e2);
			}
			// Passing true makes ReadFromStream close the file it was handed.
			this.ReadFromStream(target, st, true);
		}
		//readFromStream
		public void ReadFromStream(LenientXmlReader target, StreamAdapter stream, bool closeStream) {
			try {
				this.ValidateSignature(stream);
				target.ResetState();
				target.SetBuildDom(true);
				target.SetRootNode(this.ReadNode(stream, target , null));
			} catch (Exception e4) {
				throw new MailException(e4);
			} finally {
				// Close errors are swallowed so they cannot replace the exception or result of the
				// read itself.
				if (closeStream && stream != null) {
					try {
						stream.CloseAdapter();
					} catch (IOException e5) {
					}
				}
			}
		}
		//validate marker byte 1 and byte 2
		private void ValidateSignature(StreamAdapter stream) {
			byte[] marker= new byte[2];
			// A short read (0 or 1 byte) is treated the same as wrong marker bytes.
			bool isvalid= stream.ReadBytes(marker, 0, marker.Length) == marker.Length;
			//got to make sure
			if (isvalid) {
				isvalid= marker[0] == BinaryTreeWriter.SignatureByte1 && marker[1] == BinaryTreeWriter.SignatureByte2;
			}
			if (!isvalid) {
				throw new MailException(204, "Invalid signature found in file");
			}
		}

		/// <summary>
		/// Builds the tree without recursion using two parallel stacks: the open nodes and the
		/// number of children each still expects. Example, a root with two leaf children: pending 2
		/// → read A (pending 0) → A done, appended to root → pending 1 → read B → B appended →
		/// root's 0 pops it and the loop ends. A child is appended only after all its descendants
		/// are read, and a negative count acts like zero.
		/// </summary>
		private XPathNode ReadNode(StreamAdapter stream, LenientXmlReader target, XPathNode parent) {
			XPathNode tree = this.ReadNodeData(stream, target, parent);
			Stack<XPathNode> nodes = new Stack<XPathNode>();
			Stack<int> pending = new Stack<int>();
			nodes.Push(tree);
			pending.Push(this.ReadInt(stream)); //number of child nodes
			while (nodes.Count > 0) {
				int remaining = pending.Pop();
				if (remaining <= 0) {
					XPathNode done = nodes.Pop();
					if (nodes.Count > 0) {
						nodes.Peek().AppendChild(done);
					}
					continue;
				}
				pending.Push(remaining - 1);
				//read the next child node
				XPathNode child = this.ReadNodeData(stream, target, nodes.Peek());
				nodes.Push(child);
				pending.Push(this.ReadInt(stream)); //number of child nodes
			}

			return tree;
		}

		private XPathNode ReadNodeData(StreamAdapter stream, LenientXmlReader target, XPathNode parent) {
			string elementName = this.ReadString(stream); //read element name
			string namespaceuri = this.ReadString(stream); //read element name space
			QualifiedName qualifiedName = this.CreateQualifiedName(target, elementName, namespaceuri); //recreate qualified node name
			string value = this.ReadString(stream); //read node value
			ObjectList attrs = this.ReadAttributes(stream, target);
			XPathNode tree = new XPathNode( parent, qualifiedName, attrs, this.namespaces, 0, 0);
			tree.Text+= value;
			return tree;
		}

		private ObjectList ReadAttributes(StreamAdapter stream, LenientXmlReader target) {

			// Zero gives an empty list; a negative count means a corrupt file.
			int attrSize = this.ReadInt(stream);
			if (attrSize < 0) {
				throw new MailException(204, "Invalid attribute count found in file");
			}
			ObjectList attrs = new ObjectList();
			for (int i = 0; i < attrSize; i++) {
				attrs.Add(this.ReadAttribute(stream, target));
			}
			return attrs;
		}

		private PrefixedAttribute ReadAttribute(StreamAdapter stream, LenientXmlReader target) {
			string attrName = this.ReadString(stream); //read attribute name
			string namespaceuri = this.ReadString(stream); //read attribute name space
			QualifiedName qualifiedName = this.CreateQualifiedName(target, attrName, namespaceuri); //recreate qualified node name
			string value = this.ReadString(stream); //read attr value
			return new PrefixedAttribute(qualifiedName.localName, qualifiedName.namespaceUri, qualifiedName.prefix, value);
		}

		/// <summary>
		/// Zero returns "" without reading, and a negative length is rejected. Bytes are read in
		/// chunks of at most 8192, so a large declared length allocates only as data actually
		/// arrives; for example, 20000 is read as 8192 + 8192 + 3616. Decoding happens once at the
		/// end, so a multi-byte UTF-8 character split across chunks still decodes correctly.
		/// </summary>
		private string ReadString(StreamAdapter stream) {
			int length = this.ReadInt(stream);
			if (length == 0) {
				//empty string
				return "";
			}
			if (length < 0) {
				throw new MailException(204, "Invalid string length found in file");
			}
			MemoryStream collected = new MemoryStream();
			byte[] chunk = new byte[Math.Min(length, 8192)];
			int remaining = length;
			while (remaining > 0) {
				int read = this.ReadFully(stream, chunk, Math.Min(remaining, chunk.Length));
				if (read <= 0) {
					throw new MailException(204, "Unexpected end of file");
				}
				collected.Write(chunk, 0, read);
				remaining -= read;
			}
			byte[] bytes = collected.ToArray();
			return CodecUtilities.DecodeUtf8Range(bytes, 0, bytes.Length);
		}

		/// <summary>
		/// Loops because one ReadBytes call may return fewer bytes than asked. It returns a short
		/// total at end of stream instead of throwing, and callers check the count.
		/// </summary>
		private int ReadFully(StreamAdapter stream, byte[] buffer, int count) {
			int total = 0;
			while (total < count) {
				int read = stream.ReadBytes(buffer, total, count - total);
				if (read <= 0) {
					break;
				}
				total += read;
			}
			return total;
		}

		/// <summary>
		/// Splits only at the first colon, and only when it is past index 0. For example,
		/// "xs:element" gives prefix "xs" and local name "element", while ":x" stays whole with an
		/// empty prefix; the full name is kept as the last argument.
		/// </summary>
		private QualifiedName CreateQualifiedName(LenientXmlReader target, string name, string namespaceUri) {
			string qn= name;
			int colon= name.IndexOf(':');
			string prefix= "";
			//namespaceDatas are organized as a list of namespaces
			if (colon > 0) {
				prefix= CodecUtilities.SubstringRange(name, 0, colon);
				qn= CodecUtilities.SubstringFrom(name, colon + 1);
			}
			this.AddNamespace(prefix, namespaceUri); //add mapping if haven't seen it yet
			return new QualifiedName(prefix, qn, namespaceUri, name); //recreate qualified node name
		}

		/// <summary>
		/// Linear scan; a pair is a duplicate only when both prefix and URI match, so one prefix
		/// bound to two URIs is stored twice.
		/// </summary>
		private void AddNamespace(string prefix, string namespaceUri) {
			for (int i = 0; i < namespaces.GetCount(); i++) {
				NamespaceNode mpg = (NamespaceNode)namespaces.GetItem(i);
				if (prefix.Equals(mpg.GetPrefix()) && namespaceUri.Equals(mpg.GetNamespaceUri())) {
					return;
				}
			}
			namespaces.Add(new NamespaceNode(namespaceUri, prefix));
		}

		//read int from stream
		private int ReadInt(StreamAdapter stream) {
			//int is fixed at 4 bytes
			if (this.ReadFully(stream, intBuffer, 4) < 4) {
				// Fewer than 4 bytes means the stream ended in the middle of a length or count.
				throw new MailException(204, "Unexpected end of file");
			}
			return CodecUtilities.ReadBigEndianInt(intBuffer, 0, 4);
		}
	}
}
