/*
 * Wraps one elliptic-curve key, held in _key, and uses it to sign, verify, derive ECDH key
 * material and run ECIES-style encryption. When _useCng is set, each operation calls the Windows
 * CNG functions in ncrypt.dll, usually by importing the key as a CNG ECC blob and freeing the
 * handles afterwards. Otherwise it runs managed big-number and Ed25519/Ed448 arithmetic. EdDSA,
 * X25519/X448 and ECIES refuse the CNG route. ECIES keeps state across calls: SetupIes picks the
 * HMAC and derives keys, the Transform methods stream whole blocks while keeping partial data in
 * _pending, and the Finalize methods pad, MAC and check. Settings such as hash mode, context and
 * pure mode live in fields that later calls read, so they must be set before the operation.
 */
using System;
using System.Runtime.InteropServices;
using System.Globalization;
using System.Security.Cryptography;

namespace Asn1Codec
{
/// <summary>
/// Derives from AsymmetricAlgorithm, but the inherited XML and Dispose overrides below are empty.
/// Callers must therefore use the explicit Sign, Verify, Derive and Ies methods and the key
/// import/export methods.
/// </summary>
internal class CngEccKey: AsymmetricAlgorithm{

  public const int KeyBlobVersionA = 0;
  public const int KeyBlobVersionB = 1;
  public const int KeyBlobVersionC = 2;
  public const int KeyBlobVersionD = 3;
  public const int KeyBlobVersionE = 4;
  public const int KeyBlobVersionF = 5;
  public const int KeyBlobVersionG = 8;
  public const int KeyBlobVersionH = 9;
  public const int KeyBlobVersionI = 10;
  public const int KeyBlobVersionJ = 11;
  public const int KeyBlobVersionK = 12;
  public const int CurveFamilyA = 0;
  public const int CurveFamilyB = 1;
  public const int CurveIdP256 = 0;
  public const int CurveIdP384 = 1;
  public const int CurveIdP521 = 2;
  public const int CurveIdK1 = 3;
  public const int CurveIdR1 = 4;
  public const int CurveIdX25519 = 5;
  public const int CurveIdX448 = 6;
  public const int CurveIdEd25519 = 7;
  public const int CurveIdEd448 = 8;
  public const int CurveIdExtra = 9;
  public const int CurveIdAux = 10;
  public const int CurveIdAuxTwo = 11;
  public const int CurveIdAuxThree = 12;
  public const int CurveIdAuxFour = 13;
  public const int KdfNone = 99;
  public const int HashIdSha1 = 0;
  public const int HashIdSha256 = 1;
  public const int HashIdSha384 = 2;
  public const int MacIdSha1 = 0;
  public const int MacIdSha256 = 1;
  public const int MacIdSha384 = 2;
  public const int MacIdSha512 = 3;
  public const int MacIdMd5 = 4;
  public const int KeyWrapA = 0;
  public const int KeyWrapB = 1;
  public const int KeyWrapC = 2;
  public const int KeyWrapD = 3;
  public const int KeyWrapE = 4;
  public const int KeyWrapF = 5;
  public const int PaddingA = 0;
  public const int PaddingB = 1;
  /// <summary>
  /// Dotted identifier of the id-ecPublicKey algorithm. It is a mutable static field, so assigning
  /// to it changes it for every instance.
  /// </summary>
  public static string OidEcPublicKey = "1.2.840.10045.2.1";

  // CNG Algorithms
  public static string KdfHash = "HASH";
  /// <summary>
  /// KDF names passed as pwszKDF to NCryptDeriveKey. DeriveKeyCng compares kdfName against these
  /// with ==, which is string value equality, to choose its parameter buffers.
  /// </summary>
  public static string KdfHmac = "HMAC";
  public static string KdfTlsPrf = "TLS_PRF";
  public static string KdfConcat = "SP800_56A_CONCAT";
  public static string KdfTruncate = "TRUNCATE";
    
  // CNG Curves
  private static string CngCurveP256 = "ECDSA_P256";
  /// <summary>
  /// CNG algorithm identifiers used for key creation. Curve ids 0-2 get the named P-curve
  /// algorithms; any other id gets the generic ECDSA algorithm plus one of the secp...k1 curve
  /// names, set through the ECCCurveName property.
  /// </summary>
  private static string CngCurveP384 = "ECDSA_P384";
  private static string CngCurveP521 = "ECDSA_P521";
  private static string CngCurveGeneric = "ECDSA";
  private static string CngCurveSecp160k1 = "secP160k1";
  private static string CngCurveSecp192k1 = "secP192k1";
  private static string CngCurveSecp224k1 = "secP224k1";
  private static string CngCurveSecp256k1 = "secP256k1";
  private static string CurveNameProperty = "ECCCurveName";
  /// <summary>
  /// Provider opened by OpenStorageProvider for every CNG import, key creation and agreement in
  /// this class.
  /// </summary>
  private static string KeyStorageProvider = "Microsoft Software Key Storage Provider";
  private static int ExportPolicyAllowPlaintext = 2; // For exporting private keys
    
  // Ed25519/Ed448
  private static byte[] Ed25519CtxPrefix = new byte[]{83, 105, 103, 69, 100, 50, 53, 53, 
    49, 57, 32, 110, 111, 32, 69, 100, 50, 53, 53, 
    49, 57, 32, 99, 111, 108, 108, 105, 115, 105,
    111, 110, 115, 0};
  /// <summary>
  /// This array and the one just above differ only in their last byte. The prehash Ed25519
  /// sign/verify pair hashes this one, and the context-only pair hashes the other, so swapping them
  /// changes every signature.
  /// </summary>
  private static byte[] Ed25519PhPrefix = new byte[]{83, 105, 103, 69, 100, 50, 53, 53, 
    49, 57, 32, 110, 111, 32, 69, 100, 50, 53, 53, 
    49, 57, 32, 99, 111, 108, 108, 105, 115, 105,
    111, 110, 115, 1};
  /// <summary>
  /// Ed448Prefix and Ed448PhPrefix likewise differ only in their last byte. Every Ed448 signature
  /// hash starts with one of them, chosen by whether the prehash variant is used.
  /// </summary>
  private static byte[] Ed448Prefix = new byte[]{83, 105, 103, 69, 
                                        100, 52, 52, 56, 0};
  private static byte[] Ed448PhPrefix = new byte[]{83, 105, 103, 69, 
                                        100, 52, 52, 56, 1};
  /// <summary>
  /// Shared zero-length array, returned for empty results and substituted for null optional inputs
  /// before hashing.
  /// </summary>
  private static byte[] EmptyBytes = new byte[0];
  private static string ErrKeyLength = "Bad key parameter length";
  private static string ErrPublicKeyLength = "Bad public key parameter length";
  private static string ErrSignatureLength = "Bad signature parameter length";
  private static string ErrHashLength = "Bad message hash length";
  private static string ErrContextLength = "Bad context parameter length";

  /// <summary>
  /// Fixed lengths checked by SignEd and VerifyEd. Ed25519 uses 32-byte R plus 32-byte S. Ed448
  /// uses 57-byte R plus 56-byte S plus a trailing zero byte, 57 + 57 = 114.
  /// </summary>
  private const int Ed25519SignatureLength = 64;
  private const int Ed448SignatureLength = 114;

  /// <summary>
  /// Selects the ncrypt.dll path. It is false after construction and changes only through
  /// SetUseCng.
  /// </summary>
  private bool _useCng;
  /// <summary>
  /// Selects the ECDSA signature encoding: 0 gives raw r||s and 1 gives a DER integer pair.
  /// Together with _reduceHash, the value 1 also switches the managed signer to modular reduction
  /// of the digest.
  /// </summary>
  private int _hashMode;
  /// <summary>
  /// Forwarded to EcKeyData.IsValid by ImportKey and ValidateKey.
  /// </summary>
  private bool _strictChecks;
  /// <summary>
  /// When the managed signer has _hashMode 1, this makes it reduce an oversized digest modulo the
  /// order instead of shifting it. The managed verifier applies it to signatures that are not DER.
  /// </summary>
  private bool _reduceHash;
  /// <summary>
  /// These settings, down to _iv, are copied from the SetupIes arguments and read by DeriveIesKeys
  /// and the MAC step.
  /// </summary>
  private int _kdfHashId;
  private int _cipherId;
  private int _macKeyBits;
  private int _kdfCounterStart;
  private bool _applyCofactor;
  private byte[] _kdfSharedInfo;
  private byte[] _macSharedInfo;
  private byte[] _iv;
  /// <summary>
  /// Created during SetupIes/DeriveIesKeys. IesFinalizeEncrypt and the XOR methods set them to
  /// null, so each such message needs a fresh SetupIes.
  /// </summary>
  private ICryptoTransform _cipherTransform;
  private HmacBase _hmac;
  /// <summary>
  /// Holds the encoded ephemeral point. When encrypting, it waits to be prepended to the first
  /// output. When decrypting, it accumulates incoming bytes until _ephemeralKeyLength are present.
  /// </summary>
  private byte[] _ephemeralKey;
  /// <summary>
  /// Between Transform calls, this keeps either the bytes that did not fill a cipher block
  /// (encrypt) or the bytes held back for the MAC and the final block (decrypt).
  /// </summary>
  private byte[] _pending;
  private int _ephemeralKeyLength;
  /// <summary>
  /// Makes DeriveIesKeys use KdfAlternate instead of Kdf2.
  /// </summary>
  private bool _useAltKdf;
  /// <summary>
  /// Makes the EdDSA sign and verify paths use the prehash variants with isPrehashed true, so their
  /// input must be a 64-byte digest.
  /// </summary>
  private bool _pureMode;

  /// <summary>
  /// The single key that every operation reads. ImportKey and ImportBlob overwrite it in place, and
  /// managed generation replaces it.
  /// </summary>
  private EcKeyData _key = new EcKeyData();
  /// <summary>
  /// Defaults read by DeriveIesKeys and the MAC step: a 256-bit AES key, PKCS7 padding, and the
  /// ephemeral point included in the KDF input and the MAC length field. The EdDSA context starts
  /// empty.
  /// </summary>
  private int _aesKeyBits = 256;
  private PaddingMode _padding = PaddingMode.PKCS7;
  private bool _includeEphemeralKey = true;
  private byte[] _context = EmptyBytes;

  /// <summary>
  /// P/Invoke entry points into ncrypt.dll. Each returns a status where 0 means success. Callers
  /// pass nonzero statuses to ThrowCngError, except VerifyHashCng, which maps them to false.
  /// </summary>
  [DllImport("ncrypt.dll", EntryPoint = "NCryptOpenStorageProvider", CharSet = CharSet.Unicode)]
  private static extern uint NCryptOpenStorageProvider(out IntPtr phProvider, string pszProviderName, int dwFlags);

  [DllImport("ncrypt.dll", EntryPoint = "NCryptCreatePersistedKey", CharSet = CharSet.Unicode)]
  private static extern uint NCryptCreatePersistedKey(IntPtr hProvider, out IntPtr phKey, string pszAlgId,
    string pszKeyName, int dwLegacyKeySpec, int dwFlags);

  [DllImport("ncrypt.dll", EntryPoint = "NCryptSetProperty", CharSet = CharSet.Unicode)]
  private static extern uint NCryptSetProperty(IntPtr hObject, string pszProperty, byte[] pbInput,
    int cbInput, uint dwFlags);

  [DllImport("ncrypt.dll", EntryPoint = "NCryptFinalizeKey", CharSet = CharSet.Unicode)]
  private static extern uint NCryptFinalizeKey(IntPtr hKey, int dwFlags);

  [DllImport("ncrypt.dll", EntryPoint = "NCryptExportKey", CharSet = CharSet.Unicode)]
  private static extern uint NCryptExportKey(IntPtr hKey, IntPtr hExportKey, string pszBlobType,
    IntPtr pParameterList, byte[] pbOutput, int cbOutput, out int pcbResult, int dwFlags);

  [DllImport("ncrypt.dll", EntryPoint = "NCryptSignHash", CharSet = CharSet.Unicode)]
  private static extern uint NCryptSignHash(IntPtr hKey, IntPtr pPaddingInfo, byte[] pbHashValue,
    int cbHashValue, byte[] pbSignature, int cbSignature, out int pcbResult, int dwFlags);

  [DllImport("ncrypt.dll", EntryPoint = "NCryptVerifySignature", CharSet = CharSet.Unicode)]
  private static extern uint NCryptVerifySignature(IntPtr hKey, IntPtr pPaddingInfo, byte[] pbHashValue,
    int cbHashValue, byte[] pbSignature, int cbSignature, int dwFlags);

  [DllImport("ncrypt.dll", EntryPoint = "NCryptImportKey", CharSet = CharSet.Unicode)]
  private static extern uint NCryptImportKey(IntPtr hProvider, IntPtr hImportKey, string pszBlobType,
    IntPtr pParameterList, out IntPtr phKey, byte[] pbData, int cbData, int dwFlags);

  [DllImport("ncrypt.dll", EntryPoint = "NCryptSecretAgreement", CharSet = CharSet.Unicode)]
  private static extern uint NCryptSecretAgreement(IntPtr hPrivKey, IntPtr hPubKey,
    out IntPtr phAgreedSecret, int dwFlags);

  /// <summary>
  /// pParameterList is passed by ref, so the CngBufferDesc is marshaled by address. Its Buffers
  /// pointer must reference a pinned CngBufferEntry array for the whole call.
  /// </summary>
  [DllImport("ncrypt.dll", EntryPoint = "NCryptDeriveKey", CharSet = CharSet.Unicode)]
  private static extern uint NCryptDeriveKey(IntPtr hSharedSecret, string pwszKDF,
    ref CngBufferDesc pParameterList, byte[] pbDerivedKey, int cbDerivedKey, out int pcbResult, int dwFlags);

  [DllImport("ncrypt.dll", EntryPoint = "NCryptFreeObject", CharSet = CharSet.Unicode)]
  private static extern uint NCryptFreeObject(IntPtr hObject);

  /// <summary>
  /// Factory that returns a new CngEccKey with CNG switched off.
  /// </summary>
  public static AsymmetricAlgorithm CreateDefault() {
    return Create("ECC");
  }

  /// <summary>
  /// Accepts only the exact, case-sensitive name "ECC" and throws for any other. A null name fails
  /// with NullReferenceException on the Equals call.
  /// </summary>
  public static new AsymmetricAlgorithm Create(string name) {
    if (name.Equals("ECC")) {
      return new CngEccKey();
    }
    throw new InvalidPaddingException("ECC implementation " + name + " is not supported.");
  }

	public CngEccKey(): base() {
    this._useCng = false;
	}

  //
  // Public properties
  //
  
  public void SetUseCng(bool value) {
    this._useCng = value;
  }
  
  public bool GetUseCng() {
    return _useCng;
  }
  
  public void SetHashMode(int value) {
    this._hashMode = value;
  }
    
  public void SetStrictChecks(bool value) {
    this._strictChecks = value;
  }

  public bool GetStrictChecks() {
    return _strictChecks;
  }

  /// <summary>
  /// Sets the curve id that ExportKey uses for generation and that BuildCngBlob uses for its header
  /// digit and field size.
  /// </summary>
  public void SetCurveId(int value) {
    this._key.CurveId = value;
  }

  public int GetCurveId() {
    return _key.CurveId;
  }

  public byte[] GetContext() {
    return _context;
  }

  /// <summary>
  /// Read by every EdDSA variant. Plain Ed25519 is chosen when it is empty; the Ed25519 context
  /// variant needs 1-255 bytes; the Ed448 and prehash variants accept 0-255 bytes.
  /// </summary>
  public void SetContext(byte[] value) {
    _context = value;
  }

  public bool GetPureMode() {
    return _pureMode;
  }

  public void SetPureMode(bool value) {
    _pureMode = value;
  }
    
  //
  // Public methods
  //
  
  public override void FromXmlString(string xmlString) {}
  
  public override string ToXmlString(bool includePrivateParameters) {
    return "";
  }

  /// <summary>
  /// Generates a key on first export if the held key has no public part yet. Generation goes
  /// through CNG only for Weierstrass curves, otherwise through EcKeyData.GenerateKey. The caller
  /// gets a separate EcKeyData filled by CopyFrom, with forPrivateKey passed through to decide what
  /// it copies.
  /// </summary>
  public EcKeyData ExportKey(bool forPrivateKey) {
    if(!_key.HasPublicKey()) {
      if (_useCng) {
        if (_key.IsWeierstrass()) {
          // create the key using cng library
          GenerateKeyCng();
        }
        else {
          throw new MailException("Cannot create key with CNG.");
        }
      } else {
        // Replaces the whole _key object; only the curve id from the old key survives, through the
        // argument.
        _key = EcKeyData.GenerateKey(_key.CurveId);
      }
    }
    EcKeyData parameters = new EcKeyData();
    parameters.CopyFrom(_key, forPrivateKey);
    return parameters;
  }

  /// <summary>
  /// Rejects parameters that fail IsValid under the current _strictChecks setting, then copies all
  /// of them, private part included, into the existing _key.
  /// </summary>
  public void ImportKey(EcKeyData parameters) {
    if (!parameters.IsValid(_strictChecks)) {
      throw new InvalidPaddingException("Specified ECC parameters are invalid.");
    }
    _key.CopyFrom(parameters, true);
  }

  /// <summary>
  /// EdDSA keys sign the raw message without hashing here. Other curves hash rgb with the algorithm
  /// that halg names or supplies (see GetHashAlgorithm) and sign the digest.
  /// </summary>
  public byte[] SignData(byte[] rgb, Object halg) {
    if (_key.IsEdDsa()) {
      return SignEd(rgb);
    }
    HashAlgorithm hashAlg = GetHashAlgorithm(halg);
    return SignHash(hashAlg.ComputeHash(rgb));
  }

  /// <summary>
  /// Same as SignData, but non-EdDSA keys always use SHA-1 as the digest.
  /// </summary>
  public byte[] SignDataDefault(byte[] rgb) {
    if (_key.IsEdDsa()) {
      return SignEd(rgb);
    }
    HashAlgorithm hashAlg = new Sha1Hash();
    return SignHash(hashAlg.ComputeHash(rgb));
  }

  public bool VerifyData(byte[] rgb, byte[] @do) {
    if (_key.IsEdDsa()) {
      return VerifyEd(rgb, @do);
    }
    HashAlgorithm hashAlg = new Sha1Hash();
    return VerifyHash(hashAlg.ComputeHash(rgb), @do);
  }

  /// <summary>
  /// Hashes with the caller's algorithm and goes straight to VerifyHash. EdDSA keys therefore
  /// succeed only in pure mode, where the digest is verified as a 64-byte prehash.
  /// </summary>
  public bool VerifyDataWithHash(byte[] rgb, byte[] @do, HashAlgorithm hashAlg) {
    return VerifyHash(hashAlg.ComputeHash(rgb), @do);
  }

  /// <summary>
  /// EdDSA keys can sign a digest only in pure mode, where SignEd runs the prehash variant and
  /// needs a 64-byte input; otherwise this throws. For ECDSA, both public coordinates and the
  /// private scalar must be present before dispatching to CNG or the managed signer.
  /// </summary>
  public byte[] SignHash(byte[] rgbHash) {
    if (_key.IsEdDsa()) {
      if (GetPureMode()) {
        return SignEd(rgbHash);
      }
      else {
        throw new MailException("PureEdDSA is not supported by signHash.");
      }
    }
    if (rgbHash == null) 
      throw new ArgumentNullException("rgbHash");
    if (_key.X == null ||
        _key.Y == null) {
      throw new InvalidPaddingException("Specified ECC parameters are invalid.");
    }
    if (_key.PrivateKey == null) {
      throw new InvalidPaddingException("Cannot sign without a private key.");
    }
    if (_useCng) {
      return SignHashCng(rgbHash);
    }
    return SignHashManaged(rgbHash);
  }

  /// <summary>
  /// Mirrors SignHash but needs no private key. Null arguments throw instead of returning false.
  /// </summary>
  public bool VerifyHash(byte[] rgbHash, byte[] rgbSignature) {
    if (_key.IsEdDsa()) {
      if (GetPureMode()) {
        return VerifyEd(rgbHash, rgbSignature);
      }
      else {
        throw new MailException("PureEdDSA is not supported by signHash.");
      }
    }
    if (rgbHash == null) 
      throw new ArgumentNullException("rgbHash");
    if (rgbSignature == null) 
      throw new ArgumentNullException("rgbSignature");
    if (_key.X == null ||
        _key.Y == null) {
      throw new InvalidPaddingException("Specified ECC parameters are invalid.");
    }

    if (_useCng) {
      return VerifyHashCng(rgbHash, rgbSignature);
    }
    return VerifyHashManaged(rgbHash, rgbSignature);
  }
  //
  // Methods for ECDH
  //

  // Performs key agreement with the own private key and the other
  // public key, and returns the derived key material.
  public byte[] DeriveKeyMaterial(EcKeyData otherKey, int derivationFunction, 
      byte[] tlsLabel, byte[] tlsSeed, byte[] kdfParams) {

    // On CNG, X25519/X448 are refused and the numeric code is mapped to a CNG KDF name: 7-11
    // select HMAC, 12 TLS PRF, 99 truncate, and anything else plain hash. For example, 8 selects
    // HMAC, and GetKdfHashName(8) later supplies SHA256 as its hash.
    if (_useCng) {
      if (_key.IsX25519() || _key.IsX448()) {
        throw new InvalidPaddingException("X25519/X448 is not supported by CNG.");
      }
      String cngDerivationFunction = KdfHash;
      if (derivationFunction >= 7 && derivationFunction <= 11) {
        cngDerivationFunction = KdfHmac;
      }
      else if (derivationFunction == 12) {
        cngDerivationFunction = KdfTlsPrf;
      }
      else if (derivationFunction == 99) {
        cngDerivationFunction = KdfTruncate;
      }
      return DeriveKeyCng(otherKey, cngDerivationFunction, derivationFunction, tlsLabel, tlsSeed, kdfParams);
    }
    return DeriveKeyManaged(otherKey, derivationFunction, tlsLabel, tlsSeed, kdfParams);
  }

  /// <summary>
  /// The CNG path accepts only SHA256 or no name, compared case-insensitively, for the
  /// concatenation KDF. The managed path accepts any name CryptoHelper can create and treats a null
  /// or empty name as SHA256.
  /// </summary>
  public byte[] DeriveKeyWithKdf(EcKeyData otherKey, String kdfName, byte[] algID, 
      byte[] partyUInfo, byte[] partyVInfo, byte[] suppPubInfo, byte[] suppPrivInfo) {
    if (_useCng) {
      if (kdfName != null && kdfName.Length > 0 && 
          !kdfName.ToUpper(CultureInfo.InvariantCulture).Equals("SHA256")) {
        throw new InvalidPaddingException("Unsupported KDF Hash algorithm.");
      }
      return DeriveConcatKdfCng(otherKey, algID, partyUInfo, partyVInfo, suppPubInfo, suppPrivInfo);
    }
    if (kdfName == null || kdfName.Length == 0) {
      kdfName = "SHA256";
    }
    return DeriveConcatKdfManaged(otherKey, kdfName, algID, partyUInfo, partyVInfo, suppPubInfo, suppPrivInfo);
  }

  /// <summary>Convert derivation function code to string name </summary>
  private static string GetKdfHashName(int derivationFunction) {
    // Maps the code to the hash name placed in the CNG hash-algorithm buffer. Plain-hash and HMAC
    // codes share names; 0 and 7 both give SHA1. Code 12 and unknown codes give an empty string;
    // the TLS PRF layout never sends the hash buffer.
    switch(derivationFunction) {
      case 0:
      case 7:
        return "SHA1";
      case 1:
      case 8:
        return "SHA256";
      case 2:
      case 9:
        return "SHA384";
      case 3:
      case 10:
        return "SHA512";
      case 4:
        return "MD2";
      case 5:
        return "MD4";
      case 6:
      case 11:
        return "MD5";
      case 12:
        return "";
      default:
        return "";
    }
  }

  /// <summary>
  /// Shared precondition for every agreement. It checks the own private key first, then a peer
  /// public key, then matching curve ids, so the first failing check decides the message.
  /// </summary>
  private void CheckAgreementKeys(EcKeyData otherKey) {
    if(!_key.HasPrivateKey()) {
      throw new InvalidPaddingException ("Cannot compute agreement without a private key.");
    }
    if(otherKey == null || !otherKey.HasPublicKey()) {
      throw new InvalidPaddingException("ECDH public key not set.");
    }
    if (_key.CurveId != otherKey.CurveId) {
      throw new InvalidPaddingException("This operation must be performed with the same curve.");
    }
  }
    
  // key exchange using cng library
  private byte[] DeriveKeyCng(EcKeyData otherKey, string kdfName, int derivationFunction,
      byte[] tlsLabel, byte[] tlsSeed, byte[] kdfParams) {
    // Builds a parameter list whose entries depend on the KDF, creates the secret agreement, and
    // calls NCryptDeriveKey twice: once without an output buffer to learn the length, then to fill
    // it. All unmanaged copies, the pin and the secret handle are released in finally, even when
    // CNG fails.
    CheckAgreementKeys(otherKey);

    // Verify KDF parameters
    if (kdfName == KdfTlsPrf) {
      // TLS PRF needs a non-empty label and a seed of exactly 64 bytes before any CNG handle is
      // opened.
      if (tlsLabel == null || tlsSeed == null || tlsSeed.Length == 0 || 
          tlsLabel.Length == 0) {
        throw new InvalidPaddingException("TLSSeed and TLSLabel must be set.");
      }
    }
    if (kdfName == KdfTlsPrf && tlsSeed.Length != 64) {
      throw new InvalidPaddingException("TLSSeed must be 64 bytes long.");
    }
    if (kdfName == KdfTlsPrf) {
      if (tlsLabel == null || tlsLabel.Length == 0) {
        throw new InvalidPaddingException("TLSLabel must be specified.");
      }
    }

    String hashString = GetKdfHashName(derivationFunction);
    byte[] rgbDerivedKeyMaterial = null;
    IntPtr privateCNGPKGHandle = System.IntPtr.Zero;
    IntPtr tlsSeedPtr = System.IntPtr.Zero;
    IntPtr tlsLabelPtr = System.IntPtr.Zero;
    IntPtr sharedSecretAgreementHandle = System.IntPtr.Zero;
    IntPtr hashAlgPtr = System.IntPtr.Zero;
    GCHandle secretParams = new GCHandle();
    try {
      privateCNGPKGHandle = CreateSecretAgreement(otherKey);
      uint err;
      // Entry counts: HASH uses hash name, prepend and append (3); HMAC adds the HMAC key (4); TLS
      // PRF uses only label and seed (2). TRUNCATE leaves bufferDesc null and passes an empty
      // descriptor.
      CngBufferEntry[] bufferDesc = null;
      CngBufferDesc secretDesc = new CngBufferDesc();

      // count number of parameters in the derivation function
      if (kdfName == KdfHash) {
        bufferDesc = new CngBufferEntry[3];
      }
      else if (kdfName == KdfHmac) {
        bufferDesc = new CngBufferEntry[4];
      }
      else if (kdfName == KdfTlsPrf) {
        bufferDesc = new CngBufferEntry[2];
      }

      // set params for each call
      if (kdfName != KdfTruncate) {
        int index = 0;
        // don't use for TLS_PRF
        if (kdfName != KdfTlsPrf) {
          bufferDesc[index].BufferType = 0; //KDF_HASH_ALGORITHM
          // Size counts UTF-16 bytes including the terminator that StringToCoTaskMemUni appends;
          // for example, "SHA256" gives (6 + 1) * 2 = 14. The copy is released with FreeCoTaskMem,
          // not FreeHGlobal.
          bufferDesc[index].Size = (hashString.Length + 1) * 2;
          hashAlgPtr = Marshal.StringToCoTaskMemUni(hashString);
          bufferDesc[index].Buffer = hashAlgPtr;
          index++;
        }

        if (kdfName == KdfHmac) {
          bufferDesc[index].BufferType = 3; //KDF_HMAC_KEY
          // A null or empty HMAC key still occupies its entry, with size 0 and a zero pointer.
          bufferDesc[index].Size = (kdfParams == null) ? 0 : kdfParams.Length; 
          if (kdfParams != null && kdfParams.Length != 0) {
            sharedSecretAgreementHandle = Marshal.AllocHGlobal(kdfParams.Length);
            Marshal.Copy(kdfParams, 0, sharedSecretAgreementHandle, kdfParams.Length);
          }
          bufferDesc[index].Buffer = sharedSecretAgreementHandle;
          index++;
        }

        // For HASH and HMAC, tlsLabel supplies the bytes hashed before the secret and tlsSeed the
        // bytes hashed after it. ComputeHmacKdf gives them the same roles on the managed path.
        bufferDesc[index].BufferType = (kdfName == KdfTlsPrf) ? 4 : 1; // KDF_TLS_PRF_LABEL or KDF_SECRET_PREPEND
        bufferDesc[index].Size = (tlsLabel == null) ? 0 : tlsLabel.Length;
        if (tlsLabel != null && tlsLabel.Length != 0) {
          tlsLabelPtr = Marshal.AllocHGlobal(tlsLabel.Length);
          Marshal.Copy(tlsLabel, 0, tlsLabelPtr, tlsLabel.Length);
        }
        bufferDesc[index].Buffer = tlsLabelPtr;
        index++;
        bufferDesc[index].BufferType = (kdfName == KdfTlsPrf) ? 5 : 2; // KDF_TLS_PRF_SEED or KDF_SECRET_APPEND
        bufferDesc[index].Size = (tlsSeed == null) ? 0 : tlsSeed.Length;
        if (tlsSeed != null && tlsSeed.Length != 0) {
          tlsSeedPtr = Marshal.AllocHGlobal(tlsSeed.Length);
          Marshal.Copy(tlsSeed, 0, tlsSeedPtr, tlsSeed.Length);
        }
        bufferDesc[index].Buffer = tlsSeedPtr;
        index++;
        // The entry array is pinned so the address stored in Buffers stays valid while CNG reads
        // it. BufferCount is the full array length, so every allocated slot has to be filled by
        // this point; each layout above fills exactly its count.
        secretParams = GCHandle.Alloc(bufferDesc, GCHandleType.Pinned);
        secretDesc.BufferCount = bufferDesc.Length;
        secretDesc.Buffers = Marshal.UnsafeAddrOfPinnedArrayElement<CngBufferEntry>(bufferDesc, 0);
        secretDesc.Version = 0;
      }

      int keySize = 0;
      // The first call passes a null buffer and only reports the required length in keySize.
      err = NCryptDeriveKey(privateCNGPKGHandle, kdfName, ref secretDesc, 
        null, 0, out keySize, 0);
      if(err != 0) {
        ThrowCngError(err);
      }
      rgbDerivedKeyMaterial = new byte[keySize];
      err = NCryptDeriveKey(privateCNGPKGHandle, kdfName, ref secretDesc,
        rgbDerivedKeyMaterial, rgbDerivedKeyMaterial.Length, out keySize, 0);
      if(err != 0) {
        ThrowCngError(err);
      }
    }
    finally {
      if (!hashAlgPtr.Equals(System.IntPtr.Zero)) {
        Marshal.FreeCoTaskMem(hashAlgPtr);
      }
      if (!tlsLabelPtr.Equals(System.IntPtr.Zero)) {
        Marshal.FreeHGlobal(tlsLabelPtr);
      }
      if (!tlsSeedPtr.Equals(System.IntPtr.Zero)) {
        Marshal.FreeHGlobal(tlsSeedPtr);
      }
      if (!sharedSecretAgreementHandle.Equals(System.IntPtr.Zero)) {
        Marshal.FreeHGlobal(sharedSecretAgreementHandle);
      }
      if (secretParams.IsAllocated) {
        secretParams.Free();
      }
      // Frees the secret agreement handle from CreateSecretAgreement, which this method owns.
      FreeHandle(ref privateCNGPKGHandle);
    }
    if (kdfName == KdfTruncate) {
      // TRUNCATE output is reversed in place before it is returned, so its byte order is the
      // opposite of what CNG wrote.
      CodecUtilities.ReverseBytes(rgbDerivedKeyMaterial);
    }
    return rgbDerivedKeyMaterial;
  }

  // computes the output of the SP 800-56A concat KDF through CNG
  private byte[] DeriveConcatKdfCng(EcKeyData otherKey, byte[] algID, byte[] partyUInfo, 
      byte[] partyVInfo, byte[] suppPubInfo, byte[] suppPrivInfo) {
    // Uses the same two-call NCryptDeriveKey pattern as DeriveKeyCng, with the SP800-56A
    // concatenation KDF. The algorithm id and both party infos are mandatory and are checked
    // before any handle is opened.
    CheckAgreementKeys(otherKey);
    if (algID == null || algID.Length == 0) {
      throw new InvalidPaddingException("AlgorithmID must be specified.");
    }
    if (partyUInfo == null || partyUInfo.Length == 0) {
      throw new InvalidPaddingException("PartyUInfo must be specified.");
    }
    if (partyVInfo == null || partyVInfo.Length == 0) {
      throw new InvalidPaddingException("PartyVInfo  must be specified.");
    }
    IntPtr privateCNGPKGHandle = System.IntPtr.Zero;
    IntPtr algIDPtr = System.IntPtr.Zero;
    IntPtr partyUPtr = System.IntPtr.Zero;
    IntPtr partyVPtr = System.IntPtr.Zero;
    IntPtr suppPubPtr = System.IntPtr.Zero;
    IntPtr suppPrivPtr = System.IntPtr.Zero;
    byte[] derivedKeyMaterial = null;
    uint err;
    CngBufferEntry[] bufferDesc = new CngBufferEntry[5];
    GCHandle secretParams = new GCHandle();
    int index = 0;
    try {
      privateCNGPKGHandle = CreateSecretAgreement(otherKey);

      algIDPtr = Marshal.AllocHGlobal(algID.Length);
      Marshal.Copy(algID, 0, algIDPtr, algID.Length);
      // Buffer type codes 8 through 12 tag the entries as algorithm id, party U info, party V
      // info, supplementary public info and supplementary private info.
      bufferDesc[index].BufferType = 8;
      bufferDesc[index].Size = algID.Length;
      bufferDesc[index].Buffer = algIDPtr;
      index++;

      partyUPtr = Marshal.AllocHGlobal(partyUInfo.Length);
      Marshal.Copy(partyUInfo, 0, partyUPtr, partyUInfo.Length);
      bufferDesc[index].BufferType = 9;
      bufferDesc[index].Size = partyUInfo.Length;
      bufferDesc[index].Buffer = partyUPtr;
      index++;

      partyVPtr = Marshal.AllocHGlobal(partyVInfo.Length);
      Marshal.Copy(partyVInfo, 0, partyVPtr, partyVInfo.Length);
      bufferDesc[index].BufferType = 10;
      bufferDesc[index].Size = partyVInfo.Length;
      bufferDesc[index].Buffer = partyVPtr;
      index++;

      // Supplemental public and private information are optional for some
      // protocols
      if (suppPubInfo != null && suppPubInfo.Length != 0) {
        suppPubPtr = Marshal.AllocHGlobal(suppPubInfo.Length);
        Marshal.Copy(suppPubInfo, 0, suppPubPtr, suppPubInfo.Length);
        bufferDesc[index].BufferType = 11;
        bufferDesc[index].Size = suppPubInfo.Length;
        bufferDesc[index].Buffer = suppPubPtr;
        index++;
      }

      if (suppPrivInfo != null && suppPrivInfo.Length != 0) {
        suppPrivPtr = Marshal.AllocHGlobal(suppPrivInfo.Length);
        Marshal.Copy(suppPrivInfo, 0, suppPrivPtr, suppPrivInfo.Length);
        bufferDesc[index].BufferType = 12;
        bufferDesc[index].Size = suppPrivInfo.Length;
        bufferDesc[index].Buffer = suppPrivPtr;
        index++;
      }

      secretParams = GCHandle.Alloc(bufferDesc, GCHandleType.Pinned);
      CngBufferDesc secretDesc = new CngBufferDesc();
      // BufferCount is the number of filled entries, 3 to 5, not the array length, so CNG is told
      // to read only the filled slots when the optional supplementary entries are skipped.
      secretDesc.BufferCount = index;
      secretDesc.Buffers = Marshal.UnsafeAddrOfPinnedArrayElement<CngBufferEntry>(bufferDesc, 0);
      secretDesc.Version = 0;

      int keySize = 0;
      err = NCryptDeriveKey(privateCNGPKGHandle, KdfConcat, ref secretDesc, 
        null, 0, out keySize, 0);
      if(err != 0) {
        ThrowCngError(err);
      }
      derivedKeyMaterial = new byte[keySize];
      err = NCryptDeriveKey(privateCNGPKGHandle, KdfConcat, ref secretDesc, 
          derivedKeyMaterial, derivedKeyMaterial.Length, out keySize, 0);
      if(err != 0) {
        ThrowCngError(err);
      }
    }
    finally {
      if (!algIDPtr.Equals(System.IntPtr.Zero)) {
        Marshal.FreeHGlobal(algIDPtr);
      }
      if (!partyUPtr.Equals(System.IntPtr.Zero)) {
        Marshal.FreeHGlobal(partyUPtr);
      }
      if (!partyVPtr.Equals(System.IntPtr.Zero)) {
        Marshal.FreeHGlobal(partyVPtr);
      }
      if (!suppPubPtr.Equals(System.IntPtr.Zero)) {
        Marshal.FreeHGlobal(suppPubPtr);
      }
      if (!suppPrivPtr.Equals(System.IntPtr.Zero)) {
        Marshal.FreeHGlobal(suppPrivPtr);
      }
      if (secretParams.IsAllocated) {
        secretParams.Free();
      }
      FreeHandle(ref privateCNGPKGHandle);
    }
    return derivedKeyMaterial;
  }

  /// <summary>
  /// Imports the own key as a private agreement blob and the peer key as a public agreement blob
  /// through one shared provider handle, then creates a secret handle that the caller must free.
  /// The two key handles and the provider are freed here in finally, after the secret exists.
  /// </summary>
  private IntPtr CreateSecretAgreement(EcKeyData otherKey) {
    IntPtr privateCNGPKGHandle = System.IntPtr.Zero;
    IntPtr privCNGKeyHandle = System.IntPtr.Zero;
    IntPtr otherCNGKeyHandle = System.IntPtr.Zero;
    IntPtr otherCNGPKGHandle = System.IntPtr.Zero;
    try {
      ImportCngKey(_key.X, _key.Y, _key.PrivateKey, true, true, ref privCNGKeyHandle,
        ref otherCNGPKGHandle);

      // Passing otherCNGPKGHandle again reuses the provider opened by the first import, because
      // OpenStorageProvider skips opening when the handle is already set.
      ImportCngKey(otherKey.X, otherKey.Y, null, false, true, ref otherCNGKeyHandle,
        ref otherCNGPKGHandle);
      // Create a secret agreement handle
      uint err = NCryptSecretAgreement(privCNGKeyHandle, otherCNGKeyHandle, out privateCNGPKGHandle, 0);
      if(err != 0) {
        ThrowCngError(err);
      }
      return privateCNGPKGHandle;
    }
    finally {
      FreeHandle(ref otherCNGPKGHandle);
      FreeHandle(ref otherCNGKeyHandle);
      FreeHandle(ref privCNGKeyHandle);
    }
  }

  /// <summary>
  /// Parses a CNG ECC key blob into _key. Blobs whose first four bytes match 0x45 0x43 0x44
  /// followed by 0x50 or 0x56 go to ImportEccBlob. All others are read as an 8-byte header followed
  /// by X, Y and, when the fourth byte is even, the private scalar, each one field size long.
  /// </summary>
  public void ImportBlob(byte[] keyBlob) {
    if (keyBlob[0] == 0x45 && 
        keyBlob[1] == 0x43 &&
        keyBlob[2] == 0x44 && 
        (keyBlob[3] == 0x50 || keyBlob[3] == 0x56)) {
          ImportEccBlob(keyBlob);
          return;
    }
    // BuildCngBlob writes the digit characters 2, 4 and 6 for private blobs and 1, 3 and 5 for
    // public ones, so an even fourth byte means a private scalar follows.
    bool hasPrivateKey = ((keyBlob[3] % 2) == 0);
    // each component of the key is 32bytes, 48bytes or 66bytes in size
    // Header is 8bytes long
    int numBytes = (hasPrivateKey == true) ? 3 : 2;
    // Field size is inferred from the total length. A P-256 private blob of 8 + 3 * 32 = 104 bytes
    // gives (104 - 8) / 3 = 32 and CurveId 0; a public P-384 blob, also 104 bytes, gives (104 - 8)
    // / 2 = 48 and CurveId 1.
    int size = (keyBlob.Length - 8) / numBytes;
    if (size == 32) {
      _key.CurveId = 0;
    }
    else if (size == 48) {
      _key.CurveId = 1;
    }
    else if (size == 66) {
      _key.CurveId = 2;
    } 
    else {
      throw new MailException("Invalid CNGKey");
    }

    _key.X = new byte[size];
    _key.Y = new byte[size];
    // The header's own length field is not consulted; offsets advance by the inferred size alone.
    int offset = 8;
    Array.Copy(keyBlob, offset, _key.X, 0, _key.X.Length);
    offset += size;
    Array.Copy(keyBlob, offset, _key.Y, 0, _key.Y.Length);
    if (hasPrivateKey) {
      _key.PrivateKey = new byte[size];
      offset += size;
      Array.Copy(keyBlob, offset, _key.PrivateKey, 0, _key.PrivateKey.Length);
    }
  }

  /// <summary>
  /// Returns the shared empty array instead of throwing when a private blob is requested but no
  /// private key is present. Otherwise it serialises the current key with BuildCngBlob.
  /// </summary>
  public byte[] ExportBlob(bool isPrivate, bool forKeyAgreement) {

    if (isPrivate && !_key.HasPrivateKey()) {
      return EmptyBytes;
    }

    return BuildCngBlob(_key.X, _key.Y, _key.PrivateKey, isPrivate, 
      forKeyAgreement);
  }

  public void ClearKey() {
    _key.Clear();
  }

  //
  // protected methods
  //

  private byte[] BuildCngBlob(byte[] x, byte[] y, byte[] d, bool isPrivate, 
      bool forKeyAgreement) {
    
    // Serialises a key into the CNG ECC blob layout. The header is "EC", then K for agreement or S
    // for signing, then a digit naming curve and public/private; the field size follows as 4
    // little-endian bytes, then X, Y and optionally d, each padded by PadToLength. A P-256 public
    // signing blob is 4 + 4 + 32 + 32 = 72 bytes. Curve ids other than 0-2 throw.
    Support.TextBuilder ms =  new Support.TextBuilder();
    // write the encoding type
    ms.Append("EC");
    ms.Append(forKeyAgreement ? 'K' : 'S'); // 'K' for ECDH keys, 'S' for ECDSA keys

    // The field size and header digit come from _key even when x and y belong to a peer key.
    // Agreement paths run CheckAgreementKeys first, so both keys share the curve.
    int dwDataSize = _key.GetFieldSize();
    if (_key.CurveId == 0) {
      ms.Append(isPrivate ? "2" : "1");
    }
    else if (_key.CurveId == 1) {
      ms.Append(isPrivate ? "4" : "3");
    }
    else if (_key.CurveId == 2) {
      ms.Append(isPrivate ? "6" : "5");
    }
    else {
      throw new MailException(702, "Not supported curve.");
    }

    // key length as a 4-byte little-endian value
    ms.AppendBytes(CodecUtilities.ToBytesLittleEndian(dwDataSize, 4));
    // NullToEmptyBytes lets a missing coordinate be padded out instead of failing. d gets no such
    // substitution and is written only for private blobs.
    ms.AppendBytes(EcKeyData.PadToLength(CodecUtilities.NullToEmptyBytes(x), dwDataSize));
    ms.AppendBytes(EcKeyData.PadToLength(CodecUtilities.NullToEmptyBytes(y), dwDataSize));
    if (isPrivate) {
      ms.AppendBytes(EcKeyData.PadToLength(d, dwDataSize));
    }
    return ms.ToByteArray();
  }

  /// <summary>
  /// Curve ids 0, 1 and 2 map to the named CNG algorithms. Every other id falls back to the generic
  /// algorithm, which GenerateKeyCng then qualifies with a curve-name property.
  /// </summary>
  private String GetCngAlgorithmName() {
    if (_key.CurveId == 0) {
      return CngCurveP256;
    }
    if (_key.CurveId == 1) {
      return CngCurveP384;
    }
    if (_key.CurveId == 2) {
      return CngCurveP521;
    }
    return CngCurveGeneric;
  }

  /// <summary>
  /// Maps curve ids 7 to 10 to CNG curve-name strings; any other id yields an empty string.
  /// </summary>
  private String GetCngCurveName() {
    if (_key.CurveId == 7) {
      return CngCurveSecp160k1;
    }
    if (_key.CurveId == 8) {
      return CngCurveSecp192k1;
    }
    if (_key.CurveId == 9) {
      return CngCurveSecp224k1;
    }
    if (_key.CurveId == 10) {
      return CngCurveSecp256k1;
    }
    return "";
  }

  // opens the microsoft software storage provider
  private void OpenStorageProvider(ref IntPtr privateCNGPKGHandle) {
    // Opens the provider only while the handle is still zero, so callers can pass one handle to
    // several imports and have it opened once.
    uint err = 0;
    // only open it once
    if(privateCNGPKGHandle.Equals(System.IntPtr.Zero)) {
      err = NCryptOpenStorageProvider(out privateCNGPKGHandle, KeyStorageProvider, 0);
      if(err != 0) {
        ThrowCngError(err);
      }
    }
  }

  // Converts CNG status codes to exceptions
  private void ThrowCngError(uint err) {
    // Status 0 returns quietly. Four known codes get fixed messages; any other code is shown in
    // hex, so 0x80090030 becomes "Inner Error: 0x80090030".
    if (err == 0) {
      return;
    }
    // Return useful error descriptions
    if (err == 0x80090026) {
      throw new MailException("Inner Error: The supplied handle is invalid.");
    }
    if (err == 0x80090028) {
      throw new MailException("Inner Error: The buffer supplied to a function was too small.");
    }
    if (err == 0x80090029) {
      throw new MailException("Inner Error: The requested operation is not supported.");
    }
    if (err == 0x80090027) {
      throw new MailException("Inner Error: The parameter is incorrect.");
    }
    throw new MailException("Inner Error: 0x" + Convert.ToString((long)err, 16));
  }

  ///<summary>computes the signature of the hash value with CNG</summary>
  private byte[] SignHashCng(byte[] hashValue) {
    // Imports the own key as a private signing blob and signs with NCryptSignHash, first with a
    // null buffer to learn the length, then into a buffer of that size. The raw output is
    // DER-encoded when _hashMode is 1. Because of ImportCngKey's argument order, the local
    // privCNGPKGHandle receives the imported key, which is why it is passed as hKey, and
    // privCNGKeyHandle receives the provider.
    byte[] signature = null;
    IntPtr privCNGKeyHandle = System.IntPtr.Zero;
    IntPtr privCNGPKGHandle = System.IntPtr.Zero;
    ImportCngKey(_key.X, _key.Y, _key.PrivateKey, true, false, ref privCNGPKGHandle,
      ref privCNGKeyHandle);
        
    uint err = 0;
    int cbResultUsed = 0;
    try {
      err = NCryptSignHash(
        privCNGPKGHandle, // hKey
        System.IntPtr.Zero,  // pPaddingInfo (unused)
        hashValue,           // pbHashValue
        hashValue.Length, // Length of pbHashValue
        null, // Pointer to a buffer that receives the signature blob
        0, // Size of in Output
        out cbResultUsed, // Length of the result
        0); //  Flags for padding (none used)

      // Verify success of signing process
      if(err != 0) {
        ThrowCngError(err);
      }
      signature = new byte[cbResultUsed];
      err = NCryptSignHash(
        privCNGPKGHandle,             // hKey
        System.IntPtr.Zero,  // pPaddingInfo (unused)
        hashValue,           // pbHashValue
        hashValue.Length, // Length
        signature,         // Pointer to a buffer that receives the signature blob
        signature.Length, // Size of in Output
        out cbResultUsed,         // Length of the result
        0);         //  Flags for padding (none used)
      // Verify success of signing process
      if(err != 0) {
        ThrowCngError(err);
      }
      // DER-encode the raw signature when requested
      if (this._hashMode == 1) {
        signature = SplitSignatureHalves(signature);
      }
    }
    finally {
      FreeHandle(ref privCNGKeyHandle);
      FreeHandle(ref privCNGPKGHandle);
    }
    return signature;
  }
        
  // verifies the signature of the hash value with CNG
  private bool VerifyHashCng(byte[] hashValue, byte[] signature) {
    // Converts a DER signature to raw r||s padded to the curve's field length, because the CNG
    // call takes the raw form; raw input passes through unchanged. Any nonzero status, whether a
    // mismatch or another error, yields false rather than an exception. The handle variables are
    // swapped by argument order as in SignHashCng.
    signature = NormalizeSignatureParts(signature, _key.CurveId);
    IntPtr privCNGKeyHandle = System.IntPtr.Zero;
    IntPtr privCNGPKGHandle = System.IntPtr.Zero;
    try {
      ImportCngKey(_key.X, _key.Y, _key.PrivateKey, false, false, ref privCNGPKGHandle,
        ref privCNGKeyHandle);
        
      return NCryptVerifySignature(
        privCNGPKGHandle, // hKey
        System.IntPtr.Zero,  // Reserved
        hashValue,           // Pointer to a buffer thatContains the message digest
        hashValue.Length, // Size of pbHashValue
        signature,         // Pointer to a buffer that contains the signature
        signature.Length, // Size of pbSignature
        0) == 0; //  Flags for padding (none used)
    }
    finally {
      FreeHandle(ref privCNGKeyHandle);
      FreeHandle(ref privCNGPKGHandle);
    }
  }

  // only curves p256, p384 and p521 supported with CNG
  private void GenerateKeyCng() {
    // Creates a fresh unnamed key in the software provider and allows plaintext export. It then
    // finalizes the key, exports it as an ECCPRIVATEBLOB (a size query, then a fill) and parses
    // that blob into _key with ImportBlob. Both handles are freed in finally.
    uint err = 0;
    // Open the Microsoft key storage provider
    IntPtr privateCNGPKGHandle = System.IntPtr.Zero;
    IntPtr cngKeyHandle = System.IntPtr.Zero;
    try {
      OpenStorageProvider(ref privateCNGPKGHandle);

      // Create a new key
      String curveName = GetCngAlgorithmName();
        
      err = NCryptCreatePersistedKey(
        privateCNGPKGHandle, // hProvider
        out cngKeyHandle,  // phKey
        curveName, // pszAlgId
        null, // pszKeyName
        0, // dwLegacyKeySpec
        0); // dwFlags
      if(err != 0) {
        ThrowCngError(err);
      }
      // The error ERROR_INVALID_HANDLE can occur if this parameter is
      // NULL and the handle to the key identified by hKey is not for
      // a named curve. The error ERROR_NOT_FOUND can occur if the named
      // elliptic curve is not recognized. This value is case sensitive.
      if (curveName == CngCurveGeneric) {
        // The curve name is written as a null-terminated UTF-16 string; for example, "secP256k1"
        // plus its terminator is (9 + 1) * 2 = 20 bytes.
        byte[] curveNameBytes = System.Text.Encoding.Unicode.GetBytes(GetCngCurveName()+"\0");
        err = NCryptSetProperty(
          cngKeyHandle,         // hObject,
          CurveNameProperty,     // pszProperty
          curveNameBytes,            // pbInput
          curveNameBytes.Length,  // cbInput,
          0);             // dwFlags
                            
        if(err != 0) {
          ThrowCngError(err);
        }
      }
                
      // Set the export policy to export the private key
      byte[] exportPolicyBytes = BitConverter.GetBytes(ExportPolicyAllowPlaintext);
      // The policy value is serialised with BitConverter and set with the persist flag. This lets
      // the later ECCPRIVATEBLOB export return the private scalar.
      err = NCryptSetProperty(
        cngKeyHandle, // hObject
        "Export Policy", // pszProperty
        exportPolicyBytes,    // pbInput
        exportPolicyBytes.Length,  // cbInput
        0x80000000); // dwFlags - NCRYPT_PERSIST_FLAG
      if(err != 0) {
        ThrowCngError(err);
      }

      // This function finalizes a key so that you can begin using it
      err = NCryptFinalizeKey(
        cngKeyHandle,  // hKey
        0);             // dwFlags
      if(err != 0) {
        ThrowCngError(err);
        return;
      }
                        
      // Retrieve the public and private keys from storage
      int dwPvkBlobLen = 0;
      // make a call to retrieve the buffer size
      err = NCryptExportKey(
        cngKeyHandle,        // hKey
        System.IntPtr.Zero,  // hExportKey
        "ECCPRIVATEBLOB",  // pszBlobType
        System.IntPtr.Zero,  // pParameterList (unused)
        null,        // pbOutput (no buffer)
        0,             // cbOutput (no buffer)
        out dwPvkBlobLen,// pcbResult
        0);  // dwFlags (ignored)
      if(err != 0) {
        ThrowCngError(err);
      }
        
      byte[] PvkBlob = new byte[dwPvkBlobLen];
      err = NCryptExportKey(
        cngKeyHandle,        // hKey
        System.IntPtr.Zero,  // hExportKey
        "ECCPRIVATEBLOB",  // pszBlobType
        System.IntPtr.Zero,  // pParameterList (unused)
        PvkBlob,        // pbOutput
        PvkBlob.Length,   // cbOutput
        out dwPvkBlobLen,// pcbResult
        0);  // dwFlags (ignored)
      if(err != 0) {
        ThrowCngError(err);
      }
      // ImportBlob sets the curve id again from the exported blob's length and fills X, Y and the
      // private scalar.
      ImportBlob(PvkBlob);

    }
    finally {
      FreeHandle(ref privateCNGPKGHandle);
      FreeHandle(ref cngKeyHandle);
    }
  }

  // Imports the private/public key into the cng library
  private void ImportCngKey(byte[] xAxis, byte[] yAxis, byte[] d, bool isPrivate,
      bool forKeyAgreement, ref IntPtr privCNGKeyHandle,
      ref IntPtr privCNGPKGHandle) {

    // Build the BCRYPT_ECCKEY_BLOB
    byte[] keyBlob = BuildCngBlob(xAxis, yAxis, d, isPrivate, forKeyAgreement);
        
    // Open the storage provider
    OpenStorageProvider(ref privCNGPKGHandle);
        
    // Before this line, the blob is built with BuildCngBlob and the provider is opened only if its
    // handle is still zero. Any handle already in privCNGKeyHandle is freed first, so reusing a
    // variable does not leak the previous key. Public blobs are imported as ECCPUBLICBLOB and
    // private ones as ECCPRIVATEBLOB.
    FreeHandle(ref privCNGKeyHandle);
        
    // Get a handle to the new BLOB
    uint err = NCryptImportKey(
      privCNGPKGHandle,     // hProvider
      System.IntPtr.Zero,  // hImportKey (not used)
      (isPrivate ? "ECCPRIVATEBLOB" : "ECCPUBLICBLOB"),   // pszBlobType
      System.IntPtr.Zero,  // pParameterList (not used)
      out privCNGKeyHandle,       // phKey
      keyBlob,        // pbData
      keyBlob.Length,   // cbData
      0);   // dwFlags
    if(err != 0) {
      ThrowCngError(err);
    }
  }

  // opens ecc blob
  private void ImportEccBlob(byte[] keyBlob) {
    // Reads the alternate header, where a fourth byte of 0x56 marks a private blob and 0x50 a
    // public one. Sizes of 32 and 24 select curve ids 10 and 8. Sizes of 29 and 21 are read as 28-
    // and 20-byte components, skipping one extra byte after X and two after Y before the private
    // scalar. Other sizes throw.
    if (keyBlob[3] == 0x56 || keyBlob[3] == 0x50) {
      bool isPrivate = (keyBlob[3] == 0x56);
      int size;
      bool curveNameFlag = false;
      int numBytes = (isPrivate == true) ? 3 : 2;
      size = (keyBlob.Length - 8) / numBytes;
      if (size == 32) {
        _key.CurveId = 10;
      }
      else if (size == 29) {
        _key.CurveId = 9;
        curveNameFlag = true;
        size = 28;
      }
      else if (size == 24) {
        _key.CurveId = 8;
      }
      else if (size == 21) {
        _key.CurveId = 7;
        curveNameFlag = true;
        size = 20;
      }
      else {
        throw new MailException("Invalid CNGKey");
      }
        
      _key.X = new byte[size];
      _key.Y = new byte[size];
      int offset = 8; // skip header
      System.Array.Copy(keyBlob, offset, _key.X, 0, _key.X.Length);
      offset += size;
      if (curveNameFlag) {
        offset += 1; // skip 0 termination
      }
      System.Array.Copy(keyBlob, offset, _key.Y, 0, _key.Y.Length);
      if (isPrivate) {
        _key.PrivateKey = new byte[size];
        offset += size;
        if (curveNameFlag) {
          offset += 2; // skip 0 termination
        }
        System.Array.Copy(keyBlob, offset, _key.PrivateKey, 0, _key.PrivateKey.Length);
      }
    }
    else {
      throw new MailException("Invalid CNGKey type.");
    }
  }

  /// <summary>
  /// Frees a nonzero CNG handle and zeroes the caller's variable, so a second call on the same
  /// variable, as the finally blocks may make, does nothing.
  /// </summary>
  private void FreeHandle(ref IntPtr privateCNGPKGHandle) {
    if(!privateCNGPKGHandle.Equals(System.IntPtr.Zero)) {
      NCryptFreeObject(privateCNGPKGHandle);
      privateCNGPKGHandle = System.IntPtr.Zero;
    }
  }

  //
  // Protected properties
  //
  public override string SignatureAlgorithm {
    get {
      return "ECDsa";
    }
  }

  public override string KeyExchangeAlgorithm {
    get {
      return null;
    }
  }

  ~CngEccKey() {
  }

  //
  // Protected methods
  //
  
  protected override void Dispose(bool disposing) {}
  
  //
  // Private methods
  //
    
  private static HashAlgorithm GetHashAlgorithm(Object halg) {
    // A string is resolved through CryptoHelper.CreateHashAlgorithm, and a HashAlgorithm instance
    // is used as given. Any other type throws ArgumentException, and null throws
    // ArgumentNullException.
    if(halg == null) {
      throw new ArgumentNullException("halg");
    }
    HashAlgorithm hashAlg;
    if(halg is String) {
      hashAlg = CryptoHelper.CreateHashAlgorithm((String) halg);
    }
    else if(halg is HashAlgorithm) {
      hashAlg = (HashAlgorithm) halg;
    }
    else {
      throw new ArgumentException("EC requires a hash.");
    }
    return hashAlg;
  }

  /// <summary>
  /// Checks the curve parameters before the key itself, so a key without usable curve data fails
  /// with the curve message.
  /// </summary>
  private void ValidateKey() {
    if(_key.GetCurve() == null || !_key.GetCurve().IsValid()) {
      throw new InvalidPaddingException("Invalid curve parameters");
    }
    if (!_key.IsValid(_strictChecks)) {
      throw new InvalidPaddingException("The key is invalid");		
    }
  }

  /// <summary>Implements the raw EC signing operation. </summary>
  private byte[] SignHashManaged(byte[] rgb) {
    // Managed ECDSA signing. It validates the curve and key, turns the digest into an integer no
    // wider than the group order, and picks a random nonce k. It computes r from the x coordinate
    // of k times the generator, retrying while r is zero, and s as k^-1 (hash + d r) mod n. Output
    // is raw r||s when _hashMode is 0, otherwise a DER integer pair.
    EccCurveParameters curve = _key.GetCurve();
    byte[] order = curve.Order;
    byte[] p = curve.Prime;
    byte[] d = _key.PrivateKey;
    byte[] a = curve.A;
    byte[] b = curve.B;
    byte[] gx = curve.Gx;
    byte[] gy = curve.Gy;
    int fieldSize = curve.FieldSize;
    int curveType = curve.FieldType;
    if (order == null || order.Length <= 0 || p == null || p.Length <= 0 ||
        d == null || d.Length <= 0 || a == null || a.Length <= 0 ||
        b == null || b.Length <= 0 || gx == null || gx.Length <= 0 ||
        gy == null || gy.Length <= 0) {
      throw new InvalidPaddingException("Bad key material.");
    }
    ValidateKey();
    BigNumber2 hash, Gx, Gy, A, B, N, P, D, r, s, x, y, k, kInv, tmp;
    hash = new BigNumber2();
    Gx = new BigNumber2();
    Gy = new BigNumber2();
    A = new BigNumber2();
    B = new BigNumber2();
    N = new BigNumber2();
    P = new BigNumber2();
    D = new BigNumber2();
    r = new BigNumber2();
    s = new BigNumber2();
    x = new BigNumber2();
    y = new BigNumber2();
    k = new BigNumber2();
    kInv = new BigNumber2();
    tmp = new BigNumber2();
    BigNumber2.FromBytesRange(p, 0, p.Length, P);
    BigNumber2.FromBytesRange(order, 0, order.Length, N);
    // The generator and coefficients are reduced modulo the field prime before use, so the
    // arithmetic below works on field elements.
    EccCurveParameters.Reduce(gx, P, ref Gx);
    EccCurveParameters.Reduce(gy, P, ref Gy);
    EccCurveParameters.Reduce(a, P, ref A);
    EccCurveParameters.Reduce(b, P, ref B);
    // Signature component length follows the order's bit length: a 256-bit order gives (256 + 7)
    // >> 3 = 32 bytes, and a 521-bit order gives 66.
    int keySizeBytes = (BigNumber2.BitLength(N) + 7) >> 3;
    BigNumber2.FromBytesRange(rgb, 0, rgb.Length, hash);
    BigNumber2.FromBytesRange(d, 0, d.Length, D);
    // Only with _hashMode 1 and _reduceHash is an oversized digest reduced mod n. Otherwise it is
    // cut to the order's bit length by dropping low bits; a 64-byte SHA-512 digest on a 256-bit
    // order is shifted right by 512 - 256 = 256 bits, while a 20-byte digest is left alone.
    if (this._hashMode == 1 && this._reduceHash) {
      if (BigNumber2.IsGreaterThan(hash, N)) {
        BigNumber2.ReduceModulo(hash, N, ref tmp);
        BigNumber2.CopyFrom(ref hash, tmp);
      }
    }
    else {
      int padding = rgb.Length * 8 - BigNumber2.BitLength(N);
      if (padding > 0) {
        BigNumber2.ShiftRight(hash, padding);
      }
    }
    // Generate a random number
    do {
      // The count passed to Randomize is (keySizeBytes + 3) >> 2, keySizeBytes rounded up to
      // 4-byte units (32 bytes gives 8). The random value is reduced mod n, and a zero result is
      // replaced by 1, so k is never zero.
      BigNumber2.Randomize(k, (keySizeBytes + 3) >> 2);
      BigNumber2.ReduceModulo(k, N, ref tmp);
      if (BigNumber2.IsZero(tmp)) {
        BigNumber2.AddWord(tmp, 1u, k);
      }
      else {
        BigNumber2.CopyFrom(ref k, tmp);
      }
      // Point multiplication is chosen by the curve's FieldType code; codes other than 24577 and
      // 24578 throw.
      if (curveType == 24577) {
        BinaryFieldOps.ExponentiateChain(Gx, Gy, P, A, k, fieldSize, ref x, ref y);
      }
      else if (curveType == 24578) {
        BinaryFieldOps.EvaluateTrace(Gx, Gy, A, B, P, k, fieldSize, ref x, ref y);
      }
      else {
        throw new InvalidPaddingException("Unsupported field");
      }
      // r is the nonce point's x coordinate mod n; the loop draws a new nonce while r is zero.
      BigNumber2.ReduceModulo(x, N, ref r);
    } while (BigNumber2.IsZero(r));
    // The last output of ExtendedEuclid is used as k^-1 mod n. y and x are reused as scratch for
    // d*r and d*r + hash before the final reduction into s.
    BigNumber2.ExtendedEuclid(k, N, ref tmp, ref kInv);
    BigNumber2.Multiply(D, r, ref y);
    BigNumber2.Add(y, hash, x);
    BigNumber2.Multiply(x, kInv, ref y);
    BigNumber2.ReduceModulo(y, N, ref s);
    // Both halves are written at the fixed order length, so a raw signature splits exactly in the
    // middle.
    var numArray1 = BinaryFieldOps.ToFixedBytes(r, keySizeBytes);
    var numArray2 = BinaryFieldOps.ToFixedBytes(s, keySizeBytes);
    byte[] numArray;
    if (this._hashMode == 0) {
      numArray = new byte[numArray1.Length + numArray2.Length];
      Array.Copy(numArray1, 0, numArray, 0, numArray1.Length);
      Array.Copy(numArray2, 0, numArray, numArray1.Length, numArray2.Length);
    }
    else {
      numArray = CryptoHelper.EncodeDerIntegerPair(numArray1, numArray2);
    }
    return numArray;
  }

  /// <summary>
  /// Managed ECDSA verification. The signature is parsed as DER when possible, otherwise split in
  /// half: 64 raw bytes give 32-byte r and s, 65 bytes give r of 32 and s of 33, and an empty
  /// signature returns false. It then computes w = s^-1, u1 = h w and u2 = r w mod n, adds u1 G and
  /// u2 Q, and accepts when that sum's x mod n equals r.
  /// </summary>
  private bool VerifyHashManaged(byte[] hashValue, byte[] signature)
  {
    EccCurveParameters curve = _key.GetCurve();
    ValidateKey();

    SignatureParts eccValues = new SignatureParts();

    bool flag = CryptoHelper.TryParseDerIntegers(signature, eccValues);
    if (!flag) {
      int num = signature.Length >> 1;
      int count = signature.Length - num;
      if (count <= 0)
        return false;
      eccValues.R = new byte[num];
      eccValues.S = new byte[count];
      Array.Copy(signature, 0, eccValues.R, 0, num);
      Array.Copy(signature, num, eccValues.S, 0, count);
    }
    byte[] order = curve.Order;
    byte[] p = curve.Prime;
    byte[] a = curve.A;
    byte[] b = curve.B;
    byte[] gx = curve.Gx;
    byte[] gy = curve.Gy;
    byte[] xArray = _key.X;
    byte[] yArray = _key.Y;
    int fieldSize = curve.FieldSize;
    int curveType = curve.FieldType;
            
    if (order == null || order.Length <= 0 || p == null || p.Length <= 0 ||
        a == null || a.Length <= 0 || b == null || b.Length <= 0 ||
        gx == null || gx.Length <= 0 || gy == null || gy.Length <= 0 ||
        xArray == null || xArray.Length <= 0 || yArray == null || 
        yArray.Length <= 0) {
      throw new InvalidPaddingException("Bad key material.");
    }
    
    BigNumber2 h, Gx, Gy, A, B, N, P, qx, qy, r, s, w, p1x, p1y, p2x, p2y,
        u1, u2, tmp;
    h = new BigNumber2();
    Gx = new BigNumber2();
    Gy = new BigNumber2();
    A = new BigNumber2();
    B = new BigNumber2();
    N = new BigNumber2();
    P = new BigNumber2();
    qx = new BigNumber2();
    qy = new BigNumber2();
    r = new BigNumber2();
    s = new BigNumber2();
    w = new BigNumber2();
    p1x = new BigNumber2();
    p1y = new BigNumber2();
    p2x = new BigNumber2();
    p2y = new BigNumber2();
    u1 = new BigNumber2();
    u2 = new BigNumber2();
    tmp = new BigNumber2();
            
    BigNumber2.FromBytesRange(p, 0, p.Length, P);
    BigNumber2.FromBytesRange(order, 0, order.Length, N);
    EccCurveParameters.Reduce(gx, P, ref Gx);
    EccCurveParameters.Reduce(gy, P, ref Gy);
    EccCurveParameters.Reduce(a, P, ref A);
    EccCurveParameters.Reduce(b, P, ref B);
    // key length
    int keySize = (BigNumber2.BitLength(P) + 7) >> 3;
    // Public coordinates longer than the field byte length, derived from the prime's bit length,
    // make the signature invalid instead of throwing.
    if (xArray.Length > keySize || yArray.Length > keySize) {
      return false;
    }

    EccCurveParameters.Reduce(xArray, P, ref qx);
    EccCurveParameters.Reduce(yArray, P, ref qy);
    BigNumber2.FromBytesRange(hashValue, 0, hashValue.Length, h);
    BigNumber2.FromBytesRange(eccValues.R, 0, eccValues.R.Length, r);
    BigNumber2.FromBytesRange(eccValues.S, 0, eccValues.S.Length, s);
    // The digest is reduced mod n only for raw (non-DER) signatures with _reduceHash set. In every
    // other case it is truncated to the order's bit length, as in the signer.
    if (!flag && this._reduceHash)
    {
      if (BigNumber2.IsGreaterThan(h, N)) {
        BigNumber2.ReduceModulo(h, N, ref tmp);
        BigNumber2.CopyFrom(ref h, tmp);
      }
    }
    else {
      int padding = hashValue.Length * 8 - BigNumber2.BitLength(N);
      if (padding > 0) {
        BigNumber2.ShiftRight(h, padding);
      }
    }

    // r and s must be nonzero and not greater than n; any failure returns false before the inverse
    // is computed.
    if (BigNumber2.IsGreaterThan(r, N) || BigNumber2.IsGreaterThan(s, N) ||
      BigNumber2.IsZero(r) || BigNumber2.IsZero(s))
    {
      return false;
    }
    BigNumber2.ExtendedEuclid(s, N, ref tmp, ref w);
    BigNumber2.Multiply(w, h, ref tmp);
    BigNumber2.ReduceModulo(tmp, N, ref u1);
    BigNumber2.Multiply(w, r, ref tmp);
    BigNumber2.ReduceModulo(tmp, N, ref u2);
    if (curveType == 24577) {
      BinaryFieldOps.ExponentiateChain(Gx, Gy, P, A, u1, fieldSize, ref p1x, ref p1y);
      BinaryFieldOps.ExponentiateChain(qx, qy, P, A, u2, fieldSize, ref p2x, ref p2y);
      // The combined point is written back into Gx and Gy, reusing the generator variables as
      // output.
      BinaryFieldOps.GcdCombine(p1x, p1y, p2x, p2y, P, A, fieldSize, ref Gx, ref Gy);
    }
    else if (curveType == 24578) {
      BinaryFieldOps.EvaluateTrace(Gx, Gy, A, B, P, u1, fieldSize, ref p1x, ref p1y);
      BinaryFieldOps.EvaluateTrace(qx, qy, A, B, P, u2, fieldSize, ref p2x, ref p2y);
      BinaryFieldOps.GcdFieldStep(p1x, p1y, p2x, p2y, A, P, fieldSize, ref Gx, ref Gy);
    }
    else {
      throw new InvalidPaddingException("Unsupported field");
    }

    // An empty x coordinate from the point combination counts as a failed verification.
    if (Gx.Length == 0) {
      return false;
    }
    BigNumber2.ReduceModulo(Gx, N, ref tmp);
    return BigNumber2.IsEqualTo(tmp, r);
  }

  /// <summary>
  /// Managed ECDH with a derivation step. TLS PRF (code 12) needs a label and a 64-byte seed and
  /// yields 48 bytes. Code 99 returns the raw shared x coordinate. All other codes hash label,
  /// secret and seed, keyed with kdfParams for HMAC codes 7-11. The own key and the peer are
  /// checked before the agreement is computed.
  /// </summary>
  private byte[] DeriveKeyManaged(EcKeyData otherKey, int derivationFunction,
      byte[] tlsLabel, byte[] tlsSeed, byte[] kdfParams) {

    // Verify KDF parameters
    if (derivationFunction == 12) {
      if (tlsLabel == null || tlsSeed == null || tlsSeed.Length == 0 || 
          tlsLabel.Length == 0) {
        throw new InvalidPaddingException("TLSSeed and TLSLabel must be set.");
      }
      if (tlsSeed.Length != 64) {
        throw new InvalidPaddingException("TLSSeed must be 64 bytes long.");
      }
      if (tlsLabel == null || tlsLabel.Length == 0) {
        throw new InvalidPaddingException("TLSLabel must be specified.");
      }
    }

    ValidateKey();
    CheckAgreementKeys(otherKey);
 
    byte[] rgbSharedPoint;

    // Compute the shared point
    if (_key.IsWeierstrass()) {
      rgbSharedPoint = ComputeSharedSecret(_key.PrivateKey, otherKey, false);
    }
    else {
      rgbSharedPoint = ComputeSharedSecret(_key.PrivateKey, otherKey, false);
    }

    byte[] rgbDerivedKeyMaterial;
    if (derivationFunction == 12) {
      rgbDerivedKeyMaterial = TlsPrf(rgbSharedPoint,
          tlsLabel, tlsSeed, 48);
    } 
    else if (derivationFunction == 99) {
      rgbDerivedKeyMaterial = rgbSharedPoint;
    }
    else {
      rgbDerivedKeyMaterial = ComputeHmacKdf(derivationFunction,
          tlsLabel, rgbSharedPoint, tlsSeed, kdfParams);
    }
    return rgbDerivedKeyMaterial;
  }

  /// <summary>
  /// Creates the digest or HMAC for the code, sets kdfParams as the HMAC key for codes 7-11, and
  /// hashes prepend, secret and append in that order as one message. Null prepend or append count
  /// as empty. Unknown codes fall back to SHA-1 in CreateKdfHash.
  /// </summary>
  protected static byte[] ComputeHmacKdf(int derivationFunction,
      byte[] prependagreement, byte[] secAgreement, byte[] appenddata,
      byte[] kdfParams) {

    HashAlgorithm hash = CreateKdfHash(derivationFunction);
    if (derivationFunction >= 7 && derivationFunction <= 11) {
      ((KeyedHashAlgorithm)hash).Key = kdfParams;
    }
    if (prependagreement == null) prependagreement = EmptyBytes;
    if (appenddata == null) appenddata = EmptyBytes;
    hash.TransformBlock(prependagreement, 0, prependagreement.Length, prependagreement, 0);
    hash.TransformBlock(secAgreement, 0, secAgreement.Length, secAgreement, 0);
    hash.TransformFinalBlock(appenddata, 0, appenddata.Length);
    return CryptoHelper.GetHashValue(hash);     // shared secret
  }

  /// <summary>
  /// Performs the ECDHConcatKDF derivation function as
  /// specified by NIST. 
  /// </summary>
  private byte[] DeriveConcatKdfManaged(EcKeyData otherKey, String kdfName, byte[] algID,
      byte[] partyUInfo, byte[] partyVInfo,
      byte[] suppPubInfo, byte[] suppPrivInfo) {

    // Verify conditions before proceeding
    ValidateKey();
    // Concatenation KDF on the managed path. It requires the algorithm id and both party infos,
    // computes the shared x coordinate, and hashes counter, Z and otherInfo. The output length
    // equals the digest size, so ConcatKdf runs one iteration; SHA256 gives 32 bytes.
    CheckAgreementKeys(otherKey);
    if (algID == null || algID.Length == 0) {
      throw new InvalidPaddingException("AlgorithmID must be specified.");
    }
    if (partyUInfo == null || partyUInfo.Length == 0) {
      throw new InvalidPaddingException("PartyUInfo must be specified.");
    }
    if (partyVInfo == null || partyVInfo.Length == 0) {
      throw new InvalidPaddingException("PartyVInfo  must be specified.");
    }

    byte[] rgbSharedPoint;

    // Compute the shared point
    if (_key.IsWeierstrass()) {
      rgbSharedPoint = ComputeSharedSecret(_key.PrivateKey, otherKey, false);
    }
    else {
      rgbSharedPoint = ComputeSharedSecret(_key.PrivateKey, otherKey, false);
    }

    // Z || other info
    byte[] ZOtherInfo = BuildOtherInfo(algID, partyUInfo, partyVInfo, suppPubInfo,
        suppPrivInfo);

    // hash algorithm
    HashAlgorithm digest = CryptoHelper.CreateHashAlgorithm(kdfName);

    int outBytes = CryptoHelper.GetHashSize(digest) / 8;

    // prepend shared point with a four byte counter
    return ConcatKdf(rgbSharedPoint, digest, outBytes, ZOtherInfo);
  }

  /// <summary>
  /// Concatenates the fields in order with no length prefixes, skipping null supplementary fields.
  /// algID of 3 bytes, party infos of 5 each, no public info and 4 private bytes give 17 bytes.
  /// algID and both party infos must be non-null.
  /// </summary>
  protected static byte[] BuildOtherInfo(byte[] algID,
    byte[] partyUInfo, byte[] partyVInfo,
    byte[] suppPubInfo, byte[] suppPrivInfo
  ) {
    int dstCount = algID.Length + partyUInfo.Length + partyVInfo.Length +
     (suppPubInfo != null ? suppPubInfo.Length : 0) + 
     (suppPrivInfo != null ? suppPrivInfo.Length : 0);
    byte[] dst = new byte[dstCount];
    dstCount = 0;
    Array.Copy(algID, 0, dst, dstCount, algID.Length);
    dstCount += algID.Length;
    Array.Copy(partyUInfo, 0, dst, dstCount, partyUInfo.Length);
    dstCount += partyUInfo.Length;
    Array.Copy(partyVInfo, 0, dst, dstCount, partyVInfo.Length);
    dstCount += partyVInfo.Length;
    if (suppPubInfo != null) {
      Array.Copy(suppPubInfo, 0, dst, dstCount, suppPubInfo.Length);
      dstCount += suppPubInfo.Length;
    }
    if (suppPrivInfo != null) {
      Array.Copy(suppPrivInfo, 0, dst, dstCount, suppPrivInfo.Length); 
    }
    return dst;
  }

  /// <summary>
  /// Each iteration resets the digest and hashes a 4-byte counter starting at 1, then Z, then
  /// otherInfo. The digest is stored at (counter - 1) * hash length. With SHA-256 and keySizeBytes
  /// 64 there are 64 / 32 = 2 iterations, filling bytes 0-31 and 32-63.
  /// </summary>
  private static byte[] ConcatKdf(byte[] Z, HashAlgorithm digest,
    int keySizeBytes, byte[] otherInfo) {
    int hashByteLen = CryptoHelper.GetHashSize(digest) / 8; 
    int iterations = keySizeBytes / hashByteLen;
    if (iterations < 1) {
      iterations = 1;
    }
    byte[] rgbOutput = new byte[keySizeBytes];
    if (otherInfo == null) {
      otherInfo = EmptyBytes;
    }
    for (int iteration = 1; iteration <= iterations; iteration++) {
      byte[] rgbCounter = CodecUtilities.EncodeIntFixed(iteration, 4);
      digest.Initialize();
      digest.TransformBlock(rgbCounter, 0, rgbCounter.Length, rgbCounter, 0);
      digest.TransformBlock(Z, 0, Z.Length, Z, 0);
      digest.TransformFinalBlock(otherInfo, 0, otherInfo.Length);
      Array.Copy(CryptoHelper.GetHashValue(digest), 0, rgbOutput, (iteration - 1) * hashByteLen, hashByteLen);
    }
    return rgbOutput;
  }

  //
  // TLS PRF over label and seed
  //
  private static byte[] TlsPrf(byte[] rgbSharedPoint, byte[] tlsLabel,
      byte[] tlsSeed, int length) {

    // The PRF seed is label followed by seed when a label is present. ComputeSplitKeyMac then
    // expands the secret to the requested length, which is 48 bytes from DeriveKeyManaged.
    byte[] seed = tlsSeed;
    if (tlsLabel != null && tlsLabel.Length != 0) {
      seed = new byte[tlsSeed.Length + tlsLabel.Length];
      Array.Copy(tlsLabel, 0, seed, 0, tlsLabel.Length);
      Array.Copy(tlsSeed, 0, seed, tlsLabel.Length, tlsSeed.Length);
    }
    return KeyDerivation.ComputeSplitKeyMac(rgbSharedPoint, seed, length);
  }

  ///<summary>Computes the raw agreement over the curve.</summary>
  public static byte[] ComputeSharedSecret(byte[] privateD, EcKeyData parameters,
      bool applyCofactor) {
    // Returns the raw agreement value. X25519 and X448 keys produce 32- and 56-byte outputs from
    // the Ed448Ops routines, using the peer's PublicKey. Other curves multiply the peer point (X,
    // Y) by the private scalar, optionally times the cofactor, and return the x coordinate trimmed
    // to the field byte length.
    if(parameters.IsX25519()) {
      byte[] rgbKey = new byte[32];
      Ed448Ops.ScalarMultiplyX25519(privateD, parameters.PublicKey, rgbKey);
      return rgbKey;
    }
    else if(parameters.IsX448()) {
      byte[] rgbKey = new byte[56];
      Ed448Ops.ScalarMultiplyWithBase(privateD, parameters.PublicKey, rgbKey);
      return rgbKey;
    }

    EccCurveParameters curve = parameters.GetCurve();
    // Represents Public key X Axis
    byte[] xAxis = parameters.X;
    // Represents Public key Y Axis
    byte[] yAxis = parameters.Y;
    // Private key
    byte[] privKey = privateD;
    // Represents the curve order
    byte[] curveOrder = curve.Order;
    // Represents the field modulus
    byte[] prime = curve.Prime;
    // Represents curve coefficient A
    byte[] A = curve.A;
    // Represents curve coefficient B
    byte[] B = curve.B;
    int fieldSize = curve.FieldSize;
    int curveType = curve.FieldType;
    BigNumber2 qx, qy, a, b, n, p, d, rx, ry;
    qx = new BigNumber2();
    qy = new BigNumber2();
    a = new BigNumber2();
    b = new BigNumber2();
    n = new BigNumber2();
    p = new BigNumber2();
    d = new BigNumber2();
    rx = new BigNumber2();
    ry = new BigNumber2();
    BigNumber2.FromBytesRange(xAxis, 0, xAxis.Length, qx);
    BigNumber2.FromBytesRange(yAxis, 0, yAxis.Length, qy);
    BigNumber2.FromBytesRange(curveOrder, 0, curveOrder.Length, n);
    BigNumber2.FromBytesRange(privKey, 0, privKey.Length, d);
    BigNumber2.FromBytesRange(prime, 0, prime.Length, p);
    BigNumber2.FromBytesRange(A, 0, A.Length, a);
    BigNumber2.FromBytesRange(B, 0, B.Length, b);
    // The cofactor is applied by repeated addition: with cofactor 4, the loop adds the original
    // scalar three times, giving 4d. Curves with cofactor 1 skip this.
    if (applyCofactor && curve.Cofactor > 1) {
      BigNumber2 d1 = new BigNumber2();
      BigNumber2.CopyFrom(ref d1, d);
      for (int i = 1; i < curve.Cofactor; i++) {
        BigNumber2.Add(d, d1, d);
      }
    }
    if (curveType == 24577) {
      BinaryFieldOps.ExponentiateChain(qx, qy, p, a, d, fieldSize, ref rx, ref ry);
    }
    else if (curveType == 24578) {
      BinaryFieldOps.EvaluateTrace(qx, qy, a, b, p, d, fieldSize, ref rx, ref ry);
    }
    else {
      throw new InvalidPaddingException("Unsupported field");
    }

    // rx is serialised at four bytes per unit of rx.Length, and then leading bytes are dropped
    // down to the field byte length; for a 521-bit field that is (521 + 7) >> 3 = 66 bytes.
    int len = rx.Length * 4;
    byte[] np = BinaryFieldOps.ToFixedBytes(rx, len);
    int keyOrder = curve.GetFieldBitLength();
    // Round to the next number of bytes that will hold this many bits
    keyOrder = (keyOrder + 7) >> 3;
    if (np.Length > keyOrder) {
      byte[] tmpX = new byte[keyOrder];
      Array.Copy(np, np.Length - keyOrder, tmpX, 0, keyOrder);
      return tmpX;
    }
    return np;
  }

  /// <summary>
  /// Codes 0-3 give SHA-1, SHA-256, SHA-384 and SHA-512; 4, 5 and 6 give MD2, MD4 and MD5; 7-11
  /// give the HMAC forms of SHA-1 through SHA-512 and MD5. Anything else, including 12 and 99,
  /// falls back to SHA-1.
  /// </summary>
  private static HashAlgorithm CreateKdfHash(int derivationFunction) {
    switch(derivationFunction) {
      case 0:
        return CryptoHelper.CreateHashAlgorithm("SHA1");
      case 7:
        return CryptoHelper.CreateKeyedHashAlgorithm("HMACSHA1");
      case 1:
        return CryptoHelper.CreateHashAlgorithm("SHA256");
      case 8:
        return CryptoHelper.CreateKeyedHashAlgorithm("HMACSHA256");
      case 2:
        return CryptoHelper.CreateHashAlgorithm("SHA384");
      case 9:
        return CryptoHelper.CreateKeyedHashAlgorithm("HMACSHA384");
      case 3:
        return CryptoHelper.CreateHashAlgorithm("SHA512");
      case 10:
        return CryptoHelper.CreateKeyedHashAlgorithm("HMACSHA512");
      case 4:
        return CryptoHelper.CreateHashAlgorithm("MD2");
      case 5:
        return CryptoHelper.CreateHashAlgorithm("MD4");
      case 6:
        return CryptoHelper.CreateHashAlgorithm("MD5");
      case 11:
        return CryptoHelper.CreateKeyedHashAlgorithm("HMACMD5");
      default:
        return CryptoHelper.CreateHashAlgorithm("SHA1");
    }
  }

  /// <summary>
  /// Configures one ECIES message. It rejects CNG and non-Weierstrass keys, needs the public key to
  /// encrypt and the private key to decrypt, picks the HMAC from macId 0-5, and stores the other
  /// settings for DeriveIesKeys. Block-cipher encryption derives keys right away; XOR mode
  /// (cipherId 2) defers that to EncryptXor, and decryption waits until the ephemeral point has
  /// been read.
  /// </summary>
  public void SetupIes(byte[] iv, int aesKeyBits, int macKeyBits, int cipherId,
      int kdfHashId, int macId, byte[] macSharedInfo, int kdfCounterStart,
      byte[] kdfSharedInfo, bool applyCofactor,
      bool forEncryption, bool useAltKdf) {

    if (_useCng) {
      throw new MailException("ECIES is not available in CNG.");
    }

    if (_key.IsWeierstrass() == false) {
      throw new MailException("ECIES is not supported for this algorithm.");
    }

    if (forEncryption && !_key.HasPublicKey()) {
      throw new MailException("ECC key not set.");
    }
    else if (!forEncryption && !_key.HasPrivateKey()) {
      throw new MailException("ECC key not set.");
    }

    _aesKeyBits = aesKeyBits;
    _macKeyBits = macKeyBits;
    _cipherId = cipherId;
    _kdfHashId = kdfHashId;
    _kdfCounterStart = kdfCounterStart;
    _iv = iv;
    _macSharedInfo = macSharedInfo;
    _kdfSharedInfo = kdfSharedInfo;
    _applyCofactor = applyCofactor;
    _ephemeralKey = null;
    _useAltKdf = useAltKdf;
    if (macId == 0) {
      _hmac = (HmacBase)CryptoHelper.CreateKeyedHashAlgorithm("HMACSHA1");
    }
    else if (macId == 1) {
      _hmac = (HmacBase)CryptoHelper.CreateKeyedHashAlgorithm("HMACSHA224");
    }
    else if (macId == 2) {
      _hmac = (HmacBase)CryptoHelper.CreateKeyedHashAlgorithm("HMACSHA256");
    }
    else if (macId == 3) {
      _hmac = (HmacBase)CryptoHelper.CreateKeyedHashAlgorithm("HMACSHA384");
    }
    else if (macId == 4) {
      _hmac = (HmacBase)CryptoHelper.CreateKeyedHashAlgorithm("HMACSHA512");
    }
    else if (macId == 5) {
      _hmac = (HmacBase)CryptoHelper.CreateKeyedHashAlgorithm("HMACRIPEMD160");
    }
    else {
      throw new MailException("Invalid HMAC algorithm.");
    }
    _hmac.Initialize();
    if (forEncryption) {
      // Only block-cipher modes generate here; XOR mode needs the message length for its key and
      // generates in EncryptXor.
      if (_cipherId != 2) {
        EcKeyData otherkey = EcKeyData.GenerateKey(_key.CurveId);
        // The ephemeral point is encoded uncompressed and kept in _ephemeralKey so
        // IesTransformEncrypt can put it before the first ciphertext bytes.
        _ephemeralKey = otherkey.EncodePoint(false);
        DeriveIesKeys(otherkey.PrivateKey, _key, _ephemeralKey, true, 0);
      }
    }
    else {
      EccCurveParameters curve = _key.GetCurve();
      // Expected length of the incoming point: one prefix byte plus two coordinates. For field
      // type 24577, each coordinate takes (bits + 7) >> 3 bytes, so a 256-bit prime gives 2 * 32 +
      // 1 = 65. The other branch uses (bits + 6) >> 3, so a 163-bit prime gives 2 * 21 + 1 = 43.
      if(curve.FieldType == 24577) {
        _ephemeralKeyLength = (((EccCurveParameters.GetBitLength(curve.Prime) + 7) >> 3) << 1) + 1;
      }
      else {
        _ephemeralKeyLength = (((EccCurveParameters.GetBitLength(curve.Prime) + 7 - 1) >> 3) << 1) + 1;
      }
    }
  }

  // Encrypts and authenticates
  public byte[] EncryptIes(byte[] plainText) {
    // One-shot encryption. XOR mode is handled separately; otherwise the whole plaintext passes
    // through IesTransformEncrypt and IesFinalizeEncrypt, giving the ephemeral point, then the
    // ciphertext, then the MAC.
    if (_cipherId == 2) {
      return EncryptXor(plainText);
    }
    
    byte[] ctArr = IesTransformEncrypt(plainText, 0, plainText.Length);
    byte[] rgbFinal = IesFinalizeEncrypt();

    return CodecUtilities.ConcatBytes(ctArr, rgbFinal);
  }

  // Verifies and decrypts
  public byte[] DecryptIes(byte[] cipherText) {

    // One-shot decryption. The whole input passes through IesTransformDecrypt, which holds back
    // the last block and the MAC, and IesFinalizeDecrypt checks the MAC before releasing them.
    if (_cipherId == 2) {
      return DecryptXor(cipherText);
    }

    byte[] ptArr = IesTransformDecrypt(cipherText, 0, cipherText.Length);

    byte[] rgbFinal = IesFinalizeDecrypt();

    if (rgbFinal == null || rgbFinal.Length == 0)
      return ptArr;

    return CodecUtilities.ConcatBytes(ptArr, rgbFinal);
  }
    
  /// <summary>
  /// Streams plaintext through the cipher in whole blocks. The first call after SetupIes puts the
  /// ephemeral point in front and clears it. Leftover bytes shorter than a block are saved in
  /// _pending and prepended on the next call. Each ciphertext run is fed into the HMAC, so the MAC
  /// covers ciphertext but not the ephemeral point.
  /// </summary>
  public byte[] IesTransformEncrypt(byte[] rgb, int ib, int cb) {
    if (cb == 0) 
      return EmptyBytes;
    bool flag = false;
    if (_cipherTransform == null)
      throw new MailException("ECIES not initialized.");
    if (_ephemeralKey != null) {
      flag = true;
    }
    int blockSizeBytes = CryptoHelper.GetInputBlockSize(_cipherTransform);
    int pendingLength = _pending == null ? 0 : _pending.Length;
    int dstIndex;

    // Example with 16-byte blocks and a 65-byte point: a first call with 40 bytes returns 65 + 32
    // = 97 bytes and keeps 8 pending. A following call with 10 bytes returns (10 + 8) / 16 * 16 =
    // 16 bytes and keeps 2.
    if (flag)
      dstIndex = _ephemeralKey.Length + (cb / blockSizeBytes) * blockSizeBytes;
    else
      dstIndex = (cb + pendingLength) / blockSizeBytes * blockSizeBytes;

    byte[] dst = new byte[dstIndex];
    int index = 0;
    if (flag)
    {
      Array.Copy(_ephemeralKey, 0, dst, index, _ephemeralKey.Length);
      index += _ephemeralKey.Length;
      _ephemeralKey = null;
    }

    byte[] src;
    if (pendingLength > 0) {
      int num1 = pendingLength + cb;
      byte[] numArray2 = new byte[num1];
      Array.Copy(_pending, 0, numArray2, 0, pendingLength);
      Array.Copy(rgb, ib, numArray2, pendingLength, cb);
      _pending = null;
      cb = num1;
      src = numArray2;
      ib = 0;
    }
    else
      src = rgb;
    // All whole blocks are passed in one TransformBlock call, so the loop normally runs once.
    // Cipher errors are rethrown as InvalidPaddingException with the same message.
    while (cb / blockSizeBytes > 0) {
      int num2;
      try {
        num2 = _cipherTransform.TransformBlock(src, ib, cb / blockSizeBytes * blockSizeBytes, dst, index);
      }
      catch (Exception ex) {
        throw new InvalidPaddingException(ex.Message);
      }
      _hmac.TransformBlock(dst, index, num2, dst, index);
      index += num2;
      ib += num2;
      cb -= num2;
    }
    if (cb > 0) {
      _pending = new byte[cb];
      Array.Copy(src, ib, _pending, 0, cb);
    }
    return dst;
  }

  // Closes
  public byte[] IesFinalizeEncrypt() {
    // Encrypts the pending bytes with padding, feeds that final block into the HMAC, appends the
    // MAC, and then drops the cipher, HMAC and pending state. The buffer holds one block plus the
    // MAC, e.g. 16 + 32 = 48 bytes for AES with HMAC-SHA256; with PKCS7, the fewer-than-a-block
    // pending bytes pad to exactly one block.
    int blockSizeBytes = CryptoHelper.GetInputBlockSize(_cipherTransform);
    int pendingLength = _pending == null ? 0 : _pending.Length;
    byte[] numArray1 = new byte[blockSizeBytes + CryptoHelper.GetHashSize(_hmac) / 8];
    int dstIndex = 0;
    if (_pending == null)
      _pending = EmptyBytes;
    byte[] numArray2;
    try {
      numArray2 = _cipherTransform.TransformFinalBlock(_pending, 0, pendingLength);
    }
    catch (Exception ex) {
      throw new InvalidPaddingException(ex.Message);
    }
    Array.Copy(numArray2, 0, numArray1, dstIndex, numArray2.Length);
    dstIndex += numArray2.Length;
    _hmac.TransformBlock(numArray2, 0, numArray2.Length, numArray2, 0);
    byte[] mac = ComputeMac(_hmac, _macSharedInfo, _includeEphemeralKey);
    Array.Copy(mac, 0, numArray1, dstIndex, mac.Length);
    _cipherTransform = null;
    _hmac = null;
    _pending = null;
    return numArray1;
  }
    
  // continue the operation between the two parties
  public byte[] IesTransformDecrypt(byte[] rgb, int ib, int cb) {
    // Streams ciphertext. Bytes are collected into _ephemeralKey until _ephemeralKeyLength of them
    // have arrived, over one call or several. Once complete, the first byte must be 4, the point
    // is decoded on the own curve, keys are derived, and XOR mode is refused. After that, only
    // whole blocks that are followed by another whole block plus the MAC are decrypted.
    if (cb == 0)
      return EmptyBytes;

    byte[] src;
    int srcIndex;
    int srcLength;
    if (_ephemeralKey == null || _ephemeralKey.Length < _ephemeralKeyLength) {
      int num1 = _ephemeralKey == null ? 0 : _ephemeralKey.Length;
      int length1 = Math.Min(cb, _ephemeralKeyLength - num1);
      byte[] numArray = new byte[length1 + num1];
      if (num1 > 0)
        Array.Copy(_ephemeralKey, 0, numArray, 0, num1);
      Array.Copy(rgb, ib, numArray, num1, length1);
      ib += length1;
      _ephemeralKey = numArray;
      if (_ephemeralKeyLength == _ephemeralKey.Length) {
        // A leading 4 marks an uncompressed point; anything else is rejected before decoding.
        if (_ephemeralKey[0] != 4)
          throw new MailException("Public key not found");

        if (_cipherId == 2) {
          throw new MailException("Stream mode is not supported for XOR.");
        }

        EcKeyData otherkey = new EcKeyData();
        otherkey.CurveId = _key.CurveId;
        otherkey.DecodePoint(_ephemeralKey);
        DeriveIesKeys(_key.PrivateKey, otherkey, _ephemeralKey, false, 0);
      }
      // Bytes after the point become the working input; if none remain, the call returns an empty
      // array.
      int length2 = cb - length1;
      if (length2 > 0) {
        _pending = new byte[length2];
        Array.Copy(rgb, ib, _pending, 0, length2);
        src = _pending;
        srcIndex = 0;
        srcLength = length2;
      }
      else
        return EmptyBytes;
    }
    else {
      int num2 = _pending == null ? 0 : _pending.Length;
      if (num2 > 0) {
        srcLength = num2 + cb;
        srcIndex = 0;
        src = new byte[srcLength];
        Array.Copy(_pending, 0, src, 0, num2);
        Array.Copy(rgb, ib, src, num2, cb);
      }
      else {
        src = rgb;
        srcIndex = ib;
        srcLength = cb;
      }
    }

    int macSize = CryptoHelper.GetHashSize(_hmac) / 8;
    byte[] dst = EmptyBytes;
    if (srcLength > macSize) {
      int available = srcLength - macSize;
      int blockSize = CryptoHelper.GetInputBlockSize(_cipherTransform);
      // One block is held back besides the MAC. With 16-byte blocks, a 32-byte MAC and 100 input
      // bytes, available is 68 and blocks is 68 / 16 - 1 = 3, so 48 bytes are decrypted and 52
      // stay pending.
      int blocks = available / blockSize - 1;
      if (blocks > 0) {
        dst = new byte[blocks * blockSize];
        int dstIndex = 0;
        // The HMAC absorbs ciphertext before it is decrypted, matching the encrypt side, which
        // MACs the output of encryption.
        _hmac.TransformBlock(src, srcIndex, dst.Length, src, srcIndex);
        while (blocks > 0) {
          int done;
          try {
            done = _cipherTransform.TransformBlock(src, srcIndex, dst.Length, dst, dstIndex);
          }
          catch (Exception ex) {
            throw new InvalidPaddingException(ex.Message);
          }
          dstIndex += done;
          srcIndex += dst.Length;
          srcLength -= dst.Length;
          available -= dst.Length;
          blocks = available / blockSize - 1;
        }
        Array.Resize(ref dst, dstIndex);
      }
    }
    _pending = new byte[srcLength];
    Array.Copy(src, srcIndex, _pending, 0, srcLength);
    return dst;
  }
    
  // finishes decryption and checks the mac
  public byte[] IesFinalizeDecrypt() {
    // Requires at least a MAC's worth of pending bytes. Everything before the last MAC-length
    // bytes is ciphertext and is MACed first. The computed MAC is compared with the trailing bytes
    // before the final decryption, so a mismatch throws before this call decrypts anything. If no
    // ciphertext remains, the result is an empty array.
    if (_hmac == null) {
      throw new InvalidPaddingException("Invalid cipher.");
    }
    int num1 = CryptoHelper.GetHashSize(_hmac) / 8;
    if (_pending == null || _pending.Length < num1) {
      throw new InvalidPaddingException("Invalid cipher.");
    }
    int num2 = _pending.Length - num1;
    byte[] dst = EmptyBytes;
    if (num2 > 0) {
      _hmac.TransformBlock(_pending, 0, num2, _pending, 0);
    }
    byte[] numArray = ComputeMac(_hmac, _macSharedInfo, _includeEphemeralKey);
    if (!MacEquals(numArray, 0, _pending, num2, numArray.Length)) {
      throw new InvalidPaddingException("Failed to decrypt.");
    }
    if (num2 > 0) {
      try {
        dst = _cipherTransform.TransformFinalBlock(_pending, 0, num2);
      }
      catch (Exception ex) {
        throw new InvalidPaddingException(ex.Message);
      }
    }
    return dst;
  }
    
  // derive cipher key
  private byte[] DeriveIesKeys(byte[] privateD, EcKeyData publicParameters,
      byte[] prepend, bool encrypt, int inputLength) {
    // Derives the symmetric keys. The digest comes from _kdfHashId 0-4. _cipherId 1 selects
    // 3DES-CBC with 192 bits, 0 selects AES-CBC with _aesKeyBits, and 2 selects no cipher, for
    // XOR. The MAC key length is _macKeyBits / 8, or else the HMAC output size. The cipher key
    // length is the cipher's key size, or inputLength for XOR.
    HashAlgorithm digest;
    if (_kdfHashId == 0) {
      digest = CryptoHelper.CreateHashAlgorithm("SHA1");
    }
    else if (_kdfHashId == 1) {
      digest = CryptoHelper.CreateHashAlgorithm("SHA224");
    }
    else if (_kdfHashId == 2) {
      digest = CryptoHelper.CreateHashAlgorithm("SHA256");
    }
    else if (_kdfHashId == 3) {
      digest = CryptoHelper.CreateHashAlgorithm("SHA384");
    }
    else if (_kdfHashId == 4) {
      digest = CryptoHelper.CreateHashAlgorithm("SHA512");
    }
    else {
      throw new MailException("Invalid hash algorithm.");
    }
    
    SymmetricAlgorithm sa;
    if (_cipherId == 1) {
      sa = CryptoHelper.CreateSymmetricAlgorithm("3DES");
      CryptoHelper.SetCipherMode(sa, CipherMode.CBC);
      CryptoHelper.SetKeySize(sa, 192);
    }
    else if (_cipherId == 0) {
      sa = CryptoHelper.CreateSymmetricAlgorithm("AES");
      CryptoHelper.SetCipherMode(sa, CipherMode.CBC);
      CryptoHelper.SetKeySize(sa, _aesKeyBits);
    }
    else if (_cipherId == 2) {
      sa = null;
    }
    else {
      throw new MailException("Unsupported encryption algorithm.");
    }

    int key_MAC_Size;
    if (_macKeyBits > 0)
      key_MAC_Size = _macKeyBits / 8;
    else
      key_MAC_Size = CryptoHelper.GetHashSize(_hmac) / 8;

    int keySize;
    if (_cipherId == 2)
      keySize = inputLength;
    else
      keySize = CryptoHelper.GetKeySize(sa) / 8;

    // The KDF input is the agreement value, prefixed with the ephemeral point when
    // _includeEphemeralKey is set, so both sides must agree on that flag.
    byte[] z = ComputeSharedSecret(privateD, publicParameters, _applyCofactor);
    byte[] shared;
    if (_includeEphemeralKey) {
      shared = new byte[prepend.Length + z.Length];
      Array.Copy(prepend, 0, shared, 0, prepend.Length);
      Array.Copy(z, 0, shared, prepend.Length, z.Length);
      z = shared;
    }

    // KDF output is cipher key plus MAC key: AES-256 with HMAC-SHA256 and _macKeyBits 0 asks for
    // 32 + 32 = 64 bytes.
    byte[] rgb;
    if(_useAltKdf) {
      rgb = KdfAlternate(z, _kdfSharedInfo, digest, keySize + key_MAC_Size, _kdfCounterStart);
    } 
    else {
      rgb = Kdf2(z, _kdfSharedInfo, digest, keySize + key_MAC_Size, _kdfCounterStart);
    }
    byte[] key = new byte[keySize];
    byte[] buf2 = new byte[key_MAC_Size];

    // The cipher key comes first and the MAC key second, except in XOR mode with the ephemeral
    // point included, where the MAC key comes first.
    if (_cipherId == 2) {
      if (_includeEphemeralKey) {
        Array.Copy(rgb, 0, buf2, 0, key_MAC_Size);
        Array.Copy(rgb, key_MAC_Size, key, 0, keySize);
      }
      else {
        Array.Copy(rgb, 0, key, 0, keySize);
        Array.Copy(rgb, keySize, buf2, 0, key_MAC_Size);
      }
    }
    else {
      Array.Copy(rgb, 0, key, 0, keySize);
      Array.Copy(rgb, keySize, buf2, 0, key_MAC_Size);
    }
    _hmac.SetKey(buf2);

    // Without a configured IV, a new IV array of one block length is used. Block ciphers get a
    // stored encryptor or decryptor and the method returns null; XOR mode returns the keystream
    // key to its caller.
    if (_cipherId != 2) { 
      byte[] iv;
      if (_iv != null && _iv.Length != 0)
        iv = _iv;
      else
        iv = new byte[CryptoHelper.GetBlockSize(sa) / 8];

      CryptoHelper.SetPaddingMode(sa, _padding);
      if (encrypt)
        _cipherTransform = sa.CreateEncryptor(key, iv);
      else
        _cipherTransform = sa.CreateDecryptor(key, iv);
      return null;
    }
    return key;
  }

  /// <summary>
  /// XOR-mode ECIES in one call. It creates a new ephemeral key pair and a keystream key as long as
  /// the message, and outputs the ephemeral point, the plaintext XOR key, and a MAC over the masked
  /// bytes. With a 65-byte point, 10 input bytes and HMAC-SHA1, the result is 65 + 10 + 20 = 95
  /// bytes. The ephemeral key and the IES state are cleared afterwards.
  /// </summary>
  private byte[] EncryptXor(byte[] cipherStream) {
    int inputLength = cipherStream.Length;
    EcKeyData otherkey = EcKeyData.GenerateKey(_key.CurveId);
    _ephemeralKey = otherkey.EncodePoint(false);
    _ephemeralKeyLength = _ephemeralKey.Length;
    byte[] key = DeriveIesKeys(otherkey.PrivateKey, _key, 
        _ephemeralKey, true, inputLength);

    int rgbMAC_length = CryptoHelper.GetHashSize(_hmac) / 8;
    byte[] obuf = new byte[_ephemeralKeyLength + inputLength + rgbMAC_length];
    int opos = 0;
    Array.Copy(_ephemeralKey, 0, obuf, opos, _ephemeralKeyLength);
    opos += _ephemeralKeyLength;

    for (int i = 0; i < inputLength; i++) {
      obuf[opos++] = (byte)((cipherStream[i] ^ key[i]) & 0xFF);
    }
    _hmac.TransformBlock(obuf, _ephemeralKeyLength, inputLength, obuf, _ephemeralKeyLength);

    byte[] rgbMAC = ComputeMac(_hmac, _macSharedInfo, _includeEphemeralKey);
    Array.Copy(rgbMAC, 0, obuf, opos, rgbMAC.Length);

    otherkey.Clear();
    _ephemeralKey = null;
    _cipherTransform = null;
    _hmac = null;
    return obuf;
  }

  /// <summary>
  /// Reverse of EncryptXor. The masked length is the input minus point and MAC, and a negative
  /// value throws. The first _ephemeralKeyLength bytes are decoded as the peer point, and the
  /// unmasked bytes are returned only if the MAC over the masked bytes matches.
  /// </summary>
  private byte[] DecryptXor(byte[] cipherStream) {
    int rgbMAC_length = CryptoHelper.GetHashSize(_hmac) / 8;
    int encrypted = cipherStream.Length - _ephemeralKeyLength - rgbMAC_length;
    if (encrypted < 0) {
      throw new MailException("Invalid cipher.");
    }

    _ephemeralKey = CodecUtilities.SliceBytes(cipherStream, 0, _ephemeralKeyLength);
    EcKeyData otherkey = new EcKeyData();
    otherkey.CurveId = _key.CurveId;
    otherkey.DecodePoint(_ephemeralKey);
    byte[] key = DeriveIesKeys(_key.PrivateKey, otherkey,
        _ephemeralKey, false, encrypted);

    byte[] opair = new byte[encrypted];

    for (int i = 0; i < encrypted; i++) {
      opair[i] = (byte)((key[i] ^ cipherStream[_ephemeralKeyLength + i]) & 0xFF);
    }
    _hmac.TransformBlock(cipherStream, _ephemeralKeyLength, encrypted, cipherStream, _ephemeralKeyLength);
    byte[] rgbMAC = ComputeMac(_hmac, _macSharedInfo, _includeEphemeralKey);
    if (!MacEquals(rgbMAC, 0, cipherStream, _ephemeralKeyLength + encrypted, rgbMAC_length)) {
      throw new InvalidPaddingException("Failed to decrypt.");
    }
    return opair;
  }

  /// <summary>
  /// EdDSA signing; both key parts must be present with equal lengths. In pure mode, either curve
  /// uses the prehash variant, so msg must be a 64-byte digest. Otherwise, Ed25519 uses the plain
  /// variant without a context and the context variant with one, while Ed448 passes the context,
  /// empty or not, to its single variant.
  /// </summary>
  public byte[] SignEd(byte[] msg) {
    if(_useCng) {
      throw new InvalidPaddingException("EdDSA is not available in CNG.");
    }
    if(_key.PrivateKey == null || _key.PublicKey == null || 
        _key.PrivateKey.Length != _key.PublicKey.Length) {
      throw new InvalidPaddingException("Bad key material.");
    }
    byte[] signature;
    if(_key.IsEd25519()) {
      signature = new byte[Ed25519SignatureLength];
      if(_pureMode) {
        SignEd25519Ph(msg, 0, msg.Length, true, _context, 
            _key.PublicKey, _key.PrivateKey, signature);
      }
      else if(_context == null || _context.Length == 0) {
        SignEd25519(msg, 0, msg.Length, _key.PublicKey,
            _key.PrivateKey, signature);
      }
      else {
        SignEd25519Ctx(msg, 0, msg.Length, _context,
            _key.PublicKey, _key.PrivateKey, signature);
      }
    }
    else if(_key.IsEd448()) {
      signature = new byte[Ed448SignatureLength];
      if(_pureMode) {
        SignEd448Ph(msg, 0, msg.Length, true, _context, 
            _key.PublicKey, _key.PrivateKey, signature);
      }
      else {
        SignEd448(msg, 0, msg.Length, _context,
            _key.PublicKey, _key.PrivateKey, signature);
      }
    }
    else {
      throw new InvalidPaddingException("Bad key material.");
    }
    return signature;
  }

  /// <summary>
  /// Returns false instead of throwing when the public key length differs from the field size or
  /// the signature length differs from the curve's fixed length. The variant is chosen as in
  /// SignEd.
  /// </summary>
  public bool VerifyEd(byte[] msg, byte[] signature) {
    if(_useCng) {
      throw new InvalidPaddingException("EdDSA is not available in CNG.");
    }
    if(_key.PublicKey == null || _key.PublicKey.Length != _key.GetFieldSize()) {
      // not valid
      return false;
    }
    if(_key.IsEd25519()) {
      if(signature.Length != Ed25519SignatureLength) {
          // not valid
        return false;
      }
      if(_pureMode) {
        return VerifyEd25519Ph(msg, 0, msg.Length, true, _context,
            _key.PublicKey, signature);
      }
      else if(_context == null || _context.Length == 0) {
        return VerifyEd25519(msg, 0, msg.Length,
            _key.PublicKey, signature);
      }
      else {
        return VerifyEd25519Ctx(msg, 0, msg.Length, _context,
            _key.PublicKey, signature);
      }
    }
    else if(_key.IsEd448()) {
      if(signature.Length != Ed448SignatureLength) {
        // not valid
        return false;
      }
      if(GetPureMode()) {
        return VerifyEd448Ph(msg, 0, msg.Length, true, _context,
            _key.PublicKey, signature);
      }
      else {
        return VerifyEd448(msg, 0, msg.Length, _context,
            _key.PublicKey, signature);
      }
    }
    // unknown key type, not valid
    return false;
  }

  // computes the mac over the shared info and its bit length
  private static byte[] ComputeMac(HmacBase hMac, byte[] header, bool addLength) {
    // Finishes the MAC. It feeds the shared info, then, when addLength is set, an 8-byte field
    // built from its length in bits (16 bytes give 128), or 8 zero bytes when there is no shared
    // info. Then it finalizes and reads the value.
    if (header != null && header.Length != 0) {
      hMac.TransformBlock(header, 0, header.Length, header, 0);
    }
    if (addLength) {
      byte[] t;
      if (header != null && header.Length != 0) {
        t = CodecUtilities.ToBytesWithLength(header.Length * 8L, 8);
      }
      else {
        t = new byte[8];
      }
      hMac.TransformBlock(t, 0, t.Length, t, 0);
    }
    hMac.TransformFinalBlock (EmptyBytes, 0, 0);
    return CryptoHelper.GetHashValue (hMac);
  }

  // compares two mac values in time independent of their content
  private static bool MacEquals(byte[] a, int aOffset, byte[] b, int bOffset, int length) {
    // Accumulates differences with OR over every byte and decides only at the end, so the loop
    // does the same work wherever a mismatch sits.
    int diff = 0;
    for (int i = 0; i < length; i++) {
      diff |= a[aOffset + i] ^ b[bOffset + i];
    }
    return diff == 0;
  }
    
  /// <summary>
  /// Counter-mode KDF: each block is hash(z, 4-byte counter, otherInfo), and the last block is
  /// truncated. The block count is ceil(length / digest size). counterStart 0 runs counters 0 to
  /// count-1; any other value runs 1 to count. With SHA-256 and length 40 there are 2 blocks, the
  /// second contributing 8 bytes.
  /// </summary>
  private static byte[] Kdf2(byte[] z, byte[] otherInfo,
      HashAlgorithm digest, int length, int counterStart)
  {
    // get number of bytes in digest
    int outputLength = CryptoHelper.GetHashSize(digest) / 8;
    int iterations = ((length - 1) / outputLength) + 1;
    int i;
    if(counterStart == 0) {
      i = 0;
      iterations--;
    }
    else {
      i = 1;
    }

    if (otherInfo == null) {
      otherInfo = EmptyBytes;
    }

    byte[] rgbOutput = new byte[length];
    int outOffset = 0;
    for(;i <= iterations; i++) {
      byte[] rgbCounter = CodecUtilities.EncodeIntFixed(i, 4);
      digest.Initialize();
      digest.TransformBlock(z, 0, z.Length, z, 0);
      digest.TransformBlock(rgbCounter, 0, rgbCounter.Length, rgbCounter, 0);
      digest.TransformFinalBlock(otherInfo, 0, otherInfo.Length);
      byte[] digestBytes = CryptoHelper.GetHashValue(digest);
      if(i == iterations) {
        Array.Copy(digestBytes, 0, rgbOutput, outOffset, length - outOffset);
      }
      else {
        Array.Copy(digestBytes, 0, rgbOutput, outOffset, outputLength);
      }
      outOffset += outputLength;
    }
    return rgbOutput;
  }

  /// <summary>
  /// Each block hashes z, then a 4-byte counter, then otherInfo, truncating the last block.
  /// counterStart 0 starts the counter at 0 and any other value at 1, with ceil(length / digest
  /// size) blocks either way.
  /// </summary>
  private static byte[] KdfAlternate(byte[] z, byte[] otherInfo,
      HashAlgorithm digest, int length, int counterStart)
  {
    // get number of bytes in digest
    int outputLength = CryptoHelper.GetHashSize(digest) / 8;
    int iterations = ((length - 1) / outputLength) + 1;
    int i;
    if(counterStart == 0) {
      i = 0;
      iterations--;
    }
    else {
      i = 1;
    }

    if (otherInfo == null) {
      otherInfo = EmptyBytes;
    }

    byte[] rgbOutput = new byte[length];
    int outOffset = 0;
    for(;i <= iterations; i++) {
      byte[] rgbCounter = CodecUtilities.EncodeIntFixed(i, 4);
      digest.Initialize();
      digest.TransformBlock(z, 0, z.Length, z, 0);
      digest.TransformBlock(rgbCounter, 0, rgbCounter.Length, rgbCounter, 0);
      digest.TransformFinalBlock(otherInfo, 0, otherInfo.Length);
      byte[] digestBytes = CryptoHelper.GetHashValue(digest);
      if(i == iterations) {
        Array.Copy(digestBytes, 0, rgbOutput, outOffset, length - outOffset);
      }
      else {
        Array.Copy(digestBytes, 0, rgbOutput, outOffset, outputLength);
      }
      outOffset += outputLength;
    }
    return rgbOutput;
  }

  /// <summary>
  /// Turns a DER r, s pair into raw r||s, with each part passed through PadToLength at the curve's
  /// field length. A signature that does not parse as DER is returned unchanged.
  /// </summary>
  protected static byte[] NormalizeSignatureParts(byte[] sig, int curveID) {
    // Convert a DER signature to raw r || s
    SignatureParts values = new SignatureParts();
    if(!CryptoHelper.TryParseDerIntegers(sig, values)) {
      return sig;
    }
    int keySize = EcKeyData.GetFieldLength(curveID);
    values.R = EcKeyData.PadToLength(values.R, keySize);
    values.S = EcKeyData.PadToLength(values.S, keySize);
    byte[] result = new byte[values.R.Length + values.S.Length];
    Array.Copy(values.R, 0, result, 0, values.R.Length);
    Array.Copy(values.S, 0, result, values.R.Length, values.S.Length);
    return result;
  }

  /// <summary>
  /// Encodes a raw r || s signature as a DER integer pair
  /// </summary>
  protected static byte[] SplitSignatureHalves(byte[] sig) {
    // Splits a raw signature into two equal halves and DER-encodes them; for an odd length, the
    // last byte falls outside both halves.
    byte[] rArray = new byte[sig.Length / 2];
    byte[] sArray = new byte[rArray.Length];
    Array.Copy(sig, 0, rArray, 0, rArray.Length);
    Array.Copy(sig, rArray.Length, sArray, 0, sArray.Length);
    return CryptoHelper.EncodeDerIntegerPair(rArray, sArray);
  }

  // Ed25519 signature without context
  private static void SignEd25519(byte[] m, int moff, int mlen, byte[] pk,
      byte[] sk, byte[] rgbSig) {
    // sk is the private key
    if(pk.Length != 32 || sk.Length != 32) {
      throw new InvalidPaddingException(ErrKeyLength);
    }
    if(rgbSig.Length < 64) {
      throw new InvalidPaddingException(ErrSignatureLength);
    }
    // Ed25519 signing. The SHA-512 of the 32-byte secret is clamped (low three bits cleared, top
    // bit cleared, next bit set) to give the scalar in h[0..31]. The nonce r is SHA-512 of
    // h[32..63] and the message, reduced, and R = rB fills the first 32 signature bytes. k is
    // SHA-512 of R, public key and message, and ComputeSignatureS writes S after R from k, h and
    // r.
    ScaledBlocks t = new ScaledBlocks();
    HashAlgorithm digest = CryptoHelper.CreateHashAlgorithm("SHA512");
    byte[] h = digest.ComputeHash(sk, 0, sk.Length);
    h[0] = (byte)(h[0] & 0xF8);
    h[31] = (byte)((h[31] & 0x3F) | 0x40);
    digest.Initialize();
    digest.TransformBlock(h, 32, 32, h, 32);
    digest.TransformFinalBlock(m, moff, mlen);
    byte[] r = CryptoHelper.GetHashValue(digest);
    Ed448Ops.ReduceScalar(r);
    Ed448Ops.ScalarMultiplyBase(ref t, r);
    Ed448Ops.EncodeScaledPoint(rgbSig, t);
    digest.Initialize();
    digest.TransformBlock(rgbSig, 0, 32, rgbSig, 0);
    digest.TransformBlock(pk, 0, 32, pk, 0);
    digest.TransformFinalBlock(m, moff, mlen);
    byte[] k = CryptoHelper.GetHashValue(digest);
    Ed448Ops.ReduceScalar(k);
    Ed448Ops.ComputeSignatureS(rgbSig, 32, k, h, r);
  }

  /// <summary>
  /// Creates a signature with context
  /// </summary>
  private static void SignEd25519Ctx(byte[] m, int moff, int mlen, byte[] c,
      byte[] pk, byte[] sk, byte[] rgbSig) {
    // Same as SignEd25519, except that both hashes start with the context prefix, the encoded
    // context length and the context, which must be 1 to 255 bytes.
    if(sk.Length != 32 || pk.Length != 32) {
      throw new InvalidPaddingException(ErrKeyLength);
    }
    if(c.Length == 0 || c.Length > 255) {
      throw new InvalidPaddingException(ErrContextLength);
    }
    if(rgbSig.Length < 64) {
      throw new InvalidPaddingException(ErrSignatureLength);
    }
    ScaledBlocks t = new ScaledBlocks();
    HashAlgorithm digest = CryptoHelper.CreateHashAlgorithm("SHA512");
    byte[] h = digest.ComputeHash(sk);
    h[0] = (byte)(h[0] & 0xF8);
    h[31] = (byte)((h[31] & 0x3F) | 0x40);
    digest.Initialize();

    // ctx
    digest.TransformBlock(Ed25519CtxPrefix, 0, Ed25519CtxPrefix.Length, Ed25519CtxPrefix, 0);

    // add input length to context
    byte[] t2 = CodecUtilities.EncodeIntMinimal(c.Length);
    digest.TransformBlock(t2, 0, t2.Length, t2, 0);
    
    // context
    digest.TransformBlock(c, 0, c.Length, c, 0);

    // h[32 to 64] is the nonce prefix
    digest.TransformBlock(h, 32, 32, h, 32);
    digest.TransformFinalBlock(m, moff, mlen);
    byte[] r = CryptoHelper.GetHashValue(digest);
    Ed448Ops.ReduceScalar(r);
    Ed448Ops.ScalarMultiplyBase(ref t, r);
    Ed448Ops.EncodeScaledPoint(rgbSig, t);
    digest.Initialize();
    digest.TransformBlock(Ed25519CtxPrefix, 0, Ed25519CtxPrefix.Length, Ed25519CtxPrefix, 0);
    digest.TransformBlock(t2, 0, t2.Length, t2, 0);
    digest.TransformBlock(c, 0, c.Length, c, 0);
    digest.TransformBlock(rgbSig, 0, 32, rgbSig, 0);
    digest.TransformBlock(pk, 0, 32, pk, 0);
    digest.TransformFinalBlock(m, moff, mlen);
    byte[] k = CryptoHelper.GetHashValue(digest);
    Ed448Ops.ReduceScalar(k);
    Ed448Ops.ComputeSignatureS(rgbSig, 32, k, h, r);
  }
    
  /// <summary>
  /// Prehash variant. The message is replaced by its SHA-512 digest, or taken as that 64-byte
  /// digest when isPrehashed is true. Both hashes use the Ph prefix, the context length and the
  /// context, which may be empty but not longer than 255 bytes.
  /// </summary>
  private static void SignEd25519Ph(byte[] msg, int moff, int mlen,
      bool isPrehashed, byte[] ctx, byte[] pk, byte[] sk, byte[] rgbSig) {
    if(sk.Length != 32 || pk.Length != 32) {
      throw new InvalidPaddingException(ErrKeyLength);
    }
    if(ctx.Length > 255) {
      throw new InvalidPaddingException(ErrContextLength);
    }
    if(rgbSig.Length < 64) {
      throw new InvalidPaddingException(ErrSignatureLength);
    }
    ScaledBlocks t = new ScaledBlocks();
    HashAlgorithm digest = CryptoHelper.CreateHashAlgorithm("SHA512");
    byte[] rgbHashedMsg;
    if(isPrehashed) {
      if(mlen != 64) {
        throw new InvalidPaddingException(ErrHashLength);
      }
      rgbHashedMsg = new byte[mlen];
      Array.Copy(msg, moff, rgbHashedMsg, 0, mlen);
    }
    else {
      rgbHashedMsg = digest.ComputeHash(msg, moff, mlen);
      digest.Initialize();
    }
    byte[] h = digest.ComputeHash(sk, 0, sk.Length);
    h[0] = (byte)(h[0] & 0xF8);
    h[31] = (byte)((h[31] & 0x3F) | 0x40);
    digest.Initialize();

    // ctx
    digest.TransformBlock(Ed25519PhPrefix, 0, Ed25519PhPrefix.Length, Ed25519PhPrefix, 0);
    
    // add input length to context
    byte[] t2 = CodecUtilities.EncodeIntMinimal(ctx.Length);
    digest.TransformBlock(t2, 0, t2.Length, t2, 0);

    // context
    digest.TransformBlock(ctx, 0, ctx.Length, ctx, 0);

    // h[32 to 64] is the nonce prefix
    digest.TransformBlock(h, 32, 32, h, 32);
    digest.TransformFinalBlock(rgbHashedMsg, 0, rgbHashedMsg.Length);
    byte[] r = CryptoHelper.GetHashValue(digest);
    Ed448Ops.ReduceScalar(r);
    Ed448Ops.ScalarMultiplyBase(ref t, r);
    Ed448Ops.EncodeScaledPoint(rgbSig, t);
    digest.Initialize();
    digest.TransformBlock(Ed25519PhPrefix, 0, Ed25519PhPrefix.Length, Ed25519PhPrefix, 0);
    digest.TransformBlock(t2, 0, t2.Length, t2, 0);
    digest.TransformBlock(ctx, 0, ctx.Length, ctx, 0);
    digest.TransformBlock(rgbSig, 0, 32, rgbSig, 0);
    digest.TransformBlock(pk, 0, 32, pk, 0);
    digest.TransformFinalBlock(rgbHashedMsg, 0, rgbHashedMsg.Length);
    byte[] k = CryptoHelper.GetHashValue(digest);
    Ed448Ops.ReduceScalar(k);
    Ed448Ops.ComputeSignatureS(rgbSig, 32, k, h, r);
  }

  /// <summary>
  /// Ed25519 verification. It rejects signatures whose last byte has any of its top three bits set
  /// and public keys that do not decode. It recomputes k from R, public key and message, lets
  /// DoubleScalarMultiply combine k, A and S into a point, and accepts when that point's encoding
  /// equals R. Wrong key or signature lengths throw rather than return false.
  /// </summary>
  private static bool VerifyEd25519(byte[] m, int moff, int mlen, byte[] pk, byte[] sig) {
    if (pk.Length != 32) {
      throw new InvalidPaddingException(ErrPublicKeyLength);
    }
    if(sig.Length != 64) {
      throw new InvalidPaddingException(ErrSignatureLength);
    }
    ScaledBlocks A = new ScaledBlocks();
    BlockTriple R = new BlockTriple();
    
    HashAlgorithm digest = CryptoHelper.CreateHashAlgorithm("SHA512");
    if ((sig[63] & 0xE0) != 0 || !Ed448Ops.TryDecodeScaledPoint(ref A, pk)) {
      return false;
    }
    byte[] R1 = new byte[32];
    Array.Copy(sig, 32, R1, 0, 32);
    digest.TransformBlock(sig, 0, 32, sig, 0);
    digest.TransformBlock(pk, 0, 32, pk, 0);
    digest.TransformFinalBlock(m, moff, mlen);
    byte[] t = CryptoHelper.GetHashValue(digest);
    Ed448Ops.ReduceScalar(t);
    Ed448Ops.DoubleScalarMultiply(ref R, t, A, R1);
    
    byte[] R2 = new byte[32];
    Ed448Ops.EncodeBlockTriple(R2, R);
    for(int i = 0; i < 32; i++) {
      if(R2[i] != sig[i]) {
        // not equal
        return false;
      }
    }
    return true;
  }

  /// <summary>
  /// Context variant of VerifyEd25519: the k hash is preceded by the context prefix, the context
  /// length and a 1-255 byte context, matching SignEd25519Ctx.
  /// </summary>
  private static bool VerifyEd25519Ctx(byte[] m, int moff, int mlen, byte[] c,
      byte[] pk, byte[] sig) {
    if (pk.Length != 32) {
      throw new InvalidPaddingException(ErrPublicKeyLength);
    }
    if(sig.Length != 64) {
      throw new InvalidPaddingException(ErrSignatureLength);
    }
    if(c.Length == 0 || c.Length > 255) {
      throw new InvalidPaddingException(ErrContextLength);
    }
    ScaledBlocks A = new ScaledBlocks();
    BlockTriple R = new BlockTriple();
    
    HashAlgorithm digest = CryptoHelper.CreateHashAlgorithm("SHA512");
    if ((sig[63] & 0xE0) != 0 || !Ed448Ops.TryDecodeScaledPoint(ref A, pk)) {
      return false;
    }
    byte[] R1 = new byte[32];
    Array.Copy(sig, 32, R1, 0, 32);

    // ctx length
    byte[] t2 = CodecUtilities.EncodeIntMinimal(c.Length);

    // constants
    digest.TransformBlock(Ed25519CtxPrefix, 0, Ed25519CtxPrefix.Length, Ed25519CtxPrefix, 0);

    digest.TransformBlock(t2, 0, t2.Length, t2, 0);

    // context
    digest.TransformBlock(c, 0, c.Length, c, 0);
    
    digest.TransformBlock(sig, 0, 32, sig, 0);
    digest.TransformBlock(pk, 0, 32, pk, 0);
    digest.TransformFinalBlock(m, moff, mlen);
    byte[] t = CryptoHelper.GetHashValue(digest);
    Ed448Ops.ReduceScalar(t);
    Ed448Ops.DoubleScalarMultiply(ref R, t, A, R1);
    byte[] R2 = new byte[32];
    Ed448Ops.EncodeBlockTriple(R2, R);
    for(int i = 0; i < 32; i++) {
      if(R2[i] != sig[i]) {
        // not equal
        return false;
      }
    }
    return true;
  }

  /// <summary>
  /// Prehash variant matching SignEd25519Ph. The message digest is computed, or checked to be 64
  /// bytes, only after the signature and key have passed their format checks.
  /// </summary>
  private static bool VerifyEd25519Ph(byte[] m, int moff, int mlen, bool isPrehashed,
      byte[] ctx, byte[] pk, byte[] sig) {
    if (pk.Length != 32) {
      throw new InvalidPaddingException(ErrPublicKeyLength);
    }
    if(sig.Length != 64) {
      throw new InvalidPaddingException(ErrSignatureLength);
    }
    if(ctx.Length > 255) {
      throw new InvalidPaddingException(ErrContextLength);
    }
    ScaledBlocks A = new ScaledBlocks();
    BlockTriple R = new BlockTriple();
    
    if ((sig[63] & 0xE0) != 0 || !Ed448Ops.TryDecodeScaledPoint(ref A, pk)) {
      return false;
    }
    HashAlgorithm digest = CryptoHelper.CreateHashAlgorithm("SHA512");
    byte[] rgbHashedMsg;
    if(isPrehashed) {
      if(mlen != 64) {
        throw new InvalidPaddingException(ErrHashLength);
      }
      rgbHashedMsg = new byte[mlen];
      Array.Copy(m, moff, rgbHashedMsg, 0, mlen);
    }
    else {
      rgbHashedMsg = digest.ComputeHash(m, moff, mlen);
      digest.Initialize();
    }

    byte[] R1 = new byte[32];
    Array.Copy(sig, 32, R1, 0, 32);

    // ctx length
    byte[] t2 = CodecUtilities.EncodeIntMinimal(ctx.Length);

    // constants
    digest.TransformBlock(Ed25519PhPrefix, 0, Ed25519PhPrefix.Length, Ed25519PhPrefix, 0);
    
    digest.TransformBlock(t2, 0, t2.Length, t2, 0);

    // context
    digest.TransformBlock(ctx, 0, ctx.Length, ctx, 0);
    
    digest.TransformBlock(sig, 0, 32, sig, 0);
    digest.TransformBlock(pk, 0, 32, pk, 0);
    digest.TransformFinalBlock(rgbHashedMsg, 0, rgbHashedMsg.Length);
    byte[] t = CryptoHelper.GetHashValue(digest);
    Ed448Ops.ReduceScalar(t);
    Ed448Ops.DoubleScalarMultiply(ref R, t, A, R1);
    
    byte[] R2 = new byte[32];
    Ed448Ops.EncodeBlockTriple(R2, R);
    for(int i = 0; i < 32; i++) {
      if(R2[i] != sig[i]) {
        // not equal
        return false;
      }
    }
    return true;
  }

  /// <summary>
  /// Creates an Ed448 signature with context
  /// </summary>
  private static void SignEd448(byte[] m, int moff, int mlen, byte[] ctx,
      byte[] pk, byte[] sk, byte[] rgbSig) {
    // Ed448 signing with a 57-byte key. The sponge hash of the secret is clamped (low two bits of
    // byte 0 cleared, top bit of byte 55 set) and decoded to the private scalar. The nonce comes
    // from hashing prefix, context length, context, the second hash half and the message. R fills
    // bytes 0-56, S bytes 57-112, and byte 113 is zero.
    if(sk.Length != 57 || pk.Length != 57) {
      throw new InvalidPaddingException(ErrKeyLength);
    }
    if(ctx.Length > 255) {
      throw new InvalidPaddingException(ErrContextLength);
    }
    if(rgbSig.Length != Ed448SignatureLength) {
      throw new InvalidPaddingException(ErrSignatureLength);
    }
    WordQuintet point = new WordQuintet();
    StandardRateSponge digest = new StandardRateSponge();
    // 912 output bits are 114 bytes, which covers the 57-byte scalar half and the 57-byte nonce
    // half read below.
    digest.SetOutputBits(912);
    byte[] rgbHash = digest.ComputeHash(sk, 0, 57);

    rgbHash[0] = (byte)(rgbHash[0] & 0xFC);
    rgbHash[55] = (byte)(rgbHash[55] | 0x80);

    uint[] prvDK = new uint[14];
    Ed448Ops.DecodeScalar(ref prvDK, rgbHash);

    digest.Initialize();
    digest.SetOutputBits(912);
    digest.TransformBlock(Ed448Prefix, 0, Ed448Prefix.Length, Ed448Prefix, 0);
    byte[] t2 = CodecUtilities.EncodeIntMinimal(ctx.Length);
    digest.TransformBlock(t2, 0, t2.Length, t2, 0);
    digest.TransformBlock(ctx, 0, ctx.Length, ctx, 0);
    digest.TransformBlock(rgbHash, 57, 57, rgbHash, 57);
    digest.TransformFinalBlock(m, moff, mlen);
    byte[] t = CryptoHelper.GetHashValue(digest);

    uint[] tQ = new uint[14];
    Ed448Ops.ReduceWideScalar(ref tQ, t, t.Length);
    Ed448Ops.MultiplyBasePoint(point, tQ);
    Ed448Ops.EncodePoint(rgbSig, point);

    digest.Initialize();
    digest.SetOutputBits(912);
    digest.TransformBlock(Ed448Prefix, 0, Ed448Prefix.Length, Ed448Prefix, 0);
    digest.TransformBlock(t2, 0, t2.Length, t2, 0);  
    digest.TransformBlock(ctx, 0, ctx.Length, ctx, 0);
    digest.TransformBlock(rgbSig, 0, 57, rgbSig, 0);
    digest.TransformBlock(pk, 0, 57, pk, 0);
    digest.TransformFinalBlock(m, moff, mlen);
    byte[] t1 = CryptoHelper.GetHashValue(digest);

    uint[] tK = new uint[14];
    Ed448Ops.ReduceWideScalar(ref tK, t1, t1.Length);
    // MultiplyAddScalar combines the nonce scalar held in tQ with k and the private scalar,
    // leaving the S value in tQ for encoding.
    Ed448Ops.MultiplyAddScalar(ref tQ, 14, tK, 14, prvDK, 14, -1);

    byte[] t0 = new byte[56];
    Ed448Ops.EncodeScalar(ref t0, tQ, 56);
    Array.Copy(t0, 0, rgbSig, 57, 56);
    rgbSig[113] = 0x00;
  }

  /// <summary>
  /// Creates an Ed448 signature with context and prehash
  /// </summary>
  private static void SignEd448Ph(byte[] m, int moff, int mlen, bool isPrehashed,
      byte[] ctx, byte[] pk, byte[] sk, byte[] rgbSig) {
    // Prehash variant of SignEd448. The message is a 64-byte value supplied when isPrehashed is
    // true, otherwise a 512-bit sponge hash of the message. The sponge is re-initialised to 912
    // bits before the secret is hashed, and the rest follows SignEd448 with the Ph prefix.
    if(sk.Length != 57 || pk.Length != 57) {
      throw new InvalidPaddingException(ErrKeyLength);
    }
    if(ctx.Length > 255) {
      throw new InvalidPaddingException(ErrContextLength);
    }
    if(rgbSig.Length != Ed448SignatureLength) {
      throw new InvalidPaddingException(ErrSignatureLength);
    }
    WordQuintet point = new WordQuintet();
    StandardRateSponge digest = new StandardRateSponge();
    byte[] rgbHashedMsg;
    if(isPrehashed) {
      if(mlen != 64) {
        throw new InvalidPaddingException(ErrHashLength);
      }
      rgbHashedMsg = new byte[mlen];
      Array.Copy(m, moff, rgbHashedMsg, 0, mlen);
    }
    else {
      digest.SetOutputBits(512);
      rgbHashedMsg = digest.ComputeHash(m, moff, mlen);
    }

    digest.Initialize();
    digest.SetOutputBits(912);
    byte[] rgbHash0 = digest.ComputeHash(sk, 0, 57);
    rgbHash0[0] = (byte)(rgbHash0[0] & 0xFC);
    rgbHash0[55] = (byte)(rgbHash0[55] | 0x80);
    uint[] prvKakeyValue = new uint[14];
    Ed448Ops.DecodeScalar(ref prvKakeyValue, rgbHash0);

    digest.Initialize();
    digest.SetOutputBits(912);
    digest.TransformBlock(Ed448PhPrefix, 0, Ed448PhPrefix.Length, Ed448PhPrefix, 0);
    byte[] t2 = CodecUtilities.EncodeIntMinimal(ctx.Length);
    digest.TransformBlock(t2, 0, t2.Length, t2, 0);
    digest.TransformBlock(ctx, 0, ctx.Length, ctx, 0);
    digest.TransformBlock(rgbHash0, 57, 57, rgbHash0, 57);
    digest.TransformFinalBlock(rgbHashedMsg, 0, rgbHashedMsg.Length);
    byte[] t = CryptoHelper.GetHashValue(digest);

    uint[] pnKakeyValue = new uint[14];
    Ed448Ops.ReduceWideScalar(ref pnKakeyValue, t, t.Length);
    Ed448Ops.MultiplyBasePoint(point, pnKakeyValue);
    Ed448Ops.EncodePoint(rgbSig, point);

    digest.Initialize();
    digest.SetOutputBits(912);
    digest.TransformBlock(Ed448PhPrefix, 0, Ed448PhPrefix.Length, Ed448PhPrefix, 0);
    digest.TransformBlock(t2, 0, t2.Length, t2, 0);
    digest.TransformBlock(ctx, 0, ctx.Length, ctx, 0);
    digest.TransformBlock(rgbSig, 0, 57, rgbSig, 0);
    digest.TransformBlock(pk, 0, 57, pk, 0);
    digest.TransformFinalBlock(rgbHashedMsg, 0, rgbHashedMsg.Length);
    byte[] t1 = CryptoHelper.GetHashValue(digest);
    
    uint[] pbKeyValue = new uint[14];
    Ed448Ops.ReduceWideScalar(ref pbKeyValue, t1, t1.Length);
    Ed448Ops.MultiplyAddScalar(ref pnKakeyValue, 14, pbKeyValue, 14, prvKakeyValue, 14, -1);
    
    byte[] t0 = new byte[56];
    Ed448Ops.EncodeScalar(ref t0, pnKakeyValue, 56);
    Array.Copy(t0, 0, rgbSig, 57, 56);
    rgbSig[113] = 0x00;
  }

  /// <summary>
  /// Ed448 verification. The last signature byte must be zero, both the public key and R must
  /// decode, and S must decode to an in-range scalar. k is the reduced 114-byte hash of prefix,
  /// context, R, public key and message. The check [S]B == R + [k]A is made after both sides are
  /// doubled once.
  /// </summary>
  private static bool VerifyEd448(byte[] m, int moff, int mlen, byte[] c,
      byte[] pk, byte[] sig) {
    if(pk.Length != 57) {
      throw new InvalidPaddingException(ErrPublicKeyLength);
    }
    if(sig.Length != Ed448SignatureLength) {
      throw new InvalidPaddingException(ErrSignatureLength);
    }
    if(c.Length > 255) {
      throw new InvalidPaddingException(ErrContextLength);
    }
    WordFiveSet hKey = new WordFiveSet();
    WordFiveSet hE = new WordFiveSet();
    WordFiveSet dd = new WordFiveSet();
    TripleWithWord e = new TripleWithWord();
    WordQuintet xKey = new WordQuintet();
    WordQuintet pWB = new WordQuintet();
    
    if (sig[113] != 0 || !Ed448Ops.TryDecodePoint(ref xKey, pk) ||
      !Ed448Ops.TryDecodePoint(ref pWB, sig)) {
      // Could not read the key or not 0x00
      return false;
    }

    uint[] tQ;
    byte[] rgbH1 = new byte[57];
    tQ = new uint[14];
    Array.Copy(sig, 57, rgbH1, 0, 57);
    if (Ed448Ops.DecodeScalar(ref tQ, rgbH1) == (uint)0) {
      // S is out of range
      return false;
    }

    StandardRateSponge digest = new StandardRateSponge();
    digest.SetOutputBits(912);
    digest.TransformBlock(Ed448Prefix, 0, Ed448Prefix.Length, Ed448Prefix, 0);
    
    byte[] t2 = CodecUtilities.EncodeIntMinimal(c.Length);
    digest.TransformBlock(t2, 0, t2.Length, t2, 0);
    digest.TransformBlock(c, 0, c.Length, c, 0);
    
    digest.TransformBlock(sig, 0, 57, sig, 0);
    digest.TransformBlock(pk, 0, 57, pk, 0);
    digest.TransformFinalBlock(m, moff, mlen);
    byte[] rgbHash = CryptoHelper.GetHashValue(digest);
    
    uint[] KHInt = new uint[14];
    Ed448Ops.ReduceWideScalar(ref KHInt, rgbHash, rgbHash.Length);

    //
    // Verification: [S]B == R + [k]A
    //
    Ed448Ops.ScalarMultiplyBaseCached(ref dd, tQ, 448);
    Ed448Ops.ToCached(ref hKey, xKey);
    Ed448Ops.ScalarMultiplyCached(ref hKey, KHInt);
    Ed448Ops.ToCached(ref hE, pWB);
    Ed448Ops.PrecomputeFromCached(ref e, hE);
    Ed448Ops.AddPrecompEntry(ref hKey, e);
    Ed448Ops.DoubleCached(dd);
    Ed448Ops.DoubleCached(hKey);
    return Ed448Ops.CachedPointsEqual(hKey, dd);
  }

  /// <summary>
  /// Prehash variant of VerifyEd448. It hashes the 64-byte message digest, either given or computed
  /// with a 512-bit sponge output, with the Ph prefix.
  /// </summary>
  private static bool VerifyEd448Ph(byte[] m, int moff, int mlen, bool isPrehashed,
      byte[] ctx, byte[] pk, byte[] sig) {
    if(pk.Length != 57) {
      throw new InvalidPaddingException(ErrPublicKeyLength);
    }
    if(sig.Length != Ed448SignatureLength) {
      throw new InvalidPaddingException(ErrSignatureLength);
    }
    if(ctx.Length > 255) {
      throw new InvalidPaddingException(ErrContextLength);
    }
    WordFiveSet hKey = new WordFiveSet();
    WordFiveSet hE = new WordFiveSet();
    WordFiveSet dd = new WordFiveSet();
    TripleWithWord e = new TripleWithWord();
    WordQuintet xKey = new WordQuintet();
    WordQuintet pWB = new WordQuintet();
    
    if (sig[113] != 0 || !Ed448Ops.TryDecodePoint(ref xKey, pk) ||
      !Ed448Ops.TryDecodePoint(ref pWB, sig)) {
      // Could not read the key or not 0x00
      return false;
    }
    uint[] tQ;
    byte[] rgbH1 = new byte[57];
    tQ = new uint[14];
    Array.Copy(sig, 57, rgbH1, 0, 57);
    if (Ed448Ops.DecodeScalar(ref tQ, rgbH1) == (uint)0) {
      // S is out of range
      return false;
    }

    StandardRateSponge digest = new StandardRateSponge();
    byte[] rgbHashedMsg;
    if(isPrehashed) {
      if(mlen != 64) {
        throw new InvalidPaddingException(ErrHashLength);
      }
      rgbHashedMsg = new byte[mlen];
      Array.Copy(m, moff, rgbHashedMsg, 0, mlen);
    }
    else {
      digest.SetOutputBits(512);
      rgbHashedMsg = digest.ComputeHash(m, moff, mlen);
    }

    digest.Initialize();
    digest.SetOutputBits(912);
    digest.TransformBlock(Ed448PhPrefix, 0, Ed448PhPrefix.Length, Ed448PhPrefix, 0);
    
    byte[] t2 = CodecUtilities.EncodeIntMinimal(ctx.Length);
    digest.TransformBlock(t2, 0, t2.Length, t2, 0);
    digest.TransformBlock(ctx, 0, ctx.Length, ctx, 0);
    
    digest.TransformBlock(sig, 0, 57, sig, 0);
    digest.TransformBlock(pk, 0, 57, pk, 0);
    digest.TransformFinalBlock(rgbHashedMsg, 0, rgbHashedMsg.Length);
    byte[] rgbHash = CryptoHelper.GetHashValue(digest);
    
    uint[] pnKakeyValue = new uint[14];
    Ed448Ops.ReduceWideScalar(ref pnKakeyValue, rgbHash, rgbHash.Length);

    //
    // Verification: [S]B == R + [k]A
    //
    Ed448Ops.ScalarMultiplyBaseCached(ref dd, tQ, 448);
    Ed448Ops.ToCached(ref hKey, xKey);
    Ed448Ops.ScalarMultiplyCached(ref hKey, pnKakeyValue);
    Ed448Ops.ToCached(ref hE, pWB);
    Ed448Ops.PrecomputeFromCached(ref e, hE);
    Ed448Ops.AddPrecompEntry(ref hKey, e);
    Ed448Ops.DoubleCached(dd);
    Ed448Ops.DoubleCached(hKey);
    return Ed448Ops.CachedPointsEqual(hKey, dd);
  }

  /// <summary>
  /// Layout passed by reference to NCryptDeriveKey: version, buffer count and a pointer to the
  /// entry array. C# structs default to sequential layout, so the field order must not change.
  /// </summary>
  internal struct CngBufferDesc
  {
    public Int32 Version; // Structure version
    public Int32 BufferCount; // Number of buffers
    public IntPtr Buffers; // Pointer to the array of buffers
  }

  /// <summary>
  /// One parameter buffer: byte length, CNG buffer type code, and a pointer to unmanaged data that
  /// the building method allocates and frees.
  /// </summary>
  internal struct CngBufferEntry
  {
    public Int32 Size; // Length of buffer, in bytes
    public Int32 BufferType; // Buffer type
    public IntPtr Buffer; // Pointer to a buffer
  }
}
}
