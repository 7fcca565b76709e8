/*
 * Splits an incoming XML stream into the parts an agent handles: the opening stream tag, each
 * complete child element of the stream, and the closing tag. Text is fed one character at a time,
 * so the buffered raw text holds exactly what arrived since the previous event; it is handed over
 * and cleared at each event.
 */
namespace Asn1Codec {
	partial class XmlStreamParser : LenientXmlReader {

		private XmppAgent agent;
		private int depth;
		/// <summary>
		/// Only created when there is an agent; without one, the parser tracks nothing.
		/// </summary>
		private Support.TextBuilder buffer;

		public XmlStreamParser(XmppAgent agent, object state) : base(null, state) {
			this.SetStrictMode(false);
			this.agent = agent;
			if (agent != null) {
				this.buffer = new Support.TextBuilder();
			}
		}

		public override void ProcessText(string text) {
			if (text == null || text.Length == 0) {
				return;
			}
			for (int i = 0; i < text.Length; i++) {
				char c = text[i];
				if (this.buffer != null) {
					this.buffer.Append(c);
				}
				base.ProcessText(CodecUtilities.SubstringRange(text, i, i + 1));
				this.ParsePending();
			}
		}

		/// <summary>
		/// Clears depth and the buffered text as well as the base state, so a restarted stream is
		/// read from its opening tag.
		/// </summary>
		public override void ResetState() {
			this.depth = 0;
			if (this.buffer != null) {
				this.buffer.SetLength(0);
			}
			base.ResetState();
		}

		private string TakeBuffered() {
			string text = this.buffer.GetText();
			this.buffer.SetLength(0);
			return text;
		}

		// LenientXmlReader callback methods
		public override void StartElement(string namespaceUri, string localName, string qualifiedName, bool selfClosing) {
			if (this.agent != null) {
				if (this.depth == 0) {
					if (!CodecUtilities.EqualsIgnoreCase(localName, "stream") || !CodecUtilities.EqualsIgnoreCase(namespaceUri, "http://etherx.jabber.org/streams")) {
						string message = "XML data is invalid: expected \"stream\" open tag but found \"" + localName + "\".";
						base.ReportError(new MailException(603, message));
					}
					this.agent.HandleStreamStart(this.TakeBuffered());
				}
				this.depth++;
			}
		}

		/// <summary>
		/// Depth returning to 1 means a direct child of the stream has closed, so its full text
		/// goes to ProcessElement; closes of nested elements only keep buffering.
		/// </summary>
		public override void EndElement(string namespaceUri, string localName, string qualifiedName, bool selfClosing) {
			if (this.agent != null) {
				this.depth--;
				if (this.depth == 0) {
					if (!CodecUtilities.EqualsIgnoreCase(localName, "stream") || !CodecUtilities.EqualsIgnoreCase(namespaceUri, "http://etherx.jabber.org/streams")) {
						string message = "XML data is invalid: expected \"stream\" close tag but found \"" + localName + "\".";
						base.ReportError(new MailException(603, message));
					}
					this.agent.HandleStreamEnd(this.TakeBuffered());
				} else if (this.depth == 1) {
					this.agent.ProcessElement(this.TakeBuffered());
				}
			}
		}
	}
}
