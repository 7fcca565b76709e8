/*
 * Represents one RSS item on top of FeedElement, with getters and setters that map to child paths
 * such as "title" or "enclosure@url". It keeps a cached XML string that is set when text is loaded
 * or a node is parsed. Setters mark the item dirty, so the next GetXml call rebuilds the markup
 * through WriteTo. Trailing text is written after the children and is carried into copies made by
 * Clone2.
 */
using System;

namespace Asn1Codec {
	internal class RssItem : FeedElement {
		public const string TagTitle = "title";
		public const string TagDescription = "description";
		public const string TagLink = "link";
		public const string TagAuthor = "author";
		public const string TagComments = "comments";
		public const string TagPubDate = "pubDate";
		public const string TagSource = "source";
		public const string TagSourceUrl = "source@url";
		public const string TagCategory = "category";
		public const string TagCategoryDomain = "category@domain";
		public const string TagGuid = "guid";
		public const string TagGuidIsPermaLink = "guid@isPermaLink";
		public const string TagEnclosureLength = "enclosure@length";
		public const string TagEnclosureType = "enclosure@type";
		public const string TagEnclosureUrl = "enclosure@url";

		public RssItem() : this("", "", "") { }

		public RssItem(string title, string description) : this(title, description, "") { }

		private string xml = "";
		private string trailingText = "";
		private bool permaLink = true;

		/// <summary>
		/// Each of the three setters runs SetValue, which adds a child even for an empty value, so
		/// new RssItem() starts with empty title, description and link children that write as
		/// "&lt;title/&gt;" and so on.
		/// </summary>
		public RssItem(string title, string description, string link) : base("item", "") {
			IsDirty = true;
			SetTitle(title);
			SetDescription(description);
			SetLink(link);
		}

		internal RssItem(LenientXmlReader reader, XPathNode node, bool includeChildren) : base(reader, node, includeChildren) {
			// The cached xml becomes an item element that carries the node's namespace
			// declarations (prefixed ones as xmlns:prefix, the default one as xmlns), wrapped
			// around the raw source between the node's End and Line positions.
			Support.TextBuilder builder = new Support.TextBuilder("<item");
			Support.ObjectList namespaces = node.Namespaces;
			for (int i = 0; i < namespaces.GetCount(); i++) {
				NamespaceNode ns = (NamespaceNode)namespaces.GetItem(i);
				if (ns.GetPrefix().Length > 0) {
					builder.Append(" xmlns:" + ns.GetPrefix() + "=\"" + ns.GetNamespaceUri() + "\"");
				} else {
					builder.Append(" xmlns=\"" + ns.GetNamespaceUri() + "\"");
				}
			}

			builder.Append(">" + reader.GetRange(node.End, node.Line) + "</item>");

			xml = builder.GetText();
		}

		/// <summary>Gets the RSS item formatted text.</summary>
		public string GetXml() {
			// The cache is reused until a setter marks the item dirty; WriteTo then clears the
			// flag.
			if (IsDirty) {
				Support.TextBuilder output = new Support.TextBuilder();
				WriteTo(output);
				xml = output.GetText();
			}

			return xml;
		}

		/// <summary>Sets the RSS item formatted text.</summary>
		public void LoadXml(string text) {
			// Reset clears the name "item", then LoadFrom takes the name and attributes from the
			// parsed root, loading the root's own text without its children; each child becomes a
			// FeedElement whose text includes its nested markup.
			Reset();
			LenientXmlReader reader = new LenientXmlReader(this, new Object());
			reader.ParseText(text, true);
			XPathNode root = reader.RootNode;
			LoadFrom(reader, root, false);
			for (XPathNode child = root.GetFirstChild(); child != null; child = child.GetNextSibling()) {
				FeedElement element = new FeedElement(reader, child, true);
				if (element != null) {
					Add(element);
				}
			}

			// The given text becomes the cache unchanged, so GetXml returns it exactly until the
			// next edit.
			xml = text;
			IsDirty = false;
		}

		public string GetAuthor() {
			return GetValue(TagAuthor);
		}

		public string GetCategory() {
			return GetValue(TagCategory);
		}

		public string GetCategoryDomain() {
			return GetValue(TagCategoryDomain);
		}

		public string GetComments() {
			return GetValue(TagComments);
		}

		public string GetDescription() {
			return GetValue(TagDescription);
		}

		public string GetEnclosureLength() {
			return GetValue(TagEnclosureLength);
		}

		public string GetEnclosureType() {
			return GetValue(TagEnclosureType);
		}

		public string GetEnclosureUrl() {
			return GetValue(TagEnclosureUrl);
		}

		public string GetGuid() {
			return GetValue(TagGuid);
		}

		public bool IsPermaLink() {
			// The attribute wins when present, and only the exact string "true" counts as true;
			// otherwise the last stored flag, true by default, is returned.
			if (GetValue(TagGuidIsPermaLink).Length > 0) {
				permaLink = GetValue(TagGuidIsPermaLink).Equals("true");
			}
			return permaLink;
		}

		public string GetLink() {
			return GetValue(TagLink);
		}

		public string GetPubDate() {
			return GetValue(TagPubDate);
		}

		public string GetSource() {
			return GetValue(TagSource);
		}

		public string GetSourceUrl() {
			return GetValue(TagSourceUrl);
		}

		public string GetTitle() {
			return GetValue(TagTitle);
		}

		public void SetAuthor(string value) {
			SetValue(TagAuthor, value);
		}

		public void SetCategory(string value) {
			SetValue(TagCategory, value);
		}

		public void SetCategoryDomain(string value) {
			SetValue(TagCategoryDomain, value);
		}

		public void SetComments(string value) {
			SetValue(TagComments, value);
		}

		public void SetDescription(string value) {
			SetValue(TagDescription, value);
		}

		public void SetEnclosureLength(string value) {
			SetValue(TagEnclosureLength, value);
		}

		public void SetEnclosureType(string value) {
			SetValue(TagEnclosureType, value);
		}
		public void SetEnclosureUrl(string value) {
			SetValue(TagEnclosureUrl, value);
		}
		public void SetGuid(string value) {
			SetValue(TagGuid, value);
			// An empty guid sets isPermaLink to an empty string instead of removing it, and
			// WriteAttributes still writes that attribute.
			if (value.Length == 0) {
				SetValue(TagGuidIsPermaLink, "");
				return;
			}

			SetValue(TagGuidIsPermaLink, permaLink ? "true" : "false");
		}
		public void SetPermaLink(bool value) {
			permaLink = value;
			// The flag is always stored but reaches the attribute only when a guid exists; SetGuid
			// applies it later otherwise.
			if (GetGuid().Length > 0) {
				SetValue(TagGuidIsPermaLink, value ? "true" : "false");
			}
		}

		public void SetLink(string value) {
			SetValue(TagLink, value);
		}

		public void SetPubDate(string value) {
			SetValue(TagPubDate, value);
		}

		public void SetSource(string value) {
			SetValue(TagSource, value);
		}

		public void SetSourceUrl(string value) {
			SetValue(TagSourceUrl, value);
		}

		public void SetTitle(string value) {
			SetValue(TagTitle, value);
		}

		public void SetTrailingText(string value) {
			trailingText = value;
			// Trailing text is only emitted by WriteBody, so the item is marked dirty to make
			// GetXml rebuild.
			IsDirty = true;
		}

		public override object Clone2() {
			// The copy starts from the default constructor, and its three empty children are
			// cleared; only the children (cloned when ICloneable) and the trailing text are
			// carried over, and the copy stays dirty.
			RssItem copy = new RssItem();
			copy.Clear();
			for (int i = 0; i < GetCount(); i++) {
				if (GetItem(i) is ICloneable) {
					copy.Add(((FeedElement)GetItem(i)).Clone());
				} else {
					copy.Add(GetItem(i));
				}
			}

			copy.SetTrailingText(trailingText);
			return copy;
		}

		public override void WriteBody (Support.TextBuilder output) {
			base.WriteBody (output);
			// Trailing text goes after all children and before the closing item tag, followed by
			// CRLF.
			if (trailingText.Length > 0) {
				output.Append(trailingText + "\r\n");
			}
		}

	}
}
