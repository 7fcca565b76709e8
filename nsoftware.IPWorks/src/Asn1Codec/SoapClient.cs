/*
 * Builds SOAP 1.1 or 1.2 request envelopes, posts them through the inherited HTTP client and
 * parses the reply with a DOM-building XML reader. Invoke, BuildRequest, SendRequest,
 * ParseLastResponse and Reset all run through PerformAction, which lets one action run at a time
 * under SyncRoot. It keeps errors rather than throwing them at once, then rethrows them from its
 * finally block. The request body is held as the inherited post data. BuildEnvelope fills it from
 * the method name, URI, namespaces, header XML and the parameter list. ParseSoapBody refills that
 * same parameter list from the children of the first body element, so request and response
 * parameters share one list. Fault and XPath accessors read whatever the reader last loaded.
 */
namespace Asn1Codec {
using System;
using Support;


	internal class SoapClient : HttpRequestClient2 {
		/// <summary>
		/// The error codes this class throws: 168 busy, 171 and 172 for a missing method name or
		/// URI, 173 for a SOAP fault in the reply, and 174 for an unknown parameter name.
		/// SetParameterCount throws 202 for a negative count.
		/// </summary>
		public const int BusyOperationCode = 168;
		public const int ParseErrorCode = 169;
		public const int InvalidResponseCode = 170;
		public const int MissingMethodNameCode = 171;
		public const int MissingMethodUriCode = 172;
		public const int SoapFaultCode = 173;
		public const int ParameterNotFoundCode = 174;
		private const int ActionNone = 0;
		private const int ActionInvoke = 1;
		private const int ActionReset = 2;
		private const int ActionBuildRequest = 3;
		private const int ActionSendRequest = 4;
		private const int ActionParseResponse = 5;
		/// <summary>
		/// GetResultValue switches on parameterEncoding: 0 escapes the element text, 1 returns it
		/// as is and 2 returns the element as XML. The constructor starts at 1.
		/// </summary>
		private const int ValueFormatText = 0;
		private const int ValueFormatXml = 1;

		/// <summary>
		/// Binary and non-escaped parameter values are copied into the envelope in pieces of at
		/// most this many bytes.
		/// </summary>
		private const int ChunkSize = 65536;
		/// <summary>
		/// Prefix used for Envelope, Header and Body when no added namespace matches the envelope
		/// URI.
		/// </summary>
		private const String DefaultEnvelopePrefix = "SOAP-ENV";
		private const String Soap11EnvelopeUri = "http://schemas.xmlsoap.org/soap/envelope/";
		private const String Soap12EnvelopeUri = "http://www.w3.org/2003/05/soap-envelope";
		private const String Soap11EncodingUri = "http://schemas.xmlsoap.org/soap/encoding/";
		private const String Soap12EncodingNone = "http://www.w3.org/2003/05/soap-envelope/encoding/none";
		public const int Soap11Version = 0;
		public const int Soap12Version = 1;
		public const int SoapAutoVersion = 2;
		/// <summary>
		/// Nonzero while an action runs. It is checked and set under SyncRoot and cleared in
		/// PerformAction's finally block.
		/// </summary>
		private int pendingAction;
		private int soapVersion;
		private LenientXmlReader xmlReader;
		private IHttpDownloadEvents events;
		private int parameterEncoding = 1;
		private String encodingStyle =  "http://schemas.xmlsoap.org/soap/encoding/";
		private string headerXml = "";
		private string methodName = "";
		private string methodUri = "";
		private string soapAction = "";
		private ObjectList parameters = new ObjectList();
		private string methodNamespacePrefix = "m";
		private string encodingStyleNamespacePrefix = "encodingStyle";
		private string methodAttributes = "";

		/// <summary>
		/// When false, Invoke leaves the reply unparsed; ParseLastResponse can parse it later.
		/// </summary>
		protected internal bool parseResponse = true;

		public SoapClient(Object target, Object context) : base(target, context) {
			if (target is IHttpDownloadEvents) {
				events = (IHttpDownloadEvents)(target);
			}

			SetTransferredDataLimit(0L);
			xmlReader = new LenientXmlReader(null, context);
			try {
				xmlReader._yK(true);
				// A DOM is built so the XPath lookups used by the fault getters and ParseSoapBody
				// can run over the loaded reply.
				xmlReader.SetBuildDom(true);
				SetParameterCount(0);
			}
			catch (MailException ) {
			}

			SetPreAuthenticate(true);
		}

		/// <summary>
		/// The XML reader is disposed before the base class handles the request.
		/// </summary>
		public override void HandleInterruptRequest(bool disposing) {
			if (xmlReader != null) {
				xmlReader.Dispose();
			}

			base.HandleInterruptRequest(disposing);
		}

		/// <summary>
		/// Returns the post data as UTF-8 text, which is the last built or set request body.
		/// </summary>
		public string GetRequestPacket() {
			return CodecUtilities.DecodeUtf8TrimNull(GetPostData());
		}

		protected internal override string ApplyOption(PropertyRequest request) {
			// These four options are handed to the XML reader, which returns the result.
			if (request.Matches("IgnoreBadAttributePrefixes") || request.Matches("IgnoreBadElementPrefixes") || request.Matches("CacheContent") || request.Matches("PreserveWhitespace")) {
				return xmlReader._KrA(request);
			}

			if (request.Matches("MethodNamespacePrefix")) {
				if (request.IsQuery()) {
					return methodNamespacePrefix;
				}

				methodNamespacePrefix = request.GetValue();
			}
			else if (request.Matches("EncodingStyleNamespacePrefix")) {
				if (request.IsQuery()) {
					return encodingStyleNamespacePrefix;
				}

				encodingStyleNamespacePrefix = request.GetValue();
			}
			else if (request.Matches("XSubTree") && request.IsQuery()) {
				return GetSubTreeXml();
			}
			else if (request.Matches("RequestPacket") && request.IsQuery()) {
				return GetRequestPacket();
			}
			else if (request.Matches("MethodAttributes")) {
				if (request.IsQuery()) {
					return methodAttributes;
				}

				methodAttributes = request.GetValue();
			}
			else if (request.Matches("ParseResponse")) {
				if (request.IsQuery()) {
					return (parseResponse).ToString();
				}

				parseResponse = request.GetBool();
			}
			else {
					return base.ApplyOption(request);
				}

			
			return "";
		}

		public void BuildRequest() {
			ExecuteAction(3);
		}

		public void ParseLastResponse() {
			ExecuteAction(5);
		}

		public override void Interrupt() {
			ExecuteAction(0);
		}

		public override void Reset() {
			ExecuteAction(2);
		}

		public void SendRequest() {
			ExecuteAction(4);
		}

		public void Invoke() {
			ExecuteAction(1);
		}

		/// <summary>
		/// Linear search by exact, case-sensitive name. The first match wins when names repeat, and
		/// 174 is thrown when none match.
		/// </summary>
		public string GetParameterValue(String name) {
			for (int  i = 0; i<parameters.GetCount(); i++) {
				SoapParameter  parameter = (SoapParameter )(parameters.GetItem(i));
				if (parameter.GetName().Equals(name)) {
					return parameter.GetValue();
				}
			}

			throw (new MailException(ParameterNotFoundCode, "The requested parameter was not found."));
		}

		/// <summary>
		/// Added namespaces are declared on the Envelope element by BuildEnvelope, and
		/// GetEnvelopePrefix searches them.
		/// </summary>
		public void AddNamespace(String prefix, String namespaceUri) {
			xmlReader._L8().Add(new NamespaceNode(namespaceUri, prefix));
		}

		public void AddParameter(String name, String value) {
			parameters.Add(new SoapParameter(name, value));
		}

		public void AddBinaryParameter(String name, byte[] data, int length) {
			parameters.Add(new SoapParameter(name, data, length));
		}

		public override int GetPendingAction() {
			return pendingAction;
		}

		public string GetSoapAction() {
			return soapAction;
		}

		public void SetSoapAction(String value) {
			soapAction = ((value!=null)?(value):"");
		}

		public string GetMethodName() {
			return methodName;
		}

		/// <summary>
		/// Changing the method name or URI rebuilds the SOAP action as uri#name. For example,
		/// "urn:calc" and "Add" give "urn:calc#Add". This replaces any action set earlier through
		/// SetSoapAction; when both are empty, the action is left alone.
		/// </summary>
		public void SetMethodName(String value) {
			methodName = ((value!=null)?(value):"");
			if (methodUri.Length>0 || methodName.Length>0) {
				soapAction = methodUri + "#" + methodName;
			}

		}

		public string GetMethodUri() {
			return methodUri;
		}

		public void SetMethodUri(String value) {
			methodUri = ((value!=null)?(value):"");
			if (methodUri.Length>0 || methodName.Length>0) {
				soapAction = methodUri + "#" + methodName;
			}

		}

		public int GetSoapVersion() {
			return soapVersion;
		}

		/// <summary>
		/// When switching to version 1, the encoding style is changed to the SOAP 1.2 "none" URI,
		/// but only if it still holds the SOAP 1.1 encoding URI. Switching back to 0 does not
		/// restore it.
		/// </summary>
		public void SetSoapVersion(int version) {
			soapVersion = version;
			if (version == 1 && encodingStyle.Equals(Soap11EncodingUri)) {
				encodingStyle = Soap12EncodingNone;
			}
		}

		public NamespaceNode GetNamespace(int index) {
			return xmlReader._1M(index);
		}

		public string GetSubTreeXml() {
			return xmlReader._6E();
		}

		public string GetResponseName() {
			return xmlReader._EE();
		}

		public ObjectList GetNamespaces() {
			return xmlReader._L8();
		}

		public int GetNamespaceCount() {
			return xmlReader._1nc();
		}

		public ObjectList GetParameters() {
			return parameters;
		}

		public int GetParameterCount() {
			return parameters.GetCount();
		}

		/// <summary>
		/// A negative count throws 202; zero empties the parameter list.
		/// </summary>
		private void SetParameterCount(int count) {
			if (count < 0) {
				throw (new MailException(202, "SOAPParamCount must be greater than or equal to 0."));
			}

			parameters.SetSize(count);
		}

		public void AddParameterObject(SoapParameter parameter) {
			parameters.Add(parameter);
		}

		public string GetXmlValue(String path) {
			return xmlReader._W1c(path);
		}

		public void RemoveParameter(int index) {
			parameters.RemoveAt(index);
		}

		public bool HasNamespace(String path) {
			return xmlReader._bS(path);
		}

		public bool HasNodePath(String path) {
			return xmlReader._EAA(path);
		}

		/// <summary>
		/// Returns an empty string when the list is empty or its first slot is null, so it never
		/// throws for a missing parameter.
		/// </summary>
		public string GetFirstParameterValue() {
			if ((parameters.GetCount()) == 0) {
				return "";
			}

			SoapParameter  parameter = (SoapParameter )(parameters.GetItem(0));
			if (parameter == null) {
				return "";
			}

			return parameter.GetValue();
		}

		public string GetEncodingStyle() {
			return encodingStyle;
		}

		public void SetEncodingStyle(String value) {
			encodingStyle = ((value!=null)?(value):"");
		}

		public string GetHeaderXml() {
			return headerXml;
		}

		public void SetHeaderXml(String value) {
			headerXml = ((value!=null)?(value):"");
		}

		/// <summary>
		/// Falls back to the post data when nothing has been received. ParseLastResponse after
		/// SetRawRequest therefore parses the raw text that was set.
		/// </summary>
		public string GetResponseXml() {
			byte[]  data = GetTransferredData();
			return CodecUtilities.DecodeUtf8TrimNull((data.Length != 0) ? data : GetPostData());
		}

		/// <summary>
		/// The string is stored as UTF-8 post data; null clears the body.
		/// </summary>
		public void SetRawRequest(String value) {
			SetPostData((value!=null)?(CodecUtilities.EncodeUtf8Direct(value)):(EmptyBytes.NoBytes));
		}

		public int GetParameterEncoding() {
			return parameterEncoding;
		}

		public void SetParameterEncoding(int encoding) {
			parameterEncoding = encoding;
		}

		public int GetResponseCount() {
			return xmlReader._z8();
		}

		public void SetElementIndex(int index) {
			xmlReader._TNB(index);
		}

		public ObjectList GetChildNodes() {
			return xmlReader.GetAttributes();
		}

		public ObjectList GetBodyElements() {
			return xmlReader._mTC();
		}

		public int GetNodeCount() {
			return xmlReader._xwC();
		}

		public string GetElementName() {
			return xmlReader._8g();
		}

		public XPathNode SelectNode(String path) {
			return xmlReader._XoB(path);
		}

		public string GetText() {
			return xmlReader._Muc();
		}

		public string GetNodeText() {
			return xmlReader._JY();
		}

		public bool HasXPath(String path) {
			return xmlReader._aYB(path);
		}

		public string GetNamespaceUri() {
			return xmlReader._TnA();
		}

		public void SelectPath(String path) {
			xmlReader.SetXPath(path);
		}

		public string GetSelectionName() {
			return xmlReader._MQC();
		}

		/// <summary>
		/// For example, element text "a&lt;b" gives "a&amp;lt;b" with encoding 0, "a&lt;b" with
		/// encoding 1, and "&lt;name&gt;a&lt;b&lt;/name&gt;" with encoding 2. Any other encoding
		/// value gives "".
		/// </summary>
		public string GetResultValue() {
			string  result = "";
			switch (parameterEncoding) {
				case 0 :
				{
						result = EscapeXml(xmlReader.GetCurrentText(), false);
						break;
					}

				case 1 :
				{
						result = xmlReader.GetCurrentText();
						break;
					}

				case 2 :
				{
						result = BuildElementXml();
						break;
					}

			}
			return result;
		}

		public string GetAttributeValue(String name) {
			return xmlReader._kGA(name);
		}

		public int GetChildCount() {
			return xmlReader._sF();
		}

		public string GetChildName(int index) {
			return xmlReader._8mb(index);
		}

		public string GetChildValue(int index) {
			return xmlReader._vlA(index);
		}

		/// <summary>
		/// Wraps the current element's text in tags named after it, without escaping the text. For
		/// example, name "sum" and text "5" give "&lt;sum&gt;5&lt;/sum&gt;", and empty text gives
		/// "&lt;sum/&gt;".
		/// </summary>
		public string BuildElementXml() {
			if (xmlReader.GetCurrentText().Length>0) {
				return "<" + xmlReader._8g() + ">" + xmlReader.GetCurrentText() + "</" + xmlReader._8g() + ">";
			}
			else {
				return "<" + xmlReader._8g() + "/>";
			}
		}

		public string GetEnvelopeNamespace() {
			if (GetSoapVersion() == 1) {
				return Soap12EnvelopeUri;
			}

			return Soap11EnvelopeUri;
		}

		/// <summary>
		/// Version 1 puts the SOAP action into the content type. For any other version, the action
		/// travels in the SOAPAction header only when the version is exactly 0.
		/// </summary>
		public string GetContentType2() {
			if (GetSoapVersion() == 1) {
				return "application/soap+xml; action=\"" + soapAction + "\";charset=UTF-8";
			}

			return "text/xml;charset=UTF-8";
		}

		public override void ExecuteAction(int action) {
			PerformAction(action);
		}

		/// <summary>
		/// Escapes &amp;, &lt; and &gt;, and double quotes only when escapeQuotes is true; every
		/// other character is copied. For example, "a&amp;\"b" with false gives "a&amp;amp;\"b".
		/// </summary>
		private static String EscapeXml(String text, bool escapeQuotes) {
			TextBuilder  builder = new TextBuilder();
			for (int i = 0; i < text.Length; i++) {
				char c = text[i];
				switch (c) {
					case '\t' :
					case '\n' :
					case '\r' :
					case ' ' :
					{
							builder.Append(c);
							break;
						}

					case '<' :
					{
							builder.Append("&lt;");
							break;
						}

					case '>' :
					{
							builder.Append("&gt;");
							break;
						}

					case '&' :
					{
							builder.Append("&amp;");
							break;
						}

					case '"' :
					{
							if (escapeQuotes) {
								builder.Append("&quot;");
							} else {
							builder.Append(c);
							}

							break;
						}

					default :
					{
							builder.Append(c);
							break;
						}

				}
			}

			return builder.GetText();
		}

		/// <summary>
		/// Action 0 interrupts without taking the lock. Any other action fails with 168 if one is
		/// already running.
		/// </summary>
		private void PerformAction(int action) {
			if (action == 0) {
				RaiseInterrupt();
				return;
			}

			lock(SyncRoot) {
				if (pendingAction != 0) {
					throw (new MailException(BusyOperationCode, "Busy performing current operation."));
				}

				// Session state is reset under the same lock that claims pendingAction.
				ResetSession();
				pendingAction = action;
			}

			try {
				switch (action) {
					case 1 :
					{
							// Invoke builds the envelope from the current fields and then posts it
							// through the base client's action 2.
							BuildEnvelope();
							try {
								base.ExecuteAction(2);
							}
							catch (MailException  error) {
								// On HTTP errors 151 or 163 with an XML content type, the reply
								// body is copied into the post data and parsed, so fault details
								// can be read. If the body holds a Fault, ParseSoapBody throws 173
								// and that error is kept instead of the HTTP error.
								if (error.ErrorCode() == 151 || error.ErrorCode() == 163) {
									if (GetResponseContentType().IndexOf("xml", System.StringComparison.Ordinal)>=0) {
										SetPostData(GetTransferredData());
										ParseSoapBody();
									}
								}

								// Otherwise the original HTTP error goes on to the outer catch,
								// which keeps it.
								throw (error);
							}

							// Parsing can throw 173 for a fault reply; the outer catch keeps that
							// error as well.
							if (parseResponse) {
								ParseSoapBody();
							}

							break;
						}

					case 2 :
					{
							// Reset empties the request body, the reader's loaded document and the
							// parameter list before resetting the base client.
							SetPostData(EmptyBytes.NoBytes);
							xmlReader.ResetState();
							SetParameterCount(0);
							base.ExecuteAction(4);
							break;
						}

					case 3 :
					{
							BuildEnvelope();
							break;
						}

					case 4 :
					{
							// SendRequest posts the current post data as it stands, without
							// rebuilding the envelope. After a successful send, the post data is
							// cleared, so GetResponseXml then returns the received data.
							try {
								base.ExecuteAction(2);
							}
							catch (MailException  error) {
								if (error.ErrorCode() == 151 || error.ErrorCode() == 163) {
									if (GetResponseContentType().IndexOf("xml", System.StringComparison.Ordinal)>=0) {
										SetPostData(GetTransferredData());
										ParseSoapBody();
									}
								}

								throw (error);
							}

							SetPostData(EmptyBytes.NoBytes);
							break;
						}

					case 5 :
					{
							ParseSoapBody();
							break;
						}

				}
				return;
			}
			catch (MailException  error) {
				SetPostData(EmptyBytes.NoBytes);
				KeepError(error);
				return;
			}
			finally {
				// pendingAction is cleared before the kept error is rethrown, so the client is
				// idle again when the caller sees the exception. A code 201 error first triggers
				// extra handling.
				lock (SyncRoot) {
					pendingAction = 0;
					if (BackgroundError != null) {
						if (BackgroundError.ErrorCode() == 201) {
							_SFb();
						}

						ThrowKeptError();
					}
				}
			}
		}

		/// <summary>
		/// The SOAPAction header is added only for SOAP 1.1. Version 1 uses the content type's
		/// action parameter instead, and version 2 gets neither.
		/// </summary>
		protected internal override void OnBuildHeaders(TextBuilder headers) {
			if (GetSoapVersion() == 0) {
				headers.Append("SOAPAction: " + soapAction + CrLfText);
			}
		}

		private string GetEnvelopePrefix() {
			String envelopeUri = GetEnvelopeNamespace();
			for (int i = 0; i<GetNamespaces().GetCount(); i++) {
				NamespaceNode  ns = (NamespaceNode )(GetNamespaces().GetItem(i));
				// The match ignores case. For example, after AddNamespace("soap", the SOAP 1.1
				// envelope URI), the envelope is written as soap:Envelope.
				if (CodecUtilities.EqualsIgnoreCase(envelopeUri, ns.GetNamespaceUri())) {
					return ns.GetPrefix();
				}
			}

			return DefaultEnvelopePrefix;
		}

		protected internal void AddTypedParameter(String name, String parameterType, String value) {
			AddParameterObject(new SoapParameter(name, value, parameterType));
		}

		/// <summary>
		/// Requires a method name (171) and a method URI (172). The content type is set here only
		/// when the caller has not set one.
		/// </summary>
		protected internal void BuildEnvelope() {
			if (methodName.Length==0) {
				throw (new MailException(MissingMethodNameCode, "No method name. Please specify a valid MethodName."));
			}

			if (methodUri.Length==0) {
				throw (new MailException(MissingMethodUriCode, "No method URI. Please specify a valid MethodURI."));
			}

			if (CodecUtilities.IsNullOrEmpty(GetContentType())) {
				SetContentType(GetContentType2());
			}

			String prefix = GetEnvelopePrefix();
			String envelopeUri = GetEnvelopeNamespace();
			ByteBuffer  buffer = new ByteBuffer();
			buffer._rGB("UTF-8");
			buffer.AppendString("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
			// The envelope namespace is always declared on the root element with the chosen
			// prefix.
			buffer.AppendString("<" + prefix + ":Envelope xmlns:" + prefix + "=\"" + envelopeUri + "\"");
			if (encodingStyle.Length>0) {
				// With default settings this writes SOAP-ENV:encodingStyle="..." with the SOAP 1.1
				// encoding URI; an empty encoding style leaves the attribute out.
				buffer.AppendString(" " + prefix + ":" + encodingStyleNamespacePrefix + "=\"" + encodingStyle + "\"");
			}

			// Added namespaces that match the envelope URI are skipped because the root
			// declaration above already covers them.
			for (int i = 0; i<xmlReader._1nc(); i++) {
				NamespaceNode  ns = xmlReader._1M(i);
				if (!ns.MatchesNamespace(envelopeUri)) {
					buffer.AppendString(" xmlns:" + ns.GetPrefix() + "=\"" + ns.GetNamespaceUri() + "\"");
				}
			}

			buffer.AppendString(">");
			// Header XML is inserted verbatim, without escaping, and the Header element is left
			// out when it is empty.
			if (headerXml.Length>0) {
				buffer.AppendString("<" + prefix + ":Header>" + headerXml + "</" + prefix + ":Header>");
			}

			// With the defaults, the method element comes out as <m:Add xmlns:m="urn:calc">. An
			// empty method prefix gives <Add xmlns="urn:calc">.
			buffer.AppendString("<" + prefix + ":Body><");
			if (methodNamespacePrefix.Length>0) {
				buffer.AppendString(methodNamespacePrefix + ":");
			}

			buffer.AppendString(methodName);
			if (methodUri.Length>0) {
				buffer.AppendString(" xmlns");
				if (methodNamespacePrefix.Length>0) {
					buffer.AppendString(":" + methodNamespacePrefix);
				}

				buffer.AppendString("=\"" + methodUri + "\"");
			}

			// Extra method attributes are added verbatim, with a separating space added only if
			// the text lacks a leading one.
			if (methodAttributes!=null && methodAttributes.Length>0) {
				if (!methodAttributes.StartsWith(" ", System.StringComparison.Ordinal)) {
					buffer.AppendString(" ");
				}

				buffer.AppendString(methodAttributes);
			}

			buffer.AppendString(">");
			// Null slots, such as those left by SetParameterCount, are skipped. Each other
			// parameter becomes one child element named after it, and a null name becomes an empty
			// one.
			for (int index = 0; index<parameters.GetCount(); index++) {
				SoapParameter  parameter = (SoapParameter )(parameters.GetItem(index));
				if (parameter!=null) {
					String name = parameter.GetName();
					if (name==null) {
						name = "";
					}

					String attributes = parameter.GetParameterType();
					if (attributes==null) {
						attributes = "";
					}
					else if (attributes.Length>0) {
					// Type attributes are escaped, quotes excluded, only for encoding 1; with
					// other encodings they are written as given.
					if (parameterEncoding == 1) {
						attributes = EscapeXml(attributes, false);
					}

					attributes = " " + attributes;
					}

					buffer.AppendString("<" + name + attributes + ">");
					int length = parameter.GetLength();
					// A parameter with no bytes gives an empty element such as <x></x>.
					if (length == 0) {
						buffer.AppendString("");
					}
					else if (parameterEncoding == 0) {
						String  value = parameter.GetValue();
						value = EscapeXml(value, false);
						buffer.AppendString(value);
					}
					else {
						int offset = 0;
						int remaining = length;
						while (remaining > 0) {
							// For example, a 150000-byte value is copied in pieces of 65536, 65536
							// and 18928 bytes.
							int chunk = ((remaining > ChunkSize) ? ChunkSize : remaining);
							buffer.Append(parameter.GetBytesChunk(offset, chunk));
							remaining -= chunk;
							offset += chunk;
						}
					}

					buffer.AppendString("</" + name + ">");
				}
			}

			// The closing tag uses the same prefix choice as the opening tag so the two always
			// match.
			if (methodNamespacePrefix.Length>0) {
				buffer.AppendString("</" + methodNamespacePrefix + ":");
			}
			else {
			buffer.AppendString("</");
			}

			buffer.AppendString(methodName + "></" + prefix + ":Body>");
			buffer.AppendString("</" + prefix + ":Envelope>");
			// The finished UTF-8 envelope becomes the post data that the send action posts.
			SetPostData(buffer.ToArray());
		}

		protected internal void LoadResponseXml() {
			xmlReader._PTb(GetResponseXml(), false);
		}

		/// <summary>
		/// Loads the reply XML, then either throws 173 when the body holds a Fault or rebuilds the
		/// parameter list from the reply.
		/// </summary>
		protected internal void ParseSoapBody() {
			LoadResponseXml();
			// The reader is left pointing at the Fault element before the throw.
			if (xmlReader._aYB("/Envelope/Body/Fault")) {
				xmlReader.SetXPath("/Envelope/Body/Fault");
				throw (new MailException(SoapFaultCode, "SOAP Fault. See the FaultCode or FaultString property for details."));
			}

			// Request parameters are dropped before the reply is read, so after a call the list
			// holds only response values.
			SetParameterCount(0);
			// With no element inside Body, the list stays empty and no error is raised.
			if (!xmlReader._EAA("/Envelope/Body/[1]")) {
				return;
			}

			// The XPath child index starts at 1. The loop stops early at the first missing child,
			// even when the count is higher.
			for (int count = xmlReader._mTC()._PX(), i = 1; i <= count; i++) {
				if (!xmlReader._EAA("/Envelope/Body/[1]/[" + i + "]")) {
					break;
				}

				TextBuilder  attributes = new TextBuilder();
				bool first = true;
				// The element's attributes are joined with single spaces, using local names only.
				// For example, xsi:type="xsd:int" becomes type="xsd:int" in the parameter's type
				// text.
				for (int j = 0; j<xmlReader._69b._PX(); j++) {
					PrefixedAttribute  attribute = (PrefixedAttribute )(xmlReader._69b._Bwb(j));
					if (!first) {
						attributes.Append(' ');
					}

					attributes.Append(attribute.GetLocalName()).Append("=\"").Append(attribute.GetValue()).Append("\"");
					first = false;
				}

				// Each response parameter takes the current element's name and text and the
				// attribute text built above.
				parameters.Add(new SoapParameter(xmlReader._8g(), xmlReader.GetCurrentText(), attributes.GetText()));
			}
		}

		/// <summary>
		/// Every fault getter moves the reader's XPath selection as a side effect. Only version 1
		/// uses the SOAP 1.2 paths; versions 0 and 2 use the SOAP 1.1 ones.
		/// </summary>
		public string GetFaultCode() {
			string faultCode = "";
			if (GetSoapVersion() == 1) {
				if (xmlReader._aYB("/Envelope/Body/Fault/Code/Value")) {
					xmlReader.SetXPath("/Envelope/Body/Fault/Code/Value");
					faultCode = xmlReader.GetCurrentText();
					// For SOAP 1.2, a Subcode/Value next to Code/Value is appended after a space.
					// For example, "soap:Sender" and "m:BadInput" give "soap:Sender m:BadInput".
					if (xmlReader._aYB("../Subcode/Value")) {
						xmlReader.SetXPath("../Subcode/Value");
						faultCode = faultCode + " " + xmlReader.GetCurrentText();
					}
				}
			}
			else if (xmlReader._aYB("/Envelope/Body/Fault/faultcode")) {
				xmlReader.SetXPath("/Envelope/Body/Fault/faultcode");
				faultCode = xmlReader.GetCurrentText();
			}

			return faultCode;
		}

		public string GetFaultString() {
			if (GetSoapVersion() == 1) {
				if (xmlReader._aYB("/Envelope/Body/Fault/Reason/Text")) {
					xmlReader.SetXPath("/Envelope/Body/Fault/Reason/Text");
					return xmlReader.GetCurrentText();
				}
			}
			else if (xmlReader._aYB("/Envelope/Body/Fault/faultstring")) {
				xmlReader.SetXPath("/Envelope/Body/Fault/faultstring");
				return xmlReader.GetCurrentText();
			}

			return "";
		}

		public string GetFaultActor() {
			if (GetSoapVersion() == 1) {
				if (xmlReader._aYB("/Envelope/Body/Fault/Role")) {
					xmlReader.SetXPath("/Envelope/Body/Fault/Role");
					return xmlReader.GetCurrentText();
				}
			}
			else if (xmlReader._aYB("/Envelope/Body/Fault/faultactor")) {
				xmlReader.SetXPath("/Envelope/Body/Fault/faultactor");
				return xmlReader.GetCurrentText();
			}

			return "";
		}

		/// <summary>
		/// The detail paths differ only by case: Detail for version 1 and detail otherwise. An
		/// empty string is returned when the element is absent.
		/// </summary>
		public string GetFaultDetailCode() {
			if (GetSoapVersion() == 1) {
				if (xmlReader._aYB("/Envelope/Body/Fault/Detail/errorcode")) {
					xmlReader.SetXPath("/Envelope/Body/Fault/Detail/errorcode");
					return xmlReader.GetCurrentText();
				}
			}
			else if (xmlReader._aYB("/Envelope/Body/Fault/detail/errorcode")) {
				xmlReader.SetXPath("/Envelope/Body/Fault/detail/errorcode");
				return xmlReader.GetCurrentText();
			}

			return "";
		}

		public string GetFaultDetailString() {
			if (GetSoapVersion() == 1) {
				if (xmlReader._aYB("/Envelope/Body/Fault/Detail/errorstring")) {
					xmlReader.SetXPath("/Envelope/Body/Fault/Detail/errorstring");
					return xmlReader.GetCurrentText();
				}
			}
			else if (xmlReader._aYB("/Envelope/Body/Fault/detail/errorstring")) {
				xmlReader.SetXPath("/Envelope/Body/Fault/detail/errorstring");
				return xmlReader.GetCurrentText();
			}

			return "";
		}

		public override void RaiseConnected(int statusCode, String description) {
			if (events != null) {
				events.FireConnected(statusCode, description);
			}
		}

		public override void RaiseConnectionStatus(String connectionEvent, int statusCode, String description, String extra) {
			if (events != null) {
				events.FireConnectionStatus(connectionEvent, statusCode, description);
			}
		}

		public override void FireRedirect(String location, bool[] accept) {
			if (events != null) {
				events.FireRedirect(location, accept);
			}
		}

		/// <summary>
		/// The base class handles the disconnect before the event is raised.
		/// </summary>
		public override void RaiseDisconnected(int statusCode, String description) {
			base.RaiseDisconnected(statusCode, description);
			if (events != null) {
				events.FireDisconnected(statusCode, description);
			}
		}

		public override void FireHeader(String field, String value) {
			if (events != null) {
				events.FireHeader(field, value);
			}
		}

		public override void FireSetCookie(String name, String value, String expires, String domain, String path, bool secure) {
			if (events != null) {
				events.FireSetCookie(name, value, expires, domain, path, secure);
			}
		}

		/// <summary>
		/// Transfer start, progress and end events are raised only for direction 1; events for
		/// direction 0 are dropped.
		/// </summary>
		public override void OnProgress(int direction) {
			if (direction == 1 && events != null) {
				events.FireStartTransfer(direction);
			}
		}

		public override void OnData(int direction, long bytesTransferred, byte[] data) {
			if (direction == 1 && events != null) {
				// The percentage comes from the progress tracker kept for that direction.
				events.FireTransfer(direction, bytesTransferred, ProgressTrackers[direction].GetPercent(bytesTransferred));
			}
		}

		public override void OnFinished(int direction) {
			if (direction == 1 && events != null) {
				events.FireEndTransfer(direction);
			}
		}

		public override void OnError(int errorCode, String description) {
			if (events != null) {
				events.FireError(errorCode, description);
			}
		}

		public override void RaiseLog(int logLevel, String message, String logType) {
			if (events != null) {
				events.FireLog(logLevel, message, logType);
			}
		}
	}

}
