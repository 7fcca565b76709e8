using VALRAVIA.Fmsg.Messages;

namespace VALRAVIA.RIS.Networking
{
    /// <summary>
    /// Represents a connection state message
    /// </summary>
    internal class FmsgStateMsg : ISdkMessage
    {
        /// <summary>
        /// The connection state
        /// </summary>
        public readonly ConnectionState ConnectionState;
        /// <summary>
        /// Constructs a new FmsgStateMsg
        /// </summary>
        /// <param name="connectionState"></param>
        public FmsgStateMsg(ConnectionState connectionState)
        {
            // Carries a ConnectionState from the Fmsg messages namespace, which is a different
            // type from RisConnectionState.
            ConnectionState = connectionState;
        }
    }
}
