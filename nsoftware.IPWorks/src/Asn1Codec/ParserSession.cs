/*
 * Feeds a string, a local file or an HTTP response body into a JsonDomParser, and exposes the
 * parser's selection and container-stack state through plain getters. Get, Post and Put each set
 * the URL, run the base action, optionally check the response content type, then reset the parser
 * and parse the decoded body. SetContent, LoadFromFile and ExecuteRequest all parse through
 * ParseContent, which also applies the stop-text check. Named options reach parser setters or
 * local fields through ApplyOption. Transport callbacks are forwarded to the owner only when the
 * owner implements IFileSystemEvents.
 */
using System;

using Support;
using Asn1Codec;

namespace Asn1Codec
{
	internal class ParserSession : HttpRequestClient2, IPathOperations
	{
		/// <summary>
		/// LoadFromFile compares the start of the file bytes with this prefix and leaves those
		/// bytes out before decoding.
		/// </summary>
		private static byte[] utf8Bom = new byte[3]
		{
			239,
			187,
			191
		};

		private JsonDomParser parser;

		/// <summary>
		/// Stays null when the owner does not implement IFileSystemEvents, and every forwarding
		/// method then does nothing.
		/// </summary>
		private IFileSystemEvents events;

		/// <summary>
		/// While this is empty, ParseContent skips the stop-path check.
		/// </summary>
		private string stopText;

		private bool requireJsonContentType;

		/// <summary>
		/// The parser is built from the inherited Options. Any MailException thrown by the first
		/// Reset is swallowed, so construction still succeeds.
		/// </summary>
		public ParserSession(object owner, object context) : base(owner, context)
		{
			if (owner is IFileSystemEvents)
			{
				events = (IFileSystemEvents)owner;
			}
			parser = new JsonDomParser(this, Options);
			try
			{
				Reset();
			}
			catch (MailException)
			{
			}
		}

		/// <summary>
		/// Disposes the parser before the base cleanup runs.
		/// </summary>
		public override void HandleInterruptRequest(bool disposing)
		{
			if (parser != null)
			{
				parser.Dispose();
			}
			base.HandleInterruptRequest(disposing);
		}

		public bool GetRequireJsonContentType()
		{
			return requireJsonContentType;
		}

		public void SetRequireJsonContentType(bool value)
		{
			requireJsonContentType = value;
		}

		/// <summary>
		/// Each branch returns the current value as text when the request is a query. Otherwise it
		/// applies the new value and returns an empty string. Names that no branch matches go to
		/// the base class.
		/// </summary>
		protected internal override string ApplyOption(PropertyRequest request)
		{
			if (request.Matches("CacheContent"))
			{
				if (request.IsQuery())
				{
					return string.Concat((object)parser.GetRetainBuffer()) ?? "";
				}
				parser.SetRetainBuffer(request.GetBool());
			}
			else if (request.Matches("RequireJSONContentType"))
			{
				if (request.IsQuery())
				{
					return string.Concat((object)GetRequireJsonContentType()) ?? "";
				}
				SetRequireJsonContentType(request.GetBool());
			}
			else if (request.Matches("ReturnRawString"))
			{
				if (request.IsQuery())
				{
					// ReturnRawString is stored inverted in both directions: setting it to true
					// turns full-string mode off, and a query returns the negation of
					// IsFullStringMode.
					return string.Concat((object)!parser.IsFullStringMode()) ?? "";
				}
				parser.SetFullStringMode(!request.GetBool());
			}
			else if (request.Matches("AttachedFile"))
			{
				if (request.IsQuery())
				{
					return GetFileName();
				}
				SetFileName(request.StringValue());
			}
			else if (request.Matches("IgnoreExtraChars"))
			{
				if (request.IsQuery())
				{
					return string.Concat((object)parser.GetIgnoreExtraChars()) ?? "";
				}
				parser.SetIgnoreExtraChars(request.GetBool());
			}
			else if (request.Matches("FireEventsOnBrackets"))
			{
				if (request.IsQuery())
				{
					return string.Concat((object)parser.GetWriteMarkup()) ?? "";
				}
				parser.SetWriteMarkup(request.GetBool());
			}
			else if (request.Matches("XPathZeroBased"))
			{
				if (request.IsQuery())
				{
					return string.Concat((object)parser.GetFastPathSelect()) ?? "";
				}
				parser.SetFastPathSelect(request.GetBool());
			}
			else if (request.Matches("TrackNameStackIndexes"))
			{
				if (request.IsQuery())
				{
					return string.Concat((object)parser.GetCompactArrays()) ?? "";
				}
				parser.SetCompactArrays(request.GetBool());
			}
			else if (request.Matches("FireEndElementBeforeStackUpdate"))
			{
				if (request.IsQuery())
				{
					return string.Concat((object)parser.GetWriteEvents()) ?? "";
				}
				parser.SetWriteEvents(request.GetBool());
			}
			else if (request.Matches("StringProcessingOptions"))
			{
				if (request.IsQuery())
				{
					return string.Concat((object)parser.GetStringMode()) ?? "";
				}
				parser.SetStringMode(request.GetInt());
			}
			else if (request.Matches("XpathNotation"))
			{
				if (request.IsQuery())
				{
					return string.Concat((object)parser.GetPathMode()) ?? "";
				}
				parser.SetPathMode(request.GetInt());
			}
			else
			{
				return base.ApplyOption(request);
			}
			return "";
		}

		/// <summary>
		/// Restores defaults for the next use: the transferred-data limit becomes -1, the stop text
		/// and post data are cleared, base action 4 runs, the content type is set to text/xml, and
		/// the parser is reset.
		/// </summary>
		public override void Reset()
		{
			SetTransferredDataLimit(-1L);
			stopText = "";
			SetPostData(EmptyBytes.Empty);
			base.ExecuteAction(4);
			SetContentType("text/xml");
			parser.Reset();
		}

		/// <summary>
		/// Passes reset false, so the parser is not reset before the text is fed in, unlike the
		/// file and HTTP paths.
		/// </summary>
		public void SetContent(string text)
		{
			ParseContent(text, false);
		}

		/// <summary>
		/// Reads the whole file into memory in chunks of DefaultBufferLength bytes. An IOException
		/// becomes a MailException with FileReadErrorCode. Errors while closing are ignored, so
		/// they cannot hide the read result.
		/// </summary>
		public void LoadFromFile(string fileName)
		{
			ByteBuffer buffer = new ByteBuffer();
			FileReadStream stream = null;
			byte[] content;
			try
			{
				stream = new FileReadStream(fileName);
				byte[] chunk = new byte[DefaultBufferLength];
				int read = 0;
				while ((read = stream.Read(chunk, 0, chunk.Length)) > 0)
				{
					buffer.Append(chunk, 0, read);
				}
			}
			catch (System.IO.IOException)
			{
				throw new MailException(FileReadErrorCode, "Can't read file \"" + fileName + "\".");
			}
			finally
			{
				if (stream != null)
				{
					try
					{
						stream.Close();
					}
					catch (System.IO.IOException)
					{
					}
				}
			}
			content = buffer.ToArray();
			// When the prefix is present, decoding starts after its three bytes. For a 10-byte
			// file that means offset 3 and length 7.
			if (ByteBuffer.StartsWith(content, utf8Bom))
			{
				ParseContent(CodecUtilities.DecodeBytesRangeWithCharset(content, utf8Bom.Length, content.Length - utf8Bom.Length, GetCharset()), true);
			}
			else
			{
				ParseContent(CodecUtilities.DecodeBytesCharsetChecked(content, GetCharset()), true);
			}
		}

		/// <summary>
		/// Get, Post and Put differ only in the action code (1, 2 or 5) that ExecuteRequest passes
		/// to the base ExecuteAction.
		/// </summary>
		public override void Get(string url)
		{
			ExecuteRequest(1, url);
		}

		public override void Post(string url)
		{
			ExecuteRequest(2, url);
		}

		public override void Put(string url)
		{
			ExecuteRequest(5, url);
		}

		public bool ContainsText(string path)
		{
			return parser.PathExists(path);
		}

		public bool IsMatch(string path)
		{
			return parser.TrySelectNode(path);
		}

		/// <summary>
		/// These record accessors read the parser's container stack by position. GetRecordCount
		/// gives its size, and GetRecordAt and GetRecordText return the index and name stored at a
		/// given position.
		/// </summary>
		public int GetRecordAt(int index)
		{
			return parser.GetContainerStack().GetIndexAt(index);
		}

		public string GetRecordText(int index)
		{
			return parser.GetContainerStack().GetNameAt(index);
		}

		public int GetRecordCount()
		{
			return parser.GetContainerStack().GetSize();
		}

		private void ExecuteRequest(int action, string url)
		{
			SetUrl(url);
			ExecuteAction(action);
			// The check is an ordinal, case-sensitive substring search. "application/json;
			// charset=utf-8" passes, but "Application/JSON" throws error 10232, and in that case
			// nothing is parsed.
			if (GetRequireJsonContentType() && GetResponseContentType().IndexOf("json", StringComparison.Ordinal) < 0)
			{
				string message = "Server returned unexpected content type \"" + GetResponseContentType() + "\".";
				throw new MailException(10232, message);
			}
			// The body is decoded with TextEncoder.Decode, not with the charset that LoadFromFile
			// uses.
			ParseContent(TextEncoder.Decode(GetTransferredData()), true);
		}

		private void ParseContent(string text, bool reset)
		{
			if (reset)
			{
				parser.Reset();
			}
			parser.FeedText(text);
			// A non-empty stop path stops processing as soon as it exists in the parsed data. The
			// parser is pointed at that path, and the value read there becomes the message of a
			// MailException with code 0.
			if (stopText.Length > 0 && parser.PathExists(stopText))
			{
				parser.ValidatePath(stopText);
				throw new MailException(0, parser.GetSelectedRawValue());
			}
		}

		/// <summary>
		/// IsCompleted and SetIgnoreErrors share the parser's build-DOM flag, so setting one
		/// changes what the other reports.
		/// </summary>
		public bool IsCompleted()
		{
			return parser.GetBuildDom();
		}

		public void SetIgnoreErrors(bool value)
		{
			parser.SetBuildDom(value);
		}

		public ObjectList GetResultList()
		{
			return parser.GetSelectedLocation();
		}

		public string GetRawResult()
		{
			return parser.GetSelectedValue();
		}

		public int GetCount()
		{
			return parser.GetCurrentDepth();
		}

		public string GetValue()
		{
			return parser.GetSelectedParentValue();
		}

		public string GetFormattedOutput()
		{
			return parser.GetSelectedPath();
		}

		/// <summary>
		/// Only passes the path to parser.ValidatePath. It does not change stopText.
		/// </summary>
		public void AddStopPattern(string path)
		{
			parser.ValidatePath(path);
		}

		public string GetStatus()
		{
			return parser.GetSelectedJson();
		}

		public string GetErrorMessage()
		{
			return parser.GetSelectedRawValue();
		}

		public string GetStopText()
		{
			return stopText;
		}

		public void SetStopText(string value)
		{
			stopText = value;
		}

		public override void RaiseConnected(int code, string description)
		{
			if (events != null)
			{
				events.ReportFileInfo(code, description);
			}
		}

		public override void RaiseConnectionStatus(string eventName, int code, string description, string extra)
		{
			if (events != null)
			{
				events.ReportFileError(eventName, code, description);
			}
		}

		public override void RaiseDisconnected(int code, string description)
		{
			if (events != null)
			{
				events.ReportDirectory(code, description);
			}
		}

		public override void OnProgress(int direction)
		{
			if (events != null)
			{
				events.ReportStatusCode(direction);
			}
		}

		public override void RaiseTransfer(int direction, long bytesTransferred, int percentDone, byte[] text)
		{
			if (events != null)
			{
				events.ReportBlock(direction, bytesTransferred, percentDone, text);
			}
		}

		public override void OnFinished(int direction)
		{
			if (events != null)
			{
				events.ReportCount(direction);
			}
		}

		public override void NotifyComment(int code, string text)
		{
			if (events != null)
			{
				events.ReportPath(code, text);
			}
		}

		public override void FireHeader(string field, string value)
		{
			// Headers and cookies are forwarded only when InnerRequest is null. The other
			// forwarders have no such condition.
			if (events != null && InnerRequest == null)
			{
				events.ReportLink(field, value);
			}
		}

		public override void FireRedirect(string location, bool[] accept)
		{
			if (events != null)
			{
				events.ReportAccess(location, accept);
			}
		}

		public override void FireSetCookie(string name, string value, string expires, string domain, string path, bool secure)
		{
			if (events != null && InnerRequest == null)
			{
				events.ReportAttributes(name, value, expires, domain, path, secure);
			}
		}

		public override void FireStatus(string httpVersion, int statusCode, string description)
		{
			if (events != null)
			{
				events.ReportSize(httpVersion, statusCode, description);
			}
		}

		/// <summary>
		/// CreateDirectory, DeleteDirectory, DeleteFile and ChangeDirectory each forward the path
		/// to the owner's ReportDelete, ReportRename, ReportCreate and ReportChange respectively,
		/// as written.
		/// </summary>
		public void CreateDirectory(string path)
		{
			if (events != null)
			{
				events.ReportDelete(path);
			}
		}

		public void DeleteDirectory(string path)
		{
			if (events != null)
			{
				events.ReportRename(path);
			}
		}

		public void DeleteFile(string path)
		{
			if (events != null)
			{
				events.ReportCreate(path);
			}
		}

		public void ChangeDirectory(string path)
		{
			if (events != null)
			{
				events.ReportChange(path);
			}
		}

		public void GoUp()
		{
		}

		public void GoHome()
		{
		}
	}
}
