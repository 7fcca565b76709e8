/*
 * Carries no public data, so raising the event is the whole signal.
 */
namespace nsoftware.IPWorks {
    using System;




    
    
    
    public class SmppReadyToSendEventArgs : System.EventArgs {
        
        
        internal string Charset;
        public SmppReadyToSendEventArgs() {
    }
    }
}
