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

		public XPathNode Root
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

		public ObjectList AttributeList()
		{
			return this.attributes;
		}

		public void SetBuildTree(bool value)
		{
			this.SetBuildDom(value);
		}

		public void SetBuildDocument(bool value)
		{
			this.SetBuildDom(value);
		}

		/// <summary>
		/// Key files are read into a tree, so reading them builds the DOM.
		/// </summary>
		public void SetLenient(bool value)
		{
			this.SetBuildDom(value);
		}

		public void SetValidation(bool value)
		{
			this.SetStrictMode(value);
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

		public void SetRoot(XPathNode node)
		{
			this.SetRootNode(node);
		}

		public void Process(string text)
		{
			this.ProcessText(text);
		}

		/// <summary>
		/// Parses a whole document, builds its tree and selects the root.
		/// </summary>
		public void Parse(string text, bool requireMarkup)
		{
			this.ParseText(text, requireMarkup);
		}

		public void SelectXPath(string xpath)
		{
			this.SetXPath(xpath);
		}

		public bool TryXPath(string xpath)
		{
			return this.XPathExists(xpath);
		}

		public string GetText()
		{
			return this.GetCurrentText();
		}

		public string CurrentText()
		{
			return this.GetCurrentText();
		}

		public string GetErrorText()
		{
			return this.GetCurrentText();
		}

		/// <summary>
		/// The name of the selected element as written, with its prefix.
		/// </summary>
		public string GetElementName()
		{
			return this.currentNode == null ? "" : this.currentNode.GetPrefix();
		}

		public string GetParentName()
		{
			return this.GetParentPrefix();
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
