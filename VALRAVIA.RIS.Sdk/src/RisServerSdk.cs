/*
 * Client-side access to a Race Information Server connection. Each public command or query builds
 * a protocol message, sends it over the RisConnection, logs the conversation id the connection
 * returns, and then blocks or awaits on ResponseService for the reply with that id. Incoming
 * messages arrive through the connection's MessageReceived event and are split by whether their
 * type has a ConversationId property: those go to a response queue that feeds ResponseService, and
 * the rest go to an event queue that feeds SubscriptionManager callbacks. Two long-running tasks
 * started in the constructor drain these queues until Dispose cancels them. SubscriptionManager
 * also records which datasets to subscribe to again whenever the connection reaches the Streaming
 * state.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using VALRAVIA.RIS.Networking;
using VALRAVIA.RIS.Protocol.v1;
using VALRAVIA.RIS.Sdk.Logging;
using VALRAVIA.RIS.Sdk.ResponseHandling;
using VALRAVIA.RIS.Sdk.Subscriptions;
using VALRAVIA.RIS.Sdk.Subscriptions.CustomObjects;
using VALRAVIA.RIS.Sdk.Types;
using Newtonsoft.Json;
using Google.Protobuf;

namespace VALRAVIA.RIS.Sdk
{
    /// <summary>
    /// One instance owns the connection, both queues and the two consumer tasks, and disposing it
    /// tears all of them down together.
    /// </summary>
    internal class RisServerSdk : IRisServerSdk
    {
        /// <summary>
        /// Builds its own RisConnection and hands it the logger cast to the networking library's
        /// logger type; the SDK's own _Logger stays the discarding NoOpLogger until Using is
        /// called.
        /// </summary>
        public RisServerSdk(ILogger logger = null) : this(new RisConnection((Fmsg.Logging.ILogger)logger))
        {
        }

        /// <summary>
        /// Matches replies to waiting callers by conversation id; it is filled by
        /// ProcessReceivedResponses and read by LogAndSend and LogAndSendAsync.
        /// </summary>
        private readonly ResponseService _ResponseService = new ResponseService();
        /// <summary>
        /// Holds the local event callbacks per dataset and is shared with Management; it is cleared
        /// on Disconnect and read by RestoreSubscriptions and Unsubscribe to decide which
        /// server-side dataset subscriptions must exist.
        /// </summary>
        private readonly SubscriptionManager _SubscriptionManager = new SubscriptionManager();

        private readonly Instrumentation _Instrumentation;
        private readonly Management _Management;

        /// <summary>
        /// Unbounded producer-consumer queues written from the connection's receive callback, each
        /// drained by its own long-running task, so event callbacks and response delivery proceed
        /// independently.
        /// </summary>
        private readonly BlockingCollection<IMessage> _ReceivedEvents = new BlockingCollection<IMessage>();
        private readonly BlockingCollection<IMessage> _ReceivedResponses = new BlockingCollection<IMessage>();
        /// <summary>
        /// Holds the two consumer tasks, which StopProcessingTasks waits on together.
        /// </summary>
        private readonly List<Task> _ProcessingTasks = new List<Task>();

        private readonly RisConnection _RisConnection;
        /// <summary>
        /// Cancelled and disposed in StopProcessingTasks, then set to null.
        /// </summary>
        private CancellationTokenSource _TokenSource;
        /// <summary>
        /// Set only at the end of Dispose; AssertNotDisposed checks it before every send.
        /// </summary>
        private bool _IsDisposed;

        /// <summary>
        /// Replaced by Using; until then every log call here is discarded.
        /// </summary>
        private ILogger _Logger = new NoOpLogger();

        internal RisServerSdk(RisConnection risConnection)
        {
            // The consumer tasks start before the connection handlers are attached, so any message
            // raised after that point finds a task draining its queue.
            StartProcessingThreads();
            _RisConnection = risConnection;

            _RisConnection.MessageReceived += HandleReceivedMessage;
            _RisConnection.StateChanged += HandleRisConnectionStateChanged;

            // Configuration and Management receive the logger reference held at this moment, so a
            // later Using changes only the logging done in this class.
            Configuration = new Configuration(_RisConnection, _ResponseService, _Logger);

            _Management = new Management(_RisConnection, _ResponseService, _SubscriptionManager, _Logger);
            _Instrumentation = new Instrumentation(_RisConnection);
        }

        public IConfiguration Configuration { get; }

        public IManagement Management => _Management;

        public IInstrumentation Instrumentation => _Instrumentation;

        public event EventHandler<RisConnectionStateChangedEventArgs> ConnectionStateChanged;

        public RisConnectionState ConnectionState => _RisConnection.ConnectionState;

        /// <summary>
        /// Returns this so it can be chained after construction. The logger must not be null,
        /// because every log call in this class dereferences _Logger.
        /// </summary>
        public IRisServerSdk Using(ILogger logger)
        {
            AssertNotDisposed();

            _Logger = logger;
             return this;
        }

        public void Connect(
            string networkAddress,
            string username,
            string password,
            EncryptionMethod encryptionMethod = EncryptionMethod.None,
            ClientInformation clientInformation = null,
            int connectionTimeoutMs = 30000)
        {
            AssertNotDisposed();
            // A missing ClientInformation is replaced by a default instance before it is passed to
            // the connection.
            clientInformation = clientInformation ?? new ClientInformation();
            _Logger.Info($"Connecting to {networkAddress}.");
            _RisConnection.Connect(networkAddress, username, password, encryptionMethod, clientInformation,
                connectionTimeoutMs);
        }

        public Task ConnectAsync(
            string networkAddress,
            string username,
            string password,
            EncryptionMethod encryptionMethod = EncryptionMethod.None,
            ClientInformation clientInformation = null,
            int connectionTimeoutMs = 30000)
        {
            // Runs the blocking Connect on a thread-pool thread; any exception it throws,
            // including ObjectDisposedException, surfaces through the returned task rather than at
            // the call.
            return Task.Run(() => { Connect(networkAddress, username, password, encryptionMethod, clientInformation, connectionTimeoutMs); });
        }

        public void Disconnect()
        {
            AssertNotDisposed();
            _Logger.Info("Disconnecting from Race Information Server.");
            // Subscriptions are cleared before disconnecting so that a later Connect and Streaming
            // does not resubscribe datasets from the previous session.
            _SubscriptionManager.Clear();
            _RisConnection.Disconnect();
        }

        public void CreateCustomObject<TObject>(
            string identifier,
            string dataSetIdentifier,
            TObject obj,
            int millisecondsTimeout = 15000)
        {
            // The type name sent is the short runtime name of obj, without namespace: an instance
            // of a class LapTime gives "LapTime". obj must not be null because GetType is called
            // on it. The JSON carries no $type metadata since the type travels in the Type field.
            var cmd = new CreateCustomObjectCommand
            {
                Identifier = identifier,
                DataSetIdentifier = dataSetIdentifier,
                Type = obj.GetType().Name,
                ObjectJson = JsonConvert.SerializeObject(obj,
                    new JsonSerializerSettings {TypeNameHandling = TypeNameHandling.None})
            };

            // Blocks until the CommandResponse with this command's conversation id arrives or the
            // timeout elapses.
            LogAndSend<CommandResponse>($"Creating custom object {identifier} in dataset {dataSetIdentifier}.", cmd,
                millisecondsTimeout);
        }

        public Task CreateCustomObjectAsync<TObject>(
            string identifier,
            string dataSetIdentifier,
            TObject obj,
            int millisecondsTimeout = 15000)
        {
            var cmd = new CreateCustomObjectCommand
            {
                Identifier = identifier,
                DataSetIdentifier = dataSetIdentifier,
                Type = obj.GetType().Name,
                ObjectJson = JsonConvert.SerializeObject(obj,
                    new JsonSerializerSettings {TypeNameHandling = TypeNameHandling.None})
            };

            // Same command as CreateCustomObject; the message is still sent on the calling thread,
            // and only the wait for the CommandResponse is asynchronous.
            return LogAndSendAsync<CommandResponse>($"Creating custom object {identifier} in dataset {dataSetIdentifier}.", cmd,
                millisecondsTimeout);
        }

        public void ModifyCustomObject<TObject>(
            string identifier,
            string dataSetIdentifier,
            TObject obj,
            int millisecondsTimeout = 15000)
        {
            // Built like the create command, so the same rule applies: passing a derived instance
            // through a base-typed parameter still sends the derived class name.
            var cmd = new ModifyCustomObjectCommand
            {
                Identifier = identifier,
                DataSetIdentifier = dataSetIdentifier,
                Type = obj.GetType().Name,
                ObjectJson = JsonConvert.SerializeObject(obj,
                    new JsonSerializerSettings {TypeNameHandling = TypeNameHandling.None})
            };

            LogAndSend<CommandResponse>($"Modifying custom object {identifier} in dataset {dataSetIdentifier}.", cmd,
                millisecondsTimeout);
        }

        public Task ModifyCustomObjectAsync<TObject>(
            string identifier,
            string dataSetIdentifier,
            TObject obj,
            int millisecondsTimeout = 15000)
        {
            var cmd = new ModifyCustomObjectCommand
            {
                Identifier = identifier,
                DataSetIdentifier = dataSetIdentifier,
                Type = obj.GetType().Name,
                ObjectJson = JsonConvert.SerializeObject(obj,
                    new JsonSerializerSettings {TypeNameHandling = TypeNameHandling.None})
            };

            return LogAndSendAsync<CommandResponse>($"Modifying custom object {identifier} in dataset {dataSetIdentifier}.", cmd,
                millisecondsTimeout);
        }

        public void DeleteCustomObject(
            string identifier,
            string dataSetIdentifier,
            Type type,
            int millisecondsTimeout = 15000)
        {
            // The name comes from the Type argument rather than an instance, so it must be the
            // same class used when the object was created for the names to match.
            var cmd = new DeleteCustomObjectCommand
            {
                Identifier = identifier,
                DataSetIdentifier = dataSetIdentifier,
                Type = type.Name
            };

            LogAndSend<CommandResponse>($"Deleting custom object {identifier} in dataset {dataSetIdentifier}.", cmd,
                millisecondsTimeout);
        }

        public Task DeleteCustomObjectAsync(
            string identifier,
            string dataSetIdentifier,
            Type type,
            int millisecondsTimeout = 15000)
        {
            var cmd = new DeleteCustomObjectCommand
            {
                Identifier = identifier,
                DataSetIdentifier = dataSetIdentifier,
                Type = type.Name
            };

            return LogAndSendAsync<CommandResponse>($"Deleting custom object {identifier} in dataset {dataSetIdentifier}.", cmd,
                millisecondsTimeout);
        }

        /// <summary>
        /// The server subscription is requested and awaited first, and the local callback is
        /// registered only after LogAndSend returns, so if the send or wait throws, no local
        /// subscription is left behind. The command is sent on every call, even when the dataset
        /// already has local subscriptions.
        /// </summary>
        public IEventSubscription Subscribe<T>(
            string dataSetIdentifier,
            CustomObjectEventKind eventKind,
            Action<CustomObjectEventSubscriptionCallbackArgs<T>> callback,
            int millisecondsTimeout = 15000)
        {
            var cmd = new SubscribeToDatasetCommand
            {
                DataSetIdentifier = dataSetIdentifier
            };

            LogAndSend<CommandResponse>($"Subscribing to dataset {dataSetIdentifier}.", cmd, millisecondsTimeout);

            return _SubscriptionManager.Subscribe(dataSetIdentifier, eventKind, callback);
        }

        public async Task<IEventSubscription> SubscribeAsync<T>(
            string dataSetIdentifier,
            CustomObjectEventKind eventKind,
            Action<CustomObjectEventSubscriptionCallbackArgs<T>> callback,
            int millisecondsTimeout = 15000)
        {
            var cmd = new SubscribeToDatasetCommand
            {
                DataSetIdentifier = dataSetIdentifier
            };

            // ConfigureAwait(false) lets the local registration continue on any thread rather than
            // the caller's context.
            await LogAndSendAsync<CommandResponse>($"Subscribing to dataset {dataSetIdentifier}.", cmd, millisecondsTimeout).ConfigureAwait(false);
            return _SubscriptionManager.Subscribe(dataSetIdentifier, eventKind, callback);
        }

        /// <summary>
        /// Removes the local subscription first, then asks the server to stop only when it was a
        /// custom-object subscription and no other local subscription on the same dataset remains.
        /// With two subscriptions on dataset "A", removing the first sends nothing and removing the
        /// second sends UnsubscribeFromDatasetCommand for "A".
        /// </summary>
        public void Unsubscribe(IEventSubscription subscription, int millisecondsTimeout = 15000)
        {
            _SubscriptionManager.Unsubscribe(subscription);

            // Subscriptions that are not custom-object subscriptions have no server-side dataset
            // subscription to cancel, so they stop here.
            if (!(subscription is ICustomObjectEventSubscription customObjectSubscription) ||
                _SubscriptionManager.ContainsSubscription(customObjectSubscription.DataSetIdentifier))
            {
                return;
            }

            var cmd = new UnsubscribeFromDatasetCommand
            {
                DataSetIdentifier = customObjectSubscription.DataSetIdentifier
            };

            LogAndSend<CommandResponse>($"Unsubscribing from dataset {customObjectSubscription.DataSetIdentifier}.",
                cmd, millisecondsTimeout);
        }

        public async Task UnsubscribeAsync(IEventSubscription subscription, int millisecondsTimeout = 15000)
        {
            // Same order as Unsubscribe: the local removal happens synchronously before any await.
            _SubscriptionManager.Unsubscribe(subscription);

            if (!(subscription is ICustomObjectEventSubscription customObjectSubscription) ||
                _SubscriptionManager.ContainsSubscription(customObjectSubscription.DataSetIdentifier))
            {
                return;
            }

            var cmd = new UnsubscribeFromDatasetCommand
            {
                DataSetIdentifier = customObjectSubscription.DataSetIdentifier
            };

            await LogAndSendAsync<CommandResponse>($"Unsubscribing from dataset {customObjectSubscription.DataSetIdentifier}.",
                cmd, millisecondsTimeout).ConfigureAwait(false);

        }

        /// <summary>
        /// Both public overloads reduce to the short type name, so T or the Type argument must name
        /// the class the schema was stored under.
        /// </summary>
        public string FindSchema<T>(string datasetIdentifier, int millisecondsTimeout = 15000)
        {
            return FindSchema(datasetIdentifier, typeof(T), millisecondsTimeout);
        }

        public string FindSchema(string datasetIdentifier, Type type, int millisecondsTimeout = 15000)
        {
            return FindSchema(datasetIdentifier, type.Name, millisecondsTimeout);
        }

        /// <summary>
        /// Sends a JsonSchemaQuery and returns the response's DataJson as the schema text, or null
        /// when it is empty.
        /// </summary>
        private string FindSchema(string datasetIdentifier, string typeName, int millisecondsTimeout = 15000)
        {
            var query = new JsonSchemaQuery
            {
                CustomObjectType = typeName,
                DataSetIdentifier = datasetIdentifier
            };

            var response = LogAndSend<QueryResponse>($"Retrieving schema for custom object type {query.CustomObjectType} in dataset {query.DataSetIdentifier}.", query, millisecondsTimeout);

            return ExtractSchemaFromDataJson(response.DataJson);
        }

        public Task<string> FindSchemaAsync<T>(string datasetIdentifier, int millisecondsTimeout = 15000)
        {
            return FindSchemaAsync(datasetIdentifier, typeof(T), millisecondsTimeout);
        }

        public Task<string> FindSchemaAsync(string datasetIdentifier, Type type, int millisecondsTimeout = 15000)
        {
            return FindSchemaAsync(datasetIdentifier, type.Name, millisecondsTimeout);
        }

        /// <summary>
        /// The generic and Type overloads forward here; this one also accepts a type name known
        /// only as a string.
        /// </summary>
        public async Task<string> FindSchemaAsync(string datasetIdentifier, string typeName, int millisecondsTimeout = 15000)
        {
            var query = new JsonSchemaQuery
            {
                CustomObjectType = typeName,
                DataSetIdentifier = datasetIdentifier
            };

            var response = await LogAndSendAsync<QueryResponse>($"Retrieving schema for custom object type {query.CustomObjectType} in dataset {query.DataSetIdentifier}.", query, millisecondsTimeout).ConfigureAwait(false);

            return ExtractSchemaFromDataJson(response.DataJson);
        }

        private static string ExtractSchemaFromDataJson(string json)
        {
            // Maps both null and an empty DataJson to null, so callers test a single value for "no
            // schema".
            return string.IsNullOrEmpty(json) ? null : json;
        }

        public string[] GetCustomObjectTypeNames(string dataSetIdentifier, int millisecondsTimeout = 15000)
        {
            var query = new CustomObjectTypeNamesQuery { DataSetIdentifier = dataSetIdentifier };
            var response = LogAndSend<QueryResponse>($"Retrieving all customobject type names in dataset {query.DataSetIdentifier}.", query, millisecondsTimeout);
            // DataJson is read as a JSON array of strings: ["Lap","Sector"] gives a two-element
            // array.
            return JsonConvert.DeserializeObject<string[]>(response.DataJson);
        }
        public async Task<string[]> GetCustomObjectTypeNamesAsync(string dataSetIdentifier, int millisecondsTimeout = 15000)
        {
            var query = new CustomObjectTypeNamesQuery { DataSetIdentifier = dataSetIdentifier };
            var response = await LogAndSendAsync<QueryResponse>($"Retrieving all customobject type names in dataset {query.DataSetIdentifier}.", query, millisecondsTimeout).ConfigureAwait(false);
            return JsonConvert.DeserializeObject<string[]>(response.DataJson);
        }

        public T GetCustomObject<T>(
            string identifier,
            string dataSetIdentifier,
            int millisecondsTimeout = 15000)
        {
            var query = new CustomObjectQuery
            {
                DataSetIdentifier = dataSetIdentifier, Type = typeof(T).Name, Identifier = identifier
            };

            // The reply is parsed loosely first because the object sits inside the Object member
            // of an envelope: for DataJson {"Object":{"Name":"A"}}, the Object member is
            // serialized back to {"Name":"A"} and then deserialized as T.
            dynamic response = JsonConvert.DeserializeObject<object>(LogAndSend<QueryResponse>(
                $"Querying custom object {identifier} in dataset {dataSetIdentifier}.", query, millisecondsTimeout).DataJson);

            return (T)JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(response.Object));
        }

        public async Task<T> GetCustomObjectAsync<T>(
            string identifier,
            string dataSetIdentifier,
            int millisecondsTimeout = 15000)
        {
            var query = new CustomObjectQuery
            {
                DataSetIdentifier = dataSetIdentifier, Type = typeof(T).Name, Identifier = identifier
            };

            dynamic response = JsonConvert.DeserializeObject<object>((await LogAndSendAsync<QueryResponse>(
                $"Querying custom object {identifier} in dataset {dataSetIdentifier}.", query, millisecondsTimeout).ConfigureAwait(false)).DataJson);

            return (T)JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(response.Object));
        }

        /// <summary>
        /// Passes the short name of T as the type filter; the query and deserialization happen in
        /// GetCustomObjectsInternal.
        /// </summary>
        public CustomObject<T>[] GetCustomObjects<T>(
            string dataSetIdentifier,
            long fromSequenceNumber,
            int maxResults,
            int millisecondsTimeout = 15000)
        {
            return GetCustomObjectsInternal<T>(dataSetIdentifier, typeof(T).Name, fromSequenceNumber, maxResults,
                millisecondsTimeout);
        }

        public Task<CustomObject<T>[]> GetCustomObjectsAsync<T>(
            string dataSetIdentifier,
            long fromSequenceNumber,
            int maxResults,
            int millisecondsTimeout = 15000)
        {
            return GetCustomObjectsInternalAsync<T>(dataSetIdentifier, typeof(T).Name, fromSequenceNumber, maxResults,
                millisecondsTimeout);
        }

        /// <summary>
        /// Untyped variant for a type name known only at run time; each payload is deserialized as
        /// object, so Json.NET returns JSON tokens rather than instances of a specific class.
        /// </summary>
        public CustomObject<object>[] GetCustomObjects(
            string dataSetIdentifier, 
            string type, 
            long fromSequenceNumber,
            int maxResults,
            int millisecondsTimeout = 15000)
        {
            return GetCustomObjectsInternal<object>(dataSetIdentifier, type, fromSequenceNumber, maxResults,
                millisecondsTimeout);
        }

        public Task<CustomObject<object>[]> GetCustomObjectsAsync(
            string dataSetIdentifier,
            string type,
            long fromSequenceNumber,
            int maxResults,
            int millisecondsTimeout = 15000)
        {
            return GetCustomObjectsInternalAsync<object>(dataSetIdentifier, type, fromSequenceNumber, maxResults,
                millisecondsTimeout);
        }

        /// <summary>
        /// Counts by the short name of T, delegating to the string overload.
        /// </summary>
        public long CountCustomObjects<T>(
            string dataSetIdentifier, 
            int millisecondsTimeout = 15000)
        {
            return CountCustomObjects(dataSetIdentifier, typeof(T).Name, millisecondsTimeout);
        }

        public Task<long> CountCustomObjectsAsync<T>(
            string dataSetIdentifier, 
            int millisecondsTimeout = 15000)
        {
            return CountCustomObjectsAsync(dataSetIdentifier, typeof(T).Name, millisecondsTimeout);
        }

        public long CountCustomObjects(
            string dataSetIdentifier, 
            string type, 
            int millisecondsTimeout = 15000)
        {
            var query = new CustomObjectsCountQuery
            {
                DataSetIdentifier =  dataSetIdentifier, Type = type
            };

            // DataJson holds a bare JSON number: "42" deserializes to 42L.
            return JsonConvert.DeserializeObject<long>(LogAndSend<QueryResponse>($"Counting custom objects in dataset {dataSetIdentifier}.", query, millisecondsTimeout).DataJson);
        }

        public async Task<long> CountCustomObjectsAsync(
            string dataSetIdentifier, 
            string type, 
            int millisecondsTimeout = 15000)
        {
            var query = new CustomObjectsCountQuery
            {
                DataSetIdentifier =  dataSetIdentifier, Type = type
            };

            return JsonConvert.DeserializeObject<long>((await LogAndSendAsync<QueryResponse>(
                $"Counting custom objects in dataset {dataSetIdentifier}.", query, millisecondsTimeout).ConfigureAwait(false)).DataJson);
        }

        /// <summary>
        /// ServerInformationQuery carries no fields; the reply's DataJson is deserialized straight
        /// into ServerInformation.
        /// </summary>
        public ServerInformation GetServerInformation(int millisecondsTimeout = 15000)
        {
            var cmd = new ServerInformationQuery();

            return JsonConvert.DeserializeObject<ServerInformation>(
                LogAndSend<QueryResponse>($"Getting server information.", cmd, millisecondsTimeout).DataJson);
        }

        public async Task<ServerInformation> GetServerInformationAsync(int millisecondsTimeout = 15000)
        {
            var cmd = new ServerInformationQuery();

            return JsonConvert.DeserializeObject<ServerInformation>(
                (await LogAndSendAsync<QueryResponse>($"Getting server information.", cmd, millisecondsTimeout).ConfigureAwait(false)).DataJson);
        }

        /// <summary>
        /// Runs the teardown and suppresses the finalizer, which would otherwise repeat the same
        /// steps.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        #region Private methods

        /// <summary>
        /// Runs on the connection's receive callback, so it only logs and enqueues; the actual
        /// handling happens on the consumer tasks. The interpolated verbose text, including the
        /// full JSON of the message, is built on every receive before Verbose is called, whatever
        /// the logger does with it.
        /// </summary>
        private void HandleReceivedMessage(object sender, IMessage message)
        {
            _Logger.Verbose($"Received {message.GetType().Name}: {JsonConvert.SerializeObject(message)}");

            // A message whose type has a ConversationId property is treated as a response;
            // everything else is treated as an event.
            if (GetResponseId(message) != null)
            {
                _ReceivedResponses.Add(message);
            }
            else
            {
                _ReceivedEvents.Add(message);
            }
        }

        /// <summary>
        /// On entering Streaming, the dataset subscriptions are sent again before user handlers are
        /// notified. The check reads the connection's current state rather than args.State, so it
        /// acts on whatever state the connection holds when this handler runs.
        /// </summary>
        private void HandleRisConnectionStateChanged(object sender, RisConnectionStateChangedEventArgs args)
        {
            _Logger.Info($"state changed to: {args.State.ToString()}");

            if (ConnectionState == RisConnectionState.Streaming)
            {
                RestoreSubscriptions();
            }

            ConnectionStateChanged?.Invoke(this, args);
        }

        /// <summary>
        /// Looks the property up by reflection, so every message type with a ConversationId is
        /// covered without a shared interface. Returns null only when the property does not exist;
        /// a property whose value is null becomes an empty string through Convert.ToString and
        /// still counts as a response.
        /// </summary>
        private string GetResponseId(IMessage message)
        {
            var responseIdProperty = message.GetType().GetProperty("ConversationId");
            return responseIdProperty == null ? null : Convert.ToString(responseIdProperty.GetValue(message));
        }

        /// <summary>
        /// Runs the same teardown as Dispose when the instance was never disposed explicitly.
        /// </summary>
        ~RisServerSdk()
        {
            Dispose(false);
        }

        /// <summary>
        /// Sends one command per distinct dataset among the custom-object subscriptions: three
        /// subscriptions on "A" and one on "B" send two commands. The commands go straight to the
        /// connection without waiting for replies, so this can run inside the state-change callback
        /// without blocking it.
        /// </summary>
        private void RestoreSubscriptions()
        {
            var datasets = _SubscriptionManager.Subscriptions.OfType<ICustomObjectEventSubscription>()
                .Select(subscription => subscription.DataSetIdentifier)
                .Distinct().ToArray();
            foreach (var dataset in datasets)
            {
                var cmd = new SubscribeToDatasetCommand
                {
                    DataSetIdentifier = dataset
                };
                _RisConnection.SendMsg(cmd);
            }
        }

        /// <summary>
        /// Only a fixed message is logged, so the password text never reaches the logger.
        /// </summary>
        public void ChangePassword(string password, int millisecondsTimeout = 15000)
        {
            var cmd = new ChangeMyPasswordCommand
            {
                Password = password
            };

            LogAndSend<CommandResponse>($"Changing your password.", cmd, millisecondsTimeout);
        }

        public Task ChangePasswordAsync(string password, int millisecondsTimeout = 15000)
        {
            var cmd = new ChangeMyPasswordCommand
            {
                Password = password
            };

            return LogAndSendAsync<CommandResponse>($"Changing your password.", cmd, millisecondsTimeout);
        }

        /// <summary>
        /// DataJson is deserialized directly into an array of CustomObject&lt;TReturn&gt;, one
        /// element per returned object.
        /// </summary>
        private CustomObject<TReturn>[] GetCustomObjectsInternal<TReturn>(
            string dataSetIdentifier,
            string type,
            long fromSequenceNumber,
            int maxResults,
            int millisecondsTimeout = 15000)
        {
            var query = new CustomObjectsQuery
            {
                DataSetIdentifier = dataSetIdentifier,
                Type = type,
                FromSequenceNumber = fromSequenceNumber,
                MaxResults = maxResults
            };

            return JsonConvert.DeserializeObject<CustomObject<TReturn>[]>(LogAndSend<QueryResponse>(
                $"Querying {maxResults} custom objects from SequenceNumber {fromSequenceNumber} in dataset {dataSetIdentifier}.",
                query, millisecondsTimeout).DataJson);
        }

        private async Task<CustomObject<TReturn>[]> GetCustomObjectsInternalAsync<TReturn>(
            string dataSetIdentifier,
            string type,
            long fromSequenceNumber,
            int maxResults,
            int millisecondsTimeout = 15000)
        {
            var query = new CustomObjectsQuery
            {
                DataSetIdentifier = dataSetIdentifier,
                Type = type,
                FromSequenceNumber = fromSequenceNumber,
                MaxResults = maxResults
            };

            return JsonConvert.DeserializeObject<CustomObject<TReturn>[]>((await LogAndSendAsync<QueryResponse>(
                $"Querying {maxResults} custom objects from SequenceNumber {fromSequenceNumber} in dataset {dataSetIdentifier}.",
                query, millisecondsTimeout).ConfigureAwait(false)).DataJson);
        }

        /// <summary>
        /// Returns the server's DataJson text unchanged rather than deserializing it.
        /// </summary>
        public string Ping(string message, PingQuery.Types.PingType pingType, int millisecondsTimeout = 15000)
        {
            var query = new PingQuery
            {
                Message = message,
                Type = pingType
            };

            return LogAndSend<QueryResponse>($"Pinging server by query message: {message}.", query, millisecondsTimeout).DataJson;
        }

        /// <summary>
        /// Every synchronous request passes through here: it checks disposal, sends the message,
        /// logs it under the conversation id the connection assigns, then blocks on ResponseService
        /// until ProcessReceivedResponses hands over the reply with that id or the timeout elapses.
        /// </summary>
        private T LogAndSend<T>(string logMessage, IMessage message, int millisecondsTimeout) where T : class, IMessage
        {
            AssertNotDisposed();
            var conversationId = _RisConnection.SendMsg(message);
            _Logger.Info($"[{conversationId}]: {logMessage}");
            return _ResponseService.WaitForResponse<T>(conversationId, millisecondsTimeout);
        }

        /// <summary>
        /// Same steps as LogAndSend, but only the wait is asynchronous; the disposal check and the
        /// send run on the calling thread.
        /// </summary>
        private Task<T> LogAndSendAsync<T>(string logMessage, IMessage message, int millisecondsTimeout) where T : class, IMessage
        {
            AssertNotDisposed();
            var conversationId = _RisConnection.SendMsg(message);
            _Logger.Info($"[{conversationId}]: {logMessage}");
            return _ResponseService.WaitForResponseAsync<T>(conversationId, millisecondsTimeout);
        }

        /// <summary>
        /// LongRunning asks for dedicated threads, since each task blocks in GetConsumingEnumerable
        /// for the instance's whole lifetime. TaskScheduler.Current is the scheduler of whatever
        /// task runs the constructor, or the default scheduler otherwise.
        /// </summary>
        private void StartProcessingThreads()
        {
            _TokenSource = new CancellationTokenSource();
            _ProcessingTasks.Add(Task.Factory.StartNew(ProcessReceivedEvents, _TokenSource.Token,
                TaskCreationOptions.LongRunning, TaskScheduler.Current));
            _ProcessingTasks.Add(Task.Factory.StartNew(ProcessReceivedResponses, _TokenSource.Token,
                TaskCreationOptions.LongRunning, TaskScheduler.Current));
        }

        private void ProcessReceivedResponses()
        {
            try
            {
                // GetConsumingEnumerable blocks while the queue is empty and throws
                // OperationCanceledException once the token is cancelled, which ends the loop
                // through the catch below.
                foreach (var msg in _ReceivedResponses.GetConsumingEnumerable(_TokenSource.Token))
                {
                    var id = GetResponseId(msg);
                    // HandleReceivedMessage only queues messages that have a ConversationId, so
                    // this check skips any entry whose type lacks one.
                    if (id != null)
                    {
                        _ResponseService.Handle(id, msg);
                    }
                }
            }
            catch (OperationCanceledException)
            {
                _Logger.Debug($"Processing of responses has been canceled");
            }
        }

        private void ProcessReceivedEvents()
        {
            try
            {
                // Subscription callbacks run here one after another, so a slow callback delays
                // later events but not command responses.
                foreach (var msg in _ReceivedEvents.GetConsumingEnumerable(_TokenSource.Token))
                {
                    _SubscriptionManager.Handle(msg);
                }
            }
            catch (OperationCanceledException)
            {
                _Logger.Debug($"Processing of events has been canceled");
            }
        }

        /// <summary>
        /// Cancels first so both consumer loops exit, then waits for them before disposing the
        /// token source they read from.
        /// </summary>
        private void StopProcessingTasks()
        {
            _TokenSource?.Cancel();
            Task.WhenAll(_ProcessingTasks).GetAwaiter().GetResult();
            _TokenSource?.Dispose();
            _TokenSource = null;
        }

        protected void Dispose(bool disposing)
        {
            // Handlers are detached before the queues are disposed, so the connection cannot add
            // messages into disposed collections.
            _RisConnection.MessageReceived -= HandleReceivedMessage;
            _RisConnection.StateChanged -= HandleRisConnectionStateChanged;
            StopProcessingTasks();
            // The connection is disposed only after both consumer tasks have finished.
            _RisConnection.Dispose();
            _ReceivedEvents?.Dispose();
            _ReceivedResponses?.Dispose();
            // Set last, so AssertNotDisposed keeps passing while the teardown is still running.
            _IsDisposed = true;
        }

        private void AssertNotDisposed()
        {
            if (_IsDisposed)
            {
                throw new ObjectDisposedException($"{nameof(RisServerSdk)} has already been disposed.");
            }
        }

        #endregion
    }
}
