/*
 * Five subscription states, running from stNone at 0 through stRemove at 4.
 */
namespace nsoftware.IPWorks {
public enum XMPPBuddySubscriptions {
  stNone
, stTo
, stFrom
, stBoth
, stRemove
}
}
