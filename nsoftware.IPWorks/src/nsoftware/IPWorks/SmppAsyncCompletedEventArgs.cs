namespace nsoftware.IPWorks {
    using System;




    
    
    /// <summary>
    ///The event arguments of <see cref="nsoftware.IPWorks.Smpp.AsyncCompleted" />.
    /// </summary>
    public class SmppAsyncCompletedEventArgs : System.EventArgs {
        
        /// <summary>
        ///The error code of the operation.  0 means success.
        /// </summary>
        internal int _ErrorCode;
        /// <summary>
        /// Zero means the asynchronous operation succeeded; any other value is an error code.
        /// </summary>
        public int ErrorCode {
            get {return _ErrorCode;}
        }
        
        /// <summary>
        /// A description of the error. Empty on success. 
        /// </summary>
        internal string _Description;
        /// <summary>
        /// On success this is empty, so ErrorCode is the value to test, not the text.
        /// </summary>
        public string Description {
            get {return _Description;}
        }

        /// <summary>
        /// Until the component sets the fields, ErrorCode is zero and Description is null.
        /// </summary>
        public SmppAsyncCompletedEventArgs() {}
    }
}
