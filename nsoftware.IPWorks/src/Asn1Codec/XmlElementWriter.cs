/*
 * Appends XML elements as text to the builder, ending each closing tag or element with CRLF. Names
 * and values are escaped only while escapeNames is true. Every write method returns 0, and the
 * overloads only turn builders or numbers into strings before reaching the string form of
 * WriteElement.
 */
namespace Asn1Codec {
	class XmlElementWriter : TextBuilder2 {
		/// <summary>
		/// True by default; turning it off makes names and element values go in verbatim.
		/// </summary>
		private bool escapeNames;

		public XmlElementWriter() {
			this.escapeNames = true;
		}

		public void SetEscapeNames(bool value) {
			this.escapeNames = value;
		}

		public int WriteOpenTag(string name) {
			return this.WriteOpenTagWithBreak(name, true);
		}

		/// <summary>
		/// Unlike the other tag writers, this one appends the name as given regardless of
		/// escapeNames, and the trailing line break is optional.
		/// </summary>
		public int WriteOpenTagWithBreak(string name, bool lineBreak) {
			int result = 0;
			this.Append('<');
			this.Append(name);
			this.Append('>');
			if (lineBreak) {
				this.Append("\r\n");
			}
			return result;
		}

		public int WriteCloseTag(string name) {
			int result = 0;
			this.Append("</");
			if (this.escapeNames) {
				this.AppendEscaped(name);
			} else {
				this.Append(name);
			}
			this.Append(">\r\n");
			return result;
		}

		/// <summary>
		/// Writes a self-closing tag with a space before the slash, for example "&lt;br /&gt;",
		/// followed by CRLF.
		/// </summary>
		public int WriteEmptyTag(string name) {
			int result = 0;
			this.Append('<');
			if (this.escapeNames) {
				this.AppendEscaped(name);
			} else {
				this.Append(name);
			}
			this.Append(" />\r\n");
			return result;
		}

		/// <summary>
		/// With writeEmpty false, a null or empty value writes nothing; with it true, the element
		/// is written anyway. Example: name "a" and value "1" give "&lt;a&gt;1&lt;/a&gt;" plus
		/// CRLF, with the value escaped along with the name when escapeNames is set.
		/// </summary>
		public int WriteElement(string name, string value, bool writeEmpty) {
			int result = 0;
			if (!writeEmpty && (value == null || TextLength(value) == 0)) {
				return 0;
			}
			this.Append('<');
			if (this.escapeNames) {
				this.AppendEscaped(name);
			} else {
				this.Append(name);
			}
			this.Append('>');
			if (this.escapeNames) {
				this.AppendEscaped(value);
			} else {
				this.Append(value);
			}
			this.Append("</");
			if (this.escapeNames) {
				this.AppendEscaped(name);
			} else {
				this.Append(name);
			}
			this.Append(">\r\n");
			return result;
		}

		public int WriteElement(TextBuilder2 name, string value, bool writeEmpty) {
			return this.WriteElement(name.GetString(), value, writeEmpty);
		}

		public int WriteElement(TextBuilder2 name, TextBuilder2 value, bool writeEmpty) {
			return this.WriteElement(name.GetString(), value.GetString(), writeEmpty);
		}

		public int WriteElement(string name, TextBuilder2 value, bool writeEmpty) {
			return this.WriteElement(name, value.GetString(), writeEmpty);
		}

		public int WriteElement(string name, int value, bool writeEmpty) {
			return this.WriteElement(name, value.ToString(), writeEmpty);
		}

		/// <summary>
		/// Forwards to the three-argument WriteLongElement, which formats the long with ToString
		/// and writes it like a string value.
		/// </summary>
		public int WriteLongElement2(string name, long value, bool writeEmpty) {
			return this.WriteLongElement(name, value, writeEmpty);
		}

		public int WriteLongElement(string name, long value) {
			return this.WriteLongElement2(name, value, false);
		}

		public int WriteElement(TextBuilder2 name, int value, bool writeEmpty) {
			return this.WriteElement(name.GetString(), value, writeEmpty);
		}

		public int WriteElement(string name, string value) {
			return this.WriteElement(name, value, false);
		}

		public int WriteElement(TextBuilder2 name, string value) {
			return this.WriteElement(name, value, false);
		}

		public int WriteElement(TextBuilder2 name, TextBuilder2 value) {
			return this.WriteElement(name, value, false);
		}

		public int WriteElement(string name, TextBuilder2 value) {
			return this.WriteElement(name, value, false);
		}

		public int WriteElement(string name, int value) {
			return this.WriteElement(name, value, false);
		}

		public int WriteElement(TextBuilder2 name, int value) {
			return this.WriteElement(name, value, false);
		}

		/// <summary>
		/// Treats null as length 0.
		/// </summary>
		private static int TextLength(string text) {
			if (text == null) {
				return 0;
			}
			return text.Length;
		}

		public int WriteLongElement(string name, long value, bool writeEmpty) {
			return this.WriteElement(name, value.ToString(), writeEmpty);
		}

		public int WriteLongElement2(string name, long value) {
			return this.WriteLongElement(name, value, false);
		}
	}
}
