/*
 * Holds the status code and description reported when a connection closes; the public getters are
 * read-only, so handlers see the values but cannot alter them.
 */
namespace nsoftware.IPWorks {
    using System;




    
    
    
    
    public class SmppDisconnectedEventArgs : System.EventArgs {
        
        
        internal string Charset;
        
        internal int _StatusCode;
        
        /// <summary>
        /// Result Code
        /// </summary>
        public int StatusCode {
            get {return _StatusCode;}
        }
        
        /// <summary>
        /// Stays null unless code in this assembly assigns it before the event is raised.
        /// </summary>
        internal string _Description;
        
        /// <summary>
        /// Result Description
        /// </summary>
        public string Description {
            get {return _Description;}
        }
        public SmppDisconnectedEventArgs() {
    }
    }
}
