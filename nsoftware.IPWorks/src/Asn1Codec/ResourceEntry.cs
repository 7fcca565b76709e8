namespace Asn1Codec

{
// Stores the description of an image or stylesheet referenced by a message.
	internal class ResourceEntry : CloneableBase
	{
		// The URI or full local path of the resource.
		protected internal string Location;
		// The content-id of the resource.
		protected internal string ContentId;
		// The mime type of the resource.
		protected internal string MimeType;
		// Constructor.
		public ResourceEntry()
			: this("", "", "")
		{
		} // ResourceEntry

		/// <summary>
		/// Location is also the deduplication key used by FindResource.
		/// </summary>
		public ResourceEntry(string location, string contentId, string mimeType)
		{
			Location = location;
			ContentId = contentId;
			MimeType = mimeType;
		} // ResourceEntry



		// --------
		public string GetLocation()
		{
			return Location;
		} // GetLocation

		// --------
		public string GetContentId()
		{
			return ContentId;
		} // GetContentId

		// --------
		public string GetMimeType()
		{
			return MimeType;
		} // GetMimeType

		// --------
		public void SetLocation(string e)
		{
			Location = e;
		} // SetLocation

		// --------
		public void SetContentId(string e)
		{
			ContentId = e;
		} // SetContentId

		// --------
		public void SetMimeType(string e)
		{
			MimeType = e;
		} // SetMimeType

		public override object Clone()
		{
			// The clone is shallow, which is sufficient because every field is an immutable
			// string.
			return MemberwiseClone();
		}
	} // ResourceEntry
} // Asn1Codec

namespace Asn1Codec

{
	/// <summary>
	/// Forwards Kerberos trace output to the HTTP client's log, with a prefix and the "Kerberos"
	/// source.
	/// </summary>
	internal class KerberosTraceForwarder : IConnectionSettings
	{
		private HttpRequestClient2 client;

		public KerberosTraceForwarder(object e, object o, HttpRequestClient2 target) : base(e, o)
		{
			client = target;
		}

		public override void LogMessage(int e, string o, string source)
		{
			if(client != null) client.Log(e, "[Kerberos] " + o, "Kerberos");
		} // LogMessage

		public override void LogDirectionEvent(int e, string o)
		{
			// Direction events are logged at level 3 no matter what code they carry.
			if(client != null) client.Log(3, "[Kerberos] Direction: " + e + ", Description: " + o, "Kerberos");
		} // LogDirectionEvent

		// ----
		public void Detach()
		{
			// After detaching, logging becomes a no-op, so the forwarder can outlive the client.
			client = null;
		} // Detach
	} // KerberosTraceForwarder
}
