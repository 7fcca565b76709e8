using System;
using Support;
using Asn1Codec;

namespace nsoftware.BribeNex {
  /// <summary>Fires when the server has been authenticated.</summary>
  public class OdataSSLServerAuthenticationEventArgs : EventArgs {
    /// <summary>
    /// Used only to decode the certificate bytes into text in CertEncoded.
    /// </summary>
    internal String Charset;
    internal byte[] _CertEncodedB;
		public byte[] CertEncodedB {
			get {
				return _CertEncodedB;
			}
		}
		/// <summary>
		/// Decoded again on every read; returns whatever TextCodec yields for the raw bytes.
		/// </summary>
		public String CertEncoded {
			get {
				return TextCodec.GetString(CertEncodedB, Charset);
			}
		}
    internal String _CertSubject;
		public String CertSubject {
			get {
				return _CertSubject;
			}
		}
    internal String _CertIssuer;
		public String CertIssuer {
			get {
				return _CertIssuer;
			}
		}
    internal String _Status;
		public String Status {
			get {
				return _Status;
			}
		}
    /// <summary>
    /// The only writable member of the event arguments; the component reads it back after the
    /// handler returns.
    /// </summary>
    internal bool _Accept;

    /// <summary>Indicates whether the server can be trusted or not.</summary>
		public bool Accept {
			get {
				return _Accept;
			}
			set {
				_Accept = value;
			}
		}

    //dummy constructor for delegate
    public OdataSSLServerAuthenticationEventArgs() {
    }
  }
}
