/*
 * Gives handlers the connection ID and the supported cipher suites and signature algorithms. The
 * four certificate properties are writable, so a handler can choose which store, store type,
 * password and subject to use for this connection. Their values are read back after the event
 * returns.
 */
using System;

namespace nsoftware.IPWorks {
        public class IpdaemonSSLConnectionRequestEventArgs : EventArgs {

        internal string Charset;
        internal string _ConnectionId;
        internal string _SupportedCipherSuites;
        internal string _SupportedSignatureAlgs;
        internal int _CertStoreType;
        internal string _CertStore;
        /// <summary>
        /// Stored as plain text for as long as the event args object lives.
        /// </summary>
        internal string _CertPassword;
        internal string _CertSubject;

	public string ConnectionId { get { return this._ConnectionId; } }

	public string SupportedCipherSuites { get { return this._SupportedCipherSuites; } }

	public string SupportedSignatureAlgs { get { return this._SupportedSignatureAlgs; } }

	public int CertStoreType {
	get { return this._CertStoreType; }
	set { this._CertStoreType = value; }
}

	public string CertStore {
	get { return this._CertStore; }
	set { this._CertStore = value; }
}

	public string CertPassword {
	get { return this._CertPassword; }
	set { this._CertPassword = value; }
}

	public string CertSubject {
	get { return this._CertSubject; }
	set { this._CertSubject = value; }
}

	public IpdaemonSSLConnectionRequestEventArgs() : base()
	{
	}

	}
}
