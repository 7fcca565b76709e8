/*
 * Converts key material between .NET key parameter structures, ASN.1 BER encodings and labeled PEM
 * text, and converts X.509 alternative names, key usage, extended key usage and
 * certificate-request attributes to and from readable strings. Each encoder builds its structure
 * with BerCodec, nesting either by appending a separate child codec or by paired Begin/End calls
 * on one codec, then hands the bytes to CodecUtilities for PEM armour. The PKCS#8 and public-key
 * exporters either reuse the PKCS#1 encoder's bytes or build the algorithm identifier themselves.
 * Request extensions flow from ParseRequestAttributes to ToExtensions to FormatExtensions, which
 * calls FormatSubjectAltNames for alternative names.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Asn1Codec
{
	partial class KeyFormatter
	{
		/// <summary>
		/// Walks the chain from the top and returns the label of the first OID that matches
		/// exactly, so the order of the tests decides which label an OID gets; for example
		/// "1.2.840.113549.1.1.11" yields "RSA_SHA256RSA". An OID not in the chain, such as
		/// "1.2.3", comes back unchanged, so the result can always be displayed. Matching is
		/// ordinal with no trimming, and a null argument throws because Equals is called on it.
		/// </summary>
		public static string MapOidToName(string oid)
		{
			if (oid.Equals("1.2.840.113549")) return "RSA";
			else if (oid.Equals("1.2.840.113549.1")) return "PKCS";
			else if (oid.Equals("1.2.840.113549.2")) return "RSA_HASH";
			else if (oid.Equals("1.2.840.113549.3")) return "RSA_ENCRYPT";
			else if (oid.Equals("1.2.840.113549.1.1")) return "PKCS_1";
			else if (oid.Equals("1.2.840.113549.1.2")) return "PKCS_2";
			else if (oid.Equals("1.2.840.113549.1.3")) return "PKCS_3";
			else if (oid.Equals("1.2.840.113549.1.4")) return "PKCS_4";
			else if (oid.Equals("1.2.840.113549.1.5")) return "PKCS_5";
			else if (oid.Equals("1.2.840.113549.1.6")) return "PKCS_6";
			else if (oid.Equals("1.2.840.113549.1.7")) return "PKCS_7";
			else if (oid.Equals("1.2.840.113549.1.8")) return "PKCS_8";
			else if (oid.Equals("1.2.840.113549.1.9")) return "PKCS_9";
			else if (oid.Equals("1.2.840.113549.1.10")) return "PKCS_10";
			else if (oid.Equals("1.2.840.113549.1.12")) return "PKCS_12";
			else if (oid.Equals("1.2.840.113549.1.1.2")) return "RSA_MD2";
			else if (oid.Equals("1.2.840.113549.1.1.3")) return "RSA_MD4";
			else if (oid.Equals("1.2.840.113549.1.1.4")) return "RSA_MD5";
			else if (oid.Equals("1.2.840.113549.1.1.1")) return "RSA_RSA";
			else if (oid.Equals("1.2.840.113549.1.1.2")) return "RSA_MD2RSA";
			else if (oid.Equals("1.2.840.113549.1.1.3")) return "RSA_MD4RSA";
			else if (oid.Equals("1.2.840.113549.1.1.4")) return "RSA_MD5RSA";
			else if (oid.Equals("1.2.840.113549.1.1.5")) return "RSA_SHA1RSA";
			else if (oid.Equals("1.2.840.113549.1.1.6")) return "RSA_SETOAEP_RSA";
			else if (oid.Equals("1.2.840.113549.1.1.11")) return "RSA_SHA256RSA";
			else if (oid.Equals("1.2.840.113549.1.1.12")) return "RSA_SHA384RSA";
			else if (oid.Equals("1.2.840.113549.1.1.13")) return "RSA_SHA512RSA";
			else if (oid.Equals("1.2.840.113549.1.1.14")) return "RSA_SHA224RSA";
			else if (oid.Equals("1.2.840.113549.1.3.1")) return "RSA_DH";
			else if (oid.Equals("1.2.840.113549.1.7.1")) return "RSA_data";
			else if (oid.Equals("1.2.840.113549.1.7.2")) return "RSA_signedData";
			else if (oid.Equals("1.2.840.113549.1.7.3")) return "RSA_envelopedData";
			else if (oid.Equals("1.2.840.113549.1.7.4")) return "RSA_signEnvData";
			else if (oid.Equals("1.2.840.113549.1.7.5")) return "RSA_digestedData";
			else if (oid.Equals("1.2.840.113549.1.7.5")) return "RSA_hashedData";
			else if (oid.Equals("1.2.840.113549.1.7.6")) return "RSA_encryptedData";
			else if (oid.Equals("1.2.840.113549.1.9.1")) return "RSA_emailAddr";
			else if (oid.Equals("1.2.840.113549.1.9.2")) return "RSA_unstructName";
			else if (oid.Equals("1.2.840.113549.1.9.3")) return "RSA_contentType";
			else if (oid.Equals("1.2.840.113549.1.9.4")) return "RSA_messageDigest";
			else if (oid.Equals("1.2.840.113549.1.9.5")) return "RSA_signingTime";
			else if (oid.Equals("1.2.840.113549.1.9.6")) return "RSA_counterSign";
			else if (oid.Equals("1.2.840.113549.1.9.7")) return "RSA_challengePwd";
			else if (oid.Equals("1.2.840.113549.1.9.8")) return "RSA_unstructAddr";
			else if (oid.Equals("1.2.840.113549.1.9.9")) return "RSA_extCertAttrs";
			else if (oid.Equals("1.2.840.113549.1.9.15")) return "RSA_SMIMECapabilities";
			else if (oid.Equals("1.2.840.113549.1.9.15.1")) return "RSA_preferSignedData";
			else if (oid.Equals("1.2.840.113549.3.2")) return "RSA_RC2CBC";
			else if (oid.Equals("1.2.840.113549.3.4")) return "RSA_RC4";
			else if (oid.Equals("1.2.840.113549.3.7")) return "RSA_DES_EDE3_CBC";
			else if (oid.Equals("1.2.840.113549.3.9")) return "RSA_RC5_CBCPad";
			else if (oid.Equals("1.2.840.10046")) return "ANSI_x942";
			else if (oid.Equals("1.2.840.10046.2.1")) return "ANSI_x942_DH";
			else if (oid.Equals("1.2.840.10040")) return "X957";
			else if (oid.Equals("1.2.840.10040.4.1")) return "X957_DSA";
			else if (oid.Equals("1.2.840.10040.4.3")) return "DATA_STRUCTURE";
			else if (oid.Equals("2.16.840.1.101.3.4.3.2")) return "dsa-with-sha256";
			else if (oid.Equals("2.5")) return "DS";
			else if (oid.Equals("2.5.8")) return "DSALG";
			else if (oid.Equals("2.5.8.1")) return "DSALG_CRPT";
			else if (oid.Equals("2.5.8.2")) return "DSALG_HASH";
			else if (oid.Equals("2.5.8.3")) return "DSALG_SIGN";
			else if (oid.Equals("2.5.8.1.1")) return "DSALG_RSA";
			else if (oid.Equals("1.3.14")) return "OIW";
			else if (oid.Equals("1.3.14.3.2")) return "OIWSEC";
			else if (oid.Equals("1.3.14.3.2.2")) return "OIWSEC_md4RSA";
			else if (oid.Equals("1.3.14.3.2.3")) return "OIWSEC_md5RSA";
			else if (oid.Equals("1.3.14.3.2.4")) return "OIWSEC_md4RSA2";
			else if (oid.Equals("1.3.14.3.2.6")) return "OIWSEC_desECB";
			else if (oid.Equals("1.3.14.3.2.7")) return "OIWSEC_desCBC";
			else if (oid.Equals("1.3.14.3.2.8")) return "OIWSEC_desOFB";
			else if (oid.Equals("1.3.14.3.2.9")) return "OIWSEC_desCFB";
			else if (oid.Equals("1.3.14.3.2.10")) return "OIWSEC_desMAC";
			else if (oid.Equals("1.3.14.3.2.11")) return "OIWSEC_rsaSign";
			else if (oid.Equals("1.3.14.3.2.12")) return "OIWSEC_dsa";
			else if (oid.Equals("1.3.14.3.2.13")) return "OIWSEC_shaDSA";
			else if (oid.Equals("1.3.14.3.2.14")) return "OIWSEC_mdc2RSA";
			else if (oid.Equals("1.3.14.3.2.15")) return "OIWSEC_shaRSA";
			else if (oid.Equals("1.3.14.3.2.16")) return "OIWSEC_dhCommMod";
			else if (oid.Equals("1.3.14.3.2.17")) return "OIWSEC_desEDE";
			else if (oid.Equals("1.3.14.3.2.18")) return "OIWSEC_sha";
			else if (oid.Equals("1.3.14.3.2.19")) return "OIWSEC_mdc2";
			else if (oid.Equals("1.3.14.3.2.20")) return "OIWSEC_dsaComm";
			else if (oid.Equals("1.3.14.3.2.21")) return "OIWSEC_dsaCommSHA";
			else if (oid.Equals("1.3.14.3.2.22")) return "OIWSEC_rsaXchg";
			else if (oid.Equals("1.3.14.3.2.23")) return "OIWSEC_keyHashSeal";
			else if (oid.Equals("1.3.14.3.2.24")) return "OIWSEC_md2RSASign";
			else if (oid.Equals("1.3.14.3.2.25")) return "OIWSEC_md5RSASign";
			else if (oid.Equals("1.3.14.3.2.26")) return "OIWSEC_sha1";
			else if (oid.Equals("1.3.14.3.2.27")) return "OIWSEC_dsaSHA1";
			else if (oid.Equals("1.3.14.3.2.28")) return "OIWSEC_dsaCommSHA1";
			else if (oid.Equals("1.3.14.3.2.29")) return "OIWSEC_sha1RSASign";
			else if (oid.Equals("1.3.14.7.2")) return "OIWDIR";
			else if (oid.Equals("1.3.14.7.2.1")) return "OIWDIR_CRPT";
			else if (oid.Equals("1.3.14.7.2.2")) return "OIWDIR_HASH";
			else if (oid.Equals("1.3.14.7.2.3")) return "OIWDIR_SIGN";
			else if (oid.Equals("1.3.14.7.2.2.1")) return "OIWDIR_md2";
			else if (oid.Equals("1.3.14.7.2.3.1")) return "OIWDIR_md2RSA";
			else if (oid.Equals("2.16.840.1.101.2.1")) return "INFOSEC";
			else if (oid.Equals("2.16.840.1.101.2.1.1.1")) return "INFOSEC_sdnsSignature";
			else if (oid.Equals("2.16.840.1.101.2.1.1.2")) return "INFOSEC_mosaicSignature";
			else if (oid.Equals("2.16.840.1.101.2.1.1.3")) return "INFOSEC_sdnsConfidentiality";
			else if (oid.Equals("2.16.840.1.101.2.1.1.4")) return "INFOSEC_mosaicConfidentiality";
			else if (oid.Equals("2.16.840.1.101.2.1.1.5")) return "INFOSEC_sdnsIntegrity";
			else if (oid.Equals("2.16.840.1.101.2.1.1.6")) return "INFOSEC_mosaicIntegrity";
			else if (oid.Equals("2.16.840.1.101.2.1.1.7")) return "INFOSEC_sdnsTokenProtection";
			else if (oid.Equals("2.16.840.1.101.2.1.1.8")) return "INFOSEC_mosaicTokenProtection";
			else if (oid.Equals("2.16.840.1.101.2.1.1.9")) return "INFOSEC_sdnsKeyManagement";
			else if (oid.Equals("2.16.840.1.101.2.1.1.10")) return "INFOSEC_mosaicKeyManagement";
			else if (oid.Equals("2.16.840.1.101.2.1.1.11")) return "INFOSEC_sdnsKMandSig";
			else if (oid.Equals("2.16.840.1.101.2.1.1.12")) return "INFOSEC_mosaicKMandSig";
			else if (oid.Equals("2.16.840.1.101.2.1.1.13")) return "INFOSEC_SuiteASignature";
			else if (oid.Equals("2.16.840.1.101.2.1.1.14")) return "INFOSEC_SuiteAConfidentiality";
			else if (oid.Equals("2.16.840.1.101.2.1.1.15")) return "INFOSEC_SuiteAIntegrity";
			else if (oid.Equals("2.16.840.1.101.2.1.1.16")) return "INFOSEC_SuiteATokenProtection";
			else if (oid.Equals("2.16.840.1.101.2.1.1.17")) return "INFOSEC_SuiteAKeyManagement";
			else if (oid.Equals("2.16.840.1.101.2.1.1.18")) return "INFOSEC_SuiteAKMandSig";
			else if (oid.Equals("2.16.840.1.101.2.1.1.19")) return "INFOSEC_mosaicUpdatedSig";
			else if (oid.Equals("2.16.840.1.101.2.1.1.20")) return "INFOSEC_mosaicKMandUpdSig";
			else if (oid.Equals("2.16.840.1.101.2.1.1.21")) return "INFOSEC_mosaicUpdatedInteg";
			else return oid;
		}

		/// <summary>
		/// Gets PEM bytes from EncodeRsaKey and decodes them as UTF-8 text.
		/// </summary>
		public static string ExportRsaPem(RSAParameters parameters)
		{
			return CodecUtilities.DecodeUtf8Bytes(EncodeRsaKey(parameters, true));
		}

		/// <summary>
		/// Writes the RSA fields into one BER SEQUENCE in PKCS#1 order: version, modulus, public
		/// exponent, private exponent, the two primes, the two CRT exponents and the coefficient. A
		/// field that is null or empty is skipped entirely, not written as zero, so parameters
		/// holding only Modulus and Exponent become the two-integer public form.
		/// </summary>
		public static byte[] EncodeRsaKey(RSAParameters parameters, bool asPem)
		{
			BerCodec encoder = new BerCodec();
			encoder.MarkAsSequence();
			// A key counts as private if it has D, or both P and Q; this one test chooses both the
			// leading version integer and the PEM label, so the two always agree.
			bool isPrivate = (parameters.D != null && parameters.D.Length > 0) || (parameters.P != null && parameters.P.Length > 0 && parameters.Q != null && parameters.Q.Length > 0);
			if (isPrivate)
			{
				// The version 0 integer belongs only to the private structure; the public form
				// starts directly with the modulus.
				encoder.WriteIntegerValue(0);
			}
			if (parameters.Modulus != null && parameters.Modulus.Length > 0)
			{
				encoder.WriteBigIntegerBytes(parameters.Modulus);
			}
			if (parameters.Exponent != null && parameters.Exponent.Length > 0)
			{
				encoder.WriteBigIntegerBytes(parameters.Exponent);
			}
			if (parameters.D != null && parameters.D.Length > 0)
			{
				encoder.WriteBigIntegerBytes(parameters.D);
			}
			if (parameters.P != null && parameters.P.Length > 0)
			{
				encoder.WriteBigIntegerBytes(parameters.P);
			}
			if (parameters.Q != null && parameters.Q.Length > 0)
			{
				encoder.WriteBigIntegerBytes(parameters.Q);
			}
			if (parameters.DP != null && parameters.DP.Length > 0)
			{
				encoder.WriteBigIntegerBytes(parameters.DP);
			}
			if (parameters.DQ != null && parameters.DQ.Length > 0)
			{
				encoder.WriteBigIntegerBytes(parameters.DQ);
			}
			if (parameters.InverseQ != null && parameters.InverseQ.Length > 0)
			{
				encoder.WriteBigIntegerBytes(parameters.InverseQ);
			}
			if (asPem)
			{
				// The label becomes "RSA PRIVATE KEY" or "RSA PUBLIC KEY" according to isPrivate.
				return CodecUtilities.EncodePemLabeled(encoder.GetEncodedBytes(), "RSA " + (isPrivate ? "PRIVATE" : "PUBLIC") + " KEY");
			}
			// Without PEM the bare encoding is returned, which ExportRsaPkcs8Pem embeds inside its
			// own wrapper.
			return encoder.GetEncodedBytes();
		}

		/// <summary>
		/// Same path as ExportRsaPem, for DSA parameters.
		/// </summary>
		public static string ExportDsaPem(DSAParameters parameters)
		{
			return CodecUtilities.DecodeUtf8Bytes(EncodeDsaKey(parameters, true));
		}

		/// <summary>
		/// Writes a flat SEQUENCE of version (private only), P, Q, G, Y and X, skipping any field
		/// that is null or empty. The private test looks at X alone, so parameters with Y but no X
		/// produce a sequence labeled "DSA PUBLIC KEY".
		/// </summary>
		public static byte[] EncodeDsaKey(DSAParameters parameters, bool asPem)
		{
			BerCodec encoder = new BerCodec();
			encoder.MarkAsSequence();
			bool isPrivate = parameters.X != null && parameters.X.Length > 0;
			if (isPrivate)
			{
				encoder.WriteIntegerValue(0);
			}
			if (parameters.P != null && parameters.P.Length > 0)
			{
				encoder.WriteBigIntegerBytes(parameters.P);
			}
			if (parameters.Q != null && parameters.Q.Length > 0)
			{
				encoder.WriteBigIntegerBytes(parameters.Q);
			}
			if (parameters.G != null && parameters.G.Length > 0)
			{
				encoder.WriteBigIntegerBytes(parameters.G);
			}
			if (parameters.Y != null && parameters.Y.Length > 0)
			{
				encoder.WriteBigIntegerBytes(parameters.Y);
			}
			if (parameters.X != null && parameters.X.Length > 0)
			{
				encoder.WriteBigIntegerBytes(parameters.X);
			}
			if (asPem)
			{
				return CodecUtilities.EncodePemLabeled(encoder.GetEncodedBytes(), "DSA " + (isPrivate ? "PRIVATE" : "PUBLIC") + " KEY");
			}
			return encoder.GetEncodedBytes();
		}

		/// <summary>
		/// Wraps the PKCS#1 bytes from EncodeRsaKey in a PKCS#8 PrivateKeyInfo or a
		/// SubjectPublicKeyInfo: an optional version 0, an AlgorithmIdentifier holding the
		/// rsaEncryption OID with a NULL parameter, then the inner key bytes. Private keys carry
		/// them under tag 4 (OCTET STRING) and public keys under tag 3 (BIT STRING), and the PEM
		/// label is the generic "PRIVATE KEY" or "PUBLIC KEY".
		/// </summary>
		public static string ExportRsaPkcs8Pem(RSAParameters parameters)
		{
			BerCodec encoder = new BerCodec();
			encoder.MarkAsSequence();
			// Uses the same test as EncodeRsaKey, so a private inner structure always lands in the
			// private wrapper and a public one in the public wrapper.
			bool isPrivate = (parameters.D != null && parameters.D.Length > 0) || (parameters.P != null && parameters.P.Length > 0 && parameters.Q != null && parameters.Q.Length > 0);
			byte[] keyBytes = EncodeRsaKey(parameters, false);
			if (isPrivate)
			{
				encoder.WriteIntegerValue(0);
			}
			BerCodec algorithm = new BerCodec();
			algorithm.MarkAsSequence();
			algorithm.WriteOid("1.2.840.113549.1.1.1");
			algorithm.WriteNull();
			// The algorithm identifier is built in its own codec and appended as a child, so its
			// SEQUENCE encloses only the OID and the NULL.
			encoder.AppendReader(algorithm);
			if (isPrivate)
			{
				encoder.WriteOctetBytes(keyBytes, 4);
			}
			else
			{
				encoder.WriteUnsignedBytes(keyBytes, 3);
			}
			return CodecUtilities.DecodeUtf8Bytes(CodecUtilities.EncodePemLabeled(encoder.GetEncodedBytes(), isPrivate ? "PRIVATE KEY" : "PUBLIC KEY"));
		}

		/// <summary>
		/// Builds PKCS#8 or SubjectPublicKeyInfo for DSA. Unlike the RSA version, P, Q and G go
		/// into the algorithm identifier as a nested parameter SEQUENCE, and only the single secret
		/// X or public value Y is encoded as an INTEGER and then wrapped.
		/// </summary>
		public static string ExportDsaPkcs8Pem(DSAParameters parameters)
		{
			BerCodec encoder = new BerCodec();
			encoder.MarkAsSequence();
			bool isPrivate = parameters.X != null && parameters.X.Length > 0;
			if (isPrivate)
			{
				encoder.WriteIntegerValue(0);
			}
			BerCodec algorithm = new BerCodec();
			algorithm.MarkAsSequence();
			algorithm.WriteOid("1.2.840.10040.4.1");
			BerCodec domainParameters = new BerCodec();
			domainParameters.MarkAsSequence();
			// The domain parameters are written without the presence test used in EncodeDsaKey, so
			// they are part of the output for both private and public exports.
			domainParameters.WriteBigIntegerBytes(parameters.P);
			domainParameters.WriteBigIntegerBytes(parameters.Q);
			domainParameters.WriteBigIntegerBytes(parameters.G);
			algorithm.AppendReader(domainParameters);
			encoder.AppendReader(algorithm);
			if (isPrivate)
			{
				// The value is first encoded as a complete INTEGER in a separate codec, and those
				// encoded bytes, not the raw number, become the content of the OCTET STRING here
				// or the BIT STRING in the public branch.
				BerCodec privateValue = new BerCodec();
				privateValue.WriteBigIntegerBytes(parameters.X);
				encoder.WriteOctetBytes(privateValue.GetEncodedBytes(), 4);
			}
			else
			{
				BerCodec publicValue = new BerCodec();
				publicValue.WriteBigIntegerBytes(parameters.Y);
				encoder.WriteUnsignedBytes(publicValue.GetEncodedBytes(), 3);
			}
			return CodecUtilities.DecodeUtf8Bytes(CodecUtilities.EncodePemLabeled(encoder.GetEncodedBytes(), isPrivate ? "PRIVATE KEY" : "PUBLIC KEY"));
		}

		/// <summary>
		/// Returns an empty string for any curve id other than the seven handled below, so callers
		/// must treat "" as unsupported. Otherwise it writes a SEQUENCE with an optional version 0,
		/// an AlgorithmIdentifier of the EC public-key OID plus the curve OID, and then either an
		/// OCTET STRING holding an ECPrivateKey or the public point as a BIT STRING. Nesting here
		/// comes from Begin and End calls on a single codec, so moving any of those calls changes
		/// the structure.
		/// </summary>
		public static string ExportEcPem(EcKeyData key, bool publicOnly)
		{
			if (key.CurveId != 0 && key.CurveId != 1 && key.CurveId != 2 && key.CurveId != 10 && key.CurveId != 9 && key.CurveId != 8 && key.CurveId != 7)
			{
				return ("");
			}
			// publicOnly forces a public export even when the private scalar is available.
			bool isPrivate = !publicOnly && key.PrivateKey != null && key.PrivateKey.Length > 0;
			BerCodec encoder = new BerCodec();
			// Coordinate size for the chosen curve, passed to PadToLength for both X and Y; for
			// CurveId 1 it is 48 and for CurveId 2 it is 66.
			int coordinateLength = 32;
			encoder.BeginSequence();
			if (isPrivate) {
				encoder.WriteIntegerValue(0);
			}
			encoder.BeginSequence();
			encoder.WriteOid(CngEccKey.OidEcPublicKey);
			if (key.CurveId == 0) {
				encoder.WriteOid(EcKeyData.OidCurve256);
				coordinateLength = 32;
			} else if (key.CurveId == 1) {
				encoder.WriteOid(EcKeyData.OidCurve384);
				coordinateLength = 48;
			} else if (key.CurveId == 2) {
				encoder.WriteOid(EcKeyData.OidCurve521);
				coordinateLength = 66;
			} else if (key.CurveId == 10) {
				encoder.WriteOid(EcKeyData.OidCurve256K);
				coordinateLength = 32;
			} else if (key.CurveId == 9) {
				encoder.WriteOid(EcKeyData.OidCurve224);
				coordinateLength = 28;
			} else if (key.CurveId == 8) {
				encoder.WriteOid(EcKeyData.OidCurve192);
				coordinateLength = 24;
			} else if (key.CurveId == 7) {
				encoder.WriteOid(EcKeyData.OidCurve160);
				coordinateLength = Sha1Length;
			}
			encoder.BeginSetOf();
			if (isPrivate) {
				encoder.BeginConstructed(4);
				encoder.BeginSequence();
				// The inner ECPrivateKey starts with version 1, then the private scalar as an
				// OCTET STRING (tag 4).
				encoder.WriteIntegerValue(1);
				encoder.WriteBytesWithLength(key.PrivateKey, 4);
				// Inside the private structure the public point is optional and is added only when
				// both coordinates are present; tag 161 (0xA1) is the explicit [1] context tag
				// that wraps its BIT STRING.
				if (key.X != null && key.X.Length > 0 && key.Y != null && key.Y.Length > 0) {
					ByteBuffer publicPoint = new ByteBuffer();
					// The leading byte 4 marks an uncompressed point: 0x04 followed by X and then
					// Y.
					publicPoint.AppendByte(4);
					publicPoint.Append(EcKeyData.PadToLength(key.X, coordinateLength));
					publicPoint.Append(EcKeyData.PadToLength(key.Y, coordinateLength));
					encoder.BeginConstructed(161);
					encoder.WriteUnsignedBytes(publicPoint.ToArray(), 3);
					encoder.EndConstructed();
				}
				encoder.BeginSetOf();
				encoder.EndConstructed();
			} else {
				// The public branch writes the same uncompressed point straight into the BIT
				// STRING of the outer structure, without the presence test used in the private
				// branch.
				ByteBuffer publicPoint = new ByteBuffer();
				publicPoint.AppendByte(4);
				publicPoint.Append(EcKeyData.PadToLength(key.X, coordinateLength));
				publicPoint.Append(EcKeyData.PadToLength(key.Y, coordinateLength));
				encoder.WriteUnsignedBytes(publicPoint.ToArray(), 3);
			}
			encoder.BeginSetOf();
			return CodecUtilities.DecodeUtf8Bytes(CodecUtilities.EncodePemLabeled(encoder.GetEncodedBytes(), isPrivate ? "PRIVATE KEY" : "PUBLIC KEY"));
		}

		/// <summary>
		/// Handles EdDSA and Montgomery-curve keys only, returning "" for anything else. The
		/// algorithm OID alone names the curve, so no parameters follow it. The private form nests
		/// the raw private key as an OCTET STRING inside the outer OCTET STRING, and the public
		/// form puts RawPublicKey straight into the BIT STRING.
		/// </summary>
		public static string ExportGenericKeyPem(EcKeyData key, bool publicOnly)
		{
			if (!key.IsEdDsa() && !key.IsMontgomeryCurve()) {
				return "";
			}
			bool isPrivate = !publicOnly && key.PrivateKey != null && key.PrivateKey.Length > 0;
			bool hasPublicKey = key.RawPublicKey != null && key.RawPublicKey.Length > 0;
			BerCodec encoder = new BerCodec();
			encoder.BeginSequence();
			if (isPrivate) {
				// Version 1 is written when the public key is included and version 0 otherwise,
				// since the optional public-key field belongs only to the version 1 form.
				encoder.WriteIntegerValue(hasPublicKey ? 1 : 0);
			}
			encoder.BeginSequence();
			encoder.WriteOid(key.GetAlgorithmOid());
			encoder.BeginSetOf();
			if (isPrivate) {
				encoder.BeginConstructed(4);
				encoder.WriteBytesWithLength(key.PrivateKey, 4);
				encoder.EndConstructed();
				if (hasPublicKey) {
					// Tag 129 (0x81) is the implicit [1] context tag for the optional public key.
					encoder.WriteBytesWithLength(key.RawPublicKey, 129);
				}
			} else {
				encoder.WriteUnsignedBytes(key.RawPublicKey, 3);
			}
			encoder.BeginSetOf();
			return CodecUtilities.DecodeUtf8Bytes(CodecUtilities.EncodePemLabeled(encoder.GetEncodedBytes(), isPrivate ? "PRIVATE KEY" : "PUBLIC KEY"));
		}

		public static SubjectAltNameList ParseSubjectAltNames(string names)
		{
			SubjectAltNameList list = new SubjectAltNameList();
			foreach (string entry in CodecUtilities.SplitByChars(names, ","))
			{
				int separator = entry.IndexOf(':');
				// An entry with no colon (IndexOf gives -1), or with nothing before the colon, is
				// rejected.
				if (separator <= 0 || separator >= entry.Length)
				{
					throw new MailException("Bad format in SubjectAltNames");
				}
				string type = CodecUtilities.SubstringRange(entry, 0, separator).ToLower(System.Globalization.CultureInfo.InvariantCulture);
				string value = CodecUtilities.SubstringFrom(entry, separator + 1);
				int nameType = 0;
				Asn1Encoder nameEntry = new GeneralName();
				((GeneralName)nameEntry).NameValue = value;
				// The numbers are GeneralName choice numbers: 1 email, 2 DNS, 6 URI, 7 IP address,
				// 8 registered ID.
				if (type.StartsWith("email", StringComparison.Ordinal))
				{
					nameType = 1;
				}
				else if (type.StartsWith("uri", StringComparison.Ordinal))
				{
					nameType = 6;
				}
				else if (type.StartsWith("dns", StringComparison.Ordinal))
				{
					nameType = 2;
				}
				else if (type.StartsWith("rid", StringComparison.Ordinal))
				{
					nameType = 8;
				}
				else if (type.StartsWith("ip", StringComparison.Ordinal))
				{
					nameType = 7;
				}
				else if (type.StartsWith("dirname", StringComparison.Ordinal))
				{
					// Directory names, like any unmatched type, are rejected with an error naming
					// the type.
					throw new MailException((type + " not supported."));
				}
				else
				{
					throw new MailException((type + " not supported."));
				}
				// OR-ing 128 (0x80) makes the tag context-specific, so a DNS name gets tag 0x82
				// and an email 0x81.
				nameEntry.SetTag(nameType | 128);
				list.AddChild(nameEntry);
			}
			return list;
		}

		/// <summary>
		/// Decodes an encoded GeneralNames value and rebuilds the "type:value" list that
		/// ParseSubjectAltNames reads, joined by commas with no spaces. Names whose value is null
		/// are skipped. Type 0 is emitted as the bare value and type 4 with "dirname:", a prefix
		/// ParseSubjectAltNames does not accept back, and any type outside 0, 1, 2, 4, 6, 7 and 8
		/// throws.
		/// </summary>
		public static string FormatSubjectAltNames(byte[] data)
		{
			SubjectAltNameList list = new SubjectAltNameList();
			list.Decode(data);
			string result = "";
			for (int i = 0; i < list.GetChildCount(); i++)
			{
				GeneralName name = (GeneralName)list.GetChild(i);
				if (name.NameValue != null)
				{
					if (result.Length > 0)
					{
						result += ",";
					}
					switch (name.NameType)
					{
					case 0:
						break;
					case 1:
						result += "email:";
						break;
					case 2:
						result += "dns:";
						break;
					case 4:
						result += "dirname:";
						break;
					case 6:
						result += "uri:";
						break;
					case 7:
						result += "ip:";
						break;
					case 8:
						result += "rid:";
						break;
					default:
						throw new MailException("SubjectAltName type is not supported.");
					}
					result += name.NameValue;
				}
			}
			return result;
		}

		/// <summary>
		/// Builds a request attribute with the PKCS#9 extensionRequest OID whose value bytes are
		/// the encoded alternative-name list; format errors in names propagate from
		/// ParseSubjectAltNames. ParseRequestAttributes picks attributes out by this same OID.
		/// </summary>
		public static Asn1Attribute CreateExtensionRequest(string names)
		{
			SubjectAltNameList altNames = ParseSubjectAltNames(names);
			return new Asn1Attribute {
			AttributeType = {
				Oid = "1.2.840.113549.1.9.14"
			},
			AttributeValues = {
				Bytes = altNames.Encode()
			}
		};
		}

		// round the bit length up to a multiple of 8
		public static int GetKeyBitLength(byte[] value)
		{
			// Example: a 2047-bit value gives (2047 + 7) / 8 * 8 = 2048, and a 2049-bit value
			// gives 2056.
			return (new BigNumber(value).BitLength() + 7) / 8 * 8;
		}

		/// <summary>
		/// Chooses by the type of the decoded key element: RSA uses its modulus, while a bare
		/// INTEGER (the DSA case in ImportPublicKey) and a BIT STRING use their own bytes. Any
		/// other element type returns 0.
		/// </summary>
		public static int GetPublicKeyBits(PublicKeyInfo2 info)
		{
			Asn1Encoder key = info.KeyElement;
			if (key is RsaPublicKeyData)
			{
				return GetKeyBitLength(((RsaPublicKeyData)key).Modulus.Bytes);
			}
			if (key is Asn1BigInteger)
			{
				return GetKeyBitLength(((Asn1BigInteger)key).Bytes);
			}
			if (key is BitStringElement)
			{
				return GetKeyBitLength(((BitStringElement)key).Bytes);
			}
			return 0;
		}

		/// <summary>
		/// Gives the same labels MapOidToName uses for RSA and DSA, "IdEcPublicKey" for the EC
		/// public-key OID and "EdDSA" for the Ed25519 and Ed448 OIDs. Unknown algorithms yield an
		/// empty string rather than the OID.
		/// </summary>
		public static string GetKeyAlgorithmName(PublicKeyInfo2 info)
		{
			string oid = info.Algorithm.AlgorithmOid.Oid;
			if (oid.Equals("1.2.840.113549.1.1.1"))
			{
				return "RSA_RSA";
			}
			else if (oid.Equals("1.2.840.10040.4.1"))
			{
				return "X957_DSA";
			}
			else if (oid.Equals("1.2.840.10045.2.1"))
			{
				return "IdEcPublicKey";
			}
			else if (oid.Equals("1.3.101.112") || oid.Equals("1.3.101.113"))
			{
				return "EdDSA";
			}
			return "";
		}

		/// <summary>
		/// In FIPS mode the factory is created for a named provider, otherwise the default lookup
		/// is used. Any failure, including an unknown algorithm name, is rethrown as
		/// InvalidPaddingException carrying only the message, so callers see a single exception
		/// type.
		/// </summary>
		public static KeyFactory GetCryptoAlgorithm(string algorithm)
		{
			try
			{
				if (SignatureFactory.IsFipsMode())
				{
					return KeyFactory.CreateFactory(algorithm, "BCFIPS");
				}
				else
				{
					return KeyFactory.GetFactory(algorithm);
				}
			}
			catch (Exception ex)
			{
				throw new InvalidPaddingException(ex.Message);
			}
		}

		/// <summary>
		/// Turns a decoded SubjectPublicKeyInfo into a key object, dispatching on the key element's
		/// type as GetPublicKeyBits does: RSA structure, a bare INTEGER for DSA, or a BIT STRING
		/// for EC and EdDSA. Any failure while building the key becomes MailException code 280 with
		/// a generic message, and an unknown element type raises the same code with its own
		/// message.
		/// </summary>
		public static CryptoKey ImportPublicKey(PublicKeyInfo2 info)
		{
			CryptoKey result = null;
			Asn1Encoder key = info.KeyElement;
			if (key is RsaPublicKeyData)
			{
				try
				{
					KeyFactory factory = GetCryptoAlgorithm("RSA");
					BigNumber modulus = new BigNumber(1, ((RsaPublicKeyData)key).Modulus.Bytes);
					BigNumber exponent = new BigNumber(1, ((RsaPublicKeyData)key).PublicExponent.Bytes);
					result = factory.GeneratePublic(new RsaPublicKeySpec(modulus, exponent));
				}
				catch (Exception)
				{
					string message = "Could not validate key data.";
					throw new MailException(280, message);
				}
			}
			else if (key is Asn1BigInteger)
			{
				try
				{
					IntegerTriple parameters = new IntegerTriple();
					// The DSA domain parameters arrive as the algorithm's parameter element;
					// re-encoding it and decoding the bytes as three integers yields p, q and g in
					// that order.
					parameters.Decode(info.Algorithm.Parameters.Encode());
					BigNumber y = new BigNumber(1, ((Asn1BigInteger)key).Bytes);
					BigNumber p = new BigNumber(1, parameters.First.Bytes);
					BigNumber q = new BigNumber(1, parameters.Second.Bytes);
					BigNumber g = new BigNumber(1, parameters.Third.Bytes);
					IKeySpec spec = new DsaPublicKeySpec(y, p, q, g);
					result = GetCryptoAlgorithm("DSA").GeneratePublic(spec);
				}
				catch (Exception)
				{
					string message = "Could not validate key data.";
					throw new MailException(280, message);
				}
			}
			else if (key is BitStringElement)
			{
				try
				{
					// The curve OID comes from the algorithm parameters when they are present;
					// otherwise the algorithm OID itself is used, as for Ed25519 and Ed448 keys,
					// which carry no parameters.
					string curveOid = "";
					Asn1Encoder element = info.Algorithm.Parameters;
					if (element.IsPresent)
					{
						curveOid = ((AlgorithmIdentifierAsn)element).Oid;
					}
					if (!element.IsPresent)
					{
						element = info.Algorithm.AlgorithmOid;
						curveOid = ((AlgorithmIdentifierAsn)element).Oid;
					}
					int curveId = EcKeyData.GetCurveId(curveOid);
					// Edwards keys keep the raw bit-string bytes as the public key; any other
					// curve runs the bytes through TrimLeadingZero and DecodePoint to get X and Y
					// for EcKeyHolder.
					if (curveOid.Equals(EcKeyData.OidEd25519) || curveOid.Equals(EcKeyData.OidEd448))
					{
						EcCurveParameters curve = new EcCurveParameters(curveId);
						result = new EdKey2(((BitStringElement)key).Bytes, curve);
					}
					else
					{
						EcDomainParameters domain = CurveHelper.GetDomainParameters(curveId);
						byte[] point = CryptoHelper.TrimLeadingZero(((BitStringElement)key).Bytes);
						EcKeyData keyData = new EcKeyData();
						keyData.SetCurveOid(curveOid);
						keyData.DecodePoint(point);
						result = new EcKeyHolder(new BigNumber(1, keyData.X), new BigNumber(1, keyData.Y), domain, curveOid);
					}
				}
				catch (Exception)
				{
					string message = "Could not validate key data.";
					throw new MailException(280, message);
				}
			}
			else
			{
				throw new MailException(280, "Unrecognized public key format.");
			}
			return result;
		}

		/// <summary>
		/// info.Encode() gives the whole SubjectPublicKeyInfo, which is wrapped unchanged under the
		/// generic "PUBLIC KEY" label.
		/// </summary>
		public static string ExportPublicKeyPem(PublicKeyInfo2 info)
		{
			return CodecUtilities.DecodeUtf8Bytes(CodecUtilities.EncodePemLabeled(info.Encode(), "PUBLIC KEY"));
		}

		/// <summary>
		/// Collects extensions only from extensionRequest attributes, reading the first value of
		/// each. Children of that value are read by index until ReadChildReaderAt throws, so that
		/// exception is the loop's only exit and a value with no children adds nothing. Each child
		/// must hold the OID at position 0 and the value at position 1; Critical is marked absent,
		/// so ToExtensions reports every extension found here as non-critical.
		/// </summary>
		public static ExtensionList ParseRequestAttributes(AttributeList attributes)
		{
			ExtensionList extensions = new ExtensionList();
			for (int i = 0; i < attributes.GetChildCount(); i++)
			{
				Asn1Attribute attribute = (Asn1Attribute)attributes.GetChild(i);
				if (attribute.AttributeType.Oid.Equals("1.2.840.113549.1.9.14"))
				{
					BerCodec reader = new BerCodec(attribute.AttributeValues.GetChild(0).Bytes);
					int index = 0;
					BerCodec child = null;
					while (true)
					{
						try
						{
							child = reader.ReadChildReaderAt(index);
						}
						catch (Exception)
						{
							break;
						}
						string oid = child.ReadOidStringAt(0);
						BerCodec value = child.ReadChildReaderAt(1);
						ExtensionEntry extension = new ExtensionEntry();
						extension.ObjectId.Oid = oid;
						extension.Value.Bytes = value.Buffer;
						extension.Critical.IsPresent = false;
						extensions.AddChild(extension);
						index++;
					}
				}
			}
			return extensions;
		}

		/// <summary>
		/// Lists every attribute except extensionRequest, which FormatExtensions renders instead,
		/// as its OID on one line followed by a hex dump of its first value, indented four spaces
		/// further.
		/// </summary>
		public static string FormatRequestAttributes(string indent, AttributeList attributes)
		{
			string result = "";
			for (int i = 0; i < attributes.GetChildCount(); i++)
			{
				Asn1Attribute attribute = (Asn1Attribute)attributes.GetChild(i);
				string oid = attribute.AttributeType.Oid;
				if (!oid.Equals("1.2.840.113549.1.9.14"))
				{
					result = result + indent + oid + ":\n";
					result += FormatHexBytes(attribute.AttributeValues.GetChild(0).Bytes, indent + "    ", ":", false, 16, "\n");
				}
			}
			return result;
		}

		/// <summary>
		/// An extension counts as critical only if the flag has a value whose first byte is
		/// non-zero, in line with BER, where any non-zero BOOLEAN byte means true.
		/// </summary>
		public static Support.ObjectList ToExtensions(ExtensionList extensions)
		{
			Support.ObjectList list = new Support.ObjectList();
			for (int i = 0; i < extensions.GetChildCount(); i++)
			{
				ExtensionEntry extension = (ExtensionEntry)extensions.GetChild(i);
				list.Add(new BinaryAttachment(extension.ObjectId.Oid, extension.Value.Bytes, extension.Critical.HasValue() && extension.Critical.Bytes[0] != 0));
			}
			return list;
		}

		/// <summary>
		/// Returns "" for an empty list; otherwise a "Requested Extension:" heading, then each
		/// extension's title indented four spaces and its value eight spaces beyond indent.
		/// Well-known 2.5.29 extension OIDs get readable titles and others show the bare OID. Every
		/// value is hex-dumped except Subject Alternative Name, which is decoded through
		/// FormatSubjectAltNames and skips the dump through continue.
		/// </summary>
		public static string FormatExtensions(string indent, Support.ObjectList extensions)
		{
			if (extensions.GetCount() == 0)
			{
				return "";
			}
			string result = indent + "Requested Extension:\n";
			string nameIndent = indent + "    ";
			string valueIndent = indent + "        ";
			for (int i = 0; i < extensions.GetCount(); i++)
			{
				BinaryAttachment extension = (BinaryAttachment)extensions.GetItem(i);
				if (extension.GetName().Equals("2.5.29.14"))
				{
					result = result + nameIndent + "X509v3 Subject Key Identifier:\n";
				}
				else if (extension.GetName().Equals("2.5.29.15"))
				{
					result = result + nameIndent + "X509v3 Key Usage:\n";
				}
				else if (extension.GetName().Equals("2.5.29.17"))
				{
					result = result + nameIndent + "X509 Subject Alternative Name:\n";
					result = result + valueIndent + FormatSubjectAltNames(extension.GetData()) + "\n";
					continue;
				}
				else if (extension.GetName().Equals("2.5.29.19"))
				{
					result = result + nameIndent + "X509v3 Basic Constraints:\n";
				}
				else if (extension.GetName().Equals("2.5.29.31"))
				{
					result = result + nameIndent + "X509v3 CRL Distribution Points:\n";
				}
				else if (extension.GetName().Equals("2.5.29.32"))
				{
					result = result + nameIndent + "X509v3 Certificate Policies:\n";
				}
				else if (extension.GetName().Equals("2.5.29.35"))
				{
					result = result + nameIndent + "X509v3 Authority Key Identifier:\n";
				}
				else if (extension.GetName().Equals("2.5.29.37"))
				{
					result = result + nameIndent + "X509v3 Extended Key Usage:\n";
				}
				else
				{
					result = result + nameIndent + extension.GetName() + ":\n";
				}
				result += FormatHexBytes(extension.GetData(), valueIndent, ":", false, 16, "\n");
			}
			return result;
		}

		/// <summary>
		/// Decodes a sequence of OIDs, such as an extended key usage value, into one string joined
		/// by ", ", with "" for null or empty input. EncodeStringList does the reverse, so
		/// "1.3.6.1.5.5.7.3.1, 1.3.6.1.5.5.7.3.2" survives a round trip unchanged.
		/// </summary>
		public static string DecodeStringList(byte[] data)
		{
			if (data == null || data.Length == 0)
			{
				return "";
			}
			string result = "";
			ExtendedKeyUsageList list = new ExtendedKeyUsageList();
			list.Decode(data);
			for (int i = 0; i < list.GetChildCount(); i++)
			{
				result = result + ((result.Length > 0) ? ", " : "") + ((AlgorithmIdentifierAsn)list.GetChild(i)).Oid;
			}
			return result;
		}

		/// <summary>
		/// Items are trimmed, so spaces around commas are accepted, and each becomes one OID
		/// element in the list.
		/// </summary>
		public static byte[] EncodeStringList(string value)
		{
			ExtendedKeyUsageList list = new ExtendedKeyUsageList();
			foreach (string item in CodecUtilities.SplitByChars(value, ","))
			{
				string oid = item.Trim();
				AlgorithmIdentifierAsn element = new AlgorithmIdentifierAsn();
				element.Oid = oid;
				list.AddChild(element);
			}
			return list.Encode();
		}

		/// <summary>
		/// Null or empty input returns 0 without decoding; otherwise the BIT STRING is decoded, all
		/// of its content bytes go to ReadBigEndianInt, and the result is masked with AllBits.
		/// </summary>
		public static int ComputeKeyIdentifier(byte[] data)
		{
			if (data == null || data.Length == 0)
			{
				return 0;
			}
			BitStringElement bits = new BitStringElement();
			bits.Decode(data);
			return CodecUtilities.ReadBigEndianInt(bits.Bytes, 0, bits.Bytes.Length) & AllBits;
		}

		/// <summary>
		/// Builds a bit mask by OR-ing the bits of every table entry whose name matches the trimmed
		/// item case-insensitively; KeyUsageNames and KeyUsageBits are parallel arrays read at the
		/// same index. Unknown names are ignored and repeats change nothing, so an empty or
		/// unmatched list yields 0.
		/// </summary>
		public static int ParseKeyUsage(string value)
		{
			int usage = 0;
			foreach (string item in CodecUtilities.SplitByChars(value, ","))
			{
				string name = item.Trim();
				for (int i = 0; i < KeyUsageNames.Length; i++)
				{
					if (CodecUtilities.EqualsIgnoreCase(name, KeyUsageNames[i]))
					{
						usage |= KeyUsageBits[i];
					}
				}
			}
			return usage;
		}

		/// <summary>
		/// The reverse of ParseKeyUsage: names are listed in table order, each only when all of its
		/// bits are set, and 0 gives an empty string.
		/// </summary>
		public static string FormatKeyUsage(int usage)
		{
			if (usage == 0)
			{
				return ("");
			}
			string result = "";
			for (int i = 0; i < KeyUsageBits.Length; i++)
			{
				if ((usage & KeyUsageBits[i]) == KeyUsageBits[i])
				{
					if (result.Length > 0)
					{
						result += ", ";
					}
					result += KeyUsageNames[i];
				}
				// Each entry's bits are cleared whether or not they matched, so what remains after
				// the loop is only bits no entry covers, shown as "Other Purposes"; bits of an
				// entry that is only partly set are dropped rather than reported.
				usage &= ~KeyUsageBits[i];
			}
			if (usage != 0)
			{
				if (result.Length > 0)
				{
					result += ", ";
				}
				result = result + "Other Purposes: " + CodecUtilities.FormatLongAsText(usage, 4);
			}
			return result;
		}
	}
}
