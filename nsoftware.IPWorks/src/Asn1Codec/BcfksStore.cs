/*
 * Reads a BCFKS key store from its encoded bytes and a password, collecting certificates into
 * Certificates and private keys, as PEM text, into KeyBlobs. Load first checks the outer layout
 * and verifies an HMAC over the encrypted block. It then decrypts the store body with AES-CCM and
 * hands each entry to ParseEntry, which dispatches on entry type to the private-key and secret-key
 * parsers. Every key derivation goes through DerivePasswordKey, which reads the password that Load
 * saves in storePassword, so that field must be set before any MAC or decryption step. After
 * parsing, Certificate and PrivateKey are built from the first certificate and the first key blob.
 */
using System;
using System.Security.Cryptography;
using Support;
using Asn1Codec;

namespace Asn1Codec
{
    internal class BcfksStore
    {
        /// <summary>
        /// Entry type codes read from the first field of each entry; ParseEntry compares the type
        /// against these values, partly through literals with the same numbers.
        /// </summary>
        private const int EntryTypeCertificate = 0;
        private const int EntryTypePrivateKey = 1;
        private const int EntryTypeSecretKey = 2;
        private const int EntryTypeProtectedPrivateKey = 3;
        private const int EntryTypeProtectedSecretKey = 4;
        /// <summary>
        /// Set by Load to the first collected certificate; SelectBySubject in Pkcs12Store2 may
        /// later replace it with a matching one.
        /// </summary>
        public BcfksEntry Certificate;
        /// <summary>
        /// Built at the end of Load from the first entry in KeyBlobs, and reloaded by a BCFKS
        /// subject match.
        /// </summary>
        public KeyContainer PrivateKey;
        /// <summary>
        /// Null or empty data returns at once, leaving every list empty and Certificate null.
        /// </summary>
        public void Load(byte[] data, string password)
        {
            if (data == null || data.Length == 0)
            {
                return;
            }
            storePassword = password;
            // ParseChildren splits the top-level sequence so GetChild can index its elements; each
            // nested element needs its own ParseChildren before its children are read.
            BerCodec reader = new BerCodec(data);
            reader.ParseChildren();
            // The outer structure must be exactly [encrypted store, MAC block]: 2 items in the
            // first and 3 in the second, or loading stops.
            if (reader.GetChildCount() < 2)
            {
                throw new MailException(447, "No more data.");
            }
            reader.GetChild(0).ParseChildren();
            if (reader.GetChild(0).GetChildCount() != 2)
            {
                throw new MailException(447, "No more data.");
            }
            // The identifier of the store body's encryption; its Parameters later give
            // DecryptEntry the salt, iteration count, nonce and tag length.
            AlgorithmIdentity protection = new AlgorithmIdentity();
            protection.Decode(reader.GetChild(0).GetChild(0).GetBuffer());
            if (!protection.AlgorithmOid.Oid.Equals("1.2.840.113549.1.5.13"))
            {
                throw new MailException("BCFKS KeyStore cannot recognize protection algorithm.");
            }
            reader.GetChild(0).GetChild(1).ParseChildren();
            // Ciphertext with the authentication tag still on its end; DecryptEntry splits the tag
            // off.
            byte[] encryptedContent = reader.GetChild(0).GetChild(1).ReadValueBytes();
            reader.GetChild(1).ParseChildren();
            if (reader.GetChild(1).GetChildCount() != 3)
            {
                throw new MailException(447, "No more data.");
            }
            // The first MAC element supplies only the HMAC algorithm OID, kept in macOid. macInfo
            // is then replaced by the second element, whose parameters hold the key derivation
            // settings that ComputeMac reads.
            AlgorithmIdentity macInfo = new AlgorithmIdentity();
            macInfo.Decode(reader.GetChild(1).GetChild(0).GetBuffer());
            string macOid = macInfo.AlgorithmOid.Oid;
            macInfo = new AlgorithmIdentity();
            macInfo.Decode(reader.GetChild(1).GetChild(1).GetBuffer());
            reader.GetChild(1).GetChild(2).ParseChildren();
            byte[] storedMac = reader.GetChild(1).GetChild(2).ReadValueBytes();
            // The MAC is computed over the raw encoded first element and checked before anything
            // is decrypted. A null MAC from an unsupported algorithm never equals the stored one
            // and counts as corruption.
            byte[] computedMac = ComputeMac(reader.GetChild(0).Buffer, macOid, macInfo);
            if (!CodecUtilities.BytesEqual(storedMac, computedMac))
            {
                throw new MailException("BCFKS KeyStore corrupted: MAC calculation failed.");
            }
            // The body key is derived under the label STORE_ENCRYPTION, so it differs from the
            // INTEGRITY_CHECK key used for the MAC even with the same salt and password.
            byte[] decrypted = DecryptEntry(encryptedContent, "STORE_ENCRYPTION", protection.Parameters);
            if (decrypted == null)
            {
                // A null from DecryptEntry means the tag check or the cipher setup failed.
                throw new MailException("Decrypted failed.");
            }
            reader = new BerCodec(decrypted);
            reader.ParseChildren();
            // version and the decoded strings are read to walk the structure; their values are not
            // used.
            int version = reader.GetChild(0).ReadInt32();
            CodecUtilities.DecodeUtf8Bytes(reader.GetChild(2).ReadValueBytes());
            CodecUtilities.DecodeUtf8Bytes(reader.GetChild(3).ReadValueBytes());
            // Each child of the fifth element is one entry; ParseChildren is run on it first
            // because ParseEntry indexes the entry's fields directly.
            reader.GetChild(4).ParseChildren();
            for (int i = 0; i < reader.GetChild(4).GetChildCount(); i++)
            {
                reader.GetChild(4).GetChild(i).ParseChildren();
                ParseEntry(reader.GetChild(4).GetChild(i));
            }
            // Holds the original input, not the decrypted body, and is set before the certificate
            // check, so it is kept even when that check throws.
            EncodedData = data;
            Certificate = Certificates.GetCount() == 0 ? null : new BcfksEntry((CertificateBlob)Certificates.GetItem(0));
            if (Certificate == null)
            {
                throw new MailException("error");
            }
            // Assumes the first key blob belongs to the first certificate; a store with
            // certificates but no private-key entry fails at GetItem(0).
            PrivateKey = new KeyContainer();
            KeyFormatter.ImportPem2(PrivateKey, (string)KeyBlobs.GetItem(0));
        }

        /// <summary>
        /// Reads the type, three text fields, the data and an optional sixth field; only the type
        /// and the data change state. Types 1 and 3 append one key blob and then each chain
        /// certificate, and type 0 appends one certificate. KeyBlobs and Certificates therefore
        /// share indexes only when each key entry carries a single certificate and no type-0 entry
        /// comes before one.
        /// </summary>
        private void ParseEntry(BerCodec entry)
        {
            int entryType = entry.GetChild(0).ReadInt32();
            CodecUtilities.DecodeUtf8TrimNull(entry.GetChild(1).ReadValueBytes());
            CodecUtilities.DecodeUtf8Bytes(entry.GetChild(2).ReadValueBytes());
            CodecUtilities.DecodeUtf8Bytes(entry.GetChild(3).ReadValueBytes());
            byte[] entryData = entry.GetChild(4).ReadValueBytes();
            // A sixth field is decoded only when present, and its text is not kept.
            if (entry.GetChildCount() == 6)
            {
                CodecUtilities.DecodeUtf8TrimNull(entry.GetChild(5).ReadValueBytes());
            }
            // Types 1 and 3 carry a private key plus its certificate chain; 2 and 4 carry a secret
            // key, which is decrypted to check it and then discarded.
            if (entryType == 1 || entryType == 3)
            {
                // The key entry data is a two-element sequence: the protected key, then a sequence
                // of certificates in chain order.
                BerCodec keyReader = new BerCodec(entryData);
                keyReader.ParseChildren();
                keyReader.GetChild(0).ParseChildren();
                ParsePrivateKey(keyReader.GetChild(0));
                keyReader.GetChild(1).ParseChildren();
                for (int i = 0; i < keyReader.GetChild(1).GetChildCount(); i++)
                {
                    CertificateBlob cert = new CertificateBlob();
                    cert.Decode(keyReader.GetChild(1).GetChild(i).GetBuffer());
                    Certificates.Add(cert);
                }
            }
            else if (entryType == EntryTypeCertificate)
            {
                CertificateBlob cert = new CertificateBlob();
                cert.Decode(entryData);
                Certificates.Add(cert);
            }
            else if (entryType == 2 || entryType == 4)
            {
                BerCodec secretReader = new BerCodec(entryData);
                secretReader.ParseChildren();
                ParseSecretKey(secretReader);
            }
            else
            {
                // A type outside 0 to 4 aborts the whole load, not just this entry.
                throw new MailException("BCFKS KeyStore unable to recover secret key: type not recognized");
            }
        }

        /// <summary>
        /// Uses the same protection check as private keys but derives its key under the
        /// SECRET_KEY_ENCRYPTION label; nothing is stored, so a secret-key entry adds no
        /// certificate or key blob.
        /// </summary>
        private void ParseSecretKey(BerCodec entry)
        {
            AlgorithmIdentity protection = new AlgorithmIdentity();
            protection.Decode(entry.GetChild(0).GetBuffer());
            if (!protection.AlgorithmOid.Oid.Equals("1.2.840.113549.1.5.13"))
            {
                throw new MailException("BCFKS KeyStore cannot recognize protection algorithm.");
            }
            byte[] encryptedKey = entry.GetChild(1).ReadValueBytes();
            BerCodec keyReader = new BerCodec(DecryptEntry(encryptedKey, "SECRET_KEY_ENCRYPTION", protection.Parameters));
            keyReader.ParseRecursive();
            keyReader.GetChild(0).ReadOidString();
            keyReader.GetChild(1).ReadValueBytes();
        }

        /// <summary>
        /// Decrypts under the PRIVATE_KEY_ENCRYPTION label, decodes the result as a key-info
        /// sequence, records its algorithm OID, and appends the re-encoded sequence to KeyBlobs as
        /// PEM text with the PRIVATE KEY label.
        /// </summary>
        private void ParsePrivateKey(BerCodec entry)
        {
            AlgorithmIdentity protection = new AlgorithmIdentity();
            protection.Decode(entry.GetChild(0).GetBuffer());
            if (!protection.AlgorithmOid.Oid.Equals("1.2.840.113549.1.5.13"))
            {
                throw new MailException("BCFKS KeyStore cannot recognize protection algorithm.");
            }
            byte[] encryptedKey = entry.GetChild(1).ReadValueBytes();
            byte[] decryptedKey = DecryptEntry(encryptedKey, "PRIVATE_KEY_ENCRYPTION", protection.Parameters);
            SignedInfoSequence keySequence = new SignedInfoSequence();
            keySequence.Decode(decryptedKey);
            // Overwritten for each key, so it holds the algorithm of the last key parsed.
            keyAlgorithmOid = keySequence.Name.AlgorithmOid.Oid;
            KeyBlobs.Add(CodecUtilities.DecodeLatin1Bytes(CodecUtilities.EncodePemLabeled(keySequence.Encode(), "PRIVATE KEY")));
        }

        /// <summary>
        /// The derivation parameters are a sequence of salt, iteration count, an optional key
        /// length and a PRF identifier. For example, (salt, 10000, 64, prf) gives keyLength 64,
        /// while (salt, 10000, prf) leaves it at 0.
        /// </summary>
        private byte[] ComputeMac(byte[] data, string macOid, AlgorithmIdentity macInfo)
        {
            byte[] salt = null;
            int iterations = 0;
            int keyLength = 0;
            AlgorithmIdentity prf = new AlgorithmIdentity();
            // Unlike an unsupported HMAC, an unrecognized derivation OID throws here instead of
            // returning null.
            if (!macInfo.AlgorithmOid.Oid.Equals("1.2.840.113549.1.5.12"))
            {
                throw new MailException("BCFKS KeyStore: unrecognized MAC PBKD.");
            }
            BerCodec parameterReader = new BerCodec(macInfo.Parameters.Encode());
            parameterReader.ParseRecursive();
            salt = parameterReader.GetChild(0).ReadValueBytes();
            iterations = parameterReader.GetChild(1).ReadInt32();
            if (parameterReader.GetChildCount() == 3)
            {
                prf.Decode(parameterReader.GetChild(2).GetBuffer());
            }
            else if (parameterReader.GetChildCount() == 4)
            {
                keyLength = parameterReader.GetChild(2).ReadInt32();
                prf.Decode(parameterReader.GetChild(3).GetBuffer());
            }
            // Any failure, including an unsupported HMAC, is swallowed and returns null, which the
            // caller treats as a MAC mismatch.
            try
            {
                if (!macOid.Equals("1.2.840.113549.2.11"))
                {
                    throw new MailException("HMAC algorithm \"" + macOid + "\" is not supported.");
                }
                System.Security.Cryptography.KeyedHashAlgorithm hmac = CryptoHelper.CreateKeyedHashAlgorithm("HMACSHA512");
                CryptoHelper.SetKeyedHashKey(hmac, DerivePasswordKey("INTEGRITY_CHECK", salt, iterations, keyLength, prf.AlgorithmOid.Oid));
                return hmac.ComputeHash(data);
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Parameters are read as a two-element sequence: a key-derivation identifier with its
        /// parameters, then a cipher identifier with nonce and tag length. The salt, count and PRF
        /// are read only when the derivation OID matches, and the nonce and tag length only when
        /// the cipher OID matches; the cipher is created as AES-CCM in either case.
        /// </summary>
        private byte[] DecryptEntry(byte[] data, string purpose, Asn1Encoder parameters)
        {
            byte[] salt = null;
            int iterations = 0;
            // The defaults, a 32-byte key and a 12-byte tag, apply when the parameters omit them.
            // The tag is taken from the last tagLength bytes of the data.
            int keyLength = 32;
            AlgorithmIdentity prf = new AlgorithmIdentity();
            byte[] nonce = null;
            int tagLength = 12;
            BerCodec parameterReader = new BerCodec(parameters.Encode());
            parameterReader.ParseRecursive();
            if (parameterReader.GetChild(0).GetChild(0).ReadOidString().Equals("1.2.840.113549.1.5.12"))
            {
                salt = parameterReader.GetChild(0).GetChild(1).GetChild(0).ReadValueBytes();
                iterations = parameterReader.GetChild(0).GetChild(1).GetChild(1).ReadInt32();
                // Three-element derivation parameters keep the default 32-byte key; four-element
                // ones supply the length in their third element.
                if (parameterReader.GetChild(0).GetChild(1).GetChildCount() == 3)
                {
                    prf.Decode(parameterReader.GetChild(0).GetChild(1).GetChild(2).GetBuffer());
                }
                else if (parameterReader.GetChild(0).GetChild(1).GetChildCount() == 4)
                {
                    keyLength = parameterReader.GetChild(0).GetChild(1).GetChild(2).ReadInt32();
                    prf.Decode(parameterReader.GetChild(0).GetChild(1).GetChild(3).GetBuffer());
                }
            }
            if (parameterReader.GetChild(1).GetChild(0).ReadOidString().Equals("2.16.840.1.101.3.4.1.47"))
            {
                nonce = parameterReader.GetChild(1).GetChild(1).GetChild(0).ReadValueBytes();
                // tagLength is in bytes, while SetTagSize takes bits, so a 16-byte tag becomes
                // 128.
                tagLength = parameterReader.GetChild(1).GetChild(1).GetChild(1).ReadInt32();
            }
            byte[] derivedKey = DerivePasswordKey(purpose, salt, iterations, keyLength, prf.AlgorithmOid.Oid);
            try
            {
                AuthenticatedCipherBase cipher = (AuthenticatedCipherBase)CryptoHelper.CreateSymmetricAlgorithm("AES-CCM");
                cipher.SetTagSize(8 * tagLength);
                byte[] tag = new byte[tagLength];
                // With 100 data bytes and a 12-byte tag, bytes 88 to 99 are copied as the tag and
                // only bytes 0 to 87 are decrypted; no associated data is passed.
                ArrayUtil.Copy(data, data.Length - tagLength, tag, 0, tag.Length);
                return cipher.CreateAeadDecryptor(derivedKey, nonce, null, tag).TransformFinalBlock(data, 0, data.Length - tagLength);
            }
            catch (Exception)
            {
            }
            // A failed decryption, such as a bad tag from a wrong password, returns null instead
            // of throwing.
            return null;
        }

        /// <summary>
        /// The PRF OID selects HMACSHA512 or HMACSHA3_512. That choice goes to
        /// CryptoHelper.ComputeMacWithBytes together with the combined password and label bytes,
        /// the salt, the iteration count and the requested length.
        /// </summary>
        private byte[] DerivePasswordKey(string purpose, byte[] salt, int iterations, int keyLength, string prfOid)
        {
            // The purpose label is appended to the password, so store, MAC, private-key and
            // secret-key keys differ even with the same salt.
            byte[] passwordBytes = GetBigEndianUnicodeBytes(storePassword);
            byte[] purposeBytes = GetBigEndianUnicodeBytes(purpose);
            // Password "pw" gives 6 bytes and STORE_ENCRYPTION, 16 characters, gives 34, so
            // combined is 40 bytes with the password first; an empty password leaves only the
            // label bytes.
            byte[] combined = new byte[passwordBytes.Length + purposeBytes.Length];
            ArrayUtil.Copy(passwordBytes, 0, combined, 0, passwordBytes.Length);
            ArrayUtil.Copy(purposeBytes, 0, combined, passwordBytes.Length, purposeBytes.Length);
            if (prfOid.Equals("1.2.840.113549.2.11"))
            {
                try
                {
                    return CryptoHelper.ComputeMacWithBytes(iterations, "HMACSHA512", combined, salt, keyLength);
                }
                catch (Exception)
                {
                }
            }
            else if (prfOid.Equals("2.16.840.1.101.3.4.2.16"))
            {
                try
                {
                    return CryptoHelper.ComputeMacWithBytes(iterations, "HMACSHA3_512", combined, salt, keyLength);
                }
                catch (Exception)
                {
                }
            }
            // An unrecognized PRF or a derivation error returns null, which then fails later at
            // key use.
            return null;
        }

        /// <summary>
        /// Each UTF-16 code unit is written as its high byte and then its low byte, so a surrogate
        /// pair passes through as two units.
        /// </summary>
        public static byte[] GetBigEndianUnicodeBytes(string text)
        {
            if (text.Length > 0)
            {
                // Adds one extra zero character as a terminator: "ab" becomes 00 61 00 62 00 00.
                // An empty string yields no bytes at all, not a lone terminator.
                byte[] bytes = new byte[(text.Length + 1) * 2];
                // The final two bytes are never written; they stay zero from array creation and
                // form the terminator.
                for (int i = 0; i != text.Length; i++)
                {
                    bytes[i * 2] = (byte)(text[i] >> 8);
                    bytes[i * 2 + 1] = (byte)text[i];
                }
                return bytes;
            }
            return new byte[0];
        }

        /// <summary>
        /// Certificates in entry order, with key-entry chains and lone certificate entries mixed
        /// together.
        /// </summary>
        public Support.ObjectList Certificates = new Support.ObjectList();
        /// <summary>
        /// PEM strings of decrypted private keys, one for each private-key entry, in entry order.
        /// </summary>
        public Support.ObjectList KeyBlobs = new Support.ObjectList();
        public byte[] EncodedData = EmptyBytes.Value;
        /// <summary>
        /// Set by Load and read by every call to DerivePasswordKey.
        /// </summary>
        private string storePassword = "";
        /// <summary>
        /// Algorithm OID of the most recently parsed private key.
        /// </summary>
        private string keyAlgorithmOid = "";
    }
}
