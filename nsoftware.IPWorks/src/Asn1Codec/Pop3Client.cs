/*
 * Implements a POP3 mail client on top of TransferSession, turning each public operation into a
 * numbered action that PerformAction runs one at a time under SyncRoot. Commands go out through
 * SendAndCheck, which throws unless the reply starts with "+". Multi-line replies (RETR/TOP, LIST,
 * UIDL) are handled differently: the caller sets receiveState and blocks in WaitForReceive.
 * Meanwhile RaiseDataIn consumes incoming lines as a small state machine (headers, then body, or
 * list items) and pulses SyncRoot when the terminating line ends the reply. Parsed headers,
 * recipients, message text and STAT counts are cached in fields and read back through the getters.
 */
using System;
using Support;

namespace Asn1Codec {
	internal class Pop3Client : TransferSession {
		/// <summary>
		/// Error codes passed to MailException; BusyErrorCode is thrown when an action starts while
		/// another is still running.
		/// </summary>
		public const int ProtocolErrorCode = 171;
		public const int CommunicationErrorCode = 172;
		public const int ReservedErrorCode = 173;
		public const int BusyErrorCode = 174;
		public const int ApopTimestampErrorCode = 10000;
		internal const int DefaultPort = 110;
		internal const int SecurePort = 995;
		/// <summary>
		/// States for RaiseDataIn; any value other than ReceiveNone keeps WaitForReceive blocked.
		/// </summary>
		private const int ReceiveNone = 0;
		private const int ReceiveHeaders = 1;
		private const int ReceiveBody = 2;
		private const int ReceiveList = 3;
		private const int ReceiveUidl = 4;
		private const string HeaderTo = "TO";
		private const string HeaderCc = "CC";
		internal const int ActionConnect = 0;
		internal const int ActionLogin = 1;
		internal const int ActionDisconnect = 2;
		internal const int ActionRetrieve = 3;
		internal const int ActionDelete = 4;
		internal const int ActionReset = 5;
		internal const int ActionRawCommand = 6;
		internal const int ActionList = 7;
		internal const int ActionUidlList = 8;
		internal const int ActionStat = 9;
		internal const int ActionListOne = 10;
		internal const int ActionUidlOne = 11;
		public const int TransferNone = 0;
		public const int TransferHeaders = 1;
		public const int TransferBody = 2;
		public const int TransferMessage = 3;
		public const int TransferReserved = 4;
		public const int TransferRaw = 5;
		public const int TransferList = 6;
		public const int TransferUidl = 7;

		/// <summary>
		/// Zero means idle; PerformAction sets it on entry and always clears it in its finally
		/// block.
		/// </summary>
		private int currentAction;
		private int receiveState;
		private int messageCount;
		private long mailboxSize;
		private int topLines;
		private bool includeHeaders;
		/// <summary>
		/// Body bytes counted during a retrieval, adding 2 per line end; passed to OnTransfer for
		/// progress.
		/// </summary>
		private long bytesReceived;
		private ByteBuffer messageBuffer;
		/// <summary>
		/// Cached LIST size for the current message; zero means not yet fetched, and
		/// SetMessageNumber resets it.
		/// </summary>
		private int messageSize;
		private string uniqueId;
		/// <summary>
		/// True when the next body chunk begins a new line, so a leading '.' can be recognised as
		/// dot-stuffing or the terminator.
		/// </summary>
		private bool atLineStart;
		private bool fetchMessageSize;
		private bool allowTerminationOctetInBody;
		private IFtpEvents eventSink;
		/// <summary>
		/// Greeting text from the first '&lt;' onward; Connect sets it to null, so APOP fails until
		/// a greeting with '&lt;' has been read.
		/// </summary>
		private string apopTimestamp = "";
		private int messageNumber = 1;
		private string rawCommand = "";
		private string userName = "";
		private string password = "";
		private string authorizationIdentity = "";
		private bool autoDecodeHeaders = true;
		private string lastHeaderName = "";
		private ObjectList headers = new ObjectList();
		/// <summary>
		/// -1 means no limit on how many headers ProcessHeader stores.
		/// </summary>
		private int maxHeaders = -1;
		private ObjectList recipients = new ObjectList();
		/// <summary>
		/// Index of the last stored header, used to re-parse To/Cc recipients when a continuation
		/// line arrives.
		/// </summary>
		private int lastHeaderIndex = -1;
		/// <summary>
		/// Raw value of the previous header line, used to join adjacent encoded words across folded
		/// lines.
		/// </summary>
		private string lastRawValue = "";
		private string subject = "";
		private string from = "";
		private string date = "";
		private string cc = "";
		private string replyTo = "";
		private string to = "";
		private string charset = "";
		private bool populateMessageText = true;

		/// <summary>
		/// Registers the event sink when it implements IFtpEvents and sets CRLF as the line
		/// terminator whose length progress accounting subtracts. Defaults to port 110, ignoring a
		/// MailException from the port setter.
		/// </summary>
		public Pop3Client(object events, object owner) : base(events, owner) {
			if (events is IFtpEvents) {
				eventSink = (IFtpEvents)events;
			}
			SetCustomData(EmptyBytes.CrLf);
			try {
				SetRemotePort(DefaultPort);
			} catch (MailException) {
			}
			DefaultMode = DefaultPort;
		}

		public override void SetEventTargets(object target) {
			if (target is IFtpEvents) {
				eventSink = (IFtpEvents)target;
			}
			base.SetEventTargets(target);
		}

		/// <summary>
		/// A value of 6 selects the GSSAPI login branch in PerformAction and also switches on
		/// useSystemSspi.
		/// </summary>
		public override void SetRetryCount(int value) {
			if (value == 6) {
				useSystemSspi = true;
			}
			base.SetRetryCount(value);
		}

		/// <summary>
		/// Handles POP-specific options: a query returns the current value as text, and a set
		/// returns "". The names "charset" and "encoding" are remembered locally for ResetSession
		/// and also forwarded to the base. Unknown names fall through to the base implementation.
		/// </summary>
		protected internal override string ApplyOption(PropertyRequest request) {
			if (request.Matches("MaxHeaders")) {
				if (request.IsQuery()) {
					return maxHeaders.ToString();
				}
				maxHeaders = request.GetInt();
			} else if (request.Matches("IncludeHeaders")) {
				if (request.IsQuery()) {
					return includeHeaders.ToString();
				}
				includeHeaders = request.GetBool();
			} else if (request.Matches("GetMessageSize")) {
				if (request.IsQuery()) {
					return fetchMessageSize.ToString();
				}
				fetchMessageSize = request.GetBool();
			} else if (request.Matches("AuthorizationIdentity")) {
				if (request.IsQuery()) {
					return authorizationIdentity ?? "";
				}
				authorizationIdentity = request.GetValue();
			} else if (request.Matches("AutoDecodeHeaders")) {
				if (request.IsQuery()) {
					return GetAutoDecodeHeaders().ToString();
				}
				SetAutoDecodeHeaders(request.GetBool());
			} else if (request.Matches("PopulateMessageText")) {
				if (request.IsQuery()) {
					return populateMessageText.ToString();
				}
				populateMessageText = request.GetBool();
			} else {
				if (request.Matches("charset") || request.Matches("encoding")) {
					if (!request.IsQuery()) {
						charset = request.GetValue();
					}
					return base.ApplyOption(request);
				}
				if (request.Matches("AllowTerminationOctetInBody")) {
					if (request.IsQuery()) {
						return allowTerminationOctetInBody.ToString();
					}
					allowTerminationOctetInBody = request.GetBool();
				} else {
					return base.ApplyOption(request);
				}
			}
			return "";
		}

		public void BeginLogin() {
			StartAction(ActionLogin);
		}

		public void DeleteMessage() {
			StartAction(ActionDelete);
		}

		public override void Disconnect() {
			StartAction(ActionDisconnect);
		}

		/// <summary>
		/// Sends RSET, then clears the stored charset so the next action's ResetSession starts the
		/// text encoder without one.
		/// </summary>
		public override void Reset() {
			StartAction(ActionReset);
			charset = "";
		}

		/// <summary>
		/// Dropping receiveState to ReceiveNone under the lock lets a thread waiting in
		/// WaitForReceive leave its loop.
		/// </summary>
		public override void Interrupt() {
			lock (SyncRoot) {
				base.Interrupt();
				receiveState = ReceiveNone;
			}
		}

		/// <summary>
		/// When GetMessageSize is enabled, the LIST size becomes the progress total; the
		/// header-line handling in RaiseDataIn then shrinks it so percentages track the body.
		/// </summary>
		public void RetrieveMessage() {
			ProgressTrackers[1].TotalBytes = fetchMessageSize ? GetMessageSize() : 0;
			StartAction(ActionRetrieve);
		}

		/// <summary>
		/// Temporarily sets topLines to -1, which PerformAction turns into "TOP n 0". The finally
		/// block restores the caller's value even if the action throws. SetTopLines cannot produce
		/// -1, so only this path reaches that branch.
		/// </summary>
		public void RetrieveMessageBody() {
			int savedTopLines = topLines;
			topLines = -1;
			try {
				StartAction(ActionRetrieve);
			} finally {
				topLines = savedTopLines;
			}
		}

		public void ListMessages() {
			StartAction(ActionList);
		}

		public void ListUniqueIds() {
			StartAction(ActionUidlList);
		}

		public string EncodeText(string text) {
			return DateTimeHelper.ConvertToLocalUsFormat(text);
		}

		/// <summary>
		/// Once a stream is set, the file path is cleared so retrieved data goes to the stream.
		/// </summary>
		public void OnMessageEvent(StreamAdapter stream) {
			SetLocalStream(stream);
			if (LocalStream != null) {
				FilePath = "";
			}
		}

		/// <summary>
		/// Logs the outgoing line and the reply through OnMessage, using direction 0 for the sent
		/// line and 1 for the reply. Arguments of PASS and AUTH PLAIN are replaced by asterisks in
		/// the log only. A null command logs nothing and is passed on as is, which ReadGreeting
		/// relies on to read the greeting. Any reply not starting with "+" (so "+OK" and "+ "
		/// continuations pass) raises ProtocolErrorCode.
		/// </summary>
		private void SendAndCheck(string command) {
			if (command != null) {
				string trail = command;
				if (command.StartsWith("PASS ", StringComparison.Ordinal)) {
					trail = "PASS ********";
				} else if (command.StartsWith("AUTH PLAIN ", StringComparison.Ordinal)) {
					trail = "AUTH PLAIN ********";
				}
				lock (SyncRoot) {
					OnMessage(0, trail);
				}
			}
			SendCommand(command, LineEnding);
			lock (SyncRoot) {
				OnMessage(1, ResponseText);
			}
			if (!ResponseText.StartsWith("+", StringComparison.Ordinal)) {
				throw new MailException(ProtocolErrorCode, "POP protocol error. " + ResponseText + ".");
			}
		}

		/// <summary>
		/// Copies selected header values into the fields; when a name appears twice, the later
		/// value overwrites the earlier one.
		/// </summary>
		private void ExtractKnownHeaders() {
			for (int i = 0; i < headers.Count(); i++) {
				FtpCommand header = (FtpCommand)headers.GetItem(i);
				if (header.MatchesCommand("subject")) {
					subject = header.GetArgument();
				} else if (header.MatchesCommand("from")) {
					from = header.GetArgument();
				} else if (header.MatchesCommand("date")) {
					date = header.GetArgument();
				} else if (header.MatchesCommand("cc")) {
					cc = header.GetArgument();
				} else if (header.MatchesCommand("reply-to")) {
					replyTo = header.GetArgument();
				} else if (header.MatchesCommand("to")) {
					to = header.GetArgument();
				}
			}
		}

		/// <summary>
		/// Creates a fresh buffer so the coming retrieval has somewhere to collect text;
		/// SetMessageNumber instead nulls it.
		/// </summary>
		private void ClearMessage() {
			lastHeaderName = subject = from = date = cc = replyTo = to = "";
			headers.Clear();
			messageBuffer = new ByteBuffer();
		}

		/// <summary>
		/// Auto-read lets the transport deliver lines to RaiseDataIn while this thread waits on
		/// SyncRoot. The loop exits once RaiseDataIn or Interrupt sets ReceiveNone.
		/// </summary>
		private void WaitForReceive() {
			lock (SyncRoot) {
				SetAutoRead(true);
				while (receiveState != ReceiveNone) {
					WaitRemaining();
				}
			}
			SetAutoRead(false);
		}

		/// <summary>
		/// Parses a reply such as "+OK 3 1200". Searching from index 5 finds the space after the
		/// count at index 5, the text from index 4 up to it gives 3 messages, and everything after
		/// gives a size of 1200. A reply of another shape makes int.Parse or long.Parse throw.
		/// </summary>
		private void ReadStatus() {
			SendAndCheck("STAT");
			int space = ResponseText.IndexOf(' ', 5);
			string value = CodecUtilities.SubstringRange(ResponseText, 4, space);
			messageCount = int.Parse(value);
			value = CodecUtilities.SubstringFrom(ResponseText, space + 1);
			mailboxSize = long.Parse(value);
		}

		/// <summary>
		/// Runs at the start of every action, so a charset set through ApplyOption takes effect on
		/// the next command.
		/// </summary>
		internal override void ResetSession() {
			base.ResetSession();
			TextEncoder.Reset();
			TextEncoder.SetCharset(charset);
		}

		public bool IsIdle() {
			return currentAction == 0;
		}

		public void StartAction(int action) {
			PerformAction(action);
		}

		/// <summary>
		/// ActionConnect only raises an interrupt and never marks the client busy.
		/// </summary>
		private void PerformAction(int action) {
			if (action == ActionConnect) {
				RaiseInterrupt();
				return;
			}
			// The busy check and the claim on currentAction happen under one lock, so two threads
			// cannot both start an action.
			lock (SyncRoot) {
				if (currentAction != 0) {
					throw new MailException(BusyErrorCode, "Busy performing current action.");
				}
				ResetSession();
				currentAction = action;
			}
			try {
				switch (action) {
				case ActionLogin:
					if (!IsConnected2()) {
						Connect();
					}
					// RetryCount selects the login exchange; a value outside 0–7 sends no
					// credentials and goes straight to STAT.
					switch (RetryCount) {
					case 0:
						SendAndCheck("USER " + userName);
						SendAndCheck("PASS " + password);
						break;
					case 1: {
							SendAndCheck("AUTH CRAM-MD5");
							// The challenge is everything after the first space of the "+ "
							// continuation reply.
							string challenge = CodecUtilities.SubstringFrom(ResponseText, ResponseText.IndexOf(" ", StringComparison.Ordinal) + 1);
							byte[] digest = ComputeHmacMd5(CodecUtilities.EncodeUtf8Bytes(challenge), userName, password);
							SendAndCheck(CodecUtilities.DecodeUtf8Bytes(digest));
							break;
						}
					case 2:
						SendAndCheck("AUTH NTLM");
						SendAndCheck(BuildSspiToken("NTLM", userName, password, GetRemoteHost(), ""));
						SendAndCheck(BuildSspiToken("NTLM", userName, password, GetRemoteHost(), CodecUtilities.SubstringFrom(ResponseText, ResponseText.IndexOf(" ", StringComparison.Ordinal) + 1)));
						break;
					case 3:
						SendAndCheck("APOP " + userName + " " + ComputeApopDigest());
						break;
					case 4: {
							PlainAuthMechanism plain = new PlainAuthMechanism();
							plain.SetSecurityLayer(1);
							SendAndCheck("AUTH PLAIN " + plain.BuildResponse(userName, password, authorizationIdentity));
							break;
						}
					case 5: {
							DigestAuthMechanism digestAuth = new DigestAuthMechanism();
							digestAuth.SetSecurityLayer(1);
							digestAuth.SetDigestUri("pop/" + GetHostName());
							SendAndCheck("AUTH DIGEST-MD5");
							digestAuth.ProcessChallenge(CodecUtilities.SubstringFrom(ResponseText, ResponseText.IndexOf(" ", StringComparison.Ordinal) + 1));
							string response = digestAuth.BuildResponse(userName, password, authorizationIdentity);
							SendAndCheck(response.Replace(LineEnding, ""));
							break;
						}
					case 6: {
							string servicePrincipal = GetServicePrincipalName();
							if (servicePrincipal == null || servicePrincipal.Length == 0) {
								servicePrincipal = "POP3/" + GetRemoteHost();
							}
							SendAndCheck("AUTH GSSAPI");
							SendAndCheck(BuildSspiToken("Kerberos", userName, password, servicePrincipal, ""));
							SendAndCheck(BuildGssapiResponse(CodecUtilities.SubstringFrom(ResponseText, ResponseText.IndexOf(" ", StringComparison.Ordinal) + 1), userName));
							break;
						}
					// The token is sent inline unless the whole line would exceed 255 characters.
					// For example, a 12-character command plus a 250-character token plus 2 gives
					// 264, so the command goes first and the token is sent only after a "+ "
					// reply.
					case 7: {
							BearerAuthMechanism bearer = new BearerAuthMechanism();
							bearer.SetSecurityLayer(1);
							string command = "AUTH XOAUTH2";
							string token = bearer.BuildResponse(userName, password, authorizationIdentity);
							if (command.Length + token.Length + 2 > 255) {
								SendAndCheck(command);
								if (ResponseText.StartsWith("+ ", StringComparison.Ordinal)) {
									SendAndCheck(token);
								}
							} else {
								SendAndCheck(command + " " + token);
							}
							// A "+ " reply at this point carries base64 error details. They are
							// decoded as Latin-1, an empty line is sent to close the exchange, and
							// the login fails with those details.
							if (ResponseText.StartsWith("+ ", StringComparison.Ordinal)) {
								string details = CodecUtilities.SubstringFrom(ResponseText, 2);
								details = details.Trim();
								details = CodecUtilities.DecodeLatin1Bytes(CodecUtilities.Base64ToBytes(details));
								SendAndCheck(LineEnding);
								throw new MailException(ProtocolErrorCode, "POP protocol error.  Invalid SASL XOAUTH2 credentials. " + details + ".");
							}
							break;
						}
					}
					// A successful login ends by loading message count and mailbox size from STAT.
					ReadStatus();
					break;
				case ActionDisconnect:
					if (IsConnected2()) {
						try {
							// The finally block drops the connection even when QUIT fails or is
							// rejected.
							lock (SyncRoot) {
								OnMessage(2, "Forcing disconnection from POP server.");
							}
							SendAndCheck("QUIT");
						} finally {
							ConnectInternal(false);
						}
					}
					break;
				case ActionReset:
					SendAndCheck("RSET");
					break;
				case ActionDelete:
					// DELE is followed by STAT so messageCount and mailboxSize reflect the
					// deletion.
					SendAndCheck("DELE " + messageNumber);
					ReadStatus();
					break;
				case ActionRetrieve: {
						// Recipients and the previous message's headers are cleared before the
						// command so no stale data mixes with the new message.
						recipients.Clear();
						string command;
						lock (SyncRoot) {
							ClearMessage();
							// topLines -1 gives "TOP n 0", 0 gives a full "RETR n", and a positive
							// value N gives "TOP n N".
							if (topLines == -1) {
								command = "TOP " + messageNumber + " 0";
							} else if (topLines == 0) {
								command = "RETR " + messageNumber;
							} else {
								command = "TOP " + messageNumber + " " + topLines;
							}
						}
						SendAndCheck(command);
						// receiveState is set only after the "+OK" check, so a rejected command
						// never leaves WaitForReceive waiting.
						receiveState = ReceiveHeaders;
						bytesReceived = 0L;
						// With IncludeHeaders the output file is opened now so headers are written
						// too; otherwise BeginBody opens it at the first body line. A failure to
						// open is reported and recorded, not thrown.
						if (includeHeaders) {
							if (FilePath.Length != 0) {
								try {
									OpenLocalFile(0L);
								} catch (MailException ex) {
									NotifyError(ex);
									RecordError(ex);
								}
							}
							OnProgress(1);
						}
						WaitForReceive();
						// Runs after the whole reply is consumed, when every header line has been
						// stored.
						ExtractKnownHeaders();
						break;
					}
				case ActionList:
					SendAndCheck("LIST");
					receiveState = ReceiveList;
					WaitForReceive();
					break;
				case ActionUidlList:
					SendAndCheck("UIDL");
					receiveState = ReceiveUidl;
					WaitForReceive();
					break;
				case ActionStat:
					ReadStatus();
					break;
				case ActionListOne:
					SendAndCheck("LIST " + messageNumber);
					break;
				case ActionUidlOne:
					SendAndCheck("UIDL " + messageNumber);
					break;
				case ActionRawCommand:
					if (rawCommand.Length > 0) {
						SendAndCheck(rawCommand);
					}
					break;
				}
			} finally {
				lock (SyncRoot) {
					try {
						if (pendingError != null) {
							if (pendingError.ErrorCode() == 201) {
								try {
									DisconnectInternal(false, true);
								} catch (MailException) {
								}
							}
							ThrowPendingError();
						}
					} finally {
						currentAction = 0;
						RestorePreviousThread();
					}
				}
			}
		}

		internal override void UpdateState() {
			sslModeResolved = 3;
		}

		/// <summary>
		/// Resets counters and the APOP timestamp, drops any prior connection and selects message 1
		/// before the new handshake.
		/// </summary>
		private void Connect() {
			messageCount = 0;
			mailboxSize = 0L;
			apopTimestamp = null;
			OnMessage(2, "Connecting to mail server.");
			Disconnect2();
			SetMessageNumber(1);
			bool greetingRead = false;
			int sslMode = GetSslMode();
			// In mode 2, or mode 0 on port 110, the plain-text greeting is read first and STLS
			// upgrades the link. Mode 0 on another port (for example 995) and mode 1 start TLS
			// immediately and read the greeting afterwards. Any other mode reads the greeting
			// without TLS.
			if (sslMode == 2 || (sslMode == 0 && GetRemotePort() == DefaultPort)) {
				ReadGreeting();
				greetingRead = true;
				SendAndCheck("STLS");
				StartSslDefault();
			} else if (sslMode == 0 || sslMode == 1) {
				StartSslDefault();
			}
			if (!greetingRead) {
				ReadGreeting();
			}
		}

		private void ReadGreeting() {
			SendAndCheck(null);
			// The timestamp runs from the first '<' to the end of the greeting line; if there is
			// no '<', apopTimestamp stays null.
			int start = ResponseText.IndexOf("<", StringComparison.Ordinal);
			if (start > -1) {
				apopTimestamp = CodecUtilities.SubstringFrom(ResponseText, start);
			}
		}

		/// <summary>
		/// Throws ApopTimestampErrorCode when the greeting carried no timestamp; otherwise it
		/// transforms the timestamp followed by the password.
		/// </summary>
		private string ComputeApopDigest() {
			if (apopTimestamp == null) {
				throw new MailException(ApopTimestampErrorCode, "APOP timestamp not found.");
			}
			return CodecUtilities.TransformUtf8ToString(8, CodecUtilities.TransformUtf8ToString(6, apopTimestamp + password));
		}

		public int GetCurrentAction() {
			return currentAction;
		}

		public void SetAutoDecodeHeaders(bool value) {
			autoDecodeHeaders = value;
		}

		public bool GetAutoDecodeHeaders() {
			return autoDecodeHeaders;
		}

		public NamedAddress GetRecipient(int index) {
			EnsureRecipient(index);
			return (NamedAddress)recipients.GetOrNull(index);
		}

		/// <summary>
		/// Rejects indexes outside the current list and lazily fills an empty slot with a new
		/// NamedAddress, so GetRecipient never returns null for a valid index.
		/// </summary>
		internal void EnsureRecipient(int index) {
			if (index < 0 || index >= recipients.Count()) {
				throw new MailException(202, "Invalid MessageRecipientIndex.");
			}
			if (recipients.GetOrNull(index) == null) {
				recipients.SetItem(new NamedAddress(), index);
			}
		}

		public ObjectList GetRecipients() {
			return recipients;
		}

		public int GetRecipientCount() {
			return recipients.Count();
		}

		/// <summary>
		/// A negative index is ignored instead of passed to RemoveAt.
		/// </summary>
		public void RemoveRecipient(int index) {
			if (index >= 0) {
				recipients.RemoveAt(index);
			}
		}

		public string GetHostName() {
			return GetRemoteHost();
		}

		public void SetServer(string host) {
			SetRemoteHost(host);
		}

		public int GetPort5() {
			return GetRemotePort();
		}

		public void ConnectOnPort(int port) {
			SetRemotePort(port);
		}

		public string GetUserName4() {
			return userName;
		}

		public void SetUserName3(string value) {
			userName = value != null ? value : "";
		}

		public string GetPassword() {
			return password;
		}

		public void SetPassword(string value) {
			password = value != null ? value : "";
		}

		/// <summary>
		/// Fetched once per message with "UIDL n": from "+OK 2 abc", the space searched from index
		/// 4 is the one after the number, so "abc" is cached. Errors are recorded and give "", and
		/// the value is empty while disconnected.
		/// </summary>
		public string GetUniqueId() {
			if (!IsConnected2()) {
				return "";
			}
			if (uniqueId == null) {
				try {
					PerformAction(ActionUidlOne);
					uniqueId = CodecUtilities.SubstringFrom(ResponseText, ResponseText.IndexOf(' ', 4) + 1);
				} catch (Exception ex) {
					RecordError(new MailException(ex));
					return "";
				}
			}
			return uniqueId;
		}

		public int GetMessageCount() {
			return messageCount;
		}

		/// <summary>
		/// Issues STAT on every call. On failure the error is recorded and the last known size is
		/// returned.
		/// </summary>
		public long GetMailboxSize() {
			try {
				PerformAction(ActionStat);
			} catch (Exception ex) {
				RecordError(new MailException(ex));
			}
			return mailboxSize;
		}

		public int GetMessageNumber() {
			return messageNumber;
		}

		/// <summary>
		/// Values below 1 become 1. Cached headers, text, size and unique id are dropped so the
		/// getters re-query for the new message.
		/// </summary>
		public void SetMessageNumber(int value) {
			lock (SyncRoot) {
				messageNumber = value < 1 ? 1 : value;
				headers.Clear();
				messageBuffer = null;
				messageSize = 0;
				uniqueId = null;
			}
		}

		/// <summary>
		/// Returns 0 while disconnected. Otherwise it queries "LIST n" once and parses the number
		/// after the second space, so "+OK 2 320" gives 320. A zero result is not cached, so the
		/// query repeats.
		/// </summary>
		public int GetMessageSize() {
			if (!IsConnected2()) {
				return 0;
			}
			if (messageSize == 0) {
				try {
					PerformAction(ActionListOne);
					messageSize = int.Parse(CodecUtilities.SubstringFrom(ResponseText, ResponseText.IndexOf(' ', 4) + 1));
				} catch (Exception ex) {
					RecordError(new MailException(ex));
				}
			}
			return messageSize;
		}

		public int GetTopLines() {
			return topLines;
		}

		/// <summary>
		/// Negative values become 0, meaning a full RETR.
		/// </summary>
		public void SetTopLines(int value) {
			topLines = value > 0 ? value : 0;
		}

		public bool GetIncludeHeaders() {
			return includeHeaders;
		}

		public void SetIncludeHeaders(bool value) {
			includeHeaders = value;
		}

		public void SendRawCommand(string command) {
			rawCommand = command != null ? command : "";
			PerformAction(ActionRawCommand);
		}

		public ObjectList GetHeaders() {
			lock (SyncRoot) {
				return headers;
			}
		}

		/// <summary>
		/// Decodes with the message charset; if that raises a MailException, falls back to Latin-1.
		/// </summary>
		public string GetMessageText() {
			lock (SyncRoot) {
				if (messageBuffer == null) {
					return "";
				}
				try {
					return messageBuffer.ToCharsetString();
				} catch (MailException) {
					return messageBuffer.ToLatin1String();
				}
			}
		}

		/// <summary>
		/// Rebuilds header text one line per stored header: ("Subject","Hi") gives "Subject: Hi"
		/// plus LineEnding, and an entry with an empty name gives just " value".
		/// </summary>
		public string GetHeadersText() {
			string text = "";
			for (int i = 0; i < headers.Count(); i++) {
				if (((FtpCommand)headers.GetOrNull(i)).GetCommand().Length > 0) {
					text = text + ((FtpCommand)headers.GetOrNull(i)).GetCommand() + ":";
				}
				text = text + " " + ((FtpCommand)headers.GetOrNull(i)).GetArgument() + LineEnding;
			}
			return text;
		}

		public void LoadHeaders(string text) {
			HeaderParser.ParseHeaderList(headers, text);
		}

		internal void AppendMessageData(byte[] data) {
			if (messageBuffer == null) {
				messageBuffer = new ByteBuffer();
			}
			messageBuffer.Append(data);
		}

		public byte[] GetMessageData() {
			if (messageBuffer != null) {
				return messageBuffer.ToArray();
			}
			return EmptyBytes.Empty;
		}

		public string GetSubject() {
			return subject;
		}

		public string GetFrom() {
			return from;
		}

		public string GetDate() {
			return date;
		}

		public string GetCc() {
			return cc;
		}

		public string GetReplyTo() {
			return replyTo;
		}

		public string GetTo() {
			return to;
		}

		public override void RaiseConnectionStatus(string connectionEvent, int statusCode, string description, string detail) {
			if (eventSink != null) {
				eventSink.FireConnectionStatus(connectionEvent, statusCode, description);
			}
		}

		/// <summary>
		/// A non-zero status is not thrown here; it is recorded as CommunicationErrorCode and
		/// surfaces when the running action finishes.
		/// </summary>
		public override void RaiseConnected(int statusCode, string description) {
			if (statusCode == 0) {
				OnMessage(2, "Connected.");
				return;
			}
			RecordError(new MailException(CommunicationErrorCode, "Error communicating with server."));
		}

		public override void RaiseDisconnected(int statusCode, string description) {
			if (statusCode == 0) {
				OnMessage(2, "Disconnected.");
				return;
			}
			RecordError(new MailException(CommunicationErrorCode, "Error communicating with server."));
		}

		/// <summary>
		/// Switches RaiseDataIn to body mode after the blank line (or a '.' line) ends the headers.
		/// It opens the output file if it was not already opened for headers, and clears the
		/// header-folding state.
		/// </summary>
		private void BeginBody() {
			if (!includeHeaders && FilePath.Length != 0) {
				try {
					OpenLocalFile(0L);
				} catch (MailException ex) {
					NotifyError(ex);
					RecordError(ex);
				}
			}
			atLineStart = true;
			receiveState = ReceiveBody;
			OnProgress(1);
			lastHeaderIndex = -1;
			lastRawValue = "";
		}

		/// <summary>
		/// A lone '.' while still in header mode means the reply had no body, as after "TOP n 0" on
		/// a message without a blank line. BeginBody runs first so the body branch below sees the
		/// terminator.
		/// </summary>
		public override void RaiseDataIn(byte[] data, bool isLineEnd) {
			if (receiveState == ReceiveHeaders & isLineEnd && data.Length == 1 && data[0] == 46) {
				BeginBody();
			}
			switch (receiveState) {
			case ReceiveNone:
				base.RaiseDataIn(data, isLineEnd);
				return;
			case ReceiveHeaders:
				if (includeHeaders) {
					try {
						WriteChunk(data, isLineEnd ? EmptyBytes.CrLf : EmptyBytes.Empty);
					} catch (MailException ex) {
						NotifyError(ex);
						RecordError(ex);
					}
					if (messageBuffer != null && populateMessageText) {
						messageBuffer.Append(data).Append(isLineEnd ? EmptyBytes.CrLf : EmptyBytes.Empty);
					}
				}
				if (isLineEnd) {
					if (data.Length == 0) {
						// The progress total is shrunk by each header line plus the 2-byte
						// terminator, so a 20-byte header line takes off 22. The subtraction is
						// skipped if it would go below zero.
						if (ProgressTrackers[1].TotalBytes >= GetCustomData().Length) {
							ProgressTrackers[1].TotalBytes -= GetCustomData().Length;
						}
						BeginBody();
						return;
					}
					if (ProgressTrackers[1].TotalBytes >= data.Length + GetCustomData().Length) {
						ProgressTrackers[1].TotalBytes -= data.Length + GetCustomData().Length;
					}
					string line = CodecUtilities.DecodeLatin1Bytes(data);
					string name = HeaderParser.GetNameFromLine(line);
					string value = HeaderParser.GetValueFromLine(line);
					string rawValue = value;
					// The raw value is kept alongside the decoded one so ProcessHeader can detect
					// encoded words split across folded lines.
					if (autoDecodeHeaders) {
						value = TextEncoder.DecodeHeaderValue(value);
					}
					ProcessHeader(name, value, rawValue);
					// A To or Cc line replaces the recipients of that kind, 0 for To and 1 for Cc.
					// A continuation line instead re-parses the whole accumulated value of the
					// last stored header, which ProcessHeader has just extended.
					if (name.Length > 0) {
						if (CodecUtilities.EqualsIgnoreCase(name, HeaderTo)) {
							AddressListParser.ReplaceAddresses(recipients, value, 0);
						} else if (CodecUtilities.EqualsIgnoreCase(name, HeaderCc)) {
							AddressListParser.ReplaceAddresses(recipients, value, 1);
						}
					} else if (value.Length > 0 && lastHeaderIndex > -1) {
						try {
							FtpCommand header = (FtpCommand)headers.GetOrNull(lastHeaderIndex);
							if (CodecUtilities.EqualsIgnoreCase(HeaderTo, header.GetCommand())) {
								AddressListParser.ReplaceAddresses(recipients, header.GetArgument(), 0);
							} else if (CodecUtilities.EqualsIgnoreCase(HeaderCc, header.GetCommand())) {
								AddressListParser.ReplaceAddresses(recipients, header.GetArgument(), 1);
							}
						} catch (MailException ex) {
							NotifyError(ex);
							RecordError(ex);
						}
					}
					if (name.Length > 0) {
						lastHeaderName = name;
					}
					// lastHeaderName survives continuation lines, so a folded Content-Type is
					// re-parsed with each part. The charset it yields is also applied to the
					// message buffer.
					if (CodecUtilities.EqualsIgnoreCase(lastHeaderName, "Content-Type")) {
						TextEncoder.ParseContentType(value);
						if (messageBuffer != null) {
							messageBuffer.SetEncoding(TextEncoder.GetCharset());
						}
					}
				}
				break;
			case ReceiveBody: {
					int length = data.Length;
					// Byte 46 is the '.' character. A line holding only '.' ends the message,
					// unless AllowTerminationOctetInBody is set and the transport still has data.
					// Otherwise a leading dot is stripped as dot-stuffing.
					if (atLineStart && length > 0 && data[0] == 46) {
						length--;
						if (length == 0 && (!allowTerminationOctetInBody || !transport.HasMoreData())) {
							// Ending closes the outputs, raises the end-of-transfer event and
							// wakes the thread blocked in WaitForReceive.
							CloseOutputs();
							OnFinished(1);
							receiveState = ReceiveNone;
							SystemUtil.PulseAll(SyncRoot);
							return;
						}
						// With AllowTerminationOctetInBody, a lone '.' that did not end the
						// message is passed on as is but counted as zero bytes.
						if (!allowTerminationOctetInBody || length > 0) {
							byte[] line = data;
							data = new byte[length];
							ArrayUtil.Copy(line, 1, data, 0, length);
						}
					}
					atLineStart = isLineEnd;
					bytesReceived += length;
					if (isLineEnd) {
						bytesReceived += 2L;
					}
					try {
						WriteChunk(data, isLineEnd ? EmptyBytes.CrLf : EmptyBytes.Empty);
					} catch (MailException ex) {
						NotifyError(ex);
						RecordError(ex);
					}
					if (messageBuffer != null && populateMessageText) {
						messageBuffer.Append(data).Append(isLineEnd ? EmptyBytes.CrLf : EmptyBytes.Empty);
					}
					// When a charset is known, only the copy passed to the Transfer event is
					// re-encoded as UTF-8; the file and buffer receive the original bytes.
					if (TextEncoder.GetCharset().Length > 0) {
						data = CodecUtilities.EncodeUtf8Bytes(TextEncoder.DecodeBytes(data));
					}
					OnTransfer(1, bytesReceived, data, isLineEnd);
					return;
				}
			// Each line is "number size". The first line that fails to parse, such as the closing
			// '.' line, ends the listing and wakes the waiting thread.
			case ReceiveList: {
					string line = TextEncoder.DecodeBytes(data);
					int space = line.IndexOf(' ');
					try {
						int number = int.Parse(CodecUtilities.SubstringRange(line, 0, space));
						int size = int.Parse(CodecUtilities.SubstringFrom(line, space + 1));
						OnMessageListItem(number, size);
					} catch (Exception) {
						receiveState = ReceiveNone;
						SystemUtil.PulseAll(SyncRoot);
					}
					break;
				}
			// Same pattern as the LIST case, with the text after the first space taken as the
			// unique id.
			case ReceiveUidl: {
					string line = TextEncoder.DecodeBytes(data);
					int space = line.IndexOf(' ');
					try {
						int number = int.Parse(CodecUtilities.SubstringRange(line, 0, space));
						string uid = CodecUtilities.SubstringFrom(line, space + 1);
						OnUidlItem(number, uid);
					} catch (Exception) {
						receiveState = ReceiveNone;
						SystemUtil.PulseAll(SyncRoot);
					}
					break;
				}
			}
		}

		public override void OnProgress(int direction) {
			if (eventSink != null) {
				eventSink.FireStartTransfer(direction);
			}
		}

		public void OnTransfer(int direction, long bytesTransferred, byte[] text, bool isLineEnd) {
			if (eventSink != null) {
				eventSink.FireTransfer(direction, bytesTransferred, ProgressTrackers[direction].GetPercentDone(bytesTransferred), text, isLineEnd);
			}
		}

		public override void OnData(int direction, long bytesTransferred, byte[] text) {
			if (eventSink != null) {
				eventSink.FireTransfer(direction, bytesTransferred, ProgressTrackers[direction].GetPercentDone(bytesTransferred), text, false);
			}
		}

		public override void OnFinished(int direction) {
			if (eventSink != null) {
				eventSink.FireEndTransfer(direction);
			}
		}

		public override void OnStatus(int errorCode, string description) {
			if (eventSink != null) {
				eventSink.FireError(errorCode, description);
			}
		}

		public virtual void OnMessageListItem(int number, int size) {
			if (eventSink != null) {
				eventSink.FireMessageList(number, "", size);
			}
		}

		public virtual void OnUidlItem(int number, string uid) {
			if (eventSink != null) {
				eventSink.FireMessageList(number, uid, 0);
			}
		}

		public override void OnMessage(int direction, string message) {
			if (eventSink != null) {
				eventSink.FirePITrail(direction, message);
			}
		}

		/// <summary>
		/// A line with an empty name is a continuation: it extends the last stored header only
		/// while the count is within MaxHeaders. A named line adds a new header only while the
		/// count is below MaxHeaders, and -1 lifts both limits. Either way the Header event fires.
		/// If the previous raw value ended an encoded word ("?=") and this one starts another
		/// ("=?"), the decoded parts are joined directly, since whitespace between adjacent encoded
		/// words is not part of the text.
		/// </summary>
		public virtual void ProcessHeader(string name, string value, string rawValue) {
			if (name.Length == 0 && (maxHeaders == -1 || headers.Count() <= maxHeaders)) {
				FtpCommand last = (FtpCommand)headers.Last();
				rawValue = rawValue.Trim();
				if (autoDecodeHeaders && lastRawValue.EndsWith("?=", StringComparison.Ordinal) && rawValue.StartsWith("=?", StringComparison.Ordinal)) {
					last.SetArgument(last.GetArgument() + value);
				} else {
					last.AppendArgument(value);
				}
			} else if (maxHeaders == -1 || headers.Count() < maxHeaders) {
				headers.Add(new FtpCommand(name, value));
				lastHeaderIndex = headers.Count() - 1;
			}
			lastRawValue = rawValue;
			if (eventSink != null) {
				eventSink.FireHeader(name, value);
			}
		}

		protected internal static byte[] continuationBytes = CodecUtilities.EncodeLatin1Bytes("+");
		protected internal static byte[] startTlsBytes = CodecUtilities.EncodeLatin1Bytes("STLS\r\n");
	}
}
