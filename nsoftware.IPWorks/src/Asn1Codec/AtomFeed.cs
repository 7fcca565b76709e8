/*
 * Keeps an Atom feed as an XPathNode tree and reads, writes and removes its fields through short
 * path strings such as "author/name" or "link@href", where a trailing "@name" picks an attribute
 * of the last element. Getters go through ReadValue. Setters go through SetValue, which builds
 * missing elements on the way down, or through RemoveValue when the value is empty, which also
 * prunes elements left with no children or attributes. The text-construct type of title, subtitle,
 * rights and content is held both in an int field and in a "type" attribute, and the attribute
 * wins when present. WriteFeed serializes the root's children in two passes so entry elements
 * follow every other feed element.
 */
using System;
			using System.Collections.Generic;
using System.Text;
using Support;

namespace Asn1Codec{
/// <summary>
/// Cloning is a MemberwiseClone, so a clone shares the same root tree with the original and only
/// the int type fields become independent copies.
/// </summary>
internal class AtomFeed:CloneableBase
	{
		// entry binding
		private const string EntryName = "entry";

		// text construct types
		private const int TypeText = 0; //text
		/// <summary>
		/// These codes are what the *Type getters return. ParseType maps any value other than
		/// "html" or "xhtml", compared case-insensitively, to TypeText, and TypeToString turns
		/// codes outside 0 to 2 into an empty string.
		/// </summary>
		private const int TypeHtml = 1;  //html
		private const int TypeXhtml = 2;	//xhtml

		/// <summary>
		/// Paths are relative to the root feed node and always take the first matching element, so
		/// "category@term" reads the term attribute of the first category child.
		/// </summary>
		public const string AuthorEmailPath = "author/email";
		public const string AuthorNamePath = "author/name";
		public const string AuthorUriPath = "author/uri";
		public const string CategoryLabelPath = "category@label";
		public const string CategorySchemePath = "category@scheme";
		public const string CategoryTermPath = "category@term";
		public const string ContentTypePath = "content@type";
		public const string ContributorEmailPath = "contributor/email";
		public const string ContributorNamePath = "contributor/name";
		public const string ContributorUriPath = "contributor/uri";
		public const string GeneratorPath = "generator";
		public const string IconPath = "icon";
		public const string IdPath = "id";
		public const string LinkHrefPath = "link@href";
		public const string LinkHreflangPath = "link@hreflang";
		public const string LinkLengthPath = "link@length";
		public const string LinkRelPath = "link@rel";
		public const string LinkTitlePath = "link@title";
		public const string LinkTypePath = "link@type";
		public const string LogoPath = "logo"; 
		public const string RightsPath = "rights";
		public const string RightsTypePath = "rights@type";
		public const string SubtitlePath = "subtitle";
		public const string SubtitleTypePath = "subtitle@type";
		public const string TitlePath = "title";
		public const string TitleTypePath = "title@type";
		public const string UpdatedPath = "updated";

		// internal state
		private int contentType;
		/// <summary>
		/// Fallback types returned only when the element has no type attribute. The *Type setters
		/// store them even when the element does not exist yet, and SetTitle, SetSubtitle and
		/// SetRights later write them as the attribute once the element has been created.
		/// </summary>
		private int rightsType;
		private int subtitleType;
		private int titleType;

		// feed node
		private XPathNode root;

		public bool HasChanges;

		public AtomFeed()
		{
			root=new XPathNode();
			// The root's children are the feed-level elements that the path constants address, and
			// the root itself is never written by WriteFeed.
			root.SetBaseUri("feed");
		}

		/// <summary>
		/// Only the tree is replaced. The fallback type fields keep their earlier values and still
		/// apply to elements in the new tree that lack a type attribute.
		/// </summary>
		public void SetRoot(XPathNode node)
		{
			root=node;
		}
		
		public XPathNode GetRoot()
		{
			return root;
		}

		// private-ish functions----------------------------------------------------------------
		protected internal PrefixedAttribute	FindAttribute(ObjectList attributes, string name)
		{
			for (int i=0;i<attributes.GetCount();i++)
			{
				if (((PrefixedAttribute)attributes.GetItem(i)).GetLocalName().Equals(name)) { return (PrefixedAttribute)attributes.GetItem(i); }
			} 
			return null;
		}

		/// <summary>
		/// Splits around the '@': "title@type" becomes element "title" and attribute "type". Only a
		/// direct child of the root is looked up, and any attribute value other than html or xhtml
		/// parses as text (0), so -1 means only that the element or the attribute is absent.
		/// </summary>
		private int GetTypeAttribute(string path)
		{ // returns -1 if the attribute does not exist
			XPathNode node=root;
			string attributeName="";
			attributeName=CodecUtilities.SubstringFrom(path,path.IndexOf("@", System.StringComparison.Ordinal)+1);
			path=CodecUtilities.SubstringRange(path,0,path.IndexOf("@", System.StringComparison.Ordinal));
			node=node.FindByName(path);
			if (node==null || FindAttribute(node.Attributes,attributeName)==null) {return -1;}
			return ParseType(FindAttribute(node.Attributes,attributeName).GetValue());
		}

		// protected
		protected internal string ReadValue(string path)
		{
			// Each '/' segment moves one level down through FindByName. A segment whose '@'
			// follows '[' holds a predicate: for "link[@rel]@href" the first '@' is at 5, after
			// '[', so the later '@' at 10 splits off "href", and "link[@rel]" is resolved through
			// SelectNodeCore. Because the check is at>0, a leading '@' is not taken as an
			// attribute separator.
			string[] parts=CodecUtilities.SplitByChars(path,"/");
			XPathNode node=root;
			string attributeName="";

			for (int i=0;i<parts.Length;i++)
			{
				string part=parts[i];
				int at=part.IndexOf("@", System.StringComparison.Ordinal);

				if (at>0) 
				{
					if (CodecUtilities.SubstringRange(part,at-1,at)=="[")
					{	// check for qualified name
						if (part.IndexOf("@",at+1, System.StringComparison.Ordinal)>at) {
							at=part.IndexOf("@",at+1, System.StringComparison.Ordinal);
							attributeName=CodecUtilities.SubstringFrom(part,at+1);
							part=CodecUtilities.SubstringRange(part,0,at);
						
							StringTokenizer tokens=new StringTokenizer(part,"/");
							if (tokens.HasMoreTokens() && node!=null) {node=node.SelectNodeCore(tokens,false);}
						}
					}
					else 
					{
						attributeName=CodecUtilities.SubstringFrom(part,at+1);
						part=CodecUtilities.SubstringRange(part,0,at);
						node=node.FindByName(part);
					}
				}
				else {node=node.FindByName(part);}

				// A missing element at any step gives "" rather than null, so every string getter
				// returns "" for an absent field.
				if (node==null) {return "";}
			}

			if (attributeName.Length>0)
			{
				if (FindAttribute(node.Attributes,attributeName)==null) {return "";}
				return FindAttribute(node.Attributes,attributeName).GetValue();
			}

			// With no attribute part, the element's text is the result.
			return node.GetText();
		}

		// public
		//author
		public string GetAuthorEmail()
		{
			return ReadValue(AuthorEmailPath);
		}
		public string GetAuthorName()
		{
			return ReadValue(AuthorNamePath);
		}
		public string GetAuthorUri()
		{
			return ReadValue(AuthorUriPath);
		}

		//category
		public string GetCategoryLabel()
		{
			return ReadValue(CategoryLabelPath);
		}
		public string GetCategoryScheme()
		{
			return ReadValue(CategorySchemePath);
		}
		public string GetCategoryTerm()
		{
			return ReadValue(CategoryTermPath);
		}

		//content
		public int GetContentType()
		{
			// A type attribute found in the tree overrides the stored field. Without one, the
			// field's value is returned, which is 0 (text) until SetContentType is called.
			int type=GetTypeAttribute(ContentTypePath);
			if (type!=-1) {return type;}
			return contentType;
		}

		//contributor
		public string GetContributorEmail()
		{
			return ReadValue(ContributorEmailPath);
		}
		public string GetContributorName()
		{
			return ReadValue(ContributorNamePath);
		}
		public string GetContributorUri()
		{
			return ReadValue(ContributorUriPath);
		}

		// generator
		public string GetGenerator()
		{
			return ReadValue(GeneratorPath);
		}

		// icon
		public string GetIcon()
		{
			return ReadValue(IconPath);
		}

		// id
		public string GetId()
		{
			return ReadValue(IdPath);
		}

		// link
		public string GetLinkHref()
		{
			return ReadValue(LinkHrefPath);
		}
		public string GetLinkHreflang()
		{
			return ReadValue(LinkHreflangPath);
		}
		public string GetLinkLength()
		{
			return ReadValue(LinkLengthPath);
		}
		public string GetLinkRel()
		{
			return ReadValue(LinkRelPath);
		}
		public string GetLinkTitle()
		{
			return ReadValue(LinkTitlePath);
		}
		public string GetLinkType()
		{
			return ReadValue(LinkTypePath);
		}

		// logo
		public string GetLogo()
		{
			return ReadValue(LogoPath);
		}

		// rights
		public string GetRights()
		{
			return ReadValue(RightsPath);
		}
		public int GetRightsType()
		{
			int type=GetTypeAttribute(RightsTypePath);
			if (type!=-1) {return type;}
			return rightsType;
		}

		// subtitle
		public string GetSubtitle()
		{
			return ReadValue(SubtitlePath);
		}
		public int GetSubtitleType()
		{
			int type=GetTypeAttribute(SubtitleTypePath);
			if (type!=-1) {return type;}
			return subtitleType;
		}

		//title
		public string GetTitle()
		{
			return ReadValue(TitlePath);
		}
		public int GetTitleType()
		{
			int type=GetTypeAttribute(TitleTypePath);
			if (type!=-1) {return type;}
			return titleType;
		}

		//updated
		public string GetUpdated()
		{
			return ReadValue(UpdatedPath);
		}

		// SETTERS
		//-------------------------------------------------------------

		//author
		public void SetAuthorEmail(string value)
		{
			SetValue(AuthorEmailPath,value);
		}
		public void SetAuthorName(string value)
		{
			SetValue(AuthorNamePath,value);
		}
		public void SetAuthorUri(string value)
		{
			SetValue(AuthorUriPath,value);
		}

		//category
		public void SetCategoryLabel(string value)
		{
			SetValue(CategoryLabelPath,value);
		}
		public void SetCategoryScheme(string value)
		{
			SetValue(CategorySchemePath,value);
		}
		public void SetCategoryTerm(string value)
		{
			SetValue(CategoryTermPath,value);
		}

		//content
		public void SetContentType(int value)
		{
			contentType=value;
			SetTypeAttribute(ContentTypePath,value,false);
		}

		//contributor
		public void SetContributorEmail(string value)
		{
			SetValue(ContributorEmailPath,value);
		}
		public void SetContributorName(string value)
		{
			SetValue(ContributorNamePath,value);
		}
		public void SetContributorUri(string value)
		{
			SetValue(ContributorUriPath,value);
		}

		// generator
		public void SetGenerator(string value)
		{
			SetValue(GeneratorPath,value);
		}

		// icon
		public void SetIcon(string value)
		{
			SetValue(IconPath,value);
		}

		// id
		public void SetId(string value)
		{
			SetValue(IdPath,value);
		}

		// link
		public void SetLinkHref(string value)
		{
			SetValue(LinkHrefPath,value);
		}
		public void SetLinkHreflang(string value)
		{
			SetValue(LinkHreflangPath,value);
		}
		public void SetLinkLength(string value)
		{
			SetValue(LinkLengthPath,value);
		}
		public void SetLinkRel(string value)
		{
			SetValue(LinkRelPath,value);
		}
		public void SetLinkTitle(string value)
		{
			SetValue(LinkTitlePath,value);
		}
		public void SetLinkType(string value)
		{
			SetValue(LinkTypePath,value);
		}

		// logo
		public void SetLogo(string value)
		{
			SetValue(LogoPath,value);
		}

		// rights
		public void SetRights(string value)
		{
			SetValue(RightsPath,value);
			// SetValue runs first, so the element exists before its type attribute is written.
			// When the value is empty, RemoveValue leaves a rights element that still carries a
			// type attribute, text included, so removeElement=true deletes it here;
			// SetTypeAttribute then finds nothing and returns.
			SetTypeAttribute(RightsTypePath,GetRightsType(),value.Length==0);
		}
		public void SetRightsType(int value)
		{
			rightsType=value;
			SetTypeAttribute(RightsTypePath,value,false);
		}

		// subtitle
		public void SetSubtitle(string value)
		{
			SetValue(SubtitlePath,value);
			SetTypeAttribute(SubtitleTypePath,GetSubtitleType(),value.Length==0);
		}
		public void SetSubtitleType(int value)
		{
			subtitleType=value;
			SetTypeAttribute(SubtitleTypePath,value,false);
		}

		// title
		public void SetTitle(string value)
		{
			SetValue(TitlePath,value);
			SetTypeAttribute(TitleTypePath,GetTitleType(),value.Length==0);
		}
		public void SetTitleType(int value)
		{
			titleType=value;
			SetTypeAttribute(TitleTypePath,value,false);
		}

		// updated
		public void SetUpdated(string value)
		{
			SetValue(UpdatedPath,value);
		}

		/// <summary>
		/// The attribute value comes from TypeToString, so a code outside 0 to 2 writes type="". A
		/// missing element is never created here.
		/// </summary>
		private void SetTypeAttribute(string path, int type, bool removeElement)
		{ // removes the element first if requested, then sets the type attribute on the element if it exists
			XPathNode node=root;

			string attributeName="";
			attributeName=CodecUtilities.SubstringFrom(path,path.IndexOf("@", System.StringComparison.Ordinal)+1);
			path=CodecUtilities.SubstringRange(path,0,path.IndexOf("@", System.StringComparison.Ordinal));

			if (removeElement && root.FindByName(path)!=null) {root.RemoveByPath(path);}

			if (node.FindByName(path)!=null) {node=node.FindByName(path);}
			else {return;}
			
			PrefixedAttribute attribute=null;
			attribute=FindAttribute(node.Attributes,attributeName);
			if (attribute==null)
			{
				attribute=new PrefixedAttribute(attributeName,"","",TypeToString(type));
				node.Attributes.Add(attribute);
				return;
			}
			attribute.Value=TypeToString(type);
		}

		/// <summary>
		/// An empty value removes the field instead of storing "", and a null value throws a
		/// NullReferenceException at the Length check.
		/// </summary>
		public void SetValue(string path, string value)
		{	//leaf node
			if (value.Length==0)
			{
				RemoveValue(path);
				return;
			}

			string[] parts=CodecUtilities.SplitByChars(path,"/");
			XPathNode node=root;
			string attributeName="";

			for (int i=0;i<parts.Length;i++)
			{
				string part=parts[i];

				if (part.IndexOf("@", System.StringComparison.Ordinal)>0) 
				{
					attributeName=CodecUtilities.SubstringFrom(part,part.IndexOf("@", System.StringComparison.Ordinal)+1);
					part=CodecUtilities.SubstringRange(part,0,part.IndexOf("@", System.StringComparison.Ordinal));
				}

				// Segments such as "link[2]" go through FindIndexedChild. For a plain name that is
				// not found, a new child is appended in the Atom namespace and then located by
				// name.
				if (FindIndexedChild(part,node) != null) { node = FindIndexedChild(part, node); } 
				else 
				{
					XPathNode child=new XPathNode();
					child.SetInfo("",part,"http://www.w3.org/2005/Atom");
					node.AppendChild(child);
					node=node.FindByName(part);
				}
			}
			// The attribute is updated in place when present and appended otherwise. Only the last
			// segment's "@name" counts here.
			if (attributeName.Length>0)
			{
				PrefixedAttribute attribute=null;
				attribute=FindAttribute(node.Attributes,attributeName);
				if (attribute==null)
				{
					attribute=new PrefixedAttribute(attributeName,"","",value);
					node.Attributes.Add(attribute);
					return;
				}
				attribute.Value=value;
				return;
			}
			// Replaces the element's text. Existing children of the element are left as they are.
			node.SetText(value);
		}

		/// <summary>
		/// The walk uses FindByName and does not read "[n]" indexes. If any element is missing, or
		/// the named attribute does not exist, the method returns without changing the tree.
		/// </summary>
		private void RemoveValue(string path)
		{

			string[] parts=CodecUtilities.SplitByChars(path,"/");
			XPathNode node=root;
			string attributeName="";

			for (int i=0;i<parts.Length;i++)
			{
				string part=parts[i];
				if (part.IndexOf("@", System.StringComparison.Ordinal)>0) 
				{
					attributeName=CodecUtilities.SubstringFrom(part,part.IndexOf("@", System.StringComparison.Ordinal)+1);
					part=CodecUtilities.SubstringRange(part,0,part.IndexOf("@", System.StringComparison.Ordinal));
				}
			
				if (node.FindByName(part) != null) { node = node.FindByName(part); } 
				else {return;}
			}

			if (attributeName.Length>0)
			{
				PrefixedAttribute attribute=null;
				attribute=FindAttribute(node.Attributes,attributeName);
				if (attribute==null) {return;}
				node.Attributes.Remove(attribute);
			}

			// Climbs at most parts.Length levels, unlinking each node that has no children and no
			// attributes, whatever text it holds. For "author/email", email is removed, then
			// author if nothing else remains under it. The loop stops at the first node still in
			// use, so the root is never reached.
			for (int i=parts.Length-1;i>=0;i--)
			{
				if (node.GetChildCount()!=0 || node.Attributes.GetCount()!=0) {break;}
				XPathNode emptyNode=node;
				node=node.GetParent();
				node.Unlink(emptyNode);
			}
		}

		/// <summary>
		/// The index is 1-based. For "link[3]" under a parent with one link, the scan ends with
		/// count 2, so two new "link" elements are appended and the last one, the third link, is
		/// returned. Elements created here get an empty namespace. The index is read with int.Parse
		/// from the text between '[' and the final character, which throws a FormatException if
		/// that text is not a number.
		/// </summary>
		private XPathNode FindIndexedChild(string name, XPathNode parent)
		{ // a version of FindByName that handles index identifiers
			if (name.IndexOf("[", System.StringComparison.Ordinal)>-1)
			{
				string baseName=CodecUtilities.SubstringRange(name,0,name.IndexOf("[", System.StringComparison.Ordinal));
				int count=1;
				int index=int.Parse(CodecUtilities.SubstringRange(name,name.IndexOf("[", System.StringComparison.Ordinal)+1,name.Length-1));

				bool found=false;

				for (int i=0;i<parent.GetChildCount();i++)
				{
					XPathNode child=parent.GetChildAt(i);
					if (child.MatchesName(baseName))
					{
						if (count==index) 
						{
							found=true;
							parent=child;
							break;
						}
						count++;
					}
				}

				if (!found)
				{
					XPathNode created=null;
					for (;count<=index;count++)
					{
						created=new XPathNode();
						created.SetInfo("",baseName,"");
						parent.AppendChild(created);
					}
					parent=created;
				}
			}
			else {parent=parent.FindByName(name);}
			return parent;
		}

		/// <summary>
		/// The first pass writes every non-entry feed element, and the second writes only the
		/// entries, each with its whole subtree. Output is appended to the buffer, with each
		/// element starting on a new line indented by tabs.
		/// </summary>
		public void WriteFeed(ByteBuffer buffer) 
		{
			WriteNodes(root,buffer,"\t",false);
			WriteNodes(root,buffer,"\t",true);
		}

		
		/// <summary>
		/// The node's prefix is what is written as the element name, and entry nodes are recognised
		/// by it case-insensitively. The entriesOnly filter only acts on the root's direct
		/// children; below that, every node is written.
		/// </summary>
		private void WriteNodes(XPathNode parent, ByteBuffer buffer, string indent, bool entriesOnly)
		{
			for (int i=0;i<parent.GetChildCount();i++)
			{	
				XPathNode child=parent.GetChildAt(i);

				// skip entry nodes on the first pass; they are written after the other feed elements
				if (parent==root && !entriesOnly && CodecUtilities.EqualsIgnoreCase(EntryName,child.GetPrefix())) {continue;}
	
				// on the entry pass, write only entry nodes at feed level
				if (!(parent==root && entriesOnly) || CodecUtilities.EqualsIgnoreCase(EntryName,child.GetPrefix()))
				{
					buffer.Append("\r\n" + indent + "<" + child.GetPrefix());

					for (int j=0;j<child.Attributes.GetCount();j++) 
					{
						PrefixedAttribute attribute=(PrefixedAttribute)child.Attributes.GetItem(j);
						// A prefixed attribute is written as "prefix:local", and an unprefixed one
						// as its local name alone.
						string attributeName=(attribute.GetPrefix().Length>0) ? attribute.GetPrefix()+":"+attribute.GetLocalName() : attribute.GetLocalName();
						// Attribute values are escaped, including quotes.
						buffer.Append(" " + attributeName + "=\"" + EscapeXml(attribute.GetValue(),true) + "\"");
					}

					// An element with no children and no text becomes self-closing. An element
					// with children writes only the children, so any text it holds is dropped, and
					// puts its closing tag on its own indented line. A text-only element closes on
					// the same line.
					if (child.GetChildCount()==0 && child.GetText().Length==0) {buffer.Append("/>");}
					else
					{
						buffer.Append(">");
						
						if (child.GetChildCount()>0)
						{
							WriteNodes(child,buffer,indent+"\t",entriesOnly);
							buffer.Append("\r\n" + indent + "</" + child.GetPrefix() + ">");
						}
						else if (child.GetText().Length>0) 
						{
							WriteContent(child,buffer);
							buffer.Append("</" + child.GetPrefix() + ">");
						}
					}
				}
			}
		}

		private void WriteContent(XPathNode node, ByteBuffer buffer)
		{	// appends the content of an element to the buffer
			// expects stream to preserve tags in nodes to appropriately construct text, html, or xhtml elements

			if (FindAttribute(node.Attributes,"type")==null) 
			{	// no type... assume text
				buffer.Append(node.GetText()); 
				// note that truly text constructs shouldn't have markup
				// but some services won't include a type attribute but will use markup in their documents
				// so the above solution accomodates those services, but it's technically incorrect
				return;
			}

			// The type value goes through ParseType, so any unrecognised value such as "foo" is
			// handled as text and escaped.
			string type=FindAttribute(node.Attributes,"type").GetValue();
			switch (ParseType(type)) 
			{
				case TypeText:
				case TypeHtml:
					// text and html constructs are written with their markup escaped
					buffer.Append(EscapeXml(node.GetText(),false));
					break;
				case TypeXhtml:
					// if this is an XHTML construct, the content must appear within a single div
					// the standard permits div to appear as a child without specifying XMLNS, 
					// but specifically directs the consumer to attribute the XML
					// to the root namespace

					// check to see if a div appears within the content, if not wrap it in a div
					string content=node.GetText();

					// Wraps when "div" is absent or the first '>' comes before the first "div".
					// "<p>hi</p>" is wrapped, "<div>x</div>" (div at 1, '>' at 4) is not, and
					// "<p>a div</p>" ('>' at 2, div at 6) is wrapped.
					if (content.IndexOf("div", System.StringComparison.Ordinal)<0 ||
						content.IndexOf(">", System.StringComparison.Ordinal)<content.IndexOf("div", System.StringComparison.Ordinal))
					{	//not there, wrap it
						content="<div xmlns=\"http://www.w3.org/1999/xhtml\">" + content + "</div>";
					}
					// if the document is well formed XML appending this as is 
					// will follow the XHTML transformation
					buffer.Append(content);
					break;
				default:
					// appending this as is will follow the XHTML transformation
					buffer.Append(node.GetText());
					break;
			}
		}
		
		/// <summary>
		/// Only &lt;, &gt; and &amp; are always replaced, and double quotes only when escapeQuotes
		/// is set, as for attribute values. Apostrophes and all other characters pass through
		/// unchanged.
		/// </summary>
		private static string EscapeXml(string text, bool escapeQuotes)
		{
			TextBuilder builder=new TextBuilder();
			for (int i=0;i<text.Length;i++) 
			{
				char c=text[i];
				switch (c) 
				{
					case '<': 
						builder.Append("&lt;"); 
						break;
					case '>': 
						builder.Append("&gt;"); 
						break;
					case '&': 
						builder.Append("&amp;"); 
						break;
					case '"': 
						if (escapeQuotes) {builder.Append("&quot;");} 
						else {builder.Append(c);}
						break;
					default: 
						builder.Append(c);
						break;
				}
			}
			return builder.GetText();
		}

		private string TypeToString(int type)
		{
			switch (type)
			{
				case TypeText:
					return "text";
				case TypeHtml:
					return "html";
				case TypeXhtml:
					return "xhtml";
				default:
					return "";
			}
		}

		/// <summary>
		/// Matching ignores case, so "HTML" gives TypeHtml. An empty or unknown string, such as the
		/// "" that TypeToString writes for an unknown code, reads back as TypeText.
		/// </summary>
		private int ParseType(string type)
		{
			if (CodecUtilities.EqualsIgnoreCase(type,"html")) {return TypeHtml;}
			if (CodecUtilities.EqualsIgnoreCase(type,"xhtml")) {return TypeXhtml;}
			return TypeText;
		}

		public override object Clone()
		{
			return MemberwiseClone();
		}
	}
}
