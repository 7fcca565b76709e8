/*
 * Runs the control side of an FTP server. It holds server settings and a list of FileEntry users,
 * builds a configured FtpSession for each accepted socket, greets each new client with a 220
 * reply, and checks logins against the stored user list before letting the owner's login handler
 * override the result. WaitBriefly runs on each call and disconnects sessions that have been idle
 * too long. Public calls that take a connection id find the FtpSession through GetConnection and
 * throw SessionNotFoundError when it is missing. ApplyOption reads and writes settings by name and
 * passes unknown names to the base class.
 */
using System;
using System.Collections;
using System.Net.Sockets;

namespace Asn1Codec
{
  using Support;

  /// <summary>
  /// Control-channel server. It keeps the user list, builds an FtpSession per client, sends the
  /// welcome reply, checks logins, drops idle sessions and passes events to the owner when the
  /// owner implements ISslSessionEvents.
  /// </summary>
  internal class FtpServer : TcpServer
  {
    /// <summary>
    /// Besides naming the session type, the constructor passes this value to SetLocalPort.
    /// </summary>
    public const int SessionTypeCode = 21;
    public const int DataSessionType = 20;
    public const int EvaluationExpiredCode = 990;
    /// <summary>
    /// Codes 200 to 210 are thrown in MailException or reported as status codes. 202 is also the
    /// literal code thrown by SetNoDelayValue, and 204 is the literal code DataConnection sets when
    /// an in-memory send fails.
    /// </summary>
    public const int UserExistsError = 200;
    public const int UserNotFoundError = 201;
    public const int SessionNotFoundError = 202;
    public const int ConnectionNotReadyError = 203;
    public const int SendDataError = 204;
    public const int ReadFileError = 205;
    public const int WriteFileError = 206;
    public const int PassiveModeError = 207;
    public const int IdleTimeoutError = 208;
    public const int ConnectionLimitError = 209;
    public const int ServerBusyError = 210;

    /// <summary>
    /// Starts at 0. Zero or a negative value turns the idle scan in WaitBriefly off.
    /// </summary>
    int idleTimeoutSeconds;
    ISslSessionEvents events;
    /// <summary>
    /// Joins the lines of a multi-line welcome reply and is copied into each new session's
    /// LineTerminator.
    /// </summary>
    String lineTerminator = "\r\n";
    /// <summary>
    /// TimeSpan.TicksPerSecond is 10,000,000, so a 30-second idle limit becomes 300,000,000 units
    /// in WaitBriefly.
    /// </summary>
    private const long TimeUnitsPerSecond = TimeSpan.TicksPerSecond;
    String serverId = "";
    String welcomeMessage = "BribeNex! FTPServer 2020";
    /// <summary>
    /// At login this root is given to unknown users and to known users whose stored path is empty.
    /// </summary>
    String defaultUserRoot = "";
    /// <summary>
    /// At login this fills an empty link name. It can be changed through the DefaultRemoteRootDir
    /// option.
    /// </summary>
    String defaultRemoteRootDir = "/";
    bool allowOverwrite = true;
    bool allowCompression = true;
    bool allowActiveMode = true;
    /// <summary>
    /// The 1 MiB in-buffer and 256 KiB out-buffer sizes are copied to each session in
    /// CreateConnection. A change therefore reaches only sessions created after it.
    /// </summary>
    int defaultDataInBufferSize = 1048576;
    int defaultDataOutBufferSize = 262144;
    /// <summary>
    /// Kept as an unparsed string. The DIPortRange and PassiveModePortRange options both read and
    /// write it.
    /// </summary>
    String passiveModePortRange = "";
    /// <summary>
    /// -1 is the starting value of the connection limit.
    /// </summary>
    int connectionLimit = -1;
    /// <summary>
    /// Holds FileEntry objects in the order they were added. AddUser rejects duplicates, so the
    /// first match FindUser returns is the only one.
    /// </summary>
    ObjectList users = new ObjectList();
    String passiveModeAddress = "";
    /// <summary>
    /// Starts at 30. It is only stored here and exposed through the IncludeFiletimeAge option.
    /// </summary>
    int includeFiletimeAge = 30;

    /// <summary>
    /// The owner becomes the event target only when it implements ISslSessionEvents. Otherwise
    /// events stays null and every Raise method returns without doing anything.
    /// </summary>
    public FtpServer(Object owner, Object syncObject)
      : base(owner, syncObject)
    {
      if (owner is ISslSessionEvents)
      {
        this.events = (ISslSessionEvents)owner;
      }
      // The default listening port is 21.
      base.SetLocalPort(SessionTypeCode);
      // A level of 2 passes the level-1 check in LogInfo, so info messages are raised from the
      // start.
      this.logLevel = 2;
    }

    public String GetWelcomeMessage()
    {
      return welcomeMessage;
    }

    public String GetDefaultUserRoot()
    {
      return defaultUserRoot;
    }

    public String GetDefaultRemoteRootDir()
    {
      return defaultRemoteRootDir;
    }

    public bool IsAllowOverwrite()
    {
      return allowOverwrite;
    }

    public bool IsAllowCompression()
    {
      return allowCompression;
    }

    public bool IsAllowActiveMode()
    {
      return allowActiveMode;
    }

    public ObjectList GetUserList()
    {
      return users;
    }

    public String GetPassiveModePortRange()
    {
      return passiveModePortRange;
    }

    public int GetConnectionLimit()
    {
      return connectionLimit;
    }

    public String GetPassiveModeAddress()
    {
      return passiveModeAddress;
    }

    public int GetIdleTimeoutSeconds()
    {
      return idleTimeoutSeconds;
    }

    public void SetWelcomeMessage(String message)
    {
      welcomeMessage = message;
    }

    public void SetDefaultUserRoot(String root)
    {
      defaultUserRoot = root;
    }

    public void SetAllowOverwrite(bool allow)
    {
      allowOverwrite = allow;
    }

    public void SetAllowCompression(bool allow)
    {
      allowCompression = allow;
    }

    public void SetAllowActiveMode(bool allow)
    {
      allowActiveMode = allow;
    }

    public void SetPassiveModePortRange(String range)
    {
      passiveModePortRange = range;
    }

    public void SetConnectionLimit(int limit)
    {
      // Held under syncRoot so the change does not race connection accepts that read the limit.
      lock (this.syncRoot)
      {
        connectionLimit = limit;
      }
    }

    public void SetPassiveModeAddress(String address)
    {
      passiveModeAddress = address;
    }

    public void SetIdleTimeoutSeconds(int seconds)
    {
      idleTimeoutSeconds = seconds;
    }

    public String GetServerId()
    {
      return serverId;
    }

    public void SetServerId(String id)
    {
      serverId = id;
    }

    public int GetIncludeFiletimeAge()
    {
      return includeFiletimeAge;
    }

    public void SetIncludeFiletimeAge(int age)
    {
      includeFiletimeAge = age;
    }

    /// <summary>
    /// New sessions get this value through SetTimeoutCount in CreateConnection. A change applies
    /// only to sessions created afterwards.
    /// </summary>
    public override void SetNoDelayValue(int value)
    {
      if (value <= 0)
      {
        // Zero or a negative value is rejected with code 202.
        throw new MailException(202, "DefaultTimeout must be a positive value.");
      }
      base.SetNoDelayValue(value);
    }

    public void AddUser(String userName, String password, String rootDir, String homeDir, int permissions)
    {
      // The existence check and the Add below are not under a lock, so duplicate rejection holds
      // only when callers do not add the same name at once.
      FileEntry user = this.FindUser(userName);
      if (user != null)
      {
        // User names must be unique, compared exactly and case-sensitively. A duplicate throws
        // UserExistsError.
        throw new MailException(UserExistsError, "The user \"" + userName + "\" already exists.");
      }
      user = new FileEntry(userName, password, rootDir, homeDir, permissions);
      // Linking the entry to this server gives the user a file-system owner. RemoveUser clears
      // this link again.
      user.SetFileSystem(this);
      users.Add(user);
    }

    public void RemoveUser(String userName)
    {
      FileEntry user = this.FindUser(userName);
      if (user == null)
      {
        throw new MailException(UserNotFoundError, "The user \"" + userName + "\" does not exist.");
      }
      users.Remove(user);
      // The link back to the server is cleared so the removed entry no longer refers to it.
      user.SetFileSystem(null);
    }

    /// <summary>
    /// Adds one entry to the listing of the session with this id. Each call adds one file or
    /// directory.
    /// </summary>
    public void SetFileInfo(String connectionId, String fileName, long fileSize, String fileTime, bool isDir, int permissions, String owner)
    {
      FtpSession session = this.GetSession(connectionId);
      if (session == null)
      {
        throw new MailException(SessionNotFoundError, "The FTP connection \"" + connectionId + "\" does not exist.");
      }
      session.AddListingEntry(fileName, fileSize, fileTime, isDir, permissions, owner);
    }

    /// <summary>
    /// Hands the session the source stream for a download. The session is looked up by id exactly
    /// as in the methods nearby.
    /// </summary>
    public void AttachSendStream(String connectionId, StreamAdapter stream)
    {
      FtpSession session = this.GetSession(connectionId);
      if (session == null)
      {
        throw new MailException(SessionNotFoundError, "The FTP connection \"" + connectionId + "\" does not exist.");
      }
      session.SetDownloadStream(stream);
    }

    /// <summary>
    /// Hands the session the sink stream for an upload, such as a LocalFileStream.
    /// </summary>
    public void AttachReceiveStream(String connectionId, StreamAdapter stream)
    {
      FtpSession session = this.GetSession(connectionId);
      if (session == null)
      {
        throw new MailException(SessionNotFoundError, "The FTP connection \"" + connectionId + "\" does not exist.");
      }
      session.SetUploadStream(stream);
    }

    /// <summary>
    /// Called directly by the owner and also by the idle scan in WaitBriefly.
    /// </summary>
    public void DisconnectSession(String connectionId)
    {
      FtpSession session = this.GetSession(connectionId);
      if (session == null)
      {
        throw new MailException(SessionNotFoundError, "The FTP connection \"" + connectionId + "\" does not exist.");
      }
      session.HandleServerDisconnect();
    }

    /// <summary>
    /// The check is strict. With a 60-second limit, a session last active 61 seconds ago is
    /// disconnected, and one at exactly 60 seconds is kept.
    /// </summary>
    public override void WaitBriefly()
    {
      if (idleTimeoutSeconds > 0)
      {
        // A copy of the connection table is scanned, because disconnecting below can change the
        // live table.
        IEnumerator keys = SystemUtil.GetDictionaryKeyEnumerator((Hashtable)Connections.Clone());
        long now = ArrayUtil.GetTicks();
        // The idle limit is turned into timestamp units so it can be compared with last-activity
        // ticks.
        long timeout = (long)idleTimeoutSeconds * TimeUnitsPerSecond;
        ObjectList idleIds = new ObjectList();
        while (keys.MoveNext())
        {
          String key = keys.Current.ToString();
          // The cast of the table is a snapshot, so a connection that closed after it may come
          // back null and is skipped.
          FtpSession session = this.GetSession(key);
          if (session != null)
          {
            if (now - session.GetLastActivityTicks() > timeout)
            {
              // Ids are collected first and disconnected afterwards, so the scan never disconnects
              // while it is still enumerating.
              idleIds.Add(key);
            }
          }
        }
        for (int i = 0; i < idleIds.GetCount(); i++)
        {
          String connectionId = (String)idleIds.GetItem(i);
          // The log entry is raised before the disconnect, so the owner sees why the session is
          // ending.
          LogInfo(connectionId, "The FTP connection '" + connectionId + "' has been idle for '" + idleTimeoutSeconds + "' seconds and will be disconnected.");
          DisconnectSession(connectionId);
        }
      }
      base.WaitBriefly();
    }

    /// <summary>
    /// Returns true only when accept[0] is still true after the login event has run. On success the
    /// session keeps a per-login copy of the user, and on failure it keeps no user.
    /// </summary>
    public bool LoginUser(FtpSession session, String userName, String password)
    {
      // A one-element array works as an out parameter, so the login handler can overwrite the
      // password result.
      bool[] accept = new bool[1]{false};
      FileEntry entry = null;
      FileEntry user = this.FindUser(userName);
      if (user != null)
      {
        // A copy is used, so changes at login such as the root and home dir do not alter the
        // stored user.
        entry = user.CopyEntry();
        // A known user's password is checked against GetOwnerGroup. The login handler may still
        // change accept.
        accept[0] = user.GetOwnerGroup().Equals(password);
      }
      else
      {
        // An unknown user is rejected unless the login handler sets accept. It gets the default
        // root and permissions 65535.
        entry = new FileEntry(userName, password, this.defaultUserRoot, "", 65535);
      }
      // The stored root may be empty. In that case the server-wide default root applies, so a
      // rooted path is always set before the event.
      if (CodecUtilities.IsNullOrEmpty(entry.GetPath()))
      {
        entry.SetPath(this.defaultUserRoot);
      }
      if (CodecUtilities.IsNullOrEmpty(entry.GetLinkName()))
      {
        entry.SetLinkName(this.defaultRemoteRootDir);
      }
      entry.SetFileSystem(this);
      // The user is set before the event so the session already holds it while the handler runs.
      // The else branch below clears it if the login is refused.
      session.SetCurrentUser(entry);
      // These one-element arrays are out parameters, so the handler can replace the root or home
      // dir.
      string[] rootDir = new string[1] { entry.GetPath() };
      string[] homeDir = new string[1] { entry.GetHomePath() };
      // The handler receives accept already set by the password check and may change it to either
      // value.
      this.RaiseLoginEvent(session.GetConnectionId2(), session.GetRenameFrom(), session.GetMaxConnections(), userName, password, rootDir, homeDir, accept);
      if (accept[0])
      {
        // An empty reply from the handler keeps the value that is already set.
        if (!CodecUtilities.IsNullOrEmpty(rootDir[0]))
        {
          entry.SetPath(rootDir[0]);
        }
        if (!CodecUtilities.IsNullOrEmpty(homeDir[0]))
        {
          entry.SetHomePath(homeDir[0]);
        }
        // Logs the final root, which may have come from the handler, and then the logon with the
        // client's IP.
        LogInfo(session.GetConnectionId2(), "Set the root directory to \"" + entry.GetPath() + "\".");
        LogInfo(session.GetConnectionId2(), "User " + entry.GetOwner() + " logged on from IP address " + session.GetRemoteHostIp() + ".");
      }
      else
      {
        // On rejection the session keeps no user, so a later check sees it as not logged in.
        session.SetCurrentUser(null);
      }
      return accept[0];
    }

    /// <summary>
    /// Each session takes a copy of the current settings when it is accepted. Changing a server
    /// setting later does not update sessions that already exist.
    /// </summary>
    protected internal override TcpClientControl CreateConnection(Socket socket, string connectionId)
    {
      FtpSession session = new FtpSession(this, socket, syncRoot, connectionId);
      session.SetTimeoutCount(this.GetNoDelayValue());
      session.LineTerminator = this.lineTerminator;
      // Remote address and port are stored through SetRenameFrom and SetMaxConnections. They are
      // read back the same way for the login event.
      session.SetRenameFrom(SystemUtil.GetRemoteAddress(socket));
      session.SetMaxConnections(SystemUtil.GetRemotePort(socket));
      session.SetLocalHost(this.GetLocalHost());
      session.SetReadBufferSize(this.defaultDataInBufferSize);
      session.SetWriteBufferSize(this.defaultDataOutBufferSize);
      session.SetConnectionTimeout(this.GetConnectionTimeout());
      session.SetMaskSensitive(this.GetMaskSensitive());
      session.SetConnectionId(connectionId);
      session.SetConnectionSettings(this.ConnectionSettings);
      return session;
    }

    /// <summary>
    /// The accept array is passed straight to the owner. When the owner has no event interface,
    /// accept keeps whatever value the caller put in it.
    /// </summary>
    protected internal override void OnConnectionRequest(string address, int port, bool[] accept)
    {
      this.RaiseAcceptEvent(address, port, accept);
    }

    /// <summary>
    /// Raises the connect event first, then sends the greeting only when the connect succeeded.
    /// </summary>
    protected internal override void OnConnected(string connectionId, int statusCode, string description)
    {
      FtpSession session = this.GetSession(connectionId);
      this.RaiseConnectEvent(session.GetConnectionId2());
      // When TLS is already active on connect, no greeting is sent here.
      if (statusCode == 0 && !session.IsTlsActive())
      {
        if (welcomeMessage.Contains("\r") || welcomeMessage.Contains("\n"))
        {
          // Line breaks are normalised to \n. For "Hi\r\nThere" the reply is "220-Hi" + terminator
          // + "220 There", a multi-line reply.
          string[] lines = CodecUtilities.SplitByAnyChar(welcomeMessage.Replace(LineTerminator, "\n").Replace('\r', '\n'), "\n", false, true);
          String response = "";
          // Every line but the last gets a "220-" prefix and the terminator. The last line gets
          // "220 " and no terminator here, which closes the reply.
          for (int i = 0; i < lines.Length - 1; i++)
          {
            response += "220-" + lines[i] + lineTerminator;
          }
          response += "220 " + lines[lines.Length - 1];
          // -1 sends the text as built, with no separate code prefix.
          session.SendResponse(-1, response);
        }
        else
        {
          session.SendResponse(220, welcomeMessage);
        }
      }
    }

    /// <summary>
    /// The log message shows whether a logged-in user left or a client disconnected before logging
    /// in, using the session's current user.
    /// </summary>
    protected internal override void OnDisconnected(string connectionId, int statusCode, string description)
    {
      FtpSession session = this.GetSession(connectionId);
      LogInfo(session.GetConnectionId2(), (session.GetCurrentUser() == null ? "TCP client disconnected. IP address " : "User " + session.GetCurrentUser().GetOwner() + " logged off. IP address ") + session.GetRemoteHostIp() + ".");
      this.RaiseDisconnectEvent(session.GetConnectionId2());
    }

    /// <summary>
    /// Queries return the current value as a string, with booleans as "True" or "False". Sets fall
    /// through to the empty return at the end. Names that match no branch are handled by
    /// base.ApplyOption.
    /// </summary>
    protected internal override string ApplyOption(PropertyRequest request)
    {
      if (request.Matches("DefaultDIInBufferSize"))
      {
        if (request.IsQuery())
        {
          return defaultDataInBufferSize + "";
        }
        // The new size applies only to sessions created later through CreateConnection.
        defaultDataInBufferSize = request.GetInt();
      }
      else if (request.Matches("DefaultDIOutBufferSize"))
      {
        if (request.IsQuery())
        {
          return defaultDataOutBufferSize + "";
        }
        defaultDataOutBufferSize = request.GetInt();
      }
      else if (request.Matches("DefaultRemoteRootDir"))
      {
        if (request.IsQuery())
        {
          return GetDefaultRemoteRootDir();
        }
        defaultRemoteRootDir = request.GetValue();
      }
      else if (request.Matches("RemoteRootDir"))
      {
        // For RemoteRootDir the request key is the connection id. An unknown session or a user who
        // is not logged in is ignored and gives an empty string.
        String connectionId = request.GetConnectionId();
        FtpSession session = this.GetSession(connectionId);
        if (session != null)
        {
          if (session.GetCurrentUser() != null)
          {
            if (request.IsQuery())
            {
              return session.GetCurrentUser().GetLinkName();
            }
            // This changes the remote root of that logged-in user's copy only. The stored user and
            // defaultRemoteRootDir stay as they were.
            session.GetCurrentUser().SetLinkName(request.GetValue());
          }
        }
      }
      else if (request.Matches("AllowActiveMode"))
      {
        if (request.IsQuery())
        {
          if (!IsAllowActiveMode())
          {
            return "False";
          }
          else
          {
            return "True";
          }
        }
        SetAllowActiveMode(request.GetBool());
      }
      else if (request.Matches("AllowOverwrite"))
      {
        if (request.IsQuery())
        {
          if (!IsAllowOverwrite())
          {
            return "False";
          }
          else
          {
            return "True";
          }
        }
        SetAllowOverwrite(request.GetBool());
      }
      else if (request.Matches("AllowCompression"))
      {
        if (request.IsQuery())
        {
          if (!IsAllowCompression())
          {
            return "False";
          }
          else
          {
            return "True";
          }
        }
        SetAllowCompression(request.GetBool());
      }
      else if (request.Matches("WelcomeMessage"))
      {
        if (request.IsQuery())
        {
          return GetWelcomeMessage();
        }
        SetWelcomeMessage(request.GetValue());
      }
      else if (request.Matches("ConnectionBacklog"))
      {
        if (request.IsQuery())
        {
          return GetBacklog() + "";
        }
        // The backlog is handled by the base class. Here it is only made reachable as the
        // ConnectionBacklog option.
        this.SetBacklog(request.GetInt());
      }
      else if (request.Matches("DefaultConnectionTimeout"))
      {
        if (request.IsQuery())
        {
          return GetConnectionTimeout() + "";
        }
        this.SetConnectionTimeout(request.GetInt());
      }
      else if (request.Matches("IncludeFiletimeAge"))
      {
        if (request.IsQuery())
        {
          return GetIncludeFiletimeAge() + "";
        }
        SetIncludeFiletimeAge(request.GetInt());
      }
      else if (request.Matches("DIPortRange") || request.Matches("PassiveModePortRange"))
      {
        if (request.IsQuery())
        {
          return GetPassiveModePortRange();
        }
        SetPassiveModePortRange(request.GetValue());
      }
      else if (request.Matches("PassiveModeAddress"))
      {
        if (request.IsQuery())
        {
          return GetPassiveModeAddress();
        }
        SetPassiveModeAddress(request.GetValue());
      }
      else
      {
        return base.ApplyOption(request);
      }
      // A set returns an empty string.
      return "";
    }

    /// <summary>
    /// The connection object is cast to FtpSession, so this relies on CreateConnection having built
    /// every connection.
    /// </summary>
    private FtpSession GetSession(String connectionId)
    {
      return (FtpSession)this.GetConnection(connectionId);
    }

    /// <summary>
    /// A session matches when both its user's owner and owner group equal the given user's. The
    /// first match in the snapshot's hash order is returned, so which one comes back among several
    /// sessions is not fixed.
    /// </summary>
    public FtpSession FindSessionByUser(FileEntry user)
    {
      IEnumerator keys = SystemUtil.GetDictionaryKeyEnumerator((Hashtable)Connections.Clone());
      while (keys.MoveNext())
      {
        Object key = keys.Current;
        FtpSession session = this.GetSession((String)key);
        if (session != null && session.GetCurrentUser() != null && session.GetCurrentUser().GetOwner().Equals(user.GetOwner()) && session.GetCurrentUser().GetOwnerGroup().Equals(user.GetOwnerGroup()))
        {
          return session;
        }
      }
      return null;
    }

    public FileEntry FindUser(String userName)
    {
      for (int i = 0; i < users.GetCount(); i++)
      {
        FileEntry user = (FileEntry)users.GetItem(i);
        // Exact, case-sensitive match. The first entry found wins.
        if (user.GetOwner().Equals(userName))
        {
          return user;
        }
      }
      return null;
    }

    /// <summary>
    /// Messages go to the owner as level 1 with type "Info". Nothing is sent when the log level is
    /// below 1.
    /// </summary>
    private void LogInfo(String connectionId, String message)
    {
      // Info messages go out only at log level 1 or higher.
      if (GetLogLevel() >= 1)
      {
        RaiseLogEvent(connectionId, 1, message, "Info");
      }
    }

    /// <summary>
    /// Error reports go to the owner through RequestChallenge and are dropped when there is no
    /// event target.
    /// </summary>
    protected internal override void OnError(String connectionId, int errorCode, string description)
    {
      if (events != null)
      {
        // Each Raise method sends its event to the ISslSessionEvents member named at its call and
        // does nothing when the owner lacks that interface.
        events.RequestChallenge(connectionId,errorCode,description);
      }
    }

    public void RaiseLogEvent(String connectionId, int logLevel, String message, String logType)
    {
      if (events != null)
      {
        events.SendChallenge(connectionId,logLevel,message,logType);
      }
    }

    public void RaiseStatusEvent(String connectionId, int code, String message)
    {
      if (events != null)
      {
        events.RespondChallenge(connectionId,code,message);
      }
    }

    public void RaiseCommandEvent(String connectionId, String command, String parameters, String[] replyText)
    {
      if (events != null)
      {
        events.ListCerts(connectionId,command,parameters,replyText);
      }
    }

    public void RaiseFileListEvent(String connectionId, String path, String listType, bool isDone, int[] errorCode, String[] errorText)
    {
      if (events != null)
      {
        events.VerifyCert(connectionId,path,listType,isDone,errorCode,errorText);
      }
    }

    public void RaiseDirectoryEvent(String connectionId, String path, bool isDone, int[] errorCode, String[] errorText)
    {
      if (events != null)
      {
        events.ValidateChain(connectionId,path,isDone,errorCode,errorText);
      }
    }

    public void RaiseFileEvent(String connectionId, String path, String parameters, bool isDone, string[] fileName, string[] fileTime, int[] errorCode, string[] errorText)
    {
      if (events != null)
      {
        events.BuildChain(connectionId,path,parameters,isDone,fileName,fileTime,errorCode,errorText);
      }
    }

    public void RaiseDeleteEvent(String connectionId, String path, bool isDone, int[] errorCode, String[] errorText)
    {
      if (events != null)
      {
        events.CheckRevocation(connectionId,path,isDone,errorCode,errorText);
      }
    }

    public void RaiseRenameEvent(String connectionId, String path, bool isDone, int[] errorCode, String[] errorText)
    {
      if (events != null)
      {
        events.ReadCert(connectionId,path,isDone,errorCode,errorText);
      }
    }

    public void RaiseUploadEvent(String connectionId, String path, long fileSize, bool isDone, String[] localFile, int[] errorCode, String[] errorText)
    {
      if (events != null)
      {
        events.WriteCert(connectionId,path,fileSize,isDone,localFile,errorCode,errorText);
      }
    }

    public void RaiseAppendEvent(String connectionId, String path, bool isDone, String[] localFile, int[] errorCode, String[] errorText)
    {
      if (events != null)
      {
        events.ExportKey(connectionId,path,isDone,localFile,errorCode,errorText);
      }
    }

    public void RaiseMakeDirEvent(String connectionId, String path, bool isDone, String[] localFile, int[] errorCode, String[] errorText)
    {
      if (events != null)
      {
        events.ImportKey(connectionId,path,isDone,localFile,errorCode,errorText);
      }
    }

    public void RaiseRemoveDirEvent(String connectionId, String path, String parameters, bool isDone, int[] errorCode, string[] errorText)
    {
      if (events != null)
      {
        events.SignData(connectionId,path,parameters,isDone,errorCode,errorText);
      }
    }

    public void RaiseTransferEvent(String connectionId, string path, long fileSize, bool isDone, bool isUpload, bool isAppend, string[] localFile, int[] errorCode, string[] errorText)
    {
      if (events != null)
      {
        events.EncryptData(connectionId,path,fileSize,isDone,isUpload,isAppend,localFile,errorCode,errorText);
      }
    }

    public void RaiseLoginEvent(String connectionId, String remoteHost, int remotePort, String userName, String password, string[] rootDir, string[] homeDir, bool[] accept)
    {
      if (events != null)
      {
        events.DecryptData(connectionId,remoteHost,remotePort,userName,password,rootDir,homeDir,accept);
      }
    }

    public void RaiseConnectEvent(String connectionId)
    {
      if (events != null)
      {
        events.OpenStore(connectionId);
      }
    }

    public void RaiseDisconnectEvent(String connectionId)
    {
      if (events != null)
      {
        events.CloseStore(connectionId);
      }
    }

    public void RaiseAcceptEvent(String address, int port, bool[] accept)
    {
      if (events != null)
      {
        events.ListKeys(address,port,accept);
      }
    }

    public void RaiseFileOperationEvent(String connectionId, String description, int code)
    {
      if (events != null)
      {
        events.CreateKey(connectionId,description,code);
      }
    }

    public void RaiseDataEvent(String connectionId, string path, int direction, long bytesTransferred, byte[] data)
    {
      if (events != null)
      {
        events.DeleteKey(connectionId,path,direction,bytesTransferred,data);
      }
    }

    public void RaiseTextEvent(String connectionId, string description, int code, int direction, string text)
    {
      if (events != null)
      {
        events.RenewKey(connectionId,description,code,direction,text);
      }
    }
  }
}
