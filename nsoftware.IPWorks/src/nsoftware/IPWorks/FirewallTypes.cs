/*
 * fwNone to fwSOCKS5 are 0 to 3; fwSOCKS4A is set explicitly to 10.
 */
namespace nsoftware.IPWorks {
public enum FirewallTypes {
  fwNone
, fwTunnel
, fwSOCKS4
, fwSOCKS5
, fwSOCKS4A = 10
}
}
