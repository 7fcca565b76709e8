/*
 * Holds one namespace declaration as a prefix, a URI and a default flag, and renders it as xmlns
 * attribute text. Equals2 compares it with a string either as "prefix:uri" or as a bare URI.
 */
using System;

namespace Asn1Codec
{
	/// <summary>
	/// This class encapsulates an XML namespace declaration (prefix/URI pair)
	/// </summary>
	internal class NamespaceNode : CloneableBase
	{
		private string namespaceUri;
		private string prefix;
		private bool isDefault;

		public NamespaceNode() : this("", "")
		{
		}

		public NamespaceNode(string ns_, string name_)
		{
			namespaceUri = ns_;
			prefix = name_;
		}

		public string GetNamespaceUri()
		{
			return namespaceUri;
		}

		public string GetPrefix()
		{
			return prefix;
		}

		public bool IsDefault()
		{
			return isDefault;
		}

		public void SetNamespaceUri(string value_)
		{
			namespaceUri = value_;
		}

		public void SetPrefix(string value_)
		{
			prefix = value_;
		}

		public void SetDefault(bool value_)
		{
			isDefault = value_;
		}

		public override bool Equals2(object item)
		{
			if (item is string)
			{
				string s = (string) item;
				// A colon after the first character makes the string compare as "prefix:uri", so
				// "a:urn" matches prefix "a" with URI "urn". A leading colon, or no colon,
				// compares against the URI alone.
				if (s.IndexOf(":", StringComparison.Ordinal) > 0)
				{
					return s.Equals(prefix + ":" + namespaceUri);
				}
				else
				{
					return s.Equals(namespaceUri);
				}
			}
			else
			{
				return base.Equals2(item);
			}
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		public override string ToString()
		{
			Support.TextBuilder x = new Support.TextBuilder();
			x.Append("xmlns");
			// A prefix of "xmlns" yields bare xmlns="uri", while prefix "p" with URI "u" yields
			// xmlns:p="u".
			if (!prefix.Equals("xmlns"))
			{
				x.Append(":" + prefix);
			}
			x.Append("=\"" + namespaceUri + "\"");
			return x.GetText();
		}

        /// <summary>
        /// Creates a shallow copy of the current node
        /// </summary> 
        /// <returns>The copy of the node</returns>
		public override object Clone()
		{
			// The copy shares the string references, but the setters replace fields rather than
			// change strings, so editing the copy leaves the original as it was.
			return MemberwiseClone();
		}

		public bool MatchesNamespace(string s)
		{
			return CodecUtilities.EqualsIgnoreCase(namespaceUri, s);
		}
	}
}
