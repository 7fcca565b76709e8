/*
 * Builds an outgoing mail message from plain text, HTML and attachments, then sends it through the
 * SmtpSession base. Setting the HTML source (SetSourceHtml, SetSourceFilePath or SetInputStream)
 * parses it at once through htmlReader. The IFileCommands members then render a plain-text copy
 * into textBuffer and a rewritten HTML copy into htmlBuffer, where local images and stylesheets
 * become cid: references recorded in the images and stylesheets lists. Send goes through DoAction
 * to BuildMessage, which nests the text and HTML as multipart/alternative inside an outer
 * multipart message holding images, attachments and stylesheets. The result is written to a
 * temporary file or appended to the base message text, and DoAction's cleanup deletes the file and
 * forces a rebuild on the next Send. OutputHtml must be set before the HTML source, because it is
 * read only while parsing.
 */
using System;
using System.IO;
using System.Text;
using System.Globalization;
using Support;

namespace Asn1Codec
{
	/// <summary>
	/// Beyond the SMTP session, the IFileCommands methods here build the two buffers from the
	/// parsed HTML pieces: CreateFolder takes text, CopyItem start tags, Upload end tags,
	/// MultiDelete entity names, and the remaining members copy comments and declarations.
	/// </summary>
	internal class MimeMessageBuilder : SmtpSession, IFileCommands
	{
		// Markers used in place of entities while the HTML is parsed.
		private const char LtMarker = (char) 1;
		private const char GtMarker = (char) 2;
		private const char AmpMarker = (char) 3;
		private const char NbspMarker = (char) 4;
		private const char QuotMarker = (char) 5;
		/// <summary>
		/// Values of currentAction; DoAction treats ActionNone as an interrupt request and
		/// ActionSending as a send.
		/// </summary>
		private const int ActionNone = 0;
		private const int ActionSending = 1;
		// process action 0 = none, 1 = sending
		private int currentAction;
		/// <summary>
		/// When true, BuildMessage copies each attachment's name into its file name before placing
		/// it in the outer message.
		/// </summary>
		private bool overrideFilename;
		// True if the source text is HTML
		private bool outputHtml;
		// True if the <PRE> tag is encountered.
		private bool inPreTag;
		// True if the <STYLE> tag is encountered.
		private bool inStyleTag;
		// True if the message was already assembled.
		private bool messageBuilt;
		// Convert img src="data:{media-type};{encoding},{data}" to CID references
		private bool convertImgDataToCid;
		// When true content between <STYLE></STYLE> tags will be removed
		private bool removeStyleContent;
		// The temporary file, if any, created while building the outer mime.
		protected internal FilePath tempFileHandle = null;
		// The plain text of the message.
		private TextBuilder textBuffer = null;
		// The HTML text of the message.
		private TextBuilder htmlBuffer = null;
		/// <summary>
		/// HTML source that ParseHtml reads only when sourceHtml is empty; SetInputStream stores it
		/// and parses immediately.
		/// </summary>
		private StreamAdapter inputStream = null;
		// Stores the images referenced in a HTML message.
		private ObjectList images = new ObjectList();
		// Stores the stylesheets referenced in a HTML message.
		private ObjectList stylesheets = new ObjectList();
		// Stores the attachments.
		private ObjectList attachments = new ObjectList();
		// Extra headers of the assembled mime message.
		private string mimeHeaders = "";
		// Used for relative path calculation.
		private string currentDirectory = "";
		/// <summary>
		/// HTML file that ParseHtml reads after sourceHtml or inputStream, so both sources can add
		/// to the same buffers.
		/// </summary>
		private string sourceFilePath = "";
		/// <summary>
		/// HTML text; when non-empty it is read instead of inputStream.
		/// </summary>
		private string sourceHtml = "";
		/// <summary>
		/// Path given to FilePath.Of when BuildMessage writes to a temporary file; null input is
		/// stored as empty.
		/// </summary>
		private string tempFilePath = "";
		// Used to tell whether or not to use a temp file.
		private bool useTempFile = true;
		/// <summary>
		/// Transfer encoding code applied to the plain-text and HTML parts; read and written as an
		/// integer through the MessageTextEncoding option.
		/// </summary>
		private int messageTextEncoding = 1;
		/// <summary>
		/// Value of the last BASE HREF attribute seen; CopyItem prefixes relative resource
		/// references with it through CombinePaths and checks it to decide whether a reference
		/// counts as absolute.
		/// </summary>
		private string baseHref = "";
		/// <summary>
		/// Parser fed by ParseHtml; CopyItem reads the current tag's attributes from it, and
		/// ApplyOption forwards the HTMLComments option to it.
		/// </summary>
		private LenientXmlReader htmlReader = null;
		/// <summary>
		/// When non-empty, replaces the multipart/related or multipart/mixed type BuildMessage
		/// would pick for the outer message.
		/// </summary>
		private string outerMimeContentType = "";
		/// <summary>
		/// Target of the event-forwarding overrides; stays null when the event object does not
		/// implement IFileTransferEvents, and the events are then dropped.
		/// </summary>
		private IFileTransferEvents events;
		// Assigns Object's properties to their default values.
		public MimeMessageBuilder(Object e, Object o) : base(e, o)
		{
			// Only an IFileTransferEvents target is kept; any other object still goes to the base
			// constructor.
			if
			(e is IFileTransferEvents)
			{
				events = (IFileTransferEvents) e;
			}
			// Runs after the base constructor, so the buffers and the reader exist before any
			// setter can call ParseHtml.
			InitializeDefaults();
		} // MimeMessageBuilder
		/* ---------- Component Methods ---------- */

		// Assigns Object's properties to their default values.
		private void InitializeDefaults()
		{
			currentAction = 0;
			useTempFile = true;
			overrideFilename = false;
			outputHtml = false;
			inPreTag = false;
			inStyleTag = false;
			messageBuilt = false;
			baseHref = "";
			// New list objects are assigned rather than cleared, so lists handed out earlier by
			// GetAttachments or GetInlineImages stop being the ones this instance uses.
			images  = new ObjectList();
			stylesheets  = new ObjectList();
			attachments  = new ObjectList();
			tempFileHandle = null;
			textBuffer  = null;
			htmlBuffer  = null;
			mimeHeaders = "";
			currentDirectory = "";
			sourceFilePath = "";
			sourceHtml = "";
			tempFilePath = "";
			messageTextEncoding = 1;
			removeStyleContent = false;
			outerMimeContentType = "";
			inputStream = null;
			htmlReader  = null;
			// The buffers and the reader are rebuilt here, so Reset also discards everything
			// parsed before.
			textBuffer  = new TextBuilder();
			htmlBuffer  = new TextBuilder();
			htmlReader = new LenientXmlReader(this, SyncRoot);
			// Options are passed as name=value strings; HTMLComments can later be queried or
			// changed through ApplyOption, which hands it to this reader.
			htmlReader._l0A("HTMLComments=true");
			htmlReader._l0A("ValidateLessThanSign=false");
		} // InitializeDefaults

		public override void Reset()
		{
			// Returns every field of this class to its defaults, dropping parsed HTML, resources,
			// attachments and option values.
			InitializeDefaults();
		} // Reset

		public override void HandleInterruptRequest(bool e)
		{
			// The reader is disposed before the base handles the interrupt; only
			// InitializeDefaults, through Reset, creates a new one.
			if(htmlReader != null) htmlReader.Dispose();
			base.HandleInterruptRequest(e);
		} // HandleInterruptRequest

		public override void SetEventTargets(object e)
		{
			if
			(e is IFileTransferEvents)
			{
				// Same rule as the constructor: only an IFileTransferEvents target replaces
				// events, and the base always gets the object.
				events = (IFileTransferEvents) e;
			}
			base.SetEventTargets(e);
		} // SetEventTargets

		// Begins the process of sending the contents of the message.
		// Before calling this method, be sure that you set values for all the properties that apply to the message you intend to send.
		public override void Send()
		{
			// Builds and sends synchronously through DoAction; a second Send while one is running
			// throws error 166.
			DoAction(ActionSending);
		} // Send

		// Cancels the process initiated by a previous call to Send.
		public override void Interrupt()
		{
			// Only raises the interrupt; currentAction is reset by the finally block of the
			// running send.
			DoAction(ActionNone);
		} // Interrupt

		// Returns an integer indicating what the process is doing currently.
		public override int GetCurrentAction()
		{
			return currentAction;
		} // GetCurrentAction

		public override string GetOtherHeaders()
		{
			// Adds the value saved from GetRootMarker in BuildMessage to the user's other headers;
			// it stays empty until a multipart message is built and is cleared by
			// ResetMessageFields.
			return base.GetOtherHeaders() + mimeHeaders;
		} // GetOtherHeaders


		// --------
		public string GetTempFilePath()
		{
			return tempFilePath;
		} // GetTempFilePath

		// --------
		public void SetTempFilePath(string e)
		{
			tempFilePath = CodecUtilities.NullToEmptyString(e);
		} // SetTempFilePath

		// --------
		public string GetOuterMimeContentType()
		{
			return outerMimeContentType;
		} // GetOuterMimeContentType

		// --------
		public void SetOuterMimeContentType(string e)
		{
			outerMimeContentType = e;
		} // SetOuterMimeContentType

		/* ---------- Custom Methods ---------- */

		// --------
		public bool GetUseTempFile()
		{
			return useTempFile;
		}

		// --------
		public void SetUseTempFile(bool e)
		{
			useTempFile = e;
		}

		// --------
		protected internal virtual bool ShouldUseTempFile()
		{
			// BuildMessage calls this several times in one build, and the cast of os to
			// MemoryBuffer near its end relies on it, so an override must return the same value
			// throughout a build.
			return useTempFile;
		}

		// --------
		protected internal void BuildMessage()
		{
			// Output goes either to a temporary file, whose absolute path is then handed to
			// SetFileName, or to a memory buffer whose bytes are appended to the base message text
			// at the end.
			StreamAdapter os = null;
			try
			{
				if
				(ShouldUseTempFile())
				{
					// The handle lives in a field so DoAction can delete the file after the send,
					// even when the build fails later.
					tempFileHandle = FilePath.Of(tempFilePath);
					try
					{
						os = StreamAdapter.FromStream(new BufferedReaderAdapter(StreamAdapter.ToStream(new FileSource(tempFileHandle))));
					}
					catch (IOException)
					{
						// Only an IOException while opening the file becomes a MailException with
						// WriteError.
						throw new MailException(WriteError, "Error creating temporary file.");
					}
				}
				else
				{
					os = new MemoryBuffer();
				}
				MimeMessage mimeout = null;
				// the outer message mime
				MimeMessage outerMime = new MimeMessage(null, SyncRoot);
				// One part for the body (plain text or the text/HTML alternative) plus one per
				// image, attachment and stylesheet; for example 2 images and 1 attachment give 4.
				int partCount = 1 + images.GetCount() + attachments.GetCount() + stylesheets.GetCount(); // total mimes
				// Plain text with nothing else: no MIME structure is built, the text goes straight
				// to the base message and the other headers are set raw.
				if(partCount == 1 && htmlBuffer.Length == 0)
				{
					base.SetMessageText(textBuffer.GetText());
					SetOtherHeadersRaw(GetOtherHeaders());
				}
				else
				{
					outerMime._l0A("MaxParts=" + partCount + 3);
					// Exactly partCount empty parts are created so later code can fill them by
					// index: 0 for the body, then images, attachments and stylesheets in that
					// order.
					outerMime.GetParts().Clear();

					for(int i = 0; i < partCount; i++)
					{
						outerMime.GetParts().Add(new MimePart());
					}

					// With HTML, a two-part multipart/alternative is built: plain text at index 0,
					// HTML at index 1, both encoded through TextEncoder and using
					// messageTextEncoding.
					if(htmlBuffer.Length > 0)
					{
						// we have html to deal with
						mimeout = new MimeMessage(null, SyncRoot);  // the html mimeout
						mimeout.GetParts().Add(new MimePart());
						mimeout.GetParts().Add(new MimePart());

						mimeout._tjA(_uK());
						mimeout.SetContentType("multipart/alternative");

						mimeout.WritePartData(0, TextEncoder.GetBytes(textBuffer.GetText()));
						mimeout.SetPartContentType(0, "text/plain");
						mimeout.SetPartEncoding(0, messageTextEncoding);


						mimeout.WritePartData(1, TextEncoder.GetBytes(htmlBuffer.GetText()));
						mimeout.SetPartEncoding(1, messageTextEncoding);
						mimeout.SetPartContentType(1, "text/html");

						// The charset from TextEncoder is set on both parts through
						// SetPartContentId, and only when it is non-empty.
						string charset = TextEncoder._HGb();
						if(charset.Length > 0)
						{
							mimeout.SetPartContentId(0, "charset=\"" + charset + "\"");
							mimeout.SetPartContentId(1, "charset=\"" + charset + "\"");
						}

						// With other parts, the alternative block is serialized and becomes part 0
						// of the outer message under its own root marker; otherwise the block
						// alone is the whole message and is written straight to os.
						if(partCount > 1) // this mime is not the only one
						{
							mimeout.SaveToMemory();
							outerMime.WritePartData(0, mimeout.GetRootData());
							outerMime.SetPartEncoding(0, 4);
							outerMime.SetPartMarker(0, mimeout.GetRootMarker());
						}
						else
						{
							mimeout.SaveToStream(os);
							// The root marker is saved for GetOtherHeaders, and the base message
							// text is reduced to a short preamble line.
							mimeHeaders = mimeout.GetRootMarker();
							base.SetMessageText("\r\nThis is a message encoded in MIME format.\r\n\r\n");

							if(ShouldUseTempFile())
							{
								SetFileName(tempFileHandle.GetAbsolutePath());
							}
						}
					}
					else if(partCount > 1)  // this mime is not the only one
					{
						// No HTML but other parts: the plain text alone fills part 0 as
						// text/plain, with the charset added when TextEncoder reports one.
						if(TextEncoder._HGb().Length > 0)
						{
							outerMime.SetPartContentId(0, "charset=\"" + TextEncoder._HGb() + "\"");
						}

						outerMime.WritePartData(0, (textBuffer == null) ? EmptyBytes.NoBytes : TextEncoder.GetBytes(textBuffer.GetText()));
						outerMime.SetPartContentType(0, "text/plain");
						outerMime.SetPartEncoding(0, messageTextEncoding);
					}
					else
					{
						base.SetMessageText(textBuffer.GetText());
					}

					if(partCount > 1)
					{
						// we have attachments/images etc to deal with
						if(outerMimeContentType.Length > 0)
						{
							// An explicit OuterMimeContentType wins; otherwise any image makes the
							// message multipart/related, and attachments or stylesheets alone make
							// it multipart/mixed.
							outerMime.SetContentType(outerMimeContentType);
						}
						else if(images.GetCount() > 0)
						{
							outerMime.SetContentType("multipart/related");
						}
						else
						{
							outerMime.SetContentType("multipart/mixed");
						}

						// partIndex runs from 1 to partCount - 1 across the three loops below, so
						// their order must match the part layout created above.
						int partIndex = 1; // mime index
						for(int i = 0; i < images.GetCount(); i++)
						{ // each image
							// The title is used as a path; ResolvePath makes it absolute against
							// currentDirectory unless it is already rooted.
							string path = GetInlineImage(i).GetTitle();
							path = ResolvePath(path);
							byte[] data = GetInlineImage(i).GetBytes();

							// Images that carry bytes, such as those from data: URIs, are embedded
							// with their stored MIME type; the rest must exist on disk, and a
							// missing file throws ErrorOpeningFile.
							if((data != null) && (data.Length > 0))
							{
								outerMime.WritePartData(partIndex, ((DataBlob)images.GetItem(i)).GetBytes());
								outerMime.SetPartContentType(partIndex, ((ResourceEntry)images.GetItem(i)).GetMimeType());
							}
							else
							{
								EnsureFileExists(path);
								outerMime.SetPartFileName(partIndex, path);
							}

							// The part name is the content id in angle brackets, matching the cid:
							// reference CopyItem wrote into the HTML.
							string contentId = GetInlineImage(i).GetContentId();
							outerMime.SetPartName(partIndex, "<" + contentId + ">");
							outerMime.SetPartContentLocation(partIndex, "inline");
							partIndex++;
						}
						// Each attachment object replaces the empty part created for its slot.
						for(int i = 0; i < this.GetAttachmentCount(); i++)
						{
							ObjectList parts = outerMime.GetParts();
							MailAttachment attachment = ((MailAttachment)attachments.GetItem(i));
							if(overrideFilename == true)
							{
								// The new file name is set on the stored attachment itself, so it
								// remains after the send.
								attachment.SetFileName(attachment.GetName());
							}

							parts.SetItem(attachment, partIndex);
							partIndex++;
						}

						for(int i = 0; i < stylesheets.GetCount(); i++)
						{ /* each stylesheet */
							// Calling AddStylesheet with an existing index returns that entry's
							// content id, creating one from the location first if it is null.
							string path = GetStylesheetLocation(i);
							string contentId = AddStylesheet(i, path);
							path = ResolvePath(path); /* mimeout processing */

							// Stylesheets are always read from disk; a missing file throws
							// ErrorOpeningFile.
							EnsureFileExists(path);
							outerMime.SetPartFileName(partIndex, path);
							outerMime.SetPartName(partIndex, "<" + contentId + ">");
							outerMime.SetPartEncoding(partIndex, 2);

							// mime encoding: css is forced to text/css if it ends in .css
							// other types are sent as binary
							string extension = "";
							if
							(path.LastIndexOf(".") >= 0)
							{
								// The extension starts at the last dot in the whole path. The
								// comparison is case-sensitive.
								extension = CodecUtilities.SubstringFrom(path, path.LastIndexOf("."));
							}


							// For example 'styles/site.css' ends in '.css' and is sent as
							// text/css; 'site.CSS' fails the comparison and gets the type
							// AddResource stored, which is 'application/binary' because '.CSS'
							// matches none of its image extensions.
							if(extension.Equals(".css"))
							{
								outerMime.SetPartEncoding(partIndex, 1);
								outerMime.SetPartContentType(partIndex, "text/css");
							}
							else
							{
								outerMime.SetPartEncoding(partIndex, 2); // treat as binary
								outerMime.SetPartContentType(partIndex, GetStylesheetMimeType(i));
							}


							partIndex++;
						} /* each stylesheet */

						// The outer message goes to os, and its root marker is kept for
						// GetOtherHeaders, as in the HTML-only case.
						outerMime.SaveToStream(os);
						mimeHeaders = outerMime.GetRootMarker();

						base.SetMessageText("\r\nThis is a message encoded in MIME format.\r\n\r\n");

						if(ShouldUseTempFile())
						{
							SetFileName(tempFileHandle.GetAbsolutePath());
						}
					}
				}

				// In memory mode the serialized MIME is decoded as UTF-8 and appended after the
				// preamble already in the base message text.
				if(!ShouldUseTempFile())
				{
					base.SetMessageText(base.GetMessageText() + CodecUtilities.DecodeUtf8Bytes(((MemoryBuffer)os).ToArray()));
				}

				// Lets DoAction skip a rebuild when BuildMessage was called directly; DoAction
				// clears the flag again after every send.
				messageBuilt = true;
			}
			finally
			{
				// The stream is closed on every path, and a close error is dropped so it cannot
				// replace an earlier exception.
				if(os != null)
				{
					try
					{
						os.CloseAdapter();
					}
					catch(IOException)
					{
					}
				}
			}
		} // BuildMessage

		// --------
		private void DoAction(int action)
		{
			// An interrupt only raises the request and returns, leaving currentAction and the
			// build state alone.
			if(action == ActionNone)
			{
				RaiseInterrupt();
				return;
			}
			else if(action == ActionSending)
			{
				// The busy check and the state change share one lock on SyncRoot, so of two
				// concurrent Send calls only one starts and the other throws 166.
				lock(SyncRoot)
				{
					if(currentAction != ActionNone) throw new MailException(166, "Busy performing current action.");
					ResetSession();
					currentAction = action;
				}

				try
				{
					// A message that is already built is not rebuilt before StartAction runs.
					if(!messageBuilt) BuildMessage();
					StartAction(3);
				}
				finally
				{
					// Cleanup runs even if the build or the send fails. The next Send rebuilds,
					// and the temporary file is deleted. A failed delete is reported through ReportInboundError
					// rather than thrown.
					messageBuilt = false;
					if(tempFileHandle != null)
					{
						try
						{
							tempFileHandle.Delete();
						}
						catch(Exception)
						{
							ReportInboundError(new MailException(ErrorWrite, "Could not delete temporary file \"" + tempFileHandle._K7B() + "\"."));
						}

						tempFileHandle = null;
					}

					// The action is marked idle and RestorePreviousThread runs before
					// ThrowKeptError, so the builder is ready again by the time any kept error
					// reaches the caller.
					lock(SyncRoot)
					{
						currentAction = ActionNone;
						RestorePreviousThread();
						ThrowKeptError();
					}
				}

			}
		} // DoAction

		// This method resets the message fields, preparing it for a new set of parameters.
		// --------
		protected internal override void ResetMessageFields()
		{
			// Attachments are cleared with the base fields; images and stylesheets stay, since
			// they belong to the parsed HTML.
			if(attachments != null)
			{
				attachments.Clear();
			}
			base.ResetMessageFields();
			mimeHeaders = "";
		} // ResetMessageFields

		/// <summary>
		/// Each option here answers a query with its current value as a string; a set stores the
		/// value and returns an empty string, and unknown names go to the base.
		/// </summary>
		protected internal override string ApplyOption(PropertyRequest e)
		{
			if(e.Matches("CurrentDirectory"))
			{
				if(e.IsQuery())
				{
					return GetCurrentDirectory();
				}
				else
				{
					SetCurrentDirectory(e.GetValue());
				}
			}
			else if(e.Matches("TempFilePath"))
			{
				if(e.IsQuery())
				{
					return GetTempFilePath();
				}
				else
				{
					SetTempFilePath(e.GetValue());
				}
			}
			else if(e.Matches("OuterMimeContentType"))
			{
				if(e.IsQuery())
				{
					return GetOuterMimeContentType();
				}
				else
				{
					SetOuterMimeContentType(e.GetValue());
				}
			}
			else if(e.Matches("OverrideFilename"))
			{
				if(e.IsQuery())
				{
					return GetOverrideFilename().ToString();
				}
				else
				{
					SetOverrideFilename(e.GetBool());
				}

			}
			else if(e.Matches("AttachmentType"))
			{
				// AttachmentType and AttachmentEncoding index the list directly without
				// EnsureAttachment, so the index must name an existing, non-null attachment.
				int index = e.GetIndex();
				if(e.IsQuery())
				{
					return ((MailAttachment)attachments.GetItem(index)).GetContentType();
				}
				else
				{
					((MailAttachment)attachments.GetItem(index)).SetContentType(e.GetValue());
				}
			}
			else if(e.Matches("MessageTextEncoding"))
			{
				if(e.IsQuery())
				{
					return messageTextEncoding + "";
				}

				messageTextEncoding = e.GetInt();
			}
			else if(e.Matches("HTMLComments"))
			{
				// Both the query and the set are handled by the reader, which received this option
				// in InitializeDefaults.
				return htmlReader.ApplyOption(e);
			}
			else if(e.Matches("UseTempFile"))
			{
				if(e.IsQuery())
				{
					return GetUseTempFile().ToString();
				}

				SetUseTempFile(e.GetBool());
			}
			else if(e.Matches("AttachmentEncoding"))
			{
				int index = e.GetIndex();

				if(e.IsQuery())
				{
					return ((MailAttachment)attachments.GetItem(index)).GetTransferEncodingIndex() + "";
				}

				((MailAttachment)attachments.GetItem(index)).SetTransferEncodingIndex(e.GetInt());
			}
			else if(e.Matches("ConvertImgData2CID"))
			{
				if(e.IsQuery())
				{
					return convertImgDataToCid.ToString();
				}

				convertImgDataToCid = e.GetBool();
			}
			else if(e.Matches("RemoveStyleContent"))
			{
				if(e.IsQuery())
				{
					return removeStyleContent.ToString();
				}

				removeStyleContent = e.GetBool();
			}

			else
			{
				return base.ApplyOption(e);
			}
			return "";
		} // ApplyOption

		public void SetInputStream(StreamAdapter e)
		{
			// Parsing runs immediately, so outputHtml must be set first; while sourceHtml is
			// non-empty the stream is not read.
			inputStream = e;
			ParseHtml();
		} // SetInputStream

		private void EnsureFileExists(string e)
		{
			if(!new FilePath(e).FileExists()) throw new MailException(ErrorOpeningFile, "File '" + e + "' does not exist.");
		} // EnsureFileExists

		public ObjectList GetAttachments()
		{
			return attachments;
		} // GetAttachments

		// --------
		public MailAttachment GetAttachment(int e)
		{
			EnsureAttachment(e);
			return ((MailAttachment)attachments.GetItem(e));
		} // GetAttachment

		// --------
		internal void EnsureAttachment(int e)
		{
			// Valid indices run from 0 to count - 1; a null slot is filled with a new
			// MailAttachment on first access.
			if((e < 0) || (e >= attachments.GetCount()))
			{
				throw new MailException(202, "Invalid AttachmentIndex.");
			}

			if(attachments.GetItem(e) == null)
			{
				attachments.SetItem(new MailAttachment(), e);
			}
		} // EnsureAttachment

		// --------
		public int GetAttachmentCount()
		{
			return attachments.GetCount();
		} // GetAttachmentCount

		// --------
		private void ResizeAttachments(int e)
		{
			if(e >= 0)
			{
				// Negative sizes are ignored and leave the list unchanged.
				attachments.SetSize(e);
			}
		} // ResizeAttachments

		// --------
		public bool GetOverrideFilename()
		{
			return overrideFilename;
		} // GetOverrideFilename

		// --------
		public void SetOverrideFilename(bool e)
		{
			overrideFilename = e;
		} // SetOverrideFilename

		// Adds an attachment with the given name at the end of the list.
		// --------
		public void AddAttachment(string e)
		{
			// The list grows by one and GetAttachment on the new last index creates its
			// MailAttachment before the display name is set; with two attachments, the new one is
			// index 2.
			ResizeAttachments(GetAttachmentCount() + 1);
			GetAttachment(GetAttachmentCount() - 1).SetDisplayName(e);
		} // AddAttachment

		// --------
		private void ClearResources()
		{
			images.Clear();
			stylesheets.Clear();
		} // ClearResources

		// --------
		private void ParseHtml()
		{
			// Each parse starts over: resources, the PRE and STYLE flags and baseHref are reset,
			// so every setter that calls this replaces what earlier parses found.
			ClearResources();
			textBuffer._zCc(0);
			htmlBuffer._zCc(0);
			inPreTag = false;
			inStyleTag = false;
			baseHref = "";


			htmlReader.ResetState();
			htmlReader._3hC(CurrentCharset());

			// Sources are read in chunks of up to 4096 characters.
			char[] buffer = new char[4096];
			int count;
			try
			{
				// sourceHtml takes precedence over inputStream; the file named by sourceFilePath
				// is read afterwards as well, so it can add to the same output.
				if((sourceHtml.Length > 0) || (inputStream != null)) // HTMLText, or InputStream if HTMLText is empty
				{
					TextReader reader;
					if(sourceHtml.Length > 0)
					{
						reader = new StringReader(sourceHtml);
					}
					else
					{
						reader = SystemUtil.CreateTextReaderWithEncoding(inputStream, TextEncoder._HGb());
					}
					while((count = reader.Read(buffer, 0, buffer.Length)) > 0)
					{
						// With outputHtml false the reader is bypassed and the chunk goes straight
						// to htmlBuffer, so none of the tag or text callbacks run and no resources
						// are collected.
						if(outputHtml)
						{
							htmlReader._KBC(buffer, 0, count);
						}
						else
						{
							htmlBuffer._BLC(buffer, 0, count);
						}
					}
				}
				if(sourceFilePath.Length > 0)
				{ // load HTML from file
					StreamAdapter fileStream = null;
					try
					{
						// The file is closed in finally with any error ignored; an IOException
						// from opening or reading becomes ErrorRead.
						fileStream = StreamAdapter.FromStream(new BufferedReadStream(StreamAdapter.ToStream(new FileReadStream(sourceFilePath))));
						TextReader reader = SystemUtil.CreateTextReaderWithEncoding(fileStream, TextEncoder._HGb());
						while((count = reader.Read(buffer, 0, buffer.Length)) > 0)
						{
							if(outputHtml)
							{
								htmlReader._KBC(buffer, 0, count);
							}
							else
							{
								htmlBuffer._BLC(buffer, 0, count);
							}
						}

					}
					finally
					{
						try
						{
							if(fileStream != null)
							{
								fileStream.CloseAdapter();
							}
						}
						catch(Exception)
						{}
					}
				}
			}
			catch(IOException)
			{
				throw new MailException(ErrorRead, "Cannot read file.");
			}

			htmlReader._CkB(false);
		} // ParseHtml

		// --------
		public DataBlob GetInlineImage(int e)
		{
			EnsureInlineImage(e);
			return ((DataBlob)images.GetItem(e));
		} // GetInlineImage

		internal void EnsureInlineImage(int e)
		{
			// Same index rule as attachments; a null slot gets an empty DataBlob.
			if((e < 0) || (e >= images.GetCount()))
			{
				throw new MailException(202, "Inavlid ImageIndex.");
			}

			if(images.GetItem(e) == null)
			{
				images.SetItem(new DataBlob(), e);
			}
		} // EnsureInlineImage

		// --------
		public ObjectList GetInlineImages()
		{
			return images;
		} // GetInlineImages

		// --------
		public string GetPlainText()
		{
			return htmlBuffer.GetText();
		} // GetPlainText

		// --------
		public void SetSourceHtml(string e)
		{
			// Parses at once using the current outputHtml.
			sourceHtml = e;
			ParseHtml();
		} // SetSourceHtml

		// Used to set the current directory for the local machine.
		// --------
		public string GetCurrentDirectory()
		{
			return currentDirectory;
		} // GetCurrentDirectory

		// --------
		public void SetCurrentDirectory(string e)
		{
			// An empty value is stored as '.'.
			if(e.Equals(""))
			{
				e = ".";
			}

			currentDirectory = e;
		} // SetCurrentDirectory

		// --------
		private string ResolvePath(string e)
		{
			// The path is trimmed, rooted paths pass through, and others are joined to
			// currentDirectory; for example 'img/a.gif' with currentDirectory 'C:/mail/' becomes
			// the absolute form of 'C:/mail/img/a.gif'.
			e = e.Trim();
			if(Path.IsPathRooted(e))
				return e;

			return (new FilePath(currentDirectory, e)).GetAbsolutePath();
		} // ResolvePath

		// A file containing HTML.
		// --------
		public string GetSourceFilePath()
		{
			return sourceFilePath;
		} // GetSourceFilePath

		// --------
		public void SetSourceFilePath(string e)
		{
			// Null is stored as empty, and parsing runs before currentDirectory changes; this
			// order is harmless because resource paths are resolved only in BuildMessage.
			sourceFilePath = CodecUtilities.NullToEmptyString(e);
			ParseHtml();

			if(e.Length > 0)
			{
				this.SetCurrentDirectory(CodecUtilities.SubstringRange(e, 0, e.LastIndexOf(FilePath._l9) + 1));
			}
		} // SetSourceFilePath

		/// <summary>
		/// Builds a content id from letters and digits only. Every other character is replaced by
		/// its numeric code through AddNumber, so ids contain no MIME-special characters.
		/// </summary>
		private string ToContentId(string e)
		{
			TextBuilder result = new TextBuilder();
			for(int i = 0; i < e.Length; i++)
			{
				char c = e[i];
				if(Char.IsLetterOrDigit(c))
				{
					result.Append(c);
				}
				else
				{
					result.AddNumber((int) c);
				}
			}
			return result.GetText();
		} // ToContentId

		private int FindResource(string e, ObjectList o)
		{
			// Linear search comparing locations exactly and case-sensitively; returns the first
			// match or -1.
			for(int i = 0; i < o.GetCount(); i++)
			{
				if(((ResourceEntry)o.GetItem(i)).GetLocation().Equals(e))
				{
					return i;
				}
			}

			return -1;
		} // FindResource

		private string AddResource(int index, ObjectList list, string location)
		{
			string id;
			// The location goes through TransformUtf8ToText before any lookup, so stored locations
			// and later comparisons use that form.
			location = CodecUtilities.TransformUtf8ToText(3, location);
			// An index of -1 or past the end means find by location or add; a valid index reuses
			// that entry without checking its location.
			if((index == -1) || (index >= list.GetCount()))
			{
				// see if it has already been added
				index = FindResource(location, list);
			}

			if
			(index == -1)
			{ // this is a unique resource

				// The extension starts at the first dot, so 'pic.old.png' yields '.old.png' and is
				// stored as application/binary, as is any path whose directory part contains a
				// dot.
				string extension = (location.IndexOf(".") >= 0) ? CodecUtilities.SubstringFrom(location, location.IndexOf(".")) : "";
				if(CodecUtilities.EqualsIgnoreCase(extension, ".GIF"))
				{
					list.Add(new DataBlob(location, ToContentId(location), "image/gif"));
				}
				else if(CodecUtilities.EqualsIgnoreCase(extension, ".JPG") || CodecUtilities.EqualsIgnoreCase(extension, ".JPEG"))
				{
					list.Add(new DataBlob(location, ToContentId(location), "image/jpeg"));
				}
				else if(CodecUtilities.EqualsIgnoreCase(extension, ".PNG"))
				{
					list.Add(new DataBlob(location, ToContentId(location), "image/png"));
				}
				else if(CodecUtilities.EqualsIgnoreCase(extension, ".BMP"))
				{
					list.Add(new DataBlob(location, ToContentId(location), "image/bmp"));
				}
				else
				{
					list.Add(new DataBlob(location, ToContentId(location), "application/binary"));
				}


				index = list.GetCount() - 1;
			}

			// An entry whose content id is null gets one built from the location.
			id = ((DataBlob)list.GetItem(index)).GetContentId();
			if
			(id == null)
			{	// name isn't set, create one
				((DataBlob)list.GetItem(index)).SetContentId(id = ToContentId(location));

			}

			return id;	// name
		}


		// RFC 2397.
		// data-URI Syntax: "data:"[<mediatype>][;base64],<data>
		private string AddDataUriImage(string e)
		{
			// Returns an empty string for input it cannot handle: no 'data:' prefix, no ';', no
			// ',', or an encoding other than base64; 'data:image/png;base64,...' yields media type
			// 'image/png' and encoding 'base64'.
			int pos;
			if
			(!e.StartsWith("data:"))
			{
				return "";

			}

			e = CodecUtilities.SubstringFrom(e, "data:".Length);

			if((pos = e.IndexOf(";")) < 0)
			{
				return "";
			}

			// Everything up to the first ';' is the media type, so with
			// 'data:text/plain;charset=x;base64,...' the encoding becomes 'charset=x;base64' and
			// the image is rejected.
			string mediaType = CodecUtilities.SubstringRange(e, 0, pos); // type/subtype; discard params for now...
			e = CodecUtilities.SubstringFrom(e, pos + 1).Trim();

			if((pos = e.IndexOf(",")) < 0)
			{
				return "";
			}

			string encoding = CodecUtilities.SubstringRange(e, 0, pos).Trim();
			e = CodecUtilities.SubstringFrom(e, pos + 1).Trim();

			if(!CodecUtilities.EqualsIgnoreCase(encoding, "base64"))  // only support base64 encoding
			{
				return "";
			}

			byte[] data = CodecUtilities.Base64ToBytes(e);
			// The id joins the media type and the SHA-1 of the decoded bytes, so identical data
			// gives the same id; the id also acts as the location that FindResource compares.
			string id = "data-" + ToContentId(mediaType) + "-sha1-" + CodecUtilities.EncodeBytesToLatin1Text(HashComputer.ComputeSha1(data));
			if((pos = FindResource(id, this.images)) >= 0)
			{
				// The same image data was already added.
				return ((DataBlob)this.images.GetItem(pos)).GetContentId();
			}

			// Stored with its bytes, so BuildMessage embeds the data instead of looking for a
			// file.
			this.images.Add(new DataBlob(data, id, mediaType));

			return id;
		}


		// --------
		private string AddImage(int e, string o)
		{
			return AddResource(e, images, o);
		} // AddImage

		// Local style sheets will be sent with this message.
		// --------
		private string AddStylesheet(int e, string o)
		{
			return AddResource(e, stylesheets, o);
		} // AddStylesheet

		// --------
		private string GetStylesheetLocation(int e)
		{
			return ((ResourceEntry)stylesheets.GetItem(e)).GetLocation();
		} // GetStylesheetLocation

		// --------
		private string GetStylesheetMimeType(int e)
		{
			return ((ResourceEntry)stylesheets.GetItem(e)).GetMimeType();
		} // GetStylesheetMimeType


		// Plain text content of the message.
		// --------
		public override string GetMessageText()
		{
			// Returns the plain-text rendering held in textBuffer; BuildMessage reads the base
			// session's text separately through base.GetMessageText.
			return textBuffer.GetText();
		} // GetMessageText

		// --------
		public override void SetMessageText(string e)
		{
			// Replaces the plain text; a null value leaves the buffer empty.
			textBuffer._zCc(0);
			if(e != null)
			{
				textBuffer.Append(e);
			}
		} // SetMessageText

		// If true, the source text is parsed as HTML.
		// --------
		public bool GetOutputHtml()
		{
			return outputHtml;
		} // GetOutputHtml

		// --------
		public void SetOutputHtml(bool e)
		{
			// Read only while parsing, so it has to be set before the HTML source.
			outputHtml = e;
		} // SetOutputHtml

		// --------
		private static string CombinePaths(string e, string o)
		{
			// Joins baseHref and a reference: an empty side returns the other, a drive-letter
			// reference wins outright, and otherwise a '/' is inserted when the base lacks a
			// trailing separator, so ('docs', 'a.gif') gives 'docs/a.gif'.
			if(CodecUtilities.IsNullOrEmpty(e))
			{
				return o;
			}
			else if(CodecUtilities.IsNullOrEmpty(o))
			{
				return e;
			}
			else if(o.Length > 1 && o[1] == ':')
			{
				return o;
			}
			else if(o.StartsWith("/") || o.StartsWith("\\"))
			{
				// A leading separator keeps the base only up to its first separator:
				// ('C:/site/pages', '/img/a.gif') gives 'C:/' plus 'img/a.gif', which is
				// 'C:/img/a.gif'.
				int separator = e.IndexOf("/");
				if(separator < 0) separator = e.IndexOf("\\");
				if(separator >= 0) e = CodecUtilities.SubstringRange(e, 0, separator + 1);
				o = CodecUtilities.SubstringFrom(o, 1);
			}

			if(!e.EndsWith("/") && !e.EndsWith("\\")) e = e + "/";

			return e + o;
		} // CombinePaths

		// --------
		public override void RaiseConnectionStatus(string e, int o, string description, string extra)
		{
			if(events != null)events.FireConnectionStatus(e, o, description);
		} // RaiseConnectionStatus

		// --------
		public override void OnMessage(int e, string o)
		{
			if(events != null)events.FirePITrail(e, o);
		} // OnMessage

		// --------
		public override void OnProgress(int e)
		{
			if(events != null)events.FireStartTransfer(e);
		} // OnProgress

		// --------
		public override void OnData(int e, long o, byte[] data)
		{
			// TransferBytes is set even without an event target; the percentage comes from the
			// progress tracker at index e.
			TransferBytes = data;
			if(events != null)events.FireTransfer(e, o, ProgressTrackers[e].GetPercent(o));
		} // OnData

		// --------
		public override void OnFinished(int e)
		{
			if(events != null)events.FireEndTransfer(e);
		} // OnFinished

		// --------
		public override void OnError(int e, string o)
		{
			if(events != null)events.FireError(e, o);
		} // OnError

		// Handles text content of the HTML.
		// --------
		public void CreateFolder(string e)
		{
			// lastWasSpace starts from the last character already in textBuffer, so whitespace
			// collapses across separate text callbacks.
			bool lastWasSpace = false;
			string text;

			if(textBuffer.Length > 0)
			{
				char c = CodecUtilities.CharAtBuilder(textBuffer, textBuffer.Length - 1);
				if((c == ' ') || (c == '\n'))
					lastWasSpace = true;
			}

			// With RemoveStyleContent on, text inside STYLE is dropped from both buffers.
			if(removeStyleContent && inStyleTag) return;

			text = e;
			for(int i = 0; i < text.Length; i++)
			{
				char c = text[i];
				switch(c)
				{
					// Each marker becomes its literal character in the plain text and the matching
					// entity in the HTML; nbsp counts as a space for collapsing.
					case LtMarker:
						textBuffer.Append('<');
						lastWasSpace = false;
						htmlBuffer.Append("&lt;");
						continue;
					case GtMarker:
						textBuffer.Append('>');
						lastWasSpace = false;
						htmlBuffer.Append("&gt;");
						continue;
					case AmpMarker:
						textBuffer.Append('&');
						lastWasSpace = false;
						htmlBuffer.Append("&amp;");
						continue;
					case NbspMarker:
						textBuffer.Append(' ');
						lastWasSpace = true;
						htmlBuffer.Append("&nbsp;");
						continue;
					case QuotMarker:
						textBuffer.Append('"');
						lastWasSpace = false;
						htmlBuffer.Append("&quot;");
						continue;
				}

				// Whitespace goes to the HTML unchanged; in the plain text it is kept inside PRE
				// and otherwise collapsed to one space, so 'a \r\n  b' becomes 'a b'.
				if((c == '\t') || (c == '\n') || (c == '\r') || (c == ' '))
				{
					htmlBuffer.Append(c);
					if(inPreTag)
					{
						textBuffer.Append(c);
					}
					else if(lastWasSpace)
					{ /* previous character is a space; trim */
						continue;
					}
					else
					{
						textBuffer.Append(' ');
					}

					lastWasSpace = true;
					continue;
				}

				textBuffer.Append(c);
				lastWasSpace = false;
				htmlBuffer.Append(c);
			}
		} // CreateFolder
		private static char LastChar(TextBuilder e)
		{
			if(e.Length == 0) return (char) 0xFF;
			return CodecUtilities.CharAtBuilder(e, e.Length - 1);
		}	// LastChar

		// --------
		public void MoveItem(string e, string o)
		{
			// no code needed
		} // MoveItem

		// --------
		public void DeleteItem(string e)
		{
			// no code needed
		}

		// --------
		public void ListItems(string e)
		{
			// Only the HTML receives e; the plain text gets a separating space unless it already
			// ends in a space or newline.
			if(textBuffer.Length > 0)
			{
				char last = CodecUtilities.CharAtBuilder(textBuffer, textBuffer.Length - 1);
				if((last != ' ') && (last != '\n'))
					textBuffer.Append(' ');
			}

			htmlBuffer.Append(e);
		} // ListItems

		// Maps an entity name to its marker character.
		// --------
		public void MultiDelete(string e, string[] o)
		{
			// Names match case-insensitively; an unknown name leaves o[0] unchanged.
			if(CodecUtilities.EqualsIgnoreCase(e, "lt"))
			{
				o[0] = "" + LtMarker;
				return;
			}
			else if(CodecUtilities.EqualsIgnoreCase(e, "gt"))
			{
				o[0] = "" + GtMarker;
				return;
			}
			else if(CodecUtilities.EqualsIgnoreCase(e, "amp"))
			{
				o[0] = "" + AmpMarker;
				return;
			}
			else if(CodecUtilities.EqualsIgnoreCase(e, "nbsp"))
			{
				o[0] = "" + NbspMarker;
				return;
			}
			else if(CodecUtilities.EqualsIgnoreCase(e, "quot"))
			{
				o[0] = "" + QuotMarker;
				return;
			}
		}

		// Handles a start tag of the HTML.
		// --------
		public void CopyItem(string e, string o, string tagName, bool isEmpty)
		{
			// Rebuilds the start tag in htmlBuffer, rewriting resource attributes into cid:
			// references, and adds spacing to the plain text for block tags.
			bool isImg = CodecUtilities.EqualsIgnoreCase(tagName, "IMG");
			bool isLink = CodecUtilities.EqualsIgnoreCase(tagName, "LINK");
			bool isBody = CodecUtilities.EqualsIgnoreCase(tagName, "BODY");
			bool isBase = CodecUtilities.EqualsIgnoreCase(tagName, "BASE");

			htmlBuffer.Append("<").Append(tagName);

			if(CodecUtilities.EqualsIgnoreCase(tagName, "PRE"))
			{
				inPreTag = true;
			}

			if(CodecUtilities.EqualsIgnoreCase(tagName, "Style"))
			{
				inStyleTag = true;
			}

			for(int i = 0; i < htmlReader._69b._PX(); i++)
			{
				PrefixedAttribute attribute = (PrefixedAttribute)htmlReader._69b._Bwb(i);
				string name = attribute.GetLocalName();
				string value = attribute.GetValue();

				if(value.ToLower(CultureInfo.InvariantCulture).StartsWith("file:///"))
				{
					value = CodecUtilities.SubstringFrom(value, 8);
				}

				htmlBuffer.Append(" " + name);

				if(value.Length > 0)
				{
					// A value containing '://' is left as written; a relative value under a BASE
					// href containing '://' counts as absolute too, so nothing under a remote base
					// is embedded, and data: values are exempt from the base check.
					bool isAbsolute = (value.IndexOf("://") >= 0);

					if
					(!isAbsolute && !CodecUtilities.IsNullOrEmpty(this.baseHref) && !value.StartsWith("data:"))
					{
						isAbsolute = (this.baseHref.IndexOf("://") >= 0);

					}

					// Single quotes are used when the value has a double quote after its first
					// character; otherwise double quotes.
					char quote = value.IndexOf("\"") > 0 ? '\'' : '"';

					htmlBuffer.Append("=" + quote);

					// For IMG SRC, data URIs become cid: references only with ConvertImgData2CID
					// on, and a failed conversion is reported through OnStatus and leaves the
					// quotes empty; other sources become cid: references to images added by
					// location.
					if(isImg && !isAbsolute && CodecUtilities.EqualsIgnoreCase(name, "SRC") == true)
					{
						if(value.StartsWith("data:"))
						{
							if(convertImgDataToCid)
							{
								string cid = AddDataUriImage(value);
								if(CodecUtilities.IsNullOrEmpty(cid))
								{
									OnStatus(0, "Failed to convert IMG data to CID: " + value);
								}
								else
								{
									htmlBuffer.Append("cid:" + cid);
								}

							}
							else
							{
								htmlBuffer.Append(value);
							}

						}
						else
						{
							htmlBuffer.Append("cid:" + AddImage(-1, CombinePaths(this.baseHref, value)));
						}
					}
					else if(isLink && !isAbsolute && CodecUtilities.EqualsIgnoreCase(name, "HREF") == true && value[0] != '/')
					{
						// LINK HREF values starting with '/' are kept as written; other relative
						// values become stylesheet parts.
						htmlBuffer.Append("cid:" + AddStylesheet(-1, CombinePaths(this.baseHref, value)));
					}
					else if(isBody && !isAbsolute && CodecUtilities.EqualsIgnoreCase(name, "BACKGROUND") == true)
					{
						// BODY BACKGROUND is filed as an image when IsImageFile accepts its
						// extension and as a stylesheet resource otherwise.
						if(IsImageFile(value) == true)
						{
							htmlBuffer.Append("cid:" + AddImage(-1, CombinePaths(this.baseHref, value)));
						}
						else
						{
							htmlBuffer.Append("cid:" + AddStylesheet(-1, CombinePaths(this.baseHref, value)));
						}

					}
					else if(isBase && CodecUtilities.EqualsIgnoreCase(name, "HREF") == true)
					{
						// BASE HREF is written unchanged and affects only attributes that come
						// after it.
						this.baseHref = value;
						htmlBuffer.Append(value);

					}
					else
					{
						// Other values have their markers turned back into entities; all other
						// characters are copied raw.
						char[] chars = value.ToCharArray();
						for(int j = 0; j < chars.Length; j++)
						{
							switch(chars[j])
							{
								case LtMarker:
									htmlBuffer.Append("&lt;");
									continue;
								case GtMarker:
									htmlBuffer.Append("&gt;");
									continue;
								case AmpMarker:
									htmlBuffer.Append("&amp;");
									continue;
								case NbspMarker:
									htmlBuffer.Append("&nbsp;");
									continue;
								case QuotMarker:
									htmlBuffer.Append("&quot;");
									continue;
							}

							htmlBuffer.Append(chars[j]);
						}
					}

					htmlBuffer.Append(quote);
				}
			}

			htmlBuffer.Append(">");

			// Only insert a little bit of whitespace to the plain text.
			if(CodecUtilities.EqualsIgnoreCase(tagName, "P"))
			{
				// Paragraph starts add a blank line. Other block tags add CrLfText, and list and cell
				// tags also add a two-space indent.
				textBuffer.Append("\r\n\r\n");
			}
			else if(CodecUtilities.EqualsIgnoreCase(tagName, "BR") || CodecUtilities.EqualsIgnoreCase(tagName, "LI") || CodecUtilities.EqualsIgnoreCase(tagName, "DT") || CodecUtilities.EqualsIgnoreCase(tagName, "DD") || CodecUtilities.EqualsIgnoreCase(tagName, "UL") || CodecUtilities.EqualsIgnoreCase(tagName, "H1") || CodecUtilities.EqualsIgnoreCase(tagName, "H2") || CodecUtilities.EqualsIgnoreCase(tagName, "H3") || CodecUtilities.EqualsIgnoreCase(tagName, "H4") || CodecUtilities.EqualsIgnoreCase(tagName, "H5") || CodecUtilities.EqualsIgnoreCase(tagName, "H6") || CodecUtilities.EqualsIgnoreCase(tagName, "H7") || CodecUtilities.EqualsIgnoreCase(tagName, "H8") || CodecUtilities.EqualsIgnoreCase(tagName, "H9") || CodecUtilities.EqualsIgnoreCase(tagName, "DIV") || CodecUtilities.EqualsIgnoreCase(tagName, "OL") || CodecUtilities.EqualsIgnoreCase(tagName, "TR"))
			{
				textBuffer.Append(CrLfText);
			}

			if(CodecUtilities.EqualsIgnoreCase(tagName, "TD") || CodecUtilities.EqualsIgnoreCase(tagName, "TH") || CodecUtilities.EqualsIgnoreCase(tagName, "LI") || CodecUtilities.EqualsIgnoreCase(tagName, "DT") || CodecUtilities.EqualsIgnoreCase(tagName, "DD"))
			{
				// LI, DT and DD get both the line break above and this indent, so '<LI>Item' adds
				// CrLfText followed by '  Item' to the plain text.
				textBuffer.Append("  ");
			}

		} // CopyItem

		// Handles an end tag of the HTML.
		// --------
		public void Upload(string e, string o, string tagName, bool isEmpty)
		{
			// End tags change only the PRE and STYLE state, so the plain text gets no spacing at a
			// closing tag; empty elements write no closing tag.
			if(CodecUtilities.EqualsIgnoreCase(tagName, "PRE"))
			{
				inPreTag = false;
			}

			if(CodecUtilities.EqualsIgnoreCase(tagName, "Style"))
			{
				inStyleTag = false;
			}

			if(!isEmpty)
			{
				htmlBuffer.Append("</" + tagName + ">");
			}
		} // Upload

		// --------
		public void GoToParent(string e)
		{
			// Processing instructions, comments, conditional sections and declarations are copied
			// into the HTML only; the plain text gets nothing from them.
			htmlBuffer.Append("<?" + e + ">");
		} // GoToParent

		// --------
		public void DeleteFolder(string e)
		{
			htmlBuffer.Append("<!--" + e + "-->");
		} // DeleteFolder

		// --------
		public void RenameItem(string e, string o)
		{
			// 'if...' and 'endif' form conditional markers such as '<![if x]>'; anything else
			// becomes a marked section, so ('CDATA', 'x') gives '<![ CDATA [x]]>'.
			if(e.ToLower(CultureInfo.InvariantCulture).StartsWith("if") || CodecUtilities.EqualsIgnoreCase(e, "endif") == true)
			{
				// check if it's an "endif" or an "if" clause
				htmlBuffer.Append("<![" + e + "]>");

			}
			else
			{
				htmlBuffer.Append("<![ " + e + " [" + o + "]]>");

			}

		} // RenameItem

		// --------
		public void ChangeFolder(string e)
		{
			htmlBuffer.Append("<!" + e + ">");
		} // ChangeFolder

		private bool IsImageFile(string e)
		{
			// The check trims and ignores case; only the five listed extensions count as images.
			e = e.ToLower(CultureInfo.InvariantCulture).Trim();

			if(e.EndsWith(".jpg") || e.EndsWith(".bmp") || e.EndsWith(".png") || e.EndsWith(".gif") || e.EndsWith(".jpeg"))
			{
				return true;
			}
			else
			{
				return false;
			}

		} // IsImageFile
	} // MimeMessageBuilder
} // Asn1Codec
