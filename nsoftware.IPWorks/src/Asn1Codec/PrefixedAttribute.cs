using Support;
using System;

namespace Asn1Codec {
	//Implementation of XMLAttrSet
	internal class PrefixedAttribute:CloneableBase {

		/// <summary>
		///  * The attribute name
		/// </summary>
		internal string localName;
		/// <summary>
		///  * The attribute namespace
		/// </summary>
		internal string namespaceUri;
		/// <summary>
		///  * The attribute prefix
		/// </summary>
		internal string prefix;
		/// <summary>
		///  * The attribute value
		/// </summary>
		internal string value;

		public PrefixedAttribute (string localName, string namespaceUri, string prefix, string value) {
			this.localName = localName;
			this.namespaceUri = namespaceUri;
			this.prefix = prefix;
			this.value = value;
		}

		public PrefixedAttribute () {
			this.localName = "";
			this.namespaceUri = "";
			this.prefix = "";
			this.value = "";
		}

		/// <summary>
		///  * Returns the name of the attribute.
		/// </summary>
		public string GetLocalName() {
			return this.localName;
		}
		public void SetLocalName(string name) {
			this.localName = name;
		}

		/// <summary>
		///  * Returns the namespace of the attribute.
		/// </summary>
		public string GetNamespaceUri() {
			return this.namespaceUri;
		}
		public void SetNamespaceUri(string uri) {
			this.namespaceUri = uri;
		}

		/// <summary>
		///  * Returns the prefix of the attribute.
		/// </summary>
		public string GetPrefix() {
			return this.prefix;
		}

		/// <summary>
		///  * Returns the value of the attribute.
		/// </summary>
		public string GetValue() {
			return this.value;
		}
		public void SetValue(string text) {
			this.value = text;
		}

		///* Determines whether the attribute name
		///* matches a specified string.
		public bool MatchesName(string name) {
			// A colon at position 0 does not count, so ":a" is compared against the local name
			// only.
			if (name.IndexOf(":", System.StringComparison.Ordinal) > 0) {
				// A prefixed name must match prefix and local name together, for example "x:id"
				// against prefix "x" and local name "id".
				return(name.Equals(this.prefix + ":" + this.localName));
			}
			return(name.Equals(this.localName));
		}

		///* Compares this instance with a specified object and
		///* indicates whether they are equal.
		public override bool Equals2(object other) {
			// A string is compared by name, but another attribute is compared by namespace and
			// local name, so the prefix is ignored.
			if (other is string) {
				return this.MatchesName((string)other);
			} else if (other is PrefixedAttribute) {
				PrefixedAttribute attr = (PrefixedAttribute)other;
				return(this.namespaceUri.Equals(attr.namespaceUri) && this.localName.Equals(attr.localName));
			} else {
				return base.Equals2(other);
			}
		}

		///* Returns the hash code for this instance.
		public override int GetHashCode() {
			return base.GetHashCode();
		}


		public override string ToString() {
			TextBuilder buf = new TextBuilder();
			if (this.prefix.Length > 0) {
				buf.Append(this.prefix + ":");
			}
			// The value is not escaped; single quotes are used when it contains a double quote,
			// for example a="x" is written as a='a="x"'.
			char q = this.value.IndexOf("\"", System.StringComparison.Ordinal) >= 0 ? '\'': '"';
			buf.Append(this.localName + "=" + q + this.value + q);
			return buf.GetText();
		}

		/// <summary>
		///  * Clones the object.
		/// </summary>
		public override object Clone() {

			// A shallow copy; the strings are immutable, so the clone and the original are
			// independent.
			return this.MemberwiseClone();
		}
	}
}
