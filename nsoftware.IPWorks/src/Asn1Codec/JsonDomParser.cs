/*
 * Parses JSON text incrementally through a character-level state machine. It either builds a tree
 * of PathNode objects (BuildDom) or keeps only a stack of names along the current path, and it
 * raises handler callbacks as values start and end. FeedText and FeedChars append input to _buffer
 * and run ProcessChar over it, so a document may arrive in chunks, and ValidateEndState checks
 * afterwards that parsing stopped in an accepted state. With a tree, path methods select nodes by
 * slash or JSONPath syntax, and edit methods change them. Edited nodes are marked dirty so
 * Serialize rebuilds their text instead of slicing the source buffer.
 */
using System;
using System.Globalization;
using System.Text;

namespace Asn1Codec {
using Support;

		internal class JsonDomParser : ScriptedSession {
		/// <summary>
		/// Error codes passed to MailException below; the other failures in this class use code
		/// 202.
		/// </summary>
		public const int ErrorBase = 10000;
		public const int ErrorBadValue = 10231;
		public const int ErrorSyntax = 10232;
		public const int ErrorInvalidXPath = 10233;
		public const int ErrorDomUnavailable = 10234;
		public const int StateLimit = 16;
		/// <summary>
		/// Value kind codes, stored on nodes through SetLevel and on the path stack through
		/// SetMarker. ValueAny is accepted only by CreateNode, where it lets the parsed text choose
		/// its own kind.
		/// </summary>
		public const int ValueObject = 0;
		public const int ValueArray = 1;
		public const int ValueString = 2;
		public const int ValueNumber = 3;
		public const int ValueBoolean = 4;
		public const int ValueNull = 5;
		public const int ValueAny = 6;
		/// <summary>
		/// String modes are bit flags: bit 1 trims the surrounding quotes and bit 2 unescapes, so
		/// StringModeFull (3) does both. SetStringMode splits the mode into _trimQuotes and
		/// _unescape.
		/// </summary>
		public const int StringModeRaw = 0;
		public const int StringModeTrimQuotes = 1;
		public const int StringModeUnescape = 2;
		public const int StringModeFull = 3;
		/// <summary>
		/// Input formats: 0 expects one document and rejects trailing content. Formats 1 and 3
		/// accept documents back to back and are handled identically below. Format 2 frames each
		/// document with _recordStartDelimiter and _recordEndDelimiter.
		/// </summary>
		const int InputFormatDefault = 0;
		const int InputFormatMultiple = 1;
		const int InputFormatDelimited = 2;
		const int InputFormatMixed = 3;
		/// <summary>
		/// Only PathModeJsonPath is tested directly; under any other mode IsJsonPath lets
		/// PathIterator.IsPath decide the syntax.
		/// </summary>
		const int PathModeAuto = 0;
		const int PathModeXPath = 1;
		const int PathModeJsonPath = 2;
		/// <summary>
		/// ProcessChar states. StateDocumentDone is entered when a top-level value ends and is
		/// resolved after the switch according to the input format.
		/// </summary>
		const int StateStart = 0;
		const int StateValue = 1;
		const int StateReservedA = 2;
		const int StateReservedB = 3;
		const int StateObjectStart = 4;
		const int StateElement = 5;
		const int StateName = 6;
		const int StateString = 7;
		const int StateNumber = 8;
		const int StateLiteral = 9;
		const int StateColon = 10;
		const int StateSeparator = 11;
		const int StateEnd = 12;
		const int StateDocumentDone = 13;
		const int StateRecordStart = 14;
		const int StateRecordEnd = 15;
		internal const int BufferGrowth = 256;
		/// <summary>
		/// Character classes are bit flags, so StateNumber and StateLiteral can test for whitespace
		/// or a terminator with one mask. CharClasses maps ASCII codes to them, and every char at
		/// or above 128 is classed CharOther.
		/// </summary>
		const int CharSpace = 1;
		const int CharNumber = 2;
		const int CharTerminator = 4;
		const int CharOther = 8;
		protected internal const int NodeKindObject = 0;
		protected internal const int NodeKindArray = 1;
		protected internal const int NodeKindString = 2;
		protected internal const int NodeKindNumber = 3;
		/// <summary>
		/// Token kinds for FlushToken: a completed value, the text skipped before a token, or an
		/// object member name.
		/// </summary>
		const int TokenValue = 0;
		const int TokenSpace = 1;
		const int TokenName = 2;
		const string ObjectOpen = "{";
		const string ObjectClose = "}";
		const string ArrayOpen = "[";
		const string ArrayClose = "]";
		const string RootName = "json";
		/// <summary>
		/// Stack of open containers during parsing, holding 2 for an object and 3 for an array (not
		/// the Value codes). StateSeparator checks the popped code against the closing bracket.
		/// </summary>
		IntStack _containers = new IntStack();
		/// <summary>
		/// Names along the current path when no DOM is built. BeginContainer creates it lazily, and
		/// it is dropped between documents once it is empty.
		/// </summary>
		PathStack _pathStack;
		string _selectedPath = "";
		/// <summary>
		/// During parsing this is the node being filled, not the top node. BeginContainer moves it
		/// down to a new child and EndValue moves it back up, so it points at the top node again
		/// only once all containers have closed.
		/// </summary>
		protected internal PathNode DocumentRoot;
		protected internal PathNode SelectedNode;
		/// <summary>
		/// Index in _buffer of the next character to read. _tokenStart marks where the current
		/// token began, and CurrentToken returns the text between them, excluding the character
		/// just read.
		/// </summary>
		int _position;
		int _state;
		StringBuilder _buffer;
		int _tokenStart;
		/// <summary>
		/// Characters still to skip inside an escape sequence of a name or string: 1 after a
		/// backslash, reset to 4 when that character is 'u'. It is kept across calls, so an escape
		/// split between chunks is still honoured.
		/// </summary>
		int _escapeCount;
		int _stringMode;
		bool _normalizePath = true;
		char[] _copyBuffer = new char[100];
		bool _trimQuotes;
		bool _unescape;
		int _pathMode;
		bool _retainBuffer = true;
		bool _buildDom;
		/// <summary>
		/// Previous character handled by ProcessChar. StateSeparator uses it to spot an empty
		/// container or a trailing comma, where BeginContainer left a placeholder node.
		/// </summary>
		char _lastChar;
		bool _inParentheses;
		bool _scalarDocument;
		bool _ignoreExtraChars;
		bool _writeMarkup;
		string _lastScalarValue = "";
		bool _fastPathSelect;
		bool _compactArrays;
		bool _writeEvents;
		bool _trackOffsets;
		bool _trackLastScalar;
		int _lastKind;
		string _recordStartDelimiter = "";
		string _recordEndDelimiter = "";
		TextBuilder2 _delimiterBuffer = new TextBuilder2();
		int _inputFormat;
		/// <summary>
		/// Stays true until ProcessChar's tail has handled the end of the current document, so
		/// OnEndDocument is reported once per document.
		/// </summary>
		bool _recordPending = true;
		IPathOperations _handler;
		/// <summary>
		/// Callbacks reach the handler only when it implements IPathOperations; otherwise the On...
		/// methods do nothing.
		/// </summary>
		public JsonDomParser(object handler, object owner) : base(owner) {
			if (handler is IPathOperations) {
			_handler = (IPathOperations)handler;
			}
			ResetState();
		}
		/// <summary>
		/// Clears per-parse state only; options, input format, delimiters and the selected path
		/// survive here, and Reset clears them too. _tokenStart starts at 1, so the first
		/// AppendText without RetainBuffer removes nothing from the buffer.
		/// </summary>
		void ResetState() {
			_lastChar = '\0';
			_escapeCount = 0;
			_position = 0;
			_state = 0;
			_inParentheses = false;
			_scalarDocument = false;
			_containers.Clear();
			_pathStack = null;
			_tokenStart = 1;
			_buffer = new StringBuilder();
			DocumentRoot = null;
			SelectedNode = null;
			_delimiterBuffer.Clear();
			SetCharset("utf-8");
		}
		/// <summary>
		/// Full reset: also returns to single-document input and clears the selected path and the
		/// base input via SetInput(null).
		/// </summary>
		public void Reset() {
				ResetState();
				_inputFormat = 0;
				_recordPending = true;
				_selectedPath = "";
				SetInput(null);
		}
		public void RestartParse() {
				Reset();
		}
		/// <summary>
		/// Handles the CacheContent option as an alias of RetainBuffer. A query returns the bool's
		/// ToString text, a set returns an empty string, and any other option goes to the base
		/// class.
		/// </summary>
		protected internal override string ApplyOption(PropertyRequest request) {
			if (request.Matches("CacheContent")) {
				if (request.IsQuery()) {
					return (GetRetainBuffer()).ToString();
				}
			SetRetainBuffer(request.GetBool());
			}
			else {
				return base.ApplyOption(request);
			}
			return "";
		}
		public int GetInputFormat() {
			return _inputFormat;
		}
		/// <summary>
		/// Rejects formats outside 0..3, and rejects any non-zero format while IgnoreExtraChars is
		/// on.
		/// </summary>
		public void SetInputFormat(int format) {
			if (format < 0 || format > 3) {
				throw new MailException(202, "Invalid InputFormat value.");
			}
			if (_ignoreExtraChars && format != 0) {
				throw new MailException(202, "IgnoreExtraChars must be False when InputFormat is set to a non-zero value.");
			}
			_inputFormat = format;
		}
		public string GetRecordStartDelimiter() {
			return _recordStartDelimiter;
		}
		public void SetRecordStartDelimiter(string delimiter) {
			_recordStartDelimiter = delimiter;		}
		public string GetRecordEndDelimiter() {
			return _recordEndDelimiter;
		}
		public void SetRecordEndDelimiter(string delimiter) {
			_recordEndDelimiter = delimiter;
		}
		public bool GetBuildDom() {
			return _buildDom;
		}
		public void SetBuildDom(bool value) {
			_buildDom = value;
		}
		public void SetRetainBuffer(bool value) {
			_retainBuffer = value;
		}
		public bool IsFullStringMode() {
			return _stringMode == 3;
		}
		public void SetFullStringMode(bool value) {
			SetStringMode(value ? 3 : 0);
		}
		public int GetStringMode() {
			return _stringMode;
		}
		/// <summary>
		/// Example: mode 2 gives _trimQuotes false and _unescape true, so DecodeString unescapes
		/// but keeps the quotes. Mode 0 makes FlushToken and StateName skip DecodeString entirely.
		/// </summary>
		public void SetStringMode(int mode) {
			_stringMode = mode;
			_trimQuotes = (_stringMode & 1) == 1;
			_unescape = (_stringMode & 2) == 2;
		}
		public int GetPathMode() {
			return _pathMode;
		}
		public void SetPathMode(int mode) {
			_pathMode = mode;
		}
		public bool GetIgnoreExtraChars() {
			return _ignoreExtraChars;
		}
		public void SetIgnoreExtraChars(bool value) {
			_ignoreExtraChars = value;
		}
		public bool GetWriteMarkup() {
			return _writeMarkup;
		}
		public void SetWriteMarkup(bool value) {
			_writeMarkup = value;
		}
		public bool GetCompactArrays() {
			return _compactArrays;
		}
		public void SetCompactArrays(bool value) {
			_compactArrays = value;
		}
		public bool GetFastPathSelect() {
			return _fastPathSelect;		}
		public void SetFastPathSelect(bool value) {
			_fastPathSelect = value;
		}
		public bool GetWriteEvents() {
			return _writeEvents;
		}
		public void SetWriteEvents(bool value) {
			_writeEvents = value;
		}
		public bool GetTrackOffsets() {
			return _trackOffsets;
		}
		public void SetTrackOffsets(bool value) {
			_trackOffsets = value;
		}
		public bool GetTrackLastScalar() {
			return _trackLastScalar;
		}
		public void SetTrackLastScalar(bool value) {
			_trackLastScalar = value;
		}
		public int GetLastKind() {
			return _lastKind;
		}
		public void SetLastKind(int kind) {
			_lastKind = kind;
		}
		public string GetLastScalarValue() {
			return _lastScalarValue;
		}
		public void SetLastScalarValue(string value) {
			_lastScalarValue = value;
		}
		public bool GetRetainBuffer() {
			return _retainBuffer;
		}
		/// <summary>
		/// Returns a value kind, not a nesting depth. In DOM mode it is GetLevel of the selected
		/// node, or else of the root, which SetLevel fills with a Value code; otherwise it is the
		/// marker SetMarker last set on the path stack. Throws in DOM mode when no tree exists.
		/// </summary>
		public int GetCurrentDepth() {
			if (_buildDom) {
				if (SelectedNode != null) {
					return SelectedNode.GetLevel();
				}
				else if (DocumentRoot != null) {
					return DocumentRoot.GetLevel();
				}
			}
			else {
				return _pathStack.GetMarker();
			}
			throw new MailException(ErrorInvalidXPath, "Invalid XPath.");
		}
		public ObjectList GetSelectedLocation() {
			if (SelectedNode == null) {
				return new ObjectList();
			}
			return SelectedNode.ToNodeList();
		}
		public PathNode GetSelectedNode() {
			return SelectedNode;
		}
		public PathNode GetRootNode() {
			return DocumentRoot;
		}
		/// <summary>
		/// With TrackLastScalar on, returns what CompleteToken, PushName or CloseElement last
		/// recorded, even in DOM mode. Otherwise returns the selected node's GetName, or an empty
		/// string when nothing is selected.
		/// </summary>
		public string GetSelectedValue() {
			if (_trackLastScalar) {
				return _lastScalarValue;
			}
			if (SelectedNode == null) {
				return "";
			}
			return SelectedNode.GetName();
		}
		public string GetSelectedParentValue() {
			if (SelectedNode == null || SelectedNode.GetParent() == null) {
				return "";
			}
			return SelectedNode.GetParent().GetName();
		}
		public int GetSelectedChildCount() {
			if (SelectedNode == null) {
				return 0;
			}
			return SelectedNode.GetItemCount();
		}
		/// <summary>
		/// Looks a path up without changing the selection. The empty path, "." for the slash
		/// syntax, "@" for JSONPath and a missing tree all give false.
		/// </summary>
		public bool PathExists(string path) {
			bool jsonPath = IsJsonPath(path);
			if (path == null || path.Equals("") || path.Equals(jsonPath ? "@" : ".")) {
				return false;
			}
			if (DocumentRoot == null) {
				return false;
			}
			return FindNodeAt(path, jsonPath) != null;
		}
		public string GetSelectedPath() {
			return _selectedPath;
		}
		/// <summary>
		/// Selects the path and throws ErrorInvalidXPath when it matches nothing. An empty or
		/// current-node path is accepted silently and leaves the selection as it is.
		/// </summary>
		public void ValidatePath(string path) {
			bool jsonPath = IsJsonPath(path);
			if (path == null || path.Equals("") || path.Equals(jsonPath ? "@" : ".")) {
				return;
			}
			if (!SelectNodeAt(path, jsonPath)) {
				throw new MailException(ErrorInvalidXPath, "Invalid XPath.");
			}
		}
		/// <summary>
		/// Like ValidatePath but returns false instead of throwing, including when no tree exists,
		/// where SelectNodeAt would throw.
		/// </summary>
		public bool TrySelectNode(string path) {
			bool jsonPath = IsJsonPath(path);
			if (path == null || path.Equals("") || path.Equals(jsonPath ? "@" : ".")) {
				return false;
			}
			if (DocumentRoot == null) {
				return false;
			}
			return SelectNodeAt(path, jsonPath);
		}
		/// <summary>
		/// Always uses the slash-separated syntax, whatever PathMode says.
		/// </summary>
		public bool SelectNode(string path) {
			return SelectNodeAt(path, false);
		}
		/// <summary>
		/// On success both SelectedNode and _selectedPath change; on failure neither does. While
		/// _normalizePath is true, _selectedPath is the node's own path from GetPath; otherwise it
		/// is the caller's text.
		/// </summary>
		public bool SelectNodeAt(string path, bool jsonPath)  {
			if (path == null || path.Equals("") || path.Equals(jsonPath ? "@" : ".")) {
				return false;
			}
			if (DocumentRoot == null) {
				throw new MailException(ErrorDomUnavailable, "DOM tree unavailable (set BuildDOM to true and reparse).");
			}
			PathNode node = FindNodeAt(path, jsonPath);
			if (node != null) {
				SelectedNode = node;
				if (_normalizePath) {
					_selectedPath = node.GetPath(jsonPath);				}
				else {
					_selectedPath = path;
				}
			}
			return node != null;
		}
		public PathNode FindNode(string path) {
			return FindNodeAt(path, false);
		}
		/// <summary>
		/// Paths are relative to the current selection unless they start at the root ('$' for
		/// JSONPath, '/' for the slash syntax) or nothing is selected. A path with no steps returns
		/// the starting node unchanged.
		/// </summary>
		public PathNode FindNodeAt(string path, bool jsonPath) {
			bool fromRoot;
			PathNode node = SelectedNode;
			if (jsonPath) {
				PathIterator iterator = new PathIterator();
				iterator.SetPath(path);
				fromRoot = path.StartsWith("$", StringComparison.Ordinal) || SelectedNode == null;
				if (fromRoot) {
					node = DocumentRoot;				}
				if (iterator.HasNext() && node != null) {
					node = node.SelectByQuery(iterator);
				}
			}
			else {
				fromRoot = path.StartsWith("/", StringComparison.Ordinal) || SelectedNode == null;
				StringTokenizer tokens = new StringTokenizer(path, "/");
				if (fromRoot) {
					node = DocumentRoot;				}
				if (tokens.HasMoreTokens() && node != null) {
					node = node.ResolveSelection(tokens, fromRoot, _fastPathSelect);
				}
			}
			return node;
		}
		/// <summary>
		/// Without a DOM, rebuilds the text of the current path from the path stack; with a DOM the
		/// result is always empty.
		/// </summary>
		public string GetSourceText() {
			if (_buildDom) {
				return "";
			}
			return _pathStack.BuildPath();
		}
		/// <summary>
		/// An unedited node is sliced out of _buffer from OriginalIndex to Version, the end offset
		/// that EndValue records, which needs the whole input to be retained. An edited node is
		/// re-serialized compactly instead.
		/// </summary>
		public string GetSelectedJson() {
			if (SelectedNode == null || !_retainBuffer) {
				return "";
			}
			if (SelectedNode.IsDirty) {
				return Serialize(SelectedNode, null);
			}
			return GetBufferSlice(SelectedNode.OriginalIndex, SelectedNode.Version);
		}
		public string GetBufferSlice(int start, int end) {
			return Substring(_buffer, start, end);
		}
		/// <summary>
		/// With TrackOffsets, a node that stored no decoded value and whose ItemIndex (set in
		/// StateElement to where the value starts) is at or after OriginalIndex returns its raw
		/// source up to Version. Otherwise the result is the decoded text FlushToken stored in
		/// NameBuffer.
		/// </summary>
		public string GetSelectedRawValue() {
			if (SelectedNode == null) {
				return "";
			}
			if (_trackOffsets && (SelectedNode.NameBuffer).Length <= 0 && SelectedNode.ItemIndex >= SelectedNode.OriginalIndex) {
				return Substring(_buffer, SelectedNode.ItemIndex, SelectedNode.Version);
			}
			return (SelectedNode.NameBuffer).GetText();		}
		public PathStack GetContainerStack() {
			return _pathStack;
		}
		/// <summary>
		/// State 0 means no input was processed, and that passes. Format 0 must end in StateEnd;
		/// formats 1 and 3 may also stop in StateDocumentDone, and format 2 in StateRecordEnd. E.g.
		/// feeding {"a":1 leaves StateNumber, because a number completes only when a following
		/// character arrives, so this throws.
		/// </summary>
		public void ValidateEndState() {
			if (_state == 0) {
				return;
			}
			if (_buildDom && DocumentRoot == null) {
				throw new MailException(ErrorDomUnavailable, "DOM tree unavailable: no JSON markup was found in input text.");
			}
			if (_inputFormat == 0 && _state != StateEnd) {
				throw new MailException(ErrorSyntax, "Invalid end state for parser.");
			}
			if (_inputFormat == 1 || _inputFormat == 3) {
				if (_state != StateEnd && _state != StateDocumentDone) {
					throw new MailException(ErrorSyntax, "Invalid end state for parser.");
				}
			}
			else if (_inputFormat == 2 && _state != StateEnd && _state != StateRecordEnd) {
				throw new MailException(ErrorSyntax, "Invalid end state for parser.");
			}
		}
		public void FeedText(string text) {
			AppendText(text);
		}
		public void FeedChars(char[] chars, int offset, int count) {
			AppendChars(chars, offset, count);
		}
		/// <summary>
		/// Without RetainBuffer, all text before index _tokenStart - 1 is dropped first, so the
		/// unfinished token restarts at index 1 and old offsets no longer apply. With RetainBuffer
		/// the buffer keeps all input. ProcessChar runs until _position passes the end of the new
		/// text; one call may read several characters.
		/// </summary>
		public virtual void AppendText(string text) {
			if (_retainBuffer) {
				_buffer.Append(text);
			}
			else {
				_buffer.Remove(0, _tokenStart - 1);
				_tokenStart = 1;
				_position = _buffer.Length;
				_buffer.Append(text);
			}
			int end = _position + text.Length;
			while (end > _position) {
				ProcessChar();
			}
		}
		/// <summary>
		/// Ignores a null array, a negative offset and an empty count, and clamps count to the
		/// array end. E.g. a 10-char array with offset 8 and count 5 feeds 2 characters. Buffering
		/// matches AppendText, with capacity grown BufferGrowth characters beyond what is needed.
		/// </summary>
		public virtual void AppendChars(char[] chars, int offset, int count) {
			if (chars == null || offset < 0 || count <= 0) {
				return;
			}
			if (offset + count > chars.Length) {
				count = chars.Length - offset;
			}
			if (_retainBuffer) {
				_buffer.Append(chars, offset, count);
			}
			else {
				_buffer.Remove(0, _tokenStart - 1);
				if (_buffer.Capacity < _buffer.Length + count) {
					_buffer.EnsureCapacity(_buffer.Length + count + BufferGrowth);
				}
				_tokenStart = 1;
				_position = _buffer.Length;
				_buffer.Append(chars, offset, count);
			}
			int end = _position + count;
			while (end > _position) {
				ProcessChar();
			}
		}
		public int GetTokenStart() {
			return _tokenStart;
		}
		/// <summary>
		/// Runs one step of the state machine from _position. Scanning states loop over the buffer
		/// themselves and return with the state unchanged when input runs out, so the next chunk
		/// resumes the scan. A state that hands the current character to another state moves
		/// _position back one so that character is read again.
		/// </summary>
		void ProcessChar() {
			char c = _buffer[_position];
			int charClass = CharOther;
			if (c < 128) {
				charClass = CharClasses[(int)c];
			}
			_position++;
			int state = _state;
			switch (state) {
			// Skips a leading byte order mark (U+FEFF) and records an opening '(' as a wrapper
			// whose ')' is accepted later. Any other character is pushed back for the first value
			// state.
			case StateStart:
				if (c == (char)65279) {
					break;
				}
				if (c == '(') {
					_inParentheses = true;
					_tokenStart = _position;
				}
				else {
					_position--;
				}
				_state = _inputFormat == 2 ? StateRecordStart : StateValue;
				break;
			// Whitespace before the delimiter is skipped, and each delimiter character must match
			// in order or parsing fails. With an empty delimiter, the character just read is
			// pushed back so it starts the value.
			case StateRecordStart:
				if (_delimiterBuffer.Length() == 0 && charClass == CharSpace) {
					return;
				}
				if (_delimiterBuffer.Length() < _recordStartDelimiter.Length) {
					if (c == _recordStartDelimiter[_delimiterBuffer.Length()]) {
						_delimiterBuffer.Append(c);
					}
					else {
						throw new MailException(ErrorSyntax, "Invalid record start delimiter found.");
					}
				}
				if (_delimiterBuffer.Length() != _recordStartDelimiter.Length) {
					break;
				}
				_delimiterBuffer.Clear();
				_state = StateValue;
				if (_recordStartDelimiter.Length != 0) {
					break;
				}
				_position--;
				break;
			case StateValue:
				// Whitespace may span chunks: when the buffer ends, the state stays StateValue and
				// the next call resumes here.
				while (charClass == CharSpace) {
					if (_position >= _buffer.Length) {
						return;
					}
					c = _buffer[_position++];
					charClass = c < 128 ? CharClasses[(int)c] : CharOther;
				}
				// Reports the skipped whitespace and announces a new value, then picks its kind
				// from its first character.
				FlushToken(TokenSpace);
				OnBeginValue();
				if (c == '[') {
					BeginContainer(true, 3);
					break;
				}
				if (c == '{') {
					BeginContainer(true, 2);
					break;
				}
				// Not a container, so the whole document is this one scalar. StateString checks
				// _scalarDocument to finish the document instead of going to StateSeparator.
				_scalarDocument = true;
				_tokenStart = _position - 1;
				if (c == '"') {
					if (_buildDom) {
						DocumentRoot = new PathNode(DocumentRoot, _tokenStart);
						DocumentRoot.SetLevel(ValueString);
					}
					_state = StateString;
					break;
				}
				// A top-level number is read to its end here. When input runs out, _position is
				// pushed one past the end so CurrentToken still includes the last digit. E.g.
				// input 12 gives _tokenStart 0 and _position 3, so the token is 12 and the
				// document is complete.
				if (charClass == CharNumber) {
					while (charClass == CharNumber) {
						if (_position >= _buffer.Length) {
							_position++;
							break;
						}
						c = _buffer[_position++];
						charClass = c < 128 ? CharClasses[(int)c] : CharOther;
					}
					if (_buildDom) {
						DocumentRoot = new PathNode(DocumentRoot, _tokenStart);
						DocumentRoot.SetLevel(ValueNumber);
						// _position - 1 is just past the last digit, the end offset that
						// GetSelectedJson slices to.
						DocumentRoot.Version = _position - 1;
					}
					CompleteToken(TokenValue, ValueNumber);
					_state = StateDocumentDone;
					break;
				}
				// Other top-level scalars are read up to whitespace or the input end and must be
				// exactly true, false or null in lower case; inside containers StateLiteral
				// ignores letter case.
				while (charClass != CharSpace) {
					if (_position >= _buffer.Length) {
						_position++;
						break;
					}
					c = _buffer[_position++];
					charClass = c < 128 ? CharClasses[(int)c] : CharOther;
				}
				string literal = CurrentToken();
				if (literal.Equals("true") || literal.Equals("false") || literal.Equals("null")) {
					if (_buildDom) {
						DocumentRoot = new PathNode(DocumentRoot, _tokenStart);
						DocumentRoot.SetLevel(literal.Equals("null") ? ValueNull : ValueBoolean);
						DocumentRoot.Version = _position - 1;
					}
					CompleteToken(TokenValue, literal.Equals("null") ? ValueNull : ValueBoolean);
					_state = StateDocumentDone;
					break;
				}
				throw new MailException(ErrorSyntax, "Invalid JSON markup.");
			// After '{' only a member name or the closing '}' may follow. A '}' is handed to
			// StateSeparator by a direct recursive call, so closing an empty object shares its
			// logic.
			case StateObjectStart:
				while (charClass == CharSpace) {
					if (_position >= _buffer.Length) {
						return;
					}
					c = _buffer[_position++];
					charClass = c < 128 ? CharClasses[(int)c] : CharOther;
				}
				_escapeCount = 0;
				FlushToken(TokenSpace);
				if (c == '"') {
					_state = StateName;
					break;
				}
				if (c == '}') {
					_state = StateSeparator;
					_position--;
					ProcessChar();
					return;
				}
				throw new MailException(ErrorSyntax, "Invalid JSON markup.");
			// Starts a value in an array or after a member's colon. _tokenStart is moved back one
			// so the token includes the character just read, such as an opening quote or a first
			// digit.
			case StateElement:
				while (charClass == CharSpace) {
					if (_position >= _buffer.Length) {
						return;
					}
					c = _buffer[_position++];
					charClass = c < 128 ? CharClasses[(int)c] : CharOther;
				}
				_escapeCount = 0;
				FlushToken(TokenSpace);
				_tokenStart--;
				// ItemIndex records where the value text begins, for GetSelectedRawValue with
				// TrackOffsets.
				if (_buildDom) {
					DocumentRoot.ItemIndex = _tokenStart;
				}
				if (charClass == CharNumber) {
					_state = StateNumber;
				}
				else if (c == '"') {
					_state = StateString;
				}
				else if (c == '{') {
					BeginContainer(true, 2);
				}
				else if (c == '[') {
					BeginContainer(true, 3);
				}
				else if (c == ']') {
					_state = StateSeparator;
					_position--;
					ProcessChar();
					return;
				}
				else {
					// Anything else is taken as the start of true, false or null, and is checked
					// when it ends.
					_state = StateLiteral;
				}
				break;
			case StateColon:
				while (charClass == CharSpace) {
					if (_position >= _buffer.Length) {
						return;
					}
					c = _buffer[_position++];
					charClass = c < 128 ? CharClasses[(int)c] : CharOther;
				}
				FlushToken(TokenSpace);
				if (c == ':') {
					_state = StateElement;
					break;
				}
				throw new MailException(ErrorSyntax, "Invalid JSON markup.");
			// Follows a complete value. A ',' starts the next member or element in the same
			// container without pushing, while a closing bracket must match the container popped
			// from _containers.
			case StateSeparator:
				while (charClass == CharSpace) {
					if (_position >= _buffer.Length) {
						return;
					}
					c = _buffer[_position++];
					charClass = c < 128 ? CharClasses[(int)c] : CharOther;
				}
				FlushToken(TokenSpace);
				if (c == ',') {
					BeginContainer(false, _containers.Peek());
				}
				else if (c == '}') {
					if (_containers.Pop() != 2) {
						throw new MailException(ErrorSyntax, "Invalid JSON markup.");
					}
					if (_buildDom) {
						// A '{' or ',' just before '}' means BeginContainer created a member node
						// that never got a value. It is dropped by moving back to the parent
						// before the object is closed.
						if (_lastChar == '{' || _lastChar == ',') {
							DocumentRoot = DocumentRoot.GetParent();
						}
					}
					// In markup mode the bracket is closed first; then, without a DOM, the member
					// name under it is closed, unless the object sits directly in an array.
					if (_writeMarkup) {
						CloseElement("}");
						if (_buildDom) {
							EndValue(ValueObject);
						}
						else {
							string name = _pathStack.PeekName();
							if (!name.Equals("[")) {
								_pathStack.SetMarker(ValueObject);
								CloseElement(name);
							}
						}
					}
					else {
						EndValue(ValueObject);
					}
					// An empty container stack means the top-level value is complete.
					if (_containers.Count() == 0) {
						_state = StateDocumentDone;
					}
				}
				else if (c == ']') {
					if (_containers.Pop() != 3) {
						throw new MailException(ErrorSyntax, "Invalid JSON markup.");
					}
					// For [] BeginContainer already pushed an element entry and, with a DOM, an
					// element node; both are discarded here.
					if (_lastChar == '[') {
						if (!_writeMarkup) {
							CloseElement("");
						}
						if (_buildDom) {
							DocumentRoot = DocumentRoot.GetParent();
						}
					}
					if (_writeMarkup) {
						CloseElement("]");
						if (_buildDom) {
							EndValue(ValueArray);
						}
						else {
							string name = _pathStack.PeekName();
							if (!name.Equals("[")) {
								if (_compactArrays && _lastChar == '"') {
									_pathStack.IncrementTop();
								}
								_pathStack.SetMarker(ValueArray);
								CloseElement(name);
							}
						}
					}
					else {
						EndValue(ValueArray);
					}
					if (_containers.Count() == 0) {
						_state = StateDocumentDone;
					}
				}
				else {
					throw new MailException(ErrorSyntax, "Invalid JSON markup.");
				}
				break;
			// Scans a member name to its unescaped closing quote, carrying _escapeCount across
			// chunk ends. The name excludes both quotes, because _tokenStart was set just after
			// the opening one. The DOM node gets it decoded per string mode, and FlushToken pushes
			// it as a path entry.
			case StateName:
				while (true) {
					if (_escapeCount == 0) {
						if (c == '\\') {
							_escapeCount = 1;
						} else if (c == '"') {
							if (DocumentRoot != null) {
								DocumentRoot.SetName(_stringMode == 0 ? CurrentToken() : DecodeString(_buffer, _tokenStart, _position - 1));
							}
							FlushToken(TokenName);
							_state = StateColon;
							break;
						}
					} else {
						_escapeCount--;
						if (c == 'u') {
							_escapeCount = 4;
						}
					}
					if (_position >= _buffer.Length) {
						return;
					}
					c = _buffer[_position++];
				}
				break;
			// Scans a string value the same way. The extra _position++ makes CurrentToken include
			// the closing quote, so "ab" at offsets 0 to 3 yields all four characters; it is
			// undone afterwards, leaving _position just past the quote.
			case StateString:
				while (true) {
					if (_escapeCount == 0) {
						if (c == '\\') {
							_escapeCount = 1;
						} else if (c == '"') {
							_position++;
							CompleteToken(TokenValue, ValueString);
							// A top-level string ends the document, and Version then holds the
							// offset just past the closing quote.
							if (_scalarDocument) {
								_position--;
								if (_buildDom) {
									DocumentRoot.Version = _position;
								}
								_state = StateDocumentDone;
								break;
							}
							// Without a DOM in markup mode, array elements have no path entry of
							// their own, so CloseElement("") only raises OnMarkup and the '['
							// entry stays; otherwise EndValue closes the value.
							if (_writeMarkup && !_buildDom && _pathStack.PeekName().Equals("[")) {
								if (_compactArrays) {
									_pathStack.IncrementTop();
								}
								CloseElement("");
							} else {
								EndValue(ValueString);
							}
							_state = StateSeparator;
							_position--;
							_tokenStart = _position;
							break;
						}
					} else {
						_escapeCount--;
						if (c == 'u') {
							_escapeCount = 4;
						}
					}
					if (_position >= _buffer.Length) {
						return;
					}
					c = _buffer[_position++];
				}
				break;
			case StateNumber:
				// Whitespace or a terminator ends the number and is pushed back for
				// StateSeparator; any other non-number character is a syntax error.
				if ((charClass & (CharSpace | CharTerminator)) > 0) {
					CompleteToken(TokenValue, ValueNumber);
					if (_writeMarkup && !_buildDom && _pathStack.PeekName().Equals("[")) {
						if (_compactArrays) {
							_pathStack.IncrementTop();
						}
						CloseElement("");
					}
					else {
						EndValue(ValueNumber);
					}
					_state = StateSeparator;
					_position--;
					_tokenStart = _position;
					break;
				}
				else if (charClass == CharNumber) {
					// When the chunk ends mid-number, the state is kept for the next chunk. After
					// the loop the non-number character is pushed back so the next call decides
					// whether it ends the number.
					do {
						if (_position >= _buffer.Length) {
							return;
						}
						c = _buffer[_position++];
						charClass = c < 128 ? CharClasses[(int)c] : CharOther;
					} while (charClass == CharNumber);
					_position--;
					break;
				}
				throw new MailException(ErrorSyntax, "Invalid JSON markup.");
			case StateLiteral:
				// Once whitespace or a terminator arrives, true, false or null is accepted in any
				// letter case. Until then the literal may grow to five characters; a sixth
				// character that does not end it fails at once.
				if ((charClass & (CharSpace | CharTerminator)) > 0) {
					string token = CurrentToken();
					int kind = 0;
					if (CodecUtilities.EqualsIgnoreCase(token, "true") || CodecUtilities.EqualsIgnoreCase(token, "false")) {
						kind = ValueBoolean;
					}
					else if (CodecUtilities.EqualsIgnoreCase(token, "null")) {
						kind = ValueNull;
					}
					else {
						throw new MailException(ErrorSyntax, "Invalid JSON markup.");
					}
					CompleteToken(TokenValue, kind);
					if (_writeMarkup && !_buildDom && _pathStack.PeekName().Equals("[")) {
						if (_compactArrays) {
							_pathStack.IncrementTop();
						}
						CloseElement("");
					}
					else {
						EndValue(kind);
					}
					_state = StateSeparator;
					_position--;
					_tokenStart = _position;
					break;
				}
				else if (_position - _tokenStart - 1 < 5) {
					break;
				}
				throw new MailException(ErrorSyntax, "Invalid JSON markup.");
			case StateRecordEnd:
				// Matches the end delimiter one character at a time and fires OnEndDocument once
				// it is complete; with an empty delimiter the tail has already reported the end.
				// After that, whitespace is skipped, and the next character is pushed back to
				// start a new record or ends a wrapper when it is ')'.
				if (_delimiterBuffer.Length() < _recordEndDelimiter.Length) {
					if (c == _recordEndDelimiter[_delimiterBuffer.Length()]) {
						_delimiterBuffer.Append(c);
					}
					else {
						throw new MailException(ErrorSyntax, "Invalid record end delimiter found.");
					}
					if (_delimiterBuffer.Length() != _recordEndDelimiter.Length) {
						break;
					}
					OnEndDocument();
					break;
				}
				else if (charClass == CharSpace) {
					break;
				}
				_delimiterBuffer.Clear();
				_recordPending = true;
				_position--;
				if (_inParentheses && c == ')') {
					_state = StateEnd;
					break;
				}
				_state = StateRecordStart;
				// An empty path stack is discarded so BeginContainer starts the next record with a
				// fresh root entry.
				if (_pathStack != null && _pathStack.Depth() == 0) {
					_pathStack = null;
				}
				break;
			case StateEnd:
				// After the document only the wrapper's ')' and whitespace are accepted, or
				// anything at all when IgnoreExtraChars is set.
				if (_inParentheses && c == ')') {
					_inParentheses = false;
					break;
				}
				if (_ignoreExtraChars || charClass == CharSpace) {
					break;
				}
				throw new MailException(ErrorSyntax, "Unexpected content found after end of JSON document.");
			default:
				break;
			}
			_lastChar = c;
			// Handles the end of a top-level value. On the first pass (_recordPending true) the
			// end is reported. Formats 1 and 3 then wait in StateDocumentDone, and format 0 moves
			// to StateEnd. Format 2 reports now and goes to StateRecordEnd when there is no end
			// delimiter, or else waits for it. Later passes push back the first non-space
			// character to start the next document or record.
			if (_state == StateDocumentDone) {
				if (_recordPending) {
					if (_inputFormat == 1 || _inputFormat == 3) {
						OnEndDocument();
						_recordPending = false;
						return;
					}
					if (_inputFormat == 2) {
						if (_recordEndDelimiter.Length == 0) {
							OnEndDocument();
							_state = StateRecordEnd;
						}
						_recordPending = false;
						return;
					}
					if (_inputFormat == 0) {
						OnEndDocument();
						_state = StateEnd;
						return;
					}
				}
				else if (_inputFormat == 1 || _inputFormat == 3) {
					if (_inParentheses && c == ')') {
						_state = StateEnd;
						_recordPending = true;
						return;
					}
					if (charClass != CharSpace) {
						_position--;
						_state = StateValue;
						_recordPending = true;
						// Dropping an empty path stack lets BeginContainer start the next document
						// with a new root entry.
						if (_pathStack != null && _pathStack.Depth() == 0) {
							_pathStack = null;
							return;
						}
					}
				}
				else if (_inputFormat == 2 && charClass != CharSpace) {
					_position--;
					_state = StateRecordEnd;
					_recordPending = true;
				}
			}
		}
		/// <summary>
		/// Detaches the selected node from its parent, marks the parent's chain dirty and selects
		/// the parent. When the selection is the top node, the whole tree is discarded and the
		/// selection is left as it is.
		/// </summary>
		public void SelectParent() {
			if (SelectedNode == null) {
				throw new MailException(202, "No element is selected by XPath.");
			}
			if (SelectedNode.GetParent() == null) {
				DocumentRoot = null;
				return;
			}
			PathNode parent = SelectedNode.GetParent();
			MarkDirty(parent);
			parent.RemoveChild(SelectedNode);
			SelectedNode = parent;
		}
		/// <summary>
		/// Compact text of the whole tree, built from the nodes rather than from the source buffer.
		/// </summary>
		public string GetDomJson() {
			return Serialize(DocumentRoot, null);
		}
		/// <summary>
		/// Only object members have names, so the top node and array elements are rejected. The new
		/// name is stored escaped.
		/// </summary>
		public void RenameSelected(string name) {
			if (SelectedNode == null) {
				throw new MailException(202, "No element is selected by XPath.");
			}
			if (SelectedNode.GetParent() == null || SelectedNode.GetParent().GetLevel() == ValueArray) {
				throw new MailException(202, "The selected element has no name.");
			}
			SelectedNode.SetName(EscapeString(name));
			MarkDirty(SelectedNode);
		}
		/// <summary>
		/// The new value is built separately, and its kind, text and children are copied into the
		/// selected node, so the node keeps its place in its parent.
		/// </summary>
		public void ReplaceSelected(string value, int valueType) {
			if (SelectedNode == null) {
				throw new MailException(202, "No element is selected by XPath.");
			}
			PathNode node = CreateNode(value, valueType);
			SelectedNode.SetLevel(node.GetLevel());
			SelectedNode.SetNameText(node.GetNameText());
			SelectedNode.Reset();
			for (PathNode child = node.GetFirstChild(); child != null; child = child.GetNextSibling()) {
				SelectedNode.AddLast(child);
			}
			MarkDirty(SelectedNode);
		}
		/// <summary>
		/// Positions 0 and 1 insert next to the selection, which must sit in an array. Any other
		/// position inserts into the selection, which must itself be an array. MarkDirty on the new
		/// node also marks every ancestor.
		/// </summary>
		public void InsertSibling(string value, int valueType, int position) {
			if (SelectedNode == null) {
				throw new MailException(202, "No element is selected by XPath.");
			}
			if (position == 0 || position == 1) {
				if (SelectedNode.GetParent() == null) {
					throw new MailException(202, "Failed to insert sibling element: the parent cannot be null.");
				}
				if (SelectedNode.GetParent().GetLevel() != ValueArray) {
					throw new MailException(202, "Failed to insert sibling element: the parent element must be an array."
						);
				}
			}
			else if (SelectedNode.GetLevel() != ValueArray) {
				throw new MailException(202, "Failed to insert child element: the current element must be an array.");
			}
			PathNode node = CreateNode(value, valueType);
			SelectedNode.InsertAt(node, position);
			MarkDirty(node);
		}
		/// <summary>
		/// Object counterpart of InsertSibling; the member name is required and is stored escaped.
		/// </summary>
		public void InsertMember(string name, string value, int valueType, int position) {
			if (SelectedNode == null) {
				throw new MailException(202, "No element is selected by XPath.");
			}
			if (CodecUtilities.IsNullOrEmpty(name)) {
				throw new MailException(ErrorSyntax, "Name cannot be null or empty.");
			}
			if (position == 0 || position == 1) {
				if (SelectedNode.GetParent() == null) {
					throw new MailException(202, "Failed to insert sibling element: the parent cannot be null.");
				}
				if (SelectedNode.GetParent().GetLevel() != ValueObject) {
					throw new MailException(202, "Failed to insert sibling element: the parent element must be an object."
						);
				}
			}
			else if (SelectedNode.GetLevel() != ValueObject) {
				throw new MailException(202, "Failed to insert child element: the current element must be an object.");
			}
			PathNode node = CreateNode(value, valueType);
			node.SetName(EscapeString(name));
			SelectedNode.InsertAt(node, position);
			MarkDirty(node);
		}
		/// <summary>
		/// Indented text of the whole tree; the empty starting indent turns line breaks on.
		/// </summary>
		public string GetDomText() {
			return Serialize(DocumentRoot, "");
		}
		/// <summary>
		/// A null indent gives compact output. A non-null indent adds a line break before every
		/// node except the top one, plus two spaces per level. Object members are prefixed with
		/// their stored name in quotes and a colon. Scalars print their stored text, so string text
		/// already carries its quotes.
		/// </summary>
		string Serialize(PathNode node, string indent) {
			if (node == null) {
				return "";
			}
			TextBuilder2 text = new TextBuilder2();
			if (indent != null) {
				if (node.GetParent() != null) {
					text.Append(LineBreak);
				}
				text.Append(indent);
			}
			if (node.GetParent() != null && node.GetParent().GetLevel() == ValueObject && node.GetName().Length > 0) {
				text.Append("\"" + node.GetName() + "\":");
			}
			if (indent != null && node.GetParent() != null && node.GetName().Length > 0) {
				text.Append(" ");
			}
			int kind = node.GetLevel();
			switch (kind) {
			case ValueArray:
				text.Append(ArrayOpen);
				for (PathNode child = node.GetFirstChild(); child != null; child = child.GetNextSibling()) {
					text.Append(Serialize(child, indent == null ? null : indent + "  "));
					text.Append(",");
				}
				// Each child is followed by a comma, and the last comma is cut when there is at
				// least one child; e.g. [1,2, becomes [1,2 before the bracket is added.
				if (node.GetItemCount() > 0) {
					text.SetRange(0, text.Length() - 1);
				}
				if (indent != null) {
					text.Append(LineBreak + indent);
				}
				text.Append(ArrayClose);
				break;
			case ValueObject:
				text.Append(ObjectOpen);
				for (PathNode member = node.GetFirstChild(); member != null; member = member.GetNextSibling()) {
					text.Append(Serialize(member, indent == null ? null : indent + "  "));
					text.Append(",");
				}
				if (node.GetItemCount() > 0) {
					text.SetRange(0, text.Length() - 1);
				}
				if (indent != null) {
					text.Append(LineBreak + indent);
				}
				text.Append(ObjectClose);
				break;
			case ValueString:
				text.Append(node.GetNameText());
				break;
			case ValueNumber:
				text.Append(node.GetNameText());
				break;
			case ValueBoolean:
				// Any stored text other than exactly true is written as false.
				text.Append("true".Equals(node.GetNameText()) ? "true" : "false");
				break;
			case ValueNull:
				text.Append("null");
				break;
			}
			return text.ToString();
		}
		/// <summary>
		/// Marks the node and every ancestor, so GetSelectedJson on any of them re-serializes
		/// instead of slicing source offsets.
		/// </summary>
		void MarkDirty(PathNode node) {
			while (node != null) {
				node.IsDirty = true;
				node = node.GetParent();
			}
		}
		/// <summary>
		/// Marks all descendants, but not the node itself.
		/// </summary>
		void MarkChildrenDirty(PathNode node) {
			for (PathNode child = node.GetFirstChild(); child != null; child = child.GetNextSibling()) {
				child.IsDirty = true;
				MarkChildrenDirty(child);
			}
		}
		/// <summary>
		/// Builds a detached node for an edit. Objects, arrays and ValueAny are parsed from value
		/// by a separate DOM parser, and any parse failure becomes code 202. Their descendants are
		/// marked dirty, because their offsets refer to that parser's buffer, not this one. An
		/// empty value keeps the blank node, which becomes null for ValueAny.
		/// </summary>
		PathNode CreateNode(string value, int valueType) {
			if (valueType < ValueObject || valueType > ValueAny) {
				throw new MailException(202, "Invalid value type.");
			}
			PathNode node = new PathNode();
			node.SetLevel(valueType);
			switch (valueType) {
			case ValueObject:
			case ValueArray:
			case ValueAny:
				if (!CodecUtilities.IsNullOrEmpty(value)) {
					// A fresh parser with no handler, so no callbacks fire while parsing the
					// value.
					JsonDomParser parser = new JsonDomParser(null, new object());
					parser.SetBuildDom(true);
					try {
						parser.FeedText(value);
						parser.ValidateEndState();
					} catch (MailException) {
						throw new MailException(202, "Invalid value.");
					}
					node = parser.DocumentRoot;
					if (valueType != ValueAny && node.GetLevel() != valueType) {
						throw new MailException(202, "Json value's type is inconsistent with value type."
							);
					}
				}
				else if (valueType == ValueAny) {
					node.SetLevel(ValueNull);
					node.SetNameText("null");
				}
				node.SetName("");
				break;
			case ValueString:
				// E.g. the text a/b is stored as "a\/b", quotes included, since EscapeString also
				// escapes slashes.
				node.SetNameText("\"" + EscapeString(value) + "\"");
				break;
			case ValueNumber:
				node.SetNameText(NormalizeNumber(value));
				break;
			case ValueBoolean:
				// Case-sensitive: only lower-case true or false is accepted.
				if (!value.Equals("true") && !value.Equals("false")) {
					throw new MailException(ErrorSyntax, "Bool values must be either 'true' or 'false'.");
				}
				node.SetNameText(value);
				break;
			case ValueNull:
				node.SetNameText("null");
				break;
			}
			MarkChildrenDirty(node);
			return node;
		}
		/// <summary>
		/// The end offset is exclusive.
		/// </summary>
		string Substring(StringBuilder text, int start, int end) {
			return text.ToString(start, end - start);
		}
		int IndexOf(char value, StringBuilder text, int start, int end) {
			for (int i = start; i < end; i++) {
				if (value == (char)text[i]) {
					return i;
				}
			}
			return -1;
		}
		/// <summary>
		/// Copies source[start, end) through the 100-char scratch array; e.g. 250 characters go in
		/// chunks of 100, 100 and 50.
		/// </summary>
		void CopyRange(StringBuilder target, StringBuilder source, int start, int end) {
			target.EnsureCapacity(target.Length + (end - start));
			while (start < end) {
				int count = Math.Min(end - start, _copyBuffer.Length);
				source.CopyTo(start, _copyBuffer, 0, count);
				target.Append(_copyBuffer, 0, count);
				start += count;
			}
		}
		/// <summary>
		/// Applies the string mode to text[start, end). With _trimQuotes, one leading and one
		/// trailing quote are removed, so "ab" becomes ab. With _unescape, each backslash sequence
		/// is decoded, while the plain runs between sequences are copied in bulk.
		/// </summary>
		string DecodeString(StringBuilder text, int start, int end) {
			if (_trimQuotes) {
				if (start < end && text[start] == '"') {
					start++;
				}
				if (start < end && text[(end - 1)] == '"') {
					end--;
				}
			}
			if (end - start < 1) {
				return "";
			}
			if (_unescape) {
				int escape = IndexOf('\\', text, start, end);
				if (escape < 0) {
					return Substring(text, start, end);
				}
				StringBuilder result = new StringBuilder();
				// start always points past the last handled sequence, so each IndexOf searches
				// only text not yet consumed.
				for (; escape >= 0; escape = IndexOf('\\', text, start, end)) {
					if (start < escape) {
						CopyRange(result, text, start, escape);
					}
					escape++;
					start = escape + 1;
					// A backslash as the very last character is kept as is.
					if (escape >= end) {
						result.Append('\\');
						break;
					}
					char c = text[escape];
					switch (c) {
					case '"':
					case '/':
					case '\\':
						result.Append(c);
						continue;
					case 'b':
						result.Append((char)8);
						continue;
					case 'f':
						result.Append((char)12);
						continue;
					case 'n':
						result.Append((char)10);
						continue;
					case 'r':
						result.Append((char)13);
						continue;
					case 't':
						result.Append((char)9);
						continue;
					case 'u':
						if (escape + 4 < end) {
							byte[] bytes = new byte[2];
							bytes[0] = (byte)(int.Parse(
								Substring(text, escape + 1, escape + 3), NumberStyles.HexNumber) & 255);
							bytes[1] = (byte)(int.Parse(
								Substring(text, escape + 3, escape + 5), NumberStyles.HexNumber) & 255);
							result.Append((char)(((bytes[0] & 255) << 8) | (bytes[1] & 255)));
							start += 4;
							continue;
						}
						break;
					}
					// Unrecognized escapes are copied unchanged, backslash included.
					result.Append('\\');
					result.Append(c);
				}
				if (start < end) {
					CopyRange(result, text, start, end);
				}
				return result.ToString();
			}
			return Substring(text, start, end);
		}
		/// <summary>
		/// Called for a new container (push true) and for each ',' (push false, same container).
		/// The first call creates the top entry named json, as a DOM node or a path stack entry.
		/// Objects get a member node that StateName later names, and arrays get an unnamed element
		/// node. Without markup, each array element pushes an empty path entry that EndValue pops.
		/// </summary>
		void BeginContainer(bool push, int container) {
			if (push) {
				_containers.Push(container);
			}
			if (_buildDom) {
				if (DocumentRoot == null) {
					DocumentRoot = new PathNode(DocumentRoot, RootName, _position - 1);
					PushName(RootName);
				}			}
			else if (_pathStack == null) {
				_pathStack = new PathStack();
				PushName(RootName);
			}
			if (container == 2) {
				if (_buildDom) {
					DocumentRoot = new PathNode(DocumentRoot, _position);
				}
				// In markup mode '{' is pushed only when the object opens, not for each member.
				if (_writeMarkup && push) {
					if (!_buildDom && _compactArrays && _pathStack.PeekName().Equals("[")) {
						_pathStack.IncrementTop();
					}
					PushName(ObjectOpen);				}
				_state = StateObjectStart;
				}
			else {
				if (_buildDom) {
					DocumentRoot = new PathNode(DocumentRoot, "", _position);
				}
				if (_writeMarkup) {
					if (push) {
						if (!_buildDom && _compactArrays && _pathStack.PeekName().Equals("[")) {
							_pathStack.IncrementTop();
						}
						PushName(ArrayOpen);
					}
				}
				else {
					PushName("");				}
				_state = StateElement;
			}
			_tokenStart = _position;
		}
		/// <summary>
		/// Closes the value just parsed. With a DOM, the node records its end offset in Version and
		/// its kind, joins its parent's children only now, and the cursor returns to the parent.
		/// Without a DOM, the kind is marked on the top path entry, which CloseElement then pops.
		/// </summary>
		void EndValue(int kind) {
			if (_buildDom) {
				DocumentRoot.Version = _position;
				DocumentRoot.SetLevel(kind);
				OnMarkup(DocumentRoot.GetName());
				if (DocumentRoot.GetParent() != null) {
					DocumentRoot.GetParent().AddLast(DocumentRoot);
					DocumentRoot = DocumentRoot.GetParent();
				}
			} else {
				_pathStack.SetMarker(kind);
				CloseElement(_pathStack.PeekName());
			}
		}
		string CurrentToken() {
			return Substring(_buffer, _tokenStart, _position - 1);
		}
		/// <summary>
		/// Reports the text from _tokenStart up to the character just read, then starts a new token
		/// after it. Empty value and skipped-text tokens are not reported, and TokenSpace reports
		/// the skipped whitespace through OnNumberToken.
		/// </summary>
		void FlushToken(int token) {
			switch (token) {
			case TokenValue:
				if (_position - _tokenStart > 1) {
					string value = _stringMode == 0 ? CurrentToken() : DecodeString(_buffer, _tokenStart, _position - 1);
					OnScalarValue(value);
					if (DocumentRoot != null) {
						DocumentRoot.NameBuffer.SetValue(value);
						if (_trackOffsets && DocumentRoot.NameBuffer.Length == 0) {
							DocumentRoot.ItemIndex = 0;
						}
					}
				}
				break;
			case TokenSpace:
				if (_position - _tokenStart > 1) {
					OnNumberToken(CurrentToken());
				}
				break;
			case TokenName:
				PushName(CurrentToken());
				break;
			}
			_tokenStart = _position;
		}
		/// <summary>
		/// Without a DOM, a value marks its kind on the top path entry. With TrackLastScalar, the
		/// kind and the owning member's name are also recorded, or an empty name when the value
		/// sits directly under a '{' or '[' entry.
		/// </summary>
		void CompleteToken(int token, int kind) {
			if (!_buildDom && token == TokenValue) {
				_pathStack.SetMarker(kind);
				if (_trackLastScalar) {
					_lastKind = kind;
					string name = _pathStack.PeekName();
					_lastScalarValue = name.Equals("{") || name.Equals("[") ? "" : name;
				}
			}
			FlushToken(token);
		}
		/// <summary>
		/// Without a DOM, pushes a path entry; with CompactArrays, a '[' entry starts its counter
		/// at -1 and any other entry at 0. With TrackLastScalar, a '{' or '[' records its kind and
		/// the name of the entry beneath it. OnNameToken is raised in every mode.
		/// </summary>
		void PushName(string name) {
			if (!_buildDom) {
				_pathStack.Push(name);
				if (_compactArrays) {
					_pathStack.SetTopValue(name.Equals("[") ? -1 : 0);
				}
				if (_trackLastScalar) {
					if (!name.Equals("{") && !name.Equals("[")) {
						return;					}
				_lastKind = name.Equals("[") ? ValueArray : ValueObject;
					_pathStack.SetMarker(_lastKind);
					string parent = _pathStack.NameAt(_pathStack.Depth() - 2);
					_lastScalarValue = parent.Equals("{") || parent.Equals("[") ? "" : parent;
				}
			}
			OnNameToken(name);
		}
		/// <summary>
		/// Pops the path entry for name and raises OnMarkup: before popping when WriteEvents is
		/// set, otherwise at the end, which also happens with a DOM. In markup mode the pop is
		/// conditional: an entry equal to name, '[' for ']', and for '}' either '{' or any entry
		/// other than '['.
		/// </summary>
		void CloseElement(string name) {
			if (!_buildDom && _pathStack.Depth() > 0) {
				if (_writeMarkup) {
					if (_writeEvents) {
						OnMarkup(name);
					}
					string top = _pathStack.PeekName();
					if (top.Equals(name) || ((name.Equals("]") && top.Equals("[")) || (name.Equals("}") && (top.Equals("{") || !top.Equals("["))))
							) {						_pathStack.Pop();
					}
				}
				else {
					if (_writeEvents) {
						OnMarkup(name);
					}
					_pathStack.Pop();
				}				if (_trackLastScalar) {
					if (!name.Equals("]") && !name.Equals("}")) {
						return;					}
				_lastKind = name.Equals("]") ? ValueArray : ValueObject;
					_pathStack.SetMarker(_lastKind);
					string top = _pathStack.PeekName();
					_lastScalarValue = top.Equals("[") || top.Equals("{") ? "" : top;
				}
			}
			if (!_writeEvents) {
				OnMarkup(name);
			}
		}
		bool IsJsonPath(string path) {
			if (_pathMode == PathModeJsonPath) {
				return true;
			}
			return PathIterator.IsPath(path);
		}
		public virtual void OnScalarValue(string value) {
			if (_handler != null) {
				_handler.CreateDirectory(value);
			}
		}
		public virtual void OnMarkup(string markup) {
			if (_handler != null) {
				_handler.DeleteDirectory(markup);
			}
		}
		public override void OnMessage(int code, string message) {
			if (_handler != null) {
				_handler.ReportMessage(code, message);
			}
		}
		public virtual void OnNumberToken(string token) {
			if (_handler != null) {
				_handler.DeleteFile(token);
			}
		}
		public virtual void OnNameToken(string name) {
			if (_handler != null) {
				_handler.ChangeDirectory(name);
			}
		}
		public virtual void OnBeginValue() {
			if (_handler != null) {
				_handler.GoUp();
			}
		}
		public virtual void OnEndDocument() {
			if (_handler != null) {
				_handler.GoHome();
			}
		}
		/// <summary>
		/// Trims the text and strips redundant leading zeros while keeping the sign. E.g. -007.5
		/// gives -7.5; 0.5 stays 0.5 because a '.' right after the zeros keeps one zero; 000 and -0
		/// both give 0. Blank input returns an empty string, and the rest of the text is not
		/// checked.
		/// </summary>
		public static string NormalizeNumber(string value) {
			StringBuilder result = new StringBuilder();
			TextBuilder2 text = new TextBuilder2();
			text.SetText(value);
			text.Trim();
			if (text.Length() == 0) {
				return text.GetText();
			}
			bool negative = false;
			bool allZero = true;
			int index = 0;
			for (; index < text.Length() & allZero; index++) {
				char c = text.CharAt(index);
				if (c == '-') {
					negative = true;
				}
				else if (c != '0') {
					allZero = false;
					if (c == '.' || c == 'e' || c == 'E') {
						index--;
					}
					if (index < 0) {
						index = 0;
					}
					break;
				}
			}
			if (allZero) {
				result.Append("0");
				return result.ToString();
			}
			if (negative) {
				result.Append('-');
			}
			result.Append(text.SubstringFrom(index));
			return result.ToString();
		}
		/// <summary>
		/// Escapes with both options on, so slashes and characters 127 to 254 are written escaped.
		/// </summary>
		public static string EscapeString(string value) {
			return EscapeStringWith(value, true, true);
		}
		public static string EscapeStringWith(string value, bool escapeNonAscii, bool escapeSlash) {
			StringBuilder result = new StringBuilder();
			const string hexDigits = "0123456789ABCDEF";
			for (int i = 0; i < value.Length; i++) {
				char c = value[i];
				if (c == '"' || c == '\\' || (escapeSlash && c == '/')) {
					result.Append('\\');
				}
				if (c == (char)8) {
					result.Append("\\b");
				}
				else if (c == (char)12) {
					result.Append("\\f");
				}
				else if (c == (char)10) {
					result.Append("\\n");
				}
				else if (c == (char)13) {
					result.Append("\\r");
				}
				else if (c == (char)9) {
					result.Append("\\t");
				}
				else if (c < 32 || escapeNonAscii && c > 126 && c < 255) {
					result.Append("\\u00");
					result.Append(hexDigits[(c & 255) >> 4]);
					result.Append(hexDigits[c & 15]);
				}
				else {
					result.Append(c);
				}
			}
			return result.ToString();
		}
		/// <summary>
		/// Class of each ASCII code, indexed by the code as the row labels show. Only the
		/// whitespace, number and terminator entries differ from CharOther.
		/// </summary>
		static readonly int[] CharClasses = {
			/* 0, 1, 2, 3, 4, 5, 6, 7, 8, 9,  */ CharOther, CharOther, CharOther, CharOther, CharOther, CharOther, CharOther, CharOther, CharOther, CharSpace,
			/* 10, 11, 12, 13, 14, 15, 16, 17, 18, 19,  */ CharSpace, CharOther, CharSpace, CharSpace, CharOther, CharOther, CharOther, CharOther, CharOther, CharOther,
			/* 20, 21, 22, 23, 24, 25, 26, 27, 28, 29,  */ CharOther, CharOther, CharOther, CharOther, CharOther, CharOther, CharOther, CharOther, CharOther, CharOther,
			/* 30, 31, 32, 33, 34, 35, 36, 37, 38, 39,  */ CharOther, CharOther, CharSpace, CharOther, CharOther, CharOther, CharOther, CharOther, CharOther, CharOther,
			/* 40, 41, 42, 43, 44, 45, 46, 47, 48, 49,  */ CharOther, CharOther, CharOther, CharNumber, CharTerminator, CharNumber, CharNumber, CharOther, CharNumber, CharNumber,
			/* 50, 51, 52, 53, 54, 55, 56, 57, 58, 59,  */ CharNumber, CharNumber, CharNumber, CharNumber, CharNumber, CharNumber, CharNumber, CharNumber, CharOther, CharOther,
			/* 60, 61, 62, 63, 64, 65, 66, 67, 68, 69,  */ CharOther, CharOther, CharOther, CharOther, CharOther, CharOther, CharOther, CharOther, CharOther, CharNumber,
			/* 70, 71, 72, 73, 74, 75, 76, 77, 78, 79,  */ CharOther, CharOther, CharOther, CharOther, CharOther, CharOther, CharOther, CharOther, CharOther, CharOther,
			/* 80, 81, 82, 83, 84, 85, 86, 87, 88, 89,  */ CharOther, CharOther, CharOther, CharOther, CharOther, CharOther, CharOther, CharOther, CharOther, CharOther,
			/* 90, 91, 92, 93, 94, 95, 96, 97, 98, 99,  */ CharOther, CharOther, CharOther, CharTerminator, CharOther, CharOther, CharOther, CharOther, CharOther, CharOther,
			/* 100, 101, 102, 103, 104, 105, 106, 107, 108, 109,  */ CharOther, CharNumber, CharOther, CharOther, CharOther, CharOther, CharOther, CharOther, CharOther, CharOther,
			/* 110, 111, 112, 113, 114, 115, 116, 117, 118, 119,  */ CharOther, CharOther, CharOther, CharOther, CharOther, CharOther, CharOther, CharOther, CharOther, CharOther,
			/* 120, 121, 122, 123, 124, 125, 126, 127,  */ CharOther, CharOther, CharOther, CharOther, CharOther, CharTerminator, CharOther, CharOther };
		}
	}
