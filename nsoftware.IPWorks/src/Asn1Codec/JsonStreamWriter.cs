/*
 * Serves two jobs around a JsonDomParser. Process feeds input text, a file or a stream to the
 * parser. The Write methods emit JSON token by token through WriteToken, where ValidateAction and
 * a ScopeTracker keep a state per open container: 0 before the document, 1 inside an object
 * awaiting a name or its end, 2 after a name, 3 inside an array, and 4 once the top-level value is
 * complete. OpenOutput picks a file, a stream or in-memory text, WriteOutput sends each fragment
 * there, and CloseOutput runs when state 4 is reached.
 */
using System;
using System.Text;
using System.Globalization;
using System.IO;

namespace Asn1Codec {
	internal class JsonStreamWriter : ScriptedSession, IPathOperations {
		public const int KindNone = 0;
		public const int KindObject = 1;
		public const int KindArray = 2;
		public const int KindString = 3;
		public const int KindNumber = 4;
		public const int KindBoolean = 5;
		public const int KindNull = 6;
		private const int TokenStartObject = 0;
		private const int TokenEndObject = 1;
		private const int TokenStartArray = 2;
		private const int TokenEndArray = 3;
		private const int TokenName = 4;
		private const int TokenString = 5;
		private const int TokenNumber = 6;
		private const int TokenBoolean = 7;
		private const int TokenNull = 8;
		private const int TokenRaw = 9;
		public const int FormatSingle = 0;
		public const int FormatMultiple = 1;
		public const int FormatRecord = 2;
		public const int BuildNone = 0;
		public const int BuildString = 1;
		public const int BuildFile = 2;
		public const int BuildStream = 3;
		public const int BuildDom = 4;
		private JsonDomParser parser;
		private bool buffered;
		private bool closeInput;
		private bool closeOutput;
		private Support.StreamAdapter inputStream;
		private Support.StreamAdapter outputStream;
		private bool prettyPrint;
		private IJsonEvents events;
		private string inputText = "";
		private StringBuilder outputText = new StringBuilder();
		private string inputFile = "";
		private string outputFile = "";
		private bool closeInputAfterProcess = true;
		private bool closeOutputAfterProcess = true;
		private string errorText = "";
		private bool checking = true;
		private bool escape8Bit = true;
		private bool escapeSlashes = true;
		private ScopeTracker scopes = new ScopeTracker();
		/// <summary>
		/// Events fire only when the owner implements IJsonEvents. Any MailException raised by
		/// Reset here is ignored.
		/// </summary>
		public JsonStreamWriter(object owner, object config) : base(config) {
			if (owner is IJsonEvents) {
				events = (IJsonEvents)owner;
			}
			parser = new JsonDomParser(this, SyncRoot);
			TextEncoder.SetCharset("UTF-8");
			try {
				Reset();
			} catch (MailException) {
			}
		}
		public bool IsBuildingDom() {
			return parser.GetBuildDom();
		}
		public void SetBuildDom(bool value) {
			parser.SetBuildDom(value);
		}
		public string GetInputText() {
			return inputText;
		}
		public void SetInputText(string value) {
			inputText = value;
		}
		public string GetOutputText() {
			return outputText.ToString();
		}
		/// <summary>
		/// Returns the text written so far and, when clear is set, empties the buffer.
		/// </summary>
		public string TakeOutputText(bool clear) {
			string text = outputText.ToString();
			if (clear) {
				outputText.Length = 0;
			}
			return text;
		}
		public void SetOutputText(string value) {
			outputText = new StringBuilder();
			outputText.Append(value);
		}
		public string GetInputFile() {
			return inputFile;
		}
		public void SetInputFile(string value) {
			inputFile = value;
		}
		public string GetOutputFile() {
			return outputFile;
		}
		public void SetOutputFile(string value) {
			outputFile = value;
		}
		public bool IsBuffered() {
			return buffered;
		}
		public void SetBuffered(bool value) {
			buffered = value;
		}
		public bool GetChecking() {
			return checking;
		}
		public void SetChecking(bool value) {
			checking = value;
		}
		public Support.ObjectList GetScopeList() {
			return parser.GetSelectedLocation();
		}
		public int GetDepth() {
			return parser.GetSelectedChildCount();
		}
		public string GetCurrentName() {
			return parser.GetSelectedValue();
		}
		/// <summary>
		/// Accepts only null or empty values and throws ErrorNotSupported for anything else.
		/// </summary>
		public void EnsureSupported(string value) {
			if (!CodecUtilities.IsNullOrEmpty(value)) {
				throw new MailException(ErrorNotSupported, "Not yet implemented.");
			}
		}
		public PathNode GetValueInfo() {
			return parser.SelectedNode;
		}
		public int GetRecordIndex() {
			return parser.GetCurrentDepth();
		}
		public string GetErrorText() {
			return errorText;
		}
		public void SetErrorText(string value) {
			errorText = value;
		}
		public string GetRecordStart() {
			return parser.GetSelectedParentValue();
		}
		public string GetRecordEnd() {
			return parser.GetSelectedPath();
		}
		public void SetErrorDetail(string value) {
			parser.ValidatePath(value);
		}
		public string GetInnerText() {
			return parser.GetSelectedJson();
		}
		public string GetErrorMessage() {
			return parser.GetSelectedRawValue();
		}
		public void EnsureSupportedFormat(string value) {
			if (!CodecUtilities.IsNullOrEmpty(value)) {
				throw new MailException(ErrorNotSupported, "Not yet implemented.");
			}
		}
		public int GetStringProcessing() {
			return parser.GetStringMode();
		}
		public bool IsShowXText() {
			return parser.GetTrackOffsets();
		}
		public void SetStringProcessing(int value) {
			parser.SetStringMode(value);
		}
		public void SetShowXText(bool value) {
			parser.SetTrackOffsets(value);
		}
		public void SetEscape8Bit(bool value) {
			escape8Bit = value;
		}
		public void SetEscapeSlashes(bool value) {
			escapeSlashes = value;
		}
		public void SetFireEventsOnBrackets(bool value) {
			parser.SetWriteMarkup(value);
		}
		/// <summary>
		/// Returns input, output and writer scope state to their defaults. prettyPrint, the escape
		/// flags, the close-after-process flags and any set streams are not touched here.
		/// </summary>
		public void Reset() {
			errorText = "";
			inputText = "";
			outputText = new StringBuilder();
			inputFile = "";
			outputFile = "";
			buffered = false;
			checking = true;
			closeInput = false;
			closeOutput = false;
			parser.Reset();
			scopes.Reset();
		}
		public void Process() {
			// Building a DOM is allowed only for single-document input.
			if (parser.GetInputFormat() != FormatSingle && IsBuildingDom()) {
				throw new MailException(202, "When InputFormat is not SINGLE(0), BuildDOM should be set to false.");
			}
			// An input file takes precedence over a set stream. A stream opened here from a file
			// is always closed afterwards, while a caller's stream is closed only if
			// CloseInputStreamAfterProcess is on. Text is decoded in the input charset and fed in
			// chunks of 131072 chars.
			if (inputStream != null || SafeLength(inputFile) > 0) {
				try {
					parser.Reset();
					if (SafeLength(inputFile) > 0) {
						inputStream = new Support.FileReadStream(inputFile);
						closeInput = true;
					} else {
						closeInput = closeInputAfterProcess;
					}
					TextReader reader = SystemUtil.CreateTextReaderWithEncoding(inputStream, TextEncoder.GetInputCharset());
					char[] buffer = new char[131072];
					int count = 0;
					while ((count = reader.Read(buffer, 0, buffer.Length)) > 0) {
						parser.FeedChars(buffer, 0, count);
					}
				} catch (IOException ex) {
					throw new MailException(ErrorFileIo, "Can't read file \"" + inputFile + "\": " + MailException.GetMessageText(ex));
				} finally {
					if (closeInput && inputStream != null) {
						try {
							inputStream.Close();
						} catch (IOException) {}
						inputStream = null;
					}
				}
			} else {
				// Without a file or stream, the InputText string is parsed in one call.
				parser.FeedText(inputText);
			}
			// When ErrorText names a path present in the parsed document, that path is selected
			// and its raw value becomes the message of the thrown exception.
			if (errorText.Length > 0 && parser.PathExists(errorText)) {
				parser.ValidatePath(errorText);
				throw new MailException(0, parser.GetSelectedRawValue());
			}
		}
		public void Flush() {
			parser.ValidateEndState();
			// Flushing is allowed before anything is written or after a complete top-level value,
			// not in the middle of a document.
			if (!scopes.IsAtRoot() && scopes.GetState() != 4) {
				throw new MailException(10232, "Invalid Action: Flush operation is not permitted in the current state.");
			}
			if (outputStream != null) {
				try {
					outputStream.Flush();
				} catch (IOException e) {
					throw new MailException(ErrorStreamIo, MailException.GetMessageText(e));
				}
			}
		}
		public void Write(char[] buffer, int offset, int count) {
			parser.FeedChars(buffer, offset, count);
		}
		public void FlushEngine() {
			parser.ValidateEndState();
		}
		public void CloseDocument() {
			// Writes the parser's whole DOM in one go, as indented text when PrettyPrint is on,
			// then closes the output.
			OpenOutput();
			WriteOutput(prettyPrint ? parser.GetDomText() : parser.GetDomJson());
			CloseOutput();
		}
		public void WriteStartObject() {
			WriteToken("{", TokenStartObject);
		}
		public void WriteEndObject() {
			WriteToken("}", TokenEndObject);
		}
		public void WriteStartArray() {
			WriteToken("[", TokenStartArray);
		}
		public void WriteEndArray() {
			WriteToken("]", TokenEndArray);
		}
		public void WritePropertyName(string name) {
			WriteToken(name, TokenName);
		}
		public void WriteValue(string value, int valueType) {
			// Types 0, 1, 6 and any unlisted type are written raw.
			int token = TokenRaw;
			switch (valueType) {
			case 0:
				token = TokenRaw;
				break;
			case 1:
				token = TokenRaw;
				break;
			case 2:
				token = TokenString;
				break;
			case 3:
				token = TokenNumber;
				break;
			case 4:
				token = TokenBoolean;
				// Booleans are lowercased and trimmed, so " True " is accepted as true.
				value = value.ToLower(CultureInfo.InvariantCulture).Trim();
				break;
			case 5:
				// The value passed for null is ignored; WriteToken always writes null.
				token = TokenNull;
				break;
			case 6:
				token = TokenRaw;
				break;
			}
			WriteToken(value, token);
		}
		public void WritePropertyValue(string name, string value, int valueType) {
			WritePropertyName(name);
			WriteValue(value, valueType);
		}
		public void WriteRaw(string text) {
			WriteValue(text, 6);
		}
		public void ClearBuffers() {
			parser.SelectParent();
		}
		public void WriteEncodedName(string name) {
			parser.RenameSelected(name);
		}
		public void WriteChars(string value, int valueType) {
			parser.ReplaceSelected(value, valueType);
		}
		public void WriteCharSpan(string value, int valueType, int position) {
			parser.InsertSibling(value, valueType, position);
		}
		public void WriteCharsWithSeparator(string name, string value, int valueType, int position) {
			parser.InsertMember(name, value, valueType, position);
		}
		public void WriteNotSupported(string value) {
			throw new MailException(ErrorNotSupported, "Not yet implemented.");
		}
		public void SetInputStream(Support.StreamAdapter stream) {
			inputStream = stream;
		}
		public void SetOutputStream(Support.StreamAdapter stream) {
			outputStream = stream;
		}
		public bool IsValidName(string path) {
			return parser.PathExists(path);
		}
		public bool IsValidXmlName(string path) {
			return parser.TrySelectNode(path);
		}
		public int GetStackIndex(int index) {
			return parser.GetContainerStack().GetIndexAt(index);
		}
		public string GetStackName(int index) {
			return parser.GetContainerStack().GetNameAt(index);
		}
		public int GetStackDepth() {
			return parser.GetContainerStack().GetDepth();
		}
		public int GetColumn() {
			return parser.GetTokenStart();
		}
		/// <summary>
		/// Each branch either answers a query with the current setting as text, or applies the new
		/// value and returns empty. Unknown names go to the base class.
		/// </summary>
		protected internal override string ApplyOption(PropertyRequest e) {
			if (e.Matches("CacheContent")) {
				if (e.IsQuery()) {
					return parser.GetRetainBuffer().ToString() ?? "";
				}
				parser.SetRetainBuffer(e.GetBool());
			} else if (e.Matches("ReturnRawString")) {
				// Stored inverted: setting ReturnRawString to true turns full string mode off, and
				// a query reports the negation.
				if (e.IsQuery()) {
					return (!parser.IsFullStringMode()).ToString() ?? "";
				}
				parser.SetFullStringMode(!e.GetBool());
			} else if (e.Matches("IgnoreExtraChars")) {
				if (e.IsQuery()) {
					return parser.GetIgnoreExtraChars().ToString() ?? "";
				}
				parser.SetIgnoreExtraChars(e.GetBool());
			} else if (e.Matches("FireEventsOnBrackets")) {
				if (e.IsQuery()) {
					return parser.GetWriteMarkup().ToString() ?? "";
				}
				parser.SetWriteMarkup(e.GetBool());
			} else if (e.Matches("XPathZeroBased")) {
				if (e.IsQuery()) {
					return parser.GetFastPathSelect().ToString() ?? "";
				}
				parser.SetFastPathSelect(e.GetBool());
			} else if (e.Matches("TrackNameStackIndexes")) {
				if (e.IsQuery()) {
					return parser.GetCompactArrays().ToString() ?? "";
				}
				parser.SetCompactArrays(e.GetBool());
			} else if (e.Matches("FireEndElementBeforeStackUpdate")) {
				if (e.IsQuery()) {
					return parser.GetWriteEvents().ToString() ?? "";
				}
				parser.SetWriteEvents(e.GetBool());
			} else if (e.Matches("StringProcessingOptions")) {
				if (e.IsQuery()) {
					return GetStringProcessing().ToString() ?? "";
				}
				SetStringProcessing(e.GetInt());
			} else if (e.Matches("XpathNotation")) {
				if (e.IsQuery()) {
					return parser.GetPathMode().ToString() ?? "";
				}
				parser.SetPathMode(e.GetInt());
			} else if (e.Matches("CloseInputStreamAfterProcess")) {
				if (e.IsQuery()) {
					return closeInputAfterProcess.ToString() ?? "";
				}
				closeInputAfterProcess = e.GetBool();
			} else if (e.Matches("CloseOutputStreamAfterProcess")) {
				if (e.IsQuery()) {
					return closeOutputAfterProcess.ToString() ?? "";
				}
				closeOutputAfterProcess = e.GetBool();
			} else if (e.Matches("Escape8BitASCII")) {
				if (e.IsQuery()) {
					return escape8Bit.ToString() ?? "";
				}
				escape8Bit = e.GetBool();
			} else if (e.Matches("ShowXTextForComplexElement")) {
				if (e.IsQuery()) {
					return parser.GetTrackOffsets().ToString() ?? "";
				}
				parser.SetTrackOffsets(e.GetBool());
			} else if (e.Matches("RecordStartDelimiter")) {
				if (e.IsQuery()) {
					return parser.GetRecordStartDelimiter();
				}
				parser.SetRecordStartDelimiter(e.GetValue());
			} else if (e.Matches("RecordEndDelimiter")) {
				if (e.IsQuery()) {
					return parser.GetRecordEndDelimiter();
				}
				parser.SetRecordEndDelimiter(e.GetValue());
			} else if (e.Matches("InputFormat")) {
				if (e.IsQuery()) {
					return parser.GetInputFormat().ToString() ?? "";
				}
				parser.SetInputFormat(e.GetInt());
			} else if (e.Matches("PrettyPrint")) {
				if (e.IsQuery()) {
					return prettyPrint.ToString() ?? "";
				}
				prettyPrint = e.GetBool();
			} else if (e.Matches("EscapeForwardSlashes")) {
				if (e.IsQuery()) {
					return escapeSlashes.ToString() ?? "";
				}
				escapeSlashes = e.GetBool();
			} else {
				// ElementXPath can only be queried; an attempt to set it falls through to the base
				// class.
				if (e.Matches("ElementXPath") && e.IsQuery()) {
					return parser.GetSourceText();
				}
				// Setting FireEventsForXML sets both the markup and last-scalar flags, but a query
				// reports only the last-scalar flag.
				if (e.Matches("FireEventsForXML")) {
					if (e.IsQuery()) {
						return parser.GetTrackLastScalar().ToString() ?? "";
					}
					parser.SetWriteMarkup(e.GetBool());
					parser.SetTrackLastScalar(e.GetBool());
				} else {
					return base.ApplyOption(e);
				}
			}
			return "";
		}
		public override void HandleInterruptRequest(bool disposing) {
			if (parser != null) {
				// The parser is disposed before the base class handles the request.
				parser.Dispose();
			}
			base.HandleInterruptRequest(disposing);
		}
		public override void OnError(int code, string message) {
			if (events != null) {
				events.FireError(code, message);
			}
		}
		void IPathOperations.ReportError(int code, string message) {
			OnError(code, message);
		}
		public void CreateDirectory(string text) {
			// Each of these relays forwards one notification to the owner's IJsonEvents handler.
			// Each does nothing when no handler was given.
			if (events != null) {
				events.FireCharacters(text);
			}
		}
		public void DeleteDirectory(string name) {
			if (events != null) {
				events.FireEndElement(name);
			}
		}
		public void DeleteFile(string text) {
			if (events != null) {
				events.FireIgnorableWhitespace(text);
			}
		}
		public void ChangeDirectory(string name) {
			if (events != null) {
				events.FireStartElement(name);
			}
		}
		public void OnJson(string text) {
			if (events != null) {
				events.FireJSON(text);
			}
		}
		public void GoUp() {
			if (events != null) {
				events.FireStartDocument();
			}
		}
		public void GoHome() {
			if (events != null) {
				events.FireEndDocument();
			}
		}
		private void WriteToken(string text, int token) {
			// Strings, numbers, booleans, nulls and raw text count as values; names and brackets
			// do not.
			bool isValue = token >= TokenString && !(token > TokenRaw);
			int state = scopes.GetState();
			ValidateAction(state, token);
			// The first token of a document prepares the output target.
			if (state == 0) {
				OpenOutput();
			}
			bool needsComma;
			// A comma is due before a name in an object, or before a value or nested container in
			// an array, once that container already holds an item.
			if (state == 1 && token == TokenName && scopes.GetItemCount() > 0) {
				needsComma = true;
			} else if (state == 3 && (isValue || token == TokenStartObject || token == TokenStartArray)) {
				needsComma = scopes.GetItemCount() > 0;
			} else {
				needsComma = false;
			}
			if (needsComma) {
				WriteOutput(",");
			}
			switch (token) {
			case TokenStartObject:
				// A nested container counts as one item of its parent, so the parent is counted
				// before the new scope is pushed.
				if (scopes.HasScope()) {
					scopes.IncrementCount();
				}
				// An object scope starts awaiting a name; an array scope gets state 3 from
				// ScopeFrame.
				scopes.PushScope(0);
				scopes.SetState(1);
				break;
			case TokenEndObject:
				// Closing a scope returns to the parent's state, or to state 4 when the last scope
				// closes.
				scopes.PopScope();
				break;
			case TokenStartArray:
				if (scopes.HasScope()) {
					scopes.IncrementCount();
				}
				scopes.PushScope(1);
				break;
			case TokenEndArray:
				scopes.PopScope();
				break;
			case TokenName:
				// Names are escaped according to the 8-bit and slash settings, quoted, and given
				// their trailing colon.
				text = "\"" + JsonDomParser.EscapeStringWith(text, escape8Bit, escapeSlashes) + "\":";
				break;
			case TokenString:
				text = "\"" + JsonDomParser.EscapeStringWith(text, escape8Bit, escapeSlashes) + "\"";
				break;
			case TokenNumber:
				text = JsonDomParser.NormalizeNumber(text);
				break;
			case TokenBoolean:
				if (!text.Equals("true") && !text.Equals("false")) {
					throw new MailException(10232, "Bool values must be either 'true' or 'false'.");
				}
				break;
			case TokenNull:
				text = "null";
				break;
			case TokenRaw:
				break;
			}
			// A value after a name follows one space on the same line. Every other token except
			// the first goes on a new line, indented two spaces per open scope. For { the scope is
			// already pushed, so depth drops by one; for } it is already popped. So {"a":1} gives
			// {, then a line '  "a": 1', then }.
			if (prettyPrint) {
				if (state != 2) {
					string indent = "";
					int depth = scopes.GetScopeDepth();
					if (token == TokenStartObject || token == TokenStartArray) {
						depth--;
					}
					for (int i = 0; i < depth; i++) {
						indent += "  ";
					}
					text = indent + text;
				} else {
					text = " " + text;
				}
				if (state != 0 && state != 2) {
					text = LineBreak + text;
				}
			}
			WriteOutput(text);
			// A value or closing bracket finishes the document when no scope is left. Otherwise it
			// moves an object from state 2 back to awaiting a name.
			if (isValue || token == TokenEndObject || token == TokenEndArray) {
				if (!scopes.HasScope()) {
					scopes.SetState(4);
				} else if (scopes.GetState() == 2) {
					scopes.SetState(1);
				}
			}
			// After a name, only a value or a nested container may follow.
			if (token == TokenName) {
				scopes.SetState(2);
			}
			// Containers were counted when they started, so only values are counted here.
			if (scopes.HasScope() & isValue) {
				scopes.IncrementCount();
			}
			// Once the top-level value is complete, the output is flushed and closed.
			if (scopes.GetState() == 4) {
				CloseOutput();
			}
		}
		/// <summary>
		/// Rejects any token the current state does not allow; in state 4 nothing more may be
		/// written.
		/// </summary>
		private void ValidateAction(int state, int token) {
			switch (state) {
			case 0:
				if (token == TokenEndObject || token == TokenEndArray || token == TokenName) {
					throw new MailException(10232, "Invalid Action: EndObject, EndArray and Property operations are not permitted in the current state.");
				}
				break;
			case 1:
				if (token != TokenName && token != TokenEndObject) {
					throw new MailException(10232, "Invalid Action: Only properties may be written in the current state.");
				}
				break;
			case 2:
				if (token == TokenEndObject || token == TokenEndArray || token == TokenName) {
					throw new MailException(10232, "Invalid Action: EndObject, EndArray and Property operations are not allowed in the current state.");
				}
				break;
			case 3:
				if (token == TokenEndObject || token == TokenName) {
					throw new MailException(10232, "Invalid Action: EndObject and Property operations are not allowed in the current state.");
				}
				break;
			case 4:
				throw new MailException(10232, "Invalid Action: Data cannot be written in the current state.");
			}
		}
		private void OpenOutput() {
			// A file output replaces any set stream and is always closed at the end. A caller's
			// stream is closed only if CloseOutputStreamAfterProcess is on.
			if (outputStream != null || SafeLength(outputFile) > 0) {
				try {
					if (SafeLength(outputFile) > 0) {
						outputStream = new Support.FileSource(outputFile);
						closeOutput = true;
					} else {
						closeOutput = closeOutputAfterProcess;
					}
				} catch (IOException e) {
					throw new MailException(ErrorFileIo, "Cannot write file \"" + outputFile + "\": " + MailException.GetMessageText(e));
				}
			} else {
				// With no file or stream, the in-memory text is cleared, so each document starts
				// fresh.
				outputText.Length = 0;
			}
		}
		private void WriteOutput(string text) {
			// Every fragment, including commas and indentation, is fired as a JSON event before it
			// is written.
			OnJson(text);
			// Stream output is encoded in the output charset; otherwise text accumulates in
			// outputText.
			if (outputStream != null) {
				try {
					outputStream.Write(CodecUtilities.EncodeWithCharset(text, TextEncoder.GetOutputCharset()));
				} catch (IOException e) {
					throw new MailException(ErrorFileIo, "Cannot write file \"" + outputFile + "\": " + MailException.GetMessageText(e));
				}
			} else {
				outputText.Append(text);
			}
		}
		private void CloseOutput() {
			// Flush and close errors are ignored. Clearing outputStream after closing sends the
			// next document to a file if one is set, or else to the in-memory text.
			if (outputStream != null) {
				try {
					outputStream.Flush();
				} catch (IOException) {}
			}
			if (closeOutput && outputStream != null) {
				try {
					outputStream.Close();
				} catch (IOException) {}
				outputStream = null;
			}
		}
	}
}
