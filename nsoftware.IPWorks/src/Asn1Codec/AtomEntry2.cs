/*
 * Reads entity schema elements (entity types with their properties, keys and navigation
 * properties, and associations with their two ends) from an XML reader, and wraps one data-service
 * entry held either as a JSON path tree or as an Atom XML element. Each reader constructor saves
 * the reader's current path, walks 1-based indexed children and moves back, so callers continue
 * from where they started. AtomEntry2 builds flat property and link lists on first use and caches
 * them; LoadXml and SetValue clear the property cache, and loading links also fills the etag and
 * edit link. The flat properties, whose names are slash-joined paths, feed two writers:
 * SerializeToAtom emits nested Atom elements, and SerializeToJson passes NamedValue records to
 * JsonWriter, which sorts them and reopens nesting from shared path prefixes.
 */
using System;

using Asn1Codec;
using Support;

namespace Asn1Codec
{
	/// <summary>
	/// Schema element holding one SchemaProperty per Property child element, in document order.
	/// </summary>
	internal class EntityType
		: SchemaItem
	{
		public ObjectList Properties() { return properties; }
		private ObjectList properties = new ObjectList();
		
		/// <summary>
		/// The reader is moved back to the starting path before returning, which KeyedEntityType
		/// relies on because it reads its own path right after this base constructor runs.
		/// </summary>
		public EntityType(System.String name, LenientXmlReader reader, int version)
			:base(name, reader, version)
		{
			System.String path = reader.GetCurrentPath();
			// XPath-style indices start at 1, and the loop stops at the first index TryMoveTo
			// cannot reach, so a gap in numbering ends the scan early. Each SchemaProperty is
			// built while the reader sits on its Property element.
			for (int index = 1; reader.TryMoveTo((path + "/Property[" + index + "]")); index++)
			{
				properties.Add(new SchemaProperty(OwnerName(), reader, version));
			}
			reader.MoveTo(path);
		}
	}
	
	
	internal class KeyedEntityType
		: EntityType
	{
		/// <summary>
		/// Stays null when the entity has no Key/PropertyRef elements, since the array is only
		/// allocated for a non-zero count.
		/// </summary>
		private System.String[] keyNames;
		
		public System.String[] KeyNames()
		{
			return keyNames;
		}
		
		public ObjectList NavigationProperties() { return navigationProperties; }
		private ObjectList navigationProperties = new ObjectList();
		
		public KeyedEntityType(System.String name, LenientXmlReader reader, int version)
			:base(name, reader, version)
		{
			// Taken after the base constructor has restored the reader, so this is the entity
			// element's path again.
			System.String path = reader.GetCurrentPath();
			int index = 1;
			ObjectList names = new ObjectList();
			// For two PropertyRef children named Id and Code, names ends as [Id, Code] and
			// keyNames becomes that two-element array in the same order.
			for (; reader.TryMoveTo((path + "/Key/PropertyRef[" + index + "]")); index++)
			{
				names.Add(reader.GetAttribute("Name"));
			}
			if (names.GetCount() > 0)
			{
				keyNames = new System.String[names.GetCount()];
				for (System.Int32 i = 0; i < names.GetCount(); i++)
				{
					keyNames[i] = (System.String)names.GetItem(i);
				}
			}
			// Navigation properties are numbered from 1 independently of the key references, so
			// the counter is reset before the second scan.
			index = 1;
			for (; reader.TryMoveTo((path + "/NavigationProperty[" + index + "]")); index++)
			{
				navigationProperties.Add(new Association2(OwnerName(), reader, version));
			}
			reader.MoveTo(path);
		}
	}
	
	
	/// <summary>
	/// Association with exactly two ends read from End[1] and End[2]; the schema version passed to
	/// the base is fixed at 1.
	/// </summary>
	internal class Association
		: SchemaItem
	{
		private AssociationEnd firstEnd;
		private AssociationEnd secondEnd;
		
		public Association(System.String name, LenientXmlReader reader)
			:base(name, reader, 1)
		{
			System.String path = reader.GetCurrentPath();
			// Each end is parsed while the reader is positioned on its End element, and the reader
			// is returned to the association element afterwards.
			reader.MoveTo((path + "/End[1]"));
			firstEnd = new AssociationEnd(OwnerName(), reader);
			reader.MoveTo((path + "/End[2]"));
			secondEnd = new AssociationEnd(OwnerName(), reader);
			reader.MoveTo(path);
		}
		
		/// <summary>
		/// Role matching ignores case; the first end is checked first, so if both ends share a role
		/// the first one is returned. Null means neither end has that role.
		/// </summary>
		public AssociationEnd FindEnd(System.String role)
		{
			if (DataServiceClient.EqualsIgnoreCase(role, firstEnd.Role()))
			{
				return firstEnd;
			}
			else if (DataServiceClient.EqualsIgnoreCase(role, secondEnd.Role()))
			{
				return secondEnd;
			}
			return null;
		}
	}
	
	
	internal class AssociationEnd
		: SchemaItem
	{
		public System.String Role() { return role; }
		private System.String role = "";
		
		public System.String TypeName() { return StripOwnerPrefix(typeName); }
		private System.String typeName = "";
		
		/// <summary>
		/// Coded as 1 for the text "1", 2 for "*", and 0 for any other or missing value.
		/// </summary>
		private System.Int32 multiplicity;
		
		public System.Int32 Multiplicity() { return multiplicity; }
		
		/// <summary>
		/// 1 when an OnDelete child has Action Cascade (case-insensitive), otherwise 0, including
		/// when there is no OnDelete child at all.
		/// </summary>
		private System.Int32 deleteAction;
		
		public System.Int32 DeleteAction() { return deleteAction; }
		
		public AssociationEnd(System.String name, LenientXmlReader reader)
			:base(name, reader, 1)
		{
			System.String path = reader.GetCurrentPath();
			role = reader.GetAttribute("Role");
			typeName = reader.GetAttribute("Type");
			System.String multiplicityText = reader.GetAttribute("Multiplicity");
			if (DataServiceClient.EqualsIgnoreCase(multiplicityText, "1"))
			{
				multiplicity = 1;
			}
			else if (DataServiceClient.EqualsIgnoreCase(multiplicityText, "*"))
			{
				multiplicity = 2;
			}
			else
			{
				multiplicity = 0;
			}
			// TryMoveTo leaves the reader on the OnDelete element when it succeeds, which is why
			// the saved path is restored at the end.
			if (reader.TryMoveTo((reader.GetCurrentPath() + "/OnDelete")))
			{
				if (DataServiceClient.EqualsIgnoreCase(reader.GetAttribute("Action"), "Cascade"))
				{
					deleteAction = 1;
				}
				else
				{
					deleteAction = 0;
				}
			}
			reader.MoveTo(path);
		}
	}
	
	
	/// <summary>
	/// Entry whose accessors read either from a JSON path tree (isJson true) or from the Atom
	/// element handled by the base class; every overridden getter and setter branches on that flag.
	/// </summary>
	internal class AtomEntry2
		: AtomEntry3
	{
		private static System.Int32 MetadataMinimal = 0;
		private static System.Int32 MetadataFull = 1;
		private static System.Int32 MetadataNone = 2;
		/// <summary>
		/// Null means not built yet; LoadProperties or LoadPropertiesFromEntry fills it, and
		/// LoadXml and SetValue reset it to null.
		/// </summary>
		private ObjectList properties = null;
		private ObjectList links = null;
		/// <summary>
		/// Null means not yet looked up. GetEditLink and GetEtag set them to an empty string before
		/// loading links, and link loading overwrites them.
		/// </summary>
		private System.String editLink = null;
		private System.String etag = null;
		/// <summary>
		/// Raw text returned unchanged by GetXml for a JSON-sourced entry.
		/// </summary>
		private System.String xml = "";
		private static System.String TitleKey = "title";
		private static System.String MetadataMarker = "$metadata#";
		private static System.String IdAnnotation = "@odata.id";
		private static System.String TypeAnnotation = "@odata.type";
		private static System.String EtagAnnotation = "@odata.etag";
		private static System.String EditLinkAnnotation = "@odata.editLink";
		private static System.String MediaEtagAnnotation = "@odata.mediaEtag";
		private static System.String MediaEditLinkAnnotation = "@odata.mediaEditLink";
		/// <summary>
		/// Prefix joined with each property's relative path to form its SourcePath.
		/// </summary>
		private System.String sourceBasePath;
		/// <summary>
		/// Set to true only by the JSON-tree constructor; the other constructors leave it false, so
		/// the base Atom behaviour applies.
		/// </summary>
		private System.Boolean isJson;
		private PathNode root;
		/// <summary>
		/// Numeric key placed in parentheses when building an id from the context URL.
		/// </summary>
		private System.Int32 entityKey;
		private System.String contextUrl;
		private System.Int32 metadataLevel = MetadataMinimal;
		
		internal AtomEntry2(PathNode rootNode, System.Int32 key, System.String text, System.String basePath, System.Int32 level, System.String context, System.String editUrl)
		{
			sourceBasePath = basePath;
			root = rootNode;
			entityKey = key;
			xml = text;
			metadataLevel = level;
			contextUrl = context;
			editLink = editUrl;
			isJson = true;
		}
		
		/// <summary>
		/// Matching is ordinal and case-sensitive, and full is tested before none. For example
		/// "application/json;odata.metadata=none" yields MetadataNone, while a content type without
		/// either parameter yields MetadataMinimal.
		/// </summary>
		public static System.Int32 DetectMetadataLevel(System.String contentType)
		{
			if (contentType.IndexOf("odata.metadata=full", System.StringComparison.Ordinal) >= 0)
			{
				return MetadataFull;
			}
			else if (contentType.IndexOf("odata.metadata=none", System.StringComparison.Ordinal) >= 0)
			{
				return MetadataNone;
			}
			return MetadataMinimal;
		}
		
		public System.Boolean IsAtomSource()
		{
			return isJson;
		}
		
		public override System.String GetValue(System.String path)
		{
			if (isJson)
			{
				return GetNodeText(path);
			}
			return base.GetValue(path);
		}
		
		public override System.String GetId()
		{
			if (isJson)
			{
				if (metadataLevel == MetadataFull)
				{
					return GetNodeText(IdAnnotation);
				}
				return BuildIdFromContext();
			}
			return base.GetId();
		}
		
		public override System.String GetTitle()
		{
			if (isJson)
			{
				return GetNodeText(TitleKey);
			}
			return base.GetTitle();
		}
		
		public override System.String GetXml()
		{
			if (isJson)
			{
				return xml;
			}
			return base.GetXml();
		}
		
		public override System.String GetCategoryTerm()
		{
			if (isJson)
			{
				return GetNodeText(TypeAnnotation);
			}
			return base.GetCategoryTerm();
		}
		
		public ObjectList GetLinks()
		{
			if (isJson)
			{
				return LoadLinks();
			}
			return LoadAtomLinks();
		}
		
		public ObjectList GetProperties()
		{
			if (isJson)
			{
				return LoadProperties();
			}
			return LoadPropertiesFromEntry();
		}
		
		/// <summary>
		/// When root is null, no list is created and null is returned. Otherwise the tree is walked
		/// once from an empty prefix, so top-level property names carry no leading slash.
		/// </summary>
		public ObjectList LoadProperties()
		{
			if (properties == null)
			{
				if (root != null)
				{
					properties = new ObjectList();
					if (root != null)
					{
						CollectJsonProperties(root, "");
					}
				}
			}
			return properties;
		}
		
		public ObjectList LoadLinks()
		{
			if (links == null)
			{
				links = new ObjectList();
				if (root != null)
				{
					for (PathNode node = root.GetFirstChild(); node != null; node = node.GetNextSibling())
					{
						System.String name = node.GetName();
						System.String value = node.GetNameText();
						if ((!CodecUtilities.IsNullOrEmpty(name)) && (name[0] == '@'))
						{
							if (name.Equals(EditLinkAnnotation))
							{
								editLink = value;
								// FindSiblingValue searches forward from the edit-link node, so an
								// @odata.etag annotation that appears before it among the siblings
								// is not found.
								System.String etagValue = FindSiblingValue(node, EtagAnnotation);
								if ((!DataServiceClient.IsBlank(etagValue)) && (DataServiceClient.IsBlank(etag)))
								{
									etag = etagValue;
								}
							}
							else if (name.Equals(MediaEditLinkAnnotation))
							{
								System.String mediaEtag = FindSiblingValue(node, MediaEtagAnnotation);
								if ((!DataServiceClient.IsBlank(mediaEtag)) && (DataServiceClient.IsBlank(etag)))
								{
									etag = mediaEtag;
								}
							}
						}
					}
				}
			}
			return links;
		}
		
		/// <summary>
		/// Scans this node and the siblings after it, never earlier ones, and returns null when no
		/// sibling has the name.
		/// </summary>
		private System.String FindSiblingValue(PathNode node, System.String name)
		{
			for (PathNode current = node; current != null; current = current.GetNextSibling())
			{
				if (current.GetName().Equals(name))
				{
					return current.GetNameText();
				}
			}
			return null;
		}
		
		/// <summary>
		/// Example: context "svc/$metadata#Products" with key 5. markerIndex points at
		/// "$metadata#", no '/' follows, so end is the string length; the builder joins "svc/",
		/// "Products", "(5)" and an empty tail, giving "svc/Products(5)". A context without the
		/// marker yields an empty string.
		/// </summary>
		private System.String BuildIdFromContext()
		{
			if (CodecUtilities.IsNullOrEmpty(contextUrl))
			{
				return "";
			}
			System.Int32 markerIndex = contextUrl.IndexOf(MetadataMarker, System.StringComparison.Ordinal);
			if (markerIndex >= 0)
			{
				System.Int32 end = contextUrl.IndexOf('/', markerIndex);
				if (end < 0)
				{
					end = contextUrl.Length;
				}
				System.Text.StringBuilder builder = new System.Text.StringBuilder();
				builder.Append(CodecUtilities.SubstringRange(contextUrl, 0, markerIndex));
				builder.Append(CodecUtilities.SubstringRange(contextUrl, (markerIndex + MetadataMarker.Length), end));
				builder.Append('(');
				builder.Append(entityKey);
				builder.Append(')');
				builder.Append(CodecUtilities.SubstringFrom(contextUrl, end));
				return builder.ToString();
			}
			return "";
		}
		
		/// <summary>
		/// Resolves a path below root and returns an empty string rather than null when no node
		/// matches.
		/// </summary>
		private System.String GetNodeText(System.String path)
		{
			PathNode node = root.SelectPath(path);
			if (node == null)
			{
				return "";
			}
			return node.GetNameText();
		}
		
		/// <summary>
		/// Walks the tree recursively and adds one EntityProperty per leaf, named by its path below
		/// the root. A non-blank prefix normally gains a trailing slash. When the node's level is
		/// 1, children are instead addressed by a 1-based bracket index: prefix "Tags" gives
		/// "Tags/[1]" for the first child and "Tags/[2]" for the next.
		/// </summary>
		private void CollectJsonProperties(PathNode node, System.String prefix)
		{
			if (node == null)
			{
				return;
			}
			System.Int32 arrayIndex = 0;
			System.String path = prefix;
			if (!DataServiceClient.IsBlank(path))
			{
				if (node.GetLevel() == 1)
				{
					path = (path + "/[" + ++arrayIndex + "]");
				}
				else if (!prefix.EndsWith("/", System.StringComparison.Ordinal))
				{
					path += "/";
				}
			}
			PathNode child = node.GetFirstChild();
			System.String annotatedName = null;
			System.String annotatedType = null;
			System.String typeName = null;
			while (child != null)
			{
				if (child.GetItemCount() > 0)
				{
					CollectJsonProperties(child, (path + child.GetName()));
				}
				else
				{
					System.String name = child.GetName();
					if ((!CodecUtilities.IsNullOrEmpty(name)) && (name[0] == '@'))
					{
						child = child.GetNextSibling();
						continue;
					}
					System.Int32 atIndex = name.IndexOf('@');
					if (atIndex > 0)
					{
						annotatedName = CodecUtilities.SubstringRange(name, 0, atIndex);
						if (CodecUtilities.SubstringFrom(name, atIndex).Equals(TypeAnnotation))
						{
							annotatedType = child.GetNameText();
						}
						child = child.GetNextSibling();
						continue;
					}
					else if ((annotatedName != null) && (name.Equals(annotatedName)))
					{
						typeName = annotatedType;
						if ((typeName != null) && typeName.StartsWith("#", System.StringComparison.Ordinal))
						{
							typeName = CodecUtilities.SubstringFrom(typeName, 1);
						}
						annotatedName = null;
						annotatedType = null;
					}
					else
					{
						// With no pending type annotation, the type comes from the node level: 3
						// gives "Int32" and 4 gives "Boolean". GetEdmKind later maps these to the
						// bare numeric and boolean codes that JsonWriter writes without quotes.
						switch (child.GetLevel())
						{
							case 3:
								typeName = "Int32";
								break;
							case 4:
								typeName = "Boolean";
								break;
							default:
								typeName = null;
								break;
						}
					}
					System.String value = child.GetNameText();
					EntityProperty property = new EntityProperty();
					property.SetName((path + name));
					property.SetValueText(value);
					// SetValueText first marks a blank value as null, and SetIsNull then overrides
					// that flag with a case-insensitive test for the literal "null". An empty
					// value therefore ends with isNull false, while "null" ends with isNull true
					// and an empty value.
					property.SetIsNull(DataServiceClient.EqualsIgnoreCase(value, "null"));
					property.SetTypeName(typeName);
					property.SetSourcePath((sourceBasePath + path + name));
					property.SetAttributes(null);
					properties.Add(property);
				}
				// Children skipped through continue, such as @-annotations, do not advance the
				// array index, because the continue statements jump past this step.
				if (arrayIndex > 0)
				{
					path = (prefix + "/[" + ++arrayIndex + "]");
				}
				child = child.GetNextSibling();
			}
		}
		
		/// <summary>
		/// Leaves isJson false and root null, so every accessor takes the base Atom path.
		/// </summary>
		internal AtomEntry2()
		{
		}
		
		/// <summary>
		/// The base class parses the entry; isJson stays false, so all overrides delegate to the
		/// base.
		/// </summary>
		internal AtomEntry2(XPathNode entryNode, XPathNode feedNode, System.Int32 mode, System.String text, System.String basePath)
			:base(entryNode, feedNode, mode, text)
		{
			sourceBasePath = basePath;
		}
		
		/// <summary>
		/// The empty-string sentinel stops repeated loads on later calls and lets link loading,
		/// which only fills a blank etag, write a value. If the link list is already cached,
		/// GetLinks does not rescan and the etag stays empty.
		/// </summary>
		public System.String GetEtag()
		{
			if (etag == null)
			{
				etag = "";
				GetLinks();
			}
			return etag;
		}
		
		public void SetEtag(System.String value)
		{
			etag = value;
		}
		
		public System.String GetEditLink()
		{
			if (editLink == null)
			{
				editLink = "";
				GetLinks();
			}
			return editLink;
		}
		
		/// <summary>
		/// After the base reparses the XML, both caches are dropped so the next access rebuilds
		/// them from the new entry.
		/// </summary>
		public override void LoadXml(System.String text)
		{
			base.LoadXml(text);
			properties = null;
			links = null;
		}
		
		/// <summary>
		/// Kind 0 joins both parts: name N and email E give "N &lt;E&gt;", a blank name gives "
		/// &lt;E&gt;", and a blank email gives just "N". Kinds 1 and 2 return the single part, and
		/// any other kind returns an empty string.
		/// </summary>
		public System.String GetAuthorValue(System.Int32 kind)
		{
			if (kind == 0)
			{
				System.String result = "";
				System.String name = GetAuthorName();
				System.String email = GetAuthorEmail();
				if (!DataServiceClient.IsBlank(name))
				{
					result += name;
				}
				if (!DataServiceClient.IsBlank(email))
				{
					result += " <";
					result += email;
					result += ">";
				}
				return result;
			}
			else if (kind == 1)
			{
				return GetAuthorName();
			}
			else if (kind == 2)
			{
				return GetAuthorEmail();
			}
			return "";
		}
		
		/// <summary>
		/// Kind 0 parses the format GetAuthorValue produces. For "N &lt;E&gt;", start is 1 and end
		/// is 4, so the name is "N" and the email is the text from index 3 up to 4, "E". Without
		/// both " &lt;" and "&gt;", the whole value becomes the name and the email is cleared.
		/// </summary>
		public void SetAuthorValue(System.Int32 kind, System.String value)
		{
			if (kind == 0)
			{
				System.Int32 start = value.IndexOf(" <", System.StringComparison.Ordinal);
				System.Int32 end = value.IndexOf(">", System.StringComparison.Ordinal);
				if (start == -1 || end == -1)
				{
					SetAuthorName(value);
					SetAuthorEmail("");
					return;
				}
				SetAuthorName(CodecUtilities.SubstringRange(value, 0, start));
				SetAuthorEmail(CodecUtilities.SubstringRange(value, (start + 2), end));
			}
			else if (kind == 1)
			{
				SetAuthorName(value);
			}
			else if (kind == 2)
			{
				SetAuthorEmail(value);
			}
		}
		
		/// <summary>
		/// Only children whose GetBaseUri text is "link" count. A rel beginning with the checked
		/// schemas prefix becomes an AtomLink entry, "edit" sets the edit link and possibly the
		/// etag, and "edit-media" can only supply the etag. An etag is copied only while the
		/// current one is blank.
		/// </summary>
		public ObjectList LoadAtomLinks()
		{
			if (links == null)
			{
				links = new ObjectList();
				if (EntryElement != null)
				{
					for (XPathNode child = EntryElement.GetFirstChild(); child != null; child = child.GetNextSibling())
					{
						if (DataServiceClient.EqualsIgnoreCase("link", child.GetBaseUri()))
						{
							System.String rel = GetAttributeValue(child, "rel");
							System.String href = GetAttributeValue(child, "href");
							if (rel != null)
							{
								if (rel.StartsWith("http://schemas.microsoft.com", System.StringComparison.Ordinal))
								{
									links.Add(new AtomLink(GetAttributeValue(child, TitlePath), href, rel));
								}
								else if (rel.Equals("edit"))
								{
									editLink = href;
									if ((!DataServiceClient.IsBlank(GetAttributeValue(child, "etag"))) && (DataServiceClient.IsBlank(etag)))
									{
										etag = GetAttributeValue(child, "etag");
									}
								}
								else if (rel.Equals("edit-media"))
								{
									if ((!DataServiceClient.IsBlank(GetAttributeValue(child, "etag"))) && (DataServiceClient.IsBlank(etag)))
									{
										etag = GetAttributeValue(child, "etag");
									}
								}
							}
						}
					}
				}
			}
			return links;
		}
		
		/// <summary>
		/// Null properties are written as the bare literal null with type code 0; every other
		/// property uses its Edm kind, which decides whether JsonWriter quotes the value.
		/// </summary>
		public System.Byte[] SerializeToJson()
		{
			JsonWriter writer = new JsonWriter();
			LoadProperties();
			ObjectList values = new ObjectList();
			for (System.Int32 i = 0; i < properties.GetCount(); i++)
			{
				EntityProperty property = (EntityProperty)properties.GetItem(i);
				NamedValue value = new NamedValue(property.Name(), (property.IsNull() ? "null" : property.Value()), (property.IsNull() ? 0 : property.GetEdmKind()));
				values.Add(value);
			}
			return writer.SerializeProperties(values);
		}
		
		/// <summary>
		/// When the caller passes no namespaces, the Atom namespace is declared as the default and
		/// the data and metadata namespaces get prefixes d and m; a non-null empty list is filled
		/// in place. The prefixes in effect are then found by matching declared URIs against the
		/// three expected namespaces.
		/// </summary>
		public System.Byte[] SerializeToAtom(ObjectList namespaces, System.Boolean includeLinks, System.Int32 version)
		{
			XmlStreamWriter writer = new XmlStreamWriter(null, new System.Object());
			writer.SetIndentChars(" ");
			System.String metadataNs = GetMetadataNamespace(version);
			System.String dataNs = GetDataNamespace(version);
			if ((namespaces == null) || (namespaces.GetCount() <= 0))
			{
				if (namespaces == null)
				{
					namespaces = new ObjectList();
				}
				namespaces.Add(new NamespaceNode("http://www.w3.org/2005/Atom", ""));
				namespaces.Add(new NamespaceNode(dataNs, "d"));
				namespaces.Add(new NamespaceNode(metadataNs, "m"));
			}
			System.String atomPrefix = "";
			System.String dataPrefix = "";
			System.String metadataPrefix = "";
			writer.WriteXmlDeclaration("1.0", true, true);
			if (DataServiceClient.IsBlank(EntryElement.GetLocalName()))
			{
				EntryElement.SetLocalName("http://www.w3.org/2005/Atom");
			}
			writer.WriteStartElement(EntryElement.GetPrefix(), EntryElement.GetLocalName());
			for (System.Int32 i = 0; i < namespaces.GetCount(); i++)
			{
				NamespaceNode ns = (NamespaceNode)namespaces.GetItem(i);
				System.String attributeName = "xmlns";
				if (!DataServiceClient.IsBlank(ns.GetPrefix()))
				{
					attributeName = attributeName + ":" + ns.GetPrefix();
				}
				writer.WriteAttributeString(attributeName, "", ns.GetNamespaceUri());
				if (DataServiceClient.EqualsIgnoreCase(ns.GetNamespaceUri(), "http://www.w3.org/2005/Atom"))
				{
					atomPrefix = ns.GetPrefix();
				}
				else if (DataServiceClient.EqualsIgnoreCase(ns.GetNamespaceUri(), dataNs))
				{
					dataPrefix = ns.GetPrefix();
				}
				else if (DataServiceClient.EqualsIgnoreCase(ns.GetNamespaceUri(), metadataNs))
				{
					metadataPrefix = ns.GetPrefix();
				}
			}
			// A non-blank prefix gains a colon so it can be joined directly to element names; a
			// blank one leaves names unprefixed.
			if (!DataServiceClient.IsBlank(atomPrefix)) atomPrefix += ":";
			if (!DataServiceClient.IsBlank(dataPrefix)) dataPrefix += ":";
			if (!DataServiceClient.IsBlank(metadataPrefix)) metadataPrefix += ":";
			// The id is written only when it is non-blank, but the title element is always
			// written, even when it is empty.
			System.String text = GetId();
			if (!DataServiceClient.IsBlank(text))
			{
				writer.WriteElementString(atomPrefix + IdPath, "http://www.w3.org/2005/Atom", text);
			}
			writer.WriteStartElement(atomPrefix + TitlePath, "http://www.w3.org/2005/Atom");
			writer.WriteAttributeString("type", "http://www.w3.org/2005/Atom", "text");
			writer.WriteString(GetTitle());
			writer.WriteEndElement();
			text = GetSummary();
			if (!DataServiceClient.IsBlank(text))
			{
				writer.WriteStartElement(atomPrefix + SummaryPath, "http://www.w3.org/2005/Atom");
				writer.WriteAttributeString("type", "http://www.w3.org/2005/Atom", "text");
				writer.WriteString(text);
				writer.WriteEndElement();
			}
			text = GetAuthorEmail();
			writer.WriteStartElement((atomPrefix + "author"), "http://www.w3.org/2005/Atom");
			writer.WriteElementString((atomPrefix + "name"), "http://www.w3.org/2005/Atom", GetAuthorName());
			if (!DataServiceClient.IsBlank(text))
			{
				writer.WriteElementString((atomPrefix + "email"), "http://www.w3.org/2005/Atom", text);
			}
			writer.WriteEndElement();
			if (includeLinks)
			{
				// Fills the links cache; for a JSON-sourced entry that list is empty, so no link
				// elements are written.
				GetLinks();
				for (System.Int32 linkIndex = 0; linkIndex < links.GetCount(); linkIndex++)
				{
					AtomLink link = (AtomLink)links.GetItem(linkIndex);
					writer.WriteStartElement((atomPrefix + "link"), "http://www.w3.org/2005/Atom");
					writer.WriteAttributeString("rel", "http://www.w3.org/2005/Atom", link.Rel());
					writer.WriteAttributeString(TitlePath, "http://www.w3.org/2005/Atom", link.Title());
					writer.WriteAttributeString("href", "http://www.w3.org/2005/Atom", link.Href());
					writer.WriteAttributeString("type", "http://www.w3.org/2005/Atom", "application/atom+xml;type=entry");
					writer.WriteEndElement();
				}
			}
			text = GetCategoryTerm();
			if ((!DataServiceClient.IsBlank(text)) && (text[0] == '#'))
			{
				text = CodecUtilities.SubstringFrom(text, 1);
			}
			if (!DataServiceClient.IsBlank(text))
			{
				writer.WriteStartElement((atomPrefix + "category"), "http://www.w3.org/2005/Atom");
				writer.WriteAttributeString("term", "http://www.w3.org/2005/Atom", text);
				writer.WriteAttributeString("scheme", "http://www.w3.org/2005/Atom", GetSchemeNamespace(version));
				writer.WriteEndElement();
			}
			// Properties are nested inside content; the three end calls at the bottom close
			// properties, content and the entry in that order.
			writer.WriteStartElement((atomPrefix + ContentPath), "http://www.w3.org/2005/Atom");
			writer.WriteAttributeString("type", "http://www.w3.org/2005/Atom", "application/xml");
			writer.WriteStartElement(metadataPrefix + "properties", metadataNs);
			GetProperties();
			if (properties.GetCount() > 0)
			{
				// Sorting the cached list in place puts names that share a prefix next to each
				// other, so OpenElements can keep common ancestor elements open. For
				// "Address/City" followed by "Address/Zip", Address stays open, City is closed and
				// Zip is opened.
				SortProperties(properties);
				ObjectList openNames = new ObjectList();
				for (System.Int32 propertyIndex = 0; propertyIndex < properties.GetCount(); propertyIndex++)
				{
					EntityProperty property = (EntityProperty)properties.GetItem(propertyIndex);
					// The leaf element is left open so the type and null attributes can be written
					// before its text; the next OpenElements call or the loop below closes it.
					OpenElements(writer, dataPrefix, property.Name(), openNames, version);
					if (!DataServiceClient.IsBlank(property.TypeName()))
					{
						writer.WriteAttributeString((metadataPrefix + "type"), metadataNs, property.TypeName());
					}
					if (property.IsNull())
					{
						writer.WriteAttributeString((metadataPrefix + "null"), metadataNs, "true");
					}
					else
					{
						writer.WriteString(property.Value());
					}
				}
				while (openNames.GetCount() > 0)
				{
					writer.WriteEndElement();
					openNames.RemoveAt((openNames.GetCount() - 1));
				}
			}
			writer.WriteEndElement();
			writer.WriteEndElement();
			writer.WriteEndElement();
			return writer.GetOutputBytes();
		}
		
		/// <summary>
		/// Keeps openNames as the stack of currently open element names. It closes elements beyond
		/// the longest prefix shared with the new name (compared case-insensitively) and opens the
		/// remaining parts in the data namespace. A blank name throws MailException 906.
		/// </summary>
		private void OpenElements(XmlStreamWriter writer, System.String prefix, System.String name, ObjectList openNames, System.Int32 version)
		{
			if (DataServiceClient.IsBlank(name))
			{
				throw new MailException(906, "Name cannot be empty.");
			}
			System.String[] parts = CodecUtilities.SplitByChars(name, "/");
			System.Int32 depth = 0;
			for (depth = 0; (depth < openNames.GetCount()) && (depth < parts.Length); depth++)
			{
				if (!DataServiceClient.EqualsIgnoreCase(parts[depth], (System.String)openNames.GetItem(depth)))
				{
					break;
				}
			}
			for (; openNames.GetCount() > depth; )
			{
				writer.WriteEndElement();
				openNames.RemoveAt((openNames.GetCount() - 1));
			}
			for (; depth < parts.Length; depth++)
			{
				writer.WriteStartElement((prefix + parts[depth]), GetDataNamespace(version));
				openNames.Add(parts[depth]);
			}
		}
		
		/// <summary>
		/// Bubble sort by ordinal name comparison that moves smaller names toward the front and
		/// stops after a pass with no swaps. Items are swapped only when strictly less, so equal
		/// names keep their order.
		/// </summary>
		private void SortProperties(ObjectList list)
		{
			if ((list == null) || (list.GetCount() <= 1))
			{
				return;
			}
			System.Int32 last = (list.GetCount() - 1);
			System.Boolean swapped = false;
			for (System.Int32 pass = 0; pass < last; pass++)
			{
				swapped = false;
				for (System.Int32 j = last; j > pass; j--)
				{
					EntityProperty current = (EntityProperty)list.GetItem(j);
					EntityProperty previous = (EntityProperty)list.GetItem((j - 1));
					if (CodecUtilities.CompareOrdinalText(current.Name(), previous.Name()) < 0)
					{
						System.Object item = list.GetItem(j);
						list.RemoveAt(j);
						list.Insert(item, (j - 1));
						swapped = true;
					}
				}
				if (!swapped)
				{
					break;
				}
			}
		}
		
		/// <summary>
		/// For JSON, walks the slash-separated path from root, appending any missing child at the
		/// end of its parent; "Address/City" creates Address and then City if they are absent. For
		/// both sources, the property cache is cleared so the new value appears on the next read.
		/// </summary>
		public override void SetValue(System.String path, System.String value)
		{
			if (isJson)
			{
				System.String[] parts = CodecUtilities.SplitByChars(path, "/");
				PathNode node = root;
				for (System.Int32 i = 0; i < parts.Length; i++)
				{
					System.String part = parts[i];
					if (node.FindChild(part) != null)
					{
						node = node.FindChild(part);
					}
					else
					{
						PathNode child = new PathNode();
						child.SetName(part);
						node.AddLast(child);
						node = node.FindChild(part);
					}
				}
				node.SetNameText(value);
				IsDirty = true;
			}
			else
			{
				base.SetValue(path, value);
			}
			properties = null;
		}
		
		/// <summary>
		/// Only the first matching child of the entry is used: a content element when
		/// GetContentType returns 3, or a direct properties element. The base path string records
		/// which layout was found, for each property's SourcePath.
		/// </summary>
		public ObjectList LoadPropertiesFromEntry()
		{
			if (properties == null)
			{
				if (EntryElement != null)
				{
					properties = new ObjectList();
					if (EntryElement != null)
					{
						for (XPathNode child = EntryElement.GetFirstChild(); child != null; child = child.GetNextSibling())
						{
							if (DataServiceClient.EqualsIgnoreCase(ContentPath, child.GetBaseUri()) && (GetContentType() == 3))
							{
								CollectXmlProperties(child.FindByName("properties"), "", "/content/properties/");
								break;
							}
							else if (DataServiceClient.EqualsIgnoreCase("properties", child.GetBaseUri()))
							{
								CollectXmlProperties(child, "", "/properties/");
								break;
							}
						}
					}
				}
			}
			return properties;
		}
		
		/// <summary>
		/// Nested elements recurse with a slash-joined prefix, so a City element inside Address
		/// becomes "Address/City". SetIsNull runs before SetValueText here, so any element with
		/// blank text ends up flagged null, whatever its null attribute says.
		/// </summary>
		private void CollectXmlProperties(XPathNode node, System.String prefix, System.String basePath)
		{
			if (node == null)
			{
				return;
			}
			if (!DataServiceClient.IsBlank(prefix) && (!prefix.EndsWith("/", System.StringComparison.Ordinal)))
			{
				prefix = (prefix + "/");
			}
			for (XPathNode child = node.GetFirstChild(); child != null; child = child.GetNextSibling())
			{
				if (child.CountChildren() > 0)
				{
					CollectXmlProperties(child, (prefix + child.GetBaseUri()), basePath);
				}
				else
				{
					EntityProperty property = new EntityProperty();
					property.SetName((prefix + child.GetBaseUri()));
					property.SetTypeName(GetAttributeValue(child, "type"));
					property.SetIsNull(DataServiceClient.EqualsIgnoreCase(GetAttributeValue(child, "null"), "true"));
					property.SetValueText(child.GetText());
					property.SetAttributes(FormatAttributes(child));
					property.SetSourcePath((sourceBasePath + basePath + prefix + child.GetBaseUri()));
					properties.Add(property);
				}
			}
		}
		
		/// <summary>
		/// Returns an empty string, not null, when the node has no attribute matching the name.
		/// </summary>
		private System.String GetAttributeValue(XPathNode node, System.String name)
		{
			PrefixedAttribute attribute = FindAttribute(node.Attributes, name);
			if (attribute == null)
			{
				return "";
			}
			return attribute.GetValue();
		}
		
		/// <summary>
		/// Two attributes type and null with values T and true produce the text: type="T"
		/// null="true". The trailing space is trimmed.
		/// </summary>
		private System.String FormatAttributes(XPathNode node)
		{
			System.String result = "";
			for (System.Int32 i = 0; i < node.Attributes.GetCount(); i++)
			{
				PrefixedAttribute attribute = (PrefixedAttribute)node.Attributes.GetItem(i);
				result = (result + attribute.GetLocalName() + "=\"" + attribute.GetValue() + "\" ");
			}
			return result.Trim();
		}
		
		/// <summary>
		/// Version 2 selects the newer namespace set; every other version value selects the older
		/// one. The two methods below follow the same rule.
		/// </summary>
		private System.String GetDataNamespace(System.Int32 version)
		{
			if (version == 2)
			{
				return "http://docs.oasis-open.org/odata/ns/data";
			}
			return "http://schemas.microsoft.com/ado/2007/08/dataservices";
		}
		
		private System.String GetMetadataNamespace(System.Int32 version)
		{
			if (version == 2)
			{
				return "http://docs.oasis-open.org/odata/ns/metadata";
			}
			return "http://schemas.microsoft.com/ado/2007/08/dataservices/metadata";
		}
		
		private System.String GetSchemeNamespace(System.Int32 version)
		{
			if (version == 2)
			{
				return "http://docs.oasis-open.org/odata/ns/scheme";
			}
			return "http://schemas.microsoft.com/ado/2007/08/dataservices/scheme";
		}
	}
	
	
	/// <summary>
	/// Builds JSON text in a buffer. needsComma records whether a value or closed container was
	/// just written, so the next name, value or opening bracket is preceded by a comma.
	/// </summary>
	internal class JsonWriter
		: CloneableBase
	{
		private TextBuilder2 buffer = new TextBuilder2();
		private System.Boolean needsComma;
		
		public JsonWriter()
		{
		}
		
		public void Reset()
		{
			buffer.Clear();
			needsComma = false;
		}
		
		public System.Byte[] GetBytes()
		{
			return CodecUtilities.EncodeUtf8Direct(buffer.GetText());
		}
		
		public void WriteStartObject()
		{
			if (needsComma)
			{
				buffer.Append(',');
			}
			buffer.Append('{');
			needsComma = false;
		}
		
		public void WriteEndObject()
		{
			buffer.Append('}');
			needsComma = true;
		}
		
		public void WriteStartArray()
		{
			if (needsComma)
			{
				buffer.Append(',');
			}
			buffer.Append('[');
			needsComma = false;
		}
		
		public void WriteEndArray()
		{
			buffer.Append(']');
			needsComma = true;
		}
		
		public void WritePropertyName(System.String name)
		{
			if (needsComma)
			{
				buffer.Append(',');
			}
			// Cleared so the value that follows the colon is not preceded by a comma.
			needsComma = false;
			buffer.Append('"');
			buffer.AppendText(EscapeText(name));
			buffer.AppendText("\":");
		}
		
		public void WriteStringValue(System.String value)
		{
			WriteValueWithQuotes(value, true);
		}
		
		private static System.String EscapeText(System.String text)
		{
			if (text == null)
			{
				return text;
			}
			return JsonDomParser.EscapeStringWith(text, false, false);
		}
		
		/// <summary>
		/// Unquoted text is appended without escaping, so callers must pass text that is already a
		/// valid JSON literal, such as a number, true or null.
		/// </summary>
		public void WriteValueWithQuotes(System.String value, System.Boolean quoted)
		{
			if (needsComma)
			{
				buffer.Append(',');
			}
			if (quoted)
			{
				buffer.Append('"');
				value = EscapeText(value);
			}
			buffer.AppendText(value);
			if (quoted)
			{
				buffer.Append('"');
			}
			needsComma = true;
		}
		
		/// <summary>
		/// Example: sorted values "Address/City"="X" (code 2), "Address/Zip"="1" (code 3) and
		/// "Name"="N" (code 2) produce {"Address":{"City":"X","Zip":1},"Name":"N"}. OpenPath opens
		/// and closes the nested object as the path prefixes change, and the loop below closes
		/// whatever is still open before the root object is ended.
		/// </summary>
		public System.Byte[] SerializeProperties(ObjectList values)
		{
			WriteStartObject();
			if (values.GetCount() > 0)
			{
				SortValues(values);
				ObjectList segments = new ObjectList();
				for (System.Int32 i = 0; i < values.GetCount(); i++)
				{
					NamedValue value = (NamedValue)values.GetItem(i);
					OpenPath(value.Name, segments);
					System.Int32 typeCode = value.TypeCode;
					switch (typeCode)
					{
						// Type codes 0, 1, 3, 4 and 5 are written bare, without quotes; GetEdmKind
						// returns 3 for numeric Edm types and 4 for Edm.Boolean. Every other code
						// is written as a quoted string, with the value text escaped.
						case 0:
						case 1:
						case 3:
						case 4:
						case 5:
							WriteValueWithQuotes(value.Value, false);
							break;
						default:
							WriteStringValue(value.Value);
							break;
					}
				}
				// The first segment is a property of the root object, which the final
				// WriteEndObject closes, so one fewer bracket than the number of open segments is
				// written here.
				while (segments.GetCount() > 1)
				{
					JsonPathSegment segment = (JsonPathSegment)segments.GetItem((segments.GetCount() - 1));
					if (segment.IsIndex())
					{
						WriteEndArray();
					}
					else if (segment.IsObjectSegment())
					{
						WriteEndObject();
					}
					segments.RemoveAt((segments.GetCount() - 1));
				}
			}
			WriteEndObject();
			return GetBytes();
		}
		
		private void SortValues(ObjectList list)
		{
			if ((list == null) || (list.GetCount() <= 1))
			{
				return;
			}
			System.Int32 last = (list.GetCount() - 1);
			System.Boolean swapped = false;
			for (System.Int32 pass = 0; pass < last; pass++)
			{
				swapped = false;
				for (System.Int32 j = last; j > pass; j--)
				{
					NamedValue current = (NamedValue)list.GetItem(j);
					NamedValue previous = (NamedValue)list.GetItem((j - 1));
					if (CodecUtilities.CompareOrdinalText(current.Name, previous.Name) < 0)
					{
						System.Object item = list.GetItem(j);
						list.RemoveAt(j);
						list.Insert(item, (j - 1));
						swapped = true;
					}
				}
				if (!swapped)
				{
					break;
				}
			}
		}
		
		/// <summary>
		/// A leading "/json", in any case, is removed first. When k segments must be removed, only
		/// k−1 brackets are written, because the deepest segment names a value rather than a
		/// container. In the example above, moving from Address/Zip to Name removes two segments
		/// and writes a single '}'.
		/// </summary>
		private void OpenPath(System.String path, ObjectList segments)
		{
			if (DataServiceClient.IsBlank(path))
			{
				throw new MailException(906, "Name cannot be empty.");
			}
			if (path.ToLower(System.Globalization.CultureInfo.InvariantCulture).StartsWith("/json", System.StringComparison.Ordinal))
			{
				path = CodecUtilities.SubstringFrom(path, 5);
			}
			System.String[] parts = CodecUtilities.SplitByChars(path, "/");
			System.Int32 depth = 0;
			for (depth = 0; (depth < segments.GetCount()) && (depth < parts.Length); depth++)
			{
				if (!DataServiceClient.EqualsIgnoreCase(parts[depth], ((JsonPathSegment)segments.GetItem(depth)).Name()))
				{
					break;
				}
			}
			for (; segments.GetCount() > depth; )
			{
				JsonPathSegment closing = (JsonPathSegment)segments.GetItem((segments.GetCount() - 1));
				if ((segments.GetCount() - depth) > 1)
				{
					if (closing.IsIndex())
					{
						WriteEndArray();
					}
					else if (closing.IsObjectSegment())
					{
						WriteEndObject();
					}
				}
				segments.RemoveAt((segments.GetCount() - 1));
			}
			System.Int32 added = 0;
			for (; depth < parts.Length; depth++)
			{
				// hasChildren is true for every segment of a multi-part path, including its last
				// one, so only single-part paths get the leaf kind 2. The first new segment only
				// writes a property name, while later ones first open an object.
				JsonPathSegment segment = new JsonPathSegment(parts[depth], (parts.Length > 1));
				if (segment.IsIndex())
				{
					WriteStartArray();
				}
				else
				{
					if (added > 0)
					{
						WriteStartObject();
					}
					WritePropertyName(segment.Name());
				}
				++added;
				segments.Add(segment);
			}
		}
	}
	
	
	/// <summary>
	/// Kind 1 marks a bracketed index such as "[2]", kind 0 an object segment, and kind 2 a
	/// single-part leaf. The initial value is always replaced by the constructor.
	/// </summary>
	internal class JsonPathSegment
		: CloneableBase
	{
		private System.String name = "";
		private System.Int32 kind = 5;
		
		public JsonPathSegment(System.String segmentName, System.Boolean hasChildren)
		{
			name = segmentName;
			kind = DetectKind(segmentName, hasChildren);
		}
		
		public System.String Name()
		{
			return name;
		}
		
		public System.Int32 Kind()
		{
			return kind;
		}
		
		public System.Boolean IsIndex()
		{
			return kind == 1;
		}
		
		public System.Boolean IsObjectSegment()
		{
			return kind == 0;
		}
		
		private static System.Int32 DetectKind(System.String segmentName, System.Boolean hasChildren)
		{
			if ((!CodecUtilities.IsNullOrEmpty(segmentName)) && ((segmentName[0] == '[') && (segmentName.IndexOf(']') > 0)))
			{
				return 1;
			}
			else if (!hasChildren)
			{
				return 2;
			}
			return 0;
		}
	}
	
	
	/// <summary>
	/// TypeCode decides in SerializeProperties whether Value is written bare or as an escaped
	/// quoted string.
	/// </summary>
	internal class NamedValue
		: CloneableBase
	{
		public NamedValue(System.String name, System.String value, System.Int32 typeCode)
		{
			Name = name;
			Value = value;
			TypeCode = typeCode;
		}
		
		/// <summary>
		/// Property name.
		/// </summary>
		public System.String Name;
		
		/// <summary>
		/// Property value.
		/// </summary>
		public System.String Value;
		
		/// <summary>
		/// Property type.
		/// </summary>
		public System.Int32 TypeCode;
	}
	
	
	internal class AtomLink
		: CloneableBase
	{
		private System.String title;
		private System.String href;
		private System.String rel;
		
		public AtomLink()
		{
		}
		
		public AtomLink(System.String linkTitle, System.String linkHref, System.String linkRel)
		{
			title = linkTitle;
			href = linkHref;
			rel = linkRel;
		}
		
		/// <summary>
		/// Property HRef.
		/// </summary>
		public System.String Href()
		{
			return href;
		}
		
		public System.String Title()
		{
			return title;
		}
		
		/// <summary>
		/// Property Rel.
		/// </summary>
		public System.String Rel()
		{
			return rel;
		}
		
		/// <summary>
		/// MemberwiseClone makes a shallow copy, so the clone shares the same string instances.
		/// </summary>
		public override System.Object Clone()
		{
			return MemberwiseClone();
		}
	}
	
	
	/// <summary>
	/// One flattened property. Because SetValueText and SetIsNull each change the null flag, the
	/// order in which they are called decides the final state.
	/// </summary>
	internal class EntityProperty
		: CloneableBase
	{
		private System.String attributes;
		private System.String name;
		private System.String value;
		private System.String sourcePath;
		private System.Boolean isNull;
		private System.String typeName;
		
		public EntityProperty()
		{
		}
		
		public EntityProperty(System.String propertyName, System.String propertyValue)
		{
			SetName(propertyName);
			SetValueText(propertyValue);
		}
		
		public EntityProperty(System.String propertyName, System.String propertyValue, System.String propertyType)
		{
			SetName(propertyName);
			SetValueText(propertyValue);
			SetTypeName(propertyType);
		}
		
		public System.String Attributes()
		{
			return attributes;
		}
		
		public void SetAttributes(System.String text)
		{
			attributes = text;
		}
		
		public System.String Name()
		{
			return name;
		}
		
		public void SetName(System.String text)
		{
			name = text;
		}
		
		public System.String Value()
		{
			return value;
		}
		
		/// <summary>
		/// Blank text marks the property null; a later SetIsNull call can override this.
		/// </summary>
		public void SetValueText(System.String text)
		{
			value = text;
			isNull = DataServiceClient.IsBlank(text);
		}
		
		public System.String SourcePath()
		{
			return sourcePath;
		}
		
		internal void SetSourcePath(System.String text)
		{
			sourcePath = text;
		}
		
		public System.Boolean IsNull()
		{
			return isNull;
		}
		
		/// <summary>
		/// Setting true also clears the value to an empty string; setting false leaves the value
		/// unchanged.
		/// </summary>
		public void SetIsNull(System.Boolean flag)
		{
			isNull = flag;
			if (flag)
			{
				value = "";
			}
		}
		
		public System.String TypeName()
		{
			return typeName;
		}
		
		public void SetTypeName(System.String text)
		{
			typeName = text;
		}
		
		/// <summary>
		/// A name without a dot gets "Edm." added in front, and matching is by substring. "Int32"
		/// becomes "Edm.Int32" and returns 3, as do the Int, Double and Float family; "Boolean"
		/// returns 4. A null or empty type, or one such as "Edm.String", returns 2, which
		/// JsonWriter quotes.
		/// </summary>
		public System.Int32 GetEdmKind()
		{
			if (!CodecUtilities.IsNullOrEmpty(typeName))
			{
				System.String edmName = (typeName.IndexOf('.') < 0) ? ("Edm." + typeName) : typeName;
				if (edmName.IndexOf("Edm.Double", System.StringComparison.Ordinal) >= 0 || edmName.IndexOf("Edm.Float", System.StringComparison.Ordinal) >= 0 || edmName.IndexOf("Edm.Int", System.StringComparison.Ordinal) >= 0)
				{
					return 3;
				}
				else if (edmName.IndexOf("Edm.Boolean", System.StringComparison.Ordinal) >= 0)
				{
					return 4;
				}
			}
			return 2;
		}
		
		public override System.Object Clone()
		{
			return MemberwiseClone();
		}
	}
}
