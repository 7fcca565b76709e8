/*
 * Collects the numeric codes, names and fixed byte strings of a TLS implementation, plus static
 * helpers that work on them, and keeps no state besides its static arrays. The byte helpers join
 * arrays, AlertName and IsContentType interpret alert and record codes, and the scheme and group
 * functions convert between text names and numeric ids in both directions. For host-name checks,
 * MatchesCommonName and MatchesSubjectAltName both call SplitDistinguishedNames, which relies on
 * IsSpecialDnChar and ParseHex for escapes. Each then lowercases the pieces and hands a value to
 * WildcardMatcher.Matches. Name-to-id lookups throw MailException on unknown input, while
 * id-to-name lookups return text instead.
 */
using System;
using System.Resources;
#pragma warning disable CS0618
namespace Asn1Codec {
/// <summary>
/// Every member is a constant or static and nothing keeps instance state, so callers use the type
/// name alone and share only the static byte arrays.
/// </summary>
internal class TlsConstants {
/// <summary>
/// Each of these six values is four times the one before: 12 × 4 = 48, on up to 3072 × 4 = 12288.
/// </summary>
internal const int BitsFieldA = 12;
internal const int BitsFieldB = 48;
internal const int BitsFieldC = 192;
internal const int BitsFieldD = 768;
internal const int BitsFieldE = 3072;
internal const int BitsFieldF = 12288;
internal const string InternalBindingName = "Internal";
internal const string InternalThisInstanceName = "InternalThisInstance";
/// <summary>
/// Six state codes numbered 0 to 5 in a row; AlertName also tests StateWaitHello (1) as its trigger
/// for the end-of-early-data text.
/// </summary>
internal const int StateIdle = 0;
internal const int StateWaitHello = 1;
internal const int StateWaitFinished = 2;
internal const int StateConnected = 3;
internal const int StateFailed = 4;
internal const int StateClosed = 5;
/// <summary>
/// Protocol versions are two-byte values with 3 in the high byte, 768 being 0x0300 and 772 being
/// 0x0304, so comparing them as integers orders them; ProtocolTlsMinimum equals ProtocolTls10.
/// </summary>
internal const int ProtocolSsl3 = 768;
internal const int ProtocolTls10 = 769;
internal const int ProtocolTls11 = 770;
internal const int ProtocolTls12 = 771;
internal const int ProtocolTls13 = 772;
internal const int ProtocolTlsMinimum = 769;
internal const int FlagNone = 0;
internal const int FlagOne = 1;
internal const int FlagTwo = 2;
internal const int LevelValue48 = 48;
internal const int LevelValue5 = 5;
internal const int LevelValue4 = 4;
internal const int LevelValue32 = 32;
internal const int LevelValue48Alt = 48;
internal const int LevelValue512 = 512;
internal const int ZeroCodeA = 0;
internal const int ZeroCodeB = 0x00;
internal const int OneCodeA = 0x01;
internal const int TwoCodeA = 0x02;
/// <summary>
/// IsContentType accepts exactly these four record content types, 20 through 23, and rejects every
/// other byte.
/// </summary>
internal const byte ContentChangeCipherSpec = 20;
internal const byte ContentAlert = 21;
internal const byte ContentHandshake = 22;
internal const byte ContentApplicationData = 23;
/// <summary>
/// Handshake type values here and from HandshakeCertificate onward are bytes, while
/// HandshakeMessageHash is declared int.
/// </summary>
internal const byte HandshakeHelloRequest = 0;
internal const byte HandshakeClientHello = 1;
internal const byte HandshakeServerHello = 2;
internal const byte HandshakeHelloVerifyRequest = 3;
internal const byte HandshakeNewSessionTicket = 4;
internal const byte HandshakeEndOfEarlyData = 5;
internal const byte HandshakeHelloRetryRequest = 6;
internal const byte HandshakeEncryptedExtensions = 8;
internal const byte HandshakeKeyUpdate = 24;
internal const int HandshakeMessageHash = 254;
internal const int StatusCode1 = 1;
internal const int StatusCode2 = 2;
internal const int StatusCode3 = 3;
internal const int StatusCode4 = 4;
internal const int StatusCode5 = 5;
internal const int StatusCode6 = 6;
internal const int StatusCode7 = 7;
internal const int StatusCode8 = 8;
internal const int StatusCode9 = 9;
internal const int StatusCode10 = 10;
internal const int StatusCode11 = 11;
internal const int StatusCode12 = 12;
internal const int StatusCode13 = 13;
internal const int StatusCode14 = 14;
internal const int StatusCode15 = 15;
internal const int StatusCode16 = 16;
internal const int StatusCode17 = 17;
internal const int StatusCode18 = 18;
internal const int StatusCode19 = 19;
internal const int StatusCode20 = 20;
internal const int StatusCode21 = 21;
internal const int StatusCode22 = 22;
internal const int StatusCode23 = 23;
internal const int StatusCode24 = 24;
internal const int StatusCode25 = 25;
internal const int StatusCode29 = 29;
internal const int StatusCode30 = 30;
internal const int StatusCodeFF01 = 0xFF01;
internal const int StatusCodeFF02 = 0xFF02;
internal const byte HandshakeCertificate = 11;
internal const byte HandshakeServerKeyExchange = 12;
internal const byte HandshakeCertificateRequest = 13;
internal const byte HandshakeServerHelloDone = 14;
internal const byte HandshakeCertificateVerify = 15;
internal const byte HandshakeClientKeyExchange = 16;
internal const byte HandshakeFinished = 20;
internal const int OneCodeB = 0x0001;
internal const int TwoCodeB = 0x0002;
internal const int ZeroCodeC = 0x0000;
/// <summary>
/// AlertName turns these codes into text; code 0 has no constant here and is matched there as a
/// literal.
/// </summary>
internal const int AlertUnexpectedMessage = 10;
internal const int AlertBadRecordMac = 20;
internal const int AlertDecryptionFailed = 21;
internal const int AlertRecordOverflow = 22;
internal const int AlertDecompressionFailure = 30;
internal const int AlertHandshakeFailure = 40;
internal const int AlertNoCertificate = 41;
internal const int AlertBadCertificate = 42;
internal const int AlertUnsupportedCertificate = 43;
internal const int AlertCertificateRevoked = 44;
internal const int AlertCertificateExpired = 45;
internal const int AlertCertificateUnknown = 46;
internal const int AlertIllegalParameter = 47;
internal const int AlertUnknownCa = 48;
internal const int AlertAccessDenied = 49;
internal const int AlertDecodeError = 50;
internal const int AlertDecryptError = 51;
internal const int AlertExportRestriction = 60;
internal const int AlertProtocolVersion = 70;
internal const int AlertInsufficientSecurity = 71;
internal const int AlertInternalError = 80;
internal const int AlertInappropriateFallback = 86;
internal const int AlertUserCanceled = 90;
internal const int AlertNoRenegotiation = 100;
internal const int AlertMissingExtension = 109;
internal const int AlertUnsupportedExtension = 110;
internal const int AlertCertificateUnobtainable = 111;
internal const int AlertUnrecognizedName = 112;
internal const int AlertBadCertificateStatusResponse = 113;
internal const int AlertBadCertificateHashValue = 114;
internal const int AlertUnknownPskIdentity = 115;
internal const int AlertCertificateRequired = 116;
internal const int AlertNoApplicationProtocol = 120;

internal const int CertTypeA = 0x01;
internal const int CertTypeB = 0x01;
internal const int CertTypeC = 0x02;
internal const int CertTypeD = 0x03;
internal const int CertTypeE = 0x04;
internal const int CertTypeF = 0x05;
internal const int CertTypeG = 0x06;

internal const int CertTypeH = 20;

internal const int KeyModeA = 0;
internal const int KeyModeB = 1;
internal const int ExtensionCodeA = 10;
internal const int ExtensionCodeB = 11;
internal const int ExtensionCodeC = 13;
internal const int ExtensionCodeD = 14;
internal const int ExtensionCodeE = 15;
internal const int ExtensionCodeF = 16;
internal const int ExtensionCodeG = 19;
internal const int ExtensionCodeH = 20;
internal const int ExtensionCodeI = 41;
internal const int ExtensionCodeJ = 42;
internal const int ExtensionCodeK = 43;
internal const int ExtensionCodeL = 44;
internal const int ExtensionCodeM = 45;
internal const int ExtensionCodeN = 47;
internal const int ExtensionCodeO = 48;
internal const int ExtensionCodeP = 49;
internal const int ExtensionCodeQ = 51;
/// <summary>
/// Holds the same value as StatusCodeFF01, 0xFF01.
/// </summary>
internal const int ExtensionCodeRenegotiation = 0xFF01;
internal const int ExtensionCodeR = 57;

/// <summary>
/// GetGroupId maps "ecdhe_secp256r1", "ecdhe_secp384r1" and "ecdhe_secp521r1" to these first three
/// ids, 23, 24 and 25, in that order, and GetGroupName maps them back the same way.
/// </summary>
internal const int GroupIdX25519Low = 23;
internal const int GroupIdP256Low = 24;
internal const int GroupIdP384Low = 25;
internal const int GroupIdX25519 = 29;
internal const int GroupIdX448 = 30;

// TLS 1.3 Named Group
internal const string NamedGroupSecp256r1 = "ecdhe_secp256r1";
internal const string NamedGroupSecp384r1 = "ecdhe_secp384r1";
internal const string NamedGroupSecp521r1 = "ecdhe_secp521r1";
internal const string NamedGroupX25519 = "ecdhe_x25519";
internal const string NamedGroupX448 = "ecdhe_x448";
/// <summary>
/// The five finite-field group ids are consecutive, 0x0100 to 0x0104, and GetGroupKeySize returns
/// 2048, 3072, 4096, 6144 and 8192 bits for them.
/// </summary>
internal const int FfdheGroup2048Id = 0x0100;
internal const int FfdheGroup3072Id = 0x0101;
internal const int FfdheGroup4096Id = 0x0102;
internal const int FfdheGroup6144Id = 0x0103;
internal const int FfdheGroup8192Id = 0x0104;
internal const string NamedGroupFfdhe2048 = "ffdhe_2048";
internal const string NamedGroupFfdhe3072 = "ffdhe_3072";
internal const string NamedGroupFfdhe4096 = "ffdhe_4096";
internal const string NamedGroupFfdhe6144 = "ffdhe_6144";
internal const string NamedGroupFfdhe8192 = "ffdhe_8192";
internal const int SchemeCodeA = 0x00;
internal const int SchemeCodeB = 0x01;

// TLS 1.3 Signature Scheme
internal const int SignatureRsaPkcs1Sha256Id = 0x0401;
internal const int SignatureRsaPkcs1Sha384Id = 0x0501;
internal const int SignatureRsaPkcs1Sha512Id = 0x0601;
internal const string NamedSignatureRsaPkcs1Sha256 = "rsa_pkcs1_sha256";
internal const string NamedSignatureRsaPkcs1Sha384 = "rsa_pkcs1_sha384";
internal const string NamedSignatureRsaPkcs1Sha512 = "rsa_pkcs1_sha512";
internal const int SignatureEcdsaSecp256r1Sha256Id = 0x0403;
internal const int SignatureEcdsaSecp384r1Sha384Id = 0x0503;
internal const int SignatureEcdsaSecp521r1Sha512Id = 0x0603;
internal const string NamedSignatureEcdsaSecp256r1Sha256 = "ecdsa_secp256r1_sha256";
internal const string NamedSignatureEcdsaSecp384r1Sha384 = "ecdsa_secp384r1_sha384";
internal const string NamedSignatureEcdsaSecp521r1Sha512 = "ecdsa_secp521r1_sha512";
internal const int SignatureRsaPssSha256Id = 0x0804;
internal const int SignatureRsaPssSha384Id = 0x0805;
internal const int SignatureRsaPssSha512Id = 0x0806;
/// <summary>
/// These three ids have no name constant, so GetSignatureSchemeId never produces them and
/// GetSignatureSchemeName returns them as decimal text, but GetSignatureHashName maps them to the
/// same hashes as 0x0804 to 0x0806.
/// </summary>
internal const int SignatureRsaPssRsaeSha256Id = 0x0809;
internal const int SignatureRsaPssRsaeSha384Id = 0x080A;
internal const int SignatureRsaPssRsaeSha512Id = 0x080B;
internal const string NamedSignatureRsaPssSha256 = "rsa_pss_sha256";
internal const string NamedSignatureRsaPssSha384 = "rsa_pss_sha384";
internal const string NamedSignatureRsaPssSha512 = "rsa_pss_sha512";
internal const int SignatureEd25519Id = 0x0807;
internal const int SignatureEd448Id = 0x0808;
internal const string NamedSignatureEd25519 = "ed25519";
internal const string NamedSignatureEd448 = "ed448";
/// <summary>
/// Only GetSignatureHashName handles these two ids, mapping both to "SHA1"; the name lookups do not
/// know them.
/// </summary>
internal const int SignatureSha1DsaId = 0x0201;
internal const int SignatureSha1EcdsaId = 0x0203;

internal const int PskModeA = 0;
internal const int PskModeB = 0x1;

internal const int PskModeC = 0;


        // for HKDF
        internal static byte[] ConcatBytes(byte[] x, byte[] y) {
            // Returns x itself, not a copy, when y is empty, and y itself when x is empty, so the
            // result may share storage with an argument and a later write to it changes the input;
            // a null argument throws NullReferenceException on the Length read.
            if (y.Length == 0) {
                return x;
            }

            if (x.Length == 0) {
                return y;
            }

            // Otherwise a new array of length x.Length + y.Length holds x followed by y; 3 and 5
            // bytes give 8 bytes with y starting at index 3.
            byte[] z = new byte[x.Length + y.Length];
            Support.ArrayUtil.BlockCopy(x, 0, z, 0, x.Length);
            Support.ArrayUtil.BlockCopy(y, 0, z, x.Length, y.Length);
            return z;
        }

        // for HKDF
        internal static byte[] ConcatThreeBytes(byte[] x, byte[] y, byte[] z) {
            // Unlike ConcatBytes this always allocates a new array, even when parts are empty,
            // placing x at 0, y at x.Length and z at x.Length + y.Length; 2, 0 and 4 bytes give a
            // 6-byte array with z at index 2.
            byte[] a = new byte[x.Length + y.Length + z.Length];
            Support.ArrayUtil.BlockCopy(x, 0, a, 0, x.Length);
            Support.ArrayUtil.BlockCopy(y, 0, a, x.Length, y.Length);
            Support.ArrayUtil.BlockCopy(z, 0, a, x.Length + y.Length, z.Length);
            return a;
        }

        /// <summary>
        /// Returns a fixed upper-case text for each alert code with a case below, and
        /// "UNKOWN_ALERT" for any other value, including negatives.
        /// </summary>
        internal static string AlertName(int value, bool dend) {

            // This test runs before the switch: with dend true, value 1 gives "ENDOFEARLYDATA";
            // with dend false, 1 has no case and falls to the default text.
            if ((StateWaitHello == value) && dend)
            {
                return "ENDOFEARLYDATA";
            }
            switch (value)
            {
            // Code 0 is matched as a literal because no alert constant holds it.
            case 0:
                return "CLOSE_NOTIFY";
            case AlertUnexpectedMessage:
                return "UNEXPECTED_MESSAGE";
            case AlertBadRecordMac:
                return "BAD_RECORD_MAC";
            case AlertDecryptionFailed:
                return "DECRYPTION_FAILED";
            case AlertRecordOverflow:
                return "RECORD_OVERFLOW";
            case AlertDecompressionFailure:
                return "DECOMPRESSION_FAILURE";
            case AlertHandshakeFailure:
                return "HANDSHAKE_FAILURE";
            case AlertNoCertificate:
                return "NO_CERTIFICATE_RESERVED";
            case AlertBadCertificate:
                return "BAD_CERTIFICATE";
            case AlertUnsupportedCertificate:
                return "UNSUPPORTED_CERTIFICATE";
            case AlertCertificateRevoked:
                return "CERTIFICATE_REVOKED";
            case AlertCertificateExpired:
                return "CERTIFICATE_EXPIRED";
            case AlertCertificateUnknown:
                return "CERTIFICATE_UNKNOWN";
            case AlertIllegalParameter:
                return "ILLEGAL_PARAMETER";
            case AlertUnknownCa:
                return "UNKNOWN_CA";
            case AlertAccessDenied:
                return "ACCESS_DENIED";
            case AlertDecodeError:
                return "DECODE_ERROR";
            case AlertDecryptError:
                return "DECRYPT_ERROR";
            case AlertExportRestriction:
                return "EXPORT_RESTRICTION_RESERVED";
            case AlertProtocolVersion:
                return "PROTOCOL_VERSION";
            case AlertInsufficientSecurity:
                return "INSUFFICIENT_SECURITY";
            case AlertInternalError:
                return "INTERNAL_ERROR";
            case AlertUserCanceled:
                return "USER_CANCELED";
            case AlertNoRenegotiation:
                return "NO_RENEGOTIATION";
            case AlertMissingExtension:
                return "MISSING_EXTENSION";
            case AlertUnsupportedExtension:
                return "UNSUPPORTED_EXTENSION";
            case AlertCertificateUnobtainable:
                return "CERTIFICATE_UNOBTAINABLE_RESERVED";
            case AlertUnrecognizedName:
                return "UNRECOGNIZED NAME";
            case AlertBadCertificateStatusResponse:
                return "BAD_CERTIFICATE_STATUS_RESPONSE";
            case AlertBadCertificateHashValue:
                return "BAD_CERTIFICATE_HASH_VALUE_RESERVED";
            case AlertUnknownPskIdentity:
                return "UNKNOWN_PSK_IDENTITY";
            case AlertCertificateRequired:
                return "CERTIFICATE_REQUIRED";
            case AlertNoApplicationProtocol:
                return "NO_APPLICATION_PROTOCOL";
            default:
                return "UNKOWN_ALERT";
            }
        }

        /// <summary>
        /// A record content type byte counts as valid only when it is 20, 21, 22 or 23.
        /// </summary>
        internal static bool IsContentType(byte value) {
            switch (value) {
            case ContentChangeCipherSpec:
            case ContentAlert:
            case ContentHandshake:
            case ContentApplicationData:
                return true;
            default:
                return false;
            }
        }
        /// <summary>
        /// These label arrays are public, static and not readonly, and one instance is shared by
        /// every caller, so code that uses them must not write into their bytes or reassign them.
        /// This one is UTF-8 encoded and the rest Latin-1; for these plain ASCII texts both give
        /// one byte per character, so "master secret" becomes 13 bytes.
        /// </summary>
        public static byte[] WildcardLabelBytes = CodecUtilities.EncodeUtf8Bytes("*");
        public static byte[] MasterSecretLabel = CodecUtilities.EncodeLatin1Bytes("master secret");
        public static byte[] ClientFinishedLabel = CodecUtilities.EncodeLatin1Bytes("client finished");
        public static byte[] ServerFinishedLabel = CodecUtilities.EncodeLatin1Bytes("server finished");
        public static byte[] KeyExpansionLabel = CodecUtilities.EncodeLatin1Bytes("key expansion");
        public static byte[] ClientWriteKeyLabel = CodecUtilities.EncodeLatin1Bytes("client write key");
        public static byte[] ServerWriteKeyLabel = CodecUtilities.EncodeLatin1Bytes("server write key");
        public static byte[] IvBlockLabel = CodecUtilities.EncodeLatin1Bytes("IV block");
        public static byte[] ClientSenderIdBytes = CodecUtilities.EncodeLatin1Bytes("CLNT");
        public static byte[] ServerSenderIdBytes = CodecUtilities.EncodeLatin1Bytes("SRVR");

        public static uint NoErrorCode = 0x00000000;
        public static uint ErrorCodeFirst = 0x80040401;
        public static uint ErrorCodeSecond = 0x80040409;
        // TLS 1.3
        public static byte[] ExternalPskBinderKeyLabel = CodecUtilities.EncodeLatin1Bytes("external psk binder key");
        /// <summary>
        /// Like the label above it, these are Latin-1 byte arrays built once when the class is
        /// first used.
        /// </summary>
        public static byte[] ResumptionPskBinderKeyLabel = CodecUtilities.EncodeLatin1Bytes("resumption psk binder key");
        public static byte[] ClientEarlyTrafficLabel = CodecUtilities.EncodeLatin1Bytes("client early traffic secret");
        public static byte[] EarlyExporterSecretLabel = CodecUtilities.EncodeLatin1Bytes("early exporter master secret");
        public static byte[] ExporterSecretLabel = CodecUtilities.EncodeLatin1Bytes("exporter master secret");
        public static byte[] ResumptionSecretLabel = CodecUtilities.EncodeLatin1Bytes("resumption master secret");
        public static byte[] FinishedLabel = CodecUtilities.EncodeLatin1Bytes("finished");
        public static byte[] ServerCertVerifyLabel = CodecUtilities.EncodeLatin1Bytes("TLS 1.3, server CertificateVerify");
        public static byte[] ClientCertVerifyLabel = CodecUtilities.EncodeLatin1Bytes("TLS 1.3, client CertificateVerify");
        public static byte[] ClientHandshakeTrafficLabel = CodecUtilities.EncodeLatin1Bytes("c hs traffic");
        public static byte[] ServerHandshakeTrafficLabel = CodecUtilities.EncodeLatin1Bytes("s hs traffic");
        public static byte[] ClientAppTrafficLabel = CodecUtilities.EncodeLatin1Bytes("c ap traffic");
        public static byte[] ServerAppTrafficLabel = CodecUtilities.EncodeLatin1Bytes("s ap traffic");
        public static byte[] DerivedLabel = CodecUtilities.EncodeLatin1Bytes("derived");
        /// <summary>
        /// Six bytes including the trailing space; the labels above do not contain this prefix, so
        /// it is kept as a separate array.
        /// </summary>
        public static byte[] Tls13PrefixLabel = CodecUtilities.EncodeLatin1Bytes("tls13 ");

        public static byte[] DowngradeTls13Marker = { 68, 79, 87, 78, 71, 82, 68, 0x01 };
        public static byte[] DowngradeTls12Marker = { 68, 79, 87, 78, 71, 82, 68, 0x00 };
        public static byte[] HelloRetryRandom = {0xCF, 0x21, 0xAD, 0x74, 0xE5, 0x9A, 0x61, 0x11,  0xBE, 0x1D, 0x8C, 0x02, 0x1E, 0x65, 0xB8, 0x91,
                     0xC2, 0xA2, 0x11, 0x16, 0x7A, 0xBB, 0x8C, 0x5E, 0x07, 0x9E, 0x09, 0xE2, 0xC8, 0xA8, 0x33, 0x9C};
        /// <summary>
        /// Parses the whole string as base 16, so "41" gives 65; Convert.ToInt32 throws
        /// FormatException when a character is not a hex digit.
        /// </summary>
        internal static int ParseHex(string hex) { return Convert.ToInt32(hex, 16); }
        /// <summary>
        /// These ten characters are the ones SplitDistinguishedNames copies literally after a
        /// backslash outside quotes; any other character after a backslash starts a two-digit hex
        /// escape.
        /// </summary>
        internal static bool IsSpecialDnChar(char data){
            switch ( data) {
                case ',':
                case '=':
                case '+':
                case '<':
                case '>':
                case '#':
                case ':':
                case ';':
                case '\\':
                case '"':
                    return true;
                default:
                    return false;
            }
        }
        /// <summary>
        /// Splits a distinguished-name string at commas that are neither inside double quotes nor
        /// escaped, and returns each piece trimmed of outer white space. Quote marks are dropped
        /// from the text, a backslash inside quotes copies the next character as is, and outside
        /// quotes a backslash takes either one special character or two hex digits. For example,
        /// CN=a\,b, O="x,y" gives "CN=a,b" and "O=x,y".
        /// </summary>
        internal static Support.ObjectList SplitDistinguishedNames(string distinguishedName) {
            // Parser state: current collects the piece being built, escaped marks that the
            // previous character was a backslash, quoted marks being inside double quotes, and
            // hexDigits buffers the first digit of a hex escape.
            string current = ""; bool escaped = false, quoted = false; string hexDigits = "";
            Support.ObjectList parts = new Support.ObjectList();
            for (int i = 0; i < distinguishedName.Length; i++) {
                char ch = distinguishedName[i];
                if (quoted) {
                    // Inside quotes only a backslash and the closing quote are special, so commas
                    // there are copied into the piece instead of splitting it.
                    if (escaped) {//quote inside both quote mark if escaped
                        current += ch; escaped = false;
                    } else if (ch == '\\') {
                        escaped = true;
                    } else if (ch == '"') {
                        // The closing quote itself is not copied; parsing simply returns to the
                        // unquoted rules.
                        quoted = false;
                    } else {
                        current += ch;
                    }
                } else if (escaped) {//out off quote mark
                    if (IsSpecialDnChar(ch)) {
                        current += ch; escaped = false;
                    } else if (hexDigits.Length == 0) {
                        hexDigits += ch;
                    } else {
                        // The second digit completes the pair, so \41 adds the character with code
                        // 65; a pair that is not hex makes ParseHex throw FormatException out of
                        // the whole split.
                        hexDigits += ch;
                        current += (char)ParseHex(hexDigits); escaped = false;
                    }

                } else {
                    // Each unquoted comma closes a piece even when it is empty, so ",," adds an
                    // empty string to the list.
                    if (ch == ',') {
                        parts.Add(current.Trim()); current = "";
                    } else if (ch == '\\') {
                        // hexDigits is cleared on every new escape so that a digit from an earlier
                        // escape cannot join this one.
                        escaped = true; hexDigits = "";
                    } else if (ch == '"') {
                        // The opening quote is not copied; it only switches to the quoted rules.
                        quoted = true;
                    } else {
                        current += ch;
                    }
                }
            }
            // A last piece is added only when characters remain; one made only of spaces is added
            // as an empty string after Trim, and a trailing lone backslash or a single pending hex
            // digit is dropped.
            if (current.Length > 0) {
                parts.Add(current.Trim());
            }
            return parts;

        }
#pragma warning disable CS0219 //variable does not used
        /// <summary>
        /// Checks only the first piece that begins with "cn=" after invariant lowercasing and
        /// returns WildcardMatcher.Matches for its value, so later CN pieces are never tried; with
        /// no CN piece the result is false. The prefix test runs on the trimmed piece, so "cn =
        /// host" with spaces around "=" is not found. No null or empty guard comes first, so a null
        /// subject throws inside SplitDistinguishedNames.
        /// </summary>
        internal static bool MatchesCommonName(string subject, string serverList) { //common name
            Support.ObjectList names = SplitDistinguishedNames(subject);//issuer subject
            for (int i = 0; i < names.GetCount(); i++) {
                string name = ((string)names.GetItem(i)).ToLower(System.Globalization.CultureInfo.InvariantCulture);
                if (name.StartsWith("cn=", StringComparison.Ordinal)) { //common name
                    // The value after the three-character "cn=" prefix goes in as the second
                    // argument of Matches and serverList as the first.
                    return WildcardMatcher.Matches(/*expected*/serverList, CodecUtilities.SubstringFrom(name, 3), true);
                }
            }
            return false;
        }
        /// <summary>
        /// Returns true as soon as any piece is a "dns:" or "ip:" entry whose value matches
        /// serverList through WildcardMatcher.Matches; pieces with other prefixes are skipped, and
        /// false comes back when none match.
        /// </summary>
        internal static bool MatchesSubjectAltName(string subject, string serverList) { //subjectAlternative
            // Input that CodecUtilities.IsNullOrEmpty reports gives false before any splitting is
            // done.
            if (CodecUtilities.IsNullOrEmpty(subject)||CodecUtilities.IsNullOrEmpty(serverList))  {
                return false;
            }
            Support.ObjectList names = SplitDistinguishedNames(subject);//subject
            for (int i = 0; i < names.GetCount(); i++) {
                string name = ((string)names.GetItem(i)).ToLower(System.Globalization.CultureInfo.InvariantCulture);
                // Pieces are lowercased before the ordinal StartsWith, so "DNS:" in the subject is
                // found too; lengths 4 and 3 strip "dns:" and "ip:" before matching.
                if ((name.StartsWith("dns:", StringComparison.Ordinal) && WildcardMatcher.Matches( /*expected*/serverList, CodecUtilities.SubstringFrom(name, 4), true)) ||
                      (name.StartsWith("ip:", StringComparison.Ordinal) && WildcardMatcher.Matches(/*expected*/serverList, CodecUtilities.SubstringFrom(name, 3), true))) {
                    return true;
                }
            }
            return false;
        }
#pragma warning restore CS0219 //variable does not used
        // Tls 1.3
        internal static int GetSignatureSchemeId(string name) { //->name to num
            // Compares the name against eleven scheme names in order through
            // CodecUtilities.EqualsIgnoreCase, so "ED25519" gives 0x0807; any other name reaches
            // the MailException below, whose message carries the name.
            if (CodecUtilities.EqualsIgnoreCase(name, NamedSignatureRsaPkcs1Sha256)) { //"rsa_pkcs1_sha256"
                return SignatureRsaPkcs1Sha256Id;
            } else if (CodecUtilities.EqualsIgnoreCase(name, NamedSignatureRsaPkcs1Sha384)) { //"rsa_pkcs1_sha384"
                return SignatureRsaPkcs1Sha384Id;
            } else if (CodecUtilities.EqualsIgnoreCase(name, NamedSignatureRsaPkcs1Sha512)) { //"rsa_pkcs1_sha512"
                return SignatureRsaPkcs1Sha512Id;
            } else if (CodecUtilities.EqualsIgnoreCase(name, NamedSignatureEcdsaSecp256r1Sha256)) { // "ecdsa_secp256r1_sha256"
                return SignatureEcdsaSecp256r1Sha256Id;
            } else if (CodecUtilities.EqualsIgnoreCase(name, NamedSignatureEcdsaSecp384r1Sha384)) { //"ecdsa_secp384r1_sha384"
                return SignatureEcdsaSecp384r1Sha384Id;
            } else if (CodecUtilities.EqualsIgnoreCase(name, NamedSignatureEcdsaSecp521r1Sha512)) { //"ecdsa_secp521r1_sha512"
                return SignatureEcdsaSecp521r1Sha512Id;
            } else if (CodecUtilities.EqualsIgnoreCase(name, NamedSignatureRsaPssSha256)) { //"rsa_pss_sha256"
                return SignatureRsaPssSha256Id;
            } else if (CodecUtilities.EqualsIgnoreCase(name, NamedSignatureRsaPssSha384)) { //"rsa_pss_sha384"
                return SignatureRsaPssSha384Id;
            } else if (CodecUtilities.EqualsIgnoreCase(name, NamedSignatureRsaPssSha512)) { //"rsa_pss_sha512"
                return SignatureRsaPssSha512Id;
            } else if (CodecUtilities.EqualsIgnoreCase(name, NamedSignatureEd25519)) { //"ed25519"
                return SignatureEd25519Id;
            } else if (CodecUtilities.EqualsIgnoreCase(name, NamedSignatureEd448)) { //"ed448"
                return SignatureEd448Id;
            }
#pragma warning disable CS0618
            throw new MailException("Not supported signature scheme:" + name);
        }
        /// <summary>
        /// The inverse of GetSignatureSchemeId for the same eleven ids; any other id does not throw
        /// but comes back as its decimal text, so 0x0809 gives "2057".
        /// </summary>
        internal static string GetSignatureSchemeName(int id) { //->num to name
            if (id == SignatureRsaPkcs1Sha256Id) { //"rsa_pkcs1_sha256"
                return NamedSignatureRsaPkcs1Sha256;
            } else if (id == SignatureRsaPkcs1Sha384Id) { //"rsa_pkcs1_sha384"
                return NamedSignatureRsaPkcs1Sha384;
            } else if (id == SignatureRsaPkcs1Sha512Id) { //"rsa_pkcs1_sha512"
                return NamedSignatureRsaPkcs1Sha512;
            } else if (id == SignatureEcdsaSecp256r1Sha256Id) { // "ecdsa_secp256r1_sha256"
                return NamedSignatureEcdsaSecp256r1Sha256;
            } else if (id == SignatureEcdsaSecp384r1Sha384Id) { //"ecdsa_secp384r1_sha384"
                return NamedSignatureEcdsaSecp384r1Sha384;
            } else if (id == SignatureEcdsaSecp521r1Sha512Id) { //"ecdsa_secp521r1_sha512"
                return NamedSignatureEcdsaSecp521r1Sha512;
            } else if (id == SignatureRsaPssSha256Id) { //"rsa_pss_sha256"
                return NamedSignatureRsaPssSha256;
            } else if (id == SignatureRsaPssSha384Id) { //"rsa_pss_sha384"
                return NamedSignatureRsaPssSha384;
            } else if (id == SignatureRsaPssSha512Id) { //"rsa_pss_sha512"
                return NamedSignatureRsaPssSha512;
            } else if (id == SignatureEd25519Id) { //"ed25519"
                return NamedSignatureEd25519;
            } else if (id == SignatureEd448Id) { //"ed448"
                return NamedSignatureEd448;
            }
            return "" + id;
        }
        /// <summary>
        /// Maps a scheme id to a hash name; ed25519 and ed448 return an empty string, and an id
        /// without a case throws MailException instead of returning.
        /// </summary>
        internal static string GetSignatureHashName(int id) {
            //Determine Hash Algorithm name.
            string hashName = "";
            switch (id) {
                case SignatureRsaPkcs1Sha256Id: //"rsa_pkcs1_sha256"
                    hashName = "SHA256";
                break;
                case SignatureRsaPkcs1Sha384Id: //"rsa_pkcs1_sha384"
                    hashName = "SHA384";
                break;
                case SignatureRsaPkcs1Sha512Id: //"rsa_pkcs1_sha512"
                    hashName = "SHA512";
                break;
                case SignatureEcdsaSecp256r1Sha256Id: // "ecdsa_secp256r1_sha256"
                    hashName = "SHA256";
                break;
                case SignatureEcdsaSecp384r1Sha384Id: //"ecdsa_secp384r1_sha384"
                    hashName = "SHA384";
                break;
                case SignatureEcdsaSecp521r1Sha512Id: //"ecdsa_secp521r1_sha512"
                    hashName = "SHA512";
                break;
                case SignatureRsaPssSha256Id: //"rsa_pss_sha256"
                case SignatureRsaPssRsaeSha256Id:
                    hashName = "SHA256";
                break;
                case SignatureRsaPssSha384Id: //"rsa_pss_sha384"
                case SignatureRsaPssRsaeSha384Id:
                    hashName = "SHA384";
                break;
                case SignatureRsaPssSha512Id: //"rsa_pss_sha512"
                case SignatureRsaPssRsaeSha512Id:
                    hashName = "SHA512";
                break;
                case SignatureEd25519Id: //"ed25519"
                case SignatureEd448Id: //"ed448"
                    hashName = "";
                break;
                case SignatureSha1DsaId: // 0x0201:
                    hashName = "SHA1";
                break;
                case SignatureSha1EcdsaId: //0x203:
                    hashName = "SHA1";
                break;
                default:
#pragma warning disable CS0618
                    throw new MailException("Unknown signature scheme:" + id);
            }
            return hashName;
        }
        /// <summary>
        /// Compares the name against ten group names, five finite-field then five elliptic-curve,
        /// ignoring case, so "FFDHE_3072" gives 0x0101; an unknown name throws MailException with
        /// the name in its message.
        /// </summary>
        internal static int GetGroupId(string name) { //->to number
            //named group
            if (CodecUtilities.EqualsIgnoreCase(name,NamedGroupFfdhe2048)) { //"ffdhe_2048"
                return FfdheGroup2048Id;
            } else if (CodecUtilities.EqualsIgnoreCase(name, NamedGroupFfdhe3072)) { //"ffdhe_3072"
                return FfdheGroup3072Id;
            } else if (CodecUtilities.EqualsIgnoreCase(name, NamedGroupFfdhe4096)) { //"ffdhe_4096"
                return FfdheGroup4096Id;
            } else if (CodecUtilities.EqualsIgnoreCase(name, NamedGroupFfdhe6144)) { // "ffdhe_6144"
                return FfdheGroup6144Id;
            } else if (CodecUtilities.EqualsIgnoreCase(name, NamedGroupFfdhe8192)) { //"ffdhe_8192"
                return FfdheGroup8192Id;
            } else if (CodecUtilities.EqualsIgnoreCase(name, NamedGroupSecp256r1)) { // = "ecdhe_secp256r1"
                return GroupIdX25519Low;
            } else if (CodecUtilities.EqualsIgnoreCase(name, NamedGroupSecp384r1)) { // = "ecdhe_secp384r1"
                return GroupIdP256Low;
            } else if (CodecUtilities.EqualsIgnoreCase(name, NamedGroupSecp521r1)) { // = "ecdhe_secp521r1"
                return GroupIdP384Low;
            } else if (CodecUtilities.EqualsIgnoreCase(name, NamedGroupX25519)) { // = "ecdhe_x25519"
                return GroupIdX25519;
            } else if (CodecUtilities.EqualsIgnoreCase(name, NamedGroupX448)) { //"ecdhe_x448"
                return GroupIdX448;
            }
#pragma warning disable CS0618
            throw new MailException("Not supported group:" + name);
        }
        /// <summary>
        /// The inverse of GetGroupId for the same ten ids; an unknown id is not an error but
        /// returns descriptive text, so 31 gives "Unknown group name for id: 31", which has the
        /// same type as a real name.
        /// </summary>
        internal static string GetGroupName(int id) { //-> to name
            if (id == FfdheGroup2048Id) { //"ffdhe_2048"
                return NamedGroupFfdhe2048;
            } else if (id == FfdheGroup3072Id) { //"ffdhe_3072"
                return NamedGroupFfdhe3072;
            } else if (id == FfdheGroup4096Id) { //"ffdhe_4096"
                return NamedGroupFfdhe4096;
            } else if (id == FfdheGroup6144Id) { //"ffdhe_6144"
                return NamedGroupFfdhe6144;
            } else if (id == FfdheGroup8192Id) { //"ffdhe_8192"
                return NamedGroupFfdhe8192;
            } else if (id == GroupIdX25519Low) { //"ecdhe_secp256r1"
                return NamedGroupSecp256r1;
            } else if (id == GroupIdP256Low) { //"ecdhe_secp384r1"
                return NamedGroupSecp384r1;
            } else if (id == GroupIdP384Low) { //"ecdhe_secp521r1"
                return NamedGroupSecp521r1;
            } else if (id == GroupIdX25519) { //"ecdhe_x25519"
                return NamedGroupX25519;
            } else if (id == GroupIdX448) { //"ecdhe_x448"
                return NamedGroupX448;
            }
            return "Unknown group name for id: " + id;
        }
        /// <summary>
        /// Returns a key size in bits for eight of the ten group ids; GroupIdX25519 (29),
        /// GroupIdX448 (30) and every other id reach the MailException below.
        /// </summary>
        internal static int GetGroupKeySize(int id) { //-> key size
            //named group
            if (id == FfdheGroup2048Id) { //"ffdhe_2048"
                return 2048;
            } else if (id == FfdheGroup3072Id) { //"ffdhe_3072"
                return 3072;
            } else if (id == FfdheGroup4096Id) { //"ffdhe_4096"
                return 4096;
            } else if (id == FfdheGroup6144Id) { //"ffdhe_6144"
                return 6144;
            } else if (id == FfdheGroup8192Id) { //"ffdhe_8192"
                return 8192;
            } else if (id == GroupIdX25519Low) { //"256"
                // Returns the constant FfdheGroup2048Id, whose value 0x0100 is 256, for id 23.
                return FfdheGroup2048Id;
            } else if (id == GroupIdP256Low) { //"384"
                return 384;
            } else if (id == GroupIdP384Low) { //"521"
                return 521;
            }
#pragma warning disable CS0618
            throw new MailException("Not supported gid:" + id);
        }

}
}
