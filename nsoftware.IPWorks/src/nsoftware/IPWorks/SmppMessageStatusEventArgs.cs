namespace nsoftware.IPWorks {
    using System;




    
    
    
    /// <summary>
    /// Arguments for a delivery-status report. The state and error are plain integers, and the
    /// final date is kept as text, not parsed into a date type.
    /// </summary>
    public class SmppMessageStatusEventArgs : System.EventArgs {
        
        
        internal string Charset;
        
        internal string _MessageId;
        
        /// <summary>
        /// Identifies the message.
        /// </summary>
        public string MessageId {
            get {return _MessageId;}
        }
        
        internal int _MessageState;
        
        /// <summary>
        /// The current state of the message.
        /// </summary>
        public int MessageState {
            get {return _MessageState;}
        }
        
        internal int _MessageError;
        
        /// <summary>
        /// Identifies errors if there have been problems with this message.
        /// </summary>
        public int MessageError {
            get {return _MessageError;}
        }
        
        /// <summary>
        /// Stored as a string, so the value reaches the handler without conversion.
        /// </summary>
        internal string _FinalDate;
        
        /// <summary>
        /// The time of final message state.
        /// </summary>
        public string FinalDate {
            get {return _FinalDate;}
        }

        public SmppMessageStatusEventArgs() {}
    }
}
