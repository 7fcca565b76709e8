/*
 * Implements an NNTP news client on top of a transfer session. Each public request method, and
 * setting a non-empty current group or sending a raw command, goes through PerformAction.
 * PerformAction refuses overlapping actions, connects and logs in when needed, sends the command
 * through ExecuteCommand and, for multi-line replies, sets a receive state and waits in
 * ReadMultilineResponse. While it waits, RaiseDataIn parses each incoming line according to that
 * state into headers, body bytes, group entries, overview entries or search hits. Parsed entries
 * go into capped lists and are forwarded to the INewsEvents target when one was supplied.
 * MailExceptions are captured as LastError and raised when the action ends, and _action is cleared
 * in a finally block so the next action can start.
 */
using System;
using System.Globalization;
using Support;

namespace Asn1Codec
{
	// *************************************************************************
	//  Internal class declaration
	// *************************************************************************
	internal class NntpClient : TransferSession
	{
		// NNTP errors
		public const int ProtocolErrorCode = 181, ConnectionErrorCode = 182, TransferErrorCode = 183,
			MissingSenderCode = 184, MissingSubjectCode = 185, MissingNewsgroupCode = 186, BusyCode = 187;

		// NNTP actions
		const int ActionNone = 0, ActionConnect = 1, ActionDisconnect = 2, ActionList = 3, ActionNewGroups = 4,
			ActionOverview = 5, ActionArticle = 6, ActionHead = 7, ActionBody = 8, ActionPost = 9,
			ActionReset = 10, ActionXPat = 11, ActionCommand = 12, ActionGroup = 13;

		// Receive states
		const int StateNone = 0, StateHeaders = 1, StateBodyStart = 2, StateBody = 3, StateGroupList = 4,
			StateOverview = 5, StateXPat = 6;

		// Ports
		const int DefaultPort = 119, SslPort = 563;

		// Class internal state variables
		int _bytesReceived;						// bytes transfered
		/// <summary>
		/// Zero means idle; IsIdle tests this, and PerformAction throws BusyCode while it is
		/// nonzero.
		/// </summary>
		int _action;							// current action
		/// <summary>
		/// Chooses how RaiseDataIn treats each incoming line; ReadMultilineResponse keeps waiting
		/// until RaiseDataIn sets it back to StateNone.
		/// </summary>
		int _receiveState;						// saved transfer behavior
		/// <summary>
		/// Zero stores every body line in _body; a positive value caps the stored lines, but every
		/// line is still written out and reported through the transfer event.
		/// </summary>
		long _bodyLineLimit;
		/// <summary>
		/// Taken from the count, first and last tokens of the GROUP reply in SelectGroup.
		/// </summary>
		long _firstArticle, _lastArticle, _articleCount;	// GROUP response
		long _linesReceived;
		TextBuilder _headersText;				// ARTICLE headers
		ByteBuffer _body;						// body stream
		/// <summary>
		/// True when the previous chunk ended a line, so a period at the start of the next chunk is
		/// a dot-stuffing or end marker rather than mid-line text.
		/// </summary>
		bool _lineComplete;
		INewsEvents _events;					// NNTP event
		/// <summary>
		/// Line length passed to HeaderEncoder when headers are built for posting; the setter turns
		/// negative values into 0.
		/// </summary>
		int _maxHeaderLength = 80;
		string _from = "", _replyTo = "", _subject = "", _newsgroups = "", _references = "",
			_organization = "", _extraHeaders = "", _command = "";
		string _userName = "", _password = "";
		string _currentGroup = "", _currentArticle = "", _lastHeaderName = "";
		/// <summary>
		/// Default argument for NEWGROUPS, and the XOVER range that is sent unchanged.
		/// </summary>
		string _newGroupsDate = "000101 000000", _overviewRange = "-";
		string _xpatHeader = "", _xpatPattern = "", _xpatRange = "";
		/// <summary>
		/// Collects partial chunks of list-style replies until a chunk arrives with endOfLine set.
		/// </summary>
		ByteBuffer _lineBuffer = new ByteBuffer();	// buffer for multiple line receive
		string _date = "", _messageId = "";

		// Incoming collections
		ObjectList _headers = new ObjectList();
		ObjectList _articleInfos = new ObjectList();
		ObjectList _groupInfos = new ObjectList();

		/// <summary>
		/// For these three limits, -1 means unlimited, 0 saves nothing and a positive value caps
		/// how many entries are kept; events still fire for entries past the cap.
		/// </summary>
		int _headerLimit = -1;
		int _articleInfoLimit = -1;
		int _groupInfoLimit = -1;

		// *********************************************************************
		//  internal 
		// *********************************************************************
		public NntpClient(object events, object owner) : base(events, owner)
		{
			// Any object is accepted, but NNTP events go only to an INewsEvents implementer;
			// otherwise _events stays null and every Fire call is skipped.
			if (events is INewsEvents)
			{
				_events = (INewsEvents)events;
			}

			// set internal defaults
			try
			{
				// A MailException from these defaults is swallowed, so construction does not fail
				// on them.
				SetInBufferSize(5000);
				SetRemotePort(DefaultPort);
			}
			catch (MailException)
			{
			}

			// initialize internal state
			InitializeState();
		}

		public override void Reset()
		{
			// Reset incoming state
			InitializeState();
		}

		/// <summary>
		/// Restores every field to its construction default, including the credentials and the
		/// current group. It replaces the result lists with new instances, so lists returned
		/// earlier by GetHeaders and the other list getters are no longer filled.
		/// </summary>
		void InitializeState()
		{
			_bytesReceived = 0;
			_action = 0;
			_receiveState = 0;
			_bodyLineLimit = 0;
			_maxHeaderLength = 80;
			_firstArticle = 0;
			_lastArticle = 0;
			_articleCount = 0;
			_linesReceived = 0;
			_from = "";
			_replyTo = "";
			_subject = "";
			_newsgroups = "";
			_references = "";
			_organization = "";
			_extraHeaders = "";
			_command = "";
			_headersText = null;
			_body = null;
			_userName = "";
			_password = "";
			_currentGroup = "";
			_currentArticle = "";
			_lastHeaderName = "";
			_newGroupsDate = "000101 000000";
			_overviewRange = "-";
			_xpatHeader = "";
			_xpatPattern = "";
			_xpatRange = "";
			_lineBuffer = new ByteBuffer();
			_lineComplete = false;
			_date = "";
			_messageId = "";
			_headers = new ObjectList();
			_articleInfos = new ObjectList();
			_groupInfos = new ObjectList();
			_headerLimit = -1;
			_articleInfoLimit = -1;
			_groupInfoLimit = -1;

			// Clear state
			DefaultMode = DefaultPort;
			// Sets CRLF as the session's custom data and then clears the message fields.
			SetCustomData(EmptyBytes.CrLf);
			ClearMessageState();
		}

		/// <summary>
		/// Re-captures the NNTP event target in the same way as the constructor before handing the
		/// object to the base class.
		/// </summary>
		public override void SetEventTargets(object events)
		{
			if (events is INewsEvents)
			{
				_events = (INewsEvents)events;
			}
			base.SetEventTargets(events);
		}

		/// <summary>
		/// Return control setting 
		/// </summary>
		protected internal override string ApplyOption(PropertyRequest request)
		{
			// Handles four option names. A query returns the value as a string, and a set returns
			// an empty string. MaxHeaderLength goes through the clamping setter, while the three
			// limits are stored as given. Any other name is passed to the base class.
			if (request.IsName("MaxHeaderLength"))
			{
				if (request.IsQuery())
					return GetMaxHeaderLength() + "";
				else
					SetMaxHeaderLength(request.GetInt());
			}
			else if (request.IsName("ArticleInfoLimit"))
			{
				if (request.IsQuery())
					return _articleInfoLimit + "";
				else
					_articleInfoLimit = request.GetInt();
			}
			else if (request.IsName("GroupInfoLimit"))
			{
				if (request.IsQuery())
					return _groupInfoLimit + "";
				else
					_groupInfoLimit = request.GetInt();
			}
			else if (request.IsName("HeaderLimit"))
			{
				if (request.IsQuery())
					return _headerLimit + "";
				else
					_headerLimit = request.GetInt();
			}
			else
				return base.ApplyOption(request);

			return "";
		}

		// Connect to the news server and log in
		public void Connect()
		{
			StartAction(ActionConnect);
		}

		public override void Disconnect()
		{
			StartAction(ActionDisconnect);
		}

		// Get the current article
		public void RequestArticle()
		{
			StartAction(ActionArticle);
		}

		// Get the body of the current article
		public void RequestBody()
		{
			StartAction(ActionBody);
		}

		// Get the headers of the current article
		public void RequestHead()
		{
			StartAction(ActionHead);
		}

		// Overview Information action
		public void RequestOverview()
		{
			StartAction(ActionOverview);
		}

		// Get XPAT elements
		public void RequestXPat()
		{
			StartAction(ActionXPat);
		}

		// Get group name list.
		public void RequestList()
		{
			StartAction(ActionList);
		}

		// Get new groups action
		public void RequestNewGroups()
		{
			StartAction(ActionNewGroups);
		}

		/// <summary>
		/// Only reformats the text through DateTimeHelper.ConvertToLocalUsFormat; no MIME header
		/// decoding happens here.
		/// </summary>
		public string DecodeHeaderText(string text)
		{
			return DateTimeHelper.ConvertToLocalUsFormat(text);
		}

		// Posts the new article
		public void Post()
		{
			StartAction(ActionPost);
		}

		// Reset incoming state
		public void ResetState9()
		{
			StartAction(ActionReset);
		}

		/// <summary>
		/// A non-null stream clears FilePath, so when the headers end RaiseDataIn no longer opens a
		/// local file.
		/// </summary>
		public void SetTransferSource(StreamAdapter stream)
		{
			SetLocalStream(stream);

			if (LocalStream != null)
			{
				FilePath = "";
			}
		}

		// Send a command and confirm that the response is a success
		void ExecuteCommand(string command)
		{
			// A null command only reads the pending reply; EnsureConnected uses this to read the
			// server greeting. The password is masked in the trail message.
			if (command != null)
			{
				if (command.StartsWith("AUTHINFO PASS ", StringComparison.Ordinal))
					OnMessage(0, "AUTHINFO PASS ********");
				else
					OnMessage(0, command);
			}

			SendCommand(command, CrLf);

			bool failed = false;

			while (true)
			{
				OnMessage(1, ResponseText);

				// Reply loop: a line with '-' at index 3 is a continuation and is skipped. 1xx
				// keeps reading, 2xx or 3xx returns, and an empty or other reply throws
				// ProtocolErrorCode. For example, "340 send article" returns, while "480
				// authentication required" throws.
				int length = ResponseText.Length;

				// continuation lines are skipped
				if (!(length > 3 && ResponseText[3] == '-'))
				{
					if (length > 0)
					{
						switch (ResponseText[0])
						{
							case '1':
								break;
							case '2':
							case '3':
								return;
							default:
								failed = true;
								break;
						}
					}
					else
						failed = true;
				}

				if (failed)
					throw new MailException(ProtocolErrorCode, "NNTP protocol error. " + ResponseText + ".");

				// continue reading the response
				ReceiveResponse();
			}
		}

		/// <summary>
		/// Clears only the list that belongs to the new state (headers, groups or overview). XPat
		/// results are not stored, and body data goes to _body, which PrepareReceive sets up.
		/// </summary>
		void ReadMultilineResponse(int state)
		{
			switch (state)
			{
				case StateHeaders:
					_headers.Clear();
					break;
				case StateGroupList:
					_groupInfos.Clear();
					break;
				case StateOverview:
					_articleInfos.Clear();
					break;
			}
			_receiveState = state;
			_bytesReceived = 0;
			_lineBuffer.Clear();

			// Auto-read lets incoming lines reach RaiseDataIn while this loop polls WaitRemaining;
			// a dropped connection throws ConnectionClosedCode.
			SetAutoRead(true);

			// loop while we wait for response
			while (_receiveState != StateNone)
			{
				// test if connection closed unexpectedly
				if (!IsConnected2())
					throw new MailException(ConnectionClosedCode, "Connection closed.");

				WaitRemaining();
			}

			// reset behavior from waiting for response
			SetAutoRead(false);
		}

		// Reset incoming state
		void ClearMessageState()
		{
			// Also empties the outgoing From, Subject, Newsgroups and extra headers, so fields set
			// for a post are lost after an ARTICLE, HEAD or BODY request or a Reset. The current
			// group, current article and credentials are kept.
			_from = _replyTo = _date = _messageId = _subject = _newsgroups = _references = _organization = _extraHeaders = FileName = _command = _xpatHeader = _xpatPattern = _xpatRange = _lastHeaderName = "";
			_headersText = null;
			_body = null;
			_linesReceived = 0;
		}

		/// <summary>
		/// Connects, reads the greeting, then sends AUTHINFO USER and AUTHINFO PASS only when those
		/// strings are non-empty. Any failure sends QUIT and closes the socket before the exception
		/// is rethrown.
		/// </summary>
		void EnsureConnected()
		{
			// if not connected make our connection
			if (!IsConnected2())
			{
				OnMessage(2, "Connecting to news server.");

				// connect to server
				Disconnect2();

				// Try to send our login and password
				try
				{
					ExecuteCommand(null);

					if (_userName.Length > 0)
						ExecuteCommand("AUTHINFO USER " + _userName);

					if (_password.Length > 0)
						ExecuteCommand("AUTHINFO PASS " + _password);
				}
				catch (MailException ex)
				{
					try { QuitServer(); } catch (MailException) { }
					throw ex;
				}
			}
		}

		/// <summary>
		/// Closes the connection in the finally block even when the QUIT reply is an error, which
		/// still propagates.
		/// </summary>
		void QuitServer()
		{
			// If connected disconnect
			if (IsConnected2())
			{
				try
				{
					OnMessage(2, "Forcing disconnection from NNTP server.");
					ExecuteCommand("QUIT");
				}
				finally
				{
					// Close the Connection
					ConnectInternal(false);
				}
			}
		}

		// Posting policy for outgoing message
		void PostArticle()
		{
			// verify minimum requirements met
			if (_from.Length == 0)
				throw new MailException(MissingSenderCode, "Please specify a sender (From).");

			if (_subject.Length == 0)
				throw new MailException(MissingSubjectCode, "Please specify a subject (Subject).");

			// Newsgroups takes precedence over CurrentGroup. For example, an empty Newsgroups and
			// a CurrentGroup of "comp.lang" posts to comp.lang.
			if (_newsgroups.Length == 0 && _currentGroup.Length == 0)
				throw new MailException(MissingNewsgroupCode, "Please specify at least a newsgroup to post to (CurrentGroup or Newsgroups).");

			// assign newsgroup to post
			string group = (_newsgroups.Length > 0) ? _newsgroups : _currentGroup;

			// The server must answer POST with 2xx or 3xx before any header is sent; otherwise
			// ExecuteCommand throws and nothing more is sent.
			ExecuteCommand("POST");

			// compose headers
			TextBuilder headers = new TextBuilder();

			// From, Subject and Newsgroups are always emitted first, in that order; From and
			// Subject use folded encoding.
			headers.Append(HeaderEncoder.EncodeHeaderFolded("From: ", _from, _maxHeaderLength) + CrLf);

			headers.Append(HeaderEncoder.EncodeHeaderFolded("Subject: ", _subject, _maxHeaderLength) + CrLf);

			headers.Append(HeaderEncoder.EncodeHeader("Newsgroups: " + group, _maxHeaderLength) + CrLf);

			// assume content-type text and not supplied if we need to encode
			if (HeaderEncoder.GetEncodingName().Length > 0)
			{
				// A Content-Type header is added only when an encoding name is set and the extra
				// headers contain no "content-type:" at the start of a line (case-insensitive).
				// For "X-A: 1\r\nContent-Type: x" the match is at 8 and the CRLF before it is at
				// 6, and 6+2 equals 8, so none is added. For "X-N: content-type: x" the match is
				// mid-line, so one is added.
				int index = _extraHeaders.ToLower(CultureInfo.InvariantCulture).IndexOf("content-type:", StringComparison.Ordinal);
				// if content-type header is either non-existent or
				// is not the beginning of a header
				if (index == -1 || (index > 0 && (_extraHeaders.LastIndexOf(CrLf, index, StringComparison.Ordinal) + 2) != index))
					headers.Append(HeaderEncoder.EncodeHeader("Content-Type: text/plain; charset="
						+ HeaderEncoder.GetEncodingName(), _maxHeaderLength) + CrLf);
			}

			if (_replyTo.Length > 0)
				headers.Append(HeaderEncoder.EncodeHeaderFolded("Reply-To: ", _replyTo, _maxHeaderLength) + CrLf);

			if (_references.Length > 0)
				headers.Append(HeaderEncoder.EncodeHeader("References: " + _references, _maxHeaderLength) + CrLf);

			if (_organization.Length > 0)
				headers.Append(HeaderEncoder.EncodeHeaderFolded("Organization: ", _organization, _maxHeaderLength) + CrLf);

			if (_extraHeaders.Length > 0)
				headers.Append(_extraHeaders);

			// The empty line ends the header block before any body data.
			headers.Append(CrLf);

			SendString(headers.GetText());

			// Progress events fire only when the body buffer plus the upload file have nonzero
			// total length.
			long fileSize = GetUploadSize();

			long total = fileSize;

			if (_body != null)
				total += _body.GetLength();

			if (total != 0)
			{
				// Tracker 0 needs the total so that the outgoing transfer percentage can be
				// computed.
				ProgressTrackers[0].Total = total;
				BytesTransferred = 0;
				OnProgress(0);

				// post body
				if (_body != null)
					SendData(MimeHeaderEncoder.DotStuffBody(_body).ToArray(), 2);

				// post content streams
				if (fileSize != 0)
					SendFile(FileName, 2, 1, false);

				OnFinished(0);
			}

			// The extra CRLF followed by "." ends the article, and the server must accept it with
			// 2xx or 3xx.
			SendRaw2(EmptyBytes.CrLf);

			// Send the NNTP end of article command
			ExecuteCommand(".");
		}

		void SendXPat()
		{
			// Joined with single spaces even when a part is empty. For example, header "Subject",
			// range "1-100" and pattern "*foo*" give "XPAT Subject 1-100 *foo*".
			string arguments = _xpatHeader + " " + _xpatRange + " " + _xpatPattern;

			ExecuteCommand("XPAT " + arguments);
		}

		void SelectGroup()
		{
			try
			{
				// The reply's first token, the status code, is skipped, and the next three are the
				// count, first and last numbers. A non-numeric token is turned into
				// ProtocolErrorCode, and any failure clears _currentGroup.
				ExecuteCommand("GROUP " + _currentGroup);

				StringSplitter splitter = new StringSplitter(ResponseText, " ");
				splitter.NextToken();
				_articleCount = long.Parse(splitter.NextToken());
				_firstArticle = long.Parse(splitter.NextToken());
				_lastArticle = long.Parse(splitter.NextToken());
			}
			catch (FormatException)
			{
				_currentGroup = "";
				throw new MailException(ProtocolErrorCode, "NNTP protocol error.");
			}
			catch (MailException ex)
			{
				_currentGroup = "";
				throw ex;
			}
		}

		// Reinitialize the incoming buffers
		void PrepareReceive()
		{
			// Header text and body buffers are created only when WaitStart is nonzero; otherwise
			// they stay null and the data reaches only the events and the output file or stream.
			ClearMessageState();
			if (WaitStart != 0L)
			{
				_headersText = new TextBuilder();
				_body = new ByteBuffer();
			}
		}

		// Add group entry to group collection
		void ParseGroupLine(string line)
		{
			// A LIST or NEWGROUPS line has the form "name last first flag"; the last number comes
			// before the first. Posting is allowed when the flag is "y" in either case. First is
			// parsed before last, so "g 9 x y" leaves both at 0, while "g x 3 y" keeps first at 3
			// and last at 0.
			StringSplitter splitter = new StringSplitter(line, " ");
			string name = splitter.NextToken();
			string last = splitter.NextToken();
			string first = splitter.NextToken();
			bool canPost = CodecUtilities.EqualsIgnoreCase(splitter.NextToken(), "Y");

			long firstArticle = 0L;
			long lastArticle = 0L;

			try
			{
				firstArticle = long.Parse(first);
				lastArticle = long.Parse(last);
			}
			catch (FormatException) { }

			AddGroupInfo(name, firstArticle, lastArticle, canPost);
		}

		// Parse overview reponse line
		void ParseOverviewLine(string line)
		{
			// An XOVER line has tab-separated fields: number, subject, from, date, message-id,
			// references, size and line count, and the remainder is passed on as other headers.
			// Subject and From are MIME-decoded. Numbers are parsed in the order number, size,
			// lines, so a bad size leaves size and lines at 0.
			StringSplitter splitter = new StringSplitter(line, "\t");

			long number = 0;
			long size = 0;
			long lines = 0;

			string numberText = splitter.NextToken();
			string subject = HeaderEncoder.DecodeHeader(splitter.NextToken());
			string from = HeaderEncoder.DecodeHeader(splitter.NextToken());
			string date = splitter.NextToken();
			string messageId = splitter.NextToken();
			string references = splitter.NextToken();
			string sizeText = splitter.NextToken();
			string linesText = splitter.NextToken();

			try
			{
				number = long.Parse(numberText);
				size = long.Parse(sizeText);
				lines = long.Parse(linesText);
			}
			catch (FormatException) { }

			AddArticleInfo(number, subject, from, date, messageId, references, size, lines, splitter.Remainder());
		}

		void ParseSearchLine(string line)
		{
			try
			{
				// Expects "number header" per line. Any exception is wrapped in a MailException,
				// which RaiseDataIn reports for that line without stopping the reply.
				StringTokenizer tokenizer = new StringTokenizer(line);

				long articleNumber = long.Parse(tokenizer.NextToken());
				AddSearchResult(articleNumber, tokenizer.NextToken());
			}
			catch (Exception ex)
			{
				throw new MailException(ex);
			}
		}

		internal override void ResetSession()
		{
			base.ResetSession();

			// Reapplies the header encoder settings after the base session reset, before each
			// action runs.
			HeaderEncoder.Reapply();
		}

		// *********************************************************************
		// Control methods
		// *********************************************************************
		/// <summary>
		/// Return true if the control is ready to take an action.
		/// </summary>
		public bool IsIdle()
		{
			return 0 == _action;
		}

		/// <summary>
		/// Performs the action associated with the given control.
		/// </summary>
		public void StartAction(int action)
		{
			PerformAction(action);
		}

		void PerformAction(int action)
		{
			// ActionNone aborts the running action through RaiseInterrupt and skips the busy
			// check.
			if (action == ActionNone)
			{
				// Abort the current action
				RaiseInterrupt();
				return;
			}

			// Only one action can run at a time, so a handler that starts an action while another
			// is running gets BusyCode.
			if (_action != 0)
				throw new MailException(BusyCode, "Busy performing current action.");

			// Perform shared action reset
			ResetSession();

			// If there is no connection, let's create one, unless
			// we are connecting or disconnecting.
			if (!IsConnected2() && action != ActionConnect && action != ActionDisconnect)
			{
				// This connect runs before _action is set and outside the try block, so its errors
				// propagate directly instead of going through LastError.
				EnsureConnected();
			}

			// From here on, MailExceptions are kept in LastError and raised in the finally block.
			_action = action;
			try
			{
				switch (action)
				{
					case ActionConnect:
						EnsureConnected();
						break;

					// QUIT
					case ActionDisconnect:
						QuitServer();
						break;

					// LIST
					case ActionList:
						ExecuteCommand("LIST");
						ReadMultilineResponse(StateGroupList);
						break;

					// NEWGROUPS
					case ActionNewGroups:
						ExecuteCommand("NEWGROUPS " + _newGroupsDate);
						ReadMultilineResponse(StateGroupList);
						break;

					// XOVER
					case ActionOverview:
						// Mode 1 switches the charset to ISO-2022-JP before XOVER, as it does
						// before BODY.
						if (HeaderEncoder.GetMode() == 1)
							HeaderEncoder.SetCharset("ISO-2022-JP");

						ExecuteCommand("XOVER " + _overviewRange);
						ReadMultilineResponse(StateOverview);
						break;

					// Get Article
					case ActionArticle:
						PrepareReceive();
						ExecuteCommand("ARTICLE " + _currentArticle);
						ReadMultilineResponse(StateHeaders);
						break;

					// Get HEAD
					case ActionHead:
						PrepareReceive();
						ExecuteCommand("HEAD " + _currentArticle);
						ReadMultilineResponse(StateHeaders);
						break;

					// Get Body
					case ActionBody:
						PrepareReceive();

						if (HeaderEncoder.GetMode() == 1)
							HeaderEncoder.SetCharset("ISO-2022-JP");

						ExecuteCommand("BODY " + _currentArticle);
						ReadMultilineResponse(StateBodyStart);
						break;

					// Reset
					case ActionReset:
						ClearMessageState();
						break;

					// POST NEW ARTICLE
					case ActionPost:
						PostArticle();
						break;

					// XPAT
					case ActionXPat:
						SendXPat();
						ReadMultilineResponse(StateXPat);
						break;

					// GROUP
					case ActionGroup:
						SelectGroup();
						break;

					// NNTP ESCAPE
					case ActionCommand:
						if (_command.Length > 0)
							ExecuteCommand(_command);
						break;
				}
			}
			catch (MailException ex)
			{
				// Only MailException is captured; other exception types pass straight through the
				// finally block.
				SetLastError(ex);
			}
			finally
			{
				try
				{
					// Error code 201 also closes the connection before the error is raised; the
					// inner finally clears _action even when raising throws.
					if (LastError != null)
					{
						// Close the connection on fatal errors
						if (LastError.ErrorCode() == 201)
						{
							ConnectInternal(false);
						}

						RaiseLastError();
					}
				}
				finally
				{
					_action = 0;
				}
			}
		}

		/// <summary>
		/// Returns the action associated with the control. 
		/// </summary>
		public int CurrentAction()
		{
			return _action;
		}

		/// <summary>
		/// Returns the remote host name, not any text received from the server.
		/// </summary>
		public string GetServerBanner()
		{
			return GetRemoteHost();
		}

		public void SetServerHost(string host)
		{
			try
			{
				SetRemoteHost(host);
			}
			catch (MailException ex)
			{
				throw ex;
			}
		}

		public int GetServerPort()
		{
			return GetRemotePort();
		}

		/// <summary>
		/// Sets the remote port.
		/// </summary>
		public void SetTimeout4(int port)
		{
			try
			{
				SetRemotePort(port);
			}
			catch (MailException ex)
			{
				throw ex;
			}
		}

		// *********************************************************************
		// Control Properties
		// *********************************************************************
		public string GetUserName6()
		{
			return _userName;
		}

		public void SetUserName5(string value)
		{
			_userName = (value != null) ? value : "";
		}

		public string GetPassword()
		{
			return _password;
		}

		public void SetPassword(string value)
		{
			_password = (value != null) ? value : "";
		}

		public string GetFromAddress()
		{
			return _from;
		}

		public void SetFromAddress(string value)
		{
			_from = CodecUtilities.NullToEmptyString(value);
		}

		public string GetReplyTo()
		{
			return _replyTo;
		}

		public void SetReplyTo(string value)
		{
			_replyTo = (value != null) ? value : "";
		}

		public string GetSubject()
		{
			return _subject;
		}

		public void SetSubject(string value)
		{
			_subject = CodecUtilities.NullToEmptyString(value);
		}

		public string GetNewsgroups()
		{
			return _newsgroups;
		}

		public void SetNewsgroups(string value)
		{
			_newsgroups = (value != null) ? value : "";
		}

		public string GetReferences()
		{
			return _references;
		}

		public void SetReferences(string value)
		{
			_references = CodecUtilities.NullToEmptyString(value);
		}

		public string GetOrganization()
		{
			return _organization;
		}

		public void SetOrganization(string value)
		{
			_organization = (value != null) ? value : "";
		}

		public string GetExtraHeaders()
		{
			return _extraHeaders;
		}

		public void SetExtraHeaders(string value)
		{
			// Trailing newlines are trimmed before the text is appended to the posted headers.
			_extraHeaders = CodecUtilities.TrimTrailingNewlines(value);
		}

		/// <summary>
		/// After ARTICLE or HEAD this holds the received headers as "Name: value" lines; a
		/// continuation line is stored as a space followed by its value.
		/// </summary>
		public string GetPostHeaders()
		{
			if (_headersText != null)
				return _headersText.GetText();
			else
				return "";
		}

		public string GetPostBody()
		{
			if (_body == null)
				return "";
			else
				return _body.GetText();
		}

		internal void SetPostHeaders(string value)
		{
			_headersText = new TextBuilder(value);
		}

		internal string GetPostHeadersText()
		{
			return GetPostHeaders();
		}

		internal void SetPostBody(byte[] value)
		{
			_body = new ByteBuffer().Wrap(value);
		}

		internal byte[] GetPostBodyBytes()
		{
			if (_body != null)
				return _body.ToArray();
			else
				return EmptyBytes.Empty;
		}

		/// <summary>
		/// Null removes the body; other text is encoded with HeaderEncoder and tagged with its
		/// encoding name.
		/// </summary>
		public void SetPostBodyText(string value)
		{
			if (value == null)
			{
				_body = null;
				return;
			}

			_body = new ByteBuffer().Append(HeaderEncoder.EncodeToBytes(value));
			_body.SetEncoding(HeaderEncoder.GetEncodingName());
		}

		public string GetNewGroupsDate()
		{
			return _newGroupsDate;
		}

		public void SetNewGroupsDate(string value)
		{
			_newGroupsDate = (value != null) ? value : "";
		}

		public string GetCurrentGroup()
		{
			return _currentGroup;
		}

		/// <summary>
		/// A non-empty value immediately runs GROUP, so an invalid group raises an error and clears
		/// the group again; an empty value only clears it.
		/// </summary>
		public void SetCurrentGroup(string value)
		{
			_currentGroup = (value != null) ? value : "";

			if (_currentGroup.Length > 0)
				PerformAction(ActionGroup);
		}

		public long GetFirstArticle()
		{
			if (_firstArticle > long.MaxValue)
				return -1;
			else
				return _firstArticle;
		}

		public long GetLastArticle()
		{
			if (_lastArticle > long.MaxValue)
				return -1;
			else
				return _lastArticle;
		}

		public long GetArticleCount()
		{
			if (_articleCount > long.MaxValue)
				return -1;
			else
				return _articleCount;
		}

		public string GetCurrentArticle()
		{
			return _currentArticle;
		}

		public void SetCurrentArticle(string value)
		{
			if (value == null)
				value = "";
			if (value.Equals(_currentArticle))
				return;
			_currentArticle = value;
		}

		public string GetOverviewRange()
		{
			return _overviewRange;
		}

		public void SetOverviewRange(string value)
		{
			_overviewRange = (value != null) ? value : "";
		}

		public int GetMaxHeaderLength()
		{
			return _maxHeaderLength;
		}

		public void SetMaxHeaderLength(int value)
		{
			// Negative values become 0.
			_maxHeaderLength = value > 0 ? value : 0;
		}

		/// <summary>
		/// Runs ActionCommand at once; an empty command sends nothing. The reply ends up in
		/// ResponseText, and no multi-line data is read for it.
		/// </summary>
		public void SendRawCommand(string value)
		{
			_command = (value != null) ? value : "";
			PerformAction(ActionCommand);
		}

		public long GetBodyLineLimit()
		{
			return _bodyLineLimit;
		}

		public void SetBodyLineLimit(long value)
		{
			_bodyLineLimit = value;
		}

		public string GetXPatHeader()
		{
			return _xpatHeader;
		}

		public void SetXPatHeader(string value)
		{
			_xpatHeader = (value == null) ? "" : value;
		}

		public string GetXPatPattern()
		{
			return _xpatPattern;
		}

		public void SetXPatPattern(string value)
		{
			_xpatPattern = (value != null) ? value : "";
		}

		public string GetXPatRange()
		{
			return _xpatRange;
		}

		public void SetXPatRange(string value)
		{
			_xpatRange = (value != null) ? value : "";
		}

		public string GetDateHeader()
		{
			return _date;
		}

		public string GetMessageId()
		{
			return _messageId;
		}

		public ObjectList GetHeaders()
		{
			return _headers;
		}

		public int GetHeaderCount()
		{
			return _headers.GetCount();
		}

		public FtpCommand GetHeader(int index)
		{
			// An index outside 0..count-1 throws error 202.
			ValidateHeaderIndex(index);
			return (FtpCommand)_headers.GetItem(index);
		}

		internal void ValidateHeaderIndex(int index)
		{
			if (index < 0 || index >= _headers.GetCount())
				throw new MailException(202, "Invalid HeaderIndex.");
		}

		public ObjectList GetArticleInfos()
		{
			return _articleInfos;
		}

		public int GetArticleInfoCount()
		{
			return _articleInfos.GetCount();
		}

		public EntryRecord GetArticleInfo(int index)
		{
			EnsureArticleInfo(index);
			return (EntryRecord)_articleInfos.GetItem(index);
		}

		/// <summary>
		/// After the range check, a null slot is filled with an empty EntryRecord, so the getter
		/// never returns null; the same rule holds for group entries.
		/// </summary>
		internal void EnsureArticleInfo(int index)
		{
			if (index < 0 || index >= _articleInfos.GetCount())
				throw new MailException(202, "Invalid ArticleInfoIndex.");

			if (_articleInfos.GetItem(index) == null)
				_articleInfos.SetItem(new EntryRecord(), index);
		}

		public ObjectList GetGroupInfos()
		{
			return _groupInfos;
		}

		public int GetGroupInfoCount()
		{
			return _groupInfos.GetCount();
		}

		public FileSnapshot GetGroupInfo(int index)
		{
			EnsureGroupInfo(index);
			return (FileSnapshot)_groupInfos.GetItem(index);
		}

		internal void EnsureGroupInfo(int index)
		{
			if (index < 0 || index >= _groupInfos.GetCount())
				throw new MailException(202, "Invalid GroupInfoIndex.");

			if (_groupInfos.GetItem(index) == null)
				_groupInfos.SetItem(new FileSnapshot(), index);
		}

		// Events
		public override void RaiseConnectionStatus(string connectionEvent, int statusCode, string description, string extra)
		{
			if (_events != null)
				_events.FireConnectionStatus(connectionEvent, statusCode, description);
		}

		/// <summary>
		/// Status 0 only writes a trail message; any other status is reported as
		/// ConnectionErrorCode.
		/// </summary>
		public override void RaiseConnected(int statusCode, string description)
		{
			if (statusCode == 0)
			{
				OnMessage(2, "Connected.");
				return;
			}

			ReportError(new MailException(ConnectionErrorCode, "Error communicating with server."));
		}

		public override void RaiseDisconnected(int statusCode, string description)
		{
			if (statusCode == 0)
			{
				OnMessage(2, "Disconnected.");
				return;
			}

			ReportError(new MailException(ConnectionErrorCode, "Error communicating with server."));
		}

		public override void RaiseDataIn(byte[] data, bool endOfLine)
		{
			// Each call delivers one chunk, and endOfLine tells whether the chunk ends a line. The
			// receive state decides whether the chunk is a header, body data or a list entry.
			switch (_receiveState)
			{
				case StateNone:
					// Segmentation default.
					base.RaiseDataIn(data, endOfLine);
					break;

				case StateHeaders:
				{
					// Header lines are handled only once complete; partial chunks are ignored.
					if (!endOfLine)
						break;

					// An empty line ends the headers of an ARTICLE reply. The local file is opened
					// if FilePath is set, with errors reported instead of thrown, and the state
					// moves to BodyStart.
					if (data.Length == 0)
					{
						// End of headers
						if (FilePath.Length != 0)
						{
							try
							{
								OpenLocalFile(0L);
							}
							catch (MailException ex)
							{
								SetLastError(ex);
								ReportError(ex);
							}
						}
						_lineComplete = true;
						_receiveState = StateBodyStart;
						break;
					}

					// A lone "." ends a HEAD reply, which has no body.
					if (data.Length == 1 && data[0] == 46)
					{
						_receiveState = StateNone;
						break;
					}

					// A continuation line has an empty name and keeps _lastHeaderName. Its value
					// is therefore appended to the same field; for example, "Subject: Hello"
					// followed by a continuation adds the continuation's value to _subject.
					string line = CodecUtilities.DecodeLatin1Bytes(data);
					string name = HeaderParser.GetNameFromLine(line);
					string value = HeaderParser.GetValueFromLine(line);
					// With HeaderLimit 2, the first two headers are stored and later ones are not.
					// With -1 every header is stored, and with 0 none is. FireHeader still fires
					// for every line.
					AddHeader(name, value);
					if (name.Length > 0)
						_lastHeaderName = name;

					if (_headersText != null)
					{
						if (name.Length > 0)
							_headersText.Append(name).Append(":");

						_headersText.Append(" ").Append(value).Append(CrLf);
					}

					// A Content-Type charset updates the decoder and the body encoding. Subject,
					// From and Reply-To are MIME-decoded only for the fields below, since
					// AddHeader and _headersText have already received the raw value.
					if (CodecUtilities.EqualsIgnoreCase(_lastHeaderName, "Content-Type"))
					{
						HeaderEncoder.ParseCharsetParameter(value);
						if (_body != null)
							_body.SetEncoding(HeaderEncoder.GetCharset());
					}
					else if (CodecUtilities.EqualsIgnoreCase(_lastHeaderName, "Subject")
						|| CodecUtilities.EqualsIgnoreCase(_lastHeaderName, "From")
						|| CodecUtilities.EqualsIgnoreCase(_lastHeaderName, "Reply-To"))
					{
						// convert MIME encoded header values
						value = HeaderEncoder.DecodeHeader(value);
					}

					// Fields are appended to, so continuation lines join on; PrepareReceive
					// emptied them first.
					if (CodecUtilities.EqualsIgnoreCase(_lastHeaderName, "from"))
					{
						_from += value;
					}
					else if (CodecUtilities.EqualsIgnoreCase(_lastHeaderName, "reply-to"))
					{
						_replyTo += value;
					}
					else if (CodecUtilities.EqualsIgnoreCase(_lastHeaderName, "newsgroups"))
					{
						_newsgroups += value;
					}
					else if (CodecUtilities.EqualsIgnoreCase(_lastHeaderName, "references"))
					{
						_references += value;
					}
					else if (CodecUtilities.EqualsIgnoreCase(_lastHeaderName, "organization"))
					{
						_organization += value;
					}
					else if (CodecUtilities.EqualsIgnoreCase(_lastHeaderName, "subject"))
					{
						_subject += value;
					}
					else if (CodecUtilities.EqualsIgnoreCase(_lastHeaderName, "message-id"))
					{
						_messageId += value;
					}
					else if (CodecUtilities.EqualsIgnoreCase(_lastHeaderName, "date"))
					{
						_date += value;
					}
					break;
				}

				case StateBodyStart:
				case StateBody:
				{
					// The first body chunk fires the start-transfer event; an empty first line is
					// dropped.
					if (_receiveState == StateBodyStart)
					{
						// First packet of body
						OnProgress(1);

						_receiveState = StateBody;
						_linesReceived = 0;
						_lineComplete = true;

						if (data.Length == 0)
							break;
					}

					// remove terminating period if detected
					if (_lineComplete && data.Length != 0 && data[0] == 46)
					{
						// Only at the start of a line: a lone "." closes the outputs, fires the
						// end-transfer event and ends the wait. Otherwise the leading dot is
						// removed, so "..foo" becomes ".foo".
						if (data.Length == 1)
						{
							// Last packet
							CloseOutputs();

							// Stop event
							OnFinished(1);

							// Set state to none
							_receiveState = StateNone;
							return;
						}
						else
							data = CodecUtilities.SliceBytes(data, 1, data.Length - 1);
					}

					// cache flag in case caller callsback directly
					_lineComplete = endOfLine;
					try
					{
						// Writes to the output file or stream; a write failure is stored and
						// reported, and receiving continues.
						WriteChunk(data, endOfLine ? EmptyBytes.CrLf : EmptyBytes.Empty);
					}
					catch (MailException ex)
					{
						SetLastError(ex);
						ReportError(ex);
					}

					if (endOfLine)
						_linesReceived++;

					// Save line in our body buffer
					if (_body != null)
					{
						// Only save up to the indicated number of lines
						if (_bodyLineLimit == 0 || _linesReceived <= _bodyLineLimit)
						{
							_body.Append(data);

							if (endOfLine)
								_body.Append(EmptyBytes.CrLf);
						}
					}

					// Counts the bytes after any dot removal, plus 2 for each line end; this
					// running total feeds the transfer event's percentage.
					_bytesReceived += data.Length + (endOfLine ? 2 : 0);

					RaiseTransfer(1, _bytesReceived, data, endOfLine);
					break;
				}

				default:
				{
					// List-style replies (groups, overview, XPat) are collected here until a full
					// line arrives.
					_lineBuffer.Append(data);

					// Skip terminating period
					if (_lineBuffer.GetLength() == 0 || (_lineBuffer.GetLength() == 1 && _lineBuffer.ToArray()[0] == 46))
					{
						// An empty buffer or a lone "." ends the reply and releases
						// ReadMultilineResponse.
						_receiveState = StateNone;
						break;
					}

					if (endOfLine)
					{
						// A failure while parsing one line is reported, and the buffer is still
						// cleared so the next line starts fresh.
						try
						{
							switch (_receiveState)
							{
								case StateGroupList:
									ParseGroupLine(_lineBuffer.GetString());
									break;

								case StateOverview:
									ParseOverviewLine(_lineBuffer.GetString());
									break;

								case StateXPat:
									ParseSearchLine(_lineBuffer.GetString());
									break;
							}
						}
						catch (MailException ex)
						{
							ReportError(ex);
						}
						// reset the line buffer for the next read
						_lineBuffer.Clear();
					}
					break;
				}
			}
		}

		public override void OnProgress(int direction)
		{
			if (_events != null)
				_events.FireStartTransfer(direction);
		}

		public override void OnFinished(int direction)
		{
			if (_events != null)
				_events.FireEndTransfer(direction);
		}

		/// <summary>
		/// The percentage comes from the progress tracker for that direction, using the running
		/// byte count.
		/// </summary>
		public void RaiseTransfer(int direction, int bytesTransferred, byte[] text, bool endOfLine)
		{
			if (_events != null)
				_events.FireTransfer(direction, bytesTransferred, ProgressTrackers[direction].GetPercent(bytesTransferred), text, endOfLine);
		}

		public override void OnData(int direction, long bytesTransferred, byte[] text)
		{
			if (_events != null)
				_events.FireTransfer(direction, bytesTransferred, ProgressTrackers[direction].GetPercent(bytesTransferred), text, false);
		}

		public override void OnStatus(int errorCode, string description)
		{
			if (_events != null)
				_events.FireError(errorCode, description);
		}

		// *********************************************************************
		// Overridable NNTP specific event handlers 
		// *********************************************************************
		// FireHeader
		public virtual void AddHeader(string name, string value)
		{
			// continuation lines are appended to the previous header
			// unless the save limit is reached
			if (name.Length == 0 && _headerLimit != 0
				&& (_headerLimit == -1 || _headers.GetCount() <= _headerLimit))
			{
				((FtpCommand)_headers.GetLast()).AppendArgument(value);
			}
			else if (_headerLimit == -1 || _headers.GetCount() < _headerLimit)
			{
				// else HeaderLimit reached; just don't save
				_headers.Add(new FtpCommand(name, value));
			}

			if (_events != null)
				_events.FireHeader(name, value);
		}

		// FireGroupList
		public virtual void AddGroupInfo(string group, long firstArticle, long lastArticle, bool canPost)
		{
			// Entries past GroupInfoLimit are not stored, but FireGroupList still fires for each
			// one.
			if (_groupInfoLimit == -1 || _groupInfos.GetCount() < _groupInfoLimit)
			{
				FileSnapshot info = new FileSnapshot(group, firstArticle, lastArticle, canPost);
				_groupInfos.Add(info);
			}

			if (_events != null)
				_events.FireGroupList(group, firstArticle, lastArticle, canPost);
		}

		// FireGroupOverview
		public virtual void AddArticleInfo(long articleNumber, string subject, string from, string date, string messageId, string references, long articleSize, long articleLines, string otherHeaders)
		{
			// Same capping rule as for groups, using ArticleInfoLimit.
			if (_articleInfoLimit == -1 || _articleInfos.GetCount() < _articleInfoLimit)
			{
				EntryRecord info = new EntryRecord(articleNumber, subject, from, date, messageId, references, articleSize, articleLines, otherHeaders);
				_articleInfos.Add(info);
			}

			if (_events != null)
				_events.FireGroupOverview(articleNumber, subject, from, date, messageId, references, articleSize, articleLines, otherHeaders);
		}

		// FireGroupSearch
		public virtual void AddSearchResult(long articleNumber, string header)
		{
			// Search results are never stored; they are only passed to FireGroupSearch.
			if (_events != null)
				_events.FireGroupSearch(articleNumber, header);
		}

		// *********************************************************************
		// Internal worker functions
		// *********************************************************************
		// Fires PITrail event
		public override void OnMessage(int direction, string message)
		{
			// Trail direction 0 is used for sent commands, 1 for server replies and 2 for status
			// notes.
			if (_events != null)
				_events.FirePITrail(direction, message);
		}
	}
}
