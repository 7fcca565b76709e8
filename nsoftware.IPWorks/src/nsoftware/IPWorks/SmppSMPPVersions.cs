/*
 * The highest-numbered version name comes first: smppVersion50 is 0 and smppVersion33 is 2.
 */
namespace nsoftware.IPWorks {
public enum SmppSMPPVersions {
  smppVersion50
, smppVersion34
, smppVersion33
}
}
