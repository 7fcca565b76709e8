/*
 * Builds authentication responses for three mechanisms that share one base holding an optional
 * security-layer format code. The plain and bearer variants assemble one string from their
 * arguments in a single call. The digest variant keeps state across calls. ProcessChallenge must
 * first read the server's initial challenge to capture realm, nonce, qop, algorithm and charset
 * and to create a client nonce. BuildResponse then hashes the credentials against that state, and
 * a second ProcessChallenge call stores the server's rspauth value. All digest encoding and
 * hashing goes through one static codec instance guarded by a lock.
 */
using System;
using System.Text;
using System.Security.Cryptography;

namespace Asn1Codec {
	internal abstract class AuthMechanism {
		public int GetSecurityLayer() {
			return securityLayer;
		}

		public void SetSecurityLayer(int layer) {
			securityLayer = layer;
		}

		/// <summary>
		/// -1 means no security layer; any other value is handed as a format code to the encoding
		/// helpers after the response text is built.
		/// </summary>
		protected internal int securityLayer = -1;

		public abstract string BuildResponse (string user, string password, string authorizationId);
	}

	internal class PlainAuthMechanism : AuthMechanism {
		public override string BuildResponse (string user, string password, string authorizationId) {
			// The fields are authorization id, user and password, joined by NUL characters in that
			// order; an empty authorization id still leaves the leading NUL.
			string response = authorizationId + "\0" + user + "\0" + password;
			if (securityLayer != -1) {
				response = CodecUtilities.TransformUtf8ToString(securityLayer, response);
				// With layer 1, CR and LF characters are stripped from the transformed text so the
				// response stays on one line.
				if (securityLayer == 1) {
					response = response.Replace("\r", "").Replace("\n", "");
				}
			}

			return response;
		}
	}

	internal class BearerAuthMechanism : AuthMechanism {
		public override string BuildResponse (string user, string password, string token) {
			// A token that already starts with "Bearer " is kept as is; otherwise the prefix is
			// added, so "abc" becomes "Bearer abc".
			if (!token.StartsWith("Bearer ", StringComparison.Ordinal)) {
				token = "Bearer " + token;
			}

			string response = "user=" + user + "\u0001auth=" + token + "\u0001\u0001";
			if (securityLayer != -1) {
				// When any layer is set, the string goes to Latin-1 bytes, through
				// EncodeBase64Option with false, and back to a string; the layer's value itself is
				// not used here.
				response = CodecUtilities.DecodeLatin1Bytes(CodecUtilities.EncodeBase64Option(CodecUtilities.EncodeLatin1Bytes(response), false));
			}

			return response;
		}
	}

	internal class DigestAuthMechanism : AuthMechanism {
		public const int RoleClient = 1;
		public const int RoleServer = 2;
		private static byte[] colon;

		/// <summary>
		/// The shared codec is created once, with line breaks turned off, before any instance can
		/// use it.
		/// </summary>
		static DigestAuthMechanism() {
			colon = new byte[] { 0x3a };

			codec = new ByteStream(null, new object());
			codec.SetLineBreaks(false);
		}

		private static string DecodeString(int format, string text, string charset) {
			byte[] data = CodecUtilities.EncodeWithCharset(text, charset);
			return DecodeBytes(format, data, charset);
		}

		private static string DecodeBytes(int format, byte[] data, string charset) {
			data = Decode(format, data);
			return CodecUtilities.DecodeBytesCharsetChecked(data, charset);
		}

		/// <summary>
		/// Every call sets the format on the one shared codec, and the lock stops concurrent
		/// callers from mixing formats or data between SetFormat and reading the result.
		/// </summary>
		private static byte[] Decode(int format, byte[] data) {
			lock (codec) {
				codec.SetFormat(format);
				codec.SetEncodedData(data);
				codec.Decode();
				return codec.GetDecodedData();
			}
		}

		private static string EncodeToString(int format, byte[] data, string charset) {
			data = Encode(format, data);
			return CodecUtilities.DecodeBytesCharsetChecked(data, charset);
		}

		private static byte[] Encode(int format, byte[] data) {
			lock (codec) {
				codec.SetFormat(format);
				codec.SetDecodedData(data);
				codec.Encode();
				return codec.GetEncodedData();
			}
		}

		private static byte[] ToHex(byte[] data) {
			// ToHex and Digest both route through Encode; ToHex always passes 8, while Digest
			// takes its format from the caller.
			return Encode(8, data);
		}

		private static byte[] Digest(int format, byte[] data) {
            return Encode(format, data);
		}

		public string GetAlgorithm() {
			return algorithm;
		}

		public string GetEntityBodyHash() {
			return entityBodyHash;
		}

		public string GetSessionKey() {
			return sessionKey;
		}

		public string GetDigestUri() {
			return digestUri;
		}

		public string GetRequestMethod() {
			return requestMethod;
		}

		public string GetServerAuth() {
			return serverAuth;
		}

		public void SetAlgorithm(string value) {
			algorithm = value;
		}

		public void SetEntityBodyHash(string value) {
			entityBodyHash = value;
		}

		public void SetSessionKey(string value) {
			sessionKey = value;
			// Storing a session key restarts the nonce count at 1, so a new client nonce also
			// starts a new count.
			nonceCount = 1;
		}

		public void SetDigestUri(string value) {
			digestUri = value;
		}

		public void SetRequestMethod(string value) {
			requestMethod = value;
		}

		public void SetServerAuth(string value) {
			serverAuth = value;
		}

		/// <summary>
		/// The first call (step 1) reads the challenge fields and the second (step 2) reads
		/// rspauth; later calls only advance the step. An empty challenge returns before the step
		/// changes.
		/// </summary>
		public void ProcessChallenge(string challenge) {
			if (challenge.Length == 0) {
                return;
			}

			if (securityLayer != -1) {
				// Decoding uses the charset already held, which on step 1 is still the default
				// utf-8.
				challenge = DecodeString(securityLayer, challenge, charset);
			}

			Support.ObjectList parameters = HeaderParameter.ParseParameterList(challenge, ',');
			if (step == 1) {
				charset = HeaderParameter.GetParameterValue(parameters, "charset");
				if (charset.Length == 0) {
					charset = "utf-8";
				}
				qop = HeaderParameter.GetParameterValue(parameters, "qop");
				algorithm = HeaderParameter.GetParameterValue(parameters, "algorithm");
				if (algorithm.Length == 0) {
					algorithm = "MD5";
				}

				realm = HeaderParameter.GetParameterValue(parameters, "realm");
				nonce = HeaderParameter.GetParameterValue(parameters, "nonce");
				opaque = HeaderParameter.GetParameterValue(parameters, "opaque");
				// Only the first "auth" or "auth-int" in the offered list is kept, so "auth-conf,
				// auth-int, auth" becomes "auth-int"; if neither appears, qop ends empty.
				if (qop.Length > 0) {
					string[] options = CodecUtilities.SplitByCharsTrimmed(qop, ",", true);
					qop = "";
					for (int i = 0; i < options.Length; i++) {
						if (options[i].Equals("auth") || options[i].Equals("auth-int")) {
							qop = options[i];
							break;
						}
					}
				}

				// An algorithm in the MD5 family with no usable qop falls back to "auth".
				if (qop.Length == 0 && algorithm.ToLower(System.Globalization.CultureInfo.InvariantCulture).StartsWith("md5",StringComparison.Ordinal)) {
					qop = "auth";
				}

				// A session key starting with "*" is a fixed client nonce supplied by the caller
				// and is not replaced. Otherwise a cnonce is derived from the challenge fields, a
				// timestamp and random bytes.
				if (qop.Length > 0 && !sessionKey.StartsWith("*",StringComparison.Ordinal)) {
					ByteBuffer seed = new ByteBuffer();
					seed.SetEncoding(charset);
					seed.AppendString(qop);
					seed.AppendString(algorithm);
					seed.AppendString(realm);
					seed.AppendString(nonce);
					seed.AppendString(opaque);
					seed.AppendValue(Support.ArrayUtil.GetTicks());
					byte[] randomBytes = new byte[16];
					using (RandomNumberGenerator rng = RandomNumberGenerator.Create()) {
						rng.GetBytes(randomBytes);
					}
					seed.Append(randomBytes);
					// The seed bytes are digested with format 6 and then encoded with format 1
					// into a charset string; SetSessionKey also resets the nonce count.
					SetSessionKey(EncodeToString(1, Digest(6, seed.ToArray()), charset));
				}
			} else if (step == 2) {
				serverAuth = HeaderParameter.GetParameterValue(parameters, "rspauth");
			}
			step++;
		}

		public override string BuildResponse (string user, string password, string authorizationId) {
			// A leading "*" marks a cnonce supplied by the caller; it is stripped here but kept in
			// sessionKey, so ProcessChallenge will not replace it.
			string cnonce = sessionKey;
			if (cnonce.StartsWith("*",StringComparison.Ordinal)) {
				cnonce = CodecUtilities.SubstringFrom(cnonce, 1);
			}

			// The count is post-incremented, so the first response after a new session key uses 1,
			// the next uses 2, and so on; each count is written as 4 bytes before encoding.
			byte[] nonceCountHex = Encode(8, CodecUtilities.ToBytesWithLength(nonceCount++, 4));
			int hashFormat = -1;
			// hashFormat stays -1 unless the algorithm name starts with MD5 in any letter case,
			// and it is passed on to Digest either way.
			if (algorithm.ToUpper(System.Globalization.CultureInfo.InvariantCulture).StartsWith("MD5",StringComparison.Ordinal)) {
				hashFormat = 6;
			}

			ByteBuffer buffer = new ByteBuffer();
			buffer.SetEncoding(charset);
			buffer.AppendString(user);
			buffer.Append(colon);
			buffer.AppendString(realm);
			buffer.Append(colon);
			buffer.AppendString(password);
			// For md5-sess, A1 becomes digest(user:realm:password):nonce:cnonce, with
			// :authorizationId appended when one is given; for other algorithms A1 stays
			// user:realm:password.
			if (CodecUtilities.EqualsIgnoreCase(algorithm, "md5-sess")) {
				buffer.Assign(Digest(hashFormat, buffer.ToArray()));
				buffer.Append(colon);
				buffer.AppendString(nonce);
				buffer.Append(colon);
				buffer.AppendString(cnonce);
				if (authorizationId != null && authorizationId.Length > 0) {
					buffer.Append(colon);
					buffer.AppendString(authorizationId);
				}
			}

			byte[] a1 = buffer.ToArray();
			buffer.SetString(requestMethod);
			buffer.Append(colon);
			buffer.AppendString(digestUri);
			// A2 is method:uri, with the entity body hash appended for auth-int or auth-conf; with
			// the defaults it is "AUTHENTICATE:" followed by the digest URI.
			if (CodecUtilities.EqualsIgnoreCase(qop, "auth-int") || CodecUtilities.EqualsIgnoreCase(qop, "auth-conf")) {
				buffer.Append(colon);
				buffer.AppendString(entityBodyHash);
			}

			byte[] a2 = buffer.ToArray();
			// The response value is ToHex(Digest) of
			// ToHex(Digest(A1)):nonce:nc:cnonce:qop:ToHex(Digest(A2)).
			buffer.Assign(ToHex(Digest(hashFormat, a1)));
			buffer.Append(colon);
			buffer.AppendString(nonce);
			buffer.Append(colon);
			buffer.Append(nonceCountHex);
			buffer.Append(colon);
			buffer.AppendString(cnonce);
			buffer.Append(colon);
			buffer.AppendString(qop);
			buffer.Append(colon);
			buffer.Append(ToHex(Digest(hashFormat, a2)));
			byte[] response = ToHex(Digest(hashFormat, buffer.ToArray()));

			// Username, realm, nonce, cnonce and digest-uri are quoted, while nc, qop, response
			// and charset are not; qop and digest-uri appear only when non-empty.
			buffer.SetString("username=\"" + user + "\"");
			buffer.AppendString(",realm=\"" + realm + "\"");
			buffer.AppendString(",nonce=\"" + nonce + "\"");
			buffer.AppendString(",cnonce=\"" + cnonce + "\"");
			buffer.AppendString(",nc=").Append(nonceCountHex);
			if (qop.Length > 0) {
				buffer.AppendString(",qop=" + qop);
			}

			if (digestUri.Length > 0) {
				buffer.AppendString(",digest-uri=\"" + digestUri + "\"");
			}

			buffer.AppendString(",response=").Append(response);
			buffer.AppendString(",charset=" + charset);

			// When a security layer is set, the whole field list is encoded with that format
			// before it is returned as a string.
			if (securityLayer != -1) {
				buffer.Assign(Encode(securityLayer, buffer.ToArray()));
			}

			return buffer.GetString();
		}

		/// <summary>
		/// step drives ProcessChallenge: 1 reads the first challenge, 2 reads rspauth.
		/// </summary>
		private int step = 1;
		private string requestMethod = "AUTHENTICATE";
		private string digestUri = "";
		private string realm = "";
		private string nonce = "";
		private string opaque = "";
		private string algorithm = "MD5";
		private string qop = "";
		private string sessionKey = "";
		private string charset = "utf-8";
		private int nonceCount = 1;
		private string entityBodyHash = "00000000000000000000000000000000";
		private string serverAuth = "";

		private static ByteStream codec;
	}
}
