/*
 * Two protocol choices: smppSMPP is 0 and smppCIMD2 is 1.
 */
namespace nsoftware.IPWorks {
public enum SmppProtocols {
  smppSMPP
, smppCIMD2
}
}
