/*
 * Parses an OPML document from text and reports its contents as events to an optional
 * IContactEvents sink. Load resets the reader and builds a DOM from the text. It then checks for
 * an opml root, reports each head child, and walks the body outlines depth first, raising one
 * outline event per element with its nesting level. Navigation is relative: each step into a child
 * is paired with MoveTo(".."), so the reader is back on the parent before the next index is tried.
 */
using System;
namespace Asn1Codec {

internal class OpmlReader : ScriptedSession {		
	/* Error Constants */
	public const int ErrorMissingRoot = 800;
	public const int ErrorMissingField = 801;
	
	private LenientXmlReader xmlReader;
	/// <summary>
	/// Null when the owner object does not implement IContactEvents; the On... methods then discard
	/// events.
	/// </summary>
	private IContactEvents events;

	public OpmlReader(Object ai_, Object m_) : base (m_) {
		if (ai_ is IContactEvents) {
			events = (IContactEvents)ai_;
		}
		xmlReader = new LenientXmlReader(null, m_);
	}
	
	public override void HandleInterruptRequest(bool e) {
		// Disposes the reader before the base class handles the interrupt.
		if (xmlReader != null) xmlReader.Dispose();
		base.HandleInterruptRequest(e);
	}
	
	public void Load(String o) {
		PrepareReader();
		xmlReader.SetBuildDom(true);
		xmlReader.ParseText(o);
		ParseDocument();
	}
	
	public String ReadAttribute(String o) {
		return xmlReader.GetAttributeValue(o);
	}

	public void Reset() {
		PrepareReader();
	}

	private void PrepareReader() {
		xmlReader.ResetState();
		xmlReader.SetBuildDom(true);
		xmlReader.SetValidate(true);
	}

	private void ParseDocument() {
		xmlReader.MoveTo("/");
		// A document whose root is not opml throws ErrorMissingRoot before any event is raised.
		if (!IsElement("opml"))
			throw new MailException(ErrorMissingRoot, "Missing OPML root element.");

		if (xmlReader.HasChild("head")) {
			xmlReader.MoveTo("head");
			Support.ObjectList headFields = xmlReader.GetChildren();
			for (int i = 0; i < headFields.GetCount(); i++) {
				XPathNode node = (XPathNode)(headFields.GetItem(i));
				OnHeadField(node.GetPrefix(), node.GetText());
			}
			xmlReader.MoveTo("..");
		}
		if (xmlReader.HasChild("body")) {
			xmlReader.MoveTo("body");
			// Children are addressed by 1-based index, and the count is read again on each pass
			// while the reader sits on body.
			for (int i = 1; i <= xmlReader.GetChildren().GetCount(); i++) {
				xmlReader.MoveTo("[" + i + "]");
				if (IsElement("outline"))
					ParseOutline(0);
				
				xmlReader.MoveTo("..");	
			}
			xmlReader.MoveTo("..");
		}
	}

	private void ParseOutline(int level) {
	
		Support.TextBuilder otherAttributes = new Support.TextBuilder();
		
		String text = "";
		String type = "";
		String title = "";
		String url = "";
		String xmlUrl = "";
		String htmlUrl = "";
		String created = "";
		String description = "";
		
		// Eight known attributes are matched by local name. Any other names are joined with
		// commas, so text, foo and bar give "foo,bar", and only their names, not their values, are
		// kept.
		for (int i = 0; i < xmlReader.CurrentAttributes.Size(); i++) {
			PrefixedAttribute attribute = (PrefixedAttribute)(xmlReader.CurrentAttributes.GetItem(i));
			if (attribute.GetLocalName().Equals("text")) {
				text = attribute.GetValue();
			}
			else if (attribute.GetLocalName().Equals("type")) {
				type = attribute.GetValue();
			}
			else if (attribute.GetLocalName().Equals("title")) {
				title = attribute.GetValue();
			}
			else if (attribute.GetLocalName().Equals("url")) {
				url = attribute.GetValue();
			}
			else if (attribute.GetLocalName().Equals("xmlUrl")) {
				xmlUrl = attribute.GetValue();
			}
			else if (attribute.GetLocalName().Equals("htmlUrl")) {
				htmlUrl = attribute.GetValue();
			}
			else if (attribute.GetLocalName().Equals("created")) {
				created = attribute.GetValue();
			}
			else if (attribute.GetLocalName().Equals("description")) {
				description = attribute.GetValue();
			}
			else {
				if (otherAttributes.Length > 0)
					otherAttributes.Append(",");
				
				otherAttributes.Append(attribute.GetLocalName());
			}
		}
		
		// The parent is reported before its children, so handlers see outlines in document order,
		// with level 0 for direct children of body.
		OnOutlineItem(level, text, type, title, url, xmlUrl, htmlUrl, created, description, otherAttributes.GetText());
	
		for (int i = 1; i <= xmlReader.GetChildren().GetCount(); i++) {
			xmlReader.MoveTo("[" + i + "]");
			if (IsElement("outline"))
				ParseOutline(level+1);

			xmlReader.MoveTo("..");	
		}
	}
	
	private bool IsElement(String tag) {
		return xmlReader.GetElementName().Equals(tag);
	}

	protected internal void OnHeadField(String fieldName, String fieldValue) {
		if (events != null) {
			events.OnOpmlHeader(fieldName, fieldValue);
		}
	}
	protected internal void OnOutlineItem(int level, String text, String type, String title, String url, String xmlUrl, String htmlUrl, String created, String description, String attributes) {
		if (events != null) {
			events.OnOpmlOutline(level, text, type, title, url, xmlUrl, htmlUrl, created, description, attributes);
		}
	}
}

} // Asn1Codec
