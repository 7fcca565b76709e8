/*
 * Drives one SDK server connection from a WinForms form. It reads address and credentials from
 * text boxes and mirrors SDK state changes into a status label and a connect button. The button's
 * caption (Connect, CONNECT, Connecting, RETRY, Disconnect, Closing) is shared state: it decides
 * whether a click connects or disconnects and whether the retry countdown runs. ToggleConnect
 * either races a connect attempt against a configured timeout or tears the server down, swapping a
 * failed or discarded server for a fresh one. TickReconnect calls ToggleConnect with a null sender
 * after a growing delay. SyncContext must be set before ToggleConnect runs, since that method
 * posts all its text updates through it.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using VALRAVIA.RIS.Networking;
using VALRAVIA.RIS.Sdk;
using VALRAVIA.RIS.Sdk.Logging;

namespace quateVia
{
    /// <summary>
    /// Owns the RIS SDK connection lifecycle (Connect / Disconnect / reconnect loop).
    /// </summary>
    internal sealed class RisConnection
    {
        /// <summary>
        /// Countdown lengths, counted in TickReconnect calls, between automatic attempts; the last
        /// value repeats once reached.
        /// </summary>
        private static readonly int[] ReconnectBackoffSeconds = { 1, 2, 5, 10 };

        private readonly TextBox _edtServer;
        private readonly TextBox _edtPort;
        private readonly TextBox _edtUser;
        private readonly TextBox _edtPassword;
        private readonly Button _btnConnect;
        private readonly Label _labStatus;
        private readonly System.Windows.Forms.Timer _reconnectTimer;

        /// <summary>
        /// True means the user asked to be disconnected, so ToggleConnect tears down instead of
        /// connecting.
        /// </summary>
        private bool _disableConnection;
        /// <summary>
        /// Set for the whole connect attempt, so a second ToggleConnect during the await does not
        /// start another one.
        /// </summary>
        private volatile bool _connectingInProgress;
        private bool _reconnecting;
        /// <summary>
        /// Index into ReconnectBackoffSeconds; together with the next field it forms the retry
        /// countdown.
        /// </summary>
        private int _reconnectBackoffStep;
        private int _secondsUntilNextReconnect = ReconnectBackoffSeconds[0];

        /// <summary>
        /// Replaced by a new instance after a timeout, a failure or most teardowns, so a reference
        /// held elsewhere may point at a detached, disposed server.
        /// </summary>
        public IRisServerSdk Server { get; private set; }
        public SynchronizationContext SyncContext { get; set; }

        public event EventHandler? BeforeTeardown;
        public event EventHandler<RisConnectionStateChangedEventArgs>? StateChanged;

        private SynchronizationContext _syncContext => SyncContext;

        public RisConnection(
            TextBox edtServer,
            TextBox edtPort,
            TextBox edtUser,
            TextBox edtPassword,
            Button btnConnect,
            Label labStatus,
            System.Windows.Forms.Timer reconnectTimer,
            bool disableConnection)
        {
            _edtServer = edtServer;
            _edtPort = edtPort;
            _edtUser = edtUser;
            _edtPassword = edtPassword;
            _btnConnect = btnConnect;
            _labStatus = labStatus;
            _reconnectTimer = reconnectTimer;
            _disableConnection = disableConnection;

            // Create and subscribe always come as a pair; every later replacement repeats both
            // lines.
            Server = RisServerSdkFactory.Create(null);
            Server.ConnectionStateChanged += OnConnectionStateChanged;
        }

        public void SetDisableConnection(bool value) => _disableConnection = value;

        /// <summary>Detaches from the SDK so no state-change callbacks fire during teardown.</summary>
        public void PrepareForShutdown() =>
            Server.ConnectionStateChanged -= OnConnectionStateChanged;

        /// <summary>
        /// Returns true for every state outside the five listed. Transitional states such as
        /// Connecting, Authenticating or Reconnecting therefore count as connected and keep
        /// TickReconnect from counting down.
        /// </summary>
        public bool Connected()
        {
            if (Server.ConnectionState == RisConnectionState.Disconnecting
                || Server.ConnectionState == RisConnectionState.ConnectionLost
                || Server.ConnectionState == RisConnectionState.AuthenticationFailed
                || Server.ConnectionState == RisConnectionState.ConnectionFailed
                || Server.ConnectionState == RisConnectionState.Idle)
            {
                return false;
            }
            return true;
        }

        private void UpdateConnectionStatus(string connectState, string connectButtonText, bool connectButtonEnable)
        {
            // When called off the button's UI thread, it re-queues itself there with BeginInvoke
            // and returns without waiting.
            if (_btnConnect.InvokeRequired)
            {
                _btnConnect.BeginInvoke(new MethodInvoker(() =>
                    UpdateConnectionStatus(connectState, connectButtonText, connectButtonEnable)));
                return;
            }

            _labStatus.Text = connectState;
            // An empty caption argument leaves the button text as it is.
            if (connectButtonText != "")
            {
                _btnConnect.Text = connectButtonText;
            }
            _btnConnect.Enabled = connectButtonEnable;
        }

        /// <summary>
        /// Maps each SDK state to label and button text. The exact captions matter, because
        /// ToggleConnect and TickReconnect compare against them case-sensitively.
        /// </summary>
        private void OnConnectionStateChanged(object? sender, RisConnectionStateChangedEventArgs e)
        {
            switch (e.State)
            {
                case RisConnectionState.Connecting:
                    UpdateConnectionStatus("Connecting to the server", "", true);
                    break;
                case RisConnectionState.ConnectionFailed:
                    UpdateConnectionStatus("Connection failed to establish", "CONNECT", true);
                    break;
                case RisConnectionState.Authenticating:
                    UpdateConnectionStatus("Connection is open, trying to authenticate", "", true);
                    break;
                case RisConnectionState.AuthenticationFailed:
                    UpdateConnectionStatus("Failed to authenticate", "Connect", true);
                    break;
                case RisConnectionState.Streaming:
                    UpdateConnectionStatus("Receiving streaming data", "Disconnect", true);
                    _reconnecting = false;
                    break;
                case RisConnectionState.Reconnecting:
                    UpdateConnectionStatus("Trying to reconnect...", "", true);
                    break;
                case RisConnectionState.Disconnected:
                    UpdateConnectionStatus("Stopped receiving streaming data", "", true);
                    _reconnecting = true;
                    break;
                case RisConnectionState.Disconnecting:
                    UpdateConnectionStatus("Explicitly killed the connection", "Connect", true);
                    break;
                case RisConnectionState.ConnectionLost:
                    UpdateConnectionStatus("Server has gone offline", "CONNECT", true);
                    break;
                default:
                    break;
            }

            // Forwarded for every state, including those the switch ignores, after the UI update
            // has been requested.
            StateChanged?.Invoke(sender, e);
        }

        /// <summary>
        /// The sender decides the outcome: the button re-derives the disconnect flag from its
        /// caption, and null marks a retry from TickReconnect. The form as sender marks a teardown
        /// that creates no replacement server. Being async void, it cannot be awaited.
        /// </summary>
        public async void ToggleConnect(object? sender, EventArgs e)
        {
            // The timer is off for the whole call, including the awaited connect, so TickReconnect
            // cannot re-enter; it is turned back on at the end.
            _reconnectTimer.Enabled = false;

            if (sender == _btnConnect)
            {
                // A click on a caption other than Connect, CONNECT, Connecting or RETRY (e.g.
                // Disconnect) sets the flag; a click on one of those four clears it and so asks to
                // connect.
                _disableConnection = _btnConnect.Text != "Connect"
                                     && _btnConnect.Text != "CONNECT"
                                     && _btnConnect.Text != "Connecting"
                                     && _btnConnect.Text != "RETRY";
            }

            // The user name may be empty, but host, port and password may not. A server already
            // Streaming or Connecting is left alone.
            if (!_disableConnection && !_connectingInProgress && Server != null
                && _edtServer.Text != "" && _edtPort.Text != "" && _edtPassword.Text != ""
                && Server.ConnectionState != RisConnectionState.Streaming
                && Server.ConnectionState != RisConnectionState.Connecting)
            {
                try
                {
                    _connectingInProgress = true;
                    // Posted rather than set directly, so the caption changes only when the
                    // context processes it.
                    _syncContext.Post(_ => _btnConnect.Text = "Connecting", null);

                    // The address is host and port joined with a colon, e.g. host and 1234 give
                    // host:1234.
                    var connectTask = Server.ConnectAsync(
                        _edtServer.Text + ":" + _edtPort.Text,
                        _edtUser.Text,
                        _edtPassword.Text,
                        EncryptionMethod.None,
                        null,
                        30000);

                    // A separate deadline read from settings; whichever task finishes first
                    // decides the branch below.
                    var timeoutTask = Task.Delay(TimeSpan.FromSeconds(
                        quateVia.Properties.Settings.Default.ConnectTimeoutSeconds));

                    // Resumes on the captured context, so the caption reads below run where the
                    // attempt began.
                    var winner = await Task.WhenAny(connectTask, timeoutTask).ConfigureAwait(true);

                    if (winner == timeoutTask)
                    {
                        // A server still Connecting at the deadline is abandoned. It is detached
                        // first so its late events cannot touch the UI, then disposed on the
                        // thread pool with errors swallowed, so the caller does not wait on it.
                        if (Server.ConnectionState == RisConnectionState.Connecting)
                        {
                            var staleRisServer = Server;
                            staleRisServer.ConnectionStateChanged -= OnConnectionStateChanged;

                            // While the caption is Closing, no replacement server is created.
                            if (_btnConnect.Text != "Closing")
                            {
                                Server = RisServerSdkFactory.Create(null);
                                Server.ConnectionStateChanged += OnConnectionStateChanged;
                            }

                            Task.Run(() =>
                            {
                                try { staleRisServer.Dispose(); } catch { }
                            });
                        }

                        // A Connect caption means the user disconnected meanwhile and is kept. Any
                        // other caption becomes RETRY, which lets TickReconnect count down.
                        if (_btnConnect.Text != "Connect")
                        {
                            _syncContext.Post(_ => _btnConnect.Text = "RETRY", null);
                        }
                        _syncContext.Post(_ => _labStatus.Text = "Connection attempt timed out.", null);

                        BeforeTeardown?.Invoke(this, EventArgs.Empty);

                        // Reading Exception marks a later fault of the abandoned task as observed,
                        // so it does not reach the UnobservedTaskException handler.
                        _ = connectTask.ContinueWith(t =>
                        {
                            AggregateException? ae = t.Exception;
                        }, TaskContinuationOptions.OnlyOnFaulted);
                    }
                    else
                    {
                        // The connect task finished first. Success posts Connected; a fault is
                        // rethrown by the await below and handled in catch.
                        if (!connectTask.IsFaulted)
                        {
                            _syncContext.Post(_ => _labStatus.Text = "Connected", null);
                            _syncContext.Post(_ => _btnConnect.Text = "Disconnect", null);
                        }

                        await connectTask.ConfigureAwait(true);
                    }
                }
                catch (Exception exception)
                {
                    // Shows the full exception text, stack trace included, in the status label.
                    _syncContext.Post(_ => _labStatus.Text = exception.ToString(), null);

                    // Same replacement as on timeout, but the RETRY caption and BeforeTeardown
                    // happen only outside shutdown.
                    var staleRisServer = Server;
                    staleRisServer.ConnectionStateChanged -= OnConnectionStateChanged;

                    if (_btnConnect.Text != "Closing")
                    {
                        Server = RisServerSdkFactory.Create(null);
                        Server.ConnectionStateChanged += OnConnectionStateChanged;
                        if (_btnConnect.Text != "Connect")
                        {
                            _syncContext.Post(_ => _btnConnect.Text = "RETRY", null);
                        }
                        BeforeTeardown?.Invoke(this, EventArgs.Empty);
                    }

                    Task.Run(() =>
                    {
                        try { staleRisServer.Dispose(); } catch { }
                    });
                }
                finally
                {
                    // Cleared on every outcome so the next call can start an attempt.
                    _connectingInProgress = false;
                }
            }
            else if (_disableConnection && Server != null
                     && Server.ConnectionState != RisConnectionState.Idle
                     && Server.ConnectionState != RisConnectionState.Disconnected && Server.ConnectionState != RisConnectionState.DisconnectedEndPoint
                     && Server.ConnectionState != RisConnectionState.Disconnecting)
            {
                // Subscribers are told before the server is disconnected and disposed.
                BeforeTeardown?.Invoke(this, EventArgs.Empty);
                // Detached first, so the events raised by Disconnect do not overwrite the captions
                // posted below.
                Server.ConnectionStateChanged -= OnConnectionStateChanged;
                // Only a streaming server gets an explicit Disconnect; other active states go
                // straight to Dispose.
                if (Server.ConnectionState == RisConnectionState.Streaming)
                {
                    Server.Disconnect();
                }
                try { Server.Dispose(); } catch { }

                // A null sender means a TickReconnect retry and is shown as RETRY, so the
                // countdown continues. Any other sender shows a plain disconnect.
                if (sender == null)
                {
                    _syncContext.Post(_ => _btnConnect.Text = "RETRY", null);
                    _syncContext.Post(_ => _labStatus.Text = "Retrying", null);
                }
                else
                {
                    _syncContext.Post(_ => _btnConnect.Text = "Connect", null);
                    _syncContext.Post(_ => _labStatus.Text = "Disconnected", null);
                }

                // When the form itself is the sender, no new server is created, and Server stays
                // the disposed instance.
                if (sender is not frmquateVia)
                {
                    Server = RisServerSdkFactory.Create(null);
                    Server.ConnectionStateChanged += OnConnectionStateChanged;
                }
            }

            // Re-enabled on every path, including when neither branch ran.
            _reconnectTimer.Enabled = true;
        }

        /// <summary>Backoff reconnect tick driven by the main form's timer.</summary>
        public void TickReconnect()
        {
            // Counts down only while the caption is none of these four and the server is in one of
            // the non-connected states, e.g. RETRY after a lost connection.
            if (_btnConnect.Text != "Connect"
                && _btnConnect.Text != "Connecting"
                && _btnConnect.Text != "Closing"
                && _btnConnect.Text != "Disconnect"
                && !Connected())
            {
                _secondsUntilNextReconnect--;
                if (_secondsUntilNextReconnect <= 0)
                {
                    // A retry with a null sender; because ToggleConnect is async void, this
                    // returns at its first await.
                    ToggleConnect(null, null);

                    // Trace: starting at 1, the first call retries and sets 2. Two calls later it
                    // retries and sets 5, then 10, and stays at 10 for every later retry.
                    if (_reconnectBackoffStep < ReconnectBackoffSeconds.Length - 1)
                    {
                        _reconnectBackoffStep++;
                    }
                    _secondsUntilNextReconnect = ReconnectBackoffSeconds[_reconnectBackoffStep];
                }
            }
            else
            {
                // Any non-retry state resets the backoff, so the next outage starts again at 1.
                _reconnectBackoffStep = 0;
                _secondsUntilNextReconnect = ReconnectBackoffSeconds[0];
            }
        }
    }
}
