/*
 * Holds one WebDAV property result in plain mutable fields with matching getters and setters. The
 * shorter constructors chain to the full one. They fill in namespace "DAV:", depth 0 and empty
 * strings for value, item type and description, and the parameterless form also uses an empty
 * href.
 */
using System;

namespace Asn1Codec
{
	/// <summary>
	/// (This class is internal, not for client use.)
	/// </summary>
	internal class DavProperty : CloneableBase
	{
		private const String DavNamespace = "DAV:";

		// results
		private String href;
		private int depth;
		private String value;
		private String itemType;
		private String xmlNamespace;
		private String description;

		public DavProperty() : this("DAV:", "", 0, "", "", "")
		{
		}

		public DavProperty(String href) : this("DAV:", href, 0, "", "", "")
		{
		}

		public DavProperty(String xmlNamespace, String href) : this(xmlNamespace, href, 0, "", "", "")
		{
		}

		/// <summary>
		/// Stores each argument as given with no null checks, so a null passed here comes back
		/// unchanged from the matching getter.
		/// </summary>
		public DavProperty(String xmlNamespace, String href, int depth, String value, String itemType, String description)
		{
			this.xmlNamespace = xmlNamespace;
			this.href = href;
			this.depth = depth;
			this.value = value;
			this.itemType = itemType;
			this.description = description;
		}

		public String GetDescription()
		{
			return(description);
		}

		public String GetHref()
		{
			return(href);
		}

		public String GetXmlNamespace()
		{
			return(xmlNamespace);
		}

		public int GetDepth()
		{
			return(depth);
		}

		public String GetValue()
		{
			return(value);
		}

		public String GetItemType()
		{
			return(itemType);
		}

		public void SetDescription(String value)
		{
			description = value;
		}

		public void SetHref(String value)
		{
			href = value;
		}

		public void SetXmlNamespace(String value)
		{
			xmlNamespace = value;
		}

		public void SetDepth(int value)
		{
			depth = value;
		}

		public void SetValue(String value)
		{
			this.value = value;
		}

		public void SetItemType(String value)
		{
			itemType = value;
		}

		#region ICloneable Members

		/// <summary>
		/// MemberwiseClone makes a shallow copy; every field is a string or an int, so the copy
		/// shares no mutable state with the original.
		/// </summary>
		public override object Clone()
		{
			return MemberwiseClone();
		}

		#endregion
	}
}
