using System;

namespace VALRAVIA.RIS.Networking
{
    /// <summary>
    /// Describes the connection state
    /// </summary>
    public class RisConnectionStateChangedEventArgs : EventArgs
    {
        /// <summary>
        /// The message adds detail to the state and may be empty, but it is never null unless a
        /// caller passes null.
        /// </summary>
        public RisConnectionStateChangedEventArgs(RisConnectionState state, string message)
        {
            State = state;
            Message = message;
        }

        /// <summary>
        /// Uses an empty message so that readers of Message never get null from this constructor.
        /// </summary>
        public RisConnectionStateChangedEventArgs(RisConnectionState state)
            : this(state, string.Empty)
        {
        }

        /// <summary>
        /// The new connection state
        /// </summary>
        public RisConnectionState State { get; }

        /// <summary>
        /// Optional message with more details about status.
        /// </summary>
        public string Message { get; }
    }
}
