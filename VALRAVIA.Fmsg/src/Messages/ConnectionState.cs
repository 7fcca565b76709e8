namespace VALRAVIA.Fmsg.Messages
{
    /// <summary>
    /// State of a stream as passed on to its consumer; the members match <see cref="Networking.FmsgStreamState"/> by name and value.
    /// </summary>
    public enum ConnectionState
    {
        Idle,
        Connecting,
        Authenticating,
        Connected,
        Disconnecting,
        Disconnected,
        DisconnectedEndPoint,
        Error
    }
}
