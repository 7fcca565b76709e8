using System;
using System.ComponentModel;
using System.IO;
using Support;
using Asn1Codec;
namespace nsoftware.IPWorks {
	/// <summary>The Json component is an easy-to-use tool for generating and parsing JSON documents.</summary>
	public class Json : System.ComponentModel.Component, Asn1Codec.IJsonEvents {

		private Asn1Codec.JsonStreamWriter obj;
		private object syncObj;
		private string rtk; 
		private bool rtk_pass;
		private object uiContext;

		static private bool IsAndroid;
		static private System.Reflection.Assembly UIAssembly;

		/// <summary>Creates a new Json instance.</summary>
		public Json() : this("") {}
		public Json(object context) : this("") {
			uiContext = context;
		}

		private string asyncMethodName = "";

		/// <summary>Creates a new Json instance.</summary>
		public Json(string rtk) {
			try {
				syncObj = new object();
				obj = new Asn1Codec.JsonStreamWriter(this, this.syncObj);
				obj.SetBuildDom((bool) true);
				obj.SetInputText((string) "");
				obj.SetInputFile((string) "");
				obj.SetOutputText((string) "");
				obj.SetOutputFile((string) "");
				obj.SetBuffered((bool) false);
				obj.SetChecking((bool) true);
				obj.EnsureSupported((string) "");
				obj.SetErrorText((string) "");
				obj.SetErrorDetail((string) "");
				obj.EnsureSupportedFormat((string) "");
			}
			catch (Asn1Codec.MailException e) {}

			if ((rtk != null) && (rtk.Length > 0)) {
				this.rtk = rtk;
				this.DoLicenseCheck();
				this.rtk_pass = true;
			}
		}

		private void MyDispose() { this.obj.Dispose(); }

		/// <summary>This method is required by Visual Studio.NET. It provides support for the Visual Studio designer.</summary>
		protected override void Dispose(bool disposing) {
			try { this.MyDispose(); }
			finally { base.Dispose(disposing); }
		}

		private void DoLicenseCheck() {
			try {
				Asn1Codec.LicenseManager.CheckLicense(0x44, typeof(nsoftware.IPWorks.Json), this.rtk);
			}
			catch (Asn1Codec.LicenseException e) {
				string title = "IPWorks 2020 (Json)";
				string error = e.Message;
				this.ShowTrialDialog(error, title);
				this.rtk_pass = true;
			}
		}

        private void ShowTrialDialog(string error, string title)
        {
        }
		
/// <include file='terms.xml' path='Docs/Runtime_License/Members/member[@name="RuntimeLicense"]/*' />
		[DefaultValue(""), Category("JSON"), Description("Runtime license key (derived automatically from the development license).")]
		public string RuntimeLicense {
			get {
				if (this.rtk != null && this.rtk.Length > 0) { return this.rtk; }

				try {
					int size = 0;
					this.rtk = Asn1Codec.LicenseManager.GetRuntimeLicense(0x44, typeof(nsoftware.IPWorks.Json), ref size);
				}
				catch (System.Exception ex) {
				}

				if (this.rtk != null) { return this.rtk; }
				return "";
			}
			set {  
				if (value != null && value.Length > 0) { this.rtk = value; }
                if (value == "-") { rtk = null; }
			}
		}

/// <include file='terms.xml' path='Docs/About/Members/member[@name="About_1"]/*' />
		[DefaultValue("IPWorks 2020 - www.vendor.example"), Description("Information about the component. Click to visit the product web page.")]
		public string About {
			get { return "IPWorks 2020 [Build 8131]"; }
			set { }
		}


		/// <summary>Fired for plain text segments of the input stream.</summary>
		[Description("Fired for plain text segments of the input stream.")]
		public event Json.OnCharactersHandler OnCharacters;
		/// <summary>This event is fired for each chunk of plain text.</summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireCharacters(string text) {
			if (OnCharacters != null) {
				JsonCharactersEventArgs e = new JsonCharactersEventArgs();
				e.Charset = this.obj.GetCharset();
				e._Text = text;
				try { OnCharacters(this, e); } catch (System.Exception exc) {
					Asn1Codec.MailException ce = new Asn1Codec.MailException(exc, -1, "An unhandled error occurred in the Characters event handler: "+exc.Message);
					ReportEventError(ce);
					this.obj.ReportError(ce);
				}
			}
		}

		/// <summary>Fires when the end of a JSON document is encountered.</summary>
		[Description("Fires when the end of a JSON document is encountered.")]
		public event Json.OnEndDocumentHandler OnEndDocument;
		/// <summary>Fires when the end of a JSON document is encountered.</summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireEndDocument() {
			if (OnEndDocument != null) {
				JsonEndDocumentEventArgs e = new JsonEndDocumentEventArgs();
				e.Charset = this.obj.GetCharset();
				try { OnEndDocument(this, e); } catch (System.Exception exc) {
					Asn1Codec.MailException ce = new Asn1Codec.MailException(exc, -1, "An unhandled error occurred in the EndDocument event handler: "+exc.Message);
					ReportEventError(ce);
					this.obj.ReportError(ce);
				}
			}
		}

		/// <summary>Fired when an end-element tag is encountered.</summary>
		[Description("Fired when an end-element tag is encountered.")]
		public event Json.OnEndElementHandler OnEndElement;
		/// <summary>Fired when an end-element tag is encountered.</summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireEndElement(string element) {
			if (OnEndElement != null) {
				JsonEndElementEventArgs e = new JsonEndElementEventArgs();
				e.Charset = this.obj.GetCharset();
				e._Element = element;
				try { OnEndElement(this, e); } catch (System.Exception exc) {
					Asn1Codec.MailException ce = new Asn1Codec.MailException(exc, -1, "An unhandled error occurred in the EndElement event handler: "+exc.Message);
					ReportEventError(ce);
					this.obj.ReportError(ce);
				}
			}
		}

		/// <summary>Information about errors during data delivery.</summary>
		[Description("Information about errors during data delivery.")]
		public event Json.OnErrorHandler OnError;
		/// <summary>Information about errors during data delivery.</summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireError(int errorCode, string description) {
			if (OnError != null) {
				JsonErrorEventArgs e = new JsonErrorEventArgs();
				e.Charset = this.obj.GetCharset();
				e._ErrorCode = errorCode;
				e._Description = description;
				try { OnError(this, e); } catch (System.Exception exc) {
					Asn1Codec.MailException ce = new Asn1Codec.MailException(exc, -1, "An unhandled error occurred in the Error event handler: "+exc.Message);
					this.obj.ReportError(ce);
				}
			}
		}

		/// <summary>Fired when a section of ignorable whitespace is encountered.</summary>
		[Description("Fired when a section of ignorable whitespace is encountered.")]
		public event Json.OnIgnorableWhitespaceHandler OnIgnorableWhitespace;
		/// <summary>Fired when a section of ignorable whitespace is encountered.</summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireIgnorableWhitespace(string text) {
			if (OnIgnorableWhitespace != null) {
				JsonIgnorableWhitespaceEventArgs e = new JsonIgnorableWhitespaceEventArgs();
				e.Charset = this.obj.GetCharset();
				e._Text = text;
				try { OnIgnorableWhitespace(this, e); } catch (System.Exception exc) {
					Asn1Codec.MailException ce = new Asn1Codec.MailException(exc, -1, "An unhandled error occurred in the IgnorableWhitespace event handler: "+exc.Message);
					ReportEventError(ce);
					this.obj.ReportError(ce);
				}
			}
		}

		/// <summary>Fires with the JSON data being written.</summary>
		[Description("Fires with the JSON data being written.")]
		public event Json.OnJSONHandler OnJSON;
		/// <summary>Fires with the JSON data being written.</summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireJSON(string text) {
			if (OnJSON != null) {
				JsonJSONEventArgs e = new JsonJSONEventArgs();
				e.Charset = this.obj.GetCharset();
				e._Text = text;
				try { OnJSON(this, e); } catch (System.Exception exc) {
					Asn1Codec.MailException ce = new Asn1Codec.MailException(exc, -1, "An unhandled error occurred in the JSON event handler: "+exc.Message);
					ReportEventError(ce);
					this.obj.ReportError(ce);
				}
			}
		}

		/// <summary>Fires when the start of a new JSON document is encountered.</summary>
		[Description("Fires when the start of a new JSON document is encountered.")]
		public event Json.OnStartDocumentHandler OnStartDocument;
		/// <summary>Fires when the start of a new JSON document is encountered.</summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireStartDocument() {
			if (OnStartDocument != null) {
				JsonStartDocumentEventArgs e = new JsonStartDocumentEventArgs();
				e.Charset = this.obj.GetCharset();
				try { OnStartDocument(this, e); } catch (System.Exception exc) {
					Asn1Codec.MailException ce = new Asn1Codec.MailException(exc, -1, "An unhandled error occurred in the StartDocument event handler: "+exc.Message);
					ReportEventError(ce);
					this.obj.ReportError(ce);
				}
			}
		}

		/// <summary>Fired when a new element is encountered in the document.</summary>
		[Description("Fired when a new element is encountered in the document.")]
		public event Json.OnStartElementHandler OnStartElement;
		/// <summary>Fired when a new element is encountered in the document.</summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireStartElement(string element) {
			if (OnStartElement != null) {
				JsonStartElementEventArgs e = new JsonStartElementEventArgs();
				e.Charset = this.obj.GetCharset();
				e._Element = element;
				try { OnStartElement(this, e); } catch (System.Exception exc) {
					Asn1Codec.MailException ce = new Asn1Codec.MailException(exc, -1, "An unhandled error occurred in the StartElement event handler: "+exc.Message);
					ReportEventError(ce);
					this.obj.ReportError(ce);
				}
			}
		}

		private void ReportEventError(MailException ce) {
			if (OnError != null) {
				JsonErrorEventArgs e = new JsonErrorEventArgs();
				e._ErrorCode = ce.ErrorCode();
				e._Description = ce.GetDescription();
				OnError(this, e);
			}
		}

		/// <summary>EndArrayCompleted event is fired when an asynchronous EndArray operation completes.</summary>
		public event OnEndArrayCompletedHandler EndArrayCompleted;
		/// <summary>EndObjectCompleted event is fired when an asynchronous EndObject operation completes.</summary>
		public event OnEndObjectCompletedHandler EndObjectCompleted;
		/// <summary>FlushCompleted event is fired when an asynchronous Flush operation completes.</summary>
		public event OnFlushCompletedHandler FlushCompleted;
		/// <summary>HasXPathCompleted event is fired when an asynchronous HasXPath operation completes.</summary>
		public event OnHasXPathCompletedHandler HasXPathCompleted;
		/// <summary>InsertPropertyCompleted event is fired when an asynchronous InsertProperty operation completes.</summary>
		public event OnInsertPropertyCompletedHandler InsertPropertyCompleted;
		/// <summary>InsertValueCompleted event is fired when an asynchronous InsertValue operation completes.</summary>
		public event OnInsertValueCompletedHandler InsertValueCompleted;
		/// <summary>LoadSchemaCompleted event is fired when an asynchronous LoadSchema operation completes.</summary>
		public event OnLoadSchemaCompletedHandler LoadSchemaCompleted;
		/// <summary>ParseCompleted event is fired when an asynchronous Parse operation completes.</summary>
		public event OnParseCompletedHandler ParseCompleted;
		/// <summary>PutNameCompleted event is fired when an asynchronous PutName operation completes.</summary>
		public event OnPutNameCompletedHandler PutNameCompleted;
		/// <summary>PutPropertyCompleted event is fired when an asynchronous PutProperty operation completes.</summary>
		public event OnPutPropertyCompletedHandler PutPropertyCompleted;
		/// <summary>PutRawCompleted event is fired when an asynchronous PutRaw operation completes.</summary>
		public event OnPutRawCompletedHandler PutRawCompleted;
		/// <summary>PutValueCompleted event is fired when an asynchronous PutValue operation completes.</summary>
		public event OnPutValueCompletedHandler PutValueCompleted;
		/// <summary>RemoveCompleted event is fired when an asynchronous Remove operation completes.</summary>
		public event OnRemoveCompletedHandler RemoveCompleted;
		/// <summary>SaveCompleted event is fired when an asynchronous Save operation completes.</summary>
		public event OnSaveCompletedHandler SaveCompleted;
		/// <summary>SetInputStreamCompleted event is fired when an asynchronous SetInputStream operation completes.</summary>
		public event OnSetInputStreamCompletedHandler SetInputStreamCompleted;
		/// <summary>SetNameCompleted event is fired when an asynchronous SetName operation completes.</summary>
		public event OnSetNameCompletedHandler SetNameCompleted;
		/// <summary>SetOutputStreamCompleted event is fired when an asynchronous SetOutputStream operation completes.</summary>
		public event OnSetOutputStreamCompletedHandler SetOutputStreamCompleted;
		/// <summary>SetValueCompleted event is fired when an asynchronous SetValue operation completes.</summary>
		public event OnSetValueCompletedHandler SetValueCompleted;
		/// <summary>StartArrayCompleted event is fired when an asynchronous StartArray operation completes.</summary>
		public event OnStartArrayCompletedHandler StartArrayCompleted;
		/// <summary>StartObjectCompleted event is fired when an asynchronous StartObject operation completes.</summary>
		public event OnStartObjectCompletedHandler StartObjectCompleted;
		/// <summary>TryXPathCompleted event is fired when an asynchronous TryXPath operation completes.</summary>
		public event OnTryXPathCompletedHandler TryXPathCompleted;

/// <include file='terms.xml' path='Docs/SyncRoot/Members/member[@name="SyncRoot"]/*' />
		[Description("Gets or sets an object that can be used to synchronize access to this component.")]
		public object SyncRoot {
			get { return this.obj.GetSyncRoot(); }
			set { this.obj.SetSyncRoot(value); }
		}

		/// <summary>When True, an internal object model of the JSON document is created.</summary>
		[Category("JSON"), Description("When True, an internal object model of the JSON document is created."), DefaultValue(true)]
		public bool BuildDOM {
			get {
				try { return this.obj.IsBuildingDom(); }
				catch (Asn1Codec.MailException e) { throw new IPWorksJsonException(e); }
			}
			set {
				try { this.obj.SetBuildDom((bool) value); }
				catch (Asn1Codec.MailException e) { throw new IPWorksJsonException(e); }
			}
		}

		/// <summary>The JSON data to parse.</summary>
		[Category("JSON"), Description("The JSON data to parse."), DefaultValue("")]
		public string InputData {
			get {
				try { return this.obj.GetInputText(); }
				catch (Asn1Codec.MailException e) { throw new IPWorksJsonException(e); }
			}
			set {
				try { this.obj.SetInputText((string) value); }
				catch (Asn1Codec.MailException e) { throw new IPWorksJsonException(e); }
			}
		}

		/// <summary>The file to process.</summary>
		[Category("JSON"), Description("The file to process."), DefaultValue("")]
		public string InputFile {
			get {
				try { return this.obj.GetInputFile(); }
				catch (Asn1Codec.MailException e) { throw new IPWorksJsonException(e); }
			}
			set {
				try { this.obj.SetInputFile((string) value); }
				catch (Asn1Codec.MailException e) { throw new IPWorksJsonException(e); }
			}
		}

		/// <summary>The output JSON after processing.</summary>
		[Category("JSON"), Description("The output JSON after processing."), DefaultValue("")]
		public string OutputData {
			get {
				try { return this.obj.GetOutputText(); }
				catch (Asn1Codec.MailException e) { throw new IPWorksJsonException(e); }
			}
			set {
				try { this.obj.SetOutputText((string) value); }
				catch (Asn1Codec.MailException e) { throw new IPWorksJsonException(e); }
			}
		}

		/// <summary>The path to a local file where the output will be written.</summary>
		[Category("JSON"), Description("The path to a local file where the output will be written."), DefaultValue("")]
		public string OutputFile {
			get {
				try { return this.obj.GetOutputFile(); }
				catch (Asn1Codec.MailException e) { throw new IPWorksJsonException(e); }
			}
			set {
				try { this.obj.SetOutputFile((string) value); }
				catch (Asn1Codec.MailException e) { throw new IPWorksJsonException(e); }
			}
		}

		/// <summary>Indicates whether or not the component should overwrite files.</summary>
		[Category("JSON"), Description("Indicates whether or not the component should overwrite files."), DefaultValue(false)]
		public bool Overwrite {
			get {
				try { return this.obj.IsBuffered(); }
				catch (Asn1Codec.MailException e) { throw new IPWorksJsonException(e); }
			}
			set {
				try { this.obj.SetBuffered((bool) value); }
				catch (Asn1Codec.MailException e) { throw new IPWorksJsonException(e); }
			}
		}

		/// <summary>When True, the parser checks that the document consists of well-formed XML.</summary>
		[Category("JSON"), Description("When True, the parser checks that the document consists of well-formed XML."), DefaultValue(true)]
		public bool Validate {
			get {
				try { return this.obj.GetChecking(); }
				catch (Asn1Codec.MailException e) { throw new IPWorksJsonException(e); }
			}
			set {
				try { this.obj.SetChecking((bool) value); }
				catch (Asn1Codec.MailException e) { throw new IPWorksJsonException(e); }
			}
		}

		/// <summary>Collection of child elements of the current element.</summary>
		[Category("JSON"), Description("Collection of child elements of the current element.")]
		public JSONElementList XChildren {
			get {
				try { return new JSONElementList(this.obj.GetScopeList(), false); }
				catch (Asn1Codec.MailException e) { throw new IPWorksJsonException(e); }
			}
		}

		/// <summary>The name of the current element.</summary>
		[Category("XPath"), Description("The name of the current element."), DefaultValue("")]
		public string XElement {
			get {
				try { return this.obj.GetCurrentName(); }
				catch (Asn1Codec.MailException e) { throw new IPWorksJsonException(e); }
			}
			set {
				try { this.obj.EnsureSupported((string) value); }
				catch (Asn1Codec.MailException e) { throw new IPWorksJsonException(e); }
			}
		}

		/// <summary>Indicates the data type of the current element.</summary>
		[Category("JSON"), Description("Indicates the data type of the current element."), DefaultValue(JsonXElementTypes.etObject)]
		public JsonXElementTypes XElementType {
			get {
				try { return (JsonXElementTypes) (this.obj.GetRecordIndex()); }
				catch (Asn1Codec.MailException e) { throw new IPWorksJsonException(e); }
			}
		}

		/// <summary>An XPath to check the server response for errors.</summary>
		[Category("JSON"), Description("An XPath to check the server response for errors."), DefaultValue("")]
		public string XErrorPath {
			get {
				try { return this.obj.GetErrorText(); }
				catch (Asn1Codec.MailException e) { throw new IPWorksJsonException(e); }
			}
			set {
				try { this.obj.SetErrorText((string) value); }
				catch (Asn1Codec.MailException e) { throw new IPWorksJsonException(e); }
			}
		}

		/// <summary>The parent of the current element.</summary>
		[Category("XPath"), Description("The parent of the current element."), DefaultValue("")]
		public string XParent {
			get {
				try { return this.obj.GetRecordStart(); }
				catch (Asn1Codec.MailException e) { throw new IPWorksJsonException(e); }
			}
		}

		/// <summary>Provides a way to point to a specific element in the response.</summary>
		[Category("XPath"), Description("Provides a way to point to a specific element in the response."), DefaultValue("")]
		public string XPath {
			get {
				try { return this.obj.GetRecordEnd(); }
				catch (Asn1Codec.MailException e) { throw new IPWorksJsonException(e); }
			}
			set {
				try { this.obj.SetErrorDetail((string) value); }
				catch (Asn1Codec.MailException e) { throw new IPWorksJsonException(e); }
			}
		}

		/// <summary>A snapshot of the current element in the document.</summary>
		[Category("XPath"), Description("A snapshot of the current element in the document."), DefaultValue("")]
		public string XSubTree {
			get {
				try { return this.obj.GetInnerText(); }
				catch (Asn1Codec.MailException e) { throw new IPWorksJsonException(e); }
			}
		}

		/// <summary>The text of the current element.</summary>
		[Category("XPath"), Description("The text of the current element."), DefaultValue("")]
		public string XText {
			get {
				try { return this.obj.GetErrorMessage(); }
				catch (Asn1Codec.MailException e) { throw new IPWorksJsonException(e); }
			}
			set {
				try { this.obj.EnsureSupportedFormat((string) value); }
				catch (Asn1Codec.MailException e) { throw new IPWorksJsonException(e); }
			}
		}


		/// <summary>Sets or retrieves configuration settings.</summary>
		public string Config(string configurationString) {
			if (configurationString == "NodeID") {
				return Asn1Codec.NodeIdentity.GetNodeId();
			}
			if (configurationString == "BuildInfo") {
				return "20.0.8131";
			}
			if (configurationString == "MajorVersion") {
				return "20";
			}
			if (configurationString == "LicenseInfo") {
				return Asn1Codec.LicenseManager.GetLicenseInfo(0x44, typeof(nsoftware.IPWorks.Json), rtk, "");
			}
			if (!this.rtk_pass) {
				DoLicenseCheck();
				this.rtk_pass = true;
			}
			try {
				return this.obj.Config((string) configurationString);
			}
			catch (Asn1Codec.MailException e) { throw new IPWorksJsonException(e); }
		}

		/// <summary>Marks the end of an array.</summary>
		public void EndArray() {
			if (!this.rtk_pass) {
				DoLicenseCheck();
				this.rtk_pass = true;
			}
			try { this.obj.WriteEndArray(); }
			catch (Asn1Codec.MailException e) { throw new IPWorksJsonException(e); }
		}
		/// <summary>Marks the end of an array.</summary>
		public System.Threading.Tasks.Task EndArrayAsync() {
			if (!this.rtk_pass) {
				DoLicenseCheck();
				this.rtk_pass = true;
			}
			if (asyncMethodName.Length > 0)
				throw (new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed."));
			asyncMethodName = "EndArrayAsync";
			return System.Threading.Tasks.Task.Run(() => {
				Asn1Codec.MailException ce_ = null;
				try {
					this.obj.WriteEndArray();
				}
				catch (Asn1Codec.MailException e1) { ce_ = e1; }
				finally {
					asyncMethodName = "";
					if (EndArrayCompleted != null) {
						JsonAsyncCompletedEventArgs e2 = new JsonAsyncCompletedEventArgs();
						if (ce_ != null) {
							e2._ErrorCode = ce_.ErrorCode();
							e2._Description = ce_.GetDescription();
						}
						EndArrayCompleted(this, e2);
					}
				}
			});
		}

		/// <summary>Marks the end of an object.</summary>
		public void EndObject() {
			if (!this.rtk_pass) {
				DoLicenseCheck();
				this.rtk_pass = true;
			}
			try { this.obj.WriteEndObject(); }
			catch (Asn1Codec.MailException e) { throw new IPWorksJsonException(e); }
		}
		/// <summary>Marks the end of an object.</summary>
		public System.Threading.Tasks.Task EndObjectAsync() {
			if (!this.rtk_pass) {
				DoLicenseCheck();
				this.rtk_pass = true;
			}
			if (asyncMethodName.Length > 0)
				throw (new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed."));
			asyncMethodName = "EndObjectAsync";
			return System.Threading.Tasks.Task.Run(() => {
				Asn1Codec.MailException ce_ = null;
				try {
					this.obj.WriteEndObject();
				}
				catch (Asn1Codec.MailException e1) { ce_ = e1; }
				finally {
					asyncMethodName = "";
					if (EndObjectCompleted != null) {
						JsonAsyncCompletedEventArgs e2 = new JsonAsyncCompletedEventArgs();
						if (ce_ != null) {
							e2._ErrorCode = ce_.ErrorCode();
							e2._Description = ce_.GetDescription();
						}
						EndObjectCompleted(this, e2);
					}
				}
			});
		}

		/// <summary>Used in conjunction with SetOutputStream to flush the internal buffer.</summary>
		public void Flush() {
			if (!this.rtk_pass) {
				DoLicenseCheck();
				this.rtk_pass = true;
			}
			try { this.obj.Flush(); }
			catch (Asn1Codec.MailException e) { throw new IPWorksJsonException(e); }
		}
		/// <summary>Used in conjunction with SetOutputStream to flush the internal buffer.</summary>
		public System.Threading.Tasks.Task FlushAsync() {
			if (!this.rtk_pass) {
				DoLicenseCheck();
				this.rtk_pass = true;
			}
			if (asyncMethodName.Length > 0)
				throw (new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed."));
			asyncMethodName = "FlushAsync";
			return System.Threading.Tasks.Task.Run(() => {
				Asn1Codec.MailException ce_ = null;
				try {
					this.obj.Flush();
				}
				catch (Asn1Codec.MailException e1) { ce_ = e1; }
				finally {
					asyncMethodName = "";
					if (FlushCompleted != null) {
						JsonAsyncCompletedEventArgs e2 = new JsonAsyncCompletedEventArgs();
						if (ce_ != null) {
							e2._ErrorCode = ce_.ErrorCode();
							e2._Description = ce_.GetDescription();
						}
						FlushCompleted(this, e2);
					}
				}
			});
		}

		/// <summary>Checks if there are any children for an XPath.</summary>
		public bool HasXPath(string XPath ) {
			if (!this.rtk_pass) {
				DoLicenseCheck();
				this.rtk_pass = true;
			}
			try { return this.obj.IsValidName((string) XPath); }
			catch (Asn1Codec.MailException e) { throw new IPWorksJsonException(e); }
		}
		/// <summary>Checks if there are any children for an XPath.</summary>
		public System.Threading.Tasks.Task<bool> HasXPathAsync(string XPath ) {
			if (!this.rtk_pass) {
				DoLicenseCheck();
				this.rtk_pass = true;
			}
			if (asyncMethodName.Length > 0)
				throw (new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed."));
			asyncMethodName = "HasXPathAsync";
			return System.Threading.Tasks.Task.Run(() => {
				Asn1Codec.MailException ce_ = null;
				bool ret_ = false;
				try {
					ret_ = this.obj.IsValidName(XPath );
				}
				catch (Asn1Codec.MailException e1) { ce_ = e1; }
				finally {
					asyncMethodName = "";
					if (HasXPathCompleted != null) {
						JsonAsyncCompletedEventArgs e2 = new JsonAsyncCompletedEventArgs();
						if (ce_ != null) {
							e2._ErrorCode = ce_.ErrorCode();
							e2._Description = ce_.GetDescription();
						}
						HasXPathCompleted(this, e2);
					}
				}
				return ret_;
			});
		}

		/// <summary>Inserts a new property element at the specified position.</summary>
		public void InsertProperty(string name, string value, int valueType, int position ) {
			if (!this.rtk_pass) {
				DoLicenseCheck();
				this.rtk_pass = true;
			}
			try { this.obj.WriteCharsWithSeparator((string) name, (string) value, (int) valueType, (int) position); }
			catch (Asn1Codec.MailException e) { throw new IPWorksJsonException(e); }
		}
		/// <summary>Inserts a new property element at the specified position.</summary>
		public System.Threading.Tasks.Task InsertPropertyAsync(string name, string value, int valueType, int position ) {
			if (!this.rtk_pass) {
				DoLicenseCheck();
				this.rtk_pass = true;
			}
			if (asyncMethodName.Length > 0)
				throw (new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed."));
			asyncMethodName = "InsertPropertyAsync";
			return System.Threading.Tasks.Task.Run(() => {
				Asn1Codec.MailException ce_ = null;
				try {
					this.obj.WriteCharsWithSeparator(name, value, valueType, position );
				}
				catch (Asn1Codec.MailException e1) { ce_ = e1; }
				finally {
					asyncMethodName = "";
					if (InsertPropertyCompleted != null) {
						JsonAsyncCompletedEventArgs e2 = new JsonAsyncCompletedEventArgs();
						if (ce_ != null) {
							e2._ErrorCode = ce_.ErrorCode();
							e2._Description = ce_.GetDescription();
						}
						InsertPropertyCompleted(this, e2);
					}
				}
			});
		}

		/// <summary>Inserts a new nameless value at the specified position.</summary>
		public void InsertValue(string value, int valueType, int position ) {
			if (!this.rtk_pass) {
				DoLicenseCheck();
				this.rtk_pass = true;
			}
			try { this.obj.WriteCharSpan((string) value, (int) valueType, (int) position); }
			catch (Asn1Codec.MailException e) { throw new IPWorksJsonException(e); }
		}
		/// <summary>Inserts a new nameless value at the specified position.</summary>
		public System.Threading.Tasks.Task InsertValueAsync(string value, int valueType, int position ) {
			if (!this.rtk_pass) {
				DoLicenseCheck();
				this.rtk_pass = true;
			}
			if (asyncMethodName.Length > 0)
				throw (new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed."));
			asyncMethodName = "InsertValueAsync";
			return System.Threading.Tasks.Task.Run(() => {
				Asn1Codec.MailException ce_ = null;
				try {
					this.obj.WriteCharSpan(value, valueType, position );
				}
				catch (Asn1Codec.MailException e1) { ce_ = e1; }
				finally {
					asyncMethodName = "";
					if (InsertValueCompleted != null) {
						JsonAsyncCompletedEventArgs e2 = new JsonAsyncCompletedEventArgs();
						if (ce_ != null) {
							e2._ErrorCode = ce_.ErrorCode();
							e2._Description = ce_.GetDescription();
						}
						InsertValueCompleted(this, e2);
					}
				}
			});
		}

		/// <summary>Loads the schema to apply.</summary>
		public void LoadSchema(string schema) {
			if (!this.rtk_pass) {
				DoLicenseCheck();
				this.rtk_pass = true;
			}
			try { this.obj.WriteNotSupported((string) schema); }
			catch (Asn1Codec.MailException e) { throw new IPWorksJsonException(e); }
		}
		/// <summary>Loads the schema to apply.</summary>
		public System.Threading.Tasks.Task LoadSchemaAsync(string schema) {
			if (!this.rtk_pass) {
				DoLicenseCheck();
				this.rtk_pass = true;
			}
			if (asyncMethodName.Length > 0)
				throw (new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed."));
			asyncMethodName = "LoadSchemaAsync";
			return System.Threading.Tasks.Task.Run(() => {
				Asn1Codec.MailException ce_ = null;
				try {
					this.obj.WriteNotSupported(schema);
				}
				catch (Asn1Codec.MailException e1) { ce_ = e1; }
				finally {
					asyncMethodName = "";
					if (LoadSchemaCompleted != null) {
						JsonAsyncCompletedEventArgs e2 = new JsonAsyncCompletedEventArgs();
						if (ce_ != null) {
							e2._ErrorCode = ce_.ErrorCode();
							e2._Description = ce_.GetDescription();
						}
						LoadSchemaCompleted(this, e2);
					}
				}
			});
		}

		/// <summary>Activates the parser to follow any modifications to the InputData or InputFile Properties.</summary>
		public void Parse() {
			if (!this.rtk_pass) {
				DoLicenseCheck();
				this.rtk_pass = true;
			}
			try { this.obj.Process(); }
			catch (Asn1Codec.MailException e) { throw new IPWorksJsonException(e); }
		}
		/// <summary>Activates the parser to follow any modifications to the InputData or InputFile Properties.</summary>
		public System.Threading.Tasks.Task ParseAsync() {
			if (!this.rtk_pass) {
				DoLicenseCheck();
				this.rtk_pass = true;
			}
			if (asyncMethodName.Length > 0)
				throw (new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed."));
			asyncMethodName = "ParseAsync";
			return System.Threading.Tasks.Task.Run(() => {
				Asn1Codec.MailException ce_ = null;
				try {
					this.obj.Process();
				}
				catch (Asn1Codec.MailException e1) { ce_ = e1; }
				finally {
					asyncMethodName = "";
					if (ParseCompleted != null) {
						JsonAsyncCompletedEventArgs e2 = new JsonAsyncCompletedEventArgs();
						if (ce_ != null) {
							e2._ErrorCode = ce_.ErrorCode();
							e2._Description = ce_.GetDescription();
						}
						ParseCompleted(this, e2);
					}
				}
			});
		}

		/// <summary>Puts a name for an object or a property.</summary>
		public void PutName(string name) {
			if (!this.rtk_pass) {
				DoLicenseCheck();
				this.rtk_pass = true;
			}
			try { this.obj.WritePropertyName((string) name); }
			catch (Asn1Codec.MailException e) { throw new IPWorksJsonException(e); }
		}
		/// <summary>Puts a name for an object or a property.</summary>
		public System.Threading.Tasks.Task PutNameAsync(string name) {
			if (!this.rtk_pass) {
				DoLicenseCheck();
				this.rtk_pass = true;
			}
			if (asyncMethodName.Length > 0)
				throw (new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed."));
			asyncMethodName = "PutNameAsync";
			return System.Threading.Tasks.Task.Run(() => {
				Asn1Codec.MailException ce_ = null;
				try {
					this.obj.WritePropertyName(name);
				}
				catch (Asn1Codec.MailException e1) { ce_ = e1; }
				finally {
					asyncMethodName = "";
					if (PutNameCompleted != null) {
						JsonAsyncCompletedEventArgs e2 = new JsonAsyncCompletedEventArgs();
						if (ce_ != null) {
							e2._ErrorCode = ce_.ErrorCode();
							e2._Description = ce_.GetDescription();
						}
						PutNameCompleted(this, e2);
					}
				}
			});
		}

		/// <summary>Puts a name and value for an object property.</summary>
		public void PutProperty(string name, string value, int valueType ) {
			if (!this.rtk_pass) {
				DoLicenseCheck();
				this.rtk_pass = true;
			}
			try { this.obj.WritePropertyValue((string) name, (string) value, (int) valueType); }
			catch (Asn1Codec.MailException e) { throw new IPWorksJsonException(e); }
		}
		/// <summary>Puts a name and value for an object property.</summary>
		public System.Threading.Tasks.Task PutPropertyAsync(string name, string value, int valueType ) {
			if (!this.rtk_pass) {
				DoLicenseCheck();
				this.rtk_pass = true;
			}
			if (asyncMethodName.Length > 0)
				throw (new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed."));
			asyncMethodName = "PutPropertyAsync";
			return System.Threading.Tasks.Task.Run(() => {
				Asn1Codec.MailException ce_ = null;
				try {
					this.obj.WritePropertyValue(name, value, valueType );
				}
				catch (Asn1Codec.MailException e1) { ce_ = e1; }
				finally {
					asyncMethodName = "";
					if (PutPropertyCompleted != null) {
						JsonAsyncCompletedEventArgs e2 = new JsonAsyncCompletedEventArgs();
						if (ce_ != null) {
							e2._ErrorCode = ce_.ErrorCode();
							e2._Description = ce_.GetDescription();
						}
						PutPropertyCompleted(this, e2);
					}
				}
			});
		}

		/// <summary>Puts raw text.</summary>
		public void PutRaw(string text) {
			if (!this.rtk_pass) {
				DoLicenseCheck();
				this.rtk_pass = true;
			}
			try { this.obj.WriteRaw((string) text); }
			catch (Asn1Codec.MailException e) { throw new IPWorksJsonException(e); }
		}
		/// <summary>Puts raw text.</summary>
		public System.Threading.Tasks.Task PutRawAsync(string text) {
			if (!this.rtk_pass) {
				DoLicenseCheck();
				this.rtk_pass = true;
			}
			if (asyncMethodName.Length > 0)
				throw (new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed."));
			asyncMethodName = "PutRawAsync";
			return System.Threading.Tasks.Task.Run(() => {
				Asn1Codec.MailException ce_ = null;
				try {
					this.obj.WriteRaw(text);
				}
				catch (Asn1Codec.MailException e1) { ce_ = e1; }
				finally {
					asyncMethodName = "";
					if (PutRawCompleted != null) {
						JsonAsyncCompletedEventArgs e2 = new JsonAsyncCompletedEventArgs();
						if (ce_ != null) {
							e2._ErrorCode = ce_.ErrorCode();
							e2._Description = ce_.GetDescription();
						}
						PutRawCompleted(this, e2);
					}
				}
			});
		}

		/// <summary>Puts a value outside of an object.</summary>
		public void PutValue(string value, int valueType) {
			if (!this.rtk_pass) {
				DoLicenseCheck();
				this.rtk_pass = true;
			}
			try { this.obj.WriteValue((string) value, (int) valueType); }
			catch (Asn1Codec.MailException e) { throw new IPWorksJsonException(e); }
		}
		/// <summary>Puts a value outside of an object.</summary>
		public System.Threading.Tasks.Task PutValueAsync(string value, int valueType) {
			if (!this.rtk_pass) {
				DoLicenseCheck();
				this.rtk_pass = true;
			}
			if (asyncMethodName.Length > 0)
				throw (new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed."));
			asyncMethodName = "PutValueAsync";
			return System.Threading.Tasks.Task.Run(() => {
				Asn1Codec.MailException ce_ = null;
				try {
					this.obj.WriteValue(value, valueType);
				}
				catch (Asn1Codec.MailException e1) { ce_ = e1; }
				finally {
					asyncMethodName = "";
					if (PutValueCompleted != null) {
						JsonAsyncCompletedEventArgs e2 = new JsonAsyncCompletedEventArgs();
						if (ce_ != null) {
							e2._ErrorCode = ce_.ErrorCode();
							e2._Description = ce_.GetDescription();
						}
						PutValueCompleted(this, e2);
					}
				}
			});
		}

		/// <summary>Removes the current element.</summary>
		public void Remove() {
			if (!this.rtk_pass) {
				DoLicenseCheck();
				this.rtk_pass = true;
			}
			try { this.obj.ClearBuffers(); }
			catch (Asn1Codec.MailException e) { throw new IPWorksJsonException(e); }
		}
		/// <summary>Removes the current element.</summary>
		public System.Threading.Tasks.Task RemoveAsync() {
			if (!this.rtk_pass) {
				DoLicenseCheck();
				this.rtk_pass = true;
			}
			if (asyncMethodName.Length > 0)
				throw (new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed."));
			asyncMethodName = "RemoveAsync";
			return System.Threading.Tasks.Task.Run(() => {
				Asn1Codec.MailException ce_ = null;
				try {
					this.obj.ClearBuffers();
				}
				catch (Asn1Codec.MailException e1) { ce_ = e1; }
				finally {
					asyncMethodName = "";
					if (RemoveCompleted != null) {
						JsonAsyncCompletedEventArgs e2 = new JsonAsyncCompletedEventArgs();
						if (ce_ != null) {
							e2._ErrorCode = ce_.ErrorCode();
							e2._Description = ce_.GetDescription();
						}
						RemoveCompleted(this, e2);
					}
				}
			});
		}

		/// <summary>Resets the current component.</summary>
		public void Reset() {
			if (!this.rtk_pass) {
				DoLicenseCheck();
				this.rtk_pass = true;
			}
			try { this.obj.Reset(); }
			catch (Asn1Codec.MailException e) { throw new IPWorksJsonException(e); }
		}
		/// <summary>Saves the object model to the OutputData property.</summary>
		public void Save() {
			if (!this.rtk_pass) {
				DoLicenseCheck();
				this.rtk_pass = true;
			}
			try { this.obj.CloseDocument(); }
			catch (Asn1Codec.MailException e) { throw new IPWorksJsonException(e); }
		}
		/// <summary>Saves the object model to the OutputData property.</summary>
		public System.Threading.Tasks.Task SaveAsync() {
			if (!this.rtk_pass) {
				DoLicenseCheck();
				this.rtk_pass = true;
			}
			if (asyncMethodName.Length > 0)
				throw (new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed."));
			asyncMethodName = "SaveAsync";
			return System.Threading.Tasks.Task.Run(() => {
				Asn1Codec.MailException ce_ = null;
				try {
					this.obj.CloseDocument();
				}
				catch (Asn1Codec.MailException e1) { ce_ = e1; }
				finally {
					asyncMethodName = "";
					if (SaveCompleted != null) {
						JsonAsyncCompletedEventArgs e2 = new JsonAsyncCompletedEventArgs();
						if (ce_ != null) {
							e2._ErrorCode = ce_.ErrorCode();
							e2._Description = ce_.GetDescription();
						}
						SaveCompleted(this, e2);
					}
				}
			});
		}

		/// <summary>The input stream to read the JSON document from.</summary>
		public void SetInputStream(System.IO.Stream inputStream) {
			if (!this.rtk_pass) {
				DoLicenseCheck();
				this.rtk_pass = true;
			}
			try { this.obj.SetInputStream(Support.StreamAdapter.FromStream(inputStream)); }
			catch (Asn1Codec.MailException e) { throw new IPWorksJsonException(e); }
		}
		/// <summary>The input stream to read the JSON document from.</summary>
		public System.Threading.Tasks.Task SetInputStreamAsync(System.IO.Stream inputStream) {
			if (!this.rtk_pass) {
				DoLicenseCheck();
				this.rtk_pass = true;
			}
			if (asyncMethodName.Length > 0)
				throw (new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed."));
			asyncMethodName = "SetInputStreamAsync";
			return System.Threading.Tasks.Task.Run(() => {
				Asn1Codec.MailException ce_ = null;
				try {
					this.obj.SetInputStream(Support.StreamAdapter.FromStream(inputStream));
				}
				catch (Asn1Codec.MailException e1) { ce_ = e1; }
				finally {
					asyncMethodName = "";
					if (SetInputStreamCompleted != null) {
						JsonAsyncCompletedEventArgs e2 = new JsonAsyncCompletedEventArgs();
						if (ce_ != null) {
							e2._ErrorCode = ce_.ErrorCode();
							e2._Description = ce_.GetDescription();
						}
						SetInputStreamCompleted(this, e2);
					}
				}
			});
		}

		/// <summary>Sets the name for any upcoming objects or properties.</summary>
		public void SetName(string name) {
			if (!this.rtk_pass) {
				DoLicenseCheck();
				this.rtk_pass = true;
			}
			try { this.obj.WriteEncodedName((string) name); }
			catch (Asn1Codec.MailException e) { throw new IPWorksJsonException(e); }
		}
		/// <summary>Sets the name for any upcoming objects or properties.</summary>
		public System.Threading.Tasks.Task SetNameAsync(string name) {
			if (!this.rtk_pass) {
				DoLicenseCheck();
				this.rtk_pass = true;
			}
			if (asyncMethodName.Length > 0)
				throw (new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed."));
			asyncMethodName = "SetNameAsync";
			return System.Threading.Tasks.Task.Run(() => {
				Asn1Codec.MailException ce_ = null;
				try {
					this.obj.WriteEncodedName(name);
				}
				catch (Asn1Codec.MailException e1) { ce_ = e1; }
				finally {
					asyncMethodName = "";
					if (SetNameCompleted != null) {
						JsonAsyncCompletedEventArgs e2 = new JsonAsyncCompletedEventArgs();
						if (ce_ != null) {
							e2._ErrorCode = ce_.ErrorCode();
							e2._Description = ce_.GetDescription();
						}
						SetNameCompleted(this, e2);
					}
				}
			});
		}

		/// <summary>The stream into which processed XML will be written.</summary>
		public void SetOutputStream(System.IO.Stream outputStream) {
			if (!this.rtk_pass) {
				DoLicenseCheck();
				this.rtk_pass = true;
			}
			try { this.obj.SetOutputStream(Support.StreamAdapter.FromStream(outputStream)); }
			catch (Asn1Codec.MailException e) { throw new IPWorksJsonException(e); }
		}
		/// <summary>The stream into which processed XML will be written.</summary>
		public System.Threading.Tasks.Task SetOutputStreamAsync(System.IO.Stream outputStream) {
			if (!this.rtk_pass) {
				DoLicenseCheck();
				this.rtk_pass = true;
			}
			if (asyncMethodName.Length > 0)
				throw (new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed."));
			asyncMethodName = "SetOutputStreamAsync";
			return System.Threading.Tasks.Task.Run(() => {
				Asn1Codec.MailException ce_ = null;
				try {
					this.obj.SetOutputStream(Support.StreamAdapter.FromStream(outputStream));
				}
				catch (Asn1Codec.MailException e1) { ce_ = e1; }
				finally {
					asyncMethodName = "";
					if (SetOutputStreamCompleted != null) {
						JsonAsyncCompletedEventArgs e2 = new JsonAsyncCompletedEventArgs();
						if (ce_ != null) {
							e2._ErrorCode = ce_.ErrorCode();
							e2._Description = ce_.GetDescription();
						}
						SetOutputStreamCompleted(this, e2);
					}
				}
			});
		}

		/// <summary>Sets the value of the current element.</summary>
		public void SetValue(string value, int valueType) {
			if (!this.rtk_pass) {
				DoLicenseCheck();
				this.rtk_pass = true;
			}
			try { this.obj.WriteChars((string) value, (int) valueType); }
			catch (Asn1Codec.MailException e) { throw new IPWorksJsonException(e); }
		}
		/// <summary>Sets the value of the current element.</summary>
		public System.Threading.Tasks.Task SetValueAsync(string value, int valueType) {
			if (!this.rtk_pass) {
				DoLicenseCheck();
				this.rtk_pass = true;
			}
			if (asyncMethodName.Length > 0)
				throw (new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed."));
			asyncMethodName = "SetValueAsync";
			return System.Threading.Tasks.Task.Run(() => {
				Asn1Codec.MailException ce_ = null;
				try {
					this.obj.WriteChars(value, valueType);
				}
				catch (Asn1Codec.MailException e1) { ce_ = e1; }
				finally {
					asyncMethodName = "";
					if (SetValueCompleted != null) {
						JsonAsyncCompletedEventArgs e2 = new JsonAsyncCompletedEventArgs();
						if (ce_ != null) {
							e2._ErrorCode = ce_.ErrorCode();
							e2._Description = ce_.GetDescription();
						}
						SetValueCompleted(this, e2);
					}
				}
			});
		}

		/// <summary>Marks the start of an array.</summary>
		public void StartArray() {
			if (!this.rtk_pass) {
				DoLicenseCheck();
				this.rtk_pass = true;
			}
			try { this.obj.WriteStartArray(); }
			catch (Asn1Codec.MailException e) { throw new IPWorksJsonException(e); }
		}
		/// <summary>Marks the start of an array.</summary>
		public System.Threading.Tasks.Task StartArrayAsync() {
			if (!this.rtk_pass) {
				DoLicenseCheck();
				this.rtk_pass = true;
			}
			if (asyncMethodName.Length > 0)
				throw (new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed."));
			asyncMethodName = "StartArrayAsync";
			return System.Threading.Tasks.Task.Run(() => {
				Asn1Codec.MailException ce_ = null;
				try {
					this.obj.WriteStartArray();
				}
				catch (Asn1Codec.MailException e1) { ce_ = e1; }
				finally {
					asyncMethodName = "";
					if (StartArrayCompleted != null) {
						JsonAsyncCompletedEventArgs e2 = new JsonAsyncCompletedEventArgs();
						if (ce_ != null) {
							e2._ErrorCode = ce_.ErrorCode();
							e2._Description = ce_.GetDescription();
						}
						StartArrayCompleted(this, e2);
					}
				}
			});
		}

		/// <summary>Marks the start of an object.</summary>
		public void StartObject() {
			if (!this.rtk_pass) {
				DoLicenseCheck();
				this.rtk_pass = true;
			}
			try { this.obj.WriteStartObject(); }
			catch (Asn1Codec.MailException e) { throw new IPWorksJsonException(e); }
		}
		/// <summary>Marks the start of an object.</summary>
		public System.Threading.Tasks.Task StartObjectAsync() {
			if (!this.rtk_pass) {
				DoLicenseCheck();
				this.rtk_pass = true;
			}
			if (asyncMethodName.Length > 0)
				throw (new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed."));
			asyncMethodName = "StartObjectAsync";
			return System.Threading.Tasks.Task.Run(() => {
				Asn1Codec.MailException ce_ = null;
				try {
					this.obj.WriteStartObject();
				}
				catch (Asn1Codec.MailException e1) { ce_ = e1; }
				finally {
					asyncMethodName = "";
					if (StartObjectCompleted != null) {
						JsonAsyncCompletedEventArgs e2 = new JsonAsyncCompletedEventArgs();
						if (ce_ != null) {
							e2._ErrorCode = ce_.ErrorCode();
							e2._Description = ce_.GetDescription();
						}
						StartObjectCompleted(this, e2);
					}
				}
			});
		}

		/// <summary>Checks if an XPath is valid for the JSON data.</summary>
		public bool TryXPath(string xpath) {
			if (!this.rtk_pass) {
				DoLicenseCheck();
				this.rtk_pass = true;
			}
			try { return this.obj.IsValidXmlName((string) xpath); }
			catch (Asn1Codec.MailException e) { throw new IPWorksJsonException(e); }
		}
		/// <summary>Checks if an XPath is valid for the JSON data.</summary>
		public System.Threading.Tasks.Task<bool> TryXPathAsync(string xpath) {
			if (!this.rtk_pass) {
				DoLicenseCheck();
				this.rtk_pass = true;
			}
			if (asyncMethodName.Length > 0)
				throw (new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed."));
			asyncMethodName = "TryXPathAsync";
			return System.Threading.Tasks.Task.Run(() => {
				Asn1Codec.MailException ce_ = null;
				bool ret_ = false;
				try {
					ret_ = this.obj.IsValidXmlName(xpath);
				}
				catch (Asn1Codec.MailException e1) { ce_ = e1; }
				finally {
					asyncMethodName = "";
					if (TryXPathCompleted != null) {
						JsonAsyncCompletedEventArgs e2 = new JsonAsyncCompletedEventArgs();
						if (ce_ != null) {
							e2._ErrorCode = ce_.ErrorCode();
							e2._Description = ce_.GetDescription();
						}
						TryXPathCompleted(this, e2);
					}
				}
				return ret_;
			});
		}

		//delegate/event maps

		/// <summary>Used to return characters between an XML tag.</summary>
		public delegate void OnCharactersHandler(object sender, JsonCharactersEventArgs e);
		public delegate void OnEndArrayCompletedHandler(object sender, JsonAsyncCompletedEventArgs e);
		/// <summary>Fires when the end of a JSON document is encountered.</summary>
		public delegate void OnEndDocumentHandler(object sender, JsonEndDocumentEventArgs e);
		/// <summary>Fired when an end-element tag is encountered.</summary>
		public delegate void OnEndElementHandler(object sender, JsonEndElementEventArgs e);
		public delegate void OnEndObjectCompletedHandler(object sender, JsonAsyncCompletedEventArgs e);
		/// <summary>Fired when information about errors during data delivery is available.</summary>
		public delegate void OnErrorHandler(object sender, JsonErrorEventArgs e);
		public delegate void OnFlushCompletedHandler(object sender, JsonAsyncCompletedEventArgs e);
		public delegate void OnHasXPathCompletedHandler(object sender, JsonAsyncCompletedEventArgs e);
		/// <summary>Fired when a section of ignorable whitespace is encountered.</summary>
		public delegate void OnIgnorableWhitespaceHandler(object sender, JsonIgnorableWhitespaceEventArgs e);
		public delegate void OnInsertPropertyCompletedHandler(object sender, JsonAsyncCompletedEventArgs e);
		public delegate void OnInsertValueCompletedHandler(object sender, JsonAsyncCompletedEventArgs e);
		/// <summary>Fires with the JSON data being written.</summary>
		public delegate void OnJSONHandler(object sender, JsonJSONEventArgs e);
		public delegate void OnLoadSchemaCompletedHandler(object sender, JsonAsyncCompletedEventArgs e);
		public delegate void OnParseCompletedHandler(object sender, JsonAsyncCompletedEventArgs e);
		public delegate void OnPutNameCompletedHandler(object sender, JsonAsyncCompletedEventArgs e);
		public delegate void OnPutPropertyCompletedHandler(object sender, JsonAsyncCompletedEventArgs e);
		public delegate void OnPutRawCompletedHandler(object sender, JsonAsyncCompletedEventArgs e);
		public delegate void OnPutValueCompletedHandler(object sender, JsonAsyncCompletedEventArgs e);
		public delegate void OnRemoveCompletedHandler(object sender, JsonAsyncCompletedEventArgs e);
		public delegate void OnSaveCompletedHandler(object sender, JsonAsyncCompletedEventArgs e);
		public delegate void OnSetInputStreamCompletedHandler(object sender, JsonAsyncCompletedEventArgs e);
		public delegate void OnSetNameCompletedHandler(object sender, JsonAsyncCompletedEventArgs e);
		public delegate void OnSetOutputStreamCompletedHandler(object sender, JsonAsyncCompletedEventArgs e);
		public delegate void OnSetValueCompletedHandler(object sender, JsonAsyncCompletedEventArgs e);
		public delegate void OnStartArrayCompletedHandler(object sender, JsonAsyncCompletedEventArgs e);
		/// <summary>Fires when the start of a new JSON document is encountered.</summary>
		public delegate void OnStartDocumentHandler(object sender, JsonStartDocumentEventArgs e);
		/// <summary>Fired when a new element is encountered in the document.</summary>
		public delegate void OnStartElementHandler(object sender, JsonStartElementEventArgs e);
		public delegate void OnStartObjectCompletedHandler(object sender, JsonAsyncCompletedEventArgs e);
		public delegate void OnTryXPathCompletedHandler(object sender, JsonAsyncCompletedEventArgs e);
	}

}
