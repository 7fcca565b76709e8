/*
 * Defines the Webform exception type and the argument classes for the Webform events. Every
 * argument class keeps its data in internal fields, which only code in this assembly can assign,
 * and exposes them through get-only properties, so handlers outside the assembly see read-only
 * values. The two Accept properties are the only setters, so a handler can change a flag that
 * stays on the same object after the handler returns. Most classes also carry an internal Charset
 * string, which the classes holding raw bytes use to turn those bytes into text when read.
 */
namespace nsoftware.IPWorks {
    /// <summary>
    /// Adds no members; each constructor passes its arguments unchanged to IPWorksException, so
    /// catching IPWorksException also catches this type.
    /// </summary>
    public class IPWorksWebformException : IPWorksException {
        public IPWorksWebformException()
            : base() { }

        public IPWorksWebformException(string msg) : base(msg) { }

        public IPWorksWebformException(string msg, System.Exception e) : base(msg, e) { }

        /// <summary>
        /// Internal, so only code in this assembly can wrap an Asn1Codec.MailException; the
        /// exception is handed to the base constructor as is.
        /// </summary>
        internal IPWorksWebformException(Asn1Codec.MailException e) :
                    base(e) { }
    }

    public class WebformConnectedEventArgs : System.EventArgs {
        /// <summary>
        /// This class's own properties never read Charset; it matters only where bytes are decoded,
        /// as in the SSL server authentication and transfer arguments.
        /// </summary>
        internal string Charset;
        internal int _StatusCode;

        public int StatusCode { get { return _StatusCode; } }

        internal string _Description;

        public string Description { get { return _Description; } }
    }

    public class WebformConnectionStatusEventArgs : System.EventArgs {
        internal string Charset;
        internal string _ConnectionEvent;

        public string ConnectionEvent { get { return _ConnectionEvent; } }

        internal int _StatusCode;

        public int StatusCode { get { return _StatusCode; } }

        internal string _Description;

        public string Description { get { return _Description; } }
    }

    public class WebformDisconnectedEventArgs : System.EventArgs {
        internal string Charset;
        internal int _StatusCode;

        public int StatusCode { get { return _StatusCode; } }

        internal string _Description;

        public string Description { get { return _Description; } }
    }

    public class WebformEndTransferEventArgs : System.EventArgs {
        internal string Charset;
        internal int _Direction;

        public int Direction { get { return _Direction; } }
    }

    public class WebformErrorEventArgs : System.EventArgs {
        internal string Charset;
        internal int _ErrorCode;

        public int ErrorCode { get { return _ErrorCode; } }

        internal string _Description;

        public string Description { get { return _Description; } }
    }

    public class WebformHeaderEventArgs : System.EventArgs {
        internal string Charset;
        internal string _Field;

        public string Field { get { return _Field; } }

        internal string _Value;

        public string Value { get { return _Value; } }
    }

    public class WebformLogEventArgs : System.EventArgs {
        internal string Charset;
        internal int _LogLevel;

        public int LogLevel { get { return _LogLevel; } }

        internal string _Message;

        public string Message { get { return _Message; } }

        internal string _LogType;

        public string LogType { get { return _LogType; } }
    }

    public class WebformRedirectEventArgs : System.EventArgs {
        internal string Charset;
        internal string _Location;

        public string Location { get { return _Location; } }

        /// <summary>
        /// Unlike the other properties, Accept can be set, and a handler's assignment overwrites
        /// _Accept on this object.
        /// </summary>
        internal bool _Accept;

        public bool Accept {
            get { return _Accept; }
            set { _Accept = value; }
        }
    }

    public class WebformSetCookieEventArgs : System.EventArgs {
        internal string Charset;
        internal string _Name;

        public string Name { get { return _Name; } }

        internal string _Value;

        public string Value { get { return _Value; } }

        internal string _Expires;

        public string Expires { get { return _Expires; } }

        internal string _Domain;

        public string Domain { get { return _Domain; } }

        internal string _Path;

        public string Path { get { return _Path; } }

        internal bool _Secure;

        public bool Secure { get { return _Secure; } }
    }

    public class WebformSSLServerAuthenticationEventArgs : System.EventArgs {
        internal string Charset;
        /// <summary>
        /// The certificate is kept as raw bytes, and CertEncodedB returns that same array
        /// reference, so a caller's changes to its elements show in later reads of both
        /// CertEncodedB and CertEncoded.
        /// </summary>
        internal byte[] _CertEncodedB;

        public byte[] CertEncodedB { get { return _CertEncodedB; } }

        /// <summary>
        /// Decodes CertEncodedB with Charset through Support.TextCodec.GetString on every read;
        /// nothing is cached, so two reads decode twice.
        /// </summary>
        public string CertEncoded { get { return Support.TextCodec.GetString(CertEncodedB, Charset); } }

        internal string _CertSubject;

        public string CertSubject { get { return _CertSubject; } }

        internal string _CertIssuer;

        public string CertIssuer { get { return _CertIssuer; } }

        internal string _Status;

        public string Status { get { return _Status; } }

        /// <summary>
        /// Accept starts as whatever the assembly stored in _Accept, or false if nothing was
        /// assigned, and a handler may overwrite it.
        /// </summary>
        internal bool _Accept;

        public bool Accept {
            get { return _Accept; }
            set { _Accept = value; }
        }
    }

    public class WebformSSLStatusEventArgs : System.EventArgs {
        internal string Charset;
        internal string _Message;

        public string Message { get { return _Message; } }
    }

    public class WebformStartTransferEventArgs : System.EventArgs {
        internal string Charset;
        internal int _Direction;

        public int Direction { get { return _Direction; } }
    }

    public class WebformStatusEventArgs : System.EventArgs {
        internal string Charset;
        internal string _HTTPVersion;

        public string HTTPVersion { get { return _HTTPVersion; } }

        internal int _StatusCode;

        public int StatusCode { get { return _StatusCode; } }

        internal string _Description;

        public string Description { get { return _Description; } }
    }

    public class WebformTransferEventArgs : System.EventArgs {
        internal string Charset;
        internal int _Direction;

        public int Direction { get { return _Direction; } }

        /// <summary>
        /// A long, so byte counts beyond the int range fit, while PercentDone stays an int.
        /// </summary>
        internal long _BytesTransferred;

        public long BytesTransferred { get { return _BytesTransferred; } }

        internal int _PercentDone;

        public int PercentDone { get { return _PercentDone; } }

        /// <summary>
        /// TextB returns the stored array itself, not a copy.
        /// </summary>
        internal byte[] _TextB;

        public byte[] TextB { get { return _TextB; } }

        /// <summary>
        /// Decodes TextB with Charset on every read, the same way CertEncoded does.
        /// </summary>
        public string Text { get { return Support.TextCodec.GetString(TextB, Charset); } }
    }

    /// <summary>
    /// Unlike the other argument classes, this one has no Charset field and holds no bytes, so it
    /// does no decoding.
    /// </summary>
    public class WebformAsyncCompletedEventArgs : System.EventArgs {
        internal int _ErrorCode;

        public int ErrorCode { get { return _ErrorCode; } }

        internal string _Description;

        public string Description { get { return _Description; } }
    }
}
