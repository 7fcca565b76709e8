/*
 * Event data describing a server certificate: its raw encoded bytes, subject, issuer and a status
 * string. It also has an Accept flag, which is the only member a handler can set. The text form of
 * the encoding is built from the bytes using the Charset field.
 */
using System;
using nsoftware.IPWorks;

namespace nsoftware.IPWorks {
  public class WebuploadSSLServerAuthenticationEventArgs : EventArgs {
    internal string Charset;

    internal byte[] _CertEncodedB;
    public byte[] CertEncodedB {
      get { return _CertEncodedB;}
    }
    /// <summary>
    /// Decodes CertEncodedB with Charset on each read rather than keeping a stored string.
    /// </summary>
    public string CertEncoded {
      get { return Support.TextCodec.GetString(CertEncodedB, Charset);}
    }

    internal string _CertSubject;
    public string CertSubject {
      get {
        return _CertSubject;
      }
    }

    internal string _CertIssuer;
    public string CertIssuer {
      get {
        return _CertIssuer;
      }
    }

    internal string _Status;
    public string Status {
      get {
        return _Status;
      }
    }

    internal bool _Accept;
    public bool Accept {
      get {
        return _Accept;
      }
      set {
        _Accept = value;
      }
    }

  }
}
