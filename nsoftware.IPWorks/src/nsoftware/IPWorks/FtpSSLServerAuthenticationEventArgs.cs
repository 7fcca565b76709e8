/*
 * Carries certificate data and a status string to an event handler, which may change Accept, the
 * only writable property. The encoded certificate is stored as bytes and also offered as text.
 */
namespace nsoftware.IPWorks {
using System;
using Support;
using Asn1Codec;

public class FtpSSLServerAuthenticationEventArgs : EventArgs {

  internal string Charset;

  public byte[] CertEncodedB {
    get {
      return _CertEncodedB;
    }
  }

  /// <summary>
  /// Rebuilt on every read by passing the stored bytes and the Charset field to
  /// TextCodec.GetString.
  /// </summary>
  public string CertEncoded {
    get {
      return TextCodec.GetString(CertEncodedB, Charset);
    }
  }

  public string CertSubject {
    get {
      return _CertSubject;
    }
  }

  public string CertIssuer {
    get {
      return _CertIssuer;
    }
  }

  public string Status {
    get {
      return _Status;
    }
  }

  /// <summary>
  /// Settable so that a handler can write back a value; _Accept starts as false until it is set.
  /// </summary>
  public bool Accept {
    get {
      return _Accept;
    }
    set {
      _Accept = value;
    }
  }

  internal byte[] _CertEncodedB;

  internal string _CertSubject;

  internal string _CertIssuer;

  internal string _Status;

  internal bool _Accept;

  public FtpSSLServerAuthenticationEventArgs() {
  }

}

}
