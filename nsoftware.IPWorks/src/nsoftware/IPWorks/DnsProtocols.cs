/*
 * Four DNS transports, where ptUDP is 0 and the default.
 */
namespace nsoftware.IPWorks {
public enum DnsProtocols {
  ptUDP
, ptTCP
, ptTLS
, ptHTTPS
}
}
