namespace VALRAVIA.Fmsg.Networking
{
    public enum FmsgStreamState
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
