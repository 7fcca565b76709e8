/*
 * Converts key material held in a KeyContainer to and from several text and binary layouts: SSH
 * public key blobs (one-line and PEM), SSH2 encrypted private keys, OpenSSH private keys, PuTTY
 * PPK files, JWK JSON, PEM and PKCS#8. The exporters build a length-prefixed blob with
 * PacketBuffer and wrap it through CodecUtilities. The importers read the same layouts back field
 * by field, in the order they were written, and fill RsaParameters, DsaParameters or EcKey. They
 * also set KeyAlgorithm (1 RSA, 2 DSA, 3 ECDSA, 4 EdDSA), which every other method here switches
 * on. ImportParsedKey is the common sink for keys that were already parsed into a StoredKey, and
 * ImportPem2 feeds it. Decoding failures surface as MailException, usually with code 271 or 280.
 */
using System;
using System.Collections;
using System.Security;
using Support;
using System.Globalization;


namespace Asn1Codec {
    internal partial class KeyFormatter {

        /// <summary>
        /// Builds the SSH wire-format public key blob for keydata and returns it either as a PEM
        /// block or as a single "type base64 [comment]" line. Only algorithm 1 or 2, algorithm 3
        /// with curve 0–2, or algorithm 4 with curve 3–4 is accepted; any other combination throws
        /// MailException 288 before any output is produced.
        /// </summary>
        public static string ToSshPublicKey ( KeyContainer keydata, bool ssh2priv,  int lineLength, string comment )
        {
            // The comment is normalised to "" so that the comment.Length test and the PEM header
            // call below never see null.
            if (comment == null)
                comment = "";			// Comment is optional

            // The same blob feeds both output formats: the key type name comes first, followed by
            // the algorithm's components.
            PacketBuffer string_builder = new PacketBuffer();

            // format key data
            if (keydata.KeyAlgorithm == 1)
            {
                // The RSA order is type, exponent, modulus, which is the order in which
                // ImportSshPublicKeyBlob reads Exponent and then Modulus back.
                string_builder.WriteString ( RsaKeyType );
                string_builder.WriteBuffer ( keydata.RsaParameters.Exponent );
                string_builder.WriteBuffer ( keydata.RsaParameters.Modulus );
            }
            else if (keydata.KeyAlgorithm == 2)
            {
                // The DSA order P, Q, G, Y matches the order of reads in ImportSshPublicKeyBlob.
                string_builder.WriteString ( DsaKeyType );
                string_builder.WriteBuffer ( keydata.DsaParameters.P );
                string_builder.WriteBuffer ( keydata.DsaParameters.Q );
                string_builder.WriteBuffer ( keydata.DsaParameters.G );
                string_builder.WriteBuffer ( keydata.DsaParameters.Y );
            }
            else if (keydata.KeyAlgorithm == 3)
            {
                // Curve ids 0, 1 and 2 select the three ECDSA type names. Any other id throws
                // here, which guarantees that the one-line prefix chosen further down is always
                // set for algorithm 3.
                if (keydata.EcKey.GetCurve () == 0)
                    string_builder.WriteString ( EcdsaP256KeyType );
                else if (keydata.EcKey.GetCurve () == 1)
                    string_builder.WriteString ( EcdsaP384KeyType );
                else if (keydata.EcKey.GetCurve () == 2)
                    string_builder.WriteString ( EcdsaP521KeyType );
                else
                    throw new MailException ( 288, "Unsupported key algorithm" );

                // After the type comes the curve name and then the point, the same sequence
                // ImportSshPublicKeyBlob reads back through CurveHelper.GetCurveId and
                // SetPublicKey.
                string_builder.WriteString ( CurveHelper.GetCurveName ( keydata.EcKey.GetCurve () ) );
                // A separate EcKeyData is given the same curve id before GetFieldSize is called on
                // it, so both coordinates go through PadToLength with that curve's field size.
                EcKeyData point = new EcKeyData ( );
                point.CurveId = keydata.EcKey.GetCurve ( );
                point.X = EcKeyData.PadToLength(keydata.EcKey.X, point.GetFieldSize());
                point.Y = EcKeyData.PadToLength(keydata.EcKey.Y, point.GetFieldSize());
                // The result of EncodePoint(false) is written as a single buffer after the curve
                // name.
                string_builder.WriteBuffer ( point.EncodePoint ( false ) );
            }
            else if  (keydata.KeyAlgorithm == 4)
            {
                // Curve 3 selects the Ed25519 type name and curve 4 the Ed448 one. Other ids throw
                // 288 here, so the prefix chosen later for algorithm 4 is also always set.
                if ( keydata.EcKey.GetCurve() == 3)
                    string_builder.WriteString ( Ed25519KeyType );
                else if ( keydata.EcKey.GetCurve() == 4)
                    string_builder.WriteString ( Ed448KeyType );
                else
                    throw new MailException ( 288, "Invalid EdDSA algorithm.");

                // For EdDSA the blob holds only the type name and the raw PublicKey bytes, with no
                // curve name.
                string_builder.WriteBuffer ( keydata.EcKey.PublicKey ) ;
            }
            else
                throw new MailException ( 288, "Unsupported key algorithm" );

            // The PEM branch uses the label "SSH2 PUBLIC KEY" and passes the caller's lineLength
            // and comment to EncodePemFormatted. The resulting bytes are turned back into a string
            // as Latin-1.
            if ( ssh2priv == true )
                return CodecUtilities.DecodeLatin1Bytes ( CodecUtilities.EncodePemFormatted ( string_builder.ToArray () , "SSH2 PUBLIC KEY", 4, lineLength, comment ) );
            else  {		// IETF format

                // This branch assembles the one-line form "<type> <base64 blob>" with an optional
                // " comment" on the end.
                string outstr = "";

                // Every algorithm and curve combination that reaches this point has already passed
                // the checks above, so one of these prefixes is always assigned.
                if ( keydata.KeyAlgorithm == 1 )
                    outstr = "ssh-rsa ";
                else if ( keydata.KeyAlgorithm == 2 )
                    outstr = "ssh-dss ";
                else if ( keydata.KeyAlgorithm == 3 )
                {
                    if ( keydata.EcKey.GetCurve () == 0 )
                        outstr = "ecdsa-sha2-nistp256 ";
                    else if ( keydata.EcKey.GetCurve () == 1 )
                        outstr = "ecdsa-sha2-nistp384 ";
                    else if ( keydata.EcKey.GetCurve () == 2 )
                        outstr = "ecdsa-sha2-nistp521 ";
                }
                else if ( keydata.KeyAlgorithm == 4)
                {
                    if ( keydata.EcKey.GetCurve() == 3)
                        outstr = "ssh-ed25519 ";
                    else if ( keydata.EcKey.GetCurve() == 4)
                        outstr = "ssh-ed448 ";
                }

                // The CRLF breaks inserted by EncodeBase64Wrapped are removed so the blob stays
                // one unbroken token, which lets ImportSshPublicKeyLine split the line on spaces.
                outstr += CodecUtilities.DecodeUtf8Bytes ( CodecUtilities.EncodeBase64Wrapped ( string_builder.ToArray () ) ).Replace("\r\n", "");

                // The space and comment are appended only when the comment is non-empty, so a key
                // without a comment has no trailing space.
                if (comment.Length > 0)
                    outstr += " " + comment;

                return outstr;
            }
        }

        /// <summary>
        /// Serialises the private key into a length-prefixed structure and wraps it in an outer
        /// header that names the key type and cipher. The outer structure is encrypted with
        /// "3des-cbc" when certStorePassword is non-empty, and the result is returned as PEM
        /// labelled "SSH2 ENCRYPTED PRIVATE KEY". Only algorithms 1–3 are supported; anything else
        /// throws 288.
        /// </summary>
        public static string ToSsh2EncryptedPrivateKey ( KeyContainer keydata,  int lineLength, string comment,  string certStorePassword )
        {
            if ( comment == null )
        		comment = "";

            // The first Int32 is a placeholder. Once all fields are written, SetInt32At(0,
            // GetLength()) replaces it with the buffer's length, and ImportSsh2EncryptedPrivate
            // reads past that word before the key fields.
            PacketBuffer derbuf = new PacketBuffer ( );
            derbuf.WriteInt32(0);

            // serialize the pkcs1 key data
            if (keydata.KeyAlgorithm == 1)
            {
            	// Each integer is written as its size in bits followed by its raw bytes; for
            	// example, a 3-byte exponent gets 24 and a 256-byte modulus gets 2048. The order
            	// e, d, n, InverseQ, Q, P is exactly the order ImportSsh2EncryptedPrivate reads
            	// back.
            	derbuf.WriteInt32(8*keydata.RsaParameters.Exponent.Length);
            	derbuf.WriteBytes ( keydata.RsaParameters.Exponent );
                derbuf.WriteInt32(8*keydata.RsaParameters.D.Length);
            	derbuf.WriteBytes ( keydata.RsaParameters.D );
                derbuf.WriteInt32(8*keydata.RsaParameters.Modulus.Length);
            	derbuf.WriteBytes ( keydata.RsaParameters.Modulus );
                derbuf.WriteInt32(8*keydata.RsaParameters.InverseQ.Length);
            	derbuf.WriteBytes ( keydata.RsaParameters.InverseQ );
                derbuf.WriteInt32(8*keydata.RsaParameters.Q.Length);
            	derbuf.WriteBytes ( keydata.RsaParameters.Q );
                derbuf.WriteInt32(8*keydata.RsaParameters.P.Length);
            	derbuf.WriteBytes ( keydata.RsaParameters.P );
            }
            else if ( keydata.KeyAlgorithm == 2 )
            {
            	// DSA keys start with an extra 0 word, which the reader skips with its second
            	// ReadInt32 without checking. The components then follow in the order P, G, Q, Y,
            	// X.
            	derbuf.WriteInt32(0);
                derbuf.WriteInt32(8*keydata.DsaParameters.P.Length);
            	derbuf.WriteBytes ( keydata.DsaParameters.P );
                derbuf.WriteInt32(8*keydata.DsaParameters.G.Length);
            	derbuf.WriteBytes ( keydata.DsaParameters.G );
                derbuf.WriteInt32(8*keydata.DsaParameters.Q.Length);
            	derbuf.WriteBytes ( keydata.DsaParameters.Q );
                derbuf.WriteInt32(8*keydata.DsaParameters.Y.Length);
            	derbuf.WriteBytes ( keydata.DsaParameters.Y );
                derbuf.WriteInt32(8*keydata.DsaParameters.X.Length);
            	derbuf.WriteBytes ( keydata.DsaParameters.X );
            }
            else if ( keydata.KeyAlgorithm == 3 )
            {
                // EC keys write a leading 1 word, the curve name and the private scalar only. No
                // public point is stored, so the importer recomputes it with ComputePublicKey.
                derbuf.WriteInt32(1);
                derbuf.WriteString(CurveHelper.GetCurveName(keydata.EcKey.CurveId));
                derbuf.WriteInt32(8*keydata.EcKey.PrivateKey.Length);
                derbuf.WriteBytes ( keydata.EcKey.PrivateKey );
            }
            else
        	    throw new MailException(288, "Unsupported key algorithm");

			// figure out the length of the pkcs1 data
			derbuf.SetInt32At(0, derbuf.GetLength());

            // finish the builder, pass data through an encryption algorithm
            PacketBuffer derbuf2 = new PacketBuffer();
            // The algorithm name goes into the outer header. ImportSsh2EncryptedPrivate recognises
            // it by the prefixes "if-modn{sign{rsa", "dl-modp{sign{dsa" and "ec-modp", so these
            // strings must keep those beginnings.
            string algname = "";
            switch(keydata.KeyAlgorithm)
            {
                case 1:
                    algname = "if-modn{sign{rsa-pkcs1-sha1},encrypt{rsa-pkcs1v2-oaep}}";
                    break;
                case 2:
                    algname = "dl-modp{sign{dsa-nist-sha1},dh{plain}}";
                    break;
                case 3:
                    algname = "ec-modp";
                    break;
            }
            // An empty password gives the cipher name "none", and the serialised key is then
            // stored without encryption. certStorePassword must not be null because its Length is
            // read here and again below.
            string encryptalgname = certStorePassword.Length>0 ? "3des-cbc" : "none";

            // The outer header is a fixed magic number, which the importer compares exactly,
            // followed by a placeholder at offset 4 that SetInt32At(4, ...) later overwrites with
            // the finished length.
            derbuf2.WriteInt32(1064303083);
            derbuf2.WriteInt32(0);
            derbuf2.WriteString(algname);
            derbuf2.WriteString(encryptalgname);

            // This holds the plaintext key serialisation; it is replaced by ciphertext only when a
            // password is set.
            byte[] wrapping_key = derbuf.ToArray();

            // The call passes no salt or IV (null and 0) together with true. The importer's
            // DecryptPem call likewise passes null and true with the cipher name it reads from
            // this header.
            if (certStorePassword.Length>0)
            wrapping_key = EncryptPemWithAlgorithm(wrapping_key, certStorePassword, encryptalgname, null, true, null, 0, null);

            // The key block, encrypted or not, goes in as one length-prefixed buffer after the two
            // names, and ImportSsh2EncryptedPrivate takes it back with ReadLengthPrefixedBytes.
            derbuf2.WriteBuffer(wrapping_key);

			// fix up the total length
			derbuf2.SetInt32At(4, derbuf2.GetLength());

            // return the PEM'ified key
            return CodecUtilities.DecodeLatin1Bytes(CodecUtilities.EncodePemFormatted(derbuf2.ToArray(), "SSH2 ENCRYPTED PRIVATE KEY",
            		4, lineLength, comment));
        }

        public static string ToOpenSshPrivateKey (KeyContainer key, string password, string comment)
        {
            return CodecUtilities.DecodeLatin1Bytes ( CodecUtilities.EncodePemLabeled ( CertificateStore.EncodeKey ( ToDotNetKey ( key, "" ), password, comment ), "OPENSSH PRIVATE KEY" ) );
        }

        /// <summary>
        /// stringFormat is compared case-sensitively: "PKCS8" goes to ExportPkcs8Pem for any
        /// algorithm, "PKCS1" is allowed only for RSA (1) and DSA (2), and any other value throws.
        /// </summary>
        public static string ExportFormattedKey(KeyContainer keydata, string stringFormat) {
            if (stringFormat.Equals("PKCS8"))
                return ExportPkcs8Pem(keydata);
            else if (stringFormat.Equals("PKCS1")) {
                switch (keydata.KeyAlgorithm) {
                case 1:
                    return ExportRsaPem(keydata.RsaParameters);
                case 2:
                    return ExportDsaPem(keydata.DsaParameters);
                default:
                    throw new MailException("Cannot export to PKCS1.");
                }
            } else
                throw new MailException("Unknown format.");
        }

        /// <summary>
        /// Copies an already-parsed StoredKey into obj, with the subtype chosen by
        /// der.GetKeyType(). obj.Reset() runs first, so nothing from a previous key survives and
        /// any component that is null in der keeps its reset value.
        /// </summary>
        public static void ImportParsedKey(KeyContainer obj, StoredKey der) {
            obj.Reset();

            if (der.GetKeyType() == 1) {
                // The component names map as Prime1→P, Prime2→Q, Exponent1→DP, Exponent2→DQ,
                // Coefficient→InverseQ and PrivateExponent→D.
                RsaKey seq = (RsaKey)der;
                obj.KeyAlgorithm = 1;
                if (seq.PublicExponent != null) {
                    obj.RsaParameters.Exponent = seq.PublicExponent.ToByteArray();
                }
                if (seq.Modulus != null) {
                    obj.RsaParameters.Modulus = seq.Modulus.ToByteArray();
                }
                if (seq.Prime1 != null) {
                    obj.RsaParameters.P = seq.Prime1.ToByteArray();
                }
                if (seq.Prime2 != null) {
                    obj.RsaParameters.Q = seq.Prime2.ToByteArray();
                }
                if (seq.Exponent1 != null) {
                    obj.RsaParameters.DP = seq.Exponent1.ToByteArray();
                }
                if (seq.Exponent2 != null) {
                    obj.RsaParameters.DQ = seq.Exponent2.ToByteArray();
                }
                if (seq.Coefficient != null) {
                    obj.RsaParameters.InverseQ = seq.Coefficient.ToByteArray();
                }
                if (seq.PrivateExponent != null) {
                    obj.RsaParameters.D = seq.PrivateExponent.ToByteArray();
                }
            }
            else if (der.GetKeyType() == 2) {
                DsaKey dsa = (DsaKey)der;
                obj.KeyAlgorithm = 2;
                if (dsa.P != null) {
                    obj.DsaParameters.P = dsa.P.ToByteArray();
                }
                if (dsa.Q != null) {
                    obj.DsaParameters.Q = dsa.Q.ToByteArray();
                }
                if (dsa.G != null) {
                    obj.DsaParameters.G = dsa.G.ToByteArray();
                }
                if (dsa.Y != null) {
                    obj.DsaParameters.Y = dsa.Y.ToByteArray();
                }
                if (dsa.X != null) {
                    obj.DsaParameters.X = dsa.X.ToByteArray();
                }
            }
            else if (der.GetKeyType() == 3)
            {
                // ecpk is the same object as der, so its GetKeyType() is 3 in this branch. CurveId
                // is assigned before any PadToLength call because the padding length comes from
                // obj.EcKey.GetFieldSize().
                CurveHelper ecpk = (CurveHelper)der;
                obj.KeyAlgorithm = ecpk.GetKeyType();
                obj.EcKey.CurveId = ecpk.Curve;
                if (ecpk.X != null) {
                    // X, Y and the private value D each pass through PadToLength with the field
                    // size of the curve set just above.
                    obj.EcKey.X = EcKeyData.PadToLength(ecpk.X.ToByteArray(), obj.EcKey.GetFieldSize());
                }
                if (ecpk.Y != null) {
                    obj.EcKey.Y = EcKeyData.PadToLength(ecpk.Y.ToByteArray(), obj.EcKey.GetFieldSize());
                }
                if (ecpk.D != null) {
                    obj.EcKey.PrivateKey = EcKeyData.PadToLength(ecpk.D.ToByteArray(), obj.EcKey.GetFieldSize());
                }
            }
            else if (der.GetKeyType() == 4)
            {
                // EdDSA keys
                EdKey edKey = (EdKey)der;
                // As in the EC branch, KeyAlgorithm comes from the same object and is therefore 4.
                // EdDSA public and private bytes are copied as they are, without any padding.
                obj.KeyAlgorithm = edKey.GetKeyType();
                obj.EcKey.CurveId = edKey.Curve;
                if (edKey.GetPublicKey() != null) {
                    obj.EcKey.PublicKey = edKey.PublicKey;
                }
                if (edKey.GetPrivateKey() != null) {
                    obj.EcKey.PrivateKey = edKey.PrivateKey;
                }
            }
        }
        
        /// <summary>
        /// Reads a PuTTY PPK text into keydata. The file is split into headers and sections, an
        /// Argon2 key is derived for encrypted version-3 files, and the Private section is
        /// decrypted. The key type and public components are then read from the Public section and
        /// the secret components from the decrypted Private section.
        /// </summary>
        public static void ImportPuttyKey ( KeyContainer keydata, string pszPPKData, string password )
        {
            Hashtable headers = new Hashtable();
            Hashtable sections = new Hashtable();

            // IsPuttyKeyFile fills headers and sections as it parses; a false result means the
            // text was not recognised and produces error 271.
            if ( !IsPuttyKeyFile ( pszPPKData, headers, sections ) )
                throw new MailException ( 271, "Cannot open certificate store: PPK encoding method is unknown." );

            string strEncryption = ( string ) SystemUtil.GetDictionaryValue ( headers, "Encryption" );
            string strPublic = ( string ) SystemUtil.GetDictionaryValue ( sections, "Public" );
            string strPrivate = ( string ) SystemUtil.GetDictionaryValue ( sections, "Private" );

            byte[] argon2idKey = null;
            // Argon2 is used only when the "PuTTY-User-Key-File-3" header is present and
            // Encryption is "aes256-cbc". In every other case argon2idKey stays null and only the
            // password and encryption name reach DecryptOpenSshPrivateKey.
            if (headers.ContainsKey("PuTTY-User-Key-File-3") && CodecUtilities.EqualsIgnoreCase(strEncryption, "aes256-cbc")) {
                // Any failure while configuring or running Argon2, such as Int32.Parse rejecting a
                // non-numeric Argon2-Memory value, is reported as error 280 with
                // DecodeErrorMessage.
                try {
                    Argon2Hasher argon2 = new Argon2Hasher();
                    argon2.SetVariantByName((string) SystemUtil.GetDictionaryValue(headers, "Key-Derivation"));
                    argon2.SetMemoryCost(Int32.Parse((string) SystemUtil.GetDictionaryValue(headers, "Argon2-Memory")));
                    argon2.SetPasses(Int32.Parse((string) SystemUtil.GetDictionaryValue(headers, "Argon2-Passes")));
                    argon2.SetParallelism(Int32.Parse((string) SystemUtil.GetDictionaryValue(headers, "Argon2-Parallelism")));
                    argon2.SetSalt(CodecUtilities.DecodeLatin1ToBytes((string) SystemUtil.GetDictionaryValue(headers, "Argon2-Salt")));

                    // The password is hashed as its UTF-8 bytes, and the salt is the Latin-1 bytes
                    // of the Argon2-Salt header.
                    byte[] encoded_password = CodecUtilities.EncodeUtf8Bytes(password);

                    argon2idKey = argon2.Hash(encoded_password, 0, encoded_password.Length);

                } catch (Exception) {
                    throw new MailException(280, DecodeErrorMessage);
                }              
            }


            // Both sections go through EnsureSignedPrefix on their UTF-8 bytes. Only the private
            // section is then passed through DecryptOpenSshPrivateKey.
            PacketBuffer privateBlock = new PacketBuffer ( DecryptOpenSshPrivateKey ( EnsureSignedPrefix ( CodecUtilities.EncodeUtf8Bytes ( strPrivate ) ), argon2idKey, password, strEncryption ) );
            PacketBuffer publicBlock = new PacketBuffer ( EnsureSignedPrefix ( CodecUtilities.EncodeUtf8Bytes ( strPublic ) ) );
            string keyType = "";

            // The first string in the public block is the key type. If it cannot be read, the
            // error is rethrown as 271 with the original exception attached as the inner cause.
            try {
                keyType = publicBlock.ReadDefaultString ();
            }
            catch ( MailException e ) {
                string msg = "Cannot open certificate store: Unknown key structure. Please verify that the PEM data is correctly encoded.";
                throw new MailException(e, 271, msg);
            }

            // For RSA the public block supplies e and n, and the private block supplies d, p, q
            // and InverseQ in that order. DP and DQ are not set by this path.
            if ( CodecUtilities.EqualsIgnoreCase ( keyType, RsaKeyType ) ) {
            	keydata.KeyAlgorithm = 1;

                try {
            	keydata.RsaParameters.Exponent = publicBlock.ReadLengthPrefixedBytes();
            	keydata.RsaParameters.Modulus = publicBlock.ReadLengthPrefixedBytes();
            	keydata.RsaParameters.D = privateBlock.ReadLengthPrefixedBytes();
            	keydata.RsaParameters.P = privateBlock.ReadLengthPrefixedBytes();
            	keydata.RsaParameters.Q = privateBlock.ReadLengthPrefixedBytes();
            	keydata.RsaParameters.InverseQ = privateBlock.ReadLengthPrefixedBytes();
                } catch (Exception) {
	                    throw new MailException(280, DecodeErrorMessage);
                }
            } else if ( CodecUtilities.EqualsIgnoreCase ( keyType, DsaKeyType ) ) {
            	// For DSA the public block supplies P, Q, G and Y, and the private block supplies
            	// only X.
            	keydata.KeyAlgorithm = 2;

                try
                {
            	keydata.DsaParameters.P = publicBlock.ReadLengthPrefixedBytes();
            	keydata.DsaParameters.Q = publicBlock.ReadLengthPrefixedBytes();
            	keydata.DsaParameters.G = publicBlock.ReadLengthPrefixedBytes();
            	keydata.DsaParameters.Y = publicBlock.ReadLengthPrefixedBytes();
            	keydata.DsaParameters.X = privateBlock.ReadLengthPrefixedBytes();
                } catch (Exception) {
	                    throw new MailException(280, DecodeErrorMessage);
                }
            } else if (CodecUtilities.EqualsIgnoreCase(keyType, Ed25519KeyType) || CodecUtilities.EqualsIgnoreCase(keyType, Ed448KeyType)) {
                // For EdDSA the private value is read before the public one. CurveId becomes 3 for
                // Ed25519 and 4 otherwise, since Ed448 is the only other name that reaches this
                // branch.
                keydata.KeyAlgorithm = 4;
                byte[] privKey, publicKey;

                try {
                    privKey = privateBlock.ReadLengthPrefixedBytes();
                    publicKey = publicBlock.ReadLengthPrefixedBytes();
                } catch (Exception) {
                    throw new MailException(280, DecodeErrorMessage);
                }

                keydata.EcKey.CurveId = ( CodecUtilities.EqualsIgnoreCase ( keyType, Ed25519KeyType )) ? 3 : 4;
                keydata.EcKey.PublicKey = publicKey;
                keydata.EcKey.PrivateKey = privKey;
            } else if ( CodecUtilities.EqualsIgnoreCase ( keyType, EcdsaP256KeyType ) 
            || CodecUtilities.EqualsIgnoreCase ( keyType, EcdsaP384KeyType ) 
            || CodecUtilities.EqualsIgnoreCase ( keyType, EcdsaP521KeyType ) ) {
                // For ECDSA the public block holds the curve name followed by the point, and the
                // private block holds the scalar. The scalar is stored as read, without
                // PadToLength.
                keydata.KeyAlgorithm = 3;

                try {
                    keydata.EcKey.CurveId =  CurveHelper.GetCurveId ( publicBlock.ReadDefaultString() );
                    keydata.EcKey.SetPublicKey(publicBlock.ReadLengthPrefixedBytes());
                    keydata.EcKey.PrivateKey = privateBlock.ReadLengthPrefixedBytes ( );
                } catch (Exception) {
                    throw new MailException(280, DecodeErrorMessage);
                }
            } else {
                throw new MailException ( 271, "Cannot open certificate store: Unrecognized SSH public key algorithm." );
            }
        }

        /// <summary>
        /// Parses a JWK JSON object into key. "kty" chooses the algorithm, each top-level member
        /// then fills the matching field for that algorithm, and every member is also recorded in
        /// key.Attributes. The key is not reset first, so any field without a corresponding member
        /// keeps its previous value.
        /// </summary>
        public static void  ImportJwk ( KeyContainer key, string json )
        {
            // The parser is configured with string mode 1, offset tracking and DOM building before
            // the whole text is fed in one FeedText call, because the member walk below selects
            // nodes by path.
            JsonDomParser parser = new JsonDomParser ( null, new object ( ) );
            parser.SetStringMode ( 1 );
            parser.SetTrackOffsets ( true );
            parser.SetBuildDom ( true );
            parser.FeedText ( json );

            // "/json/kty" must exist and is matched case-sensitively: "RSA"→1, "EC"→3, "OKP"→4.
            // Any other value, or a missing kty, throws 271.
            if ( parser.TrySelectNode ( "/json/kty" ) ) {
                string kty = parser.GetSelectedRawValue ();
                if ( kty.Equals ( "RSA" ) )
                    key.KeyAlgorithm = 1;
                else if ( kty.Equals ( "EC" ) )
                    key.KeyAlgorithm = 3;
                else if ( kty.Equals ( "OKP" ) )
                    key.KeyAlgorithm = 4;
                else
                    throw new MailException ( 271, "Unsupported 'kty'.");
            } else
                    throw new MailException ( 271, "No 'kty' found.");

            // Selecting "/json/" gives the root's member nodes. Each member is then re-selected by
            // "/json/" plus its name so its raw value can be read.
            parser.ValidatePath ( "/json/" );
            ObjectList nodes = parser.GetSelectedLocation ();
            for ( int i = 0 ; i < nodes.GetCount () ; i++)
            {
                string name = ( ( PathNode )( nodes.GetItem( i ) ) ).GetName ();

                parser.ValidatePath ( "/json/" + name );
                string value = parser.GetSelectedRawValue();

                // If it's a ECC key, populate data
                if ( key.KeyAlgorithm == 3 ) 
                {
                    // EC curve names map to ids 0, 1, 2 and 10. ToSshPublicKey accepts only 0–2,
                    // so a secp256k1 key (id 10) cannot later be exported as an SSH line.
                    if ( name.Equals ( "crv" ) ) {
                        if ( value.Equals ( "P-256" ) )
                            key.EcKey.CurveId = 0; // same as prime256v1
                        else if ( value.Equals ( "P-384" ) )
                            key.EcKey.CurveId = 1; // same as secp384r1
                        else if ( value.Equals ( "P-521" ) )
                            key.EcKey.CurveId = 2;  // same as secp521r1
                        else if ( value.Equals ( "secp256k1" ) )
                            key.EcKey.CurveId = 10;
                        else 
                            throw new MailException ( 271, "Unsupported 'crv' value.");
                    } else if ( name.Equals ( "x" ) ) {
                        // x, y and d are stored as the UTF-8 bytes of the member's raw text; this
                        // method performs no other decoding.
                        key.EcKey.X = CodecUtilities.EncodeUtf8ToBytes ( value );
                    } else if ( name.Equals ( "y" ) ) {
                        key.EcKey.Y = CodecUtilities.EncodeUtf8ToBytes ( value );
                    } else if ( name.Equals ( "d" ) ) {
                        key.EcKey.PrivateKey = CodecUtilities.EncodeUtf8ToBytes ( value );
                    }
                }
                // For RSA every member's value is converted, but only the eight listed names are
                // stored. Because each field is assigned independently, the order of members in
                // the JSON does not matter.
                if ( key.KeyAlgorithm == 1 ) 
                {
                    byte[] bi = CodecUtilities.EncodeUtf8ToBytes ( value );
                    if ( name.Equals ( "n" ) )
                        key.RsaParameters.Modulus = bi;
                    else if ( name.Equals ( "e" ) )
                        key.RsaParameters.Exponent = bi;
                    else if ( name.Equals ( "d" ) )
                        key.RsaParameters.D = bi;
                    else if ( name.Equals ( "p" ) )
                        key.RsaParameters.P = bi;
                    else if ( name.Equals ( "q" ) )
                        key.RsaParameters.Q = bi;
                    else if ( name.Equals ( "dp" ) )
                        key.RsaParameters.DP = bi;
                    else if ( name.Equals ( "dq" ) )
                        key.RsaParameters.DQ = bi;
                    else if ( name.Equals ( "qi" ) )
                        key.RsaParameters.InverseQ = bi;
                }
                // OKP curve names map to Ed25519→3, Ed448→4, X25519→5 and X448→6, and any other
                // name throws 271.
                if ( key.KeyAlgorithm == 4 ) 
                {
                    if ( name.Equals ( "crv" ) ) {
                        if ( value.Equals ( "Ed25519" ) )
                            key.EcKey.CurveId = 3;
                        else if ( value.Equals ( "Ed448" ) )
                            key.EcKey.CurveId = 4;
                        else if ( value.Equals ( "X25519" ) )
                            key.EcKey.CurveId = 5 ; // curve25519
                        else if ( value.Equals ( "X448" ) )
                            key.EcKey.CurveId = 6 ;
                        else 
                            throw new MailException ( 271, "Unsupported 'crv' value.");
                    } else if ( name.Equals ( "x" ) ) {
                        key.EcKey.PublicKey = CodecUtilities.EncodeUtf8ToBytes ( value );
                    } else if ( name.Equals ( "d" ) ) {
                        key.EcKey.PrivateKey = CodecUtilities.EncodeUtf8ToBytes ( value );
                    }
                }

                // Every member, recognised or not and including "kty", is copied into Attributes
                // under "JWK_" + depth + "_" + name. For example, if GetCurrentDepth returns 2,
                // "kty" is stored as "JWK_2_kty".
                SystemUtil.SetDictionaryValue ( key.Attributes, "JWK_" + parser.GetCurrentDepth () + "_" + name, value );
            }
            // The required members are checked only after the loop: RSA needs n and e, and EC
            // needs x and y. OKP keys have no such check.
            if ( key.KeyAlgorithm == 1 ) {
                if ( key.RsaParameters.Modulus == null || key.RsaParameters.Exponent == null )
                    throw new MailException ( 271, "RSA's 'n' and/or 'e' header is missing.");
            }
            if ( key.KeyAlgorithm == 3 ) {
                if ( key.EcKey.X == null || key.EcKey.Y == null )
                    throw new MailException ( 271, "ECDSA's 'x' and/or 'y' header is missing.");
            }
        }
        
        /// <summary>
        /// Any text containing "PRIVATE KEY" anywhere goes to the PEM private-key loader and
        /// everything else to the SSH loader. Both produce a StoredKey, which ImportParsedKey
        /// copies into key after resetting it.
        /// </summary>
        public static void ImportPem2 ( KeyContainer key, string pem )
        {
            StoredKey parsed = null;

            if ( pem.Contains ( "PRIVATE KEY" ) )
                parsed = LoadKeyFromPemString ( pem );
            else
                parsed = LoadKeyFromSshString ( pem );

            ImportParsedKey ( key, parsed );
        }
        

        
        /// <summary>
        /// Reads a PKCS#8 private key from DER bytes, optionally decrypting it first with a
        /// password-based scheme identified by OID. The algorithm OID found in the plaintext then
        /// selects the loader that fills key.
        /// </summary>
        public static void DecodePkcs8Private (KeyContainer key, byte[] data, bool convert, bool encrypted, string password )
        {
            BerCodec root = null;
            try {
                // When convert is true, the input passes through EnsureSignedPrefix before any DER
                // parsing.
                if (convert)
                    data = EnsureSignedPrefix(data);

                if ( encrypted )
                {
                    // In the encrypted layout, root child 0 is a sequence: its element 1 holds the
                    // encrypted bytes and its element 0 is the algorithm identifier whose OID is
                    // read next.
                    root = new BerCodec( data );
                    data = root.ReadChildReaderAt ( 0 ).ReadBytesAt ( 1 );
                    string pbesOid = root.ReadChildReaderAt ( 0 ).ReadChildReaderAt ( 0 ).ReadOidString ( );
                    BerCodec kdfParams = null;
                    string cipher = "";
                    byte[] iv = null;
                    byte[] salt = null;
                    int iterations = 0;
                    string hashName = "";
                    // For this OID the parameters at child0.child0.child1 are split in two.
                    // Element 0 holds the KDF OID and its parameters, and element 1 holds the
                    // cipher OID and its IV.
                    if ( pbesOid.Equals ( "1.2.840.113549.1.5.13" ) )
                    {
                        string kdfOid = root.ReadChildReaderAt ( 0 ).ReadChildReaderAt ( 0 ).ReadChildReaderAt ( 1 ).ReadChildReaderAt ( 0 ).ReadOidString ( );
                        kdfParams = root.ReadChildReaderAt ( 0 ).ReadChildReaderAt ( 0 ).ReadChildReaderAt ( 1 ).ReadChildReaderAt ( 0 ).ReadChildReaderAt ( 1 );
                        salt = kdfParams.ReadValueBytes();
                        // The hash defaults to hmacsha1. An optional third KDF element carrying
                        // OID 1.2.840.113549.2.9 switches it to hmacsha256, and the exception
                        // raised when that element is absent is swallowed.
                        iterations = kdfParams.ReadInt32();
                        hashName = "hmacsha1";
                        try {
                            if (kdfParams.ReadChildReaderAt(2).ReadOidString().Equals("1.2.840.113549.2.9"))
                                hashName = "hmacsha256";
                        } catch (Exception) {
                        }

                        BerCodec cipherParams = root.ReadChildReaderAt ( 0 ).ReadChildReaderAt ( 0 ).ReadChildReaderAt ( 1 ).ReadChildReaderAt ( 1 );
                        cipher = cipherParams.ReadOidString ( );
                        iv = cipherParams.ReadValueBytes();
                        // The KDF OID is checked only after the KDF and cipher parameters have
                        // been read. A malformed parameter tree therefore fails earlier with the
                        // parser's own error, which the outer catch still wraps.
                        if (! ( kdfOid.Equals ( "1.2.840.113549.1.5.12" ) 
                        && pbesOid.Equals( "1.2.840.113549.1.5.13" )) )
                            throw new MailException( 271, "Failed to decode PKCS8 private key: Unsupported PBKDF or PBES2 algorithm.");

                        // The three accepted cipher OIDs become the names passed to
                        // DecryptPemWithAlgorithm; any other OID is included in the 271 error
                        // text.
                        if ( cipher.Equals ( "1.2.840.113549.3.7" ) )
                            cipher = "DES-EDE3-CBC";
                        else if ( cipher.Equals ( "2.16.840.1.101.3.4.1.2" ) )
                            cipher = "AES-128-CBC";
                        else if ( cipher.Equals ( "2.16.840.1.101.3.4.1.42" ) )
                            cipher = "AES-256-CBC";
                        else 
                            throw new MailException( 271, "Failed to decode PKCS8 private key: Unsupported encryption algorithm. (OID: " + cipher + ")");
                    }
                    else
                    {
                        // For the other scheme OIDs the parameters sit directly at
                        // child0.child0.child1 as salt and iteration count, and the OID alone
                        // fixes the cipher and hash. For example, 1.2.840.113549.1.5.3 gives
                        // DES-CBC with MD5. No IV is read on this path, so iv stays null.
                        kdfParams = root.ReadChildReaderAt ( 0 ).ReadChildReaderAt ( 0 ).ReadChildReaderAt ( 1 );
                        salt = kdfParams.ReadValueBytes();
                        iterations = kdfParams.ReadInt32();
                        if ( pbesOid.Equals ( "1.2.840.113549.1.5.1" ) ) {
                            cipher = "DES-CBC";
                            hashName = "MD2";
                        }
                        else if ( pbesOid.Equals ( "1.2.840.113549.1.5.4" ) ) {
                            cipher = "RC2-CBC";
                            hashName = "MD2";
                        }
                        else if ( pbesOid.Equals ( "1.2.840.113549.1.5.3" ) ) {
                            cipher = "DES-CBC";
                            hashName = "MD5";
                        }
                        else if ( pbesOid.Equals ( "1.2.840.113549.1.5.6" ) ) {
                            cipher = "RC2-CBC";
                            hashName = "MD5";
                        }
                        else if ( pbesOid.Equals ( "1.2.840.113549.1.5.10" ) ) {
                            cipher = "DES-CBC";
                            hashName = "SHA1";
                        }
                        else if ( pbesOid.Equals ( "1.2.840.113549.1.5.11" ) ) {
                            cipher = "RC2-CBC";
                            hashName = "SHA1";
                        }
                        else 
                            throw new MailException( 271, "Failed to decode PKCS8 private key: Unsupported pbesType oid: " + pbesOid + "."); 
                    }
                    // The plaintext replaces data, so the key-reading steps below serve both
                    // encrypted and unencrypted input.
                    data = DecryptPemWithAlgorithm ( data, password, cipher, salt, false, hashName, iterations, iv);
                }

                // The algorithm OID is read from the plaintext key, mapped to a key type, and used
                // to choose how LoadKeyFromDer fills key.
                int keyType = MapOidToKeyType(ReadPrivateKeyOid(data));
                LoadKeyFromDer(key, keyType, data);
            } catch (Exception e) {
                // Every exception, including the MailExceptions thrown above, becomes error 271
                // with the "Failed to decode PKCS8 private key: " prefix followed by the inner
                // message.
                throw new MailException(271, "Failed to decode PKCS8 private key: " + MailException.GetMessageText(e));
            }
        }


        /// <summary>
        /// Reads the structure written by ToSsh2EncryptedPrivateKey: it checks the magic number,
        /// reads the key type and cipher names, and decrypts the key block. The fields are then
        /// parsed in the exporter's order according to the key-type prefix.
        /// </summary>
        public static void ImportSsh2EncryptedPrivate ( KeyContainer keydata, byte[] data, string password )
        {
            data = EnsureSignedPrefix ( data );
            PacketBuffer blkObj = new PacketBuffer ( data );

            string keyType;	// key type
            string cipherName;	// cipher type

            // The first word must equal the magic number the exporter writes; any other value is
            // rejected with 271.
            if ( blkObj.ReadInt32 ( ) != 1064303083 ) {
                string msg = "Cannot open certificate store: Invalid header in \"SSH2 ENCRYPTED PRIVATE\" data.";
                throw new MailException ( 271, msg );
            }
			
            // The total length the exporter stores at offset 4 is consumed here and not used.
            blkObj.ReadInt32 ( );	// skip length

            keyType = blkObj.ReadDefaultString ( );
            cipherName = blkObj.ReadDefaultString ( );

            // unpack the encrypted data into a pkcs1 structure
            data = blkObj.ReadLengthPrefixedBytes();		// grab the pkcs1 block
            // The cipher name from the header is passed through, with null and true as the
            // remaining arguments, as the exporter passed them to EncryptPemWithAlgorithm.
            data = DecryptPem ( data, password, cipherName, null, true );

            // The key type is lower-cased with the invariant culture so the ordinal prefix tests
            // below match whatever case the header used.
            keyType = keyType.ToLower ( CultureInfo.InvariantCulture );

            PacketBuffer keyBlock = new PacketBuffer ( data );
            if ( keyType.StartsWith ( "if-modn{sign{rsa", StringComparison.Ordinal ) )
            {
                try {
                    keydata.KeyAlgorithm = 1;
                    // The first word is the length that the exporter patched in at offset 0. The
                    // components after it follow the exporter's order: e, d, n, InverseQ, Q, P.
                    keyBlock.ReadInt32 ( );
                    keydata.RsaParameters.Exponent = keyBlock.ReadBitmaskBytes();
                    keydata.RsaParameters.D = keyBlock.ReadBitmaskBytes();
                    keydata.RsaParameters.Modulus = keyBlock.ReadBitmaskBytes();
                    keydata.RsaParameters.InverseQ = keyBlock.ReadBitmaskBytes();
                    keydata.RsaParameters.Q = keyBlock.ReadBitmaskBytes();
                    keydata.RsaParameters.P = keyBlock.ReadBitmaskBytes();
                }
                catch (Exception) {
                    string msg = "Error decoding key: Password was incorrect.";
                    throw new MailException (280, msg);
                }
            }
            else if ( keyType.StartsWith ( "dl-modp{sign{dsa", StringComparison.Ordinal ) )
            {
                try {
                    keydata.KeyAlgorithm = 2;
                    // The DSA block has two leading words to skip: the length and the 0 marker the
                    // exporter writes.
                    keyBlock.ReadInt32 ( );
                    keyBlock.ReadInt32 ( );
                    keydata.DsaParameters.P = keyBlock.ReadBitmaskBytes();
                    keydata.DsaParameters.G = keyBlock.ReadBitmaskBytes();
                    keydata.DsaParameters.Q = keyBlock.ReadBitmaskBytes();
                    keydata.DsaParameters.Y = keyBlock.ReadBitmaskBytes();
                    keydata.DsaParameters.X = keyBlock.ReadBitmaskBytes();
                }
                catch (Exception) {
                    string msg = "Error decoding key: Password was incorrect.";
                    throw new MailException (280, msg);
                }
            }
            else if ( keyType.StartsWith ( "ec-modp", StringComparison.Ordinal ) )
            {
                try {
                    keydata.KeyAlgorithm = 3;
                    // The EC block skips the length and the 1 marker, then sets CurveId before
                    // padding the scalar to that curve's field size. The public point is rebuilt
                    // with ComputePublicKey because the file stores only the private scalar.
                    keyBlock.ReadInt32 ( );
                    keyBlock.ReadInt32 ( );
                    keydata.EcKey.CurveId =  CurveHelper.GetCurveId ( keyBlock.ReadDefaultString ( ) );
                    keydata.EcKey.PrivateKey = EcKeyData.PadToLength(keyBlock.ReadBitmaskBytes(), keydata.EcKey.GetFieldSize());
                    keydata.EcKey.ComputePublicKey ( );
                }
                catch (Exception) {
                    string msg = "Error decoding key: Password was incorrect.";
                    throw new MailException (280, msg);
                }
            }
            else
                throw new MailException (280, "Unsupported key type.");
        }

        /// <summary>
        /// Parses a one-line SSH public key of the form "&lt;type&gt; &lt;base64&gt; [comment]".
        /// The line must start with one of the listed type names followed by a space, otherwise it
        /// is rejected with 271.
        /// </summary>
        public static void ImportSshPublicKeyLine ( KeyContainer key, string line )
        {
            line = line.Trim ();
            if ( line.StartsWith ( "ssh-rsa ", StringComparison.Ordinal )
            || line.StartsWith ( "ssh-dsa ", StringComparison.Ordinal )
            || line.StartsWith ( "ssh-dss ", StringComparison.Ordinal )
            || line.StartsWith ( "ssh-ed25519 ", StringComparison.Ordinal )
            || line.StartsWith ( "ssh-ed448 ", StringComparison.Ordinal )
            || line.StartsWith ( "ecdsa-sha2-nistp256 ", StringComparison.Ordinal )
            || line.StartsWith ( "ecdsa-sha2-nistp384 ", StringComparison.Ordinal )
            || line.StartsWith ( "ecdsa-sha2-nistp521 ", StringComparison.Ordinal ) ) {
                // Example: for "ssh-ed25519 AAAA k1", the first space is at index 11, so start is
                // 12, and the next space ends the blob token. "k1" becomes the comment.
                int last = line.IndexOf ( ' ' );
                int start = last + 1;
                last = line.IndexOf ( ' ', start );
                // A comment is stored under the "Comment" attribute only when the text after the
                // second space is non-empty once trimmed.
                if ( last > 0 && CodecUtilities.SubstringRange ( line, last + 1, line.Length ).Trim ().Length > 0 )
                    SystemUtil.SetDictionaryValue(key.Attributes, "Comment", CodecUtilities.SubstringRange ( line, last + 1, line.Length).Trim());

                // The middle token runs from start to the second space, or to the end of the line
                // when there is no second space (IndexOf returns -1). Its Latin-1 bytes are passed
                // on to ImportSshPublicKeyBlob.
                line = CodecUtilities.SubstringRange  ( line, start, ( last>0 ) ? last : line.Length );
                ImportSshPublicKeyBlob ( key, CodecUtilities.EncodeLatin1Bytes ( line ) );
            } else {
                string message = "Cannot open certificate store: Unrecognized SSH public key algorithm.";
                throw new MailException ( 271, message);
            }
        }

        /// <summary>
        /// Reads an SSH public key blob, whose first field is the type name and whose remaining
        /// fields are that type's public components, and fills key with public parts only.
        /// </summary>
        public static void ImportSshPublicKeyBlob ( KeyContainer key, byte[] data )
        {
            data = EnsureSignedPrefix(data);

            PacketBuffer block = new PacketBuffer ( data );

            string keyType = "";
            try {
                // An unreadable type name is rethrown as 271 with the original exception attached
                // as the inner cause.
                keyType = block.ReadDefaultString();
            }
            catch ( MailException e ) {
                string msg = "Cannot open certificate store: Unknown key structure. Please verify that the PEM data is correctly encoded.";
                throw new MailException(e, 271, msg);
            }

            // RSA reads e and then n, matching the order ToSshPublicKey writes; component read
            // failures are reported as 280 with the password message.
            if ( CodecUtilities.EqualsIgnoreCase ( keyType, RsaKeyType ) ) {
            	key.KeyAlgorithm = 1;

                try {
            	key.RsaParameters.Exponent = block.ReadLengthPrefixedBytes ( );
            	key.RsaParameters.Modulus = block.ReadLengthPrefixedBytes ( );
                } catch (Exception) {
                    string foo = "Error decoding key: Password was incorrect.";
                    throw new MailException(280, foo);
                }
            } else if ( CodecUtilities.EqualsIgnoreCase ( keyType, DsaKeyType ) ) {
            	key.KeyAlgorithm = 2;

                try {
            	key.DsaParameters.P = block.ReadLengthPrefixedBytes ( );
            	key.DsaParameters.Q = block.ReadLengthPrefixedBytes ( );
            	key.DsaParameters.G = block.ReadLengthPrefixedBytes ( );
            	key.DsaParameters.Y = block.ReadLengthPrefixedBytes ( );
                }
                catch (Exception) {
                    string foo = "Error decoding key: Password was incorrect.";
                    throw new MailException(280, foo);
                }
            } else if ( keyType.StartsWith ( "ecdsa-sha2-", StringComparison.Ordinal ) ) {
            	// Any type beginning with "ecdsa-sha2-" is accepted. The curve is taken from the
            	// curve name stored in the blob, not from the suffix of the type name.
            	key.KeyAlgorithm = 3;

                try {
            	key.EcKey.CurveId = CurveHelper.GetCurveId ( block.ReadDefaultString ( ) );
            	key.EcKey.SetPublicKey(block.ReadLengthPrefixedBytes ( ));
                } catch (Exception) {
                    string foo = "Error decoding key: Password was incorrect.";
                    throw new MailException(280, foo);
                }
            } else if ( CodecUtilities.EqualsIgnoreCase ( keyType, Ed25519KeyType )) {
            	// Only Ed25519 is matched here; an Ed448 blob falls through to the 271 error.
            	// PrivateKey is set to null, so the key holds only the public part after the call.
            	// The read on this path is outside any try block, so a truncated blob raises the
            	// reader's own exception.
            	key.KeyAlgorithm = 4;
                key.EcKey.CurveId = 3;
                key.EcKey.PublicKey = block.ReadLengthPrefixedBytes();
                key.EcKey.PrivateKey = null;
            }
            else
                throw new MailException ( 271, "Cannot open certificate store: Unrecognized SSH public key algorithm.");
        }

        /// <summary>
        /// Reads an "openssh-key-v1" structure. The KDF and public key header are consumed, and
        /// when the KDF is "bcrypt" the private section is decrypted with AES in CBC or CTR mode.
        /// The key pair is then read into key, and any failure that is not already a MailException
        /// becomes 271.
        /// </summary>
        public static void ImportOpenSshPrivateKey ( KeyContainer key, byte[] data, string password )
        {
            // CounterMode is the cipher mode value this method applies when the cipher name
            // contains "-ctr".
            const System.Security.Cryptography.CipherMode CounterMode = (System.Security.Cryptography.CipherMode)6;

            try {
                // With KDF "none" these defaults are used as they are: an empty salt, zero rounds,
                // a 32-byte key buffer and an IV of BlockSize bytes.
                byte[] salt = new byte[0];
                byte[] key_bytes = new byte[32];
                byte[] iv = new byte[ BlockSize ];
                int ops = 0;

                PacketBuffer msg = new PacketBuffer ( data );

                // The leading magic string is compared case-insensitively.
                if ( !CodecUtilities.EqualsIgnoreCase ( msg.ReadString ( ), "openssh-key-v1" ) )
                    throw new MailException ( "Error decoding MAGIC." );

                string ciphername = msg.ReadDefaultString ( ).ToLower ( CultureInfo.InvariantCulture );
                string kdfname = msg.ReadDefaultString ();

                // For KDF "none" the options field is consumed as a single string. For any other
                // KDF it is read as a length word, then the salt, then the round count.
                if ( CodecUtilities.EqualsIgnoreCase ( kdfname, "none" ) )
                {
                    msg.ReadDefaultString ( );	// read kdfoptions
                }
                else
                {
                    msg.ReadInt32 ( );	// kdfoptions length, normally 0x00000010
                    salt = msg.ReadLengthPrefixedBytes ( );
                    ops = msg.ReadInt32 ( );
                }

                msg.ReadInt32();	// Consume numKeys, ignore it (seems to always be 1).
                msg.ReadInt32();	// Consume the public key length, ignore it.

                // Generate Key from KDF.
                CertificateStore.DeriveBcryptKey ( password, kdfname, salt, ops, key_bytes, iv );
                // The public key blob is consumed component by component according to its type, so
                // that the next word read is the private section's length.
                string keytype = msg.ReadDefaultString ();

                // Consume the public keys.
                if ( CodecUtilities.EqualsIgnoreCase ( keytype, RsaKeyType ) ) {
                   msg.ReadLengthPrefixedBytes ( );
                   msg.ReadLengthPrefixedBytes ( );
                }
                else if ( CodecUtilities.EqualsIgnoreCase ( keytype, DsaKeyType ) ) {
                   msg.ReadLengthPrefixedBytes ( );
                   msg.ReadLengthPrefixedBytes ( );
                   msg.ReadLengthPrefixedBytes ( );
                   msg.ReadLengthPrefixedBytes ( );
                }
                else if ( keytype.StartsWith ( "ecdsa-sha2-", StringComparison.Ordinal ) )
                {
                   msg.ReadDefaultString ( );
                   msg.ReadLengthPrefixedBytes ( );
                }
                else if ( CodecUtilities.EqualsIgnoreCase ( keytype, Ed25519KeyType ) || CodecUtilities.EqualsIgnoreCase ( keytype, Ed448KeyType ) ) {
                    msg.ReadLengthPrefixedBytes();
                }

                // pklen is the byte length of the private section, and it is used as the exact
                // ciphertext length.
                int pklen = msg.ReadInt32();

                // Decrypt ciphertext using selected cipher.
                if ( CodecUtilities.EqualsIgnoreCase ( kdfname, "bcrypt" ) )
                {			   
                    // Only ciphers whose names start with "aes" are allowed, and the mode comes
                    // from a substring test. For example, in "aes256-ctr" the text "-ctr" is found
                    // at index 6, so counter mode is chosen. The key is always the 32 bytes filled
                    // by DeriveBcryptKey.
                    System.Security.Cryptography.SymmetricAlgorithm symalg = null;
                    if ( !ciphername.StartsWith ( "aes", StringComparison.Ordinal ) )
                        throw new MailException ( "Unsupported cipher name: " + ciphername );

                    try {
                        symalg = CryptoHelper.CreateSymmetricAlgorithm ( "aes" );
                    }
                    catch ( Exception createError )
                    {
                        throw new MailException(271, MailException.GetMessageText(createError));
                    }

                    if (ciphername.IndexOf ( "-cbc", StringComparison.Ordinal ) > 0)
                        CryptoHelper.SetCipherMode ( symalg, System.Security.Cryptography.CipherMode.CBC );
                    else if ( ciphername.IndexOf ( "-ctr", StringComparison.Ordinal ) > 0 )
                        CryptoHelper.SetCipherMode ( symalg, CounterMode );
                    else
                        throw new MailException ( "Unsupported cipher name: " + ciphername );

                    // With padding set to None, the whole section is decrypted as raw blocks and
                    // no padding bytes are removed.
                    CryptoHelper.SetPaddingMode ( symalg, System.Security.Cryptography.PaddingMode.None );

                    System.Security.Cryptography.ICryptoTransform dec_unit = symalg.CreateDecryptor ( key_bytes, iv );
                    // Exactly pklen bytes are taken from the buffer and decrypted in a single
                    // TransformFinalBlock call.
                    byte[] temp = dec_unit.TransformFinalBlock ( msg.ReadBytes ( pklen ), 0, pklen );

                    // The buffer is cleared and refilled with the plaintext so the reads below
                    // come from the decrypted section. For any KDF other than bcrypt, reading
                    // simply continues in the original buffer.
                    msg.Clear ( );
                    msg.AssignBytes ( temp, 0, temp.Length );
                }

                msg.ReadInt32();			// Ignore check1
                msg.ReadInt32();			// Ignore check2
                // A private key type that matches none of the branches below leaves key unchanged,
                // and the method returns without error.
                string privkeytype = msg.ReadDefaultString ();

                // Read Public/Private keypair.
                if (CodecUtilities.EqualsIgnoreCase ( privkeytype, RsaKeyType ) ) {
                    // For RSA the order is n, e, d, InverseQ, P, Q. DP and DQ are not set by this
                    // path.
                    key.KeyAlgorithm = 1;
                    key.RsaParameters.Modulus = msg.ReadLengthPrefixedBytes();
                    key.RsaParameters.Exponent = msg.ReadLengthPrefixedBytes();
                    key.RsaParameters.D = msg.ReadLengthPrefixedBytes();
                    key.RsaParameters.InverseQ = msg.ReadLengthPrefixedBytes();
                    key.RsaParameters.P = msg.ReadLengthPrefixedBytes();
                    key.RsaParameters.Q = msg.ReadLengthPrefixedBytes();
                }
                else if (  CodecUtilities.EqualsIgnoreCase ( privkeytype, DsaKeyType ) ) {
                    key.KeyAlgorithm = 2;
                    key.DsaParameters.P = msg.ReadLengthPrefixedBytes();
                    key.DsaParameters.Q = msg.ReadLengthPrefixedBytes();
                    key.DsaParameters.G = msg.ReadLengthPrefixedBytes();
                    key.DsaParameters.Y = msg.ReadLengthPrefixedBytes();			// Public key
                    key.DsaParameters.X = msg.ReadLengthPrefixedBytes();			// Private key
                }
                else if ( privkeytype.StartsWith ("ecdsa-sha2-", StringComparison.Ordinal))
                {
                    // For ECDSA the curve name comes first, then the public point, then the
                    // private scalar, which is padded to the curve's field size.
                    key.KeyAlgorithm = 3;
                    key.EcKey.CurveId = CurveHelper.GetCurveId ( msg.ReadDefaultString ( ) );
                    key.EcKey.SetPublicKey ( msg.ReadLengthPrefixedBytes ( ) );
                    key.EcKey.PrivateKey = EcKeyData.PadToLength ( msg.ReadLengthPrefixedBytes ( ), key.EcKey.GetFieldSize() );
                }
                else if ( CodecUtilities.EqualsIgnoreCase ( privkeytype, Ed25519KeyType )) {
                    // The private field is read and only its first half is kept, so a field of 2n
                    // bytes yields n bytes. The comment is read only in the two EdDSA branches and
                    // is stored under the lower-case attribute "comment".
                    byte [] pubkey = msg.ReadLengthPrefixedBytes();
                    byte [] privkey = msg.ReadLengthPrefixedBytes();

                    string comment = msg.ReadDefaultString();

                    byte[] privkeyonly = new byte[privkey.Length / 2];
                    System.Array.Copy(privkey, 0, privkeyonly, 0, privkeyonly.Length);

                    key.KeyAlgorithm = 4;
                    key.EcKey.CurveId = 3 ;
                    key.EcKey.PrivateKey = privkeyonly;
                    key.EcKey.PublicKey = pubkey;
                    SystemUtil.SetDictionaryValue ( key.Attributes, "comment", comment );
                }
                else if ( CodecUtilities.EqualsIgnoreCase ( privkeytype, Ed448KeyType )) {
                    // The Ed448 branch is the same as the Ed25519 one except that CurveId is 4;
                    // again only the first half of the private field is kept.
                    byte [] pubkey = msg.ReadLengthPrefixedBytes();
                    byte [] privkey = msg.ReadLengthPrefixedBytes();

                    string comment = msg.ReadDefaultString();

                    byte[] privkeyonly = new byte[privkey.Length / 2];
                    System.Array.Copy(privkey, 0, privkeyonly, 0, privkeyonly.Length);

                    key.KeyAlgorithm = 4;
                    key.EcKey.CurveId = 4 ;
                    key.EcKey.PrivateKey = privkeyonly;
                    key.EcKey.PublicKey = pubkey;
                    SystemUtil.SetDictionaryValue ( key.Attributes, "comment", comment );
                }
            }
            catch ( MailException mailError) {
                // MailExceptions pass through unchanged. InvalidPaddingException and any other
                // exception are rethrown as 271 with the "Failed to decode OpenSSH private key: "
                // prefix.
                throw mailError;
            }
            catch ( InvalidPaddingException cond ) {
                throw new MailException ( 271, "Failed to decode OpenSSH private key: " + MailException.GetMessageText(cond));
            }
            catch ( Exception e ) {
                throw new MailException ( 271, "Failed to decode OpenSSH private key: " + MailException.GetMessageText(e));		        	
            }
        }

    }
}
