using System;
using nsoftware.IPWorks;

namespace nsoftware.IPWorks {
    /// <summary>The exception that is thrown when a Syslog component error occurs.</summary>
    public class IPWorksSyslogException : IPWorksException
    {
       
        /// <summary>
        /// Initializes a new instance of the <see cref="IPWorksSyslogException"/> class.
        /// </summary>
        public IPWorksSyslogException() {}

        /// <summary>
        /// Initializes a new instance of the <see cref="IPWorksSyslogException"/> class.
        /// </summary>
        /// <param name="msg">The message that describes the error.</param>
        public IPWorksSyslogException(string msg) : base(msg) {}

        /// <summary>
        /// Initializes a new instance of the <see cref="IPWorksSyslogException"/> class.
        /// </summary>
        /// <param name="msg">The message that describes the error.</param>
        /// <param name="e">The InnerException.</param>
        public IPWorksSyslogException(string msg, Exception e) : base(msg, e) {}

    /// <summary>
    /// Internal so only component code wraps Asn1Codec failures; the base class takes its code and
    /// message from e.
    /// </summary>
    internal IPWorksSyslogException(Asn1Codec.MailException e) : base(e) {}
    }

}
