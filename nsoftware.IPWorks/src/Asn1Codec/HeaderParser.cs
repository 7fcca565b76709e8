/*
 * Parses CRLF-separated "Name: value" header text into a list of name/argument pairs (FtpCommand)
 * and formats such lists back into text. A line starting with space or tab continues the previous
 * one: parsing joins it to that line, and UnfoldLines removes the break before it. An instance
 * keeps its text and parsed list, while the static helpers work on any ObjectList of FtpCommand
 * entries.
 */
using System;

using System.Runtime.CompilerServices;
using System.Diagnostics.CodeAnalysis;

using Support;
namespace Asn1Codec {
	internal class HeaderParser {
		private static bool IsWhitespace(char c) { return (c == ' ' || c == '\t'); }

		private string text = "";
		private ObjectList headers = new ObjectList();

		internal HeaderParser() { }

		internal HeaderParser(string value) {
			SetText(value);
			ParseHeaders();  }

		public void SetText(string value) { text = value; }

		public int GetCount() {
			return headers.GetCount(); }

		public string GetName(int index) {
			return ((FtpCommand)headers.GetItem(index)).GetCommand(); }

		public string GetValue(int index) {
			return ((FtpCommand)headers.GetItem(index)).GetArgument(); }
		
		public void ParseHeaders() { ParseHeaderList(headers, text); }

		/// <summary>
		/// An empty line or a continuation line (leading space or tab) has no name. A line with no
		/// colon is all name.
		/// </summary>
		internal static string GetNameFromLine(string line) {  // returns name of header, header name is before ':'
			if (line == null || line.Length == 0 || IsWhitespace(line[0])) {
				return ""; }
			int p = line.IndexOf(':');
			if (p == -1) { 
				p = line.Length; }
			return CodecUtilities.SubstringRange(line, 0, p); }

		/// <summary>
		/// Prefers the text after ": " over the text after a bare ':', so "A: b" and "A:b" both
		/// give "b". A continuation line is returned whole, and a named line without a colon gives
		/// "".
		/// </summary>
		internal static string GetValueFromLine(string line) { // header value is after ':'
			if (line == null || line.Length == 0 || IsWhitespace(line[0])) {
				return CodecUtilities.SubstringFrom(line, 0); }
			int i = line.IndexOf(": ", StringComparison.Ordinal);
			if (i != -1) {
				return CodecUtilities.SubstringFrom(line, i + 2); }
			i = line.IndexOf(':');
			if (i != -1) {
				return CodecUtilities.SubstringFrom(line, i + 1); }
			return ""; }
		
		public static void ParseHeaderList(ObjectList list, string source) { ParseHeaderListWithErrors(list, source, null); }
		
		/// <summary>
		/// Clears list first. Each logical line is a physical line plus any following lines that
		/// start with space or tab, joined with their CRLF kept; blank lines are skipped. The name
		/// ends at the first colon outside double quotes. A line without such a colon is skipped,
		/// and if errors is given it is described in errors[0], which later bad lines overwrite.
		/// </summary>
		public static void ParseHeaderListWithErrors(ObjectList list, string source, string[] errors) {
			list.Clear();
			if (source == null || source.Length == 0) { return; }
			int p = 0;
			while (p < source.Length) {
				string line = "";
				while (p < source.Length) {
					int r = source.IndexOf("\r\n", p, StringComparison.Ordinal);
					if (r == -1) {
						int j = p;
						p = source.Length;
						line = line + CodecUtilities.SubstringFrom(source, j);
						break; }
					line = line + CodecUtilities.SubstringRange(source, p, r);
					p = r + 2;
					if (p == source.Length || !IsWhitespace(source[p])) {
						break; }
					line = line + "\r\n"; }
				if (line.Length == 0) {
					continue; }
				int s = 0;
				bool inQuotes = false;
				while (s < line.Length) {
					char c = line[s];
					if (c == '"') { inQuotes = !inQuotes; }
					if (c == ':' && !inQuotes) { break; }
					s++; }
				if (s >= line.Length) {
					if (errors != null) {
						errors[0] = "Invalid header line '" + line + "'."; }
					continue; }
				string strName = CodecUtilities.SubstringRange(line, 0, s++).Trim();
				for(; (s < line.Length) && IsWhitespace(line[s]); s++) { }
				string strValue = CodecUtilities.SubstringFrom(line, s).Trim();
				// A line with an empty name, such as ": more", adds its value to the previous
				// entry instead of making a new one.
				if (strName.Length == 0) {		
					((FtpCommand)list.Last()).AppendArgument(strValue); }
				else {
					list.Add(new FtpCommand(strName, strValue)); } } }

		/// <summary>
		/// Writes "Name: value\r\n" for each entry. An entry with an empty name becomes "
		/// value\r\n", which a later parse joins to the preceding line.
		/// </summary>
		public static string FormatHeaders(ObjectList list) {
			string t = "";
			for (int j = 0; j < list.GetCount(); j++) {
				FtpCommand k = (FtpCommand)list.GetItem(j);
				if (k.GetCommand().Length > 0) { t = t + k.GetCommand() + ":"; }
				t = t + " " + k.GetArgument() + "\r\n"; }
			return t; }
		
		public static bool ContainsHeader(ObjectList list, string name) {
			for (int j = 0; j < list.GetCount(); j++) {
				if (((FtpCommand)list.GetItem(j)).MatchesCommand(name)) { return true; } }
			return false; }

		/// <summary>
		/// Returns the first entry that MatchesCommand accepts, or null when none matches or list
		/// is null.
		/// </summary>
		public static FtpCommand FindHeader(ObjectList list, string name) {
			if (list == null) { return null; }
			for (int j = 0; j < list.GetCount(); j++) {
				FtpCommand k = (FtpCommand)list.GetItem(j);
				if (k.MatchesCommand(name)) { return k; } }
			return null; }
		
		public static string GetHeaderValue(ObjectList list, string name) {
			FtpCommand k = FindHeader(list, name);
			return k == null ? "" : k.GetArgument(); }

		/// <summary>
		/// Removes each CRLF that is followed by space or tab, keeping the whitespace, and drops a
		/// CRLF at the very end. For example, "a\r\n b\r\nc\r\n" becomes "a b\r\nc".
		/// </summary>
		public static string UnfoldLines(string source) {
			string result = "";
			int m;
			for (m = 0; m < source.Length;) {
				int l = source.IndexOf("\r\n", m, StringComparison.Ordinal);
				if (l < 0) {
					result = result + CodecUtilities.SubstringFrom(source, m);
					m = source.Length; }
				else {
					result = result + CodecUtilities.SubstringRange(source, m, l);
					m = l + 2;
					if (m < source.Length && !IsWhitespace(source[m])) {
						result = result + "\r\n"; } } }
			return result; }
	}
}
