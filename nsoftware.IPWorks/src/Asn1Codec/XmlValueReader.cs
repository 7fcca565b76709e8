/*
 * Reads typed values out of a LenientXmlReader by path, turning missing paths and reader errors
 * into empty strings, zero or false. It builds paths by filling "%" placeholders with numbers, and
 * can wrap a run of repeated elements in a plural container tag.
 */
using System;
using System.Text;
namespace Asn1Codec {
	class XmlValueReader {

		/// <summary>
		/// Returns "" both when the path does not exist and when selecting or reading it throws
		/// MailException.
		/// </summary>
		public string GetValueOrEmpty(LenientXmlReader reader, string path) {
			string str;
			if (!reader.PathExists(path)) {
				return "";
			}
			try {
				reader.SelectPath(path);
				str = reader.GetElementValue();
			} catch (MailException) {
				str = "";
			}
			return str;
		}

		public int GetInt(LenientXmlReader reader, string path) {
			return this.ParseInt(this.GetValueOrEmpty(reader, path));
		}

		/// <summary>
		/// Only the first character counts: 1, Y, y, t or T give true, so "yes" and "true" are
		/// true, while "0" and "" are false.
		/// </summary>
		public bool GetBool(LenientXmlReader reader, string path) {
			string str = this.GetValueOrEmpty(reader, path);
			if (str.Length == 0) {
				return false;
			}
			char first = str[0];
			if (first != '1' && first != 'Y' && first != 'y' && first != 't' && first != 'T') {
				return false;
			}
			return true;
		}

		/// <summary>
		/// Unlike GetValueOrEmpty, this skips the existence check and reads the element text rather
		/// than its value.
		/// </summary>
		public string GetStringOrEmpty(LenientXmlReader reader, string path) {
			try {
				reader.SelectPath(path);
				return reader.GetElementText();
			} catch (MailException) {
				return "";
			}
		}

		/// <summary>
		/// Exceptions from the reader are not caught here.
		/// </summary>
		public int ReadInto(LenientXmlReader reader, string path, TextBuilder2 target) {
			reader.SelectPath(path);
			return target.Assign(reader.GetElementValue());
		}

		/// <summary>
		/// The index is zero-based; the path receives index + 1.
		/// </summary>
		public string GetIndexedValue(LenientXmlReader reader, string template, int index) {
			string path = XmlValueReader.FormatIndexes(template, new int[] { index + 1 });
			return this.GetValueOrEmpty(reader, path);
		}

		/// <summary>
		/// With an empty basePath, the root element's name prefixed by "/" becomes the base. The
		/// name is appended with no separator, so it must begin with one.
		/// </summary>
		public string GetPropertyValue(LenientXmlReader reader, string basePath, string name) {
			Support.TextBuilder path = new Support.TextBuilder();
			if (basePath.Length == 0) {
				try {
					reader.SelectPath("/");
				} catch (MailException) {
					return "";
				}
				path.Append("/");
				path.Append(reader.GetElementName());
			} else {
				path.Append(basePath);
			}
			path.Append(name);
			return this.GetValueOrEmpty(reader, path.GetText());
		}

		public string GetDoubleIndexedValue(LenientXmlReader reader, string template, int first, int second) {
			string path = XmlValueReader.FormatIndexes(template, new int[] { first + 1, second + 1 });
			return this.GetValueOrEmpty(reader, path);
		}

		/// <summary>
		/// Wraps the span from the first "&lt;name" to the end of the last "&lt;/name&gt;" in
		/// "&lt;names&gt;" and "&lt;/names&gt;"; if either tag is missing, the xml is copied
		/// unchanged. Example: name "item" and
		/// "&lt;r&gt;&lt;item&gt;a&lt;/item&gt;&lt;item&gt;b&lt;/item&gt;&lt;/r&gt;" give
		/// "&lt;r&gt;&lt;items&gt;&lt;item&gt;a&lt;/item&gt;&lt;item&gt;b&lt;/item&gt;&lt;/items&gt;&lt;/r&gt;".
		/// </summary>
		public void ReplaceElement(string name, string xml, TextBuilder2 result) {
			TextBuilder2 openTag = new TextBuilder2();
			TextBuilder2 closeTag = new TextBuilder2();
			TextBuilder2 listOpenTag = new TextBuilder2();
			TextBuilder2 listCloseTag = new TextBuilder2();
			TextBuilder2 source = new TextBuilder2();
			openTag.Append('<');
			openTag.Append(name);
			closeTag.Append("</");
			closeTag.Append(name);
			closeTag.Append('>');
			listOpenTag.Append('<');
			listOpenTag.Append(name);
			listOpenTag.Append("s>");
			listCloseTag.Append("</");
			listCloseTag.Append(name);
			listCloseTag.Append("s>");
			source.Assign(xml);
			int start = source.IndexOf(openTag.GetString());
			int end = source.LastIndexOf(closeTag.GetString());
			if (start == -1 || end == -1) {
				result.Assign(xml);
				return;
			}
			end += closeTag.Length();
			result.AppendHead(source.GetString(), start);
			result.Append(listOpenTag.GetString());
			source.Slice(start, end);
			result.Append(source.GetString());
			result.Append(listCloseTag.GetString());
			result.Append(CodecUtilities.SubstringFrom(xml, end));
		}

		public static string FormatIndexes(string template, int[] indexes) {
			string[] values = new string[indexes.Length];
			for (int i = 0; i < indexes.Length; i++) {
				values[i] = string.Concat(indexes[i]);
			}
			return XmlValueReader.FormatTemplate(template, values);
		}

		/// <summary>
		/// Each "%" and the one character after it are replaced by the next value, and placeholders
		/// beyond the supplied values become nothing. Example: "/list/item[%d]/name" with {"3"}
		/// gives "/list/item[3]/name".
		/// </summary>
		public static string FormatTemplate(string template, string[] values) {
			string result = "";
			int next = 0;
			for (int i = 0; i < template.Length; i++) {
				if (template[i] == '%') {
					if (next < values.Length) {
						result += values[next];
					}
					i++;
					next++;
				} else {
					result += template[i];
				}
			}
			return result;
		}

		/// <summary>
		/// Reads an optional leading minus, then digits up to the first non-digit: "-42px" gives
		/// -42, while "abc" and "+5" give 0.
		/// </summary>
		public int ParseInt(string text) {
			if (text == null || text.Length == 0) {
				return 0;
			}
			int value;
			int sign = 1;
			int pos = 0;
			if ('-' == text[0]) {
				sign = -1;
				pos++;
			}
			for (value = 0; pos < text.Length; pos++) {
				if (text[pos] < '0' || text[pos] > '9') {
					return sign * value;
				}
				value = 10 * value + (text[pos] - '0');
			}
			return sign * value;
		}
	}
}
