/*
 * Runs one control connection of an FTP server: it parses each command line, checks login,
 * ordering and data-channel preconditions, and sends numbered replies. File, directory and
 * transfer commands follow one pattern. An optional permission pre-check sets status 209. A
 * "before" event on the owning server lets a handler fill in or refuse the result. When the user
 * has a home directory, the local disk is acted on. An "after" event gets the last word. Transfers
 * are handed to a DataConnection built by CreateDataConnection. While transferPath is set, only
 * ABOR is accepted. When the data connection finishes, FinishTransfer sends the final reply.
 */
namespace Asn1Codec;

internal partial class FtpSession : ClientConnection
{
	/// <summary>
	/// Result codes that DownloadFile and UploadFile return as plain numbers. ProcessCommand
	/// replies 226 on 0 and 450 on 1. On 2 it sends nothing, because FinishTransfer replies once
	/// the data channel is done.
	/// </summary>
	private const int ResultSuccess = 0;
	private const int ResultFailed = 1;
	private const int ResultPending = 2;
	/// <summary>
	/// Appended to every reply and placed between the lines of the multi-line FEAT and HELP
	/// replies, so changing it changes the line breaks on the wire.
	/// </summary>
	public string LineTerminator = "\r\n";
	/// <summary>
	/// Replaced by each PASV, EPSV, PORT or EPRT. RETR, STOR, APPE, STOU and the listing commands
	/// are refused with 425 while it is null.
	/// </summary>
	private DataConnection dataConnection;
	/// <summary>
	/// Null until the server accepts a login through SetCurrentUser. It supplies the home and root
	/// directories and the permission flags that the file operations check.
	/// </summary>
	private FileEntry currentUser;
	private FtpServer server;
	/// <summary>
	/// Local port handed to each new data connection; it is read and written through
	/// GetTransferTimeout and SetTransferTimeout.
	/// </summary>
	private int dataLocalPort;
	/// <summary>
	/// Set only by "MODE Z" when the server allows compression, and copied into each data
	/// connection created afterwards.
	/// </summary>
	private bool modeZ;
	private bool tlsActive;
	private int maxConnections;
	private int timeoutCount;
	private string connectionId = "";
	private string userName = "";
	/// <summary>
	/// Compression level copied to new data connections; "OPTS MODE Z LEVEL n" replaces it without
	/// range checks.
	/// </summary>
	private int modeZLevel = 7;
	/// <summary>
	/// Non-null exactly while a transfer started by DownloadFile or UploadFile is pending.
	/// ProcessCommand then rejects everything but ABOR, and FinishTransfer clears it.
	/// </summary>
	private string transferPath;
	private string transferLocalPath;
	private string currentDirectory = "/";
	/// <summary>
	/// Path of the last file a command acted on. RNTO reads it as the rename source and the
	/// progress and data events report it.
	/// </summary>
	private string transferFileName = "";
	private string renameFrom = "";
	private long lastActivity;
	private bool overwriteAllowed = true;
	private string currentCommand = "";
	/// <summary>
	/// 1 after "TYPE A" and 2 after "TYPE I"; binary is the starting value.
	/// </summary>
	private int transferType = 2;
	/// <summary>
	/// A stream an event handler may supply through SetDownloadStream or SetUploadStream;
	/// DownloadFile and UploadFile clear these before raising their events and take ownership
	/// after.
	/// </summary>
	private Support.StreamAdapter downloadStream;
	private Support.StreamAdapter uploadStream;
	private bool resumeEnabled = true;
	private bool encryptDataChannel = true;
	private int readBufferSize = 1048576;
	/// <summary>
	/// Exists only while ListDirectory raises its listing event, so AddListingEntry can tell
	/// whether it is called from inside that event.
	/// </summary>
	private Support.ObjectList listingEntries;
	private int writeBufferSize = 262144;
	/// <summary>
	/// Bytes a handler may supply through SetDataPayload; a non-empty payload is sent for RETR in
	/// place of any stream or file.
	/// </summary>
	private byte[] dataPayload = EmptyBytes.Value;

	/// <summary>
	/// Parameterless constructor used by Clone; it has no socket and no owning server.
	/// </summary>
	public FtpSession()
		: base(null, null, null, null)
	{

	}

	/// <summary>
	/// The owner is kept both by the base class and in server, which every event and log call here
	/// goes through.
	/// </summary>
	public FtpSession(FtpServer owner, System.Net.Sockets.Socket socket, object state, string id)
		: base(owner, socket, state, id)
	{
		server = owner;
	}

	public string GetConnectionId2()
	{
		return connectionId;
	}

	/// <summary>
	/// The owner of the logged-in user entry is used as the user name, and an empty string is
	/// returned before login.
	/// </summary>
	public string GetCurrentUserName()
	{
		if (currentUser != null)
		{
			return currentUser.GetOwner();
		}
		return "";
	}

	/// <summary>
	/// An empty home directory means no local file system is used. Each operation then relies only
	/// on event handlers, because every disk step is guarded by a length check on this value.
	/// </summary>
	public string GetHomeDirectory()
	{
		if (currentUser != null)
		{
			return currentUser.GetPath();
		}
		return "";
	}

	/// <summary>
	/// The user entry's link name acts as the virtual root that CDUP cannot climb above and that
	/// local paths are mapped under; "/" is used when it is unset.
	/// </summary>
	public string GetRootDirectory()
	{
		if (currentUser != null && !CodecUtilities.IsNullOrEmpty(currentUser.GetLinkName()))
		{
			return currentUser.GetLinkName();
		}
		return "/";
	}

	public string GetCurrentDirectory()
	{
		return currentDirectory;
	}

	public string GetTransferFileName()
	{
		return transferFileName;
	}

	public string GetRenameFrom()
	{
		return renameFrom;
	}

	public int GetMaxConnections()
	{
		return maxConnections;
	}

	public override int GetTimeoutCount()
	{
		return timeoutCount;
	}

	public bool IsOverwriteAllowed()
	{
		return overwriteAllowed;
	}

	public string GetCurrentCommand()
	{
		return currentCommand;
	}

	public int GetTransferType()
	{
		return transferType;
	}

	public bool IsTlsActive()
	{
		return tlsActive;
	}

	public bool IsResumeEnabled()
	{
		return resumeEnabled;
	}

	public bool IsEncryptDataChannel()
	{
		return encryptDataChannel;
	}

	public byte[] GetDataPayload()
	{
		return dataPayload;
	}

	/// <summary>
	/// Without an owning server (as for a clone) logging is treated as off.
	/// </summary>
	public override int GetLogLevel()
	{
		if (server != null)
		{
			return server.GetLogLevel();
		}
		return 0;
	}

	public void SetConnectionId(string value)
	{
		connectionId = value;
	}

	public void SetCurrentDirectory(string value)
	{
		currentDirectory = value;
	}

	public void SetRenameFrom(string value)
	{
		renameFrom = value;
	}

	public void SetMaxConnections(int value)
	{
		maxConnections = value;
	}

	public override void SetTimeoutCount(int value)
	{
		timeoutCount = value;
	}

	public void SetOverwriteAllowed(bool value)
	{
		overwriteAllowed = value;
	}

	public void SetResumeEnabled(bool value)
	{
		resumeEnabled = value;
	}

	public void SetEncryptDataChannel(bool value)
	{
		encryptDataChannel = value;
	}

	public void SetReadBufferSize(int value)
	{
		readBufferSize = value;
	}

	public void SetWriteBufferSize(int value)
	{
		writeBufferSize = value;
	}

	public void SetDataPayload(byte[] value)
	{
		dataPayload = value;
	}

	/// <summary>
	/// Stores a copy of length bytes starting at offset, so later changes to the caller's array do
	/// not reach the payload.
	/// </summary>
	public void SetDataPayloadRange(byte[] data, int offset, int length)
	{
		dataPayload = CodecUtilities.SliceBytes(data, offset, length);
	}

	/// <summary>
	/// Copies only the settings and navigation state listed. The copy has no server, user, data
	/// connection, streams or payload, so calls that reach the server will not work on it.
	/// </summary>
	public override object Clone()
	{
		return new FtpSession
		{
			connectionId = connectionId,
			currentDirectory = currentDirectory,
			transferFileName = transferFileName,
			renameFrom = renameFrom,
			maxConnections = maxConnections,
			timeoutCount = timeoutCount,
			overwriteAllowed = overwriteAllowed,
			currentCommand = currentCommand,
			transferType = transferType,
			resumeEnabled = resumeEnabled,
			encryptDataChannel = encryptDataChannel
		};
	}

	/// <summary>
	/// Returns the local port value that CreateDataConnection assigns to passive data connections.
	/// </summary>
	public int GetTransferTimeout()
	{
		return dataLocalPort;
	}

	public void SetTransferTimeout(int value)
	{
		dataLocalPort = value;
	}

	/// <summary>
	/// Installing a user resets the directory to that user's root and clears the last file name. If
	/// the home path lies strictly below the root, the session starts there. For example, with root
	/// "/data" and home "/data/u1", the current directory becomes "/data/u1", while a home of
	/// "/other" is ignored and "/data" is kept.
	/// </summary>
	public void SetCurrentUser(FileEntry user)
	{
		currentUser = user;
		currentDirectory = GetRootDirectory();
		transferFileName = "";
		if (user != null)
		{
			string homePath = user.GetHomePath();
			if (!CodecUtilities.IsNullOrEmpty(homePath) && homePath.Length > currentDirectory.Length && homePath.StartsWith(currentDirectory, System.StringComparison.Ordinal))
			{
				currentDirectory = homePath;
			}
		}
	}

	public FileEntry GetCurrentUser()
	{
		return currentUser;
	}

	/// <summary>
	/// While the data connection is busy the activity time is refreshed on each read, so a long
	/// transfer does not make the control connection look idle.
	/// </summary>
	public long GetLastActivityTicks()
	{
		if (dataConnection != null && !dataConnection.IsIdle())
		{
			lastActivity = Support.ArrayUtil.GetTicks();
		}
		return lastActivity;
	}

	public void SetDownloadStream(Support.StreamAdapter stream)
	{
		downloadStream = stream;
	}

	public void SetUploadStream(Support.StreamAdapter stream)
	{
		uploadStream = stream;
	}

	/// <summary>
	/// Valid only inside the listing event raised by ListDirectory. Each call appends six strings
	/// in fixed order (name, size, time, directory flag, permissions, owner), which
	/// WriteCachedListing later reads back as one entry.
	/// </summary>
	public void AddListingEntry(string name, long size, string modifiedTime, bool isDirectory, int permissions, string owner)
	{
		if (listingEntries == null)
		{
			throw new MailException(0, "The method 'AddDirEntry' only can be used in the event 'DirList'.");
		}
		if (CodecUtilities.IsNullOrEmpty(name))
		{
			throw new MailException(0, "The parameter 'name' cannot be empty or null.");
		}
		listingEntries.Add(name);
		listingEntries.Add(string.Concat(size) ?? "");
		listingEntries.Add(modifiedTime);
		listingEntries.Add(isDirectory ? "true" : "false");
		listingEntries.Add(string.Concat(permissions) ?? "");
		listingEntries.Add(owner);
	}

	/// <summary>
	/// With a transfer in progress the data channel is closed with code 210, which makes
	/// FinishTransfer reply 421. Otherwise 421 is sent at once. The connection is then closed
	/// through the base class with a timeout count of 5.
	/// </summary>
	public void HandleServerDisconnect()
	{
		if (transferPath != null && dataConnection != null)
		{
			CloseDataConnection(210, "Disconnected by the server.");
		}
		else
		{
			SendResponse(421, "Disconnected by the server.");
		}
		SetTimeoutCount(5);
		ConnectInternal(false);
	}

	/// <summary>
	/// Each received block is decoded as UTF-8, trimmed of nulls and handled as one command line.
	/// </summary>
	public override void RaiseDataIn(byte[] data, bool endOfLine)
	{
		ProcessCommand(CodecUtilities.DecodeUtf8TrimNull(data));
	}

	public void SendResponse(int code, string text)
	{
		SendFormattedResponse(code, text, true);
	}

	/// <summary>
	/// A positive code is prefixed to the text, and a code of 0 or -1 sends the text as it is, for
	/// replies that already carry their code. Passing addSpace false with text starting "-" builds
	/// a multi-line reply such as "211-Extensions supported:", whose last line carries its own
	/// code. Every reply also refreshes the activity time and raises a status event.
	/// </summary>
	public void SendFormattedResponse(int code, string text, bool addSpace)
	{
		lastActivity = Support.ArrayUtil.GetTicks();
		if (code > 0)
		{
			text = code + (addSpace ? " " : "") + text;
		}
		SendBytesChecked(CodecUtilities.EncodeUtf8Direct(text + LineTerminator));
		server.RaiseStatusEvent(GetConnectionId2(), 1, text);
		if (GetLogLevel() >= 2)
		{
			server.RaiseLogEvent(GetConnectionId2(), 2, "Send " + text, "PITrail");
		}
	}

	/// <summary>
	/// Handles one command. It splits the line at the first space, so "STOR my file.txt" gives
	/// command "STOR" and the single argument "my file.txt". It then applies three gates in order:
	/// transfer in progress, logged in, data connection present. Finally it dispatches by exact,
	/// case-sensitive comparison of the command text.
	/// </summary>
	public void ProcessCommand(string line)
	{
		lastActivity = Support.ArrayUtil.GetTicks();
		// The trailing line ending is removed only when the line ends with the two-character
		// lineEnding, because the slice always drops two characters.
		if (line.EndsWith(lineEnding, System.StringComparison.Ordinal))
		{
			line = CodecUtilities.SubstringRange(line, 0, line.Length - 2);
		}
		int spaceIndex = line.IndexOf(" ", System.StringComparison.Ordinal);
		string[] parts = ((spaceIndex > 0) ? new string[2]
		{
			CodecUtilities.SubstringRange(line, 0, spaceIndex),
			CodecUtilities.SubstringFrom(line, spaceIndex + 1)
		} : new string[1] { line });
		// argCount is 0 or 1 here, since everything after the first space stays one argument.
		int argCount = parts.Length - 1;
		string command = parts[0];
		string arguments = ((argCount <= 0) ? "" : parts[1]);
		string logLine = line;
		currentCommand = command;
		// When masking is on, a password never reaches the status or log events; only "PASS *****"
		// is reported.
		if (GetMaskSensitive() && command.Equals("PASS"))
		{
			logLine = command + " *****";
		}
		server.RaiseStatusEvent(GetConnectionId2(), 0, logLine);
		if (GetLogLevel() >= 2)
		{
			server.RaiseLogEvent(GetConnectionId2(), 2, "Recv " + logLine, "PITrail");
		}
		// While a transfer is pending, any command other than ABOR gets 503, including QUIT.
		if (transferPath != null && !command.Equals("ABOR"))
		{
			SendResponse(503, "Bad sequence of commands.");
			return;
		}
		// Only these commands work before login; anything else is answered 530 and goes no
		// further.
		if (currentUser == null && !(command.Equals("USER") || command.Equals("PASS") || command.Equals("AUTH") || command.Equals("PBSZ") || command.Equals("PROT") || command.Equals("FEAT") || command.Equals("SYST") || command.Equals("HELP") || command.Equals("NOOP") || command.Equals("QUIT") || command.Equals("OPTS") || command.Equals("CLNT") || command.Equals("ABOR")))
		{
			SendResponse(530, "Please log in with USER and PASS.");
			return;
		}
		if (dataConnection == null && (command.Equals("RETR") || command.Equals("STOR") || command.Equals("APPE") || command.Equals("STOU") || command.Equals("NLST") || command.Equals("LIST") || command.Equals("MLSD")))
		{
			SendResponse(425, "Use PORT or PASV first.");
			return;
		}
		// A successful close replies 226, and when a transfer was running FinishTransfer also
		// replies. If the close throws, control drops out of this chain into the later one, where
		// ABOR matches nothing and reaches the custom command event at the end.
		if (command.Equals("ABOR"))
		{
			if (CloseDataConnection(-1, "Connection closed; transfer aborted."))
			{
				SendResponse(226, "ABOR command successful");
				return;
			}
		}
		else if (command.Equals("AUTH"))
		{
			// SSL mode 1 is refused because the connection is already under TLS from the start,
			// and mode 3 because TLS is turned off. Any other mode allows the upgrade.
			if (GetSslMode() == 1)
			{
				SendResponse(421, "The TLS mode is implicit. Please change it to automatic or explicit.");
				return;
			}
			if (GetSslMode() == 3)
			{
				SendResponse(421, "TLS is disabled. Please turn it on.");
				return;
			}
			// The 234 reply must go out in plain text before the handshake starts. tlsActive is
			// set first so data connections created later are set up for TLS.
			SendResponse(234, "Starting TLS...");
			tlsActive = true;
			// The handshake timeout is the timeout count when WaitStart is positive and 20
			// otherwise, and a positive connection timeout replaces either.
			int timeout = ((WaitStart > 0) ? TimeoutCount : 20);
			if (GetConnectionTimeout() > 0)
			{
				timeout = GetConnectionTimeout();
			}
			StartSslWithTimeout(timeout);
			return;
		}
		if (command.Equals("CLNT"))
		{
			if (argCount == 0)
			{
				SendResponse(501, "Syntax error in parameters or arguments");
				return;
			}
			SendResponse(200, "Don't care");
		}
		else if (command.Equals("OPTS"))
		{
			if (argCount == 0)
			{
				SendResponse(501, "Syntax error in parameters or arguments");
				return;
			}
			// The argument is split again on spaces. For example, "MODE Z LEVEL 9" gives four
			// parts and sets the level to 9, while "UTF8 ON" gives two parts and is acknowledged
			// with 202.
			parts = CodecUtilities.SplitByAnyChar(parts[1], " ", true, false);
			argCount = parts.Length;
			if (argCount == 2 && (parts[0].Equals("UTF8") || parts[0].Equals("UTF-8")) && parts[1].Equals("ON"))
			{
				SendResponse(202, "UTF8 mode is always enabled. No need to send this command.");
				return;
			}
			if (argCount == 4 && parts[0].Equals("MODE") && parts[1].Equals("Z") && parts[2].Equals("LEVEL"))
			{
				try
				{
					// A parse failure lands in the catch and the level keeps its previous value; a
					// parsed value is not checked against any range.
					modeZLevel = (int)CodecUtilities.ParseDecimalLong(parts[3]);
					SendResponse(200, "Set MODE 'Z' LEVEL '" + modeZLevel + "' successfully.");
				}
				catch (System.Exception)
				{
					SendResponse(501, "Syntax error in parameters or arguments \"" + parts[3] + "\"");
				}
			}
			else
			{
				SendResponse(502, "Command not implemented");
			}
		}
		else if (command.Equals("USER"))
		{
			// USER with no argument becomes "anonymous". Nothing is checked until PASS, which
			// validates against the most recent USER.
			userName = ((argCount <= 0) ? "anonymous" : parts[1]);
			SendResponse(331, "Password required for " + userName);
		}
		else if (command.Equals("PASS"))
		{
			string password = ((argCount <= 0) ? "" : parts[1]);
			if (ValidateLogin(userName, password))
			{
				SendResponse(230, "Logged on");
			}
			else
			{
				SendResponse(530, "Login or password incorrect!");
			}
		}
		else if (command.Equals("PASV"))
		{
			// A new passive listener replaces any previous data connection. The reply carries the
			// address and port the client must connect to.
			CreateDataConnection(true, null);
			SendResponse(227, "Entering Passive Mode " + FormatPassiveAddress(false));
		}
		else if (command.Equals("EPSV"))
		{
			CreateDataConnection(true, null);
			SendResponse(229, "Entering extended Passive Mode " + FormatPassiveAddress(true));
		}
		else if (command.Equals("PORT"))
		{
			// Active mode needs the server to allow it and exactly one argument. The parsed host
			// must also match the control connection's remote address, ignoring case, so data
			// cannot be sent to a third host.
			if (server != null && !server.IsAllowActiveMode())
			{
				SendResponse(421, "ActiveMode is disabled. Please enable it.");
			}
			else if (argCount != 1)
			{
				SendResponse(501, "Syntax error in parameters or arguments");
			}
			else
			{
				string activeAddress = ParseActiveAddress(parts[1], false);
				if (activeAddress == null)
				{
					SendResponse(451, "Failed to parse address \"" + parts[1] + "\".");
				}
				else if (!CodecUtilities.EqualsIgnoreCase(CodecUtilities.SplitByAnyChar(activeAddress, " ", true, false)[0], GetRemoteHostIp()))
				{
					SendResponse(504, "PORT address differs from the client's address.");
				}
				else
				{
					CreateDataConnection(false, activeAddress);
					SendResponse(200, "Entering Active Mode, PORT command successful.");
				}
			}
		}
		else if (command.Equals("EPRT"))
		{
			if (server != null && !server.IsAllowActiveMode())
			{
				SendResponse(421, "ActiveMode is disabled. Please enable it.");
			}
			else if (argCount != 1)
			{
				SendResponse(501, "Syntax error in parameters or arguments");
			}
			else
			{
				string extendedAddress = ParseActiveAddress(parts[1], true);
				if (extendedAddress == null)
				{
					SendResponse(451, "Failed to parse address \"" + parts[1] + "\".");
				}
				else if (!CodecUtilities.EqualsIgnoreCase(CodecUtilities.SplitByAnyChar(extendedAddress, " ", true, false)[0], GetRemoteHostIp()))
				{
					SendResponse(504, "EPRT address differs from the client's address.");
				}
				else
				{
					CreateDataConnection(false, extendedAddress);
					SendResponse(200, "Entering Active Mode, EPRT command successful.");
				}
			}
		}
		else if (command.Equals("SYST"))
		{
			// An empty server id falls back to a fixed system name.
			string systemName = server.GetServerId();
			if (systemName.Length == 0)
			{
				systemName = "Windows";
			}
			SendResponse(215, systemName);
		}
		else if (command.Equals("FEAT"))
		{
			bool compression = server != null && server.IsAllowCompression();
			// "MODE Z" is advertised only when the server allows compression, matching what the
			// MODE command accepts.
			string features = "-Extensions supported:" + LineTerminator + " MDTM" + LineTerminator + " REST STREAM" + LineTerminator + " SIZE" + LineTerminator + (compression ? (" MODE Z" + LineTerminator) : "") + " MLST type*;size*;modify*;" + LineTerminator + " MLSD" + LineTerminator + " AUTH TLS" + LineTerminator + " PROT" + LineTerminator + " PBSZ" + LineTerminator + " UTF8" + LineTerminator + " CLNT" + LineTerminator + " MFMT" + LineTerminator + " EPSV" + LineTerminator + " EPRT" + LineTerminator + "211 END";
			SendFormattedResponse(211, features, false);
		}
		else if (command.Equals("PWD"))
		{
			SendResponse(257, "\"" + currentDirectory + "\" is the current directory.");
		}
		else if (command.Equals("CWD"))
		{
			if (argCount != 1)
			{
				SendResponse(501, "Syntax error in parameters or arguments");
				return;
			}
			// The argument is resolved against the current directory. ChangeDirectory updates the
			// current directory only when the before event, the local existence check and the
			// after event all pass.
			string newDirectory = FtpListing.NormalizePath(GetCurrentDirectory(), parts[1]);
			string[] cwdError = new string[1] { "" };
			if (ChangeDirectory(GetCurrentDirectory(), newDirectory, cwdError))
			{
				SendResponse(250, "\"" + GetCurrentDirectory() + "\" is the current directory.");
			}
			else
			{
				SendResponse(450, "Failed to change directory - " + cwdError[0]);
			}
		}
		else if (command.Equals("CDUP"))
		{
			if (argCount != 0)
			{
				SendResponse(501, "Syntax error in parameters or arguments");
				return;
			}
			bool handled = false;
			// Only a directory deeper than the root has a parent to move to. For example,
			// "/pub/docs" gives "/pub", and "/pub" has its slash at index 0, so it gives "/". The
			// parent must still start with the root, so a root of "/home" stops at "/home".
			if (GetCurrentDirectory().Length > GetRootDirectory().Length)
			{
				int slashIndex = GetCurrentDirectory().LastIndexOf("/", System.StringComparison.Ordinal);
				if (slashIndex >= 0)
				{
					string parentDirectory = CodecUtilities.SubstringRange(GetCurrentDirectory(), 0, slashIndex);
					if (slashIndex == 0)
					{
						parentDirectory = "/";
					}
					if (parentDirectory.StartsWith(GetRootDirectory(), System.StringComparison.Ordinal))
					{
						string[] cdupError = new string[1] { "" };
						if (ChangeDirectory(GetCurrentDirectory(), parentDirectory, cdupError))
						{
							SendResponse(200, "CDUP successful.\"" + GetCurrentDirectory() + "\" is the current directory.");
						}
						else
						{
							SendResponse(450, "Field to CDUP - " + cdupError[0]);
						}
						handled = true;
					}
				}
			}
			if (!handled)
			{
				SendResponse(450, "Failed to CDUP. No parent directory.");
			}
		}
		else if (command.Equals("REST"))
		{
			if (argCount != 1)
			{
				SendResponse(501, "Syntax error in parameters or arguments");
				return;
			}
			// REST needs an active (non-idle) data connection because the offset is stored on that
			// connection. A later RETR or STOR on the same connection resumes from it.
			if (dataConnection == null || dataConnection.IsIdle())
			{
				SendResponse(503, "Bad sequence of commands.");
				return;
			}
			try
			{
				long offset = CodecUtilities.ParseDecimalLong(parts[1]);
				dataConnection.SetResumeOffset(offset);
				SendResponse(350, "Restarting at " + offset + ". Send STOR or RETR");
			}
			catch (System.Exception)
			{
				SendResponse(503, "Bad sequence of commands.");
			}
		}
		else if (command.Equals("RETR"))
		{
			if (argCount != 1)
			{
				SendResponse(501, "Syntax error in parameters or arguments");
				return;
			}
			// Resolution is done before the 150 reply so the reply shows the full virtual path,
			// which is also kept for progress and data events.
			string downloadPath = ResolvePath(parts[1]);
			string[] downloadError = new string[1] { "" };
			transferFileName = downloadPath;
			SendResponse(150, "Opening data channel for download from server of file \"" + downloadPath + "\"");
			// Blocks the command thread until the client has opened the data channel.
			while (!dataConnection.IsConnected3())
			{
				WaitRemaining();
			}
			// A result of 2 sends no reply here; the 226 or error reply comes from FinishTransfer
			// when the data connection ends.
			int downloadResult = DownloadFile(downloadPath, downloadError);
			if (downloadResult == 0)
			{
				SendResponse(226, "Successfully transferred \"" + downloadPath + "\"");
			}
			else if (downloadResult == 1)
			{
				SendResponse(450, "Failed to download file \"" + downloadPath + "\" - " + downloadError[0]);
			}
		}
		else if (command.Equals("STOR"))
		{
			if (argCount != 1)
			{
				SendResponse(501, "Syntax error in parameters or arguments");
				return;
			}
			string uploadPath = ResolvePath(parts[1]);
			string[] uploadError = new string[1] { "" };
			transferFileName = uploadPath;
			SendResponse(150, "Opening data channel for upload to server of file \"" + uploadPath + "\"");
			while (!dataConnection.IsConnected3())
			{
				WaitRemaining();
			}
			// STOR overwrites (append false), APPE appends, and STOU appends under a unique name;
			// all three use UploadFile.
			int uploadResult = UploadFile(uploadPath, false, false, uploadError, null);
			if (uploadResult == 0)
			{
				SendResponse(226, "Successfully transferred \"" + uploadPath + "\"");
			}
			else if (uploadResult == 1)
			{
				SendResponse(450, "Failed to upload file \"" + uploadPath + "\" - " + uploadError[0]);
			}
		}
		else if (command.Equals("APPE"))
		{
			if (argCount != 1)
			{
				SendResponse(501, "Syntax error in parameters or arguments");
				return;
			}
			string appendPath = ResolvePath(parts[1]);
			string[] appendError = new string[1] { "" };
			transferFileName = appendPath;
			SendResponse(150, "Opening data channel for upload to server of file \"" + appendPath + "\"");
			while (!dataConnection.IsConnected3())
			{
				WaitRemaining();
			}
			int appendResult = UploadFile(appendPath, true, false, appendError, null);
			if (appendResult == 0)
			{
				SendResponse(226, "Successfully transferred \"" + appendPath + "\"");
			}
			else if (appendResult == 1)
			{
				SendResponse(450, "Failed to upload file \"" + appendPath + "\" - " + appendError[0]);
			}
		}
		else if (command.Equals("STOU"))
		{
			if (argCount != 1)
			{
				SendResponse(501, "Syntax error in parameters or arguments");
				return;
			}
			string uniquePath = ResolvePath(parts[1]);
			string[] uniqueError = new string[1] { "" };
			// Holds the name actually stored; UploadFile replaces it when the requested file
			// already exists.
			string[] uniqueName = new string[1] { uniquePath };
			transferFileName = uniquePath;
			SendResponse(150, "Opening data channel for upload to server of file \"" + uniquePath + "\"");
			while (!dataConnection.IsConnected3())
			{
				WaitRemaining();
			}
			int uniqueResult = UploadFile(uniquePath, true, true, uniqueError, uniqueName);
			if (uniqueResult == 0)
			{
				SendResponse(226, "Successfully transferred \"" + uniquePath + "\" to \"" + uniqueName[0] + "\"");
			}
			else if (uniqueResult == 1)
			{
				SendResponse(450, "Failed to upload file \"" + uniquePath + "\" - " + uniqueError[0]);
			}
		}
		else
		{
			string[] values;
			string targetPath;
			string[] errors;
			if (command.Equals("MFMT"))
			{
				if (argCount != 1)
				{
					SendResponse(501, "Syntax error in parameters or arguments");
				}
				else
				{
					// MFMT takes a timestamp followed by a path, split on spaces. A path
					// containing spaces therefore yields more than two fields and is rejected with
					// 501.
					values = CodecUtilities.SplitByAnyChar(parts[1], " ", true, false);
					if (values.Length != 2)
					{
						SendResponse(501, "Syntax error in parameters or arguments");
					}
					else
					{
						targetPath = ResolvePath(values[1]);
						errors = new string[1] { "" };
						transferFileName = targetPath;
						if (SetFileModifiedTime(targetPath, values[0], errors))
						{
							SendResponse(213, "modify=" + values[0] + ";" + targetPath);
						}
						else
						{
							SendResponse(450, "Failed to set modified time for \"" + targetPath + "\" - " + errors[0]);
						}
					}
				}
			}
			else
			{
				if (command.Equals("MDTM"))
				{
					if (argCount != 1)
					{
						SendResponse(501, "Syntax error in parameters or arguments");
						return;
					}
					string mdtmPath = ResolvePath(parts[1]);
					string[] mdtmError = new string[1] { "" };
					string[] mdtmResult = new string[1] { "" };
					// Lookup goes through QueryFileProperty, which consults the event handler
					// before the local file.
					if (QueryFileProperty(mdtmPath, command, mdtmResult, mdtmError))
					{
						SendResponse(213, mdtmResult[0]);
					}
					else
					{
						SendResponse(550, "Failed to get file modified time for \"" + mdtmPath + "\" - " + mdtmError[0]);
					}
					return;
				}
				if (command.Equals("DELE"))
				{
					if (argCount != 1)
					{
						SendResponse(501, "Syntax error in parameters or arguments");
						return;
					}
					string deletePath = ResolvePath(parts[1]);
					string[] deleteError = new string[1] { "" };
					transferFileName = deletePath;
					if (DeleteFile(deletePath, deleteError))
					{
						SendResponse(250, "File \"" + deletePath + "\" was deleted successfully.");
					}
					else
					{
						SendResponse(450, "Failed to delete file \"" + deletePath + "\" - " + deleteError[0]);
					}
					return;
				}
				if (command.Equals("RMD"))
				{
					if (argCount != 1)
					{
						SendResponse(501, "Syntax error in parameters or arguments");
						return;
					}
					// Unlike the file commands, the directory commands normalise the argument
					// directly with the current directory as base.
					string removePath = FtpListing.NormalizePath(GetCurrentDirectory(), parts[1]);
					string[] removeError = new string[1] { "" };
					if (RemoveDirectory(removePath, removeError))
					{
						SendResponse(250, "Directory \"" + removePath + "\" was deleted successfully.");
					}
					else
					{
						SendResponse(450, "Failed to remove directory \"" + removePath + "\" - " + removeError[0]);
					}
					return;
				}
				if (command.Equals("MKD"))
				{
					if (argCount != 1)
					{
						SendResponse(501, "Syntax error in parameters or arguments");
						return;
					}
					string createPath = FtpListing.NormalizePath(GetCurrentDirectory(), parts[1]);
					string[] createError = new string[1] { "" };
					if (CreateDirectory(createPath, createError))
					{
						SendResponse(257, "Directory \"" + createPath + "\" was created successfully.");
					}
					else
					{
						SendResponse(450, "Failed to create directory \"" + createPath + "\" - " + createError[0]);
					}
					return;
				}
				if (command.Equals("RNFR"))
				{
					if (argCount != 1)
					{
						SendResponse(501, "Syntax error in parameters or arguments");
						return;
					}
					// Only records the source in transferFileName for RNTO. The existence check
					// applies when a home directory is set; otherwise 350 is sent regardless.
					string renameSource = ResolvePath(parts[1]);
					transferFileName = renameSource;
					if (GetHomeDirectory().Length > 0)
					{
						if (!GetLocalFile(renameSource).Exists())
						{
							SendResponse(550, "\"" + renameSource + "\" not found.");
						}
						else
						{
							SendResponse(350, "\"" + renameSource + "\" exists, ready for destination name.");
						}
					}
					else
					{
						SendResponse(350, "\"" + renameSource + "\" exists, ready for destination name.");
					}
					return;
				}
				if (command.Equals("STRU"))
				{
					if (argCount == 1 && parts[1].ToUpper(System.Globalization.CultureInfo.InvariantCulture).Equals("F"))
					{
						SendResponse(200, "Set STRU 'F' successfully.");
					}
					else
					{
						SendResponse(504, "STRU don't support parameters other than 'F'.");
					}
					return;
				}
				if (command.Equals("MODE"))
				{
					if (argCount == 1 && parts[1].ToUpper(System.Globalization.CultureInfo.InvariantCulture).Equals("S"))
					{
						SendResponse(200, "Set MODE 'S' successfully.");
					}
					else if (argCount == 1 && parts[1].ToUpper(System.Globalization.CultureInfo.InvariantCulture).Equals("Z"))
					{
						if (server != null && server.IsAllowCompression())
						{
							modeZ = true;
							SendResponse(200, "Set MODE 'Z' successfully.");
						}
						else
						{
							modeZ = false;
							SendResponse(504, "MODE Z not enabled");
						}
					}
					else
					{
						SendResponse(504, "MODE don't support parameters other than 'S' and 'Z'.");
					}
					return;
				}
				if (command.Equals("RNTO"))
				{
					if (argCount != 1)
					{
						SendResponse(501, "Syntax error in parameters or arguments");
						return;
					}
					string renameTarget = ResolvePath(parts[1]);
					string[] renameError = new string[1] { "" };
					// The source is whatever transferFileName holds now. It is normally set by
					// RNFR, but RETR, STOR, APPE, STOU, DELE and MFMT overwrite it too.
					if (RenameFile(transferFileName, renameTarget, renameError))
					{
						SendResponse(250, "Renamed \"" + transferFileName + "\" to \"" + renameTarget + "\" successfully.");
					}
					else
					{
						SendResponse(450, "Failed to rename \"" + transferFileName + "\" to \"" + renameTarget + "\" - " + renameError[0]);
					}
					return;
				}
				if (command.Equals("SIZE"))
				{
					if (argCount != 1)
					{
						SendResponse(501, "Syntax error in parameters or arguments");
						return;
					}
					string sizePath = ResolvePath(parts[1]);
					string[] sizeResult = new string[1] { "" };
					string[] sizeError = new string[1] { "" };
					if (QueryFileProperty(sizePath, command, sizeResult, sizeError))
					{
						SendResponse(213, sizeResult[0]);
					}
					else
					{
						SendResponse(450, "Failed to get size of \"" + sizePath + "\" - " + sizeError[0]);
					}
					return;
				}
				if (command.Equals("TYPE"))
				{
					// Only the exact upper-case letters are accepted; "A" selects 1 and "I"
					// selects 2.
					if (argCount == 1 && (parts[1].Equals("A") || parts[1].Equals("I")))
					{
						transferType = (parts[1].Equals("A") ? 1 : 2);
						SendResponse(200, "Type set to " + parts[1]);
					}
					else
					{
						SendResponse(501, "Unsupported type. Supported types are 'I' and 'A'");
					}
					return;
				}
				string[] listing;
				string listingPath;
				string[] listingError;
				// The listing text is built in full, either by the event or from the local
				// directory, then sent over the data channel. The 226 reply waits until the
				// connection has finished sending it.
				if (command.Equals("NLST") || command.Equals("LIST") || command.Equals("MLSD"))
				{
					listing = new string[1] { "" };
					// With no argument the empty path resolves to the current directory.
					listingPath = ResolvePath((argCount == 1) ? parts[1] : "");
					listingError = new string[1] { "" };
					SendResponse(150, "Opening data channel for directory listing of \"" + listingPath + "\"");
					while (!dataConnection.IsConnected3())
					{
						WaitRemaining();
					}
					if (ListDirectory(command, listingPath, listing, listingError))
					{
						dataConnection.SendBytes(CodecUtilities.EncodeUtf8Direct(listing[0]));
						while (dataConnection.IsSending())
						{
							WaitRemaining();
						}
						SendResponse(226, "Successfully transferred \"" + listingPath + "\"");
					}
					else
					{
						SendResponse(503, "Failed to list directory - " + listingError[0]);
					}
				}
				else
				{
					if (command.Equals("MLST"))
					{
						values = new string[1] { "" };
						targetPath = ResolvePath((argCount == 1) ? parts[1] : "");
						errors = new string[1] { "" };
						if (ListDirectory(command, targetPath, values, errors))
						{
							// MLST output goes over the control connection, and code -1 sends it
							// without a prefix because the listing text supplies its own.
							SendResponse(-1, values[0]);
						}
						else
						{
							SendResponse(503, "Failed to list directory - " + errors[0]);
						}
						return;
					}
					if (command.Equals("HELP"))
					{
						string help = "-The following commands are recognized:" + LineTerminator + " ABOR   ADAT   ALLO   APPE   AUTH   CDUP   CLNT   CWD" + LineTerminator + " DELE   EPRT   EPSV   FEAT   HASH   HELP   LIST   MDTM" + LineTerminator + " MFMT   MKD    MLSD   MLST   MODE   NLST   NOOP   OPTS" + LineTerminator + " PASS   PASV   PBSZ   PORT   PROT   PWD    QUIT   REST" + LineTerminator + " RETR   RMD    RNFR   RNTO   SITE   SIZE   STOR   STOU" + LineTerminator + " SYST   TYPE   USER" + LineTerminator + "214 Have a nice day.";
						SendFormattedResponse(214, help, false);
						return;
					}
					if (command.Equals("ALLO"))
					{
						SendFormattedResponse(202, "OK", false);
						return;
					}
					if (command.Equals("ACCT"))
					{
						SendFormattedResponse(202, "OK", false);
						return;
					}
					if (command.Equals("NOOP"))
					{
						SendFormattedResponse(200, "OK", false);
						return;
					}
					if (command.Equals("PBSZ"))
					{
						SendResponse(200, "OK");
						return;
					}
					if (command.Equals("PROT"))
					{
						SendResponse(200, "OK");
						return;
					}
					if (command.Equals("QUIT"))
					{
						CloseDataConnection(210, "Disconnected by the client");
						SendResponse(221, "Goodbye");
						return;
					}
					// Unknown commands go to the server's command event with a default 500 reply.
					// The handler may replace the reply, which is sent as given with no code
					// added.
					string[] reply = new string[1] { "500 Command \"" + command + "\" Unrecognized" };
					server.RaiseCommandEvent(GetConnectionId2(), command, arguments, reply);
					SendResponse(-1, reply[0]);
				}
			}
		}
	}

	private void CreateDataConnection(bool passive, string address)
	{
		// Builds a fresh data connection and copies this control connection's socket, buffer, TLS
		// and threading settings onto it. It then either dials the client (active) or starts
		// listening (passive).
		dataConnection = new DataConnection(this, syncRoot);
		dataConnection.SetUseIPv6(server.GetUseIPv6());
		if (!CodecUtilities.IsNullOrEmpty(localHost))
		{
			dataConnection.SetLocalHost(GetLocalHost());
		}
		dataConnection.SetLocalPort(dataLocalPort);
		dataConnection.SetUseModeZ(modeZ);
		dataConnection.SetModeZLevel(modeZLevel);
		try
		{
			dataConnection.SetFirewall(GetFirewall());
			dataConnection.SetReceiveEnabled(false);
			dataConnection.SetTimeoutCount(GetTimeoutCount());
			dataConnection.SetConnectionTimeout(GetConnectionTimeout());
			dataConnection.SetCustomData(GetCustomData());
			dataConnection.SetSingleLineMode(GetSingleLineMode());
			dataConnection.SetLinger(GetLinger());
			dataConnection.SetLingerTime(GetLingerTime());
			dataConnection.SetKeepAliveInterval(GetKeepAliveInterval());
			dataConnection.SetKeepAliveTime(GetKeepAliveTime());
			dataConnection.SetTcpKeepAlive(GetTcpKeepAlive());
			dataConnection.SetOutBufferSize(writeBufferSize);
			dataConnection.SetInBufferSize(readBufferSize);
			dataConnection.SetCloseStreamAfterTransfer(GetCloseStreamAfterTransfer());
			dataConnection.SetMaxTransferRate(GetMaxTransferRate());
			dataConnection.SetMaxLineLength(GetMaxLineLength());
			dataConnection.SetEndOfLine(GetEndOfLine());
			dataConnection.SetThreadCulture(GetThreadCulture());
			dataConnection.SetThreadUiCulture(GetThreadUiCulture());
			dataConnection.SetBlockingMode(IsBlocking());
			dataConnection.SetSslCertificate(sslCertificate);
			dataConnection.SetCertStore(GetCertStore());
			dataConnection.SetPort(GetPort());
			dataConnection.SetSslEnabledCipherSuites(GetSslEnabledCipherSuites());
			dataConnection.SetTimeout(GetTimeout());
			dataConnection.SetTls12SupportedGroups(GetTls12SupportedGroups());
			dataConnection.SetTls13SupportedGroups(GetTls13SupportedGroups());
			dataConnection.SetTls13KeyShareGroups(GetTls13KeyShareGroups());
			dataConnection.SetTls13SignatureAlgorithms(GetTls13SignatureAlgorithms());
			dataConnection.SetBufferSize(GetBufferSize());
			dataConnection.SetReuseSslSession(IsResumeEnabled());
			// Data-channel TLS is on (0) when AUTH succeeded or the control connection is implicit
			// TLS (mode 1); otherwise it is disabled (3).
			dataConnection.SetSslMode((tlsActive || GetSslMode() == 1) ? 0 : 3);
			dataConnection.SetSslClientMode(false);
			dataConnection.SetState(GetState());
			dataConnection.SetEnabled(IsEnabled());
			dataConnection.SetEventSink(this);
			dataConnection.SetSslEnableRenegotiation(GetSslEnableRenegotiation());
			dataConnection.sslSettings = sslSettings;
			dataConnection.SetInterval(GetInterval());
			dataConnection.SetSslProvider(GetSslProvider());
			if (IsEncryptDataChannel())
			{
				dataConnection.SetTag(GetTag());
			}
			if (!CodecUtilities.IsNullOrEmpty(localHost))
			{
				dataConnection.SetLocalHost(GetLocalHost());
			}
		}
		catch (MailException ex)
		{
			OnStatus(ex.ErrorCode(), ex.GetDescription());
		}
		if (!passive)
		{
			// The address arrives as "host port" from ParseActiveAddress. In active mode the
			// server side binds local port 20 and connects to that host and port.
			string[] addressParts = CodecUtilities.SplitByAnyChar(address, " ", true, false);
			dataConnection.SetLocalPort(20);
			dataConnection.SetRemoteHost(addressParts[0]);
			dataConnection.SetRemotePort((int)CodecUtilities.ParseDecimalLong(addressParts[1]));
		}
		else if (server != null)
		{
			// In passive mode the server's port range and last bound port are passed in. After
			// binding, the chosen port is written back to the server so the next passive
			// connection can continue from it.
			dataConnection.SetPortRange(server.GetPassiveModePortRange());
			dataConnection.SetBoundPort(server.GetConnectionLimit());
		}
		dataConnection.BeginTransfer(passive);
		if (passive && server != null)
		{
			server.SetConnectionLimit(dataConnection.GetBoundPort());
		}
	}

	/// <summary>
	/// Returns true unless an exception is thrown. The data connection is destroyed whether or not
	/// a transfer is pending. With a pending transfer, a negative code becomes 204 if data was
	/// being sent and 206 otherwise, and FinishTransfer gets direction 1 for sending and 0 for
	/// receiving.
	/// </summary>
	private bool CloseDataConnection(int code, string message)
	{
		try
		{
			if (dataConnection != null)
			{
				bool sending = dataConnection.IsSending();
				dataConnection.Destroy();
				if (transferPath != null)
				{
					if (code < 0)
					{
						code = (sending ? 204 : 206);
					}
					FinishTransfer(sending ? 1 : 0, code, message);
				}
			}
			return true;
		}
		catch (System.Exception)
		{
			return false;
		}
	}

	private string FormatPassiveAddress(bool extended)
	{
		string host = dataConnection.GetLocalHost();
		int port = dataConnection.GetLocalPort();
		if (server != null && !CodecUtilities.IsNullOrEmpty(server.GetPassiveModeAddress()))
		{
			host = server.GetPassiveModeAddress();
		}
		if (extended)
		{
			return "(|||" + port + "|)";
		}
		Support.TextBuilder builder = new Support.TextBuilder();
		if (host.Equals("0.0.0.0"))
		{
			host = SystemUtil.GetLocalHost();
		}
		builder.Append("(");
		string[] octets = CodecUtilities.SplitByChars(host, ".");
		for (int i = 0; i < octets.Length; i++)
		{
			builder.Append(octets[i]);
			builder.Append(",");
		}
		builder.Append((port >> 8) + ",");
		builder.Append((port & 0xFF) + ")");
		return builder.GetText();
	}

	private string ParseActiveAddress(string argument, bool extended)
	{
		string[] fields;
		if (extended)
		{
			fields = CodecUtilities.SplitByAnyChar(argument, "|", true, false);
			if (fields.Length != 3)
			{
				return null;
			}
			return fields[1] + " " + fields[2];
		}
		fields = CodecUtilities.SplitByAnyChar(argument, ",", true, false);
		try
		{
			if (fields.Length != 6)
			{
				return null;
			}
			int octet1 = (int)CodecUtilities.ParseDecimalLong(fields[0]);
			int octet2 = (int)CodecUtilities.ParseDecimalLong(fields[1]);
			int octet3 = (int)CodecUtilities.ParseDecimalLong(fields[2]);
			int octet4 = (int)CodecUtilities.ParseDecimalLong(fields[3]);
			int portHigh = (int)CodecUtilities.ParseDecimalLong(fields[4]);
			int portLow = (int)CodecUtilities.ParseDecimalLong(fields[5]);
			return octet1 + "." + octet2 + "." + octet3 + "." + octet4 + " " + (portHigh * 256 + portLow);
		}
		catch (System.Exception)
		{
			return null;
		}
	}

	private string ResolvePath(string path)
	{
		return FtpListing.NormalizePath(GetCurrentDirectory(), path);
	}

	/// <summary>
	/// Maps a virtual path to a file under the home directory and root. Without a home directory it
	/// returns null, so callers check the home directory first.
	/// </summary>
	private Support.FilePath GetLocalFile(string path)
	{
		string resolved = ResolvePath(path);
		if (GetHomeDirectory().Length > 0)
		{
			return new Support.FilePath(FtpListing.CombineLocalPath(GetHomeDirectory(), GetRootDirectory(), resolved));
		}
		return null;
	}

	/// <summary>
	/// Returns the first space-separated word and appends the remaining words to arguments.
	/// </summary>
	private static string SplitArguments(string line, Support.ObjectList arguments)
	{
		string[] fields = CodecUtilities.SplitByAnyChar(line, " ", true, false);
		for (int i = 1; i < fields.Length; i++)
		{
			arguments.Add(fields[i]);
		}
		return fields[0];
	}

	/// <summary>
	/// These callbacks receive events from the data connection and forward them to the server,
	/// prefixed with "[DI]" so they can be told apart from control-connection messages.
	/// </summary>
	public void OnChannelLog(DataConnection channel, int code, string message)
	{
		if (server != null)
		{
			server.OnError(GetConnectionId2(), code, "[DI] " + message);
		}
	}

	public void OnChannelClosed(DataConnection channel, int wait)
	{
		RefreshWait(wait);
	}

	public void OnChannelMessage(DataConnection channel, string message)
	{
		if (server != null)
		{
			server.OnSslStatus(GetConnectionId2(), "[DI] " + message);
		}
	}

	public void OnChannelTrace(DataConnection channel, int level, string message, string logType)
	{
		if (GetLogLevel() >= level)
		{
			server.RaiseLogEvent(GetConnectionId2(), level, "[DI] " + message, logType);
		}
	}

	public void NotifyTransferProgress(int percent)
	{
		if (server != null)
		{
			server.RaiseFileOperationEvent(GetConnectionId2(), GetTransferFileName(), percent);
		}
	}

	public void NotifyDataBlock(int direction, long position, byte[] data)
	{
		if (server != null)
		{
			server.RaiseDataEvent(GetConnectionId2(), GetTransferFileName(), direction, position, data);
		}
	}

	/// <summary>
	/// Direction 1 means data was sent to the client (download) and 0 means data was received
	/// (upload). The server event may change status and message before the reply is chosen. 0 gives
	/// 226, AbortErrorCode gives 426, 210 gives 421, and anything else gives 450. Both transfer
	/// fields are cleared last, which lets ProcessCommand accept commands again.
	/// </summary>
	public void FinishTransfer(int direction, int code, string description)
	{
		if (server != null)
		{
			server.RaiseTextEvent(GetConnectionId2(), GetTransferFileName(), direction, code, description);
		}
		int[] status = new int[1] { code };
		string[] messages = new string[1] { description };
		if (direction == 1)
		{
			if (server != null)
			{
				server.RaiseUploadEvent(GetConnectionId2(), transferPath, dataConnection == null ? 0L : dataConnection.GetResumeOffset(), false, new string[1] { transferLocalPath }, status, messages);
			}
			if (status[0] != 0)
			{
				OnStatus(status[0], messages[0]);
				if (code == AbortErrorCode)
				{
					SendResponse(426, messages[0]);
				}
				else if (code == 210)
				{
					SendResponse(421, messages[0]);
				}
				else
				{
					SendResponse(450, "Failed to download file \"" + transferPath + "\" - " + messages[0]);
				}
			}
			else
			{
				SendResponse(226, "Successfully transferred \"" + transferPath + "\"");
			}
		}
		if (direction == 0)
		{
			if (server != null)
			{
				server.RaiseTransferEvent(GetConnectionId2(), transferPath, dataConnection == null ? 0L : dataConnection.GetResumeOffset(), CodecUtilities.EqualsIgnoreCase(currentCommand, "APPE"), CodecUtilities.EqualsIgnoreCase(currentCommand, "STOU"), false, new string[1] { transferLocalPath }, status, messages);
			}
			if (status[0] != 0)
			{
				OnStatus(status[0], messages[0]);
				if (code == AbortErrorCode)
				{
					SendResponse(426, messages[0]);
				}
				else if (code == 210)
				{
					SendResponse(421, messages[0]);
				}
				else
				{
					SendResponse(450, "Failed to upload file \"" + transferPath + "\" - " + messages[0]);
				}
			}
			else
			{
				SendResponse(226, "Successfully transferred \"" + transferPath + "\"");
			}
		}
		transferPath = null;
		transferLocalPath = null;
	}

	public bool ValidateLogin(string user, string password)
	{
		return server.LoginUser(this, user, password);
	}

	/// <summary>
	/// Raises the server event before the transfer with a suggested local path. The handler may
	/// refuse, supply a stream or set a payload. The source is then chosen in this order: payload,
	/// handler stream, local file. Returns 1 on failure; otherwise 2 after handing a stream to the
	/// data connection, or 0 when nothing is sent and the after-event passes.
	/// </summary>
	public int DownloadFile(string path, string[] error)
	{
		int[] status = new int[1];
		string[] localPath = new string[1] { "" };
		if (downloadStream == null && GetHomeDirectory().Length > 0)
		{
			try
			{
				Support.FilePath file = GetLocalFile(path);
				if (file != null)
				{
					localPath[0] = file.GetAbsolutePath();
				}
			}
			catch (System.Exception)
			{
			}
		}
		// Cleared so that only a stream set during the event below is used.
		downloadStream = null;
		server.RaiseUploadEvent(GetConnectionId2(), path, dataConnection.GetResumeOffset(), true, localPath, status, error);
		if (status[0] != 0)
		{
			OnStatus(status[0], error[0]);
			dataConnection.Destroy();
			return 1;
		}
		bool noPayload = dataPayload == null || dataPayload.Length == 0;
		// A local file is opened only when the handler supplied neither a stream nor a payload. A
		// positive REST offset is skipped at the start of the file.
		if (downloadStream == null & noPayload && !CodecUtilities.IsNullOrEmpty(localPath[0]))
		{
			transferLocalPath = localPath[0];
			Support.FilePath source = new Support.FilePath(localPath[0]);
			if (source.FileExists())
			{
				try
				{
					downloadStream = new Support.FileReadStream(source.GetAbsolutePath());
					if (dataConnection.GetResumeOffset() > 0)
					{
						((Support.FileReadStream)downloadStream).Skip(dataConnection.GetResumeOffset());
						LogInfo("Restart transferring file from " + dataConnection.GetResumeOffset() + ".");
					}
					LogInfo("Downloaded server file at \"" + path + "\"(" + source.GetAbsolutePath() + ")");
				}
				catch (System.IO.IOException ex)
				{
					status[0] = 203;
					error[0] = "Failed to create input file stream: " + MailException.GetMessageText(ex);
					dataConnection.Destroy();
					return 1;
				}
			}
			else
			{
				status[0] = 203;
				error[0] = "File \"" + path + "\" does not exist.";
				dataConnection.Destroy();
				return 1;
			}
		}
		else if (downloadStream != null & noPayload)
		{
			LogInfo("Downloaded server file at \"" + path + "\"(InputStream)");
		}
		// A non-empty payload takes precedence and replaces any stream chosen above.
		if (!noPayload)
		{
			LogInfo("Downloaded server file at \"" + path + "\"(FileData)");
			downloadStream = new Support.ByteArrayStream(dataPayload);
		}
		if (downloadStream != null)
		{
			// Ownership of the stream moves to the data connection. Setting transferPath marks the
			// transfer as pending, and the pulse wakes threads waiting on the shared lock.
			dataConnection.SetSendStream2(downloadStream);
			downloadStream = null;
			transferPath = path;
			dataConnection.SendBytes(null);
			SystemUtil.PulseAll(syncRoot);
			return 2;
		}
		server.RaiseUploadEvent(GetConnectionId2(), path, (dataConnection == null) ? 0 : dataConnection.GetResumeOffset(), false, localPath, status, error);
		if (status[0] != 0)
		{
			OnStatus(status[0], error[0]);
			dataConnection.Destroy();
			return 1;
		}
		return 0;
	}

	/// <summary>
	/// Raises the server event before the upload with a suggested local path, then picks the
	/// target. A handler stream is used first. Otherwise the local file is used, with a unique name
	/// for STOU or a refusal when the file exists and overwrite is off. If neither applies, an
	/// in-memory stream is used. Returns 2 once receiving has started, or 1 on refusal or error.
	/// </summary>
	public int UploadFile(string path, bool append, bool unique, string[] error, string[] uniqueName)
	{
		string targetPath = path;
		int[] status = new int[1];
		// The owner-readable flag of the user entry decides the pre-set 209. Because it is only
		// placed in status before the event, a handler can clear it and let the upload go on.
		if (!currentUser.IsOwnerReadable())
		{
			status[0] = 209;
			error[0] = "No permission to upload file \"" + path + "\" for user \"" + currentUser.GetOwner() + "\"";
		}
		string[] localPath = new string[1] { "" };
		if (uploadStream == null && GetHomeDirectory().Length > 0)
		{
			try
			{
				Support.FilePath file = GetLocalFile(path);
				if (file != null)
				{
					localPath[0] = file.GetAbsolutePath();
				}
			}
			catch (System.Exception)
			{
			}
		}
		uploadStream = null;
		server.RaiseTransferEvent(GetConnectionId2(), path, dataConnection == null ? 0L : dataConnection.GetResumeOffset(), CodecUtilities.EqualsIgnoreCase(currentCommand, "APPE"), CodecUtilities.EqualsIgnoreCase(currentCommand, "STOU"), true, localPath, status, error);
		if (status[0] != 0)
		{
			OnStatus(status[0], error[0]);
			dataConnection.Destroy();
			return 1;
		}
		if (uploadStream == null && !CodecUtilities.IsNullOrEmpty(localPath[0]))
		{
			transferLocalPath = localPath[0];
			Support.FilePath file = new Support.FilePath(localPath[0]);
			if (file.FileExists())
			{
				if (unique)
				{
					try
					{
						string fullPath = file.GetAbsolutePath();
						string[] extension = new string[1];
						string[] suffix = new string[1];
						// Renames collisions by inserting a suffix before the extension. The
						// virtual path is changed the same way only when it ends with that
						// extension, and uniqueName reports the result to STOU.
						file = FtpListing.GetUniqueName(fullPath, extension, suffix);
						if (path.EndsWith(extension[0], System.StringComparison.Ordinal))
						{
							path = CodecUtilities.SubstringRange(path, 0, path.Length - extension[0].Length) + suffix[0] + extension[0];
						}
						if (uniqueName != null)
						{
							uniqueName[0] = path;
						}
						targetPath = path;
					}
					catch (System.IO.IOException ex)
					{
						status[0] = 206;
						error[0] = "Failed to get unique file name: " + MailException.GetMessageText(ex);
						dataConnection.Destroy();
						return 1;
					}
				}
				else if (!server.IsAllowOverwrite())
				{
					status[0] = 205;
					error[0] = "The file \"" + path + "\" already exists and Overwrite is false.";
					dataConnection.Destroy();
					return 1;
				}
			}
			try
			{
				string outputPath = file.GetAbsolutePath();
				// With a REST offset the file is opened for appending and cut to that length, so
				// the upload overwrites from the offset onward.
				if (dataConnection.GetResumeOffset() > 0)
				{
					uploadStream = new LocalFileStream(outputPath, true);
					((LocalFileStream)uploadStream).SetLength(dataConnection.GetResumeOffset());
					LogInfo("Restart transferring file from " + dataConnection.GetResumeOffset() + ".");
				}
				else
				{
					uploadStream = Support.StreamAdapter.FromStream(new Support.BufferedReaderAdapter(Support.StreamAdapter.ToStream(new Support.FileSource(outputPath, append))));
				}
				LogInfo("Uploaded client file to server at \"" + targetPath + "\"(" + outputPath + ")");
			}
			catch (System.IO.IOException ex)
			{
				status[0] = 203;
				error[0] = "Failed to create output file stream: " + MailException.GetMessageText(ex);
				dataConnection.Destroy();
				return 1;
			}
		}
		else if (uploadStream != null)
		{
			LogInfo("Uploaded client file to server at \"" + targetPath + "\"(OutputStream)");
		}
		if (uploadStream == null)
		{
			LogInfo("Uploaded client file to server at \"" + targetPath + "\"(FileData)");
			uploadStream = new MemoryFileStream(this, append);
		}
		if (uploadStream != null)
		{
			dataConnection.SetReceiveStream(uploadStream);
			uploadStream = null;
			transferPath = targetPath;
			dataConnection.RequestReceive();
			SystemUtil.PulseAll(syncRoot);
			return 2;
		}
		status[0] = 206;
		error[0] = "The home directory is empty and an output stream is not specified.";
		dataConnection.Destroy();
		return 1;
	}

	/// <summary>
	/// Pre-checks the group-readable flag. The server event is raised twice, with true before and
	/// false after the local delete, and the after-event may override a disk failure or cause one.
	/// </summary>
	public bool DeleteFile(string path, string[] error)
	{
		int[] status = new int[1];
		if (!currentUser.IsGroupReadable())
		{
			status[0] = 209;
			error[0] = "No permission to delete file \"" + path + "\" for user \"" + currentUser.GetOwner() + "\"";
		}
		server.RaiseRenameEvent(GetConnectionId2(), path, true, status, error);
		if (status[0] != 0)
		{
			OnStatus(status[0], error[0]);
			return false;
		}
		if (GetHomeDirectory().Length > 0)
		{
			Support.FilePath file = GetLocalFile(path);
			if (file.FileExists())
			{
				if (!file.Delete())
				{
					status[0] = 207;
					error[0] = "The file \"" + path + "\" cannot be deleted.";
				}
				else
				{
					LogInfo("Deleted file \"" + path + "\" successfully");
				}
			}
			else
			{
				status[0] = 207;
				error[0] = "The file \"" + path + "\" does not exist.";
			}
		}
		server.RaiseRenameEvent(GetConnectionId2(), path, false, status, error);
		if (status[0] != 0)
		{
			OnStatus(status[0], error[0]);
			return false;
		}
		return true;
	}

	/// <summary>
	/// Same before/after pattern as DeleteFile, with the other-readable flag as the pre-check. The
	/// local rename happens only when a home directory is set.
	/// </summary>
	public bool RenameFile(string fromPath, string toPath, string[] error)
	{
		int[] status = new int[1];
		if (!currentUser.IsOtherReadable())
		{
			status[0] = 209;
			error[0] = "No permission to rename \"" + fromPath + "\" to \"" + toPath + "\" for user \"" + currentUser.GetOwner() + "\"";
		}
		server.RaiseRemoveDirEvent(GetConnectionId2(), fromPath, toPath, true, status, error);
		if (status[0] != 0)
		{
			OnStatus(status[0], error[0]);
			return false;
		}
		if (GetHomeDirectory().Length > 0)
		{
			Support.FilePath source = GetLocalFile(fromPath);
			Support.FilePath target = GetLocalFile(toPath);
			if (!source.RenameTo(target))
			{
				status[0] = 208;
				error[0] = "Failed to rename file \"" + fromPath + "\" to \"" + toPath + "\"";
			}
			else
			{
				try
				{
					LogInfo("Renamed file \"" + fromPath + "\" to \"" + toPath + "\" successfully");
				}
				catch (System.Exception)
				{
				}
			}
		}
		server.RaiseRemoveDirEvent(GetConnectionId2(), fromPath, toPath, false, status, error);
		if (status[0] != 0)
		{
			OnStatus(status[0], error[0]);
			return false;
		}
		return true;
	}

	/// <summary>
	/// The event runs first. If it sets a non-empty result, that value is returned at once and the
	/// after-event is not raised. Otherwise SIZE reads the local file length and MDTM the local
	/// modified time in UTC, as "yyyyMMddHHmmss.fff", before the after-event.
	/// </summary>
	public bool QueryFileProperty(string path, string command, string[] result, string[] error)
	{
		int[] status = new int[1];
		if (command.Equals("SIZE"))
		{
			server.RaiseAppendEvent(GetConnectionId2(), path, true, result, status, error);
		}
		else if (command.Equals("MDTM"))
		{
			server.RaiseMakeDirEvent(GetConnectionId2(), path, true, result, status, error);
		}
		if (status[0] != 0)
		{
			OnStatus(status[0], error[0]);
			return false;
		}
		if (result[0].Length > 0)
		{
			return true;
		}
		if (GetHomeDirectory().Length > 0)
		{
			Support.FilePath file = GetLocalFile(path);
			if (!file.Exists())
			{
				status[0] = FileNotFoundErrorCode;
				error[0] = "The file \"" + path + "\" does not exist.";
			}
			else if (command.Equals("SIZE"))
			{
				result[0] = string.Concat(file.Length) ?? "";
			}
			else if (command.Equals("MDTM"))
			{
				DateTimeHelper modified = new DateTimeHelper(file.LastModified());
				result[0] = modified.FormatUtc("yyyyMMddHHmmss.fff");
			}
		}
		if (command.Equals("SIZE"))
		{
			server.RaiseAppendEvent(GetConnectionId2(), path, false, result, status, error);
		}
		else if (command.Equals("MDTM"))
		{
			server.RaiseMakeDirEvent(GetConnectionId2(), path, false, result, status, error);
		}
		if (status[0] != 0)
		{
			OnStatus(status[0], error[0]);
			return false;
		}
		return true;
	}

	/// <summary>
	/// Fills result with the local file size for SIZE unless result already holds a value; no
	/// server event is raised here.
	/// </summary>
	public bool ValidateFileSize(string path, string command, string argument, string[] result, string[] error)
	{
		int[] status = new int[1];
		if (status[0] != 0)
		{
			OnStatus(status[0], error[0]);
			return false;
		}
		if (result[0].Length > 0)
		{
			return true;
		}
		if (GetHomeDirectory().Length > 0)
		{
			Support.FilePath file = GetLocalFile(path);
			if (!file.Exists())
			{
				status[0] = FileNotFoundErrorCode;
				error[0] = "The file \"" + path + "\" does not exist.";
			}
			else if (command.Equals("SIZE"))
			{
				result[0] = string.Concat(file.Length) ?? "";
			}
		}
		if (status[0] != 0)
		{
			OnStatus(status[0], error[0]);
			return false;
		}
		return true;
	}

	/// <summary>
	/// Entries added during the before-event are turned into listing text at once. If that yields
	/// text, the method returns without the after-event. Otherwise a local directory listing is
	/// written, and the after-event may add entries that replace the text. listingEntries is nulled
	/// on every path except a successful after-event with no added entries.
	/// </summary>
	public bool ListDirectory(string command, string path, string[] listing, string[] error)
	{
		LogInfo("List directory \"" + path + "\"");
		int filetimeAge = ((server == null) ? (-1) : server.GetIncludeFiletimeAge());
		int[] status = new int[1];
		string[] localPath = new string[1] { "" };
		if (GetHomeDirectory().Length > 0)
		{
			localPath[0] = FtpListing.CombineLocalPath(GetHomeDirectory(), GetRootDirectory(), path);
		}
		listingEntries = new Support.ObjectList();
		server.RaiseFileEvent(GetConnectionId2(), path, command, true, localPath, listing, status, error);
		if (status[0] != 0)
		{
			OnStatus(status[0], error[0]);
			listingEntries = null;
			return false;
		}
		if (listingEntries.Count() > 0)
		{
			listing[0] = FtpListing.WriteCachedListing(command, path, LineTerminator, currentUser, listingEntries, filetimeAge, this);
			listingEntries = null;
		}
		if (listing[0].Length > 0)
		{
			return true;
		}
		if (!CodecUtilities.IsNullOrEmpty(localPath[0]))
		{
			FtpListing.WriteListing(localPath[0], path, command, LineTerminator, listing, currentUser, filetimeAge, status, error);
		}
		listingEntries = new Support.ObjectList();
		server.RaiseFileEvent(GetConnectionId2(), path, command, false, localPath, listing, status, error);
		if (status[0] != 0)
		{
			OnStatus(status[0], error[0]);
			listingEntries = null;
			return false;
		}
		if (listingEntries.Count() > 0)
		{
			listing[0] = FtpListing.WriteCachedListing(command, path, LineTerminator, currentUser, listingEntries, filetimeAge, this);
			listingEntries = null;
		}
		return true;
	}

	/// <summary>
	/// The current directory changes only after the before-event passes and, when a home directory
	/// is set, the target is reachable under home and root. The after-event can still return false,
	/// but the directory has already been changed by then.
	/// </summary>
	public bool ChangeDirectory(string fromPath, string toPath, string[] error)
	{
		int[] status = new int[1];
		server.RaiseFileListEvent(GetConnectionId2(), fromPath, toPath, true, status, error);
		if (status[0] != 0)
		{
			OnStatus(status[0], error[0]);
			return false;
		}
		if (GetHomeDirectory().Length > 0 && !FtpListing.IsAccessiblePath(GetHomeDirectory(), GetRootDirectory(), toPath))
		{
			status[0] = 203;
			error[0] = "Directory \"" + toPath + "\" does not exist.";
			return false;
		}
		SetCurrentDirectory(toPath);
		server.RaiseFileListEvent(GetConnectionId2(), fromPath, toPath, false, status, error);
		if (status[0] != 0)
		{
			OnStatus(status[0], error[0]);
			return false;
		}
		return true;
	}

	/// <summary>
	/// Uses the group-writable flag as the pre-check. The local path is deleted only if it is a
	/// directory, and a missing directory sets 207.
	/// </summary>
	public bool RemoveDirectory(string path, string[] error)
	{
		LogInfo("Remove directory \"" + path + "\"");
		int[] status = new int[1];
		if (!currentUser.IsGroupWritable())
		{
			status[0] = 209;
			error[0] = "No permission to remove directory \"" + path + "\" for user \"" + currentUser.GetOwner() + "\"";
		}
		server.RaiseDeleteEvent(GetConnectionId2(), path, true, status, error);
		if (status[0] != 0)
		{
			OnStatus(status[0], error[0]);
			return false;
		}
		if (GetHomeDirectory().Length > 0)
		{
			string localPath = FtpListing.CombineLocalPath(GetHomeDirectory(), GetRootDirectory(), path);
			Support.FilePath directory = new Support.FilePath(localPath);
			if (directory.IsDirectory())
			{
				if (!directory.Delete())
				{
					status[0] = 207;
					error[0] = "The directory \"" + localPath + "\" cannot be deleted.";
				}
			}
			else
			{
				status[0] = 207;
				error[0] = "The directory \"" + localPath + "\" does not exist.";
			}
		}
		server.RaiseDeleteEvent(GetConnectionId2(), path, false, status, error);
		if (status[0] != 0)
		{
			OnStatus(status[0], error[0]);
			return false;
		}
		return true;
	}

	/// <summary>
	/// Uses the user-writable flag as the pre-check. An existing directory counts as success, and
	/// 208 is set only when it is missing and cannot be created.
	/// </summary>
	public bool CreateDirectory(string path, string[] error)
	{
		LogInfo("Create directory \"" + path + "\"");
		int[] status = new int[1];
		if (!currentUser.IsUserWritable())
		{
			status[0] = 209;
			error[0] = "No permission to create directory \"" + path + "\" for user \"" + currentUser.GetOwner() + "\"";
		}
		server.RaiseDirectoryEvent(GetConnectionId2(), path, true, status, error);
		if (status[0] != 0)
		{
			OnStatus(status[0], error[0]);
			return false;
		}
		if (GetHomeDirectory().Length > 0)
		{
			string localPath = FtpListing.CombineLocalPath(GetHomeDirectory(), GetRootDirectory(), path);
			Support.FilePath directory = new Support.FilePath(localPath);
			if (!directory.IsDirectory() && !directory.MakeDirectory())
			{
				status[0] = 208;
				error[0] = "Failed to create directory \"" + localPath + "\".";
			}
		}
		server.RaiseDirectoryEvent(GetConnectionId2(), path, false, status, error);
		if (status[0] != 0)
		{
			OnStatus(status[0], error[0]);
			return false;
		}
		return true;
	}

	/// <summary>
	/// Without a home directory this always reports success and leaves any timestamp to event
	/// handlers.
	/// </summary>
	public bool SetFileModifiedTime(string path, string time, string[] error)
	{
		if (GetHomeDirectory().Length > 0 && !FtpListing.SetModifiedTime(FtpListing.CombineLocalPath(GetHomeDirectory(), GetRootDirectory(), path), time, error))
		{
			return false;
		}
		return true;
	}

	public void LogInfo(string message)
	{
		if (GetLogLevel() >= 1)
		{
			server.RaiseLogEvent(GetConnectionId2(), 1, message, "Info");
		}
	}

	public override void OnStatus(int code, string message)
	{
		server.OnError(GetConnectionId2(), code, message);
	}

	/// <summary>
	/// Resolves the SSL mode to implicit (1) when configured as implicit, or when automatic (0) and
	/// the server's local port is not 21. Otherwise it resolves to 3, which leaves TLS to a later
	/// AUTH command.
	/// </summary>
	internal override void UpdateState()
	{
		if (GetSslMode() == 1 || (GetSslMode() == 0 && server.GetLocalPort() != 21))
		{
			sslModeResolved = 1;
		}
		else
		{
			sslModeResolved = 3;
		}
	}
}
