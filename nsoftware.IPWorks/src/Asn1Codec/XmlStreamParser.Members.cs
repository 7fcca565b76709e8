namespace Asn1Codec
{
	/// <summary>
	/// Stream mode of the XMPP stream parser and the hand-over of errors that the parse steps
	/// leave behind.
	/// </summary>
	partial class XmlStreamParser
	{
		/// <summary>
		/// While the XMPP stream is open its text is not kept: the stream element never closes,
		/// so keeping it would only grow.
		/// </summary>
		public void SetStreamMode(bool streaming)
		{
			SetCacheContent(!streaming);
		}

		/// <summary>
		/// Throws the error that the last parse step recorded, if any.
		/// </summary>
		private void ParsePending()
		{
			ThrowPendingError();
		}
	}
}
