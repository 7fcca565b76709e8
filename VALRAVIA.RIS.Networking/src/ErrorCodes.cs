namespace VALRAVIA.RIS.Networking
{
    /// <summary>
    /// Defines networking error codes.
    /// </summary>
    public class ErrorCodes
    {
        /// <summary>
        /// Works as a string-backed enum, so each code is a fixed shared instance and comparison is
        /// by reference.
        /// </summary>
        private readonly string _Code;

        /// <summary>
        /// The constructor is private, so only the static codes declared here can exist.
        /// </summary>
        private ErrorCodes(string code)
        {
            _Code = code;
        }

        /// <summary>
        /// Client not connected or authenticated.
        /// </summary>
        public static ErrorCodes NotConnectedOrAuthenticated = new ErrorCodes("NotConnectedOrAuthenticated");

        /// <summary>
        /// Failed to connect, are alreading disconnected
        /// </summary>
        public static ErrorCodes ConnectFailedAlreadyDisconnecting = new ErrorCodes("ConnectFailedAlreadyDisconnecting");

        /// <summary>
        /// Operation ended in timeout, either time to connect or time to respond.
        /// </summary>
        public static ErrorCodes Timeout = new ErrorCodes("Timeout");

        /// <summary>
        /// Failed to connect to server
        /// </summary>
        public static ErrorCodes ConnectFailed = new ErrorCodes("ConnectFailed");

        /// <summary>
        /// Failed to authenticate with server.
        /// </summary>
        public static ErrorCodes AuthenticationFailed = new ErrorCodes("AuthenticationFailed");

    
        /// <summary>
        /// Failed to complete request
        /// </summary>
        public static ErrorCodes FailedDisconnect = new ErrorCodes("FailedDisconnect");

        /// <summary>
        /// Client is disconnected
        /// </summary>
        public static ErrorCodes FailedDisconnectNotConnected = new ErrorCodes("FailedDisconnectNotConnected");

        /// <summary>
        /// Exception thrown on server side.
        /// </summary>
        public static ErrorCodes ResponseException = new ErrorCodes("ResponseException");

        /// <summary>
        /// Returns the code name, which is the text that NetworkingException appends in
        /// parentheses.
        /// </summary>
        public override string ToString()
        {
            return _Code;
        }
    }
}
