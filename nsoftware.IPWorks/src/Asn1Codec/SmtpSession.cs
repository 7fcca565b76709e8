/*
 * Drives an SMTP client session. Callers set message fields and recipients, then call a public
 * method such as Send, VerifyAddress or SendRawCommand, which hands an action code to StartAction.
 * StartAction marks the session busy under SyncRoot and runs EnsureConnected, which greets the
 * server, may upgrade to TLS and authenticates. It then runs the action-specific sender, quits if
 * the session was not already connected, and rethrows any background error. A send builds headers
 * through BuildHeaders, then SendEnvelope issues the envelope commands and DATA and streams the
 * dot-stuffed body plus any upload file or stream. While a queue stream is open, EnqueueMessage
 * writes those same commands to a file instead of the socket, and SendQueuedFiles later replays
 * such files over one connection; server replies, progress and EXPN results go to an owner that
 * implements IExpandEvents.
 */
using System;
using System.Runtime.InteropServices;
using Support;

namespace Asn1Codec{
	internal class SmtpSession:TransferSession{
		// Error codes
		public const int ProtocolErrorCode = 161;
		public const int ConnectionErrorCode = 162;
		public const int MissingSenderCode = 164;
		public const int MissingRecipientCode = 165;
		public const int BusyCode = 166;

		// Actions
		protected internal const int ActionNone = 0;
		/// <summary>
		/// Action codes passed to StartAction. currentAction holds one of them while an action runs
		/// and drops back to ActionNone (0) afterwards. Passing ActionNone to StartAction raises an
		/// interrupt instead of starting work.
		/// </summary>
		protected internal const int ActionConnect = 1;
		protected internal const int ActionDisconnect = 2;

		protected internal const int ActionSend = 3;		// MAIL
		protected internal const int ActionReset = 4;
		protected internal const int ActionExpand = 5;		// EXPN
		protected internal const int ActionVerify = 6;		// VRFY
		protected internal const int ActionSendAndMail = 7;	// SAML
		protected internal const int ActionSendOrMail = 8;      // SOML
		protected internal const int ActionSendOnly = 9;      // SEND
		protected internal const int ActionSendRaw = 10;      // raw command
		
		// Authentication mechanisms
		public const int AuthLogin = 0;
		/// <summary>
		/// Values compared against RetryCount in EnsureConnected to pick the AUTH exchange. Any
		/// value not listed here, such as 3 or 5, skips authentication. SetRetryCount also sets
		/// useSystemSspi when given AuthGssapi (6).
		/// </summary>
		public const int AuthCramMd5 = 1;
		public const int AuthNtlm = 2;
		public const int AuthPlain = 4;
		public const int AuthGssapi = 6;
		public const int AuthXOAuth2 = 7;

		protected internal static byte[] ServiceReadyBytes = CodecUtilities.EncodeLatin1Bytes("220");
		protected internal static byte[] OkBytes = CodecUtilities.EncodeLatin1Bytes("250");
		protected internal static byte[] StartTlsBytes = CodecUtilities.EncodeLatin1Bytes("STARTTLS\r\n");		
		
		/// <summary>
		/// DefaultPort also becomes DefaultMode in InitDefaults. With SSL mode 0, EnsureConnected
		/// switches to STARTTLS when the remote port is DefaultPort or SubmissionPort.
		/// </summary>
		protected internal const int DefaultPort = 25; 
		protected internal const int SslPort = 0x1D1; 
		protected internal const int SubmissionPort = 0x24B; 


		/// <summary>
		/// Nonzero while StartAction runs an action. It is checked and set under SyncRoot, and
		/// SendCommandWithStream reads it to decide whether replies are EXPN results.
		/// </summary>
		private int currentAction;
		private bool stopOnBccErrors;
		/// <summary>
		/// When non-null, SendEnvelope writes commands and data to this stream instead of the
		/// server, and StartAction skips EnsureConnected. It is opened and closed only around the
		/// Send call in EnqueueMessage.
		/// </summary>
		private StreamAdapter queueStream;
		private bool keepQueue;
		private int priority;
		private int importance;
		private int sensitivity;
		private IExpandEvents events;
		private bool allowEmptyTo;
		/// <summary>
		/// Line width used when folding headers. FormatHeader ignores it and uses Int32.MaxValue
		/// when foldHeaders is false.
		/// </summary>
		private int maxHeaderLength = 72;
		private bool useEhlo = true;
		private bool stopOnToErrors = true;
		private bool stopOnCcErrors = true;
		private string fromAddress = "";
		private string replyTo = "";
		private string subject = "";
		private string otherHeaders = "";
		private string messageText = "";
		private string helloName = "";
		private string rawCommand = "";
		private string userName = "";
		private string password = "";
		private string returnPath = "";
		/// <summary>
		/// Body bytes. Null means GetMessageBytes must encode messageText again; SetMessageText
		/// sets it to null to force this.
		/// </summary>
		private byte[] messageBytes = EmptyBytes.NoBytes;
		private string returnReceiptTo = "";
		private string dispositionNotificationTo = "";
		/// <summary>
		/// "*" means BuildHeaders(true) generates the Date value. The result is kept in
		/// generatedDate, so later header builds without generation reuse it.
		/// </summary>
		private string dateHeader = "*";
		private string generatedDate = "";
		/// <summary>
		/// Same "*" rule as dateHeader. The generated id is kept in generatedMessageId and reused
		/// until the next send regenerates it.
		/// </summary>
		private string messageId = "*";
		private string generatedMessageId = "";
		/// <summary>
		/// Holds To, Cc and Bcc entries in one list, told apart by NamedAddress kind 0, 1 and 2.
		/// ExpandAddress, VerifyAddress and SendVerify also reuse it for a single entry.
		/// </summary>
		private ObjectList recipients = new ObjectList();
		private ObjectList headers = new ObjectList();
		private string headersString = "";
		private bool foldHeaders = true;
		private bool sendRset = true;
		private string authorizationIdentity = "";
		private string messageIdAlgorithm = "SHA1";

		/// <summary>
		/// Last chunk handed to OnData, decoded as Latin-1 when the TransferText option is queried.
		/// </summary>
		protected internal byte[] TransferBytes = EmptyBytes.NoBytes;		

		/// <summary>
		/// When the owner does not implement IExpandEvents, events stays null and every override
		/// below that forwards to it does nothing.
		/// </summary>
		public SmtpSession(object owner, object state):base(owner, state) {
			if(owner is IExpandEvents) {
				events = (IExpandEvents)owner;
			}
			InitDefaults();
		}
		// Restores all settings to their defaults.
		public override void Reset() {
			InitDefaults();
		}
		/// <summary>
		/// Also run by Reset, so the field initialisers above and these assignments must stay in
		/// step. recipients and headers get fresh lists instead of being cleared, so a list
		/// returned earlier by GetRecipients or GetHeaders is no longer the live one.
		/// </summary>
		private void InitDefaults() {
			currentAction = 0;
			maxHeaderLength = 72;
			useEhlo = true;
			stopOnToErrors = true;
			stopOnCcErrors = true;
			stopOnBccErrors = false;
			fromAddress = "";
			replyTo = "";
			subject = "";
			otherHeaders = "";
			messageText = "";
			helloName = "";
			rawCommand = "";
			userName = "";
			password = "";
			returnPath = "";
			queueStream = null;
			keepQueue = false;
			messageBytes = EmptyBytes.NoBytes;
			returnReceiptTo = ""; 
			dispositionNotificationTo = "";
			priority = 0;
			importance = 0;
			sensitivity = 0;
			dateHeader = "*";
			generatedDate = "";
			messageId = "*";
			generatedMessageId = "";
			allowEmptyTo = false;
			recipients = new ObjectList();
			headers = new ObjectList();
			headersString = "";
			foldHeaders = true;
			sendRset = true;
			authorizationIdentity = "";
			messageIdAlgorithm = "SHA1";
			SetCustomData(EmptyBytes.CrLfBytes);
			
			// A MailException from the buffer size or port setter is swallowed so the reset always
			// completes. ResetMessageFields and DefaultMode still run.
			try {
				SetInBufferSize(4096);
				SetRemotePort(DefaultPort);
			} catch(MailException) {
			}
			ResetMessageFields();
			DefaultMode = DefaultPort;
		}
		/// <summary>
		/// A value of 6 (AuthGssapi) also sets useSystemSspi. Choosing another mechanism later does
		/// not clear that flag.
		/// </summary>
		public override void SetRetryCount(int value) {
			if(value == 6) {
				useSystemSspi = true;
			}
			base.SetRetryCount(value);
		}
		/// <summary>Gets/sets attributes of the class.</summary>
		protected internal override string ApplyOption(PropertyRequest request) {
			if(request.Matches("KeepQueue")) {
				if(request.IsQuery()) {
					return keepQueue.ToString() ?? "";
				}
				else {
					keepQueue = request.GetBool();
					return "";
				}
			} else if(request.Matches("MaxHeaderLength")) {
				if(request.IsQuery()) {
					return(GetMaxHeaderLength()) + "" ?? "";
				}
				else {
					SetMaxHeaderLength(request.GetInt());
					return "";
				}
			} else if(request.Matches("AllowEmptyTo")) {
				if(request.IsQuery()) {
					return GetAllowEmptyTo().ToString() ?? "";
				}
				else {
					SetAllowEmptyTo(request.GetBool());
					return "";
				}
			} else if(request.Matches("Hello")) {
				if(request.IsQuery()) {
					return GetHelloName() ?? "";
				}
				else {
					SetHelloName(request.GetValue());
					return "";
				}
			} else if(request.Matches("StopOnBccErrors")) {
				if(request.IsQuery()) {
					return stopOnBccErrors.ToString() ?? "";
				}
				else {
					stopOnBccErrors = request.GetBool();
					return "";
				}
			} else if(request.Matches("StopOnToErrors")) {
				if(request.IsQuery()) {
					return stopOnToErrors.ToString() ?? "";
				}
				else {
					stopOnToErrors = request.GetBool();
					return "";
				}
			} else if(request.Matches("StopOnCcErrors")) {
				if(request.IsQuery()) {
					return stopOnCcErrors.ToString() ?? "";
				}
				else {
					stopOnCcErrors = request.GetBool();
					return "";
				}
			} else if(request.Matches("OtherHeaders")) {
				if(request.IsQuery()) {
					return GetOtherHeaders();
				}
				else {
					SetOtherHeaders(request.GetValue());
					return "";
				}
			} else if(request.Matches("ReturnPath")) {
				if(request.IsQuery()) {
					return GetReturnPath();
				}
				else {
					SetReturnPath(request.GetValue());
					return "";
				}
			} else if(request.Matches("FoldHeaders")) {
				if(request.IsQuery()) {
					return foldHeaders.ToString() ?? "";
				}
				else {
					foldHeaders = request.GetBool();
					return "";
				}
			} else if(request.Matches("AuthorizationIdentity")) {
				if(request.IsQuery()) {
					return authorizationIdentity ?? "";
				}
				else {
					authorizationIdentity = request.GetValue();
					return "";
				}
			} else if(request.Matches("MessageIdAlgorithm")) {
				if(request.IsQuery()) {
					return messageIdAlgorithm;
				}
				else {
					messageIdAlgorithm = request.GetValue();
					return "";
				}
					
			} else if(request.Matches("SendRSET")) {
				if(request.IsQuery()) {
					return sendRset.ToString() ?? "";
				}
				else {
					sendRset = request.GetBool();
					return "";
				}
			} else if(request.Matches("MessageHeadersString")) { // read-only
				if(request.IsQuery()) {
					return GetHeadersString();
				}
			}else if(request.Matches("TransferText")) { // read-only
				if(request.IsQuery()) {
					return CodecUtilities.DecodeLatin1Bytes(TransferBytes);
				}
			}
			return base.ApplyOption(request);
		}

		/// <summary>Connects to the mail server.</summary>
		public void Connect() {
			StartAction(1);
		}
		/// <summary>Disconnects from the mail server.</summary>
		public override void Disconnect() {
			StartAction(2);
		}
		/// <summary>Asks the server to expand the given address (EXPN).</summary>
		public void ExpandAddress(string address) {
			// Replaces every recipient with one To entry, because SendExpand sends the joined To
			// list. Earlier To, Cc and Bcc values are lost.
			recipients.Clear();
			recipients.Add(new NamedAddress("",address,"",0));
			StartAction(5);
		}
		/// <summary>Sends the messages found in the queue directory once.</summary>
		public void SendQueuedFiles(string queueDir) {
			FilePath dir = new FilePath(queueDir);
			string[] files;
			queueDir = dir.GetAbsolutePath();
			// A path that is not a directory fails with code 202 before any connection is made.
			if(!dir.IsDirectory()) {
				string message = "Could not find QueueDir \""+queueDir+"\".";
				throw new MailException(202, message);
			}
			files = dir.ListSelected(new QueuedFileFilter());
			// An empty selection returns before connecting. Otherwise every selected file goes
			// over one connection, and the first file that throws stops the loop.
			if(files.Length == 0) return;
			try {
				EnsureConnected();
				for(int i = 0; i<files.Length; i++) {
					SendQueuedFile(queueDir, files[i]);
				}
			} finally {
				// Quit runs even when a file fails, so the connection is closed before
				// ThrowKeptError raises any error kept during the run.
				Quit();
				ThrowKeptError();
			}
			
		}
		/// <summary>
		/// Claims the file by renaming it to .sending before reading it. Afterwards it is renamed
		/// to .sent when KeepQueue is on, deleted otherwise, or renamed to .failed if anything
		/// threw before the final reply. Example: /q/m1.queued becomes /q/m1.sending, then
		/// /q/m1.sent.
		/// </summary>
		private void SendQueuedFile(string dir, string fileName) {
			string path;
			ResetSession();
			FilePath file = null;
			FileStreamOpener reader = null;
			// Adds the separator so that directory and file name join into one path.
			if (!dir.EndsWith(Support.FilePath.Separator)) {
				dir+=Support.FilePath.Separator;
			}
			path = dir + fileName;
			string baseName = CodecUtilities.SubstringRange(path, 0, path.LastIndexOf("."));
			bool sent = false;
			try {
				file = new FilePath(path);
				if(!file.RenameTo(new FilePath(baseName + ".sending"))) {
					throw new MailException(WriteError, "Could not create file \""+baseName+".sending\".");
				}
				file  = new FilePath(baseName + ".sending");
				reader = new FileStreamOpener(file.GetAbsolutePath(), "r");
				
				// RSET clears any transaction left by a previous file on the same connection.
				if(sendRset) SendCommand("RSET");
				string line = "";
				// Each string the reader returns is sent as a command until one is empty or equals
				// DATA. The rest of the file is then streamed unchanged as message data.
				while ((line = reader._B1A()).Length > 0) {
					SendCommand(line);
					if(line.Equals("DATA")) break;
				}
				// An OutBufferSize of 0 falls back to a 65536-byte buffer.
				byte[] buffer = new byte[(GetOutBufferSize() == 0 ? 65536 : GetOutBufferSize())];
			
				int read = 0;
				OnProgress(0);
				while ((read = reader._aQA(buffer, 0, buffer.Length)) > 0) {
					SendFrame(buffer, 0, read, 2);
				}
				OnFinished(0);
				// A null command logs nothing. The reply that follows the copied data is still
				// read and checked, so a rejection leaves sent false.
				SendCommand(null);
				sent = true;
			} catch(System.IO.IOException){
				// sent stays false here, so the finally block renames the file to .failed.
				throw new MailException(ErrorRead, "Could not read file.");
			} finally {
				try
				{
					if (reader != null) {
						reader.Close();
					}
				}
				catch (System.IO.IOException)
				{
				}
				// file now names the .sending copy, so the rename or delete below acts on the
				// claimed file.
				if(sent) {
					if(keepQueue) {
						if(!file.RenameTo(new FilePath(baseName + ".sent"))) {
							throw new MailException(WriteError, "Could not create file \""+baseName+".sent\".");
						}
					} else if(!file.Delete()) {
						throw new MailException(ErrorWrite, "Could not delete file \""+baseName+".sending\".");
					}
				} else {
					if(!file.RenameTo(new FilePath(baseName + ".failed"))) {
						throw new MailException(WriteError, "Could not create file \""+baseName+".failed\".");
					}
				}
			}
		}
		/// <summary>Writes the current message to the given file and renames it to a queued file.</summary>
		public string EnqueueMessage(string fileName) {
			FilePath file = null;
			file = Support.FilePath.Of(fileName);
			string path = file.GetAbsolutePath();
			try {
				// Send runs while queueStream is open, so SendEnvelope writes the envelope and
				// data into the file at fileName instead of sending them, and StartAction does not
				// connect.
				OpenQueueStream(path);
				Send();
			} finally {
				CloseQueueStream();
			}
			string queuedName = CodecUtilities.SubstringRange(path, 0, path.LastIndexOf("."));
			int attempt = 0;
			// Tries base.queued, then base_0.queued, base_1.queued and so on, and stops once
			// suffix 9999 has been tried. Example: /q/m.tmp becomes /q/m.queued, or /q/m_0.queued
			// if the first rename fails.
			while(!file.RenameTo(new FilePath(queuedName + ".queued"))) {
				if(attempt >= 10000) {
					break;
				}
				queuedName = CodecUtilities.SubstringRange(path, 0, path.LastIndexOf(".")) + "_" + (attempt++);
			}
			// If a file still exists at the original path, that path is returned. Otherwise the
			// last .queued name tried is returned.
			return file.FileExists() ? file.GetAbsolutePath() : new FilePath(queuedName + ".queued").GetAbsolutePath();
		}
		/// <summary>This method resets the component state.</summary>
		public void ResetSession5() {
			// Through ActionReset this runs ResetMessageFields, which clears message fields and
			// recipients. Connection, authentication and option settings are left alone.
			StartAction(4);
		}
		/// <summary>Sends the current message.</summary>
		public virtual void Send() {
			StartAction(3);
		}
		/// <summary>Sends the current message with a SAML (Send and Mail) command.</summary>
		public void SendAndMail() {
			StartAction(7);
		}
		/// <summary>Sends the current message with a SEND (Send) command.</summary>
		public void SendToTerminals() {
			StartAction(9);
		}
		/// <summary>Sends the current message with a SOML (Send or Mail) command.</summary>
		public void SendOrMail() {
			StartAction(8);
		}
		/// <summary>Checks to see if the address provided is valid to send to the server. Uses the VRFY command as defined in RFC821.</summary>
		public void VerifyAddress(string address) {
			recipients.Clear();
			recipients.Add(new NamedAddress("",address,"",0));
			StartAction(6);
		}
		/// <summary>Sets the stream whose contents are sent as the message body.</summary>
		public void AttachStream(StreamAdapter stream) {
			SetUploadStream(stream);
			// A non-null stream clears FileName, so only one upload source stays set.
			if(UploadStream != null) {
				FileName = "";
			}
		}
		
		/// <summary>
		/// Unlike SendCommand, this logs the line and one reply without checking the reply code, so
		/// a failure reply does not throw. It is used to answer a failed XOAUTH2 challenge.
		/// </summary>
		private void SendAndLog(string line) {
			OnMessage(0, line);
			SendCommand(line, CrLfText);
			OnMessage(1, ResponseText);
		}
		/// <summary>Sends a command and reads the reply.</summary>
		internal void SendCommand(string command) {
			SendCommandWithStream(command, null);
		}
		/// <summary>
		/// With a target stream, the command is only written as UTF-8 plus CRLF and no reply is
		/// read. Otherwise replies are read and judged by their first digit: 1xx is skipped, 2xx
		/// ends the wait unless the fourth character is '-', 3xx ends it, and anything else, or an
		/// empty reply, throws ProtocolErrorCode.
		/// </summary>
		internal void SendCommandWithStream(string command, StreamAdapter target) {
			if (command!=null){
				OnMessage(0, command);
				
			}
			if (target!=null) {
				try {
					target.WriteAll(CodecUtilities.EncodeUtf8Bytes(command + CrLfText));
				} catch (System.IO.IOException ex) {
					throw new MailException(ErrorWrite, ex.Message);
				}
			} else {
				SendCommand(command,CrLfText);
				bool failed = false;
				while(true) {
					OnMessage(1,ResponseText);
					int length = ResponseText.Length;
					if(length >0) {
						switch(ResponseText[0]) {
							case '1':
								break;
							case '2':
								if(length > 3) {
									if(currentAction == ActionExpand) {
										OnExpand(CodecUtilities.SubstringFrom(ResponseText,4));
									}
									if(ResponseText[3] == '-') {
										break;
									}
								}
								return;
							case '3':
								return;
							case '4':
							case '5':
							default:
								failed = true;
								break;
						}
					} else failed = true;
					if(failed) throw new MailException(ProtocolErrorCode,"SMTP protocol error. "+ResponseText+".");
					// Fetches the next reply line for the next pass of the loop.
					ReceiveResponse();
				}
			}
		}
		private void SendHello(string name) {
			// If EHLO fails with any exception, HELO is tried once and its own failure propagates.
			if(useEhlo) {
				try {
					SendCommand("EHLO "+name);
				} catch(Exception) {
					SendCommand("HELO "+name);
				}
			} else {
				SendCommand("HELO "+name);
			}
		}
		private string ExtractAddress(string value) {
			int start = value.IndexOf('<') + 1;
			int end = value.IndexOf('>');
			if(end == -1) {
				end = value.Length;
			}
			if(end - start > 256) {
				end = start + 256;
			}
			return CodecUtilities.SubstringRange(value, start, end);
		}
		// Parses the header text into a list.
		private ObjectList ParseHeaders(string headerText) {
			ObjectList list = new ObjectList();
			HeaderParser.ParseHeaderList(list, headerText);
			return list;
		}
		public ObjectList GetHeaders() {
			// No new Date or Message-Id is generated here, so those headers appear only after a
			// send has generated them or when they are set explicitly.
			BuildHeaders(false);
			return headers;
		}
		public string GetHeadersString() {
			BuildHeaders(false);
			return headersString;
		}
		private string FormatHeader(string head, string value, bool fold) {
			// fold selects EncodeHeaderFolded, which the address and subject headers use. Date,
			// Message-Id and Content-Type pass false and are encoded as one string. Turning
			// foldHeaders off lifts the limit to Int32.MaxValue in both cases.
			int maxLength = foldHeaders ? maxHeaderLength : System.Int32.MaxValue;
			if(fold)
				return TextEncoder.EncodeHeaderFolded(head, value, maxLength);
			else
				return TextEncoder.EncodeHeader(head + value, maxLength); // no fold
		}
		private string GenerateMessageId() {
			// The length passed to GenerateIdWithLength depends on MessageIdAlgorithm, compared
			// without regard to case: 6 for md5, 15 for sha256, and 7 for SHA1 or any other value.
			// The id is combined with fromAddress and wrapped in angle brackets.
			int length = 7;
			if( CodecUtilities.EqualsIgnoreCase("md5", messageIdAlgorithm)) {
				length = 6;
			} else if(CodecUtilities.EqualsIgnoreCase("sha256", messageIdAlgorithm)) {
				length = 15;
			}
			return "<" + IdGenerator.NormalizeEmail(IdGenerator.GenerateIdWithLength(this, length), fromAddress) + ">";
			 
		}
		
		/// <summary>
		/// generate=true, passed only by SendMessage, creates fresh Date and Message-Id values
		/// where they are "*". false reuses earlier generated ones. The result is stored both as
		/// headersString and as the parsed headers list.
		/// </summary>
		public void BuildHeaders(bool generate) {
			// OtherHeaders that start with CRLF replace the whole built header; the text after
			// those two characters is used as it is.
			if(GetOtherHeaders().StartsWith(CrLfText)) {// Use OtherHeaders as the full message header
			    headersString = CodecUtilities.SubstringFrom(GetOtherHeaders(), 2);
			    headers = ParseHeaders(headersString);
			} else {
				TextBuilder builder = new TextBuilder();
				// Headers are emitted in a fixed order: To, From, Content-Type, Subject, Reply-To,
				// Date, Message-Id, Cc, the receipt headers, Priority, Importance, Sensitivity,
				// then OtherHeaders. Bcc addresses never appear.
				string to = GetToAddresses();
				if(to.Length > 0) {
					builder.Append(FormatHeader("To: ", to, true) + CrLfText);
				}
				if(fromAddress.Length > 0) {
					builder.Append(FormatHeader("From: ", fromAddress, true) + CrLfText);
				}
				if(TextEncoder.GetEncodingName().Length > 0) {
					int contentTypeIndex = GetOtherHeaders().ToLower().IndexOf("content-type:");
					// Content-Type is added only when OtherHeaders has none at the start of a
					// line. Example: for "X-A: 1\r\nContent-Type: text/html" the match at 8
					// follows the CRLF at 6, and 6+2 == 8, so nothing is added. A match inside
					// "X-Content-Type:" is not at a line start, so one is added.
					if(contentTypeIndex == -1 || (contentTypeIndex > 0 && GetOtherHeaders().LastIndexOf(CrLfText, contentTypeIndex) + 2 != contentTypeIndex )) {
						// There is no Content-Type in the other headers.
						builder.Append(FormatHeader("Content-Type: ", "text/plain; charset=" + TextEncoder.GetEncodingName(), false) + CrLfText);
					}
				}
				if(subject.Length > 0) {
					builder.Append(FormatHeader("Subject: ",subject,true) + CrLfText);
				}
				if(replyTo.Length > 0) {
					builder.Append(FormatHeader("Reply-To: ",replyTo,true) + CrLfText);
				}
				
					string dateValue = "";
				// With "*" and no generation, an earlier generated date is reused, or the header
				// is left out if none exists yet.
				if(dateHeader.Equals("*")) {
					if(generate) generatedDate = DateTimeHelper.FormatNowRfc();
					if(generatedDate.Length > 0) {
						dateValue = generatedDate;
					}
				}
				else {
					dateValue = dateHeader;
				}
				if(dateValue.Length > 0) {
					builder.Append(FormatHeader("Date: ",dateValue,false) + CrLfText);
				}
					
					string id = "";
				if(messageId.Equals("*")) {
					if(generate) generatedMessageId = GenerateMessageId();
					if(generatedMessageId.Length > 0) {
						id = generatedMessageId;
					}
				} else {
					id = messageId;
				}
				if(id.Length>0) {
					builder.Append(FormatHeader("Message-Id: ",id,false) + CrLfText);
				}
				string cc = GetCcAddresses();
				if(cc.Length > 0) {
				  	builder.Append(FormatHeader("Cc: ", cc,true) + CrLfText);
				}
				if(returnReceiptTo.Length > 0) {
					builder.Append("Return-Receipt-To: " + returnReceiptTo + CrLfText);
				}
				if(dispositionNotificationTo.Length > 0) {
					builder.Append("Disposition-Notification-To: " + dispositionNotificationTo + CrLfText);
				}
				// priority, importance and sensitivity map 1 to 3 onto the fixed texts below. 0,
				// or any other value, adds nothing.
				switch(priority) {
					case 1:
						builder.Append("Priority: Normal\r\n");
						break;
					case 2:
						builder.Append("Priority: Urgent\r\n");
						break;
					case 3:
						builder.Append("Priority: Non-Urgent\r\n");
						break;
				}
				switch(importance) {
					case 1:
						builder.Append("Importance: High\r\n");
						break;
					case 2:
						builder.Append("Importance: Normal\r\n");
						break;
					case 3:
						builder.Append("Importance: Low\r\n");
						break;
				}
				switch(sensitivity) {
					case 1:
						builder.Append("Sensitivity: Personal\r\n");
						break;
					case 2:
						builder.Append("Sensitivity: Private\r\n");
						break;
					case 3:
						builder.Append("Sensitivity: Company-Confidential\r\n");
						break;
				}
				if(GetOtherHeaders().Length > 0) {
					// OtherHeaders is appended last, unfolded and with no CRLF added here.
					builder.Append(GetOtherHeaders());
				}
				// The string contains the full header.
				 headersString = builder.GetText();
				 headers = ParseHeaders(headersString);

			}
			
		}
		// Sends the SMTP envelope and the message data.
		private void SendEnvelope(string verb) {
			// Both checks run before any command is sent. A From is required, and at least one To
			// entry (kind 0) is required unless AllowEmptyTo is set; Cc or Bcc alone does not
			// count.
			if(fromAddress.Length == 0) {
				throw new MailException(MissingSenderCode,"Please specify a sender (From).");
			}
			bool hasTo = false;
			for(int i = 0; i < recipients.GetCount(); i++) {
				if(GetRecipient(i).GetKind() == 0) {
					hasTo = true;
					break;
				}
			}
			if(!hasTo && ! allowEmptyTo) {
				throw new MailException(MissingRecipientCode,"Please specify a recepient (To).");
			}
			// No RSET is written into a queue file, because SendQueuedFile sends its own RSET when
			// it replays the file.
			if(queueStream == null && sendRset) {
				SendCommand("RSET");
			}
			SendCommandWithStream(verb + " FROM:<" + ExtractAddress(returnPath.Length > 0 ? returnPath : fromAddress) + ">", queueStream);
			for (int i = 0; i < recipients.GetCount(); i++) {
				NamedAddress recipient = GetRecipient(i);
				// Entries with an empty address are skipped. A rejected RCPT is reported and
				// sending goes on only when the StopOn*Errors option for that entry's kind is off;
				// otherwise the exception ends the send before DATA.
				if(recipient.GetAddress().Length != 0) {
					try {
						string note = (recipient.GetNote().Length > 0 ? " " + recipient.GetNote() : "" );
						SendCommandWithStream("RCPT TO:<" + recipient.GetAddress() + ">" + note, queueStream);
					} catch(MailException ex) {
						if((recipient.GetKind() == 0 && ! stopOnToErrors) || (recipient.GetKind() == 1 && ! stopOnCcErrors) || (recipient.GetKind() == 2 && ! stopOnBccErrors)) {
							ReportInboundError(ex);
						} else {
							throw ex;
						}
					}
				}
			}
			SendCommandWithStream("DATA", queueStream);
			SendStringTo(GetHeadersString() + CrLfText, queueStream);
			byte[] body = GetMessageBytes();
			long uploadSize = GetUploadSize();
			long totalSize = (uploadSize + body.Length);
			// An attached stream is sent only when GetUploadSize reports 0 and its base stream is
			// readable. The progress total counts only the body bytes and any sized upload.
			bool sendStream = uploadSize == 0 && UploadStream != null && (UploadStream.BaseStream != null ? UploadStream.BaseStream.CanRead : false);
			if(totalSize != 0 || sendStream) {
				ProgressTrackers[0].Total = totalSize; 
				BytesTransferred = 0;
				OnProgress(0);
				ByteBuffer buffer = new ByteBuffer().Append(body);
				// Only the in-memory body goes through DotStuffBody here; the file and the stream
				// are sent through their own methods.
				SendDataTo(MimeHeaderEncoder.DotStuffBody(buffer).ToArray(), 2, queueStream );
				if(uploadSize != 0) {
					SendFileTo(FileName, 2, 1, false, queueStream);
				}
				if(sendStream) {
					try {
						SendStreamTo(UploadStream, 2, 1, false, queueStream);
					} catch(Exception) {}
				}
				
				OnFinished(0);
			}
			// The CRLF followed by the "." command forms the end-of-data line. The reply to "." is
			// checked like any other.
			SendStringTo(CrLfText, queueStream);		  // send crlf
			SendCommandWithStream(".", queueStream);
		}
		// Builds the headers and sends the message with the command for the action.
		private void SendMessage(int action) {
			// Headers are built with generate=true, so each send with a "*" Date or Message-Id
			// gets fresh values. Codes other than the four send actions send nothing.
			BuildHeaders(true);
			switch(action) {
				case 8: 
					SendEnvelope("SOML");
					break;
				case 7:
					SendEnvelope("SAML");
					break;
				case 9:
					SendEnvelope("SEND");
					break;
				case 3:
					SendEnvelope("MAIL");
					break;
				default:
					break;
			}
		}
		// Sends the EXPN command.
		private void SendExpand() {
			SendCommand(TextEncoder.EncodeHeaderFolded("EXPN ",GetToAddresses(),maxHeaderLength));
		}
		// Sends the VRFY command.
		private void SendVerify() {
			SendCommand(TextEncoder.EncodeHeaderFolded("VRFY ",GetToAddresses(),maxHeaderLength));
			// After VRFY, recipients holds one To entry with the last reply line, code included,
			// so GetToAddresses then returns the server's answer.
			recipients.Clear();
			recipients.Add(new NamedAddress("",ResponseText,"",0));
		}
		// Clears the message fields so the class may be used for another message.
		protected internal virtual void ResetMessageFields() {
			// Connection, authentication and option fields are left as they are.
			fromAddress = replyTo = subject = otherHeaders = messageText = FileName = dispositionNotificationTo = returnReceiptTo = returnPath = generatedDate = generatedMessageId = "";
			dateHeader = messageId = "*";
			sensitivity = importance = priority = 0;
			recipients.Clear();
		}
		internal override void UpdateState() {
			sslModeResolved = 3;	// SMTP

		}

		private void EnsureConnected() {
			// Does nothing when already connected. Otherwise it opens the connection with the
			// chosen SSL handling, reads the greeting, sends EHLO or HELO and authenticates; any
			// MailException on the way triggers Quit before the error is rethrown.
			if(! IsConnected2())  {
				string hello = helloName;

				if (helloName.Length == 0) {
				    // An empty Hello falls back to the local host name.
				    hello = SystemUtil.GetHostName();
				}
				OnMessage(2,"Connecting to mail server.");
				Disconnect2();
				bool greeted = false;
				try {
					int sslMode = GetSslMode();
					// SSL mode 0 on DefaultPort or SubmissionPort is treated as mode 2: greet in
					// plain text, send STARTTLS, then start TLS. On any other port, mode 0 calls
					// StartSslDefault before the greeting.
					if(sslMode == 0 && (GetRemotePort() == DefaultPort || GetRemotePort() == SubmissionPort)) {
						sslMode = 2;
					}
					switch(sslMode) {
						case 0:
							StartSslDefault();
							break;
						case 2:
							SendCommand(null);
							greeted = true;
							SendHello(hello);
							SendCommand("STARTTLS");
							StartSslDefault();
							break;
							
						case 1:
							StartSslDefault();
							break;
						default:
							break;
					}
					// In mode 2 the plain greeting was already read, so only the other modes read
					// it here. EHLO or HELO is then sent again, over the secured connection in
					// mode 2.
					if(!greeted) {
						SendCommand(null);
					}
					SendHello(hello);
					// encoder turns the user name and password into the single-line encoded values
					// sent for AUTH LOGIN. No other case uses it.
					ByteStream encoder = new ByteStream(null, SyncRoot); 
					encoder.SetFormat(1);
					encoder.SetLineBreaks(false);
					switch(RetryCount) {
						case 0:
							// AUTH LOGIN is skipped, not refused, when either credential is empty;
							// the other mechanisms run regardless.
							if(userName.Length > 0 && password.Length > 0) { // A blank user name or password means no authentication.
								SendCommand("AUTH LOGIN");
								encoder.SetDecodedData(CodecUtilities.EncodeUtf8Bytes(userName));
								encoder.PerformAction(2);
								SendCommand(CodecUtilities.DecodeLatin1Bytes(encoder.GetEncodedData()));
								encoder.SetDecodedData(CodecUtilities.EncodeUtf8Bytes(password));
								encoder.PerformAction(2);
								SendCommand(CodecUtilities.DecodeLatin1Bytes(encoder.GetEncodedData()));
							}
							break;
						case 1: {
							SendCommand("AUTH CRAM-MD5");
							// The challenge is the reply text after its first space, passed to
							// ComputeHmacMd5 as UTF-8 bytes.
							string challenge = CodecUtilities.SubstringFrom(ResponseText,ResponseText.IndexOf(" ")+1);
							string response = CodecUtilities.DecodeLatin1Bytes(ComputeHmacMd5(CodecUtilities.EncodeUtf8Bytes(challenge), userName, password));
							SendCommand(response);
							break;
						}
						case 2: {
							SendCommand("AUTH NTLM " + AuthToken("NTLM",userName,password,GetRemoteHost(),"")); // The first response gets the challenge.
							// The second NTLM step passes the challenge starting at the space, so
							// the text handed to AuthToken keeps a leading space.
							SendCommand(AuthToken("NTLM",userName,password,GetRemoteHost(),CodecUtilities.SubstringFrom(ResponseText,ResponseText.IndexOf(" "))));
							break;
						}
						case 6: {
							String servicePrincipal = GetServicePrincipalName();
							if(servicePrincipal == null || servicePrincipal.Length == 0)
								servicePrincipal = "SMTP/" + GetRemoteHost();
							SendCommand("AUTH GSSAPI " + AuthToken("Kerberos",userName,password,servicePrincipal,"")); // The first response gets the challenge.
							// The reply text after its first space is handed to
							// SecurityLayerResponse, together with the user name.
							SendCommand(SecurityLayerResponse(CodecUtilities.SubstringFrom(ResponseText,ResponseText.IndexOf(" ")+1),userName));
							break;
						}
						case 7: {
							BearerAuthMechanism bearer = new BearerAuthMechanism();
							bearer.SetSecurityLayer(1);
							SendCommand("AUTH XOAUTH2 " + bearer.BuildResponse(userName, password, authorizationIdentity));
							// on error, send an empty response
							if (ResponseText.StartsWith("334 ")) {
								string details;
								details = CodecUtilities.SubstringFrom(ResponseText, 4);
								details = details.Trim();
								details = CodecUtilities.DecodeLatin1Bytes(CodecUtilities.Base64ToBytes(details));
								SendAndLog(CrLfText);
								throw new MailException(ProtocolErrorCode, "SMTP protocol error.  Invalid SASL XOAUTH2 credentials. " + details + ".");
							}
							break;
						}
						case 4: {
							PlainAuthMechanism plain = new PlainAuthMechanism();
							plain.SetSecurityLayer(1);
							SendCommand("AUTH PLAIN " + plain.BuildResponse(userName, password, authorizationIdentity));
							break;
						}
					}
				}catch(MailException e) {
					// Quit runs before the rethrow so that a failed greeting or login does not
					// leave the connection open for the next action.
					Quit();
					throw e;
				}
			}
		}
		// Sends QUIT and closes the connection.
		private void Quit() {
			// Failures of QUIT and of closing are both ignored, so this can run from finally
			// blocks without replacing the error in flight.
			if(IsConnected2()) {
				try {
					OnMessage(2,"Forcing disconnection from SMTP server.");
					SendCommand("QUIT");
				} catch(Exception) {
				}
				try {
					ConnectInternal( false);
				} catch(Exception) {}
			}
		}
		internal override void ResetSession() {
			base.ResetSession();
		}
		public virtual bool IsIdle() {
			return currentAction == 0;
		}

		/// <summary>Initiates an action. Valid arguments are the Action constants above.</summary>
		protected internal void StartAction(int action) {
			bool stayConnected;
			if(action == 0) {
				RaiseInterrupt();
				return;
			}
			// The busy check and the setting of currentAction happen under one lock, so two
			// threads cannot both start; the second caller gets BusyCode.
			lock(SyncRoot) {
				if(currentAction != 0) {
					throw new MailException(BusyCode, "Busy performing current action.");
				}
				ResetSession();
				currentAction = action;
			}
			// An action started while connected, or Connect itself, leaves the connection open;
			// otherwise the finally block quits. Example: VerifyAddress on a fresh session
			// connects, verifies, then disconnects.
			stayConnected = IsConnected2() || action == ActionConnect;

			try { 
				switch(action) {
					case ActionSend:
					case ActionSendAndMail:
					case ActionSendOrMail:
					case ActionSendOnly:
						// While a queue stream is open, nothing connects and SendEnvelope writes
						// to the file.
						if(queueStream == null) EnsureConnected();
						SendMessage(action);
                        break;
					case ActionConnect:
						EnsureConnected();
						break;
					case ActionDisconnect:
						Quit();
						break;
					case ActionReset: 
						ResetMessageFields();
						break;
					case 5:
						EnsureConnected();
						SendExpand(); 
						break;
					case ActionVerify: 
						EnsureConnected();
						SendVerify(); 
						break;
					case ActionSendRaw:
						EnsureConnected();
						if (rawCommand.Length > 0) {
							SendCommand(rawCommand);
						}
						break;
				}
                
			} finally {
				// A background error is rethrown after the optional Quit; code 201 also closes the
				// connection first. The inner finally resets currentAction, so the session is idle
				// again whether or not an error is thrown.
				MailException error = BackgroundError;
				if(! stayConnected) {
					Quit();
				}
				lock (SyncRoot) {
					try {
						if (error != null) {
							if (error.ErrorCode() == 201) {
								ConnectInternal(false);
							}
						throw error;
					}
					} finally {
						currentAction = 0;
					}
				}
				// Reached only when no background error was thrown.
				ThrowKeptError();

			}
		}


		public virtual int GetCurrentAction() {
			return currentAction;
		}
		public NamedAddress GetRecipient(int index) {
			EnsureRecipient(index);
			return (NamedAddress)(recipients.GetItem(index));
		}
		internal void EnsureRecipient(int index) {
			// Indexes outside 0 to count-1 throw 202. An existing null slot is filled with an
			// empty NamedAddress, so GetRecipient never returns null.
			if(index < 0 || index >= recipients.GetCount()) {
				throw new MailException(202, "Invalid MessageRecipientIndex");
			}
			if(recipients.GetItem(index) == null) {
				recipients.SetItem(new NamedAddress(), index);
			}
		}
		public ObjectList GetRecipients() {
			return recipients;
		}
		/// <summary>Sets the user name used for authentication.</summary>
		public void SetUserName7(string value) {
			userName = (value != null ? value : "");
		}
		/// <summary>Gets the user name used for authentication.</summary>
		public string GetUserName8() {
			return userName;
		}
		/// <summary>Sets the password used for authentication.</summary>
		public void SetPassword(string value) {
			password = (value != null ? value : "");
		}
		/// <summary>Gets the password used for authentication.</summary>
		public string GetPassword() {
			return password;
		}
		/// <summary>Gets the mail server.</summary>
		public string GetHostName() {
			return GetRemoteHost();
		}
		/// <summary>Sets the mail server.</summary>
		public void ConnectTo(string host) {
			try {
				SetRemoteHost(host);
			} catch(MailException ex) {
				throw ex;
			}
		}
		/// <summary>Gets the mail server port.</summary>
		public int GetPort7() {
			return GetRemotePort();
		}
		/// <summary>Sets the mail server port.</summary>
		public void SetPort6(int port) {
			SetRemotePort(port);
		}
		/// <summary>Gets the From field.</summary>
		public string GetFromAddress() {
			return fromAddress;
		}
		/// <summary>Sets the From field to the argument.</summary>
		public void SetFromAddress(string value) {
			fromAddress = (value != null ? value : "");
		}
		/// <summary>Sets the To field to the argument.</summary>
		public void SetToAddresses(string value) {
			// Kind 0 marks To entries in the shared recipients list; the Cc and Bcc setters use 1
			// and 2.
			AddressListParser.ReplaceAddresses(recipients,(value != null ? value : ""), 0);
		}
		/// <summary>Gets the To field.</summary>
		public string GetToAddresses() {
			return AddressListParser.JoinAddresses(recipients, 0);
		}
		/// <summary>Sets the Cc field to the argument.</summary>
		public void SetCcAddresses(string value) {
			AddressListParser.ReplaceAddresses(recipients, (value != null ? value : ""), 1);
		}
		/// <summary>Gets the Cc field.</summary>
		public string GetCcAddresses() {
			return AddressListParser.JoinAddresses(recipients, 1);
		}
		/// <summary>Sets the Bcc field to the argument.</summary>
		public void SetBccAddresses(string value) {
			AddressListParser.ReplaceAddresses(recipients,(value != null ? value : ""), 2);
		}
		/// <summary>Gets the Bcc field.</summary>
		public string GetBccAddresses() {
			return AddressListParser.JoinAddresses(recipients, 2);
		}
		/// <summary>Gets the return path, which is sent in place of From in the MAIL command.</summary>
		public string GetReturnPath() {
			return returnPath;
		}
		/// <summary>Sets the return path, which is sent in place of From in the MAIL command.</summary>
		public void SetReturnPath(string value) {
			returnPath = CodecUtilities.NullToEmptyString(value);
			return;
		}
		/// <summary>Gets the Reply-To field.</summary>
		public string GetReplyTo() {
			return replyTo;
		}
		/// <summary>Sets the Reply-To field to the argument.</summary>
		public void SetReplyTo(string value) {
			replyTo = (value != null ? value : "");
		}
		/// <summary>Gets the Date field.</summary>
		public string GetDateHeader() {
			// While the Date setting is "*", this returns the generated value once one exists, and
			// "*" before that.
			if(dateHeader.Equals("*") && generatedDate.Length > 0) {
				return generatedDate;
			}
			return dateHeader;
		}
		/// <summary>Sets the Date field to the argument.</summary>
		public void SetDateHeader(string value) {
			dateHeader = value;
		}
		/// <summary>Gets the Subject field.</summary>
		public string GetSubject() {
			return subject;
		}
		/// <summary>Sets the Subject field to the argument.</summary>
		public void SetSubject(string value) {
			subject = (value != null ? value : "");
		}

		/// <summary>Retrieves the OtherHeaders.</summary>
		public virtual string GetOtherHeaders() {
			return otherHeaders;
		}
		/// <summary>Sets the OtherHeaders field to the argument.</summary>
		public void SetOtherHeaders(string value) {
			SetOtherHeadersRaw(value);
		}
		protected internal string GetOtherHeadersRaw() {
			return otherHeaders;
		}
		protected internal void SetOtherHeadersRaw(string value) {
			otherHeaders = TransferSession.TrimToHeader(value);
		}
		/// <summary>Retrieves the message body.</summary>
		public  byte[] GetMessageBytes() {
			// Encodes messageText after SetMessageText has cleared the bytes. An encoding failure
			// yields an empty body, and the result is cached until the next SetMessageText.
			if(messageBytes == null) {
				try {
					messageBytes = TextEncoder.EncodeToBytes(messageText);
				} catch(MailException) {
					messageBytes = EmptyBytes.NoBytes;
				}
			}
			return messageBytes;
		}
		/// <summary>Sets the message body to the argument.</summary>
		public void SetMessageBytes(byte[] value) {
			messageBytes = value;
		}
		
		public virtual string GetMessageText() {
			string text;
			// Bytes take precedence: they are decoded with the current charset, or as Latin-1 if
			// that throws. messageText is returned only while the bytes are null.
			if(messageBytes != null) {
				try {
					text = CodecUtilities.DecodeBytesCharsetChecked(messageBytes, TextEncoder.GetEncodingName());
				} catch(MailException) {
					text = CodecUtilities.DecodeLatin1Bytes(messageBytes);
				}
			} else {
				return messageText;
			}
			
			return text;
		}
		/// <summary>Sets the MessageText field to the argument.</summary>
		public virtual void SetMessageText(string value) {
			messageText = (value != null ? value : "");
			messageBytes = null;
		}
		/// <summary>Retrieves the Hello.</summary>
		public string GetHelloName() {
			return helloName;
		}
		/// <summary>Sets the Hello field to the argument.</summary>
		public void SetHelloName(string value) {
			helloName = (value != null ? value : "");
		}
		/// <summary>Retrieves the AllowEmptyTo.</summary>
		public bool GetAllowEmptyTo() {
			return allowEmptyTo;
		}
		/// <summary>Sets the AllowEmptyTo field to the argument.</summary>
		public void SetAllowEmptyTo(bool value) {
			allowEmptyTo = value;
		}
		/// <summary>Retrieves the MaxHeaderLength.</summary>
		public int GetMaxHeaderLength() {
			return maxHeaderLength;
		}
		/// <summary>Sets the MaximumHeaderLineLength field to the argument.</summary>
		public void SetMaxHeaderLength(int value) {
			// Zero and negative values are stored as 0.
			maxHeaderLength = (value > 0? value: 0);
		}
		/// <summary>Sends the given command to the server.</summary>
		public void SendRawCommand(string command) {
			// The command is stored for StartAction, which connects if needed and sends it only
			// when it is non-empty.
			rawCommand = (command != null ? command : "");
			StartAction(ActionSendRaw);
		}
		/// <summary>Gets whether EHLO is sent before HELO.</summary>
		public bool GetUseEhlo() {
			return useEhlo;
		}
		/// <summary>Sets whether EHLO is sent before HELO.</summary>
		public void SetUseEhlo(bool value) {
			useEhlo = value;
		}
		private void OpenQueueStream(string path) {
			lock(SyncRoot) {
				try {
					// Any queue stream already open is closed first. The new stream receives the
					// commands and data written during EnqueueMessage.
					CloseQueueStream();
					queueStream = StreamAdapter.FromStream(new BufferedReaderAdapter(StreamAdapter.ToStream(new FileSource(path))));
				} catch(System.IO.IOException ex) {
					throw new MailException(ErrorOpeningFile, ex.Message);
				}
			}
			
		}
		private void CloseQueueStream() {
			lock(SyncRoot) {
				if(queueStream !=null) {
					try {
						// queueStream is set to null even when closing throws, so later sends go
						// to the network again.
						queueStream.CloseAdapter();
					} catch(System.IO.IOException) {
					} finally {
						queueStream = null;
					}
				}
			}
				
		}

		/// <summary>Sets the Priority of the email message.</summary>
		public void SetPriority(int value) {
			priority = value;
		}
		/// <summary>Retrieves the Priority.</summary>
		public int GetPriority() {
			return priority;
		}
		/// <summary>Sets the Sensitivity of the email message.</summary>
		public void SetSensitivity(int value) {
			sensitivity = value;
		}
		/// <summary>Retrieves the Sensitivity.</summary>
		public int GetSensitivity() {
			return sensitivity;
		}
		/// <summary>Gets the Return-Receipt-To field.</summary>
		public string GetReturnReceiptTo() {
			return returnReceiptTo;
		}
		/// <summary>Sets the Return-Receipt-To field to the argument.</summary>
		public void SetReturnReceiptTo(string value) {
			returnReceiptTo = CodecUtilities.NullToEmptyString(value);
		}
		/// <summary>Gets the Importance of the email message.</summary>
		public int GetImportance() {
			return importance;
		}
		/// <summary>Sets the Importance of the email message.</summary>
		public void SetImportance(int value) {
			importance = value;
		}
		/// <summary>Gets the Message-Id field.</summary>
		public string GetMessageId() {
			if(messageId.Equals("*") && generatedMessageId.Length >0) {
				return generatedMessageId;
			}
			return messageId;
		}
		/// <summary>Sets the Message-Id field to the argument.</summary>
		public void SetMessageId(string value) {
			// Strips leading '<' and trailing '>' runs, passes the rest through NormalizeEmail
			// with fromAddress, and wraps it in one pair of brackets. Null, empty and "*" are
			// stored as given. fromAddress is read at this call, so set From first. Example:
			// "<<abc>>" becomes "<" + NormalizeEmail("abc", from) + ">".
			if(value != null && value.Length > 0 && !value.Equals("*")) {
				int start = 0;
				int end = value.Length;
				while(start < value.Length && value[start] == '<')
					start++;
				while(end > start && value[end-1] == '>')
					end--;
				value = CodecUtilities.SubstringRange(value, start, end);
				value = "<" + IdGenerator.NormalizeEmail(value, fromAddress) + ">";
			}
			messageId = value;
		}
		/// <summary>Gets the Disposition-Notification-To field.</summary>
		public string GetDispositionNotificationTo() {
			return dispositionNotificationTo;
		}
		/// <summary>Sets the Disposition-Notification-To field to the argument.</summary>
		public void SetDispositionNotificationTo(string value) {
			dispositionNotificationTo = CodecUtilities.NullToEmptyString(value);
		}

		// Events
		public override void RaiseConnectionStatus(string connectionEvent, int statusCode, string description, string extra) {
			// extra is not forwarded to the owner.
			if(events != null) {
				events.FireConnectionStatus(connectionEvent, statusCode, description);
			}
		}
		public override void RaiseConnected(int statusCode, string description) {
			// Status 0 only logs. Any other status is reported as ConnectionErrorCode through
			// ReportInboundError rather than thrown here.
			if(statusCode == 0) {
				OnMessage(2,"Connected.");
				return;
			}
			ReportInboundError(new MailException(ConnectionErrorCode, "Error communicating with server."));
		}
		public override void RaiseDisconnected(int statusCode, string description) {
			if(statusCode == 0) {
				OnMessage(2,"Disconnected.");
				return;
			}
			ReportInboundError(new MailException(ConnectionErrorCode, "Error communicating with server."));
		}
		public override void OnProgress(int direction) {
			if(events !=null) {
				events.FireStartTransfer(direction);
			}
		}
		public override void OnData(int direction, long bytesTransferred, byte[] text) {
			TransferBytes = text; // exposed through the TransferText option
			if(events != null) {
				// The percentage comes from the progress tracker for this direction, whose Total
				// SendEnvelope sets before sending data.
				events.FireTransfer(direction, bytesTransferred, ProgressTrackers[direction].GetPercent(bytesTransferred));
			}
		}
		public override void OnFinished(int direction) {
			if(events != null) {
				events.FireEndTransfer(direction);
			}
		}
		public override void OnStatus(int errorCode, string description){
			if(events !=null) {
				events.FireError(errorCode, description);
			}
		}
		public override void OnMessage(int direction, string message) {
			if(events != null) {
				events.FirePITrail(direction, message);
			}
		}
		public  virtual void OnExpand(string address) {
			// Called once per 2xx reply line while an EXPN action runs.
			if(events != null) {
				events.FireExpand(address);
			}
		}

	}
}
