/*
 * Reports an error to event handlers as a code and a description, both read-only outside this
 * assembly.
 */
namespace nsoftware.IPWorks {
    using System;




    
    
    
    public class SmppErrorEventArgs : System.EventArgs {
        
        
        internal string Charset;
        
        internal int _ErrorCode;
        
        /// <summary>
        /// Read-only; returns whatever code in this assembly stored in the internal field before
        /// raising the event.
        /// </summary>
        public int ErrorCode {
            get {return _ErrorCode;}
        }
        
        internal string _Description;
        
        /// <summary>
        /// The description of the error.
        /// </summary>
        public string Description {
            get {return _Description;}
        }
        public SmppErrorEventArgs() {
    }
    }
}
