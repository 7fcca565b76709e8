// Stand-in RIS server, written for this project because no real Race Information Server can be
// had. It speaks the client's Fmsg framing and protocol messages on a loopback port, keeps its
// state in memory (and, given a data folder, in a file there over a restart) and answers every
// request from it. Used by the program, by the SDK's and the networking part's tests (in-process:
// Start/Stop) and from the command line (Program.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Google.Protobuf;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using VALRAVIA.Fmsg.Networking;
using VALRAVIA.Fmsg.Protocol;
using VALRAVIA.RIS.Protocol;
using VALRAVIA.RIS.Protocol.v1;
using RisRequest = VALRAVIA.RIS.Protocol.RisRequest;

namespace RisStandInServer
{
    public class StandInServer
    {
        /// <summary>Log files are downloaded in blocks of this size.</summary>
        public const int LogBlockSize = 1024 * 1024;

        const string RequestLogName = "requests.log";
        const string StateName = "state.json";

        /// <summary>The state file holds what the answers leave out too (passwords, object types).</summary>
        static readonly JsonSerializerSettings StateSettings = new JsonSerializerSettings { ContractResolver = new WriteAll(), Formatting = Formatting.Indented };

        readonly object _Sync = new object();
        readonly ProtocolTypesResolver _Types = new ProtocolTypesResolver();
        readonly MessageMapper<object, ListenEndPointInfo> _Mapper = new MessageMapper<object, ListenEndPointInfo>(
            name => name,
            (name, dataSet) => name,
            (address, port, nic, certificate, password) => new ListenEndPointInfo
            {
                Address = address, Port = port, NetworkInterfaceCard = nic, SslCertificateFilename = certificate, SslCertificatePassword = password
            });

        readonly Dictionary<string, UserInfo> _Users = new Dictionary<string, UserInfo>();
        readonly Dictionary<string, RoleInfo> _Roles = new Dictionary<string, RoleInfo>();
        readonly Dictionary<string, DataSetState> _DataSets = new Dictionary<string, DataSetState>();
        readonly List<Client> _Clients = new List<Client>();
        readonly List<EventLogEntry> _EventLog = new List<EventLogEntry>();
        readonly ConfigurationInfo _Configuration = new ConfigurationInfo();

        readonly string _DataDirectory;
        string _SavedState;
        TcpListener _Listener;
        Thread _AcceptThread;
        DateTime _StartedAt;
        long _RequestsReceived;
        long _ResponsesSent;
        long _EventsSent;

        /// <param name="logDirectory">Where the request log is written; a new temporary folder when null.</param>
        /// <param name="dataDirectory">
        /// Where users, roles, data sets, schemas, custom objects and the configuration are kept over a
        /// restart: read from there when the file is there, written after each request that changes them.
        /// In memory only when null.
        /// </param>
        public StandInServer(string logDirectory = null, string dataDirectory = null)
        {
            LogDirectory = logDirectory ?? Path.Combine(Path.GetTempPath(), "RisStandInServer-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(LogDirectory);
            _DataDirectory = dataDirectory;
            if (_DataDirectory != null)
            {
                Directory.CreateDirectory(_DataDirectory);
                if (File.Exists(StatePath))
                {
                    _SavedState = File.ReadAllText(StatePath);
                    JsonConvert.PopulateObject(_SavedState, PersistedState, StateSettings);
                }
            }

            _Configuration.FileLocation = LogDirectory;
        }

        /// <summary>The port listened on (the one chosen by the system when Start was given 0).</summary>
        public int Port { get; private set; }

        public string LogDirectory { get; }

        /// <summary>One line a request: time, connection id, user, conversation id, message type.</summary>
        public string RequestLogPath => Path.Combine(LogDirectory, RequestLogName);

        string StatePath => Path.Combine(_DataDirectory, StateName);

        /// <summary>What the data folder keeps; connections, subscriptions, the event log and the counters start afresh.</summary>
        State PersistedState => new State { Users = _Users, Roles = _Roles, DataSets = _DataSets, Configuration = _Configuration };

        /// <summary>
        /// Listens on 127.0.0.1:port (0 picks a free port) and accepts the given user and password
        /// (an administrator). State is kept across Stop and Start of the same instance.
        /// </summary>
        public int Start(int port, string user, string password)
        {
            lock (_Sync)
            {
                _Users[user] = new UserInfo { Identifier = user, Name = user, IsAdministrator = true, Password = password };
                _Listener = new TcpListener(IPAddress.Loopback, port);
                _Listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                _Listener.Start();
                Port = ((IPEndPoint)_Listener.LocalEndpoint).Port;
                _StartedAt = DateTime.UtcNow;
                _Configuration.ListenEndPoints = new[] { new ListenEndPointInfo { Address = IPAddress.Loopback.ToString(), Port = Port } };
                var listener = _Listener;
                _AcceptThread = new Thread(() => Accept(listener)) { IsBackground = true, Name = "RisStandInServer accept" };
                _AcceptThread.Start();
                return Port;
            }
        }

        /// <summary>Stops listening and closes every connection.</summary>
        public void Stop()
        {
            Client[] clients;
            lock (_Sync)
            {
                _Listener?.Stop();
                _Listener = null;
                clients = _Clients.ToArray();
                _Clients.Clear();
            }

            foreach (var client in clients)
            {
                client.Stream.Dispose();
            }

            _AcceptThread?.Join();
        }

        void Accept(TcpListener listener)
        {
            while (true)
            {
                Socket socket;
                try
                {
                    socket = listener.AcceptSocket();
                }
                catch (SocketException)
                {
                    return;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                catch (InvalidOperationException)
                {
                    return;
                }

                var client = new Client { Stream = new FmsgStream() };
                client.Info = new ConnectionInfo
                {
                    Id = client.Stream.Id,
                    ClientIpAddress = socket.RemoteEndPoint.ToString(),
                    ServerIpAddress = socket.LocalEndPoint.ToString(),
                    ConnectedAt = DateTime.UtcNow,
                    AddressFamily = socket.AddressFamily,
                    ProtocolType = socket.ProtocolType,
                    SocketType = socket.SocketType,
                    Ttl = socket.Ttl
                };
                client.Stream.MessageReceived += (sender, e) => Receive(client);
                client.Stream.StateChanged += (sender, e) => StreamStateChanged(client, e.State);
                client.Stream.MessageSent += (sender, e) => MessageSent(client, e.Message);
                lock (_Sync)
                {
                    _Clients.Add(client);
                    SendToTrackers(ClientConnected(client));
                }

                try
                {
                    client.Stream.Connect(socket, new ConnectionInformation());
                }
                catch (InvalidOperationException)
                {
                    // Closed by the client before it was taken on.
                    StreamStateChanged(client, FmsgStreamState.Disconnected);
                }
            }
        }

        void StreamStateChanged(Client client, FmsgStreamState state)
        {
            if (state != FmsgStreamState.Disconnected && state != FmsgStreamState.DisconnectedEndPoint && state != FmsgStreamState.Error)
            {
                return;
            }

            // Raised while the stream holds its own locks; the server's lock is taken elsewhere.
            ThreadPool.QueueUserWorkItem(_ => RemoveClient(client, state));
        }

        void RemoveClient(Client client, FmsgStreamState state)
        {
            lock (_Sync)
            {
                if (!_Clients.Remove(client))
                {
                    return;
                }

                if (!client.LoggedOut)
                {
                    AddEvent(EventLevel.Warning, $"Connection {client.Info.Id} from {client.Info.ClientIpAddress} closed without logout ({state}).");
                }

                SendToTrackers(new ClientDisconnectedEvent { ClientId = client.Info.Id });
            }
        }

        void MessageSent(Client client, FmsgMessage message)
        {
            if (message == client.CloseAfter)
            {
                ThreadPool.QueueUserWorkItem(_ => client.Stream.Dispose());
            }
        }

        void Receive(Client client)
        {
            IEnumerable<FmsgMessage> messages;
            try
            {
                messages = client.Stream.ReceiveAll();
            }
            catch (InvalidOperationException)
            {
                return;
            }

            foreach (var message in messages)
            {
                lock (_Sync)
                {
                    Handle(client, message);
                }
            }
        }

        void Handle(Client client, FmsgMessage fmsgMessage)
        {
            _RequestsReceived++;
            RisRequest request;
            try
            {
                request = MessageFactory.CreateRisRequestMessage(fmsgMessage.Data);
            }
            catch (InvalidProtocolBufferException exception)
            {
                // Without a conversation id there is nobody to answer.
                AddEvent(EventLevel.Error, $"Unreadable request {fmsgMessage.MessageType} from {client.Info.Id}: {exception.Message}");
                return;
            }

            File.AppendAllText(RequestLogPath, $"{DateTime.UtcNow:o} {client.Info.Id} {client.Info.Username} {request.ConversationId} {request.MessageType}{Environment.NewLine}");

            IMessage reply;
            try
            {
                var message = ReadMessage(request);
                var dataJson = Answer(client, message);
                if (_Types.QueryMessageTypes.Contains(message.GetType()))
                {
                    reply = new QueryResponse { ConversationId = request.ConversationId, DataJson = dataJson };
                }
                else
                {
                    reply = new CommandResponse { ConversationId = request.ConversationId, DataJson = dataJson };
                }
            }
            catch (RequestException exception)
            {
                reply = new ExceptionResponse { ConversationId = request.ConversationId, IsInternalError = false, Code = exception.Code, Message = exception.Message };
            }
            catch (Exception exception)
            {
                AddEvent(EventLevel.Error, $"{request.MessageType} failed: {exception.Message}");
                reply = new ExceptionResponse { ConversationId = request.ConversationId, IsInternalError = true, Code = "InternalError", Message = exception.Message };
            }

            var fmsgReply = ToFmsgMessage(reply);
            if (reply is CommandResponse && client.LoggedOut)
            {
                client.CloseAfter = fmsgReply;
            }

            if (client.Stream.TrySend(fmsgReply))
            {
                _ResponsesSent++;
            }

            if (reply is CommandResponse && _DataDirectory != null)
            {
                SaveState();
            }
        }

        /// <summary>Writes the state file when the state differs from the one last read or written.</summary>
        void SaveState()
        {
            var json = JsonConvert.SerializeObject(PersistedState, StateSettings);
            if (json == _SavedState)
            {
                return;
            }

            // Written aside and moved over the old file, so a stop halfway leaves the old file whole.
            var written = StatePath + ".new";
            File.WriteAllText(written, json);
            if (File.Exists(StatePath))
            {
                File.Replace(written, StatePath, null);
            }
            else
            {
                File.Move(written, StatePath);
            }

            _SavedState = json;
        }

        IMessage ReadMessage(RisRequest request)
        {
            var known = _Types.CommandMessageTypes.Concat(_Types.QueryMessageTypes)
                .Any(type => $"{type.Namespace}.{type.Name}" == request.MessageType);
            if (!known)
            {
                throw new RequestException("NotSupported", $"{request.MessageType} is not a request this server handles.");
            }

            return (IMessage)MessageFactory.CreateProtocolMessage(request.MessageType, request.Message);
        }

        /// <summary>Carries out one request and returns the DataJson of its reply.</summary>
        string Answer(Client client, IMessage message)
        {
            if (message is LoginCommand login)
            {
                var user = _Users.Values.FirstOrDefault(u => u.Name == login.Username);
                if (user == null || user.Password != login.Password)
                {
                    AddEvent(EventLevel.Warning, $"Login as '{login.Username}' from {client.Info.ClientIpAddress} refused.");
                    throw new RequestException("AuthenticationFailed", $"Authentication failed for user '{login.Username}'.");
                }

                client.LoggedIn = true;
                client.Info.Username = login.Username;
                client.Info.Name = login.ClientName;
                client.Info.Description = login.ClientDescription;
                SendToTrackers(new ClientLoggedInEvent { ClientId = client.Info.Id, Name = login.ClientName, Description = login.ClientDescription, Username = login.Username });
                return "";
            }

            if (!client.LoggedIn)
            {
                throw new RequestException("NotConnectedOrAuthenticated", "Log in first.");
            }

            switch (message)
            {
                case LogoutCommand _:
                    client.LoggedIn = false;
                    client.LoggedOut = true;
                    return "";

                case PingQuery ping:
                    if (ping.Type == PingQuery.Types.PingType.RaceInformationServerException)
                    {
                        throw new RequestException("RaceInformationServerException", $"Ping asked for an error: {ping.Message}");
                    }

                    if (ping.Type == PingQuery.Types.PingType.InternalErrorException)
                    {
                        throw new InvalidOperationException($"Ping asked for an internal error: {ping.Message}");
                    }

                    return JsonConvert.SerializeObject(string.IsNullOrEmpty(ping.Message) ? "pong" : ping.Message);

                // Users and roles
                case CreateUserCommand create:
                    if (_Users.ContainsKey(create.Identifier))
                    {
                        throw new RequestException("UserAlreadyExists", $"User identified by {create.Identifier} already exists.");
                    }

                    var newUser = new UserInfo();
                    _Mapper.CopyProperties(create, newUser);
                    _Users[create.Identifier] = newUser;
                    return "";
                case ModifyUserCommand modify:
                    GetUser(modify.Identifier).Name = modify.Name;
                    return "";
                case DeleteUserCommand delete:
                    GetUser(delete.Identifier);
                    _Users.Remove(delete.Identifier);
                    return "";
                case ChangePasswordCommand change:
                    GetUser(change.UserIdentifier).Password = change.Password;
                    return "";
                case ChangeMyPasswordCommand changeMine:
                    var me = _Users.Values.FirstOrDefault(u => u.Name == client.Info.Username)
                             ?? throw new RequestException("UserNotFound", $"There is no user named {client.Info.Username}.");
                    me.Password = changeMine.Password;
                    return "";
                case AssignRolesToUserCommand assign:
                    var assignTo = GetUser(assign.UserIdentifier);
                    assignTo.RoleIdentifiers = assignTo.RoleIdentifiers.Union(assign.RoleIdentifiers.Select(id => GetRole(id).Identifier)).ToArray();
                    return "";
                case RevokeRolesFromUserCommand revoke:
                    var revokeFrom = GetUser(revoke.UserIdentifier);
                    revokeFrom.RoleIdentifiers = revokeFrom.RoleIdentifiers.Except(revoke.RoleIdentifiers).ToArray();
                    return "";
                case PromoteToAdministratorCommand promote:
                    GetUser(promote.UserIdentifier).IsAdministrator = true;
                    return "";
                case DemoteToNormalUserCommand demote:
                    GetUser(demote.UserIdentifier).IsAdministrator = false;
                    return "";
                case UsersQuery _:
                    return JsonConvert.SerializeObject(_Users.Values);
                case CreateRoleCommand createRole:
                    if (_Roles.ContainsKey(createRole.Identifier))
                    {
                        throw new RequestException("RoleAlreadyExists", $"Role identified by {createRole.Identifier} already exists.");
                    }

                    _Roles[createRole.Identifier] = new RoleInfo { Identifier = createRole.Identifier, Name = createRole.Name, Permissions = ToPermissions(createRole.Permissions) };
                    return "";
                case ModifyRoleCommand modifyRole:
                    var role = GetRole(modifyRole.Identifier);
                    role.Name = modifyRole.Name;
                    role.Permissions = ToPermissions(modifyRole.Permissions);
                    return "";
                case DeleteRoleCommand deleteRole:
                    GetRole(deleteRole.Identifier);
                    _Roles.Remove(deleteRole.Identifier);
                    foreach (var user in _Users.Values)
                    {
                        user.RoleIdentifiers = user.RoleIdentifiers.Where(id => id != deleteRole.Identifier).ToArray();
                    }

                    return "";
                case AllRolesQuery _:
                    return JsonConvert.SerializeObject(_Roles.Values);

                // Data sets, schemas and custom objects
                case CreateDataSetCommand createDataSet:
                    var identifier = string.IsNullOrEmpty(createDataSet.Identifier) ? Guid.NewGuid().ToString() : createDataSet.Identifier;
                    if (_DataSets.ContainsKey(identifier))
                    {
                        throw new RequestException("DataSetAlreadyExists", $"DataSet identified by {identifier} already exists.");
                    }

                    var dataSet = new DataSetState();
                    _Mapper.CopyProperties(createDataSet, dataSet.Info);
                    dataSet.Info.Identifier = identifier;
                    _DataSets[identifier] = dataSet;
                    return JsonConvert.SerializeObject(identifier);
                case ModifyDataSetCommand modifyDataSet:
                    _Mapper.CopyProperties(modifyDataSet, GetDataSet(modifyDataSet.Identifier).Info);
                    return "";
                case DeleteDataSetCommand deleteDataSet:
                    GetDataSet(deleteDataSet.Identifier);
                    _DataSets.Remove(deleteDataSet.Identifier);
                    foreach (var other in _Clients)
                    {
                        other.Subscriptions.Remove(deleteDataSet.Identifier);
                    }

                    return "";
                case AllDataSetsQuery _:
                    return JsonConvert.SerializeObject(_DataSets.Values.Select(d => d.Info));
                case RegisterJsonSchemaCommand register:
                    GetDataSet(register.DataSetIdentifier).Schemas[register.CustomObjectType] = register.JsonSchema;
                    return "";
                case JsonSchemaQuery schemaQuery:
                    // An unknown data set or type has no schema: an empty answer, never an error.
                    return _DataSets.TryGetValue(schemaQuery.DataSetIdentifier, out var schemaSet)
                           && schemaSet.Schemas.TryGetValue(schemaQuery.CustomObjectType, out var schema)
                        ? schema
                        : "";
                case CreateCustomObjectCommand createObject:
                    return Store(createObject.DataSetIdentifier, createObject.Type, createObject.Identifier, createObject.ObjectJson, true);
                case ModifyCustomObjectCommand modifyObject:
                    return Store(modifyObject.DataSetIdentifier, modifyObject.Type, modifyObject.Identifier, modifyObject.ObjectJson, false);
                case DeleteCustomObjectCommand deleteObject:
                    var deleteFrom = GetDataSet(deleteObject.DataSetIdentifier);
                    deleteFrom.Objects.Remove(GetObject(deleteFrom, deleteObject.Type, deleteObject.Identifier));
                    SendToSubscribers(deleteObject.DataSetIdentifier, new CustomObjectDeletedEvent
                    {
                        Identifier = deleteObject.Identifier, DataSetIdentifier = deleteObject.DataSetIdentifier, Type = deleteObject.Type
                    });
                    return "";
                case CustomObjectsQuery objectsQuery:
                    var page = GetDataSet(objectsQuery.DataSetIdentifier).Objects
                        .Where(o => o.Type == objectsQuery.Type && o.SequenceNumber > objectsQuery.FromSequenceNumber)
                        .OrderBy(o => o.SequenceNumber);
                    return JsonConvert.SerializeObject(objectsQuery.MaxResults > 0 ? page.Take(objectsQuery.MaxResults) : page);
                case CustomObjectsCountQuery countQuery:
                    return JsonConvert.SerializeObject(GetDataSet(countQuery.DataSetIdentifier).Objects.Count(o => o.Type == countQuery.Type));
                case CustomObjectQuery objectQuery:
                    return JsonConvert.SerializeObject(GetObject(GetDataSet(objectQuery.DataSetIdentifier), objectQuery.Type, objectQuery.Identifier));
                case CustomObjectTypeNamesQuery typeNamesQuery:
                    var typesSet = GetDataSet(typeNamesQuery.DataSetIdentifier);
                    return JsonConvert.SerializeObject(typesSet.Objects.Select(o => o.Type).Union(typesSet.Schemas.Keys).OrderBy(t => t));
                case SubscribeToDatasetCommand subscribe:
                    GetDataSet(subscribe.DataSetIdentifier);
                    client.Subscriptions.Add(subscribe.DataSetIdentifier);
                    return "";
                case UnsubscribeFromDatasetCommand unsubscribe:
                    client.Subscriptions.Remove(unsubscribe.DataSetIdentifier);
                    return "";

                // Connections, logs and counters
                case TrackClientConnectionsCommand _:
                    client.Tracking = true;
                    return "";
                case StopTrackingClientConnectionsCommand _:
                    client.Tracking = false;
                    return "";
                case AllConnectedClientsQuery _:
                    return JsonConvert.SerializeObject(_Clients.Select(c => c.Info));
                case AllLogInformationQuery _:
                    return JsonConvert.SerializeObject(Directory.GetFiles(LogDirectory)
                        .Select(path => new LogInfo { Filename = Path.GetFileName(path), FileSize = new FileInfo(path).Length }));
                case DownloadLogFileQuery download:
                    return JsonConvert.SerializeObject(ReadLogBlock(download.Filename, download.BlockNumber));
                case EventLogsQuery eventLogs:
                    var from = DateTimeOffset.FromUnixTimeSeconds(eventLogs.FromUnixTimestamp).UtcDateTime;
                    return JsonConvert.SerializeObject(_EventLog.Where(e => e.Timestamp >= from));
                case PerformanceCountersQuery _:
                    return JsonConvert.SerializeObject(new PerformanceCountersInfo
                    {
                        ConnectedClients = _Clients.Count,
                        RequestsReceived = _RequestsReceived,
                        ResponsesSent = _ResponsesSent,
                        EventsSent = _EventsSent,
                        UptimeSeconds = (long)(DateTime.UtcNow - _StartedAt).TotalSeconds
                    });
                case ServerInformationQuery _:
                    return JsonConvert.SerializeObject(new ServerInfo
                    {
                        ServerIdentifier = _Configuration.ServerIdentifier,
                        Version = typeof(StandInServer).Assembly.GetName().Version.ToString(),
                        StartedAt = _StartedAt,
                        SynchronizationRole = _Configuration.SynchronizationRole
                    });

                // Configuration
                case CurrentConfigurationQuery _:
                    return JsonConvert.SerializeObject(_Configuration);
                case ConfigureServerSettingsCommand _:
                case ConfigureLogTargetsCommand _:
                case ConfigureProjectionsCommand _:
                case ConfigureListenEndpointsCommand _:
                    _Mapper.CopyProperties(message, _Configuration);
                    return "";
                case ConfigureSnapshottingCommand snapshotting:
                    _Configuration.SnapshottingEnabled = snapshotting.Enabled;
                    _Configuration.SnapshottingInterval = snapshotting.Interval;
                    _Configuration.SnapshottingMaximumBatchSize = snapshotting.MaximumBatchSize;
                    _Configuration.SnapshottingThreshold = snapshotting.Threshold;
                    return "";
                case ConfigureAsStandAloneCommand _:
                    _Configuration.SynchronizationRole = SyncRole.StandAlone;
                    return "";
                case ConfigureAsMasterCommand _:
                    _Configuration.SynchronizationRole = SyncRole.Master;
                    return "";
                case ConfigureAsSlaveCommand slave:
                    _Mapper.CopyProperties(slave, _Configuration);
                    _Configuration.SynchronizationRole = SyncRole.Slave;
                    return "";

                // Acknowledged only: this server restarts nothing and synchronizes with no other.
                case RequestServerRestartCommand _:
                case StartSynchronizationCommand _:
                case HoldOffSynchronizationCommand _:
                    AddEvent(EventLevel.Warning, $"{message.GetType().Name} acknowledged; the stand-in server does not act on it.");
                    return "";
            }

            throw new RequestException("NotSupported", $"{message.GetType().Name} is not a request this server handles.");
        }

        string Store(string dataSetIdentifier, string type, string identifier, string objectJson, bool create)
        {
            var dataSet = GetDataSet(dataSetIdentifier);
            var stored = dataSet.Objects.FirstOrDefault(o => o.Type == type && o.ObjectIdentifier == identifier);
            if (create && stored != null)
            {
                throw new RequestException("CustomObjectAlreadyExists", $"{type} identified by {identifier} already exists.");
            }

            if (!create && stored == null)
            {
                stored = GetObject(dataSet, type, identifier);
            }

            JToken value;
            try
            {
                value = JToken.Parse(objectJson);
            }
            catch (JsonReaderException exception)
            {
                throw new RequestException("InvalidObjectJson", exception.Message);
            }

            if (stored == null)
            {
                stored = new StoredObject { ObjectIdentifier = identifier, Type = type };
                dataSet.Objects.Add(stored);
            }

            stored.Object = value;
            stored.SequenceNumber = ++dataSet.LastSequenceNumber;

            IMessage changed = create
                ? (IMessage)new CustomObjectCreatedEvent { Identifier = identifier, DataSetIdentifier = dataSetIdentifier, Type = type, ObjectJson = objectJson }
                : new CustomObjectModifiedEvent { Identifier = identifier, DataSetIdentifier = dataSetIdentifier, Type = type, ObjectJson = objectJson };
            SendToSubscribers(dataSetIdentifier, changed);
            return "";
        }

        byte[] ReadLogBlock(string filename, int blockNumber)
        {
            var path = Path.Combine(LogDirectory, Path.GetFileName(filename ?? ""));
            if (!File.Exists(path))
            {
                throw new RequestException("LogFileNotFound", $"There is no log file named {filename}.");
            }

            using (var file = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                var offset = (long)blockNumber * LogBlockSize;
                var block = new byte[Math.Max(0, Math.Min(LogBlockSize, file.Length - offset))];
                file.Position = Math.Min(offset, file.Length);
                var read = 0;
                while (read < block.Length)
                {
                    read += file.Read(block, read, block.Length - read);
                }

                return block;
            }
        }

        static PermissionsInfo ToPermissions(PermissionAssignments assignments)
        {
            var permissions = new PermissionsInfo();
            if (assignments != null)
            {
                permissions.Permissions.AddRange(assignments.Permissions.Select(p => p.Permission));
                permissions.DataSetPermissions.AddRange(assignments.DataSetPermissions.Select(p => new DataSetPermissionInfo
                {
                    DataSetIdentifier = p.DataSetIdentifier, Permission = p.Permission
                }));
            }

            return permissions;
        }

        UserInfo GetUser(string identifier)
        {
            if (identifier == null || !_Users.TryGetValue(identifier, out var user))
            {
                throw new RequestException("UserNotFound", $"There is no user identified by {identifier}.");
            }

            return user;
        }

        RoleInfo GetRole(string identifier)
        {
            if (!_Roles.TryGetValue(identifier, out var role))
            {
                throw new RequestException("RoleNotFound", $"There is no role identified by {identifier}.");
            }

            return role;
        }

        DataSetState GetDataSet(string identifier)
        {
            if (!_DataSets.TryGetValue(identifier, out var dataSet))
            {
                throw new RequestException("DataSetNotFound", $"There is no data set identified by {identifier}.");
            }

            return dataSet;
        }

        static StoredObject GetObject(DataSetState dataSet, string type, string identifier)
        {
            var stored = dataSet.Objects.FirstOrDefault(o => o.Type == type && o.ObjectIdentifier == identifier);
            if (stored == null)
            {
                throw new RequestException("CustomObjectNotFound", $"There is no {type} identified by {identifier} in data set {dataSet.Info.Identifier}.");
            }

            return stored;
        }

        ClientConnectedEvent ClientConnected(Client client)
        {
            var info = client.Info;
            return new ClientConnectedEvent
            {
                ClientId = info.Id,
                Name = info.Name ?? "",
                Description = info.Description ?? "",
                Username = info.Username ?? "",
                ClientIpAddress = info.ClientIpAddress,
                ServerIpAddress = info.ServerIpAddress,
                IsEncrypted = info.IsEncrypted,
                ConnectedAt = info.ConnectedAt.Ticks,
                AddressFamily = info.AddressFamily.ToString(),
                ProtocolType = info.ProtocolType.ToString(),
                SocketType = info.SocketType.ToString(),
                Ttl = info.Ttl
            };
        }

        void SendToSubscribers(string dataSetIdentifier, IMessage message)
        {
            SendEvent(_Clients.Where(c => c.LoggedIn && c.Subscriptions.Contains(dataSetIdentifier)), message);
        }

        void SendToTrackers(IMessage message)
        {
            SendEvent(_Clients.Where(c => c.LoggedIn && c.Tracking), message);
        }

        void SendEvent(IEnumerable<Client> clients, IMessage message)
        {
            var fmsgMessage = ToFmsgMessage(message);
            foreach (var client in clients.ToArray())
            {
                if (client.Stream.TrySend(fmsgMessage))
                {
                    _EventsSent++;
                }
            }
        }

        void AddEvent(EventLevel level, string message)
        {
            _EventLog.Add(new EventLogEntry { Timestamp = DateTime.UtcNow, Level = level, Message = message });
        }

        /// <summary>Responses and events travel as (Namespace.Name, bytes), with no envelope.</summary>
        static FmsgMessage ToFmsgMessage(IMessage message)
        {
            var response = new RisResponse(message);
            return new FmsgMessage(response.PayloadType, response.Payload);
        }

        class Client
        {
            public FmsgStream Stream;
            public ConnectionInfo Info;
            public bool LoggedIn;
            public bool LoggedOut;
            public bool Tracking;
            public FmsgMessage CloseAfter;
            public readonly HashSet<string> Subscriptions = new HashSet<string>();
        }

        class State
        {
            public Dictionary<string, UserInfo> Users { get; set; }
            public Dictionary<string, RoleInfo> Roles { get; set; }
            public Dictionary<string, DataSetState> DataSets { get; set; }
            public ConfigurationInfo Configuration { get; set; }
        }

        /// <summary>Leaves out no property, not even those marked JsonIgnore.</summary>
        class WriteAll : DefaultContractResolver
        {
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                property.Ignored = false;
                return property;
            }
        }

        class DataSetState
        {
            public readonly DataSetInfo Info = new DataSetInfo();
            public readonly Dictionary<string, string> Schemas = new Dictionary<string, string>();
            public readonly List<StoredObject> Objects = new List<StoredObject>();
            public long LastSequenceNumber;
        }
    }
}
