using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using Google.Protobuf;
using VALRAVIA.Fmsg.Logging;
using VALRAVIA.Fmsg.Messages;
using VALRAVIA.Fmsg.Networking;
using VALRAVIA.Fmsg.Protocol;
using VALRAVIA.RIS.Protocol;
using VALRAVIA.RIS.Protocol.v1;

namespace VALRAVIA.RIS.Networking
{
    /// <summary>
    /// The client's connection to a Race Information Server. It logs in, keeps the link alive with
    /// a ping that measures latency, and logs in again after a lost link. Stream messages and
    /// stream state changes go through one queue, handled by one worker thread.
    /// </summary>
    internal class RisConnection : IDisposable
    {
        const int KeepAliveIntervalMs = 10000;
        const int ReconnectDelayMs = 1000;
        const int LogoutTimeoutMs = 5000;

        readonly BlockingCollection<ISdkMessage> _Messages = new BlockingCollection<ISdkMessage>();
        readonly ManualResetEventSlim _StopReconnecting = new ManualResetEventSlim(false);
        readonly Stopwatch _PingWatch = new Stopwatch();
        readonly object _Sync = new object();
        readonly Timer _KeepAliveTimer;
        readonly Thread _Worker;
        readonly ILogger _Logger;

        volatile FmsgStream _Stream;
        volatile bool _LoggedIn;
        bool _Disconnecting;
        bool _Disposed;
        Thread _ReconnectThread;

        string _Address;
        int _Port;
        bool _Encrypted;
        string _User;
        string _Password;
        ClientInformation _ClientInformation;
        int _TimeoutMs;

        string _LoginConversationId;
        ManualResetEventSlim _LoginDone;
        NetworkingException _LoginError;
        string _LogoutConversationId;
        ManualResetEventSlim _LogoutDone;
        string _PingConversationId;

        public RisConnection(ILogger logger)
        {
            _Logger = logger ?? new NoOpLogger();
            _KeepAliveTimer = new Timer(SendKeepAlive, null, Timeout.Infinite, Timeout.Infinite);
            _Worker = new Thread(ProcessMessages) { IsBackground = true, Name = "RisConnection" };
            _Worker.Start();
        }

        public event EventHandler<IMessage> MessageReceived;

        public event EventHandler<RisConnectionStateChangedEventArgs> StateChanged;

        public RisConnectionState ConnectionState { get; private set; } = RisConnectionState.Idle;

        public int LastMeasuredLatencyMs { get; private set; }

        /// <summary>
        /// Connects and logs in; blocks until logged in, or throws a NetworkingException.
        /// </summary>
        public void Connect(string networkAddress, string user, string password, EncryptionMethod encryptionMethod, ClientInformation clientInformation, int timeoutMs)
        {
            if (ConnectionState == RisConnectionState.Disconnecting)
            {
                throw new NetworkingException("Unable to connect while disconnecting.", ErrorCodes.ConnectFailedAlreadyDisconnecting);
            }

            var address = new NetworkAddressParser(networkAddress);
            _Address = address.Address;
            _Port = address.Port;
            _Encrypted = encryptionMethod == EncryptionMethod.Ssl;
            _User = user ?? string.Empty;
            _Password = password ?? string.Empty;
            _ClientInformation = clientInformation ?? new ClientInformation();
            _TimeoutMs = timeoutMs;
            _StopReconnecting.Reset();

            SetState(RisConnectionState.Connecting);
            try
            {
                Open(false);
            }
            catch (NetworkingException exception)
            {
                if (exception.Code == ErrorCodes.AuthenticationFailed)
                {
                    SetState(RisConnectionState.AuthenticationFailed, exception.Message);
                }
                else if (exception.Code != ErrorCodes.ConnectFailedAlreadyDisconnecting)
                {
                    SetState(RisConnectionState.ConnectionFailed, exception.Message);
                }

                throw;
            }
        }

        /// <summary>
        /// Sends LogoutCommand, waits briefly for its answer and closes the link; also stops a
        /// reconnect in progress.
        /// </summary>
        public void Disconnect()
        {
            lock (_Sync)
            {
                if (!IsOpen(ConnectionState))
                {
                    throw new NetworkingException("The connection is not open.", ErrorCodes.FailedDisconnectNotConnected);
                }

                if (_Disconnecting)
                {
                    return;
                }

                _Disconnecting = true;
            }

            SetState(RisConnectionState.Disconnecting);
            _StopReconnecting.Set();
            _KeepAliveTimer.Change(Timeout.Infinite, Timeout.Infinite);

            FmsgStream stream;
            ManualResetEventSlim logoutDone = null;
            string logoutId = null;
            lock (_Sync)
            {
                stream = _Stream;
                if (_LoggedIn && stream != null)
                {
                    logoutId = Guid.NewGuid().ToString();
                    logoutDone = new ManualResetEventSlim(false);
                    _LogoutConversationId = logoutId;
                    _LogoutDone = logoutDone;
                }

                _LoggedIn = false;
                FinishLogin(new NetworkingException("Disconnect was called while connecting.", ErrorCodes.ConnectFailedAlreadyDisconnecting));
            }

            if (logoutId != null && Send(stream, new LogoutCommand(), logoutId))
            {
                logoutDone.Wait(LogoutTimeoutMs);
            }

            var reconnectThread = _ReconnectThread;
            if (reconnectThread != null && reconnectThread != Thread.CurrentThread)
            {
                reconnectThread.Join();
            }

            try
            {
                CloseStream(stream);
            }
            catch (Exception exception)
            {
                throw new NetworkingException("Failed to close the connection.", ErrorCodes.FailedDisconnect, exception);
            }
            finally
            {
                lock (_Sync)
                {
                    _Disconnecting = false;
                    _LogoutConversationId = null;
                    _LogoutDone = null;
                }

                SetState(RisConnectionState.Disconnected);
            }
        }

        /// <summary>
        /// Queues the message as a RisRequest and returns its conversation id; the answer comes
        /// through MessageReceived.
        /// </summary>
        public string SendMsg(IMessage message)
        {
            var stream = _Stream;
            var conversationId = Guid.NewGuid().ToString();
            if (!_LoggedIn || stream == null || !Send(stream, message, conversationId))
            {
                throw new NetworkingException($"Unable to send {message.GetType().Name}.", ErrorCodes.NotConnectedOrAuthenticated);
            }

            return conversationId;
        }

        public void Dispose()
        {
            lock (_Sync)
            {
                if (_Disposed)
                {
                    return;
                }

                _Disposed = true;
            }

            if (IsOpen(ConnectionState))
            {
                try
                {
                    Disconnect();
                }
                catch (NetworkingException exception)
                {
                    _Logger.Warn(exception.Message);
                }
            }

            _StopReconnecting.Set();
            _KeepAliveTimer.Dispose();
            _Messages.CompleteAdding();
            if (Thread.CurrentThread != _Worker)
            {
                _Worker.Join();
            }
        }

        static bool IsOpen(RisConnectionState state)
        {
            switch (state)
            {
                case RisConnectionState.Idle:
                case RisConnectionState.Disconnected:
                case RisConnectionState.DisconnectedEndPoint:
                case RisConnectionState.ConnectionFailed:
                case RisConnectionState.AuthenticationFailed:
                    return false;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Opens a new stream and waits for the login; on success reports Streaming, and after a
        /// reconnect Resynchronizing and Streaming again.
        /// </summary>
        void Open(bool reconnecting)
        {
            var stream = new FmsgStream(_Logger);
            var loginDone = new ManualResetEventSlim(false);
            FmsgStream oldStream;
            lock (_Sync)
            {
                oldStream = _Stream;
                _Stream = stream;
                _LoggedIn = false;
                _LoginConversationId = null;
                _LoginError = null;
                _LoginDone = loginDone;
            }

            CloseStream(oldStream);
            stream.StateChanged += (sender, e) => Enqueue(sender, new FmsgStateMsg((ConnectionState)e.State));
            stream.MessageReceived += (sender, e) => ReceiveAll(stream);

            try
            {
                stream.Connect(_Address, _Port, _Encrypted);
            }
            catch (Exception exception)
            {
                lock (_Sync)
                {
                    FinishLogin(new NetworkingException($"Failed to connect to {_Address}:{_Port}: {exception.Message}", ErrorCodes.ConnectFailed, exception));
                }
            }

            var inTime = loginDone.Wait(_TimeoutMs);
            NetworkingException error;
            lock (_Sync)
            {
                if (!inTime)
                {
                    FinishLogin(new NetworkingException($"No login within {_TimeoutMs} ms.", ErrorCodes.Timeout));
                }

                error = _LoginError;
                if (error != null && _Stream == stream)
                {
                    _Stream = null;
                }
            }

            if (error != null)
            {
                CloseStream(stream);
                throw error;
            }

            SetState(RisConnectionState.Streaming);
            _KeepAliveTimer.Change(0, KeepAliveIntervalMs);
            if (reconnecting)
            {
                SetState(RisConnectionState.Resynchronizing);
                SetState(RisConnectionState.Streaming);
            }
        }

        /// <summary>
        /// Ends the pending login attempt, if any; call with _Sync held.
        /// </summary>
        void FinishLogin(NetworkingException error)
        {
            if (_LoginDone != null)
            {
                _LoginError = error;
                _LoginConversationId = null;
                _LoginDone.Set();
                _LoginDone = null;
            }
        }

        void Reconnect()
        {
            while (!_StopReconnecting.IsSet)
            {
                SetState(RisConnectionState.Reconnecting);
                try
                {
                    Open(true);
                    return;
                }
                catch (NetworkingException exception) when (exception.Code == ErrorCodes.AuthenticationFailed)
                {
                    SetState(RisConnectionState.AuthenticationFailed, exception.Message);
                    return;
                }
                catch (NetworkingException exception)
                {
                    _Logger.Warn($"Reconnect failed: {exception.Message}");
                }

                _StopReconnecting.Wait(ReconnectDelayMs);
            }
        }

        void CloseStream(FmsgStream stream)
        {
            lock (_Sync)
            {
                if (_Stream == stream)
                {
                    _Stream = null;
                }
            }

            stream?.Dispose();
        }

        bool Send(FmsgStream stream, IMessage message, string conversationId)
        {
            return stream.TrySend(message.ToRisRequest(conversationId).ToFmsgMessage());
        }

        void SendKeepAlive(object state)
        {
            var stream = _Stream;
            if (!_LoggedIn || stream == null)
            {
                return;
            }

            var conversationId = Guid.NewGuid().ToString();
            // Checked again and sent under the lock in which Disconnect clears _LoggedIn before its
            // logout, so no ping follows the logout.
            lock (_Sync)
            {
                if (!_LoggedIn)
                {
                    return;
                }

                _PingConversationId = conversationId;
                _PingWatch.Restart();
                Send(stream, new PingQuery { Type = PingQuery.Types.PingType.Normal }, conversationId);
            }
        }

        void Enqueue(object sender, ISdkMessage message)
        {
            // A stream that was replaced or closed has nothing more to say.
            if (sender != _Stream)
            {
                return;
            }

            try
            {
                _Messages.Add(message);
            }
            catch (InvalidOperationException)
            {
                // Disposed: the queue takes no more messages.
            }
        }

        void ReceiveAll(FmsgStream stream)
        {
            try
            {
                foreach (var message in stream.ReceiveAll())
                {
                    Enqueue(stream, new FmsgRecvMsg(message));
                }
            }
            catch (InvalidOperationException exception)
            {
                // The stream closed while its messages were taken; its state change follows.
                _Logger.Debug(exception.Message);
            }
        }

        void ProcessMessages()
        {
            foreach (var message in _Messages.GetConsumingEnumerable())
            {
                try
                {
                    if (message is FmsgRecvMsg received)
                    {
                        HandleMessage(received.Message);
                    }
                    else if (message is FmsgStateMsg stateMessage)
                    {
                        HandleStreamState(stateMessage.ConnectionState);
                    }
                }
                catch (Exception exception)
                {
                    _Logger.Error($"Handling {message.GetType().Name} failed: {exception}");
                }
            }
        }

        void HandleStreamState(ConnectionState state)
        {
            var stream = _Stream;
            if (stream == null)
            {
                return;
            }

            switch (state)
            {
                case Fmsg.Messages.ConnectionState.Connected:
                {
                    string loginId;
                    lock (_Sync)
                    {
                        if (_LoginDone == null || _LoginConversationId != null || stream.State != FmsgStreamState.Connected)
                        {
                            return;
                        }

                        loginId = Guid.NewGuid().ToString();
                        _LoginConversationId = loginId;
                    }

                    SetState(RisConnectionState.Authenticating);
                    var login = new LoginCommand
                    {
                        Username = _User,
                        Password = _Password,
                        ClientName = _ClientInformation.Name ?? string.Empty,
                        ClientDescription = _ClientInformation.Description ?? string.Empty
                    };
                    Send(stream, login, loginId);
                    break;
                }
                case Fmsg.Messages.ConnectionState.Disconnected:
                case Fmsg.Messages.ConnectionState.DisconnectedEndPoint:
                case Fmsg.Messages.ConnectionState.Error:
                {
                    var lost = false;
                    lock (_Sync)
                    {
                        // A state queued by an earlier stream is stale when the current one is
                        // still alive.
                        if (stream.State != FmsgStreamState.Disconnected
                            && stream.State != FmsgStreamState.DisconnectedEndPoint
                            && stream.State != FmsgStreamState.Error)
                        {
                            return;
                        }

                        if (_Disconnecting)
                        {
                            _LogoutDone?.Set();
                        }
                        else if (_LoginDone != null)
                        {
                            FinishLogin(new NetworkingException($"The connection to {_Address}:{_Port} closed before login ({state}).", ErrorCodes.ConnectFailed));
                        }
                        else if (_LoggedIn)
                        {
                            _LoggedIn = false;
                            lost = !_Disposed;
                        }
                    }

                    if (lost)
                    {
                        _KeepAliveTimer.Change(Timeout.Infinite, Timeout.Infinite);
                        SetState(RisConnectionState.ConnectionLost, state.ToString());
                        _ReconnectThread = new Thread(Reconnect) { IsBackground = true, Name = "RisConnection reconnect" };
                        _ReconnectThread.Start();
                    }

                    break;
                }
            }
        }

        void HandleMessage(FmsgMessage fmsgMessage)
        {
            var message = (IMessage)MessageFactory.CreateProtocolMessage(fmsgMessage.MessageType, fmsgMessage.Data);
            var conversationId = (message as CommandResponse)?.ConversationId
                                 ?? (message as QueryResponse)?.ConversationId
                                 ?? (message as ExceptionResponse)?.ConversationId;

            if (conversationId != null)
            {
                lock (_Sync)
                {
                    if (conversationId == _LoginConversationId)
                    {
                        if (message is CommandResponse)
                        {
                            _LoggedIn = true;
                            FinishLogin(null);
                        }
                        else
                        {
                            var reason = (message as ExceptionResponse)?.Message ?? message.GetType().Name;
                            FinishLogin(new NetworkingException($"Login as '{_User}' refused: {reason}", ErrorCodes.AuthenticationFailed));
                        }

                        return;
                    }

                    if (conversationId == _PingConversationId)
                    {
                        LastMeasuredLatencyMs = (int)_PingWatch.ElapsedMilliseconds;
                        _PingConversationId = null;
                        return;
                    }

                    if (conversationId == _LogoutConversationId)
                    {
                        _LogoutDone?.Set();
                        return;
                    }
                }
            }

            MessageReceived?.Invoke(this, message);
        }

        void SetState(RisConnectionState state, string message = "")
        {
            lock (_Sync)
            {
                if (ConnectionState == state)
                {
                    return;
                }

                ConnectionState = state;
            }

            _Logger.Debug($"Connection state: {state} {message}");
            StateChanged?.Invoke(this, new RisConnectionStateChangedEventArgs(state, message));
        }
    }
}
