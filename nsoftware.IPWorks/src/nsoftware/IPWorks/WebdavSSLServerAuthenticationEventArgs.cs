using System;
using nsoftware.IPWorks;
using Support;

namespace nsoftware.IPWorks
{
	/// <summary>
	///	Arguments supporting the WebdavSSLServerAuthentication event.
	/// </summary>
	public class WebdavSSLServerAuthenticationEventArgs : EventArgs
	{
        /// <summary>
        /// Charset decides how CertEncoded turns CertEncodedB into text, so it must be set before
        /// that property is read.
        /// </summary>
        internal string Charset;

		/// <summary>
		/// The raw bytes are kept alongside a lazily decoded string so callers can avoid charset
		/// conversion.
		/// </summary>
		internal byte[] _CertEncodedB;
		/// <summary>
		///	The certificate encoded in PEM/Base64 encoded format.
		/// </summary>
		public byte[] CertEncodedB { get { return _CertEncodedB; } }
		/// <summary>
		///	The certificate encoded in PEM/Base64 encoded format.
		/// </summary>
		public string CertEncoded { get { return TextCodec.GetString(CertEncodedB, Charset); } }

		internal string _CertSubject;
		/// <summary>
		///	The subject of the certificate.
		/// </summary>
		public string CertSubject { get { return _CertSubject; } }

		internal string _CertIssuer;
		/// <summary>
		///	The issuer of the certificate.
		/// </summary>
		public string CertIssuer { get { return _CertIssuer; } }

		internal string _Status;
		/// <summary>
		///	The validity status of the certificate.
		/// </summary>
		public string Status { get { return _Status; } }

		internal bool _Accept;
		/// <summary>
		///	Set to true if the certificate was acceptable, False otherwise.
		/// </summary>
		public bool Accept { get { return _Accept; }
			// This is the only settable member, so the handler's choice can flow back to the
			// component after the event returns.
			set {_Accept = value; } }
	} // WebdavSSLServerAuthenticationEventArgs
} // end namespace nsoftware.IPWorks
