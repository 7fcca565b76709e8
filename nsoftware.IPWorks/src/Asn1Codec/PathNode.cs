/*
 * Builds a tree node whose children form a doubly linked list with cached first, last and count
 * fields. Paths are built upward by recursing through parents, in slash form or in bracketed JSON
 * form. Selection works downward one path step per recursive call. ResolveSelection takes
 * slash-separated tokens with 1-based predicates, and SelectByQuery takes an iterator with 0-based
 * predicates. Both write the requested predicate number into the chosen node's position, which
 * later appears in path segments for unnamed nodes. Insert and remove methods keep the links and
 * childCount in step, but callers must set the parent themselves when they use the index-based
 * inserts.
 */
using System;

using Support;
using Asn1Codec;

namespace Asn1Codec
{
	internal class PathNode : CloneableBase
	{
		/// <summary>
		/// Holds text separate from name. ToNodeList copies it, and SetNameText replaces it.
		/// </summary>
		internal TextBuilder NameBuffer = new TextBuilder();
		private string name = "";
		private PathNode parent;
		private PathNode previousSibling;
		private PathNode nextSibling;
		private PathNode firstChild;
		private PathNode lastChild;
		internal int OriginalIndex;
		internal int Version;
		internal int ItemIndex;
		internal bool IsDirty;
		private int childCount;
		/// <summary>
		/// Written only by a predicate selection and read when building the segment of an unnamed
		/// node. An unnamed node that was never selected that way therefore shows as "[0]".
		/// </summary>
		private int position;
		private int level;
		public PathNode()
		{
		}

		public PathNode(PathNode parentNode, int index) : this(parentNode, "", index)
		{
		}

		public PathNode(PathNode parentNode, string nodeName, int index)
		{
			name = nodeName;
			parent = parentNode;
			OriginalIndex = index;
			ItemIndex = index;
		}

		public int GetLevel()
		{
			return level;
		}

		public void SetLevel(int value)
		{
			level = value;
		}

		public string GetName()
		{
			return name;
		}

		public void SetName(string value)
		{
			name = value;
		}

		private string GetPathSegment()
		{
			if (name.Length > 0)
			{
				return name;
			}
			// For example, an unnamed node last chosen with "[2]" yields the segment "[2]".
			return string.Concat((object)"[", (object)position, (object)"]");
		}

		public string GetPath(bool jsonNotation)
		{
			if (!jsonNotation)
			{
				return GetXPath();
			}
			return GetJsonPath();
		}

		/// <summary>
		/// Recurses to the root and prefixes every segment with "/". A root "json" with child "a"
		/// and an unnamed grandchild at position 2 gives "/json/a/[2]".
		/// </summary>
		public string GetXPath()
		{
			string prefix = "";
			if (parent != null)
			{
				prefix = parent.GetXPath();
			}
			return prefix + "/" + GetPathSegment();
		}

		private string GetJsonPathSegment()
		{
			if (name.Length > 0)
			{
				// A node named "json" becomes "$". The same tree as above then yields "$['a'][2]".
				if (name.Equals("json", StringComparison.Ordinal))
				{
					return "$";
				}
				return "['" + name + "']";
			}
			return string.Concat((object)"[", (object)position, (object)"]");
		}

		public string GetJsonPath()
		{
			string prefix = "";
			if (parent != null)
			{
				prefix = parent.GetJsonPath();
			}
			return prefix + GetJsonPathSegment();
		}

		public int GetChildCount()
		{
			return childCount;
		}

		public PathNode GetFirstChild()
		{
			return firstChild;
		}

		public PathNode GetLastChild()
		{
			return lastChild;
		}

		public PathNode GetNextSibling()
		{
			return nextSibling;
		}

		public PathNode GetPreviousSibling()
		{
			return previousSibling;
		}

		public PathNode GetParent()
		{
			return parent;
		}

		/// <summary>
		/// Returns the same count as GetChildCount.
		/// </summary>
		public int GetItemCount()
		{
			return childCount;
		}

		/// <summary>
		/// Each copy has no parent and no sibling links. Only the name, OriginalIndex and name text
		/// are carried over, so level and position fall back to defaults.
		/// </summary>
		public ObjectList ToNodeList()
		{
			ObjectList list = new ObjectList(childCount);
			for (PathNode child = firstChild; child != null; child = child.nextSibling)
			{
				PathNode copy = new PathNode((PathNode)null, child.name, child.OriginalIndex);
				copy.SetNameText(child.GetNameText());
				list.Add((object)copy);
			}
			return list;
		}

		/// <summary>
		/// Returns the number of children of the parent, which includes this node itself, or 0 for
		/// a root.
		/// </summary>
		public int GetParentChildCount(string path)
		{
			if (parent != null)
			{
				return parent.childCount;
			}
			return 0;
		}

		public PathNode SelectPath(string path)
		{
			return SelectNode(new StringTokenizer(path, "/"));
		}

		public PathNode SelectNode(StringTokenizer tokens)
		{
			return ResolveSelection(tokens, false, false);
		}

		public PathNode SelectWithMode(StringTokenizer tokens, bool matchSelf)
		{
			return ResolveSelection(tokens, matchSelf, false);
		}

		/// <summary>
		/// Consumes one token per call and recurses into the chosen node while tokens remain. Later
		/// steps always pass matchSelf false but keep zeroBased. A null result at any step ends the
		/// walk with null.
		/// </summary>
		public PathNode ResolveSelection(StringTokenizer tokens, bool matchSelf, bool zeroBased)
		{
			PathNode result = null;
			string step = tokens.NextToken();
			if (step.Equals("."))
			{
				result = this;
			}
			else if (step.Equals(".."))
			{
				result = parent;
			}
			else
			{
				int index = 0;
				int offset = 0;
				string[] predicate = new string[1]
				{
					""
				};
				step = SplitPredicate(step, predicate);
				string filter = predicate[0];
				if (filter.Length > 0 && firstChild != null)
				{
					if (IsNumeric(filter))
					{
						// Predicates count from 1, and zeroBased shifts them by one. The range
						// check uses all children, but the walk below counts only children whose
						// names match. With children a, b, a and step "a[2]", the index falls 2 to
						// 1 at the first child and 1 to 0 at the third, so the third child is
						// chosen. "a[3]" passes the range check but finds no match and returns
						// null.
						index = ParseNumber(filter);
						if (zeroBased)
						{
							index++;
						}
						if (index < 1 || index > childCount)
						{
							return null;
						}
						// In self-match mode a numeric predicate is accepted only as 1. The node
						// itself is then chosen by the name check after the branch.
						if (!matchSelf)
						{
							result = firstChild;
							for (; result != null; result = result.nextSibling)
							{
								if (result.MatchesName(step))
								{
									index--;
								}
								if (index == 0)
								{
									break;
								}
							}
							if (result != null)
							{
								// The stored position is the predicate as written, not the shifted
								// value.
								result.position = ParseNumber(filter);
							}
						}
						else if (index != 1)
						{
							return null;
						}
					}
					else if (filter.StartsWith("last()", StringComparison.Ordinal))
					{
						offset = 0;
						int lastPosition;
						// "last()-N" counts back over matching children only. With children a, b,
						// a and "a[last()-1]", the offset of 1 is used up at the third child, so
						// the walk stops at the first child with position 3 - 1 = 2. "last()-" has
						// an empty offset, which IsNumeric accepts and ParseNumber turns into 0.
						if ((index = filter.IndexOf('-')) > -1)
						{
							string offsetText = CodecUtilities.SubstringFrom(filter, index + 1).Trim();
							if (IsNumeric(offsetText))
							{
								offset = ParseNumber(offsetText);
							}
							else
							{
								return null;
							}
						}
						result = lastChild;
						lastPosition = result.parent.childCount - offset;
						for (; result != null; result = result.previousSibling)
						{
							if (result.MatchesName(step))
							{
								if (offset == 0)
								{
									break;
								}
								offset--;
							}
						}
						if (result != null)
						{
							result.position = lastPosition;
						}
					}
					else
					{
						return null;
					}
				}
				else if (!matchSelf)
				{
					result = firstChild;
					for (; result != null; result = result.nextSibling)
					{
						if (result.MatchesName(step))
						{
							break;
						}
					}
				}
			}
			// When matchSelf is set, a name match on this node overrides whatever was chosen
			// above. That includes the case where a predicate was given but this node has no
			// children.
			if (matchSelf && MatchesName(step))
			{
				result = this;
			}
			if (tokens.HasMoreTokens() && result != null)
			{
				return result.ResolveSelection(tokens, false, zeroBased);
			}
			return result;
		}

		/// <summary>
		/// Walks steps from a PathIterator. "@" and "$" mean this node, and ".." always yields null
		/// because no parent step exists here.
		/// </summary>
		public PathNode SelectByQuery(PathIterator query)
		{
			PathNode result = null;
			string step = query.Next();
			if (step.Equals("@") || step.Equals("$"))
			{
				result = this;
			}
			else
			{
				if (step.Equals(".."))
				{
					return null;
				}
				int index = 0;
				int offset = 0;
				string[] predicate = new string[1]
				{
					""
				};
				step = SplitPredicate(step, predicate);
				string filter = predicate[0];
				if (filter.Length > 0 && firstChild != null)
				{
					if (IsNumeric(filter))
					{
						// Predicates here count from 0. With children a, b, a and "a[1]", the
						// index falls 1 to 0 at the first child and 0 to -1 at the third, which is
						// chosen.
						index = ParseNumber(filter);
						if (index < 0 || index >= childCount)
						{
							return null;
						}
						result = firstChild;
						for (; result != null; result = result.nextSibling)
						{
							if (result.MatchesName(step))
							{
								index--;
							}
							if (index < 0)
							{
								break;
							}
						}
						if (result != null)
						{
							result.position = ParseNumber(filter);
						}
					}
					else if (filter.StartsWith("last()", StringComparison.Ordinal))
					{
						offset = 0;
						int lastPosition;
						if ((index = filter.IndexOf("-", StringComparison.Ordinal)) > -1)
						{
							string offsetText = CodecUtilities.SubstringFrom(filter, index + 1).Trim();
							if (IsNumeric(offsetText))
							{
								offset = ParseNumber(offsetText);
							}
							else
							{
								return null;
							}
						}
						result = lastChild;
						lastPosition = result.parent.childCount - offset;
						for (; result != null; result = result.previousSibling)
						{
							if (result.MatchesName(step))
							{
								if (offset == 0)
								{
									break;
								}
								offset--;
							}
						}
						if (result != null)
						{
							result.position = lastPosition;
						}
					}
					else
					{
						return null;
					}
				}
				else
				{
					result = firstChild;
					for (; result != null; result = result.nextSibling)
					{
						if (result.MatchesName(step))
						{
							break;
						}
					}
				}
			}
			if (query.HasNext() && result != null)
			{
				return result.SelectByQuery(query);
			}
			return result;
		}

		/// <summary>
		/// An empty pattern or "*" matches any name. Otherwise names are compared with
		/// EqualsIgnoreCase.
		/// </summary>
		public bool MatchesName(string pattern)
		{
			if (pattern.Length == 0 || pattern.Equals("*"))
			{
				return true;
			}
			return CodecUtilities.EqualsIgnoreCase(name, pattern);
		}

		/// <summary>
		/// Returns the step name and writes the first bracketed predicate into predicate[0]. Any
		/// text after the closing bracket is dropped, and a "[" with no later "]" stays part of the
		/// name.
		/// </summary>
		private static string SplitPredicate(string step, string[] predicate)
		{
			// With escapes, "\[", "\]" and "\\" become literal characters. "a\[b\][2]" therefore
			// gives the name "a[b]" and the predicate "2".
			if (step.Contains("\\"))
			{
				TextBuilder builder = new TextBuilder();
				for (int i = 0; i < step.Length; i++)
				{
					char current = step[i];
					if (current == '\\' && i + 1 < step.Length)
					{
						char escaped = step[i + 1];
						if (escaped == '[' || escaped == ']' || escaped == '\\')
						{
							i++;
							builder.Append(step[i]);
							continue;
						}
					}
					if (current == '[')
					{
						int closing = step.IndexOf("]", i, StringComparison.Ordinal);
						if (closing > i)
						{
							predicate[0] = CodecUtilities.SubstringRange(step, i + 1, closing);
							break;
						}
					}
					builder.Append(current);
				}
				return builder.GetText();
			}
			// Without escapes, "item[last()-1]" gives "item" and "last()-1".
			if (step.Contains("["))
			{
				int opening = step.IndexOf("[", StringComparison.Ordinal);
				int closing = step.IndexOf("]", opening, StringComparison.Ordinal);
				if (closing > opening)
				{
					predicate[0] = CodecUtilities.SubstringRange(step, opening + 1, closing);
					return CodecUtilities.SubstringRange(step, 0, opening);
				}
				return step;
			}
			return step;
		}

		/// <summary>
		/// An empty string counts as numeric, and ParseNumber turns it into 0.
		/// </summary>
		private static bool IsNumeric(string text)
		{
			for (int i = 0; i < text.Length; i++)
			{
				if (!char.IsDigit(text[i]))
				{
					return false;
				}
			}
			return true;
		}

		private static int ParseNumber(string text)
		{
			int value = 0;
			for (int i = 0; i < text.Length; i++)
			{
				value = value * 10 + (text[i] - 48);
			}
			return value;
		}

		/// <summary>
		/// Sets the parent before linking, which InsertAfter does not do.
		/// </summary>
		public void AddLast(PathNode node)
		{
			node.parent = this;
			InsertAfter(lastChild, node);
		}

		/// <summary>
		/// Mode 0 inserts before this node and mode 1 after it; both need a parent and place the
		/// node among this node's siblings. Mode 2 puts it first among this node's children and
		/// mode 3 last. Modes 0 and 1 set node.parent to this node's parent, modes 2 and 3 to this node.
		/// </summary>
		public bool InsertAt(PathNode node, int mode)
		{
			// For an unknown mode the node's parent is still set to this node, nothing is linked,
			// and the method returns true.
			node.parent = this;
			switch (mode)
			{
			case 0:
				if (parent == null)
				{
					return false;
				}
				node.parent = parent;
				parent.InsertAfter(previousSibling, node);
				break;
			case 1:
				if (parent == null)
				{
					return false;
				}
				node.parent = parent;
				parent.InsertAfter(this, node);
				break;
			case 2:
				InsertAfter(null, node);
				break;
			case 3:
				InsertAfter(lastChild, node);
				break;
			}
			return true;
		}

		/// <summary>
		/// The count is raised before linking. A null anchor or an empty list puts the node first.
		/// The caller owns node.parent, and the anchor is assumed to be one of this node's
		/// children.
		/// </summary>
		private void InsertAfter(PathNode anchor, PathNode node)
		{
			childCount++;
			if (firstChild == null || lastChild == null || anchor == null)
			{
				InsertFirst(node);
				return;
			}
			PathNode following = anchor.nextSibling;
			anchor.nextSibling = node;
			node.previousSibling = anchor;
			node.nextSibling = following;
			if (following == null)
			{
				lastChild = node;
			}
			else
			{
				following.previousSibling = node;
			}
		}

		private void InsertFirst(PathNode node)
		{
			if (firstChild == null)
			{
				firstChild = (lastChild = node);
				node.nextSibling = null;
				node.previousSibling = null;
				return;
			}
			node.nextSibling = firstChild;
			firstChild.previousSibling = node;
			firstChild = node;
		}

		/// <summary>
		/// Detaches the children only from this node. Their own parent and sibling fields stay as
		/// they were.
		/// </summary>
		public void Reset()
		{
			childCount = 0;
			firstChild = null;
			lastChild = null;
		}

		/// <summary>
		/// The path is resolved from this node, but RemoveChild acts only on direct children. A
		/// match for "a/b" is a grandchild, so nothing is removed.
		/// </summary>
		public void RemoveByPath(string path)
		{
			PathNode node = SelectPath(path);
			if (node != null)
			{
				RemoveChild(node);
			}
		}

		/// <summary>
		/// Nodes whose parent is not this exact instance are ignored. A removed node keeps its own
		/// parent and sibling fields.
		/// </summary>
		public void RemoveChild(PathNode node)
		{
			if ((object)node.parent != (object)this)
			{
				return;
			}
			childCount--;
			PathNode before = node.previousSibling;
			PathNode after = node.nextSibling;
			if (before == null)
			{
				firstChild = after;
			}
			else
			{
				before.nextSibling = after;
			}
			if (after == null)
			{
				lastChild = before;
				return;
			}
			after.previousSibling = before;
		}

		public void RemoveAt(int index)
		{
			PathNode node = GetChildAt(index);
			if (node != null)
			{
				RemoveChild(node);
			}
		}

		public PathNode FindChild(string pattern)
		{
			for (PathNode child = firstChild; child != null; child = child.nextSibling)
			{
				if (child.MatchesName(pattern))
				{
					return child;
				}
			}
			return null;
		}

		/// <summary>
		/// Index 0 gives the first child, an index past the end gives null, and a negative index
		/// also gives the first child because the loop test fails at once.
		/// </summary>
		public PathNode GetChildAt(int index)
		{
			PathNode child = firstChild;
			for (; index-- > 0 && child != null; child = child.nextSibling)
			{
			}
			return child;
		}

		/// <summary>
		/// An out-of-range index gives a null anchor, so the node goes first. Index -1 places it
		/// after the first child. Neither path sets node.parent.
		/// </summary>
		public void InsertAfterIndex(PathNode node, int index)
		{
			PathNode anchor = GetChildAt(index);
			InsertAfter(anchor, node);
		}

		public void AddAfterIndex(PathNode node, int index)
		{
			InsertAfterIndex(node, index);
		}

		public string GetNameText()
		{
			return NameBuffer.GetText();
		}

		public void SetNameText(string text)
		{
			NameBuffer.SetLength(0);
			NameBuffer.Append(text);
		}

		/// <summary>
		/// MemberwiseClone makes a shallow copy, so the clone shares its NameBuffer and its parent,
		/// sibling and child references with the original.
		/// </summary>
		public override object Clone()
		{
			return MemberwiseClone();
		}
	}
}
