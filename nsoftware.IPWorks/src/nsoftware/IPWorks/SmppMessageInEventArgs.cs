namespace nsoftware.IPWorks {
    using System;




    
    
    
    
    
    
    
    
    
    
    /// <summary>
    /// Arguments for an incoming message. Only ResponseErrorCode is writable, so it is the one
    /// value a handler can send back to the component.
    /// </summary>
    public class SmppMessageInEventArgs : System.EventArgs {
        
        
        internal string Charset;
        
        internal string _SourceAddress;
        
        /// <summary>
        /// The source address of the message.
        /// </summary>
        public string SourceAddress {
            get {return _SourceAddress;}
        }
        
        internal string _ScheduleDeliveryTime;
        
        /// <summary>
        /// The time and date at which the message should be delivered.
        /// </summary>
        public string ScheduleDeliveryTime {
            get {return _ScheduleDeliveryTime;}
        }
        
        internal string _ValidityPeriod;
        
        /// <summary>
        /// A timed value after which the message will be deleted if not delivered.
        /// </summary>
        public string ValidityPeriod {
            get {return _ValidityPeriod;}
        }
        
        internal string _Message;
        
        /// <summary>
        /// The decoded text of the current message.
        /// </summary>
        public string Message {
            get {return _Message;}
        }
        
        /// <summary>
        /// MessagePart is one-based, so the third part of a five-part message arrives as 3, with
        /// MessagePartCount 5.
        /// </summary>
        internal int _MessagePart;
        
        /// <summary>
        /// The one-based number for the current part of this message.
        /// </summary>
        public int MessagePart {
            get {return _MessagePart;}
        }
        
        internal int _MessagePartCount;
        
        /// <summary>
        /// The expected number of parts for this multi-part message.
        /// </summary>
        public int MessagePartCount {
            get {return _MessagePartCount;}
        }
        
        /// <summary>
        /// Parts of one multi-part message share this reference value, so a handler can gather the
        /// parts by reference and count before joining them.
        /// </summary>
        internal int _MessagePartReference;
        
        /// <summary>
        /// A reference number used to correlate message parts of a multi-part message.
        /// </summary>
        public int MessagePartReference {
            get {return _MessagePartReference;}
        }
        
        internal string _DestinationAddress;
        
        /// <summary>
        /// The destination address of the message.
        /// </summary>
        public string DestinationAddress {
            get {return _DestinationAddress;}
        }
        
        /// <summary>
        /// Left unassigned, this stays at the int default of zero. Any value a handler stores here
        /// stays on this object, and the component reads it after the handler returns.
        /// </summary>
        internal int _ResponseErrorCode;
        
        /// <summary>
        /// Response error code.  Set this in the event handler to report a problem with the message to the operator.
        /// </summary>
        public int ResponseErrorCode {
            get {return _ResponseErrorCode;}
            // Writes go straight to the field with no range check, so any int is kept as is.
            set {_ResponseErrorCode = value;}
        }
        public SmppMessageInEventArgs() {
    }
    }
}
