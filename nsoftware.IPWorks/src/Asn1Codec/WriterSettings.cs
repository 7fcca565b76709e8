using System;
using Support;

namespace Asn1Codec {
	//Implementation of XMLWriterSettings
	internal class WriterSettings : CloneableBase {
		//the defaults values
		private string version= "1.0";
		private string encoding= "utf-8";
		private bool standalone= true;

		public WriterSettings() {}
		public WriterSettings(string version, string encoding, bool standalone) {
			this.version= version;
			this.encoding= encoding;
			this.standalone= standalone;
		}

		/// <summary>
		///  * Resets the default values
		///  * <p> Version = "1.0"
		///  * <p> Encoding = "utf-8"
		///  * <p> Standalone = true
		/// </summary>
		public void ResetDefaults() {
			this.version= "1.0";
			this.encoding= "utf-8";
			this.standalone= true;
		}

		/// <summary>
		///  * Part of the XML declaration that decribes the version.
		/// </summary>
		public string GetVersion() {
			return this.version;
		}
		public void SetVersion(string value) {
			// Null is stored as "", so IsVersionEmpty never sees null and the declaration is then
			// skipped.
			this.version= value == null ? "": value;
		}

		/// <summary>
		///  * Part of the XML declaration that decribes the encoding.
		/// </summary>
		public string GetEncoding() {
			return this.encoding;
		}
		public void SetEncoding(string value) {
			// Null becomes "", which makes the writer leave the encoding out of the declaration.
			this.encoding= value == null ? "": value;
		}

		/// <summary>
		///  * Part of the XML declaration that decribes the standalone.
		/// </summary>
		public bool IsStandalone() {
			return this.standalone;
		}
		public void SetStandalone(bool value) {
			this.standalone= value;
		}

		/// <summary>
		///  * Bypasses writing the declaration if the version is missing.
		/// </summary>
		public bool IsVersionEmpty() {
			return this.version.Length <= 0;
		}


		/// <summary>
		///  * Clones the object.
		/// </summary>
		public override object Clone() {

			// A shallow copy is enough because all fields are strings or bools.
			return this.MemberwiseClone();
		}
	}
}
