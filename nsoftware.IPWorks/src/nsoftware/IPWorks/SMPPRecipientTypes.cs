/*
 * Two recipient kinds: normal is 0 and list is 1.
 */
namespace nsoftware.IPWorks {
public enum SMPPRecipientTypes {
  smppRecipientTypeNormal
, smppRecipientTypeList
}
}
