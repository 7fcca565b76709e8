/*
 * Exposes XML parsing, XML writing and XPath navigation as a designer-visible Component by
 * forwarding each property and method to a single ConfigurableWriter instance held in obj. Calls
 * into obj have any MailException rethrown as IPWorksXmlException. In the other direction, the
 * public Fire methods turn callback data into event-args objects stamped with obj's charset and
 * raise the matching events, keeping handler exceptions away from the caller. Methods run a lazy
 * license check gated by rtk_pass before doing any work; properties do not. Each Async variant
 * runs the same obj call on a thread-pool task. These variants share the asyncMethodName slot, so
 * only one can be pending per instance, and they report failures through their Completed events
 * instead of throwing.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Asn1Codec;
using Support;

namespace nsoftware.IPWorks {
	/// <include file='IPWorks_doc.xml' path='docs/Xml/class[@name="Xml"]/doc/*'/>
	public class Xml: System.ComponentModel.Component, IXmlContentEvents {
		/// <summary>
		/// The worker behind every property, method and Fire call. It is built in the constructor
		/// with this instance and syncObj, and released by MyDispose.
		/// </summary>
		private ConfigurableWriter obj = null;
		/// <summary>
		/// Per-instance lock object handed to obj at construction; the SyncRoot property reads and
		/// sets the root through obj, not through this field.
		/// </summary>
		private object syncObj;

		/// <summary>
		/// Runtime license key. It starts as "" and is filled by a non-empty constructor argument,
		/// the RuntimeLicense setter, or the getter's lookup through LicenseManager. It becomes
		/// null after RuntimeLicense is set to "-".
		/// </summary>
		private string rtk = "";
		/// <summary>
		/// True once the license check has run for this instance. Each method tests it so
		/// DoLicenseCheck runs once. An exception other than LicenseException from CheckLicense
		/// leaves it false, so the next method call checks again.
		/// </summary>
		private bool rtk_pass = false;
		
		/// <summary>
		/// Context object supplied through the Xml(object) constructor; only stored here.
		/// </summary>
		private object uiContext = null;
		
		private static bool IsAndroid = false;
		private static System.Reflection.Assembly UIAssembly;

		// constructors
		public Xml() : this("") {}

		/// <summary>
		/// Runs the string constructor with an empty key first, which defers the license check to
		/// the first method call, and only then records the context.
		/// </summary>
		public Xml(object context) : this("") {
			this.uiContext = context;
		}

		/// <summary>
		/// Name of the async method whose task is still running, or "" when none is. Every Async
		/// method refuses to start while it is non-empty, and its task clears it in a finally
		/// block.
		/// </summary>
		private string asyncMethodName = "";

		public Xml(string rtk) {
			// Any MailException thrown in this block is swallowed by the empty catch below.
			// Construction still succeeds, but every call after the failing one is skipped, so
			// those defaults are not applied.
			try {
				// Created before obj because obj receives it in its own constructor.
				syncObj = new object();
				obj = new ConfigurableWriter(this, syncObj);
                // Seeds each property's default through the same setter the property uses.
                // BuildDOM gets true, Overwrite false and Validate true. InputData, InputFile,
                // OutputData, OutputFile, XElement, XNamespace, XPath, XPrefix and XText get "".
                // These values match the DefaultValue attributes on those properties.
                obj.SetFlushPending(true);
                obj.SetInputText("");
                obj.SetInputFileName("");
                obj.SetOutputBuffer("");
                obj.SetOutputFileName("");
                obj.SetOverwrite(false);
                obj.SetIndentState(true);
                obj.ValidateVersion("");
                obj.ValidateDoctypeName("");
                obj.SetValue("");
                obj.ValidatePublicId("");
                obj.ValidateEncodingName("");
			} catch (MailException) {}

			// Only a non-empty key triggers an immediate check. With null or "" the rtk field
			// keeps its initial "" and rtk_pass stays false, so the first method call performs the
			// check instead.
			if(rtk != null && rtk.Length > 0) {
				this.rtk = rtk;
				this.DoLicenseCheck();
				// Marks the check done so that later method calls skip it.
				this.rtk_pass = true;
			}
		}

		/// <summary>
		/// Releases obj; Dispose(bool) calls this whatever the value of disposing.
		/// </summary>
		private void MyDispose() {
			obj.Dispose();
		}

		protected override void Dispose(bool disposing) {
			// obj is released before the base Component cleanup, and the finally block makes the
			// base call run even when obj.Dispose throws.
			try {
				this.MyDispose();
			} finally {
				base.Dispose(disposing);
			}
		}
		
		/// <summary>
		/// Asks LicenseManager to validate rtk for this type. A LicenseException is not rethrown:
		/// its message and a caption go to ShowTrialDialog and rtk_pass is set. Any other exception
		/// propagates to the calling method before its own rtk_pass assignment, so the check
		/// repeats on the next call.
		/// </summary>
		private void DoLicenseCheck() {
			try {
				LicenseManager.CheckLicense(82, typeof(Xml), this.rtk);
			} catch (LicenseException ex) {
				string caption = "IPWorks 2020 (Xml)";
				string trialMessage = ex.Message;
				ShowTrialDialog(trialMessage, caption);
				this.rtk_pass = true;
			}
		}
		
		private void ShowTrialDialog(string error, string title) {

		}

		[DefaultValue("")]
		[Category("XML")]
			[Description("Runtime license key (derived automatically from the development license).")]
		public string RuntimeLicense {
			// Returns the stored key when one is set. Otherwise it asks LicenseManager for one and
			// caches the result in rtk, so the lookup happens at most once per successful read.
			get {
				if (this.rtk != null && this.rtk.Length > 0) {
					//Use Runtime key set above
				} else {
					// Any exception from the lookup is discarded and err is not examined. A failed
					// lookup therefore leaves rtk unchanged and is tried again on the next read.
					try {
						int err = 0;
						this.rtk = LicenseManager.GetRuntimeLicense(82, typeof(Xml), ref err);
					} catch(Exception) {
					}
				}
				// Maps a null key, from a lookup returning null or from the "-" setter, to "" for
				// callers.
				return this.rtk != null ? this.rtk : "";
			}
			// Null or "" leaves the current key unchanged, so the property cannot be cleared by
			// assigning "". The value "-" first passes the length test and is stored, then is
			// replaced by null just below. The next get then asks LicenseManager for a key again.
			set {
				if (value != null && value.Length > 0) {
					rtk = value;
				}
				if (value == "-") {
					rtk = null;
				}
			}
		}

		// About method
		[DefaultValue("IPWorks 2020 - www.vendor.example")]
		[Description("Information about the component. Click to visit the product web page.")]
		public string About {
			// Fixed text; the setter below discards any value assigned to it.
			get { return "IPWorks 2020 [Build 8131]"; }
			set {}
		}

		/// <include file='IPWorks_doc.xml' path='docs/Xml/events[@name="Characters"]/*'/>
		public delegate void OnCharactersHandler(object sender, XmlCharactersEventArgs e);
		/// <summary>Fired for plain text segments of the input stream.</summary>
		[Description("Fired for plain text segments of the input stream.")]
		public event OnCharactersHandler OnCharacters;
		/// <summary>Fired for plain text segments of the input stream.</summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireCharacters(string text) {
			// With no handler attached nothing is built, so obj.GetCharset is not called either;
			// every Fire method below starts with the same test.
			if (OnCharacters != null) {
				XmlCharactersEventArgs e = new XmlCharactersEventArgs();
				// Every event-args object is stamped with obj's current charset before a handler
				// sees it.
				e.Charset = obj.GetCharset();
				e._Text = text;
				
				// A handler exception never escapes to the caller of this method. It is wrapped in
				// a MailException with code -1 and the handler's message, sent to the
				// application's OnError through ReportEventError, and then passed to
				// obj.ReportError. If the OnError handler itself throws, that exception leaves
				// this catch block and obj.ReportError is skipped.
				try {
					OnCharacters(this, e);
				} catch (Exception ex) {
					MailException error = new MailException(ex, -1, "An unhandled error occurred in the Characters event handler: " + ex.Message);
					ReportEventError(error);
					obj.ReportError(error);
				}
			}
		}

		/// <include file='IPWorks_doc.xml' path='docs/Xml/events[@name="Comment"]/*'/>
		public delegate void OnCommentHandler(object sender, XmlCommentEventArgs e);
		/// <summary>Fired when a comment section is encountered.</summary>
		[Description("Fired when a comment section is encountered.")]
		public event OnCommentHandler OnComment;
		/// <summary>Fired when a comment section is encountered.</summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireComment(string text) {
			// Same shape as FireCharacters: the comment text is copied into the args unchanged and
			// handler failures take the same reporting path.
			if (OnComment != null) {
				XmlCommentEventArgs e = new XmlCommentEventArgs();
				e.Charset = obj.GetCharset();
				e._Text = text;
				
				try {
					OnComment(this, e);
				} catch (Exception ex) {
					MailException error = new MailException(ex, -1, "An unhandled error occurred in the Comment event handler: " + ex.Message);
					ReportEventError(error);
					obj.ReportError(error);
				}
			}
		}

		/// <include file='IPWorks_doc.xml' path='docs/Xml/events[@name="EndElement"]/*'/>
		public delegate void OnEndElementHandler(object sender, XmlEndElementEventArgs e);
		/// <summary>Fired when an end-element tag is encountered.</summary>
		[Description("Fired when an end-element tag is encountered.")]
		public event OnEndElementHandler OnEndElement;
		/// <summary>Fired when an end-element tag is encountered.</summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireEndElement(string nameSpace, string element, string QName, bool isEmpty) {
			// Namespace, local name, qualified name and the empty-element flag are copied as
			// given; QName is not split or checked here.
			if (OnEndElement != null) {
				XmlEndElementEventArgs e = new XmlEndElementEventArgs();
				e.Charset = obj.GetCharset();
				e._Namespace = nameSpace;
				e._Element = element;
				e._QName = QName;
				e._IsEmpty = isEmpty;
				
				try {
					OnEndElement(this, e);
				} catch (Exception ex) {
					MailException error = new MailException(ex, -1, "An unhandled error occurred in the EndElement event handler: " + ex.Message);
					ReportEventError(error);
					obj.ReportError(error);
				}
			}
		}

		/// <include file='IPWorks_doc.xml' path='docs/Xml/events[@name="EndPrefixMapping"]/*'/>
		public delegate void OnEndPrefixMappingHandler(object sender, XmlEndPrefixMappingEventArgs e);
		/// <summary>Fired when leaving the scope of a namespace declaration.</summary>
		[Description("Fired when leaving the scope of a namespace declaration.")]
		public event OnEndPrefixMappingHandler OnEndPrefixMapping;
		/// <summary>Fired when leaving the scope of a namespace declaration.</summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireEndPrefixMapping(string prefix) {
			// Only the prefix is passed; the URI it was bound to is not part of these args.
			if (OnEndPrefixMapping != null) {
				XmlEndPrefixMappingEventArgs e = new XmlEndPrefixMappingEventArgs();
				e.Charset = obj.GetCharset();
				e._Prefix = prefix;
				
				try {
					OnEndPrefixMapping(this, e);
				} catch (Exception ex) {
					MailException error = new MailException(ex, -1, "An unhandled error occurred in the EndPrefixMapping event handler: " + ex.Message);
					ReportEventError(error);
					obj.ReportError(error);
				}
			}
		}

		/// <include file='IPWorks_doc.xml' path='docs/Xml/events[@name="Error"]/*'/>
		public delegate void OnErrorHandler(object sender, XmlErrorEventArgs e);
		/// <summary>Information about errors during data delivery.</summary>
		[Description("Information about errors during data delivery.")]
		public event OnErrorHandler OnError;
		/// <summary>Information about errors during data delivery.</summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireError(int errorCode, string description) {
			// Handler failures in this method are handled differently from the other Fire methods,
			// as shown in the catch below.
			if (OnError != null) {
				XmlErrorEventArgs e = new XmlErrorEventArgs();
				e.Charset = obj.GetCharset();
				e._ErrorCode = errorCode;
				e._Description = description;
				
				try {
					OnError(this, e);
				} catch (Exception ex) {
					// ReportEventError is skipped here because it would call the same OnError
					// handler that just threw; the wrapped error goes only to obj.ReportError.
					MailException error = new MailException(ex, -1, "An unhandled error occurred in the Error event handler: " + ex.Message);
					obj.ReportError(error);
				}
			}
		}

		/// <include file='IPWorks_doc.xml' path='docs/Xml/events[@name="EvalEntity"]/*'/>
		public delegate void OnEvalEntityHandler(object sender, XmlEvalEntityEventArgs e);
		/// <summary>Fired every time an entity needs to be evaluated.</summary>
		[Description("Fired every time an entity needs to be evaluated.")]
		public event OnEvalEntityHandler OnEvalEntity;
		/// <summary>Fired every time an entity needs to be evaluated.</summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireEvalEntity(string entity, string[] value) {
			// value is a one-element array used as an in/out slot: value[0] seeds e.Value, and
			// whatever the handler leaves there is written back. With no handler the slot is left
			// untouched. When a handler is attached, a null or empty array makes the indexing
			// throw before the handler runs.
			if (OnEvalEntity != null) {
				XmlEvalEntityEventArgs e = new XmlEvalEntityEventArgs();
				e.Charset = obj.GetCharset();
				e._Entity = entity;
				e._Value = value[0];
				
				try {
					OnEvalEntity(this, e);
				} catch (Exception ex) {
					MailException error = new MailException(ex, -1, "An unhandled error occurred in the EvalEntity event handler: " + ex.Message);
					ReportEventError(error);
					obj.ReportError(error);
				}
				// Written back after the try/catch, so a value the handler set before throwing is
				// still returned to the caller.
				value[0] = e._Value;
			}
		}

		/// <include file='IPWorks_doc.xml' path='docs/Xml/events[@name="IgnorableWhitespace"]/*'/>
		public delegate void OnIgnorableWhitespaceHandler(object sender, XmlIgnorableWhitespaceEventArgs e);
		/// <summary>Fired when a section of ignorable whitespace is encountered.</summary>
		[Description("Fired when a section of ignorable whitespace is encountered.")]
		public event OnIgnorableWhitespaceHandler OnIgnorableWhitespace;
		/// <summary>Fired when a section of ignorable whitespace is encountered.</summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireIgnorableWhitespace(string text) {
			// Whitespace text is passed through as given; whether a run counts as ignorable is
			// decided by whoever calls this method.
			if (OnIgnorableWhitespace != null) {
				XmlIgnorableWhitespaceEventArgs e = new XmlIgnorableWhitespaceEventArgs();
				e.Charset = obj.GetCharset();
				e._Text = text;
				
				try {
					OnIgnorableWhitespace(this, e);
				} catch (Exception ex) {
					MailException error = new MailException(ex, -1, "An unhandled error occurred in the IgnorableWhitespace event handler: " + ex.Message);
					ReportEventError(error);
					obj.ReportError(error);
				}
			}
		}

		/// <include file='IPWorks_doc.xml' path='docs/Xml/events[@name="Meta"]/*'/>
		public delegate void OnMetaHandler(object sender, XmlMetaEventArgs e);
		/// <summary>Fired when a meta section is encountered.</summary>
		[Description("Fired when a meta section is encountered.")]
		public event OnMetaHandler OnMeta;
		/// <summary>Fired when a meta section is encountered.</summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireMeta(string text) {
			// Same shape as FireCharacters, for the text of a meta section.
			if (OnMeta != null) {
				XmlMetaEventArgs e = new XmlMetaEventArgs();
				e.Charset = obj.GetCharset();
				e._Text = text;
				
				try {
					OnMeta(this, e);
				} catch (Exception ex) {
					MailException error = new MailException(ex, -1, "An unhandled error occurred in the Meta event handler: " + ex.Message);
					ReportEventError(error);
					obj.ReportError(error);
				}
			}
		}

		/// <include file='IPWorks_doc.xml' path='docs/Xml/events[@name="PI"]/*'/>
		public delegate void OnPIHandler(object sender, XmlPIEventArgs e);
		/// <summary>Fired when a processing instruction section is encountered.</summary>
		[Description("Fired when a processing instruction section is encountered.")]
		public event OnPIHandler OnPI;
		/// <summary>Fired when a processing instruction section is encountered.</summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FirePI(string text) {
			// The whole processing-instruction text arrives in one string; target and data are not
			// separated here.
			if (OnPI != null) {
				XmlPIEventArgs e = new XmlPIEventArgs();
				e.Charset = obj.GetCharset();
				e._Text = text;
				
				try {
					OnPI(this, e);
				} catch (Exception ex) {
					MailException error = new MailException(ex, -1, "An unhandled error occurred in the PI event handler: " + ex.Message);
					ReportEventError(error);
					obj.ReportError(error);
				}
			}
		}

		/// <include file='IPWorks_doc.xml' path='docs/Xml/events[@name="SpecialSection"]/*'/>
		public delegate void OnSpecialSectionHandler(object sender, XmlSpecialSectionEventArgs e);
		/// <summary>Fired when a special section is encountered.</summary>
		[Description("Fired when a special section is encountered.")]
		public event OnSpecialSectionHandler OnSpecialSection;
		/// <summary>Fired when a special section is encountered.</summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSpecialSection(string sectionId, string text) {
			// sectionId and text are copied as given, with no check of which section kinds are
			// allowed.
			if (OnSpecialSection != null) {
				XmlSpecialSectionEventArgs e = new XmlSpecialSectionEventArgs();
				e.Charset = obj.GetCharset();
				e._SectionId = sectionId;
				e._Text = text;
				
				try {
					OnSpecialSection(this, e);
				} catch (Exception ex) {
					MailException error = new MailException(ex, -1, "An unhandled error occurred in the SpecialSection event handler: " + ex.Message);
					ReportEventError(error);
					obj.ReportError(error);
				}
			}
		}

		/// <include file='IPWorks_doc.xml' path='docs/Xml/events[@name="StartElement"]/*'/>
		public delegate void OnStartElementHandler(object sender, XmlStartElementEventArgs e);
		/// <summary>Fired when a begin-element tag is encountered in the document.</summary>
		[Description("Fired when a begin-element tag is encountered in the document.")]
		public event OnStartElementHandler OnStartElement;
		/// <summary>Fired when a begin-element tag is encountered in the document.</summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireStartElement(string nameSpace, string element, string QName, bool isEmpty) {
			// Carries the same four values as FireEndElement, so handlers can pair start and end
			// events by QName.
			if (OnStartElement != null) {
				XmlStartElementEventArgs e = new XmlStartElementEventArgs();
				e.Charset = obj.GetCharset();
				e._Namespace = nameSpace;
				e._Element = element;
				e._QName = QName;
				e._IsEmpty = isEmpty;
				
				try {
					OnStartElement(this, e);
				} catch (Exception ex) {
					MailException error = new MailException(ex, -1, "An unhandled error occurred in the StartElement event handler: " + ex.Message);
					ReportEventError(error);
					obj.ReportError(error);
				}
			}
		}

		/// <include file='IPWorks_doc.xml' path='docs/Xml/events[@name="StartPrefixMapping"]/*'/>
		public delegate void OnStartPrefixMappingHandler(object sender, XmlStartPrefixMappingEventArgs e);
		/// <summary>Fired when entering the scope of a namespace declaration.</summary>
		[Description("Fired when entering the scope of a namespace declaration.")]
		public event OnStartPrefixMappingHandler OnStartPrefixMapping;
		/// <summary>Fired when entering the scope of a namespace declaration.</summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireStartPrefixMapping(string prefix, string URI) {
			// Both the prefix and its URI are passed; FireEndPrefixMapping later carries only the
			// prefix.
			if (OnStartPrefixMapping != null) {
				XmlStartPrefixMappingEventArgs e = new XmlStartPrefixMappingEventArgs();
				e.Charset = obj.GetCharset();
				e._Prefix = prefix;
				e._URI = URI;
				
				try {
					OnStartPrefixMapping(this, e);
				} catch (Exception ex) {
					MailException error = new MailException(ex, -1, "An unhandled error occurred in the StartPrefixMapping event handler: " + ex.Message);
					ReportEventError(error);
					obj.ReportError(error);
				}
			}
		}

		/// <include file='IPWorks_doc.xml' path='docs/Xml/events[@name="XML"]/*'/>
		public delegate void OnXMLHandler(object sender, XmlXMLEventArgs e);
		/// <summary>Fires as XML is written.</summary>
		[Description("Fires as XML is written.")]
		public event OnXMLHandler OnXML;
		/// <summary>Fires as XML is written.</summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireXML(string text) {
			// Raised with each piece of XML text handed to it, before any handler exception is
			// reported.
			if (OnXML != null) {
				XmlXMLEventArgs e = new XmlXMLEventArgs();
				e.Charset = obj.GetCharset();
				e._Text = text;
				
				try {
					OnXML(this, e);
				} catch (Exception ex) {
					MailException error = new MailException(ex, -1, "An unhandled error occurred in the XML event handler: " + ex.Message);
					ReportEventError(error);
					obj.ReportError(error);
				}
			}
		}

		/// <summary>Report an error that occured in an event in addition to the regular error event.</summary>
		/// <remarks>
		/// This method is used to report an error that occurred in an internal IPWorks event that cannot
		/// be reported directly to the application in any other way.
		/// </remarks>
		/// <param name="ce"></param>
		private void ReportEventError(MailException ce) {
			// Builds args from the MailException's code and description only, without the Charset
			// field the Fire methods set. Nothing happens when no OnError handler is attached.
			if (OnError!=null) {
				XmlErrorEventArgs e = new XmlErrorEventArgs();
				e._ErrorCode = ce.ErrorCode();
				e._Description = ce.GetDescription();
				// Called outside any try block, so an exception from the OnError handler
				// propagates into the catch block of the Fire method that called this.
				OnError(this, e);
			}
		}
		
		// --- Async method completion events ---

		/// <include file='IPWorks_doc.xml' path='docs/Xml/events[@name="EndElementCompleted"]/*'/>
		public delegate void OnEndElementCompletedHandler(object sender, XmlAsyncCompletedEventArgs e);
		/// <summary>
		/// Raised on the task's worker thread from the finally block of EndElementAsync, after
		/// asyncMethodName has been cleared. Every Completed event below follows the same pattern
		/// for its method.
		/// </summary>
		public event OnEndElementCompletedHandler EndElementCompleted;

		/// <include file='IPWorks_doc.xml' path='docs/Xml/events[@name="FlushCompleted"]/*'/>
		public delegate void OnFlushCompletedHandler(object sender, XmlAsyncCompletedEventArgs e);
		public event OnFlushCompletedHandler FlushCompleted;

		/// <include file='IPWorks_doc.xml' path='docs/Xml/events[@name="GetAttrCompleted"]/*'/>
		public delegate void OnGetAttrCompletedHandler(object sender, XmlAsyncCompletedEventArgs e);
		/// <summary>
		/// The args carry only error information; the attribute value itself comes back through the
		/// Task&lt;string&gt; returned by GetAttrAsync.
		/// </summary>
		public event OnGetAttrCompletedHandler GetAttrCompleted;

		/// <include file='IPWorks_doc.xml' path='docs/Xml/events[@name="HasXPathCompleted"]/*'/>
		public delegate void OnHasXPathCompletedHandler(object sender, XmlAsyncCompletedEventArgs e);
		/// <summary>
		/// As with GetAttrCompleted, the boolean answer comes back through the returned Task, not
		/// through these args.
		/// </summary>
		public event OnHasXPathCompletedHandler HasXPathCompleted;

		/// <include file='IPWorks_doc.xml' path='docs/Xml/events[@name="LoadDOMCompleted"]/*'/>
		public delegate void OnLoadDOMCompletedHandler(object sender, XmlAsyncCompletedEventArgs e);
		public event OnLoadDOMCompletedHandler LoadDOMCompleted;

		/// <include file='IPWorks_doc.xml' path='docs/Xml/events[@name="LoadSchemaCompleted"]/*'/>
		public delegate void OnLoadSchemaCompletedHandler(object sender, XmlAsyncCompletedEventArgs e);
		public event OnLoadSchemaCompletedHandler LoadSchemaCompleted;

		/// <include file='IPWorks_doc.xml' path='docs/Xml/events[@name="ParseCompleted"]/*'/>
		public delegate void OnParseCompletedHandler(object sender, XmlAsyncCompletedEventArgs e);
		/// <summary>
		/// Raised once the parse call on the worker thread has finished, whether it succeeded or
		/// not.
		/// </summary>
		public event OnParseCompletedHandler ParseCompleted;

		/// <include file='IPWorks_doc.xml' path='docs/Xml/events[@name="PutAttrCompleted"]/*'/>
		public delegate void OnPutAttrCompletedHandler(object sender, XmlAsyncCompletedEventArgs e);
		public event OnPutAttrCompletedHandler PutAttrCompleted;

		/// <include file='IPWorks_doc.xml' path='docs/Xml/events[@name="PutCDataCompleted"]/*'/>
		public delegate void OnPutCDataCompletedHandler(object sender, XmlAsyncCompletedEventArgs e);
		public event OnPutCDataCompletedHandler PutCDataCompleted;

		/// <include file='IPWorks_doc.xml' path='docs/Xml/events[@name="PutCommentCompleted"]/*'/>
		public delegate void OnPutCommentCompletedHandler(object sender, XmlAsyncCompletedEventArgs e);
		public event OnPutCommentCompletedHandler PutCommentCompleted;

		/// <include file='IPWorks_doc.xml' path='docs/Xml/events[@name="PutElementCompleted"]/*'/>
		public delegate void OnPutElementCompletedHandler(object sender, XmlAsyncCompletedEventArgs e);
		public event OnPutElementCompletedHandler PutElementCompleted;

		/// <include file='IPWorks_doc.xml' path='docs/Xml/events[@name="PutRawCompleted"]/*'/>
		public delegate void OnPutRawCompletedHandler(object sender, XmlAsyncCompletedEventArgs e);
		public event OnPutRawCompletedHandler PutRawCompleted;

		/// <include file='IPWorks_doc.xml' path='docs/Xml/events[@name="PutStringCompleted"]/*'/>
		public delegate void OnPutStringCompletedHandler(object sender, XmlAsyncCompletedEventArgs e);
		public event OnPutStringCompletedHandler PutStringCompleted;

		/// <include file='IPWorks_doc.xml' path='docs/Xml/events[@name="RemoveAttrCompleted"]/*'/>
		public delegate void OnRemoveAttrCompletedHandler(object sender, XmlAsyncCompletedEventArgs e);
		public event OnRemoveAttrCompletedHandler RemoveAttrCompleted;

		/// <include file='IPWorks_doc.xml' path='docs/Xml/events[@name="RemoveChildrenCompleted"]/*'/>
		public delegate void OnRemoveChildrenCompletedHandler(object sender, XmlAsyncCompletedEventArgs e);
		public event OnRemoveChildrenCompletedHandler RemoveChildrenCompleted;

		/// <include file='IPWorks_doc.xml' path='docs/Xml/events[@name="RemoveElementCompleted"]/*'/>
		public delegate void OnRemoveElementCompletedHandler(object sender, XmlAsyncCompletedEventArgs e);
		public event OnRemoveElementCompletedHandler RemoveElementCompleted;

		/// <include file='IPWorks_doc.xml' path='docs/Xml/events[@name="SaveCompleted"]/*'/>
		public delegate void OnSaveCompletedHandler(object sender, XmlAsyncCompletedEventArgs e);
		public event OnSaveCompletedHandler SaveCompleted;

		/// <include file='IPWorks_doc.xml' path='docs/Xml/events[@name="SaveDOMCompleted"]/*'/>
		public delegate void OnSaveDOMCompletedHandler(object sender, XmlAsyncCompletedEventArgs e);
		public event OnSaveDOMCompletedHandler SaveDOMCompleted;

		/// <include file='IPWorks_doc.xml' path='docs/Xml/events[@name="SetInputStreamCompleted"]/*'/>
		public delegate void OnSetInputStreamCompletedHandler(object sender, XmlAsyncCompletedEventArgs e);
		public event OnSetInputStreamCompletedHandler SetInputStreamCompleted;

		/// <include file='IPWorks_doc.xml' path='docs/Xml/events[@name="SetOutputStreamCompleted"]/*'/>
		public delegate void OnSetOutputStreamCompletedHandler(object sender, XmlAsyncCompletedEventArgs e);
		public event OnSetOutputStreamCompletedHandler SetOutputStreamCompleted;

		/// <include file='IPWorks_doc.xml' path='docs/Xml/events[@name="StartElementCompleted"]/*'/>
		public delegate void OnStartElementCompletedHandler(object sender, XmlAsyncCompletedEventArgs e);
		public event OnStartElementCompletedHandler StartElementCompleted;

		/// <include file='IPWorks_doc.xml' path='docs/Xml/events[@name="TryXPathCompleted"]/*'/>
		public delegate void OnTryXPathCompletedHandler(object sender, XmlAsyncCompletedEventArgs e);
		public event OnTryXPathCompletedHandler TryXPathCompleted;
		
		/// <include file='IPWorks_doc.xml' path='docs/Xml/props[@name="SyncRoot"]/*'/>
		[Description("Gets or sets an object that can be used to synchronize access to this component.")]
		public object SyncRoot {
			// Reads and writes go straight to obj, without the
			// MailException-to-IPWorksXmlException translation used by the other properties.
			get { return obj.GetSyncRoot(); }
			set { obj.SetSyncRoot(value); }
		}

		/// <include file='IPWorks_doc.xml' path='docs/Xml/props[@name="BuildDOM"]/*'/>
		[DefaultValue(true)]
		[Category("XML")]
		[Description("When True, an internal object model of the XML document is created.")]
		public bool BuildDOM {
			get {
				// Reads through obj.HasErrors and writes through obj.SetFlushPending; the
				// constructor seeds the setter with true, matching DefaultValue(true).
				try { return obj.HasErrors(); } 
				catch (MailException ex) { throw new IPWorksXmlException(ex); }
			}
			set {
				try { obj.SetFlushPending(value); } 
				catch (MailException ex) { throw new IPWorksXmlException(ex); }
			}
		}

		/// <include file='IPWorks_doc.xml' path='docs/Xml/props[@name="InputData"]/*'/>
		[DefaultValue("")]
		[Category("XML")]
		[Description("The XML data to parse.")]
		public string InputData {
			get {
				// Like every property below, this forwards to a single obj call and rethrows any
				// MailException as IPWorksXmlException; other exception types pass through
				// unchanged.
				try { return obj.GetInputText(); } 
				catch (MailException ex) { throw new IPWorksXmlException(ex); }
			}
			set {
				try { obj.SetInputText(value); } 
				catch (MailException ex) { throw new IPWorksXmlException(ex); }
			}
		}

		/// <include file='IPWorks_doc.xml' path='docs/Xml/props[@name="InputFile"]/*'/>
		[DefaultValue("")]
		[Category("XML")]
		[Description("The file to process.")]
		public string InputFile {
			get {
				// Paired with obj.SetInputFileName, which the constructor seeds with "".
				try { return obj.GetInputFileName(); } 
				catch (MailException ex) { throw new IPWorksXmlException(ex); }
			}
			set {
				try { obj.SetInputFileName(value); } 
				catch (MailException ex) { throw new IPWorksXmlException(ex); }
			}
		}

		/// <include file='IPWorks_doc.xml' path='docs/Xml/props[@name="Namespaces"]/*'/>
		[Category("XML")]
		[Description("Collection of namespaces in the current namespace stack.")]
		public XMLNamespaceList Namespaces {
			get {
				// A new XMLNamespaceList is built around obj.GetSizeList() on each read, so two
				// reads return distinct wrapper objects.
				try { return new XMLNamespaceList(obj.GetSizeList(), false); } 
				catch (MailException ex) { throw new IPWorksXmlException(ex); }
			}
		}

		/// <include file='IPWorks_doc.xml' path='docs/Xml/props[@name="OutputData"]/*'/>
		[DefaultValue("")]
		[Category("XML")]
		[Description("The output XML after processing.")]
		public string OutputData {
			get {
				// Reads obj.GetEncodedText but writes through obj.SetOutputBuffer, which the
				// constructor seeds with "".
				try { return obj.GetEncodedText(); } 
				catch (MailException ex) { throw new IPWorksXmlException(ex); }
			}
			set {
				try { obj.SetOutputBuffer(value); } 
				catch (MailException ex) { throw new IPWorksXmlException(ex); }
			}
		}

		/// <include file='IPWorks_doc.xml' path='docs/Xml/props[@name="OutputFile"]/*'/>
		[DefaultValue("")]
		[Category("XML")]
		[Description("The path to a local file where the output will be written.")]
		public string OutputFile {
			get {
				// Paired with obj.SetOutputFileName, which the constructor seeds with "".
				try { return obj.GetOutputFileName(); } 
				catch (MailException ex) { throw new IPWorksXmlException(ex); }
			}
			set {
				try { obj.SetOutputFileName(value); } 
				catch (MailException ex) { throw new IPWorksXmlException(ex); }
			}
		}

		/// <include file='IPWorks_doc.xml' path='docs/Xml/props[@name="Overwrite"]/*'/>
		[DefaultValue(false)]
		[Category("XML")]
		[Description("Indicates whether or not the component should overwrite files.")]
		public bool Overwrite {
			get {
				// Paired with obj.SetOverwrite, which the constructor seeds with false.
				try { return obj.GetOverwrite(); } 
				catch (MailException ex) { throw new IPWorksXmlException(ex); }
			}
			set {
				try { obj.SetOverwrite(value); } 
				catch (MailException ex) { throw new IPWorksXmlException(ex); }
			}
		}

		/// <include file='IPWorks_doc.xml' path='docs/Xml/props[@name="Validate"]/*'/>
		[DefaultValue(true)]
		[Category("XML")]
		[Description("When True, the parser checks that the document consists of well-formed XML.")]
		public bool Validate {
			get {
				// Reads obj.HasContent and writes obj.SetIndentState; the constructor seeds the
				// setter with true, matching DefaultValue(true).
				try { return obj.HasContent(); } 
				catch (MailException ex) { throw new IPWorksXmlException(ex); }
			}
			set {
				try { obj.SetIndentState(value); } 
				catch (MailException ex) { throw new IPWorksXmlException(ex); }
			}
		}

		/// <include file='IPWorks_doc.xml' path='docs/Xml/props[@name="XAttributes"]/*'/>
		[Category("XML")]
		[Description("A collection of attributes of the current element.")]
		public XMLAttributeList XAttributes {
			get {
				// A new XMLAttributeList is built around obj.GetStructure() on each read.
				try { return new XMLAttributeList(obj.GetStructure(), false); } 
				catch (MailException ex) { throw new IPWorksXmlException(ex); }
			}
		}

		/// <include file='IPWorks_doc.xml' path='docs/Xml/props[@name="XChildren"]/*'/>
		[Category("XML")]
		[Description("Collection of child elements of the currently selected XML element.")]
		public XMLElementList XChildren {
			get {
				// A new XMLElementList is built around obj.GetNamespaces() on each read.
				try { return new XMLElementList(obj.GetNamespaces(), false); } 
				catch (MailException ex) { throw new IPWorksXmlException(ex); }
			}
		}

		/// <include file='IPWorks_doc.xml' path='docs/Xml/props[@name="XComments"]/*'/>
		[Category("XML")]
		[Description("A collection of comments of the current element.")]
		public CommentList XComments {
			get {
				// A new CommentList is built around obj.CreateNamespaceList() on each read.
				try { return new CommentList(obj.CreateNamespaceList(), false); }
				catch (MailException ex) { throw new IPWorksXmlException(ex); }
			}
		}

		/// <include file='IPWorks_doc.xml' path='docs/Xml/props[@name="XElement"]/*'/>
		[DefaultValue("")]
		[Category("XPath")]
		[Description("The name of the current element.")]
		public string XElement {
			get {
				// Get returns obj.GetNameString. Set passes the value to obj.ValidateVersion,
				// which the constructor calls with "" as the initial value.
				try { return obj.GetNameString(); } 
				catch (MailException ex) { throw new IPWorksXmlException(ex); }
			}
			set {
				try { obj.ValidateVersion(value); } 
				catch (MailException ex) { throw new IPWorksXmlException(ex); }
			}
		}

		/// <include file='IPWorks_doc.xml' path='docs/Xml/props[@name="XMLDeclaration"]/*'/>
		[Category("XML")]
		[Description("Specifies details of the XML declaration.")]
		public XMLDeclaration XMLDeclaration {
			get {
				try { 
					// A null settings object from obj maps to a null property value rather than an
					// empty XMLDeclaration.
					WriterSettings retVal = obj.GetWriterSettings(); 
					return retVal != null ? new XMLDeclaration(retVal) : null;
				} 
				catch (MailException ex) { throw new IPWorksXmlException(ex); }
			}
			set {
				// null is passed through as null; otherwise the wrapper is unwrapped back to the
				// WriterSettings that obj stores.
				try { obj.SetWriterSettings(value != null ? value.Unwrap() : null); } 
				catch (MailException ex) { throw new IPWorksXmlException(ex); }
			}
		}

		/// <summary>Serialize XMLDeclaration.</summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeXMLDeclaration() {
			// Follows the ShouldSerialize<Property> naming convention that designer serialization
			// looks up by reflection, so the declaration is persisted only when the getter returns
			// non-null. A MailException raised in the getter surfaces here as IPWorksXmlException.
			return (this.XMLDeclaration!=null);
		}

		/// <include file='IPWorks_doc.xml' path='docs/Xml/props[@name="XNamespace"]/*'/>
		[DefaultValue("")]
		[Category("XPath")]
		[Description("The namespace of the current element.")]
		public string XNamespace {
			get {
				// Get returns obj.GetLastPrefix. Set goes to obj.ValidateDoctypeName, which the
				// constructor seeds with "".
				try { return obj.GetLastPrefix(); } 
				catch (MailException ex) { throw new IPWorksXmlException(ex); }
			}
			set {
				try { obj.ValidateDoctypeName(value); } 
				catch (MailException ex) { throw new IPWorksXmlException(ex); }
			}
		}

		/// <include file='IPWorks_doc.xml' path='docs/Xml/props[@name="XParent"]/*'/>
		[DefaultValue("")]
		[Category("XPath")]
		[Description("The parent of the current element.")]
		public string XParent {
			get {
				// Read-only: obj.GetLocalNameValue supplies the value and there is no setter.
				try { return obj.GetLocalNameValue(); } 
				catch (MailException ex) { throw new IPWorksXmlException(ex); }
			}
		}

		/// <include file='IPWorks_doc.xml' path='docs/Xml/props[@name="XPath"]/*'/>
		[DefaultValue("")]
		[Category("XPath")]
		[Description("Provides a way to point to a specific element in the document.")]
		public string XPath {
			get {
				// Get returns obj.GetPrefix. Set goes to obj.SetValue, which the constructor seeds
				// with "".
				try { return obj.GetPrefix(); } 
				catch (MailException ex) { throw new IPWorksXmlException(ex); }
			}
			set {
				try { obj.SetValue(value); } 
				catch (MailException ex) { throw new IPWorksXmlException(ex); }
			}
		}

		/// <include file='IPWorks_doc.xml' path='docs/Xml/props[@name="XPrefix"]/*'/>
		[DefaultValue("")]
		[Category("XPath")]
		[Description("The prefix of the current element.")]
		public string XPrefix {
			get {
				// Get returns obj.GetNodeName. Set goes to obj.ValidatePublicId, which the
				// constructor seeds with "".
				try { return obj.GetNodeName(); } 
				catch (MailException ex) { throw new IPWorksXmlException(ex); }
			}
			set {
				try { obj.ValidatePublicId(value); } 
				catch (MailException ex) { throw new IPWorksXmlException(ex); }
			}
		}

		/// <include file='IPWorks_doc.xml' path='docs/Xml/props[@name="XSubTree"]/*'/>
		[DefaultValue("")]
		[Category("XPath")]
		[Description("A snapshot of the current element in the document.")]
		public string XSubTree {
			get {
				// Read-only: obj.GetValue supplies the text and there is no setter.
				try { return obj.GetValue(); } 
				catch (MailException ex) { throw new IPWorksXmlException(ex); }
			}
		}

		/// <include file='IPWorks_doc.xml' path='docs/Xml/props[@name="XText"]/*'/>
		[DefaultValue("")]
		[Category("XPath")]
		[Description("The text of the current element.")]
		public string XText {
			get {
				// Get returns obj.GetNamespaceUri. Set goes to obj.ValidateEncodingName, which the
				// constructor seeds with "".
				try { return obj.GetNamespaceUri(); } 
				catch (MailException ex) { throw new IPWorksXmlException(ex); }
			}
			set {
				try { obj.ValidateEncodingName(value); } 
				catch (MailException ex) { throw new IPWorksXmlException(ex); }
			}
		}

		/// <include file='IPWorks_doc.xml' path='docs/Xml/methods[@name="Config(System.String)"]/*'/>
		public string Config(string configurationString) {
			// Four keys are answered locally, before the license check runs and without reaching
			// obj. The comparisons are exact and case-sensitive, so "nodeid" falls through to
			// obj.Config.
			if (configurationString == "NodeID") {
				return NodeIdentity.GetNodeId();
			}
			if (configurationString == "BuildInfo") {
				// Build and major version are fixed strings that agree with the build number in
				// the About text.
				return "20.0.8131";
			}
			if (configurationString == "MajorVersion") {
				return "20";
			}
			if (configurationString == "LicenseInfo") {
				// Uses the rtk field directly rather than the RuntimeLicense getter, so no lookup
				// for a missing key happens here.
				return LicenseManager.GetLicenseInfo(82, typeof(Xml), this.rtk, "");
			}
			// Any other key needs the one-time license check before it reaches obj.
			if(!this.rtk_pass) {
				this.DoLicenseCheck();
				this.rtk_pass = true;
			}
			// obj.Config receives the whole string unchanged, and its MailException is rethrown as
			// IPWorksXmlException.
			try { return obj.Config(configurationString); } 
			catch (MailException ex) { throw new IPWorksXmlException(ex); }
		}
		
		/// <include file='IPWorks_doc.xml' path='docs/Xml/methods[@name="EndElement"]/*'/>
		public void EndElement() {
			// Same lazy gate as every method. DoLicenseCheck runs on the first call, and rtk_pass
			// is set here as well, even though DoLicenseCheck sets it itself when it catches a
			// LicenseException.
			if(!this.rtk_pass) {
				this.DoLicenseCheck();
				this.rtk_pass = true;
			}
			// MailException becomes IPWorksXmlException; any other exception type propagates
			// unchanged.
			try { obj.WriteEndTag(); }
			catch (MailException ex) { throw new IPWorksXmlException(ex); }
		}
		
		/// <include file='IPWorks_doc.xml' path='docs/Xml/methods[@name="EndElementAsync"]/*'/>
		public Task EndElementAsync() {
			// Async counterpart of EndElement. The license gate and the single-slot guard run on
			// the caller's thread, and obj.WriteEndTag runs on a thread-pool thread. The outcome
			// is reported through EndElementCompleted rather than by faulting the task.
			if(!this.rtk_pass) {
				this.DoLicenseCheck();
				this.rtk_pass = true;
			}
			// The slot is shared: while any async call is pending, a second async call of any kind
			// throws InvalidOperationException naming the pending one. Sync methods and properties
			// do not consult it.
			if(this.asyncMethodName.Length > 0)
				throw new InvalidOperationException("The previous call to '" + this.asyncMethodName + "' has not yet completed.");
			// Claimed before Task.Run, so the slot is already held when this method returns the
			// task.
			this.asyncMethodName = "EndElementAsync";
			// A MailException is caught and carried into the completion args, so the task
			// completes normally even on failure. Other exception types still fault the task,
			// after the finally block has cleared the slot and raised the event.
			return Task.Run(() => {
				MailException err = null;
				try {
					obj.WriteEndTag();
				} catch (MailException ce) { err = ce; } finally {
					// Cleared before the completion event is raised, so a Completed handler may
					// start the next async call without hitting the guard.
					this.asyncMethodName = "";
					if (EndElementCompleted != null) {
						XmlAsyncCompletedEventArgs e = new XmlAsyncCompletedEventArgs();
						// When no error occurred, the args keep their default code and
						// description.
						if (err!=null) {
							e._ErrorCode = err.ErrorCode();
							e._Description = err.GetDescription();
						}
						// Raised on the worker thread, not on the thread that started the call.
						EndElementCompleted(this, e);
					}
				}
			});
		}
		
		/// <include file='IPWorks_doc.xml' path='docs/Xml/methods[@name="Flush"]/*'/>
		public void Flush() {
			if(!this.rtk_pass) {
				this.DoLicenseCheck();
				this.rtk_pass = true;
			}
			// Delegates to obj.FlushBuffer.
			try { obj.FlushBuffer(); }
			catch (MailException ex) { throw new IPWorksXmlException(ex); }
		}
		
		/// <include file='IPWorks_doc.xml' path='docs/Xml/methods[@name="FlushAsync"]/*'/>
		public Task FlushAsync() {
			if(!this.rtk_pass) {
				this.DoLicenseCheck();
				this.rtk_pass = true;
			}
			// Same shared guard and completion reporting as EndElementAsync, with FlushCompleted
			// as the event.
			if(this.asyncMethodName.Length > 0)
				throw new InvalidOperationException("The previous call to '" + this.asyncMethodName + "' has not yet completed.");
			this.asyncMethodName = "FlushAsync";
			return Task.Run(() => {
				MailException err = null;
				try {
					obj.FlushBuffer();
				} catch (MailException ce) { err = ce; } finally {
					this.asyncMethodName = "";
					if (FlushCompleted != null) {
						XmlAsyncCompletedEventArgs e = new XmlAsyncCompletedEventArgs();
						if (err!=null) {
							e._ErrorCode = err.ErrorCode();
							e._Description = err.GetDescription();
						}
						FlushCompleted(this, e);
					}
				}
			});
		}
		
		/// <include file='IPWorks_doc.xml' path='docs/Xml/methods[@name="GetAttr(System.String)"]/*'/>
		public string GetAttr(string attrName) {
			if(!this.rtk_pass) {
				this.DoLicenseCheck();
				this.rtk_pass = true;
			}
			// Delegates to obj.ResolveNamespace with the attribute name and returns its string.
			try { return obj.ResolveNamespace(attrName); }
			catch (MailException ex) { throw new IPWorksXmlException(ex); }
		}
		
		/// <include file='IPWorks_doc.xml' path='docs/Xml/methods[@name="GetAttrAsync(System.String)"]/*'/>
		public Task<string> GetAttrAsync(string attrName) {
			if(!this.rtk_pass) {
				this.DoLicenseCheck();
				this.rtk_pass = true;
			}
			if(this.asyncMethodName.Length > 0)
				throw new InvalidOperationException("The previous call to '" + this.asyncMethodName + "' has not yet completed.");
			this.asyncMethodName = "GetAttrAsync";
			return Task.Run(() => {
				MailException err = null;
				// Stays null when obj throws MailException. A failed lookup then completes the
				// task with null, and the reason is only available through GetAttrCompleted.
				string retVal = null;
				try {
					retVal = obj.ResolveNamespace(attrName);
				} catch (MailException ce) { err = ce; } finally {
					this.asyncMethodName = "";
					if (GetAttrCompleted != null) {
						XmlAsyncCompletedEventArgs e = new XmlAsyncCompletedEventArgs();
						if (err!=null) {
							e._ErrorCode = err.ErrorCode();
							e._Description = err.GetDescription();
						}
						GetAttrCompleted(this, e);
					}
				}
				// Returned after the finally block, so the completion event has already fired when
				// the task's result becomes available.
				return retVal;
			});
		}
		
		/// <include file='IPWorks_doc.xml' path='docs/Xml/methods[@name="HasXPath(System.String)"]/*'/>
		public bool HasXPath(string XPath) {
			if(!this.rtk_pass) {
				this.DoLicenseCheck();
				this.rtk_pass = true;
			}
			// Delegates to obj.HasAttribute with the path and returns its answer.
			try { return obj.HasAttribute(XPath); }
			catch (MailException ex) { throw new IPWorksXmlException(ex); }
		}
		
		/// <include file='IPWorks_doc.xml' path='docs/Xml/methods[@name="HasXPathAsync(System.String)"]/*'/>
		public Task<bool> HasXPathAsync(string XPath) {
			if(!this.rtk_pass) {
				this.DoLicenseCheck();
				this.rtk_pass = true;
			}
			if(this.asyncMethodName.Length > 0)
				throw new InvalidOperationException("The previous call to '" + this.asyncMethodName + "' has not yet completed.");
			this.asyncMethodName = "HasXPathAsync";
			return Task.Run(() => {
				MailException err = null;
				// Stays false on MailException, so a failed test looks like a negative answer
				// unless HasXPathCompleted is handled.
				bool retVal = false;
				try {
					retVal = obj.HasAttribute(XPath);
				} catch (MailException ce) { err = ce; } finally {
					this.asyncMethodName = "";
					if (HasXPathCompleted != null) {
						XmlAsyncCompletedEventArgs e = new XmlAsyncCompletedEventArgs();
						if (err!=null) {
							e._ErrorCode = err.ErrorCode();
							e._Description = err.GetDescription();
						}
						HasXPathCompleted(this, e);
					}
				}
				return retVal;
			});
		}
		
		/// <include file='IPWorks_doc.xml' path='docs/Xml/methods[@name="LoadDOM(System.String)"]/*'/>
		public void LoadDOM(string fileName) {
			if(!this.rtk_pass) {
				this.DoLicenseCheck();
				this.rtk_pass = true;
			}
			// Delegates to obj.WriteInternalSubset with the file name.
			try { obj.WriteInternalSubset(fileName); }
			catch (MailException ex) { throw new IPWorksXmlException(ex); }
		}
		
		/// <include file='IPWorks_doc.xml' path='docs/Xml/methods[@name="LoadDOMAsync(System.String)"]/*'/>
		public Task LoadDOMAsync(string fileName) {
			if(!this.rtk_pass) {
				this.DoLicenseCheck();
				this.rtk_pass = true;
			}
			// Same shared guard as every async method, with LoadDOMCompleted as the event.
			if(this.asyncMethodName.Length > 0)
				throw new InvalidOperationException("The previous call to '" + this.asyncMethodName + "' has not yet completed.");
			this.asyncMethodName = "LoadDOMAsync";
			return Task.Run(() => {
				MailException err = null;
				try {
					obj.WriteInternalSubset(fileName);
				} catch (MailException ce) { err = ce; } finally {
					this.asyncMethodName = "";
					if (LoadDOMCompleted != null) {
						XmlAsyncCompletedEventArgs e = new XmlAsyncCompletedEventArgs();
						if (err!=null) {
							e._ErrorCode = err.ErrorCode();
							e._Description = err.GetDescription();
						}
						LoadDOMCompleted(this, e);
					}
				}
			});
		}
		
		/// <include file='IPWorks_doc.xml' path='docs/Xml/methods[@name="LoadSchema(System.String)"]/*'/>
		public void LoadSchema(string schema) {
			if(!this.rtk_pass) {
				this.DoLicenseCheck();
				this.rtk_pass = true;
			}
			// Delegates to obj.WriteNotation with the schema argument.
			try { obj.WriteNotation(schema); }
			catch (MailException ex) { throw new IPWorksXmlException(ex); }
		}
		
		/// <include file='IPWorks_doc.xml' path='docs/Xml/methods[@name="LoadSchemaAsync(System.String)"]/*'/>
		public Task LoadSchemaAsync(string schema) {
			if(!this.rtk_pass) {
				this.DoLicenseCheck();
				this.rtk_pass = true;
			}
			// Same shared guard as every async method, with LoadSchemaCompleted as the event.
			if(this.asyncMethodName.Length > 0)
				throw new InvalidOperationException("The previous call to '" + this.asyncMethodName + "' has not yet completed.");
			this.asyncMethodName = "LoadSchemaAsync";
			return Task.Run(() => {
				MailException err = null;
				try {
					obj.WriteNotation(schema);
				} catch (MailException ce) { err = ce; } finally {
					this.asyncMethodName = "";
					if (LoadSchemaCompleted != null) {
						XmlAsyncCompletedEventArgs e = new XmlAsyncCompletedEventArgs();
						if (err!=null) {
							e._ErrorCode = err.ErrorCode();
							e._Description = err.GetDescription();
						}
						LoadSchemaCompleted(this, e);
					}
				}
			});
		}
		
		/// <include file='IPWorks_doc.xml' path='docs/Xml/methods[@name="Parse"]/*'/>
		public void Parse() {
			if(!this.rtk_pass) {
				this.DoLicenseCheck();
				this.rtk_pass = true;
			}
			// Delegates to obj.ReadInput; Fire methods invoked during the call run on whatever
			// thread calls them.
			try { obj.ReadInput(); }
			catch (MailException ex) { throw new IPWorksXmlException(ex); }
		}
		
		/// <include file='IPWorks_doc.xml' path='docs/Xml/methods[@name="ParseAsync"]/*'/>
		public Task ParseAsync() {
			if(!this.rtk_pass) {
				this.DoLicenseCheck();
				this.rtk_pass = true;
			}
			// While a ParseAsync task runs, properties and sync methods stay callable, because
			// only the async methods test asyncMethodName.
			if(this.asyncMethodName.Length > 0)
				throw new InvalidOperationException("The previous call to '" + this.asyncMethodName + "' has not yet completed.");
			this.asyncMethodName = "ParseAsync";
			return Task.Run(() => {
				MailException err = null;
				try {
					obj.ReadInput();
				} catch (MailException ce) { err = ce; } finally {
					this.asyncMethodName = "";
					if (ParseCompleted != null) {
						XmlAsyncCompletedEventArgs e = new XmlAsyncCompletedEventArgs();
						if (err!=null) {
							e._ErrorCode = err.ErrorCode();
							e._Description = err.GetDescription();
						}
						ParseCompleted(this, e);
					}
				}
			});
		}
		
		/// <include file='IPWorks_doc.xml' path='docs/Xml/methods[@name="PutAttr(System.String,System.String,System.String)"]/*'/>
		public void PutAttr(string name, string namespaceURI, string value) {
			if(!this.rtk_pass) {
				this.DoLicenseCheck();
				this.rtk_pass = true;
			}
			// Name, namespace URI and value are passed to obj.WriteAttributeText in that order.
			try { obj.WriteAttributeText(name, namespaceURI, value); }
			catch (MailException ex) { throw new IPWorksXmlException(ex); }
		}
		
		/// <include file='IPWorks_doc.xml' path='docs/Xml/methods[@name="PutAttrAsync(System.String,System.String,System.String)"]/*'/>
		public Task PutAttrAsync(string name, string namespaceURI, string value) {
			if(!this.rtk_pass) {
				this.DoLicenseCheck();
				this.rtk_pass = true;
			}
			// Same shared guard as every async method, with PutAttrCompleted as the event.
			if(this.asyncMethodName.Length > 0)
				throw new InvalidOperationException("The previous call to '" + this.asyncMethodName + "' has not yet completed.");
			this.asyncMethodName = "PutAttrAsync";
			return Task.Run(() => {
				MailException err = null;
				try {
					obj.WriteAttributeText(name, namespaceURI, value);
				} catch (MailException ce) { err = ce; } finally {
					this.asyncMethodName = "";
					if (PutAttrCompleted != null) {
						XmlAsyncCompletedEventArgs e = new XmlAsyncCompletedEventArgs();
						if (err!=null) {
							e._ErrorCode = err.ErrorCode();
							e._Description = err.GetDescription();
						}
						PutAttrCompleted(this, e);
					}
				}
			});
		}
		
		/// <include file='IPWorks_doc.xml' path='docs/Xml/methods[@name="PutCData(System.String)"]/*'/>
		public void PutCData(string text) {
			if(!this.rtk_pass) {
				this.DoLicenseCheck();
				this.rtk_pass = true;
			}
			// Delegates to obj.WriteSimpleText with the text.
			try { obj.WriteSimpleText(text); }
			catch (MailException ex) { throw new IPWorksXmlException(ex); }
		}
		
		/// <include file='IPWorks_doc.xml' path='docs/Xml/methods[@name="PutCDataAsync(System.String)"]/*'/>
		public Task PutCDataAsync(string text) {
			if(!this.rtk_pass) {
				this.DoLicenseCheck();
				this.rtk_pass = true;
			}
			// Same shared guard as every async method, with PutCDataCompleted as the event.
			if(this.asyncMethodName.Length > 0)
				throw new InvalidOperationException("The previous call to '" + this.asyncMethodName + "' has not yet completed.");
			this.asyncMethodName = "PutCDataAsync";
			return Task.Run(() => {
				MailException err = null;
				try {
					obj.WriteSimpleText(text);
				} catch (MailException ce) { err = ce; } finally {
					this.asyncMethodName = "";
					if (PutCDataCompleted != null) {
						XmlAsyncCompletedEventArgs e = new XmlAsyncCompletedEventArgs();
						if (err!=null) {
							e._ErrorCode = err.ErrorCode();
							e._Description = err.GetDescription();
						}
						PutCDataCompleted(this, e);
					}
				}
			});
		}
		
		/// <include file='IPWorks_doc.xml' path='docs/Xml/methods[@name="PutComment(System.String)"]/*'/>
		public void PutComment(string text) {
			if(!this.rtk_pass) {
				this.DoLicenseCheck();
				this.rtk_pass = true;
			}
			// Delegates to obj.WriteRawString with the text.
			try { obj.WriteRawString(text); }
			catch (MailException ex) { throw new IPWorksXmlException(ex); }
		}
		
		/// <include file='IPWorks_doc.xml' path='docs/Xml/methods[@name="PutCommentAsync(System.String)"]/*'/>
		public Task PutCommentAsync(string text) {
			if(!this.rtk_pass) {
				this.DoLicenseCheck();
				this.rtk_pass = true;
			}
			// Same shared guard as every async method, with PutCommentCompleted as the event.
			if(this.asyncMethodName.Length > 0)
				throw new InvalidOperationException("The previous call to '" + this.asyncMethodName + "' has not yet completed.");
			this.asyncMethodName = "PutCommentAsync";
			return Task.Run(() => {
				MailException err = null;
				try {
					obj.WriteRawString(text);
				} catch (MailException ce) { err = ce; } finally {
					this.asyncMethodName = "";
					if (PutCommentCompleted != null) {
						XmlAsyncCompletedEventArgs e = new XmlAsyncCompletedEventArgs();
						if (err!=null) {
							e._ErrorCode = err.ErrorCode();
							e._Description = err.GetDescription();
						}
						PutCommentCompleted(this, e);
					}
				}
			});
		}
		
		/// <include file='IPWorks_doc.xml' path='docs/Xml/methods[@name="PutElement(System.String,System.String,System.String)"]/*'/>
		public void PutElement(string name, string namespaceURI, string value) {
			if(!this.rtk_pass) {
				this.DoLicenseCheck();
				this.rtk_pass = true;
			}
			// Name, namespace URI and value are passed to obj.WriteEntity in that order.
			try { obj.WriteEntity(name, namespaceURI, value); }
			catch (MailException ex) { throw new IPWorksXmlException(ex); }
		}
		
		/// <include file='IPWorks_doc.xml' path='docs/Xml/methods[@name="PutElementAsync(System.String,System.String,System.String)"]/*'/>
		public Task PutElementAsync(string name, string namespaceURI, string value) {
			if(!this.rtk_pass) {
				this.DoLicenseCheck();
				this.rtk_pass = true;
			}
			// Same shared guard as every async method, with PutElementCompleted as the event.
			if(this.asyncMethodName.Length > 0)
				throw new InvalidOperationException("The previous call to '" + this.asyncMethodName + "' has not yet completed.");
			this.asyncMethodName = "PutElementAsync";
			return Task.Run(() => {
				MailException err = null;
				try {
					obj.WriteEntity(name, namespaceURI, value);
				} catch (MailException ce) { err = ce; } finally {
					this.asyncMethodName = "";
					if (PutElementCompleted != null) {
						XmlAsyncCompletedEventArgs e = new XmlAsyncCompletedEventArgs();
						if (err!=null) {
							e._ErrorCode = err.ErrorCode();
							e._Description = err.GetDescription();
						}
						PutElementCompleted(this, e);
					}
				}
			});
		}
		
		/// <include file='IPWorks_doc.xml' path='docs/Xml/methods[@name="PutRaw(System.String)"]/*'/>
		public void PutRaw(string text) {
			if(!this.rtk_pass) {
				this.DoLicenseCheck();
				this.rtk_pass = true;
			}
			// Delegates to obj.WriteCDataSection with the text.
			try { obj.WriteCDataSection(text); }
			catch (MailException ex) { throw new IPWorksXmlException(ex); }
		}
		
		/// <include file='IPWorks_doc.xml' path='docs/Xml/methods[@name="PutRawAsync(System.String)"]/*'/>
		public Task PutRawAsync(string text) {
			if(!this.rtk_pass) {
				this.DoLicenseCheck();
				this.rtk_pass = true;
			}
			// Same shared guard as every async method, with PutRawCompleted as the event.
			if(this.asyncMethodName.Length > 0)
				throw new InvalidOperationException("The previous call to '" + this.asyncMethodName + "' has not yet completed.");
			this.asyncMethodName = "PutRawAsync";
			return Task.Run(() => {
				MailException err = null;
				try {
					obj.WriteCDataSection(text);
				} catch (MailException ce) { err = ce; } finally {
					this.asyncMethodName = "";
					if (PutRawCompleted != null) {
						XmlAsyncCompletedEventArgs e = new XmlAsyncCompletedEventArgs();
						if (err!=null) {
							e._ErrorCode = err.ErrorCode();
							e._Description = err.GetDescription();
						}
						PutRawCompleted(this, e);
					}
				}
			});
		}
		
		/// <include file='IPWorks_doc.xml' path='docs/Xml/methods[@name="PutString(System.String)"]/*'/>
		public void PutString(string text) {
			if(!this.rtk_pass) {
				this.DoLicenseCheck();
				this.rtk_pass = true;
			}
			// Delegates to obj.WriteComment with the text.
			try { obj.WriteComment(text); }
			catch (MailException ex) { throw new IPWorksXmlException(ex); }
		}
		
		/// <include file='IPWorks_doc.xml' path='docs/Xml/methods[@name="PutStringAsync(System.String)"]/*'/>
		public Task PutStringAsync(string text) {
			if(!this.rtk_pass) {
				this.DoLicenseCheck();
				this.rtk_pass = true;
			}
			// Same shared guard as every async method, with PutStringCompleted as the event.
			if(this.asyncMethodName.Length > 0)
				throw new InvalidOperationException("The previous call to '" + this.asyncMethodName + "' has not yet completed.");
			this.asyncMethodName = "PutStringAsync";
			return Task.Run(() => {
				MailException err = null;
				try {
					obj.WriteComment(text);
				} catch (MailException ce) { err = ce; } finally {
					this.asyncMethodName = "";
					if (PutStringCompleted != null) {
						XmlAsyncCompletedEventArgs e = new XmlAsyncCompletedEventArgs();
						if (err!=null) {
							e._ErrorCode = err.ErrorCode();
							e._Description = err.GetDescription();
						}
						PutStringCompleted(this, e);
					}
				}
			});
		}
		
		/// <include file='IPWorks_doc.xml' path='docs/Xml/methods[@name="RemoveAttr(System.String)"]/*'/>
		public void RemoveAttr(string attrName) {
			if(!this.rtk_pass) {
				this.DoLicenseCheck();
				this.rtk_pass = true;
			}
			// Delegates to obj.WriteDocumentType with the attribute name.
			try { obj.WriteDocumentType(attrName); }
			catch (MailException ex) { throw new IPWorksXmlException(ex); }
		}
		
		/// <include file='IPWorks_doc.xml' path='docs/Xml/methods[@name="RemoveAttrAsync(System.String)"]/*'/>
		public Task RemoveAttrAsync(string attrName) {
			if(!this.rtk_pass) {
				this.DoLicenseCheck();
				this.rtk_pass = true;
			}
			// Same shared guard as every async method, with RemoveAttrCompleted as the event.
			if(this.asyncMethodName.Length > 0)
				throw new InvalidOperationException("The previous call to '" + this.asyncMethodName + "' has not yet completed.");
			this.asyncMethodName = "RemoveAttrAsync";
			return Task.Run(() => {
				MailException err = null;
				try {
					obj.WriteDocumentType(attrName);
				} catch (MailException ce) { err = ce; } finally {
					this.asyncMethodName = "";
					if (RemoveAttrCompleted != null) {
						XmlAsyncCompletedEventArgs e = new XmlAsyncCompletedEventArgs();
						if (err!=null) {
							e._ErrorCode = err.ErrorCode();
							e._Description = err.GetDescription();
						}
						RemoveAttrCompleted(this, e);
					}
				}
			});
		}
		
		/// <include file='IPWorks_doc.xml' path='docs/Xml/methods[@name="RemoveChildren"]/*'/>
		public void RemoveChildren() {
			if(!this.rtk_pass) {
				this.DoLicenseCheck();
				this.rtk_pass = true;
			}
			// Takes no argument; delegates to obj.StopCapture.
			try { obj.StopCapture(); }
			catch (MailException ex) { throw new IPWorksXmlException(ex); }
		}
		
		/// <include file='IPWorks_doc.xml' path='docs/Xml/methods[@name="RemoveChildrenAsync"]/*'/>
		public Task RemoveChildrenAsync() {
			if(!this.rtk_pass) {
				this.DoLicenseCheck();
				this.rtk_pass = true;
			}
			// Same shared guard as every async method, with RemoveChildrenCompleted as the event.
			if(this.asyncMethodName.Length > 0)
				throw new InvalidOperationException("The previous call to '" + this.asyncMethodName + "' has not yet completed.");
			this.asyncMethodName = "RemoveChildrenAsync";
			return Task.Run(() => {
				MailException err = null;
				try {
					obj.StopCapture();
				} catch (MailException ce) { err = ce; } finally {
					this.asyncMethodName = "";
					if (RemoveChildrenCompleted != null) {
						XmlAsyncCompletedEventArgs e = new XmlAsyncCompletedEventArgs();
						if (err!=null) {
							e._ErrorCode = err.ErrorCode();
							e._Description = err.GetDescription();
						}
						RemoveChildrenCompleted(this, e);
					}
				}
			});
		}
		
		/// <include file='IPWorks_doc.xml' path='docs/Xml/methods[@name="RemoveElement"]/*'/>
		public void RemoveElement() {
			if(!this.rtk_pass) {
				this.DoLicenseCheck();
				this.rtk_pass = true;
			}
			// Takes no argument; delegates to obj.StartCapture.
			try { obj.StartCapture(); }
			catch (MailException ex) { throw new IPWorksXmlException(ex); }
		}
		
		/// <include file='IPWorks_doc.xml' path='docs/Xml/methods[@name="RemoveElementAsync"]/*'/>
		public Task RemoveElementAsync() {
			if(!this.rtk_pass) {
				this.DoLicenseCheck();
				this.rtk_pass = true;
			}
			// Same shared guard as every async method, with RemoveElementCompleted as the event.
			if(this.asyncMethodName.Length > 0)
				throw new InvalidOperationException("The previous call to '" + this.asyncMethodName + "' has not yet completed.");
			this.asyncMethodName = "RemoveElementAsync";
			return Task.Run(() => {
				MailException err = null;
				try {
					obj.StartCapture();
				} catch (MailException ce) { err = ce; } finally {
					this.asyncMethodName = "";
					if (RemoveElementCompleted != null) {
						XmlAsyncCompletedEventArgs e = new XmlAsyncCompletedEventArgs();
						if (err!=null) {
							e._ErrorCode = err.ErrorCode();
							e._Description = err.GetDescription();
						}
						RemoveElementCompleted(this, e);
					}
				}
			});
		}
		
		/// <include file='IPWorks_doc.xml' path='docs/Xml/methods[@name="Reset"]/*'/>
		public void Reset() {
			if(!this.rtk_pass) {
				this.DoLicenseCheck();
				this.rtk_pass = true;
			}
			// Delegates to obj.ResetState. Reset has no async counterpart and neither reads nor
			// clears asyncMethodName, so a pending async call keeps its slot.
			try { obj.ResetState(); }
			catch (MailException ex) { throw new IPWorksXmlException(ex); }
		}
		
		/// <include file='IPWorks_doc.xml' path='docs/Xml/methods[@name="Save"]/*'/>
		public void Save() {
			if(!this.rtk_pass) {
				this.DoLicenseCheck();
				this.rtk_pass = true;
			}
			// Delegates to obj.FinishWriting.
			try { obj.FinishWriting(); }
			catch (MailException ex) { throw new IPWorksXmlException(ex); }
		}
		
		/// <include file='IPWorks_doc.xml' path='docs/Xml/methods[@name="SaveAsync"]/*'/>
		public Task SaveAsync() {
			if(!this.rtk_pass) {
				this.DoLicenseCheck();
				this.rtk_pass = true;
			}
			// Same shared guard as every async method, with SaveCompleted as the event.
			if(this.asyncMethodName.Length > 0)
				throw new InvalidOperationException("The previous call to '" + this.asyncMethodName + "' has not yet completed.");
			this.asyncMethodName = "SaveAsync";
			return Task.Run(() => {
				MailException err = null;
				try {
					obj.FinishWriting();
				} catch (MailException ce) { err = ce; } finally {
					this.asyncMethodName = "";
					if (SaveCompleted != null) {
						XmlAsyncCompletedEventArgs e = new XmlAsyncCompletedEventArgs();
						if (err!=null) {
							e._ErrorCode = err.ErrorCode();
							e._Description = err.GetDescription();
						}
						SaveCompleted(this, e);
					}
				}
			});
		}
		
		/// <include file='IPWorks_doc.xml' path='docs/Xml/methods[@name="SaveDOM(System.String)"]/*'/>
		public void SaveDOM(string fileName) {
			if(!this.rtk_pass) {
				this.DoLicenseCheck();
				this.rtk_pass = true;
			}
			// Delegates to obj.WriteEntityDeclaration with the file name.
			try { obj.WriteEntityDeclaration(fileName); }
			catch (MailException ex) { throw new IPWorksXmlException(ex); }
		}
		
		/// <include file='IPWorks_doc.xml' path='docs/Xml/methods[@name="SaveDOMAsync(System.String)"]/*'/>
		public Task SaveDOMAsync(string fileName) {
			if(!this.rtk_pass) {
				this.DoLicenseCheck();
				this.rtk_pass = true;
			}
			// Same shared guard as every async method, with SaveDOMCompleted as the event.
			if(this.asyncMethodName.Length > 0)
				throw new InvalidOperationException("The previous call to '" + this.asyncMethodName + "' has not yet completed.");
			this.asyncMethodName = "SaveDOMAsync";
			return Task.Run(() => {
				MailException err = null;
				try {
					obj.WriteEntityDeclaration(fileName);
				} catch (MailException ce) { err = ce; } finally {
					this.asyncMethodName = "";
					if (SaveDOMCompleted != null) {
						XmlAsyncCompletedEventArgs e = new XmlAsyncCompletedEventArgs();
						if (err!=null) {
							e._ErrorCode = err.ErrorCode();
							e._Description = err.GetDescription();
						}
						SaveDOMCompleted(this, e);
					}
				}
			});
		}
		
		/// <include file='IPWorks_doc.xml' path='docs/Xml/methods[@name="SetInputStream(System.IO.Stream)"]/*'/>
		public void SetInputStream(System.IO.Stream inputStream) {
			if(!this.rtk_pass) {
				this.DoLicenseCheck();
				this.rtk_pass = true;
			}
			// The System.IO.Stream is wrapped by StreamAdapter.FromStream before it reaches obj,
			// so a new adapter is created on each call.
			try { obj.SetInputStream(StreamAdapter.FromStream(inputStream)); }
			catch (MailException ex) { throw new IPWorksXmlException(ex); }
		}
		
		/// <include file='IPWorks_doc.xml' path='docs/Xml/methods[@name="SetInputStreamAsync(System.IO.Stream)"]/*'/>
		public Task SetInputStreamAsync(System.IO.Stream inputStream) {
			if(!this.rtk_pass) {
				this.DoLicenseCheck();
				this.rtk_pass = true;
			}
			if(this.asyncMethodName.Length > 0)
				throw new InvalidOperationException("The previous call to '" + this.asyncMethodName + "' has not yet completed.");
			this.asyncMethodName = "SetInputStreamAsync";
			return Task.Run(() => {
				MailException err = null;
				try {
					// The stream is captured by the lambda and adapted on the worker thread, which
					// happens after SetInputStreamAsync has returned.
					obj.SetInputStream(StreamAdapter.FromStream(inputStream));
				} catch (MailException ce) { err = ce; } finally {
					this.asyncMethodName = "";
					if (SetInputStreamCompleted != null) {
						XmlAsyncCompletedEventArgs e = new XmlAsyncCompletedEventArgs();
						if (err!=null) {
							e._ErrorCode = err.ErrorCode();
							e._Description = err.GetDescription();
						}
						SetInputStreamCompleted(this, e);
					}
				}
			});
		}
		
		/// <include file='IPWorks_doc.xml' path='docs/Xml/methods[@name="SetOutputStream(System.IO.Stream)"]/*'/>
		public void SetOutputStream(System.IO.Stream outputStream) {
			if(!this.rtk_pass) {
				this.DoLicenseCheck();
				this.rtk_pass = true;
			}
			// Same adaptation as SetInputStream, applied to the output side.
			try { obj.SetOutputStream(StreamAdapter.FromStream(outputStream)); }
			catch (MailException ex) { throw new IPWorksXmlException(ex); }
		}
		
		/// <include file='IPWorks_doc.xml' path='docs/Xml/methods[@name="SetOutputStreamAsync(System.IO.Stream)"]/*'/>
		public Task SetOutputStreamAsync(System.IO.Stream outputStream) {
			if(!this.rtk_pass) {
				this.DoLicenseCheck();
				this.rtk_pass = true;
			}
			if(this.asyncMethodName.Length > 0)
				throw new InvalidOperationException("The previous call to '" + this.asyncMethodName + "' has not yet completed.");
			this.asyncMethodName = "SetOutputStreamAsync";
			return Task.Run(() => {
				MailException err = null;
				try {
					// As with the input stream, the adaptation and the hand-off to obj happen on
					// the worker thread after this method returns.
					obj.SetOutputStream(StreamAdapter.FromStream(outputStream));
				} catch (MailException ce) { err = ce; } finally {
					this.asyncMethodName = "";
					if (SetOutputStreamCompleted != null) {
						XmlAsyncCompletedEventArgs e = new XmlAsyncCompletedEventArgs();
						if (err!=null) {
							e._ErrorCode = err.ErrorCode();
							e._Description = err.GetDescription();
						}
						SetOutputStreamCompleted(this, e);
					}
				}
			});
		}
		
		/// <include file='IPWorks_doc.xml' path='docs/Xml/methods[@name="StartElement(System.String,System.String)"]/*'/>
		public void StartElement(string name, string namespaceURI) {
			if(!this.rtk_pass) {
				this.DoLicenseCheck();
				this.rtk_pass = true;
			}
			// Name and namespace URI go to obj.WriteStartTag; the matching EndElement call passes
			// no name to obj.WriteEndTag.
			try { obj.WriteStartTag(name, namespaceURI); }
			catch (MailException ex) { throw new IPWorksXmlException(ex); }
		}
		
		/// <include file='IPWorks_doc.xml' path='docs/Xml/methods[@name="StartElementAsync(System.String,System.String)"]/*'/>
		public Task StartElementAsync(string name, string namespaceURI) {
			if(!this.rtk_pass) {
				this.DoLicenseCheck();
				this.rtk_pass = true;
			}
			// Same shared guard as every async method, with StartElementCompleted as the event.
			if(this.asyncMethodName.Length > 0)
				throw new InvalidOperationException("The previous call to '" + this.asyncMethodName + "' has not yet completed.");
			this.asyncMethodName = "StartElementAsync";
			return Task.Run(() => {
				MailException err = null;
				try {
					obj.WriteStartTag(name, namespaceURI);
				} catch (MailException ce) { err = ce; } finally {
					this.asyncMethodName = "";
					if (StartElementCompleted != null) {
						XmlAsyncCompletedEventArgs e = new XmlAsyncCompletedEventArgs();
						if (err!=null) {
							e._ErrorCode = err.ErrorCode();
							e._Description = err.GetDescription();
						}
						StartElementCompleted(this, e);
					}
				}
			});
		}
		
		/// <include file='IPWorks_doc.xml' path='docs/Xml/methods[@name="TryXPath(System.String)"]/*'/>
		public bool TryXPath(string xpath) {
			if(!this.rtk_pass) {
				this.DoLicenseCheck();
				this.rtk_pass = true;
			}
			// Delegates to obj.HasElement and returns its answer.
			try { return obj.HasElement(xpath); }
			catch (MailException ex) { throw new IPWorksXmlException(ex); }
		}
		
		/// <include file='IPWorks_doc.xml' path='docs/Xml/methods[@name="TryXPathAsync(System.String)"]/*'/>
		public Task<bool> TryXPathAsync(string xpath) {
			if(!this.rtk_pass) {
				this.DoLicenseCheck();
				this.rtk_pass = true;
			}
			if(this.asyncMethodName.Length > 0)
				throw new InvalidOperationException("The previous call to '" + this.asyncMethodName + "' has not yet completed.");
			this.asyncMethodName = "TryXPathAsync";
			return Task.Run(() => {
				MailException err = null;
				// Stays false both when obj answers false and when it throws MailException; only
				// TryXPathCompleted tells the two apart.
				bool retVal = false;
				try {
					retVal = obj.HasElement(xpath);
				} catch (MailException ce) { err = ce; } finally {
					this.asyncMethodName = "";
					if (TryXPathCompleted != null) {
						XmlAsyncCompletedEventArgs e = new XmlAsyncCompletedEventArgs();
						if (err!=null) {
							e._ErrorCode = err.ErrorCode();
							e._Description = err.GetDescription();
						}
						TryXPathCompleted(this, e);
					}
				}
				// Returned after the finally block, so TryXPathCompleted has already been raised
				// when the task's result is available.
				return retVal;
			});
		}
	}
}
