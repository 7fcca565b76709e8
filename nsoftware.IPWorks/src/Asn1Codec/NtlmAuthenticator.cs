/*
 * Builds NTLM handshake messages on the client side and parses the server's challenge. On Windows
 * outside Mono, Negotiate and Kerberos handshakes, and handshakes with default or system
 * credentials, go to the system SSPI through DomainLocator instead. GetToken is the entry point:
 * an empty input token starts a handshake and yields a negotiate message, and a non-empty one is
 * read as the challenge and answered with an authenticate message. Answering the challenge derives
 * signing and sealing keys into fields, which UnwrapMessage later uses with an RC4 stream and a
 * receive counter. _flags carries the negotiated flags between these steps, and _trace collects a
 * readable log of every token through LogToken.
 */
using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

using Support;

namespace Asn1Codec
{
    internal class NtlmAuthenticator : PlatformInfo
    {
        /// <summary>
        /// Written as a C string at the head of every message, which makes it occupy 8 bytes, so
        /// the message type sits at offset 8 and the first header field at offset 12. The challenge
        /// must start with the same string, and LogToken uses its UTF-8 bytes to recognise NTLM
        /// tokens.
        /// </summary>
        private const string Signature = "NTLMSSP";

        // Message Type
        private const int NegotiateMessageType = 1;
        /// <summary>
        /// Message types are the 32-bit word right after the signature. CreateAuthenticateMessage
        /// rejects any input whose type is not this value.
        /// </summary>
        private const int ChallengeMessageType = 2;
        /// <summary>
        /// LogToken also uses this value to pick the authenticate layout when it logs a token.
        /// </summary>
        private const int AuthenticateMessageType = 3;

        // Flags.
        private const int NegotiateKeyExchange = 0x40000000;
        /// <summary>
        /// Masks over the 32-bit negotiate flags word. The highest bit, Negotiate56, is declared
        /// near the end of the class as a uint because 0x80000000 does not fit in an int constant,
        /// and it is cast to int where it is combined with these.
        /// </summary>
        private const int Negotiate128 = 0x20000000;
        private const int Reserved1 = 0x10000000;
        private const int Reserved2 = 0x08000000;
        private const int Reserved3 = 0x04000000;
        private const int NegotiateVersion = 0x02000000;
        private const int Reserved4 = 0x01000000;
        /// <summary>
        /// The client sets this bit in its reply whenever the server's flags contain RequestTarget.
        /// Under NTLMv2 the bit then makes the LMv2 response empty.
        /// </summary>
        private const int NegotiateTargetInfo = 0x00800000;
        /// <summary>
        /// Checked only in ComputeLmSessionKey, and only when the LM key bit is clear.
        /// </summary>
        private const int RequestNonNtSessionKey = 0x00400000;
        private const int Reserved5 = 0x00200000;
        private const int NegotiateIdentify = 0x00100000;
        /// <summary>
        /// Chooses the key derivation. With it, signing and sealing keys are MD5 of the session key
        /// and a magic string. Without it, there are no signing keys and the sealing keys are
        /// altered prefixes of the session key.
        /// </summary>
        private const int ExtendedSessionSecurity = 0x00080000;
        private const int Reserved6 = 0x00040000;
        private const int TargetTypeServer = 0x00020000;
        private const int TargetTypeDomain = 0x00010000;
        private const int NegotiateAlwaysSign = 0x00008000;
        private const int Reserved7 = 0x00004000;
        /// <summary>
        /// Set by WriteOptionalString only when a non-empty workstation is written into the
        /// negotiate message.
        /// </summary>
        private const int OemWorkstationSupplied = 0x00002000;
        /// <summary>
        /// Set only when a non-empty domain is written into the negotiate message.
        /// </summary>
        private const int OemDomainSupplied = 0x00001000;
        private const int NegotiateAnonymous = 0x00000800;
        private const int Reserved8 = 0x00000400;
        private const int NegotiateNtlm = 0x00000200;
        private const int Reserved9 = 0x00000100;
        /// <summary>
        /// Makes ComputeLmSessionKey build the key from the LM hash with two DES operations.
        /// </summary>
        private const int NegotiateLmKey = 0x00000080;
        private const int NegotiateDatagram = 0x00000040;
        /// <summary>
        /// Requested only when key exchange is enabled. In the reply, this bit and NegotiateSign
        /// decide whether any session key is derived at all.
        /// </summary>
        private const int NegotiateSeal = 0x00000020;
        /// <summary>
        /// When present in the final flags, client and server signing keys are derived. They stay
        /// null without extended session security.
        /// </summary>
        private const int NegotiateSign = 0x00000010;
        private const int Reserved10 = 0x00000008;
        private const int RequestTarget = 0x00000004;
        private const int NegotiateOem = 0x00000002;
        private const int NegotiateUnicode = 0x00000001;

        /// <summary>
        /// Charset for the negotiate message, and for challenges that only offer OEM.
        /// </summary>
        private const string AsciiCharset = "ASCII";
        /// <summary>
        /// Chosen once the server sets NegotiateUnicode. It is also always used for the password
        /// bytes behind the NT hash and for the NTLMv2 user and domain string.
        /// </summary>
        private const string UnicodeCharset = "utf-16";

        /// <summary>
        /// Flags agreed so far. CreateNegotiateMessage sets it to the requested flags, and
        /// CreateAuthenticateMessage replaces it with the server's flags after adjustments. Key
        /// derivation and UnwrapMessage both read the final value.
        /// </summary>
        private int _flags;
        /// <summary>
        /// Decides whose keys UnwrapMessage uses. Outside SSPI, it also makes GetToken return an
        /// empty token.
        /// </summary>
        private bool _isServer;
        /// <summary>
        /// Built lazily from the matching sealing key and then kept, so the RC4 keystream carries
        /// on from one message to the next. Messages must therefore be unwrapped in the order they
        /// were sealed.
        /// </summary>
        private ICryptoTransform _clientSealCipher;
        private ICryptoTransform _serverSealCipher;
        /// <summary>
        /// Null until CreateAuthenticateMessage derives it. It also stays null when signing was not
        /// agreed, when there is no session key, or when extended session security is off.
        /// </summary>
        private byte[] _clientSigningKey;
        /// <summary>
        /// Null until CreateAuthenticateMessage derives it, and null when sealing was not agreed.
        /// Once set, it feeds EnsureClientSealCipher on the server side.
        /// </summary>
        private byte[] _clientSealingKey;
        private byte[] _serverSigningKey;
        private byte[] _serverSealingKey;
        /// <summary>
        /// Counts messages that UnwrapMessage decrypted with a cipher. Each count goes into the
        /// expected signature as four bytes, lowest byte first.
        /// </summary>
        private int _receiveSequence;
        /// <summary>
        /// When true, GetToken uses SSPI even with an explicit user and password, and SealMessage
        /// and UnwrapMessage wrap through SSPI.
        /// </summary>
        private bool _useSystemCredentials;
        private bool _extendedProtection;
        /// <summary>
        /// Opaque SSPI handles held between handshake rounds. They are passed by reference so
        /// DomainLocator can replace them, and are freed by Dispose or when a new handshake starts.
        /// </summary>
        private object _credentialsHandle;
        private object _contextHandle;
        /// <summary>
        /// Passed unchanged to SSPI and written to the trace. The managed NTLM path ignores it.
        /// </summary>
        private int _requestFlags;
        private bool _useNtlmV2;
        private bool _useKeyExchange;
        /// <summary>
        /// Certificate whose SHA-256 hash goes into the NTLMv2 channel binding pair. It is unused
        /// under NTLMv1.
        /// </summary>
        private Certificate2 _channelBindings;
        /// <summary>
        /// Starts as UTF-8 and changes to ASCII when a negotiate message is built, then to UTF-16
        /// if the server chooses Unicode.
        /// </summary>
        private string _charset = "utf-8";
        /// <summary>
        /// Credentials from the last GetToken call. The hash helpers and GetSystemUserName read
        /// these fields, not the method arguments.
        /// </summary>
        private string _user = "";
        private string _domain = "";
        private string _password = "";
        private string _workstation = "";
        private string _remoteHost = "";
        /// <summary>
        /// Used only for NTLMv1 without extended session security. True repeats the NT response in
        /// the LM field, and false sends a response computed from the LM hash.
        /// </summary>
        private bool _sendNtlmResponse = true;
        /// <summary>
        /// Replaced with a fresh builder at the start of each handshake, so GetTraceText reports
        /// only the current one.
        /// </summary>
        private TextBuilder _trace = new TextBuilder();

        /// <summary>
        /// System credentials and extended protection both default to false here.
        /// </summary>
        public NtlmAuthenticator(bool isServer)
        {
            _isServer = isServer;
        }

        public NtlmAuthenticator(bool isServer, bool useSystemCredentials, bool extendedProtection)
        {
            _isServer = isServer;
            _useSystemCredentials = useSystemCredentials;
            _extendedProtection = extendedProtection;
        }

        /// <summary>
        /// Returns everything logged since the last call to GetToken with an empty input token.
        /// </summary>
        public string GetTraceText()
        {
            return _trace.GetText();
        }

        public bool GetSendNtlmResponse()
        {
            return _sendNtlmResponse;
        }

        public void SetSendNtlmResponse(bool value)
        {
            _sendNtlmResponse = value;
        }

        public bool GetExtendedProtection()
        {
            return _extendedProtection;
        }

        public void SetExtendedProtection(bool value)
        {
            _extendedProtection = value;
        }

        public bool GetUseSystemCredentials()
        {
            return _useSystemCredentials;
        }

        public void SetUseSystemCredentials(bool value)
        {
            _useSystemCredentials = value;
        }

        public void SetWorkstation(string value)
        {
            _workstation = value;
        }

        public string GetWorkstation()
        {
            return _workstation;
        }

        /// <summary>
        /// Takes effect in the next authenticate message, and only when NTLMv2 is used.
        /// </summary>
        public void SetChannelBindings(Certificate2 value)
        {
            _channelBindings = value;
        }

        public Certificate2 GetChannelBindings()
        {
            return _channelBindings;
        }

        /// <summary>
        /// Frees SSPI handles that were never released explicitly.
        /// </summary>
        ~NtlmAuthenticator()
        {
            Dispose();
        }

        /// <summary>
        /// Frees only the SSPI handles, and only on platforms where UseSystemSspi holds. Derived
        /// keys and ciphers are left to the garbage collector.
        /// </summary>
        public void Dispose()
        {
            if (UseSystemSspi())
            {
                // Release the system security handles.
                if (_credentialsHandle != null || _contextHandle != null)
                {
                    DomainLocator.FreeSspiHandles(ref _credentialsHandle, ref _contextHandle);
                }
            }
            // Stops the finalizer from calling Dispose a second time after an explicit call.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// True only on Windows when not running under Mono. Every SSPI branch in the class is
        /// gated on this check.
        /// </summary>
        private bool UseSystemSspi()
        {
            return !EmptyBytes.IsMono() && EmptyBytes.IsWindows();
        }

        /// <summary>
        /// Null or empty text gives false. Otherwise the base64 is decoded and searched for the
        /// KerberosOid bytes, and only a match found after position 0 counts as Kerberos.
        /// </summary>
        public static bool IsKerberosToken(string token)
        {
            if (CodecUtilities.IsNullOrEmpty(token))
            {
                return false;
            }
            return ByteBuffer.IndexOf(CodecUtilities.Base64ToBytes(token), KerberosOid) > 0;
        }

        /// <summary>
        /// Produces the next outgoing token. An empty inputToken starts a handshake, and a
        /// non-empty one continues it. The user, domain, password and remoteHost arguments must be
        /// non-null, because Length and Equals are called on them.
        /// </summary>
        public byte[] GetToken(String protocol,
                                    String user,
                                    String domain,
                                    String password,
                                    String remoteHost,
                                    byte[] inputToken,
                                    Object schannelContext)
        {
            // An empty input token marks a new handshake, so the trace restarts here before
            // anything is logged.
            if (inputToken == null || inputToken.Length == 0)
            {
                _trace = new TextBuilder();
            }

            if (domain.Length == 0)
            {
                int index = user.IndexOf("\\", StringComparison.Ordinal);
                if (index > -1)
                {
                    domain = CodecUtilities.SubstringRange(user, 0, index); // Change domain to the part in front of the backslash.
                    user = CodecUtilities.SubstringFrom(user, index + 1);    // Take off the domain part of the user, leaving just the name.
                }
            }

            // Caches the possibly split credentials for later steps. ComputeNtHash, ComputeLmHash
            // and the NTLMv2 hash read them from these fields.
            if (!user.Equals(_user) || !domain.Equals(_domain) || !password.Equals(_password) || !remoteHost.Equals(_remoteHost))
            {
                _user = user;
                _domain = domain;
                _password = password;
                _remoteHost = remoteHost;
            }

            // Example: protocol "NTLM" with a user and password set, and system credentials off,
            // skips SSPI and uses the managed path below even on Windows. The same protocol with
            // an empty user and password goes to SSPI.
            if (UseSystemSspi())
            {
                // The system SSPI is used for Negotiate or Kerberos, with the default credentials,
                // or when the system credentials were requested.
                if (CodecUtilities.EqualsIgnoreCase("Negotiate", protocol) || CodecUtilities.EqualsIgnoreCase("Kerberos", protocol) || ((_user.Length == 0 && _password.Length == 0) || _useSystemCredentials))
                {
                    // Release the handles when a new handshake starts.
                    if (inputToken == null || inputToken.Length == 0)
                    {
                        // Frees handles left by an earlier handshake, so SSPI starts a new context
                        // instead of continuing the old one.
                        DomainLocator.FreeSspiHandles(ref _credentialsHandle, ref _contextHandle);
                    }

                    _trace.Append("Getting authentication token (System SSPI).").Append("\r\n");
                    try
                    {
                        _trace.Append("Parameters:").Append("\r\n");
                        _trace.Append("\tauth=\"").Append(protocol).Append("\", remote host=\"").Append(remoteHost).Append("\"");
                        _trace.Append(", user=\"").Append(user).Append("\", domain=\"").Append(domain).Append("\"");
                        // Only the password length reaches the trace, or "null".
                        _trace.Append(", password(len)=\"").Append((password != null) ? (password.Length + "") : "null").Append("\"");
                        _trace.Append(", server side=\"").Append(_isServer).Append("\", credentials=\"").Append((_credentialsHandle == null) ? "null" : _credentialsHandle.ToString()).Append("\"");
                        _trace.Append(", security context=\"").Append((_contextHandle == null) ? "null" : _contextHandle.ToString()).Append("\", schannel context=\"").Append((schannelContext == null) ? "null" : schannelContext.ToString()).Append("\"");
                        _trace.Append(", extended protection=\"").Append(_extendedProtection).Append("\", flags=\"").Append(_requestFlags).Append("\"").Append("\r\n");

                        if (inputToken != null && inputToken.Length != 0)
                        {
                            _trace.Append("Input token - "); LogToken(inputToken, _trace);
                        }

                        // The SSPI output replaces inputToken, so from here on that variable holds
                        // the outgoing token. The credential and context handles are updated by
                        // reference for the next round.
                        inputToken = DomainLocator.GetSspiToken(protocol, remoteHost, user, domain, password, inputToken, _isServer, ref _credentialsHandle, ref _contextHandle, schannelContext, _extendedProtection, _requestFlags, _trace);

                        if (inputToken != null && inputToken.Length != 0)
                        {
                            _trace.Append("Generated token - "); LogToken(inputToken, _trace);
                        }

                        // Asks SSPI which account the context or credentials belong to. It is
                        // logged only when the name is non-empty.
                        string systemUser = DomainLocator.GetSspiUserName(_contextHandle, _credentialsHandle);
                        if (!CodecUtilities.IsNullOrEmpty(systemUser))
                        {
                            _trace.Append("\tSystem User: ").Append(systemUser).Append("\r\n");
                        }

                        return inputToken;
                    }
                    finally
                    {
                        // Runs even when SSPI throws, so the trace shows where the attempt ended.
                        _trace.Append("Finished getting authentication token (System SSPI).").Append("\r\n");
                    }
                }
            }

            // Managed NTLM path, reached when SSPI is unavailable or was not chosen above.
            try
            {
                _trace.Append("Getting authentication token.").Append("\r\n");
                _trace.Append("Parameters:").Append("\r\n");
                _trace.Append("\tprotocol=\"").Append(protocol).Append("\", user=\"").Append(user).Append("\"");
                _trace.Append(", domain=\"").Append(domain).Append("\", password(len)=\"").Append((password != null) ? (password.Length + "") : "null").Append("\"");
                _trace.Append(", server=\"").Append(remoteHost).Append("\"");
                _trace.Append(", server side=\"").Append(_isServer).Append("\r\n");

                if (inputToken != null && inputToken.Length != 0)
                {
                    _trace.Append("Input token - "); LogToken(inputToken, _trace);
                }

                // Only the client side builds NTLM messages here. A server-side instance returns
                // an empty array.
                if (!_isServer)
                {
                    byte[] token = null;
                    // Step 1 when there is no input. Otherwise the input is treated as the
                    // server's challenge, which is step 3.
                    if (inputToken == null || inputToken.Length == 0)
                    {
                        _trace.Append("Generating negotiate data.").Append("\r\n");
                        token = this.CreateNegotiateMessage();
                    }
                    else
                    {
                        _trace.Append("Generating authentication data.").Append("\r\n");
                        token = this.CreateAuthenticateMessage(inputToken);
                    }
                    _trace.Append("Generated token - "); LogToken(token, _trace);

                    return token;
                }
                // Server side outside SSPI produces no token.
                return PlatformInfo.EmptyByteArray;
            }
            finally
            {
                _trace.Append("Finished getting authentication token.").Append("\r\n");
            }
        }

        /// <summary>
        /// Applies the same credential test as GetToken's SSPI branch, but without the protocol
        /// test. A Kerberos handshake with an explicit user and password and system credentials off
        /// therefore returns "".
        /// </summary>
        public string GetSystemUserName()
        {
            // If using the system as the authentication provider, then just return the current user.
            if (UseSystemSspi())
            {
                // Only when the default credentials or the system credentials are used.
                if (((_user.Length == 0 && _password.Length == 0) || _useSystemCredentials))
                {
                    return DomainLocator.GetSspiUserName(_contextHandle, _credentialsHandle);
                }
            }

            return "";
        }

        /// <summary>
        /// Wraps data through SSPI only when system credentials are used on an SSPI platform.
        /// Otherwise it returns an empty array.
        /// </summary>
        public byte[] SealMessage(byte[] data, int offset, bool confidential)
        {
            if (UseSystemSspi() && _useSystemCredentials)
            {
                return DomainLocator.SspiWrap(_contextHandle, confidential, data, offset);
            }
            return new byte[0];
        }

        /// <summary>
        /// Creates the server-to-client RC4 cipher once, and only after a server sealing key
        /// exists. Later calls reuse it so the keystream continues. For RC4 the decryptor applies
        /// the same keystream as an encryptor.
        /// </summary>
        private void EnsureServerSealCipher()
        {
            if (_serverSealCipher == null && _serverSealingKey != null)
            {
                try
                {
                    SymmetricAlgorithm rc4 = CryptoHelper.CreateSymmetricAlgorithm("rc4");
                    CryptoHelper.SetKey(rc4, _serverSealingKey);
                    _serverSealCipher = rc4.CreateDecryptor();
                }
                catch (InvalidPaddingException ex)
                {
                    // Crypto failures surface as MailException like the rest of the class.
                    throw new MailException(ex);
                }
            }
        }

        /// <summary>
        /// Client-to-server counterpart of EnsureServerSealCipher, used when this instance is the
        /// server.
        /// </summary>
        private void EnsureClientSealCipher()
        {
            if (_clientSealCipher == null && _clientSealingKey != null)
            {
                try
                {
                    SymmetricAlgorithm rc4 = CryptoHelper.CreateSymmetricAlgorithm("rc4");
                    CryptoHelper.SetKey(rc4, _clientSealingKey);
                    _clientSealCipher = rc4.CreateDecryptor();
                }
                catch (InvalidPaddingException ex)
                {
                    throw new MailException(ex);
                }
            }
        }

        /// <summary>
        /// Decrypts a sealed message and checks its signature. With SSPI and system credentials the
        /// work goes to SSPI, and only that path sets encrypted[0]. Otherwise data must hold a
        /// 16-byte signature followed by the sealed body.
        /// </summary>
        public byte[] UnwrapMessage(byte[] data, int offset, bool[] encrypted)
        {
            if (UseSystemSspi() && _useSystemCredentials)
            {
                bool wasEncrypted = false;
                byte[] unwrapped = DomainLocator.SspiUnwrap(_contextHandle, data, offset, ref wasEncrypted);
                encrypted[0] = wasEncrypted;
                return unwrapped;
            }

            // The first 16 bytes are the message signature. The rest is decrypted, and the
            // signature is then checked against it and the expected sequence number.
            byte[] messageSignature = CodecUtilities.SliceBytes(data, 0, 16); // Contains the checksum and a sequence number.
            // The body is everything after the 16-byte signature. For example, a 40-byte input
            // gives a 24-byte output.
            byte[] output = new byte[data.Length - messageSignature.Length];
            ICryptoTransform cipher = null;
            byte[] signingKey = null;
            // Each side reads what the other side sealed. The server therefore uses the client's
            // cipher and key, and the client uses the server's.
            if (_isServer)
            {
                EnsureClientSealCipher();
                cipher = _clientSealCipher; // The client seals what the server receives.
                signingKey = _clientSigningKey;
            }
            else
            {
                EnsureServerSealCipher();
                cipher = _serverSealCipher; // The server seals what the client receives.
                signingKey = _serverSigningKey;
            }

            byte[] expected = null;
            try
            {
                // Without a sealing key the cipher is null, expected stays null, and the signature
                // check below does not run.
                if (cipher != null)
                {
                    // The body is decrypted first because the sender's RC4 stream sealed the body
                    // before the checksum. Reversing the order would desynchronise the keystream.
                    cipher.TransformBlock(data, messageSignature.Length, output.Length, output, 0);
                    // Little-endian bytes of the counter. For example, 258 gives {0x02, 0x01,
                    // 0x00, 0x00}.
                    byte[] sequence = new byte[] { (byte)_receiveSequence, (byte)(_receiveSequence >> 8), (byte)(_receiveSequence >> 16), (byte)(_receiveSequence >> 24) };
                    // The counter advances before the check, so a message that fails verification
                    // still consumes its sequence number.
                    _receiveSequence++;
                    if (signingKey != null)
                    {
                        // Extended session security: the checksum is the first 8 bytes of
                        // HMAC-MD5 over the sequence number and the message, sealed next in the
                        // same RC4 stream when keys were exchanged.
                        expected = CodecUtilities.SliceBytes(ComputeHmacMd5(CodecUtilities.ConcatBytes(sequence, output), signingKey), 0, 8);
                        // Runs only when key exchange was agreed. The checksum is then passed
                        // through the same RC4 stream, right after the body, so it matches what
                        // the sender placed in the signature.
                        if ((_flags & NegotiateKeyExchange) == NegotiateKeyExchange)
                        {
                            cipher.TransformBlock(expected, 0, expected.Length, expected, 0);
                        }
                        // Expected value is 12 bytes: the 8-byte checksum followed by the 4-byte
                        // sequence. It is compared with signature bytes 4 to 15, so the first four
                        // bytes are never checked.
                        expected = CodecUtilities.ConcatBytes(expected, sequence);
                    }
                    else
                    {
                        // Otherwise the random pad, the CRC-32 of the message and the sequence
                        // number follow the message in the RC4 stream.
                        cipher.TransformBlock(messageSignature, 4, 12, messageSignature, 4);
                        ByteBuffer2 crc = new ByteBuffer2();
                        crc.Update(output, 0, output.Length);
                        // Expected value is the decrypted first four of those bytes, then the CRC
                        // of the decrypted body, then the sequence number. The first part is
                        // copied from the signature itself, so only the CRC and sequence can
                        // differ.
                        expected = CodecUtilities.ConcatBytes(CodecUtilities.SliceBytes(messageSignature, 4, 4), CodecUtilities.ConcatBytes(crc.ReadAll(), sequence));
                    }
                }
            }
            catch (Exception ex)
            {
                // Any decryption or hashing failure is rethrown as MailException.
                throw new MailException(ex);
            }

            // A mismatch throws, so the decrypted output is never returned for a bad signature.
            if (expected != null && !CodecUtilities.BytesEqual(CodecUtilities.SliceBytes(messageSignature, 4, 12), expected))
            {
                throw new MailException(0, "The NTLM message signature is not valid.");
            }

            return output;
        }

        public int GetRequestFlags()
        {
            return _requestFlags;
        }

        public void SetRequestFlags(int value)
        {
            _requestFlags = value;
        }

        /// <summary>
        /// Chooses NTLMv2 responses in the next authenticate message. When false, NTLMv1 is used,
        /// with or without extended session security depending on the server's flags.
        /// </summary>
        public void SetUseNtlmV2(bool value)
        {
            _useNtlmV2 = value;
        }

        public bool GetUseNtlmV2()
        {
            return _useNtlmV2;
        }

        /// <summary>
        /// Only changes the flags requested in the negotiate message. Whether signing, sealing and
        /// key exchange really happen depends on the flags the server sends back.
        /// </summary>
        public void SetUseKeyExchange(bool value)
        {
            _useKeyExchange = value;
        }

        public bool GetUseKeyExchange()
        {
            return _useKeyExchange;
        }

        /// <summary>
        /// Writes the 8-byte version field: major, minor, a 16-bit build, three reserved zero bytes
        /// and the revision. The static values make this 0, 0, 0 and revision 15.
        /// </summary>
        private static void WriteVersion(PacketBuffer buffer)
        {
            buffer.WriteByte(ProductMajorVersion);  // Major Version
            buffer.WriteByte(ProductMinorVersion);  // Minor Version
            buffer.WriteUInt16(ProductBuild);  // Build Number
            buffer.WriteBytes(new byte[3]);  // Reserved
            buffer.WriteUInt8(NtlmRevision);  // Ntlm Current Revision
        }

        /// <summary>
        /// Encodes the string in the given charset and writes it like WriteOptionalBytes. The flags
        /// word is passed as a one-element array so the callee can set a bit in it.
        /// </summary>
        private static void WriteOptionalString(PacketBuffer buffer, string value, string charset, int headerOffset, int[] flags, int flag)
        {
            WriteOptionalBytes(buffer, GetBytes(value, charset), headerOffset, flags, flag);
        }

        /// <summary>
        /// Only non-empty values get a buffer and set the given flag bit. Empty values leave both
        /// the header field and the flags untouched.
        /// </summary>
        private static void WriteOptionalBytes(PacketBuffer buffer, byte[] value, int headerOffset, int[] flags, int flag)
        {
            // Check for blank data before adding to the header indexes
            if (value.Length != 0)
            {
                WriteSecurityBuffer(buffer, value, headerOffset);
                flags[0] |= flag;
            }
        }

        private static void WriteString(PacketBuffer buffer, string value, string charset, int headerOffset)
        {
            WriteSecurityBuffer(buffer, GetBytes(value, charset), headerOffset);
        }

        /// <summary>
        /// Fills the 8-byte header field at headerOffset with the length twice (length and maximum
        /// length), then the current buffer length as the offset, and appends the value at the end.
        /// For example, with a 40-byte buffer, a 6-byte value at headerOffset 16 writes 6, 6 and
        /// 40, and the buffer grows to 46.
        /// </summary>
        private static void WriteSecurityBuffer(PacketBuffer buffer, byte[] value, int headerOffset)
        {
            // Check for blank data before adding to the header indexes
            if (value.Length != 0)
            {
                buffer.SetInt16At(headerOffset, value.Length);
                buffer.SetInt16At(headerOffset + 2, value.Length);
                buffer.SetInt32At(headerOffset + 4, buffer.GetLength());
                buffer.WriteBytes(value);
            }
        }

        // Step 1: Send a negotiate message.
        private byte[] CreateNegotiateMessage()
        {
            // Layout: signature, type at 8, flags at 12, domain header at 16, workstation header
            // at 24, version at 32, then the strings. The flags are patched in at the end because
            // the optional strings can still add bits.
            PacketBuffer message = new BigEndianPacketBuffer();
            message.WriteCString(Signature);
            message.WriteInt32(NegotiateMessageType);
            message.WriteInt32(0); // Flags, set below.

            // Zeroed security buffer headers for the domain and workstation. WriteSecurityBuffer
            // fills them in only when there is data.
            message.WriteInt64(0);
            message.WriteInt64(0);

            // OEM strings are sent as ASCII. This also sets the charset the challenge falls back
            // to if the server offers only OEM.
            _charset = AsciiCharset;

            string hostName = "";
            try
            {
                // A failed host name lookup is ignored and leaves the name empty.
                hostName = SystemUtil.GetHostName();
            }
            catch (Exception)
            {
            }

            // The server side records its own host name as the remote host. A client without a
            // workstation set by SetWorkstation uses the upper-cased host name.
            if (_isServer)
            {
                _remoteHost = hostName;
            }
            else if (_workstation.Length <= 0)
            {
                _workstation = NormalizeWorkstation(hostName);
            }

            WriteVersion(message); // Version. This is optional and should only be included when the Version flag is used.
            // Negotiate56 is a uint, so it is cast before being combined with the int flags.
            int[] flags = new int[] { (int)Negotiate56 | Negotiate128 | NegotiateVersion | ExtendedSessionSecurity | NegotiateAlwaysSign | NegotiateNtlm | RequestTarget | NegotiateOem | NegotiateUnicode };
            if (GetUseKeyExchange())
            {
                flags[0] |= NegotiateSign | NegotiateSeal | NegotiateKeyExchange;
            }
            // Stored before the optional strings are written, so _flags lacks the OEM supplied
            // bits that may be added to the message.
            _flags = flags[0];
            WriteOptionalString(message, _domain, _charset, 16, flags, OemDomainSupplied);
            WriteOptionalString(message, _workstation, _charset, 24, flags, OemWorkstationSupplied);
            // Writes the final flags, including any supplied bits, into offset 12.
            message.SetInt32At(12, flags[0]);
            return message.ToArray();
        }

        // Step 3: Respond to the challenge.
        private byte[] CreateAuthenticateMessage(byte[] challenge)
        {
            // Parses the challenge in header order: signature, type, target name buffer, flags,
            // the 8-byte challenge, 8 reserved bytes, the optional target info buffer and the
            // optional version. It then builds the reply with keys derived from it.
            PacketBuffer reader = new BigEndianPacketBuffer(challenge);

            if (!reader.ReadString().Equals(Signature))
            {
                throw new MailException(0, "Could not process server's NTLM authentication token: invalid signature.");
            }

            if (reader.ReadInt32() != ChallengeMessageType)
            {
                throw new MailException(0, "Could not process server's NTLM authentication token: invalid message type.");
            }

            // Header of the target name buffer, which the server fills from offset 12 of the
            // challenge.
            int targetNameLength = reader.ReadInt16(); // Target name length
            reader.ReadInt16(); // Target name max length
            int targetNameOffset = reader.ReadInt32();
            int serverFlags = reader.ReadInt32();
            // The server's flags replace the requested ones. Bits the client asked for, such as
            // key exchange, stay only if the server returned them.
            _flags = serverFlags;

            // Unicode wins when both charsets are offered, and the OEM bit is dropped. With only
            // OEM set, _charset keeps its current value, which is ASCII after
            // CreateNegotiateMessage has run on this instance. With neither set, the challenge is
            // rejected.
            if ((serverFlags & NegotiateUnicode) == NegotiateUnicode)
            {
                _flags &= ~NegotiateOem;
                _charset = UnicodeCharset;
            }
            else if ((serverFlags & NegotiateOem) != NegotiateOem)
            {
                throw new MailException(0, "Could not process server's NTLM authentication token: no charset negotiated.");
            }

            // The server must offer extended session security, plain NTLM or both, otherwise the
            // challenge is rejected.
            if (((serverFlags & ExtendedSessionSecurity) != ExtendedSessionSecurity) && ((serverFlags & NegotiateNtlm) != NegotiateNtlm))
            {
                throw new MailException(0, "Could not process server's NTLM authentication token: no NTLM version negotiated.");
            }

            if ((serverFlags & ExtendedSessionSecurity) != ExtendedSessionSecurity)
            {
                _flags &= ~ExtendedSessionSecurity;
            }

            // When the client asked for a target, NegotiateTargetInfo is set in the reply. Under
            // NTLMv2 this sends an empty LMv2 response.
            if ((serverFlags & RequestTarget) == RequestTarget)
            {
                GetString(reader.GetBytesAt(targetNameOffset, targetNameLength), _charset); // Target name.
                _flags |= NegotiateTargetInfo;
            }

            // The 8-byte server challenge feeds every response and key computed below.
            byte[] serverChallenge = reader.ReadBytes(8); // Challenge.
            reader.ReadBytes(8); // Reserved

            PacketBuffer targetInfo = null;
            ObjectList targetInfoItems = new ObjectList();

            // Target Info; list of AV pairs
            if ((serverFlags & NegotiateTargetInfo) == NegotiateTargetInfo)
            {
                // Header of the target info buffer, which follows the reserved bytes.
                int targetInfoLength = reader.ReadInt16();
                reader.ReadInt16();
                int targetInfoOffset = reader.ReadInt32();

                // Only the referenced bytes are parsed. The terminating pair with type 0 is not
                // collected, and one is appended later before the blob is built.
                targetInfo = new BigEndianPacketBuffer(reader.GetBytesAt(targetInfoOffset, targetInfoLength));
                TargetInfoItem item = new TargetInfoItem(targetInfo);
                while (item.Type != 0)
                {
                    targetInfoItems.Add(item);
                    item = new TargetInfoItem(targetInfo);
                }
            }

            // OS Version
            if ((serverFlags & NegotiateVersion) == NegotiateVersion)
            {
                // Skips the server's 8-byte version so the reader stays aligned. The values are
                // not used.
                reader.ReadByte();
                reader.ReadByte();
                reader.ReadInt16();
                reader.ReadBytes(3); // reserved
                reader.ReadByte();
            }

            // Reply layout: signature, type at 8, six zeroed 8-byte headers for LM (12), NT (20),
            // domain (28), user (36), workstation (44) and session key (52), then flags at 60 and
            // version at 64. WriteSecurityBuffer fills the headers at the end.
            PacketBuffer message = new BigEndianPacketBuffer();
            message.WriteCString(Signature);
            message.WriteInt32(AuthenticateMessageType);
            message.WriteInt64(0);
            message.WriteInt64(0);
            message.WriteInt64(0);
            message.WriteInt64(0);
            message.WriteInt64(0);
            message.WriteInt64(0);
            // Written now, but the branches below only read _flags, so this value matches the one
            // used for key derivation.
            message.WriteInt32(_flags);

            WriteVersion(message);

            // The NT hash is MD4 of the UTF-16 password, and every response variant starts from
            // it.
            byte[] ntHash = ComputeNtHash();
            byte[] ntResponse = null;
            byte[] lmResponse = null;
            byte[] encryptedSessionKey = PlatformInfo.EmptyByteArray;

            byte[] sessionKey = null;
            if (GetUseNtlmV2()) // Use NTLM v2.
            {
                // A new random 8-byte client challenge is drawn for every authenticate message.
                byte[] clientChallenge = CryptoHelper.GenerateRandomBytes(8);
                // HMAC-MD5 keyed by the NT hash over UTF-16 of the upper-cased user followed by
                // the domain as given. For example, user "user" with domain "Dom" hashes
                // "USERDom".
                byte[] ntlmV2Hash = ComputeHmacMd5(GetBytes(_user.ToUpper(CultureInfo.InvariantCulture) + _domain, UnicodeCharset), ntHash);

                if ((_flags & NegotiateTargetInfo) == NegotiateTargetInfo)
                {
                    lmResponse = new byte[0];
                }
                else
                {
                    // Without target info, the LMv2 response is the HMAC over the server and
                    // client challenges followed by the client challenge, which is 16 + 8 = 24
                    // bytes.
                    lmResponse = ComputeNtlmV2Response(ntlmV2Hash, clientChallenge, serverChallenge);
                }

                // Null without a certificate. In that case no binding pair is added and the blob
                // holds only the server's pairs.
                byte[] channelBindingsHash = ComputeChannelBindingsHash();
                if (channelBindingsHash != null)
                {
                    targetInfoItems.Add(new TargetInfoItem(10, channelBindingsHash)); // Channel bindings
                }
                // An empty item acts as the terminator that the parsed list lacks.
                targetInfoItems.Add(new TargetInfoItem()); // Terminator
                byte[] blob = CreateNtlmV2Blob(targetInfoItems, clientChallenge);
                // The NTv2 response is a 16-byte HMAC over the server challenge and the blob,
                // followed by the blob itself.
                ntResponse = ComputeNtlmV2Response(ntlmV2Hash, blob, serverChallenge);

                // Negotiate Sign and Negotiate Seal.
                if ((_flags & (NegotiateSign | NegotiateSeal)) != 0)
                {
                    // The first HMAC repeats the proof at the start of the NTv2 response. Hashing
                    // it again with the same NTLMv2 hash gives the 16-byte session base key.
                    byte[] baseKey = ComputeHmacMd5(CodecUtilities.ConcatBytes(serverChallenge, blob), ntlmV2Hash);
                    baseKey = ComputeHmacMd5(baseKey, ntlmV2Hash);
                    sessionKey = baseKey;

                    // Negotiate Key exchange.
                    if ((_flags & NegotiateKeyExchange) == NegotiateKeyExchange)
                    {
                        // With key exchange, a random 16-byte session key is used and sent
                        // RC4-encrypted under the base key in the session key field.
                        sessionKey = CryptoHelper.GenerateRandomBytes(16);
                        encryptedSessionKey = this.Rc4Encrypt(baseKey, sessionKey, 0, sessionKey.Length);
                    }
                }
            }
            else
            {
                if ((_flags & ExtendedSessionSecurity) == ExtendedSessionSecurity) // Extended security.
                {
                    // In NTLMv1 with extended session security, the NT response is DES over MD5 of
                    // the server challenge followed by this client challenge. DesEncrypt reads
                    // only the first 8 bytes of that hash.
                    byte[] clientChallenge = CryptoHelper.GenerateRandomBytes(8);
                    PacketBuffer challenges = new BigEndianPacketBuffer();
                    challenges.WriteBytes(serverChallenge); // 8 byte server challenge
                    challenges.WriteBytes(clientChallenge); // 8 byte client challenge.

                    ntResponse = ComputeResponse(ntHash, Md5(challenges.ToArray()));
                    // The LM field holds the client challenge followed by 16 zero bytes, 24 bytes
                    // in all. The server reads the client challenge from this field.
                    lmResponse = new byte[24];
                    ArrayUtil.Copy(clientChallenge, 0, lmResponse, 0, 8);
                    for (int i = 8; i < 24; i++)
                    {
                        lmResponse[i] = 0;
                    }
                }
                else
                {
                    // Plain NTLMv1: three DES encryptions of the server challenge under keys cut
                    // from the NT hash.
                    ntResponse = ComputeResponse(ntHash, serverChallenge);

                    // Either repeat the NTLM response or send the LM response.
                    if (_sendNtlmResponse)
                    {
                        lmResponse = ntResponse;
                    }
                    else
                    {
                        lmResponse = ComputeResponse(ComputeLmHash(_password), serverChallenge);
                    }
                }

                // Negotiate Sign and Negotiate Seal.
                if ((_flags & (NegotiateSign | NegotiateSeal)) != 0)
                {
                    // MD4 of the NT hash is the session base key for both NTLMv1 variants.
                    byte[] sessionBaseKey = Md4(ntHash);

                    // NTLM2
                    if ((_flags & ExtendedSessionSecurity) == ExtendedSessionSecurity)
                    {
                        // The key exchange key is HMAC-MD5, keyed by the base key, over the server
                        // challenge and the client challenge held in the first 8 LM bytes. A
                        // random session key is encrypted with it here whether or not the key
                        // exchange flag is set.
                        byte[] keyExchangeKey = ComputeHmacMd5(CodecUtilities.ConcatBytes(serverChallenge, CodecUtilities.SliceBytes(lmResponse, 0, 8)), sessionBaseKey);
                        sessionKey = CryptoHelper.GenerateRandomBytes(16);
                        encryptedSessionKey = this.Rc4Encrypt(keyExchangeKey, sessionKey, 0, sessionKey.Length);
                    }
                    else
                    {
                        // Without extended session security, the LM key flags decide the session
                        // key.
                        sessionKey = this.ComputeLmSessionKey(sessionBaseKey, lmResponse, serverChallenge);
                    }
                }

            }

            // Create the client and server signing keys.
            if ((_flags & NegotiateSign) == NegotiateSign)
            {
                // Both are null when there is no session key or extended session security is off.
                // UnwrapMessage then falls back to the CRC check.
                _clientSigningKey = this.ComputeSigningKey(sessionKey, "Client");
                _serverSigningKey = this.ComputeSigningKey(sessionKey, "Server");
            }

            // Create the client and server sealing keys.
            if ((_flags & NegotiateSeal) == NegotiateSeal)
            {
                // These keys are only stored here. The RC4 ciphers are built from them on the
                // first UnwrapMessage call.
                _clientSealingKey = this.ComputeSealingKey(sessionKey, "Client");
                _serverSealingKey = this.ComputeSealingKey(sessionKey, "Server");
            }

            // Payloads are appended in this order, and each header field gets the offset where its
            // data begins. Empty values, such as an empty LMv2 response, leave their header
            // zeroed.
            WriteString(message, _domain, _charset, 28);
            WriteString(message, _user, _charset, 36);
            WriteString(message, _workstation, _charset, 44);
            WriteSecurityBuffer(message, lmResponse, 12);
            WriteSecurityBuffer(message, ntResponse, 20);
            WriteSecurityBuffer(message, encryptedSessionKey, 52);

            return message.ToArray();
        }

        /// <summary>
        /// Returns null when no certificate is set. Otherwise it takes the SHA-256 of the raw
        /// certificate bytes, prefixes "tls-server-end-point:", stores the result as the
        /// application data of a channel bindings structure and returns MD5 of its serialized
        /// bytes.
        /// </summary>
        private byte[] ComputeChannelBindingsHash()
        {
            if (_channelBindings == null)
            {
                return null;
            }

            byte[] certificateHash = null;

            try
            {
                HashAlgorithm sha256 = CryptoHelper.CreateHashAlgorithm("sha256");
                sha256.Initialize();
                certificateHash = sha256.ComputeHash(_channelBindings.GetRawCertificateBytes());
            }
            catch (InvalidPaddingException ex)
            {
                // Hash failures surface as MailException.
                throw new MailException(ex);
            }

            byte[] prefix = CodecUtilities.EncodeLatin1Bytes("tls-server-end-point:");
            byte[] applicationData = new byte[prefix.Length + certificateHash.Length];
            ArrayUtil.Copy(prefix, 0, applicationData, 0, prefix.Length);
            ArrayUtil.Copy(certificateHash, 0, applicationData, prefix.Length, certificateHash.Length);

            ChannelBindingsStruct bindings = new ChannelBindingsStruct();
            bindings.ApplicationData = applicationData;
            return Md5(bindings.GetBytes());
        }

        private static byte[] CreateNtlmV2Blob(ObjectList targetInfoItems, byte[] clientChallenge)
        {
            // Blob layout: bytes 1, 1, 0, 0, four zero bytes, the 8-byte timestamp, the 8-byte
            // client challenge, four zero bytes, the AV pairs and a final four zero bytes.
            BigEndianPacketBuffer blob = new BigEndianPacketBuffer();
            blob.WriteUInt8(1);
            blob.WriteUInt8(1);
            blob.WriteUInt8(0);
            blob.WriteUInt8(0);
            blob.WriteInt32(0);

            long timestamp = ArrayUtil.CurrentTimeMillis();
            // Convert milliseconds since 1970 to 100-nanosecond intervals since 1601.
            timestamp += 11644473600000L;
            // Example: 0 milliseconds, which is the start of 1970, becomes 11644473600000 × 10000
            // = 116444736000000000.
            timestamp *= 10000;
            blob.WriteInt64(timestamp); // Timestamp
            blob.WriteBytes(clientChallenge); // Client Challenge.
            blob.WriteInt32(0); // Reserved

            // It's OK if there is no list of attributes.
            if (targetInfoItems != null)
            {
                for (int i = 0; i < targetInfoItems.GetCount(); i++)
                {
                    TargetInfoItem item = (TargetInfoItem)targetInfoItems.GetItem(i);
                    blob.WriteBytes(item.GetBytes()); // AV pair
                }
            }

            // Follows the AV pairs, including the terminator pair the caller appended.
            blob.WriteInt32(0); // Terminator
            return blob.GetData();
        }

        /// <summary>
        /// Encodes with the named charset. An unknown name or an encoding failure is rethrown as
        /// MailException with the charset in its text.
        /// </summary>
        private static byte[] GetBytes(string value, string charset)
        {
            try
            {
                return Encoding.GetEncoding(charset).GetBytes(value);
            }
            catch (Exception ex)
            {
                throw new MailException(ex, 0, "Could not get bytes for charset \"" + charset + "\".");
            }
        }

        /// <summary>
        /// Decoding counterpart of GetBytes, with the same error handling.
        /// </summary>
        private static string GetString(byte[] value, string charset)
        {
            try
            {
                return Encoding.GetEncoding(charset).GetString(value, 0, value.Length);
            }
            catch (Exception ex)
            {
                throw new MailException(ex, 0, "Could not get string for charset \"" + charset + "\".");
            }
        }

        /// <summary>
        /// Session key for NTLMv1 without extended session security, with three cases. With the LM
        /// key flag it is two DES blocks over the first 8 LM response bytes. With the non-NT
        /// session key flag it is the first 8 LM hash bytes followed by 8 zeros. Otherwise it is
        /// the session base key.
        /// </summary>
        private byte[] ComputeLmSessionKey(byte[] sessionBaseKey, byte[] lmResponse, byte[] serverChallenge)
        {
            byte[] key = null;
            byte[] lmHash = ComputeLmHash(_password);

            // LM key.
            if ((_flags & NegotiateLmKey) == NegotiateLmKey)
            {
                // The first DES key uses LM hash bytes 0 to 6. The second uses byte 7 followed by
                // six 0xBD bytes. Both encrypt the same 8 response bytes, giving a 16-byte key.
                byte[] keyPart = CodecUtilities.SliceBytes(lmHash, 0, 7);
                byte[] responsePart = CodecUtilities.SliceBytes(lmResponse, 0, 8);
                byte[] first = new byte[8];
                DesEncrypt(ExpandDesKey(keyPart), responsePart, first, 0);

                byte[] second = new byte[8];
                DesEncrypt(ExpandDesKey(new byte[] { lmHash[7], 0xBD, 0xBD, 0xBD, 0xBD, 0xBD, 0xBD }), responsePart, second, 0);

                key = CodecUtilities.ConcatBytes(first, second);
            }
            else if ((_flags & RequestNonNtSessionKey) == RequestNonNtSessionKey)
            {
                // Use 8 bytes padding with null characters.
                key = CodecUtilities.ConcatBytes(CodecUtilities.SliceBytes(lmHash, 0, 8), new byte[8]);
            }
            else
            {
                key = sessionBaseKey;
            }

            return key;
        }

        /// <summary>
        /// Returns null for a missing session key or when extended session security is off. The
        /// side is compared case-insensitively with "CLIENT", and any other text gives the server
        /// key.
        /// </summary>
        private byte[] ComputeSigningKey(byte[] sessionKey, string side)
        {
            if (sessionKey == null)
            {
                return null;
            }

            byte[] key = null;

            // Extended security.
            if ((_flags & ExtendedSessionSecurity) == ExtendedSessionSecurity)
            {
                // ClientSigning = Md5(ExportedSessionKey + ClientSigningMagicConstant)
                // ServerSigning = Md5(ExportedSessionKey + ServerSigningMagicConstant)
                if (side.ToUpper(CultureInfo.InvariantCulture).Equals("CLIENT"))
                {
                    key = Md5(CodecUtilities.ConcatBytes(sessionKey, CodecUtilities.EncodeUtf8Bytes(ClientSigningMagic)));
                }
                else
                {
                    key = Md5(CodecUtilities.ConcatBytes(sessionKey, CodecUtilities.EncodeUtf8Bytes(ServerSigningMagic)));
                }
            }
            else
            {
                key = null;
            }

            return key;
        }

        /// <summary>
        /// Returns null for a missing session key. With extended session security, the key is cut
        /// to 16, 7 or 5 bytes by the 128 and 56 flags and then hashed with MD5 and the side's
        /// magic string. For example, with only the 56 flag set, 7 bytes are hashed.
        /// </summary>
        private byte[] ComputeSealingKey(byte[] sessionKey, string side)
        {
            if (sessionKey == null)
            {
                return null;
            }

            byte[] key = null;

            // Extended security.
            if ((_flags & ExtendedSessionSecurity) == ExtendedSessionSecurity)
            {
                // ClientSealing = Md5(ExportedSessionKey + ClientSealingMagicConstant)
                // ServerSealing = Md5(ExportedSessionKey + ServerSealingMagicConstant)
                if ((Negotiate128 & _flags) == Negotiate128)
                {
                    key = sessionKey;
                }
                else if ((_flags & Negotiate56) == Negotiate56)
                {
                    key = CodecUtilities.SliceBytes(sessionKey, 0, 7);
                }
                else
                {
                    key = CodecUtilities.SliceBytes(sessionKey, 0, 5);
                }

                if (side.ToUpper(CultureInfo.InvariantCulture).Equals("CLIENT"))
                {
                    key = Md5(CodecUtilities.ConcatBytes(key, CodecUtilities.EncodeUtf8Bytes(ClientSealingMagic)));
                }
                else
                {
                    key = Md5(CodecUtilities.ConcatBytes(key, CodecUtilities.EncodeUtf8Bytes(ServerSealingMagic)));
                }

            }
            else if ((_flags & Negotiate56) == Negotiate56)
            {
                // Without extended session security and with the 56 flag set, the first 8 bytes
                // are used with the last byte set to 0xA0.
                key = CodecUtilities.SliceBytes(sessionKey, 0, 8);
                key[key.Length - 1] = 0xA0;
            }
            else
            {
                // When neither extended session security nor the 56 flag applies, the first 8
                // bytes are used with bytes 5 to 7 replaced by 0xE5, 0x38 and 0xB0.
                key = CodecUtilities.SliceBytes(sessionKey, 0, 8);
                key[5] = 0xE5;
                key[6] = 0x38;
                key[7] = 0xB0;
            }

            return key;
        }

        /// <summary>
        /// MD4 digest through CryptoHelper. Failures are rethrown with a message naming MD4.
        /// </summary>
        private static byte[] Md4(byte[] data)
        {
            try
            {
                return CryptoHelper.ComputeHash3("md4", data);
            }
            catch (InvalidPaddingException ex)
            {
                throw new MailException(ex, 0, "Could not create MD4 hash.");
            }
        }

        private static byte[] Md5(byte[] data)
        {
            try
            {
                return CryptoHelper.ComputeHash3("md5", data);
            }
            catch (InvalidPaddingException ex)
            {
                throw new MailException(ex, 0, "Could not create MD5 hash.");
            }
        }

        /// <summary>
        /// Creates a new RC4 instance on each call, so the keystream starts fresh, unlike the
        /// cached seal ciphers. It is used to encrypt the 16-byte session key.
        /// </summary>
        private byte[] Rc4Encrypt(byte[] key, byte[] data, int offset, int count)
        {
            try
            {
                SymmetricAlgorithm rc4 = CryptoHelper.CreateSymmetricAlgorithm("rc4");

                CryptoHelper.SetKey(rc4, key);

                ICryptoTransform encryptor = rc4.CreateEncryptor();
                return encryptor.TransformFinalBlock(data, offset, count);
            }
            catch (Exception ex)
            {
                throw new MailException(ex);
            }
        }

        /// <summary>
        /// Spreads the 56 bits of a 7-byte key over the top seven bits of eight bytes, then sets
        /// each low bit for odd parity. For example, a source byte of 0xFF gives 0xFE, which has
        /// seven 1 bits and stays as is, while a zero byte becomes 0x01.
        /// </summary>
        private static byte[] ExpandDesKey(byte[] key)
        {
            byte[] expanded = new byte[8];

            // Each output byte takes the bits left over from the previous source byte and the high
            // bits of the next one. The 0xfe mask clears the parity position.
            expanded[0] = (byte)(key[0] & 0xfe);
            expanded[1] = (byte)(((key[00] << 7) | ((key[01] & 0xFF) >> 1)) & 0xfe);
            expanded[2] = (byte)(((key[01] << 6) | ((key[02] & 0xFF) >> 2)) & 0xfe);
            expanded[3] = (byte)(((key[02] << 5) | ((key[03] & 0xFF) >> 3)) & 0xfe);
            expanded[4] = (byte)(((key[03] << 4) | ((key[04] & 0xFF) >> 4)) & 0xfe);
            expanded[5] = (byte)(((key[04] << 3) | ((key[05] & 0xFF) >> 5)) & 0xfe);
            expanded[6] = (byte)(((key[05] << 2) | ((key[06] & 0xFF) >> 6)) & 0xfe);
            expanded[7] = (byte)((key[06] << 1) & 0xfe);

            // Set odd parity on each byte.
            for (int i = 0; i < expanded.Length; i++)
            {
                byte b = expanded[i];
                // Check parity of the byte.
                if ((((b >> 7) ^ (b >> 6) ^ (b >> 5) ^ (b >> 4) ^ (b >> 3) ^ (b >> 2) ^ (b >> 1)) & 0x01) == 0)
                {
                    // An even count of 1 bits in the top seven gets the low bit set, making the
                    // total odd.
                    expanded[i] |= 1;
                }
            }

            return expanded;
        }

        /// <summary>
        /// Encrypts exactly one 8-byte block in ECB mode without padding, writing 8 bytes at
        /// outputOffset. Data must hold at least 8 bytes, and only the first 8 are used.
        /// </summary>
        private static void DesEncrypt(byte[] key, byte[] data, byte[] output, int outputOffset)
        {
            // Weak key detection
            if ((DesCipher.IsWeakKey(key)) || (DesCipher.IsSemiWeakKey(key)))
            {
                // If weak key, return a zero 8 byte array.
                for (int i = outputOffset; i < outputOffset + 8; i++)
                {
                    output[i] = 0;
                }

                return;
            }

            try
            {
                // A new DES instance is created per call, with no state kept between blocks.
                SymmetricAlgorithm des = CryptoHelper.CreateSymmetricAlgorithm("des");
                CryptoHelper.SetPaddingMode(des, PaddingMode.None);
                CryptoHelper.SetCipherMode(des, CipherMode.ECB);

                CryptoHelper.SetKey(des, key);

                ICryptoTransform encryptor = des.CreateEncryptor();
                encryptor.TransformBlock(data, 0, 8, output, outputOffset);
            }
            catch (Exception ex)
            {
                throw new MailException(ex, 0, "Could not DES-encrypt data.");
            }
        }

        /// <summary>
        /// Splits a 16-byte hash into bytes 0 to 6, bytes 7 to 13, and bytes 14 and 15 padded with
        /// five zeros. Each part DES-encrypts the challenge, and the three 8-byte results make the
        /// 24-byte response.
        /// </summary>
        private static byte[] ComputeResponse(byte[] hash, byte[] challenge)
        {
            // Return a 24 byte array.
            byte[] response = new byte[24];

            byte[] first = CodecUtilities.SliceBytes(hash, 0, 7);
            byte[] second = CodecUtilities.SliceBytes(hash, 7, 7);
            byte[] third = new byte[] { hash[14], hash[15], 0, 0, 0, 0, 0 };

            DesEncrypt(ExpandDesKey(first), challenge, response, 0);
            DesEncrypt(ExpandDesKey(second), challenge, response, 8);
            DesEncrypt(ExpandDesKey(third), challenge, response, 16);
            return response;
        }

        private static string NormalizeWorkstation(string hostName)
        {
            // Upper-cased with invariant culture so the result does not depend on the machine's
            // locale.
            return hostName.ToUpper(CultureInfo.InvariantCulture);
        }

        private byte[] ComputeNtHash()
        {
            // MD4 over the UTF-16 password, giving the 16-byte NT hash.
            return Md4(GetBytes(_password, UnicodeCharset));
        }

        /// <summary>
        /// Upper-cases the password as ASCII, keeps at most 14 bytes and zero-pads it into two
        /// 7-byte halves. Each half DES-encrypts LmMagic, giving 16 bytes. For example, "abc" fills
        /// the first half with "ABC" and four zeros and leaves the second half all zero.
        /// </summary>
        private static byte[] ComputeLmHash(string password)
        {
            // Returns a 16 byte array.
            byte[] passwordBytes = GetBytes(password.ToUpper(CultureInfo.InvariantCulture), "US-ASCII");
            byte[] firstHalf = new byte[7];
            byte[] secondHalf = new byte[7];

            // First 7
            int i = 0;
            int end = Math.Min(7, passwordBytes.Length);
            while (i < end)
            {
                firstHalf[i] = passwordBytes[i];
                i++;
            }

            // The index carries over between loops. For a 3-byte password, it pads the first half
            // from 3 to 7, skips the second copy loop because the end is 3, and pads the second
            // half from 7 to 14.
            while (i < 7)
                firstHalf[i++] = 0;

            // Second 7
            end = Math.Min(14, passwordBytes.Length);
            // Bytes beyond the fourteenth are ignored.
            while (i < end)
            {
                secondHalf[i - 7] = passwordBytes[i];
                i++;
            }

            while (i < 14)
            {
                secondHalf[i - 7] = 0;
                i++;
            }

            byte[] lmHash = new byte[16];

            DesEncrypt(ExpandDesKey(firstHalf), LmMagic, lmHash, 0);
            DesEncrypt(ExpandDesKey(secondHalf), LmMagic, lmHash, 8);

            return lmHash;
        }

        /// <summary>
        /// Data comes first and the key second, which is the reverse of many call sites' reading
        /// order.
        /// </summary>
        private static byte[] ComputeHmacMd5(byte[] data, byte[] key)
        {
            try
            {
                HmacMd5 hmac = new HmacMd5(key);
                return hmac.ComputeHash(data);
            }
            catch (InvalidPaddingException ex)
            {
                throw new MailException(ex);
            }
        }

        /// <summary>
        /// HMAC-MD5, keyed by the NTLMv2 hash, over the server challenge followed by clientData,
        /// then clientData appended. An 8-byte client challenge gives 24 bytes, and an n-byte blob
        /// gives 16 + n bytes.
        /// </summary>
        private static byte[] ComputeNtlmV2Response(byte[] ntlmV2Hash, byte[] clientData, byte[] serverChallenge)
        {
            byte[] data = new byte[serverChallenge.Length + clientData.Length];
            ArrayUtil.Copy(serverChallenge, 0, data, 0, serverChallenge.Length);
            ArrayUtil.Copy(clientData, 0, data, serverChallenge.Length, clientData.Length);
            byte[] mac = ComputeHmacMd5(data, ntlmV2Hash);

            byte[] response = new byte[mac.Length + clientData.Length];
            ArrayUtil.Copy(mac, 0, response, 0, mac.Length);
            ArrayUtil.Copy(clientData, 0, response, mac.Length, clientData.Length);
            return response;
        }

        private static string FormatRawData(byte[] data)
        {
            // Null or empty input gives an empty string instead of base64 text.
            if (data == null || data.Length == 0)
            {
                return "";
            }

            return CodecUtilities.DecodeUtf8Bytes(CodecUtilities.EncodeBase64Option(data, false));
        }

        // Public Log Info functions.
        internal static void LogToken(byte[] token, TextBuilder log)
        {
            // Logs NTLM tokens by their signature prefix and GSS-API tokens whose first byte has
            // bits 0x60 set, and labels anything else as unknown. Every non-empty token ends with
            // its raw base64. Parse errors are written to the log, not thrown, and a null log
            // means nothing is written.
            if (log == null)
            {
                return;
            }

            if (token == null || token.Length == 0)
            {
                log.Append("Token is empty.").Append("\r\n");
                return;
            }

            // NTLM is recognised by a prefix match on the signature bytes, before any field is
            // parsed.
            if (ByteBuffer.StartsWith(token, CodecUtilities.EncodeUtf8Bytes(Signature)))
            {
                log.Append("Found NTLM token:").Append("\r\n");
                log.Append("\tLength: ").Append(token.Length).Append("\r\n");
                try
                {
                    PacketBuffer reader = new BigEndianPacketBuffer(token);

                    // Header
                    string signature = reader.ReadString(); // NTLM protocol.
                    int messageType = reader.ReadInt32(); // Message type.
                    log.Append("\tNTLMSSP Signature: " + signature).Append("\r\n");

                    if (messageType == ChallengeMessageType)
                    {
                        log.Append("\tNTLM Message Type: Challenge").Append("\r\n");

                        // Reads the same challenge fields in the same order as
                        // CreateAuthenticateMessage.
                        int targetNameLength = reader.ReadInt16(); // Target Name length
                        int targetNameMaxLength = reader.ReadInt16(); // Target Name Max length
                        int targetNameOffset = reader.ReadInt32(); // Target Name offset
                        int flags = reader.ReadInt32(); // Flags.

                        log.Append("\tFlags: ").Append(CodecUtilities.FormatHexUpper(flags)).Append("\r\n");

                        // The target name is shown as UTF-16 when the Unicode flag is set, and as
                        // ASCII otherwise.
                        string charset = AsciiCharset;
                        if ((flags & NegotiateUnicode) == NegotiateUnicode)
                        {
                            charset = UnicodeCharset;
                        }

                        LogString("Target Name: ", reader, targetNameOffset, targetNameLength, targetNameMaxLength, charset, log);

                        byte[] serverChallenge = reader.ReadBytes(8); // Challenge.
                        log.Append("\tChallenge: ").Append(CodecUtilities.DecodeUtf8Bytes(ByteStream.EncodeHex(serverChallenge, true))).Append("\r\n");

                        byte[] reserved = reader.ReadBytes(8); // Reserved
                        log.Append("\tReserved: ").Append(CodecUtilities.DecodeUtf8Bytes(ByteStream.EncodeHex(reserved, true))).Append("\r\n");

                        if ((flags & NegotiateTargetInfo) == NegotiateTargetInfo) // Target Info
                        {
                            int targetInfoLength = reader.ReadInt16(); // Reported Length
                            int targetInfoMaxLength = reader.ReadInt16(); // Array length
                            int targetInfoOffset = reader.ReadInt32(); // Array offset.

                            if (targetInfoLength > 0)
                            {
                                // Reads the smaller of the reported length and the maximum length.
                                byte[] targetInfoBytes = reader.GetBytesAt(targetInfoOffset, targetInfoLength < targetInfoMaxLength ? targetInfoLength : targetInfoMaxLength);
                                log.Append("\tTarget Information: ");

                                PacketBuffer targetInfo = new BigEndianPacketBuffer(targetInfoBytes);
                                TargetInfoItem item = new TargetInfoItem(targetInfo);
                                // Items are read until one has type 0, which ends the list.
                                while (item.Type != 0)
                                {
                                    log.Append("Type: ");
                                    switch (item.Type)
                                    {
                                        case 1: log.Append("1 (Server name)"); break;
                                        case 2: log.Append("2 (Domain name)"); break;
                                        case 3: log.Append("3 (DNS server name)"); break;
                                        case 4: log.Append("4 (DNS domain name)"); break;
                                        case 7: log.Append("7 (Timestamp)"); break;
                                        default: log.Append(item.Type); break;
                                    }

                                    // Every value is first decoded as UTF-16. Timestamps are
                                    // replaced with a date below.
                                    string value = CodecUtilities.DecodeBytesCharsetChecked(item.Value, UnicodeCharset);
                                    if (item.Type == 7)
                                    {
                                        // GetBytes includes the 4-byte type and length header,
                                        // which is skipped before the 64-bit value.
                                        BigEndianPacketBuffer timestamp = new BigEndianPacketBuffer(item.GetBytes()); // Timestamp
                                        timestamp.ReadBytes(4); // Skip the type and length.

                                        // Reverses the blob conversion. For example,
                                        // 116444736000000000 becomes 0 milliseconds since 1970.
                                        value = new DateTimeHelper((timestamp.ReadInt64() / 10000) - 11644473600000).ToString();
                                    }
                                    log.Append(", Data: ").Append(value);

                                    log.Append("\t");
                                    item = new TargetInfoItem(targetInfo);
                                }
                                log.Append("\r\n");
                            }
                        }

                        // Server reports its OS version.
                        if ((flags & NegotiateVersion) == NegotiateVersion)
                        {
                            LogVersion(reader, log);
                        }
                    }
                    else if (messageType == NegotiateMessageType)
                    {
                        log.Append("\tNTLM Message Type: Negotiate").Append("\r\n");

                        // Negotiate messages carry their flags right after the type.
                        int flags = reader.ReadInt32();

                        log.Append("\tFlags: ").Append(CodecUtilities.FormatHexUpper(flags)).Append("\r\n");

                        // sample message length can be less then 16.
                        if (reader.GetLength() > 16)
                        {
                            // Domain and workstation headers follow the flags. The lowest data
                            // offset shows where the payload begins.
                            int domainLength = reader.ReadInt16(); // domain len
                            int domainMaxLength = reader.ReadInt16(); // domain max len
                            int domainOffset = reader.ReadInt32(); // domain offset
                            int dataStart = domainOffset; // end of first value
                            int workstationLength = reader.ReadInt16(); // workstation len
                            int workstationMaxLength = reader.ReadInt16(); // workstation max len
                            int workstationOffset = reader.ReadInt32(); // workstation offset

                            if (dataStart > workstationOffset)
                            {
                                dataStart = workstationOffset;
                            }

                            // A gap between the header and the first payload means a version is
                            // present. Zero offsets with bytes remaining count as a gap too.
                            // Messages from CreateNegotiateMessage have the version at 32.
                            if (reader.GetPosition() < dataStart || dataStart <= 0 && reader.GetRemaining() > 0)
                            {
                                LogVersion(reader, log);
                            }

                            // Negotiate strings are logged as ASCII regardless of the flags.
                            LogString("Supplied Domain", reader, domainOffset, domainLength, domainMaxLength, AsciiCharset, log);
                            LogString("Supplied Workstation", reader, workstationOffset, workstationLength, workstationMaxLength, AsciiCharset, log);
                        }
                    }
                    else if (messageType == AuthenticateMessageType)
                    {
                        log.Append("\tNTLM Message Type: Authenticate").Append("\r\n");

                        int lmLength = reader.ReadInt16(); // LM len
                        int lmMaxLength = reader.ReadInt16(); // LM max len
                        int lmOffset = reader.ReadInt32(); // LM offset
                        // Tracks the lowest payload offset across all buffers, so the optional
                        // session key, flags and version can be recognised in the header.
                        int dataStart = lmOffset; // end of first value
                        int ntLength = reader.ReadInt16(); // NTLM len
                        int ntMaxLength = reader.ReadInt16(); // NTLM max len
                        int ntOffset = reader.ReadInt32(); // NTLM offset
                        if (dataStart > ntOffset)
                        {
                            dataStart = ntOffset;
                        }

                        int domainLength = reader.ReadInt16(); // Domain len
                        int domainMaxLength = reader.ReadInt16(); // Domain max len
                        int domainOffset = reader.ReadInt32(); // Domain offset

                        if (dataStart > domainOffset)
                        {
                            dataStart = domainOffset;
                        }

                        int userLength = reader.ReadInt16(); // User len
                        int userMaxLength = reader.ReadInt16(); // User max len
                        int userOffset = reader.ReadInt32(); // User offset
                        if (dataStart > userOffset)
                        {
                            dataStart = userOffset;
                        }

                        int workstationLength = reader.ReadInt16(); // Workstation len
                        int workstationMaxLength = reader.ReadInt16(); // Workstation max len
                        int workstationOffset = reader.ReadInt32(); // Workstation offset
                        if (dataStart > workstationOffset)
                        {
                            dataStart = workstationOffset;
                        }

                        int sessionKeyLength = 0; // Encrypted Session Key len
                        int sessionKeyMaxLength = 0; // Encrypted Session Key max len
                        int sessionKeyOffset = 0; // Encrypted Session Key offset
                        int flags = 0;

                        // For a message from CreateAuthenticateMessage with all strings present,
                        // the payload starts at 72. The reader stands at 52 here, so the session
                        // key and flags are read, and then at 64, so the version is read. Any
                        // empty buffer has offset 0, which falls to the second test.
                        if (reader.GetPosition() < dataStart || dataStart <= 0 && reader.GetRemaining() > 0)
                        {
                            sessionKeyLength = reader.ReadInt16();
                            sessionKeyMaxLength = reader.ReadInt16();
                            sessionKeyOffset = reader.ReadInt32();
                            flags = reader.ReadInt32();
                            log.Append("\tFlags: ").Append(CodecUtilities.FormatHexUpper(flags)).Append("\r\n");

                            if (reader.GetPosition() < dataStart || dataStart <= 0 && reader.GetRemaining() > 0)
                            {
                                LogVersion(reader, log);
                            }
                        }

                        // Without flags the strings are logged as ASCII. With the Unicode flag
                        // they are logged as UTF-16.
                        string charset = AsciiCharset; // Charset.
                        if ((flags & NegotiateUnicode) == NegotiateUnicode)
                        {
                            charset = UnicodeCharset;
                        }

                        LogString("Domain Name", reader, domainOffset, domainLength, domainMaxLength, charset, log);
                        LogString("User", reader, userOffset, userLength, userMaxLength, charset, log);
                        LogString("Workstation", reader, workstationOffset, workstationLength, workstationMaxLength, charset, log);

                        // Response bytes are converted by the same helper used for Kerberos
                        // options, limited to the smaller of length and max length.
                        LogBytes("LM/LMv2 Response", reader, lmOffset, lmLength, lmMaxLength, log);
                        LogBytes("NTLM/NTLMv2 Response", reader, ntOffset, ntLength, ntMaxLength, log);
                        LogBytes("Session Key", reader, sessionKeyOffset, sessionKeyLength, sessionKeyMaxLength, log);
                    }
                }
                catch (Exception ex)
                {
                    log.Append("Log token error: " + MailException.GetMessageText(ex)).Append("\r\n");
                }
            }
            else if ((token[0] & 0x60) == 0x60)
            {
                // The outer application tag is stripped first, then the mechanism OID is read.
                log.Append("Found GSS-API token:").Append("\r\n");
                try
                {
                    BerCodec reader = new BerCodec(token);
                    reader.TrimToContent(); // Application tag
                    string oid = reader.ReadOidString();
                    log.Append("\tOID: ").Append(oid).Append("\r\n");
                    // Only the SPNEGO OID is examined further. Other OIDs are just reported.
                    if (oid != null &&
                        oid.Equals("1.3.6.1.5.5.2"))
                    {
                        log.Append("\tFound SPNEGO token. ");
                        reader = reader.ReadChildReader(); // inner
                        // The value from GetBaseOffset is compared with context tags: 0xa0 is
                        // NegTokenInit and 0xa1 is NegTokenTarg.
                        if (reader.GetBaseOffset() == 0xa0)
                        {
                            log.Append("Init token (NegTokenInit):").Append("\r\n");
                            reader = reader.ReadChildReader();
                            while (!reader.HasNoMoreData())
                            {
                                BerCodec element = reader.ReadChildReader();
                                // Within NegTokenInit, tag 0xa0 holds the mechanism list and tag
                                // 0xa2 holds the mechanism token.
                                if (element.GetBaseOffset() == 0xa0)
                                {
                                    log.Append("\t\tFound mech types: ").Append("\r\n");
                                    element = element.ReadChildReader();
                                    while (!element.HasNoMoreData())
                                    {
                                        log.Append("\t\t\t").Append(element.ReadOidString()).Append("\r\n");
                                    }
                                }
                                else if (element.GetBaseOffset() == 0xa2)
                                {
                                    byte[] mechToken = element.ReadValueBytes();
                                    log.Append("\t\tFound mech token, length is ").Append(mechToken.Length).Append(".");
                                    // An inner token is decoded further only when it starts with
                                    // an application tag and its OID is the Kerberos mechanism.
                                    if (mechToken.Length != 0 && (mechToken[0] & 0x60) == 0x60)
                                    {
                                        BerCodec krbToken = new BerCodec(mechToken);
                                        krbToken.TrimToContent(); // Get rid of the kerberos application tag.

                                        string mechOid = krbToken.ReadOidString();
                                        if (mechOid != null &&
                                            mechOid.Equals("1.2.840.113554.1.2.2"))
                                        {
                                            log.Append(" Kerberos ");

                                            // Two header bytes follow the OID. The first selects
                                            // the logged type, 1, 2 or 3, and the second is
                                            // skipped.
                                            int tokenId = krbToken.ReadByte(); // Message ID
                                            krbToken.ReadByte(); // Kerb message ID

                                            if (tokenId == 1)
                                            {
                                                log.Append("KRB_AP_REQ token:").Append("\r\n");
                                                LogKerberosToken(krbToken, log, "\t\t\t");
                                            }
                                            else if (tokenId == 2)
                                            {
                                                log.Append("KRB_AP_REP token:").Append("\r\n");
                                                LogKerberosToken(krbToken, log, "\t\t\t");
                                            }
                                            else if (tokenId == 3)
                                            {
                                                log.Append("KRB_ERROR token:").Append("\r\n");
                                                LogKerberosToken(krbToken, log, "\t\t\t");
                                            }
                                            else
                                            {
                                                log.Append("Unknown type(").Append(tokenId).Append(")").Append("\r\n");
                                            }
                                        }
                                        else
                                        {
                                            log.Append("\t\tUnknown mech token, OID is ").Append(mechOid).Append("\r\n");
                                        }
                                    }
                                    else
                                    {
                                        log.Append("\r\n");
                                    }
                                }
                            }
                        }
                        else if (reader.GetBaseOffset() == 0xa1)
                        {
                            log.Append("Response token (NegTokenTarg).").Append("\r\n");
                        }
                        else
                        {
                            log.Append("Unknown token type (").Append(reader.GetBaseOffset()).Append(").").Append("\r\n");
                        }
                    }
                    else
                    {
                        log.Append("Unknown token OID.");
                    }
                }
                catch (Exception ex)
                {
                    log.Append("Log token error: " + MailException.GetMessageText(ex)).Append("\r\n");
                }
            }
            else
            {
                log.Append("Unknown token type.").Append("\r\n");
            }

            // Appended after every branch, including failed parses.
            log.Append("\tRaw Data: ").Append(FormatRawData(token)).Append("\r\n");
        }

        /// <summary>
        /// Reads the 8-byte version in the same layout WriteVersion produces and advances the
        /// reader past it.
        /// </summary>
        private static void LogVersion(PacketBuffer reader, TextBuilder log)
        {
            log.Append("\tOS Version: Version ");
            log.AppendNumber(reader.ReadByte());
            log.Append('.');
            log.AppendNumber(reader.ReadByte());
            log.Append(" (Build ");
            log.Append(reader.ReadInt16());
            log.Append("); ");
            reader.ReadBytes(3); // Reserved
            log.Append("NTLM Current Revision ");
            log.AppendNumber(reader.ReadByte()).Append("\r\n");
        }

        private static void LogString(string label, PacketBuffer reader, int offset, int length, int maxLength, string charset, TextBuilder log)
        {
            // Empty or negative lengths log nothing. Otherwise the smaller of length and max
            // length is read at the offset.
            if (length > 0)
            {
                byte[] value = reader.GetBytesAt(offset, length < maxLength ? length : maxLength);
                log.Append("\t" + label + ": ").Append(GetString(value, charset)).Append("\r\n");
            }
        }

        private static void LogBytes(string label, PacketBuffer reader, int offset, int length, int maxLength, TextBuilder log)
        {
            if (length > 0)
            {
                byte[] value = reader.GetBytesAt(offset, length < maxLength ? length : maxLength);
                log.Append("\t" + label + ": ").Append(CodecUtilities.DecodeUtf8Bytes(CodecUtilities.TransformBytesWithFlag(8, value, true))).Append("\r\n");
            }
        }

        /// <summary>
        /// Walks the Kerberos message fields in order: version, message type, and for type 14 the
        /// options, ticket realm and names, and authenticator encryption type. Type 30 is only
        /// named, and other types are shown as numbers. Null token or log returns at once.
        /// </summary>
        private static void LogKerberosToken(BerCodec token, TextBuilder log, string indent)
        {
            if (token == null ||
                log == null)
            {
                return;
            }

            if (indent == null)
            {
                indent = "";
            }

            token = token.ReadChildReader(); // inner
            token.TrimToContent(); // Set Context

            BerCodec field = token.ReadChildReader(); // pvno	[0]	INTEGER,	-- Kerberos version number (5)
            log.Append(indent).Append("Pvno : ").Append(field.ReadInt32()).Append("\r\n");

            field = token.ReadChildReader(); // msg-type [1]	INTEGER, 	-- Request type
            int messageType = field.ReadInt32();
            log.Append(indent).Append("NSG Type : ");
            if (messageType == 14) // AP-REQ
            {
                log.Append("AP-REQ (14)").Append("\r\n");

                field = token.ReadChildReader(); // ap-options	[2]	APOptions,

                log.Append(indent).Append("APOptions: ");
                byte[] options = field.ReadValueBytes();
                if (options != null && options.Length >= 4)
                {
                    // Both option bits are read from the fourth byte from the end of the options
                    // value.
                    log.Append("use-session-key(").Append((options[options.Length - 4] & 0x40) == 0x40 ? "1" : "0").Append(") ");
                    log.Append("mutual-required(").Append((options[options.Length - 4] & 0x20) == 0x20 ? "1" : "0").Append(") ");
                    log.Append(CodecUtilities.DecodeUtf8Bytes(CodecUtilities.TransformBytesWithFlag(8, options, true))).Append("\r\n");
                }
                else
                {
                    log.Append("Unknown").Append("\r\n");
                }
                field = token.ReadChildReader(); // ticket [3] Ticket
                BerCodec ticket = field.ReadChildReader(); // First elem
                ticket.TrimToContent();
                field = ticket.ReadChildReader(); // tkt-vno	[0]	INTEGER,	-- 5

                log.Append(indent).Append("Ticket: ").Append("\r\n");
                log.Append(indent).Append("\tTkt-vno: ").Append(field.ReadInt32()).Append("\r\n");

                field = ticket.ReadChildReader(); // realm	        [1]	Realm

                log.Append(indent).Append("\tRealm: ").Append(CodecUtilities.DecodeUtf8TrimNull(field.ReadValueBytes())).Append("\r\n");

                field = ticket.ReadChildReader(); // sname	        [2]	PrincipalName
                field.TrimToContent();
                log.Append(indent).Append("\tPrincipal Name: type(").Append(field.ReadChildReader().ReadInt32()).Append(")").Append("\r\n");

                field = field.ReadChildReader(); // Get principal names

                field.TrimToContent();
                while (!field.HasNoMoreData())
                {
                    log.Append(indent).Append("\t\tName: ").Append(CodecUtilities.DecodeUtf8TrimNull(field.ReadValueBytes())).Append("\r\n");
                }

                field = token.ReadChildReader();  // authenticator	[4]	EncryptedData
                field = field.ReadChildReader();
                field.TrimToContent();
                log.Append(indent).Append("Authenticator Encryption Type: ").Append(field.ReadInt32()).Append("\r\n");
            }
            else if (messageType == 30) // KRB-ERROR
            {
                log.Append("KRB-ERROR (30)").Append("\r\n");
            }
            else
            {
                log.Append("Unknown (").Append(messageType).Append(")").Append("\r\n");
            }
        }

        /// <summary>
        /// The trailing null character is part of each constant. ComputeSigningKey and
        /// ComputeSealingKey encode them as UTF-8 and append them to the key before MD5.
        /// </summary>
        private static string ClientSigningMagic = "session key to client-to-server signing key magic constant\0";
        private static string ClientSealingMagic = "session key to client-to-server sealing key magic constant\0";
        private static string ServerSigningMagic = "session key to server-to-client signing key magic constant\0";
        private static string ServerSealingMagic = "session key to server-to-client sealing key magic constant\0";
        /// <summary>
        /// Held as uint because the top bit does not fit an int constant. It is requested in every
        /// negotiate message.
        /// </summary>
        private static uint Negotiate56 = 0x80000000;
        private static byte ProductMajorVersion = 0;
        private static byte ProductMinorVersion = 0;
        private static int ProductBuild = 0;
        /// <summary>
        /// Written as the last byte of every version field.
        /// </summary>
        private static int NtlmRevision = 15; // NTLM Current Revision

        /// <summary>
        /// Eight-byte plaintext that each password half DES-encrypts in ComputeLmHash.
        /// </summary>
        private static byte[] LmMagic = new byte[] { 75, 71, 83, 33, 64, 35, 36, 37 };
        /// <summary>
        /// Byte pattern that IsKerberosToken searches for in decoded tokens.
        /// </summary>
        private static byte[] KerberosOid = new byte[] { 0x2A, (byte)0x86, 0x48, (byte)0x86, (byte)0xF7, 0x12, 0x01, 0x02, 0x02 };
    }
}
