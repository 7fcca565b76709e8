using System;
using System.Net.Sockets;
using System.Text;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Runtime.CompilerServices;

namespace Asn1Codec
{
  //////////////////////////////////////////////
  // Static Class                             //
  //////////////////////////////////////////////
  internal partial class KeyFormatter
  {
      /// <summary>
      /// Reads a whole file into memory. A missing file returns EmptyBytes.Empty instead of
      /// throwing, so the result alone cannot tell a missing file from an empty one. Any failure
      /// while opening or reading is replaced by MailException 305 naming the path, and the
      /// original exception is dropped.
      /// </summary>
      internal static byte[] ReadFileBytes(string fileName)
      {
          Support.FilePath file = new Support.FilePath(fileName);
          if (!file.Exists())                                                // if the file doesn't exist.
              return EmptyBytes.Empty;

          ByteBuffer buffer = new ByteBuffer();                              // storage for the data
          // Each Read fills at most this buffer, and only its first count bytes are valid. That is
          // why Append takes 0 and count rather than the whole array. The loop stops when Read
          // returns zero or less.
          byte[] chunk = new byte[65536];                                    // temporary storage for the data
          int count = 0;                                                     // amount of data read in single read
          Support.FileReadStream stream = null;                              // file object to read from
          try
          {
              stream = new Support.FileReadStream(file);
              while ((count = stream.Read(chunk)) > 0)
              {
                  buffer.Append(chunk, 0, count);
              }
              stream.Close();
          } catch (Exception) {
              throw new MailException(305, "Could not read file (" + file.GetPath() + ").");
          } finally {
              // The stream is closed on success inside the try and then again here. This second
              // Close has its own empty catch, so an error from closing twice, or from closing
              // after a failed read, never replaces the MailException or the returned bytes.
              if (stream != null)
                  try {
                      stream.Close();
                  } catch (Exception) {}
          }
          return buffer.ToArray();
      }

      /// <summary>
      /// Accepts either a path to a CSR file or the CSR text itself; if the string names an
      /// existing file, the file's contents replace it. The request is decoded, its signature is
      /// checked against the public key it carries, and the method returns a Certificate2 holding
      /// that public key, with request fields copied onto its key object. When output has at least
      /// one slot, output[0] receives a readable dump; a null or empty array skips that work.
      /// </summary>
      internal static Certificate2 ReadCertificateRequest(string request, String[] output)
      {
          Certificate2 certificate = null;

          if (new Support.FilePath(request).Exists())          // the data was passed in as a filename, read it first
          {
              try {
                  // Latin-1 maps each byte to exactly one char and back, so PEM text or raw DER
                  // read from the file survives the later conversion back to bytes.
                  request = CodecUtilities.DecodeLatin1Bytes(ReadFileBytes(request));
              } catch (Exception ex) {
                  throw new MailException(303, "Failed to open CSR file. (Error: "+ MailException.GetMessageText(ex) +")");
              }
          }

          // is it PEM encoded?
          byte[] data = GetPemData(request, "NEW CERTIFICATE REQUEST");
          // The label with NEW is tried first. If neither PEM label is found, the whole string is
          // treated as raw DER, one byte per char via Latin-1.
          if (data == null)
              data = GetPemData(request, "CERTIFICATE REQUEST");
          if (data == null)
              data = CodecUtilities.EncodeLatin1Bytes(request);

          ValidityDetails csr = new ValidityDetails();

          // first parse the request
          try {
              // A decoding failure becomes MailException 0 carrying the parser's message, before
              // any signature work is tried.
              csr.Decode(data);
          } catch (Exception ex)
          {
              throw new MailException(0, "Failed to parse CSR ASN.1 data. (Error: " + MailException.GetMessageText(ex) + ")");
          }

          // validate the signature
          try {
              // The signed bytes are cut from the raw data rather than taken from the decoded csr
              // object. requestInfo is the first element returned by ReadBytesAt(0). signedData is
              // the prefix of requestInfo that ends where the second reader stands after
              // SkipTo(1).
              BerCodec reader = new BerCodec(data);
              byte[] requestInfo = reader.ReadBytesAt(0);

              reader = new BerCodec(requestInfo);
              reader.SkipTo(1);
              byte[] signedData = CodecUtilities.SliceBytes(requestInfo, 0, reader.GetPosition());

              // The public key becomes RSAParameters or DSAParameters through
              // GetPublicKeyParameters, the signature value has its leading zero trimmed, and the
              // hash name comes from the signature algorithm OID. A false result is thrown as an
              // exception, so it ends in the same MailException 0 as any parsing or lookup
              // failure.
              if (!CryptoHelper.VerifyData(GetPublicKeyParameters(csr.Algorithm.PublicKeyInfo), CryptoHelper.TrimLeadingZero(csr.Details.Value), signedData, GetSignatureHashName(csr.Parameters.AlgorithmOid.Oid)))
                  throw new Exception("Verify Failed.");
          } catch (Exception ex)
          {
              throw new MailException(0, "Failed to verify CSR signature. (Error: " + MailException.GetMessageText(ex) + ")");
          }

          // return a public key used for signature verification
          certificate = new Certificate2(CodecUtilities.EncodeLatin1Bytes(ExportPublicKeyPem(csr.Algorithm.PublicKeyInfo)));

          // The returned certificate holds only the public key. The request's version, signature
          // algorithm name, subject (in two forms) and extensions are stored on its key object.
          certificate.GetKey().SetIsRequest(true);
          certificate.GetKey().SetVersion(csr.Algorithm.Version.DecodedValue + "");
          certificate.GetKey().SetSignatureAlgorithm(GetSignatureAlgorithmName(csr.Parameters.AlgorithmOid.Oid));
          certificate.GetKey().SetSubject(FormatDistinguishedName(csr.Algorithm.Subject.Entries));
          certificate.GetKey().SetSubjectDetails(FormatRdnSequence(csr.Algorithm.Subject.Entries, true));
          // Extensions are built from the request attributes, and the same list is reused in the
          // dump below.
          Support.ObjectList extensions = ToExtensions(ParseRequestAttributes(csr.Algorithm.Attributes));
          certificate.GetKey().SetExtensions(extensions);

          if (output != null && output.Length > 0)
          {
              // The dump is built in two passes. First comes fixed text with {0} to {5}
              // placeholders, joined with blocks already formatted by FormatPublicKeyDetails,
              // FormatExtensions, FormatRequestAttributes and FormatHexBytes. Then the Replace
              // chain fills the placeholders.
              String template = "Certificate Request:\n" + 
                           "    Data:\n" + 
                           "        Version: {0} (0x{1})\n" + 
                           "        Subject: {2}\n" + 
                           "        Subject Public Key Info:\n" + 
                           "            Public Key Algorithm: {3}\n" + 
                           "                Public-Key: ({4} bit)\n" +
                                              FormatPublicKeyDetails(csr.Algorithm.PublicKeyInfo, "                ", BlockSize, "\n")  +
                           "        Attributes:\n" + 
                                              FormatExtensions("        ", extensions) +
                                              FormatRequestAttributes("        ", csr.Algorithm.Attributes) + 
                           "    Signature Algorithm: {5}\n" +
                                                 FormatHexBytes(csr.Details.Value, "         ", ":", false, BlockSize, "\n");

            // Each Replace scans the whole text, inserted blocks included, and fills one
            // placeholder. {1} is the decoded version number passed through FormatHexUpper. {3}
            // and {5} add the matching OID in parentheses after the name.
            output[0] = template
            .Replace("{0}", certificate.GetPublicKeyParameters())
            .Replace("{1}", CodecUtilities.FormatHexUpper(csr.Algorithm.Version.DecodedValue))
            .Replace("{2}", certificate.GetPrivateKeyName())
            .Replace("{3}", certificate.GetKeyAlgorithmName() + " (" + csr.Algorithm.PublicKeyInfo.Algorithm.AlgorithmOid.Oid + ")")
            .Replace("{4}", certificate.GetKeySize() + "")
            .Replace("{5}", certificate.GetThumbprintText() + " (" + csr.Parameters.AlgorithmOid.Oid + ")");
          }
          return certificate;
      }

      // Display a byte[] in the common hex format.
      internal static string FormatHexBytes(byte[] data, String indent, String separator, bool upperCase, int bytesPerLine, String lineEnd) {
          // Writes each byte as two hex digits followed by separator, puts indent at the start of
          // every line, and breaks the line after every bytesPerLine bytes. A final lineEnd is
          // always added, so empty data gives just lineEnd. Example, assuming LowNibbleMask keeps
          // the low four bits: bytes AB 01 FF, 2 per line, two-space indent, colon separator,
          // lowercase, newline endings. Index 0 adds the indent and "ab:". Index 1 adds "01:" and
          // then a newline, since 2 is a multiple of 2 and bytes remain. Index 2 adds the indent
          // and "ff:". The result is "  ab:01:\n  ff:\n".
          StringBuilder text = new StringBuilder();
          int index = 0;

          // The table is indexed by a value from 0 to 15, so upperCase changes only the letters a
          // to f.
          char[] digits = (upperCase) ?
          new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'A', 'B', 'C', 'D', 'E', 'F' } :
          new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'a', 'b', 'c', 'd', 'e', 'f' };

          while (index < data.Length) {
              if (index % bytesPerLine == 0) text.Append(indent);
              // The high four bits are shifted down to index the first digit. The second digit
              // uses the bits kept by LowNibbleMask.
              text.Append(digits[(data[index] & 0xF0) >> 4]);
              text.Append(digits[data[index] & LowNibbleMask]);
              text.Append(separator);
              index++;
              // The index < data.Length test stops a line break after the last byte of a full
              // line, because the lineEnd after the loop already ends that line. The separator is
              // still written after every byte, including the last.
              if (index % bytesPerLine == 0 && index < data.Length) text.Append(lineEnd);
          }
          text.Append(lineEnd);
          return text.ToString();
      }

      // Display a public key in the common hex format for certificate/csr outputs.
      internal static String FormatPublicKeyDetails(PublicKeyInfo2 keyInfo, String indent, int bytesPerLine, String lineEnd)
      {
          // Chooses a layout by the runtime type of keyInfo.KeyElement. An RsaPublicKeyData prints
          // its modulus in hex and its exponent in decimal and hex. An Asn1BigInteger prints as a
          // public value labelled pub, followed by P, Q and G read from the algorithm parameters.
          // Any other element prints its raw value. Errors in the first two branches append
          // "Error!!!" instead of throwing, so a CSR dump still finishes when the key is damaged.
          StringBuilder text = new StringBuilder();
          Asn1Encoder publicKey = keyInfo.KeyElement;

          if (publicKey is RsaPublicKeyData) {
              try {
                  text.Append(indent + "Modulus:\n");
                  text.Append(FormatHexBytes(((RsaPublicKeyData)publicKey).Modulus.Value, indent + "    ", ":", false, bytesPerLine, lineEnd));

                  text.Append(indent + "Exponent: ");
                  // The exponent bytes are read as a positive number. For bytes 01 00 01 this
                  // gives 65537, written as "65537 (0x" plus FormatHexUpper of 65537 plus ")".
                  BigNumber exponent = new BigNumber(1, ((RsaPublicKeyData)publicKey).Exponent.Value);
                  text.Append(exponent.IntValue() + " (0x");
                  text.Append(CodecUtilities.FormatHexUpper(exponent.IntValue()));
                  text.Append(")\n");
              } catch (Exception) {
                  text.Append(indent + "Error!!!");
              }
          }
          else if (publicKey is Asn1BigInteger) {
              try {
                  // The algorithm parameters are re-encoded to bytes so that IntegerTriple can
                  // decode them. Its three integers are labelled P, Q and G in that order.
                  IntegerTriple parameters = new IntegerTriple();
                  parameters.Decode(keyInfo.Algorithm.Parameters.Encode());

                  text.Append(indent + "pub:\n");
                  text.Append(FormatHexBytes(((Asn1BigInteger)publicKey).Value, indent + "    ", ":", false, bytesPerLine, lineEnd));

                  text.Append(indent + "P:\n");
                  text.Append(FormatHexBytes(parameters.First.Value, indent + "    ", ":", false, bytesPerLine, lineEnd));

                  text.Append(indent + "Q:\n");
                  text.Append(FormatHexBytes(parameters.Second.Value, indent + "    ", ":", false, bytesPerLine, lineEnd));

                  text.Append(indent + "G:\n");
                  text.Append(FormatHexBytes(parameters.Third.Value, indent + "    ", ":", false, bytesPerLine, lineEnd));
              } catch (Exception) {
                  text.Append(indent + "Error!!!");
              }
          }
          else {
              text.Append(indent + "Data:\n");
              text.Append(FormatHexBytes(publicKey.Value, indent + "    ", ":", false, BlockSize, "\n"));
          }
          return text.ToString();
      }

      // Converts a PublicKeyInfo2 object into a Cert's public key to be used
      // when verifying say a CSR's signature.
      internal static Object GetPublicKeyParameters(PublicKeyInfo2 keyInfo)
      {
          // Makes the same branch choice as FormatPublicKeyDetails but returns key material
          // instead of text. It returns either an RSAParameters with only Modulus and Exponent
          // set, or a DSAParameters with Y from the key and P, Q and G from the algorithm
          // parameters. The result is boxed as Object for CryptoHelper.VerifyData. Any other key
          // element type throws MailException 0, so ReadCertificateRequest reports such a CSR as
          // failing signature verification.
          Asn1Encoder publicKey = keyInfo.KeyElement;
          if (publicKey is RsaPublicKeyData) {
              try {
                  return new RSAParameters {
                      Modulus = ((RsaPublicKeyData)publicKey).Modulus.Value,
                      Exponent = ((RsaPublicKeyData)publicKey).Exponent.Value 
                  };
              } catch (Exception) {
                  throw new MailException(0, "Failed to parse RSA public key.");
              }

          }
          else if (publicKey is Asn1BigInteger) {
              try {
                  IntegerTriple parameters = new IntegerTriple();
                  parameters.Decode(keyInfo.Algorithm.Parameters.Encode());

                  return new DSAParameters() { 
                      Y = ((Asn1BigInteger)publicKey).Value,
                      P = parameters.First.Value, 
                      Q = parameters.Second.Value, 
                      G = parameters.Third.Value 
                  };
              } catch (Exception) {
                  throw new MailException(0, "Failed to parse DSA public key.");
              }
          } 
          else {
              throw new MailException(0, "Failed to parse public key.");
          }
      }

      // As the Cert's public key parsed from say a CSR is a generic ASN.1 encoded key,
      // we need to determine which HashAlgorithm to use as we have no context.
      internal static String GetSignatureHashName(String oid)
      {
          // Maps a signature algorithm OID string to a hash name by exact, case-sensitive
          // comparison. Six OIDs are recognised: two give SHA1, two SHA256, one SHA384 and one
          // SHA512. Any other OID throws MailException 0 with the OID in the message. A null oid
          // fails at the first Equals call.
          if (oid.Equals("1.2.840.10040.4.3")) {
              return "SHA1";
          }
          if (oid.Equals("2.16.840.1.101.3.4.3.2")) {
              return "SHA256";
          }
          if (oid.Equals("1.2.840.113549.1.1.5")) {
              return "SHA1";
          }
          if (oid.Equals("1.2.840.113549.1.1.11")) {
              return "SHA256";
          }
          if (oid.Equals("1.2.840.113549.1.1.12")) {
              return "SHA384";
          }
          if (oid.Equals("1.2.840.113549.1.1.13")) {
              return "SHA512";
          }
          throw new MailException(0, "Unknown signature Hash algorithm: "+oid+".");
      }

      // Encrypts PKCS#8 private key's using PKCS#5 Password-Based Encryption Schemes.
      internal static byte[] EncryptPrivateKeyInfo(String password, byte[] privateKeyInfo)
      {
          // Returns DER shaped as SEQUENCE { SEQUENCE { schemeOid, SEQUENCE { SEQUENCE { kdfOid,
          // SEQUENCE { salt, iterations } }, SEQUENCE { cipherOid, iv } } }, OCTET STRING
          // ciphertext }. This is the layout of a PKCS#8 encrypted private key with PKCS#5 PBES2
          // parameters. The structure is built from the inside out by alternating two BerCodec
          // variables. Each finished builder is appended into a fresh one before its variable is
          // reused, so changing the order of steps changes the nesting.
          int iterations = 2048;                        //fixed
          string schemeOid = "1.2.840.113549.1.5.13";   //fixed
          string kdfOid = "1.2.840.113549.1.5.12";      //fixed
          String cipherOid = "1.2.840.113549.3.7";      //fixed

          // A new random salt and IV are made on every call, so encrypting the same key twice
          // gives different output. Both are written into the parameters so that a decryptor can
          // recover them.
          byte[] salt = CryptoHelper.GenerateRandomBytes(8);
          byte[] iv = CryptoHelper.GenerateRandomBytes(8);

          BerCodec outer = new BerCodec();
          outer.WriteOctetStringValue(salt);
          outer.WriteIntegerValue(iterations);
          // MarkAsSequence turns the values written so far into one SEQUENCE. Calling it before
          // the builder is appended elsewhere is what creates each level of nesting.
          outer.MarkAsSequence();

          BerCodec inner = new BerCodec();
          inner.WriteOid(kdfOid);
          inner.AppendReader(outer);
          inner.MarkAsSequence();

          // This builder stays unmarked until the cipher sequence is added. That way the KDF and
          // cipher sequences end up side by side in one SEQUENCE.
          outer = new BerCodec();
          outer.AppendReader(inner);

          inner = new BerCodec();
          inner.WriteOid(cipherOid);
          inner.WriteOctetStringValue(iv);
          inner.MarkAsSequence();

          outer.AppendReader(inner);
          outer.MarkAsSequence();

          inner = new BerCodec();
          inner.WriteOid(schemeOid);
          inner.AppendReader(outer);
          inner.MarkAsSequence();

          outer = new BerCodec();
          outer.AppendReader(inner);

          // The same salt, iteration count and IV that were encoded above are passed here. The
          // cipher and KDF names must match the OIDs written above, because a reader derives its
          // settings from the encoded parameters.
          byte[] encrypted = EncryptPemWithAlgorithm(privateKeyInfo, password, "DES-EDE3-CBC", salt, false, "hmacsha1", iterations, iv);
          outer.WriteOctetStringValue(encrypted);
          outer.MarkAsSequence();
          return outer.GetEncodedBytes();
      }

      // Exports a RSA/DSA private key from a KeyContainer object in OpenSSH PEM format. Valid only for RSA/DSA key types.
      internal static string ExportOpenSslPrivateKey(string pem, string password)
      {
          KeyContainer container = new KeyContainer();
          ParsePrivateKeyPem(container, pem);

          if (container.KeyType == 1) { // RSA
              RsaKey rsaKey = (RsaKey) ToDotNetKey(container, "");

              RSAParameters rsaParams = new RSAParameters();         // initialize an RSAParameters object for the resulting private key.
              rsaParams.Exponent = rsaKey.Exponent == null ? null : rsaKey.Exponent.ToByteArray();
              rsaParams.Modulus = rsaKey.Modulus == null ? null : rsaKey.Modulus.ToByteArray();
              rsaParams.D = rsaKey.D == null ? null : rsaKey.D.ToByteArray();
              rsaParams.DP = rsaKey.DP == null ? null : rsaKey.DP.ToByteArray();
              rsaParams.DQ = rsaKey.DQ == null ? null : rsaKey.DQ.ToByteArray();
              rsaParams.P = rsaKey.P == null ? null : rsaKey.P.ToByteArray();
              rsaParams.Q = rsaKey.Q == null ? null : rsaKey.Q.ToByteArray();
              rsaParams.InverseQ = rsaKey.InverseQ == null ? null : rsaKey.InverseQ.ToByteArray();

              if (CodecUtilities.IsNullOrEmpty(password))
                  return ExportRsaPem(rsaParams);
              return CodecUtilities.DecodeLatin1Bytes(WrapEncryptedPem(CodecUtilities.ExtractPemBlock(CodecUtilities.EncodeLatin1Bytes(ExportRsaPem(rsaParams)), "RSA PRIVATE KEY"), 
                                                 "RSA PRIVATE KEY", password));
          } else if (container.KeyType == 2) { // DSA
              DsaKey dsaKey = (DsaKey) ToDotNetKey(container, "");
              DSAParameters dsaParams = new DSAParameters();
              dsaParams.P = dsaKey.P == null ? null : dsaKey.P.ToByteArray();
              dsaParams.Q = dsaKey.Q == null ? null : dsaKey.Q.ToByteArray();
              dsaParams.G = dsaKey.G == null ? null : dsaKey.G.ToByteArray();
              dsaParams.X = dsaKey.X == null ? null : dsaKey.X.ToByteArray();
              dsaParams.Y = dsaKey.Y == null ? null : dsaKey.Y.ToByteArray();

              if (CodecUtilities.IsNullOrEmpty(password))
                  return ExportDsaPem(dsaParams);
              return CodecUtilities.DecodeLatin1Bytes(WrapEncryptedPem(CodecUtilities.ExtractPemBlock(CodecUtilities.EncodeLatin1Bytes(ExportDsaPem(dsaParams)), "DSA PRIVATE KEY"), 
                                                 "DSA PRIVATE KEY", password));
          }
          return "";
      }

      /// <summary>
      /// Takes the DER from the "PRIVATE KEY" block of the given PEM. When password is null or
      /// empty it relabels the DER unchanged; otherwise it encrypts it with EncryptPrivateKeyInfo
      /// and labels the result "ENCRYPTED PRIVATE KEY". The key inside is never parsed, so its
      /// algorithm does not matter here.
      /// </summary>
      internal static string ExportPkcs8PrivateKey(string pem, string password)
      {
          byte[] privateKeyInfo = CodecUtilities.ExtractPemBlock(CodecUtilities.EncodeLatin1Bytes(pem), "PRIVATE KEY");
          if (CodecUtilities.IsNullOrEmpty(password))
              return CodecUtilities.DecodeLatin1Bytes(CodecUtilities.EncodePemLabeled(privateKeyInfo, "PRIVATE KEY"));
          return CodecUtilities.DecodeLatin1Bytes(CodecUtilities.EncodePemLabeled(EncryptPrivateKeyInfo(password, privateKeyInfo), "ENCRYPTED PRIVATE KEY"));
      }


      //
      // Extracting PublicKeys
      //
      internal static PublicKeyInfo2 ExtractPublicKey(KeyContainer key)
      {
          // Builds a PublicKeyInfo2 by exporting the container's public-only PKCS#8 PEM, taking
          // the DER from its "PUBLIC KEY" block and decoding it. The RSA and DSA parameters are
          // normalised by reference first, which changes the container's own fields as a side
          // effect. Key types outside 1 to 4 make ExportPkcs8Unencrypted throw MailException 288.
          PublicKeyInfo2 keyInfo = new PublicKeyInfo2();
          if (key.HasRsaParameters())
              CryptoHelper.NormalizeRsaParameters(ref key.RsaParams);
          if (key.HasDsaParameters())
              CryptoHelper.NormalizeDsaParameters(ref key.DsaParams);

          byte[] publicKeyData = CodecUtilities.ExtractPemBlock(CodecUtilities.EncodeLatin1Bytes(ExportPkcs8Unencrypted(key)), "PUBLIC KEY");
          keyInfo.Decode(publicKeyData);

          return keyInfo;
      }


      //
      // Importing PublicKeys
      //
      internal static void ImportPublicKey(KeyContainer key, PublicKeyInfo2 keyInfo)
      {
          // Does the reverse of ExtractPublicKey: keyInfo is encoded, wrapped as a "PUBLIC KEY"
          // PEM and handed to ImportPem2, which fills key.
          string pem = CodecUtilities.DecodeUtf8Bytes(CodecUtilities.EncodePemLabeled(keyInfo.Encode(), "PUBLIC KEY"));
          ImportPem2(key, pem);
      }


      //
      // Loading keys
      //
      internal static StoredKey LoadKeyFromPem(string pem)
      {
          KeyContainer container = new KeyContainer();
          ParsePrivateKeyPem(container, pem);                             // setting all for import assuming PKCS#8
          return ToDotNetKey(container, "");                              // returning a concrete public key type including RSA, DSA, ECDSA and ED
      }


      /// <summary>
      /// Does the same conversion as LoadKeyFromPem, but parses the text with ParsePublicKeyPem
      /// instead of ParsePrivateKeyPem.
      /// </summary>
      internal static StoredKey LoadKeyFromSsh(string pem)
      {
          KeyContainer container = new KeyContainer();
          ParsePublicKeyPem(container, pem);                          // setting all for import assuming PKCS#1
          return ToDotNetKey(container, "");                          // returning a concrete public key type including RSA and DSA
      }


      /// <summary>
      /// Runs the same steps as LoadKeyFromPem.
      /// </summary>
      internal static StoredKey LoadKeyFromPemString(string pem)
      {
          KeyContainer container = new KeyContainer();
          ParsePrivateKeyPem(container, pem);                    // setting all for import assuming PKCS#8
          return ToDotNetKey(container, "");                     // returning a concrete public key; otherwise an exception will be thrown
      }


      /// <summary>
      /// Runs the same steps as LoadKeyFromSsh.
      /// </summary>
      internal static StoredKey LoadKeyFromSshString(string pem)
      {
          KeyContainer container = new KeyContainer();
          ParsePublicKeyPem(container, pem);                      // setting all for import assuming PKCS#1
          return ToDotNetKey(container, "");                      // returning a concrete public key; otherwise an exception will be thrown
      }

      //
      // Converting keys
      //
      internal static StoredKey ToDotNetKey(KeyContainer key, String password)
      {
          // Copies the container's raw parameter arrays for its KeyType into an RsaKey,
          // CurveHelper, EdKey or DsaKey, and stores password on the result. A null or zero-length
          // array is skipped, leaving that member unset, so a public-only container gives a key
          // with no private members. For EC keys the coordinates and curve are copied only when
          // both X and Y are non-empty, while the private value is copied on its own. An unmatched
          // KeyType returns null.
          StoredKey result = null;
          if (key.KeyType == 1) {    // RSA
              RsaKey rsaKey = new RsaKey();
              if (key.RsaParams.Modulus != null && key.RsaParams.Modulus.Length > 0)
                  rsaKey.Modulus = new BigNumber(1, key.RsaParams.Modulus);
              if (key.RsaParams.Exponent != null && key.RsaParams.Exponent.Length > 0)
                  rsaKey.Exponent = new BigNumber(1, key.RsaParams.Exponent);
              if (key.RsaParams.D != null && key.RsaParams.D.Length > 0)
                  rsaKey.D = new BigNumber(1, key.RsaParams.D);
              if (key.RsaParams.P != null && key.RsaParams.P.Length > 0)
                  rsaKey.P = new BigNumber(1, key.RsaParams.P);
              if (key.RsaParams.Q != null && key.RsaParams.Q.Length > 0)
                  rsaKey.Q = new BigNumber(1, key.RsaParams.Q);
              if (key.RsaParams.DP != null && key.RsaParams.DP.Length > 0)
                  rsaKey.DP = new BigNumber(1, key.RsaParams.DP);
              if (key.RsaParams.DQ != null && key.RsaParams.DQ.Length > 0)
                  rsaKey.DQ = new BigNumber(1, key.RsaParams.DQ);
              if (key.RsaParams.InverseQ != null && key.RsaParams.InverseQ.Length > 0)
                  rsaKey.InverseQ = new BigNumber(1, key.RsaParams.InverseQ);

              rsaKey.SetPassword(password);
              result = rsaKey;

          } else if (key.KeyType == 3) {        // ECDSA

              CurveHelper ecKey = new CurveHelper();
              if (key.EcKey.X != null && key.EcKey.Y != null && key.EcKey.X.Length > 0
                  && key.EcKey.Y.Length > 0)
              {
                  ecKey.X = new BigNumber(1, key.EcKey.X);         // X
                  ecKey.Y = new BigNumber(1, key.EcKey.Y);         // Y
                  ecKey.Curve = key.EcKey.CurveId;                   // Curve
              }
              if (key.EcKey.PrivateKey != null && key.EcKey.PrivateKey.Length > 0)
                  ecKey.D = new BigNumber(1, key.EcKey.PrivateKey);         // PRIV

              ecKey.SetPassword(password);
              result = ecKey;

          } else if (key.KeyType == 4) {        // EdDSA

              // The EdKey gets the "comment" attribute when present, otherwise an empty string.
              // Its public and private arrays are passed as they are, without the emptiness checks
              // used for the other types.
              string comment = (string) SystemUtil.GetDictionaryValue(key.Attributes, "comment");
              result = new EdKey(key.EcKey.CurveId, key.EcKey.PublicKey, key.EcKey.PrivateKey,
                                         comment == null ? "" : comment, password);

          } else if (key.KeyType == 2) { // DSA

              DsaKey dsaKey = new DsaKey();
              if (key.DsaParams.P != null && key.DsaParams.P.Length > 0)          // P.
                  dsaKey.P = new BigNumber(1, key.DsaParams.P);

              if (key.DsaParams.Q != null && key.DsaParams.Q.Length > 0)          // Q.
                  dsaKey.Q = new BigNumber(1, key.DsaParams.Q);

              if (key.DsaParams.G != null && key.DsaParams.G.Length > 0)          // G.
                  dsaKey.G = new BigNumber(1, key.DsaParams.G);

              if (key.DsaParams.Y != null && key.DsaParams.Y.Length > 0)          // Y.
                  dsaKey.Y = new BigNumber(1, key.DsaParams.Y);

              if (key.DsaParams.X != null && key.DsaParams.X.Length > 0)          // X.
                  dsaKey.X = new BigNumber(1, key.DsaParams.X);

              dsaKey.SetPassword(password);
              result = dsaKey;
          }

          return result;
      }

      // Exports the OpenSSH private key as PuTTY PPK.
      internal static byte[] ExportPuttyPrivateKey(KeyContainer key, String password, String keyComment)
      {
          // prepare ppk fields
          string keyTypeName = "";
          // Writes the key as PuTTY-User-Key-File-2 text. The file holds a public blob and a
          // private blob, a MAC, and header fields; when password is non-empty the private blob is
          // padded and encrypted with AES-256-CBC. The steps must run in this order: build the
          // blobs, pad, compute the MAC over the padded plaintext, encrypt, then base64-encode and
          // assemble. password must not be null, because its Length is read straight away.
          string comment = keyComment;
          string mac = "";
          // This name is written into the header and also fed into the MAC, so both use the same
          // value.
          string encryption = password.Length > 0 ? "aes256-cbc" : "none";

          PacketBuffer privateBlob = new PacketBuffer();
          PacketBuffer publicBlob = new PacketBuffer();
          DateTimeHelper dateHelper = new DateTimeHelper();

          int keyType = key.KeyType;

          // RSA:
          if (keyType == 1) {
              // populate public part
              keyTypeName = RsaKeyType;
              // An empty keyComment is replaced by a prefix for the key type plus the current UTC
              // date as eight digits: year, month, day.
              if (comment.Length == 0)
                  comment = "rsa-key-" + dateHelper.FormatUtc("yyyyMMdd");
              // The public blob holds the type name, then e, then n. The private blob holds d, p,
              // q and InverseQ. This order is written into the file and covered by the MAC.
              publicBlob.WriteString(RsaKeyType);
              publicBlob.WriteBuffer(key.RsaParams.Exponent);
              publicBlob.WriteBuffer(key.RsaParams.Modulus);
              // populate private part
              privateBlob.WriteBuffer(key.RsaParams.D);
              privateBlob.WriteBuffer(key.RsaParams.P);
              privateBlob.WriteBuffer(key.RsaParams.Q);
              privateBlob.WriteBuffer(key.RsaParams.InverseQ);

          }
          // DSA:
          else if (keyType == 2) {
              // populate public part
              keyTypeName = DsaKeyType;
              if (comment.Length == 0)
                  comment = "dsa-key-" + dateHelper.FormatUtc("yyyyMMdd");
              publicBlob.WriteString(DsaKeyType);
              publicBlob.WriteBuffer(key.DsaParams.P);
              publicBlob.WriteBuffer(key.DsaParams.Q);
              publicBlob.WriteBuffer(key.DsaParams.G);
              publicBlob.WriteBuffer(key.DsaParams.Y);
              // populate private part
              privateBlob.WriteBuffer(key.DsaParams.X);

          }
          // ECDSA:
          else if (keyType == 3) {
              if (comment.Length == 0)
                  comment = "ecdsa-key-" + dateHelper.FormatUtc("yyyyMMdd");
              // Only curve ids 0, 1 and 2 are accepted. Each writes its key type name and then the
              // curve name before the point.
              int curve = key.EcKey.CurveId;
              if (curve == 0) {
                  keyTypeName = EcdsaP256KeyType;
                  publicBlob.WriteString(EcdsaP256KeyType);
                  publicBlob.WriteString("nistp256");
              }
              else if (curve == 1) {
                  keyTypeName = EcdsaP384KeyType;
                  publicBlob.WriteString(EcdsaP384KeyType);
                  publicBlob.WriteString("nistp384");
              }
              else if (curve == 2) {
                  keyTypeName = EcdsaP521KeyType;
                  publicBlob.WriteString(EcdsaP521KeyType);
                  publicBlob.WriteString("nistp521");
              }
              else {
                  throw new MailException(283, "Unsupported algorithm.");
              }
              // The point from EncodePoint(false) is written as a single length-prefixed buffer.
              // The private value then goes in through WriteAsnInteger over its full length.
              byte[] point = key.EcKey.EncodePoint(false);
              publicBlob.WriteBuffer(point);

              // populate private part
              privateBlob.WriteAsnInteger(key.EcKey.PrivateKey, 0, key.EcKey.PrivateKey.Length);

          }
          // EdDSA:
          else if (keyType == 4) {
              byte[] edPublicKey = key.EcKey.PublicKey;
              // Any curve id other than 3 is treated as Ed448, both for the type name and for the
              // default comment.
              string edKeyTypeName = key.EcKey.CurveId == 3 ? Ed25519KeyType : Ed448KeyType;
              keyTypeName = edKeyTypeName;
              if (comment.Length == 0)
                  comment = (key.EcKey.CurveId == 3 ? "ed25519-key-" : "ed448-key-") + dateHelper.FormatUtc("yyyyMMdd");
              publicBlob.WriteString(edKeyTypeName);
              publicBlob.WriteBuffer(edPublicKey);
              byte[] edPrivateKey = key.EcKey.PrivateKey;
              // The Ed private key is written as a 32-bit length followed by the raw bytes.
              privateBlob.WriteInt32(edPrivateKey.Length);                // key length
              privateBlob.WriteBytes(edPrivateKey);                       // key
          }
          // no other key algorithm is supported for PPK.
          else {
              throw new MailException("Unsupported key algorithm.");
          }

          // adds padding as necessary.
          if (password.Length > 0) {
              // Rounds the private blob up to a multiple of BlockSize. With a 16-byte block and a
              // 37-byte blob, (37 + 15) / 16 * 16 = 48, so 11 bytes are added. Padding happens
              // only when encrypting, because the cipher below runs with PaddingMode.None.
              var paddingLength = (int)(privateBlob.GetLength() + BlockSize - 1) / BlockSize * BlockSize - privateBlob.GetLength();
              if (paddingLength > 0)
              {
                  try
                  {
                      // The padding bytes are the first paddingLength bytes of the SHA-1 hash of
                      // the unpadded blob, so the same key always gets the same padding.
                      var padding = HashComputer.ComputeHash2("SHA1", privateBlob.ToArray());
                      privateBlob.WriteBytesRange(padding, 0, paddingLength);
                  } catch (InvalidPaddingException ex)
                  {
                      throw new MailException(283, MailException.GetMessageText(ex));
                  }
              }
          }

          // calculate the MAC
          try
          {
              // The MAC key is the SHA-1 hash of the fixed text followed by the password, or of
              // the fixed text alone when there is no password.
              TextBuilder2 macKey = new TextBuilder2();
              macKey.Append("putty-private-key-file-mac-key");
              if (password.Length > 0)
                  macKey.Append(password);
              // The MAC covers the type name, the encryption name, the comment and both blobs,
              // each as a length-prefixed field. The private blob here is padded but not yet
              // encrypted, so a reader must decrypt before checking the MAC.
              PacketBuffer macData = new PacketBuffer();
              macData.WriteString(keyTypeName);
              macData.WriteString(encryption);
              macData.WriteString(comment);
              macData.WriteBuffer(publicBlob.ToArray());
              macData.WriteBuffer(privateBlob.ToArray());

              var hmac = CryptoHelper.CreateKeyedHashAlgorithm("HMACSHA1");
              hmac.Initialize();
              CryptoHelper.SetKeyedHashKey(hmac, HashComputer.ComputeHash2("SHA1", macKey.GetBytes()));
              hmac.TransformFinalBlock(macData.ToArray(), 0, macData.GetLength());

              mac = CodecUtilities.EncodeBytesToLatin1Text(CryptoHelper.GetHashValue(hmac));
          }
          catch (InvalidPaddingException ex) {
              throw new MailException(283, MailException.GetMessageText(ex));
          }

          TextBuilder2 privateText = new TextBuilder2();
          if (password.Length > 0) {
              try
              {
                  // The 32-byte key is Sha1Length bytes of SHA-1 over (0 as a 32-bit integer, then
                  // the UTF-8 password), followed by KeyBitsOffset bytes of SHA-1 over (1, then
                  // the password). The IV is all zero bytes.
                  byte[] cipherKey = new byte[32];
                  byte[] iv = new byte[BlockSize];
                  byte[] privateData = privateBlob.ToArray();

                  if (CodecUtilities.EqualsIgnoreCase(encryption, "aes256-cbc"))
                  {
                      SymmetricAlgorithm aes = CryptoHelper.CreateSymmetricAlgorithm("aes");
                      PacketBuffer keyMaterial = new PacketBuffer();
                      keyMaterial.WriteInt32(0);
                      keyMaterial.WriteBytes(CodecUtilities.EncodeUtf8Bytes(password));
                      byte[] firstHash = HashComputer.ComputeHash2("SHA1", keyMaterial.ToArray());
                      keyMaterial.Clear();
                      keyMaterial.WriteInt32(1);
                      keyMaterial.WriteBytes(CodecUtilities.EncodeUtf8Bytes(password));
                      byte[] secondHash = HashComputer.ComputeHash2("SHA1", keyMaterial.ToArray());

                      // cbc uses AES256-CBC
                      Support.ArrayUtil.Copy(firstHash, 0, cipherKey, 0, Sha1Length);
                      Support.ArrayUtil.Copy(secondHash, 0, cipherKey, Sha1Length, KeyBitsOffset);
                      Support.ArrayFiller.Fill<byte>(iv, 0);
                      CryptoHelper.SetCipherMode(aes, CipherMode.CBC);
                      // No padding mode is set because the blob was already padded to whole
                      // blocks. A failure from the transform is reported as MailException 283.
                      CryptoHelper.SetPaddingMode(aes, PaddingMode.None);

                      var encryptor = aes.CreateEncryptor(cipherKey, iv);
                      try
                      {
                          privateData = encryptor.TransformFinalBlock(privateData, 0, privateData.Length);
                          privateText.AppendBytes(privateData);
                      } catch (Exception ex)
                      {
                          throw new MailException(283, MailException.GetMessageText(ex));
                      }
                  }
              } catch (InvalidPaddingException ex)
              {
                  throw new MailException(271, "Failed to encode PPK private key: " + MailException.GetMessageText(ex));
              }
          }
          else {
              // Without a password the private text is the plain private blob, with no padding
              // added.
              privateText.AppendBytes(privateBlob.ToArray());
          }

          // encode public part in base64
          ByteStream publicEncoder = new ByteStream(null, new object()), privateEncoder;
          // Both blobs are base64-encoded at 64 characters per line. The encoder's trailing CRLF
          // is removed further down, because the final assembly adds its own line ending after
          // each block.
          publicEncoder.Write(publicBlob.ToArray(), 0, publicBlob.GetLength());
          publicEncoder.SetLineBreakMode(1);
          publicEncoder.SetLineLength(64);
          publicEncoder.Encode();

          // encode private part in base64
          privateEncoder = new ByteStream(null, new object());
          privateEncoder.Write(privateText.GetBytes(), 0, privateText.Length());
          privateEncoder.SetLineBreakMode(1);
          privateEncoder.SetLineLength(64);
          privateEncoder.Encode();

          string publicLines = CodecUtilities.DecodeUtf8Bytes(publicEncoder.GetOutput());
          if (publicLines.EndsWith("\r\n", StringComparison.Ordinal))
              publicLines = CodecUtilities.SubstringRange(publicLines, 0, publicLines.Length - 2);

          // The header line counts assume 48 input bytes per 64-character line. A 279-byte blob
          // gives (279 + 47) / 48 = 6, which matches its 372 base64 characters split into five
          // full lines and one short one.
          string privateLines = CodecUtilities.DecodeUtf8Bytes(privateEncoder.GetOutput());
          if (privateLines.EndsWith("\r\n", StringComparison.Ordinal))
              privateLines = CodecUtilities.SubstringRange(privateLines, 0, privateLines.Length - 2);

          // build ppk
          return CodecUtilities.EncodeLatin1Bytes("PuTTY-User-Key-File-2: " + keyTypeName + "\r\n" +
                         "Encryption: " + encryption + "\r\n" +
                         "Comment: " + comment + "\r\n" +
                         "Public-Lines: " + (int)((publicBlob.GetLength() + 47) / 48) + "\r\n" +
                         publicLines + "\r\n" +
                         "Private-Lines: " + (int)((privateText.Length() + 47) / 48) + "\r\n" +
                         privateLines + "\r\n" +
                         "Private-MAC: " + mac + "\r\n");
      }

      // Exports an OpenSSH key in JSON Web Key(JWK) format.
      internal static String ExportJwk(KeyContainer key, bool includePrivate)
      {
          // Builds a JSON Web Key by hand. It writes kty and the algorithm members from the
          // container, the private members only when includePrivate is set, and then extra members
          // taken from attributes whose names start with "JWK_". RSA values pass through
          // StripLeadingZero, and EC coordinates are padded to the field size. Unlisted EC curves,
          // Ed curve ids outside 3 to 6, and key types other than 1, 3 and 4 throw, so DSA keys
          // are rejected.
          TextBuilder2 json = new TextBuilder2();
          json.Append("{");

          // RSA.
          if (key.KeyType == 1) {
              json.Append("\"kty\":\"RSA\"");
              json.Append(",\"n\":\"" + CodecUtilities.DecodeToLatin1Text(StripLeadingZero(key.RsaParams.Modulus)) + "\"");
              json.Append(",\"e\":\"" + CodecUtilities.DecodeToLatin1Text(StripLeadingZero(key.RsaParams.Exponent)) + "\"");
              if (includePrivate) {
                  // For private output the RSA parameters are reloaded from GetRsaParameters and
                  // stored back into the container. This happens after n and e were already
                  // written from the earlier values.
                  key.RsaParams = key.GetRsaParameters();
                  json.Append(",\"d\":\"" + CodecUtilities.DecodeToLatin1Text(StripLeadingZero(key.RsaParams.D)) + "\"");
                  json.Append(",\"p\":\"" + CodecUtilities.DecodeToLatin1Text(StripLeadingZero(key.RsaParams.P)) + "\"");
                  json.Append(",\"q\":\"" + CodecUtilities.DecodeToLatin1Text(StripLeadingZero(key.RsaParams.Q)) + "\"");
                  json.Append(",\"dp\":\"" + CodecUtilities.DecodeToLatin1Text(StripLeadingZero(key.RsaParams.DP)) + "\"");
                  json.Append(",\"dq\":\"" + CodecUtilities.DecodeToLatin1Text(StripLeadingZero(key.RsaParams.DQ)) + "\"");
                  json.Append(",\"qi\":\"" + CodecUtilities.DecodeToLatin1Text(StripLeadingZero(key.RsaParams.InverseQ)) + "\"");
              }
          }
          // ECDSA:
          else if (key.KeyType == 3) {
              json.Append("\"kty\":\"EC\"");
              if (key.EcKey.CurveId == 0) {
                  json.Append(",\"crv\":\"P-256\"");
              }
              else if (key.EcKey.CurveId == 1) {
                  json.Append(",\"crv\":\"P-384\"");
              }
              else if (key.EcKey.CurveId == 2) {
                  json.Append(",\"crv\":\"P-521\"");
              }
              else if (key.EcKey.CurveId == 10) {
                  json.Append(",\"crv\":\"secp256k1\"");
              }
              else {
                  throw new MailException(283, "Unsupported algorithm.");
              }
              // X, Y and the private value are each padded to GetFieldSize bytes. d is computed
              // even when includePrivate is false, but it is written only when that flag is true.
              byte[] x = EcKeyData.PadToLength(key.EcKey.X, key.EcKey.GetFieldSize());
              byte[] y = EcKeyData.PadToLength(key.EcKey.Y, key.EcKey.GetFieldSize());
              json.Append(",\"x\":\"" + CodecUtilities.DecodeToLatin1Text(x) + "\"");
              json.Append(",\"y\":\"" + CodecUtilities.DecodeToLatin1Text(y) + "\"");
              byte[] d = EcKeyData.PadToLength(key.EcKey.PrivateKey, key.EcKey.GetFieldSize());
              if (includePrivate) {
                  json.Append(",\"d\":\"" + CodecUtilities.DecodeToLatin1Text(d) + "\"");
              }

          }
          // EdDSA:
          else if (key.KeyType == 4) {
              json.Append("\"kty\":\"OKP\"");
              if (key.EcKey.CurveId == 3) {
                  json.Append(",\"crv\":\"Ed25519\"");
              }
              else if (key.EcKey.CurveId == 4) {
                  json.Append(",\"crv\":\"Ed448\"");
              }
              else if (key.EcKey.CurveId == 5) {
                  json.Append(",\"crv\":\"X25519\"");
              }
              else if (key.EcKey.CurveId == 6) {
                  json.Append(",\"crv\":\"X448\"");
              }
              else {
                  throw new MailException(283, "Unsupported algorithm.");
              }
              json.Append(",\"x\":\"" + CodecUtilities.DecodeToLatin1Text(key.EcKey.PublicKey) + "\"");
              if (includePrivate) {
                  json.Append(",\"d\":\"" + CodecUtilities.DecodeToLatin1Text(key.EcKey.PrivateKey) + "\"");
              }
          }
          else {
              throw new MailException(288, "Unsupported key algorithm.");
          }

          // adds other fields
          if (key.Attributes != null && SystemUtil.GetDictionaryCount(key.Attributes) > 0)
          {
              IEnumerator keys = SystemUtil.GetDictionaryKeyEnumerator(key.Attributes);
              while (keys.MoveNext())
              {
                  String name = (String) keys.Current;
                  // Only attribute names starting with "JWK_" are used. The member name begins at
                  // position 6, so "JWK_2_kid" adds a member named kid.
                  if (name.StartsWith("JWK_", StringComparison.Ordinal))
                  {
                      // The type code is parsed as a decimal from SubstringRange(name, 4, 5) and
                      // decides how the value is written below.
                      int fieldType = (int) CodecUtilities.ParseDecimalLong(CodecUtilities.SubstringRange(name, 4, 5));
                      // After the name is cut out, the nested checks skip kty for every key. They
                      // skip n, e, d and p only for RSA, q, dp, dq and qi for every key type, and
                      // crv, x, y and d only for EC. This stops an attribute from repeating a
                      // member already written for RSA and EC keys.
                      name = CodecUtilities.SubstringFrom(name, 6);

                      // prevents inserting any of the public field names
                      if (!"kty".Equals(name)) {
                          // prevents inserting  RSA public key members
                          if (key.KeyType != 1 || !"n".Equals(name) && !"e".Equals(name) 
                                          && !"d".Equals(name) && !"p".Equals(name))
                          {
                              // prevents inserting RSA CRT members
                              if (!"q".Equals(name) && !"dp".Equals(name) 
                                                   && !"dq".Equals(name) && !"qi".Equals(name))
                              {
                                  // prevents inserting EC members
                                  if (key.KeyType != 3 || 
                                      (!"crv".Equals(name) && !"x".Equals(name) && 
                                       !"y".Equals(name) && !"d".Equals(name)))
                                  {
                                      // adds null fields
                                      if (fieldType == 5)
                                      {
                                          // Type code 5 writes JSON null and code 2 writes the
                                          // stored value inside quotes. Any other code writes the
                                          // value exactly as stored, so that text has to be valid
                                          // JSON on its own.
                                          json.AppendFormat(",\"%s\":null", new Object[] { name });

                                      } // adds string fields
                                      else if (fieldType == 2)
                                      {
                                          json.AppendFormat(",\"%s\":\"%s\"", new Object[] { name, 
                                                      SystemUtil.GetDictionaryValue(key.Attributes, keys.Current) });

                                      } // adds object fields
                                      else
                                      {
                                          json.AppendFormat(",\"%s\":%s", new Object[] { name, 
                                                       SystemUtil.GetDictionaryValue(key.Attributes, keys.Current) });
                                      }
                                  }
                              }
                          }
                      }

                  }
              }
          }
          json.Append("}");
          return json.GetText();
      }

      // Exports the public-only PKCS#8 form when there is no private key,
      // otherwise the unencrypted private PKCS#8 form.
      internal static String ExportPkcs8Pem(KeyContainer key)
      {
          // With no private key, the public-only PEM is returned. Otherwise ExportPkcs8Encrypted
          // is called with an empty password, which returns the plain private PEM without
          // encrypting it.
          if(!key.HasPrivateKey())       // d == null.
              return ExportPkcs8Unencrypted(key);
          return ExportPkcs8Encrypted(key, "");
      }

      // Exports a OpenSSH private key as a  base64 encoded DER PKCS#8/PBES0 encoded blob.
      internal static String ExportPkcs8Unencrypted(KeyContainer key)
      {
          // Every branch passes public-only data, either the public-parameter getters or
          // GetEcPublicKey with true, so the result holds no private values. ExtractPublicKey
          // depends on this when it reads the "PUBLIC KEY" block from the output.
          switch(key.KeyType)
          {
              case 1:               // RSA:
                  return ExportRsaPkcs8Pem(key.GetRsaPublicParameters());
              case 2:               // DSA:
                  return ExportDsaPkcs8Pem(key.GetDsaPublicParameters());
              case 3:               // ECDSA.
                  return ExportEcPem(key.GetEcPublicKey(), true);
              case 4:               // EdDSA.
                  return ExportGenericKeyPem(key.GetEcPublicKey(), true);
          }
          throw new MailException(288, "Cannot export to PKCS8.");
      }

      // Exports a OpenSSH private key as an RFC5958 encrypted-blob.
      internal static String ExportPkcs8Encrypted(KeyContainer key, string password)
      {
          // Exports the full private key with the exporter for its KeyType. That PEM is returned
          // as it is when password is null or empty. Otherwise the DER from its "PRIVATE KEY"
          // block is encrypted by EncryptPrivateKeyInfo and relabelled "ENCRYPTED PRIVATE KEY",
          // the same last step as ExportPkcs8PrivateKey. Key types outside 1 to 4 throw
          // MailException 288 before the password is looked at.
          string pem;
          switch(key.KeyType)
          {
              case 1:               // RSA:
                      pem = ExportRsaPkcs8Pem(key.GetRsaParameters());
                      break;
              case 2:               // DSA:
                      pem = ExportDsaPkcs8Pem(key.GetDsaParameters());
                      break;
              case 3:               // ECDSA.
                      pem = ExportEcPem(key.GetEcPrivateKey(), false);
                      break;
              case 4:               // EdDSA.
                      pem = ExportGenericKeyPem(key.GetEcPrivateKey(), false);
                      break;
              default: throw new MailException(288, "Cannot export to PKCS8.");
          }
          if (CodecUtilities.IsNullOrEmpty(password))
              return pem;
          byte[] privateKeyInfo = CodecUtilities.ExtractPemBlock(CodecUtilities.EncodeLatin1Bytes(pem), "PRIVATE KEY");
          return CodecUtilities.DecodeLatin1Bytes(CodecUtilities.EncodePemLabeled(EncryptPrivateKeyInfo(password, privateKeyInfo), "ENCRYPTED PRIVATE KEY"));
      }

      // Exports the public-only PKCS#1 form when there is no private key,
      // otherwise the unencrypted private PKCS#1 form.
      internal static String ExportPkcs1Pem(KeyContainer key)
      {
          // Makes the same choice as ExportPkcs8Pem, but for the PKCS#1 forms, which only RSA and
          // DSA support. Other key types throw MailException 288 on either path.
          if(!key.HasPrivateKey())     // d == null.
              return ExportPkcs1Unencrypted(key);
          return ExportPkcs1Encrypted(key, "");
      }

      // Exports/returns a DER/Base64 PKCS1 encoded block.
      internal static String ExportPkcs1Unencrypted(KeyContainer key)
      {
          // Uses only the public parameters, so the PEM contains no private values.
          if(key.KeyType == 1)   // RSA:
              return ExportRsaPem(key.GetRsaPublicParameters());
          if(key.KeyType == 2)   // DSA:
              return ExportDsaPem(key.GetDsaPublicParameters());
          throw new MailException(288, "Cannot export to PKCS#1.");
      }

      // Exports/Returns a DER/Base64 PKCS1/PBES1 encrypted blob.
      internal static String ExportPkcs1Encrypted(KeyContainer key, string password)
      {
          // Exports the full RSA or DSA private key. With a non-empty password, the DER inside the
          // "RSA PRIVATE KEY" or "DSA PRIVATE KEY" block is wrapped again by WrapEncryptedPem
          // under the same label. This matches ExportOpenSslPrivateKey, except that it starts from
          // the container's parameters instead of parsed PEM.
          if(key.KeyType == 1) {   // RSA:
              RSAParameters rsaParams = key.GetRsaParameters();
              if (CodecUtilities.IsNullOrEmpty(password))
                  return ExportRsaPem(rsaParams);
              return CodecUtilities.DecodeLatin1Bytes(WrapEncryptedPem(CodecUtilities.ExtractPemBlock(CodecUtilities.EncodeLatin1Bytes(ExportRsaPem(rsaParams)), "RSA PRIVATE KEY"), 
                                                 "RSA PRIVATE KEY", password));
          }
          if(key.KeyType == 2) {   // DSA:
              DSAParameters dsaParams = key.GetDsaParameters();
              if (CodecUtilities.IsNullOrEmpty(password))
                  return ExportDsaPem(dsaParams);
              return CodecUtilities.DecodeLatin1Bytes(WrapEncryptedPem(CodecUtilities.ExtractPemBlock(CodecUtilities.EncodeLatin1Bytes(ExportDsaPem(dsaParams)), "DSA PRIVATE KEY"), 
                                                 "DSA PRIVATE KEY", password));
          }
          throw new MailException(288, "Cannot export to PKCS#1.");
      }
  }
}
