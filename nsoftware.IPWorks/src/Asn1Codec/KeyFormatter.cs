/*
 * Builds and checks X.509 material. It writes password-protected PKCS#12 bundles, creates
 * self-signed or issuer-signed certificates and certificate requests, turns a PEM or DER request
 * into a signed PEM certificate, and verifies certificate signatures. Certificate creation goes
 * through BuildCertificate, which picks a signature OID from the key type, fills the to-be-signed
 * part, encodes it and signs those exact bytes. Verification re-encodes that part and passes it to
 * VerifySignatureData with the issuer's key. Signature values are stored with one extra leading
 * byte, which the verifier skips for DSA, EC and Ed keys. Private helpers map hash names and OIDs
 * both ways, run PKCS#12 password encryption and MAC, and parse, normalize and match
 * distinguished-name strings.
 */
using System;
namespace Asn1Codec
{
   internal partial class KeyFormatter
   {
      /// <summary>
      /// Builds a PFX with two content infos: the private key in a password-encrypted shrouded key
      /// bag inside plain data, and the certificate plus optional chain inside an encrypted-data
      /// content. An HMAC-SHA1 over the encoded authenticated safe covers both. All three
      /// protections are keyed from the same password. The key must be RSA, DSA, EC or Ed so that
      /// privateKeyInfo is set before its Encode call below.
      /// </summary>
      public static byte[] ExportPkcs12(Asn1Codec.CertificateStructure certificate, string password, Asn1Codec.KeyContainer key, Asn1Codec.Certificate2 chainCertificate)
      {
         Asn1Codec.SignedInfoSequence privateKeyInfo = null;
         if (key.IsRsa())
         {
            privateKeyInfo = Asn1Codec.KeyFormatter.BuildRsaPrivateKeyInfo(key.GetRsaParameters());
         }
         else
         {
            if (key.IsDsa())
            {
               privateKeyInfo = Asn1Codec.KeyFormatter.BuildDsaKeyInfo(key.GetDsaParameters());
            }
            else
            {
               if (key.IsEc() || key.IsEd())
               {
                  privateKeyInfo = Asn1Codec.KeyFormatter.BuildAlgorithmKeyInfo(key.IsEc() ? key.GetEcKey() : key.GetEcKey());
               }
            }
         }
         // One PBE parameter object holding salt and iteration count feeds both bag encryptions;
         // its salt is refilled before the certificate encryption.
         Asn1Codec.PbeParameters pbeParameters = new Asn1Codec.PbeParameters();
         byte[] salt = Asn1Codec.CryptoHelper.GenerateRandomBytes(8);
         Asn1Codec.CryptoHelper.FillRandomBytes(salt);
         pbeParameters.Salt.Bytes = salt;
         // These 2000 iterations apply to both the key bag and the certificate bag, because both
         // EncryptPkcs12Bag calls read them from this same object.
         pbeParameters.Iterations.DecodedValue = 2000;
         Asn1Codec.PrivateKeyInfo keyBag = new Asn1Codec.PrivateKeyInfo();
         // EncryptPkcs12Bag maps this OID to a 192-bit key on the triple-DES CBC path. The OID
         // written into the bag and the one passed to the encryption call must be the same, or the
         // stored parameters would not describe the ciphertext.
         keyBag.EncryptionAlgorithm.AlgorithmOid.Oid = "1.2.840.113549.1.12.1.3";
         keyBag.EncryptionAlgorithm.Parameters = pbeParameters;
         keyBag.EncryptedData.Bytes = Asn1Codec.KeyFormatter.EncryptPkcs12Bag(privateKeyInfo.Encode(), "1.2.840.113549.1.12.1.3", pbeParameters.Salt.Bytes, pbeParameters.Iterations.DecodedValue, password);
         // The local key ID attribute goes on the key bag and, through AddCertificateBag, on the
         // end-entity certificate bag; the shared value is what pairs key and certificate. Chain
         // certificates get no attribute.
         Asn1Codec.BagAttribute localKeyId = new Asn1Codec.BagAttribute();
         localKeyId.AttributeId.Oid = "1.2.840.113549.1.9.21";
         Asn1Codec.OctetStringElement localKeyIdValue = new Asn1Codec.OctetStringElement();
         // The identifier is a fixed four-byte value from ToBytes32, so every export writes the
         // same one; it only has to match between the two bags built here.
         localKeyIdValue.Bytes = Asn1Codec.CodecUtilities.ToBytes32(16777216);
         localKeyId.Values.AddChild(localKeyIdValue);
         Asn1Codec.BagAttribute friendlyName = new Asn1Codec.BagAttribute();
         friendlyName.AttributeId.Oid = "1.2.840.113549.1.9.20";
         // The friendly name is a string of random decimal digits, JwkBinaryFormat characters
         // long, made with System.Random.
         string friendlyNameText = "";
         System.Random random = new System.Random();
         int index;
         Asn1Codec.Asn1Encoder friendlyNameValue;
         for (index = 0; index < Asn1Codec.KeyFormatter.JwkBinaryFormat; index++)
         {
            friendlyNameText = friendlyNameText + random.Next(0, 9);
         }
         friendlyNameValue = new Asn1Codec.Asn1Encoder();
         // The value is a raw element with tag 30 holding the UTF-16BE bytes of the digits; for
         // example the digit 7 becomes the two bytes 0x00 0x37.
         friendlyNameValue.SetTag(30);
         friendlyNameValue.Bytes = Asn1Codec.CodecUtilities.EncodeWithCharset(friendlyNameText, "UTF-16BE");
         friendlyName.Values.AddChild(friendlyNameValue);
         Asn1Codec.Pkcs12Attribute shroudedKeyBag = new Asn1Codec.Pkcs12Attribute();
         // Bag type OID for a shrouded (encrypted) private key bag; its value is the encrypted key
         // info built above.
         shroudedKeyBag.BagId.Oid = "1.2.840.113549.1.12.10.1.2";
         shroudedKeyBag.BagValue.Inner = keyBag;
         shroudedKeyBag.BagAttributes.AddChild(localKeyId);
         shroudedKeyBag.BagAttributes.AddChild(friendlyName);
         Asn1Codec.SafeContentsCollection keySafeContents = new Asn1Codec.SafeContentsCollection();
         keySafeContents.AddChild(shroudedKeyBag);
         Asn1Codec.PlainBagValue keyData = new Asn1Codec.PlainBagValue();
         // The key safe contents are encoded into keyData here, before the salt refill further
         // down, so the key bag bytes keep the first salt they were encrypted with.
         keyData.Bytes = keySafeContents.Encode();
         Asn1Codec.PkcsCollection keyContentInfo = new Asn1Codec.PkcsCollection();
         // Plain data content type: the key bag already carries its own encryption, so this
         // wrapper is not encrypted again.
         keyContentInfo.ContentType.Oid = "1.2.840.113549.1.7.1";
         keyContentInfo.ContentValue.Inner = keyData;
         Asn1Codec.BinaryValue certificateValue = new Asn1Codec.BinaryValue();
         certificateValue.Bytes = certificate.Encode();
         Asn1Codec.SafeContentsCollection certificateSafeContents = new Asn1Codec.SafeContentsCollection();
         // The end-entity certificate is added first and carries the local key ID.
         Asn1Codec.KeyFormatter.AddCertificateBag(certificateSafeContents, localKeyId, certificateValue);
         if (chainCertificate != null)
         {
            // Every certificate returned by GetCertificateChain becomes a plain certificate bag
            // after the end-entity one; a null chainCertificate leaves just the single
            // certificate.
            Asn1Codec.Certificate2[] chain = chainCertificate.GetCertificateChain();
            for (int i = 0; i < chain.Length; i++)
            {
               Asn1Codec.BinaryValue chainValue = new Asn1Codec.BinaryValue();
               chainValue.Bytes = chain[i].GetRawCertificateBytes();
               Asn1Codec.KeyFormatter.AddCertificateBag(certificateSafeContents, null, chainValue);
            }
         }
         // New salt for the certificate encryption; the iteration count of 2000 stays the same.
         Asn1Codec.CryptoHelper.FillRandomBytes(salt);
         pbeParameters.Salt.Bytes = salt;
         Asn1Codec.EncryptedDataInfo encryptedData = new Asn1Codec.EncryptedDataInfo();
         encryptedData.DataVersion.DecodedValue = 0;
         encryptedData.EncryptedContent.ContentTypeOid.Oid = "1.2.840.113549.1.7.1";
         // This OID selects the 40-bit RC2 path in EncryptPkcs12Bag, so the derived key is 5 bytes
         // (40 / 8), and the export fails with code 271 when FIPS mode is on.
         encryptedData.EncryptedContent.EncryptionAlgorithm.AlgorithmOid.Oid = "1.2.840.113549.1.12.1.6";
         encryptedData.EncryptedContent.EncryptionAlgorithm.Parameters = pbeParameters;
         encryptedData.EncryptedContent.EncryptedContentBytes.Bytes = Asn1Codec.KeyFormatter.EncryptPkcs12Bag(certificateSafeContents.Encode(), "1.2.840.113549.1.12.1.6", pbeParameters.Salt.Bytes, pbeParameters.Iterations.DecodedValue, password);
         Asn1Codec.PkcsCollection certificateContentInfo = new Asn1Codec.PkcsCollection();
         // Encrypted-data content type, marking this content info as the one whose payload is
         // ciphertext.
         certificateContentInfo.ContentType.Oid = "1.2.840.113549.1.7.6";
         certificateContentInfo.ContentValue.Inner = encryptedData;
         Asn1Codec.ContentInfoCollection authenticatedSafe = new Asn1Codec.ContentInfoCollection();
         authenticatedSafe.AddChild(keyContentInfo);
         authenticatedSafe.AddChild(certificateContentInfo);
         // MAC data holds a SHA-1 digest algorithm with absent parameters, a random salt of
         // Sha1Length bytes, and the HMAC of the encoded authenticated safe.
         Asn1Codec.EncryptedContentInfo macData = new Asn1Codec.EncryptedContentInfo();
         macData.Version.DigestAlgorithm.AlgorithmOid.Oid = "1.3.14.3.2.26";
         macData.Version.DigestAlgorithm.Parameters.SetPresent(false);
         salt = new byte[Asn1Codec.KeyFormatter.Sha1Length];
         Asn1Codec.CryptoHelper.FillRandomBytes(salt);
         macData.Content.Bytes = salt;
         // The MAC input is authenticatedSafe.Encode(), and the PFX body below encodes the same
         // object again. Both content infos must be added before this point, and the two encodings
         // must produce the same bytes for the MAC to match.
         macData.Version.Digest.Bytes = Asn1Codec.KeyFormatter.ComputePkcs12Mac(authenticatedSafe.Encode(), salt, password);
         macData.Attributes.SetPresent(false);
         // PFX version 3 holds the authenticated safe as an octet string inside a data content
         // info, followed by the MAC data.
         byte[] obj = new Asn1Codec.Pfx
         {
            Version = 
            {
               DecodedValue = 3
            },
            AuthSafe = 
            {
               ContentType = 
               {
                  Oid = "1.2.840.113549.1.7.1"
               },
               ContentValue = 
               {
                  Inner = new Asn1Codec.OctetStringElement(authenticatedSafe.Encode())
               }
            },
            MacData = macData
         }.Encode();
         return obj;
      }
      /// <summary>
      /// Self-signs with serial 1, a validity starting now and lasting 365 days, no extensions and
      /// SHA1. If the key cannot sign, or anything throws while building, the method raises
      /// MailException 291 and the original exception is lost.
      /// </summary>
      public static Asn1Codec.CertificateStructure CreateSelfSigned(Asn1Codec.KeyContainer key, string subject)
      {
         try
         {
            if (key.CanSign())
            {
               return Asn1Codec.KeyFormatter.BuildCertificate(key, subject, 1, 0, 365, null, null, "SHA1");
            }
         }
         catch (System.Exception)
         {
         }
         throw new Asn1Codec.MailException(291, "Cannot create certficate.");
      }
      /// <summary>
      /// Builds and signs an X.509 certificate. With a null issuer it is self-signed: the issuer
      /// name equals the subject, and key both supplies the public key and signs. Otherwise the
      /// issuer's subject name and private key are used. The signature OID is chosen by numeric key
      /// type 1 to 4, while self-signed signing branches on IsRsa, IsDsa, IsEc and IsEd. Issuers of
      /// type 3 or 4 are rejected.
      /// </summary>
      public static Asn1Codec.CertificateStructure BuildCertificate(Asn1Codec.KeyContainer key, string subject, int serialNumber, int startOffsetDays, int validityDays, Asn1Codec.Certificate2 issuer, Support.ObjectList extensions, string hashName)
      {
         string signatureOid = "";
         // The signing key decides the OID, so when an issuer is given its key type is used
         // instead of the subject key's.
         int keyType = (issuer == null) ? key.KeyType : issuer.GetKeyType();
         if (keyType == 1)
         {
            // Type 1 maps the hash name to an RSA signature OID. An unrecognized name comes back
            // unchanged, and HashNameFromOid then throws on it at signing time.
            signatureOid = Asn1Codec.KeyFormatter.SignatureOidFromName(hashName);
         }
         else
         {
            if (keyType == 2)
            {
               signatureOid = "1.2.840.10040.4.3";
            }
            else
            {
               if (keyType == 3)
               {
                  // The EC OID comes from the curve, not from hashName; for example curve 1 gives
                  // 1.2.840.10045.4.3.3, which HashNameFromEcdsaOid turns into SHA384.
                  signatureOid = Asn1Codec.KeyFormatter.SignatureOidForCurve(key.EcKey.CurveId);
               }
               else
               {
                  if (keyType == 4)
                  {
                     signatureOid = key.EcKey.GetAlgorithmOid();
                  }
               }
            }
         }
         Asn1Codec.CertVersion version = new Asn1Codec.CertVersion();
         // The version field value 2 encodes an X.509 version 3 certificate.
         version.DecodedValue = 2;
         Asn1Codec.CertificateStructure certificate = new Asn1Codec.CertificateStructure();
         certificate.TbsCertificate.VersionHolder.Inner = version;
         // ToBytes32 turns the int into bytes, and BigNumber with sign 1 re-encodes them as a
         // positive integer for the serial number field.
         certificate.TbsCertificate.SerialNumber.Bytes = new Asn1Codec.BigNumber(1, Asn1Codec.CodecUtilities.ToBytes32(serialNumber)).ToByteArray();
         if (issuer == null)
         {
            certificate.TbsCertificate.Issuer.Entries = Asn1Codec.KeyFormatter.ParseDistinguishedName(subject);
         }
         else
         {
            // The issuer certificate is decoded only so its subject name entries can be copied
            // into this certificate's issuer field.
            Asn1Codec.CertificateStructure issuerCertificate = new Asn1Codec.CertificateStructure();
            issuerCertificate.Decode(issuer.GetRawCertificateBytes());
            certificate.TbsCertificate.Issuer.Entries = issuerCertificate.TbsCertificate.Subject.Entries;
         }
         // One-element array used as an out slot: EncodeAsn1Time writes the time format it chose
         // into it, and that value is copied into TimeFormat right after each call.
         int[] timeFormat = new int[1];
         certificate.TbsCertificate.Validity.NotBefore.timeText = Asn1Codec.KeyFormatter.EncodeAsn1Time(System.DateTime.UtcNow.AddDays((double)startOffsetDays), timeFormat);
         certificate.TbsCertificate.Validity.NotBefore.TimeFormat = timeFormat[0];
         // NotAfter is the start plus validityDays. For example, offset -1 and validity 365 give
         // now minus one day and now plus 364 days. UtcNow is read a second time here.
         certificate.TbsCertificate.Validity.NotAfter.timeText = Asn1Codec.KeyFormatter.EncodeAsn1Time(System.DateTime.UtcNow.AddDays((double)startOffsetDays).AddDays((double)validityDays), timeFormat);
         certificate.TbsCertificate.Validity.NotAfter.TimeFormat = timeFormat[0];
         certificate.TbsCertificate.Subject.Entries = Asn1Codec.KeyFormatter.ParseDistinguishedName(subject);
         byte[] signature = null;
         certificate.TbsCertificate.SubjectPublicKeyInfo = Asn1Codec.KeyFormatter.ExtractPublicKey(key);
         // The inner signature algorithm must be set before the TBS part is encoded, because the
         // signature covers it.
         certificate.TbsCertificate.Signature.AlgorithmOid.Oid = signatureOid;
         // A null or empty extension list leaves the extensions field absent.
         if (extensions != null && extensions.Count() > 0)
         {
            certificate.TbsCertificate.Extensions.IsPresent = true;
            Asn1Codec.ExtensionList extensionList = new Asn1Codec.ExtensionList();
            for (int i = 0; i < extensions.Count(); i++)
            {
               // Each item must be a BinaryAttachment. Its name is the extension OID and its data
               // is the extension value. IsInline marks the extension critical by writing the
               // single byte AllBits as the critical flag.
               Asn1Codec.BinaryAttachment attachment = (Asn1Codec.BinaryAttachment)extensions.GetItem(i);
               string name = attachment.GetName();
               Asn1Codec.ExtensionEntry entry = new Asn1Codec.ExtensionEntry();
               entry.ObjectId.Oid = name;
               entry.Value.Bytes = attachment.GetData();
               if (attachment.IsInline())
               {
                  entry.Critical.IsPresent = true;
                  entry.Critical.Bytes = new byte[]
                  {
                     Asn1Codec.KeyFormatter.AllBits
                  };
               }
               else
               {
                  entry.Critical.IsPresent = false;
               }
               extensionList.AddChild(entry);
            }
            certificate.TbsCertificate.Extensions.Bytes = extensionList.Encode();
         }
         // With an issuer, the issuer's exported key signs the encoded TBS; otherwise key signs
         // it.
         if (issuer != null)
         {
            if (issuer.GetKeyType() == 1)
            {
               certificate.SignatureAlgorithm.AlgorithmOid.Oid = signatureOid;
               // HashNameFromOid turns the chosen OID back into a hash name, so it must be one of
               // the RSA OIDs that method knows.
               signature = Asn1Codec.CryptoHelper.SignData((System.Security.Cryptography.RSAParameters)Asn1Codec.KeyFormatter.ExportRsaParameters(issuer), certificate.TbsCertificate.Encode(), Asn1Codec.KeyFormatter.HashNameFromOid(signatureOid));
            }
            else
            {
               if (issuer.GetKeyType() == 2)
               {
                  certificate.SignatureAlgorithm.AlgorithmOid.Oid = signatureOid;
                  // The DSA issuer signature uses SHA1. It is split into two Sha1Length slices,
                  // which are re-encoded as a DER sequence of two integers.
                  byte[] dsaSignature = Asn1Codec.CryptoHelper.SignData((System.Security.Cryptography.DSAParameters)Asn1Codec.KeyFormatter.ExportDsaParameters(issuer), certificate.TbsCertificate.Encode(), "SHA1");
                  signature = new Asn1Codec.IntegerPair
                  {
                     Modulus = 
                     {
                        Bytes = Asn1Codec.CodecUtilities.SliceBytes(dsaSignature, 0, Asn1Codec.KeyFormatter.Sha1Length)
                     },
                     Exponent = 
                     {
                        Bytes = Asn1Codec.CodecUtilities.SliceBytes(dsaSignature, Asn1Codec.KeyFormatter.Sha1Length, Asn1Codec.KeyFormatter.Sha1Length)
                     }
                  }.Encode();
               }
               else
               {
                  // Issuers with key type 3 or 4 throw before any signature is made.
                  if (issuer.GetKeyType() == 3)
                  {
                     throw new Asn1Codec.MailException("ECDSA issuing certificates are not supported.");
                  }
                  if (issuer.GetKeyType() == 4)
                  {
                     throw new Asn1Codec.MailException("EdDSA issuing certificates are not supported.");
                  }
               }
            }
         }
         else
         {
            if (key.IsRsa())
            {
               certificate.SignatureAlgorithm.AlgorithmOid.Oid = signatureOid;
               // Self-signed RSA: the same OID-to-hash round trip as the issuer path.
               signature = Asn1Codec.CryptoHelper.SignData(key.GetRsaParameters(), certificate.TbsCertificate.Encode(), Asn1Codec.KeyFormatter.HashNameFromOid(signatureOid));
            }
            else
            {
               if (key.IsDsa())
               {
                  certificate.SignatureAlgorithm.AlgorithmOid.Oid = signatureOid;
                  // The DSA signer returns two values joined end to end. Two equal halves are
                  // taken and encoded as a two-integer sequence; for example a 40-byte output
                  // gives bytes 0 to 19 and 20 to 39.
                  byte[] keySignature = Asn1Codec.CryptoHelper.SignData(key.GetDsaParameters(), certificate.TbsCertificate.Encode(), "SHA1");
                  signature = new Asn1Codec.IntegerPair
                  {
                     Modulus = 
                     {
                        Bytes = Asn1Codec.CodecUtilities.SliceBytes(keySignature, 0, keySignature.Length / 2)
                     },
                     Exponent = 
                     {
                        Bytes = Asn1Codec.CodecUtilities.SliceBytes(keySignature, keySignature.Length / 2, keySignature.Length / 2)
                     }
                  }.Encode();
               }
               else
               {
                  if (key.IsEc())
                  {
                     certificate.SignatureAlgorithm.AlgorithmOid.Oid = signatureOid;
                     // The raw EC signature is split in half, each half goes through
                     // NormalizeSignedInteger, and the pair is DER-encoded; the hash comes from
                     // the ECDSA OID.
                     byte[] ecSignature = Asn1Codec.CryptoHelper.SignData(key.GetEcKey(), certificate.TbsCertificate.Encode(), Asn1Codec.KeyFormatter.HashNameFromEcdsaOid(signatureOid));
                     signature = new Asn1Codec.RsaPublicKey
                     {
                        Modulus = 
                        {
                           Bytes = Asn1Codec.CryptoHelper.NormalizeSignedInteger(Asn1Codec.CodecUtilities.SliceBytes(ecSignature, 0, ecSignature.Length / 2))
                        },
                        Exponent = 
                        {
                           Bytes = Asn1Codec.CryptoHelper.NormalizeSignedInteger(Asn1Codec.CodecUtilities.SliceBytes(ecSignature, ecSignature.Length / 2, ecSignature.Length / 2))
                        }
                     }.Encode();
                  }
                  else
                  {
                     if (key.IsEd())
                     {
                        certificate.SignatureAlgorithm.AlgorithmOid.Oid = signatureOid;
                        // For Ed keys the algorithm identifier parameters are marked absent, and
                        // the TBS is signed with no hash name.
                        certificate.SignatureAlgorithm.Parameters.SetPresent(false);
                        signature = Asn1Codec.CryptoHelper.SignData(key.GetEcKey(), certificate.TbsCertificate.Encode(), null);
                     }
                  }
               }
            }
         }
         // The signature is stored as a bit string with a leading byte of 0, meaning no unused
         // bits. VerifySignatureData skips this byte again for DSA, EC and Ed. For example, a
         // 64-byte signature becomes 65 bytes with index 0 equal to 0.
         byte[] array = new byte[signature.Length + 1];
         Support.ArrayUtil.Copy(signature, 0, array, 1, signature.Length);
         certificate.SignatureValue.Bytes = array;
         return certificate;
      }
      /// <summary>
      /// Builds a signed certificate request: version 0, the subject parsed from the DN string, the
      /// key's public key, optional attributes, and a signature over the encoded request info in
      /// Algorithm.
      /// </summary>
      public static Asn1Codec.ValidityDetails CreateCertificateRequest(Asn1Codec.KeyContainer key, string subject, string hashName, Support.ObjectList attributes)
      {
         Asn1Codec.ValidityDetails request = new Asn1Codec.ValidityDetails();
         request.Algorithm.Version.DecodedValue = 0;
         request.Algorithm.Subject.Entries = Asn1Codec.KeyFormatter.ParseDistinguishedName(subject);
         request.Algorithm.PublicKeyInfo = Asn1Codec.KeyFormatter.ExtractPublicKey(key);
         // This hash-based OID is the RSA default. DSA, EC and Ed keys overwrite it below with
         // their own OID and mark the parameters absent.
         request.Parameters.AlgorithmOid.Oid = Asn1Codec.KeyFormatter.SignatureOidFromName(hashName);
         if (attributes != null && attributes.Count() > 0)
         {
            request.Algorithm.Attributes.IsPresent = true;
            // The caller's attribute list becomes the attribute children of the request info.
            request.Algorithm.Attributes.children = attributes;
         }
         if (key.IsDsa())
         {
            request.Parameters.AlgorithmOid.Oid = "1.2.840.10040.4.3";
            request.Parameters.Parameters.SetPresent(false);
         }
         if (key.IsEc())
         {
            request.Parameters.AlgorithmOid.Oid = Asn1Codec.KeyFormatter.SignatureOidForCurve(key.EcKey.CurveId);
            request.Parameters.Parameters.SetPresent(false);
         }
         else
         {
            if (key.IsEd())
            {
               request.Parameters.AlgorithmOid.Oid = key.EcKey.GetAlgorithmOid();
               request.Parameters.Parameters.SetPresent(false);
            }
         }
         byte[] array = null;
         if (key.IsRsa())
         {
            // RSA signs with the hash recovered from the chosen OID.
            array = Asn1Codec.CryptoHelper.SignData(key.RsaParameters, request.Algorithm.Encode(), Asn1Codec.KeyFormatter.HashNameFromOid(request.Parameters.AlgorithmOid.Oid));
         }
         else
         {
            if (key.IsDsa())
            {
               byte[] dsaSignature = Asn1Codec.CryptoHelper.SignData(key.DsaParameters, request.Algorithm.Encode(), "SHA1");
               // The DSA signature halves are re-encoded as a pair of integers, the same way
               // BuildCertificate does it.
               array = new Asn1Codec.IntegerPair
               {
                  Modulus = 
                  {
                     Bytes = Asn1Codec.CodecUtilities.SliceBytes(dsaSignature, 0, dsaSignature.Length / 2)
                  },
                  Exponent = 
                  {
                     Bytes = Asn1Codec.CodecUtilities.SliceBytes(dsaSignature, dsaSignature.Length / 2, dsaSignature.Length / 2)
                  }
               }.Encode();
            }
            else
            {
               if (key.IsEc())
               {
                  // EC halves are normalized and encoded as a pair, matching BuildCertificate's
                  // self-signed EC path.
                  byte[] ecSignature = Asn1Codec.CryptoHelper.SignData(key.EcKey, request.Algorithm.Encode(), Asn1Codec.KeyFormatter.HashNameFromEcdsaOid(request.Parameters.AlgorithmOid.Oid));
                  array = new Asn1Codec.RsaPublicKey
                  {
                     Modulus = 
                     {
                        Bytes = Asn1Codec.CryptoHelper.NormalizeSignedInteger(Asn1Codec.CodecUtilities.SliceBytes(ecSignature, 0, ecSignature.Length / 2))
                     },
                     Exponent = 
                     {
                        Bytes = Asn1Codec.CryptoHelper.NormalizeSignedInteger(Asn1Codec.CodecUtilities.SliceBytes(ecSignature, ecSignature.Length / 2, ecSignature.Length / 2))
                     }
                  }.Encode();
               }
               else
               {
                  if (key.IsEd())
                  {
                     array = Asn1Codec.CryptoHelper.SignData(key.EcKey, request.Algorithm.Encode(), null);
                  }
               }
            }
         }
         // A leading zero byte is added for the bit string, as in BuildCertificate.
         byte[] array2 = new byte[array.Length + 1];
         Support.ArrayUtil.Copy(array, 0, array2, 1, array.Length);
         request.Details.Bytes = array2;
         return request;
      }
      /// <summary>
      /// Issues a certificate for a CSR. The request is read as PEM under either label, or
      /// otherwise as raw DER, then decoded. Its public key, subject and requested extensions are
      /// passed to BuildCertificate with the given issuer, and the result is returned as PEM text
      /// labelled CERTIFICATE.
      /// </summary>
      public static string SignCertificateRequest(byte[] requestData, int serialNumber, int startOffsetDays, int validityDays, Asn1Codec.Certificate2 issuer, string hashName)
      {
         // Latin-1 maps each byte to exactly one character, so PEM labels can be searched in the
         // input without disturbing binary data.
         string text = Asn1Codec.CodecUtilities.DecodeLatin1Bytes(requestData);
         byte[] array = Asn1Codec.KeyFormatter.GetPemData(text, "NEW CERTIFICATE REQUEST");
         if (array == null)
         {
            array = Asn1Codec.KeyFormatter.GetPemData(text, "CERTIFICATE REQUEST");
         }
         // When neither PEM label is found, the original bytes are treated as DER.
         if (array == null)
         {
            array = requestData;
         }
         Asn1Codec.ValidityDetails request = new Asn1Codec.ValidityDetails();
         try
         {
            request.Decode(array);
         }
         catch (Asn1Codec.MailException ex)
         {
            // Decode failures surface as code 271 with the inner message appended.
            throw new Asn1Codec.MailException(271, "Invalid CSR. " + Asn1Codec.MailException.GetMessageText(ex));
         }
         Asn1Codec.KeyContainer key = new Asn1Codec.KeyContainer();
         // The new key container receives only the request's public key, which becomes the subject
         // key of the issued certificate.
         Asn1Codec.KeyFormatter.ImportPublicKey(key, request.Algorithm.PublicKeyInfo);
         string subject = Asn1Codec.KeyFormatter.FormatDistinguishedName(request.Algorithm.Subject.Entries);
         // Request attributes are parsed and converted into the extension list that
         // BuildCertificate expects.
         Support.ObjectList extensions = Asn1Codec.KeyFormatter.ToExtensions(Asn1Codec.KeyFormatter.ParseRequestAttributes(request.Algorithm.Attributes));
         string result;
         try
         {
            result = Asn1Codec.CodecUtilities.DecodeLatin1Bytes(Asn1Codec.CodecUtilities.EncodePemLabeled(Asn1Codec.KeyFormatter.BuildCertificate(key, subject, serialNumber, startOffsetDays, validityDays, issuer, extensions, hashName).Encode(), "CERTIFICATE"));
         }
         catch (System.Exception ex2)
         {
            // Any failure while building, signing or PEM-encoding becomes code 288.
            throw new Asn1Codec.MailException(288, "Sign CSR failed. " + Asn1Codec.MailException.GetMessageText(ex2));
         }
         return result;
      }
      /// <summary>
      /// Decodes certificateData and checks its signature against the public key in issuerData.
      /// </summary>
      public static bool VerifyCertificate(byte[] certificateData, byte[] issuerData)
      {
         Asn1Codec.CertificateBlob blob = new Asn1Codec.CertificateBlob();
         blob.Decode(certificateData);
         return Asn1Codec.KeyFormatter.VerifyCertificateSignature(blob.Certificate, new Asn1Codec.Certificate2(issuerData));
      }
      public static bool VerifyCertificateSignature(Asn1Codec.CertificateStructure certificate, Asn1Codec.Certificate2 issuer)
      {
         // The TBS part is re-encoded for verification, so the result depends on this encoding
         // reproducing the signed bytes exactly.
         return Asn1Codec.KeyFormatter.VerifySignatureData(certificate.SignatureValue.Bytes, certificate.TbsCertificate.Encode(), certificate.SignatureAlgorithm.AlgorithmOid.Oid, issuer);
      }
      /// <summary>
      /// Checks signature over data with the public key of certificate, dispatching on its key
      /// type; types other than 1 to 4 return false. signature is the bit string content including
      /// its leading byte.
      /// </summary>
      public static bool VerifySignatureData(byte[] signature, byte[] data, string algorithmOid, Asn1Codec.Certificate2 certificate)
      {
         int keyType = certificate.GetKeyType();
         bool result;
         if (keyType == 1)
         {
            // RSA passes the signature bytes as given and takes the hash from algorithmOid.
            result = Asn1Codec.CryptoHelper.VerifyData((System.Security.Cryptography.RSAParameters)Asn1Codec.KeyFormatter.ExportRsaParameters(certificate), signature, data, Asn1Codec.KeyFormatter.HashNameFromOid(algorithmOid));
         }
         else
         {
            if (keyType == 2)
            {
               System.Security.Cryptography.DSAParameters dsaParams = (System.Security.Cryptography.DSAParameters)Asn1Codec.KeyFormatter.ExportDsaParameters(certificate);
               Asn1Codec.IntegerPair signaturePair = new Asn1Codec.IntegerPair();
               // DSA decodes the integer pair starting at offset 1, past the bit-string byte, then
               // joins the two integers into one buffer for VerifyData with SHA1.
               signaturePair.Decode(signature, 1);
               byte[] array = new byte[signaturePair.Modulus.Bytes.Length + signaturePair.Exponent.Bytes.Length];
               Support.ArrayUtil.Copy(signaturePair.Modulus.Bytes, 0, array, 0, signaturePair.Modulus.Bytes.Length);
               Support.ArrayUtil.Copy(signaturePair.Exponent.Bytes, 0, array, signaturePair.Modulus.Bytes.Length, signaturePair.Exponent.Bytes.Length);
               result = Asn1Codec.CryptoHelper.VerifyData(dsaParams, array, data, "SHA1");
            }
            else
            {
               if (keyType == 3)
               {
                  Asn1Codec.EcKeyData ecKey = (Asn1Codec.EcKeyData)Asn1Codec.KeyFormatter.ExportEcParameters(certificate);
                  // EC drops the first byte, passes the rest to VerifyData, and takes the hash
                  // from the ECDSA OID.
                  Asn1Codec.ByteBuffer signatureBuffer = new Asn1Codec.ByteBuffer(signature, 1, signature.Length - 1);
                  result = Asn1Codec.CryptoHelper.VerifyData(ecKey, signatureBuffer.ToArray(), data, Asn1Codec.KeyFormatter.HashNameFromEcdsaOid(algorithmOid));
               }
               else
               {
                  if (keyType == 4)
                  {
                     Asn1Codec.EcKeyData edKey = (Asn1Codec.EcKeyData)Asn1Codec.KeyFormatter.ExportEdParameters(certificate);
                     // Ed drops the first byte the same way but passes no hash name.
                     Asn1Codec.ByteBuffer edSignatureBuffer = new Asn1Codec.ByteBuffer(signature, 1, signature.Length - 1);
                     result = Asn1Codec.CryptoHelper.VerifyData(edKey, edSignatureBuffer.ToArray(), data, null);
                  }
                  else
                  {
                     result = false;
                  }
               }
            }
         }
         return result;
      }
      /// <summary>
      /// Maps an RSA signature OID to a hash name; two different OIDs both give SHA1. Unknown OIDs
      /// throw InvalidPaddingException, which BuildCertificate and VerifySignatureData do not
      /// catch.
      /// </summary>
      private static string HashNameFromOid(string oid)
      {
         string result;
         if (oid.Equals("1.2.840.113549.1.1.2"))
         {
            result = "MD2";
         }
         else
         {
            if (oid.Equals("1.2.840.113549.1.1.4"))
            {
               result = "MD5";
            }
            else
            {
               if (oid.Equals("1.2.840.113549.1.1.5") || oid.Equals("1.3.14.3.2.29"))
               {
                  result = "SHA1";
               }
               else
               {
                  if (oid.Equals("1.2.840.113549.1.1.11"))
                  {
                     result = "SHA256";
                  }
                  else
                  {
                     if (oid.Equals("1.2.840.113549.1.1.12"))
                     {
                        result = "SHA384";
                     }
                     else
                     {
                        if (oid.Equals("1.2.840.113549.1.1.13"))
                        {
                           result = "SHA512";
                        }
                        else
                        {
                           if (oid.Equals("1.2.840.113549.1.1.14"))
                           {
                              result = "SHA224";
                           }
                           else
                           {
                              throw new Asn1Codec.InvalidPaddingException("Unsupported hash.");
                           }
                        }
                     }
                  }
               }
            }
         }
         return result;
      }
      /// <summary>
      /// Maps ECDSA signature OIDs to hash names; for example 1.2.840.10045.4.3.2 gives SHA256.
      /// Unknown OIDs throw.
      /// </summary>
      private static string HashNameFromEcdsaOid(string oid)
      {
         string result;
         if (oid.Equals("1.2.840.10045.4.1"))
         {
            result = "SHA1";
         }
         else
         {
            if (oid.Equals("1.2.840.10045.4.3.2"))
            {
               result = "SHA256";
            }
            else
            {
               if (oid.Equals("1.2.840.10045.4.3.3"))
               {
                  result = "SHA384";
               }
               else
               {
                  if (oid.Equals("1.2.840.10045.4.3.4"))
                  {
                     result = "SHA512";
                  }
                  else
                  {
                     if (oid.Equals("1.2.840.10045.4.3.1"))
                     {
                        result = "SHA224";
                     }
                     else
                     {
                        throw new Asn1Codec.InvalidPaddingException("Unsupported hash.");
                     }
                  }
               }
            }
         }
         return result;
      }
      /// <summary>
      /// Curve ids 0, 7, 8, 9 and 10 share the OID that HashNameFromEcdsaOid maps to SHA256; id 1
      /// gives the SHA384 OID and id 2 the SHA512 OID. Any other id throws.
      /// </summary>
      private static string SignatureOidForCurve(int curve)
      {
         string result;
         if (curve == 0 || curve == 10 || curve == 9 || curve == 8 || curve == 7)
         {
            result = "1.2.840.10045.4.3.2";
         }
         else
         {
            if (curve == 1)
            {
               result = "1.2.840.10045.4.3.3";
            }
            else
            {
               if (curve == 2)
               {
                  result = "1.2.840.10045.4.3.4";
               }
               else
               {
                  throw new Asn1Codec.InvalidPaddingException("Unsupported algorithm.");
               }
            }
         }
         return result;
      }
      /// <summary>
      /// Turns a hash name into an RSA signature OID by a case-insensitive substring search, tried
      /// in the order below, so extra text is allowed: "sha256WithRSA" becomes SHA256WITHRSA and
      /// matches SHA256. Null or empty input gives the SHA1 OID. A name with no match is returned
      /// unchanged, so an OID string passes straight through.
      /// </summary>
      public static string SignatureOidFromName(string hashName)
      {
         string result;
         if (hashName == null || hashName.Length <= 0)
         {
            result = "1.2.840.113549.1.1.5";
         }
         else
         {
            string upperName = hashName.ToUpper(System.Globalization.CultureInfo.InvariantCulture);
            if (upperName.IndexOf("MD2", StringComparison.Ordinal) >= 0)
            {
               result = "1.2.840.113549.1.1.2";
            }
            else
            {
               if (upperName.IndexOf("MD5", StringComparison.Ordinal) >= 0)
               {
                  result = "1.2.840.113549.1.1.4";
               }
               else
               {
                  if (upperName.IndexOf("SHA1", StringComparison.Ordinal) >= 0 || upperName.IndexOf("SHA-1", StringComparison.Ordinal) >= 0)
                  {
                     result = "1.2.840.113549.1.1.5";
                  }
                  else
                  {
                     if (upperName.IndexOf("SHA256", StringComparison.Ordinal) >= 0 || upperName.IndexOf("SHA-256", StringComparison.Ordinal) >= 0)
                     {
                        result = "1.2.840.113549.1.1.11";
                     }
                     else
                     {
                        if (upperName.IndexOf("SHA384", StringComparison.Ordinal) >= 0 || upperName.IndexOf("SHA-384", StringComparison.Ordinal) >= 0)
                        {
                           result = "1.2.840.113549.1.1.12";
                        }
                        else
                        {
                           if (upperName.IndexOf("SHA512", StringComparison.Ordinal) >= 0 || upperName.IndexOf("SHA-512", StringComparison.Ordinal) >= 0)
                           {
                              result = "1.2.840.113549.1.1.13";
                           }
                           else
                           {
                              if (upperName.IndexOf("SHA224", StringComparison.Ordinal) >= 0 || upperName.IndexOf("SHA-224", StringComparison.Ordinal) >= 0)
                              {
                                 result = "1.2.840.113549.1.1.14";
                              }
                              else
                              {
                                 result = hashName;
                              }
                           }
                        }
                     }
                  }
               }
            }
         }
         return result;
      }
      /// <summary>
      /// Encrypts data with a key and IV derived from the password, salt and iteration count,
      /// choosing the cipher and key size by PBE OID. The 1.1 and 1.2 OIDs use RC4, 1.3 and 1.4
      /// triple-DES CBC with PKCS7 padding, and 1.5 and 1.6 RC2. Both RC4 and RC2 are refused in
      /// FIPS mode.
      /// </summary>
      private static byte[] EncryptPkcs12Bag(byte[] data, string algorithmOid, byte[] salt, int iterations, string password)
      {
         // 40 bits is the default; OIDs not listed keep it but later fall through to the empty
         // result.
         int keyBits = 40;
         if (algorithmOid.Equals("1.2.840.113549.1.12.1.1"))
         {
            keyBits = 128;
         }
         else
         {
            if (algorithmOid.Equals("1.2.840.113549.1.12.1.2"))
            {
               keyBits = 40;
            }
            else
            {
               if (algorithmOid.Equals("1.2.840.113549.1.12.1.3"))
               {
                  keyBits = 192;
               }
               else
               {
                  if (algorithmOid.Equals("1.2.840.113549.1.12.1.4"))
                  {
                     keyBits = 128;
                  }
                  else
                  {
                     if (algorithmOid.Equals("1.2.840.113549.1.12.1.5"))
                     {
                        keyBits = 128;
                     }
                     else
                     {
                        if (algorithmOid.Equals("1.2.840.113549.1.12.1.6"))
                        {
                           keyBits = 40;
                        }
                     }
                  }
               }
            }
         }
         Asn1Codec.PasswordKeyDeriver deriver = new Asn1Codec.PasswordKeyDeriver();
         deriver.SetSalt(salt);
         deriver.SetHashName("SHA1");
         deriver.SetPassword(password);
         byte[] result;
         try
         {
            // The key is keyBits / 8 bytes and the IV 8 bytes, both derived with SHA1. For
            // example, OID 1.3 gives 192 / 8 = 24 key bytes.
            byte[] rgbKey = deriver.DeriveKey(iterations, keyBits / 8);
            byte[] rgbIV = deriver.DeriveIv(iterations, 8);
            if (algorithmOid.Equals("1.2.840.113549.1.12.1.1") || algorithmOid.Equals("1.2.840.113549.1.12.1.2"))
            {
               if (Asn1Codec.EmptyBytes.FipsMode)
               {
                  throw new Asn1Codec.MailException(271, "Cannot open certificate store: RC4 is not supported in FIPS compliance mode.");
               }
               // The RC4 path uses only the key; the derived IV is ignored.
               return Asn1Codec.Rc4Stub.Encrypt(data, rgbKey);
            }
            else
            {
               if (algorithmOid.Equals("1.2.840.113549.1.12.1.3") || algorithmOid.Equals("1.2.840.113549.1.12.1.4"))
               {
                  System.Security.Cryptography.SymmetricAlgorithm symmetricAlgorithm = Asn1Codec.CryptoHelper.CreateSymmetricAlgorithm("tripledes");
                  Asn1Codec.CryptoHelper.SetCipherMode(symmetricAlgorithm, System.Security.Cryptography.CipherMode.CBC);
                  Asn1Codec.CryptoHelper.SetPaddingMode(symmetricAlgorithm, System.Security.Cryptography.PaddingMode.PKCS7);
                  return symmetricAlgorithm.CreateEncryptor(rgbKey, rgbIV).TransformFinalBlock(data, 0, data.Length);
               }
               else
               {
                  if (algorithmOid.Equals("1.2.840.113549.1.12.1.5") || algorithmOid.Equals("1.2.840.113549.1.12.1.6"))
                  {
                     if (Asn1Codec.EmptyBytes.FipsMode)
                     {
                        throw new Asn1Codec.MailException(271, "Cannot open certificate store: RC2 is not supported in FIPS compliance mode.");
                     }
                     return Asn1Codec.Rc2Cipher.EncryptRc2(data, rgbKey, rgbIV, keyBits);
                  }
                  else
                  {
                     // Any unlisted OID returns the shared empty array rather than ciphertext.
                     result = Asn1Codec.EmptyBytes.Empty;
                  }
               }
            }
         }
         catch (Asn1Codec.MailException ex)
         {
            // A MailException keeps its description under code 271; any other exception is
            // reported as a wrong password.
            throw new Asn1Codec.MailException(271, ex.GetDescription());
         }
         catch (System.Exception)
         {
            throw new Asn1Codec.MailException(271, "Cannot open certificate store: The specified password is not correct.");
         }
         return result;
      }
      /// <summary>
      /// Makes a big-endian byte string read as a positive DER INTEGER. If the top bit of the first
      /// byte is set, a zero byte is prepended: {0x80, 0x01} becomes {0x00, 0x80, 0x01}, while
      /// {0x7F} is returned as is. The input must be non-empty because value[0] is read.
      /// </summary>
      private static byte[] EnsurePositiveInteger(byte[] value)
      {
         byte[] result;
         if (value[0] >= 128)
         {
            byte[] array = new byte[value.Length + 1];
            Support.ArrayUtil.Copy(value, 0, array, 1, value.Length);
            result = array;
         }
         else
         {
            result = value;
         }
         return result;
      }
      /// <summary>
      /// Wraps an encoded certificate in a certificate bag with the X.509 certificate type and
      /// appends it to contents. The attribute is added only when it is not null.
      /// </summary>
      private static void AddCertificateBag(Asn1Codec.SafeContentsCollection contents, Asn1Codec.BagAttribute attribute, Asn1Codec.BinaryValue certificateValue)
      {
         Asn1Codec.OidValue certBag = new Asn1Codec.OidValue();
         certBag.CertId.Oid = "1.2.840.113549.1.9.22.1";
         certBag.CertValue.Inner = certificateValue;
         Asn1Codec.Pkcs12Attribute bag = new Asn1Codec.Pkcs12Attribute();
         bag.BagId.Oid = "1.2.840.113549.1.12.10.1.3";
         bag.BagValue.Inner = certBag;
         if (attribute != null)
         {
            bag.BagAttributes.AddChild(attribute);
         }
         contents.AddChild(bag);
      }
      /// <summary>
      /// Computes HMAC-SHA1 over data with a key derived from the password and salt using 1
      /// iteration and Sha1Length bytes. Any failure is reported as code 222, wrong password.
      /// </summary>
      private static byte[] ComputePkcs12Mac(byte[] data, byte[] salt, string password)
      {
         Asn1Codec.PasswordKeyDeriver deriver = new Asn1Codec.PasswordKeyDeriver();
         deriver.SetSalt(salt);
         deriver.SetHashName("SHA1");
         deriver.SetPassword(password);
         byte[] result;
         try
         {
            byte[] rgbKey = deriver.DeriveMac(1, Asn1Codec.KeyFormatter.Sha1Length);
            System.Security.Cryptography.KeyedHashAlgorithm keyedHashAlgorithm = (System.Security.Cryptography.KeyedHashAlgorithm)Asn1Codec.CryptoHelper.CreateKeyedHashAlgorithm("HMACSHA1");
            Asn1Codec.CryptoHelper.SetKeyedHashKey(keyedHashAlgorithm, rgbKey);
            result = keyedHashAlgorithm.ComputeHash(data);
         }
         catch (System.Exception)
         {
            throw new Asn1Codec.MailException(222, "The specified password is not correct.");
         }
         return result;
      }
      /// <summary>
      /// Reads one token from the front of input and removes it, after trimming leading whitespace.
      /// A token is one of: a single = or comma, a quoted string including its quotes, or an
      /// unquoted run. Empty input gives null. For "CN=Bob, O=X" successive calls give CN, =, Bob,
      /// the comma, O, =, X.
      /// </summary>
      private static string ReadDistinguishedNameToken(Asn1Codec.TextBuilder2 input)
      {
         Asn1Codec.TextBuilder2 token = new Asn1Codec.TextBuilder2();
         input.TrimLeading();
         string result;
         if (input.Length() == 0)
         {
            result = null;
         }
         else
         {
            if (input.CharAt(0) == '=' || input.CharAt(0) == ',')
            {
               token.CopyFrom(input);
               token.Keep(0, 1);
               input.RemoveStart(1);
               result = token.GetText();
            }
            else
            {
               if (input.CharAt(0) == '"')
               {
                  // A backslash skips the next character, so an escaped quote does not end the
                  // string. An unterminated quote returns null and leaves the rest of input in
                  // place.
                  for (int i = 1; i < input.Length(); i++)
                  {
                     if (input.CharAt(i) == '\\')
                     {
                        i++;
                     }
                     else
                     {
                        if (input.CharAt(i) == '"')
                        {
                           token.CopyFrom(input);
                           token.Keep(0, i + 1);
                           input.RemoveStart(i + 1);
                           return token.GetText();
                        }
                     }
                  }
                  result = null;
               }
               else
               {
                  // An unquoted token stops before the first unescaped comma or equals sign and
                  // keeps its backslashes. With no separator it takes the rest of input, trailing
                  // spaces included.
                  for (int j = 0; j < input.Length(); j++)
                  {
                     if (input.CharAt(j) == '\\')
                     {
                        j++;
                     }
                     else
                     {
                        if (input.CharAt(j) == ',' || input.CharAt(j) == '=')
                        {
                           token.CopyFrom(input);
                           token.Keep(0, j);
                           input.RemoveStart(j);
                           return token.GetText();
                        }
                     }
                  }
                  token.CopyFrom(input);
                  input.Clear();
                  result = token.GetText();
               }
            }
         }
         return result;
      }
      /// <summary>
      /// Rewrites a DN string into a canonical form for comparison. Keys are resolved and
      /// uppercased, a few aliases are unified, hash-prefixed values are decoded, and the pairs are
      /// sorted and joined. Any malformed input returns the original string.
      /// </summary>
      public static string NormalizeDistinguishedName(string name)
      {
         string result = "";
         try
         {
            Support.ObjectList keys = new Support.ObjectList();
            Support.ObjectList values = new Support.ObjectList();
            Asn1Codec.TextBuilder2 reader = new Asn1Codec.TextBuilder2();
            reader.SetText(name);
            while (reader.Length() > 0)
            {
               string key = Asn1Codec.KeyFormatter.ReadDistinguishedNameToken(reader);
               // Each pair must read key, =, value; anything else returns the input unchanged.
               if (!Asn1Codec.KeyFormatter.ReadDistinguishedNameToken(reader).Equals("="))
               {
                  return name;
               }
               string value = Asn1Codec.KeyFormatter.ReadDistinguishedNameToken(reader);
               if (key.ToUpper(System.Globalization.CultureInfo.InvariantCulture).StartsWith("OID.", StringComparison.Ordinal) && Asn1Codec.KeyFormatter.IsNumericOid(Asn1Codec.CodecUtilities.SubstringFrom(key, 4)))
               {
                  key = Asn1Codec.CodecUtilities.SubstringFrom(key, 4);
               }
               if (Asn1Codec.KeyFormatter.IsNumericOid(key) && Asn1Codec.KeyFormatter.OidNameMap.ContainsKey(key))
               {
                  key = Asn1Codec.KeyFormatter.LookupOidName(key);
               }
               keys.Add(key.ToUpper(System.Globalization.CultureInfo.InvariantCulture));
               values.Add(value);
               string separator = Asn1Codec.KeyFormatter.ReadDistinguishedNameToken(reader);
               // A normal end is no further token and no text left. A separator other than a comma
               // returns name. A null separator with text left throws, and the catch then returns
               // name.
               if (separator == null && reader.Length() == 0)
               {
                  break;
               }
               if (!separator.Equals(","))
               {
                  return name;
               }
            }
            // Alias keys are unified so different spellings compare equal: S becomes ST, EMAIL and
            // EMAILADDRESS become E, and TITLE becomes T.
            for (int i = 0; i < keys.Count(); i++)
            {
               if (((string)keys.GetItem(i)).Equals("S"))
               {
                  keys.SetItem("ST", i);
               }
               if (((string)keys.GetItem(i)).Equals("EMAIL"))
               {
                  keys.SetItem("E", i);
               }
               if (((string)keys.GetItem(i)).Equals("EMAILADDRESS"))
               {
                  keys.SetItem("E", i);
               }
               if (((string)keys.GetItem(i)).Equals("TITLE"))
               {
                  keys.SetItem("T", i);
               }
               // For a value starting with #, the remaining text is turned into bytes with
               // DecodeLatin1ToBytes, decoded as an ASN.1 element, and replaced by the text
               // DecodeAttributeValue gives back.
               if (((string)values.GetItem(i)).StartsWith("#", StringComparison.Ordinal))
               {
                  string value = Asn1Codec.CodecUtilities.SubstringFrom((string)values.GetItem(i), 1);
                  Asn1Codec.Asn1Encoder encoded = new Asn1Codec.Asn1Encoder();
                  encoded.SetExplicit(false);
                  encoded.Decode(Asn1Codec.CodecUtilities.DecodeLatin1ToBytes(value));
                  value = Asn1Codec.KeyFormatter.DecodeAttributeValue(encoded);
                  values.SetItem(value, i);
               }
            }
            // Bubble sort: each outer pass carries the smallest remaining pair to position j,
            // ordering by key and then by value with ordinal comparison. Duplicate pairs are kept.
            for (int j = 0; j < keys.Count(); j++)
            {
               for (int k = keys.Count() - 1; k > j; k--)
               {
                  string previousKey = (string)keys.GetItem(k - 1);
                  string currentKey = (string)keys.GetItem(k);
                  string previousValue = (string)values.GetItem(k - 1);
                  string currentValue = (string)values.GetItem(k);
                  if (Asn1Codec.CodecUtilities.CompareOrdinalText(previousKey, currentKey) > 0 || (Asn1Codec.CodecUtilities.CompareOrdinalText(previousKey, currentKey) == 0 && Asn1Codec.CodecUtilities.CompareOrdinalText(previousValue, currentValue) > 0))
                  {
                     keys.SetItem(currentKey, k - 1);
                     values.SetItem(currentValue, k - 1);
                     keys.SetItem(previousKey, k);
                     values.SetItem(previousValue, k);
                  }
               }
            }
            // Pairs are joined with a comma and no spaces. For example, "o=Acme, CN=Bob" becomes
            // "CN=Bob,O=Acme".
            for (int l = 0; l < keys.Count(); l++)
            {
               if (result.Length > 0)
               {
                  result += ",";
               }
               result = string.Concat(new object[]
               {
                  result,
                  keys.GetItem(l),
                  "=",
                  values.GetItem(l)
               });
            }
         }
         catch (System.Exception)
         {
            // Any exception, for example from a missing value, returns the input unchanged.
            result = name;
         }
         return result;
      }
      public static bool DistinguishedNameContains(string part, string name)
      {
         // A plain ordinal substring test is tried first; only if that fails are both strings
         // normalized and tested again. For example, "o=Acme" is not found in "CN=Bob,O=Acme"
         // directly but is found after normalization as "O=Acme". Because normalization sorts
         // pairs, a part with several pairs matches only when they are adjacent in the sorted
         // name.
         return name.IndexOf(part, StringComparison.Ordinal) >= 0 || (part = Asn1Codec.KeyFormatter.NormalizeDistinguishedName(part)) != null && (name = Asn1Codec.KeyFormatter.NormalizeDistinguishedName(name)) != null && name.IndexOf(part, StringComparison.Ordinal) >= 0;
      }
      /// <summary>
      /// True only for digit runs separated by single dots with at least one dot, no leading or
      /// trailing dot, and nothing else. "1.2.840" gives true; "1", "1.", ".1", "1..2" and the
      /// empty string give false.
      /// </summary>
      public static bool IsNumericOid(string text)
      {
         int digitCount = 0;
         int dotCount = 0;
         for (int i = 0; i < text.Length; i++)
         {
            char c = text[i];
            if (c >= '0' && c <= '9')
            {
               digitCount++;
            }
            else
            {
               if (c != '.')
               {
                  return false;
               }
               if (digitCount == 0)
               {
                  return false;
               }
               digitCount = 0;
               dotCount++;
            }
         }
         return dotCount > 0 && digitCount > 0;
      }
      /// <summary>
      /// Maps a signature OID to a display name, with fixed names for the RSA, DSA, ECDSA, EdDSA
      /// and PSS OIDs checked here. Any other OID is passed to MapOidToName.
      /// </summary>
      public static string GetSignatureAlgorithmName(string oid)
      {
         string result;
         if (oid.Equals("1.3.14.3.2.29"))
         {
            result = "sha1RSA";
         }
         else
         {
            if (oid.Equals("1.2.840.113549.1.1.5"))
            {
               result = "RSA_SHA1RSA";
            }
            else
            {
               if (oid.Equals("1.2.840.10040.4.3"))
               {
                  result = "DATA_STRUCTURE";
               }
               else
               {
                  if (oid.Equals("1.2.840.113549.1.1.4"))
                  {
                     result = "RSA_MD5";
                  }
                  else
                  {
                     if (oid.Equals("1.2.840.10045.4.1"))
                     {
                        result = "ECDSA_SHA1";
                     }
                     else
                     {
                        if (oid.Equals("1.2.840.10045.4.3.1"))
                        {
                           result = "ECDSA_SHA224";
                        }
                        else
                        {
                           if (oid.Equals("1.2.840.10045.4.3.2"))
                           {
                              result = "ECDSA_SHA256";
                           }
                           else
                           {
                              if (oid.Equals("1.2.840.10045.4.3.3"))
                              {
                                 result = "ECDSA_SHA384";
                              }
                              else
                              {
                                 if (oid.Equals("1.2.840.10045.4.3.4"))
                                 {
                                    result = "ECDSA_SHA512";
                                 }
                                 else
                                 {
                                    if (oid.Equals("1.3.101.112") || oid.Equals("1.3.101.113"))
                                    {
                                       result = "EdDSA";
                                    }
                                    else
                                    {
                                       if (oid.Equals("1.2.840.113549.1.1.10"))
                                       {
                                          result = "RSASSA_PSS";
                                       }
                                       else
                                       {
                                          result = Asn1Codec.KeyFormatter.MapOidToName(oid);
                                       }
                                    }
                                 }
                              }
                           }
                        }
                     }
                  }
               }
            }
         }
         return result;
      }
   }
}
