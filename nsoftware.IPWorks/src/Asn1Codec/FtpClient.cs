/*
 * Implements an FTP client session on top of TransferSession. A single control connection carries
 * commands and replies, and a LocalFileTransfer object carries each file transfer or directory
 * listing. Public setters and Send* methods all lead into PerformAction, which runs one action at
 * a time using currentAction and SyncRoot, connects and logs in when needed, opens the data
 * channel through PASV/EPSV or PORT/EPRT, waits for the transfer state to return to idle, and then
 * collects and reports errors. ReadResponse reads replies, folds multi-line replies together and
 * turns 4xx/5xx codes into exceptions unless the code is listed as ignorable. Listing lines are
 * parsed by ParseListLine into ResourceInfo entries, and events raised on other threads are queued
 * and then replayed on the owning thread inside WaitFor.
 */
namespace Asn1Codec
{
	using System;
	using System.Globalization;
	using System.IO;
	using System.Threading;

	using Support;

	internal class FtpClient : TransferSession
	{

		// start block of regex constant string

		private const string Whitespace = "\\s+";
		/// <summary>
		/// Each (...) in these fragments is a capture group, and the group numbers used in
		/// ParseListLine count them from left to right in the composed patterns.
		/// </summary>
		private const string AnyGroup = "(.*)";
		/// <summary>
		/// Captures only the entry type character (d, l or -). The nine permission characters after
		/// it are matched but not captured, so a captured 'd' is what marks a directory.
		/// </summary>
		private const string PermissionsGroup = "([dl\\-])(?:(?:[r\\-][w\\-][xst\\-]){3})";
		/// <summary>
		/// Two characters where the first may be a space, so a padded single-digit day such as ' 7'
		/// matches as well as '17'.
		/// </summary>
		private const string DayPattern = "[ \\d]\\d";
		private const string MonthPattern = "[A-Z\\u00C0-\\u00ff][a-z\\u00C0-\\u00ff][a-z\\u00C0-\\u00ff]";
		private const string ShortNumberPattern = "\\d?\\d";
		private const string DayMonthPattern = DayPattern + Whitespace + MonthPattern;
		private const string MonthDayPattern = MonthPattern + Whitespace + DayPattern;
		private const string OrdinalDatePattern = ShortNumberPattern + "\\w" + Whitespace + DayPattern + "\\w";
		private const string DatePattern = "(?:(?:" + DayMonthPattern + ")|"
			+ "(?:" + MonthDayPattern + ")|"
			+ "(?:" + OrdinalDatePattern + "))";
		/// <summary>
		/// Four digits with an optional trailing word character. In a listing this alternative
		/// stands where a time of day would otherwise appear.
		/// </summary>
		private const string YearPattern = "(?:\\d\\d\\d\\d\\w?)";
		/// <summary>
		/// An hour of one or two digits, a colon, two minute digits, and an optional space plus AM
		/// or PM.
		/// </summary>
		private const string TimePattern = "(?:\\d{1,2}:\\d\\d(?:" + Whitespace + "(?:AM|PM))?)";
		/// <summary>
		/// Captures the whole timestamp: a date followed by either a year or a time. It is handed
		/// on unparsed as the entry's time text.
		/// </summary>
		private const string DateTimeGroup = "(" + DatePattern + Whitespace + "(?:" + YearPattern + "|" + TimePattern + "))";
		private const string OptionalDigits = "\\d*";
		/// <summary>
		/// One to three tokens separated by whitespace, so lines with owner and group, with only
		/// one of them, or with an extra field all match.
		/// </summary>
		private const string OwnerGroupPattern = "(?:\\S+\\s+){0,2}\\S+";
		private const string NumberGroup = "(\\d+)";
		/// <summary>
		/// The composed Unix-style listing line has four groups: 1 the type character, 2 the size,
		/// 3 the timestamp and 4 the name (the rest of the line). For '-rw-r--r-- 1 owner staff
		/// 1024 Mar 15 09:30 notes.txt' they give '-', '1024', 'Mar 15 09:30' and 'notes.txt'.
		/// </summary>
		private const string UnixListPattern = PermissionsGroup + Whitespace + OptionalDigits + Whitespace + OwnerGroupPattern + Whitespace + NumberGroup +
			Whitespace + DateTimeGroup + Whitespace + AnyGroup;
		/// <summary>
		/// Group 1 of the DOS-style line: two-digit fields separated by dashes, with a two- or
		/// four-digit last part, then HH:MM with an optional AM/PM suffix.
		/// </summary>
		private const string DosDateTimeGroup = "(\\d\\d-\\d\\d-\\d\\d(?:\\d\\d)?" + Whitespace + "\\d\\d:\\d\\d(?:AM|PM)?)";
		/// <summary>
		/// Group 2 is either the literal &lt;DIR&gt; marker or a run of digits giving the size.
		/// </summary>
		private const string DirOrSizeGroup = "(<DIR>|\\d+)";
		/// <summary>
		/// Three groups: the timestamp, &lt;DIR&gt; or the size, and the name taken as the rest of
		/// the line.
		/// </summary>
		private const string DosListPattern = DosDateTimeGroup + Whitespace + DirOrSizeGroup + Whitespace + AnyGroup;
		/// <summary>
		/// The last built-in format: a nine-character flag field followed by -TCP or -FTP and
		/// several fields. Group 1 is the size, group 2 a month/day plus HH:MM timestamp, and group
		/// 3 the name.
		/// </summary>
		private const string AttributeListPattern = "[I-][AC-][R-][T-][E-][M-][U-][N-][P-]-(?:TCP|FTP)" + Whitespace +
			"[A]" + Whitespace + "[^\\s]+" + Whitespace + "\\d+" + Whitespace + NumberGroup + Whitespace + "([A-Z][a-z][a-z]\\s?\\d\\d" +
			Whitespace + "\\d\\d:\\d\\d)" + Whitespace + AnyGroup;

		// end block of regex constant string

		private const int PatternOptions = 5;

		/// <summary>
		/// Error codes carried by MailException for failures raised in this class: protocol
		/// replies, warnings, a busy session, missing local or remote files, and an existing local
		/// file when Overwrite is off.
		/// </summary>
		public const int ProtocolErrorCode = 141;
		public const int WarningCode = 142;
		public const int BusyErrorCode = 143;
		public const int InvalidStateErrorCode = 144;
		public const int LocalFileMissingErrorCode = 145;
		public const int RemoteFileMissingErrorCode = 146;
		public const int TransferErrorCode = 147;
		public const int FileExistsErrorCode = 148;

		/// <summary>
		/// Values of currentAction, which PerformAction switches on. ActionIdle means no action is
		/// running.
		/// </summary>
		private const int ActionIdle = 0;

		/// <summary>
		/// Also used to request an abort of a running action; on an idle session PerformAction
		/// returns at once for it.
		/// </summary>
		private const int ActionAbort = 1;

		private const int ActionConnect = 2;

		/// <summary>
		/// Sends QUIT and disconnects. Together with ActionConnect, it is one of the two actions
		/// that never trigger an automatic connect.
		/// </summary>
		private const int ActionLogoff = 3;

		private const int ActionDownload = 4;
		private const int ActionUpload = 5;
		private const int ActionDelete = 6;
		private const int ActionRename = 7;
		private const int ActionListNames = 8;
		private const int ActionList = 9;
		private const int ActionMakeDir = 10;
		private const int ActionRemoveDir = 11;

		private const int ActionAppend = 12;
		private const int ActionStoreUnique = 13;
		private const int ActionTypeAscii = 14;
		private const int ActionTypeBinary = 15;
		private const int ActionChangeDir = 16;
		private const int ActionCommand = 17;

		private const int ActionSize = 18;
		private const int ActionModificationTime = 19;

		private const int ActionModeZ = 20;
		private const int ActionModeStream = 21;

		private const int ActionModeZLevel = 22;

		/// <summary>
		/// Accepted only while disconnected; it restores every setting through Initialize.
		/// </summary>
		private const int ActionReset = 24;

		/// <summary>
		/// Transfer states of the data channel. PerformAction and OpenDataChannel set them, and the
		/// wait loops run until the channel is back at TransferIdle. The last three also tell
		/// ParseListLine which listing format a line uses.
		/// </summary>
		private const int TransferIdle = 0;
		private const int TransferDownload = 1;
		private const int TransferUpload = 2;
		private const int TransferDownloadToStream = 3;
		private const int TransferNameList = 4;
		private const int TransferList = 5;
		private const int TransferMachineList = 6;

		/// <summary>
		/// Standard FTP reply codes. ReadResponse itself looks only at the first digit of a reply.
		/// </summary>
		public const int ReplyRestartMarker	     = 110;
		public const int ReplyServiceDelayed	     = 120;
		public const int ReplyDataOpenTransferStarting	     = 125;
		public const int ReplyFileStatusOk	     = 150;
		public const int ReplyCommandOk	     = 200;
		public const int ReplyNotImplementedSuperfluous	     = 202;
		public const int ReplySystemStatus	     = 211;
		public const int ReplyDirectoryStatus	     = 212;
		public const int ReplyFileStatus	     = 213;
		public const int ReplyHelp	     = 214;
		public const int ReplySystemType	     = 215;
		public const int ReplyServiceReady	     = 220;
		public const int ReplyClosingControl	     = 221;
		public const int ReplyDataOpen	     = 225;
		public const int ReplyClosingData	     = 226;
		public const int ReplyPassiveMode	     = 227;
		public const int ReplyLongPassiveMode	     = 228;
		public const int ReplyExtendedPassiveMode	     = 229;
		public const int ReplyLoggedIn	     = 230;
		public const int ReplyLoggedOut	     = 231;
		public const int ReplyLogoutAcknowledged	     = 232;
		public const int ReplySecurityAccepted	     = 234;
		public const int ReplyFileActionOk	     = 250;
		public const int ReplyPathCreated	     = 257;
		public const int ReplyNeedPassword	     = 331;
		public const int ReplyNeedAccount	     = 332;
		public const int ReplyPendingInformation	     = 350;
		public const int ReplyServiceNotAvailable	     = 421;
		public const int ReplyCannotOpenData	     = 425;
		public const int ReplyTransferAborted	     = 426;
		public const int ReplyInvalidCredentials	     = 430;
		public const int ReplyHostUnavailable	     = 434;
		public const int ReplyFileUnavailable	     = 450;
		public const int ReplyLocalError	     = 451;
		public const int ReplyInsufficientStorage	     = 452;
		public const int ReplySyntaxErrorInArguments	     = 501;
		public const int ReplyCommandNotImplemented	     = 502;
		public const int ReplyBadSequence	     = 503;
		public const int ReplyParameterNotImplemented	     = 504;
		public const int ReplyNotLoggedIn	     = 530;
		public const int ReplyNeedAccountForStoring	     = 532;
		public const int ReplyPolicyDenied	     = 534;
		public const int ReplyFileNotFound	     = 550;
		public const int ReplyPageTypeUnknown	     = 551;
		public const int ReplyStorageExceeded	     = 552;
		public const int ReplyFileNameNotAllowed	     = 553;
		public const int ReplyIntegrityProtected	     = 631;
		public const int ReplyConfidentialityIntegrityProtected	     = 632;
		public const int ReplyConfidentialityProtected	     = 633;

		public const int SocketConnectionReset        = 10054;
		public const int SocketTimedOut        = 10060;
		public const int SocketConnectionRefused        = 10061;
		public const int SocketDirectoryNotEmpty        = 10066;
		public const int SocketTooManyUsers        = 10068;

		/// <summary>
		/// FTPProxyType values. Login sends a second USER/PASS pair only when the type is 1 and a
		/// proxy user is set.
		/// </summary>
		public const int ProxyTypeNone	     = 0;
		public const int ProxyTypeUser	     = 1;
		public const int ProxyTypeSite	     = 2;

		/// <summary>
		/// Only Ascii and Binary produce a TYPE command, both in SetTransferType and after
		/// connecting. Other values are stored but never sent.
		/// </summary>
		public const int TransferTypeDefault	     = 0;
		public const int TransferTypeAscii	     = 1;
		public const int TransferTypeBinary	     = 2;
		public const int TransferTypeEbcdic	     = 3;
		public const int TransferTypeLocal	     = 4;
		public const int TransferTypeImage	     = 5;
		public const int TransferTypeCustom	     = 6;

		public const int DirectionClient	     = 0;
		public const int DirectionServer	     = 1;

		/// <summary>
		/// SSL modes as returned by GetSslMode. Automatic becomes Explicit on port 21; on any other
		/// port it starts SSL at once, as Implicit does.
		/// </summary>
		private const int SslModeAutomatic = 0;

		private const int SslModeImplicit = 1;

		private const int SslModeExplicit = 2;

		private const int SslModeNone = 3;

		internal const int DefaultPort = 21;
		internal const int DefaultImplicitSslPort = 990;

		/// <summary>
		/// When true, connecting ends with CCC and StopSsl, so later commands travel in clear. The
		/// UseClearChannel option sets this field.
		/// </summary>
		private bool gracefulShutdownSsl = false;
		/// <summary>
		/// Keeps the data channel without SSL, and makes connect send PROT C instead of PROT P.
		/// </summary>
		private bool useClearDataChannel = false;
		/// <summary>
		/// Sends AUTH SSL instead of AUTH TLS and skips the HOST, login and PROT steps inside the
		/// explicit handshake, leaving the login to PerformAction.
		/// </summary>
		private bool useOldAuthSsl = false;
		/// <summary>
		/// Makes logoff call StopSsl before the control connection is closed, provided SSL is
		/// active.
		/// </summary>
		private bool stopSslBeforeDisconnecting = false;
		private bool disconnectDataOnSslComplete = false;

		/// <summary>
		/// With implicit SSL, or automatic SSL on a port other than 21, connect sends PBSZ 0 and
		/// PROT P when this is true and the clear data channel is off.
		/// </summary>
		private bool useProtWhenImplicit = true;

		private bool reuseDataSslSession = true;

		private bool reuseControlSslSession = true;

		/// <summary>
		/// The second connection, used for transfers and listings. Initialize replaces it and
		/// HandleInterruptRequest disposes it.
		/// </summary>
		private LocalFileTransfer dataChannel;

		/// <summary>
		/// The raw command line sent by ActionCommand; it is set through SetRemoteFileName.
		/// </summary>
		private string command = "";

		/// <summary>
		/// StartByte kept as text. PerformAction parses it into the local offset and sends it
		/// unchanged in REST whenever it is not '0'.
		/// </summary>
		private string startByteText = "0";

		/// <summary>
		/// The action now running. While it is not idle, PerformAction rejects every request except
		/// abort and interrupt, and an abort waits for it to return to ActionIdle.
		/// </summary>
		private int currentAction = 0;

		internal int transferType = 0;

		/// <summary>
		/// True selects PASV/EPSV and false selects PORT/EPRT. It is set through SetKeepAlive.
		/// </summary>
		private bool passive = false;

		/// <summary>
		/// Prefixes compared case-insensitively; listing lines that start with one of them are
		/// dropped before parsing.
		/// </summary>
		private string[] ignoreEntries = new string[0];

		/// <summary>
		/// When true, Login keeps reading until a line starts with a digit, skipping banner text
		/// that has no reply code.
		/// </summary>
		private bool multilineBanner = false;

		private string user = "";

		private string proxyUser = "";

		private string proxyPassword = "";

		private string password = "";

		private string account = "";

		private string remoteDirectory = "";

		private int proxyType = 0;

		private string remoteFile = "";

		private string renameTarget = "";

		/// <summary>
		/// Three-digit reply codes that ReadResponse does not turn into exceptions. The list is
		/// cleared at the end of every action, so it applies to one action only.
		/// </summary>
		private string[] ignorableErrors = new string[0];

		/// <summary>
		/// False between sending a command and reading its final reply. PerformAction reads any
		/// reply still outstanding before it finishes.
		/// </summary>
		private bool responseComplete = false;

		/// <summary>
		/// On download, opens the local file for appending. The local file must then already exist,
		/// and the Overwrite check is skipped.
		/// </summary>
		private bool appendToLocalFile = false;

		/// <summary>
		/// When false, a download refuses to replace an existing local file. It is set through
		/// SetRealTimeUpload.
		/// </summary>
		private bool overwrite = true;

		/// <summary>
		/// Sends the PASV address through SelectDataAddress, which swaps private-range addresses
		/// for the control host.
		/// </summary>
		private bool autoSelectDataIp = true;

		/// <summary>
		/// When set, this is sent unchanged as the PORT/EPRT argument instead of an address built
		/// from the listening socket.
		/// </summary>
		private string activeModePortAddress = "";

		/// <summary>
		/// -1 stores every listing entry, a positive value caps how many are stored, and 0 stores
		/// none. Events fire in every case.
		/// </summary>
		private int maxDirEntries = -1;

		/// <summary>
		/// Set by Login. It lets the connect action skip a second login when the explicit TLS
		/// handshake has already logged in.
		/// </summary>
		private bool loggedIn = false;

		/// <summary>
		/// Passed to ReadResponse as acceptPreliminary for raw commands, so a 1xx reply can end the
		/// command.
		/// </summary>
		private bool singleLineCommandResponse = false;

		/// <summary>
		/// The DateTime format used by ParseModificationTime. An empty value returns the MDTM
		/// timestamp as received.
		/// </summary>
		private string fileTimeFormat = "M/d/yyyy hh:mm:ss tt";

		/// <summary>
		/// The address announced in PORT/EPRT instead of the data channel's local host.
		/// </summary>
		private string activeModeIp = "";

		private bool useEpsv = false;

		private bool useEprt = false;

		/// <summary>
		/// The source text of the custom listing pattern. SetDirEntryPattern derives customPattern
		/// and the custom*Group fields from it.
		/// </summary>
		private string dirEntryPattern = "";

		/// <summary>
		/// When true, OpenDataChannel waits until the passive data connection is established before
		/// the transfer command is sent.
		/// </summary>
		private bool blockConnectOnPasv = false;

		/// <summary>
		/// When AutoSelectDataIP is off, connects passive data to the control host instead of the
		/// address in the PASV reply.
		/// </summary>
		private bool useRemoteHostForPassive = false;

		/// <summary>
		/// An optional FileEntryParser, tried after the custom pattern and before the built-in
		/// Unix, DOS and attribute patterns.
		/// </summary>
		private FileEntryParser dirEntryFormat = null;

		// start block of compiled regexes

		private PatternMatcher customPattern = null;

		/// <summary>
		/// Group numbers inside customPattern. A value of -1 leaves that field at its default.
		/// </summary>
		private int customSizeGroup = -1;
		private int customTimeGroup = -1;
		private int customNameGroup = -1;
		private int customDirGroup = -1;
		/// <summary>
		/// The value of the dir group that marks an entry as a directory.
		/// </summary>
		private string customDirValue = "";

		/// <summary>
		/// Built-in listing patterns, which ParseListLine tries in this order after any custom
		/// pattern. ResetFields rebuilds them.
		/// </summary>
		private PatternMatcher unixPattern = new PatternMatcher(UnixListPattern, PatternOptions);

		private PatternMatcher dosPattern = new PatternMatcher(DosListPattern, PatternOptions);

		private PatternMatcher attributePattern = new PatternMatcher(AttributeListPattern, PatternOptions);

		// end block of compiled regexes

		private bool preserveFileTime = false;

		/// <summary>
		/// After connecting, this sends MODE Z and OPTS MODE Z LEVEL, and the flag is passed to the
		/// data channel together with compressionLevel.
		/// </summary>
		private bool useModeZ = false;

		/// <summary>
		/// When true, listing and transfer events that arrive on a thread other than CurrentThread
		/// are queued and replayed on CurrentThread.
		/// </summary>
		private bool synchronizeEvents = true;

		/// <summary>
		/// The event sink. It stays null when the target does not implement
		/// IDirectoryListingEvents, and events are then dropped.
		/// </summary>
		private IDirectoryListingEvents events;

		/// <summary>
		/// Listing results filled by RaiseDirList. The list is cleared at the start of each listing
		/// and after each CWD or CDUP.
		/// </summary>
		private ObjectList dirEntries = new ObjectList();

		/// <summary>
		/// A queue of events from other threads, drained by WaitFor on the owning thread.
		/// </summary>
		private DeferredCommand deferred;

		/// <summary>
		/// Controls whether SIZE is sent before a download and whether transfer events carry a
		/// percentage.
		/// </summary>
		private bool calculatePercentDone = true;

		/// <summary>
		/// Lists with MLSD over the data channel, and takes precedence over useMlst.
		/// </summary>
		private bool useMlsd = false;

		/// <summary>
		/// Uses MLST over the control channel when MLSD is off; only the single fact line of the
		/// reply becomes an entry.
		/// </summary>
		private bool useMlst = false;

		private int compressionLevel = 7;

		/// <summary>
		/// Skips listing lines that start with 'total'.
		/// </summary>
		private bool checkTotalEntry = true;

		/// <summary>
		/// Body lines of the last multi-line reply, joined with LineEnding. MLST results are read
		/// from here.
		/// </summary>
		private string multilineText = "";

		/// <summary>
		/// Sent with HOST after connecting when it is not empty.
		/// </summary>
		private string virtualHostName = "";

		private int dataLocalPort = 0;

		/// <summary>
		/// Sends listing commands without a path and then filters the entries locally, using
		/// remoteFile as a wildcard.
		/// </summary>
		private bool applyFileMaskLocally = false;

		/// <summary>
		/// Read here only through the RawDirListData option, which returns it as Latin-1 text.
		/// </summary>
		public byte[] RawDirListData = EmptyBytes.Empty;

		/// <summary>
		/// Binds the event sink first, then applies every default through Initialize.
		/// </summary>
		public FtpClient(object target, object owner) : base(target, owner) {
			SetEventTargets(target);
			Initialize();
		}

		/// <summary>
		/// The target becomes the listing event sink only if it implements IDirectoryListingEvents;
		/// otherwise the previous sink stays.
		/// </summary>
		public override void SetEventTargets(object target) {
			if (target is IDirectoryListingEvents) {
				events = (IDirectoryListingEvents)target;
			}
			base.SetEventTargets(target);
		}

		private void Initialize() {
			deferred = new DeferredCommand(this, SyncRoot);
			if (dataChannel != null) {
				dataChannel.HandleInterruptRequest(true);
				dataChannel = null;
			}
			dataChannel = new LocalFileTransfer(this, SyncRoot);
			SetRemotePort(DefaultPort);
			SetCustomData(EmptyBytes.LineTerminator);
			SetSingleLineMode(true);
			currentAction = ActionIdle;
			transferType = TransferTypeDefault;
			passive = false;
			overwrite = true;
			useOldAuthSsl = false;
			useProtWhenImplicit = true;
			useEpsv = useEprt = false;
			blockConnectOnPasv = false;
			autoSelectDataIp = true;
			useRemoteHostForPassive = false;
			loggedIn = false;
			singleLineCommandResponse = false;
			ResetFields();
			SetRemoteHost("");
		}

		/// <summary>
		/// Disposes the data channel before the base class interrupts the control connection.
		/// </summary>
		public override void HandleInterruptRequest(bool disposing) {
			if (dataChannel != null) {
				dataChannel.Dispose();
			}
			base.HandleInterruptRequest(disposing);
		}

		/// <summary>
		/// Percent-decodes one URL component. Null or empty input gives an empty string.
		/// </summary>
		private string DecodeUrlComponent(string text) {
			if (CodecUtilities.IsNullOrEmpty(text)) {
				return "";
			} else {
				TextBuilder2 builder = new TextBuilder2();
				builder.Append(text);
				builder.UrlDecode();
				return builder.GetText();
			}
		}

		private bool ParseUrl(string url) {
			bool useSsl = false;
			bool useIPv6 = false;
			string userName = "";
			string userPassword = "";
			string host = "";
			int port = DefaultPort;
			string directory = "";
			string fileName = "";
			string typeCode = "";
			int index = 0;
			int bracketIndex = 0;
			// try to parse url string
			try
			{

				url = url.Trim();
				if (url.StartsWith("ftp://", StringComparison.Ordinal))
				{
					// The prefix check is case-sensitive, and the default port depends on the
					// scheme.
					url = CodecUtilities.SubstringFrom(url, "ftp://".Length);
					port = DefaultPort;
				}
				else if (url.StartsWith("ftps://", StringComparison.Ordinal))
				{
					url = CodecUtilities.SubstringFrom(url, "ftps://".Length);
					useSsl = true;
					port = DefaultImplicitSslPort;
				}
				else
				{
					return false;
				}

				// parse user name and password
				if (url.Contains("@"))
				{
					// The credentials take the form 'user' or 'user:password'; more than one colon
					// makes the URL invalid.
					index = url.IndexOf("@", StringComparison.Ordinal);
					string credentials = CodecUtilities.SubstringRange(url, 0, index);
					url = CodecUtilities.SubstringFrom(url, index + 1).Trim();
					string[] parts = CodecUtilities.SplitByChars(credentials, ":");
					if (parts.Length != 2 && parts.Length != 1)
					{
						return false;
					}
					userName = parts[0];
					userPassword = parts.Length > 1 ? parts[1] : "";
				}
				// parse remote host and port
				if (url.Contains("/"))
				{
					// Host and port are read only when a '/' follows them; the host part is
					// everything before the first slash.
					index = url.IndexOf("/", StringComparison.Ordinal);
					string hostPart = CodecUtilities.SubstringRange(url, 0, index);
					url = CodecUtilities.SubstringFrom(url, index);
					index = hostPart.LastIndexOf(":", StringComparison.Ordinal);
					bracketIndex = hostPart.LastIndexOf("]", StringComparison.Ordinal);
					// The port separator must come after any ']', so colons inside a bracketed
					// IPv6 literal are not taken as the port. For example, '[::1]:2121' gives port
					// 2121, while '[::1]' keeps the default.
					if (index > 0 && index > bracketIndex)
					{
						string portText = CodecUtilities.SubstringFrom(hostPart, index + 1);
						hostPart = CodecUtilities.SubstringRange(hostPart, 0, index);
						port = int.Parse(portText);
					}
					hostPart = hostPart.Trim();
					// ipv6
					if (hostPart.StartsWith("[", StringComparison.Ordinal) && hostPart.EndsWith("]", StringComparison.Ordinal))
					{
						host = CodecUtilities.SubstringRange(hostPart, 1, hostPart.Length - 1);
						useIPv6 = true;
					}
					else
					{
						host = hostPart;
					}
				}
				// parse transfer type
				if (url.Contains(";"))
				{
					// Only a 'type=' suffix is accepted; anything else after the last ';' rejects
					// the URL. Text from '+' onward is dropped and the code is lowercased, so
					// ';type=I' also selects binary.
					index = url.LastIndexOf(";", StringComparison.Ordinal);
					typeCode = CodecUtilities.SubstringFrom(url, index + 1).Trim();
					url = CodecUtilities.SubstringRange(url, 0, index).Trim();
					if (typeCode.StartsWith("type", StringComparison.Ordinal))
					{
						typeCode = CodecUtilities.SubstringFrom(typeCode, 4).Trim();
					}
					else
					{
						return false;
					}
					if (typeCode.StartsWith("=", StringComparison.Ordinal))
					{
						typeCode = CodecUtilities.SubstringFrom(typeCode, 1).Trim();
					}
					else
					{
						return false;
					}
					index = typeCode.IndexOf("+", StringComparison.Ordinal);
					if (index >= 0)
					{
						typeCode = CodecUtilities.SubstringRange(typeCode, 0, index);
					}
					typeCode = typeCode.ToLower(CultureInfo.InvariantCulture);
				}
				// parse remote dir and file
				index = url.LastIndexOf("/", StringComparison.Ordinal);
				// A path such as '/file' gives directory '/' rather than an empty directory.
				if (index == 0)
				{
					directory = "/";
					fileName = CodecUtilities.SubstringFrom(url, 1);
				}
				else
				{
					directory = CodecUtilities.SubstringRange(url, 0, index);
					fileName = CodecUtilities.SubstringFrom(url, index + 1);
				}
			}
			catch (Exception)
			{
				return false;
			}

			// Values are URL-decoded only here, after splitting, so encoded separators such as %40
			// or %2F stay inside their own component.
			SetUseIPv6(useIPv6);
			SetSslEnabled(useSsl);
			SetUserName4(DecodeUrlComponent(userName));
			SetPassword(DecodeUrlComponent(userPassword));
			// Calls the base setter directly, because the override would parse the URL again.
			base.SetRemoteHost(DecodeUrlComponent(host));
			SetRemotePort(port);
			SetRemoteDirectory(DecodeUrlComponent(directory));
			SetRemoteFile(DecodeUrlComponent(fileName));
			// Only type i changes the transfer type; a or d suffixes leave it as it was.
			if (typeCode.Equals("i"))
			{
				SetTransferType(TransferTypeBinary);
			}
			return true;
		}

		public override void SetRemoteHost(string host) {
			base.SetRemoteHost(host);
			ParseUrl(host);
		}

		/// <summary>
		/// Setting true also pushes GracefullyShutDownSSL=true into the base configuration; setting
		/// false does not undo that.
		/// </summary>
		public void SetGracefulShutdownSsl(bool value) {
			gracefulShutdownSsl = value;
			if (value)
			{
				Config("GracefullyShutDownSSL=true");
			}
		}

		public bool GetGracefulShutdownSsl() {
			return gracefulShutdownSsl;
		}

		public void SetUseClearDataChannel(bool value) {
			useClearDataChannel = value;
		}

		public bool GetUseClearDataChannel() {
			return useClearDataChannel;
		}

		public void SetUseOldAuthSsl(bool value) {
			useOldAuthSsl = value;
		}

		public bool GetUseOldAuthSsl() {
			return useOldAuthSsl;
		}

		public bool GetDisconnectDataOnSslComplete() {
			return disconnectDataOnSslComplete;
		}

		public void SetDisconnectDataOnSslComplete(bool value) {
			disconnectDataOnSslComplete = value;
		}

		public bool GetReuseDataSslSession() {
			return reuseDataSslSession;
		}

		public void SetReuseDataSslSession(bool value) {
			reuseDataSslSession = value;
		}

		public bool GetReuseControlSslSession() {
			return reuseControlSslSession;
		}

		public void SetReuseControlSslSession(bool value) {
			reuseControlSslSession = value;
		}

		/// <summary>
		/// Runs ActionReset, which throws while connected and otherwise restores all settings.
		/// </summary>
		public override void Reset() {
			PerformAction(ActionReset);
		}

		/// <summary>
		/// Requests the abort action. With no action running, PerformAction returns immediately;
		/// during an action it sends ABOR and waits for the action to end.
		/// </summary>
		public void SendNoop() {
			PerformAction(ActionAbort);
		}

		/// <summary>
		/// Runs the append action: APPE sends the local file or upload stream to remoteFile.
		/// </summary>
		public void SendPwd() {
			PerformAction(ActionAppend);
		}

		/// <summary>
		/// Sets remoteFile, then runs the delete action, which sends DELE with it.
		/// </summary>
		public void SendCwd(string file) {
			SetRemoteFile(file);
			PerformAction(ActionDelete);
		}

		/// <summary>
		/// Runs the download action: RETR of remoteFile.
		/// </summary>
		public void SendList() {
			PerformAction(ActionDownload);
		}

		/// <summary>
		/// Goes through RaiseInterrupt, which performs ActionIdle. A running action is interrupted
		/// and the data channel is closed.
		/// </summary>
		public override void Interrupt() {
			RaiseInterrupt();
		}

		/// <summary>
		/// Runs ActionListNames, which sends NLST, MLSD or MLST depending on the MLSD and MLST
		/// settings.
		/// </summary>
		public void SendRetrieveList() {
			PerformAction(ActionListNames);
		}

		/// <summary>
		/// Runs ActionList, which sends LIST, MLSD or MLST depending on the MLSD and MLST settings.
		/// </summary>
		public void SendNlst() {
			PerformAction(ActionList);
		}

		/// <summary>
		/// Runs the logoff action: QUIT, then disconnect.
		/// </summary>
		public void SendDelete() {
			PerformAction(ActionLogoff);
		}

		public void SendConnect() {
			PerformAction(ActionConnect);
		}

		/// <summary>
		/// Sets remoteFile and runs ActionMakeDir, which sends MKD.
		/// </summary>
		public void SendRename(string directory) {
			SetRemoteFile(directory);
			PerformAction(ActionMakeDir);
		}

		/// <summary>
		/// Sets remoteFile and runs ActionRemoveDir, which sends RMD.
		/// </summary>
		public void SendMkdir(string directory) {
			SetRemoteFile(directory);
			PerformAction(ActionRemoveDir);
		}

		/// <summary>
		/// Sends RNFR with the current remoteFile, then RNTO with newName.
		/// </summary>
		public void SendRenameTo(string newName) {
			renameTarget = newName;
			PerformAction(ActionRename);
		}

		/// <summary>
		/// Runs ActionStoreUnique, which sends STOU; remoteFile may be empty for this action.
		/// </summary>
		public void SendRemoveDir() {
			PerformAction(ActionStoreUnique);
		}

		/// <summary>
		/// Runs the upload action: STOR to remoteFile.
		/// </summary>
		public void SendUpload() {
			PerformAction(ActionUpload);
		}

		/// <summary>
		/// PerformAction prefers UploadStream over FilePath; a non-null stream also clears
		/// FilePath.
		/// </summary>
		public void UploadFromStream(StreamAdapter stream) {
			SetUploadStream(stream);
			if (stream != null)
			{
				FilePath = "";
			}
		}

		public void UploadBytes(byte[] data) {
			UploadFromStream(new ByteArrayStream(data));
		}

		/// <summary>
		/// Downloads go to LocalStream only when FilePath is empty, so a non-null stream clears it.
		/// </summary>
		public void DownloadToStream(StreamAdapter stream) {
			SetLocalStream(stream);
			if (stream != null)
			{
				FilePath = "";
			}
		}

		/// <summary>
		/// Handles a named configuration option. A query returns the current value as text; a set
		/// stores the value and returns an empty string. Names not handled here go to the base
		/// class.
		/// </summary>
		protected internal override string ApplyOption(PropertyRequest request) {
			// Two names for the same setting.
			if (request.Matches("BlockConnectOnPASV") || request.Matches("ConnectDIFirst"))
			{
				if (request.IsQuery())
				{
					return GetBlockConnectOnPasv().ToString() ?? "";
				}
				else
				{
					SetBlockConnectOnPasv(request.GetBool());
				}
			}
			else if (request.Matches("MultilineBanner"))
			{
				if (request.IsQuery())
				{
					return multilineBanner.ToString() ?? "";
				}
				else
				{
					multilineBanner = request.GetBool();
				}
			}
			else if (request.Matches("FTPProxyType"))
			{
				if (request.IsQuery())
				{
					return string.Concat((object)proxyType) ?? "";
				}
				else
				{
					proxyType = request.GetInt();
				}
			}
			else if (request.Matches("FTPProxyUser"))
			{
				if (request.IsQuery())
				{
					return proxyUser;
				}
				else
				{
					proxyUser = request.GetValue();
				}
			}
			else if (request.Matches("FTPProxyPassword"))
			{
				if (request.IsQuery())
				{
					return proxyPassword;
				}
				else
				{
					proxyPassword = request.GetValue();
				}
			}
			else if (request.Matches("PortRange"))
			{
				if (request.IsQuery())
				{
					// PortRange and PortRangeLastPort are held by the data channel itself.
					return dataChannel.GetPortRange() ?? "";
				}
				else
				{
					dataChannel.SetPortRange(request.GetValue());
				}
			}
			else if (request.Matches("PortRangeLastPort"))
			{
				if (request.IsQuery())
				{
					return string.Concat((object)dataChannel.GetBoundPort()) ?? "";
				}
				else
				{
					dataChannel.SetBoundPort(request.GetInt());
				}
			}
			else if (request.Matches("UseRemoteHostAddressForPassive"))
			{
				if (request.IsQuery())
				{
					return useRemoteHostForPassive.ToString() ?? "";
				}
				else
				{
					useRemoteHostForPassive = request.GetBool();
				}
			}
			else if (request.Matches("ActiveModePORTAddress"))
			{
				if (request.IsQuery())
				{
					return activeModePortAddress ?? "";
				}
				else
				{
					activeModePortAddress = request.GetValue();
				}
			}
			else if (request.Matches("MaxDirEntries"))
			{
				if (request.IsQuery())
				{
					return string.Concat((object)maxDirEntries) ?? "";
				}
				else
				{
					maxDirEntries = request.GetInt();
				}
			}
			else if (request.Matches("UseClearChannel") || request.Matches("UseClearCommandChannel"))
			{
				// Both names read and write gracefulShutdownSsl, which ends SSL on the control
				// channel after login.
				if (request.IsQuery())
				{
					return GetGracefulShutdownSsl().ToString() ?? "";
				}
				else
				{
					SetGracefulShutdownSsl(request.GetBool());
				}
			}
			else if (request.Matches("UseClearDataChannel"))
			{
				if (request.IsQuery())
				{
					return GetUseClearDataChannel().ToString() ?? "";
				}
				else
				{
					SetUseClearDataChannel(request.GetBool());
				}
			}
			else if (request.Matches("IgnorableErrors"))
			{
				if (request.IsQuery())
				{
					return CodecUtilities.JoinStringArray(ignorableErrors, ",");
				}
				else
				{
					ignorableErrors = CodecUtilities.SplitByChars(request.GetValue(), ",");
				}
			}
			else if (request.Matches("IgnoreDISSLHandshakeErrors"))
			{
				// A query always returns False; a set request is accepted and ignored.
				if (request.IsQuery())
				{
					return false.ToString() ?? "";
				}
			}
			else if (request.Matches("StopSSLBeforeDisconnecting"))
			{
				if (request.IsQuery())
				{
					return stopSslBeforeDisconnecting.ToString() ?? "";
				}
				else
				{
					stopSslBeforeDisconnecting = request.GetBool();
				}
			}
			else if (request.Matches("UseOldAUTHSSL"))
			{
				if (request.IsQuery())
				{
					return GetUseOldAuthSsl().ToString() ?? "";
				}
				else
				{
					SetUseOldAuthSsl(request.GetBool());
				}
			}
			else if (request.Matches("DisconnectDIWhenSSLComplete"))
			{
				if (request.IsQuery())
				{
					return GetDisconnectDataOnSslComplete().ToString() ?? "";
				}
				else
				{
					SetDisconnectDataOnSslComplete(request.GetBool());
				}
			}
			else if (request.Matches("ReuseSSLSessionInDI"))
			{
				if (request.IsQuery())
				{
					return GetReuseDataSslSession().ToString() ?? "";
				}
				else
				{
					SetReuseDataSslSession(request.GetBool());
				}
			}
			else if (request.Matches("ReusePISSLSessionInDI"))
			{
				if (request.IsQuery())
				{
					return GetReuseControlSslSession().ToString() ?? "";
				}
				else
				{
					SetReuseControlSslSession(request.GetBool());
				}
			}
			else if (request.Matches("UseProtWhenImplicit"))
			{
				if (request.IsQuery())
				{
					return useProtWhenImplicit.ToString() ?? "";
				}
				else
				{
					useProtWhenImplicit = request.GetBool();
				}
			}
			else if (request.Matches("UseEPSV"))
			{
				if (request.IsQuery())
				{
					return useEpsv.ToString() ?? "";
				}
				else
				{
					useEpsv = request.GetBool();
				}
			}
			else if (request.Matches("UseEPRT"))
			{
				if (request.IsQuery())
				{
					return useEprt.ToString() ?? "";
				}
				else
				{
					useEprt = request.GetBool();
				}
			}
			else if (request.Matches("SingleLineCommandResponse"))
			{
				if (request.IsQuery())
				{
					return singleLineCommandResponse.ToString() ?? "";
				}
				else
				{
					singleLineCommandResponse = request.GetBool();
				}
			}
			else if (request.Matches("DirEntryFormat"))
			{
				if (request.IsQuery())
				{
					if (dirEntryFormat == null)
					{
						return "";
					}
					return dirEntryFormat.GetLine();
				}
				else
				{
					// Each set builds a new FileEntryParser from the format text.
					dirEntryFormat = new FileEntryParser(request.GetValue());
				}
			}
			else if (request.Matches("DirEntryPattern"))
			{
				if (request.IsQuery())
				{
					return GetDirEntryPattern();
				}
				else
				{
					SetDirEntryPattern(request.GetValue());
				}
			}
			else if (request.Matches("IgnoreEntries"))
			{
				if (request.IsQuery())
				{
					return CodecUtilities.JoinStringArray(ignoreEntries, ",");
				}
				else
				{
					ignoreEntries = CodecUtilities.SplitByAnyChar(request.GetValue(), ",", true, false);
				}
			}
			else if (request.Matches("CheckTotalEntry"))
			{
				if (request.IsQuery())
				{
					if (!checkTotalEntry)
					{
						return "False";
					}
					else
					{
						return "True";
					}
				}
				else
				{
					checkTotalEntry = request.GetBool();
				}
			}
			else if (request.Matches("SynchronizeDIEvents"))
			{
				if (request.IsQuery())
				{
					return synchronizeEvents.ToString() ?? "";
				}
				else
				{
					synchronizeEvents = request.GetBool();
				}
			}
			else if (request.Matches("CalculatePercentDone"))
			{
				if (request.IsQuery())
				{
					return GetCalculatePercentDone().ToString() ?? "";
				}
				else
				{
					SetCalculatePercentDone(request.GetBool());
				}
			}
			else if (request.Matches("PreserveFileTime"))
			{
				if (request.IsQuery())
				{
					return GetPreserveFileTime().ToString() ?? "";
				}
				else
				{
					SetPreserveFileTime(request.GetBool());
				}
			}
			else if (request.Matches("FileTimeFormat"))
			{
				if (request.IsQuery())
				{
					return fileTimeFormat;
				}
				else
				{
					fileTimeFormat = request.GetValue();
				}
			}
			else if (request.Matches("UseModeZ"))
			{
				if (request.IsQuery())
				{
					return GetModeZ().ToString() ?? "";
				}
				else
				{
					SetModeZ(request.GetBool());
				}
			}
			else if (request.Matches("ModeZCompressionLevel"))
			{
				if (request.IsQuery())
				{
					return string.Concat((object)GetCompressionLevel()) ?? "";
				}
				else
				{
					SetCompressionLevel(request.GetInt());
				}
			}
			else if (request.Matches("DILinger"))
			{
				if (request.IsQuery())
				{
					return dataChannel.GetLinger().ToString() ?? "";
				}
				else
				{
					dataChannel.SetLinger(request.GetBool());
				}
			}
			else if (request.Matches("DILingerTime"))
			{
				if (request.IsQuery())
				{
					return string.Concat((object)dataChannel.GetLingerTime()) ?? "";
				}
				else
				{
					dataChannel.SetLingerTime(request.GetInt());
				}
			}
			else if (request.Matches("DIMaxLineLength"))
			{
				if (request.IsQuery())
				{
					return string.Concat((object)dataChannel.GetMaxLineLength()) ?? "";
				}
				else
				{
					dataChannel.SetMaxLineLength(request.GetInt());
				}
			}
			else if (request.Matches("RealTimeUpload"))
			{
				if (request.IsQuery())
				{
					return dataChannel.IsStreaming().ToString() ?? "";
				}
				else
				{
					dataChannel.SetStreaming(request.GetBool());
				}
			}
			else if (request.Matches("RealTimeUploadAgeLimit"))
			{
				// The age limit is stored in the data channel as its concurrency value.
				if (request.IsQuery())
				{
					return string.Concat((object)dataChannel.GetConcurrency()) ?? "";
				}
				else
				{
					dataChannel.SetConcurrency(request.GetInt());
				}
			}
			else if (request.Matches("MaxTransferRate"))
			{
				if (request.IsQuery())
				{
					return string.Concat((object)dataChannel.GetMaxTransferRate()) ?? "";
				}
				else
				{
					dataChannel.SetMaxTransferRate(request.GetLongValue());
				}
			}
			else if (request.Matches("AppendToLocalFile"))
			{
				if (request.IsQuery())
				{
					if (!appendToLocalFile)
					{
						return "False";
					}
					else
					{
						return "True";
					}
				}
				else
				{
					appendToLocalFile = request.GetBool();
				}
			}
			else if (request.Matches("UseMLSD"))
			{
				if (request.IsQuery())
				{
					if (!useMlsd)
					{
						return "False";
					}
					else
					{
						return "True";
					}
				}
				else
				{
					useMlsd = request.GetBool();
				}
			}
			else if (request.Matches("UseMLST"))
			{
				if (request.IsQuery())
				{
					if (!useMlst)
					{
						return "False";
					}
					else
					{
						return "True";
					}
				}
				else
				{
					useMlst = request.GetBool();
				}
			}
			else if (request.Matches("ActiveModeIP"))
			{
				if (request.IsQuery())
				{
					return activeModeIp ?? "";
				}
				else
				{
					activeModeIp = request.GetValue();
				}
			}
			else if (request.Matches("DILocalPort"))
			{
				if (request.IsQuery())
				{
					return string.Concat((object)dataLocalPort) ?? "";
				}
				else
				{
					dataLocalPort = request.GetInt();
				}
			}
			else if (request.Matches("VirtualHostName"))
			{
				if (request.IsQuery())
				{
					return virtualHostName;
				}
				else
				{
					virtualHostName = request.GetValue();
				}
			}
			else if (request.Matches("AutoSelectDataIP"))
			{
				if (request.IsQuery())
				{
					if (!autoSelectDataIp)
					{
						return "False";
					}
					else
					{
						return "True";
					}
				}
				else
				{
					autoSelectDataIp = request.GetBool();
				}
			}
			else if (request.Matches("RawDirListData") && request.IsQuery())
			{
				// Query only. A set request falls through the remaining branches and ends in the
				// base class.
				return CodecUtilities.EncodeBytesToLatin1Text(RawDirListData);
			}
			else if (request.Matches("ApplyFileMaskLocally"))
			{
				if (request.IsQuery())
				{
					if (!applyFileMaskLocally)
					{
						return "False";
					}
					else
					{
						return "True";
					}
				}
				else
				{
					applyFileMaskLocally = request.GetBool();
				}
			}
			else 
			{
				return base.ApplyOption(request);
			}
			return "";
		}

		/// <summary>
		/// A non-empty path clears UploadStream, which PerformAction would otherwise prefer.
		/// </summary>
		public override void SetFilePath(string path) {
			base.SetFilePath(path);
			if (FilePath.Length != 0)
			{
				UploadStream = null;
			}
		}

		public bool GetCalculatePercentDone() {
			return calculatePercentDone;
		}

		public void SetCalculatePercentDone(bool value) {
			calculatePercentDone = value;
		}

		public bool GetPreserveFileTime() {
			return preserveFileTime;
		}

		public void SetPreserveFileTime(bool value) {
			preserveFileTime = value;
		}

		private bool GetBlockConnectOnPasv() {
			return blockConnectOnPasv;
		}

		private void SetBlockConnectOnPasv(bool value) {
			blockConnectOnPasv = value;
		}

		/// <summary>
		/// Also applied to the data channel under SyncRoot, so both connections use the same
		/// timeout.
		/// </summary>
		public override void SetTimeoutCount(int value) {
			lock (SyncRoot) {
				if (dataChannel != null) {
					dataChannel.SetTimeoutCount(value);
				}
				base.SetTimeoutCount(value);
			}
		}

		public override void SetInBufferSize(int value) {
			lock (SyncRoot) {
				base.SetInBufferSize(value);
				dataChannel.SetInBufferSize(value);
			}
		}

		public override void SetOutBufferSize(int value) {
			lock (SyncRoot) {
				base.SetOutBufferSize(value);
				dataChannel.SetOutBufferSize(value);
			}
		}

		/// <summary>
		/// Restores per-session settings and rebuilds the listing patterns and the entry list.
		/// Connection-level flags such as passive mode and the AUTH SSL choice are reset in
		/// Initialize instead.
		/// </summary>
		private void ResetFields() {
			user = password = account = FilePath = remoteDirectory = remoteFile = "";
			calculatePercentDone = true;
			preserveFileTime = false;
			gracefulShutdownSsl = false;
			useClearDataChannel = false;
			stopSslBeforeDisconnecting = false;
			disconnectDataOnSslComplete = false;
			reuseDataSslSession = true;
			reuseControlSslSession = true;
			command = "";
			startByteText = "0";
			ignoreEntries = new string[0];
			ignorableErrors = new string[0];
			multilineBanner = false;
			proxyUser = "";
			proxyPassword = "";
			proxyType = 0;
			renameTarget = "";
			responseComplete = false;
			appendToLocalFile = false;
			activeModePortAddress = "";
			maxDirEntries = -1;
			fileTimeFormat = "M/d/yyyy hh:mm:ss tt";
			activeModeIp = "";
			dirEntryFormat = null;
			customPattern = null;
			dirEntryPattern = "";
			customSizeGroup = -1;
			customTimeGroup = -1;
			customNameGroup = -1;
			customDirGroup = -1;
			customDirValue = "";
			unixPattern = new PatternMatcher(UnixListPattern, PatternOptions);
			dosPattern = new PatternMatcher(DosListPattern, PatternOptions);
			attributePattern = new PatternMatcher(AttributeListPattern, PatternOptions);
			synchronizeEvents = true;

			dirEntries = new ObjectList();
			useModeZ = false;
			compressionLevel = 7;
			useMlsd = false;
			useMlst = false;
			checkTotalEntry = true;
			multilineText = "";
			virtualHostName = "";
			dataLocalPort = 0;
			applyFileMaskLocally = false;
		}

		/// <summary>
		/// Stores into overwrite, which the download action checks before replacing an existing
		/// local file.
		/// </summary>
		public void SetRealTimeUpload(bool value) {
			overwrite = value;
		}

		public bool GetRealTimeUpload() {
			return overwrite;
		}

		public string GetDirEntryPattern() {
			return dirEntryPattern;
		}

		/// <summary>
		/// Parses 'name,size,time,dir[=value]|regex': the part before the first '|' holds group
		/// numbers and the rest is the pattern. For '4,2,3,1=d|^(\S)\s+(\d+)\s+(\S+)\s+(.*)$' the
		/// name is group 4, the size group 2 and the time group 3, and an entry is a directory when
		/// group 1 equals 'd'. A group of -1 skips that field, and a null or empty pattern turns
		/// the custom pattern off.
		/// </summary>
		public void SetDirEntryPattern(string pattern) {
			if (pattern == null || pattern.Length == 0) {
				customPattern = null;
			}
			else {
				// find general options
				int separator = pattern.IndexOf("|", StringComparison.Ordinal);
				string[] options = CodecUtilities.SplitByCharsTrimmed(CodecUtilities.SubstringRange(pattern, 0, separator), ",", true);
				customNameGroup = int.Parse(options[0]);
				customSizeGroup = int.Parse(options[1]);
				customTimeGroup = int.Parse(options[2]);
				string[] dirOption = CodecUtilities.SplitByCharsTrimmed(options[3], "=", true);
				customDirGroup = int.Parse(dirOption[0]);
				customDirValue = "";
				if (dirOption.Length > 1) {
					customDirValue = dirOption[1];
				}
				customPattern = new PatternMatcher(CodecUtilities.SubstringFrom(pattern, separator + 1), PatternOptions);
			}
			dirEntryPattern = pattern;
		}

		/// <summary>
		/// Lists path instead of remoteFile, and restores the previous remoteFile even when the
		/// listing fails.
		/// </summary>
		public bool ListDirectoryTo(string path) {
			string previous = GetRemoteFile();
			SetRemoteFile(path);
			try {
				return ListDirectory();
			}
			finally {
				SetRemoteFile(previous);
			}
		}

		/// <summary>
		/// Connects if needed, lists with no entry limit and returns whether any entry arrived.
		/// Errors are swallowed and give false. Afterwards the entry list is cleared and the limit
		/// restored, so callers get only the yes/no answer.
		/// </summary>
		public bool ListDirectory() {
			if (!IsConnected2()) 
			{
				SendConnect();
			}
			int previousMax = maxDirEntries;
			maxDirEntries = -1;
			try
			{
				WaitRemaining();
				SendRetrieveList();
				return dirEntries.GetCount() > 0;
			}
			catch (Exception)
			{
			}
			finally
			{
				ReportError(null);
				dirEntries.Clear();
				maxDirEntries = previousMax;
			}
			return false;
		}

		private void SendSimpleCommand(string name) {
			WriteCommand(name, null, false, true);
		}

		private void SendCommandWithArgument(string name, string argument) {
			WriteCommand(name, argument, false, true);
		}

		private void SendCommandLine(string name, string argument, bool singleLine) {
			WriteCommand(name, argument, singleLine, true);
		}

		/// <summary>
		/// Builds 'NAME arg', leaving out the space and argument when the argument is null or
		/// empty. It logs the line with direction 0, sends it with LineEnding and optionally reads
		/// the reply. With MaskSensitive set, a PASS line is logged with one '*' per password
		/// character, so 'PASS abc' shows as 'PASS ***'.
		/// </summary>
		private void WriteCommand(string name, string argument, bool acceptPreliminary, bool readReply) {
			string line = name;
			if (argument != null && argument.Length > 0)
			{
				line = line + " " + argument;
			}
			string logged = line;

			if (GetMaskSensitive())
			{
				if (name.Equals("PASS"))
				{
					logged = name + " ";
					for (int i = 0; i < argument.Length; i++)
					{
						logged += "*";
					}
				}
			}

			OnMessage(0, logged);

			// Marks a reply as outstanding. ReadResponse sets it back, and PerformAction reads the
			// reply itself if it is still false.
			responseComplete = false;

			SendString(line + LineEnding);

			if (readReply)
			{
				ReadReply(acceptPreliminary);
			}
		}

		protected internal override string DecodeResponse(byte[] data, int offset, int length) {
			return TextEncoder.Decode(data, offset, length);
		}

		private void ReadReply(bool acceptPreliminary) {
			ReadResponse(acceptPreliminary, true);
		}

		/// <summary>
		/// Reads lines until a final reply arrives. A line whose fourth character is '-' opens a
		/// multi-line reply: its code plus a space is remembered, and the lines that follow are
		/// gathered in multilineText until one starts with that code and a space, such as
		/// '211-Features' ... '211 End'. The closing line is judged by its first digit: 1xx ends
		/// the read only when acceptPreliminary is true, 2xx and 3xx end it, and 4xx, 5xx or any
		/// other digit end it with an error.
		/// </summary>
		private void ReadResponse(bool acceptPreliminary, bool throwOnError) {
			bool done = false;
			// code[0] is '\0' while no multi-line reply is open.
			char[] code = new char[5];
			MailException error = null;
 
			while (!done)
			{
				ReceiveResponse();
				OnMessage(1, ResponseText);
				// Empty lines are skipped and do not change the reply state.
				if (ResponseText.Length == 0)
				{
					continue;
				}
				if (code[0] == 0)
				{
					if (ResponseText.Length > 3 && ResponseText[3] == '-')
					{
						code[0] = ResponseText[0];
						code[1] = ResponseText[1];
						code[2] = ResponseText[2];
						code[3] = ' ';
						code[4] = '\0';
						multilineText = "";
						continue;
					}
				}
				else
				{
					// Any line that does not close the open reply is treated as body text.
					if (code[0] != ResponseText[0] || code[1] != ResponseText[1] || (code[2] != ResponseText[2] || (ResponseText[3] != 0 && code[3] != ResponseText[3])))
					{
						multilineText = multilineText + ResponseText + LineEnding;
						continue;
					}
					// The closing line has been found, so the open code is cleared and this line
					// is judged like a single-line reply.
					code[0] = '\0';
				}
				switch (ResponseText[0])
				{
					case '1': {
						// A preliminary reply resets the data channel's pause. Without
						// acceptPreliminary the loop goes on to the final reply; for example,
						// RETR's 1xx is followed by waiting for its 2xx.
						dataChannel.ResetPause();
						if (!acceptPreliminary)
						{
							continue;
						}
						done = true;
						break;
					}
					case '2':
					case '3': {
						done = true;
						break;
					}
					case '4':
					case '5': {
						// On a failure reply, the data channel is closed once any pending connect
						// finishes. Its state is set to idle if it is no longer connected, so
						// loops waiting for TransferIdle can end.
						while (dataChannel.IsConnecting())
						{
							dataChannel.WaitRemaining();
						}
						dataChannel.DisconnectInternal(false, false);
						if (!dataChannel.IsConnected2())
						{
							dataChannel.SetTransferState(TransferIdle);
						}
						string replyCode = CodecUtilities.SubstringRange(ResponseText, 0, 3);
						// A code listed in ignorableErrors turns off throwing for the rest of this
						// read. For example, with IgnorableErrors set to '550', a 550 reply
						// returns normally.
						object[] ignorable = ignorableErrors;
						if (CodecUtilities.ContainsObject(ignorable, replyCode))
						{
							throwOnError = false;
						}
						if (throwOnError)
						{
							error = new MailException(ProtocolErrorCode, "FTP protocol error: " + ResponseText);
						}
						done = true;
						break;
					}
					default: {
						if (throwOnError)
						{
							error = new MailException(ProtocolErrorCode, "Unexpected server response: " + ResponseText);
						}
						done = true;
						break;
					}
				}
			}

			// responseComplete is set even when an error is thrown afterwards.
			responseComplete = true;
			if (throwOnError && error != null)
			{
				throw error;
			}
		}

		public void SetUserName4(string value) {
			user = ((value != null) ? value : "");
		}

		public string GetUserName5() {
			return user;
		}

		public void SetPassword(string value) {
			password = ((value != null) ? value : "");
		}

		public string GetPassword() {
			return password;
		}

		public void SetAccount(string value) {
			account = ((value != null) ? value : "");
		}

		public string GetAccount() {
			return account;
		}

		/// <summary>
		/// Refused while an action is running. When connected, the change is applied at once with
		/// CWD, or CDUP for '..'; otherwise it is sent right after the next connect.
		/// </summary>
		public void SetRemoteDirectory(string directory) {
			if (currentAction != ActionIdle) 
			{
				throw new MailException(BusyErrorCode, "Busy performing current action.");
			}
			if (directory == null)
			{
				directory = "";
			}
			remoteDirectory = directory;
			if (IsConnected2())
			{
				PerformAction(ActionChangeDir);
			}
		}

		/// <summary>
		/// Sends PWD and takes the text between the first two double quotes, so '257 "/pub" is
		/// current' gives /pub; with no quotes the result is empty. When disconnected, the last
		/// stored directory is returned.
		/// </summary>
		public string GetCurrentDirectory() {
			if (IsConnected2())
			{
				remoteDirectory = "";
				SendSimpleCommand("PWD");
				int start = 0;
				while (start < ResponseText.Length) 
				{
					if (ResponseText[start++] == '"')
					{
						break;
					}
				}
				int end;
				for (end = start; end < ResponseText.Length; end++) 
				{
					if (ResponseText[end] == '"')
					{
						break;
					}
				}
				remoteDirectory = CodecUtilities.SubstringRange(ResponseText, start, end);
			}
			return remoteDirectory;
		}

		public void SetRemoteFile(string file) {
			remoteFile = ((file != null) ? file : "");
		}

		public string GetRemoteFile() {
			return remoteFile;
		}

		/// <summary>
		/// Converts an MDTM value of the form YYYYMMDDHHMMSS[.fff] into fileTimeFormat. The
		/// fraction digits are read as a whole number of milliseconds ('5' gives 5 ms, '123' gives
		/// 123 ms), and a fraction that fails to parse gives 0. The DateTime has unspecified kind,
		/// which ToLocalTime treats as UTC before converting to local time.
		/// </summary>
		private string FormatModificationTime(string timestamp) {
			int milliseconds = 0;
			int dot = timestamp.IndexOf('.');
			if (dot > 0) {
				string fraction = CodecUtilities.SubstringFrom(timestamp, dot + 1);
				try {
					milliseconds = (int)CodecUtilities.ParseDecimalLong(fraction);
				}
				catch (Exception) {
				}
				timestamp = CodecUtilities.SubstringRange(timestamp, 0, dot);
			}
			DateTime time = new DateTime(int.Parse(timestamp.Substring(0, 4)), int.Parse(timestamp.Substring(4, 2)), int.Parse(timestamp.Substring(6, 2)), int.Parse(timestamp.Substring(8, 2)), int.Parse(timestamp.Substring(10, 2)), int.Parse(timestamp.Substring(12)), milliseconds);
			return DateTimeHelper.FormatDate(time.ToLocalTime(), fileTimeFormat);
		}

		public string GetModificationTime() { 
			try {
				return ParseModificationTime();
			}
			catch (Exception) {
				return "";
			}
		}

		/// <summary>
		/// Sends MDTM for remoteFile and takes the reply from its fifth character onward as the
		/// timestamp. Failures throw here, while GetModificationTime catches them and returns an
		/// empty string.
		/// </summary>
		public string ParseModificationTime() {
			PerformAction(ActionModificationTime);
			string timestamp = CodecUtilities.SubstringFrom(ResponseText, 4);
			if (fileTimeFormat != null && fileTimeFormat.Length > 0)
			{
				return FormatModificationTime(timestamp);
			}
			return timestamp;
		}

		public long GetFileSize() { 
			try {
				return ParseFileSize();
			}
			catch (Exception) {
				return 0L;
			}
		}

		/// <summary>
		/// Sends SIZE, so a reply of '213 1024' gives 1024. Protocol and parsing failures throw
		/// here, while GetFileSize returns 0 instead.
		/// </summary>
		public long ParseFileSize() {
			PerformAction(ActionSize);
			string size = CodecUtilities.SubstringFrom(ResponseText, 4);
			return long.Parse(size);
		}

		/// <summary>
		/// Stores the passive-mode flag that OpenDataChannel reads.
		/// </summary>
		public virtual void SetKeepAlive(bool value) {
			passive = value;
		}

		public bool GetKeepAlive() {
			return passive;
		}

		public void SetTransferType(int type) {
			if (IsConnected2())
			{
				if (type == TransferTypeAscii)
				{ 
					PerformAction(ActionTypeAscii);
				} 
				else if (type == TransferTypeBinary) 
				{
					PerformAction(ActionTypeBinary);
				}
			}
			transferType = type;
		}

		public int GetTransferType() {
			return transferType;
		}

		/// <summary>
		/// When connected, switches at once with MODE Z or MODE S; otherwise the flag takes effect
		/// at the next connect.
		/// </summary>
		public void SetModeZ(bool value) {
			if (IsConnected2())
			{
				PerformAction(value ? ActionModeZ : ActionModeStream);
			}
			useModeZ = value;
		}

		public bool GetModeZ() {
			return useModeZ;
		}

		/// <summary>
		/// Stored first so that the ActionModeZLevel command sends the new level.
		/// </summary>
		public void SetCompressionLevel(int level) {
			compressionLevel = level;
			if (IsConnected2()) 
			{
				PerformAction(ActionModeZLevel);
			}

		}

		public int GetCompressionLevel() {
			return compressionLevel;
		}

		public string GetStartByte() {
			return startByteText;
		}

		/// <summary>
		/// Null or empty is stored as '0', which means no REST is sent.
		/// </summary>
		public void SetStartByteText(string value) {
			startByteText = ((value == null || value.Length == 0) ? "0" : value);
		}

		/// <summary>
		/// When RecordToFile is set, gives the data channel its own recording file named after the
		/// data port and a running number, so 'trace.log' with port 5001 becomes
		/// 'trace_5001_N.log'. In active mode the port is read from the PORT/EPRT argument, and a
		/// parse failure leaves the data channel's record file unchanged.
		/// </summary>
		private void SetDataChannelRecordFile(int port, string address, bool extended) {
			if (GetRecordToFile().Length > 0)
			{
				if (!CodecUtilities.IsNullOrEmpty(address))
				{
					if (extended)
					{
						string[] fields = CodecUtilities.SplitByAnyChar(address, "|", true, true);
						if (fields.Length < 4)
						{
							return;
						}
						try
						{
							port = int.Parse(fields[3]);
						}
						catch (FormatException)
						{
							return;
						}
					}
					else
					{
						string[] numbers = CodecUtilities.SplitByCharsTrimmed(address, ",", true);
						if (numbers.Length < 6)
						{
							return;
						}
						try
						{
							for (int i = 0; i < 2; i++)
							{
								// The last two PORT numbers form the port: for '...,19,137' the
								// result is (0*256+19)*256+137 = 5001.
								port *= 256;
								port += int.Parse(numbers[4 + i]);
							}
						}
						catch (FormatException)
						{
							return;
						}
					}
				}
				int dot = GetRecordToFile().LastIndexOf(".", StringComparison.Ordinal);
				if (dot > 0)
				{
					dataChannel.SetRecordToFile(CodecUtilities.SubstringRange(GetRecordToFile(), 0, dot) + "_" + port + "_" + ArrayUtil.NextValue() + CodecUtilities.SubstringFrom(GetRecordToFile(), dot));
				}
				else
				{
					dataChannel.SetRecordToFile(GetRecordToFile() + "_" + port + "_" + ArrayUtil.NextValue());
				}
			}
		}

		/// <summary>
		/// Prepares the data channel for one transfer. In passive mode it opens the channel to the
		/// server; in active mode it starts the channel listening and announces its address. SSL
		/// settings are copied from the control connection unless SSL is off or UseClearDataChannel
		/// is set, and IPv6 forces EPSV/EPRT. Any failure resets the transfer state to idle and is
		/// rethrown as a MailException.
		/// </summary>
		private void OpenDataChannel() {
			// Waits in 20 ms steps until any previous data connection is fully closed before the
			// channel is reused.
			dataChannel.DisconnectInternal(false, false);
			while (!dataChannel.IsDisconnected())
			{
				WaitRemaining();
				dataChannel.WaitFor(20);
			}
			dataChannel.ResetSession();
			if (GetSslMode() == SslModeNone || useClearDataChannel)
			{
				dataChannel.SetSslMode(SslModeNone);
			}
			else
			{
				dataChannel.SetSslMode(SslModeExplicit);
				dataChannel.SetCertStore(GetCertStore());
				dataChannel.SetPort(GetPort());
				dataChannel.SetTimeout(GetTimeout());
				dataChannel.SetSslCertificate(GetServerCertificate());
				dataChannel.SetAcceptAnyServerCert(GetAcceptAnyServerCert());
				dataChannel.SetState(GetState());
				dataChannel.SetSslEventSink(this);
				dataChannel.Config("SSLSecurityFlags=" + Config("SSLSecurityFlags"));
				dataChannel.Config("SSLAlgorithmList=" + Config("SSLAlgorithmList"));
				dataChannel.SetTls12SignatureAlgorithms(GetTls12SignatureAlgorithms());
				dataChannel.SetTls12SupportedGroups(GetTls12SupportedGroups());
				dataChannel.SetAlpnExtension(GetAlpnExtension());
				dataChannel.SetAllowWeakDhKeys(GetAllowWeakDhKeys());
				dataChannel.SetSslExtraOptions(GetSslExtraOptions());
				dataChannel.SetSslSessionOptions(GetSslSessionOptions());
			}
			dataChannel.SetSslClientMode(true);
			dataChannel.SetForceDisconnectOnSslExpiry(ShouldForceDisconnectOnSslExpiry());

			bool extendedPassive = useEpsv;
			bool extendedPort = useEprt;
			if (GetUseIPv6())
			{
				extendedPassive = extendedPort = true;
				dataChannel.SetUseIPv6(true);
			}

			if (!CodecUtilities.IsNullOrEmpty(localHost))
			{
				dataChannel.SetLocalHost(GetLocalHost());
			}
			dataChannel.ShowProgress(useModeZ, compressionLevel);
			dataChannel.SetLocalPort(dataLocalPort);
			dataChannel.SetTimeoutCount(GetTimeoutCount());

			try
			{

				if (passive) 
				{

					if (extendedPassive) 
					{
						SendSimpleCommand("EPSV");
					}
					else 
					{
						SendSimpleCommand("PASV");
					}
					// Only 22x replies are accepted; any other reply is reported through OnStatus
					// and no connection is opened.
					if (ResponseText[0] == '2' && ResponseText[1] == '2') 
					{
						if (firewall == null) 
						{
							dataChannel.SetFirewall(null);
						}
						else 
						{
							try 
							{
								// The data channel gets its own clone of the firewall settings; if
								// cloning fails, its previous setting stays.
								dataChannel.SetFirewall((FirewallSettings)firewall.Clone());
							}
							catch (Exception) 
							{
							}
						}
						int start = ResponseText.IndexOf("(", StringComparison.Ordinal) + 1;
						int end = ResponseText.IndexOf(")", start, StringComparison.Ordinal);
						// For PASV, the numbers are found even without parentheses: start at the
						// first digit after '(' (or after the reply code if there is no '('), and
						// end after the last digit before ')' (or the end of the line).
						if (!extendedPassive)
						{
							if (start == 0)
							{
								start = 4;
							}
							if (end == -1)
							{
								end = ResponseText.Length;
							}
							while (start < ResponseText.Length)
							{
								if (char.IsDigit(ResponseText[start])) 
								{
									break;
								}
								start++;
							}
							for (; end > start; end--) 
							{
								if (char.IsDigit(ResponseText[end - 1])) 
								{
									break;
								}
							}
						}
						// For '227 Entering Passive Mode (h1,h2,h3,h4,19,137).' this gives the six
						// comma-separated numbers.
						string reply = CodecUtilities.SubstringRange(ResponseText, start, end);
						int dataPort = 0;
						string dataHost = "";
						if (extendedPassive)
						{
							// EPSV replies hold '|'-delimited fields. The fourth field is the
							// port; the third field is used as the host when the second is
							// non-empty, and otherwise the control host is used.
							string[] fields = CodecUtilities.SplitByAnyChar(reply, "|", true, true);
							if (fields.Length < 4)
							{
								string message = "FTP protocol error: invalid server response to EPSV command.";
								throw new MailException(ProtocolErrorCode, message);
							}
							if (fields[1].Length > 0)
							{
								dataHost = fields[2];
							}
							else
							{
								dataHost = GetRemoteHost();
							}
							try
							{
								dataPort = int.Parse(fields[3]);
							}
							catch (FormatException ex)
							{
								string message = "FTP protocol error: cannot parse port (" + MailException.GetMessageText(ex) + ").";
								throw new MailException(ProtocolErrorCode, message);
							}
						}
						else
						{
							string[] numbers = CodecUtilities.SplitByCharsTrimmed(reply, ",", true);
							if (numbers.Length < 6)
							{
								string message = "FTP protocol error: invalid server response to PASV command.";
								throw new MailException(ProtocolErrorCode, message);
							}
							try
							{
								// The port is p1*256+p2 from the fifth and sixth numbers, so
								// 19,137 gives 5001.
								for (int i = 0; i < 2; i++)
								{
									dataPort *= 256;
									dataPort += int.Parse(numbers[4 + i]);
								}
							}
							catch (FormatException ex)
							{
								string message = "FTP protocol error: cannot parse port (" + MailException.GetMessageText(ex) + ").";
								throw new MailException(ProtocolErrorCode, message);
							}
							// The host is chosen in this order: AutoSelectDataIP may replace a
							// private-range address with the control host; otherwise
							// UseRemoteHostAddressForPassive uses the control host; otherwise the
							// four numbers are joined with dots.
							if (autoSelectDataIp)
							{
								dataHost = SelectDataAddress(GetRemoteHost(), CodecUtilities.JoinWithSeparatorRange(".", numbers, 0, 4));
							}
							else if (useRemoteHostForPassive)
							{
								dataHost = GetRemoteHost();
							}
							else 
							{
								dataHost = CodecUtilities.JoinWithSeparatorRange(".", numbers, 0, 4);
							}
						}
						// When the data connection reuses the control SSL session and the passive
						// address equals the control IP, while the control host was given as a
						// name, the data connection uses that name.
						if (dataChannel.IsSslEnabled() && GetReuseControlSslSession() && dataHost.Equals(GetRemoteHostIp()) && !GetRemoteHost().Equals(GetRemoteHostIp()))
						{
							dataHost = GetRemoteHost();
						}
						dataChannel.SetRemoteHost(dataHost);
						dataChannel.SetRemotePort(dataPort);
						SetDataChannelRecordFile(dataPort, null, false);
						try
						{
							// If connecting from the configured local interface fails, one retry
							// is made with no local host.
							dataChannel.StartTransfer();
						}
						catch (MailException ex)
						{
							OnStatus(ex.ErrorCode(), "Could not open a connection bound to a specific interface, trying INADDR_ANY.");
							dataChannel.SetLocalHost("");
							dataChannel.StartTransfer();
						}
						if (blockConnectOnPasv)
						{
							while (!dataChannel.IsConnected2())
							{
								WaitRemaining();
							}
						}
					}
					else 
					{
						OnStatus(ProtocolErrorCode, "Unexpected server reply.");
					}
				}
				else 
				{
					// In active mode the data channel listens, and its local port and host (or
					// ActiveModeIP) are announced.
					dataChannel.SetListening(true);
					string address = activeModePortAddress;
					if (address == null || address.Length == 0)
					{
						int listenPort = dataChannel.GetLocalPort();
						string listenHost = CodecUtilities.IsNullOrEmpty(activeModeIp) ? dataChannel.GetLocalHost() : activeModeIp;
						if (extendedPort)
						{
							int protocol = 1;
							if (GetUseIPv6())
							{
								protocol = 2;
								// IPv6 scope ids are removed, so 'fe80::1%3' is announced as
								// 'fe80::1'.
								int scopeIndex = listenHost.IndexOf("%", StringComparison.Ordinal);
								if (scopeIndex > -1)
								{
									listenHost = CodecUtilities.SubstringRange(listenHost, 0, scopeIndex);
								}
							}
							// The EPRT argument is '|proto|host|port|', with proto 1 for IPv4 and
							// 2 for IPv6.
							address = "|" + protocol + "|" + listenHost + "|" + listenPort + "|";
						}
						else
						{
							string[] octets = CodecUtilities.SplitByCharsTrimmed(listenHost, ".", true);
							// The PORT argument is the four host octets followed by port/256 and
							// port%256, so port 5001 adds ',19,137'.
							address = CodecUtilities.JoinWithSeparator(",", octets) + "," + listenPort / 256 + "," + listenPort % 256;
						}
					}
					SetDataChannelRecordFile(0, address, extendedPort);
					if (extendedPort)
					{
						SendCommandWithArgument("EPRT", address);
					}
					else
					{
						SendCommandWithArgument("PORT", address);
					}
				}
			}
			catch (Exception ex)
			{
				dataChannel.SetTransferState(TransferIdle);
				throw new MailException(ex);
			}
		}

		/// <summary>
		/// After each wait on the owning thread, runs any events queued by other threads, so event
		/// sinks run on CurrentThread while that thread is blocked in a wait.
		/// </summary>
		internal override void WaitFor(int milliseconds) {
			try {
				base.WaitFor(milliseconds);
			}
			finally {
				if (SystemUtil.GetCurrentThread() == CurrentThread && !deferred.IsIdle()) {
					deferred.Execute();
				}
			}
		}

		/// <summary>
		/// Called on another thread after an event has been queued. It wakes waiters on SyncRoot
		/// and blocks in 20 ms steps until the queue is idle, so this thread resumes only after the
		/// owning thread has run the event.
		/// </summary>
		private void WaitForDeferredEvents() {
			lock (SyncRoot) {
				SystemUtil.PulseAll(SyncRoot);
				while (!deferred.IsIdle()) {
					SystemUtil.WaitWithTimeout(SyncRoot, 20);
				}
				SystemUtil.PulseAll(SyncRoot);
			}
		}

		/// <summary>
		/// Returns the control host when the passive address equals it or lies in 10.x.x.x,
		/// 172.16–31.x.x or 192.168.x.x, and the passive address otherwise. For example, an address
		/// starting 172.20 is replaced, while one starting 172.32 is kept.
		/// </summary>
		private string SelectDataAddress(string controlHost, string passiveHost) {
			if (controlHost.Equals(passiveHost))
			{
				return controlHost;
			}
			string[] octets = CodecUtilities.SplitByCharsTrimmed(passiveHost, ".", true);
			int first = CodecUtilities.ParseTrimmedInt(octets[0]);
			int second = CodecUtilities.ParseTrimmedInt(octets[1]);
			if (first == 10 || (first == 172 && second > 15 && second < 32 || first == 192 && second == 168))
			{
				return controlHost;
			}
			return passiveHost;
		}

		internal override void UpdateState() {
			sslModeResolved = SslModeNone;
		}

		/// <summary>
		/// Opens the control connection and runs the SSL handshake that the mode requires.
		/// Automatic on port 21 becomes Explicit: the banner is read in clear, AUTH TLS (or SSL) is
		/// sent and SSL starts; with TLS, HOST, the login and PBSZ 0/PROT P follow here unless the
		/// data channel is kept clear. Automatic on other ports and Implicit start SSL before the
		/// banner. The banner is read at the end unless it was already read, and HOST is sent once
		/// if it is configured.
		/// </summary>
		private void ConnectControlChannel() {
			Disconnect2();
			bool replyRead = false;
			bool hostSent = false;
			int sslMode = GetSslMode();
			if (sslMode == SslModeAutomatic && GetRemotePort() == DefaultPort)
			{
				sslMode = SslModeExplicit;
			}
			switch (sslMode)
			{
				case SslModeAutomatic: 
				{
					StartSslDefault();
					break;
				}
				case SslModeExplicit: {
					ReadReply(false);
					replyRead = true;
					SendCommandWithArgument("AUTH", useOldAuthSsl ? "SSL" : "TLS");
					StartSslDefault();
					if (!useOldAuthSsl)
					{
						if (!CodecUtilities.IsNullOrEmpty(virtualHostName))
						{
							SendCommandWithArgument("HOST", virtualHostName);
							hostSent = true;
						}
						Login();
						if (!useClearDataChannel)
						{
							SendSimpleCommand("PBSZ 0");
							SendSimpleCommand("PROT P");
						}
					}
					break;
				}
				case SslModeImplicit: {
					StartSslDefault();
					break;
				}
				case SslModeNone: {
					break;
				}
			}
			if (!replyRead)
			{
				ReadReply(false);
			}
			if (!hostSent && !CodecUtilities.IsNullOrEmpty(virtualHostName))
			{
				SendCommandWithArgument("HOST", virtualHostName);
			}
		}

		/// <summary>
		/// Sends USER without reading its reply, then reads lines itself so that a late banner can
		/// be recognised. A '220-' reply means the banner arrived instead, and USER is sent again
		/// with the proxy user or the part of user before '@' ('name@host' gives 'name'). A '-' in
		/// the fourth position starts a multi-line reply, which ReadReply finishes. PASS follows
		/// when a password is set or the reply is 331, then the optional proxy USER/PASS and ACCT.
		/// </summary>
		private void Login() {
			if (user.Length > 0)
			{
				WriteCommand("USER", user, false, false);
				do {
					ReceiveResponse();
					SetAutoRead(false);
					OnMessage(1, ResponseText);
				} while (ResponseText.Length == 0 || (multilineBanner && !char.IsDigit(ResponseText[0])));
				if (ResponseText.StartsWith("220-", StringComparison.Ordinal))
				{
					string loginName = proxyUser;
					if (loginName.Length == 0)
					{
						int at = user.IndexOf("@", StringComparison.Ordinal);
						if (at > -1)
						{
							loginName = CodecUtilities.SubstringRange(user, 0, at);
						}
						else
						{
							loginName = user;
						}
					}
					WriteCommand("USER", loginName, false, true);
				}
				else if (ResponseText[3] == '-')
				{
					ReadReply(false);
				}
				else
				{
					// The reply is already complete, so it is marked as read and PerformAction
					// does not wait for another.
					responseComplete = true;
				}
			}
			if (password.Length > 0 || ResponseText.StartsWith("331", StringComparison.Ordinal))
			{
				SendCommandWithArgument("PASS", password);
			}
			if (proxyType == 1 && proxyUser.Length > 0)
			{
				WriteCommand("USER", proxyUser, false, true);
				if (proxyPassword.Length > 0)
				{
					SendCommandWithArgument("PASS", proxyPassword);
				}
			}
			if (account.Length > 0)
			{
				SendCommandWithArgument("ACCT", account);
			}
			// Reached only when none of the commands above threw.
			loggedIn = true;
		}

		/// <summary>
		/// Connecting is skipped when already connected. Disconnecting closes the control
		/// connection first, then the data channel.
		/// </summary>
		public override void ConnectInternal(bool connect) {
			if (connect)
			{
				if (!IsConnected2())
				{
					OnMessage(2, "Connecting to FTP server at " + GetRemoteHost() + ":" + GetRemotePort() + ".");
					SetTcpKeepAlive(true);
					ConnectControlChannel();
				}
			}
			else
			{
				base.ConnectInternal(connect);
				dataChannel.DisconnectInternal(false, false);
			}
		}

		/// <summary>
		/// Stores a raw command line and runs it; with an empty line, only a reply is read.
		/// </summary>
		public void SetRemoteFileName(string commandLine) {
			command = ((commandLine != null) ? commandLine : "");
			PerformAction(ActionCommand);
		}

		internal override void RaiseInterrupt() {
			PerformAction(ActionIdle);
		}

		public bool IsIdle() {
			return currentAction == ActionIdle;
		}

		public int GetCurrentActionValue() {
			return currentAction;
		}

		public void StartAction(int action) {
			PerformAction(action);
		}

		/// <summary>
		/// Runs one action to completion on the calling thread. Under SyncRoot it either handles an
		/// abort or interrupt of a running action or checks that nothing is running. It then
		/// connects on demand and performs the action's commands and transfer under the lock.
		/// Afterwards it shuts the data channel, closes streams, preserves file times, reads any
		/// pending reply and resets state. Errors from every stage are collected, and the first one
		/// is reported through ReportError at the end.
		/// </summary>
		private void PerformAction(int action) {
			object syncRoot = SyncRoot;
			bool lockTaken = false;
			try {
				Monitor.Enter(syncRoot, ref lockTaken);
				if (currentAction != ActionIdle) {
					// While busy, only abort and interrupt are accepted; anything else fails with
					// the busy error.
					if (action != ActionAbort && action != ActionIdle) {
						throw new MailException(BusyErrorCode, "Busy performing current action.");
					}
					bool waitForIdle = action == ActionAbort;
					bool abortSent = false;
					if (action == ActionAbort)
					{
						try
						{

							// A fixed byte sequence is sent as urgent data ahead of ABOR. The ABOR
							// reply is read only after the running action has ended.
							byte[] interruptSequence = { 255, 244, 255, 242 };
							SetUrgentData(true);
							SendRaw(interruptSequence);

							WriteCommand("ABOR", null, false, false);
							abortSent = true;
						}
						catch (MailException ex)
						{
							OnStatus(ProtocolErrorCode, "Failed to send ABOR command: " + MailException.GetMessageText(ex));
							// If ABOR cannot be sent, the abort falls back to an interrupt.
							action = ActionIdle;
						}
					}
					if (action == ActionIdle)
					{
						base.RaiseInterrupt();
						dataChannel.DisconnectInternal(false, false);
					}
					if (waitForIdle)
					{
						SystemUtil.PulseAll(SyncRoot);
						// Waits for the running action to reach idle, up to
						// TimeoutCount*TimeoutInMilliseconds, or 10000 ms when TimeoutCount is 0
						// or less. Going past the limit throws error 201.
						DateTimeHelper deadline =
							new DateTimeHelper().AddMilliseconds(TimeoutCount > 0 ? TimeoutCount * TimeoutInMilliseconds : 10000);
						while (currentAction != ActionIdle)
						{
							if (deadline.CompareDates(DateTimeHelper.CreateNow()) < 0)
							{
								throw new MailException(201, "Timeout.");
							}
							SystemUtil.WaitWithTimeout(SyncRoot, 20);
						}
					}
					if (abortSent) {
						ReadReply(false);
					}
					return;
				}
				// Nothing is running, so abort and interrupt have nothing to stop.
				if (action == ActionIdle || action == ActionAbort)
				{
					return;
				}
				if (action == ActionReset) {
					if (IsConnected2()) {
						throw new MailException(BusyErrorCode, "Busy performing current action.");
					}
					Initialize();
					return;
				}
				ResetSession();
			}
			finally {
				if (lockTaken) {
					Monitor.Exit(syncRoot);
				}
			}
			// The automatic connect happens before currentAction is set, so the nested connect
			// call sees an idle session. Connect and logoff never trigger it.
			if (!IsConnected2() && action != ActionConnect && action != ActionLogoff)
			{
				PerformAction(ActionConnect);
			}
			currentAction = action;
			StreamAdapter uploadSource = null;
			StreamAdapter downloadTarget = null;
			Support.FilePath localFile = null;
			if (FilePath.Length > 0)
			{
				localFile = new Support.FilePath(FilePath);
			}
			// Streams opened below for the local file are always closed afterwards; streams
			// supplied by the caller follow closeStreamAfterTransfer.
			bool closeStreams = closeStreamAfterTransfer;
			long startByte = 0L;
			try {
				// A StartByte of '100' sets the transfer counter to 100, skips 100 bytes of an
				// upload source and is sent as REST 100.
				if (startByteText != null && startByteText.Length > 0) {
					startByte = long.Parse(startByteText);
				}
			}
			catch (FormatException ex) {
				string message = "Invalid StartByte: " + MailException.GetMessageText(ex);
				throw new MailException(202, message);
			}
			dataChannel.SetBytesDone(startByte);
			MailException error = null;
			try {
				syncRoot = SyncRoot;
				lockTaken = false;
				try
				{
					Monitor.Enter(syncRoot, ref lockTaken);
					switch (action)
					{
						case ActionConnect:
						case ActionChangeDir: {
							// After login, the connect action sets data protection, optionally
							// drops control SSL with CCC, and sends the transfer type and MODE Z
							// again. It then changes to remoteDirectory if one is set.
							if (action == ActionConnect)
							{
								loggedIn = false;
								ConnectInternal(true);
								if (!loggedIn)
								{
									Login();
								}
								if (useClearDataChannel)
								{
									SendSimpleCommand("PBSZ 0");
									SendSimpleCommand("PROT C");
								}
								else if (useProtWhenImplicit)
								{
									if (GetSslMode() == SslModeImplicit || (GetSslMode() == SslModeAutomatic && GetRemotePort() != DefaultPort)) 
									{
										SendSimpleCommand("PBSZ 0");
										SendSimpleCommand("PROT P");
									}
								}
								if (gracefulShutdownSsl)
								{
									SendSimpleCommand("CCC");
									StopSsl();
								}
								if (transferType == TransferTypeAscii)
								{
									SendCommandWithArgument("TYPE", "A");
								}
								else if (transferType == TransferTypeBinary)
								{
									SendCommandWithArgument("TYPE", "I");
								}
								if (useModeZ)
								{
									SendCommandWithArgument("MODE", "Z");
									SendCommandWithArgument("OPTS MODE Z LEVEL", string.Concat((object)compressionLevel) ?? "");
								}
							}
							// For connect this restores the stored directory; every CWD or CDUP
							// also clears the cached listing entries.
							if (action == ActionChangeDir || remoteDirectory.Length > 0)
							{
								if (remoteDirectory.Equals(".."))
								{
									SendSimpleCommand("CDUP");
								}
								else
								{
									SendCommandWithArgument("CWD", remoteDirectory);
								}
								dirEntries.Clear();
							}
							break;
						}
						case ActionLogoff: {
							// Logging off while disconnected does nothing. A failed QUIT is
							// reported, but the connection is closed anyway.
							if (!IsConnected2())
							{
								break;
							}
							try
							{
								try
								{
									SendSimpleCommand("QUIT");
								}
								catch (MailException ex) {
									if (ex.ErrorCode() == TimeoutCode) {
										OnMessage(2, "Forcing disconnection from FTP server.");
									}
									ReportError(ex);
								}
							}
							finally
							{
								if (stopSslBeforeDisconnecting && activeSslMode != SslModeNone)
								{
									StopSsl();
								}
								ConnectInternal(false);
							}
							break;
						}
						case ActionDownload: {
							// Checks made before any transfer: an existing local file needs
							// Overwrite or AppendToLocalFile, a remote name is required, and
							// StartByte>0 or appending needs an existing local file.
							if (!overwrite && localFile != null && localFile.Exists() && !appendToLocalFile)
							{
								throw new MailException(FileExistsErrorCode, "LocalFile already exists and Overwrite is False.");
							}
							if (remoteFile == null || remoteFile.Length == 0)
							{
								throw new MailException(RemoteFileMissingErrorCode, "Please specify a remote file for download.");
							}
							if (localFile != null)
							{
								if (startByte > 0L && !localFile.Exists())
								{
									throw new MailException(LocalFileMissingErrorCode, "Local file does not exist and StartByte > 0");
								}
								if (appendToLocalFile && !localFile.Exists())
								{
									throw new MailException(LocalFileMissingErrorCode, "Local file does not exist and AppendToLocalFile=True");
								}
								// The local file is opened through FileSource with a flag that is
								// true when resuming or appending. Streams opened here are marked
								// for closing.
								downloadTarget = StreamAdapter.FromStream(new BufferedReaderAdapter(StreamAdapter.FromStream(new FileSource(localFile, startByte > 0L || appendToLocalFile))));
								closeStreams = true;
							}
							else
							{
								downloadTarget = LocalStream;
							}
							// Download totals live in ProgressTrackers[1]. SIZE fills it when
							// percentages are calculated, and a failed SIZE leaves it at 0.
							ProgressTrackers[1].Total = 0L;
							if (calculatePercentDone)
							{
								try
								{
									SendCommandWithArgument("SIZE", remoteFile);
									ProgressTrackers[1].Total = long.Parse(CodecUtilities.SubstringFrom(ResponseText, 4));
								}
								catch (MailException) {
								}
							}
							// A null LocalStream with no local file selects TransferDownload
							// instead of TransferDownloadToStream.
							dataChannel.SetTransferState(downloadTarget != null ? TransferDownloadToStream : TransferDownload);
							OpenDataChannel();
							dataChannel.SetDestination(downloadTarget);
							if (startByteText.Length > 0 && !startByteText.Equals("0"))
							{
								SendCommandWithArgument("REST", startByteText);
							}
							SendCommandWithArgument("RETR", remoteFile);
							// Waits until the data channel reports idle, meaning the transfer has
							// completed or failed.
							while (dataChannel.GetTransferState() != TransferIdle)
							{
								WaitRemaining();
							}
							break;
						}
						case ActionUpload:
						case ActionAppend:
						case ActionStoreUnique: {
							// STOU may run without a remote name, in which case the command is
							// sent alone.
							if (action != ActionStoreUnique && (remoteFile == null || remoteFile.Length == 0))
							{
								throw new MailException(RemoteFileMissingErrorCode, "Please specify a remote file for upload.");
							}
							if (localFile == null && UploadStream == null)
							{
								throw new MailException(LocalFileMissingErrorCode, "Please specify a local file for upload.");
							}
							// Uploads use ProgressTrackers[0]. Its total comes from the file
							// length or the stream length, and a stream whose length cannot be
							// read leaves it unset.
							uploadSource = UploadStream;
							ProgressTrackers[1].Total = 0L;
							if (uploadSource == null)
							{
								uploadSource = StreamAdapter.FromStream(new BufferedReadStream(StreamAdapter.FromStream(new FileReadStream(localFile))));
								closeStreams = true;
								if (calculatePercentDone)
								{
									ProgressTrackers[0].Total = localFile.Length;
								}
							}
							else if (calculatePercentDone)
							{
								try
								{
									ProgressTrackers[0].Total = UploadStream.GetLength();
								}
								catch (IOException)
								{
								}
							}
							if (startByte != 0L)
							{
								uploadSource.Skip(startByte);
							}
							dataChannel.SetTransferState(TransferUpload);
							OpenDataChannel();
							dataChannel.SetSource(uploadSource);
							if (startByteText.Length > 0 && !startByteText.Equals("0"))
							{
								SendCommandWithArgument("REST", startByteText);
							}
							switch (action) {
								case ActionUpload: {
									SendCommandWithArgument("STOR", remoteFile);
									break;
								}
								case ActionAppend: {
									SendCommandWithArgument("APPE", remoteFile);
									break;
								}
								case ActionStoreUnique: {
									SendCommandWithArgument("STOU", remoteFile);
									break;
								}

							}
							while (dataChannel.GetTransferState() != TransferIdle) {
								WaitRemaining();
							}
							break;
						}
						case ActionDelete: {
							SendCommandWithArgument("DELE", remoteFile);
							break;
						}
						case ActionRename: {
							SendCommandWithArgument("RNFR", remoteFile);
							SendCommandWithArgument("RNTO", renameTarget);
							break;
						}
						case ActionListNames: {
							dirEntries.Clear();
							// MLST without MLSD uses no data channel. The fact line is the
							// indented body line of the multi-line reply, and its leading space
							// and line ending are removed before parsing.
							if (useMlst && !useMlsd)
							{
								if (applyFileMaskLocally)
								{
									SendCommandWithArgument("MLST", "");
								}
								else
								{
									SendCommandWithArgument("MLST", remoteFile);
								}
								if (multilineText.Length > 3 && multilineText[0] == ' ')
								{
									ParseListLine(CodecUtilities.SubstringRange(multilineText, 1, multilineText.Length - LineEnding.Length), TransferMachineList);
								}
								break;
							}
							// The listing state tells ParseListLine, through the data channel,
							// which format its lines use.
							dataChannel.SetTransferState(useMlsd ? TransferMachineList : TransferNameList);
							OpenDataChannel();
							if (useMlsd)
							{
								if (applyFileMaskLocally)
								{
									SendCommandWithArgument("MLSD", "");
								}
								else
								{
									SendCommandWithArgument("MLSD", remoteFile);
								}
							}
							else if (applyFileMaskLocally)
							{
								SendCommandWithArgument("NLST", "");
							}
							else
							{
								SendCommandWithArgument("NLST", remoteFile);
							}
							while (dataChannel.GetTransferState() != TransferIdle)
							{
								WaitRemaining();
							}
							break;
						}
						case ActionList: {
							dirEntries.Clear();
							if (useMlst && !useMlsd)
							{
								if (applyFileMaskLocally)
								{
									SendCommandWithArgument("MLST", "");
								}
								else
								{
									SendCommandWithArgument("MLST", remoteFile);
								}
								if (multilineText.Length > 3 && multilineText[0] == ' ')
								{
									ParseListLine(CodecUtilities.SubstringRange(multilineText, 1, multilineText.Length - LineEnding.Length), TransferMachineList);
								}
								break;
							}
							dataChannel.SetTransferState(useMlsd ? TransferMachineList : TransferList);
							OpenDataChannel();
							if (useMlsd)
							{
								if (applyFileMaskLocally)
								{
									SendCommandWithArgument("MLSD", "");
								}
								else
								{
									SendCommandWithArgument("MLSD", remoteFile);
								}
							}
							else if (applyFileMaskLocally)
							{
								SendCommandWithArgument("LIST", "");
							}
							else
							{
								SendCommandWithArgument("LIST", remoteFile);
							}
							while (dataChannel.GetTransferState() != TransferIdle)
							{
								WaitRemaining();
							}
							break;
						}
						case ActionMakeDir: {
							SendCommandWithArgument("MKD", remoteFile);
							break;
						}
						case ActionRemoveDir: {
							SendCommandWithArgument("RMD", remoteFile);
							break;
						}
						case ActionTypeAscii: {
							SendCommandWithArgument("TYPE", "A");
							transferType = TransferTypeAscii;
							break;
						}
						case ActionTypeBinary: {
							SendCommandWithArgument("TYPE", "I");
							transferType = TransferTypeBinary;
							break;
						}
						case ActionSize: {
							SendCommandWithArgument("SIZE", remoteFile);
							break;
						}
						case ActionModificationTime: {
							SendCommandWithArgument("MDTM", remoteFile);
							break;
						}
						case ActionModeZ: {
							SendCommandWithArgument("MODE", "Z");
							break;
						}
						case ActionModeStream: {
							SendCommandWithArgument("MODE", "S");
							break;
						}
						case ActionModeZLevel: {
							SendCommandWithArgument("OPTS MODE Z LEVEL", string.Concat((object)compressionLevel) ?? "");
							break;
						}
						case ActionCommand: {
							if (command != null && command.Length > 0)
							{
								SendCommandLine(command, null, singleLineCommandResponse);
							}
							else
							{
								ReadReply(singleLineCommandResponse);
							}
							break;
						}
					}
				}
				finally
				{
					if (lockTaken)
					{
						Monitor.Exit(syncRoot);
					}
				}
			}
			catch (IOException ex)
			{
				// File errors become FileErrorCode, MailExceptions are wrapped again, and anything
				// else becomes error 0 with 'Unknown error'.
				string message = "Could not open LocalFile: " + MailException.GetMessageText(ex);
				error = new MailException(FileErrorCode, message);
			}
			catch (MailException ex) {
				error = new MailException((Exception)ex);
			}
			catch (Exception ex) {
				string message = "Unknown error: " + MailException.GetMessageText(ex);
				error = new MailException(ex, 0, message);
			}
			// An error recorded elsewhere is used only when the action itself did not fail.
			if (error == null) {
				error = TakePendingError();
			}
			ReportError(null);
			try
			{
				syncRoot = SyncRoot;
				lockTaken = false;
				try
				{
					Monitor.Enter(syncRoot, ref lockTaken);
					// Cleanup under the lock: wait for any pending data connect, close the
					// channel, stop listening, and wait for the transfer state to reach idle.
					while (dataChannel.IsConnecting())
					{
						WaitRemaining();
					}
					dataChannel.DisconnectInternal(false, false);
					dataChannel.StopServer();
					while (dataChannel.GetTransferState() != TransferIdle)
					{
						WaitRemaining();
					}
				}
				finally
				{
					if (lockTaken)
					{
						Monitor.Exit(syncRoot);
					}
				}
			}
			catch (Exception ex)
			{
				if (error == null)
				{
					error = new MailException(ex);
				}
			}
			finally
			{
				// Only streams opened here, or every stream when closeStreamAfterTransfer is set,
				// are closed. Errors while closing are ignored.
				if (downloadTarget != null & closeStreams)
				{
					try
					{
						downloadTarget.Close();
					}
					catch (IOException)
					{
					}
					downloadTarget = null;
				}
				try
				{
					if (uploadSource != null & closeStreams)
					{
						uploadSource.Close();
					}
					uploadSource = null;
				}
				catch (Exception) {
				}
				try {
					// With PreserveFileTime, a downloaded file gets the server's MDTM time as its
					// modification time, in milliseconds since the Unix epoch. An uploaded file's
					// time is sent to the server with MFMT in UTC. Failures only raise a warning.
					if (action == ActionDownload && localFile != null && preserveFileTime)
					{
						SendCommandWithArgument("MDTM", remoteFile);
						string timestamp = CodecUtilities.SubstringFrom(ResponseText, 4);
						int dot = timestamp.IndexOf(".", StringComparison.Ordinal);
						int milliseconds = 0;
						if (dot > 0)
						{
							milliseconds = int.Parse(CodecUtilities.SubstringFrom(timestamp, dot + 1));
							timestamp = CodecUtilities.SubstringRange(timestamp, 0, dot);
						}
						if (timestamp.Length == 14)
						{
							DateTime modified = DateTime.ParseExact(timestamp, "yyyyMMddHHmmss", null);
							localFile.SetLastModified((long)(modified.Subtract(new DateTime(1970, 1, 1, 0, 0, 0)).TotalMilliseconds + milliseconds));
						}
					}
					if (action == ActionUpload && localFile != null && preserveFileTime)
					{
						DateTimeHelper fileTime = new DateTimeHelper(localFile.LastModified());
						string formatted = fileTime.FormatUtc("yyyyMMddHHmmss.fff");
						WriteCommand("MFMT", formatted + " " + remoteFile, true, true);
					}
				}
				catch (Exception ex)
				{
					OnStatus(WarningCode, "Failed to preserve file time. Error: " + MailException.GetMessageText(ex));
				}
			}
			if (error != null)
			{
				// A failed download that left an empty local file deletes that file.
				if (action == ActionDownload && localFile != null && localFile.Length == 0L)
				{
					localFile.Delete();
				}
				// A timeout while still connected is reported as 'Interrupted.', and otherwise as
				// 'Timeout.'.
				if (error.ErrorCode() == TimeoutCode)
				{
					string message = IsConnected2() ? "Interrupted." : "Timeout.";
					error = new MailException(error, error.ErrorCode(), message);
				}
			}
			if (error == null)
			{
				error = TakePendingError();
			}
			ReportError(null);
			try
			{
				// If a command's reply was never read, it is read now; it may throw only when no
				// error has been recorded yet.
				if (!responseComplete && IsConnected2())
				{
					ReadResponse(false, error == null);
				}
			}
			catch (Exception ex)
			{
				if (error == null)
				{
					error = new MailException(ex);
				}
			}
			finally
			{
				RestorePreviousThread();
				// IgnorableErrors applies to a single action and is cleared here.
				ignorableErrors = new string[0];
				dataChannel.SetTransferState(TransferIdle);
				currentAction = ActionIdle;
			}
			// A failed connect closes the control connection, so no half-open connection remains.
			if (error != null && action == ActionConnect && IsConnected2())
			{
				ConnectInternal(false);
			}
			ReportError(error);
			FinishAction();
		}

		public ObjectList GetDirEntries() {
			return dirEntries;
		}

		public int GetDirEntryCount() {
			return dirEntries.GetCount();
		}

		public ResourceInfo GetDirEntry(int index) {
			EnsureDirEntry(index);
			return (ResourceInfo)dirEntries.GetItem(index);
		}

		/// <summary>
		/// Fills a null slot with an empty ResourceInfo. Indexes outside the list throw error 202.
		/// </summary>
		internal void EnsureDirEntry(int index) {
			if (index < 0 || index >= dirEntries.GetCount())
			{
				throw new MailException(202, "Invalid DirEntry index.");
			}
			if (dirEntries.GetItem(index) == null)
			{
				dirEntries.SetItem(new ResourceInfo(), index);
			}
		}

		/// <summary>
		/// Turns one listing line into name, directory flag, size and time, and passes them to
		/// RaiseDirList. Name lists use the whole line, machine lists are parsed as facts, and
		/// other lines go through the patterns.
		/// </summary>
		public void ParseListLine(string line, int format) {
			for (int i = 0; i < ignoreEntries.Length; i++)
			{
				if (line.ToLower(CultureInfo.InvariantCulture).StartsWith(ignoreEntries[i].ToLower(CultureInfo.InvariantCulture), StringComparison.Ordinal))
				{
					return;
				}
			}
			try
			{
				// With CheckTotalEntry on, lines that start with 'total' in any case are skipped.
				if (line.ToLower(CultureInfo.InvariantCulture).StartsWith("total", StringComparison.Ordinal) && checkTotalEntry)
				{
					return;
				}
				string entryName = "";
				string fileTime = "";
				long fileSize = 0L;
				bool isDirectory = false;
				MatchCursor match = null;
				if (format == TransferNameList)
				{
					entryName = line;
				}
				else if (format == TransferMachineList)
				{
					// MLSD/MLST lines are 'key=value;' facts followed by a space and the name, and
					// keys and values are lowercased. For 'type=file;size=1024; notes.txt' the
					// result is a 1024-byte file named notes.txt; type=dir marks a directory.
					string facts = line;
					int separator = -1;
					do
					{
						separator = facts.IndexOf(";", StringComparison.Ordinal);
						if (separator < 0 || facts[0] == ' ')
						{
							entryName = CodecUtilities.SubstringFrom(facts, 1);
							break;
						}
						string fact = CodecUtilities.SubstringRange(facts, 0, separator);
						facts = CodecUtilities.SubstringFrom(facts, separator + 1);
						int equals = fact.IndexOf("=", StringComparison.Ordinal);
						if (equals > 0)
						{
							string key = CodecUtilities.SubstringRange(fact, 0, equals);
							string value = CodecUtilities.SubstringFrom(fact, equals + 1);
							key = key.ToLower(CultureInfo.InvariantCulture);
							value = value.ToLower(CultureInfo.InvariantCulture);
							if (key.Equals("type"))
							{
								isDirectory = value.Equals("dir");
							}
							else if (key.Equals("modify"))
							{
								fileTime = value;
							}
							else if (key.Equals("size"))
							{
								fileSize = long.Parse(value);
							}
						}
					} while (separator >= 0);
				}
				else
				{
					// Lines that are neither name lists nor machine lists try the custom pattern,
					// the entry format, and then the Unix, DOS and attribute patterns, in that
					// order. A line that matches none is still raised, with default values.
					if (customPattern != null && (match = customPattern.FindMatches(line)).HasAnyMatch())
					{
						if (customDirGroup != -1)
						{
							isDirectory = match.GetGroupValue(customDirGroup).Equals(customDirValue);
						}
						if (customSizeGroup != -1)
						{
							string sizeText = match.GetGroupValue(customSizeGroup);
							if (sizeText != null && sizeText.Length > 0)
							{
								// Commas are removed from sizes, so '1,024' parses as 1024.
								fileSize = long.Parse(PatternMatcher.ReplacePattern(sizeText, ",", ""));
							}
						}
						if (customTimeGroup != -1)
						{
							fileTime = match.GetGroupValue(customTimeGroup);
						}
						if (customNameGroup != -1)
						{
							entryName = match.GetGroupValue(customNameGroup);
						}
					}
					else if (dirEntryFormat != null)
					{
						dirEntryFormat.ParseValues(line);
						isDirectory = dirEntryFormat.IsComplete();
						fileSize = dirEntryFormat.GetFileSize();
						fileTime = dirEntryFormat.GetFileTime();
						entryName = dirEntryFormat.GetFileName();
					}
					else if ((match = unixPattern.FindMatches(line)).HasAnyMatch())
					{
						isDirectory = CodecUtilities.EqualsIgnoreCase(match.GetGroupValue(1), "d");
						fileSize = long.Parse(match.GetGroupValue(2));
						fileTime = match.GetGroupValue(3);
						entryName = match.GetGroupValue(4);
					}
					else if ((match = dosPattern.FindMatches(line)).HasAnyMatch()) {
						fileTime = match.GetGroupValue(1);
						isDirectory = CodecUtilities.EqualsIgnoreCase(match.GetGroupValue(2), "<DIR>");
						if (!isDirectory)
						{
							fileSize = long.Parse(PatternMatcher.ReplacePattern(match.GetGroupValue(2), ",", ""));
						}
						entryName = match.GetGroupValue(3);
					}
					else if ((match = attributePattern.FindMatches(line)).HasAnyMatch()) {
						entryName = match.GetGroupValue(3);
						string sizeText = match.GetGroupValue(1);
						if (sizeText != null && sizeText.Length > 0)
						{
							fileSize = long.Parse(PatternMatcher.ReplacePattern(sizeText, ",", ""));
						}
						fileTime = match.GetGroupValue(2);
						isDirectory = false;
					}
				}
				// With ApplyFileMaskLocally, entries whose name does not match remoteFile as a
				// wildcard are dropped.
				if (applyFileMaskLocally && !WildcardMatcher.Matches(entryName, remoteFile, true))
				{
					return;
				}
				RaiseDirList(line, entryName, isDirectory, fileSize, fileTime);
			}
			catch (Exception)
			{
				// Any parsing failure still reports the line, using the whole line as the name and
				// 0 as the size.
				RaiseDirList(line, line, false, 0L, "");
			}
		}

		public override void RaiseConnectionStatus(string connectionEvent, int statusCode, string description, string extra) {
			if (events != null) {
				events.FireConnectionStatus(connectionEvent, statusCode, description);
			}
		}

		/// <summary>
		/// On another thread with SynchronizeDIEvents set, the event is queued and this thread
		/// waits until the owning thread has fired it.
		/// </summary>
		public override void OnProgress(int direction) {
			if (synchronizeEvents && CurrentThread != null && SystemUtil.GetCurrentThread() != CurrentThread)
			{
				deferred.QueueStatusCode(direction);
				WaitForDeferredEvents();
			}
			else if (events != null)
			{
				events.FireStartTransfer(direction);
			}
		}

		public override void OnData(int direction, long bytesTransferred, byte[] data) {
			if (synchronizeEvents && CurrentThread != null && SystemUtil.GetCurrentThread() != CurrentThread)
			{
				deferred.QueueWrite(direction, bytesTransferred, data);
				WaitForDeferredEvents();
			}
			else if (events != null) {
				// The percentage comes from the tracker for this direction only when
				// CalculatePercentDone is set; otherwise it is 0.
				events.FireTransfer(direction, bytesTransferred, calculatePercentDone ? ProgressTrackers[direction].GetPercentDone(bytesTransferred) : 0, data);
			}
		}

		public override void OnFinished(int direction) {
			if (synchronizeEvents && CurrentThread != null && SystemUtil.GetCurrentThread() != CurrentThread)
			{
				deferred.QueueClose(direction);
				WaitForDeferredEvents();
			}
			else if (events != null)
			{
				events.FireEndTransfer(direction);
			}
		}

		/// <summary>
		/// Errors and warnings go only to the sink's error event.
		/// </summary>
		public override void OnStatus(int code, string description) {
			if (events != null) {
				events.FireError(code, description);
			}
		}

		/// <summary>
		/// Direction 0 marks sent commands, 1 received reply lines, and 2 informational messages.
		/// </summary>
		public override void OnMessage(int direction, string message) {
			if (events != null) {
				events.FirePITrail(direction, message);
			}
		}

		/// <summary>
		/// On the owning thread, stores the entry subject to maxDirEntries and always fires
		/// DirList. For example, with MaxDirEntries 2 the third entry is not stored but still fires
		/// the event. Calls from other threads are queued and replayed there.
		/// </summary>
		public virtual void RaiseDirList(string line, string fileName, bool isDirectory, long fileSize, string fileTime) {
			if (synchronizeEvents && CurrentThread != null && SystemUtil.GetCurrentThread() != CurrentThread)
			{
				deferred.QueueFileInfo(line, fileName, isDirectory, fileSize, fileTime);
				WaitForDeferredEvents();
			}
			else 
			{
				if (maxDirEntries == -1 || (maxDirEntries > 0 && dirEntries.GetCount() < maxDirEntries)) 
				{
					ResourceInfo entry = new ResourceInfo(line, fileName, isDirectory, false, fileSize, fileTime);
					dirEntries.Add(entry);
				}
				if (events != null) {
					events.FireDirList(line, fileName, isDirectory, fileSize, fileTime);
				}
			}
		}
	}
}
