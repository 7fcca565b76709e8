/*
 * Sends HTTP requests itself for HTTP/1.0 and 1.1, through an Http2Connection for HTTP/2, or
 * through the platform HttpClient when that option is on. Get, Post, Put, Head and Delete go
 * through ExecuteAction to ExecuteActionCore, which sends one request per pass and repeats it for
 * accepted redirects and authentication challenges. BuildRequestHeadersCore assembles the headers.
 * Responses return through RaiseDataIn for HTTP/1.x or HandleEvent for HTTP/2, and both feed
 * ProcessHeader and shared fields such as statusLine, responseState and chunkState.
 * CheckResponseStatus turns a failing status into a MailException for the loop to inspect.
 * BeginRequest, WriteRequestData and ReadResponseData stream outside that loop.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Support;
using Asn1Codec;
namespace Asn1Codec
{
    /// <summary>
    /// Holds one request in flight at a time. pendingAction is non-zero from the start of
    /// ExecuteActionCore until its finally block, and a second action started in that window fails
    /// with BusyErrorCode. ClearRequestSettings clears the per-request fields, while ResetState4
    /// also restores many options.
    /// </summary>
    internal class HttpRequestClient2 : TransferSession
    {
        public const string DefaultUserAgent = "BribeNex HTTP Component - www.nsoftware.com";
        /// <summary>
        /// Error codes raised through MailException. ProtocolErrorCode and ProxyErrorCode are among
        /// the codes ExecuteActionCore examines when deciding on a redirect or an authentication
        /// retry. CheckResponseStatus raises ProxyErrorCode for a 407 and ProtocolErrorCode for
        /// other failing statuses.
        /// </summary>
        public const int ProtocolErrorCode = 151;
        public const int NoServerErrorCode = 152;
        public const int InvalidSchemeErrorCode = 153;
        public const int BusyErrorCode = 143;
        public const int ErrorCode155 = 155;
        public const int InvalidCookieErrorCode = 156;
        public const int ProxyErrorCode = 157;
        public const int AuthRequiredErrorCode = 160;
        public const int Http2FallbackErrorCode = 161;
        public const int ErrorCode162 = 162;
        public const int StatusLineErrorCode = 163;
        public const int ChunkedDataErrorCode = 164;
        public const int IncompleteDataErrorCode = 165;
        public const int TooManyRedirectsErrorCode = 310;
        protected internal const int DefaultHttpPort = 80;
        protected internal const int DefaultHttpsPort = 443;
        /// <summary>
        /// Values of responseState for HTTP/1.x. A response moves from StateStatusLine to
        /// StateHeaders to StateBody to StateComplete, and a blank line after an interim 1xx status
        /// sends it back to StateStatusLine. StateStreamComplete is reached only through
        /// HandleEvent, when an HTTP/2 stream ends.
        /// </summary>
        protected internal const int StateStatusLine = 0;
        protected internal const int StateHeaders = 1;
        protected internal const int StateBody = 2;
        protected internal const int StateComplete = 3;
        private const int StateStreamComplete = 4;
        /// <summary>
        /// Values of chunkState, which record how the body length is known.
        /// TransferModeContentLength counts remainingBytes down from Content-Length. The chunk
        /// modes cycle through the size line, the chunk data and the two-byte terminator, and after
        /// a zero-size chunk they move to the trailer lines. TransferModeNone means neither header
        /// arrived, so the body runs until the connection closes.
        /// </summary>
        protected internal const int TransferModeNone = 0;
        protected internal const int TransferModeContentLength = 1;
        protected internal const int TransferModeChunkHeader = 2;
        protected internal const int TransferModeChunkData = 3;
        protected internal const int TransferModeChunkTrailer = 4;
        protected internal const int TransferModeChunkEnd = 5;
        /// <summary>
        /// Values for followRedirects. With RedirectSameScheme, HandleRedirect parses the Location
        /// and follows it only when its scheme equals the current one.
        /// </summary>
        public const int RedirectNever = 0;
        public const int RedirectAlways = 1;
        public const int RedirectSameScheme = 2;
        /// <summary>
        /// Values for pendingAction. ActionNone marks the session idle, and ActionReset runs
        /// ResetRequestState instead of sending anything.
        /// </summary>
        internal const int ActionNone = 0;
        internal const int ActionGet = 1;
        internal const int ActionPost = 2;
        internal const int ActionHead = 3;
        internal const int ActionReset = 4;
        internal const int ActionPut = 5;
        internal const int ActionDelete = 6;
        /// <summary>
        /// Indexes into ProgressTrackers, also passed as the direction argument of the transfer
        /// events.
        /// </summary>
        internal const int DirectionUpload = 0;
        internal const int DirectionDownload = 1;
        internal const int ProgressSlot2 = 2;
        internal const int ProgressSlot3 = 3;
        internal const int ProgressSlot4 = 4;
        internal const int ProgressSlot5 = 5;
        internal const int ProgressSlot6 = 6;
        /// <summary>
        /// Authentication scheme codes. They are compared against RetryCount, which GetAuthScheme
        /// and SetAuthScheme read and write, and against proxySettings.GetAuthScheme() for the
        /// proxy.
        /// </summary>
        public const int AuthBasic = 0;
        public const int AuthDigest = 1;
        public const int AuthProprietary = 2;
        public const int AuthNone = 3;
        public const int AuthNtlm = 4;
        public const int AuthNegotiate = 5;
        public const int AuthOAuth = 6;
        public const int AuthAuto = 7;
        /// <summary>
        /// Category names passed with log messages. Log drops a message whose level exceeds
        /// logLevel, whatever its category.
        /// </summary>
        public const string LogCategoryInfo = "Info";
        public const string LogCategoryRequestHeaders = "RequestHeaders";
        public const string LogCategoryResponseHeaders = "ResponseHeaders";
        public const string LogCategoryRequestBody = "RequestBody";
        public const string LogCategoryResponseBody = "ResponseBody";
        public const string LogCategoryProxyRequest = "ProxyRequest";
        public const string LogCategoryProxyResponse = "ProxyResponse";
        public const string LogCategoryFirewallRequest = "FirewallRequest";
        public const string LogCategoryFirewallResponse = "FirewallResponse";
        /// <summary>
        /// Values of bodyMode, chosen when the body begins. BodyModeBuffer collects into
        /// transferredData and BodyModeFile writes through WriteChunkTo. BodyModeNone is set after
        /// a write failure and discards the rest of the body.
        /// </summary>
        internal const int BodyModeNone = 0;
        internal const int BodyModeBuffer = 1;
        internal const int BodyModeFile = 2;
        /// <summary>
        /// The only HTTP versions ValidateHttpVersion accepts, compared as exact strings.
        /// </summary>
        internal const string Http10Version = "1.0";
        internal const string Http11Version = "1.1";
        internal const string Http20Version = "2.0";
        internal const int PhaseIdle = 0;
        internal const int PhaseSending = 1;
        internal const int PhaseReceiving = 2;
        internal const int PhaseDone = 3;
        internal const string ProxyHeaderPrefix = "x-nsproxy-";
        /// <summary>
        /// Values returned by proxySettings.ResolveAuthLevel. ProxySslTunnel makes
        /// PrepareConnection reach the target through the firewall settings instead of sending
        /// requests to the proxy directly.
        /// </summary>
        public const int ProxySslAutomatic = 0;
        public const int ProxySslAlways = 1;
        public const int ProxySslNever = 2;
        public const int ProxySslTunnel = 3;
        /// <summary>
        /// BuildRequestHeaders output is searched for this text to confirm that chunked framing was
        /// announced before the body is sent in chunks.
        /// </summary>
        private const string ChunkedHeader = "Transfer-Encoding: chunked";

        /// <summary>
        /// allowCompression gates both the Accept-Encoding request header and the handling of a
        /// Content-Encoding response header. When calculateAuthorization is false, both
        /// authorization builders return at once and leave any header value that was set directly.
        /// </summary>
        private bool allowCompression = true, calculateAuthorization = true;
        private string url = "";
        private string scheme = "";
        private string host = "";
        private string path = "";
        private bool encodeQueryString = true;
        private string redirectLocation = "";
        private string username = "";
        private string password = "";
        private string authorization = "";
        private string acceptTypes = "";
        private string acceptEncoding = "gzip, deflate";
        private string fromHeader = "";
        private string ifModifiedSince = "";
        private string referer = "";
        private string pragma = "";
        private string otherHeaders = "";
        /// <summary>
        /// Last response status line, such as "HTTP/1.1 200 OK". GetStatusCode and the status
        /// checks all parse it, so an empty value makes them throw or report failure.
        /// </summary>
        protected internal string statusLine = "";
        /// <summary>
        /// The requested version. negotiatedHttpVersion is copied from it before each request and
        /// lowered to 1.1 when HTTP/2 falls back, and the request line uses the negotiated value
        /// whenever it is set.
        /// </summary>
        private string httpVersion = Http11Version;
        private string userAgent = DefaultUserAgent;
        private string negotiatedHttpVersion = "";
        /// <summary>
        /// The latest server and proxy challenge headers stored by ProcessHeader.
        /// ComputeAuthorization and HandleAuthChallenge act on them in the next pass, and they are
        /// cleared when an action ends.
        /// </summary>
        private string wwwAuthenticate = "";
        private string proxyAuthenticate = "";
        /// <summary>
        /// authPackage is the first word of the last NTLM or Negotiate challenge and prefixes the
        /// NTLM authorization header. authChallenge is the token that follows it, which the next
        /// AuthToken call answers.
        /// </summary>
        private string authPackage = "NTLM";
        private string authChallenge = "";
        /// <summary>
        /// Non-zero while an action runs. It also decides which body headers are written, and it
        /// lets a HEAD response finish once its headers are read.
        /// </summary>
        private int pendingAction;
        protected internal int responseState;
        private int chunkState;
        protected internal int bodyMode;
        /// <summary>
        /// Bytes still owed for the current Content-Length body or the current chunk. In
        /// TransferModeChunkEnd it counts the two terminator bytes.
        /// </summary>
        private long remainingBytes;
        /// <summary>
        /// bytesReceived counts body bytes as they arrived on the wire. totalBytesReceived counts
        /// bytes after content decoding, plus bytes reported through ReportBytes. ResetSession
        /// restarts both.
        /// </summary>
        private long bytesReceived;
        private long totalBytesReceived;

        /// <summary>
        /// When true, the first leg of a Digest, NTLM or Negotiate handshake is sent with
        /// Content-Length: 0, and the body waits for the authenticated retry; see ShouldSendBody.
        /// </summary>
        private bool postDataAfterNegotiate = true;
        /// <summary>
        /// Header bytes of the last request, returned masked through the SentHeaders option.
        /// transferredRequestBuffer is non-null only while TransferredRequest capture is on.
        /// </summary>
        protected internal byte[] requestBytes;
        protected internal ByteBuffer transferredRequestBuffer = null;
        private bool keepAlive = false;
        /// <summary>
        /// Set when ParseAuthChallenge handles a challenge, and whenever NTLM or Negotiate is the
        /// chosen scheme. While it is true, an HTTP/1.1 request omits Connection: close, so a
        /// connection-bound handshake can continue on one connection.
        /// </summary>
        private bool persistentAuth = false;
        private bool useChunkedEncoding = false;

        /// <summary>
        /// Separate digest state for the server and for the proxy. ApplyUrl and
        /// ClearRequestSettings re-initialise both.
        /// </summary>
        private DigestClient digest = new DigestClient();
        private DigestClient proxyDigest = new DigestClient();

        /// <summary>
        /// port is the current target port. defaultPort is 80 or 443, depending on the scheme
        /// prefix of the last URL given to SetUrl, and ClearRequestSettings restores port to it.
        /// </summary>
        private int port = DefaultHttpPort;
        private int defaultPort = DefaultHttpPort;
        protected internal string defaultScheme = "http";
        private bool useIdns = false;
        /// <summary>
        /// Keeps scheme, host, port and HTTP/2 state through ClearRequestSettings.
        /// </summary>
        private bool preserveConnection = false;
        /// <summary>
        /// alwaysFireStartTransfer forces the start and end upload events even for requests without
        /// a body. fireTransferForProxyAuthErrors lets Transfer events fire for 401 and 407 bodies.
        /// </summary>
        private bool alwaysFireStartTransfer = false;
        private bool fireTransferForProxyAuthErrors = false;

        /// <summary>
        /// Bytes sent ahead of any upload stream or attached file and counted in Content-Length.
        /// </summary>
        private byte[] postData = EmptyBytes.NoBytes;
        /// <summary>
        /// Value for the Range header. While it is non-empty, CheckResponseStatus fails on any
        /// status other than 206, and a configured local file may receive the body of any status.
        /// </summary>
        private string rangeBytes = "";
        private ByteStream urlEncoder = null;
        /// <summary>
        /// ParseUrl passes these flags to CodecUtilities.SplitUrlParts on every parse.
        /// </summary>
        private bool encodeUrl;
        private bool encodeRedirectLocation;
        /// <summary>
        /// When set, a 302 is handled like a 303: CheckResponseStatus turns the next pass into a
        /// GET and drops the body.
        /// </summary>
        private bool getOn302Redirect;
        private int followRedirects;
        private string contentType = "";
        private string responseContentType = "";
        /// <summary>
        /// fallBackToHttpProxy lets an https lookup use the http entry of the system proxy list.
        /// lastProxyScheme remembers the scheme of the previous lookup.
        /// </summary>
        private bool fallBackToHttpProxy;
        private string lastProxyScheme = "";
        private bool usePlatformHttpClient;
        /// <summary>
        /// Interrupt sets interrupted, and it is cleared before each platform-client request.
        /// suppressTransferEvents silences Transfer events for 401 and 407 bodies.
        /// </summary>
        private bool interrupted;
        private bool suppressTransferEvents;
        /// <summary>
        /// When set, a download into a file starts at the existing file size instead of zero; see
        /// GetLocalFileSize.
        /// </summary>
        private bool append;
        /// <summary>
        /// Counts authentication retries within one action. Digest retries only while it is zero,
        /// and ExecuteAction resets it when the action ends.
        /// </summary>
        private int authAttempts;
        /// <summary>
        /// A non-empty httpMethod replaces the verb on the request line. requestMethod records the
        /// verb of the last built header block, and the digest responses are computed over it.
        /// </summary>
        private string httpMethod = "";
        private string requestMethod = "";
        private bool preAuthenticate;
        /// <summary>
        /// When true, PruneCookies keeps every cookie, whatever happens to host or port.
        /// </summary>
        private bool keepCookiesOnUrlChange;
        private Support.ObjectList cookies = new Support.ObjectList();
        /// <summary>
        /// A raw Cookie header value used once. BuildRequestHeadersCore sends it instead of the
        /// cookie list and then clears it.
        /// </summary>
        private string httpCookies = "";
        private bool proxyPreAuthenticate;
        private bool reuseDigest;
        /// <summary>
        /// Created once and kept across ResetState4, unlike the Kerberos forwarder and the URL
        /// encoder.
        /// </summary>
        private Http2Connection http2;
        /// <summary>
        /// Upper bound on the bytes kept in transferredData. Zero or a negative value means no
        /// bound, since both body paths apply the cap only when it is positive.
        /// </summary>
        private long transferredDataLimit = 0;
        /// <summary>
        /// transferredHeaders collects the raw response header lines with their CRLFs.
        /// transferredData collects the response body while buffering.
        /// </summary>
        private ByteBuffer transferredHeaders = new ByteBuffer();
        private ByteBuffer transferredData = new ByteBuffer();
        /// <summary>
        /// Settings for an HTTP proxy. When a host is set and the SSL level is not ProxySslTunnel,
        /// requests go straight to the proxy with an absolute request URI.
        /// </summary>
        protected internal ProxyConfiguration proxySettings = new ProxyConfiguration();
        /// <summary>
        /// The two bytes that follow each chunk. RaiseDataIn fills them, and AdvanceChunkState
        /// compares them with CRLF.
        /// </summary>
        private byte[] chunkTerminator = new byte[2];
        /// <summary>
        /// Lets a Negotiate configuration answer an NTLM challenge with NTLM instead.
        /// </summary>
        private bool allowNtlmFallback;
        /// <summary>
        /// -1 means unlimited. Otherwise StoreCookie stops adding new cookies, and
        /// AddResponseHeader stops adding headers, once the count is reached.
        /// </summary>
        private int maxCookies = -1;
        private int maxHeaders = -1;
        /// <summary>
        /// Number of redirects ExecuteActionCore follows before HandleRedirect reports
        /// TooManyRedirectsErrorCode.
        /// </summary>
        private int maxRedirectAttempts = 20;
        /// <summary>
        /// Response headers as FtpCommand pairs, where GetCommand is the name and GetArgument the
        /// value. HeaderParser.FindHeader looks up Connection and Proxy-Connection here.
        /// </summary>
        protected internal Support.ObjectList responseHeaders = new Support.ObjectList();
        /// <summary>
        /// Decodes gzip or deflate response bodies. When the CompressHTTPRequest option is on,
        /// which is read back through IsComplete, it also gzips the request body and caches the
        /// result.
        /// </summary>
        private ContentDecoder contentDecoder = new ContentDecoder();
        /// <summary>
        /// Buffer size for chunked uploads. The ChunkSize option also applies the same value as the
        /// HTTP/2 maximum frame size.
        /// </summary>
        private int chunkSize = 16384;

        /// <summary>
        /// Scheme names, compared without regard to case against the parsed scheme and matched
        /// against upper-cased URL prefixes in ApplyUrl.
        /// </summary>
        protected internal string httpScheme = "HTTP";
        protected internal string httpsScheme = "HTTPS";
        /// <summary>
        /// Receiver of the events raised below; each override tests it for null.
        /// </summary>
        private IHttpStreamEvents events = null;
        /// <summary>
        /// Puts the full url on the request line instead of the path, and drops the Host header.
        /// </summary>
        private bool absoluteUri;
        /// <summary>
        /// Comma-separated header names whose values MaskSecureHeaders replaces with asterisks in
        /// SentHeaders.
        /// </summary>
        private string secureHeaderFields = "";
        /// <summary>
        /// allowHttpFallback lets an HTTP/2 request drop to HTTP/1.1 over TLS when the server does
        /// not offer h2. allowPlainTextHttp2 lets HTTP/2 run without TLS and without ALPN.
        /// </summary>
        private bool allowHttpFallback = true;
        private bool allowPlainTextHttp2 = false;
        /// <summary>
        /// Status codes that, under the Negotiate scheme, make the action loop switch to an NTLM
        /// challenge. The list is matched with a substring test.
        /// </summary>
        private string retryErrorCodes = "";
        private int logLevel = 1;
        private bool allowIdenticalRedirectUrl = false;
        private bool kerberosTokenSent = false;
        /// <summary>
        /// Length of the last decoded block given to OnData when reduceMemoryAllocation is on,
        /// since the array passed may be longer than its content.
        /// </summary>
        private int lastReceivedCount;
        private bool useInternalKerberos;
        /// <summary>
        /// Produces Kerberos tokens for the Negotiate scheme when UseInternalKerberos is on or a
        /// keytab file is configured. ResetState4 recreates it.
        /// </summary>
        private KerberosTraceForwarder kerberos;

        /// <summary>
        /// The events target is kept only when it implements IHttpStreamEvents. It must be set
        /// before ResetState4, which hands it to the new KerberosTraceForwarder.
        /// </summary>
        public HttpRequestClient2(object e, object o) : base(e, o)
        {
            if (e is IHttpStreamEvents) events = (IHttpStreamEvents)e;
            ResetState4();
        }

        /// <summary>
        /// Returns request settings and per-response state to their starting values. Lists and
        /// buffers are replaced with new objects, so a list obtained earlier through GetCookies or
        /// GetResponseHeaders is no longer the one the session updates.
        /// </summary>
        public void ResetState4()
        {
            pendingAction = 0;
            responseState = 0;
            chunkState = 0;
            bodyMode = 0;
            remainingBytes = 0L;
            bytesReceived = 0L;
            totalBytesReceived = 0L;
            keepAlive = false;
            persistentAuth = false;

            allowCompression = true;
            useChunkedEncoding = false;
            useIdns = false;
            preserveConnection = false;
            fireTransferForProxyAuthErrors = false;
            url = "";
            scheme = "";
            host = "";
            path = "";
            urlEncoder = null;
            encodeUrl = false;
            encodeQueryString = true;
            encodeRedirectLocation = false;
            getOn302Redirect = false;
            followRedirects = 0;
            redirectLocation = "";
            username = "";
            password = "";
            authorization = "";
            acceptTypes = "";
            acceptEncoding = "gzip, deflate";
            fromHeader = "";
            ifModifiedSince = "";
            referer = "";
            pragma = "";
            otherHeaders = "";
            statusLine = "";
            httpVersion = Http11Version;
            userAgent = DefaultUserAgent;
            usePlatformHttpClient = false;
            interrupted = false;
            suppressTransferEvents = false;
            append = false;
            authAttempts = 0;
            wwwAuthenticate = "";
            proxyAuthenticate = "";
            authPackage = "NTLM";
            authChallenge = "";
            preAuthenticate = false;
            postDataAfterNegotiate = true;
            keepCookiesOnUrlChange = false;
            proxyPreAuthenticate = false;
            reuseDigest = false;

            digest = new DigestClient();
            proxyDigest = new DigestClient();

            port = DefaultHttpPort;
            defaultPort = DefaultHttpPort;
            defaultScheme = "http";
            postData = EmptyBytes.NoBytes;
            rangeBytes = "";
            contentType = "";
            responseContentType = "";
            lastProxyScheme = "";
            httpMethod = "";
            requestMethod = "";
            transferredDataLimit = 0;
            requestBytes = null;
            transferredRequestBuffer = null;
            cookies = new Support.ObjectList();
            httpCookies = "";
            transferredHeaders = new ByteBuffer();
            transferredData = new ByteBuffer();
            proxySettings = new ProxyConfiguration();
            maxCookies = -1;
            maxHeaders = -1;
            responseHeaders = new Support.ObjectList();

            contentDecoder.ResetDecoder();

            absoluteUri = false;
            maxRedirectAttempts = 20;
            // Replaces the 16384 of the field initialiser with the transport's buffer length. The
            // same value is passed to SetMaxLineLength.
            chunkSize = DefaultBufferLength;
            SetMaxLineLength(DefaultBufferLength);
            httpScheme = "HTTP";
            httpsScheme = "HTTPS";

            allowIdenticalRedirectUrl = false;
            kerberosTokenSent = false;
            secureHeaderFields = "";

            // A new URL encoder is built after the null assignment above. ParseUrl and
            // GetEncodedQuery both hand it to CodecUtilities.
            urlEncoder = new ByteStream(null, SyncRoot);
            urlEncoder.SetFormat(3);
            urlEncoder.SetUrlKeep('&', true);

            // The HTTP/2 connection survives resets. It must exist before ClearRequestSettings,
            // which calls http2.ResetState when preserveConnection is off.
            if (http2 == null) http2 = new Http2Connection(this);
            SetAutoRead(false);
            DefaultMode = DefaultHttpPort;
            ClearRequestSettings();
            kerberos = new KerberosTraceForwarder(events, SyncRoot, this);

            logLevel = 1;
            lastReceivedCount = 0;
        }

        public override void Reset()
        {
            ResetState4();
        }

        /// <summary>
        /// The polling loops in this class call it. It runs the HTTP/2 timeout check only after the
        /// connection's settings have been sent, then hands over to WaitRemaining.
        /// </summary>
        public void ProcessPending()
        {
            if (http2.IsSettingsSent()) http2.CheckTimeout();
            WaitRemaining();
        }

        /// <summary>
        /// Releases the URL encoder and the Kerberos forwarder and detaches the HTTP/2 connection
        /// before the base class handles the interrupt.
        /// </summary>
        public override void HandleInterruptRequest(bool e)
        {
            if (urlEncoder != null) urlEncoder.Dispose();

            if (kerberos != null)
            {
                kerberos.Detach();
                kerberos.Dispose();
            }

            if (http2 != null) http2.Detach();

            base.HandleInterruptRequest(e);
        }

        /// <summary>
        /// Turning keep-alive off while connected raises an interrupt on the live connection.
        /// BuildRequestHeadersCore reads the same flag for the Connection header.
        /// </summary>
        public override void SetTcpKeepAlive(bool e)
        {
            keepAlive = e;
            if (!e && IsConnected2()) RaiseInterrupt();
        }

        public override bool GetTcpKeepAlive()
        {
            return keepAlive;
        }

        public void SetRangeBytes(string e)
        {
            rangeBytes = e != null ? e : "";
        }

        public string GetRangeBytes()
        {
            return rangeBytes;
        }

        public string GetAuthorizationString()
        {
            return authorization;
        }

        public void SetAuthorizationString(string e)
        {
            authorization = e;
        }

        public void SetPreAuthenticate(bool e)
        {
            preAuthenticate = e;
        }

        public bool GetPreAuthenticate()
        {
            return preAuthenticate;
        }

        public void SetPostDataAfterNegotiate(bool e)
        {
            postDataAfterNegotiate = e;
        }

        public bool GetPostDataAfterNegotiate()
        {
            return postDataAfterNegotiate;
        }

        public void SetAppend(bool e)
        {
            append = e;
        }

        public bool GetAppend()
        {
            return append;
        }

        public long GetTotalBytesReceived()
        {
            return totalBytesReceived;
        }

        /// <summary>
        /// Each verb method stores the URL first, because ExecuteAction works on the parsed parts
        /// held in the fields.
        /// </summary>
        public virtual void Delete(string e)
        {
            SetUrl(e);
            ExecuteAction(ActionDelete);
        }

        public virtual void Get(string e)
        {
            SetUrl(e);
            ExecuteAction(ActionGet);
        }

        public virtual void Head(string e)
        {
            SetUrl(e);
            ExecuteAction(ActionHead);
        }

        public override void Interrupt()
        {
            interrupted = true;
            base.Interrupt();
        }

        public virtual void Post(string e)
        {
            SetUrl(e);
            ExecuteAction(ActionPost);
        }

        public virtual void Put(string e)
        {
            SetUrl(e);
            ExecuteAction(ActionPut);
        }

        /// <summary>
        /// ActionReset sends nothing: the action loop runs ResetRequestState and returns.
        /// </summary>
        public void Cancel()
        {
            ExecuteAction(ActionReset);
        }

        /// <summary>
        /// Linear search with Cookie.Equals. SetCookie and StoreCookie use it to replace a matching
        /// cookie in place.
        /// </summary>
        public int IndexOfCookie(Cookie e)
        {
            for (int o = 0; o < cookies.GetCount(); o++)
            {
                if (e.Equals(cookies.GetItem(o))) return o;
            }
            return -1;
        }

        /// <summary>
        /// Runs when the host or port changes. It keeps only the cookies for which _ccb returns
        /// true and swaps in a new list, so a caller holding the old list sees no change.
        /// </summary>
        public void PruneCookies()
        {
            if (keepCookiesOnUrlChange || cookies.GetCount() == 0) return;

            Support.ObjectList kept = new Support.ObjectList();
            for (int index = 0; index < cookies.GetCount(); index++)
            {
                Cookie cookie = (Cookie)cookies.GetItem(index);
                if (cookie._ccb()) kept.Add(cookie);
            }
            cookies = kept;
        }

        /// <summary>
        /// Builds a cookie with only a name and a value. Unlike StoreCookie, this path ignores
        /// maxCookies and fires no SetCookie event.
        /// </summary>
        public void SetCookie(string cookieName, string cookieValue)
        {
            Cookie o = new Cookie(cookieName, cookieValue, "", "", "", false, true);

            int index = IndexOfCookie(o);
            if (index == -1)
            {
                cookies.Add(o);
            }
            else
            {
                cookies.SetItem(o, index);
            }
        }

        /// <summary>
        /// Clearing FileName means the attached file no longer counts as a body source for the
        /// header builder.
        /// </summary>
        public virtual void SetUploadStream2(Support.StreamAdapter e)
        {
            SetUploadStream(e);
            if (e != null) FileName = "";
        }

        /// <summary>
        /// Same rule for downloads: the stream replaces any local file path.
        /// </summary>
        public virtual void SetDownloadStream(Support.StreamAdapter e)
        {
            SetLocalStream(e);
            if (e != null) FilePath = "";
        }

        /// <summary>
        /// Prepares a streamed request outside ExecuteActionCore. It clears the same per-response
        /// state the action loop clears, and forces keepAlive so the header block omits Connection:
        /// close. It then computes both authorization headers and calls PrepareConnection only when
        /// no connection exists.
        /// </summary>
        public void BeginRequest(string e)
        {
            ResetSession();
            keepAlive = true;
            responseHeaders.Clear();
            contentDecoder.ResetDecoder();
            statusLine = "";
            redirectLocation = "";
            responseContentType = "";
            responseState = StateStatusLine;
            transferredHeaders.Clear();
            ResetReceivedData();
            ComputeAuthorization(true);
            ComputeProxyAuthorization();
            ValidateHttpVersion(httpVersion);
            negotiatedHttpVersion = httpVersion;
            StoreNegotiatedAlpn("");
            wwwAuthenticate = "";
            proxyAuthenticate = "";

            if (!IsConnected2()) PrepareConnection(e);
            else LogInfo("Already Connected. Sending Request: " + e + " (HTTP " + httpVersion + ") to " + GetRequestUrl());
        }

        /// <summary>
        /// Streams a request body with chunked framing. The first call sends the headers, and a
        /// call with a null or empty array or a zero count ends the body. For example, two writes
        /// followed by Write(null, 0, 0) send the headers on the first write and queue both blocks.
        /// The final call then sends the zero-size chunk and reads the response.
        /// </summary>
        public void WriteRequestData(byte[] bytes, int offset, int count)
        {
            if (bytes == null || bytes.Length == 0 || count == 0)
            {
                // End of body. The queued chunks are drained first, because the terminating
                // "0\r\n\r\n" must follow them. The response is then read and the connection
                // closed, and the upload stream is closed and dropped even if this fails.
                try
                {
                    while (IsConnected2() && ((ChunkedRequestStream)UploadStream).GetQueuedLength() > 0) ProcessPending();

                    SendText("0\r\n\r\n", 1);
                    transport.TryProcess();
                    ReceiveResponse(null);
                    SetSslPendingFlag(false);
                    DisconnectInternal(false, false);
                }
                finally
                {
                    try { UploadStream.CloseAdapter(); } catch (Exception) { }
                    UploadStream = null;
                }
                return;
            }

            if (!IsConnected2())
            {
                // Only an httpMethod of exactly "PUT" maps to ActionPut. An empty method or any
                // other verb is treated as POST, so that BuildRequestHeadersCore writes the body
                // headers.
                string method = httpMethod.Length > 0 ? httpMethod : "POST";
                pendingAction = method.Equals("PUT") ? ActionPut : ActionPost;
                // Chunked encoding and keep-alive are set before BeginRequest. The header block
                // then omits Connection: close and, unless the body is held back for a handshake,
                // announces Transfer-Encoding: chunked.
                useChunkedEncoding = true;
                keepAlive = true;
                BeginRequest(method);

                Disconnect2();
                requestBytes = EncodeRequest(method);
                SendData(requestBytes, 1);

                // The chunked stream is created once per upload and reused by every later write
                // until the ending call clears it.
                if (UploadStream == null) UploadStream = new ChunkedRequestStream(SyncRoot, transport);
                SetSslPendingFlag(true);
            }

            ((ChunkedRequestStream)UploadStream).Write(bytes, offset, count);
        }

        /// <summary>
        /// Streams a GET response to the caller. The first call sends the request and reads the
        /// status line, and later calls only read from the buffered stream. A call with a null or
        /// empty array or a zero count closes the download and returns 0.
        /// </summary>
        public int ReadResponseData(byte[] bytes, int offset, int count)
        {
            if (bytes == null || bytes.Length == 0 || count == 0)
            {
                try
                {
                    // Reading and reconnection are turned off before the disconnect, as in the
                    // cleanup at the end of ReceiveResponse.
                    SetAutoRead(false);
                    transport.SetAutoReconnect(false);
                    DisconnectInternal(false, false);
                }
                finally
                {
                    try { LocalStream.CloseAdapter(); } catch (Exception) { }
                    LocalStream = null;
                }
                return 0;
            }

            // A request starts only when there is neither a connection nor a download stream.
            // Otherwise the call just reads from the existing stream.
            if (!IsConnected2() && LocalStream == null)
            {
                string method = "GET";
                pendingAction = ActionGet;
                BeginRequest(method);

                Disconnect2();
                requestBytes = EncodeRequest(method);
                SendData(requestBytes, 1);

                if (LocalStream == null)
                {
                    RestorePreviousThread();
                    LocalStream = new BufferedResponseStream(SyncRoot, transport);
                }
                // The status line is read in line mode. The loop stores it and moves to
                // StateHeaders with auto-read on, so its body runs at most once per call.
                SetReadMode(true, 0);
                while (IsConnected2() && responseState == StateStatusLine)
                {
                    statusLine = ReadCore(0, GetHttpErrorEncoding());
                    responseState = StateHeaders;
                    SetAutoRead(true);
                }
            }
            return ((BufferedResponseStream)LocalStream).Read(bytes, offset, count);
        }

        /// <summary>
        /// Fills the firewall settings from the system proxy list for one scheme. A change from a
        /// named scheme to an empty one first clears the request settings through
        /// ResetRequestState. When no host or port is found, the firewall type becomes 0. Otherwise
        /// http, https and socks select firewall types 7, 1 and 3, and any other scheme selects 0.
        /// </summary>
        private void ConfigureProxyFromEnvironment(string proxyScheme) {
            if (lastProxyScheme.Length != 0 && proxyScheme.Length == 0) ResetRequestState();

            lastProxyScheme = proxyScheme;

            if (firewall == null) firewall = new FirewallSettings();

            string proxyHost = GetEnvironmentProxyHost(proxyScheme);
            // With fallBackToHttpProxy on, an https lookup that finds no host repeats the lookup
            // for http, and the port is then read for http as well.
            if (fallBackToHttpProxy && CodecUtilities.IsNullOrEmpty(proxyHost) && proxyScheme.Equals("https")) {
                proxyScheme = "http";
                proxyHost = GetEnvironmentProxyHost(proxyScheme);
            }

            firewall.SetHost(proxyHost);
            firewall.SetPort(GetEnvironmentProxyPort(proxyScheme));

            string firewallHost = firewall.GetHost();
            int firewallPort = firewall.GetPort();
            if (firewallHost.Length == 0 || firewallPort == 0)
            {
                firewall.SetFirewallType(0);
                return;
            }
            if (proxyScheme.Equals("http")) {
                firewall.SetFirewallType(7);
            } else if (proxyScheme.Equals("https")) {
                firewall.SetFirewallType(1);
            } else if (proxyScheme.Equals("socks")) {
                firewall.SetFirewallType(3);
            } else {
                firewall.SetFirewallType(0);
            }
        }
        private string GetEnvironmentProxyHost(string proxyScheme) {
            if (!ProxyConfiguration.IsDetectionAvailable(raiseProxyReadErrors)) return "";

            Support.StringTokenizer tokens = new Support.StringTokenizer(ProxyConfiguration.GetEmptyAuthorization(raiseProxyReadErrors), ";");
            while (tokens.HasMoreTokens()) {
                string entry = tokens.NextToken();
                int separator = entry.IndexOf("=", StringComparison.Ordinal);
                if (separator < 0) {
                    separator = entry.IndexOf("://", StringComparison.Ordinal);
                    if (separator >= 0) separator += 2;
                }
                // The last colon marks the port, so the host is the text between the separator and
                // that colon.
                int colon = entry.LastIndexOf(":", StringComparison.Ordinal);
                if (separator < 0 && colon > -1 && !proxyScheme.Equals("socks")) {
                    return CodecUtilities.SubstringRange(entry, 0, colon);
                } else if (colon > -1 && entry.StartsWith(proxyScheme + "=", StringComparison.Ordinal)) {
                    return CodecUtilities.SubstringRange(entry, separator + 1, colon);
                } else if (colon > 0 && entry.StartsWith(proxyScheme + "://", StringComparison.Ordinal)) {
                    return CodecUtilities.SubstringRange(entry, separator + 1, colon);
                }
            }
            return "";
        }
        /// <summary>
        /// Port counterpart of GetEnvironmentProxyHost. It returns the number after the last colon
        /// of the first entry that either has no '=' (for non-socks schemes) or starts with
        /// "scheme=", so "https=proxyhost:3128" gives 3128. It returns 0 when nothing matches, and
        /// a non-numeric port makes int.Parse throw.
        /// </summary>
        private int GetEnvironmentProxyPort(string proxyScheme) {
            if (!ProxyConfiguration.IsDetectionAvailable(raiseProxyReadErrors)) return 0;

            Support.StringTokenizer tokens = new Support.StringTokenizer(ProxyConfiguration.GetEmptyAuthorization(raiseProxyReadErrors), ";");
            int result = 0;
            while (tokens.HasMoreTokens()) {
                string entry = tokens.NextToken();
                int separator = entry.IndexOf("=", StringComparison.Ordinal);
                int colon = entry.LastIndexOf(":", StringComparison.Ordinal);
                if (colon > -1) {
                    if ((separator < 0 && !proxyScheme.Equals("socks")) || entry.StartsWith(proxyScheme + "=", StringComparison.Ordinal)) {
                        return int.Parse(CodecUtilities.SubstringFrom(entry, colon + 1).Trim());
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Looks up the system proxy for the scheme and falls back to a socks entry when none is
        /// found. An http or https proxy found this way is moved into proxySettings and the
        /// firewall type is cleared, so PrepareConnection treats it as an ordinary HTTP proxy
        /// rather than a firewall.
        /// </summary>
        public void ApplyProxyScheme(string e) {
            ConfigureProxyFromEnvironment(e);
            if (firewall.GetFirewallType() == 0) ConfigureProxyFromEnvironment("socks");
            else if (e.Equals("http") || e.Equals("https")){
                proxySettings.SetHost(firewall.GetHost());
                proxySettings.SetPort(firewall.GetPort());
                firewall.SetFirewallType(0);
            }
        }

        /// <summary>
        /// Returns the count the body paths record when reduceMemoryAllocation is on.
        /// </summary>
        public int GetLastReceivedCount() {
            return lastReceivedCount;
        }

        /// <summary>
        /// Decides where the connection goes and how it is secured. The order matters. Automatic
        /// proxy detection may rewrite proxySettings and the firewall first, and the bypass list
        /// then enables or disables both. Only after that are the remote host, SSL mode and tunnel
        /// settings chosen.
        /// </summary>
        private void PrepareConnection(string method)
        {
            if (host.Length == 0) throw new MailException(NoServerErrorCode, "No server specified in URL.");
            // Only the two configured scheme names pass, compared without regard to case, so
            // "https" matches "HTTPS".
            if (!CodecUtilities.EqualsIgnoreCase(scheme, httpScheme) && !CodecUtilities.EqualsIgnoreCase(scheme, httpsScheme)) throw new MailException(InvalidSchemeErrorCode, "Specified URLScheme (" + scheme + ") is invalid.");

            string desc = "Sending Request: " + method + " (HTTP " + httpVersion + ") to " + GetRequestUrl();

            string viaServer = "";
            if (proxySettings.GetAutomaticDetection())
            {
                // A host on the system bypass list clears both the firewall type and any proxy
                // host, so the request goes direct.
                if (!ProxyConfiguration.IsBypassed(host, port, scheme)) ApplyProxyScheme(scheme);
                else
                {
                    if (firewall != null) firewall.SetFirewallType(0);

                    if (proxySettings.GetHost().Length > 0) proxySettings.SetHost("");
                }
            }

            bool bypassProxy = ProxyConfiguration.IsInBypassList(GetProxyExceptions(), host, port, scheme);

            if (firewall != null) firewall.SetEnabled(!bypassProxy);
            if (proxySettings != null) proxySettings.SetEnabled(!bypassProxy);

            if (proxySettings.GetHost().Length > 0 && proxySettings.ResolveAuthLevel(CodecUtilities.EqualsIgnoreCase(scheme, httpsScheme)) != ProxySslTunnel && !bypassProxy)
            {
                firewall.SetFirewallType(0);
                SetRemoteHost(proxySettings.GetHost());
                SetRemotePort(proxySettings.GetPort());
                // The password is masked with MaskPassword before it reaches the log.
                viaServer = " via proxy server '" + proxySettings.GetHost() + ":" + proxySettings.GetPort() + "' with credentials '" + proxySettings.GetUserName() + "\\"
                                + MaskPassword(proxySettings.GetPassword()) + "' (" + proxySettings.GetSchemeName() + ")";
            }
            else
            {
                SetRemoteHost(host);
                SetRemotePort(port);
            }

            if (!CodecUtilities.IsNullOrEmpty(userAgent)) firewall.SetCustomValue(userAgent);

            // Plain http selects SSL mode 3 and https selects mode 1. For a proxied request, the
            // proxy SSL level below may override either choice.
            if (CodecUtilities.EqualsIgnoreCase(scheme, httpScheme)) SetSslMode(3);
            else if (CodecUtilities.EqualsIgnoreCase(scheme, httpsScheme)) SetSslMode(1);
            else throw new MailException(InvalidSchemeErrorCode, "Specified URLScheme is invalid.");

            if (proxySettings.GetHost().Length > 0 && !bypassProxy)
            {
                switch (proxySettings.ResolveAuthLevel(CodecUtilities.EqualsIgnoreCase(scheme, httpsScheme)))
                {
                    case ProxySslAlways: SetSslMode(1); break;
                    case ProxySslNever: SetSslMode(3); break;
                    // A tunnel maps the proxy auth scheme to a firewall type and copies host, port
                    // and credentials to the firewall. Auth schemes not listed leave the type as
                    // it was set earlier. Digest also passes the request path as a custom header.
                    case ProxySslTunnel:
                        switch (proxySettings.GetAuthScheme())
                        {
                            case AuthBasic:
                            case AuthNone: firewall.SetFirewallType(1); break;
                            case AuthDigest: firewall.SetFirewallType(8); firewall.SetCustomHeader(GetPath()); break;
                            case AuthNtlm: firewall.SetFirewallType(4); break;
                            case AuthNegotiate: firewall.SetFirewallType(5); break;
                        }

                        firewall.SetHost(proxySettings.GetHost());
                        firewall.SetPort(proxySettings.GetPort());
                        firewall.SetUser(proxySettings.GetUserName());
                        firewall.SetPassword(proxySettings.GetPassword());
                        break;
                }
            }

            // Any firewall type still set at this point is what the log line reports, replacing
            // the proxy description built earlier.
            if (firewall.GetFirewallType() != 0 && !bypassProxy)
            {
                viaServer = " via proxy server '" + firewall.GetHost() + ":" + firewall.GetPort() + "' with credentials '" + firewall.GetUser() +
                        "\\" + MaskPassword(firewall.GetPassword()) + "' (" + proxySettings.GetSchemeName() + ")";
            }

            LogInfo(desc + viaServer);
        }

        /// <summary>
        /// Full header block including the request line. EncodeRequest turns it into bytes.
        /// </summary>
        public virtual string BuildRequestHeaders(string method)
        {
            return BuildRequestHeadersCore(method, true);
        }

        /// <summary>
        /// Assembles the header block in a fixed order. An optional request line comes first, then
        /// Host, the authorization headers, the Accept headers, From and User-Agent. The
        /// conditional headers, Range and Connection, cookies and subclass headers follow, then the
        /// body headers, then otherHeaders and the blank line that ends the block. Each call
        /// records the method in requestMethod and uses up any one-shot httpCookies value.
        /// </summary>
        public virtual string BuildRequestHeadersCore(string method, bool appendStatusLine)
        {
            requestMethod = method;

            // Host and the absolute request URI omit the port only when it is the default for the
            // connection's SSL mode: 80 in mode 3 and 443 otherwise. For example, https on port
            // 8443 gives "Host: host:8443".
            bool defaultPort = port == DefaultHttpPort;
            if (GetSslMode() != 3) defaultPort = port == DefaultHttpsPort;

            Support.TextBuilder sb = new Support.TextBuilder();

            if (appendStatusLine)
            {
                sb.Append(method + " ");

                // This is the same proxy test as in PrepareConnection, so the absolute form is
                // used when the connection goes to the proxy itself.
                bool bypassProxy = ProxyConfiguration.IsInBypassList(GetProxyExceptions(), host, port, scheme);
                if (proxySettings.GetHost().Length > 0 && proxySettings.ResolveAuthLevel(CodecUtilities.EqualsIgnoreCase(scheme, httpsScheme)) != ProxySslTunnel && !bypassProxy)
                {
                    sb.Append(scheme + "://" + host);
                    if (!defaultPort) sb.Append(":" + port);
                }

                if (absoluteUri) sb.Append(url);
                else sb.Append(path);

                // The negotiated version wins when it is set. After an HTTP/2 fallback it is 1.1,
                // so the line reads HTTP/1.1 even though httpVersion is 2.0.
                sb.Append(" HTTP/" + (CodecUtilities.IsNullOrEmpty(negotiatedHttpVersion) ? httpVersion : negotiatedHttpVersion) + CrLfText);
            }

            // A Host line in otherHeaders replaces the built one only when otherHeaders starts
            // with it, because only the first five characters are compared. absoluteUri also drops
            // the header.
            if (!CodecUtilities.EqualsIgnoreCase(otherHeaders.Length > 4 ? CodecUtilities.SubstringRange(otherHeaders, 0, 5) : "", "host:") && !absoluteUri)
            {
                sb.Append("Host: " + host);
                if (!defaultPort) sb.Append(":" + port);
                sb.Append(CrLfText);
            }

            if (authorization.Length > 0) sb.Append("Authorization: " + authorization + CrLfText);
            if (proxySettings.GetAuthorization().Length > 0) sb.Append("Proxy-Authorization: " + proxySettings.GetAuthorization() + CrLfText);

            if (acceptTypes.Length > 0) sb.Append("Accept: " + acceptTypes + CrLfText);
            if (allowCompression && acceptEncoding.Length > 0) sb.Append("Accept-Encoding: " + acceptEncoding + CrLfText);

            if (fromHeader.Length > 0) sb.Append("From: " + fromHeader + CrLfText);
            if (userAgent.Length > 0) sb.Append("User-Agent: " + userAgent + CrLfText);

            if (ifModifiedSince.Length > 0) sb.Append("If-Modified-Since: " + ifModifiedSince + CrLfText);
            if (referer.Length > 0) sb.Append("Referer: " + referer + CrLfText);
            if (pragma.Length > 0) sb.Append("Pragma: " + pragma + CrLfText);

            // Range is written only for 1.1 and 2.0. Under those versions, Connection: close is
            // sent unless keepAlive, persistentAuth or a proxy host is set. HTTP/1.0 instead asks
            // for Keep-Alive explicitly.
            if (httpVersion.Equals(Http11Version) || httpVersion.Equals(Http20Version))
            {
                if (rangeBytes.Length > 0) sb.Append("Range: bytes=" + rangeBytes + CrLfText);

                if (!keepAlive && !persistentAuth && proxySettings.GetHost().Length == 0) sb.Append("Connection: close\r\n");
            }
            else if (httpVersion.Equals(Http10Version))
            {
                if (keepAlive) sb.Append("Connection: Keep-Alive\r\n");
            }

            // A one-shot raw cookie string wins over the stored cookies and is cleared here.
            // Building the headers twice therefore sends it only once, unless the caller restores
            // it.
            if (httpCookies.Length > 0)
            {
                sb.Append("Cookie: ").Append(httpCookies).Append(CrLfText);
                httpCookies = "";
            }
            else if (cookies.GetCount() > 0)
            {
                sb.Append("Cookie: ").Append(GetCookie(0).ToString());
                for (int count = cookies.GetCount(), index = 1; index < count; index++) sb.Append("; ").Append(GetCookie(index).ToString());
                sb.Append(CrLfText);
            }

            // Subclass hook. Anything it appends comes before the body headers and otherHeaders.
            OnBuildHeaders(sb);

            // Body headers are considered when any body source exists or the action is POST or
            // PUT. They are never written for GET, HEAD or DELETE, even when postData is set.
            if (postData != null && postData.Length != 0 || UploadStream != null || (FileName != null && FileName.Length > 0) || pendingAction == ActionPost || pendingAction == ActionPut)
            {
                if (pendingAction != ActionGet && pendingAction != ActionHead && pendingAction != ActionDelete)
                {
                    // During the first leg of a handshake the body is held back, and
                    // Content-Length: 0 is announced.
                    if (!ShouldSendBody()) sb.Append("Content-Length: 0\r\n");
                    else
                    {
                        if (contentType.Length > 0) sb.Append("Content-Type: " + contentType + CrLfText);

                        // Chunked framing takes precedence over compression, and compression over
                        // a plain length. The plain length adds postData and the upload size, so
                        // 10 bytes of postData plus a 990-byte file give Content-Length: 1000. The
                        // compressed length comes from GetCompressedStream, which compresses the
                        // body here if that has not happened yet.
                        if (useChunkedEncoding) sb.Append("Transfer-Encoding: chunked\r\n");
                        else if (contentDecoder.IsComplete()) {
                            sb.Append("Content-encoding: gzip\r\n");
                            sb.Append("Content-Length: " + GetCompressedLength() + CrLfText);
                        }
                        else
                        {
                            sb.Append("Content-Length: " + (postData.Length + GetUploadSize()) + CrLfText);
                        }
                    }
                }
            }

            if (otherHeaders.Length > 0) sb.Append(otherHeaders);
            sb.Append(CrLfText);

            return sb.GetText();
        }

        /// <summary>
        /// Decides whether the body goes out with this request or waits for authentication. Digest
        /// sends it once a retry has happened, or when a reused digest has already produced
        /// authorization. NTLM and Negotiate send it once a challenge token is held, and Negotiate
        /// also after sending a Kerberos token. Other schemes send it at once, as do both overrides
        /// at the top.
        /// </summary>
        private bool ShouldSendBody()
        {
            if (!postDataAfterNegotiate) return true;
            if (usePlatformHttpClient) return true;

            switch (RetryCount)
            {
                case AuthDigest: return authAttempts > 0 ? true : (reuseDigest && authorization.Length > 0);
                case AuthNtlm:
                case AuthNegotiate:
                    if (RetryCount == AuthNegotiate && kerberosTokenSent) return true;
                    return authChallenge != null && authChallenge.Length > 0;
                default: return true;
            }
        }

        /// <summary>
        /// Produces the SentHeaders text with the values of listed headers replaced by "******". A
        /// first line that ends before any colon is the request line and is copied unchanged. The
        /// rest is parsed, matched by name and rebuilt as "Name: value" lines with a closing blank
        /// line. When nothing matches, or parsing throws, the original text is returned, so scrub
        /// "Authorization" masks only that value.
        /// </summary>
        private string MaskSecureHeaders(string str, string scrub)
        {
            if (CodecUtilities.IsNullOrEmpty(scrub)) return str;
            try {
                string[] header = CodecUtilities.SplitByCharsTrimmed(scrub, ",", true);
                if (header.Length == 0) return str;

                int posDelim = str.IndexOf(CrLfText, StringComparison.Ordinal);
                int posColon = str.IndexOf(":", StringComparison.Ordinal);

                string prefix = "";
                string subset = str;
                if (posDelim < posColon) {
                    prefix = CodecUtilities.SubstringRange(str, 0, posDelim + CrLfText.Length);
                    subset = CodecUtilities.SubstringFrom(str, posDelim + CrLfText.Length);
                }

                Support.ObjectList list = new Support.ObjectList();
                HeaderParser.ParseHeaderList(list, subset);

                bool found = false;

                for (int i = 0; i < list.GetCount(); i++) {
                    FtpCommand h = (FtpCommand)list.GetItem(i);
                    for (int j = 0; j < header.Length; j++) {
                        if (h.MatchesCommand(header[j])) {
                            h.SetArgument("******");
                            found = true;
                            break;
                        }
                    }
                }

                if (!found) return str;

                Support.TextBuilder rv = new Support.TextBuilder();
                rv.Append(prefix);

                for (int i = 0; i < list.GetCount(); i++) {
                    FtpCommand h = (FtpCommand)list.GetItem(i);
                    rv.Append(h.GetCommand());
                    rv.Append(": ");
                    rv.Append(h.GetArgument());
                    rv.Append(CrLfText);
                }

                rv.Append(CrLfText);
                return rv.GetText();

            } catch (Exception) {
                return str;
            }
        }

        /// <summary>
        /// Builds the HTTP/2 header list as alternating names and values, with the pseudo-headers
        /// first. The ordinary headers come from BuildRequestHeadersCore without a request line,
        /// minus Host, whose job :authority takes over. The same pairs are also written back to
        /// requestBytes as text so that SentHeaders can show them.
        /// </summary>
        private Support.ObjectList BuildHttp2Headers(string method)
        {
            Support.ObjectList ret = new Support.ObjectList();

            ret.Add(":method");
            ret.Add(method.ToUpper(CultureInfo.InvariantCulture));
            ret.Add(":scheme");
            ret.Add(scheme);
            ret.Add(":path");
            if (absoluteUri) ret.Add(url);
            else ret.Add(path);
            ret.Add(":authority");
            if (port == DefaultHttpPort) ret.Add(host);
            else ret.Add(host + ":" + port);
            foreach (string line in CodecUtilities.SplitByChars(BuildRequestHeadersCore(method, false), CrLfText))
            {
                int colon = line.IndexOf(":", StringComparison.Ordinal);
                if (colon >= 0)
                {
                    string name = CodecUtilities.SubstringRange(line, 0, colon).Trim();
                    string value = CodecUtilities.SubstringFrom(line, colon + 1).Trim();
                    if (!CodecUtilities.EqualsIgnoreCase(name, "Host"))
                    {
                        ret.Add(name);
                        ret.Add(value);
                    }
                }
            }

            string sentHeaders = "";
            for (int i = 0; i < ret.GetCount(); i += 2)
            {
                sentHeaders = sentHeaders + (string)ret.GetItem(i) + ": " + (string)ret.GetItem(i + 1) + CrLfText;
            }
            requestBytes = TextEncoder.GetBytes(sentHeaders);

            return ret;
        }

        protected internal byte[] EncodeRequest(string method)
        {
            return TextEncoder.GetBytes(BuildRequestHeaders(method));
        }

        protected internal virtual void OnBuildHeaders(Support.TextBuilder sb) {}

        /// <summary>
        /// Sends the request through System.Net.Http instead of the raw transport, with a timeout
        /// equal to the session's timeout count times TimeoutInMilliseconds. Credentials come from
        /// the raw authorization header for AuthProprietary, or from username and password when a
        /// user is set. For NTLM and Negotiate without a user, the current user's default
        /// credentials are used. The response then goes through the same ProcessHeader, buffer and
        /// file paths as the native client.
        /// </summary>
        private void SendWithPlatformClient(string verb, bool canUpload)
        {
            int timeout = GetTimeoutCount() * TimeoutInMilliseconds;

            string URL = scheme + "://" + host + ":" + port + path;

            HttpClientHandler hch = new HttpClientHandler();
            HttpClient hc = new HttpClient(hch);
            HttpRequestMessage hm = new HttpRequestMessage(new HttpMethod(verb), URL);
            bool authHeaderAdded = false;

            try
            {
                if (RetryCount == AuthProprietary)
                {
                    AuthenticationHeaderValue ahv = null;
                    if (AuthenticationHeaderValue.TryParse(authorization, out ahv))
                        hm.Headers.Authorization = ahv;
                }
                else if (!CodecUtilities.IsNullOrEmpty(GetUsername()))
                {
                    // CredentialDomain supplies the domain for the handler's credential.
                    NetworkCredential networkCredential = new NetworkCredential(GetUsername(), GetPassword(), CredentialDomain);
                    hch.Credentials = networkCredential;
                }
                else if (RetryCount == AuthNtlm || RetryCount == AuthNegotiate)
                {
                    hch.UseDefaultCredentials = true;
                }

                hch.AllowAutoRedirect = followRedirects != 0;
                hm.Headers.TransferEncodingChunked = useChunkedEncoding;
                hm.Headers.ConnectionClose = keepAlive;
                hch.PreAuthenticate = preAuthenticate;
                // Decompression is left to the handler.
                if (allowCompression) hch.AutomaticDecompression = DecompressionMethods.Deflate | DecompressionMethods.GZip;

                hc.Timeout = TimeSpan.FromMilliseconds(timeout);

                long contentLength = 0;

                // EncodeRequest uses up a one-shot httpCookies value, so it is restored before the
                // header list is built a second time on the next line.
                string pendingCookies = httpCookies;
                requestBytes = EncodeRequest(verb);
                httpCookies = pendingCookies;
                Support.ObjectList hdrs = new Support.ObjectList();
                HeaderParser.ParseHeaderList(hdrs, BuildRequestHeadersCore(verb, false));

                // Each built header either maps onto a typed HttpRequestMessage property, is
                // skipped, or is added as it is. Content-Type and Content-Length are captured for
                // the content object, because HttpClient rejects content headers in the request
                // header collection.
                foreach (FtpCommand pair in hdrs)
                {
                    string key = pair.GetCommand();
                    if (key != null)
                    {
                        bool handled = true;
                        switch (key)
                        {
                            // These headers are left to HttpClient and the handler settings above.
                            case "Connection":
                            case "Host":
                            case "Proxy-Authorization":
                            case "Transfer-Encoding":
                                break;
                            case "Authorization":
                                handled = !authHeaderAdded;
                                break;
                            case "Accept":
                                string accept = pair.GetArgument().Trim();
                                if (accept == null || accept == "") break;
                                // Each comma-separated media type is parsed separately. A
                                // malformed one makes MediaTypeWithQualityHeaderValue.Parse throw
                                // a FormatException.
                                string[] list = accept.Split(',');
                                for (int i = 0; i < list.Length; i++)
                                    hm.Headers.Accept.Add(MediaTypeWithQualityHeaderValue.Parse(list[i].Trim()));
                                break;
                            case "Content-Type":
                                contentType = pair.GetArgument();
                                break;
                            case "Content-Length":
                                // The length comes from the built header, so it covers postData
                                // plus the upload size, or is 0 when the body is held back.
                                contentLength = long.Parse(pair.GetArgument());
                                break;
                            case "If-Modified-Since":
                                hm.Headers.IfModifiedSince = new DateTimeOffset(DateTime.Parse(pair.GetArgument()));
                                break;
                            case "Referer":
                                hm.Headers.Referrer = new Uri(pair.GetArgument());
                                break;
                            case "User-Agent":
                                hm.Headers.Add(pair.GetCommand(), DefaultUserAgent);
                                break;
                            default:
                                handled = false;
                                break;
                        }
                        if (handled) continue;
                    }
                    hm.Headers.Add(pair.GetCommand(), pair.GetArgument());
                }

                // hasInputStream records whether this method owns the upload stream and must
                // dispose it in the finally block below.
                bool hasInputStream = closeStreamAfterTransfer;
                Stream postDataStream = null;
                string uploadSource = "";

                ContentBuffer postDataMemWrapper = new ContentBuffer();
                StreamContent postDataContent = null;

                // For POST and PUT, the content is postData followed by the upload stream or, when
                // there is none, the attached file. The progress totals and BytesTransferred are
                // set from their lengths before sending.
                if (canUpload)
                {
                    postDataStream = Support.StreamAdapter.ToStream(UploadStream);
                    uploadSource = "UploadStream";

                    if (postDataStream == null && FileName != null && FileName.Length > 0)
                    {
                        try
                        {
                            postDataStream = Support.FilePath.OpenStream(FileName, FileMode.Open, FileAccess.Read, FileShare.Read);
                            uploadSource = "AttachedFile";
                            hasInputStream = true;
                        }
                        catch (IOException e) { throw new MailException(e, ProtocolErrorCode, "Cannot open AttachedFile: " + MailException.GetMessageText(e)); }
                    }

                    BytesTransferred = 0;
                    ProgressTrackers[DirectionUpload].Total = 0;
                    if (postData != null)
                        ProgressTrackers[DirectionUpload].Total += postData.Length;
                    if (postDataStream != null)
                        ProgressTrackers[DirectionUpload].Total += postDataStream.Length;

                    if (postData != null)
                    {
                        postDataMemWrapper.AddPart(new MemoryStream(postData));
                        BytesTransferred += postData.Length;
                        if (transferredRequestBuffer != null)
                            transferredRequestBuffer.Append(postData, 0, postData.Length);
                    }
                    if (postDataStream != null)
                    {
                        // When the request is being captured, the stream is read fully into memory
                        // so the same bytes can be both recorded and sent. An owned original is
                        // disposed, and the memory copy takes its place.
                        if (transferredRequestBuffer != null)
                        {
                            MemoryStream ms = new MemoryStream();
                            byte[] a = new byte[4096];
                            int r = 0;
                            while ((r = postDataStream.Read(a, 0, a.Length)) > 0) {
                                transferredRequestBuffer.Append(a, 0, r);
                                ms.Write(a, 0, r);
                            }
                            if (hasInputStream) postDataStream.Dispose();
                            postDataStream = ms;
                            hasInputStream = false;
                        }
                        postDataMemWrapper.AddPart(postDataStream);
                        BytesTransferred += postDataStream.Length;
                    }

                    postDataContent = new StreamContent(postDataMemWrapper);
                    if (contentType != null && contentType != "")
                        postDataContent.Headers.Add("Content-Type", contentType);
                    postDataContent.Headers.Add("Content-Length", contentLength.ToString());

                    hm.Content = postDataContent;
                }

                try
                {
                    Task<HttpResponseMessage> getTask = hc.SendAsync(hm);
                    // Task.Wait wraps failures in AggregateException, so the inner exception is
                    // rethrown to keep the real cause.
                    try { getTask.Wait(timeout); } catch (Exception gex) { throw gex.InnerException; }
                    HttpResponseMessage resp = getTask.Result;

                    int intStatus = 0;
                    string reasonText = "";

                    using (resp)
                    {
                        intStatus = (int)resp.StatusCode;
                        reasonText = resp.ReasonPhrase;

                        // The status line is rebuilt from the configured httpVersion and the
                        // numeric status, so GetStatusCode can parse it as it does a native
                        // response.
                        FireStatus(GetHttpVersion(), intStatus, reasonText);
                        statusLine = "HTTP/" + GetHttpVersion() + " " + intStatus + " " + reasonText;

                        hdrs.Clear();
                        transferredHeaders.Clear();
                        // A header with several values is split, so each value goes through
                        // ProcessHeader and is logged as its own line.
                        foreach (KeyValuePair<string, IEnumerable<string>> respHdr in resp.Headers)
                        {
                            string hname = respHdr.Key;
                            foreach (string hval in respHdr.Value)
                            {
                                transferredHeaders.Append(CodecUtilities.EncodeWithCharset(hname + ": " + hval + CrLfText, TextEncoder.EncodingName()));
                                ProcessHeader(hname, hval);
                            }
                        }

                        // The finally block below runs CheckResponseStatus even after a read
                        // failure, so a non-2xx status raises its own error.
                        try
                        {
                            try
                            {
                                Task<Stream> resultTask = resp.Content.ReadAsStreamAsync();
                                resultTask.Wait(timeout);
                                using (Stream resultStream = resultTask.Result)
                                {
                                    CloseOutputs();
                                    transferredData.Clear();

                                    // Same destination rule as the native path. A configured
                                    // target gets file mode, and the file is opened at the append
                                    // offset. Otherwise the body is buffered.
                                    if (HasTarget())
                                    {
                                        bodyMode = BodyModeFile;
                                        if (FilePath != null && FilePath.Length > 0)
                                        {
                                            OpenLocalFile(GetLocalFileSize());
                                        }
                                    }
                                    else
                                    {
                                        bodyMode = BodyModeBuffer;
                                    }

                                    int r = 0;
                                    byte[] a = new byte[4096];
                                    while ((r = resultStream.Read(a, 0, a.Length)) > 0)
                                    {
                                        bytesReceived += r;
                                        totalBytesReceived += r;
                                        if (bodyMode == BodyModeBuffer)
                                        {
                                            // With a limit, only the room left is kept. A limit of
                                            // 10000 with 9000 bytes stored and 4096 read keeps
                                            // 1000 bytes, and the Transfer event carries the same
                                            // 1000.
                                            if (transferredDataLimit > 0)
                                            {
                                                r = Math.Min(r, (int)(transferredDataLimit - transferredData.GetLength()));
                                            }
                                            if (r > 0)
                                            {
                                                transferredData.Append(a, 0, r);
                                            }
                                            OnData(DirectionDownload, bytesReceived, CodecUtilities.SliceBytes(a, 0, r));
                                        }
                                        else if (bodyMode == BodyModeFile)
                                        {
                                            // A failed file write switches to BodyModeNone, so the
                                            // rest of the body is read but discarded. The error
                                            // goes to KeepError and ReportInboundError.
                                            try
                                            {
                                                WriteChunkTo(a, 0, r, EmptyBytes.NoBytes);
                                                OnData(DirectionDownload, bytesReceived, EmptyBytes.NoBytes);
                                            }
                                            catch (MailException e)
                                            {
                                                bodyMode = BodyModeNone;
                                                KeepError(e);
                                                ReportInboundError(e);
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception ex) { throw new MailException(ex, ProtocolErrorCode, "HTTP protocol error. Cannot read reply: " + MailException.GetMessageText(ex)); }
                        }
                        finally { CheckResponseStatus(); }
                    }
                }
                catch (IOException e) { throw new MailException(e, ProtocolErrorCode, "Cannot upload " + uploadSource + ": " + MailException.GetMessageText(e)); }
                finally
                {
                    // Owned input streams and the content object are released whether or not the
                    // send succeeded. The client, handler and message are released in the outer
                    // finally.
                    if (hasInputStream && postDataStream != null) postDataStream.Dispose();
                    if (postDataContent != null) postDataContent.Dispose();
                }
            }
            finally
            {
                hc.Dispose();
                hch.Dispose();
                hm.Dispose();
            }
        }

        /// <summary>
        /// Completion callback that sets the flag on the FlagHolder passed as the async state.
        /// </summary>
        private void OnAsyncComplete(IAsyncResult e)
        {
            FlagHolder o = (e.AsyncState as FlagHolder);
            o.Flag = true;
        }

        /// <summary>
        /// Entry point for one request. It resets negotiatedHttpVersion to the requested version,
        /// clears the stored ALPN result when a new connection will be made, and dispatches to the
        /// HTTP/2 or HTTP/1 sender.
        /// </summary>
        protected internal void ExecuteRequest(string method, bool canUpload)
        {
            ValidateHttpVersion(httpVersion);
            LogDebug("HTTP Method: " + method, LogCategoryInfo);
            LogDebug("HTTP Version: " + httpVersion, LogCategoryInfo);
            negotiatedHttpVersion = httpVersion;
            if (!IsConnected2()) StoreNegotiatedAlpn("");
            LogData("UsePlatformHTTPClient: " + usePlatformHttpClient.ToString(), LogCategoryInfo);
            LogData("UseInternalSecurityAPI: " + UsesInternalProvider().ToString(), LogCategoryInfo);
            if (httpVersion.Equals(Http20Version)) SendHttp2Request(method, canUpload);
            else SendHttp1Request(method, canUpload);
        }

        /// <summary>
        /// Sends one HTTP/1.x request and reads its response. It clears the response state, then
        /// prepares and opens the connection, then sends the headers and the body. ReceiveResponse
        /// reads the response last and runs even when sending failed.
        /// </summary>
        protected internal void SendHttp1Request(string method, bool canUpload)
        {
            ProgressTrackers[DirectionDownload].Total = 0;
            statusLine = "";
            wwwAuthenticate = "";
            proxyAuthenticate = "";
            responseHeaders.Clear();
            transferredHeaders.Clear();

            if (!IsConnected2()) PrepareConnection(method);
            else LogInfo("Already Connected. Sending Request: " + method + " (HTTP " + httpVersion + ") to " + GetRequestUrl());

            // PrepareConnection logged the action's verb. From here on, a configured httpMethod
            // replaces it.
            if (httpMethod.Length > 0) method = httpMethod;

            // The platform client sends and reads everything itself, so the native transport is
            // not used for this request.
            if (usePlatformHttpClient)
            {
                interrupted = false;
                SendWithPlatformClient(method, canUpload);
                return;
            }

            if (!IsConnected2())
            {
                Disconnect2();
                LogData("Remote Host IP: " + GetRemoteHostIp(), LogCategoryInfo);
            }

            // The headers are built after the connection is prepared, because the default-port
            // test in BuildRequestHeadersCore depends on the SSL mode chosen there.
            string headers = BuildRequestHeaders(method);
            requestBytes = TextEncoder.GetBytes(headers);

            LogData("Sending Headers", LogCategoryInfo);
            // Header text reaches the log only at level 3, after passing through TransformHeaders,
            // which subclasses may override.
            if (logLevel >= 3)
            {
                headers = TransformHeaders(headers);
                LogData(headers, LogCategoryRequestHeaders);
            }

            // A send failure is held rather than thrown so that the response is still read. A
            // server that answers before the body is complete can then have its status judged.
            Exception error = null;
            try
            {
                SendData(requestBytes, 1);

                // The pending flag stays set for the whole chunked upload and is cleared in the
                // finally block.
                if (useChunkedEncoding)
                {
                    SetSslPendingFlag(true);
                }

                long contentLength = 0;
                // The upload length stays zero while the body is held back for a handshake, so no
                // body is sent in that pass.
                if (canUpload && ShouldSendBody())
                {
                    if (contentDecoder.IsComplete()) contentLength = GetCompressedLength();
                    else
                        contentLength = GetUploadSize() + postData.Length;
                }

                // A body is sent when it has a length or when chunked framing was actually
                // announced in the headers. Neither is true during a held-back handshake leg.
                if (contentLength > 0 || (useChunkedEncoding && headers.Contains(ChunkedHeader)))
                {
                    LogDebug("Upload Size: " + contentLength, LogCategoryInfo);
                    ProgressTrackers[DirectionUpload].Total = contentLength;
                    BytesTransferred = 0;
                    if (redirectLocation.Length == 0 || alwaysFireStartTransfer) OnProgress(DirectionUpload);

                    // A compressed body replaces postData, the stream and the file together,
                    // because all three were compressed into one gzip stream.
                    if (contentDecoder.IsComplete()) { SendBody(GetCompressedStream(), "DeflateStream", true); }
                    else
                    {
                        if (postData.Length != 0)
                        {
                            LogDebug("Preparing PostData", LogCategoryInfo);
                            SendBody(new Support.ByteArrayStream(postData), "PostData", true);
                        }

                        // postData always goes first. Then comes the upload stream if one is set,
                        // otherwise the attached file, each closed after sending when it is owned.
                        if (UploadStream != null)
                        {
                            SendBody(UploadStream, "UploadStream", closeStreamAfterTransfer);
                            if (closeStreamAfterTransfer) UploadStream = null;
                        }
                        else if (FileName != null && FileName.Length > 0)
                        {
                            try { SendBody(Support.StreamAdapter.FromStream(new Support.BufferedReadStream(Support.StreamAdapter.ToStream(new Support.FileReadStream(FileName)))), "AttachedFile", true); }
                            catch (IOException e) { throw new MailException(e, ProtocolErrorCode, "Cannot open AttachedFile: " + MailException.GetMessageText(e)); }
                        }
                    }

                    // The zero-size chunk ends the chunked body.
                    if (useChunkedEncoding)
                    {
                        SendText("0\r\n\r\n", 1);
                        LogDebug("Sending Chunk: 0\r\n\r\n", LogCategoryInfo);
                    }

                    if (redirectLocation.Length == 0 || alwaysFireStartTransfer) OnFinished(DirectionUpload);
                }
                else if (alwaysFireStartTransfer)
                {
                    OnProgress(DirectionUpload);
                    OnFinished(DirectionUpload);
                }

                LogDebug("Request Sent", LogCategoryInfo);
            }
            catch (Exception e) { error = e; }
            finally { ReceiveResponse(error); SetSslPendingFlag(false); }

            if (error != null) throw new MailException(error);
        }

        /// <summary>
        /// Sends one request over HTTP/2, and falls back to SendHttp1Request when ALPN did not
        /// select h2 and fallback is allowed. After the connection preface and the headers, any
        /// body goes out as DATA frames that end with an empty end-of-stream frame. The response
        /// arrives through HandleEvent until the end of the stream is reported.
        /// </summary>
        protected internal void SendHttp2Request(string method, bool canUpload)
        {
            responseHeaders.Clear();
            transferredHeaders.Clear();

            if (!IsConnected2()) PrepareConnection(method);
            else LogInfo("Already Connected. Sending Request: " + method + " (HTTP " + httpVersion + ") to " + GetRequestUrl());

            if (httpMethod.Length > 0) method = httpMethod;
            if (!IsConnected2())
            {
                // Bit 4 of OptionFlags is set only while the connection is being opened, and the
                // finally block removes it.
                OptionFlags |= 4;
                try
                {
                    Disconnect2();
                    LogData("Remote Host IP: " + GetRemoteHostIp(), LogCategoryInfo);
                    // When a new connection is opened, the HTTP/2 state is reset only if keepAlive
                    // is on.
                    if (keepAlive) http2.Reset();
                }
                finally { OptionFlags &= ~4; }
            }

            // h2 counts as selected when it appears in the comma-separated ALPN result, as in
            // "h2,http/1.1". Without TLS, h2 is assumed only when allowPlainTextHttp2 is set.
            bool supportsAlpnH2 = false;
            if (NegotiatedAlpn().Length > 0)
            {
                LogDebug("Received ALPN: " + NegotiatedAlpn(), LogCategoryInfo);
                foreach (string protocol in CodecUtilities.SplitByChars(NegotiatedAlpn(), ","))
                {
                    if (protocol.Equals("h2"))
                    {
                        supportsAlpnH2 = true;
                        break;
                    }
                }
            }
            else if (allowPlainTextHttp2 && !IsSslEnabled())
            {
                supportsAlpnH2 = true;
            }

            // Over TLS without h2, the request drops to HTTP/1.1. negotiatedHttpVersion is lowered
            // first, so RaiseDataIn uses the HTTP/1 parser and the request line says 1.1. Without
            // TLS the request fails instead.
            if (!supportsAlpnH2)
            {
                if (!allowHttpFallback) throw new MailException(Http2FallbackErrorCode, "Server does not support HTTP/2 and AllowHTTPFallback is False.");
                else
                {
                    if (IsSslEnabled())
                    {
                        FireSSLStatus("Server does not support ALPN protocol h2. Falling back to HTTP/1.1");
                    }
                    else throw new MailException(Http2FallbackErrorCode, "Plaintext URLs are not supported over HTTP/2.");

                    negotiatedHttpVersion = Http11Version;
                    SendHttp1Request(method, canUpload);
                    return;
                }
            }

            // Frames are binary, so line-by-line reading is turned off and no line delimiter is
            // set.
            SetSingleLineMode(false);

            SetCustomData(EmptyBytes.NoBytes);
            bool hasBody = false;
            try
            {
                // The connection preface goes out once per connection.
                if (!http2.IsSettingsSent()) http2.SendConnectionPreface();

                if (useChunkedEncoding)
                {
                    SetSslPendingFlag(true);
                }

                long contentLength = 0;
                // Unlike HTTP/1, this path has no compressed body. The length is postData plus the
                // upload size.
                if (canUpload && ShouldSendBody()) contentLength = GetUploadSize() + postData.Length;

                Support.ObjectList headers = BuildHttp2Headers(method);

                // END_STREAM is sent with the headers only when no body follows
                http2.OpenStream(headers, contentLength == 0 && !(useChunkedEncoding && UploadStream != null));

                // hasBody also controls the end-of-upload event in the finally block below.
                hasBody = (contentLength > 0 || (useChunkedEncoding && UploadStream != null));

                if (hasBody)
                {
                    LogDebug("Upload Size: " + contentLength, LogCategoryInfo);
                    ProgressTrackers[DirectionUpload].Total = contentLength;
                    BytesTransferred = 0;
                    if (redirectLocation.Length == 0 || alwaysFireStartTransfer) OnProgress(DirectionUpload);

                    if (postData.Length != 0)
                    {
                        LogDebug("Preparing PostData", LogCategoryInfo);
                        SendHttp2Body(new Support.ByteArrayStream(postData), "PostData", true);
                    }

                    if (UploadStream != null)
                    {
                        SendHttp2Body(UploadStream, "UploadStream", closeStreamAfterTransfer);
                        if (closeStreamAfterTransfer) UploadStream = null;
                    }
                    else if (FileName != null && FileName.Length > 0)
                    {
                        try { SendHttp2Body(Support.StreamAdapter.FromStream(new Support.BufferedReadStream(Support.StreamAdapter.ToStream(new Support.FileReadStream(FileName)))), "AttachedFile", true); }
                        catch (IOException e) { throw new MailException(e, ProtocolErrorCode, "Cannot open AttachedFile: " + MailException.GetMessageText(e)); }
                    }

                    // An empty DATA frame with the end flag closes the request side of the stream.
                    http2.WriteStreamData(null, 0, 0, true);
                }
                else if (alwaysFireStartTransfer)
                {
                    OnProgress(DirectionUpload);
                }

                LogDebug("Request Sent", LogCategoryInfo);

                // Reading starts only after the request is fully sent. The loop then polls until
                // HandleEvent kind 3 sets StateStreamComplete or the connection drops.
                SetAutoRead(true);

                while (IsConnected2() && responseState != StateStreamComplete) ProcessPending();

            }
            catch (Exception e)
            {
                // A failed exchange clears the HTTP/2 state before the error is wrapped and
                // rethrown.
                http2.ResetState();
                throw new MailException(e);
            }
            try
            {
                http2.FlushActiveStream();
                // Without keep-alive, the HTTP/2 connection state is reset after each request.
                if (!keepAlive)
                    http2.Reset();
                CheckResponseStatus();
            }
            finally
            {
                // && binds before ||, so the end-of-upload event fires when a body was sent and no
                // redirect is pending, or whenever alwaysFireStartTransfer is set.
                if (hasBody && redirectLocation.Length == 0 || alwaysFireStartTransfer) OnFinished(DirectionUpload);
            }
        }

        /// <summary>
        /// Copies a body stream to the transport. With chunked encoding, each read becomes one
        /// chunk: a hex size line, the data and a CRLF. A full 16384-byte buffer therefore goes out
        /// as "4000\r\n", the bytes, then "\r\n". Any failure is rethrown as ProtocolErrorCode
        /// naming the source, and the stream is closed afterwards only when cleanup is true.
        /// </summary>
        private void SendBody(Support.StreamAdapter stream, string streamName, bool cleanup)
        {
            try
            {
                int count = 0;
                byte[] buffer = null;
                // A chunkSize of zero or less falls back to 8192-byte reads, as do all uploads
                // without chunked encoding.
                if (useChunkedEncoding && chunkSize > 0) buffer = new byte[chunkSize];
                else buffer = new byte[8192];
                LogDebug("Sending Body", LogCategoryInfo);
                while ((count = stream.ReadBytes(buffer, 0, buffer.Length)) > 0)
                {
                    if (useChunkedEncoding)
                    {
                        if (logLevel >= 3) LogData(CodecUtilities.FormatHexUpper(count) + CrLfText, LogCategoryRequestBody);
                        SendText(CodecUtilities.FormatHexUpper(count) + CrLfText, 1);
                    }
                    if (logLevel >= 3) LogData(CodecUtilities.DecodeUtf8Segment(buffer, 0, count), LogCategoryRequestBody);
                    SendFrame(buffer, 0, count, 2);
                    if (useChunkedEncoding)
                    {
                        if (logLevel >= 3) LogData(CrLfText, LogCategoryRequestBody);
                        SendData(EmptyBytes.CrLfBytes, 1);
                    }
                }
            }
            catch (Exception e)
            {
                string message = "Cannot upload " + streamName + ": " + MailException.GetMessageText(e);
                throw new MailException(e, ProtocolErrorCode, message);
            }
            finally
            {
                if (cleanup)
                {
                    try { stream.CloseAdapter(); } catch (IOException) { }
                }
            }
        }

        /// <summary>
        /// HTTP/2 version of SendBody. Reads are sized to the connection's maximum frame size so
        /// that each read fits one DATA frame, and the end-of-stream flag is left to the caller.
        /// </summary>
        private void SendHttp2Body(Support.StreamAdapter stream, string streamName, bool cleanup)
        {
            try
            {
                LogDebug("Sending Body", LogCategoryInfo);
                int count = 0;
                byte[] buffer = new byte[http2.GetMaxFrameSize()];
                while ((count = stream.ReadBytes(buffer, 0, buffer.Length)) > 0)
                {
                    if (logLevel >= 3) LogData(CodecUtilities.DecodeUtf8TrimNull(CodecUtilities.TransformBytesCore(8, buffer, 0, count, true)), LogCategoryRequestBody);
                    http2.WriteStreamData(buffer, 0, count, false);
                }
            }
            catch (Exception e)
            {
                string message = "Cannot upload " + streamName + ": " + MailException.GetMessageText(e);
                throw new MailException(e, ProtocolErrorCode, message);
            }
            finally
            {
                if (cleanup)
                {
                    try { stream.CloseAdapter(); } catch (IOException) { }
                }
            }
        }

        /// <summary>
        /// Returns the second whitespace-separated token of a status line, so "HTTP/1.1 404 Not
        /// Found" gives "404". When the tokens cannot be read, it raises StatusLineErrorCode
        /// quoting the line.
        /// </summary>
        protected internal string GetStatusCode(string line)
        {
            try
            {
                Support.StringTokenizer tokens = new Support.StringTokenizer(line);
                tokens.NextToken();
                return tokens.NextToken();
            }
            catch (Exception)
            {
                string message = "Http protocol error. Cannot parse status line";
                if (line != null) message = message + " \"" + line + "\"";
                message += ".";
                throw new MailException(StatusLineErrorCode, message);
            }
        }

        /// <summary>
        /// Returns the text after the status code and one space, so "HTTP/1.1 404 Not Found" gives
        /// "Not Found". Any parse failure yields an empty string rather than an error.
        /// </summary>
        protected internal string GetStatusReason(string line)
        {
            try
            {
                Support.StringTokenizer tokens = new Support.StringTokenizer(line);
                tokens.NextToken();
                string code = tokens.NextToken();
                return CodecUtilities.SubstringFrom(line, line.IndexOf(code, StringComparison.Ordinal) + code.Length + 1);
            }
            catch (Exception)
            {
                return "";
            }
        }

        protected internal int GetResponseState()
        {
            return responseState;
        }

        protected internal int GetChunkState()
        {
            return chunkState;
        }

        /// <summary>
        /// True only for a parsable 2xx status. An empty or malformed status line counts as
        /// failure.
        /// </summary>
        protected internal bool IsSuccessStatus()
        {
            try
            {
                return GetStatusCode(statusLine).StartsWith("2", StringComparison.Ordinal);
            }
            catch (MailException)
            {
                return false;
            }
        }

        protected internal bool HasNoRemainingBytes()
        {
            return remainingBytes == 0L;
        }

        /// <summary>
        /// Hook applied to header text and to the Authorization value before they are logged. The
        /// base version returns them unchanged.
        /// </summary>
        protected internal virtual string TransformHeaders(string e)
        {
            return e;
        }

        /// <summary>
        /// Reads one HTTP/1 response after the request is sent. Status lines are read in line mode,
        /// and the headers and body then arrive through RaiseDataIn while this method polls. A
        /// blank line after a 1xx status puts responseState back to StateStatusLine, so the outer
        /// loop reads the next status line, as with "100 Continue" followed by "200 OK".
        /// </summary>
        private void ReceiveResponse(Exception error)
        {
            try
            {
                transport.SetAutoReconnect(true);
                responseState = StateStatusLine;
                SetReadMode(true, 0);
                while (IsConnected2() && responseState == StateStatusLine)
                {
                    LogDebug("Response Received", LogCategoryInfo);
                    statusLine = ReadCore(0, GetHttpErrorEncoding());
                    try
                    {
                        string code = GetStatusCode(statusLine);
                        string reason = GetStatusReason(statusLine);
                        FireStatus(GetHttpVersion(), int.Parse(code.Trim()), reason);
                        LogDebug("Status Line: " + statusLine, LogCategoryInfo);
                    }
                    catch (Exception)
                    {
                        responseState = StateBody;
                        bodyMode = BodyModeBuffer;
                        SetSingleLineMode(false);
                        RaiseDataIn(CodecUtilities.EncodeWithCharset(statusLine + CrLfText, GetHttpErrorEncoding()), false);
                        SetCustomData(EmptyBytes.NoBytes);
                        SetAutoRead(true);
                        while (IsConnected2() && responseState == StateBody) ProcessPending();
                        throw new MailException(StatusLineErrorCode, "Http protocol error. Cannot parse response code in \"" + receivedData + "\".");
                    }
                    statusLine = receivedData;
                    // Headers from an interim response are discarded here when the next status
                    // line arrives.
                    transferredHeaders.Clear();
                    responseHeaders.Clear();
                    responseState = StateHeaders;
                    SetAutoRead(true);
                    while (IsConnected2() && responseState == StateHeaders) ProcessPending();
                }

                // A background error from header processing is raised here unless a send error is
                // already waiting to be reported.
                if (error == null && BackgroundError != null) throw BackgroundError;

                // A HEAD response is finished once its headers are read, even if they announce a
                // body.
                while (IsConnected2())
                {
                    if (responseState == StateComplete || pendingAction == ActionHead && responseState == StateBody) break;
                    ProcessPending();
                }

                // A connection that closes early is an error only when a length was promised:
                // inside a chunk, or with Content-Length bytes still outstanding. A body with
                // neither ends when the connection closes.
                if (responseState != StateComplete && (pendingAction != ActionHead || responseState != StateBody))
                {
                    if (chunkState == TransferModeChunkData || chunkState == TransferModeChunkHeader)
                        throw new MailException(ChunkedDataErrorCode, "Connection was closed before all chunked data was received. Chunked data is incomplete.");
                    if (chunkState == TransferModeContentLength && remainingBytes > 0)
                        throw new MailException(IncompleteDataErrorCode, "Connection was closed before all data was received. Http response data is incomplete.");
                }

                LogDebug("Transfer Complete", LogCategoryInfo);
                LogInfo("Response: " + statusLine + ", " + bytesReceived + " Bytes Transferred");
                // The send error surfaces only when no status line arrived. Otherwise the response
                // status is checked instead.
                if (error != null && CodecUtilities.IsNullOrEmpty(statusLine)) throw new MailException(error);
                CheckResponseStatus();
            }
            finally
            {
                SetAutoRead(false);
                transport.SetAutoReconnect(false);
                // A 401 or 407 reports the end of the download here in the finally block, so it is
                // reported even when CheckResponseStatus has just thrown.
                int status = -1;
                try { status = int.Parse(GetStatusCode(statusLine).Trim()); } catch (Exception) { }
                if (status == 401 || status == 407)
                {
                    if (redirectLocation.Length == 0) OnFinished(DirectionDownload);
                }
            }
            if (redirectLocation.Length == 0) OnFinished(DirectionDownload);
        }

        /// <summary>
        /// Throws for responses the caller must not treat as success. The checks run in order: a
        /// challenge the configured scheme cannot answer, a Range request not answered with 206,
        /// then any status other than 2xx or 101. Before throwing for a failing status it prepares
        /// the next pass. A 304 or 305 cancels a redirect for GET and HEAD, and a 303, or a 302
        /// with getOn302Redirect, turns the action into a GET without a body.
        /// </summary>
        private void CheckResponseStatus()
        {
            string status = GetStatusCode(statusLine);
            if (wwwAuthenticate.Length > 0 && RetryCount == AuthNone)
                throw new MailException(AuthRequiredErrorCode, "Server requires authentication and AuthScheme was set to authNone.");
            if (proxyAuthenticate.Length > 0 && proxySettings.GetAuthScheme() == AuthNone)
                throw new MailException(AuthRequiredErrorCode, "Server requires proxy authentication and proxy AuthScheme was set to authNone.");
            if (rangeBytes.Length > 0 && !status.Equals("206"))
            {
                string message = "HTTP protocol error. " + status + " " + GetStatusReason(statusLine);
                throw new MailException(ProtocolErrorCode, message);
            }
            if (!status.StartsWith("2", StringComparison.Ordinal) && !status.Equals("101"))
            {
                if (pendingAction == ActionGet || pendingAction == ActionHead)
                {
                    if (status.Equals("304") || status.Equals("305")) redirectLocation = "";
                }
                // && binds before ||, so a 303 always switches to GET, while a 302 does so only
                // with getOn302Redirect.
                if (status.Equals("303") || status.Equals("302") && getOn302Redirect)
                {
                    pendingAction = ActionGet;
                    postData = EmptyBytes.NoBytes;
                    if (closeStreamAfterTransfer && UploadStream != null)
                    {
                        try { UploadStream.CloseAdapter(); } catch (IOException) { }
                    }
                    UploadStream = null;
                }
                // The message is the status line after its first space, so "HTTP/1.1 500 Internal
                // Server Error" becomes "HTTP protocol error. 500 Internal Server Error.", and a
                // 407 is raised with ProxyErrorCode.
                string error = "HTTP protocol error. " + CodecUtilities.SubstringFrom(statusLine, statusLine.IndexOf(' ') + 1) + ".";
                if (status.Equals("407")) throw new MailException(ProxyErrorCode, "Proxy error: " + error);
                throw new MailException(ProtocolErrorCode, error);
            }
        }

        /// <summary>
        /// Parses a Content-Length (radix 10) or a chunk size (radix 16) and rejects negatives.
        /// "1a" in radix 16 gives 26, while "ffffffffffffffff" parses to -1 and is rejected. Any
        /// failure becomes ProtocolErrorCode quoting the text.
        /// </summary>
        private long ParseLength(string text, int radix)
        {
            try
            {
                long value = radix != 10 ? Convert.ToInt64(text, radix) : long.Parse(text);
                if (value >= 0L) return value;
            }
            catch (Exception) { }
            string message = "HTTP protocol error. Value " + text + " not valid.";
            throw new MailException(ProtocolErrorCode, message);
        }

        /// <summary>
        /// Sets persistentAuth for any challenge. For NTLM and Negotiate, it also splits the header
        /// into package and token: "NTLM TOKEN" gives authPackage "NTLM" and authChallenge "TOKEN".
        /// A bare "Negotiate" leaves authChallenge empty, so the next request starts the handshake.
        /// For a Basic challenge, setting persistentAuth is all it does.
        /// </summary>
        private void ParseAuthChallenge(string challenge)
        {
            if (challenge.Length == 0) return;
            persistentAuth = true;
            string lower = challenge.ToLower(CultureInfo.InvariantCulture);
            if (lower.StartsWith("ntlm", StringComparison.Ordinal) || lower.StartsWith("negotiate", StringComparison.Ordinal))
            {
                Support.StringTokenizer tokens = new Support.StringTokenizer(challenge);
                authPackage = tokens.NextToken();
                if (tokens.HasMoreTokens())
                {
                    authChallenge = tokens.NextToken();
                    return;
                }
                authChallenge = "";
            }
        }

        /// <summary>
        /// Interprets one response header for every path: HTTP/1 lines, HTTP/2 pairs and
        /// platform-client headers. The header is recorded first. The name is then lower-cased and
        /// matched by prefix, so only the first matching branch applies.
        /// </summary>
        private void ProcessHeader(string name, string value)
        {
            AddResponseHeader(name, value);
            name = name.ToLower(CultureInfo.InvariantCulture);
            // HTTP/2 delivers the status as a pseudo-header. A status line is built from it so
            // that the HTTP/1 parsing helpers keep working.
            if (name.Equals(":status"))
            {
                int status = int.Parse(value.Trim());
                string reason = Http2Stream._4zc(status);
                statusLine = "HTTP/" + GetHttpVersion() + " " + value + " " + reason;
                FireStatus(GetHttpVersion(), status, reason);
                return;
            }
            // Location is kept only when redirects are enabled and the status already read is 3xx.
            if (name.StartsWith("location", StringComparison.Ordinal) && followRedirects != 0)
            {
                try
                {
                    if (GetStatusCode(statusLine).StartsWith("3", StringComparison.Ordinal)) redirectLocation = value;
                }
                catch (MailException) { }
            }
            else if (name.StartsWith("www-authenticate", StringComparison.Ordinal))
            {
                // Each challenge header is tested against the configured scheme in the order
                // Basic, Digest, NTLM, Negotiate, and a later matching header overwrites an
                // earlier one. Matching is by substring, so under AuthAuto the value "Negotiate,
                // NTLM" is handled as NTLM, because NTLM is tested first.
                string lower = value.ToLower(CultureInfo.InvariantCulture);
                if ((RetryCount == AuthAuto || RetryCount == AuthBasic) && lower.IndexOf("basic", StringComparison.Ordinal) > -1)
                {
                    wwwAuthenticate = value;
                    ParseAuthChallenge(wwwAuthenticate);
                    return;
                }
                if ((RetryCount == AuthAuto || RetryCount == AuthDigest) && lower.IndexOf("digest", StringComparison.Ordinal) > -1)
                {
                    wwwAuthenticate = value;
                    digest.ParseChallenge(wwwAuthenticate);
                    return;
                }
                if ((RetryCount == AuthAuto || RetryCount == AuthNtlm) && lower.IndexOf("ntlm", StringComparison.Ordinal) > -1)
                {
                    wwwAuthenticate = value;
                    ParseAuthChallenge(wwwAuthenticate);
                    return;
                }
                if ((RetryCount == AuthAuto || RetryCount == AuthNegotiate) && lower.IndexOf("negotiate", StringComparison.Ordinal) > -1)
                {
                    wwwAuthenticate = value;
                    ParseAuthChallenge(wwwAuthenticate);
                    return;
                }
                // NTLM fallback applies only while no challenge has been stored yet. It discards a
                // Negotiate header that was already computed, so ComputeAuthorization builds an
                // NTLM one.
                if (allowNtlmFallback && RetryCount == AuthNegotiate && CodecUtilities.IsNullOrEmpty(wwwAuthenticate) && lower.IndexOf("ntlm", StringComparison.Ordinal) > -1)
                {
                    wwwAuthenticate = value;
                    if (authorization.ToLower(CultureInfo.InvariantCulture).StartsWith("negotiate", StringComparison.Ordinal)) authorization = "";
                    ParseAuthChallenge(wwwAuthenticate);
                    return;
                }
            }
            else if (name.StartsWith("proxy-authenticate", StringComparison.Ordinal))
            {
                // Proxy challenges follow the same pattern. A proxy scheme of AuthOAuth accepts
                // any of the three, and AuthNtlm accepts both NTLM and Negotiate challenges.
                int proxyScheme = proxySettings.GetAuthScheme();
                string lower = value.ToLower(CultureInfo.InvariantCulture);
                if ((proxyScheme == AuthOAuth || proxyScheme == AuthBasic) && lower.IndexOf("basic", StringComparison.Ordinal) > -1)
                {
                    proxyAuthenticate = value;
                    ParseAuthChallenge(proxyAuthenticate);
                    return;
                }
                if ((proxyScheme == AuthOAuth || proxyScheme == AuthDigest) && lower.IndexOf("digest", StringComparison.Ordinal) > -1)
                {
                    proxyAuthenticate = value;
                    proxyDigest.ParseChallenge(proxyAuthenticate);
                    return;
                }
                if ((proxyScheme == AuthOAuth || proxyScheme == AuthNtlm) && (lower.IndexOf("ntlm", StringComparison.Ordinal) > -1 || lower.IndexOf("negotiate", StringComparison.Ordinal) > -1))
                {
                    proxyAuthenticate = value;
                    ParseAuthChallenge(proxyAuthenticate);
                    return;
                }
            }
            else if (allowCompression && name.StartsWith("content-encoding", StringComparison.Ordinal))
            {
                string lower = value.ToLower(CultureInfo.InvariantCulture);
                if (lower.IndexOf("gzip", StringComparison.Ordinal) > -1)
                {
                    contentDecoder.BeginEncoding("gzip");
                    return;
                }
                if (lower.IndexOf("deflate", StringComparison.Ordinal) > -1)
                {
                    contentDecoder.BeginEncoding("deflate");
                    return;
                }
            }
            else if (name.StartsWith("content-length", StringComparison.Ordinal) && chunkState == TransferModeNone)
            {
                try
                {
                    remainingBytes = ParseLength(value.Trim(), 10);
                    ProgressTrackers[DirectionDownload].Total = remainingBytes;
                    chunkState = TransferModeContentLength;
                }
                catch (MailException ex)
                {
                    ReportInboundError(ex);
                    try { ConnectInternal(false); } catch (MailException) { }
                    KeepError(ex);
                }
            }
            else if (name.StartsWith("transfer-encoding", StringComparison.Ordinal))
            {
                if (CodecUtilities.EqualsIgnoreCase(value.Trim(), "chunked"))
                {
                    chunkState = TransferModeChunkHeader;
                    return;
                }
            }
            else if (name.StartsWith("content-type", StringComparison.Ordinal))
            {
                // Parameters after ';' are dropped, so "text/html; charset=utf-8" gives
                // "text/html".
                int semicolon = value.IndexOf(";", StringComparison.Ordinal);
                if (semicolon == -1) semicolon = value.Length;
                responseContentType = CodecUtilities.SubstringRange(value, 0, semicolon);
            }
            else if (name.StartsWith("set-cookie", StringComparison.Ordinal))
            {
                // A null result from Cookie._U6c is ignored.
                Cookie cookie = Cookie._U6c(value);
                if (cookie != null) StoreCookie(cookie);
            }
        }

        /// <summary>
        /// HTTP/1 receive state machine. The transport feeds it lines in line mode and blocks in
        /// fixed-length mode, and endOfLine marks a complete line. Header lines are parsed, and the
        /// blank line picks the body framing. Body blocks are counted against Content-Length or
        /// chunk sizes, decoded, and stored or written, then AdvanceChunkState chooses the next
        /// read.
        /// </summary>
        public override void RaiseDataIn(byte[] data, bool endOfLine)
        {
            // With reduceMemoryAllocation the buffer may be longer than its content, so the valid
            // length comes from payloadLength.
            int length = reduceMemoryAllocation ? payloadLength : data.Length;
            // Bytes go to the HTTP/2 framer only when 2.0 was both requested and kept. After a
            // fallback they take the HTTP/1 path below.
            if (httpVersion.Equals(Http20Version) && negotiatedHttpVersion.Equals(Http20Version))
            {
                http2.ReceiveData(data, length, endOfLine);
                return;
            }

            if (responseState == StateHeaders)
            {
                if (length > 0)
                {
                    // A CRLF is appended after each line, so transferredHeaders holds the header
                    // block line by line.
                    transferredHeaders.Append(data, 0, length).Append(EmptyBytes.CrLfBytes);
                    string line = CodecUtilities.DecodeLatin1Range(data, 0, length);
                    string headerName = HeaderParser.GetNameFromLine(line);
                    string headerValue = HeaderParser.GetValueFromLine(line);
                    LogData(line, LogCategoryResponseHeaders);
                    ProcessHeader(headerName, headerValue);
                    return;
                }

                try
                {
                    // A blank line after an interim status (any 1xx other than 101), or with no
                    // status yet, returns to status-line reading with auto-read off.
                    // ReceiveResponse then reads the next status line itself.
                    if (statusLine.Length == 0 || GetStatusCode(statusLine).StartsWith("1", StringComparison.Ordinal) && !GetStatusCode(statusLine).StartsWith("101", StringComparison.Ordinal))
                    {
                        chunkState = TransferModeNone;
                        responseState = StateStatusLine;
                        SetAutoRead(false);
                        return;
                    }
                }
                catch (MailException ex)
                {
                    ReportInboundError(ex);
                }

                int status = int.Parse(GetStatusCode(statusLine).Trim());
                // 401 and 407 bodies are read but raise no Transfer events unless
                // fireTransferForProxyAuthErrors is on.
                suppressTransferEvents = (status == 401 || status == 407) && !fireTransferForProxyAuthErrors;
                // No body follows for Content-Length: 0, 204, 304 or 101, so the response
                // completes at the blank line. A zero length with alwaysFireStartTransfer still
                // reports a start event.
                if (chunkState == TransferModeContentLength && remainingBytes == 0L || status == 204 || status == 304 || status == 101)
                {
                    if (chunkState == TransferModeContentLength && remainingBytes == 0L && alwaysFireStartTransfer) OnProgress(DirectionDownload);
                    responseState = StateComplete;
                    SetReadMode(true, 0);
                    return;
                }

                responseState = StateBody;
                // The destination is chosen only for responses that are not being redirected. A
                // configured target is used for 200, 201 and 206, or for any status while a Range
                // is set. A 404 without a Range therefore goes to the buffer, and the error page
                // does not land in the file.
                if (redirectLocation.Length == 0)
                {
                    bool toFile = HasTarget();
                    if (status != 200 && status != 201 && status != 206 && rangeBytes.Length == 0) toFile = false;
                    if (toFile)
                    {
                        bodyMode = BodyModeFile;
                        if (FilePath.Length != 0)
                        {
                            try { OpenLocalFile(GetLocalFileSize()); }
                            catch (MailException ex)
                            {
                                KeepError(ex);
                                ReportInboundError(ex);
                            }
                        }
                    }
                    else
                    {
                        bodyMode = BodyModeBuffer;
                    }
                    OnProgress(DirectionDownload);
                }
                // Chunked bodies stay in line mode to read the first size line. A Content-Length
                // body shorter than the maximum line length asks for exactly its remaining bytes,
                // and a longer one asks for the maximum.
                if (chunkState == TransferModeChunkHeader) return;
                if (chunkState == TransferModeContentLength && remainingBytes < GetMaxLineLength())
                {
                    SetReadMode(false, remainingBytes);
                    return;
                }
                SetReadMode(false, GetMaxLineLength());
                return;
            }

            if (responseState != StateBody) return;

            // Chunk size line. Extensions after ';' are dropped and the hex size is parsed, so
            // "1A;name=v" gives 26 and a fixed-length read of 26 bytes. Size 0 switches to the
            // trailer section.
            if (chunkState == TransferModeChunkHeader && endOfLine)
            {
                if (length > 0)
                {
                    try
                    {
                        string sizeText = CodecUtilities.DecodeLatin1Range(data, 0, length).Trim();
                        if (logLevel >= 3) LogData(sizeText, LogCategoryResponseBody);
                        int semicolon = sizeText.IndexOf(";", StringComparison.Ordinal);
                        if (semicolon > 0) sizeText = CodecUtilities.SubstringRange(sizeText, 0, semicolon);
                        remainingBytes = ParseLength(sizeText, 16);
                        if (remainingBytes == 0L)
                        {
                            chunkState = TransferModeChunkTrailer;
                        }
                        else
                        {
                            chunkState = TransferModeChunkData;
                            SetReadMode(false, remainingBytes);
                        }
                    }
                    catch (MailException ex)
                    {
                        try { DisconnectInternal(false, false); } catch (MailException) { }
                        KeepError(ex);
                    }
                }
                else
                {
                    // An empty size line means malformed chunking. The error is reported through
                    // OnStatus and kept.
                    MailException ex = new MailException(ChunkedDataErrorCode, "Illegal or missing hexadecimal sequence in chunked-encoding.");
                    OnStatus(ex.ErrorCode(), ex.GetDescription());
                    KeepError(ex);
                }
                return;
            }

            // Trailer lines after the last chunk are added to the raw headers, and also to the
            // header list unless a redirect is pending. The empty line ends the response.
            if (chunkState == TransferModeChunkTrailer)
            {
                if (length > 0)
                {
                    transferredHeaders.Append(data, 0, length).Append(EmptyBytes.CrLfBytes);
                    string line = CodecUtilities.DecodeLatin1Range(data, 0, length);
                    string headerName = HeaderParser.GetNameFromLine(line);
                    string headerValue = HeaderParser.GetValueFromLine(line);
                    LogData("Header: " + line, LogCategoryResponseHeaders);
                    if (redirectLocation.Length == 0) AddResponseHeader(headerName, headerValue);
                }
                else
                {
                    responseState = StateComplete;
                }
                return;
            }

            // Collects the two bytes that follow the chunk data. They may arrive together or one
            // at a time, and for a single byte remainingBytes picks the slot. The first byte drops
            // it from 2 to 1 and fills slot 0; the second drops it from 1 to 0 and fills slot 1.
            if (chunkState == TransferModeChunkEnd)
            {
                remainingBytes -= Math.Min(length, remainingBytes);
                if (length == 1) chunkTerminator[1 - (int)remainingBytes] = data[0];
                if (length > 1)
                {
                    chunkTerminator[0] = data[0];
                    chunkTerminator[1] = data[1];
                }
                AdvanceChunkState();
                return;
            }

            // Body bytes of a response being redirected are counted and logged but not stored.
            if (redirectLocation.Length == 0)
            {
                int count = length;
                if (chunkState == TransferModeChunkData || chunkState == TransferModeContentLength)
                {
                    // Only bytes still owed to the current chunk or Content-Length count as raw
                    // body bytes, so with 100 owed, a 4096-byte block counts 100.
                    count = (int)Math.Min(count, remainingBytes);
                    remainingBytes -= count;
                }
                int rawCount = count;
                if (contentDecoder.GetContentEncoding() != null)
                {
                    // The decoder may need more input before it produces output. In that case
                    // nothing is stored and only the framing state advances.
                    if (!contentDecoder.DecodeChunk(data, 0, length))
                    {
                        AdvanceChunkState();
                        return;
                    }
                    data = contentDecoder.GetDecodedBytes();
                    length = contentDecoder.GetDecodedLength();
                    // Without reduceMemoryAllocation, a decoded buffer longer than its content is
                    // copied into an array of exact length, so consumers can rely on data.Length.
                    if (!reduceMemoryAllocation && data.Length != length) data = contentDecoder.ToDecodedArray();
                }
                // bytesReceived counts raw body bytes for progress, while totalBytesReceived
                // counts the decoded array.
                bytesReceived += rawCount;
                totalBytesReceived += data.Length;
                if (logLevel >= 3) LogData(CodecUtilities.DecodeUtf8UpTo(data, length), LogCategoryResponseBody);
                if (bodyMode == BodyModeBuffer)
                {
                    count = length;
                    // Only the room left under transferredDataLimit is stored, while the Transfer
                    // event still carries the whole decoded block.
                    if (transferredDataLimit > 0L) count = Math.Min(count, (int)(transferredDataLimit - transferredData.GetLength()));
                    if (count > 0) transferredData.Append(data, 0, count);
                    if (reduceMemoryAllocation) lastReceivedCount = length;
                    if (!suppressTransferEvents && length > 0) OnData(DirectionDownload, bytesReceived, data);
                }
                else if (bodyMode == BodyModeFile)
                {
                    try
                    {
                        WriteChunkTo(data, 0, length, EmptyBytes.NoBytes);
                        if (!suppressTransferEvents && length > 0) OnData(DirectionDownload, bytesReceived, EmptyBytes.NoBytes);
                    }
                    catch (MailException ex)
                    {
                        bodyMode = BodyModeNone;
                        KeepError(ex);
                        ReportInboundError(ex);
                    }
                }
            }
            else
            {
                if (chunkState == TransferModeChunkData || chunkState == TransferModeContentLength) remainingBytes -= Math.Min(length, remainingBytes);
                bytesReceived += length;
                totalBytesReceived += length;
                if (logLevel >= 3) LogData(CodecUtilities.DecodeUtf8UpTo(data, length), LogCategoryResponseBody);
            }
            // Each body block that reaches this point updates the framing state, which may set the
            // next read size or finish the response.
            AdvanceChunkState();
        }

        /// <summary>
        /// Receives the HTTP/2 stream callbacks. Kind 0 is a header name/value pair in an
        /// ObjectList, 1 marks the end of the headers, 2 is a block of body bytes, and 3 marks the
        /// end of the stream. It mirrors the HTTP/1 handling in RaiseDataIn without the framing
        /// states.
        /// </summary>
        public void HandleEvent(int kind, object data)
        {
            if (kind == 0)
            {
                string name = (string)((Support.ObjectList)data).GetItem(0);
                string value = (string)((Support.ObjectList)data).GetItem(1);
                byte[] line = CodecUtilities.EncodeUtf8Direct(name + ":" + value);
                transferredHeaders.Append(line).Append(EmptyBytes.CrLfBytes);
                if (logLevel >= 3) LogData(CodecUtilities.DecodeUtf8TrimNull(line), LogCategoryResponseHeaders);
                ProcessHeader(name, value);
                return;
            }
            if (kind == 1)
            {
                LogDebug("Response: " + statusLine, LogCategoryInfo);
                int status = int.Parse(GetStatusCode(statusLine).Trim());
                suppressTransferEvents = (status == 401 || status == 407) && !fireTransferForProxyAuthErrors;
                // A status with no body marks the response complete, but SendHttp2Request keeps
                // waiting for kind 3, which sets StateStreamComplete.
                if (chunkState == TransferModeContentLength && remainingBytes == 0L || status == 204 || status == 304 || status == 101)
                {
                    if (chunkState == TransferModeContentLength && remainingBytes == 0L && alwaysFireStartTransfer) OnProgress(DirectionDownload);
                    responseState = StateComplete;
                }
                if (redirectLocation.Length == 0)
                {
                    bool toFile = HasTarget();
                    // File output is used for 200 and 206, or for any status while a Range is set.
                    if (status != 200 && status != 206 && rangeBytes.Length == 0) toFile = false;
                    if (toFile)
                    {
                        bodyMode = BodyModeFile;
                        if (FilePath.Length != 0)
                        {
                            try { OpenLocalFile(GetLocalFileSize()); }
                            catch (MailException ex)
                            {
                                KeepError(ex);
                                ReportInboundError(ex);
                            }
                        }
                    }
                    else
                    {
                        bodyMode = BodyModeBuffer;
                    }
                    OnProgress(DirectionDownload);
                }
            }
            else if (kind == 2)
            {
                byte[] bytes = (byte[])data;
                if (redirectLocation.Length == 0)
                {
                    int rawLength = bytes.Length;
                    int length = bytes.Length;
                    if (contentDecoder.GetContentEncoding() != null)
                    {
                        contentDecoder.DecodeChunk(bytes, 0, bytes.Length);
                        bytes = contentDecoder.GetDecodedBytes();
                        length = contentDecoder.GetDecodedLength();
                        if (!reduceMemoryAllocation && bytes.Length != length) bytes = contentDecoder.ToDecodedArray();
                    }
                    if (logLevel >= 3) LogData(CodecUtilities.DecodeUtf8UpTo(bytes, length), LogCategoryResponseBody);
                    bytesReceived += rawLength;
                    // totalBytesReceived counts decoded bytes when decoding produced some, and the
                    // raw length otherwise.
                    totalBytesReceived += contentDecoder.GetContentEncoding() != null && length > 0 ? length : rawLength;
                    if (bodyMode == BodyModeBuffer)
                    {
                        int count = length;
                        if (transferredDataLimit > 0L) count = Math.Min(count, (int)(transferredDataLimit - transferredData.GetLength()));
                        if (count > 0) transferredData.Append(bytes, 0, count);
                        if (reduceMemoryAllocation) lastReceivedCount = length;
                        if (!suppressTransferEvents && length > 0) OnData(DirectionDownload, bytesReceived, bytes);
                    }
                    else if (bodyMode == BodyModeFile)
                    {
                        try
                        {
                            WriteChunkTo(bytes, 0, length, EmptyBytes.NoBytes);
                            if (!suppressTransferEvents && length > 0) OnData(DirectionDownload, bytesReceived, EmptyBytes.NoBytes);
                        }
                        catch (MailException ex)
                        {
                            bodyMode = BodyModeNone;
                            KeepError(ex);
                            ReportInboundError(ex);
                        }
                    }
                }
                else
                {
                    bytesReceived += bytes.Length;
                    totalBytesReceived += bytes.Length;
                }
            }
            else if (kind == 3)
            {
                // Ends the wait loop in SendHttp2Request and reports the end of the download.
                responseState = StateStreamComplete;
                LogDebug("Response Received", LogCategoryInfo);
                LogInfo("Response:" + statusLine + ", " + GetTransferredData().Length + " Bytes Transferred");
                OnFinished(DirectionDownload);
            }
        }

        /// <summary>
        /// Chooses what to read after a body block. Finished chunk data moves to
        /// TransferModeChunkEnd to read the two CRLF bytes. A finished Content-Length body
        /// completes the response and returns to line mode. A complete terminator is checked
        /// against CRLF, and reading returns to the next size line. An unfinished transfer asks
        /// only for its remaining bytes once they drop below the maximum line length.
        /// </summary>
        private void AdvanceChunkState()
        {
            switch (chunkState)
            {
                case TransferModeChunkData:
                    if (remainingBytes == 0L)
                    {
                        chunkState = TransferModeChunkEnd;
                        remainingBytes = 2L;
                        chunkTerminator = new byte[2];
                        SetReadMode(false, 2L);
                        return;
                    }
                    if (remainingBytes < GetMaxLineLength()) SetReadMode(false, remainingBytes);
                    return;
                case TransferModeContentLength:
                    if (remainingBytes == 0L)
                    {
                        responseState = StateComplete;
                        SetReadMode(true, 0L);
                        return;
                    }
                    if (remainingBytes < GetMaxLineLength()) SetReadMode(false, remainingBytes);
                    return;
                case TransferModeChunkEnd:
                    if (remainingBytes == 0L)
                    {
                        // A wrong terminator is reported and kept, but reading continues with the
                        // next size line.
                        if (!ByteBuffer.AreEqual(chunkTerminator, EmptyBytes.CrLfBytes))
                        {
                            MailException ex = new MailException(ChunkedDataErrorCode, "Malformed encoding found in chunked-encoding.");
                            OnStatus(ex.ErrorCode(), ex.GetDescription());
                            KeepError(ex);
                        }
                        chunkState = TransferModeChunkHeader;
                        SetReadMode(true, 0L);
                        return;
                    }
                    if (remainingBytes < GetMaxLineLength()) SetReadMode(false, remainingBytes);
                    return;
            }
        }

        /// <summary>
        /// Switches between line mode, delimited by CRLF, and fixed-length mode of the given
        /// length. Auto-read is paused during the switch and then restored, so the caller's setting
        /// survives.
        /// </summary>
        protected internal void SetReadMode(bool lineMode, long length)
        {
            bool autoRead = IsAutoRead();
            SetAutoRead(false);
            SetSingleLineMode(lineMode);
            SetCustomData(lineMode ? EmptyBytes.CrLfBytes : EmptyBytes.NoBytes);
            transport.SetSendLimit((int)length);
            SetAutoRead(autoRead);
        }

        /// <summary>
        /// Override point for subclasses that hold extra request state. The base version only
        /// clears the shared settings.
        /// </summary>
        protected internal virtual void ResetRequestState()
        {
            ClearRequestSettings();
        }

        /// <summary>
        /// Offset at which a download file is written: the existing file size when append is on and
        /// the file exists, otherwise 0, which includes the case where checking the file fails.
        /// </summary>
        private long GetLocalFileSize()
        {
            if (!append) return 0L;
            try
            {
                Support.FilePath file = new Support.FilePath(FilePath);
                return file.FileExists() ? file.Length : 0L;
            }
            catch (Exception)
            {
                return 0L;
            }
        }

        /// <summary>
        /// Clears everything tied to one request: URL parts, body, headers, credentials, cookies
        /// and challenge state. With preserveConnection, the scheme, host, port and HTTP/2 state
        /// survive so the next request can reuse the connection. persistentAuth is set to whether
        /// the scheme is NTLM or Negotiate.
        /// </summary>
        private void ClearRequestSettings()
        {
            if (!preserveConnection)
            {
                port = defaultPort;
                scheme = defaultScheme;
                host = "";
            }
            postData = EmptyBytes.NoBytes;
            url = path = contentType = responseContentType = acceptTypes = fromHeader = ifModifiedSince = referer = pragma = otherHeaders = statusLine = FileName = FilePath = httpMethod = redirectLocation = rangeBytes = requestMethod = "";
            digest.Initialize();
            proxyDigest.Initialize();
            persistentAuth = RetryCount == AuthNtlm || RetryCount == AuthNegotiate;
            authChallenge = wwwAuthenticate = proxyAuthenticate = "";
            authAttempts = 0;
            proxySettings.SetUserName("");
            proxySettings.SetPassword("");
            proxySettings.Authorization = "";
            // The username and password survive only when Kerberos auto-refresh and
            // preAuthenticate are both on.
            if (kerberos == null || !kerberos.GetAutoRefreshToken() || !preAuthenticate) username = password = "";
            authorization = "";
            cookies.Clear();
            responseHeaders.Clear();
            if (!preserveConnection) http2.ResetState();
            contentDecoder.ResetDecoder();
        }

        /// <summary>
        /// Gzips postData followed by the upload stream or attached file once, and caches the
        /// result in the decoder, so header building and sending see the same bytes. A file opened
        /// here is always closed afterwards, while an upload stream is closed only when
        /// closeStreamAfterTransfer is set. A failure is reported through OnStatus and yields null.
        /// </summary>
        private Support.StreamAdapter GetCompressedStream()
        {
            if (contentDecoder.GetCompressedResult() == null)
            {
                try
                {
                    Support.StreamAdapter source = UploadStream;
                    bool closeSource = closeStreamAfterTransfer;
                    if (source == null && !CodecUtilities.IsNullOrEmpty(FileName))
                    {
                        source = Support.StreamAdapter.FromStream(new Support.BufferedReadStream(Support.StreamAdapter.ToStream(new Support.FileReadStream(FileName))));
                        closeSource = true;
                    }
                    try
                    {
                        contentDecoder.CompressGzip(postData, source);
                    }
                    finally
                    {
                        if (closeSource)
                        {
                            try { source.CloseAdapter(); } catch (Exception) { }
                        }
                    }
                }
                catch (Exception ex)
                {
                    OnStatus(ErrorRead, "Faield to compress the post data: " + MailException.GetMessageText(ex));
                    return null;
                }
            }
            return contentDecoder.GetCompressedResult();
        }

        /// <summary>
        /// Byte count of the cached compressed body. It is 0 when compression failed or reading the
        /// count throws.
        /// </summary>
        private int GetCompressedLength()
        {
            try
            {
                Support.StreamAdapter stream = GetCompressedStream();
                return stream == null ? 0 : stream.AvailableBytes();
            }
            catch (Exception)
            {
                return 0;
            }
        }

        public virtual int GetPendingAction()
        {
            return pendingAction;
        }

        /// <summary>
        /// Clears the per-response counters and framing state on top of the base session reset, and
        /// empties the request capture buffer if capture is on.
        /// </summary>
        internal override void ResetSession()
        {
            base.ResetSession();
            remainingBytes = 0L;
            bytesReceived = 0L;
            totalBytesReceived = 0L;
            chunkState = TransferModeNone;
            bodyMode = BodyModeNone;
            if (transferredRequestBuffer != null) transferredRequestBuffer.Clear();
        }

        internal void ClearPendingAction()
        {
            pendingAction = ActionNone;
        }

        public bool IsIdle()
        {
            return pendingAction == ActionNone;
        }

        /// <summary>
        /// Decides whether the action loop repeats for a redirect, returning true only when the
        /// redirect was accepted and the URL switched. RedirectSameScheme parses the target with
        /// the current parts pre-filled and follows it only when the scheme matches. A handler can
        /// refuse through FireRedirect. When redirectsLeft is 0 the action fails with
        /// TooManyRedirectsErrorCode, so maxRedirectAttempts 2 follows two redirects and fails on
        /// the third.
        /// </summary>
        private bool HandleRedirect(int redirectsLeft)
        {
            if (redirectLocation.Length != 0)
            {
                bool follow = false;
                switch (followRedirects)
                {
                    case RedirectAlways:
                        follow = true;
                        break;
                    case RedirectSameScheme:
                        string[] schemes = new string[] { scheme };
                        string[] hosts = new string[] { host };
                        int[] ports = new int[] { port };
                        string[] paths = new string[] { path };
                        string[] users = new string[] { username };
                        string[] passwords = new string[] { password };
                        ParseUrl(redirectLocation, schemes, hosts, paths, users, passwords, ports, true);
                        follow = CodecUtilities.EqualsIgnoreCase(scheme, schemes[0]);
                        break;
                    default:
                        follow = false;
                        break;
                }
                if (follow)
                {
                    if (redirectsLeft > 0)
                    {
                        bool[] accept = new bool[] { true };
                        FireRedirect(redirectLocation, accept);
                        if (accept[0])
                        {
                            KeepError(null);
                            ApplyUrl(redirectLocation, true);
                            ProcessPending();
                        }
                        return accept[0];
                    }
                    KeepError(null);
                    KeepError(new MailException(TooManyRedirectsErrorCode, "There were too many redirects."));
                    return false;
                }
            }
            else
            {
                // A 3xx other than 304 or 305 without a Location header is an error for GET, HEAD
                // and POST when redirects are enabled.
                string status = "";
                try { status = GetStatusCode(statusLine); } catch (Exception) { }
                if (followRedirects != RedirectNever)
                {
                    if (pendingAction == ActionGet || pendingAction == ActionHead || pendingAction == ActionPost)
                    {
                        if (status.StartsWith("3", StringComparison.Ordinal) && !status.Equals("304") && !status.Equals("305"))
                        {
                            KeepError(null);
                            KeepError(new MailException(ProtocolErrorCode, "HTTP protocol error. Expected header 'redirectlocation' was not found."));
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Decides whether an authentication challenge earns another pass. Digest retries once,
        /// before any attempt has been counted. NTLM and Negotiate retry while no authorization has
        /// been sent or the server has sent a token to answer. For a proxy the connection is
        /// dropped only on Proxy-Connection: close, while a server handshake keeps it;
        /// disconnect[0] carries that choice back to the caller.
        /// </summary>
        private bool HandleAuthChallenge(bool[] disconnect)
        {
            bool retry = false;
            if (wwwAuthenticate.Length != 0 || proxyAuthenticate.Length != 0)
            {
                bool isProxy = wwwAuthenticate.Length == 0;
                // A server challenge takes precedence. The proxy challenge is used only when no
                // server challenge is stored.
                string challenge = isProxy ? proxyAuthenticate.ToLower(CultureInfo.InvariantCulture) : wwwAuthenticate.ToLower(CultureInfo.InvariantCulture);
                switch (isProxy ? proxySettings.GetAuthScheme() : RetryCount)
                {
                    case AuthDigest:
                        if (challenge.StartsWith("digest", StringComparison.Ordinal) && authAttempts == 0)
                        {
                            KeepError(null);
                            retry = true;
                        }
                        break;
                    case AuthNtlm:
                    case AuthNegotiate:
                        if (challenge.StartsWith("ntlm", StringComparison.Ordinal) || challenge.StartsWith("negotiate", StringComparison.Ordinal))
                        {
                            if (isProxy)
                            {
                                if (proxySettings.Authorization.Length == 0 || authChallenge.Length != 0)
                                {
                                    KeepError(null);
                                    retry = true;
                                }
                                FtpCommand header = HeaderParser.FindHeader(responseHeaders, "Proxy-Connection");
                                disconnect[0] = header != null && CodecUtilities.EqualsIgnoreCase(header.GetArgument(), "close");
                            }
                            else if (authorization.Length == 0 || authChallenge.Length != 0)
                            {
                                KeepError(null);
                                retry = true;
                                disconnect[0] = false;
                            }
                        }
                        break;
                }
            }
            return retry;
        }

        /// <summary>
        /// authAttempts is cleared however the action ends, so the next action starts with a fresh
        /// Digest allowance.
        /// </summary>
        public virtual void ExecuteAction(int action)
        {
            try
            {
                ExecuteActionCore(action);
            }
            finally
            {
                authAttempts = 0;
            }
        }

        /// <summary>
        /// Runs one action to completion, looping for redirects and authentication rounds. Each
        /// pass clears the response state and recomputes authorization from the challenges stored
        /// by the previous pass. It then sends the request and keeps any error instead of throwing
        /// it. The kept error code decides between a redirect, an authentication retry or
        /// finishing, and the error is thrown only after the finally block has cleaned up.
        /// </summary>
        public void ExecuteActionCore(int action)
        {
            // ActionNone acts as a stop request rather than an action.
            if (action == ActionNone)
            {
                RaiseInterrupt();
                return;
            }
            if (pendingAction != ActionNone) throw new MailException(BusyErrorCode, "Busy performing other action.");
            LogDebug("URL: " + GetRequestUrl(), LogCategoryInfo);
            LogData("UseFIPSComplaintAPI: " + EmptyBytes.UseFipsCompliantApi.ToString(), LogCategoryInfo);
            pendingAction = action;
            int redirectsLeft = maxRedirectAttempts;
            bool waitForClose = false;
            try
            {
                bool repeat;
                do
                {
                    ResetSession();
                    responseHeaders.Clear();
                    contentDecoder.ResetDecoder();
                    statusLine = "";
                    redirectLocation = "";
                    responseContentType = "";
                    responseState = StateStatusLine;
                    transferredHeaders.Clear();
                    ResetReceivedData();
                    try
                    {
                        if (pendingAction != ActionReset)
                        {
                            // This is how a handshake with several legs advances: the challenge
                            // stored during the previous pass feeds the authorization header built
                            // for this one.
                            ComputeAuthorization(true);
                            ComputeProxyAuthorization();
                        }
                        // A challenge that produced no authorization means there are no usable
                        // credentials. The error is kept and no request is sent in this pass.
                        if (pendingAction != ActionReset && wwwAuthenticate.Length > 0 && authorization.Length == 0)
                        {
                            string message = "Server requires authentication but valid authorization credentials could not be found.";
                            KeepError(new MailException(AuthRequiredErrorCode, message));
                        }
                        else if (pendingAction != ActionReset && proxyAuthenticate.Length > 0 && proxySettings.Authorization.Length == 0)
                        {
                            string message = "Server requires proxy authentication but valid proxy authorization credentials could not be found.";
                            KeepError(new MailException(AuthRequiredErrorCode, message));
                        }
                        else
                        {
                            switch (pendingAction)
                            {
                                case ActionGet: ExecuteRequest("GET", false); break;
                                case ActionPost: ExecuteRequest("POST", true); break;
                                case ActionPut: ExecuteRequest("PUT", true); break;
                                case ActionHead: ExecuteRequest("HEAD", false); break;
                                case ActionDelete: ExecuteRequest("DELETE", false); break;
                                // The finally block still runs after this return, so the action is
                                // cleared and the outputs are closed.
                                case ActionReset:
                                    ResetRequestState();
                                    return;
                            }
                        }
                    }
                    catch (MailException ex)
                    {
                        // Errors are kept rather than thrown so the redirect and authentication
                        // logic below can look at them.
                        KeepError(new MailException(ex));
                    }

                    // A listed status under Negotiate switches the next pass to NTLM, by
                    // discarding the Negotiate header and storing an NTLM challenge. The list is
                    // matched as a substring, so the list "401,403" and status "401" match.
                    if (retryErrorCodes.Length > 0 && retryErrorCodes.Contains(GetStatusCode(statusLine)) && allowHttpFallback && GetAuthScheme() == AuthNegotiate)
                    {
                        if (authorization.ToLower(CultureInfo.InvariantCulture).StartsWith("negotiate", StringComparison.Ordinal)) authorization = "";
                        wwwAuthenticate = "NTLM";
                    }

                    // The connection stays open only if keep-alive is on and the response did not
                    // say Connection: close.
                    bool keepConnection = keepAlive;
                    if (keepConnection)
                    {
                        FtpCommand header = HeaderParser.FindHeader(responseHeaders, "Connection");
                        keepConnection = header == null || !CodecUtilities.EqualsIgnoreCase(header.GetArgument(), "close");
                    }
                    bool[] disconnect = new bool[] { !keepConnection };
                    repeat = false;
                    bool authRetry = false;
                    // Only ProtocolErrorCode, ProxyErrorCode and 32000 are considered, first for a
                    // redirect and then for an authentication retry. 201 forces a disconnect.
                    if (BackgroundError != null)
                    {
                        switch (BackgroundError.ErrorCode())
                        {
                            case ProtocolErrorCode:
                            case ProxyErrorCode:
                            case 32000:
                                if (HandleRedirect(redirectsLeft))
                                {
                                    // Each followed redirect uses up one attempt and restarts the
                                    // authentication count for the new URL.
                                    redirectsLeft--;
                                    authAttempts = 0;
                                    repeat = true;
                                }
                                else if (HandleAuthChallenge(disconnect))
                                {
                                    authAttempts++;
                                    repeat = true;
                                    authRetry = true;
                                }
                                break;
                            case 201:
                                disconnect[0] = true;
                                break;
                        }
                    }
                    // The loop waits for the server to close when the connection is neither kept
                    // nor retried for authentication, and a forced disconnect always waits.
                    waitForClose = !((keepConnection || disconnect[0]) | authRetry);
                    if (disconnect[0])
                    {
                        DisconnectInternal(false, false);
                        waitForClose = true;
                    }
                    // The wait polls until both the connection and any firewall connection are
                    // gone.
                    if (waitForClose)
                    {
                        while (IsConnected2() || firewall != null && firewall.IsConnected()) ProcessPending();
                    }
                } while (repeat);
            }
            finally
            {
                // Runs on every exit, including errors and the ActionReset return. The session
                // goes back to idle, and the challenge and redirect state is dropped.
                if (waitForClose) WaitForServerClose();
                pendingAction = ActionNone;
                RestorePreviousThread();
                redirectLocation = "";
                wwwAuthenticate = "";
                proxyAuthenticate = "";
                contentDecoder.ResetDecoder();
                CloseOutputs();
            }
            // The error kept during the loop surfaces only after cleanup, so the session is idle
            // when the caller sees it.
            ThrowKeptError();
        }

        public virtual string GetRequestUrl()
        {
            return url;
        }

        public virtual void SetUrl(string e)
        {
            ApplyUrl(e, false);
        }

        /// <summary>
        /// Applies a new or redirected URL. It parses the parts and disconnects when the scheme,
        /// host or port changes, then resets digest state and takes credentials from the URL. A
        /// direct change to another host or port prunes cookies, and challenges tied to the old
        /// server are forgotten before authorization is recomputed. An empty URL resets the target
        /// to its defaults.
        /// </summary>
        private void ApplyUrl(string newUrl, bool isRedirect)
        {
            int[] ports = new int[1];
            string[] schemes = new string[] { "" };
            string[] hosts = new string[] { "" };
            string[] paths = new string[] { "" };
            string[] users = new string[] { "" };
            string[] passwords = new string[] { "" };
            string previousHost = host;
            int previousPort = port;
            if (newUrl.Length == 0)
            {
                url = "";
                scheme = defaultScheme;
                host = "";
                port = defaultPort;
                path = "";
                username = "";
                password = "";
                return;
            }
            if (isRedirect)
            {
                // A redirect to the exact URL just requested closes the connection and fails,
                // unless allowIdenticalRedirectUrl is set.
                if (!allowIdenticalRedirectUrl && newUrl.Equals(url))
                {
                    DisconnectInternal(false, false);
                    string message = "Attempting to redirect to identical URL.  Aborting connection.";
                    throw new MailException(ProtocolErrorCode, message);
                }
                // A redirect pre-fills the parse with the current scheme, host, port and path.
                schemes[0] = scheme;
                hosts[0] = host;
                ports[0] = port;
                paths[0] = path;
            }
            else
            {
                string upper = newUrl.ToUpper(CultureInfo.InvariantCulture);
                if (upper.StartsWith(httpScheme + ":", StringComparison.Ordinal)) defaultPort = DefaultHttpPort;
                else if (upper.StartsWith(httpsScheme + ":", StringComparison.Ordinal)) defaultPort = DefaultHttpsPort;
                ports[0] = defaultPort;
                schemes[0] = defaultScheme;
            }
            url = newUrl;
            ParseUrl(newUrl, schemes, hosts, paths, users, passwords, ports, isRedirect);
            path = paths[0];
            bool changed = false;
            // A change of scheme, host or port closes the current connection, which points at the
            // old server.
            if (!CodecUtilities.EqualsIgnoreCase(scheme, schemes[0]) || !CodecUtilities.EqualsIgnoreCase(host, hosts[0]) || port != ports[0])
            {
                DisconnectInternal(false, false);
                changed = true;
            }
            if (schemes[0].Length > 0) scheme = schemes[0];
            if (hosts[0].Length > 0) SetHostInternal(hosts[0]);
            if (ports[0] != 0) port = ports[0];
            // Digest state is kept across a URL change on the same server only with reuseDigest.
            if (changed || !reuseDigest) digest.Initialize();
            proxyDigest.Initialize();
            scheme = schemes[0];
            SetHostInternal(hosts[0]);
            port = ports[0];
            // Credentials are replaced when the URL carries them, and also on every redirect
            // unless followRedirects is RedirectAlways. A same-scheme redirect without user info
            // therefore clears username and password.
            if (isRedirect && followRedirects != RedirectAlways || users[0].Length > 0 || passwords[0].Length > 0)
            {
                username = users[0];
                password = passwords[0];
            }
            // Redirects keep their cookies. Only a direct URL change to another host or port
            // prunes them.
            if (!isRedirect)
            {
                if (port != previousPort || !CodecUtilities.EqualsIgnoreCase(host, previousHost)) PruneCookies();
            }
            if (port != previousPort || !CodecUtilities.EqualsIgnoreCase(host, previousHost))
            {
                authChallenge = wwwAuthenticate = proxyAuthenticate = "";
            }
            ComputeAuthorization(false);
            authAttempts = 0;
        }

        /// <summary>
        /// Splits a URL into parts using the session's encoding options. The arrays arrive
        /// pre-filled with current or default values. The query is rejoined to the path, so path
        /// "/a" and query "x=1" give "/a?x=1". An IPv6 host turns on IPv6 for the session.
        /// </summary>
        private void ParseUrl(string source, string[] schemes, string[] hosts, string[] paths, string[] users, string[] passwords, int[] ports, bool isRedirect)
        {
            bool[] useIPv6 = new bool[1];
            string[] query = new string[] { "" };
            CodecUtilities.SplitUrlParts(source, schemes, hosts, paths, query, users, passwords, ports, useIPv6, isRedirect, encodeQueryString, encodeRedirectLocation, encodeUrl, httpScheme, DefaultHttpPort, httpsScheme, DefaultHttpsPort, CurrentCharset(), urlEncoder);
            if (useIPv6[0]) SetUseIPv6(true);
            if (query[0].Length > 0) paths[0] = paths[0] + "?" + query[0];
        }

        protected internal string GetEncodedQuery(string e, bool o)
        {
            return CodecUtilities.ApplyUrlEscaping(urlEncoder, e, o, CurrentCharset());
        }

        public string GetScheme()
        {
            return scheme;
        }

        public void SetScheme(string e)
        {
            scheme = CodecUtilities.NullToEmptyString(e);
        }

        public string GetHost()
        {
            return host;
        }

        /// <summary>
        /// A host change, compared without regard to case, prunes cookies.
        /// </summary>
        public void SetHost(string e)
        {
            string previous = host;
            SetHostInternal(e != null ? e : "");
            if (!CodecUtilities.EqualsIgnoreCase(previous, host)) PruneCookies();
        }

        /// <summary>
        /// With UseIDNs on, a non-ASCII host is converted to its ASCII form. ASCII hosts are stored
        /// as given.
        /// </summary>
        private void SetHostInternal(string e)
        {
            if (useIdns && !CodecUtilities.IsAsciiOnly(e))
            {
                host = CodecUtilities.ToAsciiDomainName(e);
                return;
            }
            host = e;
        }

        public int GetPort3()
        {
            return port;
        }

        /// <summary>
        /// Only an actual change of port prunes cookies.
        /// </summary>
        public void SetPort3(int e)
        {
            if (port != e)
            {
                port = e;
                PruneCookies();
            }
        }

        public string GetPath()
        {
            return path;
        }

        public void SetPath(string e)
        {
            path = CodecUtilities.NullToEmptyString(e);
        }

        public ProxyConfiguration GetProxySettings()
        {
            return proxySettings;
        }

        public void SetProxySettings(ProxyConfiguration e)
        {
            proxySettings = e;
        }

        public byte[] GetPostData()
        {
            return postData;
        }

        public void SetPostData(byte[] e)
        {
            postData = CodecUtilities.CopyBytesOrEmpty(e);
        }

        public void SetPostDataRange(byte[] e, int o, int count)
        {
            postData = CodecUtilities.SliceBytes(e, o, count);
        }

        public virtual string GetContentType()
        {
            return contentType;
        }

        public virtual void SetContentType(string e)
        {
            contentType = e != null ? e : "";
        }

        public string GetResponseContentType()
        {
            return responseContentType;
        }

        public bool HasTransferredRequest()
        {
            return transferredRequestBuffer != null;
        }

        /// <summary>
        /// Turning capture on starts a new empty buffer, and turning it off discards what was
        /// captured.
        /// </summary>
        public void SetTransferredRequest(bool e)
        {
            if (e)
            {
                transferredRequestBuffer = new ByteBuffer();
                return;
            }
            transferredRequestBuffer = null;
        }

        public string GetTransferredRequest()
        {
            if (transferredRequestBuffer == null) return "";
            return CodecUtilities.DecodeUtf8Bytes(transferredRequestBuffer.ToArray());
        }

        public bool GetAllowCompression()
        {
            return allowCompression;
        }

        public void SetAllowCompression(bool e)
        {
            allowCompression = e;
        }

        /// <summary>
        /// The UseAlpn accessors read and write allowPlainTextHttp2.
        /// </summary>
        public bool GetUseAlpn()
        {
            return allowPlainTextHttp2;
        }

        public void SetUseAlpn(bool e)
        {
            allowPlainTextHttp2 = e;
        }

        public bool GetUseChunkedEncoding()
        {
            return useChunkedEncoding;
        }

        public void SetUseChunkedEncoding(bool e)
        {
            useChunkedEncoding = e;
        }

        /// <summary>
        /// Recomputes the header from the current credentials and challenges before returning it,
        /// without logging.
        /// </summary>
        public string GetAuthorization()
        {
            ComputeAuthorization(false);
            return authorization;
        }

        /// <summary>
        /// Hides a secret in logs by replacing it with the same number of 'x' characters, so
        /// "secret" becomes "xxxxxx".
        /// </summary>
        private string MaskPassword(string text)
        {
            TextBuilder2 builder = new TextBuilder2();
            builder.AppendRepeated(text.Length, 'x');
            return builder.GetText();
        }

        /// <summary>
        /// Builds the Proxy-Authorization value for the proxy scheme. Basic encodes "user:password"
        /// whenever either part is set, and Digest answers only a stored proxy challenge. NTLM
        /// starts when proxy pre-authentication is on and no token is pending, or continues after a
        /// challenge. Negotiate uses the ProxyKerberosSPN value as the service name, or "HTTP/"
        /// plus the host.
        /// </summary>
        private void ComputeProxyAuthorization()
        {
            if (!calculateAuthorization) return;
            string schemeName = "";
            switch (proxySettings.GetAuthScheme())
            {
                case AuthBasic:
                    proxySettings.Authorization = "";
                    if (proxySettings.GetUserName().Length != 0 || proxySettings.GetPassword().Length != 0)
                    {
                        schemeName = proxySettings.GetSchemeName();
                        LogDebug("Proxy AuthScheme: " + schemeName, LogCategoryInfo);
                        proxySettings.Authorization = "Basic " + CodecUtilities.TransformUtf8ToStringNoCrlf(1, proxySettings.GetUserName() + ":" + proxySettings.GetPassword());
                    }
                    break;
                case AuthDigest:
                    proxySettings.Authorization = "";
                    if (proxySettings.GetUserName().Length != 0 || proxySettings.GetPassword().Length != 0)
                    {
                        if (proxyAuthenticate.Length > 0)
                        {
                            schemeName = proxySettings.GetSchemeName();
                            LogDebug("Proxy AuthScheme: " + schemeName, LogCategoryInfo);
                            proxyDigest.SetCredentials(proxySettings.GetUserName(), proxySettings.GetPassword());
                            proxyDigest.SetRequest(requestMethod, GetPath(), GetPostData());
                            proxySettings.Authorization = proxyDigest.BuildAuthorizationHeader();
                        }
                    }
                    break;
                case AuthNtlm:
                    proxySettings.Authorization = "";
                    if (proxyPreAuthenticate && authChallenge.Length == 0 || proxyAuthenticate.Length != 0)
                    {
                        schemeName = proxySettings.GetSchemeName();
                        LogDebug("Proxy AuthScheme: " + schemeName, LogCategoryInfo);
                        proxySettings.Authorization = authPackage + " " + AuthToken(authPackage, proxySettings.GetUserName(), proxySettings.GetPassword(), host, authChallenge);
                        LogDebug(GetNegotiateLog(), LogCategoryProxyRequest);
                    }
                    break;
                case AuthNegotiate:
                    proxySettings.Authorization = "";
                    if (proxyPreAuthenticate || proxyAuthenticate.Length != 0)
                    {
                        schemeName = proxySettings.GetSchemeName();
                        LogDebug("Proxy AuthScheme: " + schemeName, LogCategoryInfo);
                        string spn = proxySettings.GetDomain();
                        if (CodecUtilities.IsNullOrEmpty(spn)) spn = "HTTP/" + host;
                        proxySettings.Authorization = "Negotiate " + AuthToken("Negotiate", proxySettings.GetUserName(), proxySettings.GetPassword(), spn, authChallenge);
                        LogDebug(GetNegotiateLog(), LogCategoryProxyRequest);
                    }
                    break;
            }
            // The masked header and the proxy and user details are logged only when a scheme
            // branch built a value.
            if (!CodecUtilities.IsNullOrEmpty(schemeName))
            {
                LogDebug("Proxy Authorization: " + MaskPassword(proxySettings.Authorization), LogCategoryInfo);
                string message = "Authenticating to Proxy: Server '" + proxySettings.GetHost() + "' on port " + proxySettings.GetPort() + " with AuthScheme " + schemeName + ". User:'" + proxySettings.GetUserName() + "', Password:'" + MaskPassword(proxySettings.GetPassword()) + "'";
                LogDebug(message, LogCategoryInfo);
            }
        }

        /// <summary>
        /// Builds the Authorization value for the server scheme held in RetryCount. Basic needs
        /// only credentials, and Digest needs a stored challenge or reuseDigest. NTLM and Negotiate
        /// run when pre-authenticating or after a challenge. Negotiate uses the Kerberos forwarder
        /// when it is enabled or a keytab is set, and AuthToken otherwise. It records whether the
        /// token is Kerberos, so that ShouldSendBody can send the body at once.
        /// </summary>
        private void ComputeAuthorization(bool log)
        {
            if (!calculateAuthorization) return;
            kerberosTokenSent = false;
            int authScheme = RetryCount;
            // With NTLM fallback on, a Negotiate configuration that received an NTLM challenge is
            // answered as NTLM.
            if (allowNtlmFallback && authScheme == AuthNegotiate && wwwAuthenticate.ToLower(CultureInfo.InvariantCulture).IndexOf("ntlm", StringComparison.Ordinal) > -1) authScheme = AuthNtlm;
            switch (authScheme)
            {
                case AuthBasic:
                    authorization = "";
                    if (username.Length != 0 || password.Length != 0)
                    {
                        if (log) LogDebug("AuthScheme: Basic", LogCategoryInfo);
                        authorization = "Basic " + CodecUtilities.TransformUtf8ToStringNoCrlf(1, username + ":" + password);
                    }
                    break;
                case AuthDigest:
                    authorization = "";
                    if (username.Length != 0 || password.Length != 0)
                    {
                        if (wwwAuthenticate.Length > 0 || reuseDigest)
                        {
                            if (log) LogDebug("AuthScheme: Digest", LogCategoryInfo);
                            digest.SetCredentials(username, password);
                            digest.SetRequest(requestMethod, GetPath(), GetPostData());
                            authorization = digest.BuildAuthorizationHeader();
                        }
                    }
                    break;
                case AuthNtlm:
                    authorization = "";
                    // && binds before ||, so NTLM pre-authenticates only while no server token is
                    // held, and always answers a stored challenge.
                    if (preAuthenticate && authChallenge.Length == 0 || wwwAuthenticate.Length > 0)
                    {
                        if (log) LogDebug("AuthScheme: NTLM", LogCategoryInfo);
                        authorization = authPackage + " " + AuthToken(authPackage, username, password, host, authChallenge);
                        if (log) LogDebug(GetNegotiateLog(), LogCategoryInfo);
                    }
                    break;
                case AuthNegotiate:
                    authorization = "";
                    if (preAuthenticate || wwwAuthenticate.Length > 0)
                    {
                        if (log) LogDebug("AuthScheme: Negotiate", LogCategoryInfo);
                        string spn = GetServicePrincipalName();
                        // Without a configured service principal name, "HTTP/" plus the host is
                        // used, as in "HTTP/server1".
                        if (spn == null || spn.Length == 0) spn = "HTTP/" + host;
                        if (useInternalKerberos || !CodecUtilities.IsNullOrEmpty(kerberos.GetKeytabFile()))
                        {
                            // The password goes to the forwarder only when neither a keytab nor a
                            // credentials cache supplies the key.
                            if (CodecUtilities.IsNullOrEmpty(kerberos.GetKeytabFile()) && CodecUtilities.IsNullOrEmpty(kerberos.GetCredentialsCacheFile())) kerberos.SetPassword(password);
                            kerberos.SetServicePrincipalName(spn);
                            kerberos.SetUser(username);
                            // Without a configured KDC, the target host is used as the KDC host.
                            if (!CodecUtilities.IsNullOrEmpty(kerberosKdc)) kerberos.SetKdcHost(kerberosKdc);
                            else kerberos.SetKdcHost(host);
                            kerberos.SetUseSpnego(true);
                            kerberos.StartContext();
                            authorization = CodecUtilities.DecodeLatin1Bytes(kerberos.GetToken());
                        }
                        else
                        {
                            authorization = AuthToken("Negotiate", username, password, spn, authChallenge);
                            if (log) LogDebug(GetNegotiateLog(), LogCategoryInfo);
                        }
                        kerberosTokenSent = NtlmAuthenticator.IsKerberosToken(authorization);
                        authorization = "Negotiate " + authorization;
                    }
                    break;
            }
            if (log)
            {
                // The header passes through TransformHeaders before it is logged.
                string shown = TransformHeaders(authorization);
                LogDebug("Authorization: " + shown, LogCategoryInfo);
            }
        }

        public bool GetEncodeUrl()
        {
            return encodeUrl;
        }

        public void SetEncodeUrl(bool e)
        {
            encodeUrl = e;
        }

        public virtual string GetUsername()
        {
            return username;
        }

        public virtual void SetUsername(string e)
        {
            username = CodecUtilities.NullToEmptyString(e);
        }

        public virtual string GetPassword()
        {
            return password;
        }

        public virtual void SetPassword(string e)
        {
            password = CodecUtilities.NullToEmptyString(e);
        }

        /// <summary>
        /// Setting a raw header switches the scheme to AuthProprietary unless AuthOAuth is already
        /// in use. ComputeAuthorization has no branch for either, so the value is left untouched.
        /// </summary>
        public void SetAuthorization(string e)
        {
            authorization = CodecUtilities.NullToEmptyString(e);
            if (RetryCount != AuthProprietary && RetryCount != AuthOAuth) RetryCount = AuthProprietary;
        }

        public int GetAuthScheme()
        {
            return RetryCount;
        }

        /// <summary>
        /// Changing the scheme clears username, password and authorization. persistentAuth follows
        /// NTLM and Negotiate either way.
        /// </summary>
        public void SetAuthScheme(int e)
        {
            if (RetryCount != e)
            {
                RetryCount = e;
                username = password = authorization = "";
            }
            persistentAuth = RetryCount == AuthNtlm || RetryCount == AuthNegotiate;
        }

        public string GetAcceptTypes()
        {
            return acceptTypes;
        }

        public void SetAcceptTypes(string e)
        {
            acceptTypes = e != null ? e : "";
        }

        public string GetFromHeader()
        {
            return fromHeader;
        }

        public void SetFromHeader(string e)
        {
            fromHeader = e != null ? e : "";
        }

        public string GetUserAgent()
        {
            return userAgent;
        }

        public void SetUserAgent(string e)
        {
            userAgent = e != null ? e : "";
        }

        public string GetIfModifiedSince()
        {
            return ifModifiedSince;
        }

        public void SetIfModifiedSince(string e)
        {
            ifModifiedSince = e != null ? e : "";
        }

        public string GetReferer()
        {
            return referer;
        }

        public void SetReferer(string e)
        {
            referer = e != null ? e : "";
        }

        public string GetPragma()
        {
            return pragma;
        }

        public void SetPragma(string e)
        {
            pragma = e != null ? e : "";
        }

        public virtual string GetOtherHeaders()
        {
            return otherHeaders;
        }

        /// <summary>
        /// BuildRequestHeadersCore appends the trimmed value verbatim after the built headers.
        /// </summary>
        public virtual void SetOtherHeaders(string e)
        {
            otherHeaders = TransferSession.TrimToHeader(e);
        }

        public string GetStatusLine()
        {
            return statusLine;
        }

        public bool GetUsePlatformHttpClient()
        {
            return usePlatformHttpClient;
        }

        public void SetUsePlatformHttpClient(bool e)
        {
            usePlatformHttpClient = e;
        }

        public string GetHttpVersion()
        {
            return httpVersion;
        }

        /// <summary>
        /// Only "1.0", "1.1" and "2.0" are accepted. Anything else, including null or empty, raises
        /// error 202.
        /// </summary>
        public void ValidateHttpVersion(string e)
        {
            if (CodecUtilities.IsNullOrEmpty(e) || !Http10Version.Equals(e) && !Http11Version.Equals(e) && !Http20Version.Equals(e))
            {
                throw new MailException(202, "Invalid HTTP version. Please use a supported HTTP version (1.0, 1.1, 2.0).");
            }
        }

        /// <summary>
        /// Choosing 2.0 also requests the ALPN value h2 through ConfigValue. SendHttp2Request later
        /// looks for it in NegotiatedAlpn.
        /// </summary>
        public void SetHttpVersion(string e)
        {
            httpVersion = e != null ? e : "";
            ValidateHttpVersion(e);
            if (httpVersion.Equals(Http20Version)) ConfigValue("ALPNExtension=h2");
        }

        public int GetFollowRedirects()
        {
            return followRedirects;
        }

        public void SetFollowRedirects(int e)
        {
            followRedirects = e;
        }

        public long GetTransferredDataLimit()
        {
            return transferredDataLimit;
        }

        /// <summary>
        /// Negative limits are stored as 0, which means unlimited.
        /// </summary>
        public void SetTransferredDataLimit(long e)
        {
            transferredDataLimit = e >= 0L ? e : 0L;
        }

        public Support.ObjectList GetCookies()
        {
            return cookies;
        }

        protected internal void SetCookies(Support.ObjectList e)
        {
            cookies = e;
        }

        public int GetCookieCount()
        {
            return cookies.GetCount();
        }

        /// <summary>
        /// An index outside the list raises InvalidCookieErrorCode. A null slot is filled with an
        /// empty Cookie before it is returned.
        /// </summary>
        public Cookie GetCookie(int index)
        {
            EnsureCookie(index);
            return (Cookie)cookies.GetItem(index);
        }

        internal void EnsureCookie(int index)
        {
            if (index < 0 || index >= cookies.GetCount()) throw new MailException(InvalidCookieErrorCode, "Invalid cookie index.");
            if (cookies.GetItem(index) == null) cookies.SetItem(new Cookie(), index);
        }

        public void AddCookie(Cookie e)
        {
            cookies.Add(e);
        }

        public void RemoveCookie(int index)
        {
            cookies.RemoveAt(index);
        }

        public Support.ObjectList GetResponseHeaders()
        {
            return responseHeaders;
        }

        public int GetResponseHeaderCount()
        {
            return responseHeaders.GetCount();
        }

        public string GetHttpMethod()
        {
            return httpMethod;
        }

        public void SetHttpMethod(string e)
        {
            httpMethod = CodecUtilities.NullToEmptyString(e);
        }

        public byte[] GetTransferredData()
        {
            return transferredData.ToArray();
        }

        /// <summary>
        /// Appends to the buffered response body rather than replacing it.
        /// </summary>
        public void SetTransferredData(byte[] e)
        {
            transferredData.Append(e);
        }

        public string GetTransferredHeaders()
        {
            return transferredHeaders.ToText();
        }

        public override int GetLogLevel()
        {
            return logLevel;
        }

        /// <summary>
        /// Level 2 or higher also turns on Kerberos packet logging in the forwarder.
        /// </summary>
        public override void SetLogLevel(int e)
        {
            logLevel = e;
            if (logLevel >= 2)
            {
                kerberos.Setting("LogKerberosPackets=true");
                return;
            }
            kerberos.Setting("LogKerberosPackets=false");
        }

        protected internal void ResetReceivedData()
        {
            if (reduceMemoryAllocation)
            {
                transferredData.Clear();
                return;
            }
            transferredData.Clear();
        }

        /// <summary>
        /// Extracts the inner response token from a BER-encoded SPNEGO reply. The integer at child
        /// path 0/0/0 must be 0, otherwise the exchange fails with error 202. The token is then
        /// read from child 0/2/0 and parsed again, and the bytes of its third child are returned.
        /// </summary>
        private byte[] ParseSpnegoResponse(byte[] token)
        {
            BerCodec response = new BerCodec(token);
            response.ParseRecursive();
            if (response.GetChild(0).GetChild(0).GetChild(0).ReadInt32() != 0)
            {
                throw new MailException(202, "The target dosen't accept the preferred security mechanism.");
            }
            BerCodec inner = response.GetChild(0).GetChild(2).GetChild(0).ReadChildReader();
            inner.ParseRecursive();
            return inner.GetChild(2).GetBuffer();
        }

        /// <summary>
        /// Wraps a Kerberos token in a SPNEGO initial token: an application-tagged block carrying
        /// the SPNEGO OID, a [0] negotiation sequence that lists the Kerberos OID as the mechanism,
        /// and the token as a [2] octet string.
        /// </summary>
        private byte[] WrapSpnegoToken(byte[] token)
        {
            BerCodec writer = new BerCodec();
            writer.BeginConstructed(0x60);
            writer.WriteOid("1.3.6.1.5.5.2");
            writer.BeginConstructed(0xA0);
            writer.BeginSequence();
            writer.BeginConstructed(0xA0);
            writer.BeginSequence();
            writer.WriteOid("1.2.840.113554.1.2.2");
            writer.BeginSetOf();
            writer.EndConstructed();
            writer.BeginConstructed(0xA2);
            writer.WriteOctetStringValue(token);
            writer.EndConstructed();
            writer.BeginSetOf();
            writer.EndConstructed();
            writer.EndConstructed();
            return writer.GetEncodedBytes();
        }

        /// <summary>
        /// Obtains a security context token from the current URL through a WS-Trust request
        /// carrying a SPNEGO-wrapped Kerberos token, sent as a SOAP envelope through ExecuteAction.
        /// The reply's exchange token and encrypted key are fed back into the Kerberos context. The
        /// result joins with ';' the decrypted key, the token's first attribute, its identifier,
        /// its expiry and the response's first attribute. The URL must already be set, and
        /// contentType and postData are overwritten.
        /// </summary>
        private string GetKerberosSecurityData()
        {
            LenientXmlReader reader = new LenientXmlReader(null, SyncRoot);
            reader.SetBuildDom(true);
            contentType = " application/soap+xml; charset=utf-8";
            // A separate settings object runs this exchange, and each forwarder setting that is
            // present is copied into it.
            IConnectionSettings settings = new IConnectionSettings(null, new object());
            string spn = GetServicePrincipalName();
            if (CodecUtilities.IsNullOrEmpty(spn)) spn = "HTTP/" + host;
            settings.SetServicePrincipalName(spn);
            if (!CodecUtilities.IsNullOrEmpty(kerberosKdc)) settings.SetKdcHost(kerberosKdc);
            else settings.SetKdcHost(host);
            settings.SetUser(username);
            settings.SetPassword(password);
            if (!CodecUtilities.IsNullOrEmpty(kerberos.GetKeytabFile())) settings.SetKeytabFile(kerberos.GetKeytabFile());
            if (!CodecUtilities.IsNullOrEmpty(kerberos.GetCredentialsCacheFile())) settings.SetCredentialsCacheFile(kerberos.GetCredentialsCacheFile());
            if (!CodecUtilities.IsNullOrEmpty(kerberos.GetTgsKdcHost())) settings.SetTgsKdcHost(kerberos.GetTgsKdcHost());
            if (kerberos.GetTgsKdcPort() != 0) settings.SetTgsKdcPort(kerberos.GetTgsKdcPort());
            if (!CodecUtilities.IsNullOrEmpty(kerberos.GetTgsRealm())) settings.SetTgsRealm(kerberos.GetTgsRealm());
            if (!CodecUtilities.IsNullOrEmpty(kerberos.Setting("GSSChecksum"))) settings.Setting("GSSChecksum=" + kerberos.Setting("GSSChecksum"));
            settings.Setting("KerberosEncryptionTypes=" + kerberos.Setting("KerberosEncryptionTypes"));
            settings.SetUseTcp(kerberos.GetUseTcp());
            settings.SetKdcPort(kerberos.GetKdcPort());
            // The 24-byte checksum holds 16 as a little-endian value in its first four bytes, and
            // the flag set at offset 20: 2 | 4 | 8 | 16 | 32 = 62.
            byte[] checksum = new byte[24];
            CodecUtilities.WriteLittleEndian(16L, checksum, 0, 4);
            int mutualFlag = 2;
            int replayFlag = 4;
            int sequenceFlag = 8;
            int confidentialityFlag = 16;
            int integrityFlag = 32;
            CodecUtilities.WriteLittleEndian(mutualFlag | replayFlag | sequenceFlag | confidentialityFlag | integrityFlag, checksum, 20, 4);
            settings.Setting("GSSChecksum=" + CodecUtilities.EncodeBytesToLatin1Text(checksum));
            settings.StartContext();
            string token = CodecUtilities.DecodeUtf8Bytes(CodecUtilities.EncodeBase64Option(WrapSpnegoToken(settings.GetToken()), false));
            string messageId = CodecUtilities.NewGuidText();
            string contextId = CodecUtilities.NewGuidText();
            // The envelope is an Issue request addressed to the current URL, with new message and
            // context identifiers.
            string envelope = "<s:Envelope xmlns:s=\"http://www.w3.org/2003/05/soap-envelope\" xmlns:a=\"http://www.w3.org/2005/08/addressing\">  <s:Header>    <a:Action s:mustUnderstand=\"1\">http://schemas.xmlsoap.org/ws/2005/02/trust/RST/Issue</a:Action>    <a:MessageID>urn:uuid:" + messageId + "</a:MessageID>    <a:ReplyTo>      <a:Address>http://www.w3.org/2005/08/addressing/anonymous</a:Address>    </a:ReplyTo>    <a:To s:mustUnderstand=\"1\">" + GetRequestUrl() + "</a:To>  </s:Header>  <s:Body>    <t:RequestSecurityToken Context=\"uuid-" + contextId + "-1\" xmlns:t=\"http://schemas.xmlsoap.org/ws/2005/02/trust\">      <t:TokenType>http://schemas.xmlsoap.org/ws/2005/02/sc/sct</t:TokenType>      <t:RequestType>http://schemas.xmlsoap.org/ws/2005/02/trust/Issue</t:RequestType>      <t:KeySize>256</t:KeySize>      <t:BinaryExchange ValueType=\"http://schemas.xmlsoap.org/ws/2005/02/trust/spnego\" EncodingType=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-soap-message-security-1.0#Base64Binary\">" + token + "</t:BinaryExchange>    </t:RequestSecurityToken>  </s:Body></s:Envelope>";
            SetPostData(TextEncoder.GetBytes(envelope));
            ExecuteAction(ActionPost);
            string reply = TextEncoder.GetString(GetTransferredData());
            reader.ProcessText(reply);
            // The XPath steps read, in order: the SPNEGO reply token, the encrypted proof key, the
            // token's attribute, its identifier, its expiry, and the response's attribute.
            reader.SetXPath("/Envelope/Body/RequestSecurityTokenResponseCollection/RequestSecurityTokenResponse/BinaryExchange");
            byte[] exchange = CodecUtilities.Base64ToBytes(reader.GetCurrentText());
            settings.Setting("ParseAPRep=" + CodecUtilities.DecodeUtf8Bytes(CodecUtilities.EncodeBase64Option(ParseSpnegoResponse(exchange), false)));
            reader.SetXPath("/Envelope/Body/RequestSecurityTokenResponseCollection/RequestSecurityTokenResponse/RequestedProofToken/EncryptedKey/CipherData/CipherValue");
            string result = settings.Setting("DecryptIssuedKey=" + reader.GetCurrentText());
            reader.SetXPath("/Envelope/Body/RequestSecurityTokenResponseCollection/RequestSecurityTokenResponse/RequestedSecurityToken/SecurityContextToken");
            result = result + ";" + ((PrefixedAttribute)reader.GetAttributes().GetItem(0)).GetValue();
            reader.SetXPath("/Envelope/Body/RequestSecurityTokenResponseCollection/RequestSecurityTokenResponse/RequestedSecurityToken/SecurityContextToken/Identifier");
            result = result + ";" + reader.GetCurrentText();
            reader.SetXPath("/Envelope/Body/RequestSecurityTokenResponseCollection/RequestSecurityTokenResponse/Lifetime/Expires");
            result = result + ";" + reader.GetCurrentText();
            reader.SetXPath("/Envelope/Body/RequestSecurityTokenResponseCollection/RequestSecurityTokenResponse");
            return result + ";" + ((PrefixedAttribute)reader.GetAttributes().GetItem(0)).GetValue();
        }

        /// <summary>
        /// Same exchange as GetKerberosSecurityData but with NTLM, which takes two round trips. The
        /// first envelope carries the negotiate message and the second answers the server's
        /// challenge. The final reply's encrypted key is unwrapped with the NTLM session, and the
        /// result uses the same ';'-separated layout.
        /// </summary>
        private string GetNtlmSecurityData()
        {
            NtlmAuthenticator ntlm = new NtlmAuthenticator(false, false, false);
            ntlm.SetUseNtlmV2(GetUseNtlmV2());
            ntlm.SetUseKeyExchange(true);
            LenientXmlReader reader = new LenientXmlReader(null, SyncRoot);
            reader.SetBuildDom(true);
            string token = CodecUtilities.EncodeBase64ToString(ntlm.GetToken("NTLM", username, "", password, "", EmptyBytes.NoBytes, null));
            string messageId = CodecUtilities.NewGuidText();
            string contextId = CodecUtilities.NewGuidText();
            string envelope = "<s:Envelope xmlns:s=\"http://www.w3.org/2003/05/soap-envelope\" xmlns:a=\"http://www.w3.org/2005/08/addressing\">  <s:Header>    <a:Action s:mustUnderstand=\"1\">http://schemas.xmlsoap.org/ws/2005/02/trust/RST/Issue</a:Action>    <a:MessageID>urn:uuid:" + messageId + "</a:MessageID>    <a:ReplyTo>      <a:Address>http://www.w3.org/2005/08/addressing/anonymous</a:Address>    </a:ReplyTo>    <a:To s:mustUnderstand=\"1\">" + GetRequestUrl() + "</a:To>  </s:Header>  <s:Body>    <t:RequestSecurityToken Context=\"uuid-" + contextId + "-1\" xmlns:t=\"http://schemas.xmlsoap.org/ws/2005/02/trust\">      <t:TokenType>http://schemas.xmlsoap.org/ws/2005/02/sc/sct</t:TokenType>      <t:RequestType>http://schemas.xmlsoap.org/ws/2005/02/trust/Issue</t:RequestType>      <t:KeySize>256</t:KeySize>      <t:BinaryExchange ValueType=\"http://schemas.xmlsoap.org/ws/2005/02/trust/spnego\" EncodingType=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-soap-message-security-1.0#Base64Binary\">" + token + "</t:BinaryExchange>    </t:RequestSecurityToken>  </s:Body></s:Envelope>";
            SetPostData(TextEncoder.GetBytes(envelope));
            ExecuteAction(ActionPost);
            string reply = TextEncoder.GetString(GetTransferredData());
            reader.ProcessText(reply);
            // The challenge comes back in a RequestSecurityTokenResponse directly under Body, not
            // inside a collection as in the final reply.
            reader.SetXPath("/Envelope/Body/RequestSecurityTokenResponse/BinaryExchange");
            byte[] challenge = CodecUtilities.Base64ToBytes(reader.GetCurrentText());
            string response = CodecUtilities.EncodeBase64ToString(ntlm.GetToken("NTLM", username, "", password, "", challenge, null));
            messageId = CodecUtilities.NewGuidText();
            string responseEnvelope = "<s:Envelope xmlns:s=\"http://www.w3.org/2003/05/soap-envelope\" xmlns:a=\"http://www.w3.org/2005/08/addressing\">  <s:Header>    <a:Action s:mustUnderstand=\"1\">http://schemas.xmlsoap.org/ws/2005/02/trust/RSTR/Issue</a:Action>    <a:MessageID>urn:uuid:" + messageId + "</a:MessageID>    <a:ReplyTo>      <a:Address>http://www.w3.org/2005/08/addressing/anonymous</a:Address>    </a:ReplyTo>    <a:To s:mustUnderstand=\"1\">" + GetRequestUrl() + "</a:To>  </s:Header>  <s:Body>    <t:RequestSecurityTokenResponse Context=\"uuid-" + contextId + "-1\" xmlns:t=\"http://schemas.xmlsoap.org/ws/2005/02/trust\"  xmlns:u=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd\">      <t:BinaryExchange ValueType=\"http://schemas.xmlsoap.org/ws/2005/02/trust/spnego\" EncodingType=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-soap-message-security-1.0#Base64Binary\">" + response + "</t:BinaryExchange>    </t:RequestSecurityTokenResponse>  </s:Body></s:Envelope>";
            SetPostData(TextEncoder.GetBytes(responseEnvelope));
            ExecuteAction(ActionPost);
            string finalReply = TextEncoder.GetString(GetTransferredData());
            // The reader is reset before parsing the final reply, because it still holds the first
            // one.
            reader.ResetState();
            reader.ProcessText(finalReply);
            bool[] secure = new bool[] { CodecUtilities.EqualsIgnoreCase(scheme, httpsScheme) };
            reader.SetXPath("/Envelope/Body/RequestSecurityTokenResponseCollection/RequestSecurityTokenResponse/RequestedProofToken/EncryptedKey/CipherData/CipherValue");
            byte[] cipher = CodecUtilities.Base64ToBytes(reader.GetCurrentText());
            string result = CodecUtilities.EncodeBase64ToString(ntlm.UnwrapMessage(cipher, 0, secure));
            reader.SetXPath("/Envelope/Body/RequestSecurityTokenResponseCollection/RequestSecurityTokenResponse/RequestedSecurityToken/SecurityContextToken");
            result = result + ";" + ((PrefixedAttribute)reader.GetAttributes().GetItem(0)).GetValue();
            reader.SetXPath("/Envelope/Body/RequestSecurityTokenResponseCollection/RequestSecurityTokenResponse/RequestedSecurityToken/SecurityContextToken/Identifier");
            result = result + ";" + reader.GetCurrentText();
            reader.SetXPath("/Envelope/Body/RequestSecurityTokenResponseCollection/RequestSecurityTokenResponse/Lifetime/Expires");
            result = result + ";" + reader.GetCurrentText();
            reader.SetXPath("/Envelope/Body/RequestSecurityTokenResponseCollection/RequestSecurityTokenResponse");
            return result + ";" + ((PrefixedAttribute)reader.GetAttributes().GetItem(0)).GetValue();
        }

        /// <summary>
        /// Levels: LogInfo and LogMessage log at 1, LogDebug at 2 and LogData at 3. Log drops
        /// anything above logLevel, so header and body dumps need level 3.
        /// </summary>
        public void LogInfo(string message)
        {
            LogMessage(message, LogCategoryInfo);
        }

        public void LogMessage(string message, string category)
        {
            Log(1, message, category);
        }

        public void LogData(string message, string category)
        {
            Log(3, message, category);
        }

        public void LogDebug(string message, string category)
        {
            Log(2, message, category);
        }

        public void Log(int level, string message, string category)
        {
            if (level > logLevel) return;
            RaiseLog(level, message, category);
        }

        /// <summary>
        /// Firewall traffic is logged at level 1. Exceptions from formatting or logging are caught
        /// and ignored, so they do not interrupt the exchange.
        /// </summary>
        protected internal override void OnResponseBytes(byte[] e)
        {
            base.OnResponseBytes(e);
            try
            {
                if (logLevel >= 1) LogMessage(FormatBinary(e), LogCategoryFirewallResponse);
            }
            catch (Exception) { }
        }

        protected internal override void OnRequestBytes(byte[] e)
        {
            base.OnRequestBytes(e);
            try
            {
                if (logLevel >= 1) LogMessage(FormatBinary(e), LogCategoryFirewallRequest);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Renders bytes for the log. Control bytes other than CR and LF become "0x" followed by
        /// FormatLongAsText, and every other byte is appended as the character with that code.
        /// </summary>
        private string FormatBinary(byte[] data)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < data.Length; i++)
            {
                byte b = data[i];
                if (b < 32 && b != 13 && b != 10) sb.Append("0x" + CodecUtilities.FormatLongAsText(b, 1));
                else sb.Append((char)b);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Handles named settings. A query returns the current value as text, and a set returns "".
        /// Some names are query-only, ResetTransferredData acts on a query, and unknown names go to
        /// the base class. AuthenticateAfterHeader is the negation of preAuthenticate, and
        /// ChunkSize also sets the HTTP/2 frame size. KerberosIncludePAC turns on internal Kerberos
        /// over TCP. SpnegoSecurityData runs the Kerberos exchange only when set to "kerberos", and
        /// the NTLM exchange otherwise.
        /// </summary>
        protected internal override string ApplyOption(PropertyRequest e)
        {
            if (e.Matches("UsePlatformHTTPClient"))
            {
                if (e.IsQuery()) return GetUsePlatformHttpClient().ToString();
                else SetUsePlatformHttpClient(e.GetBool());
            }
            else if (e.Matches("HttpVersion"))
            {
                if (e.IsQuery()) return GetHttpVersion();
                else SetHttpVersion(e.GetValue());
            }
            else if (e.Matches("UseChunkedEncoding"))
            {
                if (e.IsQuery()) return GetUseChunkedEncoding().ToString();
                else SetUseChunkedEncoding(e.GetBool());
            }
            else if (e.Matches("IgnoreInvalidChunkHeaders"))
            {
            }
            else if (e.Matches("AllowHTTPCompression"))
            {
                if (e.IsQuery()) return GetAllowCompression().ToString();
                else SetAllowCompression(e.GetBool());
            }
            else if (e.Matches("UserAgent"))
            {
                if (e.IsQuery()) return GetUserAgent();
                else SetUserAgent(e.GetValue());
            }
            else if (e.Matches("Authorization"))
            {
                if (e.IsQuery()) return GetAuthorization();
                else SetAuthorization(e.GetValue());
            }
            else if (e.Matches("AuthorizationString"))
            {
                if (e.IsQuery()) return GetAuthorizationString();
                else SetAuthorizationString(e.GetValue());
            }
            else if (e.Matches("TransferredDataLimit") || e.Matches("MaxTransferredData"))
            {
                if (e.IsQuery()) return transferredDataLimit + "";
                else transferredDataLimit = e.GetLongValue();
            }
            else if (e.Matches("TransferredData") && e.IsQuery())
            {
                return CodecUtilities.DecodeUtf8Bytes(GetTransferredData());
            }
            else if (e.Matches("ResetTransferredData") && e.IsQuery())
            {
                ResetReceivedData();
            }
            else if (e.Matches("TransferredHeaders") && e.IsQuery())
            {
                return GetTransferredHeaders();
            }
            else if (e.Matches("StatusLine") && e.IsQuery())
            {
                return GetStatusLine();
            }
            else if (e.Matches("TransferredRequest"))
            {
                if (e.IsQuery()) return GetTransferredRequest();
                else SetTransferredRequest(CodecUtilities.EqualsIgnoreCase(e.GetValue(), "On"));
            }
            else if (e.Matches("SentHeaders") && e.IsQuery())
            {
                // Returns the sent headers with the values of the SecureHeaderFields names masked.
                if (requestBytes != null) return MaskSecureHeaders(CodecUtilities.DecodeUtf8Bytes(requestBytes), secureHeaderFields);
                else return "";
            }
            else if (e.Matches("SecureHeaderFields"))
            {
                if (e.IsQuery()) return secureHeaderFields;
                else secureHeaderFields = e.GetValue();
            }
            else if (e.Matches("ReturnedContentType") && e.IsQuery())
            {
                return GetResponseContentType();
            }
            else if (e.Matches("KeepAlive"))
            {
                if (e.IsQuery()) return GetTcpKeepAlive().ToString();
                else SetTcpKeepAlive(e.GetBool());
            }
            else if (e.Matches("ProxyAuthScheme"))
            {
                if (e.IsQuery()) return proxySettings.GetAuthScheme() + "";
                else proxySettings.SetAuthScheme(e.GetInt());
            }
            else if (e.Matches("ProxyAuthorization"))
            {
                if (e.IsQuery()) return proxySettings.GetAuthorization();
                else proxySettings.SetProprietaryAuthorization(e.GetValue());
            }
            else if (e.Matches("ProxyPassword"))
            {
                if (e.IsQuery()) return proxySettings.GetPassword();
                else proxySettings.SetPassword(e.GetValue());
            }
            else if (e.Matches("ProxyUser"))
            {
                if (e.IsQuery()) return proxySettings.GetUserName();
                else proxySettings.SetUserName(e.GetValue());
            }
            else if (e.Matches("ProxyServer"))
            {
                if (e.IsQuery()) return proxySettings.GetHost();
                else proxySettings.SetHost(e.GetValue());
            }
            else if (e.Matches("ProxyPort"))
            {
                if (e.IsQuery()) return proxySettings.GetPort() + "";
                else proxySettings.SetPort(e.GetInt());
            }
            else if (e.Matches("ProxySSL"))
            {
                if (e.IsQuery()) return proxySettings.GetAuthLevel() + "";
                else proxySettings.SetAuthLevel(e.GetInt());
            }
            else if (e.Matches("ProxyKerberosSPN"))
            {
                if (e.IsQuery()) return proxySettings.GetDomain();
                else proxySettings.SetDomain(e.GetValue());
            }
            else if (e.Matches("IfModifiedSince"))
            {
                if (e.IsQuery()) return GetIfModifiedSince();
                else SetIfModifiedSince(e.GetValue());
            }
            else if (e.Matches("LocalFile"))
            {
                if (e.IsQuery()) return GetFilePath();
                else SetFilePath(e.GetValue());
            }
            else if (e.Matches("MaxHTTPCookies"))
            {
                if (e.IsQuery()) return maxCookies + "";
                else maxCookies = e.GetInt();
            }
            else if (e.Matches("MaxHeaders"))
            {
                if (e.IsQuery()) return maxHeaders + "";
                else maxHeaders = e.GetInt();
            }
            else if (e.Matches("AcceptEncoding"))
            {
                if (e.IsQuery()) return acceptEncoding ?? "";
                else acceptEncoding = e.GetValue();
            }
            else if (e.Matches("EncodeURL"))
            {
                if (e.IsQuery()) return GetEncodeUrl().ToString();
                else SetEncodeUrl(e.GetBool());
            }
            else if (e.Matches("EncodeQueryString"))
            {
                if (e.IsQuery()) return encodeQueryString.ToString();
                else encodeQueryString = e.GetBool();
            }
            else if (e.Matches("EncodeRedirectLocation"))
            {
                if (e.IsQuery()) return encodeRedirectLocation.ToString();
                else encodeRedirectLocation = e.GetBool();
            }
            else if (e.Matches("GetOn302Redirect"))
            {
                if (e.IsQuery()) return getOn302Redirect.ToString();
                else getOn302Redirect = e.GetBool();
            }
            else if (e.Matches("AbsoluteURI"))
            {
                if (e.IsQuery()) return absoluteUri.ToString();
                else absoluteUri = e.GetBool();
            }
            else if (e.Matches("AuthenticateAfterHeader"))
            {
                if (e.IsQuery()) return (!preAuthenticate).ToString();
                else preAuthenticate = !e.GetBool();
            }
            else if (e.Matches("PreAuthenticate"))
            {
                if (e.IsQuery()) return preAuthenticate.ToString();
                else preAuthenticate = e.GetBool();
            }
            else if (e.Matches("Append"))
            {
                if (e.IsQuery()) return append.ToString();
                else append = e.GetBool();
            }
            else if (e.Matches("PostDataAfterNegotiate"))
            {
                if (e.IsQuery()) return postDataAfterNegotiate.ToString();
                else postDataAfterNegotiate = e.GetBool();
            }
            else if (e.Matches("DontClearCookiesOnUrlChange"))
            {
                if (e.IsQuery()) return keepCookiesOnUrlChange.ToString();
                else keepCookiesOnUrlChange = e.GetBool();
            }
            else if (e.Matches("FollowRedirects"))
            {
                if (e.IsQuery()) return GetFollowRedirects() + "";
                else SetFollowRedirects(e.GetInt());
            }
            else if (e.Matches("MaxRedirectAttempts"))
            {
                if (e.IsQuery()) return maxRedirectAttempts + "";
                else maxRedirectAttempts = e.GetInt();
            }
            else if (e.Matches("HttpCookies"))
            {
                if (e.IsQuery()) return httpCookies ?? "";
                else httpCookies = e.GetValue();
            }
            else if (e.Matches("BytesTransferred") && e.IsQuery())
            {
                return bytesReceived + "";
            }
            else if (e.Matches("ChunkSize"))
            {
                if (e.IsQuery()) return chunkSize + "";
                else
                {
                    chunkSize = e.GetInt();
                    http2.SetMaxFrameSize(chunkSize);
                }
            }
            else if (e.Matches("AllowIdenticalRedirectURL"))
            {
                if (e.IsQuery()) return allowIdenticalRedirectUrl.ToString();
                else allowIdenticalRedirectUrl = e.GetBool();
            }
            else if (e.Matches("ProxyAuthenticateAfterHeader"))
            {
                if (e.IsQuery()) return (!proxyPreAuthenticate).ToString();
                else proxyPreAuthenticate = !e.GetBool();
            }
            else if (e.Matches("SpnegoSecurityData"))
            {
                if (!e.IsQuery() && CodecUtilities.EqualsIgnoreCase(e.GetValue(), "kerberos"))
                {
                    return GetKerberosSecurityData();
                }
                else
                    return GetNtlmSecurityData();
            }
            else if (e.Matches("OtherHeaders"))
            {
                if (e.IsQuery()) return GetOtherHeaders() ?? "";
                else SetOtherHeaders(e.GetValue());
            }
            else if (e.Matches("KerberosToken") && !e.IsQuery())
            {
                // The token becomes a proprietary Authorization header of the form "Negotiate
                // <token>".
                SetAuthScheme(AuthProprietary);
                SetAuthorization("Negotiate " + e.GetValue());
            }
            else if (e.Matches("NegotiatedHTTPVersion") && e.IsQuery())
            {
                return negotiatedHttpVersion;
            }
            else if (e.Matches("LogLevel"))
            {
                if (e.IsQuery()) return GetLogLevel() + "";
                else SetLogLevel(e.GetInt());
            }
            else if (e.Matches("AllowNTLMFallback"))
            {
                if (e.IsQuery()) return allowNtlmFallback.ToString();
                else allowNtlmFallback = e.GetBool();
            }
            else if (e.Matches("AllowHTTPFallback"))
            {
                if (e.IsQuery()) return allowHttpFallback.ToString();
                else allowHttpFallback = e.GetBool();
            }
            else if (e.Matches("HTTP2HeadersWithoutIndexing"))
            {
                if (e.IsQuery()) return http2.GetConnectionHeader();
                else http2.SetConnectionHeader(e.GetValue());
            }
            else if (e.Matches("UseInternalKerberos"))
            {
                if (e.IsQuery()) return useInternalKerberos.ToString();
                else useInternalKerberos = e.GetBool();
            }
            else if (e.Matches("KerberosKeytabFile"))
            {
                return kerberos.KerberosOption(e);
            }
            else if (e.Matches("KerberosEncryptionTypes"))
            {
                return kerberos.KerberosOption(e);
            }
            else if (e.Matches("KerberosUseTCP"))
            {
                if (e.IsQuery()) return kerberos.GetUseTcp().ToString();
                else kerberos.SetUseTcp(e.GetBool());
            }
            else if (e.Matches("KerberosCredentialsCacheFile"))
            {
                if (e.IsQuery()) return kerberos.GetCredentialsCacheFile();
                else kerberos.SetCredentialsCacheFile(e.GetValue());
            }
            else if (e.Matches("KerberosTGSKDCHost"))
            {
                if (e.IsQuery()) return kerberos.GetTgsKdcHost();
                else kerberos.SetTgsKdcHost(e.GetValue());
            }
            else if (e.Matches("KerberosTGSKDCPort"))
            {
                if (e.IsQuery()) return kerberos.GetTgsKdcPort() + "";
                else kerberos.SetTgsKdcPort(e.GetInt());
            }
            else if (e.Matches("KerberosTGSRealm") || e.Matches("KerberosServiceRealm"))
            {
                if (e.IsQuery()) return kerberos.GetTgsRealm();
                else kerberos.SetTgsRealm(e.GetValue());
            }
            else if (e.Matches("KerberosKDCPort"))
            {
                if (e.IsQuery()) return kerberos.GetKdcPort() + "";
                else kerberos.SetKdcPort(e.GetInt());
            }
            else if (e.Matches("KerberosAutoRefreshToken"))
            {
                if (e.IsQuery()) return kerberos.GetAutoRefreshToken().ToString();
                else kerberos.SetAutoRefreshToken(e.GetBool());
            }
            else if (e.Matches("KerberosMaxAuthRetryCount"))
            {
                if (e.IsQuery()) return kerberos.GetMaxAuthRetryCount() + "";
                else kerberos.SetMaxAuthRetryCount(e.GetInt());
            }
            else if (e.Matches("KerberosGSSChecksum"))
            {
                if (e.IsQuery()) return kerberos.Setting("GSSChecksum");
                else kerberos.Setting("GSSChecksum=" + e.GetValue());
            }
            else if (e.Matches("KerberosIncludePAC"))
            {
                if (e.IsQuery()) return kerberos.Setting("IncludePAC");
                else
                {
                    useInternalKerberos = true;
                    kerberos.SetUseTcp(true);
                    kerberos.Setting("IncludePAC=" + e.GetBool().ToString());
                }
            }
            else if (e.Matches("KerberosIntermediateTGSCount"))
            {
                if (e.IsQuery()) return kerberos.Setting("IntermediateTGSCount");
                else kerberos.Setting("IntermediateTGSCount=" + e.GetInt());
            }
            else if (e.Matches("KerberosIntermediateTGSKDCHosts"))
            {
                if (e.IsQuery()) return kerberos.Setting("IntermediateTGSKDCHosts");
                else kerberos.Setting("IntermediateTGSKDCHosts=" + e.GetValue());
            }
            else if (e.Matches("KerberosIntermediateTGSKDCPorts"))
            {
                if (e.IsQuery()) return kerberos.Setting("IntermediateTGSKDCPorts");
                else kerberos.Setting("IntermediateTGSKDCPorts=" + e.GetInt());
            }
            else if (e.Matches("KerberosIntermediateTGSRealms"))
            {
                if (e.IsQuery()) return kerberos.Setting("IntermediateTGSRealms");
                else kerberos.Setting("IntermediateTGSRealms=" + e.GetValue());
            }
            else if (e.Matches("RetryErrorCodes"))
            {
                if (e.IsQuery()) return retryErrorCodes;
                else retryErrorCodes = e.GetValue();
            }
            else if (e.Matches("UseIDNs"))
            {
                if (e.IsQuery()) return useIdns.ToString();
                else useIdns = e.GetBool();
            }
            else if (e.Matches("PreserveConnection"))
            {
                if (e.IsQuery()) return preserveConnection.ToString();
                else preserveConnection = e.GetBool();
            }
            else if (e.Matches("FireTransferForProxyAuthErrors"))
            {
                if (e.IsQuery()) return fireTransferForProxyAuthErrors.ToString();
                else fireTransferForProxyAuthErrors = e.GetBool();
            }
            else if (e.Matches("AlwaysFireStartTransfer"))
            {
                if (e.IsQuery()) return alwaysFireStartTransfer.ToString();
                else alwaysFireStartTransfer = e.GetBool();
            }
            else if (e.Matches("UsePlatformDeflate"))
            {
                if (e.IsQuery()) return contentDecoder.IsRawDeflate().ToString();
                else contentDecoder.SetRawDeflate(e.GetBool());
            }
            else if (e.Matches("CompressHTTPRequest"))
            {
                if (e.IsQuery()) return contentDecoder.IsComplete().ToString();
                else contentDecoder.SetComplete(e.GetBool());
            }
            else if (e.Matches("CalculateAuthorization"))
            {
                if (e.IsQuery()) return calculateAuthorization.ToString();
                else calculateAuthorization = e.GetBool();
            }
            else if (e.Matches("InBufferSize"))
            {
                // The body buffer is grown to the requested size, and the setting is also passed
                // on to the base class.
                if (!e.IsQuery()) transferredData.Reserve(e.GetInt());
                return base.ApplyOption(e);
            }
            else if (e.Matches("HTTP2LocalWindowSize"))
            {
                if (e.IsQuery()) return http2.GetInitialWindowSize() + "";
                else http2.SetInitialWindowSize(e.GetInt());
            }
            else if (e.Matches("ReuseDigest"))
            {
                if (e.IsQuery()) return reuseDigest.ToString();
                else reuseDigest = e.GetBool();
            }
            else if (e.Matches("HTTP2KeepaliveInterval"))
            {
                if (e.IsQuery()) return http2.GetReadTimeout() + "";
                else http2.SetReadTimeout(e.GetInt());
            }
            else if (e.Matches("FallBackToHttpProxy"))
            {
                if (e.IsQuery()) return fallBackToHttpProxy.ToString();
                else fallBackToHttpProxy = e.GetBool();
            }
            else return base.ApplyOption(e);
            return "";
        }

        /// <summary>
        /// Event forwarders. Each does nothing when no IHttpStreamEvents target was supplied.
        /// </summary>
        public override void RaiseConnected(int e, string o)
        {
            if (events != null) events.FireConnected(e, o);
        }

        public override void RaiseConnectionStatus(string e, int o, string description, string detail)
        {
            if (events != null) events.FireConnectionStatus(e, o, description);
        }

        public override void RaiseDisconnected(int e, string o)
        {
            if (events != null) events.FireDisconnected(e, o);
        }

        public override void OnProgress(int e)
        {
            if (events != null) events.FireStartTransfer(e);
        }

        /// <summary>
        /// The percentage comes from the progress tracker for the same direction.
        /// </summary>
        public override void OnData(int e, long o, byte[] data)
        {
            RaiseTransfer(e, o, ProgressTrackers[e].GetPercent(o), data);
        }

        public virtual void RaiseTransfer(int e, long o, int percent, byte[] data)
        {
            if (events != null) events.FireTransfer(e, o, percent, data);
        }

        /// <summary>
        /// Outgoing bytes reported to this method are captured when TransferredRequest is on, and
        /// are also added to totalBytesReceived.
        /// </summary>
        public override void ReportBytes(int e, byte[] o)
        {
            if (transferredRequestBuffer != null)
            {
                transferredRequestBuffer.Append(o, 0, o.Length);
            }
            totalBytesReceived += e;
            base.ReportBytes(e, o);
        }

        public override void OnFinished(int e)
        {
            if (events != null) events.FireEndTransfer(e);
        }

        public override void OnStatus(int e, string o)
        {
            if (events != null) events.FireError(e, o);
        }

        /// <summary>
        /// Stores a response header while maxHeaders allows it. An empty name marks a continuation
        /// line, which is appended to the last header. The Header event fires whether or not the
        /// header was stored, so with maxHeaders 2 a third header is reported but not kept.
        /// </summary>
        public void AddResponseHeader(string e, string o)
        {
            if (e.Length == 0)
            {
                if (maxHeaders == -1 || responseHeaders.GetCount() <= maxHeaders) ((FtpCommand)responseHeaders.Last()).AppendArgument(o);
            }
            else
            {
                if (maxHeaders == -1 || responseHeaders.GetCount() < maxHeaders) responseHeaders.Add(new FtpCommand(e, o));
            }

            FireHeader(e, o);
        }

        /// <summary>
        /// Header events stop once a background error is pending.
        /// </summary>
        public virtual void FireHeader(string e, string o)
        {
            if (events != null && BackgroundError == null) events.FireHeader(e, o);
        }

        public virtual void FireStatus(string e, int o, string description)
        {
            if (events != null) events.FireStatus(e, o, description);
        }

        public override void RaiseLog(int e, string o, string category)
        {
            if (events != null) events.FireLog(e, o, category);
        }

        /// <summary>
        /// Replaces a cookie that Equals an existing one, or otherwise adds it while the list is
        /// below maxCookies. The SetCookie event fires even when the limit drops the cookie.
        /// </summary>
        public void StoreCookie(Cookie e)
        {
            int index = IndexOfCookie(e);
            if (index != -1) cookies.SetItem(e, index);
            else if (maxCookies == -1 || cookies.GetCount() < maxCookies) cookies.Add(e);

            FireSetCookie(e._9g(), e._VPC(), e._NC(), e._oVc(), e._qgA(), e._2n());
        }

        public virtual void FireSetCookie(string name, string value, string expires, string domain, string path, bool secure)
        {
            if (events != null && BackgroundError == null) events.FireSetCookie(name, value, expires, domain, path, secure);
        }

        /// <summary>
        /// The handler can set o[0] to false to refuse the redirect.
        /// </summary>
        public virtual void FireRedirect(string e, bool[] o)
        {
            if (events != null) events.FireRedirect(e, o);
        }
    }
}
