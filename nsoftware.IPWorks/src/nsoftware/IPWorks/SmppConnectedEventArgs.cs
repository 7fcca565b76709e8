/*
 * Holds the result of a connection attempt: a status code and a description that handlers can read
 * but not change.
 */
namespace nsoftware.IPWorks {
    using System;




    
    
    
    
    public class SmppConnectedEventArgs : System.EventArgs {
        
        
        internal string Charset;
        
        /// <summary>
        /// Internal, so code in this assembly fills it before the event is raised.
        /// </summary>
        internal int _StatusCode;
        
        /// <summary>
        /// Result Code
        /// </summary>
        public int StatusCode {
            get {return _StatusCode;}
        }
        
        internal string _Description;
        
        /// <summary>
        /// Result Description
        /// </summary>
        public string Description {
            get {return _Description;}
        }

        public SmppConnectedEventArgs() {}
    }
}
