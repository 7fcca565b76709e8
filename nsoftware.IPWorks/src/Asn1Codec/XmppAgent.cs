/*
 * Implements an XMPP client session on top of TransferSession: it opens the XML stream, negotiates
 * TLS, authentication (SASL or IQ), compression, resource binding and session, then exchanges
 * messages, presence, roster changes and in-band file transfers. Requests go out through Send, and
 * SendAndWait blocks on syncRoot until ProcessElement sees the awaited reply and pulses the lock;
 * RaiseDataIn feeds it through inputParser. Every received element is loaded into stanzaReader,
 * whose XPath cursor is shared by all handlers. ResetStreams must run before each new stream
 * header, because each restart (after TLS, SASL success or compression) clears the negotiated
 * features and the iq id counter. The IFileCommands members at the end write into markupBuilder
 * and plainTextBuilder, which are created only when SetMessageText parses HTML text.
 */
using System;
using System.Collections;
using System.IO;
using Support;

namespace Asn1Codec
{
  /// <summary>
  /// Keeps all per-connection XMPP state in fields guarded by the inherited syncRoot lock; public
  /// members are called by the owning component, while ProcessElement and the Handle* methods run
  /// on incoming data and update the same fields.
  /// </summary>
  internal class XmppAgent : TransferSession, IFileCommands
	{
    /// <summary>
    /// Error codes 600 to 613 go into MailException and OnStatus; argument errors elsewhere in this
    /// class use the literal 202 instead.
    /// </summary>
    public const int ProtocolErrorCode = 600;
    public const int DisconnectedErrorCode = 601;
    public const int InvalidStateErrorCode = 602;
    public const int InvalidXmlErrorCode = 603;
    public const int InvalidResponseErrorCode = 604;
    public const int TlsRequiredErrorCode = 605;
    public const int SslRequiredErrorCode = 606;
    public const int AuthFailedErrorCode = 607;
    public const int FileSourceErrorCode = 610;
    public const int FileTransferErrorCode = 611;
    public const int UnknownTransferErrorCode = 612;
    public const int ReservedErrorCode = 613;
    public const int StateIdle = 0;
    public const int StateConnecting = 1;
    public const int StateOpen = 2;
    public const int StateClosing = 3;
    /// <summary>
    /// outputParser has no event target; Send runs every outgoing string through it in stream mode
    /// and resets it afterwards, so each outgoing string is parsed before any byte is written.
    /// </summary>
    private XmlStreamParser outputParser;
    /// <summary>
    /// inputParser receives the decoded incoming text from RaiseDataIn, with this object as its
    /// event target.
    /// </summary>
    private XmlStreamParser inputParser;
    /// <summary>
    /// stanzaReader holds a DOM of one received element at a time (fragment mode); its XPath cursor
    /// is shared by every handler, so a handler that descends with SetXPath("[n]") climbs back with
    /// SetXPath("..") before moving to the next sibling.
    /// </summary>
    private LenientXmlReader stanzaReader;
    /// <summary>
    /// htmlReader also targets this object and is used only by SetMessageText to split HTML into
    /// markup and plain text.
    /// </summary>
    private LenientXmlReader htmlReader;
    /// <summary>
    /// True from the moment our stream header is sent until CloseStreams sends the end tag;
    /// Disconnect runs its orderly shutdown only while it is set.
    /// </summary>
    private bool streamOpen = false;
    /// <summary>
    /// Set by HandleStreamStart when the server's stream header arrives; OpenStreams waits for it.
    /// </summary>
    private bool streamStarted = false;
    private const string NsTls = "urn:ietf:params:xml:ns:xmpp-tls";
    private const string NsSasl = "urn:ietf:params:xml:ns:xmpp-sasl";
    private const string NsBind = "urn:ietf:params:xml:ns:xmpp-bind";
    private const string NsSession = "urn:ietf:params:xml:ns:xmpp-session";
    private const string NsStreams = "http://etherx.jabber.org/streams";
    private const string NsIqAuth = "jabber:iq:auth";
    private const string NsRegister = "jabber:iq:register";
    private const string NsRoster = "jabber:iq:roster";
    private const string NsData = "jabber:x:data";
    private const string NsCompress = "http://jabber.org/features/compress";
    private const string NsPing = "urn:xmpp:ping";
    private const string NsDiscoInfo = "http://jabber.org/protocol/disco#info";
    private const string NsSi = "http://jabber.org/protocol/si";
    private const string NsIbb = "http://jabber.org/protocol/ibb";
    private const string NsReceipts = "urn:xmpp:receipts";
    private const string NsDelay = "urn:xmpp:delay";
    private const int StreamVersionLegacy = 0;
    private const int StreamVersion1 = 1;
    /// <summary>
    /// Stays at the legacy value when the server's header lacks version 1.0; ParseFeatures then
    /// reads no feature content.
    /// </summary>
    private int streamVersion = StreamVersionLegacy;
    private bool bindSupported = false;
    private bool sessionSupported = false;
    /// <summary>
    /// Reset to false by ResetStreams; ParseFeatures stops collecting SASL mechanisms while it is
    /// true.
    /// </summary>
    private bool mechanismsDone = false;
    private bool ignorePresence = false;
    private bool useCompression = false;
    private bool startTlsSupported = false;
    /// <summary>
    /// Marks a serverName filled in by SetServer rather than by the caller, so a later SetServer to
    /// another host can clear it again.
    /// </summary>
    private bool serverNameAuto = false;
    /// <summary>
    /// sslPhase values drive RaiseConnected: Implicit swallows the first code-0 connected event,
    /// Pending lets the next one through, and Done swallows every later one.
    /// </summary>
    private const int SslPhaseNone = 0;
    private const int SslPhaseImplicit = 1;
    private const int SslPhasePending = 2;
    private const int SslPhaseDone = 3;
    private const int SslPhaseOther = 4;
    private bool available;
    /// <summary>
    /// Mechanism names carry a "SASL/" or "AuthIQ/" prefix so the client list, the server list
    /// built by ParseFeatures and the branches in Authenticate all compare the same strings.
    /// </summary>
    private const string MechDigestMd5 = "SASL/DIGEST-MD5";
    private const string MechPlain = "SASL/PLAIN";
    private const string MechNtlm = "SASL/NTLM";
    private const string MechGssapi = "SASL/GSSAPI";
    private const string MechFacebook = "SASL/X-FACEBOOK-PLATFORM";
    private const string MechMessengerOAuth2 = "SASL/X-MESSENGER-OAUTH2";
    private const string MechExternal = "SASL/EXTERNAL";
    private const string IqDigest = "AuthIQ/Digest";
    private const string IqPlaintext = "AuthIQ/Plaintext";
    private const int DefaultPort = 5222;
    private const int DefaultSslPort = 5223;
    /// <summary>
    /// Transfer direction values; FileAttachment2 is constructed with 0 for an outgoing file and 1
    /// for an incoming one, and FindTransfer compares that number through MaxLength.
    /// </summary>
    internal const int NoTransfer = 0;
    internal const int SendTransfer = 1;
    internal const int ReceiveTransfer = 2;
    internal const int OpenTransfer = 3;
    internal const int ConnectionPhaseOther = 4;
    /// <summary>
    /// Both builders stay null until SetMessageText parses HTML; AppendText and AppendChar ignore a
    /// null builder, so the callbacks below are harmless outside that parse.
    /// </summary>
    private TextBuilder plainTextBuilder;
    private TextBuilder markupBuilder;
    /// <summary>
    /// Placeholder characters that MultiDelete hands back for the entity names lt, gt, amp, nbsp
    /// and quot; CreateFolder and CopyItem turn each back into the literal character for plain text
    /// and into the entity for markup.
    /// </summary>
    private const char EntityLt = '\x0001';
    private const char EntityGt = '\x0002';
    private const char EntityAmp = '\x0003';
    private const char EntityNbsp = '\x0004';
    private const char EntityQuot = '\x0005';
    private bool parseHtml = false;
    private bool inPre = false;
    public const int FileOptionNone = 0;
    public const int FileOptionRead = 1;
    public const int FileOptionWrite = 2;
    public const int FileOptionAppend = 3;
    public const int FileOptionClose = 4;
    /// <summary>
    /// Index into MessageTypes used when composing (0 is "normal", 4 is "error"); the FileOption
    /// constant is only its starting value of 0.
    /// </summary>
    private int messageType = FileOptionNone;
    /// <summary>
    /// iqCounter feeds NextIqId and restarts at 0 in ResetStreams; messageCounter feeds
    /// NextMessageId, survives resets and can be read or set through the MessageId option.
    /// </summary>
    private int iqCounter = 0;
    private int messageCounter = 0;
    /// <summary>
    /// featuresReceived and streamStarted together end the wait in OpenStreams; awaitingResponse
    /// ends the wait in SendAndWait.
    /// </summary>
    private bool featuresReceived = false;
    private bool awaitingResponse = false;
    private static string StreamEnd = "</stream:stream>";
    private static byte[] StreamEndBytes = CodecUtilities.EncodeUtf8Bytes(StreamEnd);
    /// <summary>
    /// Empty lists tell ProcessElement to match the reply by iq id and type instead of by element
    /// name.
    /// </summary>
    private static string[] NoNames = new string[0];
    /// <summary>
    /// Name and namespace arrays are parallel: entry i of the names counts as a match only together
    /// with entry i of the namespaces.
    /// </summary>
    private static string[] DigestResponseNames = new string[3]{"success", "challenge", "failure"};
    private static string[] DigestResponseNamespaces = new string[3]{"urn:ietf:params:xml:ns:xmpp-sasl", "urn:ietf:params:xml:ns:xmpp-sasl", "urn:ietf:params:xml:ns:xmpp-sasl"};
    private static string[] SaslResultNames = new string[2]{"success", "failure"};
    private static string[] SaslResultNamespaces = new string[2]{"urn:ietf:params:xml:ns:xmpp-sasl", "urn:ietf:params:xml:ns:xmpp-sasl"};
    private static string[] NtlmResponseNames = new string[3]{"success", "challenge", "failure"};
    private static string[] NtlmResponseNamespaces = new string[3]{"urn:ietf:params:xml:ns:xmpp-sasl", "urn:ietf:params:xml:ns:xmpp-sasl", "urn:ietf:params:xml:ns:xmpp-sasl"};
    private static string[] GssapiResponseNames = new string[3]{"success", "challenge", "failure"};
    private static string[] GssapiResponseNamespaces = new string[3]{"urn:ietf:params:xml:ns:xmpp-sasl", "urn:ietf:params:xml:ns:xmpp-sasl", "urn:ietf:params:xml:ns:xmpp-sasl"};
    /// <summary>
    /// Besides naming the element, these two arrays act as a marker: SendAndWait compares them by
    /// reference and skips its disconnect handling when they are passed, as Unregister does.
    /// </summary>
    private static string[] StreamErrorNames = new string[1]{"stream:error"};
    private static string[] StreamErrorNamespaces = new string[1]{"http://etherx.jabber.org/streams"};
    /// <summary>
    /// Parallel arrays indexed by presenceShow and by the show value parsed in HandlePresence, so
    /// valid show values run from 0 to 4.
    /// </summary>
    private static string[] PresenceShowValues = new string[5]{"offline", "chat", "away", "xa", "dnd"};
    private static string[] PresenceDescriptions = new string[5]{"Offline.", "Available for Chat.", "Away.", "Extended Away.", "Do Not Disturb."};
    /// <summary>
    /// Also a marker: GetAuthMethods reports "*" only while authMethods refers to this very array
    /// instance.
    /// </summary>
    private static string[] AllAuthMethods = new string[9]{"SASL/DIGEST-MD5", "AuthIQ/Digest", "SASL/PLAIN", "AuthIQ/Plaintext", "SASL/NTLM", "SASL/GSSAPI", "SASL/X-FACEBOOK-PLATFORM", "SASL/X-MESSENGER-OAUTH2", "SASL/EXTERNAL"};
    /// <summary>
    /// The index of a roster item's subscription is stored in DirectoryItem.Priority; index 4
    /// ("remove") makes UpdateBuddy drop the buddy.
    /// </summary>
    internal static string[] SubscriptionTypes = new string[5]{"none", "to", "from", "both", "remove"};
    /// <summary>
    /// Index 4 ("error") sends an incoming message through error-code handling in HandleMessage
    /// before it may be fired.
    /// </summary>
    private static string[] MessageTypes = new string[5]{"normal", "chat", "groupchat", "headline", "error"};
    private bool retrieveRoster = true;
    /// <summary>
    /// Holds the account, domain and resource (Path) of the logged-in user; SetJidParts rebuilds it
    /// and a bind result replaces it with the server-assigned address.
    /// </summary>
    private AccountAddress jid = new AccountAddress("", "", "");
    private string authorizationIdentity = "";
    private string domain = "";
    private string serverName = "";
    private string resourceOwner = "";
    private string password = "";
    private string serverAuth = "";
    /// <summary>
    /// Taken from the id attribute of the server's stream header and hashed with the password by
    /// ComputeDigest, so it changes with every reopened stream.
    /// </summary>
    private string streamId = "";
    /// <summary>
    /// Index 1 is "chat" in PresenceShowValues, matching the default status text.
    /// </summary>
    private int presenceShow = 1;
    private string presenceStatus = PresenceDescriptions[1];
    /// <summary>
    /// Set by ExpectResponse for the current SendAndWait and cleared by ProcessElement once a
    /// matching element arrives.
    /// </summary>
    private string[] expectedNames;
    private string[] expectedNamespaces;
    /// <summary>
    /// Non-null once zlib compression is negotiated; Send compresses and RaiseDataIn decompresses
    /// through it, and CloseStreams and RaiseDisconnected drop it so the next stream starts
    /// uncompressed.
    /// </summary>
    private DeflateCompressor compressor = null;
    private IChatEvents events;
    private StreamAdapter sendStream = null;
    private StreamAdapter receiveStream = null;
    private bool overwrite;
    private bool deliveryReceipts;
    private int sslPhase;
    /// <summary>
    /// Client preference order for authentication; Authenticate tries these in order against what
    /// the server offers.
    /// </summary>
    private string[] authMethods = AllAuthMethods;
    private string[] defaultAuthMethods = new string[] {"AuthIQ/Digest", "AuthIQ/Plaintext"};
    /// <summary>
    /// Filled by ParseFeatures or, for servers without a version 1.0 stream, by HandleStreamStart;
    /// emptied by ResetStreams before each new stream.
    /// </summary>
    private ObjectList serverAuthMethods = new ObjectList();
    private ObjectList compressionMethods = new ObjectList();

    /// <summary>
    /// Turns a comma list into canonical method names, keeping the caller's order, matching
    /// case-insensitively and dropping unknown entries; "*" returns the shared AllAuthMethods array
    /// itself. Example: "sasl/plain, foo, AuthIQ/Digest" gives {"SASL/PLAIN", "AuthIQ/Digest"},
    /// while "foo" alone gives an empty array.
    /// </summary>
    public static string[] ParseAuthMethods(string e) {
      if (e.Equals("*"))
      {
        return AllAuthMethods;
      }
      string[] strArray = CodecUtilities.SplitByCharsTrimmed(e, ",", true);
      ObjectList methods = new ObjectList();
      for (int index1 = 0; index1 < strArray.Length; ++index1)
      {
        string str = strArray[index1];
        for (int index2 = 0; index2 < AllAuthMethods.Length; ++index2)
        {
          // The stored name comes from AllAuthMethods, not from the input, so later
          // case-insensitive comparisons and GetAuthMethods see the canonical spelling.
          if (CodecUtilities.EqualsIgnoreCase(str, AllAuthMethods[index2]))
            methods.Add(AllAuthMethods[index2]);
        }
      }
      return (string[]) methods.ToArray(typeof (string));
    }
    /// <summary>
    /// Maps field name to NameValuePair2 for the last registration form received; it is also what
    /// GetRoster and GetRosterItem hand out.
    /// </summary>
    private Hashtable registrationFields = new Hashtable();
    /// <summary>
    /// DirectoryItem list replaced by a roster result and edited by roster pushes; a slot may hold
    /// null until EnsureBuddy fills it.
    /// </summary>
    private ObjectList buddies = new ObjectList();
    /// <summary>
    /// Raw XML appended inside the next outgoing message after the body and markup; SendMessage
    /// empties it afterwards.
    /// </summary>
    private TextBuilder messageBody = new TextBuilder();
    private string messageThread = "";
    private string messageSubject = "";
    private string messagePlainText = "";
    private string messageMarkup = "";
    /// <summary>
    /// Holds the raw incoming message stanza only while FireMessageIn runs, so the MessageXML
    /// option is non-empty only inside that event.
    /// </summary>
    private string messageXml = "";
    private string delayStamp = "";
    private bool sendSubscriptionResponse = true;
    /// <summary>
    /// Stored wrapped in commas so HandleMessage can search for ",code," without matching part of a
    /// longer number.
    /// </summary>
    private string fireAsMessageCodes = "";
    /// <summary>
    /// Written by both NextIqId and NextMessageId; ProcessElement compares incoming iq ids against
    /// it when a wait has no expected names.
    /// </summary>
    private string lastIqId = "";
    private string accessToken = "";
    private string clientId = "";
    private bool escapeNameAndGroup = true;
    private string localFile = "";
    private string receiveFolder = "";
    private string sendStreamName = "";
    /// <summary>
    /// Active FileAttachment2 entries in either direction; entries are added and removed under
    /// syncRoot.
    /// </summary>
    private ObjectList transfers = new ObjectList();
    /// <summary>
    /// Bytes read per IBB data stanza and the block-size advertised in the open request.
    /// </summary>
    private int blockSize = 4096;
    private string deliveryReceiptId = "";

    /// <summary>
    /// Chooses the event target, fixes UTF-8 for all text conversion, builds the four non-strict
    /// parsers and applies defaults; only inputParser and htmlReader report back to this object.
    /// </summary>
    public XmppAgent(object e, object o) : base(e, o)
    {
      if (e is IChatEvents)
        this.events = (IChatEvents) e;
      TextEncoder.UseCharset("utf-8");
      TextEncoder.SetOutputEncoding("utf-8");
      this.outputParser = new XmlStreamParser(null, o);
      this.outputParser.SetStrictMode(false);
      this.inputParser = new XmlStreamParser(this, o);
      this.inputParser.SetStrictMode(false);
      this.stanzaReader = new LenientXmlReader(null, o);
      this.stanzaReader.SetStrictMode(false);
      this.htmlReader = new LenientXmlReader(this, o);
      this.htmlReader.SetStrictMode(false);
      // Initialize throws MailException from its setters; it is swallowed so construction itself
      // never fails.
      try
      {
        this.Initialize();
      }
        catch (MailException) {}
    }

    /// <summary>
    /// Only resets stream and negotiation state; credentials, roster and options are kept.
    /// </summary>
    public override void Reset()
    {
      this.ResetStreams();
    }

    public override void SetEventTargets(object e)
    {
      if (e is IChatEvents)
        this.events = (IChatEvents) e;
      base.SetEventTargets(e);
    }

    /// <summary>
    /// Disposes all four parsers before the base interrupt, so the agent is not expected to be
    /// reused afterwards.
    /// </summary>
    public override void HandleInterruptRequest(bool e)
    {
      if (this.outputParser != null)
        this.outputParser.Dispose();
      if (this.inputParser != null)
        this.inputParser.Dispose();
      if (this.stanzaReader != null)
        this.stanzaReader.Dispose();
      if (this.htmlReader != null)
        this.htmlReader.Dispose();
      base.HandleInterruptRequest(e);
    }

    /// <summary>
    /// Looks up a registration field by name; when o is true a missing field is created empty and
    /// stored, so ChangeRegistration can always fill it.
    /// </summary>
    public NameValuePair2 GetRosterItem(string e, bool o)
    {
      NameValuePair2 item = (NameValuePair2) SystemUtil.GetDictionaryValue(this.registrationFields, e);
      if (item == null & o)
      {
        item = new NameValuePair2(e, "");
        SystemUtil.SetDictionaryValue(this.registrationFields, e, item);
      }
      return item;
    }

    public Hashtable GetRoster()
    {
      return this.registrationFields;
    }

    public string GetAuthorizationIdentity()
    {
      return this.authorizationIdentity;
    }

    public void SetAuthorizationIdentity(string e)
    {
      this.authorizationIdentity = e;
    }

    public string GetFullUserName()
    {
      string s = this.jid.Account;
      string str = "";
      if (this.resourceOwner.Length > 0)
        str = this.resourceOwner;
      else if (!CodecUtilities.EqualsIgnoreCase(this.domain, this.GetServerName()))
        str = this.domain;
      else if (!CodecUtilities.EqualsIgnoreCase(this.serverName, this.GetDefaultServerName()))
        str = this.serverName;
      if (str.Length > 0)
        s = s + "@" + str;
      return s;
    }

    public string GetUserName3()
    {
      return this.jid.Account;
    }

    /// <summary>
    /// Refused while connected because the jid is already bound; the new account is combined with
    /// resourceOwner as second part and the current resource.
    /// </summary>
    public void SetUser(string e)
    {
      if (this.IsConnected2())
        throw new MailException(InvalidStateErrorCode, "Cannot change User while connected.");
      this.SetJidParts(e, this.GetResourceOwner(), this.GetResource());
    }

    /// <summary>
    /// An explicit domain wins; otherwise the domain parsed into jid is used.
    /// </summary>
    public string GetDomain()
    {
      if (this.domain.Length > 0)
        return this.domain;
      return this.jid.Domain;
    }

    public void SetDomain(string e)
    {
      this.domain = e != null ? e : "";
    }

    /// <summary>
    /// Falls back to the remote host, which is also the value the stream header's to attribute gets
    /// when no name was set.
    /// </summary>
    public string GetServerName()
    {
      if (this.serverName.Length > 0)
        return this.serverName;
      return this.GetDefaultServerName();
    }

    /// <summary>
    /// A name set here is the caller's own, so SetServer will no longer clear it.
    /// </summary>
    public void SetServerName(string e)
    {
      this.serverName = e != null ? e : "";
      this.serverNameAuto = false;
    }

    public string GetResourceOwner()
    {
      return this.resourceOwner;
    }

    public void SetResourceOwner(string e)
    {
      this.resourceOwner = e != null ? e : "";
    }

    public string GetPassword()
    {
      return this.password;
    }

    public void SetPassword(string e)
    {
      this.password = e;
    }

    public string GetResource()
    {
      return this.jid.Path;
    }

    /// <summary>
    /// Refused while connected; the jid is rebuilt from the current account and GetDomain with the
    /// new resource.
    /// </summary>
    public void SetResource(string e)
    {
      if (this.IsConnected2())
        throw new MailException(InvalidStateErrorCode, "Cannot change Resource while connected.");
      this.SetJidParts(this.GetUserName3(), this.GetDomain(), e);
    }

    /// <summary>
    /// Builds a peer address from e with GetDomain as the second argument; every outgoing to
    /// attribute and roster lookup goes through it.
    /// </summary>
    public AccountAddress CreateJid(string e)
    {
      return new AccountAddress(e, this.GetDomain());
    }

    public string GetJidResource()
    {
      return this.jid.FullAddress;
    }

    /// <summary>
    /// Reset runs first so parts of the previous address cannot survive a parse that leaves some
    /// parts empty.
    /// </summary>
    public void SetJidParts(string e, string o, string @as)
    {
      this.jid.Reset();
      this.jid.Parse(e, o, @as);
    }

    public int GetPresenceShow()
    {
      return this.presenceShow;
    }

    /// <summary>
    /// Also replaces the status text with the stock description for e; e must be between 0 and 4.
    /// </summary>
    public void SetPresenceShow(int e)
    {
      this.SetPresence(e, PresenceDescriptions[e]);
    }

    public bool GetAvailable()
    {
      return this.available;
    }

    /// <summary>
    /// When connected and presence is not ignored, true sends a bare presence followed by the
    /// current show and status, and false sends unavailable only if the agent was available; the
    /// flag is stored even when nothing is sent.
    /// </summary>
    public void SetAvailable(bool e)
    {
      if (this.IsConnected2() && !this.ignorePresence)
      {
        if (e)
        {
          this.Send("<presence/>");
          this.SetPresence(this.presenceShow, this.presenceStatus);
        }
        else if (this.available)
          this.Send("<presence type='unavailable'/>");
      }
      this.available = e;
    }

    public string GetPresenceStatus()
    {
      return this.presenceStatus;
    }

    public void SetPresenceStatus(string e)
    {
      this.SetPresence(this.presenceShow, e);
    }

    /// <summary>
    /// Returns "*" only for the shared AllAuthMethods array, so an explicit list of all nine
    /// methods prints as a comma list.
    /// </summary>
    public string GetAuthMethods()
    {
      if (this.authMethods == AllAuthMethods)
        return "*";
      return CodecUtilities.JoinStringArray(this.authMethods, ",");
    }

    /// <summary>
    /// Unlike SetDefaultAuthMethods, an input with no recognizable method is rejected with code 202
    /// and leaves authMethods as the empty array.
    /// </summary>
    public void SetAuthMethods(string e)
    {
      this.authMethods = ParseAuthMethods(e);
      if (this.authMethods.Length != 0)
        return;
      string message = "Invalid argument: authentication method list contained no recognizable methods.";
      throw new MailException(202, message);
    }

    public string GetDefaultAuthMethods()
    {
      return CodecUtilities.JoinStringArray(this.defaultAuthMethods, ",");
    }

    public void SetDefaultAuthMethods(string e)
    {
      this.defaultAuthMethods = ParseAuthMethods(e);
    }

    public string GetDefaultServerName()
    {
      return this.GetRemoteHost();
    }

    /// <summary>
    /// For the two hard-coded hosts the stream server name is set to a fixed domain and marked
    /// automatic; for any other host an automatic name is cleared, but a name the caller set
    /// through SetServerName is kept.
    /// </summary>
    public void SetServer(string e)
    {
      this.SetRemoteHost(e);
      if (CodecUtilities.EqualsIgnoreCase(e, "talk.google.com") || CodecUtilities.EqualsIgnoreCase(e, "talkx.l.google.com"))
      {
        this.SetServerName("gmail.com");
        this.serverNameAuto = true;
      }
      else
      {
        if (!this.serverNameAuto)
          return;
        this.SetServerName("");
        this.serverNameAuto = false;
      }
    }

    public int GetPort4()
    {
      return this.GetRemotePort();
    }

    public void SetPort4(int e)
    {
      this.SetRemotePort(e);
    }

    public string GetMessageBody()
    {
      return this.messageBody.GetText();
    }

    /// <summary>
    /// Writes under syncRoot so the body cannot change while SendMessage is composing from it.
    /// </summary>
    public void SetMessageBody(string e)
    {
      lock (this.syncRoot)
      {
        this.messageBody.SetLength(0);
        this.messageBody.Append(e == null ? "" : e);
      }
    }

    public string GetMessageThread()
    {
      return this.messageThread;
    }

    public void SetMessageThread(string e)
    {
      lock (this.syncRoot)
        this.messageThread = e;
    }

    public string GetMessageSubject()
    {
      return this.messageSubject;
    }

    public void SetMessageSubject(string e)
    {
      lock (this.syncRoot)
        this.messageSubject = e;
    }

    public int GetMessageType()
    {
      return this.messageType;
    }

    public void SetMessageType(int e)
    {
      lock (this.syncRoot)
        this.messageType = e;
    }

    public string GetMessageHtml()
    {
      return this.messagePlainText;
    }

    public void SetMessageHtml(string e)
    {
      this.messagePlainText = e;
    }

    public string GetMessageText()
    {
      return this.messageMarkup;
    }

    /// <summary>
    /// With ParseHTML on, htmlReader runs over e and fills fresh builders, storing the rebuilt
    /// markup in messageMarkup and the whitespace-collapsed text in messagePlainText; otherwise e
    /// is stored as markup unchanged.
    /// </summary>
    public void SetMessageText(string e)
    {
      if (this.parseHtml)
      {
        this.markupBuilder = new TextBuilder();
        this.plainTextBuilder = new TextBuilder();
        this.htmlReader.ProcessText(e);
        this.messageMarkup = this.markupBuilder.GetText();
        this.messagePlainText = this.plainTextBuilder.GetText();
      }
      else
        this.messageMarkup = e;
    }

    public string GetMessageFrom()
    {
      return this.messageXml;
    }

    public string GetMessageDelayStamp()
    {
      return this.delayStamp;
    }

    public override string GetFilePath()
    {
      return this.localFile;
    }

    public override void SetFilePath(string e)
    {
      this.localFile = e;
    }

    public string GetAppId()
    {
      return this.receiveFolder;
    }

    public void SetAppId(string e)
    {
      this.receiveFolder = e;
    }

    /// <summary>
    /// Fills a null slot with a placeholder before returning it, so the result is never null for a
    /// valid index.
    /// </summary>
    public DirectoryItem GetBuddy(int e)
    {
      this.EnsureBuddy(e);
      return (DirectoryItem) this.buddies.GetItem(e);
    }

    private void SetBuddy(int e, DirectoryItem o)
    {
      this.EnsureBuddy(e);
      this.buddies.SetItem(o, e);
    }

    /// <summary>
    /// Throws code 202 for an index outside 0 to count-1, then lazily creates a DirectoryItem in an
    /// empty slot.
    /// </summary>
    private void EnsureBuddy(int e)
    {
      if (e < 0 || e >= this.buddies.GetCount())
        throw new MailException(202, "Invalid XMPPBuddyIndex.");
      if (this.buddies.GetItem(e) != null)
        return;
      this.buddies.SetItem(new DirectoryItem(this), e);
    }

    public ObjectList GetBuddies()
    {
      return this.buddies;
    }

    public int GetBuddyCount()
    {
      return this.buddies.GetCount();
    }

    /// <summary>
    /// Passes the buddy's address, category (sent as the roster name) and comma-joined groups; the
    /// local list changes only when the server's roster response arrives in HandleRoster.
    /// </summary>
    public void AddBuddy(DirectoryItem e)
    {
      this.AddBuddyGroups(e.GetFullAddress(), e.GetCategoryLabel(), e.GetName());
    }

    /// <summary>
    /// An empty group list makes RemoveBuddyGroups send a full roster removal for this buddy.
    /// </summary>
    public void RemoveBuddy(int e)
    {
      this.RemoveBuddyGroups(this.GetBuddy(e).GetFullAddress(), "", "");
    }

    /// <summary>
    /// Handles named options: a query returns the current value as text, anything else sets it.
    /// MessageXML, MessageDeliveryReceiptId and MessageDelayTimestamp are read-only and ignore
    /// sets; unknown names go to the base class. Setters return an empty string.
    /// </summary>
    protected internal override string ApplyOption(PropertyRequest e)
    {
      if (e.Matches("MessageXML"))
      {
        if (e.IsQuery())
          return this.GetMessageFrom();
      }
      else if (e.Matches("ParseHTML"))
      {
        if (e.IsQuery())
        {
          bool flag = this.parseHtml;
          return flag.ToString() ?? "";
        }
        this.parseHtml = e.GetBool();
      }
      else if (e.Matches("AuthorizationIdentity"))
      {
        if (e.IsQuery())
          return this.GetAuthorizationIdentity();
        this.SetAuthorizationIdentity(e.GetValue());
      }
      else if (e.Matches("DefaultAuthMethods"))
      {
        if (e.IsQuery())
          return this.GetDefaultAuthMethods();
        this.SetDefaultAuthMethods(e.GetValue());
      }
      else if (e.Matches("IgnorePresence"))
      {
        if (e.IsQuery())
        {
          bool flag = this.ignorePresence;
          return flag.ToString() ?? "";
        }
        this.ignorePresence = e.GetBool();
      }
      else if (e.Matches("RetrieveRoster"))
      {
        if (e.IsQuery())
        {
          bool flag = this.retrieveRoster;
          return flag.ToString() ?? "";
        }
        this.retrieveRoster = e.GetBool();
      }
      else if (e.Matches("UseCompression"))
      {
        if (e.IsQuery())
        {
          bool flag = this.useCompression;
          return flag.ToString() ?? "";
        }
        this.useCompression = e.GetBool();
      }
      else if (e.Matches("SendSubscriptionResponse"))
      {
        if (e.IsQuery())
        {
          bool flag = this.sendSubscriptionResponse;
          return flag.ToString() ?? "";
        }
        this.sendSubscriptionResponse = e.GetBool();
      }
      else if (e.Matches("FireAsMessage"))
      {
        if (e.IsQuery())
        {
          // Strips the wrapping commas added when the value was set.
          if (this.fireAsMessageCodes.Length <= 0)
            return this.fireAsMessageCodes;
          return CodecUtilities.SubstringRange(this.fireAsMessageCodes, 1, this.fireAsMessageCodes.Length - 1);
        }
        // Example: "404,503" is stored as ",404,503,", and a query returns "404,503" again.
        this.fireAsMessageCodes = "," + e.GetValue() + ",";
      }
      else if (e.Matches("FacebookAccessToken") || e.Matches("AccessToken"))
      {
        if (e.IsQuery())
          return this.accessToken;
        this.accessToken = e.GetValue();
      }
      else if (e.Matches("FacebookAppId") || e.Matches("ClientId"))
      {
        if (e.IsQuery())
          return this.clientId;
        this.clientId = e.GetValue();
      }
      else if (e.Matches("EscapeNameAndGroup"))
      {
        if (e.IsQuery())
        {
          bool flag = this.escapeNameAndGroup;
          return flag.ToString() ?? "";
        }
        this.escapeNameAndGroup = e.GetBool();
      }
      else if (e.Matches("Overwrite"))
      {
        if (e.IsQuery())
        {
          bool flag = this.overwrite;
          return flag.ToString() ?? "";
        }
        this.overwrite = e.GetBool();
      }
      else if (e.Matches("BlockSize"))
      {
        if (e.IsQuery())
        {
          int num = this.blockSize;
          return num.ToString() ?? "";
        }
        this.blockSize = e.GetInt();
      }
      else if (e.Matches("EnableMessageDeliveryReceipts"))
      {
        if (e.IsQuery())
        {
          bool flag = this.deliveryReceipts;
          return flag.ToString() ?? "";
        }
        this.deliveryReceipts = e.GetBool();
      }
      else if (e.Matches("MessageDeliveryReceiptId"))
      {
        if (e.IsQuery())
          return this.deliveryReceiptId;
      }
      else if (e.Matches("MessageId"))
      {
        if (e.IsQuery())
        {
          int num = this.messageCounter;
          return num.ToString() ?? "";
        }
        this.messageCounter = e.GetInt();
      }
      else
      {
        if (!e.Matches("MessageDelayTimestamp"))
          return base.ApplyOption(e);
        if (e.IsQuery())
          return this.GetMessageDelayStamp();
      }
      return "";
    }

    /// <summary>
    /// Clears the parsed domain so the login name alone decides it, then runs the full connection
    /// sequence; on any MailException the half-open connection is torn down before the error is
    /// rethrown.
    /// </summary>
    public void Login(string e, string o)
    {
      this.jid.Domain = "";
      this.SetUser(e);
      this.SetPassword(o);
      this.UpdateWaitStart();
      try
      {
        this.OpenConnection();
      }
      catch (MailException ex)
      {
        this.Disconnect();
        throw ex;
      }
    }

    /// <summary>
    /// Default settings for a new agent: a fixed resource, linger, timeout count 20, SSL mode 3 and
    /// port 5222; SetServer("") clears any automatic server name.
    /// </summary>
    private void Initialize()
    {
      this.SetResource("BribeNex XMPP Agent");
      this.SetLinger(true);
      this.SetTimeoutCount(20);
      this.ErrorAction = 2;
      this.SetServer("");
      // With SSL mode 3, OpenConnection takes neither the implicit-SSL nor the STARTTLS branch,
      // and ParseFeatures rejects a server that requires TLS.
      this.SetSslMode(3);
      this.SetPort4(DefaultPort);
      this.ResetStreams();
    }

    /// <summary>
    /// Returns both parsers to stream mode and the stanza reader to DOM-building fragment mode, and
    /// forgets everything learned from the previous stream: id, version, features, offered
    /// mechanisms and compression, iq counter and any pending wait.
    /// </summary>
    private void ResetStreams()
    {
      this.inputParser.ResetState();
      this.inputParser.SetBuildDom(false);
      this.inputParser.SetStreamMode(true);
      this.outputParser.ResetState();
      this.outputParser.SetBuildDom(false);
      this.outputParser.SetStreamMode(true);
      this.stanzaReader.ResetState();
      this.stanzaReader.SetFragmentMode(true);
      this.stanzaReader.SetBuildDom(true);
      this.streamId = "";
      this.streamVersion = StreamVersionLegacy;
      this.bindSupported = false;
      this.sessionSupported = false;
      this.startTlsSupported = false;
      this.mechanismsDone = false;
      this.featuresReceived = false;
      this.iqCounter = 0;
      this.lastIqId = "";
      this.ResponseText = "";
      this.awaitingResponse = false;
      this.streamOpen = false;
      this.streamStarted = false;
      this.serverAuthMethods.SetSize(0);
      this.compressionMethods.SetSize(0);
    }

    /// <summary>
    /// true runs the whole login sequence; false only drops the transport through the base class
    /// and sends no closing stream tag.
    /// </summary>
    public override void ConnectInternal(bool e)
    {
      if (e)
        this.OpenConnection();
      else if (this.IsConnected2())
        base.ConnectInternal(false);
    }

    /// <summary>
    /// Runs the login steps in the order the protocol needs: connect, optional implicit SSL, stream
    /// header, optional STARTTLS, authentication, optional compression, bind, session, roster and
    /// initial presence. Each later step relies on the features collected for the stream reopened
    /// by the previous one.
    /// </summary>
    public void OpenConnection()
    {
      lock (this.syncRoot)
      {
        try
        {
          this.ResetStreams();
          this.RetryCount = 0;
          // Implicit SSL applies in mode 1, or in mode 0 on any port other than 5222; example:
          // mode 0 on port 5223 starts SSL before the stream header.
          bool flag = this.GetSslMode() == 1 || this.GetSslMode() == 0 && this.GetRemotePort() != DefaultPort;
          this.OnMessage(2, "Connecting to server.");
          this.sslPhase = flag ? SslPhaseImplicit : SslPhaseNone;
          // DisconnectInternal(true, true) is the call every connecting path in this class makes
          // before sending a stream header.
          this.DisconnectInternal(true, true);
          if (this.GetSslMode() == 1 || this.GetSslMode() == 0 && this.GetRemotePort() != DefaultPort)
            this.StartSslDefault();
          this.OnMessage(2, "Opening XML streams.");
          this.OpenStreams();
          // Mode 2, or mode 0 on port 5222, demands STARTTLS; if the server did not offer it (or
          // SSL is not enabled, see ParseFeatures) the login fails with code 606.
          if (this.GetSslMode() == 2 || this.GetSslMode() == 0 && this.GetRemotePort() == DefaultPort)
          {
            if (this.startTlsSupported)
              this.StartTls();
            else
              throw new MailException(SslRequiredErrorCode, "User requires SSL, but the server does not support it.");
          }
          // Runs after TLS so credentials are sent on the protected stream; SASL success reopens
          // the stream and refreshes the features used below.
          this.Authenticate();
          // Compression is attempted only when the UseCompression option is on and the current
          // stream listed at least one method.
          if (this.useCompression && this.compressionMethods.GetCount() > 0)
            this.StartCompression();
          if (this.bindSupported)
          {
            this.OnMessage(2, "Binding resource.");
            this.BindResource();
          }
          if (this.sessionSupported)
          {
            this.OnMessage(2, "Initiating IM session.");
            this.StartSession();
          }
          if (this.retrieveRoster)
            this.RequestRoster();
          this.OnMessage(2, "Setting status to 'available'.");
          this.SetAvailable(true);
          this.OnMessage(2, "Login complete.");
        }
        finally
        {
          this.RestorePreviousThread();
        }
      }
    }

    /// <summary>
    /// Only an open stream on a live connection gets the orderly shutdown: transfers are cancelled,
    /// unavailable presence and the stream end tag are sent, then the transport is closed and the
    /// call blocks until the base reports disconnection.
    /// </summary>
    public override void Disconnect()
    {
      lock (this.syncRoot)
      {
        if (this.streamOpen && this.IsConnected2())
        {
          try
          {
            this.UpdateWaitStart();
            this.CancelTransfers();
            this.SetAvailable(false);
            this.CloseStreams();
          }
          finally
          {
            base.Disconnect();
            while (this.IsConnected2())
              this.WaitRemaining();
            this.WaitStart = 0L;
          }
        }
      }
    }

    /// <summary>
    /// Sends the stream header addressed to GetServerName and blocks until the server's header and
    /// its features (or the legacy fallback) have been processed.
    /// </summary>
    public void OpenStreams()
    {
      string s = "<?xml version='1.0'?><stream:stream to='" + this.GetServerName() + "' xmlns='jabber:client' xmlns:stream='http://etherx.jabber.org/streams' version='1.0'>";
      this.Send(s);
      this.streamOpen = true;
      lock (this.syncRoot)
      {
        // Waits on syncRoot; ProcessElement and HandleStreamStart set the flags and pulse the
        // lock.
        while (!this.streamStarted || !this.featuresReceived)
          this.WaitRemaining();
      }
    }

    /// <summary>
    /// Does nothing if no stream is open. Both parsers leave stream mode before the lone end tag
    /// goes out; ResetStreams turns it back on for the next stream.
    /// </summary>
    public void CloseStreams()
    {
      if (!this.streamOpen)
        return;
      this.outputParser.SetStreamMode(false);
      this.inputParser.SetStreamMode(false);
      this.Send(StreamEnd);
      this.streamOpen = false;
      if (this.compressor != null)
      {
        this.compressor.CloseStreams();
        this.compressor = null;
      }
    }

    /// <summary>
    /// Asks the server for its registration form; when not connected it opens a temporary
    /// unauthenticated stream to host e and closes it again afterwards. The reply fills
    /// registrationFields through HandleIq and ParseRegistrationFields.
    /// </summary>
    public void Register(string e)
    {
        lock (this.syncRoot)
        {
            bool flag= !this.IsConnected2();
            if (flag)
            {
                this.ResetStreams();
                this.UpdateWaitStart();
                this.SetServer(e);
                this.DisconnectInternal(true, true);
                this.OpenStreams();
            }
            string s = "<iq type='get' id='" + this.NextIqId();
            // The to attribute is added only when a server name was set explicitly, which
            // serverName holds and GetServerName may not.
            if (this.serverName != null && this.serverName.Length > 0)
                s = s + "' to='" + this.GetServerName();
            string e1 = s + "'><query xmlns='jabber:iq:register'/></iq>";
            try
            {
                this.SendAndWaitFor(e1, "iq", "", false);
            }
            finally
            {
                if (flag)
                    this.Disconnect();
            }
        }
    }

    /// <summary>
    /// Rebuilds registrationFields from the children of /iq/query, skipping instructions and
    /// data-form children; any reader error becomes code 603.
    /// </summary>
    private void ParseRegistrationFields()
    {
      try
      {
        this.registrationFields.Clear();
        this.stanzaReader.SetXPath("/iq/query");
        int num = this.stanzaReader.GetChildren().GetCount();
        for (int index = 1; index <= num; ++index)
        {
          this.stanzaReader.SetXPath("/iq/query/[" + index + "]");
          string str = this.stanzaReader.GetElementName();
          if (!CodecUtilities.EqualsIgnoreCase(str, "instructions") && !this.IsElement("x", "jabber:x:data"))
            SystemUtil.SetDictionaryValue(this.registrationFields, str, new NameValuePair2(str, this.stanzaReader.GetCurrentText()));
        }
      }
      catch (MailException ex)
      {
        string e = "XML data is invalid: " + MailException.GetMessageText(ex);
        throw new MailException(InvalidXmlErrorCode, e);
      }
    }

    /// <summary>
    /// Stores a field named e whose value is the user's bare address.
    /// </summary>
    public void AddRosterEntry(string e, string o)
    {
      SystemUtil.SetDictionaryValue(this.registrationFields, e, new NameValuePair2(e, this.jid.BaseAddress));
    }

    /// <summary>
    /// Submits the registration form: username and password are filled from the jid account and
    /// stored password when empty, and every non-empty field is sent as a plain element. Field
    /// values are inserted without escaping.
    /// </summary>
    public void ChangeRegistration(string e)
    {
        lock (this.syncRoot)
        {
            bool flag = !this.IsConnected2();
            if (flag)
            {
                this.ResetStreams();
                this.UpdateWaitStart();
                this.SetServer(e);
                this.DisconnectInternal(true, true);
                this.OpenStreams();
            }
            NameValuePair2 userField = this.GetRosterItem("username", true);
            if (userField.GetValue().Length == 0)
                userField.SetValue(this.jid.Account);
            NameValuePair2 passwordField = this.GetRosterItem("password", true);
            if (passwordField.GetValue().Length == 0)
                passwordField.SetValue(this.password);
            TextBuilder builder = new TextBuilder();
            IEnumerator keys = SystemUtil.GetDictionaryKeyEnumerator(this.registrationFields);
            while (keys.MoveNext())
            {
                NameValuePair2 field = (NameValuePair2) SystemUtil.GetDictionaryValue(this.registrationFields, keys.Current);
                if (field.Value.Length > 0)
                    builder.Append("<" + field.Name + ">" + field.Value + "</" + field.Name + ">");
            }
            string e1 = "<iq type='set' to='" + this.GetServerName() + "' id='" + this.NextIqId() + "'><query xmlns='jabber:iq:register'>" + builder.GetText() + "</query></iq>";
            try
            {
                this.SendAndWaitFor(e1, "iq", "", false);
            }
            finally
            {
                if (flag)
                    this.Disconnect();
            }
        }
    }

    /// <summary>
    /// After the remove request the server is expected to close the stream, so the wait is for a
    /// stream error and disconnection is not treated as a failure here.
    /// </summary>
    public void Unregister()
    {
      string e = "<iq type='set' id='" + this.NextIqId() + "'><query xmlns='jabber:iq:register'><remove/></query></iq>";
      this.SendAndWait(e, StreamErrorNames, StreamErrorNamespaces, true);
      this.Disconnect();
    }

    /// <summary>
    /// Legacy IQ authentication; e chooses digest, o allows plaintext. The server's field list
    /// decides the reply: resource and username are filled in, digest is sent only when e is true,
    /// password only when e is false, and any other non-empty field is echoed back.
    /// </summary>
    public void AuthenticateIq(bool e, bool o)
    {
      string str1 = "<iq type='get' id='" + this.NextIqId() + "'><query xmlns='jabber:iq:auth'><username>" + this.GetUserName3() + "</username></query></iq>";
      this.SendIq(str1);
      this.stanzaReader.SetXPath("/iq/query/");
      // The reader is positioned on /iq/query of the answer to the get request, which SendIq
      // waited for.
      bool flag1 = this.stanzaReader.XPathExists("digest");
      bool flag2 = this.stanzaReader.XPathExists("password");
      if (!flag1 && !flag2)
      {
        string message = "Cannot authenticate using known IQ authentication methods.";
        throw new MailException(AuthFailedErrorCode, message);
      }
      // Example: e false and o false with only a password field offered fails here; e true with
      // only a password field offered fails at the next check.
      if (!o && !flag1)
      {
        string message = "Cannot authenticate using digest IQ authentication.";
        throw new MailException(AuthFailedErrorCode, message);
      }
      if (!e && !flag2)
      {
        string message = "Cannot authenticate using plaintext IQ authentication.";
        throw new MailException(AuthFailedErrorCode, message);
      }
      int num = this.stanzaReader.GetChildren().GetCount();
      TextBuilder builder = new TextBuilder();
      builder.Append("<iq type='set' id='" + this.NextIqId() + "'>");
      builder.Append("<query xmlns='jabber:iq:auth'>");
      for (int iq = 1; iq <= num; ++iq)
      {
        // Children are addressed relative to /iq/query with 1-based indexes; the ".." below
        // returns to the query element for the next index.
        this.stanzaReader.SetXPath("[" + iq + "]");
        if (this.IsElement("resource"))
        {
          if (this.GetResource().Length > 0)
            builder.Append("<resource>" + this.GetResource() + "</resource>");
          else
            builder.Append("<resource/>");
        }
        else if (this.IsElement("username"))
          builder.Append("<username>" + this.GetUserName3() + "</username>");
        else if (this.IsElement("digest") & e)
          builder.Append("<digest>" + this.ComputeDigest() + "</digest>");
        else if (this.IsElement("password") && !e)
          builder.Append("<password>" + this.GetPassword() + "</password>");
        else if (this.stanzaReader.GetCurrentText().Length > 0)
        {
          string str2 = this.stanzaReader.GetElementName();
          builder.Append("<" + str2 + ">" + this.stanzaReader.GetCurrentText() + "</" + str2 + ">");
        }
        this.stanzaReader.SetXPath("..");
      }
      builder.Append("</query>");
      builder.Append("</iq>");
      this.SendIq(builder.GetText());
    }

    /// <summary>
    /// Runs one SASL exchange for mechanism e and ends in one of three ways: failure throws 607,
    /// success restarts the stream, anything else throws 604. Each branch leaves the final server
    /// element in stanzaReader for that check.
    /// </summary>
    private void AuthenticateSasl(string e)
    {
      this.OnMessage(2, "Authenticating using " + e + ".");
      // PLAIN sends the full user name, password and authorization identity in a single auth
      // element.
      if (CodecUtilities.EqualsIgnoreCase(e, "SASL/PLAIN"))
      {
        PlainAuthMechanism plain = new PlainAuthMechanism();
        string response = CodecUtilities.TransformUtf8ToString(1, plain.BuildResponse(this.GetFullUserName(), this.GetPassword(), this.authorizationIdentity));
        this.SendAndWait("<auth xmlns='urn:ietf:params:xml:ns:xmpp-sasl' mechanism='PLAIN'>" + response + "</auth>", SaslResultNames, SaslResultNamespaces, false);
      }
      else if (CodecUtilities.EqualsIgnoreCase(e, "SASL/DIGEST-MD5"))
      {
        // DIGEST-MD5 waits for the first challenge, answers it with a response built against the
        // digest URI "xmpp/" plus the server name, and answers a second challenge with an empty
        // response.
        this.SendAndWaitFor("<auth xmlns='urn:ietf:params:xml:ns:xmpp-sasl' mechanism='DIGEST-MD5'/>", "challenge", "urn:ietf:params:xml:ns:xmpp-sasl", false);
        DigestAuthMechanism digest = new DigestAuthMechanism();
        digest.SetSecurityLayer(1);
        digest.SetDigestUri("xmpp/" + this.GetServerName());
        digest.ProcessChallenge(this.stanzaReader.GetCurrentText());
        string str1 = digest.BuildResponse(this.GetUserName3(), this.GetPassword(), this.authorizationIdentity);
        string str2 = "<response xmlns='urn:ietf:params:xml:ns:xmpp-sasl'>";
        // Line breaks inside the generated response would be sent into the element text, so they
        // are removed.
        string str3 = str1.Replace("\r\n", "");
        string str4 = "</response>";
        this.SendAndWait(str2 + str3 + str4, DigestResponseNames, DigestResponseNamespaces, false);
        if (this.IsElement("challenge", "urn:ietf:params:xml:ns:xmpp-sasl"))
        {
          digest.ProcessChallenge(this.stanzaReader.GetCurrentText());
          // The second challenge carries the server's proof, kept in serverAuth.
          this.serverAuth = digest.GetServerAuth();
          this.SendAndWait("<response xmlns='urn:ietf:params:xml:ns:xmpp-sasl'/>", SaslResultNames, SaslResultNamespaces, false);
        }
      }
      else if (CodecUtilities.EqualsIgnoreCase(e, "SASL/NTLM"))
      {
        // NTLM keeps answering for as long as the server replies with a challenge; a success or
        // failure ends the loop.
        this.SendAndWaitFor("<auth xmlns='urn:ietf:params:xml:ns:xmpp-sasl' mechanism='NTLM'/>", "challenge", "urn:ietf:params:xml:ns:xmpp-sasl", false);
        while (this.IsElement("challenge", "urn:ietf:params:xml:ns:xmpp-sasl"))
        {
          string e1 = this.stanzaReader.GetCurrentText();
          // A challenge of "=" stands for empty challenge data and is passed on as an empty
          // string.
          if (e1.Equals("="))
            e1 = "";
          string str1 = this.AuthToken("NTLM", this.GetUserName3(), this.GetPassword(), this.GetServerName(), e1);
          this.SendAndWait("<response xmlns='urn:ietf:params:xml:ns:xmpp-sasl'>" + str1 + "</response>", NtlmResponseNames, NtlmResponseNamespaces, false);
        }
      }
      else if (CodecUtilities.EqualsIgnoreCase(e, "SASL/GSSAPI"))
      {
        // The service principal falls back to "XMPP/" plus the remote host when none is
        // configured.
        string spn = this.GetKerberosSpn();
        if (spn == null || spn.Length == 0)
          spn = "XMPP/" + this.GetRemoteHost();
        string str = this.AuthToken("Kerberos", this.GetUserName3(), this.GetPassword(), spn, "");
        this.SendAndWaitFor("<auth xmlns='urn:ietf:params:xml:ns:xmpp-sasl' mechanism='GSSAPI'>" + str + "</auth>", "challenge", "urn:ietf:params:xml:ns:xmpp-sasl", false);
        if (this.IsElement("challenge", "urn:ietf:params:xml:ns:xmpp-sasl"))
        {
          // The first challenge is answered with an empty "=" response; a further challenge gets
          // the security-layer reply for the user.
          string e2 = "<response xmlns='urn:ietf:params:xml:ns:xmpp-sasl'>=</response>";
          this.SendAndWait(e2, GssapiResponseNames, GssapiResponseNamespaces, false);
          if (this.IsElement("challenge", "urn:ietf:params:xml:ns:xmpp-sasl"))
          {
            string str1 = this.SecurityLayerResponse(this.stanzaReader.GetCurrentText(), this.GetUserName3());
            string str2 = "<response xmlns='urn:ietf:params:xml:ns:xmpp-sasl'>" + str1 + "</response>";
            this.SendAndWait(str2, GssapiResponseNames, GssapiResponseNamespaces, false);
          }
        }
      }
      else if (CodecUtilities.EqualsIgnoreCase(e, "SASL/X-FACEBOOK-PLATFORM"))
      {
        // This mechanism answers the server's challenge parameters with the same list, without its
        // trailing ampersands, plus access_token and api_key values from the AccessToken and
        // ClientId options.
        this.SendAndWaitFor("<auth xmlns='urn:ietf:params:xml:ns:xmpp-sasl' mechanism='X-FACEBOOK-PLATFORM'/>", "challenge", "urn:ietf:params:xml:ns:xmpp-sasl", false);
        TextBuilder2 builder = new TextBuilder2();
        builder.SetText(CodecUtilities.TransformUtf8ToTrimmedText(1, this.stanzaReader.GetCurrentText()));
        builder.TrimEndChar('&');
        builder.Append('&');
        builder.Append("access_token=");
        builder.Append(CodecUtilities.TransformUtf8ToTrimmedString(3, this.accessToken));
        builder.Append('&');
        builder.Append("api_key=");
        builder.Append(CodecUtilities.TransformUtf8ToTrimmedString(3, this.clientId));
        this.SendAndWait("<response xmlns='urn:ietf:params:xml:ns:xmpp-sasl'>" + CodecUtilities.TransformUtf8ToTrimmedString(1, builder.GetText()) + "</response>", SaslResultNames, SaslResultNamespaces, false);
      }
      else if (CodecUtilities.EqualsIgnoreCase(e, "SASL/X-MESSENGER-OAUTH2"))
        this.SendAndWait("<auth xmlns=\"urn:ietf:params:xml:ns:xmpp-sasl\" mechanism=\"X-MESSENGER-OAUTH2\">" + this.accessToken + "</auth>", SaslResultNames, SaslResultNamespaces, false);
      else if (CodecUtilities.EqualsIgnoreCase(e, "SASL/EXTERNAL"))
        this.SendAndWait("<auth xmlns='urn:ietf:params:xml:ns:xmpp-sasl' mechanism='EXTERNAL'>" + CodecUtilities.TransformUtf8ToString(1, this.GetFullUserName()) + "</auth>", SaslResultNames, SaslResultNamespaces, false);
      // Every branch above ends here, so a mechanism that received neither success nor failure is
      // reported as an invalid response.
      if (this.IsElement("failure", "urn:ietf:params:xml:ns:xmpp-sasl"))
        throw new MailException(AuthFailedErrorCode, "SASL authentication failed.");
      if (this.IsElement("success", "urn:ietf:params:xml:ns:xmpp-sasl"))
      {
        this.OnMessage(2, "SASL authentication succeeded. Reopening XML streams.");
        // The stream must be restarted after SASL success; ResetStreams clears the old features so
        // bind and session support come from the new stream.
        this.ResetStreams();
        this.OpenStreams();
      }
      else
        throw new MailException(InvalidResponseErrorCode, "Invalid server response during SASL authentication.");
    }

    /// <summary>
    /// Picks the first method in authMethods, in client order, that the server also offered and
    /// runs it. If none match, legacy IQ authentication is still attempted when either IQ method is
    /// allowed.
    /// </summary>
    private void Authenticate()
    {
      for (int index1 = 0; index1 < this.authMethods.Length; ++index1)
      {
        for (int index2 = 0; index2 < this.serverAuthMethods.GetCount(); ++index2)
        {
          if (CodecUtilities.EqualsIgnoreCase(this.authMethods[index1], (string) this.serverAuthMethods.GetItem(index2)))
          {
            if (CodecUtilities.EqualsIgnoreCase(this.authMethods[index1], "SASL/DIGEST-MD5") || CodecUtilities.EqualsIgnoreCase(this.authMethods[index1], "SASL/PLAIN") || CodecUtilities.EqualsIgnoreCase(this.authMethods[index1], "SASL/NTLM") || CodecUtilities.EqualsIgnoreCase(this.authMethods[index1], "SASL/GSSAPI") || CodecUtilities.EqualsIgnoreCase(this.authMethods[index1], "SASL/X-FACEBOOK-PLATFORM") || CodecUtilities.EqualsIgnoreCase(this.authMethods[index1], "SASL/X-MESSENGER-OAUTH2") || CodecUtilities.EqualsIgnoreCase(this.authMethods[index1], "SASL/EXTERNAL"))
            {
              this.AuthenticateSasl(this.authMethods[index1]);
              return;
            }
            if (CodecUtilities.EqualsIgnoreCase(this.authMethods[index1], "AuthIQ/Digest") || CodecUtilities.EqualsIgnoreCase(this.authMethods[index1], "AuthIQ/Plaintext"))
              this.AuthenticateIq(CodecUtilities.EqualsIgnoreCase(this.authMethods[index1], "AuthIQ/Digest"), CodecUtilities.EqualsIgnoreCase(this.authMethods[index1], "AuthIQ/Plaintext"));
            return;
          }
        }
      }
      // Example: authMethods of "SASL/PLAIN,AuthIQ/Plaintext" against a server offering only
      // SASL/DIGEST-MD5 reaches this point and calls AuthenticateIq(false, true).
      bool flag1 = false;
      bool flag2 = false;
      for (int index = 0; index < this.authMethods.Length; ++index)
      {
        if (CodecUtilities.EqualsIgnoreCase(this.authMethods[index], "AuthIQ/Digest"))
          flag1 = true;
        else if (CodecUtilities.EqualsIgnoreCase(this.authMethods[index], "AuthIQ/Plaintext"))
          flag2 = true;
      }
      if (!flag1 && !flag2)
      {
        string message = "Cannot authenticate using current AuthMethods.";
        throw new MailException(AuthFailedErrorCode, message);
      }
      this.AuthenticateIq(flag1, flag2);
    }

    /// <summary>
    /// Negotiates zlib if offered: the request is sent uncompressed, then the compressor is
    /// installed so the reopened stream header and everything after it are compressed.
    /// </summary>
    private void StartCompression()
    {
      for (int e = 0; e < this.compressionMethods.GetCount(); ++e)
      {
        if (CodecUtilities.EqualsIgnoreCase("zlib", (string) this.compressionMethods.GetItem(e)))
        {
          this.SendIq("<compress xmlns='http://jabber.org/protocol/compress'><method>zlib</method></compress>");
          this.compressor = new DeflateCompressor();
          // ResetStreams empties compressionMethods, so the loop ends after the first zlib entry.
          this.ResetStreams();
          this.OpenStreams();
        }
      }
    }

    /// <summary>
    /// Requests the current resource, or lets the server choose one when it is empty; HandleIq
    /// stores the returned address through SetJidParts.
    /// </summary>
    public void BindResource()
    {
      string str1 = "<iq type='set' id='" + this.NextIqId() + "'>";
      string s = this.GetResource();
      string str2 = s.Length <= 0 ? "<bind xmlns='urn:ietf:params:xml:ns:xmpp-bind'/>" : "<bind xmlns='urn:ietf:params:xml:ns:xmpp-bind'><resource>" + s + "</resource></bind>";
      string e = "</iq>";
      this.SendIq(str1 + str2 + e);
    }

    public void StartSession()
    {
      string e = "<iq type='set' id ='" + this.NextIqId() + "'><session xmlns='urn:ietf:params:xml:ns:xmpp-session'/></iq>";
      this.SendIq(e);
    }

    /// <summary>
    /// The result is handled by HandleRoster, which replaces the buddy list and fires Sync.
    /// </summary>
    public void RequestRoster()
    {
      this.OnMessage(2, "Retrieving roster (buddy list).");
      string e = "<iq id='" + this.NextIqId() + "' type='get'><query xmlns='jabber:iq:roster'/></iq>";
      this.SendIq(e);
    }

    /// <summary>
    /// Composes and sends one message from the pending thread, subject, body and markup fields,
    /// clears those fields, and returns the generated id "XMPPMessage" plus a counter-based suffix.
    /// If not connected, it logs in, sends and disconnects again.
    /// </summary>
    public string SendMessage(string e)
    {
        lock (this.syncRoot)
        {
            bool flag = !this.IsConnected2();
            string s1 = " to='" + this.CreateJid(e).FullAddress + "'";
            string s2 = " from='" + this.GetJidResource() + "'";
            string s3 = " type='" + MessageTypes[this.messageType] + "'";
            string s4 = "XMPPMessage" + this.NextMessageId();
            string s5 = "";
            string s6 = "";
            string str1 = "";
            string s7 = "";
            if (this.messageThread.Length > 0)
                s5 = "<thread>" + this.messageThread + "</thread>";
            if (this.messageSubject.Length > 0)
                s6 = "<subject>" + this.messageSubject + "</subject>";
            // messagePlainText goes escaped into the body element; markup-only messages get an
            // empty body so a body element is always present next to the markup.
            if (this.messagePlainText.Length > 0)
                str1 = "<body>" + this.EscapeXml(this.messagePlainText) + "</body>";
            else if (this.messageMarkup.Length > 0)
                str1 = "<body/>";
            if (this.deliveryReceipts)
                s7 = "<request xmlns='urn:xmpp:receipts'/>";
            string str2 = "<message" + s1 + s2 + s3 + " id='" + s4 + "'>" + s5 + s6 + str1 + this.messageMarkup + this.messageBody.GetText() + s7 + "</message>";
            // Fields are cleared before any connection attempt, so a failed send does not leave
            // them for the next message.
            this.messageThread = this.messageSubject = this.messageMarkup = this.messagePlainText = "";
            this.messageBody.SetLength(0);
            if (flag)
                this.OpenConnection();
            this.Send(str2);
            if (flag)
            {
                this.WaitRemaining();
                this.Disconnect();
            }
            return s4;
        }
    }

    public void SendPresenceXml(string e)
    {
      this.Send(e);
    }

    /// <summary>
    /// Sends subscribed and then a directed presence so the new contact receives our current state.
    /// </summary>
    public void ApproveSubscription(string e)
    {
      e = this.CreateJid(e).BaseAddress;
      this.Send("<presence to='" + e + "' type='subscribed'/>");
      this.Send("<presence to='" + e + "'/>");
    }

    public void DenySubscription(string e)
    {
      this.Send("<presence to='" + this.CreateJid(e).BaseAddress + "' type='unsubscribed'/>");
    }

    public void Subscribe(string e)
    {
      this.Send("<presence to='" + this.CreateJid(e).BaseAddress + "' type='subscribe'/>");
    }

    public void Unsubscribe(string e)
    {
      this.Send("<presence to='" + this.CreateJid(e).BaseAddress + "' type='unsubscribe'/>");
    }

    /// <summary>
    /// Sends a roster set for one buddy: each comma-separated part of Name becomes a group element,
    /// Category becomes the name attribute and Description the nickname attribute, escaped when
    /// EscapeNameAndGroup is on.
    /// </summary>
    public void SendRosterUpdate(DirectoryItem e)
    {
      TextBuilder o = new TextBuilder();
      if (e.Name.Length > 0)
      {
        StringTokenizer tokenizer = new StringTokenizer(e.Name, ",");
        while (tokenizer.HasMoreTokens())
        {
          string s = tokenizer.NextToken();
          if (this.escapeNameAndGroup)
            s = this.EscapeXml(s);
          o.Append("<group>" + s + "</group>");
        }
      }
      string s1 = "<iq from='" + this.GetJidResource() + "' type='set' id='" + this.NextIqId() + "'><query xmlns='jabber:iq:roster'><item jid='" + e.Address.BaseAddress + "'" + (e.Category.Length > 0 ? " name='" + (this.escapeNameAndGroup ? this.EscapeXml(e.Category) : e.Category) + "'" : "") + (e.Description.Length > 0 ? " nickname='" + (this.escapeNameAndGroup ? this.EscapeXml(e.Description) : e.Description) + "'" : "") + ">" + o.GetText() + "</item></query></iq>";
      this.SendIq(s1);
    }

    /// <summary>
    /// Compares with DirectoryItem.Equals against an address and returns the first match, or null.
    /// </summary>
    private DirectoryItem FindBuddy(AccountAddress e)
    {
      for (int index = 0; index < this.GetBuddyCount(); ++index)
      {
        if (this.GetBuddy(index).Equals(e))
          return this.GetBuddy(index);
      }
      return null;
    }

    public void AddBuddyGroups(string e, string o, string @as)
    {
      AccountAddress address = this.CreateJid(e);
      DirectoryItem p = this.FindBuddy(address);
      if (p == null)
      {
        p = new DirectoryItem(this);
        p.Address = address;
        p.Category = o;
      }
      string[] m1 = CodecUtilities.SplitByChars(p.GetName(), ",");
      string[] m2 = CodecUtilities.SplitByChars(@as, ",");
      ObjectList o1 = new ObjectList();
      for (int index = 0; index < m1.Length; ++index)
      {
        if (o1.IndexOf(m1[index]) < 0)
          o1.Add(m1[index]);
      }
      for (int index = 0; index < m2.Length; ++index)
      {
        if (o1.IndexOf(m2[index]) < 0)
          o1.Add(m2[index]);
      }
      p.Name = CodecUtilities.JoinStringArray((string[]) o1.ToArray(typeof (string)), ",");
      this.SendRosterUpdate(p);
    }

    /// <summary>
    /// An unknown buddy is ignored; an empty group list removes the buddy from the roster,
    /// otherwise the named groups are subtracted. Example: "Friends,Work" minus "Work" sends
    /// "Friends".
    /// </summary>
    public void RemoveBuddyGroups(string e, string o, string @as)
    {
      AccountAddress address = this.CreateJid(e);
      DirectoryItem p = this.FindBuddy(address);
      if (p == null)
        return;
      if (@as == null || @as.Length == 0)
      {
        string str = "<iq from ='" + this.GetJidResource() + "' type='set' id='" + this.NextIqId() + "'><query xmlns='jabber:iq:roster'><item jid='" + address.BaseAddress + "' subscription='remove'/></query></iq>";
        this.SendIq(str);
      }
      else
      {
        string[] m1 = CodecUtilities.SplitByChars(p.GetName(), ",");
        string[] m2 = CodecUtilities.SplitByChars(@as, ",");
        ObjectList o1 = new ObjectList();
        for (int index = 0; index < m1.Length; ++index)
        {
          if (o1.IndexOf(m1[index]) < 0)
            o1.Add(m1[index]);
        }
        for (int index = 0; index < m2.Length; ++index)
          o1.Remove(m2[index]);
        p.Name = CodecUtilities.JoinStringArray((string[]) o1.ToArray(typeof (string)), ",");
        this.SendRosterUpdate(p);
      }
    }

    /// <summary>
    /// Changes the account password on the server by sending a registration set with the current
    /// account and the new value e.
    /// </summary>
    public void SetRegistration(string e)
    {
      string str = "<iq from='" + this.GetJidResource() + "' type='set' id='" + this.NextIqId() + "'><query xmlns='jabber:iq:register'><username>" + this.jid.Account + "</username><password>" + e + "</password></query></iq>";
      this.SendIq(str);
    }

    /// <summary>
    /// Stores the values even when offline so the next login's SetAvailable sends them.
    /// </summary>
    public void SetPresence(int e, string o)
    {
      this.presenceShow = e;
      this.presenceStatus = o;
      if (!this.IsConnected2())
        return;
      this.SendPresence();
    }

    public void ProbePresence(string e)
    {
      this.Send("<presence type='probe' to='" + this.CreateJid(e).FullAddress + "'/>");
    }

    /// <summary>
    /// Offers a file to peer e over the stream-initiation profile with IBB as the only method. Two
    /// fresh ids are drawn: MimeType tracks the current iq and Encoding is the session id. The
    /// handler may rename or refuse the file; refusal ends the transfer quietly unless the name is
    /// empty, which throws.
    /// </summary>
    public override void SendFile(string e)
    {
        // At least one source is required; a stream set through SetFileSource clears localFile.
        if (string.IsNullOrEmpty(this.localFile) && this.sendStream == null)
            throw new MailException(FileSourceErrorCode, "LocalFile and SendStream cannot both empty.");
        string s1 = " to='" + this.CreateJid(e).FullAddress + "'";
        string s2 = " from='" + this.GetJidResource() + "'";
        FileAttachment2 transfer = new FileAttachment2(0);
        transfer.MimeType = this.NextIqId();
        transfer.Encoding = this.NextIqId();
        try
        {
            transfer.SetSource(this.localFile, this.sendStream, this.sendStreamName);
        }
        catch (IOException ex)
        {
            transfer.TryCloseStreams(closeStreamAfterTransfer);
            throw new MailException(FileTransferErrorCode, "Cannot send file: " + ex.Message);
        }
        bool[] strArray1 = new bool[1] { true };
        string[] strArray2 = new string[1] { transfer.FileName };
        // Single-element arrays let the event handler change the file name and the accept flag.
        this.FireStartTransfer(transfer.MaxLength, transfer.Encoding, e, strArray2, transfer.LastModified, transfer.TotalSize, strArray1);
        transfer.FileName = strArray2[0];
        if (!strArray1[0] || transfer.FileName == null || transfer.FileName.Length <= 0)
        {
            this.EndTransfer(transfer, null, false, false);
            if (transfer.FileName == null || transfer.FileName.Length <= 0)
                throw new MailException(FileTransferErrorCode, "Cannot send file: filename cannot be empty.");
        }
        else
        {
            string fileElement = "<file xmlns='http://jabber.org/protocol/si/profile/file-transfer'" + " name='" + this.EscapeXml(transfer.FileName) + "'";
            if (transfer.LastModified != null && transfer.LastModified.Length > 0)
                fileElement = fileElement + " date='" + transfer.LastModified + "'";
            string str = fileElement + " size='" + transfer.TotalSize + "'/>";
            string e1 = "<iq type='set' id='" + transfer.MimeType + "'" + s1 + s2 + "><si xmlns='http://jabber.org/protocol/si' id='" + transfer.Encoding + "' profile='http://jabber.org/protocol/si/profile/file-transfer'>" + str + "<feature xmlns='http://jabber.org/protocol/feature-neg'><x xmlns='jabber:x:data' type='form'><field var='stream-method' type='list-single'><option><value>http://jabber.org/protocol/ibb</value></option></field></x></feature></si></iq>";
            try
            {
                this.Send(e1);
                lock (this.syncRoot)
                    this.transfers.Add(transfer);
            }
            catch (MailException ex)
            {
                this.EndTransfer(transfer, null, false, false);
                throw ex;
            }
        }
    }

    /// <summary>
    /// A non-null stream takes precedence by clearing localFile.
    /// </summary>
    public void SetFileSource(StreamAdapter e, string o)
    {
      this.sendStream = e;
      this.sendStreamName = o;
      if (this.sendStream == null)
        return;
      this.localFile = "";
    }

    /// <summary>
    /// The stream stored here becomes the destination HandleIbb passes to incoming transfers.
    /// </summary>
    public override void SetSendStream(StreamAdapter e)
    {
      this.receiveStream = e;
    }

    public override void Interrupt()
    {
      this.CancelTransfers();
      base.Interrupt();
    }

    /// <summary>
    /// Closes every transfer's streams without sending IBB close stanzas or firing EndTransfer,
    /// then empties the list.
    /// </summary>
    private void CancelTransfers()
    {
      for (int e = 0; e < this.transfers.GetCount(); ++e)
        ((FileAttachment2) this.transfers.GetItem(e)).TryCloseStreams(closeStreamAfterTransfer);
      this.transfers.Clear();
    }

    /// <summary>
    /// Must be called before the request goes out, so a fast reply cannot arrive before the wait is
    /// registered.
    /// </summary>
    private void ExpectResponse(string[] e, string[] o)
    {
      this.expectedNames = e;
      this.expectedNamespaces = o;
      this.awaitingResponse = true;
      this.UpdateWaitStart();
    }

    /// <summary>
    /// Throws only for an iq of type error; other elements and iq types pass.
    /// </summary>
    private void CheckIqError()
    {
      this.stanzaReader.SetXPath("/");
      if (!this.IsElement("iq"))
        return;
      string type = this.stanzaReader.GetAttribute("type");
      if (CodecUtilities.EqualsIgnoreCase(type, "result"))
        return;
      if (CodecUtilities.EqualsIgnoreCase(type, "error"))
        this.ThrowStanzaError();
    }

    /// <summary>
    /// Increments the counter and turns it into an id through a fixed byte transform; the same
    /// value is stored in lastIqId for reply matching. ResetStreams restarts the counter, so ids
    /// repeat across streams.
    /// </summary>
    private string NextIqId()
    {
      byte[] e = CodecUtilities.EncodeIntMinimal(++this.iqCounter);
      return this.lastIqId = CodecUtilities.DecodeUtf8Bytes(CodecUtilities.TransformBytesNoFlag(8, e));
    }

    /// <summary>
    /// Also overwrites lastIqId, so a message sent during an iq wait changes which iq id ends that
    /// wait.
    /// </summary>
    private string NextMessageId()
    {
      byte[] e = CodecUtilities.EncodeIntMinimal(++this.messageCounter);
      return this.lastIqId = CodecUtilities.DecodeUtf8Bytes(CodecUtilities.TransformBytesNoFlag(8, e));
    }

    /// <summary>
    /// Convenience form for waiting on one element name in one namespace.
    /// </summary>
    private void SendAndWaitFor(string e, string o, string @as, bool by)
    {
      this.SendAndWait(e, new string[1]{ o }, new string[1]{ @as }, by);
    }

    /// <summary>
    /// Sends e and blocks until ProcessElement marks a match or the connection drops. After a drop
    /// the last element is checked for a stream or iq error and thrown; otherwise by=true just
    /// resets the stream state, and by=false throws 601.
    /// </summary>
    private void SendAndWait(string e, string[] o, string[] @as, bool by)
    {
        lock (this.syncRoot)
        {
            this.ExpectResponse(o, @as);
            this.Send(e);
            // WaitRemaining is expected to release syncRoot while waiting, since ProcessElement
            // takes the same lock to pulse.
            while (this.awaitingResponse && this.IsConnected2())
                this.WaitRemaining();
        }
        // The reference comparison exempts waits for the stream-error lists, where a disconnect is
        // the expected outcome.
        if (!this.IsConnected2() && o != StreamErrorNames && @as != StreamErrorNamespaces)
        {
            this.stanzaReader.SetXPath("/");
            if (this.IsElement("stream:error"))
                this.HandleStreamError(true);
            else
                this.CheckIqError();
            if (by)
                this.ResetStreams();
            else
                throw new MailException(DisconnectedErrorCode, "Server disconnected.");
        }
        this.WaitStart = 0L;
    }

    /// <summary>
    /// An iq request whose reply is matched by id and type result through lastIqId.
    /// </summary>
    private void SendIq(string e)
    {
      this.SendAndWait(e, NoNames, NoNames, false);
    }

    /// <summary>
    /// Throws any error kept from incoming data first, then parses the text, logs it and writes it,
    /// compressed when negotiated. When not connected the text is still parsed but silently not
    /// sent.
    /// </summary>
    private void Send(string e)
    {
        this.ThrowPendingError();
        lock (this.syncRoot)
        {
            try
            {
                this.outputParser.ProcessText(e);
            }
            finally
            {
                // The output parser is reset after every string, so each call must be well-formed
                // on its own in stream mode.
                this.outputParser.ResetState();
            }
            if (!this.IsConnected2())
                return;
            this.OnMessage(0, e);
            // ResponseText is cleared so a later check cannot mistake the previous reply for the
            // answer to this request.
            this.ResponseText = "";
            if (this.compressor != null)
                this.SendBytesChecked(this.compressor.CompressBytes(TextEncoder.GetBytes(e)));
            else
                this.SendBytesChecked(TextEncoder.GetBytes(e));
        }
    }

    private void SendPresence()
    {
      this.Send("<presence><show>" + PresenceShowValues[this.presenceShow] + "</show><status>" + this.presenceStatus + "</status></presence>");
    }

    /// <summary>
    /// Builds a 600 error from the first child's element name and any str:text child, keeps and
    /// raises it, and throws when e is true. Example: children conflict and text "Replaced" give
    /// "conflict: Replaced".
    /// </summary>
    private void HandleStreamError(bool e)
    {
      int code = ProtocolErrorCode;
      string e1 = "XMPP protocol error.";
      this.stanzaReader.SetXPath("/");
      if (this.stanzaReader.GetChildren().GetCount() > 0)
      {
        this.stanzaReader.SetXPath("[1]");
        e1 = this.stanzaReader.GetElementName();
        this.stanzaReader.SetXPath("..");
      }
      if (this.stanzaReader.XPathExists("str:text"))
      {
        this.stanzaReader.SetXPath("str:text");
        e1 = (e1.Length > 0 ? e1 + ": " : "") + this.stanzaReader.GetCurrentText();
        this.stanzaReader.SetXPath("..");
      }
      this.KeepError(new MailException(code, e1));
      this.RaiseError(this.pendingError);
      if (!e)
        return;
      this.ThrowPendingError();
    }

    private void ThrowStanzaError()
    {
      this.HandleStanzaError(true);
    }

    /// <summary>
    /// Reads the error child of the current stanza into a 600 error message; example: code 404 with
    /// text "Not found" gives "XMPP protocol error (404): Not found". Reader errors become 603.
    /// e=true throws, otherwise the error is only raised as an event.
    /// </summary>
    private void HandleStanzaError(bool e)
    {
      string e1 = "XMPP protocol error";
      MailException error = null;
      try
      {
        this.stanzaReader.SetXPath("error");
        string code = this.stanzaReader.GetAttribute("code");
        string type = this.stanzaReader.GetAttribute("type");
        if (code.Length > 0)
          e1 = e1 + " (" + code + ")";
        else if (type.Equals("cancel") && this.stanzaReader.GetChildCount() == 1)
        {
          XPathNode node = (XPathNode) this.stanzaReader.GetChildren().GetItem(0);
          e1 = e1 + " (" + node.GetPrefix() + ")";
        }
        if (this.stanzaReader.XPathExists("text"))
          this.stanzaReader.SetXPath("text");
        string text = this.stanzaReader.GetCurrentText();
        if (text.Length > 0)
        {
          e1 = e1 + ": " + text;
        }
        else
        {
          e1 += ".";
        }
        error = new MailException(ProtocolErrorCode, e1);
      }
      catch (MailException ex)
      {
        e1 = "XML data is invalid: " + MailException.GetMessageText(ex);
        error = new MailException((Exception) ex, InvalidXmlErrorCode, e1);
      }
      if (e)
        throw error;
      this.RaiseError(error);
    }

    /// <summary>
    /// Collects what the server offers on this stream: SASL mechanisms, legacy IQ auth, bind,
    /// session, STARTTLS and compression methods. The final flag releases OpenStreams, even for a
    /// legacy stream with nothing parsed.
    /// </summary>
    private void ParseFeatures()
    {
      if (this.streamVersion >= 1)
      {
        for (int e = 1; e <= this.stanzaReader.GetChildren().GetCount(); ++e)
        {
          this.stanzaReader.SetXPath("[" + e + "]");
          if (this.IsElement("mechanisms", "urn:ietf:params:xml:ns:xmpp-sasl"))
          {
            for (int index = 1; index <= this.stanzaReader.GetChildren().GetCount() && !this.mechanismsDone; ++index)
            {
              this.stanzaReader.SetXPath("mechanism[" + index + "]");
              // The "SASL/" prefix makes server names comparable with authMethods; example:
              // mechanism PLAIN becomes "SASL/PLAIN".
              this.serverAuthMethods.Add("SASL/" + this.stanzaReader.GetCurrentText());
              this.stanzaReader.SetXPath("..");
            }
          }
          else if (this.IsElement("auth", "jabber:iq:auth"))
          {
            this.serverAuthMethods.Add("AuthIQ/Plaintext");
            this.serverAuthMethods.Add("AuthIQ/Digest");
          }
          else if (this.IsElement("bind", "urn:ietf:params:xml:ns:xmpp-bind"))
            this.bindSupported = true;
          else if (this.IsElement("session", "urn:ietf:params:xml:ns:xmpp-session"))
            this.sessionSupported = true;
          else if (this.IsElement("starttls", "urn:ietf:params:xml:ns:xmpp-tls"))
          {
            // A server that requires TLS is refused at once when SSL is not enabled or the SSL
            // mode is 3, before any credentials are sent.
            if (this.stanzaReader.XPathExists("required"))
            {
              if (!this.IsSslEnabled())
                throw new MailException(TlsRequiredErrorCode, "TLS required but component is operating in plaintext mode.");
              if (this.GetSslMode() == 3)
                throw new MailException(TlsRequiredErrorCode, "TLS required but SSL has been disabled.");
            }
            if (this.IsSslEnabled())
              this.startTlsSupported = true;
          }
          else if (this.IsElement("compression", "http://jabber.org/features/compress"))
          {
            for (int index = 1; index <= this.stanzaReader.GetChildren().GetCount(); ++index)
            {
              this.stanzaReader.SetXPath("method[" + index + "]");
              this.compressionMethods.Add(this.stanzaReader.GetCurrentText());
              this.stanzaReader.SetXPath("..");
            }
          }
          this.stanzaReader.SetXPath("..");
        }
      }
      this.featuresReceived = true;
    }

    private bool IsElement(string e)
    {
      return this.IsElement(e, "");
    }

    /// <summary>
    /// An empty namespace skips the namespace check; names are compared exactly, including any
    /// prefix.
    /// </summary>
    private bool IsElement(string e, string o)
    {
      if (o.Length > 0 && !this.stanzaReader.GetNamespace().Equals(o))
        return false;
      return this.stanzaReader.GetElementName().Equals(e);
    }

    private bool IsNamespace(string e)
    {
      return this.stanzaReader.GetNamespace().Equals(e);
    }

    /// <summary>
    /// Waits for proceed, upgrades the socket and restarts the stream, since the features offered
    /// before TLS are no longer valid.
    /// </summary>
    private void StartTls()
    {
      this.SendAndWaitFor("<starttls xmlns='urn:ietf:params:xml:ns:xmpp-tls'/>", "proceed", "urn:ietf:params:xml:ns:xmpp-tls", false);
      this.OnMessage(2, "Starting TLS negotiation.");
      this.StartSsl();
      this.OnMessage(2, "TLS negotiation succeeded. Reopening XML streams.");
      this.ResetStreams();
      this.OpenStreams();
    }

    internal override void UpdateState()
    {
      this.sslModeResolved = 3;
    }

    /// <summary>
    /// Reads a received presence: errors are raised without throwing, subscription requests are
    /// answered through the event (deny by default), and other presences are fired with a show
    /// index and status text.
    /// </summary>
    private void HandlePresence()
    {
      string e1 = this.stanzaReader.GetAttribute("from");
      this.stanzaReader.GetAttribute("to");
      string e2 = this.stanzaReader.GetAttribute("type");
      if (CodecUtilities.EqualsIgnoreCase(e2, "error"))
      {
        this.HandleStanzaError(false);
      }
      else
      {
        if (CodecUtilities.EqualsIgnoreCase(e2, "subscribe") && this.sendSubscriptionResponse)
        {
          bool[] o = new bool[1];
          this.FireSubscriptionRequest(e1, o);
          if (o[0])
            this.ApproveSubscription(e1);
          else
            this.DenySubscription(e1);
        }
        else
        {
          // Any type attribute, such as unavailable, starts at 0 (offline), and no type starts at
          // 1 (chat).
          int show = e2.Length > 0 ? 0 : 1;
          string status = "";
          for (int count = this.stanzaReader.GetChildren().GetCount(), index = 1; index <= count; ++index)
          {
            this.stanzaReader.SetXPath("[" + index + "]");
            string name = this.stanzaReader.GetElementName();
            if (CodecUtilities.EqualsIgnoreCase(name, "show"))
            {
              string value = this.stanzaReader.GetCurrentText();
              for (int i = 0; i < PresenceShowValues.Length; ++i)
              {
                if (CodecUtilities.EqualsIgnoreCase(value, PresenceShowValues[i]))
                {
                  show = i;
                  if (status.Length == 0)
                    status = PresenceDescriptions[i];
                }
              }
            }
            else if (CodecUtilities.EqualsIgnoreCase(name, "status"))
              status = this.stanzaReader.GetCurrentText();
            this.stanzaReader.SetXPath("..");
          }
          // Example: a show child "away" with no status child gives show 2 and "Away."; a status
          // child after it replaces the stock text, while one before it is kept.
          if (status.Length == 0)
            status = PresenceDescriptions[show];
          this.FirePresence(e1, show, status);
        }
      }
    }

    /// <summary>
    /// Parses a received message and fires MessageIn with its type index, subject, thread, body,
    /// HTML and remaining child XML. Delivery receipts are recorded or answered when enabled, and a
    /// delay stamp is kept for the event.
    /// </summary>
    private void HandleMessage()
    {
      string e1 = this.stanzaReader.GetAttribute("from");
      string e2 = this.stanzaReader.GetAttribute("to");
      string e3 = this.stanzaReader.GetAttribute("id");
      string type = this.stanzaReader.GetAttribute("type");
      int o = 0;
      for (int index = 0; index < MessageTypes.Length; ++index)
      {
        if (CodecUtilities.EqualsIgnoreCase(type, MessageTypes[index]))
        {
          o = index;
          break;
        }
      }
      string as1 = "";
      // Error messages are reported through OnStatus with their numeric code; an unparsable code
      // keeps DefaultErrorCode.
      if (o == 4)
      {
        this.stanzaReader.SetXPath("error");
        int result = DefaultErrorCode;
        try
        {
          result = int.Parse(this.stanzaReader.GetAttribute("code"));
        }
        catch (FormatException)
        {
        }
        string errorMessage = this.stanzaReader.GetCurrentText();
        this.OnStatus(result, errorMessage);
        string str = "," + result + ",";
        as1 = str;
      }
      // Non-error messages always fire; an error fires only when its code is listed. Example:
      // FireAsMessage "503" and error code 503 search ",503," in ",503," and fire.
      if (o != 4 || as1.Length > 0 && this.fireAsMessageCodes.IndexOf(as1, StringComparison.Ordinal) >= 0)
      {
        string s1 = "";
        string s2 = "";
        string s3 = "";
        string s4 = "";
        TextBuilder others = new TextBuilder();
        int count = this.stanzaReader.GetChildren().GetCount();
        for (int index = 1; index <= count; ++index)
        {
          this.stanzaReader.SetXPath("/message/[" + index + "]");
          string e4 = this.stanzaReader.GetElementName();
          // Children are addressed from the message root, so each iteration starts from a fixed
          // position regardless of where the previous one left the cursor.
          if (CodecUtilities.EqualsIgnoreCase(e4, "body"))
            s3 = this.stanzaReader.GetCurrentText();
          else if (CodecUtilities.EqualsIgnoreCase(e4, "thread"))
            s2 = this.stanzaReader.GetCurrentText();
          else if (CodecUtilities.EqualsIgnoreCase(e4, "html"))
            s4 = this.stanzaReader.GetInnerXml();
          else if (CodecUtilities.EqualsIgnoreCase(e4, "subject"))
            s1 = this.stanzaReader.GetCurrentText();
          else if (this.deliveryReceipts && this.IsElement("received", "urn:xmpp:receipts"))
            this.deliveryReceiptId = this.stanzaReader.GetAttribute("id");
          else if (this.deliveryReceipts && this.IsElement("request", "urn:xmpp:receipts"))
            this.Send("<message from='" + e2 + "' to='" + e1 + "' id='XMPPMessage" + this.NextMessageId() + "'><received xmlns='urn:xmpp:receipts' id='" + e3 + "'/></message>");
          else if (this.IsElement("delay", "urn:xmpp:delay"))
            this.delayStamp = this.stanzaReader.GetAttribute("stamp");
          else
            others.Append(this.stanzaReader.GetInnerXml());
        }
        // messageXml, the receipt id and the delay stamp are visible only for the duration of the
        // event and cleared right after.
        lock (this.syncRoot)
        {
          this.messageXml = this.ResponseText;
          this.FireMessageIn(e3, e1, o, s1, s2, s3, s4, others.GetText());
          this.messageXml = "";
          this.deliveryReceiptId = "";
          this.delayStamp = "";
        }
      }
    }

    /// <summary>
    /// Offers each iq to the IQ event first, where setting the flag stops all further handling.
    /// Errors end the related transfer and throw; other iqs are dispatched on their first child,
    /// then results may advance a file send and unhandled sets are acknowledged.
    /// </summary>
    private void HandleIq()
    {
      string str2 = this.stanzaReader.GetAttribute("id");
      string type = this.stanzaReader.GetAttribute("type");
      string s2 = this.stanzaReader.GetAttribute("from");
      bool[] o = new bool[1];
      this.FireIQ(this.ResponseText, str2, s2, type, o);
      if (o[0])
        return;
      if (CodecUtilities.EqualsIgnoreCase(type, "error"))
      {
        // An error for an unknown id finds no transfer and FinishTransfer returns at once; no IBB
        // close is sent.
        this.FinishTransfer(this.FindTransfer(str2, false, -1), s2, false, false, false);
        this.ThrowStanzaError();
      }
      // Set when the branch already sent its own reply, so the generic acknowledgement below is
      // skipped.
      bool flag = false;
      try
      {
        if (this.stanzaReader.GetChildren().GetCount() > 0)
        {
          this.stanzaReader.SetXPath("[1]");
          if (this.IsElement("query", "jabber:iq:roster"))
            this.HandleRoster(type);
          else if (this.IsElement("query", "jabber:iq:register"))
            this.ParseRegistrationFields();
          else if (this.IsElement("bind", "urn:ietf:params:xml:ns:xmpp-bind"))
          {
            this.stanzaReader.SetXPath("jid");
            this.SetJidParts(this.stanzaReader.GetCurrentText(), "", "");
          }
          else if (this.IsElement("query", "http://jabber.org/protocol/disco#info"))
            this.HandleDiscoInfo(str2, type, s2);
          else if (this.IsElement("ping", "urn:xmpp:ping"))
          {
            flag = true;
            this.Send("<iq from='" + this.GetJidResource() + "' to='" + (s2.Length > 0 ? s2 : this.GetServerName()) + "' id='" + str2 + "' type='result'/>");
          }
          else if (this.IsElement("si", "http://jabber.org/protocol/si"))
          {
            flag = true;
            this.HandleSi(str2, type, s2);
          }
          else if (this.IsNamespace("http://jabber.org/protocol/ibb"))
          {
            flag = true;
            this.HandleIbb(str2, s2);
          }
        }
      }
      catch (Exception)
      {
        // A failed set with an id is answered with a bare error iq so the sender is not left
        // waiting.
        if (CodecUtilities.EqualsIgnoreCase(type, "set") && str2.Length > 0)
          this.Send("<iq from='" + this.GetJidResource() + "' to='" + this.GetServerName() + "' id='" + str2 + "' type='error'/>");
        return;
      }
      if (CodecUtilities.EqualsIgnoreCase(type, "result"))
      {
        if (!flag)
        {
          // A result whose id equals a send transfer's pending iq id acknowledges the open or the
          // previous block, so the next block follows.
          FileAttachment2 transfer = this.FindTransfer(str2, false, 0);
          if (transfer != null)
            this.SendNextBlock(transfer, s2);
        }
      }
      else
      {
        if (flag || !CodecUtilities.EqualsIgnoreCase(type, "set") || str2.Length <= 0)
          return;
        this.Send("<iq from='" + this.GetJidResource() + "' to='" + this.GetServerName() + "' id='" + str2 + "' type='result'/>");
      }
    }

    /// <summary>
    /// Reads up to blockSize bytes and sends them as one base64 IBB data stanza with a fresh iq id;
    /// a read of 0 bytes completes the transfer. Example: 10000 bytes with 4096-byte blocks go as
    /// 4096, 4096 and 1808, then the close.
    /// </summary>
    private void SendNextBlock(FileAttachment2 e, string o)
    {
      byte[] e1 = new byte[this.blockSize];
      try
      {
        int num = e.ReadData(e1);
        if (num > 0)
        {
          bool[] o1 = new bool[1];
          // The progress event may cancel, which ends the transfer as failed with an IBB close.
          this.FireTransfer(e.MaxLength, e.Encoding, e.FileName, e.BytesTransferred, e.GetEncodedSize(), EmptyBytes.Empty, o1);
          if (o1[0])
          {
            this.EndTransfer(e, o, false, true);
          }
          else
          {
            // Each block gets its own iq id so HandleIq can tie the peer's result to this
            // transfer.
            e.MimeType = this.NextIqId();
            string s1 = "<iq from='" + this.GetJidResource() + "' to='" + (o.Length > 0 ? o : this.GetServerName()) + "' id='" + e.MimeType + "' type='set'><data xmlns='http://jabber.org/protocol/ibb' sid='" + e.Encoding + "' seq='" + e.SpareCounter + "'>" + CodecUtilities.DecodeUtf8Bytes(CodecUtilities.EncodeBase64WithOptions(e1, 0, num, false)) + "</data></iq>";
            // seq starts at SpareCounter's initial value and rises by one per block.
            ++e.SpareCounter;
            this.Send(s1);
          }
        }
        else
          this.EndTransfer(e, o, true, true);
      }
      catch (IOException ex)
      {
        // A read error ends the transfer as failed and is reported through OnStatus instead of
        // being thrown.
        this.EndTransfer(e, o, false, true);
        this.OnStatus(FileTransferErrorCode, "Read file error: " + MailException.GetMessageText(ex));
      }
    }

    /// <summary>
    /// Serves the receiving side of an IBB session found by its sid: open attaches the destination,
    /// data is decoded, reported and written, close completes the file. Every accepted stanza is
    /// acknowledged, and failures answer with a stanza error and end the transfer.
    /// </summary>
    private void HandleIbb(string e, string o)
    {
      if (o == null || o.Length <= 0)
        o = this.GetServerName();
      // Only incoming transfers (direction 1) are looked up, so a sender's own session id is not
      // accepted here.
      FileAttachment2 transfer = this.FindTransfer(this.stanzaReader.GetAttribute("sid"), true, 1);
      if (transfer == null)
      {
        this.OnStatus(UnknownTransferErrorCode, "XMPP file transfer protocol error: Unknown file transfer session.");
        this.SendIqError(e, o, "item-not-found");
      }
      else if (this.IsElement("open"))
      {
        try
        {
          transfer.SetLocalDestination(this.receiveFolder, this.receiveStream, this.overwrite);
        }
        catch (MailException ex)
        {
          this.SendIqError(e, o, "not-acceptable");
          this.EndTransfer(transfer, o, false, false);
          this.OnStatus(ex.ErrorCode(), ex.GetDescription());
          return;
        }
        this.Send("<iq from='" + this.GetJidResource() + "' to='" + o + "' id='" + e + "' type='result'/>");
      }
      else if (this.IsElement("data"))
      {
        byte[] ba = CodecUtilities.Base64ToBytes(this.stanzaReader.GetCurrentText());
        bool[] o1 = new bool[1];
        // Progress is reported with the running byte count; the raw bytes go to the event only
        // when there is no destination to write them to.
        this.FireTransfer(transfer.MaxLength, transfer.Encoding, transfer.FileName, transfer.BytesTransferred + ba.Length, transfer.GetPercent(transfer.BytesTransferred + ba.Length), transfer.Destination == null ? ba : EmptyBytes.Empty, o1);
        if (o1[0])
        {
          this.SendIqError(e, o, "not-acceptable");
          this.EndTransfer(transfer, o, false, false);
        }
        else
        {
          try
          {
            transfer.WriteData(ba);
          }
          catch (IOException ex)
          {
            this.SendIqError(e, o, "not-acceptable");
            this.EndTransfer(transfer, o, false, false);
            this.OnStatus(FileTransferErrorCode, "Write file error: " + MailException.GetMessageText(ex));
            return;
          }
          this.Send("<iq from='" + this.GetJidResource() + "' to='" + o + "' id='" + e + "' type='result'/>");
        }
      }
      else
      {
        if (!this.IsElement("close"))
        {
          this.Send("<iq from='" + this.GetJidResource() + "' to='" + o + "' id='" + e + "' type='result'/>");
          return;
        }
        this.EndTransfer(transfer, o, true, true);
        this.Send("<iq from='" + this.GetJidResource() + "' to='" + o + "' id='" + e + "' type='result'/>");
      }
    }

    private void EndTransfer(FileAttachment2 e, string o, bool @as, bool by)
    {
      this.FinishTransfer(e, o, @as, by, true);
    }

    /// <summary>
    /// Idempotent for null; sends the close only once, because IsFinished is cleared first.
    /// EndTransfer is always fired and the transfer removed in the finally block, even when the
    /// stream close throws.
    /// </summary>
    private void FinishTransfer(FileAttachment2 e, string o, bool @as, bool by, bool ce)
    {
      if (e == null)
        return;
      try
      {
        // IsFinished is set after this side sent an IBB open, meaning a close is still owed to the
        // peer.
        if (e.IsFinished)
        {
          e.IsFinished = false;
          e.MimeType = this.NextIqId();
          if (ce)
          {
            string str = "<iq from='" + this.GetJidResource() + "' to='" + (o.Length > 0 ? o : this.GetServerName()) + "' id='" + e.MimeType + "' type='set'><close xmlns='http://jabber.org/protocol/ibb' sid='" + e.Encoding + "'/></iq>";
            this.Send(str);
          }
        }
      }
      catch (MailException)
      {
      }
      try
      {
        e.CloseStreams(closeStreamAfterTransfer);
      }
      catch (IOException ex)
      {
        @as = false;
        if (by)
          throw new MailException((Exception) ex);
      }
      finally
      {
        // Success additionally needs every announced byte to have passed; example: 9000 of 10000
        // bytes reports failure even with @as true.
        this.FireEndTransfer(e.MaxLength, e.Encoding, e.FileName, @as && e.BytesTransferred >= e.TotalSize);
        lock (this.syncRoot)
        {
          if (this.transfers.Contains(e))
            this.transfers.Remove(e);
        }
      }
    }

    private FileAttachment2 FindTransfer(string e, bool o, int @as)
    {
      for (int by = 0; by < this.transfers.GetCount(); ++by)
      {
        FileAttachment2 ce = (FileAttachment2) this.transfers.GetItem(by);
        if (!o && ce.MimeType.Equals(e) && (@as == -1 || ce.MaxLength == @as) || o && ce.Encoding.Equals(e) && (@as == -1 || ce.MaxLength == @as))
          return ce;
      }
      return null;
    }

    /// <summary>
    /// Handles stream-initiation: a set is an offer from the peer, accepted only with a file
    /// element and IBB among the stream methods and after the StartTransfer event agrees; a result
    /// answers our own offer and leads to the IBB open. A missing from attribute falls back to the
    /// server name.
    /// </summary>
    private void HandleSi(string e, string o, string @as)
    {
      if (@as == null || @as.Length <= 0)
        @as = this.GetServerName();
      FileAttachment2 transfer = null;
      string str;
      if (CodecUtilities.EqualsIgnoreCase(o, "set"))
      {
        transfer = new FileAttachment2(1);
        transfer.Encoding = this.stanzaReader.GetAttribute("id");
        if (!this.stanzaReader.HasXPath("/iq/si/file"))
        {
          this.SendIqError(e, @as, "");
          return;
        }
        this.stanzaReader.XPathExists("/iq/si/file/range");
        // Only the last path segment of the offered name is kept, so a peer cannot steer the file
        // into another folder.
        transfer.FileName = FileNameOnly(this.stanzaReader.GetAttribute("name"));
        transfer.LastModified = this.stanzaReader.GetAttribute("date");
        transfer.MimeType = e;
        transfer.TotalSize = CodecUtilities.ParseDecimalLong(this.stanzaReader.GetAttribute("size"));
        // Both checks answer the offer with an error iq and never register a transfer.
        if (!this.stanzaReader.HasXPath("/iq/si/feature/x/field"))
        {
          this.OnStatus(FileTransferErrorCode, "XMPP file transfer protocol error: Miss field element.");
          this.SendIqError(e, @as, "");
        }
        else if (this.stanzaReader.GetInnerXml().IndexOf("http://jabber.org/protocol/ibb", StringComparison.Ordinal) < 0)
        {
          this.OnStatus(FileTransferErrorCode, "XMPP file transfer protocol error: Cannot found IBB protocol.");
          this.SendIqError(e, @as, "service-unavailable");
        }
        else
        {
          string[] strArray = new string[1]
          {
            transfer.FileName
          };
          bool[] o1 = new bool[1]
          {
            true
          };
          // The handler sees the sender's address and may rename or refuse the file.
          this.FireStartTransfer(transfer.MaxLength, transfer.Encoding, @as, strArray, transfer.LastModified, transfer.TotalSize, o1);
          transfer.FileName = strArray[0];
          if (!o1[0] || transfer.FileName == null || transfer.FileName.Length <= 0)
          {
            this.SendIqError(e, @as, "not-acceptable");
            this.EndTransfer(transfer, @as, false, false);
            if (transfer.FileName == null || transfer.FileName.Length <= 0)
              throw new MailException(FileTransferErrorCode, "Cannot send file: filename cannot be empty.");
          }
          else
          {
            str = "<iq type='result' id='" + e + "' to='" + @as + "' from='" + this.GetJidResource() + "'><si xmlns='http://jabber.org/protocol/si'><feature xmlns='http://jabber.org/protocol/feature-neg'><x xmlns='jabber:x:data' type='submit'><field var='stream-method'><value>http://jabber.org/protocol/ibb</value></field></x></feature></si></iq>";
            this.Send(str);
            lock (this.syncRoot)
              this.transfers.Add(transfer);
          }
        }
      }
      else
      {
        if (!CodecUtilities.EqualsIgnoreCase(o, "result"))
          return;
        transfer = this.FindTransfer(e, false, 0);
        if (transfer == null)
        {
          this.OnStatus(UnknownTransferErrorCode, "XMPP file transfer protocol error: Unknown file transfer session.");
          this.SendIqError(e, @as, "item-not-found");
        }
        else if (!this.stanzaReader.HasXPath("/iq/si/feature/x/field") || this.stanzaReader.GetInnerXml().IndexOf("http://jabber.org/protocol/ibb", StringComparison.Ordinal) < 0)
        {
          this.SendIqError(e, @as, "service-unavailable");
          this.OnStatus(FileTransferErrorCode, "Unsupported file transfer protocol.");
          this.EndTransfer(transfer, @as, false, true);
        }
        else
        {
          // A new iq id is drawn so the peer's result to the open is recognized in HandleIq and
          // starts SendNextBlock.
          transfer.MimeType = this.NextIqId();
          str = "<iq type='set' id='" + transfer.MimeType + "' to='" + @as + "' from='" + this.GetJidResource() + "'><open xmlns='http://jabber.org/protocol/ibb' sid='" + transfer.Encoding + "' block-size='" + this.blockSize + "'/></iq>";
          this.Send(str);
          transfer.IsFinished = true;
        }
      }
    }

    /// <summary>
    /// Keeps the text after the last slash, backslash or volume separator and rejects "." and "..".
    /// Example: "../dir/a.txt" gives "a.txt", "dir/.." gives "", and null stays null.
    /// </summary>
    private static string FileNameOnly(string name)
    {
      if (name == null)
        return name;
      int index = name.LastIndexOfAny(new char[] { '/', '\\', Path.VolumeSeparatorChar });
      string file = index >= 0 ? name.Substring(index + 1) : name;
      if (file.Equals(".") || file.Equals(".."))
        return "";
      return file;
    }

    /// <summary>
    /// An empty condition sends an error iq without an error child; otherwise a cancel error with
    /// the named stanza condition.
    /// </summary>
    private void SendIqError(string e, string o, string @as)
    {
      string errorIq = "<iq from='" + this.GetJidResource() + "' to='" + o + "' id='" + e + "' type='error'>" + (@as != null && @as.Length > 0 ? "<error type='cancel'><" + @as + " xmlns='urn:ietf:params:xml:ns:xmpp-stanzas'/></error>" : "") + "</iq>";
      this.Send(errorIq);
    }

    /// <summary>
    /// Answers only get requests, listing the supported features, with receipts added only when
    /// that option is on.
    /// </summary>
    private void HandleDiscoInfo(string e, string o, string @as)
    {
      if (!CodecUtilities.EqualsIgnoreCase(o, "get"))
        return;
      string str = "<iq type='result' id='" + e + "' to='" + (@as.Length > 0 ? @as : this.GetServerName()) + "' from='" + this.GetJidResource() + "'><query xmlns='http://jabber.org/protocol/disco#info'><feature var='http://jabber.org/protocol/disco#info'/><feature var='http://jabber.org/protocol/si/profile/file-transfer'/><feature var='http://jabber.org/protocol/ibb'/><feature var='urn:xmpp:jingle:1'/>" + (this.deliveryReceipts ? "<feature var='urn:xmpp:receipts'/>" : "") + "</query></iq>";
      this.Send(str);
    }

    /// <summary>
    /// A result replaces the whole buddy list, a set applies each pushed item; Sync fires in both
    /// cases.
    /// </summary>
    private void HandleRoster(string e)
    {
      int num = this.stanzaReader.GetChildren().GetCount();
      if (CodecUtilities.EqualsIgnoreCase(e, "result"))
        this.buddies.Clear();
      for (int index = 0; index < num; ++index)
      {
        DirectoryItem p = this.ParseRosterItem(index);
        if (CodecUtilities.EqualsIgnoreCase(e, "result"))
          this.buddies.Add(p);
        else if (CodecUtilities.EqualsIgnoreCase(e, "set"))
          this.UpdateBuddy(p);
      }
      this.FireSync();
    }

    /// <summary>
    /// Reads the e-th (0-based) child of the current query as a roster item: jid becomes Address,
    /// name Category, ask Note, nickname Description, and group children become the comma-joined
    /// Name. Any non-item or non-group child throws 603.
    /// </summary>
    private DirectoryItem ParseRosterItem(int e)
    {
      DirectoryItem p = new DirectoryItem(this);
      this.stanzaReader.SetXPath("[" + ++e + "]");
      if (!this.IsElement("item"))
      {
        string message = "XML data is invalid: expected \"item\" tag but found \"" + this.stanzaReader.GetElementName() + "\".";
        throw new MailException(InvalidXmlErrorCode, message);
      }
      p.Address = this.CreateJid(this.stanzaReader.GetAttribute("jid"));
      p.Category = this.stanzaReader.GetAttribute("name");
      p.Note = this.stanzaReader.GetAttribute("ask");
      p.Description = this.stanzaReader.GetAttribute("nickname");
      string subscription = this.stanzaReader.GetAttribute("subscription");
      // An unrecognized subscription leaves Priority at its default.
      for (int index = 0; index < SubscriptionTypes.Length; ++index)
      {
        if (CodecUtilities.EqualsIgnoreCase(subscription, SubscriptionTypes[index]))
          p.Priority = index;
      }
      int num = this.stanzaReader.GetChildren().GetCount();
      for (int index = 1; index <= num; ++index)
      {
        this.stanzaReader.SetXPath("[" + index + "]");
        if (!this.IsElement("group"))
        {
          string message = "XML data is invalid: expected \"group\" tag but found \"" + this.stanzaReader.GetElementName() + "\".";
          throw new MailException(InvalidXmlErrorCode, message);
        }
        p.Name = p.Name + (index > 1 ? "," : "") + this.stanzaReader.GetCurrentText();
        this.stanzaReader.SetXPath("..");
      }
      this.stanzaReader.SetXPath("..");
      return p;
    }

    /// <summary>
    /// Replaces or appends the matching buddy and fires BuddyUpdate with its index; a "remove" item
    /// is applied and fired before the slot is deleted, so the handler can still read it.
    /// </summary>
    private void UpdateBuddy(DirectoryItem e)
    {
      int index = 0;
      while (index < this.GetBuddyCount() && !this.GetBuddy(index).Equals(e))
        ++index;
      if (e.Priority != 4)
      {
        if (index == this.GetBuddyCount())
          this.buddies.Add(new DirectoryItem(this));
        this.SetBuddy(index, e);
        this.FireBuddyUpdate(index);
      }
      else
      {
        if (index == this.buddies.GetCount())
          return;
        this.SetBuddy(index, e);
        this.FireBuddyUpdate(index);
        this.buddies.RemoveAt(index);
      }
    }

    /// <summary>
    /// Concatenates the stream id and password and passes the UTF-8 bytes through two fixed
    /// transforms to get the digest text.
    /// </summary>
    private string ComputeDigest()
    {
      byte[] e = CodecUtilities.EncodeUtf8Bytes(this.streamId + this.password);
      byte[] hash = CodecUtilities.TransformBytesNoFlag(7, e);
      byte[] buf = CodecUtilities.TransformBytesNoFlag(8, hash);
      return CodecUtilities.DecodeUtf8Bytes(buf);
    }

    /// <summary>
    /// Decompresses when compression is active, decodes the bytes as UTF-8 and feeds the input
    /// parser; errors are kept so the next Send or waiting caller can throw them.
    /// </summary>
    public override void RaiseDataIn(byte[] e, bool o)
    {
      try
      {
        if (this.compressor != null)
          e = this.compressor.DecompressBytes(e, 0, e.Length);
        this.inputParser.ProcessText(TextEncoder.GetString(e));
      }
      catch (MailException ex)
      {
        this.KeepError(ex);
      }
    }

    /// <summary>
    /// Records the stream id and version from the server's header. Servers without version 1.0 send
    /// no features element, so legacy IQ methods are assumed and the features wait ends here.
    /// </summary>
    public void HandleStreamStart(string e)
    {
      this.OnMessage(1, e);
      this.streamId = this.inputParser.GetAttribute("id");
      if (this.inputParser.GetAttribute("version").Equals("1.0"))
        this.streamVersion = StreamVersion1;
      else
      {
        this.serverAuthMethods.Add("AuthIQ/Plaintext");
        this.serverAuthMethods.Add("AuthIQ/Digest");
        this.featuresReceived = true;
      }
      this.streamStarted = true;
    }

    /// <summary>
    /// Answers the server's end tag with our own while our stream is still open.
    /// </summary>
    public void HandleStreamEnd(string e)
    {
      this.OnMessage(1, e);
      this.CloseStreams();
    }

    /// <summary>
    /// Entry point for each received element: it becomes ResponseText, is logged and parsed,
    /// checked against the pending wait, and dispatched by name. Errors go to the waiting caller
    /// when this element ends the wait, otherwise to the error event; waiters are always pulsed.
    /// </summary>
    public void ProcessElement(string e)
    {
      this.ResponseText = e;
      this.OnMessage(1, e);
      this.stanzaReader.ParseText(e, true);
      string str = this.stanzaReader.GetElementName();
      string s1 = this.stanzaReader.GetParentPrefix();
      string s2 = this.stanzaReader.GetNamespace();
      bool flag = false;
      // With expected lists, an element matches when its namespace and name equal the same pair;
      // with empty lists, an iq must carry lastIqId and type result, and any non-iq element also
      // ends the wait.
      if (this.awaitingResponse)
      {
        if (this.expectedNames != null && this.expectedNames.Length != 0 || this.expectedNamespaces != null && this.expectedNamespaces.Length != 0)
        {
          for (int index = 0; index < this.expectedNamespaces.Length && !flag; ++index)
          {
            if (CodecUtilities.EqualsIgnoreCase(s2, this.expectedNamespaces[index]))
              flag = CodecUtilities.EqualsIgnoreCase(str, this.expectedNames[index]);
          }
        }
        else
        {
          this.stanzaReader.SetXPath("/");
          if (this.IsElement("iq"))
          {
            string e3 = this.stanzaReader.GetAttribute("id");
            string e4 = this.stanzaReader.GetAttribute("type");
            flag = CodecUtilities.EqualsIgnoreCase(e3, this.lastIqId) && CodecUtilities.EqualsIgnoreCase(e4, "result");
          }
          else
            flag = true;
        }
      }
      try
      {
        if (CodecUtilities.EqualsIgnoreCase(str, "stream:features"))
          this.ParseFeatures();
        else if (CodecUtilities.EqualsIgnoreCase(str, "presence"))
          this.HandlePresence();
        else if (CodecUtilities.EqualsIgnoreCase(str, "message"))
          this.HandleMessage();
        else if (CodecUtilities.EqualsIgnoreCase(str, "iq"))
          this.HandleIq();
        else if (CodecUtilities.EqualsIgnoreCase(str, "stream:error") && !flag)
          this.HandleStreamError(false);
        else if (CodecUtilities.EqualsIgnoreCase(s1, "stream:stream"))
        {
          string e5 = "XML data is invalid: encountered unknown root element tag \"" + this.stanzaReader.GetElementName() + "\".";
          this.KeepError(new MailException(InvalidXmlErrorCode, e5));
        }
      }
      catch (MailException ex)
      {
        // Keeping the error lets SendAndWait's caller see it through the next ThrowPendingError.
        if (flag)
          this.KeepError(ex);
        else
          this.RaiseError(ex);
      }
      if (this.awaitingResponse && flag)
      {
        this.expectedNames = this.expectedNamespaces = null;
        this.awaitingResponse = false;
      }
      // Wakes OpenStreams and SendAndWait on every element so they can re-check their conditions.
      SystemUtil.PulseAll(this.syncRoot);
    }

    /// <summary>
    /// The Fire and Raise members below forward to the event target and do nothing when no
    /// IChatEvents target was set.
    /// </summary>
    public void FireBuddyUpdate(int e)
    {
      if (this.events == null)
        return;
      this.events.FireBuddyUpdate(e);
    }

    public override void RaiseConnectionStatus(string e, int o, string @as, string by)
    {
      if (this.events == null)
        return;
      this.events.FireConnectionStatus(e, o, @as);
    }

    /// <summary>
    /// Only code-0 events pass through the SSL phase check. Example: with implicit SSL the first
    /// code-0 event moves Implicit to Pending and is swallowed, the second moves to Done and is
    /// forwarded; once Done, later code-0 events are swallowed.
    /// </summary>
    public override void RaiseConnected(int e, string o)
    {
        switch (e)
        {
            case 0:
                switch (this.sslPhase)
                {
                    case SslPhaseNone:
                        this.sslPhase = SslPhaseDone;
                        break;
                    case SslPhasePending:
                        this.sslPhase = SslPhaseDone;
                        break;
                    case SslPhaseImplicit:
                        this.sslPhase = SslPhasePending;
                        return;
                    case SslPhaseDone:
                        return;
                }
                break;
        }
        if (this.events == null)
            return;
        this.events.FireConnected(e, o);
    }

    /// <summary>
    /// Drops the compressor so a new connection starts uncompressed.
    /// </summary>
    public override void RaiseDisconnected(int e, string o)
    {
      if (this.compressor != null)
      {
        this.compressor.CloseStreams();
        this.compressor = null;
      }
      if (this.events == null)
        return;
      this.events.FireDisconnected(e, o);
    }

    public override void RaiseReadyToSend()
    {
      if (this.events == null)
        return;
      this.events.FireReadyToSend();
    }

    public override void FireError(int e, string o)
    {
      if (this.events == null)
        return;
      this.events.FireError(e, o);
    }

    /// <summary>
    /// Splits the sender address into account, domain and resource for the event.
    /// </summary>
    public void FireMessageIn(string e, string o, int @as, string by, string ce, string dn, string @do, string id)
    {
      if (this.events == null)
        return;
      AccountAddress sender = new AccountAddress(o);
      this.events.FireMessageIn(e, sender.Account, sender.Domain, sender.Path, @as, by, ce, dn, @do, id);
    }

    public override void OnMessage(int e, string o)
    {
      if (this.events == null)
        return;
      this.events.FirePITrail(e, o);
    }

    public void FireIQ(string e, string o, string @as, string by, bool[] ce)
    {
      if (this.events == null)
        return;
      this.events.FireIQ(e, o, @as, by, ce);
    }

    public void FireSync()
    {
      if (this.events == null)
        return;
      this.events.FireSync();
    }

    public void FirePresence(string e, int o, string @as)
    {
        if (this.events == null)
            return;
        AccountAddress sender = new AccountAddress(e);
        this.events.FirePresence(sender.Account, sender.Domain, sender.Path, o, @as);
    }

    public void FireSubscriptionRequest(string e, bool[] o)
    {
        if (this.events == null)
            return;
        AccountAddress sender = new AccountAddress(e);
        this.events.FireSubscriptionRequest(sender.Account, sender.Domain, o);
    }

    public void FireStartTransfer(int e, string o, string @as, string[] by, string ce, long dn, bool[] @do)
    {
        if (this.events == null)
            return;
        AccountAddress peer = new AccountAddress(@as);
        this.events.FireStartTransfer(e, o, peer.Account, peer.Domain, peer.Path, by, ce, dn, @do);
    }

    public void FireTransfer(int e, string o, string @as, long by, int ce, byte[] dn, bool[] @do)
    {
        if (this.events == null)
            return;
        this.events.FireTransfer(e, o, @as, by, ce, dn, @do);
    }

    public void FireEndTransfer(int e, string o, string @as, bool by)
    {
        if (this.events == null)
            return;
        this.events.FireEndTransfer(e, o, @as, by);
    }

    /// <summary>
    /// Replaces the five XML special characters with entities. Example: "a&lt;b &amp; 'c'" becomes
    /// "a&amp;lt;b &amp;amp; &amp;apos;c&amp;apos;".
    /// </summary>
    private string EscapeXml(string e)
    {
      TextBuilder o = new TextBuilder();
      for (int by = 0; by < e.Length; ++by)
      {
        char ch = e[by];
        switch (ch)
        {
          case '<':
            o.Append("&lt;");
            continue;
          case '>':
            o.Append("&gt;");
            continue;
          case '\'':
            o.Append("&apos;");
            continue;
          case '"':
            o.Append("&quot;");
            continue;
          case '&':
            o.Append("&amp;");
            continue;
          default:
            o.Append(ch);
            continue;
        }
      }
      return o.GetText();
    }

    private static void AppendText(TextBuilder e, string o)
    {
      if (e == null)
        return;
      e.Append(o);
    }

    private static void AppendChar(TextBuilder e, char o)
    {
      if (e == null)
        return;
      e.Append(o);
    }

    /// <summary>
    /// Appends text content: markup keeps every character, plain text collapses whitespace runs to
    /// one space outside PRE. The collapse state starts from the last character of
    /// messagePlainText. Example: "a  \n b" gives plain "a b".
    /// </summary>
    public void CreateFolder(string e)
    {
      bool flag = false;
      if (this.messagePlainText.Length > 0)
      {
        char ch = this.messagePlainText[this.messagePlainText.Length - 1];
        if (ch == ' ' || ch == '\n')
          flag = true;
      }
      for (int by = 0; by < e.Length; ++by)
      {
        char ch = e[by];
        switch (ch)
        {
          case '\t':
          case '\n':
          case '\r':
          case ' ':
            // Inside PRE whitespace is copied as it is; outside, only the first of a run produces
            // a space.
            AppendChar(this.markupBuilder, ch);
            if (this.inPre)
            {
              AppendChar(this.plainTextBuilder, ch);
            }
            else
            {
              if (flag)
                continue;
              AppendChar(this.plainTextBuilder, ' ');
            }
            flag = true;
            continue;
          case EntityLt:
            AppendChar(this.plainTextBuilder, '<');
            flag = false;
            AppendText(this.markupBuilder, "&lt;");
            continue;
          case EntityGt:
            AppendChar(this.plainTextBuilder, '>');
            flag = false;
            AppendText(this.markupBuilder, "&gt;");
            continue;
          case EntityAmp:
            AppendChar(this.plainTextBuilder, '&');
            flag = false;
            AppendText(this.markupBuilder, "&amp;");
            continue;
          // A non-breaking space becomes a plain space and counts as whitespace for the collapse.
          case EntityNbsp:
            AppendChar(this.plainTextBuilder, ' ');
            flag = true;
            AppendText(this.markupBuilder, "&nbsp;");
            continue;
          case EntityQuot:
            AppendChar(this.plainTextBuilder, '"');
            flag = false;
            AppendText(this.markupBuilder, "&quot;");
            continue;
          default:
            AppendChar(this.plainTextBuilder, ch);
            flag = false;
            AppendChar(this.markupBuilder, ch);
            continue;
        }
      }
    }

    public void MoveItem(string e, string o)
    {
    }

    public void DeleteItem(string e)
    {
    }

    /// <summary>
    /// Adds e to the markup unchanged and separates it from preceding plain text with a space
    /// unless messagePlainText already ends with a space or newline.
    /// </summary>
    public void ListItems(string e)
    {
      if (this.messagePlainText.Length > 0)
      {
        char ch = this.messagePlainText[this.messagePlainText.Length - 1];
        if (ch != ' ' && ch != '\n')
          AppendChar(this.plainTextBuilder, ' ');
      }
      AppendText(this.markupBuilder, e);
    }

    /// <summary>
    /// Maps an entity name, case-insensitively, to its placeholder character in o[0]; other names
    /// leave o[0] untouched.
    /// </summary>
    public void MultiDelete(string e, string[] o)
    {
      if (CodecUtilities.EqualsIgnoreCase(e, "lt"))
      {
        o[0] = "\x0001";
      }
      else if (CodecUtilities.EqualsIgnoreCase(e, "gt"))
      {
        o[0] = "\x0002";
      }
      else if (CodecUtilities.EqualsIgnoreCase(e, "amp"))
      {
        o[0] = "\x0003";
      }
      else
      {
        if (!CodecUtilities.EqualsIgnoreCase(e, "nbsp"))
        {
          if (!CodecUtilities.EqualsIgnoreCase(e, "quot"))
            return;
          o[0] = "\x0005";
          return;
        }
        o[0] = "\x0004";
      }
    }

    /// <summary>
    /// Writes a start tag with its attributes to the markup and adds layout breaks to the plain
    /// text: P adds a blank line, block and list tags a newline, cell and list-entry tags two
    /// spaces. PRE turns on whitespace preservation.
    /// </summary>
    public void CopyItem(string e, string o, string @as, bool by)
    {
      AppendText(this.markupBuilder, "<" + @as);
      if (CodecUtilities.EqualsIgnoreCase(@as, "PRE"))
        this.inPre = true;
      for (int ce = 0; ce < this.htmlReader.Attributes.GetCount(); ++ce)
      {
        PrefixedAttribute attribute = (PrefixedAttribute) this.htmlReader.Attributes.GetItem(ce);
        string dn = attribute.GetLocalName();
        string value = attribute.GetValue();
        AppendText(this.markupBuilder, " " + dn);
        if (value.Length > 0)
        {
          // A double quote after the first character makes single quotes the delimiter;
          // placeholder characters in the value are written back as entities.
          char quote = value.IndexOf("\"", StringComparison.Ordinal) > 0 ? '\'' : '"';
          AppendText(this.markupBuilder, "=" + quote);
          char[] chars = value.ToCharArray();
          for (int i = 0; i < chars.Length; ++i)
          {
            switch (chars[i])
            {
              case EntityLt:
                AppendText(this.markupBuilder, "&lt;");
                continue;
              case EntityGt:
                AppendText(this.markupBuilder, "&gt;");
                continue;
              case EntityAmp:
                AppendText(this.markupBuilder, "&amp;");
                continue;
              case EntityNbsp:
                AppendText(this.markupBuilder, "&nbsp;");
                continue;
              case EntityQuot:
                AppendText(this.markupBuilder, "&quot;");
                continue;
              default:
                AppendChar(this.markupBuilder, chars[i]);
                continue;
            }
          }
          AppendChar(this.markupBuilder, quote);
        }
      }
      AppendText(this.markupBuilder, ">");
      if (CodecUtilities.EqualsIgnoreCase(@as, "P"))
        AppendText(this.plainTextBuilder, "\r\n\r\n");
      else if (CodecUtilities.EqualsIgnoreCase(@as, "BR") || CodecUtilities.EqualsIgnoreCase(@as, "LI") || CodecUtilities.EqualsIgnoreCase(@as, "DT") || CodecUtilities.EqualsIgnoreCase(@as, "DD") || CodecUtilities.EqualsIgnoreCase(@as, "UL") || CodecUtilities.EqualsIgnoreCase(@as, "H1") || CodecUtilities.EqualsIgnoreCase(@as, "H2") || CodecUtilities.EqualsIgnoreCase(@as, "H3") || CodecUtilities.EqualsIgnoreCase(@as, "H4") || CodecUtilities.EqualsIgnoreCase(@as, "H5") || CodecUtilities.EqualsIgnoreCase(@as, "H6") || CodecUtilities.EqualsIgnoreCase(@as, "H7") || CodecUtilities.EqualsIgnoreCase(@as, "H8") || CodecUtilities.EqualsIgnoreCase(@as, "H9") || CodecUtilities.EqualsIgnoreCase(@as, "DIV") || CodecUtilities.EqualsIgnoreCase(@as, "OL") || CodecUtilities.EqualsIgnoreCase(@as, "TR"))
        AppendText(this.plainTextBuilder, "\r\n");
      if (CodecUtilities.EqualsIgnoreCase(@as, "TD") || CodecUtilities.EqualsIgnoreCase(@as, "TH") || CodecUtilities.EqualsIgnoreCase(@as, "LI") || CodecUtilities.EqualsIgnoreCase(@as, "DT") || CodecUtilities.EqualsIgnoreCase(@as, "DD"))
        AppendText(this.plainTextBuilder, "  ");
    }

    /// <summary>
    /// Closing PRE ends whitespace preservation; the end tag is written to the markup only.
    /// </summary>
    public void Upload(string e, string o, string @as, bool by)
    {
      if (CodecUtilities.EqualsIgnoreCase(@as, "PRE"))
        this.inPre = false;
      AppendText(this.markupBuilder, "</" + @as + ">");
    }

    /// <summary>
    /// Writes a processing instruction to the markup.
    /// </summary>
    public void GoToParent(string e)
    {
      AppendText(this.markupBuilder, "<?" + e + ">");
    }

    /// <summary>
    /// Writes a comment to the markup.
    /// </summary>
    public void DeleteFolder(string e)
    {
      AppendText(this.markupBuilder, "<!--" + e + "-->");
    }

    /// <summary>
    /// Writes a marked section with keyword e and content o to the markup.
    /// </summary>
    public void RenameItem(string e, string o)
    {
      AppendText(this.markupBuilder, "<![ " + e + " [" + o + "]]>");
    }

    /// <summary>
    /// Writes a declaration such as a DOCTYPE to the markup.
    /// </summary>
    public void ChangeFolder(string e)
    {
      AppendText(this.markupBuilder, "<!" + e + ">");
    }
  }
}
