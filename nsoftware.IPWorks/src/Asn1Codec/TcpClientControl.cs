/*
 * Runs one outgoing or accepted TCP connection, tracking its life in "state" (idle, connecting,
 * connected, disconnecting). ConnectInternal and DisconnectInternal start the work and hand it to
 * the transport. HandleSocketClose and ProcessIncomingData then drive it forward as the socket
 * connects and data arrives. Until the connection counts as open, incoming bytes feed a proxy
 * handshake state machine chosen by firewall type and stepped through firewallStep.
 * OnConnectionEstablished then runs CompleteConnection, which may run NegotiateSsl before
 * NotifyConnectResult moves state to connected. After that, each delivery goes to a pending
 * ReadCore, the send stream, block dispatch or DataIn. Callbacks arriving off the owning thread
 * are queued in pendingCalls and drained by WaitFor and WaitWhileConnected, and ApplyOption
 * exposes most settings by name.
 */
using System;

namespace Asn1Codec
{
	/// <summary>
	/// Base TCP client that owns one transport connection and layers proxy negotiation (HTTP
	/// CONNECT, NTLM/Negotiate, digest, SOCKS4/4A/5), TLS negotiation and line, block or stream
	/// delivery on top of it. Shared state is guarded by syncRoot, and events raised off the owning
	/// thread are queued through pendingCalls.
	/// </summary>
	internal class TcpClientControl : ScriptedSession, ISessionOptions, ISslEvents
	{
		/// <summary>
		/// Error codes carried by the MailExceptions thrown here. 100, 101, 106 and 107 come from
		/// the remote and local endpoint setters when a connection is in progress. 104 comes from
		/// ConnectInternal when the control is already connected.
		/// </summary>
		public const int ErrorRemotePortLocked = 100;
		public const int ErrorRemoteHostLocked = 101;
		public const int ErrorCode102 = 102;
		public const int ErrorAlreadyConnected = 104;
		public const int ErrorLocalPortLocked = 106;
		public const int ErrorLocalHostLocked = 107;
		public const int ErrorCode109 = 109;
		public const int ErrorCode112 = 112;
		public const int ErrorCode113 = 113;
		public const int ErrorCode116 = 116;
		public const int ErrorCode117 = 117;
		public const int ErrorCode135 = 135;
		public const int ErrorCode143 = 143;
		/// <summary>
		/// 211 is thrown by the proxy and socket setters, and by StartSslWithTimeout, when the
		/// state does not allow the action. 212 is thrown by SetSslMode while connecting or
		/// connected.
		/// </summary>
		public const int ErrorInvalidState = 211;
		public const int ErrorWhileConnected = 212;
		public const int ErrorNoPrivateKey = 223;
		public const int ErrorCode276 = 276;
		public const int ErrorNoX509Certificate = 281;
		public const int ErrorCode282 = 282;
		/// <summary>
		/// Converts the NegotiateSsl timeout, which is given in seconds, to the millisecond
		/// deadline compared against CurrentTimeMillis.
		/// </summary>
		public const int MillisecondsPerSecond = 1000;
		/// <summary>
		/// 1105 is thrown by ConnectInternal during state 1. 1117 is thrown by ReadLine, ReadCore,
		/// WriteBytes and SendChunked whenever state is not 2.
		/// </summary>
		public const int ErrorAlreadyConnecting = 1105;
		public const int ErrorNotConnected = 1117;
		public const int ErrorCode1118 = 1118;
		public const int ErrorCode1120 = 1120;
		public const int ErrorCode13001 = 13001;
		public const int ErrorCode13003 = 13003;
		/// <summary>
		/// Used when ReadCore sees the connection drop with no stored error, when a connect fails
		/// without one, and when the peer closes during TLS negotiation.
		/// </summary>
		public const int ErrorConnectionClosed = 32000;
		/// <summary>
		/// Code of every proxy handshake failure raised by the tunnel, digest, NTLM and SOCKS
		/// handlers. The digest and NTLM handlers also pass it to OnStatus before throwing.
		/// </summary>
		public const int ErrorFirewall = 118;
		/// <summary>
		/// Values returned by firewall.GetFirewallType(). HandleSocketClose and ProcessIncomingData
		/// switch on 1, 2, 3, 4, 5, 8 and 10. A value with no case there sends no proxy request and
		/// routes no response.
		/// </summary>
		public const int FirewallNone = 0;
		public const int FirewallTunnel = 1;
		public const int FirewallSocks4 = 2;
		public const int FirewallSocks5 = 3;
		public const int FirewallNtlm = 4;
		public const int FirewallNegotiate = 5;
		public const int FirewallDigest = 8;
		public const int FirewallSocks4A = 10;
		public const int FirewallType7 = 7;
		/// <summary>
		/// Values for sslMode. UpdateState turns 0 into 1, CompleteConnection negotiates at once
		/// for 1 and in two passes for 2, and 3 leaves the connection in plain TCP.
		/// </summary>
		public const int SslAutomatic = 0;
		public const int SslImplicit = 1;
		public const int SslExplicit = 2;
		public const int SslNone = 3;
		public const int ErrorCode42 = 42;
		/// <summary>
		/// Compared against firewall.GetFirewallType(), which gives the HTTP tunnel type the value
		/// 1. Every other proxy type also echoes raw response bytes through OnResponseBytes before
		/// its own handler runs.
		/// </summary>
		private const byte TunnelFirewallType = 1;
		private const byte Socks5FirewallType = 3;
		/// <summary>
		/// Caller's auto-read choice. SetAutoRead forwards it to the transport only while
		/// connected, and CompleteConnection applies the stored value once the connection is
		/// complete.
		/// </summary>
		private bool autoRead = true;
		/// <summary>
		/// Caller's line delimiter. Proxy negotiation replaces the transport's delimiter with its
		/// own framing, and RestoreLineSettings puts this value back when the connection completes.
		/// </summary>
		private byte[] customData = EmptyBytes.Empty;
		/// <summary>
		/// Also passed to transport.SetBufferSize by SetMaxLineLength and RestoreLineSettings. The
		/// SOCKS handlers overwrite the transport value with reply sizes during negotiation, so
		/// only the restore makes it effective again.
		/// </summary>
		private int maxLineLength = 2048; //The current MaxLineLength setting.
		/// <summary>
		/// Values of sslState. CompleteConnection moves 1 to 2 in explicit mode, the handshake
		/// callbacks set 3, and CheckReadyToSend treats 3 as ready in implicit mode.
		/// </summary>
		private const int SslStateNone = 0;
		private const int SslStatePending = 1;
		private const int SslStateStarting = 2;
		private const int SslStateComplete = 3;
		/// <summary>
		/// Connection states held in "state". Setters that change endpoints or proxy settings
		/// accept changes only in StateDisconnected or StateDisconnecting.
		/// </summary>
		private const int StateDisconnected = 0;
		private const int StateConnecting = 1;
		private const int StateConnected = 2;
		private const int StateDisconnecting = 3;
		private const int StateClosed = 4;
		/// <summary>
		/// Names for the firewallStep values of the NTLM exchange. HandleNtlmResponse switches on
		/// the same numbers written as literals, so a renumbering must change both places.
		/// </summary>
		private const int NtlmStepNone = 0;
		private const int NtlmStepRequest = 1;
		private const int NtlmStepHeaders = 2;
		private const int NtlmStepBody = 3;
		private const int NtlmStepResponse = 4;
		private const int NtlmStepDone = 5;
		private const int NtlmStepChunk = 6;
		/// <summary>
		/// Names for the firewallStep values of the digest exchange, which HandleDigestResponse
		/// uses as literal case numbers. Step 6 is set once the tunnel is open.
		/// </summary>
		private const int DigestStepNone = 0;
		private const int DigestStepRequest = 1;
		private const int DigestStepHeaders = 2;
		private const int DigestStepBody = 3;
		private const int DigestStepAuthorize = 4;
		private const int DigestStepResponse = 5;
		private const int DigestStepDone = 6;
		private const int DigestStepChunkLength = 7;
		/// <summary>
		/// Values stored in waitMode. DisconnectInternal writes the literals 1 and 2, and the proxy
		/// failure paths compare against 1.
		/// </summary>
		private const int WaitBlocking = 1;
		private const int WaitAsync = 2;
		private const string HttpVersion = "HTTP/1.0";
		/// <summary>
		/// Holds one of the State* values (0 to 4). NotifyConnectResult and NotifyDisconnect are
		/// the usual places that move it to 2 or back to 0.
		/// </summary>
		private int state; //The current connection state.
		/// <summary>
		/// Step of the proxy handshake currently in progress. Its meaning depends on the firewall
		/// type: the digest, NTLM and SOCKS5 handlers each read it as their own step numbering.
		/// </summary>
		private int firewallStep; //Used internally by the Firewall logic.
		/// <summary>
		/// Holds WaitBlocking when DisconnectInternal must loop until the state changes, and
		/// WaitAsync otherwise. On a proxy failure, only blocking mode forces the state straight
		/// back to 0.
		/// </summary>
		private int waitMode;
		/// <summary>
		/// Forwarded through transport.SetWriteBlocked. The proxy handlers call the same setter to
		/// switch the transport between line and raw delivery, and RestoreLineSettings reapplies
		/// this value when negotiation ends.
		/// </summary>
		private bool singleLineMode; //If True, return data as lines.
		/// <summary>
		/// Port of the real destination. Behind a proxy, the socket goes to the firewall port
		/// instead, and this value travels inside the CONNECT or SOCKS request. A SOCKS5 BIND
		/// overwrites it with the peer port.
		/// </summary>
		private int remotePort;
		/// <summary>
		/// Local port recorded for the session. GetLocalPort prefers it only while connected and
		/// nonzero. The first SOCKS5 BIND reply fills it with the port bound on the proxy.
		/// </summary>
		protected internal int localPort;
		/// <summary>
		/// Destination host. SendSocks4Request may replace a name with the resolved address text,
		/// and a SOCKS5 BIND replaces it with the peer the proxy reports.
		/// </summary>
		private string remoteHost = ""; //The host to which to connect.
		/// <summary>
		/// Set by SignalReadyToSend and cleared by ClearReadyToSend and FireWouldBlock, so it
		/// reflects the latest ReadyToSend or would-block signal.
		/// </summary>
		protected internal bool readyToSend;
		/// <summary>
		/// Requested or recorded local address. SetLocalHost stores the caller's value here as well
		/// as on the transport. During a SOCKS5 BIND, HandleSocks5Address tests whether it is empty
		/// to tell the first reply from the second.
		/// </summary>
		protected internal string localHost = "";
		/// <summary>
		/// Text form of the address being parsed from a SOCKS5 reply. null means the address bytes
		/// are skipped, as for CONNECT. A prefix set by PrepareSocks5Address means a BIND address
		/// is still being built.
		/// </summary>
		private string boundAddress = "";
		/// <summary>
		/// Domain passed to the authenticator with every token request. It is set through the
		/// Domain option.
		/// </summary>
		protected internal string domain = "";
		/// <summary>
		/// Applied to the authenticator through SetSendNtlmResponse before every token, so a change
		/// takes effect on the next leg.
		/// </summary>
		private bool noLmResponse = true;
		private string kerberosSpn = "";
		/// <summary>
		/// Assigned in the constructor to a TcpConnection. GetBytesReceivedCount,
		/// GetBytesSentCount, the RecvBufferSize option and the negotiated-value queries cast it
		/// back to that type.
		/// </summary>
		protected IConfigurationBag transport;
		/// <summary>
		/// Created lazily by GetAuthToken and reused across the legs of one handshake. ResetState
		/// drops it, and the wrap and unwrap helpers return "" while it is null.
		/// </summary>
		private NtlmAuthenticator authenticator; //An object that represents the authentication.
		/// <summary>
		/// These two flags are passed to the NtlmAuthenticator constructor, so a change reaches
		/// only an authenticator created afterwards.
		/// </summary>
		protected internal bool useSystemSspi; //Whether or not to use SSPI authentication param.
		protected internal bool extendedProtection; //Whether or not to use ExtendedProtection authentication param.
		/// <summary>
		/// Mode that SetSslEnabled(true) restores. ResetState sets it back to 0.
		/// </summary>
		protected internal int enabledSslMode;
		/// <summary>
		/// May be null after SetFirewall(null). UsesFirewall, HandleSocketClose and
		/// ProcessIncomingData test for null, and the Firewall* options recreate it on demand.
		/// </summary>
		protected internal FirewallSettings firewall = new FirewallSettings(); //The firewall instance.
		/// <summary>
		/// Transport line mode and delimiter captured by HandleSocketClose before the proxy
		/// handshake changes them. The digest and NTLM handlers put them back once the tunnel is
		/// open.
		/// </summary>
		private bool savedLineMode;
		/// <summary>
		/// Extra bytes written after the CONNECT request text by the tunnel, NTLM and digest
		/// requests. The setters accept a change only while idle or disconnecting.
		/// </summary>
		private byte[] firewallData = EmptyBytes.Empty;
		private byte[] savedDelimiter = EmptyBytes.Empty;
		/// <summary>
		/// Holds the digest challenge parsed from Proxy-Authenticate and builds the authorization
		/// value for the second CONNECT. HandleSocketClose initializes it before each digest
		/// handshake.
		/// </summary>
		private DigestClient digestClient = new DigestClient();
		private int contentLength; //The HTTP CONNECT response length (only used during HTTP firewalls).
		private int contentRead; //Amount read of response content (only during HTTP firewalls).
		private string proxyExceptions = "";
		/// <summary>
		/// Set when a proxy response uses Transfer-Encoding: chunked, so the body is read as hex
		/// size lines and chunks. A Content-Length header clears it in the digest handler, and the
		/// NTLM handler clears it after sending its token.
		/// </summary>
		private bool chunked;
		/// <summary>
		/// Accumulates bytes for a pending read and for proxy response lines. ReadCore and
		/// DisconnectInternal clear it before use, and Purge drops its contents.
		/// </summary>
		private ByteBuffer lineBuffer = new ByteBuffer();
		/// <summary>
		/// Collects the HTTP tunnel status line and the NTLM challenge text taken from
		/// Proxy-Authenticate. HandleSocketClose clears it before each HTTP-based handshake.
		/// </summary>
		private ByteBuffer responseBuffer = new ByteBuffer();
		/// <summary>
		/// First line of the HTTP tunnel response. null means it has not arrived yet, which is why
		/// HandleSocketClose sets it to null before sending the request.
		/// </summary>
		private byte[] statusLine = EmptyBytes.Empty;
		/// <summary>
		/// When set, SOCKS5 sends BIND instead of CONNECT and reads the bound and peer endpoints
		/// from the two replies. SetFirewallListener accepts a change only while idle or
		/// disconnecting.
		/// </summary>
		private bool firewallListener; //Used by the SOCKSx firewall logic.
		/// <summary>
		/// LogStatus moves ConnectionStatus to the owning thread only when this is set. Otherwise
		/// the event is raised on the calling thread.
		/// </summary>
		private bool synchronizeConnectionStatus; //Whether or not to fire ConnectionStatus events from the main thread.
		/// <summary>
		/// HandleInterruptRequest sets it to null on dispose, after the final disconnect has had
		/// the chance to queue its events.
		/// </summary>
		private PendingCall pendingCalls; //The EventBuffer instance.
		/// <summary>
		/// While sendingFile is set, GetBytesSent reports fileBytesSent, which SendStreamData
		/// increases by each chunk read. WriteBytes and SendStream clear the flag.
		/// </summary>
		private bool sendingFile;
		private bool sslPendingFlag;
		private bool sslSessionFlag;
		private int fileBytesSent; //The length of the send stream currently being written.
		/// <summary>
		/// When positive, it replaces TimeoutCount during a blocking connect and is used as the TLS
		/// wait in CompleteConnection. It also makes ConnectInternal wait when TimeoutCount is 0.
		/// </summary>
		private int connectionTimeout;
		/// <summary>
		/// Read by GetBufferSize and GetSslOptions, and passed to the TlsConnection constructor in
		/// NegotiateSsl.
		/// </summary>
		internal int sslSecurityFlags; //The local security flags to be used for the connection.
		/// <summary>
		/// True only while NegotiateSsl runs. DisconnectInternal's blocking loop keeps waiting
		/// while it is set, so a connect does not return in the middle of a handshake.
		/// </summary>
		private bool negotiating;
		internal int certChainFlags; //The local X509 Certchain verification flags to be used for the connection.
		/// <summary>
		/// Receives data that arrives while no read is pending. A write error there is recorded
		/// with SetLastError instead of being thrown.
		/// </summary>
		private Support.StreamAdapter outputStream;
		/// <summary>
		/// Most recent TLS session object taken from the transport. OnSslHandshakeResult disposes
		/// the previous one when a different session arrives, and HandleInterruptRequest disposes
		/// it.
		/// </summary>
		private object disposableSession;
		/// <summary>
		/// Set by FireSSLServerAuthentication for each certificate offered. GetAuthToken passes it
		/// to a new authenticator as its channel bindings.
		/// </summary>
		private Certificate2 serverCertificate; //The remote host's certificate.
		/// <summary>
		/// Passed to the TLS handler through SetErrorSink in NegotiateSsl.
		/// </summary>
		private CertificateCache certificateCache;
		/// <summary>
		/// NegotiateSsl keeps it only when it is a CachedCertificate and hands it to the handler
		/// through SetState. OnSslHandshakeResult replaces it with the session from the transport.
		/// </summary>
		private object sessionTag; //The object (if any) containing the current SSL session.
		private bool allowWeakDhKeys;
		private bool logSslPackets;
		private bool checkCrl;
		/// <summary>
		/// ResetState repeats these defaults. The TLS options pass new lists through
		/// TlsConnection's validators, while the direct setters below store them as given.
		/// </summary>
		private string tls12SignatureAlgorithms = "sha512-ecdsa,sha512-rsa,sha512-dsa,sha384-ecdsa,sha384-rsa,sha384-dsa,sha256-ecdsa,sha256-rsa,sha256-dsa,sha224-ecdsa,sha224-rsa,sha224-dsa,sha1-ecdsa,sha1-rsa,sha1-dsa";
		private string tls12SupportedGroups = "ecdhe_secp256r1,ecdhe_secp384r1,ecdhe_secp521r1";
		/// <summary>
		/// ALPN list offered to the TLS handler. negotiatedAlpn is cleared on each connect and
		/// filled only after a handshake that NegotiateSsl waited for.
		/// </summary>
		private string alpnExtension = "";
		private string negotiatedAlpn = "";
		/// <summary>
		/// Both lists are passed to the TLS handler. sslServerCaCerts goes to both
		/// TlsConnection.SetUser and handler.SetUser.
		/// </summary>
		private string caCerts = "";
		private string sslServerCaCerts = "";
		/// <summary>
		/// Raw extension bytes for the handshake. The SSLExtensions option converts them to and
		/// from Latin-1 text, one character per byte.
		/// </summary>
		private byte[] sslExtensions = EmptyBytes.Empty;
		private string tls13SignatureAlgorithms = "rsa_pss_sha256,rsa_pss_sha384,rsa_pss_sha512,rsa_pkcs1_sha256,rsa_pkcs1_sha384,rsa_pkcs1_sha512,ecdsa_secp256r1_sha256,ecdsa_secp384r1_sha384,ecdsa_secp521r1_sha512,ed25519,ed448";
		private string tls13SupportedGroups = "ecdhe_x25519,ecdhe_x448,ecdhe_secp256r1,ecdhe_secp384r1,ecdhe_secp521r1,ffdhe_2048,ffdhe_3072,ffdhe_4096,ffdhe_6144,ffdhe_8192";
		private string tls13KeyShareGroups = "ecdhe_x25519,ecdhe_secp256r1,ecdhe_secp384r1,ffdhe_2048,ffdhe_3072";
		/// <summary>
		/// Store name. SetUserName stores any provider value other than the two internal names
		/// here, and GetUserName returns it for the store provider.
		/// </summary>
		public string certStore = "*";
		/// <summary>
		/// 3 is SslNone. IsSslEnabled compares against this value, so a new control starts with TLS
		/// disabled.
		/// </summary>
		private int sslMode = 3;
		/// <summary>
		/// SSL mode actually applied when the connection completes. UpdateState maps SslAutomatic
		/// (0) to SslImplicit (1) so that CompleteConnection only has to handle 1 and 2.
		/// </summary>
		protected internal int sslModeResolved = 3;
		/// <summary>
		/// Certificate the server is expected to present. FireSSLServerAuthentication compares the
		/// offered certificate with it, unless acceptAnyServerCert already decided.
		/// </summary>
		protected internal Certificate2 sslCertificate;
		/// <summary>
		/// Second certificate checked in FireSSLServerAuthentication. It is consulted only when the
		/// earlier checks left accept[0] false.
		/// </summary>
		protected internal Certificate2 trustedCertificate;
		/// <summary>
		/// Client certificate passed to the TLS handler with SetSession. SetState validates it
		/// before storing.
		/// </summary>
		protected internal Certificate2 localCertificate;
		/// <summary>
		/// Handshake progress, one of the SslState values. ResetSession, FlushTransport,
		/// HandleConnectFailure, NotifyDisconnect and ResetSslState put it back to 0.
		/// </summary>
		protected internal int sslState;
		/// <summary>
		/// Selects the client or server TLS role. NegotiateSsl also uses it to choose the remote or
		/// local host for SetPath, and IsConnected returns it.
		/// </summary>
		private bool sslClientMode = true;
		private bool useDefaultCredentials;
		private bool reuseSslSession;
		/// <summary>
		/// One chain setting per certificate provider. The getter, the setter and NegotiateSsl all
		/// choose between the two with IsInternalProvider.
		/// </summary>
		private bool includeCertChain;
		private bool includeCertChainInternal = true;
		/// <summary>
		/// When set, FireSSLServerAuthentication accepts before any comparison, though the event
		/// handler can still change accept[0].
		/// </summary>
		private bool acceptAnyServerCert;
		private bool sslEnableRenegotiation = true;
		private bool allowPlatformAes = true;
		private ISslEvents sslEvents; //A listener for events not handled by the EventBuffer mechanism.
		/// <summary>
		/// Set to null while ReadCore waits. ProcessIncomingData stores the completed text here,
		/// and that ends the wait.
		/// </summary>
		protected internal string receivedData = "";
		/// <summary>
		/// Charset for the pending read. null decodes through lineBuffer.ToText, and any other
		/// value goes through DecodeBytesCharsetChecked.
		/// </summary>
		private string readCharset;
		protected internal bool raiseProxyReadErrors = true;
		protected internal string kerberosKdc = "";
		/// <summary>
		/// Receives Connected, Disconnected, DataIn, Error, ReadyToSend and ConnectionStatus. Each
		/// Raise method does nothing while it is null.
		/// </summary>
		private IClientEventSink eventSink;
		private bool useNtlmV2;
		private bool maskSensitive;
		/// <summary>
		/// When set, a delivered buffer may be longer than its data, and payloadLength holds the
		/// valid count for reads, the send stream and block dispatch.
		/// </summary>
		public bool reduceMemoryAllocation;
		protected internal bool closeStreamAfterTransfer = true;
		/// <summary>
		/// Valid byte count of the current buffer when reduceMemoryAllocation is set.
		/// DispatchBlocks sets it before each DataIn, so handlers see the block length.
		/// </summary>
		public int payloadLength;
		/// <summary>
		/// SetAcceptMode writes it. When false, turning on line mode leaves automatic reading as it
		/// is.
		/// </summary>
		private bool pauseOnSingleLine = true;
		/// <summary>
		/// Read and written through GetPort, SetPort and the SSLCipherStrength option.
		/// </summary>
		internal int sslCipherStrength = 40;
		/// <summary>
		/// "*" means every suite. ValidateCipherSuites checks any other list before a handshake
		/// starts, and the value also goes to handler.SetHost.
		/// </summary>
		public string sslCipherSuites = "*";
		/// <summary>
		/// Protocol bitmask passed to the TLS handler. SetTimeout also mirrors whether both bits of
		/// 12288 are set into optionFlags.
		/// </summary>
		public int sslEnabledProtocols = 4032; //Security protocol enabled.
		/// <summary>
		/// Passed to TlsConnection.SetBufferSize in NegotiateSsl.
		/// </summary>
		public int keyLength = 1024;
		/// <summary>
		/// Byte count at which ProcessIncomingData completes a pending read without a line end. 0
		/// means that only endOfLine completes it.
		/// </summary>
		private int readLimit;
		/// <summary>
		/// When positive, incoming data goes through DispatchBlocks in pieces of exactly this size
		/// instead of straight to DataIn.
		/// </summary>
		private int blockSize;
		/// <summary>
		/// Set while DispatchBlocks runs, so that SetBlockSize called from a DataIn handler changes
		/// the size without starting a nested dispatch.
		/// </summary>
		private bool dispatchingBlocks;
		/// <summary>
		/// Bytes waiting until a full block is available. Purge drops them.
		/// </summary>
		private ByteBuffer blockBuffer = new ByteBuffer();
		/// <summary>
		/// Charset used to decode the proxy status line for the tunnel error message.
		/// </summary>
		private string httpErrorEncoding = "UTF-8";
		/// <summary>
		/// Passed to TlsConnection.SetExpectedCertName in NegotiateSsl.
		/// </summary>
		private string caCertFilePaths = "/etc/ssl/ca-bundle.pem;/etc/pki/tls/certs/ca-bundle.crt;/etc/ssl/certs/ca-certificates.crt;/etc/pki/tls/cacert.pem"; //A semicolon-delimited list of file paths to CA PEM-encoded certificate files
		private bool extraFlag;

		/// <summary>
		/// Indexed directly by the SOCKS5 reply code (0 to 8). Entry 0 is never read, because code
		/// 0 means success.
		/// </summary>
		private static string[] Socks5ErrorMessages = new string[] { "", "General SOCKS server failure.", "Connection not allowed by ruleset.", "Network unreachable.", "Host unreachable.", "Connection refused.", "TTL expired.", "Command not supported.", "Address type not supported." };

		/// <summary>
		/// Indexed by the SOCKS4 reply code minus Socks4Granted, so code 91 maps to entry 1. Codes
		/// outside 91 to 93 fall into the catch in HandleSocks4Response.
		/// </summary>
		private static string[] Socks4ErrorMessages = new string[] { "", "Request rejected or failed.", "Request rejected because SOCKS server cannot connect to identd on the client.", "Request rejected because the client program and identd report different user-ids." };
		private const int Socks4Granted = 90;

		public TcpClientControl(object eventTarget, object owner) : this(eventTarget, (System.Net.Sockets.Socket) null, owner)
		{
		}

		/// <summary>
		/// When an already accepted socket is passed in, the remote endpoint is read from it so
		/// that GetRemoteHost and GetRemotePort describe that peer before any Connect.
		/// </summary>
		public TcpClientControl(object eventTarget, System.Net.Sockets.Socket socket, object owner) : base(owner)
		{
			SetEventTargets(eventTarget);
			sslMode = 3;
			pendingCalls = new PendingCall(this);
			// TcpConnection receives the socket passed in, which is null when the control is to
			// open its own connection.
			transport = new TcpConnection(this, socket, owner);
			if (socket != null)
			{
				remoteHost = SystemUtil.GetRemoteAddress(socket);
				remotePort = SystemUtil.GetRemotePort(socket);
			}
			return;
		}

		/// <summary>
		/// Public entry to ResetState. Both are virtual, so a subclass can extend either one.
		/// </summary>
		public virtual void Reset()
		{
			ResetState();
			return;
		}

		/// <summary>
		/// Restores every setting to its construction default and replaces the buffers, the
		/// firewall and the digest client with fresh objects. The transport is kept and is not
		/// reconfigured here.
		/// </summary>
		protected internal virtual void ResetState()
		{
			// state goes straight to 0 without asking the transport to close anything.
			state = 0;
			firewallStep = 0;
			waitMode = 0;
			autoRead = true;
			customData = EmptyBytes.Empty;
			maxLineLength = 2048;
			singleLineMode = false;
			remotePort = 0;
			remoteHost = "";
			localPort = 0;
			localHost = "";
			readyToSend = false;
			boundAddress = "";
			domain = "";
			authenticator = null;
			noLmResponse = true;
			useSystemSspi = false;
			extendedProtection = false;
			enabledSslMode = 0;
			kerberosSpn = "";
			// A fresh FirewallSettings replaces whatever SetFirewall stored, including null.
			firewall = new FirewallSettings();
			firewallData = EmptyBytes.Empty;
			savedLineMode = false;
			savedDelimiter = EmptyBytes.Empty;
			digestClient = new DigestClient();
			proxyExceptions = "";
			lineBuffer = new ByteBuffer();
			responseBuffer = new ByteBuffer();
			contentLength = 0;
			contentRead = 0;
			chunked = false;
			statusLine = EmptyBytes.Empty;
			firewallListener = false;
			synchronizeConnectionStatus = false;
			outputStream = null;
			closeStreamAfterTransfer = true;
			pauseOnSingleLine = true;
			sendingFile = false;
			sslPendingFlag = false;
			sslSessionFlag = false;
			fileBytesSent = 0;
			connectionTimeout = 0;
			// Interval and IntervalStart drive the idle disconnect in WaitFor. Zero in either one
			// turns that check off.
			Interval = 0;
			IntervalStart = 0L;
			sslCipherStrength = 40;
			sslSecurityFlags = 0;
			certChainFlags = 0;
			negotiating = false;
			disposableSession = null;
			sslCipherSuites = "*";
			sslEnabledProtocols = 4032;
			keyLength = 1024;
			serverCertificate = null;
			certificateCache = null;
			sessionTag = null;
			tls12SignatureAlgorithms = "sha512-ecdsa,sha512-rsa,sha512-dsa,sha384-ecdsa,sha384-rsa,sha384-dsa,sha256-ecdsa,sha256-rsa,sha256-dsa,sha224-ecdsa,sha224-rsa,sha224-dsa,sha1-ecdsa,sha1-rsa,sha1-dsa";
			tls12SupportedGroups = "ecdhe_secp256r1,ecdhe_secp384r1,ecdhe_secp521r1";
			alpnExtension = "";
			negotiatedAlpn = "";
			caCerts = "";
			sslServerCaCerts = "";
			allowWeakDhKeys = false;
			logSslPackets = false;
			tls13SignatureAlgorithms = "rsa_pss_sha256,rsa_pss_sha384,rsa_pss_sha512,rsa_pkcs1_sha256,rsa_pkcs1_sha384,rsa_pkcs1_sha512,ecdsa_secp256r1_sha256,ecdsa_secp384r1_sha384,ecdsa_secp521r1_sha512,ed25519,ed448";
			tls13SupportedGroups = "ecdhe_x25519,ecdhe_x448,ecdhe_secp256r1,ecdhe_secp384r1,ecdhe_secp521r1,ffdhe_2048,ffdhe_3072,ffdhe_4096,ffdhe_6144,ffdhe_8192";
			tls13KeyShareGroups = "ecdhe_x25519,ecdhe_secp256r1,ecdhe_secp384r1,ffdhe_2048,ffdhe_3072";
			certStore = "*";
			sslCertificate = null;
			trustedCertificate = null;
			localCertificate = null;
			sslState = 0;
			// sslMode and sslModeResolved return to 3, so a reset control starts with TLS off, as
			// a new one does.
			sslMode = 3;
			sslModeResolved = 3;
			sslClientMode = true;
			useDefaultCredentials = false;
			reuseSslSession = false;
			includeCertChain = false;
			includeCertChainInternal = true;
			acceptAnyServerCert = false;
			sslEnableRenegotiation = true;
			allowPlatformAes = true;
			receivedData = "";
			readCharset = null;
			raiseProxyReadErrors = true;
			useNtlmV2 = false;
			kerberosKdc = "";
			readLimit = 0;
			blockSize = 0;
			blockBuffer = new ByteBuffer();
			httpErrorEncoding = "UTF-8";
			caCertFilePaths = "/etc/ssl/ca-bundle.pem;/etc/pki/tls/certs/ca-bundle.crt;/etc/ssl/certs/ca-certificates.crt;/etc/pki/tls/cacert.pem";
			extraFlag = false;
			return;
		}

		public override void AssignOwner(object owner)
		{
			base.AssignOwner(owner);
			// The owner is passed on only when the transport is an EmptyBytes instance. Any other
			// transport keeps its owner.
			if (transport != null && transport is EmptyBytes)
			{
				((EmptyBytes) transport).AssignOwner(owner);
			}
			return;
		}

		public virtual void SetEventTargets(object target)
		{
			// A target can implement either interface, both, or neither. An interface it lacks
			// leaves the earlier listener in place.
			if (target is IClientEventSink)
			{
				eventSink = (IClientEventSink) target;
			}
			if (target is ISslEvents)
			{
				sslEvents = (ISslEvents) target;
			}
			return;
		}

		public virtual void ClearEventTargets()
		{
			eventSink = null;
			sslEvents = null;
			return;
		}

		/// <summary>
		/// On dispose, the connection is closed first, with errors swallowed, so that disconnect
		/// events can still use pendingCalls. pendingCalls is then dropped before the transport and
		/// any cached TLS session object are disposed.
		/// </summary>
		public override void HandleInterruptRequest(bool disposing)
		{
			// The final disconnect runs only on the first disposing call, and its errors are
			// swallowed.
			if (disposing && !isDisposed)
			{
				try
				{
					DisconnectInternal(false, false);
				}
				catch (Exception )
				{
				}
				pendingCalls = null;
			}
			// The transport and the cached session are disposed on every call, whether disposing
			// is true or false.
			if (transport != null && transport is System.IDisposable)
			{
				((System.IDisposable) transport).Dispose();
			}
			if (disposableSession is System.IDisposable)
			{
				((System.IDisposable) disposableSession).Dispose();
			}
			base.HandleInterruptRequest(disposing);
			return;
		}

		public void SetExtraFlag(bool value)
		{
			extraFlag = value;
			return;
		}

		public bool GetExtraFlag()
		{
			return extraFlag;
		}

		public void SetPauseOnSingleLine(bool value)
		{
			pauseOnSingleLine = value;
			return;
		}

		public bool GetPauseOnSingleLine()
		{
			return pauseOnSingleLine;
		}

		public void SetNegotiatedAlpn(string value)
		{
			negotiatedAlpn = value;
			return;
		}

		public string GetNegotiatedAlpn()
		{
			return negotiatedAlpn;
		}

		public bool GetLogSslPackets()
		{
			return logSslPackets;
		}

		public void SetLogSslPackets(bool value)
		{
			logSslPackets = value;
			return;
		}

		/// <summary>
		/// Needs an authenticator, which GetAuthToken creates. SendNtlmRequest reads the log right
		/// after the first token.
		/// </summary>
		public string GetNegotiateLog()
		{
			return authenticator.GetTraceText();			
		}

		public int GetPayloadLength()
		{
			return payloadLength;
		}

		/// <summary>
		/// Gets or sets one named option. A query returns the current value as text. A set returns
		/// "", and so does an unmatched name after falling through to the base class. Several names
		/// route to accessors whose names differ from the option name, so the option name is the
		/// one that counts.
		/// </summary>
		protected internal override string ApplyOption(PropertyRequest request)
		{
			// Names are tried in this order, and the first match handles the request, so no later
			// branch runs for the same name.
			if (request.Matches("Domain"))
			{
				if (request.IsQuery())
				{
					return domain;
				}
				domain = request.GetValue();
			}
			else
			{
				if (request.Matches("ShareLocalPort"))
				{
					if (request.IsQuery())
					{
						// ShareLocalPort reads transport.IsDefault and writes SetFlushRequested.
						// The two members are paired, so a change to one must follow the other.
						return transport.IsDefault().ToString() ?? "";
					}
					transport.SetFlushRequested(request.GetBool());
				}
				else
				{
					if (request.Matches("LocalHost"))
					{
						if (request.IsQuery())
						{
							return GetLocalHost();
						}
						SetLocalHost(request.GetValue());
					}
					else
					{
						if (request.Matches("LocalPort"))
						{
							if (request.IsQuery())
							{
								return ("") + (GetLocalPort());
							}
							SetLocalPort(request.GetInt());
						}
						else
						{
							if (request.Matches("FirewallData"))
							{
								if (request.IsQuery())
								{
									// FirewallData travels as UTF-8 text through this option. The
									// byte setter enforces the idle-or-disconnecting rule.
									return CodecUtilities.DecodeUtf8Bytes(GetFirewallData());
								}
								SetFirewallData(CodecUtilities.EncodeUtf8Bytes(request.GetValue()));
							}
							else
							{
								if (request.Matches("FirewallListener"))
								{
									if (request.IsQuery())
									{
										return (GetFirewallListener().ToString() ?? "");
									}
									// SetFirewallListener throws 211 unless the control is idle or
									// disconnecting.
									SetFirewallListener(request.GetBool());
								}
								else
								{
									if (request.Matches("SingleLineMode"))
									{
										if (request.IsQuery())
										{
											return (GetSingleLineMode().ToString() ?? "");
										}
										SetSingleLineMode(request.GetBool());
									}
									else
									{
										if (request.Matches("TcpNoDelay"))
										{
											if (request.IsQuery())
											{
												return (GetTcpNoDelay().ToString() ?? "");
											}
											SetTcpNoDelay(request.GetBool());
										}
										else
										{
											if (request.Matches("InBufferSize"))
											{
												if (request.IsQuery())
												{
													return ("") + (GetInBufferSize());
												}
												SetInBufferSize(request.GetInt());
											}
											else
											{
												if (request.Matches("OutBufferSize"))
												{
													if (request.IsQuery())
													{
														return ("") + (GetOutBufferSize());
													}
													SetOutBufferSize(request.GetInt());
												}
												else
												{
													if (request.Matches("MaxLineLength"))
													{
														if (request.IsQuery())
														{
															return ("") + (GetMaxLineLength());
														}
														// The setter also resizes the transport buffer, as
														// SetMaxLineLength always does.
														SetMaxLineLength(request.GetInt());
													}
													else
													{
														if (request.Matches("UseHTTPPolicyFileMethod"))
														{
															if (request.IsQuery())
															{
																return (GetUseHttpPolicyFile().ToString() ?? "");
															}
															SetUseHttpPolicyFile(request.GetBool());
														}
														else
														{
															// Both option names control the same flag.
															if (request.Matches("hf13FireConnectionStatusFromMainThread") || request.Matches("SynchronizeConnectionStatusEvent"))
															{
																if (request.IsQuery())
																{
																	return (synchronizeConnectionStatus.ToString() ?? "");
																}
																synchronizeConnectionStatus = request.GetBool();
															}
															else
															{
																// Reads and writes the base class's master-thread
																// setting.
																if (request.Matches("HF12FireFromMasterThread"))
																{
																	if (request.IsQuery())
																	{
																		return (GetUseMasterThread().ToString() ?? "");
																	}
																	SetUseMasterThread(request.GetBool());
																}
																else
																{
																	if (request.Matches("UseIPv6"))
																	{
																		if (request.IsQuery())
																		{
																			return (GetUseIPv6().ToString() ?? "");
																		}
																		else
																		{
																			// A value of exactly "2" is read as an IP version
																			// number. Any other value is read as a boolean for
																			// UseIPv6.
																			if (request.GetValue().Trim().Equals(("") + (2)))
																			{
																				SetIPVersion(request.GetInt());
																			}
																			else
																			{
																				SetUseIPv6(request.GetBool());
																			}
																		}
																	}
																	else
																	{
																		if (request.Matches("MaxTransferRate"))
																		{
																			if (request.IsQuery())
																			{
																				return ("") + (GetMaxTransferRate());
																			}
																			// MaxTransferRate is read as a long and goes to the
																			// transport's bandwidth limit.
																			SetMaxTransferRate(request.GetLongValue());
																		}
																		else
																		{
																			if (request.Matches("RaiseProxyReadErrors"))
																			{
																				if (request.IsQuery())
																				{
																					return (raiseProxyReadErrors.ToString() ?? "");
																				}
																				raiseProxyReadErrors = request.GetBool();
																			}
																			else
																			{
																				// Declared here because only the RecvBufferSize
																				// branch needs the cast transport.
																				TcpConnection connection;
																				if (request.Matches("RecvBufferSize"))
																				{
																					// This cast assumes that the transport is the
																					// TcpConnection created in the constructor.
																					connection = (TcpConnection) transport;
																					if (request.IsQuery())
																					{
																						return ("") + (connection.GetRecvBufferCapacity());
																					}
																					connection.SetRecvBufferSize(request.GetInt());
																				}
																				else
																				{
																					if (request.Matches("IgnoreResetErrors"))
																					{
																						if (request.IsQuery())
																						{
																							return (transport.HasData().ToString() ?? "");
																						}
																						transport.SetAckEnabled(request.GetBool());
																					}
																					else
																					{
																						if (request.Matches("MustUseThreadPool"))
																						{
																							if (request.IsQuery())
																							{
																								return (transport.IsReady().ToString() ?? "");
																							}
																							// MustUseThreadPool maps to transport.IsReady for a
																							// query and SetForceClose for a set.
																							transport.SetForceClose(request.GetBool());
																						}
																						else
																						{
																							if (request.Matches("Blocking"))
																							{
																								if (request.IsQuery())
																								{
																									return (transport.IsActive().ToString() ?? "");
																								}
																								// Blocking is the same transport flag that
																								// SetTimeoutCount sets and that SendStreamData tests
																								// through IsActive.
																								transport.SetBlocking(request.GetBool());
																							}
																							else
																							{
																								if (request.Matches("ForceDisconnectOnSSLExpiredContext"))
																								{
																									if (request.IsQuery())
																									{
																										return (ShouldForceDisconnectOnSslExpiry().ToString() ?? "");
																									}
																									SetForceDisconnectOnSslExpiry(request.GetBool());
																								}
																								else
																								{
																									if (request.Matches("CertChainFlags"))
																									{
																										if (request.IsQuery())
																										{
																											return ("") + (certChainFlags);
																										}
																										certChainFlags = request.GetInt();
																									}
																									else
																									{
																										if (request.Matches("GracefullyShutDownSSL"))
																										{
																											if (request.IsQuery())
																											{
																												return (transport.IsExpired().ToString() ?? "");
																											}
																											transport.SetKeepBlocking(request.GetBool());
																										}
																										else
																										{
																											// SSLAlgorithmList and SSLEnabledCipherSuites both
																											// read and write sslCipherSuites.
																											if (request.Matches("SSLAlgorithmList"))
																											{
																												if (request.IsQuery())
																												{
																													return GetSslEnabledCipherSuites();
																												}
																												SetSslEnabledCipherSuites(request.GetValue());
																											}
																											else
																											{
																												// SSLSecurityFlags reaches sslSecurityFlags through
																												// GetBufferSize and SetBufferSize.
																												if (request.Matches("SSLSecurityFlags"))
																												{
																													if (request.IsQuery())
																													{
																														return ("") + (GetBufferSize());
																													}
																													SetBufferSize(request.GetInt());
																												}
																												else
																												{
																													// The TLS list options pass new values through
																													// TlsConnection's validators before storing them.
																													// The direct Set methods further down do not.
																													if (request.Matches("TLS12SignatureAlgorithms"))
																													{
																														if (request.IsQuery())
																														{
																															return tls12SignatureAlgorithms;
																														}
																														tls12SignatureAlgorithms = TlsConnection.ValidateTls12SigAlgs(request.GetValue());
																													}
																													else
																													{
																														if (request.Matches("ALPNExtension"))
																														{
																															if (request.IsQuery())
																															{
																																return alpnExtension;
																															}
																															alpnExtension = request.GetValue();
																														}
																														else
																														{
																															// SSLExtensions are exchanged as Latin-1 text, so
																															// each character stands for one byte.
																															if (request.Matches("SSLExtensions"))
																															{
																																if (request.IsQuery())
																																{
																																	return (CodecUtilities.EncodeBytesToLatin1Text(sslExtensions) ?? "");
																																}
																																sslExtensions = CodecUtilities.DecodeLatin1ToBytes(request.GetValue());
																															}
																															else
																															{
																																if (request.Matches("AllowWeakDHKeys"))
																																{
																																	if (request.IsQuery())
																																	{
																																		return (allowWeakDhKeys.ToString() ?? "");
																																	}
																																	allowWeakDhKeys = request.GetBool();
																																}
																																else
																																{
																																	if (request.Matches("SSLIncludeCertChain"))
																																	{
																																		if (request.IsQuery())
																																		{
																																			return (GetSslIncludeCertChain().ToString() ?? "");
																																		}
																																		SetSslIncludeCertChain(request.GetBool());
																																	}
																																	else
																																	{
																																		if (request.Matches("SSLEnabledCipherSuites"))
																																		{
																																			if (request.IsQuery())
																																			{
																																				return GetSslEnabledCipherSuites();
																																			}
																																			SetSslEnabledCipherSuites(request.GetValue());
																																		}
																																		else
																																		{
																																			if (request.Matches("ReuseSSLSession"))
																																			{
																																				if (request.IsQuery())
																																				{
																																					return (GetReuseSslSession().ToString() ?? "");
																																				}
																																				SetReuseSslSession(request.GetBool());
																																			}
																																			else
																																			{
																																				// SSLProvider: SetUserName switches between the
																																				// internal provider and a named store, and
																																				// GetUserName reports "Internal" or the store name.
																																				if (request.Matches("SSLProvider"))
																																				{
																																					if (request.IsQuery())
																																					{
																																						return (GetUserName() ?? "");
																																					}
																																					SetUserName(request.GetValue());
																																				}
																																				else
																																				{
																																					// SSLCipherStrength reaches sslCipherStrength
																																					// through GetPort and SetPort.
																																					if (request.Matches("SSLCipherStrength"))
																																					{
																																						if (request.IsQuery())
																																						{
																																							return ("") + (GetPort());
																																						}
																																						SetPort(request.GetInt());
																																					}
																																					else
																																					{
																																						// SSLEnabledProtocols goes through SetTimeout, which
																																						// also updates bit 2 of optionFlags.
																																						if (request.Matches("SSLEnabledProtocols"))
																																						{
																																							if (request.IsQuery())
																																							{
																																								return ("") + (GetTimeout());
																																							}
																																							SetTimeout(request.GetInt());
																																						}
																																						else
																																						{
																																							// A query of SSLClientMode returns sslClientMode
																																							// through IsConnected.
																																							if (request.Matches("SSLClientMode"))
																																							{
																																								if (request.IsQuery())
																																								{
																																									return (IsConnected().ToString() ?? "");
																																								}
																																								SetSslClientMode(request.GetBool());
																																							}
																																							else
																																							{
																																								// A query of UseDefaultCredentials returns
																																								// useDefaultCredentials through IsSecure.
																																								if (request.Matches("UseDefaultCredentials"))
																																								{
																																									if (request.IsQuery())
																																									{
																																										return (IsSecure().ToString() ?? "");
																																									}
																																									SetUseDefaultCredentials(request.GetBool());
																																								}
																																								else
																																								{
																																									if (request.Matches("AcceptAnyServerCert"))
																																									{
																																										if (request.IsQuery())
																																										{
																																											return (GetAcceptAnyServerCert().ToString() ?? "");
																																										}
																																										SetAcceptAnyServerCert(request.GetBool());
																																									}
																																									else
																																									{
																																										if (request.Matches("SSLEnableRenegotiation"))
																																										{
																																											if (request.IsQuery())
																																											{
																																												return (GetSslEnableRenegotiation().ToString() ?? "");
																																											}
																																											SetSslEnableRenegotiation(request.GetBool());
																																										}
																																										else
																																										{
																																											if (request.Matches("ExtendedProtection"))
																																											{
																																												if (request.IsQuery())
																																												{
																																													return (extendedProtection.ToString() ?? "");
																																												}
																																												extendedProtection = request.GetBool();
																																											}
																																											else
																																											{
																																												// The six firewall options below recreate the
																																												// settings object if SetFirewall(null) cleared it,
																																												// so that a query or set never sees null.
																																												if (request.Matches("FirewallAutoDetect"))
																																												{
																																													if (firewall == null)
																																													{
																																														firewall = new FirewallSettings();
																																													}
																																													if (request.IsQuery())
																																													{
																																														return (firewall.GetAutoDetect().ToString() ?? "");
																																													}
																																													firewall.SetAutoDetect(request.GetBool());
																																												}
																																												else
																																												{
																																													if (request.Matches("FirewallType"))
																																													{
																																														if (firewall == null)
																																														{
																																															firewall = new FirewallSettings();
																																														}
																																														if (request.IsQuery())
																																														{
																																															return ("") + (firewall.GetFirewallType());
																																														}
																																														firewall.SetFirewallType(request.GetInt());
																																													}
																																													else
																																													{
																																														if (request.Matches("FirewallHost"))
																																														{
																																															if (firewall == null)
																																															{
																																																firewall = new FirewallSettings();
																																															}
																																															if (request.IsQuery())
																																															{
																																																return firewall.GetHost();
																																															}
																																															firewall.SetHost(request.GetValue());
																																														}
																																														else
																																														{
																																															if (request.Matches("FirewallPort"))
																																															{
																																																if (firewall == null)
																																																{
																																																	firewall = new FirewallSettings();
																																																}
																																																if (request.IsQuery())
																																																{
																																																	return ("") + (firewall.GetPort());
																																																}
																																																firewall.SetPort(request.GetInt());
																																															}
																																															else
																																															{
																																																if (request.Matches("FirewallUser"))
																																																{
																																																	if (firewall == null)
																																																	{
																																																		firewall = new FirewallSettings();
																																																	}
																																																	if (request.IsQuery())
																																																	{
																																																		return firewall.GetUser();
																																																	}
																																																	firewall.SetUser(request.GetValue());
																																																}
																																																else
																																																{
																																																	if (request.Matches("FirewallPassword"))
																																																	{
																																																		if (firewall == null)
																																																		{
																																																			firewall = new FirewallSettings();
																																																		}
																																																		if (request.IsQuery())
																																																		{
																																																			return firewall.GetPassword();
																																																		}
																																																		firewall.SetPassword(request.GetValue());
																																																	}
																																																	else
																																																	{
																																																		if (request.Matches("FirewallAuthorization"))
																																																		{
																																																			if (firewall == null)
																																																			{
																																																				firewall = new FirewallSettings();
																																																			}
																																																			if (request.IsQuery())
																																																			{
																																																				return firewall.GetAuthorization();
																																																			}
																																																			firewall.SetAuthorization(request.GetValue());
																																																		}
																																																		else
																																																		{
																																																			if (request.Matches("CloseStreamAfterTransfer"))
																																																			{
																																																				if (request.IsQuery())
																																																				{
																																																					return (closeStreamAfterTransfer.ToString() ?? "");
																																																				}
																																																				closeStreamAfterTransfer = request.GetBool();
																																																			}
																																																			else
																																																			{
																																																				if (request.Matches("UseSystemSSPI"))
																																																				{
																																																					if (request.IsQuery())
																																																					{
																																																						return (useSystemSspi.ToString() ?? "");
																																																					}
																																																					useSystemSspi = request.GetBool();
																																																				}
																																																				else
																																																				{
																																																					if (request.Matches("KerberosSPN"))
																																																					{
																																																						if (request.IsQuery())
																																																						{
																																																							return kerberosSpn;
																																																						}
																																																						kerberosSpn = request.GetValue();
																																																					}
																																																					else
																																																					{
																																																						if (request.Matches("TCPKeepAlive"))
																																																						{
																																																							if (request.IsQuery())
																																																							{
																																																								return (GetTcpKeepAlive().ToString() ?? "");
																																																							}
																																																							SetTcpKeepAlive(request.GetBool());
																																																						}
																																																						else
																																																						{
																																																							if (request.Matches("KeepAliveTime"))
																																																							{
																																																								if (request.IsQuery())
																																																								{
																																																									return ("") + (GetKeepAliveTime());
																																																								}
																																																								SetKeepAliveTime(request.GetInt());
																																																							}
																																																							else
																																																							{
																																																								if (request.Matches("KeepAliveInterval"))
																																																								{
																																																									if (request.IsQuery())
																																																									{
																																																										return ("") + (GetKeepAliveInterval());
																																																									}
																																																									SetKeepAliveInterval(request.GetInt());
																																																								}
																																																								else
																																																								{
																																																									if (request.Matches("LingerTime"))
																																																									{
																																																										if (request.IsQuery())
																																																										{
																																																											return ("") + (GetLingerTime());
																																																										}
																																																										SetLingerTime(request.GetInt());
																																																									}
																																																									else
																																																									{
																																																										if (request.Matches("Linger"))
																																																										{
																																																											if (request.IsQuery())
																																																											{
																																																												return (GetLinger().ToString() ?? "");
																																																											}
																																																											SetLinger(request.GetBool());
																																																										}
																																																										else
																																																										{
																																																											if (request.Matches("NoLMResponseNTLMv1"))
																																																											{
																																																												if (request.IsQuery())
																																																												{
																																																													return (noLmResponse.ToString() ?? "");
																																																												}
																																																												noLmResponse = request.GetBool();
																																																											}
																																																											else
																																																											{
																																																												if (request.Matches("UseNTLMV2"))
																																																												{
																																																													if (request.IsQuery())
																																																													{
																																																														return (GetUseNtlmV2().ToString() ?? "");
																																																													}
																																																													SetUseNtlmV2(request.GetBool());
																																																												}
																																																												else
																																																												{
																																																													if (request.Matches("KerberosKDC"))
																																																													{
																																																														if (request.IsQuery())
																																																														{
																																																															return kerberosKdc;
																																																														}
																																																														kerberosKdc = request.GetValue();
																																																													}
																																																													else
																																																													{
																																																														// With no authenticator yet, a query of these names
																																																														// falls out of the chain and returns "". A set of
																																																														// these names is ignored.
																																																														if ((request.Matches("KerberosLog") || request.Matches("NegotiateLog")) && request.IsQuery())
																																																														{
																																																															if (authenticator != null)
																																																															{
																																																																return authenticator.GetTraceText();
																																																															}
																																																														}
																																																														else
																																																														{
																																																															if (request.Matches("HTTPErrorEncoding"))
																																																															{
																																																																if (request.IsQuery())
																																																																{
																																																																	return httpErrorEncoding;
																																																																}
																																																																httpErrorEncoding = request.GetValue();
																																																															}
																																																															else
																																																															{
																																																																if (request.Matches("ConnectionTimeout"))
																																																																{
																																																																	if (request.IsQuery())
																																																																	{
																																																																		return ("") + (connectionTimeout);
																																																																	}
																																																																	connectionTimeout = request.GetInt();
																																																																}
																																																																else
																																																																{
																																																																	if (request.Matches("CACertFilePaths"))
																																																																	{
																																																																		if (request.IsQuery())
																																																																		{
																																																																			return (caCertFilePaths ?? "");
																																																																		}
																																																																		caCertFilePaths = request.GetValue();
																																																																	}
																																																																	else
																																																																	{
																																																																		if (request.Matches("TLS13SignatureAlgorithms"))
																																																																		{
																																																																			if (request.IsQuery())
																																																																			{
																																																																				return tls13SignatureAlgorithms;
																																																																			}
																																																																			tls13SignatureAlgorithms = TlsConnection.ValidateTls13SigAlgs(request.GetValue());
																																																																		}
																																																																		else
																																																																		{
																																																																			// The boolean passed to ValidateSupportedGroups is
																																																																			// true for both TLS 1.3 group lists and false for
																																																																			// the TLS 1.2 list.
																																																																			if (request.Matches("TLS13KeyShareGroups"))
																																																																			{
																																																																				if (request.IsQuery())
																																																																				{
																																																																					return tls13KeyShareGroups;
																																																																				}
																																																																				tls13KeyShareGroups = TlsConnection.ValidateSupportedGroups(request.GetValue(), true);
																																																																			}
																																																																			else
																																																																			{
																																																																				if (request.Matches("TLS13SupportedGroups"))
																																																																				{
																																																																					if (request.IsQuery())
																																																																					{
																																																																						return tls13SupportedGroups;
																																																																					}
																																																																					tls13SupportedGroups = TlsConnection.ValidateSupportedGroups(request.GetValue(), true);
																																																																				}
																																																																				else
																																																																				{
																																																																					if (request.Matches("TLS12SupportedGroups"))
																																																																					{
																																																																						if (request.IsQuery())
																																																																						{
																																																																							return tls12SupportedGroups;
																																																																						}
																																																																						tls12SupportedGroups = TlsConnection.ValidateSupportedGroups(request.GetValue(), false);
																																																																					}
																																																																					else
																																																																					{
																																																																						if (request.Matches("LogSSLPackets"))
																																																																						{
																																																																							if (request.IsQuery())
																																																																							{
																																																																								return (logSslPackets.ToString() ?? "");
																																																																							}
																																																																							logSslPackets = request.GetBool();
																																																																						}
																																																																						else
																																																																						{
																																																																							if (request.Matches("ProxyExceptionsList"))
																																																																							{
																																																																								if (request.IsQuery())
																																																																								{
																																																																									return GetProxyExceptions();
																																																																								}
																																																																								SetProxyExceptions(request.GetValue());
																																																																							}
																																																																							else
																																																																							{
																																																																								if (request.Matches("MaskSensitive"))
																																																																								{
																																																																									if (request.IsQuery())
																																																																									{
																																																																										return (GetMaskSensitive().ToString() ?? "");
																																																																									}
																																																																									SetMaskSensitive(request.GetBool());
																																																																								}
																																																																								else
																																																																								{
																																																																									if (request.Matches("AllowPlatformAES"))
																																																																									{
																																																																										if (request.IsQuery())
																																																																										{
																																																																											return (allowPlatformAes.ToString() ?? "");
																																																																										}
																																																																										allowPlatformAes = request.GetBool();
																																																																									}
																																																																									else
																																																																									{
																																																																										if (request.Matches("ReduceMemoryAllocation"))
																																																																										{
																																																																											if (request.IsQuery())
																																																																											{
																																																																												return (reduceMemoryAllocation.ToString() ?? "");
																																																																											}
																																																																											reduceMemoryAllocation = request.GetBool();
																																																																										}
																																																																										else
																																																																										{
																																																																											if (request.Matches("CACerts") || request.Matches("SSLCACerts"))
																																																																											{
																																																																												if (request.IsQuery())
																																																																												{
																																																																													return caCerts;
																																																																												}
																																																																												caCerts = request.GetValue();
																																																																											}
																																																																											else
																																																																											{
																																																																												if (request.Matches("SSLServerCACerts"))
																																																																												{
																																																																													if (request.IsQuery())
																																																																													{
																																																																														return sslServerCaCerts;
																																																																													}
																																																																													sslServerCaCerts = request.GetValue();
																																																																												}
																																																																												else
																																																																												{
																																																																													if (request.Matches("CheckCRL") || request.Matches("SSLCheckCRL"))
																																																																													{
																																																																														if (request.IsQuery())
																																																																														{
																																																																															return (checkCrl.ToString() ?? "");
																																																																														}
																																																																														checkCrl = request.GetBool();
																																																																													}
																																																																													else
																																																																													{
																																																																														// RemoteHostIP answers only queries. A set of this
																																																																														// name falls through to the base class.
																																																																														if (request.Matches("RemoteHostIP") && request.IsQuery())
																																																																														{
																																																																															return GetRemoteHostIp();
																																																																														}
																																																																														else
																																																																														{
																																																																															if (request.IsQuery())
																																																																															{
																																																																																// Negotiated TLS details are only known after a
																																																																																// handshake. Until the transport has saved them,
																																																																																// these queries return "".
																																																																																if (request.Matches("SSLNegotiatedVersion") || request.Matches("SSLNegotiatedCipher") || request.Matches("SSLNegotiatedCipherSuite") || request.Matches("SSLNegotiatedKeySize") || request.Matches("SSLNegotiatedKeyExchange") || request.Matches("SSLNegotiatedKeyExchangeSize"))
																																																																																{
																																																																																	// Looked up in the transport's saved table under the
																																																																																	// option name itself. A missing table or key gives
																																																																																	// "".
																																																																																	System.Collections.Hashtable negotiated = null;
																																																																																	if (transport != null)
																																																																																	{
																																																																																		negotiated = ((TcpConnection) transport).GetSavedState();
																																																																																	}
																																																																																	if (negotiated == null || !negotiated.ContainsKey(request.GetName()))
																																																																																	{
																																																																																		return "";
																																																																																	}
																																																																																	else
																																																																																	{
																																																																																		return (string) SystemUtil.GetDictionaryValue(negotiated, request.GetName());
																																																																																	}
																																																																																}
																																																																															}
																																																																															// Only names that are not handled above reach the
																																																																															// base class.
																																																																															return base.ApplyOption(request);
																																																																														}
																																																																													}
																																																																												}
																																																																											}
																																																																										}
																																																																									}
																																																																								}
																																																																							}
																																																																						}
																																																																					}
																																																																				}
																																																																			}
																																																																		}
																																																																	}
																																																																}
																																																															}
																																																														}
																																																													}
																																																												}
																																																											}
																																																										}
																																																									}
																																																								}
																																																							}
																																																						}
																																																					}
																																																				}
																																																			}
																																																		}
																																																	}
																																																}
																																															}
																																														}
																																													}
																																												}
																																											}
																																										}
																																									}
																																								}
																																							}
																																						}
																																					}
																																				}
																																			}
																																		}
																																	}
																																}
																															}
																														}
																													}
																												}
																											}
																										}
																									}
																								}
																							}
																						}
																					}
																				}
																			}
																		}
																	}
																}
															}
														}
													}
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}
			// Every handled set ends here, as do KerberosLog and NegotiateLog queries made while
			// no authenticator exists.
			return "";
		}

		internal void SetBlockingMode(bool value)
		{
			transport.SetBlocking(value);
			return;
		}

		internal bool IsBlocking()
		{
			return transport.IsActive();
		}

		/// <summary>
		/// Reads transport.IsSigned, the counterpart of the SetCloseOnError call in the setter.
		/// </summary>
		internal bool ShouldForceDisconnectOnSslExpiry()
		{
			return transport.IsSigned();
		}

		internal void SetForceDisconnectOnSslExpiry(bool value)
		{
			transport.SetCloseOnError(value);
			return;
		}

		/// <summary>
		/// Applies only when the transport is a TcpConnection. Any other transport ignores the
		/// call.
		/// </summary>
		internal void SetPollTimeouts(int pollTimeout, int selectWaitMs)
		{
			// Both values go to the TcpConnection's fields directly.
			if (transport is TcpConnection)
			{
				((TcpConnection) transport).pollTimeout = pollTimeout;
				((TcpConnection) transport).selectWaitMs = selectWaitMs;
			}
			return;
		}

		/// <summary>
		/// Both counters cast the transport to TcpConnection, and reset is passed through to it.
		/// </summary>
		public long GetBytesReceivedCount(bool reset)
		{
			return ((TcpConnection) transport).GetBytesReceived(reset);
		}

		public long GetBytesSentCount(bool reset)
		{
			return ((TcpConnection) transport).GetBytesSent(reset);
		}

		public virtual void SetConnectionTimeout(int value)
		{
			connectionTimeout = value;
			return;
		}

		public virtual int GetConnectionTimeout()
		{
			return connectionTimeout;
		}

		public object GetTag()
		{
			return sessionTag;
		}

		public void SetTag(object value)
		{
			sessionTag = value;
			return;
		}

		public string GetTls12SignatureAlgorithms()
		{
			return tls12SignatureAlgorithms;
		}

		/// <summary>
		/// Unlike the TLS12SignatureAlgorithms option, this setter and the other direct TLS list
		/// setters store the value without validation.
		/// </summary>
		public void SetTls12SignatureAlgorithms(string value)
		{
			tls12SignatureAlgorithms = value;
			return;
		}

		public string GetTls12SupportedGroups()
		{
			return tls12SupportedGroups;
		}

		public void SetTls12SupportedGroups(string value)
		{
			tls12SupportedGroups = value;
			return;
		}

		public string GetTls13SignatureAlgorithms()
		{
			return tls13SignatureAlgorithms;
		}

		public void SetTls13SignatureAlgorithms(string value)
		{
			tls13SignatureAlgorithms = value;
			return;
		}

		public string GetTls13KeyShareGroups()
		{
			return tls13KeyShareGroups;
		}

		public void SetTls13KeyShareGroups(string value)
		{
			tls13KeyShareGroups = value;
			return;
		}

		public string GetTls13SupportedGroups()
		{
			return tls13SupportedGroups;
		}

		public void SetTls13SupportedGroups(string value)
		{
			tls13SupportedGroups = value;
			return;
		}

		public string GetSslServerCaCerts()
		{
			return sslServerCaCerts;
		}

		public void SetSslServerCaCerts(string value)
		{
			sslServerCaCerts = value;
			return;
		}

		public string GetAlpnExtension()
		{
			return alpnExtension;
		}

		public void SetAlpnExtension(string value)
		{
			alpnExtension = value;
			return;
		}

		public bool GetAllowWeakDhKeys()
		{
			return allowWeakDhKeys;
		}

		public void SetAllowWeakDhKeys(bool value)
		{
			allowWeakDhKeys = value;
			return;
		}

		public int GetKeyLength()
		{
			return keyLength;
		}

		public void SetKeyLength(int value)
		{
			keyLength = value;
			return;
		}

		public void SetUseNtlmV2(bool value)
		{
			useNtlmV2 = value;
			return;
		}

		public bool GetUseNtlmV2()
		{
			return useNtlmV2;
		}

		public void SetUseIPv6(bool value)
		{
			transport.SetIPv6(value);
			return;
		}

		public bool GetUseIPv6()
		{
			return transport.IsVisible();
		}

		public int GetIPVersion()
		{
			return transport.Length();
		}

		public void SetIPVersion(int value)
		{
			transport.SetIPVersion(value);
			return;
		}

		public void SetHttpErrorEncoding(string value)
		{
			httpErrorEncoding = value;
			return;
		}

		public string GetHttpErrorEncoding()
		{
			return httpErrorEncoding;
		}

		public void SetMaskSensitive(bool value)
		{
			maskSensitive = value;
			return;
		}

		public virtual bool GetMaskSensitive()
		{
			return maskSensitive;
		}

		/// <summary>
		/// Once no thread owns the control any longer, queued cross-thread events are flushed here
		/// so they are not left pending.
		/// </summary>
		internal override void RestorePreviousThread()
		{
			// The base call runs first, so CurrentThread already holds its restored value when it
			// is tested.
			base.RestorePreviousThread();
			if (CurrentThread == null)
			{
				pendingCalls.Flush();
			}
			return;
		}

		/// <summary>
		/// After each base wait, the control disconnects once Interval units have passed since
		/// IntervalStart while it is still connected. In the finally block, the owning thread
		/// resets the transport and drains events queued by socket threads.
		/// </summary>
		internal override void WaitFor(int milliseconds)
		{
			try
			{
				base.WaitFor(milliseconds);
				// Example: with Interval 30, a TimeoutInMilliseconds of 1000 and IntervalStart at
				// T, the first wait ending at or after T+30000 ms disconnects.
				if (Interval > 0 && IntervalStart > 0 && IsConnected2() && IntervalStart + Interval * TimeoutInMilliseconds - Support.ArrayUtil.CurrentTimeMillis() <= 0)
				{
					DisconnectInternal(false, false);
				}
			}
			finally
			{
				// Only the owning thread drains the queues. A call on any other thread skips this
				// block.
				if (SystemUtil.GetCurrentThread() == CurrentThread)
				{
					lock (syncRoot)
					{
						// transport.Reset2 runs under syncRoot, as the other transport changes in
						// this class do.
						transport.Reset2();
					}
					pendingCalls.Flush();
					ProcessPendingEvents();
				}
			}
			return;
		}

		/// <summary>
		/// Polls in 20 ms slices until the connection, or the proxy connection, drops or the
		/// timeout budget runs out. The owning thread pumps queued events on every slice.
		/// </summary>
		protected internal void WaitWhileConnected()
		{
			// Example: a timeout count of 5 with a TimeoutInMilliseconds of 1000 gives 5000 ms,
			// which is 250 slices of 20 ms.
			int remaining = GetTimeoutCount() * TimeoutInMilliseconds;
			// A zero budget returns at once. The loop also stops as soon as neither the connection
			// nor the proxy connection is up.
			while (remaining > 0 && (IsConnected2() || (firewall != null && firewall.IsConnected())))
			{
				lock (syncRoot)
				{
					SystemUtil.WaitWithTimeout(syncRoot, 20);
				}
				remaining -= 20;
				if (SystemUtil.GetCurrentThread() == CurrentThread)
				{
					lock (syncRoot)
					{
						transport.Reset2();
					}
					pendingCalls.Flush();
				}
			}
			return;
		}

		public bool GetCloseStreamAfterTransfer()
		{
			return closeStreamAfterTransfer;
		}

		public void SetCloseStreamAfterTransfer(bool value)
		{
			closeStreamAfterTransfer = value;
			return;
		}

		public bool GetSingleLineMode()
		{
			return singleLineMode;
		}

		/// <summary>
		/// Enabling line mode with pauseOnSingleLine also turns off automatic reading, so the
		/// caller decides when the next line is pulled. The transport is updated only while
		/// connected, and RestoreLineSettings applies the value at connect time.
		/// </summary>
		public void SetSingleLineMode(bool value)
		{
			lock (syncRoot)
			{
				singleLineMode = value;
				if (value && pauseOnSingleLine)
				{
					SetAutoRead(false);
				}
				if (state == 2)
				{
					transport.SetWriteBlocked((value));
				}
			}
			return;
		}

		public void SetFirewallListener(bool value)
		{
			lock (syncRoot)
			{
				// Allowed only while idle (0) or disconnecting (3), the same rule the proxy and
				// endpoint setters follow.
				if (state == 0 || state == 3)
				{
					firewallListener = value;
					return;
				}
				else
				{
					string message = "Action impossible in control's present state.";
					throw new MailException(ErrorInvalidState, message);
				}
			}
		}

		public bool GetFirewallListener()
		{
			return firewallListener;
		}

		public void SetProxyExceptions(string value)
		{
			proxyExceptions = value;
			return;
		}

		public string GetProxyExceptions()
		{
			return proxyExceptions;
		}

		public virtual string GetKerberosSpn()
		{
			return kerberosSpn;
		}

		/// <summary>
		/// The internal provider and the platform provider keep separate chain settings, so the
		/// getter and the setter must pick the same field.
		/// </summary>
		public bool GetSslIncludeCertChain()
		{
			if (!IsInternalProvider())
			{
				return includeCertChain;
			}
			return includeCertChainInternal;
		}

		public void SetSslIncludeCertChain(bool value)
		{
			if (IsInternalProvider())
			{
				includeCertChainInternal = value;
				return;
			}
			includeCertChain = value;
			return;
		}

		/// <summary>
		/// Copies both provider copies, so the target matches the source whichever provider it uses
		/// later.
		/// </summary>
		public void CopyCertChainSettings(TcpClientControl source)
		{
			includeCertChain = source.includeCertChain;
			includeCertChainInternal = source.includeCertChainInternal;
			return;
		}

		public bool GetReuseSslSession()
		{
			return reuseSslSession;
		}

		public void SetReuseSslSession(bool value)
		{
			reuseSslSession = value;
			return;
		}

		/// <summary>
		/// The mode is fixed once connecting starts. UpdateFlags runs only on a real change.
		/// </summary>
		public void SetSslMode(int mode)
		{
			lock (syncRoot)
			{
				// Connecting (1) and connected (2) reject the change. Idle, disconnecting and
				// closed accept it.
				if (state == 1 || state == 2)
				{
					string message = "Action impossible while connected.";
					throw new MailException(ErrorWhileConnected, message);
				}
				else
				{
					if (mode != sslMode)
					{
						sslMode = mode;
						UpdateFlags();
					}
				}
			}
		}

		public int GetSslMode()
		{
			return sslMode;
		}

		public bool IsSslEnabled()
		{
			return !(sslMode == 3);
		}

		/// <summary>
		/// Enabling TLS restores enabledSslMode, which is 0 (automatic) after a reset. Disabling it
		/// selects mode 3.
		/// </summary>
		public void SetSslEnabled(bool value)
		{
			// Example: enabling after a reset selects mode 0, which UpdateState resolves to
			// implicit TLS at the next connect.
			if (IsSslEnabled() != value)
			{
				SetSslMode((value) ? (enabledSslMode) : (3));
			}
			return;
		}

		internal virtual void UpdateState()
		{
			sslModeResolved = ((sslMode == 0) ? (1) : (sslMode));
			return;
		}

		/// <summary>
		/// Returns sslClientMode. The connected test is IsConnected2.
		/// </summary>
		public bool IsConnected()
		{
			return sslClientMode;
		}

		public void SetSslClientMode(bool value)
		{
			sslClientMode = value;
			return;
		}

		public bool GetSslEnableRenegotiation()
		{
			return sslEnableRenegotiation;
		}

		public void SetSslEnableRenegotiation(bool value)
		{
			sslEnableRenegotiation = value;
			return;
		}

		public void SetAllowPlatformAes(bool value)
		{
			allowPlatformAes = value;
			return;
		}

		public bool GetAllowPlatformAes()
		{
			return allowPlatformAes;
		}

		/// <summary>
		/// Returns useDefaultCredentials.
		/// </summary>
		public bool IsSecure()
		{
			return useDefaultCredentials;
		}

		public void SetUseDefaultCredentials(bool value)
		{
			useDefaultCredentials = value;
			return;
		}

		public void StartSsl()
		{
			StartSslDefault();
			return;
		}

		/// <summary>
		/// Flushes the transport and sets sslState back to 0.
		/// </summary>
		internal void FlushTransport()
		{
			transport.Flush();
			sslState = 0;
			return;
		}

		internal void StartSslDefault()
		{
			// Uses TimeoutCount while a blocking call is timing (WaitStart set), and otherwise a
			// 20-second wait, which NegotiateSsl converts to milliseconds.
			StartSslWithTimeout((WaitStart != 0) ? (TimeoutCount) : (20));
			return;
		}

		/// <summary>
		/// On any handshake failure, the connection is closed and the original error is rethrown. A
		/// secondary failure while closing is ignored so that it cannot mask the first one.
		/// </summary>
		internal void StartSslWithTimeout(int timeout)
		{
			lock (syncRoot)
			{
				// Throws 211 unless state is 2.
				if (!IsConnected2())
				{
					string message = "StartSSL can only be invoked while the control is connected.";
					throw new MailException(ErrorInvalidState, message);
				}
				try
				{
					NegotiateSsl(timeout);
					return;
				}
				catch (MailException error)
				{
					try
					{
						DisconnectInternal(false, false);
					}
					catch (MailException )
					{
					}
					throw error;
				}
			}
		}

		public void SetSslCertificate(Certificate2 certificate)
		{
			sslCertificate = certificate;
			return;
		}

		public Certificate2 GetSslCertificate()
		{
			return sslCertificate;
		}

		public Certificate2 GetState()
		{
			return localCertificate;
		}

		/// <summary>
		/// null clears the certificate. A non-null certificate must carry a private key. When the
		/// store provider is in use, it must also carry a store handle.
		/// </summary>
		public void SetState(Certificate2 certificate)
		{
			if (certificate != null)
			{
				if (!certificate.HasPrivateKey())
				{
					string message = "SSLCert must have a private key.";
					throw new MailException(ErrorNoPrivateKey, message);
				}
				if (certificate.IsSpecialStoreType())
				{
					string unsupported = "PKCS11 certificates are not yet supported for this operation.";
					throw new MailException(ErrorNotSupported, unsupported);
				}
				// The store-handle rule applies only while EmptyBytes.UseStoreProvider is set.
				if (EmptyBytes.UseStoreProvider && certificate.GetStoreHandle() == System.IntPtr.Zero)
				{
					string noCertificate = "SSLCert must have an X509 certificate.";
					throw new MailException(ErrorNoX509Certificate, noCertificate);
				}
			}
			localCertificate = certificate;
			return;
		}

		public void SetCertStore(string value)
		{
			lock (syncRoot)
			{
				// null is stored as "".
				certStore = CodecUtilities.NullToEmptyString(value);
			}
			return;
		}

		public string GetCertStore()
		{
			return certStore;
		}

		/// <summary>
		/// "Internal" switches the provider globally, while "InternalThisInstance" switches it for
		/// this control only. Any other value selects the store provider and is kept as the store
		/// name.
		/// </summary>
		public void SetUserName(string provider)
		{
			lock (syncRoot)
			{
				if (CodecUtilities.EqualsIgnoreCase(provider, "Internal"))
				{
					EmptyBytes.UseStoreProvider = false;
				}
				else
				{
					if (CodecUtilities.EqualsIgnoreCase(provider, "InternalThisInstance"))
					{
						SetInstanceProvider(true);
					}
					else
					{
						EmptyBytes.UseStoreProvider = true;
						SetCertStore(provider);
					}
				}
			}
		}

		public string GetUserName()
		{
			return (IsInternalProvider()) ? ("Internal") : (GetCertStore());
		}

		public void SetAcceptAnyServerCert(bool value)
		{
			acceptAnyServerCert = value;
			return;
		}

		public bool GetAcceptAnyServerCert()
		{
			return acceptAnyServerCert;
		}

		/// <summary>
		/// Does nothing here. IsEnabled returns false, and NegotiateSsl passes that result to
		/// handler.SetSecure, so an override changes that argument.
		/// </summary>
		public virtual void SetEnabled(bool value)
		{
			return;
		}

		public virtual bool IsEnabled()
		{
			return false;
		}

		public Certificate2 GetServerCertificate()
		{
			return serverCertificate;
		}

		public void SetPort(int value)
		{
			sslCipherStrength = value;
			return;
		}

		public int GetPort()
		{
			return sslCipherStrength;
		}

		public string GetSslEnabledCipherSuites()
		{
			return sslCipherSuites;
		}

		public void SetSslEnabledCipherSuites(string value)
		{
			sslCipherSuites = value;
			return;
		}

		/// <summary>
		/// Sets optionFlags bit 2 only when both bits of 12288 are present in the mask, and clears
		/// it otherwise.
		/// </summary>
		public void SetTimeout(int protocols)
		{
			// Example: the default 4032 shares no bit with 12288, so bit 2 is cleared. 16320,
			// which is 4032 | 12288, sets it.
			if ((protocols & 12288) == 12288)
			{
				optionFlags |= 2;
			}
			else
			{
				optionFlags &= ~2;
			}
			sslEnabledProtocols = protocols;
			return;
		}

		public int GetTimeout()
		{
			return sslEnabledProtocols;
		}

		public void SetBufferSize(int flags)
		{
			sslSecurityFlags = flags;
			return;
		}

		public int GetBufferSize()
		{
			return sslSecurityFlags;
		}

		public void SetCertificateCache(CertificateCache cache)
		{
			certificateCache = cache;
			return;
		}

		public virtual void AttachSocket(System.Net.Sockets.Socket socket)
		{
			lock (syncRoot)
			{
				// Only an idle control (state 0) takes a new socket. Unlike the setters,
				// disconnecting (3) is rejected here too.
				if (state != 0)
				{
					string message = "Action impossible in control's present state.";
					throw new MailException(ErrorInvalidState, message);
				}
				transport.ReplaceSocket(socket);
			}
		}

		/// <summary>
		/// The endpoint setters throw if a connection is already in progress, so the host and port
		/// are never changed in mid-connect.
		/// </summary>
		public virtual void Connect(string host, int port)
		{
			SetRemoteHost(host);
			SetRemotePort(port);
			ConnectInternal(true);
		}

		/// <summary>
		/// Disconnect goes through the same entry as Connect, so it shares the wait bookkeeping and
		/// the thread restore.
		/// </summary>
		public virtual void Disconnect()
		{
			ConnectInternal(false);
		}

		/// <summary>
		/// Blocks until one line, or the limit passed to ReadCore, has been collected. In
		/// synchronized-event mode, the owning thread is restored afterwards.
		/// </summary>
		public string ReadLine()
		{
			lock (syncRoot)
			{
				if (state != 2)
				{
					string message = "Action impossible while not connected.";
					throw new MailException(ErrorNotConnected, message);
				}
				ResetSession();
				try
				{
					return ReadDefault();
				}
				finally
				{
					// In synchronized-event mode, the owning thread is handed back even when the
					// read throws.
					if (SynchronizeEvents)
					{
						RestorePreviousThread();
					}
				}
			}
		}

		internal string ReadDefault()
		{
			// A limit of 0 reads up to the next line end.
			return ReadWithLimit(0);
		}

		internal string ReadWithLimit(int limit)
		{
			return ReadCore(limit, null);
		}

		/// <summary>
		/// receivedData is set to null, which marks the read as pending. ProcessIncomingData fills
		/// it, and this loop waits until then. If the connection drops first, the stored error is
		/// thrown, or "Connection closed." if there is none. A limit of 0 means the read ends only
		/// at a line terminator.
		/// </summary>
		internal string ReadCore(int limit, string charset)
		{
			if (state != 2)
			{
				string message = "Action impossible while not connected.";
				throw new MailException(ErrorNotConnected, message);
			}
			readLimit = limit;
			readCharset = charset;
			receivedData = null;
			// Leftover partial data is dropped, so the read collects only bytes delivered from now
			// on.
			lineBuffer.Clear();
			lineBuffer.SetEncoding(TextEncoder.CharsetName());
			// Reading must be on for data to arrive. ProcessIncomingData switches it off once the
			// read completes, so the following data waits for the next read.
			SetAutoRead(true);
			while (receivedData == null)
			{
				if (!IsConnected2())
				{
					string closed = "Connection closed.";
					throw (lastError != null) ? (lastError) : (new MailException(ErrorConnectionClosed, closed));
				}
				WaitRemaining();
			}
			// The limit and the charset apply to this read only, and are cleared before it
			// returns.
			readLimit = 0;
			readCharset = null;
			return receivedData;
		}

		public virtual void SendBytes(byte[] data)
		{
			SendBytesChecked(data);
		}

		public void SendLine(string line)
		{
			// LineTerminator is appended before encoding, and the result goes through the same
			// checked path as SendBytes.
			SendBytesChecked(TextEncoder.GetBytes(line + LineTerminator));
		}

		public virtual FirewallSettings GetFirewall()
		{
			return firewall;
		}

		/// <summary>
		/// A clone is stored where possible, so that later changes to the caller's object do not
		/// affect a connection. The clone always starts marked as not connected.
		/// </summary>
		public virtual void SetFirewall(FirewallSettings settings)
		{
			lock (syncRoot)
			{
				if (state == 0 || state == 3)
				{
					if (settings != null)
					{
						try
						{
							firewall = (FirewallSettings) settings.Clone();
						}
						catch (Exception )
						{
							firewall = settings;
						}
						firewall.SetConnected((false));
					}
					else
					{
						firewall = null;
					}
				}
				else
				{
					string message = "Action impossible in control's present state.";
					throw new MailException(ErrorInvalidState, message);
				}
			}
			return;
		}

		public byte[] GetFirewallData()
		{
			return firewallData;
		}

		/// <summary>
		/// Copies length bytes starting at offset. null stores an empty array.
		/// </summary>
		public void SetFirewallDataRange(byte[] data, int offset, int length)
		{
			lock (syncRoot)
			{
				if (state == 0 || state == 3)
				{
					if (data == null)
					{
						firewallData = EmptyBytes.Empty;
					}
					else
					{
						// The caller must give a range inside data. Exactly length bytes are
						// copied from offset.
						firewallData = new byte[length];
						Support.ArrayUtil.Copy(data, offset, firewallData, 0, length);
					}
				}
				else
				{
					string message = "Action impossible in control's present state.";
					throw new MailException(ErrorInvalidState, message);
				}
			}
			return;
		}

		public void SetFirewallData(byte[] data)
		{
			// A null array gives length 0, which stores the empty array.
			SetFirewallDataRange(data, 0, (data == null) ? (0) : (data.Length));
			return;
		}

		public virtual void SetLocalHost(string host)
		{
			lock (syncRoot)
			{
				if (state == 0 || state == 3)
				{
					// The value is kept here and also on the transport, where null is passed as
					// "".
					localHost = host;
					transport.SetLocalHost(CodecUtilities.NullToEmptyString(host));
					return;
				}
				else
				{
					string message = "Cannot change the LocalHost at this time. A connection is in progress.";
					throw new MailException(ErrorLocalHostLocked, message);
				}
			}
		}

		/// <summary>
		/// While connected, the address recorded from the session is preferred. Otherwise the
		/// transport's configured value is returned.
		/// </summary>
		public virtual string GetLocalHost()
		{
			lock (syncRoot)
			{
				return (state == 2 && localHost.Length > 0) ? (localHost) : (transport.Label());
			}
		}

		public virtual void SetLocalPort(int port)
		{
			lock (syncRoot)
			{
				if (state == 0 || state == 3)
				{
					transport.SetLocalPort(port);
					return;
				}
				else
				{
					string message = "Cannot change the LocalPort at this time. A connection is in progress.";
					throw new MailException(ErrorLocalPortLocked, message);
				}
			}
		}

		public virtual int GetLocalPort()
		{
			lock (syncRoot)
			{
				// A recorded port of 0 also falls back to the transport's configured value, even
				// while connected.
				return (state == 2 && localPort != 0) ? (localPort) : (transport.Priority());
			}
		}

		public virtual void SetRemoteHost(string host)
		{
			lock (syncRoot)
			{
				if (state == 0 || state == 3)
				{
					// null is stored as "". Only idle or disconnecting controls accept a new host.
					remoteHost = CodecUtilities.NullToEmptyString(host);
				}
				else
				{
					string message = "Cannot change the RemoteHost at this time. A connection is in progress.";
					throw new MailException(ErrorRemoteHostLocked, message);
				}
			}
			return;
		}

		public string GetRemoteHost()
		{
			return remoteHost;
		}

		/// <summary>
		/// Any failure while asking the transport returns "", and so does a missing transport.
		/// </summary>
		public string GetRemoteHostIp()
		{
			try
			{
				if (transport != null)
				{
					return transport.Host();
				}
			}
			catch (Exception )
			{
			}
			return "";
		}

		public void SetRemotePort(int port)
		{
			lock (syncRoot)
			{
				if (state == 0 || state == 3)
				{
					remotePort = port;
				}
				else
				{
					string message = "Cannot change the RemotePort at this time. A connection is in progress.";
					throw new MailException(ErrorRemotePortLocked, message);
				}
			}
			return;
		}

		public virtual int GetRemotePort()
		{
			return remotePort;
		}

		internal override void ResetSession()
		{
			// After the base reset, TLS progress is cleared as well.
			base.ResetSession();
			sslState = 0;
			return;
		}

		/// <summary>
		/// Shared entry for Connect (true) and Disconnect (false). A connect is rejected while
		/// connecting or connected. startedWait marks the outermost blocking call, which owns
		/// WaitStart and must clear it afterwards.
		/// </summary>
		public virtual void ConnectInternal(bool connect)
		{
			lock (syncRoot)
			{
				// Example: TimeoutCount 0 with connectionTimeout 10 makes a connect wait, but a
				// disconnect with the same values does not.
				bool wait = (TimeoutCount > 0 || (connect && connectionTimeout > 0));
				// A nested call made while WaitStart is already set keeps the outer call's timing
				// and does not clear it.
				bool startedWait = (wait && WaitStart == 0);
				if (connect)
				{
					if (state == 1)
					{
						string connecting = "Already connecting. If you want to reconnect, close the current connection first.";
						throw new MailException(ErrorAlreadyConnecting, connecting);
					}
					else
					{
						if (state == 2)
						{
							string connected = "Already connected. If you want to reconnect, close the current connection first.";
							throw new MailException(ErrorAlreadyConnected, connected);
						}
						else
						{
							// The outermost timed connect runs ResetSession. Any other connect
							// only clears the TLS progress.
							if (startedWait)
							{
								ResetSession();
							}
							else
							{
								sslState = 0;
							}
						}
					}
				}
				try
				{
					DisconnectInternal(connect, wait);
					return;
				}
				finally
				{
					// WaitStart is cleared even when the connect or disconnect throws.
					if (startedWait)
					{
						WaitStart = 0;
						if (SynchronizeEvents)
						{
							RestorePreviousThread();
						}
					}
				}
			}
		}

		/// <summary>
		/// Performs the actual connect or disconnect. With connectionTimeout &gt; 0, a blocking
		/// connect temporarily replaces TimeoutCount with it, and the finally block restores the
		/// old value. In blocking mode, it waits until "state" differs from the value it held when
		/// the transport call began, and also until any TLS negotiation has ended.
		/// </summary>
		internal virtual void DisconnectInternal(bool connect, bool wait)
		{
			// Saved so that the finally block can put them back when connectionTimeout replaced
			// TimeoutCount.
			int savedTimeout = TimeoutCount;
			long savedWaitStart = WaitStart;
			bool restoreTimeout = false;
			if (connect & wait)
			{
				if (connectionTimeout > 0)
				{
					TimeoutCount = connectionTimeout;
					restoreTimeout = true;
				}
				if (TimeoutCount > 0)
				{
					ResetSession();
				}
			}
			else
			{
				// A timed disconnect updates WaitStart without the session reset that a connect
				// performs.
				if (!connect & wait && TimeoutCount > 0)
				{
					UpdateWaitStart();
				}
			}
			try
			{
				int previousState;
				if (connect)
				{
					// sslModeResolved is fixed here, at the start of each connect, from the
					// current sslMode.
					UpdateState();
					// Proxy auto-detection runs only when not yet connected. A host on the system
					// bypass list forces a direct connection.
					if (!IsConnected2() && firewall != null && firewall.GetAutoDetect())
					{
						if (!ProxyConfiguration.IsBypassed(remoteHost, remotePort, null))
						{
							DetectFirewall();
						}
						else
						{
							firewall.SetFirewallType(0);
						}
					}
					// The control's own exception list disables the proxy for this host without
					// changing its configured type.
					bool bypassed = ProxyConfiguration.IsInBypassList(GetProxyExceptions(), remoteHost, remotePort, null);
					if (firewall != null)
					{
						firewall.SetEnabled((!bypassed));
					}
					// Behind a proxy, the socket goes to the proxy. The real remote host is sent
					// later, inside the proxy request.
					if (UsesFirewall())
					{
						transport.SetRemoteHost(firewall.GetHost());
						transport.SetRemotePort(firewall.GetPort());
					}
					else
					{
						transport.SetRemoteHost(remoteHost);
						transport.SetRemotePort(remotePort);
					}
					// Values left from the previous connection are cleared before the transport
					// starts: ALPN, proxy step, buffered line and last error.
					negotiatedAlpn = "";
					state = 1;
					firewallStep = 0;
					lineBuffer.Clear();
					SetLastError((MailException) (null));
					// Reading is switched on so that proxy or TLS responses can arrive during
					// negotiation.
					transport.Configure(true);
				}
				else
				{
					// A disconnect while already idle still asks the transport to close, and then
					// returns without any state change.
					if (state == 0)
					{
						transport.Negotiate(false, false);
						return;
					}
					// state 3 lets the endpoint and proxy setters accept changes while the close
					// runs.
					state = 3;
				}
				// previousState is 1 for a connect and 3 for a disconnect. The blocking loop below
				// waits for the callbacks to move state away from it.
				waitMode = ((wait) ? (1) : (2));
				previousState = state;
				try
				{
					transport.Negotiate(connect, wait);
				}
				catch (MailException error)
				{
					// If the transport refuses the request, the control is left idle and the error
					// goes to the caller.
					state = 0;
					throw error;
				}
				if (waitMode == 1)
				{
					while (previousState == state || negotiating)
					{
						try
						{
							WaitRemaining();
						}
						catch (MailException error)
						{
							// A wait that fails tears the connection down. A Disconnected event is
							// raised only if the connection had fully opened.
							bool wasConnected = (state == 2);
							state = 0;
							transport.Negotiate(false, false);
							if (wasConnected)
							{
								NotifyDisconnect(error);
							}
							throw error;
						}
					}
				}
			}
			finally
			{
				// When AbsoluteTimeout is set, WaitStart also gets its earlier value back, so an
				// outer deadline keeps its original start.
				if (restoreTimeout)
				{
					TimeoutCount = savedTimeout;
					if (AbsoluteTimeout)
					{
						WaitStart = savedWaitStart;
					}
				}
			}
		}

		private void DetectFirewall()
		{
		}

		public bool GetSslPendingFlag()
		{
			return sslPendingFlag;
		}

		public void SetSslPendingFlag(bool value)
		{
			sslPendingFlag = value;
		}

		public bool GetSslSessionFlag()
		{
			return sslSessionFlag;
		}

		public void SetSslSessionFlag(bool value)
		{
			sslSessionFlag = value;
		}

		public bool IsDisconnected()
		{
			return state == 0;
		}

		public bool IsConnecting()
		{
			return state == 1;
		}

		/// <summary>
		/// Virtual and used as the connected test throughout. An override changes ReadCore,
		/// StartSslWithTimeout, WaitFor and WaitWhileConnected as well.
		/// </summary>
		public virtual bool IsConnected2()
		{
			return state == 2;
		}

		public bool IsDisconnecting()
		{
			return state == 3;
		}

		public virtual void SetAutoRead(bool value)
		{
			lock (syncRoot)
			{
				autoRead = value;
				// Configure goes to the transport only while connected. At connect time,
				// CompleteConnection applies the stored value.
				if (state == 2)
				{
					transport.Configure(value);
				}
			}
			return;
		}

		public bool IsAutoRead()
		{
			return autoRead;
		}

		public void SetCustomData(byte[] data)
		{
			lock (syncRoot)
			{
				// The transport gets the new delimiter only while connected. Otherwise
				// RestoreLineSettings applies it when the connection completes.
				customData = CodecUtilities.CopyBytesOrEmpty(data);
				if (state == 2)
				{
					transport.SetDelimiter(customData);
				}
			}
			return;
		}

		/// <summary>
		/// Automatic reading is switched off while the delimiter, length and mode change, so that
		/// no data is split using half-applied settings. The caller's auto-read setting is then
		/// restored.
		/// </summary>
		public void ConfigureLineMode(byte[] terminator, int maxLength, bool singleLine)
		{
			lock (syncRoot)
			{
				bool wasAutoRead = IsAutoRead();
				SetAutoRead(false);
				SetCustomData(terminator);
				SetMaxLineLength(maxLength);
				SetSingleLineMode(singleLine);
				SetAutoRead(wasAutoRead);
			}
			return;
		}

		public void SetCustomDataRange(byte[] data, int offset, int length)
		{
			// SliceBytes extracts the range, and SetCustomData stores the result.
			SetCustomData(CodecUtilities.SliceBytes(data, offset, length));
		}

		public byte[] GetCustomData()
		{
			return customData;
		}

		public virtual void SendFile(string fileName)
		{
			try
			{
				// Counting restarts for each file, and GetBytesSent reports it during the
				// transfer.
				sendingFile = true;
				fileBytesSent = 0;
				// closeStream is true here, so the file is closed after the transfer whatever
				// happens.
				SendStreamData(Support.StreamAdapter.FromStream(new Support.BufferedReadStream(Support.StreamAdapter.FromStream(new Support.FileReadStream(fileName)))), (true));
			}
			catch (System.IO.IOException error)
			{
				// IOExceptions raised while reading are already converted inside SendStreamData,
				// so the failures that reach this catch are those raised while opening the file.
				string message = "Could not open file: " + (MailException.GetMessageText(error) ?? "");
				throw new MailException(ErrorCannotOpenFile, message);
			}
		}

		public void SendStream(Support.StreamAdapter stream)
		{
			sendingFile = false;
			// The caller's stream is closed afterwards only when CloseStreamAfterTransfer is set.
			SendStreamData(stream, closeStreamAfterTransfer);
		}

		/// <summary>
		/// A stream can only be sent while blocking or with a timeout. Data goes out in chunks of
		/// OutBufferSize bytes, or 65536 when that is 0. The stream is closed in every outcome when
		/// closeStream is set, and a failure to close it is ignored.
		/// </summary>
		public virtual void SendStreamData(Support.StreamAdapter stream, bool closeStream)
		{
			try
			{
				// IsActive reports blocking mode, which SetTimeoutCount and the Blocking option
				// control.
				if (!transport.IsActive() && GetTimeoutCount() == 0)
				{
					string message = "This operation cannot be performed in a non-blocking manner.";
					throw new MailException(ErrorNotSupported, message);
				}
				bool startedWait = (TimeoutCount > 0 && WaitStart == 0);
				if (startedWait)
				{
					ResetSession();
				}
				try
				{
					// Example: an OutBufferSize of 8192 reads and sends 8192 bytes at a time,
					// while 0 uses 65536.
					byte[] buffer = new byte[((GetOutBufferSize() == 0) ? (65536) : (GetOutBufferSize()))];
					int read = -1;
					while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
					{
						lock (syncRoot)
						{
							// Each chunk is sent under syncRoot, so WriteBytes and SendChunked
							// cannot interleave within it. SendRange splits further at 65536
							// bytes.
							SendRange(buffer, 0, read, 1);
							if (sendingFile)
							{
								fileBytesSent += read;
							}
						}
					}
				}
				finally
				{
					if (startedWait)
					{
						WaitStart = 0;
						if (SynchronizeEvents)
						{
							RestorePreviousThread();
						}
					}
				}
				return;
			}
			catch (System.IO.IOException error)
			{
				string message = "Cannot read from stream: " + MailException.GetMessageText(error);
				throw new MailException(ErrorStreamRead, message);
			}
			finally
			{
				try
				{
					// Close errors are swallowed so that they cannot replace the result or
					// exception of the transfer.
					if (closeStream && stream != null)
					{
						stream.Close();
					}
				}
				catch (System.IO.IOException )
				{
				}
			}
		}

		public virtual void SetSendStream(Support.StreamAdapter stream)
		{
			// The stream receives data that arrives while no read is pending. It is not closed
			// here.
			outputStream = stream;
			return;
		}

		protected internal virtual void CloseQuietly()
		{
			// Errors while closing are ignored, so this can be called during cleanup paths.
			try
			{
				DisconnectInternal((false), false);
			}
			catch (MailException )
			{
			}
			return;
		}

		public void SendRaw(byte[] data)
		{
			// Goes straight to transport.Append, without the connected check that WriteBytes
			// makes.
			if (data != null && data.Length != 0)
			{
				transport.Append(data);
			}
		}

		/// <summary>
		/// null or empty input is a no-op rather than an error.
		/// </summary>
		public void SendBytesChecked(byte[] data)
		{
			if (data == null || data.Length == 0)
			{
				return;
			}
			WriteBytes(data, 0, data.Length);
			return;
		}

		public virtual void WriteBytes(byte[] data, int offset, int length)
		{
			// Clearing sendingFile switches GetBytesSent from file progress back to the transport
			// total.
			sendingFile = false;
			if (data == null || length == 0)
			{
				return;
			}
			lock (syncRoot)
			{
				if (state == 2)
				{
					// Same outermost-call rule as ConnectInternal: only the call that starts the
					// timing clears WaitStart and restores the thread.
					bool startedWait = (TimeoutCount > 0 && WaitStart == 0);
					if (startedWait)
					{
						ResetSession();
					}
					try
					{
						transport.WriteRange(data, offset, length);
						return;
					}
					finally
					{
						if (startedWait)
						{
							WaitStart = 0;
							if (SynchronizeEvents)
							{
								RestorePreviousThread();
							}
						}
					}
				}
				else
				{
					string message = "Action impossible while not connected.";
					throw new MailException(ErrorNotConnected, message);
				}
			}
		}

		internal void SendFramed(byte[] data, int frameType, int chunkSize)
		{
			// Sends the whole array in pieces of at most chunkSize bytes.
			SendChunked(data, 0, data.Length, frameType, chunkSize);
			return;
		}

		/// <summary>
		/// Splits the data into writes of at most chunkSize bytes. For example, 150000 bytes with
		/// 65536 go out as 65536, 65536 and 18928. The state is checked before every piece, so a
		/// disconnect in mid-send throws.
		/// </summary>
		internal void SendChunked(byte[] data, int offset, int length, int frameType, int chunkSize)
		{
			lock (syncRoot)
			{
				while (length > 0)
				{
					if (state != 2)
					{
						string message = "Action impossible while not connected.";
						throw new MailException(ErrorNotConnected, message);
					}
					int count = (length > chunkSize) ? (chunkSize) : (length);
					transport.WriteFrameRange(data, offset, count, frameType);
					offset += count;
					length -= count;
				}
			}
			return;
		}

		internal virtual void SendData(byte[] data, int frameType)
		{
			// Sends the whole array in frames of at most 65536 bytes.
			SendChunked(data, 0, data.Length, frameType, 65536);
		}

		internal void SendRange(byte[] data, int offset, int length, int frameType)
		{
			SendChunked(data, offset, length, frameType, 65536);
		}

		/// <summary>
		/// Returns 0 while disconnected, and also while a timeout is set and no file is being sent.
		/// Otherwise it returns the file progress or the transport total.
		/// </summary>
		public virtual int GetBytesSent()
		{
			lock (syncRoot)
			{
				if (state != 2)
				{
					return 0;
				}
				else
				{
					if (sendingFile)
					{
						return fileBytesSent;
					}
					else
					{
						if (GetTimeoutCount() != 0)
						{
							return 0;
						}
						else
						{
							return transport.GetTotal();
						}
					}
				}
			}
		}

		public virtual bool IsReadyToSend()
		{
			return readyToSend;
		}

		public void SetMaxLineLength(int value)
		{
			lock (syncRoot)
			{
				maxLineLength = value;
				// The same value is also passed to transport.SetBufferSize.
				transport.SetBufferSize(value);
			}
			return;
		}

		public int GetMaxLineLength()
		{
			return maxLineLength;
		}

		/// <summary>
		/// Changing the size immediately re-dispatches the bytes already buffered, unless this is
		/// called from inside DispatchBlocks.
		/// </summary>
		public void SetBlockSize(int value)
		{
			lock (syncRoot)
			{
				blockSize = value;
				if (!dispatchingBlocks)
				{
					// An empty dispatch pushes out any blocks that the new size now completes. A
					// size of 0 flushes everything buffered as one event.
					DispatchBlocks(EmptyBytes.Empty, 0, 0, false);
				}
			}
			return;
		}

		public int GetBlockSize()
		{
			return blockSize;
		}

		public bool GetUseHttpPolicyFile()
		{
			return transport.IsLocked();
		}

		public void SetUseHttpPolicyFile(bool value)
		{
			lock (syncRoot)
			{
				transport.SetReadOnly(value);
			}
			return;
		}

		/// <summary>
		/// These socket setters forward to the transport under syncRoot, and the matching getters
		/// read the transport without locking.
		/// </summary>
		public void SetLinger(bool value)
		{
			lock (syncRoot)
			{
				transport.SetLingerEnabled(value);
			}
			return;
		}

		public bool GetLinger()
		{
			return transport.IsDirty();
		}

		public void SetLingerTime(int value)
		{
			lock (syncRoot)
			{
				transport.SetLingerTime(value);
			}
			return;
		}

		public int GetLingerTime()
		{
			return transport.Flags();
		}

		public void SetOutOfBandInline(bool value)
		{
			lock (syncRoot)
			{
				transport.SetOutOfBandInline(value);
			}
			return;
		}

		public bool GetOutOfBandInline()
		{
			return transport.IsHidden();
		}

		public void SetTcpNoDelay(bool value)
		{
			lock (syncRoot)
			{
				transport.SetDebug(value);
			}
			return;
		}

		public bool GetTcpNoDelay()
		{
			return transport.IsRequired();
		}

		public virtual void SetTcpKeepAlive(bool value)
		{
			lock (syncRoot)
			{
				transport.SetKeepAlive(value);
			}
			return;
		}

		public virtual bool GetTcpKeepAlive()
		{
			return transport.IsTrusted();
		}

		public void SetKeepAliveTime(int value)
		{
			lock (syncRoot)
			{
				transport.SetKeepAliveTime(value);
			}
			return;
		}

		public int GetKeepAliveTime()
		{
			return transport.Size();
		}

		public virtual void SetKeepAliveInterval(int value)
		{
			lock (syncRoot)
			{
				transport.SetKeepAliveInterval(value);
			}
			return;
		}

		public virtual int GetKeepAliveInterval()
		{
			return transport.Timeout();
		}

		public virtual void SetInBufferSize(int value)
		{
			lock (syncRoot)
			{
				transport.SetRecvBufferSizeHint(value);
			}
			return;
		}

		public int GetInBufferSize()
		{
			return transport.RetryCount();
		}

		public virtual void SetOutBufferSize(int value)
		{
			lock (syncRoot)
			{
				transport.SetSendBufferSize(value);
			}
			return;
		}

		public int GetOutBufferSize()
		{
			return transport.MaxRetries();
		}

		internal void SetMaxTransferRate(long value)
		{
			lock (syncRoot)
			{
				transport.SetBandwidthLimit(value);
			}
			return;
		}

		internal long GetMaxTransferRate()
		{
			return transport.Offset();
		}

		/// <summary>
		/// A positive timeout puts the transport into blocking mode, and 0 makes it asynchronous.
		/// </summary>
		public override void SetTimeoutCount(int value)
		{
			base.SetTimeoutCount(value);
			transport.SetBlocking((value > 0));
			return;
		}

		public bool UsesFirewall()
		{
			// The proxy is used only when it is set, has a nonzero type and is enabled.
			// DisconnectInternal disables it for hosts on the exception list.
			return firewall != null && firewall.GetFirewallType() != 0 && firewall.IsEnabled();
		}

		private string BuildUserAgentHeader()
		{
			// GetCustomValue supplies the User-Agent text. An empty or null value leaves the
			// header out.
			string userAgent = firewall.GetCustomValue();
			if (!CodecUtilities.IsNullOrEmpty(userAgent))
			{
				return "User-Agent: " + (userAgent ?? "") + (LineTerminator);
			}
			return "";
		}

		/// <summary>
		/// Plain CONNECT request, with Basic credentials only when an authorization value is set.
		/// Any FirewallData bytes are sent as extra header lines, and the final CRLF ends the
		/// header block.
		/// </summary>
		private void SendTunnelRequest()
		{
			// Example: host h and port 993 give "CONNECT h:993 HTTP/1.0" followed by CRLF.
			string request = "CONNECT " + (remoteHost ?? "") + ":" + ("") + (remotePort) + " HTTP/1.0\r\n";
			string authorization = firewall.GetAuthorization();
			if (authorization.Length > 0)
			{
				// The authorization value is written as given after "Basic ".
				request = request + "Proxy-Authorization: Basic " + (authorization ?? "") + (LineTerminator);
			}
			request += BuildUserAgentHeader();
			OnRequestBytes(CodecUtilities.EncodeUtf8Bytes(request.ToString()));
			if (firewallData.Length != 0)
			{
				OnRequestBytes(firewallData);
			}
			OnRequestBytes(EmptyBytes.CrLf);
			return;
		}

		/// <summary>
		/// The first line received is kept as the status line, without its trailing CR. When the
		/// blank line ends the headers, the proxy's verdict is decided from that line.
		/// </summary>
		private void HandleTunnelResponse(byte[] data, bool endOfLine)
		{
			int length = data.Length;
			if (statusLine == null)
			{
				if (endOfLine)
				{
					responseBuffer.Append(data, 0, data.Length);
					int lineLength = responseBuffer.GetLength();
					// 13 is CR. The slice excludes it, and length is reduced so that the echoed
					// bytes omit it too.
					if (responseBuffer.ByteAt(lineLength - 1) == 13)
					{
						lineLength -= 1;
						length -= 1;
					}
					statusLine = responseBuffer.Slice(0, lineLength);
				}
				else
				{
					responseBuffer.Append(data);
				}
			}
			else
			{
				if (endOfLine)
				{
					// An empty line, or one starting with CR, is the blank line that ends the
					// headers.
					if (data.Length == 0 || data[0] == 13)
					{
						try
						{
							// Index 9 is the first digit of the status code in "HTTP/1.x NNN". 50
							// is '2', which means success. Any other code, and any parse failure
							// such as a short line, becomes a firewall error.
							if (statusLine[9] == 50)
							{
								// Success hands control to OnConnectionEstablished while still
								// inside the response handler.
								OnConnectionEstablished();
							}
							else
							{
								string message = "Firewall error. " + (CodecUtilities.DecodeBytesCharsetChecked(statusLine, httpErrorEncoding) ?? "") + ".";
								throw new MailException(ErrorFirewall, message);
							}
						}
						catch (Exception )
						{
							// This catch also wraps the exception thrown just above, so every
							// failure ends with the same message and code 118.
							string message = "Firewall error. " + (CodecUtilities.DecodeBytesCharsetChecked(statusLine, httpErrorEncoding) ?? "") + ".";
							throw new MailException(ErrorFirewall, message);
						}
					}
				}
			}
			// Echoes what was received, minus a trailing CR on the status line.
			if (length == data.Length)
			{
				OnResponseBytes(data);
			}
			else
			{
				OnResponseBytes(CodecUtilities.SliceBytes(data, 0, length));
			}
			return;
		}

		/// <summary>
		/// Firewall type 4 uses NTLM, and every other type that reaches here (type 5) uses
		/// Negotiate.
		/// </summary>
		private string GetAuthScheme()
		{
			if (firewall.GetFirewallType() != 4)
			{
				return "Negotiate";
			}
			return "NTLM";
		}

		private object GetChannelBindingContext()
		{
			// Channel-binding data comes from the transport's current handler, and there is none
			// without one.
			if (transport.Current() != null)
			{
				return transport.Current().GetOutput();
			}
			return null;
		}

		/// <summary>
		/// The authenticator is created on first use and then reused, so the later steps of a
		/// multi-leg handshake share one context. The challenge comes in as base64 text, and the
		/// token goes out as single-line base64, or "" when there is none.
		/// </summary>
		internal string GetAuthToken(string scheme, string user, string password, string host, string challenge)
		{
			if (authenticator == null)
			{
				// These settings are read once, at creation. Later changes to UseNTLMV2 apply only
				// to a new authenticator.
				authenticator = new NtlmAuthenticator((false), useSystemSspi, extendedProtection);
				authenticator.SetUseNtlmV2(GetUseNtlmV2());
				authenticator.SetChannelBindings(GetServerCertificate());
			}
			try
			{
				// Unlike the settings above, the LM-response flag is applied on every call.
				authenticator.SetSendNtlmResponse(noLmResponse);
				// The challenge text becomes Latin-1 bytes and is base64-decoded. SendNtlmRequest
				// passes an empty challenge for the first leg.
				byte[] challengeBytes = CodecUtilities.DecodeBase64FromBytes(CodecUtilities.EncodeLatin1Bytes(challenge));
				byte[] token = authenticator.GetToken(scheme, user, domain, password, host, challengeBytes, GetChannelBindingContext());
				if (token == null)
				{
					return "";
				}
				else
				{
					// EncodeBase64Wrapped inserts line breaks. Removing LineTerminator gives the
					// single-line form a header needs.
					return CodecUtilities.DecodeLatin1Bytes(CodecUtilities.EncodeBase64Wrapped(token)).Replace(LineTerminator, "");
				}
			}
			catch (Exception error)
			{
				// Any failure becomes a MailException with code 0 and the original message.
				throw new MailException(0, (MailException.GetMessageText(error) ?? ""));
			}
		}

		internal string UnwrapToken(string token, int sequence, bool[] encrypted)
		{
			if (authenticator == null)
			{
				return "";
			}
			try
			{
				byte[] tokenBytes = CodecUtilities.DecodeBase64FromBytes(CodecUtilities.EncodeLatin1Bytes(token));
				byte[] unwrapped = authenticator.UnwrapMessage(tokenBytes, sequence, encrypted);
				return CodecUtilities.DecodeLatin1Bytes(CodecUtilities.EncodeBase64Wrapped(unwrapped));
			}
			catch (Exception error)
			{
				throw new MailException(0, (MailException.GetMessageText(error) ?? ""));
			}
		}

		internal string WrapToken(byte[] data, int sequence, bool encrypt)
		{
			if (authenticator == null)
			{
				return "";
			}
			try
			{
				return CodecUtilities.DecodeLatin1Bytes(CodecUtilities.EncodeBase64Wrapped(authenticator.SealMessage(data, sequence, encrypt))).Replace(LineTerminator, "");
			}
			catch (Exception error)
			{
				throw new MailException(0, (MailException.GetMessageText(error) ?? ""));
			}
		}

		/// <summary>
		/// The reply is a 4-byte header with byte 0 set to 1 and the rest 0, followed by the UTF-8
		/// user name, and it is wrapped with encryption. For the user "bob", that is 7 bytes: 01 00
		/// 00 00 'b' 'o' 'b'.
		/// </summary>
		internal string BuildSecurityLayerResponse(string challenge, string user)
		{
			if (authenticator == null)
			{
				return "";
			}
			bool[] encrypted = new bool[1];
			string unwrapped = UnwrapToken(challenge, 0, encrypted);
			byte[] userBytes = CodecUtilities.EncodeUtf8Bytes(user);
			byte[] response = new byte[4 + userBytes.Length];
			response[0] = 1;
			Support.ArrayUtil.Copy(userBytes, 0, response, 4, userBytes.Length);
			return WrapToken(response, 0, true);
		}

		protected internal virtual void OnRequestBytes(byte[] data)
		{
			// Virtual, so a subclass sees every proxy request before it is written.
			transport.Write(data);
			return;
		}

		/// <summary>
		/// First leg of the NTLM/Negotiate exchange: CONNECT carrying the initial token built from
		/// an empty challenge. Keep-Alive is required because the challenge reply must come back
		/// over the same socket.
		/// </summary>
		private void SendNtlmRequest()
		{
			string token = GetAuthToken(GetAuthScheme(), firewall.GetUser(), firewall.GetPassword(), GetRemoteHost(), "");
			// Logs the authenticator's trace at level 2 right after the first token is built.
			RaiseLog(2, GetNegotiateLog(), "Info");
			string request = "CONNECT " + (remoteHost ?? "") + ":" + ("") + (remotePort) + " HTTP/1.0\r\nProxy-Authorization: " + (GetAuthScheme() ?? "") + " " + (token ?? "") + "\r\nProxy-Connection: Keep-Alive\r\n" + (BuildUserAgentHeader() ?? "") + (LineTerminator);
			OnRequestBytes(CodecUtilities.EncodeUtf8Bytes(request.ToString()));
			if (firewallData.Length != 0)
			{
				OnRequestBytes(firewallData);
			}
			// Step 1: the next line is the proxy's status line.
			firewallStep = 1;
			return;
		}

		private void SendDigestRequest()
		{
			// The first digest request carries no credentials. A 401 or 407 reply supplies the
			// challenge.
			string request = "CONNECT " + (remoteHost ?? "") + ":" + ("") + (remotePort) + " HTTP/1.0\r\nHost: " + (remoteHost ?? "") + ":" + ("") + (remotePort) + "\r\nContent-Length: 0\r\nProxy-Connection: Keep-Alive\r\nPragma: no-cache\r\n" + (BuildUserAgentHeader() ?? "") + (LineTerminator);
			OnRequestBytes(CodecUtilities.EncodeUtf8Bytes(request.ToString()));
			if (firewallData.Length != 0)
			{
				OnRequestBytes(firewallData);
			}
			firewallStep = 1;
			return;
		}

		/// <summary>
		/// Digest proxy steps: 1 reads the status line; 2 reads headers, collecting the challenge
		/// and body framing; 7 reads a chunk size; 3 skips body bytes; 4 sends the authorized
		/// CONNECT; 5 checks the final status. A 2xx at step 1 means no authentication was needed.
		/// </summary>
		private void HandleDigestResponse(byte[] data, bool endOfLine)
		{
			string line;
			int firstSpace;
			int secondSpace;
			string statusCode;
			string statusText;
			int status;
			string headerName;
			string headerValue;
			// Each call appends first, and the step then reads the whole buffered line.
			lineBuffer.Append(data);
			// In line mode, a partial line is kept in lineBuffer until its end arrives.
			if (!endOfLine && transport.IsChecked())
			{
				return;
			}
			switch (firewallStep)
			{
				case 1:
				{
					line = lineBuffer.GetString();
					firstSpace = line.IndexOf(" ", System.StringComparison.Ordinal);
					// Example: for "HTTP/1.0 407 Proxy Authentication Required", the code is "407"
					// and the text is "Proxy Authentication Required".
					secondSpace = line.IndexOf(" ", firstSpace + 1, System.StringComparison.Ordinal);
					statusCode = CodecUtilities.SubstringRange(line, firstSpace + 1, secondSpace);
					statusText = CodecUtilities.SubstringFrom(line, secondSpace + 1);
					status = int.Parse(statusCode.Trim());
					// 401 or 407 continues to the headers, any other 2xx skips authentication, and
					// anything else disconnects with error 118.
					if (status == 401 || status == 407)
					{
					}
					else
					{
						if (statusCode[0] != '2')
						{
							DisconnectInternal((false), false);
							OnStatus(ErrorFirewall, line);
							string message = "Firewall error while attempting digest authentication. Expected 401 or 407 but got: " + (status) + " " + (statusText);
							throw new MailException(ErrorFirewall, message);
						}
					}
					// The status line is consumed before the step changes.
					lineBuffer.Clear();
					if (statusCode[0] == '2')
					{
						firewallStep = 6;
						transport.SetWriteBlocked(savedLineMode);
						transport.SetDelimiter(savedDelimiter);
						OnConnectionEstablished();
					}
					else
					{
						firewallStep = 2;
					}
				}
				break;
				case 2:
				{
					line = lineBuffer.GetString();
					// The blank line ends the headers. A chunked body first needs a size line, and
					// otherwise the body is read as raw bytes up to Content-Length.
					if (line.Length == 0)
					{
						if (chunked)
						{
							firewallStep = 7;
							break;
						}
						else
						{
							firewallStep = 3;
							transport.SetWriteBlocked(false);
							transport.SetDelimiter(EmptyBytes.Empty);
						}
					}
					headerName = HeaderParser.GetNameFromLine(line);
					headerValue = HeaderParser.GetValueFromLine(line);
					if (CodecUtilities.EqualsIgnoreCase(headerName, "Content-Length"))
					{
						// A Content-Length header clears chunked and Transfer-Encoding sets it, so
						// whichever framing header comes last wins.
						contentLength = int.Parse(headerValue.Trim());
						contentRead = 0;
						chunked = false;
					}
					else
					{
						if (CodecUtilities.EqualsIgnoreCase(headerName, "Proxy-Authenticate"))
						{
							// Only a challenge starting with "digest", in any case, is parsed.
							// Challenges for other schemes are skipped.
							if (!headerValue.ToLower(System.Globalization.CultureInfo.InvariantCulture).Trim().StartsWith(("digest"), System.StringComparison.Ordinal))
							{
							}
							else
							{
								digestClient.ParseChallenge(headerValue);
							}
						}
						else
						{
							if (CodecUtilities.EqualsIgnoreCase(headerName, "Transfer-Encoding") && headerValue.Length > 0 && CodecUtilities.EqualsIgnoreCase(headerValue, "Chunked"))
							{
								chunked = true;
							}
						}
					}
				}
				break;
				case 7:
				{
					try
					{
						// Chunk sizes are hexadecimal, so "1A" means 26 bytes. A size of 0 ends
						// the body and moves straight to sending the authorized request.
						contentLength = int.Parse(lineBuffer.GetString().Trim(), System.Globalization.NumberStyles.HexNumber);
						contentRead = 0;
						if (contentLength == 0)
						{
							transport.SetWriteBlocked((false));
							transport.SetDelimiter(EmptyBytes.Empty);
							firewallStep = 4;
						}
						else
						{
							firewallStep = 3;
						}
					}
					catch (Exception error)
					{
						throw new MailException(ErrorFirewall, "Failed to parse trunked length: " + (MailException.GetMessageText(error) ?? ""));
					}
				}
				break;
				case 3:
				{
					// For chunked bodies, 2 is added for the CRLF that follows each chunk's data.
					contentRead += data.Length;
					// A plain body waits until contentRead reaches contentLength, then goes
					// straight to case 4 and sends the authorized request.
					if (!chunked && contentRead < contentLength)
					{
					}
					else
					{
						if (chunked)
						{
							if (contentRead < contentLength)
							{
								contentRead += 2;
							}
							else
							{
								firewallStep = 7;
							}
						}
						else
						{
							firewallStep = 4;
							goto case 4;
						}
					}
				}
				break;
				case 4:
				{
					// The stored challenge and the proxy credentials produce the authorization
					// value.
					digestClient.SetCredentials(firewall.GetUser(), firewall.GetPassword());
					digestClient.SetRequest("CONNECT", firewall.GetCustomHeader(), EmptyBytes.Empty);
					string authorization = digestClient.BuildAuthorizationHeader();
					// The second CONNECT carries Proxy-Authorization with the digest value, and
					// its headers end with a blank line.
					string request = "CONNECT " + (GetRemoteHost() ?? "") + ":" + (GetRemotePort()) + " HTTP/1.0\r\nContent-Length: 0\r\nProxy-Connection: Keep-Alive\r\nPragma: no-cache\r\nProxy-Authorization: " + (authorization ?? "") + (LineTerminator) + (BuildUserAgentHeader() ?? "") + (LineTerminator);
					OnRequestBytes(CodecUtilities.EncodeUtf8Bytes(request));
					// Step 5 checks the status line of the proxy's answer.
					firewallStep = 5;
				}
				break;
				case 5:
				{
					line = lineBuffer.GetString();
					firstSpace = line.IndexOf(" ", System.StringComparison.Ordinal);
					secondSpace = line.IndexOf(" ", firstSpace + 1, System.StringComparison.Ordinal);
					statusCode = CodecUtilities.SubstringRange(line, firstSpace + 1, secondSpace);
					statusText = CodecUtilities.SubstringFrom(line, secondSpace + 1);
					if (statusCode[0] != '2')
					{
						DisconnectInternal((false), false);
						OnStatus(ErrorFirewall, responseBuffer.GetString());
						string message = "Firewall error after digest authentication. Expected a status code beginning with 2 but got: " + (statusCode ?? "") + " " + (statusText);
						throw new MailException(ErrorFirewall, message);
					}
					lineBuffer.Clear();
					firewallStep = 6;
					// The caller's line mode and delimiter come back before
					// OnConnectionEstablished, so data after the tunnel uses the caller's framing.
					transport.SetWriteBlocked(savedLineMode);
					transport.SetDelimiter(savedDelimiter);
					OnConnectionEstablished();
				}
				break;
			}
			lineBuffer.Clear();
			return;
		}

		/// <summary>
		/// NTLM/Negotiate proxy steps: 1 reads the status line; 2 reads headers and collects the
		/// challenge; 6 reads a chunk size; 3 drains the body and sends the next token; 4 checks
		/// the final status; 5 skips the remaining headers until the blank line, then finishes.
		/// </summary>
		private void HandleNtlmResponse(byte[] data, bool endOfLine)
		{
			lineBuffer.Append(data);
			if (!endOfLine && transport.IsChecked())
			{
				return;
			}
			string line;
			int firstSpace;
			int secondSpace;
			string statusCode;
			string statusText;
			int status;
			switch (firewallStep)
			{
				case 1:
				{
					line = lineBuffer.GetString();
					firstSpace = line.IndexOf(" ", System.StringComparison.Ordinal);
					secondSpace = line.IndexOf(" ", firstSpace + 1, System.StringComparison.Ordinal);
					statusCode = CodecUtilities.SubstringRange(line, firstSpace + 1, secondSpace);
					statusText = CodecUtilities.SubstringFrom(line, secondSpace + 1);
					status = int.Parse(statusCode.Trim());
					if (status == 401 || status == 407)
					{
					}
					else
					{
						if (statusCode[0] != '2')
						{
							DisconnectInternal((false), false);
							OnStatus(ErrorFirewall, line);
							string message = "Firewall error while attempting NTLM authentication. Expected 401 or 407 but got: " + (status) + " " + (statusText);
							throw new MailException(ErrorFirewall, message);
						}
					}
					lineBuffer.Clear();
					// An immediate 2xx means no authentication was needed, and step 5 skips the
					// rest of the headers.
					firewallStep = ((statusCode[0] == '2') ? (5) : (2));
				}
				break;
				case 2:
				{
					line = lineBuffer.GetString();
					string headerName = HeaderParser.GetNameFromLine(line);
					string headerValue = HeaderParser.GetValueFromLine(line);
					if (CodecUtilities.EqualsIgnoreCase(headerName, "Content-Length"))
					{
						contentLength = int.Parse(headerValue.Trim());
						contentRead = 0;
					}
					else
					{
						if (CodecUtilities.EqualsIgnoreCase(headerName, "Proxy-Authenticate"))
						{
							string scheme = GetAuthScheme();
							// Only the part after "<scheme> " is kept. "NTLM TlRMTVNT..." yields
							// the base64 challenge.
							if (headerValue.Length > scheme.Length + 1)
							{
								responseBuffer.AppendText(CodecUtilities.SubstringFrom(headerValue, scheme.Length + 1));
							}
						}
						else
						{
							if (CodecUtilities.EqualsIgnoreCase(headerName, "Transfer-Encoding") && headerValue.Length > 0 && CodecUtilities.EqualsIgnoreCase(headerValue, "Chunked"))
							{
								chunked = true;
							}
						}
					}
					// An empty line with endOfLine set is the blank line that ends the headers.
					if (endOfLine && data.Length == 0)
					{
						// In step 3 the delimiter and line mode are switched off, so body bytes
						// arrive as they come.
						firewallStep = (chunked) ? (6) : (3);
						if (firewallStep == 3)
						{
							transport.SetDelimiter(EmptyBytes.Empty);
							transport.SetWriteBlocked((false));
						}
					}
					lineBuffer.Clear();
					// With no body to drain, control falls through to case 3 at once, so the token
					// is sent without waiting for more data.
					if (firewallStep != 3 || contentLength != 0)
					{
						return;
					}
				}
				goto case 3;
				case 3:
				{
					// Body bytes are counted but not kept.
					contentRead += lineBuffer.GetLength();
					lineBuffer.Clear();
					if (contentRead < contentLength)
					{
						return;
					}
					// Back in CRLF line mode for the status line of the next response.
					transport.SetDelimiter(EmptyBytes.CrLf);
					transport.SetWriteBlocked((true));
					// Chunked bodies go back to step 6 for the next size line until a chunk of
					// size 0 ends the body.
					if (chunked && contentLength > 0)
					{
						firewallStep = 6;
						return;
					}
					// The challenge collected in responseBuffer during step 2 is the input for the
					// second token.
					string token = GetAuthToken(GetAuthScheme(), firewall.GetUser(), firewall.GetPassword(), GetRemoteHost(), responseBuffer.GetString());
					string request = "CONNECT " + (GetRemoteHost() ?? "") + ":" + (GetRemotePort()) + " HTTP/1.0\r\nProxy-Authorization: " + (GetAuthScheme() ?? "") + " " + (token ?? "") + "\r\nProxy-Connection: Keep-Alive\r\n" + (BuildUserAgentHeader() ?? "") + (LineTerminator);
					OnRequestBytes(CodecUtilities.EncodeUtf8Bytes(request));
					// The framing values are reset, so the final response is read from a clean
					// start.
					chunked = false;
					contentLength = 0;
					contentRead = 0;
					firewallStep = 4;
				}
				break;
				case 6:
				{
					// An empty line between chunks leaves the step at 6.
					if (lineBuffer.GetLength() > 0)
					{
						contentLength = int.Parse(lineBuffer.GetString().Trim(), System.Globalization.NumberStyles.HexNumber);
						contentRead = 0;
						firewallStep = 3;
						transport.SetDelimiter(EmptyBytes.Empty);
						transport.SetWriteBlocked((false));
					}
					lineBuffer.Clear();
				}
				break;
				case 4:
				{
					line = lineBuffer.GetString();
					firstSpace = line.IndexOf(" ", System.StringComparison.Ordinal);
					secondSpace = line.IndexOf(" ", firstSpace + 1, System.StringComparison.Ordinal);
					statusCode = CodecUtilities.SubstringRange(line, firstSpace + 1, secondSpace);
					statusText = CodecUtilities.SubstringFrom(line, secondSpace + 1);
					if (statusCode[0] != '2')
					{
						DisconnectInternal((false), false);
						OnStatus(ErrorFirewall, responseBuffer.GetString());
						string message = "Firewall error after NTLM authentication. Expected a status code beginning with 2 but got: " + (statusCode ?? "") + " " + (statusText);
						throw new MailException(ErrorFirewall, message);
					}
					lineBuffer.Clear();
					// Step 5 discards the remaining headers of the successful response.
					firewallStep = 5;
				}
				break;
				case 5:
				{
					lineBuffer.Clear();
					if (endOfLine && data.Length == 0)
					{
						// Same restore as in the digest handler, done before
						// OnConnectionEstablished.
						transport.SetWriteBlocked(savedLineMode);
						transport.SetDelimiter(savedDelimiter);
						OnConnectionEstablished();
					}
				}
				break;
			}
			return;
		}

		/// <summary>
		/// SOCKS4 CONNECT: version 4, command 1, port in network byte order, the 4-byte IPv4
		/// address, the user id, and a terminating 0. For port 8080, bytes 2 and 3 are 0x1F and
		/// 0x90. A host name is resolved first, because SOCKS4 carries only IPv4 addresses.
		/// </summary>
		private void SendSocks4Request()
		{
			// BuildSocksAddress returns type 1 only for a dotted numeric address. Anything else
			// has to be resolved first.
			byte[] address = BuildSocksAddress(remoteHost);
			if (address[0] != 1)
			{
				try
				{
					// remoteHost is replaced by the resolved text, so GetRemoteHost reports the
					// address afterwards.
					remoteHost = SystemUtil.PassThroughName(remoteHost, GetUseIPv6());
					address = BuildSocksAddress(remoteHost);
				}
				catch (Exception )
				{
					throw new MailException(ErrorFirewall, "Firewall error. Only resolved ip addresses are accepted.");
				}
			}
			byte[] user = CodecUtilities.EncodeUtf8Bytes(firewall.GetUser());
			// 9 is version, command, two port bytes, four address bytes and the closing 0.
			byte[] packet = new byte[9 + user.Length];
			packet[0] = 4;
			packet[1] = 1;
			packet[2] = (byte) (remotePort >> 8);
			packet[3] = (byte) (remotePort & 255);
			// Skips the type byte at index 0 of the address.
			Support.ArrayUtil.Copy(address, 1, packet, 4, 4);
			Support.ArrayUtil.Copy(user, 0, packet, 8, user.Length);
			packet[packet.Length - 1] = 0;
			OnRequestBytes(packet);
			return;
		}

		/// <summary>
		/// The reply is 8 bytes, and byte 1 holds the status. 90 means granted.
		/// </summary>
		private void HandleSocks4Response(byte[] data, bool endOfLine)
		{
			if (data[1] == Socks4Granted)
			{
				OnConnectionEstablished();
			}
			else
			{
				string reason;
				try
				{
					// Example: code 92 gives "92: Request rejected because SOCKS server cannot
					// connect to identd on the client."
					reason = ("") + (data[1]) + (": ") + (Socks4ErrorMessages[data[1] - Socks4Granted]);
				}
				catch (Exception )
				{
					// A code below 90 or above 93 indexes outside the table, and the reason
					// becomes "<not known>".
					reason = ("") + (data[1]) + (": ") + ("<not known>");
				}
				string message = "Firewall error. " + (reason ?? "") + ".";
				throw new MailException(ErrorFirewall, message);
			}
			return;
		}

		private void SendSocks4ARequest()
		{
			byte[] user = CodecUtilities.EncodeUtf8Bytes(firewall.GetUser());
			byte[] host = CodecUtilities.EncodeUtf8Bytes(remoteHost);
			int hostLength = host.Length;
			byte[] packet = new byte[8 + user.Length + 1 + hostLength + 1];
			packet[0] = 4;
			packet[1] = 1;
			packet[2] = (byte) (remotePort >> 8);
			packet[3] = (byte) (remotePort & 255);
			packet[4] = packet[5] = packet[6] = 0;
			packet[7] = 1;
			Support.ArrayUtil.Copy(user, 0, packet, 8, user.Length);
			packet[8 + user.Length] = 0;
			Support.ArrayUtil.Copy(host, 0, packet, 9 + user.Length, hostLength);
			packet[packet.Length - 1] = 0;
			OnRequestBytes(packet);
			return;
		}

		/// <summary>
		/// Offers two methods: 0 (no authentication) and 2 (user name and password).
		/// </summary>
		private void SendSocks5Greeting()
		{
			byte[] greeting = new byte[4];
			greeting[0] = 5;
			// Byte 1 is the number of methods that follow.
			greeting[1] = 2;
			greeting[2] = 0;
			greeting[3] = 2;
			OnRequestBytes(greeting);
			return;
		}

		/// <summary>
		/// User name and password sub-negotiation, version 1. Each length takes one byte, so values
		/// longer than 255 bytes do not fit the format.
		/// </summary>
		private void SendSocks5Credentials()
		{
			byte[] user = CodecUtilities.EncodeUtf8Bytes(firewall.GetUser());
			byte[] password = CodecUtilities.EncodeUtf8Bytes(firewall.GetPassword());
			byte[] packet = new byte[3 + user.Length + password.Length];
			packet[0] = 1;
			// Example: user "u" with password "pw" gives 01 01 'u' 02 'p' 'w'.
			packet[1] = (byte) user.Length;
			Support.ArrayUtil.Copy(user, 0, packet, 2, user.Length);
			packet[2 + user.Length] = (byte) password.Length;
			Support.ArrayUtil.Copy(password, 0, packet, 3 + user.Length, password.Length);
			OnRequestBytes(packet);
			return;
		}

		private byte[] BuildSocksAddress(string host)
		{
			// Four numeric parts a.b.c.d give 01 a b c d. Anything else becomes the domain form
			// 03, then the length, then the name.
			Support.StringTokenizer tokenizer = new Support.StringTokenizer(host, ("."));
			byte[] address = new byte[5];
			address[0] = 1;
			int index = 1;
			while (tokenizer.HasMoreTokens())
			{
				try
				{
					// A fifth part, or a part that is not a number, marks the host as a name by
					// setting index 6.
					if (index > 4)
					{
						index = 6;
						break;
					}
					address[index++] = (byte) int.Parse(tokenizer.NextToken().Trim());
				}
				catch (System.FormatException )
				{
					index = 6;
				}
			}
			// index 1 means no parts, as for the empty host BIND uses, which yields 03 00.
			if (index == 1 || index == 6)
			{
				byte hostLength = (byte) host.Length;
				address = new byte[hostLength + 2];
				address[0] = 3;
				address[1] = hostLength;
				Support.ArrayUtil.Copy(CodecUtilities.EncodeUtf8Bytes(host), 0, address, 2, hostLength);
			}
			return address;
		}

		/// <summary>
		/// A reply header is 5 bytes. In listener mode, the endpoints are cleared so that they can
		/// receive the addresses the proxy reports for the BIND.
		/// </summary>
		private void SendSocks5Command()
		{
			boundAddress = null;
			// The first 5 reply bytes are enough to read the status, the address type and the
			// first address byte.
			transport.SetBufferSize(5);
			if (firewallListener)
			{
				localHost = "";
				localPort = 0;
				remoteHost = "";
				remotePort = 0;
				SendSocks5Bind();
			}
			else
			{
				SendSocks5Connect();
			}
			return;
		}

		private void SendSocks5Connect()
		{
			// Packet: version 5, command 1 (CONNECT), reserved 0, the BuildSocksAddress bytes,
			// then the port in big-endian order.
			byte[] address = BuildSocksAddress(remoteHost);
			int length = address.Length;
			byte[] packet = new byte[length + 5];
			packet[0] = 5;
			packet[1] = 1;
			packet[2] = 0;
			Support.ArrayUtil.Copy(address, 0, packet, 3, length);
			packet[3 + length] = (byte) (remotePort >> 8);
			packet[4 + length] = (byte) (remotePort & 255);
			OnRequestBytes(packet);
			return;
		}

		/// <summary>
		/// BIND request (command 2) with an empty domain address and port 0.
		/// </summary>
		private void SendSocks5Bind()
		{
			byte[] address = BuildSocksAddress("");
			int length = address.Length;
			byte[] packet = new byte[length + 5];
			packet[0] = 5;
			packet[1] = 2;
			packet[2] = packet[3 + length] = 0;
			Support.ArrayUtil.Copy(address, 0, packet, 3, length);
			packet[4 + length] = 0;
			OnRequestBytes(packet);
			return;
		}

		/// <summary>
		/// The first 5 reply bytes have been read. Here it is decided how many remain: the rest of
		/// the address plus 2 port bytes. IPv4 leaves 3+2=5, a domain of length n leaves n+2, and
		/// IPv6 leaves 15+2=17.
		/// </summary>
		private void PrepareSocks5Address(byte addressType, byte firstByte)
		{
			int remaining;
			string prefix;
			if (addressType == 1)
			{
				// IPv4: the first address byte came in the 5-byte header, so 3 address bytes and 2
				// port bytes remain.
				prefix = ("") + ((firstByte & 255)) + (".");
				remaining = 5;
			}
			else
			{
				if (addressType == 3)
				{
					prefix = "";
					// Domain form: firstByte is the name length. Example: a 9-byte name leaves 11
					// bytes.
					remaining = (byte) (firstByte + 2);
				}
				else
				{
					if (addressType == 4)
					{
						prefix = CodecUtilities.FormatHexByte(firstByte) + ":";
						remaining = 17;
					}
					else
					{
						// Any other address type fails with error 118.
						string message = "Firewall error. " + (CodecUtilities.ToHexStringSpaced(statusLine) ?? "") + ".";
						throw new MailException(ErrorFirewall, message);
					}
				}
			}
			// Only a BIND keeps the prefix. For CONNECT, boundAddress stays null and
			// HandleSocks5Address skips parsing.
			if (firewallListener)
			{
				boundAddress = prefix;
			}
			firewallStep = 4;
			// The transport now delivers exactly the remaining bytes to step 4.
			transport.SetBufferSize(remaining);
			return;
		}

		/// <summary>
		/// Outside listener mode, the address bytes are not used. A BIND gets two replies: the
		/// first fills the local endpoint and waits again at step 3, and the second gives the peer
		/// and completes the connection.
		/// </summary>
		private void HandleSocks5Address(byte[] data)
		{
			if (boundAddress == null)
			{
				OnConnectionEstablished();
				return;
			}
			int port;
			try
			{
				int offset;
				// IPv4: the prefix already holds the first byte, so three more bytes finish the
				// address and the port starts at offset 3.
				if (boundAddress.EndsWith(".", System.StringComparison.Ordinal))
				{
					offset = 3;
					boundAddress = boundAddress + (data[0] & 255) + "." + (data[1] & 255) + "." + (data[2] & 255);
				}
				else
				{
					// Domain: everything except the last two bytes is the name.
					if (boundAddress.Length == 0)
					{
						offset = data.Length - 2;
						boundAddress = CodecUtilities.DecodeLatin1Range(data, 0, offset);
					}
					else
					{
						// IPv6: 15 more bytes are appended in hex, separated by ':', which leaves
						// offset 15 for the port.
						offset = 0;
						for (; offset < 15; offset++)
						{
							boundAddress += CodecUtilities.FormatHexByte(data[offset]);
							if (offset < 14)
							{
								boundAddress += ":";
							}
						}
					}
				}
				// The port is the 2 big-endian bytes after the address. Bytes 0x1F and 0x90 give
				// 8080.
				port = (data[offset] & 255) << 8 | (data[offset + 1] & 255);
			}
			catch (Exception )
			{
				string message = "Firewall error. " + (CodecUtilities.ToHexStringSpaced(statusLine) ?? "") + ".";
				throw new MailException(ErrorFirewall, message);
			}
			// SendSocks5Command cleared localHost, so an empty value marks the first BIND reply.
			if (localHost.Length == 0)
			{
				localHost = boundAddress;
				localPort = port;
				// Back to step 3 for the second BIND reply, which names the peer.
				firewallStep = 3;
			}
			else
			{
				remoteHost = boundAddress;
				remotePort = port;
				OnConnectionEstablished();
			}
			boundAddress = null;
			return;
		}

		private void HandleSocks5Response(byte[] data, bool endOfLine)
		{
			switch (firewallStep)
			{
				case 1:
				{
					// Byte 1 holds the method the proxy chose: 2 needs credentials, 0 needs none,
					// and 255 rejects both offers.
					if (data[1] == 2)
					{
						firewallStep = 2;
						SendSocks5Credentials();
					}
					else
					{
						if (data[1] == 0)
						{
							firewallStep = 3;
							SendSocks5Command();
						}
						else
						{
							if (data[1] == 255)
							{
								firewallStep = 0;
								string message = "Firewall error. Authentication method not accepted by server.";
								throw new MailException(ErrorFirewall, message);
							}
							else
							{
								string message = "Firewall error. Authentication method not accepted by server.";
								throw new MailException(ErrorFirewall, message);
							}
						}
					}
				}
				break;
				case 2:
				{
					// Byte 1 of the sub-negotiation reply is 0 when the credentials are accepted.
					if (data[1] == 0)
					{
						firewallStep = 3;
						SendSocks5Command();
					}
					else
					{
						string message = "Firewall error. User " + (firewall.GetUser() ?? "") + " not accepted.";
						throw new MailException(ErrorFirewall, message);
					}
				}
				break;
				case 3:
				{
					// Byte 1 is the reply code, byte 3 the address type, and byte 4 the first
					// address byte.
					if (data[1] == 0)
					{
						PrepareSocks5Address(data[3], data[4]);
					}
					else
					{
						string reason;
						try
						{
							// Example: code 5 gives "5: Connection refused."
							reason = ("") + (data[1]) + (": ") + (Socks5ErrorMessages[(int) (data[1])]);
						}
						catch (Exception )
						{
							// Codes above 8 fall outside the table and are reported as
							// "Unassigned".
							reason = ("") + (data[1]) + (": ") + ("Unassigned");
						}
						string message = "Firewall error." + (reason ?? "") + ".";
						throw new MailException(ErrorFirewall, message);
					}
				}
				break;
				case 4:
				{
					HandleSocks5Address(data);
				}
				break;
			}
			return;
		}

		/// <summary>
		/// Reapplies the user's line settings, which proxy negotiation overwrites with its own
		/// framing.
		/// </summary>
		private void RestoreLineSettings()
		{
			// The order is delimiter, then length, then line mode, all from the caller's stored
			// values.
			transport.SetDelimiter(customData);
			transport.SetBufferSize(maxLineLength);
			transport.SetWriteBlocked((singleLineMode));
			return;
		}

		protected internal virtual void MarkWaiting(object value)
		{
			return;
		}

		/// <summary>
		/// Called when the socket connect finishes. With an error it reports the failure. Otherwise
		/// it either completes directly or saves the line settings and starts the proxy handshake
		/// with the framing that proxy type needs.
		/// </summary>
		internal void HandleSocketClose(MailException error)
		{
			if (error != null)
			{
				LogStatus("Remote host disconnected.", error);
				SetLastError((MailException) (error));
				NotifyConnectResult(error);
				return;
			}
			UpdateIntervalStart();
			StartRecording();
			try
			{
				if (firewall == null || firewall.GetFirewallType() == 0 || !firewall.IsEnabled())
				{
					OnConnectionEstablished();
				}
				else
				{
					// The transport framing is saved before the handshake replaces it.
					savedLineMode = transport.IsChecked();
					savedDelimiter = transport.Buffer();
					// Line mode starts off. The HTTP-based types switch it back on below.
					transport.SetWriteBlocked((false));
					switch (firewall.GetFirewallType())
					{
						case 1:
						{
							// The tunnel reads LF-terminated lines, and HandleTunnelResponse
							// strips the CR.
							transport.SetDelimiter(EmptyBytes.LineFeed);
							responseBuffer.Clear();
							statusLine = null;
							SendTunnelRequest();
						}
						break;
						case 8:
						{
							// Digest and NTLM read the proxy answer as lines and switch to raw
							// mode for bodies.
							transport.SetWriteBlocked((true));
							responseBuffer.Clear();
							statusLine = null;
							digestClient.Initialize();
							SendDigestRequest();
						}
						break;
						case 4:
						case 5:
						{
							transport.SetWriteBlocked((true));
							responseBuffer.Clear();
							statusLine = null;
							SendNtlmRequest();
						}
						break;
						case 2:
						{
							transport.SetDelimiter(EmptyBytes.Empty);
							// A SOCKS4 reply is exactly 8 bytes, so a fixed-size read is used
							// instead of a delimiter.
							transport.SetBufferSize(8);
							SendSocks4Request();
						}
						break;
						case 10:
						{
							transport.SetDelimiter(EmptyBytes.Empty);
							transport.SetBufferSize(8);
							SendSocks4ARequest();
						}
						break;
						case 3:
						{
							// Step 1 expects the method-selection reply.
							firewallStep = 1;
							transport.SetDelimiter(EmptyBytes.Empty);
							// The SOCKS5 method reply is 2 bytes.
							transport.SetBufferSize(2);
							SendSocks5Greeting();
						}
						break;
					}
				}
			}
			catch (MailException failure)
			{
				// The failure becomes lastError, which makes ProcessIncomingData drop later input.
				// Only a blocking connect resets state here, which ends DisconnectInternal's wait
				// loop.
				SetLastError((MailException) (failure));
				if (waitMode == 1)
				{
					state = 0;
				}
				try
				{
					// Close errors are ignored so that the first failure stays recorded.
					transport.Negotiate(false, false);
				}
				catch (MailException )
				{
				}
			}
			return;
		}

		/// <summary>
		/// While connected, data feeds a pending ReadLine if there is one, otherwise the send
		/// stream, and then the DataIn or block dispatch. Before connecting, it is routed to the
		/// proxy handler. Once an error is recorded, all further input is dropped.
		/// </summary>
		internal void ProcessIncomingData(byte[] data, bool endOfLine)
		{
			if (lastError != null)
			{
				return;
			}
			if (state == 2)
			{
				// receivedData is null only while ReadCore is waiting.
				if (receivedData == null)
				{
					// With reduceMemoryAllocation, the buffer can be larger than its payload, and
					// payloadLength gives the valid count.
					lineBuffer.Append(data, 0, ((reduceMemoryAllocation) ? (payloadLength) : (data.Length)));
					// Example: with readLimit 10, deliveries of 6 and then 5 bytes complete the
					// read after the second, with all 11 bytes.
					if (endOfLine || (readLimit > 0 && lineBuffer.GetLength() >= readLimit))
					{
						if (readCharset == null)
						{
							receivedData = lineBuffer.ToText();
						}
						else
						{
							receivedData = CodecUtilities.DecodeBytesCharsetChecked(lineBuffer.ToArray(), readCharset);
						}
						lineBuffer.Clear();
						// Reading stops after each completed read until the next ReadCore.
						SetAutoRead(false);
					}
				}
				else
				{
					try
					{
						if (outputStream != null)
						{
							outputStream.Write(data, 0, ((reduceMemoryAllocation) ? (payloadLength) : (data.Length)));
						}
					}
					catch (Exception error)
					{
						// A failed write to the send stream is recorded with SetLastError instead
						// of being thrown.
						SetLastError(error);
					}
				}
				// This dispatch happens in both branches above, so DataIn or block delivery also
				// sees data that fed a read or the send stream.
				if (blockSize > 0)
				{
					DispatchBlocks(data, 0, ((reduceMemoryAllocation) ? (payloadLength) : (data.Length)), endOfLine);
				}
				else
				{
					RaiseDataIn(data, endOfLine);
				}
			}
			else
			{
				try
				{
					if (firewall == null || firewall.GetFirewallType() == FirewallNone || !firewall.IsEnabled())
					{
						// With no proxy, data that arrives before the state reaches connected is
						// held back. The loop waits in 100 ms slices until the connection
						// completes, then processes the data. It gives up if the transport changes
						// payload or a disconnect starts.
						object payload = transport.Payload();
						while (payload == transport.Payload() && state != 3)
						{
							SystemUtil.WaitWithTimeout(syncRoot, ErrorRemotePortLocked);
							if (state == 2)
							{
								ProcessIncomingData(data, endOfLine);
								break;
							}
						}
					}
					else
					{
						if (firewall.GetFirewallType() != TunnelFirewallType)
						{
							OnResponseBytes(data);
						}
						switch (firewall.GetFirewallType())
						{
							case 1:
							{
								HandleTunnelResponse(data, endOfLine);
							}
							break;
							case 8:
							{
								HandleDigestResponse(data, endOfLine);
							}
							break;
							case 4:
							case 5:
							{
								HandleNtlmResponse(data, endOfLine);
							}
							break;
							case 2:
							case 10:
							{
								HandleSocks4Response(data, endOfLine);
							}
							break;
							case 3:
							{
								HandleSocks5Response(data, endOfLine);
							}
							break;
						}
					}
				}
				catch (MailException error)
				{
					SetLastError((MailException) (error));
					// As in HandleSocketClose, only a blocking connect resets state here, and
					// close errors are ignored.
					if (waitMode == 1)
					{
						state = 0;
					}
					try
					{
						transport.Negotiate(false, false);
					}
					catch (MailException )
					{
					}
				}
			}
			return;
		}

		protected internal virtual void OnResponseBytes(byte[] data)
		{
			return;
		}

		internal void HandleConnectFailure(MailException error)
		{
			// A null error keeps any error recorded earlier.
			if (error != null)
			{
				SetLastError((MailException) (error));
			}
			StopRecording();
			sslState = 0;
			// A failure while connecting reports a failed Connected event, after the connection
			// opened it reports Disconnected, and an idle control raises neither.
			if (state == 1)
			{
				NotifyConnectResult((lastError == null) ? (new MailException(ErrorConnectionClosed, "Could not establish connection.")) : (lastError));
			}
			else
			{
				if (state != 0)
				{
					NotifyDisconnect(lastError);
				}
			}
			if (firewall != null)
			{
				firewall.SetConnected((false));
			}
			return;
		}

		internal void HandleError(MailException error)
		{
			if (state == 2)
			{
				RaiseError(error);
			}
			return;
		}

		/// <summary>
		/// In implicit TLS mode, the control is ready only after the handshake completes, not at
		/// TCP connect.
		/// </summary>
		internal void CheckReadyToSend()
		{
			bool ready = (state == 2);
			if (sslMode == 1)
			{
				ready = (sslState == 3);
			}
			if (ready)
			{
				SignalReadyToSend();
			}
			return;
		}

		internal void ClearReadyToSend()
		{
			readyToSend = false;
			return;
		}

		/// <summary>
		/// Configures a new TLS handler and attaches it to the transport. With a timeout in
		/// seconds, it waits until the handshake completes or the state changes, against a deadline
		/// of timeout*1000 ms, so 20 gives 20000 ms. A timeout of 0 returns at once and leaves
		/// completion to the events.
		/// </summary>
		private bool NegotiateSsl(int timeout)
		{
			lock (syncRoot)
			{
				bool internalProvider = IsInternalProvider();
				try
				{
					negotiating = true;
					IStreamHandler handler = null;
					// A new TlsConnection is built for every negotiation and receives the
					// control's current TLS settings.
					handler = new TlsConnection(sslClientMode, (GetBufferSize()));
					((TlsConnection)(object)handler).SetAllowLegacyCiphers(allowPlatformAes);
					((TlsConnection)(object)handler).SetHashSigAlgs(tls12SignatureAlgorithms);
					((TlsConnection)(object)handler).SetNamedGroups(tls12SupportedGroups);
					((TlsConnection)(object)handler).SetSigAlgsTls13(tls13SignatureAlgorithms);
					((TlsConnection)(object)handler).SetKeyGroupsTls13(tls13SupportedGroups);
					((TlsConnection)(object)handler).SetDefaultKeyGroups(tls13KeyShareGroups);
					((TlsConnection)(object)handler).SetAlpnList(alpnExtension);
					((TlsConnection)(object)handler).SetExtraExtensions(sslExtensions);
					((TlsConnection)(object)handler).SetAllowWeakCiphers(allowWeakDhKeys);
					((TlsConnection)(object)handler).SetBufferSize(keyLength);
					((TlsConnection)(object)handler).SetExpectedCertName(caCertFilePaths);
					((TlsConnection)(object)handler).SetLogEnabled(logSslPackets);
					((TlsConnection)(object)handler).SetCertChainName(caCerts);
					((TlsConnection)(object)handler).SetCheckCrl(checkCrl);
					((TlsConnection)(object)handler).SetUser(sslServerCaCerts);
					// Only a CachedCertificate can be passed on as a resumable session, so any
					// other object is dropped.
					if (sessionTag != null && !(sessionTag is CachedCertificate))
					{
						sessionTag = null;
					}
					FireSSLStatus("Using internal security API.");
					// An invalid cipher name throws before the handler is attached, so no
					// handshake starts.
					ValidateCipherSuites(internalProvider, sslCipherSuites);
					handler.SetContext(this);
					handler.SetSession(localCertificate);
					handler.SetSecure((IsEnabled()));
					handler.SetState((sessionTag));
					handler.SetErrorSink((certificateCache));
					handler.SetPort(sslEnabledProtocols);
					// SetPath receives the remote host in client mode and the local host in server
					// mode.
					handler.SetPath((sslClientMode) ? (GetRemoteHost()) : (GetLocalHost()));
					handler.SetKeepAlive((reuseSslSession));
					handler.SetReuse((internalProvider) ? (includeCertChainInternal) : (includeCertChain));
					handler.SetHost(sslCipherSuites);
					handler.SetStrict(sslEnableRenegotiation);
					handler.SetUser(sslServerCaCerts);
					transport.Attach(handler);
					if (timeout > 0)
					{
						long deadline = Support.ArrayUtil.CurrentTimeMillis() + timeout * MillisecondsPerSecond;
						int startState = state;
						while (sslState != SslStateComplete && state == startState)
						{
							WaitFor((int)(deadline - Support.ArrayUtil.CurrentTimeMillis()));
						}
						// state 0 means the connection closed during the wait. The handler's own
						// error is preferred over the generic message.
						if (state == 0)
						{
							TlsConnection connection = (TlsConnection) handler;
							if (connection.lastError != null)
							{
								throw connection.lastError;
							}
							string message = "Remote host disconnected during SSL negotiation.";
							throw new MailException(ErrorConnectionClosed, message);
						}
						negotiatedAlpn = ((TlsConnection) handler).GetSelectedAlpn();
					}
					return true;
				}
				finally
				{
					// negotiating is cleared on every exit, so DisconnectInternal's loop does not
					// keep waiting after an exception.
					negotiating = false;
				}
			}
		}

		/// <summary>
		/// "*" accepts every suite. Otherwise the list is split on ';'. Names are checked against
		/// the known list only for the internal provider, and the first unknown name throws error
		/// 202.
		/// </summary>
		public static void ValidateCipherSuites(bool internalProvider, string suites)
		{
			// Spaces around "*" are ignored, and its case does not matter.
			if (CodecUtilities.EqualsIgnoreCase(suites.Trim(), "*"))
			{
				return;
			}
			string[] names = CodecUtilities.SplitByCharsTrimmed(suites, (";"), true);
			for (int i = 0; i < names.Length; i++)
			{
				bool valid = true;
				if (internalProvider)
				{
					// FindCipherSuite must return a positive value for the name to count as known.
					valid = CipherValidator.FindCipherSuite(names[i], EmptyBytes.KnownCipherSuites) > 0;
				}
				if (!valid)
				{
					string message = "Invalid SSLEnabledCipherSuites Value: " + (names[i] ?? "") + ".";
					throw new MailException(202, message);
				}
			}
			return;
		}

		private void OnConnectionEstablished()
		{
			UpdateIntervalStart();
			if (UsesFirewall())
			{
				LogStatus("Firewall connection complete.", null);
			}
			LogStatus("Remote host connection complete.", null);
			CompleteConnection();
			return;
		}

		/// <summary>
		/// Completes the connection, starting TLS first if the mode requires it. In explicit mode,
		/// the first pass only moves sslState from 1 to 2 and returns in plain line mode. TLS
		/// starts on a later call with sslState 2. The user's line settings and auto-read are
		/// restored only after the connection is complete.
		/// </summary>
		private void CompleteConnection()
		{
			try
			{
				// Reading is paused while TLS starts and the settings are restored.
				transport.Configure((false));
				bool completed = (true);
				// The TLS wait defaults to 20 when no blocking call is in progress, and
				// ConnectionTimeout overrides it when set.
				int timeout = ((WaitStart != 0) ? (TimeoutCount) : (20));
				if (GetConnectionTimeout() > 0)
				{
					timeout = GetConnectionTimeout();
				}
				switch (sslModeResolved)
				{
					case 1:
					{
						// Implicit mode: TLS starts as soon as the TCP or proxy connection is up.
						completed = NegotiateSsl(timeout);
					}
					break;
					case 2:
					{
						switch (sslState)
						{
							case 1:
							{
								sslState = 2;
								transport.SetDelimiter(EmptyBytes.CrLf);
								transport.Configure((true));
							}
							return;
							case 2:
							{
								completed = NegotiateSsl(timeout);
							}
							break;
						}
					}
					break;
				}
				if (completed)
				{
					// Order: framing first, then the Connected event, then reading resumes with
					// the caller's auto-read choice, and waiting threads are woken last.
					RestoreLineSettings();
					NotifyConnectResult(null);
					transport.Configure((autoRead));
					SystemUtil.PulseAll(syncRoot);
				}
			}
			catch (Exception error)
			{
				// Any failure reports a failed connect and closes the transport, ignoring errors
				// from the close.
				SetLastError(error);
				NotifyConnectResult(GetLastError());
				try
				{
					transport.Negotiate((false), false);
				}
				catch (MailException )
				{
				}
			}
			return;
		}

		/// <summary>
		/// Wakes the owning thread, then blocks the calling socket thread until the queued event
		/// has been handled or an error is recorded.
		/// </summary>
		protected internal virtual void WaitForEvent()
		{
			SystemUtil.PulseAll(syncRoot);
			// The queued event is handled by the owning thread's next drain. This loop polls every
			// 20 ms until pendingCalls is idle or an error is recorded.
			while (lastError == null && !pendingCalls.IsIdle())
			{
				SystemUtil.WaitWithTimeout(syncRoot, 20);
			}
			return;
		}

		/// <summary>
		/// Raises DataIn in pieces of exactly blockSize bytes and keeps any remainder for later.
		/// With 10 buffered bytes and a block size of 4, two blocks go out and 2 bytes stay. A
		/// block size of 0 flushes everything buffered as a single event.
		/// </summary>
		private void DispatchBlocks(byte[] data, int offset, int length, bool endOfLine)
		{
			dispatchingBlocks = true;
			try
			{
				if (data != null && length > 0)
				{
					blockBuffer.Append(data, offset, offset + length);
				}
				// The second condition ends the loop on an empty buffer when blockSize is 0.
				while (blockBuffer.GetLength() >= blockSize && blockBuffer.GetLength() > 0)
				{
					if (blockSize > 0)
					{
						// Whole blocks are raised with endOfLine false.
						byte[] block = blockBuffer.Slice(0, blockSize);
						blockBuffer = blockBuffer.RemoveRange(0, blockSize);
						if (reduceMemoryAllocation)
						{
							payloadLength = block.Length;
						}
						RaiseDataIn(block, (false));
					}
					else
					{
						data = blockBuffer.ToArray();
						blockBuffer.Clear();
						if (reduceMemoryAllocation)
						{
							payloadLength = data.Length;
						}
						// Only the flush-all case passes on the caller's endOfLine flag.
						RaiseDataIn(data, endOfLine);
					}
				}
			}
			finally
			{
				dispatchingBlocks = false;
			}
			return;
		}

		public override void Interrupt()
		{
			lock (syncRoot)
			{
				try
				{
					// Disconnect errors are ignored, so the Interrupt event is always raised.
					DisconnectInternal((false), false);
				}
				catch (MailException )
				{
				}
				RaiseInterrupt();
			}
		}

		internal void ReportSslStatus(string status)
		{
			FireSSLStatus(status);
			return;
		}

		/// <summary>
		/// Called by SetSslMode after a real change. It does nothing here.
		/// </summary>
		public virtual void UpdateFlags()
		{
			return;
		}

		/// <summary>
		/// Each Fire or Notify method below that is called from a thread other than the owner
		/// queues the event and waits, so that handlers run on the owning thread.
		/// </summary>
		public virtual void FireSSLStatus(string status)
		{
			if (CurrentThread != null && SystemUtil.GetCurrentThread() != CurrentThread)
			{
				pendingCalls.QueueText(status);
				WaitForEvent();
				return;
			}
			if (sslEvents != null)
			{
				sslEvents.FireSSLStatus(status);
			}
		}

		internal void RaiseSslServerAuthentication(byte[] certEncoded, string subject, string issuer, string status, bool[] accept)
		{
			FireSSLServerAuthentication(certEncoded, subject, issuer, status, accept);
		}

		/// <summary>
		/// The server certificate is accepted if any of these holds: acceptAnyServerCert is set,
		/// the expected certificate matches it or is the wildcard label, or the trusted certificate
		/// does the same. The expected certificate is consulted only when the accept flag is still
		/// false. The event handler gets the last say through accept[0].
		/// </summary>
		public virtual void FireSSLServerAuthentication(byte[] certEncoded, string subject, string issuer, string status, bool[] accept)
		{
			if (CurrentThread != null && SystemUtil.GetCurrentThread() != CurrentThread)
			{
				pendingCalls.QueueRaw(certEncoded, subject, issuer, status, accept);
				WaitForEvent();
				return;
			}
			Certificate2 expected = GetSslCertificate();
			// The offered certificate is built from the encoded bytes on every call and kept as
			// serverCertificate.
			Certificate2 received = new Certificate2(certEncoded);
			if (acceptAnyServerCert)
			{
				accept[0] = true;
			}
			else
			{
				if (expected != null)
				{
					byte[] expectedData = expected.GetCertificateData();
					if (!accept[0] && expectedData.Length != 0)
					{
						if (CodecUtilities.BytesEqual(expectedData, TlsConstants.WildcardLabelBytes))
						{
							accept[0] = true;
						}
						else
						{
							accept[0] = CodecUtilities.PemCertificatesEqual(expectedData, received.GetCertificateData());
						}
					}
				}
			}
			// If accept[0] is already true at this point, the trusted certificate is not
			// consulted.
			if (!accept[0] && trustedCertificate != null)
			{
				byte[] trustedData = trustedCertificate.GetCertificateData();
				if (trustedData.Length != 0)
				{
					if (CodecUtilities.BytesEqual(trustedData, TlsConstants.WildcardLabelBytes))
					{
						accept[0] = true;
					}
					else
					{
						accept[0] = CodecUtilities.PemCertificatesEqual(trustedData, received.GetCertificateData());
					}
				}
			}
			// Stored before the handler runs, so GetServerCertificate already returns it inside
			// the event.
			serverCertificate = received;
			if (sslEvents != null)
			{
				sslEvents.FireSSLServerAuthentication(certEncoded, subject, issuer, status, accept);
			}
			return;
		}

		/// <summary>
		/// On success, the session object is kept for reuse, and a previous different session is
		/// disposed. On failure, the control disconnects. Either way sslState becomes complete,
		/// which ends the wait loop in NegotiateSsl.
		/// </summary>
		public virtual void OnSslHandshakeResult(MailException error)
		{
			if (CurrentThread != null && SystemUtil.GetCurrentThread() != CurrentThread)
			{
				pendingCalls.QueueNullArgs(error);
				WaitForEvent();
				return;
			}
			if (error == null)
			{
				LogStatus("SSL handshake complete.", lastError);
				if (transport.Current() != null)
				{
					object session = transport.Current().GetInput();
					// An equal session is kept as it is, so a resumed session is not disposed.
					if (session != null && !session.Equals(sessionTag))
					{
						if (disposableSession is System.IDisposable)
						{
							((System.IDisposable) disposableSession).Dispose();
						}
						disposableSession = session;
					}
					sessionTag = session;
				}
			}
			else
			{
				SetLastError((MailException) (error));
				LogStatus("SSL connection broken.", lastError);
				try
				{
					DisconnectInternal((false), false);
				}
				catch (MailException )
				{
				}
			}
			// Connected is reported after a success only when the control already counts as
			// connected, and always after a failure.
			if (state == 2 || error != null)
			{
				NotifyConnectResult(error);
			}
			sslState = SslStateComplete;
			return;
		}

		internal void ResetSslState()
		{
			sslState = 0;
			return;
		}

		internal void OnSslClosed(MailException error, object first, object second)
		{
			// Queues like the other Fire methods. The work itself is done in FinishSslHandshake.
			if (CurrentThread != null && SystemUtil.GetCurrentThread() != CurrentThread)
			{
				pendingCalls.QueueTwoArgs(error, first, second);
				WaitForEvent();
				return;
			}
			if (error != null)
			{
				SetLastError((MailException) (error));
				LogStatus("SSL connection broken.", lastError);
			}
			else
			{
				LogStatus("SSL handshake complete.", lastError);
			}
			FinishSslHandshake(error, first, second, (false));
			return;
		}

		internal void OnSslClosedAsync(MailException error, object first, object second)
		{
			// The asynchronous variant runs on the calling thread without queueing.
			if (error != null)
			{
				SetLastError((MailException) (error));
				LogStatus("SSL connection broken.", lastError);
			}
			else
			{
				LogStatus("SSL handshake complete.", lastError);
			}
			FinishSslHandshake(error, first, second, (true));
			return;
		}

		/// <summary>
		/// With no error, the transport is marked as having received its initial data and is
		/// closed. Otherwise the control disconnects. sslState becomes complete, so waiters are
		/// released.
		/// </summary>
		internal void FinishSslHandshake(MailException error, object first, object second, bool asynchronous)
		{
			if (lastError == null)
			{
				transport.SetInitialDataReceived((true));
				transport.Close();
			}
			else
			{
				try
				{
					DisconnectInternal((false), false);
				}
				catch (MailException )
				{
				}
			}
			if (lastError == null)
			{
				transport.SetInitialDataReceived((true));
				transport.Close();
			}
			else
			{
				try
				{
					DisconnectInternal((false), false);
				}
				catch (MailException )
				{
				}
			}
			if (state == 2 || error != null)
			{
				NotifyConnectResult(error);
			}
			sslState = SslStateComplete;
			return;
		}

		private void SignalReadyToSend()
		{
			// readyToSend is set before the event, so handlers already see it.
			readyToSend = true;
			RaiseReadyToSend();
			return;
		}

		public void LogStatus(string message, MailException error)
		{
			// Only with synchronizeConnectionStatus set is the event moved to the owning thread.
			// Otherwise it runs on the calling thread.
			if (synchronizeConnectionStatus && CurrentThread != null && SystemUtil.GetCurrentThread() != CurrentThread)
			{
				pendingCalls.QueueNamedStart(message, error);
				WaitForEvent();
				return;
			}
			if (error == null)
			{
				// Success uses code 0 and "OK", and the fourth argument is always "" here.
				RaiseConnectionStatus(message, 0, "OK", (""));
			}
			else
			{
				RaiseConnectionStatus(message, error.ErrorCode(), error.GetDescription(), (""));
			}
			return;
		}

		/// <summary>
		/// A null error means connected (state 2), and any error means disconnected (state 0).
		/// Behind a proxy, ReadyToSend is raised here.
		/// </summary>
		public void NotifyConnectResult(MailException error)
		{
			if (CurrentThread != null && SystemUtil.GetCurrentThread() != CurrentThread)
			{
				pendingCalls.QueueEndElement(error);
				WaitForEvent();
				return;
			}
			state = (error == null) ? (2) : (0);
			if (firewall != null)
			{
				firewall.SetConnected((state == 2));
			}
			if (error != null)
			{
				RaiseConnected(error.ErrorCode(), error.GetDescription());
			}
			else
			{
				RaiseConnected(0, "OK");
				// Without a proxy, this method does not raise ReadyToSend.
				if (UsesFirewall())
				{
					SignalReadyToSend();
				}
			}
			return;
		}

		/// <summary>
		/// Resets the connection and TLS state before the events are raised, so handlers already
		/// see the control as disconnected.
		/// </summary>
		public void NotifyDisconnect(MailException error)
		{
			if (CurrentThread != null && SystemUtil.GetCurrentThread() != CurrentThread)
			{
				pendingCalls.QueueCharacters(error);
				WaitForEvent();
				return;
			}
			sslState = 0;
			state = 0;
			if (firewall != null)
			{
				firewall.SetConnected((false));
			}
			// ConnectionStatus is raised before Disconnected.
			LogStatus("Remote host disconnected.", error);
			if (error != null)
			{
				RaiseDisconnected(error.ErrorCode(), error.GetDescription());
			}
			else
			{
				RaiseDisconnected(0, "OK");
			}
			return;
		}

		public virtual void RaiseConnected(int code, string description)
		{
			if (eventSink != null)
			{
				eventSink.FireConnected(code, description);
			}
			return;
		}

		/// <summary>
		/// The extra argument is not passed on to the sink.
		/// </summary>
		public virtual void RaiseConnectionStatus(string connectionEvent, int code, string description, string extra)
		{
			if (eventSink != null)
			{
				eventSink.FireConnectionStatus(connectionEvent, code, description);
			}
			return;
		}

		public virtual void RaiseDataIn(byte[] data, bool endOfLine)
		{
			if (eventSink != null)
			{
				eventSink.FireDataIn(data, endOfLine);
			}
		}

		public virtual void ReportBytes(int direction, byte[] data)
		{
		}

		/// <summary>
		/// Raises the sink's Error event with the given code and description.
		/// </summary>
		public override void OnStatus(int code, string description)
		{
			if (eventSink != null)
			{
				eventSink.FireError(code, description);
			}
		}

		public virtual void RaiseReadyToSend()
		{
			if (eventSink != null)
			{
				eventSink.FireReadyToSend();
			}
		}

		public virtual void RaiseDisconnected(int code, string description)
		{
			if (eventSink != null)
			{
				eventSink.FireDisconnected(code, description);
			}
		}

		/// <summary>
		/// Does nothing here, so the log entry from SendNtlmRequest reaches a listener only through
		/// an override.
		/// </summary>
		public virtual void RaiseLog(int level, string message, string logType)
		{
			return;
		}

		// The names under which TcpServer, PendingCall, the transport and Connection reach the
		// members above.
		private TcpServer acceptingServer;
		internal int PreferredDhGroupBits = 1024;

		/// <summary>
		/// Returns the live settings object, not a copy.
		/// </summary>
		internal FirewallSettings ProxySettings
		{
			get { return firewall; }
		}

		internal void SetProxySettings(FirewallSettings value)
		{
			// Unlike SetFirewall, this has no state check and never stores null. null becomes new
			// default settings, and otherwise a clone is stored.
			firewall = (value != null) ? (FirewallSettings) value.Clone() : new FirewallSettings();
		}

		/// <summary>
		/// Whether line mode pauses reading after each line; the server turns it off on the
		/// connections it accepts, so they keep reading.
		/// </summary>
		internal void SetAcceptMode(bool value)
		{
			SetPauseOnSingleLine(value);
		}

		internal void SetServer(TcpServer value)
		{
			acceptingServer = value;
		}

		/// <summary>
		/// Same field as GetBufferSize and the SSLSecurityFlags option.
		/// </summary>
		public int GetSslOptions()
		{
			return sslSecurityFlags;
		}

		public void SetSslOptions(int value)
		{
			sslSecurityFlags = value;
		}

		public byte[] GetSslExtensions()
		{
			return sslExtensions;
		}

		public void SetSslExtensions(byte[] value)
		{
			sslExtensions = CodecUtilities.CopyBytesOrEmpty(value);
		}

		public string GetNegotiatedInfo(string name)
		{
			// Looks the value up by option name through ApplyOption.
			return ApplyOption(new PropertyRequest(name));
		}

		/// <summary>
		/// Drops the received data that is still buffered.
		/// </summary>
		public void Purge()
		{
			lock (syncRoot)
			{
				lineBuffer.Clear();
				blockBuffer.Clear();
			}
		}

		public void FireReadyToSend()
		{
			RaiseReadyToSend();
		}

		/// <summary>
		/// A send found the socket full: the control is not ready to send until the transport
		/// reports room again.
		/// </summary>
		public void FireWouldBlock()
		{
			readyToSend = false;
		}

		internal bool _NPb()
		{
			// Same test as UsesFirewall, with FirewallNone in place of the literal 0.
			return firewall != null && firewall.GetFirewallType() != FirewallNone && firewall.IsEnabled();
		}

		public void OnSslServerAuthentication(byte[] certEncoded, string subject, string issuer, string status, bool[] accept)
		{
			// Forwards to FireSSLServerAuthentication, which queues cross-thread calls.
			FireSSLServerAuthentication(certEncoded, subject, issuer, status, accept);
		}
	}
}
