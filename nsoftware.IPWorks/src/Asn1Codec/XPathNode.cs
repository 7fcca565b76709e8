using System;

namespace Asn1Codec
{
	/// <summary>
	/// A tree node with parent, sibling and child links, a name record that may be shared with
	/// other nodes, attribute and namespace lists, text and source positions.
	/// </summary>
	internal class XPathNode : CloneableBase
	{
		internal Support.ObjectList Namespaces;
		internal Support.ObjectList Attributes;
		/// <summary>
		/// Built lazily by GetChildList and cleared by every insert or removal so it never lists
		/// stale children.
		/// </summary>
		internal Support.ObjectList childCache; // cached list of children

		private QualifiedName info;

		// Actual String value in the text node
		internal string Text;

		internal int Start;

		internal int Index;

		internal int End;

		internal int Line;

		private int childCount; // number of children

		/// <summary>
		/// False while info is shared with another node; EnsureInfo copies it before the first
		/// write.
		/// </summary>
		private bool ownsInfo;
		private XPathNode parent;
		private XPathNode previousSibling;
		private XPathNode nextSibling;
		private XPathNode firstChild;
		private XPathNode lastChild;

		public XPathNode()
		{
			Namespaces = new Support.ObjectList();
			Attributes = new Support.ObjectList();
			info = new QualifiedName();
			ownsInfo = true;
			Text = "";
		}

		public XPathNode(XPathNode p_, string ns_, string d_, string tag_, string value_, Support.ObjectList at_,
			Support.ObjectList nsList_, int m_, int e_)
		{
			parent = p_;
			info = new QualifiedName(tag_, value_, ns_, d_);
			ownsInfo = true;
			Attributes = at_;
			Namespaces = nsList_;
			Start = m_;
			End = e_;
			Text = "";
		}

		internal XPathNode(XPathNode p_, QualifiedName tag_, Support.ObjectList at_, Support.ObjectList nsList_, int m_, int e_)
		{
			parent = p_;
			info = tag_;
			ownsInfo = false;
			Attributes = at_;
			Namespaces = nsList_;
			Start = m_;
			End = e_;
			Text = "";
		}

		public int GetStart()
		{
			return Start;
		}

		public void SetStart(int b)
		{
			Start = b;
		}

		public int GetIndex()
		{
			return Index;
		}

		public void SetIndex(int p)
		{
			Index = p;
		}

		public void SetLine(int e)
		{
			Line = e;
		}

		public int GetLine()
		{
			return Line;
		}

		public void SetEnd(int l)
		{
			End = l;
		}

		public int GetEnd()
		{
			return End;
		}

		public Support.ObjectList GetNamespaces()
		{
			return Namespaces;
		}

		public Support.ObjectList GetAttributes()
		{
			return Attributes;
		}

		public string GetAttribute(string name_)
		{
			for (int i = 0; i < Attributes.GetCount(); i++)
			{
				PrefixedAttribute a = (PrefixedAttribute) Attributes.GetItem(i);
				if (a.GetLocalName().Equals(name_))
				{
					return a.GetValue();
				}
			}
			return "";
		}

		public string GetPrefix()
		{
			// The getters pass through different QualifiedName fields than their names suggest, so
			// check the mapping before changing any of them.
			return info.qualifiedName;
		}

		public string GetLocalName()
		{
			return info.namespaceUri;
		}

		public void SetLocalName(string v_)
		{
			EnsureInfo().namespaceUri = v_;
		}

		public string GetNamespaceUri()
		{
			return info.prefix;
		}

		public void SetNamespaceUri(string n_)
		{
			EnsureInfo().SetPrefix(n_);
		}

		public string GetSortKey()
		{
			return info.GetFullPath();
		}

		public string GetBaseUri()
		{
			return info.localName;
		}

		public void SetBaseUri(string d_)
		{
			EnsureInfo().SetLocalName(d_);
		}

		public string GetPath()
		{
			string s = "";
			// Builds the path from the root down, one "/" segment per level, so the root's own
			// name comes first.
			if (parent != null)
			{
				s = parent.GetPath();
			}
			return s + "/" + GetPrefix();
		}

		/// <summary>
		/// Returns number of children
		/// </summary>
		public int GetChildCount()
		{
			return childCount;
		}

		/// <summary>
		/// Return a pointer to the first child
		/// </summary>
		public XPathNode GetFirstChild()
		{
			return firstChild;
		}

		/// <summary>
		/// Return a pointer to the last child
		/// </summary>
		public XPathNode GetLastChild()
		{
			return lastChild;
		}

		/// <summary>
		/// Return a pointer to the next sibling
		/// </summary>
		public XPathNode GetNextSibling()
		{
			return nextSibling;
		}

		/// <summary>
		/// Return a pointer to the previous sibling
		/// </summary>
		public XPathNode GetPreviousSibling()
		{
			return previousSibling;
		}

		public XPathNode GetParent()
		{
			return parent;
		}

		/// <summary>
		/// Used to do Copy-on-Write
		/// </summary>
		internal QualifiedName EnsureInfo()
		{
			// A shared record is copied before the change, so nodes built from the same
			// QualifiedName are not changed with it.
			if (info == null || !ownsInfo)
			{
				info = new QualifiedName(info);
				ownsInfo = true;
			}
			return info;
		}

		public void SetInfo(string tag_, string ns_, string d_)
		{
			info = new QualifiedName(tag_, ns_, d_);
			ownsInfo = true;
		}

		/// <summary>
		/// Number of child nodes
		/// </summary>
		/// <returns>the number of child nodes</returns>
		public int CountChildren()
		{
			return childCount;
		}

		/// <summary>
		/// The list is only rebuilt after a structural change; callers get the same instance until
		/// then.
		/// </summary>
		public Support.ObjectList GetChildList()
		{
			if (childCache == null)
			{
				childCache = new Support.ObjectList(childCount);
				for (XPathNode n = firstChild; n != null; n = n.nextSibling)
				{
					childCache.Add(n);
				}
			}
			return childCache;
		}

		/// <summary>
		/// Number of children of the parent node
		/// </summary>
		public int GetSiblingCount(string item)
		{
			if (parent != null)
			{
				return parent.childCount;
			}
			return 0;
		}

		/// <summary>
		/// Returns namespace value for name
		/// </summary>
		public string LookupNamespace(string name_)
		{
			for (int i = 0; i < Namespaces.GetCount(); i++)
			{
				NamespaceNode a = (NamespaceNode) Namespaces.GetItem(i);
				// A declaration matches on either its prefix or its URI, and the URI is returned
				// in both cases.
				if (a.GetPrefix().Equals(name_) || a.GetNamespaceUri().Equals(name_))
				{
					return a.GetNamespaceUri();
				}
			}
			// Unresolved names walk up to the root; an empty string means no declaration was found
			// anywhere.
			if (parent == null)
			{
				return "";
			}
			else
			{
				return parent.LookupNamespace(name_);
			}
		}

		/// <summary>
		/// Return the node that matches specified path
		/// </summary>
		public XPathNode SelectNode(string path)
		{
			return SelectNodeByToken(new Support.StringTokenizer(path, "/"));
		}

		/// <summary>
		/// return the node that equals the specified path sequence
		/// </summary>
		public XPathNode SelectNodeByToken(Support.StringTokenizer path)
		{
			return SelectNodeCore(path, false);
		}

		/// <summary>
		/// Return a pointer to the child at the end of the specified path.
		/// 1. if exact, path must match entire tree from current node
		/// 2. if not exact, path is relative to a sibling or child of this node
		/// </summary>
		/// <param name="path">path</param>
		/// <param name="exact">if true, path must match entire tree starting at this node</param>
		public XPathNode SelectNodeCore(Support.StringTokenizer path, bool exact)
		{
			XPathNode r = null;
			// Consumes one path segment per call; the rest of the tokenizer is passed to the
			// chosen node.
			string s = path.NextToken();

			if (s.Equals("."))
			{
				r = this;
			}
			else if (s.Equals(".."))
			{
				r = parent;
			}
			else
			{
				int i;
				int j = 0;
				int k = 0;
				string x = "";
				// A filter in square brackets is cut off before the name is resolved, so "a[2]"
				// gives name "a" and filter "2".
				if ((i = s.IndexOf("[", StringComparison.Ordinal)) > -1)
				{
					k = s.IndexOf("]", i, StringComparison.Ordinal);
					x = CodecUtilities.SubstringRange(s, (i + 1), k).Trim();
					s = CodecUtilities.SubstringRange(s, 0, i).Trim();
				}
				// A prefix is swapped for its URI with a slash added, so "p:item" with "urn:x"
				// becomes "urn:x/item"; an unknown prefix ends the search.
				if ((i = s.IndexOf(":", StringComparison.Ordinal)) != -1)
				{
					string n = LookupNamespace(CodecUtilities.SubstringRange(s, 0, i).Trim());
					if (n.Length == 0)
					{
						return null;
					}
					if (!n.EndsWith("/", StringComparison.Ordinal))
					{
						n = n + "/";
					}
					s = n + CodecUtilities.SubstringFrom(s, i + 1).Trim();
				}

				if (exact && (s.Length > 0) && !MatchesName(s))
				{
					return null;
				}

				if ((x.Length > 0) && ((firstChild != null) || exact))
				{
					if (IsNumeric(x))
					{
						// Indexes start at 1; a leaf node in exact mode only accepts [1].
						i = ParseNumber(x);
						if ((firstChild == null) & exact)
						{
							if (i != 1)
							{
								return null;
							}
						}
						else
						{
							// The range test uses the count of all children, so an index past the
							// number of matching names passes here and then gives null from the
							// loop.
							if ((i < 1) || (i > childCount))
							{
								return null;
							}
							if (!exact)
							{
								if (s.Length == 0)
								{
									// An empty name means any child, so the index is read straight
									// from the cached list.
									r = (XPathNode) GetChildList().GetItem(i - 1);
								}
								else
								{
									r = firstChild;
									while (r != null)
									{
										if (r.MatchesName(s))
										{
											i--;
										}
										if (i == 0)
										{
											break;
										}
										r = r.nextSibling;
									}
								}
							}
							else if (i != 1)
							{
								return null;
							}
						}
					}
					else if (x.StartsWith("@", StringComparison.Ordinal))
					{
						string c = "";
						string v = "";
						// The split is made only when "=" comes after at least one name character;
						// "[@id]" has no value and matches only an empty attribute value.
						if ((i = x.IndexOf("=", 1, StringComparison.Ordinal)) > 1)
						{
							c = CodecUtilities.SubstringRange(x, 1, i).Trim();
							i++;
							k = x.Length - 1;
							char ch = x[k];
							// Quote runs of the same kind as the final character are skipped at
							// both ends, so "@k='v'" gives name "k" and value "v".
							if (ch == '"' || ch == '\'')
							{
								while (x[i] == ch)
								{
									i++;
								}
							}
							ch = x[k];
							if (ch == '"' || ch == '\'')
							{
								while (x[k] == ch)
								{
									k--;
								}
							}
							v = CodecUtilities.SubstringRange(x, i, k + 1).Trim();
						}
						else
						{
							c = CodecUtilities.SubstringFrom(x, 1).Trim();
						}
						if (!exact)
						{
							r = firstChild;
							while (r != null)
							{
								if (r.MatchesName(s) && r.HasAttribute(c, v))
								{
									break;
								}
								r = r.nextSibling;
							}
						}
						else if (!HasAttribute(c, v))
						{
							return null;
						}
					}
					else if (x.StartsWith("last()", StringComparison.Ordinal))
					{
						k = 0;
						// "last()-2" means the third matching child from the end; any non-numeric
						// offset ends the search.
						if ((i = x.IndexOf("-", StringComparison.Ordinal)) > -1)
						{
							string t = CodecUtilities.SubstringFrom(x, i + 1).Trim();
							if (IsNumeric(t))
							{
								k = ParseNumber(t);
							}
							else
							{
								return null;
							}
						}
						r = lastChild;
						while (r != null)
						{
							if (r.MatchesName(s))
							{
								if (k == 0)
								{
									break;
								}
								k--;
							}
							r = r.previousSibling;
						}
					}
					else
					{
						// Any other filter form is not supported and makes the search fail.
						return null;
					}
				}
				else if (!exact)
				{
					r = firstChild;
					while (r != null)
					{
						if (r.MatchesName(s))
						{
							break;
						}
						r = r.nextSibling;
					}
				}
			}
			// In exact mode the segment matches this node itself, so the rest of the path goes on
			// from here.
			if (exact)
			{
				r = this;
			}
			if (path.HasMoreTokens() && r != null)
			{
				return r.SelectNodeCore(path, false);
			}
			return r;
		}

		/// <summary>
		/// Returns true if tag is equal to name
		/// </summary>
		/// <param name="name_">name in format namespace:localname</param>
		public bool MatchesName(string name_)
		{
			// An empty name or "*" matches any node.
			if (name_.Length == 0 || name_.Equals("*"))
			{
				return true;
			}
			return info.MatchesName(name_);
		}

		private static bool IsNumeric(string s)
		{
			for (int i = 0; i < s.Length; i++)
			{
				if (!Char.IsDigit(s[i]))
				{
					return false;
				}
			}
			return true;
		}

		private static int ParseNumber(string s)
		{
			int r = 0;
			for (int i = 0; i < s.Length; i++)
			{
				// Only digits reach here, and very long strings overflow the int without a check.
				r = (r*10) + (s[i] - '0');
			}
			return r;
		}

		public bool HasAttribute(string name_, string value_)
		{
			string ns = "";
			int c = name_.IndexOf(":", StringComparison.Ordinal);
			if (c >= 0)
			{
				ns = CodecUtilities.SubstringRange(name_, 0, c);
				name_ = CodecUtilities.SubstringFrom(name_, c + 1);
			}
			for (int i = 0; i < Attributes.GetCount(); i++)
			{
				PrefixedAttribute a = (PrefixedAttribute) Attributes.GetItem(i);
				// Without a prefix in the name, attributes match whatever their prefix.
				if ((ns.Length <= 0) || a.GetPrefix().Equals(ns))
				{
					if (a.GetLocalName().Equals(name_) && a.GetValue().Equals(value_))
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Add an child to the end of the child list
		/// </summary>
		/// <param name="item">item to add</param>
		public void AppendChild(XPathNode item)
		{
			// The parent is set before linking; Unlink only removes a node whose parent is this
			// node.
			item.parent = this;
			InsertAfter(lastChild, item);
		}

		private void InsertAfter(XPathNode pos, XPathNode item)
		{
			childCount++;
			// A null position or an empty list puts the item at the front, so InsertAt with index
			// 0 prepends the item.
			if (firstChild == null || lastChild == null || pos == null)
			{
				InsertFirst(item);
				return;
			}
			XPathNode n = pos.nextSibling;
			pos.nextSibling = item;
			item.previousSibling = pos;
			item.nextSibling = n;
			if (n == null)
			{
				lastChild = item;
			}
			else
			{
				n.previousSibling = item;
			}
			childCache = null;
			return;
		}

		private void InsertFirst(XPathNode item)
		{
			if (firstChild == null)
			{
				lastChild = firstChild = item;
			    item.nextSibling = null;
			    item.previousSibling = null;
			}
			else
			{
				item.nextSibling = firstChild;
				item.previousSibling = null;
				firstChild.previousSibling = item;
				firstChild = item;
			}
			childCache = null;
		}

		public void RemoveByPath(string path)
		{
			XPathNode n = SelectNode(path);
			if (n != null && n.parent != null)
			{
				n.parent.Unlink(n);
			}
		}

		/// <summary>
		/// Remove the specified child from the collection of child nodes.
		/// </summary>
		/// <param name="item">child</param>
		public void Unlink(XPathNode item)
		{
			if (!ReferenceEquals(item.parent, this))
			{
				return;
			}
			// Relinks both neighbours and moves firstChild or lastChild when the item sits at
			// either end.
			childCount--;
			XPathNode p = item.previousSibling;
			XPathNode n = item.nextSibling;
			if (p == null)
			{
				firstChild = n;
			}
			else
			{
				p.nextSibling = n;
			}
			if (n == null)
			{
				lastChild = p;
			}
			else
			{
				n.previousSibling = p;
			}
			childCache = null;
		}

		/// <summary>
		/// Removes the child node at the specified index from the collection of child nodes.
		/// </summary>
		/// <param name="index">Child index</param>
		public void RemoveAt(int index)
		{
			XPathNode n = GetChildAt(index);
			if (n != null)
			{
				Unlink(n);
			}
			childCache = null;
		}

		/// <summary>
		/// Find the first child that matches specified name
		/// </summary>
		/// <param name="name_">pattern to match</param>
		public XPathNode FindByName(string name_)
		{
			for (XPathNode n = firstChild; n != null; n = n.nextSibling)
			{
				if (n.MatchesName(name_))
				{
					return n;
				}
			}
			return null;
		}

		/// <summary>
		/// Get a child by index
		/// </summary>
		/// <param name="index">index</param>
		public XPathNode GetChildAt(int index)
		{
			XPathNode n = firstChild;
			// An index past the end returns null, and InsertAt then puts the item first.
			while (index-- > 0 && n != null)
			{
				n = n.nextSibling;
			}
			return n;
		}

		/// <summary>
		/// Inserts a child node to the collection of child nodes at the specified index.
		/// </summary>
		/// <param name="item">node to insert</param>
		/// <param name="index">index in child collection</param>
		public void InsertAt(XPathNode item, int index)
		{
			XPathNode n = index > 0 ? GetChildAt(index - 1) : null;
			InsertAfter(n, item);
		}

		public void InsertChildAt(XPathNode item, int index)
		{
			InsertAt(item, index);
		}

		/// <summary>
		/// Delete all children
		/// </summary>
		public void ClearChildren()
		{
			XPathNode n = firstChild;
			while (n != null)
			{
				// Detaching each child keeps a later Unlink on this node from touching nodes it no
				// longer holds.
				n.parent = null;
				n = n.nextSibling;
			}
			firstChild = null;
			lastChild = null;
			childCache = null;
			childCount = 0;
		}

		public string GetText()
		{
			return Text.ToString();
		}

		public void SetText(string v_)
		{
			Text = v_;
		}

        /// <summary>
        /// Creates a shallow copy of the current node
        /// </summary> 
        /// <returns>The copy of the node</returns>
		public override object Clone()
		{
			// Child links, lists and the name record are shared with the copy, not duplicated.
			XPathNode c = (XPathNode) MemberwiseClone();
			ownsInfo = false;
			c.ownsInfo = false;
			return c;
		}
	}
}
