/*
 * Runs an IMAP client session over the TransferSession base. Public methods and ApplyOption set
 * fields such as the mailbox, message set, flags or criteria, then call BeginAction with an action
 * code. DoActionInternal takes SyncRoot, connects first when needed, records the code in
 * currentAction and builds the IMAP command, which SendTaggedCommand sends and answers by reading
 * lines until the tagged completion. Untagged lines go to a parser chosen by currentAction and
 * subAction; the parsers fill the shared message, header, part, info and mailbox state and raise
 * IMailEvents callbacks. IDLE runs differently: StartIdle leaves auto-read on, so replies arrive
 * through RaiseDataIn until EndIdle sends DONE.
 */
using System;
using System.Text;

namespace Asn1Codec {
	/// <summary>
	/// The Imap class allows for easy implementation of IMAP.
	/// </summary>
	internal class ImapSession : TransferSession
	{

		/// <summary>
		/// Error codes carried by the MailException instances this class throws or reports. They
		/// are public so callers can compare them.
		/// </summary>
		public const int ProtocolErrorCode = 311;
		public const int BusyErrorCode = 312;
		public const int ConnectionClosedError = 313;
		public const int MailboxNotSelectedError = 314;
		public const int EmptyMessageSetError = 315;
		public const int UnknownEncodingError = 317;
		public const int FileExistsError = 318;
		public const int EmptyLabelsError = 630;
		public const int GmailExtensionError = 635;
		/// <summary>
		/// Action codes. currentAction holds one of these while a command runs, and 0 means no
		/// action is running. StateIdling and StateIdleDone are never passed to BeginAction;
		/// StartIdle and EndIdle set them to track a background IDLE. SubActionFetch and
		/// SubActionSort go into subAction instead.
		/// </summary>
		private const int ActionInterrupt = 0;
		private const int ActionNoop = 1;
		private const int ActionConnect = 2;
		private const int ActionDisconnect = 3;
		private const int ActionSelect = 4;
		private const int ActionExamine = 5;
		private const int ActionCreate = 6;
		private const int ActionDelete = 7;
		private const int ActionRename = 8;
		private const int ActionSearch = 9;
		private const int ActionAppend = 10;
		private const int ActionCopy = 11;
		private const int ActionCheck = 12;
		private const int ActionExpunge = 13;
		private const int ActionClose = 14;
		private const int ActionList = 15;
		private const int ActionListSubscribed = 16;
		private const int ActionSubscribe = 17;
		private const int ActionUnsubscribe = 18;
		private const int ActionFetchInfo = 19;
		private const int ActionFetchHeaders = 20;
		private const int ActionFetchText = 21;
		private const int ActionFetchPart = 22;
		private const int ActionSetFlags = 23;
		private const int ActionAddFlags = 24;
		private const int ActionRemoveFlags = 25;
		private const int ActionMove = 26;
		private const int ActionMarkDeleted = 27;
		private const int ActionCommand = 28;
		private const int SubActionFetch = 29;
		private const int SubActionSort = 30;
		private const int ActionGetAcl = 31;
		private const int ActionDeleteAcl = 32;
		private const int ActionSetAcl = 33;
		private const int ActionReserved = 34;
		private const int ActionFetchPartHeaders = 50;
		private const int ActionFetchMimeHeaders = 51;
		private const int ActionIdle = 52;
		private const int StateIdling = 53;
		private const int ActionCapability = 54;
		private const int StateIdleDone = 55;
		/// <summary>
		/// Authentication mechanism codes. The connect branch of DoActionInternal switches on
		/// RetryCount to pick among them, and SetRetryCount also turns on useSystemSspi for
		/// AuthKerberos.
		/// </summary>
		private const int AuthLogin = 0;
		private const int AuthCramMd5 = 1;
		private const int AuthNtlm = 2;
		private const int AuthPlain = 3;
		private const int AuthSaslPlain = 4;
		private const int AuthDigestMd5 = 5;
		private const int AuthKerberos = 6;
		private const int AuthXOAuth2 = 7;
		/// <summary>
		/// SSL modes compared with GetSslMode() during connect. Automatic mode on port 143 is
		/// treated as explicit, so the greeting is read and STARTTLS is sent before TLS starts.
		/// </summary>
		private const int SslAutomatic = 0;
		private const int SslImplicit = 1;
		private const int SslExplicit = 2;
		private const int SslNone = 3;
		public const int ResponseNone = 0;
		public const int ResponseOk = 1;
		public const int ResponseNo = 2;
		public const int ResponseBad = 3;
		public const int ResponseBye = 4;
		public const int ResponsePreauth = 5;
		public const int ResponseContinuation = 6;
		public const int ResponseUntagged = 7;
		/// <summary>
		/// Encoding codes passed to DecodeContent. Base64 is decoded directly; the others are
		/// handed to codec.SetFormat.
		/// </summary>
		private const int EncodingNone = 0;
		private const int EncodingBase64 = 1;
		private const int EncodingQuotedPrintable = 2;
		private const int EncodingUUEncode = 3;
		// The port for this protocol.
		internal const int ImapDefaultPort = 143;
		internal const int ImapSslPort = 993;
		internal const string OpenParen = "(";
		internal const string CloseParen = ")";

		/// <summary>
		/// Nonzero while an action or IDLE is in progress. DoActionInternal rejects a new action
		/// with BusyErrorCode unless the running one is ActionIdle.
		/// </summary>
		private int currentAction;
		/// <summary>
		/// Refines currentAction while it runs. SubActionSort makes SendTaggedCommand treat
		/// untagged lines as SORT results, and SubActionFetch makes a search parse FETCH replies.
		/// </summary>
		private int subAction;
		private int messageCount;
		/// <summary>
		/// messageSize and messageSizeLong are written together by the size parsers.
		/// messageSizeLong can also be set through the MessageSizeLong option.
		/// </summary>
		private long messageSize;
		private long messageSizeLong;
		/// <summary>
		/// Flat pairs of alias and target charset, for example {"x-a", "utf-8", "b", "iso-8859-1"}.
		/// Null means no aliases are set.
		/// </summary>
		private string[] charsetAliases;
		private int recentCount;
		private bool enableIdle;
		private bool disconnectAfterIdle;
		private bool suppressInfoEvents;
		private bool useUids;
		private bool fetchPeek;
		/// <summary>
		/// Raw text of the last untagged SEARCH or SORT line. It is null after a reset, and a
		/// search sets it to "" before it runs.
		/// </summary>
		private string searchResponse;
		private bool mailboxSelected;
		private bool overwriteFiles;
		private bool headersFolded;
		private long partOffset;
		private long partLimit;
		private bool ignoreEmptyHeaderFields;
		private bool autoDecodeText;
		private bool decodeTransfer;
		private bool alwaysReturnUids;
		/// <summary>
		/// When true, a search only reports the matching ids through OnMessageInfo and does not
		/// fetch details for them.
		/// </summary>
		private bool skipFetchAfterSearch;
		/// <summary>
		/// Incremented before each tagged command and formatted with FormatHexUpper to make the
		/// tag. The tagged reply must start with the same text.
		/// </summary>
		private int commandTag;
		private IMailEvents events;
		private bool useAttachmentNameParam;
		private bool includeHeaders;
		private bool fetchTextAndHeaders;
		private bool sendIdCommand;
		private string aclIdentifier = "";
		private string aclRights = "";
		private string rawCommand = "";
		private string mailbox = "Inbox";
		private string mailboxFlags = "";
		private string transferEncoding = "";
		private string messageCharset = "";
		private string mimeType = "";
		private string envelopeDate = "";
		private string internalDate = "";
		private string messageFlags = "";
		private string fromText = "";
		/// <summary>
		/// A value of -1 means no limit. AddHeader stops adding new header entries once this many
		/// are stored.
		/// </summary>
		private int headerLimit = -1;
		private Support.ObjectList headers = new Support.ObjectList();
		private string messageUid = "";
		private string inReplyTo = "";
		private string envelopeMessageId = "";
		private string replyToText = "";
		private string senderText = "";
		private string messageSet = "";
		private string infoGmailMessageId = "";
		private string infoGmailThreadId = "";
		private string infoGmailLabels = "";
		private string subject = "";
		private ByteBuffer messageText = new ByteBuffer();
		private string messageTextCharset = "";
		private string newMailboxName = "";
		private string partId = "";
		private string password = "";
		private string mimePartHeaders = "";
		private string searchCriteria = "";
		private string sortCriteria = "";
		private string capabilities = "";
		private string lastFetchResponse = "";
		/// <summary>
		/// FETCH attribute list used for message info. SetProfile swaps in a list with the Gmail
		/// items X-GM-MSGID, X-GM-THRID and X-GM-LABELS.
		/// </summary>
		private string fetchItems = "(FLAGS INTERNALDATE RFC822.SIZE ENVELOPE BODYSTRUCTURE)";
		private string userName = "";
		private bool decodeHeaders = true;
		private string uidValidity = "";
		private string authorizationId = "";
		private string partTransferEncoding = "";
		private string partCharset = "";
		/// <summary>
		/// Each limit is -1 for unlimited. A value of 0 stores nothing, because the On* handlers
		/// add only when the limit is positive and the count is below it; events are still raised.
		/// </summary>
		private int messagePartLimit = -1;
		private int messageInfoLimit = -1;
		private int mailboxLimit = -1;
		private Support.ObjectList recipients = new Support.ObjectList();
		private Support.ObjectList messageParts = new Support.ObjectList();
		private Support.ObjectList messageInfos = new Support.ObjectList();
		private Support.ObjectList mailboxes = new Support.ObjectList();
		private bool utf7MailboxNames = true;
		/// <summary>
		/// Converts mailbox names when utf7MailboxNames is set and decodes quoted-printable lines.
		/// ResetFields replaces it with a new instance.
		/// </summary>
		private ByteStream codec = new ByteStream(null, new object());
		private string appendDateTime = "";
		/// <summary>
		/// When StoreItemName is non-empty, BuildStoreArgument stores this item and StoreItemValue
		/// instead of FLAGS and messageFlags. The Gmail label methods set both and clear them in
		/// finally.
		/// </summary>
		protected internal string StoreItemName = "";
		protected internal string StoreItemValue = "";
		private string profile = "";
		/// <summary>
		/// Tag of the running IDLE command. RaiseDataIn compares incoming lines with it to detect
		/// the end of IDLE.
		/// </summary>
		private string idleTag = "";
		/// <summary>
		/// Gmail search terms that AppendGmailSearch adds to a plain SEARCH when the profile
		/// contains "gmail".
		/// </summary>
		private string gmailSearchRaw = "";
		private string gmailSearchMsgId = "";
		private string gmailSearchThreadId = "";
		private string gmailSearchLabels = "";
		/// <summary>
		/// OnMessageInfo overwrites these with the values of the latest reported message. The label
		/// store methods send gmailMessageLabels.
		/// </summary>
		private string gmailMessageId = "";
		private string gmailMessageThreadId = "";
		private string gmailMessageLabels = "";

		/// <summary>
		/// Keeps the event target only when it implements IMailEvents; otherwise events stays null
		/// and the On* methods raise nothing.
		/// </summary>
		public ImapSession(object e, object o) : base(e, o)
		{
			if (e is IMailEvents) {
				events = (IMailEvents)e;
			}
			ResetFields();
		}

		public override void Reset()
		{
			ResetFields();
		}

		/// <summary>
		/// Returns session fields to their construction defaults. profile, charsetAliases, idleTag,
		/// disconnectAfterIdle and the Gmail search and message fields are not touched here, so
		/// they survive Reset.
		/// </summary>
		private void ResetFields()
		{
			aclIdentifier = "";
			aclRights = "";
			currentAction = 0;
			subAction = 0;
			rawCommand = "";
			mailbox = "Inbox";
			mailboxFlags = "";
			transferEncoding = "";
			messageCharset = "";
			mimeType = "";
			messageCount = 0;
			envelopeDate = "";
			internalDate = "";
			messageFlags = "";
			fromText = "";
			headerLimit = -1;
			headers = new Support.ObjectList();
			messageUid = "";
			inReplyTo = "";
			envelopeMessageId = "";
			replyToText = "";
			senderText = "";
			messageSet = "";
			infoGmailMessageId = "";
			infoGmailThreadId = "";
			infoGmailLabels = "";
			messageSize = 0L;
			messageSizeLong = 0L;
			subject = "";
			messageText = new ByteBuffer();
			messageTextCharset = "";
			newMailboxName = "";
			partId = "";
			password = "";
			recentCount = 0;
			mimePartHeaders = "";
			searchCriteria = "";
			sortCriteria = "";
			capabilities = "";
			lastFetchResponse = "";
			fetchItems = "(FLAGS INTERNALDATE RFC822.SIZE ENVELOPE BODYSTRUCTURE)";
			enableIdle = false;
			useUids = false;
			fetchPeek = false;
			userName = "";
			searchResponse = null;
			mailboxSelected = false;
			overwriteFiles = false;
			headersFolded = false;
			suppressInfoEvents = false;
			partOffset = 0L;
			partLimit = 0L;
			ignoreEmptyHeaderFields = false;
			decodeTransfer = false;
			autoDecodeText = false;
			decodeHeaders = true;
			alwaysReturnUids = false;
			uidValidity = "";
			skipFetchAfterSearch = false;
			authorizationId = "";
			partTransferEncoding = "";
			partCharset = "";
			commandTag = 0;
			messagePartLimit = -1;
			messageInfoLimit = -1;
			mailboxLimit = -1;
			recipients = new Support.ObjectList();
			messageParts = new Support.ObjectList();
			messageInfos = new Support.ObjectList();
			mailboxes = new Support.ObjectList();
			utf7MailboxNames = true;
			codec = new ByteStream(null, new object());
			appendDateTime = "";
			useAttachmentNameParam = false;
			StoreItemName = "";
			StoreItemValue = "";
			includeHeaders = false;
			fetchTextAndHeaders = false;
			sendIdCommand = false;

			// Set invariant default properties.
			SetCustomData(EmptyBytes.CrLfBytes);
			// Puts the mailbox-name codec into modified UTF-7 mode. EncodeMailbox and
			// DecodeMailbox depend on it when utf7MailboxNames is true.
			codec.SetModifiedUtf7(true);
			try {
				SetRemotePort(ImapDefaultPort);
			} catch (MailException ) {
				// this can't throw an exception.
			}
			// The default mode is set to the plain IMAP port value, 143.
			DefaultMode = ImapDefaultPort;
		}

		public override void SetEventTargets(object e)
		{
			if (e is IMailEvents) {
				events = (IMailEvents)e;
			}
			base.SetEventTargets(e);
		}

		/// <summary>
		/// Receives an authentication mechanism code; the AuthMechanism option routes here.
		/// Choosing Kerberos also sets useSystemSspi before the base class stores the value.
		/// </summary>
		public override void SetRetryCount(int e)
		{
			if (e == AuthKerberos) {
				useSystemSspi = true;
			}
			base.SetRetryCount(e);
		}

		/// <summary>
		/// Mode 0 clears the text charset and mode 1 selects ISO-2022-JP. Other values only reach
		/// the base class.
		/// </summary>
		public override void SetEncodingMode(int e)
		{
			base.SetEncodingMode(e);
			if (e == 0) {
				TextEncoder.UseCharset(null);
			}
			else if (e == 1) {
				TextEncoder.UseCharset("ISO-2022-JP");
			}
		}

		/// <summary>
		/// Gets or sets configuration by option name. A query returns the value as a string; a set
		/// stores it and returns "". IsIDLING, GmailResetMessageLabels, GmailUnsetMessageLabels,
		/// GmailId, GmailLabels and GmailThreadId act only on queries, and GmailAddMessageLabels
		/// acts only on sets. When the mode does not match, the call falls through to
		/// base.ApplyOption.
		/// </summary>
		protected internal override string ApplyOption(PropertyRequest e) {
			// Set this property or call the appropriate method.
			if (e.Matches("AlwaysReturnUIDs")) {
				if (e.IsQuery()) {
					return (alwaysReturnUids).ToString() ?? "";
				} else {
					alwaysReturnUids = e.GetBool(); 
				}
			}
			else if (e.Matches("PrivateSimpleSearch")) {
				if (e.IsQuery()) {
					// Runs a search with the current searchCriteria and returns the matching ids
					// as a space-separated string.
					return SimpleSearch();
				}
			}
			else if (e.Matches("FetchOption")) {
				if (e.IsQuery()) {
					return fetchItems;
				} else {
					fetchItems = e.GetValue(); 
				}
			}
			else if (e.Matches("EnableIMAPIDLE")) {
				if (e.IsQuery()) {
					return (enableIdle).ToString() ?? "";
				} else {
					enableIdle = e.GetBool(); 
				}
			}
			else if (e.Matches("MessagePartLimit")) {
				if (e.IsQuery()) {
					return (messagePartLimit).ToString() ?? "";
				} else {
					messagePartLimit = e.GetInt(); 
				}
			}
			else if (e.Matches("MessageInfoLimit")) {
				if (e.IsQuery()) {
					return (messageInfoLimit).ToString() ?? "";
				} else {
					messageInfoLimit = e.GetInt(); 
				}
			}
			else if (e.Matches("MailboxLimit")) {
				if (e.IsQuery()) {
					return (mailboxLimit).ToString() ?? "";
				} else {
					mailboxLimit = e.GetInt(); 
				}
			}
			else if (e.Matches("HeaderLimit")) {
				if (e.IsQuery()) {
					return (headerLimit).ToString() ?? "";
				} else {
					headerLimit = e.GetInt(); 
				}
			}
			else if (e.Matches("IgnoreEmptyHeaderFields")) {
				if (e.IsQuery()) {
					return (ignoreEmptyHeaderFields).ToString() ?? "";
				} else {
					ignoreEmptyHeaderFields = e.GetBool(); 
				}
			}
			else if (e.Matches("AuthorizationIdentity")) {
				if (e.IsQuery()) {
					return authorizationId ?? "";
				} else {
					authorizationId = e.GetValue(); 
				}
			}
			else if (e.Matches("AutoDecodeText")) {
				if (e.IsQuery()) {
					return (autoDecodeText).ToString() ?? "";
				} else {
					autoDecodeText = e.GetBool(); 
				}
			}
			else if (e.Matches("AutoDecodeHeaders")) {
				if (e.IsQuery()) {
					return (GetDecodeHeaders()).ToString() ?? "";
				} else {
					SetDecodeHeaders(e.GetBool()); 
				}
			}
			else if (e.Matches("FetchAfterSearch")) {
				if (e.IsQuery()) {
					// The stored flag is the inverse of the option, so FetchAfterSearch=True
					// clears skipFetchAfterSearch.
					return (!skipFetchAfterSearch).ToString() ?? "";
				} else {
					skipFetchAfterSearch = !e.GetBool(); 
				}
			}
			else if (e.Matches("MessageSizeLong")) {
				if (e.IsQuery()) {
					return (messageSizeLong).ToString() ?? "";
				} else {
					messageSizeLong = e.GetLongValue(); 
				}
			}
			else if (e.Matches("FetchMessageMIMEPartHeaders")) {
				if (e.IsQuery()) {
					return "";
				}
				else {
					// Setting this option fetches the MIME headers of the part whose id is the
					// given value. The headers text is returned at once; a query returns "".
					FetchMimePartHeaders(e.GetValue());
					return mimePartHeaders;
				}
			}
			else if (e.Matches("UTF7MailboxNames")) {
				if (e.IsQuery()) {
					return (utf7MailboxNames).ToString() ?? "";
				} else {
					utf7MailboxNames = e.GetBool(); 
				}
			}
			else if (e.Matches("AppendToMailboxDateTime")) {
				if (e.IsQuery()) {
					return appendDateTime;
				}
				else {
					appendDateTime = e.GetValue();
				}
			}
			else if (e.Matches("UseAttachmentNameParam")) {
				if (e.IsQuery()) {
					return (useAttachmentNameParam).ToString() ?? "";
				} else {
					useAttachmentNameParam = e.GetBool(); 
				}
			}
			else if (e.Matches("AuthMechanism")) {
				if (e.IsQuery()) {
					return (GetRetryCount()).ToString() ?? "";
				} else {
					SetRetryCount(e.GetInt()); 
				}
			}
			else if (e.Matches("IncludeHeaders")) {
				if (e.IsQuery()) {
					return (includeHeaders).ToString() ?? "";
				} else {
					includeHeaders = e.GetBool(); 
				}
			}
			else if (e.Matches("FetchTextAndHeaders")) {
				if (e.IsQuery()) {
					return (fetchTextAndHeaders).ToString() ?? "";
				} else {
					fetchTextAndHeaders = e.GetBool(); 
				}
			}
			else if (e.Matches("SendIDCommand")) {
				if (e.IsQuery()) {
					return (sendIdCommand).ToString() ?? "";
				} else {
					sendIdCommand = e.GetBool(); 
				}
			}
			else if (e.Matches("CharsetAlias")) {
				if (e.IsQuery()) {
					return GetCharsetAliases();
				} else {
					SetCharsetAliases(e.GetValue()); 
				}
			}
			else if (e.Matches("FetchMessageInfoResp")) {
				if (e.IsQuery()) {
					return GetLastFetchResponse();
				} else {
					// Setting this option parses a FETCH response line supplied by the caller.
					// messageInfos and messageParts are filled, but no MessageInfo or MessagePart
					// events are raised.
					ParseFetchInfoResponse(e.GetValue()); 
				}
			}
			else if (e.Matches("MessageHeadersStringFolded")) {
				if (e.IsQuery()) {
					return headersFolded ? "True" : "False";
				} else {
					headersFolded = e.GetBool(); 
				}
			}
			else if (e.Matches("IsIDLING") && e.IsQuery()) {
				// True while connected and either the blocking IDLE (ActionIdle) or the background
				// IDLE (StateIdling) is active.
				if (IsConnected2() && (currentAction == ActionIdle || currentAction == StateIdling)) {
					return "True";
				}
				return "False";
			}
			else if (e.Matches("Profile")) {
				if (e.IsQuery()) {
					return profile;
				} else {
					SetProfile(e.GetValue()); 
				}
			}
			else if (e.Matches("GmailMessageLabels")) {
				if (e.IsQuery()) {
					return gmailMessageLabels;
				} else {
					gmailMessageLabels = e.GetValue(); 
				}
			}
			else if (e.Matches("GmailMessageId")) {
				if (e.IsQuery()) {
					return gmailMessageId;
				} else {
					gmailMessageId = e.GetValue(); 
				}
			}
			else if (e.Matches("GmailMessageThreadId")) {
				if (e.IsQuery()) {
					return gmailMessageThreadId;
				} else {
					gmailMessageThreadId = e.GetValue(); 
				}
			}
			else if (e.Matches("GmailSearchCriteriaString")) {
				if (e.IsQuery()) {
					return gmailSearchRaw;
				} else {
					gmailSearchRaw = e.GetValue(); 
				}
			}
			else if (e.Matches("GmailSearchCriteriaId")) {
				if (e.IsQuery()) {
					return gmailSearchMsgId;
				} else {
					gmailSearchMsgId = e.GetValue(); 
				}
			}
			else if (e.Matches("GmailSearchCriteriaThreadId")) {
				if (e.IsQuery()) {
					return gmailSearchThreadId;
				}
				else {
					gmailSearchThreadId = e.GetValue();
				}
			}
			else if (e.Matches("GmailSearchCriteriaLabels")) {
				if (e.IsQuery()) {
					return gmailSearchLabels;
				}
				else {
					gmailSearchLabels = e.GetValue();
				}
			}
			else if (e.Matches("GmailResetMessageLabels") && e.IsQuery()) {
				// A query of this name replaces the message labels with gmailMessageLabels by
				// sending a STORE command.
				ResetGmailLabels();
			}
			else if (e.Matches("GmailAddMessageLabels") && !e.IsQuery()) {
				AddGmailLabels(e.GetValue());
			}
			else if (e.Matches("GmailUnsetMessageLabels") && e.IsQuery()) {
				RemoveGmailLabels();
			}
			else if (e.Matches("GmailId") && e.IsQuery()) {
				return ((EntryRecord2)messageInfos.GetItem(e.GetIndex())).GetComment();
			}
			else if (e.Matches("GmailLabels") && e.IsQuery()) {
				return ((EntryRecord2)messageInfos.GetItem(e.GetIndex())).GetExtra();
			}
			else if (e.Matches("GmailThreadId") && e.IsQuery()) {
				return ((EntryRecord2)messageInfos.GetItem(e.GetIndex())).GetTag();
			}
			else {
				return base.ApplyOption(e);
			}
			// Reached by matched names that return nothing of their own, such as sets and the
			// label commands.
			return "";
		}

		// USER-FACING METHODS

		public void StartIdle()
		{
			// Starts a background IDLE. It refuses while any action runs and remembers whether the
			// session was disconnected, so EndIdle can disconnect again. HasCapability may connect
			// to run CAPABILITY. The mailbox is selected, IDLE is sent without waiting, and
			// auto-read is turned on so replies come through RaiseDataIn. idleTag copies
			// commandTag after SendTaggedCommand has incremented it.
			if (currentAction != 0) {
				throw new MailException(BusyErrorCode, "Busy performing current action.");
			}
			disconnectAfterIdle = !IsConnected2();
			try {
				if (!HasCapability("IDLE")) {
					throw new MailException(ProtocolErrorCode, "The IMAP server does not support IDLE.");
				}
				BeginAction(ActionSelect);
				SendTaggedCommand("IDLE", null, null, null, false);
				SetAutoRead(true);
				currentAction = StateIdling;
				idleTag = CodecUtilities.FormatHexUpper(commandTag);
			}
			finally {
				// If StateIdling was not reached, for example because the server lacks IDLE, a
				// connection that was opened here is closed again.
				if (currentAction != StateIdling && IsConnected2() && disconnectAfterIdle) {
					try {
						DisconnectInternal(false, false);
					} catch (MailException ) {
						// suppress error as we're in finally
					}
				}
			}
		}

		/// <summary>
		/// Returns quietly when nothing is running and throws when any action other than the
		/// background IDLE is active, including the DONE phase. EndIdle(true) waits for the tagged
		/// reply.
		/// </summary>
		public void StopIdle()
		{
			if (currentAction == 0) {
				return;
			}
			if (currentAction != StateIdling) {
				throw new MailException(ProtocolErrorCode, "IDLE has not yet started. Please wait and retry the action.");
			}
			EndIdle(true);
		}

		public void AppendMessage()
		{
			BeginAction(ActionAppend);
		}

		public void CheckMailbox()
		{
			BeginAction(ActionCheck);
		}

		public void CloseMailbox()
		{
			BeginAction(ActionClose);
		}

		/// <summary>
		/// After login, sends an ID command when sendIdCommand is set and the server advertises ID.
		/// A Gmail profile requires the X-GM-EXT-1 capability; without it the session disconnects
		/// and throws GmailExtensionError.
		/// </summary>
		public void Connect()
		{
			BeginAction(ActionConnect);
			if (sendIdCommand && HasCapability("ID")) {
				string command = "ID (\"name\" \"BribeNexIMAP\")";
				SendRawCommand(command);
			}
			if (profile.Contains("gmail") && !HasCapability("X-GM-EXT-1")) {
				Disconnect();
				throw new MailException(GmailExtensionError, "Gmail extensions are not supported: Connection aborted.");
			}
		}

		public void CopyMessages()
		{
			BeginAction(ActionCopy);
		}

		public void CreateMailbox()
		{
			BeginAction(ActionCreate);
		}

		public void DeleteMailbox()
		{
			BeginAction(ActionDelete);
		}

		public void MarkMessagesDeleted()
		{
			BeginAction(ActionMarkDeleted);
		}

		public void DeleteAcl(string aclIdentifierA)
		{
			aclIdentifier = aclIdentifierA;
			BeginAction(ActionDeleteAcl);
		}

		public void GetAcl() {
			BeginAction(ActionGetAcl);
		}

		public void SetAcl(string aclIdentifierA, string aclRightsA)
		{
			aclIdentifier = aclIdentifierA;
			aclRights = aclRightsA;
			BeginAction(ActionSetAcl);
		}

		/// <summary>
		/// Forces skipFetchAfterSearch and searches, then returns the text after the second space
		/// of the untagged reply. For "* SEARCH 2 5 9" the spaces are at 1 and 8, so "2 5 9" is
		/// returned. "* SEARCH" with no hits has one space and gives "". The finally block restores
		/// skipFetchAfterSearch to false.
		/// </summary>
		private string SimpleSearch()
		{
			skipFetchAfterSearch = true;
			try {
				SearchMessages(searchCriteria);
				int i = searchResponse.IndexOf(" ", System.StringComparison.Ordinal);
				if (i == -1) {
					return "";
				}
				i = searchResponse.IndexOf(" ", i + 1, System.StringComparison.Ordinal);
				if (i == -1) {
					return "";
				}
				return CodecUtilities.SubstringFrom(searchResponse, i + 1);
			}
			finally {
				skipFetchAfterSearch = false;
			}
		}

		public override void Disconnect()
		{
			BeginAction(ActionDisconnect);
		}

		public void ExamineMailbox()
		{
			BeginAction(ActionExamine);
		}

		public void ExpungeMessages()
		{
			BeginAction(ActionExpunge);
		}

		public void FetchHeaders()
		{
			BeginAction(ActionFetchHeaders);
		}

		public void FetchMessageInfo()
		{
			messageCharset = "";
			partCharset = "";
			BeginAction(ActionFetchInfo);
		}

		public void SaveMessagePartToFile(string localFileA)
		{
			// The existing-file check runs before anything is sent. The argument becomes partId.
			// With decodeTransfer on, the part's MIME headers are fetched first so
			// partTransferEncoding and partCharset are known before WriteBodyLine decodes the
			// body.
			if (!overwriteFiles && FilePath.Length > 0 && new Support.FilePath(FilePath).FileExists()) {
				throw new MailException(FileExistsError, "LocalFile already exists and Overwrite is False.");
			}
			SetPartId(localFileA);
			if (decodeTransfer) {
				partTransferEncoding = "";
				partCharset = "";
				BeginAction(ActionFetchPartHeaders);
			}
			try {
				// With includeHeaders and an output target, the file is opened here and the part's
				// MIME headers are written through ProcessHeaders before the body fetch appends to
				// it. CloseOutputs runs in finally even when a fetch throws.
				if (HasTarget() && includeHeaders) {
					try {
						if (FilePath.Length != 0) {
							OpenLocalFile(0L);
						}
					} catch (MailException e) {
						KeepError(e);
						ReportInboundError(e);
					}
					DoActionInternal(ActionFetchMimeHeaders, localFileA);
				}
				BeginAction(ActionFetchPart);
			}
			finally {
				CloseOutputs();
			}
		}

		public void SaveMessageToFile() {
			// Same flow as SaveMessagePartToFile for the whole message. With fetchTextAndHeaders
			// the header comes within the full-body fetch and ParseMessageText splits it off, so
			// the separate header fetch is skipped.
			if (!overwriteFiles && FilePath.Length > 0 && new Support.FilePath(FilePath).FileExists()) {
				throw new MailException(FileExistsError, "LocalFile already exists and Overwrite is False.");
			}
			try {
				if (HasTarget() && includeHeaders) {
					try {
						if (FilePath.Length != 0) {
							OpenLocalFile(0L);
						}
					} catch (MailException e) {
						KeepError(e);
						ReportInboundError(e);
					}
					if (!fetchTextAndHeaders) {
						BeginAction(ActionFetchHeaders);
					}
				}
				BeginAction(ActionFetchText);
			} finally {
				CloseOutputs();
			}
		}

		public void ListMailboxes() {
			BeginAction(ActionList);
		}

		public void ListSubscribedMailboxes()
		{
			BeginAction(ActionListSubscribed);
		}

		public string EncodeMailboxName(string aString)
		{
			return DateTimeHelper.ConvertToLocalUsFormat(aString);
		}

		public void MoveMessages()
		{
			BeginAction(ActionMove);
		}

		public void Noop() {
			BeginAction(ActionNoop);
		}

		public void RenameMailbox(string newMailboxA)
		{
			newMailboxName = newMailboxA;
			BeginAction(ActionRename);
		}

		public void StoreMessageFlags()
		{
			BeginAction(ActionSetFlags);
		}

		public void SearchMessages(string messageA)
		{
			searchCriteria = messageA != null ? messageA : "";
			BeginAction(ActionSearch);
		}

		public void SelectMailbox()
		{
			BeginAction(ActionSelect);
		}

		public void AddMessageFlags(string messageFlagsA)
		{
			messageFlags = messageFlagsA;
			BeginAction(ActionAddFlags);
		}

		public void SubscribeMailbox()
		{
			BeginAction(ActionSubscribe);
		}

		public void RemoveMessageFlags()
		{
			BeginAction(ActionRemoveFlags);
		}

		public void UnsubscribeMailbox()
		{
			BeginAction(ActionUnsubscribe);
		}

		/// <summary>
		/// When a non-null stream is set, FilePath is cleared so output goes to the stream rather
		/// than to a file.
		/// </summary>
		public void ApplyConnectionSettings(Support.StreamAdapter aFile)
		{
			SetLocalStream(aFile);
			if (LocalStream != null) {
				FilePath = "";
			}
		}

		public void FetchMimePartHeaders(string localFileA)
		{
			DoActionInternal(ActionFetchMimeHeaders, localFileA);
		}

		public bool GetFetchPeek()
		{
			return fetchPeek;
		}

		public void SetFetchPeek(bool value)
		{
			fetchPeek = value;
		}

		public string GetAuthorizationId()
		{
			return authorizationId;
		}

		public void SetAuthorizationId(string value)
		{
			authorizationId = value;
		}

		public int GetCurrentAction()
		{
			return currentAction;
		}

		public long GetPartOffset()
		{
			return partOffset;
		}

		public void SetPartOffset(long value)
		{
			partOffset = value;
		}

		public long GetPartLimit()
		{
			return partLimit;
		}

		public void SetPartLimit(long value)
		{
			partLimit = value;
		}

		public void SetStoreItemName(string value)
		{
			StoreItemName = value;
		}

		public void SetStoreItemValue(string value)
		{
			StoreItemValue = value;
		}

		/// <summary>
		/// With enableIdle on, the literal text IDLE runs the blocking ActionIdle instead of a raw
		/// command. While ActionIdle runs, the next BeginAction sends DONE to end it.
		/// </summary>
		public void SendRawCommand(string value)
		{
			rawCommand = value != null ? value : "";
			if (enableIdle && CodecUtilities.EqualsIgnoreCase(value, "IDLE")) {
				BeginAction(ActionIdle);
				return;
			}
			BeginAction(ActionCommand);
		}

		public string GetCurrentMailbox()
		{
			return mailbox;
		}

		public void SetCurrentMailbox(string value)
		{
			mailbox = value != null ? value : "";
		}

		public string GetMailboxFlags()
		{
			return mailboxFlags;
		}

		/// <summary>
		/// EnsureRecipient throws code 202 for an index outside 0..count-1 and fills a null slot
		/// with an empty NamedAddress before it is returned.
		/// </summary>
		public NamedAddress GetRecipient(int recipientIndexA)
		{
			EnsureRecipient(recipientIndexA);
			return (NamedAddress)recipients.GetItem(recipientIndexA);
		}

		internal void EnsureRecipient(int index)
		{
			if (index < 0 ||  index >= recipients.GetCount()) {
				throw new MailException(202, "Invalid RecipientIndex.");
			}
			if (recipients.GetItem(index) == null) {
				recipients.SetItem(new NamedAddress(), index);
			}
		}

		public Support.ObjectList GetRecipients()
		{
			return recipients;
		}

		/// <summary>
		/// Joins the recipients of kind 0 (To) and kind 1 (Cc). ParseEnvelope assigns those kinds,
		/// and kind 2 for Bcc.
		/// </summary>
		public string GetToHeader()
		{
			return AddressListParser.JoinAddresses(recipients, 0);
		}

		public string GetCcHeader()
		{
			return AddressListParser.JoinAddresses(recipients, 1);
		}

		public int GetRecipientCount()
		{
			return recipients.GetCount();
		}

		/// <summary>
		/// A negative value is ignored. A smaller count truncates the list, and a larger one
		/// appends empty NamedAddress entries; SetMailboxCount follows the same rules.
		/// </summary>
		public void SetRecipientCount(int value)
		{
			if (value >= 0) {
				if (value <= recipients.GetCount()) {
					recipients.SetSize(value);
				}
				else  {
					for (int i = recipients.GetCount(); i < value; i++) {
						recipients.Add(new NamedAddress());
					}
				}
			}
		}

		public Support.ObjectList GetMessageInfos()
		{
			return messageInfos;
		}

		public int GetMessageInfoCount()
		{
			return messageInfos.GetCount();
		}

		public Support.ObjectList GetMessageParts()
		{
			return messageParts;
		}

		public int GetMessagePartCount()
		{
			return messageParts.GetCount();
		}

		public StringTriple GetMailbox(int mailboxInfoIndexA)
		{
			EnsureMailbox(mailboxInfoIndexA);
			return (StringTriple)mailboxes.GetItem(mailboxInfoIndexA);
		}

		internal void EnsureMailbox(int index)
		{
			if (index < 0 ||  index >= mailboxes.GetCount()) {
				throw new MailException(202, "Invalid MailboxIndex.");
			}
			if (mailboxes.GetItem(index) == null) {
				mailboxes.SetItem(new StringTriple(), index);
			}
		}

		public Support.ObjectList GetMailboxes() {
			return mailboxes;
		}

		public int GetMailboxCount()
		{
			return mailboxes.GetCount();
		}

		public void SetMailboxCount(int value)
		{
			if (value >= 0) {
				if (value <= mailboxes.GetCount()) {
					mailboxes.SetSize(value);
				}
				else {
					for (int i = mailboxes.GetCount(); i < value; i++) {
						mailboxes.Add(new StringTriple());
					}
				}
			}
		}

		public int GetLastResponseCode()
		{
			return GetRemotePort();
		}

		public void ConnectToPort(int value) {
			SetRemotePort(value);
		}

		public string GetHostName()
		{
			return GetRemoteHost();
		}

		public void SetHostName(string value)
		{
			SetRemoteHost(value);
		}

		public string GetTransferEncoding()
		{
			return transferEncoding;
		}

		public string GetMimeType()
		{
			return mimeType;
		}

		public int GetMessageCount()
		{
			return messageCount;
		}

		public string GetEnvelopeDate()
		{
			return envelopeDate;
		}

		public string GetInternalDate()
		{
			return internalDate;
		}

		public string GetMessageFlags()
		{
			return messageFlags;
		}

		public void SetMessageFlags(string value)
		{
			messageFlags = value != null ? value : "";
		}

		public string GetFromText()
		{
			return fromText;
		}

		public Support.ObjectList GetHeaders()
		{
			return headers;
		}

		public string GetHeadersText()
		{
			return BuildHeaderText(headersFolded);
		}

		public void ParseHeaders(string value)
		{
			HeaderParser.ParseHeaderList(headers, value);
		}

		public string GetMessageUid()
		{
			return messageUid;
		}

		public string GetInReplyTo()
		{
			return inReplyTo;
		}

		public string GetMessageId()
		{
			return envelopeMessageId;
		}

		public string GetReplyToText()
		{
			return replyToText;
		}

		public string GetSenderText()
		{
			return senderText;
		}

		public string GetMessageSet()
		{
			return messageSet;
		}

		/// <summary>
		/// A new or null message set clears transferEncoding and partTransferEncoding, since they
		/// describe the previously fetched message. Null is stored as "".
		/// </summary>
		public void SetMessageSet(string value)
		{
			if (value == null || !value.Equals(messageSet)) {
				transferEncoding = partTransferEncoding = "";
			}
			messageSet = value != null ? value : "";
		}

		public long GetBodyLength()
		{
			return messageSize;
		}

		public string GetSubject()
		{
			return subject;
		}

		/// <summary>
		/// Decodes messageText with the charset recorded by ParseMessageText after alias mapping,
		/// or with TextEncoder when none is recorded. On an exception it reports the error through
		/// OnStatus and decodes again with a null charset.
		/// </summary>
		public string GetDecodedMessage()
		{
			try {
				if (messageTextCharset.Length > 0) {
					return CodecUtilities.DecodeBytesCharsetChecked(messageText.ToArray(), ResolveCharsetAlias(messageTextCharset));
				}
				return TextEncoder.GetString(messageText.ToArray());
			} catch (System.Exception e) {
				MailException imapex = new MailException(e);
				OnStatus(imapex.ErrorCode(), imapex.GetDescription());
				return CodecUtilities.DecodeBytesCharsetChecked(messageText.ToArray(), null);
			}
		}

		/// <summary>
		/// Appends to the existing messageText rather than replacing it. The recorded charset is
		/// cleared, so GetDecodedMessage uses TextEncoder.
		/// </summary>
		public void SetMessageDataText(string value)
		{
			string str = value != null ? value : "";
			messageText.Append(TextEncoder.GetBytes(str));
			messageTextCharset = "";
		}

		public bool GetDecodeTransfer()
		{
			return decodeTransfer;
		}

		/// <summary>
		/// Also sets autoDecodeText, so full-text fetches are decoded along with parts.
		/// </summary>
		public void SetDecodeTransfer(bool value)
		{
			decodeTransfer = value;
			autoDecodeText = value;
		}

		public bool GetDecodeHeaders()
		{
			return decodeHeaders;
		}

		public void SetDecodeHeaders(bool value)
		{
			decodeHeaders = value;
		}

		public bool GetOverwriteFiles()
		{
			return overwriteFiles;
		}

		public void SetOverwriteFiles(bool value)
		{
			overwriteFiles = value;
		}

		public bool GetMessageHeadersFolded()
		{
			return headersFolded;
		}

		public void SetMessageHeadersFolded(bool value)
		{
			headersFolded = value;
		}

		public string GetPartId()
		{
			return partId;
		}

		public void SetPartId(string value)
		{
			partId = value != null ? value : "";
		}

		public string GetPassword()
		{
			return password;
		}

		public void SetPassword(string value)
		{
			password = value != null ? value : "";
		}

		public int GetRecentCount()
		{
			return recentCount;
		}

		public string GetSortCriteria()
		{
			return sortCriteria;
		}

		/// <summary>
		/// Strips outer parentheses in a loop: "((ARRIVAL))" becomes "(ARRIVAL)" and then
		/// "ARRIVAL", and "(DATE" becomes "DATE". The search and ApplySort code add one pair back.
		/// </summary>
		public void SetSortCriteria(string value)
		{
			if (value == null) {
				value = "";
			}
			while (value.StartsWith("(", System.StringComparison.Ordinal)) {
				int j = value.Length;
				if (value[j - 1] == ')') {
					j--;
				}
				value = CodecUtilities.SubstringRange(value, 1, j);
			}
			sortCriteria = value;
		}

		public bool GetUseUids()
		{
			return useUids;
		}

		public string GetUidValidity()
		{
			return uidValidity;
		}

		public void SetUseUids(bool value)
		{
			useUids = value;
		}

		public string GetUserName2()
		{
			return userName;
		}

		public void SetUserName2(string value)
		{
			userName = value != null ? value : "";
		}

		public string GetGmailMessageId()
		{
			return gmailMessageId;
		}

		public void SetGmailMessageId(string value)
		{
			gmailMessageId = value;
		}

		public string GetGmailMessageLabels()
		{
			return gmailMessageLabels;
		}

		public void SetGmailMessageLabels(string gmailMessageLabelsA)
		{
			gmailMessageLabels = gmailMessageLabelsA;
		}

		public string GetGmailMessageThreadId()
		{
			return gmailMessageThreadId;
		}

		public void SetGmailMessageThreadId(string value)
		{
			gmailMessageThreadId = value;
		}

		public string GetGmailSearchMsgId()
		{
			return gmailSearchMsgId;
		}

		public void SetGmailSearchMsgId(string gmailSearchCriteriaIdA)
		{
			gmailSearchMsgId = gmailSearchCriteriaIdA;
		}

		public string GetGmailSearchRaw()
		{
			return gmailSearchRaw;
		}

		public void SetGmailSearchRaw(string gmailSearchCriteriaLabelsA)
		{
			gmailSearchRaw = gmailSearchCriteriaLabelsA;
		}

		public string GetGmailSearchThreadId()
		{
			return gmailSearchThreadId;
		}

		public void SetGmailSearchThreadId(string value)
		{
			gmailSearchThreadId = value;
		}

		public string GetGmailSearchLabels()
		{
			return gmailSearchLabels;
		}

		public void SetGmailSearchLabels(string value)
		{
			gmailSearchLabels = value;
		}

		protected internal override int GetMaxLineLength3() {
			return 0;
		}


// PROTOCOL-SPECIFIC METHODS

		internal override void ReceiveResponse()
		{

			// Text and part fetches use the plain base read, because ParseMessageText reads the
			// literal lines itself. Other replies are joined: a line ending in "{n}" announces n
			// literal bytes, which are appended after a CRLF, and the loop reads on until a line
			// no longer ends with "}".
			try {
				transport.Configure(true);
				if (currentAction == ActionFetchText || currentAction == ActionFetchPart) {
					base.ReceiveResponse();
					return;
				}
				Support.TextBuilder sb2 = new Support.TextBuilder();
				while (true) {
					base.ReceiveResponse();
					sb2.Append(ResponseText);
					if (!ResponseText.EndsWith("}", System.StringComparison.Ordinal)) {
						break;
					}
					// For "* 3 FETCH (BODY[HEADER] {342}" the digits between the last "{" and the
					// final "}" give n = 342.
					int i = ResponseText.LastIndexOf("{", System.StringComparison.Ordinal) + 1;
					int n = int.Parse(CodecUtilities.SubstringRange(ResponseText, i, ResponseText.Length - 1));
					sb2.Append(CrLfText);
					ProgressTrackers[1].Total = n;
					if (n > 0) {
						if (currentAction != ActionFetchInfo) {
							OnProgress(1);
						}
						// The CRLF delimiter set in ResetFields is switched off while the raw
						// literal is read and restored afterwards. Bytes are taken in chunks of at
						// most GetMaxLineLength under SyncRoot and decoded as Latin-1, so each
						// byte becomes one character. Progress events are not raised for
						// message-info fetches.
						SetCustomData(EmptyBytes.NoBytes);

						lock (SyncRoot) {
							int total = 0;
							while (total < n)  {
								int r = n - total;
								r = System.Math.Min(r, GetMaxLineLength());
								transport.SetSendLimit(r);
								SetAutoRead(true);
								WaitRemaining();
								if (ReceiveBuffer.GetLength() > 0) {
									int avail = System.Math.Min(r, ReceiveBuffer.GetLength());
									total += avail;
									string ss = CodecUtilities.DecodeLatin1Bytes(ReceiveBuffer.CopyRange(0, avail));
									ReceiveBuffer.RemoveRange(0, avail);
									if (currentAction != ActionFetchInfo) {
										OnTransfer(1, total, ss);
									}
                                    sb2.Append(ss);
								}
							}
							SetAutoRead(false);
						}
						if (currentAction != ActionFetchInfo) {
							OnFinished(1);
						}
						transport.SetSendLimit(0);
						SetCustomData(EmptyBytes.CrLfBytes);
					}
				}
				ResponseText = sb2.GetText();
			}
			finally {
				transport.Configure(false);
			}
		}

		/// <summary>
		/// Any parse failure gives 0, so "NIL" or an empty count reads as zero; ParseLongSafe does
		/// the same for long values.
		/// </summary>
		internal static int ParseIntSafe(string sA)
		{
			try {
				return int.Parse(sA);
			}
			catch (System.Exception ) {
				return 0;
			}
		}

		internal static long ParseLongSafe(string sA)
		{
			try {
				return long.Parse(sA);
			}
			catch (System.Exception ) {
				return 0L;
			}
		}

		// Lower-level methods

		private string FindParameter(byte[] buffer, string name)
		{
			// Walks a parameter list of name/value pairs such as ("CHARSET" "UTF-8" "NAME"
			// "a.txt"). Names compare case-insensitively, and the matching value is
			// header-decoded. A trailing name without a value, or no match, gives "".
			ImapTokenizer el = new ImapTokenizer(buffer, true);
			while (el.HasMore()) {
				string sn = DecodeToken(el.ReadValue());
				if (!el.HasMore()) {
					return "";
				}
				string sv = DecodeToken(el.ReadValue());
				if (CodecUtilities.EqualsIgnoreCase(sn, name)) {
					return DecodeHeaderValue(sv);
				}
			}
			return "";
		}

		/// <summary>
		/// Skips the leading parenthesized child bodies and unquotes the first token after them.
		/// For (("TEXT" ...)("TEXT" ...) "ALTERNATIVE") the result is ALTERNATIVE.
		/// </summary>
		private string ReadMultipartSubtype(byte[] buffer)
		{
			byte[] sse = null;
			ByteBuffer os = new ByteBuffer();
			ImapTokenizer tse = new ImapTokenizer(buffer, true);
			while (tse.HasMore() && (sse == null || sse[0] == '(')) {
				sse = tse.ReadNextToken(false);
			}
			if (sse != null) {
				ImapTokenizer.ReadQuotedString(sse, 0, os);
			}
			return os.ToText();
		}

		/// <summary>
		/// Uses the configured text encoding when one is set, otherwise Latin-1, which maps bytes
		/// to characters one to one.
		/// </summary>
		private string DecodeToken(byte[] buffer)
		{
			if (TextEncoder.EncodingName().Length > 0) {
				return TextEncoder.DecodeRange(buffer, 0, buffer.Length);
			}
			return CodecUtilities.DecodeLatin1Bytes(buffer);
		}

		/// <summary>
		/// Handles SELECT, EXAMINE and NOOP untagged lines: "* FLAGS (...)" sets mailboxFlags, "*
		/// 23 EXISTS" sets messageCount, and "* 2 RECENT" sets recentCount. For "* OK [UIDVALIDITY
		/// 42] ..." the trimmed text between the keyword and "]" gives "42".
		/// </summary>
		private void ParseSelectResponse()
		{
			ImapTokenizer el = new ImapTokenizer(CodecUtilities.EncodeLatin1Bytes(ResponseText));
			el.ReadValue();
			string sn = DecodeToken(el.ReadValue());
			string sv = DecodeToken(el.ReadValue());
			if (CodecUtilities.EqualsIgnoreCase(sn, "FLAGS")) {
				mailboxFlags = sv;
				return;
			}
			if (CodecUtilities.EqualsIgnoreCase(sv, "EXISTS")) {
				messageCount = ParseIntSafe(sn);
				return;
			}
			if (CodecUtilities.EqualsIgnoreCase(sv, "RECENT")) {
				recentCount = ParseIntSafe(sn);
				return;
			}
			if (CodecUtilities.EqualsIgnoreCase(sn, "OK")) {
				int i = ResponseText.ToLower(System.Globalization.CultureInfo.InvariantCulture).IndexOf("uidvalidity", System.StringComparison.Ordinal);
				if (i == -1) {
					return;
				}
				i += "uidvalidity".Length;
				int j = ResponseText.IndexOf("]", i, System.StringComparison.Ordinal);
				if (j == -1) {
					return;
				}
				uidValidity = CodecUtilities.SubstringRange(ResponseText, i, j).Trim();
			}
		}

		/// <summary>
		/// EXISTS, RECENT and EXPUNGE updates are skipped. For "* LIST (\HasNoChildren) "/" INBOX",
		/// the flags token lands in sName and the UTF-7-decoded name in sFlags, so OnMailboxList
		/// receives the name, the delimiter and the flags in that order.
		/// </summary>
		private void ParseListResponse()
		{
			if (IsStatusUpdate()) {
				return;
			}
			ImapTokenizer el = new ImapTokenizer(CodecUtilities.EncodeLatin1Bytes(ResponseText));
			el.ReadValue();
			el.ReadValue();
			string sName = DecodeToken(el.ReadValue());
			string sDelim = DecodeToken(el.ReadValue());
			string sFlags = DecodeMailbox(DecodeToken(el.ReadValue()));
			OnMailboxList(sFlags, sDelim, sName);
		}

		/// <summary>
		/// "a=utf-8,b=latin1" becomes {"a","utf-8","b","latin1"}. A string without "=" clears the
		/// aliases. A non-empty entry without "=" maps to "", and an unusable entry leaves its two
		/// slots null.
		/// </summary>
		private void SetCharsetAliases(string str)
		{
			if (CodecUtilities.IsNullOrEmpty(str) || !str.Contains("=")) {
				charsetAliases = null;
				return;
			}
			string[] aliased = CodecUtilities.SplitByAnyChar(str, ",", true, false);
			charsetAliases = new string[aliased.Length * 2];
			for (int i = 0; i < aliased.Length; i++) {
				string[] aa = CodecUtilities.SplitByAnyChar(aliased[i], "=", true, false);
				if (aa.Length == 2 || (aa.Length == 1 && !CodecUtilities.IsNullOrEmpty(aa[0]))) {
					charsetAliases[i * 2] = aa[0];
					charsetAliases[(i * 2) + 1] = aa.Length > 1 ? aa[1] : "";
				}
			}
		}

		/// <summary>
		/// Rebuilds the alias=target text from the pairs, skipping pairs whose alias is null or
		/// empty.
		/// </summary>
		private string GetCharsetAliases()
		{
			if (charsetAliases == null || charsetAliases.Length < 2) {
				return "";
			}
			string ret = "";
			for (int i = 0; i < charsetAliases.Length - 1; i += 2) {
				if (ret.Length > 0) {
					ret += ",";
				}
				if (!CodecUtilities.IsNullOrEmpty(charsetAliases[i])) {
					ret += charsetAliases[i];
					ret += "=";
					ret += charsetAliases[i + 1];
				}
			}
			return ret;
		}

		/// <summary>
		/// Turns the event flag back off in finally, so an exception during parsing does not leave
		/// events muted.
		/// </summary>
		private void ParseFetchInfoResponse(string fetchListA)
		{
			suppressInfoEvents = true;
			try {
				ParseFetch(fetchListA);
			}
			finally {
				suppressInfoEvents = false;
			}
		}

		private string GetLastFetchResponse()
		{
			return lastFetchResponse;
		}

		/// <summary>
		/// Compares with Equals, so matching is case-sensitive, and the first matching alias wins.
		/// An unmatched or null value is returned unchanged.
		/// </summary>
		private string ResolveCharsetAlias(string value)
		{
			if (charsetAliases == null || charsetAliases.Length < 2 || value == null) {
				return value;
			}
			for (int i = 0; i < charsetAliases.Length - 1; i += 2) {
				if (value.Equals(charsetAliases[i])) {
					return charsetAliases[i + 1];
				}
			}
			return value;
		}

		/// <summary>
		/// Reads one IMAP address structure (name, route, mailbox, host). The name is
		/// header-decoded, the route is skipped, and the email becomes mailbox@host.
		/// </summary>
		private NamedAddress ParseAddress(byte[] buffer)
		{
			ImapTokenizer el = new ImapTokenizer(buffer, true);
			string sep = DecodeToken(el.ReadValue());
			string name = DecodeHeaderValue(sep);
			el.ReadValue();
			string emailAddress = DecodeToken(el.ReadValue()) + "@" + DecodeToken(el.ReadValue());
			return new NamedAddress(name, emailAddress, "", 0);
		}

		/// <summary>
		/// NIL or "()" gives "". Otherwise each address is formatted and joined with ", " until the
		/// tokenizer returns an empty token.
		/// </summary>
		private string FormatAddressList(byte[] buffer)
		{
			buffer = NilToEmpty(buffer);
			if (buffer.Length == 0 || buffer.Length == 2 && buffer[0] == '(' && buffer[1] == ')') {
				return "";
			}
			ImapTokenizer el = new ImapTokenizer(buffer, true);
			byte[] sb = el.ReadNextToken(false);
			Support.TextBuilder ret = new Support.TextBuilder(ParseAddress(sb).FormatAddress());
            sb = el.ReadNextToken(false);
            while (sb.Length != 0) {
				ret.Append(", ").Append(ParseAddress(sb).FormatAddress());
                sb = el.ReadNextToken(false);
			}
			return ret.GetText();
		}

		private Support.ObjectList ParseAddressList(byte[] buffer)
		{
			Support.ObjectList ret = new Support.ObjectList();
			buffer = NilToEmpty(buffer);
			if (buffer.Length == 0 || buffer.Length == 2 && buffer[0] == '(' && buffer[1] == ')') {
				return ret;
			}
			ImapTokenizer el = new ImapTokenizer(buffer, true);
			byte[] sb = el.ReadNextToken(false);
			ret.Add(ParseAddress(sb));
			while ((sb = el.ReadNextToken(false)).Length != 0) {
				ret.Add(ParseAddress(sb));
			}
			return ret;
		}

		/// <summary>
		/// Reads the IMAP ENVELOPE fields in order: date, subject, from, sender, reply-to, to, cc,
		/// bcc, in-reply-to and message-id. To, Cc and Bcc entries are appended to recipients with
		/// kinds 0, 1 and 2, after ClearMessageInfo has given recipients a fresh list.
		/// </summary>
		private void ParseEnvelope(byte[] buffer)
		{
			ImapTokenizer el = new ImapTokenizer(buffer, true);
			envelopeDate = NilToEmptyString(DecodeToken(el.ReadValue()));
			subject = DecodeHeaderValue(DecodeToken(el.ReadValue()));
			fromText = FormatAddressList(el.ReadNextToken(false));
			senderText = FormatAddressList(el.ReadNextToken(false));
			replyToText = FormatAddressList(el.ReadNextToken(false));
			Support.ObjectList hTo = ParseAddressList(el.ReadNextToken(false));
			Support.ObjectList hCc, hBcc;
			for (int i = 0; i < hTo.GetCount(); i++)  {
				NamedAddress r = (NamedAddress)hTo.GetItem(i);
				r.SetKind(0);
				recipients.Add(r);
			}
			hCc = ParseAddressList(el.ReadNextToken(false));
			for (int i = 0; i < hCc.GetCount(); i++) {
				NamedAddress r = (NamedAddress)hCc.GetItem(i);
				r.SetKind(1);
				recipients.Add(r);
			}
			hBcc = ParseAddressList(el.ReadNextToken(false));
			for (int i = 0; i < hBcc.GetCount(); i++) {
				NamedAddress r = (NamedAddress)hBcc.GetItem(i);
				r.SetKind(2);
				recipients.Add(r);
			}
			inReplyTo = NilToEmptyString(DecodeToken(el.ReadValue()));
			envelopeMessageId = NilToEmptyString(DecodeToken(el.ReadValue()));
		}

		private bool IsStatusUpdate()
		{
			return IsStatusUpdate("");
		}

		/// <summary>
		/// Returns true for lines the caller should ignore. Untagged EXISTS and RECENT update the
		/// counters, EXPUNGE is ignored, and so is any line whose second word is found as a
		/// substring of extraA; SEARCH passes "FETCH" to drop unsolicited flag updates.
		/// </summary>
		private bool IsStatusUpdate(string extraA)
		{
			// return true to ignore
			ImapTokenizer el = new ImapTokenizer(CodecUtilities.EncodeLatin1Bytes(ResponseText));
			el.ReadValue();
			string sNum = DecodeToken(el.ReadValue());
			string sCmd = DecodeToken(el.ReadValue());
			if (CodecUtilities.EqualsIgnoreCase(sCmd, "EXISTS")) {
				messageCount = ParseIntSafe(sNum);
				return true;
			}
			if (CodecUtilities.EqualsIgnoreCase(sCmd, "RECENT")) {
				recentCount = ParseIntSafe(sNum);
				return true;
			}
			if (CodecUtilities.EqualsIgnoreCase(sCmd, "EXPUNGE")) {
				return true;
			}
			if (!CodecUtilities.IsNullOrEmpty(extraA) && extraA.IndexOf(sCmd, System.StringComparison.Ordinal) >= 0) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// Clears messageParts first. A multipart body sets mimeType to multipart/subtype and
		/// numbers its children 1, 2, ... through ParseBodyPart. A single-part body reads
		/// type/subtype, the charset, then skips two fields before the transfer encoding and the
		/// size, and adds no part entry.
		/// </summary>
		private void ParseBodyStructure(byte[] buffer)
		{
			ImapTokenizer el = new ImapTokenizer(buffer, true);
			messageParts.Clear();
			byte[] sb = el.ReadNextToken(false);
			if (sb.Length != 0 && sb[0] == '(') {
				string os = ReadMultipartSubtype(buffer);
				mimeType = "multipart/" + os;
				int counter = 1;
				while (sb.Length != 0 && sb[0] == '(') {
					ParseBodyPart(sb, counter++.ToString(), os);
					sb = el.ReadNextToken(false);
				}
			}
			else {
				mimeType = DecodeToken(sb) + "/" + DecodeToken(el.ReadValue());
				messageCharset = FindParameter(el.ReadValue(), "CHARSET");
				el.ReadValue();
				el.ReadValue();
				transferEncoding = DecodeToken(el.ReadValue());
				sb = el.ReadValue();
				messageSize = messageSizeLong = ParseLongSafe(DecodeToken(sb));
			}
		}

		/// <summary>
		/// Recursive step. A nested multipart child of part "2" gets ids "2.1", "2.2", and so on.
		/// For a leaf, the fields are read in IMAP body order; the field after the id is skipped,
		/// and the one after it, the transfer encoding in that order, is kept in desc and passed
		/// on.
		/// </summary>
		private void ParseBodyPart(byte[] buffer, string partId, string multipartType)
		{
			ImapTokenizer el = new ImapTokenizer(buffer, true);
			byte[] sb = el.ReadNextToken(false);
			if (sb.Length != 0 && sb[0] == '(') {
				string newMpT = ReadMultipartSubtype(buffer);
				int subcounter = 1;
				while (sb.Length != 0 && sb[0] == '(') {
					string newPartId = partId.Length != 0 ? partId + "." : partId;
					ParseBodyPart(sb, newPartId + subcounter++, newMpT);
					sb = el.ReadNextToken(false);
				}
			}
			else {
				string type = DecodeToken(sb).ToLower(System.Globalization.CultureInfo.InvariantCulture) + "/" + DecodeToken(el.ReadValue()).ToLower(System.Globalization.CultureInfo.InvariantCulture);
				byte[] paramBuf = el.ReadValue();
				string par = DecodeToken(paramBuf);
				string cid = NilToEmptyString(DecodeToken(el.ReadValue()));
				el.ReadValue();
				string desc = DecodeToken(el.ReadValue());
				long len = ParseLongSafe(DecodeToken(el.ReadValue()));
				byte[] disp = EmptyBytes.NoBytes;
				// For message/rfc822 the envelope is skipped and the embedded structure is parsed
				// after the part is reported. A non-multipart embedded body of part "2" becomes
				// "2.1", while a multipart one passes "2" on so its children become "2.1", "2.2".
				if (CodecUtilities.EqualsIgnoreCase(type, "message/rfc822")) {
					el.ReadValue();
					byte[] embeddedStructure = el.ReadNextToken(false);
					el.ReadValue(); //line counts
					if (el.HasMore()) {
						el.ReadValue();
					}
					if (el.HasMore()) {
						disp = NilToEmpty(el.ReadValue());
					}
					OnMessagePart(partId, len, type, "", desc, par, multipartType, cid, DecodeToken(disp));
					if (embeddedStructure.Length == 0) {
						return;
					}
					string pid;
					if (embeddedStructure.Length > 1 && embeddedStructure[1] != '(') {
						pid = partId + ".1";
					}
					else {
						pid = partId;
					}
					ParseBodyPart(embeddedStructure, pid, "");
				}
				else {
					byte[] paramx = EmptyBytes.NoBytes;
					if (paramBuf.Length - 2 >= 0) {
						paramx = new byte[paramBuf.Length - 2];
						Support.ArrayUtil.Copy(paramBuf, 1, paramx, 0, paramBuf.Length - 2);
					}
					if (type.StartsWith("text/", System.StringComparison.Ordinal)) {
						el.ReadValue();
					}
					if (el.HasMore()) {
						el.ReadValue();
					}
					if (el.HasMore()) {
						disp = NilToEmpty(el.ReadValue());
					}
					string name = FindParameter(paramx, "NAME");
					// Unless the NAME parameter is preferred and present, the disposition is
					// searched for FILENAME and then FILENAME*. An extended value is decoded only
					// when decodeHeaders is true. A filename that is found replaces NAME.
					if (!useAttachmentNameParam || (name.Length == 0 && disp.Length != 0)) {
						string tmp = "";
						bool extended = false;
						while (true) {
							ImapTokenizer dispEl = new ImapTokenizer(disp, true);
							while (dispEl.HasMore() && tmp.Length == 0) {
								tmp = FindParameter(dispEl.ReadValue(),"FILENAME" + (extended ? "*" : ""));
							}
							if (tmp.Length > 0) {
								if (!extended || !decodeHeaders) {
									break;
								}
								tmp = DecodeExtendedValue(tmp);
								break;
							}
							else {
								if (extended) {
									break;
								}
								extended = true;
								continue;
							}
						}
						if (tmp.Length > 0) {
							name = tmp;
						}
					}
					OnMessagePart(partId, len, type, name, desc, par, multipartType, cid, DecodeToken(disp));
				}
			}
		}

		/// <summary>
		/// Decodes an extended parameter value of the form charset'lang'percent-data.
		/// "utf-8''a%20b.txt" yields charset utf-8 and bytes "a b.txt". Without two distinct quotes
		/// the charset stays "" and the whole value is percent-decoded.
		/// </summary>
		private string DecodeExtendedValue(string enc) {
			if (CodecUtilities.IsNullOrEmpty(enc)) {
				return enc;
			}
			int k = enc.IndexOf("'", System.StringComparison.Ordinal);
			int k2 = enc.LastIndexOf("'", System.StringComparison.Ordinal);
			string charset = "";
			if (k != k2 && k != -1 && k2 != -1) {
				charset = CodecUtilities.SubstringRange(enc, 0, k);
				enc = CodecUtilities.SubstringFrom(enc, k2 + 1);
			}
			if (CodecUtilities.IsNullOrEmpty(enc)) {
				return enc;
			}
			byte[] bytes = CodecUtilities.EncodeWithCharset(enc, TextEncoder.EncodingName());
			ByteBuffer dec = new ByteBuffer();
			for (int i = 0; i < bytes.Length; i++) {
				byte b = bytes[i];
				// A "%" needs at least two more bytes after it; those two hex digits become one
				// byte, and the loop skips over them.
				if (b == '%' && i + 2 < bytes.Length) {
					dec.Append((byte)(CodecUtilities.ParseHexInt(TextEncoder.DecodeRange(bytes, i + 1, 2)) & 0xff));
					i += 2;
				}
				else {
					dec.Append(b);
				}
			}
			return CodecUtilities.DecodeBytesCharsetChecked(dec.ToArray(), charset);
		}

		private void ParseFetchResponse()
		{
			ParseFetch(ResponseText);
		}

		/// <summary>
		/// For "* 12 FETCH (...)" the 12 becomes the initial messageUid, and a UID item overrides
		/// it. A reply lacking BODY when fetchItems asks for it, such as an unsolicited flag
		/// update, is ignored. During a part-header fetch the list is read as MIME headers instead.
		/// </summary>
		private void ParseFetch(string seqp)
		{
			if (IsStatusUpdate()) {
				return;
			}
			lastFetchResponse = seqp;
			ImapTokenizer el = new ImapTokenizer(CodecUtilities.EncodeLatin1Bytes(seqp), false);
			el.ReadValue();
			string sNum = DecodeToken(el.ReadValue());
			el.ReadValue();
			ImapTokenizer el2 = new ImapTokenizer(el.ReadNextToken(false), true);
			if (currentAction != ActionFetchPartHeaders) {
				if (fetchItems.Contains("BODY") && !seqp.Contains("BODY")) {
					return;
				}
				ParseMessageInfo(sNum, el2);
				return;
			}
			ParseMimeHeaders(el2);
		}

		/// <summary>
		/// Reacts only to BODY[partId.MIME] items, and only when decodeTransfer is on. It takes
		/// partTransferEncoding from Content-Transfer-Encoding and partCharset from the charset
		/// parameter of Content-Type.
		/// </summary>
		private void ParseMimeHeaders(ImapTokenizer el2) {
			string t;
			while ((t = DecodeToken(el2.ReadValue())).Length > 0) {
				string sValue = DecodeToken(el2.ReadNextToken(false));
				if (decodeTransfer && CodecUtilities.EqualsIgnoreCase(t, "BODY[" + partId + ".MIME]")) {
					HeaderParser hdrs = new HeaderParser(sValue);
					for (int i = 0; i < hdrs.GetCount(); i++) {
						string sName = hdrs.GetName(i);
						if (CodecUtilities.EqualsIgnoreCase(sName, "Content-Transfer-Encoding")) {
							partTransferEncoding = hdrs.GetValue(i);
						}
						else if (CodecUtilities.EqualsIgnoreCase(sName, "Content-Type")) {
							Support.ObjectList he2 = HeaderParameter.ParseParameters(hdrs.GetValue(i));
							for (int j = 0; j < he2.GetCount(); j++) {
								HeaderParameter he = (HeaderParameter)he2.GetItem(j);
								if (he.MatchesName("charset")) {
									partCharset = he.GetValue();
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Clears headers, takes the first item whose name starts with BODY, keeps its trimmed text
		/// in mimePartHeaders, and parses it. ProcessHeaders also writes it to the output when
		/// includeHeaders is set.
		/// </summary>
		private void ParseMimePartHeaders()
		{
			headers.Clear();
			string t;
			ImapTokenizer el = new ImapTokenizer(CodecUtilities.EncodeLatin1Bytes(ResponseText));
			el.ReadValue();
			DecodeToken(el.ReadValue());
			el.ReadValue();
			ImapTokenizer el2 = new ImapTokenizer(el.ReadNextToken(false), true);
			while ((t = DecodeToken(el2.ReadValue())).Length > 0) {
				if (t.StartsWith("BODY", System.StringComparison.Ordinal)) {
					string sValue = DecodeToken(el2.ReadNextToken(false));
					mimePartHeaders = sValue.Trim();
					ProcessHeaders(mimePartHeaders);
					return;
				}
			}
		}

		/// <summary>
		/// recipients gets a new list rather than being cleared, so a list obtained earlier through
		/// GetRecipients keeps its old contents.
		/// </summary>
		private void ClearMessageInfo()
		{
			messageUid = "";
			subject = "";
			mimeType = "";
			transferEncoding = "";
			inReplyTo = "";
			envelopeMessageId = "";
			messageFlags = "";
			fromText = "";
			senderText = "";
			replyToText = "";
			envelopeDate = "";
			internalDate = "";
			messageText = new ByteBuffer();
			messageTextCharset = "";
			infoGmailMessageId = "";
			infoGmailThreadId = "";
			infoGmailLabels = "";
			headers.Clear();
			messageSize = 0L;
			recipients = new Support.ObjectList();
			messageParts.Clear();
		}

		/// <summary>
		/// Walks the name/value pairs of one FETCH reply, fills the message fields, then reports
		/// the message through OnMessageInfo. Names compare case-insensitively, and NIL values
		/// become "".
		/// </summary>
		private void ParseMessageInfo(string num, ImapTokenizer el2) {
			ClearMessageInfo();
			messageUid = num;
			string t;
			while ((t = DecodeToken(el2.ReadValue())).Length > 0) {
				byte[] buffer = el2.ReadNextToken(false);

				string str = DecodeToken(buffer);
				if (CodecUtilities.EqualsIgnoreCase(t, "UID")) {
					messageUid = str;
				}
				else if (CodecUtilities.EqualsIgnoreCase(t, "FLAGS")) {
					messageFlags = NilToEmptyString(str);
				}
				else if (CodecUtilities.EqualsIgnoreCase(t, "INTERNALDATE")) {
					internalDate = NilToEmptyString(str);
				}
				else if (CodecUtilities.EqualsIgnoreCase(t, "RFC822.SIZE")) {
					messageSize = messageSizeLong = ParseLongSafe(str);
				}
				else if (CodecUtilities.EqualsIgnoreCase(t, "ENVELOPE")) {
					ParseEnvelope(buffer);
				}
				else if (CodecUtilities.EqualsIgnoreCase(t, "BODY") || CodecUtilities.EqualsIgnoreCase(t, "BODYSTRUCTURE")) {
					ParseBodyStructure(buffer);
				}
				else if (CodecUtilities.EqualsIgnoreCase(t, "X-GM-THRID")) {
					infoGmailThreadId = NilToEmptyString(str);
				}
				else if (CodecUtilities.EqualsIgnoreCase(t, "X-GM-MSGID")) {
					infoGmailMessageId = NilToEmptyString(str);
				}
				else if (CodecUtilities.EqualsIgnoreCase(t, "X-GM-LABELS")) {
					infoGmailLabels = DecodeMailbox(NilToEmptyString(str));
				}
			}
			OnMessageInfo(messageUid, subject, envelopeDate, fromText, messageFlags, messageSize, infoGmailMessageId, infoGmailThreadId, infoGmailLabels);
		}

		/// <summary>
		/// Headers come from the BODY... or RFC822... item of "* n FETCH (...)". A UID item updates
		/// messageUid, and item names are upper-cased before comparing.
		/// </summary>
		private void ParseHeaderFetch()
		{
			if (IsStatusUpdate()) {
				return;
			}
			headers.Clear();
			ImapTokenizer el = new ImapTokenizer(CodecUtilities.EncodeLatin1Bytes(ResponseText), false);
			el.ReadValue();
			el.ReadValue();
			el.ReadValue();
			el = new ImapTokenizer(el.ReadNextToken(false), true);
			string s;
			while ((s = DecodeToken(el.ReadValue()).ToUpper(System.Globalization.CultureInfo.InvariantCulture)).Length > 0) {
				string sValue = DecodeToken(el.ReadNextToken(false));
				if (s.Equals("UID")) {
					messageUid = sValue;
				}
				else if ((s.StartsWith("BODY", System.StringComparison.Ordinal)) || (s.StartsWith("RFC822", System.StringComparison.Ordinal))) {
					ProcessHeaders(sValue.Trim());
				}
			}
		}

		/// <summary>
		/// Splits the header block on CRLF after trimming trailing newlines. "Subject: Hi" gives
		/// key Subject and value " Hi", decoded. A line starting with whitespace, or with no colon,
		/// has an empty key and is appended to the previous header. ":X" gives key X with an empty
		/// value when ignoreEmptyHeaderFields is set. NIL or blank input is ignored.
		/// </summary>
		private void ProcessHeaders(string s)
		{
			if (s == null || s.Trim().Length == 0 || s.Trim().Equals("NIL")) {
				return;
			}
			int streamed = 0;
			// When headers are streamed to the output, the progress total is the text length plus
			// 4, for the line ends and the closing blank line.
			if (includeHeaders && HasTarget()) {
				ProgressTrackers[1].Total = s.Length + 4;
				OnProgress(1);
			}
			string[] lines = CodecUtilities.SplitByChars(CodecUtilities.TrimTrailingNewlines(s), CrLfText);
			for (int i = 0; i < lines.Length; i++) {
				if (includeHeaders && HasTarget()) {
					try {
						WriteChunk(CodecUtilities.EncodeWithCharset(lines[i], TextEncoder.EncodingName()), EmptyBytes.CrLfBytes);
					} catch (MailException e) {
						KeepError(e); ReportInboundError(e);
					}
					streamed += lines[i].Length + 2;
					OnTransfer(1, streamed, lines[i] + CrLfText);
				}
				string key = "";
				string val = lines[i];
				if (!char.IsWhiteSpace(lines[i][0])) {
					int x = lines[i].IndexOf(":", System.StringComparison.Ordinal);
					if (x > 0) {
						key = CodecUtilities.SubstringRange(val, 0, x);
						val = CodecUtilities.SubstringFrom(val, x + 1);
					}
					else if (x == 0 && ignoreEmptyHeaderFields) {
						key = CodecUtilities.SubstringFrom(val, x + 1).Trim();
						val = "";
					}
				}
				string dVal = DecodeHeaderValue(val);
				AddHeader(key, dVal, dVal.Equals(val.Trim()));
			}
			if (includeHeaders && HasTarget()) {
				try {
					WriteChunk(EmptyBytes.NoBytes, EmptyBytes.CrLfBytes);
				} catch (MailException e) {
					KeepError(e); ReportInboundError(e);
				}
				streamed += 2;
				OnTransfer(1, streamed, CrLfText);
				OnFinished(1);
			}
		}

		/// <summary>
		/// Base64 goes straight to Base64ToBytes. Other formats run through the shared codec
		/// without line breaks, and a decode failure yields an empty array instead of throwing.
		/// </summary>
		private byte[] DecodeContent(int encoding, string val)
		{
			if (encoding == EncodingBase64) {
				return CodecUtilities.Base64ToBytes(val);
			}
			codec.SetLineBreaks(false);
			codec.SetEncodedData(TextEncoder.GetBytes(val));
			codec.SetFormat(encoding);
			try {
				codec.Decode();
			} catch (MailException ) {
				return EmptyBytes.NoBytes;
			}
			return codec.GetDecodedData();
		}

		/// <summary>
		/// Chooses the decoding for one body line. A full-text fetch uses transferEncoding when
		/// autoDecodeText is on, a part fetch uses partTransferEncoding, and both need
		/// decodeTransfer. A quoted-printable line ending in "=" is a soft break and gets no CRLF.
		/// Base64 output gets no CRLF. 7bit, 8bit and binary pass through, and an unknown encoding
		/// is reported and written raw.
		/// </summary>
		private void WriteBodyLine(string str, int total)
		{
			byte[] bts = null;
			bool addCRLF = true;
			try {
				string encoding = "";
				if (decodeTransfer) {
					if (currentAction == ActionFetchText) {
						if (autoDecodeText) {
							encoding = transferEncoding;
						}
					}
					else {
						encoding = partTransferEncoding;
					}
				}
				if (encoding != null && encoding.Length > 0) {
					if (CodecUtilities.EqualsIgnoreCase(encoding, "quoted-printable")) {
						bts = DecodeContent(EncodingQuotedPrintable, str);
						addCRLF = !str.EndsWith("=", System.StringComparison.Ordinal);
					}
					else if (CodecUtilities.EqualsIgnoreCase(encoding, "base64")) {
						bts = DecodeContent(EncodingBase64, str);
						addCRLF = false;
					}
					else if (!CodecUtilities.EqualsIgnoreCase(encoding, "7bit") && !CodecUtilities.EqualsIgnoreCase(encoding, "8bit") && !CodecUtilities.EqualsIgnoreCase(encoding, "binary")) {
						OnStatus(UnknownEncodingError, "Unknown content encoding \"" + encoding + "\".");
					}
				}
			}
			catch (MailException e) {
				ReportInboundError(e);
				KeepError(e);
				return;
			}
			if (bts == null) {
				bts = TextEncoder.GetBytes(str);
			}
			if (addCRLF) {
				byte[] newBts = new byte[bts.Length + 2];
				Support.ArrayUtil.Copy(bts, 0, newBts, 0, bts.Length);
				Support.ArrayUtil.Copy(EmptyBytes.CrLfBytes, 0, newBts, bts.Length, 2);
				bts = newBts;
				str += CrLfText;
			}
			// Decoded bytes go to the output target when there is one, otherwise into messageText
			// for GetMessageData and GetDecodedMessage.
			if (HasTarget()) {
				try {
					WriteChunk(bts, EmptyBytes.NoBytes);
				} catch (MailException e) {
					KeepError(e);
					ReportInboundError(e);
				}
			}
			else {
				messageText.Append(bts);
			}
			OnTransfer(1, total, str);
		}

		/// <summary>
		/// Writes one fetched body. "{n}" announces n bytes that arrive as following lines.
		/// Otherwise the body is a quoted string on the same line: when the parentheses balance
		/// (quotes and escapes ignored), the last quoted string replaces ResponseText; an empty one
		/// returns.
		/// </summary>
		private void ParseMessageText()
		{
			if (IsStatusUpdate()) {
				return;
			}
			int n = -1;
			int total = 0;
			if (ResponseText.EndsWith("}", System.StringComparison.Ordinal)) {
				n = int.Parse(CodecUtilities.SubstringRange(ResponseText, ResponseText.LastIndexOf("{", System.StringComparison.Ordinal) + 1, ResponseText.Length - 1));
			}
			else {
				int level = 0;
				bool ig = false;
				for (int q = 0; q < ResponseText.Length; q++) {
					char c = ResponseText[q];
					if (c == '"') {
						ig = !ig;
					}
					else if (ig && c == '\\') {
						q++;
					}
					else if (c == '(') {
						level++;
					}
					else if (c == ')') {
						level--;
					}
				}
				ImapTokenizer el = new ImapTokenizer(CodecUtilities.EncodeLatin1Bytes(ResponseText));
				string lit = DecodeToken(el.ReadLastQuoted());
				if (level == 0) {
					if (CodecUtilities.IsNullOrEmpty(lit)) {
						return;
					}
					int k = ResponseText.LastIndexOf(lit, System.StringComparison.Ordinal);
					if (k > 0 && ResponseText[k - 1] == '"') {
						ResponseText = lit;
					}
					else {
						return;
					}
				}
			}
			messageText = new ByteBuffer();
			if (HasTarget() && !includeHeaders) {
				try {
					if (FilePath.Length != 0) {
						OpenLocalFile(0L);
					}
				} catch (MailException e) {
					KeepError(e);
					ReportInboundError(e);
				}
			}
			ProgressTrackers[1].Total = n;
			OnProgress(1);
			bool skipHeaders = fetchTextAndHeaders && !includeHeaders;
			// With an unknown length, the single string is written in one go. When
			// fetchTextAndHeaders adds headers the caller did not ask to keep, they are cut off at
			// the first blank line and sent to ProcessHeaders.
			if (n < 0) { //unknown literal length
				if (skipHeaders && ResponseText.Contains("\r\n\r\n")) {
					int index = ResponseText.IndexOf("\r\n\r\n", System.StringComparison.Ordinal);
					ProcessHeaders(CodecUtilities.SubstringRange(ResponseText, 0, index));
					ResponseText = CodecUtilities.SubstringFrom(ResponseText, index + 4);
				}
				WriteBodyLine(ResponseText, total);
			}
			else { //known literal string
				System.Text.StringBuilder sb = skipHeaders ? new System.Text.StringBuilder() : null;
				// Each line counts its length plus 2 for CRLF, and the last one is cut to fit. For
				// n = 10, "hello" brings total to 7; "abcdef" would pass 10, so it is cut to "abc"
				// and total becomes 12, ending the loop.
				while (total < n)  {
					ReceiveResponse();
					if (total + ResponseText.Length > n) {
						ResponseText = CodecUtilities.SubstringRange(ResponseText, 0, n - total);
					}
					total += ResponseText.Length + 2;
					// Lines build up until the first blank line. That text goes to ProcessHeaders,
					// the rest is written as body, and header skipping stops.
					if (skipHeaders) {
						sb.Append(ResponseText + CrLfText);
						int index = sb.ToString().IndexOf("\r\n\r\n", System.StringComparison.Ordinal);
						if (index < 0) {
							continue;
						}
						ResponseText = sb.ToString();
						ProcessHeaders(CodecUtilities.SubstringRange(ResponseText, 0, index));
						ResponseText = CodecUtilities.SubstringFrom(ResponseText, index + 4);
						skipHeaders = false;
						if (ResponseText.Length <= 0) {
							continue;
						}
					}
					WriteBodyLine(ResponseText, total);
				}
			}
			OnFinished(1);
			// Records the charset for GetDecodedMessage: the BODYSTRUCTURE charset for full-text
			// fetches, else the part charset when decodeTransfer is on, else none.
			if (currentAction == ActionFetchText && messageCharset.Length > 0) {
				messageTextCharset = messageCharset;
				return;
			}
			if (decodeTransfer && partCharset.Length > 0) {
				messageTextCharset = partCharset;
				return;
			}
			messageTextCharset = "";
		}

		/// <summary>
		/// For "* ACL box id1 rights1 id2 rights2", the mailbox name is decoded and one
		/// OnMailboxAcl is raised for each identifier and rights pair.
		/// </summary>
		private void ParseAclResponse()
		{
			if (IsStatusUpdate()) {
				return;
			}
			ImapTokenizer el = new ImapTokenizer(CodecUtilities.EncodeLatin1Bytes(ResponseText));
			el.ReadValue();
			el.ReadValue();
			string mailboxName = DecodeMailbox(DecodeToken(el.ReadValue()));
			string identifier = "";
			string rights = "";
			while (el.HasMore()) {
				identifier = DecodeToken(el.ReadValue());
				rights = DecodeToken(el.ReadValue());
				OnMailboxAcl(mailboxName, identifier, rights);
			}
		}

		/// <summary>
		/// Sends one authentication line, masked in the trace when GetMaskSensitive is set. With
		/// checkResult, the reply must start with the current tag followed by " OK ", or a protocol
		/// error is thrown.
		/// </summary>
		private void SendAuthLine(string rsp, bool checkResult)
		{
			OnMessage(0, GetMaskSensitive() ? "********" : rsp);
			SendCommand(rsp, CrLfText);
			OnMessage(1, ResponseText);
			if (checkResult && !ResponseText.StartsWith(CodecUtilities.FormatHexUpper(commandTag) + " OK ", System.StringComparison.Ordinal)) {
				throw new MailException(ProtocolErrorCode, "IMAP protocol error. " + ResponseText + ".");
			}
		}

		/*
		* Sends a command and attaches the leading tag, optional arg1, optional arg2, and optional literal. A
		* literal is protected by the {StringLength} mechanism
		*/
		private void SendTaggedCommand(string cmd, string arg1, string arg2, string literal, bool waitForResult)
		{
			// Builds "TAG CMD arg1 arg2", sending an empty argument as "". For LOGIN with masking,
			// the trace gets a copy with one asterisk per password character, or two when it is
			// empty. A literal is announced as "{n}" with its encoded byte length, and it is sent
			// after the first reply has been read.
			Support.TextBuilder os = new Support.TextBuilder();
			Support.TextBuilder sb = new Support.TextBuilder();
			string tag = CodecUtilities.FormatHexUpper(++commandTag);
			os.Append(tag).Append(' ');
			os.Append(cmd);
			if (arg1 != null) {
				os.Append(" ").Append(arg1.Length > 0 ? arg1 : "\"\"");
			}
			if (arg2 != null) {
				os.Append(" ");
				if (cmd.Equals("LOGIN") && GetMaskSensitive()) {
					sb.Append(os.GetText());
					for (int i = arg2.Length > 0 ? arg2.Length : 2; i > 0; i--) {
						sb.Append('*');
	    			}
				}
				os.Append(arg2.Length > 0 ? arg2 : "\"\"");
			}
			if (literal != null) {
				int length = TextEncoder.GetBytes(literal).Length;
				os.Append(" {").AddNumber(length).Append("}");
			}
			string rsp = os.GetText();
			if (cmd.Equals("LOGIN") && GetMaskSensitive()) {
				OnMessage(0, sb.GetText());
			}
			else {
				OnMessage(0, rsp);
			}
			SendString(rsp + CrLfText);
			if (waitForResult) {
				ReceiveResponse();
			}
			if (literal != null) {
				OnMessage(1, ResponseText);
				OnMessage(0, literal);
				SendString(literal);
				SendAndReceive(EmptyBytes.CrLfBytes);
			}
			// Reads until the tagged reply: untagged "*" lines go to the parser for the current
			// action, tagged OK returns, and tagged NO or BAD throws ProtocolErrorCode with the
			// server text.
			while (waitForResult) {
				OnMessage(1, ResponseText);
				if (ResponseText.StartsWith("*", System.StringComparison.Ordinal)) {
					// During a search the SORT line is kept as searchResponse. During ApplySort,
					// "* SORT 4 2 9" becomes the message set "4,2,9".
					if (subAction == SubActionSort) { // sort in progress
						if (currentAction == ActionSearch) {
							searchResponse = ResponseText;
						}
						else {
							SetMessageSet(ResponseText.StartsWith("* SORT ", System.StringComparison.Ordinal) ? CodecUtilities.SubstringFrom(ResponseText, 7).Replace(' ', ',') : "");
						}
					}
					else
						switch (currentAction) {
							case ActionNoop:
							case ActionSelect:
							case ActionExamine:
							case ActionIdle:
							{
								ParseSelectResponse();
								break;
							}
							case ActionSearch:
							{
								// While fetching the search hits, FETCH replies are parsed. Before
								// that, unsolicited FETCH lines are dropped and the other untagged
								// lines are kept as searchResponse, so the last one kept wins.
								if (subAction == SubActionFetch) { // fetching
									ParseFetchResponse();
								}
								else if (IsStatusUpdate("FETCH")) { //FETCH FLAGS...
									break;
								}
								else {
									searchResponse = ResponseText;
								}
								break;
							}
							case ActionList:
							case ActionListSubscribed:
							{
								ParseListResponse();
								break;
							}
							case ActionFetchInfo:
							case ActionFetchPartHeaders:
							{
								ParseFetchResponse();
								break;
							}
							case ActionFetchHeaders:
							{
								ParseHeaderFetch();
								break;
							}
							case ActionFetchText:
							case ActionFetchPart:
							{
								ParseMessageText();
								break;
							}
							case ActionGetAcl:
							{
								ParseAclResponse();
								break;
							}
							case ActionFetchMimeHeaders:
							{
								ParseMimePartHeaders();
								break;
							}
							case ActionCapability:
							{
								capabilities = ResponseText;
								break;
							}
						}
				}
				else if (ResponseText.StartsWith("+", System.StringComparison.Ordinal)) {
					// During connect, a "+" continuation hands control back to the authentication
					// code, which reads the challenge from ResponseText. During other actions the
					// loop reads on.
					if (currentAction == ActionConnect) {
						return;
					}
				}
				else if (ResponseText.StartsWith(tag, System.StringComparison.Ordinal)) {
					if (ResponseText.StartsWith(tag + " OK ", System.StringComparison.Ordinal)) {
						return;
					}
					throw new MailException(ProtocolErrorCode, "IMAP protocol error. " + ResponseText + ".");
				}
				ReceiveResponse();
			}
		}

		/// <summary>
		/// The RunCommand overloads send a tagged command and block until its tagged OK, or throw.
		/// </summary>
		private void RunCommand(string cmd)
		{
			RunCommand(cmd, null, null, null);
		}

		private void RunCommand(string cmd, string arg1)
		{
			RunCommand(cmd, arg1, null, null);
		}

		private void RunCommand(string cmd, string arg1, string arg2)
		{
			RunCommand(cmd, arg1, arg2, null);
		}

		private void RunCommand(string cmd, string arg1, string arg2, string literal)
		{
			SendTaggedCommand(cmd, arg1, arg2, literal, true);
		}

		/// <summary>
		/// Auto-read is stopped before DONE is sent, and currentAction is switched to StateIdleDone
		/// so that RaiseDataIn can match the closing tagged reply. With wait, the loop spins on
		/// WaitRemaining until RaiseDataIn sets currentAction back to 0, then disconnects when
		/// StartIdle had to connect. RaiseDataIn calls this with wait=false, so it neither waits
		/// nor disconnects.
		/// </summary>
		private void EndIdle(bool wait)
		{
			SetAutoRead(false);
			currentAction = StateIdleDone;
			SendString("DONE\r\n");
			OnMessage(0, "DONE");
			SetAutoRead(true);
			while (currentAction != 0 & wait) {
				WaitRemaining();
			}
			if (disconnectAfterIdle & wait) {
				try {
					DisconnectInternal(false, false);
				} catch (MailException ) {
					//don't care.
				}
			}
		}

		/// <summary>
		/// mailboxSelected is set after a successful SELECT or EXAMINE and cleared when a new
		/// connection starts.
		/// </summary>
		internal void RequireSelectedMailbox()
		{
			if (!mailboxSelected) {
				throw new MailException(MailboxNotSelectedError, "Please select a mailbox first.");
			}
		}

		/// <summary>
		/// ApplySort runs first, because a SORT can replace the message set before the emptiness
		/// check.
		/// </summary>
		private void RequireMessageSet()
		{
			ApplySort();
			if (messageSet.Length == 0) {
				throw new MailException(EmptyMessageSetError, "MessageSet cannot be empty for this Action.");
			}
		}

		/// <summary>
		/// "\Seen" becomes "(\Seen)". A value already starting with "(" is returned unchanged.
		/// </summary>
		private string Parenthesize(string s)
		{
			if (s.StartsWith("(", System.StringComparison.Ordinal)) {
				return s;
			}
			return "(" + s + ")";
		}

		/// <summary>
		/// With alwaysReturnUids, UID is added when the text does not already contain it: "(FLAGS
		/// ENVELOPE)" becomes "(FLAGS ENVELOPE UID)".
		/// </summary>
		private string GetFetchItems()
		{
			if (!alwaysReturnUids) {
				return (fetchItems);
			}
			if (fetchItems.IndexOf("UID", System.StringComparison.Ordinal) != -1) {
				return (fetchItems);
			}
			string f2 = fetchItems;
			if (f2.EndsWith(")", System.StringComparison.Ordinal)) {
				f2 = CodecUtilities.SubstringRange(f2, 0, f2.Length - 1);
			}
			f2 += " UID)";
			return f2;
		}

		public bool IsReady() {
			return currentAction == 0;
		}

		public void BeginAction(int commandA)
		{
			DoAction(commandA);
		}

		internal override void UpdateState() {
			sslModeResolved = 3;
		}

		private void DoAction(int commandA)
		{
			DoActionInternal(commandA, "");
		}

		/// <summary>
		/// Runs one action. Interrupt bypasses the lock. Under SyncRoot the busy check applies; if
		/// a blocking IDLE is running, DONE is sent instead and the call returns, which lets the
		/// IDLE command receive its tagged reply. ResetSession runs next, then a connect when
		/// needed; that nested connect resets currentAction in its own finally before this action's
		/// code is stored.
		/// </summary>
		private void DoActionInternal(int commandA, string localFileA)
		{

			if (commandA == ActionInterrupt) {
				RaiseInterrupt();
				return;
			}

			object sc = SyncRoot;
			bool l2 = false;
			try {
				System.Threading.Monitor.Enter(sc, ref l2);
				if (currentAction != 0 && commandA != ActionInterrupt && currentAction != ActionIdle) {
					throw new MailException(BusyErrorCode, "Busy performing current action.");
				}

				if (currentAction == ActionIdle) {
					SendString("DONE\r\n");
					OnMessage(0, "DONE");
					return;
				}

				ResetSession();
				if (!IsConnected2() && commandA != ActionConnect && commandA != ActionDisconnect) {
					DoAction(ActionConnect);
				}
				currentAction = commandA;
				subAction = 0;
			}
			finally {
				if (l2) {
					System.Threading.Monitor.Exit(sc);
				}
			}

			try {
				switch (commandA)
				{
					case ActionNoop: 
					{
						RunCommand("NOOP");
						break;
					}

					case ActionIdle:
					{
						// The timeout is set to 0 while IDLE blocks, and the thread setting is
						// saved; both are restored in finally after the tagged reply.
						int timeout = GetTimeoutCount();
						SetTimeoutCount(0);
						System.Threading.Thread tid = CurrentThread;
						RestorePreviousThread();
						try {
							RunCommand("IDLE");
						}
						finally {
							SetTimeoutCount(timeout);
							SetCurrentThread(tid);
						}
						break;
					}

					case ActionConnect: 
					{
						// Opens the connection and reads the greeting exactly once. Explicit mode
						// reads the greeting, sends STARTTLS and then starts TLS. Automatic (on a
						// port other than 143) and implicit modes start TLS first and read the
						// greeting afterwards. capabilities and mailboxSelected are cleared so
						// they are refreshed for the new connection.
						if (!IsConnected2()) {
							OnMessage(2, "Connecting to IMAP server.");
							capabilities = "";
							mailboxSelected = false;
							Disconnect2();
							bool skipUntypedResult = false;
							int sslMode = GetSslMode();
							if (sslMode == SslAutomatic && GetRemotePort() == ImapDefaultPort) {
								sslMode = SslExplicit;
							}
							switch (sslMode) {
								case SslAutomatic: {
									StartSslDefault();
									break;
								}
								case SslExplicit: {
									ReceiveResponse();
									skipUntypedResult = true;
									OnMessage(1, ResponseText);
									RunCommand("STARTTLS");
									StartSslDefault();
									break;
								}
								case SslImplicit: {
									StartSslDefault();
									break;
								}
								case SslNone: {
									break;
								}
							}
							if (!skipUntypedResult) {
								ReceiveResponse();
								OnMessage(1, ResponseText);
							}
						}

						// Logs in with the mechanism chosen by RetryCount. CRAM-MD5, DIGEST-MD5
						// and GSSAPI take the challenge after the first space of the "+" line.
						// NTLM and GSSAPI send two token lines, and DIGEST-MD5 ends with an empty
						// line. Only the last line of each exchange is checked for a tagged OK.
						switch (RetryCount) {
							case AuthLogin: {
								RunCommand("LOGIN", ImapTokenizer.QuoteString(userName, true), ImapTokenizer.QuoteString(password, false));
								break;
							}
							case AuthCramMd5: {
								RunCommand("AUTHENTICATE CRAM-MD5");
								string str3 = CodecUtilities.SubstringFrom(ResponseText, (ResponseText.IndexOf(" ", System.StringComparison.Ordinal) + 1));
								str3 = CodecUtilities.DecodeLatin1Bytes(ComputeHmacMd5(CodecUtilities.EncodeUtf8Bytes(str3), userName, password));
								SendAuthLine(str3, true);
								break;
							}
							case AuthNtlm: {
								RunCommand("AUTHENTICATE NTLM");
								SendAuthLine(AuthToken("NTLM", userName, password, GetRemoteHost(), ""), false);
								SendAuthLine(AuthToken("NTLM", userName, password, GetRemoteHost(), CodecUtilities.SubstringFrom(ResponseText, ResponseText.IndexOf(" ", System.StringComparison.Ordinal))), true);
								break;
							}
							case AuthPlain:
							case AuthSaslPlain: {
								RunCommand("AUTHENTICATE PLAIN");
								PlainAuthMechanism pl = new PlainAuthMechanism();
								pl.SetSecurityLayer(1);
								SendAuthLine(pl.BuildResponse(userName, password, authorizationId), true);
								break;
							}
							case AuthXOAuth2: {
								BearerAuthMechanism pl = new BearerAuthMechanism();
								pl.SetSecurityLayer(1);
								RunCommand("AUTHENTICATE XOAUTH2", pl.BuildResponse(userName, password, authorizationId));
								// A "+" reply to the XOAUTH2 initial response carries a base64
								// error. It is decoded, an empty line is sent to finish the
								// exchange, and a protocol error with that text is thrown.
								if (ResponseText.StartsWith("+ ", System.StringComparison.Ordinal)) {
									string sCode = CodecUtilities.SubstringFrom(ResponseText, 2);
									sCode = sCode.Trim();
									sCode = CodecUtilities.DecodeLatin1Bytes(CodecUtilities.Base64ToBytes(sCode));
									SendAuthLine(CrLfText, false);
									throw new MailException(ProtocolErrorCode, "IMAP protocol error.  Invalid SASL XOAUTH2 credentials. " + sCode + ".");
								}
								break;
							}
							case AuthDigestMd5: {
								DigestAuthMechanism pl = new DigestAuthMechanism();
								pl.SetSecurityLayer(1);
								pl.SetDigestUri("imap/" + GetHostName());
								RunCommand("AUTHENTICATE DIGEST-MD5");
								pl.ProcessChallenge(CodecUtilities.SubstringFrom(ResponseText, ResponseText.IndexOf(" ", System.StringComparison.Ordinal) + 1));
								string text10 = pl.BuildResponse(userName, password, authorizationId);
								SendAuthLine(text10.Replace(CrLfText, ""), false);
								SendAuthLine("", true);
								break;
							}
							case AuthKerberos: {
								RunCommand("AUTHENTICATE GSSAPI");
								string sUserA = GetServicePrincipalName();
								if (sUserA == null || sUserA.Length == 0) {
									// Without a configured service principal name, "IMAP4/" plus
									// the remote host is used.
									sUserA = "IMAP4/" + GetRemoteHost();
								}
								SendAuthLine(AuthToken("Kerberos", userName, password, sUserA, ""), false);
								SendAuthLine(SecurityLayerResponse(CodecUtilities.SubstringFrom(ResponseText, ResponseText.IndexOf(" ", System.StringComparison.Ordinal) + 1), userName), true);
								break;
							}
						}
						break;
					}

					case ActionDisconnect: {
						if (IsConnected2()) {
							RunCommand("LOGOUT");
							OnMessage(2, "Forcing disconnection from IMAP server.");
							ConnectInternal(false);
						}
						break;
					}

					// The counters are reset before SELECT so its untagged replies can fill them.
					// mailboxSelected is set only after RunCommand returns on a tagged OK.
					case ActionSelect: {
						mailboxFlags = "";
						recentCount = messageCount = 0;
						uidValidity = "";
						RunCommand("SELECT", EncodeMailbox(mailbox));
						mailboxSelected = true;
						break;
					}

					case ActionExamine: {
						mailboxFlags = "";
						recentCount = messageCount = 0;
						RunCommand("EXAMINE", EncodeMailbox(mailbox));
						mailboxSelected = true;
						break;
					}

					case ActionCreate: {
						RunCommand("CREATE", EncodeMailbox(mailbox));
						break;
					}

					case ActionDelete: {
						RunCommand("DELETE", EncodeMailbox(mailbox));
						break;
					}

					case ActionRename: {
						RunCommand("RENAME", EncodeMailbox(mailbox), EncodeMailbox(newMailboxName));
						break;
					}

					case ActionSearch: {
						RequireSelectedMailbox();

						searchResponse = "";
						messageInfos.Clear();
						string cmd = "";
						string extra = searchCriteria;
						// With sort criteria, "SORT (crit) charset search" is sent, using UTF-8
						// when no charset is set and ALL when there are no criteria; the Gmail
						// extras are added to plain SEARCH only. UID is prefixed when UIDs are
						// used or always returned.
						if (sortCriteria.Length > 0) {
							string cs4 = CurrentCharset();
							if (cs4.Length == 0) {
								cs4 = "UTF-8";
							}
							cmd = "SORT (" + sortCriteria + ") " + cs4;
							if (extra.Length == 0) {
								extra = "ALL";
							}
						}
						else {
							cmd = "SEARCH";
							extra = AppendGmailSearch(extra);
						}
						if (useUids || alwaysReturnUids) {
							cmd = "UID " + cmd;
						}
						RunCommand(cmd, extra);
						// In id-only mode the message fields are blanked and one OnMessageInfo
						// with empty details is raised for each id in the reply.
						if (skipFetchAfterSearch) {
							subject = mimeType = transferEncoding = messageUid = inReplyTo = envelopeMessageId = messageFlags = fromText = senderText = replyToText = envelopeDate = internalDate = infoGmailMessageId = infoGmailThreadId = infoGmailLabels = "";
							SetMessageDataText("");
							messageSize = 0L;
							headers.Clear();
							recipients.Clear();
							ImapTokenizer tokens = new ImapTokenizer(CodecUtilities.EncodeLatin1Bytes(searchResponse));
							tokens.ReadValue();
							tokens.ReadValue();
							while ((cmd = DecodeToken(tokens.ReadValue())).Length > 0) {
								messageUid = cmd;
								OnMessageInfo(messageUid, "", "", "", "", 0L, "", "", "");
							}
							messageUid = "";
							break;
						}
						// Otherwise one FETCH of fetchItems is sent for each id. The first two
						// reply tokens ("*" and "SEARCH" or "SORT") are skipped first.
						ImapTokenizer hn = new ImapTokenizer(CodecUtilities.EncodeLatin1Bytes(searchResponse));
						hn.ReadValue();
						hn.ReadValue();
						subAction = SubActionFetch;
						string cmd2 = useUids  || alwaysReturnUids ? "UID FETCH" : "FETCH";
						while ((cmd = DecodeToken(hn.ReadValue())).Length > 0) {
							RunCommand(cmd2, cmd, fetchItems);
						}
						break;
					}

					case ActionAppend: {
						RequireSelectedMailbox();

						// The message is sent as folded headers, a blank line and the decoded
						// body, in a {n} literal. Flags are parenthesized, and the date is wrapped
						// in double quotes unless it already has them.
						string data = (headers.GetCount() > 0 ? BuildHeaderText(true) + CrLfText : "") + GetDecodedMessage();
						string extra = null;

						if (messageFlags != null && messageFlags.Length > 0) {
							extra = Parenthesize(messageFlags);
						}

						if (appendDateTime != null && appendDateTime.Length > 0) {
							if (extra != null && extra.Length > 0) {
								extra += " ";
							}
							else {
								extra = "";
							}
							if (!appendDateTime.StartsWith("\"", System.StringComparison.Ordinal)) {
								extra += "\"";
							}
							extra += appendDateTime;
							if (!appendDateTime.EndsWith("\"", System.StringComparison.Ordinal)) {
								extra += "\"";
							}
						}

						RunCommand("APPEND", EncodeMailbox(mailbox), extra, data);
						break;
					}

					case ActionCopy:
					{
						RequireSelectedMailbox();

						RequireMessageSet();
						RunCommand(useUids ? "UID COPY" : "COPY", messageSet, EncodeMailbox(mailbox));
						break;
					}

					case ActionMove: {
						RequireSelectedMailbox();

						RequireMessageSet();
						// A Gmail profile without UIDs uses the MOVE command. Otherwise the
						// messages are copied and flagged \Deleted, which leaves expunging to the
						// caller.
						if (profile.Contains("gmail") && !useUids) {
							RunCommand("MOVE", messageSet, EncodeMailbox(mailbox));
							break;
						}
						RunCommand(useUids ? "UID COPY" : "COPY", messageSet, EncodeMailbox(mailbox));
						RunCommand(useUids ? "UID STORE" : "STORE", messageSet, "+FLAGS (\\Deleted)");
						break;
					}
					case ActionMarkDeleted:
					{
						RequireSelectedMailbox();

						RequireMessageSet();
						RunCommand(useUids ? "UID STORE" : "STORE", messageSet, "+FLAGS (\\Deleted)");
						break;
					}

					case ActionCheck:
					{
						RequireSelectedMailbox();

						RunCommand("CHECK");
						break;
					}

					case ActionExpunge:
					{
						RequireSelectedMailbox();

						RunCommand("EXPUNGE");
						break;
					}

					case ActionClose:
					{
						RequireSelectedMailbox();

						RunCommand("CLOSE");
						break;
					}

					case ActionList:
					{
						mailboxes.Clear();
						// LIST and LSUB use an empty reference and the encoded mailbox as pattern.
						// The mailboxes list is cleared first so ParseListResponse refills it.
						RunCommand("LIST \"\"", EncodeMailbox(mailbox));
						break;
					}

					case ActionListSubscribed:
					{
						mailboxes.Clear();
						RunCommand("LSUB \"\"", EncodeMailbox(mailbox));
						break;
					}

					case ActionSubscribe:
					{
						RunCommand("SUBSCRIBE", EncodeMailbox(mailbox));
						break;
					}

					case ActionUnsubscribe:
					{
						RunCommand("UNSUBSCRIBE", EncodeMailbox(mailbox));
						break;
					}

					// Info is cleared before the checks, so a failed check still leaves empty
					// results.
					case ActionFetchInfo: {
						messageInfos.Clear();
						ClearMessageInfo();
						RequireSelectedMailbox();

						RequireMessageSet();
						string attributes = GetFetchItems();
						RunCommand(useUids ? "UID FETCH" : "FETCH", messageSet, attributes);
						break;
					}

					case ActionFetchHeaders: {
						RequireSelectedMailbox();

						RequireMessageSet();
						string attributes = fetchPeek ? "BODY.PEEK[HEADER]" : "RFC822.HEADER";
						if (alwaysReturnUids) {
							attributes = "(" + attributes + " UID)";
						}
						RunCommand(useUids ? "UID FETCH" : "FETCH", messageSet, attributes);
						break;
					}

					case ActionFetchText:{
						RequireSelectedMailbox();

						RequireMessageSet();
						string str;
						// Partial fetch with a 1-based offset: offset 11 and limit 20 give
						// "<10.10>". Offset 0 starts at 0, and a limit of 0 gives length "0". This
						// form always uses BODY.PEEK[], whatever fetchPeek says.
						if ((partOffset > 0L) || (partLimit > 0L)) {
							str = "BODY.PEEK[]<" + ((partOffset == 0L) ? 0L : (partOffset - 1L)) + "." + ((partLimit > 0L) ? (partLimit - partOffset + 1L).ToString() : "0") + ">";
						}
						else if (fetchTextAndHeaders) {
							str = fetchPeek ? "BODY.PEEK[]" : "RFC822";
						}
						else {
							str = fetchPeek ? "BODY.PEEK[TEXT]" : "RFC822.TEXT";
						}
						if (alwaysReturnUids) {
							str = "(" + str + " UID)";
						}
						RunCommand(useUids ? "UID FETCH" : "FETCH", messageSet, str);
						break;
					}

					case ActionFetchPartHeaders:{
						RequireSelectedMailbox();

						// A part id is required and the limit may not be below the offset. Offset
						// 5 with limit 0 is rejected, because 0 < 5.
						if (partId.Length == 0 || partLimit < partOffset) {
							throw new MailException(EmptyMessageSetError, "A valid PartId is required for this Action.");
						}
						string str2 = "BODY" + (fetchPeek ? ".PEEK" : "") + "[" + partId + ".MIME]";
						RunCommand(useUids ? "UID FETCH" : "FETCH", messageSet, str2);
						break;
					}

					case ActionFetchPart:{
						RequireSelectedMailbox();

						if (partId.Length == 0 || partLimit < partOffset) {
							throw new MailException(EmptyMessageSetError, "A valid PartId is required for this Action.");
						}
						string str2 = "BODY" + (fetchPeek ? ".PEEK" : "") + "[" + partId + "]";
						if ((partOffset > 0L) || (partLimit > 0L)) {
							str2 += "<" + ((partOffset == 0L) ? 0L : (partOffset - 1L)) + "." + ((partLimit > 0L) ? (partLimit - partOffset + 1L).ToString() : "0") + ">";
						}
						RunCommand(useUids ? "UID FETCH" : "FETCH", messageSet, str2);
						break;
					}

					case ActionSetFlags:{
						RequireSelectedMailbox();

						RequireMessageSet();
						// The three STORE variants differ only in the prefix BuildStoreArgument
						// adds: none replaces, "+" adds and "-" removes.
						RunCommand(useUids ? "UID STORE" : "STORE", messageSet, BuildStoreArgument(ActionSetFlags));
						break;
					}

					case ActionAddFlags:{
						RequireSelectedMailbox();

						RequireMessageSet();
						RunCommand(useUids ? "UID STORE" : "STORE", messageSet, BuildStoreArgument(ActionAddFlags));
						break;
					}

					case ActionRemoveFlags:{
						RequireSelectedMailbox();

						RequireMessageSet();
						RunCommand(useUids ? "UID STORE" : "STORE", messageSet, BuildStoreArgument(ActionRemoveFlags));
						break;
					}

					case ActionGetAcl:{
						RunCommand("GETACL", EncodeMailbox(mailbox));
						break;
					}

					case ActionDeleteAcl: {
						RunCommand("DELETEACL", EncodeMailbox(mailbox), aclIdentifier);
						break;
					}

					case ActionSetAcl: {
						RunCommand("SETACL", EncodeMailbox(mailbox), aclIdentifier + " " + aclRights);
						break;
					}

					case ActionFetchMimeHeaders: {
						RequireSelectedMailbox();

						RequireMessageSet();
						mimePartHeaders = "";
						// Here the argument is the part id, so part "2" fetches BODY[2.MIME].
						string cs5 = "BODY" + (fetchPeek ? ".PEEK" : "") + "[" + localFileA + ".MIME]";
						RunCommand(useUids  ? "UID FETCH" : "FETCH", messageSet, cs5);
						break;
					}

					case ActionCommand: {
						RunCommand(rawCommand);
						break;
					}

					case ActionCapability:{
						RunCommand("CAPABILITY");
						break;
					}
				}
			}
			finally {
				// Under SyncRoot the action state is cleared, a kept background error is thrown
				// (disconnecting first when its code is 201), and text or part outputs are closed.
				// An exception thrown here replaces any exception already leaving the switch.
				object lockObject = SyncRoot;
				bool l5 = false;
				try {
					System.Threading.Monitor.Enter(lockObject, ref l5);
					currentAction = 0;
					RestorePreviousThread();
					subAction = 0;

					if (BackgroundError != null) {
						if (BackgroundError.ErrorCode() == 201) {
							try {
								DisconnectInternal(false, false);
							} catch (MailException ) {
								//don't care
							}
						}
						ThrowKeptError();
					}

					if (commandA == ActionFetchText || commandA == ActionFetchPart) {
						CloseOutputs();
					}
				}
				finally {
					if (l5) {
						System.Threading.Monitor.Exit(lockObject);
					}
				}
			}
		}

		/// <summary>
		/// "+FLAGS (\Seen)" adds flags and "-X-GM-LABELS (Work)" removes labels. Without a prefix
		/// the STORE replaces the item.
		/// </summary>
		private string BuildStoreArgument(int o)
		{
			string ret = "";
			if (o == ActionAddFlags)
			{
				ret += "+";
			}
			else if (o == ActionRemoveFlags)
			{
				ret += "-";
			}

			if (StoreItemName.Length == 0) {
				ret = ret + "FLAGS " + Parenthesize(messageFlags);
			}
			else {
				ret = ret + StoreItemName + " " + Parenthesize(StoreItemValue);
			}
			return ret;
		}

		/// <summary>
		/// The name is quoted first and then passed through the codec when utf7MailboxNames is on.
		/// An IOException from the codec becomes a MailException.
		/// </summary>
		private string EncodeMailbox(string s)
		{
			s = ImapTokenizer.QuoteString(s, true);
			if (utf7MailboxNames) {
				try {
					s = codec._9Pb(s);
				}
				catch (System.IO.IOException e) {
					throw new MailException(e);
				}
			}
			return s;
		}

		/// <summary>
		/// Reverses the codec step of EncodeMailbox on names from server replies, when
		/// utf7MailboxNames is on.
		/// </summary>
		private string DecodeMailbox(string s)
		{
			if (utf7MailboxNames) {
				try {
					s = codec._YT(s);
				}
				catch (System.IO.IOException e) {
					throw new MailException(e);
				}
			}
			return s;
		}

		/// <summary>
		/// With sort criteria set, SORT runs before a message-set action and the reply replaces
		/// messageSet. For criteria "DATE" and set "1:10" the command is "SORT (DATE) UTF-8 1:10";
		/// without a set, the search criteria or ALL are used.
		/// </summary>
		private void ApplySort()
		{
			if (sortCriteria.Length > 0) {
				RequireSelectedMailbox();

				searchResponse = "";
				string searcher = (GetSortCriteria().StartsWith("(", System.StringComparison.Ordinal) ? "" : "(") + sortCriteria + (GetSortCriteria().EndsWith(")", System.StringComparison.Ordinal) ? "" : ")");
				string cs6 = CurrentCharset().Length > 0 ? CurrentCharset() : "UTF-8";
				string extra3 = GetMessageSet().Length > 0 ? messageSet : (searchCriteria.Length > 0 ? searchCriteria : "ALL");
				subAction = SubActionSort;
				RunCommand((useUids ? "UID SORT" : "SORT"), searcher + " " + cs6 + " " + extra3);
				subAction = 0;
			}
		}

		/// <summary>
		/// Headers are stored as name/argument pairs and folded at 72 columns when requested, each
		/// followed by CRLF.
		/// </summary>
		internal string BuildHeaderText(bool folded)
		{
			string hdr_val = "";
			for (int i = 0; i < headers.GetCount(); i++) {
				FtpCommand jfhd = (FtpCommand)headers.GetItem(i);
				if (folded) {
					hdr_val = hdr_val + TextEncoder.FoldHeader(jfhd.GetCommand() + ": ", jfhd.GetArgument(), 72) + CrLfText;
				}
				else {
					hdr_val = hdr_val + jfhd.GetCommand() + ": " + jfhd.GetArgument() + CrLfText;
				}
			}
			return hdr_val;
		}

		/// <summary>
		/// NIL or empty text gives "". Otherwise the value is decoded and unfolded when
		/// decodeHeaders is on.
		/// </summary>
		private string DecodeHeaderValue(string str)
		{
			str = NilToEmptyString(str);
			if (str.Length > 0) {
				if (decodeHeaders) {
					return HeaderParser.UnfoldLines(TextEncoder.DecodeHeaderText(str));
				}
				return str;
			}
			return "";
		}

		public void SetMessageData(byte[] newMessage) {
			WriteMessageData(newMessage, true);
		}

		/// <summary>
		/// Appends rather than replaces; the flag decides whether the recorded charset is dropped.
		/// </summary>
		public void WriteMessageData(byte[] newMessageA, bool resetMessageTextCharsetA) {
			messageText.Append(newMessageA);
			if (resetMessageTextCharsetA) {
				messageTextCharset = "";
			}
		}

		public byte[] GetMessageData() {
			return messageText.ToArray();
		}

		/// <summary>
		/// Handles data arriving in the background. While idling, each response goes to OnIdleInfo;
		/// if the handler sets the flag, IDLE ends without waiting, otherwise auto-read is rearmed.
		/// After DONE, the reply tagged with idleTag ends the state, keeps an error when it is not
		/// OK, and sets currentAction to 0, which releases EndIdle's wait loop.
		/// </summary>
		public override void RaiseDataIn(byte[] ss, bool ra) {
			base.RaiseDataIn(ss, ra);
			if (currentAction == StateIdling){
				if (ResponseText != null) {
					bool[] bs = new bool[1];
					try {
						OnIdleInfo(ResponseText, bs);
					} finally {
						ResponseText = null;

						if (bs[0])
							EndIdle(false);
						else
							SetAutoRead(true);
					}
				}
			}
			else if (currentAction == StateIdleDone && ResponseText != null) {
				if (ResponseText.StartsWith(idleTag + " ", System.StringComparison.Ordinal)) {
					OnMessage(1, ResponseText);
					if (!ResponseText.StartsWith(idleTag + " OK ", System.StringComparison.Ordinal)) {
						KeepError(new MailException(ProtocolErrorCode, "IMAP protocol error. " + ResponseText + "."));
					}
					idleTag = "";
					currentAction = 0;
				}
				else {
					bool[] br4 = new bool[1];
					OnIdleInfo(ResponseText, br4);
					SetAutoRead(true);
				}
				ResponseText = null;
			}
			// When transport.Position() is positive, the send limit is set to it minus the length
			// of this chunk, and auto-read is switched off once Position reports zero. The literal
			// reads in ReceiveResponse rely on this.
			if (transport.Position() > 0) {
				transport.SetSendLimit(transport.Position() - ss.Length);
				if (transport.Position() == 0) {
					SetAutoRead(false);
				}
			}
		}

		/// <summary>
		/// The handler sets br[0] to true to end the background IDLE.
		/// </summary>
		public virtual void OnIdleInfo(string s, bool[] br)
		{
			if (events != null) {
				events.FireIdleInfo(s, br);
			}
		}

		/// <summary>
		/// Forwards the first three values; s3 is not passed to the event.
		/// </summary>
		public override void RaiseConnectionStatus(string s, int n, string s2, string s3) {
			if (events != null) {
				events.FireConnectionStatus(s, n, s2);
			}
		}

		public override void OnProgress(int d) {
			if (events != null) {
				events.FireStartTransfer(d);
			}
		}

		public override void OnFinished(int d) {
			if (events != null) {
				events.FireEndTransfer(d);
			}
		}

		public virtual void OnHeader(string head, string val)
		{
			if (events != null) {
				events.FireHeader(head, val);
			}
		}

		/// <summary>
		/// A line with an empty key is appended with a space to the last header while the count is
		/// at most headerLimit. A new header is added only below the limit, so with limit 2 a third
		/// header is dropped. OnHeader fires either way.
		/// </summary>
		private void AddHeader(string key, string val, bool wasUnencoded) {
			if (key.Length == 0 && headers.GetCount() > 0) {
				if (headerLimit == -1 || headers.GetCount() <= headerLimit) {
					((FtpCommand)headers.Last()).AppendArgumentSpaced(val, wasUnencoded);
				}
			}
			else if (key.Length > 0) {
				if (headerLimit == -1 || headers.GetCount() < headerLimit) {
					headers.Add(new FtpCommand(key, val));
				}
			}
			OnHeader(key, val);
		}

		/// <summary>
		/// RefreshWait(0) is called for each traced line before the event is raised.
		/// </summary>
		public override void OnMessage(int d, string s) {
			RefreshWait(0);
			if (events != null) {
				events.FirePITrail(d, s);
			}
		}

		public void OnMailboxAcl(string m, string s, string s2)
		{
			if (events != null) {
				events.FireMailboxACL(m, s, s2);
			}
		}

		/// <summary>
		/// Stores the mailbox while the limit allows, under the same -1 and 0 rules as the other
		/// limits. The event is raised even when nothing is stored.
		/// </summary>
		public virtual void OnMailboxList(string m, string s, string d)
		{
			if (mailboxLimit == -1 || mailboxLimit > 0 && GetMailboxCount() < mailboxLimit) {
				StringTriple he = new StringTriple(m, s, d);
				mailboxes.Add(he);
			}
			if (events != null) {
				events.FireMailboxList(m, s, d);
			}
		}

		/// <summary>
		/// The Gmail fields take this message's values even when the entry is not stored. The list
		/// is filled even while suppressInfoEvents mutes the event.
		/// </summary>
		public virtual void OnMessageInfo(string mid, string mt, string ct, string ar, string f, long ps, string gm, string gt, string gl)
		{
			gmailMessageId = gm;
			gmailMessageThreadId = gt;
			gmailMessageLabels = gl;
			if (messageInfoLimit == -1 || messageInfoLimit > 0 && GetMessageInfoCount() < messageInfoLimit) {
				EntryRecord2 im = new EntryRecord2(mid, mt, ct, ar, f, ps, gm, gt, gl);
				messageInfos.Add(im);
			}
			if (events != null && !suppressInfoEvents) {
				events.FireMessageInfo(mid, mt, ct, ar, f, ps);
			} 
		}

		/// <summary>
		/// Follows the same limit and suppression rules as OnMessageInfo.
		/// </summary>
		public virtual void OnMessagePart(string c, long s, string ct, string n, string c2, string id, string pi, string p, string d) {
			if (messagePartLimit == -1 || messagePartLimit > 0 && GetMessagePartCount() < messagePartLimit) {
				DocumentRecord im = new DocumentRecord(c, s, ct, n, c2, id, pi, p, d);
				messageParts.Add(im);
			}
			if (events != null && !suppressInfoEvents) {
				events.FireMessagePart(c, s, ct, n, c2, id, pi, p, d);
			}
		}

		public virtual void OnTransfer(int d, int nb, string st) {
			if (events != null) {
				events.FireTransfer(d, nb, (ProgressTrackers[d]).GetPercent(nb), st);
			}
		}

		/// <summary>
		/// A NIL token becomes an empty array, so the address parsers treat it like "()".
		/// </summary>
		private byte[] NilToEmpty(byte[] buffer)
		{
			if (!NilToEmptyString(DecodeToken(buffer)).Equals("")) {
				return buffer;
			}
			return EmptyBytes.NoBytes;
		}

		private string NilToEmptyString(string str)
		{
			if (str != null && !CodecUtilities.EqualsIgnoreCase(str, "NIL")) {
				return str;
			}
			return "";
		}

		/// <summary>
		/// Runs CAPABILITY once per connection, connecting when needed. It matches " NAME " or a
		/// trailing " NAME" in the raw reply, case-sensitively; "* CAPABILITY IMAP4rev1 IDLE"
		/// matches IDLE.
		/// </summary>
		private bool HasCapability(string cmd)
		{
			if (capabilities.Length == 0) {
				BeginAction(ActionCapability);
			}
			return capabilities.Contains(" " + cmd + " ") || capabilities.EndsWith(" " + cmd, System.StringComparison.Ordinal);
		}

		/// <summary>
		/// Rejects empty labels with EmptyLabelsError. It then sends "+X-GM-LABELS (labels)"
		/// through AddMessageFlags and clears the store item in finally, so later flag stores use
		/// FLAGS again.
		/// </summary>
		public void AddGmailLabels(string gmailMessageLabelsA)
		{
			if (TextLength(gmailMessageLabelsA) == 0)
				throw new MailException(EmptyLabelsError, "Labels should not be empty.");

			gmailMessageLabels = gmailMessageLabelsA;
			StoreItemName = "X-GM-LABELS";
			StoreItemValue = gmailMessageLabels;
			try
			{
				AddMessageFlags(GetMessageFlags());
			}
			finally
			{
				StoreItemName = "";
				StoreItemValue = "";
			}
		}

		/// <summary>
		/// Sends X-GM-LABELS without a prefix, which replaces the labels with gmailMessageLabels.
		/// </summary>
		public void ResetGmailLabels()
		{
			StoreItemName = "X-GM-LABELS";
			StoreItemValue = gmailMessageLabels;
			try
			{
				StoreMessageFlags();
			}
			finally
			{
				StoreItemName = "";
				StoreItemValue = "";
			}
		}

		/// <summary>
		/// Sends "-X-GM-LABELS" with gmailMessageLabels to remove those labels.
		/// </summary>
		public void RemoveGmailLabels()
		{
			StoreItemName = "X-GM-LABELS";
			StoreItemValue = gmailMessageLabels;
			try
			{
				RemoveMessageFlags();
			}
			finally
			{
				StoreItemName = "";
				StoreItemValue = "";
			}
		}

		/// <summary>
		/// A value containing "gmail" adds the Gmail items to fetchItems, and an empty value
		/// restores the default list. Other values throw code 202 after profile has already been
		/// stored.
		/// </summary>
		public void SetProfile(string value)
		{
			profile = value;
			if (profile.Contains("gmail")) {
				fetchItems = "(FLAGS INTERNALDATE RFC822.SIZE ENVELOPE BODYSTRUCTURE X-GM-MSGID X-GM-THRID X-GM-LABELS)";
			}
			else if (CodecUtilities.IsNullOrEmpty(profile)) {
				fetchItems = "(FLAGS INTERNALDATE RFC822.SIZE ENVELOPE BODYSTRUCTURE)";
			}
			else {
				throw new MailException(202, "Invalid Profile value: " + value);
			}
		}

		/// <summary>
		/// Adds Gmail search terms, each separated by a single space. Criteria "UNSEEN" with raw
		/// "has:attachment" gives "UNSEEN X-GM-RAW "has:attachment"". Labels "(Work)" lose their
		/// parentheses and become "X-GM-LABELS Work".
		/// </summary>
		private string AppendGmailSearch(string extra)
		{
			if (profile.Contains("gmail")) {
				if (gmailSearchRaw.Length > 0) {
				extra = extra + ((extra.Length > 0 && !extra.EndsWith(" ", System.StringComparison.Ordinal)) ? " " : "") + "X-GM-RAW \"" + gmailSearchRaw + "\"";
				}
				if (gmailSearchMsgId.Length > 0) {
				extra = extra + ((extra.Length > 0 && !extra.EndsWith(" ", System.StringComparison.Ordinal)) ? " " : "") + "X-GM-MSGID " + gmailSearchMsgId;
				}
				if (gmailSearchThreadId.Length > 0) {
				extra = extra + ((extra.Length > 0 && !extra.EndsWith(" ", System.StringComparison.Ordinal)) ? " " : "") + "X-GM-THRID " + gmailSearchThreadId;
				}
				string labels = gmailSearchLabels;
				if (labels.StartsWith("(", System.StringComparison.Ordinal)) {
					labels = CodecUtilities.SubstringFrom(labels, 1);
				}
				if (labels.EndsWith(")", System.StringComparison.Ordinal)) {
					labels = CodecUtilities.SubstringRange(labels, 0, labels.Length - 1);
				}
				if (labels.Length > 0) {
				extra = extra + ((extra.Length > 0 && !extra.EndsWith(" ", System.StringComparison.Ordinal)) ? " " : "") + "X-GM-LABELS " + labels;
				}
			}
			return extra;
		}
		
	}
}
