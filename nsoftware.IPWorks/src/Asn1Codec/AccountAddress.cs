/*
 * Splits an address of the form account@domain/path into its parts and rebuilds the combined
 * forms. Every constructor goes through Parse, which fills all five fields, and equality and
 * hashing look only at BaseAddress, ignoring case.
 */
using System;
namespace Asn1Codec {
	class AccountAddress {

		internal string BaseAddress = "";			// string   This is the complete user@host
		internal string FullAddress = "";				// string   This is the complete name
		internal string Account = "";				// string   This is the user portion
		internal string Domain = "";				// string   This is the host portion
		internal string Path = "";				// string   This is the resource portion

		internal AccountAddress(string address) {
			Parse(address, "", "");
		}

		internal AccountAddress(string address, string domain) {
			Parse(address, domain, "");
		}

		internal AccountAddress(string address, string domain, string path) {
			Parse(address, domain, path);
		}

		public void Reset() {
			BaseAddress = FullAddress = Account = Domain = Path = "";
		}

		/// <summary>
		/// Splits on the first "/" before looking for "@", so an "@" inside the path never becomes
		/// the domain separator. Example: "user@host/res" gives Path "res", Account "user", Domain
		/// "host", BaseAddress "user@host" and FullAddress "user@host/res". A bare "host" gives
		/// Account "host" and takes Domain from the argument.
		/// </summary>
		public void Parse(string address, string domain, string path) {	// domain and path are used when the address lacks them
			this.Reset();
			int index = address.IndexOf("/", StringComparison.Ordinal);
			if (index >= 0) {
				this.Path = CodecUtilities.SubstringFrom(address, index + 1);
				this.Account = CodecUtilities.SubstringRange(address, 0, index);
			} else {
				this.Path = path;
				this.Account = address;
			}
			index = this.Account.IndexOf("@", StringComparison.Ordinal);
			if (index >= 0) {
				this.Domain = CodecUtilities.SubstringFrom(this.Account, index + 1);
				this.Account = CodecUtilities.SubstringRange(this.Account, 0, index);
			} else {
				this.Domain = domain;
			}
			// An empty part drops its separator, so "@host" yields BaseAddress "host".
			if (this.Account.Length == 0) {
				this.BaseAddress = this.Domain;
			} else if (this.Domain.Length == 0) {
				this.BaseAddress = this.Account;
			} else {
				this.BaseAddress = this.Account + "@" + this.Domain;
			}
			if (this.Path.Length == 0) {
				this.FullAddress = this.BaseAddress;
			} else {
				this.FullAddress = this.BaseAddress + "/" + this.Path;
			}
		}

		/// <summary>
		/// Recomputes from the current Account and Domain, so the result differs from the stored
		/// BaseAddress if those fields were changed after Parse.
		/// </summary>
		public string BuildBaseAddress() {					// Returns the user@host portion
			if (this.Account.Length == 0) {
				return this.Domain;
			}
			if (this.Domain.Length == 0) {
				return this.Account;
			}
			return this.Account + "@" + this.Domain;
		}

		public string BuildFullAddress() {					// Returns the full address
			string baseAddress = this.BuildBaseAddress();
			if (this.Path.Length == 0) {
				return baseAddress;
			}
			return baseAddress + "/" + this.Path;
		}

		/// <summary>
		/// Compares only BaseAddress, so addresses that differ just in path or letter case are
		/// equal; a plain string is compared the same way.
		/// </summary>
		public override bool Equals(object other) {
			if (other is AccountAddress) {
				return CodecUtilities.EqualsIgnoreCase(this.BaseAddress, ((AccountAddress) other).BaseAddress);
			}
			if (other is string) {
				return CodecUtilities.EqualsIgnoreCase(this.BaseAddress, (string) other);
			}
			return false;
		}

		public override int GetHashCode() {
			return StringComparer.OrdinalIgnoreCase.GetHashCode(this.BaseAddress);
		}

	}
	 // AccountAddress

}
