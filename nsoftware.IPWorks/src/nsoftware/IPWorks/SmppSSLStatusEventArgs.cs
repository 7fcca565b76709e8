namespace nsoftware.IPWorks {
    using System;




    
    
    
    /// <summary>
    /// Carries one read-only status message from the secure channel.
    /// </summary>
    public class SmppSSLStatusEventArgs : System.EventArgs {
        
        
        internal string Charset;
        
        /// <summary>
        /// Assigned only by the component through this internal field.
        /// </summary>
        internal string _Message;
        
        /// <summary>
        /// The status message sent by the SSL host.
        /// </summary>
        public string Message {
            get {return _Message;}
        }
        public SmppSSLStatusEventArgs() {
    }
    }
}
