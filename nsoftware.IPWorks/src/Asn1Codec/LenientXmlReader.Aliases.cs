using Support;

namespace Asn1Codec
{
	/// <summary>
	/// The names under which the other classes call the reader: short generated names and the
	/// names the XMPP, HTTP and certificate code use for the same steps.
	/// </summary>
	internal partial class LenientXmlReader
	{
		/// <summary>
		/// The root of the tree built by the last parse, or null.
		/// </summary>
		public XPathNode RootNode
		{
			get { return this.rootNode; }
		}

		/// <summary>
		/// The attributes of the element just started (while parsing) or of the selected element.
		/// </summary>
		public ObjectList Attributes
		{
			get { return this.attributes; }
		}

		/// <summary>
		/// A fragment (such as one XMPP stanza) may use prefixes declared outside it, so bad
		/// prefixes are ignored in fragment mode.
		/// </summary>
		public void SetFragmentMode(bool value)
		{
			this.SetIgnoreBadElementPrefixes(value);
			this.SetIgnoreBadAttributePrefixes(value);
		}

		public void Process(string text)
		{
			this.ProcessText(text);
		}

		/// <summary>
		/// The name of the selected element as written, with its prefix.
		/// </summary>
		public string GetElementName()
		{
			return this.currentNode == null ? "" : this.currentNode.GetPrefix();
		}

		/// <summary>
		/// The namespace URI of the selected element.
		/// </summary>
		public string GetNamespace()
		{
			return this.currentNode == null ? "" : this.currentNode.GetLocalName();
		}
	}
}
