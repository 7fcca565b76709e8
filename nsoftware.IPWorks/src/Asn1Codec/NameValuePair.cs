/*
 * Pairs a name with a value, both fixed at construction since there are no setters. It offers the
 * same null-tolerant FromObject and AreEqual helpers as EventFields.
 */
using System;

namespace Asn1Codec {

	internal class NameValuePair {
		private string name;
		private string value;

		public NameValuePair() : this("", "") {
		}

		public NameValuePair(string name, string value) {
			this.name = name;
			this.value = value;
		}

		public string GetName() {
			return name;
		}

		public string GetValue() {
			return value;
		}

		public object Copy() {
			return MemberwiseClone();
		}

		/// <summary>
		/// Returns null for null, a field copy for a NameValuePair, and an empty pair for any other
		/// object.
		/// </summary>
		public static NameValuePair FromObject(object source) {
			if (source == null) {
				return null;
			}
			NameValuePair result = new NameValuePair();
            if (source is NameValuePair other) {
				result.name = other.name;
				result.value = other.value;
			}
			return result;
		}

		/// <summary>
		/// A null side counts as an empty pair, so AreEqual(null, new NameValuePair()) is true.
		/// </summary>
		public static bool AreEqual(object left, object right) {
			NameValuePair first = left == null ? new NameValuePair() : (NameValuePair)left;
			NameValuePair second = right == null ? new NameValuePair() : (NameValuePair)right;
			return first.name.Equals(second.name) && first.value.Equals(second.value);
		}
	}
}
