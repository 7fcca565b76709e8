namespace VALRAVIA.RIS.Networking
{
    /// <summary>
    /// The new value of a connection is reported through RisConnectionStateChangedEventArgs.
    /// </summary>
    public enum RisConnectionState
    {
        /// <summary>
        /// Not connected.
        /// </summary>
        Idle,

        /// <summary>
        /// Attempting to connect.
        /// </summary>
        Connecting,

        /// <summary>
        /// Establshed connection, attempting authentication.
        /// </summary>
        Authenticating,

        /// <summary>
        /// Established connection and authenticated, and ready for communication.
        /// </summary>
        Streaming,

        /// <summary>
        /// Requested that receiving updates from server is stopped, but still connected to the server.
        /// </summary>
        StoppedStreaming,

        /// <summary>
        /// Disconnected from server, attempting reconnect.
        /// </summary>
        Reconnecting,

        /// <summary>
        /// Attempting to disconnect.
        /// </summary>
        Disconnecting,

        /// <summary>
        /// Disconnected from the server.
        /// </summary>
        Disconnected,

        /// <summary>
        /// Disconnected, initiating endpoint closed, no further connection/reconnection possible anymore.
        /// </summary>
        DisconnectedEndPoint,

        /// <summary>
        /// Connection could not be established.
        /// </summary>
        ConnectionFailed,

        /// <summary>
        /// The client is not authenticated.
        /// </summary>
        AuthenticationFailed,

        /// <summary>
        /// The connection with the server was lost but will try to reconnect.
        /// </summary>
        ConnectionLost,

        /// <summary>
        /// Logged in again after a lost connection; data received before the loss must be reloaded.
        /// </summary>
        Resynchronizing
    }
}
