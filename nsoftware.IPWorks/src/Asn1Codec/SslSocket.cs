/*
 * Wraps a TlsConnection as a stream filter and passes its events to an owner that implements
 * IDataSink. Settings live in fields, set through the Get/Set pairs or by name through
 * ApplyOption. StartSsl creates the connection once, copies every setting onto it on each call,
 * and registers this object as its filter. The connection then calls back into ReadBytes,
 * WriteRange, Finish, SetEndOfStream and PushFilter. Those callbacks become Raise/Fire calls to
 * the sink and keep _connected current. SendData and SendRaw need StartSsl to have run first.
 */
using System;
using System.Text;

namespace Asn1Codec
{
  class SslSocket : ScriptedSession, IStreamFilter, ISslEvents
  {
    /// <summary>
    /// Null until the first StartSsl and kept after that; StopSsl does not clear it, so a later
    /// StartSsl reuses the same connection.
    /// </summary>
    private TlsConnection _connection;
    private System.Boolean _isClient;
    private System.Boolean _useFallback;
    private System.String _allowedHosts;
    private System.String _signatureAlgorithms;
    private System.String _ecdheCurves;
    private System.String _namedGroups;
    private System.String _signatureSchemes;
    private System.String _supportedGroups;
    private System.Int32 _bufferSize;
    private Certificate2 _clientCertificate;
    private System.Boolean _allowPlatformAes = true;
    private System.Boolean _allowWeakDhKeys;
    private System.Boolean _reuseSession;
    private System.Boolean _includeCertChain;
    private System.Boolean _logPackets;
    private System.Boolean _debugEnabled;
    private System.Boolean _enableRenegotiation = true;
    private System.Int32 _preferredDhGroupBits = 1024;
    private System.String _alpnExtension = "";
    private System.Int32 _securityFlags;
    private System.String _caCertFilePaths = "";
    private System.String _serverCaCerts = "";
    private System.String _caCerts = "";
    private System.Boolean _connected;
    private System.String _hostName = "";
    /// <summary>
    /// Set only when the owner implements IDataSink; while it is null, every Raise and Fire method
    /// does nothing.
    /// </summary>
    private IDataSink _sink;

    public SslSocket(object owner, object session)
      : base(session)
    {
      if (owner is IDataSink) {
        _sink = (IDataSink)owner;
      }
      ResetDefaults();
    }

    public System.Boolean GetIsClient()
    {
      return _isClient;
    }

    public void SetIsClient(System.Boolean value)
    {
      _isClient = value;
    }

    public System.Boolean GetReuseSession()
    {
      return _reuseSession;
    }

    public void SetReuseSession(System.Boolean value)
    {
      _reuseSession = value;
    }

    public System.Boolean GetUseFallback()
    {
      return _useFallback;
    }

    public void SetUseFallback(System.Boolean value)
    {
      _useFallback = value;
    }

    public System.String GetAllowedHosts()
    {
      return _allowedHosts;
    }

    public void SetAllowedHosts(System.String value)
    {
      _allowedHosts = value;
    }

    public System.String GetSignatureAlgorithms()
    {
      return _signatureAlgorithms;
    }

    public void SetSignatureAlgorithms(System.String value)
    {
      _signatureAlgorithms = value;
    }

    public System.String GetEcdheCurves()
    {
      return _ecdheCurves;
    }

    public void SetEcdheCurves(System.String value)
    {
      _ecdheCurves = value;
    }

    public System.String GetNamedGroups()
    {
      return _namedGroups;
    }

    public void SetNamedGroups(System.String value)
    {
      _namedGroups = value;
    }

    public System.String GetSignatureSchemes()
    {
      return _signatureSchemes;
    }

    public void SetSignatureSchemes(System.String value)
    {
      _signatureSchemes = value;
    }

    public System.String GetSupportedGroups()
    {
      return _supportedGroups;
    }

    public void SetSupportedGroups(System.String value)
    {
      _supportedGroups = value;
    }

    public System.Int32 GetBufferSize()
    {
      return _bufferSize;
    }

    public void SetBufferSize(System.Int32 value)
    {
      _bufferSize = value;
    }

    public Certificate2 GetClientCertificate()
    {
      return _clientCertificate;
    }

    public void SetClientCertificate(Certificate2 value)
    {
      _clientCertificate = value;
    }

    public System.Boolean IsConnected()
    {
      return _connected;
    }

    /// <summary>
    /// Restores only the handshake lists, role, fallback flag, buffer size and client certificate,
    /// and clears _connected. Values set through ApplyOption and an existing _connection are left
    /// as they are.
    /// </summary>
    public void ResetDefaults()
    {
      _isClient = true;
      _useFallback = false;
      _allowedHosts = "*";
      _signatureAlgorithms = "sha512-ecdsa,sha512-rsa,sha512-dsa,sha384-ecdsa,sha384-rsa,sha384-dsa,sha256-ecdsa,sha256-rsa,sha256-dsa,sha224-ecdsa,sha224-rsa,sha224-dsa,sha1-ecdsa,sha1-rsa,sha1-dsa";
      _ecdheCurves = "ecdhe_secp256r1,ecdhe_secp384r1,ecdhe_secp521r1";
      _namedGroups = "ecdhe_x25519,ecdhe_secp256r1,ecdhe_secp384r1,ffdhe_2048,ffdhe_3072";
      _signatureSchemes = "rsa_pss_sha256,rsa_pss_sha384,rsa_pss_sha512,rsa_pkcs1_sha256,rsa_pkcs1_sha384,rsa_pkcs1_sha512,ecdsa_secp256r1_sha256,ecdsa_secp384r1_sha384,ecdsa_secp521r1_sha512,ed25519,ed448";
      _supportedGroups = "ecdhe_x25519,ecdhe_x448,ecdhe_secp256r1,ecdhe_secp384r1,ecdhe_secp521r1,ffdhe_2048,ffdhe_3072,ffdhe_4096,ffdhe_6144,ffdhe_8192";
      _bufferSize = 65535;
      _connected = false;
      _clientCertificate = null;
    }

    public void StartSsl()
    {
      // Settings must be copied before SetFilter, so the connection is configured before it starts
      // calling back into this object.
      InitializeConnection();
      _connection.SetFilter(this);
    }

    public void StopSsl()
    {
      // Calling this before StartSsl does nothing.
      if (_connection != null) {
        _connection.Shutdown();
      }
    }

    public void SendData(System.Byte[] data, System.Int32 offset, System.Int32 length, System.Int32 flags)
    {
      // Throws a MailException if StartSsl has not run yet.
      EnsureInitialized();
      _connection.WriteSegment(data, offset, length, flags);
    }

    public void SendRaw(System.Byte[] data, System.Int32 offset, System.Int32 length)
    {
      EnsureInitialized();
      _connection.WriteChunk(data, offset, length);
    }

    /// <summary>
    /// A query returns the current value as a string; Convert.ToString gives "True" or "False" for
    /// flags. A set stores the parsed value and returns an empty string. Any name not matched here
    /// is passed to the base class.
    /// </summary>
    override protected internal System.String ApplyOption(PropertyRequest request)
    {
      if (request.Matches("AllowPlatformAES")) {
        if (request.IsQuery()) {
          return System.Convert.ToString(_allowPlatformAes);
        }
        _allowPlatformAes = request.GetBool();
      } else if (request.Matches("AllowWeakDHKeys")) {
        if (request.IsQuery()) {
          return System.Convert.ToString(_allowWeakDhKeys);
        }
        _allowWeakDhKeys = request.GetBool();
      } else if (request.Matches("ReuseSSLSession")) {
        if (request.IsQuery()) {
          return System.Convert.ToString(_reuseSession);
        }
        _reuseSession = request.GetBool();
      } else if (request.Matches("SSLIncludeCertChain")) {
        if (request.IsQuery()) {
          return System.Convert.ToString(_includeCertChain);
        }
        _includeCertChain = request.GetBool();
      } else if (request.Matches("LogSSLPackets")) {
        if (request.IsQuery()) {
          return System.Convert.ToString(_logPackets);
        }
        _logPackets = request.GetBool();
      } else if (request.Matches("DebugEnabled")) {
        if (request.IsQuery()) {
          return System.Convert.ToString(_debugEnabled);
        }
        _debugEnabled = request.GetBool();
      } else if (request.Matches("EnableRenegotiation")) {
        if (request.IsQuery()) {
          return System.Convert.ToString(_enableRenegotiation);
        }
        _enableRenegotiation = request.GetBool();
      } else if (request.Matches("PreferredDHGroupBits")) {
        if (request.IsQuery()) {
          return System.Convert.ToString(_preferredDhGroupBits);
        }
        _preferredDhGroupBits = request.GetInt();
      } else if (request.Matches("SSLSecurityFlags")) {
        if (request.IsQuery()) {
          return System.Convert.ToString(_securityFlags);
        }
        _securityFlags = request.GetInt();
      } else if (request.Matches("ALPNExtension")) {
        if (request.IsQuery()) {
          return _alpnExtension;
        }
        _alpnExtension = request.GetValue();
      } else if (request.Matches("RecvALPNExtension") && request.IsQuery()) {
        return _connection == null ? "" : _connection.GetSelectedAlpn();
      } else if (request.Matches("CACertFilePaths")) {
        if (request.IsQuery()) {
          return _caCertFilePaths;
        }
        _caCertFilePaths = request.GetValue();
      } else if (request.Matches("SSLServerCACerts")) {
        if (request.IsQuery()) {
          return _serverCaCerts;
        }
        _serverCaCerts = request.GetValue();
      } else if (request.Matches("SSLCACerts")) {
        if (request.IsQuery()) {
          return _caCerts;
        }
        _caCerts = request.GetValue();
      } else if (request.Matches("HostName")) {
        if (request.IsQuery()) {
          return _hostName;
        }
        _hostName = request.GetValue();
      } else {
        return base.ApplyOption(request);
      }
      return "";
    }

    private void EnsureInitialized()
    {
      if (_connection == null) {
        throw new MailException("SSLPortFilter is not Initialized. Please call StartSSL first.");
      }
    }

    private void InitializeConnection()
    {
      if (_connection == null) {
        // _isClient and _securityFlags are read only here, so changing them after the first
        // StartSsl does not affect the existing connection.
        _connection = new TlsConnection(_isClient, _securityFlags);
        _connection.SetContext(this);
      }
      // Each field is passed to one setter, but fields and setters do not share names; for
      // example, _bufferSize goes to SetPort and _preferredDhGroupBits to SetBufferSize. Trace a
      // field through this list before changing it.
      _connection.SetSecure(_useFallback);
      _connection.SetHost(_allowedHosts);
      _connection.SetHashSigAlgs(_signatureAlgorithms);
      _connection.SetNamedGroups(_ecdheCurves);
      _connection.SetDefaultKeyGroups(_namedGroups);
      _connection.SetSigAlgsTls13(_signatureSchemes);
      _connection.SetKeyGroupsTls13(_supportedGroups);
      _connection.SetPort(_bufferSize);
      _connection.SetSession(_clientCertificate);
      _connection.SetAllowLegacyCiphers(_allowPlatformAes);
      _connection.SetAllowWeakCiphers(_allowWeakDhKeys);
      _connection.SetKeepAlive(_reuseSession);
      _connection.SetReuse(_includeCertChain);
      _connection.SetLogEnabled(_logPackets);
      _connection.SetTraceEnabled(_debugEnabled);
      _connection.SetStrict(_enableRenegotiation);
      _connection.SetBufferSize(_preferredDhGroupBits);
      _connection.SetAlpnList(_alpnExtension);
      _connection.SetExpectedCertName(_caCertFilePaths);
      _connection.SetUser(_serverCaCerts);
      _connection.SetCertChainName(_caCerts);
      _connection.SetPath(_hostName);
    }

    override public void RaiseError(System.Int32 code, System.String description)
    {
      if (_sink != null) {
        _sink.Notify(code, description);
      }
    }

    public void RaiseDataDecrypted(System.Byte[] data, System.Int32 offset, System.Int32 length)
    {
      if (_sink != null) {
        _sink.WriteChunk(data, offset, length);
      }
    }

    public void RaiseDataSent(System.Byte[] data, System.Int32 offset, System.Int32 length)
    {
      if (_sink != null) {
        _sink.WriteBlock(data, offset, length);
      }
    }

    public void RaiseConnected()
    {
      _connected = true;
      if (_sink != null) {
        _sink.Finish();
      }
    }

    public void RaiseDisconnected()
    {
      _connected = false;
      if (_sink != null) {
        _sink.Abort();
      }
    }

    public void FireSSLServerAuthentication(System.Byte[] certEncoded, System.String certSubject, System.String certIssuer, System.String status, System.Boolean[] accept)
    {
      if (_sink != null) {
        // A client passes the peer certificate to the sink's FireSSLServerAuthentication, while a
        // server passes it to Deliver. Either handler gets the same accept array the caller passed
        // in.
        if (_isClient) {
          _sink.FireSSLServerAuthentication(certEncoded, certSubject, certIssuer, status, accept);
        } else {
          _sink.Deliver(certEncoded, certSubject, certIssuer, status, accept);
        }
      }
    }

    public void FireSSLStatus(System.String message)
    {
      if (_sink != null) {
        _sink.FireSSLStatus(message);
      }
    }

    public System.Int32 ReadBytes(System.Byte[] data, System.Int32 offset, System.Int32 length)
    {
      // Decrypted bytes go straight to the sink, and the whole length is reported as consumed.
      RaiseDataDecrypted(data, offset, length);
      return length;
    }

    public void WriteRange(System.Byte[] data, System.Int32 offset, System.Int32 length, System.Int32 start, System.Int32 count)
    {
      // Outgoing bytes from the connection go to the sink's WriteBlock.
      RaiseDataSent(data, offset, length);
    }

    public void WriteAll(System.Byte[] data)
    {
    }

    public void PushFilter(MailException error)
    {
      // Turns a connection failure into the code and description that RaiseError sends to the
      // sink.
      RaiseError(error.ErrorCode(), error.GetDescription());
    }

    public void Finish()
    {
      // The connection reports a finished handshake here; this sets _connected, which IsConnected
      // returns.
      RaiseConnected();
    }

    public void SetEndOfStream(System.Boolean value)
    {
      // Every call marks the socket disconnected and aborts the sink, whatever the flag's value.
      RaiseDisconnected();
    }

    public void Reset()
    {
      WaitRemaining();
    }
  }
}
