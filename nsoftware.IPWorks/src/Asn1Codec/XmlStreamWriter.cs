using System;
using System.Text;
using System.IO;

using Support;

namespace Asn1Codec {
	/* XML Writing class */
	internal class XmlStreamWriter : ScriptedSession {
		/* Error Constants */
		public const int ErrorUnspecified = 400;
		public const int ErrorInvalidState = 401;
		public const int ErrorInvalidName = 402;

		/* Private Fields */
		private IErrorReporter errorReporter;
		private StreamAdapter outputStream;
		private StreamAdapter activeStream;

		private const int StateInitial = 0;
		private const int StateStartElement = 1;
		private const int StateEndElement = 2;
		private const int StateAttribute = 3;
		private const int StateText = 4;
		private const int StateComment = 5;
		private const int StateCData = 6;
		private const int StateDeclaration = 7;
		private const int StateRaw = 8;

		private int state;
		private int indentLevel;
		private bool hasOutput;

		private string filePath = "";
		private string indentChars = "\t";
		private string newLineChars = "\r\n";
		private bool closeOutput = true;
		private bool closeActiveStream = true;
		private ByteBuffer buffer = new ByteBuffer();
		private ObjectStack elements = new ObjectStack();
		private char quoteChar = '\"';

		/* Constructor */
		public XmlStreamWriter(object em, object rc) : base(rc) {
			if (em is IErrorReporter)
				errorReporter = (IErrorReporter)em;

			SetCharset("utf-8");
		}

		/* Set the receiver of error messages */
		public void SetHandler(object em) {
			if (em is IErrorReporter)
				errorReporter = (IErrorReporter)em;
		}

		/* Properties */
		public string GetFilePath() {
			return filePath;
		}

		/// <summary>
		/// A file path and a stream exclude each other. Setting a non-empty path drops the stream.
		/// </summary>
		public void SetFilePath(string value) {
			filePath = (value != null ? value : "");
			if (filePath.Length > 0)
				outputStream = null;
		}

		public string GetIndentChars() {
			return indentChars;
		}

		public void SetIndentChars(string value) {
			indentChars = (value != null ? value : "");
		}

		public string GetNewLineChars() {
			return newLineChars;
		}

		public void SetNewLineChars(string value) {
			newLineChars = (value != null ? value : "");
		}

		public bool GetCloseOutput() {
			return closeOutput;
		}

		public void SetCloseOutput(bool value) {
			closeOutput = value;
		}

		public char GetQuoteChar() {
			return quoteChar;
		}

		public void SetQuoteChar(char value) {
			quoteChar = value;
		}

		public byte[] GetOutputBytes() {
			return buffer.ToArray();
		}

		public int GetDepth() {
			return elements.GetCount();
		}

		/* Property overrides */
		protected internal override string ApplyOption(PropertyRequest setvalue) {
			if (setvalue.Matches("CloseStream")) {
				if (setvalue.IsQuery())
					return GetCloseOutput().ToString() ?? "";
				SetCloseOutput(setvalue.GetBool());
				return "";
			}

			if (setvalue.Matches("QuoteChar")) {
				if (setvalue.IsQuery())
					return GetQuoteChar().ToString() ?? "";
				// Only the first character of the value is used.
				SetQuoteChar(setvalue.GetValue()[0]);
				return "";
			}

			return base.ApplyOption(setvalue);
		}

		/* Clean up state */
		public void Reset() {
			try {
				CloseStream();
			} catch (MailException) {
			}

			buffer.Clear();
			elements.Clear();
			state = StateInitial;
			indentLevel = 0;
			hasOutput = false;
		}

		/* Flush all incomplete elements.
		 *
		 * Note that this does not flush the destination stream.
		 */
		public void Finish() {
			MailException caughtException = null;
			try {
				while (elements.GetCount() > 0)
					WriteEndElement();            // Close all open elements
			} catch (MailException ex) {
				caughtException = ex;     // Remember the exception, we don't want to leave the
										//  document in an incomplete state.
			}

			CloseStream();                       // Close the destination stream
			elements.Clear();
			state = StateInitial;
			indentLevel = 0;

			if (caughtException != null)
				throw caughtException;
		}

		/* Set the destination stream */
		public void SetStream(StreamAdapter os) {
			outputStream = os;
			if (outputStream != null)
				filePath = "";
		}

	#pragma warning disable IDE0079
	#pragma warning disable CA1031
		/* Flush the destination stream */
		public void Flush() {
			if (outputStream != null) {
				try {
					outputStream.Flush();
				} catch (IOException ex) {
					throw new MailException((Exception)ex);
				}
			}
		}
	#pragma warning restore CA1031
	#pragma warning restore IDE0079

		/* Start a new element */
		public void WriteStartElement(string name, string ns) {
			string[] newns = new string[1];
			string[] newpfx = new string[1];

			ParseName(name, newpfx, newns);
			ChangeState(StateStartElement);

			XmlElementName einfo = new XmlElementName(newpfx[0], newns[0], ns);
			// The outermost element gets an empty default declaration, already marked as written.
			// An unprefixed element with an empty namespace therefore never emits xmlns="".
			if (elements.IsEmpty())
				einfo.AddAttribute("", "").SetDefault(true);

			// The element is pushed before the lookup, so its own declarations are part of the
			// search.
			elements.Push(einfo);
			if (FindNamespace(newpfx[0], ns, true) == null)
				einfo.AddAttribute(newpfx[0], ns);

			WriteDirect(("<" + name));
		}

		/* Close an element */
		public void WriteEndElement() {
			ChangeState(StateEndElement);
			elements.Pop();
		}

		/* Write a simple content element */
		public void WriteElementString(string name, string ns, string content) {
			WriteStartElement(name, ns);
			WriteString(content);
			WriteEndElement();
		}

		/* Write an attribute for the current element */
		public void WriteAttributeString(string name, string ns, string value) {
			string[] newpfx = new string[1];
			string[] newns = new string[1];

			ParseName(name, newns, newpfx);
			ChangeState(StateAttribute);

			// If this is an explicit xml: attribute
			// then just write it, no checking needed!
			if (IsXmlPrefix(newns[0], newpfx[0])) {
				WriteDirect((" " + name + "="));
				WriteQuoted(value);
				return;
			}

			// Check if the declaration is for this element and we didn't
			// already write it.  This will mean that they have explicitly
			// declared the namespace.
			if (IsNamespaceDeclaration(newns, newpfx)) {
				// Write (or change) the namespace declaration for the current element
				NamespaceNode currdecl = FindNamespace(newpfx[0], value, true);
				if (currdecl == null) {
					XmlElementName celem = (XmlElementName)elements.Peek();
					celem.AddAttribute(newpfx[0], value);
				}

				return;         // Don't write out xmlns:pfx attribute
			}

			// OK, write the attribute, but  create a namespace for
			// the element if it hasn't already been declared for an attribute
			WriteDirect((" " + name + "="));
			WriteQuoted(value);

			// An attribute in a namespace needs a declaration for its prefix. With no prefix
			// given, the element's own prefix is used. Passing false makes rebinding that prefix
			// on this element an error.
			if (!IsEmptyValue(newns[0]) || !IsEmptyValue(ns)) {
				if (IsEmptyValue(newns[0])) {
					// Use the prefix of the current element
					XmlElementName celem = (XmlElementName)elements.Peek();
					newns[0] = celem.prefix;
				}

				if (FindNamespace(newns[0], ns, false) == null) {
					XmlElementName xinfo = (XmlElementName)elements.Peek();
					xinfo.AddAttribute(newns[0], ns);
				}
			}
		}

		/* Write text content */
		public void WriteString(string content) {
			if (content != null && content.Length > 0) {
				ChangeState(StateText);
				WriteData(content, true);
			}
		}

		/* Write raw content */
		public void WriteRaw(string rawcontent) {
			if (rawcontent != null && rawcontent.Length > 0) {
				ChangeState(StateRaw);
				WriteData(rawcontent, false);
			}
		}

		/* Write a comment */
		public void WriteComment(string comment) {
			if (comment != null && comment.Length > 0) {
				ChangeState(StateComment);
				WriteDirect("<!-- ");
				WriteData(comment, true);
				WriteDirect(" -->");
			}
		}

		/* Write some data as a CDATA content element */
		public void WriteCData(string cdata) {
			if (cdata != null && cdata.Length > 0) {
				ChangeState(StateCData);
				// CDATA content is written unescaped.
				WriteData(("<![CDATA[" + cdata + "]]>"), false);
			}
		}

		/* Write the XML Declaration element */
		public void WriteXmlDeclaration(string version, bool bEnc, bool bStandalone) {
			ChangeState(StateDeclaration);
			WriteDirect("<?xml version=");
			WriteQuoted(version);

			if (bEnc) {
				WriteDirect(" encoding=");
				WriteQuoted(TextEncoder.GetEncodingName());
			}

			if (bStandalone) {
				WriteDirect(" standalone=");
				WriteQuoted("yes");
			}

			WriteDirect("?>");
		}

		/* Check a string for a special value */
		private bool IsEmptyValue(string s) {
			return (s == null || s.Length == 0);
		}

		/* Parse the name parts and check the names */
		private void ParseName(string name, string[] outprefix, string[] outLocalName) {
			outprefix[0] = "";
			outLocalName[0] = name;         // Setup the defaults

			bool bIsValid = false;

			// A colon at position 0 leaves bIsValid false. A trailing colon gives an empty local
			// name, which is also rejected.
			int ix = name.IndexOf(':', 0);
			if (ix > 0) {
				outprefix[0] = CodecUtilities.SubstringRange(name, 0, ix);
				outLocalName[0] = CodecUtilities.SubstringFrom(name, ix + 1);
				bIsValid = IsValidName(outprefix[0]);
				bIsValid = bIsValid && IsValidName(outLocalName[0]);
			} else if (ix < 0) {
				bIsValid = IsValidName(outLocalName[0]);
			}

			if (!bIsValid)
				throw new MailException(ErrorInvalidName, ("Invalid XML name: \"" + name + "\"."));
		}

		/* Validate an XML prefix or name */
		private bool IsValidName(string s) {
			if (s.Length == 0)
				return false;
			if (!LenientXmlReader.IsNameStartChar( s[0]))
				return false;

			for (int i = 1; i < s.Length; i++) {
				if (!LenientXmlReader.IsNameChar( s[i]))
					return false;
			}

			return true;
		}

		/* Check for a namespace declaration attribute name */
		private bool IsNamespaceDeclaration(string[] newns, string[] newpfx) {
			// "xmlns:pfx" arrives with "xmlns" in the first slot. A bare "xmlns" arrives in the
			// second slot, which is then cleared to mean the default prefix.
			if (newns[0].Equals("xmlns"))
				return true;
			else if (newns[0].Length == 0 && newpfx[0].Equals("xmlns")) {
				newpfx[0] = "";
				return true;
			}

			return false;
		}

		/* Check for reserved "xml" prefix attribute */
		private bool IsXmlPrefix(string lpfx, string pfx) {
			return (lpfx.Equals("xml"));
		}

		/* Check the given operation for the current state.  We open up the
		 * XML output stream/file when an action that requires actual output
		 * is requested.
		 */
		private void ChangeState(int newState) {
			/* Do any destination setup */
			if (activeStream == null) {
				if (filePath.Length > 0) {
					try {
						activeStream = StreamAdapter.FromStream(new BufferedReaderAdapter(StreamAdapter.Open(new FileSource(filePath))));
						closeActiveStream = true;
						hasOutput = false;
					} catch (IOException) {
						string msg = "Cannot open file \"" + filePath + "\".";
						throw new MailException(ErrorFileOpen, msg);
					}
				} else if (outputStream != null) {
					activeStream = outputStream;
					closeActiveStream = closeOutput;
					hasOutput = false;
				}
			}

			XmlElementName currElem = null;          // Current element info

			/* Get the current element for those actions that need it */
			if (!elements.IsEmpty())
				currElem = (XmlElementName)elements.Peek();

			/* Check any state transitions */
			switch (newState) {
			case StateStartElement: // Start a new element
				if (state == StateStartElement || state == StateAttribute)
					CompleteStartTag(false);     // New element, so terminate the starting element

				WriteIndent();
				indentLevel++;

				break;
			case StateEndElement: // End current element
				if (elements.IsEmpty())        // No elements currently open
					throw new MailException(ErrorInvalidState, "No elements are currently open.");

				// An element with no children is closed as a self-closing tag, " />".
				if (state == StateStartElement || state == StateAttribute) {         // We haven't started this element's children yet
					CompleteStartTag(true);                  // Complete the element end also.
					indentLevel--;
				} else {                        // Close the previous element.
					indentLevel--;
					WriteIndent();
					WriteDirect(("</" + currElem.GetQualifiedName() + ">"));
				}

				break;
			case StateText: // Text content
				if (elements.IsEmpty())        // No elements currently open
					throw new MailException(ErrorInvalidState, "Can't write content text here.");
				if (state == StateStartElement || state == StateAttribute)
					CompleteStartTag(false);

				// Once an element has text, WriteIndent adds no newlines or indents inside it, so
				// mixed content is not changed by whitespace.
				currElem.isDeclared = true;           // We have text content

				break;
			case StateAttribute: // Element attributes
				if (state != StateStartElement &&                 // State must be in an element start
					state != StateAttribute)                  // or after another attribute
					throw new MailException(ErrorInvalidState, "Attributes cannot be written at this time.");

				break;
			case StateComment: // Comment
				if (state == StateStartElement || state == StateAttribute)
					CompleteStartTag(false);

				WriteIndent();

				break;
			case StateCData: // CDATA content
				if (state == StateStartElement || state == StateAttribute)
					CompleteStartTag(false);

				currElem.isDeclared = true;            // We have text content

				break;
			case StateDeclaration: // XML Declaration
				// Only the initial state or the state after an end tag is accepted.
				if (state != StateInitial &&
					state != StateEndElement)
					throw new MailException(ErrorInvalidState, "Cannot write an XML declaration at this time.");

				break;
			case StateRaw: // Raw Content
				if (state == StateStartElement ||
					state == StateAttribute)
					CompleteStartTag(false);

				if (currElem != null)
					currElem.isDeclared = true;

				break;

			}

			state = newState;
		}

		/* Close off the current element and change to the content state.
		 * This is done when switching to another "state"
		 */
		private void CompleteStartTag(bool bClose) {
			XmlElementName currElem = (XmlElementName)elements.Peek();

			/* Write any namespace declarations for this element */
			for (int i = 0; i < currElem.attributes.GetCount(); i++) {
				NamespaceNode decl = (NamespaceNode)currElem.attributes.GetItem(i);

				if (!decl.IsDefault()) {
					// Marking the declaration as written ensures it is written once only, even if
					// this runs again for the same element.
					decl.SetDefault(true);

					WriteDirect(" xmlns");
					if (decl.GetPrefix().Length > 0)
						WriteDirect((":" + decl.GetPrefix()));

					WriteDirect("=");
					WriteQuoted(decl.GetNamespaceUri());
				}
			}

			/* Close the element if requested */
			WriteDirect(bClose ? " />" : ">");
		}

		/* Find the matching declaration in the element stack, starting
		 * with the current element.
		 *
		 * If bothAtTop is false, the prefix must not already be bound to a
		 * different namespace on the current element, because the same
		 * prefix cannot be mapped to two namespaces on one element.
		 */
		private NamespaceNode FindNamespace(string prefix, string ns, bool bothAtTop) {
			for (int i = 0; i < elements.GetCount(); i++) {
				XmlElementName relem = (XmlElementName)elements.PeekAt(i);

				NamespaceNode rinfo = relem.FindAttribute(prefix);
				if (rinfo != null) {
					if (rinfo.MatchesNamespace(ns))
						return rinfo;

					// Only the innermost element (index 0) rejects a second binding of the same
					// prefix. On outer elements a mismatch just means a new declaration is needed.
					if (i == 0 && !bothAtTop) {       // Don't allow same prefix to be bound to TWO namespaces
						string msg = ("The prefix \"" + prefix + "\" cannot be mapped to namespace \"" + ns +
										"\" because it has already been mapped to \"" + rinfo.GetNamespaceUri() + "\".");
						throw new MailException(ErrorInvalidState, msg);
					}

					return null;
				}
			}

			return null;
		}

		/* Do indenting for an open tag */
		private void WriteIndent() {
			// Nothing has been written yet, so the document starts with no leading newline.
			if (!hasOutput)       // Nothing written, no leading newlines or indents
				return;
			if (!elements.IsEmpty() && ((XmlElementName)elements.Peek()).isDeclared)       // No indenting or newlines with text content
				return;

			if (newLineChars.Length > 0)
				WriteDirect(newLineChars);

			if (indentChars.Length > 0) {
				for (int i = 0; i < indentLevel; i++)
					WriteDirect(indentChars);
			}
		}

		/* Write a data value escaping the value */
		private void WriteQuoted(string value) {
			// Escape replaces both quote kinds, so either quote character is valid.
			WriteDirect(quoteChar + Escape(value) + quoteChar);
		}

		/* Write a value directly into the doc */
		private void WriteDirect(string value) {
			WriteData(value, false);
		}

		/* Write a value directly into the doc, optionally encode reserved chars */
		private void WriteData(string value, bool encodereserved) {
			if (value != null && value.Length > 0) {
				string datastr = encodereserved ? Escape(value) : value;
				WriteBytes(TextEncoder.GetBytes(datastr));
			}
		}

		/* Write the byte data into the destination stream */
	#pragma warning disable IDE0079
	#pragma warning disable CA1031
		private void WriteBytes(byte[] cbuff) {
			// Without an active stream, bytes collect in the buffer that GetOutputBytes returns.
			hasOutput = true;  // Have something written

			if (activeStream != null) {
				try {
					activeStream.Write(cbuff, 0, cbuff.Length);
				} catch (IOException ex) {
					throw new MailException(ex);
				}
			} else
				buffer.Append(cbuff);
		}
	#pragma warning restore CA1031
	#pragma warning restore IDE0079

		/* Close off the destination stream */
		private void CloseStream() {
			if (closeActiveStream && activeStream != null) {
			#pragma warning disable IDE0079
			#pragma warning disable CA1031
				try {
					activeStream.Close();
				} catch (IOException) {
				}
			#pragma warning restore CA1031
			#pragma warning restore IDE0079
			}

			// The stream reference is dropped even when it is not closed, so later output needs
			// SetStream again or goes to the buffer.
			outputStream = activeStream = null;
			hasOutput = false;
		}

		/* Escape the reserved characters */
		private string Escape(string value) {
			// The ampersand must be replaced first. Otherwise the "&" in the entities added below
			// would be escaped again.
			value = value.Replace("&", "&amp;");
			value = value.Replace("<", "&lt;");
			value = value.Replace(">", "&gt;");

		#pragma warning disable IDE0079
		#pragma warning disable CA1307
			value = value.Replace("\"", "&quot;");
			value = value.Replace("\'", "&apos;");
		#pragma warning restore CA1307
		#pragma warning restore IDE0079

			return value;
		}

		/* Direct event firing */
		public override void ReportMessage(int eCode, string eMsg) {
			if (errorReporter != null)
				errorReporter.Report(eCode, eMsg);
		}
	}
}
