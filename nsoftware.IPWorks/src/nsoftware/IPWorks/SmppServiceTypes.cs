/*
 * Eight service types, running from smppServiceDefault at 0 through smppServiceCBS at 7.
 */
namespace nsoftware.IPWorks {
public enum SmppServiceTypes {
  smppServiceDefault
, smppServiceCMT
, smppServiceCPT
, smppServiceVMN
, smppServiceVMA
, smppServiceWAP
, smppServiceUSSD
, smppServiceCBS
}
}
