using VALRAVIA.Fmsg.Protocol;

namespace VALRAVIA.RIS.Networking
{
    /// <summary>
    /// Represents an incoming network message
    /// </summary>
    internal class FmsgRecvMsg : ISdkMessage
    {
        /// <summary>
        /// The message
        /// </summary>
        public readonly FmsgMessage Message;

        /// <summary>
        /// Constructs a new FmsgRecvMsg
        /// </summary>
        /// <param name="message"></param>
        public FmsgRecvMsg(FmsgMessage message)
        {
            // The message is stored as given and may be null, since nothing checks it.
            Message = message;
        }
    }
}
