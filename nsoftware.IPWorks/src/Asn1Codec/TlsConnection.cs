/*
 * Runs the SSL 3.0 to TLS 1.3 record layer and handshake for one connection, as client or server,
 * between a network stream and an IStreamFilter. Received bytes enter through WriteChunk, are cut
 * into records by ExtractRecord, are decrypted by DecryptIncoming once keys are active, and are
 * dispatched by ProcessRecord. Plaintext to send goes through WriteSegment, WriteRecord and
 * EncryptAndSend, and every outgoing byte reaches the filter through WriteRaw, optionally batched
 * between BeginBuffering and FlushBuffering. Negotiation fills pendingContext, which is adopted or
 * copied into activeContext when keys switch. The state field and the handshakeMessages transcript
 * decide which message may come next and feed every handshake hash.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Net;
using System.Security.Cryptography;

using Support;

namespace Asn1Codec
{
/// <summary>
/// Received network bytes come in through WriteChunk and leave as plaintext through the filter's
/// ReadBytes. Plaintext to send enters through WriteSegment and leaves as records through the
/// filter's WriteRange with mode 1, so the filter sits on both sides of this object.
/// </summary>
internal class TlsConnection : IStreamHandler
{
	/// <summary>
	/// The handshake states are only compared for equality. CompleteHandshake sets StateRenegotiate
	/// once a handshake has finished; close-notify handling and Shutdown set ConnectedState, after
	/// which ProcessRecord hands records through unparsed. Each protocol flag covers two adjacent
	/// bits of enabledProtocols (Tls11Flag is 0x300), so a mask with either bit set enables that
	/// version. The value 48 of Ssl3Flag is also used as the byte count of pre-master and master
	/// secrets. MaxFragmentSize bounds each application-data record and the CertificateRequest CA
	/// list.
	/// </summary>
	public const int

	StateIdle	=	0,

	StateClientHelloSent	=	1,

	StateAwaitingHello	=	2,

	StateAwaitingCertificate	=	3,

	StateCertificateReceived	=	4,

	StateAwaitingFinished	=	8,

	StateRenegotiate	=	10,

	ConnectedState	=	20,

	StateTls13Pending	=	30,

	StateEncryptedExtensions	=	31,

	MaxFragmentSize      =	16384, // max data fragment
	MaxHandshakeBuffer      =	19456, // max fragment + padding + MAC + header

	ErrHandshakeFailed	=	276,

	ErrUnexpectedMessage	=	278,

	ErrCertChainFailure	=	279,

	ErrCertVerifyFailed	=	280,

	ErrBadRecordMac	=	286,

	ServerKeyExchangeType	=	12,

	Ssl3Flag 	= 48,
	Tls10Flag 	= 192,
	Tls11Flag    	= 0x00000300,
	Tls12Flag  	= 0x00000C00,
	Tls13Flag  	= 0x00003000;

	/// <summary>
	/// Signature algorithms supported by TLS 1.2.
	/// </summary>
	public const string HashSigAlgList 
		= "sha512-ecdsa,sha512-rsa,sha512-dsa" +
		",sha384-ecdsa,sha384-rsa,sha384-dsa" +
		",sha256-ecdsa,sha256-rsa,sha256-dsa" +
		",sha224-ecdsa,sha224-rsa,sha224-dsa" +
		",sha1-ecdsa,sha1-rsa,sha1-dsa";

	/// <summary>
	/// Default for tls13SigAlgs. ValidateTls13SigAlgs accepts an entry only if it occurs inside
	/// this string, and TlsConstants.GetSignatureSchemeId turns the names into scheme ids when a
	/// ClientHello or CertificateRequest is built.
	/// </summary>
	public const string Tls13SigSchemeList =
	 "rsa_pss_sha256,rsa_pss_sha384,rsa_pss_sha512"+
	 ",rsa_pkcs1_sha256,rsa_pkcs1_sha384,rsa_pkcs1_sha512"+
	 ",ecdsa_secp256r1_sha256,ecdsa_secp384r1_sha384,ecdsa_secp521r1_sha512"+
	 ",ed25519,ed448";

	/// <summary>
	/// Default for namedGroups, the group list used before TLS 1.3. It is also the allowed set in
	/// ValidateSupportedGroups when includeAll is false.
	/// </summary>
	public const string EcdheGroupList ="ecdhe_secp256r1,ecdhe_secp384r1,ecdhe_secp521r1";

	//order by strength
	public const string AllGroupList ="ecdhe_x25519,ecdhe_x448,ecdhe_secp256r1,ecdhe_secp384r1,ecdhe_secp521r1"+
	 ",ffdhe_2048,ffdhe_3072,ffdhe_4096,ffdhe_6144,ffdhe_8192";

	/// <summary>
	/// Default for defaultKeyGroups. BuildClientExtensions sends a key share only for groups whose
	/// name occurs in this string, so with the default lists x448, secp521r1 and ffdhe_4096 and
	/// larger are listed in the ClientHello but get no share unless a retry asks for them.
	/// </summary>
	public const string PreferredGroupList ="ecdhe_x25519,ecdhe_secp256r1,ecdhe_secp384r1,ffdhe_2048,ffdhe_3072";

	/// <summary>
	/// Tail of received bytes that did not yet form a whole record (or, in ReceiveHandshakeBytes, a
	/// whole handshake message). It is prepended to the next input under inputLock, and SavePending
	/// replaces or clears it after each pass.
	/// </summary>
	private byte[] pendingInput = null;

	/// <summary>
	/// Held for the whole of WriteSegment, so concurrent senders cannot interleave their records or
	/// their waits for the handshake.
	/// </summary>
	private readonly object	writeLock =	new	object();

	/// <summary>
	/// Guards only the merging of pendingInput with new bytes; record processing itself runs
	/// outside the lock.
	/// </summary>
	private readonly object	inputLock =	new	object();

	/// <summary>
	/// Comma-separated group names for ECDHE before TLS 1.3. They are sent in extension 10 of a
	/// non-TLS-1.3 ClientHello that offers ECC suites, and a server matches them against the
	/// client's groups to fill ecdheGroups.
	/// </summary>
	private string namedGroups = EcdheGroupList;

	private string defaultKeyGroups = PreferredGroupList;

	/// <summary>
	/// TLS 1.2 hash-signature pairs. ParseSigAlgs turns them into extension 13 of the ClientHello,
	/// and a TLS 1.2 client also passes them to chain verification.
	/// </summary>
	private string hashSigAlgs = HashSigAlgList;
	/// <summary>
	/// Comma-separated protocol names for the ALPN extension; an empty string sends no ALPN
	/// extension.
	/// </summary>
	private string alpnList = "";

	/// <summary>
	/// Filled from the peer's ALPN reply in ParseServerExtensions or ParseEncryptedExtensions;
	/// SetFilter clears it for each new handshake.
	/// </summary>
	private string selectedAlpn = "";

	/// <summary>
	/// Passed as the size argument to KeyAgreement.Initialize when a server sends DH parameters;
	/// GetBufferSize and SetBufferSize read and write it.
	/// </summary>
	private int dhKeySize = 1024;

	/// <summary>
	/// deferredEncryption makes SendRecord write bodies without a record header or encryption,
	/// makes ProcessFinished switch the read keys itself, and enables the extension 57 ticket in
	/// the ClientHello. isTls13 becomes true once TLS 1.3 is settled and switches the record format
	/// in WriteRecord, EncryptAndSend and DecryptIncoming.
	/// </summary>
	private bool	isClient = true,
			allowSessionReuse = true,
			collectAllCerts = false,
			requestClientCertificate = false,
			traceEnabled	=	false,
			logEnabled = false,
			sessionResumed = false,
			allowWeakCiphers 	= false,
			deferredEncryption,
			isTls13 = false,
			allowLegacyCiphers 	= true,
			allowRenegotiation = true;

	/// <summary>
	/// Versions written into the last supported_versions extension; ProcessServerHello rejects a
	/// TLS 1.3 answer whose version is not in this list.
	/// </summary>
	private Support.ObjectList offeredVersions =	new	Support.ObjectList();
	/// <summary>
	/// Suite ids offered in the last ClientHello; a TLS 1.3 ServerHello must pick one of them.
	/// </summary>
	private int[] cipherSuiteList = new int[0];

	private string tls13SigAlgs = Tls13SigSchemeList;

	/// <summary>
	/// Groups advertised or accepted for TLS 1.3, in preference order. A server intersects the
	/// client's groups with this list to fill tls13Groups.
	/// </summary>
	private string keyGroupsTls13 = AllGroupList;

	/// <summary>
	/// KeyAgreement objects whose public keys went out in the last key_share extension.
	/// ProcessServerHello adopts the one whose GetGroupSize equals the server's group, so the
	/// private key matches the share the server answered.
	/// </summary>
	private Support.ObjectList offeredKeyShares =	new	Support.ObjectList();
	private Support.ObjectList offeredGroupIds =	new	Support.ObjectList();

	/// <summary>
	/// Pre-encoded extension bytes appended as they are after every other ClientHello extension and
	/// counted in the extensions length, so they must already be complete type-length-value
	/// entries.
	/// </summary>
	private byte[] extraExtensions	=	EmptyBytes.Value;

	private string expectedCertName = "";

	/// <summary>
	/// CompleteHandshake fills this with the negotiated version, cipher, suite, key size, key
	/// exchange and key exchange size, which are the six keys it writes.
	/// </summary>
	private Hashtable headers	=  new Hashtable(6);

	/// <summary>
	/// activeContext holds the keys currently protecting records. pendingContext holds the
	/// handshake being negotiated and is adopted by, or copied into, activeContext when keys
	/// switch.
	/// </summary>
	private TlsContext	activeContext;
	private	TlsContext	pendingContext;

	/// <summary>
	/// Holds one of the State constants; each handshake handler checks it first and calls
	/// UnexpectedMessage on a mismatch.
	/// </summary>
	private	int state;

	/// <summary>
	/// Running transcript of handshake message bytes. Each new ClientHello resets it, except the
	/// second one of a TLS 1.3 retry. Its hash drives Finished, CertificateVerify and the TLS 1.3
	/// secrets, and CompleteHandshake sets it to null.
	/// </summary>
	private	PacketBuffer handshakeMessages;

	/// <summary>
	/// Start of a handshake message whose declared length ran past the end of its record;
	/// ProcessRecord prepends it to the body of the next record.
	/// </summary>
	private	  byte[]	partialHandshake;

	/// <summary>
	/// Passed to chain verification. Bit 0x80000000 stops a client from passing remoteHost for the
	/// name check.
	/// </summary>
	private	  int		validationFlags;

	/// <summary>
	/// When set, chain verification is asked to check revocation lists, and a no-error result is
	/// reported as "CRL check OK.".
	/// </summary>
	private bool checkCrl = false;

	/// <summary>
	/// sslEvents receives status, server authentication and handshake results. connectionEvents
	/// receives server-side connection requests and client authentication. SetContext fills either
	/// or both from one object.
	/// </summary>
	private	 ISslEvents		 sslEvents;
	private	ISslConnectionEvents		connectionEvents;

	/// <summary>
	/// Set only when sslEvents is a TcpClientControl, to the error passed to NotifyHandshakeResult
	/// (null on success).
	/// </summary>
	protected internal MailException lastError;

	/// <summary>
	/// Destination for everything this class emits and target of end-of-stream, reset and finish
	/// calls; many paths skip their output when it is null.
	/// </summary>
	private IStreamFilter		 filter;

	/// <summary>
	/// Our certificate. It is sent in Certificate messages and used to choose signature schemes and
	/// suites, and on a server the SSLConnectionRequest handler can replace it.
	/// </summary>
	private	 Certificate2 		localCertificate;

	/// <summary>
	/// TLS 1.3 handshake traffic secrets from DeriveHandshakeSecrets, exposed only through the
	/// getters.
	/// </summary>
	private byte[]		clientHandshakeSecret;
	private byte[]		serverHandshakeSecret;

	/// <summary>
	/// Application traffic secrets come from DeriveApplicationSecrets. sessionTicket comes from
	/// extension 57 in EncryptedExtensions or from SetSessionTicket, and a ClientHello sends it
	/// back when deferredEncryption is set.
	/// </summary>
	private byte[]		clientTrafficSecret, serverTrafficSecret, sessionTicket;

	// Application data received but not yet taken by the filter.
	private	byte[] pendingAppData = null;

	/// <summary>
	/// On a client, the key block saved at ChangeCipherSpec and keyed by remoteHost. CreateContext
	/// offers it for resumption, and ProcessServerHello resumes when the server echoes its id.
	/// </summary>
	private	CachedCertificate cachedSession;

	/// <summary>
	/// Server-side session store. SendChangeCipherSpec adds each key block to it, and
	/// ProcessClientHello looks up the client's session id in it.
	/// </summary>
	private	 CertificateCache		 sessionCache;

	/// <summary>
	/// Non-null only between BeginBuffering and FlushBuffering. While it is set, WriteRaw appends
	/// here, so a whole flight of handshake records reaches the filter in one write.
	/// </summary>
	private PacketBuffer outputBuffer;

	private string remoteHost;

	/// <summary>
	/// Bit mask tested by the Supports methods; 65535 sets every flag bit, so all versions from SSL
	/// 3.0 to TLS 1.3 start enabled.
	/// </summary>
	private	int enabledProtocols = 65535;

	/// <summary>
	/// Upper-cased suite filter handed to CipherValidator when offering or selecting suites; "*" is
	/// the default and is what SetHost stores for an empty value.
	/// </summary>
	private string cipherSuites = "*";

	private string certChainName = "";

	private string certUser = "";

	/// <summary>
	/// verify_data of the last Finished we sent. It is carried in the renegotiation extension (type
	/// 65281) of the next ClientHello and is empty before the first handshake.
	/// </summary>
	private byte[] localVerifyData = EmptyBytes.Value;

	/// <summary>
	/// Only records the role and the validation flags; nothing is sent until SetFilter starts the
	/// handshake.
	/// </summary>
	public TlsConnection(bool isClient, int validationFlags)
	{
		this.isClient = isClient;
		this.validationFlags = validationFlags;
	}

	/// <summary>
	/// Returns the isClient flag passed to the constructor, so the result is true for a connection
	/// created as a client.
	/// </summary>
	public bool IsServerMode()
	{
		return isClient;
	}

	public void SetTraceEnabled( bool value )
	{
		traceEnabled = value;
	}

	public void SetSession( Certificate2 value)
	{
		localCertificate = value;
	}

	public void SetSecure( bool value)
	{
		requestClientCertificate = value;
	}

	/// <summary>
	/// Returns the client's cached session so a later connection can pass it back through SetState
	/// and resume.
	/// </summary>
	public object GetInput()
	{
		return	cachedSession;
	}

	/// <summary>
	/// Values of any other type are ignored and leave the current cached session in place.
	/// </summary>
	public void SetState( object value)
	{
		if (value is CachedCertificate)
		{
			cachedSession = (CachedCertificate)value;
		}
	}

	/// <summary>
	/// The given cache becomes the server's session store for StoreSession and FindSession; null
	/// disables server-side lookups.
	/// </summary>
	public void SetErrorSink( CertificateCache value)
	{
		sessionCache = value;
	}

	/// <summary>
	/// Replaces the whole enabledProtocols mask the Supports methods test; for example, Tls12Flag |
	/// Tls13Flag enables only TLS 1.2 and 1.3.
	/// </summary>
	public void SetPort( int value)
	{
		enabledProtocols = value;
	}

	public void SetAllowLegacyCiphers( bool value)
	{
		allowLegacyCiphers = value;
	}

	public bool GetAllowLegacyCiphers()
	{
		return	allowLegacyCiphers;
	}

	public string GetNamedGroups()
	{
		return	namedGroups;
	}

	public void SetNamedGroups( string value)
	{
		namedGroups = value;
	}

	public string GetHashSigAlgs()
	{
		return	hashSigAlgs;
	}

	public void SetHashSigAlgs( string value)
	{
		hashSigAlgs = value;
	}

	public string GetSigAlgsTls13()
	{
		return	tls13SigAlgs;
	}

	public void SetSigAlgsTls13( string value)
	{
		tls13SigAlgs = value;
	}

	public string GetKeyGroupsTls13()
	{
		return keyGroupsTls13;
	}

	public void SetKeyGroupsTls13(string value)
	{
        keyGroupsTls13 = value;
	}
	
	public string GetDefaultKeyGroups()
	{
		return	defaultKeyGroups;
	}

	public void SetDefaultKeyGroups( string value)
	{
        defaultKeyGroups = value;
	}

	public void SetLogEnabled(bool value)
	{
	    logEnabled = value;
	}

	public void SetCertChainName( string value)
	{
		certChainName = value;
	}

	public void SetUser( string value)
	{
		certUser = value;
	}

	public void SetCheckCrl( bool value)
	{
		checkCrl = value;
	}

	public string GetAlpnList()
	{
		return	alpnList;
	}

	public void SetAlpnList( string value)
	{
		alpnList = value;
	}

	public string GetSelectedAlpn()
	{
		return selectedAlpn;
	}

	public bool GetAllowWeakCiphers()
	{
		return	allowWeakCiphers;
	}

	public void SetAllowWeakCiphers( bool value)
	{
		allowWeakCiphers = value;
	}

	public int GetBufferSize()
	{
		return	dhKeySize;
	}

	public void SetBufferSize( int value)
	{
		dhKeySize = value;
	}

	public string GetExpectedCertName()
	{
		return	expectedCertName;
	}

	public void SetExpectedCertName( string value)
	{
		expectedCertName = value;
	}

	/// <summary>
	/// True when either bit of the SSL 3.0 pair is set; the other Supports methods test their own
	/// pairs the same way.
	/// </summary>
	public bool SupportsSsl3()
	{
		return	( enabledProtocols & Ssl3Flag ) != 0;
	}

	public bool SupportsTls10()
	{
		return	( enabledProtocols & Tls10Flag ) != 0;
	}

	public bool SupportsTls11()
	{
		return	( enabledProtocols & Tls11Flag ) != 0;
	}

	public bool SupportsTls12()
	{
		return	( enabledProtocols & Tls12Flag ) != 0;
	}

	public bool SupportsTls13()
	{
		return	( enabledProtocols & Tls13Flag ) != 0;
	}

	/// <summary>
	/// remoteHost is used for SNI (only when it is not an IP literal), for the certificate name
	/// check, and as the key of the client's cached session.
	/// </summary>
	public void SetPath( string value)
	{
		remoteHost = value;
	}

	public string GetServerName()
	{
	    return	remoteHost;
	}

	public string GetServerNameFilter()
	{
		return	cipherSuites;
	}

	/// <summary>
	/// Null or empty becomes "*". The value is stored upper-cased with the invariant culture as the
	/// cipher suite filter, so lower-case and upper-case input are stored alike.
	/// </summary>
	public void SetHost( string value)
	{
		if (  ((value == null)	||	(value.Length == 0))  )
			value = "*";
	
		cipherSuites = (value.ToUpper(System.Globalization.CultureInfo.InvariantCulture));
	}

	public bool GetAllowSessionReuse()
	{
		return	allowSessionReuse;
	}

	/// <summary>
	/// Sets allowSessionReuse; CreateContext offers a cached session only when it is true.
	/// </summary>
	public void SetKeepAlive( bool value)
	{
		allowSessionReuse = value;
	}

	public bool GetCollectAllCerts()
	{
		return	collectAllCerts;
	}

	/// <summary>
	/// Sets collectAllCerts; when it is false, ProcessCertificate stops after the first certificate
	/// of the peer's list.
	/// </summary>
	public void SetReuse( bool value)
	{
		collectAllCerts = value;
	}

	/// <summary>
	/// Sets allowRenegotiation, which ProcessHelloRequest, ProcessClientHello and the ClientHello's
	/// renegotiation extension read.
	/// </summary>
	public void SetStrict( bool value)
	{
		allowRenegotiation = value;
	}

	public bool GetAllowRenegotiation()
	{
		return	allowRenegotiation;
	}

	public byte[] GetExtraExtensions()
	{
		return	extraExtensions;
	}

	public void SetExtraExtensions( byte[] value)
	{
	    extraExtensions = value;
	}

	public bool IsSessionResumed()
	{
		return	sessionResumed;
	}

	/// <summary>
	/// True until a handshake completes (StateRenegotiate) or the connection is closed
	/// (ConnectedState); WriteSegment and SendApplicationData loop on it before sending data.
	/// </summary>
	public bool IsBlockedOnHandshake()
	{
		return	(  ((state != StateRenegotiate)) &&	!(state == ConnectedState)  );
	}

	public object GetOutput()
	{
		return null;
	}

	public Hashtable GetHeaders()
	{
		return	headers;
	}

	/// <summary>
	/// Reads the read-side cipher of activeContext, so a context must exist; before any keys are
	/// set activeContext is null and the call throws.
	/// </summary>
	public CipherValidator GetCipherSuiteInfo()
	{
	    	return	activeContext.ReadState.cipher;
	}

	public	byte[]	 GetNullBytes()
	{
		return null;
	}

	public byte[] GetClientHandshakeSecret()
	{
		return clientHandshakeSecret;
	}

	public byte[] GetServerHandshakeSecret()
	{
		return serverHandshakeSecret;
	}

	public byte[] GetClientTrafficSecret()
	{
		return clientTrafficSecret;
	}

	public byte[] GetServerTrafficSecret()
	{
		return serverTrafficSecret;
	}

	public	void	SetDeferredEncryption(bool value)
	{
		this.deferredEncryption = value;
	}

	public byte[] GetSessionTicket()
	{
		return sessionTicket;
	}

	public	void	SetSessionTicket(byte[] value)
	{
		sessionTicket = value;
	}

	/// <summary>
	/// Attaches the output filter and starts a fresh handshake. Both contexts and ALPN are cleared,
	/// a client sends its first hello at once through the new filter, and a server starts waiting
	/// for a ClientHello. Any failure is reported through HandleError and rethrown as
	/// MailException.
	/// </summary>
	public void SetFilter( IStreamFilter value)
	{
		filter = value;
		try
		{
			activeContext =	pendingContext = null;
			selectedAlpn = "";
			if (isClient)
				StartClientHandshake();
			else
				state = StateAwaitingHello;
		}
		catch (Exception	error)
		{
			HandleError(error);
			throw new MailException(error);
		}
	}

	/// <summary>
	/// On the first call, sends a warning-level alert with description 0 (the close notice
	/// ProcessAlert reacts to), ignores send failures, and moves to ConnectedState. A later call
	/// only detaches the filter.
	/// </summary>
	public void Shutdown()
	{
		if (state !=	ConnectedState)
		{
			try
			{
				SendAlert(1, 0);
			}
			catch (Exception	)
			{
			}
			state = ConnectedState;
		}
		else
		{
			filter = null;
		}
	}

	/// <summary>
	/// True while decrypted application data is waiting because the filter did not accept all of
	/// it; ReadChunk drains it.
	/// </summary>
	public bool CanRead()
	{
		return	( pendingAppData != null );
	}

	/// <summary>
	/// Copies from the front of pendingAppData, which must be non-null (check CanRead first); count
	/// is clipped to both the buffer space and the pending length. Example: with 10 bytes pending,
	/// count 4 copies 4 and keeps the other 6; count 10 or more empties it to null.
	/// </summary>
	public int ReadChunk( byte[] buffer, int offset, int	count)
	{
		count = Math.Min(( buffer.Length	-  offset ), count);
		count = Math.Min(( pendingAppData.Length ), count);

		Array.Copy(( pendingAppData ), 0, buffer, offset, count);
		if ( count	<( pendingAppData.Length ) )
		{
			pendingAppData = CodecUtilities.SliceBytes(( pendingAppData ), ( count ), 
				( pendingAppData.Length	-  count ));
		}
		else
			pendingAppData = null;
		
		return (count);
	}

	/// <summary>
	/// Feeds received network bytes into the engine. Any leftover partial record is prepended under
	/// inputLock, every complete record is processed, and the tail is kept for the next call. An
	/// empty call returns before touching state.
	/// </summary>
	public void WriteChunk( byte[] buffer, int offset, int	count)
	{
	    if ( count	==	0 ){
			return;
		}

		Exception	error = null;

		PacketBuffer packet = null;
		lock (inputLock)
		{
			int pendingLength = ( pendingInput != null ) ? pendingInput.Length : 0;
			packet = new PacketBuffer(pendingLength + count);
			if ( pendingLength	>	0 )
			{
			    packet.WriteBytes(pendingInput);
			}
	
			packet.WriteBytesRange(buffer, offset, count);
		}


		// ProcessInput runs outside inputLock and stores the unfinished tail back into
		// pendingInput through SavePending.
		try
		{
			ProcessInput(packet);
		}
		catch (Exception	ex)
		{
			error = ex;
		}


	    	// Errors are first reported to the filter and the events, then rethrown, always as
	    	// MailException.
	    	if ( error	!=	null )
		{
			HandleError(error);

	        if (error	is	MailException){
				throw ( (MailException)error );
			}
			else
			{
				throw new MailException(error);
			}
		}

	    	// ConnectedState at this point means a close-notify was received during this call or
	    	// earlier, so the filter is told the stream has ended.
	    	if ( (state == ConnectedState)	&&	(filter != null) )
		{
		    filter.SetEndOfStream(true);
		}
	}

	/// <summary>
	/// Sends application data. Once closed (ConnectedState) the data goes straight to the filter
	/// unencrypted; otherwise the call waits until the handshake is done and then encrypts.
	/// writeLock keeps whole calls from interleaving.
	/// </summary>
	public void WriteSegment( byte[] buffer, int offset, int count, int	mode)
	{
	    	lock ( writeLock )
		{
			if ( ( state == ConnectedState )	&&	( filter != null ) )
			{
				filter.WriteRange(buffer, offset, count, mode, count);
				return;
			}

			// The loop ends only when input processing moves state to StateRenegotiate or
			// ConnectedState; each pass only asks the filter to Reset.
			while (IsBlockedOnHandshake())
			{
				PumpHandshake();
			}

			try
			{
				SendApplicationData(buffer, offset, count, mode);
			}
			catch (Exception error)
			{
				// Errors follow the same reporting path as in WriteChunk; MailException instances
				// are rethrown unchanged.
				HandleError(error);

                if (error is MailException) {
					throw;
				}

				throw new MailException(error);
			}
		}
	}

	/// <summary>
	/// One object can implement both interfaces and fill both sinks; a value of neither type
	/// changes nothing.
	/// </summary>
	public void SetContext( object value)
	{
	    if (value is ISslEvents){
			sslEvents = (ISslEvents)value;
		}

	    if (value is ISslConnectionEvents){
			connectionEvents = (ISslConnectionEvents)value;
		}
	}

	/// <summary>
	/// Chooses between the two CryptoHelper hash factories. The named-hash factory is used when the
	/// active context, or failing that the pending context, is TLS 1.0 or 1.1 (TLS 1.0 or later,
	/// not SSL 3.0, not TLS 1.2). Every other case, including both contexts null, uses
	/// CreateHashAlgorithm.
	/// </summary>
	private HashAlgorithm CreateSignatureHash( string name)
	{
	    bool useNamed = ((activeContext != null) && activeContext.IsTls10OrLater() && !activeContext.IsSsl30() &&
			!activeContext.IsTls12());
		if (!useNamed)
		{
			useNamed = ((pendingContext != null) && pendingContext.IsTls10OrLater() && !pendingContext.IsSsl30() &&
				!pendingContext.IsTls12());
		}

		if ( useNamed )
		{
			return CryptoHelper.CreateHashAlgorithmByName( name );
		}

		return CryptoHelper.CreateHashAlgorithm( name );
	}

	/// <summary>
	/// Pushes a MailException with the code into the filter, and raises OnStatus only when the
	/// sslEvents object is an EmptyBytes instance; unlike HandleError it does not end the
	/// handshake.
	/// </summary>
	private	 void	 FireError( int code, string message)
	{
	    if (filter != null)
		{
			filter.PushFilter(new MailException(code, message));
		}

	    if (sslEvents != null)
		{
	        if ( sslEvents	is	EmptyBytes )
			{
				((EmptyBytes)sslEvents).OnStatus( code, message );
			}
		}
	}

	/// <summary>
	/// Central error report. It wraps a non-MailException error, pushes it into the filter, and
	/// raises OnStatus when sslEvents is an EmptyBytes instance. While a handshake is still running
	/// (state not StateRenegotiate) it also reports the handshake result, which finishes the
	/// filter.
	/// </summary>
	private void HandleError( Exception error)
	{
		MailException mailError = ( (error is MailException)
			? ((MailException)error)
			: new MailException(error));


	    if (filter != null)
		{
			filter.PushFilter(mailError);
		}

	    if (sslEvents != null)
		{
	        if ( sslEvents	is	EmptyBytes )
			{
				((EmptyBytes)sslEvents).OnStatus(( mailError.ErrorCode() ), error.Message);
			}
		}


		if (state != StateRenegotiate)
		{
		    	NotifyHandshakeResult(mailError);
		}
	}

	private	 void	 FireStatus( string message)
	{
		if (this.sslEvents !=	null)
		{
			this.sslEvents.FireSSLStatus(message);
		}
	}

	/// <summary>
	/// The handler sees accept pre-set to whether status is the no-error code and may change it. A
	/// failing status is prefixed to the message as an upper-case hex code in brackets. With no
	/// handler, only a no-error status is accepted.
	/// </summary>
	private	 bool	 FireServerAuthentication( byte[] chain, Certificate2 certificate, uint status, string message)
	{
		if (this.sslEvents !=	null)
		{
			bool[]	accept = new bool[] { (status == TlsConstants.NoErrorCode) };

			if ( status	!=	TlsConstants.NoErrorCode )
			{
				message = "[" + CodecUtilities.FormatHexUpper(((int)status)) + "] " + message;
			}

			this.sslEvents.FireSSLServerAuthentication(chain, certificate.GetPrivateKeyName(), certificate.GetDistinguishedName(), message, accept);
			return accept[0];
		}

		return (status == TlsConstants.NoErrorCode);
	}

	/// <summary>
	/// A null error means success, as CompleteHandshake passes; the filter is finished in both
	/// cases.
	/// </summary>
	private void NotifyHandshakeResult(MailException error)
	{
		if (sslEvents != null && sslEvents is TcpClientControl)
		{
		    TcpClientControl control = (TcpClientControl)sslEvents;
			lastError = error;
			control.OnSslHandshakeResult(error);
		}

		if (filter != null)
		{
			filter.Finish();
		}
	}

	/// <summary>
	/// Gives the server's handler the client's suites and schemes, plus one-element arrays
	/// describing our certificate store; ProcessClientHello compares the arrays afterwards to see
	/// whether the handler changed the certificate.
	/// </summary>
	private	 void	 FireConnectionRequest( string cipherSuiteNames, string signatureSchemes, int[] storeTypes, string[] stores, 
		string[] subjects, string[] keyNames)
	{
		if (this.connectionEvents !=	null)
		{
			connectionEvents.FireSSLConnectionRequest("", cipherSuiteNames, signatureSchemes, storeTypes, stores, subjects, keyNames);
		}
	}


	/// <summary>
	/// Unlike the server-authentication path, with no connectionEvents handler the client
	/// certificate is accepted whatever the status.
	/// </summary>
	private	 bool	 FireClientAuthentication( byte[] chain, Certificate2 certificate, uint status, string message)
	{
		if (connectionEvents != null)
		{
			bool[]	 accept = new bool[] { (status == TlsConstants.NoErrorCode) };

			if ( status	!=	TlsConstants.NoErrorCode )
			{
				message = "[" + CodecUtilities.FormatHexUpper(((int)status)) + "] " + message;
			}

			this.connectionEvents.FireSSLClientAuthentication("", chain, certificate.GetPrivateKeyName(), certificate.GetDistinguishedName(), message, accept);
			return accept[0];
		}

		return true;
	}


	/// <summary>
	/// Only resets the filter; WriteSegment and SendApplicationData call it repeatedly while the
	/// handshake is unfinished.
	/// </summary>
	private	 void	 PumpHandshake()
	{
		if (this.filter !=	null)
		{
			this.filter.Reset();
		}
	}

	/// <summary>
	/// Starts collecting WriteRaw output; the initial capacity is one maximum fragment.
	/// </summary>
	private	 void	 BeginBuffering()
	{
		this.outputBuffer =	new PacketBuffer(MaxFragmentSize);
	}

	/// <summary>
	/// outputBuffer is cleared before WriteRaw, so the collected bytes go to the filter instead of
	/// back into the buffer.
	/// </summary>
	private	 void	 FlushBuffering()
	{
		 PacketBuffer buffered = this.outputBuffer;
		 this.outputBuffer	=	null;
		 this.WriteRaw(buffered);
	}

	/// <summary>
	/// Splits the data into records of at most MaxFragmentSize bytes, each sent as content type 23
	/// with the active context's version. Example: 40000 bytes go out as 16384, 16384 and 7232.
	/// Mode 2 also passes each plaintext chunk to filter.WriteAll, and mode 3 passes null once per
	/// chunk.
	/// </summary>
	private	 void	 SendApplicationData( byte[] buffer, int offset, int	count, int mode)
	{
	    	int remaining = count;
		while ( remaining > 0 )
		{
			int chunk = ( Math.Min
				(( MaxFragmentSize ), ( remaining )) );
			while (IsBlockedOnHandshake())
			{
				PumpHandshake();
			}

			WriteRecord(23, activeContext.ProtocolVersion, buffer, offset, chunk);

	        if ( mode	==	2 && filter !=	null )
			{
			       byte[] written = CodecUtilities.SliceBytes
				       ( buffer, offset, chunk );
				filter.WriteAll(written);
			}
	            else if ( mode ==	3 &&	filter !=	null )
			{
				filter.WriteAll(null);
			}

			offset += chunk;
			remaining -= chunk;
		}
	}

	/// <summary>
	/// With deferredEncryption the body is written as it is, with no record header and no
	/// encryption; otherwise WriteRecord frames it and, if keys are active, encrypts it.
	/// </summary>
	private	 void	 SendRecord( byte contentType, short version, PacketBuffer body)
	{
        	if (deferredEncryption)
		{
			WriteRaw(body);
			if(logEnabled)
				TraceRecord(body,null,true);
		}
	        else
		{
			WriteRecord(contentType, version, body.GetData(), 0, body.GetLength());
		}
	}

	/// <summary>
	/// Builds the 5-byte record header (type, version, 2-byte length) followed by the data, then
	/// encrypts the record or writes it in clear, depending on whether activeContext already has a
	/// write cipher.
	/// </summary>
	private	 void	 WriteRecord( byte contentType, short version, byte[]	data, int offset, int	length)
	{
		if (isTls13)//TLS 1.3 records carry the legacy version 0x0303
		{
			version = 771;
		}

		PacketBuffer record = this.CreateRecordHeader(contentType, version);
		record.WriteUInt16(length);
		record.WriteBytesRange(data,offset,length);
		// Rewind lets EncryptAndSend read the type, version and length back from the start of the
		// record just built.
		if (activeContext != null && activeContext.HasWriteCipher())
		{
		    record.Rewind();
			EncryptAndSend(record);
		}
		else
		{
			this.WriteRaw(record);
			if (logEnabled)
				TraceRecord(record,null,true);
		}
	}

	/// <summary>
	/// Patches the length first so the transcript receives the final bytes, and records the message
	/// before sending it; every later hash over handshakeMessages depends on that order.
	/// </summary>
	private	 void	 SendHandshakeMessage( PacketBuffer message)
	{
		SetHandshakeLength(message);
		handshakeMessages.WriteBytes(message.GetData());
		SendRecord(22, pendingContext.ProtocolVersion, message);
	}

	/// <summary>
	/// Writes the body length, which is the total minus the 4-byte header, into bytes 1 to 3.
	/// Example: a 38-byte message gets length 34.
	/// </summary>
	private	 void	 SetHandshakeLength( PacketBuffer message)
	{
	    	int length = message.GetLength()	-  4;
		message.SetInt24At(1, length);
	}

	/// <summary>
	/// Sends a fatal (level 2) alert with the given description and then throws, so nothing after a
	/// call to it runs.
	/// </summary>
	private	 void	 FailWithAlert( int alert, string message)
	{
		SendAlert(2, alert);
		throw new MailException(message);
	}

	/// <summary>
	/// Encrypts a clear record and writes the result. For TLS 1.3 the outer type becomes 23 and the
	/// real type is appended to the plaintext as its last byte. AEAD ciphers take a nonce and
	/// additional data for each record; block and stream ciphers get a MAC, and block ciphers also
	/// get padding.
	/// </summary>
	private	 void	 EncryptAndSend( PacketBuffer record)
	{
		 byte contentType = record.ReadByte();
	    	 byte realContentType = contentType;
		short version = record.ReadInt16();
		if(isTls13)
		{
		    	contentType = 23;
		}

		int length = record.ReadInt16();
		PacketBuffer plain = new PacketBuffer();
	    	// The IV length serves as the block size for padding and as the size of the explicit
	    	// IV.
	    	int blockSize = activeContext.WriteState.cipher.GetIvLength();

	       byte[] data = record.ReadBytes(length);
		PacketBuffer	 output;
		if(isTls13)
		{
			TraceBytes("AEAD plainText", data);
			byte[] withType = new byte[data.Length+1];

			Array.Copy(data, 0, withType, 0, data.Length);
			withType[data.Length] = realContentType;
			data = withType;
			TraceBytes("AEAD plainTextWithPadding", withType);
		}

		output	= CreateRecordHeader ( contentType , version );

		if (activeContext.WriteState.cipher.IsAead())
		{
		    PacketBuffer nonce = new PacketBuffer();
			PacketBuffer	additionalData =new PacketBuffer();

			// The sequence number drawn here is built into this record's nonce and additional
			// data; DecryptIncoming draws its own for each incoming record.
			long sequence = activeContext.WriteState.NextSequence();

			byte[] encrypted;
			if(isTls13)
			{
				// The TLS 1.3 nonce is the direction's IV with the sequence XORed into its tail.
				// The additional data is the outer header, whose length covers plaintext, type
				// byte and tag. Example: 100 data bytes plus 1 type byte with a 16-byte tag give
				// length 117.
				byte[] iv = activeContext.WriteState.ComputeHash();
				nonce.WriteBytes( XorNonce(iv, sequence) );
				additionalData.WriteByte(contentType);
				additionalData.WriteInt16(version);
				additionalData.WriteUInt16(data.Length + activeContext.WriteState.cipher.GetTagLength());
			}
			else
			{
				// The TLS 1.2 AEAD nonce is the implicit part from ComputeHash followed by the
				// 8-byte sequence. The additional data is sequence, type, version and the
				// plaintext length.
				nonce.WriteBytes( activeContext.WriteState.ComputeHash() );
				nonce.WriteInt64(sequence);
				additionalData.WriteInt64(sequence);
				additionalData.WriteByte(contentType);
				additionalData.WriteInt16(version);
				additionalData.WriteUInt16(length);
			}


			activeContext.WriteState.cipher.SetAeadParameters( nonce.ToArray(), additionalData.ToArray(), null );
			 if (traceEnabled)
			 {
				TraceBytes("AEAD encrypt Nonce", nonce.ToArray());
				TraceBytes("AEAD encrypt additional_data", additionalData.ToArray());
				TraceBytes("AEAD encrypt Key", activeContext.WriteState.cipher.GetKey());
			 }

		   encrypted = activeContext.WriteState.cipher.Encrypt( data );

		   TraceBytes("AEAD encrypted data+tag", encrypted);

		   // TLS 1.2 records carry the 8-byte explicit nonce in front of the ciphertext, hence the
		   // length of 8 plus the ciphertext.
		   if(isTls13)
		   {
		   		output.WriteUInt16(encrypted.Length);
				output.WriteBytes(encrypted);
		   }
		   else
		   {
		   		output.WriteUInt16( 8	+	encrypted.Length );
				output.WriteInt64(sequence);
				output.WriteBytes(encrypted);
		   }
		   WriteRaw(output);
		}
		else
		{
			// explicit IV for block ciphers from TLS 1.1 on
			if ( !activeContext.WriteState.cipher.IsStreamCipher()
				&&	activeContext.IsTls11OrLater() )
			{
			       // From TLS 1.1 on, a fresh random IV of one block starts the plaintext.
			       byte[] explicitIv = CryptoHelper.GenerateRandomBytes(blockSize);
				plain.WriteBytes(explicitIv);
			}

			plain.WriteBytes(data);

			long sequence	=	activeContext.WriteState.NextSequence();

			// The MAC covers only the data, not the explicit IV, and follows it, so the plaintext
			// is IV, data, MAC, padding and pad-length byte.
			AppendMac(data, plain, sequence, contentType);

			if ( !activeContext.WriteState.cipher.IsStreamCipher() )
			{

				int plainLength	=	( plain.GetLength() );
				// Pads so that the data plus the final length byte fill whole blocks. Example:
				// block 16 and 37 bytes give (37+1) % 16 = 6, so pad 10 and total 37+10+1 = 48.
				// When plainLength + 1 is already a multiple of the block, the formula yields a
				// full block, which the next line turns into 0.
				int padLength = ( blockSize	- ( (plainLength + 1)	% blockSize ) );
				if ( padLength	==	blockSize )	padLength = 0;

				// Each padding byte holds the pad length, and one more byte with the same value
				// ends the plaintext.
				for ( int i = 0; i < padLength; i++ )
				{
					plain.WriteUInt8(padLength);
				}


				plain.WriteUInt8(padLength);
			}

			byte[] plainBytes	= plain.ToArray();
			TraceBytes("Plain",plainBytes);

			byte[] encrypted	= activeContext.WriteState.cipher.Encrypt(plainBytes);
			TraceBytes("Encrypted",encrypted);

			output.WriteUInt16( encrypted.Length );
			output.WriteBytes( encrypted );

			WriteRaw(output);
		}
	  // With logging on, both the clear record and the encrypted output are traced.
	  if ( logEnabled )
		{
			TraceRecord(record,output,true);
		}
	}

	/// <summary>
	/// Sends bytes to the filter as mode 1, or appends them to outputBuffer while buffering; with
	/// neither a filter nor a buffer, nothing is written.
	/// </summary>
	private	 void	 WriteRaw( PacketBuffer packet)
	{
		  byte[] data = packet.GetData();
		  int length = packet.GetLength();
	        if ( outputBuffer == null )
		  {
	            if ( filter!=null )
			  {
				  filter.WriteRange( data, 0,length,1, length );
			  }
		  }
	        else
		  {
				outputBuffer.WriteBytesRange(data,0,length);
		  }
	}

	/// <summary>
	/// Writes only type and version; the caller appends the 2-byte length and the body.
	/// </summary>
	private	 PacketBuffer	 CreateRecordHeader( byte contentType, short version)
	{
		PacketBuffer header = new PacketBuffer();
		header.WriteByte(contentType);
		header.WriteInt16(version);
	   return header;
	}


	/// <summary>
	/// The 3-byte length is a zero placeholder that SetHandshakeLength fills in once the body is
	/// complete.
	/// </summary>
	private	 PacketBuffer CreateHandshakeHeader( byte messageType)
	{
		 PacketBuffer message = new PacketBuffer();
		 message.WriteByte(messageType);

		 message.WriteInt24(0);
	    	return message;
	}

	/// <summary>
	/// Reads a length prefix of sizeBytes bytes, then integers of intSize bytes until that many
	/// bytes are consumed. It returns the bytes read including the prefix, so callers can compare
	/// the result with the length they expected. Example: a 2-byte prefix holding 6 with intSize 2
	/// yields 3 values and returns 8.
	/// </summary>
	private	 static	 int	ReadIntList( PacketBuffer packet, int sizeBytes, int	intSize, Support.ObjectList list)
	{
		int read = 0;
		int total = 0;

		switch (sizeBytes)
		{
		case	 1:
			total = ( packet.ReadByte() );
			break;

		case	 2:
			total = ( packet.ReadInt16() );
			break;

		case	 3:
			total = ( packet.ReadInt24() );
			break;

		case	 4:
			total = ( packet.ReadInt32() );
			break;
		
		// Only prefixes and values of 1 to 4 bytes are supported; any other size throws.
		default:
			throw new MailException(
				"Invalid sizeBytes="	+	sizeBytes);
		}


		while (read < total)
		{
			switch (intSize)
			{
			case	 1:
			    int byteValue = ( packet.ReadByte() );
				list.Add(byteValue);
				read += intSize;
				break;

			case	 2:
			    	int shortValue = ( packet.ReadInt16() );
				list.Add(shortValue);
				read += intSize;
				break;

            case	 3:
	            	int int24Value = ( packet.ReadInt24() );
		            list.Add(int24Value);
		            read += intSize;
		            break;

			case	 4:
			    	int intValue = ( packet.ReadInt32() );
				list.Add(intValue);
				read += intSize;
				break;

			default:
				throw new MailException(
					"Invalid intSize="	+	intSize);
			}
		}

		return ( read	+	sizeBytes );
	}

	/// <summary>
	/// Reads a length-prefixed list of typed, length-prefixed items.
	/// </summary>
	private	 static int	 ReadTypedItems( PacketBuffer packet, int sizeBytes, int	typeSize, int itemLenSize, Support.ObjectList types, Support.ObjectList items)
	{
	    	// Each item is a type field of typeSize bytes followed by a body with its own length
	    	// prefix; types and bodies go into the two lists at the same index. Returns all bytes
	    	// read, including the outer prefix. Example: a 2-byte prefix of 7 with one item of
	    	// type 43 and 3 body bytes returns 2+2+2+3 = 9.
	    	int read = 0;

		int total = 0;
		switch (sizeBytes)
		{
		case	 1:
			total = ( packet.ReadByte() );
			break;

		case	 2:
			total = ( packet.ReadInt16() );
			break;

		case	 3:
			total = ( packet.ReadInt24() );
			break;

		case	 4:
			total = ( packet.ReadInt32() );
			break;
		
		default:
			throw new MailException(
				"Invalid sizeBytes="	+	sizeBytes);
		}

		// read already includes the prefix, so the loop compares it against total plus sizeBytes.
		read += sizeBytes;
	    	while ( read < ( total + sizeBytes ) )
		{
		    	int type = 0;
			switch (typeSize)
			{
			case	 1:
				type = ( packet.ReadByte() );
				types.Add(type);
				break;

            case	 2:
                	type = ( packet.ReadInt16() );
		            types.Add(type);
		            break;

			case	 3:
				type = ( packet.ReadInt24() );
				types.Add(type);
				break;

			case	 4:
				type = ( packet.ReadInt32() );
				types.Add(type);
				break;

		default:
			throw new MailException(
				"Invalid typeSize="	+	typeSize);
		// A typeSize of 0 means the items have no type field, so nothing is added to types.
		case	 0:
			break;
			}

			read += typeSize;

		    	int itemLength = 0;
			switch (itemLenSize)
			{
			case	 1:
				itemLength = ( packet.ReadByte() );
				break;

			case	 2:
				itemLength = ( packet.ReadInt16() );
				break;

			case	 3:
				itemLength = ( packet.ReadInt24() );
				break;

			case	 4:
			    	itemLength = ( packet.ReadInt32() );
				break;
				
			default:
			throw new MailException(
				"Invalid itemLenSize="	+	itemLenSize);
			}

			read += itemLenSize;

		    	byte[] item = packet.ReadBytes(itemLength);
			read += itemLength;

			items.Add(item);
		}

		return (read);
	}



	/// <summary>
	/// Walks the TLS 1.3 EncryptedExtensions block. ALPN and extension 57 are kept, server name and
	/// supported groups are accepted, and every other type, known or not, ends the handshake
	/// through FailWithAlert. Returns the bytes consumed, including the 2-byte block length, for
	/// comparison with the message length. It then sets StateEncryptedExtensions, which the
	/// following Certificate or CertificateRequest require.
	/// </summary>
	private	 int	 ParseEncryptedExtensions( PacketBuffer packet)
	{
		int total = packet.ReadInt16();
	    	int read = 0;
		while ( read < total )
		{
			// The type is masked to 0..65535 before the switch.
			int type = ( packet.ReadInt16() & 65535 );
			int length = ( packet.ReadInt16() );
	        // read advances by the declared length before the case runs, whatever the case itself
	        // reads.
	        read += 4	+	length;
			switch (type)
			{

			case	0://EXT_SERVER_NAME
				packet.Advance(length);
				break;

			case	1://EXT_MAX_FRAGMENT_LENGTH
				packet.Advance(length);
				FailWithAlert(47, "Unsupported extension: EXT_MAX_FRAGMENT_LENGTH");
				break;

			case	10://EXT_SUPPORTED_GROUPS
			    Support.ObjectList groups	=	new Support.ObjectList();
				// The group list must account for exactly the extension's length.
				if (ReadIntList(packet, 2, 2, groups) != length)
				{
					FailWithAlert(50, "Invalid EXT_SUPPORTED_GROUPS size.");
				}
				break;

			case  	14:
				packet.Advance(length);
				FailWithAlert( 47, "Unsupported extension: EXT_USE_SRTP");
				break;

			case  	15:
				packet.Advance(length);
				FailWithAlert( 47, "Unsupported extension: EXT_HEARTBEAT");
				break;

			case  	16://ALPN
				// The 2-byte list length is skipped, so position starts at 2 to count it. Each
				// name has a 1-byte length, and names are joined with commas. Example: a list
				// holding 02 "h2" gives "h2".
				packet.ReadInt16();
                		int position	= 2;
				this.selectedAlpn = "";
				while (position < length)
				{
					int nameLength = packet.ReadByte() & 255;
					if ((nameLength	>	0)	&&	(this.selectedAlpn.Length > 0))
						this.selectedAlpn += ",";

					if ( nameLength	>	0 )
						this.selectedAlpn += CodecUtilities.DecodeLatin1Bytes(packet.ReadBytes(nameLength));

		            position += ( nameLength	+	1 );
	               	}

				break;

			case  	19:
				packet.Advance(length);
				FailWithAlert( 47, "Unsupported extension: EXT_CLIENT_CERTIFICATE_TYPE");
				break;

			case  	42:
				packet.Advance(length);
				FailWithAlert( 47, "Unsupported extension: EXT_EARLY_DATA");
				break;

			// The whole body is kept as the session ticket, which is sent back as extension 57
			// when deferredEncryption is set.
			case  	57:

				sessionTicket = packet.ReadBytes(length);
				break;

			default:
				packet.Advance(length);
			  this.FailWithAlert( 47, "Unsupported extension: "	+	type );
				break;
			}
		}

		this.state = StateEncryptedExtensions;

		// 2 bytes for the extensions length
		 return ( read	+	2 );
	}

	/// <summary>
	/// Reads a NewSessionTicket: lifetime, age add, nonce, ticket and extension block. The return
	/// value counts every byte read, so the caller can compare it with the message length. Example:
	/// an 8-byte nonce, a 100-byte ticket and an empty extension block give 4+4+1+8+2+100+2 = 121.
	/// </summary>
	private	int	ParseNewSessionTicket( PacketBuffer packet)
	{
		int read = 0;

		// ticket lifetime
	    packet.ReadInt32();
	    read += 4;

		// ticket age add
	    packet.ReadInt32();
	    read += 4;

		// ticket nonce
	    int nonceLength = packet.ReadByte();
	    read += 1;
	    packet.ReadBytes(nonceLength);
	    read += nonceLength;

		// ticket
	    int ticketLength = packet.ReadInt16();
	    read += 2;
	    byte[] ticket = packet.ReadBytes(ticketLength);
	    read += ticket.Length;

	    	Support.ObjectList	types = new Support.ObjectList();

	    	Support.ObjectList	values = new Support.ObjectList();

	   return ( read + ReadTypedItems( packet, 2, 2, 2, types, values ) );
	}

	/// <summary>
	/// Handles one complete record: it decrypts the record when needed, joins it to a pending
	/// partial handshake message, and dispatches by content type. In ConnectedState the whole
	/// record, header included, is handed to the filter unparsed.
	/// </summary>
	private	 void	 ProcessRecord( PacketBuffer record)
	{
		PacketBuffer packet = record;
		PacketBuffer encryptedCopy = new PacketBuffer();

	    	if (state == ConnectedState)
		{
			DeliverData(packet.GetData(), 0, packet.GetLength());
			return;
		}

		byte contentType = packet.GetByteAt(0);
		// Under TLS 1.3 only records with outer type 23 are decrypted; others, such as a
		// compatibility ChangeCipherSpec, are read in clear.
		if (activeContext != null && activeContext.HasReadCipher())
		{
			if (!isTls13 || contentType == 23)
			{
				// The encrypted form is copied before decryption so the trace can show both forms.
				if (logEnabled)
					encryptedCopy.WriteBytes(record.ToArray());
				packet = DecryptIncoming(packet);
			}
		}

		// Called only for its check: GetHighestVersion throws when no version is enabled, which
		// ends the connection on its first record.
		if (activeContext == null && pendingContext == null)
		{
			GetHighestVersion();
		}

		int	length	= 0;

		// The saved start of a message is joined with this record's body (after its 5-byte header)
		// and handled as one handshake payload, with the content type forced to handshake.
		if(partialHandshake != null)
		{
			// continue a handshake message split across records
			byte[]	data	= TlsConstants.ConcatBytes
				(partialHandshake, packet.GetDataFrom(5));
			packet = new PacketBuffer(data);
			contentType = 22;
			length = ( data.Length );
			partialHandshake = null;
		}
		else
		{
			// Consumes the header so the position is at the body when the handlers run.
			contentType = packet.ReadByte();
			packet.ReadInt16();
			length = ( packet.ReadInt16() );
		}

	
	    	if (logEnabled)
			TraceRecord(packet,(encryptedCopy.GetLength()>0 ? encryptedCopy : null),false);


		switch (contentType)
		{
		case	 22:
			ProcessHandshakeRecord(packet, length);
			return;

		case	21:
			ProcessAlert(packet);
			return;

		case	20:
			// A server refuses ChangeCipherSpec before a master secret exists;
			// GenerateMasterSecret and DeriveHandshakeSecrets store the master secret in
			// pendingContext.ServerRandom.
			if (!isClient && pendingContext.ServerRandom == null)
			{
			    	UnexpectedMessage("ChangeCipherSpec");
			}
			ProcessChangeCipherSpec();
			return;

		case	 23:
			ProcessApplicationData(packet, length);
			return;

		default:
			// A server still waiting for a hello treats an unknown first byte as an SSLv2-format
			// record; in any other state the byte is an error.
			if (state == StateAwaitingHello)	//SSLv2 ClientHello
			{
			    ProcessSsl2Record(record);
			    return;
			}
			throw new MailException(ErrUnexpectedMessage, "SSL data packet with unknown Content Type");
		}
	}

	/// <summary>
	/// In an SSLv2-format record, a 15-bit length sits in a 2-byte header whose high bit is set,
	/// and only message type 1 (ClientHello) is accepted. The transcript restarts with the message
	/// bytes that follow the 2-byte header.
	/// </summary>
	private void ProcessSsl2Record(PacketBuffer record)
	{
			record.Rewind();
			int length = (record.ReadInt16() & 0x7fff);
			byte messageType	= record.ReadByte();

			if (messageType == 1)//ClientHello (SSL2)
			{
			    handshakeMessages = new PacketBuffer();

			    AppendHandshakeMessage(messageType, record, 2, length);
			    ProcessSsl2ClientHello(record);
			    return;
			}

			throw new MailException(ErrUnexpectedMessage, "SSL 2.0 not supported");
	}

	/// <summary>
	/// Type 0 (HelloRequest) is never added to the transcript.
	/// </summary>
	private	 void	 AppendHandshakeMessage( byte messageType, PacketBuffer packet, int	offset, int length)
	{
		if ( messageType ==	0 ) return;

		this.handshakeMessages.WriteBytesRange(
			packet.GetData(),
	  		offset, length
			);
	}

	/// <summary>
	/// Builds a record nonce by XORing the 8-byte big-endian sequence into the last 8 bytes of the
	/// IV obtained through CopyBytesOrEmpty. Example: an IV ending in 00 05 with sequence 3 ends in
	/// 00 06. The IV must be at least 8 bytes long.
	/// </summary>
	internal	 byte[]	 XorNonce( byte[] iv, long sequence)
	{
	    	byte[] nonce = CodecUtilities.CopyBytesOrEmpty( iv );
    		for ( int i = 0; i < 8; i++ )
		{
			nonce[( nonce.Length	-	i	-	1 )]
				^= (byte)( ( sequence >> ( i * 8 ) ) & 255L );
		}

		return nonce;
	}

	/// <summary>
	/// Turns one encrypted record into a clear record buffer with the same type and version, the
	/// plaintext length and the plaintext, rewound to its start. Authentication failures send a
	/// fatal alert and throw ErrBadRecordMac.
	/// </summary>
	private	 PacketBuffer	 DecryptIncoming( PacketBuffer record)
	{
		PacketBuffer output = new PacketBuffer();

		byte contentType = record.ReadByte();
		
		short version = record.ReadInt16();

		int length = record.ReadInt16();

		if (activeContext.ReadState.cipher.IsAead())
		{
		    PacketBuffer nonce = new PacketBuffer();

		    PacketBuffer	additionalData	=	new PacketBuffer();

		    byte[] cipherText = EmptyBytes.Value;
		    byte[] tag = EmptyBytes.Value;

		    if(isTls13)
		    {
				// A TLS 1.3 record must be longer than the tag, so that at least the inner type
				// byte is present.
				if (length <= activeContext.ReadState.cipher.GetTagLength())
				{
					SendAlert(2, 50);
					throw new MailException(ErrBadRecordMac, "AEAD encrypted packet is too short.");
				}
	 	    	byte[]	iv	=	activeContext.ReadState.ComputeHash();
				long sequence = activeContext.ReadState.NextSequence();
				nonce.WriteBytes(XorNonce(iv,sequence));
	            // Everything but the final tag is ciphertext; the additional data is the outer
	            // header exactly as received, length included.
	            cipherText = record.ReadBytes( record.GetRemaining() - (activeContext.ReadState.cipher.GetTagLength()) );
		        tag = record.ReadBytes(activeContext.ReadState.cipher.GetTagLength());
				additionalData.WriteByte(contentType);
				additionalData.WriteInt16(version);
				additionalData.WriteUInt16(length);
		    }
		    else
		    {
				// A TLS 1.2 AEAD record needs the 8-byte explicit nonce plus the tag, and its
				// additional data carries the plaintext length. Example: record length 45 with a
				// 16-byte tag leaves 21 plaintext bytes.
				if (length < (8 + activeContext.ReadState.cipher.GetTagLength()))
				{
					SendAlert(2, 50);
					throw new MailException(ErrBadRecordMac, "AEAD encrypted packet is too short.");
				}
				long sequence = activeContext.ReadState.NextSequence();
		        byte[] explicitNonce = record.ReadBytes(8);

				int cipherLength	= length	-	8	-	(activeContext.ReadState.cipher.GetTagLength());
				// The nonce is the cipher's implicit IV followed by the 8 explicit bytes taken
				// from the record.
				nonce.WriteBytes(activeContext.ReadState.cipher.GetImplicitIv());
				nonce.WriteBytes(explicitNonce);
				additionalData.WriteInt64(sequence);
				additionalData.WriteByte(contentType);
				additionalData.WriteInt16(version);
				additionalData.WriteUInt16(cipherLength);

				cipherText = record.ReadBytes(cipherLength);
		   		tag = record.ReadBytes(activeContext.ReadState.cipher.GetTagLength());
			}

			// Any exception while decrypting becomes a fatal alert and ErrBadRecordMac. This
			// includes a failed tag check and an all-zero TLS 1.3 plaintext, whose type index
			// falls outside the array. The original message is only traced.
			try
			{
				activeContext.ReadState.cipher.SetAeadParameters(nonce.ToArray(), additionalData.ToArray(), tag);
	             if (traceEnabled)
	             {
		            TraceBytes("AEAD decrypt Nonce", nonce.ToArray());
			        TraceBytes("AEAD decrypt additional_data", additionalData.ToArray());
				    TraceBytes("AEAD decrypt tag", tag);
			        TraceBytes("AEAD encrypt Key", activeContext.ReadState.cipher.GetKey());
				    TraceBytes("AEAD encrypted data", cipherText);
	             }

	             byte[] plain	=	activeContext.ReadState.cipher.Decrypt( cipherText );
			    TraceBytes("PlainText from Decrypted", plain);

			   	if(isTls13)
				{
					// the real content type follows the data, before the zero padding
					   int paddingLength=0;
					   // Trailing zero bytes are padding, and the last non-zero byte is the real
					   // type. Example: "hi", 0x17, 0, 0 gives padding 2, type 0x17 and data "hi".
					   for (int index = plain.Length - 1; index >= 0; index--)
					   {
						   if (plain[index] != 0)
							   break;
						   paddingLength++;
					   }

					byte	realContentType=	plain[plain.Length-paddingLength-1];
				       if (traceEnabled)
					    this.TraceLine(("Data realContentType:"+	realContentType));

					   plain	=	CodecUtilities.SliceBytes(plain,0,plain.Length-paddingLength-1);
					   output.WriteByte(realContentType);
				}
			    else
			    	output.WriteByte(contentType);

			    output.WriteInt16(version);

		        TraceBytes("AEAD decrypted plaintext", plain);

				output.WriteUInt16(plain.Length);
				output.WriteBytes(plain);
			}
			catch (Exception error)
			{
				if (traceEnabled)
					TraceLine("AEAD decrypt failed. (" + MailException.GetMessageText(error) + ")");
				SendAlert(2, 20);
				throw new MailException(ErrBadRecordMac, "AEAD decrypt failed.");
			}
		}
		else
		{
		    	// For block and stream ciphers the record body is decrypted as a whole, then the
		    	// IV, padding and MAC are checked and stripped.
		    	output.WriteByte(contentType);
			output.WriteInt16(version);

		    	byte[] encrypted = record.ReadBytes( length );

		    	TraceBytes("Encrypted data", encrypted);

		    	byte[] decrypted = activeContext.ReadState.cipher.Decrypt( encrypted );
		    	TraceBytes("Decrypted data", decrypted);

		    	int decryptedLength	=	( decrypted.Length );
		    	int padLength = 0;
		    	int start = 0;
			if ( !activeContext.ReadState.cipher.IsStreamCipher() )
			{
				// The last byte is the pad length and must be less than the decrypted size.
				padLength =
					( decrypted[decryptedLength	-	1]
					  & 255 );

				if ( padLength >= decryptedLength )
				{
					SendAlert(2, 20);
					throw new MailException(ErrBadRecordMac, "Invalid padding found in encrypted packet");
				}

				// From TLS 1.1 on, the first block is the explicit IV and is skipped.
				if ( activeContext.IsTls11OrLater() )
				{
					start += ( activeContext.ReadState.cipher.GetIvLength() );
				}
			}


			// Strip padding
			int macLength	= activeContext.ReadState.cipher.GetMacLength();
			// The data ends before the MAC and, for block ciphers, before the padding and its
			// length byte. Example: 64 decrypted bytes with a 16-byte IV, a 20-byte MAC and pad
			// length 11 give dataEnd = 64-20-12 = 32, so the data is bytes 16 to 31.
			int dataEnd = decryptedLength - macLength
				- 	( activeContext.ReadState.cipher.IsStreamCipher() ? 0 : ((padLength + 1)));
			// The read sequence number is consumed before the MAC check, so it advances even for a
			// record that then fails.
			long sequence = activeContext.ReadState.NextSequence();

			byte[] mac = 
					ComputeRecordMac(
						activeContext.ReadState,
						decrypted, start, ( dataEnd	-  start ),
						sequence, contentType
						);

			// From TLS 1.0 on, every padding byte must equal the pad length; SSL 3.0 padding
			// contents are not checked.
			if ( !activeContext.ReadState.cipher.IsStreamCipher() 	&&	activeContext.IsTls10OrLater() )
			{
				for ( int i = decryptedLength	-	2; i
					> ( decryptedLength	-	1	-	padLength ); i--
					)
				{
					if ( decrypted[i]
						!=	( byte )(padLength) )
					{
						SendAlert(2, 20);
						throw new MailException(ErrBadRecordMac, "Invalid padding found in encrypted packet");
					}
				}
			}


			// The received MAC sits right after the data and must match the computed one byte for
			// byte.
			for ( int i = 0; i < macLength; i++ )
			{
				if ( decrypted[( dataEnd	+	i )]	
					!= 	mac[i] )
				{
					SendAlert(2, 20);
					throw new MailException(ErrBadRecordMac, "Invalid MAC found in encrypted packet");
				}
			}


			output.WriteUInt16(( dataEnd	-	start ));
			output.WriteBytesRange(decrypted, start, ( dataEnd	-	start ));
		}


		output.Rewind();

		return output;
	}

	// Keep the bytes of an incomplete record for the next read.
	private	 void	 SavePending( PacketBuffer packet, int offset)
	{
		// An empty tail clears pendingInput instead of storing a zero-length array.
		int remaining = ( packet.GetLength()	-  offset );

		if ( remaining	==	0 )
		{
			pendingInput = null;
			return;
		}


		pendingInput = packet.GetDataFrom(offset);
	}


	/// <summary>
	/// Returns the whole record starting at offset, or saves the rest and returns null when the
	/// record is not yet complete. Example: 3 bytes left, or a header announcing 100 body bytes
	/// with only 60 present, both end up in pendingInput.
	/// </summary>
	private	 PacketBuffer	 ExtractRecord( PacketBuffer packet, int offset)
	{
	        int available = ( packet.GetLength()	-  offset );

		if ( available < 5 )
		{
			SavePending(packet, offset);
			return null;
		}

		int length, total;

		// A known content type byte means a normal 5-byte header followed by the length it
		// announces.
		if ( TlsConstants.IsContentType(packet.GetByteAt(offset)) )
		{
			length = packet.GetInt16At(offset	+	3);

			if ( available	<	( length	+	5 ) )
			{
				SavePending(packet, offset);
				return null;
			}

		       total = ( length ) + (5);
			return new PacketBuffer
		        ( packet.GetData(), offset, total );
		}


		// A client accepts only normal records; anything else ends the handshake.
		if ( isClient )
		{
			throw new MailException
				( ErrHandshakeFailed, "Unrecognized SSL packet data received." );
		}


		// The SSLv2 record spans its 2-byte header plus the 15-bit length.
		int ssl2Length = ( packet.GetInt16At(0) & 32767 ); // SSLv2 header: MSB is set
		if ( available < ( ssl2Length	+	2 ) )
		{
			SavePending(packet, offset);
			return null;
		}

		return new PacketBuffer( packet.GetData(), offset, ( ssl2Length + 2 ) );
	}

	/// <summary>
	/// Processes records back to back from the start of the input. The loop stops when
	/// ExtractRecord returns null, which also stores the unfinished tail, or clears pendingInput
	/// when the input ended exactly on a record boundary.
	/// </summary>
	private	 void	 ProcessInput( PacketBuffer input)
	{
		int offset = 0;

		bool more = true;
		while (more)
		{
			 PacketBuffer record = ExtractRecord(input, offset);
			if ( ! ( record == null || record.GetLength() == 0 ) )
			{
				offset += ( record.GetLength() );
				ProcessRecord(record);
			}
			else
			{
				more = false;
			}
		}
	}



	/// <summary>
	/// Hands decrypted data to the filter and keeps whatever it refuses in pendingAppData. Older
	/// pending bytes go first; if they are still not fully taken, the new record is appended behind
	/// them without being offered, which keeps the order. Example: with 10 bytes pending, the
	/// filter takes 4 and a 100-byte record arrives, so pendingAppData becomes the remaining 6
	/// followed by the 100.
	/// </summary>
	private	 void	 ProcessApplicationData( PacketBuffer packet, int length)
	{
		if (this.filter != null)
		{
			int delivered = 0;

			int position = packet.GetPosition();
			byte[] data = packet.GetData();
			if (this.pendingAppData != null)
			{
				delivered = this.DeliverData(this.pendingAppData, 0, this.pendingAppData.Length);
				if (delivered < this.pendingAppData.Length)
				{
					PacketBuffer combined = new PacketBuffer(this.pendingAppData.Length - delivered + length);
					combined.WriteBytesRange(this.pendingAppData, delivered, this.pendingAppData.Length - delivered);
					combined.WriteBytesRange(data, position, length);
					this.pendingAppData = combined.GetData();
					return;
				}
			}

			delivered = this.DeliverData(data, position, length);
			if (delivered < length)
			{
				this.pendingAppData = CodecUtilities.SliceBytes(data, position	+	delivered, length	-  delivered);
				return;
			}

			this.pendingAppData = null;
		}
	}

	/// <summary>
	/// Returns how many bytes the filter took; with no filter, everything counts as taken.
	/// </summary>
	private	 int	 DeliverData( byte[] data, int offset, int	length)
	{
		if (this.filter != null)
			return this.filter.ReadBytes(data, offset, length);

		return length;
	}

	/// <summary>
	/// Offers any pending data to the filter once, before a close is handled.
	/// </summary>
	private	 void	 FlushPendingData()
	{
		if (this.filter != null && this.pendingAppData !=	null)
		{
			this.DeliverData(this.pendingAppData, 0, this.pendingAppData.Length);
		}
	}

	/// <summary>
	/// Adds the alert bytes to the transcript under type 21, which AppendHandshakeMessage does not
	/// filter out.
	/// </summary>
	private void StoreAlert(PacketBuffer packet)
	{
		AppendHandshakeMessage(21, packet, 0, packet.GetLength());
	}

	/// <summary>
	/// Description 0 closes: pending data is flushed, a close reply is sent unless the connection
	/// is already closed, and the state becomes ConnectedState. Any other fatal (level 2) alert is
	/// reported through HandleError without throwing; all other alerts only raise a status line.
	/// </summary>
	private	 void	 ProcessAlert( PacketBuffer packet)
	{
		byte level = packet.ReadByte();
		byte description = packet.ReadByte();
		String alertName=TlsConstants.AlertName(description,isTls13);
		if (this.isTls13&& description == 1)
		{
			this.StoreAlert(packet);
		}
		if (description == 0)
		{
            this.FlushPendingData();
            this.FireStatus("Received ALERT_CLOSE_NOTIFY, closing SSL connection");
			if (this.state != ConnectedState)
			{
				try
				{
				    // A failure to send the reply is swallowed so that the state still changes.
				    SendAlert(1, 0);
				}
	            catch (MailException)
				{
				}
			}

			this.state = ConnectedState;
			return;
		}


		if (level == 2)
		{
			this.HandleError(new MailException(ErrBadRecordMac, "Received fatal alert: "	+	alertName));
			return;
		}

	    	this.FireStatus( "Warning Alert: "	+	alertName );
	}

	/// <summary>
	/// Switches the read direction to the negotiated keys. The first time, the pending context is
	/// adopted; its read state is installed and reset, its other values are copied, and the hash
	/// algorithm is refreshed.
	/// </summary>
	private	 void	 ProcessChangeCipherSpec()
	{
		if ( this.activeContext == null )
		{
			this.activeContext =	this.pendingContext;
		}

		this.activeContext.ReadState = this.pendingContext.ReadState;
		this.activeContext.ReadState.Reset();
		this.FireStatus("ChangeCipherSpec message received. Switching read context");
		this.activeContext.CopyFrom(this.pendingContext);
		this.activeContext.UpdateHashAlgorithm();
	}


	/// <summary>
	/// A record can carry several handshake messages or only part of one; each message's size is
	/// its 3-byte length plus 4. A message shorter than the rest is copied out, one that ends the
	/// record is handled in place, and one that runs past the end is kept in partialHandshake.
	/// Example: 120 bytes holding messages of 40 and 80 are handled in two passes.
	/// </summary>
	private	 void	 ProcessHandshakeRecord( PacketBuffer packet, int length)
	{
		while (length > 0)
		{
			int position = packet.GetPosition();
			int messageLength = ( packet.GetInt24At(( position + 1 )) + 4 );

			if (messageLength ==	length)
			{
				this.ProcessHandshakeMessage(packet);
				this.partialHandshake	=	null;
				length -= messageLength;
			}
			else if (messageLength	<	length)
			{
				PacketBuffer	message = new PacketBuffer(packet.ReadBytes(messageLength));
				this.ProcessHandshakeMessage(message);
				this.partialHandshake	=	null;
				length -= messageLength;
			}
		    else
		    {
				this.partialHandshake = packet.GetDataFrom(position);
				length = 0;
			}
		}
	}

	/// <summary>
	/// Accepts bare handshake messages (4-byte header and body, no record layer), joined to any
	/// saved tail under inputLock. Each complete message is processed, and what remains is saved in
	/// pendingInput for the next call.
	/// </summary>
	public	 void	 ReceiveHandshakeBytes( byte[] data)
	{
	    	PacketBuffer packet = null;
    		lock (inputLock)
		{
			int pendingLength = ( pendingInput != null ) ? pendingInput.Length : 0;
			packet = new PacketBuffer
				( pendingLength	+	data.Length );
			if ( pendingLength	>	0 )
			{
				packet.WriteBytes(pendingInput);
			}


			packet.WriteBytes(data);
		}


	    packet.Rewind();

	    	while ( packet.GetRemaining()	>	4 )
		{
			// The 3-byte length after the type byte is read without moving the position, so an
			// incomplete message stays intact.
			int length = ( CodecUtilities.DecodeIntBigEndian
				( packet.GetBytesAt(( packet.GetPosition()	+	1 ), 3 ), 0, 3 ) );

	        if ( packet.GetRemaining()	<	( length	+	4 ) )
				break;

			PacketBuffer message = new PacketBuffer( packet.ReadBytes(( length	+	4 )) );
			this.ProcessHandshakeMessage(message);
		}


		lock (inputLock)
		{
			pendingInput = packet.ReadBytes(packet.GetRemaining());
		}
	}

	/// <summary>
	/// Dispatches one handshake message by type. Most types are added to the transcript before
	/// processing. CertificateVerify and Finished are added after, because their checks hash the
	/// transcript without themselves, and NewSessionTicket is never added.
	/// </summary>
	public	 void	 ProcessHandshakeMessage( PacketBuffer message)
	{
	    	int start = message.GetPosition();

	    	byte messageType =	message.ReadByte();

	    	int length = message.ReadInt24();
	        int total = length	+	4;
		
	    	switch (messageType)
	    	{
		// The ticket is parsed only so its length can be checked.
		case	 4://NEW_SESSION_TICKET
			if (traceEnabled)
			    	TraceBytes("NEW_SESSION_TICKET", message.GetBytesAt(start, total));

			if (ParseNewSessionTicket(message) != length)
			{
			    this.FailWithAlert(50, "Invalid NEW_SESSION_TICKET length.");
			    return;
			}

	                break;

		case	 8://ENCRYPTED_EXTENSIONS
			if (traceEnabled)
			    	TraceBytes("EncryptedExtensions", message.GetBytesAt(start, total));
			this.AppendHandshakeMessage(messageType, message, start, total);

			if (ParseEncryptedExtensions(message) != length)
			{
			    this.FailWithAlert(50, "Invalid Encrypted Extensions length.");
			    return;
			}
			break;

		case	1://CLIENT_HELLO
			// A ClientHello starts a fresh transcript, except the second one after a TLS 1.3
			// HelloRetryRequest, which must follow the retry's synthetic hash entry.
			if( !isTls13 || (pendingContext == null) || !pendingContext.IsResuming)
			{
	            	handshakeMessages = new PacketBuffer();
			}
			AppendHandshakeMessage(messageType, message, start, total);

	                if (traceEnabled)
			    TraceBytes("ClientHello", message.GetBytesAt(start, total));
	                ProcessClientHello(message, length);
			return;

		case	2://SERVER_HELLO
			if (traceEnabled)
			    	TraceBytes("ServerHello", message.GetBytesAt(start, total));
	            	AppendHandshakeMessage(messageType, message, start, total);
	                ProcessServerHello(message, length);
			return;

		case	 11:
                        if (traceEnabled)
			    	TraceBytes("CERTIFICATE", message.GetBytesAt(start, total));
			AppendHandshakeMessage(messageType, message, start, total);
		               ProcessCertificate(message, length);
			return;

		case	 12:
			AppendHandshakeMessage(messageType, message, start, total);
			ProcessServerKeyExchange(message, length);
			return;

		case	 13:
			AppendHandshakeMessage(messageType, message, start, total);
			if (isTls13)
				ProcessTls13CertificateRequest(message, length);
			else
				ProcessCertificateRequest(message, length);
			return;

		case	 15:
			if (this.traceEnabled)
			    	this.TraceBytes("CERTIFICATE_VERIFY", message.GetBytesAt(start, total));
			ProcessCertificateVerify(message, length);
                        this.AppendHandshakeMessage(messageType, message, start, total);
			return;

		case	 14:
			this.AppendHandshakeMessage(messageType, message, start, total);
			this.ProcessServerHelloDone(length);
			return;

		// The key exchange sets the master secret, so record keys can be derived right after it.
		case	 16:
			this.AppendHandshakeMessage(messageType, message, start, total);
			this.ProcessClientKeyExchange(message, length);
			this.DeriveKeys(this.pendingContext);
			return;

		case	 20:
				if (traceEnabled)
			    		TraceBytes("FINISHED", message.GetBytesAt(start, total));
				this.ProcessFinished(message, length);
				this.AppendHandshakeMessage(messageType, message, start, total);

				// Under TLS 1.3, a client derives application secrets from the transcript through
				// the server's Finished. It sends Certificate and CertificateVerify if a
				// CertificateRequest set UsesExtendedMasterSecret, then its Finished, and both
				// sides switch to application keys. Before TLS 1.3, the side that has not yet sent
				// its Finished answers: the client of a resumed session or the server of a full
				// handshake.
				if (this.isTls13)
				{
					if (pendingContext.IsClientSide)
					{
					        DeriveApplicationSecrets( false );
						if(pendingContext.UsesExtendedMasterSecret)
						{
						   	this.SendCertificate();
							this.SendCertificateVerify();
						}
						this.SendFinished(this.pendingContext);
					}

					this.ActivateTrafficKeys(this.pendingContext);

				}
				else if ( (isClient &&	sessionResumed)
						||
					   (!isClient &&	!sessionResumed)   )
				{
					this.SendChangeCipherSpec();
					this.SendFinished(this.pendingContext);
				}

				// Every Finished ends the handshake here, whichever side sends last.
				this.CompleteHandshake();
				return;

		case	 0:
			this.ProcessHelloRequest(message, length);
			return;

		case	 6://HELLO_RETRY_REQUEST
				if (traceEnabled)
			    	TraceBytes("Tls_1_3_HELLO_RETRY_REQUEST", message.GetBytesAt(start, total));

				this.AppendHandshakeMessage(messageType, message, start, total);
				this.ProcessHelloRetryRequest(message, length);
				return;

		default:
				this.FireStatus("Unexpected Handshake message: "+messageType);
			break;
		}
	}

	/// <summary>
	/// Derives the TLS 1.3 application traffic secrets and the exporter secret from the master
	/// secret (activeContext.ServerRandom) and the transcript hash at this point. The client and
	/// server keys and IVs are kept in the context's VerifyData, FinishedHash, HandshakeMessages
	/// and PreMasterSecret fields, where ActivateTrafficKeys picks them up.
	/// </summary>
	private	 void	 DeriveApplicationSecrets( bool isServer)
	{
	       byte[] messages = ( this.GetHandshakeMessages() );
		this.TraceBytes("data for h4, hsMessages", messages);

		byte[] messagesHash = activeContext.ComputeHashOfMessages(messages);
		this.TraceBytes("h4", messagesHash);

		// The isServer flag selects which of the context's version policies supplies the hash and
		// the key sizes.
		CipherValidator cipher = this.activeContext.GetVersionPolicy(isServer);

		this.clientTrafficSecret = CipherValidator.DeriveSecret(cipher.GetHashAlgorithm(),
			this.activeContext.ServerRandom,
			TlsConstants.ClientAppTrafficLabel,
			messagesHash,
			TlsConstants.Tls13PrefixLabel);
        		this.TraceBytes("context.Tls13_ClientTrafficSecret", this.clientTrafficSecret);

		this.serverTrafficSecret = CipherValidator.DeriveSecret(cipher.GetHashAlgorithm(),
			this.activeContext.ServerRandom,
			TlsConstants.ServerAppTrafficLabel,
			messagesHash,
			TlsConstants.Tls13PrefixLabel);
        		this.TraceBytes("context.Tls13_ServerTrafficSecret", this.serverTrafficSecret);

        		// The exporter secret is kept in ServerWriteSecret.
        		this.activeContext.ServerWriteSecret	= CipherValidator.DeriveSecret(cipher.GetHashAlgorithm(),
			this.activeContext.ServerRandom,
			TlsConstants.ExporterSecretLabel,
			messagesHash,
			TlsConstants.Tls13PrefixLabel);
        		this.TraceBytes("context.Tls13_ExportSecret", this.activeContext.ServerWriteSecret);

		// Client key and IV go into VerifyData and FinishedHash; the server key and IV follow into
		// HandshakeMessages and PreMasterSecret.
		this.activeContext.VerifyData = CipherValidator.ExpandLabel(cipher.GetHashAlgorithm(),
			clientTrafficSecret, CodecUtilities.EncodeLatin1Bytes("key"),
			EmptyBytes.Value,
			cipher.GetKeyLength(),
			TlsConstants.Tls13PrefixLabel	);
		this.TraceBytes("context.Tls13_ClientTrafficKey", this.activeContext.VerifyData);

		this.activeContext.FinishedHash = CipherValidator.ExpandLabel(cipher.GetHashAlgorithm(),
			this.clientTrafficSecret, CodecUtilities.EncodeLatin1Bytes("iv"),
			EmptyBytes.Value,
			cipher.GetIvLength(),
			TlsConstants.Tls13PrefixLabel	);
		this.TraceBytes("context.Tls13_ClientTrafficIV", this.activeContext.FinishedHash);

		this.activeContext.HandshakeMessages = CipherValidator.ExpandLabel(cipher.GetHashAlgorithm(),
			this.serverTrafficSecret, CodecUtilities.EncodeLatin1Bytes("key"),
			EmptyBytes.Value,
			cipher.GetKeyLength(),
			TlsConstants.Tls13PrefixLabel	);
		this.TraceBytes("context.Tls13_ServerTrafficKey", this.activeContext.HandshakeMessages);

		this.activeContext.PreMasterSecret = CipherValidator.ExpandLabel(cipher.GetHashAlgorithm(),
			this.serverTrafficSecret, CodecUtilities.EncodeLatin1Bytes("iv"),
			EmptyBytes.Value,
			cipher.GetIvLength(),
			TlsConstants.Tls13PrefixLabel	);

		this.TraceBytes("context.Tls13_ServerTrafficIV", this.activeContext.PreMasterSecret);
	}



	/// <summary>
	/// A HelloRequest is acted on only after a handshake has finished (StateRenegotiate) and is
	/// ignored during one. When renegotiation is off, a warning alert is sent and nothing else
	/// happens; otherwise a new ClientHello goes out.
	/// </summary>
	private	 void	 ProcessHelloRequest( PacketBuffer message, int length)
	{
		this.FireStatus("HelloRequest message received; "+
		         "server wants to renegotiate connection");
		if (this.state != StateRenegotiate)	return;

		if (!this.GetAllowRenegotiation())
		{
			this.FireStatus("Renegotiate is disabled. Send NO_RENEGOTIATION alert message.");
			this.SendAlert( 1, 100);
			return;
		}

	    	this.SendClientHello();
	}

	/// <summary>
	/// Client side of a HelloRetryRequest that arrives as type 6. A second retry is fatal, the
	/// extension list must fill the message exactly, and the group in key_share (51) must be one of
	/// AllGroupList. The group is stored in MessageSequence so that BuildClientExtensions sends
	/// only that key share in the new ClientHello.
	/// </summary>
	private	 void	 ProcessHelloRetryRequest( PacketBuffer message, int length)
	{
		if (this.pendingContext.IsResuming)
		{
			FailWithAlert(10, "HELLO_RETRY_REQUEST can only be sent once.");
		}

		this.pendingContext.IsResuming = true;

		message.ReadInt16();//skip version

		int read = 2;

		Support.ObjectList types = new Support.ObjectList();

		Support.ObjectList values = new Support.ObjectList();

		if ( (read + ReadTypedItems(message, 2, 2, 2, types,
			 values)) != length)
		{
			this.FailWithAlert(50, "Invalid length of HELLO_RETRY_REQUEST");
		}

		int groupId = 0;
		for ( int i = 0; i < types.GetCount(); i++ )
		{
		    if ( (int)types.GetItem(i) ==	51 )
			{
				byte[]	value = (byte[])values.GetItem(i);
			       // The first two bytes of the key_share body form the group id. Example: 00 1D
			       // gives 29.
			       groupId = (value[0] & 255);
		        groupId <<= 8;
			       groupId |= (value[1] & 255);
				break;
			}
		}

		if (groupId == 0)
		{
			this.FailWithAlert(50, "Cannot find group id in HELLO_RETRY_REQUEST");
		}


		bool found = false;
	    	foreach (string groupName in CodecUtilities.SplitByAnyChar( AllGroupList,
				",", true, false))
		{
			if ( TlsConstants.GetGroupId(groupName) == groupId )
			{
				found = true;
				break;
			}
		}
		if (!found)
		{
			this.FailWithAlert( 50, 
		"Cannot find a matching group id in HELLO_RETRY_REQUEST, the selected groupid is: "+groupId);
		}


		this.pendingContext.MessageSequence = groupId;
		this.SendClientHello();
	}

	/// <summary>
	/// Server side of a ClientHello. It checks the state, creates or keeps the context, and
	/// negotiates version, suite, compression, signature scheme and group. It lets the
	/// connection-request handler swap the certificate, then sends the server flight, or a
	/// HelloRetryRequest when no usable TLS 1.3 key share came.
	/// </summary>
	private	 void	 ProcessClientHello( PacketBuffer message, int length)
	{
		this.FireStatus("ClientHello message received");

		// A refusal is a warning alert; the connection keeps its current state.
		if ((state ==  StateRenegotiate)
			&& !GetAllowRenegotiation())
		{
			FireStatus("Renegotiate is disabled. Send NO_RENEGOTIATION alert message.");
			SendAlert( 1, 100);
			return;
		}

	    	if (  (state != StateRenegotiate)  &&	(state != StateAwaitingHello)  )
		{
			this.UnexpectedMessage("ClientHello");
		}


		this.FireStatus(this.FormatEnabledVersions());

		// The second ClientHello of a TLS 1.3 retry keeps the context built for the first one.
		if ( !isTls13 || pendingContext == null || !pendingContext.IsResuming)
		{
			this.pendingContext = this.CreateContext();
		}

		short version	=	message.ReadInt16();
		// The client's legacy version is stored in CipherSuite; ProcessRsaClientKeyExchange later
		// compares the pre-master secret's first two bytes with it.
		this.pendingContext.CipherSuite = version;

		// NegotiateVersion caps the version at 771 and steps down past disabled versions;
		// supported_versions may still raise it to TLS 1.3 further on.
		version = this.NegotiateVersion(version);
		this.pendingContext.ProtocolVersion = version;

		// The 32-byte client random is stored in MasterSecret, the field ComputeTlsMasterSecret
		// and DeriveKeys read as client random.
		this.pendingContext.MasterSecret = message.ReadBytes(32);

		byte[] sessionId = message.ReadBytes( message.ReadByte() );
		// A hit in the server's session cache marks a resumption, which SendServerHandshake
		// carries out.
		CachedCertificate session = this.FindSession(sessionId);
		if (session !=	null)
		{
		    	this.FireStatus( "Resuming previous SSL session.");
		}


		// Each suite takes two bytes, so the byte count is halved.
		int suiteCount = message.ReadInt16() / 2;
		int[] suites = new int[suiteCount];
		for ( int i = 0; i < suiteCount; i++ )
		{
			suites[i] = message.ReadInt16() & 65535;
		}
		this.FireStatus(FormatCipherSuites(suites));


		// Only the null method (0) is accepted; without it the client gets a fatal alert.
		byte[] compressionMethods = message.ReadBytes( message.ReadByte() );
		int compression = -1;
		for ( int i = 0; i < compressionMethods.Length; i++ )
		{
			if ( compressionMethods[i] ==	0 )
			{
				compression = ( compressionMethods[i] );
				break;
			}
		}

		if ( compression !=	0 )
		{
			this.SendAlert( 2, 40);
			throw new MailException(
				ErrUnexpectedMessage, "Could not agree on a compression method");
		}


		Support.ObjectList	extensionTypes = new Support.ObjectList();

		Support.ObjectList extensionValues = new Support.ObjectList();
		 
		int remaining = ( message.GetRemaining() );
		// If any bytes remain, they must parse as one extension block that ends exactly at the end
		// of the message.
		if ( (remaining > 0)
			&&
			(ReadTypedItems(message, 2,
				2,
				2, extensionTypes, extensionValues)
			!= remaining)
			)
		{
			this.FailWithAlert(50, "Invalid Extensions.");
		}



		Support.ObjectList	keyShareGroups = new Support.ObjectList();
		Support.ObjectList	keyShareValues = new Support.ObjectList();
		Support.ObjectList	tls13Groups = new Support.ObjectList();
		Support.ObjectList	ecdheGroups = new Support.ObjectList();
		Support.ObjectList	signatureSchemes = new Support.ObjectList();
		for ( int i = 0; i < extensionTypes.GetCount(); i++ )
		{
			int extensionType = ( (int)extensionTypes.GetItem(i) );
			byte[] extensionData = 
				( (byte[])extensionValues.GetItem(i) );
			switch (extensionType)
			{
			case	0:
				break;

			case	16:
				break;

			// Takes the first usable entry of the client's list. A TLS 1.3 version is taken
			// directly when TLS 1.3 is enabled; other versions go through NegotiateVersion and are
			// skipped when it throws.
			case	43://EXT_SUPPORTED_VERSIONS
				Support.ObjectList versions = new Support.ObjectList();

				ReadIntList(new PacketBuffer(extensionData), 1,
					2, versions);
				for ( int j = 0; j < versions.GetCount(); j++ )
				{
					version = ( (short)((int)versions.GetItem(j) & 65535) );
					try
					{
						if (  !TlsContext.IsTls13Version(version)  || 
							!SupportsTls13())
						{
							version = this.NegotiateVersion(version);
						}

						isTls13 = TlsContext.IsTls13Version(version);
						pendingContext.ProtocolVersion = version;
					}
					catch (Exception)
					{
						continue;
					}

					break;
				}
				break;

			case	10://EXT_SUPPORTED_GROUPS
			{
				Support.ObjectList groups = new Support.ObjectList();

				if ( ReadIntList(new PacketBuffer(extensionData), 2,
					2, groups) != extensionData.Length )
				{
					this.FailWithAlert(50, "Invalid EXT_SUPPORTED_GROUPS");
				}
				// Each client group is kept in tls13Groups if listed in keyGroupsTls13 and in
				// ecdheGroups if listed in namedGroups, in the client's order.
				String[] tls13Names 
		= CodecUtilities.SplitByAnyChar( keyGroupsTls13,
					",", true, false);
				String[] ecdheNames =  CodecUtilities.SplitByAnyChar( namedGroups,
					",", true, false);
				for (int j = 0; j < groups.GetCount(); j++ )
				{
					int groupId = ( (int)groups.GetItem(j) );
					for (int k = 0;
					     k < tls13Names.Length; k++ )
					{
						if (TlsConstants.GetGroupId(
							    tls13Names[k]
							  ) == groupId)
						{
							tls13Groups.Add(groupId);
							break;
						}
					}


					for ( int k = 0; k < ecdheNames.Length; k++ )
					{
						if (TlsConstants.GetGroupId(ecdheNames[k]) == groupId)
						{
							ecdheGroups.Add(groupId);
							break;
						}
					}
				}
			}
			break;

			case	51://EXT_KEY_SHARE
				if ( ReadTypedItems(new PacketBuffer(extensionData),
					2,
					2,
					2,
					keyShareGroups, keyShareValues)
				!= extensionData.Length )
				{
					this.FailWithAlert(50, "Invalid EXT_KEY_SHARE");
				}
				break;

			case	45://EXT_PSK_KEY_EXCHANGE_MODES
			{
			    	// The modes list is read only to check that its count matches the extension
			    	// length.
			    	PacketBuffer modes = new PacketBuffer(extensionData);
				for ( int count = modes.ReadByte(); count > 0; count-- )
				{
					modes.ReadByte();
				}
				if (modes.GetRemaining() == 0)
					break;


				this.FailWithAlert(50, "Invalid EXT_PSK_KEY_EXCHANGE_MODES");
				break;
			}

			case	13://EXT_SIG_ALG
				if ( ReadIntList(new PacketBuffer(extensionData), 2,
					2, signatureSchemes) != extensionData.Length )
				{
					this.FailWithAlert(50, "Invalid EXT_SIG_ALG");
				}
				break;
			}
		}

		// Only suites CipherValidator can name, and schemes whose TlsConstants name is more than
		// the bare number, are passed to the handler.
		string suiteNames = "";
		string schemeNames = "";

		for ( int i = 0; i <  suites.Length; i++ )
		{
			string suiteName = ( CipherValidator.GetSuiteName( suites[i] ) );
			if (!suiteName
				.StartsWith( "Unknown",
					      StringComparison.Ordinal))
			{
				if (suiteNames.Length
						> 0)
				{
					suiteNames +=
						",";
				}
				suiteNames += suiteName;
			}
		}


		for ( int i = 0; i < signatureSchemes.GetCount(); i++ )
		{
			string schemeName= ( TlsConstants.GetSignatureSchemeName
			( (int)signatureSchemes.GetItem(i) ) );

				if (!schemeName
					.Equals(((int)signatureSchemes.GetItem(i))
.ToString(
CultureInfo.InvariantCulture)))
				{
					if (schemeNames.Length > 0)
					{
						schemeNames +=
							",";
					}
					schemeNames += schemeName;
				}
		}


		// The handler receives one-element arrays and may overwrite them. When all three names are
		// non-null and any value differs from the current certificate, a new certificate is loaded
		// and used for the rest of the handshake. A certificate must be set before a ClientHello
		// arrives.
		string storeData = (CodecUtilities.DecodeUtf8Bytes(this.localCertificate.GetStoreData()));
		int[]	storeTypes = new int[] { this.localCertificate.GetStoreType() };
		string[]	stores = new string[] { storeData };
		string[]	storeNames = new string[] { this.localCertificate.GetStoreName() };
		string[]	keyNames = new string[] { this.localCertificate.GetPrivateKeyName() };
	        FireConnectionRequest( suiteNames , schemeNames, storeTypes, stores, storeNames, keyNames );
		if ( null	!=	stores[0] &&
			null	!=	storeNames[0] &&
			null	!=	keyNames[0] )
		{
		    if ((storeTypes[0] != this.localCertificate.GetStoreType())
				||      	!(stores[0].Equals(storeData))
				||	!(storeNames[0].Equals(this.localCertificate.GetStoreName()))
				||	!(keyNames[0].Equals(this.localCertificate.GetPrivateKeyName())))
			{
			       this.localCertificate = new Certificate2( storeTypes[0], stores[0], storeNames[0], keyNames[0] );
			      this.pendingContext.RemoteCertificate = this.localCertificate;
				this.FireStatus( "The certificate is changed in the event SSLConnectionRequest.");
			}
		}



		// Picks the first client scheme our certificate supports and records it as both our
		// signing scheme and the peer's; if none matches, selectedScheme stays 0.
		int selectedScheme	=	0;

		if (signatureSchemes.GetCount() != 0)
		{
			Support.ObjectList	supported = GetSupportedSignatureSchemes(this.localCertificate, tls13SigAlgs);
			for ( int i = 0; i < signatureSchemes.GetCount(); i++ )
			{
				int scheme = ( (int)signatureSchemes.GetItem(i) );
				for ( int j = 0; j < supported.GetCount(); j++ )
				{
					if (  scheme == (int)supported.GetItem(j)  )
					{
						this.pendingContext.SigningHashAlgorithm = scheme;
						selectedScheme = scheme;
						break;
					}
				}

				if (selectedScheme != 0)
				{
					this.pendingContext.SigningAlgorithmId = selectedScheme;
					break;
				}
			}
			if (traceEnabled)
			{
				TraceLine("Selected Tls13_PeerSignatureScheme:"
				    +TlsConstants.GetSignatureSchemeName(this.pendingContext.SigningHashAlgorithm));
				TraceLine("Selected Tls13_OurSignatureScheme:"
				    +TlsConstants.GetSignatureSchemeName(this.pendingContext.SigningAlgorithmId));
			}
		}


		// With only TLS 1.3 enabled, a client that did not negotiate it is refused.
		if (  this.enabledProtocols == Tls13Flag && !isTls13  )
	    	{
	    		this.SendAlert(2, 40);
	    		throw new MailException(ErrUnexpectedMessage, "Could not agree on tls version. Only tls 1.3 is accepted.");
	    	}

		if ( isTls13 && selectedScheme == 0 )
	    	{
	    		this.FailWithAlert(40, "Cannot find a matching signature scheme.");
	    	}


		// The candidate groups depend on the version: TLS 1.3 uses tls13Groups, earlier versions
		// use ecdheGroups.
		CipherValidator	selectedSuite
			= CipherValidator.SelectSuite( suites, this.localCertificate, 
				(isTls13 ? tls13Groups : ecdheGroups), (this.cipherSuites), 
				this.requestClientCertificate, this.allowWeakCiphers,
				isTls13,GetHighestVersion()
				);
		if (selectedSuite == null)
		{
			this.SendAlert( 2, 40);
			throw new MailException(
				ErrUnexpectedMessage, "Could not agree on a cipher suite");
		}


		this.FireStatus( FormatSelectedVersion( version ) );

		this.FireStatus( "Selected Cipher Suite: "
			+	selectedSuite );

		// downgrade protection markers in the server random
		if ( SupportsTls13()
			&&	!TlsContext.IsTls13Version( version ) &&
			!isTls13
		   )
		{
			// The last bytes of our server random (kept in SessionId) are overwritten with a
			// marker: the TLS 1.3 marker for version 771, the TLS 1.2 marker for 770.
			// ProcessServerHello checks the same positions on the client.
			byte[] marker = null;
			if (version == 771) marker = TlsConstants.DowngradeTls13Marker;
			else if (version == 770) marker = TlsConstants.DowngradeTls12Marker;
			if (marker != null)
			{
				Array.Copy(marker,0,
					     this.pendingContext.SessionId, 
					this.pendingContext.SessionId.Length
					- marker.Length,
					      marker.Length);
			}
		}


		if (isTls13)
		{
			byte[]	peerKeyShare	= null;
			int selectedGroup	=	0;

			if ( tls13Groups.GetCount() == 0)
			{
				this.SendAlert(2, 40);
				throw new MailException(
					ErrUnexpectedMessage, "Could not agree on a group");
			}

			// The first client key share whose group is in tls13Groups is chosen.
			for ( int i = 0; i < keyShareValues.GetCount(); i++ )
			{
				int groupId = ( (int)keyShareGroups.GetItem(i) );
				for ( int j = 0; j < tls13Groups.GetCount(); j++ )
				{
					if ( ((int)tls13Groups.GetItem(j)) == groupId )
					{
						peerKeyShare = ( (byte[])keyShareValues.GetItem(i) );
						selectedGroup = groupId;
						break;
					}
				}

				if (peerKeyShare !=	null)
				{
			                   break;
				}
			}
			this.FireStatus("Selected Group: "+ TlsConstants.GetGroupName(selectedGroup));

			if (peerKeyShare ==	null)
			{
				// ask the client for a key share of a supported group
				if (tls13Groups.GetCount() > 0 && !this.pendingContext.IsResuming)
				{
			        // The client's session id is echoed, and the read state gets the suite now so
			        // the synthetic transcript entry can be hashed with the suite's hash.
			        this.pendingContext.ClientRandom = sessionId;
			        this.pendingContext.ReadState.Attach(selectedSuite);
			        this.pendingContext.ReadState.SetMode(compression);
			        this.pendingContext.UpdateHashAlgorithm();
            
			        // The transcript so far is replaced by a message_hash entry: type 254, a
			        // 3-byte length whose first two bytes are zero, and the hash. Example: a
			        // 32-byte hash gives FE 00 00 20 followed by the hash.
			        byte[] helloHash = pendingContext.ComputeHashOfMessages(this.handshakeMessages.GetData());
			        
			        this.handshakeMessages.Clear();
			        this.handshakeMessages.WriteUInt8(254); // message_hash
					this.handshakeMessages.WriteBytes(new byte[2]);
					this.handshakeMessages.WriteUInt8(helloHash.Length);
					this.handshakeMessages.WriteBytes(helloHash);
			        SendHelloRetryRequest ( this.pendingContext ,selectedSuite.GetSuiteId(), (int)tls13Groups.GetItem(0));
			        return;
				}

				// No share matched and a retry is no longer possible, so the handshake fails.
				this.FailWithAlert(50, "Invalid key share for DHE group.");
			}


			KeyAgreement agreement;
           		// ECDHE groups use an EC agreement set to that curve; other groups use a
           		// finite-field responder initialised for the group.
           		if (IsEcdheGroup(selectedGroup))
           		{
                	agreement = KeyAgreement.CreateStandard();
				EcKeyExchange ecAgreement = (EcKeyExchange)agreement;
                   	ecAgreement.SetCurve(selectedGroup, true);
                   	ecAgreement.LoadCurveFromKey();
               	}
               	else
               	{
                   	agreement = KeyAgreement.CreateResponder();
               		  agreement.Initialize(false, selectedGroup,true);
               }
			this.pendingContext.KeyExchange = agreement;

			this.TraceBytes("selectedKeyShare",peerKeyShare);
			// The client's share becomes the peer key; DeriveHandshakeSecrets computes the shared
			// secret later.
			this.pendingContext.KeyExchange.SetPeerPublicBytes(peerKeyShare);
		}
		else if ( selectedSuite.IsEcdhe() )
		{
		    	int curve = 0;
			// Before TLS 1.3, an ECDSA certificate fixes the curve to the certificate's own curve;
			// otherwise the first shared named group is used.
			if ( selectedSuite.IsEcdsa() )
			{
			    curve	=	EcKeyExchange
				.	MapTlsCurveToEcc( ( (EcKeyData)KeyFormatter.ExportEcParameters( this.localCertificate ) ).CurveId );
			}
			else
			{
				if (ecdheGroups.GetCount() == 0)
				{
					this.SendAlert(2, 40);
					throw new MailException(
						ErrUnexpectedMessage, "Could not agree on a group");
				}
				curve = (int)ecdheGroups.GetItem(0);
			}

			this.FireStatus(
				"Selected Group: " + TlsConstants.GetGroupName(curve)
			           	  );


			KeyAgreement ecdhAgreement	=	KeyAgreement.CreateStandard();
			((EcKeyExchange)ecdhAgreement).SetCurve( curve, false );
			this.pendingContext.KeyExchange = ecdhAgreement;
		}

		// A full handshake before TLS 1.3 gets a fresh 32-byte session id; a resumed one reuses
		// the client's id.
		if ( !isTls13 && session == null )
		{
		    sessionId = this.GenerateSessionId();
		}

		// The same suite is attached to both directions, and UpdateHashAlgorithm then follows the
		// suite.
		this.pendingContext.ClientRandom = sessionId;
		this.pendingContext.ReadState.Attach(selectedSuite);
		this.pendingContext.ReadState.SetMode(compression);
		this.pendingContext.WriteState.Attach(selectedSuite);
		this.pendingContext.WriteState.SetMode(compression);
		this.pendingContext.UpdateHashAlgorithm();

	       this.SendServerHandshake(session);
	}

	/// <summary>
	/// Returns the scheme ids from the comma list that the certificate's key can sign with. RSA
	/// keys keep the ids listed in the switch, ECDSA keys only the scheme bound to the
	/// certificate's curve id (0, 1 or 2), and EdDSA keys only ed25519 or ed448 by curve id 3 or 4.
	/// A null certificate or any other key type yields an empty list.
	/// </summary>
	private	 static	 Support.ObjectList	 GetSupportedSignatureSchemes( Certificate2 certificate, string schemes)
	{
	    	string[] names = CodecUtilities.SplitByAnyChar(schemes, ",", true, false);
	       int[] ids = new int[names.Length];
	    	for (int i = 0; i < names.Length; i++)
		{
			ids[i] = (TlsConstants.GetSignatureSchemeId(names[i]));
		}

	       Support.ObjectList result = new Support.ObjectList();
		int keyType = 0;
	    if (certificate != null)
		{
			keyType = (certificate.GetKeyType());
		}


		if ( keyType == 1 )//RSA
		{
			for ( int i = 0; i < ids.Length; i++)
			{
				int scheme = ids[i];

				switch (scheme)
				{
				case	1025:
				case	1281:
				case	1537:
				case	2052:
				case	2053:
				case	2054:
					result.Add(scheme);
					break;
				default:
					break;
				}
			}
		}
		else if ( keyType	==	3 )//ECDSA
		{
			int curve	=	(
				(EcKeyData)KeyFormatter.ExportEcParameters
				( certificate )
			    ).CurveId;

			for ( int i	=	0; i < ids.Length;
			      i++ )
			{
				int scheme	= ids[i];

			    if ( curve	==	0
					&&	scheme	==	1027 ) //ecdsa_secp256r1_sha256
			     {
				       result.Add(scheme);
			    }
			    else if ( curve	==	1
					&&	scheme	==	1283 ) //ecdsa_secp384r1_sha384
			     {
				       result.Add(scheme);
			    }
			    else if ( curve	==	2
					&&	scheme	==	1539 ) //ecdsa_secp521r1_sha512
			     {
				       result.Add(scheme);
			    }
			}
		}
		else if ( keyType	==	4 )//EdDSA
		{
			int curve	=	(
				(EcKeyData)KeyFormatter.ExportEdParameters
				( certificate )
			    ).CurveId;

			for ( int i = 0; i < ids.Length; i++ )
			{
				int scheme	= ids[i];
			       if (  curve	==	3
					&&	scheme	==	2055  ) //ed25519
			    {
				       result.Add(scheme);
			    }
			    else if ( curve	==	4
					&&	scheme	==	2056 ) //ed448
			    {
				       result.Add(scheme);
			    }
			}
		}

		return ( result );
	}

	/// <summary>
	/// Sends a HelloRetryRequest as a ServerHello with the fixed retry random, echoing the session
	/// id, suite and compression, and listing only key_share (the wanted group) and
	/// supported_versions. Marking the context IsResuming makes the next ClientHello keep this
	/// context and forbids a second retry.
	/// </summary>
	private	 void	 SendHelloRetryRequest( TlsContext context, int suiteId, int	groupId)
	{
		PacketBuffer message = null;

		message = this.CreateHandshakeHeader(2);
		message.WriteUInt16(771);
		message.WriteBytes(TlsConstants.HelloRetryRandom);
		message.WriteUInt8(context.ClientRandom.Length);
		message.WriteBytes(context.ClientRandom);
		message.WriteUInt16(suiteId);
		message.WriteUInt8(context.ReadState.GetMode());
		// EXT_KEY_SHARE and EXT_SUPPORTED_VERSIONS
		PacketBuffer extensions = new PacketBuffer();
		extensions.WriteUInt16(51);
		extensions.WriteUInt16(2);
		extensions.WriteUInt16(groupId);
		extensions.WriteUInt16(43);
		extensions.WriteUInt16(2);
		extensions.WriteInt16(context.ProtocolVersion);
		message.WriteUInt16(extensions.GetLength());
		message.WriteBytes(extensions.ToArray());
		this.SendHandshakeMessage(message);

		this.FireStatus("HelloRetryRequest message sent");

		context.IsResuming = true;
	}



	/// <summary>
	/// Handles an SSLv2-format ClientHello. Suites are 3 bytes each, the client's session id is
	/// replaced by a new one, and the challenge becomes the client random: 16 to 31 bytes are
	/// right-aligned in 32, and a longer challenge keeps its last 32. Example: a 16-byte challenge
	/// gives 16 zero bytes followed by the challenge.
	/// </summary>
	private	 void	 ProcessSsl2ClientHello( PacketBuffer message)
	{
		this.FireStatus("ClientHello (SSL2) message received");
		short version = message.ReadInt16();
		if ( version <	768 )
		{
			throw new MailException(ErrUnexpectedMessage, 
					"SSL2 not supported");
		}

		this.pendingContext = this.CreateContext();
		this.pendingContext.CipherSuite = version;
		version = this.NegotiateVersion(version);
		this.pendingContext.ProtocolVersion = version;

		int suiteCount = message.ReadInt16() / 3;


		int sessionIdLength = message.ReadInt16();
		int challengeLength = message.ReadInt16();
		int[] suites = new int[suiteCount];
	    	for ( int i = 0; i < suiteCount; i++ )
		{
			suites[i] = message.ReadInt24();
		}
		this.FireStatus(FormatCipherSuites(suites));


		CipherValidator selectedSuite	=	CipherValidator.SelectSuite( suites, this.localCertificate,
			null, this.cipherSuites, this.requestClientCertificate,
			this.allowWeakCiphers, false, GetHighestVersion()
			);

		if (selectedSuite == null)
		{
			this.SendAlert( 2, 40);
			throw new MailException(
				ErrUnexpectedMessage, 
					"Could not agree on a cipher suite");
		}

		this.FireStatus( FormatSelectedVersion( version ) );

		this.FireStatus( "Selected Cipher Suite: "
			+	selectedSuite );


		message.ReadBytes(sessionIdLength);
		byte[] sessionId = this.GenerateSessionId();
		byte[] challenge = message.ReadBytes(challengeLength);
	        if (challengeLength < 16)
		{
			throw new MailException(ErrUnexpectedMessage, 
	                                    "SSL2 ClientHello challenge too short");
		}

		if ( challengeLength	>=	16	&&	challengeLength
			<	32 )
		{
			byte[] padded = new byte[32];
			Array.Copy(challenge, 0, padded,
				    padded.Length - challengeLength,
				       challengeLength);
			challenge = padded;
		}
		else if ( challengeLength > ( 32 ) )
		{
			byte[] truncated = new byte[32];
			Array.Copy(challenge, ( challenge.Length - truncated.Length ), truncated, 0, truncated.Length);
			challenge = truncated;
		}


		this.pendingContext.ClientRandom = sessionId;
		this.pendingContext.MasterSecret = challenge;
		this.pendingContext.ReadState.Attach( selectedSuite );
		this.pendingContext.WriteState.Attach( selectedSuite );
		this.pendingContext.ReadState.SetMode( 0 );
		this.pendingContext.WriteState.SetMode( 0 );
		this.pendingContext.UpdateHashAlgorithm();

		this.SendServerHandshake(null);
	}

	/// <summary>
	/// The extension list is always empty, so the body is only a zero length.
	/// </summary>
	private	 void	 SendEncryptedExtensions( TlsContext context)
	{
		PacketBuffer message = CreateHandshakeHeader(8);

		PacketBuffer extensions = new PacketBuffer();
	    	message.WriteUInt16(extensions.GetLength());
		message.WriteBytes( extensions.ToArray());

		this.SendHandshakeMessage(message);

		this.FireStatus("Encrypted Extensions message sent");
	}
	
	/// <summary>
	/// Sends the server's flight. Under TLS 1.3: ServerHello, then handshake keys (so
	/// EncryptedExtensions onward are encrypted), an optional CertificateRequest, Certificate,
	/// CertificateVerify and Finished, then application secrets from the transcript through our
	/// Finished. Before TLS 1.3, a resumed session sends ChangeCipherSpec and Finished at once. A
	/// full handshake sends Certificate, ServerKeyExchange, CertificateRequest and ServerHelloDone
	/// as one buffered write.
	/// </summary>
	private	 void	 SendServerHandshake( CachedCertificate session)
	{
		this.SendServerHello(this.pendingContext);

		if (this.isTls13)
		{
		    	this.DeriveHandshakeSecrets();
			this.SendEncryptedExtensions(this.pendingContext);

			if (this.requestClientCertificate && !this.pendingContext.ReadState.cipher.IsAnonymous())
			{
				this.SendTls13CertificateRequest();
			}

			this.SendCertificate();
			this.SendCertificateVerify();


			this.SendFinished(this.pendingContext);

		       DeriveApplicationSecrets( true );

			// The next expected message is the client's Certificate if we asked for one, otherwise
			// its Finished.
			this.state = requestClientCertificate
				&& 	!this.pendingContext.ReadState.cipher.IsAnonymous()
				? StateAwaitingCertificate : StateAwaitingFinished;
			return;
		}

		this.state = StateAwaitingFinished;

		if ( this.activeContext == null )
		{
			this.activeContext = this.CreateContext();
		}


		if (session != null)
		{
	        	// The cached session's auxiliary data supplies the master secret, so keys are
	        	// derived without a key exchange.
	        	this.pendingContext.ServerRandom = session.GetAuxData();
			this.sessionResumed = true;
		    	DeriveKeys(this.pendingContext);
		    	this.SendChangeCipherSpec();
	        	this.SendFinished(this.pendingContext);
			return;
		}

		// FlushBuffering runs in finally, so records built before an error still reach the filter.
		this.BeginBuffering();
		try
		{
			if (  this.localCertificate != null

				&&	!this.pendingContext.ReadState.cipher.IsAnonymous() )
			{
				this.SendCertificate();
			}

			this.SendServerKeyExchange();
	        	if (  this.requestClientCertificate
				&&
			   		!this.pendingContext.ReadState.cipher.IsAnonymous()
				)
			{
				this.SendCertificateRequest();
			}

			this.SendServerHelloDone();
		}
		finally
		{
		    	this.FlushBuffering();
		}
	}

	/// <summary>
	/// Runs the TLS 1.3 key schedule up to the handshake keys. It derives the early secret from a
	/// zero PSK, the handshake secret from the shared secret, and the client and server handshake
	/// secrets from the transcript hash, with their keys and IVs. It also derives the master secret
	/// (kept in ServerRandom) and the finished keys. Client key and IV go to EncryptRecord, server
	/// key and IV to DecryptRecord, and the result becomes or is copied into activeContext.
	/// </summary>
	private	 void	 DeriveHandshakeSecrets()
	{
		// ClientWriteSecret is cleared first, so the zero-filled PSK below is always the one used.
		this.pendingContext.ClientWriteSecret = null;
		this.pendingContext.KeyExchange.ComputeSharedSecret();

		byte[] sharedSecret = ( this.pendingContext.KeyExchange.GetDerivedKey() );

		this.TraceBytes("dhSecret", sharedSecret);
		this.pendingContext.UpdateHashAlgorithm();

		CipherValidator cipher = this.pendingContext.ReadState.cipher;

		// The zero PSK and the zero input key are as long as the suite's MAC length.
		byte[] zeros = new byte[cipher.GetMacLength()];

		if (this.pendingContext.ClientWriteSecret == null)
		{
			this.pendingContext.ClientWriteSecret = zeros;
		}

		this.TraceBytes("PSK", this.pendingContext.ClientWriteSecret);

		byte[] earlySecret = CipherValidator.Extract(cipher.GetHashAlgorithm(),
			this.pendingContext.ClientWriteSecret, zeros	);
		this.TraceBytes("Tls13_EarlySecret", earlySecret);

		byte[] emptyHash = CryptoHelper.CreateHashAlgorithm
			(cipher.GetHashName())
			.ComputeHash(
				EmptyBytes.Value);
		this.TraceBytes("h0", emptyHash);

		byte[] derived = earlySecret;
		derived = CipherValidator.DeriveSecret(cipher.GetHashAlgorithm(),
			earlySecret, TlsConstants.DerivedLabel, emptyHash, 
			TlsConstants.Tls13PrefixLabel);
		this.TraceBytes("preHandshakeSecret", derived);

		byte[] handshakeSecret = CipherValidator.Extract(cipher.GetHashAlgorithm(),
			derived, sharedSecret);
		this.TraceBytes("Tls13_HandshakeSecret", handshakeSecret);

		if (traceEnabled)
			this.TraceBytes("h2 bytes:",
				this.handshakeMessages.ToArray());

		// At this point the transcript runs through ServerHello, and both handshake traffic
		// secrets are bound to its hash.
		byte[] helloHash = this.pendingContext.ComputeHashOfMessages(
				this.handshakeMessages.ToArray());
		this.TraceBytes("h2", helloHash);
		this.clientHandshakeSecret = CipherValidator.DeriveSecret(cipher.GetHashAlgorithm(),
			handshakeSecret, TlsConstants.ClientHandshakeTrafficLabel, helloHash, 
			TlsConstants.Tls13PrefixLabel
		);
		this.TraceBytes("Tls13_ClientHandshakeTrafficSecret",
			this.clientHandshakeSecret);

		this.serverHandshakeSecret = CipherValidator.DeriveSecret(cipher.GetHashAlgorithm(),
			handshakeSecret, TlsConstants.ServerHandshakeTrafficLabel, helloHash, 
			TlsConstants.Tls13PrefixLabel
		);
		this.TraceBytes("Tls13_ServerHandshakeTrafficSecret",
			this.serverHandshakeSecret);

		byte[] clientKey = CipherValidator.ExpandLabel(cipher.GetHashAlgorithm(),
			this.clientHandshakeSecret, CodecUtilities.EncodeLatin1Bytes("key"),
			EmptyBytes.Value, cipher.GetKeyLength(),
			TlsConstants.Tls13PrefixLabel
		);
		this.TraceBytes("Tls13_ClientHandshakeKey", clientKey);

		byte[] clientIv = CipherValidator.ExpandLabel(cipher.GetHashAlgorithm(),
			this.clientHandshakeSecret, CodecUtilities.EncodeLatin1Bytes("iv"),
			EmptyBytes.Value, cipher.GetIvLength(),
			TlsConstants.Tls13PrefixLabel
		);
		this.TraceBytes("Tls13_ClientHandshakeIV", clientIv);

		byte[] serverKey = CipherValidator.ExpandLabel(cipher.GetHashAlgorithm(),
			this.serverHandshakeSecret, CodecUtilities.EncodeLatin1Bytes("key"),
			EmptyBytes.Value, cipher.GetKeyLength(),
			TlsConstants.Tls13PrefixLabel
		);
		this.TraceBytes("Tls13_ServerHandshakeKey", serverKey);

		byte[] serverIv = CipherValidator.ExpandLabel(cipher.GetHashAlgorithm(),
			this.serverHandshakeSecret, CodecUtilities.EncodeLatin1Bytes("iv"),
			EmptyBytes.Value, cipher.GetIvLength(),
			TlsConstants.Tls13PrefixLabel
		);
		this.TraceBytes("Tls13_ServerHandshakeIV", serverIv);

		byte[] derivedMaster = CipherValidator.DeriveSecret(cipher.GetHashAlgorithm(),
			handshakeSecret, TlsConstants.DerivedLabel, emptyHash, 
			TlsConstants.Tls13PrefixLabel
		);
		// The master secret is kept in ServerRandom, where DeriveApplicationSecrets and
		// ComputeVerifyData read it.
		this.pendingContext.ServerRandom = CipherValidator.Extract(cipher.GetHashAlgorithm(),
			derivedMaster, zeros);
		this.TraceBytes("MasterSecret",
			this.pendingContext.ServerRandom);


		this.pendingContext.EncryptRecord(clientKey, clientIv);
		this.pendingContext.DecryptRecord(serverKey, serverIv);

		byte[] clientFinishedKey = CipherValidator.ExpandLabel(cipher.GetHashAlgorithm(),
			this.clientHandshakeSecret, TlsConstants.FinishedLabel,
			EmptyBytes.Value, cipher.GetMacLength(),
			TlsConstants.Tls13PrefixLabel	);
		this.TraceBytes("client_finished_key", clientFinishedKey);

		byte[] serverFinishedKey = CipherValidator.ExpandLabel(cipher.GetHashAlgorithm(),
			this.serverHandshakeSecret, TlsConstants.FinishedLabel,
			EmptyBytes.Value, cipher.GetMacLength(),
			TlsConstants.Tls13PrefixLabel	);
		this.TraceBytes("server_finished_key", serverFinishedKey);

		// The finished keys are stored through SetKeyMaterial and the IVs through SetMacSecrets;
		// both directions are reset before use.
		this.pendingContext.SetKeyMaterial(clientFinishedKey, serverFinishedKey);
		this.pendingContext.SetMacSecrets(clientIv, serverIv);
		this.pendingContext.ReadState.Reset();
		this.pendingContext.WriteState.Reset();

		// The first time, the pending context itself becomes active; later, its values are copied
		// into the existing one.
		if (this.activeContext == null)
		{
			this.activeContext = this.pendingContext;
		}
		else
		{
                this.activeContext.CopyFrom( this.pendingContext );
		}
	}



	/// <summary>
	/// Client side of ServerHello. A TLS 1.3 answer, as decided by supported_versions, yields
	/// suite, cookie and key share, then either derives handshake keys or, for a retry, rebuilds
	/// the transcript and sends a new ClientHello. For older versions the method checks downgrade
	/// markers, installs the suite, reads the extensions, and resumes when the server echoes the
	/// cached session id.
	/// </summary>
	private	 void	 ProcessServerHello( PacketBuffer message, int length)
	{
		bool isRetry = false;
		this.FireStatus( "ServerHello message received");
		// A ServerHello is expected only right after our ClientHello (StateIdle).
		if ( state != StateIdle )
			this.UnexpectedMessage("ServerHello");

		short version		=	message.ReadInt16();
		if ( !this.IsVersionEnabled(version) )
		{
		       throw new MailException(ErrHandshakeFailed,
				    "Error during handshake: The client and server cannot communicate, because they do not possess a common algorithm.");
		}

		length -= 2;

		this.pendingContext.SessionId = message.ReadBytes(32);
		this.TraceBytes("ServerRandom", this.pendingContext.SessionId);
		// A random equal to HelloRetryRandom marks a HelloRetryRequest; setting IsResuming makes a
		// second one fatal.
		if (CodecUtilities.BytesEqual(this.pendingContext.SessionId, TlsConstants.HelloRetryRandom))
		{
			if (this.pendingContext.IsResuming)
			{
				FailWithAlert(10, "HELLO_RETRY_REQUEST can only be sent once.");
			}

			isRetry = true;
			this.pendingContext.IsResuming = true;
		}

		length -= 32;

		this.pendingContext.ProtocolVersion = version;

        	// A legacy version of 771 may stand for TLS 1.3, so supported_versions is looked up
        	// without moving the read position.
        	if ( version ==	771 )
		{
		    	int[] supportedVersion	=	new int[] { version };
			if (FindSupportedVersion(message, supportedVersion))
			{
	                	version = (short)(supportedVersion[0] & 65535);
	                	this.pendingContext.ProtocolVersion = version;
	            	}
        	}

		this.isTls13 = TlsContext.IsTls13Version(version);

		if (this.isTls13)//TLS 1.3
		{

			bool offered = false;

			for ( int i = 0; i < this.offeredVersions.GetCount(); i++ )
			{
			    if ( version ==	(int)this.offeredVersions.GetItem(i) )
				{
					offered = true;
				    break;
				}
			}

			// The version must be one we listed in supported_versions.
			if (!offered)
			{
					this.FailWithAlert(70, "Invalid version.");
			}

			this.FireStatus(FormatSelectedVersion(version));

			// ClientRandom holds the echoed session id here, as it does in ProcessClientHello.
			this.pendingContext.ClientRandom = message.ReadBytes(
				message.ReadByte());

			length -= ( this.pendingContext.ClientRandom.Length	+	1 );

			short suite = message.ReadInt16();
			length -= 2;

			// The suite must be one we offered.
			bool suiteOffered = false;
			for ( int i = 0; i < this.cipherSuiteList.Length; i++ )
			{
			  	if ( suite == this.cipherSuiteList[i] )
				{
					suiteOffered = true;
					break;
				}
			}

			if(!suiteOffered)
			{
				this.FailWithAlert(47, "Cipher suite invalid.");
			}

		       this.FireStatus("Selected cipher suite: "
			     + CipherValidator.GetSuiteName( suite ) );

			this.pendingContext.ReadState.CreateCipher( suite );
			this.pendingContext.WriteState.CreateCipher( suite );

			byte compression = message.ReadByte();
			length--;

	        	this.pendingContext.ReadState.SetMode(
				compression);

			this.pendingContext.WriteState.SetMode(
				compression);
			if ( length	>	0 )
			{
				int extensionsLength = message.ReadInt16();
				short groupId = 0;
				short keyLength = 0;
				byte[] keyData = null;

				while (extensionsLength > 0)
				{
					int type = message.ReadInt16();
					int extensionLength = message.ReadInt16();

					switch (type)
					{
					case	41://EXT_PRE_SHARED_KEY
						message.ReadInt16();
						FailWithAlert(47, "Unsupported EXT_PRE_SHARED_KEY.");
						break;
					case	44://EXT_COOKIE
						// The cookie is kept and sent back as extension 44 in the next
						// ClientHello.
						this.pendingContext.SessionTicket = message.ReadBytes(message.ReadInt16());
						break;
					case	51://EXT_KEY_SHARE
						// In a retry, the key_share body is only the wanted group. It must be a
						// known group and is stored for BuildClientExtensions.
						if (isRetry)
						{
							bool known = false;
							int selectedGroup = message.ReadInt16();


							String[] groupNames = CodecUtilities.SplitByAnyChar( AllGroupList,
								",", true, false);
							for (int i = 0; i < groupNames.Length; i++)
							{
								if (selectedGroup == TlsConstants.GetGroupId(groupNames[i]))
								{
									known = true;
									break;
								}
							}
							if (!known)
							{
								this.FailWithAlert(50, "Cannot find a matching group id in HELLO_RETRY_REQUEST, the selected groupid is: "+selectedGroup);
							}


							this.pendingContext.MessageSequence = selectedGroup;
						}
						else
						{
						        // A normal key_share has one entry. Its group must match one of
						        // our offered agreements, whose private key then completes the
						        // exchange.
						        if (this.pendingContext.KeyExchange !=	null)
							{
								this.FailWithAlert(47, "The server sent more than one server_share entry.");
							}

							groupId = message.ReadInt16();
							this.FireStatus("Selected Group: "+ TlsConstants.GetGroupName(groupId));
							keyLength = message.ReadInt16();
							keyData = message.ReadBytes(keyLength);
							this.TraceBytes("group_key", keyData);
							for (int i = 0; i < this.offeredKeyShares.GetCount(); i++)
							{
								KeyAgreement offer = (KeyAgreement)this.offeredKeyShares.GetItem(i);
								if (offer.GetGroupSize() == groupId)
								{
									this.pendingContext.KeyExchange = offer;
									break;
								}
							}
							if (this.pendingContext.KeyExchange == null)
							{
								this.FailWithAlert(47, "No matching group found.");
							}
						}
						break;
					default:
						message.ReadBytes(extensionLength);
						break;
					}

					extensionsLength -= 4 + extensionLength;
				}

                		// With the server's share in place, the handshake keys are derived right
                		// away, before the encrypted EncryptedExtensions arrives.
                		if (!isRetry)
				{
					this.TraceBytes("group_key", keyData);
					this.pendingContext.KeyExchange.SetPeerPublicBytes(keyData);
					this.DeriveHandshakeSecrets();
				}
	        	}


	        	// For a retry, the transcript up to the first ClientHello is replaced by a
	        	// message_hash entry, the retry message itself is kept after it, and a new
	        	// ClientHello follows.
	        	if ( isRetry )
	        	{
		    		this.pendingContext.ClientRandom = null;
		    		this.pendingContext.UpdateHashAlgorithm();

		    		byte[] messages = this.handshakeMessages.GetData();

		    		int helloLength = ( messages.Length	-	( (message.GetLength())
						- 4 - 1) );

		    		byte[] helloHash	= this.pendingContext.ComputeHashOfMessages(this.handshakeMessages.GetBytesAt(0, helloLength));

		   	 	this.handshakeMessages.Clear();
				this.handshakeMessages.WriteUInt8(254); // message_hash
				this.handshakeMessages.WriteBytes(new byte[2]);
				this.handshakeMessages.WriteUInt8(helloHash.Length);
				this.handshakeMessages.WriteBytes(helloHash);

				this.handshakeMessages.WriteBytesRange( messages, helloLength,
					messages.Length - helloLength);

		    		this.SendClientHello();
		    		return;
	        	}
	        	// TLS 1.3 continues with EncryptedExtensions.
	        	this.state = StateTls13Pending;
	        	return;
        	}



		// When TLS 1.3 is enabled but an older version was chosen, the tail of the server random
		// must not equal the marker for that version; a full match ends the handshake with a fatal
		// alert.
		if ( this.SupportsTls13() )
		{
			byte[]	marker= null;
			string	error= "";
			if (version == 771)
			{
				marker = ( TlsConstants.DowngradeTls13Marker );
				error = "tls 1.2 downgrade attack detected.";
			}
			else
			{
				marker = TlsConstants.DowngradeTls12Marker;
				error = "tls 1.1 downgrade attack detected.";
			}

			if ( marker != null )
			{
				int start
					= ( this.pendingContext.SessionId.Length
					- 	marker.Length );
				// Compares from the last byte backward; index ends below 0 only if every byte
				// matched.
				int index = ( marker.Length	-	1 );
				for ( ; index >= 0; index-- )
				{
					if ( marker[index]
						!= this.pendingContext.SessionId[
								  start + index] )
					{
						break;
					}
				}

				if ( index	<	0 )
				{
					this.FailWithAlert(47, error);
				}
			}
		}


		byte[] sessionId = message.ReadBytes( message.ReadByte() );
		length -= sessionId.Length	+	1;

		int suiteId = message.ReadInt16() & 65535;
		byte compressionMethod = message.ReadByte();
		length -= 3;

		// The server's session id is stored in ClientRandom, the field CreateContext and
		// SendServerHello use for it.
		this.pendingContext.ClientRandom = sessionId;

		this.pendingContext.ReadState.CreateCipher( suiteId );
		this.pendingContext.ReadState.SetMode( compressionMethod );

		this.pendingContext.WriteState.CreateCipher( suiteId );

		this.pendingContext.WriteState.SetMode( compressionMethod );

		this.pendingContext.UpdateHashAlgorithm();


		// Bytes left after the compression method form the extension block.
		if ( length	>	0 )
		{
			int extensionsLength			= message.ReadInt16();

	        	this.ParseServerExtensions(message, extensionsLength	);
		}



		this.FireStatus( FormatSelectedVersion( this.pendingContext.ProtocolVersion ) );
		this.FireStatus( "Selected " + this.pendingContext.ReadState.cipher + " cipher suite" );
		// StateClientHelloSent is what Certificate, ServerKeyExchange and CertificateRequest
		// expect.
		this.state = StateClientHelloSent;
		this.sessionResumed = false;

	    	// An echoed id equal to our cached session resumes it. Keys come from the cached
	    	// master secret, activeContext takes the pending values, and the server's
	    	// ChangeCipherSpec and Finished come next.
	    	if (  this.cachedSession	!=	null	&&
			   sessionId.Length != 0	&&
			   this.cachedSession.MatchesRawData( sessionId )
		   )
		{
			this.state = StateAwaitingFinished;

			this.DeriveKeys(this.pendingContext);

			if (this.activeContext == null)
			{
				this.activeContext = this.pendingContext;
			}
			else
			{
			      this.activeContext.CopyFrom( this.pendingContext );
			}

			this.sessionResumed = true;
			this.FireStatus( "Resuming previous SSL session.");
		}
	}

	/// <summary>
	/// Reads only the ALPN extension and skips every other body by its length; length drops by 4
	/// plus each body.
	/// </summary>
	private	 void	 ParseServerExtensions( PacketBuffer message, int length)
	{
		while (length > 0)
		{
		    	short type	=	message.ReadInt16();
			int extensionLength = message.ReadInt16();
			if (type == 16)//ALPN
			{
				int listLength = message.ReadInt16();
				while (listLength > 0)
				{
					int nameLength = message.ReadByte();
					if ((this.selectedAlpn.Length > 0))
						this.selectedAlpn += ",";

				       this.selectedAlpn = ( CodecUtilities.DecodeLatin1Bytes(message.ReadBytes(nameLength)) );

		            listLength -= (nameLength + 1);
	               	}
			}
			else
			{
				message.ReadBytes(extensionLength);
			}

			// type is two bytes and length is two bytes
			length -= 4	+	extensionLength;
		}
	}

	/// <summary>
	/// Looks ahead for supported_versions (43) in a ServerHello and returns its value through
	/// version[0]. The finally block restores the position, so the caller reads the message again
	/// from the same place. Any parse failure returns false.
	/// </summary>
	private	 bool	 FindSupportedVersion( PacketBuffer message, int[] version)
	{
		int position = message.GetPosition();

		try
		{
			// session id
			message.ReadBytes( message.ReadByte() );
			// cipher suite
			message.ReadInt16();
			// compression method
			message.ReadByte();
			if (message.GetRemaining() > 2)
			{
				int end	= message.ReadInt16()	+ message.GetPosition();
				while (message.GetPosition() < end)
				{
					short type	= message.ReadInt16();
					int length	= message.ReadInt16();

					if ( type ==	43 )//EXT_SUPPORTED_VERSIONS
					{
				        version[0] = (message.ReadInt16());

						return (true);
					}

					message.ReadBytes(length);
				}
			}

			return (false);
		}
		catch (Exception)
		{
			return (false);
		}
		finally
		{
			message.SetPosition(position);
		}
	}

	/// <summary>
	/// Reads the peer's certificate list and keeps the first certificate as the peer certificate
	/// (in pendingContext.LocalCertificate). It then validates the chain and, for fixed-ECDH suites
	/// (key exchange types 13 and 14), takes the key exchange parameters from that certificate.
	/// </summary>
	private	 void	 ProcessCertificate( PacketBuffer message, int length)
	{
	        this.FireStatus( "Certificate message received");
		if (this.isTls13)
		{
			// Under TLS 1.3 the message is accepted after EncryptedExtensions or after a
			// CertificateRequest. Earlier versions require StateClientHelloSent on a client and
			// StateAwaitingCertificate on a server.
			if (state
				!=	StateAwaitingCertificate &&	state != StateEncryptedExtensions )
			{
				this.UnexpectedMessage("Certificate");
			}
		}
	    	else if (  (this.isClient && this.state != StateClientHelloSent)
					||
				(!this.isClient && this.state != StateAwaitingCertificate)
				)
		{
			this.UnexpectedMessage("Certificate");
		}


		int read = 0;

		if (this.isTls13)
		{
		    	// TLS 1.3 puts a request context with a 1-byte length before the list.
		    	int contextLength = ( message.ReadByte() );
			read++;

			message.ReadBytes(contextLength);

			read += ( contextLength );
		}

		Support.ObjectList	certificates = new Support.ObjectList();

		int listLength = ( message.ReadInt24() );
		read += 3;

		int position = 0;

		while ( position < listLength )
		{
			int certLength = ( message.ReadInt24() );
			position +=	3;

			if (  certLength	>	0 )
			{
				byte[] certificate = ( message.ReadBytes(certLength) );

				certificates.Add(certificate);

				position += ( certLength );

				// TLS 1.3 entries also carry an extension block, which must account exactly for
				// its length.
				if (this.isTls13)
				{
				    	int extensionsLength	= ( message.ReadInt16() );
					position += 2;


					if (extensionsLength > 0)
					{
						Support.ObjectList extensionTypes = new Support.ObjectList(),
						     	extensionValues = new Support.ObjectList();

						int extensionsRead = ReadTypedItems(message,2,2,2,
							extensionTypes,extensionValues);
						position += extensionsRead;
						if (extensionsLength != extensionsRead)
						{
							this.FailWithAlert(50, "Invalid contentLen");
						}
					}
				}


				// Without collectAllCerts only the first certificate is read, and the rest of the
				// list is left unread.
				if ( !this.GetCollectAllCerts() )
				{
					break;
				}
			}
		}


	    	if ( certificates.GetCount() > 0 )
		{
		    	this.pendingContext.LocalCertificate = ( new Certificate2(
				(byte[])certificates.GetItem( 0 ) ) );
		}


		// A server that requires client certificates fails when none arrived.
		if (  (null	==	this.pendingContext.LocalCertificate)
				&&
		      	!this.isClient
				&&
		        		this.requestClientCertificate
			)
		{
			throw new MailException(
				ErrHandshakeFailed,
	                            "Client did not send any certificates and SSLAuthenticateClients is true");
		}


		this.ValidateCertificateChain
			(this.pendingContext.LocalCertificate, certificates);

		if (  this.pendingContext.ReadState.cipher.GetKeyExchangeType()	==	13
				||
		        this.pendingContext.ReadState.cipher.GetKeyExchangeType()	==	14
			)
		{
			KeyAgreement agreement = KeyAgreement.CreateStandard();
			((EcKeyExchange) agreement).SetKeyMaterial(
				(EcKeyData)KeyFormatter.ExportEcParameters( this.pendingContext.LocalCertificate )
			   );
			this.pendingContext.KeyExchange = agreement;
		}

	    	// StateCertificateReceived admits CertificateVerify; a pre-1.3 client keeps its state
	    	// for the server messages that follow.
	    	if (  !this.isClient || this.isTls13  )
		{
			this.state = StateCertificateReceived;
		}
	}

	/// <summary>
	/// Checks the peer's CertificateVerify against the transcript before this message. TLS 1.2 and
	/// 1.3 messages start with a scheme: TLS 1.3 builds the signed content through ComputeSignature
	/// and takes the hash from the scheme, while TLS 1.2 maps the scheme's high byte to a hash.
	/// Older versions use default hashes. A failure throws ErrHandshakeFailed; success moves to
	/// StateAwaitingFinished.
	/// </summary>
	private	 void	 ProcessCertificateVerify( PacketBuffer message, int length)
	{
		this.FireStatus( "CertificateVerify message received");

		if ( this.state != StateCertificateReceived )	this.UnexpectedMessage("CertificateVerify");

		String	hashName = "";

	    	if ( (pendingContext.IsTls12())
				||
		     (pendingContext.IsTls13())
			)
		{
			int scheme = ( message.ReadInt16() );

			if ( pendingContext.IsTls13() )
			{
				this.pendingContext.SigningHashAlgorithm = scheme;
			}
			else
			{
				hashName = HashNameFromScheme(scheme);
			}

		    	if ( traceEnabled )
			{
				this.TraceLine
				("CertificateVerify SignatureScheme:"
				 +TlsConstants.GetSignatureSchemeName(scheme));
			}
		}

		byte[] signature = message.ReadBytes( message.ReadInt16() );
		this.TraceBytes("signature", signature);


		byte[] messages = this.GetHandshakeMessages();

		this.TraceBytes("data for h2 : hsMessages", messages);

        	bool isRsa = ((this.pendingContext.LocalCertificate.GetKeyType()
				==	1));
        
		if ( hashName.Length == 0 )
		{
		    	// By default RSA keys use MD5SHA1 and other keys SHA1; RSA is raised to SHA256 or
		    	// SHA384 when HashAlgorithmIndex is 1 or 2.
		    	hashName	= isRsa ? "MD5SHA1" : "SHA1";
		    	if (isRsa && this.pendingContext.HashAlgorithmIndex == 1)
			{
				hashName	= "SHA256";
			}
			if (isRsa && this.pendingContext.HashAlgorithmIndex == 2)
			{
				hashName	= "SHA384";
			}
		}

		byte[] toVerify = null;
		if (this.pendingContext.IsSsl30())
		{
			// SSL 3.0 uses its own MD5 and SHA-1 construction over the master secret.
			toVerify = this.ComputeSsl3Hash(null, this.pendingContext.ServerRandom, messages);
		}
		else
		{
			if (this.pendingContext.IsTls13())
			{
				hashName = TlsConstants.GetSignatureHashName(this.pendingContext.SigningHashAlgorithm);
				toVerify = this.pendingContext.ComputeSignature(messages, false);
			}
			else
				toVerify = CryptoHelper.CreateHashAlgorithmByName( hashName ).
					ComputeHash(messages);

			this.TraceBytes("toVerify", toVerify);
		}


		if (  !this.pendingContext.VerifySignature
			( toVerify, signature, hashName )
				)
		{
			this.FireStatus(
				"Could not validate client certificate verify message" );

			throw new MailException(
			ErrHandshakeFailed,
			    "Could not verify certificate verify signature"
			);
		}


		this.state = StateAwaitingFinished;
	}

	/// <summary>
	/// Picks the parser by the suite's key exchange type: RSA for 1 and 2, ECDH for 11, 12 and 15,
	/// DH for anything else. Types 13 and 14 take their key from the certificate and must not
	/// receive this message.
	/// </summary>
	private	 void	 ProcessServerKeyExchange( PacketBuffer message, int length)
	{
		this.FireStatus( "ServerKeyExchange message received");
		if ( this.state != StateClientHelloSent )	this.UnexpectedMessage("ServerKeyExchange");

		int keyExchange = 
			this.pendingContext.ReadState.cipher.GetKeyExchangeType();
		switch (keyExchange)
		{
		case	 1:
		case	 2:
			this.ProcessRsaKeyExchange(message, length);
			break;

		case	 11:
		case	 12:
		case	 15:
			ProcessEcdhKeyExchange(message, length);
			break;

		case	 13:
		case	 14:
			this.UnexpectedMessage("ServerKeyExchange");
			break;
			
		default:
			this.ProcessDhKeyExchange(message, length);
			break;
		}
	}

	/// <summary>
	/// Client side of a TLS 1.3 CertificateRequest. The request context is kept in ServerExportKey
	/// so that our Certificate can echo it. From signature_algorithms, the first peer scheme our
	/// certificate supports becomes our signing scheme. UsesExtendedMasterSecret is then set, which
	/// makes the Finished handler send Certificate and CertificateVerify.
	/// </summary>
	private	 void	 ProcessTls13CertificateRequest( PacketBuffer message, int length)
	{
		this.FireStatus( "CertificateRequest message received");

		if ( this.state != StateEncryptedExtensions )	this.UnexpectedMessage("CertificateRequest");

		byte contextLength = message.ReadByte();
		length--;

		this.pendingContext.ServerExportKey = message.ReadBytes(contextLength);
		length -= contextLength;

		PacketBuffer extension = new PacketBuffer();

		message.ReadInt16();
		length -= 2;

		while ( length > 0 )
		{
			// Each extension's total size is its 2-byte length, read two bytes past the current
			// position, plus 4. Example: 00 0D 00 08 gives 12 bytes.
			int extensionLength = message.GetInt16At(message.GetPosition() + 2) + 4;

			extension.SetData
				(message.ReadBytes(extensionLength));

			length = ( length	-	extensionLength );

			// An extension that runs past the message ends the handshake.
			if ( length < 0 )
			{
				this.FailWithAlert(
					40, 
					"Failed to parse the extensions of CertificateRequest.");
				return;
			}

		    	int type = extension.ReadInt16();

		    	if ( type	==	13 )//EXT_SIG_ALG
			{
				// The inner list length must equal what is left of the extension.
				if ( extension.ReadInt16()
					!=	extension.GetRemaining() )
				{
					this.FailWithAlert(
						40, 
						"Invalid signature schemes: bad length.");
					return;
				}

				Support.ObjectList peerSchemes = new Support.ObjectList();

				ReadIntList(extension, 2,
					2, peerSchemes);
				Support.ObjectList ourSchemes = GetSupportedSignatureSchemes(
					this.localCertificate,
					tls13SigAlgs);
				// A certificate that supports none of tls13SigAlgs ends the handshake before any
				// matching.
				if ( ourSchemes.GetCount()
					== 0 )
				{
					this.FailWithAlert(
						40, 
						"Invalid signature schemes: "+tls13SigAlgs);
				}

				int selected = 0;

				for ( int i = 0;
				      i < peerSchemes.GetCount();
				      i++ )
				{
				    	int scheme	= ( (int)peerSchemes.GetItem
						(i) );
					for ( int j = 0; j < ourSchemes.GetCount(); j++ )
					{
						if ( scheme == 
								(int)ourSchemes.GetItem(j))
						{
					        selected	= scheme;
							break;
						}
					}


					if ( selected	>	0 )
					{
						break;
					}
				}

				if ( selected	==	0 )
				{
					this.FailWithAlert(109, "No matching signature scheme.");
				}

				if ( traceEnabled )
				{
					this.TraceLine
				   ("Selected Tls13_OurSignatureScheme:"
					+TlsConstants.GetSignatureSchemeName(selected));
				}
				this.pendingContext.SigningAlgorithmId = selected;
			}
			else
			{
				this.FireStatus( "Unknown extention \""
					+type
					+"\" in the CertificateRequest, ignore it.");
			}
		}

		this.state = StateAwaitingCertificate;
		this.pendingContext.UsesExtendedMasterSecret = true;
	}
		
	/// <summary>
	/// Pre-1.3 CertificateRequest: the certificate types and a length-prefixed authority block are
	/// read and passed over. Only UsesExtendedMasterSecret is set, which makes
	/// ProcessServerHelloDone send our Certificate and CertificateVerify.
	/// </summary>
	private	 void	 ProcessCertificateRequest( PacketBuffer message, int length)
	{
		this.FireStatus( "CertificateRequest message received");
		if (this.state != StateClientHelloSent)	this.UnexpectedMessage("CertificateRequest");

		int typeCount = ( message.ReadByte()	&	65535 );
		int[] certificateTypes = new int[typeCount];
		for ( int i = 0; i < typeCount; i++ )
		{
			certificateTypes[i] = message.ReadByte();
		}

		int authoritiesLength = ( message.ReadInt16() );
		message.ReadBytes(authoritiesLength);


		this.pendingContext.UsesExtendedMasterSecret = true;
	}

	/// <summary>
	/// Parses ECDHE server parameters. Only named curves (type 3) are accepted, and the curve and
	/// the server's public point go into a new EC agreement. Unless the suite is anonymous, the
	/// signature over client random, server random and the parameter bytes is checked before the
	/// agreement is kept.
	/// </summary>
	private	 void	 ProcessEcdhKeyExchange( PacketBuffer message, int length)
	{
	    	KeyAgreement agreement = KeyAgreement.CreateStandard();

		int start = message.GetPosition();

	    	byte curveType = message.ReadByte();

	    	if ( curveType == 3 )// named curve
		{
			int groupId = ( ( message.ReadInt16() )
					& 65535 );
		    	this.FireStatus(
				"Selected Group: " + TlsConstants.GetGroupName(groupId));

			byte[] publicKey = message.ReadBytes(
				( message.ReadByte() & 255 ));

			EcKeyExchange ecAgreement = (EcKeyExchange)agreement;
			ecAgreement.SetCurve( groupId, false );
			ecAgreement.SetPeerPublicBytes(publicKey);
		}
		else
		{
			throw new MailException(
				"Unsupported curve type: "
				+	curveType);
		}

		// The signed parameters are exactly the bytes from the curve type through the public key.
		int paramsLength	=	( message.GetPosition()	- 	start );
		byte[] parameters = message.GetBytesAt( start, paramsLength );
		if (  !this.pendingContext.ReadState.cipher
			.IsAnonymous()
				)
		{
		    	bool isPss = false;
			string hashName =
				(
				 this.pendingContext.ReadState.cipher
				.IsRsaSigned()
				? "MD5SHA1"
				: "SHA1"
				);

			// TLS 1.2 adds a hash byte and a signature byte. Hash codes 1 to 6 name the hash
			// directly, and the PSS scheme values select a SHA-2 hash with PSS. Unknown values
			// only raise a status line and keep the default hash.
			if ( this.pendingContext.IsTls12() )
			{
				int hash = message.ReadByte();
				int scheme = hash << 8 | message.ReadByte();

		        	if ( hash ==	1 )
				{
					hashName = "MD5";
				}
				else if ( hash ==	2 )
				{
					hashName = "SHA1";
				}
				else if ( hash ==	3 )
				{
					hashName = "SHA224";
				}
				else if ( hash ==	4 )
				{
					hashName = "SHA256";
				}
				else if ( hash ==	5 )
				{
					hashName = "SHA384";
				}
				else if ( hash ==	6 )
				{
					hashName = "SHA512";
				}
				else if (  scheme == 2052  ||
					   scheme == 2057)
				{
					hashName = "SHA256";
					isPss = true;
				}
				else if (  scheme == 2053  ||
					   scheme == 2058)
				{
					hashName = "SHA384";
					isPss = true;
				}
				else if (  scheme == 2054  ||
					   scheme == 2059)
				{
					hashName = "SHA512";
					isPss = true;
				}
				else
				{
					this.FireStatus(
						"onServerECDHKeyExchange: Unknown hash algorithm value 0x"
						 +
						CodecUtilities.FormatHexUpper(scheme));
				}
			}


			this.VerifyKeyExchangeSignature(parameters, message,
				hashName, isPss);
		}


		this.pendingContext.KeyExchange = agreement;
	}

	/// <summary>
	/// Parses DH server parameters (prime, generator and public value, each with a 2-byte length)
	/// into an initiator agreement. Primes under 1024 bits are refused unless weak ciphers are
	/// allowed. Unless the suite is anonymous, the signature over the randoms and these bytes is
	/// verified.
	/// </summary>
	private	 void	 ProcessDhKeyExchange( PacketBuffer message, int length)
	{
		KeyAgreement agreement = KeyAgreement.CreateInitiator();

		int start = message.GetPosition();

		agreement.SetPrime
			(message.ReadBytes(message.ReadInt16()));

		agreement.SetGenerator
			(message.ReadBytes(message.ReadInt16()));

		agreement.SetPeerPublicBytes
			(message.ReadBytes(message.ReadInt16()));

		// Example: a 128-byte prime is 1024 bits and passes; a 96-byte prime is 768 bits and is
		// refused with a fatal alert.
		if (  !this.allowWeakCiphers
			&& ((agreement.GetPrimeBytes().Length*8) < 1024)
		   )
		{
			this.SendAlert(2, 47);
			throw new MailException(ErrBadRecordMac, 
"Received a weak ephemeral Diffie-Hellman key (less than 1024 bits) in Server Key Exchange handshake message.");
		}


		int paramsLength = ( message.GetPosition()	-  start );
		byte[] parameters = 
			message.GetBytesAt
			( start, paramsLength );

		if (  !this.pendingContext.ReadState.cipher
			.IsAnonymous()
				)
		{
		    	string hashName =
				(
				 this.pendingContext.ReadState
				  .cipher.IsRsaSigned()
				? "MD5SHA1"
				: "SHA1"
				);

			// For TLS 1.2, RSA-signed suites start from SHA256 (SHA384 when HashAlgorithmIndex is
			// 2), and the scheme then overrides for the three values listed.
			if ( this.pendingContext.IsTls12() )
			{
				int scheme
					= message.ReadInt16();
				if (this.pendingContext.ReadState.cipher
						.IsRsaSigned())
			    	{
					hashName = "SHA256";
					if (this.pendingContext.HashAlgorithmIndex
								== 2)
					{
						hashName =
						 "SHA384";
					}
				}
		        	if ( scheme ==	513 )
				{
					hashName = "SHA1";
				}
				else if ( scheme ==	1025 )
				{
					hashName = "SHA256";
				}
				else if ( scheme ==	1537 )
				{
					hashName = "SHA512";
				}
				else
				{
					this.FireStatus(
					"onServerDHKeyExchange: Unknown hash algorithm value 0x"
					+ CodecUtilities.FormatHexUpper(scheme)
					);
				}
			}

			this.VerifyKeyExchangeSignature(parameters, message,
					hashName, false);
		}


		this.pendingContext.KeyExchange = agreement;
	}

	/// <summary>
	/// Parses a temporary RSA key (modulus and exponent) from ServerKeyExchange, verifies the
	/// signature over the randoms and these bytes, and stores the key in the pending context.
	/// </summary>
	private	 void	 ProcessRsaKeyExchange( PacketBuffer message, int length)
	{
		RSAParameters rsaParameters = new RSAParameters();

		int start = message.GetPosition();

		rsaParameters.Modulus = ( message.ReadBytes(message.ReadInt16()) );
		rsaParameters.Exponent = ( message.ReadBytes(message.ReadInt16()) );

		int end = message.GetPosition();
		byte[] parameters = message.GetBytesAt(start,
					end - start);

		string hashName
			=
		   (this.pendingContext.ReadState.cipher.IsRsaSigned()
			? "MD5SHA1"
			: "SHA1" );

		if ( this.pendingContext.IsTls12() )
		{
			int scheme = message.ReadInt16();

			if ( this.pendingContext.ReadState.cipher
					.IsRsaSigned() )
			{
			    	hashName = "SHA256";
			    	if (this.pendingContext.HashAlgorithmIndex == 2)
				{
				    hashName = "SHA384";
				}
			}

			if ( scheme == 513 )
			{
				hashName = "SHA1";
			}
			else if ( scheme == 1025 )
			{
				hashName = "SHA256";
			}
			else if ( scheme == 1537 )
			{
				hashName = "SHA512";
			}
			else
			{
				this.FireStatus(
					"onServerRSAKeyExchange: Unknown hash algorithm value 0x"
					+
		                                    CodecUtilities.FormatHexUpper(scheme)
				);
			}
		}


		this.VerifyKeyExchangeSignature(parameters, message,	hashName, false);
		this.pendingContext.SetRsaParameters(rsaParameters);
	}

	/// <summary>
	/// Sends the client's reply flight as one buffered write: Certificate if requested,
	/// ClientKeyExchange (which also derives the keys), CertificateVerify if requested,
	/// ChangeCipherSpec and Finished. The state is set first because the server's Finished comes
	/// next.
	/// </summary>
	private	 void	 ProcessServerHelloDone( int length)
	{
		this.FireStatus( "ServerHelloDone message received");

		this.state = StateAwaitingFinished;

		this.BeginBuffering();

		try
		{
			if (this.pendingContext.UsesExtendedMasterSecret)
		    	{
				this.SendCertificate();
			}


			this.SendClientKeyExchange();

			if (this.pendingContext.UsesExtendedMasterSecret)
		    	{
				this.SendCertificateVerify();
			}

			this.SendChangeCipherSpec();
			this.SendFinished(this.pendingContext);
		}
		finally
		{
		    	// Buffered records are flushed even if a step throws.
		    	this.FlushBuffering();
		}
	}

	/// <summary>
	/// Compares the peer's Finished with verify data computed, using the peer's label, from the
	/// transcript, which does not yet contain this message. A mismatch sends a fatal alert and
	/// throws. With deferredEncryption the read keys are switched here first.
	/// </summary>
	private	 void	 ProcessFinished( PacketBuffer message, int length)
		{
		    if ( deferredEncryption )
		    {
				   ProcessChangeCipherSpec();
		    }

		    if ( this.state != StateAwaitingFinished )	this.UnexpectedMessage("Finished");

		    byte[] theirVerify = message.ReadBytes(length);

		    this.TraceBytes("theirVerify", theirVerify);
		    byte[] label = this.activeContext
				.GetFinishedLabel( false );
		    this.TraceBytes("label", label);
		    byte[] ourVerify = this.ComputeVerifyData
				(this.activeContext, label, false);

		    this.TraceBytes("ourVerify", ourVerify);
		    if ( !CodecUtilities.BytesEqual(ourVerify, theirVerify) )
		    {
		        	this.SendAlert(2, 40);
		       		throw new MailException(
					ErrBadRecordMac, 
					    "Could not verify the Finished message received");
		    }

		    this.FireStatus( "Finished message received and verified successfully");
		}

	/// <summary>
	/// Server side: picks the RSA, ECDH or DH handler by the suite's key exchange type; each ends
	/// by computing the master secret.
	/// </summary>
	private	 void	 ProcessClientKeyExchange( PacketBuffer message, int length)
	{
		if ( this.state != StateAwaitingFinished && this.state != StateCertificateReceived ) this.UnexpectedMessage("ClientKeyExchange");

	    	int keyExchange = this.pendingContext.ReadState.cipher
			.GetKeyExchangeType();
		if ( keyExchange ==	1 || keyExchange ==	2 )
		{
		       ProcessRsaClientKeyExchange(message, length);
		}
	        else if ( keyExchange >=	11 && keyExchange <=	15 )
		{
			this.ProcessEcdhClientKeyExchange(message);
		}
		else
		{
			this.ProcessDhClientKeyExchange(message, length);
		}
	}

	/// <summary>
	/// Obtains the RSA pre-master secret by passing the received bytes to EncryptWithPublicKey. TLS
	/// 1.0 and later prefix them with a 2-byte length; SSL 3.0 uses the whole body. If the first
	/// two bytes differ from the version the client offered, 48 random bytes are used instead, so
	/// the mismatch shows up only as a later Finished failure. The secret is wiped after use.
	/// </summary>
	private	 void	 ProcessRsaClientKeyExchange( PacketBuffer message, int length)
	{
		this.FireStatus(
			"ClientKeyExchange message with rsa encrypted pre-master-secret received");

		int encryptedLength = length;
		if ( this.pendingContext.IsTls10OrLater() )
		{
		    	encryptedLength = message.ReadInt16();
		}


		byte[] encrypted = message.ReadBytes(encryptedLength);

		byte[] preMasterSecret = this.pendingContext.EncryptWithPublicKey
			( encrypted );
		short major = (byte)(
				this.pendingContext.CipherSuite >> 8 );
		short minor = (byte)(
				this.pendingContext.CipherSuite & 255 );

	        if ( preMasterSecret[0] != major || preMasterSecret[1] != minor )
	    	{
		    	preMasterSecret = CryptoHelper.GenerateRandomBytes(Ssl3Flag);
		    	this.FireStatus
		    		("Failed to decrypt Client RSA pre-master-secret, generating new random one");
		}


		this.GenerateMasterSecret(preMasterSecret);
		this.ClearBytes(preMasterSecret);
	}

	/// <summary>
	/// Sets the client's DH public value and computes the master secret from the shared secret with
	/// a leading zero removed. An empty value means fixed DH from a certificate, which is refused.
	/// </summary>
	private	 void	 ProcessDhClientKeyExchange( PacketBuffer message, int length)
	{
		this.FireStatus(
	           "ClientKeyExchange with client's diffie-hellman public key received");

		byte[] publicKey = message.ReadBytes( message.ReadInt16()	);
		if ( publicKey.Length != 0 )
		{
			this.pendingContext.KeyExchange.SetPeerPublicBytes(publicKey);
		}
        	else if ( null == this.pendingContext
                      	   .LocalCertificate )
		{
			throw new MailException(
				ErrHandshakeFailed, 
					"Client has no certificate and didn't provide DH keys");
		}
		else
		{
			throw new MailException(
				ErrUnexpectedMessage, 
					"Certificates with Fixed Diffie-Hellman keys not supported at this time"
			);
		}



		byte[] sharedSecret = this.pendingContext.KeyExchange.GetSharedSecret();
		this.GenerateMasterSecret(
			TlsContext.StripLeadingZero(sharedSecret) );
		this.ClearBytes(sharedSecret);
	}

	/// <summary>
	/// Works like the DH handler but with a 1-byte length. Fixed-ECDH suites (13 and 14) first load
	/// our certificate's EC key into the agreement.
	/// </summary>
	private	 void	 ProcessEcdhClientKeyExchange( PacketBuffer message)
	{
		this.FireStatus(
			"ClientKeyExchange with client's Elliptic Curve Diffie-Hellman public key received");


		int keyLength = message.ReadByte()	& 255;

		byte[] publicKey = message.ReadBytes(keyLength);
		if ( publicKey.Length != 0 )
		{
			this.pendingContext.KeyExchange.SetPeerPublicBytes(publicKey);
		}
        	else
		if ( this.pendingContext.LocalCertificate	==	null )
		{
			throw new MailException(
				ErrHandshakeFailed, 
					"Client has no certificate and didn't provide ECDH keys");
		}
		else
		{
			throw new MailException(
				ErrUnexpectedMessage, 
					"Certificates with Fixed Elliptic Curve Diffie-Hellman keys not supported at this time"
			);
		}

		if (this.pendingContext.ReadState.cipher
				.GetKeyExchangeType() == 14
				||
		    this.pendingContext.ReadState.cipher
			        .GetKeyExchangeType() == 13
					)
		{
			EcKeyData keyData = (EcKeyData)KeyFormatter.ExportEcParameters(this.localCertificate);
			((EcKeyExchange) this.pendingContext
				.KeyExchange).SetKey(keyData);
		}

		byte[] sharedSecret = this.pendingContext.KeyExchange.GetSharedSecret();
		this.GenerateMasterSecret(sharedSecret);
		this.ClearBytes(sharedSecret);
	}

	/// <summary>
	/// Logs a summary of the negotiated parameters and writes them to headers. It then drops the
	/// transcript and enters StateRenegotiate, which lets WriteSegment send, and reports success.
	/// </summary>
	private	 void	 CompleteHandshake()
	{
		string summary =
			"Negotiated SSL parameters:";

		summary += " Protocol: ";

		string protocol = "";
		// The protocol name comes from the active context's version; any other value leaves the
		// name empty.
		switch (activeContext.ProtocolVersion)
		{
		case	 768:
				protocol = "SSL3";
			break;

		case	 769:
				protocol = "TLS1";
			break;

		case	 770:
				protocol = "TLS1.1";
			break;

		case	 771:
				protocol = "TLS1.2";
			break;

		case	 772:
				protocol = "TLS1.3";
			break;

		default:
			protocol = "";
			break;
		}

		summary += protocol;
		CipherValidator cipher =
			this.activeContext.ReadState.cipher;

		summary = summary
			+ " Cipher: "
			+ cipher.GetCipherName()
			+ " Cipher strength: "
			+ cipher.GetKeyLength() * 8;

		if ( !cipher.IsAead() )
		{
			summary = summary	+	" Hash: "
				+ cipher.GetHashName();

			summary = summary	+ " Hash Strength: "
				+ CodecUtilities.FormatLongAsText(
					cipher.GetMacLength(),
					4
					);
		}

		string keyExchange = "";

		// TLS 1.3 names the key exchange after the agreed group; earlier versions name it after
		// the suite.
		if ( this.isTls13 )
		{
		    keyExchange = TlsConstants.GetGroupName(
				   activeContext.KeyExchange.GetGroupSize());
		}
		else
		{
		keyExchange = cipher.GetKeyExchangeName();
		}

		summary = summary	+ " Key exchange: "
			+ keyExchange
			+ " Key exchange strength: "
			+ this.activeContext.GetKeyLength();

		if ( this.isTls13 )
		{
			summary = summary +
" Local Signature scheme: "
			+ ( this.activeContext.SigningAlgorithmId	==
					(0) ? "None" :
		     TlsConstants.GetSignatureSchemeName(
		     	this.activeContext.SigningAlgorithmId));

			summary = summary +
			" Remote Signature scheme: "
			+ ( this.activeContext.SigningHashAlgorithm ==
					(0)
			    ? "None"
			    : TlsConstants.GetSignatureSchemeName(
			    	this.activeContext.SigningHashAlgorithm
				)
			);
		}
		SystemUtil.SetDictionaryValue(this.headers, "SSLNegotiatedVersion", protocol);
		SystemUtil.SetDictionaryValue(this.headers, "SSLNegotiatedCipher", cipher.GetCipherName());
		SystemUtil.SetDictionaryValue(this.headers, "SSLNegotiatedCipherSuite", cipher.GetSuiteDisplayName());
		SystemUtil.SetDictionaryValue(this.headers, "SSLNegotiatedKeySize", 
				
				((cipher.GetKeyLength()*8)).
				ToString(
CultureInfo.InvariantCulture));
		SystemUtil.SetDictionaryValue(this.headers, "SSLNegotiatedKeyExchange", keyExchange);

		SystemUtil.SetDictionaryValue(this.headers, "SSLNegotiatedKeyExchangeSize", 
					
					( this.activeContext.GetKeyLength()).
				ToString(
CultureInfo.InvariantCulture));
		this.FireStatus(summary);
		this.handshakeMessages = null;
		this.state = StateRenegotiate;
		this.activeContext.IsResuming = false;
		this.NotifyHandshakeResult(null);
	}

	/// <summary>
	/// Sends a fatal alert, reports the message name, and throws ErrHandshakeFailed, so the
	/// caller's processing stops.
	/// </summary>
	private	 void	 UnexpectedMessage( string messageName)
	{
	    	this.SendAlert(
			2,
			10	);

		this.FireStatus("Unexpected "
			+ messageName
			+ " message received from peer. Aborting.");

		throw new MailException(ErrHandshakeFailed,
			messageName
			);
	}

	/// <summary>
	/// A client that may use SSL 3.0 but not TLS 1.3 opens with an SSLv2-format hello; otherwise it
	/// sends a normal ClientHello.
	/// </summary>
	private	 void	 StartClientHandshake()
	{
		if (  this.SupportsSsl3()	&&
				!this.SupportsTls13()
			   )
		{
			this.SendSsl2ClientHello();
		}
		else
		{
			this.SendClientHello();
		}
	}

	/// <summary>
	/// The first 16 bytes of the client random are zeroed and its last 16 are sent as the
	/// challenge, so the stored random equals the 32-byte form ProcessSsl2ClientHello builds on a
	/// server. The length header gets its high bit set, and the transcript takes everything after
	/// the header. Example: three suites and no session id give 34 bytes after the header, which
	/// therefore holds 0x8022.
	/// </summary>
	private	 void	 SendSsl2ClientHello()
	{
		// SSLv2-compatible CLIENT HELLO:
		// 2 bytes record length (MSB set), 1 byte message type, 2 bytes version,
		// 2 bytes cipher spec length, 2 bytes session id length, 2 bytes challenge length,
		// cipher specs (3 bytes each), session id, challenge
		this.state = StateIdle;

		this.partialHandshake = null;
		this.handshakeMessages = new PacketBuffer();
		this.pendingContext = this.CreateContext();
		PacketBuffer message = new PacketBuffer();

		message.WriteUInt16( 0 );
		message.WriteByte( 1 );
		this.pendingContext
			.CipherSuite = this.GetHighestVersion();
		message.WriteInt16( this.pendingContext.CipherSuite );

		this.FireStatus(
			this.FormatEnabledVersions()
			);
		int[] suites = CipherValidator.GetSuiteIds(this.cipherSuites,
			this.pendingContext.CipherSuite, this.allowWeakCiphers, 
			this.enabledProtocols, EmptyBytes.Default);
		byte[] sessionId = this.pendingContext.ClientRandom;
		if ( sessionId == null )
		{
			sessionId = EmptyBytes.Value;
		}

		message.WriteUInt16(suites.Length	*	3);
		message.WriteUInt16((sessionId.Length));

		// challenge length
		message.WriteUInt16(16);

		for ( int i = 0; i < (suites.Length); i++ )
		{
			message.WriteInt24(suites[i]);
		}

		this.FireStatus(
			( FormatCipherSuites(suites) )
			);
		message.WriteBytes(sessionId);


		for ( int i = 0; i < 16; i++ )
		{
			this.pendingContext.MasterSecret[i] = 0;
		}

		message.WriteBytesRange(this.pendingContext.MasterSecret, 16,
			16);
		int recordLength	= ( message.GetLength()
				-(2) );

		recordLength	= recordLength & 32767 | 32768;
		message.SetInt16At(0
			,	recordLength	);

		this.handshakeMessages.WriteBytesRange(message.GetData(),
			2,
			( message.GetLength()
			- 2 ));

		this.WriteRaw(message);
		this.FireStatus(
			"ClientHello (SSL2) message sent");
	}

	/// <summary>
	/// Sends a ClientHello and returns the state to StateIdle. A fresh transcript and context are
	/// made unless TLS 1.3 is enabled and a transcript exists for a pending context marked
	/// IsResuming. The legacy version is the highest enabled version up to 771; suites are chosen
	/// for 772 when TLS 1.3 is enabled.
	/// </summary>
	private	 void	 SendClientHello()
	{
		this.state = StateIdle;
		this.partialHandshake	=	null;

		if (this.handshakeMessages == null || !this.SupportsTls13() || this.pendingContext != null && !this.pendingContext.IsResuming)
		{
			this.handshakeMessages = new PacketBuffer();
			this.pendingContext = this.CreateContext();
		}


		// CipherSuite here carries the legacy version written into the hello and later into the
		// RSA pre-master secret.
		this.pendingContext.CipherSuite = this.GetHighestVersion();
		if (!this.isTls13 && !this.pendingContext.IsResuming)
		{
	        this.pendingContext.ProtocolVersion = this.pendingContext.CipherSuite;
		}

		int version;
		if (!this.SupportsTls13())
		{
			version = this.pendingContext.CipherSuite;
		}
		else
		{
			version = 772;
		}
		this.cipherSuiteList = CipherValidator.GetSuiteIds( this.cipherSuites,
			version, 
			this.allowWeakCiphers, this.enabledProtocols, EmptyBytes.Default);


		this.FireStatus(
			this.FormatEnabledVersions() );
		this.FireStatus( FormatCipherSuites( this.cipherSuiteList ) );
		PacketBuffer	message	= this.BuildClientHello();

		if (traceEnabled)
			this.TraceBytes("ClientHello",message.ToArray());

		this.SendHandshakeMessage(message);

		this.FireStatus(
			"ClientHello message sent");
	}

	/// <summary>
	/// ClientHello layout: legacy version, 32-byte random, session id with a 1-byte length, suites
	/// with a 2-byte length, one compression method (null), then the extension block with its
	/// 2-byte length.
	/// </summary>
	private	 PacketBuffer	 BuildClientHello()
	{
		PacketBuffer message = this.CreateHandshakeHeader(1);

		message.WriteInt16(this.pendingContext.CipherSuite);

	    	message.WriteBytes( this.pendingContext.MasterSecret );

		// ClientRandom holds the session id to resume, set by CreateContext; without one, a
		// zero-length id is sent.
		if (this.pendingContext.ClientRandom != null)
		{
			message.WriteUInt8(this.pendingContext.ClientRandom.Length);
			message.WriteBytes(this.pendingContext.ClientRandom);
		}
		else
		{
			message.WriteUInt8(0);
		}

			message.WriteUInt16(this.cipherSuiteList.Length
				*	2);
			for ( int i = 0; i < ( this.cipherSuiteList.Length ); i++ )
			{
				message.WriteUInt16(this.cipherSuiteList[i]);
			}



		// compression methods: null only
		message.WriteUInt8((1));
		message.WriteUInt8(0);

		PacketBuffer extensions = this.BuildClientExtensions();
		message.WriteUInt16( extensions.GetLength() );
		if (extensions.GetLength() > 0)
		{
			message.WriteBytes( extensions.ToArray() );
		}


		return message;
	}

	/// <summary>
	/// Writes the type, the total length and an inner length of lengthSize bytes before the data.
	/// Example: 4 data bytes with lengthSize 1 give the type, 5, 4 and the data.
	/// </summary>
	private	 void	 WriteExtension(PacketBuffer packet, int type,
		byte[]	data, int lengthSize)
	{
		packet.WriteUInt16(type);
		packet.WriteUInt16((data.Length + lengthSize));
		if (lengthSize == 1)
		{
			packet.WriteUInt8((data.Length));
		}
		else
		{
			packet.WriteUInt16((data.Length));
		}
		packet.WriteBytes(data);
	}

	/// <summary>
	/// Builds the ClientHello extension block in this order. TLS 1.3 offers add supported_versions,
	/// groups, key shares, the cookie and PSK modes. Then come server name, signature algorithms
	/// (TLS 1.3 schemes, or TLS 1.2 pairs with ECC groups and point formats), ALPN, renegotiation
	/// info, the deferred ticket, and any extra bytes.
	/// </summary>
	private	 PacketBuffer	 BuildClientExtensions()
	{
		PacketBuffer extensions = new PacketBuffer();
		if (this.SupportsTls13())
		{
			// supported versions
			PacketBuffer versions = new PacketBuffer();
			// Versions are listed from TLS 1.3 downward, and offeredVersions mirrors them for the
			// ServerHello check.
			this.offeredVersions.Clear();
	        	versions.WriteUInt16( 772 );
			this.offeredVersions.Add(772);
			if (this.SupportsTls12())
			{
				versions.WriteUInt16( 771 );
				this.offeredVersions.Add(771);
			}

			if (this.SupportsTls11())
			{
				versions.WriteUInt16( 770 );
				this.offeredVersions.Add(770);
			}

			if (this.SupportsTls10())
			{
				versions.WriteUInt16( 769 );
				this.offeredVersions.Add(769);
			}

		       if (this.SupportsSsl3())
			{
				versions.WriteUInt16( 768 );
				this.offeredVersions.Add(768);
			}

			this.WriteExtension(extensions, 43, versions.ToArray(), 1);

			// supported groups and key shares
			PacketBuffer	groupList = new PacketBuffer(),

				keyShares = new PacketBuffer();
			String[] groupNames = CodecUtilities.SplitByAnyChar( keyGroupsTls13,
				",", true, false);

			this.offeredKeyShares.Clear();
			this.offeredGroupIds.Clear();
			// Every group of keyGroupsTls13 is listed, but a key share is generated only for
			// groups named in defaultKeyGroups. After a retry, only the group stored in
			// MessageSequence gets a share, and the loop stops there.
			for ( int i = 0; i < groupNames.Length; i++ )
			{
				       String groupName 	=
							 groupNames[i];
				int groupId		
			= TlsConstants.GetGroupId( groupName );

				this.offeredGroupIds.Add(groupId);
				groupList.WriteUInt16(groupId);


				bool sendShare	=
					 this.defaultKeyGroups.Contains( groupName );
				if ( this.pendingContext.IsResuming )
				{
					sendShare	=	( groupId ==	this.pendingContext.MessageSequence );
				}
				if (!sendShare)
			    	{
					continue;
				}

				KeyAgreement	agreement;
				// ECDHE groups use an EC agreement loaded for the curve; the other groups use a
				// finite-field initiator for the group.
				if ( IsEcdheGroup(groupId) )
				{
				    	agreement = KeyAgreement.CreateStandard();
					EcKeyExchange ecAgreement = (EcKeyExchange)agreement;
					ecAgreement.SetCurve( groupId, true );
					ecAgreement.LoadCurveFromKey();
				}
				else
				{
					agreement = KeyAgreement
						.CreateInitiator();
					agreement.Initialize(
						false,
						groupId,
						true	);
				}

				this.offeredKeyShares.Add(agreement);

				keyShares.WriteUInt16( groupId );
				// The local public value goes on the wire, and the agreement stays in
				// offeredKeyShares for matching the server's answer.
				byte[] publicKey	= agreement.GetLocalPublicDigest();
				keyShares.WriteUInt16(publicKey.Length);
				keyShares.WriteBytes( publicKey );

				this.TraceBytes("send keyshare pbk", publicKey);

				if ( this.pendingContext.IsResuming )
				{
					break;
				}
			}


			this.WriteExtension(extensions, 10, groupList.ToArray(), 
				2);

			this.WriteExtension( extensions, 51,
				( keyShares.ToArray() ),
				2 );
	        		// The cookie from a HelloRetryRequest is echoed only in the retried hello.
	        		if (this.SupportsTls13() &&
				this.pendingContext.IsResuming &&
				this.pendingContext.SessionTicket != null)
			{
				this.WriteExtension(extensions, 44, 
					this.pendingContext.SessionTicket, 2);
			}


			// psk key exchange modes
			PacketBuffer modes = new PacketBuffer();
			modes.WriteUInt8(1);

			this.WriteExtension(extensions,45,modes.ToArray(),
				1	);
		}

		// Server name is sent only for names that do not parse as an IP address. The list length
		// is the name length plus 3 and the extension length the name length plus 5. Example: an
		// 11-byte host gives 16 and 14.
		if ( IsHostName(remoteHost) )
		{
			// server name
			byte[] hostName	=CodecUtilities.EncodeUtf8Direct( remoteHost);
			extensions.WriteUInt16(0);
			extensions.WriteUInt16((hostName.Length + 1
				+	2
				+	2));
			extensions.WriteUInt16(
				(hostName.Length
				+ 1
				+	2));
			extensions.WriteUInt8(0);

			extensions.WriteUInt16((hostName.Length)); // host name
			extensions.WriteBytes(hostName);
		}
	    	// SignatureAlgorithms
		if ( this.SupportsTls13() )
		{
			// When TLS 1.3 is offered, signature_algorithms lists the scheme ids of tls13SigAlgs;
			// otherwise TLS 1.2 pairs from hashSigAlgs are sent further down.
			PacketBuffer schemes	=	new PacketBuffer();


			String[] schemeNames		
		= CodecUtilities.SplitByAnyChar( tls13SigAlgs,
					",", true, false
					   );
			for (int i = 0; i < schemeNames.Length; i++)
			{
				schemes.WriteUInt16( TlsConstants.GetSignatureSchemeId(schemeNames[i]) );
			}

			this.WriteExtension( extensions, 13, schemes.ToArray(), 
				2	);
		}
		else
		{
		        // Before TLS 1.3, groups and point formats are sent only when an ECC suite is
		        // offered.
		        if ( CipherValidator.HasEccSuite(this.cipherSuiteList) )
			{
				PacketBuffer	groups = new PacketBuffer();


				foreach (string groupName in CodecUtilities.SplitByAnyChar
				( namedGroups, ",",
						    true, false
							   ))
				{
					int groupId = TlsConstants.GetGroupId(groupName);
					groups.WriteUInt16(groupId);
				}

				this.WriteExtension( extensions, 10, groups.ToArray(), 
					2	);

				groups.Clear();

				int index = 0;
				// ecPointFormats has one element with value 0, so one format byte is sent.
				while (index < ecPointFormats.Length)
			       {
					groups.WriteUInt8( ecPointFormats[index] );

					index++;
				}

				this.WriteExtension(extensions, 11, 
					groups.ToArray(),
					1	);
			}


			// Pairs are sent only when TLS 1.2 is enabled and at least one pair in hashSigAlgs
			// parses.
			if (this.SupportsTls12() && !CodecUtilities.IsNullOrEmpty(this.hashSigAlgs))
			{
				byte[]	algorithms
				= ParseSigAlgs(this.hashSigAlgs);

				if (algorithms.Length != 0)
				{
				    extensions.WriteUInt16(13);
					extensions.WriteUInt16((algorithms.Length + 2));
					extensions.WriteUInt16((algorithms.Length));
					extensions.WriteBytes(algorithms);
				}
			}
		}


		if (!CodecUtilities.IsNullOrEmpty(this.alpnList))
		{
			// 2 bytes extension Type = 16
		    	// 2 bytes Length
		    	// 2 bytes list length
			// protocol names, each prefixed by 1 byte length
		    	string[]	protocols
				= CodecUtilities.SplitByChars
					(this.alpnList, ",");

		    	// Names longer than 255 characters are left out; each remaining name gets a 1-byte
		    	// length.
		    	if ( 	protocols.Length
		           	!= 0
			   )
			{
			       PacketBuffer names = new PacketBuffer();

		        for ( int i = 0;
		    	  i < protocols.Length; i++ )
				{
					if ( protocols[i].Length <= 255 )
					{
						names.WriteByte((byte)(protocols[i].Length & 255));
						names.WriteBytes(CodecUtilities.EncodeLatin1Bytes(protocols[i]));
		                    }
				}


				byte[]	namesData = names.ToArray();
				extensions.WriteUInt16(16);
				extensions.WriteUInt16((namesData.Length + 2));
				extensions.WriteUInt16((namesData.Length));
				extensions.WriteBytes(namesData);
			}
		}


		// Renegotiation info carries the last Finished verify data and is sent only when TLS 1.3
		// is not offered.
		if (  this.allowRenegotiation
			&& !this.SupportsTls13()
			)
		{
			// renegotiation info
		        this.WriteExtension(extensions, 65281,
				localVerifyData, 1);
		}

		// The stored ticket is sent back only in deferredEncryption mode.
		if (deferredEncryption && sessionTicket != null)
		{
			extensions.WriteUInt16( 57 );
			extensions.WriteUInt16( sessionTicket.Length );
			extensions.WriteBytes( sessionTicket );
		}

		if ( this.extraExtensions != null	&& this.extraExtensions.Length != 0 )
		{
			extensions.WriteBytes(this.extraExtensions);
		}


		return	extensions;
	}



	/// <summary>
	/// Under TLS 1.3 the ServerHello carries legacy version 771 and puts the real version into
	/// supported_versions, next to our key share. Earlier versions write the negotiated version
	/// and, for ECC suites, point formats. The random comes from SessionId and the echoed session
	/// id from ClientRandom; an empty extension block is left out.
	/// </summary>
	private	 void	 SendServerHello( TlsContext context)
	{
		bool isTls13Version
			= TlsContext.IsTls13Version(context.ProtocolVersion);
		PacketBuffer message = this.CreateHandshakeHeader(2);

		if ( isTls13Version )
		{
			message.WriteUInt16( 771 );
		}
		else
		{
			message.WriteInt16(context.ProtocolVersion);
		}

		message.WriteBytes(context.SessionId);


		message.WriteUInt8((context.ClientRandom.Length));
		message.WriteBytes( context.ClientRandom );
	    	int suiteId = context.ReadState.cipher.GetSuiteId();

		message.WriteUInt16((suiteId));


		PacketBuffer	extensions = new PacketBuffer();

		if (this.isTls13)
		{
			message.WriteUInt8((context.ReadState.GetMode()));
			// key share
			extensions.WriteUInt16(51);
			PacketBuffer	keyShare = new PacketBuffer();
			keyShare.WriteUInt16(context.KeyExchange.GetGroupSize());

		       byte[] publicKey = context.KeyExchange.GetLocalPublicDigest();
			keyShare.WriteUInt16(publicKey.Length);
			keyShare.WriteBytes(publicKey);

			extensions.WriteUInt16(keyShare.GetLength());
			extensions.WriteBytes(keyShare.ToArray());

			// supported versions
			keyShare.Clear();
			keyShare.WriteInt16(context.ProtocolVersion);
			extensions.WriteUInt16(43);
			extensions.WriteUInt16(keyShare.GetLength());
			extensions.WriteBytes(keyShare.ToArray());
		}
		else
		{
			message.WriteUInt8((context.ReadState.GetMode()));
			if (CipherValidator.IsEccSuite(suiteId))
			{
				PacketBuffer formats = new PacketBuffer();


				for (int i = 0; i < ecPointFormats.Length; i++)
				{
					formats.WriteUInt8( ecPointFormats[i] );
				}

				this.WriteExtension(extensions, 11, 
				formats.ToArray(), 1 );
			}
		}


		int extensionsLength	= ( extensions.GetLength() );
		if ( extensionsLength	>	0 )
		{
			message.WriteUInt16(extensionsLength);
			message.WriteBytes(extensions.ToArray());
		}


		this.SendHandshakeMessage(message);

		if (this.traceEnabled)
			this.TraceBytes("ServerHello", message.ToArray());


		this.FireStatus(
			"ServerHello message sent");
	}

	private	 void	 SendServerHelloDone()
	{
		PacketBuffer message = this.CreateHandshakeHeader(14);

		this.SendHandshakeMessage(message);

		this.FireStatus(
			"ServerHelloDone message sent");
	}

	/// <summary>
	/// Sends a pre-1.3 CertificateRequest with two certificate types, TLS 1.2 signature pairs, and
	/// subject names from a new CertChainValidator. The list stops before the message would exceed
	/// MaxFragmentSize. Its length overwrites a placeholder once known, and the state then waits
	/// for the client's Certificate.
	/// </summary>
	private	 void	 SendCertificateRequest()
	{
		PacketBuffer message = this.CreateHandshakeHeader(13);

		// certificate types: rsa_sign, dss_sign
		message.WriteUInt8(2);
		message.WriteUInt8(1);
		message.WriteUInt8(2);

		if (this.pendingContext.IsTls12())
		{
			byte[] algorithms = ParseSigAlgs("sha256-rsa,sha1-dsa");
			message.WriteUInt16(algorithms.Length);
			message.WriteBytes(algorithms);        
		}

		CertChainValidator validator = new CertChainValidator();
		Support.ObjectList subjects = validator.GetSubjectList();

	       int lengthPosition	=	( message.GetPosition() );
		message.WriteUInt16(0);

		int listLength = 0;
		for ( int i = 0; i < subjects.GetCount(); i++ )
		{
			byte[] subject = (byte[])subjects.GetItem(i);
			if ( (message.GetPosition() + subject.Length + 2)
				>	MaxFragmentSize )
			{
				this.FireStatus(
					"CA certificates list exceeds 16K. The list will be truncated.");
				break;
			}

			message.WriteUInt16(subject.Length);
			message.WriteBytes(subject);
			listLength += subject.Length	+	2;
		}

		message.SetInt16At(lengthPosition, listLength);
		this.SendHandshakeMessage(message);
		this.state = StateAwaitingCertificate;
		this.FireStatus(
			"CertificateRequest message sent");
	}

	/// <summary>
	/// Sends a TLS 1.3 CertificateRequest: the context (ServerExportKey, empty when null) and one
	/// signature_algorithms extension listing tls13SigAlgs. Example: three schemes give an
	/// extension length of 8 and a list of 6 bytes.
	/// </summary>
	private	 void	 SendTls13CertificateRequest()
	{
		PacketBuffer message = this.CreateHandshakeHeader(13);

		int contextLength = this.pendingContext.ServerExportKey != null ? this.pendingContext.ServerExportKey.Length : 0;
		message.WriteUInt8(contextLength);

		if (contextLength > 0)
		{
			message.WriteBytes(this.pendingContext.ServerExportKey);
		}


		PacketBuffer extension = new PacketBuffer();
		extension.WriteUInt16(13);
		String[] schemeNames = CodecUtilities.SplitByAnyChar( tls13SigAlgs,
					",", true, false);
		extension.WriteUInt16(schemeNames.Length * 2
				+ 2 );
		extension.WriteUInt16(schemeNames.Length*2 );
		for ( int i = 0; i < schemeNames.Length; i++ )
		{
			extension.WriteUInt16(TlsConstants.GetSignatureSchemeId(
				      schemeNames[i] )	);
		}

		message.WriteUInt16(extension.GetLength());
		message.WriteBytes(extension.ToArray());

		this.SendHandshakeMessage(message);

		this.FireStatus(
			"CertificateRequest message sent");
	}

	/// <summary>
	/// Sends the one-byte ChangeCipherSpec under the current keys, then saves the key block (a
	/// client in cachedSession keyed by remoteHost, a server in the session cache). It then
	/// switches the write direction to the pending keys with a reset state.
	/// </summary>
	private	 void	 SendChangeCipherSpec()
	{
		PacketBuffer body = new PacketBuffer();

		body.WriteUInt8(1);

		this.SendRecord(20,
			this.pendingContext.ProtocolVersion, body);

		if (this.isClient)
		{
			this.cachedSession =
				this.pendingContext.GetKeyBlock();
			this.cachedSession.SetStoreKey(this.remoteHost);
		}
		else
		{
		        this.StoreSession(
				this.pendingContext.GetKeyBlock()
				   );
		}


		// A server, or a client without an active context, adopts the pending context outright;
		// otherwise only the write state moves over.
		if (  !this.isClient
			||
		        (this.activeContext == null)	)
		{
			this.activeContext = this.pendingContext;
		}


		this.activeContext.WriteState = this.pendingContext.WriteState;
	

		this.activeContext.WriteState.Reset();
		this.FireStatus(
			"ChangeCipherSpec message sent. Switching write context");
	}

	/// <summary>
	/// Computes verify data with our label over the transcript before this message is added, keeps
	/// it for the renegotiation extension, and sends it.
	/// </summary>
	private	 void	 SendFinished( TlsContext context)
	{
		byte[] label = context.GetFinishedLabel( true );

		PacketBuffer message = this.CreateHandshakeHeader
			(20);
		this.localVerifyData
			= this.ComputeVerifyData(context, label, true);
		message.WriteBytes( this.localVerifyData );

		this.SendHandshakeMessage(message);

		this.FireStatus("Finished message sent");
	}

	/// <summary>
	/// Switches TLS 1.3 to application keys. Ciphers are recreated for the same suite and loaded
	/// with the client and server keys and IVs that DeriveApplicationSecrets left in VerifyData,
	/// FinishedHash, HandshakeMessages and PreMasterSecret. Both directions are then reset.
	/// </summary>
	private	 void	 ActivateTrafficKeys( TlsContext context)
	{
		context.ReadState.CreateCipher(context.ReadState.cipher.GetSuiteId());
		context.WriteState.CreateCipher(context.WriteState.cipher.GetSuiteId());
		context.EncryptRecord(context.VerifyData, context.FinishedHash);
		context.DecryptRecord(context.HandshakeMessages, context.PreMasterSecret);
		context.SetMacSecrets(context.FinishedHash, context.PreMasterSecret);
		context.ReadState.Reset();
		context.WriteState.Reset();
	}

	/// <param name="level">alertLevel</param>
	/// <param name="description">alertDescription</param>
	private	 void	 SendAlert( int level, int description)
	{
		// The version comes from the pending context, or else from the active one, so at least one
		// context must exist; SendRecord encrypts the alert when keys are active.
		PacketBuffer	alert = new PacketBuffer(2);

		alert.WriteUInt8( level );
		alert.WriteUInt8( description );

		short version = this.pendingContext != null ? this.pendingContext.ProtocolVersion : this.activeContext.ProtocolVersion;
		this.SendRecord(21, version, alert);
	}

	/// <summary>
	/// Returns the transcript bytes; handshakeMessages is null after CompleteHandshake, so this
	/// needs a handshake in progress.
	/// </summary>
	private	 byte[]	 GetHandshakeMessages()
	{
		return this.handshakeMessages.ToArray();
	}

	/// <summary>
	/// Under TLS 1.3 the Certificate message starts with the request context. Our chain is sent
	/// leaf first without its root, each entry with a 3-byte length and, under TLS 1.3, an empty
	/// extension block. If building the chain fails, an error event is raised and only our
	/// certificate is sent; with no certificate an empty list goes out.
	/// </summary>
	private	 void	 SendCertificate()
	{
		PacketBuffer message = this.CreateHandshakeHeader(11);

		if (this.isTls13)
		{
		    message.WriteUInt8((this.pendingContext.ServerExportKey == null ? 0 : this.pendingContext.ServerExportKey.Length));

		    if (this.pendingContext.ServerExportKey != null)
		    {
			message.WriteBytes(this.pendingContext.ServerExportKey);
		    }
		}


		if ( this.localCertificate == null )
		{
			message.WriteInt24(0);
			if (  this.pendingContext.IsClientSide
				&&
			        this.pendingContext.UsesExtendedMasterSecret
					)
			{
				this.FireStatus(
					"Client certificate is not specified.");
			}
		}
		else
		{
			PacketBuffer certificates = new PacketBuffer();
			Certificate2[] chain = null;
			try
			{
				chain = this.localCertificate.BuildChain(
						this.certChainName	);
			}
			catch
				( MailException )
			{
				this.FireError(ErrCertChainFailure, "Could not get certificate chain for our certificate");
				chain = new Certificate2[1] { this.localCertificate };
			}


			// Entries without encoded bytes are left out.
			for ( int i = 0; chain != null && i < chain.Length; i++ )
			{
				// the root certificate is not sent
				if ( i == ( chain.Length - 1 )
					&&
				     i > 0	)
				{
					break;
				}

				byte[] encoded = chain[i].GetRawCertificateBytes();
				if (  encoded != null && encoded.Length != 0 )
				{
					certificates.WriteInt24(encoded.Length);
					certificates.WriteBytes(encoded);

					if (this.isTls13)
					{
						int extensionsLength = 0;
					    	certificates.WriteUInt16(extensionsLength);
					}
				}
			}


			message.WriteInt24
				(certificates.GetLength());
			message.WriteBytesRange
				(certificates.GetData(), 0, certificates.GetLength());
		}


		this.SendHandshakeMessage(message);

		this.FireStatus( "Certificate sent to peer");
	}

	/// <summary>
	/// Chooses the ServerKeyExchange by key exchange type. Type 2 sends one only when an export key
	/// is needed, types 5 to 10 send DH parameters, and 11, 12 and 15 send ECDH parameters. Every
	/// other type sends nothing.
	/// </summary>
	private	 void	 SendServerKeyExchange()
	{
		switch (this.pendingContext.ReadState.cipher
				.GetKeyExchangeType())
		{
		case	2:
		    	if ( this.pendingContext
				.NeedsExportKey() )
		    	{
		        	this.SendRsaServerKeyExchange();
			}
			return;

		case	 5:
		case	 6:
		case	 7:
		case	 8:
		case	 9:
		case	 10:
			this.SendDhServerKeyExchange();
			return;

		case	 11:
		case	 12:
		case	 15:
		      	this.SendEcdhServerKeyExchange();
			return;

		default:
			return;
		}
	}

	/// <summary>
	/// Sends a temporary RSA key from TlsContext.GetCachedRsaKey with leading zeros removed, signed
	/// over the randoms and the parameters; TLS 1.2 also writes the hash-signature pair chosen from
	/// HashAlgorithmIndex.
	/// </summary>
	private	 void	 SendRsaServerKeyExchange()
	{
		RSAParameters	rsaParameters = TlsContext.GetCachedRsaKey();

		byte[] modulus = 
			TlsContext.StripLeadingZero( rsaParameters.Modulus );
		byte[] exponent = 
			TlsContext.StripLeadingZero( rsaParameters.Exponent );



		this.pendingContext.SetRsaParameters(rsaParameters);

		PacketBuffer	parameters = new PacketBuffer(
			( modulus.Length	+	exponent.Length
			+ 4 ));

		parameters.WriteUInt16((modulus.Length));
		parameters.WriteBytes(modulus);
		parameters.WriteUInt16((exponent.Length));
		parameters.WriteBytes(exponent);
		byte[] parameterBytes = parameters.ToArray();

		PacketBuffer message = this.CreateHandshakeHeader(ServerKeyExchangeType);
		message.WriteBytes( parameterBytes );

		bool isRsa = this.pendingContext.ReadState.cipher
				.IsRsaSigned();
		string hashName
			= ( isRsa
			    ? "MD5SHA1"
			    : "SHA1" );

		if ( this.pendingContext.IsTls12() )
		{
			string algorithm = "sha1";
		    	if ( isRsa && this.pendingContext.HashAlgorithmIndex == 1 )
			{
				algorithm = "sha256";
				hashName = "SHA256";
			}
			if ( isRsa && this.pendingContext.HashAlgorithmIndex == 2 )
			{
				algorithm =
					( "sha384" );
				hashName = "SHA384";
			}

			message.WriteBytes(
			ParseSigAlgs(
				( algorithm
				  + ( isRsa
				      ? "-rsa"
				      : "-dsa"
				    )
				)
			)
					);
		}


		byte[] signature = this.SignKeyExchange(parameterBytes, hashName);
		message.WriteUInt16(((signature.Length)));
		message.WriteBytes(signature);
		this.SendHandshakeMessage(message);

		this.FireStatus("ServerKeyExchange message with"+
		         " ephemeral RSA keys sent");
	}

	/// <summary>
	/// Sends fresh DH parameters for dhKeySize, with leading zeros stripped from prime and public
	/// value, signed unless the suite is anonymous. The agreement is kept for the client's key
	/// exchange.
	/// </summary>
	private	 void	 SendDhServerKeyExchange()
	{
		KeyAgreement agreement = KeyAgreement.CreateResponder();
		agreement.Initialize(
			   this.pendingContext.ReadState.cipher
				   .IsExportable(),
			this.dhKeySize, false );
		byte[] prime = TlsContext.StripLeadingZero( 
				agreement.GetPrimeBytes() );
		byte[] generator = agreement.GetGeneratorBytes();
		byte[] publicKey = TlsContext.StripLeadingZero(
				agreement.GetLocalPublic() );

		PacketBuffer parameters = new PacketBuffer(
			(prime.Length
			+ generator.Length
			+ publicKey.Length
				+ 6 )
				    );

		parameters.WriteUInt16(((prime.Length)));
		parameters.WriteBytes(prime);
		parameters.WriteUInt16(((generator.Length)));
		parameters.WriteBytes(generator);
		parameters.WriteUInt16(((publicKey.Length)));
		parameters.WriteBytes(publicKey);
		byte[] parameterBytes = parameters.ToArray();

		PacketBuffer message = this.CreateHandshakeHeader(ServerKeyExchangeType);
		message.WriteBytes( parameterBytes );

		if ( 
			!this.pendingContext.ReadState
				.cipher.IsAnonymous()
				)
		{
			bool isRsa = this.pendingContext.ReadState
					.cipher.IsRsaSigned();
			string hashName = (
					isRsa
					? "MD5SHA1"
					: "SHA1"
			   );

		    	if ( this.pendingContext.IsTls12() )
			{
				string algorithm = "sha1";
			    	if ( isRsa && this.pendingContext.HashAlgorithmIndex == 1 )
				{
					algorithm = "sha256";
					hashName = "SHA256";
				}

				if ( isRsa && this.pendingContext.HashAlgorithmIndex == 2 )
				{
					algorithm = "sha384";
					hashName = "SHA384";
				}

				message.WriteBytes(
			ParseSigAlgs(
						( algorithm
						  + ( isRsa
						      ? "-rsa"
						      : "-dsa"
						    )
						)
						  )
					);
			}


			byte[] signature = this.SignKeyExchange(parameterBytes, hashName);
			message.WriteUInt16(((signature.Length)));
			message.WriteBytes(signature);
		}


		this.pendingContext.KeyExchange = agreement;

		this.SendHandshakeMessage(message);

		this.FireStatus("ServerKeyExchange message with Diffie-Hellman keys sent");
	}

	/// <summary>
	/// Sends the server's ECDHE point for the curve chosen in ProcessClientHello: curve type 3, the
	/// curve id, a 1-byte length and the point, signed unless the suite is anonymous.
	/// </summary>
	private	 void	 SendEcdhServerKeyExchange()
	{
		EcKeyExchange agreement = (EcKeyExchange) this.pendingContext.KeyExchange;
		agreement.LoadCurveFromKey();

		byte[] publicKey = agreement.GetLocalPublic();

		PacketBuffer parameters = new PacketBuffer();
		parameters.WriteUInt8(3); // 3 - named curve
		parameters.WriteUInt16(((agreement.GetNamedCurve())));
		parameters.WriteUInt8(((publicKey.Length)));
		parameters.WriteBytes(publicKey);

		byte[] parameterBytes = parameters.ToArray();
		PacketBuffer message = this.CreateHandshakeHeader(ServerKeyExchangeType);
		message.WriteBytes(parameterBytes);

		if (  !this.pendingContext.ReadState
				.cipher.IsAnonymous()
				)
		{
			string hashName = this.pendingContext.ReadState.cipher.IsRsaSigned() ? "MD5SHA1" : "SHA1";
		    	if ( this.pendingContext.IsTls12() )
			{
				// The TLS 1.2 pair bytes use the codes of ParseSigAlgs: hash 4, 5 or 2 for SHA256,
				// SHA384 or SHA1, and signature 3 (ecdsa) for key exchange type 11, otherwise 1
				// (rsa).
				int hash;
			    	if ( this.pendingContext.HashAlgorithmIndex == 1 )
				{
					hash = 4;
					hashName = "sha256";
				}
				else if ( this.pendingContext.HashAlgorithmIndex == 2 )
				{
					hash = 5;
					hashName = "sha384";
				}
				else
				{
					hash = 2;
					hashName = "sha1";
				}


				int signatureType;
			    	if ( this.pendingContext.ReadState.cipher.GetKeyExchangeType()	==	11 )
				{
				    signatureType = 3;
				}
				else
				{
				    signatureType = 1;
				}

				message.WriteUInt8(hash);
				message.WriteUInt8(signatureType);
			}


			byte[] signature = this.SignKeyExchange(parameterBytes, hashName);
			message.WriteUInt16(((signature.Length)));
			message.WriteBytes(signature);
		}


		this.SendHandshakeMessage(message);

		this.FireStatus("ServerKeyExchange message with"+
			" Elliptic Curve Diffie-Hellman keys sent");
	}

	/// <summary>
	/// Sends the client's key exchange by type, then derives record keys, which needs the master
	/// secret that the send just computed.
	/// </summary>
	private	 void	 SendClientKeyExchange()
	{
		int keyExchange = 
			this.pendingContext.WriteState.cipher.GetKeyExchangeType();
		if ( keyExchange ==	1 || keyExchange ==	2 )
		{
			this.SendRsaClientKeyExchange();
		}
	    	else if ( keyExchange >=	11 && keyExchange <=	15 )
		{
		    this.SendEcdhClientKeyExchange();
		}
	        else
		{
		    	this.SendDhClientKeyExchange();
	    }


	    this.DeriveKeys(this.pendingContext);
	}

	/// <summary>
	/// The 48-byte pre-master secret starts with the offered legacy version, which the server
	/// checks. The master secret is computed before encryption, and the secret is wiped afterwards.
	/// </summary>
	private	 void	 SendRsaClientKeyExchange()
	{
	    	byte[] preMasterSecret = CryptoHelper.GenerateRandomBytes(
				Ssl3Flag);
		preMasterSecret[0] = (byte)(
			this.pendingContext.CipherSuite >> 8 );
		preMasterSecret[1] = (byte)(
			this.pendingContext.CipherSuite	&	255 );

		this.GenerateMasterSecret(preMasterSecret);

	    	PacketBuffer message = this.CreateHandshakeHeader(
					16 );

		this.pendingContext.WriteEncryptedPreMaster(preMasterSecret, message);
		this.SendHandshakeMessage(message);
		this.FireStatus(
			"ClientKeyExchange message with encrypted pre-master-secret sent"
		);

		this.ClearBytes(preMasterSecret);
	}

	/// <summary>
	/// Generates our ECDH key, sends the point with a 1-byte length, and computes the master secret
	/// from the shared secret, which is then wiped.
	/// </summary>
	private	 void	 SendEcdhClientKeyExchange()
	{
		this.pendingContext.KeyExchange.GeneratePrivateKey();

		byte[] publicKey = this.pendingContext.KeyExchange.GetLocalPublic();

		int keyLength = publicKey.Length;

		PacketBuffer message = this.CreateHandshakeHeader(16);
		message.WriteUInt8(keyLength);
		message.WriteBytes(publicKey);
		this.SendHandshakeMessage(message);

		this.FireStatus("ClientKeyExchange message with"
			+
		       " Elliptic Curve Diffie-Hellman public key sent"
		);

		byte[] sharedSecret = this.pendingContext.KeyExchange.GetSharedSecret();

		this.GenerateMasterSecret(sharedSecret);

		this.ClearBytes(sharedSecret);
	}

	/// <summary>
	/// Generates our DH key, sends the public value with a 2-byte length, and computes the master
	/// secret from the shared secret with any leading zero removed. Example: a 129-byte value goes
	/// out as its last 128 bytes.
	/// </summary>
	private	 void	 SendDhClientKeyExchange()
	{
		this.pendingContext.KeyExchange.GeneratePrivateKey();

		byte[] publicKey = this.pendingContext.KeyExchange.GetLocalPublicDigest();

		// a leading byte of an odd-length key is dropped
		PacketBuffer message	= CreateHandshakeHeader(16);
		if ((publicKey.Length	&	1)	!=	0)
		{
		    message.WriteUInt16((publicKey.Length - 1));
			message.WriteBytesRange(publicKey, 1, publicKey.Length - 1);
		}
		else
		{
		    message.WriteUInt16((publicKey.Length));
			message.WriteBytes(publicKey);
		}
		this.SendHandshakeMessage(message);

		this.FireStatus("ClientKeyExchange message with "+
			"Diffie-Hellman public key sent");

		byte[] sharedSecret = this.pendingContext.KeyExchange.GetSharedSecret();

		this.GenerateMasterSecret(
			TlsContext.StripLeadingZero( sharedSecret ) );

		this.ClearBytes(sharedSecret);
	}

	/// <summary>
	/// Signs the transcript so far with our key; without a certificate nothing is sent. The signed
	/// input is the SSL 3.0 hash, the TLS 1.3 content from ComputeSignature, the context's
	/// transcript hash for RSA keys, or SHA-1 otherwise. TLS 1.2 prefixes the hash-signature pair,
	/// TLS 1.3 the scheme id.
	/// </summary>
	private	 void	 SendCertificateVerify()
	{
		if (this.localCertificate == null)
		{
			return;
		}


		PacketBuffer message = this.CreateHandshakeHeader(15);

		byte[] messages = 
			( this.GetHandshakeMessages() );

		this.TraceBytes("Calc certificate verify, hsMessages:",
			messages);

		byte[] toVerify = null;

		if (this.pendingContext.IsSsl30())
		   {
			toVerify = this.ComputeSsl3Hash(null, this.pendingContext.ServerRandom, messages);
		}
	        else if ( this.pendingContext.IsTls13() )
			{
			toVerify = this.pendingContext.ComputeSignature(messages, true);
			}
		else
				toVerify = (this.pendingContext.RemoteCertificate.GetKeyType()
				== 1)
				? this.pendingContext.ComputeHashOfMessages(messages)
				: CryptoHelper.CreateHashAlgorithmByName("SHA1").ComputeHash(messages);

	       this.TraceBytes("Calc certificate verify, toVerify:",
			toVerify);

		byte[] signature = 
			this.pendingContext.SignHandshakeHash(toVerify);
		this.TraceBytes("Calc certificate verify, signature:",
			signature);

		if ( this.pendingContext.IsTls12() )
		{
			bool isRsa =
		        	(this.pendingContext.RemoteCertificate.GetKeyType()
				== 1);
	        	string algorithm
				= "sha1";
			if ( isRsa && this.pendingContext.HashAlgorithmIndex == 1 )
			{
				algorithm = "sha256";
			}
			if ( isRsa && this.pendingContext.HashAlgorithmIndex == 2 )
			{
				algorithm = "sha384";
			}

			message.WriteBytes(
		    	ParseSigAlgs((algorithm + (isRsa ? "-rsa"
			  	      : "-dsa"))
						 ));
		}
	    	else if ( this.pendingContext
				.IsTls13() )
		{
		    	message.WriteUInt16(this.pendingContext.SigningAlgorithmId);
		}

		message.WriteUInt16(((signature.Length)));
		message.WriteBytes(signature);
		this.SendHandshakeMessage(message);
	}

	/// <summary>
	/// Computes Finished verify data from the master secret (ServerRandom) and the transcript. SSL
	/// 3.0 uses its pad construction, and TLS 1.3 an HMAC of the transcript hash with the finished
	/// key chosen by isLocal. TLS 1.0 to 1.2 use the PRF over label and transcript hash, with the
	/// length taken from the write cipher, or the read cipher if there is none.
	/// </summary>
	private	 byte[]	 ComputeVerifyData( TlsContext context, byte[] label, bool isLocal)
	{
		byte[] masterSecret = context.ServerRandom;

		byte[] messages = this.GetHandshakeMessages();

		this.TraceBytes("masterSecret", masterSecret);
		this.TraceBytes("data for hsMessages", messages);

		if (context.IsSsl30())
		{
			return
		      ComputeSsl3Hash(label, masterSecret, messages);
		}

		if (context.IsTls13())
		{
			byte[] messagesHash
				= context.ComputeHashOfMessages(messages);
			this.TraceBytes("hash", messagesHash);

	       		CipherValidator finishedCipher = context.GetVersionPolicy(
					isLocal);
			this.TraceBytes("cipher hmac base key", finishedCipher.GetMacKey());
			return		finishedCipher.ComputeMac(messagesHash);
		}

		byte[] hash = 
			context.ComputeHashOfMessages(messages);

		CipherValidator cipher = 
			context.WriteState.cipher;
		if ( cipher	==	null )
		{
			cipher = context.ReadState.cipher;
		}

		return (this.activeContext
			.ComputeMac(masterSecret, label, hash, cipher.GetVerifyDataLength()));
	}

	/// <summary>
	/// For MD5 and for SHA-1, computes hash(secret, pad2, hash(messages, label, secret, pad1)) and
	/// concatenates the two results, 16 + 20 = 36 bytes.
	/// </summary>
	private	 byte[]	 ComputeSsl3Hash( byte[] label,
		byte[] masterSecret, byte[] messages)
	{
	    	HashAlgorithm md5 = CryptoHelper.CreateHashAlgorithmByName("MD5");
		HashAlgorithm sha1 = CryptoHelper.CreateHashAlgorithmByName("SHA1");

		PacketBuffer data = new PacketBuffer();

        	data.WriteBytes(messages);
		if ((label) != null)
		{
			data.WriteBytes((label));
		}

		data.WriteBytes( masterSecret );

		byte[] md5Hash = this.HashWithTwoPads(
				md5,
				masterSecret,
				CipherValidator
				   .Md5Pad2,
				this.HashWithPad(md5, data.ToArray(),
					CipherValidator
					   .Md5Pad1	)
				 );

		byte[] shaHash	= this.HashWithTwoPads(
				sha1,
				masterSecret,
				CipherValidator
				   .ShaPad2,
				this.HashWithPad(sha1, data.ToArray(),
					CipherValidator
					   .ShaPad1	)
				     );

		return (
		       TlsConstants.ConcatBytes(md5Hash, shaHash)
			);
	}

	/// <summary>
	/// Stores the master secret in pendingContext.ServerRandom, using the TLS PRF from TLS 1.0 on
	/// and the SSL 3.0 form before that.
	/// </summary>
	private	 void	 GenerateMasterSecret( byte[] preMasterSecret)
	{
		this.TraceBytes("pre-master-secret", preMasterSecret);

	        this.pendingContext.ServerRandom = 
				( this.pendingContext.IsTls10OrLater()
				? this.ComputeTlsMasterSecret(preMasterSecret)
				: this.ComputeSsl3MasterSecret(preMasterSecret) );

		this.TraceBytes("master-secret", this.pendingContext.ServerRandom);
		this.FireStatus("Master Secret Key generated");
	}

	/// <summary>
	/// The seed is label, client random (MasterSecret field) and server random (SessionId field);
	/// 48 bytes are produced.
	/// </summary>
	private	 byte[]	 ComputeTlsMasterSecret( byte[] preMasterSecret)
	{
		byte[] label =
		       TlsConstants.MasterSecretLabel;
		byte[] clientRandom =
		       this.pendingContext.MasterSecret;
		this.TraceBytes("client-random", clientRandom);
		byte[] serverRandom = this.pendingContext.SessionId;
		this.TraceBytes("server-random", serverRandom);

		byte[] seed = TlsConstants.ConcatThreeBytes(label, clientRandom, serverRandom);
		return (
		       this.pendingContext.ComputeHmac(preMasterSecret, seed, Ssl3Flag)
		   );
	}

	/// <summary>
	/// SSL 3.0 has no label; the seed is client random followed by server random.
	/// </summary>
	private	 byte[]	 ComputeSsl3MasterSecret( byte[] preMasterSecret)
	{
		byte[] clientRandom =
		       this.pendingContext.MasterSecret;
		this.TraceBytes("client-random", clientRandom);
		byte[] serverRandom = this.pendingContext.SessionId;
		this.TraceBytes("server-random", serverRandom);

		byte[] seed = TlsConstants.ConcatBytes(clientRandom, serverRandom);
		return (
		       this.pendingContext.ComputeHmac(preMasterSecret, seed, Ssl3Flag)
		   );
	}

	/// <summary>
	/// Computes hash(data followed by pad), restarting the algorithm first.
	/// </summary>
	private	 byte[]	 HashWithPad( HashAlgorithm hash,
		byte[] data, byte[] pad	)
	{
		hash.Initialize();

		hash.TransformBlock(data, 0, data.Length,
			data, 0);

		hash.TransformFinalBlock(pad, 0,
			pad.Length);

		return CryptoHelper.GetHashValue(hash);
	}

	/// <summary>
	/// Computes hash(secret, pad, innerHash), restarting the algorithm first.
	/// </summary>
	private	 byte[]	 HashWithTwoPads( HashAlgorithm hash,
		byte[] secret, byte[] pad,
		byte[] innerHash	)
	{
		hash.Initialize();

		hash.TransformBlock(secret, 0, secret.Length,
			secret, 0);

		hash.TransformBlock(pad, 0, pad.Length,
			pad, 0);

		hash.TransformFinalBlock(innerHash, 0,
					innerHash.Length);

		return CryptoHelper.GetHashValue(hash);
	}


	/// <summary>
	/// Creates a handshake context whose version starts at TLS 1.0. Values of an existing active
	/// context carry over, and a valid cached session for the same host overrides them when reuse
	/// is allowed. The random is 4 bytes of seconds plus 28 random bytes, stored in MasterSecret on
	/// a client and in SessionId on a server, where key derivation reads client and server random.
	/// </summary>
	private	 TlsContext	 CreateContext()
	{
		TlsContext context = new TlsContext();

		context.ReadState.SetEnabled(this.allowLegacyCiphers);

		context.WriteState.SetEnabled(this.allowLegacyCiphers);
		context.IsClientSide = this.isClient;


		context.ProtocolVersion = 769;
		context.RemoteCertificate = this.localCertificate;
		if ( this.activeContext !=	null )
		{
			context.ClientRandom = this.activeContext.ClientRandom;
			context.LocalCertificate				= this.activeContext.LocalCertificate;
			context.ServerRandom	=this.activeContext.ServerRandom;
		}

	    	if (  this.cachedSession != null &&
			this.cachedSession.IsValid()
			&& this.allowSessionReuse &&
		        this.cachedSession.MatchesStoreKey(this.remoteHost)	)
		{
			context.ClientRandom	= this.cachedSession.GetRawData();
			context.ServerRandom = this.cachedSession.GetAuxData();
			this.FireStatus("Resuming previous SSL session.");
		}


		PacketBuffer random = new PacketBuffer();
		random.WriteLongAs32(Support.ArrayUtil.CurrentTimeMillis() / 1000L);
		random.WriteBytes(CryptoHelper.GenerateRandomBytes(28));
		if ( this.isClient )
		{
			context.MasterSecret = random.ToArray();
		}
		else
		{
			context.SessionId = random.ToArray();
		}


		return context;
	}

	/// <summary>
	/// Expands the master secret into record keys, with server random then client random as seed.
	/// AEAD suites take 2 × (key + 4) bytes: client key, server key and two 4-byte implicit IVs;
	/// for example, a 16-byte key needs 40. Other suites take MAC keys, write keys and IVs, in that
	/// order, from 256 bytes; export suites rederive the write keys and take the IVs from a
	/// separate block.
	/// </summary>
	private	 void	 DeriveKeys( TlsContext context)
	{
		byte[] masterSecret	= context.ServerRandom;

		CipherValidator cipher = context.ReadState.cipher;
		byte[] label = (context
		       .IsSsl30() ? EmptyBytes.Value
			: TlsConstants.KeyExpansionLabel );

		byte[] seed = TlsConstants.ConcatBytes(context.SessionId, context.MasterSecret);

		if ( cipher.IsAead() )
		{
			byte[] keyBlock = context.ComputeMac(masterSecret, label, seed,
			    2 * (cipher.GetKeyLength()
				+
				4)
				);
			this.TraceBytes("Key Block", keyBlock);

			PacketBuffer block = new PacketBuffer(keyBlock);

			byte[] clientKey = block.ReadBytes(cipher
				       .GetKeyLength());
			byte[] serverKey = block.ReadBytes(cipher
					.GetKeyLength());
			byte[] clientIv = block.ReadBytes(4);
			byte[] serverIv = block.ReadBytes(4);
			context.EncryptRecord(clientKey, EmptyBytes.Value);
			context.DecryptRecord(serverKey, EmptyBytes.Value);
			context.SetMacSecrets(clientIv, serverIv);
			return;
		}

		byte[] keyMaterial = context.ComputeMac(masterSecret, label, seed,
			    256
				);
		this.TraceBytes("Key Block", keyMaterial);

	       PacketBuffer material = new PacketBuffer(keyMaterial);


		byte[] clientMacKey = material.ReadBytes(cipher
					.GetMacLength());
		this.TraceBytes(
		"Client MAC Key", clientMacKey);

		byte[] serverMacKey = material.ReadBytes(cipher
					.GetMacLength());
		this.TraceBytes(
		"Server MAC Key", serverMacKey);

		byte[] clientWriteKey = material.ReadBytes(cipher
				.GetKeyLength());
		byte[] serverWriteKey = material.ReadBytes(cipher
				.GetKeyLength());

	    	if ( cipher.IsExportable() )
		{
			seed = TlsConstants.ConcatBytes(context.MasterSecret,
				context.SessionId);
			clientWriteKey = 
				context.ComputeMac(clientWriteKey,
				TlsConstants.ClientWriteKeyLabel,
				seed, cipher
					.GetExportKeyLength());
			serverWriteKey = 
		context.ComputeMac(serverWriteKey,
		    TlsConstants.ServerWriteKeyLabel, seed,
			cipher
				.GetExportKeyLength());
			material = new PacketBuffer(context.ComputeMac
				(EmptyBytes.Value,
				TlsConstants.IvBlockLabel, seed, 2 * cipher
					.GetIvLength()));
		}

		byte[] clientIvBytes = material.ReadBytes(cipher
				.GetIvLength());
		byte[] serverIvBytes = material.ReadBytes(cipher
				.GetIvLength());
		this.TraceBytes
			("Client Encryption Key", clientWriteKey);

		this.TraceBytes
			("Server Encryption Key", serverWriteKey);
		this.TraceBytes("Client IV", clientIvBytes);
		this.TraceBytes("server IV", serverIvBytes);
		context.SetKeyMaterial(clientMacKey, serverMacKey);
		context.EncryptRecord(clientWriteKey, clientIvBytes);

		context.DecryptRecord(serverWriteKey, serverIvBytes);
	}

	/// <summary>
	/// Checks a ServerHello version against the enabled set; 771 is also allowed when TLS 1.3 is
	/// enabled, because a TLS 1.3 ServerHello carries it as its legacy version.
	/// </summary>
	private	 bool	 IsVersionEnabled( short version)
	{
		if (version == 768 &&
		    this.SupportsSsl3())
		{
			return (true);
		}

		if (version == 769 &&
		    this.SupportsTls10())
		{
			return (true);
		}

		if (version == 770 &&
		    this.SupportsTls11())
		{
			return (true);
		}

		if (version == 771 &&
		    this.SupportsTls12())
		{
			return (true);
		}

		return (
			this.SupportsTls13()
			&&
		        (	TlsContext.IsTls13Version(version) || version == 771 )
		);
	}

	/// <summary>
	/// Encodes each received certificate as PEM, joins them with CRLF, and has KeyFormatter check
	/// the chain. A client passes its host name unless bit 0x80000000 of validationFlags is set,
	/// and a TLS 1.2 client passes hashSigAlgs. Warnings become error events, and status 280 fails
	/// at once without asking the handler. Any other non-zero status goes to the authentication
	/// handler, whose refusal sends a fatal alert and throws.
	/// </summary>
	private	 bool	 ValidateCertificateChain(Certificate2 certificate, Support.ObjectList certificates)
	{
		string[]	warnings
			= new string[ 1 ];

		string[]	messages
			= new string[ 1 ];

		Support.ObjectList	chain = new Support.ObjectList();
		string	chainText = "";

		for ( int i = 0;
		      i < certificates.GetCount();
		      i++ )
		{
			if ( chainText.Length > 0 )
			{
				chainText += "\r\n";
			}

			chain.Add(
				CodecUtilities.DecodeLatin1Bytes(
					CodecUtilities.EncodePemLabeled(
						(byte[])certificates.GetItem(i), "CERTIFICATE") ));

			chainText += (string)chain
				.GetItem(
					i);
		}

		uint status = KeyFormatter

			.VerifyCertificateChainDetailed
				(certificate, chain,
				  this.certUser,
				  this.expectedCertName,
				  this.validationFlags,
				  ( (this.isClient)
				    && ((this.validationFlags & 2147483648L) == 0)
				  )
				  ? this.remoteHost
				  : (""),
				  ( (this.isClient)
				    && (this.pendingContext.IsTls12()))
				  ? this.hashSigAlgs
				  : (""),
				  warnings, messages,	this.checkCrl
			   );

		if ( this.checkCrl &&	status
			==	TlsConstants.NoErrorCode )
		{
			this.FireStatus("CRL check OK.");
		}


		if ( !CodecUtilities.IsNullOrEmpty( warnings[0] ) )
		{
			this.FireError
				(ErrCertVerifyFailed, warnings[0]);
		}


		if ( status	==	280 )
		{
			this.FireStatus(
				messages[0]);
			throw new MailException(
				ErrCertVerifyFailed, messages[0]

						);
		}

	    	string peer = ( this.isClient ? "Server"
			    : ( "Client"
			      )
			  );


		if ( status	!=	TlsConstants.NoErrorCode )
		{
			string error = ( "Error verifying "
			+ peer
					+ " certificate: "
			+ CodecUtilities.FormatLongAsHexText(
				status, 4,
				true	)
					+ " "
		        	+ messages[0]
				);

		    	this.FireStatus( error	);

			this.FireError(ErrCertVerifyFailed,
				error);
		}


		bool accepted = false;
		if (this.isClient)
		{
			accepted = this.FireServerAuthentication(
		    	   CodecUtilities.EncodeLatin1Bytes(chainText),
		    	   certificate, status, messages[0]);
		}
		else
		{
			accepted = this.FireClientAuthentication(
		    	   CodecUtilities.EncodeLatin1Bytes(chainText),
		    	   certificate, status, messages[0]);
		}


		if ( !accepted )
		{
			this.SendAlert( 2,
				46);
			this.FireStatus(peer
				+ " certificate validation failed. Aborting connection...");

			throw new MailException(ErrCertVerifyFailed,
				peer
				+ " certificate validation failed. Connection aborted."
				);
		}


		return (accepted);
	}

	/// <summary>
	/// Computes the MAC over the data alone with the write state and appends it to output.
	/// </summary>
	private	 void	 AppendMac( byte[] data, PacketBuffer output, long	sequence, byte contentType)
	{
	    	byte[] mac = this.ComputeRecordMac(activeContext.WriteState, data,
				0, data.Length, sequence, contentType);

		output.WriteBytes(mac);
	}

	/// <summary>
	/// Uses the active context's version to choose between the TLS HMAC and the SSL 3.0 MAC.
	/// </summary>
	private	 byte[]	 ComputeRecordMac( CipherSession session, byte[] data, int	offset, int length, long	sequence, byte contentType)
	{
		if ( this.activeContext.IsTls10OrLater() )
		{
		    	return
			this.ComputeTlsMac(session, data, offset, length, sequence, contentType)
		    	;
		}

		return (this.ComputeSsl3Mac	(session, data, offset, length, sequence, contentType)
			);
	}


	/// <summary>
	/// The input is 13 header bytes plus the fragment, with the version taken from the active
	/// context.
	/// </summary>
	private	 byte[]	 ComputeTlsMac( CipherSession session, byte[] data, int	offset, int length, long	sequence, byte contentType)
	{
		// seq_num + type + version + length + fragment
		PacketBuffer	macInput = new PacketBuffer(( 13
				+ length ));
		macInput.WriteInt64(sequence)
				;
		macInput.WriteByte(contentType);
		macInput.WriteInt16(this.activeContext.ProtocolVersion);

		macInput.WriteUInt16((length));
		macInput.WriteBytesRange(data, offset, length);

		return (session.cipher.ComputeMac(macInput.ToArray()));
	}

	/// <summary>
	/// Computes hash(key, pad2, hash(key, pad1, sequence, type, length, data)); unlike the TLS MAC,
	/// the input has no version field.
	/// </summary>
	private	 byte[]	 ComputeSsl3Mac( CipherSession session, byte[] data, int	offset, int length, long	sequence, byte contentType)
	{
		CipherValidator cipher = session.cipher;

		byte[] macKey = cipher.GetMacKey();

		byte[] pad1 = cipher.GetPad1();

		PacketBuffer inner = new PacketBuffer(
			( macKey.Length
				+ 8
			+ 1 + 2
			+ length	+	pad1.Length ));

		inner.WriteBytes(macKey);
		inner.WriteBytes(pad1);
		inner.WriteInt64(sequence);
		inner.WriteByte(contentType);
		inner.WriteUInt16((length));
		inner.WriteBytesRange(data, offset, length);


		string hashName = cipher.GetHashName();
		byte[] innerHash = ComputeDigest(hashName,
		   inner.ToArray());

		byte[] outer = TlsConstants.ConcatThreeBytes(
				macKey, cipher.GetPad2(), innerHash);

		return ComputeDigest	(hashName,
				outer);
	}

	private	 static	 byte[]	 ComputeDigest( string hashName, byte[] data)
	{
		return (CryptoHelper.CreateHashAlgorithmByName(hashName).ComputeHash(data)
			);
	}

	/// <summary>
	/// Hashes client random, server random and the parameters with the chosen hash, reads the
	/// signature that follows, and checks it with the peer's key. A failure sends a warning-level
	/// alert and throws.
	/// </summary>
	private	 void	 VerifyKeyExchangeSignature( byte[] parameters, PacketBuffer message, string hashName, bool isPss)
	{
		byte[] hash = TlsConstants.ConcatThreeBytes(
				this.pendingContext.MasterSecret, this.pendingContext.SessionId, parameters	);

		hash = this.CreateSignatureHash( hashName
				).ComputeHash(hash);

	   	byte[] signature = message.ReadBytes(
				message.ReadInt16()	);

		if ( !this.pendingContext.VerifySignatureWith(
				hash, signature,
				hashName, isPss	)	)
		{
		    	this.SendAlert( 1, 40);
			throw new MailException(
				ErrHandshakeFailed,
						    "Failed to verify key exchange signature");
		}
	}

	/// <summary>
	/// Uses the same input as VerifyKeyExchangeSignature and signs it with our key.
	/// </summary>
	private	 byte[]	 SignKeyExchange( byte[] parameters, string hashName)
	{
		byte[] hash = TlsConstants.ConcatThreeBytes(
				this.pendingContext.MasterSecret, this.pendingContext.SessionId, parameters	);

		hash = CreateSignatureHash(hashName).ComputeHash(hash);
		return (this.pendingContext.SignHandshakeHash(hash)
		    );
	}

	private	 byte[]	 GenerateSessionId()
	{
		return (CryptoHelper.GenerateRandomBytes(32)
			);
	}

	/// <summary>
	/// Overwrites secrets after use so they do not remain in the array.
	/// </summary>
	private	 void	 ClearBytes( byte[] data)
	{
		for ( int i = 0; i < data.Length; i++ )
		{
			data[i] = 0; // wipe key material
		}
	}

	private	 void	 StoreSession( CachedCertificate session)
	{
		if (this.sessionCache != null)
		{
			this.sessionCache.AddEntry(session);
		}
	}

	private	 CachedCertificate	 FindSession( byte[] sessionId)
	{
		if (this.sessionCache != null)
			return (this.sessionCache.FindEntry(sessionId)
				);

		return null;
	}

	/// <summary>
	/// Returns the highest legacy version to offer or accept: 771 when TLS 1.2 or 1.3 is enabled,
	/// then lower versions in turn. It throws when nothing is enabled.
	/// </summary>
	private	 short	 GetHighestVersion()
	{
		if (this.SupportsTls12()	||	this.SupportsTls13() )
	    	{
			    return 771;
	    	}
		if (this.SupportsTls11())
		{
			return 770;
		}

		if (this.SupportsTls10())
		{
			return 769;
		}

		if (this.SupportsSsl3())
		{
			return 768;
		}

		throw new MailException(ErrUnexpectedMessage,
			    	"No supported protocol versions enabled");
	}

	/// <summary>
	/// Returns the lowest enabled version, which NegotiateVersion uses as a floor.
	/// </summary>
	private	short	 GetLowestVersion()
		{
		   	if ( this.SupportsSsl3() )
			{
				return ( 768 );
			}

			if (this.SupportsTls10())
			{
				return 769;
			}

			if (this.SupportsTls11())
			{
				return 770;
			}

		   	if ( this.SupportsTls12()	||
		        		this.SupportsTls13() )
			{
				return ( 771 );
			}


			throw new MailException(ErrUnexpectedMessage,
				    	"No supported protocol versions enabled");
		}

	private	 string	 VersionName( short version)
	{
		switch (version)
		{
		case	 768:
			return ("SSL3.0");

		case	 769:
			return ("TLS1.0");

		case	 770:
			return ("TLS1.1");

		case	 771:
			return ("TLS1.2");

	        case	 772:
			return ("TLS1.3");

		default:
			return ("Unknown SSL/TLS version");
		}
	}

	/// <summary>
	/// Maps the client's offered version to ours. Versions below SSL 3.0 are refused and anything
	/// above 771 is capped; the result then steps down while every higher version is disabled.
	/// Example: offering 771 with only TLS 1.0 enabled gives 769, while offering 769 with only TLS
	/// 1.2 enabled falls below the lowest and sends a fatal alert.
	/// </summary>
	private	 short	 NegotiateVersion( short version)
	{
		if (version < 768)
		{
		        throw new MailException(ErrUnexpectedMessage, 
				"SSL 2.0 not supported");
		}

		if (version > 771)
		       	   version = 771;

		if (version > 770 &&
	             (!this.SupportsTls12()) &&
		        (!this.SupportsTls13()))
		{
		    version = 770;
		}

		if (version > 769 &&
		    (!this.SupportsTls11()) &&
		    (!this.SupportsTls12()) &&
				(!this.SupportsTls13())
			)
		{
			version = 769;
		}

		if (version > 768 &&
		    (!this.SupportsTls10()) &&
		    (!this.SupportsTls11()) &&
		    (!this.SupportsTls12()) &&
				(!this.SupportsTls13())
			)
		{
			version = 768;
		}

		if (version == 768 &&
		    !this.SupportsSsl3())
		{
			this.SendAlert( 2,
				40);
			throw new MailException(
				ErrHandshakeFailed, 
					    "Client wants SSL3 protocol and it's disabled, or both SSL3 and TLS1 are disabled");
		}

		if (version < this.GetLowestVersion())
		{
			this.SendAlert( 2,
				40	);
			throw new MailException(
				ErrHandshakeFailed, 
					"Client wants "
				+ this.VersionName
					(version)
				+	" protocol, but the lowest enabled protocol is "
				+ this.VersionName
					(this.GetLowestVersion() )
				      );
		}

		return (version);
	}


	/// <summary>
	/// Anything IPAddress.Parse rejects counts as a host name; null and empty strings do not.
	/// </summary>
	internal static	 bool	 IsHostName( string value)
	{
		if (  (value == null)
			  ||
		      	(value.Length == 0)  )
		{
			return false;
		}

		try
		{
			IPAddress.Parse(value);
			return false;
		}
		catch
		{
			return true;
		}
	}
	// convert list of hash-algo-type pair to value used in ssl extension
	// hash-type: none(0), MD5(1), SHA1(2), SHA224(3), SHA256(4), SHA384(5), SHA512(6), all(255)
	// sign-type: anonymous(0), rsa(1), dsa(2), ecdsa(3), all(255)
	/// <param name="value">E.g. "sha1-dsa,sha1-rsa,sha256-dsa,sha512-all"</param>
	// return byte array of hash-algo-type-pairs
	internal	 static	 byte[]	 ParseSigAlgs( string value)
	{
		// Unknown names and malformed pairs are skipped. Example: "sha256-rsa,sha1-dsa" gives 04
		// 01 02 02.
		string[] pairs = CodecUtilities.SplitByAnyChar(value,
			( "," ), true, true);

		ByteBuffer result = new ByteBuffer();

		for ( int i = 0; i < pairs.Length; i++ )
		{
			string[] parts = CodecUtilities.SplitByAnyChar
				(pairs[i],
				( "-" ), true, true   );

			if ( 	parts.Length
				==
			     2
				)
			{
			    	int hash = -1;
		    		int signature = -1;

	    			string hashName
				= ( parts[0].Trim()
				    .ToLower(System.Globalization.CultureInfo.InvariantCulture)
				   )
				    ;

		    			string signatureName
				= ( parts[1].Trim()
				    .ToLower(System.Globalization.CultureInfo.InvariantCulture)
				   )
				    ;

	    			if ( hashName.Equals( "none" ) )
				{
					hash = 0;
				}
	    			else if ( hashName.Equals( "md5" ) )
				{
					hash = 1;
				}
	    			else if ( hashName.Equals( "sha1" ) )
				{
					hash = 2;
				}
	    			else if ( hashName.Equals(
						    "sha224" ) )
				{
					hash = 3;
				}
	    			else if ( hashName.Equals( "sha256" ) )
				{
					hash = 4;
				}
	    			else if ( hashName.Equals( "sha384" ) )
				{
					hash = 5;
				}
	    			else if ( hashName.Equals( "sha512" ) )
				{
					hash = 6;
				}
				else if ( hashName.Equals( "all" ) )
				{
					hash = 255;
				}


	    			if ( signatureName.Equals(
						    "anonymous" ) )
				{
					signature = 0;
				}
	    			else if ( signatureName.Equals( "rsa" ) )
				{
					signature = 1;
				}
	    			else if ( signatureName.Equals( "dsa" ) )
				{
					signature = 2;
				}
	    			else if ( signatureName.Equals( "ecdsa" ) )
				{
					signature = 3;
				}
				else if (
				signatureName.Equals( "all" ) )
				{
					signature = 255;
				}


			    	if ( hash >= 0 &&
						     signature >= 0
					)
				{
				    byte[] pair
						= new byte[]{
							( (byte)hash ),
							( (byte)signature )	};
					result.Append( pair	);
				}
			}
		}


		return (result.ToArray()
		    );
	}

	/// <summary>
	/// Takes the hash from the high byte of a scheme; a zero or unknown hash gives "". Example:
	/// 0x0401 gives SHA256 and 0x0804 gives "".
	/// </summary>
	internal	 static	 string	 HashNameFromScheme( int scheme)
	{
		int hash = ( scheme	&	65280 ) >> 8;

		if ( hash ==	0 )
		{
			return "";
		}
		if ( hash ==	1 )
		{
			return "MD5";
		}
		if ( hash ==	2 )
		{
			return "SHA1";
		}
		if ( hash ==	3 )
		{
			return "SHA224";
		}
		if ( hash ==	4 )
		{
			return "SHA256";
		}
		if ( hash ==	5 )
		{
			return "SHA384";
		}


		if ( hash	==	6 )
		{
			return "SHA512";
		}

		return "";
	}

	/// <summary>
	/// Lists one suite name per line, separated by ";".
	/// </summary>
	internal	 static	 string	 FormatCipherSuites( int[] suites)
	{
		Support.TextBuilder text = new Support.TextBuilder();

		text.Append("Cipher Suites:\r\n    ");
		for ( int i = 0; i < suites.Length; i++ )
		{
			if ( i > 0 )
			{
				text.Append(";\r\n    ");
			}

			text.Append((
				CipherValidator.GetSuiteName( suites[i] ) 
				      )	);
		}

		return text.GetText();
	}

	/// <summary>
	/// Values not listed are checked as TLS 1.3 versions before falling back to "Unknown".
	/// </summary>
	internal	 static	 string	 FormatSelectedVersion( int version)
	{
		Support.TextBuilder text = new Support.TextBuilder();
		text.Append("Selected TLS Version: ");
		switch (version)
		{

		case	771:
		        text.Append("TLS1.2");
			break;

	        case	770:
			text.Append("TLS1.1");
		        break;

		 case	769:
			text.Append("TLS1.0");
			break;

		 case	768:
			text.Append("SSL3.0");
			break;

		default:

			if (TlsContext.IsTls13Version(
				(short)(version & 65535)
					))
			{
				text.Append("TLS1.3");
			}
			else
			{
				text.Append(("Unknown (" + version + ")"));
			}

			break;
		}
		return text.GetText();
	}

	internal	 string	 FormatEnabledVersions()
	{
		Support.TextBuilder text = new Support.TextBuilder();
		text 
			.Append("Enabling TLS versions: ");

		if (SupportsTls13())
		{
			text
				.Append("TLS1.3 ");
		}

		if ( this.SupportsTls12()
			)
		{
			text
				.Append("TLS1.2 ");
		}

		if (this.SupportsTls11())
		{
			text
				.Append("TLS1.1 ");
		}

		if ( this.SupportsTls10()
			)
		{
			text
				.Append("TLS1.0 ");
		}

	        if ( this.SupportsSsl3() )
		{
			text
				.Append("SSL3.0");
		}

		return text
			.GetText();
	}




	/// <summary>
	/// Prefixes "==" and reports through FireStatus only when tracing is on.
	/// </summary>
	internal	 void	 TraceLine( string message)
	{
		if (!this.traceEnabled)
		{
			return;
		}

	    	this.FireStatus( "==" + message	);
	}

	/// <summary>
	/// Produces a hex dump with 16 bytes per line and a printable-ASCII column in which other bytes
	/// show as "."; the last line is padded so its text column lines up.
	/// </summary>
	internal	 void	 TraceBytes( string label, byte[] data)
	{
	    	if ( !this.traceEnabled )
		{
			return;
		}


		string dump = "==" + label + "==("
			+ data.Length + " bytes)\r\n";
		string hexDigits
			= "0123456789ABCDEF";
		string text
			= "";
		for ( int i = 0; i < data.Length; i++ )
		{
			dump = dump
				+ hexDigits[( data[i] & 255 )
				      >> 4].ToString()
				+ hexDigits[( data[i] & 15 ) ].
ToString(
CultureInfo.InvariantCulture)
				+ " ";

			if (  data[i] < 32	||
			      data[i] > 126 )
			{
				text = text + ".";
			}
			else
			{
				text = text
					+ ( (char)data[i] ).
ToString(
CultureInfo.InvariantCulture);
			}

	        if ( ( i + 1 )
				%	16 == 0 )
			{
				dump =
				( dump + "    " + text
				  + "\r\n" );

				text = "";
			}
		}


	    if (text.Length > 0)
		{
		    for ( int i = 0; i < ( 16 - ( text.Length ) ); i++ )
			{
				dump = dump + "   ";
			}

			dump = dump + "    " + text;
		}


		this.FireStatus(dump);
	}

	/// <summary>
	/// Describes a record as one header line plus hex. The handshake message type is read from byte
	/// 5, the first body byte, and the size shown is the encrypted length when encrypted bytes are
	/// given.
	/// </summary>
	internal	 void	 TraceRecord( PacketBuffer record, PacketBuffer encrypted, bool	outgoing)
	{
	    if (!logEnabled)
			return;

    	byte[] plain = record.ToArray();
		byte[] cipherText = encrypted != null
			? encrypted.ToArray() : EmptyBytes.Value;

		TextBuilder2 output = new TextBuilder2();
		TextBuilder2 description = new TextBuilder2();

		int contentType = (int)plain[0];

		if ( contentType ==	22 )
		{
			int messageType = ( plain[5] );
			switch (messageType)
			{
			case 1:
				description.Append( "Handshake Protocol: Client Hello");
				break;

			case 2:
				description.Append( "Handshake Protocol: Server Hello");
				break;

			case 11:
				description.Append( "Handshake Protocol: Certificate");
				break;

			case 12:
				description.Append( "Handshake Protocol: Server Key Exchange");
				break;

			case 13:
				description.Append( "Handshake Protocol: Certificate Request");
				break;

			case 15:
				description.Append( "Handshake Protocol: Certificate Verify");
				break;

			case 14:
				description.Append( "Handshake Protocol: Server Hello Done");
				break;

			case 16:
				description.Append( "Handshake Protocol: Client Key Exchange");
				break;

			case 20:
				description.Append( "Handshake Protocol: Finished");
				break;

			case 0:
				description.Append( "Handshake Protocol: Hello Request");
				break;

		       case 6:
					description.Append( "Handshake Protocol: Hello Retry Request");
					break;

			case 4:
					description.Append( "Handshake Protocol: New Session Ticket");
					break;

			case 8:
					description.Append( "Handshake Protocol: Encrypted Extensions");
					break;

			default:
				description.AppendFormat(
					"Handshake Protocol: Unknown (%d)", new object[] { messageType });
				break;
			}
		}
		else if ( contentType ==	20 )
		{
			description.Append(
				"ChangeCipherSpecProtocol: ChangeCipherSpec");
		}
		else if ( contentType ==	21 )
		{
			description.Append(
				"Alert");
		}
		else if ( contentType ==	23 )
		{
			description.Append(
				"Application Data Protocol: Application Data");
		}
		else
		{
			description.AppendFormat(
				"Unknown SSL Content Type (%d)", new object[] { contentType });
		}

		output.AppendFormat(
			"[TLS] %s %s (%d bytes)\r\n",
			new object[]
			{
				outgoing ? "Outgoing" : "Incoming",
				description.GetText(),
				cipherText.Length != 0 ? cipherText.Length
							: plain.Length
			});

		if ( encrypted !=	null )
		{
			output.AppendHex(cipherText);
			output.AppendFormatLine(
			"\r\n-----Decrypted (%d bytes)-----\r\n",
				new object[] { plain.Length }
				);
		}


		output.AppendHex(plain);
		this.FireStatus(
			output.GetText()
			);
	}

	/// <summary>
	/// Ids treated as elliptic-curve groups; the key-share code handles every other group id as
	/// finite-field DH.
	/// </summary>
	public static	 bool	 IsEcdheGroup( int groupId)
	{
		return (  ((groupId == 23) ||
		           (groupId == 24) ||
		           (groupId == 25) ||
		           (groupId == 29) ||
		           (groupId == 30)
			  )
			  );
	}

	/// <summary>
	/// Checks that every pair has a hash and a signature name known to ParseSigAlgs and returns the
	/// trimmed input. Null or blank input gives "", and a bad pair throws code 202.
	/// </summary>
	public static	 string	 ValidateTls12SigAlgs( string value)
	{
		if (null == (value))
		{
			return "";
		}

		value = value.Trim();
		if (value.Length == 0)
		{
			return "";
		}

		string[] pairs = CodecUtilities.SplitByAnyChar(value,
			( "," ), true, false);

		for ( int i = 0; i < pairs.Length; i++ )
		{
			string[] parts
				= CodecUtilities.SplitByAnyChar(pairs[i],
				( "-" ), true, false);

		    	if ( parts.Length != 2 )
		    	{
				throw new MailException(
					202,
					"Invalid TLS12SignatureAlgorithms value '"
					+ pairs[i]	+	"'.");
		    	}

			string hashName
				= parts[0].Trim().ToLower(System.Globalization.CultureInfo.InvariantCulture);

			string signatureName
				= parts[1].Trim().ToLower(System.Globalization.CultureInfo.InvariantCulture);
			if ( (!hashName.Equals( "none" )	&&
			        !hashName.Equals( "md5" ) 	&&
			        !hashName.Equals( "sha1" ) 	&&
			        !hashName.Equals( "sha224" )	&&
		        	!hashName.Equals( "sha256" )	&&
		        	!hashName.Equals( "sha384" )	&&
				!hashName.Equals( "sha512" )	&&
				!hashName.Equals( "all" ))		||
			     (!signatureName.Equals( "anonymous" ) &&
				!signatureName.Equals( "rsa" ) 	&&
				!signatureName.Equals( "dsa" ) 	&&
				!signatureName.Equals( "ecdsa" )	&&
				!signatureName.Equals( "all" ))	)
				{
				throw new MailException(
				    202,
	        			"Invalid TLS12SignatureAlgorithms value '"
					+ pairs[i]	+	"'.");
				}
		}


		return value;
	}

	/// <summary>
	/// Each entry must occur somewhere inside Tls13SigSchemeList; null or blank input gives "".
	/// </summary>
	public static	 string	 ValidateTls13SigAlgs( string value)
	{
		if (null == (value))
		{
			return "";
		}

		value = value.Trim();
		if (value.Length == 0)
		{
			return "";
		}

		string[] schemes = CodecUtilities.SplitByAnyChar(value,
			( "," ), true, false);

		for ( int i = 0; i < schemes.Length; i++ )
		{
			if (!Tls13SigSchemeList.Contains(
						schemes[i]
					))
		    	{
				throw new MailException(
					202,
					"Invalid TLS13SignatureAlgorithms value '"
					+ schemes[i]	+	"'.");
		    	}

	  	}
		return value;
	}

	/// <summary>
	/// Each group must occur inside AllGroupList, or inside EcdheGroupList when includeAll is
	/// false.
	/// </summary>
	public static	 string	 ValidateSupportedGroups( string value, bool  includeAll)
	{
		if (null == (value))
		{
			return "";
		}

		value = value.Trim();
		if (value.Length == 0)
		{
			return "";
		}

		string[] groups = CodecUtilities.SplitByAnyChar(value,
			( "," ), true, false);

	    	string allowed = includeAll ? AllGroupList : EcdheGroupList;
		for ( int i = 0; i < groups.Length; i++ )
		{
			if (!allowed.Contains(
						groups[i]
					))
		    	{
				throw new MailException(
					202,
					"Invalid TLSSupportedGroups value '"
					+ groups[i]	+	"'.");
		    	}

	  	}
		return value;
	}

	/// <summary>
	/// One format entry with the default value 0, written into the point formats extension of
	/// ClientHello and ServerHello.
	/// </summary>
	public static int[] ecPointFormats	=	new int[( 1 )];
}
}
