using System;
using nsoftware.IPWorks;

namespace nsoftware.IPWorks {
    /// <summary>The exception that is thrown when a Telnet component error occurs.</summary>
    public class IPWorksTelnetException : IPWorksException
    {
       
        /// <summary>
        /// Initializes a new instance of the <see cref="IPWorksTelnetException"/> class.
        /// </summary>
        public IPWorksTelnetException() {}

        /// <summary>
        /// Initializes a new instance of the <see cref="IPWorksTelnetException"/> class.
        /// </summary>
        /// <param name="msg">The message that describes the error.</param>
        public IPWorksTelnetException(string msg) : base(msg) {}

        /// <summary>
        /// Initializes a new instance of the <see cref="IPWorksTelnetException"/> class.
        /// </summary>
        /// <param name="msg">The message that describes the error.</param>
        /// <param name="e">The InnerException.</param>
        public IPWorksTelnetException(string msg, Exception e) : base(msg, e) {}

    /// <summary>
    /// Internal so only component code wraps Asn1Codec failures; the base class takes its code and
    /// message from e.
    /// </summary>
    internal IPWorksTelnetException(Asn1Codec.MailException e) : base(e) {}
    }

}
