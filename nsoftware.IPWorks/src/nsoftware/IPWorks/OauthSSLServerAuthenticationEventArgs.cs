/*
 * Event data for judging a server certificate: the encoded bytes, subject, issuer and status are
 * read-only, and the handler records its decision in Accept.
 */
using System;

namespace nsoftware.IPWorks {
	public class OauthSSLServerAuthenticationEventArgs : EventArgs {
		
		internal string Charset;

		internal byte[] _CertEncodedB;
		public byte[] CertEncodedB {
			get { return _CertEncodedB; }
		}
		/// <summary>
		/// Decodes CertEncodedB with the internal Charset on every read, so nothing is cached and
		/// the result follows the current bytes.
		/// </summary>
		public string CertEncoded {
			get { return Support.TextCodec.GetString(CertEncodedB, Charset); }
		}

		internal string _CertSubject;
		public string CertSubject {
			get { return _CertSubject; }
		}

		internal string _CertIssuer;
		public string CertIssuer {
			get { return _CertIssuer; }
		}

		internal string _Status;
		public string Status {
			get { return _Status; }
		}

		internal bool _Accept;
		public bool Accept {
			get { return _Accept; }
			set { _Accept = value; }
		}
	}
}
