/*
 * Three recipient kinds: rtTo is 0, rtCc is 1 and rtBCc is 2.
 */
namespace nsoftware.IPWorks {
public enum EmailRecipientTypes {
  rtTo
, rtCc
, rtBCc
}
}
