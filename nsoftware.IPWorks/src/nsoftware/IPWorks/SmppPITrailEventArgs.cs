namespace nsoftware.IPWorks {
    using System;




    
    
    
    
    
    
    
    
    
    
    
    
    /// <summary>
    /// Arguments for a protocol trace. The raw bytes are held in PDUB, and PDU decodes them into
    /// text with this event's Charset.
    /// </summary>
    public class SmppPITrailEventArgs : System.EventArgs {
        
        
        internal string Charset;
        
        internal int _Direction;
        
        public int Direction {
            get {return _Direction;}
        }
        
        
        internal byte[] _PDUB;
        public byte[] PDUB {
            get {return _PDUB;}
        }

        /// <summary>
        /// The decode runs again on every read and does not cache. It needs PDUB and Charset to be
        /// set before the handler reads this property.
        /// </summary>
        public string PDU {
            get {return  Support.TextCodec.GetString(PDUB, Charset);}
        }
        
        internal int _CommandLength;
        
        /// <summary>
        /// The length of the PDU.
        /// </summary>
        public int CommandLength {
            get {return _CommandLength;}
        }
        
        internal int _CommandId;
        
        /// <summary>
        /// The ID of this operation.
        /// </summary>
        public int CommandId {
            get {return _CommandId;}
        }
        
        internal string _CommandDescription;
        
        /// <summary>
        /// A description of the PDU command ID.
        /// </summary>
        public string CommandDescription {
            get {return _CommandDescription;}
        }
        
        /// <summary>
        /// CommandStatus is held as a string, while CommandId and SequenceNumber are integers.
        /// </summary>
        internal string _CommandStatus;
        
        /// <summary>
        /// An error status code.
        /// </summary>
        public string CommandStatus {
            get {return _CommandStatus;}
        }
        
        internal int _SequenceNumber;
        
        /// <summary>
        /// The sequence number for this packet of information.
        /// </summary>
        public int SequenceNumber {
            get {return _SequenceNumber;}
        }

        public SmppPITrailEventArgs() {}

    }
}
