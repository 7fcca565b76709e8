namespace nsoftware.IPWorks {
    using System;




    

    /// <summary>
    ///error in <see cref="nsoftware.IPWorks.IPWorksSmppException" />.
    /// </summary>
    public class IPWorksSmppException : nsoftware.IPWorks.IPWorksException {

        /// <summary>
        /// Default constructor.
        /// </summary>
        public IPWorksSmppException() {}
        
        /// <summary>
        /// Initializes a new instance of the exception with the message.
        /// </summary>
        /// <param name="msg">The exception message.</param>
        public IPWorksSmppException(string msg) : base(msg) {}
        
        /// <summary>        
        /// Initializes a new instance of the exception with the specified message and innerException.
        /// </summary>
        /// <param name="msg">The exception message.</param>
        /// <param name="e">The inner exception.</param>
        public IPWorksSmppException(string msg, System.Exception e) : base(msg, e) {}

        /// <summary>
        /// Initializes a new instance of this exception from an internal exception object.
        /// </summary>
        /// <param name="e">The error from the internal component.</param>
        internal IPWorksSmppException(Asn1Codec.MailException e) : base(e) {}

    }
}
