namespace nsoftware.IPWorks {
    using System;




    
    
    
    /// <summary>
    /// Reports connection progress; each event carries its name, a status code and a description,
    /// all read-only to handlers.
    /// </summary>
    public class SmppConnectionStatusEventArgs : System.EventArgs {
        
        
        internal string Charset;
        
        /// <summary>
        /// Only this getter reads the field; the component assigns it before raising the event.
        /// </summary>
        internal string _ConnectionEvent;
        
        /// <summary>
        /// The connection event being reported.
        /// </summary>
        public string ConnectionEvent {
            get {return _ConnectionEvent;}
        }
        
        internal int _StatusCode;
        
        /// <summary>
        /// The status code that accompanies the event being reported.
        /// </summary>
        public int StatusCode {
            get {return _StatusCode;}
        }
        
        internal string _Description;
        
        /// <summary>
        /// A description of the event being reported.
        /// </summary>
        public string Description {
            get {return _Description;}
        }

        public SmppConnectionStatusEventArgs() {}
    }
}
