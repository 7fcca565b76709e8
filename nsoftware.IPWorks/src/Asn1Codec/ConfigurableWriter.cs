/*
 * Wraps a LenientXmlReader for parsing and an XmlStreamWriter for output behind one object, and
 * passes parser callbacks on to an optional IXmlContentEvents listener. ReadInput takes input from
 * a named file, a caller-supplied stream or a string, in that order of priority, and feeds it to
 * the reader. Output is configured lazily: the first write call runs EnsureOutput, which applies
 * the file, stream and close settings and may emit the XML declaration. FinishWriting ends the
 * document and re-arms that setup for the next write. GetProperty handles named configuration
 * settings as queries or sets, and most of them are delegated to the reader or the writer.
 */
using Support;
using System.IO;
using System.Text;

namespace Asn1Codec {
	//Implementation of XMLWriter
	internal class ConfigurableWriter : EmptyBytes, IFileCommands, IErrorReporter {

		//Other objects we make use of
		private WriterSettings settings= new WriterSettings(); //context for the output

		//General Properties
		private string inputText = ""; //the XML to process
		/// <summary>
		/// Given its file, stream and close settings only inside EnsureOutput, just before the
		/// first write.
		/// </summary>
		private XmlStreamWriter writer;
		private System.Text.StringBuilder outputBuffer= new System.Text.StringBuilder(); //contents of the document, if ContentsFile is not set
		private string inputFileName = ""; //A file containing the XML to process
		private string outputFileName = ""; //The output file
		/// <summary>
		/// Applies only to a stream supplied through SetInputStream; a stream opened from
		/// inputFileName is always closed.
		/// </summary>
		private bool closeInputStream = true; // Indicates whether or not to close the InputStream after the process is complete
		/// <summary>
		/// Passed to the writer each time EnsureOutput configures output; set through the
		/// CloseStream or CloseOutputStreamAfterProcess property.
		/// </summary>
		private bool closeOutputStream = true; // Indicates whether or not to close the OutputStream or Writer once the process is complete
		/// <summary>
		/// Together with a non-empty version in settings, decides whether EnsureOutput writes a
		/// declaration.
		/// </summary>
		private bool includeDeclaration = true; //Indicates whether or not to include an XML Declaration

		//Private vars
		private bool overwrite = false; //A bool indicating whether or not to overwrite the output file
		/// <summary>
		/// Decided afresh on each ReadInput call from where the input came from.
		/// </summary>
		private bool closeInput = false; //True if the input stream must be closed after reading
		private StreamAdapter inputStream = null; //the input stream
		private StreamAdapter outputStream = null; //the output stream
		/// <summary>
		/// False until the first write after construction, ResetState or FinishWriting;
		/// EnsureOutput uses it to configure output only once per document.
		/// </summary>
		private bool outputOpened= false; //true once the output has been set up
		/// <summary>
		/// Stays null when the listener does not implement IXmlContentEvents, and every callback
		/// below then does nothing.
		/// </summary>
		private IXmlContentEvents events = null;
		private LenientXmlReader reader;
		//The Default Constructor
		public ConfigurableWriter(object listener, object owner):base(owner) {
			if(listener is IXmlContentEvents) {
				events=  (IXmlContentEvents) listener;
			}
			reader = new LenientXmlReader(this, owner);
			writer= new XmlStreamWriter(this, owner);

			try {
				ResetState();
			} catch (MailException ex) {
			}
		}

		/// <summary>
		/// The flag is pushed to reader and writer before the base class records it.
		/// </summary>
		public override void SetAutoFlush(bool value) {
			reader._7eB(value);
			writer._7eB(value);
			base.SetAutoFlush(value);
		}

		//-------------- XPathWriter specific data members and methods --------------

		public bool HasErrors() {
			return reader._WT();
		}
		public void SetFlushPending(bool value) {
			reader.SetBuildDom(value);
		}
		public string GetInputText() {
			return inputText;
		}
		public void SetInputText(string value) {
			inputText= value;
		}
		/// <summary>
		/// Reads whatever the writer has produced so far, decoded through
		/// CodecUtilities.DecodeUtf8TrimNull.
		/// </summary>
		public string GetEncodedText() {
			return CodecUtilities.DecodeUtf8TrimNull(writer.GetOutputBytes());
		}
		public void SetOutputBuffer(string value) {
			// Replaces the builder rather than appending to the old contents.
			outputBuffer = new StringBuilder();
			outputBuffer.Append(value);
		}
		public string GetInputFileName() {
			return inputFileName;
		}
		public void SetInputFileName(string value) {
			inputFileName= value;
		}
		public string GetOutputFileName() {
			return outputFileName;
		}
		public void SetOutputFileName(string value) {
			outputFileName= value;
		}
		public bool GetOverwrite() {
			return overwrite;
		}
		public void SetOverwrite(bool value) {
			overwrite= value;
		}
		public bool HasContent() {
			return reader._SBc();
		}
		public void SetIndentState(bool value) {
			reader._yK(value);
		}
		public int GetElementDepth() {
			return reader._xwC();
		}
		public ObjectList GetNamespaces() {
			return reader._mTC();
		}
		public ObjectList CreateNamespaceList() {
			return new ObjectList();
		}
		public string GetNameString() {
			return reader._8g();
		}
		public void ValidateVersion(string value) {
			if (!(CodecUtilities.IsNullOrEmpty(value))) {
				throw new MailException(_ty, "Not yet implemented.");
			}
		}
		public XPathNode GetRootNode() {
			return reader._eSb;
		}
		public string GetLocalNameValue() {
			return reader._JY();
		}
		public string GetPrefix() {
			return reader._TnA();
		}
		public void SetValue(string value) {
			reader.SetXPath(value);
		}
		public string GetValue() {
			return reader._6E();
		}
		public string GetNamespaceUri() {
			return reader.GetCurrentText();
		}
		public void ValidateEncodingName(string value) {
			if (!(CodecUtilities.IsNullOrEmpty(value))) {
				throw new MailException(_ty, "Not yet implemented.");
			}
		}
		public string GetLastPrefix() {
			return reader._Muc();
		}
		public void ValidateDoctypeName(string value) {
			if (!(CodecUtilities.IsNullOrEmpty(value))) {
				throw new MailException(_ty, "Not yet implemented.");
			}
		}
		public string GetNodeName() {
			return reader._MQC();
		}
		public void ValidatePublicId(string value) {
			if (!(CodecUtilities.IsNullOrEmpty(value))) {
				throw new MailException(_ty, "Not yet implemented.");
			}
		}

		public ObjectList GetSizeList() {
			return reader._L8();
		}
		public ObjectList GetStructure() {
			return reader.GetAttributes();
		}

		public WriterSettings GetWriterSettings() {
			return settings;
		}
		public void SetWriterSettings(WriterSettings value) {
			settings= value;
		}

		/// <summary>
		/// Settings are reset in place, so a WriterSettings object given to SetWriterSettings is
		/// changed too. The input and output streams and the two close-stream flags are not reset
		/// and carry over.
		/// </summary>
		public void ResetState() {
			inputText= "";
			outputBuffer= new System.Text.StringBuilder();
			inputFileName= "";
			outputFileName= "";
			settings.ResetDefaults();
			overwrite= false;
			closeInput= false;
			outputOpened = false;
			includeDeclaration= true;
			reader._LMA();
			writer.Reset();
		}

		/// <summary>
		/// If _0X reports a positive value for inputFileName, the file is opened and replaces any
		/// stream already set. Otherwise the set stream is read. The inputText string is parsed in
		/// one call only when neither is available.
		/// </summary>
		public void ReadInput() {
			if (this.inputStream != null || this._0X(this.inputFileName) > 0) {
				try {
					this.reader._LMA();
					if (this._0X(this.inputFileName) > 0) {
						// Opened here, so it is always closed in the finally block.
						this.inputStream = new Support.FileReadStream(this.inputFileName);
						this.closeInput = true;
					} else {
						this.closeInput = this.closeInputStream;
					}
					// Text is decoded with TextEncoder.EncodingName and passed to the reader in
					// pieces of up to 131072 characters. Piece boundaries are arbitrary, so markup
					// can be split between two Process calls.
					TextReader tr = SystemUtil.CreateTextReaderWithEncoding(this.inputStream, TextEncoder.EncodingName());
					char[] buffer = new char[131072];
					int bytesread = 0;

					while ((bytesread = tr.Read(buffer, 0, buffer.Length)) > 0) {
						string txt = new string(buffer, 0, bytesread);
						reader.Process(txt);
					}
				} catch (IOException e) {
					// The message names inputFileName, which is empty when reading from a caller's
					// stream.
					throw new MailException(ErrorRead, "Can't read file \"" + this.inputFileName + "\": " + MailException.GetMessageText(e));
				} finally {
					// After closing, inputStream is nulled, so a later ReadInput uses text or a
					// file unless a new stream is set; a stream that is kept open remains set.
					if (this.closeInput && this.inputStream != null) {
						try {
							this.inputStream.CloseAdapter();
						} catch (IOException e) {
						}
						this.inputStream = null;
					}
				}
			} else {
				this.reader.Process(this.inputText);
			}

		}

		/// <summary>
		/// Clearing outputOpened makes the next write run EnsureOutput again, so the overwrite
		/// check and the declaration happen again.
		/// </summary>
		public void FinishWriting() {
			writer.Finish();
			outputOpened= false;
		}

		public void WriteStartTag(string name, string namespaceUri) {
			// Every write method goes through EnsureOutput first, so whichever write comes first
			// opens and configures the output.
			EnsureOutput();
			writer.WriteStartElement(name, namespaceUri);
		}

		public void WriteEndTag() {
			EnsureOutput();
			writer.WriteEndElement();
		}

		public void WriteAttributeText(string name, string namespaceUri, string value) {
			EnsureOutput();
			writer.WriteAttributeString(name, namespaceUri, value);
		}

		public void WriteSimpleText(string text) {
			EnsureOutput();
			writer.WriteCData(text);
		}

		public void WriteRawString(string text) {
			EnsureOutput();
			writer.WriteComment(text);
		}

		public void WriteEntity(string name, string namespaceUri, string value) {
			EnsureOutput();
			writer.WriteElementString(name, namespaceUri, value);
		}

		public void WriteCDataSection(string text) {
			EnsureOutput();
			writer.WriteRaw(text);
		}

		public void WriteComment(string text) {
			EnsureOutput();
			writer.WriteString(text);
		}

		public void WriteDocumentType(string value) {
			throw new MailException(_ty, "Not yet implemented.");
		}

		public void StartCapture() {
			this.reader._Hp(true);
		}

		public void StopCapture() {
			this.reader._Hp(false);
		}

		public void WriteNotation(string value) {
			throw new MailException(_ty, "Not yet implemented.");
		}

		public void WriteInternalSubset(string value) {
			this.reader._i6b(value);
		}

		public void WriteEntityDeclaration(string value) {
			this.reader._SuA(value);
		}

		/// <summary>
		/// Used on the next ReadInput, but a non-empty input file name still takes priority.
		/// </summary>
		public void SetInputStream(StreamAdapter stream) {
			this.inputStream = stream;
		}

		public void SetOutputStream(StreamAdapter stream) {
			this.outputStream= stream;
		}

		public bool HasAttribute(string path) {
			return this.reader._aYB(path);
		}

		public bool HasElement(string path) {
			return this.reader._EAA(path);
		}

		public string ResolveNamespace(string prefix) {
			return this.reader._W1c(prefix);
		}

		public void FlushBuffer() {
			this.reader._Odb();
		}

		/// <summary>
		/// Each name is tested in turn. Set requests that match end at the final return "". Names
		/// that match nothing go to the base class, and so does a set request for the query-only
		/// XContents or RawText, because the else-if chain keeps going. Boolean queries return
		/// bool.ToString(), that is "True" or "False".
		/// </summary>
		protected internal override string GetProperty(PropertyRequest request) {

			if (
				request.Matches("HTMLComments")||
				request.Matches("ErrorOnEmptyAttr")||
				request.Matches("CheckPendingException")||
				request.Matches("CurrentElementOffset") ||
				request.Matches("ValidateLessThanSign") ||
				request.Matches("AllowReservedCharacters")) {
				// The whole request, query or set, is handled by the reader for this group of
				// names.
				return this.reader._KrA(request);

			} else if (request.Matches("IgnoreBadAttributePrefixes")) {
				if (request.IsQuery()) {
					return this.reader._Lmb().ToString()??"";
				} else {
					this.reader._VPB(request.GetBool());

				}

			} else if (request.Matches("IgnoreBadElementPrefixes")) {
				if (request.IsQuery()) {
					return this.reader._ENB().ToString()??"";
				} else {
					this.reader._WBb(request.GetBool());
				}

			} else if (request.Matches("CacheContent")) {

				if (request.IsQuery()) {
					return this.reader._lVC().ToString()??"";
				} else {
					this.reader._hHc(request.GetBool());
				}

			} else if (request.Matches("ResolveXPathOnSet")) {
				if (request.IsQuery()) {
					return this.reader._VBb().ToString()??"";
				} else {
					this.reader._BSB(request.GetBool());
				}

			} else if (request.Matches("CustomNamespace")) {

				if (request.IsQuery()) {
					return "";
				} else {
					// The value is only stored, so a query for this name always returns "".
					this.reader._KvB(request.GetValue());
				}

			} else if (request.Matches("PreserveWhitespace")) {
				if (request.IsQuery()) {
					return this.reader._AVB().ToString()??"";
				} else {
					this.reader._LPC(request.GetBool());

				}

			} else if (request.Matches("HasXPath") && !request.IsQuery()) {
				// A set request here acts as a lookup and returns its result; a query for HasXPath
				// falls through to the base class.
				return this.reader._aYB(request.GetValue()).ToString()??"";

			} else if (request.Matches("AllowLeadingDigit")) {

				if (request.IsQuery()) {
					return this.reader._guc().ToString()??"";
				} else {
					this.reader._cFb(request.GetBool());
				}

			} else if (request.Matches("FlushOnEOL")) {

				if (request.IsQuery()) {
					return this.reader._5vb().ToString()??"";
				} else {
					this.reader._ZP(request.GetBool());
				}

			} else if (request.Matches("XContents") && request.IsQuery()) {
				return this.reader._EE();
			} else if (request.Matches("CloseInputStreamAfterProcess")) {

				if (request.IsQuery()) {
					// Affects only caller-supplied input streams.
					return this.closeInputStream.ToString()??"";
				} else {
					this.closeInputStream= request.GetBool();
				}

			} else if (request.Matches("CloseStream") || request.Matches("CloseOutputStreamAfterProcess")) {

				if (request.IsQuery()) {
					return this.closeOutputStream.ToString()??"";
				} else {
					this.closeOutputStream= request.GetBool();
				}

			} else if (request.Matches("QuoteChar")) {

				if (request.IsQuery()) {
					return this.writer.GetQuoteChar().ToString()??"";
				} else {
					// Only the first character of the value is used; an empty value throws
					// IndexOutOfRangeException.
					this.writer.SetQuoteChar(request.GetValue()[0]);
				}

			} else if (request.Matches("EOL")) {

				if (request.IsQuery()) {
					return this.writer.GetNewLineChars()??"";
				} else {
					this.writer.SetNewLineChars(request.GetValue());

				}

			} else if (request.Matches("IncludeXMLDeclaration")) {

				if (request.IsQuery()) {
					return this.includeDeclaration.ToString()??"";
				} else {
					this.includeDeclaration= request.GetBool();
				}

			} else if (request.Matches("Indent")) {

				if (request.IsQuery()) {
					return this.writer.GetIndentChars()??"";
				} else {
					this.writer.SetIndentChars(request.GetValue());
				}

			} else if (request.Matches("ExtraSpaceChars")) {

				if (request.IsQuery()) {
					return this.reader._lub()??"";
				} else {
					this.reader._3JC(request.GetValue());
				}

			} else if (request.Matches("ExtraNameChars")) {

				if (request.IsQuery()) {
					return this.reader._Ve()??"";
				} else {
					this.reader._Fzb(request.GetValue());
				}


			} else if (request.Matches("Offset")) {
				if (request.IsQuery()) {
					// A set request for Offset is accepted and ignored.
					return this.reader._rkC() + "";
				}
			} else if (request.Matches("IncludeElementPrefix")) {

				if (request.IsQuery()) {
					return this.reader._GjC().ToString()??"";
				} else {
					this.reader._XnC(request.GetBool());
				}
			} else if (request.Matches("DisableEvalEntityEvent")) {

				if (request.IsQuery()) {
					return this.reader._SnB().ToString()??"";
				} else {
					this.reader._TDb(request.GetBool());
				}

			} else if (request.Matches("FireAttributeEvent")) {

				if (request.IsQuery()) {
					return this.reader._2tA().ToString()??"";
				} else {
					this.reader._ZNA(request.GetBool());
				}

			} else if (request.Matches("StringProcessingOptions")) {

				if (request.IsQuery()) {
					return this.reader._2AB() + "";
				} else {
					this.reader._GJb(request.GetInt());
				}

			} else if (request.Matches("RawText") && request.IsQuery()) {
				return this.reader._udC();

			} else {
				return base.GetProperty(request);
			}

			return "";
		}

		/// <summary>
		/// The existence check runs only when an output file name is given, and fails the write
		/// when Overwrite is false. The declaration then takes the version, a flag for whether
		/// encoding is non-empty, and standalone. With default settings this is "1.0", true (since
		/// "utf-8" is non-empty) and true.
		/// </summary>
		private void EnsureOutput() {
			if (!outputOpened) {
				//reusing the props in the XMLWriter Class, making sure we have everything set before we open the file, if file is specified
				if (this._0X(outputFileName)> 0) {
					//if Overwrite is False, and the file already exists, we need to throw an exception
					FilePath outputFile = new FilePath(outputFileName);
					if (!this.overwrite && outputFile.FileExists()) {
						throw new MailException(ErrorWrite, "OutputFile already exists and Overwrite is False.");
					}
				}
				// File path, stream and close flag are set every time output is opened, even when
				// the file name is empty.
				writer.SetFilePath(outputFileName);
				writer.SetStream(outputStream);
				writer.SetCloseOutput(closeOutputStream);
				if(!settings.IsVersionEmpty() && this.includeDeclaration) {
					writer.WriteXmlDeclaration(settings.GetVersion(),!CodecUtilities.IsNullOrEmpty(settings.GetEncoding()),settings.IsStandalone());
				}
				outputOpened= true;
			}
		}

		/// <summary>
		/// This and the callbacks that follow each forward one parser notification to the
		/// listener's matching Fire method, and do nothing when no listener was given.
		/// </summary>
		public virtual void CreateFolder(string text) {
			if(this.events != null) {
				this.events.FireCharacters(text);
			}
		}
		public virtual void MoveItem(string prefix, string namespaceUri) {
			if(this.events != null) {
				this.events.FireStartPrefixMapping(prefix, namespaceUri);
			}
		}
		public virtual void DeleteItem(string prefix) {
			if(this.events != null) {
				this.events.FireEndPrefixMapping(prefix);
			}
		}
		public virtual void ListItems(string text) {
			if(this.events != null) {
				this.events.FireIgnorableWhitespace(text);
			}
		}
		public virtual void MultiDelete(string entity, string[] values) {
			if(this.events != null) {
				this.events.FireEvalEntity(entity, values);
			}
		}
		public virtual void CopyItem(string namespaceUri, string element, string qualifiedName, bool isEmpty) {
			if(this.events != null) {
				this.events.FireStartElement(namespaceUri, element, qualifiedName, isEmpty);
			}
		}
		public virtual void Upload(string namespaceUri, string element, string qualifiedName, bool isEmpty) {
			if(this.events != null) {
				this.events.FireEndElement(namespaceUri, element, qualifiedName, isEmpty);
			}
		}
		public virtual void GoToParent(string text) {
			if(this.events != null) {
				this.events.FirePI(text);
			}
		}
		public virtual void DeleteFolder(string text) {
			if(this.events != null) {
				this.events.FireComment(text);
			}
		}
		public virtual void RenameItem(string sectionId, string text) {
			if(this.events != null) {
				this.events.FireSpecialSection(sectionId, text);
			}
		}
		public virtual void ChangeFolder(string text) {
			if(this.events != null) {
				this.events.FireMeta(text);
			}
		}
		/// <summary>
		/// Errors reported by the reader or writer reach the listener's FireError; with no listener
		/// they are dropped without an exception.
		/// </summary>
		public override void Report(int code, string description) {
			if(this.events != null) {
				this.events.FireError(code, description);
			}
		}
		public virtual void OnXml(string text) {
			if(this.events != null) {
				this.events.FireXML(text);
			}
		}
	}
}
