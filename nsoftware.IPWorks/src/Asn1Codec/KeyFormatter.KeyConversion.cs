/*
 * Converts asymmetric keys between encodings: PEM and DER private or public key structures are
 * parsed into a KeyContainer, little-endian key blobs are read and written, and a store's contents
 * are exported to many text and binary formats. The PEM parsers choose a key type from the block
 * header or, for generic headers, from the OID found by ReadPublicKeyOid or ReadPrivateKeyOid.
 * They then walk the BER tree by child index to fill the RSA, DSA or EC fields. Key types 1 to 4
 * select the RSA, DSA, EC and 1.3.101 OID branches throughout. The chain helpers order
 * certificates by verifying each against candidate issuers.
 */
using System;
using System.Text;
using Support;
namespace Asn1Codec
{
	internal partial class KeyFormatter
	{
		/// <summary>
		/// Fills key from a PEM public key. The specific "RSA PUBLIC", "DSA PUBLIC" and "EC PUBLIC"
		/// headers are tested before the generic "PUBLIC KEY", because every one of them also
		/// contains "PUBLIC KEY". For the generic header the type comes from the algorithm OID in
		/// the SubjectPublicKeyInfo. An unlisted OID or an unrecognized header throws MailException
		/// 271 before any decoding starts.
		/// </summary>
		public static void ParsePublicKeyPem(KeyContainer key, string pem){
			  byte[] keyData = null; //to hold the octets as we parse each type
			  bool wrapped = false; //Identifies if public key is to be wrapped into a publicKey Sequence. Although it has the same format as 'PRIVATE'
				//key below it's necessary to have this flag in public key Import. Not having it can raise false assumption that key is wrapped
				//with an AlgorithmIdentifier producing an error like "Invalid ECC key data.".
			  string error;
			  if (pem.Contains("RSA PUBLIC")) {
				  keyData = CodecUtilities.ExtractPemBlock(CodecUtilities.EncodeLatin1Bytes(pem), "RSA PUBLIC KEY");
				  key.KeyType = 1;
			  }
			  else if (pem.Contains("DSA PUBLIC")) {
				  keyData = CodecUtilities.ExtractPemBlock(CodecUtilities.EncodeLatin1Bytes(pem), "DSA PUBLIC KEY");
				  key.KeyType = 2;
			  }
			  else if (pem.Contains("EC PUBLIC")) {
				  keyData = CodecUtilities.ExtractPemBlock(CodecUtilities.EncodeLatin1Bytes(pem), "EC PUBLIC KEY");
				  key.KeyType = 3;
			  }
			  else if (pem.Contains("PUBLIC KEY")) {
				  wrapped = true;
				  keyData = CodecUtilities.ExtractPemBlock(CodecUtilities.EncodeLatin1Bytes(pem), "PUBLIC KEY");
				  // ReadPublicKeyOid returns "" instead of throwing when the block is not shaped
				  // like a SubjectPublicKeyInfo, so such input ends in the "Unknown algorithm OID:
				  // " error with an empty OID.
				  string oid = ReadPublicKeyOid(keyData);
				  if (oid.Equals("1.2.840.113549.1.1.1")) {
					  key.KeyType = 1;
				  }
				  else if (oid.Equals("1.2.840.10040.4.1")) {
					  key.KeyType = 2;
				  }
				  else if (oid.Equals("1.2.840.10045.2.1")) {
					  key.KeyType = 3;
				  }
				  else if (oid.Equals("1.3.101.112") || oid.Equals("1.3.101.113") || oid.Equals("1.3.101.110") || oid.Equals("1.3.101.111")) {
					  key.KeyType = 4;
				  }
				  else {
					  string message = "Unknown algorithm OID: " + oid;
					  throw new MailException(271,message);
				  }
			  }
			  else {
				  throw new MailException(271, "Unknown key format.");
			  }
			  error = "";
			  // Any exception thrown while walking the tree below is caught and its text becomes
			  // the message of the single MailException 280 thrown after the block.
			  try {
				  BerCodec reader = new BerCodec(keyData);
				  reader.ParseRecursive ();  //gets all the interior octets.
				  if (key.KeyType == 1) {
					  if (wrapped) {
						  // Type 1 with wrapped set only arises from the OID test above, so this
						  // repeats that test on the same bytes.
						  if (!"1.2.840.113549.1.1.1".Equals(ReadPublicKeyOid(keyData))) {
							  throw new Exception("Invalid PKCS8 RSA key data.");
						  }
						  // In a SubjectPublicKeyInfo, child 0 is the AlgorithmIdentifier and
						  // child 1 the BIT STRING. The BIT STRING's contents are a separate DER
						  // sequence of modulus then exponent, so a new codec is parsed from them.
						  reader = new BerCodec(reader.GetChild(1).ReadBitStringBytes());  //skip the wrapper
						  reader.ParseRecursive ();  //gets all the interior octets.
						  key.RsaParameters.Modulus = reader.GetChild(0).ReadValueBytes();
						  key.RsaParameters.Exponent = reader.GetChild(1).ReadValueBytes();
					  }
					  else {
						  // A bare PKCS#1 RSAPublicKey is itself that two-integer sequence, so
						  // modulus and exponent are children 0 and 1 with no unwrapping.
						  key.RsaParameters.Modulus = reader.GetChild(0).ReadValueBytes();
						  key.RsaParameters.Exponent = reader.GetChild(1).ReadValueBytes();
					  }
				  }
				  else if (key.KeyType == 2) {
					  if (wrapped) {
						  if (!"1.2.840.10040.4.1".Equals(ReadPublicKeyOid(keyData))) {
							  throw new Exception("Invalid PKCS8 DSA key data");
						  }
						  // P, Q and G sit in the AlgorithmIdentifier's parameter sequence (child
						  // 1 of child 0) and must be read before reader is replaced below.
						  key.DsaParameters.P = reader.GetChild(0).GetChild(1).GetChild(0).ReadValueBytes();
						  key.DsaParameters.Q = reader.GetChild(0).GetChild(1).GetChild(1).ReadValueBytes();
						  key.DsaParameters.G = reader.GetChild(0).GetChild(1).GetChild(2).ReadValueBytes();
						  reader = new BerCodec(reader.GetChild(1).ReadBitStringBytes());  //skip the wrapper
						  reader.ParseRecursive ();
						  // The BIT STRING holds a single INTEGER Y, so the new codec's own value
						  // is read rather than a child.
						  key.DsaParameters.Y = reader.ReadValueBytes();
					  }
					  else {
						  // The unwrapped DSA layout is read as four integers in the order P, Q,
						  // G, Y, starting at child 0.
						  key.DsaParameters.P = reader.GetChild(0).ReadValueBytes();
						  key.DsaParameters.Q = reader.GetChild(1).ReadValueBytes();
						  key.DsaParameters.G = reader.GetChild(2).ReadValueBytes();
						  key.DsaParameters.Y = reader.GetChild(3).ReadValueBytes();
					  }
				  }
				  else if (key.KeyType == 3) {
					  // The EC branch checks the OID whether or not wrapped is set. An "EC PUBLIC
					  // KEY" block must therefore also use the SubjectPublicKeyInfo layout, or it
					  // fails here.
					  if (!"1.2.840.10045.2.1".Equals(ReadPublicKeyOid(keyData))) {
						  throw new Exception("Invalid PKCS8 ECC key data");
					  }
					  //recover the curve first
					  if (reader.GetChild(0).GetChild(1).GetTag() == 48) {
						  //the domain params are given explicitly in a sequence.
						  EcDomainParameters domainParams = DecodeEcdsaPublicBlob(reader.GetChild(0).GetChild(1).ReadValueBytes());
						  // An explicit parameter sequence is decoded and mapped back to a curve
						  // id through CurveHelper. Any other parameter element is read as a
						  // named-curve OID.
						  key.EcKey.CurveId = CurveHelper.GetCurveId(domainParams);
					  }
					  else {
						  //should be an Object Identifier after all is said and done
						  key.EcKey.SetCurveOid(reader.GetChild(0).GetChild(1).ReadOidString());
					  }
					  //skip the wrapper get the key data.
					  key.EcKey.SetPublicKey(reader.GetChild(1).ReadBitStringBytes());
				  }
				  else if (key.KeyType == 4) {
					  // For type 4 the algorithm OID itself (child 0 of child 0) identifies the
					  // curve. The BIT STRING bytes are stored unchanged as the raw public key.
					  key.EcKey.SetCurveOid(reader.GetChild(0).GetChild(0).ReadOidString());
					  key.EcKey.RawPublicKey = reader.GetChild(1).ReadBitStringBytes();
				  }
				  else {
					  throw new MailException(280 ,"Unknown key type.");
				  }
			  } catch (Exception ex) {
				  error = MailException.GetMessageText(ex);
			  }
			  // error stays "" when decoding succeeds, so only a caught exception leads to the
			  // rethrow with the "Error decoding key: " prefix.
			  if (!CodecUtilities.IsNullOrEmpty(error)) {
				  throw new MailException(280 ,"Error decoding key: " + error);
			  }
			}
		/// <summary>
		/// Chooses the key type from the PEM header the same way as the public parser. It checks
		/// "RSA PRIVATE", "DSA PRIVATE" and "EC PRIVATE" before the generic "PRIVATE KEY" that they
		/// all contain. Only the generic form is treated as PKCS#8 and typed by its OID. Decoding
		/// is left to ParseKeyDer with the wrapped flag.
		/// </summary>
		public static void ParsePrivateKeyPem(KeyContainer key, string pem){
			  byte[] keyData = null; //to hold the octets as we parse each type
			  bool wrapped = false;
			  if (pem.Contains("RSA PRIVATE")) {
				  keyData = CodecUtilities.ExtractPemBlock(CodecUtilities.EncodeLatin1Bytes(pem), "RSA PRIVATE KEY");
				  key.KeyType = 1;
			  }
			  else if (pem.Contains("DSA PRIVATE")) {
				  keyData = CodecUtilities.ExtractPemBlock(CodecUtilities.EncodeLatin1Bytes(pem), "DSA PRIVATE KEY");
				  key.KeyType = 2;
			  }
			  else if (pem.Contains("EC PRIVATE")) {
				  keyData = CodecUtilities.ExtractPemBlock(CodecUtilities.EncodeLatin1Bytes(pem), "EC PRIVATE KEY");
				  key.KeyType = 3;
			  }
			  else if (pem.Contains("PRIVATE KEY")) {
				  wrapped = true;
				  keyData = CodecUtilities.ExtractPemBlock(CodecUtilities.EncodeLatin1Bytes(pem), "PRIVATE KEY");
				  string oid = ReadPrivateKeyOid(keyData);
				  if (oid.Equals("1.2.840.113549.1.1.1")) {
					  key.KeyType = 1;
				  }
				  else if (oid.Equals("1.2.840.10040.4.1")) {
					  key.KeyType = 2;
				  }
				  else if (oid.Equals("1.2.840.10045.2.1")) {
					  key.KeyType = 3;
				  }
				  else if (oid.Equals("1.3.101.112") || oid.Equals("1.3.101.113") || oid.Equals(EcKeyData.X25519Oid) || oid.Equals(EcKeyData.X448Oid)) {
					  key.KeyType = 4;
				  }
				  else {
					  string message = "Unknown algorithm OID: " + oid;
					  throw new MailException(271, message);
				  }
			  }
			  else {
				  throw new MailException(271, "Unknown key format.");
			  }
			  ParseKeyDer(key, keyData, wrapped);
			}
		/// <summary>
		/// Takes the key type from the caller and infers the wrapping from the bytes. A PKCS#1 RSA
		/// or SEC1 EC private key has a version INTEGER followed by something other than a
		/// SEQUENCE, so ReadPrivateKeyOid gives "" and the key is read unwrapped. A PKCS#8
		/// structure yields its OID and is read wrapped.
		/// </summary>
		public static void LoadKeyFromDer(KeyContainer key, int keyType, byte[] der){
			  key.KeyType = keyType;
			  //ReadPrivateKeyOid returns an empty string if it fails to read the OID
			  ParseKeyDer(key, der, ReadPrivateKeyOid(der) != "");
			}
		/// <summary>
		/// Fills the container from DER private key bytes by child position, for the type already
		/// in key.KeyType. With wrapped set, the bytes are a PKCS#8 PrivateKeyInfo (version,
		/// AlgorithmIdentifier, OCTET STRING) and the inner structure is parsed from child 2.
		/// Otherwise the bytes are the algorithm's own structure.
		/// </summary>
		private static void ParseKeyDer(KeyContainer key, byte[] der, bool wrapped){
			string error = "";
			try {
				BerCodec reader = new BerCodec(der);
				  reader.ParseRecursive ();
				  if (key.KeyType == 1) {
					  //parse RSA key
					  if (wrapped) {
						  // The OID must match the type set before the call. This is where a
						  // LoadKeyFromDer key type that disagrees with the PKCS#8 OID is
						  // rejected.
						  if (!"1.2.840.113549.1.1.1".Equals(ReadPrivateKeyOid(der))) {
							  throw new Exception("Invalid PKCS8 RSA key data");
						  }
						  // Child 2 is the PKCS#8 OCTET STRING. Its contents are an RSAPrivateKey,
						  // parsed as a fresh tree so the same indexes as the unwrapped branch
						  // apply.
						  reader = new BerCodec(reader.GetChild(2).ReadValueBytes());
						  reader.ParseRecursive ();
						  // Child 0 of RSAPrivateKey is the version, so the eight key integers run
						  // from child 1 (modulus) to child 8 (InverseQ) in the order assigned
						  // here.
						  key.RsaParameters.Modulus = reader.GetChild(1).ReadValueBytes();
						  key.RsaParameters.Exponent = reader.GetChild(2).ReadValueBytes();
						  key.RsaParameters.D = reader.GetChild(3).ReadValueBytes();
						  key.RsaParameters.P = reader.GetChild(4).ReadValueBytes();
						  key.RsaParameters.Q = reader.GetChild(5).ReadValueBytes();
						  key.RsaParameters.DP = reader.GetChild(6).ReadValueBytes();
						  key.RsaParameters.DQ = reader.GetChild(7).ReadValueBytes();
						  key.RsaParameters.InverseQ = reader.GetChild(8).ReadValueBytes();
					  }
					  else {
						  key.RsaParameters.Modulus = reader.GetChild(1).ReadValueBytes();
						  key.RsaParameters.Exponent = reader.GetChild(2).ReadValueBytes();
						  key.RsaParameters.D = reader.GetChild(3).ReadValueBytes();
						  key.RsaParameters.P = reader.GetChild(4).ReadValueBytes();
						  key.RsaParameters.Q = reader.GetChild(5).ReadValueBytes();
						  key.RsaParameters.DP = reader.GetChild(6).ReadValueBytes();
						  key.RsaParameters.DQ = reader.GetChild(7).ReadValueBytes();
						  key.RsaParameters.InverseQ = reader.GetChild(8).ReadValueBytes();
					  }
				  }
				  else if (key.KeyType == 2) {
					  //load DSA key
					  if (wrapped) {
						  if (!"1.2.840.10040.4.1".Equals(ReadPrivateKeyOid(der))) {
							  throw new Exception("Invalid PKCS8 DSA key data");
						  }
						  // Domain parameters come from the AlgorithmIdentifier's parameter
						  // sequence, and X from the INTEGER inside the OCTET STRING. The wrapped
						  // path sets no Y.
						  key.DsaParameters.P = reader.GetChild(1).GetChild(1).GetChild(0).ReadValueBytes();
						  key.DsaParameters.Q = reader.GetChild(1).GetChild(1).GetChild(1).ReadValueBytes();
						  key.DsaParameters.G = reader.GetChild(1).GetChild(1).GetChild(2).ReadValueBytes();
						  reader = new BerCodec(reader.GetChild(2).ReadValueBytes());
						  reader.ParseRecursive ();
						  key.DsaParameters.X = reader.ReadValueBytes();
					  }
					  else {
						  // The unwrapped DSA sequence has a version at child 0, followed by P, Q,
						  // G, Y and X.
						  key.DsaParameters.P = reader.GetChild(1).ReadValueBytes();
						  key.DsaParameters.Q = reader.GetChild(2).ReadValueBytes();
						  key.DsaParameters.G = reader.GetChild(3).ReadValueBytes();
						  key.DsaParameters.Y = reader.GetChild(4).ReadValueBytes();
						  key.DsaParameters.X = reader.GetChild(5).ReadValueBytes();
					  }
				  }
				  else if (key.KeyType == 3) {
					  //load ECC key
					  if (wrapped) {
						  //only PKCS8 has the wrapper.
						  if (!"1.2.840.10045.2.1".Equals(ReadPrivateKeyOid(der))) {
							  throw new Exception("Invalid PKCS8 ECC key data");
						  }
						  //recover the curve first
						  if (reader.GetChild(1).GetChild(1).GetTag() == 48) {
							  //the domain params are given explicitly in a sequence.
							  EcDomainParameters domainParams = DecodeEcdsaPublicBlob(reader.GetChild(1).GetChild(1).ReadValueBytes());
							  // The curve from the PKCS#8 AlgorithmIdentifier is set first. A
							  // curve in the inner ECPrivateKey's [0] element, read further down,
							  // replaces it when present.
							  key.EcKey.CurveId = CurveHelper.GetCurveId(domainParams);
						  }
						  else {
							  //should be an Object Identifier after all is said and done
							  key.EcKey.SetCurveOid(reader.GetChild(1).GetChild(1).ReadOidString());
						  }
						  //skip the wrapper get the key data.
						  reader = reader.GetChild(2).ReadChildReader();
						  // From here reader points at the inner SEC1 ECPrivateKey, so wrapped and
						  // unwrapped keys share the code below.
						  reader.ParseRecursive ();
					  }
					  // Child 0 of ECPrivateKey is the version and child 1 the private key OCTET
					  // STRING, whose value bytes are stored as the private key.
					  key.EcKey.PrivateKey = reader.GetChild(1).ReadValueBytes();
					  //optionally consume public key from ASN.1 tagged objects
					  BerCodec curveNode, publicKeyNode;
					  curveNode = null;
					  publicKeyNode = null;
					  // The optional parts are found by count. With four children, children 2 and
					  // 3 are taken as the [0] curve and [1] public key wrappers, each holding its
					  // value as child 0. With three children, the tag of child 2 decides which
					  // one is present.
					  if (reader.GetChildCount() == 4) {
						  //there's an extra key tag at the end of the sequence we'll use that.
						  curveNode = reader.GetChild(2).GetChild(0);
						  publicKeyNode = reader.GetChild(3).GetChild(0);
					  }
					  else if (reader.GetChildCount() == 3) {
						  // Both tests look at the same element, so with three children at most
						  // one node is set. A tag that matches neither test leaves both nodes
						  // null.
						  if ((reader.GetChild(2).GetTag() & 32) == 32 && (reader.GetChild(2).GetTag() & LowNibbleMask) == 0) {
							  //this is the context specific class 0 tagged object (32 = context class)
							  //the tag 0b0000_1111 pulls out the tag specific value (15 = 1111)
							  //the explicit tagged object contains the curve Identifier use it as a fallback.
							  curveNode = reader.GetChild(2).GetChild(0);
						  }
						  if ((reader.GetChild(2).GetTag() & 32) == 32 && (reader.GetChild(2).GetTag() & LowNibbleMask) == 1) {
							  //this is the context specific class 1 tagged object (32 = context class)
							  //the tag 0b0000_1111 pulls out the tag specific value (15 = 0001)
							  //the explicit tagged object contains the public key data use it
							  publicKeyNode = reader.GetChild(2).GetChild(0);
						  }
					  }
					  if (curveNode != null) {
						  // A curve element with these tag bits set is decoded as explicit domain
						  // parameters and mapped to a curve id. Any other element is read as a
						  // named-curve OID.
						  if ((curveNode.GetTag() & BlockSize) == BlockSize) {
							  //the domain params are given explicitly in a constructed element.
							  EcDomainParameters explicitParams = DecodeEcdsaPublicBlob(curveNode.ReadValueBytes());
							  key.EcKey.CurveId = CurveHelper.GetCurveId(explicitParams);
						  }
						  else {
							  //should be an Object Identifier after all is said and done
							  key.EcKey.SetCurveOid(curveNode.ReadOidString());
						  }
					  }
					  // A key without the [1] element leaves the container's public key untouched.
					  if (publicKeyNode != null) {
						  key.EcKey.SetPublicKey(publicKeyNode.ReadBitStringBytes());
					  }
				  }
				  else if (key.KeyType == 4) {
					  //Parse Ed25519 PrivateKey
					  key.EcKey.SetCurveOid(reader.GetChild(1).GetChild(0).ReadOidString());
					  // Child 2 is the outer OCTET STRING. A second codec over its contents
					  // exposes the inner element, so its value bytes, not its encoding, become
					  // the seed.
					  BerCodec seedReader = new BerCodec(reader.GetChild(2).ReadValueBytes());
					  seedReader.ParseChildren ();
					  //This is a length-prefixed OCTET STRING in itself, may be wrapped in context specific, depending on the encoder
					  key.EcKey.PrivateSeed = seedReader.ReadValueBytes();
					  // Elements after child 2 are scanned for one whose tag has bit 32 clear and
					  // both bits of 129 set, which is taken as the primitive [1] public key. If
					  // several match, the last one wins.
					  for (int i = 3; reader.GetChildCount() > i; i++) {
						  if ((reader.GetChild(i).GetTag() & 32) != 32 && (reader.GetChild(i).GetTag() & 129) == 129) {
							  //It's a context specific Primitive class Tag "1" therefore a declared element embedded optional public key
							  key.EcKey.RawPublicKey = reader.GetChild(i).ReadValueBytes();
						  }
					  }
					  key.EcKey.CompleteKey();
				  }
				  else {
					  throw new MailException(280, "Unknown key type.");
				  }
			} catch (Exception ex) {
				  error = MailException.GetMessageText(ex);
			  }
			  if (!CodecUtilities.IsNullOrEmpty(error)) {
				  throw new MailException(280, "Error decoding key: " + error);
			  }
			}
		/// <summary>
		/// Sends any text containing "PRIVATE KEY" to LoadKeyFromPem and everything else to
		/// LoadKeyFromSsh, then copies the parsed result into key through ImportParsedKey.
		/// </summary>
		public static void ImportPemBlock(KeyContainer key, string pem){
			StoredKey storedKey = null;
			if (pem.Contains("PRIVATE KEY")) {
				storedKey = LoadKeyFromPem (pem);
			}
			else {
				storedKey = LoadKeyFromSsh (pem);
			}
			ImportParsedKey (key, storedKey);
			}
		public static void ImportPem(KeyContainer key, string pem){
			// Only these four headers take the ImportPemBlock route. "BEGIN RSA PUBLIC KEY" has no
			// "PRIVATE KEY" text, so there it reaches LoadKeyFromSsh. All other input goes to
			// ImportPem2.
			if (pem.Contains("BEGIN RSA PRIVATE KEY") || pem.Contains("BEGIN RSA PUBLIC KEY") || pem.Contains("BEGIN DSA PRIVATE KEY") || pem.Contains("BEGIN EC PRIVATE KEY")) {
				ImportPemBlock (key, pem);
			}
			else {
				ImportPem2 (key, pem);
			}
			}
		/// <summary>
		/// Reads a little-endian key blob whose type tag is the four bytes at offset 8. Only "RSA2"
		/// and "DSS2" are accepted; anything else throws MailException 280. Each component is
		/// sliced at a position derived from the bit length and reversed to big-endian. Values the
		/// slices skip are recomputed: RSA InverseQ as Q⁻¹ mod P and DSA Y as G^X mod P.
		/// </summary>
		public static KeyContainer FromPrivateKeyBlob(byte[] blob){
			KeyContainer key = new KeyContainer ();
			string blobType = CodecUtilities.DecodeUtf8Range(blob, 8, 4); // get key type
			int bitLength = BitConverter.ToInt32(blob, KeyBitsOffset); // bit length (includes padding);
			int byteLength = bitLength / 8; // length of individual key components in bytes
			string message;
			if (blobType == "RSA2") {
				key.KeyType = 1;
				// Fields are laid out in units of half the modulus length. For a 2048-bit key,
				// byteLength is 256 and primeLength is 128. Relative to Sha1Length, the modulus
				// spans bytes 0–255, P starts at 256, Q at 384, DP at 512 and DQ at 640. The 128
				// bytes at 768 are skipped, and D is the 256 bytes from 896.
				int primeLength = byteLength / 2; //length of primes
				key.RsaParameters.Exponent = CodecUtilities.SliceBytes(blob, BlockSize, 4);
				key.RsaParameters.Modulus = CodecUtilities.SliceBytes(blob, Sha1Length, primeLength * 2);
				key.RsaParameters.P = CodecUtilities.SliceBytes(blob, Sha1Length + primeLength * 2, primeLength);
				key.RsaParameters.Q = CodecUtilities.SliceBytes(blob, Sha1Length + primeLength * 3, primeLength);
				key.RsaParameters.DP = CodecUtilities.SliceBytes(blob, Sha1Length + primeLength * 4, primeLength);
				key.RsaParameters.DQ = CodecUtilities.SliceBytes(blob, Sha1Length + primeLength * 5, primeLength);
				key.RsaParameters.D = CodecUtilities.SliceBytes(blob, Sha1Length + primeLength * 7, primeLength * 2);
				// The blob stores integers least significant byte first. Reversing each array in
				// place gives the big-endian order the parameter fields hold.
				Array.Reverse(key.RsaParameters.Exponent);
				Array.Reverse(key.RsaParameters.Modulus);
				Array.Reverse(key.RsaParameters.P);
				Array.Reverse(key.RsaParameters.Q);
				Array.Reverse(key.RsaParameters.DP);
				Array.Reverse(key.RsaParameters.DQ);
				Array.Reverse(key.RsaParameters.D);
				BigNumber rsaQ = new BigNumber(1, key.RsaParameters.Q);
				BigNumber rsaP = new BigNumber(1, key.RsaParameters.P);
				key.RsaParameters.InverseQ = rsaQ.ModInverse(rsaP).ToByteArray();
				return key;
			}
			else if (blobType == "DSS2") {
				key.KeyType = 2;
				// P and G are byteLength bytes long, while Q and X are Sha1Length bytes. The G and
				// X offsets are the literal 36 plus one or two multiples of byteLength.
				key.DsaParameters.P = CodecUtilities.SliceBytes(blob, BlockSize, bitLength / 8);
				key.DsaParameters.Q = CodecUtilities.SliceBytes(blob, BlockSize + byteLength, Sha1Length);
				key.DsaParameters.G = CodecUtilities.SliceBytes(blob, 36 + byteLength, byteLength);
				key.DsaParameters.X = CodecUtilities.SliceBytes(blob, 36 + byteLength * 2, Sha1Length);
				Array.Reverse(key.DsaParameters.P);
				Array.Reverse(key.DsaParameters.Q);
				Array.Reverse(key.DsaParameters.G);
				Array.Reverse(key.DsaParameters.X);
				BigNumber dsaG = new BigNumber(1, key.DsaParameters.G);
				BigNumber dsaP = new BigNumber(1, key.DsaParameters.P);
				BigNumber dsaX = new BigNumber(1, key.DsaParameters.X);
				// Y is not read from the blob; it is derived as G^X mod P from the three reversed
				// values.
				key.DsaParameters.Y = dsaG.ModPow(dsaX, dsaP).ToByteArray();
				return key;
			}
			else {
				message = "The certificate could not be decoded: corrupt key blob.";
				throw new MailException(280 ,message);
			}
		}
		/// <summary>
		/// Writes an RSA or DSA private key as a little-endian blob. The blob holds a fixed
		/// eight-byte header, a four-character type tag, size fields, and then each component
		/// through WriteBlobField. Keys that are neither RSA nor DSA produce EmptyBytes.Value
		/// rather than an error.
		/// </summary>
		public static byte[] ExportPrivateKeyBlob(KeyContainer key){
			ByteBuffer buffer = new ByteBuffer();
			if (key.IsRsa ()) {
				System.Security.Cryptography.RSAParameters rsa = key.GetRsaParameters ();
				CryptoHelper.NormalizeRsaParameters (ref rsa);
				//put it in a Capi blob 
				int bitLength = ((rsa.Modulus.Length * 8) + 8) / 512 * 512; // bit length as a multiple of 512
				BigNumber p = new BigNumber (1, rsa.P);
				BigNumber inverseQ = new BigNumber (1, rsa.InverseQ);
				// The coefficient written is InverseQ reduced mod P and trimmed, not the raw
				// InverseQ bytes.
				BigNumber coefficient = inverseQ.Mod (p);
				buffer.Append (new byte[] {7, 2, 0, 0, 0, 164, 0, 0 });
				buffer.AppendString ("RSA2");
				buffer.Append (CodecUtilities.ToBytesLittleEndian (bitLength, 4));
				// The exponent field is a four-byte little-endian integer, built from the first
				// four big-endian bytes of rsa.Exponent.
				int exponent = CodecUtilities.DecodeIntBigEndian (rsa.Exponent, 0, 4);
				buffer.Append (CodecUtilities.ToBytesLittleEndian (exponent, 4));
				// Modulus and D take bitLength/8 bytes, while the prime-sized fields use bitLength
				// / BlockSize.
				WriteBlobField (buffer, rsa.Modulus, bitLength / 8);
				WriteBlobField (buffer, rsa.P, bitLength / BlockSize);
				WriteBlobField (buffer, rsa.Q, bitLength / BlockSize);
				WriteBlobField (buffer, rsa.DP, bitLength / BlockSize);
				WriteBlobField (buffer, rsa.DQ, bitLength / BlockSize);
				byte[] coefficientBytes = CryptoHelper.GetTrimmedKeyBytes (coefficient);
				WriteBlobField (buffer, coefficientBytes, bitLength / BlockSize);
				WriteBlobField (buffer, rsa.D, bitLength / 8);
				return buffer.ToArray ();
			} else if (key.IsDsa ()) {
				System.Security.Cryptography.DSAParameters dsa = key.GetDsaParameters ();
				CryptoHelper.NormalizeDsaParameters (ref dsa);
				byte[] pBytes = CryptoHelper.TrimLeadingZero (dsa.P);
				byte[] qBytes = CryptoHelper.TrimLeadingZero (dsa.Q);
				byte[] gBytes = CryptoHelper.TrimLeadingZero (dsa.G);
				byte[] yBytes = CryptoHelper.TrimLeadingZero (dsa.Y);
				byte[] xBytes = CryptoHelper.TrimLeadingZero (dsa.X);
				// G and Y are padded to a multiple of 64 bits based on P's length. A 128-byte P
				// gives (1024+8)/64*64 = 1024 bits, so 128 bytes each.
				int paddedBits = (((pBytes.Length * 8) + 8) / 64) * 64;  //padded bit length of g and y
				buffer.Append (new byte[] {7, 3, 0, 0, 0, 34, 0, 0 });
				buffer.AppendString ("DSS4");
				buffer.Append (CodecUtilities.ToBytesLittleEndian (pBytes.Length * 8, 4)); // bitlength (p)
				buffer.Append (CodecUtilities.ToBytesLittleEndian (qBytes.Length * 8, 4));  // bitlength (q)
				buffer.Append (new byte[]{
					0,
					0,
					0,
					0
				}); // count (4 bytes)
				buffer.Append (CodecUtilities.ToBytesLittleEndian (xBytes.Length * 8, 4)); // bitlength (x);
				buffer.Append (new byte[]{
					AllBits,
					AllBits,
					AllBits,
					AllBits
				});
				buffer.Append (new byte[Sha1Length]); // padding
				// P, Q and X are written at their trimmed lengths with no padding, so these field
				// widths follow the actual values.
				WriteBlobField (buffer, pBytes, pBytes.Length);       //p 
				WriteBlobField (buffer, qBytes, qBytes.Length);         //q 
				WriteBlobField (buffer, gBytes, paddedBits / 8);       //g
				WriteBlobField (buffer, yBytes, paddedBits / 8);        //y
				WriteBlobField (buffer, xBytes, xBytes.Length);       //x 
				return buffer.ToArray ();
			}
			return EmptyBytes.Value;
		}
		/// <summary>
		/// Appends value least significant byte first and pads it to length with trailing zero
		/// bytes; {0x01,0x02,0x03} with length 5 writes 03 02 01 00 00. A value longer than length
		/// is cut to the first length bytes of the reversed array, which are the least significant
		/// ones. Array.Reverse works in place, so the caller's array is left reversed.
		/// </summary>
		private static void WriteBlobField(ByteBuffer buffer, byte[] value, int length){
			int padding = 0;
			if (value.Length < length) {
				padding = length - value.Length;
				length -= padding;
			}
			Array.Reverse (value); //LH endian output 
			buffer.Append (value, 0, length);
			for (int i = 0; i < padding; i++) {
				buffer.AppendByte (0);
			}
			}
		/// <summary>
		/// Imports through ImportPem2 into a new container and re-exports the key as "PKCS1" text.
		/// </summary>
		public static string ConvertPemToPkcs1(string pem){
			KeyContainer key = new KeyContainer ();
			ImportPem2 (key, pem);
			return ExportFormattedKey (key, "PKCS1");
		}
		/// <summary>
		/// Imports the same way, then runs the PuTTY private key export with password and comment
		/// and decodes the bytes as Latin-1.
		/// </summary>
		public static string ConvertPemToPpk(string pem, string password, string comment){
			KeyContainer key = new KeyContainer ();
			ImportPem2 (key, pem);
			return CodecUtilities.DecodeLatin1Bytes (ExportPuttyPrivateKey (key, password, comment));
		}
		/// <summary>
		/// Dispatches on format, compared case-insensitively, and most branches first reject store
		/// states they cannot serve with MailException 288. A branch that matches no store state
		/// falls through to the final MailException 292, as an unknown format does. The "Comment"
		/// option is read once for the SSH public, SSH2 private and PPK exports.
		/// </summary>
		public static byte[] ExportKey(Pkcs12Store2 store, string format, bool includePrivateKey, string password, System.Collections.Hashtable options){
if (store.IsEmpty ()) {
throw new MailException(288, "A valid certificate must be loaded before exporting.");
}
if (includePrivateKey && store.HasSecretKeyBag ()) {
throw new MailException(288, "Cannot export PKCS#11 certificate's private key");
}
string comment = SystemUtil.GetDictionaryValue (options, "Comment") == null ? "" : (string)SystemUtil.GetDictionaryValue (options, "Comment");
if (CodecUtilities.EqualsIgnoreCase (format, "Auto")) {
// In "Auto" mode, a certificate bag with the private key requested returns an empty array.
// Otherwise certificates become PEM "CERTIFICATE" text, and key-only stores become PKCS#8.
if (store.HasCertificateBag() & includePrivateKey) {
return EmptyBytes.Value;
}
else if (store.HasDirectCertificate () || store.HasPkcs7Bag () || store.HasCertificateBag()) {
return CodecUtilities.EncodePemLabeled (store.CurrentCertificateEncoded (), "CERTIFICATE");
}
else if (store.HasKeyOnly ()) {
if (includePrivateKey) {
if (!store.HasOtherKey ()) {
throw new MailException(288, "Cannot export public key to PKCS8 private key format.");
}
return CodecUtilities.EncodeLatin1Bytes (ExportPkcs8Encrypted (store.CurrentKeyContainer (), password));
}
return CodecUtilities.EncodeLatin1Bytes (ExportPkcs8Unencrypted (store.CurrentKeyContainer ()));
}
}
else if (CodecUtilities.EqualsIgnoreCase (format, "PFX") || CodecUtilities.EqualsIgnoreCase (format, "PKCS12")) {
if ( store.HasCertificateBag() ) {
return EmptyBytes.Value;
}
else if (store.HasKeyOnly ()) {
// A key-only store gets a self-signed certificate with the "FakeCertSubject" option as its
// subject, so the PFX has a certificate. The private key is included only when the container has
// one.
string fakeSubject = (string)SystemUtil.GetDictionaryValue (options, "FakeCertSubject");
CertificateStructure fakeCert = CreateSelfSigned (store.CurrentKeyContainer (), fakeSubject);
if (!store.CurrentKeyContainer ().HasPrivateKey ()) {
return ExportPkcs12 (fakeCert, password, null, null);
}
else {
return ExportPkcs12 (fakeCert, password, store.CurrentKeyContainer (), null);
}
}
else if (store.HasDirectCertificate ()) {
return ExportPkcs12 (store.CurrentCertificate ().Content.Certificate, password, null, null);
}
}
else if (CodecUtilities.EqualsIgnoreCase (format, "P7B")) {
if (store.HasPkcs7Bag ()) {
return store.GetEncodedData ();
}
else if (store.HasKeyOnly ()) {
throw new MailException(288, "Cannot export key to P7B format.");
}
// Without a PKCS#7 bag, a new empty signed-data structure is created and the current certificate
// is added as its content.
PkcsCollection signedData = Pkcs7CertificateStore.CreateEmptySignedData();
Pkcs7CertificateStore.AddContent ( signedData, store.CurrentCertificateEncoded ());
return signedData.Encode ();
}
else if (CodecUtilities.EqualsIgnoreCase (format, "X509")) {
if ( store.HasKeyOnly () ) {
throw new MailException(288, "Cannot export key to X509 format.");
}
return CodecUtilities.EncodePemLabeled (store.CurrentCertificateEncoded (), "CERTIFICATE");
}
else if (CodecUtilities.EqualsIgnoreCase (format, "XML")) {
// && binds tighter than ||, so this reads as (!includePrivateKey && HasCertificateBag) ||
// HasPkcs7Bag || HasDirectCertificate. A PKCS#7 bag or direct certificate takes this branch
// whatever includePrivateKey is.
if (!includePrivateKey && store.HasCertificateBag () || store.HasPkcs7Bag () || store.HasDirectCertificate ()) {
return CodecUtilities.EncodeLatin1Bytes ("<X509Data><X509Certificate>" + CodecUtilities.DecodeLatin1Bytes (CodecUtilities.EncodeBase64Wrapped (store.CurrentCertificateEncoded ())) + "</X509Certificate></X509Data>");
}
else if (store.CurrentKeyContainer () != null) {
if (includePrivateKey && !store.HasOtherKey ()) {
throw new MailException(288, "Cannot export public key to XML private key format.");
}
if (store.HasRsaKey ()) {
if (!includePrivateKey) {
return CodecUtilities.EncodeLatin1Bytes ( RsaToXml ( store.ExportRsaPublicKey (), false ) );
}
return CodecUtilities.EncodeLatin1Bytes ( RsaToXml ( store.ExportRsaPrivateKey (), true ) );
}
else if (store.HasDsaKey ()) {
if (!includePrivateKey) {
return CodecUtilities.EncodeLatin1Bytes ( DsaToXml ( store.ExportDsaPublicKey (), false ) );
}
return CodecUtilities.EncodeLatin1Bytes ( DsaToXml ( store.ExportDsaPrivateKey (), true ) );
}
else {
throw new MailException(288, "Cannot export ECDSA key or EdDSA key to XML format.");
}
}
}
else if (CodecUtilities.EqualsIgnoreCase (format, "PKCS8")) {
if (store.CurrentKeyContainer () == null) {
throw new MailException(288, "Cannot export certificate to PKCS8 format.");
}
if (includePrivateKey) {
if (!store.HasOtherKey ()) {
throw new MailException(288, "Cannot export public key to PKCS8 private key format.");
}
return CodecUtilities.EncodeLatin1Bytes (ExportPkcs8Encrypted (store.CurrentKeyContainer (), password));
}
return CodecUtilities.EncodeLatin1Bytes (ExportPkcs8Unencrypted (store.CurrentKeyContainer ()));
}
else if (CodecUtilities.EqualsIgnoreCase (format, "PEM")) {
if (includePrivateKey) {
// "PEM" calls ExportKey again with a concrete format. RSA and DSA keys use PKCS1 and other keys
// PKCS8; a public export with a certificate present uses X509.
return ExportKey ( store, store.CurrentKeyContainer () .IsRsa () || store.CurrentKeyContainer () .IsDsa () ? "PKCS1" : "PKCS8", true, password, options);
}
else if (store.CurrentCertificate () != null) {
return ExportKey ( store, "X509", false, password, options);
}
else if (store.CurrentKeyContainer () != null) {
return ExportKey ( store, store.CurrentKeyContainer () .IsRsa () || store.CurrentKeyContainer () .IsDsa () ? "PKCS1" : "PKCS8", false, password, options);
}
}
else if (CodecUtilities.EqualsIgnoreCase (format, "PKCS1")) {
if (store.CurrentKeyContainer () == null) {
throw new MailException(288, "Cannot export certificate to PKCS1 format.");
}
if (includePrivateKey) {
if (!store.HasOtherKey ()) {
throw new MailException(288, "Cannot export public key to PKCS1/PEM private key format.");
}
return CodecUtilities.EncodeLatin1Bytes (ExportPkcs1Encrypted (store.CurrentKeyContainer (), password));
}
return CodecUtilities.EncodeLatin1Bytes (ExportPkcs1Unencrypted (store.CurrentKeyContainer ()));
}
else if (format.ToLower ( System.Globalization.CultureInfo.InvariantCulture ).StartsWith ( "openssh", StringComparison.Ordinal ) ) {
if (store.CurrentKeyContainer () == null) {
throw new MailException(288, "Cannot export certificate to OpenSSH format.");
}
string keyComment;
if (includePrivateKey) {
if (!store.HasOtherKey ()) {
throw new MailException(288, "Cannot export public key to OpenSSHPrivateKey format.");
}
// The OpenSSH private export takes its comment from the key's "comment" attribute, not from the
// "Comment" option.
keyComment = SystemUtil.GetDictionaryValue (store.CurrentKeyContainer ().Attributes, "comment") == null ? "" : (string)SystemUtil.GetDictionaryValue (store.CurrentKeyContainer ().Attributes, "comment");
return CodecUtilities.EncodeLatin1Bytes (ToOpenSshPrivateKey (store.CurrentKeyContainer (), password, keyComment));
}
string[] openSshParts = CodecUtilities.SplitByCharsTrimmed ( format, "|", true );
// A format may carry a line length after "|", such as "OpenSSH|64"; without one, 72 is used.
// int.Parse throws on a non-numeric value.
int openSshLineLength = openSshParts.Length > 1 ? int.Parse ( openSshParts[1] ) : 72;
return CodecUtilities.EncodeLatin1Bytes (ToSshPublicKey (store.CurrentKeyContainer (), false, openSshLineLength, comment));
}
else if (format.ToLower ( System.Globalization.CultureInfo.InvariantCulture ).StartsWith ( "ssh2publickey", StringComparison.Ordinal ) ) {
if (store.CurrentKeyContainer () == null) {
throw new MailException(288, "Cannot export certificate to SSH2PublicKey format.");
}
string[] publicKeyParts = CodecUtilities.SplitByCharsTrimmed ( format, "|", true );
int publicKeyLineLength = publicKeyParts.Length > 1 ? int.Parse ( publicKeyParts[1] ) : 72;
return CodecUtilities.EncodeLatin1Bytes (ToSshPublicKey (store.CurrentKeyContainer (), true, publicKeyLineLength, comment));
}
else if (format.ToLower ( System.Globalization.CultureInfo.InvariantCulture ).StartsWith ( "ssh2privatekey", StringComparison.Ordinal ) ) {
if (store.CurrentKeyContainer () == null) {
throw new MailException(288, "Cannot export certificate to SSH2PrivateKey format.");
}
string[] privateKeyParts = CodecUtilities.SplitByCharsTrimmed ( format, "|", true );
int privateKeyLineLength = privateKeyParts.Length > 1 ? int.Parse ( privateKeyParts[1] ) : 72;
return CodecUtilities.EncodeLatin1Bytes (ToSsh2EncryptedPrivateKey (store.CurrentKeyContainer (), privateKeyLineLength, comment, password));
}
else if (CodecUtilities.EqualsIgnoreCase (format, "JWK")) {
if (store.CurrentKeyContainer () == null) {
throw new MailException(288, "Cannot export certificate to JWK format.");
}
// The key's attributes are replaced with the "CertAttrs" option before the JWK export, so the
// container loses whatever attributes it held before.
store.CurrentKeyContainer ().Attributes = (System.Collections.Hashtable)SystemUtil.GetDictionaryValue (options, "CertAttrs");
if (includePrivateKey && !store.HasOtherKey ()) {
throw new MailException(288, "Cannot export public key to JWK private key format.");
}
return CodecUtilities.EncodeLatin1Bytes (ExportJwk (store.CurrentKeyContainer (), includePrivateKey));
}
else if (CodecUtilities.EqualsIgnoreCase (format, "PPK")) {
if (store.CurrentKeyContainer () == null) {
throw new MailException(288, "Cannot export certificate to PPK format.");
}
// PPK always carries the private key, so a store without one is rejected whatever
// includePrivateKey says.
if (!store.HasOtherKey ()) {
throw new MailException(288, "Cannot export public key to PPK format.");
}
return ExportPuttyPrivateKey (store.CurrentKeyContainer (), password, comment);
}
throw new MailException(292, "Unsupported export format: " + format);
}
		/// <summary>
		/// Creates a key through CryptoHelper and stores its exported private parameters in a fresh
		/// container. RSA and DSA use keySize, while ECDSA and Ed names select a fixed curve id and
		/// ignore keySize. Unsupported names throw InvalidPaddingException.
		/// </summary>
		public static KeyContainer GenerateKey(string algorithm, int keySize){
			KeyContainer key = new KeyContainer ();
			if (CodecUtilities.EqualsIgnoreCase (algorithm, "RSA")) {
				System.Security.Cryptography.AsymmetricAlgorithm rsaAlgorithm = CryptoHelper.CreateAsymmetricAlgorithm ( "RSA" );
				CryptoHelper.SetAsymmetricKeySize ( rsaAlgorithm, keySize );
				System.Security.Cryptography.RSAParameters rsaParams = (System.Security.Cryptography.RSAParameters)CryptoHelper.ExportAsymmetricKey ( rsaAlgorithm, true );
				key.KeyType = 1;
				key.RsaParameters = rsaParams;
			}
			else if (CodecUtilities.EqualsIgnoreCase (algorithm, "DSA")) {
				System.Security.Cryptography.AsymmetricAlgorithm dsaAlgorithm = CryptoHelper.CreateAsymmetricAlgorithm ( "DSA" );
				CryptoHelper.SetAsymmetricKeySize ( dsaAlgorithm, keySize );
				System.Security.Cryptography.DSAParameters dsaParams = (System.Security.Cryptography.DSAParameters)CryptoHelper.ExportAsymmetricKey ( dsaAlgorithm, true );
				key.KeyType = 2;
				key.DsaParameters = dsaParams;
			}
			else if (algorithm.ToUpper ( System.Globalization.CultureInfo.InvariantCulture ).StartsWith ( "ECDSA", StringComparison.Ordinal )) {
				int curveId;
				// Each supported name maps to the id passed to SetCurveId; for example,
				// "ECDSA_P384" gives 1. The prefix test only routes names here, so "ECDSA_P999"
				// still throws.
				if (CodecUtilities.EqualsIgnoreCase ( algorithm, "ECDSA_P256" )) {
					curveId = 0;
				}
				else if (CodecUtilities.EqualsIgnoreCase ( algorithm, "ECDSA_P384" )) {
					curveId = 1;
				}
				else if (CodecUtilities.EqualsIgnoreCase ( algorithm, "ECDSA_P521" )) {
					curveId = 2;
				}
				else if (CodecUtilities.EqualsIgnoreCase ( algorithm, "ECDSA_secp256k1" )) {
					curveId = 10;
				}
				else if (CodecUtilities.EqualsIgnoreCase ( algorithm, "ECDSA_secp224k1" )) {
					curveId = 9;
				}
				else if (CodecUtilities.EqualsIgnoreCase ( algorithm, "ECDSA_secp192k1" )) {
					curveId = 8;
				}
				else if (CodecUtilities.EqualsIgnoreCase ( algorithm, "ECDSA_secp160k1" )) {
					curveId = 7;
				}
				else {
					throw new InvalidPaddingException("Unsupported public key algorithm.");
				}
				System.Security.Cryptography.AsymmetricAlgorithm ecAlgorithm = CryptoHelper.CreateAsymmetricAlgorithm ( "ECDSA" );
				((CngEccKey)ecAlgorithm).SetCurveId ( curveId );
				EcKeyData ecKey = (EcKeyData)CryptoHelper.ExportAsymmetricKey ( ecAlgorithm, true );
				key.KeyType = 3;
				key.EcKey = ecKey;
			}
			else if (algorithm.ToUpper ( System.Globalization.CultureInfo.InvariantCulture ).StartsWith ( "ED", StringComparison.Ordinal )) {
				int edCurveId;
				if (CodecUtilities.EqualsIgnoreCase ( algorithm, "Ed25519" )) {
					edCurveId = 3;
				}
				else if (CodecUtilities.EqualsIgnoreCase ( algorithm, "Ed448" )) {
					edCurveId = 4;
				}
				else {
					throw new InvalidPaddingException("Unsupported public key algorithm.");
				}
				// The Ed curves are created through the same "ECDSA" algorithm object and differ
				// only in curve id 3 or 4, but the container gets key type 4.
				System.Security.Cryptography.AsymmetricAlgorithm edAlgorithm = CryptoHelper.CreateAsymmetricAlgorithm ( "ECDSA" );
				((CngEccKey)edAlgorithm).SetCurveId ( edCurveId );
				EcKeyData edKey = (EcKeyData)CryptoHelper.ExportAsymmetricKey ( edAlgorithm, true );
				key.KeyType = 4;
				key.EcKey = edKey;
			}
			else {
				throw new InvalidPaddingException("Unsupported public key algorithm.");
			}
			return key;
		}
		/// <summary>
		/// Drops a single leading zero byte, so {0x00,0x80} becomes {0x80}. A second leading zero
		/// is kept, and an empty array throws IndexOutOfRangeException.
		/// </summary>
		private static byte[] StripLeadingZero(byte[] value){
			if (value[0] == 0) {
				return CodecUtilities.SliceBytes (value, 1, value.Length - 1);
			}
			else {
				return value;
			}
			}
		public static string ExportOpenSshPrivateKey(string pem, string password, string comment){
			KeyContainer key = new KeyContainer ();
			ParsePrivateKeyPem (key, pem);
			return CodecUtilities.DecodeLatin1Bytes (CodecUtilities.EncodePemLabeled (CertificateStore.EncodeKey (ToDotNetKey (key, ""), password, comment), "OPENSSH PRIVATE KEY"));
		}
		/// <summary>
		/// Returns the algorithm OID of a SubjectPublicKeyInfo, whose outer element's first child
		/// must be a SEQUENCE starting with an OID. Any other shape gives "", such as a PKCS#1 key
		/// whose first child is an INTEGER. Any parse exception also gives "".
		/// </summary>
		public static string ReadPublicKeyOid(byte[] der){
			//exception safe parser
			try {
				BerCodec reader = new BerCodec (der);
				  reader.ParseChildren(); //PublicKeyInfo Wrapper
				  //PublicKey Peek
				  if (reader.GetChildCount () > 0 && reader.GetChild(0).Tag == 48){ //First Child is a Sequence (type 0x30)
					  reader.GetChild(0).ParseChildren (); //PublicKey Wrapper
					  if (reader.GetChild(0).GetChildCount () > 0 && reader.GetChild(0).GetChild(0).Tag == 6){ //First PublicKey Child is the OID (type 0x06)
						  return reader.GetChild(0).GetChild(0).ReadOidString ();
					  }
				  }
				  } catch (Exception) {
			}
			return "";
		}
		/// <summary>
		/// Returns the OID only for the PKCS#8 shape: at least two children, an INTEGER and then a
		/// SEQUENCE whose first child is an OID. PKCS#1 and SEC1 private keys fail the SEQUENCE
		/// test and, like unparsable input, give "".
		/// </summary>
		public static string ReadPrivateKeyOid(byte[] der){
			//exception safe parser
			try {
				BerCodec reader = new BerCodec (der);
				  reader.ParseChildren(); //PrivateKeyInfo Wrapper
				  //PrivateKey Peek
				  if (reader.GetChildCount () >= 2 && reader.GetChild(0).Tag == 2 && reader.GetChild(1).Tag == 48) { //version INTEGER (type 0x02) followed by a Sequence (type 0x30)
					  reader.GetChild(1).ParseChildren (); //AlgorithmIdentifier Wrapper
					  if (reader.GetChild(1).GetChildCount () > 0 && reader.GetChild(1).GetChild(0).Tag == 6){ //First AlgorithmIdentifier Child is the OID (type 0x06)
						  return reader.GetChild(1).GetChild(0).ReadOidString ();
					  }
				  }
			  } catch (Exception) {
			}
			return "";
		}
		public static int MapOidToKeyType(string oid){
			int keyType = 0;
			if (oid.Equals("1.2.840.113549.1.1.1")) {
				keyType = 1;
			}
			else if (oid.Equals("1.2.840.10040.4.1")) {
				keyType = 2;
			}
			else if (oid.Equals("1.2.840.10045.2.1")) {
				keyType = 3;
			}
			else if (oid.Equals("1.3.101.112") || oid.Equals("1.3.101.113")) {
				keyType = 4;
			}
			else {
				keyType = 0;
			}
			return keyType;
			}
		/// <summary>
		/// Decodes a chain and appends each certificate's data as UTF-8 text followed by CRLF. It
		/// works from the last decoded certificate back to the first.
		/// </summary>
		public static string FormatCertificateChain(byte[] data){
			StringBuilder builder = new StringBuilder();
			CertChainBuilder chainBuilder = new CertChainBuilder();
			chainBuilder.Decode(data);
			ObjectList certificates = chainBuilder.Certificates;
			for (int i = certificates.GetCount() - 1; i >= 0; i--) {
				Certificate2 certificate = new Certificate2(((CertificateStructure)certificates.GetItem(i)).Encode());
				builder.Append(CodecUtilities.DecodeUtf8Bytes(certificate.GetCertificateData()) + "\r\n");
			}
			return builder.ToString();
		}
		/// <summary>
		/// Grows a chain from certificate by searching its own chain candidates for one that
		/// VerifyCertificate accepts against the current certificate. The collected certificates
		/// are then re-decoded into CertificateStructure objects and encoded by CertChainBuilder.
		/// </summary>
		public static byte[] BuildCertificateChain(Certificate2 certificate){
			CertChainBuilder chainBuilder = new CertChainBuilder();
			Certificate2[] candidates = certificate.GetCertificateChain();
			ObjectList chain = new ObjectList();
			chain.Add(certificate);
			Certificate2 current = certificate;
			for (int i = 0; i < candidates.Length; i++) {
				Certificate2 candidate = candidates[i];
				// Skipping a candidate with identical bytes keeps a certificate from being matched
				// against itself.
				if (!CodecUtilities.BytesEqual(current.GetRawCertificateBytes(), candidate.GetRawCertificateBytes())) {
					try {
						if (VerifyCertificate(current.GetRawCertificateBytes(), candidate.GetRawCertificateBytes())) {
							// A match is inserted with index 0 and becomes current. Setting i to
							// -1 restarts the scan at candidate 0 after the loop increment, so
							// candidates are found in any order. An InvalidPaddingException ends
							// the search with the chain built so far.
							chain.Insert(candidate, 0);
							current = candidate;
							i = -1;
						}
					}
					catch (InvalidPaddingException) {
						break;
					}
				}
			}
			for (int j = 0; j < chain.GetCount(); j++) {
				Certificate2 chainCert = (Certificate2)chain.GetItem(j);
				CertificateStructure structure = new CertificateStructure();
				structure.Decode(chainCert.GetRawCertificateBytes());
				chainBuilder.Certificates.Add(structure);
			}
			return chainBuilder.Encode();
		}
		/// <summary>
		/// Adds certificate to chain, then follows issuers through the certificates in pemChain.
		/// Each round looks for a pooled certificate whose normalized GetPrivateKeyName equals the
		/// current certificate's normalized distinguished name and which VerifyCertificate accepts.
		/// A match is added, becomes current, and is removed from the pool so it cannot match
		/// twice.
		/// </summary>
		public static void AppendMatchingChain(Certificate2 certificate, string pemChain, ObjectList chain){
			chain.Add(certificate);
			if (CodecUtilities.IsNullOrEmpty(pemChain)) {
				return;
			}
			string[] pemCerts = SplitPemCertificates(pemChain);
			ObjectList pool = new ObjectList();
			int index = 0;
			Certificate2 current;
			for (; index < pemCerts.Length; index++) {
				Certificate2 pooled = new Certificate2(7, pemCerts[index], "", "*");
				pool.Add(pooled);
			}
			current = certificate;
			while (true) {
				string currentName = NormalizeDistinguishedName(current.GetDistinguishedName());
				index = 0;
				for (; index < pool.GetCount(); index++) {
					Certificate2 candidate = (Certificate2)pool.GetItem(index);
					try {
						if (NormalizeDistinguishedName(candidate.GetPrivateKeyName()).Equals(currentName) && VerifyCertificate(current.GetRawCertificateBytes(), candidate.GetRawCertificateBytes())) {
							current = candidate;
							chain.Add(candidate);
							break;
						}
					}
					catch (InvalidPaddingException) {
						// The break leaves index below the pool count. The candidate whose
						// verification threw is therefore removed, and the search repeats with the
						// same current certificate.
						break;
					}
				}
				// Reaching the end of the pool means no issuer matched, so the chain is complete.
				if (index >= pool.GetCount()) {
					break;
				}
				pool.RemoveAt(index);
			}
		}
		/// <summary>
		/// Compares two byte arrays as big-endian integers built with sign 1, so leading zero bytes
		/// do not matter: {0x00,0x7F} equals {0x7F}. Two nulls are equal; exactly one null is not.
		/// </summary>
		public static bool IntegerBytesEqual(byte[] left, byte[] right){
			if (left == null && right == null) {
				return true;
			}
			if (left == null || right == null) {
				return false;
			}
			BigNumber leftNumber = new BigNumber(1, left);
			BigNumber rightNumber = new BigNumber(1, right);
			return leftNumber.Equals(rightNumber);
		}
	}
}
