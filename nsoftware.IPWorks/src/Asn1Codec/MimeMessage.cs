/*
 * Parses a MIME message from a file, a byte array or a seekable stream into a root part plus a
 * list of child parts, and writes that structure back out as multipart text. Loads and saves go
 * through RunAction and PerformAction, which mark the object busy, record the action as
 * lastAction, and route to ParseMessage or WriteMessage. Parsing records only the byte offsets of
 * each part. LoadPartData later reopens the source that lastAction and sourceData identify, and
 * decodes one part's body through the shared codec. ProgressStream wraps reads so that OnProgress
 * reports percentages, and OnHeaderParsed fires for each parsed header.
 */
using Support;
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;

namespace Asn1Codec
{
    ///
    ///  MIME utilities class.
    ///  The MimeMessage class obtains processed MIME parts from a message.
    ///  The message passed to MimeMessage can be plain text,
    ///  so MimeMessage may be used to parse MIME parts from a text file,
    ///  a byte array, or a stream. Process basic MIME
    ///  functions, encode, decode, create and extract MIME format
    ///  messages.
    ///
    internal class MimeMessage : ScriptedSession
    {
        #region Constants
        /// <summary>
        /// Action codes passed to RunAction; codes 1 (load from file), 2 (load from memory) and 7
        /// (save to stream) appear as bare numbers in the methods below. The error codes are passed
        /// to the MailException thrown for each failure.
        /// </summary>
        public const int
            ActionSaveToFile = 3,
            ActionSaveToMemory = 4,
            ActionReset = 5,
            ActionLoadFromStream = 6,
            ErrorInvalidPartIndex = 280,
            ErrorUnknownMimeVersion = 281,
            ErrorMissingBoundary = 282,
            ErrorParseFailure = 283,
            ErrorBusy = 284,
            ErrorUnsupportedEncoding = 286,
            ErrorInvalidState = 287,
            ErrorUnsupportedAction = 289,
            ErrorStreamNotSeekable = 290;

        protected internal const int
            MediaKindNone = 0,
            MediaKindText = 1,
            MediaKindMultipart = 2,
            MediaKindMessage = 3,
            MediaKindImage = 4,
            MediaKindAudio = 5,
            MediaKindVideo = 6,
            MediaKindApplication = 7;

        /// <summary>
        /// Transfer-encoding indexes as returned by MimePart.GetTransferEncodingIndex. LoadPartData
        /// decodes indexes 1, 2 and 5, and WritePartContent encodes 1 and 2; other indexes are
        /// copied unchanged.
        /// </summary>
        public const int
            EncodingNone = 0,
            EncodingQuotedPrintable = 1,
            EncodingBase64 = 2,
            EncodingSevenBit = 3,
            EncodingEightBit = 4,
            EncodingUuencode = 5;

        private const int MaxLineLength = 76,
            SourceFile = 1,
            SourceMemory = 2,
            TargetFile = 1,
            TargetMemory = 2;

        #endregion
        #region private instance vars

        /// <summary>
        /// Single encoder/decoder shared by LoadPartData and WritePartContent. Each of them sets
        /// Input and Output, runs one transform and nulls both in a finally block, so the next call
        /// starts from an empty codec.
        /// </summary>
        private ByteStream codec = new ByteStream(null, new object());
        /// <summary>
        /// Non-zero only while PerformAction runs; IsIdle and the busy check read it.
        /// </summary>
        private int currentAction;
        /// <summary>
        /// The most recent action, recorded even when it failed. LoadPartData and GetRootData use
        /// it to tell whether the parsed offsets refer to a file, a byte array or the input stream.
        /// </summary>
        private int lastAction;
        private string boundaryPrefix = "boundary";
        /// <summary>
        /// Upper bound on the child parts ParseMessage collects; -1 means no limit.
        /// </summary>
        private int maxParts = 100;
        private bool dontQuoteBoundary;
        private bool includeHeaders;
        private bool allowBlankLineBeforeHeaders;
        /// <summary>
        /// Header block handed to the next ParseHeaders call. ParseMessage reads it from the stream
        /// only when it is empty, so a root marker set before loading takes the place of the
        /// message's own header block.
        /// </summary>
        private byte[] headerBytes = EmptyBytes.NoBytes;
        /// <summary>
        /// Copy of rootPart.content taken when a load starts: the file-name bytes for a file load,
        /// or the message bytes for a memory load. LoadPartData reopens the source from it.
        /// </summary>
        private byte[] sourceData = EmptyBytes.NoBytes;
        /// <summary>
        /// When true, WriteMessage writes a CRLF before the first boundary line.
        /// </summary>
        private bool emitLeadingNewline = true;
        private string tempFilePath = "";
        private Support.ObjectList parts = new Support.ObjectList();
        /// <summary>
        /// Semicolon-separated "from:to" pairs that ParseHeaders uses to replace a part's charset.
        /// </summary>
        private string alternateCharsetNames = "";
        #endregion
        #region Object methods

        /// <summary>
        /// Progress and header events are forwarded only if eventSink implements IProgressEvents;
        /// otherwise events stays null and OnProgress and OnHeaderParsed do nothing.
        /// </summary>
        public MimeMessage(object eventSink, object owner) : base(owner)
        {
            if (eventSink is IProgressEvents)
            {
                events = (IProgressEvents)eventSink;
            }
            Initialize();
        }
        /// <summary>
        /// Restores every setting to its default and creates a new codec, part list and root part,
        /// so headers, content and boundary set earlier are discarded.
        /// </summary>
        private void Initialize()
        {
            codec = new ByteStream(null, new object());
            currentAction = 0;
            lastAction = 0;
            boundaryPrefix = "boundary";
            maxParts = 100;
            dontQuoteBoundary = false;
            includeHeaders = false;
            allowBlankLineBeforeHeaders = false;
            headerBytes = EmptyBytes.NoBytes;
            sourceData = EmptyBytes.NoBytes;
            totalLength = 0L;
            progressPosition = 0;
            dontFoldHeaders = false;
            ignoreInvalidQPEncoding = false;
            emitLeadingNewline = true;
            tempFilePath = "";
            parts = new Support.ObjectList();
            inputStream = null;
            outputStream = null;
            requireVersionHeader = false;
            autoJapaneseCharset = false;
            allowMissingBoundary = false;
            sanitizeFilename = false;
            // The root part stays outside parts until a load of a message without a boundary adds
            // it.
            rootPart = CreateRootPart();
        }
        public void Reset()
        {
            Initialize();
        }

        private bool dontFoldHeaders;
        public void SetDontFoldHeaders(bool value)
        {
            dontFoldHeaders = value;
        }
        public bool IsDontFoldHeaders()
        {
            return dontFoldHeaders;
        }
        private bool autoJapaneseCharset;
        public bool IsAutoJapaneseCharset()
        {
            return autoJapaneseCharset;
        }
        public void SetAutoJapaneseCharset(bool value)
        {
            autoJapaneseCharset = value;
        }
        private bool allowMissingBoundary;
        public bool IsAllowMissingBoundary()
        {
            return allowMissingBoundary;
        }
        public void SetAllowMissingBoundary(bool value)
        {
            allowMissingBoundary = value;
        }
        private bool sanitizeFilename;
        public bool IsSanitizeFilename()
        {
            return sanitizeFilename;
        }
        public void SetSanitizeFilename(bool value)
        {
            sanitizeFilename = value;
        }
        #endregion
        #region AttributeMethods

        /// <summary>
        /// Handles named options. A query returns the current value as text, while a set stores the
        /// value and falls through to the final empty return. BodyOffset, PartsOffset and
        /// PartsLength match only queries; any unmatched name, including a set of those three, goes
        /// to the base class.
        /// </summary>
        protected internal override string ApplyOption(PropertyRequest request)
        {
            if (request.Matches("TempFilePath"))
            {
                if (request.IsQuery()) return GetTempFilePath();
                else SetTempFilePath(request.GetValue());
            }
            else if (request.Matches("MaxParts"))
            {
                if (request.IsQuery()) return GetMaxParts() + "";
                else SetMaxParts(request.GetInt());
            }
            else if (request.Matches("IncludeHeaders"))
            {
                if (request.IsQuery()) return includeHeaders + "";
                else includeHeaders = request.GetBool();
            }
            else if (request.Matches("RequireVersionHeader"))
            {
                if (request.IsQuery()) return requireVersionHeader + "";
                else requireVersionHeader = request.GetBool();
            }
            else if (request.Matches("DontFoldHeaders"))
            {
                if (request.IsQuery()) return IsDontFoldHeaders() + "";
                else SetDontFoldHeaders(request.GetBool());
            }
            else if (request.Matches("FoldHeaders"))
            {
                if (request.IsQuery()) return !IsDontFoldHeaders() + "";
                else SetDontFoldHeaders(!request.GetBool());
            }
            else if (request.Matches("DontQuoteBoundary"))
            {
                if (request.IsQuery()) return IsDontQuoteBoundary() + "";
                else SetDontQuoteBoundary(request.GetBool());
            }
            else if (request.Matches("AllowBlankLineBeforeHeaders"))
            {
                if (request.IsQuery()) return IsAllowBlankLineBeforeHeaders() + "";
                else SetAllowBlankLineBeforeHeaders(request.GetBool());
            }
            else if (request.Matches("IgnoreInvalidQPEncoding"))
            {
                if (request.IsQuery()) return ignoreInvalidQPEncoding + "";
                else ignoreInvalidQPEncoding = request.GetBool();
            }
            else if (request.Matches("AutoJapaneseCharset"))
            {
                if (request.IsQuery()) return IsAutoJapaneseCharset() + "";
                else SetAutoJapaneseCharset(request.GetBool());
            }
            else if (request.Matches("AllowMissingBoundary"))
            {
                if (request.IsQuery()) return IsAllowMissingBoundary() + "";
                else SetAllowMissingBoundary(request.GetBool());
            }
            else if (request.Matches("SanitizeFilename"))
            {
                if (request.IsQuery()) return IsSanitizeFilename() + "";
                else SetSanitizeFilename(request.GetBool());
            }
            else if (request.Matches("AlternateCharsetNames"))
            {
                if (request.IsQuery()) return alternateCharsetNames;
                else alternateCharsetNames = request.GetValue();
            }
            else if (request.Matches("BodyOffset") && request.IsQuery())
            {
                // The root body starts just past the root header block and its blank line.
                if (rootPart == null) return "";
                else return rootPart.bodyStart + "";
            }
            else if (request.Matches("PartsOffset") && request.IsQuery())
            {
                // expectedSize is the offset where the part's headers begin, as set by
                // ParseMessage.
                MimePart part = GetPart(request.GetIndex());
                if (part == null) return "";
                else return part.expectedSize + "";
            }
            else if (request.Matches("PartsLength") && request.IsQuery())
            {
                // cachedSize spans from the start of the part's headers to the end of its body,
                // not counting the CRLF and delimiter that follow.
                MimePart part = GetPart(request.GetIndex());
                if (part == null) return "";
                else return part.cachedSize + "";
            }
            else return base.ApplyOption(request);
            return "";
        }
        #endregion
        #region PublicMethods

        public void SetMaxParts(int value)
        {
            maxParts = value;
            // Lowering the limit below the current count removes one stored part through Resize; -1
            // removes nothing.
            if (parts.GetCount() > value && value != -1) parts.SetSize(value);
        }
        public int GetMaxParts()
        {
            return maxParts;
        }
        /// <summary>
        /// Replaces the root part with a fresh one, so root headers, boundary and content are lost
        /// as well; PerformAction saves what it needs before calling this.
        /// </summary>
        public void ClearParts()
        {
            parts.Clear();
            rootPart = CreateRootPart();
        }
        public void LoadFromFile()
        {
            RunAction(1);
        }
        public void LoadFromMemory()
        {
            RunAction(2);
        }
        /// <summary>
        /// ParseMessage and LoadPartData move the stream back after reading, so it must be
        /// seekable; an IOException raised while checking is reported as the same error.
        /// </summary>
        public void LoadFromStream(Support.StreamAdapter stream)
        {
            try
            {
                if (!stream.IsSeekable()) throw new MailException(ErrorStreamNotSeekable, "InputStream must have seeking enabled.");
            }
            catch (System.IO.IOException ex)
            {
                throw new MailException(ex, ErrorStreamNotSeekable,
        "InputStream must have seeking enabled.");
            }
            inputStream = stream;
            RunAction(6);
        }
        public void SaveToFile()
        {
            RunAction(3);
        }
        public void SaveToMemory()
        {
            RunAction(4);
        }
        /// <summary>
        /// The stream is written by PerformAction and closed in its finally block once writing
        /// ends.
        /// </summary>
        public void SaveToStream(Support.StreamAdapter stream)
        {
            outputStream = stream;
            RunAction(7);
        }
        public void ClearMessage()
        {
            RunAction(5);
        }

        /// <summary>
        /// A null path is stored as an empty string.
        /// </summary>
        public void SetTempFilePath(string value)
        {
            tempFilePath = CodecUtilities.NullToEmptyString(value);
        }
        public string GetTempFilePath()
        {
            return tempFilePath;
        }

        public int GetCurrentAction()
        {
            return currentAction;
        }
        public string GetBoundary()
        {
            return rootPart.GetBoundary();
        }
        public void SetBoundary(string value)
        {
            rootPart.SetBoundary(value);
        }
        public string GetContentType()
        {
            return rootPart.GetContentType();
        }
        public void SetContentType(string value)
        {
            if (value.Equals(rootPart.GetContentType()))
            {
                return;
            }
            rootPart.SetContentType(value);
        }
        public string GetContentId()
        {
            return rootPart.GetContentTypeParams();
        }
        public void SetContentId(string value)
        {
            if (value.Equals(rootPart.GetContentTypeParams()))
            {
                return;
            }
            rootPart.SetContentTypeParams(value);
        }
        /// <summary>
        /// After a file or memory load, the root body is decoded from the source into
        /// rootPart.content and returned, and a decode failure yields an empty array instead of an
        /// exception. After any other action, the stored content is returned as it is.
        /// </summary>
        public byte[] GetRootData()
        {
            if ((lastAction != 2) && (lastAction != 1))
            {
                return rootPart.content;
            }
            try
            {
                LoadPartData(rootPart, false);
                return rootPart.content;
            }
            catch (MailException)
            {
                return EmptyBytes.NoBytes;
            }
        }
        public void SetRootDataRange(byte[] data, int offset, int length)
        {
            SetRootData(CodecUtilities.SliceBytes(data, offset, length));
        }
        public void SetRootData(byte[] data)
        {
            // Null is stored as an empty array, so readers of content do not meet null.
            rootPart.content = data != null ? data : EmptyBytes.NoBytes;
        }
        public void SetPartDataRange(int index, byte[] data, int offset, int length)
        {
            WritePartData(index, CodecUtilities.SliceBytes(data, offset, length));
        }
        public void SetPartData(int index, byte[] data)
        {
            WritePartData(index, CodecUtilities.SliceBytes(data, 0, data.Length));
        }
        public Support.ObjectList GetRootHeaders()
        {
            return rootPart.GetHeaders();
        }
        public void SetRootHeaders(Support.ObjectList headers)
        {
            rootPart.SetHeaders(headers);
        }
        public string GetRootMarker()
        {
            return rootPart.GetHeadersText();
        }
        public void SetRootMarker(string value)
        {
            rootPart.SetHeadersFromText(value);
        }
        public bool IsDontQuoteBoundary()
        {
            return dontQuoteBoundary;
        }
        public void SetDontQuoteBoundary(bool value)
        {
            dontQuoteBoundary = value;
        }

        public bool IsAllowBlankLineBeforeHeaders()
        {
            return allowBlankLineBeforeHeaders;
        }
        public void SetAllowBlankLineBeforeHeaders(bool value)
        {
            allowBlankLineBeforeHeaders = value;
        }
        #endregion
        #region PublicCollectionMethods

        public Support.ObjectList GetParts()
        {
            return parts;
        }
        /// <summary>
        /// Throws error 202 for any index outside 0 to count-1; the part accessors below all rely
        /// on this check.
        /// </summary>
        public MimePart GetPart(int index)
        {
            if (index < 0 || index >= parts.GetCount())
            {
                throw new MailException(202, "MIMEPart index was outside the bounds of the array.");
            }
            return (MimePart)parts.GetItem(index);
        }
        public string GetPartName(int index)
        {
            return GetPart(index).GetContentId();
        }
        public void SetPartName(int index, string value)
        {
            GetPart(index).SetContentId(value);
        }
        public string GetPartContentType(int index)
        {
            return GetPart(index).GetContentType();
        }
        public void SetPartContentType(int index, string value)
        {
            GetPart(index).SetContentType(value);
        }
        public string GetPartContentId(int index)
        {
            return GetPart(index).GetContentTypeParams();
        }
        public void SetPartContentId(int index, string value)
        {
            GetPart(index).SetContentTypeParams(value);
        }
        public string GetPartContentLocation(int index)
        {
            return GetPart(index).GetDisposition();
        }
        public void SetPartContentLocation(int index, string value)
        {
            GetPart(index).SetDisposition(value);
        }
        public string GetPartContentDescription(int index)
        {
            return GetPart(index).GetDispositionParams();
        }
        public void SetPartContentDescription(int index, string value)
        {
            GetPart(index).SetDispositionParams(value);
        }
        public int GetPartEncoding(int index)
        {
            return GetPart(index).GetTransferEncodingIndex();
        }
        public void SetPartEncoding(int index, int value)
        {
            GetPart(index).SetTransferEncodingIndex(value);
        }
        /// <summary>
        /// Decodes one part's body, located by the bodyStart and bodyLength from the last parse,
        /// out of the source that the parse used, which lastAction selects. The result goes into
        /// part.content or, when toFile is true, into the file named by the TempFilePath option;
        /// that file's absolute path then becomes the part's source text.
        /// </summary>
        public void LoadPartData(MimePart part, bool toFile)
        {
            Support.StreamAdapter source = null;
            // Position marker taken before reading so that the finally block can move a caller's
            // input stream back.
            int startPosition = 0;
            try
            {
                bool closeSource = true;
                Support.FilePath tempFile;
                switch (lastAction)
                {
                    case 1:
                        try
                        {
                            string fileName;
                            // For a file load, sourceData holds the file name, decoded with the
                            // configured charset when one is set and as UTF-8 otherwise.
                            if (TextEncoder.CharsetName().Length > 0)
                            {
                                fileName = CodecUtilities.DecodeBytesCharsetChecked(sourceData, TextEncoder.CharsetName());
                            }
                            else
                            {
                                fileName = CodecUtilities.DecodeUtf8Bytes(sourceData);
                            }
                            source = Support.StreamAdapter.FromStream(new Support.BufferedReadStream(Support.StreamAdapter.ToStream(new Support.FileReadStream(fileName))));
                        }
                        catch (System.IO.IOException)
                        {
                            throw new MailException(ErrorOpeningFile,
                    "Could not open file \"" + CodecUtilities.DecodeUtf8Bytes(rootPart.content) + "\".");
                        }
                        break;
                    case 2:
                        source = new Support.ByteArrayStream(sourceData);
                        break;
                    // The caller owns the input stream, so it is not closed here; only its
                    // position is restored afterwards.
                    case ActionLoadFromStream:
                        source = inputStream;
                        try
                        {
                            startPosition = inputStream.AvailableBytes();
                        }
                        catch (System.IO.IOException) { }
                        closeSource = false;
                        break;
                    default:
                        break;
                }
                // LimitedStream exposes just bodyLength bytes starting at bodyStart, so the
                // decoders see this part's body and nothing else.
                codec.Input = new LimitedStream(source, part.bodyStart, part.bodyLength, closeSource);
                tempFile = null;
                if (toFile)
                {
                    try
                    {
                        tempFile = Support.FilePath.Of(tempFilePath);
                        codec.Output = Support.StreamAdapter.FromStream(new Support.BufferedReaderAdapter(Support.StreamAdapter.ToStream(new Support.FileSource(tempFile))));
                    }
                    catch (System.IO.IOException)
                    {
                        throw new MailException(WriteError, "Could not create temporary file.");
                    }
                }
                else
                {
                    // In-memory decoding collects output in a MemoryBuffer, which is read back
                    // with ToArray below.
                    codec.Output = new Support.MemoryBuffer();
                }
                try
                {
                    // Index 1 is quoted-printable, optionally tolerating invalid sequences; 2 is
                    // base64; 5 is uuencode. Any other index, such as 7bit or 8bit, is copied
                    // unchanged in 64 KB blocks.
                    switch (part.GetTransferEncodingIndex())
                    {
                        case 1:
                            codec.StreamQPDecode(ignoreInvalidQPEncoding);
                            break;
                        case 2:
                            codec.StreamBase64Decode();
                            break;
                        case 5:
                            codec.UseUUEncode();
                            codec.StreamDecode();
                            break;
                        default:
                            {
                                int count;
                                byte[] buffer = new byte[65536];
                                while ((count = (int)codec.Input.Read(buffer)) > 0)
                                {
                                    codec.Output.WriteRange(buffer, 0, count);
                                }
                                break;
                            }
                    }
                }
                catch (System.IO.IOException)
                {
                    throw new MailException(ErrorWrite, "Could not write to file.");
                }
                if (toFile)
                {
                    part.SetSourceText(tempFile.GetAbsolutePath());
                }
                else
                {
                    part.content =
                    ((Support.MemoryBuffer)codec.Output).ToArray();
                }
            }
            finally
            {
                // close open streams:
                if (codec.Input != null && ActionLoadFromStream != lastAction)
                {
                    try
                    {
                        codec.Input.Close();
                    }
                    catch (System.IO.IOException) { }
                }
                if (codec.Output != null)
                {
                    try
                    {
                        codec.Output.Close();
                    }
                    catch (System.IO.IOException) { }
                }
                // Seeking by the change in AvailableBytes since startPosition undoes the read, so
                // a later load of another part starts from the same stream position.
                if (ActionLoadFromStream == lastAction && inputStream != null)
                {
                    try
                    {
                        inputStream.Seek(inputStream.AvailableBytes() - startPosition);
                    }
                    catch (System.IO.IOException) { }
                }
                // Leaves the shared codec empty for its next user.
                codec.Input = null;
                codec.Output = null;
            }
        }
        public string GetPartFileName(int index)
        {
            return GetPart(index).GetSourceText();
        }
        public void SetPartFileName(int index, string value)
        {
            GetPart(index).SetSourceText(value);
        }
        /// <summary>
        /// Cuts the part's still-encoded body out of rootPart.content using the parsed offsets;
        /// after a memory load, that content is the whole message.
        /// </summary>
        public byte[] GetPartBytes(int index)
        {
            MimePart part = GetPart(index);
            return CodecUtilities.SliceBytes(rootPart.content, (int)part.bodyStart, (int)part.bodyLength);
        }
        public byte[] ReadPartData(int index)
        {
            return GetPart(index).GetContentBytes();
        }
        public void WritePartData(int index, byte[] data)
        {
            GetPart(index).SetContentBytes(data);
        }
        public string GetPartCharset(int index)
        {
            return GetPart(index).GetFileName();
        }
        public void SetPartCharset(int index, string value)
        {
            GetPart(index).SetFileName(value);
        }
        public string GetPartTransferEncoding(int index)
        {
            return GetPart(index).GetName();
        }
        public void SetPartTransferEncoding(int index, string value)
        {
            GetPart(index).SetName(value);
        }
        public string GetPartMarker(int index)
        {
            return GetPart(index).GetHeadersText();
        }
        public void SetPartMarker(int index, string value)
        {
            GetPart(index).SetHeadersFromText(value);
        }
        public int GetPartLength(int index)
        {
            return GetPart(index).GetContentLength();
        }
        public int GetPartCount()
        {
            return parts.GetCount();
        }
        /// <summary>
        /// Raises ErrorInvalidPartIndex for an index outside the current list.
        /// </summary>
        public void RemovePart(int index)
        {
            if (index < 0 || index >= parts.GetCount())
            {
                throw new MailException(ErrorInvalidPartIndex, "Invalid PartIdx index.");
            }
            parts.SetSize(index);
        }
        #endregion
        #region Private

        /// <summary>
        /// Reads the message once, front to back: first the root header block, then either the
        /// whole remainder as a single part (no boundary) or the preamble followed by one child
        /// part per delimiter. Only offsets are recorded. length is the total byte count used for
        /// progress and, when there is no boundary, for the body size. The stream is moved back at
        /// the end.
        /// </summary>
        internal void ParseMessage(Support.StreamAdapter stream, long length)
        {
            // The reader stops at each occurrence of its current boundary. It starts with
            // CRLFCRLF, so the first read yields the header block up to the blank line.
            BoundaryReader reader = new BoundaryReader(new ProgressStream(stream, length, 0, 100, this, SyncRoot), EmptyBytes.CrLfCrLf);
            // The header bytes come from the stream only when no root marker was supplied; the
            // appended CRLF closes the last header line for the parser.
            if (headerBytes.Length == 0)
            {
                ByteBuffer buffer = new ByteBuffer();
                buffer.Append(reader.ReadAllBytes());
                buffer.Append(EmptyBytes.CrLfBytes);
                headerBytes = buffer.ToArray();
            }
            ParseHeaders(rootPart);
            // Only the first MIME-Version header is checked. Parenthesised comments are removed
            // before comparing, so "1.0 (generated)" passes as "1.0", while "1.1" or a missing
            // header throws.
            if (requireVersionHeader)
            {
                Support.ObjectList headers = rootPart.GetHeaders();
                string version = "";
                for (int i = 0; i < headers.GetCount(); i++)
                {
                    FtpCommand header = (FtpCommand)headers.GetItem(i);
                    if (header.MatchesCommand("MIME-Version"))
                    {
                        version = header.GetArgument();
                        version = PatternMatcher.ReplacePattern(version, "(\\([^\\)]*\\))", "").Trim();
                        break;
                    }
                }
                if (!(version.Equals("1.0")))
                {
                    throw new MailException(ErrorUnknownMimeVersion, "Unknown MIME Version.");
                }
            }
            // bodyStart and expectedSize both begin right after the root header block's blank
            // line.
            rootPart.bodyStart = reader.GetPosition();
            rootPart.expectedSize = reader.GetPosition();
            // Without a boundary, the root is the only part. For example, length 500 with a
            // 120-byte header block gives bodyStart 120 and bodyLength 380, and the root itself is
            // added to parts.
            if (GetBoundary().Length == 0)
            {
                rootPart.bodyLength = length - rootPart.bodyStart;
                rootPart.cachedSize = length - rootPart.expectedSize;
                parts.Add(rootPart);
            }
            else
            {
                // With a boundary, the text before the first "--boundary" is the preamble. For
                // boundary "abc", bodyStart 100 and a reader position of 150 just past the
                // delimiter, the root bodyLength is 150 - 100 - 5 = 45.
                reader.SetRequireBoundaryEnd(true);
                reader.SetBoundary(CodecUtilities.EncodeUtf8Bytes("--" + GetBoundary()));
                reader.ReadAllText(TextEncoder);
                rootPart.bodyLength = reader.GetPosition() -
                            rootPart.bodyStart - (GetBoundary().Length + 2);
                string boundary = "--" + GetBoundary();
                // boundaryLength also counts the CRLF before the delimiter, so for "abc" it is 7,
                // and a part's body excludes that line break.
                int boundaryLength = boundary.Length + 2;
                // Parsing stops once maxParts child parts are stored, leaving the rest of the
                // message unread.
                while (maxParts == -1 ||
                       parts.GetCount() < maxParts)
                {
                    reader.SetRequireBoundaryEnd(false);
                    reader.SetBoundary(EmptyBytes.CrLfCrLf);
                    long partStart = reader.GetPosition();
                    // Reads from just after a delimiter up to the next blank line. The block
                    // starts with the CRLF that ends the delimiter line, or with "--" for the
                    // closing delimiter.
                    byte[] line = reader.ReadAllBytes();
                    // With AllowBlankLineBeforeHeaders, an empty read means a blank line came
                    // before the headers. The next block is read and, when it lacks one, given a
                    // leading CRLF, so the trimming below treats it like the usual case.
                    if (line.Length == 0 && IsAllowBlankLineBeforeHeaders())
                    {
                        // if no empty line
                        line = reader.ReadAllBytes();
                        if (line.Length != 0 &&
                            !ByteBuffer.StartsWith(line,
                             CodecUtilities.EncodeUtf8Bytes("--")) &&
                            !ByteBuffer.StartsWith(line, EmptyBytes.CrLfBytes))
                        {
                            ByteBuffer prefixed = new ByteBuffer(EmptyBytes.CrLfBytes);
                            prefixed.Append(line);
                            line = prefixed.ToArray();
                        }
                    }
                    // A block starting with "--" is the tail of the closing "--boundary--", which
                    // ends the loop.
                    if (ByteBuffer.StartsWith(line, CodecUtilities.EncodeUtf8Bytes("--")))
                    {
                        break;
                    }
                    MimePart part = CreateChildPart();
                    // Dropping the leading CRLF, and moving partStart past it, makes the header
                    // offset point at the first header; the trailing CRLF closes the last header
                    // line. A block without the leading CRLF leaves headerBytes empty, and the
                    // part gets no headers.
                    if (ByteBuffer.StartsWith(line, EmptyBytes.CrLfBytes))
                    {
                        ByteBuffer trimmed = new ByteBuffer();
                        trimmed.Append(line, 2, line.Length - 2);
                        trimmed.Append(EmptyBytes.CrLfBytes);
                        partStart += 2;
                        headerBytes = trimmed.ToArray();
                    }
                    else
                    {
                        headerBytes = EmptyBytes.NoBytes;
                    }
                    ParseHeaders(part);
                    part.expectedSize = partStart;
                    part.bodyStart =
                    reader.GetPosition();
                    // The body runs up to the next delimiter line.
                    reader.SetRequireBoundaryEnd(true);
                    reader.SetBoundary(
                        CodecUtilities.EncodeLatin1Bytes(boundary));
                    // If the input ends before another delimiter, AllowMissingBoundary keeps the
                    // remainder as the last part instead of throwing ErrorMissingBoundary.
                    if (!reader.ReadToBoundary())
                    {
                        if (IsAllowMissingBoundary())
                        {
                            part.bodyLength = reader.GetPosition() -
                            part.bodyStart;
                            part.cachedSize = reader.GetPosition() -
                            part.expectedSize;
                            AddPart(part);
                            break;
                        }
                        else
                        {
                            throw new MailException(ErrorMissingBoundary,
                            "No MIME-boundary found.");
                        }
                    }
                    // Example: boundary "abc", bodyStart 200 and position 260 after the delimiter
                    // give bodyLength 260 - 200 - 7 = 53.
                    part.bodyLength = reader.GetPosition() -
                    part.bodyStart - boundaryLength;
                    part.cachedSize = reader.GetPosition() -
                    part.expectedSize - boundaryLength;
                    AddPart(part);
                }
            }
            try
            {
                // Seeking back by everything the reader consumed returns the stream to where
                // parsing began; a failure is wrapped in a MailException.
                stream.Seek(-reader.GetTotalRead());
            }
            catch (System.IO.IOException ex)
            {
                throw new MailException(ex);
            }
        }
        ///  This method returns the part details
        ///  for this MIME envelope.
        protected internal virtual MimePart CreateRootPart()
        {
            return new MimePart(false, this);
        }

        ///  This method returns the part details
        ///  for each MIME part.
        protected internal virtual MimePart CreateChildPart()
        {
            return new MimePart(false, this);
        }

        internal void SetBoundaryPrefix(string value)
        {
            boundaryPrefix = value;
        }
        /// <summary>
        /// Renders a part's header list as folded "Name: value" lines, each ending with CRLF. For
        /// the root it first fills in defaults: a generated boundary when none is set,
        /// "multipart/mixed" when the content type is empty, and a leading MIME-Version 1.0 header
        /// when none exists.
        /// </summary>
        private string BuildHeaders(MimePart part)
        {
            if (part == rootPart &&
            GetBoundary().Length == 0)
            {
                // The boundary is boundaryPrefix followed by text derived from a random 32-bit
                // value. It is stored on the root and generated only while empty, so later saves
                // reuse it.
                SetBoundary(
                                    boundaryPrefix + CodecUtilities.DecodeLatin1Bytes(
                                    CodecUtilities.TransformBytesNoFlag(1, CodecUtilities.ToBytes32(random.Next()))));
            }
            if (part == rootPart && part.GetContentType().Equals(""))
            {
                part.SetContentType("multipart/mixed");
            }
            Support.TextBuilder builder = new Support.TextBuilder();
            Support.ObjectList
            headers = part.GetHeaders();
            if (part == rootPart)
            {
                Support.ObjectList rootHeaders = part.GetHeaders();
                if (!HeaderParser.ContainsHeader(rootHeaders, "MIME-Version"))
                {
                    rootHeaders.Insert(new FtpCommand("MIME-Version",
                    "1.0"), 0);
                }
            }
            for (int i = 0; i < headers.GetCount(); i++)
            {
                FtpCommand header = (FtpCommand)headers.GetItem(i);
                string name = header.GetCommand() + ": ";
                // Values wrap at 70 columns; with DontFoldHeaders the limit is int.MaxValue, which
                // in effect turns wrapping off.
                if (!dontFoldHeaders)
                {
                    builder.Append(TextEncoder.FoldHeader(name, header.GetArgument(), 70));
                }
                else
                {
                    builder.Append(TextEncoder.FoldHeader(name, header.GetArgument(), int.MaxValue));
                }
                builder.Append(CrLfText);
            }
            return builder.GetText();
        }
        /// <summary>
        /// Turns headerBytes into the part's header list. It decodes the bytes with TextEncoder,
        /// parses them, decodes each value with DecodeHeaderText and raises OnHeaderParsed for each
        /// header, then loads them into the part. Last, it applies any AlternateCharsetNames
        /// mapping to the part's charset.
        /// </summary>
        private void ParseHeaders(MimePart part)
        {
            string text = TextEncoder.GetString(headerBytes);
            Support.ObjectList headers = new Support.ObjectList();
            HeaderParser.ParseHeaderList(headers, text);
            for (int i = 0; i < headers.GetCount(); i++)
            {
                FtpCommand header = (FtpCommand)headers.GetItem(i);
                header.SetArgument(TextEncoder.DecodeHeaderText(header.GetArgument()));
            }
            // A child part is reported with index parts count, because ParseHeaders runs
            // before AddPart. The root is reported as -1.
            int partIndex = parts.GetCount();
            if (part == rootPart)
            {
                partIndex = -1;
            }
            for (int i = 0; i < headers.GetCount(); i++)
            {
                FtpCommand header = (FtpCommand)headers.GetItem(i);
                OnHeaderParsed(partIndex, header.GetCommand(), CodecUtilities.EncodeUtf8Bytes(header.GetArgument()));
            }
            part.LoadHeadersFrom(headers, true, part == rootPart);
            // Names are compared case-insensitively, and the Contains test only pre-filters.
            // Example: with "iso-8859-1:windows-1252" and a part charset "ISO-8859-1", the charset
            // becomes "windows-1252"; when several entries match, the last one wins.
            string charset = part.ToDisplayString();
            if (alternateCharsetNames.Length > 0 && charset.Length > 0 &&
            alternateCharsetNames.ToLower(CultureInfo.InvariantCulture).Contains(
                    charset.ToLower(CultureInfo.InvariantCulture) + ":"))
            {
                string[] names = CodecUtilities.SplitByCharsTrimmed(alternateCharsetNames,
                ";", true);
                // use submitted charset
                for (int k = 0; k < names.Length; k++)
                {
                    if (names[k].ToLower(CultureInfo.InvariantCulture).StartsWith(
                        charset.ToLower(CultureInfo.InvariantCulture) + ":", StringComparison.Ordinal))
                    {
                        part.SetCharset(
                                    CodecUtilities.SubstringFrom(
                                        names[k], charset.Length + 1));
                    }
                }
            }
        }
        private void WritePart(Support.StreamAdapter target, int index)
        {
            WritePartContent(target, GetPart(index));
        }
        /// <summary>
        /// Copies one part's body into target, encoding it according to its transfer-encoding
        /// index. Content comes from the part's content stream if it has one, otherwise from the
        /// file named in its source text, otherwise from its content bytes. Only the source is
        /// closed here; target belongs to the caller.
        /// </summary>
        private void WritePartContent(Support.StreamAdapter target, MimePart part)
        {
            // copy file to stream
            try
            {
                Support.StreamAdapter source;
                if (part.GetContentStream() != null)
                {
                    source = part.GetContentStream();
                }
                else
                {
                    if (!CodecUtilities.IsNullOrEmpty(part.GetSourceText()))
                    {
                        try
                        {
                            source = Support.StreamAdapter.FromStream(new Support.BufferedReadStream(Support.StreamAdapter.ToStream(new Support.FileReadStream(part.GetSourceText()))));
                        }
                        catch (System.IO.IOException)
                        {
                            throw new MailException(4, "Could not open file " +
            "\"" + part.GetSourceText() + "\" for read.");
                        }
                    }
                    else
                    {
                        source = new Support.ByteArrayStream(part.content);
                    }
                }
                long length = part.GetContentLength();
                // Each part gets a share of the progress range in proportion to its length. With
                // totalLength 1000 and a 300-byte part, share is 30, so that part reports 0 to 30
                // and the next part starts at 30.
                int share = (int)(length * 100 / totalLength);
                codec.Input = new ProgressStream(source,
                length, progressPosition, progressPosition + share, this,
                SyncRoot);
                codec.Output = target;
                progressPosition += share;
                try
                {
                    // Index 1 is encoded as quoted-printable and 2 as base64; any other index is
                    // copied in 20000-byte blocks.
                    switch (part.GetTransferEncodingIndex())
                    {
                        case 1:
                            codec.StreamQPEncode();
                            break;
                        case 2:
                            codec.StreamBase64Encode();
                            break;
                        default:
                            {
                                int count;
                                byte[] buffer = new byte[20000];
                                while ((count = (int)codec.Input.Read(buffer
                                )) > 0)
                                {
                                    codec.Output.WriteRange(
                                                        buffer, 0, count);
                                }
                                break;
                            }
                    }
                }
                catch (System.IO.IOException)
                {
                    throw new MailException(ErrorWrite,
                    "Could not write to file.");
                }
            }
            finally
            {
                // close open streams:
                if (codec.Input != null)
                {
                    try
                    {
                        codec.Input.Close();
                    }
                    catch (System.IO.IOException) { }
                }
                codec.Input = null;
                codec.Output = null;
            }
        }

        internal void SetEmitLeadingNewline(bool value)
        {
            emitLeadingNewline = value;
        }

        private static void WriteBytes(Support.StreamAdapter target, byte[] data)
        {
            WriteBytesRange(target, data, 0, data.Length);
        }
        /// <summary>
        /// Any exception from the target is rethrown as a MailException with ErrorWrite, keeping
        /// the original as its inner exception.
        /// </summary>
        private static void WriteBytesRange(Support.StreamAdapter target,
        byte[] data, int offset, int count)
        {
            try
            {
                target.WriteRange(data, offset, count);
            }
            catch (Exception ex)
            {
                throw new MailException(ex, ErrorWrite,
                "Could not write to file.");
            }
        }
        /// <summary>
        /// Writes the optional root headers. If parts exist, it then writes an optional CRLF and
        /// "--boundary", and for each part a CRLF, its headers, a blank-line CRLF, its encoded
        /// body, a CRLF and "--boundary" again. The final "--\r\n" turns the last delimiter into
        /// the closing one. With no parts, nothing follows the headers.
        /// </summary>
        private void WriteMessage(Support.StreamAdapter target)
        {
            // Headers are built even when they are not written, because BuildHeaders also creates
            // the boundary and default content type that the part layout needs.
            string headerText = BuildHeaders(rootPart);
            if (includeHeaders)
            {
                WriteBytes(target, CodecUtilities.EncodeLatin1Bytes(headerText));
            }
            if (parts.GetCount() > 0)
            {
                if (emitLeadingNewline)
                {
                    WriteBytes(target, EmptyBytes.CrLfBytes);
                }
                byte[] boundaryBytes = CodecUtilities.EncodeLatin1Bytes("--" + GetBoundary());
                WriteBytes(target, boundaryBytes);
                progressPosition = 0;
                // Starting at 1 keeps WritePartContent's share computation from dividing by zero
                // when every part is empty.
                totalLength = 1;
                for (int i = 0; i < parts.GetCount(); i++)
                {
                    totalLength += GetPartLength(i);
                }
                for (int i = 0; i < parts.GetCount(); i++)
                {
                    MimePart part = GetPart(i);
                    WriteBytes(target, EmptyBytes.CrLfBytes);
                    WriteBytes(target,
                    CodecUtilities.EncodeLatin1Bytes(BuildHeaders(part)));
                    WriteBytes(target, EmptyBytes.CrLfBytes);
                    WritePart(target, i);
                    WriteBytes(target, EmptyBytes.CrLfBytes);
                    WriteBytes(target, boundaryBytes);
                }
                WriteBytes(target,
                CodecUtilities.EncodeLatin1Bytes("--\r\n"));
            }
        }
        #endregion
        #region PublicMethods

        public bool IsIdle()
        {
            return currentAction == 0;
        }
        public void RunAction(int action)
        {
            PerformAction(action);
        }
        /// <summary>
        /// Only the busy check and the claim on currentAction are locked, so a call made during
        /// another action throws ErrorBusy instead of waiting. The finally block records lastAction
        /// and clears currentAction even when the action throws.
        /// </summary>
        private void PerformAction(int action)
        {
            lock (SyncRoot)
            {
                if (currentAction != 0)
                {
                    throw new MailException(ErrorBusy,
                    "Busy performing current action.");
                }
                currentAction = action;
            }
            Support.StreamAdapter source
            = null;
            Support.StreamAdapter target = null;
            try
            {
                switch (action)
                {
                    // Before loading, rootPart.content holds the input (file-name bytes here), and
                    // the root marker text becomes headerBytes. ClearParts then replaces the root
                    // part, so the content is put back afterwards, and the earlier headers survive
                    // only through headerBytes.
                    case 1:
                        sourceData = rootPart.content;
                        string fileName;
                        if (TextEncoder.CharsetName().Length > 0)
                        {
                            headerBytes = CodecUtilities.EncodeWithCharset(GetRootMarker(),
                            TextEncoder.CharsetName());
                            fileName = CodecUtilities.DecodeBytesCharsetChecked(sourceData, TextEncoder.CharsetName());
                        }
                        else
                        {
                            headerBytes = CodecUtilities.EncodeUtf8Bytes(GetRootMarker());
                            fileName = CodecUtilities.DecodeUtf8Bytes(sourceData);
                        }
                        source = Support.StreamAdapter.FromStream(new Support.BufferedReadStream(Support.StreamAdapter.ToStream(new Support.FileReadStream(fileName))));
                        ClearParts();
                        rootPart.content = sourceData;
                        // The file's length drives progress and the size of a body without a
                        // boundary.
                        ParseMessage(source, new
                        Support.FilePath(fileName).Length);
                        break;
                    case 2:
                        sourceData = rootPart.content;
                        if (TextEncoder.CharsetName().Length > 0)
                        {
                            headerBytes = CodecUtilities.EncodeWithCharset(GetRootMarker(),
                            TextEncoder.CharsetName());
                        }
                        else
                        {
                            headerBytes = CodecUtilities.EncodeUtf8Bytes(GetRootMarker());
                        }
                        source = new Support.ByteArrayStream(rootPart.content);
                        ClearParts();
                        rootPart.content = sourceData;
                        ParseMessage(source, sourceData.Length);
                        break;
                    case ActionLoadFromStream:
                        sourceData = rootPart.content;
                        if (TextEncoder.CharsetName().Length > 0)
                        {
                            headerBytes = CodecUtilities.EncodeWithCharset(GetRootMarker(),
                            TextEncoder.CharsetName());
                        }
                        else
                        {
                            headerBytes = CodecUtilities.EncodeUtf8Bytes(GetRootMarker());
                        }
                        source = inputStream;
                        ClearParts();
                        rootPart.content = sourceData;
                        // For a stream, the current position returned by AvailableBytes is passed as the
                        // length.
                        ParseMessage(source, source.AvailableBytes());
                        break;
                    case ActionSaveToFile:
                        // The output file name is read from rootPart.content as UTF-8.
                        target = Support.StreamAdapter.FromStream(new Support.BufferedReaderAdapter(Support.StreamAdapter.ToStream(new Support.FileSource(CodecUtilities.DecodeUtf8Bytes(rootPart.content)))));
                        WriteMessage(target);
                        break;
                    case ActionSaveToMemory:
                        target = new Support.MemoryBuffer();
                        WriteMessage(target);
                        // The saved message replaces rootPart.content, which GetRootData then
                        // returns.
                        rootPart.content =
                        ((Support.MemoryBuffer)target).ToArray();
                        break;
                    case 7:
                        target = outputStream;
                        WriteMessage(target);
                        break;
                    case ActionReset:
                        ClearParts();
                        break;
                    default:
                        break;
                }
            }
            catch (System.IO.IOException)
            {
                throw new MailException(ErrorOpeningFile, "Could not open file.");
            }
            finally
            {
                // close open streams:
                if (source != null && ActionLoadFromStream != action)
                {
                    try
                    {
                        source.Close();
                    }
                    catch (System.IO.IOException) { }
                }
                if (target != null)
                {
                    try
                    {
                        target.Close();
                    }
                    catch (System.IO.IOException) { }
                }
                source = null;
                target = null;
                // return to previous state:
                lastAction = action;
                currentAction = 0;
            }
        }
        #endregion
        #region Events

        /// <summary>
        /// partIndex is -1 for root headers; otherwise it is the index the part receives when it is
        /// added.
        /// </summary>
        public virtual void OnHeaderParsed(int partIndex, string name, byte[] value)
        {
            if (events != null) events.FireHeader(partIndex, name, value);
        }

        public virtual void OnProgress(int percent)
        {
            if (events != null) events.FireProgress(percent);
        }
        #endregion
        #region ProtectedDefaultAndPrivateMethods

        /// <summary>
        /// Virtual, so subclasses can intercept each parsed child part; a root part with no
        /// boundary is added through parts.Add directly.
        /// </summary>
        public virtual void AddPart(MimePart part)
        {
            parts.Add(part);
        }
        // instance var declaration
        private IProgressEvents events = null;
        #endregion
        private bool requireVersionHeader;
        private int progressPosition;

        private bool ignoreInvalidQPEncoding;
        private MimePart rootPart;
        private long totalLength;
        private Support.StreamAdapter inputStream;
        private Support.StreamAdapter outputStream;
        /// <summary>
        /// Shared by all instances and used only to generate boundaries.
        /// </summary>
        private static System.Random random = new System.Random();
    }
    /// <summary>
    /// Read-through wrapper that counts the bytes passing through and maps the count onto the
    /// percentage range start to end, calling the owning MimeMessage's OnProgress under the given
    /// lock.
    /// </summary>
    internal class ProgressStream : Support.StreamAdapter
    {
        #region private

        private Support.StreamAdapter inner;
        private long totalLength;
        private int startPercent;
        private int endPercent;
        private long position;
        private long lastReported;
        private long reportInterval;
        private object syncRoot;
        private MimeMessage owner;

        internal ProgressStream(Support.StreamAdapter source,
        long length, int start, int end, MimeMessage message, object lockObject)
        {
            inner = source;
            totalLength = length;
            startPercent = start;
            endPercent = end;
            owner = message;
            syncRoot = lockObject;
            // reportInterval is the number of bytes per percentage point: 5000 bytes over 0 to 100
            // gives 50. When end is not above start, a fixed 1,000,000-byte interval is used.
            reportInterval = end > start ? totalLength / (end - start) : 1000000;
        }
        private void UpdateProgress(int count)
        {
            position += count;
            // A report fires once more than reportInterval bytes have passed since the last one.
            // Example: totalLength 5000, range 0 to 100 and position 2600 report 52.
            if (position - lastReported > reportInterval)
            {
                lock (syncRoot)
                {
                    // A zero totalLength skips the report but still moves lastReported forward.
                    if (totalLength != 0)
                    {
                        owner.OnProgress(startPercent +
                                (int)(position * (endPercent - startPercent) / totalLength));
                    }
                    lastReported = position;
                }
            }
        }
        #endregion
        public override int ReadByte()
        {
            int value = inner.ReadByte();
            UpdateProgress(1);
            return value;
        }
        public override int Read(byte[] buffer)
        {
            int count = inner.Read(buffer);
            UpdateProgress(count);
            return count;
        }
        public override int Read(byte[] buffer, int offset, int length)
        {
            int count = inner.Read(buffer, offset, length);
            UpdateProgress(count);
            return count;
        }
        /// <summary>
        /// The position moves by offset without a report, matching the relative rewinds by a
        /// negative count that ParseMessage and LoadPartData perform.
        /// </summary>
        public override long Seek(long offset)
        {
            long result = inner.Seek(offset);
            position += offset;
            return result;
        }
        public override void Close()
        {
            inner.Close();
        }
    }
}
