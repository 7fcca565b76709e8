/*
 * Five message types; mtNormal is 0 and mtError is 4.
 */
namespace nsoftware.IPWorks {
public enum XmppMessageTypes {
  mtNormal
, mtChat
, mtGroupChat
, mtHeadline
, mtError
}
}
