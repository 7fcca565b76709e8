/*
 * Fixed set of connection-tracking event kinds. The private constructor means only the three
 * static instances exist, each passing its own string to EventKind.
 */
namespace VALRAVIA.RIS.Sdk.Subscriptions.ConnectionTracking
{
    public class ConnectionTrackingEventKind : EventKind
    {
        public static ConnectionTrackingEventKind ClientConnected = new ConnectionTrackingEventKind("ConnectedClient");
        public static ConnectionTrackingEventKind ClientDisconnected = new ConnectionTrackingEventKind("DisconnectedClient");
        public static ConnectionTrackingEventKind ClientLoggedIn = new ConnectionTrackingEventKind("ClientLoggedIn");

        private ConnectionTrackingEventKind(string kind) : base(kind)
        {
        }
    }
}
