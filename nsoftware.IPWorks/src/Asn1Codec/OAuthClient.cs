/*
 * Obtains OAuth access tokens over HTTP and turns them into a Bearer authorization header. The
 * flow is picked from the client profile and grant type: browser authorization code with a local
 * redirect listener, implicit, password, client credentials, device code polling, a signed JWT
 * assertion, or an admin consent URL. GetAuthorizationHeader dispatches to one Authorize method,
 * and most of these end in RequestToken and PostTokenRequest, which parse the JSON reply into
 * responseFields and copy the token fields into state. The responseFields list is shared: entries
 * flagged enabled are outgoing URL parameters, and the others are values from the last reply or
 * redirect. GetCachedAccessToken wraps the whole flow with an in-memory cache and an optional file
 * cache guarded by a ".lock" file. Browser redirects arrive in HandleRedirect, which hands work
 * from a foreign thread to the calling thread through a pending queue.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using Support;

namespace Asn1Codec
{
    internal class OAuthClient : HttpRequestClient2
    {
        /// <summary>
        /// Error codes carried by the MailException instances thrown below, each tied to one check.
        /// For example, 802 comes from BuildAuthorizationUrl or RequestDeviceCode when
        /// ServerAuthURL is empty, and 811 comes from any reply that is not JSON or that carries an
        /// "error" field.
        /// </summary>
        public const int ErrorNoAccessToken = 801;
        public const int ErrorServerAuthUrlMissing = 802;
        public const int ErrorClientIdMissing = 803;
        public const int ErrorReserved804 = 804;
        public const int ErrorReserved805 = 805;
        public const int ErrorUnsupportedTokenType = 806;
        public const int ErrorReserved807 = 807;
        public const int ErrorReserved808 = 808;
        public const int ErrorAuthorizationCodeMissing = 809;
        public const int ErrorServerTokenUrlMissing = 810;
        public const int ErrorServerResponse = 811;
        public const int ErrorServiceNotFound = 812;

        public const int ErrorInvalidJwtAlgorithm = 814;
        public const int ErrorJwtSignatureFailed = 815;

        /// <summary>
        /// ClientProfile values. GetAuthorizationHeader switches on them to pick an Authorize
        /// method, and any other value falls through with no request made.
        /// </summary>
        private const int ApplicationProfile = 0;
        private const int WebServerProfile = 1;
        private const int DeviceProfile = 2;
        private const int MobileProfile = 3;
        private const int BrowserProfile = 4;
        private const int JwtProfile = 5;
        private const int AdminConsentProfile = 6;

        /// <summary>
        /// GrantType values. They are consulted only under the application and mobile profiles,
        /// except that PKCE in BuildAuthorizationUrl and RequestToken checks for
        /// AuthorizationCodeGrant under any profile.
        /// </summary>
        public const int AuthorizationCodeGrant = 0;
        public const int ImplicitGrant = 1;
        public const int PasswordGrant = 2;
        public const int ClientCredentialsGrant = 3;

        public const int DefaultGrant = 3;

        /// <summary>
        /// AuthMethod values used by RequestToken. Form puts client_id and client_secret in the
        /// POST body, while Basic sends them as HTTP basic credentials and leaves them out of the
        /// body.
        /// </summary>
        public const int AuthMethodForm = 0;
        public const int AuthMethodBasic = 1;

        /// <summary>
        /// CodeChallengeMethod values. Any value other than NoCodeChallenge makes
        /// BuildAuthorizationUrl create a code_challenge and makes RequestToken send the matching
        /// code_verifier.
        /// </summary>
        public const int NoCodeChallenge = 0;
        public const int PlainCodeChallenge = 1;
        public const int S256CodeChallenge = 2;

        /// <summary>
        /// Internal token type codes. GetAuthorizationHeader rejects any type other than Bearer
        /// with error 806.
        /// </summary>
        private const int BearerTokenType = 0;
        private const int MacTokenType = 1;

        /// <summary>
        /// Action codes passed to ExecuteAction on the HTTP base class.
        /// </summary>
        private const int HttpGet = 1;
        private const int HttpPost = 2;
        private const int HttpReset = 4;

        private const int FollowRedirectsAlways = 1;
        private const int BasicAuthScheme = 0;
        private const int ResponseDirection = 1;

        /// <summary>
        /// Transform selectors passed to CodecUtilities: URL coding is applied to the access token
        /// in headers and redirect values, and Base64Url is applied to the JWT segments.
        /// </summary>
        private const int UrlCodingTransform = 3;
        private const int Base64UrlTransform = 14;

        /// <summary>
        /// Certificate store type set by LoadJwtJsonKey when a JSON key file supplies a
        /// private_key, so SignJwt reads the key from that text.
        /// </summary>
        private const int PemKeyBlobStore = 7;

        /// <summary>
        /// Rs256 is the only "alg" that AuthorizeJwt accepts. RsaSha256 is the alias that the
        /// JWTSignatureAlgorithm setting reads and writes through GetJwtAlgorithm and
        /// SetJwtAlgorithm.
        /// </summary>
        private const string Rs256 = "RS256";
        private const string RsaSha256 = "RSA-SHA256";

        /// <summary>
        /// The services endpoint is queried by DiscoverOffice365Service. The resource URL is
        /// requested as the first token's "resource" when a service capability and API version are
        /// set but no resource is.
        /// </summary>
        private const string DiscoveryServicesUrl = "https://api.office.com/discovery/v2.0/me/services";
        private const string DiscoveryResourceUrl = "https://api.office.com/discovery/";
        /// <summary>
        /// Path that the fragment-resolver page calls back on, carrying the URL fragment as a query
        /// string; HandleRedirect treats a request on this path as a hit on the root path.
        /// </summary>
        private const string FragmentResolverPath = "/nsoftwareURLFragmentResolver";

        // serialized settings.
        public const string OauthGrantType = "OauthGrantType";
        /// <summary>
        /// Names used both in the cache key and in the lines of the token cache file.
        /// LoadTokenCacheFile compares them with case-sensitive Equals, so the file must spell them
        /// exactly.
        /// </summary>
        public const string OauthClientID = "OauthClientID";
        public const string OauthClientSecret = "OauthClientSecret";
        public const string OauthServerAuthURL = "OauthServerAuthURL";
        public const string OauthServerTokenURL = "OauthServerTokenURL";
        public const string OauthAuthorizationScope = "OauthAuthorizationScope";
        public const string OauthTokenTimestamp = "OauthTokenTimestamp";
        public const string OauthTokenExpiresIn = "OauthTokenExpiresIn";
        public const string OauthToken = "OauthToken";
        public const string OauthRefreshToken = "OauthRefreshToken";

        /// <summary>
        /// LockFile and UnlockFile retry for this many milliseconds, and LockFile treats a lock
        /// file older than this as stale.
        /// </summary>
        public const int LockTimeoutMs = 2000;

        /// <summary>
        /// Set in the constructor only when the owner implements IOAuthEvents; while it is null,
        /// every On and Fire forwarder below does nothing.
        /// </summary>
        private IOAuthEvents events = null;

        private String accessToken, authorizationCode, scope;
        private String authorizationUrl, clientId;
        /// <summary>
        /// Holds one of the profile constants; it is not range-checked, and an unknown value makes
        /// GetAuthorizationHeader skip every flow.
        /// </summary>
        private int clientProfile = 0;
        private String clientSecret;
        private String refreshToken, redirectUri;
        private String serverAuthUrl, serverTokenUrl;

        /// <summary>
        /// webServer is the local redirect listener, and pendingRequests queues redirects that
        /// arrive on a thread other than the calling one until ProcessPending or WaitFor flushes
        /// them.
        /// </summary>
        private RequestSession webServer = null;
        private PendingPairQueue pendingRequests = null;

        /// <summary>
        /// True means the next authorization step rebuilds authorizationUrl. Setting
        /// AuthorizationURL to a non-empty value makes it false so the given URL is used once, and
        /// each flow sets it back to true after that use.
        /// </summary>
        private bool buildAuthorizationUrl = true;

        private int tokenType = 0;

        /// <summary>
        /// Shared list of HeaderEntry items. Entries with the enabled flag are request parameters
        /// for BuildAuthorizationUrl and RequestAdminConsent, and the others hold fields from the
        /// last token reply or implicit redirect. PostTokenRequest clears the whole list, both
        /// kinds included.
        /// </summary>
        private ObjectList responseFields = new ObjectList();

        /// <summary>
        /// HTML bodies that HandleRedirect returns to the browser when a root-path redirect did or
        /// did not yield a code or token; OnReturnUrl can replace them per request.
        /// </summary>
        private string successPage = "<html><body><h3 style='color:green;margin:30px'>OAuth Get Authorization Successful!</h3></body></html>";
        private string failedPage = "<html><body><h3 style='color:red;margin:30px'>OAuth Get Authorization Failed!</h3></body></html>";


        /// <summary>
        /// When false, AuthorizeWithBrowser and AuthorizeImplicit stop the listener after each
        /// wait, so the next flow has to start it again.
        /// </summary>
        private bool reuseWebServer = true;
        private string webServerHost = "localhost";
        /// <summary>
        /// Seconds between device token polls. RequestDeviceCode overwrites it with the server's
        /// "interval", and PollDeviceToken also subtracts it from expiresIn on each round.
        /// </summary>
        private int pollingInterval = 5;
        /// <summary>
        /// Token or device code lifetime in seconds. The default of 1000 applies until a reply
        /// supplies expires_in; PollDeviceToken counts it down, and GetCachedAccessToken stores it
        /// with the token.
        /// </summary>
        private int expiresIn = 1000;

        /// <summary>
        /// One parser shared by the discovery, token and token-info replies. Each use resets it
        /// first, so parsed state never carries over between replies.
        /// </summary>
        private JsonDomParser jsonParser = null;

        private string state = "";
        private string responseType = "";

        /// <summary>
        /// Browser wait limit, multiplied by TimeoutInMilliseconds to build browserDeadline; 0
        /// disables the deadline, so the wait ends only on a redirect or an interrupt.
        /// </summary>
        private int browserResponseTimeout = 0;
        private string tokenInfoUrl = "";

        /// <summary>
        /// Parallel lists filled by ValidateTokenInfo: index i of the names list pairs with index i
        /// of the values list.
        /// </summary>
        private ObjectList tokenInfoFieldNames = new ObjectList();
        private ObjectList tokenInfoFieldValues = new ObjectList();

        private long browserDeadline = 0L;
        /// <summary>
        /// Set by Interrupt and cleared by GetAuthorizationHeader and InitializeFields; the
        /// browser, polling and wait loops check it to stop early.
        /// </summary>
        private bool interrupted = false;

        private int grantType = 0;
        private string jwtCertStorePassword = "";
        private string jwtCertSubject = "*";

        private string jwtSubject = "";
        private string jwtIssuer = "";
        private string jwtAudience = "";
        private int jwtValidityTime = 3600;
        /// <summary>
        /// Stored as "RS256" internally even when set as "RSA-SHA256"; AuthorizeJwt rejects any
        /// other value.
        /// </summary>
        private string jwtSignatureAlgorithm = Rs256;
        /// <summary>
        /// Rebuilt by AuthorizeJwt as header.claims.signature and sent as the assertion by
        /// RequestToken under the JWT profile.
        /// </summary>
        private string jwtAssertion = "";
        private string jwtJsonKey = "";

        /// <summary>
        /// Together with jwtCertStore, jwtCertStorePassword and jwtCertSubject, this selects the
        /// certificate that SignJwt loads; LoadJwtJsonKey overwrites all four.
        /// </summary>
        private int jwtCertStoreType = 0;
        private string jwtCertStore = "";

        /// <summary>
        /// Parallel lists of extra form variables. Their names are appended raw and their values
        /// URL-encoded to the password, client-credentials and code token bodies, and the
        /// "resource" entry doubles as the Office 365 resource.
        /// </summary>
        private PropertyNameList formVarNames = new PropertyNameList();
        private PropertyNameList formVarValues = new PropertyNameList();

        /// <summary>
        /// When capability and API version are both set, RequestToken triggers service discovery;
        /// office365ServiceEndpoint receives the matched service's endpoint.
        /// </summary>
        private string office365ServiceCapability = "";
        private string office365ServiceApiVersion = "";
        private string office365ServiceEndpoint = "";

        // Office 365 Admin Consent Framework
        private string adminConsentTenant = "";
        /// <summary>
        /// Filled from the admin-consent redirect query by HandleRedirect, and read back through
        /// the Microsoft365AdminConsent* settings.
        /// </summary>
        private string adminConsentError = "";
        private string adminConsentErrorDescription = "";
        private bool adminConsentGranted = false;
        /// <summary>
        /// When false, GetAuthorizationHeader does not fail on an empty access token, so a flow
        /// that only yields a code or URL can return.
        /// </summary>
        private bool accessTokenRequired = true;
        /// <summary>
        /// When true, implicit-grant redirects first get a script page that re-sends the URL
        /// fragment to FragmentResolverPath, since a browser does not send a fragment to the
        /// server.
        /// </summary>
        private bool useFragmentResolver = false;

        /// <summary>
        /// When true, RequestToken sends "redirect_uri=" even if redirectUri is empty.
        /// </summary>
        private bool includeEmptyRedirectUri = true;
        private int authMethod = 0;

        private int codeChallengeMethod = 0;
        private bool hostedRedirect = false;
        /// <summary>
        /// Written by CreateCodeChallenge during BuildAuthorizationUrl and sent as code_verifier by
        /// RequestToken, so both steps must run on the same instance in that order.
        /// </summary>
        private string codeVerifier = "";
        /// <summary>
        /// Path of the token cache file; an empty value limits caching to memory, because both the
        /// file write and the file load return early.
        /// </summary>
        private string tokenCacheFile = "";

        /// <summary>
        /// cacheKeys[i] owns the four cacheValues slots 4i to 4i+3, holding token, refresh token,
        /// timestamp in milliseconds and expiry in seconds. For example, key 1 uses slots 4 to 7.
        /// </summary>
        private List<string> cacheKeys = new List<string>();
        private List<string> cacheValues = new List<string>();

        /// <summary>
        /// Value sent as grant_type by PollDeviceToken; it can be changed through the
        /// DeviceGrantType setting.
        /// </summary>
        private string deviceGrantType = "http://oauth.net/grant_type/device/1.0";
        /// <summary>
        /// Passed to RunCommand as the CreateNoWindow flag of the browser launcher process.
        /// </summary>
        private bool createNoWindow = true;

        public OAuthClient(object owner, object syncObject) : base(owner, syncObject)
        {
            if (owner is IOAuthEvents)
            {
                // Events go to the owner only when it implements IOAuthEvents; otherwise events
                // stays null.
                events = (IOAuthEvents)owner;
            }
            // The listener, the pending queue and the parser share syncObject with the base
            // client, so their waits and pulses use one monitor.
            webServer = new RequestSession(this, syncObject);
            pendingRequests = new PendingPairQueue(this, syncObject);
            jsonParser = new JsonDomParser(this, syncObject);
            // Token and discovery requests follow HTTP redirects; FireRedirect below still lets
            // the owner see each one.
            SetFollowRedirects(FollowRedirectsAlways);
            // Puts every reset-able field in its empty state; InitializeFields lists which fields
            // this covers.
            InitializeFields();
        }

        public string GetAccessToken()
        {
            return accessToken;
        }

        public void SetAccessToken(string value)
        {
            accessToken = value;
        }

        public string GetAuthorizationCode() 
        {
            return authorizationCode;
        }

        public void SetAuthorizationCode(string value) 
        {
            authorizationCode = value;
        }

        public string GetScope()
        {
            return scope;
        }

        public void SetScope(string value)
        {
            scope = value;
        }

        public string GetClientId()
        {
            return clientId;
        }

        public void SetClientId(string value)
        {
            clientId = value;
        }

        public int GetClientProfile()
        {
            return clientProfile;
        }

        public void SetClientProfile(int value)
        {
            clientProfile = value;
        }

        public string GetClientSecret()
        {
            return clientSecret;
        }

        public void SetClientSecret(string value)
        {
            clientSecret = value;
        }

        public int GetGrantType()
        {
            return grantType;
        }

        /// <summary>
        /// Values outside 0 to 3 fall back to AuthorizationCodeGrant, so SetGrantType(7) and
        /// SetGrantType(-1) both store 0.
        /// </summary>
        public void SetGrantType(int value)
        {
            grantType = value;
            if (grantType < 0 || grantType > 3) grantType = 0;
        }

        public ObjectList GetResponseFields()
        {
            return responseFields;
        }

        public string GetRefreshToken()
        {
            return refreshToken;
        }

        public void SetRefreshToken(string value)
        {
            refreshToken = value;
        }

        public string GetRedirectUri()
        {
            return redirectUri;
        }

        public void SetRedirectUri(string value)
        {
            redirectUri = value;
        }

        public string GetServerAuthUrl()
        {
            return serverAuthUrl;
        }

        public void SetServerAuthUrl(string value)
        {
            serverAuthUrl = value;
        }

        public string GetServerTokenUrl() 
        {
            return serverTokenUrl;
        }

        public void SetServerTokenUrl(string value) 
        {
            serverTokenUrl = value;
        }

        public void SetTokenType(string value) 
        {
            // The comparison ignores case, so "Bearer" and "BEARER" both select BearerTokenType.
            // An unknown value such as "pop" leaves tokenType unchanged, and a null value throws
            // NullReferenceException at ToLower.
            value = value.ToLower(CultureInfo.InvariantCulture);
            if (value.Equals("bearer")) tokenType = BearerTokenType;
            else if (value.Equals("mac")) tokenType = MacTokenType;
        }

        /// <summary>
        /// Maps tokenType back to a display name for the AuthorizationTokenType setting; a code
        /// other than the two known ones reads as "Unknown".
        /// </summary>
        public string GetTokenTypeName() 
        {
            switch (tokenType) 
            {
                case BearerTokenType:
                    return "Bearer";
                case MacTokenType:
                    return "MAC";
                default:
                    return "Unknown";
            }
        }

        public int GetExpiresIn()
        {
            return expiresIn;
        }

        /// <summary>
        /// An empty or null value keeps the previous expiresIn; any other value goes through
        /// ParseInt.
        /// </summary>
        private void SetExpiresIn(string value)
        {
            if (!IsEmpty(value))
            {
                expiresIn = ParseInt(value);
            }
        }

        public string GetJwtJsonKey() 
        {
            return jwtJsonKey;
        }

        /// <summary>
        /// True only when grant is the configured grant type and the profile is application or
        /// mobile, the two profiles in which GetAuthorizationHeader looks at the grant type.
        /// </summary>
        private bool IsApplicationGrant(int grant) 
        {
            return grant == grantType && (clientProfile == ApplicationProfile || clientProfile == MobileProfile);
        }

        /// <summary>
        /// The value may be either a path to a JSON key file or the JSON text itself. A private_key
        /// field switches SignJwt to a PEM blob store with no password and subject "*", and
        /// client_email becomes the JWT issuer. Any failure is swallowed, so on bad input
        /// jwtJsonKey is still recorded while the other JWT fields keep their old values.
        /// </summary>
        public void LoadJwtJsonKey(string value) 
        {
            jwtJsonKey = value;

            string jsonStr = value;
            FileReadStream stream = null;
            try
            {
                FilePath file = new FilePath(jsonStr);
                // When no file exists at that path, the value itself is parsed as JSON text.
                if (file.Exists()) 
                {
                    stream = new FileReadStream(file);
                    byte[] fileBytes = new byte[stream.GetLength()];
                    stream.Read(fileBytes, 0, fileBytes.Length);
                    jsonStr = CodecUtilities.DecodeUtf8TrimNull(fileBytes);
                }
                // A separate parser is used here, so loading a key does not disturb the DOM held
                // by the shared jsonParser.
                JsonDomParser json = new JsonDomParser(null, new Object());
                json.SetBuildDom(true);
                json.SetFullStringMode(true);
                json.FeedText(jsonStr);

                string privateKey = GetJsonValue(json, "/json/private_key");
                // Missing fields come back as "" from GetJsonValue, so an absent private_key
                // leaves the current certificate settings untouched.
                if (privateKey.Length > 0)
                {
                    jwtCertStore = privateKey;
                    jwtCertStoreType = PemKeyBlobStore;
                    jwtCertStorePassword = "";
                    jwtCertSubject = "*";
                }

                // get client email
                string clientEmail = GetJsonValue(json, "/json/client_email");
                if (clientEmail.Length > 0) jwtIssuer = clientEmail;
            }
            catch (Exception)
            {

            }
            finally
            {
                // The stream is closed whether parsing succeeded or not, and errors on close are
                // ignored.
                if (stream != null)
                {
                    try
                    {
                        stream.Close();
                    }
                    catch (Exception) { }
                    stream = null;
                }
            }
        }

        private static bool IsEmpty(string s) 
        {
            // Null and "" are treated alike, so callers never need a separate null check.
            return (s == null || !(s.Length > 0) );
        }

        private static bool EqualsNonEmpty(string s1, string s2) {
            // Both values must be non-empty, so EqualsNonEmpty("", "") is false; PollDeviceToken
            // relies on this to leave its loop once no error comes back.
            if (IsEmpty(s1) || IsEmpty(s2)) return false;
            // The comparison is case-insensitive under invariant lowercasing, so
            // "Authorization_Pending" matches "authorization_pending".
            return s1.ToLower(CultureInfo.InvariantCulture).Equals(s2.ToLower(CultureInfo.InvariantCulture));
        }

        // Data access methods.

        private string GetResponseValue(string name) {
            // Looks only at reply entries, those without the enabled flag, and returns "" when the
            // name is absent.
            int i = FindResponseField(name, false);
            if (i < 0) return "";
            return ((HeaderEntry)responseFields.GetItem(i)).GetValue();
        }

        private int FindResponseField(string name, bool isRequestParam) {
            // The lookup name is lowercased and compared exactly, so it matches stored names that
            // are lowercase. The isRequestParam flag keeps request parameters and reply fields of
            // the same name apart.
            name = name.ToLower(CultureInfo.InvariantCulture);

            for (int i = 0; i < responseFields.Count(); i++) {
                HeaderEntry x = (HeaderEntry)responseFields.GetItem(i);
                if (x.IsEnabled() == isRequestParam && x.GetName().Equals(name)) 
                {
                    return i;
                }
            }
            return -1;
        }

        private void AddRequestParam(string name, string value)
        {
            // An existing request parameter is kept rather than overwritten, and empty values are
            // skipped. A value set earlier through SetResponseField therefore wins over the
            // defaults that BuildAuthorizationUrl adds.
            if (FindResponseField(name, true) < 0 && !IsEmpty(value)) responseFields.Add(new HeaderEntry(name, value));
        }

        /// <summary>
        /// Runs after the first token is obtained for the discovery resource. It lists the services
        /// with that token, picks the first one whose capability and API version match the
        /// settings, stores its endpoint, makes its resource id the "resource" form variable, and
        /// then refreshes the token for that resource. It throws 812 when nothing matches.
        /// </summary>
        private void DiscoverOffice365Service()
        {
            MailException ex = null;
            // The current Authorization header is saved and restored in the finally block below,
            // so the discovery bearer header does not leak into later requests.
            string oldAuthorization = GetAuthorization();
            string res = null;

            try
            {
                // Cancels whatever the base client is doing before it is reused for the GET.
                Cancel();
                // Uses the token from the first request; it is URL-coded the same way as in
                // GetAuthorizationHeader.
                SetAuthorization("Bearer " + CodecUtilities.TransformUtf8ToTrimmedString(UrlCodingTransform, accessToken));

                SetUrl(DiscoveryServicesUrl);
                ExecuteAction(HttpGet);

            }
            catch (MailException error)
            {
                ex = error;
            }
            finally
            {
                SetAuthorization(oldAuthorization);
            }

            // A failed request that still returned a body is parsed anyway, and its error is
            // rethrown only after parsing. A failure with no body rethrows at once.
            String response = TextEncoder.Decode(GetTransferredData());
            if (ex != null && IsEmpty(response)) throw ex;
            response = response.Trim();

            if (response.StartsWith("{", StringComparison.Ordinal))
            {
                jsonParser.Reset();
                jsonParser.SetBuildDom(true);
                jsonParser.SetFullStringMode(true);
                jsonParser.FeedText(response);

                string path = "/json/value";
                if (jsonParser.PathExists(path))
                {
                    jsonParser.ValidatePath(path);

                    int n = jsonParser.GetSelectedChildCount();
                    // JSON array elements are addressed with 1-based indices, so the first service
                    // is "/json/value/[1]".
                    for (int i = 1; i <= n; i++)
                    {
                        string elementBasePath = path + "/[" + i + "]";
                        jsonParser.ValidatePath(elementBasePath);

                        // look for service of the right capability and api version
                        string cap = GetChildValue("capability");
                        string sav = GetChildValue("serviceApiVersion");

                        // Capability and API version are compared without regard to case, and the
                        // first matching service wins.
                        if (CodecUtilities.EqualsIgnoreCase(cap, office365ServiceCapability) && CodecUtilities.EqualsIgnoreCase(sav, office365ServiceApiVersion))
                        { // found service
                            office365ServiceEndpoint = GetChildValue("serviceEndpointUri");
                            res = GetChildValue("serviceResourceId");
                            break;
                        }
                    }

                }
            }
            else
            {
                // A body that is not JSON is reported as 811 and replaces any transport error.
                throw new MailException(ErrorServerResponse,
                    "Unexpected response: " + response);
            }

            // A transport error with a JSON body is rethrown here, after any matching endpoint has
            // already been stored.
            if (ex != null) throw ex;
            if (!IsEmpty(res))
            {
                SetOffice365Resource(res);
                // This refreshes with the stored refresh token. Since RequestToken runs discovery
                // only for non-refresh requests, the call does not recurse.
                RequestToken(true);
            }
            else throw new MailException(ErrorServiceNotFound,
                "An Office 365 service matching the specified capability and API version could not be found.");

        }

        private String GetChildValue(String path)
        {
            // Reads a child of the currently selected array element by relative path, then selects
            // ".." again so the next lookup starts from the same element. A missing child yields
            // "".
            String res = "";
            if (jsonParser.PathExists(path))
            {
                jsonParser.ValidatePath(path);
                res = jsonParser.GetSelectedRawValue();
                jsonParser.ValidatePath("..");
            }
            return res;

        }

        private void SetOffice365Resource(string value)
        {
            // The "resource" form variable is updated in place when present and appended
            // otherwise, so at most one entry with that name is created here.
            int idx = formVarNames.IndexOf("resource");
            if (idx > -1)
            {
                formVarValues.Set(idx, value);
                return;
            }
            formVarNames.Add("resource");
            formVarValues.Add(value);
        }

        private string GetOffice365Resource()
        {
            int idx = formVarNames.IndexOf("resource");
            // Returns "" when no "resource" form variable exists, which is what triggers lazy
            // discovery in RequestToken.
            if (idx > -1) return formVarValues.Get(idx);
            return "";
        }

        // Requests the access token, using the refresh token if refresh is true, otherwise the authorization code.
        private void RequestToken(bool refresh)
        {

            // Under the JWT profile only the token URL is required, because the signed assertion
            // stands in for the client id and authorization code.
            if (clientProfile != JwtProfile)
            {
                if (IsEmpty(clientId))
                    throw new MailException(ErrorClientIdMissing,
                            "The ClientId property must be set before calling this method.");
                // A refresh does not need an authorization code; a code exchange does, and
                // otherwise fails with 809.
                if (!refresh && IsEmpty(authorizationCode))
                    throw new MailException(ErrorAuthorizationCodeMissing,
                            "No AuthorizationCode specified.");
            }

            // Every profile needs the token URL, and otherwise fails with 810.
            if (IsEmpty(serverTokenUrl))
                throw new MailException(ErrorServerTokenUrlMissing,
                        "The ServerTokenURL property must be set before calling this method.");

            TextBuilder2 body = new TextBuilder2();

            if (clientProfile == JwtProfile)
            {
                // Create the URL-encoded body (for JWT Bearer Token)
                body.AppendText("grant_type=");
                // The JWT body carries only the bearer grant type and the assertion built by
                // AuthorizeJwt, plus any form variables added below.
                body.AppendUrlEncoded("urn:ietf:params:oauth:grant-type:jwt-bearer");
                body.AppendText("&assertion=");
                body.AppendUrlEncoded(jwtAssertion);
            }
            else
            {
                if (refresh)
                {
                    body.AppendText("refresh_token=");
                    body.AppendUrlEncoded(refreshToken);
                }
                else
                {
                    // Create the URL-encoded Body
                    body.AppendText("code=");
                    body.AppendUrlEncoded(authorizationCode);
                    // With the default includeEmptyRedirectUri, an unset redirect URI is still
                    // sent as "redirect_uri=".
                    if (redirectUri.Length > 0 || includeEmptyRedirectUri)
                    {
                        body.AppendText("&redirect_uri=");
                        body.AppendUrlEncoded(redirectUri);
                    }
                }
                if (authMethod == AuthMethodBasic)
                {
                    // Under basic authentication the client id and secret go into the HTTP
                    // Authorization header through the base class, and the body does not carry
                    // them.
                    SetAuthScheme(BasicAuthScheme);
                    SetUsername(clientId);
                    SetPassword(clientSecret); // For basic auth we must remove client_id, client_secret, private key, etc from the URL
                }
                else
                {
                    body.AppendText("&client_id=");
                    body.AppendUrlEncoded(clientId);
                    // A public client with no secret sends only client_id.
                    if (!IsEmpty(clientSecret))
                    {
                        body.AppendText("&client_secret=");
                        body.AppendUrlEncoded(clientSecret);
                    }
                }
                // PKCE?
                if (grantType == AuthorizationCodeGrant && codeChallengeMethod != NoCodeChallenge)
                {
                    // Must be the verifier that CreateCodeChallenge stored while building the
                    // authorization URL, or the server will not match it to the code_challenge.
                    body.AppendText("&code_verifier=");
                    body.AppendUrlEncoded(codeVerifier);
                }
                // The grant type is chosen by the same refresh flag that picked refresh_token or
                // code above.
                body.AppendText("&grant_type=" + (refresh ? "refresh_token" : "authorization_code"));
            }

            // lazy discovery, if needed
            if (!IsEmpty(office365ServiceCapability) && !IsEmpty(office365ServiceApiVersion) && IsEmpty(GetOffice365Resource()))
            {
                // The first token is requested for the discovery resource.
                // DiscoverOffice365Service later replaces it with the matched service's resource
                // and refreshes the token.
                SetOffice365Resource(DiscoveryResourceUrl);
            }

            // Each form variable is appended as "&name=value", with only the value URL-encoded.
            for (int i = 0; i < formVarNames.Count(); i++)
            {
                body.AppendText("&");
                body.AppendText(formVarNames.Get(i));
                body.AppendText("=");
                body.AppendUrlEncoded(formVarValues.Get(i));
            }

            // PostTokenRequest stores access_token, refresh_token, token_type and expires_in from
            // the JSON reply and throws on an "error" field.
            PostTokenRequest(serverTokenUrl, body.GetText(), true);
            // Discovery runs only after a successful code exchange with both Office 365 settings
            // present, not after a refresh.
            if (!refresh && !IsEmpty(accessToken) && ! IsEmpty(office365ServiceCapability) && ! IsEmpty(office365ServiceApiVersion))
                DiscoverOffice365Service();

        }

        /// <summary>
        /// Posts a form-encoded body, parses a JSON reply into responseFields as reply entries, and
        /// copies the token fields into state before any error is rethrown. With checkError false,
        /// an "error" field is left for the caller to inspect, which device polling uses for
        /// "authorization_pending".
        /// </summary>
        private void PostTokenRequest(String url, String body, bool checkError)
        {
            MailException ex = null;
            String response;

            try
            {
                SetPostData(CodecUtilities.EncodeUtf8Direct(body));
                SetContentType("application/x-www-form-urlencoded");
                SetUrl(url);
                // Transport errors are held until the body has been examined, so a JSON error
                // reply from the server is still parsed.
                ExecuteAction(HttpPost);
            }
            catch (MailException error)
            {
                ex = error;
            }
            response = TextEncoder.Decode(GetTransferredData());
            if (ex != null && IsEmpty(response))
                throw ex;

            // Clears the whole list, request parameters included, so those parameters do not
            // survive into a later authorization URL.
            responseFields.Clear();
            response = response.Trim();
            if (response.StartsWith("{", StringComparison.Ordinal))
            {
                jsonParser.Reset();
                jsonParser.SetBuildDom(true);
                jsonParser.SetFullStringMode(true);
                jsonParser.FeedText(response);
                jsonParser.ValidatePath("/");
                // Only top-level members of the JSON object are read, one HeaderEntry per member.
                for (PathNode node = jsonParser.DocumentRoot.GetFirstChild(); node != null; node = node.GetNextSibling())
                {
                    // The false flag marks these as reply fields, which is what GetResponseValue
                    // and FindResponseField(name, false) look for.
                    responseFields.Add(new HeaderEntry(node.GetName(), node.GetNameText(), false));
                }
            }
            else
            {
                throw new MailException(ErrorServerResponse, "Unexpected response: " + response);
            }

            for (int n = 0; n < responseFields.Count(); n++)
            {
                HeaderEntry x = (HeaderEntry)responseFields.GetItem(n);
                // Token fields are applied even when the request failed, so a partial reply still
                // updates accessToken and the related fields.
                if (!x.IsEnabled())
                {
                    string op = x.GetName().ToLower(CultureInfo.InvariantCulture);
                    if (op.Equals("access_token"))
                        SetAccessToken(x.GetValue());
                    else if (op.Equals("refresh_token"))
                        SetRefreshToken(x.GetValue());
                    else if (op.Equals("token_type"))
                        SetTokenType(x.GetValue());
                    else if (op.Equals("expires_in"))
                        SetExpiresIn(x.GetValue());
                }
            }

            // The held transport error is rethrown only after the reply fields were stored.
            if (ex != null)
                throw ex;

            if (checkError)
            {
                String err = GetResponseValue("error");
                if (!IsEmpty(err))
                {
                    // Only the admin consent profile appends error_description to the message;
                    // other profiles report just the error code.
                    if (clientProfile == AdminConsentProfile)
                    {
                        String errDesc = GetResponseValue("error_description");
                        throw new MailException(ErrorServerResponse,
                                "Error: " + err + (errDesc.Length > 0 ? ", description: " + errDesc : ""));
                    }
                    else
                    {
                        throw new MailException(ErrorServerResponse,
                                "Error: " + err);
                    }
                }
            }
        }

        /// <summary>
        /// Ensures a redirect listener and redirect URI, builds or reuses the authorization URL,
        /// launches the browser, and waits until HandleRedirect stops capturing, the call is
        /// interrupted, or the deadline passes. Force starts the listener even when a redirect URI
        /// is already set, as RequestAdminConsent needs. Without a listener, a non-refresh call
        /// fails with 809.
        /// </summary>
        private void AuthorizeWithBrowser(bool refresh, bool force)
        {
            if (IsEmpty(redirectUri) || force)
            { // create redirect uri for localhost if it's not set
                if (!webServer.IsListening())
                    StartWebServer();
                if (IsEmpty(redirectUri))
                    redirectUri = (IsHttps() ? "https" : "http") + "://" + webServerHost + ":" + (webServer.GetLocalPort());
            }
            // A URL set through AuthorizationURL is used once, then the flag goes back to true so
            // the next call rebuilds the URL.
            if (buildAuthorizationUrl) authorizationUrl = BuildAuthorizationUrl();
            buildAuthorizationUrl = true;

            String[] exe = new String[] { GetBrowserLauncher() };
            // do not open the default browser if it's a device profile
            if (clientProfile == MobileProfile)
            { 
                // The mobile profile launches nothing by default; an OnLaunchBrowser handler can
                // still supply a command.
                exe[0] = "";
            }

            String[] argsa = new String[] { authorizationUrl };
            // The handler may replace both the URL and the command through the one-element arrays.
            OnLaunchBrowser(argsa, exe);
            authorizationUrl = argsa[0];
            // The launcher is awaited here, and anything it writes to standard error becomes an
            // exception in RunCommand.
            if (!IsEmpty(exe[0])) RunCommand(exe[0], authorizationUrl, true, createNoWindow);

            if (webServer.IsListening())
            {
                webServer.SetCapturing(true);

                if (browserResponseTimeout > 0)
                {
                    // The deadline is fixed once before the loop, so redirects that do not stop
                    // capturing do not extend it.
                    browserDeadline = ArrayUtil.CurrentTimeMillis() + browserResponseTimeout * TimeoutInMilliseconds;
                }
                while (webServer.IsCapturing() && !interrupted)
                {
                    // Redirects queued from the listener thread are handled here on the calling
                    // thread, and one of them may stop capturing.
                    ProcessPending();
                    webServer.WaitRemaining();
                    if (interrupted) webServer.SetCapturing(false);
                    if (browserResponseTimeout > 0 && ArrayUtil.CurrentTimeMillis() > browserDeadline)
                    { // timeout
                        webServer.SetCapturing(false);
                        StopWebServer();
                        // On timeout the listener is stopped before error 201 is thrown, even when
                        // reuseWebServer is true.
                        throw new MailException(201, "Timeout.");
                    }
                }

                if (!reuseWebServer)
                {
                    StopWebServer(); // stop the web server if the user does not want to re-use the servers
                }
            }
            else if (!refresh)
            { // web server disabled
                // Reached when a redirect URI was supplied and no listener is running, so no code
                // can arrive here.
                throw new MailException(ErrorAuthorizationCodeMissing,
                        "The AuthorizationCode property must be set before calling this method.");
            }
        }

        private void AuthorizeCodeGrant()
        {
            // An existing access token short-circuits the flow, and a preset authorization code
            // skips the browser step.
            if (IsEmpty(accessToken))
            {
                if (IsEmpty(authorizationCode))
                    AuthorizeWithBrowser(false, false);
                RequestToken(false);
            }
        }

        /// <summary>
        /// The web server profile never opens a browser. Without a code it only prepares
        /// authorizationUrl, which the AuthorizationURL setting can read, and throws 809; once a
        /// code is supplied it exchanges it.
        /// </summary>
        private void AuthorizeWebServer()
        {
            if (IsEmpty(accessToken))
            {
                if (IsEmpty(authorizationCode))
                {
                    if (buildAuthorizationUrl) authorizationUrl = BuildAuthorizationUrl(); 
                    buildAuthorizationUrl = true;
                    // using username/password instead of user interaction
                    throw new MailException(ErrorAuthorizationCodeMissing,
                            "The AuthorizationCode property must be set before calling this method.");
                }
                RequestToken(false);
            }
        }

        private void AuthorizeDevice()
        {
            if (IsEmpty(accessToken))
            {
                if (IsEmpty(authorizationCode))
                {
                    // For the device profile this requests a device code, which stores
                    // authorizationCode and the user code. The first call therefore throws 809
                    // after preparing the verification URL, and a second call goes on to poll.
                    authorizationUrl = BuildAuthorizationUrl(); // cleanup the previous request, if any
                    throw new MailException(ErrorAuthorizationCodeMissing,
                            "DeviceUserCode must be set before calling this method.");
                }
                PollDeviceToken();
            }
        }

        private void AuthorizeBrowser()
        {
            // The browser profile never exchanges anything here. Without a token it prepares the
            // URL when there is no code, and in either case throws 809.
            if (IsEmpty(accessToken))
            {
                if (IsEmpty(authorizationCode))
                {
                    if (buildAuthorizationUrl) authorizationUrl = BuildAuthorizationUrl(); // cleanup the previous request, if any
                    buildAuthorizationUrl = true;
                }
                throw new MailException(ErrorAuthorizationCodeMissing,
                        "GetAuthorization is not supported when ClientProfile is set to cfBrowser.");
            }
        }

        // Generates an RS256 JWT and then performs a JWT OAuth access token request.
        private void AuthorizeJwt()
        {

            // Builds header and claims as compact JSON, encodes each with Base64Url, signs
            // "header.claims" with the configured certificate, and exchanges the result through
            // RequestToken. An existing access token skips all of it.
            if (IsEmpty(accessToken))
            { 

                // Create the JWT
                jwtAssertion = "";

                TextBuilder header = new TextBuilder();
                BeginJsonObject(header);
                // The header carries typ and alg, and alg is the stored algorithm name, "RS256" by
                // default.
                AppendJsonField("typ", "JWT", header);
                AppendJsonField("alg", jwtSignatureAlgorithm, header);
                EndJsonObject(header);
                jwtAssertion = CodecUtilities.TransformUtf8ToTrimmedString(Base64UrlTransform, header.GetText());

                // The iat claim is in whole seconds since the Unix epoch, from milliseconds
                // divided by 1000.
                long claimsIat = DateTimeHelper.CreateNow().ToUnixMilliseconds() / 1000L;
                TextBuilder claims = new TextBuilder();
                BeginJsonObject(claims);
                AppendJsonField("iss", jwtIssuer, claims);
                AppendJsonField("scope", scope, claims);
                AppendJsonField("aud", jwtAudience, claims);
                AppendJsonField("iat", claimsIat, claims);
                // exp is iat plus jwtValidityTime; with the default 3600 and iat 1700000000 this
                // gives 1700003600. Empty claims such as an unset sub are left out by
                // AppendJsonField.
                AppendJsonField("exp", (claimsIat + jwtValidityTime), claims);
                AppendJsonField("sub", jwtSubject, claims);
                EndJsonObject(claims);

                jwtAssertion += "." + CodecUtilities.TransformUtf8ToTrimmedString(Base64UrlTransform, claims.GetText());

                // Only RS256 is accepted, compared without regard to case. The signature bytes are
                // Base64Url-encoded and appended as the third segment.
                if (!IsEmpty(jwtSignatureAlgorithm) && CodecUtilities.EqualsIgnoreCase(jwtSignatureAlgorithm, Rs256))
                    jwtAssertion += "." + CodecUtilities.DecodeUtf8TrimNull(CodecUtilities.TransformBytesNoFlag(Base64UrlTransform, SignJwt(jwtAssertion, jwtCertStoreType, jwtCertStore, jwtCertStorePassword, jwtCertSubject)));
                else throw new MailException(ErrorInvalidJwtAlgorithm, "Invalid JWT signature algorithm.");

                // The JWT profile skips the client id and code checks in RequestToken, so this
                // sends only the assertion and any form variables.
                RequestToken(false);

            }
        }



        private static byte[] SignJwt(String data, int storeType, String store,
                            String password, String certSubject)
        {
            byte[] signature = null;
            try
            {
                // The certificate is loaded from the store settings and its RSA key exported, and
                // the UTF-8 bytes of "header.claims" are signed with SHA-256.
                signature = CryptoHelper.SignData(KeyFormatter.ExportRsaParameters(new Certificate2(storeType, store, password, certSubject)), CodecUtilities.EncodeUtf8Direct(data), "sha256");
            }
            catch (Exception ex)
            {
                // Any failure, loading included, is wrapped as 815 with the inner message
                // appended.
                throw new MailException(ex, ErrorJwtSignatureFailed, "The JWT signature operation failed: " + MailException.GetMessageText(ex));
            }
            return signature;
        }

        private static void AppendJsonField(String key, Object val, TextBuilder sb)
        {
            // Null values and empty strings are skipped entirely. Strings are quoted and other
            // values such as long are written bare, so ("exp", 4600L) appends "\"exp\":4600,".
            if (val == null || val is string && "".Equals(val))
                return;
            sb.Append("\"").Append(key).Append("\":");
            if (val is string) sb.Append("\"");
            sb.Append(EscapeJson(val == null ? "" : val.ToString()));
            if (val is string) sb.Append("\"");
            sb.Append(",");
        }

        private static void BeginJsonObject(TextBuilder sb)
        {
            sb.Append("{");
        }

        private static void EndJsonObject(TextBuilder sb)
        {
            // Drops the trailing comma left by AppendJsonField, so "{\"a\":\"b\"," becomes
            // "{\"a\":\"b\"}" and an object with no fields becomes "{}".
            if (sb.Length > 0 && sb[sb.Length - 1] == ',') sb.SetLength(sb.Length - 1);
            sb.Append("}");
        }


        private static string EscapeJson(String input)
        {
            // unescaped = %x20-21 / %x23-5B / %5D-10FFFF
            string output = "";
            for (int i = 0; i < input.Length; ++i)
            {
                char c = input[i];
                // Escapes quote, backslash, forward slash and the five listed control characters;
                // every other character, other control characters included, is copied unchanged.
                if (c == '\"') output += "\\\"";
                else if (c == '\n') output += "\\n";
                else if (c == '\r') output += "\\r";
                else if (c == '\t') output += "\\t";
                else if (c == '\b') output += "\\b";
                else if (c == '\f') output += "\\f";
                else if (c == '\u002f') output += "\\\u002f";
                else if (c == '\\') output += "\\\\";
                else output += "" + c;
            }
            return output;
        }

        private static string GetJsonValue(JsonDomParser json, string path)
        {
            try
            {
                // A missing path, or any parser exception, yields "".
                if (json.PathExists(path))
                {
                    json.ValidatePath(path);
                    return json.GetSelectedRawValue();
                
                }
            }
            catch (Exception)
            {

            }
            return "";
        }

        private String GetJwtAlgorithm() 
        {
            // Reports "RS256" as "RSA-SHA256", compared without regard to case, and passes any
            // other value through unchanged.
            if (EqualsNonEmpty(jwtSignatureAlgorithm, Rs256)) return RsaSha256;
            return jwtSignatureAlgorithm; 
        }

        private void SetJwtAlgorithm(String value) 
        {
            // Accepts "RSA-SHA256" in any case and stores it as "RS256"; any other value is stored
            // as given.
            if (EqualsNonEmpty(value, RsaSha256)) 
            {
                jwtSignatureAlgorithm = Rs256;
                return;
            }
            jwtSignatureAlgorithm = value; 
        }

        private static string GetBrowserLauncher()
        {
            return "cmd.exe /C start";
        }

        private static void RunCommand(string command, string argument, bool waitForExit, bool noWindow)
        {
            try
            {
                // Prefixes cmd metacharacters with a caret, so "a&b|c" becomes "a^&b^|c" and cmd
                // passes the URL to start intact.
                argument = argument.Replace("^", "^^").Replace("&", "^&").Replace("|", "^|").Replace("<", "^<").Replace(">", "^>");
                command = command + " " + argument;
                // Splits at the first space. With "cmd.exe /C start" and URL u, the executable is
                // "cmd.exe" and the arguments are " /C start u", leading space included.
                argument = command.Substring(command.IndexOf(' '));
                command = command.Substring(0, command.IndexOf(' '));
                if (waitForExit)
                {
                    ProcessOutputCollector collector = new ProcessOutputCollector();
                    Process process = new Process();
                    collector.Output = new StringBuilder();
                    // Runs without the shell from the system directory and captures standard error
                    // through ProcessOutputCollector.
                    process.StartInfo.WorkingDirectory = Environment.SystemDirectory;
                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.FileName = command;
                    process.StartInfo.CreateNoWindow = noWindow;
                    process.StartInfo.RedirectStandardError = true;
                    process.StartInfo.Arguments = argument;
                    process.ErrorDataReceived += new DataReceivedEventHandler(collector.OnDataReceived);
                    process.Start();
                    process.BeginErrorReadLine();
                    process.WaitForExit();
                    process.Close();
                    // Any text on standard error is thrown as a plain Exception, which the
                    // IOException handler below does not wrap.
                    if (collector.Output.ToString() != "")
                    {
                        throw new Exception(collector.Output.ToString());
                    }
                }
                else
                {
                    // When not waiting, the process is started and left running.
                    Process.Start(command, argument);
                }
            }
            catch (IOException ex)
            {
                throw new MailException(ex);
            }
        }

        private void SplitInto(string text, string delimiters, PropertyNameList list)
        {
            // Each token between delimiter characters is appended to list, and the delimiters
            // themselves are not returned.
            StringTokenizer tokenizer = new StringTokenizer(text, delimiters, false);
            while (tokenizer.HasMoreTokens())
            {
                list.Add(tokenizer.NextToken());
            }
        }

        private void WaitSeconds(int seconds)
        {
            // Busy-waits by calling ProcessPending until the time has passed or Interrupt is
            // called, so queued redirects are still served meanwhile.
            DateTimeHelper until = new DateTimeHelper().AddSeconds(seconds);
            while (!interrupted && until.CompareDates(DateTimeHelper.CreateNow()) > 0)
            {
                ProcessPending();
            }
        }

        private void RequestDeviceCode()
        {
            // Needs the client id and the authorization URL, which here is the device code
            // endpoint.
            if (IsEmpty(clientId))
                throw new MailException(ErrorClientIdMissing,
                    "The ClientId property must be set before calling this method.");
            if (IsEmpty(serverAuthUrl))
                throw new MailException(ErrorServerAuthUrlMissing,
                    "The ServerAuthURL property must be set before calling this method.");

            TextBuilder2 body = new TextBuilder2();
            body.AppendText("client_id=");
            body.AppendUrlEncoded(clientId);
            if (!IsEmpty(scope))
            {
                body.AppendText("&scope=");
                body.AppendUrlEncoded(scope);
            }

            // The reply's device_code is kept in authorizationCode for PollDeviceToken; expires_in
            // bounds polling and interval sets its pace.
            PostTokenRequest(serverAuthUrl, body.GetText(), true);
            authorizationCode = GetResponseValue("device_code");
            SetExpiresIn(GetResponseValue("expires_in"));
            string interval = GetResponseValue("interval");
            if (!IsEmpty(interval)) pollingInterval = ParseInt(interval);
        }

        /// <summary>
        /// Posts the device code to the token URL every pollingInterval seconds while the server
        /// answers "authorization_pending", no token has arrived, the device code has time left,
        /// and no interrupt occurred. Any other error ends the loop and is thrown as 811.
        /// </summary>
        private void PollDeviceToken() 
        {
            if (IsEmpty(clientId))
                throw new MailException(ErrorClientIdMissing,
                        "The ClientId property must be set before calling this method.");
            if (IsEmpty(serverTokenUrl))
                throw new MailException(ErrorServerTokenUrlMissing,
                        "The ServerTokenURL property must be set before calling this method.");
            if (IsEmpty(authorizationCode))
                throw new MailException(ErrorAuthorizationCodeMissing,
                        "No AuthorizationCode specified. Call GetAuthorizationURL first to populate AuthorizationCode automatically.");

            TextBuilder2 body = new TextBuilder2();

            // Create the URL-encoded Body
            body.AppendText("code=");
            body.AppendUrlEncoded(authorizationCode);

            body.AppendText("&client_id=");
            body.AppendUrlEncoded(clientId);
            if (!IsEmpty(clientSecret))
            {
                body.AppendText("&client_secret=");
                body.AppendUrlEncoded(clientSecret);
            }

            body.AppendText("&grant_type=");
            body.AppendText(deviceGrantType);

            // Seeded with the pending value so the loop runs at least once.
            String err = "authorization_pending";
            while (!interrupted && expiresIn > 0 && IsEmpty(accessToken) && EqualsNonEmpty(err, "authorization_pending"))
            {
                WaitSeconds(pollingInterval);
                // expiresIn is counted down by the interval, so expires_in 600 with interval 5
                // allows at most 120 polls.
                expiresIn -= pollingInterval;
                // checkError is false here so that "authorization_pending" does not throw; the
                // loop reads the error itself.
                PostTokenRequest(serverTokenUrl, body.GetText(), false);
                err = GetResponseValue("error");
            }
            // A pending error left over when time runs out or on interrupt is also thrown, as
            // "Error: authorization_pending".
            if (!IsEmpty(err))
                throw new MailException(ErrorServerResponse, "Error: " + err);
        }

        private void RequestAdminConsent()
        {
            // request an admin consent URL, will be used unless a new token is needed
            if (IsEmpty(clientId))
                throw new MailException(ErrorClientIdMissing,
                    "The ClientId property must be set before calling this method.");

            TextBuilder2 url = new TextBuilder2();
            // The admin consent endpoint is fixed. Existing request parameters, plus client_id,
            // redirect_uri and state, are appended to it.
            url.SetText("https://login.microsoftonline.com/common/adminconsent?");
            AddRequestParam("client_id", clientId);
            AddRequestParam("redirect_uri", redirectUri);
            AddRequestParam("state", state);

            for (int i = 0; i < responseFields.Count(); ++i)
            {
                HeaderEntry v = (HeaderEntry)responseFields.GetItem(i);
                if (v.IsEnabled())
                {
                    url.AppendUrlEncoded(v.GetName());
                    url.Append('=');
                    url.AppendUrlEncoded(v.GetValue());
                    url.Append('&');
                }
            }

            // Removes the last character, which is the trailing '&', or the '?' when no parameter
            // was added.
            url.SetLength(url.Length() - 1);
            authorizationUrl = url.GetText();

            // buildAuthorizationUrl is forced to false for the browser step so it uses the consent
            // URL just built, then restored even on failure.
            bool oldFlag = buildAuthorizationUrl;

            try
            {
                buildAuthorizationUrl = false;
                // Force makes AuthorizeWithBrowser start the listener even when a redirect URI is
                // already set, so the consent redirect can be captured.
                AuthorizeWithBrowser(false, true);
            }
            finally
            {
                buildAuthorizationUrl = oldFlag;
            }

            // now that the redirect url with the authorization code is in place, a new token can be requested for the new tenant if needed.
            // The token request will be done if called after this method.

            if (adminConsentTenant.Length == 0)
            {
                // HandleRedirect stores the tenant from the redirect query; an empty tenant after
                // the wait, for example a denial, fails with 812.
                throw new MailException(ErrorServiceNotFound,
                    "Failed to get tenant");
            }

        }

        /// <summary>
        /// Same listener and browser steps as AuthorizeWithBrowser, except that the launcher is not
        /// awaited and a missing listener is not an error. The token itself is set by
        /// HandleRedirect from the redirect query, or from the fragment when the resolver is used.
        /// </summary>
        private void AuthorizeImplicit()
        {
            if (IsEmpty(accessToken))
            {
                if (IsEmpty(redirectUri))
                {
                    if (!webServer.IsListening())
                        StartWebServer();
                    // Unlike AuthorizeWithBrowser, the redirect URI is only generated when it is
                    // empty, and a set URI does not start the listener.
                    redirectUri = (IsHttps() ? "https" : "http") + "://" + webServerHost + ":" + webServer.GetLocalPort();
                }
                if (buildAuthorizationUrl) authorizationUrl = BuildAuthorizationUrl();
                buildAuthorizationUrl = true;

                String[] exe = new String[] { GetBrowserLauncher() };
                if (clientProfile == MobileProfile)
                {
                    exe[0] = "";
                }
                String[] argsa = new String[] { authorizationUrl };
                OnLaunchBrowser(argsa, exe);
                authorizationUrl = argsa[0];
                if (!IsEmpty(exe[0])) RunCommand(exe[0], authorizationUrl, false, createNoWindow);

                if (webServer.IsListening())
                {
                    webServer.SetCapturing(true);

                    if (browserResponseTimeout > 0)
                    {
                        browserDeadline = ArrayUtil.CurrentTimeMillis() + browserResponseTimeout * TimeoutInMilliseconds;
                    }
                    while (webServer.IsCapturing() && !interrupted)
                    {
                        ProcessPending();
                        webServer.WaitRemaining();
                        if (interrupted) webServer.SetCapturing(false);
                        if (browserResponseTimeout > 0 && ArrayUtil.CurrentTimeMillis() > browserDeadline)
                        { // timeout
                            webServer.SetCapturing(false);
                            StopWebServer();
                            throw new MailException(201, "Timeout.");
                        }
                    }

                    if (!reuseWebServer)
                    {
                        StopWebServer(); // stop the web server if the user does not want to re-use the servers
                    }
                }
            }
        }

        private void AuthorizePassword() 
        {
            TextBuilder2 body = new TextBuilder2();

            // Create the URL-encoded body
            body.AppendText("grant_type=password");
            body.AppendText("&username=");
            body.AppendUrlEncoded(clientId);
            body.AppendText("&password=");
            body.AppendUrlEncoded(clientSecret);
            if (scope.Length > 0) 
            {
                body.AppendText("&scope=");
                body.AppendUrlEncoded(scope);
            }

            // Form variables are appended with raw names and URL-encoded values, as in
            // RequestToken.
            for (int i = 0; i < formVarNames.Count(); i++) 
            {
                body.AppendText("&");
                body.AppendText(formVarNames.Get(i));
                body.AppendText("=");
                body.AppendUrlEncoded(formVarValues.Get(i));
            }

            try 
            {
                // The same credentials are also set on the HTTP client for the request and cleared
                // in the finally block, so they do not stay on later requests.
                SetUsername(clientId);
                SetPassword(clientSecret); // for basic auth we must remove client_id, client_secret, client assertion, etc from the URL

               PostTokenRequest(serverTokenUrl, body.GetText(), true); 
            }

            finally 
            {
                SetUsername("");
                SetPassword("");
            }
        }
        
        private void AuthorizeClientCredentials() 
        {
            // Create the URL-encoded body
            TextBuilder2 body = new TextBuilder2();

            // The body carries only the grant type, an optional scope and the form variables; the
            // client id and secret travel as HTTP credentials.
            body.AppendText("grant_type=client_credentials");

            if (scope.Length > 0) 
            {
                body.AppendText("&scope=");
                body.AppendUrlEncoded(scope);
            }

            for (int i = 0; i < formVarNames.Count(); i++) 
            {
                body.AppendText("&");
                body.AppendText(formVarNames.Get(i));
                body.AppendText("=");
                body.AppendUrlEncoded(formVarValues.Get(i));
            }

            try 
            {
                SetUsername(clientId);
                SetPassword(clientSecret); // for basic auth we must remove client_id, client_secret, client assertion, etc from the URL

               PostTokenRequest(serverTokenUrl, body.GetText(), true); 
            }
            finally 
            {
                // Credentials are cleared even when the request throws.
                SetUsername("");
                SetPassword("");
            }
        }

        public bool IsHttps() 
        {
            // HTTPS on the listener also switches generated redirect URIs and the resolver page
            // callback to https.
            return webServer.IsSslEnabled();
        }

        public void SetHttps(bool value) 
        {
            webServer.SetSslEnabled(value);
        }

        public int GetListenPort() 
        {
            return webServer.GetLocalPort();
        }

        public void SetListenPort(int value) 
        {
            webServer.SetLocalPort(value);
        }
        public Certificate2 GetSslCertificate2() 
        {
            return webServer.GetState();
        }

        public void SetSslCertificate2(Certificate2 value) 
        {
            webServer.SetState(value);
        }

        public string GetState2() 
        {
            return state;
        }

        public void SetState(String value) 
        {
            state = value;
        }

        public string GetResponseType() 
        {
            return responseType;
        }

        public void SetResponseType(String value) 
        {
            responseType = value;
        }

        public bool IsFragmentResolverUsed() 
        {
            return useFragmentResolver;
        }

        public void SetFragmentResolverUsed(bool value) 
        {
            useFragmentResolver = value;
        }

        public bool IsAccessTokenRequired() 
        {
            return accessTokenRequired;
        }

        public void SetAccessTokenRequired(bool value) 
        {
            accessTokenRequired = value;
        }

        public string GetSuccessPage() 
        {
            return successPage;
        }

        public void SetSuccessPage(String value) 
        {
            successPage = value;
        }

        public string GetFailedPage() 
        {
            return failedPage;
        }

        public void SetFailedPage(String value) 
        {
            failedPage = value;
        }

        public string GetResponseField(String name) 
        {
            // Unlike GetResponseValue, this matches any entry, request parameter or reply field,
            // by case-insensitive name, and returns the first match.
            for (int i = 0; i < responseFields.Count(); ++i)
            {
                HeaderEntry r = (HeaderEntry)responseFields.GetItem(i);
                if (CodecUtilities.EqualsIgnoreCase(r.GetName(), name))
                {
                    return r.GetValue();
                }
            }
            return "";
        }

        public void RemoveResponseField(String name) 
        {
            int idx = -1;
            for (int i = 0; i < responseFields.Count(); ++i)
            {
                if (CodecUtilities.EqualsIgnoreCase(((HeaderEntry)responseFields.GetItem(i)).GetName(), name)) 
                {
                    idx = i;
                    break;
                }
            }
            // Only the first entry with that name is removed.
            if (idx >= 0) responseFields.RemoveAt(idx);
        }

        private void InitializeFields()
        {
            // Resets tokens, URLs, JWT, form variable, Office 365, PKCE and token info state.
            // Client id, secret, server URLs, profile, token type, auth method, the listener
            // settings and the token cache are not touched here.
            accessToken = "";
            authorizationCode = "";
            scope = "";
            authorizationUrl = "";
            buildAuthorizationUrl = true;
            responseFields.Clear();
            refreshToken = "";
            redirectUri = "";
            interrupted = false;
            browserResponseTimeout = 0;
            browserDeadline = 0L;
            tokenInfoFieldNames.Clear();
            tokenInfoFieldValues.Clear();
            // Default endpoint that ValidateTokenInfo queries, which the TokenInfoURL setting can
            // change.
            tokenInfoUrl = "https://www.googleapis.com/oauth2/v1/tokeninfo";
            deviceGrantType = "http://oauth.net/grant_type/device/1.0";
            createNoWindow = true;
            jwtCertStore = "";
            jwtCertStoreType = 0;
            jwtCertStorePassword = "";
            jwtCertSubject = "*";
            jwtSubject = "";
            jwtIssuer = "";
            jwtAudience = "";
            jwtValidityTime = 3600;
            jwtSignatureAlgorithm = Rs256;
            jwtAssertion = "";
            formVarNames.Clear();
            formVarValues.Clear();
            office365ServiceCapability = "";
            office365ServiceApiVersion = "";
            office365ServiceEndpoint = "";
            grantType = 0;
            state = "";
            responseType = "";
            useFragmentResolver = false;
            accessTokenRequired = true;
            codeChallengeMethod = 0;
            codeVerifier = "";
        }

        public void SetResponseField(string name, string value)
        {
            // Names are stored lowercased, so SetResponseField("Prompt", ...) and a later
            // AddRequestParam("prompt", ...) refer to the same entry.
            name = name.ToLower(CultureInfo.InvariantCulture);
            int idx = FindResponseField(name, true);
            if (idx >= 0)
            {
                ((HeaderEntry)responseFields.GetItem(idx)).SetValue(value);
                return;
            }
            responseFields.Add(new HeaderEntry(name, value));
        }

        public string GetAuthorizationHeader()
        {
            // A previous Interrupt does not carry into this call.
            interrupted = false;
            // A stored refresh token takes precedence over every profile, so any profile with a
            // refresh token just refreshes.
            if (IsEmpty(refreshToken)) 
            {
                switch (clientProfile) 
                {
                    case ApplicationProfile:
                    case MobileProfile:
                        switch (grantType) 
                        {
                            case ImplicitGrant:
                                AuthorizeImplicit();
                                break;
                            case PasswordGrant:
                                AuthorizePassword();
                                break;
                            case ClientCredentialsGrant:
                                AuthorizeClientCredentials();
                                break;
                            case AuthorizationCodeGrant:
                            default:
                                AuthorizeCodeGrant();
                                break;
                        }
                        break;
                    case WebServerProfile:
                        AuthorizeWebServer();
                        break;
                    case DeviceProfile:
                        AuthorizeDevice();
                        break;
                    case BrowserProfile:
                        AuthorizeBrowser();
                        break;
                    case JwtProfile:
                        AuthorizeJwt();
                        break;
                    case AdminConsentProfile:
                        RequestAdminConsent();
                        // Admin consent yields no token, so it returns "" and skips the token
                        // checks below.
                        return "";
                    default:
                        break;
                }
            }
            else RequestToken(true);

            // With AccessTokenRequired off, an empty token passes and the result is "Bearer " with
            // nothing after it.
            if (IsAccessTokenRequired() && IsEmpty(accessToken)) throw new MailException(ErrorNoAccessToken,
                        "The server did not return an access token.");
            if (tokenType != BearerTokenType) throw new MailException(ErrorUnsupportedTokenType,
                        "Unsupported token type. Only the Bearer token type is allowed.");
            // The token is URL-coded before being placed after "Bearer ".
            return "Bearer " + CodecUtilities.TransformUtf8ToTrimmedString(UrlCodingTransform, accessToken);
        }

        /// <summary>
        /// Needs the authorization URL and client id. Under the device profile it performs the
        /// device code request and returns the verification URL. Otherwise it appends client_id,
        /// response_type, redirect_uri, scope, state and PKCE parameters to the URL as request
        /// parameters; values already present, except code_challenge, are kept from earlier.
        /// </summary>
        public string BuildAuthorizationUrl() 
        {
            if (IsEmpty(serverAuthUrl))
                throw new MailException(ErrorServerAuthUrlMissing,
                    "The ServerAuthURL property must be set before calling this method.");
            if (IsEmpty(clientId))
                throw new MailException(ErrorClientIdMissing,
                    "The ClientId property must be set before calling this method.");
            if (clientProfile == DeviceProfile)
            {
                RequestDeviceCode();
                // Either reply field name is accepted, and verification_url is preferred when
                // present.
                if (CodecUtilities.IsNullOrEmpty(GetResponseValue("verification_url")))
                    return GetResponseValue("verification_uri");
                return GetResponseValue("verification_url");
            }
            else
            {
                TextBuilder2 url = new TextBuilder2();
                url.SetText(serverAuthUrl);
                // The separator depends on whether the URL already has a query, so ".../authorize"
                // gets "?" and ".../authorize?tenant=x" gets "&".
                url.Append(serverAuthUrl.IndexOf("?", StringComparison.Ordinal) < 0 ? '?' : '&');
                AddRequestParam("client_id", clientId);
                if (CodecUtilities.IsNullOrEmpty(responseType))
                    AddRequestParam("response_type", clientProfile == BrowserProfile || IsApplicationGrant(ImplicitGrant) ? "token" : "code");
                else 
                    AddRequestParam("response_type", responseType); // allow the user to implement hybrid and non-std flows by setting a custom response_type
                AddRequestParam("redirect_uri", redirectUri);
                AddRequestParam("scope", scope);
                AddRequestParam("state", state);

                // PKCE?
                if (grantType == AuthorizationCodeGrant && codeChallengeMethod != NoCodeChallenge)
                {
                    // A new verifier is generated on every build. SetResponseField overwrites the
                    // earlier code_challenge, so the challenge always matches the stored
                    // codeVerifier.
                    string codeChallenge = CreateCodeChallenge();
                    if (!IsEmpty(codeChallenge)) SetResponseField("code_challenge", codeChallenge);
                    // Plain is signalled by leaving code_challenge_method out; only S256 adds it.
                    if (codeChallengeMethod == S256CodeChallenge)
                        AddRequestParam("code_challenge_method", "S256");
                }

                for (int i = 0; i < responseFields.Count(); i++)
                {
                    HeaderEntry x = (HeaderEntry)responseFields.GetItem(i);
                    if (x.IsEnabled())
                    {
                        url.AppendUrlEncoded(x.GetName());
                        url.Append('=');
                        url.AppendUrlEncoded(x.GetValue());
                        url.Append('&');
                    }
                }

                // Removes the trailing '&' after the last parameter, or the separator when no
                // parameter was added.
                url.SetLength(url.Length() - 1);
                return url.GetText();
            }

        }

        private string CreateCodeChallenge()
        {
            // Starts from text made from 32 random bytes, cut at the first '=', with '+' turned
            // into '-' and '/' into '_'. The result is kept as codeVerifier for RequestToken.
            codeVerifier = CodecUtilities.DecodeToLatin1Text(CryptoHelper.GenerateRandomBytes(32));
            
            codeVerifier = CodecUtilities.SplitByChars(codeVerifier, "=")[0];
            codeVerifier = codeVerifier.Replace("+", "-");
            codeVerifier = codeVerifier.Replace("/", "_");

            // Plain returns the verifier itself, and S256 returns text made from its SHA-256
            // digest. A hashing failure yields "", and BuildAuthorizationUrl then sends no
            // code_challenge.
            if (codeChallengeMethod == PlainCodeChallenge) return codeVerifier;
            else if (codeChallengeMethod == S256CodeChallenge)
            {
                string hash = "";
                try { hash = CodecUtilities.DecodeToLatin1Text(CryptoHelper.ComputeHash3("SHA256", CodecUtilities.EncodeUtf8Bytes(codeVerifier))); }
                catch (Exception) { }

                return hash;
            }
            else return "";
        }

        public string GetTokenCacheFile() 
        {
            return tokenCacheFile;
        }

        public void SetTokenCacheFile(string value) 
        {
            tokenCacheFile = value;
        }

        public bool IsHostedRedirect() 
        {
            return hostedRedirect;
        }

        public void SetHostedRedirect(bool value)
        {
            hostedRedirect = value;
        }

        public string GetCachedAccessToken() 
        {
            // Holds SyncRoot for the whole lookup and refresh, so concurrent callers on this
            // instance run one at a time.
            lock (SyncRoot)
            {
                string[] token = new string[] { "" };
                string[] cachedRefreshToken = new string[] { "" };
                long[] timestamp = new long[1];
                long[] expire = new long[1];

                // The cached entry, from memory or from the file loaded on first use, is offered
                // to OnTokenCacheRead, which can replace any of the four values.
                ReadCachedToken(token, cachedRefreshToken, timestamp, expire);
                OnTokenCacheRead(GetGrantType(), GetClientId(), GetClientSecret(), GetServerAuthUrl(), GetServerTokenUrl(), GetScope(),
                    token, cachedRefreshToken, timestamp, expire);

                // check the cached token first
                if (token[0].Length > 0 && ArrayUtil.CurrentTimeMillis() < timestamp[0] + expire[0] * 1000 * 0.9)
                {
                    // A token counts as fresh for 90% of its lifetime. With expire 3600 and
                    // timestamp T ms it is reused until T plus 3,240,000 ms, 54 minutes later.
                    return token[0];
                }

                if (IsHostedRedirect())
                {
                    // For a hosted redirect, the redirect URI is fixed and the local listener URL
                    // travels Base64-encoded in state; StartWebServer runs first so GetListenPort
                    // reflects the listener.
                    SetRedirectUri("https://oauth.redirect-host.example/oauth");
                    StartWebServer();
                    string localPortStr = CodecUtilities.EncodeBase64ToString(CodecUtilities.EncodeUtf8Direct("http://localhost:" + GetListenPort()));
                    SetState(localPortStr);
                }
                else if (!GetRedirectUri().Equals(""))
                {
                    // With a configured redirect URI the listener is started and state carries the
                    // local URL in the same encoding.
                    StartWebServer();
                    string localPortStr = CodecUtilities.EncodeBase64ToString(CodecUtilities.EncodeUtf8Direct("http://localhost:" + GetListenPort()));
                    SetState(localPortStr);
                }

                // do not refresh token if no refresh token is available (client auth, JWT auth)
                if (cachedRefreshToken[0].Length > 0 && (token[0].Length == 0 || ArrayUtil.CurrentTimeMillis() >= timestamp[0] + expire[0] * 1000 * 0.9))
                {
                    // Refresh is used only when the cache holds a refresh token and the token is
                    // missing or past 90% of its lifetime. A refresh token already set on the
                    // instance also makes GetAuthorizationHeader refresh.
                    LogInfo("Refreshing OAuth token.");
                    SetRefreshToken(cachedRefreshToken[0]);
                }
                else LogInfo("Getting OAuth token.");

                // GetAuthorizationHeader has to be called after the redirect URI is set, because it may use the web server.
                string ret = GetAuthorizationHeader();
                // The cache stores the bare token, so the "Bearer " prefix is removed.
                if (ret.StartsWith("Bearer ", StringComparison.Ordinal))
                {
                    ret = CodecUtilities.SubstringFrom(ret, ("Bearer ").Length);
                }
                // The timestamp is taken after the request completes, and expire is whatever
                // expires_in the reply set, or the previous value.
                timestamp[0] = ArrayUtil.CurrentTimeMillis();
                expire[0] = GetExpiresIn();
                string logText = TextBuilder2.Format("OAuth token obtained. (timestamp=%lld, expire=%lld)",
                    timestamp[0], expire[0]);
                LogInfo(logText);

                // Stores the result in memory and, when a cache file is set, writes it to the
                // file, then lets OnTokenCacheWrite see the stored values.
                CacheToken(GetCacheKey(), ret, GetRefreshToken(), timestamp[0], expire[0], true);
                OnTokenCacheWrite(GetGrantType(), GetClientId(), GetClientSecret(), GetServerAuthUrl(), GetServerTokenUrl(), GetScope(),
                    ret, GetRefreshToken(), timestamp[0], expire[0]);

                return ret;
            }
        }

        // In-memory caching and file caching.

        private void CacheToken(String key, String token, String refresh, long timestamp, long expire, bool writeFile)
        {
            // See if we need to override an existing entry, remove the old one first.
            int idx = cacheKeys.IndexOf(key);
            // Replacing an entry removes its key and four values first; removing the highest slot
            // first keeps the lower indexes valid, so idx 1 removes slots 7, 6, 5 and 4 in that
            // order.
            if (idx >= 0)
            {
                
                cacheKeys.RemoveAt(idx);
                cacheValues.RemoveAt(idx * 4 + 3);
                cacheValues.RemoveAt(idx * 4 + 2);
                cacheValues.RemoveAt(idx * 4 + 1);
                cacheValues.RemoveAt(idx * 4);
            }

            // The new entry goes to the end, which keeps the four-values-per-key layout intact.
            cacheKeys.Add(key);
            cacheValues.Add(token);
            cacheValues.Add(refresh);
            cacheValues.Add(timestamp + "");
            cacheValues.Add(expire + "");

            if (writeFile) WriteTokenCacheFile(key);
        }

        private void WriteTokenCacheFile(String key)
        {
            // With no cache file set, only memory holds the token.
            if (tokenCacheFile.Length == 0) return;

            bool locked = false;
            LogInfo("Writing OAuth token information to file '" + tokenCacheFile + "'.");
            try
            {
                int idx = cacheKeys.IndexOf(key);
                // The file text is the cache key followed by the four token lines joined with
                // "\r\n". The file is rewritten whole, so it holds only the entry just stored.
                String data = key +
                    "OauthToken=" + cacheValues[idx * 4] +
                    "\r\nOauthRefreshToken=" + cacheValues[idx * 4 + 1] +
                    "\r\nOauthTokenTimestamp=" + cacheValues[idx * 4 + 2] +
                    "\r\nOauthTokenExpiresIn=" + cacheValues[idx * 4 + 3];

                // The lock file guards against other processes reading or writing the cache at the
                // same time.
                LockFile(tokenCacheFile);
                locked = true;

                WriteFileBytes(CodecUtilities.EncodeLatin1Bytes(data), tokenCacheFile);

                UnlockFile(tokenCacheFile);
                locked = false;
            }
            catch (Exception e)
            {
                // Any failure, locking included, is reported with the base class's ErrorFileWrite
                // code and the inner message.
                throw new MailException(ErrorFileWrite,
                        "Failed to write OAuth token information to file '" + tokenCacheFile + "'. " + MailException.GetMessageText(e));
            }
            finally
            {
                if (locked)
                {
                    // Reached only when the write threw after the lock was taken.
                    UnlockFile(tokenCacheFile); // Safety measure in case of unexpected error
                }
            }
        }

        // Writes a file that has been locked using LockFile.
        private static void WriteFileBytes(byte[] data, String name)
        {

            FileStreamOpener file = null;
            try
            {
                FilePath path = new FilePath(name);
                // An existing file is deleted and then created again, rather than truncated in
                // place.
                if (path.Exists())
                {
                    path.Delete();
                }
                file = new FileStreamOpener(name, "w");
                file.Write(data, 0, data.Length);
            }
            catch (Exception ue)
            {
                throw new MailException(ue);
            }
            finally
            {
                if (file != null)
                {
                    try
                    {
                        file.Close();
                    }
                    catch (IOException) { }
                }
            }
        }

        private void LockFile(string fileName)
        {

            // The lock is a separate file named after the cache file with ".lock" added.
            string lockFileName = fileName + ".lock";
            // Retries until 2000 ms after the call started, calling ProcessPending between
            // attempts.
            long deadline = ArrayUtil.CurrentTimeMillis() + LockTimeoutMs;
            string em = null;
            // Keep trying for 2 seconds
            while (ArrayUtil.CurrentTimeMillis() < deadline)
            {
                FilePath file = new FilePath(lockFileName);
                // Not using file.exists to prevent a 'Access Denied' error
                if (!file.Exists())
                {
                    try
                    {
                        // Creation failure is remembered as the first error message while retries
                        // continue.
                        bool createRes = file.CreateNew();
                        if (createRes) // and set lock file date atomically
                        {
                            LogInfo("Locked file '" + fileName + "' successfully.");
                            return;
                        }
                        else if (em == null)
                            em = "Lock file '" + fileName + "' failed.";
                    }
                    catch (IOException e)
                    {
                        if (em == null)
                            em = MailException.GetMessageText(e);
                    }

                }
                else
                { // Check if the file has expired (2 seconds old), if so, delete the lock file and try again
                    // A lock file last modified more than 2000 ms ago is deleted, so a lock left
                    // by a crashed writer does not block forever.
                    if (file.LastModified() < ArrayUtil.CurrentTimeMillis() - LockTimeoutMs)
                    {
                        try
                        {
                            file.Delete();
                        }
                        catch (Exception) { } // If delete fails then go around again and wait for file to be there
                    }
                }
                ProcessPending();
            }

            // On timeout the first recorded error is thrown, or a generic "already locked"
            // message, with code 0.
            if (em == null)
                em = "The file '" + fileName + "' is already locked by another process.";
            throw new MailException(0, em);
        }

        private void UnlockFile(string fileName)
        {

            string lockFileName = fileName + ".lock";
            string em = null;
            long deadline = ArrayUtil.CurrentTimeMillis() + LockTimeoutMs;

            // Keep trying for 2 seconds
            while (ArrayUtil.CurrentTimeMillis() < deadline)
            {

                FilePath file = new FilePath(lockFileName);
                // A missing lock file counts as unlocked; deletion is retried within the same 2000
                // ms window.
                if (file.Exists())
                { // If lock file exists, there's a chance it wasnt deleted, try again
                    try
                    {
                        if (file.Delete())
                        {
                            LogInfo("Unlocked file '" + fileName + "' successfully.");
                            return;
                        }
                    }
                    catch (Exception e)
                    {
                        if (em == null)
                            em = MailException.GetMessageText(e);
                    }
                }
                else
                { // unlocked
                    return;
                }

                ProcessPending();
            }

            if (em == null)
                em = "Unlocking file '" + fileName + "' failed.";

            // If the lock file could not be deleted in time, the first error message or a generic
            // one is thrown with code 0.
            throw new MailException(0, em);
        }

        private string GetCacheKey()
        {
            return BuildCacheKey(GetGrantType(), GetClientId(), GetClientSecret(), GetServerAuthUrl(), GetServerTokenUrl(), GetScope());
        }

        private string BuildCacheKey(int grant, string client, string secret, string authUrl, string tokenUrl, string authScope)
        {
            // The key joins grant type, client id, secret, both URLs and scope as name=value
            // lines, so entries differ whenever any of them differs. Grant 3 with client "app"
            // gives a key starting "OauthGrantType=3\r\nOauthClientID=app" and ending with
            // LineBreak.
            return OauthGrantType + "=" + grant +
                "\r\nOauthClientID=" + client +
                "\r\nOauthClientSecret=" + secret +
                "\r\nOauthServerAuthURL=" + authUrl +
                "\r\nOauthServerTokenURL=" + tokenUrl +
                "\r\nOauthAuthorizationScope=" + authScope +
                LineBreak;
        }

        private void ReadCachedToken(String[] token, String[] cachedRefreshToken, long[] timestamp, long[] expire)
        {
            // The file is read only while the in-memory cache is empty, so a file changed after
            // the first read is not seen again.
            if (cacheKeys.Count == 0)
            {
                LoadTokenCacheFile();
            }

            int idx = cacheKeys.IndexOf(GetCacheKey());
            // On a miss the output arrays keep the values the caller gave them.
            if (idx < 0) return;

            token[0] = cacheValues[idx * 4];
            cachedRefreshToken[0] = cacheValues[idx * 4 + 1];
            // Stored timestamps and expiries are decimal text; text that is not numeric makes
            // long.Parse throw.
            timestamp[0] = long.Parse(cacheValues[idx * 4 + 2]);
            expire[0] = long.Parse(cacheValues[idx * 4 + 3]);
        }

        private void LoadTokenCacheFile()
        {
            // Memory is cleared before reading, so a missing or bad file leaves the cache empty.
            cacheKeys.Clear();
            cacheValues.Clear();

            if (tokenCacheFile.Length == 0) return;

            // Read file
            bool locked = false;
            LogInfo("Reading OAuth token information from file '" + tokenCacheFile + "'.");
            try
            {
                FilePath path = new FilePath(tokenCacheFile);
                if (!path.Exists() || !path.FileExists())
                {
                    LogInfo("File '" + tokenCacheFile + "' doesn't exist.");
                    return;
                }

                // The lock is held only while reading the bytes, not while parsing.
                LockFile(tokenCacheFile);
                locked = true;

                byte[] fileBytes = KeyFormatter.ReadFileBytes(tokenCacheFile);

                UnlockFile(tokenCacheFile);
                locked = false;

                string cache = CodecUtilities.DecodeLatin1Bytes(fileBytes);
                
                String grantTypeText = "";
                String clientID = "";
                String clientSecretText = "";
                String serverAuthURL = "";
                String serverTokenURL = "";
                String authorizationScope = "";
                String token = "";
                String refreshTokenText = "";
                String timestamp = "";
                String expiresInText = "";

                String[] serialLine = CodecUtilities.SplitByCharsTrimmed(cache, LineBreak, true); // Spliting file into lines.
                for (int i = 0; i < (serialLine.Length); ++i)
                {
                    String sVal = serialLine[i];

                    // A line with an empty value, such as "OauthRefreshToken=", gets a trailing
                    // space before the split, so it still forms a name and value pair.
                    if (serialLine[i].Length > 0 && sVal.EndsWith("=", StringComparison.Ordinal))
                    {
                        serialLine[i] = sVal + " ";
                    }
                    string[] sValues = CodecUtilities.SplitByAnyChar(serialLine[i], "=", true, true);

                    // Lines that do not split into exactly one name and one value are logged and
                    // skipped.
                    if (sValues.Length != 2)
                    {
                        LogInfo("Invalid OAuth cache file line '" + serialLine[i] + "', ignoring it.");
                        continue;
                    }

                    // Later lines overwrite earlier ones, so the file yields at most one entry.
                    if (sValues[0].Equals(OauthGrantType))
                    {
                        grantTypeText = sValues[1];
                        continue;
                    }

                    if (sValues[0].Equals(OauthClientID))
                    {
                        clientID = sValues[1];
                        continue;
                    }

                    if (sValues[0].Equals(OauthClientSecret))
                    {
                        clientSecretText = sValues[1];
                        continue;
                    }

                    if (sValues[0].Equals(OauthServerAuthURL))
                    {
                        serverAuthURL = sValues[1];
                        continue;
                    }

                    if (sValues[0].Equals(OauthServerTokenURL))
                    {
                        serverTokenURL = sValues[1];
                        continue;
                    }

                    if (sValues[0].Equals(OauthAuthorizationScope))
                    {
                        authorizationScope = sValues[1];
                        continue;
                    }

                    if (sValues[0].Equals(OauthToken))
                    {
                        token = sValues[1];
                        continue;
                    }

                    if (sValues[0].Equals(OauthRefreshToken))
                    {
                        refreshTokenText = sValues[1];
                        continue;
                    }

                    if (sValues[0].Equals(OauthTokenTimestamp))
                    {
                        timestamp = sValues[1];
                        continue;
                    }

                    if (sValues[0].Equals(OauthTokenExpiresIn))
                    {
                        expiresInText = sValues[1];
                        continue;
                    }
                }

                // Every field except scope must be present, and at least one of token and refresh
                // token must be non-empty.
                if (grantTypeText.Length == 0)
                    throw new Exception("'OauthGrantType' is missing.");
                if (clientID.Length == 0)
                    throw new Exception("'OauthClientID' is missing.");
                if (clientSecretText.Length == 0)
                    throw new Exception("'OauthClientSecret' is missing.");
                if (serverAuthURL.Length == 0)
                    throw new Exception("'OauthServerAuthURL' is missing.");
                if (serverTokenURL.Length == 0)
                    throw new Exception("'OauthServerTokenURL' is missing.");
                if (timestamp.Length == 0)
                    throw new Exception("'OauthTokenTimestamp' is missing.");
                if (expiresInText.Length == 0)
                    throw new Exception("'OauthTokenExpiresIn' is missing.");
                if (token.Length == 0 && refreshTokenText.Length == 0)
                    throw new Exception("'OauthToken' and'OauthRefreshToken' is missing.");

                // The key is rebuilt from the file's own fields, so it matches only when the
                // current settings equal the ones that were cached.
                string key = BuildCacheKey(int.Parse(grantTypeText), clientID, clientSecretText, serverAuthURL, serverTokenURL, authorizationScope);
                // writeFile is false so loading does not write the file back.
                CacheToken(key, token, refreshTokenText, long.Parse(timestamp), long.Parse(expiresInText), false);
                LogInfo("Loaded OAuth cache file '" + tokenCacheFile + "' successfully.");
            }
            catch (Exception e)
            {
                // Read or parse failures become a warning status, not an exception, and the cache
                // simply stays empty.
                OnStatus(StatusWarning,
                        "Failed to read OAuth token information from file '" + tokenCacheFile + "'. " + MailException.GetMessageText(e));
            }
            finally
            {
                if (locked)
                {
                    UnlockFile(tokenCacheFile); // Safety measure in case of unexpected error
                }
            }
        }

        /// <summary>
        /// Hook called with the cached values in one-element arrays; an override can change them
        /// before the freshness check in GetCachedAccessToken.
        /// </summary>
        public virtual void OnTokenCacheRead(int grant, string client,
             string secret, string authUrl,
             string tokenUrl, string authScope,
             String[] token, String[] refresh,
             long[] timestamp, long[] expire)
        { }

        /// <summary>
        /// Hook called after a token is stored, with the values just cached.
        /// </summary>
        public virtual void OnTokenCacheWrite(int grant, string client,
             string secret, string authUrl,
             string tokenUrl, string authScope,
             String token, String refresh,
             long timestamp, long expire)
        { }

        public void StartWebServer()
        {
            // Binds the listener to webServerHost on the configured listen port.
            webServer.BeginSession(webServerHost, GetListenPort());
        }

        public void StopWebServer()
        {
            webServer.ResetSession2();
        }

        /// <summary>
        /// Sends the access token to the token info URL with a GET and records every top-level
        /// reply field, names lowercased, in the token info lists. A transport error is rethrown
        /// with its code and the reply's "error" value as the message.
        /// </summary>
        public void ValidateTokenInfo()
        {
            tokenInfoFieldValues.Clear(); // clear the result array
            tokenInfoFieldNames.Clear();
            MailException ex = null;

            try
            {
                // Clearing the post data keeps an earlier form body from being sent with this
                // request.
                SetPostData(EmptyBytes.Value);
                SetUrl(tokenInfoUrl + "?access_token=" + GetAccessToken());
                ExecuteAction(HttpGet);
            }
            catch (MailException error)
            {
                ex = error;
            }

            string res = TextEncoder.Decode(GetTransferredData()); // get the server's response
            // A failure with no body rethrows the original error; one with a JSON body is parsed
            // first.
            if (ex != null && IsEmpty(res)) throw ex;
            String err = "";

            res = res.Trim();
            if (res.StartsWith("{", StringComparison.Ordinal))
            {
                jsonParser.Reset();
                jsonParser.SetBuildDom(true);
                jsonParser.SetFullStringMode(true);
                jsonParser.FeedText(res);
                jsonParser.ValidatePath("/");

                for (PathNode node = jsonParser.DocumentRoot.GetFirstChild(); node != null; node = node.GetNextSibling())
                {
                    string key = node.GetName().ToLower(CultureInfo.InvariantCulture);
                    string value = node.GetNameText();
                    // The error field is recorded like any other field and also kept for the
                    // exception below.
                    if (key.Equals("error"))
                    {
                        err = value;
                    }
                    tokenInfoFieldNames.Add(key);
                    tokenInfoFieldValues.Add(value);
                }
            }
            else
            {
                throw new MailException(ErrorServerResponse,
                        "Unexpected response: " + res);
            }

            // The message is the server's error text, "" when the body had no error field.
            if (ex != null) throw new MailException(ex.ErrorCode(), err);
        }

        protected internal override string ApplyOption(PropertyRequest request)
        {

            // Each setting is matched by name; a query returns the value, and a set falls through
            // to the final return "". Names not handled here go to the base class.
            if (request.Matches("AuthorizationURL"))
            {
                if (request.IsQuery()) return authorizationUrl;
                else
                {
                    authorizationUrl = request.GetValue();
                    // A non-empty URL is used as-is by the next authorization; setting it to ""
                    // goes back to building it.
                    buildAuthorizationUrl = IsEmpty(authorizationUrl);
                }
            }
            else if (request.Matches("WebServerHost"))
            {
                if (request.IsQuery()) return webServerHost;
                else
                {
                    webServerHost = request.GetValue();
                }
            }
            else if (request.Matches("ReUseWebServer"))
            {
                if (request.IsQuery()) return reuseWebServer + "";
                else
                {
                    reuseWebServer = request.GetBool();
                }
            }
            else if (request.Matches("AuthorizationTokenType"))
            {
                if (request.IsQuery()) return GetTokenTypeName();
                else
                {
                    SetTokenType(request.GetValue());
                }
            }
            else if (request.Matches("WebServerResponse"))
            {
                if (request.IsQuery()) return GetSuccessPage();
                else
                {
                    SetSuccessPage(request.GetValue());
                }
            }
            else if (request.Matches("WebServerFailedResponse"))
            {
                if (request.IsQuery()) return GetFailedPage();
                else
                {
                    SetFailedPage(request.GetValue());
                }
            }
            else if (request.Matches("PollingInterval"))
            {
                if (request.IsQuery()) return pollingInterval + "";
                else
                {
                    pollingInterval = request.GetInt();
                }
            }


            else if (request.Matches("BrowserResponseTimeout"))
            {
                if (request.IsQuery()) return browserResponseTimeout + "";
                else
                {
                    browserResponseTimeout = request.GetInt();
                }
            }

            else if (request.Matches("DeviceUserCode") && request.IsQuery())
            {
                // Read-only, taken from the last device code reply; setting it falls through to
                // the base class.
                return GetResponseValue("user_code");
            }

            // the information obtained after token validation.
            else if (request.Matches("TokenInfoURL"))
            {
                if (request.IsQuery()) return tokenInfoUrl + "";
                else
                {
                    tokenInfoUrl = request.GetValue();
                }
            }
            else if (request.Matches("ValidateToken"))
            {
                // Runs the validation whether queried or set, and returns "".
                ValidateTokenInfo();
                return "";
            }
            else if (request.Matches("TokenInfoFieldCount"))
            {
                if (request.IsQuery()) return tokenInfoFieldNames.Count() + "";
                else
                    return "";
            }

            else if (request.Matches("TokenInfoFieldName"))
            {
                // The index is passed straight to GetItem, with no range check here.
                if (request.IsQuery()) return tokenInfoFieldNames.GetItem(request.GetIndex()) + "";
                else
                    return "";
            }
            else if (request.Matches("TokenInfoFieldValue"))
            {
                if (request.IsQuery()) return tokenInfoFieldValues.GetItem(request.GetIndex()) + "";
                else
                    return "";
            }


            // For service account.

            else if (request.Matches("JWTCertStoreType"))
            {
                // JWT settings return on query and otherwise store the new value, with no else
                // branch.
                if (request.IsQuery()) return jwtCertStoreType + "";
                jwtCertStoreType = request.GetInt();
            }
            else if (request.Matches("JWTCertStore"))
            {
                if (request.IsQuery()) return jwtCertStore;
                jwtCertStore = request.GetValue();
            }
            else if (request.Matches("JWTCertStorePassword"))
            {
                if (request.IsQuery()) return jwtCertStorePassword;
                jwtCertStorePassword = request.GetValue();
            }
            else if (request.Matches("JWTCertSubject"))
            {
                if (request.IsQuery()) return jwtCertSubject;
                jwtCertSubject = request.GetValue();
            }
            else if (request.Matches("JWTIssuer"))
            {
                if (request.IsQuery()) return jwtIssuer;
                jwtIssuer = request.GetValue();
            }
            else if (request.Matches("JWTAudience"))
            {
                if (request.IsQuery()) return jwtAudience;
                jwtAudience = request.GetValue();
            }
            else if (request.Matches("JWTSubject"))
            {
                if (request.IsQuery()) return jwtSubject;
                jwtSubject = request.GetValue();
            }
            else if (request.Matches("JWTSignatureAlgorithm"))
            {
                if (request.IsQuery()) return GetJwtAlgorithm();
                SetJwtAlgorithm(request.GetValue());
            }
            else if (request.Matches("JWTValidityTime"))
            {
                if (request.IsQuery()) return jwtValidityTime + "";
                jwtValidityTime = request.GetInt();
            }

            else if (request.Matches("JWTJSONKey"))
            {
                if (request.IsQuery()) return GetJwtJsonKey();
                // Setting JWTJSONKey also fills the certificate store fields and the issuer from
                // the key.
                LoadJwtJsonKey(request.GetValue());
            }

            else if (request.Matches("FormVarCount"))
            {
                if (request.IsQuery()) return formVarNames.Count() + "";
                // Resizes both form variable lists together, so names and values stay paired by
                // index.
                int n = request.GetInt();
                formVarNames.SetCount(n);
                formVarValues.SetCount(n);
            }
            else if (request.Matches("FormVarValue"))
            {
                int idx = request.GetIndex();
                // An index past the end returns "" and ignores a set.
                if (idx >= formVarValues.Count()) return "";
                if (request.IsQuery()) return formVarValues.Get(idx);
                formVarValues.Set(idx, request.GetValue());
                return "";
            }
            else if (request.Matches("FormVarName"))
            {
                int idx = request.GetIndex();
                if (idx >= formVarNames.Count()) return "";
                if (request.IsQuery()) return formVarNames.Get(idx);
                formVarNames.Set(idx, request.GetValue());
                return "";
            }

            // who is the api endpoint we're talking to
            else if (request.Matches("Office365Resource"))
            {
                if (request.IsQuery()) return GetOffice365Resource();
                // The Office 365 resource is stored as the "resource" form variable, so it also
                // shows through the FormVar settings.
                SetOffice365Resource(request.GetValue());
                return "";
            }

            else if (request.Matches("Office365ServiceCapability"))
            {
                if (request.IsQuery()) return office365ServiceCapability;
                office365ServiceCapability = request.GetValue();
                return "";
            }

            else if (request.Matches("Office365ServiceAPIVersion"))
            {
                if (request.IsQuery()) return office365ServiceApiVersion;
                office365ServiceApiVersion = request.GetValue();
                return "";
            }

            else if (request.Matches("Office365ServiceEndpoint"))
            {
                // Read-only; it is filled by discovery.
                if (request.IsQuery()) return office365ServiceEndpoint;
                return "";
            }
            else if (request.Matches("IncludeEmptyRedirectURI"))
            {
                if (request.IsQuery()) return includeEmptyRedirectUri?"True":"False";
                else
                {
                    includeEmptyRedirectUri = request.GetBool();
                }
            }

            else if (request.Matches("AccessTokenExp") && request.IsQuery())
            {
                return GetExpiresIn() + "";
            }

            else if (request.Matches("AuthMethod"))
            {
                if (request.IsQuery()) return authMethod + "";
                else
                {
                    authMethod = request.GetInt();
                }
            }


            else if (request.Matches("CodeChallengeMethod"))
            {
                if (request.IsQuery()) return codeChallengeMethod + "";
                else
                {
                    codeChallengeMethod = request.GetInt();
                }
            }

            else if (request.Matches("DeviceGrantType"))
            {
                if (request.IsQuery()) return deviceGrantType;
                else
                {
                    deviceGrantType = request.GetValue();
                }
            }

            else if (request.Matches("CreateNoWindow"))
            {
                if (request.IsQuery()) return createNoWindow + "";
                else
                {
                    createNoWindow = request.GetBool();
                }
            }
            else if (request.Matches("Microsoft365AdminConsentTenant") && request.IsQuery())
            {
                return adminConsentTenant;
            }
            else if (request.Matches("Microsoft365AdminConsentError") && request.IsQuery())
            {
                return adminConsentError;
            }
            else if (request.Matches("Microsoft365AdminConsentErrorDesc") && request.IsQuery())
            {
                return adminConsentErrorDescription;
            }
            else
            {
                // Any name not handled here is passed to the HTTP base class.
                return base.ApplyOption(request);
            }

            // Reached after a set on one of the settings above.
            return ""; // only use this after another configuration has been hit
        }

        // overridden events
        public override void Reset()
        {
            // Clears this client's OAuth state, then resets the HTTP base with empty post data.
            InitializeFields();
            SetPostData(EmptyBytes.Value);
            base.ExecuteAction(HttpReset);
        }

        public override void Interrupt()
        {
            // The flag is set before the base call, so the browser, polling and lock loops see it
            // on their next check.
            interrupted = true;
            base.Interrupt();
        }

        internal override void WaitFor(int timeout)
        {
            try
            {
                base.WaitFor(timeout);
            }
            finally
            {
                // When the owner thread leaves a wait with redirects queued by the listener
                // thread, they are handled here on the owner thread.
                if (SystemUtil.GetCurrentThread() == CurrentThread && !pendingRequests.IsIdle())
                    pendingRequests.FlushPending();
            }
        }

        // Wait until react is done in case we have pending event responses in calling threads and processing
        // is aborted by closing the connection before the event can be returned from the calling thread.
        private void WaitForPendingRequests()
        {
            lock (SyncRoot)
            {
                // Wakes the owner thread so it can process the queue, and then rechecks every 20
                // ms until the queue is idle.
                SystemUtil.PulseAll(SyncRoot);
                while (!pendingRequests.IsIdle())
                {
                    SystemUtil.WaitWithTimeout(SyncRoot, 20);
                }
                SystemUtil.PulseAll(SyncRoot);
            }
        }

        /// <summary>
        /// Handles one HTTP request on the redirect listener. Under the admin consent profile it
        /// records tenant, consent and error fields. Under the implicit grant it stores token
        /// fields and any code as reply fields, using the fragment resolver page when enabled.
        /// Otherwise it takes the first "code". It then writes an HTML reply, and a request on the
        /// root path ends capturing.
        /// </summary>
        internal void HandleRedirect(string connection, string url)
        {
            if (CurrentThread != null && SystemUtil.GetCurrentThread() != CurrentThread)
            {
                // we're on a different thread than the one that started the listener
                pendingRequests.Enqueue(connection, url);
                // A request on another thread is queued for the owner thread, and this thread
                // waits until the queue drains.
                WaitForPendingRequests();
                return;
            }

            string path = url;
            string queryString = "";

            // The split needs a '?' after the first character; otherwise the whole URL, for
            // example "/?code=1" split to "/" and "code=1", or "?x" left whole, serves as the
            // path.
            int pos = url.IndexOf("?", StringComparison.Ordinal);
            if (pos > 0)
            {
                path = CodecUtilities.SubstringRange(url, 0, pos);
                queryString = CodecUtilities.SubstringFrom(url, pos + 1);
            }

            bool granted = false;

            PropertyNameList queryParams = new PropertyNameList();

            SplitInto(queryString, "&", queryParams);

            if (clientProfile == AdminConsentProfile)
            {

                PropertyNameList pair = new PropertyNameList();

                for (int i = 0; i < queryParams.Count(); ++i)
                {

                    pair.Clear();
                    SplitInto(queryParams.Get(i), "=", pair);

                    if (pair.Count() == 2)
                    { // name, value

                        // Only the value is URL-decoded; the name is lowercased for the checks
                        // that follow.
                        pair.Set(1, CodecUtilities.TransformUtf8ToText(UrlCodingTransform, pair.Get(1)));

                        // get the attributes of interest
                        String key = pair.Get(0).ToLower(CultureInfo.InvariantCulture);

                        if (key.Equals("tenant"))
                        {   // granted tenant
                            this.adminConsentTenant = pair.Get(1); 
                        }
                        else if (key.Equals("admin_consent"))
                        {   // true if granted
                            // Consent counts as granted only when admin_consent equals "true"
                            // without regard to case.
                            granted = CodecUtilities.EqualsIgnoreCase(pair.Get(1), "true");
                            this.adminConsentGranted = granted;

                        }
                        else if (key.Equals("error"))
                        { // error code if not granted
                            this.adminConsentError = pair.Get(1);
                        }
                        else if (key.Equals("error_description"))
                        { // error message if not granted
                            this.adminConsentErrorDescription = pair.Get(1);
                        }
                    }
                }
            } // end of microsoft365
            else if (IsApplicationGrant(ImplicitGrant))
            {
                if (IsFragmentResolverUsed())
                {
                    // A request on any path other than the resolver path gets the script page,
                    // which sends the fragment back as a query to the resolver path, and this call
                    // returns without stopping the listener.
                    if (!path.Equals(FragmentResolverPath))
                    {
                        string page = "<!DOCTYPE html>\n" +
                                    "<html lang=\"en\">\n" +
                                    "    <HEAD>\n" +
                                    "      <script>\n" +
                                    "          window.onload = function(e) {\n" +
                                    "              var url = window.location.href\n" +
                                    "              var pos = url.indexOf('#')\n" +
                                    "              var para = url.substring(pos + 1)\n" +
                                    "              var getUrl = '" + (webServer.IsSslEnabled() ? "https://" : "http://") + webServer.GetLocalHost() + ":" + webServer.GetLocalPort() + "/nsoftwareURLFragmentResolver?' + para\n" +
                                    "              var http = new(this.XMLHttpRequest || ActiveXObject)('MSXML2.XMLHTTP.3.0');\n" +
                                    "              http.open('GET', getUrl, true);\n" +
                                    "              http.send(null);\n" +
                                    "          }\n" +
                                    "      </script>\n" +
                                    "    </HEAD>\n" +
                                    "    <body><h3 style='color:green;margin:30px'>OAuth Get Authorization Successful!</h3></body>\n" +
                                    "</HTML>";
                        // The Content-Length is the page's character count, which equals its byte
                        // count once encoded as Latin-1 below.
                        string reply = String.Format("HTTP/1.1 200 OK\r\nContent-Length: {0}\r\nContent-Type: text/html\r\n", page.Length);
                        reply += LineBreak + page;
                        webServer.SendBytes(connection, CodecUtilities.EncodeLatin1Bytes(reply));
                        return;
                    }
                    // The resolver callback is treated as the root path, so it ends capturing like
                    // a direct redirect.
                    path = "/";
                }

                PropertyNameList pair = new PropertyNameList();
                for (int i = 0; i < queryParams.Count(); ++i)
                {

                    pair.Clear();
                    SplitInto(queryParams.Get(i), "=", pair);

                    if (pair.Count() == 2)
                    { // name and value

                        pair.Set(1, CodecUtilities.TransformUtf8ToText(UrlCodingTransform, pair.Get(1)));

                        // save all of the entities too.
                        responseFields.Add(new HeaderEntry(pair.Get(0), pair.Get(1), false));

                        String key = pair.Get(0).ToLower(CultureInfo.InvariantCulture);
                        if (key.Equals("access_token"))
                        {
                            // Only an access_token marks the redirect as granted; a code alone
                            // still gets the failed page.
                            SetAccessToken(pair.Get(1));
                            granted = true;
                        }
                        else if (key.Equals("refresh_token"))
                        {
                            SetRefreshToken(pair.Get(1));
                        }
                        else if (key.Equals("token_type"))
                        {
                            SetTokenType(pair.Get(1));
                        }
                        else if (key.Equals("expires_in"))
                        {
                            SetExpiresIn(pair.Get(1));
                        }
                        else if (key.Equals("code"))
                        { // Get the authorization code from OAuth AS
                            SetAuthorizationCode(pair.Get(1));
                        }

                    }
                }
            }
            else
            {
                
                // Other profiles look only for the first "code" parameter, matched without regard
                // to case, and decode its value.
                PropertyNameList pair = new PropertyNameList();
                for (int i = 0; i < queryParams.Count(); ++i)
                {
                    pair.Clear();
                    SplitInto(queryParams.Get(i), "=", pair);

                    if (pair.Count() == 2 && EqualsNonEmpty(pair.Get(0), "code"))
                    {
                        authorizationCode = CodecUtilities.TransformUtf8ToText(UrlCodingTransform, pair.Get(1));
                        granted = true;
                        break;
                    }
                }
            }

            bool notFound = false;
            // Any path other than "/", such as a favicon request, gets a 404 and leaves capturing
            // on.
            if (path != null && !path.Equals("/")) notFound = true;
            String[] contentType = new String[] { "Content-Type: text/html\r\n" };
            String[] content = new String[] { granted ? successPage : failedPage };
            if (notFound)
            {
                contentType[0] = "HTTP/1.1 404 Not Found\r\nConnection: Close\r\n";
                content[0] = "Not Found";
            }

            // The handler can replace the header text and the body through the one-element arrays.
            OnReturnUrl(path, queryString, contentType, content); // invoke the Redirect event.

            String response = contentType[0];
            // A status line is added when the headers lack one, so "Content-Type: text/html\r\n"
            // becomes "HTTP/1.1 200 OK\r\nContent-Type: text/html\r\n".
            if (!response.StartsWith("HTTP/", StringComparison.Ordinal))
                response = "HTTP/1.1 200 OK\r\n" + response;
            if (!response.EndsWith(LineBreak, StringComparison.Ordinal))
                response += LineBreak;
            // Content-Length is computed from the UTF-8 byte count of the body, unless the handler
            // already supplied one.
            if ((response.IndexOf("Content-Length", StringComparison.Ordinal)) < 0)
                response += "Content-Length: " + CodecUtilities.EncodeUtf8Direct(content[0]).Length + LineBreak;
            response = response + LineBreak + content[0];

            webServer.SendBytes(connection, CodecUtilities.EncodeUtf8Direct(response));
            webServer.CloseConnection(connection);

            // Any root-path hit, granted or not, stops capturing and the listener, which ends the
            // wait loop in the Authorize methods.
            if (!notFound)
            {
                webServer.SetCapturing(false);
                webServer.StopServer();
            }
        }

        public virtual void OnReturnUrl(string path, string queryString,
             string[] responseHeaders, string[] responseBody)
        {
            // Forwarded only when events exists; the arrays let the handler change the response.
            if (events != null)
                events.FireReturnURL(path, queryString,
                     responseHeaders, responseBody);
        }

        public virtual void OnLaunchBrowser(string[] url, string[] command)
        {
            // The handler may change the URL and launcher command; an empty command makes the
            // caller skip launching.
            if (events != null)
                events.FireLaunchBrowser(url, command);
        }

        public override void RaiseConnected(int statusCode, string description)
        {
            if (events != null)
                events.FireConnected(statusCode, description);
        }

        public override void RaiseConnectionStatus(string connectionEvent, int statusCode,
                                          string description, string detail)
        {
            // The detail argument is not forwarded to the handler.
            if (events != null)
                events.FireConnectionStatus(connectionEvent, statusCode, description);
        }

        public override void FireRedirect(string location, bool[] accept)
        {
            if (events != null)
                events.FireRedirect(location, accept);
        }

        public override void RaiseDisconnected(int statusCode, string description)
        {
            // The base class handles the disconnect before the event is raised.
            base.RaiseDisconnected(statusCode, description);
            if (events != null)
                events.FireDisconnected(statusCode, description);
        }

        public override void FireHeader(string field, string value)
        {
            if (events != null)
                events.FireHeader(field, value);
        }

        public override void FireSetCookie(string name, string value,
             string expires, string domain, string path, bool secure)
        {
            if (events != null)
                events.FireSetCookie(name, value,
                     expires, domain,
                     path, secure);
        }

        public override void OnProgress(int direction)
        {
            // Start, transfer and end events are raised only for the response direction.
            if (direction == ResponseDirection && events != null)
                events.FireStartTransfer(direction);
        }

        public override void RaiseTransfer(int direction, long bytesTransferred,
             int percentDone, byte[] text)
        {
            if (direction == ResponseDirection && events != null)
            { // saves an alloc
                events.FireTransfer(direction, bytesTransferred,
                     percentDone, text);
            }
        }

        public override void OnFinished(int direction)
        {
            if (direction == ResponseDirection && events != null)
                events.FireEndTransfer(direction);
        }

        public override void OnError(int errorCode, string description)
        {
            if (events != null)
                events.FireError(errorCode, description);
        }

        public override void FireStatus(string httpVersion, int statusCode, string description)
        {
            if (events != null)
                events.FireStatus(httpVersion, statusCode, description);
        }

        public override void RaiseLog(int logLevel, string message, string logType)
        {
            if (events != null)
                events.FireLog(logLevel, message, logType);
        }

        /// <summary>
        /// Collects each non-empty line a launched process writes to standard error; RunCommand
        /// throws when any line was collected.
        /// </summary>
        private sealed class ProcessOutputCollector
        {
            public StringBuilder Output;

            internal void OnDataReceived(object sender, DataReceivedEventArgs args)
            {
                if (!string.IsNullOrEmpty(args.Data))
                {
                    Output.Append(args.Data + Environment.NewLine);
                }
            }
        }
    }

}
