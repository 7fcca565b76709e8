/*
 * Holds one XML entry as a tree of XPathNode children under an entry element, and lets callers
 * read and write its fields by short paths such as "author/name" or "link@href". GetValue and
 * SetValue walk the path; SetValue creates missing elements and sends an empty value to
 * RemoveValue, which also prunes elements left empty. Title, content, summary and rights also
 * carry a type attribute, which SetTypeAttribute keeps in step using the tree or a per-field
 * fallback kind. GetXml serializes the tree through WriteEntry, WriteChildren and WriteText, and
 * caches the text until IsDirty is set; LoadXml replaces the tree from text and seeds that cache.
 */
using System;
using Support;
using Asn1Codec;

namespace Asn1Codec
{
	internal class AtomEntry3 : CloneableBase
	{
		public AtomEntry3(string title) : this(title, "", "") { }
		public AtomEntry3(string title, string content) : this(title, content, "") { }
		/// <summary>
		/// Each convenience constructor ends here: it builds a fresh empty entry with no parent,
		/// then sets the three fields through the normal setters, so each non-empty text gets its
		/// type attribute and an empty string creates nothing.
		/// </summary>
		public AtomEntry3(string title, string content, string linkHref) : this((XPathNode) null, (XPathNode) null, - 1, "")
		{
			SetTitle(title);
			SetContent(content);
			SetLinkHref(linkHref);
		}
	
		// Constants
		public const string AtomNamespace = "http://www.w3.org/2005/Atom";

		/// <summary>
		/// Numeric kinds for text constructs; TypeToString and ParseType map 0..3 to "text",
		/// "html", "xhtml" and "application/xml" and back.
		/// </summary>
		protected internal const int TextKind = 0;
		protected internal const int HtmlKind = 1;
		protected internal const int XhtmlKind = 2;
		protected internal const int XmlKind = 3;

		/// <summary>
		/// Field paths: "/" separates nested child elements, and an "@" after an element name
		/// selects that element's attribute instead of its text. An "@" at position 0 is not
		/// treated as a marker, because the walkers test IndexOf("@") &gt; 0.
		/// </summary>
		public const string AuthorEmailPath = "author/email";
		public const string AuthorNamePath = "author/name";
		public const string AuthorUriPath = "author/uri";
		public const string CategoryLabelPath = "category@label";
		public const string CategorySchemePath = "category@scheme";
		public const string CategoryTermPath = "category@term";
		public const string ContentPath = "content";
		public const string ContentTypePath = "content@type";
		public const string ContributorEmailPath = "contributor/email";
		public const string ContributorNamePath = "contributor/name";
		public const string ContributorUriPath = "contributor/uri";
		public const string CopyrightPath = "copyright";
		public const string CreatedPath = "created";
		public const string IdPath = "id";
		public const string IssuedPath = "issued";
		public const string LinkHrefPath = "link@href";
		public const string LinkHreflangPath = "link@hreflang";
		public const string LinkLengthPath = "link@length";
		public const string LinkRelPath = "link@rel";
		public const string LinkTitlePath = "link@title";
		public const string LinkTypePath = "link@type";
		public const string ModifiedPath = "modified";
		public const string PublishedPath = "published";
		public const string RightsPath = "rights";
		public const string RightsTypePath = "rights@type";
		public const string SourcePath = "source";
		public const string SummaryPath = "summary";
		public const string SummaryTypePath = "summary@type";
		public const string TitlePath = "title";
		public const string TitleTypePath = "title@type";
		public const string UpdatedPath = "updated";
		
		// instance/member variables
		private int contentType;
		/// <summary>
		/// These are the fallback kinds used by the Get*Type methods when the element has no type
		/// attribute. They start at 0 (text) and change only through the Set*Type methods.
		/// </summary>
		private int rightsType;
		private int summaryType;
		private int titleType;
		/// <summary>
		/// Root of the entry tree; every path lookup and the serializer start from here.
		/// </summary>
		protected internal XPathNode EntryElement;
		/// <summary>
		/// Containing element when the entry sits inside a larger document. When it is null,
		/// WriteEntry emits a standalone document with an XML declaration. LoadXml needs it
		/// non-null when InsertIndex is set.
		/// </summary>
		private XPathNode parentNode;


		// Instance construction
		public AtomEntry3() : this(null,null,-1,"") { }

		/// <summary>
		/// With no element given, a new "entry" node is made under parentElement. Non-empty xml
		/// marks the entry clean, so GetXml returns that text unchanged until a setter runs. With
		/// empty xml, IsDirty keeps its initial true and the first GetXml serializes the tree.
		/// </summary>
		public AtomEntry3(XPathNode entryElement, XPathNode parentElement, int insertIndex, string xml)
		{
			if (entryElement == null)
			{
				entryElement = new XPathNode(parentElement,
					"",
					"entry",
					"",
					"entry",
					new ObjectList(), new ObjectList(), -1, -1);
			}
			EntryElement = entryElement;
			parentNode = parentElement;
			InsertIndex = insertIndex;
			if (xml.Length > 0)
			{
				IsDirty = false;
			}
			cachedXml = xml;
		}
		
		/// <summary>
		/// Position at which LoadXml inserts the parsed root into the parent; -1 skips the insert.
		/// </summary>
		public int InsertIndex = -1;

		public XPathNode GetEntryElement()
		{
			return EntryElement;
		}
		public XPathNode GetParentElement()
		{
			return parentNode;
		}
		public void SetParentElement(XPathNode parent)
		{
			parentNode = parent;
		}
		/// <summary>
		/// Replaces the list reference; its NamespaceNode items become xmlns attributes on the
		/// entry tag that WriteEntry writes.
		/// </summary>
		public void SetNamespaceDeclarations(ObjectList declarations)
		{
			namespaceDeclarations = declarations;
		}
	
		/// <summary>
		/// Linear search by local name only: prefixes are ignored, the first match wins, and null
		/// means no match.
		/// </summary>
		protected internal PrefixedAttribute FindAttribute(ObjectList attributes, string name)
		{
			for (int i = 0; i < attributes.GetCount(); i++)
			{
				if (((PrefixedAttribute) attributes.GetItem(i)).GetLocalName().Equals(name))
				{
					return (PrefixedAttribute) attributes.GetItem(i);
				}
			}
			return null;
		}
	
		/// <summary>
		/// Expects an "element@attribute" path; for "content@type" it finds the content child and
		/// parses its type attribute. It returns -1 when the element or attribute is missing, so
		/// callers can tell absence apart from a parsed kind; ParseType itself maps any unknown
		/// value to 0.
		/// </summary>
		public int GetAttributeContentType(string path)
		{
			XPathNode node = EntryElement;
			string attribute = "";
			attribute = CodecUtilities.SubstringFrom(path, path.IndexOf("@", StringComparison.Ordinal) + 1);
			path = CodecUtilities.SubstringRange(path, 0, path.IndexOf("@", StringComparison.Ordinal));
			node = node.FindByName(path);
			if (node == null || this.FindAttribute(node.Attributes, attribute) == null)
			{
				return -1;
			}
			return ParseType(this.FindAttribute(node.Attributes, attribute).GetValue());
		}
	
		/// <summary>
		/// Each "/" segment steps down one child by name, so "author/name" reads the name element
		/// under author. A segment like "link@href" steps into link and remembers href, so the
		/// attribute value is returned instead of the element text. Any missing step yields an
		/// empty string, which looks the same as an empty value.
		/// </summary>
		public virtual string GetValue(string path)
		{
			string[] parts = CodecUtilities.SplitByChars(path, "/");
			XPathNode node = EntryElement;
			string attribute = "";
			for (int i = 0; i < parts.Length; i++)
			{
				string part = parts[i];
				if (part.IndexOf("@", StringComparison.Ordinal) > 0)
				{
					attribute = CodecUtilities.SubstringFrom(part, part.IndexOf("@", StringComparison.Ordinal) + 1);
					part = CodecUtilities.SubstringRange(part, 0, part.IndexOf("@", StringComparison.Ordinal));
				}
				node = node.FindByName(part);
				if (node == null)
				{
					return "";
				}
			}
			if (attribute.Length > 0)
			{
				if (this.FindAttribute(node.Attributes, attribute) == null)
				{
					return "";
				}
				return this.FindAttribute(node.Attributes, attribute).GetValue();
			}
			return node.GetText();
		}
		
		public string GetAuthorEmail()
		{
			return GetValue(AuthorEmailPath);
		}
		public string GetAuthorName()
		{
			return GetValue(AuthorNamePath);
		}
		public string GetAuthorUri()
		{
			return GetValue(AuthorUriPath);
		}
		public string GetCategoryLabel()
		{
			return GetValue(CategoryLabelPath);
		}
		public string GetCategoryScheme()
		{
			return GetValue(CategorySchemePath);
		}
		public virtual string GetCategoryTerm()
		{
			return GetValue(CategoryTermPath);
		}
		public string GetContent()
		{
			return GetValue(ContentPath);
		}
		public int GetContentType()
		{
			// An explicit type attribute in the tree wins; otherwise the result is the value last
			// passed to SetContentType, or 0 if it was never set. The other Get*Type methods
			// follow the same rule.
			int type = GetAttributeContentType(ContentTypePath);
			if (type != - 1)
			{
				return type;
			}
			return contentType;
		}
		public string GetContributorEmail()
		{
			return GetValue(ContributorEmailPath);
		}
		public string GetContributorName()
		{
			return GetValue(ContributorNamePath);
		}
		public string GetContributorUri()
		{
			return GetValue(ContributorUriPath);
		}
		public string GetCopyright()
		{
			return GetValue(CopyrightPath);
		}
		public string GetCreated()
		{
			return GetValue(CreatedPath);
		}
		public virtual string GetId()
		{
			return GetValue(IdPath);
		}
		public string GetIssued()
		{
			return GetValue(IssuedPath);
		}
		public string GetLinkHref()
		{
			return GetValue(LinkHrefPath);
		}
		public string GetLinkHreflang()
		{
			return GetValue(LinkHreflangPath);
		}
		public string GetLinkLength()
		{
			return GetValue(LinkLengthPath);
		}
		public string GetLinkRel()
		{
			return GetValue(LinkRelPath);
		}
		public string GetLinkTitle()
		{
			return GetValue(LinkTitlePath);
		}
		public string GetLinkType()
		{
			return GetValue(LinkTypePath);
		}
		public string GetModified()
		{
			return GetValue(ModifiedPath);
		}
		public string GetPublished()
		{
			return GetValue(PublishedPath);
		}
		public string GetRights()
		{
			return GetValue(RightsPath);
		}
		public int GetRightsType()
		{
			int type = GetAttributeContentType(RightsTypePath);
			if (type != - 1)
			{
				return type;
			}
			return rightsType;
		}
		public string GetSource()
		{
			return GetValue(SourcePath);
		}
		public string GetSummary()
		{
			return GetValue(SummaryPath);
		}
		public int GetSummaryType()
		{
			int type = GetAttributeContentType(SummaryTypePath);
			if (type != - 1)
			{
				return type;
			}
			return summaryType;
		}
		public virtual string GetTitle()
		{
			return GetValue(TitlePath);
		}
		public int GetTitleType()
		{
			int type = GetAttributeContentType(TitleTypePath);
			if (type != - 1)
			{
				return type;
			}
			return titleType;
		}
		public string GetUpdated()
		{
			return GetValue(UpdatedPath);
		}
		public void SetAuthorEmail(string value)
		{
			SetValue(AuthorEmailPath, value);
		}
		public void SetAuthorName(string value)
		{
			SetValue(AuthorNamePath, value);
		}
		public void SetAuthorUri(string value)
		{
			SetValue(AuthorUriPath, value);
		}
		public void SetCategoryLabel(string value)
		{
			SetValue(CategoryLabelPath, value);
		}
		public void SetCategoryScheme(string value)
		{
			SetValue(CategorySchemePath, value);
		}
		public void SetCategoryTerm(string value)
		{
			SetValue(CategoryTermPath, value);
		}
		public void SetContent(string value)
		{
			SetValue(ContentPath, value);
			// This runs after SetValue, so it sees the element just created or removed. New
			// content has no type attribute yet, so GetContentType falls back to the field and
			// even plain content gets type="text" written. An empty value passes remove = true,
			// which asks RemoveByPath to drop the content element.
			SetTypeAttribute(ContentTypePath, GetContentType(), value.Length == 0);
		}
		public void SetContentType(int type)
		{
			contentType = type;
			// If no content element exists yet, SetTypeAttribute writes nothing, but the field
			// keeps the kind so a later SetContent still applies it.
			SetTypeAttribute(ContentTypePath, type, false);
		}
		public void SetContributorEmail(string value)
		{
			SetValue(ContributorEmailPath, value);
		}
		public void SetContributorName(string value)
		{
			SetValue(ContributorNamePath, value);
		}
		public void SetContributorUri(string value)
		{
			SetValue(ContributorUriPath, value);
		}
		public void SetCopyright(string value)
		{
			SetValue(CopyrightPath, value);
		}
		public void SetCreated(string value)
		{
			SetValue(CreatedPath, value);
		}
		public void SetId(string value)
		{
			SetValue(IdPath, value);
		}
		public void SetIssued(string value)
		{
			SetValue(IssuedPath, value);
		}
		public void SetLinkHref(string value)
		{
			SetValue(LinkHrefPath, value);
		}
		public void SetLinkHreflang(string value)
		{
			SetValue(LinkHreflangPath, value);
		}
		public void SetLinkLength(string value)
		{
			SetValue(LinkLengthPath, value);
		}
		public void SetLinkRel(string value)
		{
			SetValue(LinkRelPath, value);
		}
		public void SetLinkTitle(string value)
		{
			SetValue(LinkTitlePath, value);
		}
		public void SetLinkType(string value)
		{
			SetValue(LinkTypePath, value);
		}
		public void SetModified(string value)
		{
			SetValue(ModifiedPath, value);
		}
		public void SetPublished(string value)
		{
			SetValue(PublishedPath, value);
		}
		public void SetRights(string value)
		{
			SetValue(RightsPath, value);
			SetTypeAttribute(RightsTypePath, GetRightsType(), value.Length == 0);
		}
		public void SetRightsType(int type)
		{
			rightsType = type;
			SetTypeAttribute(RightsTypePath, type, false);
		}
		public void SetSource(string value)
		{
			SetValue(SourcePath, value);
		}
		public void SetSummary(string value)
		{
			SetValue(SummaryPath, value);
			SetTypeAttribute(SummaryTypePath, GetSummaryType(), value.Length == 0);
		}
		public void SetSummaryType(int type)
		{
			summaryType = type;
			SetTypeAttribute(SummaryTypePath, type, false);
		}
		public void SetTitle(string value)
		{
			SetValue(TitlePath, value);
			SetTypeAttribute(TitleTypePath, GetTitleType(), value.Length == 0);
		}
		public void SetTitleType(int type)
		{
			titleType = type;
			SetTypeAttribute(TitleTypePath, type, false);
		}
		public void SetUpdated(string value)
		{
			SetValue(UpdatedPath, value);
		}
	
		/// <summary>
		/// Splits the path at "@" in the same way as GetAttributeContentType, then creates or
		/// overwrites the attribute on an existing element. It never creates the element; when the
		/// element is absent it returns without touching IsDirty. A kind outside 0..3 is written as
		/// an empty string, which ParseType reads back as 0.
		/// </summary>
		private void SetTypeAttribute(string path, int type, bool remove)
		{
			XPathNode node = EntryElement;
			string attribute = "";
			attribute = CodecUtilities.SubstringFrom(path, path.IndexOf("@", StringComparison.Ordinal) + 1);
			path = CodecUtilities.SubstringRange(path, 0, path.IndexOf("@", StringComparison.Ordinal));
			// With remove set, the element is handed to RemoveByPath first; if that removed it,
			// the lookup below finds nothing and the method returns.
			if (remove)
			{
				EntryElement.RemoveByPath(path);
			}
			if (node.FindByName(path) != null)
			{
				node = node.FindByName(path);
			}
			else
			{
				return;
			}
			PrefixedAttribute typeAttribute = null;
			typeAttribute = this.FindAttribute(node.Attributes, attribute);
			if (typeAttribute == null)
			{
				typeAttribute = new PrefixedAttribute(attribute, "", "", this.TypeToString(type));
				node.Attributes.Add(typeAttribute);
			}
			else
			{
				typeAttribute._bI = this.TypeToString(type);
			}
			IsDirty = true;
		}
	
		/// <summary>
		/// An empty value is handled as a removal through RemoveValue rather than stored as empty
		/// text.
		/// </summary>
		public virtual void SetValue(string path, string value)
		{
			if (value.Length == 0)
			{
				RemoveValue(path);
				return;
			}
			string[] parts = CodecUtilities.SplitByChars(path, "/");
			XPathNode node = EntryElement;
			string attribute = "";
			for (int i = 0; i < parts.Length; i++)
			{
				string part = parts[i];
				if (part.IndexOf("@", StringComparison.Ordinal) > 0)
				{
					attribute = CodecUtilities.SubstringFrom(part, part.IndexOf("@", StringComparison.Ordinal) + 1);
					part = CodecUtilities.SubstringRange(part, 0, part.IndexOf("@", StringComparison.Ordinal));
				}
				// Missing elements along the path are created in the namespace constant and
				// appended. For example, SetValue("author/email", v) on an empty entry builds
				// author and then email under it.
				if (node.FindByName(part) != null)
				{
					node = node.FindByName(part);
				}
				else
				{
					XPathNode child = new XPathNode();
					child.SetInfo("", part, AtomNamespace);
					node.AppendChild(child);
					node = node.FindByName(part);
				}
			}
			if (attribute.Length > 0)
			{
				PrefixedAttribute existing = null;
				existing = this.FindAttribute(node.Attributes, attribute);
				if (existing == null)
				{
					existing = new PrefixedAttribute(attribute, "", "", value);
					node.Attributes.Add(existing);
					IsDirty = true;
					return;
				}
				existing._bI = value;
				IsDirty = true;
				return;
			}
			node.SetText(value);
			IsDirty = true;
		}
		
		/// <summary>
		/// Walks the path without creating anything and returns at the first missing element, so
		/// removing an absent field changes nothing and leaves IsDirty alone.
		/// </summary>
		private void RemoveValue(string path)
		{
			string[] parts = CodecUtilities.SplitByChars(path, "/");
			XPathNode node = EntryElement;
			string attribute = "";
			for (int i = 0; i < parts.Length; i++)
			{
				string part = parts[i];
				if (part.IndexOf("@", StringComparison.Ordinal) > 0)
				{
					attribute = CodecUtilities.SubstringFrom(part, part.IndexOf("@", StringComparison.Ordinal) + 1);
					part = CodecUtilities.SubstringRange(part, 0, part.IndexOf("@", StringComparison.Ordinal));
				}
				if (node.FindByName(part) != null)
				{
					node = node.FindByName(part);
				}
				else
				{
					return;
				}
			}
			if (attribute.Length > 0)
			{
				PrefixedAttribute existing = null;
				existing = this.FindAttribute(node.Attributes, attribute);
				if (existing == null)
				{
					return;
				}
				node.Attributes.Remove(existing);
			}
			// The loop runs once per path segment and moves one level up each time. A node is
			// unlinked when it has no children and no attributes other than "type". Clearing
			// "link@href" removes href, then unlinks link if only a type attribute or none
			// remains; if rel is still set, link stays. Clearing "author/email" unlinks email,
			// then author too if email was its only child.
			for (int i = parts.Length - 1; i >= 0; i--)
			{
				if (node.GetChildCount() != 0 || node.Attributes.GetCount() != 0 && ! HasOnlyTypeAttributes(node.Attributes))
				{
					break;
				}
				XPathNode emptyNode = node;
				node = node.GetParent();
				node.Unlink(emptyNode);
			}
			IsDirty = true;
		}
		
		/// <summary>
		/// True when every attribute is named "type", and also for an empty list. Such an element
		/// only describes the kind of its text, so pruning treats it as empty.
		/// </summary>
		private bool HasOnlyTypeAttributes(ObjectList attributes)
		{
			bool onlyType = true;
			for (int i = 0; i < attributes.GetCount(); i++)
			{
				if (! ((PrefixedAttribute) attributes.GetItem(i)).GetLocalName().Equals("type"))
				{
					onlyType = false;
				}
			}
			return onlyType;
		}

		
		private ObjectList namespaceDeclarations = new ObjectList();
		/// <summary>
		/// Last XML produced or loaded; GetXml returns it while IsDirty is false and the text is
		/// non-empty.
		/// </summary>
		private string cachedXml = "";
		/// <summary>
		/// SetValue, RemoveValue and SetTypeAttribute set this to true, and GetXml and LoadXml
		/// clear it. It is public, so callers can force the tree to be written again.
		/// </summary>
		public bool IsDirty = true;
		/// <summary>
		/// An entry with no child elements serializes to an empty string rather than a bare entry
		/// tag. Otherwise the tree is written fresh only when it is dirty or nothing is cached, and
		/// that text is kept for the next call.
		/// </summary>
		public virtual string GetXml()
		{
			if (EntryElement == null || EntryElement.GetChildCount() == 0)
			{
				return "";
			}
			if (IsDirty || cachedXml == null || cachedXml.Length <= 0)
			{
				ByteBuffer buffer = new ByteBuffer();
				this.WriteEntry(buffer);
				cachedXml = buffer._ycC();
			}
			IsDirty = false;
			return cachedXml;
		}
		/// <summary>
		/// Parses xml with LenientXmlReader, passing this entry and a fresh object; it calls _uR
		/// with the namespace constant and _lFA with the text, then adopts reader.RootNode as the
		/// entry. When InsertIndex is set, the root is also placed into parentNode at that index.
		/// The loaded text becomes the cache, so GetXml returns it verbatim until a setter marks
		/// the entry dirty.
		/// </summary>
		public virtual void LoadXml(string xml)
		{
			LenientXmlReader reader = new LenientXmlReader(this, new object());
			reader._uR(AtomNamespace);
			reader._lFA(xml, true, false);
			if (InsertIndex > - 1)
			{
				parentNode.InsertAt(reader.RootNode, InsertIndex);
			}
			EntryElement = reader.RootNode;
			cachedXml = xml;
			IsDirty = false;
		}

		/// <summary>
		/// Without a parent, the output starts with an XML declaration and the entry tag is not
		/// indented; inside a parent it is indented one tab. Lines break with CR LF. A declaration
		/// whose prefix is "xmlns" is the default namespace and is written as xmlns="uri"; any
		/// other prefix p gives xmlns:p="uri".
		/// </summary>
		public void WriteEntry(ByteBuffer buffer)
		{
			string indent = "";
			if (parentNode == null)
			{
				buffer.AppendString("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
			}
			else
			{
				indent = "\t";
			}
			buffer.AppendString("\r\n" + indent + "<entry");
			for (int i = 0; i < namespaceDeclarations.GetCount(); i++)
			{
				NamespaceNode declaration = (NamespaceNode) namespaceDeclarations.GetItem(i);
				buffer.AppendString(" xmlns");
				if (! declaration.GetPrefix().Equals("xmlns"))
				{
					buffer.AppendString(":");
					buffer.AppendString(declaration.GetPrefix());
				}
				buffer.AppendString("=\"");
				buffer.AppendString(declaration.GetNamespaceUri());
				buffer.AppendString("\"");
			}
			buffer.AppendString(">");
			this.WriteChildren(EntryElement, buffer, indent + "\t");
			buffer.AppendString("\r\n" + indent + "</entry>");
		}
		
		/// <summary>
		/// Recursive, one tab deeper per level. An element with neither children nor text
		/// self-closes, as in &lt;id/&gt;. One with children closes on its own line after them. One
		/// with only text gets it inline through WriteText, as in &lt;title
		/// type="text"&gt;Hi&lt;/title&gt;.
		/// </summary>
		private void WriteChildren(XPathNode element, ByteBuffer buffer, string indent)
		{
			for (int i = 0; i < element.GetChildCount(); i++)
			{
				XPathNode child = element.GetChildAt(i);
				// GetPrefix is used as the element name here. Attribute values are escaped,
				// quotes included.
				buffer.AppendString("\r\n" + indent + "<" + child.GetPrefix());
				for (int j = 0; j < child.Attributes.GetCount(); j++)
				{
					PrefixedAttribute attribute = (PrefixedAttribute) child.Attributes.GetItem(j);
					// Prefixed attributes are written as prefix:name, the rest by local name
					// alone.
					string name = attribute.GetPrefix().Length > 0 ? attribute.GetPrefix() + ":" + attribute.GetLocalName() : attribute.GetLocalName();
					buffer.AppendString(" " + name + "=\"" + EscapeXml(attribute.GetValue(), true) + "\"");
				}
				if (child.GetChildCount() == 0 && child.GetText().Length == 0)
				{
					buffer.AppendString("/>");
				}
				else
				{
					buffer.AppendString(">");
					if (child.GetChildCount() > 0)
					{
						this.WriteChildren(child, buffer, indent + "\t");
						buffer.AppendString("\r\n" + indent + "</" + child.GetPrefix() + ">");
					}
					else if (child.GetText().Length > 0)
					{
						this.WriteText(child, buffer);
						buffer.AppendString("</" + child.GetPrefix() + ">");
					}
				}
			}
		}
		
		/// <summary>
		/// The type attribute decides how text is written. With no type attribute the text goes out
		/// raw. "text", "html" and any unrecognised value (ParseType gives 0) are escaped, and
		/// "application/xml" is raw.
		/// </summary>
		private void WriteText(XPathNode element, ByteBuffer buffer)
		{
			if (this.FindAttribute(element.Attributes, "type") == null)
			{
				buffer.AppendString(element.GetText());
				return;
			}
			string type = this.FindAttribute(element.Attributes, "type").GetValue();
			switch (ParseType(type))
			{
			case 0:
			case 1:
				buffer.AppendString(EscapeXml(element.GetText(), false));
				return;
			case 2:
				string text = element.GetText();
				// Wraps the text in an XHTML-namespaced div unless "div" appears before the first
				// ">". "<div>hi</div>" (">" at 4, "div" at 1) is left alone, while "plain" or
				// "<p>div</p>" (">" at 2, "div" at 3) is wrapped. Text containing "div" but no ">"
				// is also wrapped, because -1 is below any index.
				if (text.IndexOf("div", StringComparison.Ordinal) < 0 || text.IndexOf(">", StringComparison.Ordinal) < text.IndexOf("div", StringComparison.Ordinal))
				{
					text = "<div xmlns=\"http://www.w3.org/1999/xhtml\">" + text + "</div>";
				}
				buffer.AppendString(text);
				return;
			case 3:
			default:
				buffer.AppendString(element.GetText());
				return;
			}
		}
		
		/// <summary>
		/// Always escapes &lt;, &gt; and &amp;; double quotes are escaped only when escapeQuotes is
		/// true, as for attribute values, and apostrophes pass through. In an attribute, a&lt;b
		/// &amp; "c" becomes a&amp;lt;b &amp;amp; &amp;quot;c&amp;quot;.
		/// </summary>
		private static string EscapeXml(string text, bool escapeQuotes)
		{
			TextBuilder builder = new TextBuilder();
			for (int i = 0; i < text.Length; i++)
			{
				char c = text[i];
				switch (c)
				{
				case '<':
					builder.Append("&lt;");
					continue;
				case '>':
					builder.Append("&gt;");
					continue;
				case '&':
					builder.Append("&amp;");
					continue;
				case '"':
					if (escapeQuotes)
					{
						builder.Append("&quot;");
						continue;
					}
					builder.Append(c);
					continue;
				}
				builder.Append(c);
			}
			return builder.GetText();
		}

		
		/// <summary>
		/// Inverse of ParseType for 0..3; any other kind gives an empty string.
		/// </summary>
		private string TypeToString(int type)
		{
			switch (type)
			{
			case 0:
				return "text";
			case 1:
				return "html";
			case 2:
				return "xhtml";
			case 3:
				return "application/xml";
			default:
				return "";
			}
		}

		/// <summary>
		/// Case-insensitive, so "HTML" reads as 1; "text", an empty string and any other value all
		/// give 0.
		/// </summary>
		private int ParseType(string type)
		{
			if (CodecUtilities.EqualsIgnoreCase(type, "html"))
			{
				return 1;
			}
			if (CodecUtilities.EqualsIgnoreCase(type, "xhtml"))
			{
				return 2;
			}
			if (CodecUtilities.EqualsIgnoreCase(type, "application/xml"))
			{
				return 3;
			}
			return 0;
		}

		/// <summary>
		/// MemberwiseClone makes a shallow copy. Both objects share the same EntryElement tree,
		/// parent and namespace list, while IsDirty, cachedXml and the kind fields are copied as
		/// separate values.
		/// </summary>
		public override object Clone()
		{
			return this.MemberwiseClone();
		}
	}
}
