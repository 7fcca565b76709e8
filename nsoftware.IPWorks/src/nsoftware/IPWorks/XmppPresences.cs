/*
 * Five presence values, where pcOffline is 0 and so the default.
 */
namespace nsoftware.IPWorks {
public enum XmppPresences {
  pcOffline
, pcChat
, pcAway
, pcXA
, pcDND
}
}
