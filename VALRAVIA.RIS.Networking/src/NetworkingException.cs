using System;

namespace VALRAVIA.RIS.Networking
{
    /// <summary>
    /// Defines an exception class for all networking exceptions.
    /// The type of exception can be determined from the code property.
    /// </summary>
    public class NetworkingException : Exception
    {
        /// <summary>
        /// Constructs a new NetworkingException
        /// </summary>
        /// <param name="message"></param>
        /// <param name="code"></param>
        /// <param name="innerException"></param>
        public NetworkingException(string message, ErrorCodes code, Exception innerException)
            : base($"{message} ({code})", innerException)
        {
            // Code is kept separately even though the message text already ends with it in
            // parentheses.
            Code = code;
        }

        /// <summary>
        /// Constructs a new NetworkingException
        /// </summary>
        /// <param name="message"></param>
        /// <param name="code"></param>
        public NetworkingException(string message, ErrorCodes code)
            : this(message, code, null)
        {
            // Code has already been set by the chained constructor, so this assignment repeats it.
            Code = code;
        }

        /// <summary>
        /// The error code
        /// </summary>
        public ErrorCodes Code { get; set; }
    }
}
