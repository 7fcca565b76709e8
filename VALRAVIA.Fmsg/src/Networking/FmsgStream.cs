/*
 * Wraps one TCP connection, optionally secured with TLS through SslStream, and exchanges
 * FmsgMessage values over it using asynchronous Begin/End socket calls. A client connection
 * resolves and connects to an endpoint, while a server connection adopts a socket that is already
 * connected. Either kind then authenticates if encrypted and starts a read loop. Received bytes
 * are appended to a buffer stream, parsed into messages and queued for blocking Receive calls.
 * Sends go into a queue that a chain of write callbacks writes out one message at a time. State
 * changes run through UpdateState, which raises StateChanged and, on terminal states, cancels
 * pending Send and Receive waits.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using VALRAVIA.Fmsg.Logging;
using VALRAVIA.Fmsg.Protocol;

namespace VALRAVIA.Fmsg.Networking
{
    /// <summary>
    /// An instance serves one connection only. Connect requires the Idle state, and the readonly
    /// cancellation sources, once cancelled by a disconnect or error, are never recreated, so a
    /// stopped stream cannot be started again.
    /// </summary>
    internal class FmsgStream : IFmsgStream, IDisposable
    {
        /// <summary>
        /// Size of the single buffer that each BeginRead fills. Bytes from consecutive reads
        /// accumulate in _Stream, so the reader sees data gathered across several reads.
        /// </summary>
        const int ReceiveBufferSize = 16384;

        /// <summary>
        /// Cancelled by UpdateState on Error, Disconnected, Disconnecting or DisconnectedEndPoint.
        /// Receive checks it and also passes its token to the blocking Take, so a waiting caller is
        /// released with an OperationCanceledException.
        /// </summary>
        readonly CancellationTokenSource _InternalRecvCancellationTokenSource = new CancellationTokenSource();
        /// <summary>
        /// The send-side counterpart: once it is cancelled, Send throws before anything is queued.
        /// </summary>
        readonly CancellationTokenSource _InternalSendCancellationTokenSource = new CancellationTokenSource();

        /// <summary>
        /// Reused by every read. This works because ReceiveCallback copies the bytes out before it
        /// starts the next read, so only one read is outstanding at a time.
        /// </summary>
        readonly byte[] _ReceiveBuffer = new byte[ReceiveBufferSize];
        /// <summary>
        /// Filled by ReceiveCallback on an I/O thread and drained by Receive and ReceiveAll on
        /// caller threads.
        /// </summary>
        readonly BlockingCollection<FmsgMessage> _ReceivedMessageQueue = new BlockingCollection<FmsgMessage>();
        /// <summary>
        /// Entries wait here until StartSending takes them in FIFO order, one at a time, while no
        /// write is in flight.
        /// </summary>
        readonly BlockingCollection<OutgoingMessageQueueEntry> _SendMessageQueue = new BlockingCollection<OutgoingMessageQueueEntry>();
        readonly FmsgMessageBinaryReader _FmsgMessageBinaryReader;
        readonly ILogger _Logger;

        /// <summary>
        /// Holds received bytes for _FmsgMessageBinaryReader, which the constructor builds over
        /// this stream.
        /// </summary>
        readonly SynchronizedMemoryStream _Stream;
        /// <summary>
        /// Guards _PendingSendMsg, _SendBuffer and _SendOffset in StartSending and ContinueSending.
        /// The nested call from ContinueSending into StartSending relies on the monitor being
        /// re-entrant.
        /// </summary>
        readonly object _SyncSendBuffer = new object();
        /// <summary>
        /// Taken by Connect, Disconnect, the connect and disconnect callbacks and Dispose.
        /// StateChanged handlers raised on those paths run while it is held.
        /// </summary>
        readonly object _SyncState = new object();

        X509Certificate _Certificate;
        string _Host;
        bool _IsEncrypted;

        /// <summary>
        /// Entry whose bytes are in _SendBuffer, kept so MessageSent can report its message when
        /// the write completes.
        /// </summary>
        OutgoingMessageQueueEntry _PendingSendMsg;
        /// <summary>
        /// Non-null exactly while a serialized message is being written; StartSending treats null
        /// as idle.
        /// </summary>
        byte[] _SendBuffer;
        /// <summary>
        /// Count of bytes of _SendBuffer already written; EntireBufferSent compares it with the
        /// buffer length.
        /// </summary>
        int _SendOffset;
        /// <summary>
        /// Initial IPv4 socket. The client Connect disposes it and creates one that matches the
        /// resolved endpoint's address family; the server Connect replaces it with the supplied
        /// socket.
        /// </summary>
        Socket _Socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        /// <summary>
        /// Either a NetworkStream over the socket, or an SslStream over that NetworkStream when
        /// encryption is on; all reads and writes go through it.
        /// </summary>
        Stream _SocketStream;

        /// <summary>
        /// Initializes a new instance of the <see cref="FmsgStream"/> class.
        /// </summary>
        /// <param name="logger">Strategy to use for logging purposes.</param>
        public FmsgStream(ILogger logger = null)
        {
            // New instances start Idle, the only state from which Connect is accepted. Setting the
            // property directly here raises no StateChanged.
            State = FmsgStreamState.Idle;
            _Stream = new SynchronizedMemoryStream();
            _FmsgMessageBinaryReader = new FmsgMessageBinaryReader(_Stream);
            _Logger = logger ?? new NoOpLogger();
        }

        /// <summary>
        /// A fresh GUID string per instance, fixed for its lifetime.
        /// </summary>
        public string Id { get; } = Guid.NewGuid().ToString();

        public FmsgStreamState State { get; private set; }

        public bool IsServer { get; private set; }

        public ConnectionInformation ConnectionInformation { get; set; }

        /// <summary>
        /// Gets a value indicating whether the socket is connected to an endpoint and operational.
        /// </summary>
        public bool Connected => State == FmsgStreamState.Connected && _Socket.IsConnected();

        /// <summary>
        /// True for every state in which no connection is usable, Connecting included.
        /// Authenticating, Connected and Disconnecting give false, so during Authenticating both
        /// Connected and Disconnected are false.
        /// </summary>
        public bool Disconnected
        {
            get
            {
                switch (State)
                {
                    case FmsgStreamState.Disconnected:
                    case FmsgStreamState.Idle:
                    case FmsgStreamState.Error:
                    case FmsgStreamState.DisconnectedEndPoint:
                    case FmsgStreamState.Connecting:
                    {
                        return true;
                    }
                    default:
                    {
                        return false;
                    }
                }
            }
        }

        public event EventHandler<FmsgStreamStateChangedEventArgs> StateChanged;

        public event EventHandler<FmsgStreamSentEventArgs> MessageSent;

        public event EventHandler MessageReceived;

        /// <summary>
        ///     Starts a new connection to the specified endpoint.
        /// </summary>
        /// <param name="address">Address identifying where to connect to. This could either be an hostname or IP address.</param>
        /// <param name="port">Port to connect to.</param>
        /// <param name="encrypted">Boolean indicating whether a TLS connection should be used to secure the connection.</param>
        public void Connect(string address, int port, bool encrypted = false)
        {
            // The whole setup runs under _SyncState, so a concurrent Connect or Dispose cannot
            // interleave with the state checks.
            lock (_SyncState)
            {
                // Checked first so a disconnected stream gets the specific reuse message rather
                // than the generic not-idle one.
                AssertIsNotReused();
                AssertIsIdle();

                _Host = address;
                IsServer = false;
                _IsEncrypted = encrypted;

                // A null endpoint throws below. At that point the state is still Idle, but _Host,
                // IsServer and _IsEncrypted have already been set.
                var endPoint = IpEndpointResolver.Resolve(address, port);

                if (endPoint != null)
                {
                    // StateChanged for Connecting is raised before the connect begins;
                    // ConnectCallback then moves on to Authenticating, Connected or Error.
                    UpdateState(FmsgStreamState.Connecting);
                    _Socket.Dispose();
                    // The new socket uses the endpoint's address family, so IPv6 endpoints can be
                    // reached. NoDelay disables Nagle's algorithm, so small messages are not held
                    // back for batching.
                    _Socket = new Socket(endPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp) {NoDelay = true};

                    // If the callback completes synchronously on this thread, it re-enters
                    // _SyncState, which the monitor allows.
                    _Socket.BeginConnect(endPoint, ConnectCallback, this);
                }
                else
                {
                    throw new InvalidOperationException("Invalid endpoint address supplied.");
                }
            }
        }

        /// <summary>
        /// Server side: adopts an accepted socket. A non-null certificate turns on TLS with this
        /// end authenticating as server. With a null certificate the stream goes straight to
        /// Connected and starts reading.
        /// </summary>
        public void Connect(Socket socket, ConnectionInformation info, X509Certificate encryptionCertificate = null)
        {
            lock (_SyncState)
            {
                AssertIsNotReused();
                AssertIsIdle();
                // An unconnected socket throws here, before any field has been changed.
                AssertIsConnected(socket);

                IsServer = true;
                _IsEncrypted = encryptionCertificate != null;
                _Certificate = encryptionCertificate;

                _Socket = socket;
                ConnectionInformation = info;

                // Must run after _IsEncrypted and IsServer are set, because it reads them to
                // decide whether and how to wrap the socket in an SslStream.
                SetupCommunicationStreams(socket);

                if (_IsEncrypted)
                {
                    // The handshake completes in EndAuthenticate, and reading starts only after it
                    // succeeds. The server requires no client certificate, allows TLS 1.0 to 1.2
                    // and skips revocation checks.
                    UpdateState(FmsgStreamState.Authenticating);
                    ((SslStream) _SocketStream).BeginAuthenticateAsServer(_Certificate, false, SslProtocols.Tls12 | SslProtocols.Tls11 | SslProtocols.Tls, false, EndAuthenticate, null);
                    return;
                }

                UpdateState(FmsgStreamState.Connected);
                StartReceiving();
            }
        }

        /// <summary>
        /// Completes either handshake on a callback thread without taking _SyncState. A false
        /// IsAuthenticated, or any exception from the End call, sends the stream to Error through
        /// HandleSocketError.
        /// </summary>
        void EndAuthenticate(IAsyncResult result)
        {
            var sslStream = (SslStream) _SocketStream;
            try
            {
                if (IsServer)
                {
                    sslStream.EndAuthenticateAsServer(result);
                }
                else
                {
                    sslStream.EndAuthenticateAsClient(result);
                }

                if (sslStream.IsAuthenticated)
                {
                    UpdateState(FmsgStreamState.Connected);
                    StartReceiving();
                }
                else
                {
                    HandleSocketError("SSL Authentication failed.");
                }
            }
            catch (Exception exception)
            {
                HandleSocketError(exception:exception);
            }
        }

        /// <summary>
        /// Only the two disconnected states count as reuse. An Error state passes here and is then
        /// rejected by AssertIsIdle.
        /// </summary>
        void AssertIsNotReused()
        {
            if (State == FmsgStreamState.Disconnected || State == FmsgStreamState.DisconnectedEndPoint)
            {
                throw new InvalidOperationException("A disconnected socket cannot be reused.");
            }
        }

        void AssertIsIdle()
        {
            if (State != FmsgStreamState.Idle)
            {
                throw new InvalidOperationException("Unable to connect to endpoint, because the socket is not idle.");
            }
        }

        /// <summary>
        /// Checks the supplied socket itself, not this stream's state.
        /// </summary>
        static void AssertIsConnected(Socket socket)
        {
            if (!socket.Connected)
            {
                throw new InvalidOperationException("The supplied socket is not connected to an endpoint.");
            }
        }

        /// <summary>
        /// Uses the Connected property, so it fails in every state except Connected, Authenticating
        /// included.
        /// </summary>
        void AssertIsConnected()
        {
            if (!Connected)
            {
                throw new InvalidOperationException("The supplied socket is not connected to an endpoint.");
            }
        }

        void AssertIsNotDisconnecting()
        {
            if (State == FmsgStreamState.Disconnecting)
            {
                throw new InvalidOperationException("The supplied socket is busy disconnecting.");
            }
        }

        /// <summary>
        ///     Disconnects from current endpoint.
        /// </summary>
        public void Disconnect()
        {
            lock (_SyncState)
            {
                AssertIsConnected();
                AssertIsNotDisconnecting();

                // Entering Disconnecting cancels both token sources through UpdateState. Blocked
                // Receive calls are released, and further Send or Receive calls are refused before
                // the socket goes down.
                UpdateState(FmsgStreamState.Disconnecting);
                // Shutting down the send side signals end of stream to the peer. A pending read
                // that then ends with zero bytes is not treated as an error while Disconnecting.
                _Socket.Shutdown(SocketShutdown.Send);
                // The socket is not kept for reuse; DisconnectCallback sets the final Disconnected
                // state.
                _Socket.BeginDisconnect(false, DisconnectCallback, this);
            }
        }

        /// <summary>
        /// Runs only from UpdateState; once cancelled, the sources stay cancelled for the life of
        /// the instance.
        /// </summary>
        void CancelBlockingSendRecvOperations()
        {
            _InternalSendCancellationTokenSource.Cancel();
            _InternalRecvCancellationTokenSource.Cancel();
        }

        /// <summary>
        /// Runs under _SyncState like Connect. On success it builds the communication streams, then
        /// either begins client authentication or goes Connected and starts reading. Any failure, a
        /// disposed socket included, ends in HandleSocketError.
        /// </summary>
        void ConnectCallback(IAsyncResult ar)
        {
            lock (_SyncState)
            {
                try
                {
                    // When the connection failed this throws, landing in the catch blocks below
                    // with the state still Connecting until HandleSocketError sets Error.
                    _Socket.EndConnect(ar);

                    SetupCommunicationStreams(_Socket);
                    if (_IsEncrypted)
                    {
                        UpdateState(FmsgStreamState.Authenticating);
                        var sslStream = (SslStream) _SocketStream;
                        // The client offers a collection holding one newly constructed
                        // X509Certificate2 as its client certificates. _Host, the address given to
                        // Connect, is the server name the handshake checks.
                        var certs = new X509Certificate2Collection(new[] { new X509Certificate2() });
                        sslStream.BeginAuthenticateAsClient(_Host, certs, SslProtocols.Tls12 | SslProtocols.Tls11 | SslProtocols.Tls, false, EndAuthenticate, null);
                    }
                    else
                    {
                        UpdateState(FmsgStreamState.Connected);
                        StartReceiving();
                    }
                }
                catch (SocketException exception)
                {
                    HandleSocketError(exception:exception);
                }
                catch (IOException exception)
                {
                    HandleSocketError(exception:exception);
                }
                catch (ObjectDisposedException)
                {
                    HandleSocketError("Connect callback invoked on disposed FmsgStream");
                }
                catch (Exception exception)
                {
                    HandleSocketError(exception:exception);
                }
            }
        }

        /// <summary>
        /// The server wrap uses SslStream's default certificate validation; the client wrap
        /// installs SslValidationCallback.
        /// </summary>
        void SetupCommunicationStreams(Socket socket)
        {
            _SocketStream = new NetworkStream(socket);
            if (_IsEncrypted)
            {
                if (IsServer)
                {
                    _SocketStream = new SslStream(_SocketStream);
                }
                else
                {
                    _SocketStream = new SslStream(_SocketStream, false, SslValidationCallback, null);
                }
            }
        }

        /// <summary>
        /// Accepts the server certificate only when there are no policy errors at all. A name
        /// mismatch, a chain error or a missing certificate therefore fails the handshake, and
        /// EndAuthenticate turns that into Error.
        /// </summary>
        bool SslValidationCallback(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            if (sslPolicyErrors == SslPolicyErrors.None)
            {
                return true;
            }

            //Fail if any SSL error, a certificate chain error included
            return false;
        }

        /// <summary>
        /// Each call arms one read, and ReceiveCallback calls it again after processing, which
        /// forms the read loop. Only socket and I/O exceptions are caught here.
        /// </summary>
        void StartReceiving()
        {
            try
            {
                _SocketStream.BeginRead(_ReceiveBuffer, 0, ReceiveBufferSize, ReceiveCallback, this);
            }
            catch (SocketException exception)
            {
                HandleSocketError(exception:exception);
            }
            catch (IOException exception)
            {
                HandleSocketError(exception:exception);
            }
        }

        /// <summary>
        /// Runs on an I/O thread without _SyncState. The byte count picks the path: a positive
        /// count means data, zero means the peer closed its side.
        /// </summary>
        void ReceiveCallback(IAsyncResult ar)
        {
            try
            {
                var bytesRead = _SocketStream.EndRead(ar);
                if (bytesRead > 0)
                {
                    // Only the first bytesRead bytes are valid. A 300-byte read copies buffer
                    // positions 0 to 299 and ignores the older contents beyond them.
                    _Stream.Write(_ReceiveBuffer.Take(bytesRead).ToArray());

                    var messageReceived = false;
                    FmsgMessage msg;
                    // Drains every message the reader can produce from the buffered bytes and
                    // stops at the first null, so a read that completes three messages queues all
                    // three.
                    do
                    {
                        msg = _FmsgMessageBinaryReader.ReadMessage();
                        if (msg != null)
                        {
                            _ReceivedMessageQueue.Add(msg);
                            messageReceived = true;
                        }
                    }
                    while (msg != null);

                    // Raised once per read that queued at least one message, not once per message:
                    // a read that queued three messages raises it once.
                    if (messageReceived && MessageReceived != null)
                    {
                        MessageReceived(this, EventArgs.Empty);
                    }

                    // Rearming happens after the event, so a handler that blocks delays the next
                    // read.
                    StartReceiving();
                }
                else
                {
                    //no bytes received, but no error occured == other party just kindly dissappeared, lights turned off
                    if (State != FmsgStreamState.Disconnecting && State != FmsgStreamState.Disconnected)
                    {
                        // A close initiated by the peer moves the state to DisconnectedEndPoint,
                        // which cancels pending waits. It is skipped if this end is already
                        // disconnecting.
                        this.DisposeSocket(FmsgStreamState.DisconnectedEndPoint);
                    }
                }
            }
            catch (SocketException exception)
            {
                HandleSocketError(exception:exception);
            }
            catch (IOException exception)
            {
                //Reading from the SslStream throws a 'the handshake failed' exceptions when the connection is closed unexpectedly while performing a read
                if (exception.InnerException is SocketException innerException && innerException.SocketErrorCode == SocketError.ConnectionReset)
                {
                    // A reset from the peer, wrapped in an IOException by the stream, is treated
                    // as the peer leaving rather than as an error.
                    this.DisposeSocket(FmsgStreamState.DisconnectedEndPoint);
                }
                //A read that our own Disconnect ends is no error, as with no bytes received above
                else if (State != FmsgStreamState.Disconnecting)
                {
                    // Outside Disconnecting, the failure sets Error, disposes the socket and
                    // closes the stream, and the read loop is not restarted.
                    HandleSocketError(exception:exception);
                }
            }
            catch (ObjectDisposedException)
            {
                // A disposed stream or socket lands here. HandleSocketError leaves a Disconnected
                // state as it is and only closes the stream again.
                HandleSocketError("Receive callback invoked on disposed FmsgStream");
            }
            catch (Exception exception)
            {
                HandleSocketError(exception:exception);
            }
        }

        /// <summary>
        /// Completes the graceful shutdown begun by Disconnect. Success moves Disconnecting to
        /// Disconnected and raises StateChanged; failures go to Error.
        /// </summary>
        void DisconnectCallback(IAsyncResult ar)
        {
            lock (_SyncState)
            {
                try
                {
                    _Socket.EndDisconnect(ar);
                    UpdateState(FmsgStreamState.Disconnected);
                }
                catch (SocketException exception)
                {
                    HandleSocketError(exception:exception);
                }
                catch (IOException exception)
                {
                    HandleSocketError(exception:exception);
                }
                catch (ObjectDisposedException)
                {
                    HandleSocketError("invalid socket");
                }
                catch (Exception exception)
                {
                    HandleSocketError(exception:exception);
                }
            }
        }

        /// <summary>
        ///     Provides a hook into the send queue, allowing consumers of the stream to monitor messages being sent.
        /// </summary>
        protected virtual void OnBeforeSend()
        {
        }

        /// <summary>
        /// Starts writing the next queued message when none is in flight. Send calls it after each
        /// enqueue and ContinueSending after each completed message, so at most one write chain is
        /// active and messages go out in queue order.
        /// </summary>
        void StartSending()
        {
            lock (_SyncSendBuffer)
            {
                if (_SendBuffer != null || !_SendMessageQueue.Any())
                {
                    //Socket is currently busy, or nothing to send
                    return;
                }

                // The hook runs only when a message is about to be taken, never on the early
                // return.
                OnBeforeSend();
                try
                {
                    // This Take does not wait: the queue was just seen non-empty, and takes happen
                    // only inside this lock.
                    _PendingSendMsg = _SendMessageQueue.Take();
                    // The dequeue callback runs under the send lock, before serialization and
                    // before any byte is written.
                    _PendingSendMsg.OnMessageDequeued?.Invoke();
                    _SendBuffer = FmsgMessageSerializer.Serialize(_PendingSendMsg.Message);
                    _SendOffset = 0;

                    // The requested length travels as the async state, and SendCallback adds it to
                    // _SendOffset. For a 120-byte message the offset moves from 0 to 120 on
                    // completion.
                    _SocketStream.BeginWrite(_SendBuffer, _SendOffset, _SendBuffer.Length, SendCallback, _SendBuffer.Length);
                }
                catch (SocketException exception)
                {
                    HandleSocketError(exception:exception);
                }
                catch (IOException exception)
                {
                    HandleSocketError(exception:exception);
                }
                catch (ObjectDisposedException)
                {
                    HandleSocketError("invalid socket");
                }
            }
        }

        /// <summary>
        /// Runs on an I/O thread. EndWrite reports no byte count, so the length recorded at
        /// BeginWrite is taken as written. A positive value advances the offset; zero goes to the
        /// closing branch.
        /// </summary>
        void SendCallback(IAsyncResult ar)
        {
            try
            {
                _SocketStream.EndWrite(ar);
                var len = (int) ar.AsyncState;
                if (len > 0)
                {
                    // The whole remaining length is requested each time, so one completion
                    // normally makes the offset equal the buffer length: 0 + 120 = 120 for a
                    // 120-byte buffer.
                    _SendOffset += len;
                    ContinueSending();
                }
                else
                {
                    //connection closed
                    if (State != FmsgStreamState.Disconnecting && State != FmsgStreamState.Disconnected)
                    {
                        this.DisposeSocket(FmsgStreamState.DisconnectedEndPoint);
                    }
                }
            }
            catch (SocketException exception)
            {
                HandleSocketError(exception:exception);
            }
            catch (IOException exception)
            {
                //Writing to the SslStream throws a 'the handshake failed' exceptions when the connection is closed unexpectedly while performing a write
                if (exception.InnerException is SocketException innerException && innerException.SocketErrorCode == SocketError.ConnectionReset)
                {
                    // A peer reset during a write is treated as the peer leaving, as in
                    // ReceiveCallback.
                    this.DisposeSocket(FmsgStreamState.DisconnectedEndPoint);
                }
                else
                {
                    // Unlike the receive path, any other IOException becomes Error even while
                    // Disconnecting.
                    HandleSocketError(exception:exception);
                }
            }
            catch (ObjectDisposedException)
            {
                HandleSocketError("invalid socket");
            }
            catch (Exception exception)
            {
                HandleSocketError(exception:exception);
            }
        }

        /// <summary>
        /// Called after each completed write. It either finishes the current message or writes the
        /// rest of the buffer from _SendOffset.
        /// </summary>
        void ContinueSending()
        {
            lock (_SyncSendBuffer)
            {
                if (EntireBufferSent())
                {
                    // Raised under the send lock before the buffer is cleared. A handler that
                    // calls Send on this thread queues its message, but Send's StartSending
                    // returns early, leaving the message for the StartSending call below.
                    MessageSent?.Invoke(this, new FmsgStreamSentEventArgs(_PendingSendMsg.Message));
                    _SendBuffer = null;
                    _PendingSendMsg = null;
                    StartSending();
                }
                else
                {
                    try
                    {
                        // The rest is the length minus the offset: a 120-byte buffer at offset 80
                        // writes its last 40 bytes.
                        var lenToSend = _SendBuffer.Length - _SendOffset;
                        _SocketStream.BeginWrite(_SendBuffer, _SendOffset, lenToSend, SendCallback, lenToSend);
                    }
                    catch (SocketException exception)
                    {
                        HandleSocketError(exception:exception);
                    }
                    catch (IOException exception)
                    {
                        HandleSocketError(exception:exception);
                    }
                    catch (ObjectDisposedException)
                    {
                        HandleSocketError("invalid socket");
                    }
                }
            }
        }

        /// <summary>
        /// Requires _SendBuffer to be non-null; only ContinueSending calls it, after a write.
        /// </summary>
        bool EntireBufferSent() => _SendOffset == _SendBuffer.Length;

        /// <summary>
        /// Does nothing when the state is unchanged, so StateChanged fires only on real transitions
        /// and a repeated error is not reported twice. Terminal states cancel both token sources
        /// before handlers run.
        /// </summary>
        void UpdateState(FmsgStreamState state, string message)
        {
            if (state != State)
            {
                State = state;

                switch (State)
                {
                    case FmsgStreamState.Error:
                    case FmsgStreamState.Disconnected:
                    case FmsgStreamState.Disconnecting:
                    case FmsgStreamState.DisconnectedEndPoint:
                    {
                        CancelBlockingSendRecvOperations();
                        break;
                    }
                }

                // Handlers run synchronously on whichever thread changed the state, often an I/O
                // callback thread, and sometimes inside _SyncState or the send lock.
                StateChanged?.Invoke(this, new FmsgStreamStateChangedEventArgs(State, message));
            }
        }

        void UpdateState(FmsgStreamState state)
        {
            // Passes an empty message for transitions that carry no text.
            UpdateState(state, string.Empty);
        }

        /// <summary>
        /// Shared failure path for the callbacks. With only an exception, the message defaults to
        /// the exception's text; with neither argument, the state change carries a null message.
        /// </summary>
        void HandleSocketError(string message = null, Exception exception = null)
        {
            //If the state is already 'Disconnected' we don't want to update it to 'Error' - it results in incorrect grabbing of '_ReceivedMessageQueue.Take'. After disconnect is called general error handling shouldn't apply anymore
            if (State != FmsgStreamState.Disconnected)
            {
                if (exception != null)
                {
                    _Logger.LogException(exception);

                    if (message == null)
                    {
                        message = exception.Message;
                    }
                }

                // If the state is already Error, no second StateChanged is raised, but the
                // exception is still logged and the socket disposed again.
                UpdateState(FmsgStreamState.Error, message);
                _Socket.Dispose();
            }

            // Runs even when already Disconnected, so a failure after Disconnect still closes the
            // stream.
            ForceCloseSocketStream();
        }

        /// <summary>
        /// Reads the field once, so Close and Dispose act on the same object. Any exception from
        /// closing is swallowed.
        /// </summary>
        void ForceCloseSocketStream()
        {
            try
            {
                Stream temp = _SocketStream;
                temp?.Close();
                temp?.Dispose();
            }
            catch
            {
                //Nothing really to do if this goes wrong anyway
            }
        }

        /// <summary>
        ///     Returns the next received message, blocking until one is available.
        /// </summary>
        public FmsgMessage Receive()
        {
            // Fails unless the state is Connected, so messages still queued after a disconnect or
            // error cannot be read through this method.
            AssertIsConnected();

            if (_InternalRecvCancellationTokenSource.IsCancellationRequested)
            {
                throw new InvalidOperationException("The socket is stopped");
            }

            // Blocks until a message is queued. Cancellation from a disconnect or error ends the
            // wait with OperationCanceledException.
            return _ReceivedMessageQueue.Take(_InternalRecvCancellationTokenSource.Token);
        }

        /// <summary>
        /// Returns only messages already queued, without waiting for new ones; with nothing queued
        /// it returns an empty list.
        /// </summary>
        public IEnumerable<FmsgMessage> ReceiveAll()
        {
            AssertIsConnected();

            var msgs = new List<FmsgMessage>();
            // Any() enumerates a snapshot of the queue, and each pass takes one message through
            // Receive.
            while (_ReceivedMessageQueue.Any())
            {
                msgs.Add(Receive());
            }

            return msgs;
        }

        /// <summary>
        ///     Enqueue a message for sending, the message will be sent over the socket shortly after queueing.
        ///     If the client is still connecting to the other endpoint the message will be sent after a connection has been established.
        /// </summary>
        /// <param name="msg">Message to send to other party.</param>
        /// <param name="onMessageQueued">A <see cref="Action" /> that is called after the supplied <see cref="FmsgMessage"/> has been queued for sending.</param>
        /// <param name="onMessageDequeued">A <see cref="Action" /> that is called after the supplied <see cref="FmsgMessage"/> is actually being sent.</param>
        public void Send(FmsgMessage msg, Action onMessageQueued = null, Action onMessageDequeued = null)
        {
            // Requires the Connected state, so a message cannot be queued while Connecting or
            // Authenticating.
            AssertIsConnected();

            if (_InternalSendCancellationTokenSource.IsCancellationRequested)
            {
                throw new InvalidOperationException("The socket is stopped");
            }

            var entry = new OutgoingMessageQueueEntry {Message = msg, OnMessageDequeued = onMessageDequeued};
            // The queue is unbounded, so the add does not wait. A token cancelled in the meantime
            // makes it throw instead.
            _SendMessageQueue.Add(entry, _InternalSendCancellationTokenSource.Token);
            // Runs on the caller's thread after the add succeeded, before any write starts.
            onMessageQueued?.Invoke();

            // A write begins here only when no other message is in flight; otherwise the running
            // write chain picks this entry up.
            StartSending();
        }

        /// <summary>
        /// Any exception from Send, such as not being connected or being stopped, yields false.
        /// This overload passes no callbacks.
        /// </summary>
        public bool TrySend(FmsgMessage msg)
        {
            try
            {
                Send(msg);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Pairs a message with its optional dequeue callback, so the callback runs when
        /// StartSending takes the message, not when it is queued.
        /// </summary>
        class OutgoingMessageQueueEntry
        {
            public FmsgMessage Message { get; set; }

            public Action OnMessageDequeued { get; set; }
        }

        /// <summary>
        ///     Finalizes an instance of the <see cref="FmsgStream" /> class.
        /// </summary>
        ~FmsgStream()
        {
            // Runs the same cleanup as Dispose on the finalizer thread, which includes taking
            // _SyncState and possibly raising StateChanged.
            Dispose(false);
        }

        /// <summary>
        /// Returns the current socket, which Connect may have replaced since construction and which
        /// may already be disposed.
        /// </summary>
        protected Socket GetSocket()
        {
            return _Socket;
        }

        /// <summary>
        ///     Releases unmanaged and - optionally - managed resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        ///     Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing">
        ///     <c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only
        ///     unmanaged resources.
        /// </param>
        void Dispose(bool disposing)
        {
            // Held so disposal cannot interleave with Connect, Disconnect or the connect and
            // disconnect callbacks.
            lock (_SyncState)
            {
                // A stream already disconnecting or disconnected keeps its state. Any other state,
                // Idle or Error included, becomes Disconnected and raises StateChanged.
                if (State != FmsgStreamState.Disconnecting && State != FmsgStreamState.Disconnected && State != FmsgStreamState.DisconnectedEndPoint)
                {
                    DisposeSocket(FmsgStreamState.Disconnected);
                }

                // The socket stream is closed in every case, even when the state was left
                // unchanged.
                ForceCloseSocketStream();
            }

            // Only the explicit Dispose suppresses finalization, since the finalizer passes false.
            if (disposing)
            {
                //suppress finalization since resources are manually released
                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// The state is updated first, so StateChanged handlers run and the tokens are cancelled
        /// before the socket is disposed.
        /// </summary>
        void DisposeSocket(FmsgStreamState disposeState = FmsgStreamState.Disconnected)
        {
            UpdateState(disposeState);
            _Socket.Dispose();
        }
    }
}
