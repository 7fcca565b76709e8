/*
 * Declares contracts only: callback interfaces through which components report connection,
 * transfer, protocol and SSL activity, plus service, buffer, stream and provider interfaces, one
 * enum and one delegate, with no method bodies. Many event interfaces extend ISslEvents, so an
 * implementer must also supply its two SSL callbacks. The provider interfaces are built up by
 * inheritance from IProviderHost, IProviderHolder, IBufferProvider and IKeyProvider, and several
 * of them return BigNumber values. IConfigurationBag hands out an IStreamHandler through Attach
 * and Current, and IStreamHandler takes an IStreamFilter through SetFilter. Many callbacks take
 * array parameters; because arrays are reference types, an implementer that writes into an element
 * changes data the caller still holds after the call returns.
 */
namespace Asn1Codec { internal interface IConfigurationBag { object Payload(); void ReplaceSocket(object socket); string Label(); void SetLocalHost(string localHost); int Priority(); void SetLocalPort(int localPort); string Host(); void SetRemoteHost(string remoteHost); int Port(); void SetRemotePort(int remotePort); bool IsEnabled(); bool IsSecure(); void SetFlowPaused(bool paused); bool IsActive(); void SetBlocking(bool blocking); long Offset(); void SetBandwidthLimit(long limit); bool HasData(); void SetAckEnabled(bool enabled); bool IsReady(); void SetForceClose(bool forceClose); bool IsVisible(); void SetIPv6(bool useIPv6); int Length(); void SetIPVersion(int version); bool IsChecked(); void SetWriteBlocked(bool blocked); int Mode(); void SetBufferSize(int size); bool IsLocked(); void SetReadOnly(bool readOnly); bool IsDirty(); void SetLingerEnabled(bool enabled); int Flags(); void SetLingerTime(int seconds); bool IsHidden(); void SetOutOfBandInline(bool oobInline); bool IsRequired(); void SetDebug(bool debug); bool IsTrusted(); void SetKeepAlive(bool keepAlive); int Size(); void SetKeepAliveTime(int time); int Timeout(); void SetKeepAliveInterval(int interval); int RetryCount(); void SetRecvBufferSizeHint(int size); int MaxRetries(); void SetSendBufferSize(int size); byte[] Buffer(); void SetDelimiter(byte[] delimiter); int Position(); void SetSendLimit(int limit); bool IsReadOnly(); void SetAutoReconnect(bool reconnect); bool IsDefault(); void SetFlushRequested(bool requested); bool IsExpired(); void SetKeepBlocking(bool keepBlocking); bool IsSigned(); void SetCloseOnError(bool close); bool IsCompressed(); void SetInitialDataReceived(bool received); void Reset2(); void Configure(bool enable); void Negotiate(bool first, bool second); void Append(byte[] data); void WriteRange(byte[] data, int offset, int count); void WriteFrameRange(byte[] data, int offset, int count, int flags); int GetTotal(); void Write(byte[] data); void Flush(); void Attach(IStreamHandler handler); IStreamHandler Current(); void Close(); void Push(MailException error); void Pop(MailException error); void Send(byte[] data, bool flush); void Enqueue(MailException error); void Commit(); void WriteFrame(int type, byte[] data); }
/// <summary>
/// Has a single void method taking a numeric code and a message, so an implementer can pass nothing
/// back to the caller except by throwing.
/// </summary>
public interface IErrorReporter { void Report(int code, string message); }
/// <summary>
/// FireError here has the same signature as the FireError on most event interfaces below, so in C#
/// one public method on a class implementing several of them satisfies all of them at once.
/// </summary>
public interface IErrorEvents { void FireError(int errorCode, string description); }
/// <summary>
/// Because it extends ISslEvents, an implementer also supplies FireSSLStatus and
/// FireSSLServerAuthentication. FireRedirect passes a bool array, so a value the implementer writes
/// into it is visible to the caller afterwards. FireTransfer carries the transferred bytes together
/// with a running count and a percentage.
/// </summary>
public interface IFeedReaderEvents : ISslEvents { void FireConnected(int statusCode, string description); void FireConnectionStatus(string connectionEvent, int statusCode, string description); void FireDisconnected(int statusCode, string description); void FireHeader(string @field, string value); void FireRedirect(string location, bool[] accept); void FireSetCookie(string name, string value, string expires, string domain, string path, bool secure); void FireStatus(string HTTPVersion, int statusCode, string description); void FireLog(int logLevel, string message, string logType); void FireStartTransfer(int direction); void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text); void FireEndTransfer(int direction); void FireError(int errorCode, string description); void FireOPMLHeader(string @field, string value); void FireOPMLOutline(int level, string text, string typeName, string title, string URL, string XMLURL, string HTMLURL, string created, string description, string otherAttrs); }
/// <summary>
/// WriteChunk and WriteBlock share the same buffer, offset and count signature, so callers must
/// pick the right one by name. Deliver passes a bool array named handled that the implementer can
/// write into for the caller to read back.
/// </summary>
public interface IDataSink : ISslEvents { void WriteChunk(byte[] buffer, int offset, int count); void WriteBlock(byte[] buffer, int offset, int count); void Finish(); void Abort(); void Notify(int code, string message); void Deliver(byte[] data, string name, string type, string encoding, bool[] handled); }
/// <summary>
/// Its single getter returns a BigNumber; IProviderHolder and ICompositeProvider both inherit it.
/// </summary>
internal interface IKeyProvider { BigNumber GetKey(); }
/// <summary>
/// Numbering starts at 1 with no member for 0, so a field of this type left at its default holds 0,
/// which matches no named value. Because values are stored and compared as these numbers,
/// renumbering a member changes what any saved or passed-in number means.
/// </summary>
public enum BlockCipherMode { CBC = 1, ECB = 2, OFB = 3, CFB = 4, CTS = 5, CTR = 6, XTS = 7 }
/// <summary>
/// Fetch and Search take arrays (flags, results) that an implementer can fill for the caller to
/// read after the call. Store and Move each take a trailing bool that selects behaviour, and Login
/// takes the user name and password as plain strings.
/// </summary>
public interface IMailCommands { void SendFile(byte[] data, string name, long size, int mode); void Fetch(string[] items, bool[] flags); void SetFlags(int index, bool[] flags); void SetMode(int mode); void Respond(int code, string text); void Select(string mailbox); void Examine(string mailbox); void Store(string mailbox, string flags, string value, bool add); void Delete(string mailbox); void Search(string criteria, string[] results); void Create(string mailbox); void Remove(string mailbox); void Rename(string mailbox); void Copy(string source, string destination); void Move(string source, string destination, string flags, bool expunge); void Login(string user, string password); }
/// <summary>
/// ReportTransfer passes a bool array named cancel that the implementer can write into, which the
/// caller can read back. ReportProgress reports progress as a 64-bit byte count plus an int
/// percentage.
/// </summary>
public interface ITransferEvents { void ReportTransfer(string name, int direction, int status, string message, bool[] cancel); void ReportProgress(string name, long bytesTransferred, int percentDone); }
/// <summary>
/// All three methods take a numeric code and a message; only ReportResult adds a separate detail
/// string.
/// </summary>
public interface IStatusEvents { void ReportStatus(int code, string message); void ReportWarning(int code, string message); void ReportResult(int code, string message, string detail); }
/// <summary>
/// Besides the two inherited SSL callbacks, it has three members; FirePITrail takes an int
/// direction and the text of the exchanged message.
/// </summary>
public interface IPiEvents : ISslEvents { void FireConnectionStatus(string connectionEvent, int statusCode, string description); void FireError(int errorCode, string description); void FirePITrail(int direction, string message); }
/// <summary>
/// Its three getters each return a BigNumber; an instance is obtained through
/// IProviderHost.GetProviders.
/// </summary>
internal interface IProviderSource { BigNumber GetPrimary(); BigNumber GetSecondary(); BigNumber GetFallback(); }
/// <summary>
/// Each of its three callbacks takes a connection id first, which separates it from ISslEvents,
/// whose callbacks have no id. FireSSLConnectionRequest passes four arrays for certificate store
/// type, store, password and subject, which an implementer can fill so the caller reads the chosen
/// values back.
/// </summary>
public interface ISslConnectionEvents { void FireSSLClientAuthentication(string connectionId, byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept); void FireSSLStatus(string connectionId, string message); void FireSSLConnectionRequest(string connectionId, string supportedCipherSuites, string supportedSignatureAlgs, int[] certStoreType, string[] certStore, string[] certPassword, string[] certSubject); }
/// <summary>
/// Adds to the inherited connection callbacks; all of its members except the last six (OpenStore
/// through RenewKey) take a connection id first. Most members pass int status and string reason
/// arrays, and some pass output arrays, so results travel back to the caller through array elements
/// rather than return values.
/// </summary>
public interface ISslSessionEvents : ISslConnectionEvents { void RequestChallenge(string connectionId, int code, string challenge); void SendChallenge(string connectionId, int code, string challenge, string response); void RespondChallenge(string connectionId, int code, string response); void ListCerts(string connectionId, string store, string subject, string[] certs); void VerifyCert(string connectionId, string subject, string issuer, bool valid, int[] status, string[] reason); void ValidateChain(string connectionId, string subject, bool valid, int[] status, string[] reason); void BuildChain(string connectionId, string subject, string issuer, bool complete, string[] chain, string[] issuers, int[] status, string[] reason); void CheckRevocation(string connectionId, string serialNumber, bool revoked, int[] status, string[] reason); void ReadCert(string connectionId, string path, bool hasKey, int[] status, string[] reason); void WriteCert(string connectionId, string path, long size, bool overwrite, string[] data, int[] status, string[] reason); void ExportKey(string connectionId, string keyName, bool includePrivate, string[] data, int[] status, string[] reason); void ImportKey(string connectionId, string keyName, bool includePrivate, string[] data, int[] status, string[] reason); void SignData(string connectionId, string data, string algorithm, bool detached, int[] status, string[] signature); void EncryptData(string connectionId, string data, long size, bool compress, bool armor, bool sign, string[] output, int[] status, string[] reason); void DecryptData(string connectionId, string data, int mode, string algorithm, string key, string[] output, string[] signer, bool[] verified); void OpenStore(string storeName); void CloseStore(string storeName); void ListKeys(string storeName, int keyType, bool[] more); void CreateKey(string keyName, string algorithm, int keyLength); void DeleteKey(string storeName, string keyName, int keyType, long keyId, byte[] keyData); void RenewKey(string storeName, string keyName, int keyType, int keyLength, string algorithm); }
/// <summary>
/// Its FireTransfer adds a trailing bool EOL, so its signature differs from the four-parameter
/// FireTransfer on other interfaces, and one method cannot serve both. FireGroupList passes the
/// first and last article numbers as longs.
/// </summary>
public interface INewsEvents : ISslEvents { void FireConnectionStatus(string connectionEvent, int statusCode, string description); void FireGroupList(string group, long firstArticle, long lastArticle, bool canPost); void FireGroupOverview(long articleNumber, string subject, string from, string articleDate, string messageId, string references, long articleSize, long articleLines, string otherHeaders); void FireGroupSearch(long articleNumber, string header); void FireHeader(string @field, string value); void FirePITrail(int direction, string message); void FireStartTransfer(int direction); void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text, bool EOL); void FireEndTransfer(int direction); void FireError(int errorCode, string description); }
/// <summary>
/// WriteStream passes the data with a name and an explicit length; Drain takes no arguments.
/// </summary>
public interface IStreamEvents { void WriteStream(byte[] data, string name, int length); void ReportEvent(int code, string message); void Drain(); }
/// <summary>
/// LogWarning differs from the others by taking a source string first, and SetLogLevel is the only
/// setter among its members.
/// </summary>
public interface ILogEvents { void LogInfo(int level, string message); void LogWarning(string source, int level, string message); void LogError(int code, string message); void LogDebug(int level, string message); void SetLogLevel(int level); }
/// <summary>
/// SetValue and GetValue work through object, so value types are boxed on the way in and must be
/// cast on the way out; GetKind reports the kind as an int.
/// </summary>
public interface IValueHolder { void SetValue(object value); object GetValue(); string GetName(); int GetKind(); }
/// <summary>
/// It does not extend ISslEvents. FireEvalEntity passes a string array named value that the
/// implementer can write into for the caller to read back, and FireStartElement and FireEndElement
/// each carry an isEmpty flag.
/// </summary>
public interface IXmlContentEvents { void FireCharacters(string text); void FireComment(string text); void FireEndElement(string nameSpace, string element, string QName, bool isEmpty); void FireEndPrefixMapping(string prefix); void FireError(int errorCode, string description); void FireEvalEntity(string entity, string[] value); void FireIgnorableWhitespace(string text); void FireMeta(string text); void FirePI(string text); void FireSpecialSection(string sectionId, string text); void FireStartElement(string nameSpace, string element, string QName, bool isEmpty); void FireStartPrefixMapping(string prefix, string URI); void FireXML(string text); }
/// <summary>
/// Internal; FireResponse reports a request id with the response source, status text and an int
/// response time.
/// </summary>
internal interface IResponseEvents { void FireError(int errorCode, string description); void FireResponse(int requestId, string responseSource, string responseStatus, int responseTime); }
/// <summary>
/// Its FireTransfer has no byte array of data, unlike the FireTransfer on IHttpStreamEvents, so one
/// method cannot satisfy both.
/// </summary>
public interface IHttpDownloadEvents : ISslEvents { void FireConnected(int statusCode, string description); void FireConnectionStatus(string connectionEvent, int statusCode, string description); void FireDisconnected(int statusCode, string description); void FireHeader(string @field, string value); void FireRedirect(string location, bool[] accept); void FireSetCookie(string name, string value, string expires, string domain, string path, bool secure); void FireStatus(string HTTPVersion, int statusCode, string description); void FireStartTransfer(int direction); void FireTransfer(int direction, long bytesTransferred, int percentDone); void FireEndTransfer(int direction); void FireError(int errorCode, string description); void FireLog(int logLevel, string message, string logType); }
/// <summary>
/// GetProviders returns an IProviderSource; IProviderAggregate and IExtendedProviderHost both build
/// on this interface.
/// </summary>
internal interface IProviderHost { IProviderSource GetProviders(); }
/// <summary>
/// Besides the inherited SSL callbacks, FireExpand reports one address per call, alongside the
/// usual status, trail and transfer callbacks.
/// </summary>
public interface IExpandEvents : ISslEvents { void FireConnectionStatus(string connectionEvent, int statusCode, string description); void FireExpand(string address); void FirePITrail(int direction, string message); void FireStartTransfer(int direction); void FireTransfer(int direction, long bytesTransferred, int percentDone); void FireEndTransfer(int direction); void FireError(int errorCode, string description); }
/// <summary>
/// Since IProviderHolder already inherits AsymmetricKey, IBufferProvider and IKeyProvider, listing
/// them here adds no members and an implementer supplies each inherited member once; this interface
/// adds six BigNumber getters on top of IProviderHolder's set.
/// </summary>
internal interface ICompositeProvider : IProviderHolder, AsymmetricKey, IBufferProvider, IKeyProvider { BigNumber GetKeyStore(); BigNumber GetCertStore(); BigNumber GetSigner(); BigNumber GetEncryptor(); BigNumber GetDecryptor(); BigNumber GetHasher(); }
/// <summary>
/// FireDo, FireDont, FireWill and FireWont each take only an int option code, FireSubOption passes
/// raw bytes, and FireReadyToSend takes no arguments.
/// </summary>
public interface ITelnetEvents : ISslEvents { void FireCommand(int commandCode); void FireConnected(int statusCode, string description); void FireConnectionStatus(string connectionEvent, int statusCode, string description); void FireDataIn(byte[] text); void FireDisconnected(int statusCode, string description); void FireDo(int optionCode); void FireDont(int optionCode); void FireError(int errorCode, string description); void FireReadyToSend(); void FireSubOption(byte[] subOption); void FireWill(int optionCode); void FireWont(int optionCode); }
/// <summary>
/// Only two members: an error callback and FireProgress, which takes just an int percentage.
/// </summary>
public interface IProgressReporter { void FireError(int errorCode, string description); void FireProgress(int percentDone); }
/// <summary>
/// FireMessageIn passes an int array named responseErrorCode that the implementer can write into
/// for the caller to read. Its FirePITrail carries raw PDU bytes and command fields, so it is a
/// different overload from the string-based FirePITrail on other interfaces.
/// </summary>
public interface ISmsEvents : ISslEvents { void FireConnectionStatus(string connectionEvent, int statusCode, string description); void FireConnected(int statusCode, string description); void FireDisconnected(int statusCode, string description); void FireReadyToSend(); void FireError(int errorCode, string description); void FireMessageIn(string sourceAddress, string scheduleDeliveryTime, string validityPeriod, string message, int messagePart, int messagePartCount, int messagePartReference, string destinationAddress, int[] responseErrorCode); void FireMessageStatus(string messageId, int messageState, int messageError, string finalDate); void FirePITrail(int direction, byte[] PDU, int commandLength, int commandId, string commandDescription, string commandStatus, int sequenceNumber); }
/// <summary>
/// FireEntity, FireEntry and FireProperty are the members not shared with the HTTP-style callbacks;
/// FireProperty carries a bool nullable flag.
/// </summary>
public interface IFeedEntryEvents : ISslEvents { void FireEntity(string name); void FireEntry(string id, string title, string summary, string ETag); void FireProperty(string name, string typeName, bool nullable); void FireConnected(int statusCode, string description); void FireDisconnected(int statusCode, string description); void FireEndTransfer(int direction); void FireError(int errorCode, string description); void FireHeader(string @field, string value); void FireSetCookie(string name, string value, string expires, string domain, string path, bool secure); void FireStartTransfer(int direction); void FireStatus(string HTTPVersion, int statusCode, string description); void FireLog(int logLevel, string message, string logType); void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text); }
/// <summary>
/// FireDataIn passes an int data format, the bytes, and a bool EOM flag. FireRedirect passes a bool
/// array the implementer can write into for the caller to read.
/// </summary>
public interface IDataReceiveEvents : ISslEvents { void FireConnected(int statusCode, string description); void FireConnectionStatus(string connectionEvent, int statusCode, string description); void FireDataIn(int dataFormat, byte[] text, bool EOM); void FireDisconnected(int statusCode, string description); void FireError(int errorCode, string description); void FireHeader(string @field, string value); void FireReadyToSend(); void FireRedirect(string location, bool[] accept); void FireSetCookie(string name, string value, string expires, string domain, string path, bool secure); void FireLog(int logLevel, string message, string logType); }
/// <summary>
/// FireDirList passes content length and dates as strings, unlike IDirectoryListingEvents, whose
/// FireDirList passes the size as a long.
/// </summary>
public interface IDavEvents : ISslEvents { void FireConnected(int statusCode, string description); void FireConnectionStatus(string connectionEvent, int statusCode, string description); void FireDisconnected(int statusCode, string description); void FireHeader(string @field, string value); void FireRedirect(string location, bool[] accept); void FireSetCookie(string name, string value, string expires, string domain, string path, bool secure); void FireStatus(string HTTPVersion, int statusCode, string description); void FireLog(int logLevel, string message, string logType); void FireDirList(string resourceURI, string displayName, string contentLanguage, string contentLength, string contentType, string lastModified); void FireResourceProperties(string resourceURI, string resourceProperties); void FireStartTransfer(int direction); void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text); void FireEndTransfer(int direction); void FireError(int errorCode, string description); }
/// <summary>
/// Combines IProviderHost with AsymmetricKey and IBufferProvider, so an implementer supplies
/// GetProviders and GetBuffer plus whatever AsymmetricKey declares, in addition to GetHandle.
/// </summary>
internal interface IProviderAggregate : IProviderHost, AsymmetricKey, IBufferProvider { BigNumber GetHandle(); }
/// <summary>
/// Internal. Its writer methods cover int, bool, long, string and byte ranges; Register takes a
/// ZipEntryData, and Start, Stop and Close take no arguments.
/// </summary>
internal interface ICommandBuffer { void WriteInt(int value); void WriteFlag(bool value); void Register(ZipEntryData entry); void Start(); void SetEnabled(bool enabled); void WriteBytes(byte[] buffer, int offset, int count); void SetCount(int count); void Stop(); void Close(); void WriteText(string text); void WriteLong(long value); }
/// <summary>
/// It declares both FireUploadProgress with just a percentage and FireTransfer with a byte count, a
/// percentage and data.
/// </summary>
public interface IUploadEvents : ISslEvents { void FireConnected(int statusCode, string description); void FireConnectionStatus(string connectionEvent, int statusCode, string description); void FireDisconnected(int statusCode, string description); void FireHeader(string @field, string value); void FireRedirect(string location, bool[] accept); void FireSetCookie(string name, string value, string expires, string domain, string path, bool secure); void FireUploadProgress(int percentDone); void FireStatus(string HTTPVersion, int statusCode, string description); void FireStartTransfer(int direction); void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text); void FireEndTransfer(int direction); void FireError(int errorCode, string description); void FireLog(int logLevel, string message, string logType); }
/// <summary>
/// Its FireStartTransfer, FireTransfer and FireEndTransfer take file and user details, so their
/// signatures differ from the one-int transfer callbacks elsewhere. FireStartTransfer passes a
/// filename string array and an accept bool array, and FireTransfer a cancel bool array, which the
/// implementer can write into for the caller to read.
/// </summary>
public interface IChatEvents : ISslEvents { void FireConnectionStatus(string connectionEvent, int statusCode, string description); void FireConnected(int statusCode, string description); void FireDisconnected(int statusCode, string description); void FireReadyToSend(); void FireError(int errorCode, string description); void FirePITrail(int direction, string pi); void FireMessageIn(string messageId, string from, string domain, string resource, int messageType, string subject, string messageThread, string messageText, string messageHTML, string other); void FirePresence(string user, string domain, string resource, int availability, string status); void FireSubscriptionRequest(string from, string domain, bool[] accept); void FireIQ(string iq, string id, string from, string iqType, bool[] ignore); void FireSync(); void FireBuddyUpdate(int buddyIdx); void FireStartTransfer(int direction, string fileId, string user, string domain, string resource, string[] filename, string datetime, long size, bool[] accept); void FireTransfer(int direction, string fileId, string filename, long bytesTransferred, int percentDone, byte[] text, bool[] cancel); void FireEndTransfer(int direction, string fileId, string filename, bool success); }
/// <summary>
/// Extends IJsonEvents, so an implementer supplies its eight callbacks plus ParseArray, which
/// passes an index and a string array.
/// </summary>
public interface IJsonArrayEvents : IJsonEvents { void ParseArray(int index, string[] values); }
/// <summary>
/// ReportAccess passes a bool array named allow that the implementer can write into for the caller
/// to read. ReportAttributes and ReportSize pass size and time as strings rather than numbers.
/// </summary>
public interface IFileSystemEvents : ISslEvents { void ReportFileInfo(int code, string info); void ReportFileError(string path, int code, string message); void ReportDirectory(int code, string path); void ReportCount(int count); void ReportPath(int code, string path); void ReportLink(string path, string target); void ReportAccess(string path, bool[] allow); void ReportAttributes(string path, string name, string size, string time, string permissions, bool isDir); void ReportSize(string path, int code, string size); void ReportDelete(string path); void ReportRename(string path); void ReportCreate(string path); void ReportChange(string path); void ReportStatusCode(int code); void ReportBlock(int direction, long bytesTransferred, int percentDone, byte[] data); }
/// <summary>
/// FireEventDetails and FireFreeBusy are the members not shared with the general HTTP callbacks;
/// the remaining members match theirs by signature.
/// </summary>
public interface ICalendarEvents : ISslEvents { void FireEventDetails(string resourceURI, string responseStatus, string ETag, string calendarData); void FireFreeBusy(string busyType, string busyRange); void FireConnected(int statusCode, string description); void FireConnectionStatus(string connectionEvent, int statusCode, string description); void FireDisconnected(int statusCode, string description); void FireHeader(string @field, string value); void FireRedirect(string location, bool[] accept); void FireSetCookie(string name, string value, string expires, string domain, string path, bool secure); void FireStatus(string HTTPVersion, int statusCode, string description); void FireStartTransfer(int direction); void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text); void FireEndTransfer(int direction); void FireError(int errorCode, string description); void FireLog(int logLevel, string message, string logType); }
/// <summary>
/// Internal; HandlePacket passes the data array together with a separate length, so the byte count
/// to use comes from that parameter and can differ from the array's own size.
/// </summary>
internal interface IPacketHandler { void HandlePacket(int type, int flags, byte[] data, int length, string source); void HandleMessage(int code, string message); void HandleClose(); }
/// <summary>
/// Holds the same twelve members, with the same signatures, as IHttpRequestEvents, so one class can
/// implement both with one set of methods, though neither type converts to the other.
/// </summary>
public interface IHttpStreamEvents : ISslEvents { void FireConnected(int statusCode, string description); void FireConnectionStatus(string connectionEvent, int statusCode, string description); void FireDisconnected(int statusCode, string description); void FireEndTransfer(int direction); void FireError(int errorCode, string description); void FireHeader(string @field, string value); void FireLog(int logLevel, string message, string logType); void FireRedirect(string location, bool[] accept); void FireSetCookie(string name, string value, string expires, string domain, string path, bool secure); void FireStatus(string HTTPVersion, int statusCode, string description); void FireStartTransfer(int direction); void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text); }
/// <summary>
/// FireDirList passes isDir as a bool and fileSize as a long, unlike the string-based FireDirList
/// on IDavEvents.
/// </summary>
public interface IDirectoryListingEvents : ISslEvents { void FireConnectionStatus(string connectionEvent, int statusCode, string description); void FireDirList(string dirEntry, string fileName, bool isDir, long fileSize, string fileTime); void FirePITrail(int direction, string message); void FireStartTransfer(int direction); void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text); void FireEndTransfer(int direction); void FireError(int errorCode, string description); }
/// <summary>
/// SetHeaders takes seven parameters: a name, three ints, and type, encoding and value strings.
/// </summary>
public interface IServerResponseHandler { void SetResponse(int code, string text); void SetStatus(int code, int subCode, string text); void SetHeaders(string name, int code, int length, int flags, string type, string encoding, string value); }
/// <summary>
/// Its base list names CryptoKey and IConnectionProvider as well as IBufferProvider, so all three
/// must be interfaces; GetStore returns an EcPoint.
/// </summary>
internal interface ICertificateStoreProvider : CryptoKey, IBufferProvider, IConnectionProvider { EcPoint GetStore(); }
/// <summary>
/// It does not extend ISslEvents. FireCertList reports whether a private key is present, and
/// FireCertChain reports int trust status and trust info.
/// </summary>
public interface ICertificateEvents { void FireCertChain(byte[] certEncoded, string certSubject, string certIssuer, string certSerialNumber, int trustStatus, int trustInfo); void FireCertList(byte[] certEncoded, string certSubject, string certIssuer, string certSerialNumber, bool hasPrivateKey); void FireKeyList(string keyContainer, int keyType, string algId, int keyLen); void FireError(int errorCode, string description); void FireStoreList(string certStore); void FireLog(int logLevel, string message, string logType); }
/// <summary>
/// SetFilters takes a string array and a bool array side by side. ValidateRequest passes an accept
/// array and SetAllowed an allowed array, either of which the implementer can write into for the
/// caller to read back.
/// </summary>
public interface IMessageSink { void SendData(byte[] data, string name, long size, int mode); void SetFilters(string[] filters, bool[] enabled); void ValidateRequest(string name, int code, int flags, string value, bool[] accept); void SetAllowed(int index, bool[] allowed); void SetDepth(int depth); }
/// <summary>
/// Holds the same twelve members as IHttpStreamEvents, declared in a different order; member order
/// has no effect on implementation or calls.
/// </summary>
public interface IHttpRequestEvents : ISslEvents { void FireConnected(int statusCode, string description); void FireConnectionStatus(string connectionEvent, int statusCode, string description); void FireDisconnected(int statusCode, string description); void FireEndTransfer(int direction); void FireError(int errorCode, string description); void FireHeader(string @field, string value); void FireLog(int logLevel, string message, string logType); void FireRedirect(string location, bool[] accept); void FireSetCookie(string name, string value, string expires, string domain, string path, bool secure); void FireStartTransfer(int direction); void FireStatus(string HTTPVersion, int statusCode, string description); void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text); }
/// <summary>
/// Its two methods take the same parameter lists as FireOPMLHeader and FireOPMLOutline on
/// IFeedReaderEvents, but under different names, so one method cannot implement both.
/// </summary>
public interface IContactEvents { void OnOpmlHeader(string name, string value); void OnOpmlOutline(int level, string text, string typeName, string title, string url, string xmlUrl, string htmlUrl, string created, string description, string otherAttrs); }
/// <summary>
/// ReadBytes returns an int while the writers return nothing. WriteRange takes start and end on top
/// of offset and count, and PushFilter takes a MailException.
/// </summary>
internal interface IStreamFilter { int ReadBytes(byte[] buffer, int offset, int count); void WriteRange(byte[] buffer, int offset, int count, int start, int end); void WriteAll(byte[] data); void PushFilter(MailException error); void Finish(); void SetEndOfStream(bool endOfStream); void Reset(); }
/// <summary>
/// Its four members have the same signatures as the matching members of IHttpStreamEvents and
/// IDavEvents, so a class implementing one of those can also implement this with no new methods.
/// </summary>
public interface ITransferNotifier { void FireError(int errorCode, string description); void FireStartTransfer(int direction); void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text); void FireEndTransfer(int direction); }
/// <summary>
/// WriteBuffer and Append both take a whole byte array with no offset or count, and SetText pairs
/// an int code with a string.
/// </summary>
public interface IBufferSink { void WriteBuffer(byte[] data); void Append(byte[] data); void SetText(int code, string text); }
/// <summary>
/// Its FireTransfer passes the data as a string rather than a byte array. FireIdleInfo passes a
/// bool array named cancel that the implementer can write into for the caller to read.
/// </summary>
public interface IMailEvents : ISslEvents { void FireConnectionStatus(string connectionEvent, int statusCode, string description); void FireHeader(string @field, string value); void FireMailboxACL(string mailbox, string user, string rights); void FireMailboxList(string mailbox, string separator, string flags); void FireMessageInfo(string messageId, string subject, string messageDate, string from, string flags, long size); void FireMessagePart(string partId, long size, string contentType, string filename, string contentEncoding, string parameters, string multipartMode, string contentId, string contentDisposition); void FirePITrail(int direction, string message); void FireStartTransfer(int direction); void FireTransfer(int direction, long bytesTransferred, int percentDone, string text); void FireEndTransfer(int direction); void FireError(int errorCode, string description); void FireIdleInfo(string message, bool[] cancel); }
/// <summary>
/// Declares the same six members with the same signatures as IFileTransferEvents; its FireTransfer
/// carries no data bytes.
/// </summary>
public interface ITransferStatusEvents : ISslEvents { void FireConnectionStatus(string connectionEvent, int statusCode, string description); void FireError(int errorCode, string description); void FirePITrail(int direction, string message); void FireStartTransfer(int direction); void FireTransfer(int direction, long bytesTransferred, int percentDone); void FireEndTransfer(int direction); }
/// <summary>
/// SendRecord passes byte arrays for key and value along with an offset and length; AddRecord takes
/// seven parameters.
/// </summary>
public interface IRecordEvents { void SetRecord(int index, string value); void AddRecord(int type, string name, string value, bool enabled, string data, string host, string extra); void SetTtl(int index, int ttl); void SendRecord(byte[] key, string name, byte[] value, string type, int offset, int length); }
/// <summary>
/// GoUp and GoHome take no arguments, unlike IFileCommands.GoToParent, which takes a path.
/// </summary>
public interface IPathOperations { void CreateDirectory(string path); void DeleteDirectory(string path); void DeleteFile(string path); void ChangeDirectory(string path); void GoUp(); void GoHome(); void ReportMessage(int code, string message); }
/// <summary>
/// Internal; Write appends a byte range, ReadAll returns a byte array, and GetLength returns a
/// long.
/// </summary>
internal interface IBufferedStream { void Write(byte[] buffer, int offset, int count); byte[] ReadAll(); long GetLength(); }
/// <summary>
/// Internal; its one member returns an int id.
/// </summary>
internal interface IIdentityProvider { int GetId(); }
/// <summary>
/// It does not extend ISslEvents. FireDataIn passes each datagram with its source address and port.
/// </summary>
public interface IUdpEvents { void FireDataIn(byte[] datagram, string sourceAddress, int sourcePort); void FireError(int errorCode, string description); void FireReadyToSend(); }
/// <summary>
/// Almost every member takes a connection id first; FireConnectionRequest instead passes address
/// and port with an accept bool array the implementer can write into. Its FireError, taking an id,
/// does not match IErrorEvents.FireError.
/// </summary>
public interface ISslMultiConnectionEvents : ISslConnectionEvents { void FireConnected(string connectionId, int statusCode, string description); void FireConnectionRequest(string address, int port, bool[] accept); void FireDataIn(string connectionId, byte[] text, bool EOL); void FireDisconnected(string connectionId, int statusCode, string description); void FireError(string connectionId, int errorCode, string description); void FireReadyToSend(string connectionId); }
/// <summary>
/// Internal; FireHop and FireHopResolved both identify the hop by an int hop number.
/// </summary>
internal interface ITraceRouteEvents { void FireError(int errorCode, string description); void FireHop(int hopNumber, string hostAddress, int duration); void FireHopResolved(int hopNumber, int statusCode, string hopHostName); }
/// <summary>
/// Its one method sends a byte range given by buffer, offset and count.
/// </summary>
public interface IByteSink { void Send(byte[] buffer, int offset, int count); }
/// <summary>
/// Its four callbacks recur with the same signatures in many of the event interfaces here, so one
/// set of methods can serve all of them.
/// </summary>
public interface IConnectionEvents { void FireConnected(int statusCode, string description); void FireConnectionStatus(string connectionEvent, int statusCode, string description); void FireDisconnected(int statusCode, string description); void FireError(int errorCode, string description); }
/// <summary>
/// Internal; its single getter returns a byte array. Several provider interfaces here list it as a
/// base.
/// </summary>
internal interface IBufferProvider { byte[] GetBuffer(); }
/// <summary>
/// Seek takes a long offset and an int origin and returns void, unlike System.IO.Stream.Seek, which
/// takes SeekOrigin and returns the new position.
/// </summary>
internal interface ISeekable { void Seek(long offset, int origin); }
/// <summary>
/// Extends IDisposable, so an instance works in a using statement. ConnectAsync takes the same
/// parameters as Connect except the final extra string, and returns void, so callers get no Task to
/// await. Several Open methods return EnvelopeOptions, and GetTimeout is absent while SetTimeout
/// takes an IntPtr.
/// </summary>
internal interface IProtocolSession : System.IDisposable { void Connect(string host, int port, int timeout, int flags, Certificate2 certificate, EnvelopeOptions options, Support.ObjectList items, string user, int mode, string password, string extra); void SetHandler(CertificateManager handler); void SetName(string name); EnvelopeOptions OpenChannel(string name); EnvelopeOptions OpenWithData(string name, byte[] data); EnvelopeOptions OpenNamed(string name, string type); byte[] ReadData(string name); Certificate2[] GetMessages(string name); System.IntPtr GetHandle(); int GetCount(); string GetPath(string name); bool HasItem(string name); string GetToken(string name); AsymmetricKey GetSession(string name); string Hash(string algorithm, byte[] data); CryptoKey GetCipher(string algorithm, byte[] key); void WriteData(byte[] data, string name, string type, int mode); void ConnectAsync(string host, int port, int timeout, int flags, Certificate2 certificate, EnvelopeOptions options, Support.ObjectList items, string user, int mode, string password); void SendFrame(int type, byte[] data, string name); void Disconnect(); void SetTimeout(System.IntPtr value); string FormatLine(byte[] data, int offset, int count, int width, string separator); System.Collections.Hashtable GetOptions(); }
/// <summary>
/// GetDescriptiveProps returns a string array, and GetShouldSerialize returns a bool.
/// </summary>
public interface IDescriptiveProperties { string[] GetDescriptiveProps(); bool GetShouldSerialize(); }
/// <summary>
/// Internal; IsBusy takes a name while IsOpen takes none, and Rewind, Truncate and Sync take no
/// arguments.
/// </summary>
internal interface IConnectionBuffer { void SetBlocking(bool blocking); void WriteSegment(byte[] buffer, int offset, int count); void SetMaxSize(int size); void Rewind(); void Truncate(); void Prepare(string name); bool IsBusy(string name); void Sync(); bool IsOpen(); }
/// <summary>
/// SetPosition takes a long and an int origin, the same shape as ISeekable.Seek.
/// </summary>
internal interface IPositionReporter { void SetPosition(long position, int origin); }
/// <summary>
/// Its one method returns a long position.
/// </summary>
internal interface ILengthProvider { long GetPosition(); }
/// <summary>
/// ObjectTransform maps one object to another. In the interface, ReportPayload and ReportChunk each
/// take a data array plus a bool last flag, and only ReportNotice adds a source string.
/// </summary>
internal delegate object ObjectTransform(object o); public interface IErrorAndDataEvents { void ReportFault(int code, string message); void ReportNotice(string source, int code, string message); void ReportWarn(int code, string message); void ReportInfo(int code, string message); void ReportPayload(byte[] data, bool last); void ReportChunk(byte[] data, bool last); }
/// <summary>
/// Through System.Security.Cryptography.ICryptoTransform an implementer also supplies
/// TransformBlock, TransformFinalBlock, the block size properties, CanTransformMultipleBlocks,
/// CanReuseTransform and Dispose, in addition to Update and Finish, which returns a byte array.
/// </summary>
internal interface IBlockTransform : System.Security.Cryptography.ICryptoTransform, System.IDisposable { byte[] Finish(); void Update(byte[] data); }
/// <summary>
/// Combines IProviderHost with CryptoKey and IBufferProvider, so an implementer supplies
/// GetProviders, GetBuffer and CryptoKey's members, plus GetMainProvider, which returns a
/// BigNumber.
/// </summary>
internal interface IExtendedProviderHost : IProviderHost, CryptoKey, IBufferProvider { BigNumber GetMainProvider(); }
/// <summary>
/// FireReturnURL passes responseHeaders and responseBody string arrays, and FireLaunchBrowser
/// passes URL and command string arrays; an implementer can write into each for the caller to read
/// back.
/// </summary>
public interface IOAuthEvents : ISslEvents { void FireReturnURL(string URLPath, string queryString, string[] responseHeaders, string[] responseBody); void FireLaunchBrowser(string[] URL, string[] command); void FireConnected(int statusCode, string description); void FireConnectionStatus(string connectionEvent, int statusCode, string description); void FireDisconnected(int statusCode, string description); void FireEndTransfer(int direction); void FireError(int errorCode, string description); void FireHeader(string @field, string value); void FireRedirect(string location, bool[] accept); void FireSetCookie(string name, string value, string expires, string domain, string path, bool secure); void FireStatus(string HTTPVersion, int statusCode, string description); void FireLog(int logLevel, string message, string logType); void FireStartTransfer(int direction); void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text); }
/// <summary>
/// It does not extend ISslEvents; instead it declares its own SSL callbacks that add remote address
/// and port, so they cannot be served by the ISslEvents methods. FirePacketIn passes both parsed
/// fields and the raw packet bytes.
/// </summary>
public interface ISyslogEvents { void FireError(int errorCode, string description); void FirePacketIn(int facilityCode, string facility, int severityCode, string severity, string timestamp, string hostname, string message, bool conforms, byte[] packet, string sourceAddress, int sourcePort); void FireConnected(string remoteAddress, int remotePort, int statusCode, string description); void FireDisconnected(string remoteAddress, int remotePort, int statusCode, string description); void FireConnectionStatus(string connectionEvent, int statusCode, string description); void FireSSLServerAuthentication(string remoteAddress, int remotePort, byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept); void FireSSLClientAuthentication(string remoteAddress, int remotePort, byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept); void FireSSLStatus(string remoteAddress, int remotePort, string message); }
/// <summary>
/// Declares two SSL callbacks; many event interfaces here extend it. FireSSLServerAuthentication
/// passes the certificate bytes with an accept bool array the implementer can write into for the
/// caller to read.
/// </summary>
public interface ISslEvents { void FireSSLStatus(string message); void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept); }
/// <summary>
/// Internal; an instance is handed to IConfigurationBag.Attach and returned by its Current.
/// SetFilter takes an IStreamFilter, SetSession a Certificate2 and SetErrorSink a CertificateCache,
/// while GetHeaders returns a Hashtable.
/// </summary>
internal interface IStreamHandler { bool CanRead(); int ReadChunk(byte[] buffer, int offset, int count); void WriteChunk(byte[] buffer, int offset, int count); void WriteSegment(byte[] buffer, int offset, int count, int flags); object GetInput(); object GetOutput(); System.Collections.Hashtable GetHeaders(); void SetFilter(IStreamFilter filter); void SetHost(string host); void SetPath(string path); void SetSecure(bool secure); void SetSession(Certificate2 certificate); void SetState(object state); void SetPort(int port); void SetErrorSink(CertificateCache cache); void SetKeepAlive(bool keepAlive); void SetReuse(bool reuse); void SetUser(string user); void SetContext(object context); void Shutdown(); void SetStrict(bool strict); }
/// <summary>
/// It does not inherit IXmlContentEvents, but it declares all of that interface's members except
/// FireXML with the same signatures, alongside the HTTP callbacks.
/// </summary>
public interface IXmlHttpEvents : ISslEvents { void FireConnected(int statusCode, string description); void FireConnectionStatus(string connectionEvent, int statusCode, string description); void FireDisconnected(int statusCode, string description); void FireHeader(string @field, string value); void FireRedirect(string location, bool[] accept); void FireSetCookie(string name, string value, string expires, string domain, string path, bool secure); void FireStatus(string HTTPVersion, int statusCode, string description); void FireLog(int logLevel, string message, string logType); void FireCharacters(string text); void FireComment(string text); void FireEndElement(string nameSpace, string element, string QName, bool isEmpty); void FireEndPrefixMapping(string prefix); void FireEndTransfer(int direction); void FireError(int errorCode, string description); void FireEvalEntity(string entity, string[] value); void FireIgnorableWhitespace(string text); void FireMeta(string text); void FirePI(string text); void FireSpecialSection(string sectionId, string text); void FireStartElement(string nameSpace, string element, string QName, bool isEmpty); void FireStartPrefixMapping(string prefix, string URI); void FireStartTransfer(int direction); void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text); }
/// <summary>
/// MultiDelete takes a string array of items, and GoToParent takes a path. Upload and CopyItem each
/// take a mode string and an overwrite flag.
/// </summary>
public interface IFileCommands { void CreateFolder(string path); void DeleteFolder(string path); void Upload(string localFile, string remoteFile, string mode, bool overwrite); void DeleteItem(string path); void MultiDelete(string path, string[] items); void ListItems(string path); void ChangeFolder(string path); void GoToParent(string path); void RenameItem(string source, string destination); void CopyItem(string source, string destination, string mode, bool overwrite); void MoveItem(string source, string destination); void ReportWarning(int code, string message); }
/// <summary>
/// Declares the same six members with the same signatures as ITransferStatusEvents, so one set of
/// methods can serve both.
/// </summary>
public interface IFileTransferEvents : ISslEvents { void FireConnectionStatus(string connectionEvent, int statusCode, string description); void FireError(int errorCode, string description); void FirePITrail(int direction, string message); void FireStartTransfer(int direction); void FireTransfer(int direction, long bytesTransferred, int percentDone); void FireEndTransfer(int direction); }
/// <summary>
/// Adds GetProvider to AsymmetricKey, IBufferProvider and IKeyProvider; ICompositeProvider builds
/// on it.
/// </summary>
internal interface IProviderHolder : AsymmetricKey, IBufferProvider, IKeyProvider { BigNumber GetProvider(); }
/// <summary>
/// FireStartDocument and FireEndDocument take no arguments, and FireStartElement and FireEndElement
/// take only the element name.
/// </summary>
public interface IJsonEvents { void FireError(int errorCode, string description); void FireCharacters(string text); void FireEndElement(string element); void FireIgnorableWhitespace(string text); void FireStartElement(string element); void FireJSON(string text); void FireStartDocument(); void FireEndDocument(); }
/// <summary>
/// Adds Chain to IArchiveComponent; Chain takes the next IArchiveComponent as its only parameter.
/// </summary>
internal interface IChainedHandler : IArchiveComponent { void Chain(IArchiveComponent next); }
}
