using System;

namespace nsoftware.IPWorks {

  /// <summary>
  ///   Fires during the SSL handshake when the server presents its certificate.
  /// </summary>
  /// <remarks>
  ///   This event is fired upon establishing an SSL connection.
  ///   \par The CertEncoded is parameter returns the base64-encoded certificate.
  ///   \par The CertSubject parameter contains the subject of the certificate.
  ///   \par The CertIssuer parameter contains the issuer of the certificate.
  ///   \par In CertEncoded, the PEM (Base64) encoded certificate is returned.
  /// </remarks>
  public class ImapSSLServerAuthenticationEventArgs : EventArgs {
    /// <summary>
    /// Encoding passed to the text codec when CertEncoded converts the certificate bytes.
    /// </summary>
    internal string Charset;

    /// <summary>
    /// Raw certificate bytes; the array may be empty or null if the server sent no certificate.
    /// </summary>
    internal byte[] _CertEncodedB;
    internal string _CertSubject;
    internal string _CertIssuer;
    /// <summary>
    /// Exactly "OK" for a valid certificate; otherwise an error description that includes
    /// certificate details.
    /// </summary>
    internal string _Status;
    /// <summary>
    /// Starts as true only when Status is "OK". The handler may override it, and false makes the
    /// client reject the certificate with bad_certificate.
    /// </summary>
    internal bool _Accept;

    /// <summary>
    /// ! <para>The certificate presented by the server in binary format.</para> 
    /// <para>This parameter contains the certificate presented by the server (if any) in binary format. This may be helpful in developing server applications with unusual certificate validation needs.</para>
    /// 
    /// </summary>
    public byte[] CertEncodedB {
        get {
        return _CertEncodedB; }
    }

    /// <summary>
    /// ! <para>Contains the certificate presented by the server (if any) in PEM (Base64) encoded format.</para>
    /// 
    /// </summary>
    public string CertEncoded {
      // Builds a new string from the bytes with Charset on every read, so cache the result if you
      // read it often.
      get { return Support.TextCodec._GYb(CertEncodedB, Charset); }
    }

    /// <summary>
    /// ! <para>Contains the full subject of the certificate.</para> 
    /// <para>This parameter contains the full subject of the certificate.  The CertSubject value is in LDAP v2 format.</para>
    /// 
    /// </summary>
    public string CertSubject {
        get {
        return _CertSubject; }
    }
    /// <summary>
    /// ! <para>Contains the full issuer of the certificate.</para> 
    /// <para>This parameter contains the full issuer of the certificate.  The CertIssuer value is in LDAP v2 format.</para>
    /// 
    /// </summary>
    public string CertIssuer {
        get {
        return _CertIssuer; }
    }
    /// <summary>
    /// ! <para>Contains status information on the certificate.</para> 
    /// <para>This parameter contains information on the validity of the certificate or a description of the error if the certificate failed validation.</para> 
    /// <para>This parameter will have a value of "OK" if the certificate is valid, or a description of an error if the certificate is invalid.</para> 
    /// <para>Possible validation errors include (but are not limited to) "certificate expired", "certificate revoked", "certificate chain could not be verified", or  "invalid purpose".</para> 
    /// <para>These are abbreviated examples.  The actual values will includes the cert serial number, SubjectDN, and other information.</para>
    /// 
    /// </summary>
    public string Status {
        get {
        return _Status; }
    }

    /// <summary>
    /// ! <para>Indicates whether the certificate is acceptable.</para> 
    /// <para>This parameter is checked by the client to determine whether the server's certificate is acceptable.  By default this parameter will be set to True if Status is "OK", and False otherwise.  The application may change the value of this parameter in the event handler to accept or reject a certificate that did not verify normally.</para> 
    /// <para>Setting Accept to False causes the client to not trust the server certificate, returning the alert bad_certificate.</para>
    /// 
    /// </summary>

    public bool Accept {
        get {
        return _Accept; }
      set {
        _Accept = value; }
    }

  }
}
