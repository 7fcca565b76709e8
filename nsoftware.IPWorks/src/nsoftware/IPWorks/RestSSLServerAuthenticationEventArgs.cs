/*
 * Describes a server certificate through its encoded bytes, subject, issuer and a status string,
 * all read-only, plus an Accept flag that handlers may change and that defaults to false.
 * CertEncoded is derived rather than stored, so each read decodes CertEncodedB with the Charset
 * field through TextCodec.GetString.
 */
using System;
using Support;

namespace nsoftware.IPWorks
{
    public class RestSSLServerAuthenticationEventArgs : EventArgs
    {
        internal string Charset;
			internal byte[] _CertEncodedB;
		public byte[] CertEncodedB {
			get { return _CertEncodedB; }
		}
				public string CertEncoded {
			get { return TextCodec.GetString(CertEncodedB, Charset); }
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

		public RestSSLServerAuthenticationEventArgs()
		{

		}
    }
}
