/*
 * Holds one XML element of a feed as a name, text, attribute list and list of child elements, and
 * writes it back out as markup. Elements are filled either directly or from a parsed node.
 * Children are addressed by name paths, where "@" selects an attribute and "[n]" selects a later
 * sibling. WriteTo runs WriteOpenTag, WriteBody and WriteCloseTag in that order and recurses into
 * children; names under "image/" or "textInput/" write nothing. IsDirty is set by SetValue and
 * cleared by WriteTo and Reset.
 */
using System;
using System.Globalization;

namespace Asn1Codec {
	internal class FeedElement : Support.ObjectList {
		internal bool IsDirty = false;
		public const int PlainText = 0;
		public const int EscapedText = 1;
		public int indentLevel = 0;

		private string name = "";
		private string text = "";
		internal Support.ObjectList attributes = new Support.ObjectList();
		internal Support.ObjectList auxiliaryNodes = new Support.ObjectList();

		public FeedElement(string name, string text) {
			this.name = name;
			this.text = text;
		}

		public FeedElement(LenientXmlReader reader, XPathNode node, bool includeChildren) {
			LoadFrom(reader, node, includeChildren);
		}

		/// <summary>method thats sets the tag and attribute information</summary>        
		protected internal void LoadFrom(LenientXmlReader reader, XPathNode node, bool includeChildren) {
			name = node.GetPrefix();
			XPathNode parent = node.GetParent();
			// Children of an "image" parent (any letter case) or a "textinput" parent (exact case)
			// get a prefixed name, and that prefix makes all three writers skip them.
			if (parent != null && parent.GetPrefix().ToLower(CultureInfo.InvariantCulture).Equals("image")) {
				name = "image/" + name;
			} else if (parent != null && parent.GetPrefix().Equals("textinput")) {
				name = "textInput/" + name;
			}
			// The element uses the node's attribute list object itself, so SetAttribute changes
			// that same list.
			attributes = node.Attributes;

			XPathNode current = node;
			int capacity = 16;
			if (includeChildren) {
				// With children included, the builder is sized from the node's Index minus Start.
				// The text becomes the node's own text followed by the raw source range of each
				// child, so child markup stays as text and no child elements are created.
				capacity = current.Index - current.Start;
			}
			Support.TextBuilder content = new Support.TextBuilder(capacity);
			content.Append(current.Text.ToString());
			if (includeChildren) {
				for (XPathNode child = current.GetFirstChild(); child != null; child = child.GetNextSibling()) {
					content.Append(reader.GetRange(child.Start, child.Index));
				}
			}
			text = content.GetText();
		}

		/// <summary>Returns the string value of the number of child tags of the specified type.</summary>
		public string CountChildNamed(string childName) {
			int count = 0;
			for (int i = 0; i < GetCount(); i++) {
				if (GetChild(i).GetName().Equals(childName)) {
					count++;
				}
			}

			// The count comes back as a string, such as "2" for two children named exactly
			// "category".
			return count.ToString() ?? "";
		}

		/// <summary>Returns the value of the child tag and optional attribute pair.</summary>
		public string GetValue(string path) {
			// A path like "enclosure@url" reads the url attribute of the first child named
			// enclosure; without "@" the child's text is returned. A missing child or attribute
			// gives "".
			string[] parts = CodecUtilities.SplitByChars(path, "@");
			FeedElement element = FindChild(parts[0]);
			if (element == null) {
				return "";
			}

			if (parts.Length > 1) {
				return element.GetAttribute(parts[1]) ?? "";
			}

			return element.GetText();
		}

		/// <summary>Sets the value of a child tag and optional attribute pair.</summary>
		public void SetValue(string path, string value) {
			string[] parts = CodecUtilities.SplitByChars(path, "@");
			// A missing child is created and appended, so setting "guid@isPermaLink" adds an empty
			// guid element if none exists; IsDirty is set on this element, not on the child.
			FeedElement element = FindChild(parts[0]);
			if (element == null) {
				element = new FeedElement(parts[0], "");
				Add(element);
			}

			if (parts.Length > 1) {
				element.SetAttribute(parts[1], value);
			} else {
				element.SetText(value);
			}

			IsDirty = true;
		}

		/// <summary>The name of the tag.</summary>
		public string GetName() {
			return name;
		}

		/// <summary>Returns the contents of the tag.</summary>
		public string GetText() {
			return text;
		}

		/// <summary>Sets the contents of the tag.</summary>
		public void SetText(string value) {
			text = value;
		}

		/// <summary>Returns the value of the specified attribute.</summary>
		public string GetAttribute(string attributeName) {
			PrefixedAttribute attribute = FindAttribute(attributeName);
			if (attribute == null) {
				// Unlike GetValue, this returns null for a missing attribute.
				return null;
			}


			return attribute.value;
		}

		private PrefixedAttribute FindAttribute(string attributeName) {
			for (int i = 0; i < attributes.GetCount(); i++) {
				// Matching uses the local name only, so when attributes differ only by prefix the
				// first one wins.
				if (((PrefixedAttribute)attributes.GetItem(i)).GetLocalName().Equals(attributeName)) {
					return (PrefixedAttribute)attributes.GetItem(i);
				}
			}

			return null;
		}

		/// <summary>Sets the value of the specified attribute.</summary>
		public void SetAttribute(string attributeName, string value) {
			PrefixedAttribute attribute = FindAttribute(attributeName);
			if (attribute == null) {
				attributes.Add(attribute = new PrefixedAttribute());
				attribute.localName = attributeName;
			}

			attribute.value = value;
		}

		/// <summary>Returns a tag child item.</summary>
		public FeedElement GetChild(int index) {
			return (FeedElement)GetItem(index);
		}

		public FeedElement FindChild(string childName) {
			for (int i = 0; i < GetCount(); i++) {
				FeedElement child = GetChild(i);
				if (child.GetName().Equals(childName)) {
					return child;
				}

				// For an indexed name such as "category[1]", if the first child whose name it
				// starts with sits at index 1, the child at 1 + 1 = 2 is returned; the index
				// counts from that first match, not from the first child.
				if (childName.StartsWith(child.GetName(),StringComparison.Ordinal) && childName.EndsWith("]",StringComparison.Ordinal)) {
					return GetChild(i + int.Parse(CodecUtilities.SubstringRange(childName, childName.IndexOf("[",StringComparison.Ordinal) + 1, childName.Length - 1)));
				}
			}

			return null;
		}

		public void WriteOpenTag(Support.TextBuilder output) {
			if (name.StartsWith("image/",StringComparison.Ordinal) || name.ToLower(CultureInfo.InvariantCulture).StartsWith("textinput/",StringComparison.Ordinal)) {
				return;
			}

			output.Append("<" + name);
			WriteAttributes(output);
			if (HasContent()) {
				// With text, the content follows on the same line; with only children, they start
				// on a new line; with neither, a self-closing tag is written.
				output.Append(text.Length > 0 ? ">" : ">\r\n");
			} else {
				output.Append("/>\r\n");
			}
		}

		public bool HasContent() {
			return text.Length > 0 || GetCount() > 0;
		}

		/// <summary>Writes the attributes in RSS style; an attribute may carry a namespace prefix.</summary>
		public void WriteAttributes(Support.TextBuilder output) {
			for (int i = 0; i < attributes.GetCount(); i++) {
				PrefixedAttribute attribute = (PrefixedAttribute)attributes.GetItem(i);
				output.Append(" ");
				if (attribute.prefix.Length > 0) {
					output.Append(attribute.prefix + ":");
				}

				output.Append(attribute.localName + "=\"" + Escape(attribute.value, true) + "\"");
			}
		}

		public void WriteCloseTag(Support.TextBuilder output) {
			if (name.StartsWith("image/",StringComparison.Ordinal) || name.ToLower(CultureInfo.InvariantCulture).StartsWith("textinput/",StringComparison.Ordinal)) {
				return;
			}

			if (HasContent()) {
				output.Append("</" + name + ">\r\n");
			}
		}

		/// <summary> Returns the tag as string iself. </summary>
		public string Serialize() {
			Support.TextBuilder output = new Support.TextBuilder();
			WriteBody(output);
			return output.GetText();
		}

		public virtual void WriteBody (Support.TextBuilder output) {
			if (name.StartsWith("image/",StringComparison.Ordinal) || name.ToLower(CultureInfo.InvariantCulture).StartsWith("textinput/",StringComparison.Ordinal)) {
				return;
			}

			if (HasContent()) {
				// Text is escaped only at indent level 0 and written raw at any other level; each
				// child is given this element's indent level before it is written.
				output.Append(indentLevel == 0 ? Escape(text, false) : text);
				for (int i = 0; i < GetCount(); i++) {
					GetChild(i).SetIndentLevel(indentLevel);
					GetChild(i).WriteTo(output);
				}
			}
		}

		public int GetIndentLevel() {
			return indentLevel;
		}

		public void SetIndentLevel(int value) {
			indentLevel = value;
		}

		/// <summary>Escapes XML special chars.</summary>
		protected static string Escape(string value, bool escapeQuotes) {
			// Only <, > and & are replaced, plus double quotes when escapeQuotes is true, as for
			// attribute values; every other character, including apostrophes, passes through.
			Support.TextBuilder result = new Support.TextBuilder();

			for (int i = 0; i < value.Length; i++) {
				char c = value[i];

				switch (c) {
				case '\t':
				case '\n':
				case '\r':
				case ' ':
					result.Append(c);
					break;
				case '<':
					result.Append("&lt;");
					break;
				case '>':
					result.Append("&gt;");
					break;
				case '&':
					result.Append("&amp;");
					break;
				case '"':
					if (escapeQuotes) {
						result.Append("&quot;");
					} else {
						result.Append(c);
					}
					break;
				default:
					result.Append(c);
					break;
				}
			}

			return result.GetText();
		}

		public void WriteTo(Support.TextBuilder output) {
			WriteOpenTag(output);
			WriteBody(output);
			WriteCloseTag(output);
			IsDirty = false;
		}

		public virtual void Reset() {
			Clear();
			attributes.Clear();
			auxiliaryNodes.Clear();
			// Only an element named "item" loses its name; any other name survives a reset.
			if (name.Equals("item")) {
				name = "";
			}

			text = "";
			IsDirty = false;
		}

		public override object Clone() {
			return base.Clone();
		}
	}
}
