/*
 * Two time protocols: tpTime is 0 and tpSNTP is 1.
 */
namespace nsoftware.IPWorks {
public enum NetclockProtocols {
  tpTime
, tpSNTP
}
}
