using System;

namespace nsoftware.IPWorks 
{
    /// <summary>
    ///	The exception that is thrown when an IPWorks Ipdaemon error occurs.
    /// </summary>
    public class IPWorksIpdaemonException : IPWorksException {

        /// <summary>
        /// 	Creates a new IPWorksIpdaemonException with no message.
        /// </summary>
        public IPWorksIpdaemonException() : base() { }

        /// <summary>
        /// 	Creates a new IPWorksIpdaemonException with a specified message.
        /// </summary>
        public IPWorksIpdaemonException(string msg) : base(msg) { }

        /// <summary>
        /// 	Creates a new IPWorksIpdaemonException with a specified message, and a reference to the inner exception that is the cause of this exception.
        /// </summary>
        public IPWorksIpdaemonException(string msg, Exception e) : base(msg, e) { }


        /// <summary>
        /// Wraps an internal codec exception so callers catch the component's own exception type.
        /// </summary>
        internal IPWorksIpdaemonException(Asn1Codec.MailException e) : base(e) { }
    }
}
