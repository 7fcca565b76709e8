/*
 * Holds the per-connection state of an SSL/TLS handshake and derives from it the values the
 * handshake needs: version tests, transcript hashes, PRF and MAC output, Finished labels,
 * CertificateVerify content, and RSA, DSA and EC signing, verification and pre-master encryption.
 * Two CipherSession objects, ReadState and WriteState, carry the record ciphers, and every method
 * that takes a client value and a server value routes them to these by IsClientSide.
 * HashAlgorithmIndex must be set through UpdateHashAlgorithm or CopyFrom before the hashing, MAC
 * and signing calls, since they branch on it. Key parameters are read from the certificates on
 * each call, unless SetRsaParameters has supplied an RSA public key.
 */
using System;
using System.Security.Cryptography;
using Support;

namespace Asn1Codec {
	class TlsContext {
		public bool UsesExtendedMasterSecret;

		public short ProtocolVersion;

		public short CipherSuite;

		public byte[] ClientRandom;

		public byte[] ServerRandom;

		public byte[] MasterSecret;

		public byte[] SessionId;

		public Certificate2 LocalCertificate;

		public int HashAlgorithmIndex;

		public Certificate2 RemoteCertificate;

		private RSAParameters rsaParameters;

		/// <summary>
		/// Set only by SetRsaParameters or CopyFrom; while true, GetPublicRsaParameters returns
		/// rsaParameters for any RSA certificate instead of reading that certificate's key.
		/// </summary>
		private bool hasRsaParameters;

		public KeyAgreement KeyExchange;

		public byte[] ClientWriteSecret;

		public byte[] ServerWriteSecret;

		public byte[] VerifyData;

		public byte[] FinishedHash;

		public byte[] HandshakeMessages;

		public byte[] PreMasterSecret;

		public int SigningHashAlgorithm;

		public byte[] ServerExportKey;

		public int SigningAlgorithmId;

		public bool IsResuming;

		public int MessageSequence;

		public byte[] SessionTicket;

		/// <summary>
		/// Decides which of ReadState and WriteState receives the client-side and which the
		/// server-side keys, secrets and record transforms.
		/// </summary>
		public bool IsClientSide = true;

		/// <summary>
		/// Guards the one-time creation of cachedRsaKey, which is static and so shared by every
		/// context in the process.
		/// </summary>
		private static Object cacheLock = new Object();

		private static bool cachedRsaKeyCreated;

		public CipherSession ReadState = new CipherSession();

		public CipherSession WriteState = new CipherSession();

		private static RSAParameters cachedRsaKey;

		/// <summary>
		/// Versions are compared as the two-byte code read as a number, major times 256 plus minor:
		/// 3*256+0 = 768 and 3*256+3 = 771. The two OrLater tests use &gt;=, so 772 passes both,
		/// while IsTls12 matches 771 alone.
		/// </summary>
		public bool IsSsl30() {
			return ProtocolVersion == 768;
		}

		public bool IsTls10OrLater() {
			return ProtocolVersion >= 769;
		}

		public bool IsTls11OrLater() {
			return ProtocolVersion >= 770;
		}

		public bool IsTls12() {
			return ProtocolVersion == 771;
		}

		public bool IsTls13() {
			return IsTls13Version(ProtocolVersion);
		}

		/// <summary>
		/// A write value of true returns WriteState's cipher and false returns ReadState's;
		/// IsClientSide plays no part in the choice.
		/// </summary>
		public CipherValidator GetVersionPolicy(bool write) {
			if ( !write) return ReadState.cipher;
			return WriteState.cipher;
		}

		public bool HasWriteCipher() {
			return WriteState.IsInitialized();
		}

		public bool HasReadCipher() {
			return ReadState.IsInitialized();
		}

		public void SetRsaParameters(RSAParameters parameters) {
			rsaParameters = parameters;
			hasRsaParameters = true;
		}

		/// <summary>
		/// Prefers the key-exchange object's size, then 512 when an export key is needed, and
		/// otherwise the bit length of the RSA modulus; a 1024-bit modulus gives 1024.
		/// </summary>
		public int GetKeyLength() {
			if (KeyExchange != null) return KeyExchange.GetKeySize(); 
			if (NeedsExportKey()) return 512; 
			try {
				RSAParameters parameters = IsClientSide ? GetPublicRsaParameters(LocalCertificate) : GetPrivateRsaParameters(RemoteCertificate);
				return new BigNumber(1, parameters.Modulus).BitLength();
			}
			catch (Exception) {
				// Any failure to read the key, such as a null certificate making the parameter
				// getter throw, yields 0 instead of an exception.
				return 0;
			}
		}

		/// <summary>
		/// The client transforms outgoing records with WriteState and the server uses ReadState;
		/// DecryptRecord uses the opposite pairing.
		/// </summary>
		public void EncryptRecord(byte[] input, byte[] output) {
			if (IsClientSide) WriteState.Transform(input, output); 
			else ReadState.Transform(input, output);
		}

		public void DecryptRecord(byte[] input, byte[] output) {
			if (IsClientSide) ReadState.Transform(input, output); 
			else WriteState.Transform(input, output);
		}

		/// <summary>
		/// Each side reads with the peer's key and writes with its own, so the client's ReadState
		/// gets serverKey and the server's ReadState gets clientKey.
		/// </summary>
		public void SetKeyMaterial(byte[] clientKey, byte[] serverKey) {
			if (IsClientSide) {
				ReadState.Write(serverKey);
				WriteState.Write(clientKey);
			}
			else {
				ReadState.Write(clientKey);
				WriteState.Write(serverKey);
			}
		}

		/// <summary>
		/// Follows the same pairing as SetKeyMaterial but passes the secrets to WriteInput.
		/// </summary>
		public void SetMacSecrets(byte[] clientSecret, byte[] serverSecret) {
			if (IsClientSide) {
				ReadState.WriteInput(serverSecret);
				WriteState.WriteInput(clientSecret);
			}
			else {
				ReadState.WriteInput(clientSecret);
				WriteState.WriteInput(serverSecret);
			}
		}

		public static bool IsTls13Version(int version) {
			return version == 772;
		}

		/// <summary>
		/// ReadState's cipher must already be set; the index it returns drives the hash choice in
		/// ComputeHashOfMessages, ComputeHmac and SignHandshakeHash.
		/// </summary>
		public void UpdateHashAlgorithm() {
			HashAlgorithmIndex = ReadState.cipher.GetHashAlgorithmIndex(ProtocolVersion);
		}

		/// <summary>
		/// Index 2 selects SHA384, 1 selects SHA256 and 0 the combined MD5SHA1; any other index
		/// throws MailException 276.
		/// </summary>
		public byte[] ComputeHashOfMessages(byte[] messages) {
			switch (HashAlgorithmIndex) {
				case 2:
					return CryptoHelper.CreateHashAlgorithm("SHA384").ComputeHash(messages);

				case 1:
					return CryptoHelper.CreateHashAlgorithm("SHA256").ComputeHash(messages);

				case 0:
					return CryptoHelper.CreateHashAlgorithmByName("MD5SHA1").ComputeHash(messages);
			}
			throw new MailException(276, "Unsupported TLS version.");
		}

		/// <summary>
		/// Builds the content signed for a certificate verify: 64 bytes of 0x20, the label for the
		/// signing side, a zero byte, then the transcript hash. With a 32-byte SHA256 hash the
		/// buffer is 64 + label length + 1 + 32 bytes. The local side signs with SigningAlgorithmId
		/// and the peer with SigningHashAlgorithm.
		/// </summary>
		public byte[] ComputeSignature(byte[] messages, bool isLocal) {
			byte[] hash = ComputeHashOfMessages(messages);
			ByteBuffer buffer = new ByteBuffer();
			for (int i = 0; i < 64; i++) buffer.AppendByte(32); 
			if (IsClientSide) {
				if (isLocal) buffer.Append(TlsConstants.ClientCertVerifyLabel); 
				else buffer.Append(TlsConstants.ServerCertVerifyLabel);
			}
			else if (isLocal) buffer.Append(TlsConstants.ServerCertVerifyLabel); else buffer.Append(TlsConstants.ClientCertVerifyLabel);
			buffer.AppendByte(0);
			buffer.Append(hash);
			int scheme = isLocal ? SigningAlgorithmId : SigningHashAlgorithm;
			// For schemes 2055 and 2056 the content is returned unhashed; every other scheme
			// hashes it with the algorithm named for that scheme.
			if (scheme == 2055 || scheme == 2056) return buffer.ToArray(); 
			return CryptoHelper.CreateHashAlgorithm(TlsConstants.GetSignatureHashName(scheme)).ComputeHash(buffer.ToArray());
		}

		/// <summary>
		/// Sending picks this side's label and receiving picks the peer's, so the server sends the
		/// server label and expects the client label; SSL 3.0 uses the sender-id bytes in place of
		/// the Finished labels.
		/// </summary>
		public byte[] GetFinishedLabel(bool sending) {
			if (sending) {
				if (IsSsl30()) {
					if ( !IsClientSide) return TlsConstants.ServerSenderIdBytes; 
					return TlsConstants.ClientSenderIdBytes;
				}
				if ( !IsClientSide) return TlsConstants.ServerFinishedLabel; 
				return TlsConstants.ClientFinishedLabel;
			}
			if (IsSsl30()) {
				if ( !IsClientSide) return TlsConstants.ClientSenderIdBytes; 
				return TlsConstants.ServerSenderIdBytes;
			}
			if ( !IsClientSide) return TlsConstants.ClientFinishedLabel; 
			return TlsConstants.ServerFinishedLabel;
		}

		/// <summary>
		/// Both randoms must already be set, since they are passed straight to the new object.
		/// </summary>
		public CachedCertificate GetKeyBlock() {
			return new CachedCertificate(ClientRandom, ServerRandom);
		}

		/// <summary>
		/// Copies the resumable session parameters by reference; record states, the key exchange,
		/// handshake buffers and secrets other than MasterSecret are left as they are.
		/// </summary>
		public void CopyFrom(TlsContext other) {
			MasterSecret = other.MasterSecret;
			CipherSuite = other.CipherSuite;
			UsesExtendedMasterSecret = other.UsesExtendedMasterSecret;
			ServerRandom = other.ServerRandom;
			rsaParameters = other.rsaParameters;
			hasRsaParameters = other.hasRsaParameters;
			RemoteCertificate = other.RemoteCertificate;
			LocalCertificate = other.LocalCertificate;
			ProtocolVersion = other.ProtocolVersion;
			SessionId = other.SessionId;
			ClientRandom = other.ClientRandom;
			HashAlgorithmIndex = other.HashAlgorithmIndex;
		}

		/// <summary>
		/// A non-exportable read cipher gives false. With an exportable cipher the result is true
		/// when there is no remote certificate, when its modulus exceeds 512 bits, or when reading
		/// it throws InvalidPaddingException; a 512-bit modulus gives false.
		/// </summary>
		public bool NeedsExportKey() {
			if (ReadState.cipher.IsExportable()) {
				if (RemoteCertificate != null) {
					try {
						RSAParameters parameters = GetPrivateRsaParameters(RemoteCertificate);
						return new BigNumber(1, parameters.Modulus).BitLength() > 512;
					}
					catch (InvalidPaddingException) { }
				}
				else return true; 
			}
			else return false; 
			return true;
		}

		/// <summary>
		/// The flag is checked both before and inside the lock, so the 512-bit RSA key pair is
		/// generated at most once and then returned to every caller.
		/// </summary>
		public static RSAParameters GetCachedRsaKey() {
			if ( !cachedRsaKeyCreated) {
				lock (cacheLock) {
					if ( !cachedRsaKeyCreated) {
						AsymmetricAlgorithm algorithm = CryptoHelper.CreateAsymmetricAlgorithm("RSA");
						CryptoHelper.SetAsymmetricKeySize(algorithm, 512);
						cachedRsaKey = (RSAParameters)CryptoHelper.ExportAsymmetricKey(algorithm, true);
						cachedRsaKeyCreated = true;
					}
				}
			}
			return cachedRsaKey;
		}

		/// <summary>
		/// An empty label leaves the seed as the data; otherwise the label is prepended to it.
		/// </summary>
		public byte[] ComputeMac(byte[] secret, byte[] label, byte[] seed, int length) {
			byte[] data = seed;
			if (label.Length != 0) data = TlsConstants.ConcatBytes(label, seed); 
			return ComputeHmac(secret, data, length);
		}

		/// <summary>
		/// SSL 3.0 takes its own derivation whatever the index; otherwise index 1 uses SHA256,
		/// index 2 SHA384, and every other index the split-key MAC.
		/// </summary>
		public byte[] ComputeHmac(byte[] secret, byte[] data, int length) {
			if (IsSsl30()) return KeyDerivation.DeriveMixedKey(secret, data, length);
			if (HashAlgorithmIndex == 1) return KeyDerivation.ComputeHmacSha256(secret, data, length);
			if (HashAlgorithmIndex == 2) return KeyDerivation.ComputeHmacSha384(secret, data, length);
			return KeyDerivation.ComputeSplitKeyMac(secret, data, length);
		}

		/// <summary>
		/// TLS 1.0 and later prefix a two-byte length, while SSL 3.0 writes the ciphertext bare;
		/// since length equals the array length, the range written starts at offset 0 and covers
		/// all of it. Non-RSA certificates throw MailException 278.
		/// </summary>
		public void WriteEncryptedPreMaster(byte[] preMaster, PacketBuffer packet) {
			Certificate2 certificate = LocalCertificate;
			byte[] encrypted = null;
			if (certificate.GetKeyType() == 1) {
				encrypted = CryptoHelper.EncryptPublic((object)GetPublicRsaParameters(certificate), preMaster, false);
				int length = encrypted.Length;
				if (IsTls10OrLater()) packet.WriteUInt16(length); 
				packet.WriteBytesRange(encrypted, encrypted.Length - length, length);
			}
			else throw new MailException(278, "Public Key Encryption only supported with RSA certificates");
		}

		public byte[] EncryptWithPublicKey(byte[] data) {
			Certificate2 certificate = RemoteCertificate;
			// Uses the cached 512-bit key when an export key is needed, otherwise the remote
			// certificate's private RSA parameters, and drops one leading zero byte from the
			// result.
			if (certificate.GetKeyType() == 1) return StripLeadingZero(CryptoHelper.DecryptPublic((object)(NeedsExportKey() ? GetCachedRsaKey() : GetPrivateRsaParameters(certificate)), data, false)); 
			throw new MailException(278, "Public Key Encryption only supported with RSA certificates");
		}

		public bool VerifySignature(byte[] data, byte[] signature, string hashName) {
			// PSS is used only under TLS 1.3 with a scheme that UsesPssSignature accepts.
			return VerifyWithCertificate(LocalCertificate, data, signature, hashName, UsesPssSignature(SigningHashAlgorithm));
		}

		public bool VerifySignatureWith(byte[] data, byte[] signature, string hashName, bool usePss) {
			return VerifyWithCertificate(LocalCertificate, data, signature, hashName, usePss);
		}

		/// <summary>
		/// Dispatches on key type: 1 verifies an RSA hash, 3 verifies an EC hash, 4 verifies the
		/// raw data with no hash name, and any other type is treated as DSA.
		/// </summary>
		private bool VerifyWithCertificate(Certificate2 certificate, byte[] data, byte[] signature, string hashName, bool usePss) {
			if (certificate.GetKeyType() == 1) return CryptoHelper.VerifyHashedWithOptions((object)GetPublicRsaParameters(certificate), signature, data, hashName, usePss, hashName, -1); 
			if (certificate.GetKeyType() == 3) return CryptoHelper.VerifyHashed(GetEcKeyData(certificate), signature, data, hashName);
			if (certificate.GetKeyType() == 4) return CryptoHelper.VerifyData(GetEcKeyData(certificate), signature, data, "");
			return CryptoHelper.VerifyHashed((object)GetPublicDsaParameters(certificate), signature, data, hashName);
		}

		/// <summary>
		/// Signs with the remote certificate's private key; the hash name follows
		/// HashAlgorithmIndex, and under TLS 1.3 the name for SigningAlgorithmId replaces it.
		/// </summary>
		public byte[] SignHandshakeHash(byte[] hash) {
			Certificate2 certificate = RemoteCertificate;
			if (certificate.GetKeyType() == 1) {
				string hashName = "MD5SHA1";
				if (HashAlgorithmIndex == 1) hashName = "SHA256"; 
				if (HashAlgorithmIndex == 2) hashName = "SHA384"; 
				RSAParameters parameters = GetPrivateRsaParameters(certificate);
				if (IsTls13()) hashName = TlsConstants.GetSignatureHashName(SigningAlgorithmId); 
				return CryptoHelper.SignHashedWithAlgorithm(parameters, hash, hashName, UsesPssSignature(SigningAlgorithmId));
			}
			else if (certificate.GetKeyType() == 3) {
				string ecHashName = "MD5SHA1";
				if (HashAlgorithmIndex == 1) ecHashName = "SHA256"; 
				if (HashAlgorithmIndex == 2) ecHashName = "SHA384"; 
				if (IsTls13()) ecHashName = TlsConstants.GetSignatureHashName(SigningAlgorithmId); 
				return CryptoHelper.SignHashedWithOptions(GetEcKeyData(certificate), hash, ecHashName, false, null, 0, true);
			}
			else if (IsTls13() && certificate.GetKeyType() == 4) return CryptoHelper.SignData(GetEcKeyData(certificate), hash, "");
			byte[] signature = CryptoHelper.SignHashed(GetPrivateDsaParameters(certificate), hash, "SHA1");
			// The DSA signature is split into a fixed 20-byte r and the remaining bytes as s, so a
			// 40-byte signature gives r and s of 20 bytes each, which are then DER-encoded as an
			// integer pair.
			byte[] r = new byte[20];
			byte[] s = new byte[signature.Length - r.Length];
			ArrayUtil.Copy(signature, 0, r, 0, r.Length);
			ArrayUtil.Copy(signature, r.Length, s, 0, s.Length);
			return CryptoHelper.EncodeDerIntegerPair(r, s);
		}

		/// <summary>
		/// Removes at most one leading zero byte: {0x00, 0x81} becomes {0x81}, and {0x00, 0x00,
		/// 0x01} becomes {0x00, 0x01}. An empty array throws IndexOutOfRangeException on the first
		/// index.
		/// </summary>
		public static byte[] StripLeadingZero(byte[] data) {
			if (data[0] == 0) {
				byte[] result = new byte[data.Length - 1];
				ArrayUtil.Copy(data, 1, result, 0, result.Length);
				return result;
			}
			return data;
		}

		/// <summary>
		/// Modulus and D are always filled; the exponent and CRT values are filled only when the
		/// key holder also implements ICompositeProvider.
		/// </summary>
		private RSAParameters GetPrivateRsaParameters(Certificate2 certificate) {
			if (certificate == null) throw new MailException(278, "Have no Certificate to get private keys from"); 
			RSAParameters parameters = new RSAParameters();
			IProviderHolder holder = (IProviderHolder)certificate.GetPrivateKeyObject();
			parameters.Modulus = ToUnsignedBytes(holder.GetKey());
			parameters.D = ToUnsignedBytes(holder.GetProvider());
			if (holder is ICompositeProvider) {
				ICompositeProvider composite = (ICompositeProvider)holder;
				parameters.Exponent = ToUnsignedBytes(composite.GetKeyStore());
				parameters.P = ToUnsignedBytes(composite.GetCertStore());
				parameters.Q = ToUnsignedBytes(composite.GetSigner());
				parameters.DP = ToUnsignedBytes(composite.GetEncryptor());
				parameters.DQ = ToUnsignedBytes(composite.GetDecryptor());
				parameters.InverseQ = ToUnsignedBytes(composite.GetHasher());
			}
			return parameters;
		}

		/// <summary>
		/// Returns parameters with no modulus or exponent when the certificate has no key object,
		/// and throws for a null or non-RSA certificate.
		/// </summary>
		private RSAParameters GetPublicRsaParameters(Certificate2 certificate) {
			if (certificate != null && certificate.GetKeyType() == 1) {
				if (hasRsaParameters) return rsaParameters; 
				ICompositeSession session = (ICompositeSession)certificate.GetKeyObject();
				RSAParameters parameters = new RSAParameters();
				if (session != null) {
					parameters.Modulus = ToUnsignedBytes(session.GetKey());
					parameters.Exponent = ToUnsignedBytes(session.GetCore());
				}
				return parameters;
			}
			throw new MailException(278, "No RSA Public Key Available");
		}

		/// <summary>
		/// A null key object leaves X empty, and a null provider source leaves P, G and Q empty; no
		/// exception follows in either case.
		/// </summary>
		private DSAParameters GetPrivateDsaParameters(Certificate2 certificate) {
			if (certificate == null) throw new MailException(278, "Have no Certificate to get private keys from"); 
			IProviderAggregate aggregate = (IProviderAggregate)certificate.GetPrivateKeyObject();
			DSAParameters parameters = new DSAParameters();
			IProviderSource source = null;
			if (aggregate != null) {
				parameters.X = ToUnsignedBytes(aggregate.GetHandle());
				source = aggregate.GetProviders();
			}
			if (source != null) {
				parameters.P = ToUnsignedBytes(source.GetPrimary());
				parameters.G = ToUnsignedBytes(source.GetFallback());
				parameters.Q = ToUnsignedBytes(source.GetSecondary());
			}
			return parameters;
		}

		/// <summary>
		/// Throws unless the certificate has key type 2 and a non-null key object.
		/// </summary>
		private DSAParameters GetPublicDsaParameters(Certificate2 certificate) {
			if (certificate != null && certificate.GetKeyType() == 2) {
				IExtendedProviderHost host = (IExtendedProviderHost)certificate.GetKeyObject();
				if (host != null) {
					DSAParameters parameters = new DSAParameters();
					IProviderSource source = null;
					if (host != null) {
						parameters.Y = ToUnsignedBytes(host.GetMainProvider());
						source = host.GetProviders();
					}
					if (source != null) {
						parameters.P = ToUnsignedBytes(source.GetPrimary());
						parameters.G = ToUnsignedBytes(source.GetFallback());
						parameters.Q = ToUnsignedBytes(source.GetSecondary());
					}
					return parameters;
				}
			}
			throw new MailException(278, "No DSA Public Key Available");
		}

		/// <summary>
		/// Key type 4 is exported through ExportEdParameters and every other type through
		/// ExportEcParameters.
		/// </summary>
		private EcKeyData GetEcKeyData(Certificate2 certificate) {
			if (certificate.GetKeyType() == 4) return (EcKeyData)KeyFormatter.ExportEdParameters(certificate); 
			return (EcKeyData)KeyFormatter.ExportEcParameters(certificate);
		}

		/// <summary>
		/// Rebuilds the value as a positive number and drops the sign byte that ToByteArray can
		/// prepend; null stays null.
		/// </summary>
		private byte[] ToUnsignedBytes(BigNumber number) {
			if (number == null) return null; 
			return StripLeadingZero(new BigNumber(1, number.ToByteArray()).ToByteArray());
		}

		private bool UsesPssSignature(int scheme) {
			return (IsTls13() && (scheme == 2052 || scheme == 2053 || scheme == 2054));
		}
	}
}
