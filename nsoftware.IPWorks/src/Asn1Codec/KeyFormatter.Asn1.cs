/*
 * Converts keys, distinguished names and times between ASN.1 or PEM encodings and .NET forms. The
 * static constructor builds the PEM and SSH-key regular expressions and fills OidNameMap.
 * ParseDistinguishedName and FormatRdnSequence use that map in opposite directions to translate
 * between short attribute names and dotted OIDs. Certificate key objects go through the
 * Export*Parameters methods into Build*Parameters, which merge public and private parts into
 * RSAParameters, DSAParameters or EcKeyData; RSA and DSA results can then be written as XML.
 * Password-based PEM and OpenSSH decryption derive a key, choose an IV and run the cipher under a
 * shared lock, while EncryptPemWithAlgorithm and WrapEncryptedPem produce matching encrypted PEM
 * output.
 */
using System;
using System.Collections;
using System.IO;

namespace Asn1Codec
{
  internal partial class KeyFormatter
  {
		#region Constants

    #region Tags and formats

		public const int MaxTagNumber = 99;

		public const int TagEndOfContents = 0;

		public const int TagBoolean = 1;

		public const int TagInteger = 2;

		public const int TagBitString = 3;

		public const int TagOctetString = 4;

		public const int TagNull = 5;

		public const int TagObjectIdentifier = 6;

		public const int TagObjectDescriptor = 7;

		public const int TagExternal = 8;

		public const int TagReal = 9;

		public const int TagEnumerated = 10;

		public const int P7bBinaryFormat = 11;

		public const int KeyBitsOffset = 12;

		public const int SshPublicKeyFormat = 13;

		public const int PpkBinaryFormat = 14;

		public const int LowNibbleMask = 15;

		public const int BlockSize = 16;

		public const int TagSet = 17;

		public const int JwkBinaryFormat = 18;

		public const int JwkBase64Format = 19;

		public const int Sha1Length = 20;

		public const int BcfksBase64Format = 21;

		public const int SecurityKeyFormat = 22;

		public const int TagUtcTime = 23;

		#endregion
		#region Key usage

		public const int NoValue = -1;

		public const int Unspecified = 0;

		public const int OneValue = 1;

		public const int TwoValue = 2;

		public const int ThreeValue = 3;

		public const int FourValue = 4;

		public const int AllBits = 0xff;

		/// <summary>
		/// Index-aligned with KeyUsageNames, highest bit first: index 0 pairs 128 with "Digital
		/// Signatures" and index 7 pairs 1 with "Encryption Only".
		/// </summary>
		public static int[] KeyUsageBits = new int[]{
			128, 64, 32, 16, 8, 4, 2, 1
		};

		/// <summary>
		/// Same order as KeyUsageBits; both arrays must keep eight entries in matching positions.
		/// </summary>
		public static string[] KeyUsageNames = new string[]{
			"Digital Signatures", "Key Authentication", "Key Encryption", "Data Encryption", "Key Agreement", "Certificate Signing", "Key Signing", "Encryption Only"
		};

		#endregion
		#region Patterns

		public const int FlagOff = 0;

		public const int FlagOn = 1;

		/// <summary>
		/// Assigned in the static constructor because back-reference numbers are spliced into the
		/// text there; that comment lists the capture groups.
		/// </summary>
		public static string PemBlockPattern;
		public const int AlgorithmCode0 = 0;

		public const int AlgorithmCode1 = 1;

		public const int AlgorithmCode2 = 2;

		public const int AlgorithmCode3 = 3;

		public const int AlgorithmCode4 = 4;

		public const int AlgorithmCode5 = 5;

		public const int AlgorithmCode6 = 6;

		public const int AlgorithmCode7 = 7;

		public const int AlgorithmCode8 = 8;

		public const int AlgorithmCode9 = 9;

		public const int AlgorithmCode10 = 10;

		public const string LineBreakPattern = "(?:\\r\\n|\\r|\\n)";

		public const string OptionalLineBreaksPattern = "(?:[\\r\\n|\\r|\\n]*)";

		public const string LineBreaksPattern = "(?:[\\r\\n|\\r|\\n]+)";

		public const string SpaceOrTabPattern = "[ \\t]";

		/// <summary>
		/// One run of Base64 characters followed by up to two '=' pad characters; PemBlockPattern
		/// repeats this run once per body line.
		/// </summary>
		public const string Base64BodyPattern = "[a-zA-Z0-9+/]+={0,2}";

		/// <summary>
		/// Assigned in the static constructor. Group 1 captures the full key-type name, group 5 the
		/// ECDSA curve digits, group 6 the Base64 key blob, and group 7 the optional comment after
		/// a space.
		/// </summary>
		public static string SshPublicKeyPattern;
		public static string DecodeErrorMessage = "Error decoding key: The specified password is not correct.";

		public const string EcdsaP256KeyType = "ecdsa-sha2-nistp256";

		public const string EcdsaP384KeyType = "ecdsa-sha2-nistp384";

		public const string EcdsaP521KeyType = "ecdsa-sha2-nistp521";

		public const string RsaKeyType = "ssh-rsa";

		public const string DsaKeyType = "ssh-dss";

		public const string Ed25519KeyType = "ssh-ed25519";

		public const string Ed448KeyType = "ssh-ed448";

		public static PatternMatcher PemBlockRegex;

		public static PatternMatcher SshKeyRegex;

		#endregion
		#region Oid names

		/// <summary>
		/// Maps dotted OID strings to the short names used in distinguished-name text.
		/// FormatRdnSequence reads the map forward and ReverseLookupOid scans it backward, so each
		/// short name must stay unique for the reverse scan to give one answer.
		/// </summary>
		protected internal static Hashtable OidNameMap = new Hashtable();

		#endregion
		#region Counter

		public static int Counter;

		#endregion
		#region Certificate bundles

		/// <summary>
		/// Semicolon-separated list of candidate CA bundle file paths.
		/// </summary>
		public const string CaBundlePaths = "/etc/ssl/ca-bundle.pem;/etc/pki/tls/certs/ca-bundle.crt;/etc/ssl/certs/ca-certificates.crt;/etc/pki/tls/cacert.pem";

		#endregion

    #endregion

    /// <summary>
    /// Shared by DecryptPemWithAlgorithm and DecryptOpenSshPrivateKey, so only one decryptor is
    /// created and run at a time across both methods and all threads.
    /// </summary>
    private static object DecryptLock = new object();

    private const int PrivateCodeZero = 0;

    private const int PrivateCodeOne = 1;

    private const int PrivateCodeTwo = 2;

    private const int PrivateCodeThree = 3;

    private const int PrivateCodeFour = 4;

    private const int PrivateCodeFive = 5;

    private const int FinalParseState = 100;

    static KeyFormatter()
    {
      // The concatenation places the numbers 2 and 3 after backslashes, which forms
      // back-references \2 and \3. The END line must therefore repeat the dash run (group 2) and
      // the label (group 3) of the BEGIN line. Group 1 is the BEGIN line, group 6 the optional
      // prefix before PRIVATE/PUBLIC, and group 7 PRIVATE or PUBLIC. Group 8 holds "Name: value"
      // header lines, where a backslash continues a header onto the next line. Group 9 holds the
      // Base64 body lines and group 10 the END line. UnwrapPrivateKeyEnvelope depends on group 9
      // being the body.
      PemBlockPattern =
        string.Concat(
            new object[]{
"((-{4,5})[ \\t]?BEGIN ((((?:(.+) )?(PRIVATE|PUBLIC)) KEY)|CERTIFICATE)[ \\t]?\\", 2, ")(?:[\\r\\n|\\r|\\n]*)((?:.*:(?:[ \\t](?:[^\\\\\\r\\n]*(?:\\\\(?:\\r\\n|\\r|\\n)?)?)*)?(?:\\r\\n|\\r|\\n))*)(?:[\\r\\n|\\r|\\n]*)((?:[a-zA-Z0-9+/]+={0,2}(?:[\\r\\n|\\r|\\n]+))+)(\\", 2, "[ \\t]?END \\", 3, "[ \\t]?\\", 2, ")(?:[\\r\\n|\\r|\\n]*)"
            }
        );
      PemBlockRegex = new PatternMatcher(PemBlockPattern, 6);
      SshPublicKeyPattern = "((ssh-(rsa|dsa|dss|ed25519|ed448))|(ecdsa-sha2-nistp(256|384|521))) ([a-zA-Z0-9+/]+={0,2})(?: (.*))?";
      SshKeyRegex = new PatternMatcher(SshPublicKeyPattern, 6);

      // Replaces the map made by the field initializer. Only the seventeen short names added here
      // can be turned back into OIDs by ParseDistinguishedName; any other name is stored as
      // written.
      OidNameMap = new Hashtable();
      SystemUtil.SetDictionaryValue(OidNameMap, "1.2.840.113549.1.9.1", "E");
      SystemUtil.SetDictionaryValue(OidNameMap, "2.5.4.3", "CN");
      SystemUtil.SetDictionaryValue(OidNameMap, "2.5.4.6", "C");
      SystemUtil.SetDictionaryValue(OidNameMap, "2.5.4.7", "L");
      SystemUtil.SetDictionaryValue(OidNameMap, "2.5.4.8", "S");
      SystemUtil.SetDictionaryValue(OidNameMap, "2.5.4.9", "STREET");
      SystemUtil.SetDictionaryValue(OidNameMap, "2.5.4.10", "O");
      SystemUtil.SetDictionaryValue(OidNameMap, "2.5.4.11", "OU");
      SystemUtil.SetDictionaryValue(OidNameMap, "2.5.4.12", "T");
      SystemUtil.SetDictionaryValue(OidNameMap, "2.5.4.17", "PostalCode");
      SystemUtil.SetDictionaryValue(OidNameMap, "2.5.4.20", "Phone");
      SystemUtil.SetDictionaryValue(OidNameMap, "2.5.4.4", "SN");
      SystemUtil.SetDictionaryValue(OidNameMap, "2.5.4.42", "G");
      SystemUtil.SetDictionaryValue(OidNameMap, "2.5.4.43", "I");
      SystemUtil.SetDictionaryValue(OidNameMap, "0.9.2342.19200300.100.1.25", "DC");
      SystemUtil.SetDictionaryValue(OidNameMap, "0.9.2342.19200300.100.1.1", "UID");
      SystemUtil.SetDictionaryValue(OidNameMap, "2.5.4.5", "SERIALNUMBER");
    }

    /// <summary>
    /// Tag 24 selects the four-digit-year formats below: 10, 12 or 14 digits, optional fractional
    /// seconds and an optional trailing Z. Any other tag is handled as a two-digit-year string.
    /// </summary>
    public static DateTime ParseAsn1Time(int tag, string text)
    {
      if (tag == 24)
      {
        string[] formats
                    = new string[]{
            "yyyyMMddHH",
            "yyyyMMddHHmm",
            "yyyyMMddHHmmss",
            "yyyyMMddHHmmss.fff",
            "yyyyMMddHHZ",
            "yyyyMMddHHmmZ",
            "yyyyMMddHHmmssZ",
            "yyyyMMddHHmmss.ffZ",
            "yyyyMMddHHmmss.fffZ"
        };
        return DateTimeHelper.ParseDateWithFormats(text, formats, true);
      }
      else
      {
        // Two-digit years below 50 are widened to the 2000s, so "490630120000Z" becomes
        // "20490630120000Z". Years 50 to 99 pass unchanged, and DateTimeHelper.ParseDate decides
        // their century. This matches the 2050 cut-off in EncodeAsn1Time.
        if (CodecUtilities.ParseTrimmedInt(CodecUtilities.SubstringRange(text, 0, 2)) < 50)
        {
          text = "20" + text;
        }
        return DateTimeHelper.ParseDate(text);
      }
    }
    public static string LookupOidName(string oid)
    {
      return (string)SystemUtil.GetDictionaryValue(OidNameMap, oid);
    }

    /// <summary>
    /// quoted means the value carries enclosing quote characters. They are cut off first so that
    /// they are not counted as a '"' needing escape. A leading or trailing space also makes the
    /// value need escaping.
    /// </summary>
    public static bool NeedsDnEscaping(string value, bool quoted)
    {
      if (quoted)
      {
        value = CodecUtilities.SubstringRange(value, 1, value.Length - 1);
      }
      return value.Contains(",")
        || value.Contains("+")
        || value.Contains("=")
        || value.Contains("#")
        || value.Contains("<")
        || value.Contains(">")
        || value.Contains("\"")
        || value.StartsWith(" ", StringComparison.Ordinal)
        || value.EndsWith(" ", StringComparison.Ordinal);
    }

    /// <summary>
    /// Splits text such as "CN=Test, O=Org" into one RelativeDistinguishedName per attribute. A '+'
    /// is kept as an ordinary value character, so each RDN holds exactly one attribute. Names are
    /// read up to '=' with every space dropped. Values are read up to an unquoted ',' with spaces
    /// kept, and commas inside double quotes stay part of the value.
    /// </summary>
    public static DistinguishedName ParseDistinguishedName(string text)
    {
      DistinguishedName result = new DistinguishedName();
      Support.TextBuilder name = new Support.TextBuilder();
      Support.TextBuilder value = new Support.TextBuilder();
      bool readingName = true;
      bool inQuotes = false;
      bool complete = false;
      for (int index = 0; index < text.Length; index++)
      {
        char c = text[index];
        if (readingName)
        {
          if (c == '=')
          {
            readingName = false;
          }
          else
          {
            if (c != ' ')
            {
              name.Append(c);
            }
          }
          // The name phase skips everything below, including the last-character check. Text that
          // ends inside a name is therefore discarded: "O=Org,CN" yields only O, and "CN=" or "CN"
          // yields nothing.
          continue;
        }
        if (inQuotes)
        {
          if (c == '"')
          {
            inQuotes = false;
            value.Append(c);
          }
          else
          {
            value.Append(c);
          }
        }
        else
        {
          // Quote characters are kept in the value; the enclosing pair is removed only once the
          // attribute is complete.
          if (c == '"')
          {
            inQuotes = true;
            value.Append(c);
          }
          else
          {
            // An unquoted comma ends the attribute. The space that usually follows it is dropped
            // because the name phase ignores spaces.
            if (c == ',')
            {
              readingName = true;
              complete = true;
            }
            else
            {
              value.Append(c);
            }
          }
        }
        // The final character also completes the attribute, so "CN=Test" yields one entry without
        // a trailing comma. An empty string yields an empty DistinguishedName.
        if (index == text.Length - 1)
        {
          complete = true;
        }
        if (complete)
        {
          AttributeTypeAndValue attribute = new AttributeTypeAndValue();
          string oid = ReverseLookupOid(name.GetText());
          string attributeValue = value.GetText();
          attribute.AttributeType.Oid = oid;
          attribute.AttributeValue.TypeTag = GetStringTagForOid(oid);
          // Quotes are stripped only when the inner text needs escaping. "\"A, B\"" is stored as
          // A, B, with any \" turned into a plain quote, while "\"Plain\"" keeps its quotes in the
          // stored bytes.
          if (attributeValue.StartsWith("\"", StringComparison.Ordinal) && attributeValue.EndsWith("\"", StringComparison.Ordinal) && NeedsDnEscaping(attributeValue, true))
          {
            attributeValue = CodecUtilities.SubstringRange(attributeValue, 1, attributeValue.Length - 1);
            if (attributeValue.Contains("\\\""))
            {
              attributeValue = attributeValue.Replace("\\\"", "\"");
            }
          }
          // The value text is stored through EncodeLatin1Bytes, whatever tag GetStringTagForOid
          // picked.
          attribute.AttributeValue.Bytes = CodecUtilities.EncodeLatin1Bytes(attributeValue);
          RelativeDistinguishedName rdn = new RelativeDistinguishedName();
          rdn.Add(attribute);
          result.Add(rdn);
          // Resets the flag and both builders so the next attribute starts empty.
          complete = false;
          name = new Support.TextBuilder();
          value = new Support.TextBuilder();
        }
      }
      return result;
    }

    public static string FormatDistinguishedName(DistinguishedName name)
    {
      return FormatRdnSequence(name, false);
    }

    public static string FormatDistinguishedNameBytes(byte[] data, bool hexUnknown)
    {
      DistinguishedName name = new DistinguishedName();
      name.Decode(data);
      return FormatRdnSequence(name, hexUnknown);
    }

    public static string FormatRdnSequence(DistinguishedName name, bool hexUnknown)
    {
      Support.ObjectList rdns = name.Elements;
      string result = "";
      for (int i = 0; i < rdns.Count(); i++)
      {
        Support.ObjectList attributes = ((RelativeDistinguishedName)rdns.GetItem(i)).Elements;
        string rdnText = "";
        for (int j = 0; j < attributes.Count(); j++)
        {
          AttributeTypeAndValue attribute = (AttributeTypeAndValue)attributes.GetItem(j);
          string type = attribute.AttributeType.Oid;
          string value = "";
          bool known = false;
          if (LookupOidName(type) != null)
          {
            type = LookupOidName(type);
            known = true;
          }
          if (!known && hexUnknown)
          {
            // With hexUnknown, an unknown attribute is written as "#" plus the text of
            // GetEncoded().Bytes, not its decoded string.
            value = "#" + CodecUtilities.EncodeBytesToLatin1Text(attribute.AttributeValue.GetEncoded().Bytes);
          }
          else
          {
            value = DecodeAttributeValue(attribute.AttributeValue);
          }
          // A value containing a comma is quoted so that ParseDistinguishedName will not split it:
          // O with value A, B prints as O="A, B". A value that already begins or ends with a quote
          // is left as it is.
          if (value.IndexOf(",", StringComparison.Ordinal) >= 0
            && !value.StartsWith("\"", StringComparison.Ordinal)
            && !value.EndsWith("\"", StringComparison.Ordinal))
          {
            value = "\"" + value + "\"";
          }
          rdnText
            = rdnText + ((rdnText.Length > 0) ? " " : "") + type + "=" + value;
        }
        result = result + ((result.Length > 0) ? ", " : "") + rdnText;
      }
      return result;
    }

    /// <summary>
    /// The decoding depends on the tag. Tag 30 is read as UTF-16BE, tag 12 (the KeyBitsOffset
    /// constant) as UTF-8 with null characters trimmed, and every other tag as plain UTF-8.
    /// </summary>
    private static string DecodeAttributeValue(Asn1Encoder value)
    {
      if (value.TypeTag == 30)
      {
        return CodecUtilities.DecodeBytesCharsetChecked(value.Bytes, "UTF-16BE");
      }
      else
      {
        if (value.TypeTag == KeyBitsOffset)
        {
          return CodecUtilities.DecodeUtf8TrimNull(value.Bytes);
        }
        return CodecUtilities.DecodeUtf8Bytes(value.Bytes);
      }
    }

    /// <summary>
    /// Scans OidNameMap linearly for a short name that matches case-insensitively, so "cn" and "CN"
    /// both give 2.5.4.3. With no match the name itself is returned, and the caller uses it as the
    /// OID.
    /// </summary>
    private static string ReverseLookupOid(string name)
    {
      IEnumerator keys = SystemUtil.GetDictionaryKeyEnumerator(OidNameMap);
      while (keys.MoveNext())
      {
        string oid = (string)keys.Current;
        string shortName = (string)SystemUtil.GetDictionaryValue(OidNameMap, oid);
        if (CodecUtilities.EqualsIgnoreCase(name, shortName))
        {
          return oid;
        }
      }
      return name;
    }

    /// <summary>
    /// Returns the tag stored with a parsed attribute value: SecurityKeyFormat (22) for the four
    /// OIDs listed and JwkBase64Format (19) for every other OID. Here the constants serve only as
    /// their numeric values.
    /// </summary>
    private static int GetStringTagForOid(string oid)
    {
      if (oid.Equals("1.2.840.113549.1.9.1") || oid.Equals("0.9.2342.19200300.100.1.25") || oid.Equals("0.9.2342.19200300.100.1.3") || oid.Equals("1.2.840.113549.1.9.2"))
      {
        return SecurityKeyFormat;
      }
      return JwkBase64Format;
    }

    /// <summary>
    /// tag is an output slot. The chosen tag is written to tag[0], so callers must pass an array of
    /// at least one element. Both strings use the DateTime fields as given, in invariant format,
    /// with a literal Z appended.
    /// </summary>
    public static string EncodeAsn1Time(DateTime time, int[] tag)
    {
      string utcTime
                = time.ToString("yyMMddHHmmss", System.Globalization.DateTimeFormatInfo.InvariantInfo) + "Z";
      string generalizedTime
                = time.ToString("yyyyMMddHHmmss", System.Globalization.DateTimeFormatInfo.InvariantInfo) + "Z";
      // Years up to 2049 use the two-digit form tagged TagUtcTime (23), so 2030-01-02 03:04:05
      // becomes "300102030405Z". From 2050 on, the four-digit form tagged 24 is used, as in
      // "20500102030405Z". ParseAsn1Time widens years below 50 back to 20xx, so the two methods
      // pair up.
      if (time.Year < 2050)
      {
        tag[0] = TagUtcTime;
        return utcTime;
      }
      else
      {
        tag[0] = 24;
        return generalizedTime;
      }
    }
    public static object ExportRsaParameters(Certificate2 certificate)
    {
      return ExportRsaParametersOptional(certificate, false);
    }
    /// <summary>
    /// publicOnly skips fetching the private key object. The public key is dropped when the
    /// certificate's private key blob is empty, and the private key is dropped when HasPrivateKey
    /// is false. BuildRsaParameters returns null when both end up null.
    /// </summary>
    public static object ExportRsaParametersOptional(Certificate2 certificate, bool publicOnly)
    {
      IProviderHolder privateKey = publicOnly ? null : (IProviderHolder)certificate.GetPrivateKeyObject();
      ICompositeSession publicKey = (ICompositeSession)certificate.GetKeyObject();
      if (certificate.GetPrivateKeyBlob().Length <= 0)
      {
        publicKey = null;
      }
      if (!certificate.HasPrivateKey())
      {
        privateKey = null;
      }
      return BuildRsaParameters(privateKey, publicKey);
    }

    /// <summary>
    /// The private key is applied after the public key, so its modulus replaces the public one. An
    /// ICompositeProvider key also fills Exponent and the CRT values P, Q, DP, DQ and InverseQ. Any
    /// other private key leaves those fields as the public key set them, or unset.
    /// </summary>
    public static object BuildRsaParameters(IProviderHolder privateKey, ICompositeSession publicKey)
    {
      if (privateKey == null && publicKey == null)
      {
        return null;
      }
      System.Security.Cryptography.RSAParameters parameters;
      parameters = new System.Security.Cryptography.RSAParameters();
      if (publicKey != null)
      {
        parameters.Modulus = GetKeyBytes(publicKey.GetKey());
        parameters.Exponent = GetKeyBytes(publicKey.GetCore());
      }
      if (privateKey != null)
      {
        parameters.Modulus = GetKeyBytes(privateKey.GetKey());
        parameters.D = GetKeyBytes(privateKey.GetProvider());
        if (privateKey is ICompositeProvider)
        {
          ICompositeProvider crtKey = (ICompositeProvider)privateKey;
          parameters.Exponent = GetKeyBytes(crtKey.GetKeyStore());
          parameters.P = GetKeyBytes(crtKey.GetCertStore());
          parameters.Q = GetKeyBytes(crtKey.GetSigner());
          parameters.DP = GetKeyBytes(crtKey.GetEncryptor());
          parameters.DQ = GetKeyBytes(crtKey.GetDecryptor());
          parameters.InverseQ = GetKeyBytes(crtKey.GetHasher());
        }
      }
      return parameters;
    }

    public static object ExportDsaParameters(Certificate2 certificate)
    {
      IProviderAggregate privateKey = (IProviderAggregate)certificate.GetPrivateKeyObject();
      IExtendedProviderHost publicKey = (IExtendedProviderHost)certificate.GetKeyObject();
      if (certificate.GetPrivateKeyBlob().Length <= 0)
      {
        publicKey = null;
      }
      if (!certificate.HasPrivateKey())
      {
        privateKey = null;
      }
      return BuildDsaParameters(privateKey, publicKey);
    }

    /// <summary>
    /// The public key supplies Y and the private key supplies X. The domain values P, Q and G come
    /// from the private key when one is given, otherwise from the public key. They stay unset when
    /// the chosen key returns no domain object.
    /// </summary>
    public static object BuildDsaParameters(IProviderAggregate privateKey, IExtendedProviderHost publicKey)
    {
      if (privateKey == null && publicKey == null)
      {
        return null;
      }
      System.Security.Cryptography.DSAParameters parameters;
      parameters = new System.Security.Cryptography.DSAParameters();
      IProviderSource domain = null;
      if (publicKey != null)
      {
        parameters.Y = GetKeyBytes(publicKey.GetMainProvider());
        domain = publicKey.GetProviders();
      }
      if (privateKey != null)
      {
        parameters.X = GetKeyBytes(privateKey.GetHandle());
        domain = privateKey.GetProviders();
      }
      if (domain != null)
      {
        parameters.P = GetKeyBytes(domain.GetPrimary());
        parameters.G = GetKeyBytes(domain.GetFallback());
        parameters.Q = GetKeyBytes(domain.GetSecondary());
      }
      return parameters;
    }
    public static object ExportEcParameters(Certificate2 certificate)
    {
      ISecureSession privateKey = (ISecureSession)certificate.GetPrivateKeyObject();
      ICertificateStoreProvider publicKey = (ICertificateStoreProvider)certificate.GetKeyObject();
      if (certificate.GetPrivateKeyBlob().Length <= 0)
      {
        publicKey = null;
      }
      if (!certificate.HasPrivateKey())
      {
        privateKey = null;
      }
      return BuildEcParameters(privateKey, publicKey);
    }

    /// <summary>
    /// The curve comes from the private key's domain first, and from the public key only when no
    /// private key is given. The private scalar and the affine X and Y are all padded with
    /// PadToLength to that curve's field length. A domain that CurveHelper cannot identify (-1)
    /// raises error 280.
    /// </summary>
    public static object BuildEcParameters(ISecureSession privateKey, ICertificateStoreProvider publicKey)
    {
      if (privateKey == null && publicKey == null)
      {
        return null;
      }
      EcKeyData keyData = new EcKeyData();
      EcDomainParameters domain = null;
      int curve = -1;
      if (privateKey != null)
      {
        domain = privateKey.GetConnection();
        curve = CurveHelper.GetCurveId(domain);
        keyData.PrivateKey = EcKeyData.PadToLength(GetKeyBytes(privateKey.GetSession()), EcKeyData.GetFieldLength(curve));
      }
      if (publicKey != null)
      {
        domain = publicKey.GetConnection();
        if (curve == -1)
        {
          curve = CurveHelper.GetCurveId(domain);
        }
        keyData.X = EcKeyData.PadToLength(GetKeyBytes(publicKey.GetStore().GetAffineX()), EcKeyData.GetFieldLength(curve));
        keyData.Y = EcKeyData.PadToLength(GetKeyBytes(publicKey.GetStore().GetAffineY()), EcKeyData.GetFieldLength(curve));
      }
      if (domain != null)
      {
        if (curve == -1)
        {
          throw new MailException(280, "Error decoding key: Unsupported EC algorithm.");
        }
        keyData.CurveId = curve;
      }
      return keyData;
    }
    public static object ExportEdParameters(Certificate2 certificate)
    {
      EdPrivateKey privateKey = (EdPrivateKey)certificate.GetPrivateKeyObject();
      EdKey2 publicKey = (EdKey2)certificate.GetKeyObject();
      if (certificate.GetPrivateKeyBlob().Length <= 0)
      {
        publicKey = null;
      }
      if (!certificate.HasPrivateKey())
      {
        privateKey = null;
      }
      return BuildEdParameters(privateKey, publicKey);
    }

    /// <summary>
    /// Merges Edwards keys the same way as BuildEcParameters. The private key's curve wins, and the
    /// raw key bytes are copied without padding. Since at least one key is non-null here, a curve
    /// id of -1 always ends in error 280.
    /// </summary>
    public static object BuildEdParameters(EdPrivateKey privateKey, EdKey2 publicKey)
    {
      if (privateKey == null && publicKey == null)
      {
        return null;
      }
      EcKeyData keyData = new EcKeyData();
      EcCurveParameters curveParameters = null;
      int curve = -1;
      if (privateKey != null)
      {
        curveParameters = privateKey.GetCurveParameters();
        curve = curveParameters.GetCurveId();
        keyData.PrivateKey = privateKey.GetPrivateKeyBytes();
      }
      if (publicKey != null)
      {
        curveParameters = publicKey.GetCurveParameters();
        if (curve == -1)
        {
          curve = curveParameters.GetCurveId();
        }
        keyData.RawPublicKey = publicKey.GetPublicKeyBytes();
      }
      if (curve == -1)
      {
        throw new MailException(280, "Error decoding key: Unsupported EdDSA algorithm.");
      }
      keyData.CurveId = curve;
      return keyData;
    }

    /// <summary>
    /// Only key type 1 (RSA XML) and key type 2 (DSA XML) are exported. A null certificate, any
    /// other key type or missing key material yields an empty string.
    /// </summary>
    public static string ToXmlKeyString(Certificate2 certificate, bool includePrivate)
    {
      if (certificate == null)
      {
        return "";
      }
      if (certificate.GetKeyType() == 1)
      {
        // Private values may be loaded here even when includePrivate is false; RsaToXml decides
        // which values are written.
        object rsaParameters = ExportRsaParameters(certificate);
        if (rsaParameters == null)
        {
          return "";
        }
        return RsaToXml((System.Security.Cryptography.RSAParameters)rsaParameters, includePrivate);
      }
      else
      {
        if (certificate.GetKeyType() == 2)
        {
          object dsaParameters = ExportDsaParameters(certificate);
          if (dsaParameters == null)
          {
            return "";
          }
          return DsaToXml((System.Security.Cryptography.DSAParameters)dsaParameters, includePrivate);
        }
      }
      return "";
    }

    /// <summary>
    /// Normalizes the parameters, then writes Modulus and Exponent, followed by P, Q, DP, DQ,
    /// InverseQ and D with includePrivate. WriteXmlElement skips null or empty fields, so a
    /// public-only key gives just Modulus and Exponent even with includePrivate set.
    /// </summary>
    public static string RsaToXml(System.Security.Cryptography.RSAParameters parameters, bool includePrivate)
    {
      Support.TextBuilder xml = new Support.TextBuilder();
      CryptoHelper.NormalizeRsaParameters(ref parameters);
      xml.Append("<RSAKeyValue>");
      WriteXmlElement(xml, "Modulus", parameters.Modulus);
      WriteXmlElement(xml, "Exponent", parameters.Exponent);
      if (includePrivate)
      {
        WriteXmlElement(xml, "P", parameters.P);
        WriteXmlElement(xml, "Q", parameters.Q);
        WriteXmlElement(xml, "DP", parameters.DP);
        WriteXmlElement(xml, "DQ", parameters.DQ);
        WriteXmlElement(xml, "InverseQ", parameters.InverseQ);
        WriteXmlElement(xml, "D", parameters.D);
      }
      xml.Append("</RSAKeyValue>");
      return xml.GetText();
    }

    /// <summary>
    /// Normalizes the parameters, then writes P, Q, G, Y and J, and adds X only with
    /// includePrivate. An absent value produces no element, not an empty one.
    /// </summary>
    public static string DsaToXml(System.Security.Cryptography.DSAParameters parameters, bool includePrivate)
    {
      CryptoHelper.NormalizeDsaParameters(ref parameters);
      Support.TextBuilder xml = new Support.TextBuilder();
      xml.Append("<DSAKeyValue>");
      WriteXmlElement(xml, "P", parameters.P);
      WriteXmlElement(xml, "Q", parameters.Q);
      WriteXmlElement(xml, "G", parameters.G);
      WriteXmlElement(xml, "Y", parameters.Y);
      WriteXmlElement(xml, "J", parameters.J);
      if (includePrivate)
      {
        WriteXmlElement(xml, "X", parameters.X);
      }
      xml.Append("</DSAKeyValue>");
      return xml.GetText();
    }

    /// <summary>
    /// Writes &lt;name&gt;text&lt;/name&gt;, where the text is EncodeBase64Option(value, false)
    /// read back as Latin-1. A null or zero-length value writes nothing.
    /// </summary>
    private static void WriteXmlElement(Support.TextBuilder xml, string elementName, byte[] value)
    {
      if (value != null && value.Length != 0)
      {
        xml.Append("<" + elementName + ">");
        xml.Append(CodecUtilities.DecodeLatin1Bytes(CodecUtilities.EncodeBase64Option(value, false)));
        xml.Append("</" + elementName + ">");
      }
    }

    /// <summary>
    /// A null number maps to a null array, which WriteXmlElement then skips.
    /// </summary>
    private static byte[] GetKeyBytes(BigNumber number)
    {
      if (number == null)
      {
        return null;
      }
      return number.ToByteArray();
    }

    /// <summary>
    /// Reads a whole file into an array sized from FilePath.Length. An open failure raises 303, and
    /// a read failure or short read raises 305. An empty file gives an empty array because the
    /// first Read asks for zero bytes and returns 0.
    /// </summary>
    public static byte[] ReadAllFileBytes(string path)
    {
      Support.FileReadStream stream = null;
      byte[] buffer;
      int read;
      int total;
      try
      {
        stream = new Support.FileReadStream(path);
      }
      catch (IOException)
      {
        string message = "Could not open file (" + path + ").";
        throw new MailException(303, message);
      }
      Support.FilePath file = new Support.FilePath(path);
      // The size is taken once. Bytes added to the file after this point are not read, and a file
      // that shrinks ends in the unexpected-EOF error below.
      buffer = new byte[(int)file.Length];
      read = 0;
      total = 0;
      try
      {
        // Read is evaluated before the total check. Once total reaches the buffer length, one more
        // Read with a zero count returns 0 and ends the loop.
        while ((read = stream.Read(buffer, total, buffer.Length - total)) > 0 && total < buffer.Length)
        {
          total += read;
        }
      }
      catch (IOException)
      {
        throw new MailException(305, "Could not read file contents (" + path + ").");
      }
      finally
      {
        // Close errors are swallowed so they cannot replace a read error from the try block or
        // fail a read that succeeded.
        try
        {
          stream.Close();
        }
        catch (IOException)
        {
        }
      }
      if (total < buffer.Length)
      {
        string message = "Could not read file contents: Reached unexpected EOF (" + path + ").";
        throw new MailException(305, message);
      }
      return buffer;
    }

    /// <summary>
    /// Null or empty data returns an empty string without hashing. A failure while creating the
    /// algorithm or hashing, such as an unknown hashName, is swallowed and leaves hash empty. The
    /// result is then whatever TransformBytesSegment yields for zero bytes, not an exception.
    /// </summary>
    public static string ComputeHashHex(string hashName, byte[] data)
    {
      if (data == null || data.Length == 0)
      {
        return "";
      }
      byte[] hash = EmptyBytes.Empty;
      try
      {
        hash = CryptoHelper.CreateHashAlgorithm(hashName).ComputeHash(data);
      }
      catch (Exception)
      {
      }
      return CodecUtilities.DecodeUtf8Bytes(CodecUtilities.TransformBytesSegment(8, hash, 0, hash.Length));
    }

    /// <summary>
    /// Decodes the bytes as Latin-1 and searches for a PEM block. With no match the input is
    /// returned unchanged. Otherwise group 9, the body lines between the headers and the END line,
    /// is re-encoded and passed through EnsureSignedPrefix.
    /// </summary>
    protected internal static byte[] UnwrapPrivateKeyEnvelope(byte[] data)
    {
      MatchCursor match = PemBlockRegex.FindMatches(CodecUtilities.DecodeLatin1Bytes(data));
      if (!match.HasAnyMatch())
      {
        return data;
      }
      return EnsureSignedPrefix(CodecUtilities.EncodeLatin1Bytes(match.GetGroupValue(9)));
    }

    /// <summary>
    /// Data in which ContainsHighBytes finds nothing is passed through TransformBytes with argument
    /// 1; data it flags is returned unchanged.
    /// </summary>
    public static byte[] EnsureSignedPrefix(byte[] data)
    {
      if (!CodecUtilities.ContainsHighBytes(data))
      {
        data = CodecUtilities.TransformBytes(1, data);
      }
      return data;
    }

    /// <summary>
    /// Passes no hash name, zero iterations and no explicit IV. DecryptPemWithAlgorithm therefore
    /// derives the key with HmacComputer and takes the IV from zeroIv or the salt.
    /// </summary>
    public static byte[] DecryptPem(byte[] data, string password, string algorithm, byte[] salt, bool zeroIv)
    {
      return DecryptPemWithAlgorithm(data, password, algorithm, salt, zeroIv, null, 0, null);
    }

    /// <summary>
    /// A null algorithm or "none" (any case) returns data unchanged. DES-EDE3-CBC, 3des-cbc and
    /// DES-EDE3-CFB (exact case) select 3DES with a 24-byte key. AES-128-CBC and AES-256-CBC (any
    /// case) select AES with 16- or 32-byte keys. DES-CBC and RC2-CBC derive 16 bytes that are
    /// split into key and IV. Any other name raises error 271.
    /// </summary>
    public static byte[] DecryptPemWithAlgorithm(byte[] data, string password, string algorithm, byte[] salt, bool zeroIv, string hashName, int iterations, byte[] iv)
    {
      if (algorithm != null && !CodecUtilities.EqualsIgnoreCase(algorithm, "none"))
      {
        System.Security.Cryptography.SymmetricAlgorithm cipher = null;
        byte[] key = null;
        byte[] zeroIvBytes = null;
        string cipherName = "";
        int keyLength = 0;
        bool splitKey = false;
        System.Security.Cryptography.PaddingMode padding = System.Security.Cryptography.PaddingMode.None;
        if (algorithm.Equals("DES-EDE3-CBC") || algorithm.Equals("3des-cbc") || algorithm.Equals("DES-EDE3-CFB"))
        {
          cipherName = "3des";
          keyLength = 24;
          // Of the 3DES names only DES-EDE3-CBC uses PKCS7. 3des-cbc and DES-EDE3-CFB keep
          // PaddingMode.None, so no padding is removed after decryption.
          if (algorithm.Equals("DES-EDE3-CBC"))
          {
            padding = System.Security.Cryptography.PaddingMode.PKCS7;
          }
        }
        else
        {
          if (CodecUtilities.EqualsIgnoreCase(algorithm, "AES-128-CBC"))
          {
            cipherName = "aes";
            keyLength = BlockSize;
            padding = System.Security.Cryptography.PaddingMode.PKCS7;
          }
          else
          {
            if (CodecUtilities.EqualsIgnoreCase(algorithm, "AES-256-CBC"))
            {
              cipherName = "aes";
              keyLength = 32;
              padding = System.Security.Cryptography.PaddingMode.PKCS7;
            }
            else
            {
              if (CodecUtilities.EqualsIgnoreCase(algorithm, "DES-CBC") || CodecUtilities.EqualsIgnoreCase(algorithm, "RC2-CBC"))
              {
                cipherName = CodecUtilities.EqualsIgnoreCase(algorithm, "DES-CBC") ? "des" : "rc2";
                keyLength = BlockSize;
                padding = System.Security.Cryptography.PaddingMode.PKCS7;
                // For DES and RC2 the 16 derived bytes are split later: bytes 0-7 become the key
                // and bytes 8-15 the IV. This overrides the salt, zeroIv and any explicit iv.
                splitKey = true;
              }
              else
              {
                string message
                          = "Cannot open certificate store: Unknown algorithm identifer \"" + algorithm + "\".";
                throw new MailException(271, message);
              }
            }
          }
        }
        key = new byte[keyLength];
        if (zeroIv)
        {
          zeroIvBytes = new byte[8];
        }
        try
        {
          cipher = CryptoHelper.CreateSymmetricAlgorithm(cipherName);
        }
        catch (Exception ex)
        {
          throw new MailException(271, MailException.GetMessageText(ex));
        }
        // CFB mode is chosen only when the name ends with "CFB" in exact case; every other
        // accepted name decrypts in CBC mode.
        CryptoHelper.SetCipherMode(
            cipher, algorithm.EndsWith("CFB", StringComparison.Ordinal) ? System.Security.Cryptography.CipherMode.CFB : System.Security.Cryptography.CipherMode.CBC
        );
        CryptoHelper.SetPaddingMode(cipher, padding);
        try
        {
          byte[] keySalt = salt;
          // Only the first 8 salt bytes feed key derivation, but the full salt is used as the IV
          // below. A 16-byte AES salt contributes bytes 0-7 to the key and all 16 bytes to the IV.
          if (salt != null && salt.Length > 8)
          {
            keySalt = CodecUtilities.SliceBytes(salt, 0, 8);
          }
          byte[] cipherIv;
          // A hash name containing "hmac" selects ComputeMacWithBytes, which takes the iteration
          // count, the UTF-8 password and the shortened salt and produces key.Length bytes.
          // Otherwise HmacComputer fills the key, and that branch is refused in FIPS mode.
          if (!CodecUtilities.IsNullOrEmpty(hashName) && hashName.Contains("hmac"))
          {
            key = CryptoHelper.ComputeMacWithBytes(iterations, hashName, CodecUtilities.EncodeUtf8Bytes(password), keySalt, key.Length);
          }
          else
          {
            if (EmptyBytes.FipsMode)
            {
              throw new MailException(271, "PBKDF1 is not supported in FIPS approved mode");
            }
            HmacComputer deriver = new HmacComputer();
            if (hashName != null)
            {
              deriver.SetHashName(hashName);
            }
            deriver.SetKey(password);
            deriver.SetData(keySalt);
            deriver.ComputeAndSplit(iterations, key, null, zeroIv);
          }
          // IV precedence: a non-empty explicit iv wins, then 8 zero bytes when zeroIv is set,
          // then the full salt. The DES/RC2 split below overrides all three.
          cipherIv = zeroIv ? zeroIvBytes : salt;
          if (iv != null && iv.Length != 0)
          {
            cipherIv = iv;
          }
          if (splitKey)
          {
            cipherIv = CodecUtilities.SliceBytes(key, 8, 8);
            key = CodecUtilities.SliceBytes(key, 0, 8);
          }
          lock (DecryptLock)
          {
            data
                            = cipher.CreateDecryptor(key, cipherIv).TransformFinalBlock(data, 0, data.Length);
          }
        }
        catch (Exception ex)
        {
          // Any failure inside the try, including padding that does not verify, surfaces as error
          // 271 with the original exception attached.
          string message
                        = "Cannot open certificate store: Could not decrypt data (" + MailException.GetMessageText(ex) + ").";
          throw new MailException(ex, 271, message);
        }
      }
      return data;
    }

    /// <summary>
    /// Uses an empty algorithm, which selects 3DES with a 24-byte key, zero iterations and no
    /// explicit IV, so the salt becomes the IV.
    /// </summary>
    public static byte[] EncryptPem(byte[] data, string password, byte[] salt)
    {
      return EncryptPemWithAlgorithm(data, password, "", salt, false, null, 0, null);
    }

    /// <summary>
    /// Follows DecryptPemWithAlgorithm for 3DES and AES only. A null or empty algorithm means 3DES,
    /// the output is always PKCS7-padded, and the key always comes from HmacComputer. An unknown
    /// name raises error 271.
    /// </summary>
    public static byte[] EncryptPemWithAlgorithm(byte[] data, string password, string algorithm, byte[] salt, bool zeroIv, string hashName, int iterations, byte[] iv)
    {
      System.Security.Cryptography.SymmetricAlgorithm cipher = null;
      byte[] key = null;
      byte[] zeroIvBytes = null;
      string cipherName = "";
      int keyLength = 0;
      if (CodecUtilities.IsNullOrEmpty(algorithm) || algorithm.Equals("DES-EDE3-CBC") || algorithm.Equals("3des-cbc") || algorithm.Equals("DES-EDE3-CFB"))
      {
        cipherName = "3des";
        keyLength = 24;
      }
      else
      {
        if (CodecUtilities.EqualsIgnoreCase(algorithm, "AES-128-CBC"))
        {
          cipherName = "aes";
          keyLength = BlockSize;
        }
        else
        {
          if (CodecUtilities.EqualsIgnoreCase(algorithm, "AES-256-CBC"))
          {
            cipherName = "aes";
            keyLength = 32;
          }
          else
          {
            string message = "Cannot open certificate store: Unknown algorithm identifer \"" + algorithm + "\".";
            throw new MailException(271, message);
          }
        }
      }
      key = new byte[keyLength];
      if (zeroIv)
      {
        zeroIvBytes = new byte[8];
      }
      try
      {
        cipher = CryptoHelper.CreateSymmetricAlgorithm(cipherName);
      }
      catch (Exception ex)
      {
        throw new MailException(271, MailException.GetMessageText(ex));
      }
      CryptoHelper.SetCipherMode(
          cipher, algorithm != null && algorithm.EndsWith("CFB", StringComparison.Ordinal) ? System.Security.Cryptography.CipherMode.CFB : System.Security.Cryptography.CipherMode.CBC
      );
      CryptoHelper.SetPaddingMode(cipher, System.Security.Cryptography.PaddingMode.PKCS7);
      try
      {
        HmacComputer deriver = new HmacComputer();
        if (hashName != null)
        {
          deriver.SetHashName(hashName);
        }
        deriver.SetKey(password);
        // As in decryption, only the first 8 salt bytes feed derivation while the full salt
        // becomes the IV. Decryption must therefore receive the same salt.
        if (salt != null && salt.Length > 8)
        {
          deriver.SetData(CodecUtilities.SliceBytes(salt, 0, 8));
        }
        else
        {
          deriver.SetData(salt);
        }
        deriver.ComputeAndSplit(iterations, key, null, zeroIv);
        byte[] cipherIv = zeroIv ? zeroIvBytes : salt;
        if (iv != null && iv.Length != 0)
        {
          cipherIv = iv;
        }
        data = cipher.CreateEncryptor(key, cipherIv).TransformFinalBlock(data, 0, data.Length);
      }
      catch (Exception ex)
      {
        string message = "Could not encrypt data (" + MailException.GetMessageText(ex) + ").";
        throw new MailException(271, message);
      }
      return data;
    }

    /// <summary>
    /// A random 8-byte salt drives 3DES-CBC key derivation and also serves as the IV. The salt is
    /// written into the DEK-Info header so that decryption can rebuild both from it.
    /// </summary>
    public static byte[] WrapEncryptedPem(byte[] data, string label, string password)
    {
      byte[] salt = CryptoHelper.GenerateRandomBytes(8);
      byte[] encrypted = EncryptPem(data, password, salt);
      // The blank line after DEK-Info separates the header lines from the encoded body.
      string headers
        = "Proc-Type: 4,ENCRYPTED\r\nDEK-Info: DES-EDE3-CBC," + CodecUtilities.DecodeLatin1Bytes(CodecUtilities.TransformBytesWithFlag(8, salt, true)) + "\r\n" + "\r\n";
      return CodecUtilities.EncodePemFormatted(encrypted, label, 5, 64, headers);
    }

    /// <summary>
    /// A null cipher name or "none" returns data unchanged. The only accepted cipher is aes256-cbc,
    /// matched after invariant lower-casing, and no padding is removed. A non-null keyAndIv must
    /// hold at least 48 bytes: 32 key bytes, then 16 IV bytes.
    /// </summary>
    public static byte[] DecryptOpenSshPrivateKey(byte[] data, byte[] keyAndIv, string passphrase, string cipherName)
    {
      if (cipherName != null && !CodecUtilities.EqualsIgnoreCase(cipherName, "none"))
      {
        cipherName = cipherName.ToLower(System.Globalization.CultureInfo.InvariantCulture);
        System.Security.Cryptography.SymmetricAlgorithm cipher = null;
        if (cipherName.Equals("aes256-cbc"))
        {
          try
          {
            cipher = CryptoHelper.CreateSymmetricAlgorithm("aes");
          }
          catch (Exception ex)
          {
            throw new MailException(271, MailException.GetMessageText(ex));
          }
          CryptoHelper.SetCipherMode(cipher, System.Security.Cryptography.CipherMode.CBC);
          CryptoHelper.SetPaddingMode(cipher, System.Security.Cryptography.PaddingMode.None);
          try
          {
            byte[] key = new byte[32];
            byte[] iv = new byte[BlockSize];
            if (keyAndIv != null)
            {
              Support.ArrayUtil.Copy(keyAndIv, 0, key, 0, 32);
              Support.ArrayUtil.Copy(keyAndIv, 32, iv, 0, BlockSize);
            }
            else
            {
              // Without keyAndIv, the 32-byte key comes from two SHA-1 digests. SHA1(00 00 00 00
              // || passphrase) fills key bytes 0-19, and SHA1(00 00 00 01 || passphrase) fills
              // bytes 20-31, since Sha1Length 20 plus KeyBitsOffset 12 makes 32. The IV stays all
              // zero bytes in this case.
              byte[] passphraseBytes = CodecUtilities.EncodeUtf8Bytes(passphrase);
              System.Security.Cryptography.HashAlgorithm hash = CryptoHelper.CreateHashAlgorithm("SHA1");
              // TransformBlock copies its four input bytes into key as its output buffer; the
              // digest copy below overwrites them.
              hash.TransformBlock(new byte[4], 0, 4, key, 0);
              hash.TransformFinalBlock(passphraseBytes, 0, passphraseBytes.Length);
              SystemUtil.CopyBytes(CryptoHelper.GetHashValue(hash), 0, key, 0, Sha1Length);
              // Initialize resets the hash so the second digest covers only the counter bytes and
              // the passphrase.
              hash.Initialize();
              hash.TransformBlock(new byte[]{
                                0,
                                0,
                                0,
                                1
                            }, 0, 4, key, Sha1Length);
              hash.TransformFinalBlock(passphraseBytes, 0, passphraseBytes.Length);
              SystemUtil.CopyBytes(CryptoHelper.GetHashValue(hash), 0, key, Sha1Length, KeyBitsOffset);
            }
            lock (DecryptLock)
            {
              data
                                = cipher.CreateDecryptor(key, iv).TransformFinalBlock(data, 0, data.Length);
            }
          }
          catch (Exception ex)
          {
            string message
                            = "Cannot open certificate store: Could not decrypt data (" + MailException.GetMessageText(ex) + ").";
            throw new MailException(ex, 271, message);
          }
        }
        else
        {
          string message = "Cannot open certificate store: Unknown algorithm identifer \"" + cipherName + "\".";
          throw new MailException(271, message);
        }
      }
      return data;
    }
    /// <summary>
    /// The inner RSAPrivateKey is version 0 with the eight integers and no other primes. It is
    /// encoded into Value under algorithm OID 1.2.840.113549.1.1.1, with the outer version set to
    /// 0.
    /// </summary>
    private static SignedInfoSequence BuildRsaPrivateKeyInfo(System.Security.Cryptography.RSAParameters parameters)
    {
      RsaPrivateKeyInfo keyInfo = new RsaPrivateKeyInfo();
      keyInfo.Version.DecodedValue = 0;
      keyInfo.Modulus.Bytes = EnsurePositiveInteger(parameters.Modulus);
      keyInfo.PublicExponent.Bytes = EnsurePositiveInteger(parameters.Exponent);
      keyInfo.PrivateExponent.Bytes = EnsurePositiveInteger(parameters.D);
      keyInfo.Prime1.Bytes = EnsurePositiveInteger(parameters.P);
      keyInfo.Prime2.Bytes = EnsurePositiveInteger(parameters.Q);
      keyInfo.Exponent1.Bytes = EnsurePositiveInteger(parameters.DP);
      keyInfo.Exponent2.Bytes = EnsurePositiveInteger(parameters.DQ);
      keyInfo.Coefficient.Bytes = EnsurePositiveInteger(parameters.InverseQ);
      keyInfo.OtherPrimes.IsPresent = false;
      return
      new SignedInfoSequence
      {
        Algorithm =
            {
                DecodedValue = 0
            }
        ,
        Name =
            {
                AlgorithmOid =
                    {
                        Oid = "1.2.840.113549.1.1.1"
                    }
            }
        ,
        Value =
            {
                Bytes = keyInfo.Encode()
            }
        ,
        Flag =
            {
                IsPresent = true
            }
      };
    }

    /// <summary>
    /// The DSA domain triple is stored as algorithm parameters in the order P, Q, G (First, Second,
    /// Third). The private value X, encoded alone as an integer, forms Value under OID
    /// 1.2.840.10040.4.1.
    /// </summary>
    private static SignedInfoSequence BuildDsaKeyInfo(System.Security.Cryptography.DSAParameters parameters)
    {
      IntegerTriple domain = new IntegerTriple();
      domain.Third.Bytes = EnsurePositiveInteger(parameters.G);
      domain.First.Bytes = EnsurePositiveInteger(parameters.P);
      domain.Second.Bytes = EnsurePositiveInteger(parameters.Q);
      TaggedInteger privateValue = new TaggedInteger();
      privateValue.Bytes = EnsurePositiveInteger(parameters.X);
      return
      new SignedInfoSequence
      {
        Algorithm =
            {
                DecodedValue = 0
            }
        ,
        Name =
            {
                AlgorithmOid =
                    {
                        Oid = "1.2.840.10040.4.1"
                    }
                ,
                Parameters = domain
            }
        ,
        Value =
            {
                Bytes = privateValue.Encode()
            }
        ,
        Flag =
            {
                IsPresent = true
            }
      };
    }
    /// <summary>
    /// An EdDSA key stores its private key as an octet string under the curve's own OID with no
    /// parameters. If a public key is present, the version becomes 1 and the raw public key is
    /// appended as TrailingBytes with tag 129. Other curves store a sequence of version 1, the
    /// field-length-padded scalar with tag 4, and the encoded point inside constructed tag 161.
    /// That sequence goes under OID 1.2.840.10045.2.1 with the curve OID as parameters.
    /// </summary>
    private static SignedInfoSequence BuildAlgorithmKeyInfo(EcKeyData keyData)
    {
      SignedInfoSequence keyInfo = new SignedInfoSequence();
      keyInfo.Algorithm.DecodedValue = 0;
      if (keyData.IsEdDsa())
      {
        BerCodec privateEncoder = new BerCodec();
        privateEncoder.WriteOctetStringValue(keyData.PrivateKey);
        keyInfo.Value.Bytes = privateEncoder.GetEncodedBytes();
        keyInfo.Name.AlgorithmOid.Oid = keyData.GetCurveOid();
        keyInfo.Name.Parameters.IsPresent = false;
        keyInfo.Flag.IsPresent = false;
        if (keyData.HasPublicKey())
        {
          keyInfo.Algorithm.DecodedValue = 1;
          BerCodec publicEncoder = new BerCodec();
          publicEncoder.WriteOctetBytes(keyData.RawPublicKey, 129);
          keyInfo.TrailingBytes = publicEncoder.GetEncodedBytes();
        }
      }
      else
      {
        BerCodec encoder = new BerCodec();
        encoder.BeginSequence();
        encoder.WriteIntegerValue(1);
        byte[] privateValue
                    = EcKeyData.PadToLength(keyData.PrivateKey, EcKeyData.GetFieldLength(keyData.GetCurveId()));
        encoder.WriteOctetBytes(privateValue, 4);
        byte[] publicPoint = keyData.EncodePoint(false);
        encoder.BeginConstructed(161);
        encoder.WriteUnsignedBytes(publicPoint, 3);
        encoder.EndConstructed();
        encoder.BeginSetOf();
        keyInfo.Value.Bytes = encoder.GetEncodedBytes();
        AlgorithmIdentifierAsn curveId = new AlgorithmIdentifierAsn();
        curveId.Oid = keyData.GetCurveOid();
        keyInfo.Name.AlgorithmOid.Oid = "1.2.840.10045.2.1";
        keyInfo.Name.Parameters = curveId;
        keyInfo.Flag.IsPresent = true;
      }
      return keyInfo;
    }

    /// <summary>
    /// Generates a key, builds a certificate around it, and returns the certificate and key
    /// exported as PKCS#12 protected by password.
    /// </summary>
    public static byte[] EncryptPkcs8Key(string subject, int serialNumber, string password, int validFrom, int validTo, Certificate2 issuerCertificate, EnvelopeOptions options, Support.ObjectList extensions, int keyLength, string hashAlgorithm, string keyAlgorithm)
    {
      // The default is RSA. An issuer key algorithm named X957_DSA, IdEcPublicKey or EdDSA gives
      // DSA, ECDSA_P256 or Ed25519. options.GetPassword() is compared with the same three names
      // only when the issuer check finds no match. A non-empty keyAlgorithm skips all of this.
      if (CodecUtilities.IsNullOrEmpty(keyAlgorithm))
      {
        keyAlgorithm = "RSA";
        if (issuerCertificate != null && issuerCertificate.GetKeyAlgorithmName().Equals("X957_DSA"))
        {
          keyAlgorithm = "DSA";
        }
        else
        {
          if (issuerCertificate != null && issuerCertificate.GetKeyAlgorithmName().Equals("IdEcPublicKey"))
          {
            keyAlgorithm = "ECDSA_P256";
          }
          else
          {
            if (issuerCertificate != null && issuerCertificate.GetKeyAlgorithmName().Equals("EdDSA"))
            {
              keyAlgorithm = "Ed25519";
            }
            else
            {
              if (options != null && options.GetPassword().Equals("X957_DSA"))
              {
                keyAlgorithm = "DSA";
              }
              else
              {
                if (options != null && options.GetPassword().Equals("IdEcPublicKey"))
                {
                  keyAlgorithm = "ECDSA_P256";
                }
                else
                {
                  if (options != null && options.GetPassword().Equals("EdDSA"))
                  {
                    keyAlgorithm = "Ed25519";
                  }
                }
              }
            }
          }
        }
      }
      KeyContainer container = GenerateKey(keyAlgorithm, keyLength);
      return ExportPkcs12(BuildCertificate(container, subject, serialNumber, validFrom, validTo, issuerCertificate, extensions, hashAlgorithm), password, container, issuerCertificate);
    }
  }
}
