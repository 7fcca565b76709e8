/*
 * Hands handlers a client certificate's raw bytes, subject, issuer and a status string for one
 * connection. Accept is the only writable member, so the handler's verdict flows back through it
 * after the event returns.
 */
using System;
using System.Text;

namespace nsoftware.IPWorks {
	

        public class IpdaemonSSLClientAuthenticationEventArgs : EventArgs {

        internal string Charset;
        internal string _ConnectionId;
        internal byte[] _CertEncodedB;
        internal string _CertSubject;
        internal string _CertIssuer;
        internal string _Status;
        internal bool _Accept;

	public string ConnectionId { get { return this._ConnectionId; } }

	public byte[] CertEncodedB { get { return this._CertEncodedB; } }

	/// <summary>
	/// Decodes CertEncodedB with the internal Charset on every read, so text and bytes always
	/// agree.
	/// </summary>
	public string CertEncoded { get {return Support.TextCodec.GetString(this.CertEncodedB, this.Charset);} }

	public string CertSubject { get { return this._CertSubject; } }

	public string CertIssuer { get { return this._CertIssuer; } }

	public string Status { get { return this._Status; } }

	/// <summary>
	/// Starts false unless the assembly's code sets _Accept before raising the event.
	/// </summary>
	public bool Accept {
	get { return this._Accept; }
	set { this._Accept = value; }
}

	public IpdaemonSSLClientAuthenticationEventArgs() : base()
	{
	}

	}
}
