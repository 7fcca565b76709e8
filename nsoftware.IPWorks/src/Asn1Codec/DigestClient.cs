/*
 * Builds HTTP Digest Authorization headers. Callers set the credentials and the request first.
 * ParseChallenge then resets the per-challenge state, pulls the parameters out of the challenge
 * text, picks a qop and derives a client nonce. BuildAuthorizationHeader raises the nonce count
 * and calls ComputeResponse, which hashes everything through HashHex, so the header's nc and
 * response agree.
 */
using System;

namespace Asn1Codec {
	internal class DigestClient {
		private int nonceCount;
		/// <summary>
		/// Clears only the per-challenge state. Credentials and request data survive, so a new
		/// challenge can be answered for the same request.
		/// </summary>
		public void Reset() {
			realm = "";
			qop = "";
			nonce = "";
			opaque = "";
			algorithm = "MD5";
			clientNonce = "";
			nonceCount = 0;
		}
		public void Initialize() {
			Reset();
			user = "";
			password = "";
			uri = "";
			method = "";
			entityBody = new byte[0];
		}
		private string realm = "";
		private string qop = "";
		private string nonce = "";
		private string opaque = "";
		private string algorithm = "";
		private string clientNonce = "";
		private string user = "";
		private string password = "";
		private string uri = "";
		private string method = "";
		private byte[] entityBody = new byte[0];
		public DigestClient() {
			Initialize();
		}
		public void SetCredentials(string userName, string userPassword) {
			user = userName;
			password = userPassword;
		}
		public void SetRequest(string requestMethod, string requestUri, byte[] body) {
			method = requestMethod;
			uri = requestUri;
			entityBody = body;
			if (entityBody == null) {
				entityBody = new byte[0];
			}
		}
		public void ParseChallenge(string challenge) {
			Reset();
			qop = GetParameter(challenge, "qop");
			algorithm = GetParameter(challenge, "algorithm");
			if (algorithm.Length == 0) {
				algorithm = "MD5";
			}
			realm = GetParameter(challenge, "realm");
			nonce = GetParameter(challenge, "nonce");
			opaque = GetParameter(challenge, "opaque");
			// Keeps the first supported option: for qop="auth-int, auth" this is auth-int. If
			// neither is listed, qop ends up empty and the header omits it.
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
			// Reset has just cleared clientNonce. So whenever a qop was chosen, a fresh client
			// nonce is hashed from the challenge values plus a random value, and the count
			// restarts at zero.
			if (qop.Length > 0 && !clientNonce.StartsWith("*", System.StringComparison.Ordinal)) {
				clientNonce = qop + algorithm + realm + nonce + opaque + Support.ArrayUtil.CreateRandomValue();
				clientNonce = HashHex(6, clientNonce);
				nonceCount = 0;
			}
		}
		public string ComputeResponse() {
			int hashAlgorithm = -1;
			string cnonce = clientNonce;
			if (cnonce.StartsWith("*", System.StringComparison.Ordinal)) {
				cnonce = CodecUtilities.SubstringFrom(cnonce, 1);
			}
			string ha1Input = "";
			// Hash code 6 is used for any algorithm name starting with MD5. For other names it
			// stays -1 and the HA1 input stays empty.
			if (algorithm.StartsWith("MD5", System.StringComparison.Ordinal)) {
				hashAlgorithm = 6;
				ha1Input = user + ":" + realm + ":" + password;
				// For MD5-sess the HA1 input is itself a hash of the credentials, joined with the
				// server and client nonces.
				if (algorithm.Equals("MD5-sess")) {
					ha1Input = HashHex(hashAlgorithm, ha1Input) + ":" + nonce + ":" + cnonce;
				}
			}
			string ha2Input = method + ":" + uri;
			// The body is decoded as UTF-8 here and re-encoded by HashHex before hashing.
			if (CodecUtilities.EqualsIgnoreCase(qop, "auth-int")) {
				ha2Input = ha2Input + ":" + HashHex(hashAlgorithm, CodecUtilities.DecodeUtf8Bytes(entityBody));
			}
			string response = nonce + ":";
			// With a qop the string becomes nonce:nc:cnonce:qop:HA2, otherwise nonce:HA2. The
			// final digest hashes HA1, a colon and this string.
			if (qop.Length > 0) {
				string nc = CodecUtilities.DecodeUtf8Bytes(CodecUtilities.TransformBytesNoFlag(8, CodecUtilities.EncodeIntFixed(nonceCount, 4)));
				response = response + nc + ":" + cnonce + ":" + qop + ":";
			}
			response += HashHex(hashAlgorithm, ha2Input);
			response = KeyedDigest(hashAlgorithm, HashHex(hashAlgorithm, ha1Input), response);
			return response;
		}
		public string BuildAuthorizationHeader() {
			// Without a user or a parsed nonce no header can be built, so an empty string is
			// returned.
			if (user.Length == 0 || nonce.Length == 0) {
				return "";
			}
			Support.TextBuilder header = new Support.TextBuilder("Digest username=\"" + user + "\"");
			header.Append(", realm=\"" + realm + "\"");
			if (qop.Length > 0) {
				header.Append(", qop=\"" + qop + "\"");
			}
			header.Append(", algorithm=\"" + algorithm + "\"");
			header.Append(", uri=\"" + uri + "\"");
			header.Append(", nonce=\"" + nonce + "\"");
			// The count is raised before ComputeResponse runs, so the first header after a
			// challenge writes and hashes nc built from 1.
			nonceCount++;
			byte[] countBytes = CodecUtilities.TransformBytesNoFlag(8, CodecUtilities.EncodeIntFixed(nonceCount, 4));
			header.Append(", nc=" + CodecUtilities.DecodeUtf8Bytes(countBytes));
			string cnonce = clientNonce;
			if (cnonce.StartsWith("*", System.StringComparison.Ordinal)) {
				cnonce = CodecUtilities.SubstringFrom(cnonce, 1);
			}
			header.Append(", cnonce=\"" + cnonce + "\"");
			header.Append(", response=\"" + ComputeResponse() + "\"");
			if (opaque.Length > 0) {
				header.Append(", opaque=\"" + opaque + "\"");
			}
			return header.GetText();
		}
		private static string GetParameter(string challenge, string name) {
			int start = 0;
			int end = -1;
			int quoteDepth = 0;
			start = challenge.IndexOf(name + "=", System.StringComparison.Ordinal);
			if (start == -1) {
				return "";
			}
			start += name.Length + 1;
			// A quoted value starts after the opening quote, with one quote counted as open.
			if (challenge[start] == '"') {
				quoteDepth++;
				start++;
			}
			for (int i = start; end == -1 && i < challenge.Length; i++) {
				char c = challenge[i];
				if (c != '"') {
					// A comma inside quotes does not end the value. For realm="a,b", nonce=... the
					// first comma is skipped and the closing quote drops the count to zero. The
					// next comma then ends the value, stepped back over the quote, giving a,b.
					if (c == ',') {
						if (quoteDepth == 0) {
							end = i;
						}
						if (end > 0 && challenge[end - 1] == '"') {
							end--;
						}
					}
				} else {
					quoteDepth--;
				}
			}
			// With no closing comma the value runs to the end of the challenge, less a closing
			// quote if there is one.
			if (end == -1) {
				end = challenge.Length;
				if (end > start && challenge[end - 1] == '"') {
					end--;
				}
			}
			return CodecUtilities.SubstringRange(challenge, start, end);
		}
		/// <summary>
		/// Encodes the text as UTF-8, applies the given transform and then transform 8, and decodes
		/// the result as UTF-8.
		/// </summary>
		private static string HashHex(int hashAlgorithm, string text) {
			byte[] data = CodecUtilities.EncodeUtf8Bytes(text);
			data = CodecUtilities.TransformBytesNoFlag(hashAlgorithm, data);
			data = CodecUtilities.TransformBytesNoFlag(8, data);
			return CodecUtilities.DecodeUtf8Bytes(data);
		}
		private static string KeyedDigest(int hashAlgorithm, string secret, string data) {
			return HashHex(hashAlgorithm, secret + ":" + data);
		}
	}
}
