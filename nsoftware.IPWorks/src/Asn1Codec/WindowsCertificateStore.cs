/*
 * Wraps a Windows X509Store opened by SendFrame in the current-user or local-machine location and
 * answers certificate and key queries against it. FindCertificate matches by thumbprint, issuer
 * and serial, subject, or encoded bytes, and copies the match's fields into an EnvelopeOptions
 * record. The other lookups match by friendly name or subject and return PEM private or public
 * keys, library key objects, or an issuer chain gathered across several stores. Creation and
 * import members build or load a PFX and add it. FormatLine signs a PEM certificate request with
 * the key found by FindCertificate. Store-backed members need SendFrame first, and FormatLine and
 * ReadData reuse state left by the last FindCertificate call.
 */
using System;
using System.Collections;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Support;
using Asn1Codec;
namespace Asn1Codec {
   /// <summary>
   /// Store-backed implementation of IProtocolSession; instances can be built only when
   /// IsWindowsPlatform reports true, and the raw handle members throw instead of working.
   /// </summary>
   internal class WindowsCertificateStore : EmptyBytes, IProtocolSession, IDisposable {
      /// <summary>
      /// Error code shared by the constructor's platform check and by GetHandle and SetTimeout.
      /// </summary>
      internal const int ErrorNotImplemented = NotImplementedCode;
      /// <summary>
      /// Record filled by the last FindCertificate call; FormatLine reads GetPadding and GetSender
      /// from it, so a lookup has to come before FormatLine or that call dereferences null.
      /// </summary>
      private EnvelopeOptions certificateInfo = null;
      /// <summary>
      /// Null until SendFrame runs and set back to null by Disconnect; members that write reopen it
      /// read-write and close it when done.
      /// </summary>
      private X509Store store = null;
      /// <summary>
      /// Subject passed to the last FindCertificate; ReadData matches against it, and FormatLine
      /// passes it to GetCipher and Hash to find the signer's public key.
      /// </summary>
      private String subjectName = "";
      /// <summary>
      /// Set by SendFrame and used as the PFX password in Connect and ConnectAsync; an empty value
      /// means the PFX is loaded with a null password.
      /// </summary>
      private String password = "";
      /// <summary>
      /// Copy of the encoded bytes from the last FindCertificate, with null stored as an empty
      /// array; FormatLine uses it as the key-bytes criterion for GetCipher and Hash.
      /// </summary>
      private Byte[] certificateData = NoBytes;
      

      // constructor
      protected internal WindowsCertificateStore() : base(new System.Object()) {
         // The check runs before anything else, so no instance ever exists off Windows.
         if (!EmptyBytes.IsWindowsPlatform()) {
            throw new MailException(ErrorNotImplemented, "Windows certificate store is not supported in Linux or Mac");
         }
      }
      
      /// <summary>
      /// Only an explicit dispose closes the store; on the finalizer path (disposing false) the
      /// store is left to its own cleanup.
      /// </summary>
      public override void Dispose(bool disposing) {
         if (disposing) {
            Disconnect();
         }
         base.Dispose(disposing);
      }
      
      /// <summary>
      /// The store name arrives as bytes and is decoded by DecodeUtf8TrimNull; location 0 selects
      /// CurrentUser and every other value, such as 1 or 2, selects LocalMachine. The store is
      /// opened read-only here, and the password is kept for later PFX creation.
      /// </summary>
      public virtual void SendFrame(int location, Byte[] storeName, String storePassword) {
         password = storePassword;
         store = new X509Store(CodecUtilities.DecodeUtf8TrimNull(storeName), (location == 0) ? StoreLocation.CurrentUser : StoreLocation.LocalMachine);
         store.Open(OpenFlags.ReadOnly);
      }
      
      /// <summary>
      /// Safe to call repeatedly: after the first call store is null and nothing further happens.
      /// </summary>
      public virtual void Disconnect() {
         if (store != null) {
            store.Close();
            store = null;
         }
      }
      
   //certificate methods
   public virtual EnvelopeOptions OpenChannel(String thumbprint) {
      // Only the thumbprint is set, so FindCertificate takes its thumbprint branch whenever the
      // string is non-empty.
      return FindCertificate("", "", "", null, thumbprint);
   }
   
   /// <summary>
   /// Subject and encoded bytes are both given; per candidate an exact or partial subject match is
   /// tried before the byte comparison.
   /// </summary>
   public virtual EnvelopeOptions OpenWithData(String subject, Byte[] encoded) {
      return FindCertificate("", "", subject, encoded, null);
   }
   /// <summary>
   /// Both issuer and serial number must be non-empty for this criterion to be used.
   /// </summary>
   public virtual EnvelopeOptions OpenNamed(String issuer, String serialNumber) {
      return FindCertificate(issuer, serialNumber, "", null, null);
   }
   
   /// <summary>
   /// Criteria are tried per candidate in a fixed order: thumbprint, then issuer plus serial, then
   /// exact subject, then partial subject, then encoded bytes. The loop visits every certificate
   /// and a later match overwrites an earlier one, so the last match wins, except for the
   /// partial-subject test, which applies only while nothing has been found yet. The result is
   /// always a new EnvelopeOptions, left empty when nothing matches.
   /// </summary>
   public virtual EnvelopeOptions FindCertificate(String issuer, String serialNumber, String subject, Byte[] encoded, String thumbprint)
   {
      X509Certificate2 found = null;
      subjectName = subject;
      // The encoded bytes are kept even when other criteria are used, because FormatLine later
      // reuses them.
      certificateData = CodecUtilities.CopyBytesOrEmpty(encoded);
       String hashAlgorithm = null;//to hold the name of hash algorithm
      // The hex length selects the hash: a 40-character thumbprint picks SHA1, 64 picks SHA256, 32
      // picks MD5, and any other length such as 50 throws error 272 before the store is scanned.
      // Lower-casing lets the comparisons below ignore the caller's case.
      if (thumbprint != null && thumbprint.Length > 0) { 
         thumbprint = thumbprint.ToLower();
         if (thumbprint.Length == 32) hashAlgorithm = "MD5"; //hash is 128 bits - 32*4  
         else if (thumbprint.Length == 40) hashAlgorithm = "SHA1"; //hash is 160 bits - 40*4
         else if (thumbprint.Length == 64) hashAlgorithm = "SHA256"; //hash is 256 bits - 64*4
         else throw new MailException(272, "Unsupported thumbprint hash algorithm.");
      }
      X509Certificate2Enumerator enumerator = store.Certificates.GetEnumerator();
      while (enumerator.MoveNext()) {
         X509Certificate2 candidate = (X509Certificate2) enumerator.Current;
         if (thumbprint != null && thumbprint.Length > 0) {
            // SHA1 can be checked against Windows' own Thumbprint property after lower-casing it;
            // when that test fails, the else branch still hashes RawData with SHA1 for a second
            // comparison. MD5 and SHA256 always go through ComputeHashHex over the raw
            // certificate.
            if (hashAlgorithm.Equals("SHA1") && candidate.Thumbprint.ToLower().Equals(thumbprint)) {
               found = candidate;
            }
            else if (KeyFormatter.ComputeHashHex(hashAlgorithm,candidate.RawData).Equals(thumbprint)) {
               found = candidate;	      
            }
         }
         else if (issuer.Length > 0 && serialNumber.Length > 0) {
            if (issuer.Equals(candidate.Issuer) && serialNumber.Equals(candidate.SerialNumber)) {
               found = candidate;
            }
         }
			else if (subject.Length > 0 && subject.Equals(candidate.Subject)) {
			   found = candidate;
			}
			else if (found == null && subject.Length > 0 && KeyFormatter.DistinguishedNameContains(subject,candidate.Subject)) {
			   found = candidate;
			}
			else if (CodecUtilities.BytesEqual(KeyFormatter.UnwrapPrivateKeyEnvelope(encoded),candidate.Export(X509ContentType.Cert))) {
            found = candidate;
         } 
      }
      // Replacing the record even on a miss means a failed lookup also clears what FormatLine
      // would have reused.
      certificateInfo = new EnvelopeOptions();
      if (found == null) return certificateInfo;
      certificateInfo.SetData(CodecUtilities.CopyBytesOrEmpty(found.RawData));
      // Values are stored by slot, not by the setters' names: SetSubject receives the not-before
      // date, SetIssuer the not-after date and SetParameters the extension list.
      certificateInfo.SetSubject(FormatValidFrom(found));
      certificateInfo.SetIssuer(FormatValidTo(found));
      certificateInfo.SetParameters(GetExtensions(found));
      // Recipient gets the issuer name in reversed component order, and Token gets the issuer name
      // formatted from its raw DER bytes.
      certificateInfo.SetRecipient(ReverseNameOrder(found.Issuer));
      certificateInfo.SetToken(KeyFormatter.FormatDistinguishedNameBytes(found.IssuerName.RawData,true));
      // Sender holds the display name (friendly name, else subject); FormatLine passes it to
      // GetSession and HasItem to find the signing key by name.
      certificateInfo.SetSender(GetDisplayName(found));
      // Password holds the key algorithm label, Iterations the key size, Algorithm the serial
      // number and Mode the signature algorithm name.
      certificateInfo.SetPassword(GetKeyAlgorithmName(found));
      certificateInfo.SetIterations(GetKeySize(found));
      certificateInfo.SetAlgorithm(found.SerialNumber);
      certificateInfo.SetMode(GetSignatureAlgorithmName(found));
      // Padding holds the reversed subject; FormatLine parses it as the issuer name of the
      // certificates it signs.
      certificateInfo.SetPadding(ReverseNameOrder(found.Subject));
      certificateInfo.SetIdentifier(KeyFormatter.FormatDistinguishedNameBytes(found.SubjectName.RawData,true));
      // Location, Host and Resource receive the MD5, SHA1 and SHA256 hex digests of the same raw
      // certificate bytes.
      certificateInfo.SetLocation(KeyFormatter.ComputeHashHex("MD5",found.RawData));
      certificateInfo.SetHost(KeyFormatter.ComputeHashHex("SHA1",found.RawData));
      certificateInfo.SetResource(KeyFormatter.ComputeHashHex("SHA256",found.RawData));
      certificateInfo.SetSignature(GetVersionName(found));
      certificateInfo.SetComment(found.FriendlyName);

      return certificateInfo;
   }
      /// <summary>
      /// Splits on ", ", strips commas left on each part and rebuilds the list in reverse: "CN=a,
      /// O=b, C=US" becomes "C=US, O=b, CN=a". An empty name gives "".
      /// </summary>
      private string ReverseNameOrder(string name) {
         string[] parts = name.Split(new string[] { ", " }, StringSplitOptions.RemoveEmptyEntries);
         name = "";
         foreach (var part in parts) {
            name = (name.Length > 0) ? part.Trim(new char[]{','}) + ", " + name : part.Trim(new char[]{','});
         }
         return name;
      }
      
      /// <summary>
      /// Removes every certificate whose friendly name or subject equals the name exactly, not just
      /// the first; the store is reopened read-write for the removal and closed afterward.
      /// </summary>
      public virtual void SetName(String name) {
         store.Open(OpenFlags.ReadWrite);
         X509Certificate2Enumerator enumerator = store.Certificates.GetEnumerator();
         while (enumerator.MoveNext()) {
            X509Certificate2 candidate = (X509Certificate2) enumerator.Current;
            if (name.Equals(candidate.FriendlyName) || name.Equals(candidate.Subject)) {
               store.Remove(candidate);
            }
         }
         store.Close();
      }
      // Certificate conversion functions-----------------------------------------
      protected internal String FormatValidFrom(X509Certificate2 certificate) { //valid from(date/time)
         // Uses a fixed day, abbreviated month, four-digit year and 24-hour time pattern, applied
         // to the certificate's NotBefore value as returned.
         return DateTimeHelper.FormatDate(certificate.NotBefore, "dd-MMM-yyyy HH:mm:ss");
      }
      protected internal String FormatValidTo(X509Certificate2 certificate) { //valid to (date/time)
         // Same pattern as the not-before date, applied to NotAfter.
         return DateTimeHelper.FormatDate(certificate.NotAfter, "dd-MMM-yyyy HH:mm:ss");
      }
      /// <summary>
      /// Adds one BinaryAttachment per extension, in the order the certificate lists them, carrying
      /// the OID string, raw DER value and critical flag; a certificate without extensions gives an
      /// empty list.
      /// </summary>
      protected internal ObjectList GetExtensions(X509Certificate2 certificate) { //extensions
         ObjectList extensions = new ObjectList();
         X509ExtensionEnumerator enumerator = certificate.Extensions.GetEnumerator();
         while (enumerator.MoveNext()) {
            X509Extension extension = (X509Extension) enumerator.Current;
            extensions.Add(new BinaryAttachment(extension.Oid.Value,extension.RawData,extension.Critical));
         }
         return extensions;
      }
      /// <summary>
      /// An empty friendly name falls back to the subject, so the result is non-empty whenever the
      /// subject is.
      /// </summary>
      protected internal String GetDisplayName(X509Certificate2 certificate) {
         if (certificate.FriendlyName.Length <= 0) {
            return certificate.Subject;      
         }
         else {
            return certificate.FriendlyName;
         }
      }
      /// <summary>
      /// Picks the last certificate whose friendly name or subject equals the name and returns its
      /// private key as unencrypted PKCS#8 PEM labelled "PRIVATE KEY". ExportParameters(true)
      /// requires an exportable key, and the result is "" when nothing matches or the key is
      /// neither RSA nor DSA.
      /// </summary>
      public String GetPath(String name) { //private key
         X509Certificate2 certificate = null;
         X509Certificate2Enumerator enumerator = store.Certificates.GetEnumerator();
         while (enumerator.MoveNext()) {
            X509Certificate2 candidate = (X509Certificate2) enumerator.Current;
            if (name.Equals(candidate.FriendlyName) || name.Equals(candidate.Subject)) {
               certificate = candidate;
            }  
         }
         if (certificate != null) {
            if (certificate.PrivateKey is RSA) {
               RSAParameters parameters = ((RSA)certificate.PrivateKey).ExportParameters(true);
               RsaPrivateKeyInfo rsaKey = new RsaPrivateKeyInfo();
               // Builds the PKCS#1 RSAPrivateKey with version 0; each component is wrapped as a
               // BigNumber with sign 1 so the unsigned big-endian bytes from RSAParameters are
               // treated as positive.
               rsaKey.Version.DecodedValue = 0;
               rsaKey.Modulus.contentBytes = (new BigNumber(1, parameters.Modulus)) .ToByteArray();
               rsaKey.PublicExponent.contentBytes = (new BigNumber(1, parameters.Exponent)).ToByteArray();
               rsaKey.PrivateExponent.contentBytes = (new BigNumber(1, parameters.D)).ToByteArray();
               rsaKey.Prime1.contentBytes = (new BigNumber(1, parameters.P)).ToByteArray();
               rsaKey.Prime2.contentBytes = (new BigNumber(1, parameters.Q)).ToByteArray();
               rsaKey.Exponent1.contentBytes = (new BigNumber(1, parameters.DP)).ToByteArray();
               rsaKey.Exponent2.contentBytes = (new BigNumber(1, parameters.DQ)).ToByteArray();
               rsaKey.Coefficient.contentBytes = (new BigNumber(1, parameters.InverseQ)).ToByteArray();
               rsaKey.OtherPrimes.IsPresent = false;
               // The PKCS#8 wrapper carries the RSA algorithm OID and the encoded RSAPrivateKey as
               // its octet-string value, with the optional attributes left absent.
               SignedInfoSequence privateKey = new SignedInfoSequence();
               privateKey.Algorithm.DecodedValue = 0;
               privateKey.Name.algorithmOid.Oid = "1.2.840.113549.1.1.1";//oid: RSA/PKCS1
               privateKey.Value.contentBytes = rsaKey.Encode();
               privateKey.Flag.IsPresent = false;
               return CodecUtilities.DecodeUtf8Bytes(CodecUtilities.EncodePemLabeled(privateKey.Encode(),"PRIVATE KEY"));
            }
            else if (certificate.PrivateKey is DSA) {
               DSAParameters parameters = ((DSACryptoServiceProvider)certificate.PrivateKey).ExportParameters(true);
               // For DSA the domain values p, q and g go into the algorithm parameters, and only
               // the private value x is encoded as the key itself.
               IntegerTriple domain = new IntegerTriple();
               domain.First.contentBytes = (new BigNumber(1, parameters.P)).ToByteArray();
               domain.Second.contentBytes = (new BigNumber(1, parameters.Q)).ToByteArray();
               domain.Third.contentBytes = (new BigNumber(1, parameters.G)).ToByteArray();
               TaggedInteger privateValue = new TaggedInteger();
               privateValue.contentBytes = (new BigNumber(1, parameters.X)).ToByteArray();
               SignedInfoSequence privateKey = new SignedInfoSequence();
               privateKey.Algorithm.DecodedValue = 0;
               privateKey.Name.algorithmOid.Oid = "1.2.840.10040.4.1";//OID:DSA
               privateKey.Name.parameters.SetPresent(true);
               privateKey.Name.parameters = domain;
               privateKey.Value.contentBytes = privateValue.Encode();
               privateKey.Flag.IsPresent = false;
               return CodecUtilities.DecodeUtf8Bytes(CodecUtilities.EncodePemLabeled(privateKey.Encode(),"PRIVATE KEY"));
            }
         }
         return "";
      }
      /// <summary>
      /// Uses the same last-match-by-name rule as GetPath; false both when nothing matches and when
      /// the match has no private key.
      /// </summary>
      public bool HasItem(String name) { //has private key?
         X509Certificate2 certificate = null;
         X509Certificate2Enumerator enumerator = store.Certificates.GetEnumerator();
         while (enumerator.MoveNext()) {
            X509Certificate2 candidate = (X509Certificate2) enumerator.Current;
            if (name.Equals(candidate.FriendlyName) || name.Equals(candidate.Subject)) {
               certificate = candidate;
            }  
         }
         return (certificate != null && certificate.HasPrivateKey);
      }
      /// <summary>
      /// Uses the same last-match-by-name rule as GetPath and returns "" when no certificate
      /// matches.
      /// </summary>
      public String GetToken(String name) { //key container/name
         X509Certificate2 certificate = null;
         X509Certificate2Enumerator enumerator = store.Certificates.GetEnumerator();
         while (enumerator.MoveNext()) {
            X509Certificate2 candidate = (X509Certificate2) enumerator.Current;
            if (name.Equals(candidate.FriendlyName) || name.Equals(candidate.Subject)) {
               certificate = candidate;
            }  
         }
         // This reads the CSP container through the private key object when there is one, and
         // otherwise through the public key object. It works only when that object is a
         // CSP-backed algorithm.
         if (certificate != null && certificate.HasPrivateKey) return ((ICspAsymmetricAlgorithm)certificate.PrivateKey).CspKeyContainerInfo.KeyContainerName;
         if (certificate != null) return ((ICspAsymmetricAlgorithm)certificate.PublicKey.Key).CspKeyContainerInfo.KeyContainerName;
         return "";
      }
      /// <summary>
      /// Finds a certificate by exact subject, partial subject (only while nothing is found), or
      /// equal encoded public-key bytes, with later matches overriding, then returns its
      /// SubjectPublicKeyInfo as PEM labelled "PUBLIC KEY"; "" when nothing matches or the key is
      /// neither RSA nor DSA.
      /// </summary>
      public String Hash(String subject, Byte[] keyData) { //public key
         X509Certificate2 found = null;
         X509Certificate2Enumerator enumerator = store.Certificates.GetEnumerator();
         while (enumerator.MoveNext()) {
            X509Certificate2 candidate = (X509Certificate2) enumerator.Current;
            if (subject.Equals(candidate.Subject)) {
               found = candidate;
            }
            else if (found == null && KeyFormatter.DistinguishedNameContains(subject, candidate.Subject)) {
               found = candidate;
            }
            else if (CodecUtilities.BytesEqual(keyData, candidate.PublicKey.EncodedKeyValue.RawData)) {
               found = candidate;
            } 
         }
         if (found != null) {
            if (found.PublicKey.Oid.Value.Equals("1.2.840.113549.1.1.1")) { //PKCS1
               Byte[] keyBytes = found.GetPublicKey();
               // A BIT STRING needs a leading unused-bits octet; copying the key at offset 1
               // leaves byte 0 as zero, so a 270-byte key becomes 271 bytes.
               Byte[] bitString = new Byte[keyBytes.Length + 1];
               System.Array.Copy(keyBytes, 0, bitString, 1, keyBytes.Length);
               PublicKeyInfo2 publicKey = new PublicKeyInfo2();
               publicKey.algorithm.algorithmOid.Oid = "1.2.840.113549.1.1.1";//OID:RSA
               publicKey.subjectPublicKey.contentBytes = bitString;
               return CodecUtilities.DecodeUtf8Bytes(CodecUtilities.EncodePemLabeled(publicKey.Encode(),"PUBLIC KEY"));
            }
            else if (found.PublicKey.Oid.Value.Equals("1.2.840.10040.4.1")) { //DSA
               // DSA domain parameters are decoded from the certificate as a SEQUENCE and carried
               // unchanged into the algorithm identifier of the exported key.
               Asn1Encoder parametersEncoder = new Asn1Encoder();
               parametersEncoder.SetTag(48); //sequence tag
               parametersEncoder.Decode(found.PublicKey.EncodedParameters.RawData);
               Byte[] keyBytes = found.GetPublicKey();
               Byte[] bitString = new Byte[keyBytes.Length + 1];
               System.Array.Copy(keyBytes, 0, bitString, 1, keyBytes.Length);
               PublicKeyInfo2 publicKey = new PublicKeyInfo2();
               publicKey.algorithm.algorithmOid.Oid = "1.2.840.10040.4.1"; 
               publicKey.algorithm.parameters.IsPresent = true;
               publicKey.algorithm.parameters.typeTag = 48;
               publicKey.algorithm.parameters = parametersEncoder;
               publicKey.subjectPublicKey.contentBytes = bitString;
               return CodecUtilities.DecodeUtf8Bytes(CodecUtilities.EncodePemLabeled(publicKey.Encode(),"PUBLIC KEY"));
            }
         }
         return "";
      }
      /// <summary>
      /// Only the RSA and DSA OIDs have labels; any other key algorithm gives "".
      /// </summary>
      protected internal String GetKeyAlgorithmName(X509Certificate2 certificate) {
         String algorithm = certificate.GetKeyAlgorithm();  
         if (algorithm.Equals("1.2.840.113549.1.1.1")) {
            return "RSA_RSA";
         }
         else if (algorithm.Equals("1.2.840.10040.4.1")) {
            return "X957_DSA";
         }
         return "";
      }
      /// <summary>
      /// Parses the raw certificate through BcfksEntry and multiplies the value of _6V() by eight,
      /// so 256 gives 2048; any exception during parsing gives 0.
      /// </summary>
      protected internal int GetKeySize(X509Certificate2 certificate) {
         try {
            return new BcfksEntry(certificate.RawData).SubjectPublicKeyInfo._6V() * 8;
         }
         catch (Exception) { }
         return 0;
      }
      protected internal String GetSignatureAlgorithmName(X509Certificate2 certificate) {
         return KeyFormatter.GetSignatureAlgorithmName(certificate.SignatureAlgorithm.Value); 
      }
      /// <summary>
      /// Versions 1 to 3 map to "V1" to "V3"; any other value gives "".
      /// </summary>
      protected internal String GetVersionName(X509Certificate2 certificate) {
         switch (certificate.Version) {
         case 1:
            return "V1";
         case 2:
            return "V2";
         case 3:
            return "V3";
         default: 
            return "";//no certificate version is available.
         }
      }
      /// <summary>
      /// Walks the store by index and reports each certificate as PEM, with the name, distinguished
      /// name, serial and private-key flag read by parsing that PEM with Certificate2.
      /// </summary>
      public virtual void SetHandler(CertificateManager manager) {
         for (int i = 0; i < store.Certificates.Count; i++) {
            Byte[] pem = CodecUtilities.EncodePemLabeled(store.Certificates[i].RawData, "CERTIFICATE");
            Certificate2 certificate = new Certificate2(pem);
            manager.ReportCertificateListing(pem, certificate.GetPrivateKeyName(), certificate.GetDistinguishedName(), certificate.GetSerialNumber(), certificate.HasPrivateKey());
         }
      }
      /// <summary>
      /// Converts the private key of the last certificate matched by friendly name or subject into
      /// a library key through KeyFactory; null when nothing matches or the key is neither RSA nor
      /// DSA.
      /// </summary>
      public AsymmetricKey GetSession(String name) {
         X509Certificate2 certificate = null;
         X509Certificate2Enumerator enumerator = store.Certificates.GetEnumerator();
         while (enumerator.MoveNext()) {
            X509Certificate2 candidate = (X509Certificate2) enumerator.Current;
            if (name.Equals(candidate.FriendlyName) || name.Equals(candidate.Subject)) {
               certificate = candidate;
            }
         }
         if (certificate != null) {
            if (certificate.PrivateKey is RSA) {
               RSAParameters parameters = ((RSA)certificate.PrivateKey).ExportParameters(true);
               // The CRT spec takes all eight RSA values, each turned into a positive BigNumber,
               // in the order modulus, public exponent, private exponent, P, Q, DP, DQ, InverseQ.
               IKeySpec offline = new RsaPrivateCrtKeySpec(new BigNumber(1,parameters.Modulus),
                                       new BigNumber(1,parameters.Exponent),
                                       new BigNumber(1,parameters.D),
                                       new BigNumber(1,parameters.P),
                                       new BigNumber(1,parameters.Q), 
                                       new BigNumber(1,parameters.DP),
                                       new BigNumber(1,parameters.DQ),
                                       new BigNumber(1,parameters.InverseQ));
               return (KeyFactory.GetFactory("RSA")).GeneratePrivate(offline);
            }
            else if (certificate.PrivateKey is DSA) {
               DSAParameters parameters = ((DSA)certificate.PrivateKey).ExportParameters(true);
               // The DSA spec order is x, p, q, g, with x first.
               IKeySpec offline = new DsaPrivateKeySpec(new BigNumber(1,parameters.X),
                                       new BigNumber(1,parameters.P),
                                       new BigNumber(1,parameters.Q),
                                       new BigNumber(1,parameters.G));
               return (KeyFactory.GetFactory("DSA")).GeneratePrivate(offline);
            } 
         }
         return null;
      }
      /// <summary>
      /// Same matching rules as Hash, but returns a library public key built from exported public
      /// parameters instead of PEM text; null when nothing matches or the algorithm is unsupported.
      /// </summary>
      public CryptoKey GetCipher(String subject, Byte[] keyData) {
         X509Certificate2 found = null;
         X509Certificate2Enumerator enumerator = store.Certificates.GetEnumerator();
         while (enumerator.MoveNext()) {
            X509Certificate2 candidate = (X509Certificate2) enumerator.Current;
            if (subject.Equals(candidate.Subject)) {
               found = candidate;
            }
            else if (found == null && KeyFormatter.DistinguishedNameContains(subject, candidate.Subject)) {
               found = candidate;
            }
            else if (CodecUtilities.BytesEqual(keyData, candidate.PublicKey.EncodedKeyValue.RawData)) {
               found = candidate;
            } 
         }
         if (found != null) {
            if (found.PublicKey.Key is RSA) {
               RSAParameters parameters = ((RSA)found.PublicKey.Key).ExportParameters(false);
               BigNumber modulus = new BigNumber(1, parameters.Modulus);
               BigNumber exponent = new BigNumber(1, parameters.Exponent); 
               IKeySpec offline = new RsaPublicKeySpec(modulus,exponent);
               return KeyFactory.GetFactory("RSA").GeneratePublic(offline);
            }
            else if (found.PublicKey.Key is DSA) {
               DSAParameters parameters = ((DSA)found.PublicKey.Key).ExportParameters(false);
               BigNumber y = new BigNumber(1, parameters.Y);
               BigNumber p = new BigNumber(1, parameters.P);
               BigNumber q = new BigNumber(1, parameters.Q);
               BigNumber g = new BigNumber(1, parameters.G);
               IKeySpec offline = new DsaPublicKeySpec(y,p,q,g);
               return KeyFactory.GetFactory("DSA").GeneratePublic(offline);
            } 
         }
         return null;
      }

      public IntPtr GetHandle() {
         throw new MailException(ErrorNotImplemented, "Functionality not available");
      }
      
      public void SetTimeout(IntPtr handle) {
         throw new MailException(ErrorNotImplemented, "Functionality not available");
      }
      
      /// <summary>
      /// A fixed -1 regardless of the store's contents.
      /// </summary>
      public int GetCount() {
         return -1;
      }
      
      /// <summary>
      /// Returns the matched certificate first, followed by its issuers found by AddIssuerChain, up
      /// to a self-issued root or the first issuer that cannot be found and verified; an empty
      /// array when the name matches nothing.
      /// </summary>
      public Certificate2[] GetMessages(String name) {
         ObjectList chain = new ObjectList();
         X509Certificate2 found = null;
         X509Certificate2Enumerator enumerator = store.Certificates.GetEnumerator();
         while (enumerator.MoveNext()) {
            X509Certificate2 candidate = (X509Certificate2) enumerator.Current;
            if (name.Equals(candidate.FriendlyName) || name.Equals(candidate.Subject)) {
               found = candidate;
            }
         }
         if (found != null) {
            Byte[] pem = CodecUtilities.EncodePemLabeled(found.RawData, "CERTIFICATE");
            chain.Add(new Certificate2(pem));
            AddIssuerChain(found, chain);
         }
         return (Certificate2[])chain.ToArray(typeof(Certificate2));
      }

      /// <summary>
      /// Looks for the issuer first in the CurrentUser stores named by RejectUnsupportedExport,
      /// then in the LocalMachine stores named by RejectUnsupportedImport, splitting each list on
      /// the characters of CrLfText. A candidate must have a subject equal to this certificate's
      /// issuer and pass VerifyCertificate; the first such candidate is appended and the walk
      /// recurses from it, so recursion depth equals the number of issuers added.
      /// </summary>
      private void AddIssuerChain(X509Certificate2 certificate, ObjectList chain) {//walk through the list of all certificates using Issuer->Subject pair
         String subject = certificate.Subject;
         String issuer = certificate.Issuer;
         // A certificate whose subject equals its issuer is treated as the root and ends the walk.
         if (subject.Equals(issuer)) return;//top level certificate (i.e. the root)
         
         CertificateManager manager = new CertificateManager((System.Object) null, new System.Object());
         foreach (String storeName in CodecUtilities.SplitByAnyChar(manager.RejectUnsupportedExport(), CrLfText, true, false)) {
            X509Store userStore = new X509Store(storeName, StoreLocation.CurrentUser);
            userStore.Open(OpenFlags.ReadOnly);
            X509Certificate2Enumerator enumerator = userStore.Certificates.GetEnumerator();
            while (enumerator.MoveNext()) {
               X509Certificate2 candidate = (X509Certificate2) enumerator.Current;
               if (issuer.Equals(candidate.Subject)) {
                  Byte[] pem = CodecUtilities.EncodePemLabeled(candidate.RawData, "CERTIFICATE");
                  userStore.Close(); 
                  // A candidate with the right name but a signature that does not verify is
                  // skipped, and the search goes on with the next candidate.
                  if (KeyFormatter.VerifyCertificate(certificate.RawData, pem)) {
                     chain.Add(new Certificate2(pem));
                     AddIssuerChain(candidate, chain);            
                     return;
                  }
               }
            }
            userStore.Close();
         }
         foreach (String storeName in CodecUtilities.SplitByAnyChar(manager.RejectUnsupportedImport(), CrLfText, true, false)) {
            X509Store machineStore = new X509Store(storeName, StoreLocation.LocalMachine);
            machineStore.Open(OpenFlags.ReadOnly);
            X509Certificate2Enumerator enumerator = machineStore.Certificates.GetEnumerator();
            while (enumerator.MoveNext()) {
               X509Certificate2 candidate = (X509Certificate2) enumerator.Current;
               if (issuer.Equals(candidate.Subject)) {
                  Byte[] pem = CodecUtilities.EncodePemLabeled(candidate.RawData, "CERTIFICATE");
                  machineStore.Close(); 
                  if (KeyFormatter.VerifyCertificate(certificate.RawData, pem)) {
                     chain.Add(new Certificate2(pem));
                     AddIssuerChain(candidate, chain);            
                     return;
                  }
               }
            }
            machineStore.Close();
         }
         return;
      }
      // Certificate conversion functions END --------------------------------------------------

      public void Connect(String subject, int serialNumber, int startOffset, int validDays, Certificate2 issuer, EnvelopeOptions issuerInfo, 
                       ObjectList extensions, String keyName, int keySize, String algorithm, String options) {
         // The PFX is built by EncryptPkcs8Key with the password from SendFrame. It is loaded with
         // PersistKeySet and Exportable, plus UserKeySet or MachineKeySet to match the store's
         // location, so the key is kept where the store lives and can later be exported by GetPath
         // or ReadData.
         Byte[] pfx = KeyFormatter.EncryptPkcs8Key(subject, serialNumber, password, startOffset, validDays, issuer, issuerInfo, extensions, keySize, algorithm, options);
         X509Certificate2 certificate = null;//load certificate without importing it to keystore
         // An empty password is passed as null rather than "" when loading the PFX.
         if (password.Length > 0) {
            certificate = new X509Certificate2(pfx, password, 
                           X509KeyStorageFlags.PersistKeySet | X509KeyStorageFlags.Exportable | (store.Location == StoreLocation.CurrentUser ? X509KeyStorageFlags.UserKeySet : X509KeyStorageFlags.MachineKeySet));
         }
         else {
            certificate = new X509Certificate2(pfx, (String) null, 
                           X509KeyStorageFlags.PersistKeySet | X509KeyStorageFlags.Exportable | (store.Location == StoreLocation.CurrentUser ? X509KeyStorageFlags.UserKeySet : X509KeyStorageFlags.MachineKeySet));
         }
         // The store is reopened read-write only for the Add and closed right after.
         store.Open(OpenFlags.ReadWrite);
         store.Add(certificate);
         store.Close();
      }
      /// <summary>
      /// Exports the first certificate whose subject contains the subject from the last
      /// FindCertificate, or the first certificate enumerated when that subject is "*", as PFX; an
      /// empty export password is passed as null, and NoBytes is returned when nothing matches.
      /// </summary>
      public Byte[] ReadData(String exportPassword) { //export p12
         Byte[] result = NoBytes;
         store.Open(OpenFlags.ReadWrite);
         X509Certificate2Enumerator enumerator = store.Certificates.GetEnumerator();
         while (enumerator.MoveNext()) {
            X509Certificate2 candidate = (X509Certificate2) enumerator.Current;
            if (subjectName.Equals("*") || KeyFormatter.DistinguishedNameContains(subjectName, candidate.Subject)) {
               result = candidate.Export(X509ContentType.Pfx, (exportPassword.Length == 0) ? null : exportPassword);
               break;//export only the one certificate we found, don't export other certificates
            }
         }
         store.Close();
         return result;
      }
      /// <summary>
      /// Loads the PFX with the same persistence and key-set flags as Connect, turning an empty
      /// password into null, and adds it to the store.
      /// </summary>
      public void ImportPfx(Byte[] pfx, String pfxPassword, String name) {
         store.Open(OpenFlags.ReadWrite);
         X509Certificate2 certificate = new X509Certificate2(pfx, (pfxPassword.Length == 0) ? null: pfxPassword, 
            X509KeyStorageFlags.PersistKeySet | X509KeyStorageFlags.Exportable | (store.Location == StoreLocation.CurrentUser ? X509KeyStorageFlags.UserKeySet : X509KeyStorageFlags.MachineKeySet));
         store.Add(certificate);
         store.Close();
      }

      /// <summary>
      /// Same steps as Connect, with an empty options string passed to EncryptPkcs8Key.
      /// </summary>
      public void ConnectAsync(String subject, int serialNumber, int startOffset, int validDays, Certificate2 issuer, EnvelopeOptions issuerInfo, ObjectList extensions, String keyName, int keySize, String algorithm) {
         Byte[] pfx = KeyFormatter.EncryptPkcs8Key(subject, serialNumber, password, startOffset, validDays, issuer, issuerInfo, extensions, keySize, algorithm, "");
         X509Certificate2 certificate = null;//load certificate without importing it to keystore
         if (password.Length > 0) {
            certificate = new X509Certificate2(pfx, password, 
                           X509KeyStorageFlags.PersistKeySet | X509KeyStorageFlags.Exportable | (store.Location == StoreLocation.CurrentUser ? X509KeyStorageFlags.UserKeySet : X509KeyStorageFlags.MachineKeySet));
         }
         else {
            certificate = new X509Certificate2(pfx, (String) null, 
                           X509KeyStorageFlags.PersistKeySet | X509KeyStorageFlags.Exportable | (store.Location == StoreLocation.CurrentUser ? X509KeyStorageFlags.UserKeySet : X509KeyStorageFlags.MachineKeySet));
         }
         store.Open(OpenFlags.ReadWrite);
         store.Add(certificate);
         store.Close();
      }

      /// <summary>
      /// Issues a certificate for a PEM request, signed with the RSA key of the certificate from
      /// the last FindCertificate, and returns it as PEM. The issuer name, signer name and key
      /// criteria all come from that lookup, so it must run first.
      /// </summary>
      public String FormatLine(Byte[] csrPem, int serialNumber, int startOffset, int validDays, String signatureAlgorithm) { //issuer csr (PEM)
         Byte[] der = CodecUtilities.ExtractPemBlock(csrPem, "NEW CERTIFICATE REQUEST");//return as DER
         ValidityDetails request = new ValidityDetails();
         request.Decode(der);
         CertVersion2 version = new CertVersion2();
         // ASN.1 versions count from zero, so the value 2 marks an X.509 version 3 certificate.
         version.DecodedValue = 2;
         CertificateStructure tbsCertificate = new CertificateStructure();
         tbsCertificate.tbsCertificate.versionHolder.inner = version;
         // The int serial is turned into bytes by ToBytes32 and wrapped as a positive BigNumber,
         // so a serial such as 1000 is encoded as a positive INTEGER.
         tbsCertificate.tbsCertificate.serialNumber.contentBytes = (new BigNumber(1, CodecUtilities.ToBytes32(serialNumber))).ToByteArray();//serial number
         tbsCertificate.tbsCertificate.signature.algorithmOid.Oid = KeyFormatter.SignatureOidFromName(signatureAlgorithm);//signature OID
         // The signer's reversed subject from the Padding slot is parsed as the issuer name.
         tbsCertificate.tbsCertificate.issuer.entries = KeyFormatter.ParseDistinguishedName(certificateInfo.GetPadding());//issuer
         // The one-element array receives the time tag chosen by EncodeAsn1Time, and that tag is
         // copied into typeTag after each of the two calls.
         int[] rco = new int[1];
         tbsCertificate.tbsCertificate.validity.notBefore.timeText = KeyFormatter.EncodeAsn1Time(DateTime.UtcNow.AddDays(startOffset),rco); //date from
         tbsCertificate.tbsCertificate.validity.notBefore.typeTag = rco[0];
         // Both bounds count from the current UTC time: startOffset -1 with validDays 365 gives a
         // window from one day ago to 364 days ahead.
         tbsCertificate.tbsCertificate.validity.notAfter.timeText = KeyFormatter.EncodeAsn1Time(DateTime.UtcNow.AddDays(startOffset).AddDays(validDays),rco); //date to
         tbsCertificate.tbsCertificate.validity.notAfter.typeTag = rco[0];
         tbsCertificate.tbsCertificate.subject = request.Algorithm.Subject; //subject
         // The subject key algorithm is always set to the RSA OID; only the key bits are copied
         // from the request.
         tbsCertificate.tbsCertificate.subjectPublicKeyInfo.algorithm.algorithmOid.Oid = "1.2.840.113549.1.1.1";//OID: RSA/PKCS1
         tbsCertificate.tbsCertificate.subjectPublicKeyInfo.subjectPublicKey = request.Algorithm.PublicKeyInfo.subjectPublicKey; //public key
         // The outer signature algorithm repeats the inner one, as an X.509 certificate requires.
         tbsCertificate.signatureAlgorithm.algorithmOid.Oid = tbsCertificate.tbsCertificate.signature.algorithmOid.Oid;//OID:Signature OID
         AttributeList requestAttributes = request.Algorithm.Attributes;
         // Extensions are written only when the request carries attributes, and they are built
         // from those attributes.
         if (requestAttributes != null && requestAttributes.GetChildCount() > 0) { //not compulsory
            tbsCertificate.tbsCertificate.extensions.IsPresent = true;
            ExtensionList extensionList = KeyFormatter.ParseRequestAttributes(requestAttributes);
            tbsCertificate.tbsCertificate.extensions.contentBytes = extensionList.Encode();
         }
         // The private key is found by the signer's display name and the public key by the last
         // lookup's subject and bytes; null is returned only when both lookups fail.
         IProviderHolder privateKey = (IProviderHolder) GetSession(certificateInfo.GetSender());
         ICompositeSession publicKey = (ICompositeSession) GetCipher(subjectName, certificateData);
         if (privateKey == null && publicKey == null) return null;
         RSAParameters parameters = new RSAParameters();
         // The public modulus and exponent are filled first, and when a private key exists the
         // block below overwrites the modulus and, for a CRT key, the exponent.
         if (Hash(subjectName, certificateData).Length > 0) {
            parameters.Modulus = ToBytes(publicKey.GetKey());
            parameters.Exponent = ToBytes(publicKey.GetCore());
         }
         if (HasItem(certificateInfo.GetSender())) {
            parameters.Modulus = ToBytes(privateKey.GetKey());
            parameters.D = ToBytes(privateKey.GetProvider());
            if (privateKey is ICompositeProvider) {
               ICompositeProvider crtKey = (ICompositeProvider) privateKey;
               parameters.Exponent = ToBytes(crtKey.GetKeyStore());
               parameters.P = ToBytes(crtKey.GetCertStore());
               parameters.Q = ToBytes(crtKey.GetSigner());
               parameters.DP = ToBytes(crtKey.GetEncryptor());
               parameters.DQ = ToBytes(crtKey.GetDecryptor());
               parameters.InverseQ = ToBytes(crtKey.GetHasher());
            }
         }

         RsaPkcs1KeyExchange rsa = new RsaPkcs1KeyExchange();
         rsa.ImportParameters(parameters);
         Byte[] signature;
         // The signature covers the DER encoding of the to-be-signed part, using the hash created
         // for the named signature algorithm.
         signature = rsa.SignData(tbsCertificate.tbsCertificate.Encode(), SignatureFactory.GetDefault().CreateHash(signatureAlgorithm));
         // A zero unused-bits octet is added in front of the signature.
         if (signature != null && signature.Length != 0) {
            Byte[] array = new Byte[signature.Length + 1];
            ArrayUtil.Copy(signature, 0, array, 1, signature.Length);
            tbsCertificate.signatureValue.contentBytes = array;
         }
         else {
            tbsCertificate.signatureValue.contentBytes = signature; 
         }
         return CodecUtilities.DecodeUtf8Bytes(CodecUtilities.EncodePemLabeled(tbsCertificate.Encode(),"CERTIFICATE"));
      }
      /// <summary>
      /// Binds an existing CSP key container to a PEM certificate and adds the pair to the store.
      /// The provider type comes from GetProviderType, an inaccessible container throws 221, and a
      /// named container whose public key differs from the certificate's throws 282.
      /// </summary>
      public void WriteData(Byte[] certificatePem, String containerName, String providerName, int keyNumber) {
         uint providerType = GetProviderType(ref providerName);
         CspKeyContainerInfo container = new CspKeyContainerInfo(new CspParameters((int) providerType, providerName, containerName));
         if (!container.Accessible) {
            String message = "Could not find key: a key with that name does not exist.";
            throw new MailException(221, message);
         }
         // The same provider, container and type are used again, and keyNumber selects which key
         // in the container is opened.
         RSACryptoServiceProvider provider = new RSACryptoServiceProvider(new CspParameters((int) providerType, providerName, containerName) { KeyNumber = keyNumber });
         X509Certificate2 certificate2 = new X509Certificate2(CodecUtilities.ExtractPemBlock(certificatePem, "CERTIFICATE"));
         if (!CodecUtilities.IsNullOrEmpty(containerName) && !CodecUtilities.BytesEqual(((certificate2.PublicKey.Key as RSACryptoServiceProvider).ExportCspBlob(false)), (provider.ExportCspBlob(false)))) {
            throw new MailException(282, "The public key doesn't match!");
         }
         certificate2.PrivateKey = provider;
         store.Open(OpenFlags.ReadWrite);
         store.Add(certificate2);
         store.Close();
      }
      /// <summary>
      /// Null passes through as null, so unset key components stay null in RSAParameters.
      /// </summary>
      private static Byte[] ToBytes(BigNumber value) {
         if (value == null) return null;
         return value.ToByteArray();
      }
      /// <summary>
      /// A new, empty table on every call.
      /// </summary>
      public Hashtable GetOptions() {
        return new Hashtable();
      }

      /// <summary>
      /// A "name:type" form sets the type directly: "Some Provider:24" returns 24 and rewrites
      /// providerName to "Some Provider". A colon at index 0 or a non-numeric suffix is ignored,
      /// leaving the name unchanged for the table below. Known names match case-insensitively under
      /// the invariant culture; empty or unknown names give 1.
      /// </summary>
      public static uint GetProviderType(ref string providerName) {
         if (String.IsNullOrEmpty(providerName)) {
            return 1;
         }
         int colonIndex = providerName.IndexOf(':');
         if (colonIndex > 0) {
            try {
               uint providerType = UInt32.Parse(providerName.Substring(colonIndex + 1));
               providerName = providerName.Substring(0, colonIndex);
               return providerType;
            }
            catch (Exception) {}
         }

         if (String.Compare(providerName, "Microsoft Base DSS and Diffie-Hellman Cryptographic Provider", true, System.Globalization.CultureInfo.InvariantCulture) == 0)
            return 13;
         if (String.Compare(providerName, "Microsoft Base DSS Cryptographic Provider", true, System.Globalization.CultureInfo.InvariantCulture) == 0)
            return 3;
         if (String.Compare(providerName, "Microsoft DH SChannel Cryptographic Provider", true, System.Globalization.CultureInfo.InvariantCulture) == 0)
            return 18;
         if (String.Compare(providerName, "Microsoft Enhanced DSS and Diffie-Hellman Cryptographic Provider", true, System.Globalization.CultureInfo.InvariantCulture) == 0)
            return 13;
         if (String.Compare(providerName, "Microsoft Enhanced RSA and AES Cryptographic Provider", true, System.Globalization.CultureInfo.InvariantCulture) == 0)
            return 24;
         if (String.Compare(providerName, "Microsoft RSA SChannel Cryptographic Provider", true, System.Globalization.CultureInfo.InvariantCulture) == 0)
            return 12;
         return 1;
      }
   }
}
