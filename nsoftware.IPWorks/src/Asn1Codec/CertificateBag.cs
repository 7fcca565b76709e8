/*
 * Reads a PKCS#12 store from bytes and a password into index-aligned lists of certificates, names
 * and key ids, and of key blobs, names and ids. Load decodes the outer structure and walks each
 * content-info in the authenticated safe, decrypting encrypted ones through DecryptWithFallback.
 * The plain bytes go to ParseSafeContents, which records certificate bags and turns each key bag
 * into PEM text via DecryptPrivateKey. Every decryption reads the password from storePassword,
 * which Load sets and DecryptWithFallback may swap for one retry. After parsing, Certificate is
 * the first certificate, and PrivateKey is the key whose friendly name first matches a
 * certificate's.
 */
using System;
using System.Security.Cryptography;
using Support;
using Asn1Codec;

namespace Asn1Codec
{
    internal class CertificateBag
    {
        /// <summary>
        /// The first certificate after Load; SelectBySubject in Pkcs12Store2 may replace it with a
        /// matching one.
        /// </summary>
        public BcfksEntry Certificate;
        /// <summary>
        /// Null until a friendly-name match in Load or a call to AssignPrivateKey sets it.
        /// </summary>
        public KeyContainer PrivateKey;
        /// <summary>
        /// Empty or null input leaves the bag untouched, with no certificate and no error.
        /// </summary>
        public void Load(byte[] data, string password)
        {
            if (data == null || data.Length == 0)
            {
                return;
            }
            // Data with no high bytes is taken to be in a text form and converted before DER
            // decoding.
            if (!CodecUtilities.ContainsHighBytes(data))
            {
                data = CodecUtilities.TransformBytes(1, data);
            }
            // Stored before decoding because DecryptData reads the password from this field, not
            // from a parameter.
            storePassword = password;
            Pfx pfx = new Pfx();
            pfx.Decode(data);
            ContentInfoCollection contentInfos = new ContentInfoCollection();
            // Only a plain data safe is read. Any other content leaves contentInfos empty, so no
            // bags are parsed and the certificate check below throws.
            if (pfx.AuthSafe.Content.Value is PlainBagValue)
            {
                contentInfos.Decode(((PlainBagValue)pfx.AuthSafe.Content.Value).Bytes);
            }
            // Plain safe contents are parsed directly; encrypted ones are decrypted with the store
            // password first. Other content types are skipped without error.
            for (int i = 0; i < contentInfos.GetChildCount(); i++)
            {
                PkcsCollection contentInfo = (PkcsCollection)contentInfos.GetChild(i);
                if (contentInfo.Content.Value is PlainBagValue)
                {
                    ParseSafeContents(((PlainBagValue)contentInfo.Content.Value).Bytes);
                }
                else if (contentInfo.Content.Value is EncryptedDataInfo)
                {
                    EncryptedDataInfo encrypted = (EncryptedDataInfo)contentInfo.Content.Value;
                    string algorithmOid = encrypted.EncryptedContentInfo.ContentEncryptionAlgorithm.AlgorithmOid.Oid;
                    Asn1Encoder parameters = encrypted.EncryptedContentInfo.ContentEncryptionAlgorithm.Parameters;
                    // The first DecryptData call inside DecryptWithFallback is not guarded, so a
                    // bag whose derivation or decryption fails stops the whole Load.
                    byte[] decrypted = DecryptWithFallback(encrypted.EncryptedContentInfo.EncryptedContent.Bytes, algorithmOid, parameters);
                    ParseSafeContents(decrypted);
                }
            }
            // Holds the input after any text conversion above, not necessarily the bytes the
            // caller passed.
            CertificateBytes = data;
            Certificate = Certificates.GetCount() == 0 ? null : new BcfksEntry((CertificateBlob)Certificates.GetItem(0));
            if (Certificate == null)
            {
                throw new MailException("error");
            }
            // The first certificate whose friendly name maps to a key supplies PrivateKey; further
            // matches are ignored.
            for (int i = 0; i < CertificateNames.GetCount(); i++)
            {
                // Each certificate's friendly name is looked up among key names. An empty
                // certificate name still matches a key whose name is also empty, because the check
                // tests the returned key text, not the name.
                if (!CodecUtilities.IsNullOrEmpty(GetKeyNameForCert((string)CertificateNames.GetItem(i))))
                {
                    PrivateKey = new KeyContainer();
                    KeyFormatter.ImportPem2(PrivateKey, GetKeyNameForCert((string)CertificateNames.GetItem(i)));
                    break;
                }
            }
        }

        /// <summary>
        /// Does nothing when a key is already set or no key blob exists; otherwise it imports the
        /// first blob, whichever certificate it belongs to.
        /// </summary>
        public void AssignPrivateKey()
        {
            if (PrivateKey == null && KeyBlobs.GetCount() > 0)
            {
                PrivateKey = new KeyContainer();
                KeyFormatter.ImportPem2(PrivateKey, (string)KeyBlobs.GetItem(0));
            }
        }

        /// <summary>
        /// Keeps only certificate bags of one certificate type and key bags decoded as
        /// PrivateKeyInfo; other bag kinds add nothing to any list.
        /// </summary>
        private void ParseSafeContents(byte[] data)
        {
            SafeContentsCollection safeContents = new SafeContentsCollection();
            safeContents.Decode(data);
            for (int i = 0; i < safeContents.GetChildCount(); i++)
            {
                Pkcs12Attribute bag = (Pkcs12Attribute)safeContents.GetChild(i);
                if (bag.BagValue.Value is OidValue)
                {
                    OidValue certBag = (OidValue)bag.BagValue.Value;
                    // A certificate bag with another type OID is skipped and leaves no entry in
                    // any of the three certificate lists.
                    if (certBag.CertType.Oid.Equals("1.2.840.113549.1.9.22.1"))
                    {
                        CertificateBlob cert = new CertificateBlob();
                        // The value is cast to BinaryValue, so a value of another type throws
                        // InvalidCastException.
                        cert.Decode(((BinaryValue)certBag.CertValue.Value).Bytes);
                        // Names, key ids and certificates are added together, so index i refers to
                        // the same certificate in all three lists.
                        CertificateNames.Add(GetAttributeValue(bag.Attributes.children, "1.2.840.113549.1.9.21"));
                        CertificateKeyIds.Add(GetAttributeValue(bag.Attributes.children, "1.2.840.113549.1.9.20"));
                        Certificates.Add(cert);
                    }
                }
                else if (bag.BagValue.Value is PrivateKeyInfo)
                {
                    KeyNames.Add(GetAttributeValue(bag.Attributes.children, "1.2.840.113549.1.9.21"));
                    KeyIds.Add(GetAttributeValue(bag.Attributes.children, "1.2.840.113549.1.9.20"));
                    // Keys are stored as PEM text with the "PRIVATE KEY" label. KeyNames, KeyIds
                    // and KeyBlobs stay aligned by index.
                    KeyBlobs.Add(CodecUtilities.DecodeLatin1Bytes(CodecUtilities.EncodePemLabeled(DecryptPrivateKey((PrivateKeyInfo)bag.BagValue.Value), "PRIVATE KEY")));
                }
            }
        }

        /// <summary>
        /// Reads only the first value of each attribute. An attribute whose value tag fits neither
        /// branch is passed over and the search goes on to later attributes, so a missing or
        /// unusable attribute yields "" and list alignment is kept.
        /// </summary>
        private string GetAttributeValue(Support.ObjectList attributes, string oid)
        {
            for (int i = 0; i < attributes.GetCount(); i++)
            {
                BagAttribute attribute = (BagAttribute)attributes.GetItem(i);
                if (attribute.AttributeType.Oid.Equals(oid))
                {
                    Asn1Encoder value = attribute.AttributeValues.GetChild(0);
                    byte[] bytes = value.Bytes;
                    // A friendly name encoded as an octet string is turned into its big-endian
                    // integer value in decimal text. A key id sent as BMPString is decoded from
                    // UTF-16BE with trailing NUL characters removed.
                    if (oid.Equals("1.2.840.113549.1.9.21") && value.TypeTag == 4)
                    {
                        // For example, octet-string bytes 01 02 give the text "258".
                        return "" + CodecUtilities.ReadBigEndianInt(bytes, 0, bytes.Length);
                    }
                    if (oid.Equals("1.2.840.113549.1.9.20") && value.TypeTag == 30)
                    {
                        string name = CodecUtilities.DecodeBytesCharsetChecked(bytes, "UTF-16BE");
                        // For example, bytes 00 6B 00 31 00 00 decode to "k1" followed by one NUL,
                        // which the loop strips to leave "k1".
                        while (name.Length > 0 && name[name.Length - 1] == 0)
                        {
                            name = CodecUtilities.SubstringRange(name, 0, name.Length - 1);
                        }
                        return name;
                    }
                }
            }
            // Also returned when the attribute exists but its tag does not fit either branch
            // above.
            return "";
        }

        /// <summary>
        /// For any password other than "" or a single NUL, the first result is returned unchanged.
        /// Only the retry is wrapped in try, so an error from the first attempt propagates.
        /// </summary>
        private byte[] DecryptWithFallback(byte[] data, string algorithmOid, Asn1Encoder parameters)
        {
            byte[] result = DecryptData(data, algorithmOid, parameters);
            // An empty password can mean either no bytes or a single NUL, depending on the tool
            // that wrote the store. When the first result is not valid BER, the other form is
            // tried. The field is restored in finally so later decryptions use the caller's
            // password.
            if (storePassword.Equals("") || storePassword.Equals("\0"))
            {
                if (!BerCodec.IsValidEncoding(result))
                {
                    string savedPassword = storePassword;
                    try
                    {
                        storePassword = storePassword.Equals("") ? "\0" : "";
                        byte[] retry = DecryptData(data, algorithmOid, parameters);
                        if (BerCodec.IsValidEncoding(retry))
                        {
                            result = retry;
                        }
                    }
                    catch (Exception)
                    {
                    }
                    finally
                    {
                        storePassword = savedPassword;
                    }
                }
            }
            return result;
        }

        private byte[] DecryptData(byte[] data, string algorithmOid, Asn1Encoder parameters)
        {
            // PBES2: only HMAC-SHA256 is accepted as the PRF, with AES-256-CBC, AES-128-CBC or
            // 3DES as the cipher; anything else throws.
            if (algorithmOid.Equals("1.2.840.113549.1.5.13"))
            {
                // Read in sequence: the derivation parameters give salt, iteration count and PRF
                // identifier, and the cipher parameters give cipher OID and IV.
                BerCodec parameterReader = new BerCodec(parameters.Bytes);
                BerCodec kdfParameters = parameterReader.ReadChildReaderAt(0).ReadChildReaderAt(1);
                byte[] salt = kdfParameters.ReadValueBytes();
                int iterations = kdfParameters.ReadInt32();
                string hashName = kdfParameters.ReadChildReader().ReadOidString();
                BerCodec cipherParameters = parameterReader.ReadChildReaderAt(1);
                string cipherName = cipherParameters.ReadOidString();
                byte[] cipherIv = cipherParameters.ReadValueBytes();
                if (hashName.Equals("1.2.840.113549.2.9"))
                {
                    hashName = "hmacsha256";
                }
                else
                {
                    throw new MailException(271, "Cannot open certificate store: The specified hash algorithm is not supported for PBES2, oid=" + hashName);
                }
                if (cipherName.Equals("2.16.840.1.101.3.4.1.42"))
                {
                    cipherName = "AES-256-CBC";
                }
                else if (cipherName.Equals("2.16.840.1.101.3.4.1.2"))
                {
                    cipherName = "AES-128-CBC";
                }
                else if (cipherName.Equals("1.2.840.113549.3.7"))
                {
                    cipherName = "DES-EDE3-CBC";
                }
                else
                {
                    throw new MailException(271, "Cannot open certificate store: The specified encryption algorithm is not supported for PBES2, oid=" + cipherName);
                }
                // storePassword is read at this point, so the temporary swap in
                // DecryptWithFallback applies to this call.
                return KeyFormatter.DecryptPemWithAlgorithm(data, storePassword, cipherName, salt, false, hashName, iterations, cipherIv);
            }
            // Legacy PKCS#12 PBE with a SHA-1 derivation; keyBits sets the derived key length, for
            // example 192 bits gives 24 bytes for 3DES. An unknown OID leaves keyBits at 0 and
            // ends in an empty result.
            int keyBits = 0;
            if (algorithmOid.Equals("1.2.840.113549.1.12.1.1"))
            {
                keyBits = 128;
            }
            else if (algorithmOid.Equals("1.2.840.113549.1.12.1.2"))
            {
                keyBits = 40;
            }
            else if (algorithmOid.Equals("1.2.840.113549.1.12.1.3"))
            {
                keyBits = 192;
            }
            else if (algorithmOid.Equals("1.2.840.113549.1.12.1.4"))
            {
                keyBits = 128;
            }
            else if (algorithmOid.Equals("1.2.840.113549.1.12.1.5"))
            {
                keyBits = 128;
            }
            else if (algorithmOid.Equals("1.2.840.113549.1.12.1.6"))
            {
                keyBits = 40;
            }
            // The legacy parameters hold a salt and an iteration count. The same deriver, salt and
            // count produce both the key and an 8-byte IV, matching the 8-byte block size of 3DES
            // and RC2.
            byte[] encodedParameters = parameters.Encode();
            PbeParameters pbe = new PbeParameters();
            pbe.Decode(encodedParameters);
            PasswordKeyDeriver deriver = new PasswordKeyDeriver();
            deriver.SetSalt(pbe.Salt.Bytes);
            deriver.SetHashName("SHA1");
            deriver.SetPassword(storePassword);
            try
            {
                // The 40-bit OIDs derive a 5-byte key, and the 128-bit ones a 16-byte key.
                byte[] key = deriver.DeriveKey(pbe.Iterations.DecodedValue, keyBits / 8);
                byte[] iv = deriver.DeriveIv(pbe.Iterations.DecodedValue, 8);
                if (algorithmOid.Equals("1.2.840.113549.1.12.1.1") || algorithmOid.Equals("1.2.840.113549.1.12.1.2"))
                {
                    // The RC4 variants take only the key; the derived IV is not used.
                    return Rc4Stub.Decrypt(data, key);
                }
                else if (algorithmOid.Equals("1.2.840.113549.1.12.1.3") || algorithmOid.Equals("1.2.840.113549.1.12.1.4"))
                {
                    System.Security.Cryptography.SymmetricAlgorithm cipher = CryptoHelper.CreateSymmetricAlgorithm("3des");
                    CryptoHelper.SetPaddingMode(cipher, System.Security.Cryptography.PaddingMode.PKCS7);
                    CryptoHelper.SetCipherMode(cipher, System.Security.Cryptography.CipherMode.CBC);
                    return cipher.CreateDecryptor(key, iv).TransformFinalBlock(data, 0, data.Length);
                }
                else if (algorithmOid.Equals("1.2.840.113549.1.12.1.5") || algorithmOid.Equals("1.2.840.113549.1.12.1.6"))
                {
                    System.Security.Cryptography.SymmetricAlgorithm cipher = CryptoHelper.CreateSymmetricAlgorithm("rc2");
                    CryptoHelper.SetPaddingMode(cipher, System.Security.Cryptography.PaddingMode.PKCS7);
                    CryptoHelper.SetCipherMode(cipher, System.Security.Cryptography.CipherMode.CBC);
                    // The RC2 key size is set to keyBits so the cipher matches the 5- or 16-byte
                    // derived key.
                    CryptoHelper.SetKeySize(cipher, keyBits);
                    return cipher.CreateDecryptor(key, iv).TransformFinalBlock(data, 0, data.Length);
                }
                else
                {
                    return EmptyBytes.Value;
                }
            }
            catch (Exception ex)
            {
                // Any failure in derivation or decryption is reported as a wrong password, even if
                // the real cause differs.
                throw new MailException(ex, 271, "Cannot open certificate store: The specified password is not correct.");
            }
        }

        /// <summary>
        /// Returns the PEM text in KeyBlobs at the index of the first key whose friendly name
        /// equals name, or an empty string when none matches; this depends on KeyNames and KeyBlobs
        /// being filled in step.
        /// </summary>
        public string GetKeyNameForCert(string name)
        {
            for (int i = 0; i < KeyNames.GetCount(); i++)
            {
                if (((string)KeyNames.GetItem(i)).Equals(name))
                {
                    return (string)KeyBlobs.GetItem(i);
                }
            }
            return "";
        }

        /// <summary>
        /// Decrypts the key bag with the same empty-password fallback used for safe contents,
        /// decodes the key structure and rebuilds it per algorithm. The RSA branch builds a fresh
        /// identifier holding only the OID, while DSA and EC reuse the decoded identifier so its
        /// parameters carry over. Trailing bytes are dropped for RSA, DSA and EC.
        /// </summary>
        private byte[] DecryptPrivateKey(PrivateKeyInfo keyInfo)
        {
            byte[] decrypted = null;
            if (keyInfo != null)
            {
                string algorithmOid = keyInfo.EncryptionAlgorithm.AlgorithmOid.Oid;
                Asn1Encoder parameters = keyInfo.EncryptionAlgorithm.Parameters;
                decrypted = DecryptWithFallback(keyInfo.EncryptedData.Bytes, algorithmOid, parameters);
            }
            // A null decrypted value, from a null keyInfo, is expected to fail here and is
            // reported as a parse error.
            SignedInfoSequence keySequence = new SignedInfoSequence();
            try
            {
                keySequence.Decode(decrypted);
            }
            catch (Exception)
            {
                throw new MailException(500, "Private key could not be parsed.");
            }
            // Overwritten for each key, so it holds the algorithm of the last key decrypted.
            keyAlgorithmOid = keySequence.Name.AlgorithmOid.Oid;
            // Each key is re-encoded as an unencrypted PKCS#8 structure with version 0. EdDSA uses
            // version 1 so that a public key can follow.
            if (keyAlgorithmOid.Equals("1.2.840.113549.1.1.1"))
            {
                byte[] rsaKey = CodecUtilities.CopyBytesOrEmpty(keySequence.Value.Bytes);
                keySequence = new SignedInfoSequence();
                keySequence.Algorithm.DecodedValue = 0;
                keySequence.Name.AlgorithmOid.Oid = keyAlgorithmOid;
                keySequence.Value.Bytes = rsaKey;
                return CodecUtilities.CopyBytesOrEmpty(keySequence.Encode());
            }
            else if (keyAlgorithmOid.Equals("1.2.840.10040.4.1"))
            {
                byte[] dsaKey = CodecUtilities.CopyBytesOrEmpty(keySequence.Value.Bytes);
                return CodecUtilities.CopyBytesOrEmpty((new SignedInfoSequence()
                {
                    Algorithm =
                    {
                        DecodedValue = 0
                    },
                    Name = keySequence.Name,
                    Value =
                    {
                        Bytes = dsaKey
                    }
                }).Encode());
            }
            else if (keyAlgorithmOid.Equals("1.2.840.10045.2.1"))
            {
                byte[] ecKey = CodecUtilities.CopyBytesOrEmpty(keySequence.Value.Bytes);
                return CodecUtilities.CopyBytesOrEmpty((new SignedInfoSequence()
                {
                    Algorithm =
                    {
                        DecodedValue = 0
                    },
                    Name = keySequence.Name,
                    Value =
                    {
                        Bytes = ecKey
                    }
                }).Encode());
            }
            else if (keyAlgorithmOid.Equals("1.3.101.112") || keyAlgorithmOid.Equals("1.3.101.113"))
            {
                byte[] edKey = CodecUtilities.CopyBytesOrEmpty(keySequence.Value.Bytes);
                SignedInfoSequence result = new SignedInfoSequence()
                {
                    Algorithm =
                    {
                        DecodedValue = 1
                    },
                    Name = keySequence.Name,
                    Value =
                    {
                        Bytes = edKey
                    }
                };
                // When the stored EdDSA key has no public key, it is computed from the private key
                // and attached as context tag 1 (129).
                if (keySequence.TrailingBytes == null || keySequence.TrailingBytes.Length == 0)
                {
                    EcKeyData keyData = new EcKeyData();
                    // The key's algorithm OID also serves as the curve OID.
                    keyData.SetCurveOid(keySequence.Name.AlgorithmOid.Oid);
                    BerCodec keyReader = new BerCodec(edKey);
                    // The private key field wraps an inner octet string, and its value is the raw
                    // private key from which the public key is computed.
                    keyData.PrivateKey = keyReader.ReadValueBytes();
                    keyData.ComputePublicKey();
                    BerCodec publicKeyWriter = new BerCodec();
                    publicKeyWriter.WriteOctetBytes(keyData.PublicKey, 129);
                    keySequence.TrailingBytes = publicKeyWriter.GetEncodedBytes();
                }
                // A public key already present in the trailing bytes is carried over unchanged.
                result.TrailingBytes = keySequence.TrailingBytes;
                return CodecUtilities.CopyBytesOrEmpty(result.Encode());
            }
            // Unknown key algorithms produce null, which then reaches EncodePemLabeled in
            // ParseSafeContents.
            return null;
        }

        /// <summary>
        /// Certificates from certificate bags of the accepted type, in bag order.
        /// </summary>
        public Support.ObjectList Certificates = new Support.ObjectList();
        /// <summary>
        /// Friendly names, or "" when absent, at the same indexes as Certificates.
        /// </summary>
        public Support.ObjectList CertificateNames = new Support.ObjectList();
        /// <summary>
        /// Local key ids, or "" when absent, at the same indexes as Certificates.
        /// </summary>
        public Support.ObjectList CertificateKeyIds = new Support.ObjectList();
        /// <summary>
        /// PEM text of each key bag, at the same indexes as KeyNames and KeyIds.
        /// </summary>
        public Support.ObjectList KeyBlobs = new Support.ObjectList();
        public Support.ObjectList KeyNames = new Support.ObjectList();
        public Support.ObjectList KeyIds = new Support.ObjectList();
        /// <summary>
        /// Set after all bags are parsed and before the certificate check, so it is kept even when
        /// that check throws.
        /// </summary>
        public byte[] CertificateBytes = EmptyBytes.Value;
        /// <summary>
        /// Read by both decryption paths in DecryptData.
        /// </summary>
        private string storePassword = "";
        private string keyAlgorithmOid = "";
    }
}
