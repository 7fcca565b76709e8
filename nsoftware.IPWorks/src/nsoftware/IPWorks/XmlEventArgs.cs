using System;
using System.Runtime.InteropServices;
using System.ComponentModel;
using Asn1Codec;


namespace nsoftware.IPWorks {
	/// <summary>
	/// The exception that is thrown when errors occur in the IPWorks XML classes.
	/// </summary>
	public class IPWorksXmlException : IPWorksException {
		/// <summary>
		/// Same constructor set as IPWorksWhoisException, including the internal MailException
		/// wrapper.
		/// </summary>
		public IPWorksXmlException() : base() { }
		public IPWorksXmlException(String msg) : base(msg) { }
		public IPWorksXmlException(String msg, Exception e) : base(msg, e) { }
		internal IPWorksXmlException (MailException e) : base(e) { }
	}
}

namespace nsoftware.IPWorks {
	/// <summary>
	///  Fired when consecutive character data has been read.
	/// </summary>
	/// <remarks> </remarks>
	public class XmlCharactersEventArgs : EventArgs{
		/// <summary>
		/// Internal charset tag, like the one in the Whois args; handlers cannot read it.
		/// </summary>
		internal string Charset;
		internal string _Text;
		/// <summary>
		///  A string containing the character data.
		/// </summary>
		public string Text { get { return _Text; } }
		public XmlCharactersEventArgs() {}

	}
}

namespace nsoftware.IPWorks {
	/// <summary>
	///  Fired when a comment node is encountered.
	/// </summary>
	/// <remarks> 
	///  The Comment  event is fired if an XML comment is encountered.  The comment contents are in the 
	/// Text  parameter. 
	/// </remarks>
	public class XmlCommentEventArgs : EventArgs{
		internal string Charset;
		internal string _Text;
		/// <summary>
		///  The text of the comment.
		/// </summary>
		public string Text { get { return _Text; } }
		public XmlCommentEventArgs() {}

	}
}

namespace nsoftware.IPWorks {
	/// <summary>
	///  Fired at the end of an element.
	/// </summary>
	/// <remarks> 
	///  This event is fired at the end of parsing an element and can be used for maintaining the element 
	/// tree.  The element name is provided in the LocalName  and/or QName  parameters.
	/// 
	///  Additionally, the IsEmpty  parameter indicates whether the element is "empty".  This means that the element may have been specified using a tag of the form 
	/// .
	/// </remarks>
	public class XmlEndElementEventArgs : EventArgs{
		internal string Charset;
		internal string _Namespace;
		/// <summary>
		///  The element Namespace  URI.
		/// </summary>
		public string Namespace { get { return _Namespace; } }
		internal string _Element;
		/// <summary>
		///  The local name of the Element.
		/// </summary>
		public string Element { get { return _Element; } }
		internal string _QName;
		/// <summary>
		///  The qualified name of the Element.
		/// </summary>
		public string QName { get { return _QName; } }
		internal bool _IsEmpty;
		/// <summary>
		///  True if this was an empty tag; otherwise, False.
		/// </summary>
		public bool IsEmpty { get { return _IsEmpty; } }
		public XmlEndElementEventArgs() {}

	}
}

namespace nsoftware.IPWorks {
	/// <summary>
	///  Fired when a namespace scope ends.
	/// </summary>
	/// <remarks> 
	///  This event is fired when an element's namespace scope is exited and after the element has done its 
	/// processing.
	/// </remarks>
	public class XmlEndPrefixMappingEventArgs : EventArgs{
		internal string Charset;
		internal string _Prefix;
		/// <summary>
		///  The prefix of the namespace.
		/// </summary>
		public string Prefix { get { return _Prefix; } }
		public XmlEndPrefixMappingEventArgs() {}

	}
}

namespace nsoftware.IPWorks {
	/// <summary>
	///  Fired when there was an error parsing the document.
	/// </summary>
	/// <remarks> </remarks>
	public class XmlErrorEventArgs : EventArgs{
		internal string Charset;
		internal int _ErrorCode;
		/// <summary>
		///  Error code as a numeric value.
		/// </summary>
		public int ErrorCode { get { return _ErrorCode; } }
		internal string _Description;
		/// <summary>
		///  Text description corresponding to the error code.
		/// </summary>
		public string Description { get { return _Description; } }
		public XmlErrorEventArgs() {}

	}
}

namespace nsoftware.IPWorks {
	/// <summary>
	///  Fired when an entity is referenced.
	/// </summary>
	/// <remarks> 
	///  This event is fired upon encountering an entity reference.  The name of the entity reference is
	/// contained in the Entity  parameter.  Set the Value  parameter to the value that should be used 
	/// in place of this entity reference.
	/// 
	///  If the Value  parameter is not assigned in the EvalEntity  event, the IPWorks XML Writer will 
	/// write the entity reference using the original entity format.  If the entity already had a value, as in 
	/// the case of standard XML entities, or user-defined DTD declared entities, the IPWorks XML Writer will 
	/// write the entity reference as it was originally defined.  In addition, no entity will be written out if 
	/// 
	/// one of the character data  events are fired (i.e., XMLWriter.Characters, XMLWriter.SpecialSection, 
	/// XMLWriter.Comment, or XMLWriter.XML) and the Value  parameter is assigned.
	/// 
	/// The <b>&amp;copy;</b> entity reference is such an example since no event information remains pertaining to the original entity.
	/// 
	///  In the copyright example above, the <b>&lt;copyright&gt;</b> element uses the <b>&amp;copy;</b> entity for its contents.  For IPWorks XML, the <b>&amp;copy;</b> 
	/// entity will be resolved to the Unicode character for a copyright symbol and placed directly into the 
	/// document as Unicode text using UTF-8 encoding, unless the character cannot be represented as UTF-8.  
	/// If such as case exists, the character will be entity encoded as a Unicode character reference.
	/// 
	/// <p><b>Examples</b></p>
	/// 
	/// <i>Example 1</i> <p> The input XML file: </p>
	/// 
	///  <pre>
	///    &lt;document&gt;
	///    &lt;copyright&gt;This material &amp;copy; Copyright 2001&lt;/copyright&gt;
	///    &lt;text entity="e1"&gt;entity 1 is &amp;e1;&lt;/text&gt;
	///    &lt;text entity="e2"&gt;entity 2 is &amp;e2;&lt;/text&gt;
	///    &lt;/document&gt;
	///    </pre>
	/// 
	///  <p> The code: </p>
	/// 
	///  <pre>
	///    private void Form1_Load(System.Object sender, System.EventArgs e) {
	///    xmlReader1.LocalFile = "c:\\doc.xml";
	///    xmlReader1.Open();
	///    do {
	///    xmlReader1.Next();
	///    if(xmlReader1.EventType == XMLReaderItemTypes.xrEvalEntity) {
	///    if(xmlReader1.Entity == "e1") {
	///    xmlReader1.Value = "This value was substituted from the VB event 
	///      BUT references to &amp;e1; will persist since it is specified in the source.";
	///    }
	///    if(xmlReader1.Entity == "e2") {
	///    xmlReader1.Value = "This value was substituted from the VB event, 
	///      overriding any value in the source.";
	///    }
	///    }
	///    } while(xmlReader1.EventType != XMLReaderItemTypes.xrEOF);
	///    }
	///    </pre>
	/// 
	///  <p> The output will be: </p>
	/// 
	///  <pre>
	///    &lt;document&gt;
	///    &lt;copyright&gt; This material &amp;copy; &lt;/copyright&gt;
	///    &lt;text entity="e1"&gt;entity 1 is This value was substituted from the VB event BUT references to &amp;e1; 
	///      will persist since it is specified in the source.&lt;/text&gt;
	///    &lt;text entity="e2"&gt;entity 2 is This value was substituted from the VB event, overriding any value in the source.&lt;/text&gt;
	///    &lt;/document&gt;
	///    </pre>
	/// 
	///  <p> In the file, the <b>&amp;e1;</b> entity reference is specified so it remains a reference in the output. 
	/// The <b>&amp;e2;</b> reference does not exist in the source so the application is assigning it a value. </p>
	/// </remarks>
	public class XmlEvalEntityEventArgs : EventArgs{
		internal string Charset;
		internal string _Entity;
		/// <summary>
		///  The entity reference encountered.
		/// </summary>
		public string Entity { get { return _Entity; } }
		/// <summary>
		/// This is the only settable member among these args. A handler writes it to supply the
		/// replacement text for the entity.
		/// </summary>
		internal string _Value;
		/// <summary>
		///  The value that is to be used in place of 
		/// this entity reference.
		/// </summary>
		public string Value { get { return _Value; } set { _Value = value; } }
		public XmlEvalEntityEventArgs() {}

	}
}

namespace nsoftware.IPWorks {
	/// <summary>
	///  Fired for all whitespace that does not appear directly within the Element  data (ElementData event).
	/// </summary>
	/// <remarks> 
	///  This is a special case of the ElementData event, firing only when nothing else is in the element data.  This is mainly 
	/// used in format-conserving applications when encountering indent formatted documents.  This allows the whitespace to be 
	/// accumulated while parsing, and then used conserving the original formatting.  It is a non-validating Parser, so it does not know 
	/// whether other things in the document are ignorable.  In general, the ElementData event would be more useful.
	/// </remarks>
	public class XmlIgnorableWhitespaceEventArgs : EventArgs{
		internal string Charset;
		internal string _Text;
		/// <summary>
		///  A string holding the characters of 
		/// the ignorable whitespace.
		/// </summary>
		public string Text { get { return _Text; } }
		public XmlIgnorableWhitespaceEventArgs() {}

	}
}

namespace nsoftware.IPWorks {
	/// <summary>
	///  Fired when a 'charset' attribute is encountered.
	/// </summary>
	/// <remarks> 
	///  The IPWorks XML Parser sets default esacpe values for all parsed entities.  These will be
	/// overridden if a subsequent "&lt;?HTML CHARSET=" or "&lt;?XML CHARSET=" meta tag is encountered.  
	/// The IPWorks XML function will fire XMLReader.Meta  with the contents of these attributes.  Then a 
	/// different set of entity reference encodings for that "charset" will be used for subsequent entities.  
	///  When a subsequent "&lt;?XML" or "&lt;?HTML" CHARSET meta tag is encountered, any other parsed 
	/// attributes (like VERSION or ENCODING) will be stored but not acted upon.
	/// 
	///  Also, the entity escape sequence, just like ordinary text data, is specific to the character set 
	/// in which the document is encoded.  When an entity reference is encountered, it will 
	/// be converted to the encoding charset mode  (XMLReader.Mode).  If the underlying parseable data 
	/// is encoded in a different charset than the charset mode, then the IPWorks XML Parser will also 
	/// convert that data to be specific to the charset mode, even if autodetect is enabled.  For example, 
	/// if a file is 8-bits wide, encoded in MIME, and an entity escape begins with &ltmeta&gt, the &gt 
	/// is grabbed from the underlying file where it may have the MIME-style encoding as &amp;kt&#59;.  
	/// To ensure that the mode was properly set, the IPWorks XML Parser acts internally as though every &gt 
	/// is really &ukt&#59; and does a comparison.  Similarly, a test would take place against the escape for U+00241 
	/// which is often used in 8-bit Western files to represent &gt.  If the CHARSET mode isn't anything like 
	/// the Mode, we'll produce something close in the character set.  The reason for doing this is that the 
	/// developer can use the XMLReader.Meta  event to switch the mode from within the event.  This way escapes 
	/// can always be tested in Unicode independent of the source encoding charset.  Needless to say, 
	/// this fall back behavior will not exist when the encoding charset is Unicode, Unicode Big Endian, UTF-8, 
	/// or UTF-16.  The IPWorks XML Parser assumes the same to be true for the document entities.
	/// 
	///  Thus the approach in the Meta  event is to read the Text  parameter; if it is a recognized
	/// charset, set the XMLReader.Mode  appropriately.  If the mode is unknown, then set it to Write  
	/// via XMLReader.Modes.
	/// </remarks>
	public class XmlMetaEventArgs : EventArgs{
		internal string Charset;
		internal string _Text;
		/// <summary>
		///  A string containing the attribute of the meta tag.
		/// </summary>
		public string Text { get { return _Text; } }
		public XmlMetaEventArgs() {}

	}
}

namespace nsoftware.IPWorks {
	/// <summary>
	///  Fired when a processing instruction is encountered.
	/// </summary>
	/// <remarks> 
	///  The PI  event is fired if an XML processing instruction is encountered.  Processing instructions 
	/// will have the form:
	/// <code>
	///    &lt;? pi_content ?&gt;   
	///    </code>
	/// Only XML directives or PI tags are fired, i.e., DTD data is 
	///  not included in the 'Markup' event.
	/// </remarks>
	public class XmlPIEventArgs : EventArgs{
		internal string Charset;
		internal string _Text;
		/// <summary>
		///  The contents of the XML processing instruction tag association.
		/// </summary>
		public string Text { get { return _Text; } }
		public XmlPIEventArgs() {}

	}
}

namespace nsoftware.IPWorks {
	/// <summary>
	///  Fired when a special character format section is encountered in the XML document.
	/// </summary>
	/// <remarks> 
	///  XML Parser data
	///  that is not in the format of an XML element (&lt;Element&gt;) or 
	///  PI (&lt;?PI&gt;) constitutes what is considered special character 
	///  sections.  Some of these need not be specifically parsed since attributes 
	///  can be lifted from them directly (such as Comments). Some require 
	///  minor parsing but are part of limitations in the XML Parser 
	///  (DOCTYPEs and CDATA).  The XMLReader.Next can be called at any 
	///  time to request the next special section and event.  For more 
	///  information, refer to the Next method.  For non-validating applications, 
	///  one can assume that anything from this PI event to the 
	///  close of the special section should be treated literally.
	/// </remarks>
	public class XmlSpecialSectionEventArgs : EventArgs{
		internal string Charset;
		internal string _SectionId;
		/// <summary>
		///  The id of the special section encountered.
		/// </summary>
		public string SectionId { get { return _SectionId; } }
		internal string _Text;
		/// <summary>
		///  A text version of the section.
		/// </summary>
		public string Text { get { return _Text; } }
		public XmlSpecialSectionEventArgs() {}

	}
}

namespace nsoftware.IPWorks {
	/// <summary>
	///  Fired when a start tag is encountered.
	/// </summary>
	/// <remarks> 
	/// This event is fired when a start element tag is encountered.  The element name is 
	/// in the LocalName and/or QName  parameters.  Additionally, attributes with in the element
	/// are available in the EventAttribute  settings (e.g. XMLReader.EventAttributeSchemaURI )
	/// and their count in the EventAttributeCount parameter.
	/// 
	/// The IsEmpty parameter indicates whether or not the element is "empty."  This means that the element may have been
	/// specified using a tag of the form <i>&lt;EmptyTagExample/&gt;</i>.
	/// </remarks>
	public class XmlStartElementEventArgs : EventArgs{
		internal string Charset;
		internal string _Namespace;
		/// <summary>
		///  The element Namespace  URI.
		/// </summary>
		public string Namespace { get { return _Namespace; } }
		internal string _Element;
		/// <summary>
		///  The local name of the Element.
		/// </summary>
		public string Element { get { return _Element; } }
		internal string _QName;
		/// <summary>
		///  The qualified name of the Element.
		/// </summary>
		public string QName { get { return _QName; } }
		internal bool _IsEmpty;
		/// <summary>
		///  True if this was an empty tag; otherwise, False.
		/// </summary>
		public bool IsEmpty { get { return _IsEmpty; } }
		public XmlStartElementEventArgs() {}

	}
}

namespace nsoftware.IPWorks {
	/// <summary>
	///  Fired when a namespace scope begins.
	/// </summary>
	/// <remarks> 
	///  Namespace events occur immediately prior to the StartElement event; i.e., the StartPrefixMapping events for 
	///  a particular element occur prior to the StartElement event.  For more information on how to parse the 
	/// namespace or namespace-related attributes, refer to the Attribute array.
	/// </remarks>
	public class XmlStartPrefixMappingEventArgs : EventArgs{
		internal string Charset;
		internal string _Prefix;
		/// <summary>
		///  The prefix of the namespace.
		/// </summary>
		public string Prefix { get { return _Prefix; } }
		internal string _URI;
		/// <summary>
		///  The uri of the namespace.
		/// </summary>
		public string URI { get { return _URI; } }
		public XmlStartPrefixMappingEventArgs() {}

	}
}

namespace nsoftware.IPWorks {
	/// <summary>
	///  Fired when the start of the XML declaration has been read. 
	/// </summary>
	/// <remarks> </remarks>
	public class XmlXMLEventArgs : EventArgs{
		internal string Charset;
		internal string _Text;
		/// <summary>
		///  A string containing the XML declaration.
		/// </summary>
		public string Text { get { return _Text; } }
		public XmlXMLEventArgs() {}

	}
}

namespace nsoftware.IPWorks {
	/// <summary>
	/// Completion args for Task-based XML calls; ErrorCode 0 means success, as in
	/// WhoisAsyncCompletedEventArgs.
	/// </summary>
	public class XmlAsyncCompletedEventArgs : EventArgs{
		internal int _ErrorCode;
		/// <summary>
		/// Completion status of the most recent call. A zero completion status means that the call completed successfully.
		/// </summary>
		public int ErrorCode { get { return _ErrorCode; } }
		internal string _Description;
		/// <summary>
		/// Text description corresponding to the ErrorCode value.
		/// </summary>
		public string Description { get { return _Description; } }
		public XmlAsyncCompletedEventArgs() {}
	}
}
