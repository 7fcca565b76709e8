/*
 * Holds one name and value entry with an enabled flag, read and changed through paired get and set
 * methods.
 */
using ipworks;

namespace Asn1Codec {
	class HeaderEntry : CloneableBase {

		private string _name;
		private string _value;
		private bool _enabled;

		/// <summary>
		/// Defaults to an empty name and value, with the entry enabled.
		/// </summary>
		public HeaderEntry() : this("", "", true) {
		}

		public HeaderEntry(string sName, string sValue) : this(sName, sValue, true) {
		}

		public HeaderEntry(string sName, string sValue, bool bExists) {
			this._name = sName; this._value = sValue; this._enabled = bExists;
		}

		public string GetName() {
			return _name;
		}

		public string GetValue() {
			return _value;
		}

		public bool IsEnabled() {
			return _enabled;
		}

		public void SetName(string value) {
			this._name = value;
		}

		public void SetValue(string value) {
			this._value = value;
		}

		public void SetEnabled(bool value) {
			this._enabled = value;
		}

		/// <summary>
		/// MemberwiseClone copies all three fields into a separate entry, so setters called on the
		/// copy leave this one unchanged.
		/// </summary>
		public override object Clone() {
			return this.MemberwiseClone();
		}
	}
}
