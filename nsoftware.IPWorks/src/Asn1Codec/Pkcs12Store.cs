/*
 * Loads a PKCS#12 (PFX) store from bytes or a file path and keeps its certificates and private
 * keys in two separate lists, joined by a local key id string. SendFrame records the password, the
 * raw input and its encoding type, then parses it. ParsePfx walks the authenticated-safe contents
 * and decrypts encrypted parts through DecryptContent and DecryptWithPassword; ParseSafeContents
 * then sorts each bag into Certificates or keys. Keys stay as parsed: GetPath, GetSession and
 * GetCount decrypt one on each call and set the shared keyAlgorithmOid field as a side effect.
 * Connect writes a newly built store back to the same file, or into StoreData, using the same
 * Password.
 */
using System;
using System.Text;

namespace Asn1Codec
{
    /// <summary>
    /// Holds one certificate bag from the store, with its attributes and lazily computed
    /// fingerprints.
    /// </summary>
    internal class CertificateEntry
    {
        internal CertificateBlob Certificate;

        /// <summary>
        /// Decimal string made by GetAttribute; it must equal a KeyEntry's LocalKeyId for FindKey
        /// to pair this certificate with its key.
        /// </summary>
        internal string LocalKeyId = "";
        /// <summary>
        /// Computes the MD5 fingerprint on first call and caches it in Md5Hash; an empty string
        /// means "not yet computed", and with no certificate the result stays empty.
        /// </summary>
        public string ComputeMd5Hash()
        {
            if (Md5Hash.Length == 0 && Certificate != null)
            {
                Md5Hash = KeyFormatter.ComputeHashHex("MD5", Certificate.GetBytes());
            }
            return Md5Hash;
        }
        internal string FriendlyName = "";
        /// <summary>
        /// Same lazy caching as ComputeMd5Hash, using SHA1 and the Sha1Hash field.
        /// </summary>
        public string ComputeSha1Hash()
        {
            if (Sha1Hash.Length == 0 && Certificate != null)
            {
                Sha1Hash = KeyFormatter.ComputeHashHex("SHA1", Certificate.GetBytes());
            }
            return Sha1Hash;
        }
        internal bool IsLoaded;
        internal string Md5Hash = "";
        internal string Sha1Hash = "";
        internal string Sha256Hash = "";
        /// <summary>
        /// Same lazy caching as ComputeMd5Hash, using SHA256 and the Sha256Hash field.
        /// </summary>
        public string ComputeSha256Hash()
        {
            if (Sha256Hash.Length == 0 && Certificate != null)
            {
                Sha256Hash = KeyFormatter.ComputeHashHex("SHA256", Certificate.GetBytes());
            }
            return Sha256Hash;
        }
    }

    /// <summary>
    /// The store reads keys only in memory, and any key access decrypts again with the current
    /// Password.
    /// </summary>
    internal class Pkcs12Store : CertificateStore
    {
        // Data members
        private string keyAlgorithmOid = "";
        /// <summary>
        /// KeyEntry items in bag order; FindKey returns the first one whose id matches.
        /// </summary>
        private Support.ObjectList keys = new Support.ObjectList();

        protected internal Pkcs12Store(bool fallbackToFirstKey)
        {
            FallbackToFirstKey = fallbackToFirstKey;
        }

        protected internal Pkcs12Store()
        {
        }
        /// <summary>
        /// When true, FindKey returns the first key if no id matches, so HasItem is then true for
        /// any id once a key exists.
        /// </summary>
        public bool FallbackToFirstKey;
        /// <summary>
        /// Password, a copy of the input and the encoding type are stored before parsing, because
        /// Connect later uses them to write back to the same place. Empty input, or a path whose
        /// file is missing or empty, returns with no certificates or keys and no error.
        /// </summary>
        public override void SendFrame(int encodingType, byte[] data, string password)
        {
            Password = password;
            StoreData = CodecUtilities.CopyBytesOrEmpty(data);
            EncodingType = encodingType;
            // With encoding type 2 the data holds a file name as UTF-8, possibly NUL-padded, and
            // the file's bytes replace it.
            if (encodingType == 2)
            {
                byte[] fileBytes = KeyFormatter.ReadFileBytes(CodecUtilities.DecodeUtf8TrimNull(data));
                if (fileBytes == null || fileBytes.Length == 0)
                {
                    return;
                }
                data = fileBytes;
            }
            else
            {
                if (data.Length == 0)
                {
                    return;
                }
            }
            // Input with no high bytes goes through TransformBytes mode 1 before parsing.
            if (!CodecUtilities.ContainsHighBytes(data))
            {
                data = CodecUtilities.TransformBytes(1, data);
            }
            // Only MailException is rewrapped into the generic "invalid format or password"
            // message; other exception types pass through unchanged.
            try
            {
                ParsePfx(data);
            }
            catch (MailException ex)
            {
                throw new MailException(ex, "Cannot open certificate store: Invalid format or the specified password is not correct.");
            }
        }
        /// <summary>
        /// Collects all certificate and key bags. If the outer AuthSafe content is not a
        /// PlainBagValue, contentInfos stays empty and nothing is loaded.
        /// </summary>
        private void ParsePfx(byte[] data)
        {
            Pfx pfx = new Pfx();
            pfx.Decode(data);
            ContentInfoCollection contentInfos = new ContentInfoCollection();
            if (pfx.AuthSafe.Content.Inner is PlainBagValue)
            {
                contentInfos.Decode(((PlainBagValue)pfx.AuthSafe.Content.Inner).Bytes);
            }
            // Each ContentInfo is either plain SafeContents or password-encrypted data that
            // decrypts to SafeContents; any other content kind is skipped.
            for (int i = 0; i < contentInfos.GetChildCount(); i++)
            {
                PkcsCollection contentInfo = (PkcsCollection)contentInfos.GetChild(i);
                if (contentInfo.Content.Inner is PlainBagValue)
                {
                    ParseSafeContents(((PlainBagValue)contentInfo.Content.Inner).Bytes);
                }
                else if (contentInfo.Content.Inner is EncryptedDataInfo)
                {
                    EncryptedDataInfo encryptedData = (EncryptedDataInfo)contentInfo.Content.Inner;
                    string algorithmOid = encryptedData.EncryptedContentInfo.ContentEncryptionAlgorithm.AlgorithmOid.Oid;
                    Asn1Encoder parameters = encryptedData.EncryptedContentInfo.ContentEncryptionAlgorithm.Parameters;
                    byte[] decrypted = DecryptContent(encryptedData.EncryptedContentInfo.EncryptedContent.Bytes, algorithmOid, parameters);
                    ParseSafeContents(decrypted);
                }
            }
        }

        /// <summary>
        /// Sorts bags into three kinds: certificate bags whose cert type is the OID below,
        /// encrypted key bags (PrivateKeyInfo), and plain KeyBag keys. Every other bag, including
        /// certificate bags of another cert type, is ignored.
        /// </summary>
        private void ParseSafeContents(byte[] data)
        {
            SafeContentsCollection safeContents = new SafeContentsCollection();
            safeContents.Decode(data);
            for (int i = 0; i < safeContents.GetChildCount(); i++)
            {
                Pkcs12Attribute bag = (Pkcs12Attribute)safeContents.GetChild(i);
                if (bag.BagValue.Inner is OidValue)
                {
                    OidValue certBag = (OidValue)bag.BagValue.Inner;
                    if (certBag.CertType.Oid.Equals("1.2.840.113549.1.9.22.1"))
                    {
                        CertificateBlob certificate = new CertificateBlob();
                        certificate.Decode(((BinaryValue)certBag.CertValue.Inner).Bytes);
                        CertificateEntry entry = new CertificateEntry();
                        // Both entry kinds read the local key id and friendly name through the
                        // same GetAttribute conversion, so their id strings can be compared
                        // directly in FindKey.
                        entry.LocalKeyId = GetAttribute(bag.Attributes.children, "1.2.840.113549.1.9.21");
                        entry.FriendlyName = GetAttribute(bag.Attributes.children, "1.2.840.113549.1.9.20");
                        entry.Certificate = certificate;
                        Certificates.Add(entry);
                    }
                }
                else if (bag.BagValue.Inner is PrivateKeyInfo)
                {
                    // Encrypted keys are kept as parsed; decryption happens later in
                    // EncodePrivateKey, GetCount or GetSession.
                    KeyEntry encryptedEntry = new KeyEntry();
                    encryptedEntry.LocalKeyId = GetAttribute(bag.Attributes.children, "1.2.840.113549.1.9.21");
                    encryptedEntry.FriendlyName = GetAttribute(bag.Attributes.children, "1.2.840.113549.1.9.20");
                    encryptedEntry.EncryptedKey = (PrivateKeyInfo)bag.BagValue.Inner;
                    keys.Add(encryptedEntry);
                }
                else if (bag.BagValue.Inner is KeyBag)
                {
                    KeyEntry plainEntry = new KeyEntry();
                    plainEntry.LocalKeyId = GetAttribute(bag.Attributes.children, "1.2.840.113549.1.9.21");
                    plainEntry.FriendlyName = GetAttribute(bag.Attributes.children, "1.2.840.113549.1.9.20");
                    plainEntry.PlainKey = (KeyBag)bag.BagValue.Inner;
                    keys.Add(plainEntry);
                }
            }
        }

        /// <summary>
        /// Returns the first value of the first attribute with this OID, as a string, or "" if none
        /// converts. A local key id counts only when it is an OCTET STRING (tag 4), and a friendly
        /// name only when it is a BMPString (tag 30). An attribute with another tag is passed over
        /// and the search goes on.
        /// </summary>
        private string GetAttribute(Support.ObjectList attributes, string oid)
        {
            for (int i = 0; i < attributes.GetCount(); i++)
            {
                BagAttribute attribute = (BagAttribute)attributes.GetItem(i);
                if (attribute.AttributeId.Oid.Equals(oid))
                {
                    Asn1Encoder value = attribute.AttributeValues.GetChild(0);
                    byte[] bytes = value.Bytes;
                    if (oid.Equals("1.2.840.113549.1.9.21") && value.TypeTag == 4)
                    {
                        // The id bytes become a decimal number string via ReadBigEndianInt, so
                        // certificates and keys match on that number rather than on the raw bytes.
                        return CodecUtilities.ReadBigEndianInt(bytes, 0, bytes.Length) + "";
                    }
                    if (oid.Equals("1.2.840.113549.1.9.20") && value.TypeTag == 30)
                    {
                        string name = CodecUtilities.DecodeBytesCharsetChecked(bytes, "UTF-16BE");
                        // Trailing NUL characters are removed one at a time; for example "Key\0\0"
                        // becomes "Key".
                        for (; name.Length > 0 && name[name.Length - 1] == 0; name = CodecUtilities.SubstringRange(name, 0, name.Length - 1))
                        {
                        }
                        return name;
                    }
                }
            }
            return "";
        }

        /// <summary>
        /// Scans every certificate without stopping, so the last one that matches wins. "*" matches
        /// every entry, so it picks the last certificate. A subject matches as a substring after
        /// both sides are normalized, and an exact encoding match is checked as well.
        /// </summary>
        public override string Hash(string subject, byte[] encoded)
        {
            CertificateEntry found = null;
            for (int i = 0; i < Certificates.GetCount(); i++)
            {
                CertificateEntry entry = (CertificateEntry)Certificates.GetItem(i);
                if (subject.Equals("*"))
                {
                    found = entry;
                }
                else if (KeyFormatter.NormalizeDistinguishedName(CertificateStore.GetSubjectName(entry.Certificate)).IndexOf(KeyFormatter.NormalizeDistinguishedName(subject), StringComparison.Ordinal) > -1)
                {
                    found = entry;
                }
                if (CodecUtilities.BytesEqual(encoded, GetEncodedCertificate(entry.Certificate)))
                {
                    found = entry;
                }
            }
            return GetPublicKeyInfo(found.Certificate);
        }

        /// <summary>
        /// Some writers encrypt an empty password as "" and others as "\0". When Password is one of
        /// these and the output is not valid BER, it retries once with the other form and keeps
        /// that result only if it parses.
        /// </summary>
        private byte[] DecryptContent(byte[] data, string algorithmOid, Asn1Encoder parameters)
        {
            byte[] result = DecryptWithPassword(data, algorithmOid, parameters);
            if (Password.Equals("") || Password.Equals("\0"))
            {
                if (!BerCodec.IsValidEncoding(result))
                {
                    // DecryptWithPassword reads the shared Password field, so it is swapped here
                    // and restored in finally even if the retry throws. Exceptions from the retry
                    // are ignored, and the first result is returned.
                    string savedPassword = Password;
                    try
                    {
                        Password = Password.Equals("") ? "\0" : "";
                        byte[] retried = DecryptWithPassword(data, algorithmOid, parameters);
                        if (BerCodec.IsValidEncoding(retried))
                        {
                            result = retried;
                        }
                    }
                    catch (Exception)
                    {
                    }
                    finally
                    {
                        Password = savedPassword;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Handles PBES2 first, then the six PKCS#12 password-based schemes. An OID outside all of
        /// these returns EmptyBytes.Empty.
        /// </summary>
        private byte[] DecryptWithPassword(byte[] data, string algorithmOid, Asn1Encoder parameters)
        {
            if (algorithmOid.Equals("1.2.840.113549.1.5.13"))
            {
                // The PBES2 parameters hold two parts: key derivation (salt, iteration count, PRF
                // OID) at child 0, item 1, and the encryption scheme (cipher OID, IV) at child 1.
                BerCodec reader = new BerCodec(parameters.Bytes);
                BerCodec kdfParameters = reader.ReadChildReaderAt(0).ReadChildReaderAt(1);
                byte[] salt = kdfParameters.ReadValueBytes();
                int iterations = kdfParameters.ReadInt32();
                string hashAlgorithm = kdfParameters.ReadChildReader().ReadOidString();
                BerCodec encryptionScheme = reader.ReadChildReaderAt(1);
                string cipher = encryptionScheme.ReadOidString();
                byte[] schemeIv = encryptionScheme.ReadValueBytes();
                // Only the HMAC-SHA256 PRF is accepted; any other PRF OID throws error 271.
                if (hashAlgorithm.Equals("1.2.840.113549.2.9"))
                {
                    hashAlgorithm = "hmacsha256";
                }
                else
                {
                    throw new MailException(271, "Cannot open certificate store: The specified hash algorithm is not supported for PBES2, oid=" + hashAlgorithm);
                }
                if (cipher.Equals("2.16.840.1.101.3.4.1.42"))
                {
                    cipher = "AES-256-CBC";
                }
                else if (cipher.Equals("2.16.840.1.101.3.4.1.2"))
                {
                    cipher = "AES-128-CBC";
                }
                else if (cipher.Equals("1.2.840.113549.3.7"))
                {
                    cipher = "DES-EDE3-CBC";
                }
                else
                {
                    throw new MailException(271, "Cannot open certificate store: The specified encryption algorithm is not supported for PBES2, oid=" + cipher);
                }
                // This path runs outside the try below, so its failures are not turned into the
                // "password not correct" error.
                return KeyFormatter.DecryptPemWithAlgorithm(data, Password, cipher, salt, false, hashAlgorithm, iterations, schemeIv);
            }
            // Key length comes from the OID: the .1/.2 pair goes to RC4, .3/.4 to 3DES and .5/.6
            // to RC2. For example, .3 gives 192 bits, which derives a 24-byte key, and .6 gives 40
            // bits, which derives a 5-byte key.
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
            byte[] encodedParameters = parameters.Encode();
            PbeParameters pbeParameters = new PbeParameters();
            pbeParameters.Decode(encodedParameters);
            PasswordKeyDeriver deriver = new PasswordKeyDeriver();
            deriver.SetSalt(pbeParameters.Salt.Bytes);
            // These schemes always derive with SHA1 from the PbeParameters salt and iteration
            // count.
            deriver.SetHashName("SHA1");
            deriver.SetPassword(Password);
            try
            {
                byte[] key = deriver.DeriveKey(pbeParameters.Iterations.DecodedValue, keyBits / 8);
                // An 8-byte IV fits the 8-byte block of 3DES and RC2. RC4 does not use it.
                byte[] iv = deriver.DeriveIv(pbeParameters.Iterations.DecodedValue, 8);
                if (algorithmOid.Equals("1.2.840.113549.1.12.1.1") || algorithmOid.Equals("1.2.840.113549.1.12.1.2"))
                {
                    // In FIPS mode, the RC4 OIDs fail here, and the catch below reports that
                    // failure as a wrong password.
                    if (EmptyBytes.FipsMode)
                    {
                        throw new InvalidPaddingException("Error decrypting. RC4 is not supported in FIPS compliance mode.");
                    }
                    byte[] plain = Rc4Stub.Decrypt(data, key);
                    return plain;
                }
                if (algorithmOid.Equals("1.2.840.113549.1.12.1.3") || algorithmOid.Equals("1.2.840.113549.1.12.1.4"))
                {
                    System.Security.Cryptography.SymmetricAlgorithm tripleDes = CryptoHelper.CreateSymmetricAlgorithm("3des");
                    CryptoHelper.SetPaddingMode(tripleDes, System.Security.Cryptography.PaddingMode.PKCS7);
                    CryptoHelper.SetCipherMode(tripleDes, System.Security.Cryptography.CipherMode.CBC);
                    System.Security.Cryptography.ICryptoTransform tripleDesDecryptor = tripleDes.CreateDecryptor(key, iv);
                    return tripleDesDecryptor.TransformFinalBlock(data, 0, data.Length);
                }
                if (algorithmOid.Equals("1.2.840.113549.1.12.1.5") || algorithmOid.Equals("1.2.840.113549.1.12.1.6"))
                {
                    System.Security.Cryptography.SymmetricAlgorithm rc2 = CryptoHelper.CreateSymmetricAlgorithm("rc2");
                    CryptoHelper.SetPaddingMode(rc2, System.Security.Cryptography.PaddingMode.PKCS7);
                    CryptoHelper.SetCipherMode(rc2, System.Security.Cryptography.CipherMode.CBC);
                    // The key size is set to keyBits so a 40-bit RC2 key is used at its real
                    // length.
                    CryptoHelper.SetKeySize(rc2, keyBits);
                    System.Security.Cryptography.ICryptoTransform rc2Decryptor = rc2.CreateDecryptor(key, iv);
                    return rc2Decryptor.TransformFinalBlock(data, 0, data.Length);
                }
            }
            catch (Exception ex)
            {
                throw new MailException(ex, 271, "Cannot open certificate store: The specified password is not correct.");
            }
            return EmptyBytes.Empty;
        }

        /// <summary>
        /// Always throws; this store does not support naming.
        /// </summary>
        public override void SetName(string name)
        {
            throw new MailException(NotImplementedCode, "Not implemented.");
        }

        /// <summary>
        /// Returns the first key whose LocalKeyId equals the argument. With no match, it returns
        /// the first key if FallbackToFirstKey is set, and otherwise null.
        /// </summary>
        private KeyEntry FindKey(string localKeyId)
        {
            for (int i = 0; i < keys.GetCount(); i++)
            {
                KeyEntry entry = (KeyEntry)keys.GetItem(i);
                if (entry.LocalKeyId.Equals(localKeyId))
                {
                    return entry;
                }
            }
            if (FallbackToFirstKey && keys.GetCount() > 0)
            {
                return (KeyEntry)keys.GetItem(0);
            }
            return null;
        }

        /// <summary>
        /// Returns the key as an unencrypted PEM "PRIVATE KEY" block, or "" when its algorithm is
        /// not one of the five listed. Any failure, including a missing key, is reported as error
        /// 289.
        /// </summary>
        public override string GetPath(string localKeyId)
        {
            KeyEntry entry = FindKey(localKeyId);
            if (entry == null)
            {
                throw new MailException(289, "Unable to parse private key");
            }
            try
            {
                byte[] encodedKey = EncodePrivateKey(entry.EncryptedKey, entry.PlainKey);
                // keyAlgorithmOid was just set by EncodePrivateKey, so this check applies to the
                // same key.
                if (keyAlgorithmOid.Equals("1.2.840.113549.1.1.1") || keyAlgorithmOid.Equals("1.2.840.10040.4.1") || keyAlgorithmOid.Equals("1.2.840.10045.2.1") || keyAlgorithmOid.Equals("1.3.101.112") || keyAlgorithmOid.Equals("1.3.101.113"))
                {
                    return CodecUtilities.DecodeUtf8Bytes(CodecUtilities.EncodePemLabeled(encodedKey, "PRIVATE KEY"));
                }
                return "";
            }
            catch (Exception)
            {
                throw new MailException(289, "Unable to parse private key");
            }
        }

        /// <summary>
        /// Decrypts or takes the key bytes and rebuilds them as an unencrypted private key
        /// structure. For RSA only the algorithm OID is kept and any other fields are dropped. DSA
        /// and EC keep the full algorithm identifier with its parameters. It returns null for any
        /// other algorithm.
        /// </summary>
        private byte[] EncodePrivateKey(PrivateKeyInfo encryptedKey, KeyBag plainKey)
        {
            byte[] decrypted = null;
            if (encryptedKey != null)
            {
                string algorithmOid = encryptedKey.EncryptionAlgorithm.AlgorithmOid.Oid;
                Asn1Encoder parameters = encryptedKey.EncryptionAlgorithm.Parameters;
                decrypted = DecryptContent(encryptedKey.EncryptedData.Bytes, algorithmOid, parameters);
            }
            else if (plainKey != null)
            {
                decrypted = plainKey.Encode();
            }
            SignedInfoSequence keyInfo = new SignedInfoSequence();
            keyInfo.Decode(decrypted);
            // Setting this shared field is a side effect the caller depends on.
            keyAlgorithmOid = keyInfo.Name.AlgorithmOid.Oid;
            if (keyAlgorithmOid.Equals("1.2.840.113549.1.1.1"))
            {
                byte[] rsaKey = CodecUtilities.CopyBytesOrEmpty(keyInfo.Value.Bytes);
                keyInfo = new SignedInfoSequence();
                keyInfo.Algorithm.DecodedValue = 0;
                keyInfo.Name.AlgorithmOid.Oid = keyAlgorithmOid;
                keyInfo.Value.Bytes = rsaKey;
                return CodecUtilities.CopyBytesOrEmpty(keyInfo.Encode());
            }
            if (keyAlgorithmOid.Equals("1.2.840.10040.4.1"))
            {
                byte[] dsaKey = CodecUtilities.CopyBytesOrEmpty(keyInfo.Value.Bytes);
                SignedInfoSequence dsaInfo = new SignedInfoSequence();
                dsaInfo.Algorithm.DecodedValue = 0;
                dsaInfo.Name = keyInfo.Name;
                dsaInfo.Value.Bytes = dsaKey;
                return CodecUtilities.CopyBytesOrEmpty(dsaInfo.Encode());
            }
            if (keyAlgorithmOid.Equals("1.2.840.10045.2.1"))
            {
                byte[] ecKey = CodecUtilities.CopyBytesOrEmpty(keyInfo.Value.Bytes);
                SignedInfoSequence ecInfo = new SignedInfoSequence();
                ecInfo.Algorithm.DecodedValue = 0;
                ecInfo.Name = keyInfo.Name;
                ecInfo.Value.Bytes = ecKey;
                return CodecUtilities.CopyBytesOrEmpty(ecInfo.Encode());
            }
            // For the two Edwards-curve OIDs the version is set to 1 and a public key is carried
            // as trailing bytes.
            if (keyAlgorithmOid.Equals("1.3.101.112") || keyAlgorithmOid.Equals("1.3.101.113"))
            {
                byte[] edKey = CodecUtilities.CopyBytesOrEmpty(keyInfo.Value.Bytes);
                SignedInfoSequence edInfo = new SignedInfoSequence();
                edInfo.Algorithm.DecodedValue = 1;
                edInfo.Name = keyInfo.Name;
                edInfo.Value.Bytes = edKey;
                // When the source key has no public key, one is computed from the private key and
                // written under tag 129. This also stores the value in the decoded keyInfo.
                if (keyInfo.TrailingBytes == null || keyInfo.TrailingBytes.Length == 0)
                {
                    EcKeyData keyData = new EcKeyData();
                    keyData.SetCurveOid(keyInfo.Name.AlgorithmOid.Oid);
                    BerCodec keyReader = new BerCodec(edKey);
                    keyData.PrivateKey = keyReader.ReadValueBytes();
                    keyData.ComputePublicKey();
                    BerCodec writer = new BerCodec();
                    writer.WriteOctetBytes(keyData.PublicKey, 129);
                    keyInfo.TrailingBytes = writer.GetEncodedBytes();
                }
                edInfo.TrailingBytes = keyInfo.TrailingBytes;
                return CodecUtilities.CopyBytesOrEmpty(edInfo.Encode());
            }
            return null;
        }

        /// <summary>
        /// True when FindKey finds an entry, so with FallbackToFirstKey set it is true for any id
        /// once one key exists.
        /// </summary>
        public override bool HasItem(string localKeyId)
        {
            return FindKey(localKeyId) != null;
        }

        /// <summary>
        /// Returns the found key's friendly name, or "" when no key is found.
        /// </summary>
        public override string GetToken(string localKeyId)
        {
            KeyEntry entry = FindKey(localKeyId);
            if (entry != null) {
				return entry.FriendlyName;
            }
            return "";
        }

        /// <summary>
        /// Looks only at the first key and returns a type code for its algorithm: 1 RSA, 2 DSA, 3
        /// EC OID, 4 either Edwards OID. It returns -1 with no keys or an unlisted algorithm. It
        /// decrypts with Password, so a wrong password can throw here.
        /// </summary>
        public override int GetCount()
        {
            if (keys.GetCount() > 0)
            {
                PrivateKeyInfo encryptedKey = ((KeyEntry)keys.GetItem(0)).EncryptedKey;
                byte[] decrypted = null;
                if (encryptedKey != null)
                {
                    string algorithmOid = encryptedKey.EncryptionAlgorithm.AlgorithmOid.Oid;
                    Asn1Encoder parameters = encryptedKey.EncryptionAlgorithm.Parameters;
                    decrypted = DecryptContent(encryptedKey.EncryptedData.Bytes, algorithmOid, parameters);
                }
                else if (((KeyEntry)keys.GetItem(0)).PlainKey != null)
                {
                    decrypted = ((KeyEntry)keys.GetItem(0)).PlainKey.Encode();
                }
                SignedInfoSequence keyInfo = new SignedInfoSequence();
                keyInfo.Decode(decrypted);
                keyAlgorithmOid = keyInfo.Name.AlgorithmOid.Oid;
                if (keyAlgorithmOid.Equals("1.2.840.113549.1.1.1"))
                {
                    return 1;
                }
                if (keyAlgorithmOid.Equals("1.2.840.10040.4.1"))
                {
                    return 2;
                }
                if (keyAlgorithmOid.Equals("1.2.840.10045.2.1"))
                {
                    return 3;
                }
                if (keyAlgorithmOid.Equals("1.3.101.112") || keyAlgorithmOid.Equals("1.3.101.113"))
                {
                    return 4;
                }
            }
            return -1;
        }

        /// <summary>
        /// Builds a usable private key object from the matching entry. It returns null for an
        /// unlisted algorithm, and reports any failure, including a missing key, as error 289.
        /// </summary>
        public override AsymmetricKey GetSession(string localKeyId)
        {
            KeyEntry entry = FindKey(localKeyId);
            if (entry == null)
            {
                throw new MailException(289, "Unable to parse private key");
            }
            try
            {
                byte[] decrypted = null;
                SignedInfoSequence keyInfo = null;
                if (entry.EncryptedKey != null)
                {
                    string algorithmOid = entry.EncryptedKey.EncryptionAlgorithm.AlgorithmOid.Oid;
                    Asn1Encoder parameters = entry.EncryptedKey.EncryptionAlgorithm.Parameters;
                    decrypted = DecryptContent(entry.EncryptedKey.EncryptedData.Bytes, algorithmOid, parameters);
                }
                else
                {
                    if (entry.PlainKey != null)
                    {
                        // A plain KeyBag is used directly as the decoded structure, so it is not
                        // decoded again below.
                        keyInfo = entry.PlainKey;
                        decrypted = entry.PlainKey.Encode();
                    }
                }
                if (keyInfo == null)
                {
                    keyInfo = new SignedInfoSequence();
                    keyInfo.Decode(decrypted);
                }
                keyAlgorithmOid = keyInfo.Name.AlgorithmOid.Oid;
                if (keyAlgorithmOid.Equals("1.2.840.113549.1.1.1"))
                {
                    // The RSA key is rebuilt from its CRT fields; each integer is read as a
                    // positive big number (sign 1).
                    RsaPrivateKeyInfo rsaKey = new RsaPrivateKeyInfo();
                    rsaKey.Decode(keyInfo.Value.Bytes);
                    BigNumber modulus = new BigNumber(1, rsaKey.Modulus.Bytes);
                    BigNumber publicExponent = new BigNumber(1, rsaKey.PublicExponent.Bytes);
                    BigNumber privateExponent = new BigNumber(1, rsaKey.PrivateExponent.Bytes);
                    BigNumber prime1 = new BigNumber(1, rsaKey.Prime1.Bytes);
                    BigNumber prime2 = new BigNumber(1, rsaKey.Prime2.Bytes);
                    BigNumber exponent1 = new BigNumber(1, rsaKey.Exponent1.Bytes);
                    BigNumber exponent2 = new BigNumber(1, rsaKey.Exponent2.Bytes);
                    BigNumber coefficient = new BigNumber(1, rsaKey.Coefficient.Bytes);
                    IKeySpec rsaSpec = new RsaPrivateCrtKeySpec(modulus, publicExponent, privateExponent, prime1, prime2, exponent1, exponent2, coefficient);
                    return KeyFormatter.GetCryptoAlgorithm("RSA").GeneratePrivate(rsaSpec);
                }
                if (keyAlgorithmOid.Equals("1.2.840.10040.4.1"))
                {
                    // DSA domain parameters p, q and g come from the algorithm identifier's
                    // parameters, and the private value x comes from the key bytes.
                    IntegerTriple dsaParameters = new IntegerTriple();
                    dsaParameters.Decode(keyInfo.Name.Parameters.Encode());
                    TaggedInteger privateValue = new TaggedInteger();
                    privateValue.Decode(keyInfo.Value.Bytes);
                    BigNumber x = new BigNumber(1, privateValue.Bytes);
                    BigNumber p = new BigNumber(1, dsaParameters.First.Bytes);
                    BigNumber q = new BigNumber(1, dsaParameters.Second.Bytes);
                    BigNumber g = new BigNumber(1, dsaParameters.Third.Bytes);
                    IKeySpec dsaSpec = new DsaPrivateKeySpec(x, p, q, g);
                    return KeyFormatter.GetCryptoAlgorithm("DSA").GeneratePrivate(dsaSpec);
                }
                if (keyAlgorithmOid.Equals("1.2.840.10045.2.1"))
                {
                    KeyContainer ecContainer = new KeyContainer();
                    // EC and EdDSA keys are loaded from the decrypted or plain key bytes.
                    KeyFormatter.LoadKeyFromDer(ecContainer, 3, decrypted);
                    return KeyFormatter.ToDotNetKey(ecContainer, Alias).GetKey();
                }
                if (keyAlgorithmOid.Equals("1.3.101.112") || keyAlgorithmOid.Equals("1.3.101.113"))
                {
                    KeyContainer edContainer = new KeyContainer();
                    KeyFormatter.LoadKeyFromDer(edContainer, 4, decrypted);
                    return KeyFormatter.ToDotNetKey(edContainer, Alias).GetKey();
                }
                return null;
            }
            catch (Exception)
            {
                throw new MailException(289, "Unable to parse private key");
            }
        }

        /// <summary>
        /// Reports each certificate to the manager as PEM, with its subject, issuer and serial
        /// number, and a flag from HasItem. That flag can be true through FallbackToFirstKey even
        /// when no id matches.
        /// </summary>
        public override void SetHandler(CertificateManager manager)
        {
            for (int i = 0; i < Certificates.GetCount(); i++)
            {
                CertificateBlob certificate = ((CertificateEntry)Certificates.GetItem(i)).Certificate;
                manager.ReportCertificateListing(CodecUtilities.EncodePemLabeled(GetEncodedCertificate(certificate), "CERTIFICATE"), CertificateStore.GetSubjectName(certificate), GetIssuerName(certificate), GetSerialNumber(certificate), HasItem(((CertificateEntry)Certificates.GetItem(i)).LocalKeyId));
            }
        }

        /// <summary>
        /// Certificates are sorted first, then matched the same way as in Hash: the last match
        /// wins, and "*" takes the last one. Unlike Hash, the subject test is a plain substring
        /// with no normalization. It returns null when nothing matches.
        /// </summary>
        public override CryptoKey GetCipher(string subject, byte[] encoded)
        {
            CertificateEntry found = null;
            KeyFormatter.SortCertificates(Certificates);
            for (int i = 0; i < Certificates.GetCount(); i++)
            {
                CertificateEntry entry = (CertificateEntry)Certificates.GetItem(i);
                if (subject.Equals("*"))
                {
                    found = entry;
                }
                else if (CertificateStore.GetSubjectName(entry.Certificate).IndexOf(subject, StringComparison.Ordinal) > -1)
                {
                    found = entry;
                }
                if (CodecUtilities.BytesEqual(encoded, GetEncodedCertificate(entry.Certificate)))
                {
                    found = entry;
                }
            }
            if (found == null)
            {
                return null;
            }
            return ToCryptoKey(found.Certificate);
        }

        /// <summary>
        /// Builds an encrypted PKCS#12 blob with the current Password. It overwrites the file named
        /// in StoreData when the store was opened from a path (encoding type 2), and otherwise
        /// replaces StoreData. Any failure is rethrown as error 291 with the original message.
        /// </summary>
        public override void Connect(string key, int keyType, int keyEncryption, int certEncryption, Certificate2 certificate, EnvelopeOptions options, Support.ObjectList chain, string storeName, int iterations, string friendlyName, string macAlgorithm)
        {
            try
            {
                byte[] encoded = KeyFormatter.EncryptPkcs8Key(key, keyType, Password, keyEncryption, certEncryption, certificate, options, chain, iterations, friendlyName, macAlgorithm);
                if (EncodingType == 2)
                {
                    Support.FileSource file = new Support.FileSource(CodecUtilities.DecodeUtf8TrimNull(StoreData));
                    file.Write(encoded);
                    file.Close();
                }
                else
                {
                    StoreData = CodecUtilities.CopyBytesOrEmpty(encoded);
                }
            }
            catch (Exception ex)
            {
                throw new MailException(291, MailException.GetMessageText(ex));
            }
        }
    }

    /// <summary>
    /// ParseSafeContents sets exactly one of EncryptedKey or PlainKey; the id and name use the same
    /// conversion as in CertificateEntry.
    /// </summary>
    internal class KeyEntry
    {
        internal PrivateKeyInfo EncryptedKey;
        internal KeyBag PlainKey;
        internal string LocalKeyId = "";
        internal string FriendlyName = "";
    }
}
