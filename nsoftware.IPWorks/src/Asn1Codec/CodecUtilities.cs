/*
 * Static helpers for text, byte, URL and PEM handling, in which most public wrappers only fill in
 * defaults and pass the work to a few core methods. Charset work goes through NormalizeCharsetName
 * and Encoding.GetEncoding. Byte transforms build a new ByteStream on each call and set a numeric
 * format code. They then run PerformAction(2), which reads decoded data and yields encoded data,
 * or PerformAction(1), which runs the other way. Most transform wrappers turn a MailException into
 * an empty result, while the parse helpers raise MailException code 202. Only ApplyUrlEscaping
 * changes an object the caller owns: it alters the keep settings of the encoder it is passed, and
 * those settings persist after the call.
 */
using System;
using System.IO;
using System.Text;
using System.Globalization;
using System.Security;
using System.Security.Cryptography;
using Support;
namespace Asn1Codec
{
/// <summary>
/// Several constants share a value, such as Utf16LeCharsetName with LittleEndianUtf16Name and
/// EmptyString with EmptyText, so either name may be used. NormalizeCharsetName returns
/// Utf8CharsetName and Latin1CharsetName for some aliases.
/// </summary>
internal class CodecUtilities:PlatformInfo {internal const string Utf8CharsetName="UTF-8";internal const string EmptyString="";internal const string AsciiCharsetName="US-ASCII";internal const string Latin1CharsetName="ISO-8859-1";internal const string Iso2022JpCharsetName="ISO-2022-JP";internal const string ShiftJisCharsetName="SJIS";internal const string EmptyText="";internal const string UsAsciiName="US-ASCII";internal const string Utf16BeCharsetName="UTF-16BE";internal const string Utf16LeCharsetName="UTF-16LE";internal const string LittleEndianUtf16Name="UTF-16LE";
/// <summary>
/// The PEM certificate markers are encoded once, when the type is initialized, through the Latin-1
/// path, so they hold one byte per character.
/// </summary>
internal static byte[] PemCertificateHeader=EncodeLatin1Bytes("-----BEGIN CERTIFICATE-----");internal const int ModeNone=0;internal const int ModeSingle=1;internal const int ModeDouble=2;internal static byte[] PemCertificateFooter=EncodeLatin1Bytes("-----END CERTIFICATE-----");
/// <summary>
/// DetectCharset tries these in order and returns the first that fits. Input that round-trips
/// through more than one candidate is reported as the earliest one in this list.
/// </summary>
internal static string[] CandidateCharsets={"ISO-2022-JP",Utf8CharsetName,"SHIFT_JIS","EUC-JP"};
/// <summary>
/// A candidate matches only when decoding the bytes and encoding the text again gives identical
/// bytes. A decode failure is raised as a MailException and is not caught here, so it ends the
/// whole search instead of moving on to the next candidate.
/// </summary>
public static string DetectCharset(byte[] data){for(int i=0;i<CandidateCharsets.Length;i++){byte[] encoded=EncodeWithCharset(DecodeBytesCharsetChecked(data,CandidateCharsets[i]),CandidateCharsets[i]);if(BytesEqual(data,encoded)){return CandidateCharsets[i];}}
// Returned when no candidate reproduces the input bytes exactly.
return EmptyString;}
/// <summary>
/// Division binds tighter than the mask, so milliseconds become seconds first and only the low 32
/// bits are kept. The value therefore wraps around once the seconds no longer fit in an unsigned
/// 32-bit number.
/// </summary>
public static long UnixTimeSeconds(){return ArrayUtil.CurrentTimeMillis()/1000L&4294967295L;}
public static string NullToEmptyString(string text){return((text!=null)?text:EmptyString);}
/// <summary>
/// NoBytes is not declared here, and this class uses it as its empty-array result throughout.
/// </summary>
public static byte[] NullToEmptyBytes(byte[] data){return((data!=null)?data:NoBytes);}
public static string NullToEmptyText(string text){return((text!=null)?text:EmptyString);}
/// <summary>
/// Returns a new array, so the caller can change the result without touching the input.
/// </summary>
public static byte[] CopyBytesOrEmpty(byte[] data){return((data!=null)?CopyRange(data,0,data.Length):NoBytes);}
/// <summary>
/// Clamps offset to the range 0 to the array length, turns a negative length into 0, and cuts the
/// length at the array's end. Example: a 10-byte array with offset 8 and length 5 yields 2 bytes,
/// and offset -3 is treated as 0.
/// </summary>
public static byte[] SliceBytes(byte[] data,int offset,int length){if(data==null){return NoBytes;}if(offset<0){offset=0;}else if(offset>data.Length){offset=data.Length;}if(length<0){length=0;}if(offset+length>data.Length){length=data.Length-offset;}return CopyRange(data,offset,length);}
/// <summary>
/// Does no bounds checking of its own, so callers must pass a range that fits inside data.
/// </summary>
private static byte[] CopyRange(byte[] data,int offset,int length){byte[] result=new byte[length];SystemUtil.CopyBytes(data,offset,result,0,length);return result;}
internal static byte[] StringToUtf8Bytes(string text){return((text!=null)?EncodeUtf8Bytes(text):NoBytes);}
/// <summary>
/// Strips only trailing CR and LF, then appends CrLf once. Text made only of line breaks comes back
/// as the empty string.
/// </summary>
internal static string TrimTrailingNewlines(string text){if((text==null)||(text.Length==0)){return EmptyString;}for(int i=text.Length-1;i>=0;i--){if((text[i]!='\r')&&(text[i]!='\n')){return SubstringRange(text,0,i+1)+CrLf;}}
return EmptyString;}
/// <summary>
/// Only the headers are lower-cased before searching, so name must already be in lower case to
/// match, while the value is copied from the original text with its case kept. IndexOf returning -1
/// plus 2 gives 1, which is why start==1 means no match. Folded lines are joined: the CRLF is
/// dropped and the leading space is kept. Example: "subject: a\r\n b" yields "a b".
/// </summary>
internal static string GetHeaderValue(string headers,string name){string lower=headers.ToLower(System.Globalization.CultureInfo.InvariantCulture);name+=": ";int start=(lower.StartsWith(name,StringComparison.Ordinal))?0:lower.IndexOf(CrLf+name,StringComparison.Ordinal)+2;if(start==-1||start==1){return EmptyString;}start+=name.Length;TextBuilder value=new TextBuilder();int end=start;do{end=lower.IndexOf(CrLf,start,StringComparison.Ordinal);value.Append(((end==-1)?SubstringFrom(headers,start):SubstringRange(headers,start,end)));start=end+2;}while((end!=-1)&&((end+2<headers.Length)&&((headers[end+2]==' ')||(headers[end+2]=='\t'))));return value.GetText();}
/// <summary>
/// Any parse failure, including null or overflowing text, yields 0 rather than an exception.
/// </summary>
internal static int ParseIntOrZero(string text){try{return int.Parse(text);}catch(Exception){return 0;}}
/// <summary>
/// An empty decode result throws inside the try block and is caught there too, so empty input and
/// invalid input both surface as code 202 with the same message.
/// </summary>
internal static byte[] DecodeBase64Strict(string text){try{byte[] decoded=Base64ToBytes(text);if(decoded.Length==0){throw new MailException(0,"");}return decoded;}catch(Exception){throw new MailException(202,"The input is not a valid Base-64 string");}}
/// <summary>
/// The bytes are read as UTF-8 text before the Base-64 decode, so they must hold only the encoded
/// characters.
/// </summary>
internal static byte[] DecodeBase64FromBytes(byte[] data){return Base64ToBytes(DecodeUtf8Bytes(data));}
/// <summary>
/// Convert.FromBase64String skips whitespace and throws FormatException on other invalid input.
/// Neither this method nor Base64ToBytes catches that exception.
/// </summary>
internal static byte[] FromBase64Simple(string text){return Convert.FromBase64String(text);}
internal static byte[] Base64ToBytes(string text){return Convert.FromBase64String(text);}
/// <summary>
/// This chain fills in defaults step by step: the whole array, line breaks on, and a line length of
/// 76, all ending in EncodeBase64Chunked.
/// </summary>
internal static byte[] EncodeBase64Wrapped(byte[] data){return EncodeBase64Option(data,true);}
internal static byte[] EncodeBase64Option(byte[] data,bool wrap){return EncodeBase64WithOptions(data,0,data.Length,wrap);}
internal static string EncodeBase64ToString(byte[] data){return DecodeUtf8Bytes(EncodeBase64Segment(data,0,data.Length));}
internal static byte[] EncodeBase64Segment(byte[] data,int offset,int length){return EncodeBase64WithOptions(data,offset,length,true);}
internal static byte[] EncodeBase64WithOptions(byte[] data,int offset,int length,bool wrap){return EncodeBase64Chunked(data,offset,length,wrap,76);}
/// <summary>
/// Each call builds its own ByteStream, sets line breaks, lower-case hex, the input range, format
/// code 1 and the line length, and then runs action 2. Any MailException during that action yields
/// an empty array, so callers cannot tell failure from empty input.
/// </summary>
internal static byte[] EncodeBase64Chunked(byte[] data,int offset,int length,bool wrap,int lineLength){using(ByteStream stream=new ByteStream(null,new object())){stream.SetLineBreaks(wrap);stream.SetUpperHex(false);stream.SetDecodedRange(data,offset,length);stream.SetFormat(1);stream.SetLineLength(lineLength);try{stream.PerformAction(2);}catch(MailException){return NoBytes;}
return stream.GetEncodedData();}}
/// <summary>
/// Runs format code 14 from decoded to encoded data and reads the output as Latin-1, so each output
/// byte becomes exactly one character. Failure yields the empty string.
/// </summary>
internal static string DecodeToLatin1Text(byte[] data){using(ByteStream stream=new ByteStream(null,new object())){stream.SetLineBreaks(false);stream.SetDecodedData(data);stream.SetFormat(14);try{stream.PerformAction(2);}catch(MailException){return EmptyString;}
return DecodeLatin1Bytes(stream.GetEncodedData());}}
/// <summary>
/// Uses format code 14 in the opposite direction to DecodeToLatin1Text, through action 1 on the
/// UTF-8 bytes of the text.
/// </summary>
internal static byte[] EncodeUtf8ToBytes(string text){return TransformBytes(14,EncodeUtf8Bytes(text));}
/// <summary>
/// Null or empty text short-circuits to the empty string before ByteStream._slA is called.
/// </summary>
internal static string EncodePunycode(string text){if(IsNullOrEmpty(text)){return EmptyString;}return ByteStream._slA(text);}
/// <summary>
/// The three alternative full-stop characters are first replaced by '.', and the name is then split
/// with empty labels dropped and whitespace trimmed. Non-ASCII labels get the "xn--" prefix plus
/// ByteStream._slA output. Example: "a..b." comes back as "a.b", because the empty labels vanish.
/// </summary>
internal static string ToAsciiDomainName(string domain){if(IsNullOrEmpty(domain)){return EmptyString;}string result=EmptyString;string prefix="xn--";char[] separators={'.','。','．','｡'};string[] labels;for(int i=1;i<separators.Length;i++){domain=domain.Replace(separators[i],separators[0]);}labels=SplitByCharsTrimmed(domain,separators[0].ToString(),true);for(int i=0;i<labels.Length;i++){if(!IsAsciiOnly(labels[i])){result=result+prefix+ByteStream._slA(labels[i]);}else{result+=labels[i];}
// The separator goes only between labels, so the result never ends in a dot.
if(i!=labels.Length-1){result+=separators[0].ToString();}}
return result;}
/// <summary>
/// These helpers run the text's UTF-8 bytes through TransformBytes. The Trimmed variant also drops
/// one trailing zero byte before decoding.
/// </summary>
internal static string TransformUtf8ToText(int mode,string text){return DecodeUtf8Bytes(TransformBytes(mode,EncodeUtf8Bytes(text)));}
internal static string TransformUtf8ToTrimmedText(int mode,string text){return DecodeUtf8TrimNull(TransformBytes(mode,EncodeUtf8Direct(text)));}
internal static byte[] TransformBytes(int mode,byte[] data){return TransformBytesRange(mode,data,0,data.Length);}
/// <summary>
/// Action 1 reads the encoded-side input and returns the decoded side. A MailException yields an
/// empty array.
/// </summary>
internal static byte[] TransformBytesRange(int mode,byte[] data,int offset,int length){using(ByteStream stream=new ByteStream(null,new object())){stream.SetLineBreaks(false);stream.SetEncodedRange(data,offset,length);stream.SetFormat(mode);try{stream.PerformAction(1);}catch(MailException){return NoBytes;}return stream.GetDecodedData();}}
internal static string TransformUtf8ToString(int mode,string text){return DecodeUtf8Bytes(TransformBytesNoFlag(mode,EncodeUtf8Bytes(text)));}
internal static string TransformUtf8ToTrimmedString(int mode,string text){return DecodeUtf8TrimNull(TransformBytesNoFlag(mode,EncodeUtf8Direct(text)));}
/// <summary>
/// Every CRLF pair in the output is removed, so wrapped output comes back as one line. A lone CR or
/// LF is left in place.
/// </summary>
internal static string TransformUtf8ToStringNoCrlf(int mode,string text){return DecodeUtf8Bytes(TransformBytesNoFlag(mode,EncodeUtf8Bytes(text))).Replace("\r\n",EmptyText);}
internal static string TransformUtf8ToTrimmedNoCrlf(int mode,string text){return DecodeUtf8TrimNull(TransformBytesNoFlag(mode,EncodeUtf8Direct(text))).Replace("\r\n",EmptyText);}
internal static string TransformUtf8WithFlag(int mode,string text,bool flag){return DecodeUtf8Bytes(TransformBytesWithFlag(mode,EncodeUtf8Bytes(text),flag));}
internal static string TransformUtf8TrimmedWithFlag(int mode,string text,bool flag){return DecodeUtf8TrimNull(TransformBytesWithFlag(mode,EncodeUtf8Direct(text),flag));}
/// <summary>
/// These three overloads differ only in the range passed and in the flag that TransformBytesCore
/// hands to SetUpperHex.
/// </summary>
internal static byte[] TransformBytesNoFlag(int mode,byte[] data){return TransformBytesCore(mode,data,0,data.Length,false);}
internal static byte[] TransformBytesWithFlag(int mode,byte[] data,bool flag){return TransformBytesCore(mode,data,0,data.Length,flag);}
internal static byte[] TransformBytesSegment(int mode,byte[] data,int offset,int length){return TransformBytesCore(mode,data,offset,length,false);}
/// <summary>
/// This is the common encode-direction core. It takes decoded input, applies the format code and
/// flag, and runs action 2. Failure yields an empty array.
/// </summary>
internal static byte[] TransformBytesCore(int mode,byte[] data,int offset,int length,bool flag){using(ByteStream stream=new ByteStream(null,new object())){stream.SetLineBreaks(false);stream.SetUpperHex(flag);stream.SetDecodedRange(data,offset,length);stream.SetFormat(mode);try{stream.PerformAction(2);}catch(MailException){return NoBytes;}
return stream.GetEncodedData();}}
internal static void SplitUrlParts(string url,string[] scheme,string[] host,string[] path,string[] query,string[] user,string[] password,int[] port,bool[] isBracketHost,bool relative,bool escapeQuery,bool escapeRelative,bool escapeAbsolute,string firstScheme,int firstPort,string secondScheme,int secondPort,string charset,ByteStream encoder){string bracketHost=null;int index=url.IndexOf("[",StringComparison.Ordinal);if(index>-1){string prefix=SubstringRange(url,0,index).Trim();if((prefix.EndsWith("://",StringComparison.Ordinal))||(prefix.Length==0)||(prefix.EndsWith("@",StringComparison.Ordinal))){int closeIndex=url.IndexOf("]",index,StringComparison.Ordinal);bracketHost=SubstringRange(url,index,closeIndex+1);url=SubstringRange(url,0,index)+SubstringFrom(url,closeIndex+1);}}
// The query is cut off first, so characters such as '/', ':' or '@' inside it cannot affect the
// later splits.
index=url.IndexOf("?",StringComparison.Ordinal);if(index>-1){query[0]=SubstringFrom(url,index+1);url=SubstringRange(url,0,index);}
// A matching scheme, compared without regard to case, sets the default port. Any other scheme
// leaves port[0] as the caller set it, and a port written in the URL later overrides both.
index=url.IndexOf("://",StringComparison.Ordinal);if(index>-1){string schemeName=scheme[0]=SubstringRange(url,0,index);if(EqualsIgnoreCase(schemeName,firstScheme)){port[0]=firstPort;}else if(EqualsIgnoreCase(schemeName,secondScheme)){port[0]=secondPort;}
// The relative branch runs only when there is no "://" and relative is set. Because it reads
// url[0], the url must not be empty. A leading '/' replaces the path outright, and a leading "./"
// is removed.
url=SubstringFrom(url,index+3);path[0]="";}if((index<0)&(relative)){if(url[0]=='/'){path[0]=url;}else{if((url[0]=='.')&&(url[1]=='/')){url=SubstringFrom(url,2);}
// Walks back to just past the last '/' of the current path, so the new reference replaces only the
// final segment.
int slash=path[0].Length;for(;(slash>0)&&(path[0][slash-1]!='/');slash--){}
// Example: the path "/a/b.html" with url "c.html" becomes "/a/c.html". A current path with no '/'
// becomes "/" plus the url.
if(slash==0){path[0]="/"+url;}else{path[0]=SubstringRange(path[0],0,slash)+url;}}
}else{index=url.IndexOf("/",StringComparison.Ordinal);if(index>-1){path[0]=SubstringFrom(url,index);url=SubstringRange(url,0,index);}
// When an '@' follows the first ':', that colon belongs to user:password, so the port colon is
// searched for after it. Example: for "user:pw@host:21" the colon before 21 is used. Without the
// '@' rule, "pw@host:21" would be parsed as the port.
index=url.IndexOf(":",StringComparison.Ordinal);if((index>-1)&&(url.IndexOf("@",index,StringComparison.Ordinal)>-1)){index=url.IndexOf(":",index+1,StringComparison.Ordinal);}
// int.Parse is not guarded here, so a non-numeric or empty port, as in "host:", throws out of the
// method.
if(index>-1){port[0]=int.Parse(SubstringFrom(url,index+1).Trim());url=SubstringRange(url,0,index);}
// The text after '@' is the host, and the user information is split at its first ':' into user and
// password.
host[0]=url;index=url.IndexOf("@",StringComparison.Ordinal);if(index>-1){host[0]=SubstringFrom(url,index+1);url=SubstringRange(url,0,index);index=url.IndexOf(":",StringComparison.Ordinal);if(index>-1){password[0]=SubstringFrom(url,index+1);url=SubstringRange(url,0,index);}
user[0]=url;}
}if(bracketHost!=null){host[0]=bracketHost;isBracketHost[0]=true;}else{isBracketHost[0]=false;}
// The relative flag decides which escaping option applies. An empty path becomes "/". The query is
// escaped only when both the chosen option and escapeQuery are set.
bool escape=(relative)?escapeRelative:escapeAbsolute;if(path[0].Length==0){path[0]="/";}if(escape){if(path[0].Length>0){path[0]=ApplyUrlEscaping(encoder,path[0],false,charset);}if(query[0].Length>0){if(escapeQuery){query[0]=ApplyUrlEscaping(encoder,query[0],true,charset);}
}}
}
/// <summary>
/// This changes the encoder the caller passes in, and the keep settings stay on it after the call.
/// A path keeps '/' and escapes '='. A query does the opposite. The text is encoded in the given
/// charset, and the output is read back as UTF-8.
/// </summary>
internal static string ApplyUrlEscaping(ByteStream encoder,string text,bool isQuery,string charset){encoder.SetUrlKeep('/',!isQuery);encoder.SetUrlKeep('=',isQuery);encoder.SetDecodedData(EncodeWithCharset(text,charset));encoder.PerformAction(2);return DecodeUtf8Bytes(encoder.GetEncodedData());}
/// <summary>
/// Keep characters are applied before escape characters, so a character listed in both ends up
/// escaped.
/// </summary>
internal static string EscapeUrlSegment(string text,string keepChars,string escapeChars){ByteStream encoder=new ByteStream(null,new object());encoder.SetFormat(3);for(int i=0;(keepChars!=null)&&(i<keepChars.Length);i++){encoder.SetUrlKeep(keepChars[i],true);}
for(int i=0;(escapeChars!=null)&&(i<escapeChars.Length);i++){encoder.SetUrlKeep(escapeChars[i],false);}
// The input is encoded as UTF-8, and the output is read as Latin-1, one character per byte.
encoder.SetDecodedData(EncodeUtf8Direct(text));encoder.PerformAction(2);return DecodeLatin1Bytes(encoder.GetEncodedData());}
/// <summary>
/// The search for the first '/' starts after "://", so the scheme and authority are never escaped.
/// Without a scheme it starts at position 0.
/// </summary>
internal static string NormalizeUrlPath(string url){int index=url.IndexOf("://",StringComparison.Ordinal);if(index<0){index=0;}else{index+=3;}
// A URL with no '/' after the authority comes back unchanged.
index=url.IndexOf("/",index,StringComparison.Ordinal);if(index<0){return url;}
// The path keeps '/'. The query keeps '=' and has '/' escaped.
System.Text.StringBuilder builder=new System.Text.StringBuilder();builder.Append(url,0,index).Append("/");int queryIndex=url.IndexOf("?",index,StringComparison.Ordinal);if(queryIndex<0){builder.Append(EscapeUrlSegment(SubstringFrom(url,index+1),"/",null));}else{builder.Append(EscapeUrlSegment(SubstringRange(url,index+1,queryIndex),"/",null)).Append("?").Append(EscapeUrlSegment(SubstringFrom(url,queryIndex+1),"=","/"));}
return builder.ToString();}
/// <summary>
/// Example: the bytes 01 02 read with count 2 give 0x0201 in little-endian order and 0x0102 in
/// big-endian order. A count above 4 shifts the early bytes out of the int.
/// </summary>
internal static int ReadIntWithOrder(byte[] data,int offset,int count,bool littleEndian){int value=0;if(littleEndian){for(int i=0;i<count;i++){value|=(data[offset++]&0xff)<<8*i;}
}else{while(count-->0){value=(value<<8)|(data[offset++]&0xff);}
}return value;}
internal static int ReadBigEndianInt(byte[] data,int offset,int count){return ReadIntWithOrder(data,offset,count,false);}
/// <summary>
/// This reads up to 8 bytes, unlike the int version, and does not check bounds, so the range must
/// lie inside data.
/// </summary>
internal static long ReadBigEndianLong(byte[] data,int offset,int count){long value=0;while(count-->0){value=(value<<8)|(data[offset++]&0xff);}
return value;}
/// <summary>
/// Zero is accepted along with positive values. A negative value raises code 202 with the
/// invalid-argument message, and a parse failure raises it with the exception text.
/// </summary>
internal static int ParsePositiveInt(string text){int value;string message="Invalid argument: could not parse a positive integer value from \""+text+"\".";try{value=int.Parse(text);if(value>=0){return value;}}catch(Exception ex){message="Error parsing positive integer: "+MailException.GetMessageText(ex);}throw new MailException(202,message);}
/// <summary>
/// Surrounding whitespace is trimmed first. Null input fails inside the try block and is reported
/// as code 202.
/// </summary>
internal static int ParseTrimmedInt(string text){try{return int.Parse(text.Trim());}catch(Exception ex){string message="Error parsing integer: "+MailException.GetMessageText(ex);throw new MailException(202,message);}}
/// <summary>
/// The loop drops leading zero bytes from the top, leaving at least one byte. The bytes are then
/// written lowest first. Example: 0x0102 gives length 2 and {0x02, 0x01}. A negative value always
/// needs 4 bytes.
/// </summary>
internal static byte[] EncodeIntMinimal(int value){int length=4;byte[] result;uint mask;for(mask=0xff000000;(length>1)&&(((long)(ulong)mask&value)==0);length--,mask>>=8){}result=new byte[length];int i=0;while(i<length){result[i]=(byte)(value);i++;value>>=8;}
return result;}
/// <summary>
/// Writes big-endian and keeps only the low bytes, with the length capped at 4. Example: 0x010203
/// with length 2 gives {0x02, 0x03}.
/// </summary>
internal static byte[] EncodeIntFixed(int value,int length){length=System.Math.Min(length,4);byte[] result=new byte[length];int i=0;while(i<length){result[length-i++-1]=(byte)(value&0xff);value>>=8;}return result;}
/// <summary>
/// The length is capped at 4 and at the bytes left after offset, so a short array reads fewer bytes
/// instead of throwing.
/// </summary>
internal static int DecodeIntBigEndian(byte[] data,int offset,int length){length=System.Math.Min(length,4);length=System.Math.Min(length,data.Length-offset);int value=0;for(int i=offset;i<(offset+length);i++){value=(value<<8)|(data[i]&0xff);}
return value;}
/// <summary>
/// Pads one digit to two and keeps the first two digits of a longer string. Example: 5 gives "05",
/// 0x1AB gives "1A", and -1 gives "FF" from "FFFFFFFF".
/// </summary>
internal static string FormatHexByte(int value){try{string hex=FormatHexUpper(value).ToUpper(CultureInfo.InvariantCulture);if(hex.Length>2){return SubstringRange(hex,0,2);}else if(hex.Length<2){return "0"+hex;}return hex;}catch(Exception){throw new MailException(202,"Invalid argument.");}}
internal static string ToHexStringSpaced(byte[] data){return JoinHexBytes(data," ");}
/// <summary>
/// The separator goes only between bytes. Example: {0x0A, 0xFF} with " " gives "0A FF". Null data
/// gives the empty string.
/// </summary>
internal static string JoinHexBytes(byte[] data,string separator){if(data==null){return EmptyString;}TextBuilder builder=new TextBuilder();for(int i=0;i<data.Length;i++){builder.Append(FormatHexByte(data[i]));if(i<(data.Length-1)){builder.Append(separator);}}
return builder.GetText();}
public static byte[] ExtractPemCertificate(byte[] data){return ExtractPemBlock(data,"CERTIFICATE");}
internal static byte[] EncodePemCertificate(byte[] data){return EncodePemLabeled(data,"CERTIFICATE");}
/// <summary>
/// These overloads fill in 5 dashes, no extra headers and a line length of 72 before
/// EncodePemFormatted.
/// </summary>
internal static byte[] EncodePemLabeled(byte[] data,string label){return EncodePemIndented(data,label,5);}
internal static byte[] EncodePemIndented(byte[] data,string label,int dashCount){return EncodePemWrapped(data,label,dashCount,EmptyString);}
internal static byte[] EncodePemWrapped(byte[] data,string label,int dashCount,string headers){return EncodePemFormatted(data,label,dashCount,72,headers);}
/// <summary>
/// Null or empty data gives an empty array. Non-empty headers get a trailing CRLF when they lack
/// one, so they sit on their own line before the body.
/// </summary>
internal static byte[] EncodePemFormatted(byte[] data,string label,int dashCount,int lineLength,string headers){if((data==null)||(data.Length==0)){return NoBytes;}if(headers==null){headers=EmptyString;}else if((headers.Length>0)&&(!headers.EndsWith("\r\n",StringComparison.Ordinal))){headers+="\r\n";}
// Each dash fewer than 5 is replaced by a space on both sides of the label, so the marker keeps
// the same width. Example: with 3 dashes, "---  BEGIN X  ---".
string dashes=EmptyString;string padding=EmptyString;for(int i=0;i<dashCount;i++){dashes+="-";}
for(int i=dashCount;i<5;i++){padding+=" ";}
// Data with a byte above 127 among its first 5000 bytes is treated as binary and run through
// format code 1 with the line length. Other data is inserted as it is. A line break is then
// appended only when the body does not already end with one.
byte[] beginLine=EncodeLatin1Bytes(dashes+padding+"BEGIN "+label.ToUpper(CultureInfo.InvariantCulture)+padding+dashes+"\r\n");byte[] endLine=EncodeLatin1Bytes(dashes+padding+"END "+label.ToUpper(CultureInfo.InvariantCulture)+padding+dashes+"\r\n");if(ContainsHighBytes(data)){using(ByteStream stream=new ByteStream(null,new object())){stream.SetDecodedRange(data,0,data.Length);stream.SetFormat(1);stream.SetLineLength(lineLength);stream.PerformAction(2);data=stream.GetEncodedData();}
}byte[] lineEnd=(ByteBuffer.EndsWith(data,LineBreakBytes))?NoBytes:LineBreakBytes;return new ByteBuffer().Append(beginLine).AppendString(headers).Append(data).Append(lineEnd).Append(endLine).ToArray();}
/// <summary>
/// Only the first 5000 bytes are inspected, so high bytes after that point still count as text.
/// </summary>
internal static bool ContainsHighBytes(byte[] data){for(int limit=System.Math.Min(5000,data.Length),i=0;i<limit;i++){if(data[i]>127){return true;}}
return false;}
/// <summary>
/// Accepts codes 43 to 122 plus space, tab, CR and LF. Characters such as '!', '(' or '{' therefore
/// make the result false.
/// </summary>
internal static bool IsPrintableAscii(byte[] data){for(int i=0;i<data.Length;i++){int value=data[i]&0xff;if(((value<43)&(value!=32)&(value!=13)&(value!=10)&(value!=9))||(value>122)){return false;}}
return true;}
/// <summary>
/// When the BEGIN marker is missing, the input is read as a UTF-8 file path. If that file exists,
/// its full contents are read in a loop until ReadBytes returns 0 and then appended to the search
/// buffer. An IOException while reading yields an empty array.
/// </summary>
internal static byte[] ExtractPemBlock(byte[] data,string label){if(data==null||data.Length==0){return NoBytes;}byte[] beginMarker=EncodeLatin1Bytes("-----BEGIN "+label.ToUpper(System.Globalization.CultureInfo.InvariantCulture)+"-----");byte[] endMarker=EncodeLatin1Bytes("-----END "+label.ToUpper(System.Globalization.CultureInfo.InvariantCulture)+"-----");ByteBuffer buffer=new ByteBuffer();buffer.Append(data);int start=buffer.Find(beginMarker);int end;if(start==-1){FilePath file=new FilePath(DecodeUtf8Bytes(data));if(file.FileExists()){StreamAdapter reader=null;try{reader=StreamAdapter.FromStream(new BufferedReadStream(StreamAdapter.ToStream(new FileReadStream(file))));data=new byte[(int)file.Length];int read=0;int total=0;while((read=reader.ReadBytes(data,total,(data.Length-total)))>0){total+=read;}
// A missing BEGIN marker starts the body at 0, and a missing END marker runs it to the end. A body
// with no high bytes is Base-64 decoded, and a FormatException from that step is not caught here.
reader.CloseAdapter();buffer.Append(data);}catch(IOException){return NoBytes;}}start=buffer.Find(beginMarker);}if(start>=0){start+=beginMarker.Length;}else if(start<0){start=0;}end=buffer.FindFrom(endMarker,start);if(end<start){end=data.Length;}data=SliceBytes(data,start,end-start);if(!ContainsHighBytes(data)){data=DecodeBase64FromBytes(data);}return data;}
/// <summary>
/// The two inputs are compared after extraction and decoding, not as raw text.
/// </summary>
internal static bool PemCertificatesEqual(byte[] first,byte[] second){return ByteBuffer.AreEqual(ExtractPemCertificate(first),ExtractPemCertificate(second));}
/// <summary>
/// Two nulls count as equal. A single null or a length difference gives false.
/// </summary>
internal static bool BytesEqual(byte[] first,byte[] second){if(first==null&&second==null){return true;}else if(first==null||second==null||first.Length!=second.Length){return false;}for(int i=0;i<first.Length;i++){if(first[i]!=second[i]){return false;}}
return true;}
/// <summary>
/// CR, LF, CRLF and LFCR each become one CRLF. A run of spaces or tabs becomes one space, and
/// whitespace at the very start or straight after a line break is dropped. Example: "a \t b\n  c"
/// becomes "a b\r\nc".
/// </summary>
internal static string NormalizeLineEndings(string text){TextBuilder builder=new TextBuilder();char previous='\0';for(int i=0;i<text.Length;i++){char current=text[i];switch(current){case '\n':if(previous=='\r'){previous='\0';continue;}
builder.Append("\r\n");break;case '\r':if(previous=='\n'){previous='\0';continue;}
builder.Append("\r\n");break;case '\t':case ' ':switch(previous){case '\n':case '\r':break;default:if(previous!='\0'){builder.Append(' ');}
break;}
previous='\0';continue;default:builder.Append(current);break;}
previous=current;}return builder.GetText();}
/// <summary>
/// Start defaults to the length, so text made only of trim characters yields SubstringRange(len,
/// len), the empty string.
/// </summary>
public static string TrimChars(string text,char[] trimChars){if(IsNullOrEmpty(text)){return EmptyString;}if((trimChars==null)||(trimChars.Length==0)){return text;}int start=text.Length;for(int i=0;i<text.Length;i++){char current=text[i];bool found=false;for(int j=0;j<trimChars.Length;j++){if(current==trimChars[j]){found=true;break;}}
if(!found){start=i;break;}}
int last=text.Length-1;for(int i=text.Length-1;i>=0;i--){char current=text[i];bool found=false;for(int j=0;j<trimChars.Length;j++){if(current==trimChars[j]){found=true;break;}}
if(!found){last=i;break;}}
return SubstringRange(text,start,last+1);}
/// <summary>
/// Example: (10, 4) gives 12, and (-5, 4) gives 0, because the C# remainder of -5 by 4 is -1. A
/// multiple of 0 throws DivideByZeroException.
/// </summary>
public static int RoundUpToMultiple(int value,int multiple){int remainder=value%multiple;if(remainder!=0){return value+(multiple-remainder);}
return value;}
public static string JoinWithSeparator(string separator,string[] items){return JoinWithSeparatorRange(separator,items,0,(items!=null)?items.Length:0);}
/// <summary>
/// The limit is cut to the items left after start. Example: 5 items, start 3, limit 10 joins only
/// indexes 3 and 4.
/// </summary>
public static string JoinWithSeparatorRange(string separator,string[] items,int start,int limit){if(items==null){return EmptyString;}limit=System.Math.Min(limit,items.Length-start);int first=start;limit+=start;TextBuilder builder=new TextBuilder();for(;start<limit;start++){if(start!=first){builder.Append(separator);}
builder.Append(items[start]);}return builder.GetText();}
/// <summary>
/// Any character in separators splits the text. Empty pieces are kept only when keepEmpty is set,
/// but a separator at the very end never adds a trailing empty piece. Example: "a,,b," with
/// keepEmpty gives "a", "" and "b".
/// </summary>
public static string[] SplitByAnyChar(string text,string separators,bool trim,bool keepEmpty){if((text==null)||(text.Length==0)){return new string[0];}char[] chars=text.ToCharArray();char[] delimiters=separators.ToCharArray();ObjectList parts=new ObjectList();int start=0;for(int i=0;i<chars.Length;i++){for(int j=0;j<delimiters.Length;j++){if(chars[i]==delimiters[j]){int from=start;int to=i;if(trim){while((from<to)&&(char.IsWhiteSpace(chars[from]))){from++;}
while((from<to)&&(char.IsWhiteSpace(chars[to-1]))){to--;}
}if(!(from==to)|(keepEmpty)){parts.Add(SubstringRange(text,from,to));}
start=i+1;break;}}}if(start<text.Length){string last=SubstringFrom(text,start);if(trim){last=last.Trim();}if((last.Length>0)|(keepEmpty)){parts.Add(last);}
}return(string[])parts.ToArray(typeof(string));}
public static string[] SplitByCharsTrimmed(string text,string separators,bool trim){return SplitByAnyChar(text,separators,trim,false);}
public static string[] SplitByChars(string text,string separators){return SplitByCharsTrimmed(text,separators,false);}
/// <summary>
/// Calls value.Equals, so value must not be null. Null entries in items are allowed.
/// </summary>
public static int IndexOfObject(object[] items,object value){for(int i=0;i<items.Length;i++){if(value.Equals(items[i])){return i;}}
return -1;}
public static bool ContainsObject(object[] items,object value){return IndexOfObject(items,value)>=0;}
public static bool ContainsInBoth(object[] first,object[] second,object value){return ContainsObject(first,value)&&ContainsObject(second,value);}
/// <summary>
/// The text needs at least one character, because SubstringRange(0, 1) on an empty string throws.
/// </summary>
public static string CapitalizeFirst(string text){return SubstringRange(text,0,1).ToUpper(System.Globalization.CultureInfo.InvariantCulture)+SubstringFrom(text,1);}
public static long ParseDecimalLong(string text){return ParseLongWithRadix(text,10);}
/// <summary>
/// Any radix other than 16 is parsed as decimal. The hex style does not accept a "0x" prefix.
/// </summary>
public static long ParseLongWithRadix(string text,int radix){return long.Parse(text,(radix==16)?System.Globalization.NumberStyles.HexNumber:System.Globalization.NumberStyles.Integer);}
internal static string EncodeBytesToLatin1Text(byte[] data){return DecodeLatin1Bytes(TransformBytesNoFlag(8,data));}
internal static byte[] DecodeLatin1ToBytes(string text){return TransformBytes(8,EncodeLatin1Bytes(text));}
/// <summary>
/// The value is written as big-endian bytes of the given length before format code 8 is applied, so
/// high bytes beyond that length are lost.
/// </summary>
internal static string FormatLongAsText(long value,int length){byte[] bytes=ToBytesWithLength(value,length);return DecodeUtf8Bytes(TransformBytesNoFlag(8,bytes));}
internal static string FormatLongAsHexText(long value,int length,bool flag){return DecodeUtf8Bytes(ByteStream.EncodeHex(ToBytesWithLength(value,length),flag));}
/// <summary>
/// Accepts only a-f, A-F and 0-9. An empty array returns true.
/// </summary>
internal static bool IsHexDigits(byte[] data){int lowerFirst=97;int lowerLast=102;int upperFirst=65;int upperLast=70;int digitFirst=48;int digitLast=57;for(int i=0;i<data.Length;i++){int value=data[i]&0xff;if(value<lowerFirst||value>lowerLast){if(value<upperFirst||value>upperLast){if(value<digitFirst||value>digitLast){return false;}}
}}
return true;}
public static char CharAtBuilder(TextBuilder builder,int index){return builder.CharAt(index);}
/// <summary>
/// These builder helpers take start and end positions and turn them into a start and a count.
/// </summary>
public static string SubstringBuilder(TextBuilder builder,int start,int end){return builder.Substring(start,end-start);}
public static string SubstringFromBuilder(TextBuilder builder,int start){return SubstringBuilder(builder,start,builder.Length);}
public static string SubstringFrom(string text,int start){return text.Substring(start);}
/// <summary>
/// Takes an end index, not a length, and every SubstringRange call in this class relies on that.
/// </summary>
public static string SubstringRange(string text,int start,int end){return text.Substring(start,end-start);}
public static bool EqualsIgnoreCase(string first,string second){return CompareIgnoreCase(first,second)==0;}
public static int CompareOrdinalText(string first,string second){return String.CompareOrdinal(first,second);}
public static int CompareIgnoreCase(string first,string second){return String.Compare(first,second,StringComparison.OrdinalIgnoreCase);}
/// <summary>
/// Any failure, including an unknown charset, gives the empty string, whereas
/// DecodeBytesRangeWithCharset throws MailException.
/// </summary>
internal static string DecodeBytesWithCharset(byte[] data,string charset){try{return Encoding.GetEncoding(NormalizeCharsetName(charset)).GetString(data,0,data.Length);}catch(Exception){return EmptyString;}}
/// <summary>
/// A null or empty charset falls back to UTF-8.
/// </summary>
internal static string DecodeBytesRangeWithCharset(byte[] data,int offset,int length,string charset){try{if(charset==null||charset.Length==0){return DecodeUtf8Range(data,offset,length);}return Encoding.GetEncoding(NormalizeCharsetName(charset)).GetString(data,offset,length);}catch(Exception ex){throw new MailException(ex);}}
/// <summary>
/// Aliases are matched in lower case and mapped to names that Encoding.GetEncoding recognises. An
/// unknown name is returned unchanged, so GetEncoding decides whether it exists.
/// </summary>
protected static string NormalizeCharsetName(string charset){if(IsNullOrEmpty(charset)){return charset;}string lower=charset.ToLower();if(lower.Equals("utf8")){return Utf8CharsetName;}else if(lower.Equals("euc")||lower.Equals("eucjp")||lower.Equals("eucjpms")||lower.Equals("eucjp-win")||lower.Equals("eucjis")||lower.Equals("euc_jp")||lower.Equals("eucjp-ms")||lower.Equals("euc-jp-ms")||lower.Equals("euc-jis-2004")||lower.Equals("euc-jp-open")||lower.Equals("ujis")){return "euc-jp";}else if(lower.Equals("cp932")||lower.Equals("ms932")||lower.Equals("windows-31j")||lower.Equals("cswindows31j")||lower.Equals("sjis-win")||lower.Equals("shift_jis-2004")||lower.Equals("jis_c6220-1969-jp")){return "shift_jis";}else if(lower.Equals("iso-2022-jp-1")||lower.Equals("iso-2022-jp-2")||lower.Equals("iso-2022-jp-ms")||lower.Equals("jis")||lower.Equals("jis-ms")){return "iso-2022-jp";}else if(lower.Equals("ansi_x3.110-1983")||lower.Equals("iso-ir-99")||lower.Equals("csa_t500-1983")||lower.Equals("naplps")||lower.Equals("csiso99naplps")){return "us-ascii";}else if(lower.Equals("8bit")){return Latin1CharsetName;}else if(lower.Equals("cp-850")||lower.Equals("cp850")){return "cp850";}else if(lower.Equals("cp1252")||lower.Equals("cp-1252")){return "windows-1252";}else if(lower.Equals("t.101-g2")||lower.Equals("iso-ir-128")){return Utf8CharsetName;}
return charset;}
internal static string DecodeBytesCharsetChecked(byte[] data,string charset){try{return DecodeBytesRangeWithCharset(data,0,data.Length,charset);}catch(Exception ex){throw new MailException(ex);}}
internal static string DecodeUtf8Bytes(byte[] data){return DecodeUtf8Range(data,0,data.Length);}
internal static System.Text.Encoding Utf8Encoding(){return Encoding.UTF8;}
internal static string DecodeUtf8Range(byte[] data,int offset,int length){return Utf8Encoding().GetString(data,offset,length);}
internal static string DecodeLatin1Bytes(byte[] data){return DecodeLatin1Range(data,0,data.Length);}
internal static string DecodeLatin1Range(byte[] data,int offset,int length){return DecodeBytesRangeWithCharset(data,offset,length,Latin1CharsetName);}
/// <summary>
/// Drops at most one trailing zero byte, so a terminated UTF-8 buffer decodes without a trailing
/// NUL character.
/// </summary>
internal static string DecodeUtf8TrimNull(byte[] data){if(data!=null&&data.Length>0&&data[data.Length-1]==0x0){return DecodeUtf8Segment(data,0,data.Length-1);}return DecodeUtf8Segment(data,0,data.Length);}
/// <summary>
/// Decodes only the first length bytes, again without one trailing zero byte.
/// </summary>
internal static string DecodeUtf8UpTo(byte[] data,int length){if(data!=null&&length>0&&data[length-1]==0x0){return DecodeUtf8Segment(data,0,length-1);}return DecodeUtf8Segment(data,0,length);}
internal static string DecodeUtf8Segment(byte[] data,int offset,int length){return Encoding.UTF8.GetString(data,offset,length);}
/// <summary>
/// A null or empty charset falls back to UTF-8. Encoding errors are wrapped in MailException.
/// </summary>
internal static byte[] EncodeWithCharset(string text,string charset){try{if(charset==null||charset.Length==0){return EncodeUtf8Bytes(text);}return Encoding.GetEncoding(NormalizeCharsetName(charset)).GetBytes(text);}catch(Exception ex){throw new MailException(ex);}}
internal static byte[] EncodeUtf8Bytes(string text){return Utf8Encoding().GetBytes(text);}
internal static byte[] EncodeLatin1Bytes(string text){return EncodeWithCharset(text,Latin1CharsetName);}
internal static byte[] EncodeUtf8Direct(string text){return Encoding.UTF8.GetBytes(text);}
/// <summary>
/// The "X" format gives upper-case hex digits, and a negative value gives eight two's-complement
/// digits.
/// </summary>
internal static string FormatHexUpper(int value){return value.ToString("X");}
/// <summary>
/// Parses into an int and then widens it, so "FFFFFFFF" gives -1, not 4294967295.
/// </summary>
internal static long ParseHexInt(string text){return int.Parse(text,System.Globalization.NumberStyles.HexNumber);}
internal static long ParseHexLong(string text){return long.Parse(text,System.Globalization.NumberStyles.HexNumber);}
internal static char[] ToCharArrayNullTerminated(string text){return (text+'\0').ToCharArray();}
/// <summary>
/// The short and int readers cast the long result, keeping only the low bits.
/// </summary>
public static short ReadInt16At(byte[] data,int offset){return(short)ReadBigEndianValue(data,offset,2);}
public static short ReadInt16(byte[] data){return ReadInt16At(data,0);}
public static int ReadInt32At(byte[] data,int offset){return(int)ReadBigEndianValue(data,offset,4);}
public static int ReadInt32(byte[] data){return ReadInt32At(data,0);}
public static long ReadInt64At(byte[] data,int offset){return ReadBigEndianValue(data,offset,8);}
public static long ReadInt64(byte[] data){return ReadInt64At(data,0);}
/// <summary>
/// Reading stops at the end of the array without padding. Example: {0x01, 0x02} with count 4 gives
/// 0x0102, not 0x01020000.
/// </summary>
public static long ReadBigEndianValue(byte[] data,int offset,int count){long value=0;while((count-->0)&&(offset<data.Length)){value=(value<<8)|(data[offset++]&0xff);}
return value;}
/// <summary>
/// Reads from the highest byte down. If the whole range does not fit in the array, the loop never
/// runs and the result is 0. Example: {0x01, 0x02} with count 2 gives 0x0201, and count 3 gives 0.
/// </summary>
public static long ReadLittleEndianValue(byte[] data,int offset,int count){long value=0;for(;(count>0)&&(offset+count<=data.Length);count--){value=(value<<8)|(data[offset+count-1]&0xff);}
return value;}
public static byte[] ToBytes16(short value){return ToBytesWithLength(value,2);}
public static byte[] ToBytes32(int value){return ToBytesWithLength(value,4);}
public static byte[] ToBytes64(long value){return ToBytesWithLength(value,8);}
public static byte[] ToBytesWithLength(long value,int length){byte[] result=new byte[length];WriteBigEndian(value,result,0,length);return result;}
public static byte[] ToBytesLittleEndian(long value,int length){byte[] result=new byte[length];WriteLittleEndian(value,result,0,length);return result;}
public static void WriteInt16(short value,byte[] buffer,int offset){WriteBigEndian(value,buffer,offset,2);}
public static void WriteInt32(int value,byte[] buffer,int offset){WriteBigEndian(value,buffer,offset,4);}
public static void WriteInt64(long value,byte[] buffer,int offset){WriteBigEndian(value,buffer,offset,8);}
/// <summary>
/// Fills from the last position backwards and keeps only length bytes of the value. Example: 0x0102
/// with length 2 writes {0x01, 0x02}.
/// </summary>
public static void WriteBigEndian(long value,byte[] buffer,int offset,int length){int i=offset+length-1;while(i>=offset){buffer[i]=(byte)(value&0xffL);i--;value>>=8;}}
/// <summary>
/// The mirror of WriteBigEndian, writing the lowest byte at offset.
/// </summary>
public static void WriteLittleEndian(long value,byte[] buffer,int offset,int length){int i=offset;int end=offset+length;while(i<end){buffer[i]=(byte)(value&0xffL);i++;value>>=8;}}
/// <summary>
/// A null element adds only the separator, because string concatenation treats null as empty.
/// </summary>
public static string JoinStringArray(string[] items,string separator){TextBuilder builder=new TextBuilder();for(int i=0;i<items.Length;i++){builder.Append(items[i]+((i<items.Length-1)?separator:EmptyString));}
return builder.GetText();}
public static bool IsNullOrEmpty(string text){return text==null||!(text.Length>0);}
public static string NewGuidText(){return Guid.NewGuid().ToString();}
/// <summary>
/// Guid(byte[]) needs exactly 16 bytes and reads the first three fields in little-endian order, so
/// the text order differs from the raw byte order.
/// </summary>
public static string GuidBytesToText(byte[] data){if((data==null)||(data.Length==0)){return EmptyString;}return new Guid(data).ToString();}
/// <summary>
/// Inverse of GuidBytesToText. Text that Guid cannot parse throws FormatException.
/// </summary>
public static byte[] GuidTextToBytes(string text){if(IsNullOrEmpty(text)){return NoBytes;}return new Guid(text).ToByteArray();}
/// <summary>
/// Neither argument may be null. The result is a new array holding first followed by second.
/// </summary>
public static byte[] ConcatBytes(byte[] first,byte[] second){byte[] result=new byte[first.Length+second.Length];SystemUtil.CopyBytes(first,0,result,0,first.Length);SystemUtil.CopyBytes(second,0,result,first.Length,second.Length);return result;}
public static void ReverseBytes(byte[] data){if(data==null){return;}Array.Reverse(data,0,data.Length);}
/// <summary>
/// Example: ("Hi %n%", "n", "%", "X") gives "Hi X". Every occurrence is replaced.
/// </summary>
public static string ReplaceDelimited(string text,string name,string delimiter,string replacement){return text.Replace(delimiter+name+delimiter,replacement);}
/// <summary>
/// A character with any bit above 0x7F set makes the text non-ASCII. Null or empty text counts as
/// ASCII.
/// </summary>
public static bool IsAsciiOnly(string text){if(IsNullOrEmpty(text)){return true;}for(int i=0;i<text.Length;i++){if((text[i]&~0x7F)>0){return false;}}
return true;}
/// <summary>
/// Pure ASCII is accepted at once. Other data must survive a UTF-8 decode and re-encode unchanged,
/// which fails when invalid sequences are decoded to U+FFFD.
/// </summary>
public static bool IsValidUtf8(byte[] data){bool ascii=true;for(int i=0;i<data.Length;i++){if((data[i]&0xFF)>=0x80){ascii=false;break;}}if(ascii){return true;}return ByteBuffer.AreEqual(EncodeUtf8Direct(DecodeUtf8Segment(data,0,data.Length)),data);}
/// <summary>
/// Unlike IsValidUtf8, pure ASCII gives false, so true means valid UTF-8 with at least one
/// multi-byte sequence.
/// </summary>
public static bool IsNonAsciiUtf8(byte[] data){bool ascii=true;for(int i=0;i<data.Length;i++){if((data[i]&0xFF)>=0x80){ascii=false;break;}}if(ascii){return false;}return ByteBuffer.AreEqual(EncodeUtf8Direct(DecodeUtf8Segment(data,0,data.Length)),data);}
/// <summary>
/// Returns the first character difference. When one string is a prefix of the other, it returns the
/// next character code of the longer string, negative when the first string is the shorter.
/// </summary>
public static int CompareStringsOrdinalDiff(string first,string second){int i=0;for(;i<first.Length&&i<second.Length;i++){int diff=first[i]-second[i];if(diff!=0){return diff;}}if(i==first.Length){if(i<second.Length){return -(second[i]&0xFFFF);}return 0;}return first[i]&0xFFFF;}
}}
