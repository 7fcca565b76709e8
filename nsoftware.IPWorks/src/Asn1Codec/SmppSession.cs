/*
 * Runs an SMS client session over TCP that speaks SMPP when _protocol is 0 and CIMD2 when it is 1.
 * It binds or logs in, submits, queries and cancels messages, and turns inbound deliveries and
 * status reports into events. Outgoing text goes through EncodeMessageText (GSM 7-bit septets,
 * CIMD escape sequences, UTF-16BE or UTF-8), may be split into parts carrying a 6-byte
 * concatenation header or SAR TLVs, and is framed by SendFramedPdu or CimdSend before SendData
 * writes it. Incoming bytes enter RaiseDataIn, which rebuilds SMPP PDUs from a 16-byte header
 * state machine or cuts CIMD frames at byte 3. It either hands a response to a waiting SendAndWait
 * or CimdSendAndWait through _response, _responseSequence or _cimdQueue, or answers deliver,
 * enquire and alive requests itself. Senders and the receive path share _waiting, _sequence and
 * SyncRoot, and send paths that find no bound session bind before one send and disconnect after
 * it.
 */
namespace Asn1Codec {
  /// <summary>
  /// Transport, waiting and error reporting come from inherited members such as SendData,
  /// WaitRemaining, IsConnected2, SetLastError, CheckLastError and SyncRoot, which this class
  /// drives rather than defines.
  /// </summary>
  internal class SmppSession : TcpClientControl {
    /// <summary>
    /// Indexed by a septet value from 0 to 127; each entry is the code point DecodeGsm7bit appends
    /// for that septet and the value EncodeGsmChar searches for when encoding.
    /// </summary>
    public static int[] GsmCharCodes;
    /// <summary>
    /// Code points reached through the escape septet 27, indexed by the septet that follows the
    /// escape; a zero entry means no mapping, so EncodeGsmChar skips it and DecodeGsm7bit emits
    /// character 0 for it.
    /// </summary>
    public static int[] GsmExtensionCodes;
    public const int ErrorServer = 620;
    public const int ErrorConnected = 621;
    public const int ErrorDisconnected = 622;
    public const int ErrorInvalidValue = 623;
    public const int ErrorUnsupportedVersion = 624;
    public const int ErrorMessageTooLong = 625;
    public const int ErrorInvalidProtocol = 626;
    public const int ErrorOther = 627;
    public const int ErrorInvalidMessageId = 628;
    /// <summary>
    /// Values for _dataCoding; 8 makes EncodeMessageText produce UTF-16BE, while ParseDeliverSm
    /// tests the 4 and 8 bits of an incoming value instead of comparing whole values.
    /// </summary>
    public const int DataCodingDefault = 0;
    public const int DataCodingBinary = 4;
    public const int DataCodingUcs2 = 8;
    public const int DataCodingJis = 10;
    public const int EsmClassDefault = 0;
    public const int EsmClassDatagram = 1;
    public const int EsmClassForward = 2;
    public const int EsmClassStoreAndForward = 3;
    public const int EsmClassIntermediateNotification = 32;
    /// <summary>
    /// 0 selects SMPP and 1 selects CIMD2 in every dispatching method; CheckProtocol also accepts
    /// -1, but no branch runs for it, so such calls return empty results.
    /// </summary>
    private int _protocol;
    /// <summary>
    /// These indexes select the interface version byte from InterfaceVersions when SendBindPdu
    /// builds the bind body.
    /// </summary>
    public const int SmppVersion50 = 0;
    public const int SmppVersion34 = 1;
    public const int SmppVersion33 = 2;
    /// <summary>
    /// Interface version byte written into the bind PDU, indexed by _smppVersion, which
    /// SetSmppVersion keeps between 0 and 2.
    /// </summary>
    public static byte[] InterfaceVersions;
    /// <summary>
    /// Set by Bind only after the bind or login exchange returns, and cleared by Disconnect and
    /// RaiseDisconnected; it blocks credential and version changes and tells the send paths whether
    /// they must bind around a single send.
    /// </summary>
    private bool _bound;
    public const int ServiceTypeDefault = 0;
    public const int ServiceTypeCmt = 1;
    public const int ServiceTypeCpt = 2;
    public const int ServiceTypeVmn = 3;
    public const int ServiceTypeVma = 4;
    public const int ServiceTypeWap = 5;
    public const int ServiceTypeUssd = 6;
    public const int ServiceTypeCbs = 7;
    /// <summary>
    /// Indexed by _serviceType; element 0 is empty, so the default writes an empty C string as the
    /// service type field.
    /// </summary>
    public static string[] ServiceTypes;
    private int _serviceType;
    public const int TonUnknown = 0;
    public const int TonInternational = 1;
    public const int TonNational = 2;
    public const int TonNetworkSpecific = 3;
    public const int TonSubscriberNumber = 4;
    public const int TonAlphanumeric = 5;
    public const int TonAbbreviated = 6;
    private int _sourceTon;
    private int _destinationTon;
    public const int NpiUnknown = 0;
    public const int NpiIsdn = 1;
    public const int NpiData = 3;
    public const int NpiTelex = 4;
    public const int NpiLandMobile = 6;
    public const int NpiNational = 8;
    public const int NpiPrivate = 9;
    public const int NpiErmes = 10;
    public const int NpiInternet = 14;
    public const int NpiWapClientId = 18;
    public const int ReceiptModeNone = 0;
    public const int ReceiptModeRequested = 1;
    public static int[] ReceiptModes;
    public const int MessageModeDefault = 0;
    public const int MessageModeDatagram = 1;
    public const int MessageModeTransaction = 2;
    public const int MessageModeStoreAndForward = 3;
    /// <summary>
    /// Low two bits of the outgoing esm_class; ParseEsmClass overwrites it with the bits of each
    /// incoming deliver_sm until RaiseDataIn restores the saved value.
    /// </summary>
    private int _messageMode;
    public const int MessageTypeNormal = 0;
    public const int MessageTypeDeliveryReceipt = 1;
    public const int MessageTypeIntermediateNotification = 2;
    /// <summary>
    /// Maps _messageType 0 to 2 onto the esm_class bits that BuildEsmClass ORs in; ParseEsmClass
    /// inverts the mapping by searching this array.
    /// </summary>
    public static int[] MessageTypeFlags;
    private int _messageType;
    /// <summary>
    /// Covers exactly the bits used by MessageTypeFlags (4 | 32 = 36), so masking an esm_class with
    /// it leaves a value that one of those flags can match.
    /// </summary>
    private const int MessageTypeMask = 36;
    public const int AnsiFeaturesNone = 0;
    public const int AnsiFeaturesDeliveryAck = 1;
    public const int AnsiFeaturesManualAck = 2;
    public const int AnsiFeaturesConversationAbort = 3;
    private int _ansiFeatures;
    /// <summary>
    /// Bits 3 and 4 (8 | 16 = 24), matching the shift by 3 that BuildEsmClass applies to
    /// _ansiFeatures.
    /// </summary>
    private const int AnsiFeaturesMask = 24;
    public const int GsmFeaturesNone = 0;
    public const int GsmFeaturesUdhi = 1;
    public const int GsmFeaturesReplyPath = 2;
    public const int GsmFeaturesUdhiAndReplyPath = 3;
    /// <summary>
    /// Occupies esm_class bits 6 and 7; a value of 1, as set from an incoming esm_class, makes
    /// ParseDeliverSm strip a user data header before decoding.
    /// </summary>
    private int _gsmFeatures;
    public const int McReceiptNone = 0;
    public const int McReceiptSuccessFailure = 1;
    public const int McReceiptFailure = 2;
    public const int McReceiptSuccess = 3;
    private int _mcReceipt;
    public const int SmeAckNone = 0;
    public const int SmeAckDelivery = 1;
    public const int SmeAckManual = 2;
    public const int SmeAckBoth = 3;
    private int _smeAcknowledgement;
    private bool _intermediateNotification;
    public const int PriorityLow = 0;
    public const int PriorityNormal = 1;
    public const int PriorityHigh = 2;
    public const int PriorityUrgent = 3;
    private int _protocolId;
    private int _dataCoding;
    /// <summary>
    /// Bytes of the current SMPP PDU collected so far, header included, and kept across RaiseDataIn
    /// calls until the PDU is complete.
    /// </summary>
    private int _receivedCount;
    /// <summary>
    /// Scratch body for each outgoing SMPP request; every sender replaces it, including the
    /// deliver_sm response that RaiseDataIn builds on the receive path.
    /// </summary>
    private PacketBuffer2 _pdu;
    private int _commandId;
    private int _commandStatus;
    /// <summary>
    /// Sequence of the last matched response; SendAndWait sets it to -1 before sending and loops
    /// until RaiseDataIn stores the sequence it is waiting for.
    /// </summary>
    private int _responseSequence;
    /// <summary>
    /// Receive state for SMPP: 0 while collecting the 16-byte header, 1 while collecting the rest
    /// of the PDU, 2 once the PDU is complete and ready to dispatch.
    /// </summary>
    private int _readState;
    /// <summary>
    /// True while a request/response call is waiting; both wait loops clear it, HandleCimdMessage
    /// clears it on CIMD error and nack operations, and IsIdle reports its negation.
    /// </summary>
    private bool _waiting;
    /// <summary>
    /// Request command id with ResponseFlag set; RaiseDataIn treats a packet as the awaited
    /// response only when its id equals this value.
    /// </summary>
    private int _expectedCommandId;
    /// <summary>
    /// 0 binds as transceiver, 1 as transmitter and 2 as receiver, matching the command ids chosen
    /// in SendBindPdu.
    /// </summary>
    private int _bindMode;
    /// <summary>
    /// The top bit of a 32-bit command id, which marks a response; it is ORed into request ids to
    /// form expected response ids and masked off by GetCommandDescription.
    /// </summary>
    private const int ResponseFlag = -2147483648;
    private const string DescNoOperation = "No Operation";
    private const string DescBindReceiver = "Bind As Receiver";
    private const string DescBindTransmitter = "Bind As Transmitter";
    private const string DescQuerySm = "Query SM";
    private const string DescSubmitSm = "Submit SM";
    private const string DescDeliverSm = "Deliver SM";
    private const string DescUnbind = "Unbind";
    private const string DescReplaceSm = "Replace SM";
    private const string DescCancelSm = "Cancel SM";
    private const string DescBindTransceiver = "Bind As Transceiver";
    private const string DescEnquireLink = "Enquire Link";
    private const string DescSubmitMulti = "Submit Multi";
    private const string DescDataSm = "Data SM";
    /// <summary>
    /// SubmitSmpp rejects a short message body longer than this before it builds any PDU.
    /// </summary>
    private const int MaxSubmitLength = 254;
    public const int CimdOpLogin = 1;
    public const int CimdOpLogout = 2;
    public const int CimdOpSubmit = 3;
    public const int CimdOpEnquireStatus = 4;
    public const int CimdOpDeliveryRequest = 5;
    public const int CimdOpCancel = 6;
    public const int CimdOpDeliverMessage = 20;
    public const int CimdOpDeliverStatusReport = 23;
    public const int CimdOpSet = 8;
    public const int CimdOpGet = 9;
    public const int CimdOpAlive = 40;
    public const int CimdOpGeneralError = 98;
    public const int CimdOpNack = 99;
    public const int CimdParamUserIdentity = 10;
    public const int CimdParamPassword = 11;
    public const int CimdParamSubAddress = 12;
    public const int CimdParamDestinationAddress = 21;
    public const int CimdParamOriginatingAddress = 23;
    public const int CimdParamDataCodingScheme = 30;
    public const int CimdParamUserDataHeader = 32;
    public const int CimdParamUserData = 33;
    public const int CimdParamUserDataBinary = 34;
    public const int CimdParamMoreMessages = 44;
    public const int CimdParamCallbackShort = 50;
    public const int CimdParamCallbackLong = 51;
    public const int CimdParamProtocolId = 52;
    public const int CimdParamBillingShort = 53;
    public const int CimdParamBillingLong = 54;
    public const int CimdParamStatusReportRequest = 56;
    public const int CimdParamCancelMode = 59;
    public const int CimdParamTimestamp = 60;
    public const int CimdParamStatusCode = 61;
    public const int CimdParamStatusErrorCode = 62;
    public const int CimdParamDischargeTime = 63;
    public const int CimdParamPriority = 67;
    public const int CimdParamErrorCode = 900;
    public const int CimdParamErrorText = 901;
    private byte _msgInSourceTon;
    private byte _msgInSourceNpi;
    private byte _msgInDestinationTon;
    private byte _msgInDestinationNpi;
    private byte _msgInEsmClass;
    private byte _msgInProtocolId;
    private byte _msgInPriority;
    private byte _msgInRegisteredDelivery;
    private bool _msgInReplaceIfPresent;
    private byte _msgInDataCoding;
    private byte _msgInDefaultMsgId;
    /// <summary>
    /// Status the application can set so the next inbound delivery or status report is answered
    /// with an error; it is used once and then reset to 0.
    /// </summary>
    private int _messageInError;
    private bool _splitLargeMessages;
    /// <summary>
    /// 0 puts a 6-byte concatenation header in each part; for SMPP any other value sends parts
    /// without a header, and SubmitSmpp appends the SAR TLVs only when it is 1.
    /// </summary>
    private int _splitMessageMethod;
    /// <summary>
    /// Last concatenation reference handed out; NextReferenceNumber increments it and wraps it into
    /// one byte.
    /// </summary>
    private int _referenceNumber;
    private int _subAddress;
    private int _statusReportRequest;
    /// <summary>
    /// When true, EncodeSmsText asks CimdSubmit to look for a user data header at the start of the
    /// encoded text.
    /// </summary>
    private bool _detectCimdUdh;
    private bool _useGsm7bit;
    private ISmsEvents _events;

    /// <summary>
    /// Fills the lookup tables once per process; GsmExtensionCodes starts all zero and only the
    /// indexes set here get code points.
    /// </summary>
    static SmppSession() {
      GsmCharCodes = new int[] {64, 163, 36, 165, 232, 233, 249, 236, 242, 199, 10, 216, 248, 13, 197, 229, 916, 95, 934, 915, 923, 937, 928, 936, 931, 920, 926, 27, 198, 230, 223, 201, 32, 33, 34, 35, 164, 37, 38, 39, 40, 41, 42, 43, 44, 45, 46, 47, 48, 49, 50, 51, 52, 53, 54, 55, 56, 57, 58, 59, 60, 61, 62, 63, 161, 65, 66, 67, 68, 69, 70, 71, 72, 73, 74, 75, 76, 77, 78, 79, 80, 81, 82, 83, 84, 85, 86, 87, 88, 89, 90, 196, 214, 209, 220, 167, 191, 97, 98, 99, 100, 101, 102, 103, 104, 105, 106, 107, 108, 109, 110, 111, 112, 113, 114, 115, 116, 117, 118, 119, 120, 121, 122, 228, 246, 241, 252, 224};
      GsmExtensionCodes = new int[128];
      InterfaceVersions = new byte[] {80, 52, 51};
      ServiceTypes = new string[] {"", "CMT", "CPT", "VMN", "VMA", "WAP", "USSD", "CBS"};
      ReceiptModes = new int[] {1, 2};
      MessageTypeFlags = new int[] {0, 4, 32};
      GsmExtensionCodes[10] = 12;
      GsmExtensionCodes[13] = 512;
      GsmExtensionCodes[20] = 94;
      GsmExtensionCodes[27] = 142;
      GsmExtensionCodes[40] = 123;
      GsmExtensionCodes[41] = 125;
      GsmExtensionCodes[47] = 92;
      GsmExtensionCodes[60] = 91;
      GsmExtensionCodes[61] = 126;
      GsmExtensionCodes[62] = 93;
      GsmExtensionCodes[64] = 124;
      GsmExtensionCodes[101] = 8364;
    }

    /// <summary>
    /// Searches the base table first and returns the index as one byte, then the extension table
    /// and returns escape 27 followed by the index, otherwise an empty array that EncodeGsm7bit
    /// treats as unencodable. For example, 123 is absent from the base table and sits at extension
    /// index 40, giving {27, 40}.
    /// </summary>
    public static byte[] EncodeGsmChar(int value) {
      for (int i = 0; i < GsmCharCodes.Length; i++) {
        if (value == GsmCharCodes[i]) {
          return new byte[] {(byte)(i & 255)};
        }
      }
      for (int i = 0; i < GsmExtensionCodes.Length; i++) {
        // The 0 < test skips unmapped slots, so the many zero entries never match a value of 0.
        if (0 < GsmExtensionCodes[i] && value == GsmExtensionCodes[i]) {
          return new byte[] {27, (byte)(i & 255)};
        }
      }
      return EmptyBytes.Empty;
    }

    private string _userId = "";

    private string _password = "";

    /// <summary>
    /// Default 1 indexes the middle entry of InterfaceVersions.
    /// </summary>
    private int _smppVersion = 1;

    private string _systemType = "";

    /// <summary>
    /// Source and destination NPI default to 1; the TON fields default to 0 because they are not
    /// initialised.
    /// </summary>
    private int _sourceNpi = 1;

    private int _destinationNpi = 1;

    /// <summary>
    /// TextValue entries; SubmitSmpp writes a kind 0 entry with TON, NPI and destination flag 1,
    /// and any other kind with flag 2 and its text only.
    /// </summary>
    private Support.ObjectList _recipients = new Support.ObjectList();

    private string _callbackNumber = "";

    private string _billingIdentity = "";

    private string _sourceAddress = "";

    private int _messagePriority = 1;

    /// <summary>
    /// CimdSubmit uses this in place of its binary argument whenever _dataCoding is non-zero.
    /// </summary>
    private bool _binaryDataCoding = true;

    private string _lastMessageId = "";

    /// <summary>
    /// Holds the SMPP PDU being rebuilt, header included; RaiseDataIn sizes it from the data on
    /// hand and grows it up to the declared length.
    /// </summary>
    private byte[] _packet = EmptyBytes.Empty;

    private byte[] _response = EmptyBytes.Empty;

    /// <summary>
    /// Collects the 16 header bytes: length, command id, status and sequence, each big-endian.
    /// </summary>
    private byte[] _header = new byte[16];

    /// <summary>
    /// Next sequence number, shared by SMPP framing and NextCimdSequence; Bind resets it to 1 only
    /// when it opens a new connection.
    /// </summary>
    private int _sequence = 1;

    /// <summary>
    /// When false, SubmitSmpp and CimdSubmit return the request's sequence number instead of
    /// waiting for a response, and SendRawPdu returns an empty array.
    /// </summary>
    private bool _synchronous = true;

    private string _addressRange = "";

    private string _msgInServiceType = "";

    private string _msgInSourceAddress = "";

    private string _msgInDestinationAddress = "";

    private string _msgInScheduledDelivery = "";

    private string _msgInValidityPeriod = "";

    private string _msgInMessage = "";

    private string _msgInTimestamp = "";

    private string _msgInReceiptedMessageId = "";

    private string _customTlv = "";

    /// <summary>
    /// When false, the submit paths return the encoded request as text instead of sending it, and
    /// SendMessagePart neither binds nor disconnects.
    /// </summary>
    private bool _sendSubmitPdu = true;

    /// <summary>
    /// SAR TLVs built by SendMessageBytes for a split message without UDH; the last byte is
    /// rewritten with each part number before SubmitSmpp appends the block.
    /// </summary>
    private byte[] _sarTlvs = EmptyBytes.Empty;

    /// <summary>
    /// Collects CIMD bytes until a byte 3 ends a frame; CimdLogin also searches it for the banner
    /// text.
    /// </summary>
    private ByteBuffer _cimdBuffer = new ByteBuffer();

    /// <summary>
    /// CIMD messages that HandleCimdMessage did not consume (responses), waiting for CimdReceive to
    /// take them in arrival order.
    /// </summary>
    private Support.ObjectList _cimdQueue = new Support.ObjectList();

    private string _waitForBanner = "";

    /// <summary>
    /// SMPP part size limit in bytes; the CIMD limit below is halved by SendMessageBytes for binary
    /// sends.
    /// </summary>
    private int _maxSmsLength = 140;

    private int _maxCimdSmsLength = 160;

    private string _defaultEncoding = "";

    /// <summary>
    /// When true, GSM 7-bit text is packed into 7-bit units; when false, each septet takes a whole
    /// byte.
    /// </summary>
    private bool _gsm7bitCompression = true;

    /// <summary>
    /// A MailException from ResetProperties is swallowed, so construction goes ahead with whatever
    /// defaults were set before the failure; the owner becomes the event sink only when it
    /// implements ISmsEvents.
    /// </summary>
    public SmppSession(object owner, object options) : base(owner, options) {
      try {
        ResetProperties();
      }
      catch (MailException) {
      }
      if (owner is ISmsEvents) {
        _events = (ISmsEvents)(owner);
      }
    }

    /// <summary>
    /// Restores the defaults set in ResetProperties; it does not touch _bound, _protocol or the
    /// connection.
    /// </summary>
    public override void Reset() {
      ResetProperties();
    }

    /// <summary>
    /// Replaces _events only when the new target implements ISmsEvents, otherwise keeps the
    /// previous sink, and always forwards the target to the base class.
    /// </summary>
    public override void SetEventTargets(object target) {
      if (target is ISmsEvents) {
        _events = (ISmsEvents)(target);
      }
      base.SetEventTargets(target);
    }

    /// <summary>
    /// Connecting goes through Bind with the stored credentials, so the TCP connect and the SMPP
    /// bind or CIMD login happen together; disconnecting runs only when connected and sends unbind
    /// or logout first.
    /// </summary>
    public override void ConnectInternal(bool connect) {
      if (connect) {
        Bind(_userId, _password);
      }
      else {
        if (IsConnected2()) {
          Disconnect();
        }
      }
    }

    public bool IsIdle() {
      return !_waiting;
    }

    /// <summary>
    /// Credentials can change only while no session is bound, because Bind sends them once at bind
    /// or login time.
    /// </summary>
    public void SetUserId(string value) {
      if (_bound) {
        throw new MailException(ErrorConnected, "You cannot change UserId while connected.");
      }
      _userId = value;
    }

    public string GetUserId() {
      return _userId;
    }

    public void SetPassword(string value) {
      if (_bound) {
        throw new MailException(ErrorConnected, "You cannot change Password while connected.");
      }
      _password = value;
    }

    public string GetPassword() {
      return _password;
    }

    public void SetHost(string value) {
      SetRemoteHost(value);
    }

    public string GetHost() {
      return GetRemoteHost();
    }

    public void SetPort7(int value) {
      SetRemotePort(value);
    }

    public int GetPort8() {
      return GetRemotePort();
    }

    /// <summary>
    /// Accepts 0 to 2 only, which are exactly the cases SendBindPdu handles.
    /// </summary>
    public void SetBindMode(int value) {
      if (value < 0 || value >= 3) {
        throw new MailException(202, "BindMode must be between 0 and 2.");
      }
      _bindMode = value;
    }

    public int GetBindMode() {
      return _bindMode;
    }

    /// <summary>
    /// Passing false selects transceiver mode (0) even when receiver mode was set before.
    /// </summary>
    public void SetBindAsTransmitter(bool value) {
      if (value) {
        _bindMode = 1;
      }
      else {
        _bindMode = 0;
      }
    }

    public bool IsBindAsTransmitter() {
      return _bindMode == 1;
    }

    /// <summary>
    /// As with the transmitter flag, false falls back to transceiver mode (0) regardless of the
    /// current mode.
    /// </summary>
    public void SetBindAsReceiver(bool value) {
      if (value) {
        _bindMode = 2;
      }
      else {
        _bindMode = 0;
      }
    }

    public bool IsBindAsReceiver() {
      return _bindMode == 2;
    }

    /// <summary>
    /// Checks the bound state first, then the range, so a bound session reports the connection
    /// error even for an invalid version.
    /// </summary>
    public void SetSmppVersion(int value) {
      if (_bound) {
        throw new MailException(ErrorConnected, "You cannot change SMPPVersion while connected.");
      }
      if (value < 0 || value > 2) {
        throw new MailException(ErrorUnsupportedVersion, "Unsupported SMPPVersion.");
      }
      _smppVersion = value;
    }

    public int GetSmppVersion() {
      return _smppVersion;
    }

    /// <summary>
    /// Stored in the low two bits of registered_delivery by GetRegisteredDelivery.
    /// </summary>
    public void SetMcReceipt(int value) {
      if (value < 0 || value > 3) {
        string message = "MC receipt must be between 0 and " + 3 + ".";
        throw new MailException(ErrorInvalidValue, message);
      }
      _mcReceipt = value;
    }

    public int GetMcReceipt() {
      return _mcReceipt;
    }

    /// <summary>
    /// Stored in bits 2 and 3 of registered_delivery by GetRegisteredDelivery.
    /// </summary>
    public void SetSmeAcknowledgement(int value) {
      if (value < 0 || value > 3) {
        string message = "SME acknowledgement receipt must be between 0 and " + 3 + ".";
        throw new MailException(ErrorInvalidValue, message);
      }
      _smeAcknowledgement = value;
    }

    public int GetSmeAcknowledgement() {
      return _smeAcknowledgement;
    }

    /// <summary>
    /// Stored in bit 4 of registered_delivery.
    /// </summary>
    public void SetIntermediateNotification(bool value) {
      _intermediateNotification = value;
    }

    public bool GetIntermediateNotification() {
      return _intermediateNotification;
    }

    public void SetCallbackNumber(string value) {
      _callbackNumber = value;
    }

    public string GetCallbackNumber() {
      return _callbackNumber;
    }

    public void SetBillingIdentity(string value) {
      _billingIdentity = value;
    }

    public string GetBillingIdentity() {
      return _billingIdentity;
    }

    /// <summary>
    /// SMPP writes this value as it is, while AddPriorityParameter translates it into a CIMD
    /// priority value.
    /// </summary>
    public void SetMessagePriority(int value) {
      if (value < 0 || value > 3) {
        string message = "Message Priority must be between 0 and " + 3 + ".";
        throw new MailException(ErrorInvalidValue, message);
      }
      _messagePriority = value;
    }

    public int GetMessagePriority() {
      return _messagePriority;
    }

    /// <summary>
    /// After a split send this holds the part ids joined by single spaces; after a CIMD submit it
    /// holds address:timestamp pairs.
    /// </summary>
    public string GetLastMessageId() {
      return _lastMessageId;
    }

    public void SetServiceType(int value) {
      if (value < 0 || value >= ServiceTypes.Length) {
        string message = "Service type must be between 0 and " + (ServiceTypes.Length - 1) + ".";
        throw new MailException(ErrorInvalidValue, message);
      }
      _serviceType = value;
    }

    public int GetServiceType() {
      return _serviceType;
    }

    /// <summary>
    /// The limit is checked against the string's character count.
    /// </summary>
    public void SetSystemType(string value) {
      if (value.Length > 12) {
        string message = "System type cannot be longer than 12 bytes.";
        throw new MailException(SmppSession.ErrorInvalidValue, message);
      }
      _systemType = value;
    }

    public string GetSystemType() {
      return _systemType;
    }

    /// <summary>
    /// Throws for an index outside the list and replaces a null slot with an empty TextValue, so
    /// callers always get an object back.
    /// </summary>
    public TextValue GetRecipient(int index) {
      EnsureRecipient(index);
      return (TextValue)_recipients.GetItem(index);
    }

    internal void EnsureRecipient(int index) {
      if (index < 0 || index >= _recipients.Count()) {
        throw new MailException(202, "Invalid SMPPRecipientIndex.");
      }
      if (_recipients.GetItem(index) == null) {
        _recipients.SetItem(new TextValue(), index);
      }
    }

    public Support.ObjectList GetRecipients() {
      return _recipients;
    }

    public void AddRecipient(TextValue recipient) {
      _recipients.Add(recipient);
    }

    public void RemoveRecipient(int index) {
      _recipients.RemoveAt(index);
    }

    /// <summary>
    /// Leaves exactly one kind 0 recipient, which makes SubmitSmpp choose submit_sm (command 4)
    /// rather than submit_multi.
    /// </summary>
    public void SetDestination(string address) {
      _recipients.Clear();
      _recipients.Add(new TextValue(address, 0));
    }

    /// <summary>
    /// Throws through EnsureRecipient when the recipient list is empty.
    /// </summary>
    public string GetDestinationAddress() {
      return GetRecipient(0).GetText();
    }

    public void SetMessageMode(int value) {
      if (value < 0 || value > 3) {
        string message = "MessageMode must be between 0 and " + 3 + ".";
        throw new MailException(ErrorInvalidValue, message);
      }
      _messageMode = value;
    }

    public int GetMessageMode() {
      return _messageMode;
    }

    public void SetMessageType(int value) {
      if (value < 0 || value > 2) {
        string message = "MessageType must be between 0 and " + 2 + ".";
        throw new MailException(ErrorInvalidValue, message);
      }
      _messageType = value;
    }

    public int GetMessageType() {
      return _messageType;
    }

    public int GetGsmFeatures() {
      return _gsmFeatures;
    }

    public void SetGsmFeatures(int value) {
      if (value < 0 || value > 3) {
        string message = "GSMSpecificFeatures must be between 0 and " + 3 + ".";
        throw new MailException(ErrorInvalidValue, message);
      }
      _gsmFeatures = value;
    }

    public int GetAnsiFeatures() {
      return _ansiFeatures;
    }

    public void SetAnsiFeatures(int value) {
      if (value < 0 || value > 3) {
        string message = "ANSISpecificFeatures must be between 0 and " + 3 + ".";
        throw new MailException(ErrorInvalidValue, message);
      }
      _ansiFeatures = value;
    }

    /// <summary>
    /// The literal "localhost", compared without regard to case, is replaced by GetLocalHost() at
    /// each call, so the PDU carries the resolved name.
    /// </summary>
    public string GetSourceAddress() {
      if (CodecUtilities.EqualsIgnoreCase(_sourceAddress, "localhost")) {
        return GetLocalHost();
      }
      return _sourceAddress;
    }

    /// <summary>
    /// Null is stored as an empty string, so later Length checks do not fail.
    /// </summary>
    public void SetSourceAddress(string value) {
      _sourceAddress = value != null ? value : "";
    }

    public string GetAddressRange() {
      return _addressRange;
    }

    public void SetAddressRange(string value) {
      _addressRange = value;
    }

    public int GetSourceTon() {
      return _sourceTon;
    }

    public void SetSourceTon(int value) {
      _sourceTon = value;
    }

    public int GetSourceNpi() {
      return _sourceNpi;
    }

    public void SetSourceNpi(int value) {
      _sourceNpi = value;
    }

    public int GetDestinationTon() {
      return _destinationTon;
    }

    public void SetDestinationTon(int value) {
      _destinationTon = value;
    }

    public int GetDestinationNpi() {
      return _destinationNpi;
    }

    public void SetDestinationNpi(int value) {
      _destinationNpi = value;
    }

    public int GetDataCoding() {
      return _dataCoding;
    }

    public void SetDataCoding(int value) {
      _dataCoding = value;
    }

    public int GetProtocolId() {
      return _protocolId;
    }

    public void SetProtocolId(int value) {
      _protocolId = value;
    }

    public string GetMessageInServiceType() {
      return _msgInServiceType;
    }

    public byte GetMessageInSourceTon() {
      return _msgInSourceTon;
    }

    public byte GetMessageInSourceNpi() {
      return _msgInSourceNpi;
    }

    public string GetMessageInSourceAddress() {
      return _msgInSourceAddress;
    }

    public byte GetMessageInDestinationTon() {
      return _msgInDestinationTon;
    }

    public byte GetMessageInDestinationNpi() {
      return _msgInDestinationNpi;
    }

    public string GetMessageInDestinationAddress() {
      return _msgInDestinationAddress;
    }

    public byte GetMessageInEsmClass() {
      return _msgInEsmClass;
    }

    public byte GetMessageInProtocolId() {
      return _msgInProtocolId;
    }

    public byte GetMessageInPriority() {
      return _msgInPriority;
    }

    public string GetMessageInScheduledDelivery() {
      return _msgInScheduledDelivery;
    }

    public string GetMessageInValidityPeriod() {
      return _msgInValidityPeriod;
    }

    public byte GetMessageInRegisteredDelivery() {
      return _msgInRegisteredDelivery;
    }

    public bool GetMessageInReplaceIfPresent() {
      return _msgInReplaceIfPresent;
    }

    public byte GetMessageInDataCoding() {
      return _msgInDataCoding;
    }

    public byte GetMessageInSmDefaultMsgId() {
      return _msgInDefaultMsgId;
    }

    public string GetMessageInMessage() {
      return _msgInMessage;
    }

    public int GetProtocol() {
      return _protocol;
    }

    public void SetProtocol(int value) {
      _protocol = value;
    }

    public bool IsUseGsm7bitEncoding() {
      return _useGsm7bit;
    }

    public void SetUseGsm7bitEncoding(bool value) {
      _useGsm7bit = value;
    }

    /// <summary>
    /// Dispatches configuration by name. A query returns the current value as text, a set applies
    /// it and reaches the final return of an empty string, and unmatched names go to
    /// base.ApplyOption. HexString, DoSplitLargeMessages and ParseIncomingMessagePDU act at once
    /// instead of storing anything.
    /// </summary>
    protected internal override string ApplyOption(PropertyRequest request) {
      if (request.IsName("AddressRange")) {
        if (request.IsQuery()) {
          return GetAddressRange();
        }
        SetAddressRange(request.GetValue());
      }
      else if (request.IsName("SourceTON")) {
        if (request.IsQuery()) {
          return "" + GetSourceTon();
        }
        SetSourceTon(request.GetInt());
      }
      else if (request.IsName("SourceNPI")) {
        if (request.IsQuery()) {
          return "" + GetSourceNpi();
        }
        SetSourceNpi(request.GetInt());
      }
      else if (request.IsName("DestinationTON")) {
        if (request.IsQuery()) {
          return "" + GetDestinationTon();
        }
        SetDestinationTon(request.GetInt());
      }
      else if (request.IsName("DestinationNPI")) {
        if (request.IsQuery()) {
          return "" + GetDestinationNpi();
        }
        SetDestinationNpi(request.GetInt());
      }
      else if (request.IsName("ANSISpecificFeatures")) {
        if (request.IsQuery()) {
          return "" + GetAnsiFeatures();
        }
        SetAnsiFeatures(request.GetInt());
      }
      else if (request.IsName("GSMSpecificFeatures")) {
        if (request.IsQuery()) {
          return "" + GetGsmFeatures();
        }
        SetGsmFeatures(request.GetInt());
      }
      else if (request.IsName("MessageInError")) {
        if (request.IsQuery()) {
          return "" + _messageInError;
        }
        _messageInError = request.GetInt();
      }
      else if (request.IsName("MessageMode")) {
        if (request.IsQuery()) {
          return "" + GetMessageMode();
        }
        SetMessageMode(request.GetInt());
      }
      else if (request.IsName("MessageType")) {
        if (request.IsQuery()) {
          return "" + GetMessageType();
        }
        SetMessageType(request.GetInt());
      }
      else if (request.IsName("ProtocolId")) {
        if (request.IsQuery()) {
          return "" + GetProtocolId();
        }
        SetProtocolId(request.GetInt());
      }
      else if (request.IsName("DataCoding")) {
        if (request.IsQuery()) {
          return "" + GetDataCoding();
        }
        SetDataCoding(request.GetInt());
      }
      else if (request.IsName("HexString")) {
        if (request.IsQuery()) {
          return "";
        }
        // The value is converted by TransformBytes mode 8 from its UTF-8 bytes to raw bytes, then
        // sent as binary with header detection on; the send result (id, sequence or packet text)
        // is returned.
        return SendMessageBytes(CodecUtilities.TransformBytes(8, CodecUtilities.EncodeUtf8Bytes(request.GetValue())), "", true, true);
      }
      else if (request.IsName("MCReceipt")) {
        if (request.IsQuery()) {
          return "" + GetMcReceipt();
        }
        SetMcReceipt(request.GetInt());
      }
      else if (request.IsName("SMEAcknowledgement")) {
        if (request.IsQuery()) {
          return "" + GetSmeAcknowledgement();
        }
        SetSmeAcknowledgement(request.GetInt());
      }
      else if (request.IsName("IntermediateNotification")) {
        if (request.IsQuery()) {
          return "" + GetIntermediateNotification();
        }
        SetIntermediateNotification(request.GetBool());
      }
      else if (request.IsName("BindAsTransmitter")) {
        if (request.IsQuery()) {
          return "" + IsBindAsTransmitter();
        }
        SetBindAsTransmitter(request.GetBool());
      }
      else if (request.IsName("BindAsReceiver")) {
        if (request.IsQuery()) {
          return "" + IsBindAsReceiver();
        }
        SetBindAsReceiver(request.GetBool());
      }
      else if (request.IsName("SynchronousSendMessage") || request.IsName("SynchronousSendCommand")) {
        if (request.IsQuery()) {
          return "" + _synchronous;
        }
        _synchronous = request.GetBool();
      }
      else if (request.IsName("MessageInServiceType") && request.IsQuery()) {
        return _msgInServiceType;
      }
      else if (request.IsName("MessageInSourceAddressTON") && request.IsQuery()) {
        return "" + _msgInSourceTon;
      }
      else if (request.IsName("MessageInSourceAddressNPI") && request.IsQuery()) {
        return "" + _msgInSourceNpi;
      }
      else if (request.IsName("MessageInSourceAddress") && request.IsQuery()) {
        return _msgInSourceAddress;
      }
      else if (request.IsName("MessageInDestinationAddressTON") && request.IsQuery()) {
        return "" + _msgInDestinationTon;
      }
      else if (request.IsName("MessageInDestinationAddressNPI") && request.IsQuery()) {
        return "" + _msgInDestinationNpi;
      }
      else if (request.IsName("MessageInDestinationAddress") && request.IsQuery()) {
        return _msgInDestinationAddress;
      }
      else if (request.IsName("MessageInESMClass") && request.IsQuery()) {
        return "" + _msgInEsmClass;
      }
      else if (request.IsName("MessageInProtID") && request.IsQuery()) {
        return "" + _msgInProtocolId;
      }
      else if (request.IsName("MessageInPriority") && request.IsQuery()) {
        return "" + _msgInPriority;
      }
      else if (request.IsName("messageInScheduledDelivery") && request.IsQuery()) {
        return _msgInScheduledDelivery;
      }
      else if (request.IsName("MessageInValidityPeriod") && request.IsQuery()) {
        return _msgInValidityPeriod;
      }
      else if (request.IsName("MessageInRegisteredDelivery") && request.IsQuery()) {
        return "" + _msgInRegisteredDelivery;
      }
      else if (request.IsName("MessageInReplaceIfPresent") && request.IsQuery()) {
        return "" + _msgInReplaceIfPresent;
      }
      else if (request.IsName("MessageInDataCoding") && request.IsQuery()) {
        return "" + _msgInDataCoding;
      }
      else if (request.IsName("MessageInSMDefaultMsgId") && request.IsQuery()) {
        return "" + _msgInDefaultMsgId;
      }
      else if (request.IsName("MessageInMessage") && request.IsQuery()) {
        return _msgInMessage;
      }
      else if (request.IsName("MessageInTimestamp") && request.IsQuery()) {
        return _msgInTimestamp;
      }
      else if (request.IsName("MessageInReceiptedMessageId") && request.IsQuery()) {
        return _msgInReceiptedMessageId;
      }
      else if (request.IsName("CustomTLV")) {
        if (request.IsQuery()) {
          return _customTlv;
        }
        _customTlv = request.GetValue();
      }
      else if (request.IsName("SplitLargeMessages")) {
        if (request.IsQuery()) {
          return "" + _splitLargeMessages;
        }
        _splitLargeMessages = request.GetBool();
      }
      else if (request.IsName("DoSplitLargeMessages") && !request.IsQuery()) {
        // Returns the parts that SplitLargeMessage produces without sending anything; a set-only
        // action.
        return SplitLargeMessage(request.GetValue());
      }
      else if (request.IsName("SplitMessageMethod")) {
        if (request.IsQuery()) {
          return "" + _splitMessageMethod;
        }
        _splitMessageMethod = request.GetInt();
      }
      else if (request.IsName("ParseIncomingMessagePDU")) {
        if (!request.IsQuery()) {
          // Parses a PDU supplied as text and raises MessageIn, but sends no deliver_sm response.
          ParseDeliverSm(CodecUtilities.TransformBytes(8, CodecUtilities.EncodeUtf8Bytes(request.GetValue())));
        }
      }
      else if (request.IsName("SendSubmitPDU")) {
        if (request.IsQuery()) {
          return "" + _sendSubmitPdu;
        }
        _sendSubmitPdu = request.GetBool();
      }
      else if (request.IsName("SubAddr")) {
        if (request.IsQuery()) {
          return "" + _subAddress;
        }
        _subAddress = request.GetInt();
      }
      else if (request.IsName("WaitForBanner")) {
        if (request.IsQuery()) {
          return _waitForBanner;
        }
        _waitForBanner = request.GetValue();
      }
      else if (request.IsName("StatusReportRequest")) {
        if (request.IsQuery()) {
          return "" + _statusReportRequest;
        }
        _statusReportRequest = request.GetInt();
      }
      else if (request.IsName("MaxSMSLength")) {
        if (request.IsQuery()) {
          return "" + _maxSmsLength;
        }
        _maxSmsLength = request.GetInt();
      }
      else if (request.IsName("MaxCIMDSMSLength")) {
        if (request.IsQuery()) {
          return "" + _maxCimdSmsLength;
        }
        _maxCimdSmsLength = request.GetInt();
      }
      else if (request.IsName("DetectCIMDUDH")) {
        if (request.IsQuery()) {
          return "" + _detectCimdUdh;
        }
        _detectCimdUdh = request.GetBool();
      }
      else if (request.IsName("UseGSM7bitEncoding")) {
        if (request.IsQuery()) {
          return "" + _useGsm7bit;
        }
        _useGsm7bit = request.GetBool();
      }
      else if (request.IsName("UseGSM7bitEncodingCompression")) {
        if (request.IsQuery()) {
          return "" + _gsm7bitCompression;
        }
        _gsm7bitCompression = request.GetBool();
      }
      else if (request.IsName("binaryDataCoding")) {
        if (request.IsQuery()) {
          return "" + _binaryDataCoding;
        }
        _binaryDataCoding = request.GetBool();
      }
      else if (request.IsName("DefaultEncoding")) {
        if (request.IsQuery()) {
          return _defaultEncoding ?? "";
        }
        _defaultEncoding = request.GetValue();
      }
      else {
        return base.ApplyOption(request);
      }
      return "";
    }

    /// <summary>
    /// The 255 cap matches the single byte that SubmitSmpp writes for the destination count of
    /// submit_multi.
    /// </summary>
    public void AddRecipientEntry(int kind, string address) {
      TextValue recipient;
      if (_recipients.Count() < 255) {
        recipient = new TextValue(address, kind);
        _recipients.Add(recipient);
      }
      else {
        string message = "Cannot add recipient: already reached max recipient count.";
        throw new MailException(ErrorInvalidValue, message);
      }
    }

    /// <summary>
    /// Stores the credentials even when already bound. Under SyncRoot it connects when needed,
    /// restarting sequences at 1 for a fresh connection, and runs the SMPP bind or CIMD login.
    /// _bound is set only after that returns, so a failed bind leaves the session unbound, and
    /// RaiseConnected fires afterwards because it checks _bound.
    /// </summary>
    public void Bind(string userId, string password) {
      CheckProtocol(-1);
      _userId = userId;
      _password = password;
      lock (SyncRoot) {
        if (!_bound) {
          if (!IsConnected2()) {
            _sequence = 1;
            base.ConnectInternal(true);
          }
          if (_protocol == 0) {
            SendBindPdu();
          }
          else if (_protocol == 1) {
            CimdLogin();
          }
          _bound = true;
          RaiseConnected(0, "OK.");
        }
      }
    }

    /// <summary>
    /// Body order is system id, password, system type, interface version, TON, NPI and address
    /// range. The bind mode picks command 9, 2 or 1, and SendRequest blocks until the matching
    /// response arrives.
    /// </summary>
    public void SendBindPdu() {
      CheckProtocol(0);
      _pdu = new PacketBuffer2();
      _pdu.WriteCString(_userId);
      _pdu.WriteCString(_password);
      _pdu.WriteCString(_systemType);
      _pdu.WriteByte(InterfaceVersions[_smppVersion]);
      _pdu.WriteUInt8(_sourceTon);
      _pdu.WriteUInt8(_sourceNpi);
      _pdu.WriteCString(_addressRange);
      switch (_bindMode) {
        default:
        break;
        case 0:
          // Bind As Transceiver
          SendRequest(9, _pdu);
        break;
        case 1:
          // Bind As Transmitter
          SendRequest(2, _pdu);
        break;
        case 2:
          // Bind As Receiver
          SendRequest(1, _pdu);
        break;
      }
    }

    /// <summary>
    /// Passes ignoreDisconnect as true, so a server that closes the socket after unbind does not
    /// raise an exception.
    /// </summary>
    public void SendUnbind() {
      CheckProtocol(0);
      SendAndWait(6, null, true);
    }

    /// <summary>
    /// The finally block clears _bound and closes the socket even when unbind or logout throws, but
    /// only while still connected; RaiseDisconnected also clears _bound on its own path.
    /// </summary>
    public override void Disconnect() {
      CheckProtocol(-1);
      lock (SyncRoot) {
        try {
          if (_bound) {
            if (_protocol == 0) {
              SendUnbind();
            }
            else if (_protocol == 1) {
              CimdLogout();
            }
          }
        }
        finally {
          if (IsConnected2()) {
            _bound = false;
            base.ConnectInternal(false);
          }
        }
      }
    }

    /// <summary>
    /// SMPP enquire_link (21) waits for its response through SendRequest; CIMD uses the alive
    /// operation.
    /// </summary>
    public void SendEnquireLink() {
      CheckProtocol(-1);
      lock (SyncRoot) {
        if (_protocol == 0) {
          SendRequest(21, null);
        }
        else if (_protocol == 1) {
          CimdAlive();
        }
      }
    }

    /// <summary>
    /// In synchronous SMPP mode this returns the whole response packet, header included;
    /// asynchronous SMPP returns an empty array, and CIMD returns the raw response frame.
    /// </summary>
    public byte[] SendRawPdu(int commandId, byte[] body) {
      CheckProtocol(-1);
      if (_protocol == 0) {
        if (_synchronous) {
          return SendRequest(commandId, new PacketBuffer2(body)).ToArray();
        }
        else {
          SendNoWait(commandId, new PacketBuffer2(body));
        }
      }
      else if (_protocol == 1) {
        return CimdSendRaw(commandId, body);
      }
      return EmptyBytes.Empty;
    }

    protected internal PacketBuffer2 SendRequest(int commandId, PacketBuffer2 body) {
      return SendAndWait(commandId, body, false);
    }

    /// <summary>
    /// Marks the wait and the expected response id before sending, so a response handled on the
    /// receive thread is recognised, and captures the sequence SendWithSequence is about to use. It
    /// loops on WaitRemaining until RaiseDataIn records a response with that sequence or the
    /// connection drops, then returns a buffer over the stored response packet.
    /// </summary>
    protected internal PacketBuffer2 SendAndWait(int commandId, PacketBuffer2 body, bool ignoreDisconnect) {
      CheckProtocol(0);
      _waiting = true;
      // For example, submit_sm (4) gives 4 | 0x80000000, which is -2147483644 as a signed int.
      _expectedCommandId = commandId | ResponseFlag;
      ResetSession();
      _responseSequence = -1;
      int sequence = _sequence;
      SendWithSequence(commandId, 0, body);
      lock (SyncRoot) {
        while (_waiting && IsConnected2()) {
          WaitRemaining();
          // The wait ends only when the stored sequence equals this request's sequence, so a late
          // response to an earlier request does not end it.
          _waiting = !(_responseSequence == sequence);
          SystemUtil.PulseAll(SyncRoot);
        }
        if (!IsConnected2() && !ignoreDisconnect) {
          throw new MailException(ErrorDisconnected, "Server disconnected before responding.");
        }
      }
      return new PacketBuffer2(_response);
    }

    /// <summary>
    /// Uses and advances the shared sequence but registers no waiter, so RaiseDataIn stores the
    /// eventual response through its fallback branch.
    /// </summary>
    protected internal void SendNoWait(int commandId, PacketBuffer2 body) {
      SendFramedPdu(commandId, _sequence++, 0, body);
    }

    protected internal void SendWithSequence(int commandId, int status, PacketBuffer2 body) {
      SendFramedPdu(commandId, _sequence++, status, body);
    }

    /// <summary>
    /// The header fields overwrite bytes 0 to 15 of the array taken from body, so those bytes are
    /// header space and not payload. The length field is the length of the whole packet.
    /// </summary>
    protected internal void SendFramedPdu(int commandId, int sequence, int status, PacketBuffer2 body) {
      // With no body a bare 16-byte header is sent, for example enquire_link with length 16.
      byte[] packet = body != null ? body.ToArray() : new byte[16];
      CodecUtilities.WriteBigEndian(packet.Length, packet, 0, 4);
      CodecUtilities.WriteBigEndian(commandId, packet, 4, 4);
      CodecUtilities.WriteBigEndian(status, packet, 8, 4);
      CodecUtilities.WriteBigEndian(sequence, packet, 12, 4);
      string commandText = GetCommandDescription(commandId);
      string statusText = GetStatusDescription(status);
      // The outgoing trail event (direction 0) fires before SendData, so it is reported even if
      // the write fails.
      OnTrailEvent(0, packet, packet.Length, commandId, commandText, statusText, sequence);
      SendData(packet, 2);
    }

    /// <summary>
    /// Sends text as non-binary through the normal encode and split path; with SendSubmitPDU off it
    /// returns the encoded packet instead of a message id.
    /// </summary>
    public string EncodeSmsText(string text) {
      return SendMessageBytes(null, text, false, _detectCimdUdh);
    }

    /// <summary>
    /// Takes septets either unpacked from 7-bit units or as plain bytes. Each escape 27 consumes
    /// the next septet and looks it up in the extension table, and an escape in the last position
    /// is dropped.
    /// </summary>
    private static string DecodeGsm7bit(byte[] data, int offset, int length, int fillBits, bool packed) {
      byte[] septets = packed ? UnpackSeptets(data, offset, length, fillBits) : CodecUtilities.SliceBytes(data, offset, length);
      System.Text.StringBuilder text = new System.Text.StringBuilder();
      for (int i = 0; i < septets.Length; i++) {
        int code = septets[i] & 127;
        if (code == 27) {
          if (i + 1 >= septets.Length) {
            break;
          }
          i++;
          code = septets[i] & 127;
          int extended = GsmExtensionCodes[code];
          text.Append((char)(extended));
        }
        else {
          int character = GsmCharCodes[code];
          text.Append((char)(character));
        }
      }
      return text.ToString();
    }

    /// <summary>
    /// Septet count is (length * 8 - fillBits) / 7; for example 7 bytes with no fill bits give 56 /
    /// 7 = 8 septets. Septet i starts at bit fillBits + 7i of the little-endian bit stream.
    /// </summary>
    private static byte[] UnpackSeptets(byte[] data, int offset, int length, int fillBits) {
      int count = System.Math.Max(0, (length * 8 - fillBits) / 7);
      byte[] septets = new byte[count];
      for (int i = 0; i < count; i++) {
        int bit = fillBits + i * 7;
        int index = offset + bit / 8;
        int value = (data[index] & 255) >> (bit % 8);
        // The next byte is read only when the septet crosses a byte boundary: a start bit of 0 or
        // 1 leaves all 7 bits in the current byte. For i = 1 with no fill, bit 7 takes one bit
        // from byte 0 and six from byte 1.
        if (bit % 8 > 1) {
          value |= (data[index + 1] & 255) << (8 - bit % 8);
        }
        septets[i] = (byte)(value & 127);
      }
      return septets;
    }

    /// <summary>
    /// The buffer holds count * 2 bytes because each character encodes to at most two septets. An
    /// unencodable character throws. Without packing, maxBytes stops before a character that would
    /// overflow; with packing, PackSeptets applies the limit and recounts consumed.
    /// </summary>
    private static byte[] EncodeGsm7bit(string text, int start, int count, int fillBits, int maxBytes, int[] consumed, bool pack) {
      byte[] buffer = new byte[count * 2];
      int length = 0;
      int index = start;
      consumed[0] = 0;
      byte[] result;
      for (; index < text.Length && index < start + count; index++) {
        byte[] code = EncodeGsmChar(text[index]);
        if (code == null || code.Length == 0) {
          throw new MailException("Cannot encode char in 7 bits:" + text[index]);
        }
        // An escaped character is kept or dropped as a whole, so its two septets are never
        // separated.
        if (!pack && maxBytes > 0 && length + code.Length > maxBytes) {
          break;
        }
        consumed[0]++;
        Support.ArrayUtil.Copy(code, 0, buffer, length, code.Length);
        length += code.Length;
      }
      result = CodecUtilities.SliceBytes(buffer, 0, length);
      if (!pack) {
        return result;
      }
      return PackSeptets(result, fillBits, maxBytes, consumed);
    }

    /// <summary>
    /// Packs septets low-bit first after fillBits leading zero bits, so 8 septets fill 7 bytes.
    /// consumed counts characters, not septets, because the escape septet is not counted. A
    /// maxBytes of 0 or less removes the limit, and bitsUsed counts only bits in bytes already
    /// written, not the bits still held in carry.
    /// </summary>
    private static byte[] PackSeptets(byte[] septets, int fillBits, int maxBytes, int[] consumed) {
      byte[] packed = new byte[septets.Length];
      int length = 0;
      consumed[0] = 0;
      int bitLimit = maxBytes * 8 - fillBits;
      if (maxBytes <= 0) {
        bitLimit = int.MaxValue;
      }
      int bitsUsed = 0;
      int shift = fillBits;
      byte carry = 0;
      int carryBits = 0;
      for (int i = 0; i < septets.Length; i++) {
        byte septet = septets[i];
        int bitsLeft = bitLimit - bitsUsed;
        // An escape needs room for itself and its extension septet (14 bits), so an escaped
        // character is never split across parts.
        if (septet == 27) {
          if (bitsLeft < 14) {
            break;
          }
        }
        else {
          if (bitsLeft < 7) {
            break;
          }
          consumed[0]++;
        }
        // With shift 0 the septet waits in carry with 7 bits pending, and no byte is written until
        // the next septet supplies the eighth bit.
        if (shift == 0) {
          carry = septet;
          shift = 7;
          carryBits = 7;
        }
        else {
          int currentShift = shift;
          // Example with no fill: the second septet arrives with shift 7, so its lowest bit
          // becomes bit 7 of the byte holding the first septet, and its upper 6 bits move into
          // carry.
          byte value = (byte)((byte)((byte)(septet << currentShift & 255) | carry) & 255);
          packed[length] = value;
          length++;
          carry = (byte)(septet >> 8 - currentShift & 255);
          carryBits = currentShift - 1;
          shift--;
          // The first output byte holds only 8 - fillBits bits of message data, because the fill
          // bits precede it.
          if (i == 0) {
            bitsUsed += 8 - fillBits;
          }
          else {
            bitsUsed += 8;
          }
        }
      }
      // Writes the leftover carry bits as a final byte, so a septet count that is not a multiple
      // of 8 still ends in a full byte.
      if (carryBits > 0) {
        byte last = (byte)((byte)(0 | carry) & 255);
        packed[length] = last;
        length++;
      }
      return CodecUtilities.SliceBytes(packed, 0, length);
    }

    /// <summary>
    /// Replaces code points listed in the switch with the underscore sequences shown, with
    /// extension characters prefixed by "_XX"; every other character is appended unchanged before
    /// ToBytes converts the builder.
    /// </summary>
    private byte[] EncodeCimdText(string text, int start, int end) {
      TextBuilder2 builder = new TextBuilder2();
      for (int i = start; i < end; i++) {
        char character = text[i];
        int code = character;
        switch (code) {
          case 64: {
            builder.Append("_Oa");
            continue;
          }
          case 163: {
            builder.Append("_L-");
            continue;
          }
          case 165: {
            builder.Append("_Y-");
            continue;
          }
          case 232: {
            builder.Append("_e`");
            continue;
          }
          case 233: {
            builder.Append("_e'");
            continue;
          }
          case 249: {
            builder.Append("_u`");
            continue;
          }
          case 236: {
            builder.Append("_i`");
            continue;
          }
          case 242: {
            builder.Append("_o`");
            continue;
          }
          case 199: {
            builder.Append("_C,");
            continue;
          }
          case 216: {
            builder.Append("_O/");
            continue;
          }
          case 248: {
            builder.Append("_o/");
            continue;
          }
          case 197: {
            builder.Append("_A*");
            continue;
          }
          case 229: {
            builder.Append("_a*");
            continue;
          }
          case 916: {
            builder.Append("_gd");
            continue;
          }
          case 95: {
            builder.Append("_--");
            continue;
          }
          case 934: {
            builder.Append("_gf");
            continue;
          }
          case 915: {
            builder.Append("_gg");
            continue;
          }
          case 923: {
            builder.Append("_gl");
            continue;
          }
          case 937: {
            builder.Append("_go");
            continue;
          }
          case 928: {
            builder.Append("_gp");
            continue;
          }
          case 936: {
            builder.Append("_gi");
            continue;
          }
          case 931: {
            builder.Append("_gs");
            continue;
          }
          case 920: {
            builder.Append("_gt");
            continue;
          }
          case 926: {
            builder.Append("_gx");
            continue;
          }
          case 27: {
            builder.Append("_XX");
            continue;
          }
          case 198: {
            builder.Append("_AE");
            continue;
          }
          case 230: {
            builder.Append("_ae");
            continue;
          }
          case 223: {
            builder.Append("_ss");
            continue;
          }
          case 201: {
            builder.Append("_E'");
            continue;
          }
          case 34: {
            builder.Append("_qq");
            continue;
          }
          case 164: {
            builder.Append("_ox");
            continue;
          }
          case 161: {
            builder.Append("_!!");
            continue;
          }
          case 196: {
            builder.Append("_A\"");
            continue;
          }
          case 214: {
            builder.Append("_O\"");
            continue;
          }
          case 209: {
            builder.Append("_N~");
            continue;
          }
          case 220: {
            builder.Append("_U\"");
            continue;
          }
          case 167: {
            builder.Append("_so");
            continue;
          }
          case 191: {
            builder.Append("_??");
            continue;
          }
          case 228: {
            builder.Append("_a\"");
            continue;
          }
          case 246: {
            builder.Append("_o\"");
            continue;
          }
          case 241: {
            builder.Append("_n~");
            continue;
          }
          case 252: {
            builder.Append("_u\"");
            continue;
          }
          case 224: {
            builder.Append("_a`");
            continue;
          }
          case 94: {
            builder.Append("_XX_gl");
            continue;
          }
          case 123: {
            builder.Append("_XX(");
            continue;
          }
          case 124: {
            builder.Append("_XX_!!");
            continue;
          }
          case 125: {
            builder.Append("_XX)");
            continue;
          }
          case 92: {
            builder.Append("_XX/");
            continue;
          }
          case 91: {
            builder.Append("_XX<");
            continue;
          }
          case 126: {
            builder.Append("_XX=");
            continue;
          }
          case 93: {
            builder.Append("_XX>");
            continue;
          }
          case 8364: {
            builder.Append("_XXe");
            continue;
          }
        }
        builder.Append(character);
      }
      return builder.ToBytes();
    }

    /// <summary>
    /// Order of precedence: GSM 7-bit first, whatever the protocol or binary flag, then CIMD
    /// escaping for non-binary CIMD text, then UTF-16BE when _dataCoding is 8, and UTF-8 otherwise.
    /// </summary>
    private byte[] EncodeMessageText(bool binary, string text) {
      if (_useGsm7bit) {
        int[] consumed = new int[1];
        // maxBytes 0 removes the size limit, so the whole text is encoded in one piece here, and
        // splitting is done later on the text.
        return EncodeGsm7bit(text, 0, text.Length, 0, 0, consumed, _gsm7bitCompression);
      }
      if (_protocol == 1 && !binary) {
        return EncodeCimdText(text, 0, text.Length);
      }
      if (_dataCoding == 8) {
        return CodecUtilities.EncodeWithCharset(text, "UTF-16BE");
      }
      return CodecUtilities.EncodeUtf8Bytes(text);
    }

    /// <summary>
    /// Returns an empty string when the encoded text fits one part. Otherwise it returns the parts
    /// as "header,body" pairs joined by ";", each half converted by TransformBytesSegment mode 8
    /// and read as Latin-1; the header half is empty when parts carry no UDH.
    /// </summary>
    private string SplitLargeMessage(string text) {
      byte[] bytes = EncodeMessageText(false, text);
      int maxLength = _protocol == 1 ? _maxCimdSmsLength : _maxSmsLength;
      if (bytes.Length <= maxLength) {
        return "";
      }
      byte reference = (byte)NextReferenceNumber();
      Support.ObjectList parts = new Support.ObjectList();
      // CIMD always uses the in-band header; SMPP uses it only when the split method is 0.
      bool withUdh = _protocol == 1 || _splitMessageMethod == 0;
      int headerLength = withUdh ? 6 : 0;
      if (_useGsm7bit) {
        SplitGsm7bit(text, maxLength, reference, withUdh, _gsm7bitCompression, parts);
      }
      else {
        // Example: 300 bytes with a limit of 140 and a 6-byte header give a part size of 134 and
        // (300 + 133) / 134 = 3 parts of 134, 134 and 32 bytes.
        int partSize = maxLength - headerLength;
        int partCount = (bytes.Length + partSize - 1) / partSize;
        if (partCount > 255) {
          throw new MailException(ErrorMessageTooLong, "Message part count cannot be longer than 0x0FF.");
        }
        int offset = 0;
        for (int i = 0; i < partCount; i++) {
          int length = System.Math.Min(bytes.Length - offset, maxLength - headerLength);
          byte[] part = new byte[headerLength + length];
          if (headerLength > 0) {
            part[0] = 5;
            part[1] = 0;
            part[2] = 3;
            part[3] = reference;
            part[4] = (byte)partCount;
            part[5] = (byte)(i + 1);
          }
          Support.ArrayUtil.Copy(bytes, offset, part, headerLength, length);
          offset += length;
          parts.Add(part);
        }
      }
      TextBuilder2 result = new TextBuilder2();
      for (int i = 0; i < parts.Count(); i++) {
        byte[] part = (byte[])parts.GetItem(i);
        string header = CodecUtilities.DecodeLatin1Bytes(CodecUtilities.TransformBytesSegment(8, part, 0, headerLength));
        string body = CodecUtilities.DecodeLatin1Bytes(CodecUtilities.TransformBytesSegment(8, part, headerLength, part.Length - headerLength));
        result.Append(header + "," + body);
        if (i != parts.Count() - 1) {
          result.Append(";");
        }
      }
      return result.GetText();
    }

    /// <summary>
    /// Fill bits pad the 6-byte header to a septet boundary: 48 % 7 = 6, so 1 fill bit. Each pass
    /// encodes as much text as fits in maxLength - headerLength bytes and advances by the
    /// characters consumed. The total byte is written as 0 and patched once the part count is
    /// known.
    /// </summary>
    private static void SplitGsm7bit(string text, int maxLength, byte reference, bool withUdh, bool pack, Support.ObjectList parts) {
      int headerLength = withUdh ? 6 : 0;
      int fillBits = withUdh ? 7 - headerLength * 8 % 7 : 0;
      int position = 0;
      int partNumber = 1;
      while (position < text.Length) {
        int[] consumed = new int[1];
        byte[] encoded = EncodeGsm7bit(text, position, text.Length - position, fillBits, maxLength - headerLength, consumed, pack);
        position += consumed[0];
        byte[] part = new byte[headerLength + encoded.Length];
        if (headerLength > 0) {
          part[0] = 5;
          part[1] = 0;
          part[2] = 3;
          part[3] = reference;
          part[4] = 0;
          part[5] = (byte)partNumber;
        }
        partNumber++;
        Support.ArrayUtil.Copy(encoded, 0, part, headerLength, encoded.Length);
        parts.Add(part);
        if (parts.Count() > 255) {
          throw new MailException(ErrorMessageTooLong, "Message part count cannot be longer than 0x0FF.");
        }
      }
      // The total is only known after the loop, so every header's byte 4 is rewritten with the
      // final count.
      if (withUdh) {
        for (int i = 0; i < parts.Count(); i++) {
          ((byte[])parts.GetItem(i))[4] = (byte)(parts.Count() & 255);
        }
      }
    }

    /// <summary>
    /// Encodes unless raw bytes are given. It splits only when splitting is on, sending is on and
    /// the data exceeds the limit, sends each part through SendMessagePart and joins the ids with
    /// spaces. Anything else goes out in one SendSingle call, which keeps the caller's UDH
    /// detection.
    /// </summary>
    private string SendMessageBytes(byte[] data, string text, bool binary, bool detectUdh) {
      CheckProtocol(-1);
      byte[] bytes = data == null ? EncodeMessageText(binary, text) : data;
      string result = "";
      _sarTlvs = EmptyBytes.Empty;
      // CIMD binary parts use half the CIMD limit, CIMD text uses the full limit, and SMPP uses
      // _maxSmsLength either way.
      int maxLength = _protocol == 1 ? binary ? _maxCimdSmsLength / 2 : _maxCimdSmsLength : _maxSmsLength;
      if (_splitLargeMessages && _sendSubmitPdu && bytes.Length > maxLength) {
        int gsmFeatures = 0;
        // Passing 1 to BuildEsmClass sets esm_class bit 6 (value 64), so the receiver knows each
        // part starts with a header.
        if (_protocol == 0 && _splitMessageMethod == 0) {
          gsmFeatures = 1;
        }
        byte reference = (byte)NextReferenceNumber();
        bool withUdh = _protocol == 1 || _splitMessageMethod == 0;
        int headerLength = withUdh ? 6 : 0;
        // Ceiling division, for example 300 bytes with 134-byte parts give 3; the GSM 7-bit branch
        // replaces this with the real count.
        int partCount = (bytes.Length + (maxLength - headerLength) - 1) / (maxLength - headerLength);
        Support.ObjectList parts = new Support.ObjectList();
        if (_useGsm7bit) {
          // Packing and escape pairs make the byte count a poor guide for GSM text, so the count
          // of parts actually produced is used instead.
          SplitGsm7bit(text, maxLength, reference, withUdh, _gsm7bitCompression, parts);
          partCount = parts.Count();
        }
        if (partCount > 255) {
          throw new MailException(ErrorMessageTooLong, "Message part count cannot be longer than 0x0FF.");
        }
        int offset;
        // Three tag-length-value entries: tag 524 with a two-byte reference, tag 526 with a
        // one-byte part total, and tag 527 with a one-byte part number that starts at 0 and is
        // patched for each part.
        if (!withUdh) {
          ByteBuffer tlvs = new ByteBuffer();
          tlvs.Append(CodecUtilities.EncodeIntFixed(524, 2));
          tlvs.Append(CodecUtilities.EncodeIntFixed(2, 2));
          tlvs.Append(CodecUtilities.EncodeIntFixed(reference, 2));
          tlvs.Append(CodecUtilities.EncodeIntFixed(526, 2));
          tlvs.Append(CodecUtilities.EncodeIntFixed(1, 2));
          tlvs.Append(CodecUtilities.EncodeIntFixed(partCount, 1));
          tlvs.Append(CodecUtilities.EncodeIntFixed(527, 2));
          tlvs.Append(CodecUtilities.EncodeIntFixed(1, 2));
          tlvs.Append(CodecUtilities.EncodeIntFixed(0, 1));
          _sarTlvs = tlvs.ToArray();
        }
        offset = 0;
        for (int i = 0; i < partCount; i++) {
          byte[] part = null;
          if (_useGsm7bit) {
            part = (byte[])parts.GetItem(i);
          }
          else {
            int length = System.Math.Min(bytes.Length - offset, maxLength - headerLength);
            part = new byte[length + headerLength];
            if (withUdh) {
              part[0] = 5;
              part[1] = 0;
              part[2] = 3;
              part[3] = reference;
              part[4] = (byte)partCount;
              part[5] = (byte)(i + 1);
            }
            else {
              // The last byte is the tag 527 value; for the second of three parts it becomes 2.
              _sarTlvs[_sarTlvs.Length - 1] = (byte)(i + 1);
            }
            // The source offset i * (maxLength - headerLength) equals offset because every earlier
            // part was full size.
            SystemUtil.CopyBytes(bytes, i * (maxLength - headerLength), part, headerLength, part.Length - headerLength);
            offset += length;
          }
          // Each part is sent as non-binary with detection on; with UDH on SMPP, gsmFeatures marks
          // the header in esm_class.
          result += SendMessagePart(part, binary, true, gsmFeatures);
          if (i != partCount - 1) {
            result += " ";
          }
        }
        _lastMessageId = result;
      }
      else {
        result = SendSingle(bytes, binary, detectUdh);
      }
      return result;
    }

    /// <summary>
    /// The first call returns 1. The counter returns 1 to 255 and then 0, so the value always fits
    /// the one-byte header field.
    /// </summary>
    private int NextReferenceNumber() {
      lock (SyncRoot) {
        _referenceNumber++;
        if (_referenceNumber > 255) {
          _referenceNumber = 0;
        }
        return _referenceNumber;
      }
    }

    private string SendSingle(byte[] data, bool binary, bool detectUdh) {
      return SendMessagePart(data, binary, detectUdh, 0);
    }

    /// <summary>
    /// Binds only for this part when nothing is bound and sending is on, and disconnects in
    /// finally; a split send without a prior Bind therefore reconnects for every part.
    /// </summary>
    private string SendMessagePart(byte[] data, bool binary, bool detectUdh, int gsmFeatures) {
      CheckProtocol(-1);
      bool bindHere = !_bound;
      try {
        if (bindHere && _sendSubmitPdu) {
          Bind(_userId, _password);
        }
        if (_protocol == 0) {
          return SubmitSmpp(data, gsmFeatures);
        }
        else if (_protocol == 1) {
          return CimdSubmit(data, binary, detectUdh);
        }
      }
      finally {
        if (bindHere && _sendSubmitPdu) {
          Disconnect();
        }
      }
      return "";
    }

    /// <summary>
    /// Uses submit_sm (4) for one kind 0 recipient and submit_multi (33) otherwise. Depending on
    /// the flags it returns the encoded packet text, the request sequence, or the message id from
    /// the response. For submit_multi, failed destinations are reported through OnStatus and do not
    /// throw.
    /// </summary>
    private string SubmitSmpp(byte[] data, int gsmFeatures) {
      CheckProtocol(0);
      int commandId, dataCoding;
      PacketBuffer2 response;
      if (data.Length > MaxSubmitLength) {
        string message = "Message body too long: cannot be longer than " + MaxSubmitLength + ".";
        throw new MailException(ErrorMessageTooLong, message);
      }
      _pdu = new PacketBuffer2();
      _pdu.WriteCString(ServiceTypes[_serviceType]);
      _pdu.WriteUInt8(_sourceTon);
      _pdu.WriteUInt8(_sourceNpi);
      _pdu.WriteCString(GetSourceAddress());
      if (_recipients.Count() == 1 && GetRecipient(0).GetKind() == 0) {
        commandId = 4;
        _pdu.WriteUInt8(_destinationTon);
        _pdu.WriteUInt8(_destinationNpi);
        _pdu.WriteCString(GetRecipient(0).GetText());
      }
      else {
        commandId = 33;
        _pdu.WriteUInt8(_recipients.Count());
        for (int i = 0; i < _recipients.Count(); i++) {
          if (GetRecipient(i).GetKind() == 0) {
            _pdu.WriteUInt8(1);
            _pdu.WriteUInt8(_destinationTon);
            _pdu.WriteUInt8(_destinationNpi);
            _pdu.WriteCString(GetRecipient(i).GetText());
          }
          else {
            _pdu.WriteUInt8(2);
            _pdu.WriteCString(GetRecipient(i).GetText());
          }
        }
      }
      _pdu.WriteUInt8(BuildEsmClass(gsmFeatures));
      _pdu.WriteUInt8(GetProtocolId());
      _pdu.WriteUInt8(_messagePriority);
      _pdu.WriteCString(_billingIdentity);
      _pdu.WriteCString(_callbackNumber);
      // Registered delivery packs receipt, acknowledgement and notification bits; the false flag
      // after it fills the replace-if-present byte.
      _pdu.WriteByte(GetRegisteredDelivery());
      _pdu.WriteBool(false);
      dataCoding = _dataCoding;
      // Packed GSM text with default coding sets bit 32, the same bit ParseDeliverSm reads as
      // compressed.
      if (dataCoding == 0 && _useGsm7bit && _gsm7bitCompression) {
        dataCoding = (dataCoding | 32);
      }
      _pdu.WriteUInt8(dataCoding);
      // Default message id 0 precedes the length-prefixed short message body.
      _pdu.WriteUInt8(0);
      _pdu.WriteBuffer(data);
      // SAR TLVs exist only for split messages without UDH, and are appended only in split method
      // 1.
      if (_splitMessageMethod == 1 && _sarTlvs != null && _sarTlvs.Length != 0) {
        _pdu.WriteBytes(_sarTlvs);
      }
      if (_customTlv.Length > 0) {
        _pdu.WriteBytes(CodecUtilities.EncodeUtf8Bytes(CodecUtilities.TransformUtf8ToText(8, _customTlv)));
      }
      // Fills length, command id and sequence but leaves the status bytes untouched; the sequence
      // still advances although nothing is sent.
      if (!_sendSubmitPdu) {
        byte[] packet = _pdu.ToArray();
        CodecUtilities.WriteBigEndian(packet.Length, packet, 0, 4);
        CodecUtilities.WriteBigEndian(commandId, packet, 4, 4);
        CodecUtilities.WriteBigEndian(_sequence++, packet, 12, 4);
        return CodecUtilities.DecodeUtf8Bytes(CodecUtilities.TransformBytesNoFlag(8, packet));
      }
      else if (!_synchronous) {
        // The sequence is read before SendWithSequence advances it, so the returned text is the
        // number this request carries.
        int sequence = _sequence;
        SendWithSequence(commandId, 0, _pdu);
        return "" + sequence;
      }
      response = SendRequest(commandId, _pdu);
      // A zero-length response is treated as a disconnect, not as an empty message id.
      if (response.GetLength() == 0) {
        throw new MailException(ErrorDisconnected, "Server disconnected before responding.");
      }
      _lastMessageId = response.ReadString();
      if (commandId == 33) {
        {
          // Each failed entry holds a TON byte, an NPI byte, the address as a C string and a
          // 4-byte status.
          int failedCount = response.ReadByte();
          int status;
          string address;
          int i = 0;
          for (;i < failedCount; i++) {
            response.ReadByte();
            response.ReadByte();
            address = response.ReadString();
            status = response.ReadInt32();
            string message = "Message submission failed for \"" + address + "\": " + GetStatusDescription(status) + ".";
            OnStatus(ErrorServer, message);
          }
        }
      }
      return _lastMessageId;
    }

    /// <summary>
    /// Holds SyncRoot for the whole bind, send and disconnect sequence, so the temporary session is
    /// not shared with other callers.
    /// </summary>
    public string SendBinaryData(byte[] data) {
      CheckProtocol(-1);
      bool bindHere = false;
      lock (SyncRoot) {
        try {
          bindHere = !_bound;
          if (bindHere) {
            Bind(_userId, _password);
          }
          if (_protocol == 0) {
            return SendDataSm(data);
          }
          else if (_protocol == 1) {
            return CimdSendBinary(data);
          }
        }
        finally {
          if (bindHere) {
            Disconnect();
          }
        }
      }
      return "";
    }

    /// <summary>
    /// The payload travels in tag 1060, which ParseDeliverSm also reads as message text; the 65535
    /// limit matches the 16-bit TLV length of SMPP. Only the first recipient is used, and an empty
    /// list throws.
    /// </summary>
    private string SendDataSm(byte[] data) {
      if (data.Length > 65535) {
        string message = "Data body too long: cannot be longer than " + 65535 + ".";
        throw new MailException(ErrorMessageTooLong, message);
      }
      lock (SyncRoot) {
        _pdu = new PacketBuffer2();
        _pdu.WriteCString(ServiceTypes[_serviceType]);
        _pdu.WriteUInt8(_sourceTon);
        _pdu.WriteUInt8(_sourceNpi);
        _pdu.WriteCString(GetSourceAddress());
        _pdu.WriteUInt8(_destinationTon);
        _pdu.WriteUInt8(_destinationNpi);
        _pdu.WriteCString(GetRecipient(0).GetText());
        _pdu.WriteUInt8(GetEsmClass());
        _pdu.WriteByte(GetRegisteredDelivery());
        _pdu.WriteUInt8(2);
        if (_customTlv.Length > 0) {
          _pdu.WriteBytes(CodecUtilities.EncodeUtf8Bytes(CodecUtilities.TransformUtf8ToText(8, _customTlv)));
        }
        _pdu.WriteTaggedBytes(1060, data);
        PacketBuffer2 response = SendRequest(259, _pdu);
        _lastMessageId = response.ReadString();
        return _lastMessageId;
      }
    }

    /// <summary>
    /// SMPP sends query_sm (3) and reads the message id, final date, state and error code. CIMD
    /// needs an id of the form address:timestamp, split at the first colon, so "ADDR:STAMP" queries
    /// address "ADDR" with timestamp "STAMP". Both paths report through OnMessageStatus.
    /// </summary>
    public void QueryMessage(string messageId) {
      CheckProtocol(-1);
      lock (SyncRoot) {
        string finalDate = "";
        int state = 0;
        int errorCode = 0;
        if (_protocol == 0) {
          _pdu = new PacketBuffer2();
          _pdu.WriteCString(messageId);
          _pdu.WriteUInt8(_sourceTon);
          _pdu.WriteUInt8(_sourceNpi);
          _pdu.WriteCString(GetSourceAddress());
          PacketBuffer2 response = SendRequest(3, _pdu);
          messageId = response.ReadString();
          finalDate = response.ReadString();
          state = response.ReadByte();
          errorCode = response.ReadByte();
        }
        else if (_protocol == 1) {
          // The colon must exist past index 0, so an id that starts with a colon is rejected as
          // well.
          if (messageId == null || messageId.IndexOf(":", System.StringComparison.Ordinal) <= 0) {
            throw new MailException(ErrorInvalidMessageId, "Invalid CIMD2 message id. Format is <Destination address>:<Service centre time stamp>.");
          }
          CimdMessage request = new CimdMessage(4, NextCimdSequence());
          int separator = messageId.IndexOf(":", System.StringComparison.Ordinal);
          request.WriteTextParameter(21, CodecUtilities.SubstringRange(messageId, 0, separator));
          request.WriteTextParameter(CimdParamTimestamp, CodecUtilities.SubstringFrom(messageId, separator + 1));
          CimdMessage response = CimdSendAndWait(request, false);
          CheckCimdResponse(response, true);
          // Parameters the query does not use are skipped, so an unexpected order or extra
          // parameters do not derail parsing.
          while (response.HasMoreParameters()) {
            int parameter = response.ReadParameterId();
            if (parameter == CimdParamStatusCode) {
              state = response.ReadErrorCode();
            }
            else if (parameter == CimdParamStatusErrorCode) {
              errorCode = response.ReadErrorCode();
            }
            else if (parameter == CimdParamDischargeTime) {
              finalDate = response.ReadText();
            }
            else {
              response.SkipValue();
            }
          }
        }
        OnMessageStatus(messageId, state, errorCode, finalDate);
      }
    }

    /// <summary>
    /// SMPP cancel_sm names the first recipient as destination, so the recipient list must not be
    /// empty; CIMD takes the mode from the form of the id.
    /// </summary>
    public void CancelMessage(string messageId) {
      CheckProtocol(-1);
      lock (SyncRoot) {
        if (_protocol == 0) {
          _pdu = new PacketBuffer2();
          _pdu.WriteCString(ServiceTypes[_serviceType]);
          _pdu.WriteCString(messageId);
          _pdu.WriteUInt8(_sourceTon);
          _pdu.WriteUInt8(_sourceNpi);
          _pdu.WriteCString(GetSourceAddress());
          _pdu.WriteUInt8(_destinationTon);
          _pdu.WriteUInt8(_destinationNpi);
          _pdu.WriteCString(GetRecipient(0).GetText());
          SendRequest(8, _pdu);
        }
        else if (_protocol == 1) {
          CimdCancel(messageId);
        }
      }
    }

    /// <summary>
    /// Sends command 7, which GetCommandDescription labels Replace SM. It carries the id, the
    /// source address, two empty C strings, registered delivery, a false byte and the UTF-8 text.
    /// The 255 limit counts characters, not encoded bytes.
    /// </summary>
    public void SubmitSimpleMessage(string messageId, string text) {
      CheckProtocol(0);
      if (text.Length > 255) {
        string message = "Message body too long: cannot be longer than " + 255 + ".";
        throw new MailException(ErrorMessageTooLong, message);
      }
      lock (SyncRoot) {
        _pdu = new PacketBuffer2();
        _pdu.WriteCString(messageId);
        _pdu.WriteUInt8(_sourceTon);
        _pdu.WriteUInt8(_sourceNpi);
        _pdu.WriteCString(GetSourceAddress());
        _pdu.WriteCString("");
        _pdu.WriteCString("");
        _pdu.WriteByte(GetRegisteredDelivery());
        _pdu.WriteBool(false);
        _pdu.WriteBuffer(CodecUtilities.EncodeUtf8Bytes(text));
        SendRequest(7, _pdu);
      }
    }

    /// <summary>
    /// Resets timeout, host, port 2775, queued CIMD messages, encoding options and recipients;
    /// binding state and protocol keep their values.
    /// </summary>
    private void ResetProperties() {
      SetCustomData(EmptyBytes.Empty);
      SetTimeoutCount(10);
      SetHost("");
      SetPort7(2775);
      _cimdQueue.Clear();
      _useGsm7bit = false;
      _gsm7bitCompression = true;
      _binaryDataCoding = true;
      _recipients.Clear();
      _defaultEncoding = "";
    }

    /// <summary>
    /// CIMD bytes go into _cimdBuffer and are cut into frames at byte 3. SMPP bytes pass through
    /// the header and body states and each complete PDU is dispatched, so one call may complete
    /// several PDUs or only part of one.
    /// </summary>
    public override void RaiseDataIn(byte[] data, bool eol) {
      int offset = 0;
      int remaining = data.Length;
      if (_protocol == 1 && remaining > 0) { // cimd2
        offset = 0;
        while (offset < remaining) {
          _cimdBuffer.AppendByte(data[offset]);
          // The whole buffer, terminator included, forms the frame; messages that
          // HandleCimdMessage does not consume are responses and go to the queue that CimdReceive
          // reads.
          if (data[offset] == 3) {
            CimdMessage message = new CimdMessage(_cimdBuffer.ToArray());
            OnTrailEvent(1, _cimdBuffer.ToArray(), _cimdBuffer.GetLength(), message.OperationCode(), message.Description(), message.ErrorText(), message.Sequence());
            _cimdBuffer.Clear();
            if (!HandleCimdMessage(message)) {
              _cimdQueue.Enqueue(message);
            }
          }
          else if (data[offset] == 2) {
            FlushCimdOtherData();
          }
          offset++;
        }
        return;
      }
      while (remaining > 0) {
        int count = 0;
        if (_readState == 0 && remaining > 0) {
          count = System.Math.Min(_header.Length - _receivedCount, remaining);
          Support.ArrayUtil.Copy(data, offset, _header, _receivedCount, count);
          _receivedCount += count;
          offset += count;
          remaining -= count;
          if (_receivedCount == _header.Length) {
            int length = CodecUtilities.DecodeIntBigEndian(_header, 0, 4);
            // A declared length below 16 cannot hold a header; state resets and the rest of this
            // chunk is dropped.
            if (length < _header.Length) {
              _readState = 0;
              _receivedCount = 0;
              SetLastError(new MailException(ErrorServer, "SMPP protocol error: command length is invalid."));
              return;
            }
            // The first allocation is limited by the bytes on hand instead of the declared length:
            // a length of 1000 with 100 bytes remaining gives a 116-byte buffer, which later grows
            // by doubling up to 1000.
            _packet = new byte[System.Math.Min(length, _header.Length + remaining)];
            Support.ArrayUtil.Copy(_header, 0, _packet, 0, _receivedCount);
            _readState = 1;
          }
        }
        if (_readState == 1 && remaining > 0) {
          int length = CodecUtilities.DecodeIntBigEndian(_header, 0, 4);
          count = System.Math.Min(length - _receivedCount, remaining);
          if (_packet.Length < _receivedCount + count) {
            byte[] grown = new byte[System.Math.Min(length, System.Math.Max(_receivedCount + count, _packet.Length * 2))];
            Support.ArrayUtil.Copy(_packet, 0, grown, 0, _receivedCount);
            _packet = grown;
          }
          Support.ArrayUtil.Copy(data, offset, _packet, _receivedCount, count);
          _receivedCount += count;
          offset += count;
          remaining -= count;
        }
        // Reached when the declared length is exactly 16, or once the body is complete.
        if (_readState == 1 && _receivedCount == CodecUtilities.DecodeIntBigEndian(_header, 0, 4)) {
          _readState = 2;
        }
        if (_readState == 2) {
          int packetLength = CodecUtilities.DecodeIntBigEndian(_packet, 0, 4);
          _commandId = CodecUtilities.DecodeIntBigEndian(_packet, 4, 4);
          _commandStatus = CodecUtilities.DecodeIntBigEndian(_packet, 8, 4);
          int sequence = CodecUtilities.DecodeIntBigEndian(_packet, 12, 4);
          string commandText = GetCommandDescription(_commandId);
          string statusText = GetStatusDescription(_commandStatus);
          OnTrailEvent(1, _packet, packetLength, _commandId, commandText, statusText, sequence);
          try {
            // A non-zero status is only recorded as the last error, and the packet is not stored
            // as a response.
            if (_commandStatus != 0) {
              string message = "SMPP protocol error: " + GetStatusDescription(_commandStatus) + ".";
              SetLastError(new MailException(ErrorServer, message));
            }
            else {
              // A response counts only if a waiter exists, the id is the expected one and the
              // sequence is the last one issued.
              if (_waiting && _commandId == _expectedCommandId && sequence == _sequence - 1) {
                _responseSequence = sequence;
                _response = CodecUtilities.CopyBytesOrEmpty(_packet);
                SystemUtil.PulseAll(SyncRoot);
              }
              else {
                if (_commandId == 5) {
                  // MessageIn
                  int esmClass = GetEsmClass();
                  try{
                    int result = ParseDeliverSm(_packet);
                    // The response body is one zero byte, an empty message_id C string.
                    _pdu = new PacketBuffer2();
                    _pdu.WriteUInt8(0);
                    // A status set by the application takes precedence over the handler's error
                    // code, and is cleared after use.
                    if (_messageInError != 0 || result != 0) {
                      int status = _messageInError;
                      _messageInError = 0;
                      if (status == 0) {
                        status = result;
                      }
                      // -2147483643 is 5 | ResponseFlag (deliver_sm_resp), and it reuses the
                      // request's sequence as the protocol requires.
                      SendFramedPdu(-2147483643, sequence, status, _pdu);
                    }
                    else {
                      SendFramedPdu(-2147483643, sequence, 0, _pdu);
                    }
                    SetLastError(null);
                  }
                  finally {
                    ParseEsmClass(esmClass);
                  }
                }
                else {
                  if (_commandId == 21) {
                    // -2147483627 is 21 | ResponseFlag, an enquire_link_resp with a header only.
                    SendFramedPdu(-2147483627, sequence, 0, null);
                  }
                  else {
                    // Any other unmatched packet, such as the response to an asynchronous submit,
                    // is stored as the latest response without pulsing waiters.
                    _responseSequence = sequence;
                    _response = CodecUtilities.CopyBytesOrEmpty(_packet);
                  }
                }
              }
            }
          }
          catch (MailException ex) {
            SetLastError(ex);
          }
          // Resets for the next PDU; the outer loop keeps going while bytes remain in this chunk.
          _readState = 0;
          _receivedCount = 0;
        }
      }
    }

    /// <summary>
    /// Takes the whole packet, reads the fixed deliver_sm fields in order into the MessageIn
    /// fields, and picks 8-bit, UCS-2 or GSM 7-bit decoding. A user data header is stripped when
    /// the incoming esm_class sets GSM features to 1. After reading TLVs it raises OnMessageIn and
    /// returns the handler's error code.
    /// </summary>
    private int ParseDeliverSm(byte[] pdu) {
      PacketBuffer2 reader = new PacketBuffer2(pdu);
      _msgInServiceType = reader.ReadString();
      _msgInSourceTon = reader.ReadByte();
      _msgInSourceNpi = reader.ReadByte();
      _msgInSourceAddress = reader.ReadString();
      _msgInDestinationTon = reader.ReadByte();
      _msgInDestinationNpi = reader.ReadByte();
      _msgInDestinationAddress = reader.ReadString();
      _msgInEsmClass = reader.ReadByte();
      _msgInProtocolId = reader.ReadByte();
      _msgInPriority = reader.ReadByte();
      _msgInScheduledDelivery = reader.ReadString();
      _msgInValidityPeriod = reader.ReadString();
      _msgInRegisteredDelivery = reader.ReadByte();
      _msgInReplaceIfPresent = reader.ReadBool();
      _msgInDataCoding = reader.ReadByte();
      _msgInDefaultMsgId = reader.ReadByte();
      // The 8-bit test is checked before UCS-2, so a value with both bits set decodes as UTF-8;
      // DefaultEncoding can force either choice.
      bool eightBit = (4 & _msgInDataCoding) == 4 || CodecUtilities.EqualsIgnoreCase(_defaultEncoding, "8bit");
      bool ucs2 = (8 & _msgInDataCoding) == 8 || CodecUtilities.EqualsIgnoreCase(_defaultEncoding, "ucs2");
      // Packed septets are assumed only when bit 32 is set and the top bit is clear.
      bool compressed = (32 & _msgInDataCoding) == 32 && _msgInDataCoding >> 7 == 0;
      ParseEsmClass(_msgInEsmClass);
      int partNumber = 0;
      int partCount = 0;
      int reference = 0;
      byte[] message = reader.ReadLengthPrefixedBytes();
      _msgInMessage = "";
      if (_gsmFeatures == 1) {
        // message[0] is the header length, so the header plus its length byte must be shorter than
        // the message.
        if (message != null && 0 < message.Length && message[0] < message.Length) {
          int headerLength = message[0] + 1;
          // Only the concatenation element with an 8-bit reference (5, 0, 3) fills the reference,
          // total and part number.
          if (6 <= message.Length && message[0] == 5 && message[1] == 0 && message[2] == 3) {
            reference = message[3];
            partCount = message[4];
            partNumber = message[5];
          }
          if (eightBit) {
            _msgInMessage = CodecUtilities.DecodeUtf8Range(message, headerLength, message.Length - headerLength);
          }
          else if (ucs2) {
            _msgInMessage = CodecUtilities.DecodeBytesRangeWithCharset(message, headerLength, message.Length - headerLength, "UTF-16BE");
          }
          else {
            // Fill bits align the text to a septet boundary after the header: 6 header bytes give
            // 48 % 7 = 6 and 1 fill bit, while 7 bytes give 56 % 7 = 0, so (7 - 0) % 7 = 0.
            _msgInMessage = DecodeGsm7bit(message, headerLength, message.Length - headerLength, (7 - headerLength * 8 % 7) % 7, compressed);
          }
        }
      }
      else {
        if (eightBit) {
          _msgInMessage = CodecUtilities.DecodeUtf8Range(message, 0, message.Length);
        }
        else if (ucs2) {
          _msgInMessage = CodecUtilities.DecodeBytesRangeWithCharset(message, 0, message.Length, "UTF-16BE");
        }
        else {
          _msgInMessage = DecodeGsm7bit(message, 0, message.Length, 0, compressed);
        }
      }
      // TLV tag and length are 16-bit. The payload tag replaces the text only when the short
      // message decoded empty, and the reference and part tags override values from a header.
      while (reader.HasMoreData()) {
        short tag = reader.ReadInt16();
        short length = reader.ReadInt16();
        if (_msgInMessage.Length == 0 && tag == 1060) {
          _msgInMessage = CodecUtilities.DecodeUtf8Bytes(reader.ReadBytes(length));
        }
        else if (tag == 30) {
          _msgInReceiptedMessageId = CodecUtilities.DecodeUtf8Bytes(reader.ReadBytes(length));
        }
        else if (tag == 524) {
          reference = reader.ReadInt16();
        }
        else if (tag == 527) {
          partNumber = reader.ReadByte();
        }
        else if (tag == 526) {
          partCount = reader.ReadByte();
        }
        else {
          reader.SkipBytes(length);
        }
      }
      // The one-element array lets the event handler return a status that becomes the
      // deliver_sm_resp status.
      int[] errorCode = new int[1];
      if (MessageInHandler != null) {
        errorCode[0] = 0;
      }
      OnMessageIn(_msgInSourceAddress, _msgInScheduledDelivery, _msgInValidityPeriod, _msgInMessage, partNumber, partCount, reference, _msgInDestinationAddress, errorCode);
      return errorCode[0];
    }

    public override void RaiseConnectionStatus(string connectionEvent, int statusCode, string description, string extra) {
      if (_events != null) {
        _events.FireConnectionStatus(connectionEvent, statusCode, description);
      }
    }

    /// <summary>
    /// Fires only when bound, so the base class's socket-level connect does not raise it; Bind
    /// calls it after setting _bound.
    /// </summary>
    public override void RaiseConnected(int statusCode, string description) {
      if (_events != null) {
        if (_bound) {
          _events.FireConnected(statusCode, description);
        }
      }
    }

    /// <summary>
    /// Clears _bound on any disconnect, so the next send binds again.
    /// </summary>
    public override void RaiseDisconnected(int statusCode, string description) {
      _bound = false;
      if (_events != null) {
        _events.FireDisconnected(statusCode, description);
      }
    }

    public override void RaiseReadyToSend() {
      if (_events != null) {
        _events.FireReadyToSend();
      }
    }

    public override void OnStatus(int errorCode, string description) {
      if (_events != null) {
        _events.FireError(errorCode, description);
      }
    }

    public virtual void OnTrailEvent(int direction, byte[] pdu, int length, int commandId, string commandDescription, string statusDescription, int sequence) {
      if (_events != null) {
        _events.FirePITrail(direction, pdu, length, commandId, commandDescription, statusDescription, sequence);
      }
    }

    public virtual void OnMessageIn(string sourceAddress, string scheduledDelivery, string validityPeriod, string message, int partNumber, int partCount, int reference, string destinationAddress, int[] errorCode) {
      if (_events != null) {
        _events.FireMessageIn(sourceAddress, scheduledDelivery, validityPeriod, message, partNumber, partCount, reference, destinationAddress, errorCode);
      }
    }

    public virtual void OnMessageStatus(string messageId, int state, int errorCode, string finalDate) {
      if (_events != null) {
        _events.FireMessageStatus(messageId, state, errorCode, finalDate);
      }
    }

    /// <summary>
    /// With a banner configured it blocks until those Latin-1 bytes appear in the receive buffer.
    /// It then drops stale queued messages and sends login with user id, password and sub-address.
    /// </summary>
    private void CimdLogin() {
      CheckProtocol(1);
      if (_waitForBanner != null && _waitForBanner.Length > 0) {
        UpdateWaitStart();
        while (_cimdBuffer.Find(CodecUtilities.EncodeLatin1Bytes(_waitForBanner)) < 0) {
          WaitRemaining();
        }
      }
      _cimdQueue.Clear();
      CimdMessage request = new CimdMessage(1, NextCimdSequence()); // cimd2 login command
      request.WriteTextParameter(10, _userId);
      request.WriteTextParameter(11, _password);
      request.WriteNumberParameter(12, _subAddress);
      CheckCimdResponse(CimdSendAndWait(request, false), true);
    }

    /// <summary>
    /// CheckLastError runs first, so an error recorded on the receive path, such as a nack,
    /// surfaces before the response is examined.
    /// </summary>
    private void CheckCimdResponse(CimdMessage response, bool checkError) {
      CheckLastError();
      if (response == null) {
        throw new MailException(ErrorServer, "No response from server.");
      }
      if (checkError && response.HasError()) {
        throw new MailException(ErrorServer, response.ErrorCode() + ": " + response.ErrorText());
      }
    }

    /// <summary>
    /// Disconnects are ignored while waiting, so a server that closes at once yields a null
    /// response and no error.
    /// </summary>
    private void CimdLogout() {
      // cimd2 logout command
      CheckProtocol(1);
      CimdMessage response = CimdSendCommand(2, true);
      if (response != null) {
        CheckCimdResponse(response, true);
      }
    }

    private void CimdAlive() {
      CheckProtocol(1); // cimd2
      CheckCimdResponse(CimdSendCommand(CimdOpAlive, false), true);
    }

    /// <summary>
    /// Writes source, kind 0 recipients, protocol id, priority, billing, callback and status-report
    /// request. It then moves an optional header into its own parameter and writes the body as
    /// binary or text. Its return is like SubmitSmpp: packet text, sequence, or trimmed
    /// address:timestamp ids.
    /// </summary>
    private string CimdSubmit(byte[] data, bool binary, bool detectUdh) {
      CheckProtocol(1);
      CimdMessage request = new CimdMessage(3, NextCimdSequence()); // cimd2 message submission command
      if (GetSourceAddress() != null && GetSourceAddress().Length > 0) {
        request.WriteTextParameter(23, GetSourceAddress());
      }
      for (int i = 0; i < _recipients.Count(); i++) {
        if (GetRecipient(i).GetKind() == 0) {
          request.WriteTextParameter(21, GetRecipient(i).GetText());
        }
      }
      request.WriteNumberParameter(52, GetProtocolId());
      AddPriorityParameter(request);
      AddBillingParameter(request);
      AddCallbackParameter(request);
      request.WriteNumberParameter(CimdParamStatusReportRequest, _statusReportRequest);
      byte[] body = null;
      bool hasUdh = false;
      // Walks header elements, each an id byte, a length byte and data, and accepts only when the
      // walk lands exactly on the declared length. For 05 00 03 r n i the position goes 1, 2, 6
      // and back to 5, which equals data[0].
      if (detectUdh && data.Length > data[0] && data[0] > 0) {
        int position = 1;
        while (position < data[0]) {
          position ++;
          position += data[position] + 1;
        }
        position--;
        hasUdh = position >= 2 && position == data[0];
      }
      if (hasUdh && data.Length > data[0]) {
        byte[] header = new byte[data[0] + 1];
        SystemUtil.CopyBytes(data, 0, header, 0, header.Length);
        body = new byte[data.Length - header.Length];
        SystemUtil.CopyBytes(data, header.Length, body, 0, body.Length);
        request.WriteParameter(32, CodecUtilities.TransformBytesNoFlag(8, header));
        // Finds element id 0 and writes the more-messages parameter as 1 when its last two bytes
        // are equal, and 0 otherwise.
        for (int i = 1; i < header.Length; i += header[i + 1] + 1, i++) {
          if (header[i] == 0) {
            request.WriteNumberParameter(CimdParamMoreMessages, header[i + 3] == header[i + 4] ? 1 : 0);
            break;
          }
        }
      }
      else {
        body = data;
      }
      // A non-zero coding is sent explicitly, and the binary or text choice then comes from
      // BinaryDataCoding instead of the caller.
      if (_dataCoding != 0) {
        request.WriteNumberParameter(CimdParamDataCodingScheme, _dataCoding);
        binary = _binaryDataCoding;
      }
      if (binary) {
        request.WriteParameter(CimdParamUserDataBinary, CodecUtilities.TransformBytesNoFlag(8, body));
      }
      else {
        request.WriteParameter(33, body);
      }
      if (_customTlv.Length > 0) {
        request.WriteBytes(CodecUtilities.EncodeUtf8Bytes(CodecUtilities.TransformUtf8ToText(8, _customTlv)));
      }
      if (!_sendSubmitPdu) {
        return CodecUtilities.DecodeUtf8Bytes(CodecUtilities.TransformBytesNoFlag(8, request.ToArray()));
      }
      else if (!_synchronous) {
        int sequence = request.Sequence();
        CimdSend(request);
        return "" + sequence;
      }
      CimdMessage response = CimdSendAndWait(request, false);
      CheckCimdResponse(response, false);
      _lastMessageId = "";
      // Each address followed by a timestamp adds "address:timestamp " to the id, an address
      // followed by an error code is reported through OnStatus, and a top-level error code throws.
      while (response.HasMoreParameters()) {
        int parameter = response.ReadParameterId();
        if (parameter == 21) {
          string address = response.ReadText();
          parameter = response.ReadParameterId();
          if (parameter == CimdParamErrorCode) {
            string message = "Message submission failed for \"" + address + "\": " + CimdMessage.LookupErrorText(response.ReadErrorCode()) + ".";
            OnStatus(ErrorServer, message);
          }
          else if (parameter == CimdParamTimestamp) {
            _lastMessageId = _lastMessageId + address + ":" + response.ReadText() + " ";
          }
          else {
            response.SkipValue();
          }
        }
        else {
          if (parameter == CimdParamErrorCode) {
            throw new MailException(ErrorServer, response.ErrorCode() + ": " + response.ErrorText());
          }
          response.SkipValue();
        }
      }
      if (_lastMessageId.Length > 0) {
       _lastMessageId = _lastMessageId.Trim();
      }
      return _lastMessageId;
    }

    /// <summary>
    /// Three characters or fewer go in the short billing parameter, longer values in the long one;
    /// empty writes nothing.
    /// </summary>
    private void AddBillingParameter(CimdMessage request) {
      if (GetBillingIdentity() == null || GetBillingIdentity().Length <= 0) {
        return;
      }
      if (GetBillingIdentity().Length <= 3) {
        request.WriteTextParameter(CimdParamBillingShort, GetBillingIdentity());
      }
      else {
        request.WriteTextParameter(CimdParamBillingLong, GetBillingIdentity());
      }
    }

    /// <summary>
    /// Same split as billing: up to three characters use the short callback parameter.
    /// </summary>
    private void AddCallbackParameter(CimdMessage request) {
      if (GetCallbackNumber() == null || GetCallbackNumber().Length <= 0) {
        return;
      }
      if (GetCallbackNumber().Length <= 3) {
        request.WriteTextParameter(CimdParamCallbackShort, GetCallbackNumber());
      }
      else {
        request.WriteTextParameter(51, GetCallbackNumber());
      }
    }

    /// <summary>
    /// Maps low to 9, high to 3 and urgent to 1; normal (1) writes no priority parameter.
    /// </summary>
    private void AddPriorityParameter(CimdMessage request) {
      switch (GetMessagePriority()) {
      default:
        break;
      case 0:
        request.WriteNumberParameter(67, 9);
        break;
      case 2:
        request.WriteNumberParameter(67, 3);
        break;
      case 3:
        request.WriteNumberParameter(67, 1);
        break;
      }
    }

    /// <summary>
    /// Forces data coding 245 and synchronous mode for one send; the finally block restores both
    /// even when the send throws.
    /// </summary>
    private string CimdSendBinary(byte[] data) {
      int dataCoding = _dataCoding;
      bool synchronous = _synchronous;
      try {
        _dataCoding = 245;
        _synchronous = true;
        return SendSingle(data, true, true);
      }
      finally {
        _dataCoding = dataCoding;
        _synchronous = synchronous;
      }
    }

    /// <summary>
    /// With no id it uses cancel mode 1, with an address:timestamp id mode 2 plus both parts, and
    /// otherwise mode 0 with the id as address.
    /// </summary>
    private void CimdCancel(string messageId) {
      CimdMessage request = new CimdMessage(6, NextCimdSequence());
      if (messageId == null || messageId.Length <= 0) {
        request.WriteNumberParameter(CimdParamCancelMode, 1);
      }
      else if (messageId.IndexOf(":", System.StringComparison.Ordinal) > 0) {
        request.WriteNumberParameter(CimdParamCancelMode, 2);
        int separator = messageId.IndexOf(":", System.StringComparison.Ordinal);
        request.WriteTextParameter(21, CodecUtilities.SubstringRange(messageId, 0, separator));
        request.WriteTextParameter(CimdParamTimestamp, CodecUtilities.SubstringFrom(messageId, separator + 1));
      }
      else {
        request.WriteNumberParameter(CimdParamCancelMode, 0);
        request.WriteTextParameter(21, messageId);
      }
      CheckCimdResponse(CimdSendAndWait(request, false), true);
    }

    /// <summary>
    /// Logout (operation 2) ignores a disconnect while waiting, so raw logout calls do not throw
    /// when the server closes.
    /// </summary>
    private byte[] CimdSendRaw(int operation, byte[] body) {
      CimdMessage request = new CimdMessage(operation, NextCimdSequence());
      if (body != null) {
        request.WriteRaw(body);
      }
      if (_synchronous) {
        CimdMessage response = CimdSendAndWait(request, operation == 2);
        if (response != null) {
          return response.ToArray();
        }
      }
      else {
        CimdSend(request);
      }
      return EmptyBytes.Empty;
    }

    private CimdMessage CimdSendCommand(int operation, bool ignoreDisconnect) {
      return CimdSendAndWait(new CimdMessage(operation, NextCimdSequence()), ignoreDisconnect);
    }

    /// <summary>
    /// Sends first and then takes queued messages until one answers this request. Other messages,
    /// such as deliveries arriving in between, go to HandleCimdMessage. The finally block clears
    /// _waiting and pulses waiters, and the result is null when a disconnect was ignored.
    /// </summary>
    private CimdMessage CimdSendAndWait(CimdMessage request, bool ignoreDisconnect) {
      _waiting = true;
      CimdMessage response = null;
      ResetSession();
      CimdSend(request);
      lock (SyncRoot) {
        try{
          while (_waiting) {
            response = CimdReceive(ignoreDisconnect);
            if (response != null) {
              if (request.IsResponseTo(response)) {
                break;
              }
              HandleCimdMessage(response);
            }
          }
        }
        finally {
          _waiting = false;
          SystemUtil.PulseAll(SyncRoot);
        }
      }
      return response;
    }

    /// <summary>
    /// The checksum must be written before ToArray so the frame includes it; stray received bytes
    /// are flushed to the trail first.
    /// </summary>
    private void CimdSend(CimdMessage message) {
      message.WriteChecksum();
      byte[] packet = message.ToArray();
      FlushCimdOtherData();
      OnTrailEvent(0, packet, packet.Length, message.OperationCode(), message.Description(), message.ErrorText(), message.Sequence());
      SendData(packet, 2);
    }

    /// <summary>
    /// Bytes before the first start byte 2 are reported as "Other Data" and removed; nothing
    /// happens when the buffer already starts with 2 or holds one byte or none.
    /// </summary>
    private void FlushCimdOtherData() {
      if (_cimdBuffer.GetLength() > 1 && _cimdBuffer.GetByte(0) != 2) {
        int end = 0;
        for (; end < _cimdBuffer.GetLength(); end++) {
          if (_cimdBuffer.GetByte(end) == 2) {
            break;
          }
        }
        OnTrailEvent(1, _cimdBuffer.Slice(0, end), end, -1, "Other Data", "", -1);
        _cimdBuffer.RemoveRange(0, end);
      }
    }

    /// <summary>
    /// Waits under SyncRoot until a message is queued, then removes and returns the oldest. A
    /// disconnect returns null when ignored and throws otherwise.
    /// </summary>
    private CimdMessage CimdReceive(bool ignoreDisconnect) {
      lock (SyncRoot) {
        while (_cimdQueue.Count() == 0) {
          WaitRemaining();
          if (!IsConnected2()) {
            if (ignoreDisconnect) {
              _waiting = false;
              return null;
            }
            else {
              throw new MailException(ErrorDisconnected, "Server disconnected before responding.");
            }
          }
        }
        try {
          return (CimdMessage)_cimdQueue.GetItem(0);
        }
        finally {
          _cimdQueue.RemoveAt(0);
        }
      }
    }

    /// <summary>
    /// Returns true when the message was handled here. Error (98) and nack (99) record an error and
    /// end the wait, deliveries (20) and status reports (23) raise events and are answered, and
    /// alive (40) is answered. Anything else returns false so RaiseDataIn queues it.
    /// </summary>
    private bool HandleCimdMessage(CimdMessage message) {
      CimdMessage reply = null;
      switch (message.OperationCode()) {
        case 98: {
          _waiting = false;
          SetLastError(new MailException(ErrorServer, message.ErrorCode() + ": " + message.ErrorText()));
        }
        break;
        case 99: {
          _waiting = false;
          SetLastError(new MailException(ErrorServer, "Nack error: " + message.ReadText()));
        }
        break;
        case 20: {
          int reference = 0;
          int partCount = 0;
          int partNumber = 0;
          _msgInDataCoding = 0;
          byte[] binaryData = null;
          int[] errorCode;
          while (message.HasMoreParameters()) {
            int parameter = message.ReadParameterId();
            if (parameter == 21) {
              _msgInDestinationAddress = message.ReadText();
            }
            else if (parameter == 23) {
              _msgInSourceAddress = message.ReadText();
            }
            else if (parameter == CimdParamTimestamp) {
              _msgInTimestamp = message.ReadText();
            }
            else if (parameter == 32) {
              byte[] header = message.ReadBinary();
              // Reads the last three header bytes when the fourth-last is 3, the length byte of a
              // 3-byte element.
              if (header != null && 6 <= header.Length && header[header.Length - 4] == 3) {
                partNumber = header[header.Length - 3];
                partCount = header[header.Length - 2];
                reference = header[header.Length - 1];
              }
            }
            else if (parameter == 33) {
              _msgInMessage = message.ReadText();
            }
            else if (parameter == CimdParamUserDataBinary) {
              binaryData = message.ReadBinary();
            }
            else if (parameter == 52) {
              _msgInProtocolId = (byte)(message.ReadErrorCode());
            }
            else if (parameter == CimdParamDataCodingScheme) {
              _msgInDataCoding = (byte)(message.ReadErrorCode());
            }
            else {
              message.SkipValue();
            }
          }
          if (binaryData != null) {
            // Coding 8 decodes the binary data as UTF-16, anything else as UTF-8.
            if (_msgInDataCoding == 8) {
              _msgInMessage = CodecUtilities.DecodeBytesCharsetChecked(binaryData, "UTF-16");
            }
            else {
              _msgInMessage = CodecUtilities.DecodeUtf8Bytes(binaryData);
            }
          }
          errorCode = new int[1];
          OnMessageIn(_msgInSourceAddress, "", "", _msgInMessage, reference, partCount, partNumber, _msgInDestinationAddress, errorCode);
          reply = message.CreateResponse();
          // As with SMPP, the application's status takes precedence and is cleared; a non-zero
          // value is added to the reply as an error code.
          if (_messageInError != 0 || errorCode[0] != 0) {
            int status = _messageInError;
            _messageInError = 0;
            if (status == 0) {
              status = errorCode[0];
            }
            reply.WriteNumberParameter(CimdParamErrorCode, status);
          }
          CimdSend(reply);
        }
        break;
        case 23: {
          string dischargeTime = "";
          int state = 0;
          int statusError = 0;
          string messageId = "";
          while (message.HasMoreParameters()) {
            int parameter = message.ReadParameterId();
            if (parameter == 21) {
              // Each address starts a new space-separated entry and a timestamp joins it with a
              // colon, giving the same id form that CimdSubmit returns.
              messageId = messageId + " " + message.ReadText();
            }
            else if (parameter == CimdParamTimestamp) {
              messageId = messageId + ":" + message.ReadText();
            }
            else if (parameter == CimdParamStatusCode) {
              state = message.ReadErrorCode();
            }
            else if (parameter == CimdParamStatusErrorCode) {
              statusError = message.ReadErrorCode();
            }
            else if (parameter == CimdParamDischargeTime) {
              dischargeTime = message.ReadText();
            }
            else {
              message.SkipValue();
            }
          }
          OnMessageStatus(messageId.Trim(), state, statusError, dischargeTime);
          reply = message.CreateResponse();
          if (_messageInError != 0) {
            reply.WriteNumberParameter(CimdParamErrorCode, _messageInError);
            _messageInError = 0;
          }
          CimdSend(reply);
        }
        break;
        case 40: {
          reply = message.CreateResponse();
          CimdSend(reply);
        }
        break;
        default: {
          return false;
        }
      }
      return true;
    }

    /// <summary>
    /// Returns odd numbers from 1 to 255 from the shared counter, resetting it above 128: 1 gives
    /// 1, 128 gives 255, and the next call restarts at 1.
    /// </summary>
    private int NextCimdSequence() {
      if (_sequence > 128 || _sequence < 1) {
        _sequence = 1;
      }
      return _sequence++ * 2 - 1;
    }

    /// <summary>
    /// Throws for a protocol outside -1 to 1, and when required is 0 or 1, for any other active
    /// protocol; -1 accepts any valid protocol.
    /// </summary>
    private void CheckProtocol(int required) {
      if (_protocol < -1 || _protocol >= 2) {
        throw new MailException(ErrorInvalidProtocol, "Invalid protocol.");
      }
      if (required == -1) {
        return;
      }
      if (_protocol != required) {
        throw new MailException(ErrorInvalidProtocol, "This feature is not supported for current protocol.");
      }
    }

    private int GetEsmClass() {
      return BuildEsmClass(0);
    }

    /// <summary>
    /// Bits 0-1 hold the mode, bits 2 and 5 the type, bits 3-4 the ANSI features and bits 6-7 the
    /// GSM features. Example: mode 3, type 1, ANSI 0 and GSM 1 give 3 | 4 | 0 | 64 = 71. A positive
    /// argument overrides the stored GSM features.
    /// </summary>
    private int BuildEsmClass(int gsmFeatures) {
      int features = gsmFeatures > 0 ? gsmFeatures : _gsmFeatures;
      return (_messageMode | MessageTypeFlags[_messageType] | _ansiFeatures << 3 | features << 6);
    }

    /// <summary>
    /// Inverse of BuildEsmClass; a type value that matches no flag leaves _messageType unchanged.
    /// </summary>
    private void ParseEsmClass(int esmClass) {
      _gsmFeatures = (esmClass & 192) >> 6;
      _ansiFeatures = (esmClass & AnsiFeaturesMask) >> 3;
      int type = esmClass & MessageTypeMask;
      for (int i = 0; i < MessageTypeFlags.Length; i++) {
        if (type == MessageTypeFlags[i]) {
          _messageType = i;
          break;
        }
      }
      _messageMode = (esmClass & 3);
    }

    /// <summary>
    /// Example: receipt 1, acknowledgement 2 and notification on give 1 | 8 | 16 = 25.
    /// </summary>
    private byte GetRegisteredDelivery() {
      return (byte)((byte)(_mcReceipt & 3) | (byte)((_smeAcknowledgement & 3) << 2) | (byte)((_intermediateNotification ? 1 : 0) << 4));
    }

    /// <summary>
    /// Codes missing from the switch return the generic text, so a trail event always has a
    /// description.
    /// </summary>
    private string GetStatusDescription(int status) {
      switch (status) {
        case 0: {
          return "no error";
        }
        case 1: {
          return "message length is invalid";
        }
        case 2: {
          return "command length is invalid";
        }
        case 3: {
          return "command id is invalid";
        }
        case 4: {
          return "invalid bind status";
        }
        case 5: {
          return "already bound";
        }
        case 6: {
          return "invalid priority value";
        }
        case 7: {
          return "invalid registered delivery value";
        }
        case 8: {
          return "MC error (system unavailable)";
        }
        case 10: {
          return "invalid source address";
        }
        case 11: {
          return "invalid destination address";
        }
        case 12: {
          return "invalid message id";
        }
        case 13: {
          return "bind operation failed";
        }
        case 14: {
          return "invalid password";
        }
        case 15: {
          return "invalid user id";
        }
        case 17: {
          return "cancel operation failed";
        }
        case 19: {
          return "replace operation failed";
        }
        case 20: {
          return "message queue full";
        }
        case 21: {
          return "invalid service type";
        }
        case 51: {
          return "invalid number of recipients";
        }
        case 52: {
          return "invalid distribution list name";
        }
        case 64: {
          return "invalid recipient type";
        }
        case 66: {
          return "submit with replace option invalid";
        }
        case 67: {
          return "invalid esm class";
        }
        case 68: {
          return "cannot submit to distribution list";
        }
        case 69: {
          return "submit operation failed";
        }
        case 72: {
          return "invalid source TON (Type Of Number)";
        }
        case 73: {
          return "invalid source NPI (Numbering Plan Indicator)";
        }
        case 80: {
          return "invalid destination TON (Type Of Number)";
        }
        case 81: {
          return "invalid destination NPI (Numbering Plan Indicator)";
        }
        case 83: {
          return "invalid system type";
        }
        case 84: {
          return "invalid replace if present value";
        }
        case 85: {
          return "invalid number of messages";
        }
        case 88: {
          return "message throttled (exceeded message limit)";
        }
        case 97: {
          return "invalid scheduled delivery value";
        }
        case 98: {
          return "invalid expiration date";
        }
        case 99: {
          return "invalid message id";
        }
        case 100: {
          return "receiver temporary application error (retry message)";
        }
        case 101: {
          return "receiver permanent application error (do not retry message)";
        }
        case 102: {
          return "receiver reject errpr (message rejected)";
        }
        case 103: {
          return "query operation failed";
        }
        case 192: {
          return "error in TLV options";
        }
        case 193: {
          return "TLV not allowed for this PDU";
        }
        case 194: {
          return "invalid TLV length";
        }
        case 195: {
          return "missing an expected TLV";
        }
        case 196: {
          return "invalid TLV value";
        }
        case 254: {
          return "delivery failure";
        }
        case 255: {
          return "unknown error";
        }
        case 256: {
          return "unauthorized use of service type";
        }
        case 257: {
          return "operation prohibited due to use";
        }
        case 258: {
          return "service type unavailable";
        }
        case 259: {
          return "service type denied due to use";
        }
        case 260: {
          return "invalid data coding scheme";
        }
        case 261: {
          return "invalid source address sub unit";
        }
        case 262: {
          return "invalid destination address sub unit";
        }
        case 263: {
          return "invalid broadcast frequency interval";
        }
        case 264: {
          return "invalid broadcast alias name";
        }
        case 265: {
          return "invalid broadcast area format";
        }
        case 266: {
          return "invalid number of broadcast areas";
        }
        case 267: {
          return "invalid broadcast content type";
        }
        case 268: {
          return "invalid broadcast message class";
        }
        case 269: {
          return "broadcast operation failed";
        }
        case 270: {
          return "query broadcast operation failed";
        }
        case 271: {
          return "cancel broadcast operation failed";
        }
      }
      return "no error description available";
    }

    /// <summary>
    /// The response bit is stripped before lookup and " Response" appended after, so -2147483643
    /// becomes "Deliver SM Response".
    /// </summary>
    private string GetCommandDescription(int commandId) {
      string description = "";
      bool isResponse = (commandId & ResponseFlag) == ResponseFlag;
      if (isResponse) {
        commandId &= int.MaxValue;
      }
      switch (commandId) {
        case 0: {
          description = DescNoOperation;
        }
        break;
        case 1: {
          description = DescBindReceiver;
        }
        break;
        case 2: {
          description = DescBindTransmitter;
        }
        break;
        case 3: {
          description = DescQuerySm;
        }
        break;
        case 4: {
          description = DescSubmitSm;
        }
        break;
        case 5: {
          description = DescDeliverSm;
        }
        break;
        case 6: {
          description = DescUnbind;
        }
        break;
        case 7: {
          description = DescReplaceSm;
        }
        break;
        case 8: {
          description = DescCancelSm;
        }
        break;
        case 9: {
          description = DescBindTransceiver;
        }
        break;
        case 21: {
          description = DescEnquireLink;
        }
        break;
        case 33: {
          description = DescSubmitMulti;
        }
        break;
        case 259: {
          description = DescDataSm;
        }
        break;
        default: {
          description = "Unrecognized command";
        }
        break;
      }
      if (isResponse) {
        description = (description + " Response");
      }
      return description;
    }
  }
}
