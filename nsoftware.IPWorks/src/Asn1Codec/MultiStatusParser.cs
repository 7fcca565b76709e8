/*
 * Reads a WebDAV multistatus XML reply and reports each response's properties to the owning
 * DavClient. A state field follows the nesting multistatus → response → propstat → prop, and
 * skipDepth counts elements it is not interested in or, inside prop, how deep it is in a property.
 * In all-properties mode it collects display name, content language, length, type, last-modified
 * date and the collection flag, then calls OnDirectoryEntry for each propstat with status 200.
 * Otherwise it copies each property's raw XML into a new client property, stamps the propstat
 * status text on the properties added, and passes the whole response XML to OnResourceProperties.
 * Prefix mappings are tracked so captured fragments keep their xmlns declarations.
 */
namespace Asn1Codec {
	internal class MultiStatusParser : LenientXmlReader 
	{
		private const int StateStart = 0;
		private const int StateMultiStatus = 1;
		private const int StateResponse = 2;
		private const int StatePropStat = 3;
		private const int StateProp = 4;
		private bool isCollection;
		private DavClient client;
		private int state;
		/// <summary>
		/// Outside prop this counts open elements being ignored; inside prop it is the depth below
		/// the prop element, so 1 means inside a property element.
		/// </summary>
		private int skipDepth;
		private Support.TextBuilder currentText;
		private Support.TextBuilder propertyXml;
		private ByteBuffer responseXml;
		private Support.TextBuilder href = new Support.TextBuilder();
		private Support.TextBuilder status = new Support.TextBuilder();
		private Support.TextBuilder responseDescription = new Support.TextBuilder();
		private Support.TextBuilder displayName = new Support.TextBuilder();
		private Support.TextBuilder contentLanguage = new Support.TextBuilder();
		private Support.TextBuilder contentLength = new Support.TextBuilder();
		private Support.TextBuilder contentType = new Support.TextBuilder();
		private Support.TextBuilder lastModified = new Support.TextBuilder();
		/// <summary>
		/// Property count when the current propstat began; properties from that index up were added
		/// inside it and receive its status text.
		/// </summary>
		private int propStatStart = -1;
		/// <summary>
		/// prefixes and namespaceUris are parallel lists of the prefix bindings currently in scope.
		/// </summary>
		private Support.ObjectList prefixes = new Support.ObjectList();
		private Support.ObjectList namespaceUris = new Support.ObjectList();
		private Support.ObjectList pendingAttributes = new Support.ObjectList();
		internal MultiStatusParser(DavClient owner, object context) : base(null, context) 
		{
			client = owner;
			SetValidating(false);
			SetNamespaceAware(true);
		}
		/// <summary>
		/// Each character is copied into the active capture buffers before it goes to the base
		/// reader. A start tag has therefore already passed when StartElement creates a buffer,
		/// which is why StartElement writes that tag into the buffer itself, while later content
		/// and the closing tag are captured raw.
		/// </summary>
		public override void ProcessText(string text) 
		{
			if (text == null || text.Length == 0) 
			{
				return;
			}
			for (int i = 0; i < text.Length; i++) 
			{
				char c = text[i];
				if (propertyXml != null) 
				{
					propertyXml.Append(c);
				}
				if (responseXml != null) 
				{
					responseXml.AppendChar(c);
				}
				base.ProcessText(CodecUtilities.SubstringRange(text, i, i + 1));
			}
		}
		public override void ResetState() 
		{
			base.ResetState();
			state = 0;
		}
		/// <summary>
		/// Builds an xmlns declaration for every prefix in scope plus the element's own attributes,
		/// and keeps a copy of the attributes for the description written when the property ends.
		/// </summary>
		private string BuildNamespaceAttributes() 
		{
			Support.TextBuilder result = new Support.TextBuilder();
			for (int i = 0; i < prefixes.GetCount(); i++) 
			{
				try 
				{
					result.Append(" xmlns:").Append((string)prefixes.GetItem(i)).Append("=\"").Append((string)namespaceUris.GetItem(i)).Append("\"");
				} catch (System.Exception) 
				{
				}
			}
			for (int j = 0; j < attributes.GetCount(); j++) 
			{
				PrefixedAttribute attribute = (PrefixedAttribute)attributes.GetItem(j);
				try 
				{
					result.Append(" ").Append(attribute.GetLocalName()).Append("=\"").Append(attribute.GetValue()).Append("\"");
				} catch (MailException error) 
				{
					ReportError(error);
				}
			}
			pendingAttributes = (Support.ObjectList)attributes.Clone();
			return result.GetText();
		}
		public override void StartElement(string namespaceUri, string localName, string qualifiedName, bool isEmpty) 
		{
			currentText = null;
			// Inside an ignored subtree only the depth is tracked; in state 4 depth is handled by
			// the case below.
			if (skipDepth > 0 && state != 4) 
			{
				skipDepth++;
				return;
			}
			string fullName = namespaceUri + localName;
			switch (state) 
			{
				default:
					return;
				case 0:
					if (fullName.Equals("DAV:multistatus")) 
					{
						state = 1;
						return;
					}
					skipDepth++;
					return;
				case 1:
					if (fullName.Equals("DAV:response")) 
					{
						state = 2;
						client.ClearProperties();
						responseXml = new ByteBuffer();
						href = new Support.TextBuilder();
						responseXml.Append("<").Append(qualifiedName).Append(BuildNamespaceAttributes()).Append(">");
						return;
					}
					skipDepth++;
					return;
				// For href, currentText is set and the code falls through to skipDepth++, so the
				// href text is collected while its end tag later takes the skip path and
				// decrements back.
				case 2:
					if (fullName.Equals("DAV:href")) 
					{
						currentText = href;
					}
					else if (fullName.Equals("DAV:propstat")) 
					{
						state = 3;
						// Records where this propstat's properties begin so its status can be
						// applied to them at its end.
						propStatStart = client.GetPropertyCount();
						status = new Support.TextBuilder();
						return;
					}
					skipDepth++;
					return;
				case 3:
					if (fullName.Equals("DAV:status")) 
					{
						currentText = status;
					}
					else if (fullName.Equals("DAV:prop")) 
					{
						state = 4;
						return;
					}
					else if (fullName.Equals("DAV:responsedescription")) 
					{
						currentText = responseDescription;
					}
					skipDepth++;
					return;
				// skipDepth 0 here means a direct child of prop, that is, a property element;
				// every element in prop raises the depth, whether captured or not.
				case 4:
					if (skipDepth == 0) 
					{
						if (client.AllPropInProgress) 
						{
							if (fullName.Equals("DAV:displayname")) 
							{
								currentText = new Support.TextBuilder();
							}
							else if (fullName.Equals("DAV:getcontentlanguage")) 
							{
								currentText = new Support.TextBuilder();
							}
							else if (fullName.Equals("DAV:getcontentlength")) 
							{
								currentText = new Support.TextBuilder();
							}
							else if (fullName.Equals("DAV:getcontenttype")) 
							{
								currentText = new Support.TextBuilder();
							}
							else if (fullName.Equals("DAV:getlastmodified")) 
							{
								currentText = new Support.TextBuilder();
							}
							else if (client.PropertyNames.FindIndex(localName) >= 0) 
							{
								currentText = new Support.TextBuilder();
							}
						}
						else 
						{
							// Outside all-properties mode the property's XML is captured from its
							// start tag onward.
							propertyXml = new Support.TextBuilder();
							propertyXml.Append("<").Append(qualifiedName).Append(BuildNamespaceAttributes()).Append(isEmpty ? "/>" : ">");
						}
					}
					skipDepth++;
					return;
			}
		}
		public override void EndElement(string namespaceUri, string localName, string qualifiedName, bool isEmpty) 
		{
			if (skipDepth > 0 && state != 4) 
			{
				skipDepth--;
				currentText = null;
				return;
			}
			switch (state) 
			{
				default:
					return;
				case 1:
					state = 0;
					return;
				// Closing a response hands its href and full XML to the client unless in
				// all-properties mode.
				case 2:
					state = 1;
					if (!client.AllPropInProgress) 
					{
						client.OnResourceProperties(href.GetText(), responseXml.GetText());
					}
					href = null;
					responseXml = null;
					return;
				case 3:
					state = 2;
					if (client.AllPropInProgress) 
					{
						// A status line with too few tokens parses as "200", so a missing status
						// still produces a directory entry.
						if (ParseStatusCode(status.GetText()).Equals("200")) 
						{
							client.OnDirectoryEntry(href.GetText(), displayName.GetText(), contentLanguage.GetText(), contentLength.GetText(), contentType.GetText(), lastModified.GetText(), isCollection);
						}
					}
					else 
					{
						try 
						{
							string statusCode = ParseStatusCode(status.GetText());
							string statusText = ParseStatusText(status.GetText());
							// For a non-200 status the response description is appended, for
							// example "Not Found: no such property".
							if (!statusCode.Equals("200") && responseDescription.Length > 0) 
							{
								statusText = statusText + ": " + responseDescription.GetText();
							}
							if (propStatStart > -1 && status.Length > 0) 
							{
								for (int index = propStatStart; index < client.GetPropertyCount(); index++) 
								{
									client.GetProperty(index).SetValue(statusText);
								}
							}
						} catch (MailException) 
						{
						}
					}
					// Collected values are reset after each propstat so one propstat's fields do
					// not leak into the next.
					displayName = new Support.TextBuilder();
					contentLanguage = new Support.TextBuilder();
					contentLength = new Support.TextBuilder();
					contentType = new Support.TextBuilder();
					lastModified = new Support.TextBuilder();
					isCollection = false;
					if (client.PropertyNames.GetSize() > 0 && client.AllPropInProgress) 
					{
						client.ClearProperties();
					}
					propStatStart = -1;
					status = new Support.TextBuilder();
					return;
				case 4:
					// Depth 0 in state 4 is the closing prop tag, which returns to the propstat
					// state.
					if (skipDepth == 0) 
					{
						state = 3;
						return;
					}
					skipDepth--;
					// Depth 0 after decrementing means a property element just closed, so its
					// collected value is stored.
					if (skipDepth == 0) 
					{
						string name = namespaceUri + localName;
						try 
						{
							if (client.AllPropInProgress) 
							{
								if (name.Equals("DAV:displayname")) 
								{
									displayName = currentText;
								}
								else if (name.Equals("DAV:getcontentlanguage")) 
								{
									contentLanguage = currentText;
								}
								else if (name.Equals("DAV:getcontentlength")) 
								{
									contentLength = currentText;
								}
								else if (name.Equals("DAV:getcontenttype")) 
								{
									contentType = currentText;
								}
								else if (name.Equals("DAV:getlastmodified")) 
								{
									lastModified = currentText;
								}
								else if (client.PropertyNames.FindIndex(localName) >= 0) 
								{
									// A matching custom property is appended as a new client
									// property holding its local name, namespace and text.
									int count = client.GetPropertyCount();
									client.ResizeProperties(count + 1);
									DavProperty property = client.GetProperty(count);
									property.SetHref(localName);
									property.SetXmlNamespace(namespaceUri);
									property.SetItemType(currentText == null ? "" : currentText.GetText());
								}
							}
							else 
							{
								int newIndex = client.GetPropertyCount();
								client.ResizeProperties(newIndex + 1);
								DavProperty property = client.GetProperty(newIndex);
								string description = "";
								string prefix;
								string xml;
								int start;
								int end;
								for (int i = 0; i < pendingAttributes.GetCount(); i++) 
								{
									if (i > 0) 
									{
										description += " ";
									}
									PrefixedAttribute attribute = (PrefixedAttribute)pendingAttributes.GetItem(i);
									description = description + attribute.GetPrefix() + ":" + attribute.GetLocalName() + "=\"" + attribute.GetValue() + "\"";
								}
								pendingAttributes.Clear();
								// The prefix is the part of the qualified name before ':' and is
								// empty when there is none.
								prefix = qualifiedName.IndexOf(":", System.StringComparison.Ordinal) >= 0 ? CodecUtilities.SubstringRange(qualifiedName, 0, qualifiedName.IndexOf(":", System.StringComparison.Ordinal)) : "";
								property.SetDescription(description);
								property.SetHref(localName);
								property.SetXmlNamespace(namespaceUri);
								xml = propertyXml.GetText();
								// The inner content lies between the first '>' and the last '<' of
								// the captured XML: "<D:foo>bar</D:foo>" gives "bar". For a
								// self-closing "<x/>", end is 0 and start is past it, so no value
								// is set.
								start = xml.IndexOf(">", System.StringComparison.Ordinal) + 1;
								end = xml.LastIndexOf("<", System.StringComparison.Ordinal);
								if (start > 0 && end > start) 
								{
									property.SetItemType(CodecUtilities.SubstringRange(xml, start, end));
								}
								propertyXml = null;
							}
						} catch (MailException) 
						{
						}
						currentText = null;
					}
					else if (skipDepth == 1 && client.AllPropInProgress && (namespaceUri + localName).Equals("DAV:collection")) 
					{
						isCollection = true;
					}
					return;
			}
		}
		/// <summary>
		/// Resolves the five predefined entities and decimal character references such as "#65" to
		/// 'A'. A name that resolves to nothing, including a hex reference like "#x41" whose parse
		/// fails, is written back unchanged as "&amp;name;".
		/// </summary>
		public override void ResolveEntity(string name, Support.TextBuilder output) 
		{
			output.SetLength(0);
			if (name.Equals("lt")) 
			{
				output.Append("<");
			}
			else if (name.Equals("gt")) 
			{
				output.Append(">");
			}
			else if (name.Equals("amp")) 
			{
				output.Append("&");
			}
			else if (name.Equals("apos")) 
			{
				output.Append("'");
			}
			else if (name.Equals("quot")) 
			{
				output.Append("\"");
			}
			else if (name.StartsWith("#", System.StringComparison.Ordinal)) 
			{
				try 
				{
					char c = (char) int.Parse(CodecUtilities.SubstringFrom(name, 1));
					output.Append(c);
				} catch (System.Exception) 
				{
				}
			}
			if (output.Length == 0) 
			{
				output.Append("&" + name + ";");
			}
		}
		private string LookupNamespace(string prefix) {
			for (int i = 0; i < client.GetNamespaces().GetCount(); i++) 
			{
				NamespaceNode node = (NamespaceNode)client.GetNamespaces().GetItem(i);
				if (node.GetPrefix().Equals(prefix)) 
				{
					return node.GetNamespaceUri();
				}
			}
			return "";
		}
		/// <summary>
		/// Returns the second whitespace-separated token, for example 404 from a line whose tokens
		/// are a protocol tag, 404 and Not Found; too few tokens give "200".
		/// </summary>
		protected internal string ParseStatusCode(string statusLine) {
			Support.StringTokenizer tokenizer = new Support.StringTokenizer(statusLine);
			try {
				tokenizer.NextToken();
				return tokenizer.NextToken();
			} catch (System.Exception) {
				return "200";
			}
		}
		protected internal string ParseStatusText(string statusLine) {
			Support.StringTokenizer tokenizer = new Support.StringTokenizer(statusLine);
			try 
			{
				tokenizer.NextToken();
				string code = tokenizer.NextToken();
				// The text starts one character after the first occurrence of the code, so the
				// example line yields "Not Found". If nothing follows the code, or parsing fails,
				// the result is "OK".
				int start = statusLine.IndexOf(code, System.StringComparison.Ordinal) + code.Length + 1;
				if (start < statusLine.Length) 
				{
					return CodecUtilities.SubstringFrom(statusLine, start);
				}
				return "OK";
			} catch (System.Exception) {
				return "OK";
			}
		}
		/// <summary>
		/// Adds the URI to the client's namespace list only if it is not there already. It then
		/// binds the prefix in the local lists, replacing the URI when the prefix is already bound.
		/// </summary>
		public override void OnStartPrefixMapping(string prefix, string uri) {
			Support.ObjectList namespaces = client.GetNamespaces();
			bool known = false;
			int index;
			for (int i = 0; i < namespaces.GetCount(); i++) 
			{
				if (((NamespaceNode)namespaces.GetItem(i)).GetNamespaceUri().Equals(uri)) 
				{
					known = true;
				}
			}
			if (!known) 
			{
				client.GetNamespaces().Add((object)new NamespaceNode(uri, prefix));
			}
			index = prefixes.IndexOf((object)prefix);
			if (index < 0) 
			{
				prefixes.AddItem(prefix);
				namespaceUris.AddItem(uri);
				return;
			}
			namespaceUris.SetItem(uri, index);
		}
		public override void OnEndPrefixMapping(string prefix) 
		{
			int index = prefixes.IndexOf((object)prefix);
			if (index > -1) 
			{
				prefixes.RemoveAt(index);
				namespaceUris.RemoveAt(index);
			}
		}
		/// <summary>
		/// Text is kept only while an element of interest has set currentText; all other character
		/// data is dropped.
		/// </summary>
		public override void AppendCharacters(string text) {
			if (currentText != null) 
			{
				currentText.Append(text);
			}
		}
		public override void OnCData(string kind, string text) {
			if (currentText != null && kind.Equals("CDATA")) 
			{
				currentText.Append(text);
			}
		}
	}
}
