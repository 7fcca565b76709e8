/*
 * Encodes header text into RFC 2047 encoded words with line folding, decodes such words back, and
 * holds the charset pair used to convert bytes. EncodeHeaderValue splits the text into
 * whitespace-led tokens and groups them into runs by charset. AppendEncodedWord writes each run
 * either as plain bytes or as "=?cs?B?...?=" chunks sized to the line limit. AppendToken folds the
 * growing buffer at whitespace whenever a line gets too long. DecodeHeaderValue reverses encoded
 * words and then decodes escape-delimited spans with Iso2022JpCharsetName. Instance state is the
 * mode set by ApplyMode plus charsetName, which drives decoding, and encodingName, which drives
 * encoding.
 */
namespace Asn1Codec
{
using System;

using Support;



class MimeHeaderEncoder : CodecUtilities
{

    private static ObjectList defaultCharsets;
    private int mode;
    private string encodingName;
    private string charsetName;
    static MimeHeaderEncoder()
    {
        defaultCharsets = new ObjectList();
        defaultCharsets.Add("");
        defaultCharsets.Add("US-ASCII");
    }

    private ObjectList modeCharsets = new ObjectList();

    /// <summary>
    /// When useCodePage is false no mode is applied, so mode stays 0 and both names stay null;
    /// otherwise mode 1 is chosen only when Utf8Encoding() reports code page 932.
    /// </summary>
    public MimeHeaderEncoder(bool useCodePage)
    {
        if(useCodePage)
        {
            if(Utf8Encoding().CodePage == 932)
            {
                ApplyMode(1);
            }
            else
            {
                ApplyMode(0);
            }
        }
    }

    public MimeHeaderEncoder() : this(true)
    {
    }

    internal void ApplyMode(int conv)
    {
        // Any value other than 0 or 1 becomes 0, so ApplyMode(5) behaves as ApplyMode(0); mode 1
        // sets encodingName to Iso2022JpCharsetName and charsetName to "".
        mode = (conv >= 2 || conv < 0) ? 0 :  conv;
        modeCharsets = new ObjectList();
        switch(mode)
        {
            case 0 :
                encodingName = charsetName = null;
                modeCharsets.Add("");
                modeCharsets.Add("US-ASCII");
                break;
            case 1 :
                encodingName = Iso2022JpCharsetName;
                charsetName = "";
                modeCharsets.Add("");
                modeCharsets.Add("US-ASCII");
                modeCharsets.Add(Iso2022JpCharsetName);
                break;
            default :
                break;

        }
    }

    internal int GetMode()
    {
        return mode;
    }

    internal void Reapply()
    {
        ApplyMode(mode);
    }

    /// <summary>
    /// Joins the names as "charset/encoding", dropping the slash when the charset is empty and
    /// dropping the encoding when it is empty or equal to the charset; "a" and "b" give "a/b", ""
    /// and "b" give "b", and "a" and "a" give "a".
    /// </summary>
    internal string GetFullCharset()
    {
        string fullCharset = charsetName == null ? "" : charsetName;

        if(encodingName != null && encodingName.Length > 0 && !fullCharset.Equals(encodingName))
        {
            if(fullCharset.Length > 0)
            {
                fullCharset = fullCharset + "/";
            }

            fullCharset = fullCharset + encodingName;
        }

        return fullCharset;
    }

    /// <summary>
    /// Inverse of GetFullCharset: "a/b" sets charset "a" and encoding "b", while a string without a
    /// slash sets both names to the whole string, so "a" round-trips.
    /// </summary>
    internal void SetFullCharset(string charset)
    {
        if(charset == null)
        {
            charset = "";
        }

        int slash;

        slash = charset.IndexOf("/", StringComparison.Ordinal);
        charsetName = slash == -1 ? charset : charset.Substring(0, slash);
        encodingName = slash == -1 ? charset : charset.Substring(slash + 1);
    }

    internal string GetCharset()
    {
        if(charsetName != null)
        {
            return charsetName;
        }

        return "";
    }

    internal void SetCharset(string charset)
    {
        charsetName = charset;
    }

    internal void SetEncodingName(string str)
    {
        encodingName = str == null ? "" : str;
    }

    internal string GetEncodingName()
    {
        if(encodingName != null)
        {
            return encodingName;
        }

        return "";
    }

    private static string GetCharsetFor(char ch)
    {
        // 65408 is 0xFF80, so the mask is zero exactly for codes 0 to 127; those need no charset,
        // and any other char gets Utf8CharsetName.
        if((ch & 65408) == 0)
        {
            return "";
        }

        return Utf8CharsetName;
    }

    internal string EncodeHeader(string str, int convention)
    {
        // convention is passed on as the line-length limit, with no prefix and no forced charset.
        return EncodeHeaderValue("", str, convention, "");
    }

    internal string EncodeHeaderFolded(string str, string charset, int convention)
    {
        return EncodeHeaderValue(str, charset, convention, encodingName == null ? "" : encodingName);
    }

    /// <summary>
    /// Returns the new length of the current line. Once len exceeds lineLen, the buffer is split at
    /// its last space or tab, and that whitespace plus everything after it moves behind a CRLF, so
    /// the continuation line starts with whitespace. With lineLen 10, "Subject: hello" becomes
    /// "Subject:\r\n hello" and the returned length is 6.
    /// </summary>
    private static int AppendToken(ByteBuffer curLine, byte[] token, int len, int lineLen)
    {

        curLine.Append(token);
        len += token.Length;
        if(len > lineLen)
        {
            int lineEnd;
            byte[] lw;

            lineEnd = Math.Max(curLine.LastIndexOf(PlatformInfo.SpaceBytes), curLine.LastIndexOf(PlatformInfo.TabBytes));
            // Without any space or tab there is no fold point, so the line is left over-long.
            if(lineEnd < 0)
            {
                return len;
            }
            // If only whitespace separates the fold point from an earlier CR or LF, folding would
            // leave a whitespace-only line, so the buffer is left as is.
            for(int i = lineEnd - 1;i > 0;i--)
            {
                byte c = curLine.ByteAt(i);

                if(c == 10 || c == 13)
                {
                    return len;
                }

                if(c != 9 && c != 32)
                {
                    break;
                }
            }

            lw = curLine.GetBytesFrom(lineEnd);
            curLine.Truncate(lineEnd).Append(PlatformInfo.CrLfBytes).Append(lw);
            len = lw.Length;
        }

        return len;
    }

    private static void AppendEncodedWord(ByteBuffer ret, string str, string cs, string prevCS, int lineLen)
    {
        // LastIndexOf gives -1 when there is no CRLF, and -1 + 2 = 1 is mapped back to 0, so
        // lineLength counts from the start of the buffer.
        int startLine = ret.LastIndexOf(PlatformInfo.CrLfBytes) + 2;

        if(startLine == 1)
        {
            startLine = 0;
        }

        int lineLength = ret.Length() - startLine;

        // Plain text is cut before each whitespace char, which then leads the next token, so
        // AppendToken can fold between words.
        if(cs.Equals("") || cs.Equals("US-ASCII"))
        {
            TextBuilder word = new TextBuilder();

            for(int i = 0;i < str.Length;i++)
            {
                char c = str[i];

                if(c == ' ' || c == '\t' || c == '\r' || c == '\n')
                {
                    lineLength = AppendToken(ret, CodecUtilities.EncodeLatin1Bytes(word.GetText()), lineLength, lineLen);
                    word = new TextBuilder(c.ToString() ?? "");
                }
                else
                {
                    word.Append(c);
                }
            }

            AppendToken(ret, CodecUtilities.EncodeLatin1Bytes(word.GetText()), lineLength, lineLen);
            return;
        }

        ByteBuffer line = new ByteBuffer();
        ByteStream b64 = new ByteStream(null, new object());
        // Format 1 is the value DecodeHeaderValue uses for "B" words, matching the "?B?" tag
        // below; line breaks are off because AppendToken does the folding.
        b64.SetFormat(1);
        b64.SetLineBreaks(false);

        int inOff = 0;

        // After unencoded text, a leading space or tab is written plainly outside the encoded
        // word; after another encoded word, the first chunk instead starts with the space placed
        // in line.
        if(prevCS.Equals(""))
        {
            char c = str[inOff];

            if(c == ' ' ||  c == '\t')
            {
                inOff++;
                lineLength = AppendToken(ret, new byte[]{(byte) c}, lineLength, lineLen);
            }
        }
        else
        {
            line.Assign(PlatformInfo.SpaceBytes);
        }

        byte[] tagBytes = CodecUtilities.EncodeLatin1Bytes("=?" + cs + "?B?");
        byte[] tarBytes = CodecUtilities.EncodeLatin1Bytes("?=");

        int addOnSize = tagBytes.Length + tarBytes.Length;

        // Converts the output byte budget into an input byte budget: 4 bytes of slack and the tag
        // and trailer are removed, then base64's 4-to-3 ratio is applied. With lineLen 76 and cs
        // "UTF-8" the tag "=?UTF-8?B?" is 10 bytes plus 2 for "?=", so (76 - 4 - 12) * 3 / 4 = 45.
        lineLen = (lineLen - 4 - addOnSize) * 3 / 4;

        while(inOff < str.Length)
        {
            try
            {
                // When fewer than 16 bytes remain, the room is measured from the last space or tab
                // instead, and failing that nearly a whole line is used.
                int mbSize = lineLen - lineLength;

                if(mbSize < 16)
                {
                    int lineEnd = Math.Max(ret.LastIndexOf(PlatformInfo.SpaceBytes), ret.LastIndexOf(PlatformInfo.TabBytes));

                    mbSize = lineLen - (ret.Length() - lineEnd);
                }

                if(mbSize < 16)
                {
                    mbSize = lineLen - 1;
                }

                // mbSize is scaled by 3/4 again and halved to get a char count, leaving room for
                // chars that take several bytes; mbSize 45 gives 45 * 3 / 4 / 2 = 16, cut to 14
                // unless the end of str is reached first.
                int ret2 = inOff + mbSize * 3 / 4 / 2;
                if(ret2 > str.Length)
                {
                    ret2 = str.Length;
                }
                else
                {
                    ret2 -= 2;
                }

                b64.SetDecodedData(CodecUtilities.EncodeWithCharset(CodecUtilities.SubstringRange(str, inOff, ret2), cs));
                b64.Encode();

                byte[] b = b64.GetEncodedData();

                line.Append(tagBytes, 0, tagBytes.Length);
                line.Append(b, 0, b.Length);
                line.Append(tarBytes, 0, tarBytes.Length);
                // A CRLF follows every chunk but the last, and the next chunk starts with the
                // space put back into line, which forms a folded continuation.
                if(ret2 < str.Length)
                {
                    line.Append(PlatformInfo.CrLfBytes, 0, PlatformInfo.CrLfBytes.Length);
                }

                lineLength = AppendToken(ret, line.ToArray(), lineLength, lineLen);
                inOff = ret2;
                line.Assign(PlatformInfo.SpaceBytes);
            }
            catch(Exception)
            {
                // Any failure while converting or encoding a chunk ends the loop, so the
                // characters from inOff onward are not written.
                break;
            }
        }
    }

    /// <summary>
    /// pending holds the text since the last whitespace, led by that whitespace, and word holds
    /// text already settled under charset cs. A charset switch flushes only word, so the whole
    /// whitespace-led token moves into the new run. For "ab cd" followed by a non-ASCII letter,
    /// "ab" is written plainly and " cd..." is encoded. cs only returns to "" at an unescaped
    /// quote, so later ASCII tokens stay in the encoded run.
    /// </summary>
    public static string EncodeHeaderValue(string start, string str, int convention, string charset)
    {
        ByteBuffer ret = new ByteBuffer();

        ret.AppendString(start);

        string word = "";
        string pending = "";
        string cs = "";
        string pcs = "";
        string prevCS = "";

        for(int i = 0;i < str.Length;i++)
        {
            char c = str[i];

            // CR and LF are treated as spaces, so line breaks in the input never reach the output
            // unfolded.
            if(c == '\r' || c == '\n')
            {
                c = ' ';
            }

            if(c == ' ' || c == '\t')
            {
                word += pending;
                pending = c.ToString() ?? "";
                pcs = "";
            }
            else if(c == '"')
            {
                // An unescaped quote closes the current run, is written as its own plain token and
                // resets all charsets, so quoted-string delimiters stay literal; a quote after a
                // backslash is kept as text.
                if(!pending.ToString().EndsWith("\\", StringComparison.Ordinal))
                {
                    word = word + pending;

                    if(word.Length > 0)
                    {
                        AppendEncodedWord(ret, word.ToString(), cs, prevCS, convention);
                    }

                    word = "";
                    AppendEncodedWord(ret, "\"", "", cs, convention);
                    prevCS = cs = pcs = "";
                    pending = "";
                }
                else
                {
                    pending += c.ToString();
                }
            }
            else
            {
                String curCS = GetCharsetFor(c);

                // With a charset argument, the first char outside ASCII switches the run to that
                // charset; without one, such a char switches to the charset GetCharsetFor gives
                // it. A char matching cs only updates pcs, without flushing.
                if(!curCS.Equals(pcs))
                {
                    if(curCS.Equals(cs))
                    {
                        pcs = curCS;
                    }
                    else if(!cs.Equals(charset) && charset.Length > 0)
                    {
                        if(word.Length > 0)
                        {
                            AppendEncodedWord(ret, word.ToString(), cs, prevCS, convention);
                        }

                        word = "";
                        prevCS = cs;
                        pcs = cs = charset;
                    }
                    else if(!curCS.Equals("") && charset.Length == 0)
                    {
                        if(word.Length > 0)
                        {
                            AppendEncodedWord(ret, word.ToString(), cs, prevCS, convention);
                        }

                        word = "";
                        prevCS = cs;
                        pcs = cs = curCS;
                    }
                }

                pending += c.ToString();
            }
        }

        word = word + pending;
        AppendEncodedWord(ret, word.ToString(), cs, prevCS, convention);

        // Each byte maps to exactly one char, so the built bytes come back unchanged as a string.
        return CodecUtilities.DecodeLatin1Bytes(ret.ToArray());
    }

    internal string DecodeHeader(string str)
    {
        return DecodeHeaderValue(str);
    }

    /// <summary>
    /// Copies the text around each "=?charset?encoding?data?=" word and decodes the data: "b" in
    /// any case selects format 1, and anything else selects format 2 with '_' read as a space. Text
    /// between encoded words is trimmed once output exists, so whitespace between adjacent words
    /// disappears. A word that fails to decode contributes nothing.
    /// </summary>
    public static string DecodeHeaderValue(string str)
    {
        string ret = "";
        byte[] decoded;
        int start, end, encodingEnd;
        int i = 0;
        ByteStream b64 = new ByteStream(null, new object());

        do
        {
            start = str.IndexOf("=?", i, StringComparison.Ordinal);

            if(start == -1)
            {
                break;
            }
            start += 2;

            if(str.IndexOf("?=", start, StringComparison.Ordinal) == -1)
            {
                break;
            }

            string temp = CodecUtilities.SubstringRange(str, i, start - 2);
            ret = ret + (ret.Length > 0 ? temp.Trim() : temp);

            end = str.IndexOf("?", start, StringComparison.Ordinal);

            if(end == -1)
            {
                break;
            }

            string charset = CodecUtilities.SubstringRange(str, start, end);

            end++;
            encodingEnd = str.IndexOf("?", end, StringComparison.Ordinal);

            if(encodingEnd == -1)
            {
                break;
            }

            string encoding = CodecUtilities.SubstringRange(str, end, encodingEnd);

            encodingEnd++;
            i = str.IndexOf("?=", encodingEnd, StringComparison.Ordinal);

            // Without a closing "?=" the scan stops, and everything from this "=?" onward is kept
            // as raw text.
            if(i == -1)
            {
                i = start - 2;
                break;
            }

            string e = CodecUtilities.SubstringRange(str, encodingEnd, i);

            try
            {
                int encoding_type = CodecUtilities.EqualsIgnoreCase(encoding, "b") ? 1 : 2;

                if(encoding_type == 2)
                {
                    e = e.Replace('_', ' ');
                }

                b64.SetEncodedData(CodecUtilities.EncodeLatin1Bytes(e));
                b64.SetFormat(encoding_type);
                b64.PerformAction(1);
                decoded = b64.GetDecodedData();
                ret = ret + CodecUtilities.DecodeBytesCharsetChecked(decoded, charset);
            }
            catch(Exception)
            {
            }

            i = i + 2;
            // One space directly after "?=" is skipped.
            if(str.IndexOf(" ", i, StringComparison.Ordinal) == i)
            {
                i++;
            }
        } while(true);

        ret = ret + CodecUtilities.SubstringFrom(str, i);

        string sret = "";

        end = 0;

        // Second pass: each span from ESC "$@" or ESC "$B" through ESC "(B" or ESC "(J", including
        // the 3-char terminator, is turned back into bytes through Latin-1 and decoded with
        // Iso2022JpCharsetName; a span that fails to decode is dropped.
        do
        {
            start = ret.IndexOf("\u001B$@", end, StringComparison.Ordinal);

            if(start == -1)
            {
                start = ret.IndexOf("\u001B$B", end, StringComparison.Ordinal);
            }

            if(start == -1)
            {
                break;
            }

            sret = sret + CodecUtilities.SubstringRange(ret, end, start);
            end = ret.IndexOf("\u001B(B", start, StringComparison.Ordinal);

            if(end == -1)
            {
                end = ret.IndexOf("\u001B(J", start, StringComparison.Ordinal);
            }

            if(end == -1)
            {
                break;
            }

            end += 3;

            try
            {
                sret = sret + CodecUtilities.DecodeBytesCharsetChecked(CodecUtilities.EncodeLatin1Bytes(CodecUtilities.SubstringRange(ret, start, end)), Iso2022JpCharsetName);
            }
            catch(Exception)
            {
            }

        } while(true);

        // When no span was found, end is still 0 and the whole first-pass text is copied.
        if(end >= 0 && end < ret.Length)
        {
            sret = sret + CodecUtilities.SubstringFrom(ret, end);
        }

        return sret.Trim();
    }

    internal string DecodeBytes(byte[] b, int off, int n)
    {
        // charsetName, not encodingName, drives decoding; a null or empty name falls back to
        // DecodeUtf8Range.
        return charsetName == null || charsetName.Length <= 0 ? CodecUtilities.DecodeUtf8Range(b, off, n) : CodecUtilities.DecodeBytesRangeWithCharset(b, off, n, charsetName);
    }

    internal string GetStringFromBytes(byte[] b)
    {
        return charsetName == null || charsetName.Length <= 0 ? CodecUtilities.DecodeUtf8Bytes(b) : CodecUtilities.DecodeBytesCharsetChecked(b, charsetName);
    }

    internal byte[] EncodeToBytes(string str)
    {
        // Encoding uses encodingName, so after SetFullCharset("a/b") bytes are read as "a" and
        // written as "b".
        return encodingName == null || encodingName.Length <= 0 ? CodecUtilities.EncodeUtf8Bytes(str) : CodecUtilities.EncodeWithCharset(str, encodingName);
    }

    internal void ParseCharsetParameter(string contentType)
    {
        // A null charsetName, which mode 0 sets, means the Content-Type never overrides it.
        if(charsetName == null)
        {
            return;
        }

        // For text/plain; charset="utf-8"; format=flowed, the value between '=' and ';' is trimmed
        // to "utf-8" with its quotes removed before normalizing.
        int i = contentType.ToLower(System.Globalization.CultureInfo.InvariantCulture).IndexOf("charset", StringComparison.Ordinal);

        if(i == -1)
        {
            return;
        }

        i = contentType.IndexOf("=", i, StringComparison.Ordinal);

        if(i == -1)
        {
            return;
        }

        int charsetStart = i + 1;

        i = contentType.IndexOf(";", charsetStart, StringComparison.Ordinal);
        charsetName = (i == -1) ? CodecUtilities.SubstringFrom(contentType, charsetStart) : CodecUtilities.SubstringRange(contentType, charsetStart, i);
        charsetName = charsetName.Trim();

        // One leading and one trailing quote, double or single, are stripped independently of each
        // other, so unpaired quotes are removed as well.
        if(charsetName.StartsWith("\"", StringComparison.Ordinal) || charsetName.StartsWith("'", StringComparison.Ordinal))
        {
            charsetName = CodecUtilities.SubstringFrom(charsetName, 1);
        }

        if(charsetName.EndsWith("\"", StringComparison.Ordinal) || charsetName.EndsWith("'", StringComparison.Ordinal))
        {
            charsetName = CodecUtilities.SubstringRange(charsetName, 0, charsetName.Length - 1);
        }

        charsetName = CodecUtilities.NormalizeCharsetName(charsetName);
    }

    /// <summary>
    /// Doubles every dot that starts a line, as SMTP dot-stuffing does: "a\n.b" becomes "a\n..b",
    /// and a body starting with "." gets ".." at its start.
    /// </summary>
    internal static ByteBuffer DotStuffBody(ByteBuffer input)
    {
        int i = 0;
        int markerPos;
        byte[] marker2 = CodecUtilities.EncodeLatin1Bytes(".");
        byte[] marker = CodecUtilities.EncodeLatin1Bytes("\n.");
        ByteBuffer dest = new ByteBuffer();

        if(input.Find(marker2) == 0)
        {
            dest.Append(marker2).Append(marker2);
            i = 1;
        }

        // A match at index 0 is stuffed like any other line break followed by a dot.
        while((markerPos = input.FindFrom(marker, i)) >= 0)
        {
            dest.Append(input.Slice(i, markerPos)).Append(marker).Append(marker2);
            // i moves past the "\n." whose stuffed form "\n.." was just written.
            i = markerPos + 2;
        }

        return dest.Append(input.Slice(i, input.Length()));
    }

}
}
