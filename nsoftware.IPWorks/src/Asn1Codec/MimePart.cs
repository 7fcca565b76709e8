/*
 * Holds one MIME body part: its content-related header values, its other headers and its content.
 * The content can be a byte array, a file path, a stream, or data loaded later from the owning
 * message. Setters such as SetContentType and SetDisposition split a header value into a main
 * value and parameters, moving name, filename, boundary and charset into their own fields.
 * BuildHeaders then puts them back together with the untouched headers. When content is set
 * without a type or encoding, both are guessed from the extension table or from the bytes. Parts
 * created with contentReady false fetch their content from the message on first access, then
 * detach from it.
 */
using System;
using System.Collections;
using Support;

namespace Asn1Codec{
	internal class MimePart:CloneableBase{
		/// <summary>
		/// Each constant is an index into encodingNames; for example, Base64 = 2 names "base64".
		/// </summary>
		public const int SevenBit = 0;
		public const int QuotedPrintable = 1;
		public const int Base64 = 2;
		public const int EightBit = 3;
		public const int Binary = 4;
		public const int UUEncode = 5;

		private static string[] encodingNames = new string[] {"7bit", "quoted-printable", "base64", "8bit", "binary", "uuencode"};

		/// <summary>
		/// headers is the generated list that GetHeaders returns, built only while it is empty.
		/// otherHeaders keeps the headers that are not mapped to fields, in their original order.
		/// </summary>
		protected internal ObjectList headers = new ObjectList();
		protected internal ObjectList otherHeaders = new ObjectList();

		protected internal string contentType = "";
		protected internal string contentTypeParams = "";
		protected internal string contentId = "";
		protected internal string disposition = "";
		protected internal string dispositionParams = "";
		protected internal string transferEncoding = "";
		protected internal string fileName = "";
		protected internal string name = "";
		protected internal string sourceText = "";
		protected internal string boundary = "";
		protected internal string charset = "";

		public byte[] content = PlatformInfo.EmptyByteArray;
		/// <summary>
		/// -1 when the transfer encoding text matches none of the known names.
		/// </summary>
		public int transferEncodingIndex = -1;
		protected internal StreamAdapter contentStream;
		protected internal StreamAdapter outputStream;
		/// <summary>
		/// False while the content still lives in the owning message and must be fetched by
		/// EnsureLoaded.
		/// </summary>
		protected internal bool isContentReady = true;
		private MimeMessage message;
		private bool headersRequireEncoding;
		/// <summary>
		/// For a part not yet loaded, bodyLength is what GetContentLength reports. Loading resets
		/// bodyStart to 0 and bodyLength to the loaded size.
		/// </summary>
		public long bodyStart = -1;
		public long bodyLength = -1;
		public long expectedSize = -1;
		public long cachedSize = -1;
		private static char[] invalidFileNameChars = new char[]{'\\','/','\"',':','?','*','<','>','|'};

		/// <summary>
		/// Maps a lowercase extension to a pair of content type and transfer encoding name.
		/// </summary>
		private static Hashtable contentTypesByExtension = new Hashtable();

		static MimePart() {
			SystemUtil.SetDictionaryValue(contentTypesByExtension,"avi",new string[]{"video/avi",encodingNames[2]});
			SystemUtil.SetDictionaryValue(contentTypesByExtension,"bmp",new string[]{"image/bmp",encodingNames[1]});
			SystemUtil.SetDictionaryValue(contentTypesByExtension,"com",new string[]{"application/octet-stream",encodingNames[2]});
			SystemUtil.SetDictionaryValue(contentTypesByExtension,"css",new string[]{"text/css",encodingNames[1]});
			SystemUtil.SetDictionaryValue(contentTypesByExtension,"doc",new string[]{"application/msword",encodingNames[2]});
			SystemUtil.SetDictionaryValue(contentTypesByExtension,"exe",new string[]{"application/octet-stream",encodingNames[2]});
			SystemUtil.SetDictionaryValue(contentTypesByExtension,"gif",new string[]{"image/gif",encodingNames[1]});
			SystemUtil.SetDictionaryValue(contentTypesByExtension,"htm",new string[]{"text/html",encodingNames[1]});
			SystemUtil.SetDictionaryValue(contentTypesByExtension,"html",new string[]{"text/html",encodingNames[1]});
			SystemUtil.SetDictionaryValue(contentTypesByExtension,"jpg",new string[]{"image/jpeg",encodingNames[2]});
			SystemUtil.SetDictionaryValue(contentTypesByExtension,"jpeg",new string[]{"image/jpeg",encodingNames[2]});
			SystemUtil.SetDictionaryValue(contentTypesByExtension,"mid",new string[]{"audio/midi",encodingNames[2]});
			SystemUtil.SetDictionaryValue(contentTypesByExtension,"midi",new string[]{"audio/midi",encodingNames[2]});
			SystemUtil.SetDictionaryValue(contentTypesByExtension,"mjpg",new string[]{"video/x-motion-jpeg",encodingNames[2]});
			SystemUtil.SetDictionaryValue(contentTypesByExtension,"mov",new string[]{"video/quicktime",encodingNames[2]});
			SystemUtil.SetDictionaryValue(contentTypesByExtension,"mp2",new string[]{"audio/mpeg",encodingNames[2]});
			SystemUtil.SetDictionaryValue(contentTypesByExtension,"mp3",new string[]{"audio/mpeg",encodingNames[2]});
			SystemUtil.SetDictionaryValue(contentTypesByExtension,"mpeg",new string[]{"video/mpeg",encodingNames[2]});
			SystemUtil.SetDictionaryValue(contentTypesByExtension,"mpg",new string[]{"video/mpeg",encodingNames[2]});
			SystemUtil.SetDictionaryValue(contentTypesByExtension,"pdf",new string[]{"application/pdf",encodingNames[2]});
			SystemUtil.SetDictionaryValue(contentTypesByExtension,"png",new string[]{"image/png",encodingNames[2]});
			SystemUtil.SetDictionaryValue(contentTypesByExtension,"ppt",new string[]{"application/mspowerpoint",encodingNames[2]});
			SystemUtil.SetDictionaryValue(contentTypesByExtension,"sgm",new string[]{"text/sgml",encodingNames[1]});
			SystemUtil.SetDictionaryValue(contentTypesByExtension,"sgml",new string[]{"text/sgml",encodingNames[1]});
			SystemUtil.SetDictionaryValue(contentTypesByExtension,"swf",new string[]{"application/x-shockwave-flash",encodingNames[2]});
			SystemUtil.SetDictionaryValue(contentTypesByExtension,"tar",new string[]{"application/x-tar",encodingNames[2]});
			SystemUtil.SetDictionaryValue(contentTypesByExtension,"tif",new string[]{"image/tiff",encodingNames[2]});
			SystemUtil.SetDictionaryValue(contentTypesByExtension,"tiff",new string[]{"image/tiff",encodingNames[2]});
			SystemUtil.SetDictionaryValue(contentTypesByExtension,"txt",new string[]{"text/plain",encodingNames[1]});
			SystemUtil.SetDictionaryValue(contentTypesByExtension,"wav",new string[]{"audio/wav",encodingNames[2]});
			SystemUtil.SetDictionaryValue(contentTypesByExtension,"wma",new string[]{"audio/x-ms-wma",encodingNames[2]});
			SystemUtil.SetDictionaryValue(contentTypesByExtension,"wmv",new string[]{"video/x-ms-wmv",encodingNames[2]});
			SystemUtil.SetDictionaryValue(contentTypesByExtension,"xml",new string[]{"text/xml",encodingNames[1]});
			SystemUtil.SetDictionaryValue(contentTypesByExtension,"zip",new string[]{"application/x-compressed",encodingNames[2]});
		}

		public MimePart(string source) 
			:this(){
			SetSourceText(source);
		}
		public MimePart(StreamAdapter stream) 
			:this(){
			AttachStream(stream);
		}
		/// <summary>
		/// The encoding is set before AttachStream, whose base64 default applies only when no
		/// encoding is set, so the given encoding stays in place.
		/// </summary>
		public MimePart(StreamAdapter stream, string encoding) 
			:this(){
			if(encoding.Length>0) SetTransferEncoding(encoding);
			AttachStream(stream);
		}
		public MimePart(byte[] data) 
			:this("",-1,data){
		}
		public MimePart(string headerText, byte[] data) 
			:this(headerText,-1,data){
		}
		/// <summary>
		/// text/plain is a default that the headers may replace. The index is applied after the
		/// headers, so it overrides any Content-Transfer-Encoding they carry, and -1 leaves the
		/// encoding empty. Because a type is set, SetContentBytes does not guess an encoding.
		/// </summary>
		public MimePart(string headerText, int encoding, byte[] data) 
			:this(){
			SetContentType("text/plain");
			SetHeadersFromText(headerText);
			SetTransferEncodingIndex(encoding);
			SetContentBytes(data);
		}
		public MimePart():this(true,null){
		}
		/// <summary>
		/// An owner supplies the default charset and the header-encoding flag; contentReady false
		/// defers loading the content to that owner.
		/// </summary>
		public MimePart(bool contentReady, MimeMessage owner):base(){
			isContentReady = contentReady;
			message = owner;
			if(owner != null){
				SetHeadersRequireEncoding(owner.IsAutoJapaneseCharset());
				charset = owner.GetCharset();
			}
		}

		public ObjectList GetExtraHeaders(){
			return otherHeaders;
		}

		public bool GetHeadersRequireEncoding(){
			return headersRequireEncoding;
		}
		public void SetHeadersRequireEncoding(bool value){
			headersRequireEncoding = value;
		}
		public string GetBoundary(){
			return boundary;
		}
		public void SetBoundary(string value){
			boundary = (value != null ? value : "");
		}
		public void SetDisposition(string value){
			// A ';' after the first character splits the value from its parameters: "attachment;
			// filename=a.txt" gives disposition "attachment" and parses the rest. A value starting
			// with ';' is stored whole.
			int separator = value.IndexOf(";", StringComparison.Ordinal);
			if(separator > 0){
				disposition = CodecUtilities.SubstringRange(value,0,separator);
				SetDispositionParams(CodecUtilities.SubstringFrom(value,separator+1));
			}
			else disposition = value;
		}
		public string GetDisposition(){
			return disposition;
		}
		/// <summary>
		/// filename and name go to their own fields, and filename may be sanitized. Every other
		/// parameter is rejoined with "; ". BuildDispositionParams adds name and filename back when
		/// the header is rebuilt.
		/// </summary>
		public void SetDispositionParams(string value){
			dispositionParams = "";
			ObjectList parameters = HeaderParameter.ParseParameters(value);
			for(int i = 0; i < parameters.GetCount(); i++){
				HeaderParameter parameter = (HeaderParameter)parameters.GetItem(i);
				if(parameter.MatchesName("filename")){
					fileName = HeaderParser.UnfoldLines(parameter.GetValue());
                    fileName = SanitizeFileName(fileName);
				}
				else if(parameter.MatchesName("name")){
					name = HeaderParser.UnfoldLines(parameter.GetValue());
				}
				else{
					if(dispositionParams.Length > 0) dispositionParams += "; ";
					dispositionParams += parameter.ToString();
				}
			}
		}
		/// <summary>
		/// Sanitizing happens only when an owning message asks for it.
		/// </summary>
		private string SanitizeFileName(string value){
			if(message == null || !message.IsSanitizeFilename())
				return value;
			return ReplaceInvalidFileNameChars(value);
		}
		/// <summary>
		/// Control characters U+0000 to U+001F and the characters in invalidFileNameChars become
		/// '_', so "a:b/c.txt" becomes "a_b_c.txt".
		/// </summary>
		public static string ReplaceInvalidFileNameChars(string value){
			TextBuilder text = new TextBuilder(value);
			for(int i = 0; i < text.Length; i++){
				char c = text[i];
                bool invalid = false;
                if(c >= '\0' && c <= '\u001F' ){
                    invalid = true;
                }
                if(!invalid){
                    for(int j = 0; j < invalidFileNameChars.Length; j++){
                        if(invalidFileNameChars[j] == c) {
                            invalid = true;
                            break;
                        }
                    }
                }
                if(invalid) text.SetCharAt(i,'_');
			}
			return text.GetText();
		}

		public string GetDispositionParams(){
			return BuildDispositionParams();
		}
		public void SetContentId(string value){
			contentId = value;
		}
		public string GetContentId(){
			return contentId;
		}

		public virtual void SetContentType(string value){
			int separator = value.IndexOf(";", StringComparison.Ordinal);
			if(separator > 0){
				contentType = CodecUtilities.SubstringRange(value,0,separator);
				SetContentTypeParams(CodecUtilities.SubstringFrom(value,separator+1));
			}
			else contentType = value;
		}
		public string GetContentType(){
			return contentType;
		}
		public string GetContentTypeParams(){
			return BuildContentTypeParams();
		}
		/// <summary>
		/// charset is reset, then taken from a charset parameter, which also stays in
		/// contentTypeParams. boundary and name are lifted out, and BuildContentTypeParams adds
		/// them back.
		/// </summary>
		public void SetContentTypeParams(string value){
			contentTypeParams = "";
			charset = "";
			ObjectList parameters = HeaderParameter.ParseParameters(value);
			for(int i = 0; i < parameters.GetCount(); i++){
				HeaderParameter parameter = (HeaderParameter)parameters.GetItem(i);
				if(parameter.MatchesName("name")){
					name = HeaderParser.UnfoldLines(parameter.GetValue());
				}
				else if(parameter.MatchesName("boundary")){
					boundary = parameter.GetValue();
				}
				else{
					if(contentTypeParams.Length > 0) contentTypeParams += "; ";
					contentTypeParams += parameter.ToString();
					if(parameter.MatchesName("charset")){
						charset = parameter.GetValue();
					}
				}
			}
		}

		public void SetTransferEncodingIndex(int value){
			transferEncodingIndex = value;
			// An index outside the table, such as -1, leaves the encoding text empty.
			transferEncoding = (value >= 0 && value < encodingNames.Length ? encodingNames[value] : "");
		}
		public int GetTransferEncodingIndex(){
			return transferEncodingIndex;
		}
		public void SetTransferEncoding(string value){
			transferEncoding = value;
			transferEncodingIndex = -1;
			// Matching ignores case. The aliases map to UUEncode while transferEncoding keeps the
			// text as given; an unknown value leaves the index at -1.
			if(CodecUtilities.EqualsIgnoreCase("x-uuencode",value) || CodecUtilities.EqualsIgnoreCase("x-uue",value)){
				transferEncodingIndex = UUEncode; return;
			}
			for(int i = 0; i < encodingNames.Length; i++){
				if(CodecUtilities.EqualsIgnoreCase(encodingNames[i],value)){
					transferEncodingIndex = i;
					return;
				}
			}
		}
		public string GetTransferEncoding(){
			return transferEncoding;
		}

		public virtual void SetFileName(string value){
			ApplyFileName(value);
		}
		private void ApplyFileName(string value){
			fileName = value;
			// The type is guessed only when none is set and the name has a dot. "Photo.JPG" looks
			// up "jpg" and sets image/jpeg with base64; an unlisted extension sets
			// application/octet-stream. Exceptions here are ignored.
			int dot = value.LastIndexOf('.');
			if(contentType.Length == 0 && dot > -1){
#pragma warning disable 0168
				try{
					string extension = CodecUtilities.SubstringFrom(value,dot+1).ToLower(System.Globalization.CultureInfo.InvariantCulture);
					string[] entry;
					if((entry = (string[])SystemUtil.GetDictionaryValue(contentTypesByExtension,extension)) != null){
						SetContentType(entry[0]); SetTransferEncoding(entry[1]);
					}
					else SetContentType("application/octet-stream");
				}
				catch(Exception){
				}
#pragma warning restore 0168
			}
			// Disposition parameters are dropped whenever a file name is applied.
			dispositionParams = "";
		}

		public virtual string GetFileName(){
			return fileName;
		}
		public virtual void SetName(string value){
			name = value;
		}
		public string GetName(){
			return name;
		}
		public void SetHeaders(ObjectList list){
			LoadHeaders(list,true);
		}
		public void LoadHeaders(ObjectList list, bool applyContentHeaders){
			LoadHeadersFrom(list,applyContentHeaders,false);
		}
		/// <summary>
		/// Content-* headers are parsed into fields only when applyContentHeaders is set, and they
		/// are never stored in otherHeaders. MIME-Version is dropped unless keepMimeVersion is set,
		/// and all other headers are kept. Clearing headers makes the next GetHeaders rebuild the
		/// list.
		/// </summary>
		public void LoadHeadersFrom(ObjectList list, bool applyContentHeaders, bool keepMimeVersion){
			otherHeaders.Clear();
			headers.Clear();
			for(int i = 0; i < list.GetCount(); i++){
				FtpCommand header = (FtpCommand)list.GetItem(i);
				bool keep = false;
				if(header.MatchesCommand("Content-Type")){
					if(applyContentHeaders) SetContentType(header.GetArgument());
				}
				else if(header.MatchesCommand("Content-ID")){
					if(applyContentHeaders) SetContentId(header.GetArgument());
				}
				else if(header.MatchesCommand("Content-Disposition")){
					if(applyContentHeaders) SetDisposition(header.GetArgument());
				}
				else if(header.MatchesCommand("Content-Transfer-Encoding")){
					if(applyContentHeaders) SetTransferEncoding(header.GetArgument());
				}
				else if(!header.MatchesCommand("MIME-Version")|keepMimeVersion){
					keep = true;
				}
				if(keep){
					otherHeaders.Add(header);
				}
			}	
		}
		public ObjectList GetHeaders(){
			// The list is built on first use and reused until something clears it.
			if(headers.GetCount() == 0) BuildHeaders();
			return headers;
		}
		public void SetHeadersFromText(string text){
			ObjectList list = new ObjectList();
			HeaderParser.ParseHeaderList(list,text); 
			SetHeaders(list);
		}
		public string GetHeadersText(){
			return HeaderParser.FormatHeaders(GetHeaders());
		}
		public void SetSourceText(string value){
			SetSourceTextCore(value,false);
		}
		/// <summary>
		/// null clears the path and returns. A new path discards any byte content together with its
		/// type and encoding, which lets the defaults below run. With no type or encoding set, a
		/// path named report.pdf gets base64, that name as name and file name, disposition
		/// attachment and type application/pdf. With force, the defaults run even when a type or
		/// encoding is already set.
		/// </summary>
		public void SetSourceTextCore(string value, bool force){
			if(value == null){
				sourceText="";
				return;
			}
			sourceText = value;
			if(content.Length != 0){ 
				content = PlatformInfo.EmptyByteArray;
				transferEncoding = "";
				contentType = "";
			}
			if(force || (transferEncoding.Length == 0 && contentType.Length == 0)){
				string baseName = new FilePath(value).GetName();
				SetTransferEncodingIndex(Base64);
				SetName(baseName);
				SetDisposition("attachment");
				ApplyFileName(baseName);
			}
		}
		public string GetSourceText(){
			// Reading the path of a part that is not yet loaded first fetches its data as text.
			EnsureLoaded(true);
			return sourceText;
		}
		public void SetContent(byte[] data, int offset, int length){
#pragma warning disable 0618
			SetContentBytes(CodecUtilities.SliceBytes(data,offset,length));
#pragma warning restore 0618
		}
		public void SetContentBytes(byte[] data){
			// null is stored as an empty array. If a file path was set, the file-derived name,
			// disposition, type and encoding are cleared first.
			content  = (data != null) ? data : PlatformInfo.EmptyByteArray;
			if(sourceText.Length != 0){
				SetName("");
				SetDisposition("");
				SetFileName("");
				transferEncoding = "";
				contentType = "";
			}
			// Guess only when neither type nor encoding is set. The scan runs from the end, and
			// the first control byte other than CR, LF or tab marks the data binary and stops it,
			// giving base64 and application/octet-stream. Otherwise a byte above '~' gives
			// quoted-printable and text/plain, and pure printable ASCII gives base64 and
			// text/plain.
			if(transferEncoding.Length == 0 && contentType.Length == 0){
				bool highChars = false;
				bool binaryData = false;
				for(int i = content.Length-1; i >= 0; i--){
					char c = (char)content[i];
					if(c < ' ' && c != '\r' && c != '\n' && c != '\t'){
						highChars = false;
						binaryData = true;
						break;
					}
					if(c > '~') highChars = true;
				} 
				SetTransferEncodingIndex((highChars ? QuotedPrintable : Base64));
				contentType = (binaryData ? "application/octet-stream" : "text/plain");
			}
			isContentReady = true;
		}
		public byte[] GetContentBytes(){
			EnsureLoaded(false);
			return content;
		}
		private void EnsureLoaded(bool asText){
			// Runs once: after loading, message is set to null so later calls do nothing, and the
			// body offsets then describe the loaded bytes. A missing charset falls back to the
			// message's.
			if(!isContentReady && message != null){ 
				message.LoadPartData(this,asText);
				isContentReady = true;
				if(CodecUtilities.IsNullOrEmpty(charset)){
					charset = message.GetCharset();
				}
				message = null;
				bodyStart = 0;
				bodyLength = content.Length;
			}
		}
		public int GetContentLength(){
			// Checked in order: the recorded body length for an unloaded part, the stream's
			// Available count (0 if it throws), the file length for a path, the byte array length,
			// a positive bodyLength, else 0.
			if(!isContentReady) return (int)bodyLength;
			int length;
			if(contentStream != null){
#pragma warning disable 0168
				try{
					length = contentStream.Available();
				}
				catch(Exception){
					length = 0;
				}
#pragma warning restore 0168
			}
			else{
				if(sourceText.Length > 0) return (int)(new FilePath(sourceText)).Length;
				if(content != null && content.Length != 0) 
					return content.Length;
				if(bodyLength > 0) return (int)bodyLength;
				return 0;
			}
			return length;
		}
		public void SetContentStream(StreamAdapter stream){
			contentStream = stream;
		}
		public void AttachStream(StreamAdapter stream){
			contentStream = stream;
			// A stream without an encoding defaults to base64.
			if(transferEncoding.Length == 0) SetTransferEncodingIndex(Base64);
		}
		public void WriteTo(StreamAdapter stream){
			outputStream = stream;
#pragma warning disable 0168
			try{
				// GetContentBytes may load the content first. An IOException is rethrown as a
				// MailException built with 304 and the error text.
				stream.Write(GetContentBytes());
			}
			catch(System.IO.IOException ex){
				throw new MailException(304,"Cannot write to file: " + MailException.GetMessageText(ex));
			}
#pragma warning restore 0168
		}

		protected internal virtual string BuildContentTypeParams(){
			TextBuilder text = new TextBuilder();
			// The order is boundary, name, then the rest, and the boundary is quoted unless the
			// message turns that off. Boundary b1 and name x give boundary="b1"; name="x".
			if(boundary.Length > 0){
				if(message != null && message.IsDontQuoteBoundary()){
					text.Append("boundary=" + boundary); 
				}
				else{
					text.Append("boundary=\"" + boundary + "\"");
				}
			}
			if(name.Length > 0){
				if(text.Length > 0) text.Append("; ");
				text.Append("name=\"" + name + "\"");
			}
			if(contentTypeParams.Length > 0){
				if(text.Length > 0) text.Append("; ");
				text.Append(contentTypeParams);
			}
			return text.GetText();
		}

		protected internal virtual string BuildDispositionParams(){
			string partName = name;
			string partFileName = fileName;
			TextBuilder text = new TextBuilder();
			// The order is name, filename, then the other disposition parameters, each joined by
			// "; ".
			if(partName.Length > 0){
				text.Append("name=\"" + partName + "\"");
			}
			if(partFileName.Length > 0){
				if(text.Length > 0) text.Append("; ");
				text.Append("filename=\"" + partFileName + "\"");
			}
			if(dispositionParams.Length > 0){
				if(text.Length > 0) text.Append("; ");
				text.Append(dispositionParams);
			}
			return text.GetText();
		}

		protected internal virtual void BuildHeaders(){
			// The order is Content-Id, Content-Disposition, Content-Type,
			// Content-Transfer-Encoding, then otherHeaders; fields with empty values produce no
			// header.
			headers.Clear();
			string id = GetContentId();
			if(id.Length > 0){
				headers.Add(new FtpCommand("Content-Id",id));
			}
			string dispositionValue = GetDisposition();
			if(dispositionValue.Length > 0){
				string parameters = GetDispositionParams();
				if(parameters.Length > 0) dispositionValue += "; " + parameters;
				headers.Add(new FtpCommand("Content-Disposition",dispositionValue));
			}
			string typeValue = GetContentType();
			if(typeValue.Length > 0){
				string parameters = GetContentTypeParams();
				if(parameters.Length > 0) typeValue += "; " + parameters;
				headers.Add(new FtpCommand("Content-Type",typeValue));
			}
			string encodingValue = GetTransferEncoding();
			if(encodingValue.Length > 0){
				headers.Add(new FtpCommand("Content-Transfer-Encoding",encodingValue));
			}
			for(int i = 0; i < otherHeaders.GetCount(); i++){
				FtpCommand header = (FtpCommand)otherHeaders.GetItem(i);
				headers.Add(header);
			}
		}

		public StreamAdapter GetContentStream(){
			return contentStream;
		}

		public StreamAdapter GetOutputStream(){
			return outputStream;
		}

		public override object Clone(){
			// A shallow copy: the clone shares the header lists, content array and streams with
			// this part.
			return this.MemberwiseClone();
		}

		public override string ToDisplayString(){
			// Returns the charset. When none is set and header encoding is required, a charset is
			// detected from the content, which may load the content first.
			if(CodecUtilities.IsNullOrEmpty(charset) && GetHeadersRequireEncoding()){
				byte[] data = GetContentBytes();
				if(data != null && data.Length != 0){
					return CodecUtilities.DetectCharset(data);
				}
			}
			return charset;
		}
		public void SetCharset(string value){
			charset = value;
		}
		public static string[] LookupContentType(string value){
			if(CodecUtilities.IsNullOrEmpty(value)) return null;
			// With no dot, dot is -1 and the whole value is used as the extension. The result is
			// the type and encoding pair, or null when the extension is not listed.
			int dot = value.LastIndexOf(".", StringComparison.Ordinal);
			string extension = CodecUtilities.SubstringFrom(value,dot+1);
			return (string[])SystemUtil.GetDictionaryValue(contentTypesByExtension,extension);
		}
	}
}
