namespace nsoftware.IPWorks {
    using System;




    
    
    
    
    
    
    /// <summary>
    /// Arguments for checking the server certificate. Accept is the only writable member and
    /// carries the handler's decision back to the component.
    /// </summary>
    public class SmppSSLServerAuthenticationEventArgs : System.EventArgs {
        
        
        internal string Charset;
        
        /// <summary>
        /// These are the raw certificate bytes. CertEncoded decodes them into a string with Charset
        /// each time it is read.
        /// </summary>
        internal byte[] _CertEncodedB;
        public byte[] CertEncodedB {
            get {return _CertEncodedB;}
        }

        /// <summary>        
        /// The PKIX encoding of the server certificate.
        /// </summary>
        public string CertEncoded {
            // Decoding happens on each read, so reading the property repeatedly repeats the work.
            get {return  Support.TextCodec.GetString(CertEncodedB, Charset);}
        }
        
        internal string _CertSubject;
        
        /// <summary>
        /// The subject of the server certificate.
        /// </summary>
        public string CertSubject {
            get {return _CertSubject;}
        }
        
        internal string _CertIssuer;
        
        /// <summary>
        /// The issuer of the server certificate (if available).
        /// </summary>
        public string CertIssuer {
            get {return _CertIssuer;}
        }
        
        internal string _Status;

        /// <summary>        
        /// Describes the status of the host certificate.
        /// </summary>
        public string Status {
            get {return _Status;}
        }
        
        /// <summary>
        /// Until the component or a handler sets it, this stays at the bool default of false.
        /// </summary>
        internal bool _Accept;
        
        /// <summary>
        /// Determines whether or not to accept the server certificate.
        /// </summary>
        public bool Accept {
            get {return _Accept;}
            // A handler sets this to accept or reject the certificate; the value is stored without
            // any check.
            set {_Accept = value;}
        }
        public SmppSSLServerAuthenticationEventArgs() {
    }
    }
}
