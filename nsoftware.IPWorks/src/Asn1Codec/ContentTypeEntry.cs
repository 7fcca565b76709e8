/*
 * Turns one content-types element from an XPath node into a small record: the node's GetBaseUri
 * value decides whether it is an override, and its attributes fill the name and content type. Copy
 * duplicates all three fields into a new entry.
 */
using System;
using System.Security;
using System.Security.Cryptography;

using Support;

#pragma warning disable CS0649
#pragma warning disable CS0168
#pragma warning disable CS1591

namespace Asn1Codec {
	/// <summary>
	/// One Default or Override element from a package content-types listing.
	/// </summary>
	internal class ContentTypeEntry {
		public bool IsOverride;
		public string EntryName;
		public string ContentType;

		public ContentTypeEntry() {
		}

		public ContentTypeEntry(XPathNode e) {
			// Only an exact, case-sensitive "Override" sets the flag; any other value leaves
			// IsOverride false.
			if (e.GetBaseUri().Equals("Override")) {
				IsOverride = true;
			}
			// Other attributes are ignored, and a repeated attribute keeps its last value.
			for (int i = 0; i < e.Attributes.GetCount(); i++) {
				PrefixedAttribute attribute = (PrefixedAttribute)e.Attributes.GetItem(i);
				// Default elements carry Extension and Override elements carry PartName; both are
				// stored in EntryName.
				if (attribute.localName.Equals("Extension") || attribute.localName.Equals("PartName")) {
					EntryName = attribute.GetValue();
				} else if (attribute.localName.Equals("ContentType")) {
					ContentType = attribute.GetValue();
				}
			}
		}

		public bool GetIsOverride() {
			return IsOverride;
		}

		public void SetIsOverride(bool e) {
			IsOverride = e;
		}

		public string GetEntryName() {
			return EntryName;
		}

		public void SetEntryName(string e) {
			EntryName = e;
		}

		public string GetContentType() {
			return ContentType;
		}

		public void SetContentType(string e) {
			ContentType = e;
		}

		public object Copy() {
			// Returns object, so callers must cast back to ContentTypeEntry.
			return new ContentTypeEntry {
				IsOverride = IsOverride,
				EntryName = EntryName,
				ContentType = ContentType
			};
		}
	}
}
