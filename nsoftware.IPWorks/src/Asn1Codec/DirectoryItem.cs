/*
 * Holds three data types: a directory entry identified by an AccountAddress, a name/value pair,
 * and a set of envelope settings with getters and setters. Only the entry has behavior beyond
 * storage: renaming it pushes an update through its owning agent, and its equality follows the
 * address.
 */
using System;
namespace Asn1Codec {
	class DirectoryItem : CloneableBase {

		/// <summary>
		/// Compared by Equals2 and read by GetFullAddress; it is null after the owner-only
		/// constructor, so it must be set before either of those is used.
		/// </summary>
		internal AccountAddress Address;

		internal int Priority;
		internal int Ordinal;
		/// <summary>
		/// When set, Rename reports each name change to it; when null, changes stay local.
		/// </summary>
		internal XmppAgent Owner;
		internal string Category = "";
		internal string Description = "";
		internal string Name = "";
		internal string Note = "";
		internal string StatusText = "Available.";

		/// <summary>
		/// Parses the address immediately, so Address holds parsed parts here; Owner stays null, so
		/// Rename does not notify anyone.
		/// </summary>
		public DirectoryItem(string name, string address, string description, string category, int priority) {
			this.Name = name;
			this.Address = new AccountAddress(address);
			this.Description = description;
			this.Category = category;
			this.Priority = priority;
		}

		/// <summary>
		/// Leaves Address null and all text fields empty; only Owner comes from the argument.
		/// </summary>
		public DirectoryItem(XmppAgent owner) {
			this.Name = "";
			this.Address = null;
			this.Description = "";
			this.Category = "";
			this.Priority = 0;
			this.Owner = owner;
		}

		public DirectoryItem() : this((XmppAgent) null) { }

		/// <summary>
		/// Accepts another entry or a bare AccountAddress and defers to AccountAddress.Equals,
		/// which compares BaseAddress ignoring case. Any other object, including null, is unequal.
		/// </summary>
		public override bool Equals2(object other) {
			if (other is DirectoryItem) {
				return this.Address.Equals(((DirectoryItem) other).Address);
			}
			return other is AccountAddress && this.Address.Equals(other);
		}

		public override int GetHashCode() {
			return base.GetHashCode();
		}

		public string GetCategory() {
			return this.Category;
		}

		public string GetNote() {
			return this.Note;
		}

		public string GetName() {
			return this.Name;
		}

		public string GetFullAddress() {
			return this.Address.FullAddress;
		}

		public string GetDescription() {
			return this.Description;
		}

		/// <summary>
		/// Returns the same Category field as GetCategory.
		/// </summary>
		public string GetCategoryLabel() {
			return this.Category;
		}

		public int GetPriority() {
			return this.Priority;
		}

		/// <summary>
		/// The new name is stored before the owner is notified, so the update that is sent carries
		/// it.
		/// </summary>
		public void Rename(string name) {
			this.Name = name;
			if (this.Owner != null) {
				this.Owner.SendRosterUpdate(this);
			}
		}

		public void SetDescription(string description) {
			this.Description = description;
		}

		/// <summary>
		/// Shallow copy: the clone shares the same Address and Owner objects, so changing the
		/// Address parts through one entry affects both.
		/// </summary>
		public override object Clone() {
			return base.MemberwiseClone();
		}
	}

	/// <summary>
	/// Mutable name/value pair; the parameterless constructor starts both as empty strings.
	/// </summary>
	class NameValuePair2 : CloneableBase {

		internal string Name;
		internal string Value;

		public NameValuePair2()
			: this("", "")
		{
		}

		public NameValuePair2(string name, string value) {
			this.Name = name;
			this.Value = value;
		}

		public string GetName() {
			return this.Name;
		}

		public string GetValue() {
			return this.Value;
		}

		public void SetName(string name) {
			this.Name = name;
		}

		public void SetValue(string value) {
			this.Value = value;
		}

		/// <summary>
		/// Member-wise copy of both string references.
		/// </summary>
		public override object Clone() {
			return base.MemberwiseClone();
		}

	}

	/// <summary>
	/// Holds settings only; no method here validates or combines them. Every string starts empty,
	/// iterations starts at zero and enabled starts false.
	/// </summary>
	class EnvelopeOptions {

		private int iterations;

		private bool enabled;
		/// <summary>
		/// Starts as EmptyBytes.Empty rather than null.
		/// </summary>
		private byte[] data = EmptyBytes.Empty;

		private string subject = "";
		private string issuer = "";
		private string recipient = "";
		private string sender = "";
		private string password = "";

		private string algorithm = "";
		private string mode = "";
		private string padding = "";

		private string location = "";
		private string host = "";
		private string resource = "";
		private string signature = "";
		private string comment = "";
		private string identifier = "";
		private string token = "";
		/// <summary>
		/// GetParameters returns this list itself and SetParameters stores the caller's reference,
		/// so changes made through either side are seen by both.
		/// </summary>
		private Support.ObjectList parameters = new Support.ObjectList();

		internal EnvelopeOptions() {
		}

		public string GetIdentifier() {
			return this.identifier;
		}

		public void SetIdentifier(string value) {
			this.identifier = value;
		}

		public string GetToken() {
			return this.token;
		}

		public void SetToken(string value) {
			this.token = value;
		}

		public byte[] GetData() {
			return this.data;
		}

		public void SetData(byte[] value) {
			this.data = CodecUtilities.CopyBytesOrEmpty(value);
		}

		public string GetSubject() {
			return this.subject;
		}

		public void SetSubject(string value) {
			this.subject = value;
		}

		public string GetIssuer() {
			return this.issuer;
		}

		public void SetIssuer(string value) {
			this.issuer = value;
		}

		public Support.ObjectList GetParameters() {
			return this.parameters;
		}

		public void SetParameters(Support.ObjectList value) {
			this.parameters = value;
		}

		public string GetRecipient() {
			return this.recipient;
		}

		public void SetRecipient(string value) {
			this.recipient = value;
		}

		public string GetSender() {
			return this.sender;
		}

		public void SetSender(string value) {
			this.sender = value;
		}

		public string GetPassword() {
			return this.password;
		}

		public void SetPassword(string value) {
			this.password = value;
		}

		public int GetIterations() {
			return this.iterations;
		}

		public void SetIterations(int value) {
			this.iterations = value;
		}

		public string GetAlgorithm() {
			return this.algorithm;
		}

		public void SetAlgorithm(string value) {
			this.algorithm = value;
		}

		public string GetMode() {
			return this.mode;
		}

		public void SetMode(string value) {
			this.mode = value;
		}

		public string GetPadding() {
			return this.padding;
		}

		public void SetPadding(string value) {
			this.padding = value;
		}

		public string GetLocation() {
			return this.location;
		}

		public void SetLocation(string value) {
			this.location = value;
		}

		public string GetHost() {
			return this.host;
		}

		public void SetHost(string value) {
			this.host = value;
		}

		public string GetResource() {
			return this.resource;
		}

		public void SetResource(string value) {
			this.resource = value;
		}

		public string GetComment() {
			return this.comment;
		}

		public void SetComment(string value) {
			this.comment = value;
		}

		public string GetSignature() {
			return this.signature;
		}

		public void SetSignature(string value) {
			this.signature = value;
		}

		public bool IsEnabled() {
			return this.enabled;
		}

		public void SetEnabled(bool value) {
			this.enabled = value;
		}
	}
}
