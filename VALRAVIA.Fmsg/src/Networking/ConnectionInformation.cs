namespace VALRAVIA.Fmsg.Networking
{
    /// <summary>
    /// Describes the client behind a socket accepted on the server side; kept by <see cref="FmsgStream"/> for its owner.
    /// </summary>
    public class ConnectionInformation
    {
    }
}
